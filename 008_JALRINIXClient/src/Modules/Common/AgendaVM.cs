/*
 * Wraps an AgendaPoco, an agenda task, for binding in the client. Stored properties pass through
 * to the poco, and each change triggers a recompute and then a change notification. The ten linked
 * records are wrapped in child view models at construction, and their private setters keep the
 * poco references in step. Display properties are computed on every read from Status, Art, Termin,
 * ErledigtVon and ErledigtAm, so they never hold stale copies. Suchtext is a stored lowercase
 * search string that UpdateCalcedFields_ManualPost rebuilds. The IIdentifyVM members compare
 * records by key and answer the document-type questions with constants.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    public class AgendaVM : BackedViewModel<AgendaPoco>, IIdentifyVM
    {
        public AgendaVM(): this(new AgendaPoco()) { }

        /// <summary>
        /// Each linked poco that is non-null gets its own child view model, and each null link
        /// leaves the field null. The fields are assigned directly, so no setter callbacks run, and
        /// derived state is computed once at the end.
        /// </summary>
        public AgendaVM(AgendaPoco poco) : base(poco)
        {
            _ArchiveNode = Poco.ArchiveNode != null ? new ArchiveNodeVM(Poco.ArchiveNode) : null;
            _AngelegtVon = Poco.AngelegtVon != null ? new UserVM(Poco.AngelegtVon) : null;
            _ErledigtVon = Poco.ErledigtVon != null ? new UserVM(Poco.ErledigtVon) : null;
            _ZuEvidenz = Poco.ZuEvidenz != null ? new EvidenzVM(Poco.ZuEvidenz) : null;
            _ZuRueckstandSAP = Poco.ZuRueckstandSAP != null ? new RueckstandSAPVM(Poco.ZuRueckstandSAP) : null;
            _ZuRueckstandWaWi = Poco.ZuRueckstandWaWi != null ? new RueckstandWaWiVM(Poco.ZuRueckstandWaWi) : null;
            _ZuRueckstandNachbestellen = Poco.ZuRueckstandNachbestellen != null ? new RueckstandKopfVM(Poco.ZuRueckstandNachbestellen) : null;
            _ZuRetoure = Poco.ZuRetoure != null ? new RetoureVM(Poco.ZuRetoure) : null;
            _ZuRueckruf = Poco.ZuRueckruf != null ? new RueckrufVM(Poco.ZuRueckruf) : null;
            _ZuFibuExport = Poco.ZuFibuExport != null ? new FibuExportVM(Poco.ZuFibuExport) : null;
            UpdateCalcedFields();
        }

        #region Properties

        public int Id
        {
            get { return Poco.Id; }
            set { if (!EqualityComparer<int>.Default.Equals(Poco.Id, value)) { Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Id)); } }
        }

        private ArchiveNodeVM _ArchiveNode;
        public ArchiveNodeVM ArchiveNode
        {
            get { return _ArchiveNode; }
            // The setter callback stores the child's poco, or null, back into Poco.ArchiveNode so
            // that a later save of the poco reflects the view model link. The other linked
            // references below follow the same pattern.
            private set { SetProperty(ref _ArchiveNode, value, () => { Poco.ArchiveNode = _ArchiveNode?.Poco; UpdateCalcedFields(); }); }
        }

        public DateTime Datum
        {
            get { return Poco.Datum; }
            set { if (!EqualityComparer<DateTime>.Default.Equals(Poco.Datum, value)) { Poco.Datum = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Datum)); } }
        }

        public string Aufgabe
        {
            get { return Poco.Aufgabe; }
            set { if (!EqualityComparer<string>.Default.Equals(Poco.Aufgabe, value)) { Poco.Aufgabe = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Aufgabe)); } }
        }

        public string Bemerkung
        {
            get { return Poco.Bemerkung; }
            set { if (!EqualityComparer<string>.Default.Equals(Poco.Bemerkung, value)) { Poco.Bemerkung = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Bemerkung)); } }
        }

        public string Systembemerkung
        {
            get { return Poco.Systembemerkung; }
            set { if (!EqualityComparer<string>.Default.Equals(Poco.Systembemerkung, value)) { Poco.Systembemerkung = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Systembemerkung)); } }
        }

        public string SystembemerkungFK
        {
            get { return Poco.SystembemerkungFK; }
            set { if (!EqualityComparer<string>.Default.Equals(Poco.SystembemerkungFK, value)) { Poco.SystembemerkungFK = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(SystembemerkungFK)); } }
        }

        public DateTime? Termin
        {
            get { return Poco.Termin; }
            set { if (!EqualityComparer<DateTime?>.Default.Equals(Poco.Termin, value)) { Poco.Termin = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Termin)); } }
        }

        public AgendaStatus Status
        {
            get { return Poco.Status; }
            set { if (!EqualityComparer<AgendaStatus>.Default.Equals(Poco.Status, value)) { Poco.Status = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Status)); } }
        }

        public string Fehlermeldung
        {
            get { return Poco.Fehlermeldung; }
            set { if (!EqualityComparer<string>.Default.Equals(Poco.Fehlermeldung, value)) { Poco.Fehlermeldung = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Fehlermeldung)); } }
        }

        public string Referenz
        {
            get { return Poco.Referenz; }
            set { if (!EqualityComparer<string>.Default.Equals(Poco.Referenz, value)) { Poco.Referenz = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Referenz)); } }
        }

        private UserVM _AngelegtVon;
        public UserVM AngelegtVon
        {
            get { return _AngelegtVon; }
            private set { SetProperty(ref _AngelegtVon, value, () => { Poco.AngelegtVon = _AngelegtVon?.Poco; UpdateCalcedFields(); }); }
        }

        private UserVM _ErledigtVon;
        public UserVM ErledigtVon
        {
            get { return _ErledigtVon; }
            private set { SetProperty(ref _ErledigtVon, value, () => { Poco.ErledigtVon = _ErledigtVon?.Poco; UpdateCalcedFields(); }); }
        }

        public int EigeneDokumente
        {
            get { return Poco.EigeneDokumente; }
            set { if (!EqualityComparer<int>.Default.Equals(Poco.EigeneDokumente, value)) { Poco.EigeneDokumente = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EigeneDokumente)); } }
        }

        public AgendaArt Art
        {
            get { return Poco.Art; }
            set { if (!EqualityComparer<AgendaArt>.Default.Equals(Poco.Art, value)) { Poco.Art = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Art)); } }
        }

        private EvidenzVM _ZuEvidenz;
        public EvidenzVM ZuEvidenz
        {
            get { return _ZuEvidenz; }
            private set { SetProperty(ref _ZuEvidenz, value, () => { Poco.ZuEvidenz = _ZuEvidenz?.Poco; UpdateCalcedFields(); }); }
        }

        private RueckstandSAPVM _ZuRueckstandSAP;
        public RueckstandSAPVM ZuRueckstandSAP
        {
            get { return _ZuRueckstandSAP; }
            private set { SetProperty(ref _ZuRueckstandSAP, value, () => { Poco.ZuRueckstandSAP = _ZuRueckstandSAP?.Poco; UpdateCalcedFields(); }); }
        }

        private RueckstandWaWiVM _ZuRueckstandWaWi;
        public RueckstandWaWiVM ZuRueckstandWaWi
        {
            get { return _ZuRueckstandWaWi; }
            private set { SetProperty(ref _ZuRueckstandWaWi, value, () => { Poco.ZuRueckstandWaWi = _ZuRueckstandWaWi?.Poco; UpdateCalcedFields(); }); }
        }

        private RueckstandKopfVM _ZuRueckstandNachbestellen;
        public RueckstandKopfVM ZuRueckstandNachbestellen
        {
            get { return _ZuRueckstandNachbestellen; }
            private set { SetProperty(ref _ZuRueckstandNachbestellen, value, () => { Poco.ZuRueckstandNachbestellen = _ZuRueckstandNachbestellen?.Poco; UpdateCalcedFields(); }); }
        }

        private RetoureVM _ZuRetoure;
        public RetoureVM ZuRetoure
        {
            get { return _ZuRetoure; }
            private set { SetProperty(ref _ZuRetoure, value, () => { Poco.ZuRetoure = _ZuRetoure?.Poco; UpdateCalcedFields(); }); }
        }

        private RueckrufVM _ZuRueckruf;
        public RueckrufVM ZuRueckruf
        {
            get { return _ZuRueckruf; }
            private set { SetProperty(ref _ZuRueckruf, value, () => { Poco.ZuRueckruf = _ZuRueckruf?.Poco; UpdateCalcedFields(); }); }
        }

        private FibuExportVM _ZuFibuExport;
        public FibuExportVM ZuFibuExport
        {
            get { return _ZuFibuExport; }
            private set { SetProperty(ref _ZuFibuExport, value, () => { Poco.ZuFibuExport = _ZuFibuExport?.Poco; UpdateCalcedFields(); }); }
        }

        public DateTime? ErledigtAm
        {
            get { return Poco.ErledigtAm; }
            set { if (!EqualityComparer<DateTime?>.Default.Equals(Poco.ErledigtAm, value)) { Poco.ErledigtAm = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(ErledigtAm)); } }
        }

        #endregion

        #region Display properties

        public DateTime DatumUI => Datum.Date; // ohne Zeitanteil

        public DateTime? TerminUI => Termin?.Date; // ohne Zeitanteil

        public string AngelegtVonUI => AngelegtVon?.LoginName;

        /// <summary>
        /// Uses the creator's login name when a user closed the entry. Otherwise it shows
        /// "(autom.)" if Freigegeben is still true, which with ErledigtVon null can only come from
        /// ErledigtAm being set, and an empty string when the entry is still open.
        /// </summary>
        public string ErledigtVonUI => ErledigtVon?.LoginName ?? (Freigegeben ? "(autom.)" : "");

        public bool IsClosed => Status.IsClosed();

        public bool IsDeleted => Status.IsDeleted();

        /// <summary>
        /// Compares against midnight today, so a Termin earlier today is not overdue but any time
        /// yesterday is. Only ErledigtVon stops the flag; an entry with ErledigtAm set but no user
        /// can still show as overdue.
        /// </summary>
        public bool TerminAbgelaufen => Termin != null && Termin < DateTime.Today && ErledigtVon == null;

        /// <summary>
        /// Manual entries never count as having a system remark, even when Systembemerkung holds
        /// text.
        /// </summary>
        public bool SystembemerkungVorhanden => !String.IsNullOrEmpty(Systembemerkung) && Art != AgendaArt.Manuell;

        /// <summary>
        /// Presence is judged on Systembemerkung, but the text shown comes from SystembemerkungFK.
        /// </summary>
        public string SystembemerkungUI => SystembemerkungVorhanden ? SystembemerkungFK : null;

        /// <summary>
        /// Shows only the first line of the remark, with "..." appended when more lines follow; see
        /// GetTrimmed for the null and line-break cases.
        /// </summary>
        public string BemerkungUI => GetTrimmed(Bemerkung);

        public bool EigeneDokumenteVorhanden => EigeneDokumente > 0;

        private string _suchtext;
        public string Suchtext
        {
            get { return _suchtext; }
            set { SetProperty(ref _suchtext, value); } // darf nicht als InfraBind-Property in MetadataGenerator angelegt sein
        }

        public bool ActionCanGenerallyExecute => Status.CanGenerallyExecuteAction();
        public bool ActionCanExecute => Status.CanExecuteAction();
        public bool ActionExecuted => Status.IsActionExecuted();

        public bool ActionIsAutoprocessed
        {
            get { return Status.IsAutoProcessed();}
            set
            {
                // Assigning through the Status property reuses its compare, recompute and notify
                // path. ActionIsAutoprocessed is then raised separately, because the Status setter
                // only raises Status, and this event fires even when the new status equals the old
                // one.
                if (value) Status = Status.ChangeToIsAutoProcessed();
                else Status = Status.ChangeToIsnotAutoProcessed();
                RaisePropertyChanged(nameof(ActionIsAutoprocessed));
            }
        }

        public string EditShowButtonName => ErledigtVon == null ? "Bearbeiten" : "Anzeigen";
        public string EditShowButtonIcon => ErledigtVon == null ? "BearbeitenSymbol" : "AugeSymbol";

        /// <summary>
        /// These three properties each read the tuple, which re-evaluates the switch on Art on
        /// every access; no result is cached.
        /// </summary>
        public string ActionName => ActionAndIconName.Item1;
        public object ActionIconName => ActionAndIconName.Item2;
        public string ActionButtonName => ActionAndIconName.Item3;

        /// <summary>
        /// Maps Art to the action label, the icon key and the button caption, in that order.
        /// Several Art values share a result; for example Evidenz, RueckstandSAP, RueckstandWaWi
        /// and RueckstandBestellungErstbesteller all give ("Mail Evidenz", "NachrichtSymbol",
        /// "Mail").
        /// </summary>
        private (string, string, string) ActionAndIconName
        {
            get
            {
                switch (Art)
                {
                    case AgendaArt.Evidenz:
                    case AgendaArt.RueckstandSAP:
                    case AgendaArt.RueckstandWaWi:
                    case AgendaArt.RueckstandBestellungErstbesteller: 
                        return ("Mail Evidenz", "NachrichtSymbol", "Mail");

                    case AgendaArt.Manuell:
                        return ("Mail Manuell", "NachrichtSymbol", "Mail");

                    case AgendaArt.FibuExport:
                        return ("Mail FibuExport", "NachrichtSymbol", "Mail");

                    case AgendaArt.Retoure:
                        return ("Export Retoure", "RetoureExportierenSymbol", "Export AIT2");

                    case AgendaArt.RetoureGutschreiben:
                        return ("Retoure Gutschreiben", "RetoureExportierenSymbol", "Export AIT2");

                    case AgendaArt.Rueckstand:
                    case AgendaArt.RueckstandUI_IM:
                        return ("Export offene Lieferung", "RueckstaendeSymbol", "Export");

                    case AgendaArt.RueckstandBestellenGesamtBestellung:
                        return ("Export offene Lieferung - Gesamtbestellung", "RueckstaendeSymbol", "Export");

                    case AgendaArt.AktionenBestellen:
                        return ("Aktion bestellen", "AktionenSymbol", "Bestellen");

                    case AgendaArt.AktionenBestellenGesamtBestellung:
                        return ("Aktion bestellen - Gesamtbestellung", "AktionenSymbol", "Bestellen");
                    
                    default:
                        // For any Art not listed, the label and caption are empty and the icon is
                        // null, which is why ActionIconName is typed as object.
                        return ("", null, "");
                }
            }
        }


        #endregion

        /// <summary>
        /// Builds the lowercase text that is stored in Suchtext. Assigning Suchtext through its
        /// setter is what makes the search text notify listeners.
        /// </summary>
        private void UpdateSuchtext()
        {
            var validtexts = new StringBuilder();
            // A key-only poco contributes no text, so its Suchtext ends up as the empty string.
            if (!Poco.IsKeyOnly)
            {
                // String.Join turns null parts into empty strings, so Aufgabe "a", Bemerkung null
                // and BemerkungBeide "b" give "a  b", with two spaces.
                validtexts.Append(String.Join(" ", Aufgabe, Bemerkung, ZuEvidenz?.BemerkungBeide));
            }
            // ToLower uses the current culture; search input is presumably lowered the same way
            // when it is matched.
            Suchtext = validtexts.ToString().ToLower();
        }

        private string GetTrimmed(string text)
        {
            // "\r\n" is listed first, so a Windows line break counts as one separator rather than
            // two. A null text yields a null array.
            var lines = text?.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            if (lines != null)
            {
                // "x\ny" gives "x...". A trailing newline also adds "...", because "x\n" splits
                // into "x" and "". An empty string splits into one empty line and returns "".
                return lines.Length > 1 ? lines[0] + "..." : lines[0];
            }
            // Reached only when the text is null, so BemerkungUI shows an empty string instead of
            // null.
            return string.Empty;
        }
        // nicht als InfraBind-Propert in MetadataGenerator erfassen
        private bool _editedWhileFilterActive;
        /// <summary>
        /// A plain flag that this class stores and notifies on but never reads itself.
        /// </summary>
        public bool EditedWhileFilterActive
        {
            get { return _editedWhileFilterActive; }
            set { SetProperty(ref _editedWhileFilterActive, value); }
        }

        /// <summary>
        /// Calls the base first so that its derived state is in place before Suchtext is rebuilt
        /// from Aufgabe, Bemerkung and ZuEvidenz.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();
            UpdateSuchtext();
            RaisePropertyChanged(nameof(EigeneDokumenteVorhanden));  // du musst auch diese aufrufen, weil diese nicht autogeneriert werden
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a subclass never matches. The
        /// cast is safe only because of that type check, and the actual key comparison is delegated
        /// to Poco.EqualsKey.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other) => other != null && other.GetType() == GetType() && ((AgendaVM)other).Poco.EqualsKey(Poco);

        #region support for IIdentifyVM

        public AgendaVM ThisVM => this;
        /// <summary>
        /// An entry counts as released once either a completion time or a completing user is set;
        /// either one alone is enough. FreigegebenExplizit simply mirrors it, and
        /// NochEtwasZuErledigen is its negation.
        /// </summary>
        public bool Freigegeben => ErledigtAm.HasValue || (ErledigtVon != null);
        public bool FreigegebenExplizit => Freigegeben;
        public bool NochEtwasZuErledigen => !FreigegebenExplizit;
        
        /// <summary>
        /// An agenda entry has no document type and no surcharge, so these members return fixed
        /// values.
        /// </summary>
        public string Typ => (null);
        public bool IstZuschlag => false;
        
        /// <summary>
        /// Agenda entries are never invoices, delivery notes, credit notes or Alpha slips, so every
        /// position and header test returns false.
        /// </summary>
        public bool IsPosition_Rechnung => false;
        public bool IsKopf_Rechnung => false;
        public bool IsPosition_Tageslieferschein => false;
        public bool IsKopf_Tageslieferschein => false;
        public bool IsPosition_Gutschrift => false;
        public bool IsKopf_Gutschrift => false;
        public bool IsPosition_Alphaschein => false;
        public bool IsKopf_Alphaschein => false;

        /// <summary>
        /// Falls back to "Manuell" both when there is no archive node and when the node's Name is
        /// null.
        /// </summary>
        public string LieferantName => ArchiveNode?.Name ?? "Manuell";

        #endregion
    }
}
