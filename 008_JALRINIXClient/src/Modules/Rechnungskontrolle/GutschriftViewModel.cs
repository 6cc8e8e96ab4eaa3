/*
 * Drives a grid of Gutschrift or Lastschrift headers (GutschriftVM), each with its
 * AlphascheinPositionVM rows beneath it. It covers Freigabe and its reversal, creating and
 * striking Evidenzen, documents, Belegkette and editing, deleting or moving Storno documents.
 * OnLoadContent must run first: it fixes _gutschriftTyp and _gutschriftTypenFind, which every
 * later FindGutschriften call and the create, export and move commands read. All loads end in
 * LoadPositions, which runs a supplied loader on a worker thread, sorts and assigns Positionen on
 * the dispatcher, then updates the tab counters. In dialog mode, ShowAsDialogCommand waits on
 * tcsDialog until ExecuteConfirm or ExecuteCancel completes it, and CloseDialogCommand restores
 * the cached list.
 */
using QUAVABEX.DataModel;
using QUAVABEX.Disposable;
using QUAVABEX.Logging;
using QUAVABEX.LoggingMS;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Client.Resources;
using JALRINIX.Client.Services;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Exceptions;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;
using Polly;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Unity.Interception.Utilities;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Grid rows come in two kinds, GutschriftVM headers and their AlphascheinPositionVM positions,
    /// and nearly every handler below switches on which kind ActivePosition or the selection holds.
    /// </summary>
    public class GutschriftViewModel : BelegBaseViewModel<GutschriftVM>, IDnDBelegErstellen
    {
        private readonly ILogger _logger;
        private readonly IAlphascheinPositionDao _alphascheinPositionDao;
        private readonly IEvidenzService _evidenzService;
        private readonly IDocumentHelperService _dokumentHelperService;
        private readonly ILoginService _loginService;
        private readonly IGutschriftService _gutschriftService;
        private readonly IAlphascheinService _alphascheinService;
        private readonly IEvidenzMailService _evidenzMailService;
        private readonly IBelegService _belegService;
        private readonly IBelegketteService _belegketteService;
        private readonly IRechnungService _rechnungService;

        private string _tabName;
        public string TabName { get => _tabName; set => SetProperty(ref _tabName, value); }

        /// <summary>
        /// Set only in OnLoadContent and only ever to Gutschrift or Lastschrift, never to a Storno
        /// type. It decides the Storno type of new documents, the archive node type and the
        /// user-facing wording.
        /// </summary>
        private GutschriftTyp _gutschriftTyp;
        public GutschriftTyp GutschriftTyp => _gutschriftTyp;
        /// <summary>
        /// The tab's base type plus its Storno counterpart, for example Lastschrift and
        /// StornoLastschrift. It is passed to every FindGutschriften call and stays null until
        /// OnLoadContent has run.
        /// </summary>
        private GutschriftTyp[] _gutschriftTypenFind;

        /// <summary>
        /// Non-null only while the tab is open as a dialog. ShowAsDialogCommand awaits its Task,
        /// ExecuteConfirm and ExecuteCancel complete it, and CloseDialogCommand clears it.
        /// </summary>
        private TaskCompletionSource<object> tcsDialog;
        /// <summary>
        /// Filter state for dialog loads, filled from a ParameterEvidenzStreichen argument of
        /// ShowAsDialogCommand and reset by CloseDialogCommand. The positions of _filteredOutPocos
        /// and the ZuPosition of _ausloesendeEvidenz are removed from the dialog list.
        /// </summary>
        private ImmutableList<EvidenzMatchPoco> _filteredOutPocos = ImmutableList.Create<EvidenzMatchPoco>();
        private ImmutableList<EvidenzMatchPoco> _filteredInPocos = ImmutableList.Create<EvidenzMatchPoco>();
        private EvidenzPoco _ausloesendeEvidenz = null;
        /// <summary>
        /// Snapshot of the rows that were shown before dialog mode started. CloseDialogCommand puts
        /// it back into Positionen and then sets it to null.
        /// </summary>
        private List<GutschriftVM> _positionenCached;

        public GutschriftViewModel(
            IAlphascheinService alphascheinService,
            ILoginService loginService,
            ILogger logger,
            IGutschriftService gutschriftService,
            IAlphascheinPositionDao alphascheinPositionDao,
            IEvidenzService evidenzService,
            IEvidenzMailService evidenzMailService,
            IEinstellungenService einstellungenService,
            IBelegService belegService,
            IUnityContainer container,
            IBelegketteService belegketteService,
            IRechnungService rechnungService
            ) : base(einstellungenService)
        {
            _logger = logger;
            _alphascheinService = alphascheinService;
            _loginService = loginService;
            _gutschriftService = gutschriftService;
            _alphascheinPositionDao = alphascheinPositionDao;
            _evidenzService = evidenzService;
            _evidenzMailService = evidenzMailService;
            _belegService = belegService;
            // The container is used only here: it resolves the helper with its "typ" constructor
            // parameter overridden to the Gutschrift ZuordnungsTyp, so all document handling in
            // this view model uses that assignment type.
            _dokumentHelperService = container.Resolve<IDocumentHelperService>(new Unity.Resolution.ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.Gutschrift));
            _belegketteService = belegketteService;
            _rechnungService = rechnungService;
            // These flags turn on document export and Beleg editing in the base class;
            // DoDokumenteExport and the BelegBearbeiten region supply the matching actions.
            ShowDokumentExport = true;
            ShowBelegBearbeitung = true;
        }

        #region Dokumente
        /// <summary>
        /// Documents always belong to the header. An active position is mapped to its
        /// KopfFull.GutschriftFull, so selecting any row of a Gutschrift shows the same documents.
        /// </summary>
        protected override void LoadDokumente()
        {
            switch (ActivePosition)
            {
                case AlphascheinPositionVM ap:
                    LoadDokumente(ap.KopfFull.GutschriftFull);
                    break;
                case GutschriftVM k:
                    LoadDokumente(k);
                    break;
                case null:
                    LoadDokumente(null);
                    break;
                default:
                    LoadDokumente(null);
                    break;
            }
        }

        private void LoadDokumente(GutschriftVM kopf)
        {
            // Only the four Gutschrift, Lastschrift and Storno types can carry documents. Any
            // other type, or no header at all, shows the "no document possible" state, and the
            // boolean tells the helper whether the cause was an empty selection.
            if (kopf == null || (kopf.Typ != GutschriftTyp.Gutschrift
                && kopf.Typ != GutschriftTyp.Lastschrift
                && kopf.Typ != GutschriftTyp.StornoGutschrift
                && kopf.Typ != GutschriftTyp.StornoLastschrift)
                )
            {
                LoadDocumentsNoDocumentPossible(_dokumentHelperService, kopf == null);

                return;
            }
            // Enabling the panel and clearing the disabled text must happen here, because an
            // earlier selection may have left it disabled through the branch above.
            DokumenteEnabled = true;
            DokumenteDisabledText = string.Empty;

            _dokumentHelperService.LoadDokumente(Dokumente, kopf.Poco);
        }

        /// <summary>
        /// The first element is always true. The id is the header's id for both kinds of row and
        /// null when nothing suitable is active.
        /// </summary>
        protected override (bool, int?) GetActiveKopfId()
        {
            return (true, ActivePosition switch
            {
                AlphascheinPositionVM a => a.KopfFull.Gutschrift.Id,
                GutschriftVM g => g.Id,
                _ => null
            });
        }
        #endregion

        #region Freigabe
        /// <summary>
        /// Returns true at once when no position has a difference without an Evidenz; expected
        /// positions (IstErwarteteAlphaPos) never count. Otherwise the type of freigabeObject picks
        /// the warning text: a header, a single position or a collection of positions. An object of
        /// any other type is logged and treated as a refusal. The single-position check comes
        /// before the collection check. True is returned only when the user picks the Freigeben
        /// button, and Cancel is both the default and the escape button.
        /// </summary>
        private async Task<bool> FreigabeCheckForDifferenzenAndAskUser(IEnumerable<AlphascheinPositionVM> freigabeNecessary, object freigabeObject)
        {
            const string title = "Obleza Digital";

            // Erwartete APs nicht berücksichtigen!
            if (!freigabeNecessary
                .Where(ap => ap.Status.HatDifferenz && !ap.Status.EvidenzAngelegt && !ap.IstErwarteteAlphaPos)
                .Any()
            )
            {
                return true;
            }
            // A custom Freigeben button with the mnemonic 'f' that reuses the standard OK
            // automation id.
            var buttonOK = new MessageBoxButton("Freigeben", 'f', MessageBoxButtonIcon.OK, MessageBoxButton.ButtonOK.AutomationId);
            var buttonCancel = MessageBoxButton.ButtonCancel;
            var options = new List<MessageBoxButton>() { buttonOK, MessageBoxButton.ButtonCancel };
            MessageBoxButton buttonRet;

            if (freigabeObject is GutschriftVM k)
            {
                string GsOderLs = k.Poco.IsGutschriftTyp ? "Gutschrift" : "Lastschrift";
                buttonRet = await ShowMessageBox("Es wurden noch nicht alle Differenzen dieser " + GsOderLs + " bearbeitet,\nindem entsprechende Evidenzen angelegt oder die Positionen auch ohne\nEvidenz einzeln freigegeben wurden.\n\n" +
                   "Mit der Freigabe der gesamten " + GsOderLs + " geben Sie die betroffenen\nPositionen frei, ohne Evidenz über die Differenzen zu führen.\n\n" +
                   "Wie wollen Sie fortfahren?", MessageType.Warning, title, options, buttonCancel, buttonCancel);
            }
            else if (freigabeObject is AlphascheinPositionVM)
            {
                buttonRet = await ShowMessageBox("Die Position weist eine Differenz auf, die noch nicht in Evidenz genommen wurde.\n\n" +
                   "Wollen Sie die Position freigeben, ohne die Differenz in Evidenz zu nehmen?", MessageType.Warning, title, options, buttonCancel, buttonCancel);
            }
            else if (freigabeObject is IEnumerable<AlphascheinPositionVM>)
            {
                buttonRet = await ShowMessageBox("Einige Positionen weisen Differenzen auf, die noch nicht in Evidenz genommen wurden.\n\n" +
                    "Wollen Sie die Positionen freigeben, ohne die Differenzen in Evidenz zu nehmen?", MessageType.Warning, title, options, buttonCancel, buttonCancel);
            }
            else
            {
                _logger.LogErrorWC("Unbehandelter Fall.");
                return false;
            }
            // Compares by reference against the buttonOK instance created above, so only that
            // exact button counts as consent.
            return buttonRet == buttonOK;
        }

        /// <summary>
        /// Reverses the Freigabe of the selected headers or of the selected positions of one
        /// header. It then reruns Evidenz matching, reruns Rechnung matching when the service
        /// requests it, and reloads everything. Errors are reported, followed by a reload as well.
        /// </summary>
        protected override async Task FreigabeAufheben(IFreigabeVM freigabeVM)
        {
            try
            {
                ChangePosition(freigabeVM);

                MatchingRequiredInfo matchInfo = new MatchingRequiredInfo();

                // Prüfe, ob Kopfzeile
                IEnumerable<GutschriftVM> kopfVMs = SelectedOrActivePositionen.Where(x => x is GutschriftVM).Cast<GutschriftVM>();
                IEnumerable<AlphascheinPositionVM> posVMs = SelectedOrActivePositionen.Where(x => x is AlphascheinPositionVM).Cast<AlphascheinPositionVM>();

                // Freigaben older than three months cannot be reversed unless the login service's
                // user check returns true. The check uses FreigegebenAm.AddMonths(3) compared with
                // UtcNow, so a Freigabe three months and one day old is refused. Any single row
                // over the limit blocks the whole selection.
                if ((kopfVMs.Where(p => p.FreigegebenAm != null).Any(p => ((DateTime)p.FreigegebenAm).AddMonths(3) < DateTime.UtcNow)
                    || posVMs.Where(p => p.FreigegebenAm != null).Any(p => ((DateTime)p.FreigegebenAm).AddMonths(3) < DateTime.UtcNow)) && !_loginService.GetIsBridalinUser())
                {
                    await ShowMessageBox("Freigaben, die mehr als drei Monate zurückliegen, können nicht mehr aufgehoben werden.");
                    return;
                }

                List<AlphascheinPoco> reloadPosPks = new List<AlphascheinPoco>();

                // Builds the header list for the Folgebelege check. With headers selected, only
                // those that are currently freigegeben are used. With positions selected, the
                // header matching the first position's Gutschrift is used; UpdateFreigabeCanExec
                // lets positions of only one Alphaschein head through, so the first position
                // stands for all of them.
                List<GutschriftVM> freigabeNecessary =
                    kopfVMs.Any() ?
                    kopfVMs.Where(k => k.Freigegeben).ToList() :
                    Positionen.Where(p => p.Poco.EqualsKey(posVMs.First().KopfFull.Gutschrift.Poco)).ToList();

                // #22769: Check für Folgebelege und frage ggf. nach
                // eventuell betroffene Rechnung/Elek/Kommiband/Papier
                if (!await CheckFolgebelegeAufheben(freigabeNecessary))
                {
                    return;
                }

                if (kopfVMs.Any())
                {
                    foreach (var gutschriftVM in kopfVMs.Where(k => k.Freigegeben))
                    {
                        // The service receives the header's Alphaschein carrying the positions as
                        // the view model currently holds them, not as they were loaded into the
                        // poco.
                        var gs = gutschriftVM.Poco.Copy();
                        gs.Alphaschein.AlphascheinPositionen = gutschriftVM.Positionen.Select(p => p.Poco).ToList();
                        // matchInfo is passed by reference so the service can record whether a new
                        // Rechnung matching run is needed.
                        _alphascheinService.FreigabeAufheben(gs.Alphaschein, ref matchInfo);

                        // A null IsDeltaFilterActive is treated as active. Touched headers and
                        // positions are then flagged EditedWhileFilterActive.
                        if (IsDeltaFilterActive ?? true)
                        {
                            gutschriftVM.EditedWhileFilterActive = true;
                            gutschriftVM.Positionen.ForEach(p => p.EditedWhileFilterActive = true);
                        }
                        reloadPosPks.Add(gs.Alphaschein);
                    }
                }
                else if (posVMs.Any())
                {
                    // Only positions that are currently freigegeben are sent to the service;
                    // positions that are already open are skipped.
                    IEnumerable<AlphascheinPositionVM> freigabeNecessaryPos = posVMs.Where(p => p.Freigegeben);
                    _alphascheinService.FreigabeAufheben(freigabeNecessaryPos.Select(p => p.Poco).ToArray(), ref matchInfo);

                    if (IsDeltaFilterActive ?? true)
                    {
                        freigabeNecessaryPos?.Select(p => p.KopfFull.GutschriftFull)?.ForEach(k => k.EditedWhileFilterActive = true);
                        freigabeNecessaryPos?.ForEach(p => p.EditedWhileFilterActive = true);
                    }
                    reloadPosPks.Add(freigabeNecessaryPos.Select(p => p.Poco).First().Kopf);
                }
                else
                {
                    return;
                }

                // Keeps the loading indicator on while matching and the reload run, and turns it
                // off again on exit, including when an exception leaves the block.
                using (new ExecuteAroundLifetime(
                    () => IsLoadingPositionen = true,
                    () => IsLoadingPositionen = false
                ))
                {
                    // Matching runs on the thread pool. Evidenz matching always runs, and Rechnung
                    // matching runs only when the Aufheben call set matchInfo.ReMatch.
                    await Task.Run(() =>
                    {
                        _evidenzService.PerformBelegMatching();
                        // wenn sich durch Aufheben der Freigabe was getan hat --> erneutes matching startet
                        if (matchInfo.ReMatch)
                        {
                            _rechnungService.PerformMatching();
                        }
                    }
                    );

                    await ReloadData();
                }
            }
            catch (UserFriendlyErrorException ex)
            {
                // After a handled error the data is reloaded so the grid shows the stored state
                // rather than the partly edited view models.
                await this.HandleUserFriendlyErrorException(_logger, ex);
                await ReloadData();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Aufheben der Freigabe einer Gutschrift/Lastschrift.");
                await ShowMessageBox("Beim Aufheben der Freigabe ist ein Fehler aufgetreten.\n" +
                    "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);
                await ReloadData();
            }

            // Published after success and after caught errors. It is skipped by the early returns
            // for the three-month limit, the declined Folgebelege dialog and an empty selection.
            EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();
        }

        /// <summary>
        /// Asks the service for the Rechnungen (Item1) and Tageslieferscheine (Item2) linked to the
        /// given headers. If both lists are empty it returns true without a dialog. Otherwise it
        /// lists every Folgebeleg sorted by SortComparerKopf, and only the Aufheben button gives
        /// true.
        /// </summary>
        private async Task<bool> CheckFolgebelegeAufheben(List<GutschriftVM> gutschriften)
        {
            var btnAufheben = new MessageBoxButton("Aufheben", -1, MessageBoxButtonIcon.OK, "aufhebenButton");
            var options = new List<MessageBoxButton>() { btnAufheben, MessageBoxButton.ButtonCancel };

            var res = _gutschriftService.FindZusammenhaengendeBelegeFreigabeAufheben(gutschriften.Select(a => a.Poco).ToList(), true);
            var rechnungen = res.Item1;
            var tages = res.Item2;

            if (!rechnungen.Any() && !tages.Any())
            {
                return true;
            }

            // Both kinds are merged into one IRechnungPoco list so that a single sort covers them.
            List<IRechnungPoco> folgebelege = new List<IRechnungPoco>(rechnungen.Concat<IRechnungPoco>(tages));
            var result = new StringBuilder();
            result.AppendLine("Die Aufhebung von Freigaben bedingt die Aufhebung von Folgebelegen:\n");

            result.AppendLine("RECHNUNGEN:");
            foreach (var re in folgebelege.OrderBy(x => x, RechnungPoco.SortComparerKopf))
            {
                // Rechnung oder Elek oder Kommiband

                if ((re is RechnungPoco && (re as RechnungPoco).Typ != RechnungTyp.Sammelrechnung)
                    || (re is TageslieferscheinPoco && (re as TageslieferscheinPoco).Typ == TageslieferscheinTyp.Kommiband))
                {
                    result.AppendLine("   • Rechnung " + re.Belegnummer + " vom " + re.Belegdatum.ToString("dd.MM.yyy"));
                }
                else if (re is TageslieferscheinPoco && (re as TageslieferscheinPoco).Typ == TageslieferscheinTyp.Papierpost)
                {
                    result.AppendLine("   • Lieferschein " + re.Belegnummer + " vom " + re.Belegdatum.ToString("dd.MM.yyy"));
                }
                else if (re is RechnungPoco && (re as RechnungPoco).Typ == RechnungTyp.Sammelrechnung)
                {
                    // Single() requires the Sammelrechnung to have exactly one position and throws
                    // otherwise. The as-cast yields null when that position is not a
                    // GutschriftPoco, which gives the "Sammellieferschein" label.
                    var firstPos = (re as RechnungPoco).RechnungsPositionen.Single() as GutschriftPoco;
                    string belegtyp = firstPos == null ? "Sammellieferschein" : (firstPos.IsGutschriftTyp ? "Gutschrift" : "Lastschrift");
                    result.AppendLine("   • " + belegtyp + " " + re.Belegnummer + " vom " + re.Belegdatum.ToString("dd.MM.yyy"));
                }
                else
                {
                    result.AppendLine("   • Erwartete Rechnung für Beleg " + re.Belegnummer + " vom " + re.Belegdatum.ToString("dd.MM.yyy"));
                }
            }

            if (result.ToString() == string.Empty)
            {
                return true;
            }

            result.AppendLine("\nWie wollen Sie fortfahren?");

            // Cancel is passed as both the default and the escape button, so a plain Enter or
            // Escape does not reverse anything.
            var buttonRet = await ShowMessageBox(result.ToString(), MessageType.Warning, "Obleza Digital", options, MessageBoxButton.ButtonCancel, MessageBoxButton.ButtonCancel);

            return buttonRet == btnAufheben;
        }
        #endregion
        #region Evidenz
        /// <summary>
        /// For a header it builds a key-only placeholder position under the header's Alphaschein,
        /// marked as a manual Evidenz position and kept out of matching, and opens the Streichen
        /// view; a confirmation reloads only that header. For a position it works on a deep copy,
        /// so the dialog does not edit the grid row directly.
        /// </summary>
        protected override async Task ExecuteShowEvidenzStreichen(IFreigabeVM freigabeVM)
        {
            ChangePosition(freigabeVM);

            switch (ActivePosition)
            {
                case GutschriftVM gutschrift:
                    {
                        AlphascheinPositionPoco posStreichen = new AlphascheinPositionPoco()
                        {
                            Kopf = new AlphascheinPoco() { Id = gutschrift.Alphaschein.Id, IsKeyOnly = true },
                            IstManuelleEvidenzPosition = true,
                            ExcludeFromMatching = true
                        };
                        // KopfFull is set to the real Alphaschein view model so that the dialog
                        // can reach the header, while the poco itself only carries the key.
                        AlphascheinPositionVM posStreichenVM = new AlphascheinPositionVM(posStreichen) { KopfFull = gutschrift.Alphaschein };

                        CurrentStreichenNotification = new EvidenzStreichenNotification() { AlphascheinPosition = posStreichenVM };
                        var result = await EvidenzStreichenNotification.HandleNotification(CurrentStreichenNotification, EvidenzStreichenViewRequest, RegionContext.ShowTabsAsDialogCommand);
                        if (result.Confirmed)
                        {
                            await LoadPositionenReloadByPK(gutschrift.Poco);
                        }
                        break;
                    }
                case AlphascheinPositionVM position:
                    {
                        AlphascheinPositionVM posStreichenVM = new AlphascheinPositionVM(position.Poco.CopyDeep()) { KopfFull = position.KopfFull };

                        CurrentStreichenNotification = new EvidenzStreichenNotification() { AlphascheinPosition = posStreichenVM };
                        var result = await EvidenzStreichenNotification.HandleNotification(CurrentStreichenNotification, EvidenzStreichenViewRequest, RegionContext.ShowTabsAsDialogCommand);
                        if (result.Confirmed)
                        {
                            // Marks the header and position as edited so the delta filter handles
                            // them. Lookups go by Alphaschein id, and SingleOrDefault throws if
                            // two headers share that id.
                            if (IsDeltaFilterActive ?? true)
                            {
                                var kopfEntry = Positionen.SingleOrDefault(k => k.Alphaschein.Id == position.Kopf.Id);
                                if (kopfEntry != null)
                                    kopfEntry.EditedWhileFilterActive = true;

                                var posEntry = kopfEntry?.Positionen?.SingleOrDefault(p => p.Id == position.Id);
                                if (posEntry != null)
                                    posEntry.EditedWhileFilterActive = true;
                            }

                            // A manual Evidenz position is handled by making its header active and
                            // reloading just that header; any other position causes a full reload.
                            if (position.IstManuelleEvidenzPosition)
                            {
                                ChangePosition(position.KopfFull.GutschriftFull);
                                await LoadPositionenReloadByPK(position.KopfFull?.Gutschrift.Poco);
                            }
                            else
                            {
                                await ReloadData();
                            }
                        }
                        break;
                    }
            }
            // Focus goes back to the grid in every case, including a confirmed dialog, a cancelled
            // dialog and an active row of neither kind.
            IsDataGridFocused = true;
        }

        /// <summary>
        /// Same split as ExecuteShowEvidenzStreichen: a header gets a placeholder position, while a
        /// position is passed directly. After a confirmation the data is reloaded first and then
        /// OpenMail runs with the returned notification, so the mail step comes after the grid is
        /// current.
        /// </summary>
        protected override async Task ExecuteCreateEvidenz(IFreigabeVM freigabeVM)
        {
            ChangePosition(freigabeVM);

            switch (ActivePosition)
            {
                case GutschriftVM gutschrift:
                    {
                        AlphascheinPositionPoco posNeu = new AlphascheinPositionPoco() { Kopf = new AlphascheinPoco() { Id = gutschrift.Alphaschein.Id, IsKeyOnly = true }, IstManuelleEvidenzPosition = true, ExcludeFromMatching = true };
                        AlphascheinPositionVM posVM = new AlphascheinPositionVM(posNeu) { KopfFull = gutschrift.Alphaschein };

                        var notification = await CreateEvidenzViewRequest.Raise(new EvidenzNotification() { RekoLieferant = RekoLieferant, Position = posVM, Gutschrift = gutschrift });
                        if (notification.Confirmed)
                        {
                            await LoadPositionenReloadByPK(gutschrift.Poco);

                            await EvidenzNotification.OpenMail(notification, this, _evidenzMailService, _logger, RekoLieferant);
                        }
                        break;
                    }
                case AlphascheinPositionVM position:
                    {
                        GutschriftVM gutschrift = position.KopfFull.GutschriftFull;

                        var notification = await CreateEvidenzViewRequest.Raise(new EvidenzNotification() { RekoLieferant = RekoLieferant, Position = position, Gutschrift = gutschrift });
                        if (notification.Confirmed)
                        {
                            if (IsDeltaFilterActive ?? true)
                            {
                                // This lookup matches by key equality (IsEqualKey), whereas the
                                // Streichen handler compares Alphaschein ids.
                                var kopfEntry = Positionen.SingleOrDefault(k => k.Alphaschein.IsEqualKey(position.Kopf));
                                if (kopfEntry != null)
                                    kopfEntry.EditedWhileFilterActive = true;

                                var posEntry = kopfEntry?.Positionen?.SingleOrDefault(p => p.IsEqualKey(position));
                                if (posEntry != null)
                                    posEntry.EditedWhileFilterActive = true;
                            }

                            await ReloadData();
                            await EvidenzNotification.OpenMail(notification, this, _evidenzMailService, _logger, RekoLieferant);
                        }
                        break;
                    }
            }
            IsDataGridFocused = true;
        }

        /// <summary>
        /// When the command carries a row, only that row is checked; otherwise the whole selection
        /// is. false means the target state is "not freigegeben".
        /// </summary>
        protected override bool FreigabeAufhebenCanExec(IFreigabeVM freigabeVM)
        {
            return UpdateFreigabeCanExec(false, freigabeVM == null ? SelectedOrActivePositionen : new object[] { freigabeVM });
        }

        protected override bool FreigabeCanExec(IFreigabeVM freigabeVM)
        {
            return UpdateFreigabeCanExec(true, freigabeVM == null ? SelectedOrActivePositionen : new object[] { freigabeVM });
        }
        #endregion

        #region Dialog
        /// <summary>
        /// Runs only while the tab is a dialog. It turns the selection into a list of
        /// AlphascheinPositionPoco objects, stores the list as DialogResult, then completes
        /// tcsDialog. DialogResult must be set before SetResult, because the waiting
        /// ShowAsDialogCommand resumes on completion.
        /// </summary>
        protected override async Task ExecuteConfirm()
        {
            await base.ExecuteConfirm();
            if (tcsDialog != null)
            {
                List<AlphascheinPositionPoco> selectedPositions = new List<AlphascheinPositionPoco>();
                foreach (GutschriftVM k in SelectedOrActivePositionen.OfType<GutschriftVM>().ToList())
                {
                    // Hier wird eine Position angelegt, die nur zum Evidenzmatching verwendet wird
                    AlphascheinPositionPoco pos = new AlphascheinPositionPoco()
                    {
                        IstManuelleEvidenzPosition = true,
                        ExcludeFromMatching = true
                    };
                    pos.Kopf = k.Alphaschein.Poco.CopyDeep();
                    pos.Kopf.Gutschrift = k.Poco.CopyDeep();

                    selectedPositions.Add(pos);
                }
                foreach (AlphascheinPositionVM p in SelectedOrActivePositionen.OfType<AlphascheinPositionVM>().ToList())
                {
                    // Hier wird eine Position aus dem Rechnungskontrolltab kopiert
                    AlphascheinPositionPoco pos = p.Poco.CopyDeep();
                    pos.Kopf = p.KopfFull.Poco.CopyDeep();
                    pos.Kopf.Gutschrift = p.KopfFull.GutschriftFull.Poco.CopyDeep();

                    selectedPositions.Add(pos);
                }
                RegionContext.DialogResult = selectedPositions;
                tcsDialog.SetResult(null);
            }
        }
        protected override async Task ExecuteCancel()
        {
            await base.ExecuteCancel();
            if (tcsDialog != null)
            {
                // A null DialogResult tells the caller that nothing was chosen; tcsDialog is still
                // completed so the waiting command can finish.
                RegionContext.DialogResult = null;
                tcsDialog.SetResult(null);
            }
        }

        /// <summary>
        /// Only enabled in dialog mode. It needs a non-empty selection in which every row passes
        /// CanStreichen, so a single ineligible row disables confirmation.
        /// </summary>
        protected override bool CanExecuteConfirm()
        {
            base.CanExecuteConfirm();
            bool ret = false;
            if (!IsDialog)
            {
                return false;
            }
            if (SelectedOrActivePositionen != null)
            {
                List<IFreigabeVM> selectedOrActive = SelectedOrActivePositionen.Cast<IFreigabeVM>().ToList();
                if (selectedOrActive.Any())
                {
                    ret = selectedOrActive.All(CanStreichen);
                }
            }
            return ret;
        }

        protected override bool CanExecuteCancel()
        {
            base.CanExecuteCancel();
            return IsDialog;
        }

        protected override bool CanExecuteShowEvidenzStreichen(IFreigabeVM freigabeVM)
        {
            return CanStreichen(freigabeVM);
        }

        /// <summary>
        /// Uses the explicit row, or else the active one. Positions with a difference never
        /// qualify. Other positions qualify unless they are manual Evidenz positions whose
        /// proposals are not yet processed, for example IstManuelleEvidenzPosition true with
        /// EvidenzVorschlaegeBearbeitet false gives false. A header qualifies only for the two
        /// Storno types.
        /// </summary>
        private bool CanStreichen(IFreigabeVM freigabeVM)
        {
            var activePosition = freigabeVM ?? ActivePosition;
            switch (activePosition)
            {
                case AlphascheinPositionVM a:
                    if (a.IstDifferenz)
                    {
                        // Differenzen dürfen nicht in Evidenz genommen werden
                        return false;
                    }
                    return !a.IstManuelleEvidenzPosition || a.EvidenzVorschlaegeBearbeitet;
                case GutschriftVM g:
                    return g.Typ == GutschriftTyp.StornoGutschrift || g.Typ == GutschriftTyp.StornoLastschrift;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A header needs Status.IstManuell and must not be freigegeben. A position needs
        /// CanViewOrEditEvidenzen and must either not be a manual Evidenz position or still have
        /// unprocessed proposals, which is the reverse of the manual case in CanStreichen.
        /// </summary>
        protected override bool CanExecuteCreateEvidenz(IFreigabeVM freigabeVM)
        {
            var activePosition = freigabeVM ?? ActivePosition;
            switch (activePosition)
            {
                case GutschriftVM g:
                    return g.Status.IstManuell && !g.Status.Freigegeben;
                case AlphascheinPositionVM a:
                    return a.Status.CanViewOrEditEvidenzen && (!a.IstManuelleEvidenzPosition || !a.EvidenzVorschlaegeBearbeitet);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Shared check for Freigabe (targetStateFreigegeben true) and Aufheben (false). The
        /// selection must be non-empty and must not mix headers and positions. The command is
        /// enabled when at least one row would change state.
        /// </summary>
        private bool UpdateFreigabeCanExec(bool targetStateFreigegeben, object[] freigabeVMToCheckArray)
        {
            if (freigabeVMToCheckArray == null || !freigabeVMToCheckArray.Any())
            {
                return false;
            }

            IEnumerable<GutschriftVM> kopfVMsInUI = freigabeVMToCheckArray.Where(x => x is GutschriftVM).Cast<GutschriftVM>();
            IEnumerable<AlphascheinPositionVM> posVMsInUI = freigabeVMToCheckArray.Where(x => x is AlphascheinPositionVM).Cast<AlphascheinPositionVM>();

            if (kopfVMsInUI.Any() && posVMsInUI.Any())
            {
                // Nur Gutschriftkopfzeilen ODER Positionszeilen freigeben
                return false;
            }
            if (!kopfVMsInUI.Any() && !posVMsInUI.Any())
            {
                // Auswahl leer
                return false;
            }

            // Mehrere Kopfzeilen nur, wenn bei keiner noch etwas zu erledigen ist
            if (targetStateFreigegeben && kopfVMsInUI.Skip(1).Any() && kopfVMsInUI.Any(k => k.Status_NochEtwasZuErledigen))
            {
                return false;
            }

            // Gutschriftkopfzeile(n), löse Freigabe aus
            if (kopfVMsInUI.Any())
            {
                return kopfVMsInUI.Any(p => p.Freigegeben != targetStateFreigegeben);
            }
            else
            {
                // Position
                if (posVMsInUI.Select(p => p.Kopf.Poco).Distinct(AlphascheinPoco.KeyEqComparer).Skip(1).Any())
                {
                    // Positionen aus mehr als einem Alphascheinkopf --> Fehler
                    return false;
                }
                // Zuschlag positions never enable the command on their own; at least one
                // non-Zuschlag position must differ from the target state.
                return posVMsInUI.Any(p => p.Freigegeben != targetStateFreigegeben && !p.IstZuschlag);
            }
        }

        /// <summary>
        /// Header path: checks, one difference question per header, the Folgebelege check, then
        /// Freigeben for every Alphaschein on a worker thread and a reload of those headers.
        /// Position path: the same checks for one header, then Freigeben of its open positions and
        /// a reload of that header. Any early return happens before the service is called.
        /// </summary>
        protected override async Task Freigabe(IFreigabeVM freigabeVM)
        {
            try
            {
                ChangePosition(freigabeVM);
                MatchingRequiredInfo matchInfo = new MatchingRequiredInfo();
                // Prüfe, ob Kopfzeile
                IEnumerable<GutschriftVM> kopfVMsInUI = SelectedOrActivePositionen.Where(x => x is GutschriftVM).Cast<GutschriftVM>();
                IEnumerable<AlphascheinPositionVM> posVMsInUI = SelectedOrActivePositionen.Where(x => x is AlphascheinPositionVM).Cast<AlphascheinPositionVM>();

                if (kopfVMsInUI.Any())
                {
                    // A deferred query over the selection: it is evaluated again each time it is
                    // used below.
                    var freigabeNecessary = kopfVMsInUI.Where(p => !p.Freigegeben);

                    // Mehrere Kopfzeilen nur, wenn bei keiner noch etwas zu erledigen ist
                    bool allowFreigabe = !freigabeNecessary.Skip(1).Any();
                    if (!allowFreigabe)
                    {
                        allowFreigabe = freigabeNecessary.All(k => !k.Status_NochEtwasZuErledigen);
                    }
                    if (!allowFreigabe)
                    {
                        return;
                    }

                    // Vorher prüfen, ob für eine der abhängigen Positionen
                    // noch Vorschläge bearbeitet werden müssen
                    if (freigabeNecessary.Any(k => k.Alphaschein.EvidenzVorschlaegeOffen))
                    {
                        await ShowMessageBox("Bitte bearbeiten Sie die Vorschläge zur Streichung von Evidenzen,\n" +
                            "indem Sie alle Vorschläge explizit annehmen oder ablehnen.\n\n" +
                            "Erst danach können die entsprechenden " + (freigabeNecessary.First().Poco.IsGutschriftTyp ? "Gutschriften" : "Lastschriften") + " freigegeben werden.",
                            MessageType.Error);
                        return;
                    }

                    // Prüfen, ob noch Positionen mit Differenzen offen sind, und wenn ja, nachfragen, ob diese
                    // ohne Evidenz freigegeben werden sollen

                    // Ausgewählte Kopfzeilen
                    List<AlphascheinPoco> listReload = new List<AlphascheinPoco>();
                    foreach (var gutschriftVM in freigabeNecessary)
                    {
                        // Only positions that are not yet freigegeben are checked for differences.
                        // Declining for any header ends the whole operation before anything is
                        // saved.
                        if (!await FreigabeCheckForDifferenzenAndAskUser(gutschriftVM.Positionen.Where(p => !p.Freigegeben), gutschriftVM))
                        {
                            return;
                        }

                        if (IsDeltaFilterActive ?? true)
                        {
                            gutschriftVM.EditedWhileFilterActive = true;
                            gutschriftVM.Positionen.ForEach(p => p.EditedWhileFilterActive = true);
                        }

                        // The copied header's Alphaschein carries the current positions; the same
                        // list drives both the Freigeben calls and the reload below.
                        var gs = gutschriftVM.Poco.Copy();
                        gs.Alphaschein.AlphascheinPositionen = gutschriftVM.Positionen.Select(p => p.Poco).ToList();
                        listReload.Add(gs.Alphaschein);
                    }

                    // #22769: Check für Folgebelege und frage ggf. nach, ob die Folgebelege freigegeben werden dürfen
                    if (!await CheckFolgebelegeFreigeben(freigabeNecessary.ToList()))
                    {
                        return;
                    }

                    using (new ExecuteAroundLifetime(
                        () => IsLoadingPositionen = true,
                        () => IsLoadingPositionen = false
                    ))
                    {
                        // Each Alphaschein is released separately with the logged-in user, and
                        // matchInfo collects results across the calls.
                        await Task.Run(() =>
                        {
                            foreach (var alphaschein in listReload)
                            {
                                _alphascheinService.Freigeben(alphaschein, _loginService.LoggedInUser, ref matchInfo);
                            }
                        }
                        );

                        // Only the released headers are reloaded, found by the Gutschrift pocos of
                        // the prepared copies.
                        await LoadPositionenReloadByPK(listReload.Select(a => a.Gutschrift).ToArray());
                    }
                    EventAggregator.GetEvent<GutschriftUpdateEvent>().Publish();
                }
                else if (posVMsInUI.Any())
                {
                    // Single() requires the first position's header to be present in Positionen
                    // exactly once.
                    GutschriftVM gutschrift = Positionen.Single(p => p.Poco.EqualsKey(posVMsInUI.First().KopfFull.Gutschrift.Poco));
                    IEnumerable<AlphascheinPositionVM> positionen = Positionen.Single(p => p.Poco.EqualsKey(gutschrift.Poco)).Positionen;

                    // Any selected position that still has open Evidenz proposals blocks the
                    // Freigabe; the message wording follows the number of selected positions.
                    if (posVMsInUI.Any(p => p.EvidenzVorschlaegeOffen))
                    {
                        // Abhängige Position hat noch Vorschläge: Dann dürfen die Positionen
                        // nicht freigegeben werden
                        await ShowMessageBox("Bitte bearbeiten Sie die Vorschläge zur Streichung von Evidenzen,\n" +
                            "indem Sie alle Vorschläge explizit annehmen oder ablehnen.\n\n" +
                            (posVMsInUI.Count() == 1 ? "Erst danach kann die Position freigegeben werden." : "Erst danach können die Positionen freigegeben werden."),
                            MessageType.Error);
                        return;
                    }

                    IEnumerable<AlphascheinPositionVM> freigabeNecessary = posVMsInUI.Where(p => !p.Freigegeben);
                    // Picks the argument shape for the difference question: with two or more open
                    // positions it passes the collection, and with one it passes that position,
                    // which chooses the matching message text.
                    object freigabeStorniermethode = freigabeNecessary.Skip(1).Any() ? freigabeNecessary : (object)freigabeNecessary.First();

                    if (!await FreigabeCheckForDifferenzenAndAskUser(freigabeNecessary, freigabeStorniermethode))
                    {
                        return;
                    }

                    // True when every position of the header is either already freigegeben or part
                    // of the selection, meaning the header will be fully released, so its
                    // Folgebelege must be confirmed too.
                    if (positionen.All(p => p.FreigegebenAm != null || posVMsInUI.Any(p2 => p2.Poco.EqualsKey(p.Poco))))
                    {
                        // Wenn alle angehängten Positionen danach freigegeben sind: auch prüfen, ob die Kopfzeile noch
                        // Folgebelege hat, ggf. entsprechend nachfragen
                        if (!await CheckFolgebelegeFreigeben(new List<GutschriftVM>() { gutschrift }))
                        {
                            return;
                        }
                    }

                    if (IsDeltaFilterActive ?? true)
                    {
                        gutschrift.EditedWhileFilterActive = true;
                        freigabeNecessary.ForEach(p => p.EditedWhileFilterActive = true);
                    }

                    // This call runs on the calling thread, unlike the header path, and the reload
                    // that follows covers only the position's header.
                    _alphascheinService.Freigeben(freigabeNecessary.Select(p => p.Poco), _loginService.LoggedInUser, out IEnumerable<AlphascheinPoco> daKopf, ref matchInfo);
                    await LoadPositionenReloadByPK(freigabeNecessary.First().KopfFull.Gutschrift.Poco);
                    EventAggregator.GetEvent<GutschriftUpdateEvent>().Publish();
                }
            }
            catch (UserFriendlyErrorException ex)
            {
                await this.HandleUserFriendlyErrorException(_logger, ex);
                return;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler bei der Freigabe einer Gutschrift/Lastschrift.");
                await ShowMessageBox("Bei der Freigabe ist ein Fehler aufgetreten.\n" +
                    "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);
                return;
            }
        }

        /// <summary>
        /// An empty result returns true with no dialog. Otherwise it lists the Folgebelege that
        /// will be released again automatically, and only Yes gives true.
        /// </summary>
        private async Task<bool> CheckFolgebelegeFreigeben(List<GutschriftVM> gutschriften)
        {
            var folgebelege = _gutschriftService.FindFolgebelegeFreigabe(gutschriften.Select(a => a.Poco).ToList());

            if (!folgebelege.Any())
            {
                return true;
            }

            var belegeList = new StringBuilder();
            foreach (var re in folgebelege)
            {
                belegeList.AppendLine("   • Rechnung " + re.Belegnummer + " vom " + re.Belegdatum.ToString("dd.MM.yyy"));
            }

            var ret = await ShowMessageBox("Die gelisteten Folgebelege werden automatisch wieder freigegeben:\n\n" + belegeList.ToString() + "\n" +
                "Wollen Sie fortfahren?",
                MessageType.Warning, "Obleza Digital", MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonYes, MessageBoxButton.ButtonNo);

            return ret == MessageBoxButton.ButtonYes;
        }

        /// <summary>
        /// Reloads the given headers and merges them into the current list. Headers that are
        /// requested but not returned are removed, and other old rows are kept, with reloaded ones
        /// replaced by key. For example, with old rows A, B and C and a reload of B and C that
        /// returns only B', the result is A and B'. A returned header that is not already in the
        /// list is not added. LoadPositions then re-sorts the result.
        /// </summary>
        private Task LoadPositionenReloadByPK(params GutschriftPoco[] primaryKeys)
        {
            // Captured before the worker starts, so the merge works against the list as it was
            // when the reload was requested.
            var oldPositions = Positionen;

            return LoadPositions(
                (_, ct) =>
                {
                    List<GutschriftVM> newPositions = new List<GutschriftVM>();
                    var gutschriften = _gutschriftService.FindByPkEager(primaryKeys);
                    var removedPks = primaryKeys.Except(gutschriften, GutschriftPoco.KeyEqComparer).ToList();

                    foreach (var gutschrift in gutschriften)
                    {
                        GutschriftVM gu = new GutschriftVM(gutschrift);
                        // Each reloaded header gets the same Storno handling and back-links as in
                        // a full load, so handlers that follow KopfFull.GutschriftFull keep
                        // working.
                        ProcessStornoBelege(new[] { gu });
                        GutschriftenLoadedPostProcessing(gu);
                        newPositions.Add(gu);
                    }
                    ct.ThrowIfCancellationRequested();
                    // Behalte die nicht neu geladenen Positionen bei, ersetze aber die neu geladenen
                    return oldPositions
                        .Where(a => !removedPks.Contains(a.Poco, GutschriftPoco.KeyEqComparer))
                        .Select(a => newPositions.SingleOrDefault(n => a.Poco.EqualsKey(n.Poco)) ?? a)
                        .ToList();
                },
                LoadDataCt
            );
        }
        #endregion

        /// <summary>
        /// Returns early with the loading flag cleared when the region is not visible. Otherwise it
        /// sets the tab type from RegionContext.Bezeichnung (the Gutschriften tab name gives
        /// Gutschrift, any other value gives Lastschrift) before base.OnLoadContent runs, then
        /// empties the grid and sets up the subscriptions and dialog commands.
        /// </summary>
        protected override void OnLoadContent(bool initialLoad)
        {
            if (!RegionContext.IsVisible)
            {
                // die Gutschriftansicht ist nicht aktiv: kann eigentlich nicht vorkommen
                IsLoadingPositionen = false;
                return;
            }

            _gutschriftTyp = RegionContext.Bezeichnung == RechnungskontrolleTab.Gutschriften.ToString() ? GutschriftTyp.Gutschrift : GutschriftTyp.Lastschrift;
            TabName = _gutschriftTyp == GutschriftTyp.Gutschrift ? RechnungskontrolleTab.Gutschriften.ToString() : RechnungskontrolleTab.Lastschriften.ToString();
            if (_gutschriftTyp == GutschriftTyp.Gutschrift)
            {
                _gutschriftTypenFind = new GutschriftTyp[] { GutschriftTyp.Gutschrift, GutschriftTyp.StornoGutschrift };
            }
            else
            {
                _gutschriftTypenFind = new GutschriftTyp[] { GutschriftTyp.Lastschrift, GutschriftTyp.StornoLastschrift };
            }

            base.OnLoadContent(initialLoad);

            HideAvpKalkulieren = true;
            HideSammelfreigabe = true;

            Positionen = new ObservableCollection<GutschriftVM>();

            IsLoadingPositionen = true;

            // Every Evidenz update triggers a reload; OnUnloadContent removes this subscription.
            EventAggregator.GetEvent<EvidenzUpdateEvent>().Subscribe(ReloadDataAsyncFire);
            // Caches the current rows (the preloaded ones if present) and, for an
            // Evidenz-Streichen parameter, stores the filters. It then enters dialog mode and
            // reloads, which takes the dialog branch of LoadPositionenComplete. The command's task
            // only finishes when ExecuteConfirm or ExecuteCancel completes the new tcsDialog.
            RegionContext.ShowAsDialogCommand = new AsyncDelegateCommand<object>(async (arg) =>
            {
                var notification = arg as RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification;

                _positionenCached = (PositionenPreloaded ?? Positionen).ToList();

                if (notification?.Parameter is RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification.ParameterEvidenzStreichen evidenzStreichenParameter)
                {
                    // Missing lists become empty lists, but the triggering Evidenz is stored
                    // exactly as passed.
                    _filteredOutPocos = evidenzStreichenParameter.FilteredOut ?? ImmutableList.Create<EvidenzMatchPoco>();
                    _filteredInPocos = evidenzStreichenParameter.FilteredIn ?? ImmutableList.Create<EvidenzMatchPoco>();
                    _ausloesendeEvidenz = evidenzStreichenParameter.AusloesendeEvidenz;
                }

                IsDialog = true;
                await ReloadData();
                RegionContext.DialogResult = null;

                IsDataGridFocused = false;
                tcsDialog = new TaskCompletionSource<object>();
                await tcsDialog.Task;
            }, (obj) => true);

            // Undoes everything ShowAsDialogCommand set up and restores the cached rows; it
            // expects _positionenCached to have been filled by that command.
            RegionContext.CloseDialogCommand = new Prism.Commands.DelegateCommand(() =>
            {
                _filteredOutPocos = ImmutableList.Create<EvidenzMatchPoco>();
                _filteredInPocos = ImmutableList.Create<EvidenzMatchPoco>();
                _ausloesendeEvidenz = null;
                IsDataGridFocused = false;
                IsDialog = false;
                tcsDialog = null;
                Positionen = new ObservableCollection<GutschriftVM>(_positionenCached);
                _positionenCached = null;
            });
        }

        /// <summary>
        /// Removes the event handlers so that a hidden tab no longer reloads.
        /// </summary>
        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();
            EventAggregator.GetEvent<ReloadSpecificEvent>().Unsubscribe(ReloadSpecific);

            EventAggregator.GetEvent<EvidenzUpdateEvent>().Unsubscribe(ReloadDataAsyncFire);
        }

        protected override bool ShowBemerkungCanExec()
        {
            switch (ActivePosition)
            {
                case GutschriftVM k:
                    return k.Status.CanViewOrEditBemerkung;
                case AlphascheinPositionVM p:
                    return p.Status.CanViewOrEditBemerkung;
                case null:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// For a header it edits the Alphaschein's FreigabeBemerkung, and for a position its own
        /// FreigabeBemerkung; both are read-only once freigegeben. A confirmation writes the text,
        /// saves it through UpdateBemerkung and reloads the affected header. The update event and
        /// the refocus happen even after a cancel.
        /// </summary>
        protected override async Task ShowBemerkungExecute()
        {
            var activeVM = ActivePosition;
            switch (activeVM)
            {
                case GutschriftVM position:
                    // Zeige die Freigabebemerkung des Alphascheins in der Notification an
                    BemerkungNotification notification = await BemerkungViewRequest.Raise(new BemerkungNotification()
                    {
                        Bemerkung = position.Alphaschein.FreigabeBemerkung,
                        Systembemerkung = position.Systembemerkung,
                        IsReadonly = position.Freigegeben
                    });
                    if (notification.Confirmed)
                    {
                        position.Alphaschein.FreigabeBemerkung = notification.Bemerkung;
                        _alphascheinService.UpdateBemerkung(position.Alphaschein.Poco);
                        await LoadPositionenReloadByPK(position.Poco);
                    }
                    break;
                case AlphascheinPositionVM position:
                    // Zeige die Freigabebemerkung der Position in der Notification an
                    BemerkungNotification notification2 = await BemerkungViewRequest.Raise(new BemerkungNotification()
                    {
                        Bemerkung = position.FreigabeBemerkung,
                        Systembemerkung = position.Systembemerkung,
                        IsReadonly = position.Freigegeben
                    });
                    if (notification2.Confirmed)
                    {
                        position.Poco.FreigabeBemerkung = notification2.Bemerkung;
                        _alphascheinService.UpdateBemerkung(position.Poco);
                        await LoadPositionenReloadByPK(position.KopfFull.Gutschrift.Poco);
                    }
                    break;
            }
            EventAggregator.GetEvent<GutschriftUpdateEvent>().Publish();
            IsDataGridFocused = true;
        }

        /// <summary>
        /// Passes the collection change and the header's poco to CheckAddDocument and adds the
        /// returned value to EigeneDokumente: on the header itself, or on the Alphaschein (Kopf)
        /// for a position row.
        /// </summary>
        protected override void HandleDokumenteCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (ActivePosition)
            {
                case GutschriftVM g:
                    g.EigeneDokumente += _dokumentHelperService.CheckAddDocument(e, g.Poco);
                    break;
                case AlphascheinPositionVM p:
                    p.Kopf.EigeneDokumente += _dokumentHelperService.CheckAddDocument(e, p.KopfFull.GutschriftFull.Poco);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Acts only when the object is both an IGutschriftVM and an AlphascheinPositionVM whose Id
        /// equals the active row's. It then copies the object's data into the active row's poco and
        /// recalculates its derived fields.
        /// </summary>
        private void ReloadSpecific(object obj)
        {
            if (obj is IGutschriftVM g && ActivePosition.Id == g.Id && obj is AlphascheinPositionVM p)
            {
                p.Poco.CopyDeepIntoInternal((ActivePosition as AlphascheinPositionVM).Poco);
                (ActivePosition as AlphascheinPositionVM).UpdateCalcedFields();
            }
        }

        /// <summary>
        /// In Belegkette mode outside a dialog, only the chain's Gutschrift or Lastschrift results
        /// are reloaded by key, according to the tab type; in all other cases a full load runs.
        /// </summary>
        protected override async Task ReloadData()
        {
            await base.ReloadData();

            if (IsBelegketteActive && !IsDialog)
            {
                if (_gutschriftTyp == GutschriftTyp.Gutschrift)
                {
                    await LoadPositionenReloadByPK(BelegketteInfo.GutschriftResult.Result.ToArray());
                }
                else if (_gutschriftTyp == GutschriftTyp.Lastschrift)
                {
                    await LoadPositionenReloadByPK(BelegketteInfo.LastschriftResult.Result.ToArray());
                }
            }
            else
            {
                await LoadPositionenComplete(LoadDataCt);
            }
        }

        /// <summary>
        /// Chooses the source: the Belegkette results; a date-filtered query when IsFiltered is set
        /// outside a dialog; otherwise the unfiltered query. The dialog list is then reduced by the
        /// stored filters. Storno handling and post-processing follow, with a cancellation check
        /// between the steps.
        /// </summary>
        private async Task LoadPositionenComplete(CancellationToken loadCt)
        {
            await LoadPositions((rekoLieferant, ct) =>
            {
                List<GutschriftVM> positionen = new List<GutschriftVM>();

                if (IsBelegketteActive && !IsDialog)
                {
                    // Im Belegkettenmodus: nur die betreffenden Belege laden
                    if (_gutschriftTyp == GutschriftTyp.Gutschrift)
                    {
                        positionen = new List<GutschriftVM>(BelegketteInfo.GutschriftResult.Result.Select(g => new GutschriftVM(g)));
                    }
                    else if (_gutschriftTyp == GutschriftTyp.Lastschrift)
                    {
                        positionen = new List<GutschriftVM>(BelegketteInfo.LastschriftResult.Result.Select(g => new GutschriftVM(g)));
                    }
                }
                else
                {
                    if (IsFiltered && !IsDialog)
                    {
                        // A ticked DateFilterDisabledIsChecked passes false as ignoreDates and an
                        // unticked one passes null, which is what FindGutschriften receives along
                        // with the date range.
                        bool? ignoreDates = FilterApplied.DateFilterDisabledIsChecked ? (bool?)false : null;
                        positionen = new List<GutschriftVM>(_gutschriftService.FindGutschriften(rekoLieferant, ignoreDates, _gutschriftTypenFind, FilterApplied.VonDatum, FilterApplied.BisDatum).Select(g => new GutschriftVM(g)));
                    }
                    else
                    {
                        positionen = new List<GutschriftVM>(_gutschriftService.FindGutschriften(rekoLieferant, false, _gutschriftTypenFind).Select(g => new GutschriftVM(g)));
                    }

                    if (IsDialog)
                    {
                        // Herausgefilterte Positionen entfernen

                        IEnumerable<AlphascheinPositionPoco> filteredOutPositions = _filteredOutPocos?.Select(evMatch => evMatch?.AlphascheinPosition);
                        List<AlphascheinPositionPoco> filteredOut = filteredOutPositions?.ToList();

                        if (_ausloesendeEvidenz != null)
                        {
                            // The triggering Evidenz's own position is removed as well.
                            filteredOut.Add(_ausloesendeEvidenz.ZuPosition);
                        }

                        // Every filtered-out position is searched in every header and at most one
                        // match by key is removed per header.
                        foreach (var pos in filteredOut)
                        {
                            foreach (GutschriftVM gutschrift in positionen)
                            {
                                AlphascheinPositionVM position = gutschrift.Positionen.FirstOrDefault(p => p.Poco.EqualsKey(pos));
                                if (position != null)
                                {
                                    gutschrift.Positionen.Remove(position);
                                }
                            }
                        }
                        // Headers left without positions are dropped, so a header whose only
                        // position was the triggering Evidenz's ZuPosition disappears from the
                        // dialog.
                        positionen = positionen.Where(a => a.Positionen.Count > 0).ToList();
                    }
                }

                ct.ThrowIfCancellationRequested();
                // Positionen ersetzen, wenn aufgrund von Storno neu geladen werden muss
                ProcessStornoBelege(positionen);

                ct.ThrowIfCancellationRequested();
                // Nacharbeiten
                GutschriftenLoadedPostProcessing(positionen);

                ct.ThrowIfCancellationRequested();
                return positionen;
            }, loadCt);
        }

        /// <summary>
        /// Public and static so other code can prepare GutschriftVM lists the same way.
        /// </summary>
        public static void GutschriftenLoadedPostProcessing(ICollection<GutschriftVM> gutschriften)
        {
            foreach (var g in gutschriften)
            {
                GutschriftenLoadedPostProcessing(g);
            }
        }

        /// <summary>
        /// Sets up the back-links: the Alphaschein's GutschriftFull points to the header and each
        /// position's KopfFull points to the Alphaschein. Many handlers here read
        /// p.KopfFull.GutschriftFull, so every loaded header must pass through this before use.
        /// Derived fields are recalculated last, after the links exist.
        /// </summary>
        public static void GutschriftenLoadedPostProcessing(GutschriftVM gutschrift)
        {
            gutschrift.Alphaschein.GutschriftFull = gutschrift;
            foreach (var pos in gutschrift.Positionen)
            {
                pos.KopfFull = gutschrift.Alphaschein;
            }
            gutschrift.UpdateCalcedFields();
        }

        /// <summary>
        /// RekoLieferant and the mode flags are read once on the calling thread so the worker does
        /// not read view-model state. The loader and the sort run on the thread pool under
        /// DataGridLoadingPolicy, and the result is applied after a dispatcher access check.
        /// filteredPositions feeds only the counters.
        /// </summary>
        private async Task LoadPositions(Func<ArchiveNodePoco, CancellationToken, List<GutschriftVM>> getGutschriftVMs, CancellationToken ct)
        {
            var rekoLieferant = RekoLieferant;
            bool isBelegketteActive = IsBelegketteActive;
            bool isFiltered = IsFiltered;
            bool isDialog = IsDialog;

            using (new ExecuteAroundLifetime(
                () =>
                {
                    IsLoadingPositionen = true;
                    LoadingErrorMessage = null;
                },
                () =>
                {
                    // When the load is cancelled, the loading flag is left as it is.
                    if (!ct.IsCancellationRequested)
                    {
                        IsLoadingPositionen = false;
                    }
                }
                ))
            {
                // The final true asks the policy to continue on the captured context, which puts
                // the code after the await back on the dispatcher for VerifyAccess and the
                // property assignments.
                await DataGridLoadingPolicy.ExecuteAsync(async (_) =>
                {
                    var (newPositionen, filteredPositions) = await Task.Run(() =>
                    {
                        var originalPositionen = new ObservableCollection<GutschriftVM>(getGutschriftVMs(rekoLieferant, ct).OrderBy(a => a.Poco, GutschriftPoco.SortComparerKopf));

                        // In Belegkette or dialog mode, the counters count exactly the loaded
                        // rows.
                        bool useFilteredPositions = isBelegketteActive || isDialog;

                        IEnumerable<GutschriftVM> filtered;
                        if (useFilteredPositions)
                        {
                            filtered = originalPositionen;
                        }
                        else if (isFiltered)
                        {
                            try
                            {
                                // With a user filter active, the counters come from a separate
                                // unfiltered query, so they do not depend on the date filter. The
                                // positions of these view models are linked to their Alphaschein
                                // here because they do not pass through post-processing.
                                filtered = _gutschriftService.FindGutschriften(rekoLieferant, false, _gutschriftTypenFind).Select(n => new GutschriftVM(n)).ToList();
                                ct.ThrowIfCancellationRequested();
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Fehler beim Laden der Gutschriften");
                                // If that query fails, the error is logged and filtered becomes
                                // null. The counters below then fall back to Differenzen true and
                                // OffeneElemente 0.
                                filtered = null;
                            }
                            if (filtered != null)
                            {
                                foreach (var gsv in filtered)
                                {
                                    foreach (var p in gsv.Positionen)
                                    {
                                        p.KopfFull = gsv.Alphaschein;
                                    }
                                    gsv.UpdateCalcedFields();
                                }
                            }
                        }
                        else
                        {
                            // Without a filter, only rows that are not yet freigegeben count as
                            // open.
                            filtered = originalPositionen.Where(p => !p.Freigegeben);
                        }

                        ct.ThrowIfCancellationRequested();

                        return (originalPositionen, filtered);
                    }, ct
                    );

                    ct.ThrowIfCancellationRequested();
                    CurrentDispatcher.VerifyAccess();

                    Positionen = newPositionen;
                    if (isBelegketteActive || isDialog)
                    {
                        // Belegkette and dialog mode show a plain count in the special header
                        // instead of the Differenzen and OffeneElemente values.
                        RegionContext.SpecialHeaderModeCount = filteredPositions.Count();
                    }
                    else
                    {
                        // Die Count-Anzeige in den Tabüberschriften soll immer die gefilterten anzeigen
                        RegionContext.Differenzen = filteredPositions?.Any(HasWarning) ?? true;
                        RegionContext.OffeneElemente = filteredPositions?.Count() ?? 0;
                    }
                }, ct, true);
            }
        }

        /// <summary>
        /// Ersetzt bei Stornobelegen den stornierten Beleg durch den tatsächlichen Beleg
        /// und ergänzt bei stornierten Belegen den stornierenden Beleg
        /// </summary>
        /// <param name="positionen">Positionszeilen</param>
        private void ProcessStornoBelege(IEnumerable<GutschriftVM> positionen)
        {
            // Erster Fall: ersetze den stornierten Beleg durch den tatsächlichen Beleg
            foreach (GutschriftVM g in positionen
                .Where(g => g.IsStorno && g.StornoVonGutschrift != null))
            {
                // One service lookup per Storno row; the freshly loaded original replaces the
                // reference taken from the row itself.
                GutschriftPoco gutschriftPoco = _gutschriftService.FindByPk(g.StornoVonGutschrift.Poco);
                g.SetRealStornoVonGutschrift(new GutschriftVM(gutschriftPoco));
            }

            // Zweiter Fall: Beleg wurde storniert. Einfügen des stornierenden Belegs:
            foreach (GutschriftVM g in positionen
                .Where(g => g.StorniertAm != null))
            {
                // One service call per cancelled row. StorniertVonGutschrift is set only when a
                // Storno document is found and is otherwise left unchanged.
                GutschriftPoco stornoBeleg = _gutschriftService.GetStornoBelegZu(g.Poco);
                if (stornoBeleg != null)
                {
                    g.StorniertVonGutschrift = new GutschriftVM(stornoBeleg);
                }
            }
        }

        public static bool HasWarning(GutschriftVM vm)
        {
            return vm.Status.NochEtwasZuErledigen;
        }

        #region Belegkette
        /// <summary>
        /// An explicit startBeleg takes precedence over the active row. A position starts the chain
        /// from its header, and other objects do nothing.
        /// </summary>
        protected override void StarteBelegkette(int? changeToTab = null, object startBeleg = null, bool selectVorgaenger = false, bool selectErledigt = false)
        {
            switch (startBeleg ?? ActivePosition)
            {
                case GutschriftVM g:
                    StarteBelegkette(g.Poco, changeToTab);
                    break;
                case AlphascheinPositionVM p:
                    StarteBelegkette(p.KopfFull.GutschriftFull.Poco, changeToTab);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// PrepareNewLoadOperation comes first so the chain uses the current LoadDataCt.
        /// AllFinished is not awaited; failures are only logged. The start event carries the chain
        /// info to its subscribers.
        /// </summary>
        private void StarteBelegkette(GutschriftPoco gutschrift, int? changeToTab)
        {
            PrepareNewLoadOperation();
            BelegketteInfo belegketteInfo = _belegketteService.StartBelegkette(false, gutschrift, searchText: null, changeToTab: changeToTab, ct: LoadDataCt);
            belegketteInfo.AllFinished.FireAndLogException(_logger);
            EventAggregator.GetEvent<BelegketteStartEvent>().Publish(belegketteInfo);
        }

        /// <summary>
        /// Enabled only for a header, or a position's header, whose Id is not 0.
        /// </summary>
        protected override bool CanExecuteStarteBelegkette()
        {
            return ActivePosition switch
            {
                GutschriftVM g => g.Id != 0,
                AlphascheinPositionVM p => p.KopfFull.GutschriftFull.Id != 0,
                _ => false
            };
        }

        /// <summary>
        /// Runs a full load with the chain's own cancellation token instead of LoadDataCt.
        /// </summary>
        protected override async Task ReloadStartBelegkette(BelegketteInfo info)
        {
            await LoadPositionenComplete(info.CancellationToken);
        }
        #endregion Belegkette

        #region Dokumente export
        /// <summary>
        /// Returns the export work rather than running it. The tab is chosen from TabName, and
        /// _dokumentenExportSuccess receives the helper's result when the action runs.
        /// </summary>
        protected override Action<CancellationToken, IProgressViewModel> DoDokumenteExport(ArchiveTreeModel treeModel, ArchiveNodePoco rekoLieferant, DateTime von, DateTime bis, String exportPfad)
        {
            return (token, model) =>
            {
                _dokumentenExportSuccess = _dokumentHelperService.ExportDokumente(treeModel, rekoLieferant, TabName == RechnungskontrolleTab.Gutschriften.ToString() ? RechnungskontrolleTab.Gutschriften : RechnungskontrolleTab.Lastschriften, von, bis, exportPfad, token, model.Update);
            };
        }
        #endregion Dokumente export

        #region BelegBearbeiten
        /// <summary>
        /// New documents are always of the tab's Storno type, dated today, for the current
        /// RekoLieferant. The archive node type follows the tab, and success publishes
        /// GutschriftUpdateEvent.
        /// </summary>
        protected override async Task ExecuteCreateBeleg(Object document)
        {
            GutschriftVM belegNeu = new GutschriftVM(new GutschriftPoco()
            {
                Typ = (_gutschriftTyp == GutschriftTyp.Gutschrift) ? GutschriftTyp.StornoGutschrift : GutschriftTyp.StornoLastschrift,
                Belegdatum = DateTime.Today,
                RekoLieferant = RekoLieferant
            });
            await ExecuteCreateBeleg(belegNeu, (_gutschriftTyp == GutschriftTyp.Gutschrift) ? ArchiveNodeTyp.Gutschrift : ArchiveNodeTyp.Lastschrift, ArchiveTreeModel, document,
                () => EventAggregator.GetEvent<GutschriftUpdateEvent>().Publish());
        }

        #region Modify Beleg
        /// <summary>
        /// Only an unreleased header without freigegebene Folgebelege (Item1 of the service result,
        /// queried with false) can be edited. Its archive node must be found in the loaded tree.
        /// After the dialog, a save or a document change either jumps to the document's new place
        /// or reloads the header.
        /// </summary>
        protected override async Task ExecuteModifyBeleg()
        {
            // Hole editierten Beleg; Durch Commands sichergestellt dass exakt 1 Pos. gewählt ist.
            var activePosition = ActivePosition;
            GutschriftVM gutschrift = activePosition as GutschriftVM;
            if (gutschrift == null)
            {
                return;
            }
            if (gutschrift.Freigegeben)
            {
                await ShowMessageBox("Das Bearbeiten eines freigegebenen Beleges ist nicht möglich.", MessageType.Error);
                return;
            }
            // Fehlermeldung, wenn es Folgebelege gibt
            if (_gutschriftService.FindZusammenhaengendeBelegeFreigabeAufheben(new List<GutschriftPoco>() { gutschrift.Poco }, false).Item1.Any())
            {
                await ShowMessageBox("Das Bearbeiten des Beleges ist nicht möglich, da es freigegebene Folgebelege gibt.", MessageType.Error);
                return;
            }

            BelegPoco beleg = _belegService.GetBelegForGutschrift(gutschrift.Poco);
            beleg.Gutschrift = gutschrift.Poco.Copy();

            ArchiveNodePoco relativeArchivePath;
            // The Beleg's archive node is replaced with the tree model's own instance. The Parent
            // check after the dialog uses that node.
            bool found = ArchiveTreeModel.AllNodes.TryGetValue(beleg.ArchiveNode, out relativeArchivePath);
            if (!found)
            {
                _logger.LogError("Archivbaumknoten {KnotenId} für Beleg {BelegId} konnte im Modell nicht gefunden werden!", beleg.ArchiveNode?.Id, beleg.Id);
                await ShowMessageBox("Das Bearbeiten des Beleges ist derzeit nicht möglich. Versuchen Sie es nach einem Programmneustart nochmal.\n" +
                    "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);
                return;
            }
            beleg.ArchiveNode = relativeArchivePath;

            BelegNotification nBelegNeu = new BelegNotification()
            {
                Beleg = beleg,
                CanEditBaseData = gutschrift.Typ == GutschriftTyp.StornoLastschrift || gutschrift.Typ == GutschriftTyp.StornoGutschrift,
                CanChangeType = CanExecuteDeleteBeleg(gutschrift)
            };
            BelegNotification nBelegRes = await BelegErstellenViewRequest.Raise(nBelegNeu);

            if (nBelegRes.Confirmed || nBelegRes.DocumentsChanged)
            {
                // If the saved document now belongs to a different Reko tab or a different
                // RekoLieferant, the grid jumps to it instead of reloading the current header.
                if (!RegionContext.RekoTab.Poco.EqualsKey(nBelegRes.Beleg.ArchiveNode) ||
                    !RegionContext.RekoLieferant.Poco.EqualsKey(nBelegRes.Beleg.ArchiveNode.Parent))
                {
                    // Rekoknotenwechsel
                    JumpToResultBeleg(nBelegRes);
                }
                else
                {
                    if (nBelegRes.DocumentsChanged)
                    {
                        // Makes the document list reload even though the active row stays the
                        // same.
                        ForceLoadDocuments = true;
                    }

                    // Nach dem Speichern den betroffenen Beleg neu laden
                    await LoadPositionenReloadByPK(gutschrift.Poco);
                    EventAggregator.GetEvent<GutschriftUpdateEvent>().Publish();
                }
            }
        }

        protected override bool CanExecuteModifyBeleg()
        {
            return ActivePosition is GutschriftVM t && CanExecuteModifyBeleg(t);
        }

        /// <summary>
        /// Only unreleased StornoGutschrift and StornoLastschrift headers can be modified; all
        /// other types are refused.
        /// </summary>
        private bool CanExecuteModifyBeleg(GutschriftVM t)
        {
            if (t.Typ == GutschriftTyp.StornoLastschrift || t.Typ == GutschriftTyp.StornoGutschrift)
            {
                return !t.Status.Freigegeben;
            }
            else
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Asks for confirmation first. It then refuses released headers and headers with manual
        /// Evidenz positions, deletes the Beleg together with its RekoBeleg, reloads everything and
        /// publishes the update. Rows of other kinds are ignored.
        /// </summary>
        protected override async Task ExecuteDeleteBeleg()
        {
            switch (ActivePosition)
            {
                case GutschriftVM positionDelete:
                    if (await ShowMessageBox("Wollen Sie die " + (_gutschriftTyp == GutschriftTyp.Gutschrift ? "Gutschrift" : "Lastschrift") + " " + positionDelete.Belegnummer + " löschen und den dazugehörigen Beleg im Archiv als ungültig markieren?",
                        MessageType.Question, buttons: MessageBoxButton.ButtonsYesNo, buttonDefault: MessageBoxButton.ButtonNo) == MessageBoxButton.ButtonNo)
                    {
                        return;
                    }

                    if (positionDelete.Freigegeben)
                    {
                        await ShowMessageBox("Das Löschen des Beleges ist nicht möglich, da dieser bereits freigegeben ist.\n" +
                            "Um den Beleg löschen zu können, muss die Freigabe aufgehoben werden.", MessageType.Error);
                        return;
                    }

                    if (positionDelete.Positionen?.Any(p => p.IstManuelleEvidenzPosition) == true)
                    {
                        await ShowMessageBox("Das Löschen des Beleges ist nicht möglich, da es Evidenzen dazu gibt.\n" +
                            "Um den Beleg löschen zu können, müssen die Evidenzen zuvor manuell entfernt werden.", MessageType.Error);
                        return;
                    }

                    // BelegPoco holen; ggf. RekoBeleg aufräumen
                    BelegPoco beleg = _belegService.GetBelegForGutschrift(positionDelete.Poco);
                    _belegService.DeleteBelegAndRekoBeleg(beleg);

                    await ReloadData();
                    EventAggregator.GetEvent<GutschriftUpdateEvent>().Publish();
                    break;
            }
        }

        protected override bool CanExecuteDeleteBeleg()
        {
            return ActivePosition is GutschriftVM t && CanExecuteDeleteBeleg(t);
        }

        /// <summary>
        /// Deletable means modifiable and without manual Evidenz positions. The same rule decides
        /// CanChangeType in the edit dialog and whether a move is allowed.
        /// </summary>
        private bool CanExecuteDeleteBeleg(GutschriftVM a)
        {
            return CanExecuteModifyBeleg(a) && a?.Positionen?.Any(p => p.IstManuelleEvidenzPosition) != true;
        }
        #endregion

        #region BelegVerschieben

        /// <summary>
        /// Moves only the selected Storno headers. The node type comes from the active header:
        /// StornoLastschrift gives Lastschrift, anything else gives Gutschrift. The callback loads
        /// each Beleg, attaches its Gutschrift, syncs it from the RekoBeleg and moves all of them
        /// to the chosen supplier with that node type.
        /// </summary>
        protected override async Task ExecuteBelegVerschiebenZuLieferant(object parameter)
        {
            ICollection<IFreigabeVM> positionenToMove;
            if (!(ActivePosition is GutschriftVM))
            {
                return;
            }

            positionenToMove = SelectedOrActivePositionen.Where(x => x is GutschriftVM a && (a.Typ == GutschriftTyp.StornoLastschrift || a.Typ == GutschriftTyp.StornoGutschrift)).Cast<IFreigabeVM>().ToList();

            ArchiveNodeTyp belegTyp = ((GutschriftVM)ActivePosition).Typ == GutschriftTyp.StornoLastschrift ? ArchiveNodeTyp.Lastschrift : ArchiveNodeTyp.Gutschrift;
            List<GutschriftPoco> sammelPocos = positionenToMove.Cast<GutschriftVM>().Select(k => k.Poco).ToList();

            await base.ExecuteBelegVerschiebenZuLieferant(positionenToMove, (res) =>
            {
                List<BelegPoco> belegPocos = sammelPocos.Select(x =>
                {
                    BelegPoco k = _belegService.GetBelegForGutschrift(x);
                    k.Gutschrift = x;
                    _belegService.SyncBelegFromRekoBeleg(k);
                    return k;
                }).ToList();
                _belegService.MoveBelegAndRekoBeleg(belegPocos, res.ZielLieferant, belegTyp);
            }, belegTyp);

            EventAggregator.GetEvent<GutschriftUpdateEvent>().Publish();
        }

        /// <summary>
        /// Enabled only when the active row is a header and every selected row is a header that
        /// could be deleted.
        /// </summary>
        protected override bool CanExecuteBelegVerschiebenZuLieferant(object parameter)
        {
            return ActivePosition is GutschriftVM &&
                SelectedOrActivePositionen.All(x => x is GutschriftVM a && CanExecuteDeleteBeleg(a));
        }
        #endregion
    }
}
