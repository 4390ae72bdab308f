/*
 * Holds the authentication block of a server transaction (user, token, message, status and
 * originator) and converts it to and from script text. FromScript reads the fields from the lexer
 * in a fixed order. It accepts a quoted or a bare user name, and an optional originator just
 * before the closing brace. ToScript writes the fields back, using the inherited customer uplink
 * version fields to decide whether the user is quoted and whether the originator is written. Two
 * private helpers translate between the Status enum and the status keyword tokens.
 */
using System;

namespace Weltador.Cloud.Scripting
{
	/// <summary>
	/// Authentication block of a server transaction.
	/// </summary>
	public class ServerAuthentication : ServerBase
	{
		/// <summary>
		/// Undefined comes only from a parsed status token that matches none of the three known
		/// keywords, and it is written back as an empty word.
		/// </summary>
		public enum Status {Pending, OK, Failed, Undefined};

		private const string ServerAuthenticationName = "frameworkServerAuth";

		/// <summary>
		/// FromScript takes this token, when it follows the status, as the start of the optional
		/// originator field.
		/// </summary>
		private const int OriginatorToken = Lex.TOK_FND_TEXT_ATTR;

		protected string mAuthUser;
		protected string mAuthToken;
		protected Status mAuthStatus;
		protected string mAuthMessage;
        protected string mOriginator;

		public string AuthUser
		{
			get
			{
				return mAuthUser;
			}
		}

		public string AuthToken
		{
			get
			{
				return mAuthToken;
			}
		}

		public Status AuthStatus
		{
			get
			{
				return mAuthStatus;
			}
			set
			{
				mAuthStatus = value;
			}
		}

		public string AuthMessage
		{
			get
			{
				return mAuthMessage;
			}
			set
			{
				mAuthMessage = value;
			}
		}

        public string Originator
        {
			get
			{
                return mOriginator;
			}
        }

		/// <summary>
		/// New instances start as Pending, and the status is changed later through AuthStatus.
		/// </summary>
		public ServerAuthentication(string authUser, string authToken, string originator)
			: base(ServerAuthenticationName)
		{
			mAuthUser   = authUser;
			mAuthToken  = authToken;
            mOriginator = originator;
			mAuthStatus = Status.Pending;
		}

		/// <summary>
		/// Used only by FromScript, which fills the fields. Until then user, token, message and
		/// originator stay null.
		/// </summary>
		private ServerAuthentication()
			: base(ServerAuthenticationName)
		{
			mAuthStatus = Status.Pending;
		}

        private bool IncludeOriginator()
        {
            // The originator is written only for uplink version 4.11 or later: 5.0 and 4.11
            // qualify, while 4.10 does not.
            return (mCustomerUplinkVersionMajor > 4 || (mCustomerUplinkVersionMajor == 4 && mCustomerUplinkVersionMinor >= 11));
        }
        
        /// <summary>
		/// Construct from script code.
		/// </summary>
		public static ServerAuthentication FromScript(ILex lex)
		{
			ServerAuthentication auth = new ServerAuthentication();
        
			//{
			auth.ExpectToken(lex, Lex.OPEN_BRACE);
        
			// AuthUser
			auth.ExpectToken(lex, Lex.SERVER_AUTH_USER);

			// The user may arrive quoted or bare, so both forms written by ToScript for different
			// versions can be read. Both are URL-decoded, and a quoted value has its quotes
			// removed first.
			int nextToken = lex.GetNextToken();
			if (nextToken == Lex.TOKEN_QDATA)
				auth.mAuthUser = ScriptUtils.UrlDecode(ScriptUtils.LitFromQuotedLit(lex.Value));
			else
				auth.mAuthUser = ScriptUtils.UrlDecode(lex.Value);

			// AuthToken
			auth.ExpectToken(lex, Lex.SERVER_AUTH_TOKEN);
			auth.mAuthToken = lex.Value;

			// AuthMessage
			auth.ExpectToken(lex, Lex.SERVER_AUTH_MESSAGE);
			auth.ExpectToken(lex, Lex.TOKEN_QDATA);
			auth.mAuthMessage = ScriptUtils.UrlDecode(ScriptUtils.LitFromQuotedLit(lex.Value));

			// AuthStatus
			auth.ExpectToken(lex, Lex.SERVER_AUTH_STATUS);
			// Any token is accepted here. An unknown one becomes Status.Undefined rather than
			// raising an error.
			int nextStatus = lex.GetNextToken();
			auth.AuthStatus = TokenToStatus(nextStatus);

            // Originator and end
            nextToken = lex.GetNextToken();
            // The originator is optional, so one token of lookahead decides. If the token is the
            // originator keyword, the quoted value is read and another token is fetched. Whatever
            // comes next must be the closing brace, or parsing fails.
            if (nextToken == OriginatorToken)
            {
                auth.ExpectToken(lex, Lex.TOKEN_QDATA);
                auth.mOriginator = ScriptUtils.UrlDecode(ScriptUtils.LitFromQuotedLit(lex.Value));
                nextToken = lex.GetNextToken();
            }
            if (nextToken != Lex.CLOSE_BRACE)
                auth.ThrowUnexpectedTokenException(lex, Lex.CLOSE_BRACE, nextToken);
        
			return auth;
		}


		/// <summary>
		/// Returns a string with the script representation
		/// of this object.
		/// </summary>
		public override string ToScript(bool debugOutput)
		{
            // Versions 4.4 and later get the user name in quotes. At 4.10 this is true while
            // IncludeOriginator is false, so the user is quoted but no originator line is written.
            bool newParse = (mCustomerUplinkVersionMajor > 4 || (mCustomerUplinkVersionMajor == 4 && mCustomerUplinkVersionMinor >= 4));
            
            string script = "";
        
            script += "\t" + Lex.TokenToLexeme(Lex.SERVER_AUTHENTICATE) + "\n";
            script += "\t{\n";
            script += "\t\t" + Lex.TokenToLexeme(Lex.SERVER_AUTH_USER) + (newParse ? " \"" : " ") + ScriptUtils.UrlEncode(mAuthUser) + (newParse ? "\"\n" : "\n");
            // With debugOutput the token is replaced by a placeholder, so debug text never
            // contains the token value.
            script += "\t\t" + Lex.TokenToLexeme(Lex.SERVER_AUTH_TOKEN) + " " + (debugOutput ? "<encrypted data>" : mAuthToken) + "\n";
            script += "\t\t" + Lex.TokenToLexeme(Lex.SERVER_AUTH_MESSAGE) + " \"" + ScriptUtils.UrlEncode(mAuthMessage) + "\"\n";
            script += "\t\t" + Lex.TokenToLexeme(Lex.SERVER_AUTH_STATUS) + " " + StatusToText(mAuthStatus) + "\n";
            if (IncludeOriginator())
                script += "\t\tFndTextAttribute \"" + ScriptUtils.UrlEncode(mOriginator) + "\"\n";
            script += "\t}\n";

			return script;
		}
		
		/// <summary>
		/// Undefined falls to the default and becomes an empty string, which leaves the status line
		/// without a keyword.
		/// </summary>
		private static string StatusToText(Status status)
		{
			switch (status)
			{
				case Status.Pending: return Lex.TokenToLexeme(Lex.SERVER_AUTH_PENDING);
				case Status.OK:  return Lex.TokenToLexeme(Lex.SERVER_AUTH_OK);
				case Status.Failed: return Lex.TokenToLexeme(Lex.SERVER_AUTH_FAILED);
				default: return String.Empty;
			}
		}

		/// <summary>
		/// Inverse of StatusToText for the three known keywords. Any other token maps to Undefined.
		/// </summary>
		private static Status TokenToStatus(int token)
		{
			switch (token)
			{
				case Lex.SERVER_AUTH_PENDING: return Status.Pending;
				case Lex.SERVER_AUTH_OK: return Status.OK;
				case Lex.SERVER_AUTH_FAILED: return Status.Failed;
				default: return Status.Undefined;
			}
		}
	}
}
