using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows;

namespace ScanDAL
{
    /// <summary>
    /// One scanned or imported document page on its way into the TemporaryScan queue: the image
    /// bytes with their previews, the numbers read from its barcodes and its rotation.
    /// </summary>
    public class ScanData : INotifyPropertyChanged
    {
        private byte[] _imageBytes;
        private byte[] _bitmapHighRes;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int ScanId { get; set; }

        /// <summary>One of the DocumentScan.DOKUMENTTYP_* codes, e.g. "GIF" or "PDF".</summary>
        public string Typ { get; set; }

        public string Filename { get; set; }

        public byte[] ImageBytes
        {
            get => _imageBytes;
            set
            {
                _imageBytes = value;
                RaisePropertyChanged(nameof(ImageBytes));
                RaisePropertyChanged(nameof(ImageBytesDisplay));
            }
        }

        public byte[] BitmapThumb { get; set; }

        public byte[] BitmapLowRes { get; set; }

        public byte[] BitmapHighRes
        {
            get => _bitmapHighRes;
            set
            {
                _bitmapHighRes = value;
                RaisePropertyChanged(nameof(BitmapHighRes));
                RaisePropertyChanged(nameof(ImageBytesDisplay));
            }
        }

        /// <summary>
        /// The bytes to show: the document itself, or its high-resolution preview while only
        /// that is loaded.
        /// </summary>
        public byte[] ImageBytesDisplay => ImageBytes ?? BitmapHighRes;

        public string SvNr { get; set; }

        public string RezeptNr { get; set; }

        public string SgNr { get; set; }

        public string NAR { get; set; }

        public string HERNAR { get; set; }

        public int Rotation { get; set; }

        public Int32Rect Viewport { get; set; }

        public List<Barcode> lstBarcodes { get; set; }

        public DocumentScan docScan { get; set; }

        /// <summary>
        /// True for documents kept as they came (PDF, office files, text, archives, order
        /// exports), which have no previews; false for images and XPS.
        /// </summary>
        public bool IsBinaryFile()
        {
            switch (Typ)
            {
                case DocumentScan.DOKUMENTTYP_PDF:
                case DocumentScan.DOKUMENTTYP_TXT:
                case DocumentScan.DOKUMENTTYP_DOC:
                case DocumentScan.DOKUMENTTYP_DOX:
                case DocumentScan.DOKUMENTTYP_XLS:
                case DocumentScan.DOKUMENTTYP_XLSX:
                case DocumentScan.DOKUMENTTYP_ZIP:
                case DocumentScan.DOKUMENTTYP_BST:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>File extension for the type; "XLX" and "DOX" stand for xlsx and docx.</summary>
        public string GetFileExtension()
        {
            switch (Typ)
            {
                case DocumentScan.DOKUMENTTYP_XLSX:
                    return "xlsx";
                case DocumentScan.DOKUMENTTYP_DOX:
                    return "docx";
                default:
                    return Typ?.ToLower();
            }
        }

        public virtual void SetzeDokumentGueltig()
        {
        }

        public virtual void SetzeDokumentGeloescht()
        {
        }

        public virtual bool CanDelete()
        {
            return true;
        }

        public virtual void UpdateRotation(Int32 rotation)
        {
            Rotation = rotation;
        }

        public virtual void Update(byte[] bytes)
        {
            ImageBytes = bytes;
        }

        /// <summary>
        /// The image libraries need no set-up in this build: barcodes are read by managed code.
        /// </summary>
        public static void InitLibs()
        {
        }

        /// <summary>
        /// No 32-bit-only native library is loaded in this build.
        /// </summary>
        public static void InitLibsX86Only()
        {
        }

        /// <summary>
        /// Uploads the pages in list order over one connection; the n-th page gets the sort
        /// position SortIndex + n, so the pages of one call stay together in the queue.
        /// </summary>
        public static void UploadImages(List<ScanData> lstSD, string ConnectionString, int SortIndex, int QueueId, long lAliveId)
        {
            using (SqlConnection cn = new SqlConnection(ConnectionString))
            {
                cn.Open();
                for (int i = 0; i < lstSD.Count; i++)
                {
                    ScanDataAccess.UploadImage(lstSD[i], cn, QueueId, lAliveId, SortIndex + i);
                }
            }
        }
    }
}
