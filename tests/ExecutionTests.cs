/*
 * Drives complete transactions through the uplink's execution path against a live database and
 * checks the answers the way the receiving side reads them. Each test builds calls, usually led by
 * an authentication whose password is encrypted for the test key container, and hands them to Run.
 * Run serializes and parses the request, executes it, then serializes and parses the result again.
 * Sql seeds tables and packages over its own connection before a test runs. Results are read from
 * the named calls of the reparsed answer and from the ServerException entries that Exceptions
 * collects.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MySqlConnector;
using Weltador.Cloud.ObjectModel;
using Weltador.Cloud.Scripting;
using Weltador.Cloud.Scripting.Execution;
using Weltador.Fnd.Data;
using Xunit;

namespace Weltador.Tests
{
	/// <summary>
	/// Scripts run as the uplink runs them (parse, ExecutorFactory/ServerCommandsExecutor, write) against the
	/// Application Server stand-in: the private MariaDB of stubs/mariadb/start.sh (port WELTADOR_MARIADB_PORT,
	/// default 33061, account weltador). The answer is read back as the Cloud reads it.
	/// </summary>
	public class ExecutionTests
	{
		const string Version = "4.13.5806";
		const string User = "weltador";
		const string Password = "weltador";
		const string KeyContainer = "WeltadorExecutionTests";
		/// <summary>
		/// The environment variable sets the port for both Sql's direct connection and
		/// AppServerUrl, so the two always reach the same server.
		/// </summary>
		static readonly string Port = Environment.GetEnvironmentVariable("WELTADOR_MARIADB_PORT") ?? "33061";
		static readonly string AppServerUrl = "http://127.0.0.1:" + Port + "/weltador";

		static void Sql(params string[] statements)
		{
			using (MySqlConnection conn = new MySqlConnection("Server=127.0.0.1;Port=" + Port +
				";Database=weltador;User ID=" + User + ";Password=" + Password + ";AllowUserVariables=true"))
			{
				conn.Open();
				foreach (string statement in statements)
					new MySqlCommand(statement, conn).ExecuteNonQuery();
			}
		}

		/// <summary>The password encrypted (RSA-OAEP) for the uplink's key container, as the Cloud sends it.</summary>
		static string Token(string password)
		{
			// UseMachineKeyStore opens the container in the machine store under the same
			// KeyContainer name that Run passes to ExecutionContext, so the execution side, given
			// that name, can decrypt what is encrypted here.
			CspParameters csp = new CspParameters { KeyContainerName = KeyContainer, Flags = CspProviderFlags.UseMachineKeyStore };
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(csp))
				return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(password), true));
		}

		/// <summary>
		/// Builds the transaction envelope. The uplink version decides the script format that
		/// Parser uses, RunAs names the user the calls run for, and calls keep the order they are
		/// added in.
		/// </summary>
		static ServerCommandCollection Transaction(string runAs, params ServerBase[] calls)
		{
			ServerCommandCollection t = new ServerCommandCollection("Tx");
			t.CustomerUplinkVersion = Version;
			t.RunAs = runAs;
			t.ClientLocale = "en-US";
			foreach (ServerBase call in calls)
				t.AddServerCall(call);
			return t;
		}

		static ServerCommandCollection Authenticated(params ServerBase[] calls)
		{
			// Authentication goes first so the calls after it run on the connection it opens;
			// ExecutionCallWithoutAuthenticationAnswersUserValidationRequired shows that calls
			// without it are refused.
			ServerAuthentication auth = new ServerAuthentication(User, Token(Password), "Execution tests");
			return Transaction(User, new ServerBase[] { auth }.Concat(calls).ToArray());
		}

		/// <summary>
		/// Mirrors the wire in both directions: the request passes through ToScript and Parser
		/// before execution, and the executed collection passes through them again. Only what the
		/// script format carries reaches the assertions. ExecutionAbortException is swallowed
		/// because failing cases abort, and their answer is still read from the same commands. A
		/// null appServerUrl falls back to AppServerUrl.
		/// </summary>
		static ServerCommandCollection Run(ServerCommandCollection t, string appServerUrl = null)
		{
			ServerCommandCollection commands = new Parser().ParseScript(t.ToScript(false), Version);
			ExecutionContext ec = new ExecutionContext(commands.RunAs, commands.ClientLocale, KeyContainer,
				appServerUrl ?? AppServerUrl, commands, ApplicationVersion.APPS9);
			try
			{
				// TryExecute writes results and ServerException entries back into commands, which
				// the next step serializes.
				ExecutorFactory.CreateFromServerCall(commands).TryExecute(ec);
			}
			catch (ExecutionAbortException)
			{
			}
			// The answer is parsed with the version the request carried, as the receiving side
			// would parse it.
			return new Parser().ParseScript(commands.ToScript(false), commands.CustomerUplinkVersion);
		}

		/// <summary>
		/// OfType keeps only the ServerException entries, in script order, so index 0 is the first
		/// failure.
		/// </summary>
		static ServerException[] Exceptions(ServerCommandCollection answer)
		{
			return answer.ServerCalls.OfType<ServerException>().ToArray();
		}

		[Fact]
		public void ExecutionAuthenticationWithTheEncryptedPasswordIsOkAndServesTheRestOfTheScript()
		{
			ServerSelect select = new ServerSelect("Goose");
			select.Statement = "select 'goose' as WORD from dual";

			ServerCommandCollection answer = Run(Authenticated(select));

			// No exception at all means both the authentication and the select succeeded, and the
			// authentication result stays at index 0 of the answer.
			Assert.Empty(Exceptions(answer));
			ServerAuthentication auth = (ServerAuthentication)answer.ServerCalls[0];
			Assert.Equal(ServerAuthentication.Status.OK, auth.AuthStatus);
			Assert.True(String.IsNullOrEmpty(auth.AuthMessage));
			Assert.Equal("goose", ((ServerSelect)answer["Goose"]).ResultSet[0, "WORD"]);
		}

		[Fact]
		public void ExecutionLoginsOfOneUserAtTheSameTimeShareItsPooledConnection()
		{
			// Five hundred rounds give the race between eight simultaneous logins many chances to
			// occur.
			for (int i = 0; i < 500; i++)
			{
				// The query part makes the server URL different in every round, so each round's
				// eight threads share a URL no earlier round used. Null commands suffice because
				// only the connection is set up.
				ExecutionContext ec = new ExecutionContext(User, "en-US", KeyContainer, AppServerUrl + "?login=" + i, null);
				System.Threading.Barrier together = new System.Threading.Barrier(8);
				Exception failure = null;
				System.Threading.Thread[] logins = Enumerable.Range(0, 8).Select(n => new System.Threading.Thread(() =>
				{
					// The barrier of eight releases all threads together so their
					// SetTemplateConnection calls for the same user overlap.
					together.SignalAndWait();
					try { ec.SetTemplateConnection(User, new Weltador.Fnd.AccessProvider.FndConnection(true)); }
					catch (Exception e) { failure = e; }
				})).ToArray();
				foreach (System.Threading.Thread login in logins)
					login.Start();
				foreach (System.Threading.Thread login in logins)
					login.Join();
				Assert.Null(failure);
			}
		}

		[Fact]
		public void ExecutionWrongPasswordFailsWithTheServersMessageAndTheSameTokenIsThenBlocked()
		{
			// Encrypting a wrong password gives a token the server rejects.
			string token = Token("not the password");
			ServerCommandCollection first = Run(Transaction(User, new ServerAuthentication(User, token, "Execution tests")));
			// The same token is sent again in a second, separate run.
			ServerCommandCollection again = Run(Transaction(User, new ServerAuthentication(User, token, "Execution tests")));

			ServerAuthentication failed = (ServerAuthentication)first.ServerCalls[0];
			Assert.Equal(ServerAuthentication.Status.Failed, failed.AuthStatus);
			// The first failure passes on the database server's own access-denied text.
			Assert.Contains("Access denied for user 'weltador'", failed.AuthMessage);
			ServerAuthentication blocked = (ServerAuthentication)again.ServerCalls[0];
			Assert.Equal(ServerAuthentication.Status.Failed, blocked.AuthStatus);
			// The repeat is refused with the generic text instead of the server's, so the token
			// was blocked rather than tried again.
			Assert.Equal("User validation required", blocked.AuthMessage);
		}

		[Fact]
		public void ExecutionUnreachableApplicationServerAbortsWithConnectFailure()
		{
			ServerSelect select = new ServerSelect("Goose");
			select.Statement = "select 'goose' from dual";

			// The override URL points the uplink at port 1, where no application server is
			// expected to answer, but the script still comes back.
			ServerCommandCollection answer = Run(Authenticated(select), "http://127.0.0.1:1/weltador");

			Assert.Equal(ServerAuthentication.Status.Failed, ((ServerAuthentication)answer.ServerCalls[0]).AuthStatus);
			ServerException e = Exceptions(answer).First();
			Assert.Equal(ServerException.StatusType.System, e.Status);
			Assert.Equal("Uplink failed to connect to WELTADOR Application.", e.Message);
			// The failed connect leaves authentication Failed, reports one System exception with
			// the fixed connect-failure text, and leaves the select with an empty result set.
			Assert.Equal(0, ((ServerSelect)answer["Goose"]).ResultSet.RowCount);
		}

		[Fact]
		public void ExecutionCallWithoutAuthenticationAnswersUserValidationRequired()
		{
			ServerSelect select = new ServerSelect("Goose");
			select.Statement = "select 'goose' from dual";

			// RunAs names a user without any authentication in the script, so Goose is refused;
			// Single requires exactly one exception, with ExceptionIn naming the refused call.
			ServerException e = Exceptions(Run(Transaction("NOBODY", select))).Single();

			Assert.Equal(ServerException.StatusType.Security, e.Status);
			Assert.Equal("User validation required", e.Message);
			Assert.Equal("Goose", e.ExceptionIn);
		}

		[Fact]
		public void ExecutionSelectBindsPagesAndRunsTheChildSelectPerParentRow()
		{
			// Six orders, five of them Open (IDs 1, 2, 3, 4, 6); lines exist for orders 2, 3 and
			// 4.
			Sql("CREATE OR REPLACE TABLE exec_orders (ID NUMBER, NAME VARCHAR2(20), STATE VARCHAR2(10), DUE DATE)",
				"INSERT INTO exec_orders VALUES (1, 'one', 'Open', '2026-01-01'), (2, 'two', 'Open', '2026-01-02'), " +
				"(3, 'three', 'Open', '2026-01-03 10:30:00'), (4, 'four', 'Open', '2026-01-04'), (5, 'five', 'Closed', '2026-01-05'), " +
				"(6, 'six', 'Open', '2026-01-06')",
				"CREATE OR REPLACE TABLE exec_lines (ORDER_ID NUMBER, LINE_NO NUMBER, ITEM VARCHAR2(20))",
				"INSERT INTO exec_lines VALUES (3, 1, 'nail'), (3, 2, 'screw'), (4, 1, 'bolt'), (2, 1, 'nut')");
			ServerSelect orders = new ServerSelect("Orders");
			orders.Statement = "select ID, NAME, DUE from exec_orders where STATE = :state order by ID";
			orders.SetBindVariable("state", "Open");
			// Page counts from zero: with two rows per page, page 0 holds IDs 1 and 2 and page 1
			// holds IDs 3 and 4, which the assertions below expect.
			orders.PageSize = 2;
			orders.Page = 1;
			ServerSelect lines = new ServerSelect("Lines");
			lines.Statement = "select LINE_NO, ITEM from exec_lines where ORDER_ID = :ID order by LINE_NO";
			// ParentLinks names the parent column whose value fills :ID, so the child select runs
			// once for each parent row returned.
			lines.ParentLinks.Add("ID");
			orders.ChildSelects.Add(lines);

			ServerCommandCollection answer = Run(Authenticated(orders));

			Assert.Empty(Exceptions(answer));
			ServerResultSet rs = ((ServerSelect)answer["Orders"]).ResultSet;
			Assert.Equal(2, rs.RowCount);
			// NUMBER columns come back as double.
			Assert.Equal(3.0, rs[0, "ID"]);
			Assert.Equal("three", rs[0, "NAME"]);
			// The time part stored for order 3 is kept in the DUE value.
			Assert.Equal(new DateTime(2026, 1, 3, 10, 30, 0), rs[0, "DUE"]);
			Assert.Equal("four", rs[1, "NAME"]);
			// Each child select adds a column named after it, holding that parent row's own result
			// set. Order 2's line is absent because order 2 is not on this page.
			ServerResultSet threeLines = (ServerResultSet)rs[0, "Lines"];
			Assert.Equal(new object[] { "nail", "screw" }, new[] { threeLines[0, "ITEM"], threeLines[1, "ITEM"] });
			ServerResultSet fourLines = (ServerResultSet)rs[1, "Lines"];
			Assert.Equal(1, fourLines.RowCount);
			Assert.Equal("bolt", fourLines[0, "ITEM"]);
		}

		/// <summary>
		/// Total multiplies its two arguments; Relabel appends '!' to name and adds one to n, both
		/// IN OUT parameters.
		/// </summary>
		const string Package =
			"CREATE OR REPLACE PACKAGE exec_pkg AS " +
			"FUNCTION Total(amount NUMBER, factor NUMBER) RETURN NUMBER; " +
			"PROCEDURE Relabel(name IN OUT VARCHAR2, n IN OUT NUMBER); END;";
		const string PackageBody =
			"CREATE OR REPLACE PACKAGE BODY exec_pkg AS " +
			"FUNCTION Total(amount NUMBER, factor NUMBER) RETURN NUMBER AS BEGIN RETURN amount * factor; END; " +
			"PROCEDURE Relabel(name IN OUT VARCHAR2, n IN OUT NUMBER) AS BEGIN name := name || '!'; n := n + 1; END; END;";

		[Fact]
		public void ExecutionMethodReturnsTheFunctionValueAndTheProceduresInOutValues()
		{
			// CREATE OR REPLACE lets each test recreate the package even when it already exists.
			Sql(Package, PackageBody);
			ServerMethod total = new ServerMethod("Total");
			// The first value after the method name seeds the return value, and 21 and 2 are the
			// parameters, so the function returns 42.
			total.SetFunctionCall("exec_pkg.Total", 0.0, 21.0, 2.0);
			// The return value is held as a double named literal, which GetReturnValue reads from
			// the answer.
			total.ReturnValue = new ServerStorage(new StorageNamedLiteral("total", 0.0));
			ServerMethod relabel = new ServerMethod("Relabel");
			// The text and 1.0 go in, and the procedure's IN OUT results replace them in the
			// answer.
			relabel.SetMethodCall("exec_pkg.Relabel", "Anna", 1.0);

			ServerCommandCollection answer = Run(Authenticated(total, relabel));

			Assert.Empty(Exceptions(answer));
			double value;
			((ServerMethod)answer["Total"]).GetReturnValue(out value);
			Assert.Equal(42.0, value);
			string name;
			double n;
			ServerMethod relabeled = (ServerMethod)answer["Relabel"];
			// GetParameter counts parameters from zero, not counting a function's return value.
			relabeled.GetParameter(0, out name);
			relabeled.GetParameter(1, out n);
			Assert.Equal("Anna!", name);
			Assert.Equal(2.0, n);
		}

		[Fact]
		public void ExecutionMethodParametersReferToAnEarlierMethodsLiteralAndASelectsCell()
		{
			Sql(Package, PackageBody);
			ServerSelect select = new ServerSelect("Names");
			select.Statement = "select 1 as NO, 'Berta' as NAME from dual";
			ServerMethod first = new ServerMethod("First");
			// First runs Relabel with count 10, leaving 11 in its "count" literal.
			first.SetMethodCall("exec_pkg.Relabel", new StorageNamedLiteral("who", "Carl"), new StorageNamedLiteral("count", 10.0));
			ServerMethod second = new ServerMethod("Second");
			// The result-set reference picks row 0, column 1 of Names (NAME, since NO is column
			// 0), and the parameter reference picks First's "count" output. Both resolve when
			// Second runs, so they see values produced by the earlier calls.
			second.SetMethodCall("exec_pkg.Relabel", new StorageResultSetReference("name", "Names", 0, 1),
				new StorageParameterReference("n", "First", "count"));

			ServerCommandCollection answer = Run(Authenticated(select, first, second));

			Assert.Empty(Exceptions(answer));
			ServerMethod result = (ServerMethod)answer["Second"];
			Assert.Equal("Berta!", ((StorageLiteral)result.Parameters[0].Storage).Value);
			// Trace: count 10 becomes 11 in First and 12 in Second, while the name gains one '!'.
			Assert.Equal(12.0, ((StorageLiteral)result.Parameters[1].Storage).Value);
		}

		[Fact]
		public void ExecutionBlockRunsWithItsBindVariablesAndReturnsThem()
		{
			ServerBlock block = new ServerBlock("Block");
			// Every bind variable in the block is set before it runs: total is seeded with 0.0,
			// and label is both read and written.
			block.BlockSource = "BEGIN :total := :a * :b; :label := 'x' || :label; END;";
			block.SetBindVariable("a", 6.0);
			block.SetBindVariable("b", 7.0);
			block.SetBindVariable("total", 0.0);
			block.SetBindVariable("label", "y");

			ServerCommandCollection answer = Run(Authenticated(block));

			Assert.Empty(Exceptions(answer));
			ServerBlock result = (ServerBlock)answer["Block"];
			double total;
			string label;
			result.GetBindVariable("total", out total);
			result.GetBindVariable("label", out label);
			// 6 × 7 = 42, and 'x' || 'y' gives "xy".
			Assert.Equal(42.0, total);
			Assert.Equal("xy", label);
		}

		[Fact]
		public void ExecutionActivityCallsTheOperationWithTheRequestRowAndFillsTheResponseRow()
		{
			// The two rows share order number A-1 and differ by site, so the result shows which
			// site was used.
			Sql("CREATE OR REPLACE TABLE exec_site_orders (SITE VARCHAR2(10), ORDER_NO VARCHAR2(10), AMOUNT NUMBER, STATE VARCHAR2(10))",
				"INSERT INTO exec_site_orders VALUES ('1', 'A-1', 12.5, 'Open'), ('2', 'A-1', 99, 'Closed')",
				"CREATE OR REPLACE PACKAGE exec_order_handling AS " +
				"PROCEDURE GetOrder(order_no IN VARCHAR2, amount IN OUT NUMBER, state IN OUT VARCHAR2); END;",
				"CREATE OR REPLACE PACKAGE BODY exec_order_handling AS " +
				"PROCEDURE GetOrder(order_no IN VARCHAR2, amount IN OUT NUMBER, state IN OUT VARCHAR2) AS BEGIN " +
				"SELECT o.AMOUNT, o.STATE INTO amount, state FROM exec_site_orders o WHERE o.ORDER_NO = order_no AND o.SITE = @site; " +
				"END; END;");
			ServerActivity activity = new ServerActivity("GetOrder");
			activity.Interface = "exec_order_handling";
			// The query part supplies site=1, which the procedure body reads as @site; site 1
			// yields 12.5 and Open rather than 99 and Closed.
			activity.Operation = "GetOrder?site=1";
			// The request row supplies ORDER_NO, and the response row names the values wanted
			// back, AMOUNT and STATE, matching the procedure's parameters.
			activity.RequestBody["ORDER_NO"] = new FndTextAttribute("A-1");
			activity.ResponseBody["AMOUNT"] = new FndNumberAttribute();
			activity.ResponseBody["STATE"] = new FndTextAttribute();

			ServerCommandCollection answer = Run(Authenticated(activity));

			Assert.Empty(Exceptions(answer));
			FndDataRow response = ((ServerActivity)answer["GetOrder"]).ResponseBody;
			Assert.Equal(12.5, ((FndNumberAttribute)response["AMOUNT"]).GetValue(0));
			Assert.Equal("Open", ((FndTextAttribute)response["STATE"]).GetValue());
		}

		[Fact]
		public void ExecutionAccessDeniedIsASecurityExceptionAndDropsTheUsersConnection()
		{
			ServerSelect denied = new ServerSelect("Denied");
			// The test account may not read this system table, so the server denies the statement.
			denied.Statement = "select User from mysql.user";
			ServerSelect after = new ServerSelect("After");
			after.Statement = "select 'goose' from dual";

			ServerException[] e = Exceptions(Run(Authenticated(denied, after)));

			// Two entries: the denial carries the server's text, and the next call is refused with
			// the generic text because the user's connection was dropped after the denial.
			Assert.Equal(2, e.Length);
			Assert.Equal(ServerException.StatusType.Security, e[0].Status);
			Assert.Equal("Denied", e[0].ExceptionIn);
			Assert.Contains("SELECT command denied to user 'weltador'", e[0].Message);
			Assert.Equal(ServerException.StatusType.Security, e[1].Status);
			Assert.Equal("After", e[1].ExceptionIn);
			Assert.Equal("User validation required", e[1].Message);
		}

		[Fact]
		public void ExecutionFailingStatementComesBackAsServerExceptionAndStopsTheRest()
		{
			ServerSelect missing = new ServerSelect("Missing");
			// The table does not exist, so the select fails with a System exception.
			missing.Statement = "select * from exec_no_such_table";
			ServerBlock later = new ServerBlock("Later");
			later.BlockSource = "BEGIN :done := 1; END;";
			later.SetBindVariable("done", 0.0);

			ServerCommandCollection answer = Run(Authenticated(missing, later));

			ServerException e = Exceptions(answer).First();
			Assert.Equal(ServerException.StatusType.System, e.Status);
			Assert.Equal("Missing", e.ExceptionIn);
			Assert.Contains("exec_no_such_table' doesn't exist", e.Message);
			double done;
			((ServerBlock)answer["Later"]).GetBindVariable("done", out done);
			// done keeps its seed of 0.0, so the block after the failure never ran.
			Assert.Equal(0.0, done);
		}
	}
}
