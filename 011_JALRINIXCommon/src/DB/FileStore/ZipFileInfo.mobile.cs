/*
 * One zip entry as listed by ZipInManager: file name, folder path, raw entry and, optionally, its
 * unpacked bytes.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace JALRINIX.Common.DB.FileStore
{
    public class ZipFileInfo
    {
        public string FileName { get; set; }
        public string Folder { get; set; }
        public ZipEntry Entry { get; set; }
        public byte[] Content { get; set; }
    }
}
