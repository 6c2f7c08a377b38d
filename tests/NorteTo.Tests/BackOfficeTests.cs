/*
 * Each back-office test builds a shop (BackOfficeShop.Create with its prepared back-office files,
 * or TestShop.Create with a filters.xml written in the test), runs the sync, then checks the shop
 * database and the files left in the back-office folder. Tests that change the setup do it between
 * Create and Sync, by editing filters.xml, the source files or syncsettings. Database checks are
 * always wrapped in OpenConnection and CloseConnection, and a second sync in the same test reopens
 * the connection afterwards.
 */
using System;
using System.IO;
using NorteTo.Helpers;
using NorteTo.Objects;
using Xunit;

namespace NorteTo.Tests
{
	public class BackOfficeTests
	{
		[Fact]
		public void SyncImportsXmlArticlesXlsAdditionalFileAndCsvCustomers()
		{
			Shop shop = BackOfficeShop.Create();
			var feedback = BackOfficeShop.Sync(shop);
			// Any error text fails the test here, before the data checks, so the later asserts
			// only look at a sync that reported no error.
			Assert.Empty(feedback.Texts(Feedback.Actions.Error));

			Database db = shop.db;
			db.OpenConnection();
			// XML articles with their English descriptions merged in from the .xls file as a language block
			Assert.Equal("[LC{BLOCK}][LC{NL}]Stoel & kussen[/LC{NL}][LC{EN}]Chair and cushion[/LC{EN}][/LC{BLOCK}]", db.GetValueString("articles", "cdescshort", "cboid='A200'"));
			Assert.Contains("[LC{EN}]Stool[/LC{EN}]", db.GetValueString("articles", "cdescshort", "cboid='500'"));
			Assert.Equal(0, db.CountRecords("articles", "cboid='C400'"));
			// the cluster parent, made for its children
			Assert.Equal(2, db.CountRecords("articles", "cparentid='M1'"));
			// Besides the two children pointing to it, M1 must itself be a parent row marked
			// lautocreat.
			Assert.True(db.GetValueBool("articles", "lautocreat", "cboid='M1' AND lparent"));
			// web-group links and properties
			Assert.Equal(2, db.CountRecords("art_webgrp", "cartid='A100' AND !ldeleted"));
			Assert.Equal(1, db.CountRecords("art_webgrp", "cartid='500' AND iwebgrp=1"));
			// The property and value ids are looked up by their descriptions, so the count below
			// does not depend on which iid values the import gave them.
			int kleur = db.GetValueInt("props", "iid", "cdesc='Kleur'");
			int rood = db.GetValueInt("props_val", "iid", "cdesc='Rood'");
			Assert.Equal(2, db.CountRecords("props_artxval", "iprop=? AND ival=?", kleur, rood));
			// CSV customers: criteria rows only, transformation, template, bool type, XML in a column
			Assert.Equal(2, db.CountRecords("customers"));
			Assert.Equal("Jansen B.V.", db.GetValueString("customers", "ccompname", "cboid='C1'"));
			Assert.Equal("mailto:info@jansen.example", db.GetValueString("customers", "cemailaddr", "cboid='C1'"));
			Assert.True(db.GetValueBool("customers", "lshowvat", "cboid='C1'"));
			Assert.False(db.GetValueBool("customers", "lshowvat", "cboid='C3'"));
			Assert.Equal("<xml><credit><limit>1000</limit></credit></xml>", db.GetValueString("customers", "mstatus", "cboid='C3'"));
			// Both imported customers must be flagged ldirty and carry a non-empty chash.
			Assert.Equal(2, db.CountRecords("customers", "ldirty AND chash<>''"));
			// the files of backoffice/files/import/directory
			Assert.Equal("manual.txt", db.GetValueString("files", "cfilename", "ctable='files' AND ldirty"));
			db.CloseConnection();
		}

		[Fact]
		public void CustomersImportSwitchedOffLeavesTheCustomersTableAlone()
		{
			Shop shop = BackOfficeShop.Create();
			// Only the customers import is switched off; the rest of the sync still runs.
			shop.syncsettings.BOSyncCustomersIm = false;
			BackOfficeShop.Sync(shop);

			shop.db.OpenConnection();
			Assert.Equal(0, shop.db.CountRecords("customers"));
			// A non-zero article count shows the sync did run, so the zero customer count above
			// comes from the switch and not from a sync that did nothing.
			Assert.NotEqual(0, shop.db.CountRecords("articles"));
			shop.db.CloseConnection();
		}

		[Fact]
		public void DeleteAfterImportMovesImportedFilesAway()
		{
			Shop shop = BackOfficeShop.Create();
			// shop.path may hold backslashes (other tests build paths with "\\bo"), so they become
			// slashes before the path goes to the File calls.
			string filters = shop.path.Replace('\\', '/') + "/filters.xml";
			// The first Replace puts a deleteafterimport element before every recordxpath. The
			// second puts the attribute only on the import whose first file is english, and it
			// matches only if filters.xml has exactly a newline and five tabs there. Otherwise it
			// changes nothing and the english.xls asserts below fail.
			File.WriteAllText(filters, File.ReadAllText(filters)
				.Replace("<recordxpath>", "<deleteafterimport>true</deleteafterimport><recordxpath>")
				.Replace("<import>\n\t\t\t\t\t<file>english", "<import deleteafterimport=\"true\">\n\t\t\t\t\t<file>english"));
			// BoFile is called with a dummy name only to get the back-office folder from the path
			// it returns.
			string folder = Path.GetDirectoryName(BackOfficeShop.BoFile(shop, "x"));
			Directory.CreateDirectory(folder + "/deleted");
			BackOfficeShop.Sync(shop);

			Assert.False(File.Exists(folder + "/articles.xml"));
			Assert.False(File.Exists(folder + "/english.xls"));
			// The moved articles.xml is found by the pattern *_articles.xml, so it is expected to
			// gain a prefix ending in an underscore, while english.xls keeps its name.
			Assert.Single(Directory.GetFiles(folder + "/deleted", "*_articles.xml"));
			Assert.True(File.Exists(folder + "/deleted/english.xls"));
			// customers.csv got no delete flag, so it must still be in place.
			Assert.True(File.Exists(folder + "/customers.csv"));
			shop.db.OpenConnection();
			// The English text still reached A100, so the file was imported before it was moved.
			Assert.Contains("[LC{EN}]Chair[/LC{EN}]", shop.db.GetValueString("articles", "cdescshort", "cboid='A100'"));
			shop.db.CloseConnection();
		}

		[Fact]
		public void SecondImportFlagsOnlyChangedAndMissingRows()
		{
			Shop shop = BackOfficeShop.Create();
			BackOfficeShop.Sync(shop);
			Database db = shop.db;
			db.OpenConnection();
			// Clearing every ldirty flag after the first sync means any flag seen after the second
			// sync was set by that sync alone.
			db.QueryScalar("UPDATE articles SET ldirty=.F.");
			db.QueryScalar("UPDATE customers SET ldirty=.F.");
			db.CloseConnection();

			// One customer name is changed in the CSV, and in the XML the article code B300 is
			// replaced by B301, which removes B300 and adds B301.
			string csv = BackOfficeShop.BoFile(shop, "customers.csv");
			File.WriteAllText(csv, File.ReadAllText(csv).Replace("De Vries BV", "De Vries en Zn"));
			string xml = BackOfficeShop.BoFile(shop, "articles.xml");
			File.WriteAllText(xml, File.ReadAllText(xml).Replace("<code>B300</code>", "<code>B301</code>"));
			BackOfficeShop.Sync(shop);

			db.OpenConnection();
			// Only the customer whose row changed is flagged; unchanged customers stay clean.
			Assert.Equal(new[] { "C3" }, Dirty(db, "customers"));
			// The article missing from the new file is not removed but flagged both ldeleted and
			// ldirty.
			Assert.True(db.GetValueBool("articles", "ldeleted AND ldirty", "cboid='B300'"));
			Assert.Equal(new[] { "B300", "B301" }, Dirty(db, "articles"));
			db.CloseConnection();
		}

		/// <summary>
		/// Gives the cboid of every ldirty row in cboid order, so callers can compare against a
		/// fixed, sorted array; the reader is closed before returning.
		/// </summary>
		private static string[] Dirty(Database db, string table)
		{
			var list = new System.Collections.Generic.List<string>();
			var dr = db.Query("SELECT cboid FROM " + table + " WHERE ldirty ORDER BY cboid");
			while (dr.Read()) list.Add(dr.ValueString[0]);
			dr.Close();
			return list.ToArray();
		}

		[Fact]
		public void SyncExportsDirtyOrdersAndCustomersThenClearsTheirFlags()
		{
			Shop shop = BackOfficeShop.Create();
			Database db = shop.db;
			db.OpenConnection();
			db.QueryScalar("INSERT INTO customers (iid,cboid,ccompname,ccity,ldirtybo) VALUES (1,'C1','Jansen','Amersfoort',.T.)");
			// Order 1001 has its own delivery city and date; 1002 has neither; 1003 is a return
			// order.
			db.QueryScalar("INSERT INTO orders (iid,ccustboid,dorder,cdelcity,cpaymethod,ldirtybo) VALUES (1001,'C1',?,'Utrecht','ideal',.T.)", new DateTime(2026, 3, 5, 10, 11, 12));
			db.QueryScalar("INSERT INTO orders (iid,ccustboid,cpaymethod,ldirtybo) VALUES (1002,'C1','ideal',.T.)");
			db.QueryScalar("INSERT INTO orders (iid,ccustboid,cpaymethod,ldirtybo) VALUES (1003,'C1','return-order',.T.)");
			db.QueryScalar("INSERT INTO orderlines (iid,iorderid,cartboid,nquantity,nprice) VALUES (1,1001,'A100',2,25)");
			db.QueryScalar("INSERT INTO orderlines (iid,iorderid,cartboid,nquantity,nprice) VALUES (2,1001,'A200',4,10)");
			db.QueryScalar("INSERT INTO orderlines (iid,iorderid,cartboid,nquantity,nprice) VALUES (3,1002,'B300',1,3)");
			db.QueryScalar("INSERT INTO orderlines (iid,iorderid,cartboid,nquantity,nprice) VALUES (4,1003,'B300',1,3)");
			db.QueryScalar("INSERT INTO orderlines (iid,iorderid,cartboid,mdesc) VALUES (5,1003,'','reasoncode:K_DEFECT')");
			db.CloseConnection();

			BackOfficeShop.Sync(shop);

			string[] lines = File.ReadAllLines(BackOfficeShop.BoFile(shop, "orders_out.csv"));
			Assert.Equal(4, lines.Length);
			// EndsWith lets the header line have characters in front of its first field.
			Assert.EndsWith("\"Order\";\"Debiteur\";\"Regel\";\"Orderregel\";\"Artikel\";\"Aantal\";\"Stukprijs\";\"Plaats\";\"EUR\"", lines[0]);
			Assert.Equal("\"1001\";\"C1\";\"2\";\"2\";\"A200\";\"4\";\"2.5000\";\"Utrecht\";\"EUR\"", lines[2]);
			// Order 1002 has no delivery city, so the customer's city Amersfoort is expected. Unit
			// price 3 / 1 = 3.0000.
			Assert.Equal("\"1002\";\"C1\";\"3\";\"1\";\"B300\";\"1\";\"3.0000\";\"Amersfoort\";\"EUR\"", lines[3]);
			string[] customers = File.ReadAllLines(BackOfficeShop.BoFile(shop, "customers_out.csv"));
			Assert.Equal(2, customers.Length);
			// The customer was stored as 'Jansen' yet is expected as 'Jansen B.V.', so the
			// exported name is not copied unchanged.
			Assert.StartsWith("\"C1\";\"Jansen B.V.\";\"", customers[1]);

			string folder = Path.GetDirectoryName(BackOfficeShop.BoFile(shop, "x"));
			string[] xmlExports = Directory.GetFiles(folder, "orders_*.xml");
			Assert.Single(xmlExports);
			var doc = new MelriNor.Xml.Document();
			doc.Load(xmlExports[0]);
			// Only the two regular orders are in the XML export, and the date inserted as a
			// DateTime comes out as yyyy-MM-ddTHH:mm:ss.
			Assert.Equal(2, doc.SelectNodes("orders/order").Count);
			Assert.Equal("2026-03-05T10:11:12", doc.GetText("orders/order[id='1001']/date"));
			// the line after B300 carries its reason code, which chooses the K file
			doc.Load(Path.Combine(folder, "retourK_1003.xml"));
			// The reason-code line is not exported as a line of its own: only B300 appears.
			Assert.Equal(1, doc.SelectNodes("orders/order/lines/line").Count);
			Assert.Equal("K_DEFECT", doc.GetText("orders/order/lines/line[articleid='B300']/reasoncode"));

			db.OpenConnection();
			// After a completed export no order or customer is left with ldirtybo set.
			Assert.Equal(0, db.CountRecords("orders", "ldirtybo"));
			Assert.Equal(0, db.CountRecords("customers", "ldirtybo"));
			db.CloseConnection();
		}

		[Fact]
		public void ExportsClearThePendingFlagsOnlyOfWhatTheyWrote()
		{
			Shop shop = BackOfficeShop.Create();
			string folder = shop.path.Replace('\\', '/');
			// only the export of return orders is left
			File.WriteAllText(folder + "/filters.xml", System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(folder + "/filters.xml"),
				"<export>\\s*<file>orders_out.*?</export>|<export type=\"xml\">.*?</export>", "", System.Text.RegularExpressions.RegexOptions.Singleline));
			// The regex removes the CSV orders export and the XML orders export. It uses
			// Singleline so .*? can span lines, and the lazy match stops at the first </export>,
			// so the return-order export between them survives. From here on, the test uses a Shop
			// object created after that rewrite.
			shop = new Shop(shop.Name);
			Database db = shop.db;
			db.OpenConnection();
			db.QueryScalar("INSERT INTO customers (iid,cboid,ldirtybo) VALUES (1,'C1',.T.)");
			db.QueryScalar("INSERT INTO customers (iid,cboid,ldirtybo) VALUES (2,'C2',.T.)");
			db.QueryScalar("INSERT INTO orders (iid,ccustboid,cpaymethod,ldirtybo) VALUES (1,'C1','ideal',.T.)");
			db.QueryScalar("INSERT INTO orders (iid,ccustboid,cpaymethod,ldirtybo) VALUES (2,'C1','return-order',.T.)");
			// an export broken off after its first record
			new NorteTo.Objects.Tables.Customers(shop, new Feedbacks { AbortNow = true }).ExportToBackOffice();
			// With AbortNow set before the export, neither customer may lose its ldirtybo flag,
			// not even the first one written.
			Assert.Equal(2, db.CountRecords("customers", "ldirtybo"));

			// the other orders wait for an export of their own
			new NorteTo.Objects.Tables.Orders(shop, new Feedbacks()).ExportToBackOffice();
			// Return order 2 is written as retour_2.xml.
			Assert.True(File.Exists(BackOfficeShop.BoFile(shop, "retour_2.xml")));
			// The one order still pending is iid 1, the regular order whose exports were removed,
			// so its flag must stay set.
			Assert.Equal(1, db.GetValueInt("orders", "iid", "ldirtybo"));
			db.CloseConnection();
		}

		[Fact]
		public void XmlImportAddsALanguageBlockOnceInAddMode()
		{
			Shop shop = TestShop.Create();
			string folder = shop.path.Replace('\\', '/');
			// Two filters write to cdescshort: NL as usual, EN with mode add. The expected result
			// is one block holding both languages, not a block nested inside another.
			File.WriteAllText(folder + "/filters.xml", "<backoffice><backofficetype>xml</backofficetype><table name=\"articles\"><import><file>articles.xml</file><recordxpath>/articles/article</recordxpath><filters>"
				+ "<filter><bofield>code</bofield><shopfield>cboid</shopfield></filter><filter bolangcode=\"NL\"><bofield>nl</bofield><shopfield>cdescshort</shopfield></filter>"
				+ "<filter bolangcode=\"EN\" mode=\"add\"><bofield>en</bofield><shopfield>cdescshort</shopfield></filter></filters></import></table></backoffice>");
			File.WriteAllText(folder + "/bo/articles.xml", "<articles><article><code>A1</code><nl>Stoel</nl><en>Chair</en></article></articles>");
			// The data folder is given with a backslash, while the file above was written through
			// a forward-slash path; both must reach the same bo folder.
			shop.localsettings.DataPath = shop.path + "\\bo";
			shop.syncsettings.WSSync = false;
			BackOfficeShop.Sync(shop);

			shop.db.OpenConnection();
			Assert.Equal("[LC{BLOCK}][LC{NL}]Stoel[/LC{NL}][LC{EN}]Chair[/LC{EN}][/LC{BLOCK}]", shop.db.GetValueString("articles", "cdescshort", "cboid='A1'"));
			shop.db.CloseConnection();
		}

		[Fact]
		public void ImportConvertsValuesByTheTableFieldTypes()
		{
			Shop shop = TestShop.Create();
			string folder = shop.path.Replace('\\', '/');
			// The regex [^;]* splits fields at semicolons, and no encloser is set, so quotes are
			// kept as text. Field 4 goes to cremarks with bolangfield 5.
			File.WriteAllText(folder + "/filters.xml", "<backoffice><backofficetype>csv</backofficetype><table name=\"orders\"><import><file>orders.csv</file>"
				+ "<fieldencoding><regex>[^;]*</regex></fieldencoding><filters>"
				+ "<filter><bofield>0</bofield><shopfield>ccustboid</shopfield></filter><filter><bofield>1</bofield><shopfield>nsubtotal</shopfield></filter>"
				+ "<filter><bofield>2</bofield><shopfield>dorder</shopfield></filter><filter><bofield>3</bofield><shopfield>ipayordid</shopfield></filter>"
				+ "<filter bolangfield=\"5\"><bofield>4</bofield><shopfield>cremarks</shopfield></filter></filters></import></table></backoffice>");
			// Row C1 has filled values in every field; row C2 has an empty number, an ISO date
			// with a time, a non-numeric id and an empty remark.
			File.WriteAllText(folder + "/bo/orders.csv", "C1;12,50;20260305;77;\"quoted\"\nC2;;2026-03-06T07:08:09;x;\n");
			shop.localsettings.DataPath = shop.path + "\\bo";
			shop.syncsettings.WSSync = false;
			BackOfficeShop.Sync(shop);

			shop.db.OpenConnection();
			var c1 = shop.db.GetRecordFVC("orders", "*", "ccustboid='C1'");
			var c2 = shop.db.GetRecordFVC("orders", "*", "ccustboid='C2'");
			shop.db.CloseConnection();
			// "12,50" with a decimal comma must become 12.50m.
			Assert.Equal(12.50m, c1["nsubtotal"]);
			// "20260305" is read as yyyyMMdd with no time; C2's ISO value keeps its time,
			// 07:08:09.
			Assert.Equal(new DateTime(2026, 3, 5), c1["dorder"]);
			// "77" becomes the integer 77, while "x" for C2 becomes 0, as does an empty number for
			// nsubtotal.
			Assert.Equal(77, c1["ipayordid"]);
			// Without an encloser the quotes stay part of the value.
			Assert.Equal("\"quoted\"", c1["cremarks"]);
			Assert.Equal(0m, c2["nsubtotal"]);
			Assert.Equal(new DateTime(2026, 3, 6, 7, 8, 9), c2["dorder"]);
			Assert.Equal(0, c2["ipayordid"]);
			Assert.Equal("", c2["cremarks"]);
		}

		[Fact]
		public void ScriptRunsTheSyncWithItsKeywordsAndLogs()
		{
			Shop shop = BackOfficeShop.Create();
			Directory.CreateDirectory(TestShop.DataFolder + "/Scripts");
			// The script names bo, bo-importcustomers and ww, but not bo-importarticles.
			File.WriteAllText(TestShop.DataFolder + "/Scripts/" + shop.Name + ".xml",
				"<script><shop>" + shop.Name + "</shop><syncsettings>bo, bo-importcustomers, ww</syncsettings><loglevel>2</loglevel></script>");

			// Main returns 0 for an existing script and 1 for a script file that is not there.
			Assert.Equal(0, Program.Main(new[] { "-script", shop.Name + ".xml" }));
			Assert.Equal(1, Program.Main(new[] { "-script", "missing.xml" }));

			shop.db.OpenConnection();
			// bo-importarticles was not named: only the customers were imported
			Assert.Equal(0, shop.db.CountRecords("articles"));
			Assert.Equal(2, shop.db.CountRecords("customers"));
			shop.db.CloseConnection();
			// Joining the file names only tests whether Log holds any file. If it is empty, log
			// stays "" and the Contains asserts fail; otherwise the first file is read.
			string log = string.Join("\n", Directory.GetFiles(shop.path.Replace('\\', '/') + "/Log")).Length > 0
				? File.ReadAllText(Directory.GetFiles(shop.path.Replace('\\', '/') + "/Log")[0]) : "";
			Assert.Contains("-- Start log --", log);
			Assert.Contains("Importeren - customers", log);
			Assert.DoesNotContain("Importeren - articles", log);
		}
	}
}
