/*
 * Round-trips a transaction holding one call of each kind through ToScript and Parser for several
 * uplink versions and checks that every value survives. BuildTransaction writes the transaction,
 * and AssertSameTransaction checks the parsed result, from a string and from a UTF-8 stream,
 * allowing for what the oldest format leaves out. Further tests map ServerException statuses to
 * propagated exceptions, count child columns in a result set, and reject a script that does not
 * start with a transaction.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Weltador.Cloud.Scripting;
using Weltador.Fnd.Data;
using Xunit;

namespace Weltador.Tests
{
	public class ScriptTests
	{
		// Before 4.7.4583 a data row ends with a tab, from then on with 0xFF.
		public const string OldUplink = "4.6.0";
		public const string NewUplink = "4.13.5806";
		/// <summary>
		/// A higher major version must also be written in the newer format.
		/// </summary>
		public const string NextMajorUplink = "5.0.0";

		static ServerCommandCollection BuildTransaction(string version)
		{
			ServerCommandCollection t = new ServerCommandCollection("Tx1");
			t.CustomerUplinkVersion = version;
			t.RunAs = "APP USER";
			t.ClientLocale = "en-US";

			// The token is passed through as given, and parsing must return it unchanged.
			ServerAuthentication auth = new ServerAuthentication("ALAIN", "c2VjcmV0", "Cloud app");
			// Status and message are set on the request so the script carries them as an answer
			// would.
			auth.AuthStatus = ServerAuthentication.Status.Failed;
			auth.AuthMessage = "Wrong password: try again";
			t.AddServerCall(auth);

			ServerSelect select = new ServerSelect("Orders");
			select.Statement = "select ID, NAME, SELECTED_BY from ORDERS where STATE = :state";
			select.PageSize = 5;
			select.Page = 2;
			select.SetBindVariable("state", "Open");
			FndDataTable table = new FndDataTable();
			table.Columns.Add(new FndDataColumn("NAME", FndAttributeType.AlphaAttribute));
			table.Columns.Add(new FndDataColumn("AMOUNT", FndAttributeType.NumberAttribute));
			table.Columns.Add(new FndDataColumn("DUE", FndAttributeType.DateAttribute));
			table.Columns.Add(new FndDataColumn("DATA", FndAttributeType.BinaryAttribute));
			FndDataRow row = new FndDataRow();
			// The text mixes a non-ASCII letter, an ampersand, a semicolon and quotes to check
			// that they survive writing and parsing.
			row["NAME"] = new FndTextAttribute("Ä & b;\"c\"");
			row["AMOUNT"] = new FndNumberAttribute(12.5);
			row["DUE"] = new FndDateAttribute(new DateTime(2026, 12, 10, 13, 5, 0));
			row["DATA"] = new FndBinaryAttribute(new byte[] { 1, 2, 255 });
			table.Rows.Add(row);
			select.ResultSet = ServerResultSet.CreateFrom(table);
			ServerSelect child = new ServerSelect("Lines");
			child.Statement = "select LINE_NO from ORDER_LINES where ORDER_ID = :ID";
			child.ParentLinks.Add("ID");
			select.ChildSelects.Add(child);
			t.AddServerCall(select);

			ServerMethod function = new ServerMethod("Total");
			// 0.0 seeds the return value, and "A-1" and 3.0 become parameters 0 and 1.
			function.SetFunctionCall("Order_API.Total", 0.0, "A-1", 3.0);
			t.AddServerCall(function);

			ServerMethod procedure = new ServerMethod("Rename");
			// Parameter 1 refers to Total's ReturnValue and parameter 2 to row 0, column 1 of the
			// Orders result.
			procedure.SetMethodCall("Order_API.Rename", "A-1", new StorageParameterReference("p", "Total", "ReturnValue"),
				new StorageResultSetReference("r", "Orders", 0, 1));
			t.AddServerCall(procedure);

			ServerBlock block = new ServerBlock("Block1");
			block.BlockSource = "BEGIN :result := :a + 1; END;";
			block.SetBindVariable("a", 41.0);
			block.SetBindVariable("result", 0.0);
			t.AddServerCall(block);

			ServerActivity activity = new ServerActivity("Act1");
			activity.Interface = "OrderHandling";
			activity.Operation = "GetOrder?site=1";
			activity.RequestBody["ORDER_NO"] = new FndTextAttribute("A 1\u00e9");
			activity.ResponseBody["AMOUNT"] = new FndNumberAttribute(3.25);
			t.AddServerCall(activity);

			// The exception names select as its call, so ExceptionIn comes back as "Orders".
			t.AddServerCall(new ServerException(select, ServerException.StatusType.Security, "Access denied"));
			return t;
		}

		static void AssertSameTransaction(ServerCommandCollection parsed, string version)
		{
			Assert.Equal("Tx1", parsed.Name);
			Assert.Equal("APP USER", parsed.RunAs);
			Assert.Equal("en-US", parsed.ClientLocale);
			// Seven calls: authentication, select, function, procedure, block, activity and
			// exception.
			Assert.Equal(7, parsed.ServerCalls.Count);

			ServerAuthentication auth = (ServerAuthentication)parsed.ServerCalls[0];
			Assert.Equal("ALAIN", auth.AuthUser);
			Assert.Equal("c2VjcmV0", auth.AuthToken);
			Assert.Equal("Wrong password: try again", auth.AuthMessage);
			Assert.Equal(ServerAuthentication.Status.Failed, auth.AuthStatus);
			// The old format carries no originator, so the originator is checked only for newer
			// versions.
			if (version != OldUplink)
				Assert.Equal("Cloud app", auth.Originator);

			ServerSelect select = (ServerSelect)parsed["Orders"];
			Assert.Equal("select ID, NAME, SELECTED_BY from ORDERS where STATE = :state", select.Statement.Trim());
			Assert.Equal(5, select.PageSize);
			Assert.Equal(2, select.Page);
			StorageNamedLiteral bind = (StorageNamedLiteral)select.BindVariables.Single().Storage;
			Assert.Equal("state", bind.Name);
			Assert.Equal("Open", bind.Value);
			ServerResultSet rs = select.ResultSet;
			Assert.Equal(1, rs.RowCount);
			Assert.Equal(typeof(string), rs.GetColumnType(rs.GetColumnIndex("NAME")));
			Assert.Equal("Ä & b;\"c\"", rs[0, "NAME"]);
			Assert.Equal(12.5, rs[0, "AMOUNT"]);
			Assert.Equal(new DateTime(2026, 12, 10, 13, 5, 0), rs[0, "DUE"]);
			Assert.Equal(new byte[] { 1, 2, 255 }, rs[0, "DATA"]);
			ServerSelect child = select.ChildSelects.Single();
			Assert.Equal("Lines", child.Name);
			Assert.Equal(new[] { "ID" }, child.ParentLinks);

			ServerMethod function = (ServerMethod)parsed["Total"];
			Assert.True(function.IsFunction);
			Assert.Equal("Order_API.Total", function.MethodName);
			string order;
			double qty;
			function.GetParameter(0, out order);
			function.GetParameter(1, out qty);
			Assert.Equal("A-1", order);
			Assert.Equal(3.0, qty);

			ServerMethod procedure = (ServerMethod)parsed["Rename"];
			Assert.False(procedure.IsFunction);
			StorageParameterReference pref = (StorageParameterReference)procedure.Parameters[1].Storage;
			Assert.Equal("Total", pref.Target);
			Assert.Equal("ReturnValue", pref.TargetLiteralName);
			StorageResultSetReference rref = (StorageResultSetReference)procedure.Parameters[2].Storage;
			Assert.Equal("Orders", rref.Target);
			Assert.Equal(0, rref.Row);
			Assert.Equal(1, rref.Col);

			ServerBlock block = (ServerBlock)parsed["Block1"];
			Assert.Equal("BEGIN :result := :a + 1; END;", block.BlockSource);
			double a;
			block.GetBindVariable("a", out a);
			Assert.Equal(41.0, a);

			ServerActivity activity = (ServerActivity)parsed["Act1"];
			Assert.Equal("OrderHandling", activity.Interface);
			Assert.Equal("GetOrder?site=1", activity.Operation);
			Assert.Equal("A 1\u00e9", ((FndTextAttribute)activity.RequestBody["ORDER_NO"]).GetValue());
			Assert.Equal(3.25, ((FndNumberAttribute)activity.ResponseBody["AMOUNT"]).GetValue(0));

			ServerException exception = (ServerException)parsed.ServerCalls[6];
			Assert.Equal(ServerException.StatusType.Security, exception.Status);
			Assert.Equal("Orders", exception.ExceptionIn);
			Assert.Equal("Access denied", exception.Message);
		}

		[Theory]
		[InlineData(OldUplink)]
		[InlineData(NewUplink)]
		[InlineData(NextMajorUplink)]
		public void TransactionSurvivesWritingAndParsingFromStringAndStream(string version)
		{
			string script = BuildTransaction(version).ToScript(false);
			// The 0xFF marker must appear exactly when the version is not the old one.
			Assert.Equal(version != OldUplink, script.Contains("\u00ff"));
			// The space in RunAs is written as a plus sign.
			Assert.Contains("RunAs \"APP+USER\"", script);

			AssertSameTransaction(new Parser().ParseScript(script, version), version);
			// Parsing the UTF-8 bytes from a stream must give the same result as parsing the
			// string.
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(script)))
				AssertSameTransaction(new Parser().ParseScript(stream, version), version);
		}

		[Theory]
		[InlineData(ServerException.StatusType.Application, typeof(PropagatedApplicationException))]
		[InlineData(ServerException.StatusType.System, typeof(PropagatedSystemException))]
		[InlineData(ServerException.StatusType.General, typeof(PropagatedSystemException))]
		[InlineData(ServerException.StatusType.Security, typeof(PropagatedSecurityException))]
		public void CheckAndThrowRaisesThePropagatedExceptionOfTheStatus(ServerException.StatusType status, Type expected)
		{
			ServerCommandCollection t = new ServerCommandCollection("Tx1");
			t.AddServerCall(new ServerException(new ServerSelect("Orders"), status, "It failed"));
			ServerCommandCollection parsed = new Parser().ParseScript(t.ToScript(false), NewUplink);

			// General has no propagated type of its own and maps to PropagatedSystemException,
			// like System.
			Exception e = Assert.ThrowsAny<PropagatedException>(() => parsed.CheckAndThrow());
			Assert.IsType(expected, e);
			Assert.Equal("It failed", e.Message);
			// Source carries the name of the call the exception belongs to.
			Assert.Equal("Orders", e.Source);
		}

		[Fact]
		public void ResultSetColumnsAddedForChildSelectsAreCountedWithTheirType()
		{
			FndDataTable table = new FndDataTable();
			table.Columns.Add(new FndDataColumn("ID", FndAttributeType.NumberAttribute));
			ServerResultSet rs = ServerResultSet.CreateFrom(table);

			rs.AddColumn("Lines");
			rs.AddColumn("Notes");

			// One data column plus two child columns gives 3.
			Assert.Equal(3, rs.ColumnCount);
			Assert.Equal(typeof(ServerResultSet), rs.GetColumnType(rs.GetColumnIndex("Notes")));
		}

		[Fact]
		public void ScriptNotStartingWithServerTransactionFails()
		{
			Exception e = Assert.ThrowsAny<Exception>(
				() => new Parser().ParseScript("ServerSelect S1\n{\n}\n", NewUplink));
			// The exception type is compared by name only.
			Assert.Equal("ScriptParseException", e.GetType().Name);
			Assert.Equal("Parsing error. Scripts must begin with a transaction.", e.Message);
		}
	}
}
