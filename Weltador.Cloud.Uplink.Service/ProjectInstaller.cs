/*
 * Custom setup steps for the service package, run by the setup framework because of RunInstaller.
 * Install stores the TargetDir parameter in the saved state so Uninstall can read it back. On
 * uninstall the user decides whether to keep the per-instance uplink services. On No, every
 * service whose name starts with the uplink prefix is unregistered through its own
 * TransactedInstaller, then the base uninstall runs, then the prefixed XML configuration files are
 * deleted. Each failing step shows an Abort/Retry/Ignore box: Abort throws InstallException, Retry
 * recurses and Ignore moves on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using System.Diagnostics;

namespace Weltador.Cloud.Uplink.Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Title of every message box this installer shows.
        /// </summary>
        private const string caption = "WELTADOR Cloud Uplink Service Manger";

        private System.ComponentModel.IContainer components;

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
        }

        #endregion

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        public override void Install( IDictionary stateSaver )
        {
            // The setup must pass TargetDir as a custom action parameter; a missing key yields
            // null here and the install fails with an exception.
            string targetDir = Context.Parameters["TargetDir"].ToString();
            // Kept in the saved state so Uninstall can read the same path back from savedState.
            stateSaver.Add( "TargetDir", targetDir );
            base.Install( stateSaver );
        }

        public override void Uninstall( IDictionary savedState )
        {
            string targetDir = (string)savedState["TargetDir"];
            // The literal is two backslash characters; a path ending with both has the last one
            // cut, so it then ends in a single backslash.
            if( targetDir.EndsWith( "\\\\" ) )
            {
                targetDir = targetDir.Substring( 0, targetDir.Length - 1 );
            }
            string  question = "Do you want to keep installed uplink services and configuration files?" + Environment.NewLine + 
                               Environment.NewLine +
                                                                  "Only select this if you plan to install a new version immediately," + Environment.NewLine +
                                                                  "since the uplink services will only work when the WELTADOR Cloud Uplink Service Manager is installed.";

            // Yes keeps services and files and is the default button; only No sets removeServices.
            bool removeServices = MessageBox.Show(question, caption, 
                                  MessageBoxButtons.YesNo, 
                                  MessageBoxIcon.Question, 
                                  MessageBoxDefaultButton.Button1
                                  ) == DialogResult.No;

                

            // An empty target directory skips unregistering. The service list is taken once here,
            // before any removal starts.
            if (removeServices && !string.IsNullOrEmpty(targetDir))
            {
                RemoveServices(targetDir, GetServices());
            }

            // The base uninstall runs after the instance services are removed and before the
            // config files are deleted. The deletion repeats the removeServices and empty-path
            // checks.
            base.Uninstall( savedState );

            DeleteConfigFiles(targetDir, removeServices);
        }

        /// <summary>
        /// Collects every installed service whose name starts with the prefix. This covers the bare
        /// 'EvleFen' name and each instance named by FormatServiceName, e.g. 'EvleFen - Main'.
        /// </summary>
        private List<ServiceController> GetServices()
        {
            List<ServiceController> services = new List<ServiceController>();
            foreach(ServiceController sc in ServiceController.GetServices())
            {
                if (sc.ServiceName.StartsWith(UplinkService.ServiceNamePrefix))
                {
                    services.Add(sc);
                }
            }

            return services;
        }

        private bool ServiceRunning()
        {
            foreach (Process p in Process.GetProcesses())
            {
                if (p.ProcessName == UplinkService.ServiceExeName)
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Reads fresh controllers from GetServices, so the status is current at call time; an
        /// empty list counts as all stopped.
        /// </summary>
        private bool AllServicesStopped()
        {
            foreach (ServiceController sc in GetServices())
            {
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Sends Stop only to a service that is not already stopped, then waits up to ten seconds.
        /// A timeout throws and lands in the catch like any other failure.
        /// </summary>
        private void StopService(ServiceController sc)
        {
            try
            {
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                }
                sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));

            }
            catch (Exception e)
            {
                var message = string.Format("Couldn't stop service: {0}.\n", sc.ServiceName);
                var result = MessageBox.Show(message + e.Message, caption, MessageBoxButtons.AbortRetryIgnore);

                // Abort fails the uninstall with InstallException, Retry runs the whole stop
                // attempt again recursively, and Ignore leaves the service as it is.
                switch (result)
                {
                    case DialogResult.Abort:
                        {
                            throw new InstallException(message, e);
                        }
                    case DialogResult.Retry:
                        {
                            StopService(sc);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Stops every prefixed service if any is still running, then checks again. If some remain,
        /// the user aborts, retries the whole pass or ignores. targetDir is only handed on to the
        /// retry.
        /// </summary>
        private void StopServices(string targetDir)
        {
            var services = GetServices();

            if (!AllServicesStopped())
            {
                foreach (ServiceController sc in services)
                {
                    StopService(sc);
                }
            }

            if (!AllServicesStopped())
            {
                string message = "Couldn't stop all WELTADOR Cloud Uplink Services.\n\n";
                var result = MessageBox.Show(message, caption, MessageBoxButtons.AbortRetryIgnore);
                switch(result)
                {
                    case DialogResult.Abort:
                        {
                            throw new InstallException(message);
                        }
                    case DialogResult.Retry:
                        {
                            StopServices(targetDir);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Unregisters one service by name: a UplinkServiceInstaller renamed to that service is
        /// wrapped in a TransactedInstaller whose Uninstall runs it.
        /// </summary>
        private void RemoveService(string serviceName, string targetDir)
        {           
            try
            {
                TransactedInstaller ti = new TransactedInstaller();

                UplinkServiceInstaller serviceInstaller = new UplinkServiceInstaller();
                serviceInstaller.WELTADORUplinkServiceInstaller.ServiceName = serviceName;
                ti.Installers.Add(serviceInstaller);

                // With targetDir 'C:\Uplink' this gives '/assemblypath=C:\Uplink\EvleFen.exe',
                // which passes the executable path to the installers through the context.
                var exePath = Path.Combine(string.Format("/assemblypath={0}", targetDir), UplinkService.ServiceExeName);
                string[] cmdline = { exePath };
                // The context parses this one argument into its Parameters; the log file path is
                // empty.
                var context = new InstallContext("", cmdline);
                ti.Context = context;
                ti.Uninstall(null);
            } 
            catch (Exception e)
            {
                var message = string.Format("Couldn't remove services: {0}.\n\n", serviceName);
                var result = MessageBox.Show(message + e.Message, caption, MessageBoxButtons.AbortRetryIgnore);

                switch(result)
                {
                    case DialogResult.Abort:
                        {
                            throw new InstallException(message, e);
                        }
                    case DialogResult.Retry:
                        {
                            // Retry first stops all prefixed services, so a service still running
                            // is stopped before removal is tried again.
                            StopServices(targetDir);
                            RemoveService(serviceName, targetDir);
                        }
                        break;
                }
            }                   
        }

        /// <summary>
        /// Removes the services one at a time in list order; an Abort on any of them ends the loop
        /// with an exception.
        /// </summary>
        private void RemoveServices(string targetDir, List<ServiceController> services)
        {
            foreach(ServiceController sc in services)
            {
                RemoveService(sc.ServiceName, targetDir);
            }
        }
        /// <summary>
        /// File.Delete does nothing for a file that is already gone, so only real errors, such as
        /// denied access, reach the prompt.
        /// </summary>
        private void DeleteConfigFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch(Exception e)
            {
                var message = string.Format("Couldn't delete configuration file: {0}.\n\n", fileName);
                var result = MessageBox.Show(message + e.Message, caption, MessageBoxButtons.AbortRetryIgnore);

                switch (result)
                {
                    case DialogResult.Abort:
                        {
                            throw new InstallException(message, e);
                        }
                    case DialogResult.Retry:
                        {
                            DeleteConfigFile(fileName);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Deletes only when the user chose removal and the directory is known. The pattern matches
        /// top-level files such as 'EvleFen - Main.xml', i.e. XML files whose names start with the
        /// prefix.
        /// </summary>
        private void DeleteConfigFiles(string targetDir, bool removeServices)
        {
            if (removeServices && !string.IsNullOrEmpty(targetDir))
            {                
                foreach (string fileName in Directory.EnumerateFiles(targetDir, UplinkService.ServiceNamePrefix + "*.xml"))
                {
                    DeleteConfigFile(fileName);
                }
            }
        }

    }
}
