// Stand-in part of stubs/OleDb: turns the program's FoxPro SQL into SQLite SQL, and gives SQLite
// the FoxPro functions it lacks; + joins strings, as in FoxPro, unless a number follows. Character columns ignore trailing blanks (COLLATE RTRIM), as
// FoxPro's fixed-width fields do.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal static class FoxPro
	{
		private static readonly Regex token = new Regex(@"\s+|'(?:[^']|'')*'|\[[^\]]*\]|""[^""]*""|\.[TtFf]\.|[A-Za-z_][A-Za-z0-9_]*|\d+(?:\.\d+)?|!=|<>|<=|>=|==|.", RegexOptions.Singleline);
		// A column of CREATE TABLE with a FoxPro type letter: name C(25), name N(10,2), name L ...
		private static readonly Regex column = new Regex(@"([(,]\s*)(\w+)\s+([CIMLNTDcimlntd])\b(\s*\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?");
		private static bool registered;

		public static void Register()
		{
			if (registered) return;
			SqliteFunction.RegisterFunction(typeof(Empty));
			SqliteFunction.RegisterFunction(typeof(Padr));
			SqliteFunction.RegisterFunction(typeof(Contains));
			registered = true;
		}

		/// <summary>
		/// Translates one statement. Parameters are positional and, as with OLE DB, stand for values
		/// only, never for a table name; DATETIME() becomes a value.
		/// </summary>
		public static string Translate(string sql, List<object> values)
		{
			if (Regex.IsMatch(sql, @"^\s*CREATE\s+TABLE", RegexOptions.IgnoreCase))
				sql = column.Replace(sql, m => m.Groups[1].Value + m.Groups[2].Value + " " + ColumnType(m));
			var input = new List<object>(values);
			values.Clear();
			var output = new List<string>();
			MatchCollection tokens = token.Matches(sql);
			for (int i = 0; i < tokens.Count; i++)
			{
				string t = tokens[i].Value;
				string before = Previous(output).ToUpperInvariant();
				string upper = t.ToUpperInvariant();
				bool tableName = before == "FROM" || before == "JOIN" || before == "UPDATE" || before == "INTO";
				if (t == "?")
				{
					values.Add(input[0]);
					input.RemoveAt(0);
				}
				else if (upper == ".T." || upper == ".F.")
					t = upper == ".T." ? "1" : "0";
				else if (t == "!")
					t = " NOT ";
				else if (t == "$")
					t = " MATCH ";
				else if (t == "+" && !Regex.IsMatch(sql.Substring(tokens[i].Index + 1), @"^\s*\d"))
					t = "||";
				else if (t.StartsWith("["))
					t = tableName ? "\"" + t.Substring(1, t.Length - 2) + "\"" : "'" + t.Substring(1, t.Length - 2).Replace("'", "''") + "'";
				else if (upper == "TABLE" && before != "CREATE" && before != "DROP")
					t = "\"table\"";
				else if (upper == "DESC" && before == "AS")
					t = "\"desc\"";
				else if (upper == "ALLTRIM")
					t = "TRIM";
				else if (upper == "CHR")
					t = "CHAR";
				else if (upper == "DATETIME" && Regex.IsMatch(sql.Substring(tokens[i].Index + t.Length), @"^\s*\(\s*\)"))
				{
					values.Add(DateTime.Now);
					t = "?";
					while (tokens[i].Value != ")") i++;
				}
				output.Add(t);
			}
			return OrderByLast(output);
		}

		private static string Previous(List<string> output)
		{
			for (int i = output.Count - 1; i >= 0; i--)
				if (output[i].Trim().Length > 0) return output[i].Trim();
			return "";
		}

		/// <summary>
		/// FoxPro takes ORDER BY before WHERE; SQLite wants the WHERE clause first.
		/// </summary>
		private static string OrderByLast(List<string> output)
		{
			int depth = 0, order = -1, where = -1;
			for (int i = 0; i < output.Count; i++)
			{
				if (output[i] == "(") depth++;
				if (output[i] == ")") depth--;
				if (depth != 0) continue;
				if (output[i].ToUpperInvariant() == "ORDER") order = i;
				if (output[i].ToUpperInvariant() == "WHERE" && order >= 0) where = i;
			}
			var sql = new StringBuilder();
			if (where > order && order >= 0)
			{
				sql.Append(string.Concat(output.GetRange(0, order)));
				sql.Append(string.Concat(output.GetRange(where, output.Count - where))).Append(' ');
				sql.Append(string.Concat(output.GetRange(order, where - order)));
			}
			else
				sql.Append(string.Concat(output));
			return sql.ToString();
		}

		/// <summary>
		/// FoxPro type letters as the types Mono.Data.Sqlite reads back as String, Int32, Boolean,
		/// Decimal and DateTime, with FoxPro's blank values as defaults.
		/// </summary>
		private static string ColumnType(Match m)
		{
			switch (char.ToUpperInvariant(m.Groups[3].Value[0]))
			{
				case 'C': return "CHAR(" + m.Groups[5].Value + ") COLLATE RTRIM NOT NULL DEFAULT ''";
				case 'M': return "MEMO COLLATE RTRIM NOT NULL DEFAULT ''";
				case 'I': return "INT NOT NULL DEFAULT 0";
				case 'L': return "LOGICAL NOT NULL DEFAULT 0";
				case 'N': return "NUMERIC(" + m.Groups[5].Value + "," + (m.Groups[6].Value == "" ? "0" : m.Groups[6].Value) + ") NOT NULL DEFAULT 0";
				case 'D': return "DATE NOT NULL DEFAULT '1899-12-30 00:00:00'";
				default: return "DATETIME NOT NULL DEFAULT '1899-12-30 00:00:00'";
			}
		}

		private static bool IsEmpty(object value)
		{
			if (value == null || value is DBNull) return true;
			if (value is string) return ((string)value).Trim().Length == 0;
			if (value is DateTime) return ((DateTime)value).Year < 1900;
			return Convert.ToDecimal(value, CultureInfo.InvariantCulture) == 0;
		}

		[SqliteFunction(Name = "EMPTY", Arguments = 1, FuncType = FunctionType.Scalar)]
		private class Empty : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				return IsEmpty(args[0]);
			}
		}

		/// <summary>
		/// PADR(x,n): x cut to n characters; the padding blanks are left off, since comparisons
		/// ignore trailing blanks.
		/// </summary>
		[SqliteFunction(Name = "PADR", Arguments = 2, FuncType = FunctionType.Scalar)]
		private class Padr : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				string s = Convert.ToString(args[0], CultureInfo.InvariantCulture);
				int n = Convert.ToInt32(args[1]);
				return (s.Length > n ? s.Substring(0, n) : s).TrimEnd();
			}
		}

		/// <summary>
		/// FoxPro's x $ y (x is contained in y), written as x MATCH y, which SQLite calls as
		/// match(y, x).
		/// </summary>
		[SqliteFunction(Name = "MATCH", Arguments = 2, FuncType = FunctionType.Scalar)]
		private class Contains : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				return Convert.ToString(args[0]).Contains(Convert.ToString(args[1]));
			}
		}
	}
}
