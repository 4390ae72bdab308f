// What UserGrantsServer.cs names of the Cloud server's model and of the Foundation (nothing of the two
// namespaces is called); kept in this assembly, where the uplink programs do not see Weltador.Cloud.Server.
namespace Weltador.Cloud.Server { }
namespace Weltador.Fnd.Collections { }

namespace UserGrants
{
    /// <summary>
    /// The activity grants of a user.
    /// </summary>
    public class ActivityGrantTable : Weltador.Fnd.Data.FndDataTable { }
}
