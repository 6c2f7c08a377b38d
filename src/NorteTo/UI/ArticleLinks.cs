/*
 * Base dialog for a list of article links: subclasses supply the query, the add and the remove,
 * and this form drives them. Every change is followed by FillList, which queries again through
 * QueryArticles, so the list shows what is stored rather than local edits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NorteTo.Objects;

namespace NorteTo.UI
{
	/// <summary>
	/// Lists the articles that belong to something (a grouping, a web group), adds one by its
	/// article number and removes the selected ones. The caller keeps the connection open.
	/// </summary>
	public abstract class ArticleLinks : Form
	{
		protected NorteTo.Objects.Shop shop;
		private ListView lvArticles;
		private TextBox txtArticle;
		private Button btnAdd;
		private Button btnRemove;
		private Button btnClose;

		protected ArticleLinks(NorteTo.Objects.Shop shop)
		{
			InitializeComponent();
			this.shop = shop;
		}

		/// <summary>
		/// The linked articles: an id for RemoveArticle, the article number and its description.
		/// </summary>
		protected abstract DataReader QueryArticles();
		protected abstract void AddArticle(string cboid);
		protected abstract void RemoveArticle(int id);

		private void FillList()
		{
			this.lvArticles.Items.Clear();
			// Column 0 goes into the item's Tag as an int, so btnRemove_Click can pass it back to
			// RemoveArticle. Column 2 is reduced to its NL text.
			DataReader dr = QueryArticles();
			while (dr.Read())
			{
				ListViewItem item = this.lvArticles.Items.Add(dr.ValueString[1]);
				item.SubItems.Add(NorteTo.Objects.Utils.FilterLanguages(dr.ValueString[2], "NL"));
				item.Tag = dr.ValueInt[0];
			}
			Database.Close(dr);
		}

		private void ArticleLinks_Load(object sender, EventArgs e)
		{
			FillList();
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			string cboid = this.txtArticle.Text.Trim();
			// The entry is valid only when a non-deleted article has exactly that number.
			// Otherwise nothing is added and the text stays in the box for correction.
			if (this.shop.db.CountRecords("articles", "cboid=? AND !ldeleted", cboid) == 0)
			{
				MessageBox.Show("Ongeldig artikelnummer ingevoerd");
				return;
			}
			AddArticle(cboid);
			this.txtArticle.Text = "";
			FillList();
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			// Every selected link is removed first, and the list is refilled only once afterwards.
			foreach (ListViewItem item in this.lvArticles.SelectedItems)
			{
				RemoveArticle((int)item.Tag);
			}
			FillList();
		}

		private void InitializeComponent()
		{
			this.lvArticles = new ListView();
			this.txtArticle = new TextBox();
			this.btnAdd = new Button();
			this.btnRemove = new Button();
			this.btnClose = new Button();
			this.SuspendLayout();
			// 
			// lvArticles
			// 
			this.lvArticles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvArticles.Columns.Add("Artikel", 120);
			this.lvArticles.Columns.Add("Omschrijving", 300);
			this.lvArticles.FullRowSelect = true;
			this.lvArticles.Location = new Point(12, 12);
			this.lvArticles.Name = "lvArticles";
			this.lvArticles.Size = new Size(456, 300);
			this.lvArticles.TabIndex = 0;
			this.lvArticles.View = View.Details;
			// 
			// txtArticle
			// 
			this.txtArticle.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.txtArticle.Location = new Point(12, 322);
			this.txtArticle.Name = "txtArticle";
			this.txtArticle.Size = new Size(150, 20);
			this.txtArticle.TabIndex = 1;
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnAdd.Location = new Point(168, 320);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new Size(75, 23);
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = "Toevoegen";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnRemove.Location = new Point(249, 320);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new Size(75, 23);
			this.btnRemove.TabIndex = 3;
			this.btnRemove.Text = "Verwijderen";
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnClose.DialogResult = DialogResult.Cancel;
			this.btnClose.Location = new Point(393, 320);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(75, 23);
			this.btnClose.TabIndex = 4;
			this.btnClose.Text = "Sluiten";
			this.btnClose.UseVisualStyleBackColor = true;
			// 
			// ArticleLinks
			// 
			this.AcceptButton = this.btnAdd;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new Size(480, 355);
			this.Controls.Add(this.lvArticles);
			this.Controls.Add(this.txtArticle);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnClose);
			this.Name = "ArticleLinks";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Load += new EventHandler(this.ArticleLinks_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
