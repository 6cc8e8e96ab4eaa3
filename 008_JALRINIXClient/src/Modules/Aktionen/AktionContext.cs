/*
 * Holds the shared state of the Aktionen module in one bindable object: the current contract row,
 * the tab model of the region, the two view models given at construction, a list of alternatives
 * and a header text. Assigning a new current row resets the header and may clear the alternatives.
 * Every settable property raises change notification through SetProperty.
 */
using System.Collections.Immutable;
using JALRINIX.Client.Modules.Common;
using Prism.Commands;
using Prism.Mvvm;

namespace JALRINIX.Client.Modules.Aktionen
{
	public class AktionContext : BindableBase
	{
		public AktionContext(AktionenViewModel _model, BestellViewModel _bestellViewModel)
		{
			AktionenViewModel = _model;
			BestellViewModel = _bestellViewModel;
			AlternativenList = ImmutableList<AlternativeStatistikVM>.Empty;
			PlanungHeader = "Planung";
		}

		private IKontraktZeileVM _currentKontraktZeile;

		public IKontraktZeileVM CurrentKontraktZeile
		{
			get => _currentKontraktZeile;
			set
			{
				// The header goes back to "Planung" on every assignment, even when the same row is
				// assigned again.
				PlanungHeader = "Planung";
				// The alternatives are cleared when there was no previous row or the new row's key
				// differs. Reassigning a row with an equal key keeps the list.
				if (_currentKontraktZeile == null || !_currentKontraktZeile.IsEqualKey(value))
				{
					AlternativenList = ImmutableList<AlternativeStatistikVM>.Empty;
				}

				// Runs last, so listeners on CurrentKontraktZeile already see the cleared list and
				// the reset header.
				SetProperty(ref _currentKontraktZeile, value);
			}
		}

		private AktionenTabViewModel _regionContext;

		public AktionenTabViewModel RegionContext
		{
			get => _regionContext;
			set => SetProperty(ref _regionContext, value);
		}

		private AktionenViewModel _aktionenViewModel;

		public AktionenViewModel AktionenViewModel
		{
			get => _aktionenViewModel;
			set => SetProperty(ref _aktionenViewModel, value);
		}

		public BestellViewModel BestellViewModel { get; }

		private ImmutableList<AlternativeStatistikVM> _alternativenList;

		public ImmutableList<AlternativeStatistikVM> AlternativenList
		{
			get => _alternativenList;
			set => SetProperty(ref _alternativenList, value);
		}

		private string _planungHeader;

		public string PlanungHeader
		{
			get => _planungHeader;
			set => SetProperty(ref _planungHeader, value);
		}
	}
}
