using System;
using System.IO;
using MelriNor.Xml;
using NorteTo.Helpers;
 
namespace NorteTo.Objects
{
	/// <summary>
	/// Scans each configured import directory recursively and records new or changed files in the
	/// files table so a later sync can pick them up.
	/// </summary>
	internal class Files
	{
		protected Shop shop;
		protected Interfaces.IFeedbackHandler fbh;

		public Files(Shop shop, Interfaces.IFeedbackHandler FeedbackHandler)
		{
			this.shop = shop;
			fbh = FeedbackHandler;
		}

		public void AddDirtyFiles()
		{
			// Lees alle paden uit het backoffice bestand:
			//     filters/backoffice/files/import/directory[@path]
			// Voor iedere gevonden path in dit bestand bladerd de AddDirtyFiles functie recursief de path
			// af, en zoekt naar geldige bestanden. Deze worden in het mid_files bestand ondergebracht.
			shop.db.OpenConnection();

			// Each directory node gives one scan root, and its extra data decides which rows count
			// as the same file.
			NodeList directories = shop.BackOfficeFilters.SelectNodes("backoffice/files/import/directory");
			if (directories != null)
			{
				string path, mextra;
				Node imagescale;
				foreach (Node directory in directories)
				{
					path = directory.GetAttribute("path");
						if (fbh != null)
						{
							fbh.Update(new Helpers.Feedback(Feedback.Actions.NewSection, "Bestandsmappen", 0, "Bestandsmap verwerken: " + path, 0, 0));
							// An abort stops scanning the remaining directories, but the
							// connection is still closed below.
							if (fbh.Abort())
								break;
						}
					Application.Instance.Log.Write("Bestandsmap verwerken: " + path);

					// Bepaal mextra string. Daarmee kan een bestandsrecord meerdere keren voorkomen onder andere condities.
					mextra = "";
					string destfolder = directory.GetText("@destfolder", "");
					imagescale = directory.SelectSingleNode("imagescale");
					if (imagescale != null)
						mextra = imagescale.OuterXml;
					else
					{
						// Without an imagescale node the key is built from the source path and the
						// destfolder. The same file under two different roots or destinations
						// therefore gets separate rows.
						mextra = "<file sourcebasepath=\"" + path + "\"" + (destfolder.Length > 0 ? " destfolder=\"" + MelriNor.Xml.Utils.EncodeValue(destfolder) + "\"" : "") + "></file>";
					}

					// Processing door te geven.
					_AddDirtyFiles(path, mextra);
				}
			}
			
			// Pairs with OpenConnection above. The counter in Database only drops to zero if these
			// calls stay balanced.
			shop.db.CloseConnection();
		}

		// Gegeven een directory, vindt ze recursief alle bestanden, en berekent hun hashes.
		protected void _AddDirtyFiles(string path, string mextra)
		{
			DirectoryInfo di = new DirectoryInfo(path);
			if (!di.Exists)
				return;
			// Missing directories are skipped without error. Recursion goes into subdirectories
			// before the files of this one.
			if (fbh != null && fbh.Abort())
				return;
			if (fbh != null)
				fbh.Update(new Helpers.Feedback(Feedback.Actions.NewSection, null, -1, "Bestandsmap verwerken: " + path, -1, -1));
			
			// Recursie
			DirectoryInfo[] subdirs = di.GetDirectories();
			for (int i = 0; i < subdirs.Length; i++)
			{
				_AddDirtyFiles(subdirs[i].FullName, mextra);
				if (fbh != null && fbh.Abort())
					return;
			}

			// Bestanden in de directory
			int cnt = 0;
			FileInfo[] files = di.GetFiles();
			foreach (FileInfo fi in files)
			{
				cnt++;
				if (fbh != null)
				{
					if (fbh.Abort())
						break;
					fbh.Update(new Helpers.Feedback(Feedback.Actions.IntermediateUpdate, null, -2, "Bestandsmap verwerken: " + path, cnt, files.Length));
				}

				string fqfn = fi.FullName;
				string filename = fi.Name;
				// The hash comes from size, write time and path, not from the content. A touched
				// file with the same bytes still counts as changed.
				string hash = Utils.GetFileHash(fqfn);
				string extra = mextra;

				// Bestaat het bestand al?
				Database.FieldValueCollection fvc = shop.db.GetRecordFVC("files", "iid,chash", "ctable=? AND cfqfn=? and mextra=?", "files", fqfn, extra);
				// Only a hash change marks an existing row dirty again. It also clears ldeleted
				// for a file that has come back.
				if (fvc != null)
				{
					// Bijwerken?
					if ((string)fvc["chash"] != hash)
						shop.db.QueryScalar("UPDATE files SET chash=?, ldirty=.T., ldeleted=.F., mextra=? WHERE iid=?", hash, extra, (int)fvc["iid"]);
				}
				else
				{
					// Nieuw invoegen!
					fvc = new Database.FieldValueCollection();
					fvc["iid"] = shop.db.newID("files");
					fvc["cfqfn"] = fqfn;
					fvc["cfilename"] = filename.ToLower();
					fvc["chash"] = hash;
					fvc["mextra"] = extra;
					fvc["ctable"] = "files";
					fvc["ldirty"] = true;

					shop.db.Insert("files", fvc);
				}
			}
		}
	}
}
