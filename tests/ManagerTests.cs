/*
 * Checks that the instance configuration dialog, given a saved uplink configuration, hands every
 * setting back so a configuration rebuilt from it saves the same values. The dialog is a Windows
 * Forms form, so EnsureDisplay first gives the process an X display, starting a virtual X server
 * when none is set. The test writes a configuration file, opens the dialog on it, saves a
 * configuration made from the dialog over the file, reads it back, deletes it and compares each
 * field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Weltador.Cloud.ObjectModel;
using Weltador.Cloud.Uplink;
using Weltador.Cloud.Uplink.ServiceManager;
using Xunit;

namespace Weltador.Tests
{
    public class ManagerTests
    {
        /// <summary>
        /// setenv changes the native process environment through libc, which is where native X
        /// client code reads DISPLAY from.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        // Windows Forms under mono needs an X display: without one, a private Xvfb for as long as this process runs.
        private static void EnsureDisplay()
        {
            // An existing DISPLAY is used as it is.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            // The display number is 90 plus the last two decimal digits of the process id, giving
            // 90 to 189; process 4321, for example, gets display 111.
            int pid = Process.GetCurrentProcess().Id, display = 90 + pid % 100;
            // The shell starts Xvfb in the background, checks every second whether this process
            // still exists (kill -0 only tests it), and once it is gone kills the server through
            // $!, the id of the last background job.
            string command = string.Format("Xvfb :{0} -nolisten tcp -screen 0 1024x768x24 & while kill -0 {1} 2>/dev/null; do sleep 1; done; kill $!", display, pid);
            Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + command + "\"") { UseShellExecute = false });
            // Waits up to 50 × 100 ms, five seconds in all, for the server's socket file; DISPLAY
            // is set even if the file never appears.
            for (int i = 0; i < 50 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                Thread.Sleep(100);
            setenv("DISPLAY", ":" + display, 1);
        }

        [Fact]
        public void ConfigurationDialogGivesTheInstanceFileBackAsEditedAndItIsSaved()
        {
            EnsureDisplay();
            // The file lives in the temp folder and is deleted before the assertions.
            string file = Path.Combine(Path.GetTempPath(), "EvleFen - MGRTEST.xml");
            new UplinkConfiguration
            {
                SystemID = "MGRTEST", SystemName = "Manager test", AppServerURL = "http://127.0.0.1:47811/weltador",
                UplinkURL = "http://127.0.0.1:47820/MGRTEST/", ExternalUplinkURL = "http://uplink.example/MGRTEST/",
                KeyContainerName = "MgrKey", WELTADORCloudDownlinkURL = "http://127.0.0.1:47830",
                ApplicationVersion = ApplicationVersion.Foundation1_5_x, MaxConcurrentCalls = 8,
                FtsOptions = (int)(FtsOption.SendChunked | FtsOption.KeepAlive), FtsTimeout = 60000,
                EncodedWeltadorUserForPushRegister = Convert.ToBase64String(Encoding.UTF8.GetBytes("ALAIN")),
                EncodedWeltadorPasswordForPushRegister = Convert.ToBase64String(Encoding.UTF8.GetBytes("secret"))
            }.Save(file);

            // what Configuration does: the dialog filled from the instance's file, OK writes a new configuration made from it
            UplinkConfiguration saved;
            using (var dialog = new frmInstanceConfiguration(new UplinkConfiguration(file)))
            {
                // The dialog itself implements IUplinkConfiguration, so the values it holds are
                // read through the interface.
                IUplinkConfiguration edited = dialog;
                // FtsServerURL was never set above; the dialog derives it from AppServerURL's host
                // and port with the path /fts/.
                Assert.Equal(new Uri("http://127.0.0.1:47811/fts/"), edited.FtsServerURL);
                // The rebuilt configuration overwrites the original file, which is then read
                // afresh, so each assertion below covers a full save-and-load cycle.
                new UplinkConfiguration(edited).Save(file);
                saved = new UplinkConfiguration(file);
            }
            // Deleting before asserting means a failed assertion does not leave the file behind.
            File.Delete(file);

            Assert.Equal("MGRTEST", saved.SystemID);
            Assert.Equal("Manager test", saved.SystemName);
            Assert.Equal("http://127.0.0.1:47811/weltador", saved.AppServerURL);
            Assert.Equal("http://127.0.0.1:47820/MGRTEST/", saved.UplinkURL);
            Assert.Equal("http://uplink.example/MGRTEST/", saved.ExternalUplinkURL);
            Assert.Equal("MgrKey", saved.KeyContainerName);
            Assert.Equal("http://127.0.0.1:47830", saved.WELTADORCloudDownlinkURL);
            Assert.Equal(ApplicationVersion.Foundation1_5_x, saved.ApplicationVersion);
            Assert.Equal(8, saved.MaxConcurrentCalls);
            Assert.Equal((int)(FtsOption.SendChunked | FtsOption.KeepAlive), saved.FtsOptions);
            Assert.Equal(60000, saved.FtsTimeout);
            // WeltadorUser and WeltadorPassword return the decoded text of the encoded fields.
            Assert.Equal("ALAIN", saved.WeltadorUser());
            Assert.Equal("secret", saved.WeltadorPassword());
        }
    }
}
