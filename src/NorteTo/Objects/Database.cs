/*
 * Wraps one OleDb connection and provides helpers that build SQL text, bind arguments as
 * positional "?" parameters and turn results into XML documents, DataSets, single values or
 * FieldValueCollection dictionaries. OpenConnection and CloseConnection share a counter, so nested
 * callers reuse one physical connection, and every query helper expects that connection to be
 * open. Key generation keeps a counter row per table in a keys table and checks it against the
 * data table. Write helpers map XML nodes to typed collections through the table schema, then to
 * INSERT or UPDATE statements.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using MelriNor.Xml;
using NorteTo;

namespace NorteTo.Objects
{
	public class Database : IDisposable
	{
		protected string connectionString;
		protected OleDbConnection connection;
		protected bool connectionOpen;

		/// <summary>
		/// Number of unmatched OpenConnection calls; the connection is released only when this
		/// reaches zero.
		/// </summary>
		int ConnectionCounter;

		public Database()
		{
		}

		~Database()
		{
			// Unbalanced opens and closes are reported; throwing here would end the process.
			if (ConnectionCounter > 0)
				System.Diagnostics.Trace.WriteLine("Database connection not closed");
		}
		
		public Database(string ConnectionString)
		{
			connectionString = ConnectionString;
		}

		public bool OpenConnection()
		{
			// Counted before the early return so each call, nested or not, needs exactly one
			// CloseConnection.
			ConnectionCounter++;
			
			if (connectionOpen)
				return true;

			try
			{
				connection = new OleDbConnection(connectionString);
				connection.Open();

				connectionOpen = true;
				return true;
			}
			catch (Exception e)
			{
				// Undoes the count so a failed open does not require a matching close.
				ConnectionCounter--;
				throw e;
			}
		}

		public void CloseConnection()
		{
			// After two opens, the first close leaves the counter at 1 and returns; the second
			// brings it to 0 and releases the connection.
			ConnectionCounter--;

			if (ConnectionCounter > 0)
				return;
			
			if (!connectionOpen)
				return;
			
			if (connection == null)
				return;

			if (connection.State != System.Data.ConnectionState.Closed)
			{
				connection.Close();
			}
			connectionOpen = false;
			connection.Dispose();
			connection = null;
		}

		/// <summary>
		/// The n-th argument fills the n-th "?" because OleDb binds unnamed parameters by position.
		/// The caller must close the returned reader, usually through the static Close.
		/// </summary>
		public DataReader Query(string sql, params object[] arguments)
		{
			OleDbCommand command = new OleDbCommand(sql, connection);
			
			for (int i = 0; i < arguments.Length; i++)
			{
				OleDbParameter p = command.CreateParameter();
				command.Parameters.Add(p).Value = arguments[i];
			}

			OleDbDataReader dr = command.ExecuteReader();

			return new DataReader(dr);
		}

		/// <summary>
		/// Runs the statement and closes its reader at once; used for INSERT and UPDATE, whose
		/// result is not read.
		/// </summary>
		public int QueryScalar(string sql, params object[] arguments)
		{
			Close(Query(sql, arguments));
			return 0;
		}

		/// <summary>
		/// The adapter reads every row into a new DataSet, so no reader is left open.
		/// </summary>
		public DataSet QueryDS(string sql, params object[] arguments)
		{
			OleDbCommand command = new OleDbCommand(sql, connection);

			for (int i = 0; i < arguments.Length; i++)
			{
				OleDbParameter p = command.CreateParameter();
				command.Parameters.Add(p).Value = arguments[i];
			}
			OleDbDataAdapter DA = new OleDbDataAdapter(command);
			DataSet DS = new DataSet();
			DA.Fill(DS);
			return DS;
		}

		/// <summary>
		/// Gives one &lt;rec&gt; per row with one child per column holding its text; with no rows
		/// the document stays as the bare &lt;result/&gt;.
		/// </summary>
		public Document QueryXML(string sql, params object[] arguments)
		{
			Document doc = new Document("<result/>");
			DataReader dr = Query(sql, arguments);

			if (HasResults(dr))
			{
				Node root = doc.SelectSingleNode("result");
				while (dr.Read())
				{
					Node rec = doc.CreateElement("rec");
					for (int i = 0; i < dr.FieldCount; i++)
					{
						rec.AppendChild(dr.FieldName[i], dr.ValueString[i]);
					}
					root.AppendChild(rec);
				}
			}
			Close(dr);

			return doc;
		}

		// geef database record met gewenste velden terug in XML <result> <rec><listprice/><price/></rec></result>
		public Document EmptyRecordXML(string table)
		{
			// The always-false condition returns no rows but still exposes the column names.
			DataReader dr = Query("SELECT * FROM " + table + " WHERE 0=1");
			
			Document d = new Document("<result/>");
			Node root = d.SelectSingleNode("result");
			Node rec = d.CreateElement("rec");
			for (int i = 0; i < dr.FieldCount; i++)
				rec.AppendChild(dr.FieldName[i], "");
			root.AppendChild(rec);

			Close(dr);
			return d;
		}


		public int newID(string table)
		{
			return newID(table, "iid");
		}
		public int GetLastAutoIncValue()
		{
			int k = 0;

			DataReader dr = Query("GETAUTOINCVALUE(0)");

			if (HasResults(dr))
			{
				dr.Read();
				k = dr.ValueInt[0];
			}

			Close(dr);

			return k;
		}

		public int newID(string table, string field)
		{
			return newID("keys", table, field);
		}

		// geef juiste numeriek getal terug per gegeven tabel.key-veld moet in keys database staan
		public int newID(string keytable, string table, string field)
		{
			// A table without a row in keytable starts at 1 and gets a new row at the end;
			// otherwise the stored key plus one is the candidate.
			int iID = 1;
			bool bInsert = true;

			DataReader dr = Query("SELECT key FROM " + keytable + " WHERE table=?", table);
			if (HasResults(dr))
			{
				dr.Read();
				iID = dr.ValueInt["key"] + 1;
				bInsert = false;
			}
			Close(dr);

			// A non-positive or already used candidate is replaced by MAX(field)+1: stored key 41
			// gives 42, and if 42 exists while MAX is 57 the result is 58. On an empty table MAX
			// is NULL and the candidate stays.
			if (iID <= 0 || CountRecords(table, field + "=?", iID) > 0)
			{
				dr = Query("SELECT MAX(" + field + ") FROM " + table);
				if (HasResults(dr))
				{
					dr.Read();
					if (!dr.Value.IsNull(0))
						iID = dr.ValueInt[0] + 1;
				}
				Close(dr);
			}


			// Stores the chosen value so the next call continues from it.
			if (bInsert)
			{
				dr = Query("INSERT INTO " + keytable + " (table, key) VALUES (?,?)", table, iID);
				if (!dr.IsClosed)
					dr.Close();
			}
			else
			{
				dr = Query("UPDATE " + keytable + " SET key=? WHERE table=?", iID, table);
				if (!dr.IsClosed)
					dr.Close();
			}

			return iID;
		}

		// geef juiste numeriek getal terug per gegeven tabel.key-veld moet in keys database staan
		// andere keytabel en andere tabelveld combinatie
		public int newKeyID(string keytable, string key)
		{
			// Unlike newID, the value is not checked against a data table; a missing row gives 1.
			int iID = 0;
			bool bInsert = true;

			DataReader dr = Query("SELECT key FROM " + keytable + " WHERE table=?", key);
			if (HasResults(dr))
			{
				dr.Read();
				iID = dr.ValueInt["key"] + 1;
				bInsert = false;
			}
			Close(dr);

			if (iID <= 0)
				iID = 1;

			if (bInsert)
			{
				dr = Query("INSERT INTO " + keytable + " (table, key) VALUES (?,?)", key, iID);
				if (!dr.IsClosed)
					dr.Close();
			}
			else
			{
				dr = Query("UPDATE " + keytable + " SET key=? WHERE table=?", iID, key);
				if (!dr.IsClosed)
					dr.Close();
			}

			return iID;
		}

		// tel aantal objecten in gegeven tabel
		public int CountRecords(string table)
		{
			return CountRecords(table, "");
		}

		// tel aantal objecten in gegeven tabel
		public int CountRecords(string table, string where, params object[] arguments)
		{
			int i = 0;

			// An empty where drops the WHERE keyword; no row or a NULL count gives 0.
			DataReader dr = Query("SELECT COUNT(*) FROM " + table + (where != "" ? " WHERE " : "") + where, arguments);
			if (HasResults(dr))
			{
				dr.Read();
				if (!dr.Value.IsNull(0))
					i = Convert.ToInt32(dr.ValueDecimal[0]);
			}
			Close(dr);

			return i;
		}

		// geef int waarde terug
		public int GetValueInt(string Table, string Field, string Where, params object[] Arguments)
		{
			int i = 0; // standaardretour waarde is 0

			DataReader dr = Query("SELECT " + Field + " FROM " + Table + " WHERE " + Where, Arguments);
			if (HasResults(dr))
			{
				dr.Read();

				// NULL yields -1, distinguishing it from the 0 returned when no row matches.
				if (dr.Value.IsNull(0))
					i = -1;
				else
					i = dr.ValueInt[0];
			}
			Close(dr);

			return i;
		}

		// geef string waarde terug
		public string GetValueString(string Table, string Field, string Where, params object[] Arguments)
		{
			string s = "";

			DataReader dr = Query("SELECT " + Field + " FROM " + Table + " WHERE " + Where, Arguments);
			if (HasResults(dr))
			{
				dr.Read();
				s = dr.ValueString[0];
			}
			Close(dr);

			return s;
		}

		// geef bool waarde terug
		public bool GetValueBool(string Table, string Field, string Where, params object[] Arguments)
		{
			bool b = false;

			DataReader dr = Query("SELECT " + Field + " FROM " + Table + " WHERE " + Where, Arguments);
			if (HasResults(dr))
			{
				dr.Read();
				b = dr.ValueBool[0];
			}
			Close(dr);

			return b;
		}

		public FieldValueCollection GetRecordFVC(string table, string fields, string where, params object[] Arguments)
		{
			FieldValueCollection fvc = null;

			// Returns null when no row matches, so callers must test before indexing.
			DataReader dr = Query("SELECT " + fields + " FROM [" + table + "] WHERE " + where, Arguments);
			if (HasResults(dr))
			{
				dr.Read();
				fvc = GetRecordFVC(dr);
			}
			Close(dr);

			return fvc;
		}

		/// <summary>
		/// Reads the current row, so Read must already have been called; string columns are
		/// trimmed, other values kept as returned.
		/// </summary>
		public FieldValueCollection GetRecordFVC(DataReader dr)
		{
			FieldValueCollection fvc = new FieldValueCollection();
			for (int i = 0; i < dr.FieldCount; i++)
			{
				if (dr.FieldType[i].ToString().ToLower() == "system.string")
				{
					fvc[dr.FieldName[i]] = dr.ValueString[i].Trim();
				}
				else
				{
					fvc[dr.FieldName[i]] = dr.Value[i];
				}
			}
			return fvc;
		}


		// Update dataveld met de data in een node
		// De node heeft direct onder zich de velden die geupdate moeten worden
		public void Update(string table, int iID, Node data)
		{
			Update(table, iID, XmlNodeToFVC(table, data));
		}
		public void Update(string table, int iID, FieldValueCollection fields)
		{
			// Maak de query string aan
			// Ook elk veld uit het pad eraan toevoegen
			List<object> arguments = new List<object>();

			// An id of 0 inserts a new record; its iid comes from newID(table) and is written into
			// the caller's collection.
			if (iID == 0)
			{
				fields["iid"] = newID(table);
				Insert(table, fields);
			}
			else
			{
				string sql = "UPDATE " + table + " SET ";

				// Arguments are added in the order of the "field=?" pairs, with the id last for
				// the WHERE clause, to match positional binding.
				foreach (string field in fields.Keys)
				{
					sql = sql + field + "=?,";
					arguments.Add(fields[field]);
				}
				sql = sql.Substring(0, sql.Length - 1);

				sql += " WHERE iid=?";
				arguments.Add(iID);

				QueryScalar(sql, arguments.ToArray());
			}
		}


		/// <summary>
		/// Keys a and b give "INSERT INTO t (a,b) VALUES (?,?)"; Substring(1) drops the leading
		/// comma, so an empty collection makes it throw.
		/// </summary>
		public void Insert(string table, FieldValueCollection fvc)
		{
			List<object> arguments = new List<object>();
			string fieldnames = "";
			string values = "";
			foreach (string field in fvc.Keys)
			{
				fieldnames += "," + field;
				values += ",?";
				arguments.Add(fvc[field]);
			}

			string sql = "INSERT INTO " + table + " (" + fieldnames.Substring(1) + ") VALUES (" + values.Substring(1) + ")";
			QueryScalar(sql, arguments.ToArray());
		}

		public void Insert(string table, Node data)
		{
			Insert(table, XmlNodeToFVC(table, data));
		}

		/// <summary>
		/// Columns without a matching child element, and empty date or decimal text, are left out,
		/// so an update leaves those columns untouched; children with no matching column are
		/// ignored.
		/// </summary>
		public FieldValueCollection XmlNodeToFVC(string table, Node data)
		{
			DataReader dr = Query("SELECT * FROM " + table + " WHERE 0=1");
			FieldValueCollection fvc = new FieldValueCollection();
			Node node;

			// Voor elk veld worden alle relevante gegevens uit het XML verzameld.
			foreach (string s in dr.FieldName)
			{
				node = data.SelectSingleNode(s);
				if (node != null)
				{
					string dt = dr.FieldType[s].ToString();
					switch (dt)
					{
						case "System.Int32":
							fvc[s] = Helpers.Misc.StringToInt(node.Text);
							break;
						case "System.Boolean":
							// Only the exact text "true" gives true; "True" or "1" give false.
							fvc[s] = node.Text == "true" ? true : false;
							break;
						case "System.DateTime":
							if (node.Text == "")
								continue;
							fvc[s] = MelriNor.Xml.Utils.XmlDateToDateTime(node.Text);
							break;
						case "System.Decimal":
							if (node.Text == "")
								continue;

							fvc[s] = Helpers.Misc.StringToDecimal(node.Text);
							break;
						default:
							fvc[s] = node.Text;
							break;
					}
				}
			}
			dr.Close();

			return fvc;
		}


		// Compares all fields in both collections ignoring all fields that aren't present in the first one. All fields must exist in both collections.
		public bool CompareFVC(FieldValueCollection fvc1, FieldValueCollection fvc2)
		{
			return CompareFVC(fvc1, fvc2, null);
		}
		/// <summary>
		/// FieldsToCompare is matched as whole words: with "price,listprice" the key price is
		/// compared but a key list is not. Null compares every key of fvc1; keys only in fvc2 are
		/// ignored.
		/// </summary>
		public bool CompareFVC(FieldValueCollection fvc1, FieldValueCollection fvc2, string FieldsToCompare)
		{
			foreach (string k in fvc1.Keys)
			{
				if (FieldsToCompare == null || System.Text.RegularExpressions.Regex.IsMatch(FieldsToCompare, @"\b" + System.Text.RegularExpressions.Regex.Escape(k) + @"\b"))
				{
					if (!fvc1.ContainsKey(k))
					{
						if (fvc2.ContainsKey(k))
							return false;
						continue;
					}

					if (!fvc2.ContainsKey(k))
						return false;

					object o1 = fvc1[k];
					object o2 = fvc2[k];

					// Decimals compare by value, so 1.0 equals 1.00; the second value must then
					// also be decimal or the cast throws. Other values compare as trimmed text.
					if (o1.GetType().ToString() == "System.Decimal")
					{
						decimal d1 = (decimal)o1;
						decimal d2 = (decimal)o2;

						if (d1.CompareTo(d2) != 0)
							return false;
						continue;
					}

					if (o1.ToString().Trim() != o2.ToString().Trim())
						return false;
				}
			}
			return true;
		}

		// Voeg escape chars toe
		public static string Escape(string value)
		{
			// The result works only inside a single-quoted literal: it's becomes it'+CHR(39)+'s.
			// CRLF is handled before LF so a pair gives one concatenation; a lone CR is left as
			// is.
			value = value.Replace("'", "'+CHR(39)+'");
			value = value.Replace("\r\n", "'+CHR(13)+CHR(10)+'");
			value = value.Replace("\n", "'+CHR(10)+'");
			return value;
		}

		// kijk of database reader resultaten opleverd
		public static bool HasResults(DataReader r)
		{
			return r != null && r.HasRows;
		}

		// eenvoudigweg een wrapper om null in de reader te wegen
		public static void Close(DataReader r)
		{
			if (r != null)
				r.Close();
		}


		public void Dispose()
		{
			Dispose(true);
			// Skips the finalizer and its unclosed-connection report.
			GC.SuppressFinalize(this);
		}

		public void Dispose(bool disposing) // This method received true from above call
		{
			if (disposing) // Is this object is being disposed (this object is about to disappear)? Releases all resources used by this object.
			{
				// Counts as one CloseConnection, so the connection stays open while other opens
				// are unmatched.
				CloseConnection();
			}
		}




		public class FieldValueCollection : Dictionary<string, object>
		{
			/// <summary>
			/// Index 2 gives the third value in enumeration order; past the end gives null, a
			/// negative index the first value.
			/// </summary>
			public object this[int index]
			{
				get
				{
					foreach (object o in Values)
					{
						if (index-- <= 0)
							return o;
					}
					return null;
				}
			}

			/// <summary>
			/// Joins every value's text in key order without separators and returns the MD5 as 32
			/// lowercase hex digits; a null value throws.
			/// </summary>
			public string MD5()
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				foreach (string k in Keys)
					sb.Append(this[k].ToString());
				byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.Default.GetBytes(sb.ToString()));
				System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
				for (int i = 0; i < hash.Length; i++)
					sb2.Append(hash[i].ToString("x2"));
				return sb2.ToString();
			}
		}
	}
}
