/*
 * Creates and strikes Evidenz entries for either a whole Alphaschein or one of its positions,
 * depending on which row is active. Both commands first call ChangePosition and then branch on the
 * runtime type of ActivePosition. A head gets a freshly built manual position, while an existing
 * position is passed on directly when creating and through a copy when striking. After a confirmed
 * dialog they mark the affected rows while the delta filter is on, then either reload just the
 * affected head by key through LoadPositionenReloadByPK or reload all data.
 */
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QUAVABEX.DataModel;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Controls;
using Prism.Commands;
using QUAVABEX.UI.Controls;
using Unity.Interception.Utilities;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public partial class AlphascheinViewModel : BelegBaseViewModel<AlphascheinVM>, IDnDBelegErstellen
    {
        /// <summary>
        /// The branch depends on what ActivePosition holds after ChangePosition runs. Only an
        /// AlphascheinVM head and an AlphascheinPositionVM position are handled; any other value
        /// falls through to the focus reset.
        /// </summary>
        public async Task CreateEvidenz(IFreigabeVM freigabeVM)
        {
            ChangePosition(freigabeVM);

            switch (ActivePosition)
            {
                case AlphascheinVM alphaVM:
                    var alphaschein = alphaVM.Poco;
                    // The new position is a manual Evidenz position excluded from matching and is
                    // never added to Positionen. KopfFull gives the dialog the head view model.
                    // After confirmation, reloading the head by key refreshes it from the service.
                    var position = new AlphascheinPositionVM(new AlphascheinPositionPoco
                    {
                        Kopf = alphaschein,
                        IstManuelleEvidenzPosition = true,
                        ExcludeFromMatching = true
                    })
                    { KopfFull = alphaVM };
                    var notification = await CreateEvidenzViewRequest.Raise(new EvidenzNotification
                    {
                        RekoLieferant = RekoLieferant,
                        Position = position
                    });
                    if (notification.Confirmed)
                    {
                        await LoadPositionenReloadByPK(alphaschein);

                        // The mail is opened only after the reload has finished.
                        await EvidenzNotification.OpenMail(notification, this, _evidenzMailService, _logger, RekoLieferant);
                    }
                    break;
                case AlphascheinPositionVM posVM:

                    // Positions of a Regulaer head are rejected with an error. The early return
                    // also skips the IsDataGridFocused reset at the end.
                    if (posVM.KopfFull.Typ == AlphascheinTyp.Regulaer)
                    {
                        await this.ShowMessageBox(
                            "Das Erstellen einer Evidenz für eine Wareneingangsposition ist nicht möglich, wenn diese keinem Lieferschein zugeordnet ist.",
                            MessageType.Error);
                        return;
                    }

                    var notification2 = await CreateEvidenzViewRequest.Raise(new EvidenzNotification
                    {
                        RekoLieferant = RekoLieferant,
                        Position = posVM
                    });

                    if (notification2.Confirmed)
                    {
                        // A null IsDeltaFilterActive counts as active. The head is found by
                        // Kopf.Id, and SingleOrDefault throws if two rows share that id.
                        if (IsDeltaFilterActive ?? true)//only changes local copies in case there are deltas
                        {
                            var correspondingRow = Positionen.SingleOrDefault(k => k.Id == posVM.Kopf.Id);
                            if (correspondingRow != null)
                            {
                                correspondingRow.EditedWhileFilterActive = true;
                            }

                            // If either the head row or its position list is missing, the
                            // null-conditional chain yields null and only the head flag, if any,
                            // is set.
                            var alphaScheinPositionVM = correspondingRow?.AlphascheinPositionen?.SingleOrDefault(p => p.Id == posVM.Id);
                            if (alphaScheinPositionVM != null)
                            {
                                alphaScheinPositionVM.EditedWhileFilterActive = true;

                                // Surcharges are flagged together with their position, so filtered
                                // views keep all three levels marked.
                                if (alphaScheinPositionVM.Zuschlaege?.Any() == true)
                                {
                                    alphaScheinPositionVM.Zuschlaege.ForEach(z => z.EditedWhileFilterActive = true);
                                }
                            }
                        }

                        // Reload only necessary if a line entry is changed or added
                        if (notification2.Position.KopfFull?.Status.IstManuell == true)
                        {
                            // When the head status is manual, the head is made active again and
                            // only that Alphaschein is reloaded.
                            ChangePosition(notification2.Position.KopfFull);
                            await LoadPositionenReloadByPK(notification2.Position.Kopf.Poco);
                        }
                        else
                        {
                            // A null KopfFull or a non-manual status falls back to a full
                            // ReloadData.
                            await ReloadData();
                        }

                        await EvidenzNotification.OpenMail(notification2, this, _evidenzMailService, _logger, RekoLieferant);
                    }

                    break;
            }

            IsDataGridFocused = true;
        }

        /// <summary>
        /// Mirrors CreateEvidenz, with three differences. The notification is kept in
        /// CurrentStreichenNotification before the dialog runs, there is no Regulaer check, and no
        /// mail is opened.
        /// </summary>
        public async Task EvidenzStreichen(IFreigabeVM freigabeVM)
        {
            ChangePosition(freigabeVM);

            switch (ActivePosition)
            {
                case AlphascheinVM alphaVM:
                    var alphaschein = alphaVM.Poco;
                    var position = new AlphascheinPositionVM(new AlphascheinPositionPoco
                    {
                        Kopf = alphaschein,
                        IstManuelleEvidenzPosition = true,
                        ExcludeFromMatching = true
                    })
                    { KopfFull = alphaVM };
                    CurrentStreichenNotification = new EvidenzStreichenNotification
                    {
                        AlphascheinPosition = position
                    };

                    var notification = await EvidenzStreichenNotification.HandleNotification(CurrentStreichenNotification, EvidenzStreichenViewRequest, RegionContext.ShowTabsAsDialogCommand);

                    if (notification.Confirmed)
                    {
                        await LoadPositionenReloadByPK(alphaschein);
                    }

                    break;
                case AlphascheinPositionVM posVM:
                    // The dialog gets a new view model built from posVM.Poco.CopyDeep() rather
                    // than posVM itself. KopfFull still points at the head shown in the grid.
                    var position2 = new AlphascheinPositionVM(posVM.Poco.CopyDeep())
                    {
                        KopfFull = posVM.KopfFull
                    };
                    CurrentStreichenNotification = new EvidenzStreichenNotification
                    {
                        AlphascheinPosition = position2
                    };

                    var notification2 = await EvidenzStreichenNotification.HandleNotification(CurrentStreichenNotification, EvidenzStreichenViewRequest, RegionContext.ShowTabsAsDialogCommand);

                    if (notification2.Confirmed)
                    {
                        // Same null-as-active rule as in CreateEvidenz. Unlike there, surcharges
                        // are not flagged here.
                        if (IsDeltaFilterActive.HasValue ? IsDeltaFilterActive.Value : true)//only changes local copies in case there are deltas
                        {
                            var correspondingRow = Positionen.SingleOrDefault(k => k.Id == posVM.Kopf.Id);
                            if (correspondingRow != null)
                            {
                                correspondingRow.EditedWhileFilterActive = true;
                            }

                            var alphaScheinPositionVM = correspondingRow?.AlphascheinPositionen?.SingleOrDefault(p => p.Id == posVM.Id);
                            if (alphaScheinPositionVM != null)
                            {
                                alphaScheinPositionVM.EditedWhileFilterActive = true;
                            }
                        }

                        // Reload only necessary if a line entry is changed or added
                        if (posVM.IstManuelleEvidenzPosition)
                        {
                            // The choice between a partial and a full reload depends on the
                            // position's own IstManuelleEvidenzPosition flag, not on the head
                            // status used in CreateEvidenz.
                            ChangePosition(posVM.KopfFull);
                            await LoadPositionenReloadByPK(posVM.KopfFull.Poco);
                        }
                        else
                        {
                            await ReloadData();
                        }
                    }
                    break;
            }

            IsDataGridFocused = true;
        }

        /// <summary>
        /// Positionen is captured before loading so that the callback merges against the list as it
        /// stood when the call began. Heads that are fetched but not already in that list are not
        /// added.
        /// </summary>
        public async Task LoadPositionenReloadByPK(params AlphascheinPoco[] primaryKeys)
        {
            var oldPositions = Positionen;
            await LoadPositionen((lieferant, ct) =>
            {
                var newPositions = new List<AlphascheinVM>();

                // Keys the service no longer returns are collected in removedPks, matched through
                // KeyEqComparer.
                var found = _alphascheinService.FindByPkEager(primaryKeys);
                var removedPks = primaryKeys.Except(found, AlphascheinPoco.KeyEqComparer).ToList();

                foreach (var alphaschein in found)
                {
                    // Each fetched head is filled with the full RekoLieferant before it is wrapped
                    // in a view model.
                    FillAlphascheinWithFullRekoLieferant(alphaschein);

                    var alphaVM = new AlphascheinVM(alphaschein);
                    foreach (var p in alphaVM.AlphascheinPositionen)
                    {
                        // GetTooltipEntries is a lambda, so the matching information is queried
                        // from the service only when the tooltip invokes it, not during the load.
                        p.MatchingInformation = new MatchInfoTooltipContent()
                        {
                            HeadlineText = "Wareneingänge",
                            GetTooltipEntries = () => _alphascheinService.GetMatchingInformation(p.Poco)
                        };

                        // Each position points back to the new head view model, which replaces the
                        // old one in the merged list.
                        p.KopfFull = alphaVM;
                    }

                    newPositions.Add(alphaVM);
                }

                // Cancellation is checked after the fetch and before merging, so a cancelled load
                // throws instead of returning a partial list.
                ct.ThrowIfCancellationRequested();

                // Old rows whose key vanished are dropped, rows with a fetched match are replaced,
                // and all others keep their place. For example, with old rows [A, B, C] and keys
                // [B, C], if only B comes back, then removedPks is [C] and the result is [A, B'].
                return oldPositions
                    .Where(a => !removedPks.Contains(a.Poco, AlphascheinPoco.KeyEqComparer))
                    .Select(a => newPositions.SingleOrDefault(n => a.Poco.EqualsKey(n.Poco)) ?? a)
                    .ToList();
            }, LoadDataCt);
        }
    }
}
