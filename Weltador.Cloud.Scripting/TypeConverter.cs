using System;
using System.Collections.Generic;
using Weltador.Fnd.Data;
using System.Globalization;
using Weltador.Fnd.AccessProvider.PLSQL;

namespace Weltador.Cloud.Scripting
{
    class NotAFunctionCallException : Exception
    {
        public NotAFunctionCallException() : base() { }
    }

	/// <summary>
	/// Class for converting between .NET, script and database types.
	/// </summary>
	public class TypeConverter
	{
		#region interface to dictionary

		/// <summary>
		/// Returns the client type that fits the database type of the specified column.
		/// </summary>
		/// <param name="col">IDL column</param>
		/// <returns>.NET type</returns>
		public static Type GetClientType(FndDataColumn col)
		{
			// Timestamp and date columns both map to DateTime. Any other attribute type is
			// rejected.
			if (col.Type == FndAttributeType.AlphaAttribute)
				return typeof(string);
			if (col.Type == FndAttributeType.NumberAttribute)
				return typeof(double);
			if (col.Type == FndAttributeType.TimeStampAttribute)
				return typeof(DateTime);
            if (col.Type == FndAttributeType.DateAttribute)
                return typeof(DateTime);
            if (col.Type == FndAttributeType.BinaryAttribute)
				return typeof(byte[]);

			throw new ScriptParseException("[TypeConverter] Unsupported type FndAttributeType: " + col.Type.ToString());
		}

		/// <summary>
		/// Gets the .NET client type that corresponds to the given data storage type. Data storage types
		/// are specified as literals in scripts, subresults and stored procedures.
		/// </summary>
		/// <param name="lexemeType">Data storage type lexeme</param>
		/// <returns>.NET type</returns>
		public static Type GetClientType(string lexemeType)
		{
			// The string comparison is ordinal and case-sensitive against the Lex lexemes.
			// Subresults map to ServerResultSet, which has no column-type counterpart.
			if (lexemeType == Lex.TokenToLexeme(Lex.STG_STRINGLITERAL))
				return typeof(string);

			if (lexemeType == Lex.TokenToLexeme(Lex.STG_NUMBERLITERAL))
				return typeof(double);

			if (lexemeType == Lex.TokenToLexeme(Lex.STG_DATELITERAL))
				return typeof(DateTime);

			if (lexemeType == Lex.TokenToLexeme(Lex.STG_BINARYLITERAL))
				return typeof(byte[]);

			if (lexemeType == Lex.TokenToLexeme(Lex.STG_SUBRESULT))
				return typeof(ServerResultSet);

			throw new ArgumentException("Unsupported server storage type.");
		}

		/// <summary>
		/// Gets the database type lexeme (i.e. keywords in script language) that corresponds to the
		/// .NET type in the specified data column.
		/// </summary>
		/// <param name="col">Weltador.Fnd.Data.FndDataColumn</param>
		/// <returns>type lexeme</returns>
		/// <exception cref="ScriptParseException">If column data type is not a standard fnd attribute type.</exception>
		public static string GetTypeLexeme(FndDataColumn col)
		{
			if (col.Type == FndAttributeType.AlphaAttribute)
				return Lex.TokenToLexeme(Lex.STG_STRINGLITERAL);

			if (col.Type == FndAttributeType.NumberAttribute)
				return Lex.TokenToLexeme(Lex.STG_NUMBERLITERAL);
			
			if (col.Type == FndAttributeType.TimeStampAttribute)
				return Lex.TokenToLexeme(Lex.STG_DATELITERAL);

            if (col.Type == FndAttributeType.DateAttribute)
                return Lex.TokenToLexeme(Lex.STG_DATELITERAL);

			if (col.Type == FndAttributeType.BinaryAttribute)
				return Lex.TokenToLexeme(Lex.STG_BINARYLITERAL);

			throw new ScriptParseException("[TypeConverter] Unsupported type FndAttributeType: " + col.Type.ToString());
		}

		/// <summary>
		/// Gets the client storage type that corresponds to the given underlying storage type (server side or client side).
		/// </summary>
		/// <exception cref="ArgumentException">If the storage type is not valid.</exception>
		public static string GetTypeLexeme(Type type)
		{
			// int and float also give the number lexeme, but GetClientType maps it back to double.
			// long is not listed and throws.
			if (type == typeof(double) ||
				type == typeof(int) ||
				type == typeof(float))
				return Lex.TokenToLexeme(Lex.STG_NUMBERLITERAL);

			if (type == typeof(string))
				return Lex.TokenToLexeme(Lex.STG_STRINGLITERAL);

			if (type == typeof(DateTime))
				return Lex.TokenToLexeme(Lex.STG_DATELITERAL);

			if (type == typeof(byte[]))
				return Lex.TokenToLexeme(Lex.STG_BINARYLITERAL);

			if (type == typeof(ServerResultSet))
				return Lex.TokenToLexeme(Lex.STG_SUBRESULT);

			throw new ArgumentException("Unsupported C# storage type.");
		}
		#endregion

		/// <summary>
		/// Gets the .NET value held by the given attribute.
		/// </summary>
		/// <exception cref="ScriptParseException">If type cannot be converted</exception>
		public static object Convert(FndAttribute fndAttr)
		{
			// The defaults passed to GetValue are the same NaN and DateTime.MinValue sentinels
			// that Convert(object, Type) returns for null.
			if (fndAttr is FndNumberAttribute)
				return (fndAttr as FndNumberAttribute).GetValue(Double.NaN);

			if (fndAttr is FndTextAttribute)
				return (fndAttr as FndTextAttribute).GetValue();

			if (fndAttr is FndDateAttribute)
                return (fndAttr as FndDateAttribute).GetValue(DateTime.MinValue);

			if (fndAttr is FndTimeStampAttribute)
				return (fndAttr as FndTimeStampAttribute).GetValue(DateTime.MinValue);

			if (fndAttr is FndBinaryAttribute)
				return (fndAttr as FndBinaryAttribute).GetValue();

			throw new ScriptParseException("[TypeConverter] Unsupported type " + fndAttr.GetType().ToString());
		}

		/// <summary>
		/// Converts the given value to the specified type.
		/// </summary>
		/// <exception cref="ScriptParseException">If type cannot be converted</exception>
		public static object Convert(object value, Type toType)
		{
            // Null becomes a sentinel for value types: NaN for double, and MinValue for int, long
            // and DateTime. Other targets, including nullable ones, get null.
            if (value == null)
            {
                #region case value = NULL
                if (toType == typeof(double)) return Double.NaN;
                else if (toType == typeof(int)) return Int32.MinValue;
                else if (toType == typeof(long)) return Int64.MinValue;
                else if (toType == typeof(DateTime)) return DateTime.MinValue;
                else return null;
                #endregion
            }
            // An exact type match returns the same reference. A byte[] is shared with the caller,
            // not copied.
            if (value.GetType() == toType)
            {
                #region case same type
                return value;
                #endregion
            }
            object result = null;

            string valueStr = value.ToString();

            if (toType == typeof(int) && valueStr != null)
            {
                #region case value is int
                // "NaN" is the text of a missing double. It maps to the same Int32.MinValue
                // sentinel that null gives, while the nullable targets below return null.
                if (valueStr == "NaN") return Int32.MinValue;
                // Only integer text parses. A double 3.5 gives "3.5" and a FormatException, and
                // values beyond the int range overflow.
                result = Int32.Parse(valueStr, CultureInfo.InvariantCulture);
                #endregion
            }
            else if (toType == typeof(int?) && valueStr != null)
            {
                #region case valie is int?
                if (valueStr == "NaN") return null;
                result = Int32.Parse(valueStr, CultureInfo.InvariantCulture);
                #endregion
            }
            else if (toType == typeof(long) && valueStr != null)
            {
                #region case value is long
                if (valueStr == "NaN") return Int64.MinValue;
                result = Int64.Parse(valueStr, CultureInfo.InvariantCulture);
                #endregion
            }
            else if (toType == typeof(long?) && valueStr != null)
            {
                #region case valie is long?
                if (valueStr == "NaN") return null;
                result = Int64.Parse(valueStr, CultureInfo.InvariantCulture);
                #endregion
            }
            else if (toType == typeof(double) && valueStr != null)
            {
                #region case value is double
                result = Double.Parse(valueStr, CultureInfo.InvariantCulture);
                #endregion
            }
            else if (toType == typeof(DateTime) && !String.IsNullOrEmpty(valueStr))
            {
                #region case value is DateTime
                result = DateTime.Parse(valueStr, CultureInfo.InvariantCulture);
                #endregion
            }
            else if (toType == typeof(byte[]) && valueStr != null)
            {
                #region case value is byte[]
                result = ScriptUtils.ByteArrayFromBase64(valueStr);
                #endregion
            }
            else if (toType == typeof(List<string>))
            {
                #region case generic list
                // The source must be an object[]. Elements that are not strings are added as null.
                List<string> list = new List<string>();
                object[] oList = value as object[];
                foreach (object o in oList)
                {
                    list.Add(o as string);
                }
                result = list;
                #endregion
            }
            // A target type not handled above yields null, not an exception.
            return result;
        }

		public static object Convert(FndBindVariable bv)
		{
			return Convert(bv.Value);
		}

		/// <summary>
		/// Converts the given value to a string. If debugOutput==true,
		/// binary data will not be fully printed - only its size.
		/// </summary>
		public static string Convert (object value, bool debugOutput)
		{
			if (value == null)
				return null;
			Type type = value.GetType();
			if (type==typeof(DateTime))
			{
				DateTime time = (DateTime)value;
				// DateTime.MinValue is the missing-date sentinel and prints as empty. Other dates
				// use the invariant pattern, e.g. "01/31/2020 14:05:00".
				return (time == DateTime.MinValue) ? "" : time.ToString(CultureInfo.InvariantCulture);
			}

			if (type==typeof(double))
			{
				// NaN is not blanked like the int and long sentinels. It prints as "NaN", which
				// Convert(object, Type) maps back to those sentinels.
				return ((double)value).ToString(CultureInfo.InvariantCulture);
			}

			if (type==typeof(int))
			{
				int i = (int)value;
				return (i == Int32.MinValue) ? "" : i.ToString(CultureInfo.InvariantCulture);
			}

			if (type == typeof(long))
			{
				long i = (long)value;
				return (i == Int64.MinValue) ? "" : i.ToString(CultureInfo.InvariantCulture);
			}

            if (type == typeof(byte[]))
			{
				// Full output is Base64 so the bytes can sit inside a quoted script literal. Debug
				// output gives only the length, e.g. "binary data [1024 bytes]".
				if (!debugOutput)
					return ScriptUtils.Base64FromByteArray(value as byte[]);

				else
					return string.Format("binary data [{0} bytes]", (value as byte[]).Length);
			}

            if (type == typeof(string))
			{
				// Strings are the only URL-encoded type. IsUrlEncodedType states this rule and
				// must change with it. Debug output keeps the raw text.
				if (!debugOutput)
					return ScriptUtils.UrlEncode(value as string);
				else
					return (value as string);
			}

			// Other types fall back to ToString, so float and others use the current culture.
			return value.ToString();
		}

        /// <summary>
        /// Must return true for exactly the types that Convert(object, bool) URL-encodes.
        /// </summary>
        public static bool IsUrlEncodedType(Type type)
        {
            if (type == typeof(string))
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Converts the value to string representation of the type.
		/// Works mostly the same as a simple ToString call, but returns
		/// empty strings for some value types.
		/// </summary>
		public static string Convert (object value)
		{
			// Always the non-debug form: binary as Base64, strings URL-encoded.
			return Convert(value, false);
		}
	}
}
