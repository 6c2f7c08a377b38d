/*
 * Keeps customer records in step between the local database and a remote web service reached
 * through a WSDL object. Downloaded customers are compared with the local customers table and,
 * when new or changed, staged in customers_shadow with fresh timestamps. An upload runs the base
 * table upload and then resends shadow rows marked REJECT. Customer number changes from the
 * boidchange table go out as one batch of update rows. Each public sync method stores the WSDL
 * object in the shared wsdl field before it builds a request.
 */
using System;
using System.Collections.Generic;
using NorteTo.Interfaces;
using MelriNor.Xml;

namespace NorteTo.Objects.Tables
{
    public class Customers : Table
    {
        public Customers(Shop shop, IFeedbackHandler FeedbackHandler)
            : base(shop, "customers", FeedbackHandler)
        {
            this.IDField = "cboid";
        }

        protected override int UploadRecord(int id)
        {
            return base.UploadRecord(id);
        }

        public bool DownloadModified(WSDL wsdl, string lastsyncdate)
        {
            this.wsdl = wsdl;

            // The filter asks for customers whose dmodified matches the given value followed by an
            // asterisk: for lastsyncdate X, the dmodified element holds X*.
            string cData = "<" + this.Name + "><dmodified>" + lastsyncdate + "*</dmodified></" + this.Name + ">";
            string cXMLResponse = RetrieveData(cData);
            return WriteLocalDataset(cXMLResponse);
        }

        /// <summary>
        /// Writes Local Customer recoord. Checks cboid if it already exists. If so, the records are comared. It writes it to the _shadow-database.
        /// dmodified and dcreated are overwritten.
        /// </summary>
        protected override void WriteLocalRecord(Node record)
        {
            // Only these columns decide whether a downloaded customer differs from the local one;
            // the list starts and ends with a comma around every name.
            string CompareFields = ",cboid,cemailaddr,ccurcode,ccompname,cjobtitle,cinitials,cfirstname,cmiddlenam,clastname,cgender,caddress1,caddress2,ccity,czipcode,cstate,ccountry,cpoboxno,cpoboxcity,cpoboxzipc,cpoboxstat,cpoboxcoun,cphonenumb,cfaxnumber,cmobilepho,cvatcode,cdeladdres,cdeladdre2,cdelcity,cdelzipcod,cdelstate,cdelcountr,lshowvat,cgroup,ckvknr,ckvkcity,cbtwnr,cextra1,cextra2,cextra3,cextra4,cextra5,cextra6,cextra7,cextra8,cextra9,cextra10,ccntrycode,clangcode,cbanknr,cbankname,cdelname,mstatus,cpaycond,";
            bool bUpdate = true;

            // A cboid not yet in customers is always staged; a known one is staged only when a
            // compared column differs.
            if (shop.db.CountRecords("customers", "cboid=?", record.GetText("cboid")) > 0)
            {
                bUpdate = false;
                Database.FieldValueCollection fvcSrc = shop.db.GetRecordFVC("customers", "*", "cboid=?", record.GetText("cboid"));
                Database.FieldValueCollection fvcDest = shop.db.XmlNodeToFVC("customers", record);

                if (!shop.db.CompareFVC(fvcSrc, fvcDest, CompareFields))
                {
                    bUpdate = true;
                }
            }

            if (bUpdate)
            {
                // The previous shadow row for this cboid is removed first, so downloading the same
                // customer again leaves one staged row.
                shop.db.QueryScalar("DELETE FROM customers_shadow WHERE cboid=?", record.GetText("cboid"));

                // Timestamps use the sortable "s" pattern, from year down to seconds, and replace
                // whatever the downloaded record carried.
                record.CreatePath("dcreated", DateTime.Now.ToString("s"));
                record.CreatePath("dmodified", DateTime.Now.ToString("s"));

                shop.db.Update("customers_shadow", 0, record);
            }
        }

        public override bool UploadModified(WSDL wsdl)
        {
            // The && short-circuits: rejected shadow rows are uploaded only after the base upload
            // has succeeded.
            return (base.UploadModified(wsdl) && UploadDataset(shop.db.Query("SELECT iid FROM customers_shadow WHERE cStatus='REJECT'")));
        }

        public void UploadBoidchange(WSDL wsdl)
        {
            this.wsdl = wsdl;

            // ProcessedIDs gathers the iid of each row put in the batch, so lDirty can be cleared
            // for exactly those rows once sending succeeds.
            ProcessedIDs = new List<int>();
            DataReader drChanges = shop.db.Query("SELECT * FROM boidchange WHERE ldirty=.T. AND ldeleted != .T.");
            if (Database.HasResults(drChanges))
            {
                fbh.Update(new NorteTo.Helpers.Feedback(NorteTo.Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "Nummerwijzigingen: batch vullen...", -1, -1));

                while (drChanges.Read())
                {
                    ProcessedIDs.Add(drChanges.ValueInt["iid"]);

                    string cXML = "<row action=\"upd\">";
                    // The old number is the element text and the new one is the newid attribute;
                    // both are XML-encoded, so characters such as < or & cannot break the row.
                    cXML += "<cboid newid=\"" + MelriNor.Xml.Utils.EncodeValue(drChanges.ValueString["cnewvalue"])+"\">" + MelriNor.Xml.Utils.EncodeValue(drChanges.ValueString["coldvalue"]) + "</cboid>";
                    cXML += "</row>";

                    // A negative result means a send failed and its batch was discarded. No row is
                    // cleared then: all stay dirty and are picked up on a later run.
                    if (AddToBatch(cXML) < 0)
                    {
                        ProcessedIDs.Clear();
                        break;
                    }
                }
                // The rows still in the batch are sent only when the feedback handler reports no
                // abort; otherwise every row stays dirty.
                if (fbh == null || !fbh.Abort())
                {
                    fbh.Update(new NorteTo.Helpers.Feedback(NorteTo.Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "Nummerwijzigingen: batch vullen OK", -1, -1));

                    if (SendBatch())
                    {
                        fbh.Update(new NorteTo.Helpers.Feedback(NorteTo.Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "Nummerwijzigingen: lDirty op .F. zetten...", -1, -1));

                        foreach (int id in ProcessedIDs)
                        {
                            shop.db.QueryScalar("UPDATE boidchange SET lDirty=.F. WHERE iid=?", id);
                        }

                        ProcessedIDs.Clear();

                        fbh.Update(new NorteTo.Helpers.Feedback(NorteTo.Helpers.Feedback.Actions.IntermediateUpdate, null, -1, "Nummerwijzigingen: lDirty op .F. zetten: OK", -1, -1));
                    }
                }
            }
            Database.Close(drChanges);
        }
    }
}
