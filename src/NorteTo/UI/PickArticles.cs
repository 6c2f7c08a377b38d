/*
 * Picks article numbers from the shop's non-deleted articles. The selected list, seeded from the
 * comma-separated text, holds the real state. FillList rebuilds the visible rows for each search
 * and checks the ones in that list, and ItemChecked keeps the list in step, so choices survive
 * searches that hide them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NorteTo.Objects;

namespace NorteTo.UI
{
	/// <summary>
	/// Chooses articles for an articleboids field: the articles are listed with a check box,
	/// searchable as the table editors are, and those already named in the field are checked.
	/// ArticleBoids gives the checked article numbers, comma separated.
	/// </summary>
	public class PickArticles : Form
	{
		private NorteTo.Objects.Shop shop;
		private List<string> selected = new List<string>();
		/// <summary>
		/// True while FillList adds items, so the ItemChecked events those items raise do not
		/// change the selection.
		/// </summary>
		private bool filling;
		private TextBox txtSearch;
		private ListView lvArticles;
		private Button btnOK;
		private Button btnCancel;

		public PickArticles(NorteTo.Objects.Shop shop, string text)
		{
			InitializeComponent();
			this.shop = shop;
			foreach (string boid in text.Split(','))
			{
				// Blank entries and surrounding spaces are dropped. For example, " A1, ,B2" yields
				// A1 and B2.
				if (boid.Trim().Length > 0) this.selected.Add(boid.Trim());
			}
			FillList("");
		}

		public string ArticleBoids
		{
			get { return string.Join(",", this.selected.ToArray()); }
		}

		private void FillList(string keywords)
		{
			this.filling = true;
			this.lvArticles.Items.Clear();
			// A row matches when the lower-cased search text occurs within the lower-cased article
			// number and short description joined together.
			DataReader dr = this.shop.db.Query("SELECT cboid, cdescshort FROM articles WHERE (? $ LOWER(cboid+cdescshort)) AND !ldeleted ORDER BY cboid", keywords.ToLower());
			while (dr.Read())
			{
				ListViewItem item = this.lvArticles.Items.Add(dr.ValueString[0]);
				item.SubItems.Add(NorteTo.Objects.Utils.FilterLanguages(dr.ValueString[1], "NL"));
				item.Checked = this.selected.Contains(dr.ValueString[0]);
			}
			Database.Close(dr);
			this.filling = false;
		}

		private void txtSearch_TextChanged(object sender, EventArgs e)
		{
			FillList(this.txtSearch.Text.Trim());
		}

		private void lvArticles_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (this.filling) return;
			// Removing first, then adding only when the item is checked, keeps a check from adding
			// the same number a second time.
			this.selected.Remove(e.Item.Text);
			if (e.Item.Checked) this.selected.Add(e.Item.Text);
		}

		private void InitializeComponent()
		{
			this.txtSearch = new TextBox();
			this.lvArticles = new ListView();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// txtSearch
			// 
			this.txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.txtSearch.Location = new Point(12, 12);
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new Size(456, 20);
			this.txtSearch.TabIndex = 0;
			this.txtSearch.TextChanged += new EventHandler(this.txtSearch_TextChanged);
			// 
			// lvArticles
			// 
			this.lvArticles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvArticles.CheckBoxes = true;
			this.lvArticles.Columns.Add("Artikel", 120);
			this.lvArticles.Columns.Add("Omschrijving", 300);
			this.lvArticles.FullRowSelect = true;
			this.lvArticles.Location = new Point(12, 40);
			this.lvArticles.Name = "lvArticles";
			this.lvArticles.Size = new Size(456, 272);
			this.lvArticles.TabIndex = 1;
			this.lvArticles.View = View.Details;
			this.lvArticles.ItemChecked += new ItemCheckedEventHandler(this.lvArticles_ItemChecked);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(312, 320);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(393, 320);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Annuleren";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// PickArticles
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(480, 355);
			this.Controls.Add(this.txtSearch);
			this.Controls.Add(this.lvArticles);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "PickArticles";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Artikelen kiezen";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
