/*
 * Holds a named block of source text plus its bind variables, and converts it to and from script
 * text. ToScript writes the ServerBlock keyword, a BlockSource section holding the source as a
 * literal, and a BindVariables section with one storage entry per parameter, each followed by ';'.
 * FromScript reads that same layout back from a lexer positioned just after the ServerBlock
 * keyword. SetBindVariable and the GetBindVariable overloads replace and read parameters by name,
 * converting values to the requested type.
 */
namespace Weltador.Cloud.Scripting {
   using System;
   using System.Collections.Generic;
   using System.IO;
   using System.Text;
   using System.Diagnostics;

   public class ServerBlock : ServerBase {
      /// <summary>
      /// Parameters are kept in the order they are written and read, and lookups by name take the
      /// first match.
      /// </summary>
      private List<ServerStorage> mParameters;
      public ServerBlock(string name) : base(name) {
         mParameters = new List<ServerStorage>();
      }

      private string mBlockSource;
      public string BlockSource {
         get {
            return mBlockSource;
         }
         set {
            mBlockSource = value;
         }
      }

      public List<ServerStorage> Parameters {
         get {
            return mParameters;
         }
      }

      /// <summary>
      /// Tabs set the nesting: the block is at one tab, its sections at two, and each bind variable
      /// at three.
      /// </summary>
      public override string ToScript(bool debugOutput) {
         StringWriter stringWriter = new StringWriter();
         stringWriter.WriteLine("\t" + Lex.LEX_SERVER_BLOCK + " " + mName);
         stringWriter.WriteLine("\t" + "{");

         stringWriter.WriteLine("\t\t" + Lex.LEX_BLOCK_SOURCE);
         stringWriter.WriteLine("\t\t" + "{");
         // Wrapping the source in a StorageLiteral lets FromScript read it back through
         // ServerStorage.FromScript.
         StorageLiteral storageLiteralSource = new StorageLiteral(mBlockSource);
         stringWriter.WriteLine(storageLiteralSource.ToScript(debugOutput));
         stringWriter.WriteLine("\t\t" + "}");


         stringWriter.WriteLine("\t\t" + Lex.LEX_BIND_VARIABLES);
         stringWriter.WriteLine("\t\t" + "{");
         for (int i = 0; i < mParameters.Count; i++) {
            stringWriter.WriteLine("\t\t\t" + mParameters[i].ToScript(debugOutput) + ';');
         }
         stringWriter.WriteLine("\t\t" + "}");

         stringWriter.WriteLine("\t" + "}");
         return stringWriter.ToString();
      }

      /// <summary>
      /// The caller must already have read the ServerBlock keyword; parsing starts at the block
      /// name.
      /// </summary>
      public static ServerBlock FromScript(ILex lex) {
         int token = 0;
         // The placeholder name is replaced by the name read from the script.
         ServerBlock serverBlock = new ServerBlock("ParsingServerBlock");

         serverBlock.ExpectToken(lex, Lex.TOK_NAME);
         serverBlock.mName = lex.Value;

         serverBlock.ExpectToken(lex, '{');

         serverBlock.ExpectToken(lex, Lex.TOK_BLOCK_SOURCE);
         serverBlock.ExpectToken(lex, '{');
         token = lex.GetNextToken();
         // Exactly one storage entry is read as the source, and its value is stored as text.
         ServerStorage storage = ServerStorage.FromScript(lex, token);
         StorageLiteral storageLiteral = storage.Storage as StorageLiteral;
         serverBlock.mBlockSource = storageLiteral.Value.ToString();
         serverBlock.ExpectToken(lex, '}');

         serverBlock.ExpectToken(lex, Lex.TOK_BIND_VARIABLES);
         serverBlock.ExpectToken(lex, '{');
         token = lex.GetNextToken();
         serverBlock.mParameters.Clear();
         // The loop ends at '}' or end of script. ';' separators are skipped, each token accepted
         // by StorageBase.IsValidTypeToken starts a parameter, and any other token is a parse
         // error.
         while (token != '}' && token != Lex.TOKEN_EOF) {
            if (StorageBase.IsValidTypeToken(token)) {
               ServerStorage param = ServerStorage.FromScript(lex, token);
               serverBlock.mParameters.Add(param);
            }
            else if (token != ';') {
               throw new ScriptParseException("Error: in [ServerMethod] Unexpected argument type near: " + lex.GetSnippet(30));
            }
            token = lex.GetNextToken();
         }

         return serverBlock;
      }

      /// <summary>
      /// Replaces the first named literal called name, or appends one if none exists, so calling
      /// this twice for one name leaves a single entry. A null value is only traced as an error and
      /// is still stored.
      /// </summary>
      public void SetBindVariable(string name, object value) {
         if (value == null) {
            Trace.TraceError(string.Format("SetBindVariable called with null value for parameter '{0}'", name));
         }
         foreach (var sStorage in mParameters) {
            // Parameters that are not named literals, such as back references, are passed over by
            // name lookups.
            StorageNamedLiteral snl = sStorage.Storage as StorageNamedLiteral;
            if (snl != null && snl.Name == name) {
               sStorage.Storage = new StorageNamedLiteral(name, value);
               return;
            }
         }
         mParameters.Add(new ServerStorage(new StorageNamedLiteral(name, value)));
      }

      /// <summary>
      /// Returns the value of the first named literal with that name, or null when there is none.
      /// </summary>
      private object GetLiteralValue(string name) {
         foreach (var sStorage in mParameters) {
            StorageNamedLiteral snl = sStorage.Storage as StorageNamedLiteral;
            if (snl != null && snl.Name == name) {
               return snl.Value;
            }
         }

         return null;
      }

      /// <summary>
      /// Gives null both for a missing name and for a stored null.
      /// </summary>
      public void GetBindVariable(string name, out string value) {
         object literalValue = GetLiteralValue(name);
         if (literalValue != null) {
            value = literalValue.ToString();
         }
         else {
            value = null;
         }
      }

      /// <summary>
      /// A missing name gives int.MinValue. A value that is not an int is turned into text (through
      /// TypeConverter.Convert unless it is already a string) and parsed, and TryParse leaves 0 on
      /// failure: "12" gives 12 and "abc" gives 0.
      /// </summary>
      public void GetBindVariable(string name, out int value) {
         object literalValue = GetLiteralValue(name);

         if (literalValue != null) {
            if (literalValue is int) {
               value = (int)literalValue;
            }
            else {
               int.TryParse(literalValue is string ? (string)literalValue : TypeConverter.Convert(literalValue, false), out value);
            }
         }
         else {
            value = int.MinValue;
         }
      }

      /// <summary>
      /// Uses the same scheme as the int overload, with NaN for a missing name and 0 when parsing
      /// fails.
      /// </summary>
      public void GetBindVariable(string name, out double value) {
         object literalValue = GetLiteralValue(name);
         if (literalValue != null) {
            if (literalValue is double) {
               value = (double)literalValue;
            }
            else {
               double.TryParse(literalValue is string ? (string)literalValue : TypeConverter.Convert(literalValue, false), out value);
            }
         }
         else {
            value = double.NaN;
         }
      }

      /// <summary>
      /// A missing name gives DateTime.MinValue, and unparsable text also ends as
      /// DateTime.MinValue, because TryParse writes that on failure.
      /// </summary>
      public void GetBindVariable(string name, out DateTime value) {
         object literalValue = GetLiteralValue(name);
         if (literalValue != null) {
            if (literalValue is DateTime) {
               value = (DateTime)literalValue;
            }
            else {
               DateTime.TryParse(literalValue is string ? (string)literalValue : TypeConverter.Convert(literalValue, false), out value);
            }
         }
         else {
            value = DateTime.MinValue;
         }
      }

      /// <summary>
      /// No conversion happens here: a missing name, or any value that is not already a byte array,
      /// gives null.
      /// </summary>
      public void GetBindVariable(string name, out byte[] value) {
         object literalValue = GetLiteralValue(name);
         value = literalValue as byte[];
      }
   }
}
