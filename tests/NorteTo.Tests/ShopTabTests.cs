/*
 * Tests the main window and a shop's tab: a sync against a local web shop, aborting a sync, a sync
 * that fails on its thread, creating shops, the settings dialog, and the BeoordelenProspects form.
 * Open saves the shop and records it as the last one, so the new MainForm opens it in a tab. Tab
 * and ShopOf then reach the tab control and the private shop behind it. Syncs run asynchronously,
 * so WaitFor polls while pumping the message queue until the expected state appears.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorteTo.UI;
using Xunit;

namespace NorteTo.Tests
{
	public class ShopTabTests
	{
		/// <summary>
		/// The main window with the shop's tab, opened as the last shop.
		/// </summary>
		private static MainForm Open(NorteTo.Objects.Shop shop)
		{
			// The shop is serialized before MainForm is created, so its settings exist when the
			// window loads the last shop.
			shop.Serialize();
			Application.Instance.Settings.CreatePath("settings/laststate/shop").Text = shop.Name;
			var main = new MainForm();
			main.Show();
			return main;
		}

		private static NorteTo.UI.Shop Tab(MainForm main)
		{
			// The selected tab's first control is the shop's UI.
			return (NorteTo.UI.Shop)Ui.Find<TabControl>(main, "tabShops").SelectedTab.Controls[0];
		}

		private static NorteTo.Objects.Shop ShopOf(NorteTo.UI.Shop tab)
		{
			return (NorteTo.Objects.Shop)typeof(NorteTo.UI.Shop).GetField("shop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tab);
		}

		/// <summary>
		/// Polls for at most 60 seconds, pumping messages so updates posted from the sync thread
		/// are handled. A timeout fails the final assertion.
		/// </summary>
		private static void WaitFor(Func<bool> done)
		{
			DateTime until = DateTime.Now.AddSeconds(60);
			while (!done() && DateTime.Now < until)
			{
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(done());
		}

		[Fact]
		public void TabSyncRunsFromAClickToDone()
		{
			using (var web = new WebShop())
			{
				MainForm main = Open(web.Shop);
				NorteTo.UI.Shop tab = Tab(main);
				Assert.Equal(web.Shop.Name, Ui.Find<Label>(tab, "lblName").Text);
				var feedback = Ui.Find<ListBox>(tab, "listboxFeedback");

				Ui.Find<Button>(tab, "btn_SynchArticles").PerformClick();
				WaitFor(() => feedback.Items.Count > 0 && (string)feedback.Items[feedback.Items.Count - 1] == "Gereed");

				Assert.Contains("Verzenden - articles   OK", feedback.Items.Cast<string>());
				// The web shop received five article rows. No orders file appears because only
				// articles were synced.
				Assert.Equal(5, web.Received("articles").SelectNodes("articles/row").Count);
				Assert.False(File.Exists(Path.Combine(web.Folder, "orders.xml")));
				// The last-sync label has moved off its initial value.
				Assert.NotEqual("1 Jan 1980, 00:00:00", Ui.Find<Label>(tab, "lblLastSyncDate").Text);
				Assert.True(Ui.Find<Button>(tab, "Instellingen").Enabled);

				// a second click on Synchroniseren aborts the run
				var synchronise = Ui.Find<Button>(tab, "btnSynchronise");
				// The first click starts a sync and the second asks it to stop. The button text
				// changes at once, before the run ends.
				synchronise.PerformClick();
				synchronise.PerformClick();
				Assert.Equal("Bezig met afbreken...", synchronise.Text);
				WaitFor(() => feedback.Items.Count > 0 && (string)feedback.Items[feedback.Items.Count - 1] == "Synchronisatie afgebroken");

				// Sluiten, focused as a click leaves it, records the shop and closes the only tab,
				// and with it the main window
				var close = Ui.Find<Button>(tab, "btnClose");
				// Focus is set first, as a real click would leave it.
				close.Focus();
				close.PerformClick();
				// Closing the only tab closes the main window, which may end up disposed or just
				// hidden.
				Assert.True(main.IsDisposed || !main.Visible);
				Assert.Equal(web.Shop.Name, Application.Instance.Settings.GetText("settings/laststate/shop"));
			}
		}

		[Fact]
		public void ASyncThatFailsOnItsThreadEndsAndCanStartAgain()
		{
			MainForm main = Open(TestShop.Create());
			NorteTo.UI.Shop tab = Tab(main);
			NorteTo.Objects.Shop shop = ShopOf(tab);
			NorteTo.Objects.Database db = shop.db;
			// The shop's database is swapped for one in a folder that does not exist, so the sync
			// fails on its thread. The message box is answered, and the original database is put
			// back before closing.
			shop.db = new NorteTo.Objects.Database("provider=vfpoledb.1;data source=" + TestShop.DataFolder + "/missing/db/Shop.dbc;");
			var synchronise = Ui.Find<Button>(tab, "btnSynchronise");
			Ui.AnswerMessageBox(DialogResult.OK);
			synchronise.PerformClick();
			WaitFor(() => synchronise.Text == "Synchroniseren" && Ui.Find<Button>(tab, "Instellingen").Enabled);
			shop.db = db;
			main.Close();
		}

		[Fact]
		public void MainWindowMakesNewShopsFromItsMenu()
		{
			MainForm main = Open(TestShop.Create());
			// The ticks make the shop name unique for each run.
			string name = "nieuw" + DateTime.Now.Ticks;
			Ui.Answer("Nieuwe winkel", ask =>
			{
				Ui.Find<TextBox>(ask, "txtName").Text = name;
				ask.AcceptButton.PerformClick();
			});
			Ui.Click(main, "Nieuwe winkel...");
			Assert.Equal(name, Ui.Find<TabControl>(main, "tabShops").SelectedTab.Text);
			Assert.Equal(2, Ui.Find<TabControl>(main, "tabShops").TabCount);

			// Asking again for the same name raises a message box and adds no tab.
			Ui.Answer("Nieuwe winkel", ask =>
			{
				Ui.Find<TextBox>(ask, "txtName").Text = name;
				ask.AcceptButton.PerformClick();
			});
			Ui.AnswerMessageBox(DialogResult.OK);
			Ui.Click(main, "Nieuwe winkel...");
			Assert.Equal(2, Ui.Find<TabControl>(main, "tabShops").TabCount);
			main.Close();
		}

		[Fact]
		public void SettingsDialogSavesAndRenames()
		{
			NorteTo.Objects.Shop created = TestShop.Create();
			// this object keeps the old folder; only the tab's shop is renamed
			GC.SuppressFinalize(created);
			MainForm main = Open(created);
			NorteTo.UI.Shop tab = Tab(main);
			NorteTo.Objects.Shop shop = ShopOf(tab);
			string name = shop.Name + "b";
			Ui.Answer<Instellingen>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "txtName").Text = name;
				Ui.Find<TextBox>(dialog, "txtServer").Text = "http://127.0.0.1:9";
				Ui.Find<TextBox>(dialog, "txtBatchSize").Text = "2048";
				Ui.Find<CheckBox>(dialog, "chkUseCAN").Checked = true;
				Ui.Find<DataGridView>(dialog, "gridAutoApprove").Rows.Add("iDEAL", "*", "Paid");
				dialog.AcceptButton.PerformClick();
			});
			Ui.Find<Button>(tab, "Instellingen").PerformClick();

			Assert.Equal(name, Ui.Find<Label>(tab, "lblName").Text);
			var saved = new MelriNor.Xml.Document();
			saved.Load(Path.Combine(TestShop.DataFolder, "Shops", name, "settings.xml"));
			Assert.Equal("http://127.0.0.1:9", saved.GetText("settings/shop/serversettings/server"));
			Assert.Equal("2048", saved.GetText("settings/shop/syncsettings/batchsize"));
			Assert.Equal("true", saved.GetText("settings/shop/localsettings/customerautonumber/@use"));
			// The payment method is saved in lowercase.
			Assert.Equal("ideal", saved.GetText("settings/shop/syncsettings/autoapprove/payment/@method"));
			shop.db.OpenConnection();
			// After the rename the database still opens from the shop's new folder.
			Assert.Equal(17, shop.db.GetValueInt("keys", "key", "table='DBVersion'"));
			shop.db.CloseConnection();

			// a taken or invalid name is refused and Cancel leaves the shop as it was
			Ui.Answer<Instellingen>(dialog =>
			{
				// This name is refused with a message box, and the dialog stays open after accept.
				// Cancel then closes it, discarding the changed server too.
				Ui.Find<TextBox>(dialog, "txtName").Text = "9 fout";
				Ui.Find<TextBox>(dialog, "txtServer").Text = "elders";
				Ui.AnswerMessageBox(DialogResult.OK);
				dialog.AcceptButton.PerformClick();
				dialog.CancelButton.PerformClick();
			});
			Ui.Find<Button>(tab, "Instellingen").PerformClick();
			Assert.Equal(name, shop.Name);
			Assert.Equal("http://127.0.0.1:9", shop.serversettings.Server);
			main.Close();
		}

		[Fact]
		public void ReviewAcceptsRejectsAndLinks()
		{
			NorteTo.Objects.Shop shop = TestShop.Create();
			shop.db.OpenConnection();
			shop.db.QueryScalar("INSERT INTO customers (iid, cboid) VALUES (1, 'C1')");
			shop.db.QueryScalar("INSERT INTO customers_shadow (iid, cboid, ccompname) VALUES (1, 'P1', 'Een')");
			shop.db.QueryScalar("INSERT INTO customers_shadow (iid, cboid, ccompname) VALUES (2, 'P2', 'Twee')");
			shop.db.QueryScalar("INSERT INTO customers_shadow (iid, cboid, ccompname) VALUES (3, 'P3', 'Drie')");
			shop.db.QueryScalar("INSERT INTO orders_shadow (iid, ccustboid) VALUES (101, 'P1')");
			shop.db.QueryScalar("INSERT INTO orders_shadow (iid, ccustboid) VALUES (102, 'P2')");
			shop.db.CloseConnection();
			MainForm main = Open(shop);
			Ui.Find<Button>(Tab(main), "Beoordelen").PerformClick();
			BeoordelenProspects review = null;
			// The form is found in OpenForms because the button returns while it stays open.
			foreach (Form form in System.Windows.Forms.Application.OpenForms)
				if (form is BeoordelenProspects) review = (BeoordelenProspects)form;
			var prospects = Ui.Find<ListView>(review, "lvProspects");
			var orders = Ui.Find<ListView>(review, "lvOrders");
			Assert.Equal(3, prospects.Items.Count);

			// Prospect P1 is accepted with order 101 and P2 rejected with order 102. P3 is then
			// linked to the existing customer C1.
			prospects.Items[0].Selected = true;
			orders.Items[0].Selected = true;
			Ui.Find<Button>(review, "btnAccept").PerformClick();
			prospects.Items[1].Selected = true;
			orders.Items[1].Selected = true;
			Ui.Find<Button>(review, "btnReject").PerformClick();
			prospects.Items[2].Selected = true;
			Ui.Find<TextBox>(review, "txtCustomer").Text = "C1";
			Ui.Find<Button>(review, "btnLink").PerformClick();
			// Linking only marks the list item; nothing is written until Process.
			Assert.Equal("LINK C1", prospects.Items[2].Text);
			Ui.AnswerMessageBox(DialogResult.OK);
			Ui.Find<Button>(review, "btnProcess").PerformClick();

			Assert.Equal(0, prospects.Items.Count + orders.Items.Count);
			shop.db.OpenConnection();
			// The accepted prospect becomes a dirty customer and the rejected one is flagged
			// deleted. The linked prospect's company name is copied into C1, and a boidchange row
			// records P3 becoming C1.
			Assert.True(shop.db.GetValueBool("customers", "ldirtybo", "cboid='P1'"));
			Assert.True(shop.db.GetValueBool("customers", "ldeleted", "cboid='P2'"));
			Assert.Equal("Drie", shop.db.GetValueString("customers", "ccompname", "cboid='C1'"));
			Assert.Equal("C1", shop.db.GetValueString("boidchange", "cnewvalue", "coldvalue='P3'"));
			Assert.True(shop.db.GetValueBool("orders", "ldirtybo AND !ldeleted", "iid=101"));
			Assert.True(shop.db.GetValueBool("orders", "ldeleted", "iid=102"));
			shop.db.CloseConnection();
			review.Close();
			main.Close();
		}
	}
}
