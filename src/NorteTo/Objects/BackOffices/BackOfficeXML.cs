/*
 * Imports records from an XML file. InitImport loads the document and selects record nodes with
 * the import/recordxpath expression. Each GetRecord call maps the next node to shop fields through
 * the filter definitions, where bofield is an XPath relative to the record rather than a column
 * number. A missing or unreadable file is reported both through the feedback handler and in the
 * application log. A field can take a node's outer XML, merge XML fragments from several filters,
 * collect language blocks, or concatenate text in add mode.
 */
using System;
using System.IO;
using System.Xml;
using NorteTo;
using NorteTo.Objects;
using NorteTo.Helpers;
using static NorteTo.Objects.Database;
using NorteTo.Interfaces;
using MelriNor.Xml;

namespace NorteTo.Objects.BackOffices
{
	/// <summary>
	/// Summary description for BackOfficeXML.
	/// </summary>
	public class BackOfficeXML : BackOffice
	{
		protected Document impdoc;
		protected NodeList records;
		/// <summary>
		/// Index of the next node in records that GetRecord will return.
		/// </summary>
		protected int recidx;

		#region Construction
		public BackOfficeXML(Shop shop,Table table,Node filters,IFeedbackHandler FeedbackHandler) : base(shop,table,filters,FeedbackHandler)
		{
		}
		#endregion

		#region Import
		public override bool InitImport(Node xml)
		{
			base.InitImport (xml);
			if (xml.SelectSingleNode("import")==null)
				return false;
			string file = xml.GetText("import/file");
			if (!Path.IsPathRooted(file))
				file=Utils.AddBS(shop.localsettings.DataPath)+file;
			FileInfo fi = new FileInfo(file);
			// The file name is reported as a NewSection before the existence check, so each import
			// attempt appears in a level-2 log.
			if (fbh!=null) fbh.Update(new Feedback(Feedback.Actions.NewSection,"Import",0,"Import file "+fi.FullName,0,0));
			if (!fi.Exists) 
			{
				if (fbh!=null) fbh.Update(new Feedback(Feedback.Actions.NewSection,"Import",0,"* Import file '" + fi.FullName + "' bestaat niet",0,0));
				Application.Instance.Log.Write("Import file '"+fi.FullName+"' doesn't exist");
				return false;
			}
			impdoc = new Document();
			try
			{
				impdoc.Load(file);
			}
			catch (Exception e)
			{
				// An unparsable file gives false, as a missing file does, and says why.
				if (fbh!=null) fbh.Update(new Feedback(Feedback.Actions.NewSection,"Import",0,"* Import file '" + fi.FullName + "' kan niet worden gelezen",0,0));
				Application.Instance.Log.Write("Import file '"+fi.FullName+"' can't be loaded: " + e.Message);
				return false;
			}

			string xp = xml.GetText("import/recordxpath");
			// records and RecordCount are fixed here, and GetRecord walks the nodes in document
			// order.
			records = impdoc.SelectNodes(xp);
			recidx = 0;
            RecordCount = records.Count;
			return true;
		}

		public override void CloseImport()
		{
			// Drops the document and node list after the base cleanup.
			base.CloseImport();
			records = null;
			this.impdoc = null;
		}

		public override FieldValueCollection GetRecord()
		{
			// Returns null once every selected node has been handed out.
			if(recidx >= records.Count) return null; 
			Node rn = records[recidx];
			recidx++;
			FieldValueCollection fvc = new FieldValueCollection();
			NodeList filterNodes;
			filterNodes = filterXml.SelectNodes("import/filters/filter");
			foreach (Node ni in filterNodes)
			{
				if (ni.GetText("@type")!="")
					continue;
				if (ni.GetText("@bofield")!="")
				{
					string _bofield = ni.GetText("@bofield");
					string _bovalue = ni.GetText("@bovalue").Trim().ToUpper();
					// Here @bofield is an XPath; the filter runs only when that node's text,
					// trimmed and upper-cased, equals @bovalue.
					if (rn.GetText(_bofield).Trim().ToUpper()!=_bovalue)
						continue;
				}
				string bofield = ni.GetText("bofield");
				string shopfield = ni.GetText("shopfield");
				string value = "";
				string nodevalue = ni.GetText("shopfield/@nodevalue");
				string template = ni.GetText("template");
                string stype = ni.GetText("shopfield/@type");
				string lang = ni.GetText("@bolangcode");
				if (bofield!="")
				{
					// nodevalue "xml" takes the node's whole markup instead of its text, and
					// leaves value empty when the node is absent.
					if (nodevalue=="xml")
					{
						Node bn = rn.SelectSingleNode(bofield);
						if (bn!=null)
							value = bn.OuterXml;
					}
					else
						value = rn.GetText(bofield);
					// Unlike the CSV and XLS imports, an empty value skips the template, so a
					// missing node never yields template text.
					if (value!="" && template!="") 
					{
						if (ni.GetBool("template/@xmlencode"))
							value = template.Replace("[bovalue]",MelriNor.Xml.Utils.EncodeValue(value));
						else
							value = template.Replace("[bovalue]",value);
					}
                    if (stype == "number")
                        value = value.Replace(",", ".");
					NodeList trans = ni.SelectNodes("transformations/transformation");
					if (trans.Count>0)
					{
						foreach(Node tn in trans)
						{
							string scheme = tn.GetText("@type");
							switch (scheme) 
							{
								case "replace":
									string n = tn.GetText("@needle");
									string r = tn.GetText("@replacement");
									value = value.Replace(n,r);
									break;
								case "prefix":
									value = tn.GetText("@replacement")+value;
									break;
							}
						}
					}
					// xml
					int level = shopfield.IndexOf("/");
					if (level>0)
					{
						string xpath = shopfield.Substring(level+1);
						shopfield = shopfield.Substring(0,level);
						string oldvalue="";
						if (fvc.ContainsKey(shopfield))
							oldvalue = (string)fvc[shopfield];
						if (!oldvalue.StartsWith("<xml>"))
							oldvalue="<xml></xml>";
						Document doc = new Document(oldvalue);
						Node n = doc.SelectSingleNode("xml");
						n.CreatePath(xpath).Text = value;
						value = doc.OuterXml;
					}
					//merge xml node
					if (value.StartsWith("<xml>") && fvc.ContainsKey(shopfield))
					{
						string v2 = (string)fvc[shopfield];
						if (v2.StartsWith("<xml>"))
						{
							Document xmldoc1 = new Document(v2);
							Document xmldoc2 = new Document(value);
                            if (ni.GetText("@mode") == "add")
                            {
                                foreach (Node mergeNode in xmldoc2.Root.SelectNodes("*"))
                                {
                                    xmldoc1.Root.AppendChild(xmldoc1.ImportNode(mergeNode, true));
                                }
                            }
                            else
                            {
                                xmldoc1.Root.MergeNode(xmldoc2.Root);
                            }
							value = xmldoc1.OuterXml;
						}
					}
                    //langfilter
					if (lang != "")
					{
						// The wrapped block is combined with the field's existing text through
						// AddLanguageBlock, so several languages can build up in one field.
						string oldval = "";
						if(fvc.ContainsKey(shopfield))
							oldval = fvc[shopfield].ToString();
						value = "[LC{BLOCK}][LC{"+lang+"}]"+value+"[/LC{"+lang+"}][/LC{BLOCK}]";
						value = Utils.AddLanguageBlock(oldval, value);
					}
                    // In add mode, non-XML text is concatenated onto the existing value and empty
                    // values are ignored. XML and language blocks were already merged above, so they
                    // replace the field.
                    if (ni.GetText("@mode") == "add")
                    {
                        if (value.Length>0)
                            if (value.StartsWith("<xml>") || lang != "")
                                fvc[shopfield] = value;
                            else
                               fvc[shopfield]=(fvc[shopfield]==null)?value:fvc[shopfield].ToString()+value;
                    }
                    else
					    fvc[shopfield]=value;
				}
			}
						
			// Typed filters run after all plain ones. Their value is the text at bofield, with no
			// template or condition applied, passed to Table.HandleFilter.
			foreach (Node ni in filterNodes)
			{
				if (ni.GetText("@type")=="")
					continue;
				string bofield = ni.GetText("bofield");
				string value = "";
				if(bofield != "")
					value = rn.GetText(bofield);
				table.HandleFilter(ni,fvc, value);

			}
			return fvc;
		}
		#endregion

		#region Export
		public override bool StartExport(Node xml)
		{
			return true;
		}

		public override void WriteRecord(FieldValueCollection fvc)
		{
		}

		public override void CloseExport()
		{
		}
		#endregion
	}
}
