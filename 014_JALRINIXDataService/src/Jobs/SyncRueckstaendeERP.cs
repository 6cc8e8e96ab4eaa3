using QUAVABEX.Collections;
using QUAVABEX.Logging;
using JALRINIX.Common;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.DataService.Modules.ERP;
using JALRINIX.Contracts.ERP.Data;
using Microsoft.Extensions.Logging;
using Obleza.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using static JALRINIX.Common.Model.Poco.SyncStatePoco;

namespace JALRINIX.DataService.Jobs
{
    [PeriodicJobWithPrecondition.SyncMustBeActiveErp]
    [PeriodicJobWithPrecondition.IDFMustBeValid]
    [PeriodicJobWithPrecondition.NotInNachtmodus]
    [PeriodicJobWithPrecondition.RequiresGHKennung]
    public class SyncRueckstaendeERP : PeriodicJobOptionalWithPrecondition
    {
        private readonly IErpService _erpService;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly ISyncStateDao _syncStateDao;
        private readonly IRueckstandWaWiDao _rueckstandWaWiDao;
        private readonly IRueckstandKopfDao _rueckstandKopfDao;
        private readonly IRueckstandSessionDao _rueckstandSessionDao;
        private readonly IArtikelNachfrageDao _nachfrageDao;

        public SyncRueckstaendeERP(IErpService erpService, ITransactionManagerSingleDS txManager, ISyncStateDao syncStateDao, IRueckstandWaWiDao rueckstandWaWiDao, IRueckstandKopfDao rueckstandKopfDao, IRueckstandSessionDao rueckstandSessionDao, IArtikelNachfrageDao nachfrageDao)
        {
            _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _syncStateDao = syncStateDao ?? throw new ArgumentNullException(nameof(syncStateDao));
            _rueckstandWaWiDao = rueckstandWaWiDao ?? throw new ArgumentNullException(nameof(rueckstandWaWiDao));
            _rueckstandKopfDao = rueckstandKopfDao ?? throw new ArgumentNullException(nameof(rueckstandKopfDao));
            _rueckstandSessionDao = rueckstandSessionDao ?? throw new ArgumentNullException(nameof(rueckstandSessionDao));
            _nachfrageDao = nachfrageDao ?? throw new ArgumentNullException(nameof(nachfrageDao));
        }

        protected override SyncTypeEnum? SyncType => SyncTypeEnum.SyncRueckstaende;

        protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
        {
            // * materialize the pzns as a dictionary, where they are keys. This saves a lot of db access overhead while looking for 
            //   existing pzn entities
            // * hole alle rückstände (Wareneingänge)
            //   * für alle neuen prüfe ob es PZNs gibt, die schon im Filialsystem aus WaWi-Synchro oder manuellem Rückstand bekannt sind
            //     -> wenn ja (RueckstandKopfEntity holen, wir brauchen die ID): 
            //          schreibe den Rückstand auf die bestehende RueckstandKopfEntity
            //     -> wenn nein 
            //          erstelle neue RueckstandKopfEntity 
            //          und danach schreibe den Rückstand auf die neue RueckstandKopfEntity 
            Dictionary<string, RueckstandKopfPoco> pzns = new();

            var ghKennungToRekoLieferantId = EinstellungenService.GetGHKennungToRekoLieferant(EinstellungenService.GetArchiveTreeModel());
            var rückstände = _erpService.GetRueckstaende();

            var prepSessions = _rueckstandSessionDao.GetPreparedSessions().OrderByDescending(pso => pso.Start).ToList();

            RueckstandSessionPoco? prepSession;
            if (prepSessions.Any())
            {
                // The list is sorted by Start descending, so First() is the most recently started
                // prepared session.
                prepSession = prepSessions.First(); // if multiple prepared sessions exist, take the one the most recent one.
                if (prepSessions.Skip(1).Any())
                { // if there are more than one prepared sessions, perhaps the app crashed last time. there should be no more than one session at any given time
                    Logger.LogWarning("Mehr als eine prepared-Session gefunden.");
                }
            }
            else
            {
                Logger.LogError("Keine prepared-Session gefunden.");
                // Without a prepared session there is nowhere to file backorders, so the job fails
                // before the transaction is opened.
                throw new InvalidOperationException("Keine prepared-Session gefunden.");
            }

            // Köpfe with a blank PZN are skipped because they cannot be matched against position
            // PZNs.
            foreach (var pzn in _rueckstandKopfDao.FindByFKeyZuRueckstandSession(prepSession).Where(k => !string.IsNullOrWhiteSpace(k.PZN)))
            {
                // Add throws on a duplicate PZN, so two Kopf records with the same PZN in one
                // session make the job fail before anything is written.
                pzns.Add(pzn.PZN!, pzn);
            }

            // only rückstands for the current archive-node of this cash register
            rückstände = rückstände.Where(r => prepSession.RekoLieferant.EqualsKey(ghKennungToRekoLieferantId.GetValueOrDefault(r.GHKennung.Trim().ToUpperInvariant()))).ToList(); // ToUpperInvariant(), because in old wawis the GH-Kennung used to be lower case
            // Wareneingänge without positions would create nothing and are dropped.
            rückstände = rückstände.Where(r => r.Positionen.Any()).ToList();


            // All Kopf, nachfrage and backorder inserts run under one RepeatableRead transaction;
            // any exception rolls all of them back and is rethrown to the job runner.
            _txManager.BeginTransaction(System.Data.IsolationLevel.RepeatableRead);
            try
            {
                var list = new List<RueckstandWaWiPoco>();
                if (prepSession is not null)
                {
                    List<(RueckstandKopfPoco, ArtikelKeyDtoV1)> createdRückstandKöpfe = new();

                    foreach (var wareneingang in rückstände)
                    {

                        foreach (var pos in wareneingang.Positionen)
                        {
                            // Positions are matched to Köpfe by the PZN as a string, so the key
                            // must be built with ToString() the same way here, when creating a
                            // Kopf and when inserting the position.
                            if (!pzns.TryGetValue(pos.PZN.ToString(), out var rückstandKopf))
                            {
                                // note that we dont fill ZuLageradresseFKey because we have so little information from the reco.
                                rückstandKopf = new RueckstandKopfPoco()
                                {
                                    // the field ArtikelKey isnt filled. we dont have enough info about the artikel in the reco yet, but when we update the artikel with it soon after, then the ArtikelKey is filled.
                                    PZN = pos.PZN.ToString(),
                                    ZuRueckstandSession = prepSession,
                                };
                                // The Kopf is inserted before the positions are stored, so each
                                // RueckstandWaWiPoco refers to a persisted Kopf; all inserts share
                                // the transaction and vanish together on rollback.
                                _rueckstandKopfDao.Insert(rückstandKopf);
                                createdRückstandKöpfe.Add((rückstandKopf, new ArtikelKeyDtoV1() { PZN = pos.PZN }));
                                // Registering the new Kopf at once makes later positions with the
                                // same PZN, in this or another wareneingang, reuse it instead of
                                // inserting a second Kopf.
                                pzns.Add(rückstandKopf.PZN, rückstandKopf);
                            }

                            // ErpVorgangsnummer and Bestellnummer both take the Vorgangsnummer of
                            // the wareneingang.
                            list.Add(new RueckstandWaWiPoco()
                            {
                                Bezeichnung = pos.Bezeichnung,
                                PZN = pos.PZN.ToString(),
                                Menge = pos.Menge,
                                EntstandenAm = wareneingang.WawiBearbeitetAm,
                                Kopf = rückstandKopf,

                                ErpVorgangsnummer = wareneingang.Vorgangsnummer,
                                ErpPosNr = pos.PosNr,
                                Bestellnummer = wareneingang.Vorgangsnummer
                            });
                        }
                    }

                    // Nachfragen are only fetched for articles that got a new Kopf in this run;
                    // articles already known in the session are not queried again.
                    if (createdRückstandKöpfe.Any())
                    {
                        var nachfragenSupported = _erpService.OffeneArtikelNachfragenFor_IsSupported();
                        if (nachfragenSupported == OperationSupportedEnum.Yes)
                        { // say hello to the ERP-System
                            // start a query to the erp system for existing nachfragen
                            var offeneNachfragen = new List<ArtikelNachfragePoco>();
                            // A failing ERP query for nachfragen is only logged, so the backorders
                            // are still stored; the empty list then inserts no nachfragen.
                            try
                            {
                                // fetch all nachfragen that exist for the argument artikel from ERP
                                offeneNachfragen = _erpService.OffeneArtikelNachfragenFor(createdRückstandKöpfe.Select(k => k.Item2).ToList());
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex, "Fehler beim Abfragen der offenen Nachfragen aus dem ERP System.");
                            }


                            foreach (var nachfrage in offeneNachfragen)
                            {
                                // Every nachfrage was requested for a PZN of a newly created Kopf,
                                // which was added to pzns, so the lookup is expected to hit; a PZN
                                // returned by the ERP that is not among them would throw
                                // KeyNotFoundException and roll back the whole run.
                                var kopf = pzns[nachfrage.Kopf.PZN!];
                                nachfrage.Kopf = kopf;
                            }

                            _nachfrageDao.Insert(offeneNachfragen);
                        }
                        else
                        {
                            Logger.LogWarning($"Das Abfragen der Artikelnachfrage wird nicht unterstützt ({nachfragenSupported}).");
                        }
                    }

                    _rueckstandWaWiDao.Insert(list);
                }

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                _txManager.RollbackTransaction();
                Logger.LogError(ex, "Fehler beim Synchronisieren der Rückstände aus dem ERP-System");
                throw;
            }


            return JobResult.CreateSuccess();
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// The job can only run if the ERP reports support for fetching backorders.
        /// </summary>
        protected override (bool, CannotExecuteReasonEnum) CanExecuteUnchecked()
        {
            return CanExecuteConverter(_erpService.GetRueckstaende_IsSupported(), Logger);
        }
    }
}
