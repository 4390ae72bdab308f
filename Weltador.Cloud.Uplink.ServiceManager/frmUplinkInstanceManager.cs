/*
 * Manages the Uplink service instances on this machine from a Windows Forms window. The service
 * list shows each service from ServiceController.GetServices whose name starts with the Uplink
 * prefix, and every item keeps its ServiceController in Tag. Most actions read the selected item
 * or walk those tags, and UpdateUI then enables the buttons from their statuses. Creating an
 * instance installs a service, writes an XML configuration named after it beside the executable
 * and appends that file to the service's registry ImagePath; removing uninstalls it and deletes
 * the file. Restarts stop services, then a shared one-second timer polls until they have stopped
 * and starts them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;

using Weltador.Cloud.Uplink.Service;

namespace Weltador.Cloud.Uplink.ServiceManager
{
   internal partial class frmUplinkInstanceManager : Form
   {
      /// <summary>
      /// Event log entries received while the form is open. A stack is used so that
      /// RefreshEventLog, which enumerates it, lists the newest entry first.
      /// </summary>
      private Stack<EventLogEntry> logEntries = new Stack<EventLogEntry>();
      /// <summary>
      /// Folder of this executable. The service executable, the console server and every instance's
      /// "&lt;serviceName&gt;.xml" configuration are looked up here.
      /// </summary>
      private string executionPath;
      /// <summary>
      /// The single poll timer for a pending restart. Starting any restart disposes the previous
      /// timer first, so only one restart is monitored at a time.
      /// </summary>
      private System.Threading.Timer serviceRestartTimer = null;
      private EventLog serviceEventLog;

      /// <summary>
      /// Delegate used to marshal EntryWritten notifications onto the UI thread. It is recreated on
      /// every entry.
      /// </summary>
      private UpdateUIDelegate updateUIDelegate;
      /// <summary>
      /// True from the moment a restart stops services until the monitor starts them again. While
      /// it is set, UpdateUI keeps the Start, Restart, Start All, Restart All and Verbose controls
      /// disabled.
      /// </summary>
      private bool restarting = false;
      /// <summary>
      /// Milliseconds to pause after each service start in StartAll and MonitorRestartAll. It is
      /// read from the ServiceStartInterval app setting on Load, and a missing or non-numeric value
      /// leaves it at 0, meaning no pause.
      /// </summary>
      private int serviceStartInterval;

      /// <summary>
      /// Start arguments passed to a service when the Verbose box is checked.
      /// </summary>
      private string[] VERBOSE_PARAMETERS = new string[] { "-verbose" };

      public frmUplinkInstanceManager()
      {
         InitializeComponent();
         // Directory of the executing assembly. For example, an assembly at C:\App\Mgr.exe gives
         // C:\App.
         executionPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
      }

      /// <summary>
      /// Enables each button from the current list and selection. Call it after anything that
      /// changes statuses, items or selection.
      /// </summary>
      private void UpdateUI()
      {
         bool anyInstance = (listViewServices.Items.Count > 0);
         // Exactly one selected item counts as a selection. GetSelectedService relies on this,
         // because it reads SelectedItems[0].
         bool instanceSelected = (listViewServices.SelectedIndices.Count == 1);

         buttonRemoveInstance.Enabled = instanceSelected;
         buttonConfiguration.Enabled = instanceSelected;

         buttonStartAll.Enabled = anyInstance && AnyServiceInStatus(ServiceControllerStatus.Stopped) && !restarting;
         buttonStopAll.Enabled = anyInstance && AnyServiceInStatus(ServiceControllerStatus.Running);
         buttonRestartAll.Enabled = anyInstance && AnyServiceInStatus(ServiceControllerStatus.Running) && !restarting;

         if (instanceSelected)
         {
            ServiceController sc = this.GetSelectedService();

            buttonStart.Enabled = (sc.Status == ServiceControllerStatus.Stopped) && !restarting;
            buttonStop.Enabled = (sc.Status == ServiceControllerStatus.Running);
            buttonRestart.Enabled = (sc.Status == ServiceControllerStatus.Running) && !restarting;

            // The Verbose flag only applies to a start, so it can be changed only while the
            // selected service is stopped.
            checkBoxVerbose.Enabled = (sc.Status == ServiceControllerStatus.Stopped) && !restarting;
         }
         else
         {
            buttonStart.Enabled = false;
            buttonStop.Enabled = false;
            buttonRestart.Enabled = false;
         }
      }
      /// <summary>
      /// Returns true only if every listed controller reports the given status. An empty list
      /// returns true, because the loop never runs.
      /// </summary>
      public bool AllServicesInStatus(ServiceControllerStatus status)
      {
         for (int i = 0; i < listViewServices.Items.Count; i++)
         {
            ServiceController sc = (ServiceController)listViewServices.Items[i].Tag;
            if (sc.Status != status)
            {
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Returns true as soon as one listed controller has the status. An empty list returns false.
      /// </summary>
      private bool AnyServiceInStatus(ServiceControllerStatus status)
      {
         for (int i = 0; i < listViewServices.Items.Count; i++)
         {
            ServiceController sc = (ServiceController)listViewServices.Items[i].Tag;
            if (sc.Status == status)
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Takes the controller stored in the first selected item's Tag. The caller must make sure an
      /// item is selected.
      /// </summary>
      private ServiceController GetSelectedService()
      {
         return (ServiceController)listViewServices.SelectedItems[0].Tag;
      }

      #region Create / Remove instance

      /// <summary>
      /// Uninstalls the named service, then deletes its XML configuration. If Uninstall throws, the
      /// file is kept and the error is shown in a message box.
      /// </summary>
      private void RemoveInstance(string serviceName)
      {
         try
         {
            // The display name is left empty here, because the uninstall works from the service
            // name alone.
            TransactedInstaller ti = CreateInstaller(serviceName, "");
            Cursor = Cursors.WaitCursor;
            ti.Uninstall(null);

            // Delete the configuration file.
            FileInfo fi = new FileInfo(Path.Combine(executionPath, serviceName + ".xml"));
            fi.Delete();
         }
         catch (Exception ex)
         {
            MessageBox.Show(string.Format("Error while removing service: {0}.\n\n", serviceName) + ex.Message,
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
         }
         finally
         {
            Cursor = Cursors.Default;
         }
      }

      /// <summary>
      /// Builds a TransactedInstaller wrapping a single UplinkServiceInstaller for the given names.
      /// Install and Uninstall therefore either complete fully or roll back.
      /// </summary>
      private TransactedInstaller CreateInstaller(string serviceName, string displayName)
      {
         TransactedInstaller installer = new TransactedInstaller();

         UplinkServiceInstaller usi = new UplinkServiceInstaller();
         usi.WELTADORUplinkServiceInstaller.ServiceName = serviceName;
         usi.WELTADORUplinkServiceInstaller.DisplayName = displayName;

         installer.Installers.Add(usi);

         // The "/assemblypath=" context parameter points the installer at the Uplink service
         // executable in executionPath, so every instance runs that same binary.
         string path = string.Format("/assemblypath={0}", Path.Combine(executionPath, UplinkService.ServiceExeName));
         string[] commandLineOptions = { path };
         InstallContext uplinkInstallContext = new InstallContext(null, commandLineOptions);
         installer.Context = uplinkInstallContext;

         return installer;
      }

      /// <summary>
      /// Creates an instance in order: build the configuration, install the service, write
      /// "&lt;serviceName&gt;.xml", then append that file to the service's ImagePath. Any exception
      /// stops the remaining steps and is reported, and the list and buttons are refreshed either
      /// way.
      /// </summary>
      private void CreateInstance(string instanceName)
      {
         Cursor = Cursors.WaitCursor;
         try
         {
            UplinkConfiguration cfg = new UplinkConfiguration();

            // Use the instance name as the system ID.
            cfg.SystemID = instanceName;

            // Create the Uplink URL for this service by finding the domain and host names.
            string domain_name = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();
            // Appends the domain only when the host name does not already contain it. For example,
            // host "web" and domain "lan" give "web.lan", while host "web.lan" stays "web.lan".
            string fqhn = (hostName.Contains(domain_name)) ? hostName : hostName + "." + domain_name;

            // Create the short name for this instance that is contained within the full name.
            int dotPositionOfIns = instanceName.IndexOf('.');
            // Uses the text before the first dot as the URL path segment. For example,
            // "alpha.beta" gives "alpha", while "alpha" and ".x" (dot at index 0) are kept whole.
            string shortInstanceName = (dotPositionOfIns > 0) ? instanceName.Substring(0, dotPositionOfIns) : instanceName;

            // Set the Uplink URL to http://<Hostname>/<InstanceName>
            cfg.UplinkURL = string.Format("http://{0}/{1}/", fqhn, shortInstanceName);

            string serviceName = UplinkService.FormatServiceName(instanceName);
            string serviceDisplayName = UplinkService.FormatServiceDisplayName(instanceName);
            TransactedInstaller installer = CreateInstaller(serviceName, serviceDisplayName);

            // Install records its rollback information in this state dictionary.
            Hashtable savedState = new Hashtable();
            installer.Install(savedState);

            // Create the configuration file
            XmlSerializer xs = new XmlSerializer(typeof(UplinkConfiguration));
            // FileMode.CreateNew throws if a file of this name already exists. By then the service
            // has already been installed, and the catch below only reports the error.
            FileStream fs = new FileStream(Path.Combine(executionPath, serviceName + ".xml"), FileMode.CreateNew);
            xs.Serialize(fs, cfg);
            fs.Close();

            // Modify the service imagepath to include the .xml at the end of the exe
            AddServiceParameter(serviceName);
         }
         catch (Exception ex)
         {
            MessageBox.Show("Couldn't create Service." + Environment.NewLine + Environment.NewLine + ex.Message,
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
         }
         finally
         {
            Cursor = Cursors.Default;
         }

         RefreshServiceList();
         UpdateUI();
      }

      /// <summary>
      /// Adds the quoted configuration file name as an argument at the end of the service's
      /// registry ImagePath. The service then receives its XML path on every start.
      /// </summary>
      private static void AddServiceParameter(string serviceName)
      {
         try
         {
            RegistryKey rkeyServiceRoot = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);
            string imagePath = (string)rkeyServiceRoot.GetValue("ImagePath");

            // Appends only when the path ends in ".exe" followed by that character. Once the
            // argument has been added, the value ends in .xml instead, so calling this again does
            // not append a second argument.
            if (imagePath.EndsWith(@".exe" + (char)34))
            {
               imagePath = imagePath + string.Format(" \"{0}.xml\"", serviceName);
               // Written back as ExpandString so that environment variables in the path still
               // expand.
               rkeyServiceRoot.SetValue("ImagePath", imagePath, RegistryValueKind.ExpandString);
            }
            rkeyServiceRoot.Close();
         }
         catch
         {
            MessageBox.Show("Couldn't add startup parameters, this service will not work. Remove it and try again.",
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
         }
      }
      #endregion

      #region Refresh

      /// <summary>
      /// Rebuilds the service list from scratch with new ServiceController objects. Each later
      /// status check on the items therefore reads these new controllers. The selection is lost on
      /// each rebuild.
      /// </summary>
      private void RefreshServiceList()
      {
         Cursor = Cursors.WaitCursor;
         listViewServices.BeginUpdate();

         listViewServices.Items.Clear();
         foreach (ServiceController sc in ServiceController.GetServices())
         {
            // Only services whose name starts with the Uplink prefix count as instances, and this
            // prefix is the only filter applied.
            if (sc.ServiceName.StartsWith(UplinkService.ServiceNamePrefix))
            {
               ListViewItem item = new ListViewItem(sc.DisplayName);
               item.SubItems.Add(sc.Status.ToString());
               // The controller is kept in Tag; every other method in this class gets its services
               // from here.
               item.Tag = sc;

               listViewServices.Items.Add(item);
               listViewServices.View = View.Details;
            }
         }

         listViewServices.EndUpdate();
         Cursor = Cursors.Default;
      }

      /// <summary>
      /// Redraws the event list from logEntries, newest first. The columns are level, time written,
      /// source, instance id and category.
      /// </summary>
      private void RefreshEventLog()
      {
         listViewWrittenEvents.BeginUpdate();
         listViewWrittenEvents.Items.Clear();

         foreach (EventLogEntry entry in logEntries)
         {
            string entryType = entry.EntryType.ToString();
            // Shows SuccessAudit as "Audit Success" and leaves the other entry type names
            // unchanged.
            string levelString = ((entryType == "SuccessAudit") ? "Audit Success" : entryType);

            ListViewItem item = new ListViewItem(levelString);
            item.Tag = entry;
            item.SubItems.Add(entry.TimeWritten.ToString());
            item.SubItems.Add(entry.Source);
            item.SubItems.Add(entry.InstanceId.ToString());
            // Shows the category "(0)" as "None".
            string categoryString = ((entry.Category == "(0)") ? "None" : entry.Category);
            item.SubItems.Add(categoryString);

            // Set icon
            switch (entry.EntryType)
            {
               case EventLogEntryType.Information:
                  item.ImageIndex = 0;
                  break;
               case EventLogEntryType.Error:
                  item.ImageIndex = 1;
                  break;
               case EventLogEntryType.SuccessAudit:
                  item.ImageIndex = 2;
                  break;
               case EventLogEntryType.Warning:
               case EventLogEntryType.FailureAudit:
                  item.ImageIndex = 3;
                  break;
               default: break;
            }

            listViewWrittenEvents.Items.Add(item);
         }

         listViewWrittenEvents.EndUpdate();
      }
      #endregion

      #region Restart services

      /// <summary>
      /// Timer callback for RestartSelectedService, run every second. Once the named service
      /// reports Stopped, it stops polling, starts the service and clears restarting.
      /// </summary>
      private void MonitorRestart(Object state)
      {
         // The timer ticks on a pool thread: the list view is the UI thread's.
         if (InvokeRequired)
         {
            Invoke(new TimerCallback(MonitorRestart), state);
            return;
         }

         // The state is the service name, so each tick builds a new controller and reads the
         // current status.
         ServiceController s = new ServiceController((string)state);

         if (s.Status == ServiceControllerStatus.Stopped)
         {
            // The timer is disposed before Start so that no later tick tries to start the service
            // again.
            if (serviceRestartTimer != null)
            {
               serviceRestartTimer.Dispose();
               serviceRestartTimer = null;
            }
            s.Start();
            restarting = false;
         }

         RefreshServiceList();
      }

      /// <summary>
      /// Timer callback for RestartAll. It waits until every listed service reports Stopped, then
      /// starts each stopped one, pausing serviceStartInterval between starts.
      /// </summary>
      private void MonitorRestartAll(Object state)
      {
         if (InvokeRequired)
         {
            Invoke(new TimerCallback(MonitorRestartAll), state);
            return;
         }

         // Start them again once all have stopped.
         if (AllServicesInStatus(ServiceControllerStatus.Stopped))
         {
            if (serviceRestartTimer != null)
            {
               serviceRestartTimer.Dispose();
               serviceRestartTimer = null;
            }
            restarting = false;

            for (int i = 0; i < listViewServices.Items.Count; i++)
            {
               ServiceController sc = (ServiceController)listViewServices.Items[i].Tag;
               if (sc.Status == ServiceControllerStatus.Stopped)
               {
                  sc.Start();
                  // This sleep runs on the UI thread, because the callback was marshalled there
                  // above.
                  Thread.Sleep(serviceStartInterval);
               }
            }
         }

         // Rebuilding the list gives the next tick new controllers to check.
         RefreshServiceList();
      }
      #endregion

      #region Logging

      /// <summary>
      /// Signature of UpdateLog, used for marshalling from the event log thread.
      /// </summary>
      private delegate void UpdateUIDelegate(EntryWrittenEventArgs e);

      /// <summary>
      /// Runs on the UI thread for each new entry. It also rebuilds the service list and the button
      /// states, so status changes show up whenever the Uplink source writes an entry.
      /// </summary>
      private void UpdateLog(EntryWrittenEventArgs e)
      {
         logEntries.Push(e.Entry);

         RefreshEventLog();
         RefreshServiceList();
         UpdateUI();
      }

      /// <summary>
      /// Sets the title of another process's window. The console menu item uses it to label the
      /// launched server.
      /// </summary>
      [DllImport("user32.dll", EntryPoint = "SetWindowText")]
      private static extern void SetWindowText(IntPtr hWnd, string windowName);
      #endregion

      #region Start / Stop / Restart service
      /// <summary>
      /// Signature of ConfigureInstance. It is called through BeginInvoke so that the configuration
      /// is saved off the UI thread.
      /// </summary>
      private delegate ServiceController ConfigureInstanceCB(ServiceController sc, UplinkConfiguration ucn, string configFile);

      /// <summary>
      /// Starts the selected service, passing VERBOSE_PARAMETERS as start arguments when Verbose is
      /// checked. Errors show the inner exception's message when there is one.
      /// </summary>
      private void StartSelectedService()
      {
         ServiceController sc = this.GetSelectedService();

         Cursor = Cursors.WaitCursor;
         try
         {
            if (checkBoxVerbose.Checked)
            {
               sc.Start(VERBOSE_PARAMETERS);
            }
            else
            {
               sc.Start();
               buttonStart.Enabled = false;
            }
         }
         catch (Exception ex)
         {
            string message = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
            MessageBox.Show(message,
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
         }
         finally
         {
            Cursor = Cursors.Default;
         }
      }

      /// <summary>
      /// Starts every listed service that is stopped, pausing serviceStartInterval milliseconds
      /// after each. The first exception ends the loop, so the remaining services are not started.
      /// </summary>
      private void StartAll()
      {
         Cursor = Cursors.WaitCursor;
         try
         {
            for (int i = 0; i < listViewServices.Items.Count; i++)
            {
               ServiceController sc = (ServiceController)listViewServices.Items[i].Tag;
               if (sc.Status == ServiceControllerStatus.Stopped)
               {
                  if (checkBoxVerbose.Checked)
                  {
                     sc.Start(VERBOSE_PARAMETERS);
                  }
                  else
                  {
                     sc.Start();
                  }
                  Thread.Sleep(serviceStartInterval);
               }
            }
         }
         catch (Exception ex)
         {
            string message = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
            MessageBox.Show(message,
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
         }
         finally
         {
            Cursor = Cursors.Default;
         }
      }

      /// <summary>
      /// Sends a stop to the selected service without waiting for it to finish. The Stop button is
      /// disabled until the next UpdateUI.
      /// </summary>
      private void StopSelectedService()
      {
         ServiceController sc = this.GetSelectedService();

         Cursor = Cursors.WaitCursor;
         try
         {
            sc.Stop();
            buttonStop.Enabled = false;
         }
         catch (Exception ex)
         {
            string message = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
            MessageBox.Show(message,
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
         }
         finally
         {
            Cursor = Cursors.Default;
         }
      }

      /// <summary>
      /// Sends a stop to every running service in the list. An exception on one service skips the
      /// rest.
      /// </summary>
      private void StopAll()
      {
         Cursor = Cursors.WaitCursor;
         try
         {
            for (int i = 0; i < listViewServices.Items.Count; i++)
            {
               ServiceController sc = (ServiceController)listViewServices.Items[i].Tag;
               if (sc.Status == ServiceControllerStatus.Running)
               {
                  sc.Stop();
               }
            }
         }
         catch (Exception ex)
         {
            string message = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
            MessageBox.Show(message,
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
         }
         finally
         {
            Cursor = Cursors.Default;
         }
      }

      /// <summary>
      /// Stops the selected service, then starts a timer that first fires after 1000 ms and repeats
      /// every 1000 ms. It passes the service name to MonitorRestart, which starts the service
      /// again once it has stopped.
      /// </summary>
      private void RestartSelectedService()
      {
         try
         {
            ServiceController sc = this.GetSelectedService();
            sc.Stop();
            // The shared timer is replaced so that only one restart monitor is ever active.
            if (serviceRestartTimer != null)
            {
               serviceRestartTimer.Dispose();
               serviceRestartTimer = null;
            }
            restarting = true;
            serviceRestartTimer = new System.Threading.Timer(new TimerCallback(MonitorRestart), sc.ServiceName, 1000, 1000);
         }
         catch (Exception ex)
         {
            string message = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
            MessageBox.Show(message,
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
         }
      }

      /// <summary>
      /// Stops every running service, then lets MonitorRestartAll wait for all of them to stop
      /// before starting them again. If a stop throws, no timer is started and restarting stays
      /// unchanged.
      /// </summary>
      private void RestartAll()
      {
         try
         {
            for (int i = 0; i < listViewServices.Items.Count; i++)
            {
               ServiceController s = (ServiceController)listViewServices.Items[i].Tag;
               if (s.Status == ServiceControllerStatus.Running)
               {
                  s.Stop();
               }
            }

            if (serviceRestartTimer != null)
            {
               serviceRestartTimer.Dispose();
               serviceRestartTimer = null;
            }
            restarting = true;
            serviceRestartTimer = new System.Threading.Timer(new TimerCallback(MonitorRestartAll), null, 1000, 1000);
         }
         catch (Exception ex)
         {
            string message = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
            MessageBox.Show(message,
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
         }
      }

      /// <summary>
      /// Loads the selected instance's XML, shows the configuration dialog and saves on OK. A file
      /// that cannot be read is reported, and no dialog is shown.
      /// </summary>
      private void EditConfiguration()
      {
         ServiceController sc = GetSelectedService();
         string configFile = Path.Combine(executionPath, sc.ServiceName + ".xml");

         UplinkConfiguration ucn;
         try
         {
            ucn = new UplinkConfiguration(configFile);
         }
         catch (Exception ex)
         {
            MessageBox.Show(string.Format("Error while reading configuration file: {0}.\n\n", configFile) + ex.Message,
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            return;
         }

         frmInstanceConfiguration cfg = new frmInstanceConfiguration(ucn);
         if (cfg.ShowDialog() == DialogResult.OK)
         {
            // Make a new configuration from the one the user specified to avoid handling 
            // the sharing of data with frmInstanceConfiguration
            UplinkConfiguration cfg2 = new UplinkConfiguration(cfg);
            ConfigureInstanceCB cb = new ConfigureInstanceCB(ConfigureInstance);
            // The delegate itself is passed as the async state so that EndConfigure can call
            // EndInvoke on it.
            cb.BeginInvoke(sc, cfg2, configFile, new AsyncCallback(EndConfigure), cb);
         }
      }

      /// <summary>
      /// Runs on a pool thread. It saves the configuration and returns the controller, or returns
      /// null after reporting a save error.
      /// </summary>
      private ServiceController ConfigureInstance(ServiceController sc, UplinkConfiguration ucn, string configFile)
      {
         try
         {
            ucn.Save(configFile);
            return sc;
         }
         catch (Exception ex)
         {
            ShowMessage(string.Format(Properties.Resources.Culture,
               Properties.Resources.WriteConfigErrorFormat, configFile, ex.Message), MessageBoxIcon.Error);
         }
         return null;
      }

      /// <summary>
      /// Signature of ShowMessage, used to marshal it onto the UI thread.
      /// </summary>
      private delegate void MessageCB(string message, MessageBoxIcon icon);

      /// <summary>
      /// Completion callback, run off the UI thread. When the save succeeded and the service is
      /// running, it shows the restart notice.
      /// </summary>
      private void EndConfigure(IAsyncResult result)
      {
         ConfigureInstanceCB cb = (ConfigureInstanceCB)result.AsyncState;
         ServiceController sc = cb.EndInvoke(result);
         if ((sc != null) && (sc.Status == ServiceControllerStatus.Running))
         {
            ShowMessage(Properties.Resources.RestartService, MessageBoxIcon.Information);
         }
      }

      /// <summary>
      /// Shows a message box owned by this form. When called from another thread, it re-invokes
      /// itself on the UI thread and waits for it.
      /// </summary>
      private void ShowMessage(string message, MessageBoxIcon icon)
      {
         if (InvokeRequired)
         {
            MessageCB cb = new MessageCB(ShowMessage);
            this.Invoke(cb, message, icon);
         }
         else
         {
            MessageBox.Show(this, message, Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title, MessageBoxButtons.OK, icon);
         }
      }

      /// <summary>
      /// Clears the received entries and the message text, then redraws the now empty event list.
      /// </summary>
      private void ClearEventLog()
      {
         logEntries.Clear();

         textBoxMessage.Text = "";
         RefreshEventLog();
      }
      #endregion

      #region Event handling
      /// <summary>
      /// Reads the start interval and fills the service list before anything else. It then makes
      /// sure the Uplink event source exists and subscribes to new entries.
      /// </summary>
      private void frmUplinkInstances_Load(object sender, EventArgs e)
      {
         int.TryParse(ConfigurationManager.AppSettings.Get("ServiceStartInterval"), out serviceStartInterval);

         RefreshServiceList();
         UpdateUI();

         // A missing source is reported and then created through UplinkService.SetupEventLog
         // before the log is opened.
         if (!EventLog.SourceExists(UplinkEventLogInstaller.EventSource))
         {
            MessageBox.Show(string.Format("EventLog: {0} doesn't exist, installation is incomplete", UplinkEventLogInstaller.EventSource));
            UplinkService.SetupEventLog();
         }
         serviceEventLog = new EventLog();
         serviceEventLog.Source = UplinkEventLogInstaller.EventSource;
         serviceEventLog.EntryWritten += new EntryWrittenEventHandler(serviceEventLog_EntryWritten);
         // Raising is turned on only after the handler is attached.
         serviceEventLog.EnableRaisingEvents = true;
      }

      /// <summary>
      /// EntryWritten is raised on a worker thread, and Invoke runs UpdateLog synchronously on the
      /// UI thread.
      /// </summary>
      private void serviceEventLog_EntryWritten(object sender, EntryWrittenEventArgs e)
      {
         updateUIDelegate = new UpdateUIDelegate(this.UpdateLog);
         Invoke(updateUIDelegate, e);
      }

      private void buttonCreateInstance_Click(object sender, EventArgs e)
      {
         frmNewInstance addInstance = new frmNewInstance();
         if (addInstance.ShowDialog() == DialogResult.OK)
         {
            CreateInstance(addInstance.SystemID);
         }
      }

      private void buttonRemoveInstance_Click(object sender, EventArgs e)
      {
         // Only reachable with exactly one item selected, because UpdateUI enables the button only
         // then.
         ServiceController sc = this.GetSelectedService();

         // A service must report Stopped before it can be removed. Any other status is refused
         // with a message.
         if (sc.Status != ServiceControllerStatus.Stopped)
         {
            MessageBox.Show("The service must be stopped before it can be removed.",
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            return;
         }

         if (MessageBox.Show(string.Format("Are you sure you want to remove '{0}'.", sc.DisplayName),
                             Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                             MessageBoxButtons.YesNo,
                             MessageBoxIcon.Question) == DialogResult.Yes)
         {
            RemoveInstance(sc.ServiceName);
            RefreshServiceList();
            UpdateUI();
         }
      }

      private void buttonConfiguration_Click(object sender, EventArgs e)
      {
         EditConfiguration();
      }

      private void buttonRefresh_Click(object sender, EventArgs e)
      {
         RefreshServiceList();
      }

      private void buttonClearEventLog_Click(object sender, EventArgs e)
      {
         ClearEventLog();
      }

      private void buttonStart_Click(object sender, EventArgs e)
      {
         StartSelectedService();
      }

      private void buttonStop_Click(object sender, EventArgs e)
      {
         StopSelectedService();
      }

      private void buttonRestart_Click(object sender, EventArgs e)
      {
         RestartSelectedService();
      }

      private void buttonStartAll_Click(object sender, EventArgs e)
      {
         StartAll();
      }

      private void listViewWrittenEvents_SelectedIndexChanged(object sender, EventArgs e)
      {
         // Shows the full message of the first selected entry. Clearing the selection leaves the
         // text as it was.
         if (listViewWrittenEvents.SelectedItems.Count > 0)
         {
            EventLogEntry entry = (EventLogEntry)listViewWrittenEvents.SelectedItems[0].Tag;
            textBoxMessage.Text = entry.Message;
         }
      }

      private void listViewServices_SelectedIndexChanged(object sender, EventArgs e)
      {
         UpdateUI();
      }

      private void buttonStopAll_Click(object sender, EventArgs e)
      {
         StopAll();
      }

      private void buttonRestartAll_Click(object sender, EventArgs e)
      {
         RestartAll();
      }

      private void contextMenuStripServices_Opening(object sender, CancelEventArgs e)
      {
         // The Console item is enabled only when a selected service is stopped.
         ServiceController sc = (listViewServices.SelectedItems.Count > 0) ? this.GetSelectedService() : null;
         toolStripMenuItemConsole.Enabled = (sc != null) && (sc.Status == ServiceControllerStatus.Stopped);
      }

      /// <summary>
      /// Runs the server executable directly with file logging and this instance's configuration,
      /// instead of starting the service.
      /// </summary>
      private void toolStripMenuItemConsole_Click(object sender, EventArgs e)
      {
         ServiceController sc = GetSelectedService();
         string configFile = Path.Combine(executionPath, sc.ServiceName + ".xml");

         ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(executionPath, "WeltadorCloudUplinkServer.exe"),
                                                     string.Format("-logToFile -configFile \"{0}\"", configFile));
         psi.UseShellExecute = false;

         Process cs = new Process();
         cs.StartInfo = psi;
         try
         {
            cs.Start();
            // Waits a second so the new process has a main window, then retitles it with the
            // configuration path.
            Thread.Sleep(1000);
            SetWindowText(cs.MainWindowHandle, string.Format("WELTADOR Cloud Uplink Server - '{0}'", configFile));
         }
         catch (Exception ex)
         {
            MessageBox.Show(string.Format("Error while starting console application: {0}.\n\n", psi.FileName) + ex.Message,
                            Weltador.Cloud.Uplink.ServiceManager.Properties.Resources.Title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
         }
      }

      private void listViewServices_MouseDoubleClick(object sender, MouseEventArgs e)
      {
         EditConfiguration();
      }

      /// <summary>
      /// Enter ('\r') opens the configuration editor, just like a double click.
      /// </summary>
      private void listViewServices_KeyPress(object sender, KeyPressEventArgs e)
      {
         if (e.KeyChar == '\r')
         {
            EditConfiguration();
         }
      }

      #endregion

      /// <summary>
      /// Closes this main window.
      /// </summary>
      private void exitToolStripMenuItem_Click(object sender, EventArgs e)
      {
         Close();
      }

      /// <summary>
      /// Shows the About dialog modally.
      /// </summary>
      private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
      {
         frmAbout about = new frmAbout();
         about.ShowDialog();
      }


   }
}
