/*
 * Represents one shop stored as a folder under the application's shops base path, holding
 * settings.xml, optional tables.xml and filters.xml, and a Visual FoxPro database in db\Shop.dbc
 * reached over OLE DB. The constructor loads settings.xml into the server, local and sync settings
 * objects, checks the stored database version and then counts pending sync records. The Process
 * methods move accepted or rejected customers and orders from the shadow tables into the main
 * tables, each opening the connection, walking a query, closing the connection and rewriting
 * settings.xml. Serialize needs the three settings objects, which exist only after settings.xml
 * held a shop element.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using MelriNor.Xml;

namespace NorteTo.Objects
{
	public class Shop : IDisposable
	{
		/// <summary>
		/// Filled by GetSyncStatistics: the dirty and dirtybo counts are rows whose ldirty or
		/// ldirtybo flag is true, and the active counts are shadow rows whose ldeleted flag is
		/// false.
		/// </summary>
		public class SyncStatistics
		{
			public int  prospects_total = 0;
			public int  prospects_active = 0;
			public int  orders_total = 0;
			public int  orders_active = 0;
			public int  orders_dirtybo = 0;
			public int  customers_dirtybo = 0;
			public int  articles_total = 0;
			public int  articles_dirty = 0;
			public int  articles_dirtybo = 0;
			public int  customers_total = 0;
			public int  customers_dirty = 0;
			public int  customerdiscounts_total = 0;
			public int  customerdiscounts_dirty = 0;
		}

		public string    Name;
		public string    path;

		public LocalSettings localsettings;
		public ServerSettings serversettings;
		public SyncSettings   syncsettings;

		public Database db;
		public SyncStatistics SyncStats;

		public bool NonUI;

		public string WebAddress;
		public string SenderEmail;

		/// <summary>
		/// Both documents are loaded on first use by the properties below and then cached.
		/// </summary>
		private Document _TableDefs;
		private Document _BackOfficeFilters;

		public Shop()
		{
		}

		public Shop(string name)
		{
			this.Name    = name;
			// The database object is built from this path before Deserialize runs, so it always
			// follows the shop folder.
			this.path    = NorteTo.Application.Instance.BasePathShops + @"\" + this.Name;
			this.db      = ShopDatabase();

			this.Deserialize();

			int CurrentDBVersion = 17;

			this.db.OpenConnection();
			int dbVersion = db.GetValueInt("keys", "key", "table='DBVersion'");
			this.db.CloseConnection();

			// A stored version above 0 but below 17 shows a warning and returns before
			// GetSyncStatistics, leaving SyncStats null; e.g. version 15 warns, while 0 or any
			// version from 17 up passes.
			if (dbVersion > 0 && dbVersion < CurrentDBVersion)
			{
				System.Windows.Forms.MessageBox.Show("Database versie te laag, draai \"nortetoupdatedb.exe\"\n\n" +
				                                     "Database: \"" + NorteTo.Application.Instance.BasePathShops + @"\" + this.Name + "\"\n" +
													 "Versie: " + dbVersion.ToString() + ", vereiste versie: " + CurrentDBVersion.ToString(),
													 "Let op", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
				return;
			}

			this.GetSyncStatistics();
		}

		/// <summary>
		/// The database under db\Shop.dbc in the shop's folder.
		/// </summary>
		private Database ShopDatabase()
		{
			return new Database("provider=vfpoledb.1;data source=" + this.path + @"\db\Shop.dbc;Exclusive=No;Backgroundfetch=NO;");
		}

		~Shop()
		{
			// The finalizer writes settings.xml only for a shop whose settings were loaded.
			if (this.syncsettings != null)
				this.Serialize();
			this.Dispose();
		}

		public Document TableDefs
		{
			get
			{
				// Cached after the first call, whichever source it came from.
				if (this._TableDefs != null) return (this._TableDefs);

				try
				{
					this._TableDefs = new Document();
					this._TableDefs.Load(Utils.AddBS(this.path) + "tables.xml");

					return (this._TableDefs);
				}
				catch (Exception) {}

				// If tables.xml is missing or invalid, the application-wide definitions are used
				// and cached, so this instance keeps them even if the shop's file appears later.
				this._TableDefs = NorteTo.Application.Instance.xTableDefs;
				return (this._TableDefs);
			}
		}

		public Document BackOfficeFilters
		{
			get
			{
				if (this._BackOfficeFilters != null)
					return (this._BackOfficeFilters);

				try
				{
					this._BackOfficeFilters = new Document();
					this._BackOfficeFilters.Load(Utils.AddBS(this.path) + "filters.xml");

					return(this._BackOfficeFilters);
				}
				catch (Exception e)
				{
					// On failure the error is logged, a message box is shown only when NonUI is
					// false, and an empty backoffice document is cached instead.
					Application.Instance.Log.Write("Can't load filters.xml for shop " + this.Name);

					if (!this.NonUI)
					System.Windows.Forms.MessageBox.Show("Configuratiebestand Filters.xml kan niet worden geladen. Mogelijk ongeldige XML.", "Let op",
					                                     System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
				}

				this._BackOfficeFilters = new Document("<backoffice/>");
				return(this._BackOfficeFilters);
			}
		}

		public static bool CreateShop(string name)
		{
			if (!reValidName.IsMatch(name)) return (false);

			DirectoryInfo di = new DirectoryInfo(Application.Instance.BasePathShops + @"\" + name);
			// An existing folder of that name makes creation fail with false.
			if (di.Exists) return (false);

			DirectoryInfo shops = new DirectoryInfo(Application.Instance.BasePathShops);
			DirectoryInfo shop = shops.CreateSubdirectory(name);
			DirectoryInfo bo   = shop.CreateSubdirectory("bo");
			DirectoryInfo db   = shop.CreateSubdirectory("db");

			// Top-level template files are copied into the shop folder and the files of the
			// template db folder into the new db folder; the bo folder stays empty.
			DirectoryInfo structures = new DirectoryInfo(Application.Instance.BasePath + @"\Empty Structures");

			if (!structures.Exists)
			{
				System.Windows.Forms.MessageBox.Show("Aanmaken nieuwe shop is mislukt: shop templates niet gevonden");
				return (false);
			}

			foreach (FileInfo fi in structures.GetFiles())
			{
				fi.CopyTo(Application.Instance.BasePathShops + @"\" + name + @"\" + fi.Name);
			}

			structures = new DirectoryInfo(Application.Instance.BasePath + @"\Empty Structures\db");

			foreach (FileInfo fi in structures.GetFiles())
			{
				fi.CopyTo(db.FullName + @"\" + fi.Name);
			}

			return (true);
		}

		public void GetSyncStatistics()
		{
			// A fresh object each call, so the counts reflect the database at the moment of the
			// call.
			this.SyncStats = new SyncStatistics();

			this.db.OpenConnection();

			// Table=Orders_shadow (dus POS -> BO)
			this.SyncStats.prospects_total = this.db.CountRecords("customers_shadow");
			// The conditions are FoxPro expressions, where .T. and .F. are the logical literals.
			this.SyncStats.prospects_active = this.db.CountRecords("customers_shadow", "ldeleted=.F.");
			this.SyncStats.orders_total = this.db.CountRecords("orders_shadow");
			this.SyncStats.orders_active = this.db.CountRecords("orders_shadow", "ldeleted=.F.");
			
			// Table=Orders WHERE ldirtybo=.t. (dus -> BO )
			this.SyncStats.orders_dirtybo = this.db.CountRecords("orders","ldirtybo=.T.");
			this.SyncStats.customers_dirtybo = this.db.CountRecords("customers","ldirtybo=.T.");
			
			// Table = Articles (Dus BO <-> POS)
			this.SyncStats.articles_total = this.db.CountRecords("articles");
			this.SyncStats.articles_dirty = this.db.CountRecords("articles", "ldirty=.T.");
			this.SyncStats.articles_dirtybo = this.db.CountRecords("articles", "ldirtybo=.T.");

			// Table = Customers (Dus BO <-> POS)
			this.SyncStats.customers_total = this.db.CountRecords("customers");
			this.SyncStats.customers_dirty = this.db.CountRecords("customers","ldirty=.T.");

			// Table = CustomerDiscounts (Dus BO <-> POS)
			this.SyncStats.customerdiscounts_total = this.db.CountRecords("customerdiscounts");
			this.SyncStats.customerdiscounts_dirty = this.db.CountRecords("customerdiscounts", "ldirty=.T.");

			this.db.CloseConnection();
		}

		public void Synchronise(NorteTo.Interfaces.IFeedbackHandler FeedbackHandler)
		{
			Application.Instance.Log.Write("   --- Start synchronizing shop: " + Name);

			// Any exception from the sync is logged with its stack trace and shown in a message
			// box, not rethrown, so the end line is logged in every case.
			try
			{
				Synchronisation sync = new Synchronisation(this, FeedbackHandler);
				sync.SyncNow();
			}
			catch (Exception e)
			{
				Application.Instance.Log.Write("   --- FAIL synchronizing shop: " + Name + ", caught exception in Shop.Synchronise:\n" + e.Message + "\nSource: " + e.Source + "\nStacktrace:\n" + e.StackTrace);
				System.Windows.Forms.MessageBox.Show("Caught exception in Shop.Synchronise:\n" + e.Message + "\nSource: " + e.Source + "\nStacktrace:\n" + e.StackTrace, "Shop");
			}

			Application.Instance.Log.Write("   --- End synchronizing shop: " + Name);
		}

		public Node Serialize()
		{
			// Rebuilds settings.xml from scratch around the shop element and overwrites the file;
			// the null return carries nothing.
			Document xDoc = new Document("<settings/>");

			xDoc.SelectSingleNode("settings").AppendChild(Serialize(xDoc));
			xDoc.Save(path + @"\settings.xml");

			return(null);
		}

		public Node Serialize(Document doc)
		{
			Node n = doc.CreateElement("shop");
			
			n.AppendChild("name", this.Name);

			Node c;

			c = doc.CreateElement("webaddress");
			c.InnerText = WebAddress;
			n.AppendChild(c);

			c = doc.CreateElement("senderemail");
			c.InnerText = SenderEmail;
			n.AppendChild(c);

			// These three objects are created only by Deserialize(Node), so a shop whose
			// settings.xml had no shop element throws here.
			n.AppendChild(this.serversettings.Serialize(doc));
			n.AppendChild(this.localsettings.Serialize(doc));
			n.AppendChild(this.syncsettings.Serialize(doc));

			return(n);
		}

		public void Deserialize()
		{
			Document xDoc = new Document();
			try
			{
				xDoc.Load(path + @"\settings.xml");
			}
			catch (Exception)
			{
				// A missing or unreadable settings.xml becomes an empty settings element, after
				// which Deserialize(Node) finds no shop and leaves the settings objects null.
				xDoc.LoadXml("<settings/>");

			}

			this.Deserialize(xDoc.SelectSingleNode("settings"));
		}

		public void Deserialize(Node data)
		{
			Node n = data.SelectSingleNode("shop");
			if (n == null) return;

			// The name constructor sets Name first, so the stored name is used only for a Shop
			// made with the parameterless constructor.
			if (Name == null) Name = n.GetText("name");

			WebAddress  = n.GetText("webaddress");
			SenderEmail = n.GetText("senderemail");

			// New objects on each load, so values from an earlier load never carry over.
			this.serversettings = new ServerSettings();
			this.serversettings.Deserialize(n);

			this.localsettings = new LocalSettings();
			this.localsettings.Deserialize(n);

			this.syncsettings = new SyncSettings();
			this.syncsettings.Deserialize(n);			
		}

		/// <summary>
		/// The name must start with a letter, followed by letters, digits, a few punctuation
		/// characters or spaces, in either case; "Shop 2" passes, while "2shop" and an empty name
		/// fail.
		/// </summary>
		private static Regex reValidName = new Regex(@"^[a-z][a-z0-9-._ ]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		public bool Rename(string newName)
		{
			newName = newName.Trim();

			if (!reValidName.IsMatch(newName)) return (false);

			// This local shadows the path field; it holds the shops base folder while this.path is
			// updated below.
			string path = NorteTo.Application.Instance.BasePathShops;		

			DirectoryInfo di = new DirectoryInfo(path + @"\" + newName);
			if (di.Exists) return (false);

			di = new DirectoryInfo(path + @"\" + this.Name);
			// Moves the whole shop folder, database and settings files included.
			di.MoveTo(path + @"\" + newName);

			this.path = path + @"\" + newName;
			this.Name = newName;
			// The database moved with the folder.
			this.db = ShopDatabase();

			// Writes settings.xml in the moved folder, storing the new name.
			this.Serialize();
			
			return (true);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the database object is released, and only when disposing is true.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.db != null)
					this.db.Dispose();
			}
		}

		public int ProcessAcceptedCustomers()
		{
			int total = 0;

			// Process customers now...
			this.db.OpenConnection();
			// LINK rows carry a replacement customer number in cstatusdata; both ACCEPT and LINK
			// rows end up in customers.
			DataReader dr = this.db.Query("SELECT iid FROM customers_shadow WHERE cStatus='ACCEPT' OR cStatus='LINK'");

			if (Database.HasResults(dr))
			{
				while (dr.Read())
				{
					// Reads the full shadow row by iid; a null result skips the copy, but the
					// shadow row is still deleted and counted below.
					Database.FieldValueCollection values = this.db.GetRecordFVC("customers_shadow", "*", "iid=?", dr.ValueInt[0]);
					if (values != null)
					{
						////////////////////////////////////
						// This Customer should be processed
						////////////////////////////////////
						bool wasLinked = false;

						if ((string)values["cstatus"] == "LINK")
						{
							// Additional feature: This was a temporary CUSTNO, so register a change!
							wasLinked=true;
							// The boidchange row records the old cboid and its replacement with
							// the current time, flagged ldirty and not deleted.
							int boidChangeID = this.db.newID("boidchange");

							this.db.QueryScalar("INSERT INTO boidchange (iid, ctable, cfield, coldvalue, cnewvalue, ddate, ldirty, ldeleted)" +
								"VALUES (?,'customers','cboid',?,?,DATETIME(),.T.,.F.)", boidChangeID, values["cboid"], values["cstatusdata"]);

							values["cboid"] = values["cstatusdata"];
						}

						values["ldirtybo"] = true;
						// The shadow's iid and status columns are dropped; a new iid is assigned
						// only when the row is inserted.
						values.Remove("iid");
						values.Remove("cstatus");
						values.Remove("cstatusdata");
						values["dmodified"] = DateTime.Now;

						// cboid decides update or insert: an existing customer with that number
						// takes the new values, otherwise a new row is created.
						int existingIID = this.db.GetValueInt("customers", "iid", "cboid=?", values["cboid"]);
						if (existingIID > 0)
						{
							// Update!
							db.Update("customers", existingIID, values);
						}
						else
						{
							// If this wasn't a "LINK"ed customer number, allow Auto - CANs
							if (!wasLinked && this.localsettings.UseCAN)
							{
								// E.g. with format "{0}" and newKeyID giving 100: if customer
								// "100" exists and "101" doesn't, the loop stops at 101, stored is
								// true and keys is set to 101.
								int currentCAN = this.db.newKeyID("keys", "customerautonum");
								string CANnumber = String.Format(this.localsettings.CANFormat, currentCAN);
								bool stored = false;

								while (this.db.CountRecords("customers","cboid=?", CANnumber) > 0)
								{
									currentCAN++;
									CANnumber = String.Format(this.localsettings.CANFormat, currentCAN);
									stored = true;
								}

								// The counter is written back only when the loop skipped taken
								// numbers; otherwise the value from newKeyID stands.
								if (stored)
									this.db.QueryScalar("UPDATE keys SET key=? WHERE table=?", currentCAN, "customerautonum");

								// And register a change!
								int boidChangeID = this.db.newID("boidchange");

								this.db.QueryScalar("INSERT INTO boidchange (iid, ctable, cfield, coldvalue, cnewvalue, ddate, ldirty, ldeleted)" + 
													 "VALUES (?, 'customers','cboid',?,?,DATETIME(),.T.,.F.)", boidChangeID, values["cboid"], CANnumber);

								// Shadow orders still pointing at the old number move to the new
								// one, except LINK orders, which take their number from
								// cstatusdata.
								this.db.QueryScalar("UPDATE orders_shadow SET ccustboid=?,dmodified=DATETIME() WHERE ccustboid=? AND cstatus!='LINK'", CANnumber, values["cboid"]);

								values["cboid"] = CANnumber;
							}

							// A new iid and creation date are set only for inserted rows.
							values["iid"] = this.db.newID("customers");
							values["dcreated"] = DateTime.Now;

							this.db.Insert("customers", values);
						}
					}

					// Runs for every row of the query, so total also counts rows whose record
					// wasn't found.
					this.db.QueryScalar("DELETE FROM customers_shadow WHERE iid=?", dr.ValueInt[0]);
					total++;
				}
			}

			Database.Close(dr);
			this.db.CloseConnection();

			// settings.xml is rewritten after each run.
			this.Serialize();

			return (total);
		}

		public int ProcessRejectedCustomers()
		{
			int total = 0;

			// Process customers now...
			this.db.OpenConnection();
			DataReader dr = this.db.Query("SELECT iid FROM customers_shadow WHERE cStatus='REJECT'");

			if (Database.HasResults(dr))
			{
				while (dr.Read())
				{
					Database.FieldValueCollection values = this.db.GetRecordFVC("customers_shadow", "*", "iid=?", dr.ValueInt[0]);
					if (values != null)
					{
						////////////////////////////////////
						// This Customer should be processed
						////////////////////////////////////
						values.Remove("cstatus");
						values.Remove("cstatusdata");

						// An existing customer with this cboid is flagged deleted rather than
						// removed; otherwise the rejected record is inserted already flagged
						// deleted, with ldirty set and ldirtybo cleared.
						int existingIID = this.db.GetValueInt("customers", "iid", "cboid=?", values["cboid"]);
						if (existingIID > 0)
						{
							// Mark this customer record as deleted!
							this.db.QueryScalar("UPDATE customers SET ldirty=.T.,ldeleted=.T.,ldirtybo=.F.,dmodified=DATETIME() WHERE iid=?", existingIID);
						}
						else
						{
							values["iid"] = this.db.newID("customers");
							values["ldirty"] = true;
							values["ldeleted"] = true;
							values["ldirtybo"] = false;
							values["dcreated"] = DateTime.Now;
							values["dmodified"] = DateTime.Now;

							this.db.Insert("customers", values);
						}

						// Unlike accepted customers, the shadow row is deleted and counted only
						// when its record was found.
						this.db.QueryScalar("DELETE FROM customers_shadow WHERE iid=?", dr.ValueInt[0]);
						total++;
					}
				}
			}

			Database.Close(dr);
			this.db.CloseConnection();

			this.Serialize();

			return (total);
		}

		public int ProcessAcceptedOrders()
		{
			int total = 0;

			// Process orders now...
			this.db.OpenConnection();
			DataReader dr = this.db.Query("SELECT iid FROM orders_shadow WHERE cStatus='ACCEPT' OR cStatus='LINK'");

			if (Database.HasResults(dr))
			{
				while (dr.Read())
				{
					////////////////////////////////////
					// This order should be processed!
					////////////////////////////////////
					Database.FieldValueCollection values = this.db.GetRecordFVC("orders_shadow", "*", "iid=?", dr.ValueInt[0]);

					// LINK orders take the customer number from cstatusdata.
					if ((string)values["cstatus"]=="LINK")
						values["ccustboid"] = values["cstatusdata"];

					values["ldirty"] = true;
					values["ldeleted"] = false;
					values["ldirtybo"] = true;
					values["dcreated"] = DateTime.Now;
					values["dmodified"] = DateTime.Now;

					// iid is kept, so the order gets its shadow's iid and the copied lines, whose
					// iorderid is unchanged, still point at it.
					values.Remove("cstatus");
					values.Remove("cstatusdata");

					this.db.Insert("orders", values);

					// A second reader runs while the outer one is still open on the same
					// connection.
					DataReader linesdr = this.db.Query("SELECT * FROM orderlines_shadow WHERE iorderid=?", dr.ValueInt[0]);

					if (Database.HasResults(linesdr))
					{
						while (linesdr.Read())
						{
							// Each line is reread in full, using the first column of the line
							// query as its iid.
							values = this.db.GetRecordFVC("orderlines_shadow", "*", "iid=?", linesdr.ValueInt[0]);
							values["dcreated"] = DateTime.Now;
							values["dmodified"] = DateTime.Now;

							this.db.Insert("orderlines", values);
						}
					}

					Database.Close(linesdr);

					// The shadow order and all its lines are removed only after the copies are
					// inserted.
					this.db.QueryScalar("DELETE FROM orders_shadow WHERE iid=?", dr.ValueInt[0]);
					this.db.QueryScalar("DELETE FROM orderlines_shadow WHERE iorderid=?", dr.ValueInt[0]);

					total++;
				}
			}

			Database.Close(dr);
			this.db.CloseConnection();

			this.Serialize();

			return (total);
		}

		public int ProcessRejectedOrders()
		{
			int total = 0;

			// Process orders now...
			this.db.OpenConnection();
			DataReader dr = this.db.Query("SELECT iid FROM orders_shadow WHERE cStatus='REJECT'");

			if (Database.HasResults(dr))
			{
				while (dr.Read())
				{
					////////////////////////////////////
					// This order should be processed!
					////////////////////////////////////
					Database.FieldValueCollection values = this.db.GetRecordFVC("orders_shadow", "*", "iid=?", dr.ValueInt[0]);
					if (values != null)
					{
						values.Remove("cstatus");
						values.Remove("cstatusdata");

						// Rejected orders are stored in orders flagged deleted, with ldirty set
						// and ldirtybo cleared; the shadow's iid is kept.
						values["ldirty"] = true;
						values["ldeleted"] = true;
						values["ldirtybo"] = false;
						values["dcreated"] = DateTime.Now;
						values["dmodified"] = DateTime.Now;

						this.db.Insert("orders", values);
						this.db.QueryScalar("DELETE FROM orders_shadow WHERE iid=?", dr.ValueInt[0]);
						total++;
					}
				}
			}

			Database.Close(dr);
			this.db.CloseConnection();

			this.Serialize();

			return (total);
		}
	}
}
