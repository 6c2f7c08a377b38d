/*
 * Holds synchronisation state: two timestamps, a batch size, optional auto-approve payment rules,
 * and the BO and WS flag sets. Serialize and Deserialize move the timestamps, batch size and
 * auto-approve rules to and from a syncsettings XML element. The flags travel separately as
 * comma-separated text: FlagsToString produces it and StringToFlags reads it back. Deserialize
 * fills in defaults for an empty customer-download date and a zero batch size, so a partly filled
 * element still gives usable values.
 */
using System;
using NorteTo.Helpers;
using MelriNor.Xml;

namespace NorteTo.Objects
{
    public class SyncSettings
    {
        public string LastSyncDate = "1980-01-01T00:00:00";
        /// <summary>
        /// Timestamp kept apart from LastSyncDate for customer downloads; Deserialize copies
        /// LastSyncDate into it when the stored value is empty.
        /// </summary>
        public string LSD_CustomerDownload = "1980-01-01T00:00:00";
        /// <summary>
        /// Rows per batch. Files.SendFileData divides a BatchSize read from shop.syncsettings by
        /// 1.25 to size file parts. Deserialize restores 1024 when the stored value gives 0.
        /// </summary>
        public int BatchSize = 1024;
        /// <summary>
        /// The raw autoapprove node taken by Deserialize; when it is null, Serialize writes no
        /// autoapprove element.
        /// </summary>
        public MelriNor.Xml.Node AutoApprove;
        /// <summary>
        /// All flags start true and are changed here only by StringToFlags; Serialize writes none
        /// of them, so they must be stored through FlagsToString.
        /// </summary>
        public bool BOSync = true;
        public bool BOSyncOrdersEx = true;
        public bool BOSyncCustomersEx = true;
        public bool BOSyncCustomersIm = true;
        public bool BOSyncArticlesIm = true;
        public bool BOSyncArticlesEx = true;
        public bool WSSync = true;
        public bool WSSyncArticlesUp = true;
        public bool WSSyncCustomersUp = true;
        public bool WSSyncCustomersDn = true;
        public bool WSSyncDiscountsUp = true;
        public bool WSSyncOrdersDn = true;
        public bool WSSyncOrdersAutoApprove = true;
        public bool WSSyncWebgroupsUp = true;
        public bool WSSyncFilesUp = true;
        public SyncSettings()
        {
        }

        public Node Serialize()
        {
            // Builds the element in a fresh Document, for callers that have no document of their
            // own.
            return (Serialize(new Document()));
        }

        public Node Serialize(Document doc)
        {
            var syncsettings = doc.CreateElement("syncsettings");
            syncsettings.AppendChild(doc.CreateElement("batchsize", BatchSize.ToString()));
            syncsettings.AppendChild(doc.CreateElement("lastsyncdate", LastSyncDate));
            syncsettings.AppendChild(doc.CreateElement("lsd_customerdownload", LSD_CustomerDownload));
            if (AutoApprove != null)
            {
                var approvenode = syncsettings.AppendChild("autoapprove");
                // Only payment children are copied, and of each only the method, submethod and
                // status attributes, so any other content of the stored node is dropped on output.
                var payments = AutoApprove.SelectNodes("payment");
                foreach (Node payment in payments)
                {
                    var provider = approvenode.AppendChild("payment");
                    provider.SetAttribute("method", payment.GetAttribute("method"));
                    provider.SetAttribute("submethod", payment.GetAttribute("submethod"));
                    provider.SetAttribute("status", payment.GetAttribute("status"));
                }
            }
            return (syncsettings);
        }

        public void Deserialize(Node data)
        {
            // syncsettings is looked up as a child of data, so the caller passes its parent. When
            // it is absent, every field keeps its current value.
            var settings = data.SelectSingleNode("syncsettings");
            if (settings == null)
            {
                return;
            }
            LastSyncDate = settings.GetText("lastsyncdate");
            LSD_CustomerDownload = settings.GetText("lsd_customerdownload");
            // An empty customer-download date takes LastSyncDate, so an element written with only
            // the general date still sets both.
            if (LSD_CustomerDownload.Length == 0)
            {
                LSD_CustomerDownload = LastSyncDate;
            }
            BatchSize = Misc.StringToInt(settings.GetText("batchsize"));
            // A parsed value of 0 falls back to the default of 1024.
            if (BatchSize == 0)
            {
                BatchSize = 1024;
            }
            // Assigned even when the element is absent, so reloading without autoapprove clears
            // any rules loaded earlier.
            AutoApprove = settings.SelectSingleNode("autoapprove");
        }

        /// <summary>
        /// Lists every flag in a fixed order, separated by comma and space, and prefixes a name
        /// with ~ when its flag is false. For example, with only WSSyncFilesUp false the text ends
        /// in ", ~WW-ExportFiles".
        /// </summary>
        public string FlagsToString()
        {
            string s = "";
            s += (BOSync ? "" : "~") + "BO" + ", ";
            s += (BOSyncOrdersEx ? "" : "~") + "BO-ExportOrders" + ", ";
            s += (BOSyncCustomersEx ? "" : "~") + "BO-ExportCustomers" + ", ";
            s += (BOSyncCustomersIm ? "" : "~") + "BO-ImportCustomers" + ", ";
            s += (BOSyncArticlesIm ? "" : "~") + "BO-ImportArticles" + ", ";
            s += (BOSyncArticlesEx ? "" : "~") + "BO-ExportArticles" + ", ";
            s += (WSSync ? "" : "~") + "WW" + ", ";
            s += (WSSyncArticlesUp ? "" : "~") + "WW-ExportArticles" + ", ";
            s += (WSSyncCustomersUp ? "" : "~") + "WW-ExportCustomers" + ", ";
            s += (WSSyncCustomersDn ? "" : "~") + "WW-ImportCustomers" + ", ";
            s += (WSSyncDiscountsUp ? "" : "~") + "WW-ExportDiscounts" + ", ";
            s += (WSSyncOrdersDn ? "" : "~") + "WW-ImportOrders" + ", ";
            s += (WSSyncOrdersAutoApprove ? "" : "~") + "WW-AutoApproveOrders" + ", ";
            s += (WSSyncWebgroupsUp ? "" : "~") + "WW-ExportWebgroups" + ", ";
            s += (WSSyncFilesUp ? "" : "~") + "WW-ExportFiles";
            return (s);
        }

        /// <summary>
        /// Reads the FlagsToString format. Each comma-separated token is trimmed and upper-cased; a
        /// leading ~ sets the named flag false, otherwise true. Unknown tokens and flags not named
        /// keep their values, and a repeated name takes its last value. An empty string changes
        /// nothing.
        /// </summary>
        public void StringToFlags(string s)
        {
            var v = s.Split(",".ToCharArray());
            foreach (var sv in v)
            {
                bool flag = true;
                // Matching ignores case. For example, " ~ww-importorders" becomes
                // "~WW-IMPORTORDERS", then "WW-IMPORTORDERS", which sets WSSyncOrdersDn to false.
                string sx = sv.Trim().ToUpper();
                if (sx.StartsWith("~"))
                {
                    flag = false;
                    // Only the ~ itself is removed and the rest is not trimmed again, so "~ BO"
                    // leaves " BO", matches no case and is ignored.
                    sx = sx.Substring(1);
                }
                switch (sx)
                {
                    case "BO":
                        BOSync = flag;
                        break;
                    case "BO-EXPORTORDERS":
                        BOSyncOrdersEx = flag;
                        break;
                    case "BO-EXPORTCUSTOMERS":
                        BOSyncCustomersEx = flag;
                        break;
                    case "BO-IMPORTCUSTOMERS":
                        BOSyncCustomersIm = flag;
                        break;
                    case "BO-IMPORTARTICLES":
                        BOSyncArticlesIm = flag;
                        break;
                    case "BO-EXPORTARTICLES":
                        BOSyncArticlesEx = flag;
                        break;
                    case "WW":
                        WSSync = flag;
                        break;
                    case "WW-EXPORTARTICLES":
                        WSSyncArticlesUp = flag;
                        break;
                    case "WW-EXPORTCUSTOMERS":
                        WSSyncCustomersUp = flag;
                        break;
                    case "WW-IMPORTCUSTOMERS":
                        WSSyncCustomersDn = flag;
                        break;
                    case "WW-EXPORTDISCOUNTS":
                        WSSyncDiscountsUp = flag;
                        break;
                    case "WW-IMPORTORDERS":
                        WSSyncOrdersDn = flag;
                        break;
                    case "WW-AUTOAPPROVEORDERS":
                        WSSyncOrdersAutoApprove = flag;
                        break;
                    case "WW-EXPORTWEBGROUPS":
                        WSSyncWebgroupsUp = flag;
                        break;
                    case "WW-EXPORTFILES":
                        WSSyncFilesUp = flag;
                        break;
                }
            }
        }
    }
}
