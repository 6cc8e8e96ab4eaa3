/*
 * Writes a zip archive at compression level 5, either to a newly created file or to a stream
 * supplied by the caller. Each file is added as a single entry under a lock on the zip stream.
 * Close must be called last, to write the central directory and release both streams.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
namespace JALRINIX.Common.DB.FileStore
{
    public class ZipManager
    {
        private Stream outStream;
        private ZipOutputStream zipoutStream;

        public ZipManager(string filename)
        {
            outStream = File.Create(filename);
            zipoutStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outStream);
            zipoutStream.SetLevel(5);
        }
        /// <summary>
        /// Close also closes and disposes this caller-supplied stream.
        /// </summary>
        public ZipManager(Stream ms)
        {
            outStream = ms;
            zipoutStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outStream);
            zipoutStream.SetLevel(5);
        }

        /// <summary>
        /// With bPreservePath the entry name is fullpath + "\" + filename, cleaned by
        /// ZipEntry.CleanName, which drops the drive and leading slashes and turns backslashes into
        /// forward slashes. Example: "C:\data" and "a.txt" give "data/a.txt" with the flag set, or
        /// "a.txt" without it.
        /// </summary>
        public void AddFile(string filename, string fullpath, bool bPreservePath=true)
        {
            lock (zipoutStream)
            {

                string strFilename;
                if (bPreservePath)
                {
                    strFilename = fullpath + "\\" + filename;
                }
                else
                {
                    strFilename = filename;
                }

                FileInfo fi = new FileInfo(fullpath + "\\" + filename);

                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(strFilename));
                entry.DateTime = fi.LastWriteTime;
                entry.Size = fi.Length;
                zipoutStream.PutNextEntry(entry);

                byte[] buf = new byte[128];
                // Both branches open the same disk path, fullpath\filename.
                using (FileStream fs = File.OpenRead(bPreservePath ? strFilename : fullpath + "\\" + filename))
                {

                    StreamUtils.Copy(fs, zipoutStream, buf);
                }
                zipoutStream.Flush();

                zipoutStream.CloseEntry();
            }
        }
        /// <summary>
        /// Entry size is set from the full length of ms but copying starts at its current position,
        /// so the caller must rewind ms to 0 first.
        /// </summary>
        public void AddFileFromStream(string filename, string fullpath, MemoryStream ms)
        {
            lock (zipoutStream)
            {

                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(fullpath + "\\" + filename));
                entry.DateTime = DateTime.Now;
                entry.Size = ms.Length;
                zipoutStream.PutNextEntry(entry);

                byte[] buf = new byte[128];
                StreamUtils.Copy(ms, zipoutStream, buf);

                zipoutStream.Flush();
                zipoutStream.CloseEntry();
            }
        }

        /// <summary>
        /// Finish writes the central directory; after this the manager cannot add entries.
        /// </summary>
        public void Close()
        {
            zipoutStream.Finish();
            zipoutStream.Close();
            zipoutStream.Dispose();

            outStream.Close();
            outStream.Dispose();
        }
    }
}
