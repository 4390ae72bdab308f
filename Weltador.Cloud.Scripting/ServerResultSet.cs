/*
 * A tabular result set: named, typed columns and a list of rows of values, where a cell may itself
 * be a nested ServerResultSet. Column names map to indexes, and mColumnTypes is indexed in
 * parallel. CreateFrom fills a set from an FndDataTable. ToScript writes a Results block with a
 * "name:type" header and one semicolon-terminated line of quoted values per row. FromScript parses
 * that block back, converting each value by its column's type and recursing for nested Results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Weltador.Fnd.Data;

namespace Weltador.Cloud.Scripting
{
	public class ServerResultSet : ServerBase
	{
		int mColumnCount;
		/// <summary>
		/// Maps each column name to its position. Positions index both mColumnTypes and every row
		/// list.
		/// </summary>
		Dictionary<string, int> mColumnNames;
		List<Type> mColumnTypes;
		List<List<object>> mRowset;

		#region Properties

		public int ColumnCount
		{
			get { return mColumnCount; }
		}

		public int RowCount
		{
			get { return mRowset.Count; }
		}

		public Dictionary<string, int> ColumnNames
		{
			get { return mColumnNames; }
		}

		public List<List<object>> Rowset
		{
			get { return mRowset; }
		}

		public List<object> this[int i]
		{
			get { return mRowset[i]; }
		}

		/// <summary>
		/// Returns -1 for an unknown name.
		/// </summary>
		public int GetColumnIndex(string columnName)
		{
			int index;
			if (mColumnNames.TryGetValue(columnName, out index))
			{
				return index;
			}
			return -1;
		}

		public Type GetColumnType(int columnIndex)
		{
			// Returns null rather than throwing when the index is out of range.
			if (columnIndex < 0 || columnIndex >= mColumnCount)
			{
				return null;
			}
			return mColumnTypes[columnIndex];
		}

		public object this[int rowNo, int columnIndex]
		{
			get { return mRowset[rowNo][columnIndex]; }
		}

		public object this[int rowNo, string columnName]
		{
			get
			{
				// An unknown column reads as null, but a row number out of range still throws.
				if (!mColumnNames.ContainsKey(columnName))
				{
					return null;
				}
				return mRowset[rowNo][mColumnNames[columnName]];
			}
			set
			{
				if (!mColumnNames.ContainsKey(columnName))
				{
					return;
				}

				var row = mRowset[rowNo];

				// If the row is too short, it is padded with nulls up to the column's index, and
				// the value is then inserted at that index, which appends it. For example, with a
				// 1-cell row and column index 3, two nulls bring the count to 3 and the value
				// becomes cell 3. Unknown columns are ignored silently.
				if (row != null && row.Count > mColumnNames[columnName])
				{
					row[mColumnNames[columnName]] = value;
				}
				else
				{
					if (row == null)
					{
						row = mRowset[rowNo] = new List<object>();
					}
					while (row.Count < mColumnNames[columnName])
					{
						row.Add(null);
					}
					row.Insert(mColumnNames[columnName], value);
				}
			}
		}

		#endregion

		public ServerResultSet()
		{
			mColumnNames = new Dictionary<string, int>();
			mColumnTypes = new List<Type>();
			mRowset = new List<List<object>>();
		}

		public static ServerResultSet CreateFrom(FndDataTable table)
		{
			return CreateFrom(table, 0, table.Rows.Count);
		}
		public void SetConstantValues(Dictionary<string, string> constantColumns)
		{
			// Writes each constant into every existing row through the name indexer, so names that
			// are not columns are skipped.
			foreach (var kv in constantColumns)
			{
				for (int i = 0; i < mRowset.Count; i++)
				{
					this[i, kv.Key] = kv.Value;
				}
			}
		}

		public static ServerResultSet CreateFrom(FndDataTable table, int startRow, int endRow)
		{
			ServerResultSet rs = new ServerResultSet();
			rs.mColumnNames = new Dictionary<string, int>();
			rs.mRowset = new List<List<object>>();

			// The TEXT_ID$ column is removed from the caller's table itself, not just left out of
			// the result.
			PropertyDescriptor pd = table.Columns.Find("TEXT_ID$", false);
			if (pd != null)
			{
				table.Columns.Remove(pd);
			}

			rs.mColumnCount = table.Columns.Count;
			for (int i = 0; i < rs.mColumnCount; i++)
			{
				rs.mColumnNames[table.Columns[i].Name] = i;
				rs.mColumnTypes.Add(TypeConverter.GetClientType(table.Columns[i]));
			}

			// startRow is inclusive and endRow exclusive, clamped to the table's row count. For
			// example, with 10 rows, start 8 and end 20 copy rows 8 and 9. A startRow past the
			// count copies no rows.
			if (startRow <= table.Rows.Count)
			{
				if (endRow > table.Rows.Count)
				{
					endRow = table.Rows.Count;
				}

				for (int i = startRow; i < endRow; i++)
				{
					rs.mRowset.Add(new List<object>());
					for (int j = 0; j < rs.mColumnCount; j++)
					{
						// Rows are stored from index 0, so the result's row i - startRow holds the
						// table's row i.
						rs.mRowset[(i - startRow)].Add(TypeConverter.Convert(table.Rows[i][j]));
					}
				}
			}
			return rs;
		}

		#region ICloudScript Members

		public override string ToScript(bool debugOutput)
		{
			StringWriter sw = new StringWriter();
			sw.WriteLine("\t\tResults");
			sw.WriteLine("\t\t{");
			sw.Write("\t\t\t");

			string space = "";
			Dictionary<int, string> indexToNames = new Dictionary<int, string>();

			// The index-to-name map lets the header list columns in positional order. Any index
			// without a name is written as "Unknown" followed by the index.
			foreach (var kvp in mColumnNames)
			{
				indexToNames[kvp.Value] = kvp.Key;
			}

			for (int i = 0; i < mColumnNames.Count; i++)
			{
				string name;
				if (!indexToNames.TryGetValue(i, out name))
				{
					name = "Unknown" + i.ToString(CultureInfo.InvariantCulture);
				}
				var clientType = TypeConverter.GetTypeLexeme(mColumnTypes[i]);
				sw.Write(space + name + ":" + clientType);
				space = " ";
			}
			// A set with no columns still emits an empty header line.
			if (mColumnNames.Count > 0)
			{
				sw.WriteLine(";");
			}
			else
			{
				sw.WriteLine("");
			}

			foreach (var row in mRowset)
			{
				space = "";
				sw.Write("\t\t\t");
				foreach (var col in row)
				{
					if (col == null)
					{
						// A null cell is written as an empty quoted string.
						sw.Write(space + "\"\"");
					}
					else if (col is ServerResultSet)
					{
						// A nested set is collapsed onto one line: it is trimmed, its tabs are
						// removed and its newlines become spaces.
						var s = (col as ServerResultSet).ToScript(false);
						s = s.Trim();
						s = s.Replace("\t", "");
						s = s.Replace(Environment.NewLine, " ");
						sw.Write(space + s);
					}
					else if (col is string)
					{
						var s = col as string;
						// Strings are URL-encoded except in debug output.
						sw.Write(space + "\"" + (debugOutput ? s : ScriptUtils.UrlEncode(s)) + "\"");
					}
					else
					{
						sw.Write(space + "\"" + TypeConverter.Convert(col, debugOutput) + "\"");
					}
					space = " ";
				}
				sw.WriteLine(";");
			}
			sw.WriteLine("\t\t}");
			return sw.ToString();
		}

		#endregion

		public static new ServerResultSet FromScript(ILex lex)
		{
			ServerResultSet rs = new ServerResultSet();
			// The caller has already consumed the Results token, so the next token must be the
			// opening brace.
			rs.ExpectToken(lex, Lex.TOKEN_OBRACE);

			int token = 0;
			int columns = 0;

			token = lex.GetNextToken();

			while (token != Lex.TOKEN_SEMICOLON)
			{
				// A closing brace before any header semicolon ends the set with no rows.
				if (token == Lex.TOKEN_CBRACE)
				{
					rs.mColumnCount = columns;
					return rs;
				}

				var name = lex.Value;
				rs.ExpectToken(lex, Lex.TOKEN_COLONSEP);


				// Dictionary.Add throws on a duplicate column name.
				rs.mColumnNames.Add(name, columns);
				token = lex.GetNextToken();
				// The token after the colon is the type, and its text picks the column's client
				// type.
				rs.mColumnTypes.Add(TypeConverter.GetClientType(lex.Value));

				columns++;
				token = lex.GetNextToken();
			}

			rs.mColumnCount = columns;

			columns = 0;
			int rowIndex = 0;
			token = lex.GetNextToken();
			while (token != Lex.TOKEN_CBRACE)
			{
				rs.mRowset.Add(new List<object>());

				while (token != Lex.TOKEN_SEMICOLON)
				{
					var data = lex.Value;
					if (token == Lex.TOKEN_QDATA)
					{
						string val = ScriptUtils.LitFromQuotedLit(data);

						// The value's position in the row selects its column type.
						Type t = rs.mColumnTypes[columns];
						object cv;
						// URL-encoded types are only decoded here. All other types go through
						// TypeConverter.
						if (TypeConverter.IsUrlEncodedType(t))
						{
							cv = ScriptUtils.UrlDecode(val);
						}
						else
						{
							cv = TypeConverter.Convert(val, t);
						}
						rs.mRowset[rowIndex].Add(cv);
					}
					else if (token == Lex.TOK_RESULTS)
					{
						// A nested Results value parses recursively, consuming through its own
						// closing brace.
						var subrs = ServerResultSet.FromScript(lex);
						rs.mRowset[rowIndex].Add(subrs);
					}
					else
					{
						throw new ScriptParseException("Unexpected datum value near " + lex.GetSnippet(30));
					}
					token = lex.GetNextToken();
					columns++;
				}
				token = lex.GetNextToken();
				rowIndex++;
				columns = 0;
			}

			if (token != Lex.TOKEN_CBRACE)
			{
				throw new ScriptParseException("Error: in [ServerResultSet] Unexpected token near: " + lex.GetSnippet(30));
			}

			return rs;
		}

		public void AddColumn(String name)
		{
			// Duplicate names are rejected so that name-to-index lookups stay one-to-one.
			if (mColumnNames.ContainsKey(name))
			{
				throw new ArgumentException(string.Format("A column with the name {0} already exists.", name));
			}

			var i = mColumnNames.Count;
			mColumnNames[name] = i;
			// New columns are typed as nested result sets and take the next index. Existing rows
			// are not extended. The name indexer's setter pads them when a value is written.
			mColumnTypes.Add(typeof (ServerResultSet));
			mColumnCount++;
		}
		
		public void Clear()
		{
			mRowset.Clear();
			mColumnNames.Clear();
			mColumnTypes.Clear();
			mColumnCount = 0;
		}

	}
}
