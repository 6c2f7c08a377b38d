/*
 * Holds the shared state and default behaviour of back-office import and export adapters for a
 * shop and table. Subclasses override the mostly empty virtual hooks, while the base keeps the
 * settings node, the feedback handler and the current export node. CloseImport can archive or
 * delete the imported file. InitExport fails when the settings lack an export node.
 * UpdateFieldtypes turns typed field values into strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MelriNor.Xml;
using NorteTo.Interfaces;
using static NorteTo.Objects.Database;
using NorteTo.Helpers;

namespace NorteTo.Objects
{
    public class BackOffice
    {
        protected Node BOFilters;
        protected Node currentExportNode;
        protected Shop shop;
        protected Table table;
        protected IFeedbackHandler fbh;

        public int RecordCount = 0;
        /// <summary>
        /// Both InitImport and InitExport set this, so it holds whichever settings node was passed
        /// last.
        /// </summary>
        protected Node filterXml;

        public BackOffice(Shop shop, Table table, Node filters, IFeedbackHandler FeedbackHandler)
        {
            this.BOFilters = filters;
            this.shop = shop;
            this.table = table;
            this.fbh = FeedbackHandler;
        }

        public virtual void Import()
        {
        }

        public virtual void ImportTable(Node xml)
        {
        }


        public virtual bool InitImport(Node xml)
        {
            this.filterXml = xml;
            return true;
        }

        /// <summary>
        /// Acts only when import/deleteafterimport is exactly the text "true". A relative
        /// import/file is resolved against the shop's data path. An absolute path is used as is,
        /// and only its bare name is kept for the move target.
        /// </summary>
        public virtual void CloseImport()
        {
            // check if we have to move or delete the imported file
            if (BOFilters.GetText("import/deleteafterimport") == "true")
            {
                String filename = BOFilters.GetText("import/file");
                String origFileName = filename;
                if (!Path.IsPathRooted(filename))
                {
                    origFileName = Utils.AddBS(shop.localsettings.DataPath) + filename;

                }
                else
                {
                    filename = Path.GetFileName(filename);
                }

                FileInfo f = new FileInfo(origFileName);

                if (f.Exists)
                {
                    // The archive folder is "deleted" inside the file's own directory. If that
                    // folder is absent, the file is deleted instead of moved.
                    String destpath = Utils.AddBS(Path.GetDirectoryName(origFileName)) + "deleted";

                    DirectoryInfo destDir = new DirectoryInfo(destpath);
                    if (destDir.Exists)
                    {
                        // Builds a yyyyMMdd T HHmmss Z fff stamp from local time. DateTime.Now is
                        // read separately for each part.
                        String timestamp = DateTime.Now.Year.ToString("d4") +
                            DateTime.Now.Month.ToString("d2") +
                            DateTime.Now.Day.ToString("d2") + "T" +
                            DateTime.Now.Hour.ToString("d2") +
                            DateTime.Now.Minute.ToString("d2") +
                            DateTime.Now.Second.ToString("d2") + "Z" +
                            DateTime.Now.Millisecond.ToString("d3");

                        // The stamp prefix lets repeated imports of the same file name sit side by
                        // side in the archive folder.
                        f.MoveTo(destpath + "\\" + timestamp + "_" + filename);
                    }
                    else
                        f.Delete();

                }
            }
        }

        public virtual FieldValueCollection GetRecord()
        {
            return null;
        }


        /// <summary>
        /// Stores the settings first, then returns false when they have no direct export child.
        /// </summary>
        public virtual bool InitExport(Node xml)
        {
            this.filterXml = xml;
            Node exportNode = xml.SelectSingleNode("export");
            if (exportNode == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public virtual bool StartExport(Node xml)
        {
            currentExportNode = xml;
            return true;
        }

        /// <summary>
        /// The base returns -1 here and in GetCurrentPosition, so callers get no size or position
        /// unless a subclass supplies one.
        /// </summary>
        public virtual int GetFileSize()
        {
            return -1;
        }

        public virtual int GetCurrentPosition()
        {
            return -1;
        }

        public virtual void WriteRecord(FieldValueCollection fvc)
        {
        }

        public virtual void CloseExport()
        {
        }

        protected virtual void UpdateFieldtypes(FieldValueCollection fvc)
        {
            // Keys are copied first because the loop replaces values, and writing a Dictionary
            // while enumerating its Keys throws.
            List<String> fvcKeys = new List<string>();
            foreach (String key in fvc.Keys)
            {
                fvcKeys.Add(key);
            }
            foreach (String key in fvcKeys)
            {
                // Matches on the runtime type name, so a null value makes GetType throw, and types
                // not listed keep their value. DateTime uses the sortable "s" pattern, and Boolean
                // becomes lower-case "true" or "false".
                switch (fvc[key].GetType().ToString())
                {
                    case "System.DateTime":
                        DateTime v = (DateTime)fvc[key];
                        ((Dictionary<string, object>)fvc)[key] = v.ToString("s");
                        break;
                    case "System.Decimal":
                        ((Dictionary<string, object>)fvc)[key] = NorteTo.Helpers.Misc.DecimalToString((Decimal)fvc[key]);
                        break;
                    case "System.Int32":
                        ((Dictionary<string, object>)fvc)[key] = fvc[key].ToString();
                        break;
                    case "System.Boolean":
                        ((Dictionary<string, object>)fvc)[key] = ((Boolean)fvc[key]) == true ? "true" : "false";
                        break;
                }
            }
        }
    }
}
