/*
 * Exercises the resource object model against an in-memory customer server that records the script
 * the model sends and answers it. Resource classes declare their view, columns, keys and child
 * lists through attributes. Get, New, Modify and Remove turn these into select and method calls,
 * and the answer's values are mapped back into the objects. The server serializes and parses every
 * request and answer, and each test fills the answer through the Answer callback before checking
 * both the sent script and the objects. Other tests cover JSON filling and writing, concurrent
 * first use of new resource types, and asymmetric decryption.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Weltador.Cloud.ObjectModel;
using Weltador.Cloud.Scripting;
using Weltador.Cloud.Utils;
using Weltador.Fnd.Data;
using Xunit;

namespace Weltador.Tests
{
	/// <summary>
	/// Field attributes define the columns. Key marks ORDER_NO, a Field without a name uses the
	/// property name as the column, and IgnoreInAttr keeps OBJID and OBJVERSION in selects but out
	/// of the attribute strings sent to ORDER_API.
	/// </summary>
	[View("ORDER_TAB")]
	public class ObjectModelOrder : Resource
	{
		public ObjectModelOrder()
		{
			// Lines starts empty so mapping and JSON writing can add to it without a null check.
			Lines = new List<ObjectModelOrderLine>();
		}

		[Field("ORDER_NO", Key = true)]
		public string OrderNo { get; set; }

		[Field("DESCRIPTION")]
		public string Description { get; set; }

		[Field]
		public string Customer { get; set; }

		[Field("OBJID", IgnoreInAttr = true)]
		public string Objid { get; set; }

		[Field("OBJVERSION", IgnoreInAttr = true)]
		public string Objversion { get; set; }

		/// <summary>
		/// The Get test shows this list filled from a child select whose result column is named
		/// after the element type.
		/// </summary>
		[ChildResourceField]
		public List<ObjectModelOrderLine> Lines { get; set; }

		public string New(out string attr)
		{
			// DoNew returns the new row's OBJID and OBJVERSION, which are kept so Modify and
			// Remove can address the row; attr comes back holding the server's attribute string.
			string info, objId, objVersion;
			attr = null;
			DoNew("ORDER_API", out info, out objId, out objVersion, ref attr);
			Objid = objId;
			Objversion = objVersion;
			return info;
		}

		public string Modify(out string attr)
		{
			// The current version goes in by ref and the server's new version replaces it, while
			// Objid identifies the row.
			string info, objVersion = Objversion;
			attr = null;
			DoModify("ORDER_API", out info, Objid, ref objVersion, ref attr);
			Objversion = objVersion;
			return info;
		}

		public string Remove()
		{
			// Without an Objid, DoRemove throws ArgumentException before anything is sent, as
			// DoRemoveWithoutObjidFailsBeforeSending shows.
			return DoRemove("ORDER_API", Objid, Objversion);
		}
	}

	[View("ORDER_LINE_TAB")]
	public class ObjectModelOrderLine : Resource
	{
		/// <summary>
		/// ParentKey with ParentColumnName ties this column to the parent's ORDER_NO, which becomes
		/// the child select's parent link and its :ORDER_NO bind.
		/// </summary>
		[Field("ORDER_NO", ParentKey = true, ParentColumnName = "ORDER_NO")]
		public string OrderNo { get; set; }

		[Field("PART")]
		public string Part { get; set; }
	}

	/// <summary>A resource type of its own for each type argument: each is new to the metadata cache.</summary>
	[View("RACE_TAB")]
	public class ObjectModelRaceResource<T> : Resource
	{
		public ObjectModelRaceResource()
		{
			// The constructor sets Name so every instance writes "race" into its JSON, which the
			// race test looks for.
			Name = "race";
		}

		[Field("NAME")]
		public string Name { get; set; }
	}

	/// <summary>
	/// The customer's uplink as the Cloud sees it: records the script it is sent, reads it as the uplink does and
	/// answers with the same script, results filled in by the test.
	/// </summary>
	class ObjectModelCustomerServer : CustomerServer
	{
		const string Version = "4.13.5806";
		/// <summary>
		/// Script stays null until a request arrives, so tests can check that nothing was sent.
		/// </summary>
		public string Script;
		public ServerCommandCollection Received;
		/// <summary>
		/// The default answer changes nothing, so calls come back as they were sent.
		/// </summary>
		public Action<ServerCommandCollection> Answer = c => { };

		public override ServerCommandCollection ExecuteServerCommands(ServerCommandCollection commands)
		{
			// Received and the answer are parsed separately from the same text, so changes made by
			// Answer never show up in Received.
			Script = commands.ToScript(false);
			Received = new Parser().ParseScript(Script, Version);
			ServerCommandCollection answer = new Parser().ParseScript(Script, Version);
			Answer(answer);
			// The changed answer passes through the script format once more, as it would on the
			// way back.
			return new Parser().ParseScript(answer.ToScript(false), Version);
		}

		/// <summary>
		/// Only ExecuteServerCommands and these two properties work, and every other member throws
		/// NotSupportedException when called.
		/// </summary>
		public override ApplicationVersion ApplicationVersion { get { return ApplicationVersion.APPS9; } }
		public override ComponentPatchSet BasePatchSet { get { return ComponentPatchSet.None; } }
		public override Stream GetFtsFile(string fileName, string ticket) { throw new NotSupportedException(); }
		public override void PutFtsFile(string fileName, Stream data, string ticket) { throw new NotSupportedException(); }
		public override bool IsViewAvailable(string username, string viewName) { throw new NotSupportedException(); }
		public override bool IsMethodAvailable(string username, string methodName) { throw new NotSupportedException(); }
		public override bool IsActivityAvailable(string username, string activityName) { throw new NotSupportedException(); }
		public override ApplicationComponent GetComponentInfo(string id) { throw new NotSupportedException(); }
	}

	public class ObjectModelTests
	{
		/// <summary>
		/// In attribute strings, FS goes between a name and its value and RS after each value; name
		/// A with value 1 gives "A" + FS + "1" + RS.
		/// </summary>
		const string FS = "\u001f";
		const string RS = "\u001e";

		/// <summary>
		/// Every column is alphanumeric and every value is text, so each row needs as many values
		/// as there are columns.
		/// </summary>
		static FndDataTable Table(string[] columns, params string[][] rows)
		{
			FndDataTable table = new FndDataTable();
			foreach (string column in columns)
				table.Columns.Add(new FndDataColumn(column, FndAttributeType.AlphaAttribute));
			foreach (string[] values in rows)
			{
				FndDataRow row = new FndDataRow();
				for (int i = 0; i < columns.Length; i++)
					row[columns[i]] = new FndTextAttribute(values[i]);
				table.Rows.Add(row);
			}
			return table;
		}

		static ObjectModelOrder Order(ObjectModelCustomerServer server)
		{
			ObjectModelOrder order = new ObjectModelOrder();
			// The context names the server the order sends through, the user that becomes RunAs,
			// and the locale.
			order.SetContext(server, "ALAIN", null, "en-US");
			return order;
		}

		static string Literal(ServerMethod method, int index)
		{
			return (string)((StorageLiteral)method.Parameters[index].Storage).Value;
		}

		/// <summary>
		/// Replaces a parameter with a named literal, the form in which the answer returns output
		/// values.
		/// </summary>
		static void SetOut(ServerMethod method, int index, string name, string value)
		{
			method.Parameters[index] = new ServerStorage(new StorageNamedLiteral(name, value));
		}

		[Fact]
		public void GetSelectsTheViewWithChildrenAndMapsTheRows()
		{
			ObjectModelCustomerServer server = new ObjectModelCustomerServer();
			// The answer adds a column named after the child type, giving row 0 two lines and row
			// 1 an empty result set.
			server.Answer = commands =>
			{
				ServerSelect select = (ServerSelect)commands["ResourceSelect"];
				select.ResultSet = ServerResultSet.CreateFrom(Table(new[] { "ORDER_NO", "DESCRIPTION", "CUSTOMER" },
					new[] { "A-1", "Bolts & nuts", "ACME" }, new[] { "A-2", "Gears", "ACME" }));
				select.ResultSet.AddColumn("ObjectModelOrderLine");
				select.ResultSet[0].Add(ServerResultSet.CreateFrom(Table(new[] { "ORDER_NO", "PART" }, new[] { "A-1", "BOLT" }, new[] { "A-1", "NUT" })));
				select.ResultSet[1].Add(ServerResultSet.CreateFrom(Table(new[] { "ORDER_NO", "PART" })));
			};
			ObjectModelOrder query = Order(server);
			query.Customer = "ACME";

			// Asks for 20 rows per page, page 1.
			ResourceList orders = query.Get(20, 1);

			Assert.Equal("ALAIN", server.Received.RunAs);
			ServerSelect sent = (ServerSelect)server.Received["ResourceSelect"];
			// Only Customer is set, so it alone becomes a where condition bound as :Customer,
			// while the key and the unset Description are still selected.
			Assert.Equal("select ORDER_NO, DESCRIPTION, Customer, OBJID, OBJVERSION from ORDER_TAB where Customer = :Customer", sent.Statement.Trim());
			Assert.Equal(20, sent.PageSize);
			Assert.Equal(1, sent.Page);
			StorageNamedLiteral bind = (StorageNamedLiteral)sent.BindVariables.Single().Storage;
			Assert.Equal("Customer", bind.Name);
			Assert.Equal("ACME", bind.Value);
			ServerSelect child = sent.ChildSelects.Single();
			Assert.Equal("ObjectModelOrderLine", child.Name);
			Assert.Equal("select ORDER_NO, PART from ORDER_LINE_TAB where ORDER_NO = :ORDER_NO", child.Statement.Trim());
			// Children are fetched with a fixed page size of 10000 and take ORDER_NO from the
			// parent row, so they need no bind variables of their own.
			Assert.Equal(10000, child.PageSize);
			Assert.Equal(new[] { "ORDER_NO" }, child.ParentLinks);
			Assert.Empty(child.BindVariables);

			Assert.Equal(2, orders.Count);
			ObjectModelOrder first = (ObjectModelOrder)orders[0];
			Assert.Equal("A-1", first.OrderNo);
			Assert.Equal("Bolts & nuts", first.Description);
			Assert.Equal(new[] { "BOLT", "NUT" }, first.Lines.Select(l => l.Part));
			Assert.Equal("Gears", ((ObjectModelOrder)orders[1]).Description);
			// An empty child result set leaves an empty list.
			Assert.Empty(((ObjectModelOrder)orders[1]).Lines);
		}

		[Fact]
		public void DoNewPreparesAndCreatesWithTheAttributeString()
		{
			ObjectModelCustomerServer server = new ObjectModelCustomerServer();
			server.Answer = commands =>
			{
				// The answer fills doNew's four outputs by position: info, objid, version and the
				// attribute string.
				ServerMethod doNew = (ServerMethod)commands["doNew"];
				SetOut(doNew, 0, "INFO", "Created");
				SetOut(doNew, 1, "OBJID", "AAAx01");
				SetOut(doNew, 2, "OBJVERSION", "1");
				SetOut(doNew, 3, "ATTR", "ORDER_NO" + FS + "A-1" + RS + "STATE" + FS + "Planned" + RS);
			};
			ObjectModelOrder order = Order(server);
			order.OrderNo = "A-1";
			order.Description = "Bolts";

			string attr;
			string info = order.New(out attr);

			// New is sent as three calls. prepareNew runs with PREPARE, concatSelect joins
			// prepareNew's ATTR output with the object's own attribute string, and doNew runs with
			// DO, taking its attribute parameter from concatSelect's result.
			ServerMethod prepare = (ServerMethod)server.Received["prepareNew"];
			Assert.Equal("ORDER_API.New__", prepare.MethodName);
			Assert.Equal("PREPARE", Literal(prepare, 4));
			ServerSelect concat = (ServerSelect)server.Received["concatSelect"];
			StorageParameterReference prepared = (StorageParameterReference)concat.BindVariables[0].Storage;
			Assert.Equal("prepareNew", prepared.Target);
			Assert.Equal("ATTR", prepared.TargetLiteralName);
			// Only set fields appear, each as name, FS, value, RS, with ORDER_NO before
			// DESCRIPTION. Customer is null and left out, and OBJID and OBJVERSION are ignored.
			Assert.Equal("ORDER_NO" + FS + "A-1" + RS + "DESCRIPTION" + FS + "Bolts" + RS,
				((StorageNamedLiteral)concat.BindVariables[1].Storage).Value);
			ServerMethod doNew = (ServerMethod)server.Received["doNew"];
			Assert.Equal("ORDER_API.New__", doNew.MethodName);
			Assert.Equal("concatSelect", ((StorageResultSetReference)doNew.Parameters[3].Storage).Target);
			Assert.Equal("DO", Literal(doNew, 4));

			Assert.Equal("Created", info);
			Assert.Equal("AAAx01", order.Objid);
			Assert.Equal("1", order.Objversion);
			// attr holds what the server returned, not what was sent.
			Assert.Equal("ORDER_NO" + FS + "A-1" + RS + "STATE" + FS + "Planned" + RS, attr);
		}

		[Fact]
		public void DoModifySendsTheAttributesWithoutKeysAndTakesTheNewVersion()
		{
			ObjectModelCustomerServer server = new ObjectModelCustomerServer();
			server.Answer = commands =>
			{
				ServerMethod modify = (ServerMethod)commands["doModify"];
				SetOut(modify, 0, "INFO", "Modified");
				SetOut(modify, 2, "OBJVERSION", "2");
				SetOut(modify, 3, "ATTR", "DESCRIPTION" + FS + "Nuts" + RS);
			};
			ObjectModelOrder order = Order(server);
			order.OrderNo = "A-1";
			order.Description = "Nuts";
			order.Objid = "AAAx01";
			order.Objversion = "1";

			string attr;
			Assert.Equal("Modified", order.Modify(out attr));

			ServerMethod sent = (ServerMethod)server.Received["doModify"];
			Assert.Equal("ORDER_API.Modify__", sent.MethodName);
			// Modify sends, in order: empty info, objid, current version 1, the attribute string
			// without the key ORDER_NO, and DO.
			Assert.Equal(new[] { "", "AAAx01", "1", "DESCRIPTION" + FS + "Nuts" + RS, "DO" }, Enumerable.Range(0, 5).Select(i => Literal(sent, i)));
			// Version 2 from the answer has replaced 1.
			Assert.Equal("2", order.Objversion);
			Assert.Equal("DESCRIPTION" + FS + "Nuts" + RS, attr);
		}

		[Fact]
		public void DoRemoveSendsRemoveAndGivesBackInfo()
		{
			ObjectModelCustomerServer server = new ObjectModelCustomerServer();
			server.Answer = commands => SetOut((ServerMethod)commands["doRemove"], 0, "INFO", "Removed");
			ObjectModelOrder order = Order(server);
			order.Objid = "AAAx01";
			order.Objversion = "2";

			Assert.Equal("Removed", order.Remove());

			ServerMethod sent = (ServerMethod)server.Received["doRemove"];
			Assert.Equal("ORDER_API.Remove__", sent.MethodName);
			// Remove sends the same order of parameters but without an attribute string.
			Assert.Equal(new[] { "", "AAAx01", "2", "DO" }, Enumerable.Range(0, 4).Select(i => Literal(sent, i)));
		}

		[Fact]
		public void DoRemoveWithoutObjidFailsBeforeSending()
		{
			ObjectModelCustomerServer server = new ObjectModelCustomerServer();
			ObjectModelOrder order = Order(server);
			order.Objversion = "2";

			Assert.Throws<ArgumentException>(() => order.Remove());
			// Script is still null, so nothing reached the server.
			Assert.Null(server.Script);
		}

		[Fact]
		public void FillFromJsonKeepsUnknownMembersAndToStringWritesThem()
		{
			ObjectModelOrder order = new ObjectModelOrder();
			// Priority and Note match no property of ObjectModelOrder.
			string json = "{\"OrderNo\":\"A-1\",\"Description\":\"Bolts\",\"Priority\":3,\"Note\":\"urgent\"}";
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
				order.Fill(stream);

			Assert.Equal("A-1", order.OrderNo);
			Assert.Equal("Bolts", order.Description);
			// Unknown members keep their JSON value, and the number 3 comes back as an int.
			Assert.Equal(3, order.DynamicFields["Priority"]);
			Assert.Equal("urgent", order.DynamicFields["Note"]);

			order.Lines.Add(new ObjectModelOrderLine { OrderNo = "A-1", Part = "BOLT" });
			string text = order.ToString();
			Assert.Contains("\"OrderNo\":\"A-1\"", text);
			Assert.Contains("\"Priority\":3", text);
			Assert.Contains("\"Note\":\"urgent\"", text);
			// The child list is written as an array of nested objects under the property name.
			Assert.Contains("\"Lines\":[{\"OrderNo\":\"A-1\",\"Part\":\"BOLT\"}]", text);
		}

		[Fact]
		public void ResourcesOfANewTypeMadeAtTheSameTimeAllHaveItsFields()
		{
			// Takes up to 200 public, non-abstract, non-generic classes from the core library as
			// type arguments, each giving a new closed ObjectModelRaceResource type.
			Type[] arguments = typeof(object).Assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters).Take(200).ToArray();
			foreach (Type argument in arguments)
			{
				Type type = typeof(ObjectModelRaceResource<>).MakeGenericType(argument);
				System.Threading.Barrier together = new System.Threading.Barrier(8);
				string[] texts = new string[8];
				System.Threading.Thread[] makers = Enumerable.Range(0, 8).Select(n => new System.Threading.Thread(() =>
				{
					// All eight threads create the first instances of the same new type at once,
					// so its field metadata is looked up concurrently.
					together.SignalAndWait();
					// An exception's text is stored instead, so it fails the assertion below
					// without breaking the thread.
					try { texts[n] = Activator.CreateInstance(type).ToString(); }
					catch (Exception e) { texts[n] = e.ToString(); }
				})).ToArray();
				foreach (System.Threading.Thread maker in makers)
					maker.Start();
				foreach (System.Threading.Thread maker in makers)
					maker.Join();
				// Every instance, whichever thread made it, must write its Name field.
				Assert.All(texts, text => Assert.Contains("\"Name\":\"race\"", text));
			}
		}

		[Fact]
		public void EncryptionUtilsDecryptsWhatThePublicKeyOfTheContainerEncrypted()
		{
			CspParameters csp = new CspParameters();
			// A fresh container name for each run keeps its key apart from other runs.
			csp.KeyContainerName = "ObjectModelTests-" + Guid.NewGuid();
			csp.Flags = CspProviderFlags.UseMachineKeyStore;
			RSACryptoServiceProvider keyPair = new RSACryptoServiceProvider(csp);
			try
			{
				RSACryptoServiceProvider client = new RSACryptoServiceProvider();
				// The client receives only the public half (false leaves out the private
				// parameters), as an outside sender would.
				client.ImportParameters(keyPair.ExportParameters(false));
				byte[] secret = Encoding.UTF8.GetBytes("pass word");

				// OAEP ciphertext passed as base64 text decrypts back to the original bytes.
				Assert.Equal(secret, EncryptionUtils.Asymetric.Decrypt(csp.KeyContainerName, Convert.ToBase64String(client.Encrypt(secret, true))));
				// Ciphertext padded with PKCS#1 v1.5 (false) must be rejected with a
				// CryptographicException.
				Assert.ThrowsAny<CryptographicException>(() => EncryptionUtils.Asymetric.Decrypt(csp.KeyContainerName, client.Encrypt(secret, false)));
			}
			finally
			{
				// Turning off persistence and calling Clear removes the generated key from the
				// machine store.
				keyPair.PersistKeyInCsp = false;
				keyPair.Clear();
			}
		}
	}
}
