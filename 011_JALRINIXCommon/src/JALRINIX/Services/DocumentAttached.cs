/*
 * Represents an attached or scanned document on top of ScanData, tied to its database document
 * record and an optional voucher record. Validity, deletion, rotation and content changes are
 * applied to the base object first and then saved through the injected IDocumentHelperService, or,
 * for queued temporary documents, directly over a SQL connection. HasDocumentChanged compares the
 * current rotation and image bytes with the stored state. CustomIcon picks one of the static
 * brushes from the voucher and document data, clones it and keeps the clone for later reads.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ElroZo;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Services;
using ScanDAL;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model.DAO.MsSQL;
using System.Data.SqlClient;

namespace JALRINIX.Services
{
    public class DocumentAttached : ScanData, INotifyPropertyChanged
    {
        private int _TemporaryOrder = 0;
        /// <summary>
        /// A fresh value per instance, independent of any database key.
        /// </summary>
        public Guid UniqueTempId = Guid.NewGuid();
        /// <summary>
        /// Cache for CustomIcon; stays null until that getter runs for the first time.
        /// </summary>
        private DrawingBrush _customIcon;

        public IDocumentHelperService DocumentHelperService { get; set; }

        public DocumentAttached(IDocumentHelperService documentHelperService)
        {
            DocumentHelperService = documentHelperService;
        }

        /// <summary>
        /// The base state is updated first, then the deleted flag on DBDokument is cleared and the
        /// metadata saved; DBDokument must be set, as it is dereferenced without a check.
        /// </summary>
        public override void SetzeDokumentGueltig()
        {
            base.SetzeDokumentGueltig();
            DBDokument.IstGeloescht = false;
            DocumentHelperService.UpdateDokumentMetadaten(this);
        }

        /// <summary>
        /// Mirrors SetzeDokumentGueltig with the flag set to true, so deleting only marks the
        /// database record.
        /// </summary>
        public override void SetzeDokumentGeloescht()
        {
            base.SetzeDokumentGeloescht();
            DBDokument.IstGeloescht = true;
            DocumentHelperService.UpdateDokumentMetadaten(this);
        }

        public override bool CanDelete()
        {
            return false; // Temp Dokus können momentan nicht gelöscht werden, normale Dokus werden als Gelöscht gekennzeichnet, sie müssen aber nicht im DocManager gelöscht werden
        }

        public override void UpdateRotation(Int32 rotation)
        {
            // A positive TemporaryReference marks a document still in the queue; its rotation is
            // written to the queue row over a connection opened and disposed for this call alone.
            if (TemporaryReference > 0)
            {
                using (var conn = new SqlConnection(DocumentManagerConnector.ConnStr))
                {
                    conn.Open();
                    ScanDataAccess.UpdateQueueDok(TemporaryReference, conn, rotation);
                }
            }
            else if (DBDokument != null)
            {
                DBDokument.Rotation = rotation;
                DocumentHelperService.UpdateDokumentMetadaten(this);
            }
        }

        public override void Update(byte[] bytes)
        {
            // The base takes over the bytes first so that UpdateDokument saves the new content;
            // without a helper service the change is not saved.
            base.Update(bytes);

            if (DocumentHelperService != null)
                DocumentHelperService.UpdateDokument(this);
        }

        
        #region Custom

        public Int32 TemporaryOrder
        {
            get => _TemporaryOrder;
            set
            {
                // PropertyChanged is raised only when the value actually changes, so setting the
                // same order twice notifies once.
                if (_TemporaryOrder != value)
                {
                    _TemporaryOrder = value;
                    RaisePropertyChanged(nameof(TemporaryOrder));
                }
            }
        }
        public Int32 TemporaryReference { get; set; }

        public DokumentPoco DBDokument { get; set; }

        public BelegPoco DBBeleg { get; set; }

        public Boolean HasDocumentChanged(Byte[] origData)
        {
            // Short-circuits: when the rotation differs, the byte comparison is skipped.
            return RotationChanged() || ImageContentChanged(origData);
        }

        public bool RotationChanged()
        {
            // Compares the saved rotation with the current one; DBDokument must not be null.
            return !(DBDokument.Rotation == this.Rotation);
        }

        public bool ImageContentChanged(Byte[] origData)
        {
            Byte[] newData = this.ImageBytes;

            Boolean different = false;
            // Arrays of different lengths count as changed without any byte loop; both arrays must
            // be non-null.
            if (origData.Length != newData.Length)
            {
                different = true;
            }
            else
            {
                // Stops at the first mismatch, for example [1,2,3] against [1,2,4] is found
                // different at index 2.
                for (Int32 i = 0; i < origData.Length; i++)
                    if (origData[i] != newData[i])
                    {
                        different = true;
                        break;
                    }
            }

            return different;
        }

        public Boolean IsTemporaryGenerated { get; set; }
        public Boolean WasTemporaryGeneratedRemoveMessageShown { get; set; }
        public Int32 Pages { get; set; }
        public String TemporaryBelegId { get; set; }

        #endregion

        #region Icons

        public static DrawingBrush IconAlpha { get; set; }
        public static DrawingBrush IconSG { get; set; }
        public static DrawingBrush IconGift { get; set; }
        public static DrawingBrush IconOther { get; set; }
        public static DrawingBrush IconAlkohol { get; set; }
        public static DrawingBrush IconGefahr { get; set; }

        public static DrawingBrush IconTL { get; set; }
        public static DrawingBrush IconGS { get; set; }
        public static DrawingBrush IconLS { get; set; }
        public static DrawingBrush IconRG { get; set; }
        public static DrawingBrush IconSR { get; set; }
        public static DrawingBrush IconCSV { get; set; }
        public static DrawingBrush IconZIP { get; set; }
        public static DrawingBrush IconBST { get; set; }

        /// <summary>
        /// Always visible, unlike the IsPDF, IsXLS, IsDOC and IsTXT flags below, which are always
        /// collapsed.
        /// </summary>
        public Visibility IsCustom
        {
            get { return Visibility.Visible; }
        }

        public DrawingBrush CustomIcon
        {
            get
            {
                // The icon is computed once, so later changes to DBDokument or DBBeleg do not
                // refresh it. Impl must return a non-null brush because Clone is called on it, so
                // the static icons need to be assigned before the first read.
                if (_customIcon == null)
                {
                    _customIcon = Impl().Clone();
                }

                return _customIcon;

                DrawingBrush Impl()
                {
                    // Documents with an Obleza document and a voucher are checked in a fixed
                    // order: Tageslieferschein first, then Gutschrift, then Rechnung, and only
                    // then the archive object type.
                    if (DBDokument?.OblezaDokument != null && DBBeleg != null)
                    {
                        // A Tageslieferschein with a type other than Received or Invoiced still
                        // returns here with IconOther, so the later checks are never reached.
                        if (DBBeleg.Tageslieferschein != null)
                            switch (DBBeleg.Tageslieferschein.Typ)
                            {
                                case TageslieferscheinTyp.Received:
                                    return IconTL;
                                case TageslieferscheinTyp.Invoiced:
                                    return IconRG;
                                default:
                                    return IconOther;
                            }
                        // The received and manual variants share one icon for each kind.
                        if (DBBeleg.Gutschrift != null)
                            switch (DBBeleg.Gutschrift.Typ)
                            {
                                case GutschriftTyp.GutschriftReceived:
                                case GutschriftTyp.GutschriftManual:
                                    return IconGS;
                                case GutschriftTyp.LastschriftReceived:
                                case GutschriftTyp.LastschriftManual:
                                    return IconLS;
                                default:
                                    return IconOther;
                            }
                        if (DBBeleg.Rechnung != null) return IconSR;
                        return getOblezaDeliveryIcon();
                    }
                    else if (DBDokument != null && DBDokument.IstEigen == false)
                    {
                        switch (DBDokument.EPharmGhDocumentType)
                        {
                            case EPharmGhDocumentTyp.DeliveryNote:
                                return IconAlpha;
                            case EPharmGhDocumentTyp.NarcoticNote:
                                return IconSG;
                            case EPharmGhDocumentTyp.AlcoholNote:
                                return IconAlkohol;
                            case EPharmGhDocumentTyp.PoisonNote:
                                return IconGift;
                        }

                        return IconOther;
                    }
                    else if(DBDokument != null)
                    {

                        // Own documents are chosen by file type, compared case-insensitively by
                        // lowering it, so Typ must not be null. A txt file gets IconCSV only when
                        // the voucher has a FibuExport; otherwise it ends at IconOther.
                        if (DBDokument.Typ.ToLower().Equals("txt"))
                        {
                            if (DBBeleg?.FibuExport != null)
                                return IconCSV;
                        }
                        else if (DBDokument.Typ.ToLower().Equals("zip"))
                        {
                            return IconZIP;
                        }
                        else if (DBDokument.Typ.ToLower().Equals("bst"))
                        {
                            return IconBST;
                        }              

                        return IconOther;
                    }else
                    {
                        return IconOther;
                    }

                }
                // Maps the archive object type code to an icon; codes not listed give IconOther.
                DrawingBrush getOblezaDeliveryIcon()
                {
                    switch (DBDokument.OblezaDokument.ArchiveObjectTyp)
                    {
                        case "ZLE_001":
                            return IconAlpha;
                        case "ZOD_001":
                            return IconSG;
                        case "ZOD_002":
                            return IconGift;
                        case "ZOD_003":
                            return IconAlkohol;
                        case "ZOD_004":
                            return IconGefahr;
                        default:
                            return IconOther;
                    }
                }

            }
        }

        public Visibility IsPDF
        {
            get 
            {
                return Visibility.Collapsed; 
            } 
        }

        public Visibility IsXLS
        {
            get { return Visibility.Collapsed; }
        }
        public Visibility IsDOC
        {
            get { return Visibility.Collapsed; }
        }

        public Visibility IsTXT
        {
            get { return Visibility.Collapsed; }
        }

        #endregion Icons
    }
}
