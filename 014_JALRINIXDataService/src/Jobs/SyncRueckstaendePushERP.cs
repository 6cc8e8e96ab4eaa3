/*
 * Runs a periodic job that sends backlog agenda entries ("Rückstände") to the ERP system and
 * records the outcome on each entry. ExecuteUnchecked opens one repeatable-read transaction, loads
 * the entries due for automatic export, and picks a handler path depending on what the ERP service
 * reports as supported. ExportAuto sends entries in groups, either as new orders or as updates to
 * existing ones, then stores error text, a reference and a changed status per group. The manual
 * handlers only switch entries to manual processing. Everything commits together, or rolls back
 * and rethrows on an unhandled failure.
 */
using QUAVABEX.Collections;
using JALRINIX.Clients.ERP;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using IRueckstandServiceData = JALRINIX.Common.Services.IRueckstandServiceData;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.DataService.Modules.ERP;
using Obleza.DB;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;

namespace JALRINIX.DataService.Jobs
{
    /// <summary>
    /// Exportiert bzw. aktualisiert Rückstände in der WaWi
    /// </summary>
    [PeriodicJobWithPrecondition.IDFMustBeValid]
    [PeriodicJobWithPrecondition.RequiresGHKennung]
    [PeriodicJobWithPrecondition.SyncMustBeActiveErp]
    [PeriodicJobWithPrecondition.NotInNachtmodus]
    public class SyncRueckstaendePushERP : PeriodicJobOptionalWithPrecondition
    {
        private readonly IErpService _erpService;

        /// <summary>
        /// A single transaction spans the whole run, so all agenda updates written by the handlers
        /// commit or roll back together.
        /// </summary>
        private readonly ITransactionManagerSingleDS _txManager;

        private readonly IRueckstandService _rueckstandService;

        private readonly IAgendaDao _agendaDao;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException at
        /// construction.
        /// </summary>
        public SyncRueckstaendePushERP(IErpService erpService, ITransactionManagerSingleDS txManager, IRueckstandService rueckstandService, IAgendaDao agendaDao)
        {
            _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _rueckstandService = rueckstandService ?? throw new ArgumentNullException(nameof(rueckstandService));
            _agendaDao = agendaDao ?? throw new ArgumentNullException(nameof(agendaDao));
        }

        /// <summary>
        /// Null means the job is not tied to any sync type.
        /// </summary>
        protected override SyncStatePoco.SyncTypeEnum? SyncType => null;

        protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
        {
            // Begins before the entries are read so that reading and writing back happen within
            // one transaction.
            _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
            try
            {
                var rueckstaende = _rueckstandService.FindToAutoExport();
                // With nothing to create or update, no ERP support query is made and the empty
                // transaction is simply committed.
                if (rueckstaende.RueckstaendeUpdate.Any() || rueckstaende.RueckstaendeCreateOrder.Any())
                {
                    var createOrderSupport = _erpService.UpdateRueckstandCreateOrder_IsSupported();
                    var updateOrderSupport = _erpService.UpdateRueckstand_IsSupported();

                    // This branch is taken when creating orders is not supported by this kind of
                    // ERP but updating is. The two lists are then split: updates go through a call
                    // that passes Yes, with ExportManuallyWithoutError in the slot the other calls
                    // use for ExportAuto and a throwing delegate in the ExportManually slot.
                    // Create-order entries are handled on their own with the real support level.
                    if (createOrderSupport == OperationSupportedEnum.No_NotByThisKind && _erpService.UpdateRueckstand_IsSupported() != OperationSupportedEnum.No_NotByThisKind)
                    {
                        ProcessDependingOnSupportedLevel(OperationSupportedEnum.Yes, Logger, new IRueckstandServiceData.ToAutoExport(ImmutableList.Create<ImmutableList<AgendaPoco>>(), rueckstaende.RueckstaendeUpdate), (_, __) => { throw new NotSupportedException(); }, ExportManuallyWithoutError, "Aktualisieren der Rückstände");
                        ProcessDependingOnSupportedLevel(createOrderSupport, Logger, new IRueckstandServiceData.ToAutoExport(rueckstaende.RueckstaendeCreateOrder, ImmutableList.Create<ImmutableList<AgendaPoco>>()), ExportManually, ExportAuto, "Aktualisieren der offenen Lieferungen");
                    }
                    else
                    {
                        // Otherwise both lists go together through one call at the create-order
                        // support level.
                        ProcessDependingOnSupportedLevel(createOrderSupport, Logger, rueckstaende, ExportManually, ExportAuto, "Aktualisieren der offenen Lieferungen");
                    }
                }
                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Fehler beim Exportieren oder Aktualisieren der Rückstände");
                _txManager.RollbackTransaction();
                throw;
            }
            return JobResult.CreateSuccess();
        }

        /// <summary>
        /// Switches every entry in both lists to manual ERP handling and saves them, leaving their
        /// error messages as they are. Failures are logged and swallowed, so the surrounding
        /// transaction still commits.
        /// </summary>
        private void ExportManuallyWithoutError(IRueckstandServiceData.ToAutoExport rueckstaendeToExport)
        {
            try
            {
                // A lazy query over both lists; it is enumerated once by the loop and again by the
                // DAO update.
                var toUpdate = rueckstaendeToExport.RueckstaendeUpdate.SelectMany(x => x).Concat(rueckstaendeToExport.RueckstaendeCreateOrder.SelectMany(x => x));
                foreach (var r in toUpdate)
                {
                    _rueckstandService.AgendaErpChangeToManual(r);
                }
                _agendaDao.Update(toUpdate);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Fehler beim Ändern der Rückstand-Agenden auf manuell.");
            }
        }

        /// <summary>
        /// Same as ExportManuallyWithoutError, but also stores the given error text on each entry
        /// before saving. Exceptions are likewise logged, not rethrown.
        /// </summary>
        private void ExportManually(IRueckstandServiceData.ToAutoExport rueckstaendeToExport, string agendaError)
        {
            try
            {
                var toUpdate = rueckstaendeToExport.RueckstaendeUpdate.SelectMany(x => x).Concat(rueckstaendeToExport.RueckstaendeCreateOrder.SelectMany(x => x));
                foreach (var r in toUpdate)
                {
                    _rueckstandService.AgendaErpChangeToManual(r);
                    r.Fehlermeldung = agendaError;
                }
                _agendaDao.Update(toUpdate);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Fehler beim Ändern der Rückstand-Agenden auf manuell.");
            }
        }

        /// <summary>
        /// Loads settings and the supplier-to-GH-code map once, then exports create-order entries
        /// first and update entries second. The two lists run separately, so a failure in one does
        /// not stop the other.
        /// </summary>
        private void ExportAuto(IRueckstandServiceData.ToAutoExport rueckstaendeToExport)
        {
            var einstellungen = EinstellungenService.GetEinstellungen();
            var rekoLief2GHK = EinstellungenService.GetRekoLieferantNodeIdToGHKennung(EinstellungenService.GetArchiveTreeModel(false));
            // Runs the action once per group. In batch mode all groups are merged into one, for
            // example [[a,b],[c]] becomes [[a,b,c]] and is sent in a single call. Each group is
            // processed on its own, so one failing group does not stop the rest.
            void ExportWithFunctionValidation(bool isBatchModeRequired, ImmutableList<ImmutableList<AgendaPoco>> rueckstaende, Action<IImmutableList<AgendaPoco>> action)
            {
                ImmutableList<ImmutableList<AgendaPoco>> toBeExportedRueckstaende;
                // The emptiness check keeps batch mode from producing a single empty group, which
                // would otherwise still trigger the action.
                if (isBatchModeRequired && !rueckstaende.IsEmpty)
                {
                    toBeExportedRueckstaende = ImmutableList.Create<ImmutableList<AgendaPoco>>(rueckstaende.SelectMany(x => x).ToImmutableList());
                }
                else
                {
                    toBeExportedRueckstaende = rueckstaende;
                }
                foreach (var l in toBeExportedRueckstaende)
                {
                    try
                    {
                        action.Invoke(l);
                        foreach (var r in l)
                        {
                            // On success any earlier error message is cleared, including on
                            // entries the action filtered out as invalid and never sent.
                            r.Fehlermeldung = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // One new GUID is shared by the whole failed group, so the log line can
                        // name it. Entries that already have a reference keep it.
                        var referenz = Guid.NewGuid().ToString();
                        foreach (var r in l)
                        {
                            if (r.Referenz == null)
                                r.Referenz = referenz;
                        }
                        var lockedException = ex as ElementLockedException;
                        Logger.LogError(ex, "Fehler beim Aktualisieren von Rückständen in der WaWi. {0} sind betroffen, Referenzen der betroffen Agendas: {1}{2}", l.Count(), string.Join(",", l.Select(a => a.Referenz).Distinct()), lockedException != null ? $" Vorgang war durch {lockedException.Benutzer} auf {lockedException.Arbeitsplatz} gesperrt." : "");
                        string errorMessageAgenda;
                        // Turns the exception type into a message for users. Not-found names the
                        // missing entity type. Locked with a business lock and a known workstation
                        // names that workstation. Everything else gets a generic retry message.
                        if (ex is ElementNotFoundException enfe)
                        {
                            errorMessageAgenda = $"Beim Aktualisieren von offenen Lieferungen gab es einen Fehler: {enfe.EntityTypeName} in der WaWi nicht gefunden.\nBitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in.";
                        }
                        else if (ex is DataModificationException)
                        {
                            errorMessageAgenda = "Beim Aktualisieren von offenen Lieferungen in der WaWi gab es einen Fehler, versuchen Sie es später erneut.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
                        }
                        else if (ex is ElementLockedException ele)
                        {
                            if (ele.BusinessLock && !string.IsNullOrWhiteSpace(ele.Arbeitsplatz))
                            {
                                errorMessageAgenda = $"Das Aktualisieren der offenen Lieferung war nicht möglich, da die Bestellung auf Arbeitsplatz {ele.Arbeitsplatz} dies verhindert hat. Bitte schließen Sie die Bestellung.";
                            }
                            else
                            {
                                errorMessageAgenda = "Das Aktualisieren von offenen Lieferungen war nicht möglich, da die Liste der offenen Lieferungen gesperrt war. Bitte schließen Sie die Bestellung.";
                            }
                        }
                        else
                        {
                            errorMessageAgenda = "Beim Aktualisieren von offenen Lieferungen in der WaWi gab es einen Fehler, versuchen Sie es später erneut.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
                        }
                        foreach (var r in l)
                        {
                            r.Fehlermeldung = errorMessageAgenda;
                        }
                    }
                    // This runs whether the action succeeded or failed, so every group is saved
                    // with a changed status and is not picked up again as auto-processed.
                    foreach (var r in l)
                    {
                        r.Status = AgendaStatusExtensions.ChangeToIsnotAutoProcessed(r.Status);
                    }
                    _agendaDao.Update(l);
                }
            }

            // Builds order DTOs only from entries that have a reorder header, a reorder quantity
            // and a PZN that parses as an int. The others are logged and left out of the request.
            void ExportAuto_CreateOrder(IImmutableList<AgendaPoco> rueckstaende)
            {
                var (validPZNRNachbestellen, invalidPZNRNachbestellen) = rueckstaende.SplitBy(x => x.ZuRueckstandNachbestellen != null && x.ZuRueckstandNachbestellen.MengeNachbestellen.HasValue && int.TryParse(x.ZuRueckstandNachbestellen.PZN, out var _));
                foreach(var err in invalidPZNRNachbestellen)
                {
                    if (err.ZuRueckstandNachbestellen == null)
                    {
                        Logger.LogError($"Agenda mit Id {err.Id} hat keine ZuRueckstandNachbestellen gesetzt.");
                        continue;
                    }
                    // Both checks run independently, so an entry lacking quantity and valid PZN
                    // gets two log lines.
                    if (!err.ZuRueckstandNachbestellen.MengeNachbestellen.HasValue)
                        Logger.LogError($"Rückstand-Kopf mit Id {err.ZuRueckstandNachbestellen.Id} hat keine MengeNachbestellen.");
                    if (!int.TryParse(err.ZuRueckstandNachbestellen.PZN, out var _))
                        Logger.LogError($"Rückstand-Kopf mit Id {err.ZuRueckstandNachbestellen.Id} hat keine verarbeitbare PZN, diese ist '{err.ZuRueckstandNachbestellen.PZN}'.");
                }
                // The PZN is parsed as an int, so "01234567" becomes 1234567. The GH code is the
                // first one mapped to the session's supplier node id, or an empty string if there
                // is none.
                var rueckstaendeDTO = validPZNRNachbestellen.Select(x => x.ZuRueckstandNachbestellen).Select(r => new RueckstandEntryDtoV1
                {
                    Lieferant = new LieferantDtoV1() { IDF = einstellungen.WebserviceIDF, GHKennung = DictionaryTools.GetValueOrDefault(rekoLief2GHK, r.ZuRueckstandSession.RekoLieferant.Id)?.FirstOrDefault() ?? "" },
                    PZN = int.Parse(r.PZN), Menge = (int)r.MengeNachbestellen.Value
                }).ToList();

                // The valid agenda entries are passed alongside the DTOs.
                _erpService.CreateOrderForRueckstand(
                    rueckstaendeDTO,
                    validPZNRNachbestellen.ToList(),
                    einstellungen.WawiUserId,
                    "HD Offene Lieferungen");
            }


            // Like ExportAuto_CreateOrder, but validates the processed quantity and the PZN of the
            // position's header. A missing header makes the parse fail, so such entries count as
            // invalid.
            void ExportAuto_UpdateOrder(IImmutableList<AgendaPoco> rueckstaende)
            {
                var (validToUpdate, invalidPZNRBearbeitet) = rueckstaende.SplitBy(x => x.ZuRueckstandWaWi != null && x.ZuRueckstandWaWi.MengeBearbeitet.HasValue && int.TryParse(x.ZuRueckstandWaWi.Kopf?.PZN, out var _));
                foreach (var err in invalidPZNRBearbeitet)
                {
                    if (err.ZuRueckstandWaWi == null)
                    {
                        Logger.LogError($"Agenda mit Id {err.Id} hat keine ZuRueckstandWaWi gesetzt.");
                        continue;
                    }
                    if (!err.ZuRueckstandWaWi.MengeBearbeitet.HasValue)
                        Logger.LogError($"Rückstand-Pos mit Id {err.ZuRueckstandWaWi.Id} hat keine MengeNachbestellen.");
                    if (!int.TryParse(err.ZuRueckstandWaWi.Kopf?.PZN, out var _))
                        Logger.LogError($"Rückstand-Pos mit Id {err.ZuRueckstandWaWi.Id} hat keine verarbeitbare PZN, diese ist '{err.ZuRueckstandWaWi.Kopf?.PZN}'.");
                }

                // Adds the ERP transaction number and position number so the update targets the
                // existing order line.
                var rueckstaendeDTO = validToUpdate.Select(x => x.ZuRueckstandWaWi).Select(rPos => new RueckstandEntryDtoV1
                {
                    VorgangsNummer = rPos.ErpVorgangsnummer,
                    VorgangsPositionNummer = rPos.ErpPosNr,
                    Lieferant = new LieferantDtoV1() { IDF = einstellungen.WebserviceIDF, GHKennung = DictionaryTools.GetValueOrDefault(rekoLief2GHK, rPos.Kopf.ZuRueckstandSession.RekoLieferant.Id)?.FirstOrDefault() ?? "" },
                    PZN = int.Parse(rPos.Kopf.PZN),
                    Menge = (int)rPos.MengeBearbeitet.Value
                }).ToList();

                // Only the DTOs are sent here; unlike the create-order call, no agenda entries are
                // passed.
                _erpService.UpdateRueckstand(rueckstaendeDTO, einstellungen.WawiUserId);
            }

            // The ERP service decides per operation whether batch mode is required.
            ExportWithFunctionValidation(_erpService.CreateOrderForRueckstand_IsBatchModeRequired(), rueckstaendeToExport.RueckstaendeCreateOrder, ExportAuto_CreateOrder);
            ExportWithFunctionValidation(_erpService.UpdateRueckstand_IsBatchModeRequired(), rueckstaendeToExport.RueckstaendeUpdate, ExportAuto_UpdateOrder);
        }

        /// <summary>
        /// Releases nothing; the injected services are not disposed here.
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// Whether the job may run depends only on the create-order support level, converted
        /// through CanExecuteConverter.
        /// </summary>
        protected override (bool, CannotExecuteReasonEnum) CanExecuteUnchecked()
        {
            return PeriodicJobOptionalWithPrecondition.CanExecuteConverter(_erpService.UpdateRueckstandCreateOrder_IsSupported(), Logger);
        }
    }
}
