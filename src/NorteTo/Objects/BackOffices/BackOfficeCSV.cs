/*
 * Reads and writes delimited text files for a shop's backoffice import and export, driven by XML
 * filter definitions. InitImport opens the file and skips header lines. Each GetRecord call then
 * reads one line, can skip lines until a criterium column matches, and splits the line into fields
 * with a configurable regex. It maps the fields to shop fields in two passes over the filters.
 * StartExport appends to a file and writes a title row only for a new or empty file, and each
 * WriteRecord call writes one line. The reader and writer live in fields between the init, record
 * and close calls.
 */
using System;
using System.IO;
using System.Text;
using NorteTo;
using NorteTo.Objects;
using NorteTo.Helpers;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using static NorteTo.Objects.Database;
using NorteTo.Interfaces;
using MelriNor.Xml;
using NorveVo;

namespace NorteTo.Objects.BackOffices
{
	/// <summary>
	/// Summary description for BackOfficeCSV.
	/// </summary>
	public class BackOfficeCSV : BackOffice
	{
		/// <summary>
		/// Open from InitImport until CloseImport; GetRecord and GetCurrentPosition read from it.
		/// </summary>
		protected StreamReader sr;
		/// <summary>
		/// The import criteria element, or null; GetRecord uses only its first criterium child.
		/// </summary>
		private Node Criteria;
        private StreamWriter sw;

        /// <summary>
        /// Byte length of the import file, or -1 until InitImport finds the file.
        /// </summary>
        private int filesize = -1;

		#region Construction
		public BackOfficeCSV(Shop shop,Table table,Node filters,IFeedbackHandler FeedbackHandler) : base(shop,table,filters,FeedbackHandler)
		{
		}
		#endregion

		#region Import
		/// <summary>
		/// Returns false when there is no import element or the file does not exist. A relative
		/// file name is resolved against the shop's DataPath.
		/// </summary>
		public override bool InitImport(Node xml)
		{
			base.InitImport (xml);
			if (xml.SelectSingleNode("import")==null)
				return false;
			string file = xml.GetText("import/file");
			if (!Path.IsPathRooted(file))
				file=Utils.AddBS(shop.localsettings.DataPath)+file;
			FileInfo fi = new FileInfo(file);
			if (!fi.Exists)
				return false;
            filesize = (int)fi.Length;
            /*inlezen met behulp van Default encoding, ASCII creëert fouten*/
            sr = new StreamReader(file, Encoding.Default);
			// Counts the lines discarded before the first record; zero or a negative number skips
			// nothing.
			int header= xml.GetInt("import/header");
			while (header>0)
            {
				header--;
				sr.ReadLine();
			}
			Criteria = xml.SelectSingleNode("import/criteria");
			return true;
		}

		public override void CloseImport()
		{
			sr.Close();
			sr=null;
		}

		/// <summary>
		/// Returns null at end of file, including when the criterium scan runs off the end. Throws
		/// when the backoffice filter has no fieldencoding.
		/// </summary>
		public override FieldValueCollection GetRecord()
		{
			if (sr.EndOfStream)
				return null;
			Node fe = BOFilters.SelectSingleNode("import").FindNode("fieldencoding");
			if (fe==null) throw new Exception("Fieldencoding not defined in backoffice filter");
			// Each regex match is one field. The default pattern matches only double-quoted text,
			// so unquoted columns need their own regex in fieldencoding.
			Regex CSVRegex = new Regex(fe.GetText("regex","\"[^\"]*\""));
			string line = sr.ReadLine();
			MatchCollection mc;
			if (Criteria!=null)
			{
				Node cn = Criteria.SelectSingleNode("criterium");
				if (cn!=null)
				{
					int c = cn.GetInt("bofield");
					string v = cn.GetText("value");
					// With bofield at 0 or above, lines are read until column c decodes to exactly
					// value. This comparison is case-sensitive and untrimmed, unlike the @bovalue
					// checks further down.
					if (c>=0)
						while(true)
						{
							mc = CSVRegex.Matches(line);
							if  (mc.Count>c && Utils.CSVToValue(mc[c].Value,fe)==v)
								break;
							if (sr.EndOfStream)
								return null;
							line = sr.ReadLine();
						}
				}
			}
			FieldValueCollection fvc = new FieldValueCollection();
			List<string> fields = new List<string>();

			int lastindex = 0;
			for (Match m = CSVRegex.Match(line);m.Success;m=m.NextMatch())
			{
				// Drops a zero-length match at the spot where the previous field ended, so a
				// pattern that can match empty text adds no extra field after each real one.
				// Example: after "a" at 0-3 sets lastindex to 3, an empty match at index 3 is
				// skipped.
				if (m.Length!=0 || m.Index!=lastindex)
				{
					fields.Add(m.Value.Trim());
					lastindex = m.Index + m.Length;
				}
			}
			NodeList filterNodes;
			filterNodes = filterXml.SelectNodes("import/filters/filter");
			// The first pass handles plain filters (no @type) and fills fvc. Typed filters wait
			// for the second pass so that HandleFilter receives the mapped fields.
			foreach (Node ni in filterNodes)
			{
				if (ni.GetText("@type")!="")
					continue;
				// @bofield with @bovalue makes the filter conditional on a column, compared
				// trimmed and upper-cased. When the line is too short for that column, the test is
				// skipped and the filter applies.
				if (ni.GetText("@bofield")!="")
				{
					int _bofield = ni.GetInt("@bofield");
					string _bovalue = ni.GetText("@bovalue").Trim().ToUpper();
					if (_bofield<fields.Count && Utils.CSVToValue(fields[_bofield],fe).Trim().ToUpper()!=_bovalue)
						continue;
				}
				// The bofield element is the source column. An index outside the line leaves the
				// shop field absent from fvc rather than empty.
				int bofield = ni.GetInt("bofield");
				string shopfield = ni.GetText("shopfield");
				string template = ni.GetText("template");
                string value = "";
                string stype = ni.GetText("shopfield/@type");
				if (bofield>=0 && bofield<fields.Count)
				{
					value = Utils.CSVToValue(fields[bofield],fe);
					// [bovalue] in the template is replaced by the decoded column, which is
					// XML-encoded first when template/@xmlencode is true.
					if (template!="") 
					{
						if (ni.GetBool("template/@xmlencode"))
							value = template.Replace("[bovalue]",MelriNor.Xml.Utils.EncodeValue(value));
						else
							value = template.Replace("[bovalue]",value);
					}
                    // Commas become dots after the template is applied, so commas in the template
                    // text change too.
                    if (stype == "number")
                        value = value.Replace(",", ".");
					int lf = ni.GetInt("@bolangfield");
					string lang = ni.GetText("@bolangcode");
					// A positive @bolangfield takes the language code from that column and
					// overrides @bolangcode where the line has that column. Column 0 can never be used
					// for this.
					if (lf > 0 && lf < fields.Count)
						lang = Utils.CSVToValue(fields[lf], fe).Trim().ToUpper();
					// A non-empty language works in one of two ways. With @bolangfilter, the value
					// is kept only for that language and no language block is added. Otherwise,
					// with appendvalue, the value is joined to the previous value narrowed to that
					// language by FilterLanguages.
					if (lang != "")
					{
						string filterlang = ni.GetText("@bolangfilter");
						if(filterlang != "")
						{
							if (filterlang != lang) value = "";
							lang = "";
						}
						else if (lang != "" && ni.GetBool("shopfield/@appendvalue"))
						{
							string prevvalue = "";
							if (fvc.ContainsKey(shopfield))
								prevvalue = (string)fvc[shopfield];
							prevvalue = Utils.FilterLanguages(prevvalue, lang);
							if (prevvalue.Length > 0) prevvalue += ni.GetText("shopfield/@separator", " ");
							prevvalue += value;
							value = prevvalue;
						}
					}
					// Without a language, appendvalue joins the new value to the previous one
					// using @separator, which defaults to a space. Example: previous "Red" and
					// value "Large" give "Red Large".
					if (lang == "" && ni.GetBool("shopfield/@appendvalue"))
					{
						string prevvalue = "";
						if (fvc.ContainsKey(shopfield))
							prevvalue = (string)fvc[shopfield];
						if (prevvalue.Length > 0) prevvalue += ni.GetText("shopfield/@separator", " ");
						prevvalue += value;
						value = prevvalue;
					}
					NodeList trans = ni.SelectNodes("transformations/transformation");
					if (trans.Count>0)
					{
						// Transformations run in document order on the already appended value;
						// types other than replace and prefix are ignored.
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
					// A shopfield such as "specs/color" stores into field specs as XML. The
					// existing value is reused if it starts with <xml>; otherwise a new
					// <xml></xml> is started, and the path color is created in it. Example: "red"
					// yields <xml><color>red</color></xml>.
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
                    //langfilter
					if (lang != "")
						value = "[LC{BLOCK}][LC{" + lang + "}]" + value + "[/LC{" + lang + "}][/LC{BLOCK}]";
					// The language wrapper is added after the XML is built, so the whole XML text
					// sits inside the block. The assignment replaces any earlier value of the
					// field.
					fvc[shopfield] = value;
				}
			}
						
			// Typed filters do not write fvc here. Table.HandleFilter receives the filter, the
			// record mapped so far and the decoded, templated column value.
			foreach (Node ni in filterNodes)
			{
				if (ni.GetText("@type")=="")
					continue;
				if (ni.GetText("@bofield")!="")
				{
					int _bofield = ni.GetInt("@bofield");
					string _bovalue = ni.GetText("@bovalue").Trim().ToUpper();
					if (_bofield<fields.Count && Utils.CSVToValue(fields[_bofield],fe).Trim().ToUpper()!=_bovalue)
						continue;
				}
				int bofield = ni.GetInt("bofield");
				string template = ni.GetText("template");
				string value = "";
				if (bofield>=0 && bofield<fields.Count)
				{
					value = Utils.CSVToValue(fields[bofield],fe);
					if (template!="") 
						value = template.Replace("[bovalue]",value);
				}
				table.HandleFilter(ni,fvc,value);

			}
			return fvc;
		}
		#endregion

		public override int GetFileSize()
		{
            return filesize;
		}

		/// <summary>
		/// Byte position of the underlying stream, which can be ahead of the last line returned
		/// because StreamReader reads in buffered blocks; -1 when no import is open.
		/// </summary>
		public override int GetCurrentPosition()
		{
			if (sr!=null)
				return (int)sr.BaseStream.Position;
			else
				return -1;
		}

		#region Export
		/// <summary>
		/// Opens the export file for appending; a relative name is resolved against DataPath.
		/// </summary>
		public override bool StartExport(Node xml)
		{
			base.StartExport (xml);
			string file = currentExportNode.GetText("file");
			if (!Path.IsPathRooted(file))
				file=Utils.AddBS(shop.localsettings.DataPath)+file;
			FileInfo fi = new FileInfo(file);
			sw = new StreamWriter(file,true,Encoding.Default);
			// The title row is written only for a missing or empty file, so repeated exports add
			// data beneath a single header.
			if (!fi.Exists || fi.Length==0)
			{
				string enc = "\"";
				Node en = currentExportNode.SelectSingleNode("fieldencoding/encloser");
				if (en!=null)
					enc = en.Text;
				string fieldsep = "\t";
				if (currentExportNode!=null)
				{
					Node fe = currentExportNode.FindNode("fieldencoding");
					if (fe!=null)
						fieldsep = fe.GetText("separator","\t").Replace("\\t","\t"); 
				}
				string sout="";
				NodeList nl = currentExportNode.SelectNodes("filters/filter");
				foreach (Node ni in nl)
				{
					sout += fieldsep;
					sout += enc;
					// Each title is shopfield/@title, falling back to the shopfield text, and is
					// wrapped in the encloser (a double quote by default) without escaping.
					sout += ni.GetText("shopfield/@title",ni.GetText("shopfield"));
					sout += enc;
				}
				// Every title was prefixed with the separator, so the first one is cut off here.
				// Example: titles A and B with a tab give "A"<tab>"B".
				sw.WriteLine(sout.Substring(fieldsep.Length));
			}
			return true;
		}

		/// <summary>
		/// Writes one line with one column per export filter, in filter order. Throws when
		/// fieldencoding is absent.
		/// </summary>
		public override void WriteRecord(FieldValueCollection fvc)
		{
			string r="";
			Node fe = currentExportNode.FindNode("fieldencoding");
			if (fe==null) throw new Exception("Fieldencoding not defined in backoffice filter");
			
			UpdateFieldtypes(fvc);

			NodeList nl = currentExportNode.SelectNodes("filters/filter");
			string dateformat = fe.GetText("dateformat","YYYY-MM-DDThh:mm:ss");
			bool first = true;
			foreach (Node ni in nl)
			{
				if (!first) 
                    r += fe.GetText("separator","\t").Replace("\\t","\t");
				first=false;
                
                string value="";
				string shopfield = ni.GetText("shopfield");
                string xpath = "";
                // A shopfield such as "specs/color" reads field specs, parses it as XML and
                // selects xml/color; unparsable XML gives an empty column.
                if (shopfield.Contains("/"))
                {
                    int level = shopfield.IndexOf('/');
                    xpath = "xml" + shopfield.Substring(level);
                    shopfield = shopfield.Substring(0,level);
                }
                if (fvc.ContainsKey(shopfield))
                {
                    value = fvc[shopfield].ToString();
                    if (xpath.Length > 0)
                    {
                        try
                        {
                            Document doc = new Document(value);
                            value = doc.GetText(xpath);
                        }
                        catch (Exception)
                        {
                            value = "";
                        }
                    }
                    else
                        if (fvc[shopfield] is decimal)
                        {
                            // Decimals are formatted with the invariant culture, so the decimal
                            // mark is always a dot.
                            try
                            {
                                value = ((decimal)fvc[shopfield]).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch (Exception)
                            {

                            }
                        }
                }
                    
                // @langcode keeps only that language's text from a multi-language value.
                if (ni.GetText("shopfield/@langcode").Length > 0)
                    value = Utils.FilterLanguages(value, ni.GetText("shopfield/@langcode"));   

                switch (ni.GetText("shopfield/@type"))
                {   
                    case "date":                        
                        // Dates are parsed from XML date text and written using
                        // fieldencoding/dateformat, which defaults to YYYY-MM-DDThh:mm:ss.
                        value = Utils.FormatDateTime(MelriNor.Xml.Utils.XmlDateToDateTime(value), dateformat);
                        break;
                    case "number":
                        value = value.Replace(',','.');
                        break;
                }

                // For fields absent from the record, the column value comes from
                // Table.HandleExportFilter. Present fields use the value shaped above. Both go
                // through ValueToCSV.
                if (fvc.ContainsKey(shopfield))
                    r += Utils.ValueToCSV(value, fe);
                else
                {
                    value = table.HandleExportFilter(ni, fvc);
                    r += Utils.ValueToCSV(value, fe);
                }
			}
			sw.WriteLine(r);
		}

		public override void CloseExport()
		{
			sw.Close();
		}
		#endregion
	}
}
