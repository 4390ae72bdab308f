/*
 * Parses cloud script text or a stream into a ServerCommandCollection. A lexer is chosen by input
 * type and given the uplink version string. The main loop then requires every top-level token to
 * be a transaction and hands the lexer to ServerCommandCollection.FromScript. That call consumes
 * the transaction body, and the loop then reads the next top-level token.
 */
using System;
using System.IO;

namespace Weltador.Cloud.Scripting
{
    public class Parser
    {
        public Parser()
        {
        }
        private ILex GetLexer(Object script, string customerUplinkVersion)
        {
            ILex lex;

            // The check is on the exact runtime type. Strings go to Lex. Anything else is cast to
            // Stream, so any other type fails with an InvalidCastException.
            if (typeof (String).Equals(script.GetType()))
            {
                lex = new Lex((String) script, customerUplinkVersion);
            }
            else
            {
                lex = new StreamLexer((Stream) script, customerUplinkVersion);
            }
            return lex;
        }

        public ServerCommandCollection ParseScript(string script, string customerUplinkVersion)
        {
            return InternalParseScript(script, customerUplinkVersion);
        }

        public ServerCommandCollection ParseScript(Stream script, string customerUplinkVersion)
        {
            return InternalParseScript(script, customerUplinkVersion);
        }

        private ServerCommandCollection InternalParseScript(object script, string customerUplinkVersion)
        {
            ServerCommandCollection scc = null;
            ILex lex = GetLexer(script, customerUplinkVersion);
            var t = 0;

            // scc is overwritten on each transaction, so only the last transaction's collection is
            // returned. A script with no tokens returns null.
            while ((t = lex.GetNextToken()) != Lex.TOKEN_EOF)
            {
                if (t != Lex.TOKEN_TRANSACTION)
                {
                    throw new ScriptParseException("Parsing error. Scripts must begin with a transaction.");
                }
                scc = ServerCommandCollection.FromScript(lex);
            }

            return scc;
        }
    }
}
