/*
 * Wraps one storage value (a literal, a named literal or a back reference into earlier results) so
 * it can sit in a parameter list and be written to or read from script text. FromScript picks the
 * storage kind from the first token: '@' starts a reference, and a type keyword starts a literal.
 */
namespace Weltador.Cloud.Scripting {
	using System;
   using System.Globalization;

   public class ServerStorage : ServerBase {
		private StorageBase mStorage;
		public StorageBase Storage {
			get {
				return mStorage;
			}
			set {
				mStorage = value;
			}
		}

		public ServerStorage() {}
		/// <summary>
		/// Storage objects are kept as given. Other values become a StorageLiteral only if
		/// StorageBase.IsValidStorageType accepts them; otherwise Storage stays null and ToScript
		/// writes nothing.
		/// </summary>
		public ServerStorage(object obj) {
			if (obj is StorageNamedLiteral) {
				mStorage = obj as StorageNamedLiteral;
			} else if (obj is StorageParameterReference) {
				mStorage = obj as StorageParameterReference;
			} else if (obj is StorageResultSetReference) {
				mStorage = obj as StorageResultSetReference;
			} else if (obj is StorageLiteral) {
				mStorage = obj as StorageLiteral;
			} else {
				if (StorageBase.IsValidStorageType(obj)) {
					mStorage = new StorageLiteral(obj);
				}
			}
		}

		public static ServerStorage FromScript(ILex lex, int token1) {
			ServerStorage ss = new ServerStorage();

			if (token1 == Lex.TOK_BACK_REFERENCE) {
				ss.ExpectToken(lex, Lex.TOK_NAME);
            string target = lex.Value;

            int token = lex.GetNextToken();
            if (token == '.') {
               ss.ExpectToken(lex, Lex.TOK_NAME);
               string targetLiteralName = lex.Value;
               
               ss.ExpectToken(lex, Lex.TOK_NAME);
               string name = lex.Value;
               ss.Storage = new StorageParameterReference(name, target, targetLiteralName);
            } else if (token == '[') {
               ss.ExpectToken(lex, Lex.TOK_INT_LITERAL);
               // Invariant culture keeps the row and column parse independent of the machine's
               // locale.
               int row = Int32.Parse(lex.Value, CultureInfo.InvariantCulture);
               ss.ExpectToken(lex, ',');
               ss.ExpectToken(lex, Lex.TOK_INT_LITERAL);
               int col = Int32.Parse(lex.Value, CultureInfo.InvariantCulture);
               ss.ExpectToken(lex, ']');
               ss.ExpectToken(lex, Lex.TOK_NAME);
               string name = lex.Value;
               ss.Storage = new StorageResultSetReference(name, target, row, col);
			   } else {
				   throw new ScriptParseException("Unexpect token after target name in back reference near: " + lex.GetSnippet(30));
			   }
		   } else if (StorageBase.IsValidTypeToken(token1)) {
				int token = lex.GetNextToken();
				if (token == Lex.TOK_NAME) {
					string name = lex.Value;
					int token2 = lex.GetNextToken();
					if (token2 != Lex.TOK_QUOTED_LITERAL) {
						throw new ScriptParseException("Unable to parse value for named storage location near: " + lex.GetSnippet(30));
					}
					// The value text still includes its surrounding quotes, as the lexer returns
					// it.
					string value = lex.Value;
					ss.Storage = new StorageNamedLiteral(token1, name, value);
				} else if(token == Lex.TOK_QUOTED_LITERAL) {
					string value = lex.Value;
					ss.Storage = new StorageLiteral(token1, value);
				} else {
					throw new ScriptParseException("Unable to parse storage variable near: " + lex.GetSnippet(30));
				}
			} else {
				throw new ScriptParseException("Unable to parse storage variable near: " + lex.GetSnippet(30));
			}
			
			return ss;
		}
	
		public override string ToScript(bool debugOutput) {
			return (mStorage == null ? "" : mStorage.ToScript(debugOutput) );
		}
	}
}
