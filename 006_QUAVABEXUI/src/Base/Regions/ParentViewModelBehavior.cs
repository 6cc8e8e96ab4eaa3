using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Common;
using Prism.Regions;
using Prism.Regions.Behaviors;

namespace QUAVABEX.UI.Base.Regions
{
    /// <summary>
    /// The ParentViewModelBehavior detects when items are added or removed from its associated Region,
    /// and then check for views that are implementing the IParentViewModelAware interface.
    /// Views being added or removed the region passes their ViewModel. This pattern is useful
    /// for sub views that contain a reference to other controls. Such as a detail area.
    /// </summary>
    public class ParentViewModelBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        /// <summary>
        /// The key to identify ParentViewModelBehavior in a <see cref="RegionBehaviorCollection" />
        /// </summary>
        public static readonly string BehaviorKey = "ParentViewModel";

        private DependencyObject hostControl;
        /// <summary>
        /// Views already reported as added. Needed on Reset, which carries no item lists.
        /// </summary>
        private HashSet<object> _knownViews;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentViewModelBehavior" /> class.
        /// </summary>
        public ParentViewModelBehavior()
        {
            this._knownViews = new HashSet<object>();
        }

        /// <summary>
        /// Gets or sets the element that is the host for the region that this behavior extends.
        /// </summary>
        /// <value>The host control.</value>
        public DependencyObject HostControl
        {
            get { return this.hostControl; }
            set
            {
                // The host must be fixed before attaching, because the parent view model is read
                // from it.
                if (this.IsAttached)
                {
                    throw new InvalidOperationException(
                        "The HostControl property cannot be set after Attach method has been called.");
                }
                this.hostControl = value;
            }
        }

        /// <summary>
        /// Starts monitoring the Views collection and notifies the views when they get added or removed from the Region
        /// </summary>
        protected override void OnAttach()
        {
            // Only changes to Views are tracked. Activation and deactivation do not notify the
            // views.
            this.Region.Views.CollectionChanged += this.ViewsOnCollectionChanged;
        }

        private void ViewsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            List<object> removedItems;
            List<object> addedItems;
            switch (e.Action)
            {
                // Move only changes the order, so no view is notified.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    return;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    // Add has no OldItems and Remove has no NewItems. A null list becomes an empty
                    // one, so the loops below handle every action.
                    removedItems = e.OldItems?.Cast<object>().ToList() ?? new List<object>();
                    addedItems = e.NewItems?.Cast<object>().ToList() ?? new List<object>();
                    _knownViews.ExceptWith(removedItems);
                    _knownViews.UnionWith(addedItems);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // Added views are computed before _knownViews changes. After ExceptWith, only
                    // views that are gone are left. With known {A, B} and Views {B, C}: added [C],
                    // removed [A].
                    addedItems = this.Region.Views.Where(v => !this._knownViews.Contains(v)).ToList();
                    _knownViews.ExceptWith(this.Region.Views);

                    removedItems = _knownViews.ToList();
                    _knownViews = new HashSet<object>(this.Region.Views);
                    break;
                default:
                    // Any other action throws.
                    throw new ArgumentOutOfRangeException();

            }
            // Removals are reported before additions, so on Replace the old view hears of it
            // before the new one.
            foreach (object item in removedItems)
            {
                this.RemoveView(item);
            }
            foreach (object item in addedItems)
            {
                this.AddView(item);
            }
        }

        /// <summary>
        /// Alerts a <paramref name="view" /> through the
        /// <see cref="IParentViewModelAware.ViewAdded(IRegion, object)" /> method that and item
        /// is being added to the region.
        /// </summary>
        /// <param name="view">The view that got added.</param>
        private void AddView(object view)
        {
            // The parent view model is read at the moment each view is added, not cached, so it
            // reflects the host's current DataContext.
            MvvmHelpers.ViewAndViewModelAction<IParentViewModelAware>(view,
                (aw) => aw.ViewAdded(this.Region, this.GetParentViewModel()));
        }

        /// <summary>
        /// Alerts a <paramref name="view" /> through the
        /// <see cref="IParentViewModelAware.ViewRemoved(IRegion)" /> method that and item
        /// is being removed from the region.
        /// </summary>
        /// <param name="view">The view that got removed.</param>
        private void RemoveView(object view)
        {
            MvvmHelpers.ViewAndViewModelAction<IParentViewModelAware>(view, (aw) => aw.ViewRemoved(this.Region));
        }

        /// <summary>
        /// Gets the data context of the host control.
        /// </summary>
        /// <returns>The data context of the host control.</returns>
        private object GetParentViewModel()
        {
            // Null if the host is not a FrameworkElement or has no DataContext.
            return   (hostControl as FrameworkElement)?.DataContext;
        }
    }
}
