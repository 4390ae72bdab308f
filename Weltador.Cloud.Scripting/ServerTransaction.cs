/*
 * Obsolete alias of ServerCommandCollection that only forwards the name and locale constructors to
 * it.
 */
namespace Weltador.Cloud.Scripting {
   using System;


   [Obsolete("ServerTransaction is deprecated, please use ServerCommandCollection instead.")]
   public class ServerTransaction : ServerCommandCollection {
      public ServerTransaction(string name) : base(name) { }
      public ServerTransaction(string name, string locale) : base(name, locale) { }
   }
}
