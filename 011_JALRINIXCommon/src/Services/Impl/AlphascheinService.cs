/*
 * Runs the goods-receipt matching of Alphascheine inside one serializable transaction and builds
 * evidenz lists and suggestions for single positions and for whole Alphascheine. Stored evidenzen
 * are read through the DAOs; when none exist, a suggestion is computed from the gap between the
 * position's own quantity and value and its matched quantity and value. CheckEvidenzArtPossible
 * supplies the reasons that block evidenz arts, and the suggestion logic falls back to another art
 * when the preferred one is blocked. ModifyEvidenzVorschlag takes what the user entered for the
 * suggested art and moves the rest to the fallback art on a copied list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.DataModel;
using Obleza.DB;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Resolution;

// ReSharper disable SpecifyStringComparison

namespace JALRINIX.Common.Services.Impl
{
    public partial class AlphascheinService : IAlphascheinService
    {
        /// <summary>
        /// The logger is the only dependency the constructor checks for null; all other
        /// dependencies are stored as passed.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IAlphascheinDao _alphascheinDao;
        private readonly IAlphascheinPositionDao _alphascheinPositionDao;
        private readonly IAlphascheinPositionZuschlagDao _alphascheinPositionZuschlagDao;
        private readonly IAlphascheinMatchDao _alphascheinMatchDao;
        private readonly ITageslieferscheinMatchDao _tageslieferscheinMatchDao;
        private readonly IWareneingangDao _wareneingangDao;
        private readonly IWareneingangPositionDao _wareneingangPositionDao;
        /// <summary>
        /// Used only by PerformWareneingangMatching, which opens, commits or rolls back the
        /// transaction on this manager.
        /// </summary>
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly ICurrencyService _currencyService;

        private readonly IEvidenzDao _evidenzDao;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IEvidenzService _evidenzService;
        private readonly ITageslieferscheinDao _tageslieferscheinDao;
        private readonly IRechnungDao _rechnungDao;
        /// <summary>
        /// The Lazy wrappers defer creating these services until their Value is first read, so they
        /// are not built together with this service.
        /// </summary>
        private readonly Lazy<ITageslieferscheinService> _tageslieferscheinService;
        private readonly Lazy<IGutschriftService> _gutschriftService;
        private readonly Lazy<IRechnungService> _rechnungService;
        private readonly IArtikelService _artikelService;
        /// <summary>
        /// Not injected directly; the constructor resolves it from the container with the
        /// Alphaschein assignment type.
        /// </summary>
        private readonly IDocumentHelperService _documentHelperService;
        private readonly IGutschriftDao _gutschriftDao;
        private readonly Lazy<IBelegService> _belegService;
        private readonly IWareneingangService _wareneingangService;

        /// <summary>
        /// The compiler fills in the caller's source line through the CallerLineNumber attribute,
        /// so a call with no argument returns the line of the call site.
        /// </summary>
        private static int LineNumber([System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
             => lineNumber;

        /// <summary>
        /// Returns the calling member's name, filled in by the compiler through CallerMemberName;
        /// used together with LineNumber when checking for match errors.
        /// </summary>
        private static string MethodName([System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
            => methodName;


        public AlphascheinService(ILogger logger
            , IAlphascheinDao alphascheinDao
            , IAlphascheinPositionDao alphascheinPositionDao
            , IAlphascheinPositionZuschlagDao alphascheinPositionZuschlagDao
            , IAlphascheinMatchDao alphascheinMatchDao
            , ITageslieferscheinMatchDao tageslieferscheinMatchDao
            , IWareneingangDao wareneingangDao
            , IWareneingangPositionDao wareneingangPositionDao
            , ITransactionManagerSingleDS txManager
            , ICurrencyService currencyService
            , IEvidenzDao evidenzDao
            , IEinstellungenService einstellungenService
            , IEvidenzService evidenzService
            , ITageslieferscheinDao tageslieferscheinDao
            , IRechnungDao rechnungDao
            , Lazy<ITageslieferscheinService> tageslieferscheinService
            , Lazy<IGutschriftService> gutschriftService
            , Lazy<IRechnungService> rechnungService
            , IArtikelService artikelService
            , IUnityContainer container
            , IGutschriftDao gutschriftDao
            , Lazy<IBelegService> belegService
            , IWareneingangService wareneingangService)
        {


            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _alphascheinDao = alphascheinDao;

            _alphascheinPositionDao = alphascheinPositionDao;
            _alphascheinPositionZuschlagDao = alphascheinPositionZuschlagDao;
            _alphascheinMatchDao = alphascheinMatchDao;
            _tageslieferscheinMatchDao = tageslieferscheinMatchDao;
            _wareneingangDao = wareneingangDao;
            _wareneingangPositionDao = wareneingangPositionDao;
            _txManager = txManager;
            _currencyService = currencyService;
            _evidenzDao = evidenzDao;
            _einstellungenService = einstellungenService;
            _evidenzService = evidenzService;
            _tageslieferscheinDao = tageslieferscheinDao;
            _rechnungDao = rechnungDao;
            _tageslieferscheinService = tageslieferscheinService;
            _gutschriftService = gutschriftService;
            _rechnungService = rechnungService;
            _artikelService = artikelService;
            _belegService = belegService;
            // The container is used only here and is not kept; the override hands the "typ"
            // constructor parameter the Alphaschein value, so this instance is set up for that
            // document type.
            _documentHelperService = container.Resolve<IDocumentHelperService>(new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.Alphaschein));
            _gutschriftDao = gutschriftDao;
            _wareneingangService = wareneingangService;
        }

        public bool PerformWareneingangMatching()
        {
            try
            {
                // Serializable isolation keeps rows read during matching from being changed by
                // other transactions until the commit or rollback below.
                _txManager.BeginTransaction(IsolationLevel.Serializable);
                // The log helper is created per run and shared with the algorithm, so errors
                // gathered during matching can be checked after it returns.
                var matchLogHelper = new AlphascheinServiceDetail.MatchLogHelper(_logger, _alphascheinMatchDao, _einstellungenService);
                var result = new MatchAlgorithm(this, matchLogHelper).PerformWareneingangMatching();
                // Runs before the commit, so anything it throws reaches the catch block and the
                // whole matching run is rolled back.
                matchLogHelper.CheckMatchError(MethodName(), LineNumber());
                _txManager.CommitTransaction();
                return result;
            }
            catch (Exception ex)
            {
                // After logging and rolling back, the exception is rethrown unchanged, so callers
                // still see the failure.
                _logger.LogWarning(ex, "Matching-Transaktion wird zurückgenommen da es während des Matchings einen Fehler gab.");
                _txManager.RollbackTransaction();
                throw;
            }
        }

        public void PerformWareneingangAndEvidenzMatching()
        {
            // The evidenz matching runs only after the goods-receipt transaction has committed,
            // and it is skipped if that step throws.
            PerformWareneingangMatching();
            _evidenzService.PerformBelegMatching();
        }

        /// <summary>
        /// Works out hints and blocking reasons for one position; the returned object is what
        /// GetEvidenzVorschlag and ModifyEvidenzVorschlag read to decide which arts they may
        /// suggest.
        /// </summary>
        private EvidenzNotPossible CheckEvidenzArtPossible(AlphascheinPositionPoco alphascheinPosition, ArchiveNodePoco rekoLieferant)
        {
            var hinweise = new List<string>();
            string grund = null;
            string chargenGrund = null;
            string differenzGrund1 = null;
            string differenzGrund2 = null;

            // Difference positions get no article lookup; only the two difference reasons are set
            // to non-null values, and grund and chargenGrund stay null.
            if (alphascheinPosition.IstDifferenz)
            {
                differenzGrund1 = "";
                differenzGrund2 = "";
            }
            else
            {
                var systemGuid = rekoLieferant.SystemGuid;
                // Article and charge checks apply only when the supplier node's SystemGuid equals
                // one of these four GUIDs; for any other supplier, only null reasons are passed
                // on.
                if (systemGuid == ArchiveTreeService.GhOblezaGuid00.Guid
                    || systemGuid == ArchiveTreeService.GhOblezaGuid10.Guid
                    || systemGuid == ArchiveTreeService.GhOblezaGuid20.Guid
                    || systemGuid == ArchiveTreeService.GhOblezaGuid30.Guid)
                {
                    var artikel = _artikelService.FindOneErpInfoByKeyNullOnFailures(alphascheinPosition);
                    // A failed lookup only logs a warning and does not block any art; the charge
                    // check below then still runs on the position's own charge value.
                    if (artikel == null)
                    {
                        _logger.LogWarning("Für die PZN '{pzn}' wurde kein Artikel zurückgeliefert, daher sind alle Evidenz-Arten erlaubt.", alphascheinPosition?.PZN);
                    }
                    else if (_artikelService.IsSuchtgift(artikel))
                    {
                        hinweise.Add("Achtung Suchtgift! Das KSC nimmt nach Erhalt Ihrer Reklamation mit Ihnen Kontakt auf.");
                    }

                    // Expected positions are judged by article flags (FMD or veterinary), while
                    // all other positions are judged by whether a charge other than this literal
                    // is present.
                    if (alphascheinPosition.MatchTyp == AlphascheinPositionMatchTyp.Expected || alphascheinPosition.MatchTyp == AlphascheinPositionMatchTyp.ExpectedManually)
                    {
                        if (artikel != null && (artikel.IsFMD || artikel.IsVeterinaer))
                        {
                            chargenGrund = "Für chargengeführte Arzneimittel nicht möglich.";
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(alphascheinPosition.Charge) && alphascheinPosition.Charge != "0000000001")
                    {
                        chargenGrund = "Für chargengeführte Arzneimittel nicht möglich.";
                    }
                }
            }

            // Several hints are joined with newlines; with none the hint is null instead of an
            // empty string.
            var hinweis = hinweise.Any() ? string.Join("\n", hinweise) : null;
            return new EvidenzNotPossible(hinweis, grund, chargenGrund, differenzGrund1, differenzGrund2);
        }

        /// <summary>
        /// Liefert ein Tupel bestehend aus einer Liste von Evidenzen und einem Objekt falls es für diese Alphaschein-Position keine Evidenz-Vorschläge geben kann.
        /// </summary>
        public (List<EvidenzPoco>, EvidenzNotPossible) GetEvidenzen(AlphascheinPositionPoco alphascheinPositionPoco, ArchiveNodePoco rekoLieferant)
        {
            // DisplayBelow positions that are not expected Alpha positions skip the database
            // lookup and start with an empty list; follow-up evidenzen are always excluded.
            var evidenzen = alphascheinPositionPoco.MatchTyp == AlphascheinPositionMatchTyp.DisplayBelow && !alphascheinPositionPoco.IstErwarteteAlphaPos ? new List<EvidenzPoco>() : _evidenzDao.FindByFKeyZuPosition(alphascheinPositionPoco).Where(e => !e.IstFolgeevidenz).ToList();
            if (evidenzen.Count == 0)
            {
                // The suggestion's blocking reasons are passed on as they are, so the caller sees
                // them even when no suggestion is made.
                var (evidenzVorschlag, evidenzNotPossible) = GetEvidenzVorschlag(alphascheinPositionPoco, rekoLieferant);
                if (evidenzVorschlag != null)
                {
                    // The due date is today at midnight plus the configured number of days; with
                    // EvidenzTage 14 and today the 3rd, the Termin is the 17th.
                    evidenzVorschlag.Termin = DateTime.Now.Date.AddDays(_einstellungenService.GetEinstellungen().EvidenzTage);
                    evidenzen.Add(evidenzVorschlag);
                }
                return (evidenzen, evidenzNotPossible);
            }
            else
            {
                // With stored evidenzen the reasons are still computed, so the caller can show
                // which arts are blocked.
                return (evidenzen, CheckEvidenzArtPossible(alphascheinPositionPoco, rekoLieferant));
            }

        }

        /// <summary>
        /// Liefert eine Liste von Evidenzen passend zum AlphascheinPoco.
        /// </summary>
        public List<EvidenzPoco> GetEvidenzen(AlphascheinPoco alphascheinPoco)
        {
            List<EvidenzPoco> evidenzen;
            // Surcharge Alphascheine take only evidenzen of their own surcharge type; all other
            // Alphascheine take only evidenzen without a surcharge type.
            if (alphascheinPoco.IstZuschlag)
            {
                switch (alphascheinPoco.ZuschlagTyp)
                {
                    case ZuschlagTyp.Mindermenge:
                        evidenzen = _evidenzDao.FindByFKeyZuTageslieferschein(alphascheinPoco.Tageslieferschein).Where(e => e.ZuschlagTyp == ZuschlagTyp.Mindermenge).ToList();
                        break;
                    case ZuschlagTyp.Blitzservice:
                        // Single throws unless exactly one Received Alphaschein has this
                        // Belegnummer, so a missing or duplicate receipt stops the call.
                        var tlvpForBlitz = _alphascheinDao.FindByBelegnummer(alphascheinPoco.Belegnummer, new[] { AlphascheinTyp.Received }).Single();
                        evidenzen = _evidenzDao.FindByFKeyZuAlphaschein(tlvpForBlitz).Where(e => e.ZuschlagTyp == ZuschlagTyp.Blitzservice).ToList();
                        break;
                    default:
                        // Only the Mindermenge and Blitzservice surcharges can carry evidenzen at
                        // this level; any other type throws.
                        throw new ArgumentException($"Evidenzen zum Zuschlagstyp {alphascheinPoco.ZuschlagTyp} können nicht auf Alphascheinebene erstellt werden.");
                }
            }
            else if (alphascheinPoco.IstDifferenz)
            {
                // Difference Alphascheine read their evidenzen through their Tageslieferschein and
                // not through the Alphaschein itself.
                evidenzen = _evidenzDao.FindByFKeyZuTageslieferschein(alphascheinPoco.Tageslieferschein).Where(e => !e.ZuschlagTyp.HasValue).ToList();
            }
            else
            {
                evidenzen = _evidenzDao.FindByFKeyZuAlphaschein(alphascheinPoco).Where(e => !e.ZuschlagTyp.HasValue).ToList();
            }

            if (evidenzen.Count == 0)
            {
                // Unlike the position overload, no blocking reasons exist here; the suggestion
                // depends only on Wert and Matches_Wert.
                var evidenzVorschlag = GetEvidenzVorschlag(alphascheinPoco);
                if (evidenzVorschlag != null)
                {
                    evidenzVorschlag.Termin = DateTime.Now.Date.AddDays(_einstellungenService.GetEinstellungen().EvidenzTage);
                    evidenzen.Add(evidenzVorschlag);
                }
            }
            return evidenzen;
        }
        /// <summary>
        /// Liefert ein Tupel bestehend aus einer Übereinstimmungsevidenz (oder null) und einem EvidenzNotPossible-Objekt
        /// zurück. Im EvidenzNotPossible-Objekt wird der Grund aufgeführt, wieso eine Übereinstimmungsevidenz nicht existiert.
        /// Auch bei Rückgabe einer Übereinstimmungsevidenz kann das EvidenzNotPossible-Objekt Warnungen enthalten.
        /// </summary>        
        public (EvidenzPoco, EvidenzNotPossible) GetEvidenzVorschlag(AlphascheinPositionPoco alphascheinPositionPoco, ArchiveNodePoco rekoLieferant)
        {
            // Reasons are computed first because every branch below checks them, and they are
            // returned whether or not a suggestion is made.
            var evidenzNotPossible = CheckEvidenzArtPossible(alphascheinPositionPoco, rekoLieferant);
            EvidenzPoco evidenzVorschlag = null;
            // Difference positions are turned straight into money: a positive NettoWert of 12.50
            // gives a Gutschrift of 12.50, -12.50 gives a Lastschrift of 12.50, and zero gives no
            // suggestion; the blocking reasons are not consulted here.
            if (alphascheinPositionPoco.IstDifferenz)
            {
                if (alphascheinPositionPoco.NettoWert > 0)
                {
                    evidenzVorschlag = new EvidenzPoco()
                    {
                        Art = EvidenzArt.Gutschrift, Betrag = alphascheinPositionPoco.NettoWert
                    };
                }
                else if (alphascheinPositionPoco.NettoWert < 0)
                {
                    evidenzVorschlag = new EvidenzPoco()
                    {
                        Art = EvidenzArt.Lastschrift, Betrag = alphascheinPositionPoco.NettoWert * -1
                    };
                }
            }
            else
            {
                // A missing Matches_Wert counts as 0, so an unmatched position has its full
                // NettoWert as Gutschrift amount.
                var evidenzMenge = alphascheinPositionPoco.Menge - alphascheinPositionPoco.Matches_Menge;
                var evidenzBetragLastschrift = Math.Round(alphascheinPositionPoco.Matches_Wert.GetValueOrDefault() - alphascheinPositionPoco.NettoWert, 2);
                var evidenzBetragGutschrift = Math.Round(alphascheinPositionPoco.NettoWert - alphascheinPositionPoco.Matches_Wert.GetValueOrDefault(), 2);
                // The quantity path is taken only for a non-zero whole gap: Menge 10 with
                // Matches_Menge 7 gives 3, so Nachlieferung 3 is suggested, or a Gutschrift if
                // that is blocked; a gap of 2.5 rounds to 2 (to-even rounding) against 2.5, so it
                // falls through to the value comparison below.
                if (Math.Round(evidenzMenge, 2) != 0 && Math.Round(evidenzMenge) == Math.Round(evidenzMenge, 2))
                {
                    if (evidenzMenge > 0)
                    {
                        // A null reason for an art is read as that art being allowed; when both
                        // arts are blocked, no suggestion is made.
                        if (evidenzNotPossible.Nachlieferung == null)
                        {
                            evidenzVorschlag = new EvidenzPoco()
                            {
                                Art = EvidenzArt.Nachlieferung, Menge = evidenzMenge
                            };
                        }
                        else if (evidenzNotPossible.Gutschrift == null)
                        {
                            evidenzVorschlag = new EvidenzPoco()
                            {
                                Art = EvidenzArt.Gutschrift, Betrag = evidenzBetragGutschrift
                            };
                        }
                    }
                    else if (evidenzMenge < 0)
                    {
                        if (evidenzNotPossible.Retoure == null)
                        {
                            evidenzVorschlag = new EvidenzPoco()
                            {
                                Art = EvidenzArt.Retoure, Menge = evidenzMenge * -1
                            };
                        }
                        else if (evidenzNotPossible.Lastschrift == null)
                        {
                            evidenzVorschlag = new EvidenzPoco()
                            {
                                Art = EvidenzArt.Lastschrift, Betrag = evidenzBetragLastschrift
                            };
                        }
                    }
                }
                else if (alphascheinPositionPoco.NettoWert < alphascheinPositionPoco.Matches_Wert.GetValueOrDefault())
                {
                    // A gap that rounds to 0.00 gives no suggestion, for example 50 against
                    // 50.004.
                    if (evidenzBetragLastschrift != 0)
                    {
                        if (evidenzNotPossible.Lastschrift == null)
                        {
                            evidenzVorschlag = new EvidenzPoco()
                            {
                                Art = EvidenzArt.Lastschrift,
                                Betrag = evidenzBetragLastschrift
                            };
                        }
                        else if (evidenzNotPossible.Retoure == null)
                        {
                            // The Retoure fallback covers the whole position quantity, not a
                            // difference.
                            evidenzVorschlag = new EvidenzPoco()
                            {
                                Art = EvidenzArt.Retoure,
                                Menge = alphascheinPositionPoco.Menge
                            };
                        }
                    }
                }
                else if (alphascheinPositionPoco.NettoWert > alphascheinPositionPoco.Matches_Wert.GetValueOrDefault())
                {
                    // No fallback exists for this case; a blocked Gutschrift leaves the suggestion
                    // null.
                    if (evidenzBetragGutschrift != 0 && evidenzNotPossible.Gutschrift == null)
                    {
                        evidenzVorschlag = new EvidenzPoco()
                        {
                            Art = EvidenzArt.Gutschrift,
                            Betrag = evidenzBetragGutschrift
                        };
                    }
                }
                else if (alphascheinPositionPoco.Typ == "NB" && evidenzNotPossible.Retoure == null)
                {
                    evidenzVorschlag = new EvidenzPoco()
                    {
                        Art = EvidenzArt.Retoure, Menge = alphascheinPositionPoco.Menge
                    };
                }
            }

            if (evidenzVorschlag != null)
            {
                // The suggestion is linked to its position here, since none of the branches above
                // set ZuPosition.
                evidenzVorschlag.ZuPosition = alphascheinPositionPoco;
            }

            return (evidenzVorschlag, evidenzNotPossible);
        }
        /// <summary>
        /// Liefert den Evidenz-Vorschlag zum TLVP.
        /// </summary>
        public EvidenzPoco GetEvidenzVorschlag(AlphascheinPoco alphascheinPoco)
        {
            EvidenzPoco evidenzVorschlag = null;

            // With Matches_Wert null both lifted comparisons are false, so no suggestion is made;
            // with Wert 100 and Matches_Wert 99.996 the rounded amount is 0.00 and also none is
            // made.
            if (alphascheinPoco.Wert < alphascheinPoco.Matches_Wert)
            {
                var betrag = Math.Round(alphascheinPoco.Matches_Wert.Value - alphascheinPoco.Wert, 2);
                if (betrag != 0)
                {
                    evidenzVorschlag = new EvidenzPoco()
                    {
                        Art = EvidenzArt.Lastschrift,
                        Betrag = betrag
                    };
                }
            }
            else if (alphascheinPoco.Wert > alphascheinPoco.Matches_Wert)
            {
                var betrag = Math.Round(alphascheinPoco.Wert - alphascheinPoco.Matches_Wert.Value, 2);
                if (betrag != 0)
                {
                    evidenzVorschlag = new EvidenzPoco()
                    {
                        Art = EvidenzArt.Gutschrift,
                        Betrag = betrag
                    };
                }
            }
            return evidenzVorschlag;

        }

        private List<AlphascheinPositionZuschlagPoco> GetZuschlaege(AlphascheinPositionPoco poco)
        {
            // The null-conditional yields null instead of a list when no DAO was injected.
            return _alphascheinPositionZuschlagDao?.FindByFKeyPosition(poco).ToList();
        }

        /// <summary>
        /// Liefert die gesamte Zuschlagssumme.
        /// </summary>
        public decimal GetSummeZuschlaege(AlphascheinPositionPoco poco)
        {
            var zuschlaege = GetZuschlaege(poco);
            // A null list and an empty list both give 0.
            return zuschlaege?.Sum(z => z.NettoWert) ?? 0;
        }

        public (List<EvidenzPoco>, EvidenzNotPossible) ModifyEvidenzVorschlag(AlphascheinPositionPoco alphascheinPositionPoco, List<EvidenzPoco> evidenzen, ArchiveNodePoco rekoLieferant)
        {
            // Works on the list produced by calling Copy() on each entry and returns that list,
            // never the caller's list object.
            var evidenzenClone = evidenzen.Select(e => e.Copy()).ToList();
            var (originalVorschlag, evidenzNotPossible) = GetEvidenzVorschlag(alphascheinPositionPoco, rekoLieferant);
            // The suggestion is recomputed so the entry the user edited can be found by art;
            // without a suggestion, or without an entry of that art, the copies are returned
            // unchanged.
            EvidenzPoco evidenz = evidenzenClone.Where(e => e.Art == originalVorschlag?.Art).FirstOrDefault();

            if (originalVorschlag == null || evidenz == null) 
            {
                return (evidenzenClone, evidenzNotPossible);
            }
           
            
            EvidenzArt? modifiziertArt = null;
            // Only Nachlieferung may move to Gutschrift and only Retoure to Lastschrift, each only
            // when the target art is not blocked; every other art returns the copies unchanged.
            switch (originalVorschlag.Art)
            {
                case EvidenzArt.Nachlieferung when evidenzNotPossible.Gutschrift == null:
                    modifiziertArt = EvidenzArt.Gutschrift;
                    break;
                case EvidenzArt.Retoure when evidenzNotPossible.Lastschrift == null:
                    modifiziertArt = EvidenzArt.Lastschrift;
                    break;
            }

            if (!modifiziertArt.HasValue)
            {
                return (evidenzenClone, evidenzNotPossible);
            }

            // An existing entry of the target art is reused and overwritten; otherwise a new one
            // is added to the copied list.
            var neueEvidenz = evidenzenClone.Where(e => e.Art == modifiziertArt.Value).FirstOrDefault();

            if (neueEvidenz == null)
            {
                neueEvidenz = new EvidenzPoco()
                {
                    Art = modifiziertArt.Value
                };
                evidenzenClone.Add(neueEvidenz);
            }

            // The remaining quantity is the suggested quantity minus what the user entered:
            // suggested Nachlieferung 5 with 3 entered leaves 2, and at a price of 4.20 the
            // Gutschrift becomes 8.40.
            var modifizierteMenge = (originalVorschlag.Menge ?? 0) - (evidenz.Menge ?? 0);
            if (modifizierteMenge >= 0)
            {
                decimal modifizierterBetrag;
                // Expected and DisplayBelow positions are priced from the matched price, all other
                // positions from their own net price.
                if (alphascheinPositionPoco.IstErwarteteAlphaPos || alphascheinPositionPoco.MatchTyp == AlphascheinPositionMatchTyp.DisplayBelow)
                {
                    modifizierterBetrag = modifizierteMenge * alphascheinPositionPoco.Matches_PreisCalculated();
                }
                else
                {
                    modifizierterBetrag = modifizierteMenge * alphascheinPositionPoco.NettoPreisCalculated();
                }

                // When nothing was matched and the user entered a quantity of 0, the full
                // Gutschrift also includes the position's surcharges.
                if (modifiziertArt == EvidenzArt.Gutschrift && alphascheinPositionPoco.Matches_Menge == 0)
                {
                    if (evidenz.Menge == 0)
                    {
                        var zuschlaege = _alphascheinPositionZuschlagDao.FindByFKeyPosition(alphascheinPositionPoco).ToList();
                        foreach (var z in zuschlaege)
                        {
                            modifizierterBetrag += z.NettoWert;
                        }
                    }
                }


                neueEvidenz.Betrag = Math.Round(modifizierterBetrag, 2);
            }
            else
            {
                // When the user entered more than was suggested, the target amount is set to 0
                // instead of going negative.
                neueEvidenz.Betrag = 0;
            }

            // A Termin already on the target entry is kept; otherwise it takes the Termin of the
            // edited entry.
            neueEvidenz.Termin = neueEvidenz.Termin ?? evidenz?.Termin;

            // The edited entry is cleared with clearZero false, so a quantity or amount the user
            // entered as 0 survives, while the target entry below is cleared fully.
            if (_evidenzService.IsEmptyEvidenz(evidenz))
            {
                ClearEvidenz(evidenz, false);
            }


            if (_evidenzService.IsEmptyEvidenz(neueEvidenz))
            {
                ClearEvidenz(neueEvidenz, true);
            }

            return (evidenzenClone, evidenzNotPossible);
        }

        /// <summary>
        /// With clearZero false, a value of 0 stays 0 and any other value, null included, becomes
        /// null; with clearZero true both become null; Termin is always reset to null.
        /// </summary>
        private void ClearEvidenz(EvidenzPoco evidenz, bool clearZero)
        {
            evidenz.Menge =  (clearZero || evidenz.Menge != 0) ? null : (decimal?)0;
            evidenz.Betrag = (clearZero || evidenz.Betrag != 0) ? null : (decimal?)0;
            evidenz.Termin = null;
        }
    }
}
