/*
 * Wraps one OleDbDataReader and exposes it through a set of indexer objects, each holding the same
 * reader and reading the current row as raw objects, as typed values, as XML-style strings, or as
 * column types and names. The outer constructor builds all nine collections from the given reader,
 * so Read advances the row that every collection sees at once. Dispose first drops the reader from
 * each collection and then closes and disposes the reader itself. ToFVC copies the current row
 * into a Database.FieldValueCollection, so it must follow a Read that returned true.
 */
using System;
using System.Data.OleDb;

namespace NorteTo.Objects
{
	/// <summary>
	/// Wraps the DataReader; while the operation "GetValue" returns an object, this class provides
	/// typed access to the values in the DataReader. The way to get a "Value" is:
	/// DataReader dr = db.Query(...);
	/// dr.Value[0];
	/// If you don't know the type, you can use dr.FieldType[0] first to get the type!
	/// </summary>
	public class DataReader : IDisposable
	{
		/// <summary>
		/// Base for the indexer objects: keeps a reference to the outer reader and answers null
		/// checks by column name or by position.
		/// </summary>
		public class FieldCollectionBase : IDisposable
		{
			protected OleDbDataReader dr;

			public FieldCollectionBase(OleDbDataReader dr)
			{
				this.dr = dr;
			}

			public void Dispose()
			{
				// Only drops this object's reference; the outer Dispose closes the reader, and any
				// indexer used after this throws a NullReferenceException.
				dr = null;
			}

			public bool IsNull(string fieldName)
			{
				// The name is resolved to an ordinal first, so an unknown column name throws
				// rather than reporting null.
				int ordinal = dr.GetOrdinal(fieldName);
				return (dr.IsDBNull(ordinal));
			}

			public bool IsNull(int fieldIndex)
			{
				return (dr.IsDBNull(fieldIndex));
			}
		}

		public class FieldCollection : FieldCollectionBase
		{
			public FieldCollection(OleDbDataReader dr) : base(dr) { }

			/// <summary>
			/// No fallback here: a failing read by name propagates, unlike the position indexer
			/// below.
			/// </summary>
			public object this[string fieldName]
			{
				get
				{
					int ordinal = dr.GetOrdinal(fieldName);
					return(dr.GetValue(ordinal));
				}
			}

			public object this[int fieldIndex]
			{
				get
				{
					// If reading fails, a Decimal column falls back to 0 and any other type to
					// null; e.g. a Decimal value the provider can't convert yields 0m.
					try
					{
						return(dr.GetValue(fieldIndex));
					} catch (Exception Ignore) { }

					if (dr.GetFieldType(fieldIndex).ToString() == "System.Decimal") return (new decimal(0));
						else				      return (null);
				}
			}
		}

		/////////////////////////////////////////////////////////////////////////////
		/// Helper classes
		/////////////////////////////////////////////////////////////////////////////
		public class StringFieldCollection : FieldCollection
		{
			public StringFieldCollection(OleDbDataReader dr) : base(dr) { }

			/// <summary>
			/// Hides the object-returning indexers of FieldCollection; the ordinal goes to the
			/// string indexer below, not to the base one.
			/// </summary>
			public string this[string fieldName]
			{
				get
				{
					return (this[dr.GetOrdinal(fieldName)]);
				}
			}

			/// <summary>
			/// A null Boolean or DateTime becomes an empty string but a null Decimal becomes "0",
			/// so callers can't tell a null Decimal from a real zero.
			/// </summary>
			public string this[int fieldIndex]
			{
				get
				{
					// Translate fields to XML-compatible ones
					string type = dr.GetFieldType(fieldIndex).ToString();
					
					switch (type)
					  {
						case "System.Boolean":
		                  if (dr.IsDBNull(fieldIndex))
							return ("");
						  return ((bool)dr.GetValue(fieldIndex) ? "true" : "false");
						
						case "System.DateTime":
						  if (dr.IsDBNull(fieldIndex))
							 return ("");
						  // Dates are formatted by MelriNor.Xml.Utils.DateTimeToXmlDate, not by
						  // the culture's ToString.
						  return (MelriNor.Xml.Utils.DateTimeToXmlDate((DateTime)dr.GetValue(fieldIndex)));

						case "System.Decimal":
						  if (dr.IsDBNull(fieldIndex))
							return ("0");
						  // If the cast or Helpers.Misc.DecimalToString throws, the value is
						  // reported as "0", the same as a null.
						  try
						  {
							  return (Helpers.Misc.DecimalToString((decimal)dr.GetValue(fieldIndex)));
						  }
						  catch (Exception Ignore)
						  {
						  }
					       
						  return ("0");

						default:
						  // A null in any other column is DBNull, whose ToString gives an empty
						  // string; other values are trimmed, so "abc  " becomes "abc".
						  return (dr.GetValue(fieldIndex).ToString().Trim());
					  }
				}
			}
		}

		/// <summary>
		/// Like the Bool, DateTime and Float collections below, this calls the typed getter
		/// directly with no null handling: a null column makes it throw, so check IsNull first.
		/// </summary>
		public class IntFieldCollection : FieldCollection
		{
			public IntFieldCollection(OleDbDataReader dr) : base(dr) { }

			public int this[string fieldName]
			{
				get
				{
					int ordinal = dr.GetOrdinal(fieldName);
					return (dr.GetInt32(ordinal));
				}
			}

			public int this[int fieldIndex]
			{
				get
				{
					return(dr.GetInt32(fieldIndex));
				}
			}
		}

		public class BoolFieldCollection : FieldCollection
		{
			public BoolFieldCollection(OleDbDataReader dr) : base(dr) { }

			public bool this[string fieldName]
			{
				get
				{
					int ordinal = dr.GetOrdinal(fieldName);
					return (dr.GetBoolean(ordinal));
				}
			}

			public bool this[int fieldIndex]
			{
				get
				{
					return (dr.GetBoolean(fieldIndex));
				}
			}
		}

		public class DateTimeFieldCollection : FieldCollection
		{
			public DateTimeFieldCollection(OleDbDataReader dr) : base(dr) { }

			public DateTime this[string fieldName]
			{
				get
				{
					int ordinal = dr.GetOrdinal(fieldName);
					return (dr.GetDateTime(ordinal));
				}
			}

			public DateTime this[int fieldIndex]
			{
				get
				{
					return (dr.GetDateTime(fieldIndex));
				}
			}
		}

		public class FloatFieldCollection : FieldCollection
		{
			public FloatFieldCollection(OleDbDataReader dr) : base(dr) { }

			public float this[string fieldName]
			{
				get
				{
					int ordinal = dr.GetOrdinal(fieldName);
					return (dr.GetFloat(ordinal));
				}
			}

			public float this[int fieldIndex]
			{
				get
				{
					return (dr.GetFloat(fieldIndex));
				}
			}
		}

		public class DecimalFieldCollection : FieldCollection
		{
			public DecimalFieldCollection(OleDbDataReader dr) : base(dr) { }

			/// <summary>
			/// Any exception, including an unknown column name or a null value, is swallowed and 0
			/// is returned; the position indexer below has no such fallback.
			/// </summary>
			public decimal this[string fieldName]
			{
				get
				{
					try
					{
						int ordinal = dr.GetOrdinal(fieldName);
						return(dr.GetDecimal(ordinal));
					}
					catch (Exception Ignore) { }

					return (new decimal(0));
				}
			}

			public decimal this[int fieldIndex]
			{
				get
				{
					return (dr.GetDecimal(fieldIndex));
				}
			}
		}

		/// <summary>
		/// Reports the .NET type the provider maps each column to; ToFVC uses it to pick string
		/// columns.
		/// </summary>
		public class FieldTypeCollection : FieldCollectionBase
		{
			public FieldTypeCollection(OleDbDataReader dr) : base(dr) { }

			public Type this[string fieldName]
			{
				get
				{
					int ordinal = dr.GetOrdinal(fieldName);
					return (dr.GetFieldType(ordinal));
				}
			}

			public Type this[int fieldIndex]
			{
				get
				{
					return (dr.GetFieldType(fieldIndex));
				}
			}
		}

		/// <summary>
		/// Acts as its own enumerator, so every foreach over one instance shares the single cursor
		/// in current.
		/// </summary>
		public class FieldNameCollection : FieldCollectionBase, System.Collections.IEnumerable, System.Collections.IEnumerator, IDisposable
		{
			/// <summary>
			/// -1 means before the first field, so MoveNext must run before Current.
			/// </summary>
			private int current = -1;

			public FieldNameCollection(OleDbDataReader dr) : base(dr) {}

			public string this[int fieldIndex]
			{
				get
				{
					return (dr.GetName(fieldIndex));
				}
			}

		  	public object Current
		  	{
			  get
			  {
				// Valid only for 0 to FieldCount-1; e.g. with 3 fields, cursor values 0, 1 and 2
				// give names and -1 or 3 throws.
				if (current >= 0 && current < dr.FieldCount)
				  return (dr.GetName(current));

				throw new ArgumentOutOfRangeException();
			  }
		  	}

		  	public bool MoveNext()
		  	{
				// With 3 fields, successive calls set current to 0, 1, 2 and return true, then 3
				// and return false; further calls keep returning false until Reset.
				current++;
				if (current < dr.FieldCount)
					return (true);

				return (false);
		  	}

		  	public void Reset()
		  	{
				current = -1;
		  	}

		  	public System.Collections.IEnumerator GetEnumerator()
		  	{
			  return (this);
		  	}

		  	/// <summary>
		  	/// foreach disposes its enumerator through IDisposable, which maps to this method, so a
		  	/// finished loop rewinds the cursor; the public Dispose inherited from the base, which
		  	/// the outer class calls, drops the reader instead.
		  	/// </summary>
		  	void IDisposable.Dispose()
		  	{
				this.Reset();
		  	}
		}

		/// <summary>
		/// MS DataReader
		/// </summary>
		protected OleDbDataReader  reader;
		/// <summary>
		/// Typed indexers
		/// </summary>
		public FieldCollection        Value;
		public StringFieldCollection  ValueString;
		public IntFieldCollection     ValueInt;
		public BoolFieldCollection    ValueBool;
		public DateTimeFieldCollection ValueDateTime;
		public FloatFieldCollection    ValueFloat;
		public DecimalFieldCollection  ValueDecimal;
		public FieldTypeCollection     FieldType;
		public FieldNameCollection     FieldName;

		/// <summary>
		/// Leaves every collection and the reader null; Read and Close then throw, while the
		/// properties below return their defaults.
		/// </summary>
		public DataReader()
		{
			// This can't be used!
			reader = null;
		}
		/// <summary>
		/// Every collection gets the same reader instance, so they all follow one cursor.
		/// </summary>
		public DataReader(OleDbDataReader reader)
		{
			this.reader = reader;
			// Create the collections with the typed values
			this.Value        = new FieldCollection(reader);
			this.ValueString  = new StringFieldCollection(reader);
			this.ValueInt     = new IntFieldCollection(reader);
			this.ValueBool    = new BoolFieldCollection(reader);
			this.ValueDateTime = new DateTimeFieldCollection(reader);
			this.ValueFloat   = new FloatFieldCollection(reader);
			this.ValueDecimal = new DecimalFieldCollection(reader);
			this.FieldType    = new FieldTypeCollection(reader);
			this.FieldName    = new FieldNameCollection(reader);
		}

		public void Dispose()
		{
			// The parameterless constructor made no collections to dispose.
			if (this.Value == null) return;
			this.Value.Dispose();
			this.ValueString.Dispose();
			this.ValueInt.Dispose();
			this.ValueBool.Dispose();
			this.ValueDateTime.Dispose();
			this.ValueFloat.Dispose();
			this.ValueDecimal.Dispose();
			this.FieldType.Dispose();
			this.FieldName.Dispose();

			// The reader is closed before it is disposed only when it is still open.
			if (this.reader != null)
			{
				if (!reader.IsClosed)
				  this.reader.Close();
				this.reader.Dispose();
			}

			this.reader = null;
		}

		/// <summary>
		/// Advances the shared reader so all collections see the next row; returns false once the
		/// rows run out.
		/// </summary>
		public bool Read()
		{
			return (reader.Read());
		}

		public void Close()
		{
			reader.Close();
		}

		/// <summary>
		/// Keys each value by column name: string columns go through ValueString, so a null becomes
		/// "", and other columns go in raw, so a null arrives as DBNull.
		/// </summary>
		public Database.FieldValueCollection ToFVC()
		{
			Database.FieldValueCollection fvc = new Database.FieldValueCollection();
			
			for (int c = 0; c < FieldCount; c++)
			{
				// The type name is compared in lower case, so only columns the provider maps to
				// System.String take the trimmed string path.
				if (this.FieldType[c].ToString().ToLower() == "system.string")
					fvc[this.FieldName[c]] = this.ValueString[c].Trim();
				else
					fvc[this.FieldName[c]] = this.Value[c];
			}

			return (fvc);
		}

		///////////////////////////////////////////////////////////////////////
		// Public properties
		///////////////////////////////////////////////////////////////////////
		public int RecordCount
		{
			get
			{
				// Reports the reader's RecordsAffected, and 0 when there is no reader.
				return (reader != null ? reader.RecordsAffected : 0);
			}
		}

		public int FieldCount
		{
			get
			{
				return (reader != null ? reader.FieldCount : 0);
			}
		}

		public bool IsClosed
		{
			get
			{
				// Without a reader IsClosed is true, while HasRows below also answers true.
				return (reader != null ? reader.IsClosed : true);
			}
		}

		public bool HasRows
		{
			get
			{
				return (reader != null ? reader.HasRows : true);
			}
		}
	}
}
