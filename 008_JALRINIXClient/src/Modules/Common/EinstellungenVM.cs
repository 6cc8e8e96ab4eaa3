/*
 * Wraps an EinstellungenPoco as a bindable view model. Every property reads straight from the Poco
 * held by the base class and writes back to it. Each setter does nothing when the new value equals
 * the stored one. Otherwise it writes the Poco, calls UpdateCalcedFields, and only then raises
 * PropertyChanged, so listeners react after that call has run. Each bool property has a read-only
 * _EnumText partner that renders it as "Ja" or "Nein", and the bool's setter raises a second
 * notification for that partner so bound text refreshes with it. FibuDateiExportAktivXaml routes a
 * checkbox through FibuDateiExportAktiv and blanks FibuExportPath when the box is cleared.
 */
using JALRINIX.Clients.ERP;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Microsoft.Exchange.WebServices.Data;
using Prism.Events;
using System;
using Unity;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Declares no fields of its own: all state sits in Poco, and the class adds only change
    /// detection, notification and the derived Ja/Nein texts.
    /// </summary>
    public class EinstellungenVM : BackedViewModel<EinstellungenPoco>
    {
        /// <summary>
        /// Chains to the other constructor with a freshly constructed EinstellungenPoco, so this
        /// path never hands the base null and the properties start from that object's default
        /// values.
        /// </summary>
        public EinstellungenVM() : this(new EinstellungenPoco())
        {

        }

        /// <summary>
        /// The given poco is passed to the base as is; this constructor makes no null check of its
        /// own.
        /// </summary>
        public EinstellungenVM(EinstellungenPoco poco)
            : base(poco)
        {
        }

        /// <summary>
        /// Comparing before writing matters here and in every setter below: a two-way binding that
        /// pushes back the value it just read causes no write, no UpdateCalcedFields call and no
        /// notification, so bindings cannot loop.
        /// </summary>
        public int Id
        {
            get { return this.Poco.Id; }
            set
            {
                if (this.Poco.Id != value)
                {
                    this.Poco.Id = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.Id));
                }
            }
        }
        /// <summary>
        /// DateTime equality compares ticks only, so a value that differs solely in Kind (Local
        /// versus Utc at the same ticks) counts as unchanged and is not stored.
        /// </summary>
        public DateTime StartDatum
        {
            get { return this.Poco.StartDatum; }
            set
            {
                if (this.Poco.StartDatum != value)
                {
                    this.Poco.StartDatum = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.StartDatum));
                }
            }
        }
        /// <summary>
        /// No range check: zero or negative day counts are written to the Poco exactly as given.
        /// </summary>
        public int EvidenzTage
        {
            get { return this.Poco.EvidenzTage; }
            set
            {
                if (this.Poco.EvidenzTage != value)
                {
                    this.Poco.EvidenzTage = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.EvidenzTage));
                }
            }
        }
        /// <summary>
        /// Like EvidenzTage, any int is accepted; int.MinValue and int.MaxValue pass through
        /// unchanged.
        /// </summary>
        public int AgendaTage
        {
            get { return this.Poco.AgendaTage; }
            set
            {
                if (this.Poco.AgendaTage != value)
                {
                    this.Poco.AgendaTage = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AgendaTage));
                }
            }
        }
        /// <summary>
        /// Same unchecked int handling; changing this count does not touch the other day counts.
        /// </summary>
        public int AktionTage
        {
            get { return this.Poco.AktionTage; }
            set
            {
                if (this.Poco.AktionTage != value)
                {
                    this.Poco.AktionTage = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AktionTage));
                }
            }
        }
        /// <summary>
        /// Enum equality compares underlying values, so a cast undefined value such as
        /// (ExchangeMode)99 is stored without complaint.
        /// </summary>
        public ExchangeMode EmailDienst
        {
            get { return this.Poco.EmailDienst; }
            set
            {
                if (this.Poco.EmailDienst != value)
                {
                    this.Poco.EmailDienst = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.EmailDienst));
                }
            }
        }
        /// <summary>
        /// String != compares contents ordinally, so null and empty are different values: switching
        /// between them stores the new one and notifies, while assigning an equal string instance
        /// does nothing.
        /// </summary>
        public string EmailAbsender
        {
            get { return this.Poco.EmailAbsender; }
            set
            {
                if (this.Poco.EmailAbsender != value)
                {
                    this.Poco.EmailAbsender = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.EmailAbsender));
                }
            }
        }
        /// <summary>
        /// Stored and returned as the exact string given; no transformation of the text happens in
        /// this view model.
        /// </summary>
        public string EmailPasswort
        {
            get { return this.Poco.EmailPasswort; }
            set
            {
                if (this.Poco.EmailPasswort != value)
                {
                    this.Poco.EmailPasswort = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.EmailPasswort));
                }
            }
        }
        /// <summary>
        /// Case matters in the comparison: changing only letter case counts as a change and raises
        /// a notification.
        /// </summary>
        public string EmailBenutzer
        {
            get { return this.Poco.EmailBenutzer; }
            set
            {
                if (this.Poco.EmailBenutzer != value)
                {
                    this.Poco.EmailBenutzer = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.EmailBenutzer));
                }
            }
        }
        /// <summary>
        /// Any string is accepted; nothing here parses it as a URL, so malformed text is stored as
        /// typed.
        /// </summary>
        public string OwaExchangeUrl
        {
            get { return this.Poco.OwaExchangeUrl; }
            set
            {
                if (this.Poco.OwaExchangeUrl != value)
                {
                    this.Poco.OwaExchangeUrl = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.OwaExchangeUrl));
                }
            }
        }
        /// <summary>
        /// Raises two notifications, first for the value and then for AutoPrepMail_EnumText,
        /// because that text has no setter and would otherwise keep showing the old Ja/Nein.
        /// </summary>
        public bool AutoPrepMail
        {
            get { return this.Poco.AutoPrepMail; }
            set
            {
                if (this.Poco.AutoPrepMail != value)
                {
                    this.Poco.AutoPrepMail = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AutoPrepMail));
                    this.RaisePropertyChanged(nameof(this.AutoPrepMail_EnumText));
                }
            }
        }
        /// <summary>
        /// Derived on each read: true gives "Ja", false gives "Nein". A value written to the Poco
        /// without going through AutoPrepMail's setter raises no notification for this text.
        /// </summary>
        public string AutoPrepMail_EnumText
        {
            get { return AutoPrepMail ? "Ja" : "Nein"; }
        }

        /// <summary>
        /// Whitespace counts in the comparison: appending a trailing space or newline is a change
        /// and notifies.
        /// </summary>
        public string EmailSignatur
        {
            get { return this.Poco.EmailSignatur; }
            set
            {
                if (this.Poco.EmailSignatur != value)
                {
                    this.Poco.EmailSignatur = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.EmailSignatur));
                }
            }
        }
        /// <summary>
        /// Kept as a string, so leading zeros survive: "00123" and "123" are different values here.
        /// </summary>
        public string SapKundennummer
        {
            get { return this.Poco.SapKundennummer; }
            set
            {
                if (this.Poco.SapKundennummer != value)
                {
                    this.Poco.SapKundennummer = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.SapKundennummer));
                }
            }
        }
        /// <summary>
        /// Stored verbatim; null, empty and whitespace-only values are all accepted.
        /// </summary>
        public string WawiUserId
        {
            get { return this.Poco.WawiUserId; }
            set
            {
                if (this.Poco.WawiUserId != value)
                {
                    this.Poco.WawiUserId = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.WawiUserId));
                }
            }
        }
        /// <summary>
        /// As with every enum property here, only a differing underlying value triggers the write
        /// and notification.
        /// </summary>
        public RueckstandStornierenArt StornierenArt
        {
            get { return this.Poco.StornierenArt; }
            set
            {
                if (this.Poco.StornierenArt != value)
                {
                    this.Poco.StornierenArt = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.StornierenArt));
                }
            }
        }
        /// <summary>
        /// Follows the bool pattern, with RechnungskontrolleAktiv_EnumText notified right after the
        /// main property.
        /// </summary>
        public bool RechnungskontrolleAktiv
        {
            get { return this.Poco.RechnungskontrolleAktiv; }
            set
            {
                if (this.Poco.RechnungskontrolleAktiv != value)
                {
                    this.Poco.RechnungskontrolleAktiv = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.RechnungskontrolleAktiv));
                    this.RaisePropertyChanged(nameof(this.RechnungskontrolleAktiv_EnumText));
                }
            }
        }
        /// <summary>
        /// Same Ja/Nein mapping as the other _EnumText properties, computed fresh from
        /// RechnungskontrolleAktiv.
        /// </summary>
        public string RechnungskontrolleAktiv_EnumText
        {
            get { return RechnungskontrolleAktiv ? "Ja" : "Nein"; }
        }

        /// <summary>
        /// Independent of FibuDateiExportAktiv; setting one flag does not change the other.
        /// </summary>
        public bool FibuExportAktiv
        {
            get { return this.Poco.FibuExportAktiv; }
            set
            {
                if (this.Poco.FibuExportAktiv != value)
                {
                    this.Poco.FibuExportAktiv = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.FibuExportAktiv));
                    this.RaisePropertyChanged(nameof(this.FibuExportAktiv_EnumText));
                }
            }
        }
        /// <summary>
        /// Read-only; refreshed in bindings only through the notification raised by
        /// FibuExportAktiv's setter.
        /// </summary>
        public string FibuExportAktiv_EnumText
        {
            get { return FibuExportAktiv ? "Ja" : "Nein"; }
        }

        /// <summary>
        /// Also driven by FibuDateiExportAktivXaml, which calls this setter and so reuses its
        /// notifications for both the value and its text.
        /// </summary>
        public bool FibuDateiExportAktiv
        {
            get { return this.Poco.FibuDateiExportAktiv; }
            set
            {
                if (this.Poco.FibuDateiExportAktiv != value)
                {
                    this.Poco.FibuDateiExportAktiv = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.FibuDateiExportAktiv));
                    this.RaisePropertyChanged(nameof(this.FibuDateiExportAktiv_EnumText));
                }
            }
        }
        public string FibuDateiExportAktiv_EnumText
        {
            get { return FibuDateiExportAktiv ? "Ja" : "Nein"; }
        }

        /// <summary>
        /// Set to an empty string, not null, when FibuDateiExportAktivXaml is cleared. If the path
        /// is already empty, that assignment is a no-op with no notification.
        /// </summary>
        public string FibuExportPath
        {
            get { return this.Poco.FibuExportPath; }
            set
            {
                if (this.Poco.FibuExportPath != value)
                {
                    this.Poco.FibuExportPath = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.FibuExportPath));
                }
            }
        }
        /// <summary>
        /// No address validation takes place; the string is stored as entered.
        /// </summary>
        public string SteuerberaterEmail
        {
            get { return this.Poco.SteuerberaterEmail; }
            set
            {
                if (this.Poco.SteuerberaterEmail != value)
                {
                    this.Poco.SteuerberaterEmail = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.SteuerberaterEmail));
                }
            }
        }
        /// <summary>
        /// Enum value set without a defined-value check, compared by its underlying number.
        /// </summary>
        public FibuExportEntwurfEnum FibuExportEntwurf
        {
            get { return this.Poco.FibuExportEntwurf; }
            set
            {
                if (this.Poco.FibuExportEntwurf != value)
                {
                    this.Poco.FibuExportEntwurf = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.FibuExportEntwurf));
                }
            }
        }

        public string FibuExportErwartetBemerkung
        {
            get { return this.Poco.FibuExportErwartetBemerkung; }
            set
            {
                if (this.Poco.FibuExportErwartetBemerkung != value)
                {
                    this.Poco.FibuExportErwartetBemerkung = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.FibuExportErwartetBemerkung));
                }
            }
        }
        /// <summary>
        /// An int, unlike the string-typed numbers above, so leading zeros cannot be kept: 00123
        /// can only be held as 123.
        /// </summary>
        public int Betriebsnummer
        {
            get { return this.Poco.Betriebsnummer; }
            set
            {
                if (this.Poco.Betriebsnummer != value)
                {
                    this.Poco.Betriebsnummer = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.Betriebsnummer));
                }
            }
        }
        /// <summary>
        /// Stored as given; Strasse and Ort below follow the same ordinal string rules.
        /// </summary>
        public string ApothekenName
        {
            get { return this.Poco.ApothekenName; }
            set
            {
                if (this.Poco.ApothekenName != value)
                {
                    this.Poco.ApothekenName = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.ApothekenName));
                }
            }
        }
        public string Strasse
        {
            get { return this.Poco.Strasse; }
            set
            {
                if (this.Poco.Strasse != value)
                {
                    this.Poco.Strasse = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.Strasse));
                }
            }
        }
        public string Ort
        {
            get { return this.Poco.Ort; }
            set
            {
                if (this.Poco.Ort != value)
                {
                    this.Poco.Ort = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.Ort));
                }
            }
        }
        /// <summary>
        /// Free text with no URL parsing, so a trailing slash or a different scheme makes it a
        /// distinct value and notifies.
        /// </summary>
        public string WebserviceURL
        {
            get { return this.Poco.WebserviceURL; }
            set
            {
                if (this.Poco.WebserviceURL != value)
                {
                    this.Poco.WebserviceURL = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.WebserviceURL));
                }
            }
        }
        public string WebserviceUser
        {
            get { return this.Poco.WebserviceUser; }
            set
            {
                if (this.Poco.WebserviceUser != value)
                {
                    this.Poco.WebserviceUser = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.WebserviceUser));
                }
            }
        }
        /// <summary>
        /// Returned as the exact string given; compared ordinally like the other strings.
        /// </summary>
        public string WebservicePassword
        {
            get { return this.Poco.WebservicePassword; }
            set
            {
                if (this.Poco.WebservicePassword != value)
                {
                    this.Poco.WebservicePassword = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.WebservicePassword));
                }
            }
        }
        public string WebserviceIDF
        {
            get { return this.Poco.WebserviceIDF; }
            set
            {
                if (this.Poco.WebserviceIDF != value)
                {
                    this.Poco.WebserviceIDF = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.WebserviceIDF));
                }
            }
        }
        /// <summary>
        /// Bool pattern, with WebserviceForce_EnumText notified after the value itself.
        /// </summary>
        public bool WebserviceForce
        {
            get { return this.Poco.WebserviceForce; }
            set
            {
                if (this.Poco.WebserviceForce != value)
                {
                    this.Poco.WebserviceForce = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.WebserviceForce));
                    this.RaisePropertyChanged(nameof(this.WebserviceForce_EnumText));
                }
            }
        }
        public string WebserviceForce_EnumText
        {
            get { return WebserviceForce ? "Ja" : "Nein"; }
        }

        /// <summary>
        /// Nullable comparison: null to null is unchanged and skipped, null to 5 or 5 to null is a
        /// change that writes and notifies, and 5 to 5 is skipped.
        /// </summary>
        public int? AVSMandantId
        {
            get { return this.Poco.AVSMandantId; }
            set
            {
                if (this.Poco.AVSMandantId != value)
                {
                    this.Poco.AVSMandantId = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AVSMandantId));
                }
            }
        }
        public string AVSTNS
        {
            get { return this.Poco.AVSTNS; }
            set
            {
                if (this.Poco.AVSTNS != value)
                {
                    this.Poco.AVSTNS = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AVSTNS));
                }
            }
        }
        /// <summary>
        /// Enum value stored as is; setting the member already held returns early without calling
        /// UpdateCalcedFields.
        /// </summary>
        public WawiTyp WawiTyp
        {
            get { return this.Poco.WawiTyp; }
            set
            {
                if (this.Poco.WawiTyp != value)
                {
                    this.Poco.WawiTyp = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.WawiTyp));
                }
            }
        }
        /// <summary>
        /// Bool pattern; the path, user and password below are kept regardless of this flag.
        /// </summary>
        public bool SicherungsstreckeAktiv
        {
            get { return this.Poco.SicherungsstreckeAktiv; }
            set
            {
                if (this.Poco.SicherungsstreckeAktiv != value)
                {
                    this.Poco.SicherungsstreckeAktiv = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.SicherungsstreckeAktiv));
                    this.RaisePropertyChanged(nameof(this.SicherungsstreckeAktiv_EnumText));
                }
            }
        }
        public string SicherungsstreckeAktiv_EnumText
        {
            get { return SicherungsstreckeAktiv ? "Ja" : "Nein"; }
        }

        /// <summary>
        /// Path text is not checked for existence or format here.
        /// </summary>
        public string SicherungsstreckePfad
        {
            get { return this.Poco.SicherungsstreckePfad; }
            set
            {
                if (this.Poco.SicherungsstreckePfad != value)
                {
                    this.Poco.SicherungsstreckePfad = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.SicherungsstreckePfad));
                }
            }
        }
        public string SicherungsstreckeBenutzer
        {
            get { return this.Poco.SicherungsstreckeBenutzer; }
            set
            {
                if (this.Poco.SicherungsstreckeBenutzer != value)
                {
                    this.Poco.SicherungsstreckeBenutzer = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.SicherungsstreckeBenutzer));
                }
            }
        }
        /// <summary>
        /// Stored as the plain string given; same ordinal comparison rules as the other strings.
        /// </summary>
        public string SicherungsstreckeKennwort
        {
            get { return this.Poco.SicherungsstreckeKennwort; }
            set
            {
                if (this.Poco.SicherungsstreckeKennwort != value)
                {
                    this.Poco.SicherungsstreckeKennwort = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.SicherungsstreckeKennwort));
                }
            }
        }
        /// <summary>
        /// Stored as typed, independent of SicherungsstreckePfad and ExportStandardPfad.
        /// </summary>
        public string BackupPath
        {
            get { return this.Poco.BackupPath; }
            set
            {
                if (this.Poco.BackupPath != value)
                {
                    this.Poco.BackupPath = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.BackupPath));
                }
            }
        }
        /// <summary>
        /// Nullable DateTime: null compared with any date is a change, and two dates compare by
        /// ticks only, ignoring Kind.
        /// </summary>
        public DateTime? BackupTime
        {
            get { return this.Poco.BackupTime; }
            set
            {
                if (this.Poco.BackupTime != value)
                {
                    this.Poco.BackupTime = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.BackupTime));
                }
            }
        }
        /// <summary>
        /// No bounds: null, zero and negative generation counts are all accepted.
        /// </summary>
        public int? BackupGenerations
        {
            get { return this.Poco.BackupGenerations; }
            set
            {
                if (this.Poco.BackupGenerations != value)
                {
                    this.Poco.BackupGenerations = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.BackupGenerations));
                }
            }
        }
        /// <summary>
        /// SapWebserviceActive and ErpWebserviceActive are independent; setting one does not change
        /// the other.
        /// </summary>
        public bool SapWebserviceActive
        {
            get { return this.Poco.SapWebserviceActive; }
            set
            {
                if (this.Poco.SapWebserviceActive != value)
                {
                    this.Poco.SapWebserviceActive = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.SapWebserviceActive));
                    this.RaisePropertyChanged(nameof(this.SapWebserviceActive_EnumText));
                }
            }
        }
        public string SapWebserviceActive_EnumText
        {
            get { return SapWebserviceActive ? "Ja" : "Nein"; }
        }

        public bool ErpWebserviceActive
        {
            get { return this.Poco.ErpWebserviceActive; }
            set
            {
                if (this.Poco.ErpWebserviceActive != value)
                {
                    this.Poco.ErpWebserviceActive = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.ErpWebserviceActive));
                    this.RaisePropertyChanged(nameof(this.ErpWebserviceActive_EnumText));
                }
            }
        }
        public string ErpWebserviceActive_EnumText
        {
            get { return ErpWebserviceActive ? "Ja" : "Nein"; }
        }

        /// <summary>
        /// Stored independently of SapWebserviceActive; clearing that flag does not blank this
        /// field.
        /// </summary>
        public string SapWebserviceDeactivationField
        {
            get { return this.Poco.SapWebserviceDeactivationField; }
            set
            {
                if (this.Poco.SapWebserviceDeactivationField != value)
                {
                    this.Poco.SapWebserviceDeactivationField = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.SapWebserviceDeactivationField));
                }
            }
        }

        public string ErpWebserviceDeactivationField
        {
            get { return this.Poco.ErpWebserviceDeactivationField; }
            set
            {
                if (this.Poco.ErpWebserviceDeactivationField != value)
                {
                    this.Poco.ErpWebserviceDeactivationField = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.ErpWebserviceDeactivationField));
                }
            }
        }

        /// <summary>
        /// Stored verbatim; no set of allowed values is checked here.
        /// </summary>
        public string Channel
        {
            get { return this.Poco.Channel; }
            set
            {
                if (this.Poco.Channel != value)
                {
                    this.Poco.Channel = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.Channel));
                }
            }
        }
        public string OblezaPointUser
        {
            get { return this.Poco.OblezaPointUser; }
            set
            {
                if (this.Poco.OblezaPointUser != value)
                {
                    this.Poco.OblezaPointUser = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.OblezaPointUser));
                }
            }
        }
        /// <summary>
        /// Stored as the plain string given, compared ordinally.
        /// </summary>
        public string OblezaPointPassword
        {
            get { return this.Poco.OblezaPointPassword; }
            set
            {
                if (this.Poco.OblezaPointPassword != value)
                {
                    this.Poco.OblezaPointPassword = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.OblezaPointPassword));
                }
            }
        }
        /// <summary>
        /// Enum compared by underlying value; undefined casts are accepted.
        /// </summary>
        public AktionenPlanungFreigabeArt AktionenPlanungFreigabeArt
        {
            get { return this.Poco.AktionenPlanungFreigabeArt; }
            set
            {
                if (this.Poco.AktionenPlanungFreigabeArt != value)
                {
                    this.Poco.AktionenPlanungFreigabeArt = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AktionenPlanungFreigabeArt));
                }
            }
        }
        /// <summary>
        /// Int without a range check; zero or negative values are stored as given.
        /// </summary>
        public int AktionenAbruferWarnungTage
        {
            get { return this.Poco.AktionenAbruferWarnungTage; }
            set
            {
                if (this.Poco.AktionenAbruferWarnungTage != value)
                {
                    this.Poco.AktionenAbruferWarnungTage = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AktionenAbruferWarnungTage));
                }
            }
        }
        /// <summary>
        /// Path text stored as typed; nothing here checks that the folder exists.
        /// </summary>
        public string ExportStandardPfad
        {
            get { return this.Poco.ExportStandardPfad; }
            set
            {
                if (this.Poco.ExportStandardPfad != value)
                {
                    this.Poco.ExportStandardPfad = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.ExportStandardPfad));
                }
            }
        }

        /// <summary>
        /// Any string accepted; AVSUser and AVSPassword below are stored separately with the same
        /// rules.
        /// </summary>
        public string AVSRestUrl
        {
            get { return this.Poco.AVSRestUrl; }
            set
            {
                if (this.Poco.AVSRestUrl != value)
                {
                    this.Poco.AVSRestUrl = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AVSRestUrl));
                }
            }
        }

        public string AVSUser
        {
            get { return this.Poco.AVSUser; }
            set
            {
                if (this.Poco.AVSUser != value)
                {
                    this.Poco.AVSUser = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AVSUser));
                }
            }
        }

        public string AVSPassword
        {
            get { return this.Poco.AVSPassword; }
            set
            {
                if (this.Poco.AVSPassword != value)
                {
                    this.Poco.AVSPassword = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AVSPassword));
                }
            }
        }

        /// <summary>
        /// Bool pattern, with AktionenAktiv_EnumText notified after the value.
        /// </summary>
        public bool AktionenAktiv
        {
            get { return this.Poco.AktionenAktiv; }
            set
            {
                if (this.Poco.AktionenAktiv != value)
                {
                    this.Poco.AktionenAktiv = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AktionenAktiv));
                    this.RaisePropertyChanged(nameof(this.AktionenAktiv_EnumText));
                }
            }
        }
        public string AktionenAktiv_EnumText
        {
            get { return AktionenAktiv ? "Ja" : "Nein"; }
        }

        /// <summary>
        /// Bool pattern, with AVSTraceEnabled_EnumText notified after the value.
        /// </summary>
        public bool AVSTraceEnabled
        {
            get { return this.Poco.AVSTraceEnabled; }
            set
            {
                if (this.Poco.AVSTraceEnabled != value)
                {
                    this.Poco.AVSTraceEnabled = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.AVSTraceEnabled));
                    this.RaisePropertyChanged(nameof(this.AVSTraceEnabled_EnumText));
                }
            }
        }
        public string AVSTraceEnabled_EnumText
        {
            get { return AVSTraceEnabled ? "Ja" : "Nein"; }
        }

        /// <summary>
        /// The text follows the raw value: SentryDisabled_EnumText is "Ja" when this flag is true.
        /// </summary>
        public bool SentryDisabled
        {
            get { return this.Poco.SentryDisabled; }
            set
            {
                if (this.Poco.SentryDisabled != value)
                {
                    this.Poco.SentryDisabled = value;
                    UpdateCalcedFields();
                    this.RaisePropertyChanged(nameof(this.SentryDisabled));
                    this.RaisePropertyChanged(nameof(this.SentryDisabled_EnumText));
                }
            }
        }
        public string SentryDisabled_EnumText
        {
            get { return SentryDisabled ? "Ja" : "Nein"; }
        }

        /// <summary>
        /// Für CheckBox im XAML
        /// </summary>
        public bool FibuDateiExportAktivXaml
        {
            // Reads through FibuDateiExportAktiv, so the checkbox always shows the same value as
            // that property.
            get { return this.FibuDateiExportAktiv; }
            set
            {
                // Compares against the Poco directly. An unchanged click therefore skips both the
                // write and the path clearing, so unchecking an already unchecked box leaves
                // FibuExportPath as it is.
                if (this.Poco.FibuDateiExportAktiv != value)
                {
                    // Goes through the public setter rather than the Poco, so FibuDateiExportAktiv
                    // and its _EnumText both notify.
                    this.FibuDateiExportAktiv = value;
                    // Only clearing the box blanks the path; checking it again leaves
                    // FibuExportPath empty until it is re-entered. Example: going from true to
                    // false with a path set yields FibuDateiExportAktiv false, then FibuExportPath
                    // "", each with its own notification.
                    if (value == false)
                    {
                        this.FibuExportPath = "";
                    }
                }
            }
        }
    }
}
