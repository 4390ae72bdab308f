/*
 * Builds a string of attributes in the order AddAttribute is called; each record ends with
 * character 30, so an instance with nothing added gives an empty string.
 */
namespace Weltador.Cloud.ObjectModel
{
    using System.Text;
    using Weltador.Cloud.Scripting;

    /// <summary>
    /// A Foundation attribute string: NAME (char)31 value (char)30 for each attribute.
    /// </summary>
    public class AttributeString
    {
        private const char FIELD_SEPARATOR = (char)31;
        private const char RECORD_SEPARATOR = (char)30;

        private readonly StringBuilder mAttributes = new StringBuilder();

        public void AddAttribute(string name, object value)
        {
            mAttributes.Append(name);
            mAttributes.Append(FIELD_SEPARATOR);
            // Strings go in as they are; any other value is turned into text by
            // TypeConverter.Convert.
            mAttributes.Append(value is string ? (string)value : TypeConverter.Convert(value, false));
            mAttributes.Append(RECORD_SEPARATOR);
        }

        public override string ToString()
        {
            return mAttributes.ToString();
        }
    }
}
