/*
 * Wraps an EditGrid for one record. The caller sets TableDef before showing the form, checks for
 * DialogResult.OK and then calls RetrieveData, because the form never calls it itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MelriNor.Xml;

namespace NorteTo.UI
{
	/// <summary>
	/// Edits one record: an EditGrid built from the table definition, with OK and Cancel. OK
	/// returns DialogResult.OK; RetrieveData then writes the entered values into the definition.
	/// </summary>
	public class EditRecord : Form
	{
		private EditGrid editGrid1;
		private Button btnOK;
		private Button btnCancel;

		public EditRecord(NorteTo.Objects.Shop shop)
		{
			InitializeComponent();
			this.editGrid1.shop = shop;
		}

		public Node TableDef
		{
			get { return this.editGrid1.TableDef; }
			set { this.editGrid1.TableDef = value; }
		}

		public void RetrieveData()
		{
			this.editGrid1.RetrieveData();
		}

		private void InitializeComponent()
		{
			this.editGrid1 = new EditGrid();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// editGrid1
			// 
			this.editGrid1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.editGrid1.Location = new Point(12, 12);
			this.editGrid1.Name = "editGrid1";
			this.editGrid1.Size = new Size(568, 372);
			this.editGrid1.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(424, 395);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "Opslaan";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(505, 395);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Annuleren";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// EditRecord
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(592, 430);
			this.Controls.Add(this.editGrid1);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "EditRecord";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Record bewerken";
			this.ResumeLayout(false);
		}
	}
}
