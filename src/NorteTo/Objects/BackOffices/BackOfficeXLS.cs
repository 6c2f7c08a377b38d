/*
 * Imports rows from the first sheet of an Excel workbook read through CSharpJExcel, and maps cells
 * to shop fields with the same XML filter rules as the delimited-text import. InitImport opens the
 * workbook and places a row cursor so that the first GetRecord call lands on the first row after
 * the header. Each GetRecord call advances the cursor, can skip rows until a criterium column
 * matches, and returns null once the sheet runs out. Numeric cells are turned into
 * invariant-culture text; other cells use their contents.
 */
using System;
using System.IO;
using NorteTo;
using NorteTo.Objects;
using NorteTo.Helpers;
using System.Collections.Generic;
using static NorteTo.Objects.Database;
using NorteTo.Interfaces;
using MelriNor.Xml;
using CSharpJExcel.Jxl;
using CSharpJExcel.Jxl.Read.Biff;

namespace NorteTo.Objects.BackOffices
{
	/// <summary>
	/// Summary description for BackOfficeXLS.
	/// </summary>
	public class BackOfficeXLS : BackOffice
	{
		private Sheet[] sheets;
		private Sheet activesheet;
		private Workbook wb;
		private Node Criteria;
		/// <summary>
		/// Zero-based index of the last row read; GetRecord increments it before reading.
		/// </summary>
		private int currentrecord=0;

		#region Construction
		public BackOfficeXLS(Shop shop,Table table,Node filters,IFeedbackHandler FeedbackHandler) : base(shop,table,filters,FeedbackHandler)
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
			if (!fi.Exists)
				return false;
			int header= xml.GetInt("import/header");
			wb = Workbook.getWorkbook(fi);
			sheets = wb.getSheets();
			// Only the first sheet is read; any other sheets are ignored.
			activesheet = sheets[0];
			// One below the header count, so the first increment lands on the first data row.
			// Example: header 1 gives 0 here, and the first read is row 1.
			currentrecord = header-1;
			Criteria = xml.SelectSingleNode("import/criteria");
			return true;
		}

		public override void CloseImport()
		{
			wb.close();
			wb=null;
		}

		public override FieldValueCollection GetRecord()
		{
			List<string> record;
			Node criteria=null;
			if (Criteria!=null)
				criteria = Criteria.SelectSingleNode("criterium");
			do
			{
				currentrecord++;
				// Returns null once the cursor reaches the sheet's row count, also in the middle
				// of a criterium scan.
				if (currentrecord>=activesheet.getRows())
					return null;
				record = new List<string>();
				for (int i=0; i<activesheet.getColumns(); i++)
				{
                    Cell c = activesheet.getCell(i, currentrecord);
					// Reading stops at the first null cell, so a record can be shorter than
					// getColumns, and later column indexes then fall outside it.
					if (c==null) break;
                    // Number cells use the raw double in invariant culture, so 3.5 becomes "3.5"
                    // whatever the cell's display format.
                    if (c is NumberRecord)
                        record.Add(((NumberRecord)c).getValue().ToString(System.Globalization.CultureInfo.InvariantCulture));
                    else if (c is RKRecord)
                        record.Add(((RKRecord)c).getValue().ToString(System.Globalization.CultureInfo.InvariantCulture));
                    else
                        record.Add(c.getContents());
				}
				if (criteria==null) break; 
				int bofield = criteria.GetInt("bofield");
				string v = criteria.GetText("value");
				// The criterium match is exact and case-sensitive; a row that fails it is
				// discarded and the loop reads the next row.
				if (bofield>=0 && record.Count>bofield && record[bofield]==v)
					break;
			} while (true);
			FieldValueCollection fvc = new FieldValueCollection();
			NodeList filterNodes;
			filterNodes = filterXml.SelectNodes("import/filters/filter");
			// The mapping mirrors the CSV import, except that cell text is used as is, with no
			// field decoding.
			foreach (Node ni in filterNodes)
			{
				if (ni.GetText("@type")!="")
					continue;
				if (ni.GetText("@bofield")!="")
				{
					int _bofield = ni.GetInt("@bofield");
					string _bovalue = ni.GetText("@bovalue").Trim().ToUpper();
					// The @bovalue condition is not tested when the row has no such cell.
					if (_bofield<record.Count && record[_bofield].Trim().ToUpper()!=_bovalue)
						continue;
				}
				int bofield = ni.GetInt("bofield");
				string shopfield = ni.GetText("shopfield");
				string template = ni.GetText("template");
				string value = "";
                string stype = ni.GetText("shopfield/@type");
				if (bofield>=0 && bofield<record.Count)
				{
					value = record[bofield];
					if (template!="") 
					{
						if (ni.GetBool("template/@xmlencode"))
							value = template.Replace("[bovalue]",MelriNor.Xml.Utils.EncodeValue(value));
						else
							value = template.Replace("[bovalue]",value);
					}
                    // Commas become dots after the template, so commas in the template are
                    // converted as well.
                    if (stype == "number")
                        value = value.Replace(",", ".");
					int lf = ni.GetInt("@bolangfield");
					string lang = ni.GetText("@bolangcode");
					// A language column beyond the row's last cell leaves @bolangcode in force.
					if (lf > 0 && lf < record.Count)
						lang = record[lf].Trim().ToUpper();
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
					// Without a language, appendvalue joins the new value to the earlier one with
					// @separator, which defaults to a space.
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
					// A slash in shopfield builds XML inside the field named before the slash,
					// reusing an existing <xml> value.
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
					// Overwrites any earlier value for this field unless appendvalue carried it
					// into value.
					fvc[shopfield] = value;
				}
			}
						
			foreach (Node ni in filterNodes)
			{
				if (ni.GetText("@type")=="")
					continue;
				if (ni.GetText("@bofield")!="")
				{
					int _bofield = ni.GetInt("@bofield");
					string _bovalue = ni.GetText("@bovalue").Trim().ToUpper();
					if (_bofield<record.Count && record[_bofield].Trim().ToUpper()!=_bovalue)
						continue;
				}
				int bofield = ni.GetInt("bofield");
				string template = ni.GetText("template");
				string value = "";
				if (bofield>=0 && bofield<record.Count)
				{
					value = record[bofield];
					if (template!="") 
						value = template.Replace("[bovalue]",value);
				}
				// Typed filters run after every plain filter has filled fvc; the raw, templated
				// cell value goes to Table.HandleFilter.
				table.HandleFilter(ni,fvc,value);

			}
			return fvc;
		}
		#endregion
	}
}
