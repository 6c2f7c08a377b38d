/*
 * Uploads dirty rows of the files table to the web service in batches. UploadModified walks each
 * dirty row: a deleted file queues a del row, and an existing file is read from disk. It may be
 * sent as resized copies, one per imagescale rule in the row's extra XML, and the original is sent
 * too unless preserve is false. SendFileData splits each byte array into base64 parts added to the
 * batch, and ResizeImageFile scales images with System.Drawing while keeping the aspect ratio.
 * Dirty flags of the collected row IDs are cleared only after the final SendBatch succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MelriNor.Xml;
using System.Text.RegularExpressions;
using NorteTo.Helpers;
using NorteTo.Interfaces;

namespace NorteTo.Objects.Tables
{
    class Files : Table
    {
        public Files(Shop shop, IFeedbackHandler FeedbackHandler)
            : base(shop, "files", FeedbackHandler)
        {
        }

        /// <summary>
        /// Returns false when a batch or file send fails; dirty flags are cleared only when every
        /// send succeeded.
        /// </summary>
        public override bool UploadModified(WSDL wsdl)
        {
            this.wsdl = wsdl;
            bool rv = true;
            // A fresh list per call; the IDs collected here are exactly the rows whose dirty flag
            // the final block clears.
            ProcessedIDs = new List<int>();
            int count = 0;
            var data = shop.db.Query("SELECT * FROM files WHERE lDirty=.T.");
            if (Database.HasResults(data))
            {
                while (data.Read())
                {
                    count++;
                    // Progress reports the 1-based row counter against the result's record count.
                    fbh.Update(new Feedback(Feedback.Actions.IntermediateUpdate, null, -1, null, count, data.RecordCount));
                    if (fbh.Abort())
                    {
                        // Aborting leaves the loop but still sends the batch built so far and
                        // clears the flags of rows already collected.
                        break;
                    }
                    // ldeleted selects the delete path, cfqfn is the local path that is read,
                    // cfilename is the name sent to the service, and mextra holds the XML with
                    // scaling and path settings.
                    bool deleted = data.ValueBool["ldeleted"];
                    string filename = data.ValueString["cfilename"];
                    string qfn = data.ValueString["cfqfn"];
                    string extra = data.ValueString["mextra"];
                    string batch = "";
                    int pos;
                    // Source paths may be stored with forward slashes; they are normalised, as is
                    // sourcebasepath below, so the prefix match between them works.
                    qfn = qfn.Replace("/", "\\");
                    string destbasepath = "";
                    MelriNor.Xml.Document extraDoc;
                    // Unparsable extra XML is replaced by an empty imagescale document, so no rule
                    // is found and the original file is sent unscaled.
                    try
                    {
                        extraDoc = new MelriNor.Xml.Document(extra);
                    }
                    catch (Exception)
                    {
                        extraDoc = new Document("<imagescale />");
                    }
                    // The destination folder comes from a destfolder attribute on the root, or
                    // else from a destbasepath child element.
                    destbasepath = extraDoc.Root.GetText("@destfolder", "");
                    if (destbasepath.Length == 0)
                    {
                        destbasepath = extraDoc.Root.GetText("destbasepath", "");
                    }
                    // The source base path is tried in three places and the first non-empty value
                    // wins. Trailing separators are trimmed so the cut below leaves relpath
                    // starting with a backslash.
                    string sourcebasepath = extraDoc.GetText(".//imagescale/sourcebasepath");
                    if (sourcebasepath == "")
                    {
                        sourcebasepath = extraDoc.GetText(".//file/@sourcebasepath");
                    }
                    if (sourcebasepath == "")
                    {
                        sourcebasepath = extraDoc.GetText(".//dirinfo/sourcebasepath");
                    }
                    sourcebasepath = sourcebasepath.Replace("/", "\\").TrimEnd('\\');
                    var relpath = "";
                    // relpath becomes the file's folder below sourcebasepath, in forward slashes
                    // with one trailing slash. For sourcebasepath C:\img and qfn
                    // C:\img\a\b\pic.jpg, the steps give "\a\b\pic.jpg", then "\a\b", then "/a/b",
                    // then "a/b/". A file outside the base path gets an empty relpath.
                    if (sourcebasepath != "")
                    {
                        // The prefix test ignores case, so stored paths differing only in letter
                        // case still match.
                        if (qfn.ToLower().StartsWith(sourcebasepath.ToLower()))
                        {
                            relpath = qfn.Substring(sourcebasepath.Length);
                            pos = relpath.LastIndexOf('\\');
                            if (pos >= 0)
                            {
                                relpath = relpath.Substring(0, pos);
                            }
                            pos = relpath.IndexOf('\\');
                            // No separator left means the file sat directly in the base folder:
                            // "\pic.jpg" is cut to "", which has no backslash.
                            if (pos < 0)
                            {
                                relpath = "";
                            }
                            relpath = relpath.Replace("\\", "/");
                            if (relpath != "")
                            {
                                if (relpath.Substring(0, 1) == "/")
                                {
                                    relpath = relpath.Substring(1);
                                }
                                if (relpath.Length == 0 || relpath.Substring(relpath.Length - 1, 1) != "/")
                                {
                                    relpath += "/";
                                }
                            }
                        }
                    }
                    // A deleted row sends only its name in a del row, without touching the disk,
                    // and is counted as processed before it is batched.
                    if (deleted)
                    {
                        batch = "<row action=\"del\">";
                        batch += "<filename>" + MelriNor.Xml.Utils.EncodeValue(filename) + "</filename>";
                        batch += "</row>";
                        ProcessedIDs.Add(data.ValueInt["iid"]);
                        // A negative AddToBatch result means a failed send. Stopping here sets rv
                        // false, so the final block clears no flag at all.
                        if (AddToBatch(batch) < 0)
                        {
                            rv = false;
                            break;
                        }
                        continue;
                    }
                    try
                    {
                        FileInfo fi = new FileInfo(qfn);
                        // A file missing on disk adds no ID, so its row stays dirty.
                        if (fi.Exists)
                        {
                            bool imageseq = false;
                            // Any imagescale rule turns on scaled copies; a preserve value of
                            // "false" suppresses the upload of the original file.
                            if (extraDoc.SelectNodes(".//imagescale/rule").Count > 0)
                            {
                                imageseq = true;
                            }
                            bool fileseq = true;
                            if (extraDoc.GetText(".//imagescale/preserve") == "false")
                            {
                                fileseq = false;
                            }
                            if (imageseq)
                            {
                                foreach (Node rule in extraDoc.SelectNodes("//imagescale/rule"))
                                {
                                    int width = rule.GetInt("width");
                                    int height = rule.GetInt("height");
                                    bool doresize = true;
                                    // With noupscale, an image smaller than the rule in both width
                                    // and height is skipped for this rule. An image larger in
                                    // either dimension is still resized.
                                    if (rule.GetAttribute("noupscale") == "true")
                                    {
                                        var size = Misc.GetImageDimensions(qfn);
                                        if ((size.Width < width) && (size.Height < height))
                                        {
                                            Application.Instance.Log.Write("Skip upscaling image [" + qfn + "] to (" + width + ", " + height + ") ");
                                            doresize = false;
                                        }
                                    }
                                    if (doresize)
                                    {
                                        FileStream fs = null;
                                        try
                                        {
                                            fs = new FileStream(qfn, FileMode.Open, System.IO.FileAccess.Read);
                                        }
                                        catch (System.Exception e)
                                        {
                                            Application.Instance.Log.Write("Failure reading image [" + qfn + "], error: " + e.Message);
                                        }
                                        // An unreadable file ends the rule loop for this file. rv
                                        // stays true, so the original upload below is still
                                        // attempted.
                                        if (fs == null)
                                        {
                                            break;
                                        }
                                        BinaryReader br = new BinaryReader(fs);
                                        byte[] imageFile = null;
                                        // When width and height are both 0, the bytes are sent
                                        // unchanged and ResizeImageFile is not called.
                                        if ((width == 0) && (height == 0))
                                        {
                                            imageFile = br.ReadBytes((int)br.BaseStream.Length);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // A resize error is logged and leaves imageFile
                                                // null, which ends the rule loop just below.
                                                imageFile = ResizeImageFile(br.ReadBytes((int)br.BaseStream.Length), width, height, shop.localsettings.JpegQuality);
                                            }
                                            catch (System.Exception e)
                                            {
                                                Application.Instance.Log.Write("Failure resizing image [" + qfn + "], error: " + e.Message);
                                            }
                                        }
                                        br.Close();
                                        fs.Close();
                                        if (imageFile == null)
                                        {
                                            break;
                                        }
                                        // set outputfilename
                                        // the rule prefix
                                        string prefix;
                                        prefix = rule.GetText("prefix");
                                        prefix = prefix.Replace("[sourcerelativepath]/", relpath);
                                        prefix = prefix.Replace("[sourcerelativepath]", relpath);
                                        string scaledfilename = filename;
                                        // Only the part of cfilename after its last backslash is
                                        // kept, so the folder comes from the prefix alone.
                                        pos = scaledfilename.LastIndexOf('\\');
                                        if (pos >= 0)
                                        {
                                            scaledfilename = prefix + scaledfilename.Substring(pos + 1);
                                        }
                                        else
                                        {
                                            scaledfilename = prefix + scaledfilename;
                                        }
                                        // Repeated until no // remains, since one Replace pass
                                        // turns /// into //.
                                        while (scaledfilename.IndexOf("//") >= 0)
                                        {
                                            scaledfilename = scaledfilename.Replace("//", "/");
                                        }
                                        scaledfilename = scaledfilename.Replace("/", "\\");
                                        // Each scaled copy is a separate upload under its own name
                                        // but with the same ctable value as the original.
                                        if (SendFileData(imageFile, scaledfilename, data.ValueString["ctable"]) < 0)
                                        {
                                            // IO Error
                                            rv = false;
                                            break;
                                        }
                                    }
                                }
                                // A failed send of a scaled image leaves the file dirty.
                                if (!rv)
                                {
                                    break;
                                }
                            }
                            if (fileseq)
                            {
                                FileStream fs = new FileStream(qfn, FileMode.Open, System.IO.FileAccess.Read);
                                BinaryReader br = new BinaryReader(fs);
                                // The original goes to relpath plus cfilename, placed under
                                // destbasepath when one is set, with runs of backslashes collapsed
                                // to one. For destbasepath images, relpath a/b/ and filename
                                // pic.jpg, the name is images\a\b\pic.jpg.
                                string finalname = relpath + filename;
                                if (destbasepath.Length > 0)
                                {
                                    finalname = destbasepath + "\\" + finalname;
                                    finalname = Regex.Replace(finalname, "\\\\+", "\\");
                                }
                                finalname = finalname.Replace("/", "\\");
                                finalname = Regex.Replace(finalname, "\\\\+", "\\");
                                int sent = SendFileData(br.ReadBytes((int)br.BaseStream.Length), finalname, data.ValueString["ctable"]);
                                br.Close();
                                fs.Close();
                                if (sent < 0)
                                {
                                    // IO Error
                                    rv = false;
                                    break;
                                }
                            }
                            // Reached only when no send for this file returned a negative result.
                            ProcessedIDs.Add(data.ValueInt["iid"]);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Any exception for a file is shown in a message box and the loop
                        // continues. That row adds no ID and stays dirty.
                        MessageBox.Show("Caught exception sending file '" + qfn + "'\n" + e.Message + "\nSource: " + e.Source + "\nStacktrace:\n" + e.StackTrace);
                    }
                }
                // After a failed send no flags are cleared: the rows of the failed batch were
                // discarded with it.
                if (rv && SendBatch())
                {
                    // Each collected ID is reset by its own UPDATE after SendBatch succeeds, and
                    // dmodified is stamped with DATETIME().
                    foreach (int id in ProcessedIDs)
                    {
                        shop.db.QueryScalar("UPDATE files SET lDirty=.F., dmodified=DATETIME() WHERE iid=?", id);
                    }
                    ProcessedIDs.Clear();
                }
                else
                {
                    // Also reached when SendBatch fails, so the method reports failure and leaves
                    // all flags set.
                    rv = false;
                }
            }
            // Closed whether or not the query returned rows.
            Database.Close(data);
            return (rv);
        }

        /// <summary>
        /// Splits data into parts of BytesPerPart bytes and adds each to the batch as an upd row
        /// with its zero-based part number, the total and base64 contents. It returns the last
        /// AddToBatch result and stops at the first negative one. Empty data gives 0 parts, adds
        /// nothing and returns 0.
        /// </summary>
        public int SendFileData(byte[] data, string filename, string tablename)
        {
            int rv = 0;
            var BytesPerPart = 333000;
            // The part size is the larger of 333000 and BatchSize / 1.25. The default BatchSize of
            // 1024 gives 819, so 333000 is used; a BatchSize of 1000000 gives 800000.
            int HigherExpected = (int)(shop.syncsettings.BatchSize / 1.25f);
            int part;
            if (HigherExpected > BytesPerPart)
            {
                BytesPerPart = HigherExpected;
            }
            part = 0;
            // Ceiling division: 700000 bytes at 333000 per part gives 2 remainder 34000, so 3
            // parts at offsets 0, 333000 and 666000, the last one 34000 bytes long.
            int totalparts = data.Length / BytesPerPart;
            if ((data.Length % BytesPerPart) > 0)
            {
                totalparts++;
            }
            while (part < totalparts)
            {
                string contents;
                int offset = part * BytesPerPart;
                int count = System.Math.Min(BytesPerPart, data.Length - offset);
                // Base64 makes each part's text about four thirds of its byte count.
                contents = Convert.ToBase64String(data, offset, count, Base64FormattingOptions.None);
                string batch = "<row action=\"upd\">";
                batch += "<filename>" + MelriNor.Xml.Utils.EncodeValue(filename) + "</filename>";
                batch += "<tablename>" + tablename + "</tablename>";
                batch += "<part>" + part + "</part>";
                batch += "<totalparts>" + totalparts + "</totalparts>";
                batch += "<contents>" + contents + "</contents>";
                batch += "</row>";
                if ((rv = AddToBatch(batch)) < 0)
                {
                    break;
                }
                part++;
            }
            return (rv);
        }

        /// <summary>
        /// Passes quality 0, which the main overload replaces by 85.
        /// </summary>
        public static byte[] ResizeImageFile(byte[] imageFile, int targetWidth, int targetHeight)
        {
            return (ResizeImageFile(imageFile, targetWidth, targetHeight, 0));
        }

        /// <summary>
        /// Returns encoded bytes scaled to fit the target while keeping the aspect ratio. It
        /// returns the input array when the size would not change, or null for an image of zero
        /// size. JPEG sources are re-encoded at the given quality; other formats are saved in their
        /// own format.
        /// </summary>
        public static byte[] ResizeImageFile(byte[] imageFile, int targetWidth, int targetHeight, int jpegquality)
        {
            if (jpegquality < 1)
            {
                jpegquality = 85;
            }
            var imgPhoto = System.Drawing.Image.FromStream(new System.IO.MemoryStream(imageFile));
            if (imgPhoto.Height == 0 || imgPhoto.Width == 0)
            {
                return (null);
            }
            // With both targets set, one is zeroed so the other alone drives the scale. For an
            // 800x600 image and target 200x100, the width is zeroed; below, the width becomes
            // 800*(100/600) truncated to 133, giving 133x100.
            if (targetWidth != 0 && targetHeight != 0)
            {
                // preserve-ratio
                if (imgPhoto.Height > imgPhoto.Width)
                {
                    if (targetHeight > targetWidth)
                    {
                        targetHeight = 0;
                    }
                    else
                    {
                        targetWidth = 0;
                    }
                }
                else
                {
                    if (targetWidth > targetHeight)
                    {
                        targetWidth = 0;
                    }
                    else
                    {
                        targetHeight = 0;
                    }
                }
            }
            // A single zero target is derived from the other by the source ratio and truncated
            // toward zero.
            if (targetHeight == 0)
            {
                targetHeight = (int)(imgPhoto.Height * ((float)targetWidth / imgPhoto.Width));
            }
            if (targetWidth == 0)
            {
                targetWidth = (int)(imgPhoto.Width * ((float)targetHeight / imgPhoto.Height));
            }
            // When the size is unchanged, the input bytes are returned without re-encoding.
            if (imgPhoto.Height == targetHeight && imgPhoto.Width == targetWidth)
            {
                imgPhoto.Dispose();
                return (imageFile);
            }
            // The bytes are decoded a second time for drawing, while imgPhoto still supplies the
            // size and raw format.
            var imgPhotox = System.Drawing.Image.FromStream(new System.IO.MemoryStream(imageFile));
            // The output is drawn into a 32-bit ARGB bitmap at 72 dpi with high-quality bicubic
            // settings.
            var bmPhoto = new System.Drawing.Bitmap(targetWidth, targetHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            bmPhoto.SetResolution(72, 72);
            var grPhoto = System.Drawing.Graphics.FromImage(bmPhoto);
            grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            grPhoto.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            // The source rectangle starts at pixel 1 and is 2 pixels narrower and shorter, so a
            // one-pixel border of the original is left out of the scaled image.
            grPhoto.DrawImage(imgPhotox, new System.Drawing.Rectangle(0, 0, targetWidth, targetHeight), 1, 1, imgPhoto.Width - 2, imgPhoto.Height - 2, System.Drawing.GraphicsUnit.Pixel);
            System.IO.MemoryStream outmem = new System.IO.MemoryStream();
            // Only JPEG sources get the quality parameter; the format is taken from the first
            // decode.
            if (imgPhoto.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
            {
                System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
                System.Drawing.Imaging.ImageCodecInfo jpgEncoder;
                System.Drawing.Imaging.EncoderParameters myEncoderParameters;
                System.Drawing.Imaging.EncoderParameter myEncoderParameter;
                jpgEncoder = GetEncoderInfo("image/jpeg");
                // Create an EncoderParameters object.
                // An EncoderParameters object has an array of EncoderParameter
                // objects. In this case, there is only one
                // EncoderParameter object in the array.
                myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                // Save the bitmap as a JPEG file with quality level jpegquality.
                myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, jpegquality);
                myEncoderParameters.Param[0] = myEncoderParameter;
                bmPhoto.Save(outmem, jpgEncoder, myEncoderParameters);
            }
            else
            {
                bmPhoto.Save(outmem, imgPhoto.RawFormat);
            }
            imgPhoto.Dispose();
            imgPhotox.Dispose();
            bmPhoto.Dispose();
            grPhoto.Dispose();
            return (outmem.ToArray());
        }

        /// <summary>
        /// Searches the installed encoders for an exact MIME string match and returns null when
        /// none matches.
        /// </summary>
        static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int j;
            System.Drawing.Imaging.ImageCodecInfo[] encoders;
            encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    return (encoders[j]);
                }
            }
            return (null);
        }
    }
}
