using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Weltador.Cloud.Scripting
{
    public class ServerMethod : ServerBase
	{
		string mMethodName;
		bool mIsFunction;
		List<ServerStorage> mParameters;
		ServerStorage mReturnValue;
		Object mReturnType;

		#region Properties

		public string MethodName
		{
			get { return mMethodName; }
		}

		public bool IsFunction
		{
			get { return mIsFunction; }
		}

		public ServerStorage ReturnValue
		{
			get { return mReturnValue; }
			set { mReturnValue = value; }
		}

		public List<ServerStorage> Parameters
		{
			get { return mParameters; }
		}
		#endregion

		public ServerMethod(string name)
			: base(name)
		{
			mParameters = new List<ServerStorage>();
			// The default return value is an empty quoted string literal.
			mReturnValue = new ServerStorage { Storage = new StorageLiteral("\"\"") };
			mMethodName = "";
			mIsFunction = false;
		}

		public static new ServerMethod FromScript(ILex lex)
		{
			int token;
			// The placeholder passes the constructor's space check; the real name comes from the
			// MSGID token and is stored directly in mName, so that check never sees it.
			ServerMethod pm = new ServerMethod("ParsingServerMethod");

			pm.ExpectToken(lex, Lex.TOKEN_MSGID);
			pm.mName = lex.Value;
			pm.ExpectToken(lex, Lex.TOKEN_OBRACE);
			pm.ExpectToken(lex, Lex.TOKEN_REMOTE_METHOD);
			pm.mMethodName = lex.Value;
			pm.ExpectToken(lex, Lex.TOKEN_OBRACKET);

			token = lex.GetNextToken();
			pm.mParameters.Clear();

			// Commas are skipped, not required, so "(a b)" yields two parameters and "(,,)" none.
			// EOF ends the loop quietly, and the next ExpectToken reports it.
			while (token != Lex.TOKEN_CBRACKET && token != Lex.TOKEN_EOF)
			{
				if (StorageBase.IsValidTypeToken(token))
				{
					ServerStorage param = ServerStorage.FromScript(lex, token);
					pm.mParameters.Add(param);
				}
				else if (token != Lex.TOKEN_COMMA)
				{
					throw new ScriptParseException("Error: in [ServerMethod] Unexpected argument type near: " + lex.GetSnippet(30));
				}
				token = lex.GetNextToken(); // consume and get next arg
			}

			// This token follows the closing bracket. A type token marks a function; its semicolon
			// has not been read yet, so that path reaches the ExpectToken for the semicolon below.
			token = lex.GetNextToken();
			if (StorageBase.IsValidTypeToken(token))
			{ // has a return value?
				pm.mReturnValue = ServerStorage.FromScript(lex, token);
			}

			if (token == Lex.TOKEN_SEMICOLON)
			{ // yep, this is a method call
				pm.mIsFunction = false;
				pm.ExpectToken(lex, Lex.TOKEN_CBRACE);
				return pm;
			}

			// nope, this is a function with return value

			pm.mIsFunction = true;
			pm.ExpectToken(lex, Lex.TOKEN_SEMICOLON);
			pm.ExpectToken(lex, Lex.TOKEN_CBRACE);

			return pm;
		}

		#region ICloudScript Members

		public override string ToScript(bool debugOutput)
		{
			string script = "";
			string punct = ",";

			script += "\tServerMethod " + mName + "\n";
			script += "\t{\n";
			script += "\t\tCall " + mMethodName + "\n";
			script += "\t\t(\n";

			// Every parameter except the last is followed by a comma.
			for (int i = 0; i < mParameters.Count; i++)
			{
				if (i == mParameters.Count - 1)
				{
					punct = "";
				}
				script += "\t\t\t" + mParameters[i].ToScript(debugOutput) + punct + "\n";
			}
			script += "\t\t)";
			if (mIsFunction)
			{
				// The constructor and the parser always set a return value, so this branch is
				// reached only after ReturnValue is set to null. The built storage is kept, so
				// ToScript changes state. The type comes from SetFunctionCall, or "" if none was
				// given.
				if (mReturnValue == null)
				{
					mReturnValue = new ServerStorage(mReturnType ?? "");
				}
				script += " " + mReturnValue.ToScript(debugOutput) + ";\n";
			}
			else
			{
				script += ";\n";
			}
			script += "\t}\n";
			return script;
		}

		#endregion

		#region helpers

		object GetReturnLiteralValue()
		{
			// The return getters throw for plain method calls, even when a return value was
			// parsed.
			if (!mIsFunction)
			{
				throw new NotAFunctionCallException();
			}

			if (mReturnValue == null)
			{
				return null;
			}
			// Throws InvalidCastException if the storage is not a StorageLiteral.
			return ((StorageLiteral)mReturnValue.Storage).Value;
		}

		object GetLiteralValue(int index)
		{
			// An index past the end gives null, which the typed getters turn into their "missing"
			// values.
			if (index > mParameters.Count - 1)
			{
				return null;
			}

			StorageLiteral p = mParameters[index].Storage as StorageLiteral;
			return p.Value;
		}

		/// <summary>
		/// Replaces the name and the parameters; the return value is left unchanged.
		/// </summary>
		void SetCall(string callName, params Object[] arguments)
		{
			mMethodName = callName;
			mParameters.Clear();

			foreach (Object o in arguments)
			{
				ServerStorage p = new ServerStorage(o);
				mParameters.Add(p);
			}
		}

		#endregion

		#region Call-setting methods

		public void SetMethodCall(string methodName, params Object[] arguments)
		{
			mIsFunction = false;
			SetCall(methodName, arguments);
		}

		public void SetFunctionCall(string functionName, Object returnType, params Object[] arguments)
		{
			mIsFunction = true;
			mReturnType = returnType;
			SetCall(functionName, arguments);
		}

		#endregion

		#region Return methods

		/// <summary>
		/// Returns the parameter from the call, AS DONE BY THE CLIENT.
		/// </summary>
		/// <param name="index">The index of the parameter in the call</param>
		/// <param name="value">The variable to store the value in</param>
		public void GetParameter(int index, out string value)
		{
			value = GetLiteralValue(index) as string;
		}

		/// <summary>
		/// Returns the parameter from the call, AS DONE BY THE CLIENT.
		/// </summary>
		/// <param name="index">The index of the parameter in the call</param>
		/// <param name="value">The variable to store the value in</param>
		public void GetParameter(int index, out Int32 value)
		{
			Object o = GetLiteralValue(index);
			if (o != null)
			{
				// A failed parse leaves 0, which is distinct from Int32.MinValue for a missing
				// parameter. The Double overload likewise gives 0 on a failed parse against NaN
				// for missing. For DateTime both cases give DateTime.MinValue.
				Int32.TryParse(o is string ? (string) o : TypeConverter.Convert(o, false), out value);
			}
			else
			{
				value = Int32.MinValue;
			}
		}

		/// <summary>
		/// Returns the parameter from the call, AS DONE BY THE CLIENT.
		/// </summary>
		/// <param name="index">The index of the parameter in the call</param>
		/// <param name="value">The variable to store the value in</param>
		public void GetParameter(int index, out Double value)
		{
			Object o = GetLiteralValue(index);
			if (o != null)
			{
				Double.TryParse(o is string ? (string) o : TypeConverter.Convert(o, false), out value);
			}
			else
			{
				value = Double.NaN;
			}
		}

		/// <summary>
		/// Returns the parameter from the call, AS DONE BY THE CLIENT.
		/// </summary>
		/// <param name="index">The index of the parameter in the call</param>
		/// <param name="value">The variable to store the value in</param>
		public void GetParameter(int index, out DateTime value)
		{
			Object o = GetLiteralValue(index);
			if (o != null)
			{
				DateTime.TryParse(o is string ? (string) o : TypeConverter.Convert(o, false), out value);
			}
			else
			{
				value = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Returns the return value from the call, AS DONE BY THE CLIENT.
		/// </summary>
		/// <param name="value">The variable to store the value in</param>
		public void GetReturnValue(out string value)
		{
			value = GetReturnLiteralValue() as string;
		}

		/// <summary>
		/// Returns the return value from the call, AS DONE BY THE CLIENT.
		/// </summary>
		/// <param name="value">The variable to store the value in</param>
		public void GetReturnValue(out Int32 value)
		{
			Object o = GetReturnLiteralValue();
			if (o != null)
			{
				Int32.TryParse(o is string ? (string) o : TypeConverter.Convert(o, false), out value);
			}
			else
			{
				value = Int32.MinValue;
			}
		}

		/// <summary>
		/// Returns the return value from the call, AS DONE BY THE CLIENT.
		/// </summary>
		/// <param name="value">The variable to store the value in</param>
		public void GetReturnValue(out Double value)
		{
			Object o = GetReturnLiteralValue();
			if (o != null)
			{
				Double.TryParse(o is string ? (string) o : TypeConverter.Convert(o, false), out value);
			}
			else
			{
				value = Double.NaN;
			}
		}

		/// <summary>
		/// Returns the return value from the call, AS DONE BY THE CLIENT.
		/// </summary>
		/// <param name="value">The variable to store the value in</param>
		public void GetReturnValue(out DateTime value)
		{
			Object o = GetReturnLiteralValue();
			if (o != null)
			{
				DateTime.TryParse(o is string ? (string) o : TypeConverter.Convert(o, false), out value);
			}
			else
			{
				value = DateTime.MinValue;
			}
		}

		#endregion
	}

}
