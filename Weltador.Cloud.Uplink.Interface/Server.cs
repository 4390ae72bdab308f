/*
 * Wraps one uplink's configuration and drives its start-up: CreateServiceHost builds the unopened
 * WCF web host whose requests UplinkWrapper answers, the PingApplicationServer and
 * InitializeApplicationServer overloads report on the Application Server to the console or to an
 * event log, and InitializeUplink connects to the Cloud. Each property reads straight from the
 * configuration on every access.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

using Weltador.Cloud.Downlink.Interface;
using Weltador.Cloud.ObjectModel;

namespace Weltador.Cloud.Uplink.Interface
{
    /// <summary>
    /// One uplink instance: its script endpoint, its Application Server and its connection to the WELTADOR Cloud.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// User name that InitializeUplink signs in with; UPLINK is the ApplicationId of the
        /// ClientInfo it passes.
        /// </summary>
        private const string ITAS_USER = "ITAS";
        private const string UPLINK = "UPLINK";

        private IUplinkConfiguration mConfiguration;
        /// <summary>
        /// Assigned by InitializeUplink before Connect runs, so it holds the connection object even
        /// when Connect throws or leaves it unconnected.
        /// </summary>
        private CloudConnection mCloudConnection;

        public string SystemID { get { return mConfiguration.SystemID; } }
        public string SystemName { get { return mConfiguration.SystemName; } }
        public string AppServerURL { get { return mConfiguration.AppServerURL; } }
        public string UplinkURL { get { return mConfiguration.UplinkURL; } }
        public string KeyContainerName { get { return mConfiguration.KeyContainerName; } }
        public string WELTADORCloudDownlinkURL { get { return mConfiguration.WELTADORCloudDownlinkURL; } }
        public ApplicationVersion ApplicationVersion { get { return mConfiguration.ApplicationVersion; } }
        public int MaxConcurrentCalls { get { return mConfiguration.MaxConcurrentCalls; } }

        private Server(IUplinkConfiguration config)
        {
            mConfiguration = config;
        }

        public static Server Create(IUplinkConfiguration config)
        {
            return new Server(config);
        }

        /// <summary>
        /// Creates the host of the script endpoint at UplinkURL.
        /// </summary>
        /// <param name="includeExceptionDetailInFaults">Send the details of a failure back to the caller (console use).</param>
        public ServiceHost CreateServiceHost(bool includeExceptionDetailInFaults)
        {
            WebServiceHost host = new WebServiceHost(typeof(UplinkWrapper), new Uri(UplinkURL));
            WebHttpBinding binding = new WebHttpBinding();
            // WebHttpBinding in buffered mode needs MaxBufferSize equal to MaxReceivedMessageSize,
            // so both are raised to int.MaxValue to accept scripts of up to about 2 GB.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            // An empty address puts the endpoint at UplinkURL itself, so the operation's
            // UriTemplate makes the POST target UplinkURL followed by script.
            host.AddServiceEndpoint(typeof(IUplinkService), binding, "");

            // The default configuration holds -1 here, which leaves WCF's default throttling in
            // place.
            if (MaxConcurrentCalls > 0)
            {
                ServiceThrottlingBehavior throttling = new ServiceThrottlingBehavior();
                throttling.MaxConcurrentCalls = MaxConcurrentCalls;
                host.Description.Behaviors.Add(throttling);
            }
            // Find relies on the ServiceDebugBehavior that the host adds to its description by
            // default.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = includeExceptionDetailInFaults;
            return host;
        }

        public void PingApplicationServer()
        {
            string error;
            // Both overloads use the same TCP check, which waits up to five seconds.
            if (UplinkConfigurationExtensions.PingApplicationServer(AppServerURL, out error))
                Console.WriteLine("Application Server {0} is reachable.", AppServerURL);
            else
                Console.WriteLine("Application Server {0} is not reachable: {1}", AppServerURL, error);
        }

        public void PingApplicationServer(EventLog eventLog)
        {
            string error;
            if (UplinkConfigurationExtensions.PingApplicationServer(AppServerURL, out error))
                eventLog.WriteEntry(string.Format("'{0}' - Application Server {1} is reachable.", SystemID, AppServerURL), EventLogEntryType.Information);
            else
                eventLog.WriteEntry(string.Format("'{0}' - Application Server {1} is not reachable: {2}", SystemID, AppServerURL, error), EventLogEntryType.Warning);
        }

        public void InitializeApplicationServer()
        {
            // Reports only the URL and the configured application version; nothing is contacted.
            Console.WriteLine("Application Server: {0} ({1}).", AppServerURL, ApplicationVersion);
        }

        public void InitializeApplicationServer(EventLog eventLog)
        {
            eventLog.WriteEntry(string.Format("'{0}' - Application Server: {1} ({2}).", SystemID, AppServerURL, ApplicationVersion), EventLogEntryType.Information);
        }

        /// <summary>
        /// Connects to the WELTADOR Cloud as the ITAS user of this system: the ITAS certificate signs it in, no password.
        /// </summary>
        /// <returns>True when connected.</returns>
        public bool InitializeUplink()
        {
            try
            {
                // Only ApplicationId of the ClientInfo is filled in, and the password argument is
                // null.
                mCloudConnection = new CloudConnection(new ClientInfo() { ApplicationId = UPLINK }, SystemID, ITAS_USER, null, WELTADORCloudDownlinkURL);
                mCloudConnection.Connect();
                // The result comes from Connected, not from Connect returning without an
                // exception.
                return mCloudConnection.Connected;
            }
            catch (Exception e)
            {
                // Any failure, including one in the CloudConnection constructor, is traced and
                // reported as false instead of propagating.
                Trace.WriteLine(e.Message);
                return false;
            }
        }
    }
}
