using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Weltador.Cloud.Uplink.Interface
{
    /// <summary>
    /// The uplink's script endpoint: the WELTADOR Cloud posts a script and gets it back with the results.
    /// </summary>
    [ServiceContract(Namespace = "http://weltador.com/cloud/uplink")]
    public interface IUplinkService
    {
        /// <summary>
        /// Raw streams: the whole POST body to "script" is the script, and the returned stream is
        /// the response body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "script")]
        Stream ExecuteScript(Stream script);
    }
}
