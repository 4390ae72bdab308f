/*
 * Base class for the script's server commands. It holds a command name and a parsed uplink version
 * (major, minor, build) that subclasses use to choose output format. It also supplies ExpectToken,
 * which subclasses' FromScript parsers chain to read a fixed token sequence. A mismatch raises a
 * ScriptParseException that names the runtime subclass and includes a lexer snippet.
 */
using System;
using System.Linq;

namespace Weltador.Cloud.Scripting
{
	public class ServerBase : ICloudScript
	{
		internal string mName = "";
		internal int mCustomerUplinkVersionMajor = 1;
		internal int mCustomerUplinkVersionMinor;
		internal int mCustomerUplinkVersionBuild;
		
		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public string CustomerUplinkVersion
		{
			get
			{
				return string.Format("{0}.{1}.{2}.{3}", mCustomerUplinkVersionMajor, mCustomerUplinkVersionMinor, mCustomerUplinkVersionBuild, 0);
			}
			set
			{
				// A null value leaves the version unchanged. Parts after the third are ignored,
				// and missing parts keep their previous values. A part that fails to parse sets
				// its field to 0, since TryParse zeroes the out value. For example, "4.7.4583.12"
				// gives 4, 7, 4583.
				if (value != null)
				{
					string[] versions = value.Split('.');
					if (versions != null && versions.Length >= 1)
					{
						Int32.TryParse(versions[0], out mCustomerUplinkVersionMajor);
					}
					if (versions != null && versions.Length >= 2)
					{
						Int32.TryParse(versions[1], out mCustomerUplinkVersionMinor);
					}
					if (versions != null && versions.Length >= 3)
					{
						Int32.TryParse(versions[2], out mCustomerUplinkVersionBuild);
					}
				}
			}
		}

		#region ICloudScript Members

		public ServerBase()
		{
			mName = "";
		}

		public ServerBase(string name)
		{
			// Names containing a space are rejected here.
			if (name.Contains(" "))
			{
				throw new ArgumentException("Transaction names cannot cnontain spaces: " + name);
			}
			mName = name;
		}

		public virtual string ToScript(bool debugOutput)
		{
			return "";
		}

		#endregion

		public static ServerBase FromScript(ILex lex)
		{
			return new ServerBase("EmptyServerCall");
		}

		/// <summary>
		/// Consumes exactly one token. After a match, callers read lex.Value to get that token's
		/// text.
		/// </summary>
		internal void ExpectToken(ILex lex, int expectedToken)
		{
			int token = lex.GetNextToken();
			if (token != expectedToken)
			{
				ThrowUnexpectedTokenException(lex, expectedToken, token);
			}
		}

		internal void ThrowUnexpectedTokenException(ILex lex, int expectedToken, int token)
		{
			string typeName = GetType().ToString();
			// The message reports both tokens as number:lexeme pairs, plus a 30-unit snippet from
			// the lexer near the failure.
			string label = Lex.TokenToLexeme(expectedToken);
			string gotten = Lex.TokenToLexeme(token);

			string msg =
				string.Format("Error in '{0}'. Expected token: '{1}', got token: '{2}', near '{3}'", typeName,
					expectedToken + ":" + label, token + ":" + gotten, lex.GetSnippet(30));
			throw new ScriptParseException(msg);
		}
	}
}
