using System.IO;
using System.Windows.Forms;
using MelriNor.Xml;
using NorteTo.Objects;
using NorteTo.UI;
using Xunit;

namespace NorteTo.Tests
{
	public class EditorTests
	{
		private static NorteTo.Objects.Shop ShopWithData()
		{
			NorteTo.Objects.Shop shop = BackOfficeShop.Create();
			BackOfficeShop.Sync(shop);
			return shop;
		}

		private static int Count(NorteTo.Objects.Shop shop, string table, string where, params object[] args)
		{
			return shop.db.CountRecords(table, where, args);
		}

		[Fact]
		public void TableEditorSearchesAddsEditsMarksAndDeletes()
		{
			NorteTo.Objects.Shop shop = ShopWithData();
			shop.db.OpenConnection();
			var editor = new frmTable();
			Assert.True(editor.InitTable(shop, shop.TableDefs.SelectSingleNode("tables/table[@name='customers']")));
			editor.Show();
			var grid = Ui.Find<DataGridView>(editor, "tableGrid1");
			Assert.Equal(2, grid.RowCount);
			Assert.Equal("Jansen B.V.", grid.Rows[0].Cells[1].Value);

			Ui.Find<TextBox>(editor, "txtFilter").Text = "vries";
			Assert.Equal(1, grid.RowCount);
			Assert.Equal("C3", grid.Rows[0].Cells[0].Value);

			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "cboid_NL").Text = "C7";
				Ui.Find<TextBox>(dialog, "ccompname_NL").Text = "Bakker";
				dialog.AcceptButton.PerformClick();
			});
			Ui.Click(editor, "Nieuw record");
			Assert.Equal(1, Count(shop, "customers", "cboid='C7' AND ccompname='Bakker' AND ldirty"));

			shop.db.QueryScalar("UPDATE customers SET ldirty=.F.");
			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "ccity_NL").Text = "Zwolle";
				dialog.AcceptButton.PerformClick();
			});
			Ui.DoubleClickRow(grid, 0);
			Assert.Equal(1, Count(shop, "customers", "cboid='C3' AND ccity='Zwolle' AND ldirty AND ldirtybo"));

			Ui.Find<TextBox>(editor, "txtFilter").Text = "jansen";
			grid.Rows[0].Selected = true;
			Ui.Click(editor, "Synchroniseer gemarkeerde records");
			Assert.Equal(1, Count(shop, "customers", "cboid='C1' AND ldirty"));

			Ui.AnswerMessageBox(DialogResult.Yes);
			Ui.Click(editor, "Verwijder record");
			Assert.Equal(1, Count(shop, "customers", "cboid='C1' AND ldeleted"));
			Assert.Equal(0, grid.RowCount);
			editor.Close();
			shop.db.CloseConnection();
		}

		private static Node Def(NorteTo.Objects.Shop shop, string table)
		{
			return shop.TableDefs.SelectSingleNode("tables/table[@name='" + table + "']");
		}

		private static void Select(ListView list, string text)
		{
			foreach (ListViewItem item in list.Items) item.Selected = item.Text == text;
		}

		[Fact]
		public void ArticleEditorsEditPropertiesAndManageGroupings()
		{
			NorteTo.Objects.Shop shop = ShopWithData();
			shop.db.OpenConnection();
			var editor = new NorteTo.UI.EditTables.Articles { WhereClause = "!lparent" };
			Assert.True(editor.InitTable(shop, Def(shop, "articles")));
			editor.Show();
			var grid = Ui.Find<DataGridView>(editor, "tableGrid1");
			Assert.Equal(4, grid.RowCount);
			Ui.Find<TextBox>(editor, "txtFilter").Text = "tafel";
			Assert.Equal(1, grid.RowCount);
			Assert.Equal("Tafel", grid.Rows[0].Cells[1].Value);

			// the properties page of the record editor
			int kleur = shop.db.GetValueInt("props", "iid", "cdesc='Kleur'");
			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<ComboBox>(dialog, "prop_" + kleur + "_NL").Text = "Groen";
				dialog.AcceptButton.PerformClick();
			});
			Ui.DoubleClickRow(grid, 0);
			int groen = shop.db.GetValueInt("props_val", "iid", "cdesc='Groen'");
			Assert.Equal(1, Count(shop, "props_artxval", "cartid='B300' AND iprop=? AND ival=? AND iid>0", kleur, groen));
			Assert.Equal(0, Count(shop, "props_artxval", "cartid='B300' AND ival<>?", groen));

			// grouping through GetParentBOID
			Ui.Answer<GetParentBOID>(dialog =>
			{
				Ui.Find<ComboBox>(dialog, "cboParent").Text = " G1 ";
				dialog.AcceptButton.PerformClick();
			});
			Ui.AnswerMessageBox(DialogResult.OK);
			Ui.ContextMenu(editor, 0, "Artikelen groeperen");
			Assert.Equal(1, Count(shop, "articles", "cboid='G1' AND lparent AND lautocreat AND ldirty"));
			Assert.Equal(1, Count(shop, "articles", "cboid='B300' AND cparentid='G1' AND !lparent AND ldirty"));
			editor.Close();

			// the groupings, and the articles in one through ClusterManager
			var parents = new NorteTo.UI.EditTables.Articles { ParentMode = true, WhereClause = "lparent" };
			Assert.True(parents.InitTable(shop, Def(shop, "articles")));
			parents.Show();
			Assert.Equal("G1", Ui.Find<DataGridView>(parents, "tableGrid1").Rows[0].Cells[0].Value);
			int items = -1;
			Ui.Answer<ClusterManager>(dialog =>
			{
				var list = Ui.Find<ListView>(dialog, "lvArticles");
				Ui.Find<TextBox>(dialog, "txtArticle").Text = "500";
				Ui.Find<Button>(dialog, "btnAdd").PerformClick();
				items = list.Items.Count;
				Select(list, "B300");
				Ui.Find<Button>(dialog, "btnRemove").PerformClick();
				dialog.CancelButton.PerformClick();
			});
			Ui.ContextMenu(parents, 0, "Artikelen in deze groepering");
			Assert.Equal(2, items);
			Assert.Equal(1, Count(shop, "articles", "cboid='500' AND cparentid='G1' AND ldirty"));
			Assert.Equal(1, Count(shop, "articles", "cboid='B300' AND cparentid=''"));
			parents.Close();
			shop.db.CloseConnection();
		}

		[Fact]
		public void WebgroupEditorEditsAddsGroupsAndManagesTheirArticles()
		{
			NorteTo.Objects.Shop shop = ShopWithData();
			shop.db.OpenConnection();
			var editor = new NorteTo.UI.EditTables.Webgroups(shop);
			Assert.True(editor.Initialized);
			editor.Show();
			var tree = Ui.Find<TreeView>(editor, "treeView1");
			TreeNode meubels = tree.Nodes[0].Nodes[0];
			Assert.Equal("Stoelen", meubels.Nodes[0].Text.Substring(meubels.Nodes[0].Text.IndexOf("Stoelen")));

			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "cdesc_NL").Text = "Meubelen";
				dialog.AcceptButton.PerformClick();
			});
			Ui.Pick(editor, "Event_Bewerken", "cmNode", meubels);
			Assert.Equal(1, Count(shop, "webgroups", "iid=1 AND cdesc='Meubelen' AND ldirty"));

			string start = null;
			Ui.Answer<EditRecord>(dialog =>
			{
				start = Ui.Find<TextBox>(dialog, "cdesc_NL").Text;
				Ui.Find<TextBox>(dialog, "cdesc_NL").Text = "Tafels";
				dialog.AcceptButton.PerformClick();
			});
			Ui.Pick(editor, "Event_SubgroepToevoegen", "cmNode", meubels);
			// the subgroup starts empty, not with the values of the group edited before
			Assert.Equal("", start);
			Assert.Equal(1, Count(shop, "webgroups", "iid=3 AND cdesc='Tafels' AND iparent=1 AND ldirty"));

			int items = -1;
			Ui.Answer<WebgroupsMemberships>(dialog =>
			{
				var list = Ui.Find<ListView>(dialog, "lvArticles");
				items = list.Items.Count;
				Ui.Find<TextBox>(dialog, "txtArticle").Text = "B300";
				Ui.Find<Button>(dialog, "btnAdd").PerformClick();
				Select(list, "A100");
				Ui.Find<Button>(dialog, "btnRemove").PerformClick();
				dialog.CancelButton.PerformClick();
			});
			Ui.Pick(editor, "Event_ArticlesInWebgroup", "cmNode", meubels);
			Assert.Equal(2, items);
			Assert.Equal(1, Count(shop, "art_webgrp", "cartid='B300' AND iwebgrp=1 AND !ldeleted AND ldirty AND iid>0"));
			Assert.Equal(1, Count(shop, "art_webgrp", "cartid='A100' AND iwebgrp=1 AND ldeleted AND ldirty"));
			editor.Close();
			shop.db.CloseConnection();
		}

		[Fact]
		public void FirstWebgroupOfANewShopIsNotTopLevelAndTheEditorOpensAgain()
		{
			NorteTo.Objects.Shop shop = TestShop.Create();
			shop.db.OpenConnection();
			var editor = new NorteTo.UI.EditTables.Webgroups(shop);
			editor.Show();
			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "cdesc_NL").Text = "Verlichting";
				dialog.AcceptButton.PerformClick();
			});
			Ui.Pick(editor, "Event_SubgroepToevoegen", "cmNode", Ui.Find<TreeView>(editor, "treeView1").Nodes[0]);
			editor.Close();
			Assert.Equal(1, Count(shop, "webgroups", "iid<>0 AND cdesc='Verlichting' AND iparent=0"));

			editor = new NorteTo.UI.EditTables.Webgroups(shop);
			editor.Show();
			Assert.Equal("Verlichting", Ui.Find<TreeView>(editor, "treeView1").Nodes[0].Nodes[0].Text);
			editor.Close();
			shop.db.CloseConnection();
		}

		[Fact]
		public void OrderEditorWritesAPickList()
		{
			NorteTo.Objects.Shop shop = ShopWithData();
			shop.db.OpenConnection();
			shop.db.QueryScalar("INSERT INTO orders (iid,ccustboid) VALUES (1001,'C1')");
			shop.db.QueryScalar("INSERT INTO orders (iid,ccustboid) VALUES (1002,'C3')");
			shop.db.QueryScalar("INSERT INTO orderlines (iid,iorderid,cartboid,cdescshort,nquantity) VALUES (1,1001,'A100','Stoel',2)");
			shop.db.QueryScalar("INSERT INTO orderlines (iid,iorderid,cartboid,cdescshort,nquantity) VALUES (2,1002,'A100','Stoel',3)");
			frmTable editor = new NorteTo.UI.EditTables.Orders();
			Assert.True(editor.InitTable(shop, Def(shop, "orders")));
			editor.Show();
			var grid = Ui.Find<DataGridView>(editor, "tableGrid1");
			grid.SelectAll();
			string file = Path.Combine(TestShop.DataFolder, shop.Name + "-raaplijst.csv");
			Ui.AnswerFileDialog(file);
			Ui.AnswerMessageBox(DialogResult.OK);
			Ui.Find<Button>(editor, "btnRaaplijst").PerformClick();
			Assert.Equal("5\tA100\tStoel", File.ReadAllText(file).Trim());
			Assert.Equal(file, shop.localsettings.RaapLijstFilename);
			editor.Close();
			shop.db.CloseConnection();
		}

		[Fact]
		public void PropertyFilesAndCustomGroupEditorsOpenTheirTables()
		{
			NorteTo.Objects.Shop shop = ShopWithData();
			shop.db.OpenConnection();
			var props = new NorteTo.UI.EditTables.Props();
			Assert.True(props.InitTable(shop, Def(shop, "props")));
			props.Show();
			Assert.Equal("Kleur", Ui.Find<DataGridView>(props, "tableGrid1").Rows[0].Cells[0].Value);
			int values = -1;
			Ui.Answer<NorteTo.UI.EditTables.PropVals>(dialog =>
			{
				values = Ui.Find<DataGridView>(dialog, "tableGrid1").RowCount;
				dialog.Close();
			});
			Ui.ContextMenu(props, 0, "Waarden beheren");
			Assert.Equal(2, values);
			props.Close();

			var files = new NorteTo.UI.EditTables.Files();
			Assert.True(files.InitTable(shop, Def(shop, "files")));
			files.Show();
			Ui.Find<TextBox>(files, "txtFilter").Text = "manual";
			Assert.Equal("manual.txt", Ui.Find<DataGridView>(files, "tableGrid1").Rows[0].Cells[0].Value);
			files.Close();

			// a custom article group whose articles are chosen with PickArticles
			var groups = new NorteTo.UI.EditTables.CustomArtGroups();
			Assert.True(groups.InitTable(shop, Def(shop, "customartgroup")));
			groups.Show();
			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "cboid_NL").Text = "ZOMER";
				Ui.Find<TextBox>(dialog, "marticles_NL").Text = "A100";
				Ui.Answer<PickArticles>(picker =>
				{
					Ui.Find<TextBox>(picker, "txtSearch").Text = "kruk";
					Ui.Find<ListView>(picker, "lvArticles").Items[0].Checked = true;
					picker.AcceptButton.PerformClick();
				});
				Ui.Find<Button>(dialog, "btnmarticles_NL").PerformClick();
				dialog.AcceptButton.PerformClick();
			});
			Ui.Click(groups, "Nieuw record");
			Assert.Equal("A100,500", shop.db.GetValueString("customartgroup", "marticles", "cboid='ZOMER'"));
			groups.Close();
			shop.db.CloseConnection();
		}
	}
}
