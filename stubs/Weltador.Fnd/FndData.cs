// Stand-in for the data types of the maker's Foundation access provider (Weltador.Fnd.Data),
// which cannot be had here: attributes, bind variables, data rows and tables, with only the
// members that the uplink's code calls. A data row saves itself as plain text without a tab or
// the character 0xFF, since a script reads a data row up to one of those.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Weltador.Fnd.Data
{
	public enum FndAttributeType
	{
		Unknown,
		AlphaAttribute,
		NumberAttribute,
		DateAttribute,
		TimeStampAttribute,
		BinaryAttribute
	}

	public abstract class FndAttribute
	{
		protected object mValue;

		public abstract FndAttributeType Type { get; }

		public object Value
		{
			get { return mValue; }
			set { mValue = value; }
		}

		public bool IsNull
		{
			get { return mValue == null; }
		}

		public static FndAttribute Create(FndAttributeType type, object value)
		{
			FndAttribute attr;
			switch (type)
			{
				case FndAttributeType.NumberAttribute: attr = new FndNumberAttribute(); break;
				case FndAttributeType.DateAttribute: attr = new FndDateAttribute(); break;
				case FndAttributeType.TimeStampAttribute: attr = new FndTimeStampAttribute(); break;
				case FndAttributeType.BinaryAttribute: attr = new FndBinaryAttribute(); break;
				default: attr = new FndTextAttribute(); break;
			}
			attr.mValue = value;
			return attr;
		}
	}

	public class FndNumberAttribute : FndAttribute
	{
		public FndNumberAttribute() { }
		public FndNumberAttribute(double value) { mValue = value; }

		public override FndAttributeType Type { get { return FndAttributeType.NumberAttribute; } }

		public double GetValue(double defaultValue)
		{
			return mValue == null ? defaultValue : Convert.ToDouble(mValue, CultureInfo.InvariantCulture);
		}
	}

	public class FndTextAttribute : FndAttribute
	{
		public FndTextAttribute() { }
		public FndTextAttribute(string value) { mValue = value; }

		public override FndAttributeType Type { get { return FndAttributeType.AlphaAttribute; } }

		public string GetValue()
		{
			return mValue == null ? null : Convert.ToString(mValue, CultureInfo.InvariantCulture);
		}
	}

	public class FndDateAttribute : FndAttribute
	{
		public FndDateAttribute() { }
		public FndDateAttribute(DateTime value) { mValue = value; }

		public override FndAttributeType Type { get { return FndAttributeType.DateAttribute; } }

		public DateTime GetValue(DateTime defaultValue)
		{
			return mValue == null ? defaultValue : (DateTime)mValue;
		}
	}

	public class FndTimeStampAttribute : FndAttribute
	{
		public FndTimeStampAttribute() { }
		public FndTimeStampAttribute(DateTime value) { mValue = value; }

		public override FndAttributeType Type { get { return FndAttributeType.TimeStampAttribute; } }

		public DateTime GetValue(DateTime defaultValue)
		{
			return mValue == null ? defaultValue : (DateTime)mValue;
		}
	}

	public class FndBinaryAttribute : FndAttribute
	{
		public FndBinaryAttribute() { }
		public FndBinaryAttribute(byte[] value) { mValue = value; }

		public override FndAttributeType Type { get { return FndAttributeType.BinaryAttribute; } }

		public byte[] GetValue()
		{
			return mValue as byte[];
		}
	}

	/// <summary>
	/// A row of named values: attributes, or tables where a row holds a detail table.
	/// </summary>
	public class FndDataRow
	{
		private readonly List<KeyValuePair<string, object>> mValues = new List<KeyValuePair<string, object>>();

		public int Count { get { return mValues.Count; } }

		public string GetName(int index) { return mValues[index].Key; }

		public FndAttribute this[int index]
		{
			get { return mValues[index].Value as FndAttribute; }
		}

		/// <summary>The value of that name (an FndAttribute or an FndDataTable); setting an unknown name adds it.</summary>
		public object this[string name]
		{
			get
			{
				int i = IndexOf(name);
				if (i < 0)
					throw new KeyNotFoundException("No value named " + name + " in the data row.");
				return mValues[i].Value;
			}
			set
			{
				int i = IndexOf(name);
				if (i < 0)
					mValues.Add(new KeyValuePair<string, object>(name, value));
				else
					mValues[i] = new KeyValuePair<string, object>(name, value);
			}
		}

		public int IndexOf(string name)
		{
			return mValues.FindIndex(v => String.Equals(v.Key, name, StringComparison.OrdinalIgnoreCase));
		}

		public void Clear()
		{
			mValues.Clear();
		}

		/// <summary>
		/// One line per attribute: NAME TYPE =VALUE, or NAME TYPE - for a null value; name and value escaped.
		/// </summary>
		public byte[] SaveBytes()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> v in mValues)
			{
				FndAttribute attr = v.Value as FndAttribute;
				if (attr == null)
					continue;
				sb.Append(Uri.EscapeDataString(v.Key)).Append(' ').Append(attr.Type).Append(' ');
				if (attr.IsNull)
					sb.Append('-');
				else
					sb.Append('=').Append(Uri.EscapeDataString(FormatValue(attr.Value)));
				sb.Append('\n');
			}
			return Encoding.UTF8.GetBytes(sb.ToString());
		}

		public void LoadBytes(byte[] bytes)
		{
			mValues.Clear();
			foreach (string line in Encoding.UTF8.GetString(bytes).Split('\n'))
			{
				string[] parts = line.Trim().Split(' ');
				if (parts.Length != 3)
					continue;
				FndAttributeType type = (FndAttributeType)Enum.Parse(typeof(FndAttributeType), parts[1]);
				object value = parts[2] == "-" ? null : ParseValue(type, Uri.UnescapeDataString(parts[2].Substring(1)));
				this[Uri.UnescapeDataString(parts[0])] = FndAttribute.Create(type, value);
			}
		}

		private static string FormatValue(object value)
		{
			if (value is byte[])
				return Convert.ToBase64String((byte[])value);
			if (value is DateTime)
				return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			if (value is double)
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static object ParseValue(FndAttributeType type, string text)
		{
			switch (type)
			{
				case FndAttributeType.NumberAttribute:
					return Double.Parse(text, CultureInfo.InvariantCulture);
				case FndAttributeType.DateAttribute:
				case FndAttributeType.TimeStampAttribute:
					return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				case FndAttributeType.BinaryAttribute:
					return Convert.FromBase64String(text);
				default:
					return text;
			}
		}
	}

	/// <summary>
	/// A column of a data table; a property descriptor, as the table's columns are found and removed as such.
	/// </summary>
	public class FndDataColumn : PropertyDescriptor
	{
		private FndAttributeType mType;

		public FndDataColumn(string name, FndAttributeType type)
			: base(name, null)
		{
			mType = type;
		}

		public FndAttributeType Type { get { return mType; } }

		/// <summary>
		/// Finds the value at the path of names in the row (a detail table's name leads into its first row).
		/// </summary>
		public static void GetValue(string[] path, FndDataRow row, ref FndAttributeType type, ref object value)
		{
			object found = null;
			for (int i = 0; i < path.Length; i++)
			{
				found = row[path[i]];
				if (i < path.Length - 1)
					row = ((FndDataTable)found).Rows[0];
			}
			FndAttribute attr = found as FndAttribute;
			type = attr == null ? FndAttributeType.Unknown : attr.Type;
			value = found;
		}

		public override Type ComponentType { get { return typeof(FndDataRow); } }
		public override bool IsReadOnly { get { return false; } }
		public override Type PropertyType { get { return typeof(FndAttribute); } }
		public override bool CanResetValue(object component) { return false; }
		public override object GetValue(object component) { return ((FndDataRow)component)[Name]; }
		public override void ResetValue(object component) { }
		public override void SetValue(object component, object value) { ((FndDataRow)component)[Name] = value; }
		public override bool ShouldSerializeValue(object component) { return false; }
	}

	public class FndDataColumnCollection : PropertyDescriptorCollection
	{
		public FndDataColumnCollection()
			: base(null)
		{
		}

		public new FndDataColumn this[int index]
		{
			get { return (FndDataColumn)base[index]; }
		}
	}

	public class FndDataRowCollection : List<FndDataRow>
	{
	}

	public class FndDataTable
	{
		private FndDataColumnCollection mColumns = new FndDataColumnCollection();
		private FndDataRowCollection mRows = new FndDataRowCollection();

		public FndDataColumnCollection Columns { get { return mColumns; } }
		public FndDataRowCollection Rows { get { return mRows; } }

		/// <summary>
		/// Takes the columns and rows of the other table.
		/// </summary>
		public void LoadDataTable(FndDataTable table)
		{
			mColumns.Clear();
			foreach (FndDataColumn column in table.Columns)
				mColumns.Add(column);
			mRows.Clear();
			mRows.AddRange(table.Rows);
		}
	}
}
