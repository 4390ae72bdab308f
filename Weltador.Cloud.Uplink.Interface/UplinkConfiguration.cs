/*
 * Holds an uplink's settings in a form XmlSerializer can read and write: Create loads a file, Save
 * writes one, and the copy constructor takes the values from any IUplinkConfiguration.
 * FtsServerURL is computed from AppServerURL on each read and kept out of the XML.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Weltador.Cloud.ObjectModel;

namespace Weltador.Cloud.Uplink
{
    /// <summary>
    /// The settings of one uplink instance as kept in its configuration file (XmlSerializer form).
    /// </summary>
    public class UplinkConfiguration : IUplinkConfiguration
    {
        public string SystemID { get; set; }
        public string SystemName { get; set; }
        public string AppServerURL { get; set; }
        public string UplinkURL { get; set; }
        public string ExternalUplinkURL { get; set; }
        public string KeyContainerName { get; set; }
        public string WELTADORCloudDownlinkURL { get; set; }
        public ApplicationVersion ApplicationVersion { get; set; }
        public int MaxConcurrentCalls { get; set; }
        public int FtsOptions { get; set; }
        public int FtsTimeout { get; set; }
        public string EncodedWeltadorUserForPushRegister { get; set; }
        public string EncodedWeltadorPasswordForPushRegister { get; set; }

        /// <summary>
        /// An empty or null AppServerURL gives null; a malformed one makes the Uri constructor
        /// throw on each read.
        /// </summary>
        [XmlIgnore]
        public Uri FtsServerURL
        {
            get { return string.IsNullOrEmpty(AppServerURL) ? null : FtsClient.FtsFromAppServerUri(new Uri(AppServerURL)); }
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor and runs it before filling
        /// elements, so a file without MaxConcurrentCalls keeps -1, meaning no throttling.
        /// </summary>
        public UplinkConfiguration()
        {
            MaxConcurrentCalls = -1;
        }

        /// <summary>
        /// Deserializes the file and copies the result into this instance through the copy
        /// constructor.
        /// </summary>
        public UplinkConfiguration(string file) : this(Create(file))
        {
        }

        /// <summary>
        /// This constructor does not chain to the parameterless one, so MaxConcurrentCalls is the
        /// source's value even when that is 0.
        /// </summary>
        public UplinkConfiguration(IUplinkConfiguration config)
        {
            SystemID = config.SystemID;
            SystemName = config.SystemName;
            AppServerURL = config.AppServerURL;
            UplinkURL = config.UplinkURL;
            ExternalUplinkURL = config.ExternalUplinkURL;
            KeyContainerName = config.KeyContainerName;
            WELTADORCloudDownlinkURL = config.WELTADORCloudDownlinkURL;
            ApplicationVersion = config.ApplicationVersion;
            MaxConcurrentCalls = config.MaxConcurrentCalls;
            FtsOptions = config.FtsOptions;
            FtsTimeout = config.FtsTimeout;
            EncodedWeltadorUserForPushRegister = config.EncodedWeltadorUserForPushRegister;
            EncodedWeltadorPasswordForPushRegister = config.EncodedWeltadorPasswordForPushRegister;
        }

        public static UplinkConfiguration Create(string file)
        {
            XmlSerializer xs = new XmlSerializer(typeof(UplinkConfiguration));
            // FileMode.Open throws FileNotFoundException when the file is missing; the stream
            // closes on success and failure alike.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                return (UplinkConfiguration) xs.Deserialize(fs);
            }
        }

        public void Save(string file)
        {
            XmlSerializer xs = new XmlSerializer(typeof(UplinkConfiguration));
            // FileMode.Create replaces an existing file, truncating it before writing.
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                xs.Serialize(fs, this);
            }
        }
    }
}
