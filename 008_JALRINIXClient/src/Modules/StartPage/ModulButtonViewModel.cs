using System;
using System.Threading.Tasks;
using JALRINIX.Common.Model.Poco;
using Prism.Mvvm;
using QUAVABEX.UI.Base.Commands;

namespace JALRINIX.Client.Modules.StartPage
{
    /// <summary>
    /// One module button of the start page: its label, the count of open items and the warning
    /// mark. The button can be pressed only when the feature is on and the logged-in user has
    /// access (HasAccessFunc); pressing it runs the open action given to the constructor.
    /// </summary>
    public class ModulButtonViewModel : BindableBase
    {
        private readonly Func<Task> _open;
        private bool _isFeatureEnabled;
        private string _bezeichnung;
        private string _automationId;
        private Func<UserPoco, bool> _hasAccessFunc;
        private bool? _hasWarnings;
        private int? _itemCount;
        private UserPoco _user;

        public ModulButtonViewModel(Func<Task> open)
        {
            _open = open;
            OpenCommand = new AsyncDelegateCommand(() => _open(), () => IsEnabled);
        }

        public AsyncDelegateCommand OpenCommand { get; }

        public bool IsFeatureEnabled
        {
            get { return _isFeatureEnabled; }
            set { if (SetProperty(ref _isFeatureEnabled, value)) OnAccessChanged(); }
        }

        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set { SetProperty(ref _bezeichnung, value); }
        }

        public string AutomationId
        {
            get { return _automationId; }
            set { SetProperty(ref _automationId, value); }
        }

        public Func<UserPoco, bool> HasAccessFunc
        {
            get { return _hasAccessFunc; }
            set { _hasAccessFunc = value; OnAccessChanged(); }
        }

        /// <summary>
        /// null: the button shows no warning state at all; false: no warning; true: warning.
        /// </summary>
        public bool? HasWarnings
        {
            get { return _hasWarnings; }
            set { SetProperty(ref _hasWarnings, value); }
        }

        public int? ItemCount
        {
            get { return _itemCount; }
            set { SetProperty(ref _itemCount, value); }
        }

        public UserPoco User
        {
            get { return _user; }
            set { if (SetProperty(ref _user, value)) OnAccessChanged(); }
        }

        /// <summary>
        /// Without a logged-in user nobody has access; without HasAccessFunc every user has.
        /// </summary>
        public bool HasAccess => User != null && (HasAccessFunc == null || HasAccessFunc(User));

        public bool IsEnabled => IsFeatureEnabled && HasAccess;

        private void OnAccessChanged()
        {
            RaisePropertyChanged(nameof(HasAccess));
            RaisePropertyChanged(nameof(IsEnabled));
            OpenCommand?.RaiseCanExecuteChanged();
        }
    }
}
