/*
 * Hosts the main window, where every opened shop gets a tab holding a NorteTo.UI.Shop control
 * built from a NorteTo.Objects.Shop of the same name. The tab text is the shop name and acts as
 * its key: OpenShop selects an existing tab with that text instead of adding a second one. The
 * open menu is rebuilt each time it drops down, from the folders under
 * Application.Instance.BasePathShops. New shops come from a small name dialog. Closing the window
 * in any way hands over to Application.Instance.Close.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace NorteTo
{
	/// <summary>
	/// The main window of NorteTo: a tab for each opened shop, and a menu to open, create and
	/// close. At start it opens the shop that was closed last.
	/// </summary>
	public class MainForm : Form
	{
		private MenuStrip menuStrip1;
		private ToolStripMenuItem bestandToolStripMenuItem;
		private ToolStripMenuItem openenToolStripMenuItem;
		private ToolStripMenuItem nieuwToolStripMenuItem;
		private ToolStripMenuItem afsluitenToolStripMenuItem;
		private TabControl tabShops;

		public MainForm()
		{
			InitializeComponent();
			this.Icon = new System.Drawing.Icon(GetType(), "Application.ico");
			Application.Instance.frm = this;
			if (Application.Instance.Settings != null)
			{
				string last = Application.Instance.Settings.GetText("settings/laststate/shop");
				// An empty setting means no shop was recorded. A recorded shop whose folder under
				// BasePathShops no longer exists is skipped rather than opened.
				if (last != "" && Directory.Exists(Application.Instance.BasePathShops + "\\" + last))
				{
					OpenShop(last);
				}
			}
		}

		/// <summary>
		/// Shows the shop in a tab of its own, or selects its tab when it is open already.
		/// </summary>
		public void OpenShop(string name)
		{
			// Tab text is compared exactly, so names that differ only in case get separate tabs.
			foreach (TabPage open in this.tabShops.TabPages)
			{
				if (open.Text == name)
				{
					this.tabShops.SelectedTab = open;
					return;
				}
			}
			TabPage page = new TabPage(name);
			NorteTo.UI.Shop control = new NorteTo.UI.Shop(new NorteTo.Objects.Shop(name));
			page.Controls.Add(control);
			this.tabShops.TabPages.Add(page);
			this.tabShops.SelectedTab = page;
		}

		private void openenToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			// The list is rebuilt on every opening, so shop folders added or removed since the
			// last opening show up. This also clears the empty item from InitializeComponent,
			// which is there only to give the menu item a drop-down. If the shops folder is
			// missing, the menu stays empty.
			this.openenToolStripMenuItem.DropDownItems.Clear();
			DirectoryInfo shops = new DirectoryInfo(Application.Instance.BasePathShops);
			if (!shops.Exists) return;
			foreach (DirectoryInfo shop in shops.GetDirectories())
			{
				this.openenToolStripMenuItem.DropDownItems.Add(shop.Name, null, new EventHandler(this.shopToolStripMenuItem_Click));
			}
		}

		private void shopToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The clicked item's text is the folder name, which OpenShop also uses as the tab
			// text.
			OpenShop(((ToolStripItem)sender).Text);
		}

		private void nieuwToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Form ask = new Form();
			TextBox name = new TextBox();
			Button ok = new Button();
			ask.Text = "Nieuwe winkel";
			ask.ClientSize = new System.Drawing.Size(300, 70);
			ask.FormBorderStyle = FormBorderStyle.FixedDialog;
			ask.StartPosition = FormStartPosition.CenterParent;
			name.Name = "txtName";
			name.Location = new System.Drawing.Point(12, 12);
			name.Size = new System.Drawing.Size(276, 20);
			ok.Text = "Aanmaken";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new System.Drawing.Point(213, 40);
			ask.Controls.Add(name);
			ask.Controls.Add(ok);
			ask.AcceptButton = ok;
			// Closing the dialog any way other than the button or Enter creates nothing.
			if (ask.ShowDialog(this) != DialogResult.OK) return;
			// CreateShop and OpenShop both receive the trimmed name, but the failure message shows
			// the name as it was typed.
			if (NorteTo.Objects.Shop.CreateShop(name.Text.Trim()))
			{
				OpenShop(name.Text.Trim());
			}
			else
			{
				MessageBox.Show("Winkel \"" + name.Text + "\" kan niet worden aangemaakt: de naam is ongeldig of bestaat al.");
			}
		}

		private void afsluitenToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Runs however the window closes, including through the Afsluiten menu item.
			Application.Instance.Close();
		}

		private void InitializeComponent()
		{
			this.menuStrip1 = new MenuStrip();
			this.bestandToolStripMenuItem = new ToolStripMenuItem();
			this.openenToolStripMenuItem = new ToolStripMenuItem();
			this.nieuwToolStripMenuItem = new ToolStripMenuItem();
			this.afsluitenToolStripMenuItem = new ToolStripMenuItem();
			this.tabShops = new TabControl();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new ToolStripItem[] {
				this.bestandToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(780, 24);
			this.menuStrip1.TabIndex = 0;
			// 
			// bestandToolStripMenuItem
			// 
			this.bestandToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.openenToolStripMenuItem,
				this.nieuwToolStripMenuItem,
				this.afsluitenToolStripMenuItem});
			this.bestandToolStripMenuItem.Name = "bestandToolStripMenuItem";
			this.bestandToolStripMenuItem.Text = "Bestand";
			// 
			// openenToolStripMenuItem
			// 
			this.openenToolStripMenuItem.Name = "openenToolStripMenuItem";
			this.openenToolStripMenuItem.Text = "Winkel openen";
			this.openenToolStripMenuItem.DropDownItems.Add("");
			this.openenToolStripMenuItem.DropDownOpening += new EventHandler(this.openenToolStripMenuItem_DropDownOpening);
			// 
			// nieuwToolStripMenuItem
			// 
			this.nieuwToolStripMenuItem.Name = "nieuwToolStripMenuItem";
			this.nieuwToolStripMenuItem.Text = "Nieuwe winkel...";
			this.nieuwToolStripMenuItem.Click += new EventHandler(this.nieuwToolStripMenuItem_Click);
			// 
			// afsluitenToolStripMenuItem
			// 
			this.afsluitenToolStripMenuItem.Name = "afsluitenToolStripMenuItem";
			this.afsluitenToolStripMenuItem.Text = "Afsluiten";
			this.afsluitenToolStripMenuItem.Click += new EventHandler(this.afsluitenToolStripMenuItem_Click);
			// 
			// tabShops
			// 
			this.tabShops.Dock = DockStyle.Fill;
			this.tabShops.Location = new System.Drawing.Point(0, 24);
			this.tabShops.Name = "tabShops";
			this.tabShops.TabIndex = 1;
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(780, 600);
			this.Controls.Add(this.tabShops);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "MainForm";
			this.Text = "NorteTo";
			this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
