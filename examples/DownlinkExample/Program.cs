// Example: a client of the WELTADOR Cloud's Downlink service through CloudConnection (Weltador.Cloud.Downlink.Interface).
// Usage: mono DownlinkExample.exe [cloudURL=http://127.0.0.1:8095] [systemId=DEMO] [user=alice] [password=secret]
using System;
using System.IO;
using System.Text;
using Weltador.Cloud.Downlink.Interface;
using Weltador.Cloud.ObjectModel;
using Weltador.Cloud.ObjectModel.Exceptions;

namespace DownlinkExample
{
    /// <summary>
    /// A resource of the example's own: a document with its content.
    /// </summary>
    public class Document : Resource
    {
        [Field(Key = true)]
        public string DocumentNo { get; set; }

        [Field]
        public string Title { get; set; }

        [Field]
        public byte[] Content { get; set; }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Arguments are positional: each takes its default only when fewer were given, so a
            // password can be passed only after the URL, system and user.
            string cloudURL = args.Length > 0 ? args[0] : "http://127.0.0.1:8095";
            string systemID = args.Length > 1 ? args[1] : "DEMO";
            string user = args.Length > 2 ? args[2] : "alice";
            string password = args.Length > 3 ? args[3] : "secret";
            ClientInfo clientInfo = new ClientInfo { AppName = "DownlinkExample", ApplicationId = "DownlinkExample", OS = Environment.OSVersion.Platform.ToString(), OSversion = Environment.OSVersion.Version.ToString(), AppVersion = "1.0", Locale = "en-US", ProtocolVersion = "1.0" };

            // This connection logs in with user and password; Connect runs before any call on it,
            // and SessionID is read only after that.
            CloudConnection connection = new CloudConnection(clientInfo, systemID, user, password, cloudURL);
            connection.Connect();
            Console.WriteLine("Connected to {0} as {1} of {2}, session {3}", cloudURL, user, systemID, connection.SessionID);

            foreach (string no in new[] { "D-1", "D-2" })
            {
                // Each document's Content is the UTF-8 bytes of a text such as "Content of D-1",
                // which BinaryGet reads back below.
                Document document = new Document { DocumentNo = no, Title = "Delivery note", Content = Encoding.UTF8.GetBytes("Content of " + no) };
                Console.WriteLine("Put {0}: {1} stored", no, connection.Put(document).Count);
            }
            // The query object sets only Title; each document returned must carry Content, since
            // its Length is printed.
            foreach (Document document in connection.Get(new Document { Title = "Delivery note" }))
            {
                Console.WriteLine("Get: {0} \"{1}\" ({2} bytes)", document.DocumentNo, document.Title, document.Content.Length);
            }
            Document one = connection.GetOne(new Document { DocumentNo = "D-2" });
            Console.WriteLine("GetOne D-2: {0} \"{1}\"", one.DocumentNo, one.Title);
            // BinaryGet gives a stream of D-1's content; the StreamReader decodes it as UTF-8 and
            // closes it when the using block ends.
            using (StreamReader reader = new StreamReader(connection.BinaryGet(new Document { DocumentNo = "D-1" })))
            {
                Console.WriteLine("BinaryGet D-1: \"{0}\"", reader.ReadToEnd());
            }
            // Arguments are evaluated left to right, so Delete removes D-1 before Get with an
            // empty Document counts what is left.
            Console.WriteLine("Delete D-1: {0} removed, {1} left", connection.Delete(new Document { DocumentNo = "D-1" }).Count, connection.Get(new Document()).Count);

            try
            {
                // A second connection is built from system, URL and a token, with no Connect call;
                // the catch below expects its Get to fail with CloudAuthorizationException, and
                // any other exception ends Main.
                new CloudConnection(systemID, cloudURL, "no-such-token").Get(new Document());
            }
            catch (CloudAuthorizationException e)
            {
                Console.WriteLine("Unauthorized call: CloudAuthorizationException {0}: {1}", e.ErrorID, e.Message);
            }
            return 0;
        }
    }
}
