/*
 * Security-specific PropagatedException that passes timestamp, source and message to its base.
 */
namespace Weltador.Cloud.Scripting {
	using System;

	public class PropagatedSecurityException : PropagatedException {

		public PropagatedSecurityException(DateTime timestamp, string source, string message)
			: base(timestamp, source, message) {
		}
	}
}
