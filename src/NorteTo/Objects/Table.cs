/*
 * Synchronises one database table between the local database, an optional back-office source and
 * the web shop's service. The constructor looks up this table's node in the shop's back-office
 * filters and creates a back-office handler only when that node exists. Uploads turn local records
 * into XML rows and append them to a shared batch. The batch is posted once it grows past the
 * configured size, and dirty flags are cleared only after the last send succeeds. Imports write
 * back-office records into the table, merge values from additional files into those rows, and then
 * recompute dirty flags from MD5 hashes; exports write records flagged for the back office.
 * Progress goes to the feedback handler, which is also polled for abort between steps.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections.Generic;
using NorteTo;
using NorteTo.Helpers;
using NorteTo.Interfaces;
using MelriNor;
using MelriNor.Xml;
using System.Xml;
using System.Xml.XPath;

namespace NorteTo.Objects {
	public class Table {
		/// <summary>
		/// Table name, used as is in SQL text, in XPath lookups into TableDefs and the filters, and
		/// as the wrapper element of each posted batch.
		/// </summary>
		public string Name;
		/// <summary>
		/// Column used during import to match a back-office record to a local row; the constructor
		/// sets it to "iid".
		/// </summary>
		public string IDField;
		/// <summary>
		/// When true, the import matches IDField against both the raw value and its trimmed
		/// upper-case form, using IN (?,?).
		/// </summary>
		public bool checkUppercaseID;
		protected Shop shop;
		/// <summary>
		/// The backoffice/table node for this table; null when the shop has no filters or none with
		/// this name, and then bo stays null and import and export do nothing.
		/// </summary>
		protected Node BOFilters;
		protected BackOffice bo;
		/// <summary>
		/// Pending XML rows. AddToBatch appends to it, and it is replaced by a new builder after
		/// each send.
		/// </summary>
		public StringBuilder Batch;
		/// <summary>
		/// Ids handled in the current UploadDataset run; their dirty flags are cleared only after
		/// the final SendBatch succeeds.
		/// </summary>
		public List<int> ProcessedIDs;
		/// <summary>
		/// Set by each upload and download entry point before PostData or RetrieveData read it.
		/// </summary>
		protected WSDL wsdl;
		protected IFeedbackHandler fbh;
		/// <summary>
		/// Keyed by local iid, it holds the field values of rows touched in the current import, so
		/// records from additional files can be merged into them.
		/// </summary>
		protected Dictionary<int, Database.FieldValueCollection> FVCCache;

		public Table(Shop shop, string name, IFeedbackHandler FeedbackHandler) {
			this.shop = shop;
			this.Name = name;
			if (shop.BackOfficeFilters != null) {
				this.BOFilters = shop.BackOfficeFilters.SelectSingleNode("backoffice/table[@name='" + this.Name + "']");
				if (this.BOFilters != null) {
					// The handler is created only when a filter node matched; both back-office
					// entry points check bo for null before using it.
					this.bo = BackOfficeFactory.CreateBackOffice(shop, this, this.BOFilters, FeedbackHandler);
				}
			}
			this.Batch = new StringBuilder();
			this.fbh = FeedbackHandler;
			this.IDField = "iid"; // most tables have an iid field..
		}

		#region File uploading and references.

		/// <summary>
		/// Iterates all files to be synchronized and creates references for them.
		/// </summary>
		public void AddDirtyFiles(string basePath, Node tableDef) {
			// Walks every image or file field of the table definition, reads that column from all
			// rows and splits each value into file paths. It resolves relative paths against
			// basePath, hashes each file that exists and inserts or updates a matching row in the
			// files table. Counts of new and changed files are logged at the end.
			Application.Instance.Log.Write("Start processing dirty files for: " + Name);
			bool logfilenotfound = false;
			if (Application.Instance.Settings != null) {
				// Controls whether missing files are written to the file log; without settings
				// they are not logged.
				logfilenotfound = Application.Instance.Settings.GetBool("/settings/logging/logfilenotfound");
			}
			// Returns after the start log line but before the connection is opened, so nothing
			// needs closing.
			if (tableDef == null) return;
			int reccount = 0;
			int newfiles = 0;
			int updatefiles = 0;
			// When webidfield is empty only the file column is selected and ID stays empty; ID is
			// used only in missing-file log lines.
			string IIDField = tableDef.GetAttribute("webidfield");
			NodeList fields = tableDef.SelectNodes("fields/field[@type='image' or @type='file']");
			Document xmlDoc = new Document();
			shop.db.OpenConnection();
			foreach (Node field in fields) {
				// The outer XML of an imagescale or dirinfo child is stored as mextra and is part
				// of the key of a file record.
				Node dirinfo = field.SelectSingleNode("imagescale|dirinfo");
				string extrainfo = "";
				if (dirinfo != null) extrainfo = dirinfo.OuterXml;
				string fieldName = field.GetText("@name");
				string XPath = "";
				// A name such as "cimages/item/file" gives the column "cimages" and the XPath
				// "/xml/item/file", applied to the column's XML; i > 0 keeps a leading slash from
				// splitting.
				int i = fieldName.IndexOf("/");
				if (i > 0) {
					XPath = "/xml/" + fieldName.Substring(i + 1);
					fieldName = fieldName.Substring(0, i);
				}
				string sql = "";
				if (IIDField != "") {
					sql = "SELECT " + IIDField + "," + fieldName + " FROM " + this.Name;
				} else {
					sql = "SELECT " + fieldName + " FROM " + this.Name;
				}
				DataReader dr = shop.db.Query(sql);
				if (Database.HasResults(dr)) {
					while (dr.Read()) {
						reccount++;
						// Progress is reported every 100 rows; reccount runs across all fields, so
						// the total is estimated as row count times field count.
						if (reccount % 100 == 0) {
							fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, null, reccount, dr.RecordCount * fields.Count));
						}
						// make sure it's not aborted:
						if (fbh != null) { if (fbh.Abort()) { Database.Close(dr); shop.db.CloseConnection(); fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.Error, null, -1, "Synchronisatie afgebroken")); return; } }
						string ID = "";
						string val = "";
						if (IIDField != "") {
							ID = dr.ValueString[0];
							val = dr.ValueString[1];
						} else {
							val = dr.ValueString[0];
						}
						if (val != "") {
							string files = "";
							if (XPath != "") {
								try {
									// A value that is not valid XML is ignored, and that row adds
									// no files for this field.
									xmlDoc.LoadXml(val);
									foreach (Node item in xmlDoc.SelectNodes(XPath)) {
										files += "|" + item.Text;
									}
								} catch (Exception) {
									// no valid xml..
								}
							} else {
								// Without a sub-path, each files/file child gives a relative XPath
								// under the value's xml root; for example, child text "/a/b"
								// becomes "./a/b". With no such children the raw value is used,
								// and it may already hold several paths separated by "|".
								NodeList nl = field.SelectNodes("files/file");
								if (nl.Count > 0) {
									Document d = new Document(val);
									Node files_node_root = d.SelectSingleNode("xml");
									foreach (Node n in nl) {
										string path = files_node_root.GetText("." + n.Text);
										if (path != "") files += "|" + path;
									}
								} else {
									files = val;
								}
							}
							// Paths are collected with a leading "|", so pipes are trimmed from
							// both ends before splitting; empty entries left in the middle are
							// caught below.
							files = files.Trim("|".ToCharArray());
							foreach (string fs in files.Split('|')) {
								string filename = fs;
								// A path containing ":" or starting with "\\" is kept as it is;
								// otherwise basePath is prefixed, so "img\a.jpg" with basePath
								// "C:\data" becomes "C:\data\img\a.jpg".
								if (filename.IndexOf(":") < 0 && filename.IndexOf(@"\\") != 0 && basePath != "") {
									filename = Utils.AddBS(basePath) + filename;
								}
								if (filename == "") continue;
								FileInfo f;
								try {
									// FileInfo throws on malformed paths; such entries are logged
									// and skipped.
									f = new FileInfo(filename);
								} catch (Exception e) {
									Application.Instance.Log.Write("Something wrong with filename [" + filename + "] -> " + e.Message);
									continue;
								}
								if (f.Exists == false) {
									// Empty entries that resolved to the base folder end in a
									// backslash or equal basePath, so they are skipped without
									// being logged.
									if (!filename.EndsWith(@"\") && filename != basePath) {
										if (logfilenotfound) {
											if (ID != "") {
												Application.Instance.LogFiles.Write(ID.Trim() + " / Skipping non-existing file: " + filename);
											} else {
												Application.Instance.LogFiles.Write("Skipping non-existing file: " + filename);
											}
										}
									}
									continue;
								}
								// The content hash decides whether an existing record has changed.
								string MD5 = Utils.GetFileHash(filename);
								string fname = f.Name;
								// Files are keyed by full path as written (so it can be opened where
								// paths are case-sensitive), table and extra info, so the same file
								// used with different scaling settings is a separate record.
								Database.FieldValueCollection currentFVC = shop.db.GetRecordFVC("files", "iid,chash", "cfqfn=? AND ctable=? AND mextra=?", filename, Name, extrainfo);
								// A known file is written only when its hash differs; it is then
								// marked dirty and not deleted, and unchanged files are left as
								// they are.
								if (currentFVC != null) {
									if ((string)currentFVC["chash"] != MD5) {
										// update file
										shop.db.QueryScalar("UPDATE files SET chash=?, ldirty=.T., ldeleted=.F., mextra=? WHERE iid=?", MD5, extrainfo, (int)currentFVC["iid"]);
										updatefiles++;
									}
								} else {
									// insert file
									currentFVC = new Database.FieldValueCollection();
									// New records get the next files id and a lower-cased bare
									// file name, and are marked dirty so a later file upload picks
									// them up.
									currentFVC["iid"] = shop.db.newID("files");
									currentFVC["cfqfn"] = filename;
									currentFVC["cfilename"] = fname.ToLower();
									currentFVC["chash"] = MD5;
									currentFVC["mextra"] = extrainfo;
									currentFVC["ctable"] = this.Name;
									currentFVC["ldirty"] = true;
									shop.db.Insert("files", currentFVC);
									newfiles++;
								}
							}
						}
					}
				}
				// The reader is closed for each field; the connection opened before the loop is
				// closed once after it.
				Database.Close(dr);
			}
			Application.Instance.Log.Write("Processed " + updatefiles.ToString() + " updated files, " + newfiles.ToString() + " new files");
			shop.db.CloseConnection();
		}
		#endregion

		#region Upload methods.
		public virtual bool UploadAllFiles(WSDL wsdl) {
			this.wsdl = wsdl;
			return UploadDataset("");
		}
		public virtual bool UploadModifiedFiles(WSDL wsdl) {
			this.wsdl = wsdl;
			return UploadDataset("");
		}
		/// <summary>
		/// Selects every id, deleted rows included; UploadRecord turns those into delete rows.
		/// </summary>
		public virtual bool UploadAll(WSDL wsdl) {
			this.wsdl = wsdl;
			return UploadDataset(shop.db.Query("SELECT iid FROM " + this.Name));
		}
		/// <summary>
		/// Only rows whose dirty flag is set are uploaded.
		/// </summary>
		public virtual bool UploadModified(WSDL wsdl) {
			this.wsdl = wsdl;
			return UploadDataset(shop.db.Query("SELECT iid FROM " + this.Name + " WHERE lDirty=.T."));
		}
		/// <summary>
		/// Writes the table to a text file built from the export header, the per-row template and
		/// the footer in TableDefs, zips it and uploads the zip. When there are no dirty rows,
		/// nothing is sent and the method returns true.
		/// </summary>
		public virtual bool UploadZipped(WSDL wsdl) {
			this.wsdl = wsdl;
			if (shop.db.CountRecords(this.Name, "ldirty") > 0) { // no need to export the whole table if nothing has changed..
				string header = shop.TableDefs.GetText("tables/table[@name='" + this.Name + "']/export/header", "OPEN TABLE\t" + this.Name + "\r\nDELETE FROM " + this.Name);
				string template = shop.TableDefs.GetText("tables/table[@name='" + this.Name + "']/export/template");
				string footer = shop.TableDefs.GetText("tables/table[@name='" + this.Name + "']/export/footer", "PACK TABLE\t" + this.Name);
				// Deleted rows are left out; with the default header, which deletes all web rows
				// first, the file replaces the whole web table.
				DataReader dr = shop.db.Query("SELECT * FROM " + this.Name + " WHERE ! lDeleted");
				if (Database.HasResults(dr)) {
					using (StreamWriter s = new StreamWriter(wsdl.LocalPath + @"\" + this.Name + ".sql.txt")) {
						s.WriteLine(header);
						while (dr.Read()) {
							string rectemp = template;
							// Each "[field]" placeholder is replaced by that column's escaped
							// value for the current row. Replace swaps every copy at once, so
							// later matches of the same name find nothing left to change.
							for (Match m = Regex.Match(template, @"\[([^\]]+)]"); m.Success;m=m.NextMatch()) {
								rectemp = rectemp.Replace("[" + m.Groups[1].Value + "]", Database.Escape(dr.ValueString[m.Groups[1].Value]));
							}
							s.WriteLine(rectemp);
						}
						s.WriteLine(footer);
						s.Close();
						s.Dispose();
					}
				}
				Database.Close(dr);
				Zip.CreateZipfile(wsdl.LocalPath + @"\" + this.Name + ".sql.txt.zip", wsdl.LocalPath + @"\" + this.Name + ".sql.txt");
				File.Delete(wsdl.LocalPath + @"\" + this.Name + ".sql.txt");
				// The zip goes through the files table with the "__SHOPTABLE__" marker; this
				// method does not clear dirty flags.
				return UploadFile(this.Name + ".sql.txt.zip", wsdl);
			}
			return true;
		}
		#region regular upload
		/// <summary>
		/// Upload a specific file (as filename) from the local path.
		/// </summary>
		public bool UploadFile(string filename, WSDL wsdl) {
			Objects.Tables.Files filestable = new NorteTo.Objects.Tables.Files(shop, this.fbh);
			filestable.wsdl = wsdl;
			// The whole file is read into memory before it is sent.
			FileStream fs = new FileStream(wsdl.LocalPath + @"\" + filename, FileMode.Open, FileAccess.Read);
			BinaryReader reader = new BinaryReader(fs);
			Byte[] fileData = reader.ReadBytes((int)reader.BaseStream.Length);
			int sent = filestable.SendFileData(fileData, filename, "__SHOPTABLE__");
			reader.Close();
			fs.Close();
			// Success needs a non-negative SendFileData result and a successful flush of the files
			// batch.
			return sent >= 0 && filestable.SendBatch();
		}

		/// <summary>
		/// Adds a request to clear the web table to the batch.
		/// </summary>
		public virtual void Clear(WSDL wsdl) {
			this.wsdl = wsdl;
			// The clear request is only queued; it goes out with the next SendBatch in front of
			// any rows added after it.
			string data = "<cleartable />";
			AddToBatch(data);
			// Deleted rows are marked clean so they are not also sent as delete rows;
			// UploadDataset's final purge then removes them locally.
			shop.db.QueryScalar("UPDATE " + this.Name + " SET ldirty=.F. WHERE ldeleted=.T.");
		}

		/// <summary>
		/// Uploads the records whose id is in the first column of the reader and clears their dirty-flags.
		/// </summary>
		protected bool UploadDataset(DataReader dr) {
			// Each id from the reader is queued through UploadRecord, which may flush full batches
			// along the way. The remainder is sent at the end, and dirty flags are cleared only
			// when that send works.
			ProcessedIDs = new List<int>();
			if (Database.HasResults(dr)) {
				int i = 0;
				while (dr.Read()) {
					i++;
					if (this.fbh != null) {
						this.fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, null, i, dr.RecordCount));
						// On abort the loop stops; the check after it returns false without
						// sending, so no flags are cleared.
						if (this.fbh.Abort()) break;
					}
					ProcessedIDs.Add(dr.ValueInt[0]);
					// A negative result means abort or a failed intermediate send; the method
					// returns at once, so rows already sent in earlier batches stay dirty and are
					// sent again next time.
					if (UploadRecord(dr.ValueInt[0]) < 0) {
						Database.Close(dr);
						return false;
					}
				}
			}
			Database.Close(dr);
			if (fbh != null && fbh.Abort()) return false;
			if (SendBatch()) {
				foreach (int id in ProcessedIDs) {
					shop.db.QueryScalar("UPDATE " + this.Name + " SET lDirty=.F. WHERE iid=?", id);
				}
				// Rows that are deleted and now clean are removed for good, including those
				// cleaned by Clear.
				shop.db.QueryScalar("DELETE FROM " + this.Name + " WHERE ldirty=.F. AND ldeleted=.T.");
				ProcessedIDs.Clear();
				return true;
			}
			return false;
		}
		protected bool UploadDataset(string filename) {
			return true;
		}

		protected virtual int UploadRecord(int id) {
			// Loads all columns of the row and builds its XML row through the overload below.
			Database.FieldValueCollection fvc = shop.db.GetRecordFVC(Name, "*", "iid=?", id);
			return UploadRecord(fvc);
		}
		/// <summary>
		/// Adds a single record to the batch as a row with its action (delete, noinsertupdate or update).
		/// </summary>
		protected virtual int UploadRecord(Database.FieldValueCollection fvc) {
			// Returns -1 on abort or a failed flush, 0 when the row was skipped or only buffered,
			// and 1 when it triggered a successful flush.
			if (fbh != null && fbh.Abort()) {
				fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.Error, null, -1, "Synchronisatie afgebroken"));
				return -1;
			}
			bool deleted = (bool)fvc["ldeleted"];
			// A deleted row is not sent when the table has deletewebrecords="false", but
			// UploadDataset still treats it as processed, so it is cleaned and purged locally.
			if (deleted && shop.TableDefs.GetText("tables/table[@name='" + Name + "']/@deletewebrecords") == "false") return 0;
			bool noinsert = false;
			if (shop.TableDefs.GetText("tables/table[@name='" + Name + "']/@noinsertonwebupdate") == "true") {
				noinsert = true;
			}
			// Deletion takes precedence: a deleted row in a table with noinsertonwebupdate="true"
			// still gets action "delete".
			string action = deleted ? "delete" : (noinsert ? "noinsertupdate" : "update");
			string data = "<row action=\"" + action + "\">";
			foreach (string key in fvc.Keys) {
				// A column is left out only with an explicit webexport="false"; columns without a
				// definition are exported, and non-ASCII characters are encoded.
				if (shop.TableDefs.GetText("tables/table[@name='" + Name + "']/fields/field[@name='" + key + "']/@webexport") != "false") {
					data += Utils.EncodeNonASCIIXml(MelriNor.Xml.Utils.TaggedXmlValue(key, fvc[key]));
				}
			}
			data += "</row>";
			return AddToBatch(data);
		}

		#endregion

		#region Download methods.
		/// <summary>
		/// Loads in all the web's records.
		/// </summary>
		public virtual void DownloadAll(WSDL wsdl) {
			this.wsdl = wsdl;
			// The request is an empty element named after the table, for example
			// "<products></products>"; the boolean result of writing is not returned.
			string requestdata = "<" + this.Name + "></" + this.Name + ">";
			string received = RetrieveData(requestdata);
			WriteLocalDataset(received);
		}
		/// <summary>
		/// Loads all records that have been marked modified for this table from the web.
		/// </summary>
		public virtual bool DownloadModified(WSDL wsdl) {
			this.wsdl = wsdl;
			return true;
		}
		#endregion
		#endregion

		#region HTTP capable methods
		/// <summary>
		/// Parses an xml dataset and updates the local table(s) with it.
		/// </summary>
		protected bool WriteLocalDataset(String data) {
			// Returns false on abort, on a response that does not parse, or on an error element
			// anywhere in it; otherwise each row element at any depth is written locally.
			if ((this.fbh != null) && (this.fbh.Abort())) {
				fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.Error, null, -1, "Synchronisatie afgebroken"));
				return false;
			}
			Document doc;
			Node root;
			NodeList nl;
			try {
				doc = new Document(data);
			} catch(Exception e) {
				if (fbh != null) { fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.Error, null, -1, e.Message)); }
				return false;
			}
			root = doc.SelectSingleNode(".//error");
			if (root != null) {
				if (fbh != null) { fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.Error, null, -1, root.GetText(".//description"))); }
				return false;
			}
			nl = doc.SelectNodes("//row");
			foreach (Node record in nl) {
				WriteLocalRecord(record);
			}
			return true;
		}
		/// <summary>
		/// Writes a signle record locally.
		/// </summary>
		protected virtual void WriteLocalRecord(Node record) {
			// Hands the row node to the database's Update with id 0; subclasses override this for
			// other mappings.
			shop.db.Update(this.Name, 0, record);
		}

		/// <summary>
		/// Returns 0 while buffering, 1 after a successful flush and -1 after a failed one. A flush
		/// happens only once the length passes BatchSize, so a sent batch can exceed that size by
		/// up to one row.
		/// </summary>
		protected int AddToBatch(string data) {
			Batch.Append(data);
			if (Batch.Length > shop.syncsettings.BatchSize) {
				bool success = SendBatch();
				Batch = new StringBuilder();
				if (!success) return -1; // abort..
				return 1;
			}
			return 0;
		}
		/// <summary>
		/// Sends the current batch to the webserver and returns the response.
		/// </summary>
		protected bool SendBatch() {
			// Returns true when the batch is empty. A sent batch is cleared, whatever the answer.
			if (fbh != null && fbh.Abort()) return false;
			if (Batch.Length > 0) {
				// the response will be the submitted batch with some additional status-info..
				string data = "<" + Name + ">";
				data += Batch.ToString();
				data += "</" + Name + ">";
				string response = PostData(data);
				Batch = new StringBuilder();
				// The response is searched for an error element at any depth; PostData turns
				// transport exceptions into such an element too.
				Document doc = new Document(response);
				Node root = doc.SelectSingleNode(".//error");
				if (root != null) {
					if (fbh != null) { fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.Error, null, -1, root.GetText(".//description"))); }
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Send the data to the webserver and returns the result.
		/// </summary>
		protected string PostData(string data) {
			// Every request is a shopdata element holding the service identification followed by
			// the payload.
			string senddata = "<shopdata>";
			senddata += wsdl.Identification;
			senddata += data;
			senddata += "</shopdata>";
			string response = "";
			// Writetofile changes only the wording of the progress messages.
			if (wsdl.Writetofile) {
				fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "batch vullen... (" + senddata.Length.ToString() + " bytes)"));
			} else {
				fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "data verzenden naar webwinkel... (" + senddata.Length.ToString() + " bytes)"));
			}
			try {
				// Exceptions become an error document with code 0, so callers handle transport and
				// server errors the same way.
				response = wsdl.PostData(senddata);
			} catch(Exception e) {
				response = "<error>";
				response += MelriNor.Xml.Utils.TaggedXmlValue("code", "0");
				response += MelriNor.Xml.Utils.TaggedXmlValue("description", e.Message);
				response += "</error>";
			}
			if (wsdl.Writetofile) {
				fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "batch vullen OK (" + senddata.Length.ToString() + " bytes)"));
			} else {
				fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "data verzenden naar webwinkel OK (" + senddata.Length.ToString() + " bytes)"));
			}
			return response;
		}

		/// <summary>
		/// Requests the webserver for data to sync and returns the result.
		/// </summary>
		protected string RetrieveData(string data) {
			// Builds the same envelope as PostData and turns failures into the same error
			// document, which WriteLocalDataset then reports.
			string senddata = "<shopdata>";
			senddata += wsdl.Identification;
			senddata += data;
			senddata += "</shopdata>";
			string response = "";
			try {
				fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "data ophalen van webwinkel..."));
				response = wsdl.RetrieveData(senddata);
			} catch(Exception e) {
				response = "<error>";
				response += MelriNor.Xml.Utils.TaggedXmlValue("code", "0");
				response += MelriNor.Xml.Utils.TaggedXmlValue("description", e.Message);
				response += "</error>";
			}
			return response;
		}

		#region BackOffice methods
		/// <summary>
		/// Imports records from backoffice and updates them locally.
		/// </summary>
		public void ImportFromBackOffice() {
			// Dirty flags are recomputed whenever the import started, even if it was aborted
			// part-way.
			if(_ImportFromBackOffice()) {
				if (fbh != null) { fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.NewSection, "Import", 0, "Determine dirty-flags", 0, 0)); }
				SetDirtyFlagsBasedOnMD5();
			}
		}
		protected virtual bool _ImportFromBackOffice() {
			// Returns true once InitImport succeeds, whatever happens after that.
			bool ret = false;
			if (bo != null) {
				Application.Instance.Log.Write("Start import from BackOffice");
				if (bo.InitImport(BOFilters)) {
					ret = true;
					int i = 0;
					fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "Setting lImport to false...", 0, 0));
					// All rows are first marked as not imported; every record read sets limport
					// again, so rows still unmarked afterwards were missing from the source.
					shop.db.QueryScalar("UPDATE " + Name + " SET lImport=.F.");
					FVCCache = new Dictionary<int, Database.FieldValueCollection>();
					int recs = 0;
					Database.FieldValueCollection fvc;
					while((fvc = bo.GetRecord()) != null) {
						recs++;
						if (fbh.Abort()) {
							fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.Error, null, -1, "Synchronisatie afgebroken"));
							break;
						}
						i++;
						// When the source size is known, progress is shown in kilobytes read;
						// otherwise it uses record counts.
						if (this.bo.GetFileSize() > 0) {
							int curr = this.bo.GetCurrentPosition() / 1024;
							int max = this.bo.GetFileSize() / 1024;
							fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "Records lezen", curr, max));
						} else {
							fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -2, "Records lezen", i, this.bo.RecordCount > 0 ? this.bo.RecordCount : i));
						}
						int iid = 0;
						// A record without IDField keeps iid 0 and is inserted as a new row.
						if (fvc.ContainsKey(IDField)) {
							if (checkUppercaseID) {
								iid = shop.db.GetValueInt(Name, "iid", IDField + " IN (?,?)", fvc[IDField], fvc[IDField].ToString().Trim().ToUpper());
							} else {
								iid = shop.db.GetValueInt(Name, "iid", IDField + "=?", fvc[IDField]);
							}
						}
						UpdateFieldtypes(fvc);
						fvc["limport"] = true;
						// New rows are marked dirty here; updated rows are marked dirty later by
						// the MD5 check when their content changed.
						if (iid <= 0) { // insert
							fvc["ldirty"] = true;
							iid = InsertBORecord(fvc);
						} else { // update
							fvc["iid"] = iid;
							UpdateBORecord(fvc);
						}
						FVCCache[(int)fvc["iid"]] = fvc;
					}
					this.bo.CloseImport();
					// This count is used only in the log lines.
					int notimported = shop.db.CountRecords(Name, "lImport=.F. AND lDeleted=.F.");
					if (!fbh.Abort()) {
						Application.Instance.Log.Write("Import from BO done, imported " + recs.ToString() + " records, abort=False, about to delete " + notimported.ToString() + " recs");
						// Rows missing from the source are marked deleted only when the import was
						// not aborted and the filters do not set dontdeleterecords="true".
						if (BOFilters.GetText("import/@dontdeleterecords") != "true") {
							SetDeletedFlagsAfterImport();
						}
					} else {
						Application.Instance.Log.Write("Import from BO done, imported " + recs.ToString() + " records, abort=True, NOT deleting " + notimported.ToString() + " recs");
					}
					// also import from nested xml tables:
					Dictionary<int, Dictionary<string,string>> saveadditionalrecords = new Dictionary<int, Dictionary<string,string>>();
					// Each additionalfile node describes another source whose records fill fields
					// of rows already in this table.
					foreach (Node additionalfile in BOFilters.SelectNodes("import/additionalfile")) {
						Application.Instance.Log.Write("Importing additional file");
						BackOffice additionalbo = BackOfficeFactory.CreateBackOffice(shop, this, additionalfile, fbh);
						string filename = additionalfile.GetText("import/file");
						// A relative file is taken from the data path; GetFileList may expand it
						// to several files, and each is imported through a copy of the node
						// holding the concrete path.
						if (!System.IO.Path.IsPathRooted(filename)) filename = Utils.AddBS(shop.localsettings.DataPath) + filename;
						var files = Misc.GetFileList(filename);
						foreach(var file in files) {
							var filefilenode = additionalfile.Clone();
							filefilenode.SetText("import/file", file);
							if (additionalbo.InitImport(filefilenode)) {
								fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.NewSection, "Synchronisatie", -1, "Importeren " + filefilenode.GetText("@title"), 0, 0));
								i = 0;
								recs = 0;
								while ((fvc = additionalbo.GetRecord()) != null) { // get record for nested xml table:
									recs++;
									if (fbh.Abort()) {
										fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.Error, null, -1, "Synchronisatie afgebroken"));
										break;
									}
									i++;
									if (additionalbo.GetFileSize() > 0) {
										int curr = additionalbo.GetCurrentPosition() / 1024;
										int max = additionalbo.GetFileSize() / 1024;
										fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, null, curr, max));
									} else {
										fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, null, i, i));
									}
									UpdateFieldtypes(fvc);
									// handle filter:
									Node filtertr = filefilenode.SelectSingleNode("import/filters/filter[@foreignkey='true']");
									// Records are skipped when there is no foreign-key filter or
									// when the key field is missing or blank.
									if (filtertr == null || !fvc.ContainsKey(filtertr.GetText("shopfield")) || fvc[filtertr.GetText("shopfield")].ToString().Trim().Length == 0) continue;
									// The key is matched against both the raw value and its
									// trimmed upper-case form.
									int foreignid = shop.db.GetValueInt(Name, "iid", filtertr.GetText("shopfield") + " IN (?,?)", fvc[filtertr.GetText("shopfield")], fvc[filtertr.GetText("shopfield")].ToString().Trim().ToUpper());
									Database.FieldValueCollection extrafvc = null;
									// The target row comes from the cache or from an existing row;
									// if there is neither, a new row is created only when
									// addrecords="true", and otherwise the record is ignored.
									if (FVCCache.ContainsKey(foreignid) == true) {
										extrafvc = FVCCache[foreignid];
									} else if (foreignid > 0) {
										extrafvc = new Database.FieldValueCollection();
										extrafvc["iid"] = foreignid;
										FVCCache[foreignid] = extrafvc;
									} else if (additionalfile.GetText("import/@addrecords") == "true") { // create new record..
										extrafvc = new Database.FieldValueCollection();
										extrafvc[filtertr.GetText("shopfield")] = fvc[filtertr.GetText("shopfield")];
										extrafvc["limport"] = true;
										foreignid = InsertBORecord(extrafvc);
										FVCCache[foreignid] = extrafvc;
									}
									if (extrafvc != null) {
										// merge previous with current data:
										Database.FieldValueCollection mergedfvc = null;
										foreach (string key in fvc.Keys) {
											if (key == filtertr.GetText("shopfield")) continue;
											// Non-string values overwrite the target when they are
											// missing or differ, and they are written at once
											// through mergedfvc.
											if (!(fvc[key] is string)) { // don't try to merge or combine different types
												if (!extrafvc.ContainsKey(key) || extrafvc[key] != fvc[key]) {
													extrafvc[key] = fvc[key];
													if (mergedfvc == null) mergedfvc = new Database.FieldValueCollection();
													mergedfvc[key] = fvc[key];
												}
												continue;
											}
											// String values build up per target row and key,
											// seeded the first time from the target's values when
											// the key is present there and from "" otherwise.
											if (!saveadditionalrecords.ContainsKey(foreignid)) saveadditionalrecords[foreignid] = new Dictionary<string, string>();
											if (!saveadditionalrecords[foreignid].ContainsKey(key)) {
												saveadditionalrecords[foreignid][key] = "";
												if (extrafvc.ContainsKey(key)) saveadditionalrecords[foreignid][key] = (string)extrafvc[key];
											}
											string newval = (string)fvc[key];
											string newtrim = newval.Trim();
											// An "<xml>" value is merged into XML already
											// collected, either appending children in mode "add"
											// or through MergeNode; if nothing collected is XML,
											// it replaces the value. For plain text, records "A"
											// then "B" on an empty seed give "AB".
											if (newtrim.StartsWith("<xml>")) {
												// new-value is XML, and needs to be merged..
												if (saveadditionalrecords[foreignid][key].StartsWith("<xml")) {
													Document newxml = new Document(saveadditionalrecords[foreignid][key]);
													Document valxml = new Document(newtrim);
													if (filefilenode.GetText("import/filters/filter[shopfield='" + key + "']/@mode") == "add") {
														foreach (Node addnode in valxml.Root.SelectNodes("*")) {
															newxml.Root.AppendChild(newxml.ImportNode(addnode, true));
														}
													} else {
														newxml.Root.MergeNode(valxml.Root);
													}
													saveadditionalrecords[foreignid][key] = newxml.OuterXml;
												} else {
													saveadditionalrecords[foreignid][key] = newtrim;
												}
											} else if (newval.StartsWith("[LC{BLOCK}]")) {
												saveadditionalrecords[foreignid][key] = Utils.AddLanguageBlock(saveadditionalrecords[foreignid][key], newval);
											} else {
												saveadditionalrecords[foreignid][key] += newval;
											}
											// The cached values are kept in step so later records
											// see the combined value.
											extrafvc[key] = saveadditionalrecords[foreignid][key];
										}
										if (mergedfvc != null) shop.db.Update(Name, foreignid, mergedfvc);
									}
								}
								additionalbo.CloseImport();
								// With deleteafterimport="true", the source file is moved into a
								// "deleted" subfolder, replacing a file of the same name there; if
								// that folder does not exist, the file is deleted.
								if (additionalfile.GetText("import/@deleteafterimport") == "true") {
									// remove file
									System.IO.FileInfo fx = new System.IO.FileInfo(filefilenode.GetText("import/file"));
									if (fx.Exists) {
										string deletepath = fx.DirectoryName + "\\deleted";
										System.IO.DirectoryInfo deletedir = new System.IO.DirectoryInfo(deletepath);
										if (deletedir.Exists) {
											System.IO.FileInfo fx2 = new System.IO.FileInfo(deletepath + "\\" + fx.Name);
											if (fx2.Exists) fx2.Delete();
											fx.MoveTo(deletepath + "\\" + fx.Name);
										} else {
											fx.Delete();
										}
									}
								}
								Application.Instance.Log.Write("Import additional file done, imported " + recs.ToString() + " records, abort=" + fbh.Abort().ToString());
							}
						}
					}
					// save the updated database records:
					if (fbh != null) { fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.NewSection, null, -1, "Gegevens opslaan", 0, saveadditionalrecords.Keys.Count)); }
					i = 0;
					// Combined string values are written once per target row, and only keys whose
					// trimmed value changed; iid is removed so it is not part of the update.
					foreach (int foreignid in saveadditionalrecords.Keys) {
						if (fbh.Abort()) {
							fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.Error, null, -1, "Synchronisatie afgebroken"));
							break;
						}
						fvc = shop.db.GetRecordFVC(Name, "*", "iid=?", foreignid);
						fvc.Remove("iid");
						bool write = false; // only write fields that have been changed..
						foreach (string key in saveadditionalrecords[foreignid].Keys) {
							if (fvc[key].ToString().Trim() != saveadditionalrecords[foreignid][key].Trim()) {
								fvc[key] = saveadditionalrecords[foreignid][key].Trim();
								write = true;
							}
						}
						if (write) shop.db.Update(Name, foreignid, fvc);
						i++;
						if (fbh != null) { fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, null, i, saveadditionalrecords.Keys.Count));}
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Sets the local dirty-flag (lDirty) by comparing the current MD5 fingerprint (set in cHash) with the actual record data.
		/// </summary>
		protected virtual void SetDirtyFlagsBasedOnMD5() {
			int i = 0;
			// Hashes every column except chash and ldirty; a table lacking either column stops at
			// the first row.
			DataReader dr = shop.db.Query("SELECT * FROM " + Name + " WHERE iid>0");
			if (Database.HasResults(dr)) {
				while (dr.Read()) {
					Database.FieldValueCollection fvc = shop.db.GetRecordFVC(dr);
					if (!fvc.ContainsKey("chash")) break;
					if (!fvc.ContainsKey("ldirty")) break;
					i++;
					fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, null, -1, null, i, dr.RecordCount));
					string hash = fvc["chash"].ToString().Trim();
					fvc.Remove("chash");
					fvc.Remove("ldirty");
					string MD5 = fvc.MD5();
					// Only a mismatch is written, setting dirty and storing the new hash; rows
					// that match keep their current dirty flag.
					if (hash != MD5) shop.db.QueryScalar("UPDATE " + Name + " SET ldirty=.T., chash=? WHERE iid=?", MD5, fvc["iid"]);
				}
			}
			Database.Close(dr);
		}
		protected virtual void SetDeletedFlagsAfterImport() {
			// Deleted rows are also marked dirty so the next upload sends them as delete rows.
			shop.db.QueryScalar("UPDATE " + this.Name + " SET ldeleted=.T., lDirty=.T. WHERE lImport=.F. AND lDeleted=.F. ");
		}
		protected virtual void UpdateBORecord(Database.FieldValueCollection fvc) {
			shop.db.Update(this.Name, (int)fvc["iid"], fvc);
		}
		protected virtual int InsertBORecord(Database.FieldValueCollection fvc) {
			// The new id is taken before the insert and returned so callers can cache the row
			// under it.
			int newid = shop.db.newID(Name);
			fvc["iid"] = newid;
			shop.db.Insert(this.Name, fvc);
			return newid;
		}
		protected virtual void UpdateFieldtypes(Database.FieldValueCollection fvc) {
			List<string> fields = new List<string>();
			// Keys are copied first because values are replaced while looping.
			foreach (string key in fvc.Keys) fields.Add(key);
			foreach (string key in fields) {
				string type = shop.TableDefs.GetText("tables/table[@name='" + Name + "']/fields/field[@name='" + key + "']/@type");
				switch (type) {
				case "bool":
					// Only the exact text "true" becomes true; "True" or "1" becomes false.
					if (fvc[key].ToString() == "true") {
						fvc[key] = true;
					} else {
						fvc[key] = false;
					}
					break;
				case "int":
					fvc[key] = Misc.StringToInt(fvc[key].ToString());
					break;
				case "number":
					// Commas become dots before parsing, so "12,50" is parsed as "12.50".
					fvc[key] = Misc.StringToDecimal((fvc[key].ToString()).Replace(',', '.'));
					break;
				case "date":
					fvc[key] = MelriNor.Xml.Utils.XmlDateToDateTime(fvc[key].ToString());
					break;
				default:
					break;
				}
			}
		}

		public virtual void ExportToBackOffice() {
			if (this.bo != null) {
				if (this.bo.InitExport(BOFilters)) {
					shop.db.OpenConnection();
					bool anyexported = false;
					bool complete = true;
					foreach (Node exportfile in BOFilters.SelectNodes("export")) {
						// The same dirty query runs for each export node, so every export file
						// receives the same set of rows.
						DataReader dr = shop.db.Query("SELECT iid FROM " + Name + " WHERE ldirtybo=.T.");
						anyexported = Database.HasResults(dr);
						// When there are rows but StartExport fails, the export is marked
						// incomplete, so the flags are kept.
						if (anyexported && this.bo.StartExport(exportfile)) {
							int i = 0;
							while (dr.Read()) {
								Database.FieldValueCollection fvc = shop.db.GetRecordFVC(Name, "*", "iid=?", dr.ValueInt[0]);
								bo.WriteRecord(fvc);
								i++;
								if (fbh != null) {
									fbh.Update(new Helpers.Feedback(Helpers.Feedback.Actions.IntermediateUpdate, "table", -1, this.Name, i, dr.RecordCount));
									if (fbh.Abort()) { complete = false; break; }
								}
							}
							bo.CloseExport();
						}
						else if (anyexported) complete = false;
						Database.Close(dr);
					}
					// Clears lDirtyBo on every record, including any added after the query ran, but
					// only when every export ran to its end.
					if (anyexported && complete) shop.db.QueryScalar("UPDATE " + Name + " SET lDirtyBo=.F.");
					shop.db.CloseConnection();
				}
			}
		}

		#endregion
		#endregion

		#region Methods for extra filters in the backoffice file.
		/// <summary>
		/// Default hooks for extra filters: HandleFilter returns false and HandleExportFilter
		/// returns an empty string unless a subclass overrides them.
		/// </summary>
		public virtual bool HandleFilter(Node filter, Database.FieldValueCollection fvc, string value) {
			return false;
		}
		public virtual string HandleExportFilter(Node filter, Database.FieldValueCollection fvc) {
			return "";
		}
		#endregion
	}
}
