/*
 * Backs one tab's list of Aktionen positions, keeping its active row and selection in step with a
 * shared session. On load it subscribes to the tab context for sort-order and quick-filter changes
 * and to the session for loading state and for requests to jump to a contract line. On unload it
 * removes the same three handlers, so load and unload must pair. The active row is passed back to
 * the context as the current contract line, and two commands set the tab's search text or the
 * clipboard.
 */
using System.Windows.Input;
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Aktionen
{
    public class AktionenListeViewModel : WindowViewModel<AktionenNotification, AktionContext>
    {
        private object _activePosition;
        private object[] _selectedPositions;
        private string _tabName;

        public ICommand SetzeSuchtextCommand { get; private set; }
        public ICommand SetzeClipboardCommand { get; private set; }
        public object ActivePosition
        {
            get { return _activePosition; }
            set
            {
                // SetProperty returns false for an unchanged value, so the context is written only
                // on a real change.
                if (SetProperty(ref _activePosition, value))
                {
                    // The context may not be set yet; a row that is not an IKontraktZeileVM
                    // reaches it as null through the as cast.
                    if (RegionContext != null)
                        RegionContext.CurrentKontraktZeile = _activePosition as IKontraktZeileVM;
                }
            }
        }
        public object[] SelectedPositions
        {
            get { return _selectedPositions; }
            set
            {
                SetProperty(ref _selectedPositions, value);
            }
        }

        public string TabName
        {
            get { return _tabName; }
            set
            {
                SetProperty(ref _tabName, value);
            }
        }

        /// <summary>
        /// Sort order and quick filter of the tab, forwarded for the view.
        /// </summary>
        public AktionenSortEnum SortOrder => RegionContext?.RegionContext?.SortOrder ?? default(AktionenSortEnum);

        /// <summary>
        /// Like SortOrder, this falls back to the enum's default value while either context level
        /// is missing.
        /// </summary>
        public AktionenSchnellfilterEnum Schnellfilter => RegionContext?.RegionContext?.Schnellfilter ?? default(AktionenSchnellfilterEnum);

        protected override void OnLoadContent(bool initialLoad)
        {
            TabName = RegionContext.RegionContext.Bezeichnung;
            base.OnLoadContent(initialLoad);
            
            RegionContext.RegionContext.PropertyChanged += AktionenTabViewModelOnPropertyChanged;
            RegionContext.RegionContext.SessionViewModel.PropertyChanged += SessionViewModelOnPropertyChanged;
            RegionContext.RegionContext.SessionViewModel.SetKontraktZeileInListe += SetActivePosition;
            // Raised once after subscribing so the view reads the sort order already in place,
            // since no change event will come for it.
            RaisePropertyChanged("SortOrder");
        }

        protected override void OnUnloadContent()
        {
            // Removes exactly the handlers added on load; left attached, the tab and session would
            // keep calling this view model after unload.
            RegionContext.RegionContext.PropertyChanged -= AktionenTabViewModelOnPropertyChanged;
            RegionContext.RegionContext.SessionViewModel.PropertyChanged -= SessionViewModelOnPropertyChanged;
            RegionContext.RegionContext.SessionViewModel.SetKontraktZeileInListe -= SetActivePosition;
            base.OnUnloadContent();
        }

        private void SetActivePosition(IKontraktZeileVM toKontraktZeile)
        {
            // Only the list of the active tab reacts: the tab type's numeric value must equal the
            // session's active tab index, e.g. a tab type of value 1 responds only while
            // ActiveTabIndex is 1. A null line is ignored.
            if ((int) RegionContext.RegionContext.TabType == RegionContext.RegionContext.SessionViewModel.ActiveTabIndex)
            {
	            if (toKontraktZeile != null)
	            {
                    ActivePosition = toKontraktZeile;
                    // A single-item array makes the jumped-to line the only selected row as well
                    // as the active one.
                    SelectedPositions = new[] { toKontraktZeile };
	            }
            }

        }

        private void AktionenTabViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "SortOrder":
                    RaisePropertyChanged("SortOrder");
                    break;
                case "Schnellfilter":
                    RaisePropertyChanged("Schnellfilter");
                    break;
            }
        }

        private void SessionViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLoadingPositionen")
            {
	            // Clears the active row as soon as positions start reloading; a missing context
	            // compares as not loading, so nothing changes then.
	            if (RegionContext?.RegionContext?.SessionViewModel.IsLoadingPositionen == true)
	            {
                    if (ActivePosition != null)
                    {
                        ActivePosition = null;
                    }
	            }
            }
        }

        protected void UpdateSearchText(string text)
        {
            RegionContext.RegionContext.SearchText = text;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            SetzeSuchtextCommand = new DelegateCommand< string>(UpdateSearchText);
            // A null parameter clears the clipboard, and any other text, empty included, replaces
            // it, both through ClipboardSafe with the logger.
            SetzeClipboardCommand = new DelegateCommand<string>((string text) =>
            {
	            if (text == null)
	            {
                    ClipboardSafe.Clear(Logger);
                }
	            else
	            {
                    ClipboardSafe.SetText(Logger,text);
                }
            });
        }
    }

    public class AktionenNotification : Confirmation
    {
    }
}
