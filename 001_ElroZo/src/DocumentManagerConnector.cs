/*
 * Holds shared configuration and host-supplied callbacks for the document code. The static
 * properties are global: ConnStr is the connection string every DocumentManager database call
 * opens, and IsRegistered is copied into new XPS documents. The instance properties are delegates
 * the host fills in. DocumentManager.AddDocument calls GetIDokument to create a record and
 * AddToDokument to hand it over, so both must be set before that call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.Data.SqlClient;
using System.Windows.Threading;
using System.Windows.Xps.Serialization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Documents;
using QUAVABEX.Threading;

namespace ElroZo
{
    public class DocumentManagerConnector
    {
        public static String ScanExe { get; set; }
        public static String ConnStr { get; set; }
        public static Boolean UebungsModus { get; set; }
        public static Boolean IsRegistered { get; set; }

        public dlgGetIDokument GetIDokument { get; set; }
        public dlgGetDokumentQueueChangeSet GetDokumentQueueChangeset { get; set; }
        public dlgGetDocumentQueue GetDocumentQueue { get; set; }
        public dlgGetDocumentQueueOrderOnly GetDokumentQueueOrderOnly { get; set; }
        public dlgRemoveTemporaryDokument RemoveTemporaryDocument { get; set; }
        public dlgRemoveAllTemporaryDocument RemoveAllTemporaryDocument { get; set; }
        public dlgAddToDokument AddToDokument { get; set; }
        public dlgReorderQueue ReorderQueue { get; set; }
        public dlgUploadImage UploadImage { get; set; }
        public dlgUpdateImagePosition UpdateImagePosition { get; set; }

        /// <summary>
        /// The delegate types below only fix signatures; what they do comes from whatever the host
        /// assigns.
        /// </summary>
        public delegate List<ScanDAL.DTemporaryScan> dlgGetDocumentQueue(int iQueue);
        public delegate List<ScanDAL.DTemporaryScan> dlgGetDocumentQueueOrderOnly(int iQueue);
        public delegate string dlgGetDokumentQueueChangeSet();
        public delegate ScanDAL.IDokument dlgGetIDokument();
        public delegate void dlgRemoveAllTemporaryDocument(int iQueue);
        public delegate void dlgRemoveTemporaryDokument(int iTemporaryDokumentId);
        public delegate bool dlgReorderQueue();
        public delegate void dlgUpdateImagePosition(int TemporaryReference, int SortIndex);

        /// <summary>
        /// The long parameter has the same type as the ClientAliveSystemId values used in
        /// DocumentManager.
        /// </summary>
        public delegate int dlgUploadImage(ScanDAL.ScanData sd, int QueueId, long lAliveId, int SortIndex);

        public delegate void dlgAddToDokument(ScanDAL.IDokument dk);
        
       
    }
}
