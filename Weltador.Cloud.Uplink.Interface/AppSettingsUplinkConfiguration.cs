/*
 * Reads the uplink settings from the appSettings section into a new UplinkConfiguration; string
 * keys that are absent come back null, while the numeric and enum keys are parsed only when
 * present, so missing ones keep the defaults of the parameterless constructor.
 */
using System;
using System.Configuration;
using Weltador.Cloud.ObjectModel;

namespace Weltador.Cloud.Uplink.Interface
{
    /// <summary>
    /// The uplink configuration from the appSettings of the program's App.config.
    /// </summary>
    public static class AppSettingsUplinkConfiguration
    {
        public static IUplinkConfiguration CreateUplinkConfiguration()
        {
            var settings = ConfigurationManager.AppSettings;
            UplinkConfiguration config = new UplinkConfiguration();
            config.SystemID = settings["SystemID"];
            config.SystemName = settings["SystemName"];
            config.AppServerURL = settings["AppServerURL"];
            config.UplinkURL = settings["UplinkURL"];
            config.ExternalUplinkURL = settings["ExternalUplinkURL"];
            config.KeyContainerName = settings["KeyContainerName"];
            config.WELTADORCloudDownlinkURL = settings["WELTADORCloudDownlinkURL"];
            // Enum.Parse matches the member name case-sensitively and throws ArgumentException on
            // an unknown name.
            if (!string.IsNullOrEmpty(settings["ApplicationVersion"]))
                config.ApplicationVersion = (ApplicationVersion) Enum.Parse(typeof(ApplicationVersion), settings["ApplicationVersion"]);
            // When this key is left out, MaxConcurrentCalls stays -1, and Server.CreateServiceHost
            // then adds no throttling.
            if (!string.IsNullOrEmpty(settings["MaxConcurrentCalls"]))
                config.MaxConcurrentCalls = int.Parse(settings["MaxConcurrentCalls"]);
            // int.Parse throws FormatException on non-numeric text; FtsOptions and FtsTimeout stay
            // 0 when absent.
            if (!string.IsNullOrEmpty(settings["FtsOptions"]))
                config.FtsOptions = int.Parse(settings["FtsOptions"]);
            if (!string.IsNullOrEmpty(settings["FtsTimeout"]))
                config.FtsTimeout = int.Parse(settings["FtsTimeout"]);
            config.EncodedWeltadorUserForPushRegister = settings["EncodedWeltadorUserForPushRegister"];
            config.EncodedWeltadorPasswordForPushRegister = settings["EncodedWeltadorPasswordForPushRegister"];
            return config;
        }
    }
}
