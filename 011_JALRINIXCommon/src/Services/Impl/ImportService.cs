/*
 * Moves records gathered in an IMemorySource into the persistence layer, one public method per
 * kind of import (WaWi, SAP, recalls, data service, WaWi data for Aktionen, alternatives,
 * Aktionen), plus a few methods that read DAO data back into a source for export. Each import
 * re-links child records to their parents before or while inserting them, and always writes
 * parents before children. Backlog and Aktionen imports share a session object from
 * GetRueckstandSessionForImport or GetAktionenSessionForImport, which reuse an active or prepared
 * session or create one. The SAP import marks cancelled originals, inserts heads and positions,
 * reconciles totals into difference positions, books backlog rows and, on request, attaches PDF
 * and TXT files through ImportDokument. The Aktionen import inserts session-bound copies of every
 * source record and keeps maps from source record to copy so that later children can be pointed at
 * the new parents.
 */
namespace JALRINIX.Common.Services.Impl
{
    using JALRINIX.Common.Model;
    using JALRINIX.Common.Model.Data;
    using JALRINIX.Common.Model.DAO;
    using JALRINIX.Common.Model.DAO.Memory;
    using JALRINIX.Common.Model.DAO.Memory.Sources;
    using JALRINIX.Common.Model.Poco;
    using Microsoft.Extensions.Logging;
    using Sentry;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using ElroZo;
    using Unity.Interception.Utilities;

    /// <summary>
    /// Service, der Datenstrukturen vorinterpretiert.
    /// </summary>
    public class ImportService : IImportService
    {
        private readonly ILogger _logger;
        private readonly IAlphascheinDao _alphascheinDao;
        private readonly IAlphascheinPositionDao _alphascheinPositionDao;
        private readonly IAlphascheinPositionZuschlagDao _alphascheinPositionZuschlagDao;
        private readonly IDokumentDao _dokDao;
        private readonly IDokumentDBInfoDao _dokDBInfoDao;
        private readonly IBelegDao _belegDao;
        private readonly IOblezaDokumentDao _oblezaDokDao;
        private readonly IWareneingangDao _wareneingangDao;
        private readonly IWareneingangPositionDao _wareneingangPositionDao;
        private readonly IGutschriftDao _gutschriftDao;
        private readonly IWareneingangService _wareneingangService;
        private readonly ISAPRechnungskontrolleImportService _sapRechnungskontrolleImportService;
        private readonly ITageslieferscheinDao _tageslieferscheinDao;
        private readonly IRechnungDao _rechnungDao;
        private readonly IEvidenzDao _evidenzDao;
        private readonly IRetoureDao _retoureDao;
        private readonly IEinstellungenService _einstellungenService;
        private readonly ILoginService _loginService;
        private readonly IRueckstandWaWiDao _rueckstandWaWiDao;
        private readonly IRueckstandSAPDao _rueckstandSAPDao;
        private readonly IRueckstandSAPInfoDao _rueckstandSAPInfoDao;
        private readonly IRueckrufDao _rueckrufDao;
        private readonly IRueckrufChargeDao _rueckrufChargeDao;
        private readonly IRueckstandSessionDao _rueckstandSessionDao;
        private readonly IRueckstandKopfDao _rueckstandKopfDao;
        private readonly IArtikelNachfrageDao _artikelNachfrageDao;
        private readonly IFibuExportBelegDao _fibuExportBelegDao;
        private readonly IBelegSummenDao _belegSummenDao;
        private readonly IAktionenSessionDao _aktionenSessionDao;
        private readonly IKonditionDao _konditionDao;
        private readonly IKonditionStaffelDao _konditionStaffelDao;
        private readonly IKontraktDao _kontraktDao;
        private readonly IKontraktPositionDao _kontraktPositionDao;
        private readonly IMischgruppeDao _mischgruppeDao;
        private readonly IFavoritenDao _favoritenDao;
        private readonly IAktionenAlternativeDao _alternativeDao;
        private readonly IAbsatzstatistikDao _absatzstatistikDao;
        private readonly IAktionenBestellInfoDao _bestellInfoDao;
        private readonly ITageslieferscheinService _tageslieferscheinService;
        private readonly IRechnungService _rechnungService;
        private readonly IAktionenProduktVerknuepfungDao _aktionenProduktVerknuepfungDao;
        private readonly IAktionenAlternativeInSessionDao _aktionenAlternativeInSessionDao;
        private readonly IAktionenAuftragDao _aktionenAuftragDao;
        private readonly IAktionenAuftragRabattDao _aktionenAuftragRabattDao;
        private readonly IBelegService _belegService;
        private readonly IArchiveNodeDao _archiveNodeDao;
        private readonly IRekoLieferantConfigDao _rekoLieferantConfigDao;
        private readonly IRekoLieferantConfigNameDao _rekoLieferantConfigNameDao;
        /// <summary>
        /// Archive tree read once in the constructor and shared by every method that creates
        /// Belege, attaches documents or builds a backlog session.
        /// </summary>
        private readonly ArchiveTreeModel _archiveTreeModel;
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportService"/> class.
        /// </summary>
        /// <param name="alphascheinDao">The alphaschein dao.</param>
        /// <param name="alphascheinPositionDao">The alphaschein position dao.</param>
        /// <param name="alphascheinPositionZuschlagDao">The alphaschein position zuschlag dao.</param>
        /// <param name="dokDao">The dok dao.</param>
        /// <param name="dokDBInfoDao">The dok DBInfo dao.</param>
        /// <param name="belegDao">The beleg dao.</param>
        /// <param name="oblezaDokDao">The obleza dok dao.</param>
        public ImportService(
            ILogger logger,
            IAlphascheinDao alphascheinDao,
            IAlphascheinPositionDao alphascheinPositionDao,
            IAlphascheinPositionZuschlagDao alphascheinPositionZuschlagDao,
            IDokumentDao dokDao,
            IDokumentDBInfoDao dokDBInfoDao,
            IBelegDao belegDao,
            IOblezaDokumentDao oblezaDokDao,
            IWareneingangDao wareneingangDao,
            IWareneingangPositionDao wareneingangpositionDao,
            IGutschriftDao gutschriftDao,
            IWareneingangService wareneingangService,
            ISAPRechnungskontrolleImportService sapRechnungskontrolleImportService,
            ITageslieferscheinDao tageslieferscheinDao,
            IRechnungDao rechnungDao,
            IEvidenzDao evidenzDao,
            IRetoureDao retoureDao,
            IEinstellungenService einstellungenService,
            ILoginService loginService,
            IRueckstandWaWiDao rueckstandWaWiDao,
            IRueckstandSAPDao rueckstandSAPDao,
            IRueckstandSAPInfoDao rueckstandSAPInfoDao,
            IRueckstandSessionDao rueckstandSessionDao,
            IRueckrufDao rueckrufDao,
            IRueckrufChargeDao rueckrufChargeDao,
            IRueckstandKopfDao rueckstandKopfDao,
            IArtikelNachfrageDao artikelNachfrageDao,
            IFibuExportBelegDao fibuExportBelegDao,
            IBelegSummenDao belegSummenDao,
            IAktionenSessionDao aktionenSessionDao,
            IKonditionDao konditionDao,
            IKonditionStaffelDao konditionStaffelDao,
            IKontraktDao kontraktDao,
            IKontraktPositionDao kontraktPositionDao,
            IMischgruppeDao mischgruppeDao,
            IFavoritenDao favoritenDao,
            IAktionenAlternativeDao alternativeDao,
            IAbsatzstatistikDao absatzstatistikDao,
            IAktionenBestellInfoDao bestellInfoDao,
            ITageslieferscheinService tageslieferscheinService,
            IRechnungService rechnungService,
            IAktionenProduktVerknuepfungDao aktionenProduktVerknuepfungDao,
            IAktionenAlternativeInSessionDao aktionenAlternativeInSessionDao,
            IAktionenAuftragDao aktionenAuftragDao,
            IAktionenAuftragRabattDao aktionenAuftragRabattDao,
            IBelegService belegService,
            IArchiveNodeDao archiveNodeDao,
            IRekoLieferantConfigDao rekoLieferantConfigDao,
            IRekoLieferantConfigNameDao rekoLieferantConfigNameDao)
        {
            _logger = logger;
            _alphascheinDao = alphascheinDao;
            _alphascheinPositionDao = alphascheinPositionDao;
            _alphascheinPositionZuschlagDao = alphascheinPositionZuschlagDao;
            _dokDao = dokDao;
            _dokDBInfoDao = dokDBInfoDao;
            _belegDao = belegDao;
            _oblezaDokDao = oblezaDokDao;
            _wareneingangDao = wareneingangDao;
            _wareneingangPositionDao = wareneingangpositionDao;
            _gutschriftDao = gutschriftDao;
            _wareneingangService = wareneingangService;
            _sapRechnungskontrolleImportService = sapRechnungskontrolleImportService;
            _tageslieferscheinDao = tageslieferscheinDao;
            _rechnungDao = rechnungDao;
            _evidenzDao = evidenzDao;
            _retoureDao = retoureDao;
            _einstellungenService = einstellungenService;
            _loginService = loginService;
            _rueckstandWaWiDao = rueckstandWaWiDao;
            _rueckstandSAPDao = rueckstandSAPDao;
            _rueckstandSAPInfoDao = rueckstandSAPInfoDao;
            _rueckstandSessionDao = rueckstandSessionDao;
            _rueckrufDao = rueckrufDao;
            _rueckrufChargeDao = rueckrufChargeDao;
            _rueckstandKopfDao = rueckstandKopfDao;
            _artikelNachfrageDao = artikelNachfrageDao;
            _fibuExportBelegDao = fibuExportBelegDao;
            _belegSummenDao = belegSummenDao;
            _aktionenSessionDao = aktionenSessionDao;
            _konditionDao = konditionDao;
            _konditionStaffelDao = konditionStaffelDao;
            _kontraktDao = kontraktDao;
            _kontraktPositionDao = kontraktPositionDao;
            _mischgruppeDao = mischgruppeDao;
            _favoritenDao = favoritenDao;
            _alternativeDao = alternativeDao;
            _absatzstatistikDao = absatzstatistikDao;
            _bestellInfoDao = bestellInfoDao;
            _tageslieferscheinService = tageslieferscheinService;
            _rechnungService = rechnungService;
            _aktionenProduktVerknuepfungDao = aktionenProduktVerknuepfungDao;
            _aktionenAlternativeInSessionDao = aktionenAlternativeInSessionDao;
            _aktionenAuftragDao = aktionenAuftragDao;
            _aktionenAuftragRabattDao = aktionenAuftragRabattDao;
            _belegService = belegService;
            _archiveNodeDao = archiveNodeDao;
            _rekoLieferantConfigDao = rekoLieferantConfigDao;
            _rekoLieferantConfigNameDao = rekoLieferantConfigNameDao;
            // Only the settings service is used here; the tree loaded now serves every import run
            // on this instance.
            _archiveTreeModel = einstellungenService.GetArchiveTreeModel(false);
        }

        /// <summary>
        /// Importiert WaWi oder imitierte WaWi daten aus MemorySource.
        /// </summary>
        /// <param name="memorySource">The memory source.</param>
        /// <param name="insertDao">if set to <c>true</c> [insert dao].</param>
        /// <param name="splittWeNaturalrabattPos"></param>
        public void ImportWarenwirtschaft(IMemorySource memorySource, bool insertDao, bool splittWeNaturalrabattPos)
        {
            // Every retoure in this import is assigned this single vendor node. It comes from a
            // fresh GetArchiveTreeModel call, not from the cached _archiveTreeModel.
            ArchiveNodePoco sonstLieferant = _einstellungenService.GetArchiveTreeModel(false).GetRekoWithGuid(ArchiveTreeService.SonstLiefGuid);

            // Heads are written before SplitPositionenMitMixedNR runs, while positions are written
            // only after it, so the persisted positions are those the split leaves in the source.
            if (insertDao)
            {
                memorySource.WareneingangPocos.ForEach(_wareneingangDao.Insert);
            }

            // The split runs whenever the flag is set, whatever insertDao is, so the in-memory
            // positions change either way.
            if (splittWeNaturalrabattPos)
            {
                memorySource.SplitPositionenMitMixedNR(_wareneingangService);
            }

            if (insertDao)
            {
                memorySource.WareneingangPositionPocos.ForEach(_wareneingangPositionDao.Insert);
            }

            // The vendor is set even when nothing is inserted, so the evidence loop below can copy
            // it into each EvidenzPoco.
            foreach (var retoure in memorySource.RetourenPocos)
            {
                retoure.RekoLieferant = sonstLieferant;
                if (insertDao)
                {
                    _retoureDao.Insert(retoure);
                }
            }

            // One Gutschrift evidence is created per retoure, whatever insertDao is. Termin is the
            // creation day plus EvidenzTage, so a retoure created on day D with EvidenzTage = 14
            // is due on D + 14.
            var einstellungen = _einstellungenService.GetEinstellungen();
            var ghKennungToRekoLieferant = _einstellungenService.GetGHKennungToRekoLieferant(_archiveTreeModel);
            var wawiUser = _loginService.GetWawiUser();
            foreach (var retoure in memorySource.RetourenPocos)
            {
                _evidenzDao.Insert(new EvidenzPoco
                {
                    Menge = retoure.Menge,
                    Art = EvidenzArt.Gutschrift,
                    Datum = retoure.DatumErstellt,
                    Termin = retoure.DatumErstellt.AddDays(einstellungen.EvidenzTage),
                    RekoLieferant = retoure.RekoLieferant,
                    ZuRetoure = retoure,
                    AngelegtVon = wawiUser
                });
            }

            // Maps PZN to backlog head. It starts with the heads already stored for the session
            // and grows as new heads are created, so every backlog row and every article demand
            // with the same PZN ends up on one head.
            var pznToRueckstandKopf = new Dictionary<string, RueckstandKopfPoco>();
            
            RueckstandSessionPoco rueckstandSessionPoco = null;
            // A session is fetched or created only when there are backlog rows. Otherwise
            // rueckstandSessionPoco stays null and is still passed to the head lookup below.
            if (memorySource.RueckstandWaWiPocos.Any() || memorySource.RueckstandSAPPocos.Any())
            {
                rueckstandSessionPoco = GetRueckstandSessionForImport();
            }

            var  rueckstandKopf = _rueckstandKopfDao.FindByFKeyZuRueckstandSession(rueckstandSessionPoco, false);

            // Dictionary.Add throws ArgumentException if two stored heads of the session share a
            // PZN.
            if (rueckstandKopf != null)
            {
                foreach (var rueckstandKopfPoco in rueckstandKopf)
                {
                    pznToRueckstandKopf.Add(rueckstandKopfPoco.PZN, rueckstandKopfPoco);
                }
            }

            // These inserts do not depend on insertDao. Two rows with PZN 123 and no stored head
            // give one new head; the first row creates and caches it, and the second finds it in
            // the map.
            foreach (var rueckstandWaWiPoco in memorySource.RueckstandWaWiPocos)
            {
                // A head missing for this PZN is created in the session, inserted and cached
                // before the row is linked to it.
                if (!pznToRueckstandKopf.TryGetValue(rueckstandWaWiPoco.PZN, out var rueckstandKopfPoco))
                {
                    rueckstandKopfPoco = new RueckstandKopfPoco { PZN = rueckstandWaWiPoco.PZN, ZuRueckstandSession = rueckstandSessionPoco};
                    _rueckstandKopfDao.Insert(rueckstandKopfPoco);
                    pznToRueckstandKopf.Add(rueckstandKopfPoco.PZN, rueckstandKopfPoco);
                }

                rueckstandWaWiPoco.Kopf = rueckstandKopfPoco;
                _rueckstandWaWiDao.Insert(rueckstandWaWiPoco);
            }

            // The incoming demand carries a head that only supplies the PZN; it is swapped for the
            // real head from the map before the insert.
            foreach (var artikelNachfragePoco in memorySource.ArtikelNachfragePocos)
            {
                // Nothing is created here. When the PZN is unknown only a warning is logged,
                // TryGetValue leaves rueckstandKopfPoco null, and the demand is inserted with a
                // null Kopf.
                if (!pznToRueckstandKopf.TryGetValue(artikelNachfragePoco.Kopf.PZN, out var rueckstandKopfPoco))
                {
                    _logger.LogWarning("Kein Kopf wurde mit dieser PZN gefunden.");
                }

                artikelNachfragePoco.Kopf = rueckstandKopfPoco;
                _artikelNachfrageDao.Insert(artikelNachfragePoco);
            }
        }

        /// <summary>
        /// Importiert SAP Daten aus MemorySource.
        /// </summary>
        /// <param name="memorySource">The memory source.</param>
        /// <param name="insertDao">if set to <c>true</c> [insert dao].</param>
        /// <param name="importFiles">if set to <c>true</c> [import files].</param>
        /// <param name="belegPfad">The beleg pfad.</param>
        /// <param name="dtNow">The dt now.</param>
        /// <param name="Jahr">The jahr.</param>
        public void ImportSAP(IMemorySource memorySource, bool insertDao, bool importFiles, string belegPfad, DateTime dtNow, int Jahr)
        {
            // Settings are read once; FibuExportAktiv decides below whether FiBu export records
            // are written.
            var einstellungen = _einstellungenService.GetEinstellungen();

            // Cancellation dates are set on the originals first, so originals still in the source
            // get their StorniertAm before they are inserted.
            SetzeStorniertAm(memorySource);

            // References are swapped for the instances held in the source, matched by Id.
            // SingleOrDefault gives null when no Rechnung has that Id and throws when two do.
            memorySource.TageslieferscheinPocos.ForEach(p => p.Kopf = memorySource.RechnungPocos.SingleOrDefault(a => a.Id == p.Kopf?.Id));
            memorySource.GutschriftPocos.ForEach(p => p.Kopf = memorySource.RechnungPocos.SingleOrDefault(a => a.Id == p.Kopf?.Id));
            // Each Gutschrift is linked to the alphaschein whose Gutschrift has its Id; null when
            // none does.
            memorySource.GutschriftPocos.ForEach(p => p.Alphaschein = memorySource.AlphascheinPocos.SingleOrDefault(a => a.Gutschrift?.Id == p.Id));
            
            if (insertDao)
            {
                // OrderBy on a bool puts false before true, so every non-cancellation is inserted
                // before any cancellation. OrderBy is stable, so the source order within each
                // group is kept.
                memorySource.RechnungPocos.OrderBy(r => r.StornoVonRechnung != null).ForEach(r =>
                {
                    //Stornos müssen zeitlich nach Rechnungen erstellt werden, da RP < RS < SR.
                    if (r.IsStorno)
                    {
                        // The original is looked up in the source first, by Belegnummer alone.
                        // Because originals come first in the ordering, one found here has already
                        // gone through Insert.
                        var rp = memorySource.RechnungPocos.FirstOrDefault(p => p.Belegnummer == r.StornoVonRechnung?.Belegnummer);
                        //Rechnungen werden auch exportiert, zum Zeitpunkt des Importierens sind sie noch im Memory Source und daher noch nicht im DAO.
                        if (rp == null)
                        {
                            // Fallback: a stored Rechnung with that Belegnummer, one of the three
                            // types Expected, Invoiced or Manual, and the same RekoLieferant. A
                            // missing Belegnummer is searched as an empty string. SingleOrDefault
                            // throws if more than one matches.
                            rp = _rechnungDao.FindByBelegnummer(r.StornoVonRechnung?.Belegnummer ?? string.Empty, new[] { RechnungTyp.Expected, RechnungTyp.Invoiced, RechnungTyp.Manual }, r.RekoLieferant).SingleOrDefault();
                        }

                        if (rp != null)
                        {
                            // The cancellation's reference gets the original's Id, and the
                            // original is stamped with the cancellation's Belegdatum and updated
                            // in the DAO. This happens whether the original came from the source
                            // or from the DAO.
                            r.StornoVonRechnung.Id = rp.Id;
                            rp.StorniertAm = r.Belegdatum;
                            _rechnungDao.Update(rp);
                        }
                    }
                    
                    _rechnungDao.Insert(r);
                    // Every inserted Rechnung gets a Beleg in the archive tree.
                    _belegService.CreateBelegForRechnung(_archiveTreeModel, r);
                });
            }
            
            
            if (insertDao)
            {
                memorySource.GutschriftPocos.OrderBy(r => r.StornoVonGutschrift != null).ForEach(g =>
                {
                    //Stornos müssen zeitlich nach Rechnungen erstellt werden, da RP < RS < SR.
                    if (g.IsStorno)
                    {
                        // Unlike Rechnungen, an original Gutschrift must have the same Typ as its
                        // cancellation, both in the source and in the DAO fallback.
                        var originalGu = memorySource.GutschriftPocos.FirstOrDefault(p => p.Belegnummer == g.StornoVonGutschrift?.Belegnummer && p.Typ == g.Typ);
                        if (originalGu == null)
                        {
                            //wenn diese Gutschrift (Storno) sich auf eine andere, bereits existierende Gutschrift bezieht
                            originalGu = _gutschriftDao.FindByBelegnummer(g.StornoVonGutschrift?.Belegnummer ?? string.Empty, new[] { g.Typ }).SingleOrDefault();
                        }

                        if (originalGu != null)
                        {
                            g.StornoVonGutschrift.Id = originalGu.Id;
                            originalGu.StorniertAm = g.Belegdatum;
                            _gutschriftDao.Update(originalGu);
                        }
                    }
                    _gutschriftDao.Insert(g);

                    // Every inserted Gutschrift gets a Beleg, cancellations included.
                    _belegService.CreateBelegForGutschrift(_archiveTreeModel, g);
                });
            }
            
            // This re-linking runs whatever insertDao is, and the later reconciliation relies on
            // it.
            memorySource.AlphascheinPocos.ForEach(p => p.Tageslieferschein = memorySource.TageslieferscheinPocos.SingleOrDefault(a => a.Id == p.Tageslieferschein?.Id));

            // Single throws if a position's head Id is missing from the source or appears twice.
            // Every alphaschein position therefore needs exactly one head in the same import.
            memorySource.AlphascheinPositionPocos.ForEach(p => p.Kopf = memorySource.AlphascheinPocos.Single(a => a.Id == p.Kopf.Id));
            // Surcharges are attached to the position instances in the source; null when no
            // position has the Id.
            memorySource.AlphascheinPositionZuschlagPocos.ForEach(p => p.Position = memorySource.AlphascheinPositionPocos.SingleOrDefault(a => a.Id == p.Position.Id));

            if (insertDao)
            {
                // Same false-before-true ordering, so original Tageslieferscheine are inserted
                // before their cancellations.
                memorySource.TageslieferscheinPocos.OrderBy(r => r.StornoVonTageslieferschein != null).ForEach(tls =>
                {
                    //Stornos müssen zeitlich nach Rechnungen erstellt werden, da RP < RS < SR.
                    if (tls.IsStorno)
                    {
                        // In the source, only Invoiced or Received entries count as originals.
                        var rp = memorySource.TageslieferscheinPocos.FirstOrDefault(p => p.Belegnummer == tls.StornoVonTageslieferschein?.Belegnummer && (p.Typ == TageslieferscheinTyp.Invoiced || p.Typ == TageslieferscheinTyp.Received));
                        if (rp == null)
                        {
                            //wenn dieser Tageslieferschein (Storno) sich auf einen anderen, bereits existierenden Tageslieferschein bezieht
                            //erst im WE gesucht
                            rp = _tageslieferscheinDao.FindByBelegnummer(tls.StornoVonTageslieferschein?.Belegnummer ?? string.Empty, new[] { TageslieferscheinTyp.Received }).SingleOrDefault();
                        }
                        if (rp == null)
                        {
                            //dann in RE
                            rp = _tageslieferscheinDao.FindByBelegnummer(tls.StornoVonTageslieferschein?.Belegnummer ?? string.Empty, new[] { TageslieferscheinTyp.Invoiced }).SingleOrDefault();
                        }

                        if (rp != null)
                        {
                            tls.StornoVonTageslieferschein.Id = rp.Id;
                            rp.StorniertAm = tls.Belegdatum;
                            _tageslieferscheinDao.Update(rp);
                        }
                    }

                    _tageslieferscheinDao.Insert(tls);
                    // Each inserted Tageslieferschein gets a Beleg as a collective delivery note.
                    _belegService.CreateBelegForSammelLieferschein(_archiveTreeModel, tls);
                });
            }

            if (insertDao)
            {
                // Every alphaschein is inserted, but only those not of type Expected get a Beleg.
                foreach(var alphaschein in memorySource.AlphascheinPocos)
                {
                    _alphascheinDao.Insert(alphaschein);
                    if(alphaschein.Typ != AlphascheinTyp.Expected)
                    {
                        _belegService.CreateBelegForLieferschein(_archiveTreeModel, alphaschein);
                    }
                }
            }

            if (insertDao)
            {
                // Positions follow their heads and surcharges follow their positions, so each
                // insert finds its parent already stored.
                memorySource.AlphascheinPositionPocos.ForEach(_alphascheinPositionDao.Insert);
            }

            if (insertDao)
            {
                memorySource.AlphascheinPositionZuschlagPocos.ForEach(_alphascheinPositionZuschlagDao.Insert);
            }

            // Die Abstimmung muss on insertDao gemacht werden, weil die Checks im TL und RE Service nicht auf in memory basieren können.
            if (insertDao)
            {
                // Received and Manual alphascheine go to the Tageslieferschein service first, then
                // Received and Manual Tageslieferscheine to the Rechnung service, then received
                // and manual credit and debit notes.
                foreach (var alphaschein in memorySource.AlphascheinPocos.Where(alphaschein => alphaschein.Typ == AlphascheinTyp.Received || alphaschein.Typ == AlphascheinTyp.Manual))
                {
                    _tageslieferscheinService.HandleReceivedAlphaschein(alphaschein);
                }

                // ToList takes a snapshot first, so changes to the source list during the handler
                // calls don't disturb this loop.
                foreach (var tl in memorySource.TageslieferscheinPocos.ToList().Where(tl => tl.Typ == TageslieferscheinTyp.Received || tl.Typ == TageslieferscheinTyp.Manual))
                {
                    _rechnungService.HandleReceivedTageslieferschein(tl);
                }

                foreach (var gs in memorySource.GutschriftPocos.ToList().Where(gs => gs.Typ == GutschriftTyp.GutschriftReceived || gs.Typ == GutschriftTyp.LastschriftReceived || gs.Typ == GutschriftTyp.GutschriftManual || gs.Typ == GutschriftTyp.LastschriftManual))
                {
                    _rechnungService.HandleReceivedGuLa(gs);
                }

            }

            if (insertDao)
            {
                // Belegsummen are inserted after all the documents they may refer to.
                memorySource.BelegSummenPocos.ForEach(_belegSummenDao.Insert);
            }

            // Runs whatever insertDao is. Each WE position gets the WE head with the same Id from
            // the source, or null.
            memorySource.WareneingangPositionPocos.ForEach(p => p.Kopf = memorySource.WareneingangPocos.SingleOrDefault(w => w.Id == p.Kopf.Id));

            // Reconciles each received alphaschein: the net sum of its positions plus the net sum
            // of their applicable surcharges must equal its Wert. With positions 10.00 and 5.50
            // and one applicable surcharge of 1.50, the sum is 17.00; a Wert of 18.00 creates a
            // difference position for 18.00 against 17.00.
            foreach (var alphaschein in memorySource.AlphascheinPocos
                .Where(a => a.Typ == AlphascheinTyp.Received))
            {
                // Deferred query, evaluated again by each Sum and SelectMany below.
                var aposList = memorySource.AlphascheinPositionPocos
                    .Where(p => p.Kopf.Id == alphaschein.Id);

                var pSum = aposList.Sum(p => p.NettoWert);

                decimal zSum = 0;
                foreach (var z in aposList.SelectMany(pos => memorySource.AlphascheinPositionZuschlagPocos.Where(z => z.Position.Id == pos.Id && z.IstAnwendbar)))
                {
                    zSum += z.NettoWert;
                }

                if (pSum + zSum != alphaschein.Wert)
                {
                    _sapRechnungskontrolleImportService.CreateDifferenzPosition(alphaschein, alphaschein.Wert, pSum + zSum);
                }

                // The head quantity is replaced by the sum of position quantities, even when the
                // totals do not match. The update is written only with insertDao.
                alphaschein.Menge = aposList.Sum(p => p.Menge);

                if (insertDao)
                {
                    _alphascheinDao.Update(alphaschein);
                }
            }

            // Received credit and debit notes are reconciled the same way, against the note's own
            // Wert.
            foreach (var gutschrift in memorySource.GutschriftPocos
                .Where(g => g.Typ == GutschriftTyp.GutschriftReceived || g.Typ == GutschriftTyp.LastschriftReceived))
            {
                // Single throws unless exactly one alphaschein in the source points at this note,
                // so each received note needs exactly one alphaschein.
                var alphaschein = memorySource.AlphascheinPocos.Single(a => a.Gutschrift?.Id == gutschrift.Id);

                var aposList = memorySource.AlphascheinPositionPocos
                    .Where(p => p.Kopf.Id == alphaschein.Id);

                var pSum = aposList.Sum(p => p.NettoWert);

                gutschrift.Alphaschein = alphaschein;

                // Positions are renumbered from 1 by BestellNummer, then Bezeichnung. Three
                // positions with order numbers B, A, A and names y, z, x become A/x = 1, A/z = 2,
                // B/y = 3.
                var i = 1;
                foreach (var ffz in aposList.OrderBy(p => p.BestellNummer).ThenBy(p => p.Bezeichnung))
                {
                    ffz.PosNr = i;
                    i += 1;
                }

                // Written whatever insertDao is.
                _alphascheinPositionDao.Update(aposList);

                decimal zSum = 0;
                foreach (var z in aposList.SelectMany(pos => memorySource.AlphascheinPositionZuschlagPocos.Where(z => z.Position.Id == pos.Id && z.IstAnwendbar)))
                {
                    zSum += z.NettoWert;
                }

                if (pSum + zSum != gutschrift.Wert)
                {
                    // The difference position is filed on the alphaschein but uses the note's Wert
                    // as the expected value.
                    _sapRechnungskontrolleImportService.CreateDifferenzPosition(alphaschein, gutschrift.Wert, pSum + zSum);
                }

                // A FiBu export record is written only for invoiced notes and only while FiBu
                // export is active.
                if (einstellungen.FibuExportAktiv && gutschrift.Fakturiert)
                {
                    var fibuBeleg = new FibuExportBelegPoco
                    {
                        Gutschrift = gutschrift
                    };
                    _fibuExportBelegDao.Insert(fibuBeleg);
                }
            }

            // A Tageslieferschein must equal the sum of the Werte of its alphascheine plus their
            // Mindermenge surcharges. IstAnwendbar is not checked here. Alphascheine of 100 and 50
            // with one Mindermenge surcharge of 5 give 155.
            foreach (var tageslieferschein in memorySource.TageslieferscheinPocos
                .Where(t => t.Typ == TageslieferscheinTyp.Received || t.Typ == TageslieferscheinTyp.Invoiced))
            {
                var positionen = memorySource.AlphascheinPocos
                    .Where(p => p.Tageslieferschein?.Id == tageslieferschein.Id);

                var pSum = positionen.Sum(p => p.Wert);
                // Collects the Ids of the positions belonging to this Tageslieferschein's
                // alphascheine, then sums the net values of the Mindermenge surcharges on those
                // positions.
                var mdSum = memorySource.AlphascheinPositionZuschlagPocos
                    .Where(z => z.TypZuschlag == ZuschlagTyp.Mindermenge
                       && memorySource.AlphascheinPositionPocos
                           .Where(p => positionen.Select(a => a.Id).Contains(p.Kopf.Id))
                           .Select(a => a.Id).Contains(z.Position.Id))
                    .Sum(z => z.NettoWert);

                if (pSum + mdSum != tageslieferschein.Wert)
                {
                    _sapRechnungskontrolleImportService.CreateDifferenzPosition(tageslieferschein, pSum + mdSum);
                }
                
                // Only Invoiced Tageslieferscheine are exported; Received ones are only
                // reconciled.
                if (einstellungen.FibuExportAktiv 
                    && tageslieferschein.Typ == TageslieferscheinTyp.Invoiced)
                {
                    var fibuBeleg = new FibuExportBelegPoco
                    {
                        Tageslieferschein = tageslieferschein
                    };
                    _fibuExportBelegDao.Insert(fibuBeleg);
                }
            }

            // An invoiced Rechnung must equal its Tageslieferscheine plus its debit positions
            // minus its credit positions. Tageslieferscheine of 200 and 100, a debit of 10 and a
            // credit of 30 give 280.
            foreach (var rechnung in memorySource.RechnungPocos
                .Where(r => r.Typ == RechnungTyp.Invoiced))
            {
                var tls = memorySource.TageslieferscheinPocos
                    .Where(p => p.Kopf?.Id == rechnung.Id);

                var guposP = memorySource.GutschriftPocos
                    .Where(p => p.Kopf?.Id == rechnung.Id && p.Typ == GutschriftTyp.GutschriftInvoicePosition);

                var laposP = memorySource.GutschriftPocos
                    .Where(p => p.Kopf?.Id == rechnung.Id && p.Typ == GutschriftTyp.LastschriftInvoicePosition);

                var sum = tls.Sum(p => p.Wert) + laposP.Sum(p => p.Wert) - guposP.Sum(p => p.Wert);

                if (sum != rechnung.Wert)
                {
                    _sapRechnungskontrolleImportService.CreateDifferenzPosition(rechnung, sum);
                }
                
                // Every invoiced Rechnung gets a FiBu export record while the export is active,
                // whether or not a difference was found.
                if (einstellungen.FibuExportAktiv)
                {
                    var fibuBeleg = new FibuExportBelegPoco
                    {
                        Rechnung = rechnung
                    };
                    _fibuExportBelegDao.Insert(fibuBeleg);
                }
            }

            // Booking data is checked only when the import carries Belegsummen. For each document,
            // its own Belegsummen are passed with a flag that is true for Auftragsart ZFRB (always
            // false for Rechnungen), and only Item1 of each result is used.
            if (memorySource.BelegSummenPocos.Any())
            {
                // alle Faktura GU und LA
                foreach (var g in memorySource.GutschriftPocos
                    .Where(g => g.Fakturiert && (g.Typ == GutschriftTyp.GutschriftReceived || g.Typ == GutschriftTyp.LastschriftReceived)))
                {
                    var alpha = memorySource.AlphascheinPocos.SingleOrDefault(a => a.Gutschrift == g);

                    // The || short-circuits, so IstDifferenzBuchungsdaten runs only when the
                    // tax-segmentation check returns false.
                    if (_sapRechnungskontrolleImportService.HatKeineTaxSegmentation(memorySource.BelegSummenPocos.FindAll(x => x.Gutschrift == g), g, g.Auftragsart == RechnungAuftragsartEnum.ZFRB).Item1
                        || _sapRechnungskontrolleImportService.IstDifferenzBuchungsdaten(memorySource.BelegSummenPocos.FindAll(x => x.Gutschrift == g), g, g.Auftragsart == RechnungAuftragsartEnum.ZFRB).Item1)
                    {
                        // The booking difference is filed on the note's alphaschein if the source
                        // has one, otherwise on the note itself.
                        if (alpha == null)
                        {
                            _sapRechnungskontrolleImportService.CreateDifferenzBuchungsdatenPosition(g);
                        }
                        else
                        {
                            _sapRechnungskontrolleImportService.CreateDifferenzBuchungsdatenPosition(alpha);
                        }
                    }
                }

                // alle Faktura Tageslieferscheine
                foreach (var tls in memorySource.TageslieferscheinPocos.Where(tls => tls.Typ == TageslieferscheinTyp.Invoiced))
                {
                    if (_sapRechnungskontrolleImportService.HatKeineTaxSegmentation(memorySource.BelegSummenPocos.FindAll(x => x.Tageslieferschein == tls), tls, tls.Auftragsart == RechnungAuftragsartEnum.ZFRB).Item1
                        || _sapRechnungskontrolleImportService.IstDifferenzBuchungsdaten(memorySource.BelegSummenPocos.FindAll(x => x.Tageslieferschein == tls), tls, tls.Auftragsart == RechnungAuftragsartEnum.ZFRB).Item1)
                    {
                        _sapRechnungskontrolleImportService.CreateDifferenzBuchungsdatenPosition(tls);
                    }
                }

                // alle Rechnungen
                foreach (var r in memorySource.RechnungPocos
                    .Where(r => r.Typ == RechnungTyp.Invoiced))
                {
                    if (_sapRechnungskontrolleImportService.HatKeineTaxSegmentation(memorySource.BelegSummenPocos.FindAll(x => x.Rechnung == r), r, false).Item1
                        || _sapRechnungskontrolleImportService.IstDifferenzBuchungsdaten(memorySource.BelegSummenPocos.FindAll(x => x.Rechnung == r), r, false).Item1)
                    {
                        _sapRechnungskontrolleImportService.CreateDifferenzBuchungsdatenPosition(r);
                    }
                }
            }

            // SAP backlog rows use the same PZN-to-head map as the WaWi import, but a session is
            // fetched or created only when there are SAP backlog rows.
            var pznToRueckstandKopf = new Dictionary<string, RueckstandKopfPoco>();
            
            RueckstandSessionPoco rueckstandSessionPoco = null;
            if (memorySource.RueckstandSAPPocos.Any())
            {
                rueckstandSessionPoco = GetRueckstandSessionForImport();
            }

            var rueckstandKopf = _rueckstandKopfDao.FindByFKeyZuRueckstandSession(rueckstandSessionPoco, false);

            if (rueckstandKopf != null)
            {
                foreach (var rueckstandKopfPoco in rueckstandKopf)
                {
                    pznToRueckstandKopf.Add(rueckstandKopfPoco.PZN, rueckstandKopfPoco);
                }
            }

            foreach (var rueckstandSap in memorySource.RueckstandSAPPocos)
            {
                // ToList fixes the matching info rows by key before their Kopf is replaced below.
                // A deferred query would be evaluated against the new Kopf values.
                var rueckListKey = memorySource.RueckstandSAPInfoPocos.Where(x => x.Kopf.EqualsKey(rueckstandSap)).ToList();

                if (!pznToRueckstandKopf.TryGetValue(rueckstandSap.PZN, out var rueckstandKopfPoco))
                {
                    rueckstandKopfPoco = new RueckstandKopfPoco {PZN = rueckstandSap.PZN, ZuRueckstandSession = rueckstandSessionPoco};
                    _rueckstandKopfDao.Insert(rueckstandKopfPoco);
                    pznToRueckstandKopf.Add(rueckstandKopfPoco.PZN, rueckstandKopfPoco);
                }

                // The SAP row is inserted before its info rows, which are then pointed at the
                // inserted SAP row.
                rueckstandSap.Kopf = rueckstandKopfPoco;
                _rueckstandSAPDao.Insert(rueckstandSap);
                foreach (var rueckstandSAPInfoPoco in rueckListKey)
                {
                    rueckstandSAPInfoPoco.Kopf = rueckstandSap;
                    _rueckstandSAPInfoDao.Insert(rueckstandSAPInfoPoco);
                }
                
            }

            // Files are looked up in the folder that contains belegPfad. With folder D and
            // Belegnummer 4711, the alphaschein PDF is D\Alpha_4711.pdf, since paths are joined by
            // plain concatenation with a backslash.
            if (importFiles)
            {
                string belegverzeichnis = Path.GetDirectoryName(belegPfad);

                string readMePath = null;
                // A ReadMe.txt is used only when the import has alphascheine and the file exists.
                // It is then attached as a TXT document to every alphaschein, Tageslieferschein,
                // note and Rechnung that has a vendor.
                if (memorySource.AlphascheinPocos.Any())
                {
                    readMePath = Path.Combine(belegverzeichnis, "ReadMe.txt");
                    if (!File.Exists(readMePath))
                    {
                        readMePath = null;
                    }
                }

                // Only documents with a RekoLieferant get files. The plain and the _SG PDF are
                // both imported when both exist, with archive object types ZLE_001 and ZOD_001.
                foreach (var x in memorySource.AlphascheinPocos.Where(x => x.RekoLieferant != null))
                {
                    var belegDateiPfad = belegverzeichnis + "\\Alpha_" + x.Belegnummer + ".pdf";
                    if (File.Exists(belegDateiPfad))
                    {
                        ImportAlphascheinPDF(dtNow, Jahr, x, belegDateiPfad, "ZLE_001");
                    }
                    belegDateiPfad = belegverzeichnis + "\\Alpha_" + x.Belegnummer + "_SG.pdf";
                    if (File.Exists(belegDateiPfad))
                    {
                        ImportAlphascheinPDF(dtNow, Jahr, x, belegDateiPfad, "ZOD_001");
                    }

                    if (readMePath != null)
                    {
                        ImportAlphascheinTXT(dtNow, Jahr, x, readMePath);
                    }
                }

                // The TL_ and ER_ PDFs are both attached when both exist.
                foreach (var x in memorySource.TageslieferscheinPocos.Where(x => x.RekoLieferant != null))
                {
                    var belegDateiPfad = belegverzeichnis + "\\TL_" + x.Belegnummer + ".pdf";
                    var belegDateiPfadER = belegverzeichnis + "\\ER_" + x.Belegnummer + ".pdf";
                    if (File.Exists(belegDateiPfad))
                    {
                        ImportTageslieferscheinPDF(dtNow, Jahr, x, belegDateiPfad);
                    }
                    if (File.Exists(belegDateiPfadER))
                    {
                        ImportTageslieferscheinPDF(dtNow, Jahr, x, belegDateiPfadER);
                    }
                        
                    if (readMePath != null)
                    {
                        ImportTageslieferscheinTXT(dtNow, Jahr, x, readMePath);
                    }
                }

                // The GS_ PDF is preferred; the LS_ PDF is attached only when there is no GS_
                // file.
                foreach (var x in memorySource.GutschriftPocos.Where(x => x.RekoLieferant != null))
                {
                    var belegDateiPfad = belegverzeichnis + "\\GS_" + x.Belegnummer + ".pdf";
                    var belegDateiPfadLS = belegverzeichnis + "\\LS_" + x.Belegnummer + ".pdf";
                    if (File.Exists(belegDateiPfad))
                    {
                        ImportGutschriftPDF(dtNow, Jahr, x, belegDateiPfad);
                    }
                    else if (File.Exists(belegDateiPfadLS))
                    {
                        ImportGutschriftPDF(dtNow, Jahr, x, belegDateiPfadLS);

                    }
                    
                    if (readMePath != null)
                    {
                        ImportGutschriftTXT(dtNow, Jahr, x, readMePath);
                    }
                }

                foreach (var x in memorySource.RechnungPocos.Where(x => x.RekoLieferant != null))
                {
                    var belegDateiPfad = belegverzeichnis + "\\RG_" + x.Belegnummer + ".pdf";
                    if (File.Exists(belegDateiPfad))
                    {
                        ImportRechnungPDF(dtNow, Jahr, x, belegDateiPfad);
                    }
                    
                    if (readMePath != null)
                    {
                        ImportRechnungTXT(dtNow, Jahr, x, readMePath);
                    }
                }
            }
        }
        
        /// <summary>
        /// Sets StorniertAm on the original of every cancelled Tageslieferschein, Gutschrift and
        /// Rechnung. An original still in the source is only changed in memory, since it is
        /// inserted later with that value. An original found in the DAO is updated there at once,
        /// whatever insertDao the caller uses.
        /// </summary>
        private void SetzeStorniertAm(IMemorySource memorySource)
        {
            memorySource.TageslieferscheinPocos
                .Where(r => r.StornoVonTageslieferschein != null).ForEach(tls =>
                {
                    {
                        var rp = memorySource.TageslieferscheinPocos.FirstOrDefault(p => p.Belegnummer == tls.StornoVonTageslieferschein?.Belegnummer && (p.Typ == TageslieferscheinTyp.Invoiced || p.Typ == TageslieferscheinTyp.Received));
                        // Computed before the fallback search, so only originals missing from the
                        // source are written to the DAO.
                        var dbupdate = rp == null;
                        if (rp == null)
                        {
                            //wenn dieser Tageslieferschein (Storno) sich auf einen anderen, bereits existierenden Tageslieferschein bezieht
                            //erst im WE gesucht
                            rp = _tageslieferscheinDao.FindByBelegnummer(tls.StornoVonTageslieferschein?.Belegnummer, new[] { TageslieferscheinTyp.Received }).SingleOrDefault();
                        }
                        if (rp == null)
                        {
                            //dann in RE
                            rp = _tageslieferscheinDao.FindByBelegnummer(tls.StornoVonTageslieferschein?.Belegnummer, new[] { TageslieferscheinTyp.Invoiced }).SingleOrDefault();
                        }

                        if (rp != null)
                        {
                            rp.StorniertAm = tls.Belegdatum;
                            if (dbupdate)
                            {
                                _tageslieferscheinDao.Update(rp);
                            }
                        }
                    }
                });

            memorySource.GutschriftPocos.Where(r => r.StornoVonGutschrift != null).ForEach(g =>
            {
                {
                    // Gutschrift originals must have the same Typ as the cancellation, as in the
                    // insert loop of ImportSAP.
                    var gu = memorySource.GutschriftPocos.FirstOrDefault(p => p.Belegnummer == g.StornoVonGutschrift?.Belegnummer && p.Typ == g.Typ);
                    var dbupdate = gu == null;
                    if (gu == null)
                    {
                        //wenn diese Gutschrift (Storno) sich auf eine andere, bereits existierende Gutschrift bezieht
                        gu = _gutschriftDao.FindByBelegnummer(g.StornoVonGutschrift?.Belegnummer, new[] { g.Typ }).SingleOrDefault();
                    }

                    if (gu != null)
                    {
                        gu.StorniertAm = g.Belegdatum;
                        if (dbupdate)
                        {
                            _gutschriftDao.Update(gu);
                        }
                    }
                }

            });

            memorySource.RechnungPocos
                .Where(r => r.StornoVonRechnung != null).ForEach(r =>
                {
                    {
                        var rp = memorySource.RechnungPocos.FirstOrDefault(p => p.Belegnummer == r.StornoVonRechnung?.Belegnummer);
            //Rechnungen werden auch exportiert, zum Zeitpunkt des Importierens sind sie noch im Memory Source und daher noch nicht im DAO.
            var dbupdate = rp == null;
                        if (rp == null)
                        {
                            // Unlike the insert loop in ImportSAP, the stored original is searched
                            // only with the cancellation's own Typ and without a vendor filter.
                            rp = _rechnungDao.FindByBelegnummer(r.StornoVonRechnung?.Belegnummer, new[] { r.Typ }).SingleOrDefault();
                        }

                        if (rp != null)
                        {
                            rp.StorniertAm = r.Belegdatum;
                            if (dbupdate)
                            {
                                _rechnungDao.Update(rp);
                            }
                        }
                    }

                });
        }

        /// <summary>
        /// Importiert Rückruf Daten aus MemorySource.
        /// </summary>
        /// <param name="memorySource">The memory source.</param>
        /// <param name="insertDao">if set to <c>true</c> [insert dao].</param>
        /// <param name="importFiles"></param>
        public void ImportRueckruf(IMemorySource memorySource, bool insertDao, bool importFiles, string rueckrufePfad, DateTime dtNow, int Jahr)
        {
            // Each recall is inserted, then its charges, which are found by key equality and
            // pointed at the inserted recall. Every row is inserted; no flag is checked.
            foreach (var rueckrufeSAP in memorySource.RueckrufPocos)
            {
                // ToList fixes the matching charges before their Kopf is replaced, so the key
                // comparison uses the incoming heads.
                var chargeRueckrufPoco =
                    memorySource.RueckrufChargePocos.Where(x => x.Kopf.EqualsKey(rueckrufeSAP)).ToList();

                _rueckrufDao.Insert(rueckrufeSAP);
                foreach (var rueckrufChargePoco in chargeRueckrufPoco)
                {
                    rueckrufChargePoco.Kopf = rueckrufeSAP;
                    _rueckrufChargeDao.Insert(rueckrufChargePoco);
                }
            }
        }

        /// <summary>
        /// Gives all positions of the same PZN across the given contracts the largest ordered
        /// quantity among them. They are loaded from the DAO, not taken from the list. A PZN in two
        /// contracts with quantities 5 and 12 ends up with 12 in both, and each of those positions
        /// is updated.
        /// </summary>
        public void SetMengeBestellengForSameArtikel(List<KontraktPoco> KontraktPocos)
        {
            var gruppierteKPsMitNichtEindeutigerMengeBestellung = KontraktPocos.SelectMany(k => { return _kontraktPositionDao.FindByFKeyZuKontrakt(k, false); })
                .GroupBy(kp => kp.PZN)
                .Where(kpg => kpg.Count() > 1)
                .ToList();

            foreach (var kpg in gruppierteKPsMitNichtEindeutigerMengeBestellung)
            {
                var groesseMengeImKontraktPositionen = kpg.Max(kp => kp.MengeBestellung);
                foreach (var kp in kpg)
                {
                    kp.MengeBestellung = groesseMengeImKontraktPositionen;
                    _kontraktPositionDao.Update(kp);
                }
            }


        }

        /// <summary>
        /// Shifts to dates for Aktionen to match session-date.
        /// </summary>
        /// <param name="KontraktPocos"></param>
        /// <param name="session"></param>
        public void ShiftDatumsangabenAktionen(List<KontraktPoco> KontraktPocos, AktionenSessionPoco session, DateTime? dateAktionenHeuteConfig)
        {
            // A null configured date means there is nothing to shift. The offset is today minus
            // the configured day in whole days: a configured day ten days back shifts every date
            // forward by 10, and a future day gives a negative shift.
            if (dateAktionenHeuteConfig == null) return;
            // Days takes only the whole-day part, so a time of day on the configured value lowers
            // the count: today minus noon three days ago is 2.5 days, giving 2.
            var daysDifference = (DateTime.Today - dateAktionenHeuteConfig).Value.Days;

            // All Aufträge of the session are shifted, not just those tied to the given contracts.
            List<AktionenAuftragPoco> aktionenAuftragPocos = _aktionenAuftragDao
                    .FindByFKeyZuAktionenSession(session, false).ToList();
            foreach (var aktionenAuftragPoco in aktionenAuftragPocos)
            {
                aktionenAuftragPoco.BelegDatum = aktionenAuftragPoco.BelegDatum.AddDays(daysDifference);
                _aktionenAuftragDao.Update(aktionenAuftragPoco);
            }

            {
                foreach (var kontrakt in KontraktPocos)
                {
                    // Nullable dates use ?., so a missing end or enrolment date stays null while
                    // the required GueltigVon is always moved.
                    kontrakt.GueltigBis = kontrakt.GueltigBis?.AddDays(daysDifference);
                    kontrakt.GueltigVon = kontrakt.GueltigVon.AddDays(daysDifference);
                    kontrakt.AbruferEinschreibungBis = kontrakt.AbruferEinschreibungBis?.AddDays(daysDifference);
                    // Positions and mixing groups are loaded before the contract update and then
                    // shifted with the conditions attached to each.
                    var kpoco = _kontraktPositionDao
                        .FindByFKeyZuKontrakt(kontrakt, false).ToList();
                    var mgPoco = _mischgruppeDao
                        .FindByFKeyZuKontrakt(kontrakt, false).ToList();
                    _kontraktDao.Update(kontrakt);

                    foreach (var mgpoco in mgPoco)
                    {
                        mgpoco.GueltigBis = mgpoco.GueltigBis?.AddDays(daysDifference);
                        mgpoco.GueltigVon = mgpoco.GueltigVon.AddDays(daysDifference);
                        _mischgruppeDao.Update(mgpoco);

                        foreach (var konditionpoco in _konditionDao.FindByFKeyZuMischgruppe(mgpoco, false).ToList())
                        {
                            konditionpoco.EinschreiberBis = konditionpoco.EinschreiberBis?.AddDays(daysDifference);
                            konditionpoco.EinschreiberVon = konditionpoco.EinschreiberVon?.AddDays(daysDifference);
                            konditionpoco.GueltigVon = konditionpoco.GueltigVon.AddDays(daysDifference);
                            konditionpoco.GueltigBis = konditionpoco.GueltigBis?.AddDays(daysDifference);
                            _konditionDao.Update(konditionpoco);
                        }
                    }

                    foreach (var value in kpoco)
                    {
                        value.GueltigBis = value.GueltigBis?.AddDays(daysDifference);
                        value.GueltigVon = value.GueltigVon.AddDays(daysDifference);
                        _kontraktPositionDao.Update(value);

                        foreach (var v in _konditionDao.FindByFKeyZuKontraktPosition(value, false).ToList())
                        {
                            v.EinschreiberBis = v.EinschreiberBis?.AddDays(daysDifference);
                            v.EinschreiberVon = v.EinschreiberVon?.AddDays(daysDifference);
                            v.GueltigVon = v.GueltigVon.AddDays(daysDifference);
                            v.GueltigBis = v.GueltigBis?.AddDays(daysDifference);
                            _konditionDao.Update(v);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Favourites are replaced before alternatives. The insertDao, importFiles and path
        /// arguments are not read here.
        /// </summary>
        public void ImportDatendienst(IMemorySource memorySource, bool insertDao, bool importFiles, string datendienstPfad, bool isDatendienstJob)
        {
            var favoritenToDelete = 0;
            _logger.LogDebug("ImportDatendienst");

            // The job path deletes only favourites with IstSanodatFavorit set and keeps the count
            // for the final log line.
            if (isDatendienstJob)
            {
                //Lösche nur die für Sanodat gehalten
                var filtered = _favoritenDao.ReadAll(false).Where(f => f.IstSanodatFavorit);
                favoritenToDelete = _favoritenDao.Delete(filtered); 
            }
            else
            {
                //Wenn wir über irgendein anderes Interface hier hinkommen, dann löschen wir alle Favoriten.
                if (memorySource.FavoritenPocos.Any())
                {
                    _favoritenDao.DeleteAll();
                }
            }

            foreach (var favorit in memorySource.FavoritenPocos)
            {
                _favoritenDao.Insert(favorit);
            }

            // Alternatives are replaced only when the source brings some; an empty list leaves the
            // stored ones untouched.
            if (memorySource.AktionenAlternativePocos.Any())
            {
                _alternativeDao.DeleteAll();
            }

            foreach (var alt in memorySource.AktionenAlternativePocos)
            {
                _alternativeDao.Insert(alt);
            }

            if (isDatendienstJob)
            {
                _logger.LogInformation($"Favoriten gelöscht|geladen: {favoritenToDelete}|{memorySource.FavoritenPocos.Count}");
            } 
        }

        /// <summary>
        /// Loads stock, sales statistics and order information into the active Aktionen session and
        /// decides which alternatives become session articles. The insertDao, importFiles and path
        /// arguments are not read.
        /// </summary>
        public void ImportWawiDaten(IMemorySource memorySource, bool insertDao, bool importFiles, string wawiDatenPfad)
        {
            AktionenSessionPoco aktionenSessionPoco = null;

            var absatzstatistik = memorySource.AbsatzstatistikPocos;
            var bestellInformationen = memorySource.AktionenBestellInfoPocos;
            var lagerInformationen = memorySource.AktionenLagerInfo;

            // Dictionary.Add throws ArgumentException if two stored alternatives share a PZN.
            var pznToAlternativeInSession = new Dictionary<int, AktionenAlternativeInSessionPoco>(); // zum erstellen der Alternativ-Session
            var pznToArtikel = new HashSet<int>(); //hält die ggf. leicht erweiterte Menge der PZNs für die NNE-Liste

            _logger.LogDebug("ImportWawiDaten");

            //Aktion nur starten, wenn es Daten gibt.
            if (!(absatzstatistik.Any() || bestellInformationen.Any() || lagerInformationen.Any()))
            {
                return;
            }
            
            // No session is fetched or created when there is no data to load.
            aktionenSessionPoco = GetAktionenSessionForImport();

            //Altens Alternativ Sessions Objekt löschen
            _aktionenAlternativeInSessionDao.DeleteByFKeyZuAktionenSession(aktionenSessionPoco);
            
            // alle Alternativen als (erstmal nicht vorhandene) Artikel sehen (für die Bestimmung der Vorgänger/Nachfolger-Ersetzung)
            foreach (var alternativeZ in _alternativeDao.ReadAll(false).ToList())
            {
                var alternative = new AktionenAlternativeInSessionPoco
                {
                    ZuAktionenSession = aktionenSessionPoco,
                    PZN = alternativeZ.PZN,
                    Bezeichnung = alternativeZ.Bezeichnung,
                    Gruppe = alternativeZ.Gruppe
                };
                pznToAlternativeInSession.Add(alternativeZ.PZN, alternative);
            }

            // Einlesen der Lagerinformationen, dabei wird für importierte Alternativen ggf. Lagerstand und Kennzeichen upgedated.
            foreach (var lagerI in lagerInformationen)
            {
                // Stock level and stock code (Item1 and Item2 of the value) are written to the
                // session's contract positions for that PZN.
                _kontraktPositionDao.UpdateLagerInfoForPzn(aktionenSessionPoco, lagerI.Key, lagerI.Value.Item1, lagerI.Value.Item2);

                if (pznToAlternativeInSession.TryGetValue(lagerI.Key, out var alternative))
                {
                    alternative.Lagerstand = lagerI.Value.Item1;
                    alternative.LagerKennzeichen = lagerI.Value.Item2;

                    // wenn ein Alternativartikel lagerhaltig (!= 0) ist, dann wird er netzweit verfügbar sein (Lagerort == BC dann).
                    // diesen legen wir der Vollständigkeit halber hinzu und wenn letztendlich eine ggf. vorhandene Vorgänger-Nachfolger-Beziehung
                    // nicht gefunden wird, wird dieser auch in die SessionKP und NNE-Listen landen.
                    if (alternative.Lagerstand != 0)
                    {
                        // ggf. erweitern der NNE-Liste
                        pznToArtikel.Add(alternative.PZN);
                    }
                }
            }

            foreach (var absatzstatistikPoco in absatzstatistik)
            {
                // The source row stays as it is; the result of Copy gets the session and is
                // inserted.
                var absatzSessionPoco = QUAVABEX.DataModel.CopyableTrait.Copy<AbsatzstatistikPoco>(absatzstatistikPoco);
                absatzSessionPoco.ZuAktionenSession = aktionenSessionPoco;
                _absatzstatistikDao.Insert(absatzSessionPoco);
                // The PZN is added from the source row; the HashSet ignores repeated PZNs.
                pznToArtikel.Add(absatzstatistikPoco.PZN);
            }

            foreach (var bestellInformation in bestellInformationen)
            {
                var bestellInfoSessionPoco = QUAVABEX.DataModel.CopyableTrait.Copy<AktionenBestellInfoPoco>(bestellInformation);
                bestellInfoSessionPoco.ZuAktionenSession = aktionenSessionPoco;
                _bestellInfoDao.Insert(bestellInfoSessionPoco);
                pznToArtikel.Add(bestellInformation.PZN);
            }

            // alle "Vorgänger" raus, da ihre PZNs dann nicht in der NNE-Liste auftauchen; Nachfolger sind schon in memorySource
            foreach (var verknPoco in _aktionenProduktVerknuepfungDao.FindByFKeyZuAktionenSession(aktionenSessionPoco, false).Where(v => v.Satzart == ProduktVerknuepfungSatzartEnum.Vorgaenger).ToList())
            {
                pznToArtikel.Remove(verknPoco.RefPZN);
            }

            //Prüfe für die Alternativen, ob diese auch im Datendienstexport liegen. Ansonsten werden diese nicht hinzugefügt.
            foreach (var alternativeInSessionPoco in pznToAlternativeInSession.Values)
            {
                if (pznToArtikel.Contains(alternativeInSessionPoco.PZN))
                {
                    _aktionenAlternativeInSessionDao.Insert(alternativeInSessionPoco);
                }
            }

            // The Ekf of every contract position in the session is cleared and written back in one
            // UpdateEkf call.
            var aktionenKontraktPoco = _kontraktPositionDao.FindByFKeyZuAktionenSession(aktionenSessionPoco, false);
            aktionenKontraktPoco.ForEach(kp => kp.Ekf = null);
            _kontraktPositionDao.UpdateEkf(aktionenKontraktPoco);
        }

        /// <summary>
        /// With a type, only alternatives of that type are replaced and their group numbers
        /// remapped; without one, all alternatives are replaced and the groups are taken from the
        /// source as they are.
        /// </summary>
        public void ImportAlternativen(IMemorySource memorySource, AktionenAlternativeTyp? typ)
        {
            var deleted = 0;
            if(typ != null)
            {
                _logger.LogDebug($"ImportAlternativen mit Typ {typ}");
                var filtered = memorySource.AktionenAlternativePocos.Where(a => a.Typ == typ).ToList();
                if(!filtered.Any())
                {
                    // An import for a type that has no rows in the source throws before anything
                    // is deleted.
                    throw new Exception("Keine Daten für Import vorhanden!");
                }
                deleted = _alternativeDao.DeleteWithTyp((AktionenAlternativeTyp)typ);
                /*
                * Die Gruppennummernvergabe funktioniert wie folgt:
                * 1. Lies alle existierenden Gruppen aus der Datenbank aus und merke sie dir als IST_GRUPPEN
                * 2. Iteriere über die Import Datei. Erstelle dabei ein Mapping von Gruppenzahlen aus der Import Datei zu $SANO-NUMMERN.
                * 3. Es beginnt mit $SANO-NUMMER = 1 und inkrementiert. Enthällt IST_GRUPPEN eine $SANO-NUMMER springt die Schleife weiter, bis eine $SANO-NUMMER gefunden wird, die nicht in IST_GRUPPEN enthalten ist.
                */
                var groups = _alternativeDao.GetGroups();
                // The groups are read after the delete, so numbers used only by the deleted type
                // can be given out again. With existing groups {1, 2, 4} and imported groups 7, 7,
                // 9: the first 7 becomes 3, the second 7 reuses 3 from the map, and 9 skips the
                // taken 4 and becomes 5.
                var gruppenMap = new Dictionary<int, int>();
                int nextNumber = 1;
                foreach (var p in filtered)
                {
                    if (gruppenMap.TryGetValue(p.Gruppe, out int vorhGruppe))
                    {
                        p.Gruppe = vorhGruppe;
                        continue;
                    }
                    while (groups.Contains(nextNumber))
                    {
                        nextNumber++;
                    }
                    gruppenMap.Add(p.Gruppe, nextNumber);
                    p.Gruppe = nextNumber;
                    nextNumber++;
                }
                // The insert is done inside the log message, and its return value is logged as the
                // inserted count.
                _logger.LogDebug($"{deleted} Alternativen gelöscht | {_alternativeDao.Insert(filtered)} Alternativen eingefügt");
            }
            else
            {
                _logger.LogDebug($"ImportAlternativen ohne Typangabe");
                _alternativeDao.DeleteAll();
                _logger.LogDebug($"Alle Alternativen gelöscht | {_alternativeDao.Insert(memorySource.AktionenAlternativePocos)} Alternativen eingefügt");
            }
        }

        public IMemorySource ExportAlternativen(IMemorySource memorySource, AktionenAlternativeTyp? typ)
        {
            _logger.LogDebug("ExportAlternativen");
            // Without a given source, an ExcelSource with a default config is created. In both
            // cases the rows are appended to what the source already holds.
            var source = memorySource ?? new ExcelSource(_logger, default(ExcelSource.Config), _loginService, null);

            if (typ != null)
            {
                // With a type, only alternatives of that type are exported; otherwise all are.
                source.AktionenAlternativePocos.AddRange(_alternativeDao.FindByTyp((AktionenAlternativeTyp)typ));
            }
            else
            {
                source.AktionenAlternativePocos.AddRange(_alternativeDao.ReadAll(true).ToList());
            }
            return source;
        }

        public IMemorySource ExportFavoriten(IMemorySource memorySource = null)
        {
            _logger.LogDebug("ExportFavoriten");
            var source = memorySource ?? new ExcelSource(_logger, default(ExcelSource.Config), _loginService, null);

            // Only favourites with IstSanodatFavorit set are exported.
            source.FavoritenPocos.AddRange(_favoritenDao.ReadAll(true).Where(x => x.IstSanodatFavorit).ToList());

            return source;
        }

        public IMemorySource ExportFavAlt(IMemorySource memorySource = null)
        {
            _logger.LogDebug("ExportFavAlt");
            var source = memorySource ?? new ExcelSource(_logger, default(ExcelSource.Config), _loginService, null);
            // Writes all alternatives and the flagged favourites into one source.
            source.AktionenAlternativePocos.AddRange(_alternativeDao.ReadAll(true).ToList());
            source.FavoritenPocos.AddRange(_favoritenDao.ReadAll(true).Where(x => x.IstSanodatFavorit).ToList());
            return source;
        }

        /// <summary>
        /// Copies contracts, mixing groups, positions, conditions, scales, Aufträge and discounts
        /// into the Aktionen session. Source records serve as keys in maps to their session copies,
        /// so that children can be pointed at the new parents. Afterwards dates are shifted, sums
        /// are generated and quantities of the same article are aligned.
        /// </summary>
        public void ImportAktionen(IMemorySource memorySource, bool insertDao, bool importFiles, string aktionenPfad)
        {
            AktionenSessionPoco aktionenSessionPoco = null;
            var kontraktPoco = memorySource.KontraktPocos;
            var kontraktComparer = KontraktPoco.KeyEqComparer;
            var konditionComparer = KonditionPoco.KeyEqComparer;
            var kontraktPositionComparer = KontraktPositionPoco.KeyEqComparer;
            var aktionenAuftragComparer = AktionenAuftragPoco.KeyEqComparer;

            _logger.LogDebug("ImportAktionen");

            // Each list is checked for duplicate keys under its KeyEqComparer before anything is
            // written. Later lookups and dictionary adds use the same comparers and rely on keys
            // being unique.
            if(memorySource.KontraktPocos.Count != memorySource.KontraktPocos.Distinct(kontraktComparer).Count())
            {
                throw new ArgumentException("Doppelter Primary Key in memorySource.KontraktPocos!");
            }

            if (memorySource.MischgruppePocos.Count != memorySource.MischgruppePocos.Distinct(MischgruppePoco.KeyEqComparer).Count())
            {
                throw new ArgumentException("Doppelter Primary Key in memorySource.MischgruppePocos!");
            }

            if(memorySource.KontraktPositionPocos.Count != memorySource.KontraktPositionPocos.Distinct(kontraktPositionComparer).Count())
            {
                throw new ArgumentException("Doppelter Primary Key in memorySource.KontraktPositionPocos!");
            }

            if(memorySource.KonditionPocos.Count != memorySource.KonditionPocos.Distinct(konditionComparer).Count())
            {
                throw new ArgumentException("Doppelter Primary Key in memorySource.KonditionPocos!");
            }

            if(memorySource.KonditionStaffelPocos.Count != memorySource.KonditionStaffelPocos.Distinct(KonditionStaffelPoco.KeyEqComparer).Count())
            {
                throw new ArgumentException("Doppelter Primary Key in memorySource.KonditionStaffelPocos!");
            }

            if(memorySource.AktionenAuftragPocos.Count != memorySource.AktionenAuftragPocos.Distinct(aktionenAuftragComparer).Count())
            {
                throw new ArgumentException("Doppelter Primary Key in memorySource.AktionenAuftragPocos!");
            }

            // These maps go from source record to session copy, under key equality. konditionDict
            // is later used to re-link scales, kontraktPosDict and aktiosAuftDict to re-link
            // discounts.
            var konditionDict = new Dictionary<KonditionPoco, KonditionPoco>(KonditionPoco.KeyEqComparer);
            var kontraktPosDict = new Dictionary<KontraktPositionPoco, KontraktPositionPoco>(KontraktPositionPoco.KeyEqComparer);
            var aktiosAuftDict = new Dictionary<AktionenAuftragPoco, AktionenAuftragPoco>(AktionenAuftragPoco.KeyEqComparer);

            // A session is fetched or created only when contracts are imported. Otherwise
            // aktionenSessionPoco stays null for the Auftrag copies.
            if (kontraktPoco.Any())
            {
                aktionenSessionPoco = GetAktionenSessionForImport();
            }

            foreach (var item in memorySource.AktionenAuftragPocos)
            {
                var aktionenAuftragPoco = QUAVABEX.DataModel.CopyableTrait.Copy<AktionenAuftragPoco>(item);
                aktionenAuftragPoco.ZuAktionenSession = aktionenSessionPoco;
                _aktionenAuftragDao.Insert(aktionenAuftragPoco);
                aktiosAuftDict.Add(item, aktionenAuftragPoco);
            }
            
            foreach (var kontrakt in kontraktPoco)
            {
                var kontraktInSessionPoco = QUAVABEX.DataModel.CopyableTrait.Copy<KontraktPoco>(kontrakt);
                kontraktInSessionPoco.ZuAktionenSession = aktionenSessionPoco;
                var kontraktpositionPoco = memorySource.KontraktPositionPocos.Where(x => x.ZuKontrakt.EqualsKey(kontrakt)).ToList();
                var mischgruppePocos = memorySource.MischgruppePocos.Where(x=> x.ZuKontrakt.EqualsKey(kontrakt)).ToList();
                var aktionenRabattPoco = memorySource.AktionenAuftragRabattPocos.Where(x => x.ZuKontrakt.EqualsKey(kontrakt)).ToList();
                // Rebuilt for each contract, so a position can only refer to a mixing group of its
                // own contract. The indexer below throws KeyNotFoundException otherwise.
                Dictionary<MischgruppePoco, MischgruppePoco> mischgruppeDict = new Dictionary<MischgruppePoco, MischgruppePoco>(MischgruppePoco.KeyEqComparer);

                // NichtBeruecksichtigten takes only the value without referrer. The two
                // Beruecksichtigen variants add the referrer share: 1000 without and 200 referrer
                // give 1200 rather than 1000. Any other enum value throws.
                switch (kontrakt.Ueberweiser)
                {
                    case KontraktUeberweiserEnum.NichtBeruecksichtigten:
                        kontraktInSessionPoco.EinkaufWert = kontraktInSessionPoco.EinkaufWertOhneUeberweiser;
                        break;
                    case KontraktUeberweiserEnum.Beruecksichtigen:
                    case KontraktUeberweiserEnum.BeruecksichtigenRabatt:
                        kontraktInSessionPoco.EinkaufWert = kontrakt.EinkaufWertOhneUeberweiser + kontraktInSessionPoco.EinkaufWertUeberweiser;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                _kontraktDao.Insert(kontraktInSessionPoco);

                foreach (var mg in mischgruppePocos)
                {
                    var mischgruppeInSessionPoco = QUAVABEX.DataModel.CopyableTrait.Copy<MischgruppePoco>(mg);
                    mischgruppeInSessionPoco.ZuAktionenSession = aktionenSessionPoco;
                    mischgruppeInSessionPoco.ZuKontrakt = kontraktInSessionPoco;
                    _mischgruppeDao.Insert(mischgruppeInSessionPoco);
                    mischgruppeDict.Add(mg, mischgruppeInSessionPoco);

                    var konditionenInMg = memorySource.KonditionPocos.Where(k => k.ZuMischgruppe?.EqualsKey(mg) ?? false);
                    foreach (var konditionInMg in konditionenInMg)
                    {
                        // A condition may belong to a mixing group or to a contract position,
                        // never both; one with both throws InvalidConstraintException.
                        if (konditionInMg.ZuKontraktPosition != null)
                        {
                            throw new InvalidConstraintException("Kondition kann nur MG xor KP sein.");
                        }
                        var konditionInMgInSessionPoco = QUAVABEX.DataModel.CopyableTrait.Copy<KonditionPoco>(konditionInMg);
                        konditionInMgInSessionPoco.ZuAktionenSession = aktionenSessionPoco;
                        konditionInMgInSessionPoco.ZuMischgruppe = mischgruppeInSessionPoco;
                        // Quantity and value follow the referrer setting of the mixing group's new
                        // contract, using the same rule as the contract value.
                        switch (konditionInMgInSessionPoco.ZuMischgruppe.ZuKontrakt.Ueberweiser)
                        {
                            case KontraktUeberweiserEnum.NichtBeruecksichtigten:
                                konditionInMgInSessionPoco.EinkaufMenge = konditionInMgInSessionPoco.EinkaufMengeOhneUeberweiser;
                                konditionInMgInSessionPoco.EinkaufWert = konditionInMgInSessionPoco.EinkaufWertOhneUeberweiser;
                                break;
                            case KontraktUeberweiserEnum.Beruecksichtigen:
                            case KontraktUeberweiserEnum.BeruecksichtigenRabatt:
                                konditionInMgInSessionPoco.EinkaufMenge = konditionInMgInSessionPoco.EinkaufMengeOhneUeberweiser + konditionInMgInSessionPoco.EinkaufMengeUeberweiser;
                                konditionInMgInSessionPoco.EinkaufWert = konditionInMgInSessionPoco.EinkaufWertOhneUeberweiser + konditionInMgInSessionPoco.EinkaufWertUeberweiser;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        _konditionDao.Insert(konditionInMgInSessionPoco);
                        konditionDict.Add(konditionInMg, konditionInMgInSessionPoco);
                    }
                }

                foreach (var kp in kontraktpositionPoco)
                {
                    // The ordered quantity is taken from the source before copying. A nonzero
                    // value is written onto the copy; with zero the copy keeps whatever Copy gave
                    // it.
                    var kMenge = kp.MengeBestellung;
                    var kontraktPositionInSessionPoco = QUAVABEX.DataModel.CopyableTrait.Copy<KontraktPositionPoco>(kp);
                    kontraktPositionInSessionPoco.ZuAktionenSession = aktionenSessionPoco;
                    kontraktPositionInSessionPoco.ZuKontrakt = kontraktInSessionPoco;
                    if (kontraktPositionInSessionPoco.TeilVonMg != null)
                    {
                        kontraktPositionInSessionPoco.TeilVonMg = mischgruppeDict[kontraktPositionInSessionPoco.TeilVonMg];
                    }
                    if (kMenge != 0)
                    {
                        kontraktPositionInSessionPoco.MengeBestellung = kMenge;
                    }

                    var konto = kontraktPositionInSessionPoco.ZuKontrakt;
                    switch (konto.Ueberweiser)
                    {
                        case KontraktUeberweiserEnum.NichtBeruecksichtigten:
                            kontraktPositionInSessionPoco.EinkaufMenge = kontraktPositionInSessionPoco.EinkaufMengeOhneUeberweiser;
                            kontraktPositionInSessionPoco.EinkaufWert = kontraktPositionInSessionPoco.EinkaufWertOhneUeberweiser;
                            break;
                        case KontraktUeberweiserEnum.Beruecksichtigen:
                        case KontraktUeberweiserEnum.BeruecksichtigenRabatt:
                            kontraktPositionInSessionPoco.EinkaufMenge = kontraktPositionInSessionPoco.EinkaufMengeOhneUeberweiser + kontraktPositionInSessionPoco.EinkaufMengeUeberweiser;
                            kontraktPositionInSessionPoco.EinkaufWert = kontraktPositionInSessionPoco.EinkaufWertOhneUeberweiser + kontraktPositionInSessionPoco.EinkaufWertUeberweiser;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    _kontraktPositionDao.Insert(kontraktPositionInSessionPoco);
                    kontraktPosDict.Add(kp, kontraktPositionInSessionPoco);

                    // Conditions of the position, with the same MG xor KP check and the same
                    // referrer rule as above.
                    var konditionenInMg = memorySource.KonditionPocos.Where(k => k.ZuKontraktPosition?.EqualsKey(kp) ?? false);
                    foreach (var konditionInMg in konditionenInMg)
                    {
                        if (konditionInMg.ZuMischgruppe != null)
                        {
                            throw new InvalidConstraintException("Kondition kann nur MG xor KP sein.");
                        }
                        var konditionInKpInSessionPoco = QUAVABEX.DataModel.CopyableTrait.Copy<KonditionPoco>(konditionInMg);
                        konditionInKpInSessionPoco.ZuAktionenSession = aktionenSessionPoco;
                        konditionInKpInSessionPoco.ZuKontraktPosition = kontraktPositionInSessionPoco;
                        switch (konto.Ueberweiser)
                        {
                            case KontraktUeberweiserEnum.NichtBeruecksichtigten:
                                konditionInKpInSessionPoco.EinkaufMenge = konditionInKpInSessionPoco.EinkaufMengeOhneUeberweiser;
                                konditionInKpInSessionPoco.EinkaufWert = konditionInKpInSessionPoco.EinkaufWertOhneUeberweiser;
                                break;
                            case KontraktUeberweiserEnum.Beruecksichtigen:
                            case KontraktUeberweiserEnum.BeruecksichtigenRabatt:
                                konditionInKpInSessionPoco.EinkaufMenge = konditionInKpInSessionPoco.EinkaufMengeOhneUeberweiser + konditionInKpInSessionPoco.EinkaufMengeUeberweiser;
                                konditionInKpInSessionPoco.EinkaufWert = konditionInKpInSessionPoco.EinkaufWertOhneUeberweiser + konditionInKpInSessionPoco.EinkaufWertUeberweiser;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        _konditionDao.Insert(konditionInKpInSessionPoco);
                        konditionDict.Add(konditionInMg, konditionInKpInSessionPoco);
                    }
                }

                foreach (var rabatt in aktionenRabattPoco)
                {
                    var rabattInSessionPoco = QUAVABEX.DataModel.CopyableTrait.Copy<AktionenAuftragRabattPoco>(rabatt);
                    rabattInSessionPoco.ZuAktionenSession = aktionenSessionPoco;
                    rabattInSessionPoco.ZuKontrakt = kontraktInSessionPoco;
                    // The position map holds positions of this contract and of contracts handled
                    // earlier. A discount whose position is not there, or that has none, loses the
                    // position link.
                    if (rabattInSessionPoco.ZuKontraktPosition != null &&
                        kontraktPosDict.TryGetValue(rabattInSessionPoco.ZuKontraktPosition, out var position))
                    {
                        rabattInSessionPoco.ZuKontraktPosition = position;
                    }
                    else
                    {
                        rabattInSessionPoco.ZuKontraktPosition = null;
                    }
                    // An Auftrag missing from the map leaves the source reference on the copy.
                    if (aktiosAuftDict.TryGetValue(rabattInSessionPoco.ZuAktionenAuftrag, out var neuAktio))
                    {
                        rabattInSessionPoco.ZuAktionenAuftrag = neuAktio;
                    }
                    // The amount already paid out is added to the previous discount: 50 previous
                    // and 20 paid out give 70.
                    rabattInSessionPoco.RabattBisher += rabattInSessionPoco.RabattBereitsAusbezahlt;
                    _aktionenAuftragRabattDao.Insert(rabattInSessionPoco);
                }
            }

            // The conditions a scale refers to must have been imported in this run; the dictionary
            // indexer throws KeyNotFoundException otherwise.
            foreach (var konditionStaffelPoco in memorySource.KonditionStaffelPocos)
            {
                var konditionStaffelInSessionPoco = QUAVABEX.DataModel.CopyableTrait.Copy<KonditionStaffelPoco>(konditionStaffelPoco);
                konditionStaffelInSessionPoco.ZuAktionenSession = aktionenSessionPoco;
                if (konditionStaffelPoco.ZuKPKondition != null)
                {
                    konditionStaffelInSessionPoco.ZuKPKondition = konditionDict[konditionStaffelPoco.ZuKPKondition];
                }
                if (konditionStaffelPoco.ZuMGKondition != null)
                {
                    konditionStaffelInSessionPoco.ZuMGKondition = konditionDict[konditionStaffelPoco.ZuMGKondition];
                }

                _konditionStaffelDao.Insert(konditionStaffelInSessionPoco);
            }

            // The contracts are reloaded from the DAO for the session, so the date shift and the
            // quantity alignment work on the stored records.
            var kontraktPocoList = _kontraktDao.FindByFKeyZuAktionenSession(aktionenSessionPoco, false) as List<KontraktPoco>;
            //Datum Logik

            var heute = memorySource.AktionenHeuteConfig;
            if (heute != null)
            {
                ShiftDatumsangabenAktionen(kontraktPocoList, aktionenSessionPoco, heute);
            }

            // Product links get the session and are inserted in one call. ImportWawiDaten later
            // reads the Vorgaenger links from them.
            memorySource.AktionenProduktVerknuepfungPocos.ForEach(p => p.ZuAktionenSession = aktionenSessionPoco);
            _aktionenProduktVerknuepfungDao.Insert(memorySource.AktionenProduktVerknuepfungPocos);

            var aktionenAuftraegeInSessionPoco = _aktionenAuftragDao.FindByFKeyZuAktionenSession(aktionenSessionPoco, false).ToList();
            var aktionenAuftraegeRabattInSessionPoco = _aktionenAuftragRabattDao.FindByFKeyZuAktionenSession(aktionenSessionPoco, false).ToList();
            // Each discount is given the Auftrag instance from the loaded list with the same Id,
            // so GenerateAktionsSums sees the same objects in both lists. Single throws if the Id
            // is missing.
            foreach (var rabatt in aktionenAuftraegeRabattInSessionPoco)
            {
                rabatt.ZuAktionenAuftrag = aktionenAuftraegeInSessionPoco.Single(a => a.Id == rabatt.ZuAktionenAuftrag.Id);
            }
            AktionenService.GenerateAktionsSums(aktionenSessionPoco, aktionenAuftraegeInSessionPoco, aktionenAuftraegeRabattInSessionPoco, _kontraktDao, _kontraktPositionDao, _konditionDao, _mischgruppeDao, _konditionStaffelDao, _logger);

            // Runs last, after dates and sums, so positions sharing a PZN end with the largest
            // ordered quantity.
            SetMengeBestellengForSameArtikel(kontraktPocoList);
        }

        /// <summary>
        /// Returns the first active session, else the first prepared one with a warning. Only when
        /// neither exists does it insert a new active session started now, calculated as of today
        /// and at load step VorSyncStart.
        /// </summary>
        private AktionenSessionPoco GetAktionenSessionForImport()
        {
            var user = _loginService.LoggedInUser;
            var aktionenSessions = _aktionenSessionDao.ReadAll(true);
            var active = aktionenSessions.FirstOrDefault(s => s.Status == AktionenSessionStatus.Aktiv);
            if (active != null)
            {
                return active;
            }

            var prepared = aktionenSessions.FirstOrDefault(s => s.Status == AktionenSessionStatus.Prepare);
            if (prepared != null)
            {
                _logger.LogWarning("Prepared AKTIONEN Session wurde gefunden, die es nicht geben sollte.");
                return prepared;
            }

            var aktionenSessionPoco = new AktionenSessionPoco
            {
                Start = DateTime.Now,
                Status = AktionenSessionStatus.Aktiv,
                AngelegtVon = user,
                SAPCalculationTime = DateTime.Today,
                SessionLadeschritt = SessionLadeschritt.VorSyncStart
            };
            _aktionenSessionDao.Insert(aktionenSessionPoco);

            return aktionenSessionPoco;
        }

        /// <summary>
        /// Each attach helper finds the Beleg of its document through the foreign key, creates it
        /// if none exists, then stores the file. SingleOrDefault throws if more than one Beleg is
        /// found. TXT files pass no archive object type.
        /// </summary>
        private void ImportAlphascheinTXT(DateTime dtNow, int Jahr, AlphascheinPoco alphaschein, string alphascheinPfad)
        {
            var beleg = _belegDao.FindByFKeyAlphaschein(alphaschein).SingleOrDefault();
            if (beleg == null)
            {
                beleg = _belegService.CreateBelegForLieferschein(_archiveTreeModel, alphaschein);
            }
            ImportDokument(dtNow, Jahr, beleg, alphascheinPfad, "TXT", null);
        }

        /// <summary>
        /// The PDF helpers pass an archive object type; for alphascheine it comes from the caller,
        /// and the other helpers always use ZLE_001.
        /// </summary>
        private void ImportAlphascheinPDF(DateTime dtNow, int Jahr, AlphascheinPoco alphaschein, string alphascheinPfad, string archiveObjectTyp)
        {
            var beleg = _belegDao.FindByFKeyAlphaschein(alphaschein).SingleOrDefault();
            if (beleg == null)
            {
                beleg = _belegService.CreateBelegForLieferschein(_archiveTreeModel, alphaschein);
            }
            ImportDokument(dtNow, Jahr, beleg, alphascheinPfad, "PDF", archiveObjectTyp);
        }

        private void ImportTageslieferscheinTXT(DateTime dtNow, int Jahr, TageslieferscheinPoco tageslieferschein, string alphascheinPfad)
        {
            var beleg = _belegDao.FindByFKeyTageslieferschein(tageslieferschein).SingleOrDefault();
            if (beleg == null)
            {
                beleg = _belegService.CreateBelegForSammelLieferschein(_archiveTreeModel, tageslieferschein);
            }
            ImportDokument(dtNow, Jahr, beleg, alphascheinPfad, "TXT", null);
        }

        private void ImportTageslieferscheinPDF(DateTime dtNow, int Jahr, TageslieferscheinPoco tageslieferschein, string alphascheinPfad)
        {
            var beleg = _belegDao.FindByFKeyTageslieferschein(tageslieferschein).SingleOrDefault();
            if (beleg == null)
            {
                beleg = _belegService.CreateBelegForSammelLieferschein(_archiveTreeModel, tageslieferschein);
            }
            ImportDokument(dtNow, Jahr, beleg, alphascheinPfad, "PDF", "ZLE_001");
        }

        private void ImportGutschriftTXT(DateTime dtNow, int Jahr, GutschriftPoco gutschrift, string alphascheinPfad)
        {
            var beleg = _belegDao.FindByFKeyGutschrift(gutschrift).SingleOrDefault();
            if (beleg == null)
            {
                beleg = _belegService.CreateBelegForGutschrift(_archiveTreeModel, gutschrift);
            }
            ImportDokument(dtNow, Jahr, beleg, alphascheinPfad, "TXT", null);
        }

        private void ImportGutschriftPDF(DateTime dtNow, int Jahr, GutschriftPoco gutschrift, string alphascheinPfad)
        {
            var beleg = _belegDao.FindByFKeyGutschrift(gutschrift).SingleOrDefault();
            if (beleg == null)
            {
                beleg = _belegService.CreateBelegForGutschrift(_archiveTreeModel, gutschrift);
            }
            ImportDokument(dtNow, Jahr, beleg, alphascheinPfad, "PDF", "ZLE_001");
        }

        private void ImportRechnungTXT(DateTime dtNow, int Jahr, RechnungPoco rechnung, string alphascheinPfad)
        {
            var beleg = _belegDao.FindByFKeyRechnung(rechnung).SingleOrDefault();
            if (beleg == null)
            {
                beleg = _belegService.CreateBelegForRechnung(_archiveTreeModel, rechnung);
            }
            ImportDokument(dtNow, Jahr, beleg, alphascheinPfad, "TXT", null);
        }

        private void ImportRechnungPDF(DateTime dtNow, int Jahr, RechnungPoco rechnung, string alphascheinPfad)
        {
            var beleg = _belegDao.FindByFKeyRechnung(rechnung).SingleOrDefault();
            if (beleg == null)
            {
                beleg = _belegService.CreateBelegForRechnung(_archiveTreeModel, rechnung);
            }
            ImportDokument(dtNow, Jahr, beleg, alphascheinPfad, "PDF", "ZLE_001");
        }

        /// <summary>
        /// Reads the whole file into memory and hands it to ElroZo.DocumentStore for the given
        /// year. The store's result gives the database name, which is resolved to its
        /// DokumentDBInfoNr, and the document Id.
        /// </summary>
        private void ImportDokument(DateTime dtNow, int Jahr, BelegPoco beleg, string belegDateiPfad, string dokTyp, string archiveObjectTyp)
        {
            var compressedBelegBytes = File.ReadAllBytes(belegDateiPfad);

            OblezaDokumentPoco heb = null;
            // An OblezaDokument is created and inserted only when an archive object type is given,
            // so TXT documents are stored without one.
            if (archiveObjectTyp != null)
            {
                heb = new OblezaDokumentPoco {ArchiveObjectTyp = archiveObjectTyp};
                _oblezaDokDao.Insert(heb);
            }
            var test = ElroZo.DocumentStore.AddToStore(compressedBelegBytes, Jahr, _dokDBInfoDao);

            // The document links the Beleg, the optional OblezaDokument, the type string and the
            // import time dtNow.
            var dok = new DokumentPoco
            {
                DokumentDBInfoNr = _dokDBInfoDao.FindOneByName(test.DokumentDB.Name).DokumentDBInfoNr,
                DokumentdatenId = test.DokumentId,
                Beleg = beleg,
                OblezaDokument = heb,
                Typ = dokTyp,
                Zeitpunkt = dtNow
            };
            _dokDao.Insert(dok);
        }

        /// <summary>
        /// Same reuse order as the Aktionen session: the first active session, then the first
        /// prepared one with a warning, else a new active session.
        /// </summary>
        private RueckstandSessionPoco GetRueckstandSessionForImport()
        {
            var user = _loginService.LoggedInUser;
            var rueckstandSessions = _rueckstandSessionDao.ReadAll(true);
            var active = rueckstandSessions.FirstOrDefault(s => s.Status == RueckstandSessionStatus.Aktiv);
            if (active != null)
            {
                return active;
            }

            var prepared = rueckstandSessions.FirstOrDefault(s => s.Status == RueckstandSessionStatus.Prepare);
            if (prepared != null)
            {
                _logger.LogWarning("Prepared Session wurde gefunden, die es nicht geben sollte.");
                return prepared;
            }
            
            var rueckstandSessionPoco = new RueckstandSessionPoco
            {
                Start = DateTime.Now,
                Status = RueckstandSessionStatus.Aktiv,
                Vertriebsweg = new VertriebswegPoco { Id = 0 },
                RekoLieferant = new ArchiveNodePoco
                {
                    Id = _archiveTreeModel.VertriebswegMappingDict[0]
                },
                AngelegtVon = user
            };
            _rueckstandSessionDao.Insert(rueckstandSessionPoco);

            return rueckstandSessionPoco;
        }

        public void ImportAddDirektlieferanten(IMemorySource memorySource)
        {
            // Passes the source's archive nodes and vendor configuration lists to the settings
            // service unchanged.
            _einstellungenService.ImportAddDirektlieferanten(
                memorySource.ArchiveNodePocos,
                memorySource.RekoLieferantConfigPocos,
                memorySource.RekoLieferantConfigNamePocos);
        }
    }
}
