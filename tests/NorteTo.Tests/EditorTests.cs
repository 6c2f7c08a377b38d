/*
 * Drives the WinForms table editors end to end: frmTable and its subclasses, the EditRecord
 * dialog, the webgroup tree, and the helper dialogs ClusterManager, WebgroupsMemberships,
 * PickArticles and PropVals. Most tests start from a shop filled by BackOfficeShop, and some first
 * save an edited copy of the table definitions as the shop's tables.xml. A dialog is answered by
 * registering a handler with Ui.Answer or Ui.AnswerMessageBox before the click that opens it. The
 * handler sets fields and presses accept or cancel, so the order of registering and clicking
 * matters. Effects are then checked by counting rows through the connection the test keeps open.
 */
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
		/// <summary>
		/// Create makes the shop and Sync fills it with the sample customers, articles, properties
		/// and webgroups whose counts the tests assert.
		/// </summary>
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
			// InitTable takes the table's definition node from TableDefs and reports success. Show
			// then loads the grid.
			Assert.True(editor.InitTable(shop, shop.TableDefs.SelectSingleNode("tables/table[@name='customers']")));
			editor.Show();
			var grid = Ui.Find<DataGridView>(editor, "tableGrid1");
			Assert.Equal(2, grid.RowCount);
			Assert.Equal("Jansen B.V.", grid.Rows[0].Cells[1].Value);

			// Setting the filter text refilters the grid at once, leaving the single matching
			// customer C3.
			Ui.Find<TextBox>(editor, "txtFilter").Text = "vries";
			Assert.Equal(1, grid.RowCount);
			Assert.Equal("C3", grid.Rows[0].Cells[0].Value);

			// Dialog controls are named after their field with the suffix _NL.
			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "cboid_NL").Text = "C7";
				Ui.Find<TextBox>(dialog, "ccompname_NL").Text = "Bakker";
				dialog.AcceptButton.PerformClick();
			});
			Ui.Click(editor, "Nieuw record");
			Assert.Equal(1, Count(shop, "customers", "cboid='C7' AND ccompname='Bakker' AND ldirty"));

			// Dirty flags are cleared so the edit below must set both ldirty and ldirtybo itself.
			shop.db.QueryScalar("UPDATE customers SET ldirty=.F.");
			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "ccity_NL").Text = "Zwolle";
				dialog.AcceptButton.PerformClick();
			});
			// Row 0 is still C3 under the filter, so the double-click edits that customer.
			Ui.DoubleClickRow(grid, 0);
			Assert.Equal(1, Count(shop, "customers", "cboid='C3' AND ccity='Zwolle' AND ldirty AND ldirtybo"));

			Ui.Find<TextBox>(editor, "txtFilter").Text = "jansen";
			// The selected row is the one marked for sync, which sets ldirty on C1.
			grid.Rows[0].Selected = true;
			Ui.Click(editor, "Synchroniseer gemarkeerde records");
			Assert.Equal(1, Count(shop, "customers", "cboid='C1' AND ldirty"));

			// The Yes answers the delete confirmation. The row is flagged ldeleted rather than
			// removed, and it drops out of the filtered grid.
			Ui.AnswerMessageBox(DialogResult.Yes);
			Ui.Click(editor, "Verwijder record");
			Assert.Equal(1, Count(shop, "customers", "cboid='C1' AND ldeleted"));
			Assert.Equal(0, grid.RowCount);
			editor.Close();
			shop.db.CloseConnection();
		}

		[Fact]
		public void EditorLaysOutFieldsWithoutPagesAndKeepsEachRecordsOwnValues()
		{
			NorteTo.Objects.Shop shop = BackOfficeShop.Create();
			// A copy of the application's table definitions is edited here. It is saved into the
			// shop folder and read back by a new Shop for the same name.
			var defs = new Document(Application.Instance.xTableDefs.OuterXml);
			// fields straight in the edit element, a readonly checkbox, and two fields inside the
			// xml of mstatus, of which the fields section names one
			Node edit = defs.SelectSingleNode("tables/table[@name='customers']/edit");
			// The edit element loses its pages and gets its fields directly, one of them a
			// read-only checkbox.
			edit.RemoveAll();
			foreach (Node field in new Document("<edit><field name=\"cboid\"/><field name=\"ccompname\" width=\"40\"/><field name=\"mstatus/credit/limit\"/>"
				+ "<field name=\"mstatus/credit/days\"/><field name=\"lshowvat\" type=\"checkbox\" readonly=\"true\"/></edit>").SelectNodes("edit/field"))
				edit.AppendChild(defs.ImportNode(field, true));
			// Only the limit field gets a title in the fields section; the days field stays
			// untitled.
			defs.SelectSingleNode("tables/table[@name='customers']/fields").AppendChild(defs.ImportNode(new Document("<field name=\"mstatus/credit/limit\" title=\"Limiet\"/>").Root, true));
			defs.Save(shop.path.Replace('\\', '/') + "/tables.xml");
			shop = new NorteTo.Objects.Shop(shop.Name);
			BackOfficeShop.Sync(shop);
			shop.db.OpenConnection();
			// C1's mstatus is emptied so it has no credit limit of its own.
			shop.db.QueryScalar("UPDATE customers SET mstatus='' WHERE cboid='C1'");
			var editor = new frmTable();
			Assert.True(editor.InitTable(shop, Def(shop, "customers")));
			editor.Show();
			var grid = Ui.Find<DataGridView>(editor, "tableGrid1");

			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "cboid_NL").Text = "C8";
				Ui.Find<TextBox>(dialog, "mstatus/credit/limit_NL").Text = "700";
				dialog.AcceptButton.PerformClick();
			});
			Ui.Click(editor, "Nieuw record");
			// These values are captured inside the dialog handler and asserted after it has
			// closed.
			bool enabled = true;
			int width = 0;
			string limit = null;
			Ui.Answer<EditRecord>(dialog =>
			{
				enabled = Ui.Find<CheckBox>(dialog, "lshowvat_NL").Enabled;
				width = Ui.Find<TextBox>(dialog, "ccompname_NL").Width;
				limit = Ui.Find<TextBox>(dialog, "mstatus/credit/limit_NL").Text;
				dialog.CancelButton.PerformClick();
			});
			Ui.DoubleClickRow(grid, 0);
			Assert.False(enabled);
			// The width of 40 in the definition arrives as a text box 400 pixels wide.
			Assert.Equal(400, width);
			// C1 has no limit of its own: it does not show the one typed for the new record
			Assert.Equal("", limit);
			// The other customer's sample mstatus holds a limit of 1000, read out of the xml
			// through the slash-separated field name.
			Ui.Answer<EditRecord>(dialog =>
			{
				limit = Ui.Find<TextBox>(dialog, "mstatus/credit/limit_NL").Text;
				dialog.CancelButton.PerformClick();
			});
			Ui.DoubleClickRow(grid, 1);
			Assert.Equal("1000", limit);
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
			// WhereClause limits the grid to articles that are not groupings.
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
				// A property's combo box is named prop_ followed by the property's iid and _NL.
				Ui.Find<ComboBox>(dialog, "prop_" + kleur + "_NL").Text = "Groen";
				dialog.AcceptButton.PerformClick();
			});
			Ui.DoubleClickRow(grid, 0);
			int groen = shop.db.GetValueInt("props_val", "iid", "cdesc='Groen'");
			// The chosen value is saved with a real iid, and B300 keeps no other property value.
			Assert.Equal(1, Count(shop, "props_artxval", "cartid='B300' AND iprop=? AND ival=? AND iid>0", kleur, groen));
			Assert.Equal(0, Count(shop, "props_artxval", "cartid='B300' AND ival<>?", groen));

			// two values of one property, shown joined, are saved as the two they are
			int blauw = shop.db.GetValueInt("props_val", "iid", "cdesc='Blauw'");
			// A100 already has the value Rood, so adding Blauw gives it two values of one
			// property.
			shop.db.QueryScalar("INSERT INTO props_artxval (iid,cartid,iprop,ival) VALUES (0,'A100',?,?)", kleur, blauw);
			Ui.Find<TextBox>(editor, "txtFilter").Text = "a100";
			// The dialog is accepted unchanged. The two values, shown joined, must still be saved
			// back as two rows.
			Ui.Answer<EditRecord>(dialog => dialog.AcceptButton.PerformClick());
			Ui.DoubleClickRow(grid, 0);
			Assert.Equal(2, Count(shop, "props_artxval", "cartid='A100' AND iprop=? AND ival IN (?, ?)", kleur, blauw, shop.db.GetValueInt("props_val", "iid", "cdesc='Rood'")));
			Assert.Equal(2, Count(shop, "props_artxval", "cartid='A100'"));
			Ui.Find<TextBox>(editor, "txtFilter").Text = "tafel";

			// grouping through GetParentBOID
			Ui.Answer<GetParentBOID>(dialog =>
			{
				// Blanks around the typed parent are trimmed, so the grouping is named G1.
				Ui.Find<ComboBox>(dialog, "cboParent").Text = " G1 ";
				dialog.AcceptButton.PerformClick();
			});
			Ui.AnswerMessageBox(DialogResult.OK);
			// Grouping row 0 (B300) creates G1 as an automatically made parent and points B300 at
			// it. Both rows are flagged dirty.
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
				// Typing 500 and adding it puts two articles in the list (B300 and 500). Removing
				// B300 then clears its cparentid.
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

			// grouping a selection that holds the new parent itself
			editor = new NorteTo.UI.EditTables.Articles { WhereClause = "!lparent" };
			Assert.True(editor.InitTable(shop, Def(shop, "articles")));
			editor.Show();
			Ui.Answer<GetParentBOID>(dialog =>
			{
				Ui.Find<ComboBox>(dialog, "cboParent").Text = "A100";
				dialog.AcceptButton.PerformClick();
			});
			Ui.AnswerMessageBox(DialogResult.OK);
			Ui.Find<DataGridView>(editor, "tableGrid1").SelectAll();
			// The private selectedID field is set through reflection before the grouping handler
			// runs on the whole selection.
			typeof(frmTable).GetField("selectedID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(editor, 1);
			Ui.Pick(editor, "ArticlesGroeperen");
			// A100 becomes the parent of the other three articles and is not placed under itself.
			Assert.Equal(1, Count(shop, "articles", "cboid='A100' AND lparent AND cparentid=''"));
			Assert.Equal(3, Count(shop, "articles", "cparentid='A100' AND !lparent"));
			// a right click on a column header shows the menu too, here an empty one
			Ui.Find<DataGridView>(editor, "tableGrid1").ClearSelection();
			// A row index of -1 marks a click on a column header, here with the right button.
			typeof(frmTable).GetMethod("tableGrid1_CellMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(editor,
				new object[] { null, new DataGridViewCellMouseEventArgs(0, -1, 5, 5, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)) });
			editor.Close();
			shop.db.CloseConnection();
		}

		[Fact]
		public void WebgroupEditorEditsAddsGroupsAndManagesTheirArticles()
		{
			NorteTo.Objects.Shop shop = ShopWithData();
			shop.db.OpenConnection();
			// This editor takes the shop in its constructor and sets Initialized itself, with no
			// InitTable call.
			var editor = new NorteTo.UI.EditTables.Webgroups(shop);
			Assert.True(editor.Initialized);
			editor.Show();
			var tree = Ui.Find<TreeView>(editor, "treeView1");
			TreeNode meubels = tree.Nodes[0].Nodes[0];
			// The node text may carry a prefix, so it is compared from where the name begins.
			Assert.Equal("Stoelen", meubels.Nodes[0].Text.Substring(meubels.Nodes[0].Text.IndexOf("Stoelen")));

			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "cdesc_NL").Text = "Meubelen";
				dialog.AcceptButton.PerformClick();
			});
			// Ui.Pick calls the named handler as if chosen from the cmNode context menu on the
			// given node.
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
			// The new subgroup gets the next iid, 3, with the edited group as its parent.
			Assert.Equal(1, Count(shop, "webgroups", "iid=3 AND cdesc='Tafels' AND iparent=1 AND ldirty"));

			int items = -1;
			Ui.Answer<WebgroupsMemberships>(dialog =>
			{
				// The group starts with two articles. B300 is added as a live link, and removing
				// A100 only flags its link as deleted and dirty.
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

			// the three resyncs flag their rows
			shop.db.QueryScalar("UPDATE webgroups SET ldirty=.F.");
			shop.db.QueryScalar("UPDATE art_webgrp SET ldirty=.F.");
			meubels.Nodes[0].Checked = true;
			Ui.AnswerMessageBox(DialogResult.Yes);
			Ui.Pick(editor, "synchroniseerGemarkeerdeRecordsToolStripMenuItem_Click");
			Assert.Equal(1, Count(shop, "webgroups", "ldirty AND cdesc='Stoelen'"));
			Ui.AnswerMessageBox(DialogResult.Yes);
			Ui.Pick(editor, "synchroniseerTabelVolledigOpnieuwToolStripMenuItem_Click");
			Assert.Equal(0, Count(shop, "webgroups", "!ldirty"));
			Ui.AnswerMessageBox(DialogResult.Yes);
			// The full resync of article links also queues a clear command for art_webgrp.
			Ui.Pick(editor, "synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem_Click");
			Assert.Equal(0, Count(shop, "art_webgrp", "!ldirty"));
			Assert.Equal(1, Count(shop, "syncqueue", "table='art_webgrp' AND command='clear'"));
			editor.Close();
			shop.db.CloseConnection();
		}

		[Fact]
		public void EditingOneWebgroupAfterAnotherKeepsTheirValuesApart()
		{
			NorteTo.Objects.Shop shop = BackOfficeShop.Create();
			var defs = new Document(Application.Instance.xTableDefs.OuterXml);
			Node webgroups = defs.SelectSingleNode("tables/table[@name='webgroups']");
			// A slash-separated, multivalue field reads groups out of the xml held in cartgroup.
			webgroups.SelectSingleNode("fields").AppendChild(defs.ImportNode(new Document("<field name=\"cartgroup/group\" title=\"Artikelgroep\" multival=\"true\"/>").Root, true));
			webgroups.SelectSingleNode("edit/page/field[@name='cartgroup']").SetAttribute("name", "cartgroup/group");
			defs.Save(shop.path.Replace('\\', '/') + "/tables.xml");
			shop = new NorteTo.Objects.Shop(shop.Name);
			shop.db.OpenConnection();
			shop.db.QueryScalar("UPDATE webgroups SET cartgroup='<xml><group>G1</group><group>G2</group></xml>' WHERE iid=1");
			// text from before the column held xml
			shop.db.QueryScalar("UPDATE webgroups SET cartgroup='oude tekst' WHERE iid=2");
			var editor = new NorteTo.UI.EditTables.Webgroups(shop);
			editor.Show();
			TreeNode meubels = Ui.Find<TreeView>(editor, "treeView1").Nodes[0].Nodes[0];
			// Group 1 is accepted unchanged and must keep its xml exactly. Its subgroup, row 2, is
			// edited next and must not pick up G1.
			Ui.Answer<EditRecord>(dialog => dialog.AcceptButton.PerformClick());
			Ui.Pick(editor, "Event_Bewerken", "cmNode", meubels);
			Ui.Answer<EditRecord>(dialog =>
			{
				Ui.Find<TextBox>(dialog, "cdesc_NL").Text = "Stoelen en banken";
				dialog.AcceptButton.PerformClick();
			});
			Ui.Pick(editor, "Event_Bewerken", "cmNode", meubels.Nodes[0]);
			editor.Close();

			Assert.Equal("<xml><group>G1</group><group>G2</group></xml>", shop.db.GetValueString("webgroups", "cartgroup", "iid=1"));
			Assert.DoesNotContain("G1", shop.db.GetValueString("webgroups", "cartgroup", "iid=2"));
			Assert.Equal(1, Count(shop, "webgroups", "iid=2 AND cdesc='Stoelen en banken'"));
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
			// On a new shop the tree has only its root, so the first subgroup is stored with
			// iparent 0.
			Ui.Pick(editor, "Event_SubgroepToevoegen", "cmNode", Ui.Find<TreeView>(editor, "treeView1").Nodes[0]);
			editor.Close();
			Assert.Equal(1, Count(shop, "webgroups", "iid<>0 AND cdesc='Verlichting' AND iparent=0"));

			// A second editor must open and show that group directly under the root.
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
			// Both orders have a line for A100, with quantities 2 and 3.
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
			// The answered file dialog supplies the path, which is kept afterwards as
			// RaapLijstFilename.
			Ui.AnswerFileDialog(file);
			Ui.AnswerMessageBox(DialogResult.OK);
			Ui.Find<Button>(editor, "btnRaaplijst").PerformClick();
			// The selected orders are summed per article into one tab-separated line: 2 plus 3
			// gives 5, then the article and its description.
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
			// The context menu on the first property opens PropVals, which lists that property's
			// two sample values.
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
				// The field starts with A100. The picker, opened from the field's button, adds the
				// article found by searching kruk.
				Ui.Find<TextBox>(dialog, "marticles_NL").Text = "A100";
				// The picker's answer is registered inside the outer handler, just before the
				// button that opens it.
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
			// Picked articles are appended to the existing list with a comma.
			Assert.Equal("A100,500", shop.db.GetValueString("customartgroup", "marticles", "cboid='ZOMER'"));
			groups.Close();
			shop.db.CloseConnection();
		}
	}
}
