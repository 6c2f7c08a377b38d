using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Drawing;
using System.Net.Mail;
using System.Windows.Forms;

namespace NorteTo.Helpers
{
    /// <summary>
    /// Bestaat uit diverse functies
    /// </summary>
    public static class Misc
    {
        #region INT INTEGER PARSER
        /// <summary>
        /// Converteert een stringwaarde naar een integer
        /// </summary>
        /// <param name="s">String</param>
        /// <returns>Integer - wanneer de string geen geldige getal vertegenwoordigde is de retourwaarde 0.</returns>
        public static int StringToInt(
            string s)
        {
            int i = 0;

            // Returns 0 when s is null, empty, out of int range or not a number, so a real 0
            // cannot be told apart from a failed parse.
            int.TryParse(s, out i);

            return i;
        }
        #endregion

        #region DECIMAL INTEGER PARSER
        /// <summary>
        /// Converteert een stringwaarde naar een decimaal getal
        /// </summary>
        /// <param name="s">String</param>
        /// <returns>Decimaal getal - wanneer de string geen geldige getal vertegenwoordigde is de retourwaarde 0.</returns>
        public static decimal StringToDecimal(
            string s)
        {
            decimal d = 0;

            // Invariant culture makes '.' the decimal point whatever the machine's regional
            // settings; NumberStyles.Any also accepts thousands separators, currency symbols and
            // exponents.
            decimal.TryParse(
                s,
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out d);

            return d;
        }
        #endregion

        #region DECIMAL TO STRING
        public static string DecimalToString(decimal d)
        {
            // The en-US format is cloned because cultures from GetCultureInfo are read-only and
            // setting the group separator on them would throw.
            System.Globalization.NumberFormatInfo nfi = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.GetCultureInfo("en-US").NumberFormat.Clone();
            // With no group separator the result carries no thousands grouping, so StringToDecimal
            // can read it back.
            nfi.NumberGroupSeparator = "";

            return d.ToString(nfi);
        }
        #endregion

        #region MD5
        /// <summary>
        /// Geeft de MD5 waarde terug van de data
        /// </summary>
        public static string MD5(string data)
        {
            // create new MD5 instance
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // convert our data to bytes
            byte[] bytedata = Encoding.Default.GetBytes(data);
            // pass it to the md5 and get back out hash as a byte array
            byte[] hash = md5.ComputeHash(bytedata);
            // create a stringbuilder object to return our results
            StringBuilder sb = new StringBuilder();
            // add each byte of our hash to the string
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" gives two lowercase hex digits per byte, so the 16-byte MD5 always yields
                // 32 characters, e.g. byte 10 becomes "0a".
                sb.Append(hash[i].ToString("x2"));
            }
            // return md5 string
            return sb.ToString();
        }
        #endregion

        #region GET FILE LIST
        /// <summary>
        /// Geeft een lijst van bestanden terug die een wildcard expressie matchen
        /// Folder mag geen wildcard bevatten
        /// </summary>
        internal static List<string> GetFileList(string p)
        {
            List<string> l = new List<string>();
            
            // p must hold a backslash; with none, i is -1 and Substring(0, i) throws.
            int i = p.LastIndexOf('\\');

            System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(p.Substring(0, i));

            if (d.Exists)
            {
                // Only the part after the last backslash may hold wildcards; a missing folder
                // yields an empty list rather than an error.
                foreach (System.IO.FileInfo f in d.GetFiles(p.Substring(i + 1)))
                {
                    l.Add(f.FullName);
                }
            }
            return l;
        }
        #endregion

        #region WILD MATCH
        public static bool WildMatch(string input, string pattern)
        {
            return WildMatch(input, pattern, false);
        }

        public static bool WildMatch(string input, string pattern, bool IgnoreCase)
        {
            if (IgnoreCase)
            {
                // ToUpper uses the current culture, so case-insensitive results can vary with
                // regional settings.
                return _WildMatch(input.ToUpper(), 0, pattern.ToUpper(), 0);
            }
            return _WildMatch(input, 0, pattern, 0);
        }

        private static bool _WildMatch(string input, int i, string pattern, int p)
        {
            for (; p < pattern.Length; p++, i++)
            {
                switch (pattern[p])
                {
                    case '*':
                        while ((p < pattern.Length) && (pattern[p] == '*')) p++;
                        if (p >= pattern.Length) return true;
                        while (i < input.Length)
                        {
                            // Backtracking tries every starting position for the rest of the
                            // pattern, so many stars can cost exponential time.
                            if (_WildMatch(input, i, pattern, p)) return true;
                            i++;
                        }
                        return false;
                    // '?' needs exactly one character to be present but accepts any value.
                    case '?': if (input.Length <= i) return false; break;
                    default:
                        if (input.Length <= i) return false;
                        int a = input[i];
                        char b = pattern[p];
                        if (a != b) return false;
                        break;
                }
            }
            // The pattern ran out; it matches only when the input ran out too.
            return i >= input.Length;
        }
        #endregion

        #region IMAGE DIMENSIONS
        /// <summary>
        /// Geeft de breedte en hoogte van een afbeelding terug
        /// Wanneer het niet lukt dan is de retourwaarde Size(-1, -1)
        /// </summary>
        public static Size GetImageDimensions(string filename)
        {
            Size s = new Size(-1, -1);
            try
            {
                // Image.FromFile keeps the file locked until the image is disposed.
                Image m = Image.FromFile(filename);
                s = new Size(m.Width, m.Height);
                // If reading the size throws, the image is not disposed and the caller gets
                // Size(-1, -1).
                m.Dispose();
            }
            catch (Exception)
            {
            }
            return s;
        }
        #endregion
    }
}
