using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.UI.Base.ViewModels;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Sales statistics of the current contract line of the promotion session: one row per year
    /// with its twelve months, newest year first, and the same for each alternative article, whose
    /// statistics are shown when ticked; the tick is InPlanungVerwenden of the alternative, which
    /// the planning uses. The selected month range (SelectionFromMonth to SelectionToMonth)
    /// starts as the last twelve full months.
    /// </summary>
    public class AbsatzStatistikViewModel : WindowViewModel<AktionenNotification, AktionContext>
    {
        private ImmutableList<AbsatzstatistikVM> _absatzstatistik = ImmutableList<AbsatzstatistikVM>.Empty;
        private DateTime _selectionFromMonth;
        private DateTime _selectionToMonth;

        public AbsatzStatistikViewModel()
        {
            var thisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            _selectionFromMonth = thisMonth.AddMonths(-12);
            _selectionToMonth = thisMonth.AddMonths(-1);
        }

        public ImmutableList<AbsatzstatistikVM> Absatzstatistik
        {
            get => _absatzstatistik;
            private set => SetProperty(ref _absatzstatistik, value);
        }

        public ImmutableList<AlternativeStatistikVM> AlternativenList => RegionContext?.AlternativenList ?? ImmutableList<AlternativeStatistikVM>.Empty;

        public DateTime SelectionFromMonth
        {
            get => _selectionFromMonth;
            set => SetProperty(ref _selectionFromMonth, value);
        }

        public DateTime SelectionToMonth
        {
            get => _selectionToMonth;
            set => SetProperty(ref _selectionToMonth, value);
        }

        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            RegionContext.PropertyChanged += OnRegionContextPropertyChanged;
            LoadStatistik();
        }

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();

            RegionContext.PropertyChanged -= OnRegionContextPropertyChanged;
        }

        private void OnRegionContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(AktionContext.CurrentKontraktZeile):
                    LoadStatistik();
                    break;
                case nameof(AktionContext.AlternativenList):
                    RaisePropertyChanged(nameof(AlternativenList));
                    break;
            }
        }

        /// <summary>
        /// Reads the statistics of the current line and its alternatives from the session; without
        /// a line or session everything is empty. The alternatives are set only when the line has
        /// none yet, so ticks made for it stay.
        /// </summary>
        private void LoadStatistik()
        {
            var zeile = RegionContext?.CurrentKontraktZeile;
            var session = RegionContext?.RegionContext?.SessionViewModel;
            if (zeile == null || session?.AbsatzDictionary == null)
            {
                Absatzstatistik = ImmutableList<AbsatzstatistikVM>.Empty;
                return;
            }

            Absatzstatistik = StatistikFor(session.AbsatzDictionary, zeile.PZN);

            if (RegionContext.AlternativenList.IsEmpty
                && session.AlternativenDictionary != null
                && session.AlternativenDictionary.TryGetValue(zeile.PZN, out var alternativen)
                && alternativen.all != null)
            {
                RegionContext.AlternativenList = alternativen.all
                    .Where(a => a.PZN != zeile.PZN)
                    .Select(a => CreateAlternative(a, StatistikFor(session.AbsatzDictionary, a.PZN)))
                    .ToImmutableList();
            }
        }

        private static ImmutableList<AbsatzstatistikVM> StatistikFor(ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatz, int pzn)
        {
            return absatz.TryGetValue(pzn, out var jahre) && jahre != null
                   ? jahre.OrderByDescending(j => j.Jahr).Select(j => new AbsatzstatistikVM(j)).ToImmutableList()
                   : ImmutableList<AbsatzstatistikVM>.Empty;
        }

        /// <summary>
        /// The tick shows the alternative's statistics and writes InPlanungVerwenden back.
        /// </summary>
        private static AlternativeStatistikVM CreateAlternative(AktionenAlternativeInSessionPoco alternative, IList<AbsatzstatistikVM> statistik)
        {
            var vm = new AlternativeStatistikVM(alternative.PZN, alternative.Bezeichnung, alternative.InPlanungVerwenden, statistik, alternative);
            vm.Visibility = vm.IsChecked ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(AlternativeStatistikVM.IsChecked))
                {
                    alternative.InPlanungVerwenden = vm.IsChecked;
                    vm.Visibility = vm.IsChecked ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            };
            return vm;
        }
    }
}
