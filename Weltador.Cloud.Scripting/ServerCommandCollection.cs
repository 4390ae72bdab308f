/*
 * Models a server transaction: a name, the user it runs as, a client locale and an ordered list of
 * server calls. FromScript reads the header, then passes each following keyword to the FromScript
 * of the matching call type until end of input, appending each result through AddServerCall.
 * ToScript writes the header and then each call in list order. Before writing a call, it copies
 * this object's customer uplink version onto that call so every part uses one format.
 * CheckAndThrow turns the first recognised propagated server exception into a typed .NET
 * exception.
 */
using System.Threading;
using System.Collections.Generic;

namespace Weltador.Cloud.Scripting
{
	/// <summary>
	/// Represents a server transaction.
	/// </summary>
	public class ServerCommandCollection : ServerBase
	{
        private string mRunAs;
		private string mClientLocale;
        /// <summary>
        /// Calls are kept in insertion order, which is also the order ToScript writes them.
        /// </summary>
        private List<ServerBase> mServerCalls;

        /// <summary>
        /// Returns the internal list itself, so adding or removing through it changes this
        /// transaction directly.
        /// </summary>
        public List<ServerBase> ServerCalls
        {
            get
            {
                return mServerCalls;
            }
        }

        public string RunAs
        {
            get
            {
            	return mRunAs;
            }
            set
            {
                mRunAs = value;
            }
        }

        public string ClientLocale
        {
            get
            {
            	return mClientLocale;
            }
            set
            {
                mClientLocale = value;
            }
        }

		#region constructors

		/// <summary>
		/// Linear search by Name. With duplicate names the earliest added call wins, and null is
		/// returned when nothing matches.
		/// </summary>
		public ServerBase this [string name]
		{
			get
			{
				foreach (ServerBase iter in mServerCalls)
					if (iter.Name == name) 
						return iter;

				return null;
			}
		}
        
        /// <summary>
        /// The locale defaults to the current thread's UI culture name, such as en-US. The second
        /// constructor takes an explicit locale instead.
        /// </summary>
        public ServerCommandCollection(string name)
            : base(name)
        {
            mRunAs = "ANNONYMOUS";
            mClientLocale = Thread.CurrentThread.CurrentUICulture.ToString();
            mServerCalls = new List<ServerBase>();
        }

        public ServerCommandCollection(string name, string locale)
            : base(name)
        {
            mRunAs = "ANNONYMOUS";
            mClientLocale = locale;
            mServerCalls = new List<ServerBase>();
        }

		#endregion

		#region factory

		/// <summary>
		/// Factory method that creates a transaction with the parameters given in
		/// the script.
		/// </summary>
		/// <param name="lex"></param>
		/// <returns></returns>
		public static ServerCommandCollection FromScript(ILex lex)
		{
			// The placeholder name is replaced by the STRING token read next. The constructor's
			// RunAs and locale defaults are overwritten by the values in the script.
			ServerCommandCollection transaction = new ServerCommandCollection("TEMP");

            //name
			transaction.ExpectToken(lex, Lex.STRING);
			transaction.mName = lex.Value;

			//{
			transaction.ExpectToken(lex, Lex.OPEN_BRACE);

			int nextToken;

            //RunAs
			transaction.ExpectToken(lex, Lex.RUN_AS);
			nextToken = lex.GetNextToken();

			// As with the authentication user, RunAs may be quoted or bare, matching what ToScript
			// writes for different uplink versions.
			if (nextToken == Lex.TOKEN_QDATA)
				transaction.RunAs = ScriptUtils.UrlDecode(ScriptUtils.LitFromQuotedLit(lex.Value));
			else 
				transaction.RunAs = ScriptUtils.UrlDecode(lex.Value);
				
			//ClientLocale
			transaction.ExpectToken(lex, Lex.CLIENT_LOCALE);

			//locale
			transaction.ExpectToken(lex, Lex.TOKEN_QDATA);
            // The first and last characters of the raw value are dropped to strip its quotes
            // before decoding, so a quoted sv-SE becomes sv-SE.
            string locale = lex.Value.Substring(1, lex.Value.Length - 2);
			transaction.ClientLocale = ScriptUtils.UrlDecode(locale);
			
			// server calls
			while ( (nextToken = lex.GetNextToken()) != Lex.TOKEN_EOF)
			{
				switch (nextToken)
				{
					case Lex.SERVER_BLOCK:
						transaction.AddServerCall(ServerBlock.FromScript(lex));
						break;

					case Lex.SERVER_EXCEPTION:
						transaction.AddServerCall(ServerException.FromScript(lex));
						break;

					case Lex.SERVER_ACTIVITY:
						transaction.AddServerCall(ServerActivity.FromScript(lex));
						break;

					case Lex.SERVER_METHODCALL:
						transaction.AddServerCall(ServerMethod.FromScript(lex));
						break;

					case Lex.SERVER_SELECT:
						transaction.AddServerCall(ServerSelect.FromScript(lex));
						break;

					case Lex.SERVER_AUTHENTICATE:
						transaction.AddServerCall(ServerAuthentication.FromScript(lex));
						break;

					// A closing brace is skipped rather than ending the loop, so any tokens after
					// it are still read as further calls.
					case Lex.CLOSE_BRACE:
						break;

					default:
						// Any other token stops parsing with an error that includes a snippet of
						// the nearby script.
						throw new ScriptParseException("Error: in [transaction] Unexpected token near: " + lex.GetSnippet(30));
				}
			}
			
			return transaction;
		}

		#endregion
		#region script

		/// <summary>
		/// Gets a script representation of this transaction.
		/// </summary>
		/// <param name="debugOutput"></param>
		/// <returns></returns>
		public override string ToScript(bool debugOutput)
		{
            // Versions 4.4 and later get RunAs in quotes. For example, 4.4 writes a quoted value
            // and 4.3 a bare one.
            bool newParse = (mCustomerUplinkVersionMajor > 4 || (mCustomerUplinkVersionMajor == 4 && mCustomerUplinkVersionMinor >= 4));

            string script;
            script  = "ServerTransaction " + mName + "\n";
            script += "{\n";
            script += "\t" + Lex.TokenToLexeme(Lex.RUN_AS) + (newParse ? " \"" : " ") + ScriptUtils.UrlEncode(mRunAs) + (newParse ? "\"\n" : "\n");
            script += "\t" + Lex.TokenToLexeme(Lex.CLIENT_LOCALE) + " \"" + ScriptUtils.UrlEncode(mClientLocale) + "\"\n";

			foreach (ServerBase iter in mServerCalls)
            {
                // Each call chooses its own version-dependent format, so setting the version first
                // keeps, for example, the authentication block's quoting consistent with RunAs.
                // The child keeps this version afterwards.
                iter.CustomerUplinkVersion = this.CustomerUplinkVersion;
				script += iter.ToScript(debugOutput);
            }

			script += "}\n";

			return script;
		}
		#endregion

		/// <summary>
		/// Add a new server call to the transaction.
		/// </summary>
		/// <param name="call"></param>
		public void AddServerCall(ServerBase call)
		{
			// There is no check for null or duplicate names. A later call whose name already
			// exists is hidden from the indexer.
			mServerCalls.Add(call);
		}

        /// <summary>
        /// Check the transaction for an exception that was propagated from a previous server transaction.
        /// If there is one exception, an exception of specific type is thrown.
        /// </summary>
        public void CheckAndThrow()
        {
            // Only the first ServerException whose status matches a case below throws. Other
            // statuses are passed over and the loop continues, and with no match the method
            // returns normally.
            foreach (ServerBase call in mServerCalls)
            {
                ServerException serverException = call as ServerException;
                if (serverException != null)
                {
                    // General is reported the same way as System, as a PropagatedSystemException.
                    switch (serverException.Status)
                    {
                        case ServerException.StatusType.Application:
                            throw new PropagatedApplicationException(serverException.UTCTimestamp, serverException.ExceptionIn, serverException.Message);
                        case ServerException.StatusType.System:
                        case  ServerException.StatusType.General:
                            throw new PropagatedSystemException(serverException.UTCTimestamp, serverException.ExceptionIn, serverException.Message);
                        case ServerException.StatusType.Security:
                            throw new PropagatedSecurityException(serverException.UTCTimestamp, serverException.ExceptionIn, serverException.Message);
                    }
                }
            }
        }
	}
}
