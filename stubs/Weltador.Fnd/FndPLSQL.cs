// Stand-in for the PL/SQL commands of the maker's Foundation access provider
// (Weltador.Fnd.AccessProvider.PLSQL), which cannot be had here. The commands run on MariaDB in
// sql_mode=ORACLE through MySqlConnector (see FndConnection): a bind variable :name becomes @name,
// a parameter of a select or a user variable of a block's session. Only the members that the
// uplink's code calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using MySqlConnector;
using Weltador.Fnd.Data;

namespace Weltador.Fnd.AccessProvider.PLSQL
{
	public enum FndBindVariableDirection
	{
		IN,
		OUT,
		INOUT
	}

	public class FndBindVariable
	{
		private FndBindVariableDirection mDirection;
		private string mName;
		private FndAttribute mValue;

		public FndBindVariable(FndBindVariableDirection direction, string name, FndAttribute value)
		{
			mDirection = direction;
			mName = name;
			mValue = value;
		}

		public FndBindVariableDirection Direction { get { return mDirection; } }
		public string Name { get { return mName; } }
		public FndAttribute Value { get { return mValue; } set { mValue = value; } }
	}

	public class FndBindVariableCollection : List<FndBindVariable>
	{
		public FndBindVariable this[string name]
		{
			get { return Find(bv => String.Equals(bv.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		public void AddFndNumberVariable(string name, double value, FndBindVariableDirection direction)
		{
			Add(new FndBindVariable(direction, name, new FndNumberAttribute(value)));
		}

		public void AddFndTextVariable(string name, string value, FndBindVariableDirection direction)
		{
			Add(new FndBindVariable(direction, name, new FndTextAttribute(value)));
		}

		public void AddFndTimeStampVariable(string name, DateTime value, FndBindVariableDirection direction)
		{
			Add(new FndBindVariable(direction, name, new FndTimeStampAttribute(value)));
		}

		public void AddFndBinaryVariable(string name, byte[] value, FndBindVariableDirection direction)
		{
			Add(new FndBindVariable(direction, name, new FndBinaryAttribute(value)));
		}
	}

	public class FndPLSQLCommand
	{
		private FndBindVariableCollection mBindVariables = new FndBindVariableCollection();

		public FndPLSQLCommand() { }

		public FndPLSQLCommand(FndConnection connection)
		{
			Connection = connection;
		}

		public FndConnection Connection { get; set; }
		public string CommandText { get; set; }

		public FndBindVariableCollection BindVariables
		{
			get { return mBindVariables; }
		}

		/// <summary>The command text with each :bind as @bind (and a leading "@x :=" as "SET @x =").</summary>
		protected string TranslateText(string text)
		{
			text = Regex.Replace(text, @"(?<![\w:]):(\w+)", m =>
				mBindVariables[m.Groups[1].Value] != null ? "@" + mBindVariables[m.Groups[1].Value].Name : m.Value);
			return Regex.Replace(text, @"(?<![\w@])@(\w+)\s*:=", "SET @$1 =");
		}

		protected static object ToDb(FndAttribute attr)
		{
			return attr == null || attr.IsNull ? DBNull.Value : attr.Value;
		}

		/// <summary>The database value as the value of an attribute of that type.</summary>
		protected static object FromDb(object value, FndAttributeType type)
		{
			if (value == null || value is DBNull)
				return null;
			switch (type)
			{
				case FndAttributeType.NumberAttribute:
					return Convert.ToDouble(value, CultureInfo.InvariantCulture);
				case FndAttributeType.DateAttribute:
				case FndAttributeType.TimeStampAttribute:
					return value is DateTime ? value : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
				case FndAttributeType.BinaryAttribute:
					return value as byte[];
				default:
					return value is byte[] ? System.Text.Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Sets each bind variable as a user variable of the session, runs the block and reads the
		/// variables that are not IN back.
		/// </summary>
		public void ExecuteNonQuery()
		{
			using (MySqlConnection conn = Connection.Open())
			{
				try
				{
					foreach (FndBindVariable bv in mBindVariables)
					{
						MySqlCommand set = new MySqlCommand("SET @" + bv.Name + " = ?", conn);
						set.Parameters.Add(new MySqlParameter { Value = ToDb(bv.Value) });
						set.ExecuteNonQuery();
					}
					new MySqlCommand(TranslateText(CommandText), conn).ExecuteNonQuery();
					List<FndBindVariable> outs = mBindVariables.FindAll(bv => bv.Direction != FndBindVariableDirection.IN);
					if (outs.Count == 0)
						return;
					MySqlCommand get = new MySqlCommand("SELECT " + String.Join(", ", outs.ConvertAll(bv => "@" + bv.Name)), conn);
					using (MySqlDataReader reader = get.ExecuteReader())
					{
						reader.Read();
						for (int i = 0; i < outs.Count; i++)
							outs[i].Value = FndAttribute.Create(outs[i].Value.Type, FromDb(reader.GetValue(i), outs[i].Value.Type));
					}
				}
				catch (MySqlException e)
				{
					throw FndConnection.Translate(e);
				}
			}
		}
	}

	public class FndPLSQLSelectCommand : FndPLSQLCommand
	{
		public FndPLSQLSelectCommand(FndConnection connection) : base(connection) { }

		/// <summary>Rows to pass over before the first one returned.</summary>
		public int SkipRows { get; set; }
		/// <summary>Rows returned at most; 0 for all.</summary>
		public int MaxRows { get; set; }

		/// <summary>Runs the select with the bind variables as parameters; a table of the rows asked for.</summary>
		public FndDataTable ExecuteReader()
		{
			FndDataTable table = new FndDataTable();
			using (MySqlConnection conn = Connection.Open())
			{
				try
				{
					MySqlCommand command = new MySqlCommand(TranslateText(CommandText), conn);
					foreach (FndBindVariable bv in BindVariables)
						command.Parameters.AddWithValue("@" + bv.Name, ToDb(bv.Value));
					using (MySqlDataReader reader = command.ExecuteReader())
					{
						List<FndDataColumn> columns = new List<FndDataColumn>();
						for (int i = 0; i < reader.FieldCount; i++)
						{
							columns.Add(new FndDataColumn(reader.GetName(i), ColumnType(reader.GetFieldType(i), reader.GetDataTypeName(i))));
							table.Columns.Add(columns[i]);
						}
						for (int row = 0; reader.Read() && (MaxRows <= 0 || row < SkipRows + MaxRows); row++)
						{
							if (row < SkipRows)
								continue;
							FndDataRow dataRow = new FndDataRow();
							for (int i = 0; i < columns.Count; i++)
								dataRow[columns[i].Name] = FndAttribute.Create(columns[i].Type, FromDb(reader.GetValue(i), columns[i].Type));
							table.Rows.Add(dataRow);
						}
					}
				}
				catch (MySqlException e)
				{
					throw FndConnection.Translate(e);
				}
			}
			return table;
		}

		private static FndAttributeType ColumnType(Type type, string typeName)
		{
			if (type == typeof(string))
				return FndAttributeType.AlphaAttribute;
			if (type == typeof(byte[]))
				return FndAttributeType.BinaryAttribute;
			if (type == typeof(DateTime))
				return typeName.ToUpperInvariant() == "TIMESTAMP" ? FndAttributeType.TimeStampAttribute : FndAttributeType.DateAttribute;
			if (type.IsPrimitive || type == typeof(decimal))
				return FndAttributeType.NumberAttribute;
			return FndAttributeType.Unknown;
		}
	}
}
