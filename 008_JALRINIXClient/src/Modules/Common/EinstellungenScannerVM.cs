/*
 * Exposes the scanner settings of an EinstellungenScannerPoco for binding, with setters that
 * compare, write, recalculate and notify. Rotation is offered twice, as the raw int Rotate and as
 * the DocumentRotateAuswahl enum cast from the same poco field. ScannerWithName composes display
 * text from the two scanner strings. Two static dictionaries hold captions for the rotation and
 * document-handling choices, read from application resources.
 */
using ElroZo;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;
using System.Windows;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// ViewModel zum Bearbeiten der EinstellungenPoco
    /// der gleichzeitigen Einstellungen
    /// </summary>
    public class EinstellungenScannerVM : BackedViewModel<EinstellungenScannerPoco>
    {
        public EinstellungenScannerVM() : this(new EinstellungenScannerPoco())
        {
        }

        public EinstellungenScannerVM(EinstellungenScannerPoco poco) : base(poco)
        {
        }

        public string DefaultScanner
        {
            get { return Poco.DefaultScanner; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.DefaultScanner, value))
                {
                    Poco.DefaultScanner = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public string DefaultScannerName
        {
            get { return Poco.DefaultScannerName; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.DefaultScannerName, value))
                {
                    Poco.DefaultScannerName = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Shares Poco.Rotate with RotateEnumValue, so either property changes the same stored
        /// value.
        /// </summary>
        public int Rotate
        {
            get { return Poco.Rotate; }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.Rotate, value))
                {
                    Poco.Rotate = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public int HelligkeitOffset
        {
            get { return Poco.HelligkeitOffset; }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.HelligkeitOffset, value))
                {
                    Poco.HelligkeitOffset = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public int HelligkeitOffsetLight
        {
            get { return Poco.HelligkeitOffsetLight; }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.HelligkeitOffsetLight, value))
                {
                    Poco.HelligkeitOffsetLight = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public int HelligkeitOffsetDark
        {
            get { return Poco.HelligkeitOffsetDark; }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.HelligkeitOffsetDark, value))
                {
                    Poco.HelligkeitOffsetDark = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Stored as a plain int with no range check in this setter.
        /// </summary>
        public int DokumentenEinzug
        {
            get { return Poco.DokumentenEinzug; }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.DokumentenEinzug, value))
                {
                    Poco.DokumentenEinzug = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The getter casts whatever int is stored, so a value with no named member still comes
        /// back as that number typed as the enum. The setter compares the ints directly, so storing
        /// 1 when 1 is already there does nothing.
        /// </summary>
        public DocumentConsts.DocumentRotateAuswahl RotateEnumValue
        {
            get { return (DocumentConsts.DocumentRotateAuswahl) Poco.Rotate; }
            set
            {
                if (Poco.Rotate != (int) value)
                {
                    Poco.Rotate = (int) value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Four cases: with both strings set, "Flatbed" and "S1" yield "Flatbed (S1)"; with only
        /// one set, that one is returned; with neither set, the result is "Kein Scanner
        /// ausgewählt". Null and empty strings are treated alike.
        /// </summary>
        public string ScannerWithName
        {
            get
            {
                if (!string.IsNullOrEmpty(DefaultScannerName) && !string.IsNullOrEmpty(DefaultScanner))
                {
                    return DefaultScannerName + " (" + DefaultScanner + ")";
                }
                else if (!string.IsNullOrEmpty(DefaultScannerName))
                {
                    return DefaultScannerName;
                }
                else if (!string.IsNullOrEmpty(DefaultScanner))
                {
                    return DefaultScanner;
                }

                return "Kein Scanner ausgewählt";
            }
        }

        /// <summary>
        /// Static initialisers run when the type is first used and call
        /// Application.Current.FindResource, so a WPF Application holding these resource keys must
        /// exist by then. FindResource throws if a key is missing.
        /// </summary>
        public static Dictionary<DocumentConsts.DocumentRotateAuswahl, string> ScannerRotateFilterDictionary = 
            new Dictionary<DocumentConsts.DocumentRotateAuswahl, string>
            {
                { DocumentConsts.DocumentRotateAuswahl.AlleDokumente, Application.Current.FindResource("DocumentRotateAlleDokumente").ToString() },
                { DocumentConsts.DocumentRotateAuswahl.KeineGeraderichtung, Application.Current.FindResource("DocumentRotateKeineGeraderichtung").ToString() }
            };

        /// <summary>
        /// Keyed by the plain ints 0, 1 and 2 instead of an enum, the same int type as
        /// DokumentenEinzug.
        /// </summary>
        public static Dictionary<int, string> ScannerDocumentHandlingFilterDictionary =
            new Dictionary<int, string>
            {
                {0, Application.Current.FindResource("DocumentHandlingAuto").ToString() },
                {1, Application.Current.FindResource("DocumentHandlingEinzug").ToString() },
                {2, Application.Current.FindResource("DocumentHandlingFlachbett").ToString() }
            };
    }
}
