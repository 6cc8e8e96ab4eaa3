/*
 * Creates supplier returns in the WaWi for the agendas that the return service selects for
 * automatic export, inside one repeatable-read transaction. The agendas arrive as bundles. The
 * automatic handler splits each bundle by whether an agenda refers to a recall and to an evidence
 * entry, and sends each group in a single ERP call. Per-return errors and failures of a whole call
 * become user-facing messages, logged under a reference. Every group is then marked as not
 * auto-processed and saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QUAVABEX.Collections;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.DataService.Modules.ERP;
using Obleza.DB;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Jobs;

[PeriodicJobWithPrecondition.SyncMustBeActiveErpAttribute]
[PeriodicJobWithPrecondition.IDFMustBeValidAttribute]
[PeriodicJobWithPrecondition.NotInNachtmodusAttribute]
[PeriodicJobWithPrecondition.KnownWawiSystemAttribute]
public class SyncRetourenPush : PeriodicJobOptionalWithPrecondition
{
    private readonly IRetoureService _retoureService;
    private readonly IAgendaDao _agendaDao;
    private readonly IErpService _erpService;
    private readonly ITransactionManagerSingleDS _txManager;

    public SyncRetourenPush(IRetoureService retoureService, IAgendaDao agendaDao, IErpService erpService, ITransactionManagerSingleDS txManager)
    {
        _retoureService = retoureService ?? throw new ArgumentNullException(nameof(retoureService));
        _agendaDao = agendaDao ?? throw new ArgumentNullException(nameof(agendaDao));
        _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
        _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
    }

    protected override SyncStatePoco.SyncTypeEnum? SyncType => null;

    protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
    {
        // Agenda updates of the whole run share this transaction; an exception reaching the catch
        // rolls it back and is rethrown.
        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
        try
        {
            var retourenToPush = _retoureService.FindRetourenToAutoExport();
            if (retourenToPush.Any())
            {
                // Only support for returns without charge is passed on; recall support is checked
                // per group in ExportRetourenAuto.
                var supported = _erpService.CreateLieferantenRetoureOhneEntgelt_IsSupported();
                ProcessDependingOnSupportedLevel(
                    supported,
                    Logger,
                    retourenToPush, 
                    ExportRetourenManually,
                    ExportRetourenAuto, 
                    "Anlegen der Retoure");
            }

            _txManager.CommitTransaction();
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Unerwarteter Fehler beim Exportieren oder Aktualisieren der Retouren.");
            _txManager.RollbackTransaction();
            throw;
        }

        return JobResult.CreateSuccess();
    }

    /// <summary>
    /// Flattens all bundles, switches each agenda to manual processing with the given error text
    /// and saves them in one batch. The flattening is enumerated twice, so the changes reach the
    /// update only if the source yields the same instances each time. Failures are only logged.
    /// </summary>
    private void ExportRetourenManually(IEnumerable<IEnumerable<AgendaPoco>> retourenToPush, string agendaError)
    {
        try
        {
            foreach (var agendaPoco in retourenToPush.SelectMany(x => x))
            {
                _retoureService.RetourenAgendaChangeToManual(agendaPoco);
                agendaPoco.Fehlermeldung = agendaError;
            }
            _agendaDao.Update(retourenToPush.SelectMany(x => x));
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Fehler beim Ändern der Retouren-Agenden auf manuell.");
        }
    }

    private void ExportRetourenAuto(IEnumerable<IEnumerable<AgendaPoco>> retourenToPush)
    {

        // A null exception gives an empty text; an ElementNotFoundException names the entity type
        // missing in the WaWi; anything else gets the ask-to-retry text.
        string GetUserErrMsg(Exception exception)
        {
            if (exception == null)
            {
                return "";
            }

            if (exception is ElementNotFoundException notFoundExc)
            {
                return $"Beim Anlegen der Retoure gab es einen Fehler: {notFoundExc.EntityTypeName} in der WaWi nicht gefunden.\nBitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in.";
            }

            return "Beim Anlegen der Retoure in der WaWi gab es einen Fehler, versuchen Sie es später erneut.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
        }


        var userName = EinstellungenService.GetEinstellungen().WawiUserId;

        // Example: a bundle with two agendas having only ZuRueckruf set and one having only
        // ZuEvidenz set yields two groupings, keys (true, false) and (false, true), each sent in
        // its own ERP call.
        foreach (var retoureBundle in retourenToPush.Select(a => a.GroupBy(x => (isRueckruf: x.ZuRueckruf != null, isEvidenz: x.ZuEvidenz != null))))
        {
            foreach (var grouping in retoureBundle)
            {
                try
                {
                    // A key with both flags equal is only logged; the grouping is still exported,
                    // with the recall flag deciding the call.
                    if (grouping.Key.isEvidenz == grouping.Key.isRueckruf)
                    {
                        Logger.LogError("Es gab Retouren wo isEvidenz und isRueckruf beides zu {0} ausgewertet wurde.", grouping.Key.isEvidenz);
                    }

                    // A recall grouping falls back to the return without charge unless the ERP
                    // reports recall support as Yes; all other groupings always use it.
                    var isRueckruf = false;
                    if (grouping.Key.isRueckruf)
                    {
                        var supported = _erpService.CreateLieferantenRetoureRueckruf_IsSupported();
                        isRueckruf = supported == OperationSupportedEnum.Yes;
                    }

                    // Retoures of the grouping absent from PksWithErrors count as created.
                    var pksWithErrors = isRueckruf 
                        ? _erpService.CreateLieferantenRetoureRueckruf(grouping.Select(ag => ag.ZuRetoure).ToList(), userName).PksWithErrors
                        : _erpService.CreateLieferantenRetoureOhneEntgelt(grouping.Select(ag => ag.ZuRetoure).ToList(), userName).PksWithErrors;

                    foreach (var group in grouping)
                    {
                        // An agenda counts as failed only when the found entry has a non-null
                        // Retoure matching its key.
                        var tuple = pksWithErrors.FirstOrDefault(x => x.Retoure.EqualsKey(group.ZuRetoure));
                        if (tuple.Retoure == null)
                        {
                            group.Fehlermeldung = null;
                        }
                        else
                        {
                            // A generated reference lets the log entry below be matched to this
                            // agenda.
                            if (group.Referenz == null)
                            {
                                group.Referenz = Guid.NewGuid().ToString();
                            }

                            Logger.LogError(tuple.Exception, "Fehler beim Erstellen der Retouren {0} in der WaWi. Die nachfolgende Exception wurde von der WaWi-Schnittstelle zurückgeliefert.", group.Referenz);
                            group.Fehlermeldung = GetUserErrMsg(tuple.Exception);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When the whole call throws, every agenda of the grouping fails. Those
                    // without a reference share one new GUID suffixed with their index from
                    // WithIndex, so the log line shows a common prefix; existing references are
                    // kept.
                    var refGenerated = Guid.NewGuid().ToString();

                    foreach (var (db, index) in grouping.Where(ag => ag.Referenz == null).WithIndex())
                    {
                        db.Referenz = refGenerated + $" - {index}";
                    }

                    Logger.LogError(ex, "Fehler beim Erstellen von Retouren in der WaWi. {0} sind betroffen, Referenzen der betroffen Retouren: {1}", grouping.Count(), string.Join(",", grouping.Select(a => a.Referenz).Distinct()));
                    var fehlermeldung = GetUserErrMsg(ex);

                    foreach (var db in grouping)
                    {
                        db.Fehlermeldung = fehlermeldung;
                    }
                }

                // write agenda
                foreach (var db in grouping)
                {
                    // Successful and failed agendas alike leave automatic processing; the Update
                    // sits outside the try, so a save error escapes the loops and rolls back the
                    // whole job.
                    db.Status = db.Status.ChangeToIsnotAutoProcessed();
                }

                _agendaDao.Update(grouping);
            }
        }
    }

    public override void Dispose()
    {
    }

    protected override (bool CanExecute, CannotExecuteReasonEnum Reason) CanExecuteUnchecked()
    {
        // Only support for returns without charge decides whether the job may run.
        var operationSupported = _erpService.CreateLieferantenRetoureOhneEntgelt_IsSupported();
        return CanExecuteConverter(operationSupported, Logger);
    }
}
