/*
 * Reads a whole zip archive into a list of ZipFileInfo entries while it is being constructed. A
 * ZipInputStream walks the entries to collect names and folders, while a ZipFile over the same
 * stream supplies each entry's decompressed content. Neither reader owns the stream, so the caller
 * keeps it open and disposes of it. Entries are then queried by folder, using backslash-separated
 * folder paths.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JALRINIX.Common.DB.FileStore
{
    public class ZipInManager
    {
        private MemoryStream inStream;
        private ZipInputStream zipinStream;
        private ZipFile _zipfile;
        public ZipInManager(byte[] data, string ContentOnlyForFileExtenstions = null)
        {
            MemoryStream ms = new MemoryStream(data);
            zipinStream = new ZipInputStream(ms);
            _zipfile = new ZipFile(ms);
            // ZipFile reads the central directory at the end of the stream; seeking back to 0 lets
            // the ZipInputStream start at the first entry.
            ms.Seek(0, SeekOrigin.Begin);

            // Clearing IsStreamOwner keeps either reader from closing the shared stream.
            _zipfile.IsStreamOwner = false;
            zipinStream.IsStreamOwner = false;
            GetFileList(ContentOnlyForFileExtenstions);
        }

        public ZipInManager(Stream stream, string ContentOnlyForFileExtenstions = null)
        {
            zipinStream = new ZipInputStream(stream);
            _zipfile = new ZipFile(stream);
            stream.Seek(0, SeekOrigin.Begin);

            _zipfile.IsStreamOwner = false;
            zipinStream.IsStreamOwner = false;

            GetFileList(ContentOnlyForFileExtenstions);
        }
        private List<ZipFileInfo> ContainingFiles { get; set; }

        /// <summary>
        /// An entry named "a/b/c.txt" gives FileName "c.txt" and Folder "a\b", while a root entry
        /// "Hashes.txt" gives Folder "", which GetFilesFromFolder("") matches. Content is filled
        /// only when no filter is given or the name ends with the given suffix; otherwise it stays
        /// null.
        /// </summary>
        private void GetFileList(string ContentOnlyForFileExtenstions = null)
        {
            List<ZipFileInfo> list = new List<ZipFileInfo>();

            ZipEntry entry = null;

            while ((entry = zipinStream.GetNextEntry()) != null)
            {
                ZipFileInfo info = new ZipFileInfo();
                var pathParts = entry.Name.Split('/');

                info.FileName = pathParts.Last();
                info.Folder = string.Join("\\", pathParts.Take(pathParts.Length - 1));
                info.Entry = entry;
                list.Add(info);
            }

            foreach (var item in list)
            {
                if (item.Content == null)
                {
                    if (ContentOnlyForFileExtenstions == null ||
                        item.FileName.EndsWith(ContentOnlyForFileExtenstions))
                    {
                        var stream = _zipfile.GetInputStream(item.Entry);
                        using (var ms = new MemoryStream())
                        {
                            byte[] buf = new byte[1024 * 4];
                            StreamUtils.Copy(stream, ms, buf);

                            item.Content = ms.ToArray();

                        }
                    }
                }
            }



            ContainingFiles = list;
        }

        /// <summary>
        /// Exact string match on Folder, so subfolders must be given with backslashes, for example
        /// "a\b".
        /// </summary>
        public List<ZipFileInfo> GetFilesFromFolder(string folder = "")
        {
            return ContainingFiles.Where(n => n.Folder == folder).ToList();
        }

        /// <summary>
        /// Decompresses one entry into the caller's stream, writing from its current position.
        /// </summary>
        internal void Extract(ZipEntry zipEntry, MemoryStream msTemp)
        {
            ZipFile zf = _zipfile;
            byte[] buf = new byte[1024 * 4];
            StreamUtils.Copy(zf.GetInputStream(zipEntry), msTemp, buf);
        }
    }
}
