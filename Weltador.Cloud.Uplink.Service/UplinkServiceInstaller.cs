/*
 * Installer, found through RunInstaller, that registers the service's event source in the
 * Application log. UplinkService reads the same source and log names through the static properties
 * and creates the source itself if it is missing at run time.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Diagnostics;

using Weltador.Cloud.Uplink;
using Weltador.Cloud.Uplink.Interface;

namespace Weltador.Cloud.Uplink.Service
{
    [RunInstaller(true)]
    public class UplinkEventLogInstaller : Installer
    {

        private const string EVENT_SOURCE = "EvleFen";
        private const string EVENT_LOG = "Application";

        private System.ComponentModel.IContainer components;
        
        private EventLogInstaller myEventLogInstaller;

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        public static string EventSource
        {
            get { return EVENT_SOURCE; }
        }

        public static string EventLog
        {
            get { return EVENT_LOG; }
        }

        /// <summary>
        /// A single EventLogInstaller carries the source. Adding it to Installers makes it run with
        /// this installer during install and uninstall.
        /// </summary>
        public UplinkEventLogInstaller() : base()
        {
            InitializeComponent();
            myEventLogInstaller = new EventLogInstaller();
            myEventLogInstaller.Source = EVENT_SOURCE;
            Installers.Add(myEventLogInstaller);

           
        }
    }
}
