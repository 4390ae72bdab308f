/*
 * Turns a script string into a stream of integer tokens for the parsers in this namespace, keeping
 * a cursor into the script and the text of the latest token in Value. Callers give the script
 * through a constructor or SetNewScript, then call GetNextToken repeatedly and read Value after
 * each call; GetSnippet shows the text around the cursor for error messages. Keywords map to
 * negative TOK_ codes, other single characters come back as their own character code, and 0 marks
 * the end. The customer uplink version decides which character ends request and response bodies,
 * and TokenToLexeme maps a code back to its keyword text.
 */
namespace Weltador.Cloud.Scripting {
   using System;
   using System.Linq;
   using System.Reflection;
   
   internal class Lex : ILex {
		
		/// <summary>
		/// Each LEX_ keyword is paired with a TOK_ code of the same suffix, and TokenToLexeme
		/// relies on that naming. TOK_ codes are negative, so they cannot clash with
		/// single-character tokens, which GetNextToken returns as their non-negative character
		/// code.
		/// </summary>
		public const string LEX_TRANSACTION     	= "ServerTransaction";
		public const int    TOK_TRANSACTION     	= -2;
		public const string LEX_SERVER_SELECT     	= "ServerSelect";
		public const int    TOK_SERVER_SELECT     	= -3;
		public const string LEX_SELECT          	= "Select";
		public const string LEX_SELECT2          	= "select";
		public const int    TOK_SELECT          	= -4;
		/// <summary>
		/// TOK_NAME, TOK_QUOTED_LITERAL, TOK_INT_LITERAL and TOK_REAL_LITERAL have no LEX_ partner,
		/// so TokenToLexeme gives an empty string for them; their text is in Value.
		/// </summary>
		public const int    TOK_NAME            	= -5;
		public const int    TOK_QUOTED_LITERAL  	= -6;
		public const string LEX_RESULTS         	= "Results";
		public const int    TOK_RESULTS         	= -7;
		public const int    TOK_INT_LITERAL     	= -8;
		public const int    TOK_REAL_LITERAL    	= -9;
		public const string LEX_PAGE_SIZE       	= "Pagesize";
		public const int    TOK_PAGE_SIZE       	= -10;
		public const string LEX_PAGE            	= "Page";
		public const int    TOK_PAGE            	= -11;
		public const string LEX_CALL				      	= "Call";
		public const int	  TOK_CALL					   = -12;
		public const string LEX_PLSQL_NUMBER    	= "NUMBER";
		public const int    TOK_PLSQL_NUMBER    	= -13;
		public const string LEX_PLSQL_VARCHAR2  	= "VARCHAR2";
		public const int    TOK_PLSQL_VARCHAR2  	= -14;
		public const string LEX_PLSQL_DATE      	= "DATE";
		public const int    TOK_PLSQL_DATE      	= -15;
		public const string LEX_SERVER_METHOD 			= "ServerMethod";
		public const int TOK_SERVER_METHOD			   = -16;
		/// <summary>
		/// Returned for '@' with Value left empty; there is no LEX_ partner.
		/// </summary>
		public const int TOK_BACK_REFERENCE			   = -17;
		public const string LEX_AUTH_TOKEN	 		   = "AuthToken";
		public const int TOK_AUTH_TOKEN	 			   = -18;
		public const string LEX_PLSQL_BLOB = "BLOB";
		public const int TOK_PLSQL_BLOB = -21;
		public const string LEX_AUTH_USER =	"AuthUser";
		public const int TOK_AUTH_USER =	-22;
		public const string LEX_AUTH_STATUS =	"AuthStatus";
		public const int TOK_AUTH_STATUS =-23;
		public const string LEX_SERVER_AUTH    = "ServerAuthentication";
		public const int TOK_SERVER_AUTH = -24;
		public const string LEX_STATUS_OK = "StatusOk";
		public const int TOK_STATUS_OK = -25;
		public const string LEX_STATUS_FAILED = "StatusFailed";
		public const int TOK_STATUS_FAILED = -26;
		public const string LEX_RUN_AS			= "RunAs";
		public const int TOK_RUN_AS = -27;
		public const string LEX_STATUS_PENDING = "StatusPending";
		public const int TOK_STATUS_PENDING = -28;
		public const string LEX_SERVER_ACT_PAR    = "ServerActivityParameterSet";
		public const int TOK_SERVER_ACT_PAR = -29;
		public const string LEX_FND_TEXT_ATTR	    = "FndTextAttribute";
		public const int TOK_FND_TEXT_ATTR = -30;
		public const string LEX_FND_DATE_ATTR	  = "FndDateAttribute";
		public const int TOK_FND_DATE_ATTR = -31;
		public const string LEX_FND_ENUM_ATTR	    = "FndEnumAttribute";
		public const int TOK_FND_ENUM_ATTR = -32;
		public const string LEX_SERVER_ACT		    = "ServerActivity";
		public const int TOK_SERVER_ACT = -33;

		public const string LEX_ACT_INTERFACE = "ActivityInterface";
		public const int TOK_ACT_INTERFACE = -34;
		public const string LEX_ACT_OPERATION = "ActivityOperation";
		public const int TOK_ACT_OPERATION = -35;
		public const string LEX_FND_TS_ATTR   = "FndTimestampAttribute";
		public const int TOK_FND_TS_ATTR = -36;
		
		public const string LEX_LINK_TO_PARENT = "LinkToParent";
		public const int TOK_LINK_TO_PARENT = -37;
		public const string LEX_SERVER_EXCEP = "ServerException";
		public const int TOK_SERVER_EXCEP = -38;
		public const string LEX_AUTH_MESSAGE	 	   = "AuthMessage";
		public const int TOK_AUTH_MESSAGE	 			   = -39;

		public const string LEX_CLIENT_LOCALE = "ClientLocale";
		public const int TOK_CLIENT_LOCALE = -40;
      public const string LEX_REQUEST_BODY = "RequestBody";
      public const int TOK_REQUEST_BODY = -41;
      public const string LEX_RESPONSE_BODY = "ResponseBody";
      public const int TOK_RESPONSE_BODY = -42;
      /// <summary>
      /// The only keyword made of punctuation; GetNextToken produces it from a bare ':' rather than
      /// through the keyword switch.
      /// </summary>
      public const string LEX_TYPE_SEPARATOR = ":";
      public const int TOK_TYPE_SEPARATOR = -43;
      public const string LEX_SERVER_BLOCK = "ServerBlock";
      public const int TOK_SERVER_BLOCK = -44;
      public const string LEX_BLOCK_SOURCE = "BlockSource";
      public const int TOK_BLOCK_SOURCE = -45;
      public const string LEX_BIND_VARIABLES = "BindVariables";
      public const int TOK_BIND_VARIABLES = -46;

      /// <summary>
      /// Ends request and response bodies only when UseDataRowTerminator is true; otherwise a tab
      /// ends them.
      /// </summary>
      public const string LEX_DATAROW_TERMINATOR = "\x00ff";
      public const int TOK_DATAROW_TERMINATOR = -47;

      // Names the parser reads the tokens under (not prefixed TOK_: TokenToLexeme finds lexemes through TOK_/LEX_).
      public const int TOKEN_EOF = 0;
      public const int TOKEN_TRANSACTION = TOK_TRANSACTION;
      public const int TOKEN_MSGID = TOK_NAME;
      /// <summary>
      /// These equal the character code GetNextToken returns for that character, so parsers can
      /// compare its result with them directly.
      /// </summary>
      public const int TOKEN_OBRACE = '{';
      public const int TOKEN_CBRACE = '}';
      public const int TOKEN_OBRACKET = '(';
      public const int TOKEN_CBRACKET = ')';
      public const int TOKEN_COMMA = ',';
      public const int TOKEN_SEMICOLON = ';';
      public const int TOKEN_COLONSEP = TOK_TYPE_SEPARATOR;
      public const int TOKEN_QDATA = TOK_QUOTED_LITERAL;
      public const int TOKEN_REMOTE_METHOD = TOK_CALL;
      public const int TOKEN_ACTIVITY_INTERFACE = TOK_ACT_INTERFACE;
      public const int TOKEN_ACTIVITY_OPERATION = TOK_ACT_OPERATION;
      public const int TOKEN_DATAROW = TOK_REQUEST_BODY;
      public const int TOKEN_RESPONSEBODY = TOK_RESPONSE_BODY;
      public const int TOKEN_DATAROW_TERMINATOR = TOK_DATAROW_TERMINATOR;
      public const int TOKEN_TYPE_Number = TOK_PLSQL_NUMBER;
      public const int TOKEN_TYPE_UnicodeString = TOK_PLSQL_VARCHAR2;
      public const int TOKEN_TYPE_Date = TOK_PLSQL_DATE;
      public const int TOKEN_TYPE_Blob = TOK_PLSQL_BLOB;
      public const int STG_NUMBERLITERAL = TOK_PLSQL_NUMBER;
      public const int STG_STRINGLITERAL = TOK_PLSQL_VARCHAR2;
      public const int STG_DATELITERAL = TOK_PLSQL_DATE;
      public const int STG_BINARYLITERAL = TOK_PLSQL_BLOB;
      public const int STG_SUBRESULT = TOK_RESULTS;
      public const int STRING = TOK_NAME;
      public const int OPEN_BRACE = '{';
      public const int CLOSE_BRACE = '}';
      public const int RUN_AS = TOK_RUN_AS;
      public const int CLIENT_LOCALE = TOK_CLIENT_LOCALE;
      public const int SERVER_BLOCK = TOK_SERVER_BLOCK;
      public const int SERVER_EXCEPTION = TOK_SERVER_EXCEP;
      public const int SERVER_ACTIVITY = TOK_SERVER_ACT;
      public const int SERVER_METHODCALL = TOK_SERVER_METHOD;
      public const int SERVER_SELECT = TOK_SERVER_SELECT;
      public const int SERVER_AUTHENTICATE = TOK_SERVER_AUTH;
      public const int SERVER_AUTH_USER = TOK_AUTH_USER;
      public const int SERVER_AUTH_TOKEN = TOK_AUTH_TOKEN;
      public const int SERVER_AUTH_MESSAGE = TOK_AUTH_MESSAGE;
      public const int SERVER_AUTH_STATUS = TOK_AUTH_STATUS;
      public const int SERVER_AUTH_PENDING = TOK_STATUS_PENDING;
      public const int SERVER_AUTH_OK = TOK_STATUS_OK;
      public const int SERVER_AUTH_FAILED = TOK_STATUS_FAILED;

		// class attributes
		protected string mScript;
      /// <summary>
      /// Index of the next unread character; GetNextToken advances it and only SetNewScript resets
      /// it.
      /// </summary>
      protected int mPos;
      /// <summary>
      /// Text of the last token: the keyword or name, the digits of a number, quoted text with its
      /// quotes, ":" for the separator, or the captured text after Select, Call, AuthToken,
      /// RequestBody and ResponseBody. It is empty for other single-character tokens, '@' and end
      /// of script.
      /// </summary>
      protected string mValue;

      public string CustomerUplinkVersion {
         get {
            return string.Format("{0}.{1}.{2}.{3}", mCustomerUplinkVersionMajor, mCustomerUplinkVersionMinor, mCustomerUplinkVersionBuild, 0);
         }

         set {
            // A null value changes nothing; parts after the third are ignored, and trailing parts
            // that are missing keep their earlier values.
            if (value != null)
            {
               string[] customerUplinkFullVersion = value.Split('.');
               if (customerUplinkFullVersion != null && customerUplinkFullVersion.Length >= 1)
               {
                  // TryParse writes 0 on failure, so a non-numeric part such as "x" becomes 0
                  // instead of keeping the old value.
                  int.TryParse(customerUplinkFullVersion[0], out mCustomerUplinkVersionMajor);
               }
               if (customerUplinkFullVersion != null && customerUplinkFullVersion.Length >= 2)
               {
                  int.TryParse(customerUplinkFullVersion[1], out mCustomerUplinkVersionMinor);
               }
               if (customerUplinkFullVersion != null && customerUplinkFullVersion.Length >= 3)
               {
                  int.TryParse(customerUplinkFullVersion[2], out mCustomerUplinkVersionBuild);
               }
            }
         }
      }

      public bool UseDataRowTerminator {
         get {
            // True from 4.7.4583 upward: "4.7.4583", "4.8" and "5" give true, while "4.7.4582" and
            // "4.6.9999" give false.
            return (mCustomerUplinkVersionMajor > 4 || (mCustomerUplinkVersionMajor == 4 && (mCustomerUplinkVersionMinor > 7 || (mCustomerUplinkVersionMinor == 7 && mCustomerUplinkVersionBuild >= 4583))));
         }
      }

      /// <summary>
      /// Read it after each GetNextToken call, because the next call resets it.
      /// </summary>
      public string Value {
         get {
            return mValue;
         }
      }

      /// <summary>
      /// With major 1, UseDataRowTerminator stays false until a version of 4.7.4583 or later is
      /// set.
      /// </summary>
      protected int mCustomerUplinkVersionMajor = 1; // Default is first major release.
      protected int mCustomerUplinkVersionMinor;
      protected int mCustomerUplinkVersionBuild;

      /// <summary>
      /// Leaves the script null, so SetNewScript must be called before GetNextToken.
      /// </summary>
      public Lex() {
      }

      public Lex(string script) {
         mScript = script;
      }
      
      // CustomerUplinkVersion argument shall be in the form "x.n" or "x.n.u"
      public Lex(string script, string customerUplinkVersion) {
         mScript = script;
         // The setter parses the version, which then decides the terminator GetNextToken uses for
         // bodies.
         CustomerUplinkVersion = customerUplinkVersion;
      }

		public void SetNewScript(string script) {
        mScript = script;
        // Resetting the cursor lets one instance scan several scripts in turn.
        mPos = 0;
      }
		
		/// <summary>
		/// Skips whitespace, then classifies by the first character: a letter starts a keyword or
		/// name, ':' the type separator, '"' a quoted literal, '@' a back reference and a digit a
		/// number. Any other character is returned as its character code. Every branch returns, so
		/// one call yields exactly one token, and 0 comes back at the end of the script.
		/// </summary>
		public int GetNextToken() {
			mValue = "";
         int dataRowTerminatorPos;
         // This is chosen once per call from the uplink version. Older clients end bodies with a
         // tab, and newer ones with the LEX_DATAROW_TERMINATOR character.
         char dataRowTerminator = UseDataRowTerminator ? Lex.LEX_DATAROW_TERMINATOR[0] : '\x09';

			try {
				while (mPos < mScript.Length) {
					while (mPos < mScript.Length && Char.IsWhiteSpace(mScript[mPos])) mPos++;
					if (mPos < mScript.Length) {
						if (Char.IsLetter(mScript[mPos])) {
							mValue = "" + mScript[mPos];
							mPos++;
							// A name runs on over letters, digits and underscores, so "Call_1" is
							// one name and not the Call keyword.
							while (mPos < mScript.Length && (Char.IsLetterOrDigit(mScript[mPos]) || (mScript[mPos] == '_'))) {
								mValue += mScript[mPos];
								mPos++;
							}
							// Keyword matching is case-sensitive; Select is the only keyword that
							// also has a lowercase spelling.
							switch (mValue) {
                        case LEX_TRANSACTION: return TOK_TRANSACTION;
                        case LEX_SERVER_SELECT: return TOK_SERVER_SELECT;
								case (LEX_SERVER_METHOD): return (TOK_SERVER_METHOD);
                        case (LEX_SERVER_BLOCK): return (TOK_SERVER_BLOCK);
                        case (LEX_BLOCK_SOURCE): return (TOK_BLOCK_SOURCE);
                        case (LEX_BIND_VARIABLES): return (TOK_BIND_VARIABLES);
								case LEX_SELECT:
								case LEX_SELECT2:
                           // Select keeps the keyword in Value and appends the rest of the line.
                           // For example, "Select a FROM t\n" gives Value "Select a FROM t", and
                           // the cursor is left on the newline.
                           dataRowTerminatorPos = mScript.IndexOf('\n', mPos);
									// IndexOf gives -1 when no newline follows, which is below
									// mPos and so raises the parse error.
									if (dataRowTerminatorPos < mPos) {
										throw new ScriptParseException("New Line character not found when parsing SELECT2 value");
									}
                           mValue += mScript.Substring(mPos, dataRowTerminatorPos - mPos);
                           mPos = dataRowTerminatorPos;
                           return TOK_SELECT;
								case LEX_CALL:
									// Unlike Select, Value holds only the text after the keyword
									// and one following character. For example, "Call pkg.proc\n"
									// gives "pkg.proc".
									mPos++; // skip first space after the Call token.
                           dataRowTerminatorPos = mScript.IndexOf('\n', mPos);
                           if (dataRowTerminatorPos < mPos) {
										throw new ScriptParseException("New Line character not found when parsing CALL value");
									}
                           mValue = mScript.Substring(mPos, dataRowTerminatorPos - mPos);
                           mPos = dataRowTerminatorPos;
                           return TOK_CALL;
								case LEX_SERVER_AUTH: return TOK_SERVER_AUTH;
								case (LEX_SERVER_ACT): return (TOK_SERVER_ACT);
								case (LEX_SERVER_ACT_PAR): return (TOK_SERVER_ACT_PAR);
								case (LEX_RUN_AS):return (TOK_RUN_AS);
        						case LEX_RESULTS: return TOK_RESULTS;
								case LEX_PAGE_SIZE: return TOK_PAGE_SIZE;
								case LEX_PAGE: return TOK_PAGE;								
								case LEX_PLSQL_NUMBER: return TOK_PLSQL_NUMBER;
								case LEX_PLSQL_VARCHAR2: return TOK_PLSQL_VARCHAR2;
								case LEX_PLSQL_DATE: return TOK_PLSQL_DATE;
								case LEX_PLSQL_BLOB: return TOK_PLSQL_BLOB;
								case (LEX_ACT_INTERFACE): return (TOK_ACT_INTERFACE);
								case (LEX_ACT_OPERATION): return (TOK_ACT_OPERATION);
								case (LEX_FND_TEXT_ATTR): return (TOK_FND_TEXT_ATTR);
								case (LEX_FND_DATE_ATTR): return (TOK_FND_DATE_ATTR);
								case (LEX_FND_ENUM_ATTR): return (TOK_FND_ENUM_ATTR);
								case (LEX_FND_TS_ATTR): return (TOK_FND_TS_ATTR);
								case LEX_AUTH_USER: return TOK_AUTH_USER;
								case LEX_AUTH_STATUS: return TOK_AUTH_STATUS;
								case LEX_STATUS_OK: return TOK_STATUS_OK;
								case LEX_STATUS_FAILED: return TOK_STATUS_FAILED;
								case (LEX_LINK_TO_PARENT): return TOK_LINK_TO_PARENT;
								// AuthToken also skips one character and takes the rest of the
								// line as Value, leaving the cursor on the newline.
								case LEX_AUTH_TOKEN: // to end of line
									mValue = "";
									mPos++;
									int new_pos = mScript.IndexOf("\n", mPos, mScript.Length - mPos);
									if (new_pos < mPos) {
										throw new ScriptParseException("New Line character not found when parsing AUTH_TOKEN value");
									}
									mValue = mScript.Substring(mPos, new_pos - mPos);
									mPos = new_pos;
									return TOK_AUTH_TOKEN;
                        case (LEX_SERVER_EXCEP): return (TOK_SERVER_EXCEP);
                        case (LEX_REQUEST_BODY):
                           // Four characters after the keyword are skipped before the body starts.
                           // The body runs up to the terminator chosen above, and that terminator
                           // is left for the next call to read.
                           mPos = mPos + 4;
                           dataRowTerminatorPos = mScript.IndexOf(dataRowTerminator, mPos);
                           if (dataRowTerminatorPos < mPos) {
                              throw new ScriptParseException("Data row terminator not found when parsing Request Body");
                           }
                           mValue = mScript.Substring(mPos, dataRowTerminatorPos - mPos);
                           mPos = dataRowTerminatorPos;
                           return TOK_REQUEST_BODY;
                        case (LEX_RESPONSE_BODY):
                           mPos = mPos + 4;
                           dataRowTerminatorPos = mScript.IndexOf(dataRowTerminator, mPos);
                           if (dataRowTerminatorPos < mPos) {
                              throw new ScriptParseException("Data row terminator not found when parsing Response Body");
                           }
                           mValue = mScript.Substring(mPos, dataRowTerminatorPos - mPos);
                           mPos = dataRowTerminatorPos;
                           return TOK_RESPONSE_BODY;
                        case (LEX_AUTH_MESSAGE): return TOK_AUTH_MESSAGE;
                        case (LEX_CLIENT_LOCALE): return TOK_CLIENT_LOCALE;
                        // Matches when the name read is exactly the one-character terminator
                        // constant, so a terminator left after a body can come back as its own
                        // token.
                        case (LEX_DATAROW_TERMINATOR): return TOK_DATAROW_TERMINATOR;
								// Any other word is a plain name, and its text is in Value.
								default: return TOK_NAME;
							}
						} else if (mScript[mPos] == ':') {
                     mValue = LEX_TYPE_SEPARATOR;
                     mPos++;
							return TOK_TYPE_SEPARATOR;
						} else if (mScript[mPos] == '\"') {
							mValue = "\"";
							mPos++;
							int newPos = mScript.IndexOf("\"", mPos, mScript.Length - mPos);
                        // Value keeps both quotes. For the script "ab", mPos is 1 and newPos is 3,
                        // so the substring of length 3 is ab plus the closing quote, giving Value
                        // "ab" in quotes, and the cursor moves to 4, past the closing quote.
                        mValue += mScript.Substring(mPos, newPos - (mPos - 1));
							mPos = newPos + 1;
							return TOK_QUOTED_LITERAL;
						} else if (mScript[mPos]=='@') {
							// Only the '@' is consumed; ServerStorage.FromScript reads the target
							// name that follows.
							mPos++;
							return TOK_BACK_REFERENCE;
						} else if (Char.IsNumber(mScript[mPos])) {
							mValue = "" + mScript[mPos];
							mPos++;
							while (mPos < mScript.Length && Char.IsNumber(mScript[mPos])) {
								mValue += mScript[mPos];
								mPos++;
							}
							if (mPos < mScript.Length && mScript[mPos]=='.') {
								mValue += mScript[mPos];
								mPos++;
								if (mPos < mScript.Length && Char.IsNumber(mScript[mPos])) {
									while (mPos < mScript.Length && Char.IsNumber(mScript[mPos])) {
										mValue += mScript[mPos];
										mPos++;
									}
								}
								return TOK_REAL_LITERAL;
							} else {
								return TOK_INT_LITERAL;
							}
						} else {
							// Returning the character itself lets callers compare the result with
							// literals such as '{', ';', '[' or '.'.
							char c = mScript[mPos];
							mPos++;
							return c;
						}
					}
				}
			} catch (IndexOutOfRangeException) {
				// returning token of value '0' (zero)
			}
			// 0 is TOKEN_EOF. An IndexOutOfRangeException during the scan is caught above and also
			// ends here.
			return 0;
		}

		/// <summary>
		/// Returns up to snippetSize characters on each side of the cursor, clamped to the script.
		/// For example, with the cursor at 10 and size 30, it returns characters 0 to 40, or to the
		/// end of a shorter script.
		/// </summary>
		public string GetSnippet(int snippetSize) {
			int start = mPos - snippetSize;
			int end = mPos + snippetSize;
			if (start < 0) start = 0;
			if (end > mScript.Length) end = mScript.Length;
			return mScript.Substring(start, end - start);
		}
	
		/// <summary>
		/// Finds the TOK_ constant whose value equals token, swaps its prefix for LEX_, and returns
		/// that constant's string; for example, TOK_CALL (-12) gives "Call". It returns an empty
		/// string for character tokens, for 0, and for TOK_ codes with no LEX_ partner such as
		/// TOK_NAME.
		/// </summary>
		public static string TokenToLexeme(int token) {
         string lexeme = "";

         // Find the 'TOK_...' constant in the class:
         FieldInfo[] fields = typeof(Lex).GetFields().Where<FieldInfo>(f => f.Name.StartsWith("TOK_")).ToArray();

         string lexName = "";
			foreach (var itm in fields) {
				// GetRawConstantValue reads the compile-time value, which works because every TOK_
				// field is const.
				int tok = (int)itm.GetRawConstantValue();
				if (tok == token) {
					lexName = itm.Name;
               lexName = lexName.Replace("TOK_", "LEX_");
               break;
				}
			}

         // Find the corresponding 'LEX_...' constant, get the value from it:
         if (!string.IsNullOrEmpty(lexName)) {
            // The lookup is by exact name, so TOK_SELECT maps to LEX_SELECT ("Select") and never
            // to LEX_SELECT2.
            foreach (var itm in typeof(Lex).GetFields().Where<FieldInfo>(f => f.Name.Equals(lexName))) {
               lexeme = (string)itm.GetRawConstantValue();
               break;
            }
         }

         return lexeme;
		}
		

   }
}
