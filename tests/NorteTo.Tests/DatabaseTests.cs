/*
 * Exercises the shop's Database class against a freshly created test shop. It covers connection
 * handling, sync statistics, key generation, typed round-trips of field collections, XML-to-field
 * conversion, escaping, collection comparison and the FoxPro-style SQL the class accepts. Each
 * test builds its own shop with TestShop.Create and brackets its database work between
 * OpenConnection and CloseConnection. The statistics and finalizer tests call shop-level methods
 * with the connection closed. CompareFVC needs no connection at all.
 */
using System;
using NorteTo.Objects;
using Xunit;

namespace NorteTo.Tests
{
	public class DatabaseTests
	{
		[Fact]
		public void NewShopOpensWithItsStatistics()
		{
			// A brand-new shop reports zero articles before any statistics are gathered.
			Shop shop = TestShop.Create();
			Assert.Equal(0, shop.SyncStats.articles_total);
			shop.db.OpenConnection();
			Assert.Equal(17, shop.db.GetValueInt("keys", "key", "table='DBVersion'"));
			shop.db.QueryScalar("INSERT INTO articles (iid, cboid, ldirty) VALUES (?, ?, .T.)", 1, "A1");
			// One prospect is inserted into customers_shadow with ldeleted set, so it counts in
			// prospects_total but not in prospects_active.
			shop.db.QueryScalar("INSERT INTO customers_shadow (iid, cboid, ldeleted) VALUES (?, ?, .T.)", 1, "P1");
			shop.db.CloseConnection();

			// GetSyncStatistics is called after CloseConnection, so it reads the rows inserted
			// above on its own.
			shop.GetSyncStatistics();
			Assert.Equal(1, shop.SyncStats.articles_total);
			Assert.Equal(1, shop.SyncStats.articles_dirty);
			Assert.Equal(1, shop.SyncStats.prospects_total);
			Assert.Equal(0, shop.SyncStats.prospects_active);
		}

		[Fact]
		public void NewIdCountsOnAndRecoversWhenKeysLagBehind()
		{
			Shop shop = TestShop.Create();
			shop.db.OpenConnection();
			// On an empty table newID counts from 1 and then goes on to 2.
			Assert.Equal(1, shop.db.newID("articles"));
			Assert.Equal(2, shop.db.newID("articles"));
			// Rows 3 and 7 are written without newID, so its counter (at 2) now lags the table's
			// highest iid (7). The next id must be 8, not 3, and counting then goes on from there.
			shop.db.QueryScalar("INSERT INTO articles (iid, cboid) VALUES (3, 'A3')");
			shop.db.QueryScalar("INSERT INTO articles (iid, cboid) VALUES (7, 'A7')");
			Assert.Equal(8, shop.db.newID("articles"));
			Assert.Equal(9, shop.db.newID("articles"));
			// newKeyID keeps a separately named counter in the keys table, so it starts at 1
			// regardless of the articles ids.
			Assert.Equal(1, shop.db.newKeyID("keys", "customerautonum"));
			Assert.Equal(2, shop.db.newKeyID("keys", "customerautonum"));
			shop.db.CloseConnection();
		}

		[Fact]
		public void RecordsRoundTripWithTheirTypes()
		{
			Shop shop = TestShop.Create();
			Database db = shop.db;
			db.OpenConnection();
			// Update with iid 0 inserts a new row and writes the new iid back into this same
			// collection, which is where it is read from next.
			var fvc = new Database.FieldValueCollection();
			fvc["ccustboid"] = "C1";
			fvc["nsubtotal"] = 12.50m;
			fvc["dorder"] = new DateTime(2026, 3, 4, 5, 6, 7);
			fvc["ldirtybo"] = true;
			db.Update("orders", 0, fvc);
			int iid = (int)fvc["iid"];

			// The ? placeholder is filled from the trailing argument.
			var read = db.GetRecordFVC("orders", "*", "iid=?", iid);
			Assert.Equal("C1", read["ccustboid"]);
			Assert.Equal(12.50m, (decimal)read["nsubtotal"]);
			Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), (DateTime)read["dorder"]);
			Assert.True((bool)read["ldirtybo"]);
			// Columns left out of the insert come back with their type defaults: false for a
			// logical and an empty string for character.
			Assert.False((bool)read["ldeleted"]);
			Assert.Equal("", read["cremarks"]);

			// A fresh collection makes the second Update touch only cremarks. The ldirtybo flag
			// set on insert therefore still counts below.
			fvc = new Database.FieldValueCollection();
			fvc["cremarks"] = "changed";
			db.Update("orders", iid, fvc);
			Assert.Equal("changed", db.GetValueString("orders", "cremarks", "iid=?", iid));
			Assert.Equal(1, db.CountRecords("orders", "ldirtybo=.T."));
			Assert.Equal(0, db.CountRecords("orders", "ccustboid=?", "C2"));
			// A where clause that matches nothing yields null, not an empty collection.
			Assert.Null(db.GetRecordFVC("orders", "*", "iid=?", iid + 1));
			db.CloseConnection();
		}

		[Fact]
		public void XmlNodesBecomeValuesOfTheColumnTypes()
		{
			Shop shop = TestShop.Create();
			shop.db.OpenConnection();
			var node = new MelriNor.Xml.Document("<row><iid>12</iid><ccustboid>C1</ccustboid><nsubtotal>3.25</nsubtotal><nvattax></nvattax><ldirtybo>true</ldirtybo><ldeleted>True</ldeleted><dorder>2026-01-02T03:04:05</dorder><ddelivery></ddelivery><unknown>x</unknown></row>").SelectSingleNode("row");
			// XmlNodeToFVC converts each child element by the column type of orders: text to int,
			// decimal, bool and DateTime. Empty elements and names that are not columns are left
			// out of the result.
			var fvc = shop.db.XmlNodeToFVC("orders", node);
			shop.db.CloseConnection();

			Assert.Equal(12, fvc["iid"]);
			Assert.Equal("C1", fvc["ccustboid"]);
			Assert.Equal(3.25m, fvc["nsubtotal"]);
			Assert.True((bool)fvc["ldirtybo"]);
			// Only the lowercase text true reads as true; True with a capital gives false.
			Assert.False((bool)fvc["ldeleted"]);
			Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), fvc["dorder"]);
			Assert.False(fvc.ContainsKey("nvattax"));
			Assert.False(fvc.ContainsKey("ddelivery"));
			Assert.False(fvc.ContainsKey("unknown"));
		}

		[Fact]
		public void EscapedTextKeepsItsQuotesAndLineBreaksInAQuotedLiteral()
		{
			Shop shop = TestShop.Create();
			shop.db.OpenConnection();
			// Escape's output is placed between hand-written single quotes. The apostrophe and
			// both kinds of line break must survive that literal and read back unchanged.
			shop.db.QueryScalar("INSERT INTO props (iid,cdesc) VALUES (1,'" + Database.Escape("Rood's\r\nBlauw\nGroen") + "')");
			Assert.Equal("Rood's\r\nBlauw\nGroen", shop.db.GetValueString("props", "cdesc", "iid=1"));
			shop.db.CloseConnection();
		}

		[Fact]
		public void CollectingAShopWithoutSettingsOrADatabaseLeftOpenKeepsTheProgramRunning()
		{
			Shop shop = TestShop.Create();
			// An empty settings element gives the Shop built in Leave no shop settings to read.
			System.IO.File.WriteAllText(shop.path.Replace('\\', '/') + "/settings.xml", "<settings/>");
			// Leave is a separate method so the objects it creates are unreachable by the time
			// GC.Collect runs and their finalizers are queued.
			Leave(shop);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			// reached only when no finalizer threw, which would have ended the test run
			Assert.True(System.IO.File.Exists(shop.path.Replace('\\', '/') + "/settings.xml"));
		}

		/// <summary>
		/// Creates a second Shop and a Database with an open connection on the same shop folder,
		/// and drops both without closing them.
		/// </summary>
		private static void Leave(Shop shop)
		{
			new Shop(shop.Name);
			new Database("provider=vfpoledb.1;data source=" + shop.path + @"\db\Shop.dbc;Exclusive=No;").OpenConnection();
		}

		[Fact]
		public void CompareFvcComparesDecimalsByValueAndStringsTrimmed()
		{
			var db = new Database();
			var a = new Database.FieldValueCollection { { "n", 1.0m }, { "c", "x " } };
			var b = new Database.FieldValueCollection { { "n", 1.00m }, { "c", "x" }, { "extra", 1 } };
			// Comparison follows a's keys. The extra key in b is ignored, 1.0m equals 1.00m by
			// value, and "x " equals "x" after trimming.
			Assert.True(db.CompareFVC(a, b));
			b["n"] = 1.01m;
			Assert.False(db.CompareFVC(a, b));
			// With a field name given, only that field is compared, so the differing n no longer
			// matters.
			Assert.True(db.CompareFVC(a, b, "c"));
			// A key of the first collection that is missing from the second makes them unequal.
			Assert.False(db.CompareFVC(new Database.FieldValueCollection { { "missing", 1 } }, b));
		}

		[Fact]
		public void FoxProSqlRunsThroughTheStandIn()
		{
			Shop shop = TestShop.Create();
			Database db = shop.db;
			db.OpenConnection();
			// Both rows carry iid 0 and the same cartid. Only the second is deleted, so only group
			// 5 survives a filter on not-deleted rows.
			db.QueryScalar("INSERT INTO art_webgrp (iid,cartid,iwebgrp,ldirty,ldeleted) VALUES (?,?,?,.T.,.F.)", 0, "A1", 5);
			db.QueryScalar("INSERT INTO art_webgrp (iid,cartid,iwebgrp,ldirty,ldeleted) VALUES (?,?,?,.T.,.T.)", 0, "A1", 3);
			// ! as NOT, PADR and trailing blanks, ORDER BY before WHERE
			Assert.Equal(5, db.GetValueInt("art_webgrp", "iwebgrp", "cartid=PADR(?,25) AND ! ldeleted", "A1"));
			// Trailing blanks in the parameter do not stop the match with the stored cartid.
			Assert.Equal(5, db.GetValueInt("art_webgrp", "iwebgrp", "cartid=?", "A1   "));
			var dr = db.Query("SELECT DISTINCT cartid, iwebgrp FROM art_webgrp ORDER BY iwebgrp WHERE ! ldeleted");
			Assert.True(dr.Read());
			Assert.Equal(5, dr.ValueInt["iwebgrp"]);
			Assert.False(dr.Read());
			dr.Close();
			// A bare logical column works as a whole condition: both rows are dirty.
			Assert.Equal(2, db.CountRecords("art_webgrp", "ldirty"));
			// Only the deleted row is cleared, so the dirty count drops from 2 to 1.
			db.QueryScalar("UPDATE art_webgrp SET ldirty=.F. WHERE ldeleted=.T.");
			Assert.Equal(1, db.CountRecords("art_webgrp", "ldirty"));

			// UPPER(cboid)=PADR(), EMPTY(), ALLTRIM() and ==, DATETIME()
			db.QueryScalar("INSERT INTO articles (iid,cboid,cparentid,ldirty) VALUES (1,'A1','',.T.)");
			db.QueryScalar("INSERT INTO articles (iid,cboid,cparentid,ldirty) VALUES (2,'a2','A1',.T.)");
			// UPPER makes the stored lowercase a2 match the parameter A2.
			Assert.Equal(2, db.GetValueInt("articles", "iid", "UPPER(cboid)=PADR(?,25)", "A2"));
			Assert.Equal(1, db.CountRecords("articles", "!EMPTY(cParentID) AND !lDeleted"));
			db.QueryScalar("INSERT INTO props (iid,cdesc,ldirty) VALUES (?,?,.T.)", 4, " Kleur ");
			// ALLTRIM removes the blanks around " Kleur " before the exact == comparison with
			// KLEUR.
			Assert.Equal(4, db.GetValueInt("props", "iid", "UPPER(ALLTRIM(cdesc))==?", "KLEUR"));
			// DATETIME() stores the current time, so the read-back value must lie within a minute
			// of now.
			db.QueryScalar("INSERT INTO boidchange (iid, ctable, cfield, coldvalue, cnewvalue, ddate, ldirty, ldeleted)VALUES (?,'customers','cboid',?,?,DATETIME(),.T.,.F.)", 1, "P1", "C1");
			DateTime when = (DateTime)db.GetRecordFVC("boidchange", "*", "iid=?", 1)["ddate"];
			Assert.True(Math.Abs((DateTime.Now - when).TotalMinutes) < 1);

			// [text] as a string, table and desc as names, $ with + joining strings
			db.QueryScalar("INSERT INTO orders (iid,cpaymethod,ldirtybo) VALUES (1,'return-order',.T.)");
			Assert.Equal(1, db.CountRecords("orders", "ldirtybo=.T. AND cpaymethod = [return-order]"));
			// The table name is matched regardless of case, and != works as not-equal.
			Assert.Equal(1, db.GetRecordFVC("Orders", "iid", "cpaymethod != [x]")["iid"]);
			db.QueryScalar("INSERT INTO syncqueue (iid, table, command) VALUES (?, ?, 'clear')", 1, "art_webgrp");
			Assert.Equal(1, db.CountRecords("syncqueue", "table=? AND command='clear'", "art_webgrp"));
			db.QueryScalar("INSERT INTO orderlines (iid,iorderid,cartboid,cdescshort,nquantity) VALUES (1,1,'A1','Stoel',2)");
			// desc is used as a column alias and table as a column name.
			dr = db.Query("SELECT SUM(nquantity) AS qty,cartboid,MAX(cdescshort) as desc FROM orderlines GROUP BY cartboid");
			Assert.True(dr.Read());
			Assert.Equal("Stoel", dr.ValueString["desc"]);
			Assert.Equal(2m, dr.ValueDecimal["qty"]);
			dr.Close();
			dr = db.Query("SELECT iid FROM articles  WHERE ('o'+CHR(39)+'r' $ LOWER(cboid+cparentid)) AND !ldeleted");
			Assert.False(dr.Read());
			dr.Close();
			// The first search finds no row. This one expects only iid 2, the row whose cboid a2
			// is followed by cparentid A1.
			dr = db.Query("SELECT iid FROM articles  WHERE ('2a' $ LOWER(cboid+cparentid)) AND !ldeleted");
			Assert.True(dr.Read());
			Assert.Equal(2, dr.ValueInt[0]);
			dr.Close();
			db.CloseConnection();
		}
	}
}
