// Stand-in for the System.Data.OleDb types that Objects/Database.cs and Objects/DataReader.cs use,
// compiled into NorteTo.exe where there is no OLE DB and no FoxPro provider (Mono). The data source
// of the connection string is opened as a SQLite database file through Mono.Data.Sqlite; the
// program's FoxPro SQL is translated by FoxPro.Translate. Only the members the program calls.
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection : IDisposable
	{
		internal SqliteConnection sqlite;
		private readonly string dataSource;

		public OleDbConnection(string connectionString)
		{
			dataSource = Regex.Match(connectionString, @"data source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Replace('\\', Path.DirectorySeparatorChar);
		}

		public ConnectionState State
		{
			get { return sqlite == null ? ConnectionState.Closed : sqlite.State; }
		}

		/// <summary>
		/// A database file that doesn't exist yet is made from the script beside it (Shop.sql),
		/// whose statements end with a semicolon at the end of a line.
		/// </summary>
		public void Open()
		{
			bool create = !File.Exists(dataSource);
			string script = Path.Combine(Path.GetDirectoryName(dataSource), Path.GetFileNameWithoutExtension(dataSource) + ".sql");
			if (create && !File.Exists(script))
				throw new OleDbException("Database " + dataSource + " not found");
			FoxPro.Register();
			sqlite = new SqliteConnection("Data Source=" + dataSource);
			sqlite.Open();
			if (create)
			{
				foreach (string statement in Regex.Split(File.ReadAllText(script), @";\s*$", RegexOptions.Multiline))
				{
					if (statement.Trim().Length > 0)
						new OleDbCommand(statement, this).ExecuteReader().Close();
				}
			}
		}

		public void Close()
		{
			if (sqlite != null)
				sqlite.Close();
		}

		public void Dispose()
		{
			if (sqlite != null)
				sqlite.Dispose();
			sqlite = null;
		}
	}

	public class OleDbException : Exception
	{
		public OleDbException(string message) : base(message)
		{
		}
	}

	public class OleDbParameter
	{
		public object Value;
	}

	public class OleDbParameterCollection : List<OleDbParameter>
	{
		public new OleDbParameter Add(OleDbParameter parameter)
		{
			base.Add(parameter);
			return parameter;
		}
	}

	public class OleDbCommand
	{
		private readonly string sql;
		private readonly OleDbConnection connection;
		public readonly OleDbParameterCollection Parameters = new OleDbParameterCollection();

		public OleDbCommand(string sql, OleDbConnection connection)
		{
			this.sql = sql;
			this.connection = connection;
		}

		public OleDbParameter CreateParameter()
		{
			return new OleDbParameter();
		}

		internal SqliteCommand ToSqlite()
		{
			var values = new List<object>();
			foreach (OleDbParameter p in Parameters)
				values.Add(p.Value);
			var command = new SqliteCommand(FoxPro.Translate(sql, values), connection.sqlite);
			foreach (object value in values)
				command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
			return command;
		}

		public OleDbDataReader ExecuteReader()
		{
			var command = ToSqlite();
			try
			{
				return new OleDbDataReader(command.ExecuteReader());
			}
			catch (SqliteException e)
			{
				throw new OleDbException(e.Message + " in: " + command.CommandText);
			}
		}
	}

	/// <summary>
	/// Hands on to the SQLite reader; names come back in lower case and the typed getters convert,
	/// as the FoxPro provider's do.
	/// </summary>
	public class OleDbDataReader : IDisposable
	{
		private readonly SqliteDataReader reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public int FieldCount { get { return reader.FieldCount; } }
		public bool HasRows { get { return reader.HasRows; } }
		public bool IsClosed { get { return reader.IsClosed; } }
		public int RecordsAffected { get { return reader.RecordsAffected; } }
		public bool Read() { return reader.Read(); }
		public void Close() { reader.Close(); }
		public void Dispose() { reader.Dispose(); }
		public string GetName(int i) { return reader.GetName(i).ToLowerInvariant(); }
		public int GetOrdinal(string name) { return reader.GetOrdinal(name); }
		public bool IsDBNull(int i) { return reader.IsDBNull(i); }
		public Type GetFieldType(int i) { return reader.GetFieldType(i); }
		public object GetValue(int i) { return reader.GetValue(i); }
		public int GetInt32(int i) { return Convert.ToInt32(reader.GetValue(i)); }
		public bool GetBoolean(int i) { return Convert.ToBoolean(reader.GetValue(i)); }
		public DateTime GetDateTime(int i) { return Convert.ToDateTime(reader.GetValue(i)); }
		public float GetFloat(int i) { return Convert.ToSingle(reader.GetValue(i)); }
		public decimal GetDecimal(int i) { return Convert.ToDecimal(reader.GetValue(i)); }
	}

	public class OleDbDataAdapter
	{
		private readonly OleDbCommand command;

		public OleDbDataAdapter(OleDbCommand command)
		{
			this.command = command;
		}

		public int Fill(DataSet dataSet)
		{
			using (var adapter = new SqliteDataAdapter(command.ToSqlite()))
				return adapter.Fill(dataSet);
		}
	}
}
