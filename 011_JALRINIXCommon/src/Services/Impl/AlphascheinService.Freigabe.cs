using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Extensions.Logging;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AlphascheinService : IAlphascheinService
    {

        private void ExplicitErwartetePosToImplied(AlphascheinPositionPoco alphaPos)
        {
            var matches = _alphascheinMatchDao.FindByFKeyAlphascheinPosition(alphaPos);
            // An expected position without matches is treated as an error rather than silently
            // deleted.
            if (matches.Count == 0)
                throw new Exception("Keine Matches für erwartete Alphascheinposition gefunden!");
            foreach (var match in matches)
            {
                #region FreigabeBemerkung
                // put fb to we position
                if (!string.IsNullOrWhiteSpace(alphaPos.FreigabeBemerkung))
                {
                    var wePos = _wareneingangPositionDao.FindOneByKey(match.WareneingangPosition, true);
                    // An existing remark on the goods receipt position is kept, and the expected
                    // position's remark is lost, as logged below.
                    if (string.IsNullOrWhiteSpace(wePos.FreigabeBemerkung))
                    {
                        wePos.FreigabeBemerkung = alphaPos.FreigabeBemerkung;
                        _wareneingangPositionDao.Update(wePos);
                    }
                    else
                    {
                        _logger.LogDebug("Erwartete AlphascheinPosition {alphaPos} wird entfernt und die WareneingangsPosition hat bereits eine FreigabeBemerkung, daher geht die AlphascheinPosition FreigabeBemerkung verloren.", alphaPos);
                    }
                }
                #endregion FreigabeBemerkung
                // wechsel match zu sonstigen position
                if ((match.Art & AlphascheinMatchArt.DisplayBelow) == 0)
                {
                    match.Alphaschein = alphaPos.Kopf;
                    match.AlphascheinPosition = null;
                }
                else
                    match.AlphascheinPosition = _alphascheinPositionDao.FindByFKeyKopf(alphaPos.Kopf).Single(p => p.PosNr == alphaPos.PosNr && !p.IstErwarteteAlphaPos);
                _alphascheinMatchDao.Update(match);
            }
            // Matches are redirected before deletion so none still point at the removed position.
            _alphascheinPositionDao.Delete(alphaPos);
            // Id 0 marks the object as no longer stored; IsEmptyAlphascheinPosition treats Id <= 0
            // as empty.
            alphaPos.Id = 0;
        }

        #region IEqualityComparer Empty Checks 

        public bool IsEmptyAlphaschein(AlphascheinPoco alpha)
        {
            // Null or empty Belegnummer counts as empty; whitespace does not.
            if (String.IsNullOrEmpty(alpha.Belegnummer))
                return true;
            return false;
        }

        public bool IsEmptyAlphascheinPosition(AlphascheinPositionPoco position)
        {
            if (position.Id <= 0)
                return true;
            return false;
        }

        #endregion IEqualityComparer Empty Checks

        #region Freigabe

        /// <summary>
        /// Gebe alle Alphascheine frei
        /// </summary>
        /// <param name="pocos">Liste von Alphascheinen. Entweder Sonstiger Lieferschein oder Rechnung</param>
        public void SammelFreigeben(IEnumerable<AlphascheinPoco> pocos, UserPoco user, ref MatchingRequiredInfo matchInfo)
        {
            // One release number is drawn for the whole batch so all notes released together share
            // it and can later be revoked as a group.
            int nextNr = _alphascheinDao.GetNextFreigegebenNummer(); // alle bei einem freigeben
            DateTime dateTime = DateTime.Now;
            var archiveTree = _einstellungenService.GetArchiveTreeModel();
            var sonstigeNode = archiveTree.GetRekoWithGuid(ArchiveTreeService.SonstLiefGuid);
            // Supplier names are collected only for "other" delivery notes filed under the
            // sonstige archive node; duplicates and blank names are dropped and the list is
            // sorted, e.g. "B","A","B" gives "A","B".
            var distinctLF = pocos
                .Where(x => x.RekoLieferant.EqualsKey(sonstigeNode) && x.Typ == AlphascheinTyp.Manual && !String.IsNullOrWhiteSpace(x.LieferantenName))
                .Select(x => x.LieferantenName).Distinct().OrderBy(x => x).ToList();

            foreach (var poco in pocos)
                UpdateFreigabe(poco, dateTime, user, nextNr, distinctLF, ref matchInfo);
        }

        /// <summary>
        /// Gebe einen einzelnen Alphaschein frei
        /// </summary>
        /// <param name="alphaschein">Der Alphaschein der Freigegeben werden soll</param>
        public AlphascheinPoco Freigeben(AlphascheinPoco alphaschein, UserPoco user, ref MatchingRequiredInfo matchInfo)
        {
            // A single release gets no batch number and no supplier list, unlike SammelFreigeben.
            return UpdateFreigabe(alphaschein, DateTime.Now, user, default(int?), default(List<string>), ref matchInfo);
        }

        /// <summary>
        /// Freigabe der Positionen für den offenen Verkehr
        /// 1. Mache Positionen in Liste alle Freigeben
        /// </summary>
        /// <param name="alphascheinPosList">Die Positionen, welche freigegeben werden sollen</param>
        /// <param name="autoFreigegeben">alle Alphascheine welche am Ende der Transaktion vollständig freigegeben sind</param>
        public IEnumerable<AlphascheinPositionPoco> Freigeben(IEnumerable<AlphascheinPositionPoco> alphascheinPosList, UserPoco user, out IEnumerable<AlphascheinPoco> autoFreigegeben, ref MatchingRequiredInfo matchInfo)
        {
            DateTime dateTime = DateTime.Now;
            var autoFreigegebene = new List<AlphascheinPoco>();
            try
            {
                // RepeatableRead keeps the positions and matches read for the auto-release checks
                // stable until commit.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                IEnumerable<AlphascheinPositionPoco> posList = UpdateFreigabe(alphascheinPosList, dateTime, user);
                #region Je nach Lieferschein ob Auto Freigabe oder nicht

                //alphaschein vollständig freigegeben
                foreach (AlphascheinPoco alphaschein in _alphascheinDao.FindByKeyFast(alphascheinPosList.Select(ap => ap.Kopf).Distinct(AlphascheinPoco.KeyEqComparer)))
                {
                    alphaschein.AlphascheinPositionen = _alphascheinPositionDao.FindByFKeyKopf(alphaschein).ToList();
                    // "Other" delivery notes are never auto-released here, even when all their
                    // positions are released.
                    if (alphaschein.Typ != AlphascheinTyp.Manual)
                    {
                        // prüfe alle pos vorhanden und alle pos freigegeben
                        if (alphaschein.AlphascheinPositionen.All(ap => ap.FreigegebenAm.HasValue))
                        {
                            // prüfe nur alle angezeigten matches bearbeitet
                            if (_alphascheinMatchDao.FindByFKeyAlphaschein(alphaschein).All(m => m.WareneingangPosition == null || m.AlphascheinPosition != null
                            /*ist implizit bzw. auf angezeigter position*/))
                            {
                                // prüfe kein Match der angezeigten Positionen wird darunter angezeigt
                                if (alphaschein.AlphascheinPositionen
                                    .Where(p => !p.IstErwarteteAlphaPos)
                                    .SelectMany(p => _alphascheinMatchDao.FindByFKeyAlphascheinPosition(p))
                                    .ToList()
                                    .All(m => (m.Art & AlphascheinMatchArt.DisplayBelow) == 0))
                                {
                                    // Runs inside the same transaction, so an error here also
                                    // undoes the position releases above.
                                    UpdateFreigabe(alphaschein, dateTime, user, default, default, ref matchInfo);
                                    autoFreigegebene.Add(alphaschein);
                                }
                            }
                        }
                    }
                }


                #endregion Je nach Lieferschein ob Auto Freigabe oder nicht
                _txManager.CommitTransaction();
                autoFreigegeben = autoFreigegebene;
                return posList;
            }
            catch
            {
                //Hier müssen wir die Exception auffangen um sicher zu stellen, dass die Transaktion beendet wird. Die Exception wird danach wieder geworfen.
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Hebe den Freigabestatus eines Alphascheins auf.
        /// </summary>
        public AlphascheinPoco FreigabeAufheben(AlphascheinPoco alphaschein, ref MatchingRequiredInfo matchInfo)
        {
            // keine einzelne tl/sl Behandlung
            return UpdateFreigabe(alphaschein, null, null, null, null, ref matchInfo);
        }

        /// <summary>
        /// Hebe die Freigabe der Lieferscheine auf. Zusammenhängende Tageslieferscheine und Rechnungen
        /// werden in einer gemeinsamen Transaktion ebenfalls aufgehoben.
        /// </summary>
        public ISet<AlphascheinPoco> FreigabeAufheben(ICollection<AlphascheinPoco> lieferscheine, ref MatchingRequiredInfo matchInfo)
        {
            var (alphas, tls, rn, sls) = FindZusammenhaengendeBelegeFreigabeAufheben(lieferscheine, true);
            bool mitAbhaengigen = tls.Any() || rn.Any() || sls.Any();
            try
            {
                if (mitAbhaengigen)
                {
                    _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                }
                //während der Schleife soll nicht geändert werden
                ISet<AlphascheinPoco> alphaList = new HashSet<AlphascheinPoco>();
                alphaList.UnionWith(alphas);
                // Released notes are grouped by their shared release number so a batch is revoked
                // together; unreleased notes get the note itself as second key, so each forms its
                // own group.
                var grpsByNr = alphaList.GroupBy(x => (x.FreigegebenNummer, x.FreigegebenNummer.HasValue ? null : x));
                foreach (var grp in grpsByNr)
                {
                    //Für jede Freigabennummer bzw. die im Batch zusammenhängend sind starten wir eine einzelne Transaktion
                    try
                    {
                        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                        foreach (var alpha in grp)
                        {
                            // Passing null for date, user, number and supplier list is what clears
                            // the release instead of setting it.
                            UpdateFreigabe(alpha, null, null, null, null, ref matchInfo);
                        }
                        _txManager.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        _txManager.RollbackTransaction();
                        throw;
                    }
                }
                if (mitAbhaengigen)
                {
                    // Dependent daily notes, collective notes and invoices are revoked only after
                    // all notes succeeded; a failure in any of them rolls back the outer
                    // transaction, including the note revocations.
                    _tageslieferscheinService.Value.FreigabeAufheben(tls, ref matchInfo);
                    _tageslieferscheinService.Value.FreigabeAufheben(sls, ref matchInfo);
                    _rechnungService.Value.FreigabeAufheben(rn.Cast<IRechnungPoco>().ToArray(), ref matchInfo);
                    _txManager.CommitTransaction();
                }
                return alphaList;
            }
            catch (Exception)
            {
                //Hier müssen wir die Exception auffangen um sicher zu stellen, dass die Transaktion beendet wird. Die Exception wird danach wieder geworfen.
                if (mitAbhaengigen)
                {
                    _txManager.RollbackTransaction();
                }
                throw;
            }
        }


        /// <summary>
        /// Hebe die Freigabe der Positionen auf und anschließend die Freigabe des zugehörigen,
        /// freigegebenen Lieferscheins. Positionen unterschiedlicher Lieferscheinköpfe werden nicht unterstützt.
        /// </summary>
        /// <param name="positionen">Die Positionen, deren Freigabe aufgehoben werden soll</param>
        public ISet<AlphascheinPoco> FreigabeAufheben(ICollection<AlphascheinPositionPoco> positionen, ref MatchingRequiredInfo matchInfo)
        {
            // Empty input returns early without opening a transaction.
            if (!positionen.Any())
                return new HashSet<AlphascheinPoco>();
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                var koepfe = positionen.Select(x => x.Kopf).Distinct(AlphascheinPoco.KeyEqComparer).ToArray();
                // Only positions of one note head are accepted; the check runs inside the
                // transaction so the rollback path still ends it.
                if (koepfe.Length > 1)
                    throw new NotSupportedException("Das Aufheben von unterschiedlichen Lieferscheinköpfen über die Positionen wird nicht unterstützt.");
                //freigabe der pos löschen
                UpdateFreigabe(positionen, null, null);
                var lfs = new List<AlphascheinPoco>();
                // Only heads still released are passed on; revoking them also reaches their
                // dependent notes and invoices.
                var freigegebeneLfs = _alphascheinDao.FindByKey(koepfe, true).Where(l => l.FreigegebenAm.HasValue);
                lfs.AddRange(_alphascheinDao.FindEager(freigegebeneLfs.ToArray(), erwartetePosInsertAt));
                // This nested call may open its own transactions inside the one begun above; all
                // are committed or rolled back with it.
                var alphaList = FreigabeAufheben(lfs, ref matchInfo);
                _txManager.CommitTransaction();
                return alphaList;
            }
            catch
            {
                //Hier müssen wir die Exception auffangen um sicher zu stellen, dass die Transaktion beendet wird. Die Exception wird danach wieder geworfen.
                _txManager.RollbackTransaction();
                throw;
            }
        }
        #endregion Freigabe

    }
}
