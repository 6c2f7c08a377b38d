/*
 * Synchronises article records between a back-office source and the shop database, adding
 * article-specific handling on top of the Table base class. During an import, HandleFilter
 * collects each article's webgroup, cluster and property links into dictionaries keyed by cboid.
 * _ImportFromBackOffice resets those dictionaries before running the base import, then writes them
 * to art_webgrp, to the parent links in articles, and to props_artxval and props_ext_artxval.
 * GetArticleFVC loads a record and rewrites its image and file paths according to the table
 * definitions. Both UploadRecord, which also merges fields between cluster parents and children,
 * and SetDirtyFlagsBasedOnMD5 build on GetArticleFVC.
 */
using System;
using System.Collections.Generic;


using System.Text.RegularExpressions;

using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.IO;







using NorteTo.Helpers;
using NorteTo.Objects;
using MelriNor.Xml;
using NorveVo.Data;



namespace NorteTo.Objects.Tables {
	public class Articles : Table {
		/// <summary>
		/// Holds one article's webgroup links as a comma-separated string that HandleFilter appends
		/// to. A "!" before an id marks a negative match, which _ImportFromBackOffice later
		/// resolves.
		/// </summary>
		private class WebgroupMembership {
			public string wgs = "";
			public WebgroupMembership() {
			}
		}

		/// <summary>
		/// Keyed by article cboid. It is rebuilt on every import, so HandleFilter must not run
		/// before _ImportFromBackOffice has created it.
		/// </summary>
		Dictionary<string, Articles.WebgroupMembership>  WebgroupMemberships;
		/// <summary>
		/// Maps a child article's cboid to its parent's cboid. An empty value means the article has
		/// no parent.
		/// </summary>
		Dictionary<string, string> ClusterMemberships;
		/// <summary>
		/// Maps an article cboid to a string of ",propid=valueid" pairs, with the pairs in the
		/// order the filters added them.
		/// </summary>
		Dictionary<string, string> ArtPropMemberships;



		/// <summary>
		/// Lazily filled lookup lists. _ImportFromBackOffice resets them to null at the start of
		/// each import so they are reloaded from the database.
		/// </summary>
		List<Database.FieldValueCollection> Artgroup2WebgroupCache;
		List<Database.FieldValueCollection> Propnames;
		List<Database.FieldValueCollection> Propvals;

		//Constructor:

		public Articles(Shop shop, NorteTo.Interfaces.IFeedbackHandler FeedbackHandler)
			: base(shop, "articles",FeedbackHandler) {

			// Articles are keyed by cboid, the same key that the membership dictionaries and the
			// cparentid links use.
			IDField = "cboid";

		}

		/// <summary>
		/// Soft-deletes every article this import did not touch. Autocreated cluster parents are
		/// left out because the cluster step in _ImportFromBackOffice manages them.
		/// </summary>
		protected override void SetDeletedFlagsAfterImport() {
			shop.db.QueryScalar("UPDATE " + Name + " SET ldeleted=.T., lDirty=.T. WHERE lImport=.F. AND lDeleted=.F. AND ! lAutoCreat ");
		}
		protected override int InsertBORecord(Database.FieldValueCollection fvc) {
			// A record that comes from the back office is never autocreated. Clearing the flag
			// keeps a parent that was once autocreated, and now arrives as a real article, out of
			// the autocreated cleanup.
			fvc["lautocreat"] = false;
			fvc["ldirtybo"] = false;
			return base.InsertBORecord(fvc);
		}
		protected override void UpdateBORecord(Database.FieldValueCollection fvc) {
			fvc["lautocreat"] = false;
			base.UpdateBORecord(fvc);
		}

		/// <summary>
		/// Builds the upload record with GetArticleFVC. When clustermerge rules exist and the
		/// article is a cluster parent or child, it fills empty fields from the other side of the
		/// cluster before handing the record to the base upload.
		/// </summary>
		protected override int UploadRecord(int id)
		{


			Database.FieldValueCollection rec = GetArticleFVC(id);


			NodeList merges;


			// Each merge rule gives a direction (dir), a field, optionally as "field/subnode" for
			// an XML field, and a comma-separated list of attributes to copy along.
			merges = shop.TableDefs.SelectNodes("tables/table[@name='articles']/clustermerge/merge");


			if (merges.Count > 0)
			{
				

				//only if this is a parent or child
				if (((bool)(rec["lparent"])) || (((string)(rec["cparentid"])).Length>0))
				{

				

					Database.FieldValueCollection parent = null;
					List<Database.FieldValueCollection> children = new List<Database.FieldValueCollection>();
					

					// A parent gathers all of its children. A child gathers only its parent and
					// puts itself in children, so in the child case children[0] is always the
					// record itself.
					if ((bool)(rec["lparent"]))
					{
						parent = rec;
						DataReader dr = shop.db.Query("SELECT iid FROM articles WHERE cparentid=?", new object[] { rec["cboid"] });

						if (Database.HasResults(dr))
						{
							while (dr.Read())
							{
								children.Add(GetArticleFVC(dr.ValueInt[0])); 
							}
						}
							

						Database.Close(dr);

					}
					else 
					{
						// If the parent cboid no longer matches any article, parent stays null and
						// no merging is done.
						int parentid = shop.db.GetValueInt("articles", "iid", "cboid=?", new object[] { (string)(rec["cparentid"]) });

						if (parentid > 0)
						{

							parent = GetArticleFVC(parentid);

							children.Add(rec); 

						}

					}


					if (parent != null)
					{


						foreach (Node merge in merges)
						{


							string dir = merge.GetText("@dir");
							string attributes = merge.GetText("@attributes");
							string mode = merge.GetText("@mode");
							string field = merge.GetText("@field");
							string subnode = "";
							string xmltag = "";


							// "childtoparent" rules apply only when the record is the parent,
							// "parenttochild" rules apply only when it is a child, and rules with
							// any other dir apply in both cases.
							if ((dir != "childtoparent") || ((bool)(rec["lparent"])))
							{
								if ((dir == "parenttochild") && ((bool)(rec["lparent"])))
								{
								}
								else
								{
									//check for subnode
									int slashpos = field.IndexOf('/');
									// For example, field "mfiles/file" splits into field "mfiles"
									// and subnode "file" with root tag "files". Any other prefix,
									// such as "mxml/img", uses the root tag "xml".
									if (slashpos > 0)
									{
										subnode = field.Substring(slashpos + 1);  //subnode
										field = field.Substring(0, slashpos);     //field
										xmltag = "xml";
										if (field == "mfiles")
										{
											xmltag = "files";
										}

									}



									// Missing keys are added as empty strings so that the string
									// casts and the XML parsing below never see a missing field.
									if (!parent.ContainsKey(field)) parent[field] = "";
									foreach (Database.FieldValueCollection child in children) if (!child.ContainsKey(field)) child[field] = "";



									if (slashpos>0)
									{


										// Parsed from the parent's field text, with an empty root
										// element as the second argument.
										MelriNor.Xml.Document pfileXML = new MelriNor.Xml.Document((string)(parent[field]), "<" + xmltag + "/>");

										if ((bool)(rec["lparent"]))
										{



											foreach (Database.FieldValueCollection child in children)
											{
												MelriNor.Xml.Document cfileXML = new MelriNor.Xml.Document((string)(child[field]), "<" + xmltag + "/>");
												//return value: if true, than stop: only get files of first childarticles

												if (MergeNodes(pfileXML.SelectSingleNode(xmltag),cfileXML.SelectSingleNode(xmltag),subnode,attributes,"set")) break;
											}

											rec[field] = pfileXML.OuterXml;
										}
										else
										{
											// In the child case, the parent's first non-empty
											// subnode goes into the child's subnode only if the
											// child's subnode is empty.
											MelriNor.Xml.Document cfileXML = new MelriNor.Xml.Document((string)(children[0][field]), "<" + xmltag + "/>");
											MergeNodes(cfileXML.SelectSingleNode(xmltag),pfileXML.SelectSingleNode(xmltag), subnode, attributes, "set");
											rec[field] = cfileXML.OuterXml;
										}



									}
									else
									{

										// For a plain field, only a value that is empty after its
										// language tags are stripped gets replaced. A parent takes
										// the first child whose stripped value is non-empty. A
										// child takes the parent's raw value, even if that value
										// is empty too.
										if (Utils.RemoveAllLanguageTags((string)(rec[field])).Length == 0)
										{
											if ((bool)(rec["lparent"]))
											{
												foreach (Database.FieldValueCollection child in children)
												{
													//Here [language] tag may be in value, so can't use MergeNodes
													if (Utils.RemoveAllLanguageTags((string)(child[field])).Length > 0)
													{
														rec[field] = child[field];
														break;
													}
												}
											}
											else
											{

												rec[field] = parent[field];

											}
										}

									}
								}
							}

						}


					}



				}
			}



		
			// rec may have been changed by the merges above, but only in memory. Nothing is
			// written back to the articles table here.
			return base.UploadRecord(rec);
		}

		/// <summary>
		/// Copies text, and the listed attributes, from nodes under src to nodes under dst at the
		/// same relative xpath, and returns whether anything was written. In "add" mode, each
		/// non-empty source node whose text differs from the text of dst's first matching node is
		/// appended as a new node. Any other mode behaves like "set": it fills dst's first matching
		/// node, creating it if needed, from the first non-empty source node, but only if that node
		/// is empty.
		/// </summary>
		protected bool MergeNodes(Node dst, Node src, string xpath, string attributes, string mode)
		{


			NodeList snodes, dnodes;
			snodes = src.SelectNodes(xpath);
			dnodes = dst.SelectNodes(xpath);
			// Attribute names are trimmed, and blank entries are skipped. For example, "width,
			// height," copies width and height.
			string[] attribute_array = attributes.Split(",".ToCharArray());

			if (mode == "add")
			{
				bool HadNew = false;


				foreach (Node sn in snodes)
				{
					// The comparison is only against the text of dst's first matching node, not
					// against every node, so a value that matches a later dst node is still
					// appended again.
					if ((sn.InnerText.Length > 0) && (sn.InnerText != dst.GetText(xpath)))
					{

						Node dn = dst.AppendPath(xpath);
						dn.InnerText = sn.InnerText;
						HadNew = true;

						foreach (string attribute in attribute_array)
						{
							if (attribute.Trim().Length > 0)
							{
								dn.SetAttribute(attribute.Trim(), sn.GetAttribute(attribute.Trim()));
							}

						}

					}
				}
				return HadNew;

			}
			else
			{

				Node dn;




				dn = dst.SelectSingleNode(xpath);
				if (dn == null)
				{
					dn = dst.AppendPath(xpath);
				}



				//If node already has filled element: do nothing
				if (dn.InnerText.Length == 0)
				{
					foreach (Node sn in snodes)
					{
						if (sn.InnerText.Length > 0)
						{
							dn.InnerText = sn.InnerText;


							foreach (string attribute in attribute_array)
							{
								if (attribute.Trim().Length > 0)
								{
									dn.SetAttribute(attribute.Trim(), sn.GetAttribute(attribute.Trim()));
								}

							}

							return true;

						}
					}

				}
				return false;
			}

		}



		/// <summary>
		/// Loads the articles row with this iid and derives its image and file fields from the
		/// table definitions. It returns null if no row exists. Every derived path is rewritten to
		/// forward slashes. Where a target field has an XML subpath, the path goes into a node that
		/// carries an "exists" attribute recording whether the source file was found on disk.
		/// </summary>
		protected Database.FieldValueCollection GetArticleFVC(int id) {
			
			Database.FieldValueCollection rec = shop.db.GetRecordFVC("Articles", "*", "iid=?", new object[]{id});
			
			if (rec == null) return null;

			int i;
			NodeList imagedefs, filedefs;
			
			MelriNor.Xml.Document doc = new MelriNor.Xml.Document() ;
			string source_path_orig, target_path_rel;



			imagedefs = shop.TableDefs.SelectNodes("tables/table[@name='articles']/fields/field[@type='image']");
			foreach (Node imagedef in imagedefs) {

				// The base directory used to resolve relative image paths and to compute the
				// [sourcerelativepath] used in prefixes.
				source_path_orig = imagedef.GetText("imagescale/sourcebasepath");
				List<string> images = new List<string>();
				string image = "";

				string fieldname = imagedef.GetText("@name");

				//check for xml
				i = fieldname.IndexOf("/");
				// A name such as "mxml/img" reads every non-empty /xml/img node of field mxml. A
				// plain name reads the field as a single path, and an empty value yields no
				// images.
				if (i > 0) {

					string xpath = "/xml/" + fieldname.Substring(i + 1);
					fieldname = fieldname.Substring(0, i);

					try {
						doc.LoadXml((string)(rec[fieldname]));
						foreach (Node n in doc.SelectNodes(xpath)) {
							if (n.Text.Length > 0) {
								images.Add(n.Text);
							}
						}
					}
					catch (Exception) {
						//if invalid xml then do nothing...
					}
				}
				else {
					if (((string)(rec[fieldname])).Length > 0) images.Add((string)(rec[fieldname]));

				}

				// Every scale rule is applied to every image. A rule without a fieldname is
				// skipped, because the result has nowhere to be stored.
				foreach (Node scale in imagedef.SelectNodes("imagescale/rule")) {
					for (int imcount = 0; imcount < images.Count; imcount++) {

						image = images[imcount];

						image = image.Replace("/", "\\");

						string targetfield = scale.GetText("fieldname");
						string output = scale.GetText("prefix");

						//only go on if the fieldname attribute is given (we need to store de resulting filename in a field...)
						if (targetfield != "") {
							bool origfileexists=false;
							FileInfo sfile=null;
							try {
								sfile = new FileInfo(image);
								origfileexists = sfile.Exists;
							} catch (Exception) { }



							//Handling of relativepath
							string origpathrel = "";
							if ((source_path_orig != "")) {
								// A path without a drive colon that does not start with a UNC
								// double backslash is treated as relative and prefixed with the
								// base path. The file's existence is then checked again at the new
								// location.
								if ((image.IndexOf(':') < 0) && (!image.StartsWith("\\\\"))) {
									image = source_path_orig + "\\" + image;
									// Collapses runs of backslashes, except a run at the very
									// start, so a leading UNC double backslash survives.
									image = Regex.Replace(image, @"(?!^)\\+", @"\");//for double backslashes

									//change the boolean if the new full path has changed...
									origfileexists = false;
									try {
										sfile = new FileInfo(image);
										origfileexists = sfile.Exists;
									} catch (Exception) { }

								}
								image = Regex.Replace(image, @"(?!^)\\+", @"\");//for double backslashes
								// Worked example: base "C:\img" and image "sub\a.jpg" give the
								// full path "C:\img\sub\a.jpg". The remainder "\sub\a.jpg" is cut
								// to its directory "\sub", then becomes "/sub", and is finally
								// normalised to "sub/". The comparison ignores case.
								if (source_path_orig.Length < image.Length) {
									if (source_path_orig.ToLower() == image.Substring(0, source_path_orig.Length).ToLower()) {
										origpathrel = image.Substring(source_path_orig.Length);
										i = origpathrel.LastIndexOf('\\');
										if (i >= 0) origpathrel = origpathrel.Substring(0, i);
										origpathrel = origpathrel.Replace("\\", "/");
										if ((origpathrel != "") && (origpathrel != "/")) {
											if (origpathrel.Substring(0, 1) == "/") origpathrel = origpathrel.Substring(1);
											if (origpathrel.Substring(origpathrel.Length - 1, 1) != "/") origpathrel += "/";
										}
									}
								}
							}



							// Both spellings are replaced so that a prefix such as
							// "thumbs/[sourcerelativepath]/" does not end up with a doubled slash.
							// With the example above, it becomes "thumbs/sub/".
							output = output.Replace("[sourcerelativepath]/", origpathrel);
							output = output.Replace("[sourcerelativepath]", origpathrel);


							

							// The stored value is the prefix plus the bare file name, for example
							// "thumbs/sub/a.jpg". The source directory is dropped except for what
							// [sourcerelativepath] carried into the prefix.
							i = image.LastIndexOf('\\');
							if (i >= 0) {
								image = output + image.Substring(i + 1);
							}
							else {
								image = output + image;
							}
							image = image.Replace("\\", "/");
							image = Regex.Replace(image, @"//+", "/");//for double slashes



							i = targetfield.IndexOf("/");
							if (i > 0) {

								// When the rule has f="true", "exists" is reported as false if the
								// source file is missing, or if it is smaller than the rule's
								// width and its height.
								if (scale.GetAttribute("f") == "true") {
									if ((sfile != null) && (sfile.Exists)) {
										Size sourcesize = Misc.GetImageDimensions(sfile.FullName);
										if ((sourcesize.Width < scale.GetInt("width")) && (sourcesize.Height < scale.GetInt("height"))) {
											origfileexists = false;
										}
									} else {
										origfileexists = false;
									}
								}


								
								string fieldname2 = targetfield.Substring(i);
								targetfield = targetfield.Substring(0, i);
								string xmltag = "";
								if (targetfield == "mfiles") {
									xmltag = "files";
								} else {
									xmltag = "xml";
									fieldname2 = "/xml" + fieldname2;
								}
								if (!rec.ContainsKey(targetfield)) rec.Add(targetfield, "");


								string filexml = (string)(rec[targetfield]);
								// Any existing content that does not start with the expected root
								// tag is discarded and replaced by an empty root.
								if (!filexml.StartsWith("<" + xmltag + ">")) filexml = "<" + xmltag + "></" + xmltag + ">";

								MelriNor.Xml.Document filedoc = new MelriNor.Xml.Document(filexml);
								Node filenode = filedoc.SelectSingleNode(xmltag);
								Node scalexmlnode = null;

								if (xmltag == "files") {
									scalexmlnode = filenode.AppendChild("file", image);
								} else {
									scalexmlnode = filenode.CreatePath(fieldname2);
									scalexmlnode.Text = image;
								}

								scalexmlnode.SetAttribute("exists", origfileexists?"true":"false");

								foreach (Node attr in scale.SelectNodes("fieldattrs/attr")) {
									string attrname = attr.GetAttribute("name");
									if (attrname != "") {
										// "*" in an attribute template becomes the 1-based index
										// of the image. For example, "img*" gives "img1", "img2"
										// and so on.
										scalexmlnode.SetAttribute(attrname, attr.Text.Replace("*", (imcount+1).ToString()));
									}
								}

								rec[targetfield] = filedoc.OuterXml;

							} else {
								// Without an XML subpath, each image overwrites the field, so when
								// there are several images the last one is kept.
								rec[targetfield] = image;
							}
						}
					}
				}
			}


			// File fields follow the same pattern as image fields, but with a single destination
			// base path instead of scale rules.
			filedefs = shop.TableDefs.SelectNodes("tables/table[@name='articles']/fields/field[@type='file']");
			foreach (Node filecopydef in filedefs) {

				source_path_orig = filecopydef.GetText("dirinfo/sourcebasepath");
				target_path_rel = filecopydef.GetText("dirinfo/destbasepath");
				List<string> images = new List<string>();
				string image = "";

				string fieldname = filecopydef.GetText("@name");

				//check for xml
				i = fieldname.IndexOf("/");
				if (i > 0) {

					string xpath = "/xml/" + fieldname.Substring(i + 1);
					fieldname = fieldname.Substring(0, i);

					try {
						doc.LoadXml((string)(rec[fieldname]));
						foreach (Node n in doc.SelectNodes(xpath)) {
							if (n.Text.Length > 0) {
								images.Add(n.Text);
							}
						}
					} catch (Exception) {
						//if invalid xml then do nothing...
					}
				}
				else {
					if (((string)(rec[fieldname])).Length > 0) images.Add((string)(rec[fieldname]));
				}

				for (int imcount = 0; imcount < images.Count; imcount++) {

					image = images[imcount];


					string targetfield = filecopydef.GetText("fieldname");
					if (targetfield != "") {

						bool fileexists = false;
						try {

							fileexists = (new System.IO.FileInfo(image).Exists);
						} catch (Exception) { }



						//Handling of relativepath
						string imagepathrel = "";
						if ((source_path_orig != "")) {


							//http:, //, .\
							if ((image.IndexOf(':') < 0) && (!image.StartsWith("\\"))) {
								image = source_path_orig + "\\" + image;
								image = Regex.Replace(image, @"(?!^)\\+", @"\");//for double backslashes

								//change the boolean if the new full path has changed...
								fileexists = false;
								try {

									fileexists = (new System.IO.FileInfo(image).Exists);
								} catch (Exception) { }


							}
							image = Regex.Replace(image, @"(?!^)\\+", @"\");//for double backslashes

							if (source_path_orig.Length < image.Length) {
								if (source_path_orig.ToLower() == image.Substring(0, source_path_orig.Length).ToLower()) {
									imagepathrel = image.Substring(source_path_orig.Length);
									i = imagepathrel.LastIndexOf('\\');
									if (i >= 0) imagepathrel = imagepathrel.Substring(0, i);
									imagepathrel = imagepathrel.Replace("\\", "/");
									if ((imagepathrel != "") && (imagepathrel != "/")) {
										if (imagepathrel.Substring(0, 1) == "/") imagepathrel = imagepathrel.Substring(1);
										if (imagepathrel.Substring(imagepathrel.Length - 1, 1) != "/") imagepathrel += "/";
									}
								}
							}
						}



						// If no destination base is set, the relative directory is used with
						// backslashes. Otherwise the destination base is joined with the slash
						// form of the relative directory.
						string imagepath = imagepathrel.Replace('/', '\\');


						if (target_path_rel.Length > 0) {
							imagepath = Utils.AddBS(target_path_rel) + imagepathrel;
						}
						// The placeholder is stripped, together with its backslash. For example,
						// "[CLIENTFILES]\docs\x/" becomes "docs\x/", and with the name m.pdf the
						// lines below produce "docs/x/m.pdf".
						imagepath = imagepath.Replace("[CLIENTFILES]\\", "");


						i = image.LastIndexOf('\\');
						if (i >= 0) {
							image = imagepath + image.Substring(i + 1);
						}
						else {
							image = imagepath + image;
						}
						image = image.Replace("\\", "/");
						image = Regex.Replace(image, @"//+", "/");//for double slashes



						i = targetfield.IndexOf("/");
						if (i > 0) {

							string fieldname2 = targetfield.Substring(i);
							targetfield = targetfield.Substring(0, i);
							string xmltag = "";
							if (targetfield == "mfiles") {
								xmltag = "files";
							} else {
								xmltag = "xml";
								fieldname2 = "/xml" + fieldname2;
							}
							if (!rec.ContainsKey(targetfield)) rec.Add(targetfield, "");


							string filexml = (string)(rec[targetfield]);
							if (!filexml.StartsWith("<" + xmltag + ">")) filexml = "<" + xmltag + "></" + xmltag + ">";

							MelriNor.Xml.Document filedoc = new MelriNor.Xml.Document(filexml);
							Node filenode = filedoc.SelectSingleNode(xmltag);
							Node filexmlnode = null;
							
							if (xmltag == "files") {
								filexmlnode = filenode.AppendChild("file", image);
							} else {
								filexmlnode = filenode.CreatePath(fieldname2);
								filexmlnode.Text = image;
							}

							// The existence check refers to the source path, not to the rewritten
							// target path.
							filexmlnode.SetAttribute("exists", fileexists?"true":"false");



							foreach (Node attr in filecopydef.SelectNodes("fieldattrs/attr")) {
								string attrname = attr.GetAttribute("name");
								if (attrname != "") {
									filexmlnode.SetAttribute(attrname, attr.Text.Replace("*", (imcount+1).ToString()));
								}
							}
							rec[targetfield] = filedoc.OuterXml;


						} else {
							rec[targetfield] = image;
						}

					}
				}
			}


			return rec;
		}

		/// <summary>
		/// Resets the membership dictionaries and caches, and runs the base import, after which the
		/// dictionaries hold the collected links. It then applies those links in three phases:
		/// webgroup links, clusters and properties. It returns false if an abort is requested; it
		/// returns true otherwise, including when there is no back office.
		/// </summary>
		protected override bool _ImportFromBackOffice() {

			if (bo != null) {

				WebgroupMemberships = new Dictionary<string, Articles.WebgroupMembership>();
				ClusterMemberships = new Dictionary<string, string>();
				ArtPropMemberships = new Dictionary<string, string>();

				Artgroup2WebgroupCache = null;
				Propnames = null;
				Propvals = null;
				checkUppercaseID = true;
				base._ImportFromBackOffice();


				fbh.Update(new Feedback(Feedback.Actions.NewSection, null, -1, "Webgroup koppelingen...", 0, 0));

				// Collects the webgroup ids of every negative webgrouplink value in the
				// back-office filters.
				NodeList wglinkfilters = BOFilters.SelectNodes(".//filter[@type='webgrouplink']/bovalue[@type='negative']/@webgroupid");

				int progress_index = 0;

				foreach (Node filter in wglinkfilters) {

					if (fbh.Abort()) {
						fbh.Update(new Feedback(Feedback.Actions.Error, null, -1, "Synchronisatie afgebroken", -1, -1));
						return false;
					}
					fbh.Update(new Feedback(Feedback.Actions.IntermediateUpdate, null, -1, "Webgroup koppelingen...", progress_index++, wglinkfilters.Count));

					//doen voor alle (bestaande) artikels:
					string xwebgroupid = filter.Value.ToString();

					// The \b stops "!12" from matching inside "!123", and the optional comma is
					// consumed together with it.
					Regex notwebgrp_regexp = new Regex(@"!" + xwebgroupid + @"\b,?");


					// A negative match means the article is excluded from the group, and every
					// other article is added to it. For example, ",5,!12" becomes ",5," and ",5"
					// becomes ",5,12".
					foreach (string k in WebgroupMemberships.Keys) {

						//first remove the wgroup id from all memberships, then for "specific" settings add this wgroup again
						if (notwebgrp_regexp.IsMatch(WebgroupMemberships[k].wgs)) {
							WebgroupMemberships[k].wgs = notwebgrp_regexp.Replace( WebgroupMemberships[k].wgs, "");
						}
						else {
							WebgroupMemberships[k].wgs += "," + xwebgroupid;
						}
					}
				}


				progress_index = 0;
				foreach (string k in WebgroupMemberships.Keys) {

					if (fbh.Abort()) {
						fbh.Update(new Feedback(Feedback.Actions.Error, null, -1, "Synchronisatie afgebroken", -1, -1));
						return false;
					}
					fbh.Update(new Feedback(Feedback.Actions.IntermediateUpdate, null, -1, "Webgroup koppelingen...", progress_index++, WebgroupMemberships.Count));

					//de webgroupid's in de shop database voor dit artikel
					List<int> list_shop = new List<int>();

					DataReader dr = shop.db.Query("SELECT iwebgrp FROM art_webgrp WHERE cartid=PADR(?,25) AND ! ldeleted",new object[] { k});
					if (Database.HasResults(dr)) {
						while (dr.Read()) {
							list_shop.Add(dr.ValueInt[0]);
						}
					}
					Database.Close(dr);



					//de webgroupid's die gelden voor dit artikel
					UniqueIntCollection list_import = new UniqueIntCollection();
					// Non-numeric and zero entries, such as the empty piece before a leading
					// comma, are dropped. The unique collection removes duplicate ids.
					foreach (string webg in WebgroupMemberships[k].wgs.Split(",".ToCharArray())) {
						int wgiid = Misc.StringToInt(webg);
						if (wgiid > 0) list_import.Add(wgiid);
					}
					list_shop.Sort();
					list_import.Sort();

					bool HasChanged = false;
					// The sorted lists are compared position by position. The rows are only
					// rewritten when the sets of ids differ.
					if (list_shop.Count != list_import.Count) HasChanged = true;
					else {
						for (int i = 0; i < list_shop.Count; i++) {
							if (list_shop[i] != list_import[i]) {
								HasChanged = true;
								break;
							}
						}
					}



					if (HasChanged) {
						// All of the article's rows are soft-deleted and the full imported set is
						// inserted again as dirty rows, rather than applying only the differences.
						shop.db.QueryScalar("UPDATE art_webgrp SET ldeleted=.T.,ldirty=.T. WHERE cartid=PADR(?,25)", new object[] { k });
						foreach (int wgiid in list_import) {
							shop.db.QueryScalar("INSERT INTO art_webgrp (iid,cartid,iwebgrp,ldirty,ldeleted) VALUES (?,?,?,.T.,.F.)", new object[] { 0, k, wgiid });

						}
					}

				}

				// This abort exit returns without the error feedback that the other exits send.
				if (fbh.Abort()) {
					return false;
				}
				//step1, make all articles parent false
				fbh.Update(new Feedback(Feedback.Actions.NewSection, null, -1, "Artikel clusters...", 0, 0));
				// Every parent link is cleared first, so any article without a non-empty
				// clusterlink value ends up without a parent.
				shop.db.QueryScalar("UPDATE articles SET cparentid='' WHERE !ldeleted", new object[] { });
								

				progress_index = 0;
				foreach (string k in ClusterMemberships.Keys) {
					
					if (fbh.Abort()) {
						fbh.Update(new Feedback(Feedback.Actions.Error, null, -1, "Synchronisatie afgebroken", -1, -1));
						return false;
					}
					fbh.Update(new Feedback(Feedback.Actions.IntermediateUpdate, null, -1, "Artikel clusters...", progress_index++, ClusterMemberships.Count));


					//add articles if necessary
					string parent_aid = ClusterMemberships[k];
					// Parent ids are matched in upper case. A parent that exists only in a
					// different case has its stored cboid rewritten to upper case.
					parent_aid = parent_aid.ToUpper();
					if (parent_aid != "") {
						int id=-1;

						//step1, create article & parentarticle if not exists

						id = shop.db.GetValueInt("articles", "iid", "cboid=PADR(?,25)", new object[] { parent_aid });
						if (id < 1) {
							//maybe we need to convert cboid to uppercase
							id = shop.db.GetValueInt("articles", "iid", "UPPER(cboid)=PADR(?,25)", new object[] { parent_aid });
							if (id > 0) {
								shop.db.QueryScalar("UPDATE articles SET cboid=? WHERE UPPER(cboid)=PADR(?,25)", new object[] { parent_aid, parent_aid });
							}
						}


						if (id < 1) {
							//store the id now, because we need to link later
							id = shop.db.newID("articles");
							// A missing parent is created as an empty, autocreated and dirty
							// parent article, so that children can point to it.
							shop.db.QueryScalar("INSERT INTO articles (iid,cboid,cparentid,lparent,lautocreat,ldirty,ldirtybo,ldeleted) VALUES (?,?,'',.T.,.T.,.T.,.T.,.F.)", new object[] { id, parent_aid });
						}
						
						
						//undelete if undelete, mark as parent
						shop.db.QueryScalar("UPDATE articles SET cparentid='',lparent=.T.,ldeleted=.F. WHERE cboid=PADR(?,25)", new object[] { parent_aid });
						//make it a child of the currently made parent article
						shop.db.QueryScalar("UPDATE articles SET cparentid=?,lparent=.F. WHERE cboid=PADR(?,25)", new object[] { parent_aid, k});

					}
				}
				//delete the artikles that were necessary but not used anymore. The only ones that were autocreated (flag) :)
				shop.db.QueryScalar("UPDATE articles SET ldeleted=.T. WHERE lautocreat=.T. AND lParent=.T. AND cboid NOT IN (SELECT cparentid FROM articles WHERE !ldeleted)", new object[] { });

				fbh.Update(new Feedback(Feedback.Actions.NewSection, null, -1, "Artikel eigenschappen...", 0, 0));

				progress_index = 0;
				foreach (string aid in ArtPropMemberships.Keys) {

					if (fbh.Abort()) {
						fbh.Update(new Feedback(Feedback.Actions.Error, null, -1, "Synchronisatie afgebroken", -1, -1));
						return false;
					}
					fbh.Update(new Feedback(Feedback.Actions.IntermediateUpdate, null, -1, "Artikel eigenschappen...", progress_index++, ArtPropMemberships.Count));

					//de props (combinatieId's) die optreden bij met dit artikel (=aid)
					List<string> list_shop = new List<string>();

					DataReader dr = shop.db.Query("SELECT iprop,ival FROM props_artxval WHERE cartid=PADR(?,25) AND ! lDeleted", new object[] { aid });
					if (Database.HasResults(dr)) {
						while (dr.Read()) {
							// Shop rows are turned into the same "propid=valueid" form as the
							// imported entries so that the two sets can be compared as strings.
							list_shop.Add(dr.ValueString["iprop"]+"="+dr.ValueString["ival"]);
						}
					}
					Database.Close(dr);



					UniqueStringCollection list_import = new UniqueStringCollection();
					foreach (string artpropval in ArtPropMemberships[aid].Split(",".ToCharArray())) {
						if (artpropval != "") list_import.Add(artpropval);
					}
					list_shop.Sort();
					list_import.Sort();

					bool HasChanged = false;
					if (list_shop.Count != list_import.Count) HasChanged = true;
					else {
						for (int i = 0; i < list_shop.Count; i++) {
							if (list_shop[i] != list_import[i]) {
								HasChanged = true;
								break;
							}
						}
					}



					if (HasChanged) {

						// Both tables are rewritten in the same way, so they stay in step.
						shop.db.QueryScalar("UPDATE props_artxval SET ldeleted=.T.,ldirty=.T. WHERE cartid=PADR(?,25)", new object[] { aid });
						//also store in new table, because changes to the "old" content will also result in a delete in the new content table
						shop.db.QueryScalar("UPDATE props_ext_artxval SET ldeleted=.T.,ldirty=.T. WHERE cartid=PADR(?,25)", new object[] { aid });
						foreach (string artpropval in list_import) {

							// Each entry is split at its first "=". For example, "7=31" gives
							// property 7 and value 31.
							string propidstr = artpropval.Substring(0, artpropval.IndexOf("="));
							string valueidstr = artpropval.Substring(artpropval.IndexOf("=") + 1);

							int propid = Misc.StringToInt(propidstr);
							int valueid = Misc.StringToInt(valueidstr);


							shop.db.QueryScalar("INSERT INTO props_artxval (iid,cartid,iprop,ival,ldirty,ldeleted) VALUES (?,?,?,?,.T.,.F.)", new object[] { 0, aid, propid, valueid });
							shop.db.QueryScalar("INSERT INTO props_ext_artxval (iid,cartid,iprop,ival,ldirty,ldeleted) VALUES (?,?,?,?,.T.,.F.)", new object[] { 0, aid, propid, valueid });
						}
					}


				}

			}
			return true;
		}

		/// <summary>
		/// Called for each filter value of an article. It records the link in the membership
		/// dictionaries for _ImportFromBackOffice to apply, and returns true for the filter types
		/// handled here. It returns false for an empty record, and passes any other type to the
		/// base class.
		/// </summary>
		public override bool HandleFilter(Node filter, Database.FieldValueCollection fvc, string value) {

			if (fvc.Count == 0) return false;

			string CBOID = (fvc["cboid"]).ToString();


			switch (filter.GetText("@type")) {
				case "webgrouplink":
					//gather all webgrouplinks for this id

					if (!WebgroupMemberships.ContainsKey(CBOID)) WebgroupMemberships.Add(CBOID, new WebgroupMembership( ) );


					NodeList bovalues = filter.SelectNodes("bovalue");

					if (bovalues.Count > 0) {
						foreach (Node bovalue in bovalues) {
							if (bovalue.GetText("@type") == "negative") {
								int webgroupid = Misc.StringToInt(bovalue.GetText("@webgroupid"));
								// Matching is case-insensitive and ignores surrounding spaces. A
								// negative match adds ",!id", which _ImportFromBackOffice later
								// turns into an exclusion.
								if ((webgroupid > 0) && (value.ToLower().Trim() == bovalue.Text.ToLower().Trim())) {
									WebgroupMemberships[CBOID].wgs += ",!" + webgroupid;
								}
							} else {
								if (value.ToLower().Trim() == bovalue.Text.ToLower().Trim()) {
									int webgroupid = Misc.StringToInt(bovalue.GetText("@webgroupid"));
									if (webgroupid > 0) {
										WebgroupMemberships[CBOID].wgs += "," + webgroupid;
									}
								}
							}
						}
					} else {
						//no bovalues, but this article matches: add direct
						foreach (string sshopwebgroupid in value.Split(",".ToCharArray())) {
							int webgroupid = Misc.StringToInt(sshopwebgroupid);
							if (webgroupid > 0) WebgroupMemberships[CBOID].wgs += "," + webgroupid;
						}

					}
					return true;


				case "artgroup2webgroup":

					if (!WebgroupMemberships.ContainsKey(CBOID)) WebgroupMemberships.Add(CBOID, new WebgroupMembership());

					if (value.Trim().Length > 0) {

						if (Artgroup2WebgroupCache == null) {
							Artgroup2WebgroupCache = new List<Database.FieldValueCollection>();
							
							// Loaded once per import. It holds every webgroup with a non-empty,
							// comma-separated cartgroup list.
							DataReader dr = (shop.db.Query("SELECT iid,cartgroup FROM webgroups WHERE ! EMPTY(cartgroup) "));
							
							if (Database.HasResults(dr)) {
								while (dr.Read()) {
									Artgroup2WebgroupCache.Add(dr.ToFVC());
								}
							}
							Database.Close(dr);
						}
						foreach (Database.FieldValueCollection web  in Artgroup2WebgroupCache) {
							foreach (string artgrp in (web["cartgroup"]).ToString().Split(",".ToCharArray() )) {

								// The article joins every webgroup whose cartgroup list contains
								// the value, ignoring case and spaces.
								if ((artgrp.Trim() != "") && (value.Trim().ToUpper() == artgrp.Trim().ToUpper())) {
									WebgroupMemberships[CBOID].wgs += "," + (web["iid"]).ToString();
								}
							}

						}
					}
					return true;



				case "articleproperty":

					if (!WebgroupMemberships.ContainsKey(CBOID)) WebgroupMemberships.Add(CBOID, new WebgroupMembership());

					if (value.Trim().Length > 0) {

						//root webgroup holding all properties
						int rootgroupid = shop.db.GetValueInt("webgroups", "iid", "lExpandMgi=.T.", new object[] { });
						if (rootgroupid < 1) {
							rootgroupid = shop.db.newID("webgroups");
							shop.db.QueryScalar("INSERT INTO webgroups (iid,cdesc,iparent,irank,lexpandmgi,ldirty) VALUES (?,'Eigenschappen',0,?,.T.,.T.)", new object[] { rootgroupid, rootgroupid });
						}

						//webgroup for the property name
						string propertyname = filter.GetText("propertyname");
						// Name and value groups are matched by trimmed, upper-cased description
						// under their own parent, so the same value text under two different
						// properties gives two separate groups.
						int namegroupid = shop.db.GetValueInt("webgroups", "iid", "iparent=? AND UPPER(ALLTRIM(cdesc))=?", new object[] { rootgroupid, propertyname.ToUpper().Trim() });
						if (namegroupid < 1) {
							namegroupid = shop.db.newID("webgroups");
							shop.db.QueryScalar("INSERT INTO webgroups (iid,cdesc,iparent,irank,ldirty) VALUES (?,?,?,?,.T.)", new object[] { namegroupid, propertyname, rootgroupid, namegroupid });
						}

						//webgroup for the property value
						int valuegroupid = shop.db.GetValueInt("webgroups", "iid", "iparent=? AND UPPER(ALLTRIM(cdesc))=?", new object[] { namegroupid, value.ToUpper().Trim() });
						if (valuegroupid < 1) {
							valuegroupid = shop.db.newID("webgroups");
							shop.db.QueryScalar("INSERT INTO webgroups (iid,cdesc,iparent,irank,ldirty) VALUES (?,?,?,?,.T.)", new object[] { valuegroupid, value, namegroupid, valuegroupid });
						}

						WebgroupMemberships[CBOID].wgs += "," + valuegroupid;
					}
					return true;



				case "newarticleproperty":
					//same as webgrouplinks, but now webgroup is created on demand

					if (!ArtPropMemberships.ContainsKey(CBOID)) ArtPropMemberships.Add(CBOID, "");

					if (value.Trim().Length > 0) {

						string propname = filter.GetText("propertyname");
						// The cache is checked first, then the database. New rows are not added to
						// the cache, so a name created here is found again through the database
						// query on later calls.
						int propid = GetPropnameIID(propname.ToUpper().Trim());

						if (propid <= 0) {
							propid = shop.db.GetValueInt("props", "iid", "UPPER(ALLTRIM(cdesc))==?", new object[] { propname.ToUpper().Trim() });
						}
						if (propid < 1) {

							propid = shop.db.newID("props");
							shop.db.QueryScalar("INSERT INTO props (iid,cdesc,ldirty) VALUES (?,?,.T.)", new object[] { propid, propname });
						}


						int propvalid = GetPropvalIID(value.ToUpper().Trim());

						if (propvalid <= 0) {
							propvalid = shop.db.GetValueInt("props_val", "iid", "UPPER(ALLTRIM(cdesc))==?", new object[] { value.ToUpper().Trim() });
						}
						if (propvalid < 1) {

							propvalid = shop.db.newID("props_val");
							shop.db.QueryScalar("INSERT INTO props_val (iid,cdesc,ldirty) VALUES (?,?,.T.)", new object[] { propvalid, value });
						}


						// Appends "propid=valueid". Duplicates are removed later by the unique
						// collection in _ImportFromBackOffice.
						ArtPropMemberships[CBOID] += "," + propid + "=" + propvalid;
					}

					return true;



				case "clusterlink":

					//articles map (link) to MasterGroups (to parent articles), which are just like regular 
					//grouparticles but now possible to select and sell one of their childeren articles

					if (!ClusterMemberships.ContainsKey(CBOID)) ClusterMemberships.Add(CBOID, "");

					// The last non-empty value wins. An empty value still leaves an entry, which
					// the cluster step skips, so the article ends up without a parent.
					if (value.Trim().Length > 0) {
						ClusterMemberships[CBOID] = value.Trim();
					}

					return true;


				default:
					return base.HandleFilter(filter, fvc, value);

			}

		}

		/// <summary>
		/// Performs a linear search over the cached, upper-cased names and returns 0 if none
		/// matches. A stored description that differs only by surrounding spaces is missed here and
		/// found by the caller's ALLTRIM query instead.
		/// </summary>
		private int GetPropnameIID(string name) {
			if (Propnames == null) {

				Propnames = new List<Database.FieldValueCollection>();
				DataReader dr = shop.db.Query("SELECT iid, UPPER(cdesc) as d FROM props WHERE ! ldeleted ORDER BY d", new object[] { });
				if (Database.HasResults(dr)) {
					while (dr.Read()) {
						Propnames.Add(dr.ToFVC());
					}
				}
				Database.Close(dr);
			}


			foreach (Database.FieldValueCollection fvc in Propnames) if ((fvc["d"]).ToString() == name) return (int)(fvc["iid"]);
			return 0;
		}

		/// <summary>
		/// Does the same for property values, returning 0 when there is no match.
		/// </summary>
		private int GetPropvalIID(string val) {
			if (Propvals == null) {

				Propvals = new List<Database.FieldValueCollection>();
				DataReader dr = shop.db.Query("SELECT iid, UPPER(cdesc) as d FROM props_val WHERE !ldeleted ORDER BY d", new object[] { });
				if (Database.HasResults(dr)) {
					while (dr.Read()) {
						Propvals.Add(dr.ToFVC());
					}
				}
				Database.Close(dr);
			}

			foreach (Database.FieldValueCollection fvc in Propvals) if ((fvc["d"]).ToString() == val) return (int)(fvc["iid"]);
			return 0;
		}

		/// <summary>
		/// For newarticleproperty, returns the article's values for the named property, read from
		/// the configured shopfield and optionally reduced to one language, joined with commas.
		/// Empty values are skipped, so "Red", "" and "Blue" give "Red,Blue".
		/// </summary>
		public override string HandleExportFilter(Node filter, Database.FieldValueCollection fvc) {

			string value = "";

			if (filter.GetText("@type") == "newarticleproperty") {
				
				DataReader dr = shop.db.Query("SELECT props_val.* from props_val INNER JOIN props_artxval ON props_artxval.ival=props_val.iid INNER JOIN props ON props.iid=props_artxval.iprop WHERE props_artxval.cartid=? AND props.cdesc=?", new object[] { fvc["cboid"], filter.GetText("propertyname") });
				if (Database.HasResults(dr)) {
					while (dr.Read()) {

						string val = dr.ValueString[filter.GetText("shopfield")];
						if (filter.GetText("shopfield/@langcode").Length > 0 ) {
							val = Utils.FilterLanguages(val, filter.GetText("shopfield/@langcode"));
						}

						if (val.Length > 0) {
							value += "," + val;
						}


					}
					//take first ","
					if (value.Length > 0) value = value.Substring(1);
				}
				Database.Close(dr);
				return value;
			}
			return base.HandleExportFilter(filter, fvc);
		}

		/// <summary>
		/// Recomputes each article's hash from its GetArticleFVC record, after removing the hash
		/// itself, the dirty flags and the timestamps. It marks the article dirty whenever the hash
		/// changed. Because derived image and file paths are part of the record, changes to the
		/// path rules also mark articles dirty.
		/// </summary>
		protected override void SetDirtyFlagsBasedOnMD5() {

			int progress_index = 0;

			DataReader dr = shop.db.Query("SELECT iid FROM articles WHERE iid>0 ORDER BY iid");

			if (Database.HasResults(dr)) {
				while (dr.Read()) {

					Database.FieldValueCollection fvc = GetArticleFVC(dr.ValueInt[0]);
					
					// If the table has no chash or ldirty column, the whole scan stops at the
					// first article.
					if (!fvc.ContainsKey("chash") || !fvc.ContainsKey("ldirty")) break;
					progress_index++;
					
					if (fbh != null) {
						if (fbh.Abort()) {
							break;
						}
						fbh.Update(new Feedback(Feedback.Actions.IntermediateUpdate, null, -2, "Article MD5", progress_index, dr.RecordCount));
					}


					if (fvc != null) {
						string md5origin = fvc["chash"].ToString().Trim();

						fvc.Remove("chash");
						fvc.Remove("ldirty");
						fvc.Remove("ldirtybo");
						fvc.Remove("dcreated");
						fvc.Remove("dmodified");

						// The fields removed above are left out so that changes only to flags or
						// timestamps do not count as changes.
						string md5new = fvc.MD5();


						if (md5origin != md5new) {
							shop.db.QueryScalar("UPDATE " + Name + " SET ldirty=.T., chash=? WHERE iid=?", new object[] { md5new, fvc["iid"] });
						}

					}

				}
			}
			Database.Close(dr);


		}

	}
}
