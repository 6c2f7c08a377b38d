/*
 * Static helpers for CSV value mapping, date formatting, file fingerprints, paths, XML character
 * encoding and multilingual text blocks. The CSV converters build one alternation regex from
 * mapchar settings and fill the shared Replacements list, which ReplaceMatch reads by group number
 * during the same Replace call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using MelriNor.Xml;
 
namespace NorteTo.Objects
{
	public static class Utils
	{
		
		/// <summary>
		/// Each mapchar adds one group and one Replacements entry at the same index; "[crlf]" adds
		/// two, CR mapped to nothing and LF to dstvalue, so CRLF becomes one dstvalue. Substring(1)
		/// drops the leading "|".
		/// </summary>
		public static string ValueToCSV(string value, Node settings)
		{
			Replacements = new System.Collections.Generic.List<string>();

			// Vervang CSV speciale waardes
			string enc = settings.GetText("encloser");
			string find = "";
			foreach (Node n in settings.SelectNodes("mapchars/mapchar"))
			{
				string src = n.GetText("@srcvalue");
				if (src == "[crlf]")
				{
					find += "|(\\r)|(\\n)";
					Replacements.Add("");
					Replacements.Add(n.GetText("@dstvalue"));
				}
				else if (src == "\\t")
				{
					find += "|(\\t)";
					Replacements.Add(n.GetText("@dstvalue"));
				}
				else
				{
					find += "|(" + Regex.Escape(src) + ")";
					Replacements.Add(n.GetText("@dstvalue"));
				}
			}

			if (Replacements.Count > 0)
			{
				Regex r = new Regex(find.Substring(1));
				value = r.Replace(value, new MatchEvaluator(ReplaceMatch));
			}

			if (enc != "")
				return enc + value + enc;
			return value;
		}

		/// <summary>
		/// Reverses ValueToCSV: strips the encloser, then turns each dstvalue back into its
		/// srcvalue.
		/// </summary>
		public static string CSVToValue(string value, Node settings)
		{
			Replacements = new System.Collections.Generic.List<string>();
			
			// Haal encapsulator weg
			string enc = settings.GetText("encloser");
			if (enc != "")
			{
				if (value.StartsWith(enc))
					value = value.Substring(enc.Length);
				if (value.EndsWith(enc))
					value = value.Substring(0, value.Length - enc.Length);
			}

			// Vervang CSV speciale waardes
			string find = "";
			foreach (Node n in settings.SelectNodes("mapchars/mapchar"))
			{
				string src = n.GetText("@srcvalue");
				if (src == "[crlf]")
					src = "\r\n";
				else if (src == "\\t")
					src = "\t";
				find += "|(" + Regex.Escape(n.GetText("@dstvalue")) + ")";
				Replacements.Add(src);
			}

			if (Replacements.Count > 0)
			{
				Regex r = new Regex(find.Substring(1));
				value = r.Replace(value, new MatchEvaluator(ReplaceMatch));
			}

			return value;
		}

		static System.Collections.Generic.List<string> Replacements;
		/// <summary>
		/// Each alternative has exactly one group, so in "(\r)|(\n)|(;)" a ";" succeeds in group 3
		/// and gets Replacements[2].
		/// </summary>
		static string ReplaceMatch(Match m)
		{
			for (int i = 1; i < m.Groups.Count; i++)
			{
				if (m.Groups[i].Success)
					return Replacements[i-1];
			}
			return m.Value;
		}

		public static string FormatDateTime(DateTime dt, string format)
		{
			if (format == null || format == "")
				format = "YYYY-MM-DDThh:mm:ss";
			
			// Longer tokens are replaced first so YYYY and hh are not split; at 7:05:09 "h:mm"
			// gives "7:05".
			return
				format.Replace("YYYY", dt.Year.ToString("0000"))
				.Replace("YY", (dt.Year-2000).ToString("00"))
				.Replace("MM", dt.Month.ToString("00"))
				.Replace("DD", dt.Day.ToString("00"))
					.Replace("hh", dt.Hour.ToString("00")).Replace("h", dt.Hour.ToString())
					.Replace("mm", dt.Minute.ToString("00")).Replace("m", dt.Minute.ToString())
					.Replace("ss", dt.Second.ToString("00")).Replace("s", dt.Second.ToString());
		}

		/// <summary>
		/// MD5 over size, UTC write time and lowercase path, not contents; a missing file or
		/// invalid path gives "-doesnotexist-".
		/// </summary>
		public static string GetFileHash(string filename)
		{
			FileInfo fi;
			try
			{
				fi = new FileInfo(filename);
			}
			catch (Exception) { return "-doesnotexist-"; }

			if (fi.Exists)
			{
				string s = fi.Length + "/";
				s += fi.LastWriteTimeUtc + "/";
				s += filename.ToLower();

				byte[] bytes = System.Text.Encoding.Default.GetBytes(s);
				byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(bytes);

				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				for (int i = 0; i < hash.Length; i++)
					sb.Append(hash[i].ToString("x2"));

				s = sb.ToString();
				return s;
			}
			return "-doesnotexist-";
		}

		public static string AddBS(string path)
		{
			return path + (path.EndsWith("\\") ? "" : "\\");
		}

		public static string EncodeNonASCIIXml(string data)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(data.Length);
			// A high surrogate waits for the next low one; a low surrogate before any high one
			// makes ConvertToUtf32 throw.
			char high = '\0';
			foreach (char c in data)
			{
				int n = c;
				// Characters below 9 are dropped. Anything from 128 up becomes a decimal character
				// reference, e.g. 'é' becomes "&#233;"; a surrogate pair becomes one reference.
				if (n >= 9 && n < 128)
					sb.Append(c);
				else if (char.IsHighSurrogate(c))
					high = c;
				else if (char.IsLowSurrogate(c))
					sb.Append("&#" + char.ConvertToUtf32(high, c).ToString() + ";");
				else if (n >= 9)
					sb.Append("&#" + n.ToString() + ";");
			}
			return sb.ToString();
		}

		public static string FilterLanguages(string text, string langcode)
		{
			string s = text;
			if (!text.StartsWith("[LC{BLOCK}]"))
				return s;
			
			int lcblk_start = text.IndexOf("[LC{BLOCK}]");
			int lcblk_end = text.IndexOf("[/LC{BLOCK}]");
			int lctag_start = text.IndexOf("[LC{" + langcode + "}]");
			int lctag_end = text.IndexOf("[/LC{" + langcode + "}]");

			if (lctag_start < 1 || lctag_start < lcblk_start)
				return ""; // tekst heeft block er omheen en de gevraagde code stond er niet in
			if (lctag_end < 1 || lctag_end > lcblk_end)
				return ""; // closing tag miste, of oude closing tag eindigend na block

			// 8 is the length of a two-letter opening tag: in
			// "[LC{BLOCK}][LC{NL}]Hallo[/LC{NL}][/LC{BLOCK}]" the text spans 19 to 24, giving
			// "Hallo".
			s = text.Substring(lctag_start + 8, lctag_end - (lctag_start + 8));
			
			return s;
		}

		public static string AddLanguageBlock(string srctext, string newtext)
		{
			Regex r = new Regex(@"\[LC\{BLOCK\}\](\[LC\{[A-Z][A-Z]\}\])(.*?)(\[/LC\{[A-Z][A-Z]\}\])\[/LC\{BLOCK\}\]", RegexOptions.Singleline);

			Match m = r.Match(newtext);
			if (m.Success)
			{
				// An existing section for that language gets the new text added after its current
				// text; otherwise the section goes before the block end, or newtext is appended.
				if (srctext.IndexOf(m.Groups[3].Value) >= 0)
					srctext = srctext.Replace(m.Groups[3].Value, m.Groups[2].Value + m.Groups[3].Value);
				else if (srctext.IndexOf("[/LC{BLOCK}]") >= 0)
					srctext = srctext.Replace("[/LC{BLOCK}]", m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + "[/LC{BLOCK}]");
				else
					srctext = srctext + newtext;
			}

			return srctext;
		}

		public static string RemoveAllLanguageTags(string data)
		{
			// Keeps every language's text, so two sections "Hallo" and "Hi" become "HalloHi".
			data = Regex.Replace(data, @"\[/?LC\{BLOCK\}\]", "");
			data = Regex.Replace(data, @"\[/?LC\{\w+\}\]", "");
			return data.Trim();
		}

		
	}
}
