/*
 * Imports returns from the ERP system into the local store and creates one evidence record for
 * each imported return. ExecuteUnchecked asks the ERP for returns modified since the newest stored
 * processing date and keeps those created in the last seven days. Inside one RepeatableRead
 * transaction, it drops known returns, assigns the supplier found under SonstLiefGuid, inserts the
 * returns and evidences, and runs document matching. Any failure inside the transaction rolls back
 * and rethrows.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.DataService.Modules.ERP;
using Obleza.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace JALRINIX.DataService.Jobs
{
    [PeriodicJobWithPrecondition.SyncMustBeActiveErpAttribute]
    [PeriodicJobWithPrecondition.IDFMustBeValidAttribute]
    [PeriodicJobWithPrecondition.NotInNachtmodusAttribute]
    [PeriodicJobWithPrecondition.RequiresGHKennungAttribute]
    [PeriodicJobWithPrecondition.RechnungskontrolleMustBeActiveAttribute]
    public class SyncRetouren : PeriodicJobWithPrecondition
    {
        private readonly IRetoureDao _retoureDao;
        private readonly IErpService _erpService;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IEvidenzDao _evidenzDao;
        private readonly IEvidenzService _evidenzService;
        private readonly ISyncStateDao _syncStateDao;
        private readonly ILoginService _loginService;
        private readonly IEinstellungenService _einstellungenService;

        public SyncRetouren(
            IRetoureDao retoureDao,
            IErpService erpService,
            ITransactionManagerSingleDS txManager,
            IEvidenzDao evidenzDao,
            IEvidenzService evidenzService,
            ISyncStateDao syncStateDao,
            ILoginService loginService,
            IEinstellungenService einstellungenService)
        {
            // Every dependency is required; a null argument throws ArgumentNullException at
            // construction.
            _retoureDao = retoureDao ?? throw new ArgumentNullException(nameof(retoureDao));
            _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _evidenzDao = evidenzDao ?? throw new ArgumentNullException(nameof(evidenzDao));
            _evidenzService = evidenzService ?? throw new ArgumentNullException(nameof(evidenzService));
            _syncStateDao = syncStateDao ?? throw new ArgumentNullException(nameof(syncStateDao));
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
        }

        /// <summary>
        /// Reports EvidenzRetouren to the base class as this job's sync type.
        /// </summary>
        protected override SyncStatePoco.SyncTypeEnum? SyncType
        {
            get
            {
                return SyncStatePoco.SyncTypeEnum.EvidenzRetouren;
            }
        }

        protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
        {
            // The return value is discarded; only the call itself runs before the import.
            EinstellungenService.GetGHKennungToRekoLieferant(EinstellungenService.GetArchiveTreeModel(withConfigNames: false));

            var lastWawiBearbeitetAm = _retoureDao.FindNewestWawiBearbeitetAm();

            // Max ignores null, so with no stored returns the configured start date is used;
            // otherwise the later of the two dates wins. Example: newest stored 3 days ago and
            // start date 30 days ago gives 3 days ago.
            var importModifiedSince = new List<DateTime?>() { lastWawiBearbeitetAm, Einstellungen.StartDatum }.Max() ?? Einstellungen.StartDatum;

            var retouren = _erpService.GetRetourenModifiedSince(importModifiedSince);
            Logger.LogInformation("Importiere {0} Retouren seit {1}.", retouren.Count, importModifiedSince);

            // Applied after the ERP query, on the creation date and the machine clock rather than
            // the modification date, so older returns that were modified recently are dropped.
            var filterDate = DateTime.Today.AddDays(-7);
            retouren = retouren.Where(w => w.DatumErstellt >= filterDate).ToList();
            Logger.LogInformation("Verarbeite {0} Retouren ab {1}.", retouren.Count, filterDate);

            var wawiUser = _loginService.GetWawiUser();

            // The ERP call and the user lookup happen before the transaction, so only local reads
            // and writes run inside it.
            _txManager.BeginTransaction(System.Data.IsolationLevel.RepeatableRead);
            try
            {
                // Drops rows without a PZN and rows whose Vorgangsnummer and Positionsnummer pair
                // is already stored, with one lookup per row.
                var filteredList = retouren
                    .Where(r => r.PZN != 0)
                    .Where(r => _retoureDao.FindOneByVorgangsnummerAndPositionsnummer(r.Vorgangsnummer, r.Positionsnummer) == null)
                    .ToList();

                // Every imported return and its evidence get this same supplier.
                var sonstigerRekoLieferant = _einstellungenService.GetArchiveTreeModel(withConfigNames: false).GetRekoWithGuid(JALRINIX.Common.Services.Impl.ArchiveTreeService.SonstLiefGuid);

                foreach (var retoure in filteredList)
                {
                    retoure.RekoLieferant = sonstigerRekoLieferant;
                }

                //Wenn es noch keine Retouren gab, werden nur die noch nicht gutgeschriebenen importiert
                if (!lastWawiBearbeitetAm.HasValue)
                {
                    // lastWawiBearbeitetAm was read before this run's inserts, so this filter
                    // reflects the store as it was when the run began.
                    filteredList = filteredList.Where(r => !r.IstGutgeschrieben).ToList();
                }

                _retoureDao.Insert(filteredList);

                //Nur für importierte Retouren prüfen, ob neue Evidenzen angelegt werden müssen
                foreach (var retoure in filteredList)
                {
                    // The due date is the creation date plus EvidenzTage; with 14 days, a return
                    // created 2 days ago is due in 12 days.
                    var evidenz = new EvidenzPoco
                    {
                        Menge = retoure.Menge,
                        Art = EvidenzArt.EvidenzRetoure,
                        Datum = retoure.DatumErstellt,
                        Termin = retoure.DatumErstellt.AddDays(Einstellungen.EvidenzTage),
                        RekoLieferant = sonstigerRekoLieferant,
                        ZuRetoure = retoure,
                        AngelegtVon = wawiUser,
                    };
                    _evidenzDao.Insert(evidenz);
                }

                // Runs inside the same transaction, so its changes commit or roll back together
                // with the inserts.
                _evidenzService.PerformBelegMatching();

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Fehler beim Synchronisieren der Retouren");
                _txManager.RollbackTransaction();
                // Rethrowing lets the exception leave ExecuteUnchecked instead of returning a
                // failed JobResult.
                throw;
            }
            
            return JobResult.CreateSuccess();
        }

        /// <summary>
        /// Empty override, so nothing is released here for the injected services.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
