using System;

namespace NorteTo {

    /// <summary>
    /// Workspace voor de NorteTo applicatie.
    /// De workspace zorgt er voor dat alle SharedCode uit verschillende applicaties
    /// terugkomt op dit niveau in de code en makkelijk en uniform kan worden aangesproken.
    /// </summary>
    public class Application {
        /// <summary>
        /// Created on demand by Instance with no form; a constructor called directly with a form
        /// does not become this instance.
        /// </summary>
        private static Application instance;

        #region >> Objects <<
        public MainForm frm;

        // De waarde van BasePath wordt uitgelezen uit het NorteTo.xml bestand in de programma directory.
        // De waarde uit dat bestand wordt uitgelezen uit de 'datapath' node. Bestaat deze node niet of is een
        // lege waarde dan wordt het volgende pad gebruikt:
        // [Windows directory]:\ProgramData\IB-Vision\NorteTo
        public string BasePath;
        public bool BasePathExists;
        public string BasePathShops;

        public NorveVo.Log.DailyLog Log;
        public NorveVo.Log.DailyLog LogFiles;

        public MelriNor.Xml.Document Settings;
        // De volgende objecten worden als eerste uitgelezen uit embedded resources.
        private MelriNor.Xml.Document _TableDefs;
        private MelriNor.Xml.Document _BackofficeFilters;
        #endregion

        /// <summary>
        /// Singleton van de workspace
        /// </summary>
        public static Application Instance {
            get {
                if (instance == null) {
                    instance = new Application(null);
                }
                return instance;
            }
        }

        public Application(MainForm form) {
            frm = form;

            // The optional NorteTo.xml is read from the program directory, not the data
            // folder.
            var directory = new System.IO.DirectoryInfo(System.Windows.Forms.Application.StartupPath);

            MelriNor.Xml.Document doc = new MelriNor.Xml.Document();
            try {
                doc.Load(Objects.Utils.AddBS(directory.FullName) + "NorteTo.xml");
            } catch (Exception e) {
                // Bestand kon niet gevonden worden...
                doc.LoadXml("<bvwscsettings/>");
            }
            var BVWSCDataDir = doc.GetText("/bvwscsettings/datapath");
            // GetText is compared with "", so an absent or empty datapath node both fall back to
            // the common application data folder.
            if (BVWSCDataDir != "") {
                BasePath = BVWSCDataDir;
            } else {
                BVWSCDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                BasePath = BVWSCDataDir + "\\IB-Vision\\NorteTo";
            }

            // Zowel BasePath als BasePath.exists worden gezet en getest.
            directory = new System.IO.DirectoryInfo(BasePath);
            try {
                if (!directory.Exists) {
                    directory.Create();
                }
            } catch (Exception e) {
                System.Windows.Forms.MessageBox.Show("Can't create BasePath " + BasePath);
            }
            // Rebuilt after Create so that Exists is read fresh; a DirectoryInfo made before the
            // folder was created can still report false.
            directory = new System.IO.DirectoryInfo(BasePath);
            BasePathExists = directory.Exists;

            // Als de directories in orde zijn dan wordt de hoofdstructuur opgebouwd.
            if (BasePathExists) {
                // BasePathShops wordt opgebouwd en bekend gemaakt.
                BasePathShops = BasePath + "\\Shops";

                // A missing or unreadable settings file leads to an empty settings root, so
                // Settings is only null when the data folder is unavailable.
                Settings = new MelriNor.Xml.Document();
                try {
                    Settings.Load(Objects.Utils.AddBS(BasePath) + "ApplicationSettings.xml");
                } catch (Exception e) {
                    // Bestand kon niet gevonden worden...
                    Settings.LoadXml("<settings/>");
                }

                // Vervolgens worden de Log-bestanden geladen.
                // De loggings worden opgeslagen op de lokale settinglocatie.
                if (CreateSubdir(BasePath, "Log")) {
                    // Both logs are only created when the Log folder exists; otherwise Log and
                    // LogFiles remain null and callers must check.
                    Log = new NorveVo.Log.DailyLog("bvwsc", Objects.Utils.AddBS(BasePath) + "Log");
                    LogFiles = new NorveVo.Log.DailyLog("bvwsc-files", Objects.Utils.AddBS(BasePath) + "Log");
                }
            } else {
                System.Windows.Forms.MessageBox.Show("Fout bij aanmaken data map [" + BasePath + "]");
                // Close saves nothing here because BasePathExists is false, so it only leaves
                // Settings unsaved.
                Close();
            }
        }

        //Deze wordt gebruikt bij de indeling van de submappen van een winkel zoals attachments en reporting. -> In MainColTypes.cs
        public bool CreateShopDir(String ShopName, String DirName) {
            // Only the last level is created: the shop folder itself must already exist, otherwise
            // false is returned and nothing is created.
            System.IO.DirectoryInfo shopDir = new System.IO.DirectoryInfo(BasePathShops + "\\" + ShopName + "\\" + DirName);
            if (!shopDir.Exists) {
                // De shop directory [naam shop] moet bestaan
                shopDir = new System.IO.DirectoryInfo(BasePathShops + "\\" + ShopName);
                if (!shopDir.Exists) {
                    // shop dir [naam shop] bestaat niet
                    return false;
                }
                // shop dir [naam shop] bestaat, sub dir moet worden gemaakt
                shopDir.CreateSubdirectory(DirName);
            }
            return true;
        }

        //Deze wordt gebruikt bij de aanmaak van de mappen waar de controls(Schemadata, Datafixes etc.) worden opgezocht.
        public bool CreateSubdir(String Dir, String Subdir) {
            // Returns false only when the parent folder is missing; the subfolder is created on
            // demand and an existing one counts as success.
            System.IO.DirectoryInfo parentDir = new System.IO.DirectoryInfo(Dir);
            if (!parentDir.Exists) {
                return false;
            }
            System.IO.DirectoryInfo subDir = new System.IO.DirectoryInfo(Objects.Utils.AddBS(Dir) + Subdir);
            if (subDir.Exists) {
                return true;
            }
            parentDir.CreateSubdirectory(Subdir);
            return true;
        }

        #region >> Temporary Files 'Loading' <<
        /// <summary>
        /// Members for the column view
        /// </summary>
        public MelriNor.Xml.Document xTableDefs {
            get {
                // Als het object nog NOOT aangemaakt is wordt dit nu gedaan...
                if (_TableDefs == null) {
                    // Loaded once from the embedded resource and cached; the resource name must
                    // match the project namespace and path or the stream is null and the reader
                    // throws.
                    System.IO.StreamReader sr = new System.IO.StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("NorteTo.Resources.Tables.xml"));
                    _TableDefs = new MelriNor.Xml.Document();
                    _TableDefs.LoadXml(sr.ReadToEnd());
                    sr.Close();
                }
                return _TableDefs;
            }
        }

        public MelriNor.Xml.Document BackofficeFilters {
            get {
                // Als het object nog NOOT aangemaakt is wordt dit nu gedaan...
                if (_BackofficeFilters == null) {
                    // Same lazy one-time load as the table definitions, from its own embedded
                    // resource.
                    System.IO.StreamReader sr = new System.IO.StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("NorteTo.Resources.BackofficeFilters.xml"));
                    _BackofficeFilters = new MelriNor.Xml.Document();
                    _BackofficeFilters.LoadXml(sr.ReadToEnd());
                    sr.Close();
                }
                return _BackofficeFilters;
            }
        }
        #endregion

        /// <summary>
        /// Save application data before closing
        /// </summary>
        public void Close() {
            // Settings is only created when the data folder existed, so this check also keeps the
            // save from touching a null document.
            if (BasePathExists) {
                // [2005-09-21] Settings only saved when base path exists.
                Settings.Save(Objects.Utils.AddBS(BasePath) + "ApplicationSettings.xml");
            }
            // Het log bestand heeft als eigenschap dat deze wordt sluiten. In het object zit een constructor & destructor
            // Dit wordt vanzelf afgehandeld bij 'unloading' van het programma.
        }
    }
}
