/*
 * Turns a character stream of script text into tokens, one per GetNextToken call, reading the
 * stream in 16 KB chunks so input of any length is scanned without being loaded whole. Keywords
 * and literal kinds come back as negative codes, other symbols as their own character code, and 0
 * when input runs out. Each call resets mValue and mToken, so Value describes only the latest
 * token and is usable only after a first call. All helpers share the current chunk and the
 * position in it, and the client version string chooses which character ends request and response
 * bodies.
 */
using System.IO;
using System.Text;

namespace Weltador.Cloud.Scripting
{
    class StreamLexer : ILex
    {
        /// <summary>
        /// Token codes are negative so they never collide with the character codes returned for
        /// symbols, or with 0, the end marker. Keyword matching is case-sensitive; only Select has
        /// a second, lower-case spelling, and both map to TOK_SELECT.
        /// </summary>
        public const string LEX_TRANSACTION           = "ServerTransaction"; public const int TOK_TRANSACTION             = -2;
        public const string LEX_SERVER_SELECT         = "ServerSelect";      public const int TOK_SERVER_SELECT           = -3;
        public const string LEX_SELECT                = "Select";
        public const string LEX_SELECT2               = "select";            public const int TOK_SELECT                  = -4;
        /// <summary>
        /// Kinds with no lexeme are recognised by shape instead of by a fixed word: names, quoted,
        /// integer and real literals, and the back-reference marker.
        /// </summary>
        public const int TOK_NAME                     =                      -5;
        public const int TOK_QUOTED_LITERAL           =                      -6;
        public const string LEX_RESULTS               = "Results";           public const int TOK_RESULTS                 = -7;
        public const int TOK_INT_LITERAL              =                      -8;
        public const int TOK_REAL_LITERAL             =                      -9;
        public const string LEX_PAGE_SIZE             = "Pagesize";          public const int TOK_PAGE_SIZE               = -10;
        public const string LEX_PAGE                  = "Page";              public const int TOK_PAGE                    = -11;
        public const string LEX_CALL                  = "Call";              public const int TOK_CALL                    = -12;
        public const string LEX_PLSQL_NUMBER          = "NUMBER";            public const int TOK_PLSQL_NUMBER            = -13;
        public const string LEX_PLSQL_VARCHAR2        = "VARCHAR2";          public const int TOK_PLSQL_VARCHAR2          = -14;
        public const string LEX_PLSQL_DATE            = "DATE";              public const int TOK_PLSQL_DATE              = -15;
        public const string LEX_SERVER_METHOD         = "ServerMethod";      public const int TOK_SERVER_METHOD           = -16;
        public const int TOK_BACK_REFERENCE           =                      -17;
        public const string LEX_AUTH_TOKEN            = "AuthToken";         public const int TOK_AUTH_TOKEN              = -18;
        public const string LEX_PLSQL_BLOB            = "BLOB";              public const int TOK_PLSQL_BLOB              = -21;
        public const string LEX_AUTH_USER             = "AuthUser";          public const int TOK_AUTH_USER               = -22;
        public const string LEX_AUTH_STATUS           = "AuthStatus";        public const int TOK_AUTH_STATUS             = -23;
        public const string LEX_SERVER_AUTH           = "ServerAuthentication"; public const int TOK_SERVER_AUTH          = -24;
        public const string LEX_STATUS_OK             = "StatusOk";          public const int TOK_STATUS_OK               = -25;
        public const string LEX_STATUS_FAILED         = "StatusFailed";      public const int TOK_STATUS_FAILED           = -26;
        public const string LEX_RUN_AS                = "RunAs";             public const int TOK_RUN_AS                  = -27;
        public const string LEX_STATUS_PENDING        = "StatusPending";     public const int TOK_STATUS_PENDING          = -28;
        public const string LEX_SERVER_ACT_PAR        = "ServerActivityParameterSet"; public const int TOK_SERVER_ACT_PAR = -29;
        public const string LEX_FND_TEXT_ATTR         = "FndTextAttribute";  public const int TOK_FND_TEXT_ATTR           = -30;
        public const string LEX_FND_DATE_ATTR         = "FndDateAttribute";  public const int TOK_FND_DATE_ATTR           = -31;
        public const string LEX_FND_ENUM_ATTR         = "FndEnumAttribute";  public const int TOK_FND_ENUM_ATTR           = -32;
        public const string LEX_SERVER_ACT            = "ServerActivity";    public const int TOK_SERVER_ACT              = -33;
        public const string LEX_ACT_INTERFACE         = "ActivityInterface"; public const int TOK_ACT_INTERFACE           = -34;
        public const string LEX_ACT_OPERATION         = "ActivityOperation"; public const int TOK_ACT_OPERATION           = -35;
        public const string LEX_FND_TS_ATTR           = "FndTimestampAttribute"; public const int TOK_FND_TS_ATTR         = -36;
        public const string LEX_LINK_TO_PARENT        = "LinkToParent";      public const int TOK_LINK_TO_PARENT          = -37;
        public const string LEX_SERVER_EXCEP          = "ServerException";   public const int TOK_SERVER_EXCEP            = -38;
        public const string LEX_AUTH_MESSAGE          = "AuthMessage";       public const int TOK_AUTH_MESSAGE            = -39;
        public const string LEX_CLIENT_LOCALE         = "ClientLocale";      public const int TOK_CLIENT_LOCALE           = -40;
        public const string LEX_REQUEST_BODY          = "RequestBody";       public const int TOK_REQUEST_BODY            = -41;
        public const string LEX_RESPONSE_BODY         = "ResponseBody";      public const int TOK_RESPONSE_BODY           = -42;
        public const string LEX_TYPE_SEPARATOR        = ":";                 public const int TOK_TYPE_SEPARATOR          = -43;
        public const string LEX_SERVER_BLOCK          = "ServerBlock";       public const int TOK_SERVER_BLOCK            = -44;
        public const string LEX_BLOCK_SOURCE          = "BlockSource";       public const int TOK_BLOCK_SOURCE            = -45;
        public const string LEX_BIND_VARIABLES        = "BindVariables";     public const int TOK_BIND_VARIABLES          = -46;
        /// <summary>
        /// This character counts as a letter for char.IsLetter, so it is lexed as a one-character
        /// identifier and matched in the keyword switch, provided no letter, digit or underscore
        /// follows it directly.
        /// </summary>
        public const string LEX_DATAROW_TERMINATOR    = "ÿ";                 public const int TOK_DATAROW_TERMINATOR      = -47;

        /// <summary>
        /// mScriptChunk holds only the current window of the stream and mPos indexes into it;
        /// earlier chunks are discarded once a new one is read.
        /// </summary>
        protected StreamReader   mReader;
        protected string         mScriptChunk;
        protected int            mPos;
        /// <summary>
        /// mValue carries the text of literals and line-valued keywords, mToken the letters of an
        /// identifier.
        /// </summary>
        protected StringBuilder  mValue;
        protected StringBuilder  mToken;
        /// <summary>
        /// Major defaults to 1 and minor and build to 0, so with no version string the lexer counts
        /// as older than 4.7.4583 and uses tab as the data row terminator.
        /// </summary>
        protected int            mCustomerUplinkVersionMajor = 1;
        protected int            mCustomerUplinkVersionMinor;
        protected int            mCustomerUplinkVersionBuild;

        public StreamLexer( Stream stream, string customerUplinkVersion )
        {
            mReader = new StreamReader( stream );
            // Parsed in the constructor because it fixes the data row terminator used by the body
            // keywords.
            CustomerUplinkVersion = customerUplinkVersion;
        }


        public string CustomerUplinkVersion
        {
            set
            {
                if( value != null )
                {
                    // Each dot-separated part is parsed on its own: a missing part keeps its
                    // earlier value, and a non-numeric part sets its field to 0 because TryParse
                    // writes 0 on failure. "4.7.4583" gives 4, 7 and 4583, and parts beyond the
                    // third are ignored.
                    string[] cuVersion = value.Split('.');
                    if( cuVersion != null && cuVersion.Length >= 1 )
                        int.TryParse( cuVersion[0], out mCustomerUplinkVersionMajor );
                    if( cuVersion != null && cuVersion.Length >= 2 )
                        int.TryParse( cuVersion[1], out mCustomerUplinkVersionMinor );
                    if( cuVersion != null && cuVersion.Length >= 3 )
                        int.TryParse( cuVersion[2], out mCustomerUplinkVersionBuild );
                }
            }

            get
            {
                // Static data build number of 0 provided by FNDBAS
                return string.Format( "{0}.{1}.{2}.{3}", mCustomerUplinkVersionMajor, mCustomerUplinkVersionMinor, mCustomerUplinkVersionBuild, 0 );
            }
        }

        /// <summary>
        /// True for 4.7.4583 and later: 4.7.4582 gives false, 4.7.4583 and 4.8.0 give true, and any
        /// major above 4 gives true whatever the minor and build.
        /// </summary>
        public bool UseDataRowTerminator => mCustomerUplinkVersionMajor > 4 ||
            (mCustomerUplinkVersionMajor == 4 && (mCustomerUplinkVersionMinor > 7 ||
            (mCustomerUplinkVersionMinor == 7 && mCustomerUplinkVersionBuild >= 4583)));

        public string Value
        {
            get
            {
                // Identifiers and plain keywords leave mValue empty, so their letters come from
                // mToken; literals and line-valued keywords return mValue, which for Select
                // includes the keyword itself. Symbols and back references leave both builders
                // empty and give "".
                return mValue.Length > 0 ? mValue.ToString() : mToken.ToString();
            }
        }

        private bool GetNextChunk()
        {
            // Replaces the window with up to 16384 further characters and resets mPos to 0; at end
            // of stream the window becomes empty and false is returned, which is how CanRead
            // detects the end.
            char[] chunk = new char[16384]; // 16 KB;
            int len = mReader.Read(chunk, 0, chunk.Length);
            mPos = 0;
            mScriptChunk = len < 1 ? "" : new string(chunk, 0, len);
            return len > 0;
        }

        private bool MoveForward()
        {
            // Refills the window when the step lands exactly on its end, so mPos is a valid index
            // whenever true is returned; false means the stream is exhausted.
            mPos++;

            if (mPos == mScriptChunk.Length)
            {
                if (!GetNextChunk())
                {
                    return false;
                }
            }
            return true;
        }

        private bool MoveForward(int steps)
        {
            // Overshoot past the window end carries into the next chunk recursively: with a
            // 10-character window, mPos 8 and 4 steps, mPos becomes 12, the overshoot is 2 and the
            // new chunk is entered at index 2.
            mPos += steps;
            if (mPos >= mScriptChunk.Length)
            {
                steps = mPos - mScriptChunk.Length;
                if (!GetNextChunk())
                {
                    return false;
                }
                return MoveForward(steps);
            }
            return true;
        }

        private bool CanRead()
        {
            // Loads the first chunk lazily and refills once mPos has run off the window, so every
            // scanning loop calls this before indexing mScriptChunk.
            if (mScriptChunk == null || mPos >= mScriptChunk.Length)
            {
                GetNextChunk();
            }

            return mPos < mScriptChunk.Length;
        }

        /// <summary>
        /// Appends text from mPos up to, but not including, the delimiter across as many chunks as
        /// needed, and leaves mPos on the delimiter so the caller decides whether to consume it.
        /// Reaching end of stream first throws ScriptParseException, so false is never returned.
        /// </summary>
        public bool FindAndAppend(char delimiter)
        {
            int index = mScriptChunk.IndexOf(delimiter, mPos);

            // IndexOf gives -1 when the delimiter is absent from the rest of this chunk, the only
            // way index can fall below mPos.
            if (index < mPos)
            {
                mValue.Append(mScriptChunk, mPos, mScriptChunk.Length - mPos);
                if (GetNextChunk())
                {
                    return FindAndAppend(delimiter);
                }
                else
                {
                    throw new ScriptParseException("End delimiter not found");
                }
            }
            else
            {
                mValue.Append(mScriptChunk.Substring(mPos, index - mPos));
                mPos = index;
                return true;
            }
        }

        public int GetNextToken()
        {
            // New builders on every call keep text from the previous token out of Value.
            mValue = new StringBuilder();
            mToken = new StringBuilder();

            // If the file is pre-4.7.4583, use the tab character [0x09] as data row terminator. Otherwise use ÿ character. 
            char dataRowTerminator = UseDataRowTerminator ? LEX_DATAROW_TERMINATOR[0] : '\t';

            try
            {
                // Every branch inside returns, so this loop ends either with a token or, when only
                // whitespace was left before end of input, by falling through to return 0.
                while (CanRead())
                {
                    while (mPos < mScriptChunk.Length && char.IsWhiteSpace(mScriptChunk[mPos]) && MoveForward());

                    if (CanRead())
                    {
                        // An identifier starts with a letter and continues with letters, digits or
                        // underscores; the finished text goes through the keyword switch, and
                        // anything unmatched is returned as TOK_NAME.
                        if (char.IsLetter(mScriptChunk[mPos]))
                        {
                            // Get a whole letter-led string

                            mToken.Append(mScriptChunk[mPos]);

                            MoveForward();
                            while (CanRead() && (char.IsLetterOrDigit(mScriptChunk[mPos]) || mScriptChunk[mPos] == '_'))
                            {
                                mToken.Append(mScriptChunk[mPos]);
                                MoveForward();
                            }

                            // An easy place to add keywords for future enhancements...
                            switch (mToken.ToString())
                            {
                                case LEX_TRANSACTION:
                                    return TOK_TRANSACTION;
                                case LEX_SERVER_SELECT:
                                    return TOK_SERVER_SELECT;
                                case LEX_SERVER_METHOD:
                                    return TOK_SERVER_METHOD;
                                case LEX_SERVER_BLOCK:
                                    return TOK_SERVER_BLOCK;
                                case LEX_BLOCK_SOURCE:
                                    return TOK_BLOCK_SOURCE;
                                case LEX_BIND_VARIABLES:
                                    return TOK_BIND_VARIABLES;
                                case LEX_SELECT:
                                case LEX_SELECT2:
                                    // Select keeps its keyword as the start of the value and takes
                                    // the rest of the line as query text, so "select a from b"
                                    // followed by a newline yields Value "select a from b". The
                                    // newline stays unread and is skipped as whitespace on the
                                    // next call.
                                    mValue.Append(mToken);

                                    if (!FindAndAppend('\n'))
                                    {
                                        throw new ScriptParseException("New Line character not found when parsing SELECT2 value");
                                    }

                                    // String value
                                    return TOK_SELECT;
                                case LEX_CALL:
                                    // Skips one character after the keyword, then takes the rest
                                    // of the line, so Value holds the call text without the
                                    // keyword.
                                    MoveForward();
                                    if (!FindAndAppend('\n'))
                                    {
                                        throw new ScriptParseException("New Line character not found when parsing SELECT2 value");
                                    }
                                    return TOK_CALL;
                                case LEX_SERVER_AUTH:
                                    return TOK_SERVER_AUTH;
                                case LEX_SERVER_ACT:
                                    return TOK_SERVER_ACT;
                                case LEX_SERVER_ACT_PAR:
                                    return TOK_SERVER_ACT_PAR;
                                case LEX_RUN_AS:
                                    return TOK_RUN_AS;
                                case LEX_RESULTS:
                                    return TOK_RESULTS;
                                case LEX_PAGE_SIZE:
                                    return TOK_PAGE_SIZE;
                                case LEX_PAGE:
                                    return TOK_PAGE;
                                case LEX_PLSQL_NUMBER:
                                    return TOK_PLSQL_NUMBER;
                                case LEX_PLSQL_VARCHAR2:
                                    return TOK_PLSQL_VARCHAR2;
                                case LEX_PLSQL_DATE:
                                    return TOK_PLSQL_DATE;
                                case LEX_PLSQL_BLOB:
                                    return TOK_PLSQL_BLOB;
                                case LEX_ACT_INTERFACE:
                                    return TOK_ACT_INTERFACE;
                                case LEX_ACT_OPERATION:
                                    return TOK_ACT_OPERATION;
                                case LEX_FND_TEXT_ATTR:
                                    return TOK_FND_TEXT_ATTR;
                                case LEX_FND_DATE_ATTR:
                                    return TOK_FND_DATE_ATTR;
                                case LEX_FND_ENUM_ATTR:
                                    return TOK_FND_ENUM_ATTR;
                                case LEX_FND_TS_ATTR:
                                    return TOK_FND_TS_ATTR;
                                case LEX_AUTH_USER:
                                    return TOK_AUTH_USER;
                                case LEX_AUTH_STATUS:
                                    return TOK_AUTH_STATUS;
                                case LEX_STATUS_OK:
                                    return TOK_STATUS_OK;
                                case LEX_STATUS_FAILED:
                                    return TOK_STATUS_FAILED;
                                case LEX_LINK_TO_PARENT:
                                    return TOK_LINK_TO_PARENT;
                                case LEX_AUTH_TOKEN:
                                    // Same one-character skip and rest-of-line capture as Call.
                                    MoveForward();
                                    if (!FindAndAppend('\n'))
                                    {
                                        throw new ScriptParseException("New Line character not found when parsing AUTH_TOKEN value");
                                    }
                                    return TOK_AUTH_TOKEN;
                                case LEX_SERVER_EXCEP:
                                    return TOK_SERVER_EXCEP;
                                case LEX_REQUEST_BODY:
                                    // Four characters after the keyword are skipped, then the body
                                    // runs up to the data row terminator chosen above; because it
                                    // ends at that character and not at a newline, a body may span
                                    // lines. The terminator stays at mPos for the next call.
                                    MoveForward(4);
                                    if (!FindAndAppend(dataRowTerminator))
                                    {
                                        throw new ScriptParseException("Data row terminator not found when parsing Request Body");
                                    }
                                    return TOK_REQUEST_BODY;
                                case LEX_RESPONSE_BODY:
                                    // Mirrors the request body: four characters skipped, text up
                                    // to the data row terminator.
                                    MoveForward(4);
                                    if (!FindAndAppend(dataRowTerminator))
                                    {
                                        throw new ScriptParseException("Data row terminator not found when parsing Response Body");
                                    }
                                    return TOK_RESPONSE_BODY;
                                case LEX_AUTH_MESSAGE:
                                    return TOK_AUTH_MESSAGE;
                                case LEX_CLIENT_LOCALE:
                                    return TOK_CLIENT_LOCALE;
                                // Reached when the 4.7.4583+ terminator comes up, typically on the
                                // call after a body, since the body scan stops on it; the older
                                // tab terminator is whitespace and is skipped instead.
                                case LEX_DATAROW_TERMINATOR:
                                    return TOK_DATAROW_TERMINATOR;
                                default:
                                    // String value
                                    return TOK_NAME;
                            }
                        }
                        else if (mScriptChunk[mPos] == ':')
                        {
                            // Set explicitly because a symbol otherwise leaves both builders empty
                            // and Value would be "".
                            mValue.Append(LEX_TYPE_SEPARATOR);
                            MoveForward();
                            return TOK_TYPE_SEPARATOR;
                        }
                        else if (mScriptChunk[mPos] == '"')
                        {
                            // The quotes are kept in Value so ScriptUtils.LitFromQuotedLit and its
                            // typed variants can strip them. Content ends at the next quote, so
                            // "ab" yields Value "\"ab\"", and the second MoveForward consumes the
                            // closing quote.
                            mValue.Append("\"");
                            MoveForward();
                            FindAndAppend('"');
                            mValue.Append("\"");
                            MoveForward();
                            return TOK_QUOTED_LITERAL;
                        }
                        else if (mScriptChunk[mPos] == '@')
                        {
                            // Only the @ is consumed; whatever follows is lexed by the next call,
                            // and Value is "" for this token.
                            MoveForward();
                            return TOK_BACK_REFERENCE;
                        }
                        else if (char.IsNumber(mScriptChunk[mPos]))
                        {
                            // Digits are gathered with char.IsNumber, and a dot after them makes a
                            // real literal whether or not digits follow: "42" gives
                            // TOK_INT_LITERAL, "3.14" and "12." give TOK_REAL_LITERAL. A leading
                            // minus is not part of the number and comes back first as a symbol.
                            mValue.Append(mScriptChunk[mPos]);
                            MoveForward();
                            while (CanRead() && char.IsNumber(mScriptChunk[mPos]))
                            {
                                mValue.Append(mScriptChunk[mPos]);
                                MoveForward();
                            }
                            if (CanRead() && mScriptChunk[mPos] == '.')
                            {
                                mValue.Append(mScriptChunk[mPos]);
                                MoveForward();
                                if (CanRead() && char.IsNumber(mScriptChunk[mPos]))
                                {
                                    while (CanRead() && char.IsNumber(mScriptChunk[mPos]))
                                    {
                                        mValue.Append(mScriptChunk[mPos]);
                                        MoveForward();
                                    }
                                }
                                return TOK_REAL_LITERAL;
                            }
                            else
                            {
                                return TOK_INT_LITERAL;
                            }
                        }
                        else
                        {
                            // Return the symbol character itself
                            int r = mScriptChunk[mPos];
                            // The code is captured before moving on because MoveForward may
                            // replace the chunk; being a character code it is never negative, so
                            // it cannot match a keyword code.
                            MoveForward();
                            return r;
                        }
                    }
                }
            }
            catch (System.IndexOutOfRangeException)
            {
                // Ignore this exception
            }
            // Reached at end of input or after an index error inside the scan was swallowed;
            // callers treat 0 as the end of the token stream.
            return 0;
        }


        /// <summary>
        /// Returns up to snippetSize characters on each side of mPos, for showing where scanning
        /// stopped, and leaves the lexer on the same character. When the window ends too soon it
        /// reads the next chunk and adds the missing characters.
        /// </summary>
        public string GetSnippet(int snippetSize)
        {
            int start = mPos - snippetSize;
            int end = mPos + snippetSize;
            if (start < 0)
                start = 0;
            if (end > mScriptChunk.Length)
            {
                // With a 100-character window, mPos 95 and snippetSize 10, end is 105: chunk takes
                // characters 85 to 99, unread is the 5 from 95 onward, and the recursive call on
                // the new chunk adds its first 5, giving 20 in all.
                string chunk = mScriptChunk.Substring(start, mScriptChunk.Length - start);
                string unread = mScriptChunk.Substring(mPos);
                if (GetNextChunk())
                    chunk += GetSnippet(snippetSize - unread.Length);
                // GetNextChunk reset mPos to 0, so prefixing the unread text puts at index 0 the
                // character mPos pointed at before, and scanning resumes from the same place; at
                // end of stream the window becomes just that unread text.
                mScriptChunk = unread + mScriptChunk;
                return chunk;
            }
            return mScriptChunk.Substring(start, end - start);
        }
    }
}
