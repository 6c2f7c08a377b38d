/*
 * Runs full syncs between a back-office shop and a local web server through WebShop and checks
 * both sides. On the web side it checks the XML, zip and plain files the server received. On the
 * local side it checks what the sync wrote back into the database. Several tests rebuild
 * tables.xml in the shop folder from Application.Instance.xTableDefs to switch export options per
 * table or field. Upload requests are counted through the copies left in wsdl/deleted, which those
 * tests create first. One test drives the table uploaders directly against a queue folder that
 * doesn't exist.
 */
using System;
using System.IO;
using NorteTo.Helpers;
using MelriNor.Xml;
using NorteTo.Objects;
using Xunit;

namespace NorteTo.Tests
{
	public class WebTests
	{
		/// <summary>
		/// One paid web order for customer W1 with a single line. The auto-approve test builds
		/// variants of it by replacing the iid, customer, pay method, submethod and status.
		/// </summary>
		private const string Order = "<row><iid>5001</iid><ccustboid>W1</ccustboid><dorder>2026-12-01T10:00:00</dorder><nsubtotal>30.50</nsubtotal><cpaymethod>iDEAL</cpaymethod><cpaysubmet>ing</cpaysubmet><cpaystatus>paid</cpaystatus>"
			+ "<orderlines><orderline><iorderid>5001</iorderid><cartboid>A100</cartboid><nquantity>2</nquantity><nunitprice>15.25</nunitprice></orderline></orderlines></row>";

		[Fact]
		public void WholeSyncAgainstTheWebShop()
		{
			using (var web = new WebShop())
			{
				Shop shop = web.Shop;
				web.Place("customers", "<row><cboid>W1</cboid><ccompname>Webklant</ccompname><dmodified>2026-12-01T09:00:00</dmodified></row>"
					+ "<row><cboid>P9</cboid><ccompname>Nieuw</ccompname><dmodified>2026-12-02T00:00:00</dmodified></row>");
				web.Place("orders", Order);
				shop.db.OpenConnection();
				// A pending key change P9 to C9 is sent, so the web shop ends with a row for C9.
				// The web row for P9 comes back as shadow C9 with an empty status: a prospect
				// still waiting.
				shop.db.QueryScalar("INSERT INTO boidchange (iid, ctable, cfield, coldvalue, cnewvalue, ldirty) VALUES (1, 'customers', 'cboid', 'P9', 'C9', .T.)");
				// A deleted, dirty file record whose name holds an ampersand; after the sync its
				// ldirty flag must be cleared.
				shop.db.QueryScalar("INSERT INTO files (iid, cfqfn, cfilename, ctable, ldirty, ldeleted) VALUES (99, '/weg/r&d.txt', 'r&d.txt', 'files', .T., .T.)");
				shop.db.CloseConnection();

				Feedbacks feedback = BackOfficeShop.Sync(shop);
				Assert.Empty(feedback.Texts(Feedback.Actions.Error));

				// what the web shop received
				Assert.NotNull(web.Received("customers").SelectSingleNode("customers/row[cboid='C9']"));
				Assert.NotNull(web.Received("customers").SelectSingleNode("customers/row[cboid='C1']/ccompname[.='Jansen B.V.']"));
				Assert.Equal(5, web.Received("articles").SelectNodes("articles/row").Count);
				Assert.Equal(2, web.Received("webgroups").SelectNodes("webgroups/row").Count);
				// four links from the import, two for the cluster parent M1
				Assert.Equal(6, web.Received("art_webgrp").SelectNodes("art_webgrp/row").Count);
				Assert.Equal(2, web.Received("art_webgrp").SelectNodes("art_webgrp/row[cartid='M1']").Count);
				Assert.Equal("Kleur", web.Received("props").GetText("props/row/cdesc"));
				Assert.Equal(3, web.Received("props_artxval").SelectNodes("props_artxval/row").Count);
				Assert.Equal("Handleiding stoel\n", File.ReadAllText(Path.Combine(web.Folder, "files/downloads/manual.txt")));
				Assert.True(File.Exists(Path.Combine(web.Folder, "files/ext_art_bitmap.sql.txt.zip")));
				Assert.Equal(shop.Name, new MelriNor.Xml.Document(File.ReadAllText(Path.Combine(web.Folder, "norteto.xml"))).GetText("norteto/shop/name"));
				// A successful sync leaves no PostData request files in the wsdl folder.
				Assert.Empty(Directory.GetFiles(shop.path.Replace('\\', '/') + "/wsdl", "PostData.*"));

				// what came back: the prospect waits, the paid order was approved with its customer
				shop.db.OpenConnection();
				Assert.Equal(0, shop.db.CountRecords("orders_shadow"));
				// W1's paid order matches the default rule even though its method is written
				// "iDEAL", so the comparison ignores case. The customer is taken along with the
				// approved order and leaves customers_shadow.
				Assert.Equal(0, shop.db.CountRecords("customers_shadow", "cboid='W1'"));
				Assert.Equal("Webklant", shop.db.GetValueString("customers", "ccompname", "cboid='W1'"));
				Assert.Equal(30.50m, shop.db.GetRecordFVC("orders", "nsubtotal", "iid=5001")["nsubtotal"]);
				Assert.Equal(1, shop.db.CountRecords("orderlines", "iorderid=5001"));
				Assert.Equal(1, shop.db.CountRecords("customers_shadow", "cboid='C9' AND EMPTY(cstatus)"));
				Assert.False(shop.db.GetValueBool("files", "ldirty", "iid=99"));
				shop.db.CloseConnection();
				// the approved order was answered with a del row
				Assert.Null(web.Received("orders").SelectSingleNode("orders/row"));
				// LastSyncDate moves off its initial value only when the sync succeeds; the error
				// test checks that it stays put.
				Assert.NotEqual("1980-01-01T00:00:00", shop.syncsettings.LastSyncDate);
			}
		}
	

		/// <summary>
		/// Counts the upload requests for one table. A kept request file counts once if it contains
		/// the table's opening tag, however many rows it holds.
		/// </summary>
		private static int Requests(Shop shop, string table)
		{
			int n = 0;
			foreach (string file in Directory.GetFiles(shop.path.Replace('\\', '/') + "/wsdl/deleted", "PostData.*"))
				if (File.ReadAllText(file).Contains("<" + table + ">")) n++;
			return n;
		}

		[Fact]
		public void UploadsFollowTheTableDefinitionsAndBatchSize()
		{
			using (var web = new WebShop())
			{
				Shop shop = web.Shop;
				Directory.CreateDirectory(shop.path.Replace('\\', '/') + "/wsdl/deleted");
				var defs = new MelriNor.Xml.Document(Application.Instance.xTableDefs.OuterXml);
				defs.SelectSingleNode("tables/table[@name='articles']").SetAttribute("deletewebrecords", "false");
				defs.SelectSingleNode("tables/table[@name='articles']/fields/field[@name='cdescshort']").SetAttribute("webexport", "false");
				// With noinsertonwebupdate, only customers already present on the web are updated.
				// C1 is placed there first, so it gets the local name, while C3 is never inserted.
				defs.SelectSingleNode("tables/table[@name='customers']").SetAttribute("noinsertonwebupdate", "true");
				Node props = defs.SelectSingleNode("tables/table[@name='props']");
				props.SetAttribute("exportmode", "zip");
				// The template's [iid] and [cdesc] are filled per row. The zipped script wraps
				// those inserts in OPEN TABLE, DELETE FROM and PACK TABLE lines, as checked below.
				props.AppendChild(defs.ImportNode(new MelriNor.Xml.Document("<export><template>INSERT INTO props (iid, cdesc) VALUES ([iid], '[cdesc]')</template></export>").SelectSingleNode("export"), true));
				defs.Save(shop.path.Replace('\\', '/') + "/tables.xml");
				web.Place("customers", "<row><cboid>C1</cboid><ccompname>Oud</ccompname><dmodified>1970-01-01T00:00:00</dmodified></row>");
				// A batch size this large sends each table in a single request. It is set to 1
				// later to force one request per row.
				shop.syncsettings.BatchSize = 100000;
				BackOfficeShop.Sync(shop);

				Assert.Equal(1, Requests(shop, "articles"));
				// one request for the customers: the rows sent are not sent again with the next batch
				Assert.Equal(1, Requests(shop, "customers"));
				Assert.Equal(5, web.Received("articles").SelectNodes("articles/row").Count);
				Assert.Null(web.Received("articles").SelectSingleNode("articles/row/cdescshort"));
				// noinsertupdate: C1 is updated, C3 is not added
				Assert.Equal("Jansen B.V.", web.Received("customers").GetText("customers/row[cboid='C1']/ccompname"));
				Assert.Null(web.Received("customers").SelectSingleNode("customers/row[cboid='C3']"));
				// props as a zipped script of the whole table, not as rows
				Assert.False(File.Exists(Path.Combine(web.Folder, "props.xml")));
				using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(Path.Combine(web.Folder, "files/props.sql.txt.zip")))
				using (var text = new StreamReader(zip.GetInputStream(zip.GetEntry("props.sql.txt"))))
					Assert.Equal("OPEN TABLE\tprops\nDELETE FROM props\nINSERT INTO props (iid, cdesc) VALUES (1, 'Kleur')\nPACK TABLE\tprops", text.ReadToEnd().Replace("\r", "").Trim());

				// a deleted article is purged locally but, with deletewebrecords="false", not sent
				shop.db.OpenConnection();
				shop.db.QueryScalar("UPDATE articles SET ldeleted=.T., ldirty=.T. WHERE cboid='B300'");
				shop.db.QueryScalar("UPDATE articles SET ldirty=.T. WHERE cboid<>'B300'");
				shop.db.CloseConnection();
				// Removing the articles import file makes the next sync run without it, which
				// leads to the cluster parent M1 being purged along with B300.
				File.Delete(BackOfficeShop.BoFile(shop, "articles.xml"));
				shop.syncsettings.BatchSize = 1;
				BackOfficeShop.Sync(shop);

				// without an import file the cluster parent M1 has lost its children and is deleted too
				shop.db.OpenConnection();
				Assert.Equal(0, shop.db.CountRecords("articles", "cboid IN ('B300', 'M1')"));
				shop.db.CloseConnection();
				Assert.NotNull(web.Received("articles").SelectSingleNode("articles/row[cboid='B300']"));
				// one request a row: A100, A200 and 500
				Assert.Equal(1 + 3, Requests(shop, "articles"));
			}
		}

		[Fact]
		public void AFileInASubFolderOfAForwardSlashDirectoryKeepsItsFolder()
		{
			using (var web = new WebShop())
			{
				string filters = web.Shop.path.Replace('\\', '/') + "/filters.xml";
				// the folder given with a trailing slash
				File.WriteAllText(filters, File.ReadAllText(filters).Replace(web.Shop.path + "\\bo\\downloads", BackOfficeShop.BoFile(web.Shop, "downloads/")));
				Directory.CreateDirectory(BackOfficeShop.BoFile(web.Shop, "downloads/handleidingen"));
				File.WriteAllText(BackOfficeShop.BoFile(web.Shop, "downloads/handleidingen/nova.txt"), "Nova");
				BackOfficeShop.Sync(web.Shop);

				Assert.Equal("Nova", File.ReadAllText(Path.Combine(web.Folder, "files/downloads/handleidingen/nova.txt")));
			}
		}

		[Fact]
		public void LargeFilesArriveInPartsAndAreJoined()
		{
			using (var web = new WebShop())
			{
				// The fixed seed makes the 700000 bytes the same on every run. The file is large
				// enough to go up in at least three file requests, and the server's parts folder
				// must be empty once the parts are joined.
				var bytes = new byte[700000];
				new System.Random(7).NextBytes(bytes);
				File.WriteAllBytes(BackOfficeShop.BoFile(web.Shop, "downloads/catalogus.pdf"), bytes);
				Directory.CreateDirectory(web.Shop.path.Replace('\\', '/') + "/wsdl/deleted");
				BackOfficeShop.Sync(web.Shop);

				Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(web.Folder, "files/downloads/catalogus.pdf")));
				Assert.True(Requests(web.Shop, "files") >= 3);
				Assert.Empty(Directory.GetFiles(Path.Combine(web.Folder, "parts")));
			}
		}

		[Fact]
		public void AnErrorAnswerMakesTheDownloadFail()
		{
			using (var web = new WebShop())
			{
				// The server rejects the wrong password, so the download fails. The sync dates
				// keep their initial value and no web order is staged.
				web.Shop.serversettings.Password = "wrong";
				web.Place("orders", Order);
				Feedbacks feedback = BackOfficeShop.Sync(web.Shop);

				Assert.Contains("Identificatie onjuist", feedback.Texts(Feedback.Actions.Error));
				Assert.Contains(Feedback.Actions.FinishedErrors, feedback.All.ConvertAll(f => f.Action));
				Assert.Equal("1980-01-01T00:00:00", web.Shop.syncsettings.LSD_CustomerDownload);
				Assert.Equal("1980-01-01T00:00:00", web.Shop.syncsettings.LastSyncDate);
				web.Shop.db.OpenConnection();
				Assert.Equal(0, web.Shop.db.CountRecords("orders_shadow"));
				web.Shop.db.CloseConnection();
			}
		}

		[Fact]
		public void RowsOfABatchThatCouldNotBeQueuedStayDirty()
		{
			Shop shop = TestShop.Create();
			// A batch size of 1 makes each row its own batch.
			shop.syncsettings.BatchSize = 1;
			Database db = shop.db;
			db.OpenConnection();
			db.QueryScalar("INSERT INTO orders (iid, ccustboid, ldirty) VALUES (7, 'C1', .T.)");
			db.QueryScalar("INSERT INTO boidchange (iid, ctable, cfield, coldvalue, cnewvalue, ldirty) VALUES (1, 'customers', 'cboid', 'P9', 'C9', .T.)");
			// the queue folder is missing, so every batch fails
			var wsdl = new WSDL { LocalPath = Path.Combine(TestShop.DataFolder, "missing") };
			// UploadModified returns false when a batch cannot be queued, and the rows in it keep
			// ldirty so a later sync sends them again.
			Assert.False(new NorteTo.Objects.Tables.Orders(shop, new Feedbacks()).UploadModified(wsdl));
			// Only the effect is checked: the key change row keeps ldirty.
			new NorteTo.Objects.Tables.Customers(shop, new Feedbacks()).UploadBoidchange(wsdl);

			Assert.True(db.GetValueBool("orders", "ldirty", "iid=7"));
			Assert.True(db.GetValueBool("boidchange", "ldirty", "iid=1"));
			db.CloseConnection();
		}

		[Fact]
		public void AutoApproveTakesOnlyOrdersThatMatchARuleAndHaveACustomer()
		{
			using (var web = new WebShop())
			{
				// Rule 1 needs method ideal, a submethod matching i?g (? stands for one character,
				// so "ing" passes and "abn" fails) and status paid. Rule 2 takes any method ending
				// in transfer, with any submethod and status. So 5001 and 5003 pass. 5002 fails on
				// its submethod, 5004 has no known customer X1, and 5005's method only starts with
				// ideal.
				web.Shop.syncsettings.AutoApprove = new MelriNor.Xml.Document("<autoapprove><payment method=\"ideal\" submethod=\"i?g\" status=\"paid\"/><payment method=\"*transfer\" submethod=\"*\" status=\"*\"/></autoapprove>").SelectSingleNode("autoapprove");
				web.Place("customers", "<row><cboid>W1</cboid><dmodified>2026-12-01T09:00:00</dmodified></row>");
				web.Place("orders", Order
					+ Order.Replace("5001", "5002").Replace("<cpaysubmet>ing", "<cpaysubmet>abn")
					+ Order.Replace("5001", "5003").Replace("<cpaymethod>iDEAL", "<cpaymethod>banktransfer").Replace("<cpaystatus>paid", "<cpaystatus>open")
					+ Order.Replace("5001", "5004").Replace("<cpaymethod>iDEAL", "<cpaymethod>banktransfer").Replace("W1", "X1")
					+ Order.Replace("5001", "5005").Replace("<cpaymethod>iDEAL", "<cpaymethod>iDEALQR"));
				BackOfficeShop.Sync(web.Shop);

				web.Shop.db.OpenConnection();
				Assert.Equal(2, web.Shop.db.CountRecords("orders", "iid IN (5001, 5003)"));
				// a rule matches the whole value, not its start: idealqr is not ideal
				Assert.Equal(3, web.Shop.db.CountRecords("orders_shadow", "iid IN (5002, 5004, 5005) AND EMPTY(cstatus)"));
				// Both approved orders belong to W1, yet the customer is added only once.
				Assert.Equal(1, web.Shop.db.CountRecords("customers", "cboid='W1'"));
				web.Shop.db.CloseConnection();
			}
		}
	
		[Fact]
		public void ArticlesCarryMergedClusterValuesAndDerivedImagesAndFiles()
		{
			using (var web = new WebShop())
			{
				Shop shop = web.Shop;
				string images = shop.path.Replace('\\', '/') + "/images";
				Directory.CreateDirectory(images);
				using (var bitmap = new System.Drawing.Bitmap(40, 20))
					bitmap.Save(images + "/stoel.png", System.Drawing.Imaging.ImageFormat.Png);
				File.WriteAllText(images + "/stoel.txt", "Onderhoud");
				shop.localsettings.ImagePath = images;
				var defs = new MelriNor.Xml.Document(Application.Instance.xTableDefs.OuterXml);
				Node articles = defs.SelectSingleNode("tables/table[@name='articles']");
				// cimage scales files found under the image path to 4 by 4 thumbnails under
				// thumbs/ and lists them in mfiles. cfile copies matching files to docs/. The
				// clustermerge entry merges the children's cdescshort into their parent M1.
				var added = new MelriNor.Xml.Document("<added><field name=\"cimage\" type=\"image\"><imagescale><sourcebasepath>" + images + "</sourcebasepath><destbasepath>images</destbasepath>"
					+ "<rule><fieldname>mfiles/file</fieldname><prefix>thumbs/</prefix><width>4</width><height>4</height></rule></imagescale></field>"
					+ "<field name=\"cfile\" type=\"file\"><dirinfo><sourcebasepath>" + images + "</sourcebasepath><destbasepath>docs</destbasepath></dirinfo><fieldname>mfiles/file</fieldname></field>"
					+ "<clustermerge><merge field=\"cdescshort\" dir=\"childtoparent\"/></clustermerge></added>");
				foreach (Node field in added.SelectNodes("added/field"))
					articles.SelectSingleNode("fields").AppendChild(defs.ImportNode(field, true));
				articles.AppendChild(defs.ImportNode(added.SelectSingleNode("added/clustermerge"), true));
				defs.Save(shop.path.Replace('\\', '/') + "/tables.xml");
				BackOfficeShop.Sync(shop);

				MelriNor.Xml.Document received = web.Received("articles");
				// The merged parent text starts with block and newline markers followed by the
				// child's text.
				Assert.StartsWith("[LC{BLOCK}][LC{NL}]Stoel", received.GetText("articles/row[cboid='M1']/cdescshort"));
				// mfiles holds an XML string: the thumbnail first, marked exists="true", then the
				// copied document.
				var files = new MelriNor.Xml.Document(received.GetText("articles/row[cboid='A100']/mfiles"));
				Assert.Equal("thumbs/stoel.png", files.GetText("files/file[1]"));
				Assert.Equal("true", files.GetText("files/file[1]/@exists"));
				Assert.Equal("docs/stoel.txt", files.GetText("files/file[2]"));
				// The thumbnail takes the rule's width of 4, while the full-size image is sent as
				// well under files/images.
				using (var thumb = new System.Drawing.Bitmap(Path.Combine(web.Folder, "files/thumbs/stoel.png")))
					Assert.Equal(4, thumb.Width);
				Assert.True(File.Exists(Path.Combine(web.Folder, "files/images/stoel.png")));
				Assert.Equal("Onderhoud", File.ReadAllText(Path.Combine(web.Folder, "files/docs/stoel.txt")));
			}
		}
}
}
