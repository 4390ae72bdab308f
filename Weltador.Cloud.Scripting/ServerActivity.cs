/*
 * Represents one server activity call: an interface name, an operation name, and request and
 * response bodies held as FndDataRows. ToScript writes a braced block with the names quoted and
 * each body saved as UTF-8 text. FromScript reads the same layout back, token by token in a fixed
 * order. Each body may be followed by a data-row terminator. The writer decides that from the
 * uplink version fields in ServerBase, while the reader decides it from the lexer's own
 * UseDataRowTerminator flag.
 */
using System.Text;
using Weltador.Fnd.Data;

namespace Weltador.Cloud.Scripting
{
	public class ServerActivity : ServerBase
	{
		string mInterface;
		string mOperation;
		FndDataRow mRequestBody;
		FndDataRow mResponseBody;

		public string Interface
		{
			get { return mInterface; }
			set { mInterface = value; }
		}

		public string Operation
		{
			get { return mOperation; }
			set { mOperation = value; }
		}

		public FndDataRow RequestBody
		{
			get { return mRequestBody; }
			set { mRequestBody = value; }
		}

		public FndDataRow ResponseBody
		{
			get { return mResponseBody; }
			set { mResponseBody = value; }
		}

		private bool UseDataRowTerminator
		{
			get
			{
				// True for version 4.7.4583 and later. For example, 4.7.4582 gives false, while
				// 4.7.4583, 4.8.0 and 5.0.0 give true.
				return mCustomerUplinkVersionMajor > 4 || (mCustomerUplinkVersionMajor == 4 && (mCustomerUplinkVersionMinor > 7 || (mCustomerUplinkVersionMinor == 7 && mCustomerUplinkVersionBuild >= 4583)));
			}
		}

		public ServerActivity(string name)
			: base(name)
		{
			mRequestBody = new FndDataRow();
			mResponseBody = new FndDataRow();
		}

		#region ICloudScript Members

		public override string ToScript(bool debugOutput)
		{
			string script = "\tServerActivity " + mName + "\n";
			script += "\t{\n";
			script += "\t\tActivityInterface \"" + mInterface + "\";\n";
			script += "\t\tActivityOperation \"" + mOperation + "\";\n";
			script += "\t\tRequestBody\n";
			script += "\t{\n";
			// The saved row bytes are decoded as UTF-8 and embedded directly in the script text.
			// FromScript re-encodes lex.Value as UTF-8 before LoadBytes.
			byte[] requestBytes = RequestBody.SaveBytes();
			script += Encoding.UTF8.GetString(requestBytes);
			if (UseDataRowTerminator)
			{
				script += Lex.LEX_DATAROW_TERMINATOR;
			}
			script += "\t}\n";
			script += "\t\tResponseBody\n";
			script += "\t{\n";
			byte[] responseBytes = ResponseBody.SaveBytes();
			script += Encoding.UTF8.GetString(responseBytes);
			if (UseDataRowTerminator)
			{
				script += Lex.LEX_DATAROW_TERMINATOR;
			}
			script += "\t}\n";
			script += "\t}\n";

			return script;
		}

		#endregion

		public new static ServerActivity FromScript(ILex lex)
		{
			// The placeholder name only satisfies the constructor. It is replaced by the message
			// id read next.
			ServerActivity sa = new ServerActivity("ParsingServerActivity");
			sa.ExpectToken(lex, Lex.TOKEN_MSGID);
			sa.mName = lex.Value;
			sa.ExpectToken(lex, Lex.TOKEN_OBRACE);
			sa.ExpectToken(lex, Lex.TOKEN_ACTIVITY_INTERFACE);
			sa.ExpectToken(lex, Lex.TOKEN_QDATA);
			sa.mInterface = ScriptUtils.LitFromQuotedLit(lex.Value);
			sa.ExpectToken(lex, Lex.TOKEN_SEMICOLON);

			sa.ExpectToken(lex, Lex.TOKEN_ACTIVITY_OPERATION);
			sa.ExpectToken(lex, Lex.TOKEN_QDATA);
			sa.mOperation = ScriptUtils.LitFromQuotedLit(lex.Value);
			sa.ExpectToken(lex, Lex.TOKEN_SEMICOLON);

			// The lexer returns the whole request body as one data-row token, and its text is in
			// lex.Value.
			sa.ExpectToken(lex, Lex.TOKEN_DATAROW);

			byte[] reqBytes = Encoding.UTF8.GetBytes(lex.Value);
			// Loads into the FndDataRow created by the constructor rather than a new one.
			sa.mRequestBody.LoadBytes(reqBytes);

			if (lex.UseDataRowTerminator)
			{
				sa.ExpectToken(lex, Lex.TOKEN_DATAROW_TERMINATOR);
			}

			sa.ExpectToken(lex, Lex.TOKEN_CBRACE);

			// Unlike the request, the response body's data comes with the ResponseBody token
			// itself.
			sa.ExpectToken(lex, Lex.TOKEN_RESPONSEBODY);

			byte[] respBytes = Encoding.UTF8.GetBytes(lex.Value);
			sa.mResponseBody.LoadBytes(respBytes);

			if (lex.UseDataRowTerminator)
			{
				sa.ExpectToken(lex, Lex.TOKEN_DATAROW_TERMINATOR);
			}
			sa.ExpectToken(lex, Lex.TOKEN_CBRACE);

			// This last brace closes the activity block itself. The two before it close the
			// request and response bodies.
			sa.ExpectToken(lex, Lex.TOKEN_CBRACE);

			return sa;
		}

	}
}
