/*
 * Exception the lexer and parsers throw for malformed script text.
 */
namespace Weltador.Cloud.Scripting {
   using System;

   internal class ScriptParseException : Exception {
      public ScriptParseException(String message)
         : base(message) {
      }
   }
}
