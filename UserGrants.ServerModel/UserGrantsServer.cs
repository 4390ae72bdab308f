/*
 * Declares one internal interface with a single void method that takes an ActivityGrantTable, so
 * implementers report only through that argument or side effects.
 */
namespace UserGrants.ServerModel
{
    using System.Data.SqlTypes;
    using Weltador.Cloud.Server;
    using Weltador.Fnd.Collections;
    using Weltador.Fnd.Data;
    using UserGrants;

    /// <summary>
    /// Implement interface for UserGrants
    /// </summary>
    internal interface IUserGrants
    {
        void GetActivityGrants(ActivityGrantTable activityGrants);
    }
}
