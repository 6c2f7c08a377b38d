/*
 * Reviews shadow copies of customers and orders in customers_shadow and orders_shadow by writing a
 * status and optional data onto the selected rows. Every action writes through the shop's database
 * and then refills both lists, so the screen always shows the tables. Verwerken calls the shop's
 * four Process methods, reads the statistics again, notifies Processed listeners and reports the
 * counts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NorteTo.Objects;

namespace NorteTo.UI
{
	/// <summary>
	/// Review of the prospects and orders downloaded from the web shop: each is accepted, rejected
	/// or linked to an existing back-office customer number, then processed, customers first. The
	/// window is modeless, so it opens and closes the shop's database itself.
	/// </summary>
	public class BeoordelenProspects : Form
	{
		/// <summary>
		/// Stays false when the constructor returns early, in which case no controls were built and
		/// no data was loaded.
		/// </summary>
		public bool Initialized;
		/// <summary>
		/// Raised after Verwerken, when the shop's statistics are read again.
		/// </summary>
		public event EventHandler Processed;
		private NorteTo.Objects.Shop shop;
		private ListView lvProspects;
		private ListView lvOrders;
		private TextBox txtCustomer;
		private Button btnAccept;
		private Button btnReject;
		private Button btnLink;
		private Button btnProcess;
		private Button btnClose;

		public BeoordelenProspects(NorteTo.Objects.Shop shop)
		{
			// Without customers in the table definitions there is nothing to review.
			if (shop.TableDefs.SelectSingleNode("tables/table[@name='customers']") == null)
			{
				return;
			}
			InitializeComponent();
			this.shop = shop;
			FillLists();
			Initialized = true;
		}

		private void FillLists()
		{
			this.shop.db.OpenConnection();
			// Columns 1 and 2 form the status text, and columns 3 onward become sub-items under
			// the headers NewList adds. For orders, iid is selected twice: column 0 feeds the Tag
			// and column 3 fills the Order column.
			Fill(this.lvProspects, "SELECT iid, cstatus, cstatusdata, cboid, ccompname, clastname, ccity FROM customers_shadow ORDER BY cboid");
			Fill(this.lvOrders, "SELECT iid, cstatus, cstatusdata, iid, ccustboid, dorder, nsubtotal, cpaymethod FROM orders_shadow ORDER BY iid");
			this.shop.db.CloseConnection();
		}

		private void Fill(ListView list, string sql)
		{
			list.Items.Clear();
			DataReader dr = this.shop.db.Query(sql);
			while (dr.Read())
			{
				// The status and its data share the first column, and Trim drops the space when
				// the data is empty. For example, LINK with D100 shows "LINK D100", while ACCEPT
				// shows "ACCEPT".
				ListViewItem item = list.Items.Add((dr.ValueString[1] + " " + dr.ValueString[2]).Trim());
				for (int i = 3; i < dr.FieldCount; i++)
				{
					item.SubItems.Add(dr.ValueString[i]);
				}
				// The shadow row's iid is kept in Tag as the key for the updates in SetStatus.
				item.Tag = dr.ValueInt[0];
			}
			Database.Close(dr);
		}

		/// <summary>
		/// Gives the selected prospects and orders a status.
		/// </summary>
		private void SetStatus(string status, string data)
		{
			this.shop.db.OpenConnection();
			// Both lists are handled in one pass, so selected rows in either list or in both get
			// the same status and data.
			foreach (ListViewItem item in this.lvProspects.SelectedItems)
			{
				this.shop.db.QueryScalar("UPDATE customers_shadow SET cstatus=?, cstatusdata=? WHERE iid=?", status, data, (int)item.Tag);
			}
			foreach (ListViewItem item in this.lvOrders.SelectedItems)
			{
				this.shop.db.QueryScalar("UPDATE orders_shadow SET cstatus=?, cstatusdata=? WHERE iid=?", status, data, (int)item.Tag);
			}
			this.shop.db.CloseConnection();
			// Refilling recreates the items, so the selection is cleared after every status
			// change.
			FillLists();
		}

		private void btnAccept_Click(object sender, EventArgs e)
		{
			SetStatus("ACCEPT", "");
		}

		private void btnReject_Click(object sender, EventArgs e)
		{
			SetStatus("REJECT", "");
		}

		private void btnLink_Click(object sender, EventArgs e)
		{
			string customer = this.txtCustomer.Text.Trim();
			this.shop.db.OpenConnection();
			// The connection is closed again before SetStatus, which opens its own.
			bool known = this.shop.db.CountRecords("customers", "cboid=? AND !ldeleted", customer) > 0;
			this.shop.db.CloseConnection();
			if (!known)
			{
				MessageBox.Show("Debiteurnummer \"" + customer + "\" is onbekend.");
				return;
			}
			// LINK stores the customer number as the status data, and FillLists then shows it next
			// to the status.
			SetStatus("LINK", customer);
		}

		private void btnProcess_Click(object sender, EventArgs e)
		{
			// The four calls run in this order, and each return value is reported as a count in
			// the closing message.
			int customersAccepted = this.shop.ProcessAcceptedCustomers();
			int customersRejected = this.shop.ProcessRejectedCustomers();
			int ordersAccepted = this.shop.ProcessAcceptedOrders();
			int ordersRejected = this.shop.ProcessRejectedOrders();
			// Statistics are read again before Processed fires, so listeners see the new figures.
			this.shop.GetSyncStatistics();
			if (Processed != null) Processed(this, EventArgs.Empty);
			FillLists();
			MessageBox.Show("Debiteuren: " + customersAccepted + " geaccepteerd, " + customersRejected + " afgewezen\n" +
			                "Orders: " + ordersAccepted + " geaccepteerd, " + ordersRejected + " afgewezen", "Beoordelen");
		}

		private ListView NewList(string name, int top, params string[] columns)
		{
			ListView list = new ListView();
			list.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			list.Columns.Add("Status", 90);
			foreach (string column in columns)
			{
				list.Columns.Add(column, 100);
			}
			list.FullRowSelect = true;
			// Keeps the selection visible while focus is in the other list or the customer box,
			// because the buttons act on the selections of both lists.
			list.HideSelection = false;
			list.Location = new Point(12, top);
			list.Name = name;
			list.Size = new Size(656, 150);
			list.View = View.Details;
			return list;
		}

		private Button NewButton(string name, string text, int left, EventHandler click)
		{
			Button button = new Button();
			button.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			button.Location = new Point(left, 390);
			button.Name = name;
			button.Size = new Size(80, 23);
			button.Text = text;
			button.UseVisualStyleBackColor = true;
			// A null handler leaves the button unwired; btnClose gets its handler afterwards.
			if (click != null) button.Click += click;
			return button;
		}

		private Label NewLabel(string text, int left, int top, AnchorStyles anchor)
		{
			Label label = new Label();
			label.Anchor = anchor;
			label.AutoSize = true;
			label.Location = new Point(left, top);
			label.Text = text;
			return label;
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.lvProspects = NewList("lvProspects", 30, "Debiteur", "Bedrijf", "Naam", "Plaats");
			this.lvOrders = NewList("lvOrders", 208, "Order", "Debiteur", "Datum", "Bedrag", "Betaling");
			this.btnAccept = NewButton("btnAccept", "Accepteren", 12, new EventHandler(this.btnAccept_Click));
			this.btnReject = NewButton("btnReject", "Afwijzen", 98, new EventHandler(this.btnReject_Click));
			this.txtCustomer = new TextBox();
			this.txtCustomer.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.txtCustomer.Location = new Point(190, 392);
			this.txtCustomer.Name = "txtCustomer";
			this.txtCustomer.Size = new Size(90, 20);
			this.btnLink = NewButton("btnLink", "Koppelen", 286, new EventHandler(this.btnLink_Click));
			this.btnProcess = NewButton("btnProcess", "Verwerken", 406, new EventHandler(this.btnProcess_Click));
			this.btnClose = NewButton("btnClose", "Sluiten", 492, null);
			this.btnClose.Click += delegate { this.Close(); };
			// 
			// BeoordelenProspects
			// 
			this.CancelButton = this.btnClose;
			this.ClientSize = new Size(680, 425);
			this.Controls.AddRange(new Control[] { this.lvProspects, this.lvOrders, this.btnAccept, this.btnReject, this.txtCustomer, this.btnLink, this.btnProcess, this.btnClose });
			this.Controls.Add(NewLabel("Prospects", 12, 12, AnchorStyles.Top | AnchorStyles.Left));
			this.Controls.Add(NewLabel("Orders", 12, 190, AnchorStyles.Top | AnchorStyles.Left));
			this.Controls.Add(NewLabel("Debiteurnummer", 187, 372, AnchorStyles.Bottom | AnchorStyles.Left));
			this.Name = "BeoordelenProspects";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Beoordelen orders/prospects";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
