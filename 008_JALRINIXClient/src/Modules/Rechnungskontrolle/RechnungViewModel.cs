/*
 * Drives the invoice-control list for one supplier (RekoLieferant). It loads invoice heads
 * (RechnungPoco) and delivery-note heads (TageslieferscheinPoco) through the services, wraps them
 * in view models with back-links from positions to heads, sorts them and writes badge counts into
 * RegionContext. Releasing (Freigabe) and undoing a release work in three steps: first the
 * selection is checked and grouped by UpdateFreigabeCanExec, then a chain of warning dialogs runs
 * in FreigabeCheckForDifferenzenAndAskUser and carries its state in a MessageBoxData value, and
 * last the services are called and only the touched heads are reloaded by key. The document pane,
 * remarks, evidences, the document chain (Belegkette) and the create, edit, delete and move
 * actions for manual invoices all act on ActivePosition. Event subscriptions made in OnLoadContent
 * are undone in OnUnloadContent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Client.Services;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Exceptions;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;
using QUAVABEX.Collections;
using QUAVABEX.Disposable;
using QUAVABEX.LoggingMS;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using QUAVABEX.DataModel;
using Unity;
using Unity.Resolution;

namespace JALRINIX.Client.Modules.Rechnungskontrolle;

/// <summary>
/// Rows in Positionen are heads (RechnungVM, EinzelrechnungVM, other TageslieferscheinVM).
/// ActivePosition and the selection lists can also hold positions (AlphascheinVM, GutschriftVM,
/// TageslieferscheinPositionVM), so almost every method branches on the runtime type of the item it
/// works on.
/// </summary>
public class RechnungViewModel : BelegBaseViewModel<IRechnungVM>, IDnDBelegErstellen
{
    private readonly ILogger _logger;

    private readonly IAlphascheinService _alphascheinService;

    /// <summary>
    /// Document helper built with ZuordnungsTyp.Lieferschein. It serves Einzelrechnung heads and
    /// Sammellieferschein document counts.
    /// </summary>
    private readonly IDocumentHelperService _dokumentHelperServiceTL;

    /// <summary>
    /// Document helper built with ZuordnungsTyp.Rechnung. It serves invoice heads, the no-document
    /// case and the document export.
    /// </summary>
    private readonly IDocumentHelperService _dokumentHelperServiceRechnung;

    private readonly ILoginService _loginService;

    private readonly ITageslieferscheinService _tageslieferscheinService;

    private readonly IRechnungService _rechnungService;

    private readonly IEvidenzMailService _evidenzMailService;

    private readonly IBelegService _belegService;

    private readonly IBelegketteService _belegketteService;

    /// <summary>
    /// Remembers the position that documents were last loaded for, so that LoadDokumente can ask
    /// for a fresh load only when the selection has changed.
    /// </summary>
    private IFreigabeVM? lastActivePlastDokumentLoadPosition;

    public RechnungViewModel(
        IAlphascheinService alphascheinService,
        ILoginService loginService,
        ILogger logger,
        ITageslieferscheinService tageslieferscheinService,
        IRechnungService rechnungService,
        IEvidenzMailService evidenzMailService,
        IEinstellungenService einstellungenService,
        IBelegService belegService,
        IUnityContainer container,
        IBelegketteService belegketteService)
        : base(einstellungenService)
    {
        _logger = logger;
        _alphascheinService = alphascheinService;
        _loginService = loginService;
        _tageslieferscheinService = tageslieferscheinService;
        _rechnungService = rechnungService;
        _evidenzMailService = evidenzMailService;
        _belegService = belegService;
        _belegketteService = belegketteService;


        // Unity fills the constructor parameter named "typ", so the same interface yields two
        // separately configured helper instances, one for delivery-note assignments and one for
        // invoice assignments.
        _dokumentHelperServiceTL = container.Resolve<IDocumentHelperService>(
                new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.Lieferschein));
        _dokumentHelperServiceRechnung = container.Resolve<IDocumentHelperService>(
            new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.Rechnung));

        // Turns on the document export and document editing features that this list offers; both
        // are set once and never changed here.
        ShowDokumentExport = true;
        ShowBelegBearbeitung = true;
    }

    /// <summary>
    /// Macht nur local states fest, nachdem OnInitialize folgen kann.
    /// </summary>
    protected override void OnInitialize()
    {
        // The base initialisation runs first. The loading flag is then raised so that the grid
        // shows a loading state until the first LoadPositionen call clears it.
        base.OnInitialize();

        IsLoadingPositionen = true;
    }

    protected override void OnLoadContent(bool initialLoad)
    {
        // A hidden region loads nothing and subscribes to nothing. It only clears the loading flag
        // that OnInitialize set, so the grid does not stay in a loading state forever.
        if (RegionContext.IsVisible == false)
        {
            IsLoadingPositionen = false;

            return;
        }

        base.OnLoadContent(initialLoad);

        // The old list is dropped before the load so that rows from an earlier supplier or filter
        // are not shown while loading.
        Positionen = new();

        IsLoadingPositionen = true;

        // Changes made in the Alphaschein, Tageslieferschein and Gutschrift views trigger a reload
        // here. Each Subscribe has a matching Unsubscribe in OnUnloadContent; without it an
        // unloaded view would go on reloading.
        EventAggregator.GetEvent<AlphascheinUpdateEvent>().Subscribe(ReloadDataAsyncFire);
        EventAggregator.GetEvent<TageslieferscheinUpdateEvent>().Subscribe(ReloadDataAsyncFire);
        EventAggregator.GetEvent<GutschriftUpdateEvent>().Subscribe(ReloadDataAsyncFire);

        // In this list only the collective release is offered; striking evidences and AVP
        // calculation stay hidden.
        HideEvidenzStreichen = true;
        HideSammelfreigabe = false;
        HideAvpKalkulieren = true;
    }

    protected override void OnUnloadContent()
    {
        base.OnUnloadContent();

        // Removes the same three handlers that OnLoadContent added, so repeated load and unload
        // cycles do not stack subscriptions.
        EventAggregator.GetEvent<AlphascheinUpdateEvent>().Unsubscribe(ReloadDataAsyncFire);
        EventAggregator.GetEvent<TageslieferscheinUpdateEvent>().Unsubscribe(ReloadDataAsyncFire);
        EventAggregator.GetEvent<GutschriftUpdateEvent>().Unsubscribe(ReloadDataAsyncFire);
    }

    protected override void LoadDokumente()
    {
        var forceLoadDocuments = false;
        // A reference comparison is used. Choosing another row passes freshload = true to the
        // helper, while a repeat call for the same row passes false.
        if (lastActivePlastDokumentLoadPosition != ActivePosition)
        {
            forceLoadDocuments = true;
        }

        lastActivePlastDokumentLoadPosition = ActivePosition;

        var freigabe = ActivePosition;

        // A position row is resolved to the head it belongs to (RechnungFull), because documents
        // are attached to heads and not to positions.
        if (ActivePosition is IRechnungPositionVM pos)
        {
            freigabe = pos.RechnungFull;
        }

        // Holen der Eingangsrechnung für die ausgewählte Gutschrift oder Rechnung


        if (freigabe is EinzelrechnungVM tl)
        {
            LoadDokumente(_dokumentHelperServiceTL, tl, tl.Poco, forceLoadDocuments);
        }

        else if(freigabe is RechnungVM re)
        {
            LoadDokumente(_dokumentHelperServiceRechnung, re, re.Poco, forceLoadDocuments);
        }

        else if (freigabe == null)
        {
            LoadDokumente(_dokumentHelperServiceRechnung, null, null, forceLoadDocuments);
        }

        else
        {
            LoadDokumente(_dokumentHelperServiceRechnung, null, null, forceLoadDocuments);
        }
    }

    /// <summary>
    /// Decides whether the head can have documents and which document set to show. Predecessor
    /// documents are shown read-only, and the head's own documents are editable.
    /// </summary>
    private void LoadDokumente(IDocumentHelperService docHelperService, IRechnungVM? kopf, BasePoco? forPoco, bool freshload)
    {
        // Only these head types can carry documents: invoices of type Lieferschein,
        // NachberechnungRabatt or Manual, and delivery notes of type Sammellieferschein,
        // Lieferschein or StornoLieferschein. The flag passed on tells the no-head case apart from
        // an unsupported type.
        if (kopf == null
            || (kopf is RechnungVM rkopf && rkopf.Typ is not (RechnungTyp.Lieferschein or RechnungTyp.NachberechnungRabatt or RechnungTyp.Manual))
            || (kopf is TageslieferscheinVM tlv && tlv.Typ is not (TageslieferscheinTyp.Sammellieferschein or TageslieferscheinTyp.Lieferschein or TageslieferscheinTyp.StornoLieferschein)))
        {
            LoadDocumentsNoDocumentPossible(docHelperService, kopf == null);
            return;
        }

        // An invoice of type Lieferschein stands for an expected invoice. It has no documents of
        // its own, so the documents of its predecessor are shown, and a delivery-note predecessor
        // takes priority over a credit-note predecessor.
        if (kopf is RechnungVM { Typ: RechnungTyp.Lieferschein } re)
        {
            // The service returns two predecessor lists for the one poco passed in. Only the first
            // entry of the matching list is used.
            var (lieferscheine, gutschriften) = _rechnungService.FindVorgaenger(new []{ re.Poco });
            if (lieferscheine.Any())
            {
                var krp = lieferscheine.FirstOrDefault();
                if (krp != null)
                {
                    // Predecessor documents belong to another document, so adding attachments is
                    // switched off and a reason text is shown.
                    DokumenteEnabled = false;
                    DokumenteDisabledText = "Kein zusätzlicher Anhang hier möglich";
                    docHelperService.LoadDokumente(Dokumente, krp, freshload, DocumentHelperService.ZuordnungsTyp.Lieferschein);
                }
                else
                {
                    LoadDocumentsNoDocumentPossible(docHelperService, false);
                }
            }
            else
            {
                var krp = gutschriften.FirstOrDefault();
                if (krp != null)
                {
                    DokumenteEnabled = false;
                    DokumenteDisabledText = "Kein zusätzlicher Anhang hier möglich";
                    // The type of the returned credit-note poco is overwritten before the load. If
                    // the invoice's first position is a GutschriftPoco of type Gutschrift, it
                    // becomes SammelGutschrift; any other GutschriftPoco type becomes
                    // SammelLastschrift. This lets the helper resolve the collective document.
                    if (re.RechnungsPositionen?.FirstOrDefault() is GutschriftPoco gutschriftPos)
                    {
                        krp.Typ = gutschriftPos.Typ == GutschriftTyp.Gutschrift ? GutschriftTyp.SammelGutschrift : GutschriftTyp.SammelLastschrift;
                    }
                    docHelperService.LoadDokumente(Dokumente, krp, freshload, DocumentHelperService.ZuordnungsTyp.Gutschrift);
                }
                else
                {
                    LoadDocumentsNoDocumentPossible(docHelperService, false);
                }
            }

            return;
        }

        // Single and storno delivery notes show the documents of their first Alphaschein
        // predecessor. Sammellieferschein heads skip this branch and go on to the editable case
        // below.
        if (kopf is TageslieferscheinVM { Typ: TageslieferscheinTyp.Lieferschein or TageslieferscheinTyp.StornoLieferschein } tlKopf)
        {
            var lieferschein = _tageslieferscheinService.FindVorgaenger(new[] {tlKopf.Poco}).FirstOrDefault();
            if (lieferschein != null)
            {
                DokumenteEnabled = false;
                DokumenteDisabledText = "Kein zusätzlicher Anhang hier möglich";
                docHelperService.LoadDokumente(Dokumente, lieferschein, freshload, DocumentHelperService.ZuordnungsTyp.Alphaschein);
            }
            else
            {
                LoadDocumentsNoDocumentPossible(docHelperService, false);
            }
            return;
        }

        // What reaches this point has documents of its own: Manual and NachberechnungRabatt
        // invoices, and Sammellieferschein heads. Here adding is allowed and the helper loads
        // without an explicit assignment type.
        DokumenteEnabled = true;
        DokumenteDisabledText = string.Empty;
        docHelperService.LoadDokumente(Dokumente, forPoco, freshload);
    }

    /// <summary>
    /// Returns a flag that is true for invoice-side ids, together with the id of the active head.
    /// For example, an AlphascheinVM gives (false, the id of its Tageslieferschein or null), and a
    /// ManuelleEvidenz delivery note gives (true, the id of its invoice head).
    /// </summary>
    protected override (bool, int?) GetActiveKopfId()
    {
        int? id = null;

        // The flag starts as true, so delivery-note types that are not listed, and the default
        // case, return (true, null).
        var rechnung = true;
        switch (ActivePosition)
        {
            case RechnungVM re:
                id = re.Id;
                rechnung = true;
                break;
            case GutschriftVM gu:
                id = gu.Kopf.Id;
                rechnung = true;
                break;
            case TageslieferscheinVM tl:
                switch (tl.Typ)
                {
                    case TageslieferscheinTyp.Lieferschein:
                    case TageslieferscheinTyp.Sammellieferschein:
                    case TageslieferscheinTyp.StornoLieferschein:
                        id = tl.Id;
                        rechnung = false;
                        break;
                    case TageslieferscheinTyp.ManuelleEvidenz:
                        id = tl.Kopf.Id;
                        rechnung = true;
                        break;
                }
                break;
            case AlphascheinVM alpha:
                id = alpha.Tageslieferschein?.Id;
                rechnung = false;
                break;
            default:
                break;
        }
        return (rechnung, id);
    }

    /// <summary>
    /// Opens the evidence dialog for the item that raised the command. After a confirmation it
    /// reloads the list and offers the evidence mail; the grid gets the focus back in every case.
    /// </summary>
    protected override async Task ExecuteCreateEvidenz(IFreigabeVM freigabeVM)
    {
        // The command item becomes ActivePosition first, because the switch below reads
        // ActivePosition and not the parameter.
        this.ChangePosition(freigabeVM);

        IRechnungPositionVM? evidenzPosition = null;

        EvidenzNotification? freigabeInfo = null;

        switch (ActivePosition)
        {
            // The evidence dialog accepts a delivery note and not an invoice head. So an invoice
            // is wrapped in a temporary ManuelleEvidenz delivery note that points to the invoice
            // poco and carries RechnungFull. After a confirmation only that invoice is reloaded,
            // by its key.
            case RechnungVM rkopf:
                {
                    var tmpTl = new TageslieferscheinVM(new()
                    {
                        Typ = TageslieferscheinTyp.ManuelleEvidenz,
                        Kopf = rkopf.Poco,
                        IstManuelleEvidenzPosition = true,
                        RekoLieferant = rkopf.RekoLieferant.Poco
                    })
                    {
                        RechnungFull = rkopf
                    };

                    var result = await CreateEvidenzViewRequest.Raise(new EvidenzNotification
                    {
                        RekoLieferant = RekoLieferant,
                        Tageslieferschein = tmpTl,
                    });

                    if (result.Confirmed)
                    {
                        await LoadPositionenReloadByPK(rkopf.Poco);

                        await EvidenzNotification.OpenMail(result, this, _evidenzMailService, _logger, RekoLieferant);
                    }

                    IsDataGridFocused = true;

                    return;
                }
            // Each position type fills its own slot in the notification. Types that are not listed
            // leave freigabeInfo null, so no dialog opens.
            case AlphascheinVM position:
                freigabeInfo = new()
                {
                    RekoLieferant = RekoLieferant,
                    Alphaschein = position,
                };
                evidenzPosition = position;
                break;
            case TageslieferscheinPositionVM position:
                freigabeInfo = new()
                {
                    RekoLieferant = RekoLieferant,
                    Tageslieferschein = position,
                };
                evidenzPosition = position;
                break;
            case GutschriftVM position:
                freigabeInfo = new()
                {
                    RekoLieferant = RekoLieferant,
                    Gutschrift = position,
                };
                evidenzPosition = position;
                break;
        }

        if (freigabeInfo != null)
        {
            var result = await CreateEvidenzViewRequest.Raise(freigabeInfo);

            if (result.Confirmed)
            {
                // A null IsDeltaFilterActive counts as active. Both the position and its head are
                // marked before ReloadData runs, so the reload sees the marks.
                if(IsDeltaFilterActive ?? true)
                {
                    evidenzPosition!.RechnungFull.EditedWhileFilterActive = true;
                    evidenzPosition.EditedWhileFilterActive = true;
                }

                await ReloadData();

                await EvidenzNotification.OpenMail(result, this, _evidenzMailService, _logger, RekoLieferant);
            }
        }

        IsDataGridFocused = true;
    }

    /// <summary>
    /// The remark command is available only for the four item types that ShowBemerkungExecute
    /// handles, and only when their status allows viewing or editing the remark.
    /// </summary>
    protected override bool ShowBemerkungCanExec()
    {
        var item = ActivePosition;
        return item switch
        {
            AlphascheinVM ap => ap.Status.CanViewOrEditBemerkung,
            TageslieferscheinVM tl => tl.Status.CanViewOrEditBemerkung,
            RechnungVM rvm => rvm.Status.CanViewOrEditBemerkung,
            GutschriftVM gutschrift => gutschrift.Status.CanViewOrEditBemerkung,
            _ => false
        };
    }

    /// <summary>
    /// Each branch shows the current remark, saves the changed remark through the service that owns
    /// that poco, and reloads the affected head by key so that the grid row shows the new text.
    /// </summary>
    protected override async Task ShowBemerkungExecute()
    {
        if (ActivePosition is TageslieferscheinVM tageslieferschein)
        {
            var result = await BemerkungViewRequest.Raise(new BemerkungNotification
            {
                Bemerkung = tageslieferschein.FreigabeBemerkung,
                Systembemerkung = tageslieferschein.Systembemerkung,
                IsReadonly = false
            });

            if (result.Confirmed)
            {
                tageslieferschein.FreigabeBemerkung = result.Bemerkung;
                _tageslieferscheinService.UpdateBemerkung(tageslieferschein.Poco);

                // An EinzelrechnungVM is a head itself and reloads itself. Any other delivery note
                // reloads through its head in RechnungFull.
                if (tageslieferschein is EinzelrechnungVM)
                {
                    await LoadPositionenReloadByPK(tageslieferschein.Poco);
                }
                else
                {
                    // Liste wird sonst nicht neu geladen.
                    await LoadPositionenReloadByPK(tageslieferschein.RechnungFull.PocoIRechnung);
                }
            }
        }
        else if (ActivePosition is AlphascheinVM position)
        {
            var result = await BemerkungViewRequest.Raise(new BemerkungNotification
            {
                Bemerkung = position.FreigabeBemerkung,
                Systembemerkung = position.Systembemerkung,
                IsReadonly = false
            });

            if (result.Confirmed)
            {
                position.FreigabeBemerkung = result.Bemerkung;
                _alphascheinService.UpdateBemerkung(position.Poco);

                // Liste wird sonst nicht neu geladen.
                await LoadPositionenReloadByPK(position.RechnungFull.PocoIRechnung);
            }
        }
        else if (ActivePosition is RechnungVM rvm)
        {
            var result = await BemerkungViewRequest.Raise(new BemerkungNotification
            {
                Bemerkung = rvm.FreigabeBemerkung,
                Systembemerkung = rvm.Systembemerkung,
                IsReadonly = false
            });

            if (result.Confirmed)
            {
                rvm.FreigabeBemerkung = result.Bemerkung;
                _rechnungService.UpdateBemerkung(rvm.Poco);

                // Liste wird sonst nicht neu geladen.
                await LoadPositionenReloadByPK(rvm.Poco);
            }
        }
        else if (ActivePosition is GutschriftVM gutschrift)
        {
            // A credit note keeps its release remark on its Alphaschein, so that remark is edited
            // and saved through the Alphaschein service. Once the credit note is released, the
            // dialog is read-only.
            var result = await BemerkungViewRequest.Raise(new BemerkungNotification
            {
                Bemerkung = gutschrift.Alphaschein.FreigabeBemerkung,
                Systembemerkung = gutschrift.Systembemerkung,
                IsReadonly = gutschrift.Freigegeben
            });

            if (result.Confirmed)
            {
                gutschrift.Alphaschein.FreigabeBemerkung = result.Bemerkung;
                _alphascheinService.UpdateBemerkung(gutschrift.Alphaschein.Poco);

                // Liste wird sonst nicht neu geladen.
                await LoadPositionenReloadByPK(gutschrift.RechnungFull.PocoIRechnung);
            }
        }

        IsDataGridFocused = true;
    }

    /// <summary>
    /// The command parameter takes precedence and ActivePosition is the fallback. Heads allow new
    /// evidences only while they are not released. Positions also allow them after release when an
    /// evidence already exists, so the existing evidence can still be opened.
    /// </summary>
    protected override bool CanExecuteCreateEvidenz(IFreigabeVM freigabeVM)
    {
        return (freigabeVM ?? ActivePosition) switch
        {
            IRechnungVM re => re.Status.CanViewOrEditEvidenzen && !re.Status.Freigegeben,
            AlphascheinVM ap => ap.Status.CanViewOrEditEvidenzen && (!ap.Freigegeben || ap.EvidenzAngelegt),
            TageslieferscheinVM tl => tl.Status.CanViewOrEditEvidenzen && (!tl.Freigegeben || tl.EvidenzAngelegt),
            GutschriftVM gu => gu.Status.CanViewOrEditEvidenzen && (!gu.Freigegeben || gu.EvidenzAngelegt),
            _ => false,
        };
    }

    /// <summary>
    /// Shared rule check for release (target true) and for undoing it (target false). It returns
    /// false on null or empty input, on a mix of heads and positions, and when positions span more
    /// than one head. Otherwise it returns true only if some item is not yet in the target state.
    /// </summary>
    private bool UpdateFreigabeCanExec(bool targetStateFreigegeben, object[]? freigabeVMToCheckArray)
    {
        if (freigabeVMToCheckArray == null || freigabeVMToCheckArray.Length == 0)
            return false;

        // DatagridPositionList kann ignoriert werden, da ich alle Belege in Selected+Active suche.
        var kopfRechnungVMs = freigabeVMToCheckArray.OfType<RechnungVM>();
        var kopfGutchriftVMs = freigabeVMToCheckArray.OfType<GutschriftVM>();
        var kopfErVMs = freigabeVMToCheckArray.OfType<EinzelrechnungVM>();
        // Only Sammellieferschein Einzelrechnungen and expected ones (Lieferschein or
        // StornoLieferschein, see IsExpected) count as heads. Any other Einzelrechnung type is
        // ignored by both groups.
        var kopfEralphaPosVMs = kopfErVMs.Where(t => t.Typ == TageslieferscheinTyp.Sammellieferschein).ToList();
        var kopfErOhneAlphaPosVMs = kopfErVMs.Where(IsExpected).ToList();

        var posAlphaPosVMs = freigabeVMToCheckArray.OfType<TageslieferscheinPositionVM>().ToList();
        var posAlphaVMs = freigabeVMToCheckArray.OfType<AlphascheinVM>();

        // Liste mit zu freigebenden Kopfelementen
        var hasKopf = kopfRechnungVMs.Any()
                      || kopfEralphaPosVMs.Any()
                      || kopfErOhneAlphaPosVMs.Any();
        var cketteKopfTotal = kopfRechnungVMs.Concat<IRechnungVM>(kopfEralphaPosVMs).Concat(kopfErOhneAlphaPosVMs);

        // Liste mit zu freigebenden Positionen
        var hasPos = posAlphaPosVMs.Any() || kopfGutchriftVMs.Any() || posAlphaVMs.Any();
        var ckettePosTotal = posAlphaPosVMs.Concat<IRechnungPositionVM>(kopfGutchriftVMs).Concat(posAlphaVMs);

        if (hasPos && hasKopf)
            return false;

        if (!hasKopf && !hasPos)
            return false;

        // For heads, mixing several heads is allowed. For example, two unreleased invoices with
        // target true give true.
        if (hasKopf)
        {
            return cketteKopfTotal.Any(x => x.Freigegeben != targetStateFreigegeben);
        }

        var cketteGuPos = kopfGutchriftVMs.Concat<IRechnungPositionVM>(posAlphaPosVMs);

        // Credit notes and delivery-note positions are reduced to their distinct invoice heads,
        // compared by key. Skip(1).Any() means more than one head; for example, credit notes from
        // heads A and B give false.
        var apocChecker = cketteGuPos.Select(p => p.RechnungFull.PocoIRechnung).Cast<RechnungPoco>().Distinct(RechnungPoco.KeyEqComparer).ToList();
        var freigabeAcrossKopf = apocChecker.Skip(1).Any();
        if (freigabeAcrossKopf)
            return false;

        // With no such head, only Alphascheine remain. They must all belong to a single
        // Tageslieferschein, again compared by key.
        var hasKopfVM = apocChecker.Any();
        if (!hasKopfVM)
        {
            var apocChecker2 = posAlphaVMs.Select(p => p.TageslieferscheinFull.Poco).Distinct(TageslieferscheinPoco.KeyEqComparer).ToList();
            var freigabeAcrossKopf2 = apocChecker2.Skip(1).Any();
            if (freigabeAcrossKopf2)
                return false;

            return posAlphaVMs.Any(p => p.Freigegeben != targetStateFreigegeben);
        }

        // Alphascheine mixed with credit notes or delivery-note positions are rejected even when
        // everything belongs to one head.
        var hasAPos = posAlphaVMs.Any();
        if (hasAPos)
            return false;

        return cketteGuPos.Any(p => p.Freigegeben != targetStateFreigegeben);
    }

    protected override bool FreigabeCanExec(IFreigabeVM? freigabeVM)
    {
        // In collective-release mode the marked items are checked; otherwise the selected or
        // active rows are checked. An explicit command item overrides both.
        var selected = IsSammelfreigabeActive ? MarkedItems : SelectedOrActivePositionen;

        return UpdateFreigabeCanExec(true, freigabeVM != null ? [freigabeVM] : selected);
    }

    /// <summary>
    /// Runs the release: it checks the rules again, shows the warning dialogs for each head or for
    /// the position group, calls the services, and reloads only the released heads. Errors are
    /// reported to the user and logged.
    /// </summary>
    protected override async Task Freigabe(IFreigabeVM freigabeVM)
    {
        try
        {
            this.ChangePosition(freigabeVM);

            var matchInfo = new MatchingRequiredInfo();

            // The marked items are used only when no command item was passed and collective mode
            // is on, which matches FreigabeCanExec.
            var freigabeVMToCheckArray = freigabeVM == null && IsSammelfreigabeActive ? MarkedItems : SelectedOrActivePositionen;

            if (!UpdateFreigabeCanExec(true, freigabeVMToCheckArray))
            {
                return;
            }

            // DatagridPositionList kann ignoriert werden, da ich alle Belege in Selected+Active suche.
            var kopfRechnungVMs = freigabeVMToCheckArray.OfType<RechnungVM>();
            var kopfGutchriftVMs = freigabeVMToCheckArray.OfType<GutschriftVM>();
            var kopfErVMs = freigabeVMToCheckArray.OfType<EinzelrechnungVM>();
            var kopfEralphaPosVMs = kopfErVMs.Where(t => t.Typ == TageslieferscheinTyp.Sammellieferschein).ToList();
            var kopfErOhneAlphaPosVMs = kopfErVMs.Where(IsExpected).ToList();

            var posAlphaPosVMs = freigabeVMToCheckArray.OfType<TageslieferscheinPositionVM>().ToList();
            var posAlphaVMs = freigabeVMToCheckArray.OfType<AlphascheinVM>();

            // Liste mit zu freigebenden Kopfelementen
            var hasKopf = kopfRechnungVMs.Any()
                          || kopfEralphaPosVMs.Any()
                          || kopfErOhneAlphaPosVMs.Any();
            var cKettKopfTotal = kopfRechnungVMs.Concat<IRechnungVM>(kopfEralphaPosVMs).Concat(kopfErOhneAlphaPosVMs);

            // Liste mit zu freigebenden Positionen
            var hasPos = posAlphaPosVMs.Any() || kopfGutchriftVMs.Any() || posAlphaVMs.Any();
            var cKettPosTotal = posAlphaPosVMs.Concat<IRechnungPositionVM>(kopfGutchriftVMs).Concat(posAlphaVMs);

            // More than one item selects the plural dialog texts and, combined with warnings, the
            // collective release call.
            var isMultiFreigabe = freigabeVMToCheckArray.Length > 1;
            // One MessageBoxData value is passed through every dialog call of this run, so each
            // kind of warning appears at most once even when many heads are released.
            MessageBoxData msgboxData = new();

            if (hasKopf)
            {
                // Manual status on any head counts as an error from the start. Shown warnings are
                // added to it after the loops.
                var anyKopfHasError = cKettKopfTotal.Any(k => k.Status.IstManuell);

                var reLoad = new List<RechnungPoco>();
                var erLoad = new List<TageslieferscheinPoco>();
                var ersLLoad = new List<TageslieferscheinPoco>();

                // True when the selection contains a real invoice (any type other than
                // Lieferschein) or a Sammellieferschein. The "no invoice" warning is then skipped
                // for every head.
                var anyPositionRechnung = kopfRechnungVMs.Any(p => p.Typ is not RechnungTyp.Lieferschein)
                                          || kopfEralphaPosVMs.Any();

                // Heads that are already released are skipped. A cancel on any head returns before
                // any service call, so nothing in the selection is released.
                foreach (var kopf in kopfRechnungVMs.Where(r => !r.Freigegeben))
                {
                    msgboxData = await FreigabeCheckForDifferenzenAndAskUser(kopf.Positionen.Where(p => !p.Freigegeben), kopf, isMultiFreigabe: isMultiFreigabe, msgBoxData: msgboxData, isAnyPositionRechnung: anyPositionRechnung);
                    if (!msgboxData.ContinueFreigabe)
                        return;

                    if (IsDeltaFilterActive ?? true)
                    {
                        kopf.EditedWhileFilterActive = true;
                        kopf.Positionen.ToList().ForEach(ak => ak.EditedWhileFilterActive = true);
                    }

                    reLoad.Add(kopf.Poco);
                }

                foreach (var kopf in kopfEralphaPosVMs.Where(r => !r.Freigegeben))
                {
                    msgboxData = await FreigabeCheckForDifferenzenAndAskUser(kopf.TageslieferscheinPositionen.Where(p => !p.Freigegeben), kopf, msgboxData, isMultiFreigabe, anyPositionRechnung);
                    if (!msgboxData.ContinueFreigabe)
                        return;

                    if (IsDeltaFilterActive ?? true)
                    {
                        kopf.EditedWhileFilterActive = true;
                        kopf.Alphascheine.ToList().ForEach(ak => ak.EditedWhileFilterActive = true);
                    }

                    erLoad.Add(kopf.Poco);
                }

                foreach (var kopf in kopfErOhneAlphaPosVMs.Where(r => !r.Freigegeben))
                {
                    msgboxData = await FreigabeCheckForDifferenzenAndAskUser(kopf.TageslieferscheinPositionen.Where(p => !p.Freigegeben), kopf, msgboxData, isMultiFreigabe, anyPositionRechnung);
                    if (!msgboxData.ContinueFreigabe)
                        return;

                    if (IsDeltaFilterActive ?? true)
                    {
                        kopf.EditedWhileFilterActive = true;
                        kopf.Alphascheine.ToList().ForEach(ak => ak.EditedWhileFilterActive = true);
                    }

                    ersLLoad.Add(kopf.Poco);
                }



                // A warning answered with continue still counts as an error, which sends a
                // multi-selection to the collective release.
                anyKopfHasError = anyKopfHasError || msgboxData.AnyMessageBoxShown;

                // With several items and any error, all three lists go to one collective release
                // call. Otherwise each head is released on its own, and the bool passed to the
                // delivery-note service is false for Sammellieferschein heads and true for
                // expected heads.
                if (isMultiFreigabe && anyKopfHasError)
                {
                    // bei Fehler  mit multi-selection
                    _rechnungService.SammelFreigeben(reLoad, erLoad, ersLLoad, _loginService.LoggedInUser, ref matchInfo);
                }
                else
                {
                    foreach (var rec in reLoad)
                    {
                        _rechnungService.Freigeben(rec, _loginService.LoggedInUser, ref matchInfo);
                    }

                    foreach (var rec in erLoad)
                    {
                        _tageslieferscheinService.Freigeben(rec, _loginService.LoggedInUser, false, ref matchInfo);
                    }

                    foreach (var rec in ersLLoad)
                    {
                        _tageslieferscheinService.Freigeben(rec, _loginService.LoggedInUser, true, ref matchInfo);
                    }
                }

                // Collective mode ends after a head release so that the marks do not carry over to
                // the next command.
                IsSammelfreigabeActive = false;

                var toLoad = new List<IRechnungPoco>();
                toLoad.AddRange(reLoad);
                toLoad.AddRange(erLoad);
                toLoad.AddRange(ersLLoad);

                // Reloads only the heads whose release was requested, instead of the whole list.
                await LoadPositionenReloadByPK([.. toLoad]);
            }
            else if (hasPos)
            {
                // Positions are handled as one group. The rule check has already ensured that they
                // belong to a single head, or only to a single Tageslieferschein when they are all
                // Alphascheine.
                var alle = kopfGutchriftVMs.Concat<IRechnungPositionVM>(posAlphaPosVMs).Concat(posAlphaVMs);

                var freigabeNecessary = alle.Where(p => !p.Freigegeben).ToList();
                if (!freigabeNecessary.Any())
                    return;

                // Several positions are passed as a list and a single one as the item itself,
                // because the dialog picks its text by the object's type. For example, a single
                // AlphascheinVM gets the delivery-note wording.
                msgboxData = await FreigabeCheckForDifferenzenAndAskUser(
                    freigabeNecessary,
                    freigabeNecessary.Count() > 1
                    ? freigabeNecessary
                    : (object)freigabeNecessary.First(),
                    isMultiFreigabe: isMultiFreigabe,
                    msgBoxData: msgboxData);
                if (!msgboxData.ContinueFreigabe)
                    return;


                // All positions share one head, so the head of the first is marked for the delta
                // filter and is the one reloaded.
                var firstActiveAngepasst = freigabeNecessary.First().RechnungFull;

                if (IsDeltaFilterActive ?? true)
                {
                    firstActiveAngepasst.EditedWhileFilterActive = true;
                    freigabeNecessary.ForEach(rPosVM => rPosVM.EditedWhileFilterActive = true);
                }

                // All position pocos are released in one service call.
                _rechnungService.Freigeben(freigabeNecessary.Select(p => p.RechnungPositionPoco).ToList(), _loginService.LoggedInUser, ref matchInfo);

                var reload = freigabeNecessary.Select(p => p).First().RechnungFull;


                await LoadPositionenReloadByPK(reload.PocoIRechnung);
            }
        }
        catch (UserFriendlyErrorException ex)
        {
            // Errors meant for the user are shown by the shared handler. Any other exception is
            // logged and answered with a generic message.
            await this.HandleUserFriendlyErrorException(_logger, ex);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Fehler bei der Freigabe einer Rechnung.");

            _ = await this.ShowMessageBox("Bei der Freigabe ist ein Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
        }
    }

    /// <summary>
    /// Runs the warning chain for one release target in this order: open predecessors (always
    /// stops), no invoice in the selection, missing predecessor, uncovered differences. It returns
    /// the updated copy of the struct, which the caller must store.
    /// </summary>
    private async Task<MessageBoxData> FreigabeCheckForDifferenzenAndAskUser(IEnumerable<IRechnungPositionVM> freigabeNecessary, object? freigabeObject, MessageBoxData msgBoxData, bool isMultiFreigabe = false, bool isAnyPositionRechnung = false)
    {
        // Positions that are matched to an invoice but whose match is not released yet, which
        // means an earlier document is still open. The query is lazy and is evaluated again on
        // each use.
        var vorgelagertOffen = freigabeNecessary.Where(a => !a.IstDifferenz && a.DidMatchRechnung && !a.Match_Freigegeben);

        // The custom "Freigeben" button is compared by reference with the dialog result to decide
        // whether to continue.
        var buttonFortfahren = new MessageBoxButton("Freigeben", icon: MessageBoxButtonIcon.Ok);
        var buttons = new List<MessageBoxButton> { buttonFortfahren, MessageBoxButton.ButtonCancel };
        
        // The first three checks apply only when some position has an unreleased match or belongs
        // to an expected head. Otherwise the chain goes straight to the difference check.
        if (freigabeNecessary.Any(ap => !ap.Match_Freigegeben || IsExpected(ap.RechnungFull)))
        {
            // Open predecessors always stop the release. The dialog only offers to restrict the
            // view to those documents by starting the Belegkette.
            if (vorgelagertOffen.Any())
            {
                var answer = await this.ShowMessageBox(
                    !isMultiFreigabe
                    ? "Der ausgewählte Beleg kann nicht freigegeben werden, da noch nicht alle\nvorgelagerten Belege freigegeben wurden.\n\nWollen Sie sie Rechnungskontrolle auf diese vorgelagerten Belege einschränken?"
                    : "Die ausgewählten Belege können nicht freigegeben werden, da noch nicht alle\nvorgelagerten Belege freigegeben wurden.\n\nWollen Sie sie Rechnungskontrolle auf diese vorgelagerten Belege einschränken?",
                    MessageType.Error,
                    "Obleza Digital",
                    MessageBoxButton.ButtonsYesNo,
                    MessageBoxButton.ButtonYes,
                    MessageBoxButton.ButtonNo);

                if (answer == MessageBoxButton.ButtonYes)
                {
                    int? belegTab = null;

                    // 0 = Lieferung, 1 = Sammellieferschein, 2 = Gutschriften, 3 = Sonstige Bommel
                    object actPos = freigabeObject != null && freigabeObject is not System.Collections.IEnumerable ? freigabeObject : ActivePosition;

                    switch (actPos)
                    {
                        // For heads, the first type found among the open predecessors decides the
                        // tab, in this order: Alphaschein, Tageslieferschein, Gutschrift,
                        // Lastschrift. For example, an open Alphaschein and an open credit note
                        // give tab 0.
                        case RechnungVM:
                        case EinzelrechnungVM:
                            // Suche in vorelagerten Belegen nach den ... um den Tab zu bestimmen.
                            if (vorgelagertOffen.Any(p => p is AlphascheinVM))
                                belegTab = 0;
                            else if (vorgelagertOffen.Any(p => p is TageslieferscheinVM))
                                belegTab = 1;
                            else if (vorgelagertOffen.Any(p => p is GutschriftVM { Typ: GutschriftTyp.Gutschrift }))
                                belegTab = 2;
                            else if (vorgelagertOffen.Any(p => p is GutschriftVM { Typ: GutschriftTyp.Lastschrift }))
                                belegTab = 3;
                            break;
                        case AlphascheinVM:
                            belegTab = 0;
                            break;
                        case TageslieferscheinVM:
                            belegTab = 1;
                            break;
                        case GutschriftVM:
                            if (actPos is GutschriftVM { Typ: GutschriftTyp.Gutschrift })
                            {
                                belegTab = 2;
                            }
                            else if (actPos is GutschriftVM { Typ: GutschriftTyp.Lastschrift })
                            {
                                belegTab = 3;
                            }
                            break;
                    }

                    // Collective mode is turned off before the Belegkette starts, because
                    // CanExecuteStarteBelegkette is false while it is active.
                    IsSammelfreigabeActive = false;
                    StarteBelegkette(belegTab, actPos);
                }

                msgBoxData.ContinueFreigabe = false;
                return msgBoxData;
            }

            // Shown once per run and only when the selection has no real invoice. The method
            // returns right after the answer, so the later checks are skipped for this call.
            if (!isAnyPositionRechnung && !msgBoxData.KeineRechnungMsgBoxShown)
            {

                if (freigabeNecessary.Any(a => IsExpected(a.RechnungFull)))
                {
                    var answer = await this.ShowMessageBox(
                        "Unter den ausgewählten Belegen ist keine Rechnung.\n\nWie wollen Sie fortfahren?",
                        MessageType.Warning,
                        "Obleza Digital",
                        buttons,
                        MessageBoxButton.ButtonCancel,
                        MessageBoxButton.ButtonCancel);

                    msgBoxData.KeineRechnungMsgBoxShown = true;
                    msgBoxData.ContinueFreigabe = answer == buttonFortfahren;
                    return msgBoxData;
                }
            }

            // Ab hier fragen wir nach, wie ich es von Freigaben gewohnt bin

            if (!msgBoxData.VorgaengerMsgBoxShown)
            {
                // The missing-predecessor warning is skipped for manual items. For a list it is
                // skipped as soon as any entry is manual.
                if ((freigabeObject is IFreigabeVM { Status.IstManuell: false })
                || (freigabeObject is IEnumerable<IFreigabeVM>
                    { } freigabeVMArray && !freigabeVMArray.Any(x => x.Status.IstManuell)))
                {
                    // Asks about unreleased, unmatched positions that are not differences
                    // themselves and have no evidence. Answering yes continues to the difference
                    // check.
                    if (freigabeNecessary.Any(a => !a.DidMatchRechnung && !a.IstDifferenz && !a.Freigegeben && !a.Status.EvidenzAngelegt))
                    {
                        var answer = await this.ShowMessageBox(
                            "Für einen der ausgewählten Belege wurde kein vorgelagerter Beleg gefunden.\n\nWollen Sie fortfahren?",
                            MessageType.Warning,
                            "Obleza Digital",
                            MessageBoxButton.ButtonsYesNo,
                            MessageBoxButton.ButtonNo,
                            MessageBoxButton.ButtonNo);

                        msgBoxData.VorgaengerMsgBoxShown = true;

                        msgBoxData.ContinueFreigabe = true;
                        if (answer == MessageBoxButton.ButtonNo)
                        {
                            msgBoxData.ContinueFreigabe = false;
                            return msgBoxData;
                        }
                    }
                }
            }
        }

        // No question is needed when no position has a difference without an evidence outside
        // manual status, or when the target or every entry of the target list is manual.
        if (!freigabeNecessary.Where(ap =>
                ap.Status.HatDifferenz
                && (!ap.Status.EvidenzAngelegt)
                && (!ap.Status.IstManuell))
            .Any()
            || (freigabeObject is IFreigabeVM { Status.IstManuell: true })
            || (freigabeObject is IEnumerable<IFreigabeVM> freigabeVMs &&
                freigabeVMs.All(x => x.Status.IstManuell)))
        {
            msgBoxData.ContinueFreigabe = true;
            return msgBoxData;
        }

        var msgType = MessageType.Warning;
        var header = "Obleza Digital";

        // Differenzen wurden bereits behandelt.
        if (msgBoxData.DifferenzenMsgBoxShown)
        {
            return msgBoxData;
        }

        MessageBoxButton result;
        // The message is chosen by the target's type, and the order of the tests matters. Invoices
        // and Sammellieferscheine come first, then positions flagged as differences, then
        // Alphascheine, other delivery notes, credit notes and lists.
        if (freigabeObject is RechnungVM or TageslieferscheinVM { Typ: TageslieferscheinTyp.Sammellieferschein })
        {
            msgBoxData.DifferenzenMsgBoxShown = true;
            result = await this.ShowMessageBox(
                "Die freizugebenden Rechnungen weisen Differenzen auf, für die keine Evidenzen angelegt wurden.\n\nWie wollen Sie fortfahren?",
                msgType,
                header,
                buttons,
                MessageBoxButton.ButtonCancel,
                MessageBoxButton.ButtonCancel);
        }
        else if (freigabeObject is IRechnungPositionVM { IstDifferenz: true })
        {
            msgBoxData.DifferenzenMsgBoxShown = true;
            if (!isMultiFreigabe)
            {
                result = await this.ShowMessageBox(
                    "Die Wertdifferenz der Rechnung wurde noch nicht in Evidenz genommen.\n\nWollen Sie die Wertdifferenz freigeben, ohne sie in Evidenz zu nehmen?",
                    msgType,
                    header,
                    buttons,
                    MessageBoxButton.ButtonCancel,
                    MessageBoxButton.ButtonCancel);
            }
            else
            {
                result = await this.ShowMessageBox(
                    "Die Wertdifferenz der Rechnungen wurde noch nicht in Evidenz genommen.\n\nWollen Sie die Wertdifferenz freigeben, ohne sie in Evidenz zu nehmen?",
                    msgType,
                    header,
                    buttons,
                    MessageBoxButton.ButtonCancel,
                    MessageBoxButton.ButtonCancel);
            }

        }
        else if (freigabeObject is AlphascheinVM)
        {
            msgBoxData.DifferenzenMsgBoxShown = true;
            result = await this.ShowMessageBox(
                "Der Lieferschein weist eine Differenz auf, die noch nicht in Evidenz genommen wurde.\n\nWollen Sie den Lieferschein freigeben, ohne die Differenz in Evidenz zu nehmen?",
                msgType,
                header,
                buttons,
                MessageBoxButton.ButtonCancel,
                MessageBoxButton.ButtonCancel);
        }
        else if (freigabeObject is TageslieferscheinVM)
        {
            msgBoxData.DifferenzenMsgBoxShown = true;
            result = await this.ShowMessageBox(
                "Der Sammellieferschein weist eine Differenz auf, die noch nicht in Evidenz genommen wurde.\n\nWollen Sie den Sammellieferschein freigeben, ohne die Differenz in Evidenz zu nehmen?",
                msgType,
                header,
                buttons,
                MessageBoxButton.ButtonCancel,
                MessageBoxButton.ButtonCancel);
        }
        else if (freigabeObject is GutschriftVM gutschrift)
        {
            msgBoxData.DifferenzenMsgBoxShown = true;
            // The same sentence serves both credit-note kinds. Any type other than Gutschrift is
            // worded as Lastschrift.
            var gut_last = gutschrift.Typ == GutschriftTyp.Gutschrift ? "Gutschrift" : "Lastschrift";

            result = await this.ShowMessageBox(
                "Die " + gut_last + " weist eine Differenz auf, die noch nicht in Evidenz genommen wurde.\n\nWollen Sie die " + gut_last + " freigeben, ohne die Differenz in Evidenz zu nehmen?",
                msgType,
                header,
                buttons,
                MessageBoxButton.ButtonCancel,
                MessageBoxButton.ButtonCancel);
        }
        else if (freigabeObject is IEnumerable<IRechnungPositionVM>)
        {
            msgBoxData.DifferenzenMsgBoxShown = true;
            result = await this.ShowMessageBox(
                "Einige Belege weisen Differenzen auf, die noch nicht in Evidenz genommen wurden.\n\nWollen Sie die Belege freigeben, ohne die Differenzen in Evidenz zu nehmen?",
                msgType,
                header,
                buttons,
                MessageBoxButton.ButtonCancel,
                MessageBoxButton.ButtonCancel);
        }
        else
        {
            // A target type that none of the branches handles stops the release and leaves the
            // dialog flag cleared.
            _logger.LogErrorWC("Unbehandelter Fall.");

            msgBoxData.ContinueFreigabe = false;
            msgBoxData.DifferenzenMsgBoxShown = false;
            return msgBoxData;
        }

        // Only the explicit "Freigeben" button continues. Cancel is the default and the escape
        // result, so closing the dialog stops the release.
        msgBoxData.ContinueFreigabe = result == buttonFortfahren;
        return msgBoxData;
    }

    /// <summary>
    /// Dialog state for one release run. It is a value type, so every call to
    /// FreigabeCheckForDifferenzenAndAskUser changes its own copy and returns it, and the caller
    /// reassigns it.
    /// </summary>
    private struct MessageBoxData
    {
        public bool DifferenzenMsgBoxShown;
        public bool VorgaengerMsgBoxShown; 
        public bool KeineRechnungMsgBoxShown;
        public bool ContinueFreigabe;

        public MessageBoxData(bool differenzenShown = false, bool vorgaengerShown = false, bool keineRechnungShown = false, bool continueFreigabe = true)
        {
            DifferenzenMsgBoxShown = differenzenShown;
            VorgaengerMsgBoxShown = vorgaengerShown;
            KeineRechnungMsgBoxShown = keineRechnungShown;
            ContinueFreigabe = continueFreigabe;
        }

        /// <summary>
        /// Freigabe uses this to choose the collective release when a multi-selection caused any
        /// warning.
        /// </summary>
        public bool AnyMessageBoxShown => DifferenzenMsgBoxShown || VorgaengerMsgBoxShown || KeineRechnungMsgBoxShown;
    };


    /// <summary>
    /// Undoing a release checks only the selected or active rows; marks from collective mode are
    /// ignored here.
    /// </summary>
    protected override bool FreigabeAufhebenCanExec(IFreigabeVM freigabeVM)
    {
        return UpdateFreigabeCanExec(false, freigabeVM != null ? [freigabeVM] : SelectedOrActivePositionen);
    }

    /// <summary>
    /// Undoes releases for either the selected heads or the selected positions, with heads taking
    /// priority. It confirms related documents, honours the age limit, then either runs matching or
    /// reloads by key. After an error it does a full reload.
    /// </summary>
    protected override async Task FreigabeAufheben(IFreigabeVM freigabeVM)
    {
        try
        {
            this.ChangePosition(freigabeVM);

            ISet<IRechnungPoco> reloadPks;
            MatchingRequiredInfo matchInfo = new();

            // Heads are invoices and Sammellieferschein or storno delivery notes; positions are
            // Alphascheine, credit notes and ManuelleEvidenz delivery notes. Single delivery notes
            // of type Lieferschein fall into neither group.
            var kopfVMs = SelectedOrActivePositionen.Where(x => x is RechnungVM or TageslieferscheinVM { Typ: TageslieferscheinTyp.Sammellieferschein or TageslieferscheinTyp.StornoLieferschein }).Cast<IRechnungVM>();
            var posVMs = SelectedOrActivePositionen.Where(x => x is AlphascheinVM or GutschriftVM or TageslieferscheinVM { Typ: TageslieferscheinTyp.ManuelleEvidenz }).Cast<IRechnungPositionVM>();
            // Releases older than three months can be undone only by Bridalin users. The check
            // compares UTC now with the stored release date plus three months.
            if ((kopfVMs.Where(p => p.FreigegebenAm.HasValue).Any(p => p.FreigegebenAm!.Value.AddMonths(3) < DateTime.UtcNow)
                 || posVMs.Where(p => p.FreigegebenAm.HasValue).Any(p => p.FreigegebenAm!.Value.AddMonths(3) < DateTime.UtcNow))
                && !_loginService.GetIsBridalinUser())
            {
                await this.ShowMessageBox("Freigaben, die mehr als drei Monate zurückliegen, können nicht mehr aufgehoben werden.", MessageType.Information, "Obleza Digital", MessageBoxButton.ButtonsOK);
                return;
            }
            var reloadPosPks = new List<IRechnungPoco>();

            if (kopfVMs.Any())
            {
                var rechnungPocos = new List<IRechnungPoco>();

                rechnungPocos.AddRange(kopfVMs.OfType<RechnungVM>().Select(x => x.Poco));
                rechnungPocos.AddRange(kopfVMs.OfType<TageslieferscheinVM>().Select(x => x.Poco));

                // Undoing a collective release affects every document in it, so the user must
                // confirm the full list first. Cancelling leaves everything unchanged.
                if (!await CheckZusammenhaengendeBelegeAufheben(rechnungPocos))
                {
                    return;
                }

                // Only heads that are actually released are marked for the delta filter.
                foreach (var kopf in kopfVMs.OfType<RechnungVM>().Where(x => x.Freigegeben))
                {
                    if (IsDeltaFilterActive ?? true)
                    {
                        kopf.EditedWhileFilterActive = true;
                        kopf.Positionen.ToList().ForEach(p => p.EditedWhileFilterActive = true);
                    }
                }

                foreach (var kopf in kopfVMs.OfType<TageslieferscheinVM>().Where(x => x.Freigegeben))
                {
                    if (IsDeltaFilterActive ?? true)
                    {
                        kopf.EditedWhileFilterActive = true;
                        kopf.Alphascheine.ToList().ForEach(p => p.EditedWhileFilterActive = true);
                    }
                }

                // The service returns the keys that need reloading, and they are kept for the
                // reload by key below.
                reloadPks = _rechnungService.FreigabeAufheben(rechnungPocos, ref matchInfo);

                reloadPosPks.AddRange(reloadPks);
            }
            else if (posVMs.Any())
            {
                // For Alphascheine the related-documents check runs on their Tageslieferschein
                // heads; for all other positions it runs on their invoice heads.
                var erPos = posVMs.Where(p => p is AlphascheinVM).Cast<AlphascheinVM>().ToList();

                var kopfPoco = new List<IRechnungPoco>();
                if (erPos.Any())
                {
                    kopfPoco.AddRange(erPos.Select(x => x.TageslieferscheinFull.Poco));
                }
                else
                {
                    kopfPoco.AddRange(posVMs.Select(x => x.RechnungFull.PocoIRechnung));
                }

                if (!await CheckZusammenhaengendeBelegeAufheben(kopfPoco))
                {
                    return;
                }

                if (erPos.Any())
                {
                    var rePos = erPos.Where(p => p.Freigegeben).ToList();
                    var kopf = rePos.First().RechnungKopf as EinzelrechnungVM;
                    if ((IsDeltaFilterActive ?? true) && kopf != null)
                    {
                        kopf.EditedWhileFilterActive = true;
                        rePos.ForEach(p => p.EditedWhileFilterActive = true);
                    }
                }

                var other = posVMs.Except(erPos);

                if (other.Any())
                {
                    var freigabeA = other.Where(p => p.Freigegeben).ToList();
                    if (IsDeltaFilterActive ?? true)
                    {
                        freigabeA.FirstOrDefault()!.RechnungFull.EditedWhileFilterActive = true;
                        freigabeA.ForEach(p => p.EditedWhileFilterActive = true);
                    }
                }

                // All positions, Alphascheine included, are undone in one call.
                reloadPks = _rechnungService.FreigabeAufheben(posVMs.Select(p => p.RechnungPositionPoco).ToList(), ref matchInfo);
                reloadPosPks.AddRange(reloadPks);
            }
            else
            {
                return;
            }

            // When the service reports that matching is needed, both matchings run off the UI
            // thread and the loading flag stays up around them. ExecuteAroundLifetime sets the
            // flag at the start and clears it on dispose.
            if (matchInfo.TlMatch || matchInfo.ReMatch)
            {
                using (new ExecuteAroundLifetime(() => IsLoadingPositionen = true, () => IsLoadingPositionen = false))
                {
                    await Task.Run(() =>
                    {
                        if (matchInfo.TlMatch)
                        {
                            _tageslieferscheinService.PerformMatching();
                        }

                        if (matchInfo.ReMatch)
                        {
                            _rechnungService.PerformMatching();
                        }
                    });

                    // The delivery-note case publishes an event. This view's own subscription then
                    // reloads it, together with the other views, so ReloadData is called directly
                    // only when invoice matching alone was needed.
                    if (matchInfo.TlMatch)
                    {
                        // LoadPositionenReloadByPK() wird per AlphascheinUpdateEvent aufgerufen.
                        EventAggregator.GetEvent<AlphascheinUpdateEvent>().Publish();
                    }
                    else if(matchInfo.ReMatch)
                    {
                        await ReloadData();
                    }
                }
            }
            else
            {
                await LoadPositionenReloadByPK(reloadPosPks.ToArray());
            }
        }
        catch (UserFriendlyErrorException ex)
        {
            await this.HandleUserFriendlyErrorException(_logger, ex);
            // The undo may have partly succeeded, so the whole list is reloaded to show the server
            // state.
            await ReloadData();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Fehler beim Aufheben der Freigabe einer Rechnung.");

            _ = await this.ShowMessageBox("Beim Aufheben der Freigabe ist ein Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
            await ReloadData();
        }
    }

    /// <summary>
    /// Keeps the own-document counter of the head in step with changes in the document pane.
    /// CheckAddDocument returns the delta that is added to EigeneDokumente.
    /// </summary>
    protected override void HandleDokumenteCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        RechnungVM? rKopf = null;
        TageslieferscheinVM? tlKopf = null;

        switch (ActivePosition)
        {
            case AlphascheinVM alpha:
                tlKopf = alpha.TageslieferscheinFull;
                break;
            // For delivery notes both heads can be set. The invoice head wins, and the delivery
            // note is counted only when there is no invoice head and it is a Sammellieferschein.
            case TageslieferscheinVM tl:
                rKopf = tl.RechnungFull as RechnungVM;
                tlKopf = tl;
                break;
            case GutschriftVM gu:
                rKopf = gu.RechnungFull as RechnungVM;
                break;
            case RechnungVM re:
                rKopf = re;
                break;
        }

        if (rKopf != null)
        {
            rKopf.EigeneDokumente += _dokumentHelperServiceRechnung.CheckAddDocument(e, rKopf.Poco);
        }
        else if (tlKopf != null)
        {
            if (tlKopf.Typ == TageslieferscheinTyp.Sammellieferschein)
            {
                tlKopf.EigeneDokumente += _dokumentHelperServiceTL.CheckAddDocument(e, tlKopf.Poco);
            }
        }
    }

    /// <summary>
    /// Returns true at once when the service finds no related documents. Otherwise it lists them,
    /// sorted like the grid, and returns true only if the user picks "Aufheben".
    /// </summary>
    private async Task<bool> CheckZusammenhaengendeBelegeAufheben(List<IRechnungPoco> rechnungPocos)
    {
        (var relatedRe, var relatedTl) = _rechnungService.FindZusammenhaengendeBelegeFreigabeAufheben(rechnungPocos, true);

        if (!relatedRe.Any() && !relatedTl.Any())
            return true;

        var btnAufheben = new MessageBoxButton("Aufheben", icon: MessageBoxButtonIcon.Ok, name: "btnAufheben");
        var buttons = new List<MessageBoxButton> { btnAufheben, MessageBoxButton.ButtonCancel };

        var all = new List<IRechnungPoco>(relatedRe.Concat<IRechnungPoco>(relatedTl));

        var sb = new StringBuilder();

        foreach (var beleg in all.OrderBy(x => x, RechnungPoco.SortComparerKopf))
        {
            // The label depends on the poco type. Real invoices and Sammellieferscheine are
            // labelled as invoices, storno delivery notes as delivery notes, and anything else as
            // an expected invoice.
            if (beleg is RechnungPoco { Typ: not RechnungTyp.Lieferschein } or TageslieferscheinPoco { Typ: TageslieferscheinTyp.Sammellieferschein })
            {
                sb.AppendLine("   • Rechnung " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));
            }
            else if (beleg is TageslieferscheinPoco { Typ: TageslieferscheinTyp.StornoLieferschein })
            {
                sb.AppendLine("   • Lieferschein " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));
            }
            else if (beleg is RechnungPoco { Typ: RechnungTyp.Lieferschein } lieferscheinRechnung)
            {
                // Single requires an invoice of type Lieferschein to hold exactly one position. A
                // non-credit-note position is labelled Sammellieferschein, and a credit note as
                // Gutschrift or Lastschrift by its type.
                var gut = lieferscheinRechnung.RechnungsPositionen.Single() as GutschriftPoco;
                var belegtyp = gut == null ? "Sammellieferschein" : (gut.IsGutschriftTyp ? "Gutschrift" : "Lastschrift");
                sb.AppendLine("   • " + belegtyp + " " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));
            }
            else
            {
                sb.AppendLine("   • Erwartete Rechnung für Beleg " + beleg.Belegnummer + " vom " + beleg.Belegdatum.ToString("dd.MM.yyy"));
            }
        }

        var result = await this.ShowMessageBox(
            "Die Aufhebung einer Sammelfreigabe umfasst alle Belege der Sammelfreigabe:\n\n" + sb + "\nWie wollen Sie fortfahren?",
            MessageType.Question,
            "Weitere Belege",
            buttons,
            MessageBoxButton.ButtonCancel,
            MessageBoxButton.ButtonCancel);

        return result == btnAufheben;
    }

    /// <summary>
    /// While a Belegkette is active, only the documents of the chain are reloaded by key. Otherwise
    /// the full list is reloaded with the current load token.
    /// </summary>
    protected override async Task ReloadData()
    {
        await base.ReloadData();

        if (IsBelegketteActive)
        {
            var info = BelegketteInfo;

            // Invoice results from EinzelRechnungResult are cast to IRechnungPoco and combined
            // with the collective-invoice results into one key list.
            var belege = new List<IRechnungPoco>(info.EinzelRechnungResult.Result.Cast<IRechnungPoco>());
            belege.AddRange(info.SammelRechnungResult.Result);

            await LoadPositionenReloadByPK(belege.ToArray());
        }
        else
        {
            await LoadPositionenComplete(LoadDataCt);
        }
    }

    private async Task LoadPositionenComplete(CancellationToken loadCt)
    {
        // The lambda runs on a worker thread inside LoadPositionen and receives the supplier
        // captured there.
        await LoadPositionen((rekoLieferant, ct) =>
        {
            var rawRechnungen = new List<IRechnungPoco>();
            if (IsBelegketteActive)
            {
                var info = BelegketteInfo;
                rawRechnungen.AddRange(info.SammelRechnungResult.Result);
                rawRechnungen.AddRange(info.EinzelRechnungResult.Result);
            }
            else if (IsFiltered)
            {
                // Checked filter boxes become explicit query values, and unchecked ones become
                // null. With the date filter disabled, false is passed in place of null.
                rawRechnungen = _rechnungService.Find(
                        rekoLieferant,
                        FilterApplied.DateFilterDisabledIsChecked ? false : null,
                        FilterApplied.VonDatum,
                        FilterApplied.BisDatum,
                        FilterApplied.CustomFilter1IsChecked ? true : null)
                    .ToList();
            }
            else
            {
                // The unfiltered list uses the same query that LoadPositionen uses for the badge
                // counts.
                rawRechnungen = _rechnungService.Find(rekoLieferant, false, null, null, null).ToList();
            }
            ct.ThrowIfCancellationRequested();

            // Pocos become view models with back-links before the storno references are resolved,
            // because SetStornoReferenzen works on view models.
            var rechnungen = RechnungenLoadedPostProcessing(rawRechnungen);
            SetStornoReferenzen(rechnungen);
            ct.ThrowIfCancellationRequested();
            return rechnungen;
        }, loadCt);
    }

    /// <summary>
    /// Two passes. Storno documents get their original document loaded eagerly, and cancelled
    /// documents get their storno document. Each affected row costs one service call.
    /// </summary>
    private void SetStornoReferenzen(List<IRechnungVM> rechnungen)
    {
        foreach (var s in rechnungen.Where(g => g.IsStorno && g.StornoVonIRechnungVM != null))
        {
            if (s is TageslieferscheinVM tl)
            {
                var pocoTl = _tageslieferscheinService.FindByPkEager(tl.StornoVonTageslieferschein!.Poco);
                tl.SetRealStornoVonTageslieferschein(new(pocoTl));
            }
            else if (s is RechnungVM r)
            {
                var pocoR = _rechnungService.FindByPkEager(r.StornoVonRechnung!.Poco);
                r.SetRealStornoVonRechnung(new(pocoR));
            }
        }
        // A cancelled document is recognised by StorniertAm. A missing storno document leaves the
        // reference unchanged.
        foreach (var s in rechnungen.Where(g => g.StorniertAm.HasValue))
        {
            if (s is TageslieferscheinVM tl)
            {
                var pocoTl = _tageslieferscheinService.GetStornoBelegZu(tl.Poco);
                if (pocoTl != null)
                {
                    tl.StorniertVonTageslieferschein = new(pocoTl);
                }
            }
            else if (s is RechnungVM r)
            {
                var pocoR = _rechnungService.GetStornoBelegZu(r.Poco);
                if (pocoR != null)
                {
                    r.StorniertVonRechnung = new(pocoR);
                }
            }
        }
    }

    public List<IRechnungVM> RechnungenLoadedPostProcessing(IEnumerable<IRechnungPoco> rawRechnungen)
    {
        return rawRechnungen.Select(RechnungenLoadedPostProcessing).ToList();
    }

    /// <summary>
    /// Replaces the supplier with the full node from the archive tree, builds the matching view
    /// model and links every position back to it. Any poco type other than the two handled throws
    /// NotSupportedException.
    /// </summary>
    public IRechnungVM RechnungenLoadedPostProcessing(IRechnungPoco rawRechnung)
    {
        FillRechnungWithFullRekoLieferant(rawRechnung);
        if (rawRechnung is RechnungPoco rlie)
        {
            var rv = new RechnungVM(rlie);
            foreach (var gpos in rv.Positionen)
            {
                gpos.RechnungFull = rv;
            }

            return rv;
        }

        if (rawRechnung is TageslieferscheinPoco rt)
        {
            var rv = CreateCompactTLVM(rt);
            // A missing supplier or missing RekoTab node counts as Aktiv. Only inactive or
            // archived suppliers have their open positions treated as matched.
            if(new ArchiveNodeAktivStatus[]{ArchiveNodeAktivStatus.Inaktiv, ArchiveNodeAktivStatus.Archiviert}.Contains(rt.RekoLieferant?[ArchiveNodeTyp.RekoTab]?.AktivStatusCoerced ?? ArchiveNodeAktivStatus.Aktiv))
            {
                foreach (var dataGridPos in rv.TageslieferscheinPositionen)
                {
                    // For example, a position with Wert 50 and Matches_Wert null or 0 gets
                    // Matches_Wert 50 and a released match, and the head's Matches_Wert grows by
                    // 50.
                    if ((dataGridPos.Matches_Wert ?? 0) == 0)
                    {
                        dataGridPos.Match_Freigegeben = true;
                        dataGridPos.Matches_Wert = dataGridPos.Wert;
                        rv.Matches_Wert += dataGridPos.Wert;

                        if (rv.Diff_Wert <= 0)
                            rv.Matches_HabenDifferenz = false;
                    }
                }
                // Derived values are recalculated once after all positions have changed.
                rv.UpdateCalcedFields();
            }

            foreach (var gpos in rv.Positionen)
            {
                gpos.RechnungFull = rv;
            }

            return rv;
        }

        throw new NotSupportedException();
    }

    /// <summary>
    /// Reloads only the given heads and keeps the rest of the current list as it is. Keys that the
    /// service no longer returns are removed, and keys that are not already in the list are not
    /// added. For example, with old rows [A, B, C] and a reload of B and C where only B comes back,
    /// the list becomes [A, B'].
    /// </summary>
    private Task LoadPositionenReloadByPK(params IRechnungPoco[] primaryKeys)
    {
        // The list is captured before the load starts, so the merge runs on the rows as they were
        // when the reload was requested.
        var oldPositions = Positionen;
        return LoadPositionen((rekoLieferant, ct) =>
        {
            var rPos = primaryKeys.OfType<RechnungPoco>().ToList();
            var erPos = primaryKeys.OfType<TageslieferscheinPoco>().ToList();
            // The dictionaries use key equality, so a freshly loaded poco replaces the row whose
            // poco has the same key even when it is a different instance.
            var newRPositions = new Dictionary<RechnungPoco, IRechnungVM>(RechnungPoco.KeyEqComparer);
            var newRechnungen = _rechnungService.FindByPkEager(rPos);
            // Requested keys that the service did not return are treated as deleted.
            var removedPksSammelRechnung = rPos.Except(newRechnungen, RechnungPoco.KeyEqComparer).ToList();
            foreach (var rechnung in newRechnungen)
            {
                var vm = RechnungenLoadedPostProcessing(rechnung);
                newRPositions.Add(rechnung, vm);
            }
            ct.ThrowIfCancellationRequested();

            var newERPositions = new Dictionary<TageslieferscheinPoco, IRechnungVM>(TageslieferscheinPoco.KeyEqComparer);
            var newEinzelrechnungen = _tageslieferscheinService.FindByPkEager(erPos);
            var removedPksEinzelRechnung = erPos.Except(newEinzelrechnungen, TageslieferscheinPoco.KeyEqComparer).ToList();
            foreach (var rechnung in newEinzelrechnungen)
            {
                var vm = RechnungenLoadedPostProcessing(rechnung);
                newERPositions.Add(rechnung, vm);
            }
            ct.ThrowIfCancellationRequested();

            // Maintaine OrderList.
            var nPos = oldPositions
                .Where(p => p is not RechnungVM re || !removedPksSammelRechnung.Contains(re.Poco, RechnungPoco.KeyEqComparer))
                .Where(p => p is not TageslieferscheinVM tl || !removedPksEinzelRechnung.Contains(tl.Poco, TageslieferscheinPoco.KeyEqComparer))
                .Select(p => p switch
                {
                    RechnungVM re => newRPositions.GetValueOrDefault(re.Poco, p),
                    TageslieferscheinVM tl => newERPositions.GetValueOrDefault(tl.Poco, p),
                    _ => p
                }).ToList();
            SetStornoReferenzen(nPos);
            ct.ThrowIfCancellationRequested();
            return nPos;
        }, LoadDataCt);
    }

    /// <summary>
    /// Replaces the poco's supplier with the node instance held by the archive tree. When the tree
    /// has no matching node, TryGetValue leaves result at its default, so the supplier becomes
    /// null.
    /// </summary>
    private void FillRechnungWithFullRekoLieferant(IRechnungPoco rechnung)
    {
        ArchiveTreeModel.AllNodes.TryGetValue(rechnung.RekoLieferant, out var result);
        rechnung.RekoLieferant = result!;
    }

    /// <summary>
    /// Shared load pipeline. It builds the rows on a worker thread, sorts them, computes the badge
    /// data, and then sets Positionen and the RegionContext counters on the UI thread.
    /// </summary>
    private async Task LoadPositionen(Func<ArchiveNodePoco, CancellationToken, List<IRechnungVM>> getVMs, CancellationToken ct)
    {
        // Supplier and mode flags are read once on the calling thread, so the worker sees a
        // consistent state even if they change during the load.
        var rekoLieferant = RekoLieferant;

        var isBelegketteActive = IsBelegketteActive;
        var isFiltered = IsFiltered;
        var isDialog = IsDialog;

        using (new ExecuteAroundLifetime(() =>
        {
            IsLoadingPositionen = true;
            LoadingErrorMessage = null;
        }, () =>
        {
            // A cancelled load leaves the loading flag alone, so the newer load that replaced it
            // stays in charge of clearing it.
            if (ct.IsCancellationRequested)
            {
                return;
            }
            IsLoadingPositionen = false;
        }))
        {
            await DataGridLoadingPolicy.ExecuteAsync(async _ =>
            {
                var posVMs = await Task.Run(() =>
                {
                    var rechnungen = getVMs(rekoLieferant, ct);

                    foreach (var pos in rechnungen)
                    {
                        // A match value of 0 is stored as null before the derived fields are
                        // calculated.
                        if (pos.Matches_Wert == 0)
                        {
                            pos.Matches_Wert = null;
                        }
                        pos.UpdateCalcedFields();
                    }
                    ct.ThrowIfCancellationRequested();

                    // Rows are always sorted by the head comparer, whatever order the source
                    // produced.
                    var orderedPos = new ObservableCollection<IRechnungVM>(rechnungen.OrderBy(a => a.PocoIRechnung, RechnungPoco.SortComparerKopf));

                    var bommelFilterDate = RechnungService.GetBommelFilterDate();

                    IEnumerable<IRechnungVM>? filtered;
                    if (isBelegketteActive)
                    {
                        filtered = orderedPos;
                    }
                    else if (isFiltered)
                    {
                        try
                        {
                            // In filtered mode the badges come from the unfiltered query, so the
                            // counts do not depend on the active filter. On failure the result is
                            // null, which later sets Differenzen to true and OffeneElemente to 0.
                            filtered = _rechnungService.Find(rekoLieferant, false, null, null, null)
                                .Where(p => IsDateCountedForBommel(p, bommelFilterDate))
                                .Select(n => n is RechnungPoco re
                                    ? new RechnungVM(re) as IRechnungVM
                                    : new EinzelrechnungVM((TageslieferscheinPoco)n))
                                .ToList<IRechnungVM>();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, "Fehler beim Laden der Rechnungen");
                            filtered = null;
                        }
                    }
                    else
                    {
                        // Without a filter, badge candidates are the unreleased rows that pass the
                        // Bommel date rule.
                        filtered = orderedPos.Where(p => !p.Freigegeben && IsDateCountedForBommel(p.PocoIRechnung, bommelFilterDate));
                    }

                    ct.ThrowIfCancellationRequested();
                    return (orderedPos, filtered);
                }, ct);

                
                ct.ThrowIfCancellationRequested();

                // Throws if called off the UI thread, because Positionen and RegionContext are
                // bound to the view.
                CurrentDispatcher.VerifyAccess();
                {
                    Positionen = posVMs.orderedPos;

                    // Chain and dialog modes show only a count. The normal mode shows whether a
                    // non-expected row has a warning, plus the number of open rows.
                    if (isBelegketteActive || isDialog)
                    {
                        RegionContext.SpecialHeaderModeCount = posVMs.filtered?.Count() ?? 0;
                    }
                    else
                    {
                        RegionContext.Differenzen = posVMs.filtered?.Any(p => !IsExpected(p)
                                                                              && HasWarning(p)) ?? true;
                        RegionContext.OffeneElemente = posVMs.filtered?.Count() ?? 0;
                    }
                }
            }, ct, true);
        }
    }

    /// <summary>
    /// Delivery-note-type documents count for the badge only when dated on or before the cutoff
    /// date; all other heads always count. For example, a Lieferschein-type invoice dated after the
    /// cutoff is left out.
    /// </summary>
    private bool IsDateCountedForBommel(IRechnungPoco poco, DateTime bommelFilterDate)
        => poco switch
        {
            TageslieferscheinPoco { Typ: TageslieferscheinTyp.Lieferschein } => poco.Belegdatum <= bommelFilterDate,
            TageslieferscheinPoco => true,
            RechnungPoco { Typ: RechnungTyp.Lieferschein} => poco.Belegdatum <= bommelFilterDate,
            RechnungPoco => true,
            _ => false,
        };

    /// <summary>
    /// A difference raises a warning only while the status still has work left to do.
    /// </summary>
    public static bool HasWarning(IRechnungVM vm)
    {
        if (vm.Status.NochEtwasZuErledigen)
            return vm.Status.HatDifferenz;

        return false;
    }

    /// <summary>
    /// Expected invoices are the heads of type Lieferschein or StornoLieferschein (Einzelrechnung)
    /// or Lieferschein (invoice). Any other view model type throws, so callers may pass only these
    /// two kinds.
    /// </summary>
    public static bool IsExpected(IRechnungVM vm)
    {
        return vm switch
        {
            EinzelrechnungVM { Typ: TageslieferscheinTyp.Lieferschein } => true,
            EinzelrechnungVM { Typ: TageslieferscheinTyp.StornoLieferschein } => true,
            EinzelrechnungVM => false,
            RechnungVM { Typ: RechnungTyp.Lieferschein } => true,
            RechnungVM => false,
            _ => throw new ArgumentOutOfRangeException(nameof(vm))
        };
    }

    /// <summary>
    /// Empties the poco's position list before creating the head, then adds AlphascheinVM wrappers
    /// that point back to that head. The poco keeps an empty list afterwards.
    /// </summary>
    private static EinzelrechnungVM CreateCompactTLVM(TageslieferscheinPoco alphaPoco)
    {
        var pocos = alphaPoco.TageslieferscheinPositionen;
        alphaPoco.TageslieferscheinPositionen = [];
        var rv = new EinzelrechnungVM(alphaPoco);

        var pposVMs = new List<AlphascheinVM>();
        foreach (var x in pocos)
        {
            var ppos = new AlphascheinVM(x);
            ppos.TageslieferscheinFull = rv;
            pposVMs.Add(ppos);
        }

        rv.TageslieferscheinPositionen.AddRange(pposVMs);
        return rv;
    }

    /// <summary>
    /// Returns the key poco of the active or given item as either an invoice key or a delivery-note
    /// key, never both. ManuelleEvidenz delivery notes and credit notes resolve to their invoice
    /// head.
    /// </summary>
    private (IRechnungPoco?, TageslieferscheinPoco?) GetKopfPkPocoForActiveItem(object? activeItem = null)
    {
        switch (activeItem ?? ActivePosition)
        {
            case TageslieferscheinVM tl:
                switch (tl.Typ)
                {
                    case TageslieferscheinTyp.ManuelleEvidenz:
                        return (tl.RechnungFull.PocoIRechnung, null);

                    default:
                        return (null, tl.Poco);
                }
            case RechnungVM re:
                return (re.Poco, null);
            case AlphascheinVM alpha:
                return (null, alpha.TageslieferscheinFull?.Poco);
            case GutschriftVM gut:
                return (gut.RechnungFull.PocoIRechnung, null);
            default:
                return (null, null);
        }
    }

    /// <summary>
    /// Starts the Belegkette from the head of the given or active item. Nothing happens when no
    /// head can be found.
    /// </summary>
    protected override void StarteBelegkette(int? changeToTab = null, object? startBeleg = null, bool selectVorgaenger = false, bool selectErledigt = false)
    {
        (var rechnungPoco, var tlPoco) = GetKopfPkPocoForActiveItem(startBeleg);
        if (rechnungPoco != null)
        {
            StarteBelegkette(rechnungPoco, changeToTab, selectVorgaenger);
        }
        else if (tlPoco != null)
        {
            StarteBelegkette(tlPoco, changeToTab, selectVorgaenger);
        }
    }

    private async void StarteBelegkette(IRechnungPoco rechnung, int? changeToTab, bool selectVorgaenger)
    {
        string? dauerhaftVormerken = null;

        // When predecessors are to be selected, the active position's type sets the tab and its
        // document number is passed for marking. This overrides the tab that was passed in.
        if (selectVorgaenger)
        {
            switch (ActivePosition)
            {
                case AlphascheinVM ap:
                    changeToTab = 0;
                    dauerhaftVormerken = ap.Belegnummer;
                    break;
                case TageslieferscheinVM tl:
                    changeToTab = 1;
                    dauerhaftVormerken = tl.Belegnummer;
                    break;
                case GutschriftVM gu:
                    if (gu.Typ == GutschriftTyp.Gutschrift)
                    {
                        changeToTab = 2;
                        dauerhaftVormerken = gu.Belegnummer;
                        break;
                    }
                    if (gu is { Typ: GutschriftTyp.Lastschrift })
                    {
                        changeToTab = 3;
                        dauerhaftVormerken = gu.Belegnummer;
                        break;
                    }
                    break;
            }
        }

        var target = rechnung;
        // A single delivery note of type Lieferschein is copied and retyped to StornoLieferschein
        // before the chain starts, so the poco in the list keeps its type.
        if (target is TageslieferscheinPoco { Typ: TageslieferscheinTyp.Lieferschein } lieferschein)
        {
            lieferschein = lieferschein.Copy();
            lieferschein.Typ = TageslieferscheinTyp.StornoLieferschein;
            target = lieferschein;
        }

        // A new load operation is prepared before LoadDataCt is read, so the chain gets the
        // current token.
        PrepareNewLoadOperation();
        var info = _belegketteService.StartBelegkette(false, target as BasePoco, dauerhaftVormerken, changeToTab, LoadDataCt);
        // The chain's completion task is not awaited. Its exceptions are logged, and other views
        // learn about the chain through the start event.
        TaskTools.FireAndLogException(info.AllFinished, _logger);
        EventAggregator.GetEvent<BelegketteStartEvent>().Publish(info);
    }

    /// <summary>
    /// Disabled in collective mode. Otherwise the head must be present in the current list with a
    /// non-zero Id.
    /// </summary>
    protected override bool CanExecuteStarteBelegkette()
    {
        if (IsSammelfreigabeActive)
            return false;

        (var rechnungPoco, var tlPoco) = GetKopfPkPocoForActiveItem();
        if (rechnungPoco != null)
        {
            var rv = Positionen.Where(x => x is RechnungVM).Cast<RechnungVM>().FirstOrDefault(x => x.Poco.EqualsKey(rechnungPoco));
            if (rv != null)
            {
                return rv.Id != 0;
            }
        }
        else if (tlPoco != null)
        {
            var tlv = Positionen.Where(x => x is TageslieferscheinVM).Cast<TageslieferscheinVM>().FirstOrDefault(x => x.Poco.EqualsKey(tlPoco));
            if (tlv != null)
            {
                return tlv.Id != 0;
            }
        }
        return false;
    }


    /// <summary>
    /// Reloads the full list with the chain's own token, so cancelling the chain also stops this
    /// load.
    /// </summary>
    protected override async Task ReloadStartBelegkette(BelegketteInfo info)
    {
        await LoadPositionenComplete(info.CancellationToken);
    }

    /// <summary>
    /// Returns a deferred export job for the invoice tab. It stores its result in
    /// _dokumentenExportSuccess and reports progress through the progress model.
    /// </summary>
    protected override Action<CancellationToken, IProgressViewModel> DoDokumenteExport(ArchiveTreeModel treeModel, ArchiveNodePoco? rekoLieferant, DateTime von, DateTime bis, string? exportPfad)
        => (token, model) =>
        _dokumentenExportSuccess = _dokumentHelperServiceRechnung.ExportDokumente(
            treeModel,
            rekoLieferant!,
            RechnungskontrolleTab.Rechnungen,
            von,
            bis,
            exportPfad,
            token,
            model.Update);

    // DnD
    protected override async Task ExecuteCreateBeleg(object document)
    {
        var newRechnung = new RechnungPoco()
        {
            Typ = RechnungTyp.Manual,
            Belegdatum = DateTime.Today,
            RekoLieferant = RekoLieferant!
        };
        var newVm = new RechnungVM(newRechnung);

        await ExecuteCreateBeleg(newVm, ArchiveNodeTyp.Rechnungen, ArchiveTreeModel, document);
    }

    protected override async Task ExecuteModifyBeleg()
    {
        if (ActivePosition is not RechnungVM rechnung)
            return;

        // Released invoices cannot be edited; the user is told and nothing is loaded.
        if (rechnung.Freigegeben)
        {
            await this.ShowMessageBox("Das Bearbeiten eines freigegebenen Beleges ist nicht möglich.", MessageType.Error, "Obleza Digital", MessageBoxButton.ButtonsOK);
            return;
        }

        var beleg = _belegService.GetBelegForRechnung(rechnung.Poco);
        // The dialog edits a copy of the invoice, so the row's poco stays unchanged until the
        // reload below.
        beleg.Rechnung = rechnung.Poco.Copy();

        // The archive node is replaced with the tree's own instance, which the dialog and the
        // later checks of the node and its parent depend on.
        if (!ArchiveTreeModel.AllNodes.TryGetValue(beleg.ArchiveNode, out var node))
        {
            _logger.LogError("Archivbaumknoten {KnotenId} für Beleg {BelegId} konnte im Modell nicht gefunden werden!", beleg.ArchiveNode.Id, beleg.Id);
            await this.ShowMessageBox("Das Bearbeiten des Beleges ist derzeit nicht möglich. Versuchen Sie es nach einem Programmneustart nochmal.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error, "Obleza Digital", MessageBoxButton.ButtonsOK);
            return;
        }
        beleg.ArchiveNode = node;

        // Base data can be edited only for manual invoices, and the type can be changed only when
        // deleting would also be allowed.
        var belegNotification = new BelegNotification
        {
            Beleg = beleg,
            CanEditBaseData = rechnung.Typ == RechnungTyp.Manual,
            CanChangeType = CanExecuteDeleteBeleg(rechnung)
        };

        var result = await BelegErstellenViewRequest.Raise(belegNotification);
        if (result.Confirmed || result.DocumentsChanged)
        {
            // When the document was moved to another tab or supplier, the view jumps to it;
            // otherwise only this invoice is reloaded, with a fresh document load if the documents
            // changed.
            if (!RegionContext.RekoTab.Poco.EqualsKey(result.Beleg.ArchiveNode)
                || !RegionContext.RekoLieferant.Poco.EqualsKey(result.Beleg.ArchiveNode.Parent))
            {
                JumpToResultBeleg(result);
            }
            else
            {
                if (result.DocumentsChanged)
                {
                    ForceLoadDocuments = true;
                }

                await LoadPositionenReloadByPK(rechnung.Poco);
            }
        }
    }

    protected override bool CanExecuteModifyBeleg()
        => ActivePosition is RechnungVM rechnung && CanExecuteModifyBeleg(rechnung);

    /// <summary>
    /// Only manual invoices that are not released can be edited.
    /// </summary>
    private bool CanExecuteModifyBeleg(RechnungVM t)
    {
        if (t.Typ == RechnungTyp.Manual)
        {
            return !t.Status.Freigegeben;
        }
        return false;
    }

    protected override async Task ExecuteDeleteBeleg()
    {
        if (ActivePosition is not RechnungVM rechnung)
            return;

        // The confirmation comes before the release check, and only the explicit No answer stops
        // the deletion here.
        var confirmation = await this.ShowMessageBox(
            $"Wollen Sie die Rechnung {rechnung.Belegnummer} löschen und den dazugehörigen Beleg im Archiv als ungültig markieren?",
            MessageType.Question,
            "Obleza Digital",
            MessageBoxButton.ButtonsYesNo,
            MessageBoxButton.ButtonNo);

        if (confirmation == MessageBoxButton.ButtonNo)
        {
            return;
        }

        if (rechnung.Freigegeben)
        {
            await this.ShowMessageBox("Das Löschen des Beleges ist nicht möglich, da dieser bereits freigegeben ist.\nUm den Beleg löschen zu können, muss die Freigabe aufgehoben werden.", MessageType.Error, "Obleza Digital", MessageBoxButton.ButtonsOK);
            return;
        }

        // Removes both the archive document and its reko document, then reloads the whole list
        // because the row disappears.
        var beleg = _belegService.GetBelegForRechnung(rechnung.Poco);
        _belegService.DeleteBelegAndRekoBeleg(beleg);

        await ReloadData();
    }

    protected override bool CanExecuteDeleteBeleg()
        => ActivePosition is RechnungVM rechnung && CanExecuteDeleteBeleg(rechnung);

    /// <summary>
    /// Deletion also requires that no visible position is a manual evidence position.
    /// </summary>
    private bool CanExecuteDeleteBeleg(RechnungVM vm) => CanExecuteModifyBeleg(vm) && vm?.SichtbarePositionen?.Any(p => p.IstManuelleEvidenzPosition) != true;

    protected override async Task ExecuteBelegVerschiebenZuLieferant(object parameter)
    {
        ICollection<IFreigabeVM> rechnungen;
        if (ActivePosition is RechnungVM)
        {
            // Only manual invoices from the selection are moved, and only when the active row is
            // an invoice.
            rechnungen = SelectedOrActivePositionen.Where(x => x is RechnungVM { Typ: RechnungTyp.Manual }).Cast<IFreigabeVM>().ToList();
        }
        else
        {
            return;
        }

        // The pocos are collected before the dialog opens, so the callback moves exactly the
        // documents selected now.
        var sammelPocos = rechnungen.Cast<RechnungVM>().Select(k => k.Poco).ToList();

        await ExecuteBelegVerschiebenZuLieferant(rechnungen, res =>
        {
            // Each document is brought in line with its reko data before all of them are moved
            // together to the target supplier.
            var belege = sammelPocos.Select(x =>
            {
                var beleg = _belegService.GetBelegForRechnung(x);
                beleg.Rechnung = x;
                _belegService.SyncBelegFromRekoBeleg(beleg);
                return beleg;
            }).ToList();

            _belegService.MoveBelegAndRekoBeleg(belege, res.ZielLieferant, ArchiveNodeTyp.Rechnungen);
        }, ArchiveNodeTyp.Rechnungen);
    }

    protected override bool CanExecuteBelegVerschiebenZuLieferant(object parameter)
    {
        // Moving needs every selected row to be an invoice that could also be deleted.
        return ActivePosition is RechnungVM && SelectedOrActivePositionen.All(x => x is RechnungVM rechnung && CanExecuteDeleteBeleg(rechnung));
    }
}
