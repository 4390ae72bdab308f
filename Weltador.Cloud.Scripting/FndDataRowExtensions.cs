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
				FndAttributeType tType = default(FndAttributeType);
				Object obj = new Object();
				FndDataColumn.GetValue(new string[] {name}, dataRow, ref tType, ref obj);
				FndDataTable tRes = (FndDataTable) obj;
				return tRes;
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
				FndAttributeType tType = default(FndAttributeType);
				Object obj = new Object();
				FndDataColumn.GetValue(new string[] {name}, dataRow, ref tType, ref obj);
				table.LoadDataTable((FndDataTable) obj);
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
				FndAttributeType tType = default(FndAttributeType);
				Object obj = new Object();
				FndDataColumn.GetValue(new string[] { name }, dataRow, ref tType, ref obj);
				return obj;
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
				FndAttributeType tType = default(FndAttributeType);
				Object obj = new Object();
				FndDataColumn.GetValue(new string[] { name }, dataRow, ref tType, ref obj);
				return obj as FndAttribute;
			}
			catch
			{
				return defaultValue;
			}
		}
	}
}
