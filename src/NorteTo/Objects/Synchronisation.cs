/*
 * Runs one synchronisation pass for a shop between its local database, back-office files and a
 * remote web service reached through a WSDL client. SyncNow checks the settings, builds the client
 * and an ordered list of Table objects chosen by sync flags, then runs fixed phases: file import,
 * upload of number changes and queued files, download of customers and orders, back-office import,
 * table upload, back-office export and a final file send. Abort is checked before each phase, and
 * all progress goes through Update, which records errors under the last section header and
 * forwards to the outer handler. Before uploading, it derives extra link rows for parent and child
 * articles, webgroup ancestry and a per-article bitmap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelriNor.Xml;
using NorteTo.Interfaces;
using NorteTo.Helpers;

namespace NorteTo.Objects
{
	/// <summary>
	/// Implements IFeedbackHandler so that it can be handed to every Table it creates; those tables
	/// report progress and check cancellation through this object's Update and Abort.
	/// </summary>
	public class Synchronisation : IFeedbackHandler
	{
		#region Members

		private Shop shop;
		/// <summary>
		/// Reset at the start of each SyncNow and filled only by Update on Error feedback; a
		/// non-empty list at the end of the run produces a report and leaves LastSyncDate
		/// unchanged.
		/// </summary>
		private List<String> errors = null;
		private IFeedbackHandler fbh = null;
		private WSDL wsdl = null;
		
		private Dictionary<String, Table> Tables = new Dictionary<String, Table>();
		/// <summary>
		/// Ordered list of tables for this run; import, upload and export all walk it in this
		/// order, and BuildExtArtBitmap uploads its file through the first entry.
		/// </summary>
		protected List<Table> tables = null;
		/// <summary>
		/// The four maps below are keyed by table name; a table whose name is not a key is always
		/// processed in that phase, and only a key set to false skips it.
		/// </summary>
		protected Dictionary<string, bool> BOSyncEx = null;
		protected Dictionary<string, bool> BOSyncIm = null;
		protected Dictionary<string, bool> WSSyncUp = null;
		protected Dictionary<string, bool> WSSyncDn = null;

		#endregion


		#region Constructor

		/// <summary>
		/// FeedbackHandler may be null; Update then only records state, and Abort always returns
		/// false.
		/// </summary>
		public Synchronisation(Shop shop, IFeedbackHandler FeedbackHandler)
		{
			this.shop = shop;
			this.fbh = FeedbackHandler;

		}

		#endregion
		#region Methods
		
		public void SyncNow()
		{
			// All per-run state is recreated here, so the same instance can run SyncNow more than
			// once.
			this.errors = new List<string>();
			tables = new List<Table>();
			BOSyncEx = new Dictionary<string, bool>();
			BOSyncIm = new Dictionary<string, bool>();
			WSSyncUp = new Dictionary<string, bool>();
			WSSyncDn = new Dictionary<string, bool>();
			// Both checks come before any work, so a missing database or server setting fails the
			// run with an exception and no feedback is sent.
			if (shop.db == null)
			{
				throw new Exception("No database specified");
			}
			if (shop.serversettings == null)
			{
				throw new Exception("No server settings specified");
			}
			// The WSDL client is only set up when the run has not been cancelled already.
			if (!Abort())
			{
				wsdl = new WSDL();
				// A server value that already starts with a scheme is used as given; otherwise
				// https is prefixed. The WSDL name is appended after a slash in both cases.
				if (shop.serversettings.Server.StartsWith("http"))
				{
					wsdl.Url = shop.serversettings.Server + "/" + shop.serversettings.WSDL;
				}
				else
				{
					wsdl.Url = "https://" + shop.serversettings.Server + "/" + shop.serversettings.WSDL;
				}
				// Sets TLS 1.2 on ServicePointManager, which applies process-wide to later
				// connections, not just to this client.
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
				wsdl.Identification = GetIdentification();
				// LocalPath is the shop's wsdl folder, where outgoing files are staged before
				// sending; CreateShopDir is called for that folder.
				wsdl.LocalPath = Utils.AddBS(shop.path) + "wsdl";
				Application.Instance.CreateShopDir(shop.Name, "wsdl");
			}
			// Tables with no entry here, such as delivery, orderupdates and orders for import, are
			// always processed in the matching phase.
			BOSyncIm["articles"] = this.shop.syncsettings.BOSyncArticlesIm;
			BOSyncEx["articles"] = this.shop.syncsettings.BOSyncArticlesEx;
			BOSyncIm["customers"] = this.shop.syncsettings.BOSyncCustomersIm;
			BOSyncEx["customers"] = this.shop.syncsettings.BOSyncCustomersEx;
			BOSyncEx["orders"] = this.shop.syncsettings.BOSyncOrdersEx;
			WSSyncUp["articles"] = shop.syncsettings.WSSyncArticlesUp;
			WSSyncUp["webgroups"] = shop.syncsettings.WSSyncWebgroupsUp;
			WSSyncUp["customerdiscounts"] = shop.syncsettings.WSSyncDiscountsUp;
			WSSyncUp["customers"] = shop.syncsettings.WSSyncCustomersUp;

			if (shop.syncsettings.WSSyncWebgroupsUp)
			{
				//webgroups
				tables.Add(new Table(shop, "webgroups", this));
			}
			if (shop.syncsettings.WSSyncArticlesUp)
			{
				tables.Add(new Table(shop, "art_couplings", this));
				tables.Add(new Table(shop, "art_favorites", this));
				tables.Add(new Table(shop, "artgroups", this));
				tables.Add(new Table(shop, "vatcodes", this));

				// The article-to-webgroup link tables are only added when both article and
				// webgroup uploads are enabled.
				if (shop.syncsettings.WSSyncWebgroupsUp)
				{
					tables.Add(new Table(shop, "art_webgrp", this));
					tables.Add(new Table(shop, "ext_art_webgrp", this));
				}
				tables.Add(new NorteTo.Objects.Tables.Articles(shop, this));
			}
			// Customers, discounts, delivery, orders and orderupdates are added regardless of
			// flags; the per-phase maps decide later whether each is used.
			tables.Add(new NorteTo.Objects.Tables.Customers(shop, this));					//customers
			tables.Add(new NorteTo.Objects.Tables.CustomerDiscounts(shop, this));			//discounts
			tables.Add(new Table(shop, "delivery", this));						// delivery
			tables.Add(new NorteTo.Objects.Tables.Orders(shop, this));						// orders

			tables.Add(new Table(shop, "orderupdates", this));		// orderupdates
			if (this.shop.syncsettings.WSSyncArticlesUp)
			{
				//properties
				tables.Add(new Table(shop, "props", this));
				tables.Add(new Table(shop, "props_val", this));
				tables.Add(new Table(shop, "props_artxval", this));
				tables.Add(new Table(shop, "props_ext_artxval", this));
			}
			if (this.shop.syncsettings.WSSyncFilesUp)
			{
				tables.Add(new NorteTo.Objects.Tables.Files(shop, this));
			}

			// Files are collected before any upload so that they are already present when queued
			// files are sent.
			if (!Abort() && this.shop.syncsettings.WSSyncFilesUp)
			{
				ImportFiles();
			}

			if (!Abort() && this.shop.syncsettings.WSSync)
			{
				// The five main sections report 0, 20, 40, 60 and 80 with steps 1 to 5 of 5.
				Update(new Feedback(Feedback.Actions.NewSection, "Synchronisatie", 0, "Nummerwijzigingen verzenden", 1,5));
				UploadBoidchange();
				// Queued files are sent here, after the number changes, and again at the end of
				// the run after the back-office export.
				if (!Abort() && this.shop.syncsettings.WSSync)
					SendXmlFiles();
			}
			
			if (!Abort() && this.shop.syncsettings.WSSync)
			{
				// Runs if any of four flags is set; DownloadProspectsOrders checks each flag again
				// for its own sub-step.
				if (this.shop.syncsettings.WSSyncCustomersDn ||
					this.shop.syncsettings.WSSyncCustomersUp ||
					this.shop.syncsettings.WSSyncOrdersDn ||
					this.shop.syncsettings.WSSyncOrdersAutoApprove)
				{
					Update(new Feedback(Feedback.Actions.NewSection, "Synchronisatie", 20, "Orders en klanten ophalen", 2, 5));
					DownloadProspectsOrders();
					
				}
			}
			if (!Abort() && this.shop.syncsettings.BOSync)
			{
				Update(new Feedback(Feedback.Actions.NewSection, "Synchronisatie", 40, "Importeren van backoffice", 3, 5));
				ImportFromBackoffice();
			}
			if (!Abort() && this.shop.syncsettings.WSSync)
			{
				// Orphaned article/webgroup links are marked deleted before the upload, so their
				// removal is sent along with the other dirty rows.
				if (this.shop.syncsettings.WSSyncArticlesUp)
				{
					VacuumCrossTables();
				}
				Update(new Feedback(Feedback.Actions.NewSection, "Synchronisatie", 60, "Wijzigingen verzenden", 4, 5));
				UploadTables();
			}
			if (!Abort() && this.shop.syncsettings.BOSync)
			{
				
				Update(new Feedback(Feedback.Actions.NewSection, "Synchronisatie", 80, "Exporteren naar backoffice", 5, 5));
				ExportToBackoffice();
			}
			if (!Abort() && this.shop.syncsettings.WSSync)
			{
				this.SendXmlFiles();
			}

			// Errors are joined with CRLF into a single Report; LastSyncDate is stored as local
			// time in yyyy-MM-ddTHH:mm:ss, and only when there were no errors and no abort.
			if (errors.Count > 0)
			{
				string reportstring = "";
				foreach (string err in errors)
				{
					reportstring += err + "\r\n";
				}
				Update(new Feedback(Feedback.Actions.Report, null, -1, reportstring, -1, -1));
			}
			else if (!Abort())
			{
				DateTime d = System.DateTime.Now;
				this.shop.syncsettings.LastSyncDate = d.ToString("yyyy-MM-ddTHH:mm:ss");
			}

			// Done is sent in every case that reaches this point, including aborted runs and runs
			// with errors.
			Update(new Feedback(Feedback.Actions.Done, "Synchronisatie", 100, "Klaar", 0, 0));
		}

		/// <summary>
		/// Writes and sends a _NorteToStatus.xml file describing this client and its back-office
		/// input files, then sends each pending file from the staging folder with per-file
		/// progress. The file list and byte total are gathered before the status file is written.
		/// </summary>
		protected void SendXmlFiles()
		{
			// _NorteToStatus

			FileInfo[] files = this.wsdl.GetFiles();
			// File lengths are summed as int after a cast from long.
			int totalBytes = 0;
			int sentBytes = 0;
			int curFile = 0;

			foreach(FileInfo f in files)
				totalBytes += (int) f.Length;

			// Any failure while building or sending the status file is swallowed here; the pending
			// files are still sent afterwards.
			try
			{
				String sData = "<shopdata>\r\n" + this.GetIdentification();

				sData += "\r\n<norteto>\r\n";
				sData += MelriNor.Xml.Utils.OptionalTaggedXmlValue("datetime", DateTime.Now.ToString("s")) + "\r\n";
				sData += MelriNor.Xml.Utils.OptionalTaggedXmlValue("version", typeof(MainForm).Assembly.GetName().Version.ToString()) + "\r\n";
				sData += MelriNor.Xml.Utils.OptionalTaggedXmlValue("guid", shop.serversettings.Guid) + "\r\n";
				sData += MelriNor.Xml.Utils.OptionalTaggedXmlValue("server", shop.serversettings.Server) + "\r\n";
				sData += MelriNor.Xml.Utils.OptionalTaggedXmlValue("syncsettings", this.shop.syncsettings.FlagsToString()) + "\r\n";
				sData += MelriNor.Xml.Utils.OptionalTaggedXmlValue("totalfiles", files.Length.ToString()) + "\r\n";
				sData += MelriNor.Xml.Utils.OptionalTaggedXmlValue("totalbytes", totalBytes.ToString()) + "\r\n";

				sData += "<shop>\r\n";
				sData += MelriNor.Xml.Utils.TaggedXmlValue("name", shop.Name) + "\r\n";
				sData += MelriNor.Xml.Utils.TaggedXmlValue("path", shop.path) + "\r\n";
				sData += "</shop>\r\n";

				if (this.shop.BackOfficeFilters != null)
				{
					sData += "<bofiles>\r\n";
					// For each import file under table/import/file in the back-office filters,
					// reports its full path, whether it exists, its size and modification time
					// when it does, and the owning table name via ../../@name.
					foreach (MelriNor.Xml.Node n in this.shop.BackOfficeFilters.Root.SelectNodes("table/import/file"))
					{
						string fn = this.shop.localsettings.DataPath + "\\" + n.Text;
						FileInfo fi = new FileInfo(fn);

						sData += "<file name=\"" + MelriNor.Xml.Utils.EncodeValue(fn) + "\" exist=\"" + (fi.Exists ? "true" : "false") + "\"";
						if (fi.Exists)
							sData += " size=\"" + fi.Length.ToString() + "\" modified=\"" + fi.LastWriteTime.ToString("s") + "\"";
						sData += " table=\"" + n.GetText("../../@name") + "\"";
						sData += "/>\r\n";
					}
					sData += "</bofiles>\r\n";
				}

				sData += "</norteto>\r\n";
				sData += "</shopdata>";

				String fName = "_NorteToStatus.xml";
					
				// The status file is overwritten, not appended to.
				using (StreamWriter sw = new StreamWriter(this.wsdl.LocalPath + "\\" + fName, false))
				{
					sw.WriteLine(sData);
					sw.Close();
				}

				this.wsdl.SendFile(fName);
			}
			catch(Exception)
			{
			}

			// A zero total means there is nothing to report as progress, so it returns early; a
			// list made only of empty files also ends here.
			if(totalBytes == 0)
			{
				this.Update(new Feedback(Feedback.Actions.NewSection, "Synchronisatie", 0, "Geen data te verzenden naar webwinkel", 0, 0));
				return;
			}

			// Shown in MB with at least 0.1: 524288 bytes gives 0.5 MB, and 1000 bytes gives
			// 0.00095, which is raised to 0.1 MB.
			double mb = Math.Max(0.1, ((double) totalBytes / (double) 1048576));
			string strMb = mb.ToString("0.0") + " MB";

			this.Update(new Feedback(Feedback.Actions.NewSection, "Synchronisatie", 0, "Data verzenden naar webwinkel, " + strMb, 0, 0));

			foreach(FileInfo f in files)
			{
				if(this.Abort())
					return;

				// The percentage is taken before the current file is sent, so for three 100-byte
				// files the updates show 0, 33 and 67 percent.
				double percentage = ((double) sentBytes/ (double) totalBytes) * 100.0d;
				curFile++;
				this.Update(new Feedback(Feedback.Actions.IntermediateUpdate, null, (int) Math.Round(percentage)
					, "Data verzenden naar webwinkel...", curFile, files.Length));
				// A failed file is reported and logged, its bytes are not counted as sent, and the
				// loop moves on to the next file.
				try
				{
					this.wsdl.SendFile(f.Name);
					sentBytes += (int) f.Length;
				}
				catch(Exception ex)
				{
					this.Update(new Feedback(Feedback.Actions.NewSection, "Synchronisatie", 0, "Fout tijdens communicatie met webwinkel: " + ex.Message, 0, 0));
					Application.Instance.Log.Write("Exception in wsdl.SendFile(): " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Builds the identification block placed inside every shopdata request, carrying the guid,
		/// username and password from the server settings and a fixed client product and version.
		/// </summary>
		protected String GetIdentification()
		{
			return "" +
				"<identification>" +
				MelriNor.Xml.Utils.TaggedXmlValue("bizguid", shop.serversettings.Guid) +
				MelriNor.Xml.Utils.TaggedXmlValue("username", shop.serversettings.Username) +
				MelriNor.Xml.Utils.TaggedXmlValue("password", shop.serversettings.Password) +
				MelriNor.Xml.Utils.TaggedXmlValue("clientproduct", "NorteTo") +
				MelriNor.Xml.Utils.TaggedXmlValue("clientversion", "1.1") +
				"</identification>";
		}	

		/// <summary>
		/// Returns true once wsdl.Authenticate returns without throwing; the identification is
		/// wrapped in shopdata like other requests.
		/// </summary>
		protected bool Authenticate()
		{
			wsdl.Authenticate("<shopdata>" + wsdl.Identification + "</shopdata>");
			return true;
		}

		/// <summary>
		/// Uses its own Customers instance rather than the one in the tables list.
		/// </summary>
		protected void UploadBoidchange()
		{
			NorteTo.Objects.Tables.Customers c = new NorteTo.Objects.Tables.Customers(this.shop, this);
			 c.UploadBoidchange(this.wsdl);
		}

		/// <summary>
		/// Three optional sub-steps, numbered 1 to 3 of 3: customer changes, new orders and
		/// automatic approval, each gated by its own flag.
		/// </summary>
		protected void DownloadProspectsOrders()
		{
			if (this.shop.syncsettings.WSSyncCustomersDn)
			{
				this.Update(new Feedback(Feedback.Actions.NewSection, null, -1, "Nieuwe klanten / NAW wijzigingen", 1, 3));

				NorteTo.Objects.Tables.Customers c = new NorteTo.Objects.Tables.Customers(this.shop, this);
				// The new timestamp is taken before the download starts, and the request goes back
				// one hour from the stored one, so a stored 10:00 asks for changes since 09:00;
				// the windows of successive runs overlap.
				String ct = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
				DateTime lsd = MelriNor.Xml.Utils.XmlDateToDateTime(this.shop.syncsettings.LSD_CustomerDownload);
				lsd = lsd.AddHours(-1);

				String sLsd = lsd.ToString("yyyy-MM-ddTHH:mm:ss");
				if(c.DownloadModified(this.wsdl, sLsd))
				{
					// The stored download time only moves forward when the download reports
					// success.
					this.shop.syncsettings.LSD_CustomerDownload = ct;
					this.Update(new Feedback(Feedback.Actions.FinishedSuccess, null, -1, null, -1, -1));
				}
				else
				{
					this.Update(new Feedback(Feedback.Actions.FinishedErrors, null, -1, null, -1, -1));
				}
			}
			// Cancellation is only checked between the customer and order sub-steps.
			if (this.Abort())
			{
				return;
			}

			if (this.shop.syncsettings.WSSyncOrdersDn)
			{
				this.Update(new Feedback(Feedback.Actions.NewSection, null, -1, "Nieuwe orders", 2, 3));

				NorteTo.Objects.Tables.Orders o = new NorteTo.Objects.Tables.Orders(this.shop, this);
				if(o.DownloadModified(this.wsdl)) 
				{
					this.Update(new Feedback(Feedback.Actions.FinishedSuccess, null, -1, null, -1, -1));
				}
				else
				{
					this.Update(new Feedback(Feedback.Actions.FinishedErrors, null, -1, null, -1, -1));
				}
			}
			// Each order in orders_shadow with an empty status is matched against the payment
			// rules; method, submethod and status are lowercased and wildcard-matched, and the
			// first matching rule decides, since every path inside the match breaks out.
			if (this.shop.syncsettings.WSSyncOrdersAutoApprove && this.shop.syncsettings.AutoApprove != null)
			{
				this.Update(new Feedback(Feedback.Actions.NewSection, null, -1, "Orders automatisch goedkeuren", 3, 3));

				DataReader dr = shop.db.Query("SELECT iid, ccustboid, cpaymethod, cpaystatus, cpaysubmet FROM orders_shadow WHERE empty(cstatus)");
				if (dr != null)
				{

					while (dr.Read())
					{
						string pm = dr.ValueString["cpaymethod"].ToLower();
						string ps = dr.ValueString["cpaysubmet"].ToLower();
						string pst = dr.ValueString["cpaystatus"].ToLower();

						foreach (Node n in this.shop.syncsettings.AutoApprove.SelectNodes("payment"))
						{
							if (Misc.WildMatch(pm, n.GetAttribute("method")) &&
								Misc.WildMatch(ps, n.GetAttribute("submethod")) &&
								Misc.WildMatch(pst, n.GetAttribute("status")))
							{
								// The order's customer must exist in customers_shadow or, failing
								// that, in customers; otherwise the order is logged and left
								// without a status.
								int iNumCustomers = this.shop.db.CountRecords("customers_shadow", "cboid=?", dr.ValueString["ccustboid"]);
								if (iNumCustomers == 0)
									iNumCustomers = this.shop.db.CountRecords("customers", "cboid=?", dr.ValueString["ccustboid"]);

								if (iNumCustomers == 0)
								{
									Application.Instance.Log.Write("Can't auto-approve order " + dr.ValueString["iid"] + ", customer " + dr.ValueString["ccustboid"] + " doesn't exist");
									break;
								}
								// The customer is only set to ACCEPT if its status is still empty;
								// the order is then accepted by its iid.
								this.shop.db.QueryScalar("UPDATE customers_shadow SET cstatus='ACCEPT',dmodified=DATETIME() WHERE cboid=? AND EMPTY(cstatus) ", dr.ValueString["ccustboid"]);
								this.shop.db.QueryScalar("UPDATE orders_shadow SET cstatus='ACCEPT',dmodified=DATETIME() WHERE iid=?", dr.ValueInt["iid"]);
								break;
							}
						}
					}
					// The reader is closed before the accepted customers and orders are processed
					// inside an explicitly opened connection.
					dr.Close();
					this.shop.db.OpenConnection();
					this.shop.ProcessAcceptedCustomers();
					this.shop.ProcessAcceptedOrders();
					this.shop.db.CloseConnection();
				}
				// Success is reported even when the order query returns no reader.
				this.Update(new Feedback(Feedback.Actions.FinishedSuccess, null, -1, null, -1, -1));

			}
		}

		/// <summary>
		/// Gathers files per table, renumbers webgroup bit positions, decides whether the derived
		/// link tables must be rebuilt, then uploads every enabled table in list order, building
		/// derived rows just before the table that carries them.
		/// </summary>
		protected void UploadTables()
		{
			if (this.shop.syncsettings.WSSyncFilesUp)
			{
				this.Update(new Feedback(Feedback.Actions.NewSection, null, -1, "Bestanden/afbeeldingen verzamelen", 2, 2));
				// Each table receives its definition node from TableDefs, looked up by table name.
				for (int i = 0; i < tables.Count; i++)
				{
					if (Abort())
					{
						return;
					}
					this.Update(new Feedback(Feedback.Actions.NewSection, null,-1, "Bestanden/afbeeldingen " + tables[i].Name, i + 1, this.tables.Count));
					tables[i].AddDirtyFiles(this.shop.localsettings.ImagePath, this.shop.TableDefs.SelectSingleNode("tables/table[@name='" + tables[i].Name + "']"));
				}
			}

			bool doExtArtWebgrp = false;
			bool doExtArtProps = false;

			// Bit positions are renumbered once when webgroups or articles is in the list, so
			// BuildExtArtBitmap later reads consecutive values.
			for (int i = 0; i < tables.Count; i++)
			{
				if (tables[i].Name == "webgroups" || tables[i].Name == "articles")
				{
					this._FillWebgroupBitpositions();
					break;
				}
			}
			// A derived table is rebuilt only if it is in the list, defined in TableDefs, and at
			// least one of its source tables has dirty rows.
			for (int i = 0; i < tables.Count; i++)
			{
				if (tables[i].Name == "art_webgrp")
				{
					if (shop.TableDefs.SelectSingleNode("tables/table[@name='" + tables[i].Name + "']") != null)
					{
						if (shop.db.CountRecords("art_webgrp", "ldirty") > 0)
						{
							doExtArtWebgrp = true;
						}
						else if (shop.db.CountRecords("articles", "ldirty") > 0)
						{
							doExtArtWebgrp = true;
						}
						else if (shop.db.CountRecords("webgroups", "ldirty") > 0)
						{
							doExtArtWebgrp = true;
						}
					}
				}
				else if (tables[i].Name == "props_ext_artxval")
				{
					if (shop.TableDefs.SelectSingleNode("tables/table[@name='" + tables[i].Name + "']") != null)
					{
						if (shop.db.CountRecords("props", "ldirty") > 0)
						{
							doExtArtProps = true;
						}
						else if (shop.db.CountRecords("props_val", "ldirty") > 0)
						{
							doExtArtProps = true;
						}
						else if (shop.db.CountRecords("props_artxval", "ldirty") > 0)
						{
							doExtArtProps = true;
						}
					}
				}
			}
			for (int i = 0; i < tables.Count; i++)
			{
				if (Abort())
				{
					return;
				}
				if (!WSSyncUp.ContainsKey(tables[i].Name) || WSSyncUp[tables[i].Name])
				{
					if (tables[i].Name == "art_webgrp" 
						&& doExtArtWebgrp)
					{
						// Order matters: the parent list must exist before BuildExtArtWebgrp reads
						// it, cluster rows are added to art_webgrp before the ancestor expansion
						// copies them, and the bitmap reads the bit positions set above.
						CreateWgParentsList();
						this.BuildClusterArtWebgrp();
						this.BuildExtArtWebgrp();
						this.BuildExtArtBitmap(this.wsdl);
					}
					if (tables[i].Name == "articles")
					{
						// The first update marks children of dirty parent articles dirty, the
						// second marks the parents of dirty articles dirty, so a change on either
						// side resends both.
						shop.db.QueryScalar("UPDATE articles SET ldirty=.T. WHERE cparentid IN (SELECT cboid FROM articles WHERE lparent=.T. AND ldirty=.T.)");
						shop.db.QueryScalar("UPDATE articles SET ldirty=.T. WHERE cboid IN (SELECT cparentid FROM articles WHERE ldirty=.T.)");
						
						// The property cluster is rebuilt at the articles step, which comes before
						// props_ext_artxval in the list, so its dirty rows are sent in the same
						// run.
						if (doExtArtProps)
						{
							Update(new Feedback(Feedback.Actions.NewSection, null,
							-1, "Verzenden - Artikel cluster opbouwen...", i + 1, tables.Count));
							this.BuildClusterArtProps();
							Update(new Feedback(Feedback.Actions.NewSection, null,
							-1, "Verzenden - Artikel cluster opbouwen OK", i + 1, tables.Count));
						}
					}
					this.Update(new Feedback(Feedback.Actions.NewSection, null,
						-1, "Verzenden - " + tables[i].Name, i + 1, tables.Count));

					// A queued clear command empties the table on the web service first, and the
					// queue entry is deleted only afterwards.
					if (shop.db.CountRecords("syncqueue", "table=? AND command='clear'", tables[i].Name) > 0)
					{
						tables[i].Clear(wsdl);
						shop.db.QueryScalar("DELETE FROM syncqueue WHERE table=? AND command='clear'", tables[i].Name);
					}

					// Tables whose definition has exportmode zip are sent as one zipped upload;
					// all others send only modified rows.
					if (shop.TableDefs.GetText("tables/table[@name='" + tables[i].Name + "']/@exportmode") == "zip")
					{
						if (tables[i].UploadZipped(wsdl))
							this.Update(new Feedback(Feedback.Actions.FinishedSuccess, null, -1, null, -1, -1));
						else
							this.Update(new Feedback(Feedback.Actions.FinishedErrors, null, -1, null, -1, -1));
					}
					else
					{
						if (tables[i].UploadModified(wsdl))
							this.Update(new Feedback(Feedback.Actions.FinishedSuccess, null, -1, null, -1, -1));
						else
							this.Update(new Feedback(Feedback.Actions.FinishedErrors, null, -1, null, -1, -1));
					}
					if (tables[i].Name == "art_webgrp"
						&& doExtArtWebgrp)
					{
						// Rows with a negative iid are the cluster links added by
						// BuildClusterArtWebgrp; they are removed locally once uploaded.
						shop.db.QueryScalar("DELETE FROM art_webgrp WHERE iid < 0");
					}
				}
			}
		}

		/// <summary>
		/// Marks links whose article or webgroup is deleted or absent as deleted and dirty, so the
		/// removal is uploaded; links already deleted are left alone.
		/// </summary>
		private void VacuumCrossTables()
		{
			shop.db.QueryScalar("UPDATE art_webgrp SET ldirty=.T.,ldeleted=.T. WHERE !ldeleted AND cartid NOT IN (SELECT cboid FROM articles WHERE ldeleted=.F.)");
			shop.db.QueryScalar("UPDATE art_webgrp SET ldirty=.T.,ldeleted=.T. WHERE !ldeleted AND iwebgrp NOT IN (SELECT iid FROM webgroups WHERE ldeleted=.F.)");
		}


		/// <summary>
		/// A property id paired with one of its value ids.
		/// </summary>
		private class PropVal
		{
			public int iProp;
			public int iVal;
			public PropVal(int iProp, int iVal)
			{
				this.iProp = iProp;
				this.iVal = iVal;
			}
		}

		/// <summary>
		/// MyProps holds the pairs an article has in props_artxval; AddedProps holds the pairs
		/// inserted for it as cluster rows, and both are checked to avoid inserting a pair twice.
		/// </summary>
		private class ClusterArtProps
		{
			public List<PropVal> MyProps = new List<PropVal>();
			public List<PropVal> AddedProps = new List<PropVal>();

			/// <summary>
			/// Matches on property only, whatever the value.
			/// </summary>
			public bool Contains(List<PropVal> list, int iProp)
			{
				foreach (PropVal pv in list)
				{
					if (pv.iProp == iProp)
					{
						return true;
					}
				}
				return false;
			}
			public bool Contains(List<PropVal> list, int iProp, int iVal)
			{
				foreach (PropVal pv in list)
				{
					if (pv.iProp == iProp && pv.iVal == iVal)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Rebuilds props_ext_artxval: first copies every non-deleted props_artxval row as dirty,
		/// then for each parent article adds child pairs the parent lacks, and gives each child the
		/// parent's pairs for properties the child has none of. With parent (color, red) and child
		/// (size, L), the parent gains (size, L) and the child gains (color, red); a child with
		/// (color, blue) does not gain red.
		/// </summary>
		protected void BuildClusterArtProps()
		{
			shop.db.QueryScalar("DELETE FROM props_ext_artxval");
			DataReader dr = shop.db.Query("SELECT DISTINCT cArtID, iProp, iVal FROM props_artxval WHERE !lDeleted ORDER BY iprop, ival");
			if (Database.HasResults(dr))
			{
				int num = 0;
				while (dr.Read())
				{
					if (Abort())
					{
						break;
					}
					num++;
					Update(new Feedback(Feedback.Actions.IntermediateUpdate, "Artikel/Eigenschap koppelingen 1", -1, "Artikel/Eigenschap koppelingen 1", num, dr.RecordCount));
					shop.db.QueryScalar("INSERT INTO props_ext_artxval (cArtID, iProp, iVal, ldirty) VALUES (?, ?, ?, .T.)",
					dr.ValueString[0], dr.ValueInt[1], dr.ValueInt[2]);
				}
			}
			Database.Close(dr);
			if (Abort())
			{
				return;
			}
			Dictionary<string, ClusterArtProps> ClusterProps = new Dictionary<string, ClusterArtProps>();
			DataReader dr2 = shop.db.Query("SELECT DISTINCT cparentid FROM articles WHERE !EMPTY(cParentID) AND !lDeleted");
			if (Database.HasResults(dr2))
			{
				int res2 = dr2.RecordCount;
				int num2 = 0;
				Update(new Feedback(Feedback.Actions.NewSection, "Artikel/Eigenschap koppelingen 2", -1, "Artikel/Eigenschap koppelingen 2", num2, res2));
				while (dr2.Read())
				{
					if (Abort())
					{
						break;
					}
					num2++;
					Update(new Feedback(Feedback.Actions.IntermediateUpdate, "Artikel/Eigenschap koppelingen 2", -1, "Artikel/Eigenschap koppelingen 2", num2, res2));
					DataReader dr3 = shop.db.Query("SELECT iprop,ival FROM props_artxval WHERE cartid = ?", dr2.ValueString[0]);
					// The parent gets an entry even without pairs, so the lookups below never
					// miss.
					if (!ClusterProps.ContainsKey(dr2.ValueString[0]))
					{
						ClusterProps[dr2.ValueString[0]] = new ClusterArtProps();
					}
					if (Database.HasResults(dr3))
					{
						while (dr3.Read())
						{
							ClusterProps[dr2.ValueString[0]].MyProps.Add(new PropVal(dr3.ValueInt[0], dr3.ValueInt[1]));
						}
					}
					Database.Close(dr3);
					DataReader dr4 = shop.db.Query("SELECT cboid FROM articles WHERE cparentid = ? AND !lDeleted", dr2.ValueString[0]);
					if (Database.HasResults(dr4))
					{
						while (dr4.Read())
						{
							dr3 = shop.db.Query("SELECT iprop,ival FROM props_artxval WHERE cartid = ?", dr4.ValueString[0]);
							if (Database.HasResults(dr3))
							{
								while (dr3.Read())
								{
									if (!ClusterProps.ContainsKey(dr4.ValueString[0]))
									{
										ClusterProps[dr4.ValueString[0]] = new ClusterArtProps();
									}
									ClusterProps[dr4.ValueString[0]].MyProps.Add(new PropVal(dr3.ValueInt[0], dr3.ValueInt[1]));
									if (!ClusterProps[dr2.ValueString[0]].Contains(ClusterProps[dr2.ValueString[0]].MyProps, dr3.ValueInt[0], dr3.ValueInt[1])
									&& !ClusterProps[dr2.ValueString[0]].Contains(ClusterProps[dr2.ValueString[0]].AddedProps, dr3.ValueInt[0], dr3.ValueInt[1]))
									{
										ClusterProps[dr2.ValueString[0]].AddedProps.Add(new PropVal(dr3.ValueInt[0], dr3.ValueInt[1]));
										shop.db.QueryScalar("INSERT INTO props_ext_artxval (iid, cartid, iprop, ival, ldirty) VALUES (-1, ?, ?, ?, .T.)",
											dr2.ValueString[0], dr3.ValueInt[0], dr3.ValueInt[1]);
									}
								}
								// This runs only for children that have pairs of their own; a
								// child with no pairs gets nothing from its parent.
								foreach (PropVal pv in ClusterProps[dr2.ValueString[0]].MyProps)
								{
									if (!ClusterProps[dr4.ValueString[0]].Contains(ClusterProps[dr4.ValueString[0]].MyProps, pv.iProp)
									&& !ClusterProps[dr4.ValueString[0]].Contains(ClusterProps[dr4.ValueString[0]].AddedProps, pv.iProp, pv.iVal))
									{
										ClusterProps[dr4.ValueString[0]].AddedProps.Add(pv);
										shop.db.QueryScalar("INSERT INTO props_ext_artxval (iid, cartid, iprop, ival, ldirty) VALUES (-1, ?, ?, ?, .T.)",
											dr4.ValueString[0], pv.iProp, pv.iVal);
									}
								}
							}
							Database.Close(dr3);
						}
					}
					Database.Close(dr4);
				}
			}
			Database.Close(dr2);
		}
		/// <summary>
		/// MyGroups holds an article's own webgroups; AddedGroups holds groups inserted for it as
		/// cluster links, so that no group is inserted twice.
		/// </summary>
		private class ClusterArtWebgrp
		{
            public List<int> MyGroups = new List<int>();
            public List<int> AddedGroups = new List<int>();
		}
		/// <summary>
		/// Removes previous cluster links (iid &lt; 0), then for each parent article adds each
		/// child's webgroups to the parent and the parent's webgroups to each child that has
		/// groups. With parent in group 5 and child in group 7, rows (parent, 7) and (child, 5) are
		/// inserted with iid -1 and marked dirty.
		/// </summary>
		protected void BuildClusterArtWebgrp()
		{
			shop.db.QueryScalar("DELETE FROM art_webgrp WHERE iid < 0");
			Dictionary<string, ClusterArtWebgrp> ClusterGroups = new Dictionary<string, ClusterArtWebgrp>();
			DataReader dr = shop.db.Query("SELECT DISTINCT cparentid FROM articles WHERE !EMPTY(cParentID) AND ! ldeleted");
			if (Database.HasResults(dr))
			{
                int res = dr.RecordCount;
				int num = 0;
				Update(new Feedback(Feedback.Actions.NewSection, "Artikel/Webgroep koppelingen", -1, "Artikel/Webgroep koppelingen", num, res));
				while (dr.Read())
				{
					num++;
					Update(new Feedback(Feedback.Actions.IntermediateUpdate, "Artikel/Webgroep koppelingen", -1, "Artikel/Webgroep koppelingen", num, res));
					DataReader dr2 = shop.db.Query("SELECT iwebgrp FROM art_webgrp WHERE cartid = ? AND ! lDeleted", dr.ValueString[0]);
					if (!ClusterGroups.ContainsKey(dr.ValueString[0]))
					{
						ClusterGroups[dr.ValueString[0]] = new ClusterArtWebgrp();
					}
					if (Database.HasResults(dr2))
					{
						while (dr2.Read())
						{
							ClusterGroups[dr.ValueString[0]].MyGroups.Add(dr2.ValueInt[0]);
						}
					}
					Database.Close(dr2);
					DataReader dr3 = shop.db.Query("SELECT cboid FROM articles WHERE cparentid = ? AND ! ldeleted", dr.ValueString[0]);
					if (Database.HasResults(dr3))
					{
						while (dr3.Read())
						{
							dr2 = shop.db.Query("SELECT iwebgrp FROM art_webgrp WHERE cartid = ? AND ! ldeleted", dr3.ValueString[0]);
							if (Database.HasResults(dr2))
							{
								while (dr2.Read())
								{
									if (!ClusterGroups.ContainsKey(dr3.ValueString[0]))
									{
										ClusterGroups[dr3.ValueString[0]] = new ClusterArtWebgrp();
									}
									ClusterGroups[dr3.ValueString[0]].MyGroups.Add(dr2.ValueInt[0]);
									if (!ClusterGroups[dr.ValueString[0]].MyGroups.Contains(dr2.ValueInt[0])
										&& !ClusterGroups[dr.ValueString[0]].AddedGroups.Contains(dr2.ValueInt[0]))
									{
										ClusterGroups[dr.ValueString[0]].AddedGroups.Add(dr2.ValueInt[0]);
										// Non-positive group ids are tracked as added but never
										// inserted.
										if (dr2.ValueInt[0] > 0)
											shop.db.QueryScalar("INSERT INTO art_webgrp (iid, cartid, iwebgrp, ldirty) VALUES (-1, ?, ?, .T.)",
												 dr.ValueString[0], dr2.ValueInt[0]);
									}
								}
								foreach (int iWebgrp in ClusterGroups[dr.ValueString[0]].MyGroups)
								{
									if (!ClusterGroups[dr3.ValueString[0]].MyGroups.Contains(iWebgrp)
										&& !ClusterGroups[dr3.ValueString[0]].AddedGroups.Contains(iWebgrp))
									{
										ClusterGroups[dr3.ValueString[0]].AddedGroups.Add(iWebgrp);
										if (iWebgrp > 0)
											shop.db.QueryScalar("INSERT INTO art_webgrp (iid, cartid, iwebgrp, ldirty) VALUES (-1, ?, ?, .T.)",
												dr3.ValueString[0], iWebgrp);
									}
								}
							}
							Database.Close(dr2);
						}
					}
					Database.Close(dr3);
				}
			}
			Database.Close(dr);
		}

		/// <summary>
		/// A webgroup id and its ancestors; once CreateWgParentsList has run, parents starts with
		/// the direct parent, followed by that parent's own list.
		/// </summary>
		public class WebgroupParents
		{
			public int wg;
			public List<int> parents = new List<int>();
		};
		/// <summary>
		/// Built by CreateWgParentsList and read by BuildExtArtWebgrp.
		/// </summary>
		private List<WebgroupParents> WgParents = null;
		/// <summary>
		/// Resolves the first parent recursively and appends that parent's list to this one. With 3
		/// under 2 under 1, group 3 ends with [2, 1]. Recursion stops at depth 20, which ends
		/// cycles in the parent data.
		/// </summary>
		protected void MaakDeLijstHierarchisch(WebgroupParents w, int depth)
		{
			if (depth > 20)
			{
				return;
			}
			if (w.parents.Count > 0)
			{
				foreach (WebgroupParents x in this.WgParents)
				{
					if (x.wg == w.parents[0])
					{
						this.MaakDeLijstHierarchisch(x, depth + 1);
						w.parents.AddRange(x.parents);
						break;
					}
				}
			}
		}
		/// <summary>
		/// Loads non-deleted webgroups other than id 0 and self-parented rows, in iid order; a
		/// parent is only recorded when it is positive, so top-level groups get an empty list.
		/// </summary>
		protected void CreateWgParentsList()
		{
			WgParents = new List<WebgroupParents>();
			DataReader dr = this.shop.db.Query("SELECT DISTINCT iid,iparent FROM webgroups WHERE iid<>0 AND iid<>iparent AND ! ldeleted ORDER BY iid");
			if (Database.HasResults(dr))
			{
				while (dr.Read())
				{
					WebgroupParents w = new WebgroupParents();

					w.wg = dr.ValueInt[0];
					if (dr.ValueInt[1] > 0)
					{
						w.parents.Add(dr.ValueInt[1]);
					}
					this.WgParents.Add(w);
				}
			}
			Database.Close(dr);
			foreach (WebgroupParents w in this.WgParents)
			{
				this.MaakDeLijstHierarchisch(w, 0);
			}
		}



		/// <summary>
		/// Runs the same rebuild chain as the art_webgrp step in UploadTables without uploading,
		/// then removes the generated iid &lt; 0 links.
		/// </summary>
		private void BuildExtCrossTables()
		{
			CreateWgParentsList();
			BuildClusterArtWebgrp();
			BuildExtArtWebgrp();
			_FillWebgroupBitpositions();
			BuildExtArtBitmap(null);
			shop.db.QueryScalar("DELETE FROM art_webgrp WHERE iid < 0");
		}

		/// <summary>
		/// Gives non-deleted webgroups the positions 1, 2, 3… in iid order, updating and dirtying
		/// only rows whose value differs: iids 4, 9 and 12 with positions 1, 3 and 3 update only 9,
		/// which becomes 2.
		/// </summary>
		private void _FillWebgroupBitpositions()
		{
			int nextBitPos = 0;
			DataReader dr = shop.db.Query("SELECT DISTINCT iid, ibitpos FROM webgroups WHERE ! ldeleted ORDER BY iid");
			if (Database.HasResults(dr))
			{
				while (dr.Read())
				{
					int iWebg = dr.ValueInt[0];
					nextBitPos++;
					if (dr.ValueInt["ibitpos"] != nextBitPos)
					{
						this.shop.db.QueryScalar("UPDATE webgroups SET ibitpos=?, ldirty=.T. WHERE iid=?", nextBitPos, iWebg);
					}
				}
			}
			Database.Close(dr);
		}

		/// <summary>
		/// Rebuilds ext_art_webgrp from scratch, inserting each article's own group and every
		/// ancestor group listed in WgParents.
		/// </summary>
		private void BuildExtArtWebgrp()
		{
			Update(new Feedback(Feedback.Actions.IntermediateUpdate, "Artikel/Eigenschap koppelingen 1", -1, "ExtArtWebgrp opbouwen...", 0, 0));
			shop.db.QueryScalar("DELETE FROM ext_art_webgrp");
			DataReader dr = shop.db.Query("SELECT DISTINCT cartid, iwebgrp FROM art_webgrp ORDER BY iwebgrp WHERE ! ldeleted");
			if (Database.HasResults(dr))
			{

				int num = 0;
				while (dr.Read())
				{
					num++;
					Update(new Feedback(Feedback.Actions.IntermediateUpdate, "Artikel/Eigenschap koppelingen 1", -1, "ExtArtWebgrp opbouwen...", num, dr.RecordCount));
					if (Abort())
					{
						break;
					}
					// Each article is linked to its own group and, through WgParents, to every
					// ancestor group, so filtering on a parent group also finds articles in its
					// subgroups. CreateWgParentsList must have run first.
					shop.db.QueryScalar("INSERT INTO ext_art_webgrp (iwebgrp, cartid) VALUES (?, ?)", dr.ValueInt["iwebgrp"], dr.ValueString["cartid"]);

					foreach (WebgroupParents w in this.WgParents)
					{
						if (w.wg == dr.ValueInt["iwebgrp"])
						{
							foreach (int iWg in w.parents)
							{
								shop.db.QueryScalar("INSERT INTO ext_art_webgrp (iwebgrp, cartid, ldirty) VALUES (?, ?, .T.)", iWg, dr.ValueString["cartid"]);
							}
							break;
						}
					}
				}
			}
			Database.Close(dr);
		}

		/// <summary>
		/// Writes a script that creates tmp_ext_art_bitmap with one row per article from direct
		/// memberships (lExtArtWG false) and one from ancestor-expanded memberships (true), then
		/// indexes it and swaps it in as ext_art_bitmap; the script is zipped, the text deleted and
		/// the zip uploaded.
		/// </summary>
		private void BuildExtArtBitmap(WSDL wsdl)
		{
			// Positions are split into 31-bit parts: (max + 30) / 31, so a highest position of 40
			// gives 2 parts, and position 40 lands in part 1, bit 9.
			int numParts = (shop.db.GetValueInt("webgroups", "MAX(ibitpos)", "!ldeleted") + 30) / 31;
			DataReader dr = shop.db.Query("SELECT cboid FROM articles WHERE !ldeleted ORDER  BY cboid ");
			if (Database.HasResults(dr))
			{
				using (StreamWriter sw = new StreamWriter(wsdl.LocalPath + "\\ext_art_bitmap.sql.txt"))
				{
					sw.Write("CREATE TABLE tmp_ext_art_bitmap (cArtID C(25), iClustID I, lExtArtWG L");
					for (int i = 0; i < numParts; i++)
					{
						sw.Write(", iPart" + (i + 1) + " I");
					}
					sw.WriteLine(")");
					int num = 0;
					int res = dr.RecordCount;
					Update(new Feedback(Feedback.Actions.NewSection, "Artikel/Webgroep koppelingen", -1, "Artikel/Webgroep koppelingen", num, res));
					while (dr.Read())
					{
						num++;
						Update(new Feedback(Feedback.Actions.IntermediateUpdate, "Artikel/Webgroep koppelingen", -1, "Artikel/Webgroep koppelingen", num, res));
						DataReader dr2 = shop.db.Query("SELECT art_webgrp.iwebgrp, webgroups.ibitpos FROM art_webgrp INNER JOIN webgroups ON webgroups.iid=art_webgrp.iwebgrp WHERE art_webgrp.cartid=? AND ! art_webgrp.ldeleted", dr.ValueString[0]);
						string query = "";
						if (Database.HasResults(dr2))
						{

							int[] iPart = new int[numParts];

							while (dr2.Read())
							{
								int part = dr2.ValueInt["ibitpos"] / 31;
								int bit = dr2.ValueInt["ibitpos"] % 31;
								// Only bits 0 to 30 are used, so every part stays a non-negative
								// 32-bit int.
								iPart[part] |= (1 << bit);

							}
							query += "INSERT INTO tmp_ext_art_bitmap (cArtID, iClustID, lExtArtWG";
							for (int j = 0; j < numParts; j++)
							{
								query = query + ", iPart" + (j + 1);
							}
							// The article id is escaped because it is written into the script as a
							// quoted literal.
							query = query + ") VALUES ('" + Database.Escape(dr.ValueString[0]) + "', 0, .F.";
							for (int l = 0; l < numParts; l++)
							{
								query = query + ", " + iPart[l];
							}
							query += ")\r\n";

						}
						dr2 = shop.db.Query("SELECT ext_art_webgrp.iwebgrp, webgroups.ibitpos FROM ext_art_webgrp INNER JOIN webgroups ON webgroups.iid=ext_art_webgrp.iwebgrp WHERE ext_art_webgrp.cartid=?", dr.ValueString[0]);
						if (Database.HasResults(dr2))
						{

							int[] iPart2 = new int[numParts];

							while (dr2.Read())
							{
								int part2 = dr2.ValueInt["ibitpos"] / 31;
								int bit2 = dr2.ValueInt["ibitpos"] % 31;
								iPart2[part2] |= (1 << bit2);

							}
							query += "INSERT INTO tmp_ext_art_bitmap (cArtID, iClustID, lExtArtWG";
							for (int k = 0; k < numParts; k++)
							{
								query = query + ", iPart" + (k + 1);
							}
							query = query + ") VALUES ('" + Database.Escape(dr.ValueString[0]) + "', 0, .T.";
							for (int m = 0; m < numParts; m++)
							{
								query = query + ", " + iPart2[m];
							}
							query += ")\r\n";
						}
						// An article with no memberships of either kind adds an empty string, so
						// it gets no row.
						sw.Write(query);
					}
					sw.WriteLine("INDEX ON cArtID TAG CARTID");
					sw.WriteLine("INDEX ON iClustID TAG ICLUSTID");
					sw.WriteLine("INDEX ON lExtArtWG TAG LEXTARTWG");
					for (int n = 0; n < numParts; n++)
					{
						sw.WriteLine("INDEX ON iPart" + (n + 1) + " TAG IPART" + (n + 1));
					}
					sw.WriteLine("REPLACE TABLE\ttmp_ext_art_bitmap\text_art_bitmap");
					sw.WriteLine("ZAP TABLE\text_art_bitmap_qr");
					sw.Close();
				}
				NorteTo.Helpers.Zip.CreateZipfile(wsdl.LocalPath + "\\ext_art_bitmap.sql.txt.zip", wsdl.LocalPath + "\\ext_art_bitmap.sql.txt");
				File.Delete(wsdl.LocalPath + "\\ext_art_bitmap.sql.txt");
				// The zip is uploaded through the first table in the list.
				tables[0].UploadFile("ext_art_bitmap.sql.txt.zip", wsdl);
			}
			Database.Close(dr);
		}

		/// <summary>
		/// Wraps the data in an element named after the table and posts it through WSDL_PostData.
		/// </summary>
		protected void SendBatch(string table, string data)
		{
			string sData = "<" + table + ">";
			
			sData += data;

			sData = sData + "</" + table + ">";
			WSDL_PostData(sData);

		}
		/// <summary>
		/// Every request is wrapped in shopdata with the identification block in front of the
		/// payload.
		/// </summary>
		protected string WSDL_PostData(string data)
		{
			string sData = "<shopdata>";
			sData += this.wsdl.Identification;
			sData += data;
			sData += "</shopdata>";
			return this.wsdl.PostData(sData);
		}
		protected string WSDL_RetrieveData(string data)
		{
			string sData = "<shopdata>";
			sData += this.wsdl.Identification;
			sData += data;
			sData += "</shopdata>";
			return this.wsdl.RetrieveData(sData);
		}
		/// <summary>
		/// Holds the last NewSection feedback, whose text is used as the prefix of each recorded
		/// error.
		/// </summary>
		private Feedback lastFeedback = null;

		#endregion
		#region IFeedbackHandler Members

		/// <summary>
		/// Error feedback is stored as "section text: message", with "mislukt" used when the error
		/// has no text; all feedback is then passed on to the outer handler.
		/// </summary>
		public void Update(Feedback feedback)
		{

			if (feedback.Action == Feedback.Actions.NewSection)
			{
				lastFeedback = feedback;
			}
			if (feedback.Action == Feedback.Actions.Error)
			{
				this.errors.Add(lastFeedback.Text + ": " + (feedback.Text == null ? "mislukt" : feedback.Text));
			}
			if (this.fbh != null)
			{
				this.fbh.Update(feedback);
			}
		}

		/// <summary>
		/// Cancellation is decided only by the outer handler; without one, it always returns false.
		/// </summary>
		public bool Abort()
		{
			if (this.fbh != null)
			{
				return this.fbh.Abort();
			}
			return false;
		}

		#endregion
		#region Import/Export

		/// <summary>
		/// Collects dirty files through a separate Files instance before the upload phase.
		/// </summary>
		protected void ImportFiles()
		{
			Files t = new Files(shop, this);
			t.AddDirtyFiles();

		}

		/// <summary>
		/// Imports each table in list order, skipping those set to false in BOSyncIm, and stops at
		/// once on abort.
		/// </summary>
		protected void ImportFromBackoffice()
		{

			for (int i = 0; i < tables.Count; i++)
			{
				if (Abort())
				{
					return;
				}
				if (!BOSyncIm.ContainsKey(tables[i].Name) || BOSyncIm[tables[i].Name])
				{
					this.Update(new Feedback(Feedback.Actions.NewSection, "Synchronisatie", -1, "Importeren - " + tables[i].Name, i + 1, this.tables.Count));
					tables[i].ImportFromBackOffice();
				}
			}
		}

		/// <summary>
		/// Exports in the same list order as the import, gated by BOSyncEx.
		/// </summary>
		protected void ExportToBackoffice()
		{
			for (int i = 0; i < tables.Count; i++)
			{
				if (Abort())
				{
					return;
				}
				if (!BOSyncEx.ContainsKey(tables[i].Name) || BOSyncEx[tables[i].Name])
				{
					this.Update(new Feedback(Feedback.Actions.NewSection, "Synchronisatie", -1, "Exporteren - " + tables[i].Name, i + 1, this.tables.Count));
					tables[i].ExportToBackOffice();
				}
			}
		}
		/// <summary>
		/// A section name paired with its result text, both empty by default.
		/// </summary>
		public class SyncResult
		{
			public string Section = "";
			public string Result = "";

		}
		#endregion

	}
}
