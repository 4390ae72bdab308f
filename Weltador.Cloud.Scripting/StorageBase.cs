/*
 * Base class for script values, with shared helpers for mapping between value kinds and lexer type
 * tokens. GetTypeToken maps a C# value to its type token. ToTokenType turns a type token and a
 * quoted literal back into a value. IsValidTypeToken tells parsers which tokens can start a value.
 * Empty blobs are represented by a fixed one-byte array.
 */
using System;

namespace Weltador.Cloud.Scripting
{
	public class StorageBase : ICloudScript
	{
		private const int THE_MEANING_OF_LIFE_UNIVERSE_AND_EVERYTHING = 42;

		public static byte[] EmptyBlob
		{
			// A new array is returned on each call, so changing one result cannot affect another.
			get { return new byte[] {THE_MEANING_OF_LIFE_UNIVERSE_AND_EVERYTHING}; }
		}


		#region ICloudScript Members

		public StorageBase()
		{
		}

		public virtual string ToScript(bool debugOutput)
		{
			return "";
		}

		#endregion

		internal static bool IsEmptyBlob(byte[] blob)
		{
			// Matches only a one-byte array holding the marker, so null and other arrays are not
			// empty blobs.
			return blob != null && blob.Length == 1 && blob[0] == THE_MEANING_OF_LIFE_UNIVERSE_AND_EVERYTHING;
		}

		public static StorageBase FromScript(ILex lex)
		{
			return new StorageBase();
		}

		internal static bool IsValidTypeToken(int token)
		{
			switch (token)
			{
				case Lex.TOKEN_TYPE_Blob:
				// A back-reference token also counts as a valid start of a value.
				case Lex.TOK_BACK_REFERENCE:
				case Lex.TOKEN_TYPE_Date:
				case Lex.TOKEN_TYPE_UnicodeString:
				case Lex.TOKEN_TYPE_Number:
					return true;
				default:
					return false;
			}
		}

		internal static bool IsValidStorageType(object obj)
		{
			// Accepts exactly these five runtime types.
			if ((obj is Int32) ||
				(obj is Double) ||
				(obj is DateTime) ||
				(obj is String) ||
				(obj is byte[])
				)
			{
				return true;
			}
			return false;
		}

		internal static object ToTokenType(int type, string quotedValue)
		{
			object res = null;
			switch (type)
			{
				case Lex.TOKEN_TYPE_Number:
					res = ScriptUtils.DoubleFromQuotedLiteral(quotedValue);
					break;
				case Lex.TOKEN_TYPE_UnicodeString:
					{
						string s = ScriptUtils.LitFromQuotedLit(quotedValue);
						// Strings are URL-decoded unless they are null or empty. An unrecognized
						// type token leaves the result null.
						res = String.IsNullOrEmpty(s) ? s : ScriptUtils.UrlDecode(s);
						break;
					}
				case Lex.TOKEN_TYPE_Date:
					res = ScriptUtils.DateTimeFromQuotedLit(quotedValue);
					break;
				case Lex.TOKEN_TYPE_Blob:
					{
						res = ScriptUtils.ByteArrayFromBase64(ScriptUtils.LitFromQuotedLit(quotedValue));
						break;
					}
				default:
					break;
			}
			return res;
		}

		internal static int GetTypeToken(object o, int typeToken = 0)
		{
			if (o == null)
			{
				// For null, a non-negative typeToken (including the default 0) gives the string
				// type. A negative one is returned unchanged.
				if (typeToken >= 0)
				{
					return Lex.TOKEN_TYPE_UnicodeString;
				}
				else
				{
					return typeToken;
				}
			}

			Type t = o.GetType();
			// Single counts as Number here, but any type not listed throws.
			if (t == typeof (Double) ||
				t == typeof (Int32) ||
				t == typeof (Single)
				)
			{
				return Lex.TOKEN_TYPE_Number;
			}
			if (t == typeof (String))
			{
				return Lex.TOKEN_TYPE_UnicodeString;
			}
			if (t == typeof (DateTime))
			{
				return Lex.TOKEN_TYPE_Date;
			}
			if (t == typeof (byte[]))
			{
				return Lex.TOKEN_TYPE_Blob;
			}

			throw new ArgumentException("Unsupported C# storage type.");
		}
	}
}
