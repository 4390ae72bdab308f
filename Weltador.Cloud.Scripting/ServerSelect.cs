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
         string output = "\tServerSelect " + mName + "\n" + "\t{\n";
         output += "\t\t" + mStatement + "\n";
         output += "\t\tPagesize " + mPageSize + ";\n";
         output += "\t\tPage " + mPage + ";\n";
         foreach (ServerStorage variable in mBindVariables)
            output += "\t\t" + variable.ToScript(debugOutput) + ";\n";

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
         ServerSelect newToken = new ServerSelect("ParsingServerSelectCall");

         // Name
         newToken.ExpectToken(lex, -5);
         newToken.mName = lex.Value;

         // Parse the code block
         newToken.ExpectToken(lex, '{');
         // Statement
         newToken.ExpectToken(lex, -4);
         newToken.Statement = lex.Value;

         // Pagesize
         newToken.ExpectToken(lex, -10);
         newToken.ExpectToken(lex, -8);
         newToken.mPageSize = Int32.Parse(lex.Value, CultureInfo.InvariantCulture);
         newToken.ExpectToken(lex, ';');

         // Page
         newToken.ExpectToken(lex, -11);
         newToken.ExpectToken(lex, -8);
         newToken.mPage = Int32.Parse(lex.Value, CultureInfo.InvariantCulture);
         newToken.ExpectToken(lex, ';');

         int bindCtxType = lex.GetNextToken();

         while(bindCtxType != '}')
         {
            // Parse bind variables
            if (StorageBase.IsValidTypeToken(bindCtxType))
            {
               while (StorageBase.IsValidTypeToken(bindCtxType))
               {
                  ServerStorage newVariable = ServerStorage.FromScript(lex, bindCtxType);
                  newToken.mBindVariables.Add(newVariable);

                  newToken.ExpectToken(lex, ';');

                  bindCtxType = lex.GetNextToken();
               }
            }

            // Parse parent links
            else if (bindCtxType == -37)
            {
               int nv;
               do
               {
                  newToken.ExpectToken(lex, -5);
                  newToken.mParentLinks.Add(lex.Value);

                  nv = lex.GetNextToken();
               }
               while (nv != ';');

               bindCtxType = lex.GetNextToken();
            }
            
            // If resultset
            else if (bindCtxType == -7)
            {
               newToken.mResultSet = ServerResultSet.FromScript(lex);
               bindCtxType = lex.GetNextToken();
            }

            // Child select
            else if (bindCtxType == -3)
            {
               ServerSelect childSelect = FromScript(lex);
               newToken.mChildSelects.Add(childSelect);

               bindCtxType = lex.GetNextToken();
            }

            // Unexpected token
            else
               throw new ScriptParseException("Unexpected token when looking for token near: " + lex.GetSnippet(30));
         }

         return newToken;
      }

      [Obsolete("Use SetBindVariable")]
      public void AddBindVariable(StorageBase storage)
      {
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
         mBindVariables.Add(new ServerStorage(new StorageNamedLiteral(name, value)));
      }
   }
}
