/*
 * Tests CloudConnection against a CloudStandIn.exe process that the fixture starts under mono on a
 * free loopback port, after a shell script has made key material for system DLTEST. xUnit hands
 * one fixture to every test in DownlinkTests, so all tests share that process, the notes stored in
 * it and its collected standard output. Each test therefore uses its own note id prefix (P-, I-,
 * X-, E-). Several tests search the collected output to see which requests reached the service and
 * what status each got. The last test instead hosts its own WebServiceHost to follow an unexpected
 * exception through WebOperationUtils on both sides.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using Weltador.Cloud.Downlink.Interface;
using Weltador.Cloud.ObjectModel;
using Weltador.Cloud.ObjectModel.Exceptions;
using Xunit;

namespace Weltador.Tests
{
    /// <summary>
    /// Tests build it with only NoteId set to name one stored note for GetOne, BinaryGet, DeleteOne
    /// or Delete, and with no fields set to ask Get for all notes.
    /// </summary>
    public class DownlinkNote : Resource
    {
        [Field(Key = true)]
        public string NoteId { get; set; }

        [Field]
        public string Text { get; set; }

        [Field]
        public byte[] Data { get; set; }
    }

    [ServiceContract]
    public interface IDownlinkFailingService
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "fail")]
        Stream Fail(Stream request);
    }

    /// <summary>A Cloud service whose operation fails unexpectedly and reports it with WebOperationUtils.</summary>
    public class DownlinkFailingService : IDownlinkFailingService
    {
        /// <summary>
        /// Always returns the error stream for an InvalidOperationException whose inner IOException
        /// holds a file path; the last test checks that neither that path nor a stack trace reaches
        /// the response body.
        /// </summary>
        public Stream Fail(Stream request)
        {
            try
            {
                throw new InvalidOperationException("Order store offline", new IOException("/srv/orders/db unreadable"));
            }
            catch (Exception e)
            {
                return WebOperationUtils.ReturnErrorStream(e);
            }
        }
    }

    /// <summary>
    /// Makes the key material (stubs/make-cloud-keys.sh) and runs the WELTADOR Cloud stand-in on a free loopback port.
    /// </summary>
    public class DownlinkStandInFixture : IDisposable
    {
        /// <summary>
        /// Passed both to the key script and to every CloudConnection, so both sides use the same
        /// system.
        /// </summary>
        public const string SystemID = "DLTEST";
        /// <summary>
        /// Passed to the process as -sessionSeconds; the expiry test sleeps one second longer than
        /// this, 4 seconds.
        /// </summary>
        public const int SessionSeconds = 3;
        public readonly string Url;
        private readonly Process mStandIn;
        /// <summary>
        /// Appended from the output event, which runs off the test thread, and read through Log
        /// from tests, so both sides lock it.
        /// </summary>
        private readonly StringBuilder mLog = new StringBuilder();

        public DownlinkStandInFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the output directory toward the root until it finds the script;
            // TrimEnd('/') lets GetDirectoryName drop a whole directory rather than only a
            // trailing slash.
            while (!File.Exists(Path.Combine(root, "stubs", "make-cloud-keys.sh")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            string keys = Path.Combine(Path.GetTempPath(), "weltador-downlink-tests");
            Run("bash", String.Format("\"{0}\" {1} DownlinkTestKey \"{2}\"", Path.Combine(root, "stubs", "make-cloud-keys.sh"), SystemID, keys));
            // Binding port 0 makes the system pick a free port, which is read and then released
            // for the service to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Url = "http://127.0.0.1:" + port;
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudStandIn.exe");
            mStandIn = Start("mono", String.Format("\"{0}\" -keys \"{1}\" -port {2} -sessionSeconds {3}", exe, keys, port, SessionSeconds));
            // The handler is attached before BeginOutputReadLine so no line is lost; the
            // constructor fails if no line containing "listening" arrives within 30 seconds.
            ManualResetEvent listening = new ManualResetEvent(false);
            mStandIn.OutputDataReceived += (s, e) =>
            {
                lock (mLog)
                {
                    mLog.AppendLine(e.Data);
                }
                // e.Data is null once the output stream ends.
                if (e.Data != null && e.Data.Contains("listening"))
                {
                    listening.Set();
                }
            };
            mStandIn.BeginOutputReadLine();
            Assert.True(listening.WaitOne(30000), "the Cloud stand-in did not start");
        }

        public string Log
        {
            get
            {
                lock (mLog)
                {
                    return mLog.ToString();
                }
            }
        }

        private static Process Start(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        private static void Run(string file, string arguments)
        {
            // Reads all output before WaitForExit; the script only counts as run when it exits
            // with 0 and its output contains "ITAS".
            Process process = Start(file, arguments);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0 && output.Contains("ITAS"), "stubs/make-cloud-keys.sh failed: " + output);
        }

        public void Dispose()
        {
            // Ends the shared process once, after the last test of the class.
            mStandIn.Kill();
            mStandIn.WaitForExit();
        }
    }

    public class DownlinkTests : IClassFixture<DownlinkStandInFixture>
    {
        private readonly DownlinkStandInFixture mCloud;

        public DownlinkTests(DownlinkStandInFixture cloud)
        {
            mCloud = cloud;
        }

        private CloudConnection Connect(string user)
        {
            // The user "ITAS" gets ApplicationId "UPLINK" and every other user gets
            // "DownlinkTests"; all connect with the password "secret".
            ClientInfo clientInfo = new ClientInfo { AppName = "DownlinkTests", ApplicationId = user == "ITAS" ? "UPLINK" : "DownlinkTests", Locale = "en-US", ProtocolVersion = "1.0" };
            CloudConnection connection = new CloudConnection(clientInfo, DownlinkStandInFixture.SystemID, user, "secret", mCloud.Url);
            connection.Connect();
            return connection;
        }

        [Fact]
        public void DownlinkPasswordPathGetsASessionThatLaterCallsCarry()
        {
            CloudConnection connection = Connect("alice");
            Assert.True(connection.Connected);
            Assert.False(String.IsNullOrEmpty(connection.SessionID));

            connection.Put(new DownlinkNote { NoteId = "P-1", Text = "first", Data = Encoding.UTF8.GetBytes("one") });
            connection.Put(new DownlinkNote { NoteId = "P-2", Text = "second", Data = Encoding.UTF8.GetBytes("two") });
            Assert.Equal("second", connection.GetOne(new DownlinkNote { NoteId = "P-2" }).Text);
            // Get returns every stored note, including those from other tests, so only the P- ones
            // are counted.
            Assert.Equal(2, connection.Get(new DownlinkNote()).FindAll(n => n.NoteId.StartsWith("P-")).Count);
            using (StreamReader reader = new StreamReader(connection.BinaryGet(new DownlinkNote { NoteId = "P-1" })))
            {
                Assert.Equal("one", reader.ReadToEnd());
            }
            Assert.Equal("P-1", connection.DeleteOne(new DownlinkNote { NoteId = "P-1" }).NoteId);
            Assert.Null(connection.GetOne(new DownlinkNote { NoteId = "P-1" }));
        }

        [Fact]
        public void DownlinkItasPathGetsAndUsesAnAuthenticatorToken()
        {
            CloudConnection connection = Connect("ITAS");
            Assert.True(connection.Connected);
            // On this path the test expects no session id, and expects the log to show the token
            // request answered with 200.
            Assert.Null(connection.SessionID);

            Assert.Equal("I-1", connection.PutOne(new DownlinkNote { NoteId = "I-1", Text = "from the uplink" }).NoteId);
            Assert.Equal("from the uplink", connection.GetOne(new DownlinkNote { NoteId = "I-1" }).Text);
            Assert.Contains("AuthenticatorTokenDummy -> 200", mCloud.Log);
        }

        [Fact]
        public void DownlinkCloudErrorHeadersBecomeTypedExceptions()
        {
            CloudConnection connection = Connect("alice");

            // Built from a system id, URL and the token "forged" alone, so the service must reject
            // it with an authorization error.
            CloudAuthorizationException unauthorized = Assert.Throws<CloudAuthorizationException>(() => new CloudConnection(DownlinkStandInFixture.SystemID, mCloud.Url, "forged").Get(new DownlinkNote()));
            Assert.Equal(CloudAuthorizationException.ErrorType.Other, unauthorized.ErrorID);
            Assert.Equal("Wrong authenticator token", unauthorized.Message);

            // Asking for data of a note that does not exist is expected to give an app error,
            // while deleting it gives a resource error.
            CloudAppException notFound = Assert.Throws<CloudAppException>(() => connection.BinaryGet(new DownlinkNote { NoteId = "E-none" }));
            Assert.Equal(CloudAppException.ErrorType.Other, notFound.ErrorID);

            CloudResourceException resource = Assert.Throws<CloudResourceException>(() => connection.Delete(new DownlinkNote { NoteId = "E-none" }));
            Assert.Equal(CloudResourceException.ErrorType.Application, resource.ErrorID);
            Assert.StartsWith("No Weltador.Tests.DownlinkNote matches", resource.Message);

            // A null resource gives a body the service cannot read as JSON, expected back as an
            // internal server error naming JsonReaderException.
            CloudInternalServerException internalError = Assert.Throws<CloudInternalServerException>(() => connection.Put<DownlinkNote>(null));
            Assert.Contains("JsonReaderException", internalError.Message);
        }

        [Fact]
        public void DownlinkExpiredSessionReconnectsOnce()
        {
            CloudConnection connection = Connect("alice");
            string firstSession = connection.SessionID;
            connection.Put(new DownlinkNote { NoteId = "X-1", Text = "kept" });
            // Logins are counted before the wait so that only the relogin caused by the expired
            // session is measured.
            int logins = Count(mCloud.Log, "AuthenticationDummy -> 200");

            Thread.Sleep((DownlinkStandInFixture.SessionSeconds + 1) * 1000);
            Assert.Equal("kept", connection.GetOne(new DownlinkNote { NoteId = "X-1" }).Text);

            // The expired session is expected to give exactly one 401 with AccessTokenExpired, one
            // more login and a new session id, after which the same GetOne succeeds.
            Assert.NotEqual(firstSession, connection.SessionID);
            Assert.Contains("401 X-WELTADORCloud-AuthorizationError: AccessTokenExpired", mCloud.Log);
            Assert.Equal(logins + 1, Count(mCloud.Log, "AuthenticationDummy -> 200"));
        }

        [Fact]
        public void DownlinkUnexpectedServerErrorReachesTheCallerAsItsMessageOnly()
        {
            // Same free port method as the fixture, for a host that lives only in this test.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            WebServiceHost host = new WebServiceHost(typeof(DownlinkFailingService), new Uri(url));
            host.AddServiceEndpoint(typeof(IDownlinkFailingService), new WebHttpBinding(), "");
            host.Open();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "fail");
                request.Method = "POST";
                request.ContentType = "text/plain";
                using (Stream body = request.GetRequestStream())
                    body.Write(new byte[] { 1 }, 0, 1);
                // GetResponse throws a WebException on an error status; its Response still holds
                // the body the service sent.
                WebException failed = Assert.Throws<WebException>(() => request.GetResponse());
                string answer = new StreamReader(failed.Response.GetResponseStream()).ReadToEnd();

                // TransformException is expected to turn the failed response into a
                // CloudInternalServerException carrying only the outer exception's message.
                Exception error = WebOperationUtils.TransformException(failed);
                Assert.IsType<CloudInternalServerException>(error);
                Assert.Equal("Order store offline", error.Message);
                Assert.DoesNotContain("/srv/orders", answer);
                Assert.DoesNotContain("Stack Trace", answer);
            }
            finally
            {
                host.Close();
            }
        }

        private static int Count(string text, string what)
        {
            // Counts non-overlapping occurrences from how much the text shrinks when they are
            // removed: two copies of "AuthenticationDummy -> 200" (26 characters) shrink it by 52,
            // and 52 / 26 = 2.
            return (text.Length - text.Replace(what, "").Length) / what.Length;
        }
    }
}
