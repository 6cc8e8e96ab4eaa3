/*
 * Passes a document and its viewer state through a temporary XML file. Save serializes a
 * DocumentShare into a fresh temp file and returns its path, and Load reads such a file back into
 * a new object.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace ElroZo
{
    [Serializable()]
    public class DocumentShare
    {
        /// <summary>
        /// XmlSerializer writes byte arrays as base64 text, so the file is about a third larger
        /// than the raw document bytes.
        /// </summary>
        public Byte[] Data1 { get; set; }        
        public Byte[] Data2 { get; set; }
        public String strDocPath { get; set; }
        public String strDefaultPrinterName { get; set; }
        public String JobName { get; set; }
        public Int32 Rotation { get; set; }

        public Double Zoom { get; set; }
        public Int32 Mode { get; set; }
        public Double HorizontalOffset { get; set; }
        public Double VerticalOffset { get; set; }
        public Double ScrollableHeight { get; set; }
        public Double ScrollableWidth { get; set; }
        public Double ActualHeight { get; set; }
        public Double ActualWidth { get; set; }
        public int MaxPagesAcross { get; set; }
    }

    public static class DocumentShareMgr
    {
        /// <summary>
        /// Expects a file written by Save. A missing file throws FileNotFoundException, and XML
        /// that does not match throws InvalidOperationException from Deserialize.
        /// </summary>
        public static DocumentShare Load(String strFile)
        {
            DocumentShare doc = null;
            
            XmlSerializer serializer = new XmlSerializer(typeof(DocumentShare));
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are prohibited and no resolver is set, so parsing loads no external entities or
            // references.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (Stream stream = new FileStream(strFile, 
                FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    doc = (DocumentShare)serializer.Deserialize(reader);
                }
                stream.Close();
            }
            return doc;
        }

        public static String Save(DocumentShare doc)
        {
            // GetTempFileName creates an empty, uniquely named file; nothing here deletes it, so
            // the returned path is the only handle for later cleanup.
            String strFile = Path.GetTempFileName();

            XmlSerializer serializer = new XmlSerializer(typeof(DocumentShare));
            using (Stream stream = new FileStream(strFile,
                FileMode.Create, FileAccess.Write, FileShare.None))
            {
                serializer.Serialize(stream, doc);
                stream.Close();
            }
            return strFile;
        }

    }
}
