/*
 * Runs shop synchronisation without a user interface. It works either directly for a named shop,
 * or from an XML script file in the Scripts folder that picks the shop, the sync parts to enable
 * and the log level. Both paths open the shop's database connection and create a Log folder under
 * the shop's directory. They then pass a FeedbackToLog to Synchronise, serialize the shop and
 * gather sync statistics, and close the connection in a finally block. FeedbackToLog is the
 * IFeedbackHandler both paths use: it writes section texts to a daily log and never asks for an
 * abort.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using NorteTo.Objects;
using NorteTo.Interfaces;
using NorteTo.Helpers;

namespace NorteTo.NonUI
{
	/// <summary>
	/// Summary description for Script.
	/// </summary>
	public class Script
	{
        /// <summary>
		/// Synchronise without user interface
		/// </summary>
		public static void SynchroniseShop(string name)
		{
			// NonUI is set before the connection opens. If OpenConnection returns false, the
			// method returns without creating a directory, logging or syncing.
			Shop shop = new Shop(name);
			shop.NonUI = true;
            if (shop.db.OpenConnection())
            {
                // The Log directory must exist before FeedbackToLog opens its daily log inside it.
                Application.Instance.CreateShopDir(name, "Log");
                try
                {
                    // Uses the default log level 2, which logs NewSection feedback.
                    FeedbackToLog feedback = new FeedbackToLog(Application.Instance.BasePathShops + "\\" + name + "\\Log");
                    // Synchronise, Serialize and GetSyncStatistics run in this order. An exception
                    // from any of them skips the rest and propagates to the caller once the
                    // finally has closed the connection.
                    shop.Synchronise(feedback);
                    shop.Serialize();
                    shop.GetSyncStatistics();
                }
                finally
                {
                    shop.db.CloseConnection();
                }
            }
		}

        /// <summary>
        /// Returns true only when the script names a shop, the connection opens and every step
        /// finishes. Any exception is logged with the script name and gives false; this includes a
        /// missing file, or a missing script element, which leaves xn null so the next call throws.
        /// </summary>
        public static bool RunScript(string name)
        {
            string filename = Application.Instance.BasePath + "\\Scripts\\" + name;
            MelriNor.Xml.Document doc = new MelriNor.Xml.Document();
            try
            {
                doc.Load(filename);
                MelriNor.Xml.Node xn = doc.SelectSingleNode("script");
                // If GetText yields an empty string for shop, nothing runs and the method falls
                // through to return false without a log entry.
                string shopname = xn.GetText("shop");
                if (shopname.Length > 0)
                {
                    Shop shop = new Shop(shopname);
                    shop.NonUI = true;
                    if (shop.db.OpenConnection())
                    {
                        try
                        {
                            // When a syncsettings element is present, every flag is cleared first,
                            // so only the listed tokens end up switched on. Without the element,
                            // the shop's own loaded settings stay as they are.
                            if (xn.SelectSingleNode("syncsettings") != null)
                            {
                                shop.syncsettings.BOSync = false;
                                shop.syncsettings.BOSyncArticlesIm = false;
                                shop.syncsettings.BOSyncArticlesEx = false;
                                shop.syncsettings.BOSyncCustomersEx = false;
                                shop.syncsettings.BOSyncCustomersIm = false;
                                shop.syncsettings.BOSyncOrdersEx = false;
                                shop.syncsettings.WSSync = false;
                                shop.syncsettings.WSSyncArticlesUp = false;
                                shop.syncsettings.WSSyncCustomersDn = false;
                                shop.syncsettings.WSSyncCustomersUp = false;
                                shop.syncsettings.WSSyncDiscountsUp = false;
                                shop.syncsettings.WSSyncFilesUp = false;
                                shop.syncsettings.WSSyncOrdersDn = false;
                                shop.syncsettings.WSSyncOrdersAutoApprove = false;
                                shop.syncsettings.WSSyncWebgroupsUp = false;
                                // Tokens are split on commas, trimmed and lower-cased, and the
                                // switch ignores unknown ones. Example: " BO, ww-ImportOrders,foo"
                                // turns on BOSync and WSSyncOrdersDn only.
                                string[] settings = xn.GetText("syncsettings").Split(",".ToCharArray());
                                foreach (string s in settings)
                                {
                                    switch (s.Trim().ToLower())
                                    {
                                        case "bo":
                                            shop.syncsettings.BOSync = true;
                                            break;
                                        case "bo-importarticles":
                                            shop.syncsettings.BOSyncArticlesIm = true;
                                            break;
                                        case "bo-exportarticles":
                                            shop.syncsettings.BOSyncArticlesEx = true;
                                            break;
                                        case "bo-exportcustomers":
                                            shop.syncsettings.BOSyncCustomersEx = true;
                                            break;
                                        case "bo-importcustomers":
                                            shop.syncsettings.BOSyncCustomersIm = true;
                                            break;
                                        case "bo-exportorders":
                                            shop.syncsettings.BOSyncOrdersEx = true;
                                            break;
                                        case "ww":
                                            shop.syncsettings.WSSync = true;
                                            break;
                                        case "ww-exportarticles":
                                            shop.syncsettings.WSSyncArticlesUp = true;
                                            break;
                                        case "ww-importcustomers":
                                            shop.syncsettings.WSSyncCustomersDn = true;
                                            break;
                                        case "ww-exportcustomers":
                                            shop.syncsettings.WSSyncCustomersUp = true;
                                            break;
                                        case "ww-exportdiscounts":
                                            shop.syncsettings.WSSyncDiscountsUp = true;
                                            break;
                                        case "ww-exportfiles":
                                            shop.syncsettings.WSSyncFilesUp = true;
                                            break;
                                        case "ww-importorders":
                                            shop.syncsettings.WSSyncOrdersDn = true;
                                            break;
                                        case "ww-autoapproveorders":
                                            shop.syncsettings.WSSyncOrdersAutoApprove = true;
                                            break;
                                        case "ww-exportwebgroups":
                                            shop.syncsettings.WSSyncWebgroupsUp = true;
                                            break;
                                    }
                                }
                            }
                            Application.Instance.CreateShopDir(shopname, "Log");
                            // The script's loglevel defaults to 2. A level below 1 opens no log
                            // file, so every Update call returns at once.
                            FeedbackToLog feedback = new FeedbackToLog(Application.Instance.BasePathShops + "\\" + shopname + "\\Log", xn.GetInt("loglevel", 2));
                            shop.Synchronise(feedback);
                            shop.Serialize();
                            shop.GetSyncStatistics();
                            // Returning inside the try still runs the finally, so the connection
                            // is closed before true reaches the caller.
                            return true;
                        }
                        finally
                        {
                            shop.db.CloseConnection();
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                // Only e.Message is written; the stack trace and any inner exception are not
                // logged.
                Application.Instance.Log.Write("Script " + name + " failed: " + e.Message);
            }
            return false;

        }
    }

    /// <summary>
    /// Writes all info to a logfile
    /// </summary>
    public class FeedbackToLog : IFeedbackHandler
    {
        /// <summary>
        /// Stays null when LogLevel is below 1 or the parameterless constructor was used; Update
        /// returns early in that case.
        /// </summary>
        protected NorveVo.Log.DailyLog log;
        /// <summary>
        /// Also the value that the single-path constructor forwards.
        /// </summary>
        public int LogLevel = 2;
        public FeedbackToLog()
        {
        }

        public FeedbackToLog(string logpath) : this(logpath, 2)
        {
        }

        /// <summary>
        /// Opens a DailyLog with "script" and logpath and writes a start marker, but only for
        /// levels 1 and up.
        /// </summary>
        public FeedbackToLog(string logpath, int loglevel)
        {
            LogLevel = loglevel;
            if (LogLevel >= 1)
            {
                log = new NorveVo.Log.DailyLog("script", logpath);
                log.Write("-- Start log --");
            }
        }

        #region IFeedbackHandler Members

        void IFeedbackHandler.Update(Feedback feedback)
        {
            if (log == null) return;
            // Only NewSection actions reach the log, and only at level 2 or higher. Level 1 records
            // just the start line.
            if (feedback.Action == Feedback.Actions.NewSection)
            {
                if (LogLevel >= 2) log.Write(feedback.Text);
            }
        }

        /// <summary>
        /// Always false, so a synchronisation that consults this handler is never cancelled through
        /// it.
        /// </summary>
        bool IFeedbackHandler.Abort()
        {
            return false;
        }

        #endregion
    }

}
