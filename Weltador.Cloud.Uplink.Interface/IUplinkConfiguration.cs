/*
 * Read-only view of an uplink's settings, implemented by UplinkConfiguration and consumed by
 * Server and UplinkConfigurationExtensions.
 */
using System;
using Weltador.Cloud.ObjectModel;

namespace Weltador.Cloud.Uplink
{
    /// <summary>
    /// The settings of one uplink instance.
    /// </summary>
    public interface IUplinkConfiguration
    {
        string SystemID { get; }
        string SystemName { get; }
        string AppServerURL { get; }
        string UplinkURL { get; }
        string ExternalUplinkURL { get; }
        string KeyContainerName { get; }
        string WELTADORCloudDownlinkURL { get; }
        ApplicationVersion ApplicationVersion { get; }
        /// <summary>
        /// Only a value above 0 makes Server.CreateServiceHost throttle concurrent calls.
        /// </summary>
        int MaxConcurrentCalls { get; }
        /// <summary>
        /// UplinkConfiguration derives this from AppServerURL rather than storing it.
        /// </summary>
        Uri FtsServerURL { get; }
        int FtsOptions { get; }
        int FtsTimeout { get; }
        string EncodedWeltadorUserForPushRegister { get; }
        string EncodedWeltadorPasswordForPushRegister { get; }
    }
}
