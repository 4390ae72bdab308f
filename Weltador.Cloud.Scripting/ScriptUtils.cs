/*
 * Turns script literals into typed values, converts between text, bytes and Base64, and
 * URL-encodes text; two small classes extend the exception and literal hierarchy. Quoted literals
 * still carry their surrounding quote characters, as the lexer's quoted-literal tokens do, and the
 * converters strip those before parsing. StorageNamedLiteral writes itself back out as script
 * text, with its name placed between the type keyword and the quoted value.
 */
using System;
using System.Text;
using System.Globalization;

namespace Weltador.Cloud.Scripting
{
    public static class ScriptUtils
    {
        public static string LitFromQuotedLit(string ql)
        {
            // Drops the first and last character without checking what they are, so "\"42\"" gives
            // "42"; input shorter than two characters makes Substring throw.
            return ql.Substring(1, ql.Length - 2);
        }

        public static int IntFromQuotedLit(string ql)
        {
            string value = LitFromQuotedLit(ql);
            // Quotes holding nothing map to int.MinValue as an empty marker; any other content
            // must parse under the invariant culture or int.Parse throws.
            return value == "" ? int.MinValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static DateTime DateTimeFromQuotedLit(string ql)
        {
            string value = LitFromQuotedLit(ql);
            return value == "" ? DateTime.MinValue : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        public static double DoubleFromQuotedLiteral(string ql)
        {
            string value = LitFromQuotedLit(ql);
            // Empty content maps to NaN, and the invariant culture means '.' is the decimal
            // separator whatever the machine's locale.
            return value == "" ? double.NaN : double.Parse(value, CultureInfo.InvariantCulture);
        }

        public static byte[] ByteArrayFromBase64(string base64Text)
        {
            // Restores trailing padding that may be missing: a 6-character input leaves 2 and
            // gains "==" to reach 8, a 7-character input gains one "=", and a remainder of 1 is
            // left untouched.
            int mod = base64Text.Length % 4;
            if (mod == 2)
            {
                base64Text += "==";

            }
            else if (mod == 3)
            {
                base64Text += "=";
            }

            return Convert.FromBase64CharArray(base64Text.ToCharArray(), 0, base64Text.Length);
        }

        public static string Base64FromByteArray(byte[] binaryData)
        {
            return Convert.ToBase64String(binaryData, Base64FormattingOptions.None);
        }

        public static string ToBase64String(string text)
        {
            // Pairs with FromBase64String through UTF-8, and the decoder accepts the text even
            // with its trailing padding removed.
            return Base64FromByteArray(Encoding.UTF8.GetBytes(text));
        }

        public static string FromBase64String(string base64Text)
        {
            return Encoding.UTF8.GetString(ByteArrayFromBase64(base64Text));
        }

        public static string UrlEncode(string text)
        {
            return System.Web.HttpUtility.UrlEncode(text);
        }

        public static string UrlDecode(string text)
        {
            return System.Web.HttpUtility.UrlDecode(text);
        }
    }

    public class PropagatedApplicationException : PropagatedException
    {
        public PropagatedApplicationException( DateTime timestamp, string source, string message ) : base( timestamp, source, message )
        {
        }
    }

    public class StorageNamedLiteral : StorageLiteral
    {
        private string mName;

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public StorageNamedLiteral(string name, object value)
            : base(value)
        {
            mName = name;
        }

        public StorageNamedLiteral(int typeToken, string name, string quotedValue) : base( typeToken, quotedValue)
        {
            mName = name;
        }

        public override string ToScript(bool debugOutput)
        {
            // Emits the type keyword, a space, the name and the converted value in double quotes,
            // the shape the lexer reads back as a keyword, a name token and a quoted literal.
            string token = Lex.TokenToLexeme(mTypeToken);
            string value = TypeConverter.Convert(mValue, debugOutput);
            StringBuilder sb = new StringBuilder(token);
            sb.Append(' ');
            sb.Append(mName);
            sb.Append(" \"");
            sb.Append(value);
            sb.Append('"');

            return sb.ToString();
        }
    }
}
