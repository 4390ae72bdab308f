/*
 * Extension methods that read one named column from an FndDataRow. Each passes
 * FndDataColumn.GetValue a one-element name path and gets the result back through the ref value
 * argument. The variants differ only in how they handle failure: GetTable and the one-argument
 * GetValue return null, the defaulted GetValue returns the caller's default, and the table-loading
 * GetTable lets the exception propagate.
 */
using System;
using Weltador.Fnd.Data;

namespace Weltador.Cloud.Scripting
{
	public static class FndDataRowExtensions
	{
		public static FndDataTable GetTable(this FndDataRow dataRow, string name)
		{
			try
			{
				FndAttributeType attributeType = default(FndAttributeType);
				Object value = new Object();
				FndDataColumn.GetValue(new string[] {name}, dataRow, ref attributeType, ref value);
				// If the column holds something other than a table, this cast throws, and the
				// catch turns that into null.
				return (FndDataTable) value;
			}
			catch
			{
				return null;
			}
		}

		public static void GetTable(this FndDataRow dataRow, string name, FndDataTable table)
		{
			try
			{
				FndAttributeType attributeType = default(FndAttributeType);
				Object value = new Object();
				FndDataColumn.GetValue(new string[] {name}, dataRow, ref attributeType, ref value);
				// Copies into a table the caller supplies. Any failure, including a bad cast,
				// reaches the caller.
				table.LoadDataTable((FndDataTable) value);
			}
			catch
			{
				throw;
			}
		}

		public static Object GetValue(this FndDataRow dataRow, string name)
		{
			try
			{
				FndAttributeType attributeType = default(FndAttributeType);
				Object value = new Object();
				FndDataColumn.GetValue(new string[] { name }, dataRow, ref attributeType, ref value);
				return value;
			}
			catch
			{
				return null;
			}
		}

		public static FndAttribute GetValue(this FndDataRow dataRow, string name, FndAttribute defaultValue)
		{
			try
			{
				FndAttributeType attributeType = default(FndAttributeType);
				Object value = new Object();
				FndDataColumn.GetValue(new string[] { name }, dataRow, ref attributeType, ref value);
				// A value of the wrong type yields null here, not defaultValue. The default is
				// used only when GetValue throws.
				return value as FndAttribute;
			}
			catch
			{
				return defaultValue;
			}
		}
	}
}
