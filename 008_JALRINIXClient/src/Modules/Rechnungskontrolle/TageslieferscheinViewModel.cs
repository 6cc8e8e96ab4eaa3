/*
 * A view model for a grid of delivery-note heads (TageslieferscheinVM) and their positions,
 * covering loading, documents, evidences, remarks, Freigabe and its reversal, Belegkette
 * navigation and Sammellieferschein editing, deletion and moving. Data is read through the
 * injected services on a background task and then assigned to Positionen on the dispatcher thread.
 * Commands act on ActivePosition, SelectedOrActivePositionen or MarkedItems, handling heads and
 * positions in separate branches. After changing data, they reload only the affected heads by
 * primary key or the whole list, and often publish TageslieferscheinUpdateEvent. The CanExec
 * methods decide when these commands are offered.
 */
using QUAVABEX.Disposable;
using QUAVABEX.DataModel;
using QUAVABEX.LoggingMS;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Services;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Exceptions;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Unity;
using Unity.Interception.Utilities;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// The grid holds TageslieferscheinVM heads, but ActivePosition can also be a position, either
    /// an AlphascheinVM or a TageslieferscheinPositionZuschlagVM. That is why most members switch
    /// on the runtime type of the current item.
    /// </summary>
    public class TageslieferscheinViewModel : BelegBaseViewModel<TageslieferscheinVM>, IDnDBelegErstellen
    {
        #region Fields

        private readonly ILogger _logger;
        private readonly IAlphascheinService _alphascheinService;
        private readonly IDocumentHelperService _dokumentHelperService;
        /// <summary>
        /// These are the three head types (Abrufschein, Tageslieferschein and Sammellieferschein)
        /// that every Find call in this class asks the service for.
        /// </summary>
        private readonly TageslieferscheinTyp[] _typsToDisplay;
        private readonly ILoginService _loginService;
        private readonly ITageslieferscheinService _tageslieferscheinService;
        private readonly IEvidenzMailService _evidenzMailService;
        private readonly IBelegService _belegService;
        private readonly IBelegketteService _belegketteService;
        private readonly IRechnungService _rechnungService;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Everything injected here is kept in the fields, except the container. The container is
        /// used once, to resolve the document helper for this tab.
        /// </summary>
        public TageslieferscheinViewModel(
            IAlphascheinService alphascheinService,
            ILoginService loginService,
            ILogger logger,
            ITageslieferscheinService tageslieferscheinService,
            IEvidenzMailService evidenzMailService,
            IEinstellungenService einstellungenService,
            IBelegService belegService,
            Unity.IUnityContainer container,
            IBelegketteService belegketteService,
            IRechnungService rechnungService) : base(einstellungenService)
        {
            _logger = logger;
            _alphascheinService = alphascheinService;
            _typsToDisplay = new[] { TageslieferscheinTyp.Abrufschein, TageslieferscheinTyp.Tageslieferschein,
                                     TageslieferscheinTyp.Sammellieferschein };
            _loginService = loginService;
            _tageslieferscheinService = tageslieferscheinService;
            _evidenzMailService = evidenzMailService;
            _belegService = belegService;
            // Resolved with a "typ" parameter override so that this helper instance is bound to
            // ZuordnungsTyp.Rechnungskontrolle_Tageslieferschein. Calls that need another mapping
            // pass the typ explicitly, as LoadDokumente does for the predecessor's documents.
            _dokumentHelperService = container.Resolve<IDocumentHelperService>(
                new Unity.Resolution.ParameterOverride("typ",
                DocumentHelperService.ZuordnungsTyp.Rechnungskontrolle_Tageslieferschein));
            _belegketteService = belegketteService;
            _rechnungService = rechnungService;

            // Both flags are set once at construction and are not changed anywhere in this class.
            ShowDokumentExport = true;
            ShowBelegBearbeitung = true;
        }

        #endregion Constructors

        #region Methods

        #region LoadContent

        /// <summary>
        /// Builds an empty Positionen collection with the loading flag set and subscribes to
        /// AlphascheinUpdateEvent. OnUnloadContent removes that subscription again.
        /// </summary>
        protected override void OnLoadContent(bool initialLoad)
        {
            // When the region is not visible, the method only clears the loading indicator and
            // returns. The base load, the new collection and the event subscription are all
            // skipped.
            if (!RegionContext.IsVisible)
            {
                IsLoadingPositionen = false;
                return;
            }

            base.OnLoadContent(initialLoad);

            Positionen = new ObservableCollection<TageslieferscheinVM>();
            IsLoadingPositionen = true;

            // An AlphascheinUpdateEvent triggers ReloadDataAsyncFire. The subscription lives until
            // OnUnloadContent removes it.
            EventAggregator.GetEvent<Events.AlphascheinUpdateEvent>().Subscribe(ReloadDataAsyncFire);

            HideEvidenzStreichen = true;
            HideAvpKalkulieren = true;
        }

        protected override Task OnShowContent(bool initialShow)
        {
            return base.OnShowContent(initialShow);
        }

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();

            EventAggregator.GetEvent<Events.AlphascheinUpdateEvent>().Unsubscribe(ReloadDataAsyncFire);
        }

        #endregion LoadContent

        #region DragDrop

        /// <summary>
        /// Routes the document-collection change to the head that owns the documents. For a
        /// position, that is its TageslieferscheinFull; for a head, it is the head itself. The
        /// value returned by CheckAddDocument is added to that head's EigeneDokumente. Any other
        /// ActivePosition, including null, is ignored.
        /// </summary>
        protected override void HandleDokumenteCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (ActivePosition)
            {
                // AlphascheinVM is tested before TageslieferscheinVM, so for a position the
                // documents are counted on its full head rather than on the position.
                case AlphascheinVM lieferschein:
                    lieferschein.TageslieferscheinFull.EigeneDokumente += _dokumentHelperService.CheckAddDocument(e, lieferschein.TageslieferscheinFull.Poco);
                    break;

                case TageslieferscheinVM sammellieferschein:
                    sammellieferschein.EigeneDokumente += _dokumentHelperService.CheckAddDocument(e, sammellieferschein.Poco);
                    break;
            }
        }

        #endregion DragDrop

        #region LoadCorrectDokumente

        /// <summary>
        /// Maps ActivePosition to the head whose documents should be shown. A position maps to its
        /// TageslieferscheinFull and a head maps to itself. Null and any other type both pass null,
        /// which shows the "no document possible" state.
        /// </summary>
        protected override void LoadDokumente()
        {
            switch (ActivePosition)
            {
                // This case comes first, so a position never reaches the TageslieferscheinVM case.
                case ITageslieferscheinPositionVM position:
                    LoadDokumente(position.TageslieferscheinFull);
                    break;

                case TageslieferscheinVM _:
                    LoadDokumente(ActivePosition as TageslieferscheinVM);
                    break;

                case null:
                    LoadDokumente(null);
                    break;

                default:
                    LoadDokumente(null);
                    break;
            }
        }

        /// <summary>
        /// Picks where documents come from by head type. Null or any type other than the three
        /// listed shows the no-document state. A Tageslieferschein shows the documents of its
        /// predecessor, read-only, or the no-document state when it has none. A Sammellieferschein
        /// or Abrufschein shows and accepts its own documents.
        /// </summary>
        private void LoadDokumente(TageslieferscheinVM kopf)
        {
            if (kopf == null || (kopf.Typ != TageslieferscheinTyp.Sammellieferschein
                && kopf.Typ != TageslieferscheinTyp.Abrufschein
                && kopf.Typ != TageslieferscheinTyp.Tageslieferschein))
            {
                // The boolean passed here is true only when there is no head at all. A head of an
                // unsupported type passes false.
                LoadDocumentsNoDocumentPossible(_dokumentHelperService, kopf == null);
                return;
            }

            if (kopf.Typ == TageslieferscheinTyp.Tageslieferschein)
            {
                // Only the first predecessor returned by FindVorgaenger is used. Its documents are
                // loaded with the plain Rechnungskontrolle mapping instead of this instance's
                // Tageslieferschein mapping.
                var alphaschein = _tageslieferscheinService.FindVorgaenger(new[] { kopf.Poco }).FirstOrDefault();

                if (alphaschein != null)
                {
                    // Adding documents is disabled here because the shown documents belong to the
                    // predecessor and not to this head.
                    DokumenteEnabled = false;
                    DokumenteDisabledText = "Kein zusätzlicher Anhang hier möglich";
                    _dokumentHelperService.LoadDokumente(Dokumente, alphaschein, DocumentHelperService.ZuordnungsTyp.Rechnungskontrolle);
                    return;
                }
                else
                {
                    LoadDocumentsNoDocumentPossible(_dokumentHelperService, false);
                    return;
                }
            }

            // Only Sammellieferschein and Abrufschein heads reach this point. The
            // Tageslieferschein branch above always returns.
            DokumenteEnabled = true;
            DokumenteDisabledText = string.Empty;
            _dokumentHelperService.LoadDokumente(Dokumente, kopf.Poco);
        }

        #endregion LoadCorrectDokumente

        #region SammelCreateEvidenz

        /// <summary>
        /// The first tuple element is always true. The id is the head's own Id, the owning
        /// Tageslieferschein's Id for an AlphascheinVM, or null for anything else, including a
        /// TageslieferscheinPositionZuschlagVM.
        /// </summary>
        protected override (bool, int?) GetActiveKopfId() => (true, ActivePosition switch
        {
            TageslieferscheinVM k => k.Id,
            AlphascheinVM a => a.Tageslieferschein?.Id,
            _ => (int?)null
        });

        /// <summary>
        /// Creates an evidence for either a head or a position through CreateEvidenzViewRequest.
        /// After confirmation it reloads the data and opens the evidence mail. ChangePosition runs
        /// first, and the switch then reads ActivePosition. If neither case matches, only the grid
        /// focus is restored.
        /// </summary>
        protected override async Task ExecuteCreateEvidenz(IFreigabeVM freigabeVM)
        {
            ChangePosition(freigabeVM);

            switch (ActivePosition)
            {
                case TageslieferscheinVM t:
                {
                    // For a head, the method builds a new manual evidence position of type
                    // Evidenz, linked to the head's Poco and to its RekoLieferant.
                    // TageslieferscheinFull is set so the dialog can reach the full head.
                    var position = new AlphascheinVM(new AlphascheinPoco
                    {
                        Typ = AlphascheinTyp.Evidenz,
                        Tageslieferschein = t.Poco,
                        IstManuelleEvidenzPosition = true,
                        RekoLieferant = t.RekoLieferant.Poco
                    })
                    {
                        TageslieferscheinFull = t
                    };

                    var evidenzVM = await CreateEvidenzViewRequest.Raise(new EvidenzNotification { RekoLieferant = RekoLieferant, Alphaschein = position });

                    if (evidenzVM.Confirmed)
                    {
                        // Only this head is reloaded by primary key, not the whole list, before
                        // the mail dialog opens.
                        await LoadPositionenReloadByPK(t.Poco);

                        await EvidenzNotification.OpenMail(evidenzVM, this, _evidenzMailService, _logger, RekoLieferant);
                    }
                    break;
                }

                case ITageslieferscheinPositionVM p:
                {
                    // For a TageslieferscheinPositionZuschlagVM, the evidence is created for its
                    // underlying Position rather than for the surcharge entry.
                    var position = (p as AlphascheinVM) ?? (p as TageslieferscheinPositionZuschlagVM)?.Position;

                    var evidenzVM = await CreateEvidenzViewRequest.Raise(new EvidenzNotification { RekoLieferant = RekoLieferant, Alphaschein = position });

                    if (evidenzVM.Confirmed)
                    {
                        // A null IsDeltaFilterActive is treated as active. Marking the head and
                        // the matching position as EditedWhileFilterActive happens before the full
                        // ReloadData below.
                        if (IsDeltaFilterActive ?? true)
                        {
                            // SingleOrDefault throws if more than one head in Positionen has the
                            // same key as the position's Tageslieferschein.
                            var tls = Positionen.SingleOrDefault(k => k.IsEqualKey(position.Tageslieferschein));

                            if (tls != null)
                                tls.EditedWhileFilterActive = true;

                            var pos = tls?.TageslieferscheinPositionen?.SingleOrDefault(a => a.IsEqualKey(position));

                            if (pos != null)
                                pos.EditedWhileFilterActive = true;
                        }

                        await ReloadData();

                        await EvidenzNotification.OpenMail(evidenzVM, this, _evidenzMailService, _logger, RekoLieferant);
                    }
                    break;
                }
            }

            IsDataGridFocused = true;
        }

        /// <summary>
        /// Remarks can be opened for a head or a position when its Status allows it. Any other
        /// ActivePosition, including null, disables the command.
        /// </summary>
        protected override bool ShowBemerkungCanExec() => ActivePosition switch
        {
            ITageslieferscheinPositionVM p => p.Status.CanViewOrEditBemerkung,
            TageslieferscheinVM k => k.Status.CanViewOrEditBemerkung,
            _ => false
        };

        /// <summary>
        /// Opens the remark dialog for the active head or position. When the user confirms, the new
        /// FreigabeBemerkung is saved through the matching service and the owning head is reloaded
        /// by primary key. TageslieferscheinUpdateEvent is published even when the dialog was
        /// cancelled.
        /// </summary>
        protected override async Task ShowBemerkungExecute()
        {
            var confirm = default(BemerkungNotification);

            if (ActivePosition is TageslieferscheinVM tageslieferschein)
            {
                confirm = await BemerkungViewRequest
                    .Raise(new BemerkungNotification
                    {
                        Bemerkung = tageslieferschein.FreigabeBemerkung,
                        Systembemerkung = tageslieferschein.Systembemerkung,
                        IsReadonly = false
                    });

                if (confirm.Confirmed)
                {
                    tageslieferschein.FreigabeBemerkung = confirm.Bemerkung;
                    _tageslieferscheinService.UpdateBemerkung(tageslieferschein.Poco);

                    await LoadPositionenReloadByPK(tageslieferschein.Poco);
                }
            }
            else if (ActivePosition is ITageslieferscheinPositionVM positionVM)
            {
                // A TageslieferscheinPositionZuschlagVM edits the remark of its underlying
                // Position, so both kinds of position are saved through the Alphaschein service.
                AlphascheinVM position = null;

                switch (positionVM)
                {
                    case AlphascheinVM pos:
                        position = pos;
                        break;

                    case TageslieferscheinPositionZuschlagVM zuschlag:
                        position = zuschlag.Position;
                        break;
                }

                confirm = await BemerkungViewRequest
                        .Raise(new BemerkungNotification
                        {
                            Bemerkung = position.FreigabeBemerkung,
                            Systembemerkung = position.Systembemerkung,
                            IsReadonly = false
                        });

                if (confirm.Confirmed)
                {
                    position.FreigabeBemerkung = confirm.Bemerkung;
                    // Positions are saved through the Alphaschein service, whereas heads above go
                    // through the Tageslieferschein service.
                    _alphascheinService.UpdateBemerkung(position.Poco);

                    // The reload is keyed by the position's owning Tageslieferschein, because only
                    // heads can be reloaded by primary key.
                    await LoadPositionenReloadByPK(position.Tageslieferschein.Poco);
                }
            }

            // This runs on every path, including cancelled dialogs and an ActivePosition of an
            // unhandled type.
            EventAggregator.GetEvent<Events.TageslieferscheinUpdateEvent>().Publish();
            IsDataGridFocused = true;
        }

        /// <summary>
        /// An explicitly passed freigabeVM takes precedence over ActivePosition. A head needs
        /// evidences to be allowed and must not be released. A position needs evidences to be
        /// allowed and must either be unreleased or already have an evidence.
        /// </summary>
        protected override bool CanExecuteCreateEvidenz(IFreigabeVM freigabeVM)
        {
            switch (freigabeVM ?? ActivePosition)
            {
                case TageslieferscheinVM tg:
                    return tg.Status.CanViewOrEditEvidenzen && !tg.Status.Freigegeben;

                case ITageslieferscheinPositionVM pos:
                    return pos.Status.CanViewOrEditEvidenzen && (!pos.Freigegeben || pos.EvidenzAngelegt);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Shared check for release and for revoking it. Heads and positions must not be mixed, and
        /// positions must all belong to one Tageslieferschein. For example, two positions of head A
        /// plus one of head B give two distinct heads, so Skip(1).Any() is true and the result is
        /// false. Otherwise the command is enabled when at least one item is not yet in
        /// targetStateFreigegeben.
        /// </summary>
        private bool UpdateFreigabeCanExec(bool targetStateFreigegeben, object[] freigabeVMToCheckArray)
        {
            // A null or empty selection always disables the command.
            if (freigabeVMToCheckArray == null || freigabeVMToCheckArray.Length == 0)
                return false;

            var kopfVMs = freigabeVMToCheckArray.Where(x => x is TageslieferscheinVM).Cast<TageslieferscheinVM>();
            var posVMs = freigabeVMToCheckArray.Where(x => x is ITageslieferscheinPositionVM).Cast<ITageslieferscheinPositionVM>();

            if (kopfVMs.Any() && posVMs.Any())
                return false;
            else if (!kopfVMs.Any() && !posVMs.Any())
                return false;

            if (kopfVMs.Any())
            {
                return kopfVMs.Any(p => p.Freigegeben != targetStateFreigegeben);
            }
            else
            {
                if (posVMs.Select(p => p.Tageslieferschein.Poco).Distinct(TageslieferscheinPoco.KeyEqComparer).Skip(1).Any())
                    return false;

                return posVMs.Any(p => p.Freigegeben != targetStateFreigegeben);
            }
        }

        /// <summary>
        /// An explicitly passed freigabeVM is checked alone. Otherwise the check uses the marked
        /// items in Sammelfreigabe mode, or the selected or active items when that mode is off.
        /// </summary>
        protected override bool FreigabeCanExec(IFreigabeVM freigabeVM)
        {
            object[] checkArray = IsSammelfreigabeActive ? MarkedItems : SelectedOrActivePositionen;

            return UpdateFreigabeCanExec(true, (freigabeVM != null) ? new[] { freigabeVM } : checkArray);
        }

        /// <summary>
        /// Releases either a set of heads or positions of a single head. Before changing any data,
        /// it runs three confirmation checks in the same order: Sammellieferschein, Vorgaenger and
        /// Differenzen. A check whose second tuple element is false stops the whole release. Errors
        /// are logged and shown as a message box, and the data is not reloaded afterwards.
        /// </summary>
        protected override async Task Freigabe(IFreigabeVM freigabeVM)
        {
            try
            {
                ChangePosition(freigabeVM);

                MatchingRequiredInfo matchInfo = default;

                //Target selection to change state
                var activeOrSelectedPositions = (IsSammelfreigabeActive && freigabeVM == null ? MarkedItems : SelectedOrActivePositionen);
                // When a freigabeVM is passed, the selected or active items are used even in
                // Sammelfreigabe mode. ChangePosition above runs first, before
                // SelectedOrActivePositionen is read here.
                var kopfVMs = activeOrSelectedPositions.Where(x => x is TageslieferscheinVM).Cast<TageslieferscheinVM>();
                // In Sammelfreigabe mode, positions are never released. Only heads from the marked
                // items take part.
                var posVMs = IsSammelfreigabeActive ? Enumerable.Empty<ITageslieferscheinPositionVM>()
                                                    : SelectedOrActivePositionen.Where(x => x is ITageslieferscheinPositionVM).Cast<ITageslieferscheinPositionVM>();

                if (kopfVMs.Any())
                {
                    // Despite its name, this holds the heads that are not yet released, which are
                    // the ones still to be released.
                    var freigegebenSelected = kopfVMs.Where(p => !p.Freigegeben);

                    // A manual head among them counts as an error from the start. This can make
                    // the call below use SammelFreigeben.
                    var hasAnyManuallySelected = freigegebenSelected.Any(k => k.Status.IstManuell);

                    if (freigegebenSelected.Any())
                    {
                        var listReload = new List<TageslieferscheinPoco>();
                        // With more than one head, isSammelfreigabe is passed as true to the
                        // checks.
                        var hasSelection = freigegebenSelected.Count() > 1;
                        var hasAnyError = hasAnyManuallySelected;
                        var hasAnyErrorSL = false;
                        var hasAnyErrorLF = false;
                        var hasAnyErrorDIFF = false;
                        // The tuple is (newError, execAction), the same shape the check methods
                        // return.
                        var loopResult = (newError: false, execAction: true);
                        // If any head is a Sammellieferschein or Abrufschein, isAnyPositionSL is
                        // true, and the Sammellieferschein check below never shows its prompt.
                        bool anySL = freigegebenSelected.Any(f => f.Typ != TageslieferscheinTyp.Tageslieferschein);

                        foreach (var sammelfreigabeObjects in freigegebenSelected)
                        {
                            // Once one head has raised the Sammellieferschein prompt, later heads
                            // skip it. loopResult then keeps the previous value, whose execAction
                            // was true.
                            if (!hasAnyErrorSL)
                            {
                                loopResult = await FreigabeCheckForSammellieferscheinAndAskUser(
                                                                   sammelfreigabeObjects.Alphascheine.Where(p => !p.Freigegeben),
                                                                   sammelfreigabeObjects,
                                                                   hasSelection, anySL);
                                hasAnyErrorSL = loopResult.newError;
                            }

                            if (!loopResult.execAction)
                                return;

                            // The Vorgaenger check is passed displayMsgBox = !hasAnyErrorLF.
                            // Because hasAnyErrorLF is overwritten on every head, the "no
                            // predecessor" warning is suppressed for the head right after one that
                            // raised it.
                            loopResult = await FreigabeCheckForVorgaengerAndAskUser(
                                                               sammelfreigabeObjects.Alphascheine.Where(p => !p.Freigegeben),
                                                               sammelfreigabeObjects,
                                                               hasSelection, !hasAnyErrorLF);
                            hasAnyErrorLF = loopResult.newError;

                            if (!loopResult.execAction)
                                return;

                            // As with the Sammellieferschein check, the Differenzen prompt is
                            // shown at most once per release.
                            if (!hasAnyErrorDIFF)
                            {
                                loopResult = await FreigabeCheckForDifferenzenAndAskUser(
                                                               sammelfreigabeObjects.Alphascheine.Where(p => !p.Freigegeben),
                                                               sammelfreigabeObjects,
                                                               hasSelection);
                                hasAnyErrorDIFF = loopResult.newError;
                            }

                            if (!loopResult.execAction)
                                return;

                            // hasAnyError only accumulates. Once any head has raised a warning or
                            // is manual, it stays true for the rest of the loop.
                            hasAnyError = hasAnyError || hasAnyErrorSL || hasAnyErrorLF || hasAnyErrorDIFF;
                            var dynamicFilterActive = IsDeltaFilterActive ?? true;
                            if (dynamicFilterActive)
                            {
                                sammelfreigabeObjects.EditedWhileFilterActive = true;

                                sammelfreigabeObjects.Alphascheine.ToList()
                                    .ForEach(p => p.EditedWhileFilterActive = true);
                            }

                            // listReload collects every head that passed all checks. It serves
                            // both as the input to the service call and as the set of keys
                            // reloaded afterwards.
                            listReload.Add(sammelfreigabeObjects.Poco);
                        }

                        // The user must first confirm that the dependent invoices listed by
                        // CheckFolgebelegeFreigeben will be released again. Declining leaves every
                        // head unchanged, although EditedWhileFilterActive has already been set.
                        if (await CheckFolgebelegeFreigeben(freigegebenSelected.ToList()))
                        {
                            // The loading indicator is shown for the duration of the service call
                            // and the reload, and is cleared when the using block ends.
                            using (new ExecuteAroundLifetime(() => IsLoadingPositionen = true,
                                    () => IsLoadingPositionen = false))
                            {
                                await Task.Run(() =>
                                {
                                    // Several heads together with any warning go through a single
                                    // SammelFreigeben call. Otherwise each head is released on its
                                    // own with Freigeben. For example, three heads with one manual
                                    // head use SammelFreigeben, while three heads without warnings
                                    // use three Freigeben calls. The same matchInfo is passed by
                                    // ref to every call.
                                    if (listReload.Count > 1 && hasAnyError)
                                        _tageslieferscheinService.SammelFreigeben(listReload, _loginService.LoggedInUser, ref matchInfo);
                                    else
                                        listReload.ForEach(k => _tageslieferscheinService.Freigeben(k, _loginService.LoggedInUser, false, ref matchInfo));
                                });

                                //Force Re-Init when free because of folgebelege
                                IsSammelfreigabeActive = false;

                                // Only the released heads are reloaded by primary key.
                                await LoadPositionenReloadByPK(listReload.ToArray());
                            }
                            // This is published only when the heads were actually released.
                            // Cancelled checks and the no-op case skip it.
                            EventAggregator.GetEvent<Events.TageslieferscheinUpdateEvent>().Publish();
                        }
                    }
                }
                else if (posVMs.Any())
                {
                    // The positions are assumed to belong to a single head, as
                    // UpdateFreigabeCanExec requires. First() throws when none of them is
                    // unreleased, and the catch below then turns that into the generic error
                    // message.
                    var freigegebenSelected = posVMs.Where(p => !p.Freigegeben);
                    // A single position is passed to the checks as itself, and several positions
                    // are passed as the filtered sequence. The checks then choose their messages
                    // and the manual status based on that object.
                    object freigabeObject = freigegebenSelected.Skip(1).Any() ? (object)freigegebenSelected : freigegebenSelected.First();

                    // The checks are called as non-Sammelfreigabe, and the Sammellieferschein
                    // check with isAnyPositionSL false. Item2 is the execAction flag.
                    var loopResult = await FreigabeCheckForSammellieferscheinAndAskUser(freigegebenSelected, freigabeObject, false, false);

                    if (!loopResult.Item2)
                        return;

                    loopResult = await FreigabeCheckForVorgaengerAndAskUser(freigegebenSelected, freigabeObject, false, true);

                    if (!loopResult.Item2)
                        return;

                    loopResult = await FreigabeCheckForDifferenzenAndAskUser(freigegebenSelected, freigabeObject, false);

                    if (!loopResult.Item2)
                        return;

                    // The owning head is taken from the first position. Every later step in this
                    // branch relies on that head.
                    var tg = freigegebenSelected.First().TageslieferscheinFull;

                    // When this release leaves no unreleased Alphaschein in the head, the head's
                    // dependent invoices are confirmed as for a head release. For example, a head
                    // with three Alphascheine, two already released and the third selected now,
                    // triggers the check.
                    if (tg.Alphascheine.All(p => p.FreigegebenAm.HasValue || posVMs.Any(p2 => p2.IsEqualKey(p))))
                    {
                        //Wenn ja, prüfe Folgebelege freigeben von tg
                        if (!(await CheckFolgebelegeFreigeben(new List<TageslieferscheinVM> { tg })))
                            return;
                    }

                    var dynamicFilterActive = IsDeltaFilterActive ?? true;
                    if (dynamicFilterActive)
                    {
                        tg.EditedWhileFilterActive = true;
                        freigegebenSelected.ForEach(p => p.EditedWhileFilterActive = true);
                    }

                    // Each selected position is converted to its AlphascheinPoco. A surcharge
                    // entry contributes the Poco of its underlying Position.
                    var alphascheine = new List<AlphascheinPoco>();

                    using (var selected = freigegebenSelected.GetEnumerator())
                    {
                        while (selected.MoveNext())
                        {
                            switch (selected.Current)
                            {
                                case TageslieferscheinPositionZuschlagVM zuschlag:
                                    alphascheine.Add(zuschlag.Position.Poco);
                                    break;
                                case AlphascheinVM pos:
                                    alphascheine.Add(pos.Poco);
                                    break;
                            }
                        }
                    }

                    //Do Action
                    _tageslieferscheinService.Freigeben(alphascheine, _loginService.LoggedInUser, out var _, ref matchInfo);

                    // The head is reloaded by primary key. The published update event and the
                    // loading indicator used by the head branch are not part of this branch.
                    var firstTL = freigegebenSelected.Select(p => p).First().TageslieferscheinFull;

                    await LoadPositionenReloadByPK(firstTL.Poco);
                }
            }
            catch (UserFriendlyErrorException ex)
            {
                // UserFriendlyErrorException is handled before the general catch, so its own
                // message is shown instead of the generic one.
                await ViewModelExtensions.HandleUserFriendlyErrorException(this, _logger, ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler bei der Freigabe eines Sammellieferscheines.");
                await this.ShowMessageBox("Bei der Freigabe ist ein Fehler aufgetreten."
                                          + "\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.",
                                          MessageType.Error, "Obleza Digital");
            }
        }

        /// <summary>
        /// Warns when none of the given positions belongs to a Sammellieferschein, that is, when
        /// all of them have a Tageslieferschein head. It returns (true, true if the user chose
        /// "Freigeben"). With isAnyPositionSL true, or with at least one other head type, it
        /// returns (false, true) without asking. An empty sequence satisfies All and therefore also
        /// shows the prompt.
        /// </summary>
        private async Task<(bool, bool)> FreigabeCheckForSammellieferscheinAndAskUser(
            IEnumerable<ITageslieferscheinPositionVM> freigabeNecessary,
            object freigabeObject,
            bool isSammelfreigabe,
            bool isAnyPositionSL = false)
        {
            var fortfahrenButton = new MessageBoxButton("Freigeben");

            // Cancel is both the default and the escape button, so dismissing the dialog counts as
            // not continuing.
            var btnCancel = new MessageBoxButton("Abbrechen", -1, MessageBoxButtonIcon.Cancel);

            var buttons = new List<MessageBoxButton> { fortfahrenButton, btnCancel };

            if (!isAnyPositionSL)
            {
                if (freigabeNecessary.All(a => a.TageslieferscheinFull.Typ == TageslieferscheinTyp.Tageslieferschein))
                {
                    var choice = await this.ShowMessageBox(
                        "Unter den ausgewählten Belegen ist kein Sammellieferschein.\n\n" +
                        "Wie wollen Sie fortfahren?"
                        , MessageType.Warning, "Obleza Digital", buttons, btnCancel, btnCancel);
                    return (true, choice == fortfahrenButton);
                }
            }
            return (false, true);
        }

        /// <summary>
        /// Checks that predecessors are released. Positions that are not Match_Freigegeben, are
        /// neither surcharge nor difference, and have a matched Tageslieferschein block the
        /// release. In that case it always returns (true, false), optionally after starting the
        /// Belegkette. Positions without any matched predecessor only cause a warning, which the
        /// user can accept. It returns (false, true) when nothing applies.
        /// </summary>
        private async Task<(bool, bool)> FreigabeCheckForVorgaengerAndAskUser(
            IEnumerable<ITageslieferscheinPositionVM> freigabeNecessary,
            object freigabeObject,
            bool isSammelfreigabe,
            bool displayMsgBox = true)
        {
            if (freigabeNecessary.Where(ap => !ap.Match_Freigegeben && !ap.IstZuschlag && !ap.IstDifferenz).Any())
            {
                // A matched but unreleased predecessor always blocks. The dialog only offers to
                // narrow the view to those predecessors.
                if (freigabeNecessary.Any(a => !a.IstDifferenz && !a.IstZuschlag
                                            && !a.Match_Freigegeben && a.DidMatchTageslieferschein))
                {
                    string message;

                    if (!isSammelfreigabe)
                        message = "Der ausgewählte Beleg kann nicht freigegeben werden, da noch nicht alle\nvorgelagerten Belege freigegeben wurden.\n\nWollen Sie sie Rechnungskontrolle auf diese vorgelagerten Belege einschränken?";
                    else
                        message = "Die ausgewählten Belege können nicht freigegeben werden, da noch nicht alle\nvorgelagerten Belege freigegeben wurden.\n\nWollen Sie sie Rechnungskontrolle auf diese vorgelagerten Belege einschränken?";

                    var answer = await this.ShowMessageBox(message, MessageType.Error, "Obleza Digital",
                        MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonYes, MessageBoxButton.ButtonNo);

                    if (answer == MessageBoxButton.ButtonYes)
                    {
                        // Sammelfreigabe mode is switched off before the Belegkette starts,
                        // because CanExecuteStarteBelegkette refuses while it is active.
                        IsSammelfreigabeActive = false;

                        // Tab 0 is requested. The StarteBelegkette override only handles a head or
                        // an AlphascheinVM, so a sequence of positions or a surcharge entry starts
                        // nothing here.
                        StarteBelegkette(0, freigabeObject, false, false);
                    }

                    return (true, false);
                }

                // When displayMsgBox is false, unmatched positions pass without a prompt.
                if (displayMsgBox)
                {
                    // freigabeObject is an IFreigabeVM, or the position sequence of a
                    // multi-position release, which counts as manual only if all its positions are.
                    if (!(freigabeObject is IFreigabeVM einzeln ? einzeln.Status.IstManuell : freigabeNecessary.All(p => p.Status.IstManuell)))
                    {
                        // Only positions without a match, not a difference or surcharge, and
                        // without an evidence cause the warning. "No" is the default and escape
                        // button.
                        if (freigabeNecessary.Any(a => !a.DidMatchTageslieferschein
                                                    && !a.IstDifferenz && !a.IstZuschlag && !a.EvidenzAngelegt))
                        {
                            var answer = await this.ShowMessageBox("Für einen der ausgewählten Belege wurde kein vorgelagerter Beleg gefunden.\n\nWollen Sie fortfahren?",
                                MessageType.Warning, "Obleza Digital",
                                MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonNo, MessageBoxButton.ButtonNo);

                            if (answer == MessageBoxButton.ButtonNo)
                                return (true, false);
                            else
                                return (true, true);
                        }
                    }
                }
            }

            return (false, true);
        }

        /// <summary>
        /// Asks for confirmation when a position has a difference without an evidence, has a
        /// matched Tageslieferschein, and its head is not of type Tageslieferschein. The message
        /// wording follows the type of freigabeObject. It returns (false, true) when nothing
        /// applies, and (true, confirmed) otherwise.
        /// </summary>
        private async Task<(bool, bool)> FreigabeCheckForDifferenzenAndAskUser(
            IEnumerable<ITageslieferscheinPositionVM> freigabeNecessary,
            object freigabeObject,
            bool isSammelfreigabe)
        {
            // The ternary excludes positions without a difference. Only differences on
            // Sammellieferschein and Abrufschein heads ask the user.
            if (!freigabeNecessary.Where(ap => ap.Status.HatDifferenz ? ap.Status.EvidenzAngelegt == false
                                                                       && ap.DidMatchTageslieferschein
                                                                       && ap.Tageslieferschein.Typ != TageslieferscheinTyp.Tageslieferschein
                                                                     : false).Any())
                return (false, true);

            //DIFFERENZ BESTÄTIGEN
            var buttonOK = new MessageBoxButton("Freigeben", 'f', AutomationId: MessageBoxButton.ButtonOK.AutomationId);
            MessageBoxButton result;
            var buttonCancel = MessageBoxButton.ButtonCancel;
            var buttons = new List<MessageBoxButton> { buttonOK, MessageBoxButton.ButtonCancel };
            var type = MessageType.Warning;
            var caption = "Obleza Digital";

            // A head as freigabeObject gets the message about Sammellieferscheine. The checks
            // below cover a single difference entry, a single AlphascheinVM and a sequence made
            // only of AlphascheinVM instances.
            if (freigabeObject as TageslieferscheinVM != null)
                result = await this.ShowMessageBox("Die freizugebenden Sammellieferscheine weisen Differenzen auf, für die keine Evidenzen angelegt wurden"
                                                + ".\n\nWie wollen Sie fortfahren?", type, caption, buttons, buttonCancel, buttonCancel);

            else if (freigabeObject is AlphascheinVM w && w.IstDifferenz)
            {
                // In the head loop, isSammelfreigabe is true when more than one head is being
                // released. That selects the plural message.
                if (!isSammelfreigabe)
                    result = await this.ShowMessageBox("Die Wertdifferenz des Sammellieferscheins"
                                                    + " wurde noch nicht in Evidenz genommen"
                                                    + ".\n\nWollen Sie die Wertdifferenz freigeben, ohne sie in Evidenz zu nehmen?", type, caption, buttons, buttonCancel, buttonCancel);
                else
                    result = await this.ShowMessageBox("Die Wertdifferenzen der Sammellieferscheine wurden noch nicht in Evidenz genommen"
                                                    + ".\n\nWollen Sie die Wertdifferenzen freigeben, ohne sie in Evidenz zu nehmen?", type, caption, buttons, buttonCancel, buttonCancel);
            }
            else if (freigabeObject is AlphascheinVM)
                result = await this.ShowMessageBox("Der Lieferschein weist eine Differenz auf, die noch nicht in Evidenz genommen wurde"
                                                + ".\n\nWollen Sie den Lieferschein freigeben, ohne die Differenz in Evidenz zu nehmen?"
                                                , type, caption, buttons, buttonCancel, buttonCancel);
            else if (freigabeObject is System.Collections.IEnumerable enumerable
                    && enumerable.OfType<AlphascheinVM>().Count() == enumerable.OfType<object>().Count())
                result = await this.ShowMessageBox("Die Lieferscheine weisen Differenzen auf, die noch nicht in Evidenz genommen wurden"
                                                + ".\n\nWollen Sie die Lieferscheine freigeben, ohne die Differenzen in Evidenz zu nehmen?"
                                                , type, caption, buttons, buttonCancel, buttonCancel);
            else
            {
                // For any other freigabeObject, the case is logged and (false, false) is returned,
                // so the calling release stops without a message to the user.
                _logger.LogErrorWC("Unbehandelter Fall.", nameof(FreigabeCheckForDifferenzenAndAskUser));
                return (false, false);
            }

            return (true, result == buttonOK);
        }

        /// <summary>
        /// Unlike FreigabeCanExec, this check ignores MarkedItems and uses only the passed item or
        /// the selected or active items.
        /// </summary>
        protected override bool FreigabeAufhebenCanExec(IFreigabeVM freigabeVM)
        {
            return UpdateFreigabeCanExec(false, (freigabeVM != null) ? new[] { freigabeVM } : SelectedOrActivePositionen);
        }

        /// <summary>
        /// Revokes the release of selected heads or positions and reloads the result. Old releases
        /// are refused for non-Bridalin users. Every run that gets past the early returns ends with
        /// TageslieferscheinUpdateEvent. This includes runs that failed with an exception, which
        /// also trigger a full ReloadData.
        /// </summary>
        protected override async Task FreigabeAufheben(IFreigabeVM freigabeVM)
        {
            try
            {
                ChangePosition(freigabeVM);

                MatchingRequiredInfo matchInfo = default;

                // The list is materialised because it is enumerated several times and passed to
                // the service.
                var kopfVMs = SelectedOrActivePositionen.Where(x => x is TageslieferscheinVM).Cast<TageslieferscheinVM>().ToList();
                var posVMs = SelectedOrActivePositionen.Where(x => x is ITageslieferscheinPositionVM).Cast<ITageslieferscheinPositionVM>();

                // Releases older than three months cannot be revoked, except by Bridalin users.
                // Dates are compared against UtcNow, so FreigegebenAm is taken to be UTC.
                if ((kopfVMs.Where(p => p.FreigegebenAm.HasValue).Any(p => p.FreigegebenAm.Value.AddMonths(3) < DateTime.UtcNow)
                     || posVMs.Where(p => p.FreigegebenAm.HasValue).Any(p => p.FreigegebenAm.Value.AddMonths(3) < DateTime.UtcNow))
                    && !_loginService.GetIsBridalinUser())
                {
                    // The message box blocks the whole revocation, even when only one selected
                    // item is older than the limit.
                    await this.ShowMessageBox("Freigaben, die mehr als drei Monate zurückliegen, können nicht mehr aufgehoben werden.",
                        MessageType.Information, "Obleza Digital", MessageBoxButton.ButtonsOK);
                    return;
                }

                var reloadPosPks = new List<TageslieferscheinPoco>();

                if (kopfVMs.Any())
                {
                    // Only the released heads are checked for related documents. The service call
                    // further down still receives every selected head.
                    var freigegebeneKoepfe = kopfVMs.Where(k => k.Freigegeben).ToList();

                    // The user must first confirm the revocation of every related head and
                    // dependent document. Declining returns before any EditedWhileFilterActive
                    // flag is set.
                    if (!await CheckZusammenhaengendeBelegeAufheben(freigegebeneKoepfe.Select(x => x.Poco).ToList()))
                        return;

                    foreach (var kopf in kopfVMs)
                    {
                        if (IsDeltaFilterActive ?? true)
                        {
                            kopf.EditedWhileFilterActive = true;
                            kopf.Alphascheine.ToList().ForEach(p => p.EditedWhileFilterActive = true);
                        }
                    }

                    // The service returns the heads to reload. matchInfo is filled by ref and
                    // later decides whether matching must run.
                    var aufgehoben = _tageslieferscheinService.FreigabeAufheben(kopfVMs.Select(x => x.Poco).ToArray(), ref matchInfo);
                    reloadPosPks.AddRange(aufgehoben);
                }
                else if (posVMs.Any())
                {
                    // Related documents are looked up for the heads of all selected positions,
                    // including positions that are not released.
                    var tageslieferscheine = posVMs.Select(x => x.Tageslieferschein.Poco);

                    if (!await CheckZusammenhaengendeBelegeAufheben(tageslieferscheine.ToList()))
                        return;

                    var freigegebenePositionen = posVMs.Where(p => p.Freigegeben);
                    // First() throws when no selected position is released, and the general catch
                    // then reports it as an error.
                    var tg = freigegebenePositionen.First().TageslieferscheinFull;

                    var alphascheine = new List<AlphascheinPoco>();

                    foreach (var position in freigegebenePositionen)
                    {
                        switch (position)
                        {
                            case TageslieferscheinPositionZuschlagVM zuschlag:
                                alphascheine.Add(zuschlag.Position.Poco);
                                break;
                            case AlphascheinVM pos:
                                alphascheine.Add(pos.Poco);
                                break;
                        }
                    }

                    if (IsDeltaFilterActive ?? true)
                    {
                        tg.EditedWhileFilterActive = true;
                        freigegebenePositionen.ForEach(p => p.EditedWhileFilterActive = true);
                    }

                    // Only released positions are sent to the service. Surcharge entries are
                    // replaced by their underlying Position.
                    var aufgehoben = _tageslieferscheinService.FreigabeAufheben(alphascheine, ref matchInfo);
                    reloadPosPks.AddRange(aufgehoben);
                }
                else
                    return;

                // When the service reports that matching is needed, the matching runs on a
                // background task behind the loading indicator. A Tageslieferschein match forces a
                // full reload, because matching can change heads other than the revoked ones.
                // Otherwise only the returned heads are reloaded.
                if (matchInfo.TlMatch || matchInfo.ReMatch)
                {
                    using (new ExecuteAroundLifetime(() => IsLoadingPositionen = true,
                            () => IsLoadingPositionen = false))
                    {
                        await Task.Run(() =>
                        {
                            if (matchInfo.TlMatch)
                                _tageslieferscheinService.PerformMatching();

                            if (matchInfo.ReMatch)
                                _rechnungService.PerformMatching();
                        });

                        if (matchInfo.TlMatch)
                            await ReloadData();
                        else
                            await LoadPositionenReloadByPK(reloadPosPks.OfType<TageslieferscheinPoco>().ToArray());
                    }
                }
                else
                    await LoadPositionenReloadByPK(reloadPosPks.OfType<TageslieferscheinPoco>().ToArray());
            }
            catch (UserFriendlyErrorException ex)
            {
                // After a user-friendly error, the whole list is reloaded so the grid no longer
                // shows a partly changed state.
                await ViewModelExtensions.HandleUserFriendlyErrorException(this, _logger, ex);
                await ReloadData();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Aufheben der Freigabe eines Sammellieferscheines.");
                await this.ShowMessageBox("Beim Aufheben der Freigabe ist ein Fehler aufgetreten."
                                          + "\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.",
                                          MessageType.Error, "Obleza Digital");
                await ReloadData();
            }

            // This is skipped by the early returns for old releases and refused confirmations, but
            // reached after both catch blocks.
            EventAggregator.GetEvent<Events.TageslieferscheinUpdateEvent>().Publish();
        }

        /// <summary>
        /// Returns true without asking when the service finds no related heads, invoices or
        /// SammelTageslieferscheine. Otherwise it lists them and returns true only if the user
        /// presses "Aufheben". Cancel is the default and escape button.
        /// </summary>
        private async Task<bool> CheckZusammenhaengendeBelegeAufheben(List<TageslieferscheinPoco> tageslieferscheine)
        {
            (var zusammenhaengendeTageslieferscheine, var zusammenhaengendeRechnungen, var zusammenhaengendeSammelTageslieferscheine) =
               _tageslieferscheinService.FindZusammenhaengendeBelegeFreigabeAufheben(tageslieferscheine.ToList(), includePositionen: true);

            //Abbruch, wenn keine zusammenhängenden Belege gefunden wurden
            if (!zusammenhaengendeTageslieferscheine.Any() && !zusammenhaengendeRechnungen.Any() && !zusammenhaengendeSammelTageslieferscheine.Any())
                return true;

            var btnAufheben = new MessageBoxButton("Aufheben", AutomationId: "btnAufheben");
            var buttonsYN = new List<MessageBoxButton> { btnAufheben, MessageBoxButton.ButtonCancel };

            // Invoices and SammelTageslieferscheine are merged into one list so that they can be
            // sorted together by RechnungPoco.SortComparerKopf.
            var rechnungskontrolleBelege = new List<IRechnungPoco>(zusammenhaengendeRechnungen.Concat<IRechnungPoco>(zusammenhaengendeSammelTageslieferscheine));

            #region Display

            var message = new StringBuilder();

            // The section for related heads appears only when at least one of them carries a
            // FreigegebenNummer. Otherwise the heads are not listed.
            if (zusammenhaengendeTageslieferscheine.Any(x => x.FreigegebenNummer.HasValue))
            {
                message.AppendLine("Die Aufhebung einer Sammelfreigabe umfasst alle Belege der Sammelfreigabe" + ":\n");

                foreach (var beleg in zusammenhaengendeTageslieferscheine.OrderBy(x => x, TageslieferscheinPoco.SortComparerKopf))
                {
                    if (beleg.Typ == TageslieferscheinTyp.Tageslieferschein)
                        message.AppendLine("   • Lieferschein " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));
                    else
                        message.AppendLine("   • Sammellieferschein " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));
                }
                message.AppendLine();
            }
            if (rechnungskontrolleBelege.Any())
            {
                message.AppendLine("Die Aufhebung von Freigaben bedingt die Aufhebung von Folgebelegen" + ":\n");

                message.AppendLine("RECHNUNGEN" + ":");
                foreach (var beleg in rechnungskontrolleBelege.OrderBy(x => x, RechnungPoco.SortComparerKopf))
                {
                    // Each entry gets its label from the runtime type and its Typ. Invoices other
                    // than Sammelrechnung, and SammelTageslieferscheine, use the invoice label. A
                    // Retourenabrufschein uses the delivery-note label. Sammelrechnungen are
                    // labelled by their single position. Everything else uses the label for an
                    // expected invoice.
                    if (beleg is RechnungPoco r && r.Typ != RechnungTyp.Sammelrechnung
                        || (beleg is TageslieferscheinPoco t && t.Typ == TageslieferscheinTyp.SammelTageslieferschein))
                        message.AppendLine("   • Rechnung " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));
                    else if (beleg is TageslieferscheinPoco t1 && t1.Typ == TageslieferscheinTyp.Retourenabrufschein)
                        message.AppendLine("   • Lieferschein " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));
                    else if (beleg is RechnungPoco r2 && r2.Typ == RechnungTyp.Sammelrechnung)
                    {
                        // Single throws unless the Sammelrechnung has exactly one position. A null
                        // result from the cast, meaning a non-Gutschrift position, is labelled
                        // Sammellieferschein.
                        var r2gutschrift = r2.RechnungsPositionen.Single() as GutschriftPoco;

                        var belegtyp = r2gutschrift == null ? "Sammellieferschein" : r2gutschrift.IsGutschriftTyp ? "Gutschrift" : "Lastschrift";

                        message.AppendLine($"   • {belegtyp} " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));
                    }
                    else
                        message.AppendLine("   • Erwartete Rechnung für Beleg " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));
                }
            }

            // If neither section wrote anything, for example because only heads without a
            // FreigegebenNummer were found, the revocation goes ahead without a dialog.
            if (message.ToString() == string.Empty)
                return true;
            else
                message.AppendLine("\nWie wollen Sie fortfahren?");

            return (await this.ShowMessageBox(message.ToString(), MessageType.Question, "Obleza Digital",
                           buttonsYN, MessageBoxButton.ButtonCancel, MessageBoxButton.ButtonCancel)) == btnAufheben;

            #endregion Display
        }

        /// <summary>
        /// Returns true without asking when no dependent invoices are found. Otherwise it lists
        /// each invoice and returns true only for "Yes", which is also the default button.
        /// </summary>
        private async Task<bool> CheckFolgebelegeFreigeben(List<TageslieferscheinVM> tageslieferscheine)
        {
            var zusammenhaengendeRechnungen = _tageslieferscheinService
                            .FindFolgebelegeFreigabe(tageslieferscheine.Select(t => t.Poco).ToList());

            //Abbruch, wenn keine zusammenhängenden Belege gefunden wurden
            if (!zusammenhaengendeRechnungen.Any())
                return true;

            #region Display

            var message = new StringBuilder();

            foreach (var beleg in zusammenhaengendeRechnungen)
                message.AppendLine("   • Rechnung " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));

            return (await this.ShowMessageBox("Die gelisteten Folgebelege werden automatisch wieder freigegeben" + ":\n\n"
                                            + message.ToString() + "\nWollen Sie fortfahren?", MessageType.Warning,
                                            "Obleza Digital", MessageBoxButton.ButtonsYesNo,
                                            MessageBoxButton.ButtonYes, MessageBoxButton.ButtonNo)) == MessageBoxButton.ButtonYes;

            #endregion Display
        }

        #endregion SammelCreateEvidenz

        #region Load Positionen

        /// <summary>
        /// While a Belegkette is active, only the heads in its Tageslieferschein result are
        /// reloaded by primary key. Otherwise the full list is loaded with the current LoadDataCt.
        /// </summary>
        protected override async Task ReloadData()
        {
            await base.ReloadData();

            if (IsBelegketteActive)
                await LoadPositionenReloadByPK(BelegketteInfo.TageslieferscheinResult.Result.ToArray());
            else
                await LoadPositionenComplete(LoadDataCt);
        }

        /// <summary>
        /// Loads the full head list for the current supplier, or the Belegkette result when a
        /// Belegkette is active. It wraps each head in a TageslieferscheinVM and resolves its
        /// cancellation links before LoadPositionen sorts and assigns the list.
        /// </summary>
        private async Task LoadPositionenComplete(CancellationToken loadCt)
        {
            await LoadPositionen((rekoLieferant, ct) =>
            {
                IEnumerable<TageslieferscheinPoco> tageslieferscheine = new List<TageslieferscheinPoco>();
                if (IsBelegketteActive)
                    tageslieferscheine = BelegketteInfo.TageslieferscheinResult.Result;
                else if (IsFiltered)
                {
                    // An unchecked filter box is passed as null, not as the opposite value, so the
                    // service can tell "no restriction" apart from an explicit false.
                    var onlyPositions = FilterApplied.CustomFilter1IsChecked ? true : (bool?)null;
                    var dateFilterDisabled = FilterApplied.DateFilterDisabledIsChecked ? false : (bool?)null;
                    // The filtered query passes the date range from FilterApplied, while the
                    // unfiltered query passes false as its third argument.
                    tageslieferscheine = _tageslieferscheinService.Find(rekoLieferant, _typsToDisplay, dateFilterDisabled, FilterApplied.VonDatum, FilterApplied.BisDatum, onlyPositions);
                }
                else
                    tageslieferscheine = _tageslieferscheinService.Find(rekoLieferant, _typsToDisplay, false);

                // Cancellation is checked between the query and building the view models, and
                // again before returning.
                ct.ThrowIfCancellationRequested();

                var loadedTageslieferschein = new List<TageslieferscheinVM>();
                foreach (var tg in tageslieferscheine)
                {
                    var tageslieferscheinVM = new TageslieferscheinVM(tg);
                    loadedTageslieferschein.Add(tageslieferscheinVM);
                }

                ProcessStornoBelege(loadedTageslieferschein);

                ct.ThrowIfCancellationRequested();

                return loadedTageslieferschein;
            }, loadCt);
        }

        /// <summary>
        /// Resolves cancellation links in two passes. A cancellation note gets its original head
        /// reloaded eagerly by key. A cancelled head gets the view model of the note that cancelled
        /// it, if the service finds one. Each head issues one service call per pass, so this costs
        /// one service call per cancelled or cancelling head.
        /// </summary>
        private void ProcessStornoBelege(IEnumerable<TageslieferscheinVM> tageslieferscheine)
        {
            foreach (var g in tageslieferscheine.Where(g => g.IsStorno && g.StornoVonTageslieferschein != null))
            {
                var tl = _tageslieferscheinService.FindByPkEager(g.StornoVonTageslieferschein.Poco);
                g.SetRealStornoVonTageslieferschein(new TageslieferscheinVM(tl));
            }

            foreach (var g in tageslieferscheine.Where(g => g.StorniertAm.HasValue))
            {
                var stornoBeleg = _tageslieferscheinService.GetStornoBelegZu(g.Poco);
                if (stornoBeleg != null)
                    g.StorniertVonTageslieferschein = new TageslieferscheinVM(stornoBeleg);
            }
        }

        /// <summary>
        /// Reloads only the given heads and merges them into the Positionen collection that existed
        /// at the time of the call. For example, with old heads [A, B, C] and keys [B, C], if the
        /// service returns only B, then C counts as removed and the result is [A, new B]. Keys that
        /// are not already in the old list are not added.
        /// </summary>
        private Task LoadPositionenReloadByPK(params TageslieferscheinPoco[] primaryKeys)
        {
            // This snapshot is taken before LoadPositionen replaces Positionen, so the merge runs
            // against the list as it was when the call began.
            var oldPositions = Positionen;
            return LoadPositionen((_, ct) =>
            {
                var newPositions = new List<TageslieferscheinVM>();

                var refreshedTageslieferscheine = _tageslieferscheinService.FindByPkEager(primaryKeys);

                var removedPks = primaryKeys.Except(refreshedTageslieferscheine, TageslieferscheinPoco.KeyEqComparer).ToList();

                foreach (var tl in refreshedTageslieferscheine)
                {
                    var tls = new TageslieferscheinVM(tl);
                    // Each position's back-reference is set to the new head view model. Evidence
                    // creation, the release checks and the Belegkette rely on
                    // TageslieferscheinFull.
                    tls.TageslieferscheinPositionen.ForEach(p => p.TageslieferscheinFull = tls);
                    ProcessStornoBelege(new[] { tls });
                    newPositions.Add(tls);
                }

                ct.ThrowIfCancellationRequested();

                // This keeps the old order and replaces every refreshed head in place.
                // LoadPositionen then sorts the list again anyway.
                var unchangedPositions = oldPositions
                    .Where(a => !removedPks.Contains(a.Poco, TageslieferscheinPoco.KeyEqComparer))
                    .Select(a => newPositions.SingleOrDefault(n => a.Poco.EqualsKey(n.Poco)) ?? a)
                    .ToList();

                return unchangedPositions;
            }, LoadDataCt);
        }

        /// <summary>
        /// Runs the given loader on a background task under DataGridLoadingPolicy, then assigns the
        /// sorted list to Positionen on the dispatcher thread and updates the region's counters.
        /// The loader returns the heads. The second value computed alongside is the set of open
        /// items that feeds OffeneElemente and Differenzen, or SpecialHeaderModeCount in Belegkette
        /// or dialog mode.
        /// </summary>
        private async Task LoadPositionen(Func<ArchiveNodePoco, CancellationToken, List<TageslieferscheinVM>> getTageslieferscheinVMs, CancellationToken ct)
        {
            // These properties are captured on the calling thread before Task.Run, so the
            // background work uses the values from the time of the call.
            var rekoLieferant = RekoLieferant;
            var isBelegketteActive = IsBelegketteActive;
            var isFiltered = IsFiltered;
            var isDialog = IsDialog;

            using (new ExecuteAroundLifetime(() =>
            {
                IsLoadingPositionen = true;
                LoadingErrorMessage = null;
            },
                                             () =>
                                             {
                                                 // When the token is cancelled, IsLoadingPositionen
                                                 // is left as it is instead of being cleared.
                                                 if (!ct.IsCancellationRequested)
                                                     IsLoadingPositionen = false;
                                             }))
            {
                await DataGridLoadingPolicy.ExecuteAsync(async _ =>
                {
                    (var reloadedPositionen, var result) = await Task.Run(() =>
                    {
                        // The loader may throw OperationCanceledException through ct. It is called
                        // with the supplier captured above.
                        var reloadTageslieferscheine = getTageslieferscheinVMs(rekoLieferant, ct);

                        foreach (var item in reloadTageslieferscheine)
                        {
                            // A Matches_Wert of exactly zero is stored as null before
                            // UpdateCalcedFields runs.
                            if (item.Matches_Wert == decimal.Zero) item.Matches_Wert = null;
                            item.UpdateCalcedFields();
                        }

                        ct.ThrowIfCancellationRequested();

                        // The grid shows the heads ordered by
                        // TageslieferscheinPoco.SortComparerKopf, whatever order the loader
                        // returned.
                        var reloadedPositionen = new ObservableCollection<TageslieferscheinVM>(
                            reloadTageslieferscheine.OrderBy(a => a.Poco, TageslieferscheinPoco.SortComparerKopf));

                        // We need the bommel date reference for filtering and the later display of an error message.
                        var bommelFilterDate = TageslieferscheinService.GetBommelFilterDate();

                        IEnumerable<TageslieferscheinVM> result;
                        // The open-item set depends on the mode. In Belegkette mode it is every
                        // loaded head. With a filter it is an unfiltered query that applies the
                        // bommel date rule, or null on error. Otherwise it is the loaded heads
                        // that are unreleased and pass the bommel date rule.
                        if (isBelegketteActive)
                            result = reloadedPositionen;
                        else if (isFiltered)
                        {
                            try
                            {
                                // When filtering, we do not need to show open documents outside of the bommel display time
                                result = _tageslieferscheinService.Find(rekoLieferant, _typsToDisplay, false)
                                    .Where(t => IsDateCountedForBommel(t, bommelFilterDate))
                                    .Select(n => new TageslieferscheinVM(n))
                                    .ToList();
                            }
                            catch (Exception ex)
                            {
                                // A failure here is only logged. A null result makes Differenzen
                                // true and OffeneElemente 0 below.
                                Logger.LogError(ex, "Fehler beim Laden der Sammellieferscheine");
                                result = null;
                            }
                        }
                        else
                            result = reloadedPositionen.Where(p => !p.Freigegeben && IsDateCountedForBommel(p.Poco, bommelFilterDate));

                        ct.ThrowIfCancellationRequested();

                        return (reloadedPositionen, result);
                    }, ct);

                    // Explicitly check whether the operation was cancelled

                    ct.ThrowIfCancellationRequested();

                    // Explicitly assign a collection value to trigger the NotifyPropertyChanged event: http://stackoverflow.com/a/1316417
                    CurrentDispatcher.VerifyAccess();
                    // Positionen is assigned a new collection instance rather than updated in
                    // place. This runs only after VerifyAccess has confirmed the dispatcher
                    // thread.
                    Positionen = reloadedPositionen;

                    // In Belegkette or dialog mode, only the header count is set, and Differenzen
                    // and OffeneElemente are left as they are.
                    if (isBelegketteActive || isDialog)
                        RegionContext.SpecialHeaderModeCount = result.Count();
                    else
                    {
                        // Differenzen is true when an open head that is not of type
                        // Tageslieferschein has a warning. It is also true when the result is
                        // null.
                        RegionContext.Differenzen = result?.Where(p => p.Typ != TageslieferscheinTyp.Tageslieferschein)?.Any(HasWarning) ?? true;
                        RegionContext.OffeneElemente = result?.Count() ?? 0;
                    }
                }, ct, true);
            }
        }

        /// <summary>
        /// Every head type other than Tageslieferschein always counts. A Tageslieferschein counts
        /// only up to the bommel date, inclusive. For example, with a bommel date at the end of the
        /// 10th, a Tageslieferschein dated the 11th is excluded, while a Sammellieferschein dated
        /// the 11th is included.
        /// </summary>
        private bool IsDateCountedForBommel(TageslieferscheinPoco poco, DateTime bommelFilterDate)
        {
            return poco.Typ != TageslieferscheinTyp.Tageslieferschein || poco.Belegdatum <= bommelFilterDate;
        }

        #endregion Load Files

        #region POCO modifications

        /// <summary>
        /// A head has a warning only when it still has something to do and also has a difference.
        /// </summary>
        public static bool HasWarning(TageslieferscheinVM vm) => vm.Status.NochEtwasZuErledigen && vm.Status.HatDifferenz;

        /// <summary>
        /// Starts the Belegkette for a head, or for the full head of an AlphascheinVM. Any other
        /// object, including a sequence or a surcharge entry, does nothing.
        /// </summary>
        protected override void StarteBelegkette(int? changeToTab = null, object startBeleg = null, bool selectVorgaenger = false, bool selectErledigt = false)
        {
            switch (startBeleg ?? ActivePosition)
            {
                case TageslieferscheinVM tg:
                    StarteBelegkette(tg.Poco, changeToTab, null);
                    break;

                case AlphascheinVM al:
                    var poco = al.TageslieferscheinFull.Poco;
                    // An explicit tab wins. Otherwise selectVorgaenger chooses tab 0 and searches
                    // for the position's Belegnummer. For example, with changeToTab null and
                    // selectVorgaenger true, tab 0 opens with that number as the search text.
                    var newTab = changeToTab ?? (selectVorgaenger ? 0 : (int?)null);
                    var selectText = selectVorgaenger ? al.Belegnummer : null;
                    StarteBelegkette(poco, newTab, selectText);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Any exception from AllFinished is left
        /// to FireAndLogException.
        /// </summary>
        private async void StarteBelegkette(TageslieferscheinPoco tageslieferschein, int? changeToTab, string searchText)
        {
            // PrepareNewLoadOperation runs before StartBelegkette reads LoadDataCt, so the
            // Belegkette uses the token for this new load.
            PrepareNewLoadOperation();

            var belegketteInfo = _belegketteService.StartBelegkette(false, tageslieferschein, searchText, changeToTab, LoadDataCt);

            belegketteInfo.AllFinished.FireAndLogException(_logger);

            // The started BelegketteInfo is published so that other views can follow the same
            // Belegkette.
            EventAggregator.GetEvent<Events.BelegketteStartEvent>().Publish(belegketteInfo);
        }

        /// <summary>
        /// The command is disabled in Sammelfreigabe mode and when the active item has no head id.
        /// A missing head gives 0 in the switch, which also counts as no head.
        /// </summary>
        protected override bool CanExecuteStarteBelegkette()
        {
            if (IsSammelfreigabeActive)
                return false;

            return (ActivePosition switch
            {
                TageslieferscheinVM tg => tg.Id,
                ITageslieferscheinPositionVM pos => pos.Tageslieferschein.Id,
                _ => 0
            }) != 0;
        }

        /// <summary>
        /// A Belegkette reload uses the token from the BelegketteInfo and not LoadDataCt.
        /// LoadPositionenComplete reads the Belegkette result because IsBelegketteActive is checked
        /// there.
        /// </summary>
        protected override async Task ReloadStartBelegkette(BelegketteInfo info)
        {
            await LoadPositionenComplete(info.CancellationToken);
        }

        #endregion POCO modifications

        #region Dokumenten Export Button

        protected override Action<CancellationToken, IProgressViewModel> DoDokumenteExport(ArchiveTreeModel treeModel, ArchiveNodePoco rekoLieferant, DateTime von, DateTime bis, string exportPfad)
        {
            // The returned action stores the export result in _dokumentenExportSuccess and reports
            // progress through model.Update. It always exports the Tageslieferscheine tab.
            return (token, model) => _dokumentenExportSuccess = _dokumentHelperService.ExportDokumente(treeModel, rekoLieferant, RechnungskontrolleTab.Tageslieferscheine, von, bis, exportPfad, token, model.Update);
        }

        #endregion Dokumenten Export Button

        #region ExecuteCreateBeleg

        protected override async Task ExecuteCreateBeleg(object document)
        {
            // A new head is always created as a Sammellieferschein for the current supplier, dated
            // DateTime.Today.
            var tageslieferschein = new TageslieferscheinVM(new TageslieferscheinPoco
            {
                Typ = TageslieferscheinTyp.Sammellieferschein,
                Belegdatum = DateTime.Today,
                RekoLieferant = RekoLieferant
            });

            // The update event is passed as a callback to the base ExecuteCreateBeleg, which
            // decides when to call it.
            await ExecuteCreateBeleg(tageslieferschein, ArchiveNodeTyp.SammelLieferschein, ArchiveTreeModel, document, () =>
            {
                EventAggregator.GetEvent<Events.TageslieferscheinUpdateEvent>().Publish();
            });
        }

        #endregion ExecuteCreateBeleg

        #region ExecuteModifyBeleg

        /// <summary>
        /// Edits only heads that are not released and have no released dependent invoices or
        /// SammelTageslieferscheine. It loads the archive Beleg and checks its node against the
        /// current tree model before opening the dialog. After a confirmed change, it either jumps
        /// to another tab or reloads this head.
        /// </summary>
        protected override async Task ExecuteModifyBeleg()
        {
            // Positions are ignored. The CanExecute method also limits editing to
            // Sammellieferschein heads.
            var tageslieferschein = ActivePosition as TageslieferscheinVM ;
            if (tageslieferschein == null)
                return;

            if (tageslieferschein.Freigegeben)
            {
                await this.ShowMessageBox("Das Bearbeiten eines freigegebenen Beleges ist nicht möglich.", MessageType.Error, "Obleza Digital", MessageBoxButton.ButtonsOK);
                return;
            }

            (var _, var rechnungen, var sammelTageslieferscheine) = _tageslieferscheinService.FindZusammenhaengendeBelegeFreigabeAufheben(new[] { tageslieferschein.Poco }, includePositionen: false);

            // The related heads are discarded, and only dependent invoices or
            // SammelTageslieferscheine block the edit.
            if (rechnungen.Any() || sammelTageslieferscheine.Any())
            {
                await this.ShowMessageBox("Das Bearbeiten des Beleges ist nicht möglich, da es freigegebene Folgebelege gibt.", MessageType.Error, "Obleza Digital", MessageBoxButton.ButtonsOK);
                return;
            }

            var beleg = _belegService.GetBelegForSammelLieferschein(tageslieferschein.Poco);
            // The Beleg receives the result of Copy() rather than the grid's own Poco.
            beleg.Tageslieferschein = tageslieferschein.Poco.Copy();

            // The Beleg's ArchiveNode is swapped for the instance from ArchiveTreeModel, so the
            // dialog works with the tree's own node. If that node is missing, the edit stops with
            // an error.
            if (!ArchiveTreeModel.AllNodes.TryGetValue(beleg.ArchiveNode, out var treeNode))
            {
                _logger.LogError("Archivbaumknoten {KnotenId} für Beleg {BelegId} konnte im Modell nicht gefunden werden!", beleg.ArchiveNode?.Id, beleg.Id);
                await this.ShowMessageBox("Das Bearbeiten des Beleges ist derzeit nicht möglich. Versuchen Sie es nach einem Programmneustart nochmal." +
                                          "\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.",
                                          MessageType.Error, "Obleza Digital", MessageBoxButton.ButtonsOK);
                return;
            }

            beleg.ArchiveNode = treeNode;

            // Base data can only be edited for a Sammellieferschein. Changing the type is allowed
            // under the same rule that allows deletion.
            var belegParameter = new BelegNotification
            {
                Beleg = beleg,
                CanEditBaseData = tageslieferschein.Typ == TageslieferscheinTyp.Sammellieferschein,
                CanChangeType = CanExecuteDeleteBeleg(tageslieferschein)
            };

            var confirm = await BelegErstellenViewRequest.Raise(belegParameter);

            // A dialog that was cancelled but changed documents is handled like a confirmed one.
            if (confirm.Confirmed || confirm.DocumentsChanged)
            {
                // If we are being called from some other tab, switch tabs now
                if (!RegionContext.RekoTab.Poco.EqualsKey(confirm.Beleg.ArchiveNode) ||
                    !RegionContext.RekoLieferant.Poco.EqualsKey(confirm.Beleg.ArchiveNode.Parent))
                {
                    // If the edited Beleg now belongs to another tab or supplier, control goes to
                    // that Beleg, and this view is not reloaded.
                    JumpToResultBeleg(confirm);
                    return;
                }

                // ForceLoadDocuments is set before the reload, so the documents are fetched again
                // for the reloaded head.
                if (confirm.DocumentsChanged)
                    ForceLoadDocuments = true;

                await LoadPositionenReloadByPK(tageslieferschein.Poco);

                EventAggregator.GetEvent<Events.TageslieferscheinUpdateEvent>().Publish();
            }
        }

        protected override bool CanExecuteModifyBeleg()
        {
            return ActivePosition is TageslieferscheinVM t ? CanExecuteModifyBeleg(t) : false;
        }

        /// <summary>
        /// Only a Sammellieferschein whose Status is not Freigegeben can be edited. Every other
        /// head type returns false.
        /// </summary>
        private bool CanExecuteModifyBeleg(TageslieferscheinVM t)
        {
            if (t.Typ == TageslieferscheinTyp.Sammellieferschein)
                return !t.Status.Freigegeben;

            return false;
        }

        #endregion ExecuteModifyBeleg

        #region ExecuteDeleteBeleg

        /// <summary>
        /// Deletes the active Sammellieferschein and its archive Beleg after asking the user. A
        /// released head is rejected after that question.
        /// </summary>
        protected override async Task ExecuteDeleteBeleg()
        {
            if (!(ActivePosition is TageslieferscheinVM tageslieferschein))
                return;

            if (await this.ShowMessageBox($"Wollen Sie den Sammellieferschein {tageslieferschein.Belegnummer} löschen und den dazugehörigen Beleg im Archiv als ungültig markieren?",
                MessageType.Question, "Obleza Digital",
                MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonNo) == MessageBoxButton.ButtonNo)
                return;

            // The user is asked first, and a released head is only reported after confirmation.
            // Deleting a released head is also refused by the CanExecute rule.
            if (tageslieferschein.Freigegeben)
            {
                await this.ShowMessageBox("Das Löschen des Beleges ist nicht möglich, da dieser bereits freigegeben ist.\nUm den Beleg löschen zu können, muss die Freigabe aufgehoben werden.",
                    MessageType.Error, "Obleza Digital", MessageBoxButton.ButtonsOK);
                return;
            }

            var beleg = _belegService.GetBelegForSammelLieferschein(tageslieferschein.Poco);

            // This deletes the archive Beleg and its Reko document in one call. The whole list is
            // then reloaded, because the head disappears from it.
            _belegService.DeleteBelegAndRekoBeleg(beleg);

            await ReloadData();

            EventAggregator.GetEvent<Events.TageslieferscheinUpdateEvent>().Publish();
        }

        protected override bool CanExecuteDeleteBeleg()
        {
            return ActivePosition is TageslieferscheinVM t ? CanExecuteDeleteBeleg(t) : false;
        }

        /// <summary>
        /// Deletion requires that the head can be edited and has no visible manual evidence
        /// position. A null SichtbarePositionen is treated as having none.
        /// </summary>
        private bool CanExecuteDeleteBeleg(TageslieferscheinVM vm)
        {
            return CanExecuteModifyBeleg(vm) &&
                !(vm?.SichtbarePositionen?.Any(p => p.IstManuelleEvidenzPosition) ?? false);
        }

        #endregion ExecuteDeleteBeleg

        #region ExecuteMoveBeleg

        protected override async Task ExecuteBelegVerschiebenZuLieferant(object parameter)
        {
            // This stays null only on the early return. Every later use therefore runs with a
            // list.
            ICollection<IFreigabeVM> selectedItemsToMove = null;

            // Only Sammellieferschein heads are taken from the selection. The CanExecute rule
            // already requires every selected item to be a deletable head.
            if (ActivePosition is TageslieferscheinVM)
                selectedItemsToMove = SelectedOrActivePositionen.Where(x => x is TageslieferscheinVM k &&
                                                                            k.Typ == TageslieferscheinTyp.Sammellieferschein)
                    .Cast<IFreigabeVM>().ToList();
            else
                return;

            // The Pocos are captured before the move callback runs. The callback uses these Pocos,
            // not the view models.
            var sammelPocos = selectedItemsToMove.Cast<TageslieferscheinVM>().Select(k => k.Poco).ToList();

            await ExecuteBelegVerschiebenZuLieferant(selectedItemsToMove, (res) =>
            {
                // For each head, the archive Beleg is loaded, given the head's Poco and synced
                // from it. All Belege are then moved together to the chosen supplier.
                var belege = sammelPocos
                      .Select(x =>
                      {
                          var beleg = _belegService.GetBelegForSammelLieferschein(x);
                          beleg.Tageslieferschein = x;
                          _belegService.SyncBelegFromRekoBeleg(beleg);

                          return beleg;
                      })
                      .ToList();

                _belegService.MoveBelegAndRekoBeleg(belege, res.ZielLieferant, ArchiveNodeTyp.SammelLieferschein);
            }, ArchiveNodeTyp.SammelLieferschein);

            // Published after the base move completes, whatever the user chose in its dialog.
            EventAggregator.GetEvent<Events.TageslieferscheinUpdateEvent>().Publish();
        }

        /// <summary>
        /// Moving requires the active item to be a head and every selected item to be a head that
        /// could also be deleted.
        /// </summary>
        protected override bool CanExecuteBelegVerschiebenZuLieferant(object parameter)
        {
            return ActivePosition is TageslieferscheinVM &&
                   SelectedOrActivePositionen.All(x => (x is TageslieferscheinVM k) && CanExecuteDeleteBeleg(k));
        }

        #endregion ExecuteMoveBeleg

        #endregion Methods
    }
}
