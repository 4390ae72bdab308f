/*
 * Installs a uniquely named instance of the uplink service, starts it through ServiceController,
 * and checks both its HTTP endpoint and the Application and System event log entries written since
 * a recorded entry count. The static constructor points Mono's registry and event log at a temp
 * folder unless the environment already sets them. Each test writes its configuration file into
 * the exe's folder before installing. In finally it stops the instance if needed, uninstalls it
 * and deletes the file, so a failed assertion still leaves no service registered.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using Microsoft.Win32;
using Weltador.Cloud.Scripting;
using Weltador.Cloud.Uplink;
using Weltador.Cloud.Uplink.Service;
using Xunit;

namespace Weltador.Tests
{
	/// <summary>
	/// The EvleFen service as the Service Control Manager runs it: an instance is installed with the service's own
	/// installer (as the service manager does), started and stopped through ServiceController on the SCM stand-in
	/// (stubs/ServiceProcess), against the Application Server stand-in (stubs/mariadb/start.sh). The event log is
	/// Mono's local one in a folder of the test run.
	/// </summary>
	public class ServiceTests
	{
		const string KeyContainer = "WeltadorServiceTests";
		static readonly string Port = Environment.GetEnvironmentVariable("WELTADOR_MARIADB_PORT") ?? "33061";
		static readonly string ExeDir = AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>
		/// Runs before any member of the class is used, so every test and helper sees the
		/// redirected registry and event log; a value already set in the environment is kept.
		/// </summary>
		static ServiceTests()
		{
			string dir = Path.Combine(Path.GetTempPath(), "weltador-service-tests");
			if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
			if (Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") == null)
				Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "eventlog"));
		}

		/// <summary>
		/// Binding to port 0 lets the system pick an unused loopback port, which is read back and
		/// released so the service can bind it.
		/// </summary>
		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// A fresh installer is built for each call, and Uninstall rebuilds one from
		/// sc.ServiceName, so installing and removing use the same service name and assembly path.
		/// </summary>
		static TransactedInstaller Installer(string serviceName)
		{
			TransactedInstaller installer = new TransactedInstaller();
			UplinkServiceInstaller usi = new UplinkServiceInstaller();
			usi.WELTADORUplinkServiceInstaller.ServiceName = serviceName;
			installer.Installers.Add(usi);
			installer.Context = new InstallContext(null, new[] { "/assemblypath=" + Path.Combine(ExeDir, UplinkService.ServiceExeName) });
			return installer;
		}

		/// <summary>Installs an instance; configFile (a name in the exe's folder) goes to the end of its ImagePath.</summary>
		static ServiceController Install(string instance, string configFile)
		{
			// Eight hex characters of a new GUID keep names apart between runs, so an instance
			// left over from an earlier run cannot collide with this one.
			string serviceName = UplinkService.FormatServiceName(instance + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Installer(serviceName).Install(new Hashtable());
			// A null configFile leaves ImagePath as installed, which is how the -1 case starts the
			// service with no configuration argument.
			if (configFile != null)
			{
				// The name is quoted because the test file names contain spaces, for example
				// "EvleFen - ServiceTests-1a2b3c4d.xml".
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName))
					key.SetValue("ImagePath", (string)key.GetValue("ImagePath") + " \"" + configFile + "\"", RegistryValueKind.ExpandString);
			}
			return new ServiceController(serviceName);
		}

		static void Uninstall(ServiceController sc)
		{
			// Start-error cases already end Stopped, so they go straight to uninstalling.
			if (sc.Status != ServiceControllerStatus.Stopped)
			{
				sc.Stop();
				sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
			}
			Installer(sc.ServiceName).Uninstall(null);
		}

		static void WaitWhilePending(ServiceController sc)
		{
			// Polls every 200 ms at most 300 times, about 60 seconds, and returns at the first
			// status not ending in "Pending", leaving the caller's assertion to judge that state.
			for (int i = 0; i < 300 && sc.Status.ToString().EndsWith("Pending"); i++)
				System.Threading.Thread.Sleep(200);
		}

		/// <summary>
		/// Skipping the first `from` entries returns only the messages written after Count was
		/// taken for this test.
		/// </summary>
		static string[] Messages(string log, int from)
		{
			using (EventLog eventLog = new EventLog(log))
				return eventLog.Entries.Cast<EventLogEntry>().Skip(from).Select(e => e.Message).ToArray();
		}

		/// <summary>
		/// A log that doesn't exist yet counts as empty, so a fresh event log folder starts reading
		/// from its first entry.
		/// </summary>
		static int Count(string log)
		{
			if (!EventLog.Exists(log))
				return 0;
			using (EventLog eventLog = new EventLog(log))
				return eventLog.Entries.Count;
		}

		static string Configuration(string file, string systemId, string cloudUrl)
		{
			UplinkConfiguration cfg = new UplinkConfiguration();
			cfg.SystemID = systemId;
			cfg.SystemName = "Service tests";
			cfg.AppServerURL = "http://127.0.0.1:" + Port + "/weltador";
			cfg.UplinkURL = "http://127.0.0.1:" + FreePort() + "/" + systemId + "/";
			cfg.KeyContainerName = KeyContainer;
			cfg.WELTADORCloudDownlinkURL = cloudUrl;
			cfg.ApplicationVersion = Weltador.Cloud.ObjectModel.ApplicationVersion.APPS9;
			cfg.Save(Path.Combine(ExeDir, file));
			return cfg.UplinkURL;
		}

		/// <summary>
		/// The password is encrypted with OAEP under the same machine-store key container the
		/// configuration names, so the service can decrypt it with that container.
		/// </summary>
		static string Script()
		{
			ServerCommandCollection t = new ServerCommandCollection("Tx");
			t.CustomerUplinkVersion = "4.13.5806";
			t.RunAs = "weltador";
			t.ClientLocale = "en-US";
			CspParameters csp = new CspParameters { KeyContainerName = KeyContainer, Flags = CspProviderFlags.UseMachineKeyStore };
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(csp))
				t.AddServerCall(new ServerAuthentication("weltador", Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes("weltador"), true)), "Service tests"));
			ServerSelect select = new ServerSelect("Goose");
			select.Statement = "select 'goose' as WORD from dual";
			t.AddServerCall(select);
			return t.ToScript(false);
		}

		[Fact]
		public void ServiceStartedWithItsConfigurationServesScriptsAndStops()
		{
			UplinkService.SetupEventLog();
			// Taken before the service starts, so later reads see only this run's messages.
			int from = Count("Application");
			string configFile = "EvleFen - ServiceTests-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".xml";
			// Nothing listens on this Cloud URL, yet the test expects the -passive start to reach
			// Running with no "WELTADOR Cloud:" log message.
			string uplinkUrl = Configuration(configFile, "SVCTEST", "http://127.0.0.1:" + FreePort());
			ServiceController sc = Install("ServiceTests", configFile);
			try
			{
				sc.Start(new[] { "-passive" });
				WaitWhilePending(sc);
				// The failure message carries the log entries, so a start that didn't reach
				// Running shows why.
				Assert.True(ServiceControllerStatus.Running == sc.Status, string.Join("\n", Messages("Application", from)));

				string answer;
				using (WebClient client = new WebClient())
				{
					client.Headers[HttpRequestHeader.ContentType] = "text/plain";
					answer = client.UploadString(uplinkUrl + "script", Script());
				}
				ServerCommandCollection commands = new Parser().ParseScript(answer, "4.13.5806");
				// Index 0 is the authentication, the first call Script adds.
				Assert.Equal(ServerAuthentication.Status.OK, ((ServerAuthentication)commands.ServerCalls[0]).AuthStatus);
				Assert.Equal("goose", ((ServerSelect)commands["Goose"]).ResultSet[0, "WORD"]);

				sc.Stop();
				sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
				string[] messages = Messages("Application", from);
				Assert.Contains("'SVCTEST' - Instance starting:", messages);
				Assert.Contains("'SVCTEST' - Endpoint created: " + uplinkUrl + ".", messages);
				Assert.DoesNotContain(messages, m => m.Contains("WELTADOR Cloud:"));
				Assert.Contains("Shutting down WELTADOR Cloud Uplink Service.", messages);
				// Once stopped, the endpoint must no longer answer, so the same post has to fail.
				Assert.Throws<WebException>(() => new WebClient().UploadString(uplinkUrl + "script", Script()));
			}
			finally
			{
				Uninstall(sc);
				File.Delete(Path.Combine(ExeDir, configFile));
			}
		}

		/// <summary>
		/// Content "" writes a valid configuration whose Cloud URL has no listener, null writes no
		/// file, and other text is written as the file; instance null installs without any
		/// configuration argument.
		/// </summary>
		[Theory]
		[InlineData(null, null, -1, "No configuration file specified.")]
		[InlineData("missing", null, -2, "doesn't exist.")]
		[InlineData("unreadable", "not a configuration", -3, "Couldn't read configuration file.")]
		[InlineData("cloud", "", -4, "Failed to connect to WELTADOR Cloud")]
		public void ServiceStartErrorStopsItWithItsExitCode(string instance, string content, int exitCode, string message)
		{
			UplinkService.SetupEventLog();
			// Two counts because the exit code is reported in the System log while the service's
			// own messages go to Application.
			int from = Count("Application"), fromSystem = Count("System");
			string configFile = instance == null ? null : "EvleFen - ServiceTests-" + instance + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".xml";
			if (content == "")
				Configuration(configFile, "SVCCLOUD", "http://127.0.0.1:" + FreePort());
			else if (content != null)
				File.WriteAllText(Path.Combine(ExeDir, configFile), content);
			ServiceController sc = Install("ServiceTests-" + instance, configFile);
			try
			{
				// Started without -passive, so the "cloud" case tries to connect and fails with
				// -4.
				sc.Start();
				WaitWhilePending(sc);

				Assert.Equal(ServiceControllerStatus.Stopped, sc.Status);
				string[] messages = Messages("Application", from);
				Assert.Contains(messages, m => m.Contains(message));
				Assert.Contains("Shutting down WELTADOR Cloud Uplink Service.", messages);
				// The service-specific error text in the System log carries the exit code, for
				// example -2 for a missing file.
				Assert.Contains("The " + sc.ServiceName + " service terminated with the following service-specific error: " + exitCode, Messages("System", fromSystem));
			}
			finally
			{
				Uninstall(sc);
				if (configFile != null)
					File.Delete(Path.Combine(ExeDir, configFile));
			}
		}
	}
}
