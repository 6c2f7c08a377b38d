/*
 * Grid form for article cluster records that opens a ClusterManager dialog for one cluster from a
 * button or the row context menu, with the inherited double-click action switched off. Both entry
 * points go through OpenArticlesForm, which keeps the shop database connection open while the
 * dialog is built, shown modally and disposed.
 */
using System;
using NorteTo.Objects;
using System.Windows.Forms;
using MelriNor.Xml;
using System.Drawing;
using NorteTo.Helpers;

namespace NorteTo.UI.EditTables
{
	public class ArtClusters : frmTable
	{
        private Button button1;

		public ArtClusters()
		{

            InitializeComponent();
		}

        /// <summary>
        /// Empty override, so double-clicking a row does nothing here; clusters open only through
        /// the button or the context menu.
        /// </summary>
        protected override void RaiseItemDblClick(int iid, int x, int y)
		{
            // DO NOTHING
        }





		#region Component Designer generated code

        private void InitializeComponent()
		{
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(505, 42);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Artikelen";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // ArtClusters
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(592, 430);
            this.Controls.Add(this.button1);
            this.Name = "ArtClusters";
            this.Text = "Artikel groeperingen";
            this.Controls.SetChildIndex(this.button1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        private void button1_Click(object sender, EventArgs e)
        {
            // Acts only when exactly one row is selected; with none or several selected the click
            // is ignored.
            if (this.tableGrid1.SelectedRows.Count == 1)
            {
                this.OpenArticlesForm(this.iids[this.tableGrid1.SelectedRows[0].Index]);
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


        protected override System.Windows.Forms.ContextMenu GetContextMenu(int iid)
        {
            // Rows with a positive id get the single cluster entry; other ids fall back to the
            // base menu.
            if (iid > 0)
            {
                ContextMenu mnu = new ContextMenu();
                mnu.MenuItems.Add(new MenuItem("Artikelen in deze groepering", new EventHandler(ContextMenu_ClusterArticles)));
                return mnu;
            }
            else return base.GetContextMenu(iid);
        }

        protected void ContextMenu_ClusterArticles(object sender, EventArgs e)
        {
            if (this.selectedID > 0)
            {
                this.OpenArticlesForm(this.selectedID);
            }
        }

	}
}
