/*
 * Provides the service operations for recall records: it lists them, marks them done or not done,
 * and turns a return quantity into an agenda task. List reads go straight to the recall DAO. The
 * marking, single-update and agenda insert/update paths each run between a begin and a commit on
 * the shared transaction manager, and they roll back and rethrow on any exception. RetoureFor
 * loads the open agenda entry and the batch rows for a recall, then deletes, creates or updates
 * that entry and calls the return service hook. Two static helpers build the task text.
 */
using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model.DAO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JALRINIX.Common.Services.Impl.AlphascheinServiceDetail;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace JALRINIX.Common.Services.Impl
{
    public class RueckrufService : IRueckrufService
    {
        private readonly IRueckrufDao _rueckrufDao;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IAgendaDao _agendaDao;
        private readonly IRetoureService _retoureService;
        private readonly IRueckrufChargeDao _rueckrufChargeDao;
        private readonly IEinstellungenService _einstellungenService;
        private readonly ILogger _logger;

        public RueckrufService(ILogger logger, IRueckrufDao rueckrufDao,
            ITransactionManagerSingleDS txManager, IRetoureService retoureService,
            IAgendaDao agendaDao, IRueckrufChargeDao rueckrufChargeDao,
            IEinstellungenService einstellungenService)
        {
            _logger = logger;
            _rueckrufDao = rueckrufDao;
            _txManager = txManager;
            _agendaDao = agendaDao;
            _retoureService = retoureService;
            _rueckrufChargeDao = rueckrufChargeDao;
            _einstellungenService = einstellungenService;
        }

        /// <summary>
        /// Merges the date-filtered list with the current recalls. A filtered entry is dropped when
        /// a current entry is key-equal to it under KeyEqComparer, so the current version wins.
        /// Example: filtered {A, B} and current {B', C}, where B' has B's key, give {A, B', C},
        /// sorted by Artikel.
        /// </summary>
        public List<RueckrufPoco> FindAktuelleUnionFiltered(DateTime? von, DateTime? bis)
        {
            var list = _rueckrufDao.FindFiltered(null, von, bis);

            var aktuelle = _rueckrufDao.FindAktuelle();

            var aktuelleSet = new HashSet<RueckrufPoco>(aktuelle, RueckrufPoco.KeyEqComparer);
            return list.Where(x => !aktuelleSet.Contains(x)).Concat(aktuelle).OrderBy(x=>x.Artikel).ToList();
        }
        public List<RueckrufPoco> FindAktuelle()
        {
            return _rueckrufDao.FindAktuelle();
        }

        public List<RueckrufPoco> FindFiltered(DateTime? von, DateTime? bis)
        {
            return _rueckrufDao.FindFiltered(null, von, bis);
        }

        /// <summary>
        /// Sets both completion fields and updates the record without opening a transaction, so
        /// callers must already have begun one.
        /// </summary>
        private void UpdateErledigtStatus(RueckrufPoco poco, DateTime? now, UserPoco user)
        {
            poco.ErledigtDurch = user;
            poco.ErledigtAm = now;

            _rueckrufDao.Update(poco);
        }

        public void RueckrufErledigen(IEnumerable<RueckrufPoco> rueckrufe, DateTime? now, UserPoco user)
        {
            // Only records that lack a completion date or a completing user are touched, so
            // records already fully done keep their original stamp. ToList fixes the selection
            // before the transaction starts.
            var ofnrs = rueckrufe.Where(rr => rr.ErledigtAm == null || rr.ErledigtDurch == null).ToList();

            try
            {
                _txManager.BeginTransaction();
                foreach (var poco in ofnrs)
                {
                    UpdateErledigtStatus(poco, now, user);
                }
                _txManager.CommitTransaction();
            }
            catch
            {
                // Rolling back before rethrowing means no record from this batch stays updated,
                // and the caller still sees the original exception.
                _txManager.RollbackTransaction();
                throw;
            }
        }

        public void RueckrufAufheben(IEnumerable<RueckrufPoco> rueckrufe)
        {
            // Any record with either completion field set is reset, because passing null for both
            // clears date and user.
            var ofnrs = rueckrufe.Where(rr => rr.ErledigtAm != null || rr.ErledigtDurch != null).ToList();

            try
            {
                _txManager.BeginTransaction();
                foreach (var poco in ofnrs)
                {
                    UpdateErledigtStatus(poco, null, null);
                }
                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        public void UpdateRueckruf(RueckrufPoco poco)
        {
            try
            {
                _txManager.BeginTransaction();
                _rueckrufDao.Update(poco);
                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        public void RetoureFor(RueckrufPoco rueckruf, int menge, LieferantPoco lieferant, UserPoco angelegtDurch)
        {
            // Only the first agenda entry with an open status counts. If every linked entry is
            // closed, the nonzero path below creates a new one.
            var agenda = _agendaDao.FindByFKeyZuRueckruf(rueckruf).Where(a => a.Status.IsOpen()).FirstOrDefault();

            var chargen = _rueckrufChargeDao.FindByFKeyKopf(rueckruf).ToList();

            // A supplier with both GHKennung and IDF blank counts as having no supplier. This
            // picks the hook overload that receives only the supplier name rather than the whole
            // supplier object.
            bool ohneLieferant = string.IsNullOrWhiteSpace(lieferant.GHKennung) && string.IsNullOrWhiteSpace(lieferant.IDF);
            var finder = new LieferantenFinder(_logger, _einstellungenService); 

            // A zero quantity cancels the return. It deletes the open agenda entry, if there is
            // one, and blanks the name on the passed supplier object. With no open entry, nothing
            // changes.
            if (menge == 0)
            {
                if (menge == 0 && agenda != null)
                {
                    lieferant.LieferantName = "";
                    _agendaDao.Delete(agenda);
                }
            }
            else if (menge != 0 || rueckruf.RetoureAnLieferant != lieferant.LieferantName)
            {
                if (agenda == null)
                {
                    // The archive node comes from the finder, using the supplier's GH id and name
                    // under the tree node with GhGuid. The entry is stamped with the local current
                    // time and is built before the transaction begins.
                    var neueAgenda = new AgendaPoco()
                    {
                        ArchiveNode = finder.FindLieferantFor(lieferant.GHKennung, lieferant.LieferantName, _einstellungenService.GetArchiveTreeModel(false).GetNodeWithGuid(ArchiveTreeService.GhGuid)),
                        ZuRueckruf = rueckruf,
                        Aufgabe = BuildAgendaAufgabe(menge, rueckruf, lieferant, chargen),
                        Art = AgendaArt.RetoureAnlegen,
                        AngelegtVon = angelegtDurch,
                        Datum = DateTime.Now
                    };
                    try
                    {
                        _txManager.BeginTransaction();
                        _agendaDao.Insert(neueAgenda);
                        if (ohneLieferant)
                        {
                            _retoureService.RetourenRueckrufCreatedHook(rueckruf, neueAgenda, lieferant.LieferantName);
                        }
                        else
                        {
                            _retoureService.RetourenRueckrufCreatedHook(rueckruf, neueAgenda, lieferant);
                        }
                        _txManager.CommitTransaction();
                    }
                    catch
                    {
                        _txManager.RollbackTransaction();
                        throw;
                    }
                }
                else
                {
                    // An existing entry gets its task text rebuilt and is reassigned to the
                    // current user, instead of a second entry being created.
                    agenda.Aufgabe = BuildAgendaAufgabe(menge, rueckruf, lieferant, chargen);
                    try
                    {
                        _txManager.BeginTransaction();
                        agenda.AngelegtVon = angelegtDurch;
                        _agendaDao.Update(agenda);
                        if (ohneLieferant)
                        {
                            _retoureService.RetourenRueckrufCreatedHook(rueckruf, agenda, lieferant.LieferantName);
                        }
                        else
                        {
                            _retoureService.RetourenRueckrufCreatedHook(rueckruf, agenda, lieferant);
                        }
                        _txManager.CommitTransaction();
                    }
                    catch
                    {
                        _txManager.RollbackTransaction();
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Example: menge 3, Artikel "X", batches A and B, PZN 123 and supplier "L" give "Retoure
        /// aus Rückruf über 3x X (Charge A, B), PZN 123 an L in der WaWi anlegen."
        /// </summary>
        private static string BuildAgendaAufgabe(int menge, RueckrufPoco rueckruf, LieferantPoco lieferant, List<RueckrufChargePoco> chargen)
        {
            var s = "Retoure aus Rückruf über ";
            s += menge.ToString() + "x ";
            s += rueckruf.Artikel + " ";

            // The batch list is only built when there are batches, because BuildChargenString
            // calls Last(), which throws on an empty list.
            if (chargen.Count > 0) 
            {
                s += BuildChargenString(chargen);
            }

            s += rueckruf.PZN != null ? ("PZN " + rueckruf.PZN.ToString()) : "";

            s +=  " an " + lieferant.LieferantName;
            s += " in der WaWi anlegen.";

            return s;
        }

        /// <summary>
        /// Every batch except the last is followed by ", ". The last batch is found by reference
        /// comparison and closes the parenthesis, and the trailing ", " separates the list from the
        /// PZN part.
        /// </summary>
        private static string BuildChargenString(List<RueckrufChargePoco> chargen)
        {
            var last = chargen.Last();
            var s = "(Charge ";

            foreach (var charge in chargen) 
            {
                if (charge != last)
                {
                    s += charge.Bezeichnung + ", ";
                }
                else
                {
                    s += charge.Bezeichnung + "), ";
                }

            }

            return s;
        }
    }
}
