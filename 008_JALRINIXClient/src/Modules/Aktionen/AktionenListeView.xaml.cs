/*
 * Code-behind for the Aktionen grid. It turns the tab model's sort order and quick filter into
 * Infragistics sort descriptions and cross-field record filters on field layouts 0 and 1. It
 * listens to PropertyChanged on the view model, moving that subscription whenever DataContext
 * changes, and it applies the sort again after the grid's ResetFinished. The sort, filter and
 * hyperlink handlers only call the tab model. The grid changes only in ApplySortOrder and
 * ApplySchnellFilter, which the property-change handler reaches. A preview handler blocks keyboard
 * focus while the grid is not focusable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Common.Model;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using static System.Windows.Application;
using AktionenAdapterLiveVM = JALRINIX.Client.Modules.Common.IKontraktZeileVM;

namespace JALRINIX.Client.Modules.Aktionen
{
	[SuppressMessage("Microsoft.Design", "CA1001")]
	public partial class AktionenListeView : BaseUserControl
	{
		/// <summary>
		/// The last view model subscribed to. It is kept so its handler can be removed when
		/// DataContext switches, so an earlier model no longer drives this grid.
		/// </summary>
		private AktionenListeViewModel _oldContext;

		public AktionenListeView()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
			// After the grid resets, its sort descriptions are applied again from the tab model.
			DataGridAktionen.ResetFinished += ApplySortOrder;
			DataGridAktionen.FocusableChanged += DataGridAktionenOnFocusableChanged;
		}

		/// <summary>
		/// Adds the focus blocker when Focusable turns false and removes it when it turns true. It
		/// runs only when the property changes.
		/// </summary>
		private void DataGridAktionenOnFocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Die Aktionenliste kann standardmäßig keinen Fokus bekommen, da andernfalls beim
			// drücken der Pfeiltasten (runter/hoch) die zugrunde liegenden Datensätze ausgewählt
			// werden. Wenn beim treffen einer Warnung sich die PZN ändert und dabei im Prozessablauf
			// die ausgewählte Zeile wechselt, geht dann die Tastaturnavigation verloren
			if (DataGridAktionen.Focusable)
			{
				// Removing a delegate that is not subscribed does nothing in .NET, so this is
				// harmless when no blocker is attached.
				DataGridAktionen.PreviewGotKeyboardFocus -= DataGridAktionenOnPreviewGotKeyboardFocus;
			}
			else
			{
				// Falls es einmal Fokus gibt, direkt wieder weg
				DataGridAktionen.PreviewGotKeyboardFocus += DataGridAktionenOnPreviewGotKeyboardFocus;
			}
		}

		/// <summary>
		/// In WPF, marking PreviewGotKeyboardFocus as handled cancels the focus change, so the grid
		/// cannot take focus while this handler is attached.
		/// </summary>
		private void DataGridAktionenOnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Die Aktionenliste kann standardmäßig keinen Fokus bekommen, da andernfalls beim
			// drücken der Pfeiltasten (runter/hoch) die zugrunde liegenden Datensätze ausgewählt
			// werden. Wenn beim treffen einer Warnung sich die PZN ändert und dabei im Prozessablauf
			// die ausgewählte Zeile wechselt, geht dann die Tastaturnavigation verloren
			e.Handled = true;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A DataContext of another type, or null, leaves the previous subscription in place.
			if (DataContext is AktionenListeViewModel vm)
			{
				if (_oldContext != null)
					_oldContext.PropertyChanged -= OnContextOnPropertyChanged;

				vm.PropertyChanged += OnContextOnPropertyChanged;
				_oldContext = vm;
			}
		}

		private void OnContextOnPropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs args)
		{
			// Only these two property names cause grid work. All other changes are ignored.
			if (args.PropertyName == nameof(AktionenListeViewModel.SortOrder))
				ApplySortOrder();
			else if (args.PropertyName == nameof(AktionenListeViewModel.Schnellfilter))
				ApplySchnellFilter();
		}

		private void ApplySortOrder()
		{
			if (DataContext == null)
				return;

			// The first RegionContext is the AktionContext, and its RegionContext is the tab model
			// that holds SortOrder, TabType and Schnellfilter.
			var tabModel = (DataContext as AktionenListeViewModel).RegionContext.RegionContext;
			// The wait cursor is set, and its reset is queued at Background priority. That
			// priority is lower than render, so the cursor stays until the synchronous re-sort and
			// the redraw that follows have run.
			System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;

			Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { Mouse.OverrideCursor = null; }));

			// isAbrufer is true only for the Abrufer tab. In three sort modes it leaves out the
			// Ekf key.
			SetSortOrder(tabModel.SortOrder, tabModel.TabType == AktionenTab.Abrufer);
		}

		/// <summary>
		/// Only moves the tab model to the next sort. The grid is changed later through the
		/// SortOrder property change.
		/// </summary>
		private void OnSortClicked(object sender, RoutedEventArgs e)
		{
			if (DataContext != null)
				(DataContext as AktionenListeViewModel).RegionContext.RegionContext.NextSort();
		}

		/// <summary>
		/// Rebuilds the sort keys of both field layouts; it expects layouts 0 and 1 to exist. For
		/// example, SortEndeName with isAbrufer true gives SortAktionsende, AktionArtikel,
		/// MischgruppeSortText, Bezeichnung. With isAbrufer false, Ekf descending is inserted
		/// second. A value not listed in the switch changes nothing and leaves the previous keys.
		/// </summary>
		private void SetSortOrder(AktionenSortEnum sortOrder, bool isAbrufer)
		{
			var beschreibungen = DataGridAktionen.FieldLayouts[0].SortedFields;
			var beschreibungenAbrufer = DataGridAktionen.FieldLayouts[1].SortedFields;

			switch (sortOrder)
			{
				// This mode ignores isAbrufer. Layout 0 sorts Ekf descending, then
				// MischgruppeSortText, then Bezeichnung. Layout 1 sorts only Ekf descending, then
				// Bezeichnung.
				case AktionenSortEnum.SortName:
					beschreibungen.Clear();
					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Descending,
						FieldName = nameof(AktionenAdapterLiveVM.Ekf)
					});

					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.MischgruppeSortText)
					});

					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.Bezeichnung)
					});

					beschreibungenAbrufer.Clear();
					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Descending,
						FieldName = nameof(AktionenAdapterLiveVM.Ekf)
					});
					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.Bezeichnung)
					});
					break;

				case AktionenSortEnum.SortEndeName:
					beschreibungen.Clear();
					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.SortAktionsende)
					});

					// Ekf descending is a key only outside the Abrufer tab. The same check is made
					// for layout 1 below.
					if (isAbrufer == false)
						beschreibungen.Add(new FieldSortDescription
						{
							Direction = System.ComponentModel.ListSortDirection.Descending,
							FieldName = nameof(AktionenAdapterLiveVM.Ekf)
						});

					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.AktionArtikel)
					});

					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.MischgruppeSortText)
					});

					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.Bezeichnung)
					});

					beschreibungenAbrufer.Clear();
					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.SortAktionsende)
					});

					if (isAbrufer == false)
						beschreibungenAbrufer.Add(new FieldSortDescription
						{
							Direction = System.ComponentModel.ListSortDirection.Descending,
							FieldName = nameof(AktionenAdapterLiveVM.Ekf)
						});

					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.AktionArtikel)
					});

					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.MischgruppeSortText)
					});

					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.Bezeichnung)
					});
					break;

				case AktionenSortEnum.SortArtikelName:
					beschreibungen.Clear();
					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.AktionArtikel)
					});

					if (isAbrufer == false)
						beschreibungen.Add(new FieldSortDescription
						{
							Direction = System.ComponentModel.ListSortDirection.Descending,
							FieldName = nameof(AktionenAdapterLiveVM.Ekf)
						});

					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.MischgruppeSortText)
					});

					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.Bezeichnung)
					});

					beschreibungenAbrufer.Clear();
					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.AktionArtikel)
					});

					if (isAbrufer == false)
						beschreibungenAbrufer.Add(new FieldSortDescription
						{
							Direction = System.ComponentModel.ListSortDirection.Descending,
							FieldName = nameof(AktionenAdapterLiveVM.Ekf)
						});

					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.MischgruppeSortText)
					});

					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.Bezeichnung)
					});
					break;

				// Neither layout uses Ekf here. Both sort by MischgruppeSortText, then
				// Bezeichnung.
				case AktionenSortEnum.SortNameAsc:
					beschreibungen.Clear();
					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.MischgruppeSortText)
					});

					beschreibungen.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.Bezeichnung)
					});

					beschreibungenAbrufer.Clear();
					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.MischgruppeSortText)
					});

					beschreibungenAbrufer.Add(new FieldSortDescription
					{
						Direction = System.ComponentModel.ListSortDirection.Ascending,
						FieldName = nameof(AktionenAdapterLiveVM.Bezeichnung)
					});
					break;
			}
		}

		/// <summary>
		/// Only moves the tab model to the next quick filter. The grid is changed later through the
		/// Schnellfilter property change.
		/// </summary>
		private void OnFilterClicked(object sender, RoutedEventArgs e)
		{
			if (DataContext != null)
				(DataContext as AktionenListeViewModel).RegionContext.RegionContext.NextSchnellfilter();
		}

		private void ApplySchnellFilter()
		{
			if (DataContext == null)
				return;

			var tabModel = (DataContext as AktionenListeViewModel).RegionContext.RegionContext;
			SetSchnellFilter(tabModel.Schnellfilter);
		}

		/// <summary>
		/// Alle gives a null group, which removes the cross-field filter. Every other mode builds a
		/// group with a single equality filter on one flag field of the row. A value not listed
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		private void SetSchnellFilter(AktionenSchnellfilterEnum schnellFilter)
		{
			CrossFieldRecordFilterGroup cfrfGroup;

			switch (schnellFilter)
			{
				case AktionenSchnellfilterEnum.Alle:
					cfrfGroup = null;
					break;

				case AktionenSchnellfilterEnum.Offen:
					cfrfGroup = new CrossFieldRecordFilterGroup { LogicalOperator = LogicalOperator.Or };
					cfrfGroup.Filters.Add(new CrossFieldRecordFilter
					{
						FieldName = nameof(AktionenAdapterLiveVM.FilterIstNichtFreigegeben),
						Operator = ComparisonOperator.Equals,
						Operand = true
					});
					break;

				case AktionenSchnellfilterEnum.Freigegeben:
					cfrfGroup = new CrossFieldRecordFilterGroup { LogicalOperator = LogicalOperator.Or };
					cfrfGroup.Filters.Add(new CrossFieldRecordFilter
					{
						FieldName = nameof(AktionenAdapterLiveVM.FilterIstFreigegeben),
						Operator = ComparisonOperator.Equals,
						Operand = true
					});
					break;

				case AktionenSchnellfilterEnum.MitWarnung:
					cfrfGroup = new CrossFieldRecordFilterGroup { LogicalOperator = LogicalOperator.Or };
					cfrfGroup.Filters.Add(new CrossFieldRecordFilter
					{
						FieldName = nameof(AktionenAdapterLiveVM.FilterHatWarnung),
						Operator = ComparisonOperator.Equals,
						Operand = true
					});
					break;

				case AktionenSchnellfilterEnum.MitGueltigerMindestmenge:
					cfrfGroup = new CrossFieldRecordFilterGroup { LogicalOperator = LogicalOperator.Or };
					cfrfGroup.Filters.Add(new CrossFieldRecordFilter
					{
						FieldName = nameof(AktionenAdapterLiveVM.FilterMindestmengeUnterschritten),
						Operator = ComparisonOperator.Equals,
						Operand = "true"
					});
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(schnellFilter), schnellFilter, null);
			}

			DataGridAktionen.FieldLayouts[0].CrossFieldRecordFilters = cfrfGroup;

			// Layout 1 gets a clone instead of the same instance, so each layout holds its own
			// group object.
			DataGridAktionen.FieldLayouts[1].CrossFieldRecordFilters = cfrfGroup == null ? null : cfrfGroup.Clone(true) as CrossFieldRecordFilterGroup;
			// The delta-filter flag is set whenever any quick filter other than Alle is active.
			DataGridAktionen.IsDeltaFilterActive = cfrfGroup != null;

			// Das Grid zwingen, dass alle Visiblen Elemente die richtige Darstellung übernehmen
			DataGridAktionen.CheckVisibleRecords();
		}

		/// <summary>
		/// Turns off the delta filter by setting the tab's quick filter back to Alle.
		/// </summary>
		private void DisableDeltaFilterHyperlink_Click(object sender, RoutedEventArgs e)
		{
			if (DataContext != null)
				(DataContext as AktionenListeViewModel).RegionContext.RegionContext.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Alle);
		}
	}
}
