// Example of the object model (Weltador.Cloud.ObjectModel): the WELTADOR Cloud's part against a running uplink (stubs/start-uplink.sh).
// A CustomerServer posts the resources' scripts to the uplink's script endpoint and reads the answers; a Resource
// of its own (an order with its lines, on the views and the package example.sql creates in the Application Server
// stand-in) goes through Get (with its child resource list), DoNew, DoModify and DoRemove.
// Usage: mono ObjectModelExample.exe [CONFIG=stubs/uplink-DEMO.xml] [SYSTEM_CERTIFICATE=/tmp/weltador-cloud-keys/DEMO.cer]
//                                    [USER=weltador] [PASSWORD=weltador]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MySqlConnector;
using Weltador.Cloud.ObjectModel;
using Weltador.Cloud.Scripting;
using Weltador.Cloud.Uplink;

namespace ObjectModelExample
{
    /// <summary>
    /// New stores Objid and Objversion, Modify sends both and replaces Objversion, and Remove sends
    /// both, so one object has to go through them in that order.
    /// </summary>
    [View("EXAMPLE_ORDER")]
    public class ExampleOrder : Resource
    {
        /// <summary>
        /// Package name handed to DoNew, DoModify and DoRemove.
        /// </summary>
        private const string PACKAGE = "EXAMPLE_ORDER_API";

        public ExampleOrder()
        {
            // Lines starts empty rather than null on every order built here.
            Lines = new List<ExampleOrderLine>();
        }

        [Field("ORDER_NO", Key = true)]
        public string OrderNo { get; set; }

        [Field("DESCRIPTION")]
        public string Description { get; set; }

        [Field("CUSTOMER")]
        public string Customer { get; set; }

        [Field("STATE", IgnoreInAttr = true)]
        public string State { get; set; }

        [Field("OBJID", IgnoreInAttr = true)]
        public string Objid { get; set; }

        [Field("OBJVERSION", IgnoreInAttr = true)]
        public string Objversion { get; set; }

        [ChildResourceField]
        public List<ExampleOrderLine> Lines { get; set; }

        public string New()
        {
            // attr goes in as null by reference; only info, objId and objVersion are kept.
            string info, objId, objVersion, attr = null;
            DoNew(PACKAGE, out info, out objId, out objVersion, ref attr);
            Objid = objId;
            Objversion = objVersion;
            return info;
        }

        public string Modify()
        {
            // objVersion starts as the stored version and comes back through ref; storing it lets
            // a later Modify or Remove send the current one.
            string info, objVersion = Objversion, attr = null;
            DoModify(PACKAGE, out info, Objid, ref objVersion, ref attr);
            Objversion = objVersion;
            return info;
        }

        public string Remove()
        {
            // Returns DoRemove's info text; Objid and Objversion stay set on the object.
            return DoRemove(PACKAGE, Objid, Objversion);
        }
    }

    [View("EXAMPLE_ORDER_LINE")]
    public class ExampleOrderLine : Resource
    {
        /// <summary>
        /// A line's ORDER_NO is its parent key, named against the parent's ORDER_NO column; LINE_NO
        /// is not marked as a key.
        /// </summary>
        [Field("ORDER_NO", ParentKey = true, ParentColumnName = "ORDER_NO")]
        public string OrderNo { get; set; }

        [Field("LINE_NO")]
        public string LineNo { get; set; }

        [Field("PART")]
        public string Part { get; set; }
    }

    /// <summary>
    /// The customer's uplink as the Cloud sees it: scripts go to its script endpoint as a POST.
    /// </summary>
    public class UplinkCustomerServer : CustomerServer
    {
        /// <summary>
        /// Version string handed to Parser.ParseScript for every answer.
        /// </summary>
        private const string UPLINK_VERSION = "4.13.5806";
        private readonly IUplinkConfiguration mConfiguration;

        public UplinkCustomerServer(IUplinkConfiguration configuration)
        {
            mConfiguration = configuration;
        }

        /// <summary>
        /// Logs the user in at the uplink: the password goes encrypted with the system's certificate.
        /// </summary>
        public void Authenticate(string user, string password, X509Certificate2 systemCertificate)
        {
            // The cast throws InvalidCastException if the certificate's public key is not an
            // RSACryptoServiceProvider; Encrypt with true uses OAEP padding, and the ciphertext
            // travels as Base64.
            RSACryptoServiceProvider key = (RSACryptoServiceProvider)systemCertificate.PublicKey.Key;
            string token = Convert.ToBase64String(key.Encrypt(Encoding.UTF8.GetBytes(password), true));
            // One LoginTransaction collection, run as the user, carries the single
            // ServerAuthentication call.
            ServerCommandCollection commands = new ServerCommandCollection("LoginTransaction");
            commands.RunAs = user;
            commands.AddServerCall(new ServerAuthentication(user, token, "ObjectModelExample"));
            // Single throws unless the parsed answer holds exactly one ServerAuthentication; any
            // status but OK becomes an InvalidOperationException carrying the server's message.
            ServerAuthentication answer = ExecuteServerCommands(commands).ServerCalls.OfType<ServerAuthentication>().Single();
            if (answer.AuthStatus != ServerAuthentication.Status.OK)
                throw new InvalidOperationException("Authentication failed: " + answer.AuthMessage);
        }

        public override ServerCommandCollection ExecuteServerCommands(ServerCommandCollection commands)
        {
            // UplinkURL is concatenated as it stands, so it must end in a slash: a base ending in
            // "/" gives ".../script".
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mConfiguration.UplinkURL + "script");
            request.Method = "POST";
            request.ContentType = "text/plain; charset=utf-8"; // Mono's WCF listener dies on a POST without one
            // The script is written as UTF-8, matching the charset declared in ContentType.
            byte[] script = Encoding.UTF8.GetBytes(commands.ToScript(false));
            using (Stream body = request.GetRequestStream())
                body.Write(script, 0, script.Length);
            // GetResponse throws a WebException on an error status; the answer is parsed while the
            // response is still open, since disposing it closes the stream.
            using (WebResponse response = request.GetResponse())
                return new Parser().ParseScript(response.GetResponseStream(), UPLINK_VERSION);
        }

        /// <summary>
        /// Only ExecuteServerCommands and ApplicationVersion are backed by the uplink; BasePatchSet
        /// is fixed to None and every other member throws NotSupportedException, so object model
        /// calls needing them fail.
        /// </summary>
        public override ApplicationVersion ApplicationVersion { get { return mConfiguration.ApplicationVersion; } }
        public override ComponentPatchSet BasePatchSet { get { return ComponentPatchSet.None; } }
        public override Stream GetFtsFile(string fileName, string ticket) { throw new NotSupportedException(); }
        public override void PutFtsFile(string fileName, Stream data, string ticket) { throw new NotSupportedException(); }
        public override bool IsViewAvailable(string username, string viewName) { throw new NotSupportedException(); }
        public override bool IsMethodAvailable(string username, string methodName) { throw new NotSupportedException(); }
        public override bool IsActivityAvailable(string username, string activityName) { throw new NotSupportedException(); }
        public override ApplicationComponent GetComponentInfo(string id) { throw new NotSupportedException(); }
    }

    class Program
    {
        /// <summary>
        /// Creates the example's tables, views and package (example.sql) in the Application Server stand-in.
        /// </summary>
        static void CreateApplicationObjects(string appServerUrl, string user, string password)
        {
            // The Application Server URL supplies host, port and, from its path stripped of
            // slashes, the database: a path "/demo/" gives Database=demo.
            Uri uri = new Uri(appServerUrl);
            string connectionString = string.Format("Server={0};Port={1};Database={2};User ID={3};Password={4}",
                                                    uri.Host, uri.Port, uri.AbsolutePath.Trim('/'), user, password);
            // example.sql is read from the executable's directory, not the working directory.
            string sql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.sql"));
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                // Statements are separated by a line holding only "/" with LF endings:
                // "A\n/\nB\n/\n" splits into "A", "B" and an empty piece that is dropped; blank
                // pieces are skipped below.
                foreach (string statement in sql.Split(new[] { "\n/\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (statement.Trim().Length > 0)
                        new MySqlCommand(statement, connection).ExecuteNonQuery();
                }
            }
        }

        static void Print(string what, ResourceList orders)
        {
            Console.WriteLine("{0}: {1} order(s)", what, orders.Count);
            foreach (Resource order in orders)
                Console.WriteLine("  " + order);
        }

        static ExampleOrder Order(UplinkCustomerServer server, string user)
        {
            // Every order used below is built here, so each has server, user and locale set
            // through SetContext before Get or New runs on it.
            ExampleOrder order = new ExampleOrder();
            order.SetContext(server, user, null, "en-US");
            return order;
        }

        static void Main(string[] args)
        {
            string configFile = args.Length > 0 ? args[0] : "stubs/uplink-DEMO.xml";
            string certificate = args.Length > 1 ? args[1] : "/tmp/weltador-cloud-keys/DEMO.cer";
            string user = args.Length > 2 ? args[2] : "weltador";
            string password = args.Length > 3 ? args[3] : "weltador";

            UplinkConfiguration config = UplinkConfiguration.Create(configFile);
            // The same user and password log in to the database here and to the uplink below; the
            // objects are created before authentication.
            CreateApplicationObjects(config.AppServerURL, user, password);
            Console.WriteLine("Created the example's views and package in {0}.", config.AppServerURL);

            UplinkCustomerServer server = new UplinkCustomerServer(config);
            server.Authenticate(user, password, new X509Certificate2(certificate));
            Console.WriteLine("Authenticated as {0} at the uplink {1}.", user, config.UplinkURL);

            // Lists the orders before O-2 is added, with a fresh order that has no fields set as
            // the query.
            Print("Get", Order(server, user).Get(100, 0));

            ExampleOrder order = Order(server, user);
            order.OrderNo = "O-2";
            order.Description = "Gears";
            order.Customer = "GLOBEX";
            // Arguments are evaluated left to right, so New runs and stores Objid and Objversion
            // before they are read for printing.
            Console.WriteLine("DoNew: {0} (objid {1}, objversion {2})", order.New(), order.Objid, order.Objversion);

            // A separate object with only OrderNo set serves as the query, used again after the
            // modification.
            ExampleOrder query = Order(server, user);
            query.OrderNo = "O-2";
            Print("Get O-2", query.Get(10, 0));

            order.Description = "Gears, hardened";
            // As above, Modify has replaced Objversion before it is printed.
            Console.WriteLine("DoModify: {0} (objversion {1})", order.Modify(), order.Objversion);
            Print("Get O-2", query.Get(10, 0));

            // Remove sends the Objid from New and the Objversion from Modify.
            Console.WriteLine("DoRemove: {0}", order.Remove());
            Print("Get", Order(server, user).Get(100, 0));
        }
    }
}
