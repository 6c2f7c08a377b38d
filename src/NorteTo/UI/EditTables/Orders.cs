/*
 * Grid form for orders with a button that writes the order lines of the selected orders, summed
 * per article, to a tab-separated text file chosen by the user. The selected order ids are copied
 * into a temporary table that the aggregate query joins against. The chosen path is saved in the
 * local settings and offered again on the next run.
 */
using System;
using System.Windows.Forms;
using NorteTo.Helpers;
using MelriNor.Xml;
using NorteTo.Objects;
using System.IO;

namespace NorteTo.UI.EditTables
{
    public class Orders : frmTable
    {
        public Orders()
        {
            this.DefaultSearchColumns = "ccustboid";
            InitializeComponent();
        }
        private System.ComponentModel.IContainer components = null;
        private Button btnRaaplijst;

        private void btnRaaplijst_Click(object sender, EventArgs e)
        {
            if (this.tableGrid1.SelectedRows.Count < 1)
            {
                MessageBox.Show("Selecteer 1 of meer artikelen om op de raaplijst te zetten");
                return;
            }
            // When not empty, the last saved path seeds both the start directory and the file
            // name.
            string fn = this.shop.localsettings.RaapLijstFilename;
            OpenFileDialog fd = new OpenFileDialog();
            // CheckFileExists is off, so a new file name can be typed and the open dialog works as
            // a location picker.
            fd.CheckFileExists = false;
            fd.Title = "Selecteer lokatie en bestandsnaam van raaplijst";
            if (fn != "")
            {
                fd.InitialDirectory = fn;
                fd.FileName = fn;
            }

            fd.AddExtension = true;
            fd.DefaultExt = "csv";
            fd.Filter = "CSV bestanden|*.csv";
            fd.FilterIndex = 2;
            fd.RestoreDirectory = true;
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fn = fd.FileName;
            }
            else
            {
                return;
            }
            this.shop.localsettings.RaapLijstFilename = fn;

            StreamWriter fw = new StreamWriter(fn, false);
            // The temporary table may not exist yet, so a failing DROP is ignored and the table is
            // recreated empty on each run.
            try
            {
                this.shop.db.QueryScalar("DROP TABLE tmp_raaplijst");
            }
            catch (Exception)
            {
            }
            this.shop.db.QueryScalar("CREATE TABLE tmp_raaplijst (iorderid I)");
            int id;
            string nids = ""; //nids = new net ids
            foreach (DataGridViewRow dr in this.tableGrid1.SelectedRows)
            {
                id = this.iids[dr.Index];
                nids += "," + id.ToString();
                this.shop.db.QueryScalar("INSERT INTO tmp_raaplijst (iorderid) VALUES(?)", id);
            }
            // At least one row is selected at this point, so nids is never empty; for ids 3 and 8
            // it holds ",3,8" and becomes "3,8".
            nids = nids.Substring(1);

            // Sums nquantity per cartboid over lines of the selected orders; MAX picks one
            // description per article because the rows are grouped only by cartboid.
            DataReader dr2 = this.shop.db.Query("SELECT SUM(nquantity) AS qty,cartboid,MAX(cdescshort) as desc FROM orderlines INNER JOIN tmp_raaplijst ON orderlines.iorderid=tmp_raaplijst.iorderid GROUP BY cartboid");
            if (Database.HasResults(dr2))
            {
                while (dr2.Read())
                {
                    decimal qty = dr2.ValueDecimal["qty"];
                    string boid = dr2.ValueString["cartboid"];
                    string desc = dr2.ValueString["desc"];
                    // Example line for a summed quantity of 3: "3", a tab, the trimmed article
                    // code, a tab, the trimmed description.
                    fw.WriteLine(qty.ToString() + "\t" + boid.Trim() + "\t" + desc.Trim());
                }
            }
            Database.Close(dr2);
            fw.Close();
            MessageBox.Show("Raaplijst gegenereert in " + fn);
        }


        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnRaaplijst = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnRaaplijst
            // 
            this.btnRaaplijst.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRaaplijst.Location = new System.Drawing.Point(505, 366);
            this.btnRaaplijst.Name = "btnRaaplijst";
            this.btnRaaplijst.Size = new System.Drawing.Size(75, 23);
            this.btnRaaplijst.TabIndex = 3;
            this.btnRaaplijst.Text = "Raaplijst";
            this.btnRaaplijst.UseVisualStyleBackColor = true;
            this.btnRaaplijst.Click += new System.EventHandler(this.btnRaaplijst_Click);
            // 
            // Orders
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(592, 430);
            this.Controls.Add(this.btnRaaplijst);
            this.Name = "Orders";
            this.Text = "Orders";
            this.Controls.SetChildIndex(this.btnRaaplijst, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
