/*
 * Tests how Shop moves staged rows from the *_shadow tables into the live customers and orders
 * tables. Each test seeds rows with raw SQL on the shop's own database. It then calls one Process
 * method and checks both the count it returns and the resulting table contents. A shadow row's
 * cstatus decides its fate: ACCEPT, LINK or REJECT. Processed rows must leave the shadow table,
 * while rows with an empty status stay there.
 */
using NorteTo.Objects;
using Xunit;

namespace NorteTo.Tests
{
	public class ShopTests
	{
		/// <summary>
		/// Seeds one shadow customer whose company name is built from its cboid, so a test can
		/// later tell which shadow row landed in customers; for example, cboid P2 gives "Firma P2".
		/// </summary>
		private static void Prospect(Shop shop, int iid, string cboid, string status, string statusdata)
		{
			shop.db.QueryScalar("INSERT INTO customers_shadow (iid, cboid, ccompname, cstatus, cstatusdata) VALUES (?,?,?,?,?)", iid, cboid, "Firma " + cboid, status, statusdata);
		}

		[Fact]
		public void AcceptedAndLinkedProspectsBecomeCustomers()
		{
			Shop shop = TestShop.Create();
			Database db = shop.db;
			db.OpenConnection();
			// C5 already exists here, so accepting shadow C5 must overwrite this row rather than
			// add one. That is why customers ends with 3 rows (C5, P1, C9), not 4.
			db.QueryScalar("INSERT INTO customers (iid, cboid, ccompname) VALUES (1, 'C5', 'Oud')");
			Prospect(shop, 1, "P1", "ACCEPT", "");
			// LINK stores the prospect under the key given in statusdata (C9) and records the P2
			// to C9 key change in boidchange. This is the only boidchange row, because ACCEPT
			// without auto-numbering keeps its key.
			Prospect(shop, 2, "P2", "LINK", "C9");
			Prospect(shop, 3, "C5", "ACCEPT", "");
			// An empty status is neither accepted nor linked, so this is the one row left in
			// customers_shadow.
			Prospect(shop, 4, "P4", "", "");

			Assert.Equal(3, shop.ProcessAcceptedCustomers());
			Assert.Equal(1, db.CountRecords("customers_shadow"));
			Assert.Equal(3, db.CountRecords("customers"));
			Assert.Equal("Firma C5", db.GetValueString("customers", "ccompname", "iid=1"));
			Assert.True(db.GetValueBool("customers", "ldirtybo", "cboid='P1'"));
			Assert.Equal("Firma P2", db.GetValueString("customers", "ccompname", "cboid='C9'"));
			Assert.Equal("C9", db.GetValueString("boidchange", "cnewvalue", "coldvalue='P2'"));
			Assert.Equal(1, db.CountRecords("boidchange"));
			db.CloseConnection();
		}

		[Fact]
		public void AcceptedProspectsAreNumberedWhenAutoNumberingIsOn()
		{
			Shop shop = TestShop.Create();
			// With UseCAN on, an accepted prospect gets a new key from CANFormat and the
			// customerautonum counter. W001 is already taken, so the counter ends at 2 and the key
			// becomes W002.
			shop.localsettings.UseCAN = true;
			shop.localsettings.CANFormat = "W{0:000}";
			Database db = shop.db;
			db.OpenConnection();
			db.QueryScalar("INSERT INTO customers (iid, cboid) VALUES (1, 'W001')");
			Prospect(shop, 1, "P1", "ACCEPT", "");
			// An order still pointing at the prospect's old key P1 must be rewritten to the new
			// key.
			db.QueryScalar("INSERT INTO orders_shadow (iid, ccustboid) VALUES (10, 'P1')");

			Assert.Equal(1, shop.ProcessAcceptedCustomers());
			Assert.Equal("Firma P1", db.GetValueString("customers", "ccompname", "cboid='W002'"));
			Assert.Equal("W002", db.GetValueString("boidchange", "cnewvalue", "coldvalue='P1'"));
			Assert.Equal("W002", db.GetValueString("orders_shadow", "ccustboid", "iid=10"));
			Assert.Equal(2, db.GetValueInt("keys", "key", "table='customerautonum'"));
			db.CloseConnection();
		}

		[Fact]
		public void RejectedProspectsEndAsDeletedCustomers()
		{
			Shop shop = TestShop.Create();
			Database db = shop.db;
			db.OpenConnection();
			// R1 already exists with ldirtybo set. The rejection must mark it deleted and dirty
			// and also clear ldirtybo. R2 has no customers row, yet must end as a deleted row too,
			// so both count.
			db.QueryScalar("INSERT INTO customers (iid, cboid, ldirtybo) VALUES (1, 'R1', .T.)");
			Prospect(shop, 1, "R1", "REJECT", "");
			Prospect(shop, 2, "R2", "REJECT", "");

			Assert.Equal(2, shop.ProcessRejectedCustomers());
			Assert.Equal(0, db.CountRecords("customers_shadow"));
			Assert.Equal(2, db.CountRecords("customers", "ldeleted=.T. AND ldirty=.T. AND ldirtybo=.F."));
			db.CloseConnection();
		}

		[Fact]
		public void AcceptedOrdersMoveWithTheirLinesAndRejectedOnesAreKeptDeleted()
		{
			Shop shop = TestShop.Create();
			Database db = shop.db;
			db.OpenConnection();
			db.QueryScalar("INSERT INTO orders_shadow (iid, ccustboid, nsubtotal, cstatus, cstatusdata) VALUES (100, 'P1', 25.5, 'ACCEPT', '')");
			db.QueryScalar("INSERT INTO orders_shadow (iid, ccustboid, cstatus, cstatusdata) VALUES (101, 'P2', 'LINK', 'C7')");
			db.QueryScalar("INSERT INTO orders_shadow (iid, ccustboid, cstatus) VALUES (102, 'P3', 'REJECT')");
			db.QueryScalar("INSERT INTO orderlines_shadow (iid, iorderid, cartboid, nquantity) VALUES (1, 100, 'A1', 2)");
			db.QueryScalar("INSERT INTO orderlines_shadow (iid, iorderid, cartboid, nquantity) VALUES (2, 100, 'A2', 1)");

			// Only order 100 (ACCEPT) and order 101 (LINK, stored under C7) count here. REJECT row
			// 102 waits for ProcessRejectedOrders, so orders_shadow is empty only after that
			// second call.
			Assert.Equal(2, shop.ProcessAcceptedOrders());
			Assert.Equal(25.5m, db.GetRecordFVC("orders", "nsubtotal", "iid=100")["nsubtotal"]);
			Assert.Equal("C7", db.GetValueString("orders", "ccustboid", "iid=101"));
			Assert.Equal(2, db.CountRecords("orders", "ldirtybo=.T. AND ldirty=.T."));
			// Lines follow their order through iorderid, and both lines of order 100 leave
			// orderlines_shadow.
			Assert.Equal(2, db.CountRecords("orderlines", "iorderid=100"));
			Assert.Equal(0, db.CountRecords("orderlines_shadow"));

			Assert.Equal(1, shop.ProcessRejectedOrders());
			Assert.True(db.GetValueBool("orders", "ldeleted", "iid=102"));
			Assert.False(db.GetValueBool("orders", "ldirtybo", "iid=102"));
			Assert.Equal(0, db.CountRecords("orders_shadow"));
			db.CloseConnection();
		}
	}
}
