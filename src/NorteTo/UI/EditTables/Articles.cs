/*
 * Grid form for article records that can mark selected articles dirty, group selected articles
 * under a parent article, and edit article properties in the edit grid. ParentMode switches the
 * context menu between grouping and opening a ClusterManager, and makes newly added records
 * parents. Property editing spans two overrides: PreprocessEditgridXml adds one combo field per
 * property, holding the article's current values joined by ", ", and PostprocessEditgridXml
 * deletes the article's property links and rebuilds them from those fields.
 */
using System;
using System.Windows.Forms;
using NorteTo.Helpers;
using MelriNor.Xml;
using NorteTo.Objects;

namespace NorteTo.UI.EditTables
{
    public class Articles : frmTable
    {
        /// <summary>
        /// When true, the context menu offers the ClusterManager entry instead of grouping, and
        /// NewRecord flags new records as parents.
        /// </summary>
        public bool ParentMode = false;
        public Articles()
        {
            this.DefaultSearchColumns = "cboid,cdescshort";

            InitializeComponent();
        }
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Articles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(599, 431);
            this.Name = "Articles";
            this.Text = "Artikelen";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion


        protected override System.Windows.Forms.ContextMenu GetContextMenu(int iid)
        {
            ContextMenu ret = new ContextMenu();
            // With no selected rows the menu is returned empty.
            if (tableGrid1.SelectedRows.Count > 0)
            {
                ret.MenuItems.Add(new MenuItem("Synchroniseer gemarkeerde artikelen", new EventHandler(ArticlesMakeDirty)));
                if (ParentMode)
                {
                    ret.MenuItems.Add(new MenuItem("Artikelen in deze groepering", new EventHandler(ContextMenu_ClusterArticles)));
                }
                else
                {
                    ret.MenuItems.Add(new MenuItem("Artikelen groeperen", new EventHandler(ArticlesGroeperen)));
                }

            }
            return ret;
        }
        protected void ContextMenu_ClusterArticles(object sender, EventArgs e)
        {
            if (this.selectedID > 0)
            {
                this.OpenArticlesForm(this.selectedID);
            }
        }

        protected void OpenArticlesForm(int iid)
        {
            this.shop.db.OpenConnection();
            ClusterManager artclfrm = new ClusterManager(this.shop, iid);
            artclfrm.Icon = new global::System.Drawing.Icon(artclfrm.GetType(), "Application.ico");
            artclfrm.ShowInTaskbar = false;
            artclfrm.ShowDialog();
            artclfrm.Dispose();

            this.shop.db.CloseConnection();



        }

        protected void ArticlesMakeDirty(object sender, EventArgs e)
        {
            this.MakeDirtyRecords();
        }

        protected void ArticlesGroeperen(object sender, EventArgs e)
        {
            if (tableGrid1.SelectedRows.Count > 0)
            {
                // The dialog hands back the parent article's code in Result; an empty Result is
                // treated as invalid input.
                GetParentBOID form = new GetParentBOID(this.shop, 0);
                form.Icon = new global::System.Drawing.Icon(form.GetType(), "Application.ico");
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // check result
                    string boid = form.Result;
                    if (boid != "")
                    {
                        // find or create parent
                        int iid = this.shop.db.GetValueInt("articles", "iid", "cboid=?", boid);
                        // A result below 1 means no article has this cboid, so one is inserted
                        // with a new id and flagged dirty, parent and auto-created, with an empty
                        // cparentid. An existing article is promoted to parent and marked dirty
                        // instead.
                        if (iid < 1)
                        {
                            iid = this.shop.db.newID("articles");
                            this.shop.db.QueryScalar("INSERT INTO articles (iid,cboid,ldirty,ldeleted,cparentid,lparent,lautocreat) VALUES (?,?,.T.,.F.,'',.T.,.T.)", iid, boid);
                        }
                        else
                        {
                            this.shop.db.QueryScalar("UPDATE articles SET ldirty=.T.,lparent=.T.,cparentid='' WHERE iid=?", iid);
                        }

                        // Update article inserts/updates
                        foreach (DataGridViewRow dr in this.tableGrid1.SelectedRows)
                        {
                            int id = this.iids[dr.Index];
                            // The parent itself, when selected, stays the parent.
                            if (id == iid) continue;
                            // Children point to the parent by its cboid, not its iid, and lose
                            // their own parent flag. Example: selecting iids 4, 7 and 9 with
                            // parent iid 7 updates only 4 and 9.
                            this.shop.db.QueryScalar("UPDATE articles SET ldirty=.T.,lparent=.F.,cparentid=? WHERE iid=?", boid, id);
                        }
                        MessageBox.Show("Artikelen zijn gegroepeerd");

                    }
                    else
                    {   // no result
                        MessageBox.Show("Ongeldig artikelnummer ingevoerd");
                    }
                }
            }
        }

        protected override void NewRecord()
        {
            base.NewRecord();
            // Runs only when the base call leaves a positive LastAddedRecordID; the new record
            // becomes a parent with lautocreat cleared, unlike parents created by grouping.
            if (this.ParentMode && this.LastAddedRecordID > 0)
            {
                this.shop.db.QueryScalar("UPDATE articles SET lparent=.T.,lautocreat=.F.,cparentid='' WHERE iid=?", this.LastAddedRecordID);
            }
        }

        /// <summary>
        /// Adds a new "Eigenschappen" page with one combo field per non-deleted property, plus a
        /// matching title entry under "fields" so each field gets a label.
        /// </summary>
        protected override MelriNor.Xml.Node PreprocessEditgridXml(int iid, MelriNor.Xml.Node def)
        {
            // Onderstaande code voert props in als edit elementen

            Node page = def.SelectSingleNode("edit").AppendChild("page");
            Node vals = def.SelectSingleNode("fields");
            page.SetAttribute("title", "Eigenschappen");
            Node coldef = null;

            this.shop.db.OpenConnection();
            // Only cboid is read, because property links in props_artxval are keyed by the
            // article's cboid rather than its iid.
            Objects.Database.FieldValueCollection fvc = this.shop.db.GetRecordFVC("articles", "cboid", "iid=?", iid);

            Objects.DataReader dr = this.shop.db.Query("SELECT * FROM props WHERE ! ldeleted");
            if (Database.HasResults(dr))
            {
                int c = 0;
                while (dr.Read())
                {
                    // c is 0, 15, 30… before the increment, so properties 1 to 15 share the first
                    // column group, 16 to 30 the second, and so on.
                    if ((c++ % 15) == 0)
                    {
                        coldef = page.AppendChild("col").AppendChild("group");
                    }
                    Node field;
                    field = coldef.AppendChild("field");
                    // Name is "prop_" plus the property iid; PostprocessEditgridXml cuts off these
                    // five characters to get the id back, so the two must stay in step.
                    field.SetAttribute("name", "prop_" + dr.ValueString["iid"]);
                    field.SetAttribute("property", "true");
                    field.SetAttribute("type", "combo");

                    // Options are every distinct non-deleted value linked to this property on any
                    // article, sorted by description.
                    Objects.DataReader dr2 = this.shop.db.Query("SELECT props_val.iid, props_val.cdesc FROM props_val inner join props_artxval on props_artxval.ival=props_val.iid WHERE props_artxval.iprop=? AND ! props_val.ldeleted GROUP BY props_val.iid, props_val.cdesc ORDER BY props_val.cdesc", dr.ValueInt["iid"]);
                    if (Database.HasResults(dr2))
                    {
                        while (dr2.Read())
                        {
                            Node opt = field.AppendChild("option");
                            opt.SetAttribute("title", dr2.ValueString["cdesc"]);
                            opt.SetAttribute("value", dr2.ValueString["iid"]);
                        }
                    }
                    Database.Close(dr2);

                    // insert values
                    string val = "";
                    // Collects this article's values for the property; the loop builds ", red,
                    // large" and the first two characters are cut, giving "red, large", or "red"
                    // for one value.
                    dr2 = this.shop.db.Query("SELECT props_val.iid, props_val.cdesc FROM props_val inner join props_artxval on props_artxval.ival=props_val.iid where props_artxval.iprop=? AND props_artxval.cartid=? GROUP BY props_val.iid, props_val.cdesc ORDER BY props_val.cdesc", dr.ValueInt["iid"], fvc["cboid"]);
                    if (Database.HasResults(dr2))
                    {
                        while (dr2.Read())
                        {
                            val += ", " + dr2.ValueString["cdesc"];
                        }
                    }
                    Database.Close(dr2);
                    if (val.Length > 1)
                    {
                        val = val.Substring(2);
                    }
                    field.SetAttribute("value", val);


                    // append value in "fields" part
                    Node field2;
                    field2 = vals.AppendChild("field");
                    field2.SetAttribute("name", "prop_" + dr.ValueString["iid"]);
                    field2.SetAttribute("title", dr.ValueString["cdesc"]);
                }
            }
            Database.Close(dr);
            this.shop.db.CloseConnection();
            return def;
        }
		
		/// <summary>
		/// All existing links for the article's cboid are deleted first, then rebuilt from every
		/// field marked property="true". Each trimmed non-empty part is matched case-insensitively
		/// to a non-deleted value by description; a part with no match gets a new props_val row
		/// marked dirty before its link is inserted. Example: "Red" with an existing value "red"
		/// reuses that value's iid.
		/// </summary>
		protected override MelriNor.Xml.Node PostprocessEditgridXml(int iid, MelriNor.Xml.Node def)
		{
            this.shop.db.OpenConnection();
            Objects.Database.FieldValueCollection fvc = this.shop.db.GetRecordFVC("articles", "cboid", "iid=?", iid);
            // remove all active prop values
            this.shop.db.QueryScalar("DELETE FROM props_artxval WHERE cartid=?", fvc["cboid"]);
            foreach (Node nd in def.SelectNodes("edit//field[@property='true']"))
            {
                // Substring(5) removes the "prop_" prefix set in PreprocessEditgridXml, leaving
                // the property id.
                int id = Misc.StringToInt(nd.GetText("@name").Substring(5));
                // Several values of one property are shown joined by ", "; each gets its own link.
                foreach (string part in nd.GetText("@value").Split(new string[] { ", " }, StringSplitOptions.None))
                {
                    string val = part.Trim();
                    if (val.Length > 0)
                    {
                        int propvalid = this.shop.db.GetValueInt("props_val","iid","! ldeleted AND LOWER(cdesc)=?",val.ToLower());
						if (propvalid <= 0)
						{
                            propvalid = this.shop.db.newID("props_val");
                            this.shop.db.QueryScalar("INSERT INTO props_val (iid,cdesc,ldirty) VALUES(?,?,.T.)", propvalid, val);
						}
						this.shop.db.QueryScalar("INSERT INTO props_artxval (cartid,iprop,ival,ldirty) VALUES(?,?,?,.T.)", fvc["cboid"], id, propvalid);
					}
                }
			}
			this.shop.db.CloseConnection();

            return def;
		}
    }
}
