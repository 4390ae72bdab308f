/*
 * Windows service that runs one uplink instance per process. On start it reads a configuration
 * file name from the process command line, loads the file and builds a Server from it. It
 * publishes that Server through the static UplinkWrapper.Server, logs empty settings and opens the
 * server's WCF host. It then contacts the application server and, unless started with -passive,
 * connects the uplink. Failures stop the service with distinct negative exit codes. OnStop closes
 * the host and clears the shared reference. The static members give the installers the names they
 * use to register and find instances.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;

using Weltador.Cloud.Uplink.Interface;

namespace Weltador.Cloud.Uplink.Service
{
    public class UplinkService : ServiceBase
    {
        /// <summary>
        /// Executable name the installer uses to build the /assemblypath argument and that
        /// ServiceRunning compares against process names.
        /// </summary>
        private const string SERVICE_NAME_EXE = "EvleFen.exe";

        private const string SERVICE_NAME_PREFIX = "EvleFen";
        /// <summary>
        /// Instance service name: instance 'Main' gives 'EvleFen - Main', which starts with the
        /// prefix the installer filters on.
        /// </summary>
        private const string SERVICE_NAME_FORMAT = SERVICE_NAME_PREFIX + " - {0}";

        private const string SERVICE_DISPLAY_NAME_FORMAT = "WELTADOR Cloud Uplink Service - {0}";

        private EventLog mEventLog;

        private ServiceHost mUplinkServiceHost;

        /// <summary>
        /// Set in OnStart once the configuration file has been read; null before that.
        /// </summary>
        IUplinkConfiguration mUplinkConfiguration;

        private System.ComponentModel.IContainer components;
               
        public static string ServiceExeName
        {
            get { return SERVICE_NAME_EXE; }
        }

        public static string ServiceNamePrefix
        {
            get { return SERVICE_NAME_PREFIX; }
        }

        /// <summary>
        /// Creates the event source in its log only when it does not exist yet, so repeated calls
        /// do not create it twice.
        /// </summary>
        public static void SetupEventLog()
        {
            if (!EventLog.SourceExists(UplinkEventLogInstaller.EventSource))
            {
                EventSourceCreationData eventLogSource = new EventSourceCreationData(UplinkEventLogInstaller.EventSource,
                                                                                     UplinkEventLogInstaller.EventLog);
                EventLog.CreateEventSource(eventLogSource);
            }
        }

        public static string FormatServiceName(string instanceName)
        {
            return string.Format(SERVICE_NAME_FORMAT, instanceName);
        }

        public static string FormatServiceDisplayName(string instanceName)
        {
            return string.Format(SERVICE_DISPLAY_NAME_FORMAT, instanceName);
        }

        public UplinkService()
        {
            InitializeComponent();
            SetupEventLog();
            // This log writes under the event source that SetupEventLog has just ensured.
            mEventLog = new EventLog();
            mEventLog.Source = UplinkEventLogInstaller.EventSource;
        }

        /// <summary>
        /// Only warns: an empty value is written as an Information entry, and startup continues.
        /// </summary>
        private void Check(string confParameterName, string confParameter)
        {
            if (string.IsNullOrEmpty(confParameter))
            {
                mEventLog.WriteEntry(string.Format("Configuration parameter [{0}] is empty", confParameterName));
            }
        }

        protected override void OnStart(string[] args)
        {                      
            // These are the service start parameters; -verbose hands the event log to
            // DebugUtil.LogToEventLog. They are separate from the process command line read below.
            if (args.Contains("-verbose")) DebugUtil.LogToEventLog(mEventLog);
            string executingDir = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;

            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // The process command line must be the executable path plus exactly one argument; any
            // other count means no file. A relative name such as 'EvleFen - Main.xml' is resolved
            // against the executable's folder, while Path.Combine keeps an absolute path as it is.
            string configFile = commandLineArgs.Length == 2 ? Path.Combine(executingDir, commandLineArgs[1]) : null;
            if (string.IsNullOrEmpty(configFile))
            {                
                mEventLog.WriteEntry("No configuration file specified.", EventLogEntryType.Error);
                // The exit codes tell failures apart: -1 no file given, -2 file missing, -3 file
                // unreadable, -4 no cloud connection.
                ExitCode = -1;
                this.Stop();
                return;
            }

            if (!File.Exists(configFile))
            {
                mEventLog.WriteEntry(string.Format("Configuration file '{0}' doesn't exist.", configFile), EventLogEntryType.Error);
                ExitCode = -2;
                this.Stop();
                return;
            }

            
            mEventLog.WriteEntry(string.Format("Reading Configuration file '{0}'.", configFile));
            try
            {
                mUplinkConfiguration = new UplinkConfiguration(configFile); 
            } 
            catch(Exception e)
            {
                mEventLog.WriteEntry("Couldn't read configuration file.\n" + e.Message, EventLogEntryType.Error);
                ExitCode = -3;
                this.Stop();
                return;
            }
            

            mEventLog.WriteEntry(string.Format("'{0}' - Instance starting:", mUplinkConfiguration.SystemID));
            
            var server = Server.Create(mUplinkConfiguration);

            // Shared through the static UplinkWrapper.Server until OnStop resets it to null.
            UplinkWrapper.Server = server;
            
            Check("AppServerUrl", server.AppServerURL);
            Check("UplinkURL", server.UplinkURL);
            
            Check("ShortName", server.SystemID);

            Check("LongName", server.SystemName);
            Check("WELTADORCloudDownlinkURL", server.WELTADORCloudDownlinkURL);
            Check("KeyContainerName", server.KeyContainerName);
            Check("ApplicationVersion", server.ApplicationVersion.ToString());

            mUplinkServiceHost = server.CreateServiceHost(false);

            // The endpoints are logged before Open, so the configured addresses appear even if
            // opening fails.
            foreach(var endPoint in mUplinkServiceHost.Description.Endpoints)
            {
                mEventLog.WriteEntry( string.Format("'{0}' - Endpoint created: {1}.", mUplinkConfiguration.SystemID, endPoint.Address), EventLogEntryType.Information);
            }

            mUplinkServiceHost.Open();

            // The results of these two calls are not checked here; only a failed uplink connection
            // stops the service.
            server.PingApplicationServer( mEventLog );

            server.InitializeApplicationServer(mEventLog);

            // -passive, from the start parameters, skips the cloud connection but keeps the local
            // host open.
            if (!args.Contains("-passive"))
            {
                if (!server.InitializeUplink())
                {
                    mEventLog.WriteEntry(string.Format("'{0}' - Failed to connect to WELTADOR Cloud: {1}.", mUplinkConfiguration.SystemID, server.WELTADORCloudDownlinkURL), EventLogEntryType.Error);
                    ExitCode = -4;
                    this.Stop();
                    return;
                }
                else
                {
                    mEventLog.WriteEntry(string.Format("'{0}' - Connected to WELTADOR Cloud: {1}.", mUplinkConfiguration.SystemID, server.WELTADORCloudDownlinkURL), EventLogEntryType.SuccessAudit);
                }
            }
            
        }

        protected override void OnStop()
        {
            mEventLog.WriteEntry( "Shutting down WELTADOR Cloud Uplink Service.", EventLogEntryType.Information );

            // The host is null when OnStart stopped before creating it, and a host that is already
            // closed is left alone.
            if (mUplinkServiceHost != null && mUplinkServiceHost.State != CommunicationState.Closed)
            {
                mUplinkServiceHost.Close();
            }

            UplinkWrapper.Server = null;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// The default service name is the bare prefix; installed instances run under names from
        /// FormatServiceName.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = SERVICE_NAME_PREFIX;
        }
    }
}
