/*
 * Manages return records that are linked to agenda entries. It creates them when an evidence or a
 * recall is created, removes them when an evidence is deleted, and prepares and exports batches to
 * the ERP through the sync service. Each database write runs inside a RepeatableRead transaction
 * on the shared transaction manager; on failure it rolls back and rethrows. The sync capability
 * reported for return exports or for credit notes decides whether a new agenda entry is flagged
 * for automatic or manual handling. The finder methods load agenda entries inside a transaction,
 * then replace their key-only references with fully loaded records once the transaction is
 * committed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using QUAVABEX.Collections;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Contracts.SyncService.Data;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl
{
  /// <summary>
  /// Holds no state of its own beyond the injected collaborators, so its public methods can be
  /// called in any order.
  /// </summary>
  public class RetoureService : IRetoureService
  {
    private readonly ILogger                _logger;
    /// <summary>
    /// Every transactional block in this class begins, commits or rolls back on this one manager,
    /// and none of those blocks nest.
    /// </summary>
    private readonly ITransactionManagerSingleDS    _txManager;
    private readonly IRetoureDao            _retoureDao;
    private readonly IAgendaDao             _agendaDao;
    private readonly IEvidenzDao            _evidenzDao;
    private readonly IEvidenzMatchDao       _evidenzMatchDao;
    private readonly IEinstellungenService      _einstellungenService;
    private readonly ISyncService             _syncService;
    private readonly ILoginService           _loginService;


    /// <summary>
    /// Every dependency is required; a null argument throws ArgumentNullException naming the
    /// parameter.
    /// </summary>
    public RetoureService(ILogger logger, ITransactionManagerSingleDS txManager, IRetoureDao retoureDao,
      IAgendaDao agendaDao,
      IEvidenzDao evidenzDao,
      IEvidenzMatchDao evidenzMatchDao,
      IEinstellungenService einstellungenService, 
      ISyncService syncService, ILoginService loginService)
    {
      _logger               = logger ?? throw new ArgumentNullException(nameof(logger));
      _txManager            = txManager ?? throw new ArgumentNullException(nameof(txManager));
      _retoureDao           = retoureDao ?? throw new ArgumentNullException(nameof(retoureDao));
      _agendaDao            = agendaDao ?? throw new ArgumentNullException(nameof(agendaDao));
      _evidenzDao           = evidenzDao ?? throw new ArgumentNullException(nameof(evidenzDao));
      _evidenzMatchDao      = evidenzMatchDao ?? throw new ArgumentNullException(nameof(evidenzMatchDao));
      _einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
      _syncService          = syncService ?? throw new ArgumentNullException(nameof(syncService));
      _loginService         = loginService ?? throw new ArgumentNullException(nameof(loginService));
    }


    #region Finder

    public RetourePoco FindOneByKey(RetourePoco retourePk)
    {
      return _retoureDao.FindOneByKey(retourePk, true);
    }


    #endregion


    #region Allgemein

    /// <summary>
    ///   <inheritdoc cref="IRetoureService.RetourenEvidenzPreCreateHook"/>
    /// </summary>
    public bool RetourenEvidenzPreCreateHook(EvidenzPoco evidenz)
    {
      // Answers false only for a credit-note evidence that already points to a return. Every other
      // evidence is accepted.
      if (evidenz.Art == EvidenzArt.Gutschrift && evidenz.ZuRetoure != null)
        return false;

      return true;
    }

    /// <summary>
    ///   <inheritdoc cref="IRetoureService.RetourenEvidenzCreatedHook"/>
    /// </summary>
    public void RetourenEvidenzCreatedHook(EvidenzPoco evidenz, AgendaPoco agenda)
    {
      // An evidence without a quantity or without a position PZN produces no return, and the
      // method returns without touching the database.
      if (!IsEvidenzForRetoureWithPZN(evidenz, out var pzn, out var menge))
        return;

      // The sync capability is queried before the transaction opens, so that call is not part of
      // the transaction.
      var retoureAction = GetRetoureAction();

      try
      {
        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

        EinstellungenPoco   einstellungen     = _einstellungenService.GetEinstellungen();
        ArchiveTreeModel    archiveTreeModel  = _einstellungenService.GetArchiveTreeModel(true);
        // Single throws if zero nodes or more than one node match the evidence's supplier. Because
        // this happens inside the try block, the transaction is rolled back.
        ArchiveNodePoco     archiveNode       = archiveTreeModel.RekoLiefNodes.Single(l => l.EqualsKey(evidenz.RekoLieferant));
        var zuArchiveNodeToListGHKennung      = _einstellungenService.GetRekoLieferantNodeIdToGHKennung(archiveTreeModel);

        // IDF falls back to the global webservice IDF when the node's customer id is null, empty
        // or whitespace. GHKennung takes the first identifier mapped to the supplier's node id, or
        // an empty string when there is none.
        var retourePoco = new RetourePoco
                          {
                            DatumErstellt = DateTime.Now,
                            IDF = string.IsNullOrWhiteSpace(archiveNode.RekoLieferantConfig?.WebserviceCustomerId) ? einstellungen.WebserviceIDF : archiveNode.RekoLieferantConfig?.WebserviceCustomerId,
                            GHKennung     = zuArchiveNodeToListGHKennung.GetValueOrDefault(evidenz.RekoLieferant.Id)?.FirstOrDefault() ?? "",
                            Menge         = menge,
                            PZN           = pzn,
                            RekoLieferant = evidenz.RekoLieferant
                          };

        // The return is stored before it is attached to the agenda, so the agenda row updated
        // below refers to a stored record.
        _retoureDao.InsertWithUniquePosNr(retourePoco);

        agenda.ZuRetoure = retourePoco;
        
        // The chosen action only changes status flags in memory; the update that follows persists
        // them together with ZuRetoure.
        retoureAction(agenda);

        _agendaDao.Update(agenda);

        _txManager.CommitTransaction();
      }
      catch
      {
        _txManager.RollbackTransaction();
        // The original exception reaches the caller after the rollback.
        throw;
      }
    }

    /// <summary>
    /// Maps the ERP capability for take-back returns to a status action. No or NotPossible leads to
    /// manual handling; Auto leads to automatic handling, and so does Unavailable. Any other value
    /// is logged and falls back to manual.
    /// </summary>
    private Action<AgendaPoco> GetRetoureAction()
    {
      var      rucknahmeRetoureExportStatus      = _syncService.GetVersionedCapsErpOrErpTypeCaps(SynchronizedEntityEnum.ErpRuecknahmeretoure);

      if (rucknahmeRetoureExportStatus.IsNoNotPossible())
        return RetourenEvidenzCreatedHook_Manual;
      if (rucknahmeRetoureExportStatus == SyncActionSupportEnum.Auto)
        return RetourenEvidenzCreatedHook_Auto;
      if (rucknahmeRetoureExportStatus.IsUnavailable())
        return RetourenEvidenzCreatedHook_Auto;

      _logger.LogUnhandledValue(rucknahmeRetoureExportStatus);
      return RetourenEvidenzCreatedHook_Manual;
    }


    /// <summary>
    /// Recall variant for a known supplier. IDF and GHKennung are copied straight from the
    /// supplier, and the return is attached to the agenda's archive node.
    /// </summary>
    public void RetourenRueckrufCreatedHook(RueckrufPoco rueckruf, AgendaPoco agenda, LieferantPoco lieferant)
    {
      var retoureAction = GetRetoureAction();

      try
      {
        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

        var retourePoco = new RetourePoco
                          {
                            DatumErstellt = DateTime.Now,
                            
                            IDF           = lieferant.IDF,
                            GHKennung     = lieferant.GHKennung,
                            Menge         = rueckruf.Retourenmenge,
                            PZN           = rueckruf.PZN.Value,
                            RekoLieferant = agenda.ArchiveNode
                          };
        _retoureDao.InsertWithUniquePosNr(retourePoco);

        agenda.ZuRetoure = retourePoco;
        
        retoureAction(agenda);

        _agendaDao.Update(agenda);

        _txManager.CommitTransaction();
      }
      catch
      {
        _txManager.RollbackTransaction();
        throw;
      }
    }

    /// <summary>
    /// Recall variant for a supplier known only by name. The return gets no IDF or GHKennung, and
    /// the agenda is always switched to manual handling, whatever the sync capability says.
    /// </summary>
    public void RetourenRueckrufCreatedHook(RueckrufPoco rueckruf, AgendaPoco agenda, string lieferant)
    {
      try
      {
        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

        var einstellungen = _einstellungenService.GetEinstellungen();

        var retourePoco = new RetourePoco
                          {
                            DatumErstellt = DateTime.Now,

                            Menge         = rueckruf.Retourenmenge,
                            PZN           = rueckruf.PZN.Value,
                            LieferantenName = lieferant,
                            RekoLieferant = agenda.ArchiveNode
                          };
        _retoureDao.InsertWithUniquePosNr(retourePoco);

        agenda.ZuRetoure = retourePoco;
        
        RetourenAgendaChangeToManual(agenda);

        _agendaDao.Update(agenda);

        _txManager.CommitTransaction();
      }
      catch
      {
        _txManager.RollbackTransaction();
        throw;
      }
    }

    private void RetourenEvidenzCreatedHook_Manual(AgendaPoco agenda)
    {
      RetourenAgendaChangeToManual(agenda);
    }

    /// <summary>
    /// Sets all four "can" flags but marks the entry as not yet auto-processed, so it is eligible
    /// for automatic handling without having been handled.
    /// </summary>
    private void RetourenEvidenzCreatedHook_Auto(AgendaPoco agenda)
    {
      agenda.Status = AgendaStatusExtensions.ChangeToIsnotAutoProcessed(AgendaStatusExtensions.ChangeToCanBeAutoProcessed(AgendaStatusExtensions.ChangeToCanExecuteAction(AgendaStatusExtensions.ChangeToCanGenerallyExecuteAction(agenda.Status))));
    }

    /// <summary>
    /// Clears both auto-processing flags. Entries of type Retoure keep their action flags. Any
    /// other type, for example RetoureAnlegen, also loses the ability to execute actions at all.
    /// </summary>
    public void RetourenAgendaChangeToManual(AgendaPoco agenda)
    {
      agenda.Status = AgendaStatusExtensions.ChangeToIsnotAutoProcessed(AgendaStatusExtensions.ChangeToCannotBeAutoProcessed(agenda.Status));

      if (agenda.Art != AgendaArt.Retoure)
        agenda.Status = AgendaStatusExtensions.ChangeToCannotGenerallyExecuteAction(AgendaStatusExtensions.ChangeToCannotExecuteAction(agenda.Status));
    }

    /// <summary>
    ///   <inheritdoc cref="IRetoureService.RetourenEvidenzDeletedHook"/>
    /// </summary>
    public bool RetourenEvidenzDeletedHook(EvidenzPoco evidenz, AgendaPoco agenda)
    {
      // Runs its own transaction; with a null agenda it commits an empty transaction.
      void OnlySetDeletedStatus(AgendaPoco ag)
      {
        try
        {
          _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

          if (ag != null)
          {
            ag.Status = AgendaStatusExtensions.ChangeToDeleted(ag.Status);
            _agendaDao.Update(ag);
          }

          _txManager.CommitTransaction();
        }
        catch
        {
          _txManager.RollbackTransaction();
          throw;
        }
      }

      // Without a linked return there is nothing to undo.
      if (agenda.ZuRetoure == null)
        return true;

      if (agenda.Status.IsDeleted())
        return false;

      // A closed entry keeps its return; only the agenda entry is flagged deleted.
      if (agenda.Status.IsClosed())
      {
        OnlySetDeletedStatus(agenda);
        return false;
      }

      // An auto-processed entry is handled like a closed one: the return stays and the entry is
      // only flagged deleted.
      if (agenda.Status.IsAutoProcessed())
      {
        OnlySetDeletedStatus(agenda);
        return false;
      }

      try
      {
        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

        // The reference is kept before it is cleared. The agenda is updated first, so it no longer
        // points to the return when the return is deleted.
        var retoure   = agenda.ZuRetoure;
        agenda.ZuRetoure = null;
        _agendaDao.Update(agenda);

        _retoureDao.Delete(retoure);

        _txManager.CommitTransaction();
        return true;
      }
      catch
      {
        _txManager.RollbackTransaction();
        throw;
      }
    }
    #endregion

    #region Export

    /// <summary>
    /// Fills the out values even when it returns false, using 0 and -1 as defaults. Example: Menge
    /// 3 with position PZN 1234 gives true, pzn 1234 and menge 3; a null Menge gives false and
    /// menge 0.
    /// </summary>
    private bool IsEvidenzForRetoureWithPZN(EvidenzPoco evidenz, out int pzn, out decimal menge)
    {
      menge = evidenz.Menge ?? 0;
      pzn   = evidenz.ZuPosition?.PZN ?? -1;
      return (evidenz.Menge != null && evidenz.ZuPosition?.PZN != null);
    }

    /// <summary>
    /// The sync service rejects the batch with the given message if any entry lacks a return. After
    /// an automatic export, the callback stamps every exported return with one shared group
    /// identifier.
    /// </summary>
    public Task<ImmutableList<AgendaPoco>> ExportRetoureToErp(IEnumerable<AgendaPoco> retourePositionen, UserPoco userToSetErledigtVon)
    {
      return _syncService.ExportAgenda(
        retourePositionen.ToList(),
        userToSetErledigtVon,
        x => x.ZuRetoure == null,
        "Mindestens ein Agendaeintrag hat keine Retoure gesetzt.",
        SynchronizedEntityEnum.ErpRuecknahmeretoure,
        "Retoure kann nicht automatisch exportiert werden.",
        (autoExport) =>
        {
          // The loaded retouren are updated in bulk after their number is set.
          var retouren = _retoureDao.FindByKey(autoExport.Select(x => x.ZuRetoure), true);

          // A fresh identifier is made per export batch, so all returns exported together share
          // the same ExterneNummer, which FindRetourenToAutoExport later groups by.
          var interneRetourenGruppe = $"JALRINIX-{Guid.NewGuid()}";

          foreach (var retourePoco in retouren)
          {
            retourePoco.ExterneNummer = interneRetourenGruppe;
          }
          _retoureDao.Update(retouren);
          });
    }

    /// <summary>
    /// Returns RetoureAnlegen entries that are auto-processed and have a return, grouped by the
    /// external number of their return.
    /// </summary>
    public IEnumerable<IEnumerable<AgendaPoco>> FindRetourenToAutoExport()
    {
      List<AgendaPoco>                   agendaPocos;
      Dictionary<RetourePoco, RetourePoco> dbRetourePocos;

      try
      {
        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

        agendaPocos =
          (from a in _agendaDao.FindAgendaEintraege(false)
             where a.Art == AgendaArt.RetoureAnlegen && a.Status.IsAutoProcessed()
             where a.ZuRetoure != null
           select a).ToList();
      
        // Distinct by key loads each return once, even when several entries share it. The key
        // comparer lets key-only instances look up the loaded records.
        dbRetourePocos = _retoureDao
                            .FindByKey(agendaPocos.Select(a => a.ZuRetoure).Distinct(RetourePoco.KeyEqComparer), true)
                               .ToDictionary(x => x, x => x, RetourePoco.KeyEqComparer);

        _txManager.CommitTransaction();
      }
      catch
      {
        _txManager.RollbackTransaction();
        throw;
      }


      // Ersetzen der ZuRetoure durch die vollständig geladenen Daten
      foreach (var agendaPoco in agendaPocos)
      {
        // The dictionary indexer throws KeyNotFoundException if a referenced return was not found
        // in the database.
        agendaPoco.ZuRetoure = dbRetourePocos[agendaPoco.ZuRetoure];
      }

      return
        from a in agendaPocos
          // Grund ist die Anlage von verschiedenen externen Rücknahmern, die einen Identifier in der ExterneRuecknahmeretourenNr haben
          // dieser Identifier ist auf Wunsch der Wawi in der ExternenNummer der Exportierten Retoure besser aufgehoben
          // deswegen muss diese Splittung nun auf der ExternenNummer geschehen.
        group a by a.ZuRetoure.ExterneNummer ?? "";
    }

    #region Retourenbox Gutschreiben

    /// <summary>
    /// Returns null whenever no agenda entry is due; otherwise it inserts and returns the new
    /// entry.
    /// </summary>
    public AgendaPoco CreateAgendaeintragForRetoureGutschreiben(EvidenzPoco evidenz, UserPoco agendaAngelegtVon)
    {
      // Anhand der implementierten Preconditions ergeben sich völlig logisch folgende Verhaltensweisen
      if (evidenz.ZuRetoure == null || evidenz.Art != EvidenzArt.Gutschrift)
        return null;
      // A fully loaded return is needed because the task text below reads Menge, Bezeichnung, PZN
      // and LieferantenName from it.
      if(evidenz.ZuRetoure.IsKeyOnly)
        throw new ArgumentException("Wenn die Evidenz eine Retoure in ZuRetoure hat, dann muss diese auch vollständig geladen sein.", nameof(evidenz));
      if (evidenz.IstFolgeevidenz)
        // Begründung: Nicht jede Folgeevidenz mit Art = Gutschrift und ZuRetoure gesetzt bekommt einen Agendaeintrag.
        // Nur diejenige Folgeevidenz, die auch die Retoure abschließt, bekommt einen Agendaeintrag.
        return null;
      // An existing RetoureGutschreiben entry for the same return prevents a second one.
      if (_agendaDao.FindByFKeyZuRetoure(evidenz.ZuRetoure, false).Any(ag => ag.Art == AgendaArt.RetoureGutschreiben))
        // wäre aktuell bei doppelter Zuordnung der Fall, wird jedoch nicht mehr geschehen, bei korrekter Implementierung ;)
        return null;

      void CreatedHookManual(AgendaPoco ag)
      {
        ag.Status = AgendaStatusExtensions.ChangeToIsnotAutoProcessed(AgendaStatusExtensions.ChangeToCannotBeAutoProcessed(AgendaStatusExtensions.ChangeToCannotExecuteAction(AgendaStatusExtensions.ChangeToCannotGenerallyExecuteAction(ag.Status))));
      }

      void CreatedHookAuto(AgendaPoco ag)
      {
        ag.Status = AgendaStatusExtensions.ChangeToIsnotAutoProcessed(AgendaStatusExtensions.ChangeToCanBeAutoProcessed(AgendaStatusExtensions.ChangeToCanExecuteAction(AgendaStatusExtensions.ChangeToCanGenerallyExecuteAction(ag.Status))));
      }

      // F0 prints the quantity without decimals, so 2.0 becomes "2".
      var agendaText = $@"Kennzeichnen Sie die Retoure über {evidenz.ZuRetoure.Menge.ToString("F0")}x '{evidenz.ZuRetoure.Bezeichnung}' PZN {evidenz.ZuRetoure.PZN} an {evidenz.ZuRetoure.LieferantenName} in der WaWi als gutgeschrieben.";

      // Termin lies AgendaTage days after the creation time, taken from the current settings.
      var agendaPoco = new AgendaPoco
                       {
                         ArchiveNode   = evidenz.RekoLieferant,
                         Aufgabe       = agendaText,
                         Art           = AgendaArt.RetoureGutschreiben,
                         AngelegtVon   = agendaAngelegtVon,
                         ZuRetoure     = evidenz.ZuRetoure,
                         ZuEvidenz     = evidenz,
                         Datum         = DateTime.Now,
                         Termin        = DateTime.Now.AddDays(_einstellungenService.GetEinstellungen().AgendaTage)
                       };

      var createdHookManualDelegate =
        _syncService.GetVersionedCapsErpOrErpTypeCaps(SynchronizedEntityEnum.ErpGutschrift);

      switch (createdHookManualDelegate)
      {
        // When the credit-note sync has failed, the entry is created already closed and deleted,
        // and it is marked as done by the WaWi user at its creation time.
        case SyncActionSupportEnum.Failed:
          agendaPoco.Status = AgendaStatusExtensions.ChangeToDeleted(AgendaStatusExtensions.ChangeToClosed(agendaPoco.Status));
          
          agendaPoco.ErledigtVon = _loginService.GetWawiUser();
          agendaPoco.ErledigtAm = agendaPoco.Datum;
          break;
        default:
        {
          // Uses the same mapping as GetRetoureAction, applied to the credit-note capability.
          if (createdHookManualDelegate.IsNoNotPossible())
          {
            CreatedHookManual(agendaPoco);
          }
          else if (createdHookManualDelegate == SyncActionSupportEnum.Auto)
          {
            CreatedHookAuto(agendaPoco);
          }
          else if (createdHookManualDelegate.IsUnavailable())
          {
            CreatedHookAuto(agendaPoco);
          }
          else
          {
            _logger.LogUnhandledValue(createdHookManualDelegate);
            CreatedHookManual(agendaPoco);
          }

          break;
        }
      }

      // The entry is inserted with whatever status the switch produced.
      _agendaDao.Insert(agendaPoco);

      return agendaPoco;
    }

    /// <summary>
    /// Entries without a return or without an evidence make the sync service reject the batch. No
    /// callback runs after export.
    /// </summary>
    public Task<ImmutableList<AgendaPoco>> ExportRetoureGutschreibenToErp(IReadOnlyCollection<AgendaPoco> retourePositionen, UserPoco userToSetErledigtVon)
    {
      return _syncService.ExportAgenda(
        retourePositionen.ToList(),
        userToSetErledigtVon,
        x => x.ZuRetoure == null || x.ZuEvidenz == null,
        "Mindestens ein Agendaeintrag hat keine Retoure oder keine Evidenz gesetzt.",
        SynchronizedEntityEnum.ErpGutschrift,
        "Retoure kann nicht automatisch gutgeschrieben werden.",
        null);
    }

    /// <summary>
    /// Returns auto-processed RetoureGutschreiben entries, each paired with its accepted evidence
    /// match, or with null when its evidence is not yet settled.
    /// </summary>
    public List<(AgendaPoco, EvidenzMatchPoco)> FindRetourenToAutoGutschreiben()
    {
      var dbEvidenzMatches = new Dictionary<EvidenzPoco, EvidenzMatchPoco>();
      List<AgendaPoco>                     agendaPocos;
      Dictionary<RetourePoco, RetourePoco>  dbRetourePocos;
      Dictionary<EvidenzPoco, EvidenzPoco>  dbEvidenzPocos;

      try
      {
        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
        
        agendaPocos =
          (from a in _agendaDao.FindAgendaEintraege(false)
           where a.Art == AgendaArt.RetoureGutschreiben && a.Status.IsAutoProcessed()
           where a.ZuRetoure != null && a.ZuEvidenz != null
           select a).ToList();

        dbEvidenzPocos = _evidenzDao
          .FindByKey(agendaPocos.Select(a => a.ZuEvidenz).Distinct(EvidenzPoco.KeyEqComparer), true)
          .ToDictionary(x => x, x => x, EvidenzPoco.KeyEqComparer);

        // Every loaded evidence must be a credit note linked to a return. Otherwise this throws,
        // listing the offending keys, and the transaction is rolled back.
        if (dbEvidenzPocos.Keys.Any(e => e.ZuRetoure == null || e.Art != EvidenzArt.Gutschrift))
        {
          throw new Exception($@"Mindestens eine Evidenz ist ungültig, da entweder ZuRetoure nicht gesetzt ist oder es sich nicht um eine Gutschrift handelt. PKs von illegalen Evidenzen: {string.Join(", ", dbEvidenzPocos.Keys.Where(e => e.ZuRetoure == null || e.Art != EvidenzArt.Gutschrift))}");
        }

        // Begründung: Diese werden animiert und können auch vom User auf dem Server gelöscht/bearebitet werden
        foreach (var evidenz in dbEvidenzPocos.Keys.Where(ev => ev.ErledigtDurch != null || ev.ErledigtDurchEvidenz != null))
        {
          // Single throws if a settled evidence has no accepted match or has more than one.
          dbEvidenzMatches[evidenz] = _evidenzMatchDao.FindMatchesEager(evidenz).Single(m => m.Status == EvidenzMatchStatus.Akzeptiert);
        }

        // The dictionary uses the key comparer so that the agenda's key-only references can be
        // resolved below.
        dbRetourePocos = _retoureDao
                            .FindByKey(agendaPocos.Select(a => a.ZuRetoure), true)
                               .ToDictionary(x => x, x => x, RetourePoco.KeyEqComparer);

        _txManager.CommitTransaction();
      }
      catch
      {
        _txManager.RollbackTransaction();
        throw;
      }


      // Ersetzen der ZuRetoure durch die vollständig geladenen Daten
      foreach (var agendaPoco in agendaPocos)
      {
        // Both references are swapped for the fully loaded records. The indexer throws if either
        // one was not loaded.
        agendaPoco.ZuRetoure = dbRetourePocos[agendaPoco.ZuRetoure];
        agendaPoco.ZuEvidenz = dbEvidenzPocos[agendaPoco.ZuEvidenz];
      }
      
      // GetValueOrDefault yields null for evidences that were not settled, because no match was
      // loaded for them.
      return agendaPocos.Select(ag => (ag, dbEvidenzMatches.GetValueOrDefault(ag.ZuEvidenz))).ToList();
    }

    #endregion

    #endregion
  }
}
