using System;

namespace ScanDAL
{
    /// <summary>
    /// One row of the TemporaryScan queue as read back by the client.
    /// </summary>
    public class DTemporaryScan
    {
        public Int32 TemporaryScanId { get; set; }

        public Int32 SortOrderId { get; set; }

        public string Typ { get; set; }

        public string SVNummer { get; set; }

        public string RezeptNummer { get; set; }

        public string VignetteNummer { get; set; }

        public string NAR { get; set; }

        public string HERNAR { get; set; }

        public Int32 Rotation { get; set; }

        public Byte[] Data { get; set; }

        public Byte[] DataLowRes { get; set; }

        public Byte[] DataHighRes { get; set; }
    }
}
