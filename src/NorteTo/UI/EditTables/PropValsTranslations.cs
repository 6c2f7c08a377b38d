/*
 * Plain grid form that sets only cdesc as its default search column and its window title; all
 * table behaviour comes from frmTable.
 */
namespace NorteTo.UI.EditTables
{
    public class PropValsTranslations : frmTable
    {
        public PropValsTranslations()
        {
            this.DefaultSearchColumns = "cdesc";
            InitializeComponent();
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
            this.Name = "PropertyValuesTranslation";
            this.Text = "Vertalingen eigenschappen-waardes";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
