using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Weltador.Cloud.Uplink.Service
{
    public class UplinkServiceInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        
        private System.ServiceProcess.ServiceProcessInstaller weltadorUplinkProcessInstaller;
        private ServiceInstaller weltadorUplinkServiceInstaller;

        public ServiceInstaller WELTADORUplinkServiceInstaller
        {
            get { return weltadorUplinkServiceInstaller; }
            set { weltadorUplinkServiceInstaller = value; }
        }
        
        public UplinkServiceInstaller()
        {
            InitializeComponent();
        }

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
            weltadorUplinkProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();

            weltadorUplinkServiceInstaller = new ServiceInstaller();

            weltadorUplinkProcessInstaller.Account = ServiceAccount.LocalSystem;

            weltadorUplinkProcessInstaller.Password = null;

            weltadorUplinkProcessInstaller.Username = null;

            weltadorUplinkServiceInstaller.Description = "The WELTADOR Cloud Uplink Service connects the WELTADOR Application Server to the WELTADOR Cloud, enabling cloud applications to connect with the local Application Server.";

            weltadorUplinkServiceInstaller.DisplayName = "WELTADOR Cloud Uplink Service";

            weltadorUplinkServiceInstaller.ServiceName = UplinkService.ServiceNamePrefix;

            weltadorUplinkServiceInstaller.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new Installer[] {
            weltadorUplinkProcessInstaller,
            weltadorUplinkServiceInstaller});

        }

        #endregion
    }
}
