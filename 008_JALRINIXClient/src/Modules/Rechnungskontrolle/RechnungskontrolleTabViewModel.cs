/*
 * Region-context model for one Rechnungskontrolle tab, bound to an archive node whose parent is
 * the supplier. It tracks navigation and Sammelfreigabe flags and pushes their combined state onto
 * the other tabs' IsEnabled. Visibility comes from the node's coerced activity status and is
 * raised only on request. A static handler built from the DataDependency attributes raises
 * RekoLieferant whenever RekoTab changes.
 */
using QUAVABEX.DataModel;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.CommonViewModels;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Input;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public class RechnungskontrolleTabViewModel : TabViewModel
    {
        private static System.ComponentModel.PropertyChangedEventHandler _propertyChangedHandler;

        private bool _isNavigationEnabled = true;

        static RechnungskontrolleTabViewModel()
        {
            _propertyChangedHandler = DataDependencyTools
                .PropertyChangedFromDependenciesForRaisePropertyChangedMethod<RechnungskontrolleTabViewModel>(
                    DataDependencyTools
                        .CollectDependencies<RechnungskontrolleTabViewModel>());
        }

        public RechnungskontrolleTabViewModel()
        {
            PropertyChanged += _propertyChangedHandler;
        }

        public ICommand BelegketteAbbrechenCommand { get; set; }

        public AsyncDelegateCommand<ShowTabsAsDialogNotification> ShowTabsAsDialogCommand;

        public AsyncDelegateCommand<object> ShowAsDialogCommand;

        public ICommand CloseDialogCommand;

        public object DialogResult { get; set; }

        private ArchiveNodeVM _rekoTab;
        private IFreigabeVM _goToRecord;
        private IReadOnlyCollection<RechnungskontrolleTabViewModel> _otherTabs;

        public ArchiveNodeVM RekoTab
        {
            get => _rekoTab;
            set => SetProperty(ref _rekoTab, value);
        }

        public IFreigabeVM GoToRecord
        {
            get => _goToRecord;
            set => SetProperty(ref _goToRecord, value);
        }

        public void SetRekoLieferant(ArchiveNodeVM lieferant)
        {
            var backupTab = _rekoTab;
            _rekoTab = null;
            // The backing field is cleared first, so SetProperty always raises RekoTab, even when
            // the same node is found again. The current RekoTab must be set, and First throws
            // InvalidOperationException if the new supplier has no child of the same Typ.
            RekoTab = lieferant.Children.First(p => p.Typ == backupTab.Typ);
            Bezeichnung = RekoTab.Name;
        }

        [DataDependency(nameof(RekoTab))]
        public ArchiveNodeVM RekoLieferant => RekoTab.Parent;

        /// <summary>
        /// Not declared as a DataDependency; callers raise it through
        /// RaisePropertyChangedVisibility.
        /// </summary>
        public bool IsVisible => RekoTab.AktivStatusCoerced != ArchiveNodeAktivStatus.Inaktiv;

        public IReadOnlyCollection<RechnungskontrolleTabViewModel> OtherTabs
        {
            get { return _otherTabs; }
            set { SetProperty(ref _otherTabs, value); }
        }

        private bool _isSammelfreigabeActive;

        public bool IsSammelfreigabeActive
        {
            get { return _isSammelfreigabeActive; }
            set
            {
                SetProperty(ref _isSammelfreigabeActive, value);
                UpdateModalTab();
            }
        }

        public bool IsNavigationEnabled
        {
            get { return _isNavigationEnabled; }
            set
            {
                SetProperty(ref _isNavigationEnabled, value);
                UpdateModalTab();
            }
        }

        private void UpdateModalTab()
        {
            // The other tabs stay enabled only while navigation is allowed and no Sammelfreigabe
            // runs. Example: navigation true and Sammelfreigabe true disables them all. This runs
            // even when the value is unchanged, and OtherTabs must be assigned before either flag
            // is set, or the loop throws.
            var enabled = _isNavigationEnabled && !_isSammelfreigabeActive;
            foreach (var tab in OtherTabs)
            {
                tab.IsEnabled = enabled;
            }
        }

        public void RaisePropertyChangedVisibility()
        {
            // Calls the base implementation directly to raise IsVisible, which nothing raises
            // automatically.
            base.RaisePropertyChanged(nameof(IsVisible));
        }

        public class ShowTabsAsDialogNotification
        {
            /// <summary>
            /// The only member not marked optional.
            /// </summary>
            public int ActiveTab { get; set; }

            public int[] EnabledTabs { get; set; }                      // optional

            public string[] Breadcrumb { get; set; }                    // optional

            public string Icon { get; set; }                            // optional

            public object Parameter { get; set; }                       // optional

            public object Result { get; set; } // optional
            /// <summary>
            /// Holds two EvidenzMatchPoco lists, one filtered out and one filtered in, plus an
            /// EvidenzPoco under the name AusloesendeEvidenz.
            /// </summary>
            public class ParameterEvidenzStreichen
            {
                public ImmutableList<EvidenzMatchPoco> FilteredOut { get; set; }
                public ImmutableList<EvidenzMatchPoco> FilteredIn { get; set; }
                public EvidenzPoco AusloesendeEvidenz { get; set; }
            }
        }
    }
}
