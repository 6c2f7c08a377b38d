/*
 * Synchronises shop orders with a web service and exports them to a back office. Dirty orders are
 * sent upstream as delete rows in one batch. Downloaded orders are staged with their lines in
 * orders_shadow and orderlines_shadow when they are new or changed. ExportToBackOffice walks the
 * export definitions in BOFilters: return orders and other orders are written as XML files built
 * by OrderToXML, or as field-mapped records through the bo exporter, and the ldirtybo flags are
 * cleared afterwards. OrderToXML can also be called on its own to build one order, with its
 * customer and lines, into a new or given document.
 */
using System;
using System.Collections.Generic;
using NorteTo.Interfaces;
using MelriNor.Xml;
using NorteTo.Helpers;

namespace NorteTo.Objects.Tables
{
    public class Orders : Table
    {
        public Orders(Shop shop, IFeedbackHandler FeedbackHandler)
            : base(shop, "orders", FeedbackHandler)
        {
        } 
        
        /// <summary>
        /// Adds one row per dirty order to a batch and sends it. Returns false if a send failed;
        /// lDirty is then cleared for none of them.
        /// </summary>
        public override bool UploadModified(WSDL wsdl)
        {
            // The WSDL object is kept in the shared field before any batch is built.
            this.wsdl = wsdl;


            // b starts true and turns false when adding to the batch or the final send fails; with
            // no dirty orders the method returns true without sending anything.
            bool b = true;

            ProcessedIDs = new List<int>();
            // Only orders with lDirty set are read, and only their iid is needed to build the
            // rows.
            DataReader drOrders = shop.db.Query("SELECT iid FROM orders WHERE lDirty=.T.");
            if (Database.HasResults(drOrders))
            {
                while (drOrders.Read())
                {
                    // Each iid is recorded as it is batched, so only orders actually added get
                    // lDirty cleared after a successful send.
                    ProcessedIDs.Add(drOrders.ValueInt["iid"]);

                    // Each order becomes a del row holding only its iid: for iid 42 the row
                    // contains just an iid element with 42.
                    string cXML = "<row action=\"del\">";
                    cXML += "<iid>" + MelriNor.Xml.Utils.EncodeValue(drOrders.ValueString["iid"]) + "</iid>";
                    cXML += "</row>";

                    // A failed send discards its batch: all orders keep lDirty set and are retried
                    // on the next run.
                    if (AddToBatch(cXML) < 0)
                    {
                        ProcessedIDs.Clear();
                        b = false;
                        break;
                    }
                }
                // SendBatch sends whatever remains in the batch after the loop; lDirty is then
                // cleared with one update per collected iid.
                if (SendBatch())
                {
                    foreach (int id in ProcessedIDs)
                    {
                        shop.db.QueryScalar("UPDATE orders SET lDirty=.F. WHERE iid=?", id);
                    }

                    // Clearing the list after use keeps the ProcessedIDs field from carrying ids
                    // into a later upload.
                    ProcessedIDs.Clear();
                }
                else
                {
                    b = false;
                }
            }
            Database.Close(drOrders);
            return b;
        }

        public override bool DownloadModified(WSDL wsdl)
        {
            this.wsdl = wsdl;

            // An empty orders element is sent as the request, with no filter, unlike the customer
            // download, which filters on dmodified.
            string cData = "<" + this.Name + "></" + this.Name + ">";
            string cXMLResponse = RetrieveData(cData);
            return WriteLocalDataset(cXMLResponse);
        }

        protected override void WriteLocalRecord(Node record)
        {
            // Only these columns decide whether a downloaded order differs from the local row with
            // the same iid.
            string CompareFields = ",iid,dorder,ccustboid,cdeladdres,cdeladdr2,cdelcity,cdelstate,cdelcountr,cdelzipcod,nsubtotal,nvattax,ndiscount,ipayordid,crefnr,cremarks,cpaymethod,cpaystatus,ccntrycode,ctdpayid,ctdpaykey,cpaysubmet,mpaystatus,cpayordid,cdelname,ddelivery,nordiscprc,";
            bool bUpdate = true;

            // A new iid is always staged; a known one is staged only when a compared column
            // differs.
            if (shop.db.CountRecords("orders", "iid=?", record.GetInt("iid")) > 0)
            {
                bUpdate = false;
                Database.FieldValueCollection fvcSrc = shop.db.GetRecordFVC("orders", "*", "iid=?", record.GetInt("iid"));
                Database.FieldValueCollection fvcDest = shop.db.XmlNodeToFVC("orders", record);

                if (!shop.db.CompareFVC(fvcSrc, fvcDest, CompareFields))
                {
                    bUpdate = true;
                }
            }

            if (bUpdate)
            {
                // The order's shadow row and all shadow lines with that iorderid are removed
                // first, so the staged lines come only from this download.
                shop.db.QueryScalar("DELETE FROM orders_shadow WHERE iid=?", record.GetInt("iid"));
                shop.db.QueryScalar("DELETE FROM orderlines_shadow WHERE iorderid=?", record.GetInt("iid"));

                shop.db.Insert("orders_shadow", record);

                // Each orderlines/orderline child of the downloaded order is written to
                // orderlines_shadow as its own row.
                foreach (Node node in record.SelectNodes("orderlines/orderline"))
                {
                    shop.db.Update("orderlines_shadow", 0, node);
                }
            }
        }


        #region ExportToBackOffice
        public override void ExportToBackOffice()
        {
            // Nothing is exported when no back-office exporter is set or InitExport rejects the
            // BOFilters definition.
            if (bo != null &&bo.InitExport(BOFilters))
            {
                // One connection is held open for the whole export and closed at the end of this
                // block.
                this.shop.db.OpenConnection();

                // bExports and bRetourExports record whether any order of each kind was found;
                // bFailed records that a non-XML export could not be started.
                bool bExports = false;
                bool bRetourExports = false;
                bool bFailed = false;

                // Each export element is handled on its own, so a definition with several export
                // elements reads the same dirty orders more than once.
                foreach (Node nExp in BOFilters.SelectNodes("export"))
                {
                    string subtype = nExp.GetAttribute("subtype");

                    if (subtype == "retour")
                    {
                        // Only back-office-dirty return orders are selected, by comparing
                        // cpaymethod with the return-order literal.
                        DataReader drRetour = shop.db.Query("SELECT * FROM orders WHERE ldirtybo=.T. AND cpaymethod = [return-order]");
                        if (Database.HasResults(drRetour))
                        {
                            bRetourExports = true;
                    
                            if (nExp.GetAttribute("type") == "xml")
                            {
                                while (drRetour.Read())
                                {
                                    // A return order gets its own document and file, unlike the
                                    // other orders, which share one file per export.
                                    Document doc = new Document("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<orders/>");
                                    this.OrderToXML(doc, drRetour.ValueInt["iid"]);


                                    // The file name comes from the file element of type C unless a
                                    // reasoncode in the built order starts with K_, which switches
                                    // to the file of type K; for example, reason code K_12 selects
                                    // K.
                                    string exportfile = nExp.GetText("file[@type='C']");

                                    // The scan stops at the first matching code; codes of any
                                    // other form keep the type C file.
                                    foreach ( object node in doc.SelectNodes(".//reasoncode") ) {
                                        if ( ((Node) node).InnerText.StartsWith("K_") ) {
                                            exportfile = nExp.GetText("file[@type='K']");
                                            break;
                                        }
                                    }

                                    // Placeholders are filled in: [id] becomes the order iid and
                                    // [timestamp] the current local time as yyyyMMdd-HHmmss, so
                                    // the name carries both the order and the moment of export.
                                    exportfile = exportfile.Replace("[id]", drRetour.ValueString["iid"]);
                                    exportfile = exportfile.Replace("[timestamp]", DateTime.Now.ToString("yyyyMMdd-HHmmss")); 

                                    // A relative name is placed under the shop's local DataPath; a
                                    // rooted path is used as it stands.
                                    if (!System.IO.Path.IsPathRooted(exportfile)) exportfile = Utils.AddBS(shop.localsettings.DataPath) + exportfile;

                                    Application.Instance.Log.Write("Exporting order (retour) " + drRetour.ValueString["iid"] + " to " + exportfile);
                            
                                    doc.Save(exportfile);
                                }
                            }
                        }
                        Database.Close(drRetour);
                    } 
                    else 
                    {
                        // Every other back-office-dirty order, that is each one whose cpaymethod
                        // is not the return-order literal, goes to this branch.
                        DataReader drOrders = shop.db.Query("SELECT * FROM orders WHERE ldirtybo=.T. AND cpaymethod != [return-order]");
                        if (Database.HasResults(drOrders))
                        {
                            bExports = true;
                    
                            if (nExp.GetAttribute("type") == "xml")
                            {
                                // The name is computed once, so all orders of this export land in
                                // one file; [timestamp] is the only placeholder replaced here.
                                string exportfile = nExp.GetText("file");
                                exportfile = exportfile.Replace("[timestamp]", DateTime.Now.ToString("yyyyMMdd-HHmmss")); 


                                if (!System.IO.Path.IsPathRooted(exportfile)) exportfile = Utils.AddBS(shop.localsettings.DataPath) + exportfile;

                                Document doc = new Document("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<orders/>");

                                while (drOrders.Read())
                                {
                                    Application.Instance.Log.Write("Exporting order " + drOrders.ValueString["iid"] + " to " + exportfile);
                        
                                    // OrderToXML appends one order element per call to the shared
                                    // document, which is saved after the last order.
                                    this.OrderToXML(doc, drOrders.ValueInt["iid"]);
                                }


                                doc.Save(exportfile);
                            }
                            else if (bo.StartExport(nExp))
                            {
                                // orderline counts written records across all orders of this
                                // export and is never reset: for an order with 2 lines followed by
                                // one with 3, it runs from 1 to 5.
                                int orderline = 0;
                                while (drOrders.Read())
                                {
                                    // The customer record is loaded by the first filter that needs
                                    // it and reused for the rest of this order's lines and
                                    // filters.
                                    Database.FieldValueCollection fvcCustomers = null;
                                    // orderorderline restarts at 0 for each order, so in the
                                    // example above it runs 1, 2 and then 1, 2, 3.
                                    int orderorderline = 0;

                                    // An order without lines writes no record at all, even in a
                                    // header export.
                                    DataReader drLines = shop.db.Query("SELECT * FROM orderlines WHERE iorderid=?", drOrders.ValueInt["iid"]);
                                    if (Database.HasResults(drLines))
                                    {
                                        while (drLines.Read())
                                        {
                                            orderline++;
                                            orderorderline++;

                                            // One output record is built per order line, keyed by
                                            // each filter's shopfield text, and passed to the
                                            // exporter.
                                            Database.FieldValueCollection fvcOutput = new Database.FieldValueCollection();

                                            // iedere filterkolom langslopen
                                            foreach (Node nFil in nExp.SelectNodes("filters/filter"))
                                            {
                                                string v = "";

                                                string s = nFil.GetText("shopfield");

                                                // A shopfield of type literal is written as its text
                                                // stands.
                                                if (nFil.GetText("shopfield/@type") == "literal")
                                                {
                                                    v = s;
                                                }
                                                else if (s == "orderlines.discountprice")
                                                {
                                                    // discountprice is the line total divided by the
                                                    // quantity, with four decimals and a dot: nprice
                                                    // 12.50 and nquantity 4 give 3.1250. A zero quantity
                                                    // leaves the total unchanged.
                                                    decimal price = drLines.ValueDecimal["nprice"];
                                                    decimal qty = drLines.ValueDecimal["nquantity"];
                                                    if (qty != 0)
                                                        price = price / qty;

                                                    v = price.ToString("#0.0000", System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                else if (s.StartsWith("orderlines."))
                                                {
                                                    // The prefix orderlines. is 11 characters long, so
                                                    // orderlines.cdescshort reads the line column
                                                    // cdescshort.
                                                    v = drLines.ValueString[s.Substring(11)];
                                                }
                                                else if (s.StartsWith("customers."))
                                                {
                                                    if (fvcCustomers == null)
                                                    {
                                                        fvcCustomers = shop.db.GetRecordFVC("customers", "*", "cboid=?", drOrders.ValueString["ccustboid"]);
                                                    }

                                                    if (fvcCustomers != null)
                                                    {
                                                        // The prefix customers. is 10 characters long, so
                                                        // customers.ccity reads ccity of the order's
                                                        // customer; when no customer record is found, v
                                                        // stays empty.
                                                        v = fvcCustomers[s.Substring(10)].ToString();
                                                    }
                                                }
                                                else if (s == "deliveryaddress")
                                                {
                                                    // Each delivery field prefers the order's own
                                                    // trimmed value and, when that is empty, falls back
                                                    // to the customer's main address, zip code, city or
                                                    // country; deliveryname falls back to clastname.
                                                    v = drOrders.ValueString["cdeladdres"].Trim();
                                                    if (v.Length == 0)
                                                    {
                                                        if (fvcCustomers == null)
                                                        {
                                                            fvcCustomers = shop.db.GetRecordFVC("customers", "*", "cboid=?", drOrders.ValueString["ccustboid"]);
                                                        }

                                                        if (fvcCustomers != null)
                                                        {
                                                            v = fvcCustomers["caddress1"].ToString();
                                                        }
                                                    }
                                                }
                                                else if (s == "deliveryname")
                                                {
                                                    v = drOrders.ValueString["cdelname"].Trim();
                                                    if (v.Length == 0)
                                                    {
                                                        if (fvcCustomers == null)
                                                        {
                                                            fvcCustomers = shop.db.GetRecordFVC("customers", "*", "cboid=?", drOrders.ValueString["ccustboid"]);
                                                        }

                                                        if (fvcCustomers != null)
                                                        {
                                                            v = fvcCustomers["clastname"].ToString();
                                                        }
                                                    }
                                                }
                                                else if (s == "deliveryzipcode")
                                                {
                                                    v = drOrders.ValueString["cdelzipcod"].Trim();
                                                    if (v.Length == 0)
                                                    {
                                                        if (fvcCustomers == null)
                                                        {
                                                            fvcCustomers = shop.db.GetRecordFVC("customers", "*", "cboid=?", drOrders.ValueString["ccustboid"]);
                                                        }

                                                        if (fvcCustomers != null)
                                                        {
                                                            v = fvcCustomers["czipcode"].ToString();
                                                        }
                                                    }
                                                }
                                                else if (s == "deliverycity")
                                                {
                                                    v = drOrders.ValueString["cdelcity"].Trim();
                                                    if (v.Length == 0)
                                                    {
                                                        if (fvcCustomers == null)
                                                        {
                                                            fvcCustomers = shop.db.GetRecordFVC("customers", "*", "cboid=?", drOrders.ValueString["ccustboid"]);
                                                        }

                                                        if (fvcCustomers != null)
                                                        {
                                                            v = fvcCustomers["ccity"].ToString();
                                                        }
                                                    }
                                                }
                                                else if (s == "deliverycountry")
                                                {
                                                    v = drOrders.ValueString["cdelcountr"].Trim();
                                                    if (v.Length == 0)
                                                    {
                                                        if (fvcCustomers == null)
                                                        {
                                                            fvcCustomers = shop.db.GetRecordFVC("customers", "*", "cboid=?", drOrders.ValueString["ccustboid"]);
                                                        }

                                                        if (fvcCustomers != null)
                                                        {
                                                            v = fvcCustomers["ccountry"].ToString();
                                                        }
                                                    }
                                                }

                                                else if (s == "[rownumber]")
                                                {
                                                    // [rownumber] numbers records across the whole
                                                    // export, and [orderrownumber] numbers them within
                                                    // the current order.
                                                    v = orderline.ToString();
                                                }
                                                else if (s == "[orderrownumber]")
                                                {
                                                    v = orderorderline.ToString();
                                                }
                                                else
                                                {
                                                    // Any other shopfield is read as a column of the
                                                    // current orders row under that exact name.
                                                    v = drOrders.ValueString[s];
                                                }
                                                fvcOutput[s] = v;
                                            }
                                            // In a header export the loop stops after this first
                                            // record, so one record is written per order and
                                            // orderline grows by one per order.
                                            bo.WriteRecord(fvcOutput);

                                            // als het een header-export is, hoeven we maar 1 regel te schrijven.
                                            if (nExp.GetText("@type") == "header") break;
                                        }
                                    }
                                    // The lines reader is closed for every order, whether or not
                                    // it had lines.
                                    Database.Close(drLines);
                                }
                                // The exporter is closed once every order of this export has been
                                // written.
                                bo.CloseExport();
                            }
                            else
                            {
                                // A failed start blocks the lDirtyBo clearing of non-return orders
                                // for this whole run, though the remaining export elements are
                                // still processed.
                                bFailed = true;
                            }
                        }
                        Database.Close(drOrders);
                    }
                }
                // The lDirtyBo flags of return and other orders are each cleared only when an
                // export of their kind found them, and no export failed to start.
                if (bExports && !bFailed)
                {
                    this.shop.db.QueryScalar("UPDATE orders SET lDirtyBo=.F. WHERE cpaymethod != ?", "return-order");
                }
                if (bRetourExports)
                {
                    this.shop.db.QueryScalar("UPDATE orders SET lDirtyBo=.F. WHERE cpaymethod = ?", "return-order");
                }

                this.shop.db.CloseConnection();
            }
        }

        /// <summary>
        /// Appends one order element for each orders row with the given iid to the document's root
        /// and returns that document; a null document is replaced by a new one holding an empty
        /// orders root. The XML exports call it once per order.
        /// </summary>
        public Document OrderToXML(Document Orders, int orderid)
        {
            if (Orders == null)
            {
                Orders = new Document();
                Orders.LoadXml("<orders />");
            }

            Node nRoot = Orders.Root;

            // The method opens and closes its own connection around its queries, also when it is
            // called from inside ExportToBackOffice.
            shop.db.OpenConnection();

            DataReader drOrder = shop.db.Query("SELECT * FROM orders WHERE iid=?", orderid);
            if (Database.HasResults(drOrder))
            {
                while (drOrder.Read())
                {
                    // Declared per order; it is set for each line below and read only within that
                    // iteration.
                    bool bIsContinuation = false;

                    // Haal klantgegevens alvast op
                    Database.FieldValueCollection fvcCustomer = shop.db.GetRecordFVC("customers", "*", "cboid=?", drOrder.ValueString["ccustboid"]);


                    Node nOrder = nRoot.AppendChild("order");
                    nOrder.AppendChild("id", drOrder.ValueString["iid"]);
                    nOrder.AppendChild("date", MelriNor.Xml.Utils.DateTimeToXmlDate(drOrder.ValueDateTime["dorder"]));
                    nOrder.AppendChild("customerid", drOrder.ValueString["ccustboid"]);
                    Node nDeliver = nOrder.AppendChild("delivery");
                    nDeliver.AppendChild("date", MelriNor.Xml.Utils.DateTimeToXmlDate(drOrder.ValueDateTime["ddelivery"]));
                    // The delivery name comes from the order's cdelname, else the customer's
                    // cdelname, else the initials, first, middle and last name joined by spaces;
                    // with no customer record and no order name, no name element is written.
                    if (drOrder.ValueString["cdelname"].Length > 0)
                    {
                        nDeliver.AppendChild("name", drOrder.ValueString["cdelname"]);
                    }
                    else
                        if (fvcCustomer != null)
                        {
                            if (fvcCustomer["cdelname"].ToString().Length > 0)
                            {
                                nDeliver.AppendChild("name", fvcCustomer["cdelname"].ToString());
                            }
                            else
                            {
                                // Runs of whitespace collapse to one space, so empty first and
                                // middle names leave no gaps; the ends are not trimmed, so empty
                                // initials leave one leading space.
                                nDeliver.AppendChild("name",
                                    System.Text.RegularExpressions.Regex.Replace(
                                        fvcCustomer["cinitials"].ToString() + " " +
                                        fvcCustomer["cfirstname"].ToString() + " " +
                                        fvcCustomer["cmiddlenam"].ToString() + " " +
                                        fvcCustomer["clastname"].ToString(),
                                        "\\s+",
                                        " "));
                            }
                        }
                    // The address follows the same order of preference: the order's delivery
                    // address when cdeladdres is set, else the customer's delivery address, else
                    // the customer's main address.
                    if (drOrder.ValueString["cdeladdres"].Length > 0)
                    {
                        nDeliver.AppendChild("address1", drOrder.ValueString["cdeladdres"]);
                        nDeliver.AppendChild("address2", drOrder.ValueString["cdeladdr2"]);
                        nDeliver.AppendChild("city", drOrder.ValueString["cdelcity"]);
                        nDeliver.AppendChild("state", drOrder.ValueString["cdelstate"]);
                        nDeliver.AppendChild("zipcode", drOrder.ValueString["cdelzipcod"]);
                        nDeliver.AppendChild("country", drOrder.ValueString["cdelcountr"]);
                    }
                    else
                        if (fvcCustomer != null)
                        {
                            if (fvcCustomer["cdeladdres"].ToString().Length > 0)
                            {
                                nDeliver.AppendChild("address1", fvcCustomer["cdeladdres"].ToString());
                                nDeliver.AppendChild("address2", fvcCustomer["cdeladdre2"].ToString());
                                nDeliver.AppendChild("city", fvcCustomer["cdelcity"].ToString());
                                nDeliver.AppendChild("state", fvcCustomer["cdelstate"].ToString());
                                nDeliver.AppendChild("zipcode", fvcCustomer["cdelzipcod"].ToString());
                                nDeliver.AppendChild("country", fvcCustomer["cdelcountr"].ToString());
                            }
                            else
                            {
                                // This fallback writes zipcode before city, while the other two
                                // branches write city first.
                                nDeliver.AppendChild("address1", fvcCustomer["caddress1"].ToString());
                                nDeliver.AppendChild("address2", fvcCustomer["caddress2"].ToString());
                                nDeliver.AppendChild("zipcode", fvcCustomer["czipcode"].ToString());
                                nDeliver.AppendChild("city", fvcCustomer["ccity"].ToString());
                                nDeliver.AppendChild("state", fvcCustomer["cstate"].ToString());
                                nDeliver.AppendChild("country", fvcCustomer["ccountry"].ToString());
                            }
                        }

                    // Currency and totals come straight from the orders row, in the reader's
                    // string form, never from the customer.
                    nOrder.AppendChild("currency", drOrder.ValueString["ccurcode"]);
                    nOrder.AppendChild("totalamount", drOrder.ValueString["nsubtotal"]);
                    nOrder.AppendChild("totalvat", drOrder.ValueString["nvattax"]);
                    nOrder.AppendChild("totaldiscount", drOrder.ValueString["ndiscount"]);
                    nOrder.AppendChild("orderdiscountprc", drOrder.ValueString["nordiscprc"]);
                    Node nPayment = nOrder.AppendChild("payment");
                    nPayment.AppendChild("method", drOrder.ValueString["cpaymethod"]);
                    nPayment.AppendChild("submethod", drOrder.ValueString["cpaysubmet"]);
                    nOrder.AppendChild("refno", drOrder.ValueString["crefnr"]);
                    nOrder.AppendChild("remarks", drOrder.ValueString["cremarks"]);

                    nOrder.AppendChild("created", MelriNor.Xml.Utils.DateTimeToXmlDate(drOrder.ValueDateTime["dcreated"]));
                    nOrder.AppendChild("modified", MelriNor.Xml.Utils.DateTimeToXmlDate(drOrder.ValueDateTime["dmodified"]));

                    // The customer block always carries the id from the order; the other fields
                    // appear only when the customer record was found.
                    Node nCustomer = nOrder.AppendChild("customer");
                    nCustomer.AppendChild("id", drOrder.ValueString["ccustboid"]);
                    if (fvcCustomer != null)
                    {
                        nCustomer.AppendChild("email", fvcCustomer["cemailaddr"].ToString());
                        nCustomer.AppendChild("companyname", fvcCustomer["ccompname"].ToString());
                        nCustomer.AppendChild("initials", fvcCustomer["cinitials"].ToString());
                        nCustomer.AppendChild("firstname", fvcCustomer["cfirstname"].ToString());
                        nCustomer.AppendChild("middle", fvcCustomer["cmiddlenam"].ToString());
                        nCustomer.AppendChild("lastname", fvcCustomer["clastname"].ToString());
                        nCustomer.AppendChild("gender", fvcCustomer["cgender"].ToString());
                        nCustomer.AppendChild("address1", fvcCustomer["caddress1"].ToString());
                        nCustomer.AppendChild("address2", fvcCustomer["caddress2"].ToString());
                        nCustomer.AppendChild("zipcode", fvcCustomer["czipcode"].ToString());
                        nCustomer.AppendChild("city", fvcCustomer["ccity"].ToString());
                        nCustomer.AppendChild("state", fvcCustomer["cstate"].ToString());
                        nCustomer.AppendChild("country", fvcCustomer["ccountry"].ToString());
                        nCustomer.AppendChild("phone", fvcCustomer["cphonenumb"].ToString());
                        nCustomer.AppendChild("bankaccount", fvcCustomer["cbanknr"].ToString());
                        nCustomer.AppendChild("vatnumber", fvcCustomer["cbtwnr"].ToString());
                        nCustomer.AppendChild("kvknumber", fvcCustomer["ckvknr"].ToString());
                        nCustomer.AppendChild("kvkcity", fvcCustomer["ckvkcity"].ToString());

                        // This block repeats the customer's stored delivery address even when the
                        // delivery element above used the order's own address.
                        Node nDelAdr = nCustomer.AppendChild("deliveryaddress");
                        nDelAdr.AppendChild("name", fvcCustomer["cdelname"].ToString());
                        nDelAdr.AppendChild("address1", fvcCustomer["cdeladdres"].ToString());
                        nDelAdr.AppendChild("address2", fvcCustomer["cdeladdre2"].ToString());
                        nDelAdr.AppendChild("city", fvcCustomer["cdelcity"].ToString());
                        nDelAdr.AppendChild("state", fvcCustomer["cdelstate"].ToString());
                        nDelAdr.AppendChild("zipcode", fvcCustomer["cdelzipcod"].ToString());
                        nDelAdr.AppendChild("country", fvcCustomer["cdelcountr"].ToString());
                    }

                    Node nOrderLines = nOrder.AppendChild("lines");

                    // Lines are read in iid order, so a continuation line directly follows the
                    // line it belongs to.
                    DataReader drLines = shop.db.Query("SELECT * FROM orderlines WHERE iorderid=? ORDER BY iid", orderid);
                    if (Database.HasResults(drLines))
                    {
                        // nLine holds the last ordinary line element created, the one continuation
                        // rows attach to; it stays null until the first ordinary line.
                        Node nLine = null;
                        while (drLines.Read())
                        {

                            // A line without article whose text is a reason code or remarks is the
                            // second part of the line before it. mdesc is preferred when it can be
                            // read, and cdescshort is used otherwise.
                            string part = drLines.ValueString["cdescshort"];
                            try
                            {
                                part = drLines.ValueString["mdesc"];
                            }
                            catch (System.Exception)
                            {
                            }
                            // A row counts as a continuation only when its text has one of the two
                            // prefixes, a line element already exists and its cartboid is empty; a
                            // prefixed row with an article becomes an ordinary line.
                            bIsContinuation = part.StartsWith("reasoncode:") || part.StartsWith("remarks:");

                            /* Als dit het tweede deel van voorgaande regel betreft, haal dan het reason- 
                             * en remarkcode eruit, en plak deze aan de vorige regel */
                            if (bIsContinuation && nLine != null && drLines.ValueString["cartboid"].Length == 0)
                            {
                                if (part.StartsWith("reasoncode:"))
                                {
                                    // reasoncode: is 11 characters and remarks: is 8, so the text
                                    // "reasoncode: K_12 " adds reasoncode K_12 to the previous
                                    // line.
                                    nLine.AppendChild("reasoncode", part.Substring(11).Trim());
                                }
                                else if (part.StartsWith("remarks:"))
                                {
                                    nLine.AppendChild("remarks", part.Substring(8).Trim());
                                }
                            }
                            else /* Nieuwe regel */
                            {
                                Node nItem = nOrderLines.AppendChild("line");
                                nItem.AppendChild("articleid", drLines.ValueString["cartboid"]);
                                nItem.AppendChild("descshort", drLines.ValueString["cdescshort"]); 
                                // When mdesc cannot be read, the desclong element is left out and
                                // the line is still written.
                                try
                                {
                                    nItem.AppendChild("desclong", drLines.ValueString["mdesc"]);

                                }
                                catch (System.Exception)
                                {
                                }
                                nItem.AppendChild("count", drLines.ValueString["nquantity"]);
                                nItem.AppendChild("unitprice", drLines.ValueString["nunitprice"]);
                                nItem.AppendChild("unitvat", drLines.ValueString["nunitvat"]);
                                nItem.AppendChild("discount", drLines.ValueString["ndiscount"]);
                                nItem.AppendChild("amount", drLines.ValueString["nprice"]);
                                nItem.AppendChild("vat", drLines.ValueString["nvat"]);
                                nItem.AppendChild("vatcode", drLines.ValueString["cvatcode"]);
                                nItem.AppendChild("vatprc", drLines.ValueString["nvatrate"]);

                                // Only ordinary lines become the attachment point; continuation
                                // rows never replace it.
                                nLine = nItem;
                            }
                        }
                    }
                    Database.Close(drLines);
                }
            }
            Database.Close(drOrder);

            shop.db.CloseConnection();

            // The returned document is the one passed in, or the new one when null was given.
            return Orders;
        }
        #endregion
    }
}
