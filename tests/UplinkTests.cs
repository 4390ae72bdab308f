/*
 * A fixture creates key material through make-cloud-keys.sh and runs CloudStandIn.exe on a free
 * loopback port, waiting for it to print "listening" before the tests that share its URL run;
 * Dispose kills it. The console tests run WeltadorCloudUplinkServer.exe under mono from
 * bin/programs, read its output asynchronously until it prompts for Enter, post an authenticated
 * script to its uplink URL and check the answer, or check the messages it prints when the
 * configFile argument is wrong. The configuration tests save an UplinkConfiguration and check each
 * field reads back, and that pinging a closed port fails with an error text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Weltador.Cloud.ObjectModel;
using Weltador.Cloud.Scripting;
using Weltador.Cloud.Uplink;
using Xunit;

namespace Weltador.Tests
{
    /// <summary>
    /// Key material (stubs/make-cloud-keys.sh) and the WELTADOR Cloud stand-in on a free loopback port, for the
    /// console uplink to connect to; the Application Server stand-in (stubs/mariadb/start.sh) must be running.
    /// </summary>
    public class UplinkCloudFixture : IDisposable
    {
        public const string SystemID = "UPTEST";
        public const string KeyContainer = "UplinkTestKey";
        /// <summary>
        /// Found by walking up from the test's base directory to the first folder holding
        /// Directory.Build.props.
        /// </summary>
        public static readonly string Root = FindRoot();
        public readonly string CloudUrl;
        private readonly Process mCloud;

        private static string FindRoot()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Directory.Build.props")))
            {
                // The trailing slash is trimmed because GetDirectoryName of "/r/tests/bin/"
                // returns "/r/tests/bin"; trimmed first, it gives the parent "/r/tests".
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            return root;
        }

        /// <summary>
        /// Public so the test classes pick uplink and closed ports the same way.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public UplinkCloudFixture()
        {
            string keys = Path.Combine(Path.GetTempPath(), "weltador-uplink-tests");
            // SystemID and KeyContainer are passed so the script creates the key under the
            // container name the uplink configuration later uses.
            Process make = Process.Start(new ProcessStartInfo("bash", String.Format("\"{0}\" {1} {2} \"{3}\"",
                Path.Combine(Root, "stubs", "make-cloud-keys.sh"), SystemID, KeyContainer, keys)) { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading all output before WaitForExit keeps a full output pipe from blocking the
            // script while the test waits for it.
            string output = make.StandardOutput.ReadToEnd();
            make.WaitForExit();
            Assert.True(make.ExitCode == 0, "stubs/make-cloud-keys.sh failed: " + output);

            int port = FreePort();
            CloudUrl = "http://127.0.0.1:" + port;
            mCloud = Process.Start(new ProcessStartInfo("mono", String.Format("\"{0}\" -keys \"{1}\" -port {2}",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudStandIn.exe"), keys, port)) { UseShellExecute = false, RedirectStandardOutput = true });
            ManualResetEvent listening = new ManualResetEvent(false);
            // Data is null at end of stream, so only a real line containing "listening" signals
            // readiness.
            mCloud.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
            mCloud.BeginOutputReadLine();
            Assert.True(listening.WaitOne(30000), "the Cloud stand-in did not start");
        }

        public void Dispose()
        {
            // Waiting after Kill ensures the process has ended before Dispose returns.
            mCloud.Kill();
            mCloud.WaitForExit();
        }
    }

    /// <summary>
    /// The console uplink (WeltadorCloudUplinkServer.exe in bin/programs) as a user starts it. In the Downlink tests'
    /// (implicit) collection, so that the two runs of stubs/make-cloud-keys.sh do not both make the ITAS certificate.
    /// </summary>
    [Collection("Test collection for Weltador.Tests.DownlinkTests")]
    public class UplinkConsoleTests : IClassFixture<UplinkCloudFixture>
    {
        private static readonly string Programs = Path.Combine(UplinkCloudFixture.Root, "bin", "programs");
        private static readonly string MariaDbPort = Environment.GetEnvironmentVariable("WELTADOR_MARIADB_PORT") ?? "33061";
        private readonly UplinkCloudFixture mCloud;

        public UplinkConsoleTests(UplinkCloudFixture cloud)
        {
            mCloud = cloud;
        }

        /// <summary>
        /// Standard input is redirected so the test can press Enter to end the console; standard
        /// output so it can be read.
        /// </summary>
        private static Process StartConsole(string arguments)
        {
            return Process.Start(new ProcessStartInfo("mono", "WeltadorCloudUplinkServer.exe " + arguments)
            {
                WorkingDirectory = Programs,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
        }

        [Fact]
        public void UplinkConsoleAnswersPostedScriptFromApplicationServer()
        {
            int port = UplinkCloudFixture.FreePort();
            string uplinkUrl = String.Format("http://127.0.0.1:{0}/{1}/", port, UplinkCloudFixture.SystemID);
            UplinkConfiguration config = new UplinkConfiguration();
            config.SystemID = UplinkCloudFixture.SystemID;
            config.SystemName = "Uplink test system";
            config.AppServerURL = "http://127.0.0.1:" + MariaDbPort + "/weltador";
            config.UplinkURL = uplinkUrl;
            config.KeyContainerName = UplinkCloudFixture.KeyContainer;
            config.WELTADORCloudDownlinkURL = mCloud.CloudUrl;
            config.ApplicationVersion = ApplicationVersion.APPS9;
            // Naming the file after the uplink port keeps configurations from different runs
            // apart.
            string configFile = Path.Combine(Path.GetTempPath(), "weltador-uplink-tests", "console-" + port + ".xml");
            config.Save(configFile);

            Process uplink = StartConsole("-configFile \"" + configFile + "\"");
            StringBuilder output = new StringBuilder();
            ManualResetEvent waiting = new ManualResetEvent(false);
            uplink.OutputDataReceived += (s, e) =>
            {
                // The handler runs on another thread while the test builds assertion messages from
                // the same builder, hence the lock.
                lock (output) output.AppendLine(e.Data);
                // The uplink prints this prompt once it is serving, which releases the wait below.
                if (e.Data != null && e.Data.Contains("[Press Enter to Exit]")) waiting.Set();
            };
            uplink.BeginOutputReadLine();
            try
            {
                Assert.True(waiting.WaitOne(60000), "the uplink did not start: " + output);
                Assert.Contains("Uplink Started.", output.ToString());

                // The fixture's script created this machine-store container, so the uplink holding
                // the same key can decrypt the OAEP-encrypted password.
                RSACryptoServiceProvider key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = UplinkCloudFixture.KeyContainer, Flags = CspProviderFlags.UseMachineKeyStore });
                string token = Convert.ToBase64String(key.Encrypt(Encoding.UTF8.GetBytes("weltador"), true));
                ServerCommandCollection commands = new ServerCommandCollection("UplinkTestTransaction");
                commands.RunAs = "weltador";
                commands.ClientLocale = "en-US";
                commands.AddServerCall(new ServerAuthentication("weltador", token, "UplinkTests"));
                ServerSelect select = new ServerSelect("Goose");
                // The bind variable S is set to "se", so concat yields "goose" on the first page
                // of at most ten rows.
                select.Statement = "select concat('goo', :S) as G from dual";
                select.PageSize = 10;
                select.Page = 0;
                select.SetBindVariable("S", "se");
                commands.AddServerCall(select);

                WebClient client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "text/plain; charset=utf-8";
                string answer = client.UploadString(uplinkUrl + "script", commands.ToScript(false));

                ServerCommandCollection result = new Parser().ParseScript(answer, "4.13.5806");
                // Exactly one authentication answer is expected; Single fails on none or several.
                Assert.Equal(ServerAuthentication.Status.OK, result.ServerCalls.OfType<ServerAuthentication>().Single().AuthStatus);
                Assert.Equal("goose", ((ServerSelect)result["Goose"]).ResultSet[0, "G"]);
            }
            finally
            {
                // An empty line answers the Enter prompt; a console still running after 20 seconds
                // is killed so the test run is not left waiting.
                uplink.StandardInput.WriteLine();
                if (!uplink.WaitForExit(20000)) uplink.Kill();
            }
        }

        [Theory]
        [InlineData("-configFile", "-configFile argument set, but no file specified.")]
        [InlineData("-configFile /nonexistent/uplink.xml", "Config file: /nonexistent/uplink.xml, doesn't exist")]
        public void UplinkConsoleConfigFileErrorsExit(string arguments, string message)
        {
            Process uplink = StartConsole(arguments);
            // ReadToEnd returns only when the console closes its output, so the whole output is
            // checked after it exits.
            string output = uplink.StandardOutput.ReadToEnd();
            Assert.True(uplink.WaitForExit(20000));
            Assert.Contains(message, output);
            // No "Endpoint" text means the console stopped before creating its endpoint.
            Assert.DoesNotContain("Endpoint", output);
        }

    }

    public class UplinkConfigurationTests
    {
        [Fact]
        public void UplinkConfigurationSurvivesSave()
        {
            UplinkConfiguration config = new UplinkConfiguration();
            config.SystemID = "SAVED";
            config.SystemName = "Saved system";
            config.AppServerURL = "http://127.0.0.1:33061/weltador";
            config.UplinkURL = "http://127.0.0.1:8091/SAVED/";
            config.ExternalUplinkURL = "https://uplink.example/SAVED/";
            config.KeyContainerName = "SavedKey";
            config.WELTADORCloudDownlinkURL = "http://127.0.0.1:8095";
            config.ApplicationVersion = ApplicationVersion.Foundation1_5_x;
            config.MaxConcurrentCalls = 7;
            // FtsOptions is stored as an int of flags, here KeepAlive and SendHead, and read back
            // by casting to FtsOption.
            config.FtsOptions = (int)(FtsOption.KeepAlive | FtsOption.SendHead);
            config.FtsTimeout = 60000;
            config.EncodedWeltadorUserForPushRegister = Convert.ToBase64String(Encoding.UTF8.GetBytes("pushuser"));
            // The non-ASCII character checks that the decoded password reads back unchanged
            // through UTF-8 and Base64.
            config.EncodedWeltadorPasswordForPushRegister = Convert.ToBase64String(Encoding.UTF8.GetBytes("pushpässword"));
            string file = Path.Combine(Path.GetTempPath(), "weltador-uplink-saved-" + Guid.NewGuid().ToString("N") + ".xml");
            config.Save(file);

            // The file is deleted right after reading, before any assertion can fail and leave it
            // behind.
            IUplinkConfiguration read = new UplinkConfiguration(file);
            File.Delete(file);
            Assert.Equal("SAVED", read.SystemID);
            Assert.Equal("Saved system", read.SystemName);
            Assert.Equal(config.AppServerURL, read.AppServerURL);
            Assert.Equal(config.UplinkURL, read.UplinkURL);
            Assert.Equal(config.ExternalUplinkURL, read.ExternalUplinkURL);
            Assert.Equal("SavedKey", read.KeyContainerName);
            Assert.Equal(config.WELTADORCloudDownlinkURL, read.WELTADORCloudDownlinkURL);
            Assert.Equal(ApplicationVersion.Foundation1_5_x, read.ApplicationVersion);
            Assert.Equal(7, read.MaxConcurrentCalls);
            Assert.True(((FtsOption)read.FtsOptions).IsSet(FtsOption.SendHead) && !((FtsOption)read.FtsOptions).IsSet(FtsOption.SendChunked));
            Assert.Equal(60000, read.FtsTimeout);
            Assert.Equal("pushuser", read.WeltadorUser());
            Assert.Equal("pushpässword", read.WeltadorPassword());
        }

        [Fact]
        public void UplinkPingFailsOnClosedPort()
        {
            string error;
            // FreePort releases the port it found, so nothing listens there and the ping must
            // return false with a non-empty error.
            Assert.False(UplinkConfigurationExtensions.PingApplicationServer("http://127.0.0.1:" + UplinkCloudFixture.FreePort() + "/weltador", out error));
            Assert.False(String.IsNullOrEmpty(error));
        }
    }
}
