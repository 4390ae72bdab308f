using System;
using System.Text;

namespace Weltador.Cloud.Scripting
{
	/// <summary>
	/// A typed literal value in a script.
	/// </summary>
	public class StorageLiteral : StorageBase
	{
		protected int mTypeToken;
		protected object mValue;

		public StorageLiteral(object value)
		{
			mTypeToken = GetTypeToken(value, 0);

			// An empty blob is stored as null, so it behaves like a missing value. The cast relies
			// on GetTypeToken giving STG_BINARYLITERAL only for byte[] values.
			if (mTypeToken == Lex.STG_BINARYLITERAL && IsEmptyBlob((byte[])value))
            {
                mValue = null;
            }
            else
            {
                mValue = value;
            }
		}

		public StorageLiteral(int type, string quotedValue)
		{
			mTypeToken = type;

			// A binary literal with empty quoted text is kept as null instead of being converted.
			// This matches the object constructor.
			if (mTypeToken == Lex.STG_BINARYLITERAL && (String.IsNullOrEmpty(ScriptUtils.LitFromQuotedLit(quotedValue))))
            {
                mValue = null;
            }
            else
            {
                mValue = ToTokenType(TypeToken, quotedValue);
            }
		}

		#region properties

		/// <summary>
		/// Gets or sets the data type for this literal. Valid values are
		/// one of the STG (storage) tokens defined in Lex.cs.
		/// </summary>
		public int TypeToken
		{
			get 
			{ 
				return mTypeToken; 
			}

			set
			{
				mTypeToken = value;
			}
        }

        /// <summary>
        /// Gets or sets the value for this literal
        /// </summary>
        public object Value
        {
            get
            {
                return mValue;
            }

            set
            {
                mValue = value;
            }
        }

		#endregion

		#region utility methods

		/// <summary>
		/// Returns the literal script code.
		/// </summary>
		/// <param name="debugOutput">True to format the script for readability and exclude 
		/// binary data.</param>
		public override string ToScript(bool debugOutput)
		{
			string type = Lex.TokenToLexeme(mTypeToken);
			string literal = TypeConverter.Convert(mValue, debugOutput);

			// The output is the type lexeme, a space, then the converted value in double quotes. A
			// null value gives empty quotes.
			StringBuilder script = new StringBuilder(type);
			script.Append(" \"");
			script.Append(literal);

			script.Append('\"');

			return script.ToString();
		}

		/// <summary>
		/// Perform a basic type check, checks that the .NET type of the
		/// stored value is consistent with the type token.
		/// </summary>
		/// <exception cref="FormatException">If the value is not consistent</exception>
		public void TypeCheck()
		{
			// Fails when the token derived from the stored value differs from the declared token.
			if (mTypeToken != GetTypeToken(this.mValue, mTypeToken))
			{
                // Named literals report their name so the failing literal can be found in the
                // script.
                if (this is StorageNamedLiteral)
                {
                    StorageNamedLiteral snlit = this as StorageNamedLiteral;
                    throw new FormatException(string.Format("Literal '{0}' has invalid format. Literal value: '{1}'.", snlit.Name, mValue!=null ? mValue.ToString() : "(null)"));
                }
                else
                    throw new FormatException(string.Format("Literal has invalid format. Literal value: '{0}'.", mValue != null ? mValue.ToString() : "(null)"));
			}
		}
		#endregion
	}
}
