/*
 * Wraps the shopiomgr2 web service proxy and can divert posted data to disk. While Writetofile is
 * true, which is the default, PostData writes each XML payload to a timestamped file under
 * LocalPath instead of calling the service. GetFiles lists these files in name order, and SendFile
 * posts one of them and then moves or deletes it. Authenticate and RetrieveData go straight to the
 * proxy.
 */
using System.IO;

namespace NorteTo.Objects
{
    public class WSDL
    {
        protected ShopIOMgr2.shopiomgr2 _wsdl;
        private bool _writetofile = true;
        public string Identification;
        int filecount = 0;
        public string LocalPath;
        public bool Writetofile
        {
            get
            {
                return (_writetofile);
            }
            set
            {
                _writetofile = value;
            }
        }
        public string Url
        {
            get
            {
                return (_wsdl.Url);
            }
            set
            {
                _wsdl.Url = value;
            }
        }
        public WSDL()
        {
            _wsdl = new ShopIOMgr2.shopiomgr2();
            // Timeout is in milliseconds, so a call may run five minutes before failing.
            _wsdl.Timeout = 300000;
            _wsdl.AllowAutoRedirect = true;
        }

        public string Authenticate(string tcXml)
        {
            return (_wsdl.Authenticate(tcXml));
        }

        public string ClearShop(string tcXml)
        {
            // Answers with a fixed OK result without contacting the service; tcXml is not used.
            return ("<result>OK</result>");
        }

        public string PostData(string tcXML)
        {
            // LocalPath must be set in this mode, otherwise an exception is thrown before anything
            // is written.
            if (_writetofile)
            {
                if (LocalPath == null)
                {
                    throw (new System.Exception("Path not specified for wsdl.WriteToFile"));
                }
                var now = System.DateTime.Now;
                // Names follow PostData.<yyyyMMdd>.<HHmmss>.<millisecond in 4
                // digits>.<counter>.xml. The fixed-width fields make the name sort in GetFiles
                // follow write time to the millisecond, and the per-instance counter keeps names
                // within one millisecond distinct.
                var filename = "PostData." + now.Year.ToString("0000") + now.Month.ToString("00") + now.Day.ToString("00") + "." + now.Hour.ToString("00") + now.Minute.ToString("00") + now.Second.ToString("00") + "." + now.Millisecond.ToString("0000") + "." + (filecount++) + ".xml";
                using (var f = new StreamWriter(Utils.AddBS(LocalPath) + filename))
                {
                    f.Write(tcXML);
                }
                // Returns the same fixed OK text as ClearShop, without calling the service.
                return ("<result>OK</result>");
            }
            return (_wsdl.PostData(tcXML));
        }

        public FileInfo[] GetFiles()
        {
            if (LocalPath == null)
            {
                throw (new System.Exception("Local path not set in WSDL"));
            }
            DirectoryInfo di = new DirectoryInfo(LocalPath);
            if (!di.Exists)
            {
                // A missing folder gives an empty array rather than an error.
                return (new FileInfo[] { });
            }
            var fi = di.GetFiles("PostData.*.xml");
            SortFI(fi);
            return (fi);
        }

        /// <summary>
        /// Sorts in place by lower-cased name, ordinally. After a swap, j is set to i so the inner
        /// scan restarts at i + 1, leaving the smallest remaining name at position i.
        /// </summary>
        void SortFI(FileInfo[] fi)
        {
            for (int i = 0; i < fi.Length; i++)
            {
                for (int j = i + 1; j < fi.Length; j++)
                {
                    if (string.Compare(fi[i].Name.ToLower(), fi[j].Name.ToLower(), System.StringComparison.Ordinal) > 0)
                    {
                        var t = fi[i];
                        fi[i] = fi[j];
                        fi[j] = t;
                        j = i;
                    }
                }
            }
        }

        /// <summary>
        /// Posts the contents of the named file under LocalPath and returns the service result. A
        /// missing or empty file returns a fixed OK result without a call.
        /// </summary>
        public string SendFile(string name)
        {
            if (LocalPath == null)
            {
                throw (new System.Exception("Local path not set in WSDL"));
            }
            string rv = "<result>OK</result>";
            var fi = new FileInfo(Utils.AddBS(LocalPath) + name);
            if (fi.Exists)
            {
                string tcXML;
                using (var f = new StreamReader(fi.FullName))
                {
                    tcXML = f.ReadToEnd();
                }
                if (tcXML.Length > 0)
                {
                    // If PostData throws, the exception leaves before the removal below, so the
                    // file stays for another attempt.
                    rv = _wsdl.PostData(tcXML);
                    try
                    {
                        // After posting, the file moves into a deleted subfolder when that folder
                        // exists and holds no file of the same name; otherwise it is deleted.
                        // Errors while moving or deleting are ignored, so the post result is still
                        // returned.
                        if (new DirectoryInfo(Utils.AddBS(LocalPath) + "deleted").Exists && !File.Exists(Utils.AddBS(LocalPath) + "deleted\\" + fi.Name))
                        {
                            fi.MoveTo(Utils.AddBS(LocalPath) + "deleted\\" + fi.Name);
                        }
                        else
                        {
                            fi.Delete();
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            return (rv);
        }

        public string RetrieveData(string tcXML)
        {
            return (_wsdl.RetrieveData(tcXML));
        }
    }
}
