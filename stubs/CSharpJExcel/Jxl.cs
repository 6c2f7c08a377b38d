// Stand-in for the CSharpJExcel spreadsheet reader (namespace CSharpJExcel.Jxl): only the members
// that BackOfficeXLS calls. The workbook is read through the NuGet package ExcelDataReader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CSharpJExcel.Jxl.Read.Biff;
using ExcelDataReader;

namespace CSharpJExcel.Jxl
{
	public class Workbook
	{
		private Sheet[] sheets;

		public static Workbook getWorkbook(FileInfo file)
		{
			var sheets = new List<Sheet>();
			using (var stream = file.OpenRead())
			using (var reader = ExcelReaderFactory.CreateReader(stream))
			{
				do
				{
					var rows = new List<object[]>();
					while (reader.Read())
					{
						var row = new object[reader.FieldCount];
						for (int i = 0; i < row.Length; i++)
							row[i] = reader.GetValue(i);
						rows.Add(row);
					}
					sheets.Add(new Sheet(rows));
				} while (reader.NextResult());
			}
			return new Workbook { sheets = sheets.ToArray() };
		}

		public Sheet[] getSheets()
		{
			return sheets;
		}

		public void close()
		{
			sheets = null;
		}
	}

	public class Sheet
	{
		private readonly List<object[]> rows;
		private readonly int columns;

		internal Sheet(List<object[]> rows)
		{
			this.rows = rows;
			foreach (var row in rows)
				columns = Math.Max(columns, row.Length);
		}

		public int getRows()
		{
			return rows.Count;
		}

		public int getColumns()
		{
			return columns;
		}

		/// <summary>
		/// A numeric cell is a NumberRecord; an empty or missing cell is null.
		/// </summary>
		public Cell getCell(int column, int row)
		{
			object value = column < rows[row].Length ? rows[row][column] : null;
			// An empty or missing cell gives null in this stub, whereas CSharpJExcel, like
			// JExcelAPI, gives an empty cell whose contents are an empty string.
			if (value == null || value is DBNull)
				return null;
			if (value is double)
				return new NumberRecord((double)value);
			if (value is bool)
				return new Cell(((bool)value) ? "true" : "false");
			if (value is DateTime)
				return new Cell(((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
			return new Cell(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}

	public class Cell
	{
		private readonly string contents;

		public Cell(string contents)
		{
			this.contents = contents;
		}

		public string getContents()
		{
			return contents;
		}
	}
}
