using NorteTo.UI.EditTables;
using System;
using System.Windows.Forms;
using System.Drawing;
namespace NorteTo.UI.EditTables
{
    partial class Webgroups
    {

        private System.ComponentModel.IContainer components;
        private RightClickTreeView treeView1;
        private Button btnClose;
        private Button btnMoveUp;
        private Button btnMoveDown;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem synchroniserenToolStripMenuItem;
        private ToolStripMenuItem synchroniseerGemarkeerdeRecordsToolStripMenuItem;
        private ToolStripMenuItem synchroniseerTabelVolledigOpnieuwToolStripMenuItem;
        private ToolStripMenuItem synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnClose = new Button();
            this.btnMoveUp = new Button();
            this.btnMoveDown = new Button();
            this.menuStrip1 = new MenuStrip();
            this.synchroniserenToolStripMenuItem = new ToolStripMenuItem();
            this.synchroniseerGemarkeerdeRecordsToolStripMenuItem = new ToolStripMenuItem();
            this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem = new ToolStripMenuItem();
            this.synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem = new ToolStripMenuItem();
            this.treeView1 = new NorteTo.UI.EditTables.RightClickTreeView();

            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();

            // btnClose
            this.btnClose.Anchor = ((AnchorStyles)((AnchorStyles.Right | AnchorStyles.Bottom)));
            this.btnClose.Location = new System.Drawing.Point(639, 548);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Sluiten";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);

            // btnMoveUp
            this.btnMoveUp.Location = new System.Drawing.Point(639, 43);
            this.btnMoveUp.Name = "btnMoveUp";
            this.btnMoveUp.Size = new System.Drawing.Size(75, 23);
            this.btnMoveUp.TabIndex = 2;
            this.btnMoveUp.Text = "Omhoog";
            this.btnMoveUp.UseVisualStyleBackColor = true;
            this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);

            // btnMoveDown
            this.btnMoveDown.Location = new System.Drawing.Point(639, 73);
            this.btnMoveDown.Name = "btnMoveDown";
            this.btnMoveDown.Size = new System.Drawing.Size(75, 23);
            this.btnMoveDown.TabIndex = 3;
            this.btnMoveDown.Text = "Omlaag";
            this.btnMoveDown.UseVisualStyleBackColor = true;
            this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);

            // menuStrip1
            this.menuStrip1.Items.AddRange(new ToolStripItem[] { this.synchroniserenToolStripMenuItem });
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(726, 24);
            this.menuStrip1.TabIndex = 4;
            this.menuStrip1.Text = "menuStrip1";

            // synchroniserenToolStripMenuItem
            this.synchroniserenToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.synchroniseerGemarkeerdeRecordsToolStripMenuItem, this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem, this.synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem });
            this.synchroniserenToolStripMenuItem.Name = "synchroniserenToolStripMenuItem";
            this.synchroniserenToolStripMenuItem.Size = new System.Drawing.Size(93, 20);
            this.synchroniserenToolStripMenuItem.Text = "Synchroniseren";

            // synchroniseerGemarkeerdeRecordsToolStripMenuItem
            this.synchroniseerGemarkeerdeRecordsToolStripMenuItem.Name = "synchroniseerGemarkeerdeRecordsToolStripMenuItem";
            this.synchroniseerGemarkeerdeRecordsToolStripMenuItem.Size = new System.Drawing.Size(324, 22);
            this.synchroniseerGemarkeerdeRecordsToolStripMenuItem.Text = "Synchroniseer gemarkeerde records opnieuw";
            this.synchroniseerGemarkeerdeRecordsToolStripMenuItem.Click += new System.EventHandler(this.synchroniseerGemarkeerdeRecordsToolStripMenuItem_Click);

            // synchroniseerTabelVolledigOpnieuwToolStripMenuItem
            this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem.Name = "synchroniseerTabelVolledigOpnieuwToolStripMenuItem";
            this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem.Size = new System.Drawing.Size(324, 22);
            this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem.Text = "Synchroniseer tabel volledig opnieuw";
            this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem.Click += new System.EventHandler(this.synchroniseerTabelVolledigOpnieuwToolStripMenuItem_Click);

            // synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem
            this.synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem.Name = "synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem";
            this.synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem.Size = new System.Drawing.Size(324, 22);
            this.synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem.Text = "Synchroniseer artikelkoppelingen volledig opnieuw";
            this.synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem.Click += new System.EventHandler(this.synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem_Click);

            // treeView1
            this.treeView1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.treeView1.CheckBoxes = true;
            this.treeView1.FullRowSelect = true;
            this.treeView1.HideSelection = false;
            this.treeView1.HotTracking = true;
            this.treeView1.Location = new System.Drawing.Point(12, 43);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(621, 491);
            this.treeView1.TabIndex = 0;

            // Webgroups
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(726, 583);
            this.Controls.Add(this.btnMoveDown);
            this.Controls.Add(this.btnMoveUp);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Webgroups";
            this.Text = "Webgroepen bewerken";
            this.Load += new System.EventHandler(this.Webgroups_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
