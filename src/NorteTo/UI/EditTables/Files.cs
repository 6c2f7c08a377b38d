/*
 * Grid form for file records whose context menu is always returned empty, whatever the row id, so
 * right-clicking a row offers no actions.
 */
using System.Windows.Forms;
using NorteTo.Helpers;
using MelriNor.Xml;
using NorteTo.Objects;

namespace NorteTo.UI.EditTables
{
    public class Files : frmTable
    {
        public Files()
        {
            InitializeComponent();
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Files
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(592, 430);
            this.Name = "Files";
            this.Text = "Bestanden";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion


        protected override System.Windows.Forms.ContextMenu GetContextMenu(int iid)
        {
            ContextMenu ret = new ContextMenu();
            return ret;
        }


    }
}
