/*
 * Shows the rows of one database table in a read-only, virtual-mode grid, driven by an XML table
 * definition. InitTable must be called before the form is used: it stores the shop and definition,
 * builds the ORDER BY and search columns, and loads the iid of every non-deleted row into iids.
 * The grid's RowCount always follows iids.Count, and CellValueNeeded reads one record at a time,
 * caching it in fvc and its parsed XML columns in fvcXml. Double-click editing, new records, soft
 * deletes and sync flags all write through shop.db and then repaint the grid. Derived forms
 * customise behaviour through the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorteTo.Objects;
using NorteTo.Helpers;
using MelriNor.Xml;

namespace NorteTo.UI
{
	public class frmTable : Form
	{
		#region Vars
		/// <summary>
		/// Supplies the database (db) and the shared table definitions (TableDefs) used by every
		/// query and editor here.
		/// </summary>
		protected NorteTo.Objects.Shop shop;
		protected Node TableDef;
		/// <summary>
		/// The grid/field nodes of the definition; node i describes grid column i in
		/// CellValueNeeded.
		/// </summary>
		protected NodeList fields;
		protected string TableName;
		/// <summary>
		/// The single record last read for the grid, or null when none is cached; it is checked
		/// against the row's iid before reuse.
		/// </summary>
		protected NorteTo.Objects.Database.FieldValueCollection fvc;
		/// <summary>
		/// Parsed XML documents of the cached record's columns, keyed by column name, so a column
		/// is parsed once per record; it is reset whenever fvc is dropped.
		/// </summary>
		protected NorteTo.Objects.Database.FieldValueCollection fvcXml;
		/// <summary>
		/// Extra condition ANDed into every row query; it must be set before InitTable to affect
		/// the first load.
		/// </summary>
		public string WhereClause = "";
		/// <summary>
		/// Comma-separated columns whose concatenated text is matched against search keywords.
		/// </summary>
		protected string SearchColumns = "";
		/// <summary>
		/// Used only when the definition has no search element; it must be set before InitTable.
		/// </summary>
		public string DefaultSearchColumns = "";
		/// <summary>
		/// Either empty or " ORDER BY &lt;field&gt;", appended to each row query.
		/// </summary>
		protected string OrderBy = "";
		/// <summary>
		/// Maps grid row index to record iid; row i of the grid shows record iids[i].
		/// </summary>
		protected List<int> iids;
		/// <summary>
		/// The last keywords searched, so a repeated text does not query again.
		/// </summary>
		private string currentKeywords = "";
		/// <summary>
		/// Holds -1 while a new record is being entered or after a cancel, otherwise the iid given
		/// to the inserted record.
		/// </summary>
		protected int LastAddedRecordID;
		/// <summary>
		/// The iid under the last right-click, or 0 when the click was not on a data row.
		/// </summary>
		protected int selectedID;
		#endregion

		#region Constructor
		public frmTable()
		{
			// Mono scales a form as soon as its layout resumes, and a derived form's own
			// InitializeComponent would scale these controls a second time: layout resumes, and
			// the form scales once, when it loads.
			this.SuspendLayout();
			InitializeComponent();
			// Loads the icon as a resource named "Application.ico" relative to the type of the
			// running application instance.
			this.Icon = new Icon(NorteTo.Application.Instance.GetType(), "Application.ico");
		}

		protected override void OnLoad(EventArgs e)
		{
			this.ResumeLayout();
			base.OnLoad(e);
		}
		#endregion

		#region Initialization
		/// <summary>
		/// Returns false and leaves the form unchanged when either argument is null. For example,
		/// with WhereClause "ctype=1" and sort field "cname" the query becomes "SELECT iid FROM t
		/// WHERE ctype=1 AND !ldeleted ORDER BY cname".
		/// </summary>
		public bool InitTable(NorteTo.Objects.Shop shop, Node TableDef)
		{
			if (shop == null || TableDef == null)
			{
				return false;
			}
			this.shop = shop;

			this.TableDef = TableDef;
			// Uses the title attribute, falling back to the table name.
			Text = TableDef.GetText("@title", TableDef.GetText("@name"));

			tableGrid1.TableDef = TableDef;

			// Dropping the cache makes the first cell request read its record from the new table.
			fvc = null;
			fvcXml = new NorteTo.Objects.Database.FieldValueCollection();

			fields = TableDef.SelectNodes("grid/field");
			OrderBy = TableDef.GetText("grid/sort/@field");

			if (OrderBy.Length > 0)
			{
				OrderBy = " ORDER BY " + OrderBy;
			}

			// Falls back from the definition's search element to DefaultSearchColumns and finally
			// to the single column cboid.
			SearchColumns = TableDef.GetText("search");
			if (SearchColumns == "")
			{
				SearchColumns = DefaultSearchColumns;
			}
			if (SearchColumns == "")
			{
				SearchColumns = "cboid";
			}

			shop.db.OpenConnection();

			TableName = TableDef.GetText("@name").ToLower().Trim();

			string sWhere = WhereClause;
			if (sWhere != "")
			{
				sWhere += " AND ";
			}
			sWhere += "!ldeleted";

			if (sWhere != "")
			{
				sWhere = " WHERE " + sWhere;
			}

			DataReader rdr = shop.db.Query("SELECT iid FROM " + TableName + " " + sWhere + " " + OrderBy);
			iids = new List<int>();
			if (NorteTo.Objects.Database.HasResults(rdr))
			{
				while (rdr.Read())
				{
					iids.Add(rdr.ValueInt[0]);
				}
			}
			// Setting RowCount makes the virtual grid request cell values through CellValueNeeded.
			tableGrid1.RowCount = iids.Count;
			NorteTo.Objects.Database.Close(rdr);

			shop.db.CloseConnection();
			return true;
		}

		#endregion

		#region Methods
		/// <summary>
		/// Rebuilds iids from a keyword search and always returns true. With SearchColumns
		/// "cname,ccode" and keywords " Foo ", the condition is "('foo' $ LOWER(cname+ccode)) AND
		/// !ldeleted"; with WhereClause "x=1" it is wrapped as "(x=1) AND (...)". Empty keywords
		/// leave only the !ldeleted condition.
		/// </summary>
		public bool SearchTable(string keywords)
        {
			string sSQL = "";
			string sMatcher = "";
			DataReader rdr;

			if (keywords != "")
			{
				foreach (string s in SearchColumns.Split(",".ToCharArray()))
				{
					if (sMatcher.Length > 0)
					{
						sMatcher += "+";
					}
					sMatcher += s;
				}
				sMatcher = "('" + NorteTo.Objects.Database.Escape(keywords.ToLower().Trim()) + "' $ LOWER(" + sMatcher + "))";
			}
			sMatcher += (sMatcher.Length > 0 ? " AND " : "") + "!ldeleted";

			if (WhereClause.Length > 0)
			{
				sMatcher = "(" + WhereClause + ")" + (sMatcher.Length > 0 ? " AND " + sMatcher : "");
			}

			if (sMatcher.Length > 0)
			{
				sMatcher = " WHERE " + sMatcher;
			}

			sSQL = "SELECT iid FROM " + TableName + " " + sMatcher + " " + OrderBy;
			iids = new List<int>();

			shop.db.OpenConnection();
			rdr = shop.db.Query(sSQL);
			if (NorteTo.Objects.Database.HasResults(rdr))
			{
				while (rdr.Read())
				{
					iids.Add(rdr.ValueInt[0]);
				}
			}
			tableGrid1.RowCount = iids.Count;
            // The old selection indexes rows that now hold other iids, so it is cleared.
            tableGrid1.ClearSelection();
			NorteTo.Objects.Database.Close(rdr);

			shop.db.CloseConnection();
			tableGrid1.Invalidate();

           return true;
		}
		#endregion

		#region Events
		/// <summary>
		/// Fills one cell on demand. Out-of-range rows get an empty string. Because the grid asks
		/// for a row's cells together, caching one record costs roughly one query per row.
		/// </summary>
		private void tableGrid1_CellValueNeeded(object sender, System.Windows.Forms.DataGridViewCellValueEventArgs e)
		{
			if (iids == null || e.RowIndex < 0 || e.RowIndex >= iids.Count)
			{
				e.Value = "";
				return;
			}

			// A different row was requested, so the cached record and its parsed XML are
			// discarded.
			if (fvc != null && (int)fvc["iid"] != iids[e.RowIndex])
			{
				fvc = null;
				fvcXml = new NorteTo.Objects.Database.FieldValueCollection();
			}

			if (fvc == null)
			{
				shop.db.OpenConnection();
				fvc = shop.db.GetRecordFVC(TableName, "*", "iid=?", new object[] { iids[e.RowIndex] });
				shop.db.CloseConnection();
			}

			if (e.ColumnIndex >= 0 && e.ColumnIndex < fields.Count)
			{
				string fieldname = fields[e.ColumnIndex].GetText("@name");
				string fieldpath = "";

				// A name with a slash after its first character, such as "cxml/lang/nl", reads
				// column "cxml" and evaluates path "xml/lang/nl" inside that column's XML.
				int pos = fieldname.IndexOf('/');
				if (pos > 0)
				{ // dit is een field in een subItem
					fieldpath = "xml" + fieldname.Substring(pos);
					fieldname = fieldname.Substring(0, pos);

					if (!fvcXml.ContainsKey(fieldname))
					{
						((Dictionary<string, object>)fvcXml)[fieldname] = new Document(fvc[fieldname].ToString());
					}
				}
				e.Value = fvc[fieldname];

				if (fieldpath.Length > 0 && fvcXml.ContainsKey(fieldname))
				{
					e.Value = ((Document)fvcXml[fieldname]).GetText(fieldpath);
				}

				// Decimals go through Misc.DecimalToString; every other value becomes its plain
				// string.
				if (e.Value is decimal)
				{
					e.Value = Misc.DecimalToString((decimal)e.Value);
				}
				else
				{
					e.Value = e.Value.ToString();
				}
				
				string filter = fields[e.ColumnIndex].GetText("@language");
				if (filter.Length > 0)
				{
					e.Value = NorteTo.Objects.Utils.FilterLanguages(e.Value.ToString(), filter);
				}

				// The row style is set once per row, at column 0: a red background when ldirty is
				// true, otherwise a fresh default style that clears earlier colouring.
				if (e.ColumnIndex == 0)
				{
					DataGridViewCellStyle style = new DataGridViewCellStyle();
					if ((bool)fvc["ldirty"])
					{
						style.BackColor = Color.FromArgb(255, 128, 128);
						tableGrid1.Rows[e.RowIndex].DefaultCellStyle = style;
					}
					else
					{
						tableGrid1.Rows[e.RowIndex].DefaultCellStyle = style;
					}
				}
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		// Bepaal het Event
		public delegate void ItemDblClickEventHandler(object sender, TableEventArgs e);
		public event ItemDblClickEventHandler OnItemDblClick;

		/// <summary>
		/// Wraps the iid and position in TableEventArgs and raises OnItemDblClick, doing nothing
		/// when there are no subscribers.
		/// </summary>
		protected virtual void RaiseItemDblClick(int iid, int x, int y)
		{
			TableEventArgs e = new TableEventArgs();
			e.X = x;
			e.Y = y;
			e.iid = iid;
			if (OnItemDblClick != null)
			{
				OnItemDblClick(this, e);
			}
		}

		/// <summary>
		/// Returns null here, so a right-click shows no menu unless a derived form supplies one;
		/// iid is 0 for clicks outside data rows.
		/// </summary>
		protected virtual ContextMenu GetContextMenu(int iid)
		{
			return null;
		}
		#endregion

		/// <summary>
		/// Receives the cloned definition before any values are filled in; the returned node
		/// replaces it.
		/// </summary>
		protected virtual Node PreprocessEditgridXml(int iid, Node def)
		{
			return def;
		}
		/// <summary>
		/// Called after the record is written; its return value is ignored.
		/// </summary>
		protected virtual Node PostprocessEditgridXml(int iid, Node def)
		{
			return def;
		}

		protected virtual void EditRecord(int iid)
		{
			Document editedRecord = shop.db.QueryXML("SELECT * FROM " + TableName + " WHERE iid=?", iid);
			Node definition = shop.TableDefs.SelectSingleNode("tables/table[@name='" + TableName + "']");
			// Filling in values changes the definition, so a clone keeps shop.TableDefs unchanged.
			definition = definition.Clone();

			definition = PreprocessEditgridXml(iid, definition);

			// This local list shadows the fields member that describes the grid columns.
			NodeList fields = definition.SelectNodes("edit//field");
			foreach (Node field in fields)
			{
				string fieldname = field.GetText("@name");

				Node fieldDef = definition.SelectSingleNode("fields//field[@name='" + fieldname + "']");

				int pos = fieldname.IndexOf('/');
				if (pos >= 0)
				{ // dit is een field in een subItem
					string fieldname1 = fieldname.Substring(0, pos);
					string xml = editedRecord.GetText("result/rec/" + fieldname1);
					if (xml.Length > 0)
					{
						Document fieldNode = new Document(xml);
						NodeList nodes = fieldNode.SelectNodes("xml" + fieldname.Substring(pos));
						// For multival fields, one copy of the field is inserted before it per XML
						// node, carrying idx and value; otherwise the node texts are joined, e.g.
						// "a" and "b" give "a,b".
						if (fieldDef != null && fieldDef.GetBool("@multival"))
						{
							for (int i=0; i<nodes.Count; i++)
							{
								Node s = field.Clone();
								s.SetAttribute("idx", i.ToString());
								s.SetAttribute("value", nodes[i].InnerText);
								field.ParentNode.InsertBefore(s, field);
							}
						}
						else
						{
							string sep = "";
							foreach (Node n in nodes)
							{
								if (sep.Length > 0)
								{
									sep += ",";
								}
								sep += n.InnerText;
							}
							field.SetAttribute("value", sep);
						}
					}
				}
				else
				{
					if (editedRecord.SelectSingleNode("result/rec/" + fieldname) != null)
					{
						field.SetAttribute("value", editedRecord.GetText("result/rec/" + fieldname));
					}
				}
			}

			EditRecord window = new EditRecord(shop);
			window.TableDef = definition;
			if (window.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				bool boDirty = false;
				bool boMarkedDirty = false;
				// A hash of the record before any changes catches edits that the value comparisons
				// below do not flag, such as multival entries.
				string hash = Misc.MD5(editedRecord.OuterXml);

				// Selected again now that the multival copies are in the definition; after
				// RetrieveData the edited values are read from their @value attributes.
				fields = definition.SelectNodes("edit//field");
				window.RetrieveData();

				Node dirtyNode = editedRecord.SelectSingleNode("result/rec/ldirty");
				// When the user set ldirty to a non-empty value different from the stored one,
				// that choice is kept instead of being forced to true.
				if (dirtyNode != null && dirtyNode.Text != definition.GetText("edit//field[@name='ldirty']/@value") && definition.GetText("edit//field[@name='ldirty']/@value").Length > 0)
				{
					boMarkedDirty = true;
				}


				// Existing nodes at each multival path are removed, or an empty "<xml></xml>" is
				// started, so the loop below appends the dialog's entries afresh without
				// duplicates.
				foreach (Node node in definition.SelectNodes("fields//field[@multival='true']"))
				{
					string fieldname = node.GetText("@name");
					string fieldpath = "";

					int pos = fieldname.IndexOf('/');
					if (pos > 0)
					{ // dit is een field in een subItem
						fieldpath = "xml" + fieldname.Substring(pos);
						fieldname = fieldname.Substring(0, pos);
					}

					Node n = editedRecord.SelectSingleNode("result/rec/" + fieldname);
					if (n != null)
					{
						string xml = n.InnerText;
						if (xml.Length > 0)
						{
							Document d = new Document(xml);
							d.SelectNodes(fieldpath).RemoveAll();
							xml = d.OuterXml;
						}
						else
						{
							xml = "<xml></xml>";
						}
						n.Text = xml;
					}
				}

				foreach (Node node in fields)
				{
					bool isArray = definition.GetBool("fields/field[@name='" + node.GetText("@name") + "']/@multival");

					string fieldname = node.GetText("@name");
					string fieldpath = "";

					int pos = fieldname.IndexOf('/');
					if (pos > 0)
					{ // dit is een field in een subItem
						fieldpath = "xml" + fieldname.Substring(pos);
						fieldname = fieldname.Substring(0, pos);
					}

					Node n = editedRecord.SelectSingleNode("result/rec/" + fieldname);

					if (n != null)
					{
						if (pos > 0)
						{
							// Empty multival entries are skipped; each remaining one is appended
							// as a new node, while a single value reuses or creates its node.
							if (!isArray || node.GetText("@value").Length > 0)
							{
								string xml = n.InnerText;
								if (xml.Length == 0)
								{
									xml = "<xml></xml>";
								}
								Document d = new Document(xml);
								Node nn = d.SelectSingleNode(fieldpath);
								if (isArray)
								{
									nn = d.AppendPath(fieldpath);
								}
								else if (nn == null)
								{
									nn = d.CreatePath(fieldpath);
								}

								if (nn != null)
								{
									if (nn.InnerText != node.GetText("@value") && !isArray)
									{
										boDirty = true;
									}
									nn.InnerText = node.GetText("@value");
								}
								n.Text = d.OuterXml;
							}
						}
						else
						{
							// Any changed column except ldirty counts as a real change.
							if (node.GetText("@name") != "ldirty" && n.Text != node.GetText("@value"))
							{
								boDirty = true;
							}
							n.Text = node.GetText("@value");
						}
					}
				}

				if (!boDirty && Misc.MD5(editedRecord.OuterXml) != hash)
				{
					boDirty = true;
				}

				// Sets ldirty on the record unless the user chose its value in the dialog.
				if (boDirty && !boMarkedDirty)
				{ // change the dirty flag of the editrecord
					dirtyNode = editedRecord.SelectSingleNode("result/rec/ldirty");
					if (dirtyNode != null)
					{
						dirtyNode.Text = "true";
					}
				}

				if (boDirty)
				{// mark the table in this shop as dirty
					dirtyNode = editedRecord.SelectSingleNode("result/rec/ldirtybo");
					if (dirtyNode != null)
					{
						dirtyNode.Text = "true";
					}
				}
				
				// iid is taken out of the written fields; Update addresses the row through the iid
				// argument.
				dirtyNode = editedRecord.SelectSingleNode("result/rec/iid");
				if (dirtyNode != null)
				{
					dirtyNode.Remove();
				}

				shop.db.Update(TableName, iid, editedRecord.SelectSingleNode("/result/rec"));
				
				PostprocessEditgridXml(iid, definition);

				tableGrid1.Invalidate();
			}
		}

		/// <summary>
		/// LastAddedRecordID stays -1 if the dialog is cancelled. On OK the empty record receives
		/// the edited values by column name, ldirty true and a fresh iid from newID, and is
		/// inserted.
		/// </summary>
		protected virtual void NewRecord()
		{
			LastAddedRecordID = -1;
			Document newRecord = shop.db.EmptyRecordXML(TableName);
			// Cloned, as for EditRecord, so the values entered here stay out of the shared definition.
			Node definition = shop.TableDefs.SelectSingleNode("tables/table[@name='" + TableName + "']").Clone();
			NodeList fields = definition.SelectNodes("edit//field");
			foreach (Node field in fields)
			{
				field.SetAttribute("value", "");
			}
			EditRecord window = new EditRecord(shop);
			window.TableDef = definition;
			if (window.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
window.RetrieveData();
				foreach (Node node in fields)
				{
					Node n = newRecord.SelectSingleNode("result/rec/" + node.GetText("@name"));
					if (n != null)
					{
						n.Text = node.GetText("@value");
					}
				}
				Node n2 = newRecord.SelectSingleNode("result/rec/ldirty");
				if (n2 != null)
				{
					n2.Text = "true";
				}
				n2 = newRecord.SelectSingleNode("result/rec/iid");
				if (n2 != null)
				{
					n2.Remove();
				}

				LastAddedRecordID = shop.db.newID(TableName);
				n2 = newRecord.SelectSingleNode("result/rec");
				if (n2 != null)
				{
					n2.AppendChild("iid", LastAddedRecordID.ToString());
				}
				shop.db.Insert(TableName, newRecord.SelectSingleNode("/result/rec"));

				iids.Add(LastAddedRecordID); // dirty fix ivm shops
				// The new row is appended at the end of the grid, regardless of OrderBy, until the
				// next search or InitTable.
				this.tableGrid1.RowCount++;
			}
		}

		private void tableGrid1_CellMouseDoubleClick(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
		{
			// Header clicks have RowIndex -1 and open nothing.
			if (e.RowIndex >= 0 && e.RowIndex < iids.Count)
			{
				EditRecord(iids[e.RowIndex]);
			}
		}

		private void tableGrid1_CellMouseDown(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				int iid = 0;
				if (e.RowIndex >= 0 && e.RowIndex < iids.Count)
				{
					iid = iids[e.RowIndex];
				}
				selectedID = iid;

				ContextMenu menu = GetContextMenu(iid);
				if (menu != null)
				{
					// e.X and e.Y are relative to the cell, so the cell's origin is added to place
					// the menu in grid coordinates.
					Rectangle cellRect = tableGrid1.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);

					menu.Show(tableGrid1, new Point(e.X + cellRect.Left, e.Y + cellRect.Top));
				}
			}
		}

		/// <summary>
		/// After confirmation, sets ldirty on every row of the table. For articles and artclusters
		/// it also queues a 'clear' command for art_clust and marks all of its rows dirty;
		/// webgroups does the same for art_webgrp.
		/// </summary>
		private void synchroniseerTabelVolledigOpnieuwToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Tabel opnieuw synchroniseren?\r\n\r\nDit is veilig, hij doet niet langer een ClearShop!",
				"Bevestig aub", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
			{
				shop.db.QueryScalar("UPDATE " + TableName + " SET ldirty=.T.");

				switch (TableName)
				{
					case "articles":
						shop.db.QueryScalar("INSERT INTO syncqueue (iid, table, command) VALUES (?, ?, 'clear')", new object[] { shop.db.newID("syncqueue"), "art_clust" });
						shop.db.QueryScalar("UPDATE art_clust SET ldirty=.T.");
						break;
					case "artclusters":
						shop.db.QueryScalar("INSERT INTO syncqueue (iid, table, command) VALUES (?, ?, 'clear')", new object[] { shop.db.newID("syncqueue"), "art_clust" });
						shop.db.QueryScalar("UPDATE art_clust SET ldirty=.T.");
						break;
					case "webgroups":
						shop.db.QueryScalar("INSERT INTO syncqueue (iid, table, command) VALUES (?, ?, 'clear')", new object[] { shop.db.newID("syncqueue"), "art_webgrp" });
						shop.db.QueryScalar("UPDATE art_webgrp SET ldirty=.T.");
						break;
				}
			}
		}

		private void nieuwRecordToolStripMenuItem_Click(object sender, EventArgs e)
		{
			NewRecord();
		}

		private void synchroniseerGemarkeerdeRecordsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MakeDirtyRecords();
		}

		private void bewerkRecordToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void verwijderRecordToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DeleteRecords();
		}

		/// <summary>
		/// Sets ldirty on the record behind each selected row, using row.Index into iids.
		/// </summary>
		protected virtual void MakeDirtyRecords()
		{
			foreach (DataGridViewRow row in tableGrid1.SelectedRows)
			{
				shop.db.QueryScalar("UPDATE " + TableName + " SET ldirty=.T. WHERE iid=?", iids[row.Index]);
			}
			tableGrid1.Invalidate();
		}

		protected void DeleteRecords()
		{
			// The second button, No, is the default, so pressing Enter does not delete.
			if (tableGrid1.SelectedRows.Count > 0 && MessageBox.Show("Gemarkeerde record(s) verwijderen?", "Bevestig svp",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
			{

				// The iids are collected before deleting because removing entries from iids shifts
				// the row indices.
				NorveVo.Data.IntCollection ids = new NorveVo.Data.IntCollection();
				foreach (DataGridViewRow row in tableGrid1.SelectedRows)
				{
					ids.Add(iids[row.Index]);
				}
				DeleteRecords(ids);
				tableGrid1.Invalidate();
			}
		}

		/// <summary>
		/// Soft delete: sets ldeleted and ldirty only on rows not already deleted, then drops each
		/// id from iids and shrinks the grid to match.
		/// </summary>
		protected virtual void DeleteRecords(NorveVo.Data.IntCollection ids)
		{
			foreach (int id in ids)
			{
				shop.db.QueryScalar("UPDATE " + TableName + " SET ldeleted=.T., ldirty=.T. WHERE iid=? AND ! ldeleted", id);
				iids.Remove(id);
			}
			tableGrid1.RowCount = iids.Count;
		}

		private void txtFilter_TextChanged(object sender, EventArgs e)
		{
			// The placeholder is compared case-insensitively and counts as no keywords. On
			// entering the box, "zoeken.." becomes "", which equals the previous keywords "", so
			// no query runs; the same holds when Leave restores the placeholder.
			string text = txtFilter.Text.ToLower();
			if (text == "zoeken..")
			{
				text = "";
			}
			if (text != currentKeywords)
			{
				currentKeywords = text;
				SearchTable(text);
			}
		}
		private void txtFilter_Enter(object sender, EventArgs e)
		{
			if (txtFilter.Text.ToLower() == "zoeken..")
			{
				txtFilter.Text = "";
			}
		}

		private void txtFilter_Leave(object sender, EventArgs e)
		{
			if (txtFilter.Text.ToLower() == "")
			{
				txtFilter.Text = "zoeken..";
			}
		}

		/// <summary>
		/// Carries the record iid and the position to OnItemDblClick handlers.
		/// </summary>
		public class TableEventArgs : EventArgs
		{
			public int iid;
			public int X;
			public int Y;
		}

		#region Designer
		private System.ComponentModel.IContainer components = null;
		protected TableGrid tableGrid1;
		private Button btnClose;
		private MenuStrip menuStrip1;
		protected ToolStripMenuItem dataToolStripMenuItem;
		private ToolStripMenuItem bewerkRecordToolStripMenuItem;
		private ToolStripMenuItem verwijderRecordToolStripMenuItem;
		private ToolStripMenuItem nieuwRecordToolStripMenuItem;
		private ToolStripMenuItem synchronisatieToolStripMenuItem;
		private ToolStripMenuItem synchroniseerGemarkeerdeRecordsToolStripMenuItem;
		private ToolStripMenuItem synchroniseerTabelVolledigOpnieuwToolStripMenuItem;
		private TextBox txtFilter;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the grid in virtual, read-only, full-row-select mode, so every cell comes from
		/// CellValueNeeded. The close button doubles as CancelButton, so Escape closes the form.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnClose = new Button();
			this.menuStrip1 = new MenuStrip();
			this.dataToolStripMenuItem = new ToolStripMenuItem();
			this.bewerkRecordToolStripMenuItem = new ToolStripMenuItem();
			this.verwijderRecordToolStripMenuItem = new ToolStripMenuItem();
			this.nieuwRecordToolStripMenuItem = new ToolStripMenuItem();
			this.synchronisatieToolStripMenuItem = new ToolStripMenuItem();
			this.synchroniseerGemarkeerdeRecordsToolStripMenuItem = new ToolStripMenuItem();
			this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem = new ToolStripMenuItem();
			this.tableGrid1 = new TableGrid();
			this.txtFilter = new TextBox();
			this.menuStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tableGrid1)).BeginInit();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new Point(505, 395);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(75, 23);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "Sluiten";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new EventHandler(this.btnClose_Click);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new ToolStripItem[] {
				this.dataToolStripMenuItem,
				this.synchronisatieToolStripMenuItem});
			this.menuStrip1.Location = new Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new Size(592, 24);
			this.menuStrip1.TabIndex = 2;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// dataToolStripMenuItem
			// 
			this.dataToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.bewerkRecordToolStripMenuItem,
				this.verwijderRecordToolStripMenuItem,
				this.nieuwRecordToolStripMenuItem});
			this.dataToolStripMenuItem.Name = "dataToolStripMenuItem";
			this.dataToolStripMenuItem.Size = new Size(43, 20);
			this.dataToolStripMenuItem.Text = "Data";
			// 
			// bewerkRecordToolStripMenuItem
			// 
			this.bewerkRecordToolStripMenuItem.Name = "bewerkRecordToolStripMenuItem";
			this.bewerkRecordToolStripMenuItem.Size = new Size(160, 22);
			this.bewerkRecordToolStripMenuItem.Text = "Bewerk record";
			this.bewerkRecordToolStripMenuItem.Click += new EventHandler(this.bewerkRecordToolStripMenuItem_Click);
			// 
			// verwijderRecordToolStripMenuItem
			// 
			this.verwijderRecordToolStripMenuItem.Name = "verwijderRecordToolStripMenuItem";
			this.verwijderRecordToolStripMenuItem.Size = new Size(160, 22);
			this.verwijderRecordToolStripMenuItem.Text = "Verwijder record";
			this.verwijderRecordToolStripMenuItem.Click += new EventHandler(this.verwijderRecordToolStripMenuItem_Click);
			// 
			// nieuwRecordToolStripMenuItem
			// 
			this.nieuwRecordToolStripMenuItem.Name = "nieuwRecordToolStripMenuItem";
			this.nieuwRecordToolStripMenuItem.Size = new Size(160, 22);
			this.nieuwRecordToolStripMenuItem.Text = "Nieuw record";
			this.nieuwRecordToolStripMenuItem.Click += new EventHandler(this.nieuwRecordToolStripMenuItem_Click);
			// 
			// synchronisatieToolStripMenuItem
			// 
			this.synchronisatieToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.synchroniseerGemarkeerdeRecordsToolStripMenuItem,
				this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem});
			this.synchronisatieToolStripMenuItem.Name = "synchronisatieToolStripMenuItem";
			this.synchronisatieToolStripMenuItem.Size = new Size(100, 20);
			this.synchronisatieToolStripMenuItem.Text = "Synchroniseren";
			// 
			// synchroniseerGemarkeerdeRecordsToolStripMenuItem
			// 
			this.synchroniseerGemarkeerdeRecordsToolStripMenuItem.Name = "synchroniseerGemarkeerdeRecordsToolStripMenuItem";
			this.synchroniseerGemarkeerdeRecordsToolStripMenuItem.Size = new Size(280, 22);
			this.synchroniseerGemarkeerdeRecordsToolStripMenuItem.Text = "Synchroniseer gemarkeerde records";
			this.synchroniseerGemarkeerdeRecordsToolStripMenuItem.Click += new EventHandler(this.synchroniseerGemarkeerdeRecordsToolStripMenuItem_Click);
			// 
			// synchroniseerTabelVolledigOpnieuwToolStripMenuItem
			// 
			this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem.Name = "synchroniseerTabelVolledigOpnieuwToolStripMenuItem";
			this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem.Size = new Size(280, 22);
			this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem.Text = "Tabel volledig opnieuw synchroniseren";
			this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem.Click += new EventHandler(this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem_Click);
			// 
			// tableGrid1
			// 
			this.tableGrid1.AllowUserToAddRows = false;
			this.tableGrid1.AllowUserToDeleteRows = false;
			this.tableGrid1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tableGrid1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.tableGrid1.Location = new Point(12, 70);
			this.tableGrid1.Name = "tableGrid1";
			this.tableGrid1.ReadOnly = true;
			this.tableGrid1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.tableGrid1.Size = new Size(475, 348);
			this.tableGrid1.TabIndex = 0;
			this.tableGrid1.TableDef = null;
			this.tableGrid1.VirtualMode = true;
			this.tableGrid1.CellMouseDown += new DataGridViewCellMouseEventHandler(this.tableGrid1_CellMouseDown);
			this.tableGrid1.CellValueNeeded += new DataGridViewCellValueEventHandler(this.tableGrid1_CellValueNeeded);
			this.tableGrid1.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(this.tableGrid1_CellMouseDoubleClick);
			// 
			// txtFilter
			// 
			this.txtFilter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.txtFilter.Location = new Point(12, 39);
			this.txtFilter.Name = "txtFilter";
			this.txtFilter.Size = new Size(475, 20);
			this.txtFilter.TabIndex = 3;
			this.txtFilter.Text = "zoeken..";
			this.txtFilter.TextChanged += new EventHandler(this.txtFilter_TextChanged);
			this.txtFilter.Leave += new EventHandler(this.txtFilter_Leave);
			this.txtFilter.Enter += new EventHandler(this.txtFilter_Enter);
			// 
			// frmTable
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new Size(592, 430);
			this.Controls.Add(this.txtFilter);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.tableGrid1);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "frmTable";
			this.Text = "frmTable";
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.tableGrid1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
