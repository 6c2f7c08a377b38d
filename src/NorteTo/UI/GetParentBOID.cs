/*
 * Dialog for choosing a parent article number. The combo box lists the non-deleted parent articles
 * but also accepts free text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NorteTo.Objects;

namespace NorteTo.UI
{
	/// <summary>
	/// Asks for the article number of a grouping's parent, typed or chosen from the existing
	/// parents; iid, when above 0, is the parent article shown first. Result is "" when none was
	/// given.
	/// </summary>
	public class GetParentBOID : Form
	{
		public string Result = "";
		private Label lblParent;
		private ComboBox cboParent;
		private Button btnOK;
		private Button btnCancel;

		public GetParentBOID(NorteTo.Objects.Shop shop, int iid)
		{
			InitializeComponent();
			DataReader dr = shop.db.Query("SELECT cboid FROM articles WHERE lparent AND !ldeleted ORDER BY cboid");
			while (dr.Read())
			{
				this.cboParent.Items.Add(dr.ValueString[0]);
			}
			Database.Close(dr);
			if (iid > 0)
			{
				// Setting Text rather than a selected item shows the number even when that article
				// is not in the parent list.
				this.cboParent.Text = shop.db.GetValueString("articles", "cboid", "iid=?", iid);
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Set only on OK, so cancelling leaves Result at its initial value.
			this.Result = this.cboParent.Text.Trim();
		}

		private void InitializeComponent()
		{
			this.lblParent = new Label();
			this.cboParent = new ComboBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// lblParent
			// 
			this.lblParent.AutoSize = true;
			this.lblParent.Location = new Point(12, 15);
			this.lblParent.Name = "lblParent";
			this.lblParent.Size = new Size(120, 13);
			this.lblParent.TabIndex = 0;
			this.lblParent.Text = "Artikelnummer hoofdartikel";
			// 
			// cboParent
			// 
			this.cboParent.Location = new Point(160, 12);
			this.cboParent.Name = "cboParent";
			this.cboParent.Size = new Size(200, 21);
			this.cboParent.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(204, 48);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(285, 48);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Annuleren";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// GetParentBOID
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(372, 83);
			this.Controls.Add(this.lblParent);
			this.Controls.Add(this.cboParent);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "GetParentBOID";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Artikelen groeperen";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
