/*
 * A WPF user control that wraps an Infragistics data presenter named XamTree and shows
 * hierarchical archive nodes with selection, enablement, expansion and open/pinned state. When
 * DataSource is replaced, the current selection, active record and expansion flags are read from
 * the old records. The new source is then bound, and those flags are copied back onto new records
 * whose IIdentifyVM keys match. Selection and active item feed a combined SelectedOrActiveItems
 * array that raises a routed event. The optional ForceIsOpen and ForcePinnedState values override
 * IsOpen and IsPinned through coercion, and Visibility always follows IsOpen. When the tree loses
 * keyboard focus while open and unpinned, it closes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using QUAVABEX.Collections;
using QUAVABEX.Threading;
using CommonServiceLocator;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Client.Controls
{
    /// <summary> 
    /// The <see cref="DataSource"/> can be bound to <see cref="ArchiveNodeVM"/>. 
    /// <para/> 
    /// If the enable filter predicate  <see cref="IsItemEnabledPredicate"/> is not null, the excanged data item is checked with this predicate. 
    /// </summary> 
    public partial class ArchiveTree : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Resolved from the service locator in the constructor and used for trace output and for
        /// logging failures of the delayed auto-close.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Handler
        /// </summary>
        private static PropertyChangedCallback CreateSafeChangeHandler(Action<ArchiveTree, DependencyPropertyChangedEventArgs> handler)
        {
            // Wraps a typed handler so that each dependency property callback receives the control
            // already cast; a callback from any object that is not an ArchiveTree (or a subclass)
            // is ignored.
            return (d, e) =>
            {
                if (!(d is ArchiveTree thiz))
                {
                    return;
                }
                handler(thiz, e);
            };
        }

        /// <summary>
        /// Handler
        /// </summary>
        private static CoerceValueCallback CreateSafeCoerceValue(Func<ArchiveTree, object, object> handler)
        {
            // Same cast wrapper for coercion: for a non-ArchiveTree sender the proposed value is
            // returned unchanged.
            return (d, value) =>
                d is ArchiveTree thiz
                    ? handler(thiz, value)
                    : value;
        }

        #region Konstruktoren

        /// <summary>
        /// Registers every dependency property, both routed events and the two shared enablement
        /// predicates. SelectedItems, ActiveItem, IsTreeFocused, IsPinned and IsOpen bind two-way
        /// by default, so changes made inside the control flow back to the bound view model.
        /// </summary>
        static ArchiveTree()
        {
            DataSourceProperty = DependencyProperty.Register(
               nameof(ArchiveTree.DataSource),
               typeof(IEnumerable),
               typeof(ArchiveTree),
               new PropertyMetadata(null, CreateSafeChangeHandler(DataSourceChanged)));

            IsItemEnabledPredicateProperty = DependencyProperty.Register(
                nameof(ArchiveTree.IsItemEnabledPredicate),
                typeof(Func<object, bool>),
                typeof(ArchiveTree),
                new FrameworkPropertyMetadata(null, CreateSafeChangeHandler(IsItemEnabledPredicateChanged)));

            IsLoadingProperty = DependencyProperty.Register(
                nameof(ArchiveTree.IsLoading),
                typeof(bool),
                typeof(ArchiveTree),
                new FrameworkPropertyMetadata(false, CreateSafeChangeHandler(IsLoadingChanged)));

            ReloadCommandProperty = DependencyProperty.Register(
                 nameof(ArchiveTree.ReloadCommand),
                 typeof(ICommand),
                 typeof(ArchiveTree),
                 new PropertyMetadata());

            // The default is 0, which makes ExpandAllAndEnsureSelection expand nothing until a
            // caller sets a positive depth or null.
            ExpandAllRecursionDepthProperty = DependencyProperty.Register(
                 nameof(ArchiveTree.ExpandAllRecursionDepth),
                 typeof(int?),
                 typeof(ArchiveTree),
                 new PropertyMetadata(0));


            SelectedItemsProperty = DependencyProperty.Register(
                nameof(ArchiveTree.SelectedItems),
                 typeof(object[]),
                 typeof(ArchiveTree),
                 new FrameworkPropertyMetadata(
                     null,
                     FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                     CreateSafeChangeHandler(SelectedItemsChanged)));

            ActiveItemProperty = DependencyProperty.Register(
                nameof(ArchiveTree.ActiveItem),
                typeof(object),
                typeof(ArchiveTree),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    CreateSafeChangeHandler(ActiveItemChangedEx)));

            SelectedOrActiveItemsProperty = DependencyProperty.Register(
                nameof(ArchiveTree.SelectedOrActiveItems),
                 typeof(object[]),
                 typeof(ArchiveTree),
                 new FrameworkPropertyMetadata(CreateSafeChangeHandler(SelectedOrActiveItemsChangedHandler)));

            SelectedOrActiveItemsChangedEvent = EventManager.RegisterRoutedEvent(
                "SelectedOrActiveItemsChanged",
                RoutingStrategy.Direct,
                typeof(RoutedEventHandler),
                typeof(ArchiveTree));


            EmptyContentProperty = DependencyProperty.Register(
                 nameof(ArchiveTree.EmptyContent),
                 typeof(UIElement),
                 typeof(ArchiveTree),
                 new FrameworkPropertyMetadata(null, CreateSafeChangeHandler(EmptyContentChanged)));

            EmptyContentLoadingProperty = DependencyProperty.Register(
                nameof(ArchiveTree.EmptyContentLoading),
                typeof(UIElement),
                typeof(ArchiveTree),
                new FrameworkPropertyMetadata(null, CreateSafeChangeHandler(EmptyContentLoadingChanged)));

            IsTreeFocusedProperty = DependencyProperty.Register(
                 nameof(ArchiveTree.IsTreeFocused),
                 typeof(bool),
                 typeof(ArchiveTree),
                 new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CreateSafeChangeHandler(IsTreeFocusedChanged)));

            ForcePinnedStateProperty = DependencyProperty.Register(
                nameof(ArchiveTree.ForcePinnedState),
                typeof(bool?),
                typeof(ArchiveTree),
                new PropertyMetadata((bool?)null, CreateSafeChangeHandler(ForcePinnedStatePropertyChangedCallback)));

            // IsPinned and IsOpen each get a coercion callback, so the matching Force value, when
            // not null, wins over whatever is set or bound.
            IsPinnedProperty = DependencyProperty.Register(
                nameof(ArchiveTree.IsPinned),
                typeof(bool),
                typeof(ArchiveTree),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CreateSafeChangeHandler(IsPinnedPropertyChangedCallback), CreateSafeCoerceValue(IsPinnedPropertyCoerceValue)));

            ForceIsOpenStateProperty = DependencyProperty.Register(
                nameof(ArchiveTree.ForceIsOpen),
                typeof(bool?),
                typeof(ArchiveTree),
                new PropertyMetadata((bool?)null, CreateSafeChangeHandler(ForceIsOpenStatePropertyChangedCallback)));

            IsOpenProperty = DependencyProperty.Register(
                nameof(ArchiveTree.IsOpen),
                typeof(bool),
                typeof(ArchiveTree),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CreateSafeChangeHandler(IsOpenPropertyChangedCallback), CreateSafeCoerceValue(IsOpenPropertyCoerceValue)));


            IsOpenOrPinnedChangedEvent = EventManager.RegisterRoutedEvent(
                "IsOpenOrPinnedChanged",
                RoutingStrategy.Direct,
                typeof(RoutedEventHandler),
                typeof(ArchiveTree));

            // Read-only properties: only this class can write them through the keys, and
            // UpdateIsOpenReadOnlyProps is the only code here that does.
            IsOpenAndUnpinnedPropertyKey = DependencyProperty.RegisterReadOnly(
                nameof(IsOpenAndUnpinned),
                typeof(bool),
                typeof(ArchiveTree),
                new PropertyMetadata());
            IsOpenAndPinnedPropertyKey = DependencyProperty.RegisterReadOnly(
                nameof(IsOpenAndPinned),
                typeof(bool),
                typeof(ArchiveTree),
                new PropertyMetadata());

            // Predicate for IsItemEnabledPredicate: an item that is not an ArchiveNodeVM, a
            // key-only poco, or a node with a null or empty Children collection is enabled; any
            // node that has children is disabled.
            EnableOnlyTreeLeafs = o =>
            {
                var vm = o as ArchiveNodeVM;
                return vm == null || vm.Poco.IsKeyOnly || vm.Children == null || vm.Children.Count == 0;
            };

            // Predicate that enables non-ArchiveNodeVM items, key-only pocos and nodes whose Typ
            // is Lieferanten; every other node type is disabled.
            EnableOnlyRekoLiefNodes = o =>
            {
                var vm = o as ArchiveNodeVM;
                return vm == null || vm.Poco.IsKeyOnly || vm.Typ == ArchiveNodeTyp.Lieferanten;
            };

            // Overrides Visibility for this control: the default becomes Hidden, and the coercion
            // ignores the proposed value, so setting Visibility directly has no lasting effect and
            // only IsOpen decides it.
            UIElement.VisibilityProperty.OverrideMetadata(
                typeof(ArchiveTree),
                new FrameworkPropertyMetadata(
                    Visibility.Hidden,
                    null,
                    CreateSafeCoerceValue(VisibilityCoerceValue))
            );
        }

        /// <summary>
        /// True IsOpen gives Visible, false gives Hidden (never Collapsed), so the control keeps
        /// its layout space while closed. Re-run by IsOpenPropertyChangedCallback.
        /// </summary>
        private static object VisibilityCoerceValue(ArchiveTree thiz, object value)
        {
            return thiz.IsOpen
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        /// <summary>
        /// The logger is fetched before InitializeComponent, so the service locator has to be
        /// configured before any ArchiveTree is created.
        /// </summary>
        public ArchiveTree()
        {
            _logger = ServiceLocator.Current.GetInstance<ILogger<ArchiveTree>>();

            InitializeComponent();

            // The placeholder declared in XAML becomes the initial EmptyContent value; its change
            // handler puts it back into the container. Each container must declare at least one
            // child, or the index throws.
            var emptyContent = EmptyContentContainer.Children[0];
            EmptyContentContainer.Children.Remove(emptyContent); 
            EmptyContent = emptyContent;

            var emptyContentLoading = EmptyContentLoadingContainer.Children[0];
            EmptyContentLoadingContainer.Children.Remove(emptyContentLoading);
            EmptyContentLoading = emptyContentLoading;
        }
        #endregion Konstruktoren

        #region Binding
        #region DataSource
        #region Field
        /// <summary>
        /// Source of the top-level items; each assignment rebinds XamTree and restores state in
        /// DataSourceChanged.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty;

        /// <summary>
        /// Die Data source
        /// </summary>
        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// Passt die XamTree <see cref="DataRecord.IsEnabled"/> wert an <see cref="IsItemEnabledPredicate"/> an.
        /// </summary> 
        private static void DataSourceChanged(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            // Snapshots are taken before XamTree.DataSource is replaced. The first ToList fixes
            // which records were selected at this moment, and the remaining Where/Select only
            // reads data items from that fixed list later.
            var newValue = e.NewValue as IEnumerable;
            var allRecursiveRecords = AllRecursiveRecords(thiz.XamTree);
            var selected = allRecursiveRecords
                .Where(r => r.IsSelected)
                .ToList()
                .Where(r => r.DataItem is IIdentifyVM)
                .Select(r => r.DataItem as IIdentifyVM);

            var active = allRecursiveRecords
                .FirstOrDefault(r => r.IsActive)?.DataItem as IIdentifyVM;

            // Second level used for restoring state: for each record, the data records under its
            // expandable field records. It is matched separately from the flat list against the
            // sub-records of each matched new record.
            var allRecursiveRecords2 = allRecursiveRecords
                .SelectMany(r => r.ChildRecords.Cast<ExpandableFieldRecord>().SelectMany(s => s.ChildRecords))
                .Cast<DataRecord>()
                .ToList();

            var selected2 = allRecursiveRecords2
                .Where(r => r.IsSelected)
                .ToList()
                .Where(r => r.DataItem is IIdentifyVM)
                .Select(r => r.DataItem as IIdentifyVM);
            
            var active2 = allRecursiveRecords2
                .FirstOrDefault(r => r.IsActive)?.DataItem as IIdentifyVM;

            // The expansion memory is reset for the new source, so OnInitializeRecord does not
            // reapply flags stored for data items of the previous source.
            thiz._expansionState = new Dictionary<object, bool>();
            
            // From here on the old records are detached; only the snapshots above still describe
            // the previous state.
            thiz.XamTree.DataSource = newValue;

            var allRecursiveRecords2_new = AllRecursiveRecords(thiz.XamTree);


            // New records get their enabled state right after binding, using the same rule as
            // IsItemEnabledPredicateChanged: a null data item or a null predicate gives enabled.
            foreach (var record in allRecursiveRecords2_new)
            {
                if (record.DataItem == null)
                {
                    record.IsEnabled = true;
                    continue;
                }

                record.IsEnabled = thiz.IsItemEnabledPredicate?.Invoke(record.DataItem) ?? true;
            }

            // Only records that are not filtered out can take over selection or the active state,
            // or become the fallback selection.
            var notFilteredOutRecords = allRecursiveRecords2_new.Where(r => r.IsFilteredOut != true).ToList();


            bool activeWasReSet = false;
            bool selectedWasReSet = false;
            DataRecord firstNewSelected = null;

            // Matches each old record that has an IIdentifyVM data item against every visible new
            // record by key. On a match it copies IsExpanded, and it sets IsSelected or IsActive
            // when the key is among the snapshots; then it matches the sub-records of that pair.
            // Example: old selected key 7 and new record key 7 gives the new record IsSelected and
            // sets firstNewSelected if that is still null.
            for (int i = 0; i < allRecursiveRecords.Count; i++)
            {
                var oldRecordItem = allRecursiveRecords.ElementAt(i);
                var oldData = oldRecordItem.DataItem as IIdentifyVM;
                if (oldData == null)
                {
                    continue;
                }

                List<DataRecord> newSubRecords = null;

                for (int ii = 0; ii < notFilteredOutRecords.Count; ii++)
                {
                    var record = notFilteredOutRecords.ElementAt(ii);
                    var newData = record.DataItem as IIdentifyVM;
                    var newRecord = record;

                    // IsEqualKeySafe returns false when newData is null, so new records without an
                    // IIdentifyVM item never match.
                    if (IsEqualKeySafe(newData, oldData))
                    {
                        // Zustand korrespondierender Records übertragen
                        newRecord.IsExpanded = oldRecordItem.IsExpanded;
                        if (selected.Any(item => IsEqualKeySafe(newData, item)))
                        {
                            // Selektierten Record merken
                            newRecord.IsSelected = true;
                            selectedWasReSet = true;
                            firstNewSelected = firstNewSelected ?? newRecord;
                        }

                        if (IsEqualKeySafe(newData, active))
                        {
                            newRecord.IsActive = true;
                            activeWasReSet = true;
                        }
                        
                        // Only a matched new record supplies sub-records; the else branch clears
                        // the list so sub-record matching runs only for the pair that just
                        // matched.
                        newSubRecords = newRecord.ChildRecords.Cast<ExpandableFieldRecord>().SelectMany(s => s.ChildRecords).Cast<DataRecord>().ToList();
                    } else
                    {
                        newSubRecords = null;
                    }
                    
                    
                    // Within a matched pair, the old sub-records are compared by key with the new
                    // sub-records, and selection and active state are restored from the
                    // second-level snapshots; expansion is not copied at this level.
                    if (newSubRecords != null)
                    {
                        foreach (var subRecord in oldRecordItem.ChildRecords.Cast<ExpandableFieldRecord>()
                                     .SelectMany(s => s.ChildRecords)
                                     .Cast<DataRecord>())
                        {
                            var subData = subRecord.DataItem as IIdentifyVM;
                            if (subData == null)
                            {
                                continue;
                            }

                            for (int ik = 0; ik < newSubRecords.Count; ik++)
                            {
                                var subRecord2 = newSubRecords.ElementAt(ik);
                                var subData2 = subRecord2.DataItem as IIdentifyVM;
                                var newSubRecord = subRecord2;
                                var newSubDataItem = subData2;

                                if (IsEqualKeySafe(newSubDataItem, subData))
                                {
                                    // Zustand korrespondierender Records übertragen
                                    if (selected2.Any(item => IsEqualKeySafe(newSubDataItem, item)))
                                    {
                                        // Selektierten Record merken
                                        newSubRecord.IsSelected = true;
                                        selectedWasReSet = true;
                                        firstNewSelected = firstNewSelected ?? newSubRecord;
                                    }

                                    if (IsEqualKeySafe(newSubDataItem, active2))
                                    {
                                        newSubRecord.IsActive = true;
                                        activeWasReSet = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Fallback: when nothing was restored, the first restored selection or else the first
            // visible record is used. Selection and active state are each set only if they were
            // not already restored. An empty or fully filtered source leaves nothing selected.
            var elem = firstNewSelected ?? notFilteredOutRecords.FirstOrDefault();
            if (elem != null)
            {
                // Einen neuen Record selektieren.
                if (!selectedWasReSet)
                {
                    elem.IsSelected = true;
                }
                
                if (!activeWasReSet)
                {
                    elem.IsActive = true;
                }
            }

            // Scrolls so that the restored or fallback active record is visible.
            if (thiz.XamTree.ActiveRecord != null)
            {
                thiz.XamTree.BringRecordIntoView(thiz.XamTree.ActiveRecord);
            }

            // Placeholder visibility is updated for the new record count, and then the configured
            // expansion depth is applied to the new records.
            thiz.CheckEmpty();
            thiz.ExpandAllAndEnsureSelection();
        }
        #endregion Field
        #endregion DataSource

        #region IsItemEnabledPredicate
        #region FIeld
        public static DependencyProperty IsItemEnabledPredicateProperty;

        public static readonly Func<object, bool> EnableOnlyTreeLeafs;

        public static readonly Func<object, bool> EnableOnlyRekoLiefNodes;

        /// <summary>
        /// Prädikat zum überprüfen ob Element gewählt werden kann.
        /// </summary>
        public Func<object, bool> IsItemEnabledPredicate
        {
            get => (Func<object, bool>)GetValue(IsItemEnabledPredicateProperty);
            set => SetValue(IsItemEnabledPredicateProperty, value);
        }

        /// <summary>
        /// Passt die XamTree <see cref="DataRecord.IsEnabled"/> wert an <see cref="IsItemEnabledPredicate"/> an.
        /// </summary>
        private static void IsItemEnabledPredicateChanged(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            // Re-evaluates every record, at all levels, against the new predicate. A null
            // predicate or a null data item enables the record, so clearing the predicate enables
            // everything.
            foreach (var record in AllRecursiveRecords(thiz.XamTree))
            {
                if (record.DataItem == null)
                {
                    record.IsEnabled = true;
                    continue;
                }

                record.IsEnabled = thiz.IsItemEnabledPredicate?.Invoke(record.DataItem) ?? true;
            }
        }

        #endregion Field

        #region Helper

        /// <summary>
        /// Flattens the presenter's records by walking each top-level record in its unsorted order
        /// through ArchiveTreeModel.PreOrderList. The children of a record are the records of each
        /// of its expandable field records' child record managers. The capacity hint counts only
        /// top-level data items.
        /// </summary>
        private static List<DataRecord> AllRecursiveRecords(DataPresenterBase thiz)
        {
            var list = new List<DataRecord>(thiz.DataItems.Count);

            foreach (var rec in thiz.RecordManager.Unsorted)
            {
                list.AddRange(ArchiveTreeModel.PreOrderList(rec,
                    record => record.HasChildren
                        ? record.ChildRecords.SelectMany(rcd => rcd.ChildRecordManager.Unsorted)
                        : new DataRecord[] { }));
            }

            return list;
        }

        /// <summary>
        /// Null-tolerant key comparison: a null first argument gives false; otherwise the decision,
        /// including how a null second argument is treated, is left to IsEqualKey.
        /// </summary>
        internal static bool IsEqualKeySafe(IIdentifyVM that, IIdentifyVM other)
        {
            if (that == null)
            {
                return false;
            }

            return that.IsEqualKey(other);
        }
        #endregion Helper
        #endregion IsItemEnabledPredicate

        #region IsLoading
        #region Field
        public static readonly DependencyProperty IsLoadingProperty;

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        /// <summary>
        /// The placeholder switches between the loading and empty variants as the flag changes;
        /// when loading ends, XamTree gets focus so the keyboard can be used at once.
        /// </summary>
        private static void IsLoadingChanged(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            thiz.CheckEmpty();

            if (!(bool)e.NewValue)
            {
                thiz.XamTree.Focus();
            }
        }
        #endregion Field

        #endregion IsLoading

        #region ReloadCommand
        #region Field
        public static readonly DependencyProperty ReloadCommandProperty;

        public ICommand ReloadCommand
        {
            get { return (ICommand)GetValue(ReloadCommandProperty); }
            set { SetValue(ReloadCommandProperty, value); }
        }
        #endregion Field
        #endregion ReloadCommand

        #region ExpandAll

        #region Field
        public static readonly DependencyProperty ExpandAllRecursionDepthProperty;

        public int? ExpandAllRecursionDepth 
        {
            get { return (int?)GetValue(ExpandAllRecursionDepthProperty); }
            set { SetValue(ExpandAllRecursionDepthProperty, value); }
        }
        #endregion Field

        #endregion ExpandAll

        #region SelectedItems

        #region Field

        /// <summary>
        /// Builds the value for SelectedOrActiveItems by reference comparison. Null active item
        /// gives SelectedItems or an empty array. Null SelectedItems gives an array with only the
        /// active item. An active item already in the array returns the same array instance.
        /// Otherwise ConcatSingle combines SelectedItems with the active item into a new array, for
        /// example [A, B] with active C gives [A, B, C].
        /// </summary>
        private object[] UnionSelectedAndActiveItems()
        {
            if (ActiveItem == null)
            {
                return SelectedItems ?? Array.Empty<object>();
            }

            if (SelectedItems == null)
            {
                return new[] { ActiveItem };
            }

            if (SelectedItems.Any(x => x == ActiveItem))
            {
                return SelectedItems;
            }

            return SelectedItems.ConcatSingle(ActiveItem).ToArray();
        }
        
        public static readonly DependencyProperty SelectedItemsProperty;

        public object[] SelectedItems
        {
            get { return (object[])GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// Both SelectedItems and ActiveItem recompute the union, so SelectedOrActiveItems stays
        /// current whichever of the two changes.
        /// </summary>
        private static void SelectedItemsChanged(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            thiz.SelectedOrActiveItems = thiz.UnionSelectedAndActiveItems();
        }
        #endregion Field

        #endregion SelectedItems

        #region ActiveItem
        #region Field

        public static readonly DependencyProperty ActiveItemProperty;

        public object ActiveItem
        {
            get
            {
                return GetValue(ActiveItemProperty);
            }
            set { SetValue(ActiveItemProperty, value); }
        }

        private static void ActiveItemChangedEx(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            thiz.SelectedOrActiveItems = thiz.UnionSelectedAndActiveItems();
        }
        #endregion Field
        #endregion ActiveItem

        #region SelectedOrActiveItems
        #region Field

        public static readonly DependencyProperty SelectedOrActiveItemsProperty;

        public object[] SelectedOrActiveItems
        {
            get { return (object[])GetValue(SelectedOrActiveItemsProperty); }
            set { SetValue(SelectedOrActiveItemsProperty, value); }
        }

        /// <summary>
        /// SelectedOrActiveItemsChanged is raised only when the dependency property actually gets a
        /// different value. Returning the same array instance from the union therefore raises no
        /// event.
        /// </summary>
        private static void SelectedOrActiveItemsChangedHandler(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            thiz.RaiseSelectedOrActiveItemsChangedEvent();
        }

        // Routed Event erstellen
        public static readonly RoutedEvent SelectedOrActiveItemsChangedEvent;

        // RoutedEvent Wrapper
        public event RoutedEventHandler SelectedOrActiveItemsChanged
        {
            add { AddHandler(SelectedOrActiveItemsChangedEvent, value); }
            remove { RemoveHandler(SelectedOrActiveItemsChangedEvent, value); }
        }

        private void RaiseSelectedOrActiveItemsChangedEvent()
        {
            var routedEventArgs = new RoutedEventArgs(SelectedOrActiveItemsChangedEvent);
            RaiseEvent(routedEventArgs);
        }
        #endregion Field
        #endregion SelectedOrActiveItems

        #region EmptyContent

        #region Field

        public static readonly DependencyProperty EmptyContentProperty;

        public UIElement EmptyContent
        {
            get { return (UIElement)GetValue(EmptyContentProperty); }
            set { SetValue(EmptyContentProperty, value); }
        }

        /// <summary>
        /// The container holds at most one element: the old content is removed before the new one
        /// is added, and null leaves it empty.
        /// </summary>
        private static void EmptyContentChanged(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            thiz.EmptyContentContainer.Children.Clear();
            if (e.NewValue != null)
            {
                thiz.EmptyContentContainer.Children.Add((UIElement)e.NewValue);
            }
        }

        #endregion Field

        #region EmptyContentLoading

        #region Field

        public static readonly DependencyProperty EmptyContentLoadingProperty;

        public UIElement EmptyContentLoading
        {
            get { return (UIElement)GetValue(EmptyContentLoadingProperty); }
            set { SetValue(EmptyContentLoadingProperty, value); }
        }

        /// <summary>
        /// Same single-child swap as EmptyContentChanged, applied to the loading placeholder
        /// container.
        /// </summary>
        private static void EmptyContentLoadingChanged(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            thiz.EmptyContentLoadingContainer.Children.Clear();
            if (e.NewValue != null)
            {
                thiz.EmptyContentLoadingContainer.Children.Add((UIElement)e.NewValue);
            }
        }

        #endregion Field
        #endregion EmptyContentLoading
        #endregion EmptyContent

        #region IsTreeFocused

        #region Field
        public static readonly DependencyProperty IsTreeFocusedProperty;

        public bool IsTreeFocused
        {
            get { return (bool)GetValue(IsTreeFocusedProperty); }
            set { SetValue(IsTreeFocusedProperty, value); }
        }

        /// <summary>
        /// Only a change to true moves focus; XamTree_LostFocus resets the flag to false, so a
        /// later true is again a change and focuses again.
        /// </summary>
        private static void IsTreeFocusedChanged(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is true)
            {
                thiz.XamTree.Focus();
                // The focus request is repeated at Background priority, after the dispatcher has
                // run pending work of higher priority such as layout, so focus is applied again
                // once that work is done.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => thiz.XamTree.Focus()), DispatcherPriority.Background);
            }
        }
        #endregion Field

        #endregion IsTreeFocused

        #region Pinning

        #region IsPinned
        public static readonly DependencyProperty ForcePinnedStateProperty;

        public bool? ForcePinnedState
        {
            get => (bool?)GetValue(ForcePinnedStateProperty);
            set => SetValue(ForcePinnedStateProperty, value);
        }

        /// <summary>
        /// Re-runs IsPinned coercion so that setting or clearing the override takes effect at once.
        /// Example: ForcePinnedState true makes IsPinned true whatever was bound; setting it back
        /// to null restores the bound or local value.
        /// </summary>
        private static void ForcePinnedStatePropertyChangedCallback(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            thiz.CoerceValue(ArchiveTree.IsPinnedProperty);
        }

        public static readonly DependencyProperty IsPinnedProperty;

        public bool IsPinned
        {
            get => (bool)GetValue(IsPinnedProperty);
            set => SetValue(IsPinnedProperty, value);
        }

        /// <summary>
        /// The derived read-only flags are updated before the routed event is raised, so handlers
        /// already see the new IsOpenAndPinned and IsOpenAndUnpinned.
        /// </summary>
        private static void IsPinnedPropertyChangedCallback(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            thiz.UpdateIsOpenReadOnlyProps();
            thiz.RaiseIsOpenOrPinnedChanged();
        }

        private static object IsPinnedPropertyCoerceValue(ArchiveTree thiz, object baseValue)
        {
            return thiz.ForcePinnedState ?? baseValue;
        }

        /// <summary>
        /// Truth table: open and pinned gives IsOpenAndPinned; open and unpinned gives
        /// IsOpenAndUnpinned; closed makes both false whatever IsPinned is.
        /// </summary>
        private void UpdateIsOpenReadOnlyProps()
        {
            IsOpenAndPinned = IsOpen && IsPinned;
            IsOpenAndUnpinned = IsOpen && !IsPinned;
        }

        public static readonly DependencyProperty ForceIsOpenStateProperty;

        public bool? ForceIsOpen
        {
            get => (bool?)GetValue(ForceIsOpenStateProperty);
            set => SetValue(ForceIsOpenStateProperty, value);
        }

        /// <summary>
        /// Re-coerces IsOpen so the override applies or is released immediately; the change
        /// callback then runs if the effective value changes.
        /// </summary>
        private static void ForceIsOpenStatePropertyChangedCallback(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            thiz.CoerceValue(ArchiveTree.IsOpenProperty);
        }

        public static readonly DependencyProperty IsOpenProperty;

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// Order matters: request focus when opening, update the derived flags, re-coerce
        /// Visibility from the new IsOpen, then raise IsOpenOrPinnedChanged so that listeners see
        /// the final state.
        /// </summary>
        private static void IsOpenPropertyChangedCallback(ArchiveTree thiz, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is false && e.NewValue is true)
            {
                // Opening, we will need to give focus
                thiz.IsTreeFocused = true;
            }

            thiz.UpdateIsOpenReadOnlyProps();

            thiz.CoerceValue(ArchiveTree.VisibilityProperty);
            thiz.RaiseIsOpenOrPinnedChanged();
        }

        /// <summary>
        /// A non-null ForceIsOpen replaces any value set on IsOpen, including the false written by
        /// the focus-loss auto-close.
        /// </summary>
        private static object IsOpenPropertyCoerceValue(ArchiveTree thiz, object baseValue)
        {
            return thiz.ForceIsOpen ?? baseValue;
        }

        public static readonly RoutedEvent IsOpenOrPinnedChangedEvent;

        public event RoutedEventHandler IsOpenOrPinnedChanged
        {
            add => AddHandler(IsOpenOrPinnedChangedEvent, value);
            remove => RemoveHandler(IsOpenOrPinnedChangedEvent, value);
        }

        private void RaiseIsOpenOrPinnedChanged()
        {
            RaiseEvent(new RoutedEventArgs(IsOpenOrPinnedChangedEvent));
        }

        internal static readonly DependencyPropertyKey IsOpenAndUnpinnedPropertyKey;

        public bool IsOpenAndUnpinned
        {
            get => (bool)GetValue(IsOpenAndUnpinnedPropertyKey.DependencyProperty);
            private set => SetValue(IsOpenAndUnpinnedPropertyKey, value);
        }


        internal static readonly DependencyPropertyKey IsOpenAndPinnedPropertyKey;

        public bool IsOpenAndPinned
        {
            get => (bool)GetValue(IsOpenAndPinnedPropertyKey.DependencyProperty);
            private set => SetValue(IsOpenAndPinnedPropertyKey, value);
        }

        #endregion IsPinned

        #endregion Pinning

        #region FieldLayouts
        /// <summary>
        /// Exposes the inner XamTree's collection; Content serialization lets XAML add layouts to
        /// it even though the property has no setter.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ObservableCollection<FieldLayout> FieldLayouts
        {
            get
            {
                return XamTree.FieldLayouts;
            }
        }
        #endregion FieldLayouts

        #endregion Binding

        #region Eventhandler

        /// <summary>
        /// Set on the first Loaded event, so the rest of the Loaded handler runs only once even
        /// when the control is loaded again.
        /// </summary>
        private bool _loaded;

        private void ArchiveTree_Loaded(object sender, RoutedEventArgs e)
        {
            if (_loaded)
            {
                return;
            }

            _loaded = true;
        }

        private void ArchiveTree_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Auto-close rule: when keyboard focus leaves the control while it is open and unpinned, a
        /// delayed check closes it.
        /// </summary>
        private void ArchiveTree_OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsKeyboardFocusWithin && IsOpenAndUnpinned)
            {
                // Waits 50 ms and checks again, so focus that moves away and comes straight back
                // inside does not close the tree. Exceptions from the async work are passed to
                // FireAndLogException together with the logger.
                Dispatcher.InvokeAsync(async () =>
                {
                    await Task.Delay(50);
                    // Skip job if focus comes back
                    if (!IsKeyboardFocusWithin && IsOpenAndUnpinned)
                    {
                        IsOpen = false;
                    }
                }).Task.Unwrap().FireAndLogException(_logger, "Fehler beim schließen des Baumes auf Grund des Keyboard-Fokusverlustes.");
            }
        }

        /// <summary>
        /// Loader sind nicht synchron mit dem Laden des <see cref="SearchTree"/>.
        /// </summary>
        private void XamTree_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Expansion is also applied when XamTree itself loads, not only when DataSource
            // changes.
            ExpandAllAndEnsureSelection();
        }

        private void XamTree_LostFocus(object sender, RoutedEventArgs e)
        {
            // Reset to false so that a later IsTreeFocused = true, including from reopening, is a
            // real change and focuses again.
            this.IsTreeFocused = false;
        }

        private void XamTree_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
        {

        }

        private void XamTree_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyboardKeyDown(sender, e);
        }
        
        
        /// <summary>
        /// Home and End without Ctrl jump to the first or last record across the whole tree; with
        /// Ctrl held they do nothing. Both are always marked handled. Ctrl+PageUp and Ctrl+PageDown
        /// with Ctrl as the only modifier are swallowed; all other keys go on to XamTree.
        /// </summary>
        private void KeyboardKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Home:
                    if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        XamTree.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                    }
                    e.Handled = true;
                    break;

                case Key.End:
                    if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        XamTree.ExecuteCommand(DataPresenterCommands.RecordLastOverall);
                    }
                    e.Handled = true;
                    break;

                case Key.PageUp when e.KeyboardDevice.Modifiers == ModifierKeys.Control:
                case Key.PageDown when e.KeyboardDevice.Modifiers == ModifierKeys.Control:
                    e.Handled = true;
                    break;
            }
        }

        #endregion Eventhandler

        #region Helper

        /// <summary>
        /// Cases: records present hides both placeholders; empty while loading shows the loading
        /// placeholder; empty and not loading shows the empty placeholder. EmptyContentMain is
        /// shown only while one of the two is visible.
        /// </summary>
        private void CheckEmpty(bool forceLoading = false)
        {
            var isEmtpyDatapresenter = !XamTree.Records.Any();
            EmptyContentLoadingContainerContainer.Visibility = isEmtpyDatapresenter && IsLoading
                ? Visibility.Visible
                : Visibility.Collapsed;
            EmptyContentContainer.Visibility = isEmtpyDatapresenter && !IsLoading
                ? Visibility.Visible
                : Visibility.Collapsed;

            var emptyVisible = (new[] { EmptyContentLoadingContainerContainer, EmptyContentContainer })
                .Any(x => x.Visibility == Visibility.Visible);
            EmptyContentMain.Visibility = emptyVisible
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Depth rule: null expands all levels through ExpandAll(true); a positive depth n calls
        /// ExpandAll(n - 1), so 2 becomes ExpandAll(1); 0 or a negative value expands nothing.
        /// </summary>
        private void ExpandAllAndEnsureSelection()
        {
            // ReSharper disable once PossibleNullReferenceException
            _logger.LogTrace("ExpandAllAndEnsureSelection was called.");

            if (ExpandAllRecursionDepth == null)
            {
                XamTree.Records?.ExpandAll(true);
            } 
            else if (ExpandAllRecursionDepth > 0)
            {
                XamTree.Records?.ExpandAll(ExpandAllRecursionDepth.Value - 1);
            }
        }
        
        /// <summary>
        /// Remembers the expanded flag per data item from user expand and collapse events, so
        /// records initialized again for the same data item get that flag back; replaced on each
        /// DataSource change.
        /// </summary>
        private Dictionary<object, bool> _expansionState = new Dictionary<object, bool>();

        private void XamTree_OnRecordExpanded(object sender, RecordExpandedEventArgs e)
        {
            if (e.Record is DataRecord dataRecord)
            {
                _expansionState[dataRecord.DataItem] = dataRecord.IsExpanded;
            }
        }

        private void XamTree_OnRecordCollapsed(object sender, RecordCollapsedEventArgs e)
        {
            if(e.Record is DataRecord dataRecord)
            {
                _expansionState[dataRecord.DataItem] = dataRecord.IsExpanded;
            }
        }

        /// <summary>
        /// Reapplies a remembered expanded flag when a record for a known data item is initialized;
        /// data items with no entry keep the presenter's default.
        /// </summary>
        private void XamTree_OnInitializeRecord(object sender, InitializeRecordEventArgs e)
        {
            if (e.Record is DataRecord dataRecord && _expansionState.TryGetValue(dataRecord.DataItem, out var value))
            {
                dataRecord.IsExpanded = value;
            }
        }

        /// <summary>
        /// Places a neighbouring grid element according to the tree's state: when open and pinned,
        /// it starts at pinnedIdx with pinnedColumnSpan; otherwise it starts at unpinnedIdx and
        /// stretches so its right edge stays in the same column.
        /// </summary>
        public void MoveUiBecauseIsOpenOrPinnedChanged(UIElement otherUi, int unpinnedIdx, int pinnedIdx, int pinnedColumnSpan)
        {
            if (this.IsOpenAndPinned)
            {
                Grid.SetColumn(otherUi, pinnedIdx);
                Grid.SetColumnSpan(otherUi, pinnedColumnSpan);
            }
            else
            {
                Grid.SetColumn(otherUi, unpinnedIdx);
                // Example: unpinnedIdx 0, pinnedIdx 1, span 2 gives column 1 span 2 when pinned
                // and column 0 span 3 otherwise; both end at column 2.
                Grid.SetColumnSpan(otherUi, pinnedColumnSpan + pinnedIdx - unpinnedIdx);
            }
        }
        #endregion Helper
    }
}
