using QUAVABEX.UI.Base.ViewModels;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;
using System.Windows.Markup;
using QUAVABEX.UI.Base;
using ElroZo;
using System.Windows.Xps.Packaging;
using QUAVABEX.UI.Base.Views;
using Prism.Events;

namespace JALRINIX.Client.Controls
{
	/// <summary>
	/// Interaktionslogik für DataGrid.xaml
	/// </summary>
	public partial class DataGrid : UserControl, IEmbeddedWindowHost
	{
		#region Interface for users of control
		/// <summary>
		/// Sets or gets the ToolTipText of the DeltaFilterButton
		/// </summary>
		public string DeltaToolTipText { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the focus is in the search UI.
		/// </summary>
		public bool IsFocusInSearchUI { get; set; }

		/// <summary>
		/// Delegate for the ActiveItemChanged event
		/// </summary>
		public delegate void ActiveItemChangedEvent();
		/// <summary>
		/// Event that is raised every time the ActiveRecord changes
		/// </summary>
		public event ActiveItemChangedEvent ActiveItemChanged;

		/// <summary>
		/// Delegate for the ResetFinished event
		/// </summary>
		public delegate void ResetFinishedEvent();
		/// <summary>
		/// Event that is raised whenever the Data (and Fields) in the Grid were reset
		/// </summary>
		public event ResetFinishedEvent ResetFinished;

		/// <summary>
		/// Raises the ActiveItemChanged event if this subscribed.
		/// </summary>
		internal void RaiseActiveItemChangedEvent()
		{
			// The null-conditional invoke makes raising safe with no subscribers; handlers run
			// synchronously on the caller's thread.
			this.ActiveItemChanged?.Invoke();
		}

		/// <summary>
		/// Raises the ResetFinished event if this subscribed.
		/// </summary>
		internal void RaiseResetFinishedEvent()
		{
			// Raised after data and fields were reset; with no subscribers nothing happens.
			this.ResetFinished?.Invoke();
		}

		/// <summary>
		/// IsInsignificantProperty
		/// </summary>
		public static readonly DependencyProperty IsInsignificantProperty = DependencyProperty.RegisterAttached("IsInsignificant", typeof(bool), typeof(DataGrid));

		/// <summary>
		/// Used to check if the current row is marked as insignificant.
		/// </summary>
		/// <param name="target">The target.</param>
		public static bool GetIsInsignificant(DependencyObject target) => (bool)target.GetValue(IsInsignificantProperty);

		/// <summary>
		/// Used to check if set the current row is insignificant.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="value">if set to <c>true</c> [value].</param>
		public static void SetIsInsignificant(DependencyObject target, bool value) => target.SetValue(IsInsignificantProperty, value);
		#endregion

		#region private member variables
		/// <summary>
		/// Set while the active record is being positioned, so that changes caused by positioning
		/// can be told apart from user-driven ones.
		/// </summary>
		private bool _isPositioning;            // True if we are currently positioning (active record)

        private bool _loaded;
		/// <summary>
		/// Guards against re-entry while the marked items are being changed.
		/// </summary>
		private bool _markedItemsChanging;
		/// <summary>
		/// Read-only property: only this class can set the margin through the key, while outside
		/// code reads it through GroupByAreaMultiMargin.
		/// </summary>
		internal static readonly DependencyPropertyKey GroupByAreaMultiMarginPropertyKey = DependencyProperty.RegisterReadOnly(nameof(GroupByAreaMultiMargin), typeof(Thickness), typeof(DataGrid), new PropertyMetadata(new Thickness(0)));
		
		/// <summary>
		/// Nullable so that "no key seen yet" differs from any real key.
		/// </summary>
		private Key? _lastKey;

		private ICommand _confirmCommand;
		private string _noFilterTooltipLegendText;
		private string _positiveFilterTooltipLegendText;
		private string _negativeFilterTooltipLegendText;
		/// <summary>
		/// The constant string MarkedRecordsS
		/// </summary>
		private const string MARKED_RECORDS_S = "MarkedRecords";
		/// <summary>
		/// The marked records width
		/// </summary>
		private const int MARKED_RECORDS_WIDTH = 35;
		/// <summary>
		/// The sum background default
		/// </summary>
		private readonly object _sumBackgroundDefault;
		/// <summary>
		/// The sum background green
		/// </summary>
		private readonly object _sumBackgroundGreen;
		#endregion
		#region Public Properties

		/// <summary>
		/// Gets the group by area multi margin.
		/// </summary>
		/// <value>
		/// The group by area multi margin.
		/// </value>
		public Thickness GroupByAreaMultiMargin
		{
			// Reads go through the public DependencyProperty of the key, since the key itself is
			// not readable from outside.
			get { return (Thickness)this.GetValue(GroupByAreaMultiMarginPropertyKey.DependencyProperty); }
			// Writes need the key, which keeps the property read-only for bindings and outside
			// code.
			private set { this.SetValue(GroupByAreaMultiMarginPropertyKey, value); }
		}
		/// <summary>
		/// Instance of the dragged field
		/// </summary>
		public AIT2DragDropField DragDropField;
		
		/// <summary>
		/// The _header label area
		/// </summary>
		private HeaderLabelArea _headerLabelArea;
		/// <summary>
		/// Used as a Timer between scrollings
		/// </summary>
		private DispatcherTimer _dtUpdateFieldDragHandlersAfterScroll;
		
		#endregion
		#region Private Properties
		/// <summary>
		/// GroupUndoFields store the state of the groupby fields before any change occurred
		/// </summary>
		private List<FieldSortDescription> _groupUndoFields;
		/// <summary>
		/// _groupIsUndoing flag indicate if the grouping event is caused by groupping undo action
		/// </summary>
		private bool _groupIsUndoing;

        /// <summary>
        /// The default layouts
        /// </summary>
        private List<HDFieldLayout>[] _defaultLayouts;

        /// <summary>
        /// The embedded window helper
        /// </summary>
        private EmbeddedWindowHelper _embeddedWindowHelper;
        #endregion Private Properties


        /// <summary>
        /// Exports the sight information command changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void ExportSichtInfoCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast yields null if the callback is registered on anything other than a
            // DataGrid, and the next line would then throw; these callbacks assume they are only
            // used for DataGrid properties.
            var dataGrid = d as DataGrid;
            var command = e.NewValue as ICommand;
            // The same command drives both the view info button and the article grid's view info
            // button, so replacing the bound value rewires both at once; a null value clears both.
            dataGrid.SichtInfoButton.ButtonCommand = command;
            dataGrid.ArtikelDataGridSichtInfoButton.Command = command;
        }

        /// <summary>
        /// Refreshes the command changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void RefreshCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // As in the other change callbacks, the owner is assumed to be a DataGrid.
            var dataGrid = d as DataGrid;
            var command = e.NewValue as ICommand;
            // The refresh button never gets the bound command directly: it is wrapped so the edit
            // flag is cleared before the command runs, and a null command still clears the flag
            // and then does nothing.
            dataGrid.RefreshButton.Command = new DelegateCommand(() => { dataGrid.ClearEditFlag(); command?.Execute(null); });
        }

        /// <summary>
        /// Confirms the command changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void ConfirmCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = d as DataGrid;
            // The confirm command is only stored here, not attached to a button, so whatever reads
            // _confirmCommand sees the latest bound value, or null when the binding is cleared.
            dataGrid._confirmCommand = e.NewValue as ICommand;
        }
    }
}
