/*
 * Credits returns in the WaWi for the agendas that the return service selects for automatic
 * crediting, all inside one repeatable-read transaction. ExecuteUnchecked fetches those agendas
 * with their optional evidence matches. When there are any, it passes the ERP support level, a
 * manual handler and an automatic handler to ProcessDependingOnSupportedLevel. The automatic
 * handler calls the ERP once per return, stores a user-facing error on failure, and saves each
 * agenda as not auto-processed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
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
public class SyncRetourenGutschreibenPush : PeriodicJobOptionalWithPrecondition
{
    private readonly IRetoureService _retoureService;
    private readonly IAgendaDao _agendaDao;
    private readonly IErpService _erpService;
    private readonly ITransactionManagerSingleDS _txManager;

    public SyncRetourenGutschreibenPush(IRetoureService retoureService, IAgendaDao agendaDao, IErpService erpService, ITransactionManagerSingleDS txManager)
    {
        _retoureService = retoureService ?? throw new ArgumentNullException(nameof(retoureService));
        _agendaDao = agendaDao ?? throw new ArgumentNullException(nameof(agendaDao));
        _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
        _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
    }

    protected override SyncStatePoco.SyncTypeEnum? SyncType => null;

    protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
    {
        // Reading the candidates and all agenda updates share this transaction; any exception that
        // reaches the catch below rolls it back and is rethrown, so the run is reported as failed
        // rather than half-saved.
        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
        try
        {
            var retourenToPush = _retoureService.FindRetourenToAutoGutschreiben();
            // With no candidates the ERP support level is never queried and the empty transaction
            // is simply committed.
            if (retourenToPush.Any())
            {
                var supported = _erpService.SetRetourenPositionAsGutgeschrieben_IsSupported();
                // Which handler runs for the returned support level is left to
                // ProcessDependingOnSupportedLevel; the last argument names the operation.
                ProcessDependingOnSupportedLevel(
                    supported,
                    Logger,
                    retourenToPush,
                    ExportRetourenManually,
                    ExportRetourenAuto,
                    "Gutschreiben der Retoure");
            }

            _txManager.CommitTransaction();
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Unerwarteter Fehler beim Gutschreiben der Retouren.");
            _txManager.RollbackTransaction();
            throw;
        }

        return JobResult.CreateSuccess();
    }

    /// <summary>
    /// Switches every agenda to manual processing, stores the given error text on each and saves
    /// all of them in one batch update. Any exception is only logged, so ExecuteUnchecked still
    /// commits afterwards.
    /// </summary>
    private void ExportRetourenManually(List<(AgendaPoco AgendaPoco, EvidenzMatchPoco? Match)> retourenToPush, string agendaError)
    {
        try
        {
            foreach (var agendaPoco in retourenToPush.Select(x => x.AgendaPoco))
            {
                _retoureService.RetourenAgendaChangeToManual(agendaPoco);
                agendaPoco.Fehlermeldung = agendaError;
            }
            _agendaDao.Update(retourenToPush.Select(x => x.AgendaPoco));
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Fehler beim Ändern der Retoure-Gutschreiben-Agenden auf manuell.");
        }
    }

    private void ExportRetourenAuto(List<(AgendaPoco AgendaPoco, EvidenzMatchPoco? Match)> retourenToPush)
    {
        // The ERP user id is read once and used for every return in the list.
        var userName = EinstellungenService.GetEinstellungen().WawiUserId;

        foreach (var retourenTuple in retourenToPush)
        {
            try
            {
                // Without a match or without its position, the value falls back to 0 and the
                // document number to null, and the ERP call is still made.
                var bruttoWert = retourenTuple.Match?.AlphascheinPosition?.NettoWert ?? 0;
                var belegnr = retourenTuple.Match?.AlphascheinPosition?.Kopf.Belegnummer;
                _erpService.SetRetourenPositionAsGutgeschrieben(retourenTuple.AgendaPoco.ZuRetoure, userName, belegnr, bruttoWert);
                // Success clears any error text the agenda carried before.
                retourenTuple.AgendaPoco.Fehlermeldung = null;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Fehler beim Gutschreiben der Retouren in der WaWi mit Id {0}.", retourenTuple.AgendaPoco.Id);
                // A missing ERP element yields a text naming the missing entity type; every other
                // exception, data-modification errors included, yields the same ask-to-retry text.
                var fehlermeldung = e switch
                {
                    ElementNotFoundException notFoundExc => $"Beim Gutschreiben der Retoure gab es einen Fehler: {notFoundExc.EntityTypeName} in der WaWi nicht gefunden.\nBitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in.",
                    DataModificationException => "Beim Gutschreiben der Retoure in der WaWi gab es einen Fehler, versuchen Sie es später erneut.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.",
                    _ => "Beim Gutschreiben der Retoure in der WaWi gab es einen Fehler, versuchen Sie es später erneut.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in."
                };

                retourenTuple.AgendaPoco.Fehlermeldung = fehlermeldung;
            }

            // Runs after success and failure alike. The Update is outside the try, so a save error
            // aborts the loop and rolls back the whole job.
            retourenTuple.AgendaPoco.Status = retourenTuple.AgendaPoco.Status.ChangeToIsnotAutoProcessed();
            _agendaDao.Update(retourenTuple.AgendaPoco);
        }
    }

    public override void Dispose()
    {
    }

    protected override (bool CanExecute, CannotExecuteReasonEnum Reason) CanExecuteUnchecked()
    {
        // Uses the same support query as ExecuteUnchecked; CanExecuteConverter turns it into the
        // flag and reason.
        var operationSupported = _erpService.SetRetourenPositionAsGutgeschrieben_IsSupported();
        return CanExecuteConverter(operationSupported, Logger);
    }
}
