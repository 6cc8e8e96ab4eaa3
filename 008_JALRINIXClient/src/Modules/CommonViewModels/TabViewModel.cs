/*
 * Holds the bindable state of one tab: its captions, a region context object, access and enabled
 * flags, and counters. Every property is backed by a field and set through Prism's
 * BindableBase.SetProperty. SetProperty stores the value and raises PropertyChanged only when the
 * value differs from the current one.
 */
using Prism.Mvvm;
using System.ComponentModel;

namespace JALRINIX.Client.Modules.CommonViewModels
{
    public class TabViewModel : BindableBase, INotifyPropertyChanged
    {
        private object _regionContext;
        public object RegionContext { get => _regionContext; set => SetProperty(ref _regionContext, value); }

        private string _bezeichnung;
        public string Bezeichnung { get { return _bezeichnung; } set { SetProperty(ref _bezeichnung, value); } }

        private string _extendedBezeichnung;
        /// <summary>
        /// Falls back to Bezeichnung while no extended caption is set, and assigning null restores
        /// that fallback. Setting Bezeichnung raises only Bezeichnung, so a binding to
        /// ExtendedBezeichnung is notified only when ExtendedBezeichnung itself is set.
        /// </summary>
        public string ExtendedBezeichnung { get { return _extendedBezeichnung == null ? Bezeichnung : _extendedBezeichnung; } set { SetProperty(ref _extendedBezeichnung, value); } }

        /// <summary>
        /// Access and enabled both start as true, so a new tab is usable until told otherwise. The
        /// remaining flags and counters start at false or zero.
        /// </summary>
        private bool _hasAccess = true;
        public bool HasAccess { get { return _hasAccess; } set { SetProperty(ref _hasAccess, value); } }

        private bool _isEnabled = true;
        public bool IsEnabled { get { return _isEnabled; } set { SetProperty(ref _isEnabled, value); } }

        private bool _differenzen;
        public bool Differenzen { get { return _differenzen; } set { SetProperty(ref _differenzen, value); } }

        private int _offeneElemente;
        public int OffeneElemente { get { return _offeneElemente; } set { SetProperty(ref _offeneElemente, value); } }

        private int _specialHeaderModeCount;
        public int SpecialHeaderModeCount { get { return _specialHeaderModeCount; } set { SetProperty(ref _specialHeaderModeCount, value); } }

        private bool _isBelegketteStart;
        public bool IsBelegketteStart { get { return _isBelegketteStart; } set { SetProperty(ref _isBelegketteStart, value); } }

        private bool _showIconSuche;
        public bool ShowIconSuche { get { return _showIconSuche; } set { SetProperty(ref _showIconSuche, value); } }
    }
}
