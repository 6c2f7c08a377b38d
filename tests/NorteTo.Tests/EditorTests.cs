using System.Windows.Forms;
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
	}
}
