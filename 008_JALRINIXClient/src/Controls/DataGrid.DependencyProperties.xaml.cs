using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.Modules.Common;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Prism.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Interaction logic for DataGrid.xaml
    /// </summary>
    public partial class DataGrid : UserControl, IEmbeddedWindowHost
    {
        #region Properties

        #region ExportSichtInfoCommand

        public static readonly DependencyProperty ExportSichtInfoCommandProperty =
            DependencyProperty.Register("ExportSichtInfoCommand", typeof(ICommand), typeof(DataGrid),
                new PropertyMetadata(null,
                                     new PropertyChangedCallback(ExportSichtInfoCommandChanged)));

        #endregion // ExportSichtInfoCommand

        #region RefreshCommand

        public static readonly DependencyProperty RefreshCommandProperty =
            DependencyProperty.Register("RefreshCommand", typeof(ICommand), typeof(DataGrid),
                new PropertyMetadata(null,
                                     new PropertyChangedCallback(RefreshCommandChanged)));

        #endregion // RefreshCommand

        #region ConfirmCommand

        public static readonly DependencyProperty ConfirmCommandProperty =
            DependencyProperty.Register("ConfirmCommand", typeof(ICommand), typeof(DataGrid),
                new PropertyMetadata(null,
                                     new PropertyChangedCallback(ConfirmCommandChanged)));

        #endregion // ConfirmCommand

        #region DataSource

        public static readonly DependencyProperty DataSourceProperty =

           DependencyProperty.Register("DataSource", typeof(IEnumerable), typeof(DataGrid),
           new PropertyMetadata(null,
                                new PropertyChangedCallback(DataSourceChanged)));


        #endregion // DataSource

        #region SelectedItems

        /// <summary>
        /// Two-way by default, so a binding without a Mode writes the grid's selection back to the
        /// source.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty
            = DependencyProperty.Register("SelectedItems", typeof(object[]), typeof(DataGrid),
                                          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                        new PropertyChangedCallback(SelectedItemsChanged)));

        #endregion // SelectedItems

        #region ActiveItem

        /// <summary>
        /// Two-way by default; ActiveItemChangedEx runs on every change, whether it comes from the
        /// binding or from the grid.
        /// </summary>
        public static readonly DependencyProperty ActiveItemProperty
            = DependencyProperty.Register("ActiveItem", typeof(object), typeof(DataGrid),
                                          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                        new PropertyChangedCallback(ActiveItemChangedEx)));

#if DATAGRID_REPEAT // repeat: DataGrid.cs declares it
        public delegate void ActiveItemChangedEvent();
#endif

        #endregion // ActiveItem

        #region SelectedOrActiveItems

        /// <summary>
        /// Registered with DependencyProperty.Register, not RegisterReadOnly, so despite the name
        /// this is an ordinary writable property, and SelectedOrActiveItemsProperty below is the
        /// same instance.
        /// </summary>
        public static readonly DependencyProperty SelectedOrActiveItemsPropertyKey
            = DependencyProperty.Register("SelectedOrActiveItems", typeof(object[]), typeof(DataGrid),
                                          new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Alias of SelectedOrActiveItemsPropertyKey; both fields refer to one registration, so
        /// setting either writes the same value.
        /// </summary>
        public static readonly DependencyProperty SelectedOrActiveItemsProperty = SelectedOrActiveItemsPropertyKey;

        #endregion // SelectedOrActiveItems

        #region MarkedItems

        /// <summary>
        /// Defaults to an empty array, not null, so readers get a zero-length array until something
        /// is assigned. The default instance is shared by every DataGrid that keeps the default.
        /// </summary>
        public static readonly DependencyProperty MarkedItemsProperty
            = DependencyProperty.Register("MarkedItems", typeof(object[]), typeof(DataGrid),
                                          new FrameworkPropertyMetadata(Array.Empty<object>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                        new PropertyChangedCallback(MarkedItemsChanged)));

        #endregion // MarkedItems

        #region CellHeight

        /// <summary>
        /// Row cell height in device-independent units, 20 by default; it is two-way, so changes
        /// made inside the grid flow back to the source.
        /// </summary>
        public static readonly DependencyProperty CellHeightProperty =
          DependencyProperty.Register("CellHeight", typeof(double), typeof(DataGrid),
            new FrameworkPropertyMetadata(20.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
              new PropertyChangedCallback(CellHeightChanged)));

        #endregion // CellHeight

        #region EmptyContent, EmptyContentLoading, EmptyContentFiltered

        public static readonly DependencyProperty EmptyContentProperty =
          DependencyProperty.Register("EmptyContent", typeof(UIElement), typeof(DataGrid),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(EmptyContentChanged)));

        public static readonly DependencyProperty EmptyContentLoadingProperty =
          DependencyProperty.Register("EmptyContentLoading", typeof(UIElement), typeof(DataGrid),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(EmptyContentLoadingChanged)));

        public static readonly DependencyProperty EmptyContentFilteredProperty =
          DependencyProperty.Register("EmptyContentFiltered", typeof(UIElement), typeof(DataGrid),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(EmptyContentFilteredChanged)));

        public static readonly DependencyProperty EmptyContentDeltaFilterProperty =
          DependencyProperty.Register("EmptyContentDeltaFilter", typeof(UIElement), typeof(DataGrid),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(EmptyContentDeltaFilterChanged)));

        public static readonly DependencyProperty EmptyContentNoDeltaFilterProperty =
          DependencyProperty.Register("EmptyContentNoDeltaFilter", typeof(UIElement), typeof(DataGrid),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(EmptyContentNoDeltaFilterChanged)));

        #endregion // EmptyContent

        #region IsLoading

        public static readonly DependencyProperty IsLoadingProperty =
          DependencyProperty.Register("IsLoading", typeof(bool), typeof(DataGrid),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsLoadingChanged)));

        #endregion // IsLoading

        #region DataSourceErrorMsg

        public static readonly DependencyProperty DataSourceErrorMsgProperty =
          DependencyProperty.Register("DataSourceErrorMsg", typeof(string), typeof(DataGrid),
            new FrameworkPropertyMetadata());

        #endregion // DataSourceErrorMsg

        #region MenuAreaLeftUI
        public static DependencyProperty MenuAreaLeftUIProperty = DependencyProperty.Register(
             "MenuAreaLeftUI", typeof(FrameworkElement), typeof(DataGrid), new PropertyMetadata()
        );
        #endregion // MenuAreaLeftUI

        #region IsDeltaFilterActive

        /// <summary>
        /// Nullable bool, so a binding can also supply null as a third state besides true and
        /// false; the default is false.
        /// </summary>
        public static readonly DependencyProperty IsDeltaFilterActiveProperty =
            DependencyProperty.Register("IsDeltaFilterActive", typeof(bool?), typeof(DataGrid),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(DeltaFilterActiveChanged)));


        #endregion // IsDeltaFilterActive    

        #region IsFilterActive

        public static readonly DependencyProperty IsFilterActiveProperty =
            DependencyProperty.Register("IsFilterActive", typeof(bool), typeof(DataGrid),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(FilterActiveChanged)));


        #endregion // IsFilterActive  

        #region FilterUI

        public static readonly DependencyProperty FilterUIProperty =
           DependencyProperty.Register("FilterUI", typeof(FrameworkElement), typeof(DataGrid),
           new FrameworkPropertyMetadata());

        #endregion // FilterUI

        #region SortUI

        public static readonly DependencyProperty SortUIProperty =
           DependencyProperty.Register("SortUI", typeof(FrameworkElement), typeof(DataGrid),
           new FrameworkPropertyMetadata());

        #endregion // SortUI

        #region FilterUIToggleCommand

        public static readonly DependencyProperty FilterUIToggleCommandProperty =
           DependencyProperty.Register("FilterUIToggleCommand", typeof(System.Windows.Input.ICommand), typeof(DataGrid));

        #endregion // FilterUIToggleCommand

        #region IsDataGridFocused

        public static readonly DependencyProperty IsDataGridFocusedProperty =
          DependencyProperty.Register("IsDataGridFocused", typeof(bool), typeof(DataGrid),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(IsDataGridFocusedChanged)));

        #endregion // IsDataGridFocused

        #region IsKeyboardCaptureForSearchEnabled

        /// <summary>
        /// Defaults to true and has no change callback; the value is read where keyboard input is
        /// handled.
        /// </summary>
        public static readonly DependencyProperty IsKeyboardCaptureForSearchEnabledProperty =
          DependencyProperty.Register("IsKeyboardCaptureForSearchEnabled", typeof(bool), typeof(DataGrid),
            new FrameworkPropertyMetadata(true));

        #endregion // IsKeyboardCaptureForSearchEnabled

        #region IsSearchFocused

        public static readonly DependencyProperty IsSearchFocusedProperty =
          DependencyProperty.Register("IsSearchFocused", typeof(bool), typeof(DataGrid),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(IsSearchFocusedChanged)));

        #endregion // IsSearchFocused

        #region SearchText

        /// <summary>
        /// Starts as an empty string rather than null, so a search-text change never has to deal
        /// with null unless null is explicitly assigned.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
          DependencyProperty.Register("SearchText", typeof(string), typeof(DataGrid),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(SearchTextChanged)));

        #endregion // SearchText

        #region SearchTextDesired

        /// <summary>
        /// Separate from SearchText, with its own change callback. Both are two-way and start as
        /// empty strings.
        /// </summary>
        public static readonly DependencyProperty SearchTextDesiredProperty =
            DependencyProperty.Register("SearchTextDesired", typeof(string), typeof(DataGrid),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(SearchTextDesiredChanged)));

        #endregion // SearchTextDesired

        #region SearchFieldTooltip
        public static readonly DependencyProperty SearchFieldTooltipProperty
            = DependencyProperty.Register("SearchFieldTooltip", typeof(object), typeof(DataGrid),
                                          new FrameworkPropertyMetadata(new PropertyChangedCallback(SearchTooltipChanged)));

        #endregion //SearchFieldTooltip

        #region LeftRightMarginPerLevel

        /// <summary>
        /// One value per level; null is the default and means no per-level values have been set.
        /// </summary>
        public static readonly DependencyProperty LeftRightMarginPerLevelProperty =
          DependencyProperty.Register("LeftRightMarginPerLevel", typeof(double[]), typeof(DataGrid),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(LeftRightMarginPerLevelChanged)));

        #endregion // LeftRightMarginPerLevel

        #region ActiveCellText

        /// <summary>
        /// Read-only registration: only code that holds this key can set ActiveCellText, and
        /// bindings can only read it.
        /// </summary>
        public static readonly DependencyPropertyKey ActiveCellTextPropertyKey =
          DependencyProperty.RegisterReadOnly("ActiveCellText", typeof(string), typeof(DataGrid),
            new PropertyMetadata());

        public static readonly DependencyProperty ActiveCellTextProperty =
          ActiveCellTextPropertyKey.DependencyProperty;

        #endregion // ActiveCellText

        #region Filter

        /// <summary>
        /// Flags enum: Suche and Differenz can be combined, so Suche | Differenz has the value 3
        /// and None (0) means no filter.
        /// </summary>
        [Flags]
        [TypeConverter(typeof(EnumConverter))]
        public enum FilterTyp
        {
            None = 0,
            Suche = 1,
            Differenz = 2,
        }

        /// <summary>
        /// Defaults to FilterTyp.None and has no change callback, so a new value takes effect only
        /// where it is read.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(FilterTyp), typeof(DataGrid),
            new PropertyMetadata(FilterTyp.None));


        #endregion // Filter      

        #region IsMenuVisible

        public static readonly DependencyProperty IsMenuVisibleProperty =
            DependencyProperty.Register("IsMenuVisible", typeof(bool), typeof(DataGrid),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(IsMenuVisibleChanged)));


        #endregion // IsMenuVisible     

        #region AreNewItemsExpanded

        public static readonly DependencyProperty AreNewItemsExpandedProperty =
          DependencyProperty.Register("AreNewItemsExpanded", typeof(bool), typeof(DataGrid),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        #endregion // AreNewItemsExpanded

        #region IsAutoScrolling

        public static readonly DependencyProperty IsAutoScrollingProperty =
          DependencyProperty.Register("IsAutoScrolling", typeof(bool), typeof(DataGrid),
            new FrameworkPropertyMetadata(true));

        #endregion // IsAutoScrolling

        #region IsReloadEnabled

        public static readonly DependencyProperty IsReloadEnabledProperty =
          DependencyProperty.Register("IsReloadEnabled", typeof(bool), typeof(DataGrid),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(IsReloadEnabledChanged)));

        #endregion // IsReloadEnabled

        #region MarginModusPositionen

        /// <summary>
        /// Plain enum, not flags, so exactly one mode is in effect; None is the default of
        /// MarginModusPositionen.
        /// </summary>
        public enum MarginModi
        {
            None = 0,
            BeforeAndAfterParents = 1,
            AfterVisibleChildren = 2
        }

        public static readonly DependencyProperty MarginModusPositionenProperty =
          DependencyProperty.Register("MarginModusPositionen", typeof(MarginModi), typeof(DataGrid),
            new FrameworkPropertyMetadata((MarginModi.None)));

        #endregion // MarginModusPositionen

        #region IsSammelfreigabeModusActive

        /// <summary>
        /// The registered name "IsSammelfreigabeActive" differs from the field name; XAML bindings
        /// and property-name lookups must use the registered string, not the field name.
        /// </summary>
        public static readonly DependencyProperty IsSammelfreigabeModusActiveProperty =
          DependencyProperty.Register("IsSammelfreigabeActive", typeof(bool), typeof(DataGrid),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsSammelfreigabeActiveChanged)));

        #endregion // IsSammelfreigabeModusActive

        #region CanMarkPredicate

        public static readonly DependencyProperty CanMarkPredicateProperty = DependencyProperty.Register(
            "CanMarkPredicate", typeof(Func<object, bool>), typeof(DataGrid), new FrameworkPropertyMetadata());

        #endregion

        #region IsInsignificant

        /// <summary>
        /// Attached property, so it can be set on elements other than DataGrid through the static
        /// field; it defaults to false.
        /// </summary>
#if DATAGRID_REPEAT // repeat: DataGrid.cs declares it
        public static readonly DependencyProperty IsInsignificantProperty =
            DependencyProperty.RegisterAttached("IsInsignificant", typeof(bool), typeof(DataGrid),
            new PropertyMetadata(false));
#endif

        #endregion // IsInsignificant

        #region GroupByAreaMultiMargin

        /// <summary>
        /// Internal key of a read-only property, so only code in this assembly can set
        /// GroupByAreaMultiMargin.
        /// </summary>
#if DATAGRID_REPEAT // repeat: DataGrid.cs declares it
        internal static readonly DependencyPropertyKey GroupByAreaMultiMarginPropertyKey = DependencyProperty.RegisterReadOnly(
            "GroupByAreaMultiMargin", typeof(Thickness), typeof(DataGrid),
            new PropertyMetadata());
#endif

        #endregion  //GroupByAreaMultiMargin

        #endregion // Properties

        #region Subs
        public class AIT2DragDropField
        {
            public virtual Field Field { get; set; }
            public virtual object Sender { get; set; }
            public virtual bool DragedFromDataGridArea { get; set; }
            public virtual bool DragedFromDataGridHeaderArea { get; set; }
            public virtual bool DragedFromDataGridGroupByArea { get; set; }
        }

        private class HDFieldLayout
        {
            public FieldLength? Width { get; set; }
            public int Row { get; set; }
            public int Column { get; set; }
            public int RowSpan { get; set; }
            public int ColumnSpan { get; set; }
            public string Name { get; set; }
            public FixedFieldLocation FixedLocation { get; set; }
        }

#if DATAGRID_REPEAT // repeat: DataGrid.cs declares it
        public delegate void ResetFinishedEvent();
#endif
        #endregion // Subs

        /// <summary>
        /// Returns false when the first argument is null. Otherwise the comparison is left to
        /// IsEqualKey, including when the second argument is null.
        /// </summary>
        internal static bool areEqual_IIdentifyVMEquals(IIdentifyVM that, IIdentifyVM other)
        {
            if (that is null)
            {
                return false;
            }

            return that.IsEqualKey(other);
        }
    }
}
