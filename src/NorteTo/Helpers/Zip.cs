/*
 * Writes one source file into a new zip archive as its only entry, at the highest compression
 * level. The entry is named by the bare file name and stamped with the current time.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace NorteTo.Helpers
{
    public static class Zip
    {
        /// <summary>
        /// Comprimeert een bestand met de zip compressie
        /// </summary>
        public static void CreateZipfile(string ZipFilename, string SourceFilename)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(ZipFilename)))
            {
                zip.SetLevel(9);

                byte[] buffer = new byte[4096];

                ZipEntry e = new ZipEntry(Path.GetFileName(SourceFilename));

                e.DateTime = DateTime.Now;
                zip.PutNextEntry(e);

                using (FileStream f = File.OpenRead(SourceFilename))
                {
                    int l;
                    // Copies the file in 4096-byte blocks. The final Read returns 0, and writing 0
                    // bytes adds nothing, so the loop stops after it.
                    do
                    {
                        l = f.Read(buffer, 0, buffer.Length);
                        zip.Write(buffer, 0, l);
                    }
                    while (l > 0);
                }
            }
        }
    }
}
