/*
 * Two grid forms for properties and their values. Props adds a Data menu item and a context menu
 * entry that open a modal PropVals form on the props_val table definition. The menu item shows all
 * values; the context menu entry uses the PropVals(int) constructor to limit the list to values
 * linked to the selected property. Both keep the database connection open while the dialog runs,
 * and Props extends MakeDirtyRecords so that dirty properties carry over to their article links
 * and the linked values.
 */
using System;
using System.Windows.Forms;
using NorteTo.Helpers;
using MelriNor.Xml;
using NorteTo.Objects;

namespace NorteTo.UI.EditTables
{
    public class PropVals : frmTable
    {
        public int PropID;

        public PropVals()
        {
            this.DefaultSearchColumns = "cdesc";
            InitializeComponent();
        }

        public PropVals(int PropID)
            : this()
        {
            this.PropID = PropID;
            // PropID is written into the SQL text as an integer; the filter keeps values that
            // props_artxval links to this property on any article.
            this.WhereClause = "props_val.iid IN (SELECT ival FROM props_artxval WHERE iprop=" + PropID.ToString() + ")";
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PropVals
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(592, 430);
            this.Name = "PropertyValues";
            this.Text = "Eigenschappen waarden";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }

    public class Props : frmTable
    {
        public Props()
        {
            this.DefaultSearchColumns = "cdesc";
            InitializeComponent();

            ToolStripMenuItem ms = new ToolStripMenuItem();
            ms.Name = "editAllPropvals";
            ms.Size = new System.Drawing.Size(160, 22);
            ms.Text = "Beheer alle waarden";
            ms.Click += new System.EventHandler(editAllPropVals);
            this.dataToolStripMenuItem.DropDownItems.Add(ms);
        }
        private void editAllPropVals(object sender, EventArgs e)
        {
            this.shop.db.OpenConnection();
            PropVals pv = new PropVals();
            // If InitTable fails, a message is shown instead of the form; the form is disposed in
            // both cases.
            if (pv.InitTable(this.shop, this.shop.TableDefs.SelectSingleNode("tables/table[@name='props_val']")))
            {
                pv.ShowDialog();
            }
            else
            {
                MessageBox.Show("Eigenschappen beheer is niet actief.");
            }
            pv.Dispose();
            this.shop.db.CloseConnection();
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PropVals
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(592, 430);
            this.Name = "Properties";
            this.Text = "Eigenschappen";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


        protected override System.Windows.Forms.ContextMenu GetContextMenu(int iid)
        {
            ContextMenu ret = new ContextMenu();
            if (tableGrid1.SelectedRows.Count > 0)
            {
                ret.MenuItems.Add(new MenuItem("Waarden beheren", new EventHandler(this.PropValsBeheren)));
            }
            return ret;
        }

        protected void PropValsBeheren(object sender, EventArgs e)
        {
            if (tableGrid1.SelectedRows.Count > 0)
            {
                this.shop.db.OpenConnection();
                // Only the first selected row is used, even when several rows are selected.
                PropVals pv = new PropVals(iids[tableGrid1.SelectedRows[0].Index]);
                if(pv.InitTable(this.shop,this.shop.TableDefs.SelectSingleNode("tables/table[@name='props_val']")))
                {
                    pv.ShowDialog();
                }
                else
                {
                    MessageBox.Show("Eigenschappen beheer is niet actief.");
                }
                pv.Dispose();
                this.shop.db.CloseConnection();
            }
        }

        #region class functions

        protected override void MakeDirtyRecords()
        {
            // The base call comes first so that properties it leaves dirty are picked up. The
            // second update must follow the first, because it finds values through links that are
            // now dirty, including links that were already dirty before.
            base.MakeDirtyRecords();
            // make child records dirty as well
            this.shop.db.QueryScalar("UPDATE props_artxval SET ldirty=.T. WHERE iprop IN (SELECT iid FROM props WHERE ldirty=.t.)");
            this.shop.db.QueryScalar("UPDATE props_val SET ldirty=.T. WHERE iid IN (SELECT ival FROM props_artxval WHERE ldirty=.t.)");
        }
        #endregion
    }
}
