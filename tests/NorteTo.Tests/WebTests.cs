using System.IO;
using NorteTo.Helpers;
using NorteTo.Objects;
using Xunit;

namespace NorteTo.Tests
{
	public class WebTests
	{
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
				shop.db.QueryScalar("INSERT INTO boidchange (iid, ctable, cfield, coldvalue, cnewvalue, ldirty) VALUES (1, 'customers', 'cboid', 'P9', 'C9', .T.)");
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
				Assert.Empty(Directory.GetFiles(shop.path.Replace('\\', '/') + "/wsdl", "PostData.*"));

				// what came back: the prospect waits, the paid order was approved with its customer
				shop.db.OpenConnection();
				Assert.Equal(0, shop.db.CountRecords("orders_shadow"));
				Assert.Equal(0, shop.db.CountRecords("customers_shadow", "cboid='W1'"));
				Assert.Equal("Webklant", shop.db.GetValueString("customers", "ccompname", "cboid='W1'"));
				Assert.Equal(30.50m, shop.db.GetRecordFVC("orders", "nsubtotal", "iid=5001")["nsubtotal"]);
				Assert.Equal(1, shop.db.CountRecords("orderlines", "iorderid=5001"));
				Assert.Equal(1, shop.db.CountRecords("customers_shadow", "cboid='C9' AND EMPTY(cstatus)"));
				shop.db.CloseConnection();
				// the approved order was answered with a del row
				Assert.Null(web.Received("orders").SelectSingleNode("orders/row"));
				Assert.NotEqual("1980-01-01T00:00:00", shop.syncsettings.LastSyncDate);
			}
		}
	}
}
