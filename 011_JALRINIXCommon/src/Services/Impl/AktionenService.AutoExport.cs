/*
 * Loads auto-processed "AktionenBestellen" agenda entries that refer to a contract position,
 * reloads those positions with their relations inside one repeatable-read transaction, and keeps
 * only the newest entry per PZN. Other members mark a session as expired, compute the stockpiling
 * quantity for a contract position using the active session's start and its alternative PZNs, and
 * list a session's product links. The transactional methods roll back and rethrow on any failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AktionenService : IAktionenService
    {
        public IEnumerable<AgendaPoco> FindAktionenToAutoExport()
        {
            List<AgendaPoco> agendaEintraege;
            Dictionary<KontraktPositionPoco, KontraktPositionPoco> kontraktPositionenWithPreis;

            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                agendaEintraege = _agendaDao
                    .FindAgendaEintraege()
                    .Where(a => (a.Art == AgendaArt.AktionenBestellen) && a.Status.IsAutoProcessed())
                    .Where(a => a.ZuKP != null)
                    .ToList();

                // Distinct with the key comparer fetches each contract position once, and the
                // dictionary uses the same comparer so entries holding different instances with
                // the same key find the loaded one.
                kontraktPositionenWithPreis =
                    _kontrakPositionDao.FindByKey(agendaEintraege
                            .Select(a => a.ZuKP)
                            .Distinct(KontraktPositionPoco.KeyEqComparer),
                        includeRelations: true)
                        .ToDictionary(x => x, x => x, KontraktPositionPoco.KeyEqComparer);
                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }

            // After commit, each entry's ZuKP is swapped for the instance loaded with relations;
            // the indexer throws KeyNotFoundException if FindByKey returned no position for a key.
            foreach (var agendaPoco in agendaEintraege)
            {
                agendaPoco.ZuKP = kontraktPositionenWithPreis[agendaPoco.ZuKP];
            }

            // Example: two entries whose positions share PZN 123, dated Monday and Tuesday, yield
            // only Tuesday's entry. Grouping is deferred until the result is enumerated.
            return agendaEintraege
                .GroupBy(a => a.ZuKP.PZN, (key, i) => i.OrderByDescending(e => e.Datum).First());
        }

        public void SetSessionAbgelaufen(AktionenSessionPoco sessionPoco)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                // Status and ErledigtAm are set on the passed object before Update, so after a
                // rollback the in-memory object still holds the new values.
                sessionPoco.Status = AktionenSessionStatus.Abgelaufen;
                sessionPoco.ErledigtAm = DateTime.Now;
                _aktionenSessionDao.Update(sessionPoco);
                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }
        private int GetAbsatzInBevorratungsZeitraum(KontraktPositionPoco kp, EinstellungenAktionenPoco ekfEinstellungen, ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik, ImmutableDictionary<int, (AktionenAlternativeInSessionPoco rootAlternativePzn, List<AktionenAlternativeInSessionPoco> passendeAlternativen)> alternativenDictionary)
        {
            return new PZNInfoEntry(kp.PZN, ekfEinstellungen, GetActiveSession().Start, absatzstatistik, 0, GetAlternativenPZNFor(kp.PZN, alternativenDictionary)).MengeBevorratung;
        }
        private ImmutableList<int> GetAlternativenPZNFor(int pzn, ImmutableDictionary<int, (AktionenAlternativeInSessionPoco rootAlternativePzn, List<AktionenAlternativeInSessionPoco> passendeAlternativen)> alternativenDictionary)
        {
            // Returns the alternatives without the PZN itself; a PZN with no dictionary entry gets
            // an empty list.
            if (alternativenDictionary.TryGetValue(pzn, out var passendeAlternativDaten))
            {
                return passendeAlternativDaten.passendeAlternativen
                    .Where(a => a.PZN != pzn)
                    .Select(a => a.PZN)
                    .ToImmutableList();
            }

            return ImmutableList<int>.Empty;
        }

        public List<AktionenProduktVerknuepfungPoco> GetProduktVerknuepfungen(AktionenSessionPoco session)
        {
            return _aktionenProduktVerknuepfungDao.FindByFKeyZuAktionenSession(session).ToList();
        }
    }
}
