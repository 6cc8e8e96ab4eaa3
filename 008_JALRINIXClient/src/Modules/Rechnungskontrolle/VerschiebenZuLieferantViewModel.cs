/*
 * Drives the dialog that picks a target supplier for goods receipts or documents. OnLoadContent
 * checks the notification, sets header and footer text and the default-supplier option by Typ, and
 * then builds a filtered archive tree with a preselected node. OnValidate requires an active node.
 * OnSave writes the target back into the same notification, or throws if the default-supplier name
 * is already known in the settings. OnCancel clears Confirmed.
 */
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Client.Modules.Common;
using System;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Regions;
using System.Windows.Threading;
using JALRINIX.Clients.SyncService;
using System.Text;
using QUAVABEX.UI.Controls;
using System.Xaml;
using Prism.Events;
using System.Windows;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    /// <summary>
    /// All input comes from NotificationTyped, and the result is written into that same object
    /// rather than returned.
    /// </summary>
    public class VerschiebenZuLieferantViewModel : EditWindowViewModel<VerschiebenZuLieferantNotification>, INavigationAware {
        private readonly IEinstellungenService _einstellungenService;
        private readonly ILogger _logger;

        /// <summary>
        /// Replaced on every tree load by a fresh model from the settings service, fetched without
        /// config names.
        /// </summary>
        ArchiveTreeModel _archiveTreeModel;

        ArchiveNodeVM _archiveTreeRootVm;

        /// <summary>
        /// Uses ArchiveNodePoco.KeyEqComparer, so lookups match nodes by key rather than by
        /// reference.
        /// </summary>
        ImmutableDictionary<ArchiveNodePoco, ArchiveNodeVM> _idToArchiveTreeVm;

        public VerschiebenZuLieferantViewModel(ILogger logger,
            IEinstellungenService einstellungenService) {
            _einstellungenService = einstellungenService;
            _logger = logger;
        }

        ImmutableList<ArchiveNodeVM> _archiveTreeTopItems;
        /// <summary>
        /// Holds the children of the built root, so the root itself is not shown as an item.
        /// </summary>
        public ImmutableList<ArchiveNodeVM> ArchiveTreeTopItems {
            get => _archiveTreeTopItems;
            set => SetProperty(ref _archiveTreeTopItems, value);
        }

        ArchiveNodeVM _archiveTreeActive;
        public ArchiveNodeVM ArchiveTreeActive {
            get => _archiveTreeActive;
            set => SetProperty(ref _archiveTreeActive, value);
        }

        object[] _archiveTreeSelected;
        public object[] ArchiveTreeSelected {
            get => _archiveTreeSelected;
            set => SetProperty(ref _archiveTreeSelected, value);
        }

        /// <summary>
        /// ChangeNode assigns this the same array instance as ArchiveTreeSelected.
        /// </summary>
        object[] _archiveTreeSelectedOrActive;
        public object[] ArchiveTreeSelectedOrActive {
            get => _archiveTreeSelectedOrActive;
            set => SetProperty(ref _archiveTreeSelectedOrActive, value);
        }

        private string _headerText;
        public string HeaderText {
            get => _headerText;
            set => SetProperty(ref _headerText, value);
        }

        private string _footerText;
        public string FooterText {
            get => _footerText;
            set => SetProperty(ref _footerText, value);
        }

        private bool _setDefaultLieferant;
        public bool SetDefaultLieferant {
            get => _setDefaultLieferant;
            set => SetProperty(ref _setDefaultLieferant, value);
        }

        /// <summary>
        /// Holds the single distinct supplier name of the selected goods receipts, which OnSave
        /// checks against the settings.
        /// </summary>
        private string _setDefaultLieferantForName;
        public string SetDefaultLieferantForName {
            get => _setDefaultLieferantForName;
            set => SetProperty(ref _setDefaultLieferantForName, value);
        }

        private string _setDefaultLieferantTooltip;
        public string SetDefaultLieferantTooltip {
            get => _setDefaultLieferantTooltip;
            set => SetProperty(ref _setDefaultLieferantTooltip, value);
        }

        private bool _setDefaultLieferantEnabled;
        public bool SetDefaultLieferantEnabled {
            get => _setDefaultLieferantEnabled;
            set => SetProperty(ref _setDefaultLieferantEnabled, value);
        }

        private bool _setDefaultLieferantVisible;
        public bool SetDefaultLieferantVisible {
            get => _setDefaultLieferantVisible;
            set => SetProperty(ref _setDefaultLieferantVisible, value);
        }

        protected override void OnLoadContent(bool initialLoad) {
            base.OnLoadContent(initialLoad);
            ExitBehavior = ExitBehavior.SaveChanges | ExitBehavior.DontSave | ExitBehavior.Cancel;
            ParentExitBehavior = ExitBehavior;
            // Reset on every load. Only the Wareneingang case whose items are all AlphascheinVM
            // turns the option back on.
            SetDefaultLieferantVisible = false;

            // A missing notification, source supplier or item list, or an empty item list, ends
            // the load here without building the tree.
            if (NotificationTyped == null
                || NotificationTyped.QuellLieferant == null
                || NotificationTyped.ZuVerschieben == null
                || !NotificationTyped.ZuVerschieben.Any()) {
                _logger.LogWarning("VerschiebenZuLieferantViewModel ohne gültige Notification aufgerufen.");
                // ungültige Eingabedaten - ohne gültigen Lieferanten ODER ohne zu verschiebende Belege/Positionen
                // sollte am View-Model nicht vorkommen - fast unmöglich zu provozieren, un-lokalisierte Fehlermeldung ok da nicht für Benutzer gedacht
                this.CurrentDispatcher.InvokeAsync(() => {
                    CloseCommand.Execute();
                }, DispatcherPriority.Background);
                return;
            }

            Action loadArchiveTree = () => {
                ArchiveTreeTopItems = null;
                _archiveTreeModel = _einstellungenService.GetArchiveTreeModel(withConfigNames: false);
                // Keeps non-hidden nodes except the source supplier (matched by key), and only
                // those whose entry for the notification's ArchiveNodeTyp has coerced status
                // Aktiv.
                var relevantNodes = _archiveTreeModel.RekoLiefNodesNotAusgeblendet.Where(n => !n.EqualsKey(NotificationTyped.QuellLieferant) // Quell-Lieferant soll nicht angezeigt werden
                    && n[NotificationTyped.ArchiveNodeTyp].AktivStatusCoerced == ArchiveNodeAktivStatus.Aktiv);
                var relevantTree = _archiveTreeModel.GetInducedRootedSubtree(relevantNodes);
                _archiveTreeRootVm = new ArchiveNodeVM(relevantTree);
                // Flattens the view-model tree in pre-order. A key appearing twice would make
                // ToImmutableDictionary throw.
                _idToArchiveTreeVm = ArchiveTreeModel.PreOrderList(_archiveTreeRootVm, p => p.Children)
                    .ToImmutableDictionary(p => p.Poco, p => p, ArchiveNodePoco.KeyEqComparer);
                ArchiveTreeTopItems = _archiveTreeRootVm.Children;
                // A null position leaves the current selection as it is. Otherwise Selected,
                // SelectedOrActive and Active all point to that node.
                ArchiveNodeVM ChangeNode(ArchiveNodeVM position) {
                    if (position != null) {
                        ArchiveTreeSelected = new object[] { position };
                        ArchiveTreeSelectedOrActive = ArchiveTreeSelected;
                        ArchiveTreeActive = position;
                    }
                    return ArchiveTreeActive;
                }
                // If no Warengruppe node exists, FirstOrDefault yields a default pair with a null
                // Value, and nothing is preselected.
                ChangeNode(_idToArchiveTreeVm.FirstOrDefault(n => n.Key.Typ == ArchiveNodeTyp.Warengruppe).Value);

            };

            // Only the texts and the default-supplier option depend on Typ. An unknown Typ throws
            // before the tree is loaded.
            switch(NotificationTyped.Typ) {
                case VerschiebenZuLieferantTyp.Wareneingang:
                    var wareneingaengeCount = NotificationTyped.ZuVerschieben.Count;

                    // Standardlieferanten nur anbieten wenn Wareneingänge verschoben werden
                    if(NotificationTyped.ZuVerschieben.All(z => z is AlphascheinVM)) {
                        SetDefaultLieferantVisible = true;

                        // Example: receipts from suppliers A, A and B give two distinct names, so
                        // the option stays visible but disabled.
                        var affectedLieferantenNames = NotificationTyped.ZuVerschieben.Cast<AlphascheinVM>()
                            .Select(a => a.LieferantenName)
                            .Distinct()
                            .ToList();

                        if(affectedLieferantenNames.Count() == 1) {
                            SetDefaultLieferantForName = affectedLieferantenNames.Single();
                            SetDefaultLieferantEnabled = true;
                            SetDefaultLieferantTooltip = $"Wareneingänge für '{SetDefaultLieferantForName}' " +
                                "werden immer dem ausgewählten Lieferanten zugeordnet.";
                        } else {
                            SetDefaultLieferantEnabled = false;
                            SetDefaultLieferantTooltip = "Es sind Warengänge von unterschiedlichen Lieferanten ausgewählt, daher ist die Option nicht möglich.";
                        }
                    }

                    HeaderText = String.Empty;
                    // With exactly one item the singular wording is used; otherwise the plural
                    // wording is used.
                    FooterText = $"Wählen Sie den gewünschten Lieferanten für {(wareneingaengeCount == 1 ? "den Wareneingang" : "die selektierten Wareneingänge")}" +
                        $".\nEs wird jeweils der gesamte Wareneingang mit allen Positionen verschoben.";                   
                    break;
                case VerschiebenZuLieferantTyp.Beleg:
                    var belegeCount = NotificationTyped.ZuVerschieben.Count;
                    HeaderText = String.Empty;
                    FooterText = $"Wählen Sie den gewünschten Lieferanten für {(belegeCount == 1 ? "den Beleg" : "die selektierten Belege")}.";                    
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The tree is built last, after the texts, so a throwing default case never reaches
            // it.
            loadArchiveTree();
        }

        /// <summary>
        /// An unchosen target is the only failure. Null means the input is valid.
        /// </summary>
        protected override async Task<ValidationError> OnValidate() {
            if (ArchiveTreeActive == null) {                
                return new ValidationError("Wählen Sie einen Ziellieferanten für das Verschieben aus.", "Obleza Digital");
            }

            return null;
        }

        protected override void OnSave() {
            // hier die Notification ans aufrufende ViewModel übergeben
            NotificationTyped.ZielLieferant = ArchiveTreeActive.Poco.Copy();

            if (SetDefaultLieferant) {
                // An empty result means the name is unknown in the settings, so the caller is
                // asked to create it as the default supplier.
                var lieferanten = _einstellungenService.CheckLieferantenNamesExist(new[] { SetDefaultLieferantForName });
                if(!lieferanten.Any()) {
                    NotificationTyped.SetDefaultLieferant = true;
                    NotificationTyped.DefaultLieferantNewName = SetDefaultLieferantForName;
                } else {
                    var message = new StringBuilder();
                    // Only the first match is reported. If its Key equals the found supplier's
                    // Name, the name is a supplier of its own. Otherwise the name is mapped to
                    // another supplier.
                    var existing = lieferanten.First();
                    if(existing.Key == existing.Value.Name) {
                        message
                            .AppendLine($"Der Lieferant '{existing.Key}' ist in den Einstellungen bereits als eigener Lieferant angelegt.")
                            .AppendLine()
                            .Append("Sie können die Lieferanten und Zuordnungen/WaWi-Namen in den Einstellungen anpassen.");
                    } else {
                        message
                            .AppendLine($"Der Lieferant '{existing.Key}' ist bereits dem Lieferanten '{existing.Value.Name}' in den Einstellungen zugeordnet.")
                            .AppendLine()
                            .Append("Sie können die Lieferanten und Zuordnungen/WaWi-Namen in den Einstellungen anpassen.");
                    }
                    // Throwing stops the save with this message, and the two default-supplier
                    // fields are left unset.
                    throw new Exception(message.ToString());
                }
            }
        }

        /// <summary>
        /// Always true, so saving runs even when nothing in the dialog was changed.
        /// </summary>
        protected override bool IsSaveRequiredImpl() {
            return true;
        }

        /// <summary>
        /// Null-checked because the load may have closed the dialog without a valid notification.
        /// </summary>
        protected override void OnCancel() {
            if (NotificationTyped != null) {
                NotificationTyped.Confirmed = false;
            }
        }
    }
}
