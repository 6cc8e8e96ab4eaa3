/*
 * Periodic job that pushes Aktionen agendas due for automatic export to the ERP inside one
 * repeatable-read transaction. ExecuteUnchecked loads the candidates, asks the ERP how far order
 * creation for Aktionen is supported, and hands that level to ProcessDependingOnSupportedLevel
 * together with a manual callback and an automatic callback. The manual callback switches each
 * agenda to manual handling with an error text. The automatic callback builds one order line per
 * orderable agenda and sends them through ExportAktionen, which records the outcome on every
 * agenda and saves it. Errors escaping either path roll back the transaction and are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Collections;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using JALRINIX.DataService.Modules.ERP;
using Obleza.DB;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Jobs
{
    [PeriodicJobWithPrecondition.SyncMustBeActiveErp]
    [PeriodicJobWithPrecondition.IDFMustBeValid]
    [PeriodicJobWithPrecondition.NotInNachtmodus]
    [PeriodicJobWithPrecondition.RequiresGHKennung]
    public class SyncAktionenPushERP : PeriodicJobOptionalWithPrecondition
    {
        private readonly IErpService _erpService;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly Common.Services.IAktionenService _aktionenService;
        private readonly IAgendaDao _agendaDao;

        public SyncAktionenPushERP(IErpService erpService, ITransactionManagerSingleDS txManager, Common.Services.IAktionenService aktionenService, IAgendaDao agendaDao)
        {
            _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _aktionenService = aktionenService ?? throw new ArgumentNullException(nameof(aktionenService));
            _agendaDao = agendaDao ?? throw new ArgumentNullException(nameof(agendaDao));
        }
        protected override SyncStatePoco.SyncTypeEnum? SyncType => null;

        protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
        {
            // The read of candidates and all later agenda updates share this transaction. ERP
            // errors caught inside ExportAktionen do not reach the catch below, so the updated
            // agendas are still committed.
            _txManager.BeginTransaction(System.Data.IsolationLevel.RepeatableRead);
            try
            {
                var aktionen = _aktionenService.FindAktionenToAutoExport();
                // With no candidates the ERP support level is never queried, but the empty
                // transaction is still committed.
                if (aktionen.Any())
                {
                    var supported = _erpService.CreateOrderForAktionen_IsSupported();

                    ProcessDependingOnSupportedLevel(supported, Logger, aktionen, ExportAktionenManually, ExportAktionenAuto, "Aktualisieren der Aktionen");
                }

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Fehler beim Exportieren der Aktionen-Bestellungen");
                _txManager.RollbackTransaction();
                throw;
            }

            return JobResult.CreateSuccess();
        }

        /// <summary>
        /// The input is materialised once so that the same objects are changed and then handed to
        /// Update. Any exception is logged and swallowed here, so the outer transaction still
        /// commits.
        /// </summary>
        private void ExportAktionenManually(IEnumerable<AgendaPoco> aktionenToPush, string agendaError)
        {
            try
            {
                var aktionenToPushList = aktionenToPush.ToList();

                foreach (var a in aktionenToPushList)
                {
                    _aktionenService.AgendaErpChangeToManual(a);
                    a.Fehlermeldung = agendaError;
                }

                _agendaDao.Update(aktionenToPushList);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Fehler beim Ändern der Aktionen-Agenden auf manuell.");
            }
        }

        private void ExportAktionenAuto(IEnumerable<AgendaPoco> aktionenToPush)
        {
            // Settings are read once and supply the IDF for every order line and the WaWi user for
            // the ERP call.
            var einstellungen = EinstellungenService.GetEinstellungen();

            ExportAktionen(new List<IEnumerable<AgendaPoco>>() { aktionenToPush }, aktionen =>
            {
                // Only agendas with a contract position and a positive quantity are ordered. For
                // example, with three agendas (one without ZuKP, one with quantity 0, one with
                // quantity 5), only the last is ordered and the other two are logged. A negative
                // quantity is also excluded but matches neither log branch below.
                var (aktionenForAktionsbestellung, falseAktionen) = aktionen.SplitBy(a => a.ZuKP != null &&
                                                                                          a.ZuKP.MengeBestellung > 0);

                // Unmögliche Aktionen loggen, nicht stoppen
                foreach (var falseAktion in falseAktionen)
                {
                    if (falseAktion.ZuKP == null)
                    {
                        Logger.LogError($"Agenda mit Id {falseAktion.Id} hat keine ZuKontraktPosition gesetzt.");
                    }
                    else if (falseAktion.ZuKP.MengeBestellung == 0)
                    {
                        Logger.LogError($"Kontraktposition mit Id {falseAktion.ZuKP.Id} hat keine MengeBestellung.");
                    }
                }

                var treeModel = EinstellungenService.GetArchiveTreeModel(false);
                var rekoToGH = EinstellungenService.GetRekoLieferantNodeIdToGHKennung(treeModel);

                // Takes the first GHKennung mapped to the Reko node with the fixed Obleza GUID; a
                // missing mapping falls back to an empty string.
                var ghKennung = rekoToGH.GetValueOrDefault(treeModel.GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00).Id)?.FirstOrDefault();
                if (ghKennung == null) ghKennung = "";

                // An empty GHKennung is only logged; the orders are still sent with an empty
                // value.
                if (ghKennung == "")
                {
                    Logger.LogError("Für ERP-Bestellung muss GHKennung bei Obleza einen Wert haben.");
                }

                // Each order line is built from the same filtered sequence that is passed to
                // CreateOrderForAktionen, so lines and agendas appear in the same order.
                var bestellungen = aktionenForAktionsbestellung.Select(a => a.ZuKP)
                    .Select(a => new BestellInfoDtoV1
                    {
                        Lieferant = new LieferantDtoV1 { IDF = einstellungen.WebserviceIDF, GHKennung = ghKennung },
                        PZN = a.PZN,
                        Menge = a.MengeBestellung,
                    }).ToList();

                _erpService.CreateOrderForAktionen(bestellungen, aktionenForAktionsbestellung.ToList(), einstellungen.WawiUserId, "JALRINIX Aktionsbestellung");
            });
        }

        /// <summary>
        /// Each inner sequence is handled as an independent batch. An exception from the action is
        /// caught per batch, so later batches still run. Only exceptions from Update leave this
        /// method.
        /// </summary>
        private void ExportAktionen(IEnumerable<IEnumerable<AgendaPoco>> aktionen, Action<IEnumerable<AgendaPoco>> action)
        {
            foreach (var aktion in aktionen)
            {
                try
                {
                    action(aktion);
                    // This runs over the whole batch, so agendas skipped as not orderable also
                    // have their error text cleared.
                    foreach (var a in aktion)
                    {
                        a.Fehlermeldung = null;
                    }
                }
                catch (Exception ex)
                {
                    // One new GUID per failed batch is given only to agendas that have no Referenz
                    // yet. Agendas that already have one keep it, so the log may list several
                    // distinct references.
                    var agendaReferenz = Guid.NewGuid().ToString();
                    foreach (var a in aktion)
                    {
                        if (a.Referenz == null)
                        {
                            a.Referenz = agendaReferenz;
                        }
                    }

                    Logger.LogError(ex, "Fehler beim Erstellen einer Aktionsbestellung in der WaWi. {0} sind betroffen, Referenzen der betroffen Agendas: {1}{2}",
                            aktion.Count(), string.Join(",", aktion.Select(a => a.Referenz).Distinct()),
                            ex is ElementLockedException elementLockedException ? $" Vorgang war durch {elementLockedException.Benutzer} auf {elementLockedException.Arbeitsplatz} gesperrt." : "");

                    string aktionsMeldung;
                    // The guarded ElementLockedException case must come before the unguarded one.
                    // Otherwise every locked error would get the generic text without the
                    // workstation name.
                    switch (ex)
                    {
                        case ElementNotFoundException notFoundException:
                            aktionsMeldung = "Beim Erstellen einer Aktionsbestellung gab es einen Fehler: "
                                             + $"{notFoundException.EntityTypeName} in der WaWi nicht gefunden.\n"
                                             + "Bitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in.";
                            break;
                        case DataModificationException _:
                            aktionsMeldung = "Beim Erstellen einer Aktionsbestellung in der WaWi gab es einen Fehler, versuchen Sie es später erneut.\n"
                                             + "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
                            break;
                        case ElementLockedException e when e.BusinessLock && !string.IsNullOrWhiteSpace(e.Arbeitsplatz):
                            aktionsMeldung = $"Das Erstellen einer Aktionsbestellung war nicht möglich, da die Bestellung auf Arbeitsplatz {e.Arbeitsplatz} dies verhindert hat. Bitte schließen Sie die Bestellung.";
                            break;
                        case ElementLockedException _:
                            aktionsMeldung = "Das Erstellen einer Aktionsbestellung war nicht möglich. Bitte schließen Sie alle Bestellungen.";
                            break;
                        default:
                            aktionsMeldung = "Beim Erstellen einer Aktionsbestellung in der WaWi gab es einen Fehler, versuchen Sie es später erneut.\n"
                                      + "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
                            break;
                    }

                    foreach (var a in aktion)
                    {
                        a.Fehlermeldung = aktionsMeldung;
                    }
                }
                // This runs after both success and failure, so every agenda in the batch gets its
                // status changed and is saved, whatever the ERP call returned.
                foreach (var a in aktion)
                {
                    a.Status = a.Status.ChangeToIsnotAutoProcessed();
                }

                _agendaDao.Update(aktion);
            }
        }

        public override void Dispose()
        {

        }

        /// <summary>
        /// Uses the same ERP support query as the execution path, converted through the base class
        /// helper.
        /// </summary>
        protected override (bool CanExecute, CannotExecuteReasonEnum Reason) CanExecuteUnchecked() => CanExecuteConverter(_erpService.CreateOrderForAktionen_IsSupported(), Logger);
    }
}
