using System;
using System.Threading;
using System.IO;

namespace NorveVo.Log
{
    /// <summary>
    /// Create a New Log file
    /// </summary>
    public class Log : IDisposable
    {
        protected Mutex mutex = null;

        /// <summary>
        /// Constructor for logs.
        /// </summary>
        public Log()
            : this("", 1)
        { }

        ~Log()
        {
            Dispose(false);
        }

        /// <summary>
        /// Constructor with the filename
        /// </summary>
        /// <param name="fileName">The name of the Log file</param>
        public Log(string fileName)
            : this(fileName, 1)
        { }

        public string fileName = "";
        public int debugMode = 1;

        /// <summary>
        /// Constructor with the filename
        /// </summary>
        /// <param name="fileName">The name of the Log file</param>
        public Log(string fileName, int debugMode)
        {
            // A named mutex is shared by every process that logs to the same file name, so
            // concurrent appends do not interleave. A backslash may not stand in its name.
            mutex = new Mutex(false, "NorteTo.logfile." + fileName.Replace('\\', '/'));
            this.fileName = fileName;
            this.debugMode = debugMode;
        }

        /// <summary>
        /// Write a line to the debug file
        /// </summary>
        /// <param name="line">text line to be writen</param>
        public void Write(string line)
        {
            Write(line, 1);
        }

        public void Write(string line, int debug)
        {
            // A line is written only when its level is at or below debugMode. An empty file name
            // disables logging.
            if ((debug <= debugMode) && (fileName.Length > 0))
                WriteLine(fileName, line);
        }

        /// <summary>
        /// Writes a description in fileName.
        /// </summary>
        protected void WriteLine(string fileName, string text)
        {
            FileInfo f = new FileInfo(fileName);
            // A missing directory drops the line silently.
            if (!f.Directory.Exists)
                return;
            try
            {
                // Waits at most one second. On timeout the line is dropped. Any I/O error is
                // swallowed so logging never throws; the mutex is released all the same.
                if (mutex.WaitOne(1000, false))
                {
                    try
                    {
                        using (StreamWriter sw = new StreamWriter(fileName, true))
                        {
                            // Timestamp format is "yyyy-MM-dd HH:mm:ss.fff:" followed by a tab and
                            // the text, all parts taken from one instant.
                            DateTime now = DateTime.Now;
                            sw.WriteLine(now.Year.ToString("d4") + "-" + now.Month.ToString("d2") + "-" + now.Day.ToString("d2") + " " +
                                now.Hour.ToString("d2") + ":" + now.Minute.ToString("d2") + ":" + now.Second.ToString("d2") + "." + now.Millisecond.ToString("d3") + ":\t" + text);
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception) { }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The finalizer path does nothing. Only an explicit Dispose closes the mutex.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mutex != null)
                    mutex.Close();
            }
        }

        #endregion

    }

    /// <summary>
    /// Log that writes to one file per day in a folder. The base constructor runs with an empty
    /// name, so all instances share one mutex.
    /// </summary>
    public class DailyLog : Log
    {

        public DailyLog(string name, string path)
            : this(name, path, 1)
        { }

        private static string GenerateFileName(string folder, string name)
        {
            DirectoryInfo d = new DirectoryInfo(folder);
            if (!d.Exists)
                return "";
            // Builds "path\name_yyMMdd.log" with a two-digit year. A missing folder returns "",
            // which disables writing.
            return folder + (folder.EndsWith("\\", StringComparison.OrdinalIgnoreCase) ? "" : "\\") +
                name + "_" + (DateTime.Now.Year - 2000).ToString("d2") +
                DateTime.Now.Month.ToString("d2") + DateTime.Now.Day.ToString("d2") + ".log";
        }


        public string path = "";
        public string name = "";

        public DailyLog(string name, string path, int debugMode)
        {
            this.path = path;
            this.name = name;
            this.debugMode = debugMode;
            // Fixed at construction, so the inherited Write keeps using that day's file. The
            // overloads below recompute the name on each call.
            this.fileName = GenerateFileName(path, name);
        }

        public void Write(string logFileName, string line)
        {
            Write(logFileName, line, 1);
        }

        public void Write(string logFileName, string line, int debugMode)
        {
            if (debugMode <= this.debugMode)
            {
                string s = GenerateFileName(path, logFileName);
                if (s != "")
                    WriteLine(s, line);
            }
        }
    }
}
