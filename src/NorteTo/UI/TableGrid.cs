/*
 * DataGridView that builds its columns and rows from an XML table definition. Setting TableDef
 * clears and rebuilds the columns: PrefixColumns leading columns titled "intern", then one per
 * grid/field node. The AddRow overloads fill values in the same field order, from a database
 * record or an XML node, and leave the prefix cells empty. PrefixColumns must be set before
 * TableDef, and TableDef before any AddRow call.
 */
using MelriNor.Xml;
using System.Windows.Forms;

namespace NorteTo.UI
{
    public class TableGrid : DataGridView
    {
        protected Node def;

        /// <summary>
        /// Number of leading columns placed before the definition's fields; read when TableDef is
        /// set and by both AddRow overloads.
        /// </summary>
        public int PrefixColumns = 0;

        public Node TableDef
        {
            get { return def; }
            set {
                def = value;
                this.Columns.Clear();
                if (def != null)
                {
                    DataGridViewTextBoxCell basisCell = new DataGridViewTextBoxCell();
                    DataGridViewColumn col;
                    for (int a = 0; a < this.PrefixColumns; a++)
                    {
                        col = new DataGridViewColumn();
                        col.HeaderText = "intern";
                        col.CellTemplate = basisCell;
                        this.Columns.Add(col);
                    }

                    foreach (Node nd in def.SelectNodes("grid/field"))
                    {
                        col = new DataGridViewColumn();
                        // Uses the grid field's own @title, with the title of the fields entry of
                        // the same name passed as the alternative; e.g. a grid field "cdesc" with
                        // no title can take fields/field[@name='cdesc']/@title.
                        col.HeaderText = nd.GetText("@title",def.GetText("fields/field[@name='"+nd.GetText("@name")+"']/@title"));
                        col.CellTemplate = basisCell;
                        this.Columns.Add(col);
                    }

                }
            }
        }

        public int AddRow(Objects.Database.FieldValueCollection fvc)
        {
            NodeList fields = def.SelectNodes("grid/field");
            if (fields.Count > 0)
            {   // make a array with values
                // Sized for the prefix columns plus the fields and filled from index
                // PrefixColumns. With PrefixColumns 1 and fields cboid and cdesc, vals is {null,
                // cboid value, cdesc value}.
                object[] vals = new object[fields.Count + this.PrefixColumns];
                int a = this.PrefixColumns;
                foreach (Node nd in fields)
                {
                    vals[a++] = fvc[nd.GetText("@name")].ToString();
                }
                // Returns the new row index; -1 means the definition has no grid fields and no row
                // was added.
                return this.Rows.Add(vals);
            }
            return -1;
        }

        public int AddRow(Node xml)
        {
            NodeList fields = def.SelectNodes("grid/field");
            if (fields.Count > 0)
            {   // make a array with values
                object[] vals = new object[fields.Count + this.PrefixColumns];
                int a = this.PrefixColumns;
                foreach (Node nd in fields)
                {
                    vals[a++] = xml.GetText(nd.GetText("@name"));
                }
                return this.Rows.Add(vals);
            }
            return -1;
        }

        public TableGrid()
        {
            InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // TableGrid
            // 
            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
