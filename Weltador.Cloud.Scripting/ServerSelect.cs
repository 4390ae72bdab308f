/*
 * Models a named server-side select with paging, bind variables, parent link names, a result set
 * and nested child selects, and converts it to and from script text. ToScript writes a
 * tab-indented block in a fixed order, and FromScript reads that layout back from an ILex token
 * stream, recursing for each child select. FromScript starts at the name token, so the caller must
 * already have consumed the ServerSelect keyword.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Weltador.Cloud.Scripting
{
   public class ServerSelect : ServerBase
   {
      private string mStatement;
      private int mPageSize;
      private int mPage;
      private ServerResultSet mResultSet;
      private List<ServerStorage> mBindVariables;
      private List<ServerSelect> mChildSelects;
      private List<string> mParentLinks;

      public string Statement
      {
         get { return mStatement; }
         // Removes whole lines that start with optional blanks, then "--", and end in "\n". It
         // then turns "select" plus any following spaces or tabs into "select " in lower case, and
         // swaps Environment.NewLine for spaces so the statement fits on one script line. With
         // "\n" newlines, "-- x\nSELECT\t a\nfrom t" becomes "select a from t".
         set { mStatement = Regex.Replace(Regex.Replace(value, @"^[ \t]*--[^\n]*\n", string.Empty, RegexOptions.Multiline), @"\bselect\b[ \t]*", "select ", RegexOptions.IgnoreCase).Replace(System.Environment.NewLine, " "); }
      }

      public int PageSize
      {
         get { return mPageSize; }
         set { mPageSize = value; }
      }

      public int Page
      {
         get { return mPage; }
         set { mPage = value; }
      }

      public ServerResultSet ResultSet
      {
         get { return mResultSet; }
         set { mResultSet = value; }
      }

      public List<ServerSelect> ChildSelects
      {
         get { return mChildSelects; }
      }

      public List<string> ParentLinks
      {
         get { return mParentLinks; }
      }

      public List<ServerStorage> BindVariables
      {
         get { return mBindVariables; }
         set { mBindVariables = value; }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="ServerSelect"/> class.
      /// </summary>
      /// <param name="name">The name.</param>
      public ServerSelect(string name) : base(name)
      {
         // Page size defaults to 10 and page to 0, and the result set and lists start empty, so
         // ToScript can use them directly.
         mPageSize = 10;
         mPage = 0;
         mResultSet = new ServerResultSet();
         mBindVariables = new List<ServerStorage>();
         mChildSelects = new List<ServerSelect>();
         mParentLinks = new List<string>();
      }

      /// <summary>
      /// Converts to script.
      /// </summary>
      /// <param name="debugOutput">if set to <c>true</c> [debug output].</param>
      public override string ToScript(bool debugOutput)
      {
         // Header, statement, Pagesize and Page lines come in the order FromScript expects them.
         string output = "\tServerSelect " + mName + "\n" + "\t{\n";
         output += "\t\t" + mStatement + "\n";
         output += "\t\tPagesize " + mPageSize + ";\n";
         output += "\t\tPage " + mPage + ";\n";
         foreach (ServerStorage variable in mBindVariables)
            output += "\t\t" + variable.ToScript(debugOutput) + ";\n";

         // The LinkToParent line is written only when links exist; names ["A","B"] produce
         // "\t\tLinkToParent A, B;\n".
         if (mParentLinks.Count > 0)
         {
            output += "\t\tLinkToParent";
            for (int i = 0; i < mParentLinks.Count; i++)
            {
               output += " " + mParentLinks[i];
               if (i != mParentLinks.Count - 1)
                  output += ",";
               else
                  output += ";\n";
            }
         }

         // The result set precedes the child selects, and each child block sits before this
         // block's closing brace, which is how FromScript recovers the nesting.
         output += mResultSet.ToScript(debugOutput);

         foreach (ServerSelect cselect in mChildSelects)
            output += cselect.ToScript(debugOutput);

         output += "\t}\n";
         return output;
      }

      /// <summary>
      /// Creates from script.
      /// </summary>
      /// <param name="lex">The lex.</param>
      public static ServerSelect FromScript(ILex lex)
      {
         // Placeholder name, replaced by the parsed name below.
         ServerSelect serverSelect = new ServerSelect("ParsingServerSelectCall");

         // Name
         serverSelect.ExpectToken(lex, Lex.TOK_NAME);
         serverSelect.mName = lex.Value;

         // Parse the code block
         serverSelect.ExpectToken(lex, '{');
         // Statement
         serverSelect.ExpectToken(lex, Lex.TOK_SELECT);
         // Assigned through the property so parsed text gets the same normalization.
         serverSelect.Statement = lex.Value;

         // Pagesize
         serverSelect.ExpectToken(lex, Lex.TOK_PAGE_SIZE);
         serverSelect.ExpectToken(lex, Lex.TOK_INT_LITERAL);
         // Parsed with the invariant culture; text that Int32 cannot hold throws.
         serverSelect.mPageSize = Int32.Parse(lex.Value, CultureInfo.InvariantCulture);
         serverSelect.ExpectToken(lex, ';');

         // Page
         serverSelect.ExpectToken(lex, Lex.TOK_PAGE);
         serverSelect.ExpectToken(lex, Lex.TOK_INT_LITERAL);
         serverSelect.mPage = Int32.Parse(lex.Value, CultureInfo.InvariantCulture);
         serverSelect.ExpectToken(lex, ';');

         // After the fixed header, bind variables, parent links, results and child selects may
         // follow in any order and number until '}'.
         int token = lex.GetNextToken();

         // Any other token throws ScriptParseException carrying a snippet of size 30 from the
         // lexer.
         while(token != '}')
         {
            // Parse bind variables
            if (StorageBase.IsValidTypeToken(token))
            {
               // Consumes a run of declarations, each ending in ';', and exits holding the first
               // non-type token for the outer loop to dispatch.
               while (StorageBase.IsValidTypeToken(token))
               {
                  ServerStorage newVariable = ServerStorage.FromScript(lex, token);
                  serverSelect.mBindVariables.Add(newVariable);

                  serverSelect.ExpectToken(lex, ';');

                  token = lex.GetNextToken();
               }
            }

            // Parse parent links
            else if (token == Lex.TOK_LINK_TO_PARENT)
            {
               int nextToken;
               // Each pass requires a name and then reads one token, stopping at ';', so
               // "LinkToParent A, B;" adds A and B.
               do
               {
                  serverSelect.ExpectToken(lex, Lex.TOK_NAME);
                  serverSelect.mParentLinks.Add(lex.Value);

                  nextToken = lex.GetNextToken();
               }
               while (nextToken != ';');

               token = lex.GetNextToken();
            }
            
            // If resultset
            else if (token == Lex.TOK_RESULTS)
            {
               // A later results section replaces an earlier one.
               serverSelect.mResultSet = ServerResultSet.FromScript(lex);
               token = lex.GetNextToken();
            }

            // Child select
            else if (token == Lex.TOK_SERVER_SELECT)
            {
               // The nested call reads through its own '}', so the next token belongs to this
               // block again.
               ServerSelect childSelect = FromScript(lex);
               serverSelect.mChildSelects.Add(childSelect);

               token = lex.GetNextToken();
            }

            // Unexpected token
            else
               throw new ScriptParseException("Unexpected token when looking for token near: " + lex.GetSnippet(30));
         }

         return serverSelect;
      }

      [Obsolete("Use SetBindVariable")]
      public void AddBindVariable(StorageBase storage)
      {
         // Wraps the storage in a ServerStorage and appends it.
         ServerStorage serverStrg = new ServerStorage(storage);
         mBindVariables.Add(serverStrg);
      }

      /// <summary>
      /// Sets the bind variable.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="value">The value.</param>
      public void SetBindVariable(string name, object value)
      {
         // Appends rather than replaces, so setting the same name twice leaves two entries.
         mBindVariables.Add(new ServerStorage(new StorageNamedLiteral(name, value)));
      }
   }
}
