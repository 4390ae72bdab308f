/*
 * Carries an error raised while handling a command: when it happened, the name of the command it
 * happened in, a category and a message. ToScript writes these as four named literals inside a
 * ServerException section. FromScript reads them back in exactly that order and rejects any other
 * name at each position. The category travels as its enum name and is parsed back with Enum.Parse.
 */
namespace Weltador.Cloud.Scripting {
	using System;

	public class ServerException : ServerBase {
		private DateTime mUTCTimestamp;
		public DateTime UTCTimestamp {
			get { return mUTCTimestamp; }
		}

		private string mExceptionIn;
		public string ExceptionIn {
			get { return mExceptionIn; }
		}

		public enum StatusType {
  			Application,
			System,
			General,
			Security,
		}
		private StatusType mStatus;
		public StatusType Status {
			get { return mStatus;}
		}
		private string mMessage;
		public string Message {
			get { return mMessage;}
		}

      public ServerException() {
			// for deserialisation
		}
		
		/// <summary>
		/// Stamps the current UTC time; a null call is recorded as "Unknown location.".
		/// </summary>
		public ServerException(ServerBase call, StatusType type, string message) {
			mUTCTimestamp = DateTime.UtcNow;
			mExceptionIn = (call != null ? call.Name : "Unknown location.");
			mStatus = type;
			mMessage = message;
		}

		/// <summary>
		/// These are the names of the four named literals. FromScript compares each name it reads
		/// against them, so writer and reader must use the same names.
		/// </summary>
		private const string ServerExceptionTimestamp = "ServerExceptionTimestamp";
		private const string ServerExceptionStatus = "ServerExceptionStatus";
		private const string ServerExceptionMessage = "ServerExceptionMessage";
		private const string ServerExceptionIn = "ServerExceptionIn";
		
		public override string ToScript(bool debugOutput) {
			StorageNamedLiteral sl_time = new StorageNamedLiteral(ServerExceptionTimestamp, mUTCTimestamp);
			StorageNamedLiteral sl_where = new StorageNamedLiteral(ServerExceptionIn, mExceptionIn);
			StorageNamedLiteral sl_status = new StorageNamedLiteral(ServerExceptionStatus, mStatus.ToString());
			StorageNamedLiteral sl_message = new StorageNamedLiteral(ServerExceptionMessage, mMessage);

			string script = "\t" + Lex.LEX_SERVER_EXCEP + "\n";
			script += "\t{\n";
			script += "\t\t" + sl_time.ToScript(debugOutput) + "\n";
			script += "\t\t" + sl_where.ToScript(debugOutput) + "\n";
			script += "\t\t" + sl_status.ToScript(debugOutput) + "\n";
			script += "\t\t" + sl_message.ToScript(debugOutput) + "\n";
			script += "\t}\n";
			return script;
		}

		/// <summary>
		/// The caller has already read the ServerException keyword; parsing starts at '{' and ends
		/// at '}'.
		/// </summary>
		public static ServerException FromScript(ILex lex) {
			ServerException se = new ServerException();
			se.ExpectToken(lex, '{');
			
			int token = lex.GetNextToken();
			StorageNamedLiteral sl_time = ServerStorage.FromScript(lex, token).Storage as StorageNamedLiteral;
			if (sl_time.Name != ServerExceptionTimestamp) {
				throw new ScriptParseException("Unexpeted named literal found when expecting " + ServerExceptionTimestamp + " near " + lex.GetSnippet(30));
			} 
			// The cast needs the stored value to be a DateTime; a value of another type throws
			// InvalidCastException.
			se.mUTCTimestamp = (DateTime)sl_time.Value;
			
			token = lex.GetNextToken();
			StorageNamedLiteral sl_where = ServerStorage.FromScript(lex, token).Storage as StorageNamedLiteral;
			if (sl_where.Name != ServerExceptionIn) {
				throw new ScriptParseException("Unexpected named literal found when expecting " + ServerExceptionIn + " near " + lex.GetSnippet(30));
			} 
			// The as-cast yields null when the stored value is not a string.
			se.mExceptionIn = sl_where.Value as string;
			
			token = lex.GetNextToken();
			StorageNamedLiteral sl_status = ServerStorage.FromScript(lex, token).Storage as StorageNamedLiteral;
			if (sl_status.Name != ServerExceptionStatus) {
				throw new ScriptParseException("Unexpected named literal found when expecting " + ServerExceptionStatus + " near " + lex.GetSnippet(30));
			} 
			// Enum.Parse is case-sensitive here and throws for a name outside StatusType; for
			// example, "Security" maps back to StatusType.Security.
			se.mStatus = (StatusType)System.Enum.Parse(typeof(StatusType), (string)sl_status.Value);
			
			token = lex.GetNextToken();
			StorageNamedLiteral sl_message = ServerStorage.FromScript(lex, token).Storage as StorageNamedLiteral;
			if (sl_message.Name != ServerExceptionMessage) {
				throw new ScriptParseException("Unexpected named literal found when expecting " + ServerExceptionMessage + " near " + lex.GetSnippet(30));
			} 
			se.mMessage = sl_message.Value as string;
			
			se.ExpectToken(lex, '}');
			return se;
		}
	}
}
