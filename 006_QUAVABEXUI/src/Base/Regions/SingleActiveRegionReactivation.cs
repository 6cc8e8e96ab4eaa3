using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Regions;

namespace QUAVABEX.UI.Base.Regions
{
    /// <summary>
    /// Bildet eine Region, wie sie für ReLoadOnShow benötigt wird
    /// und DeActivates bereits vorhandene Views.
    /// </summary>
    public class SingleActiveRegionReactivation : Region
    {
        /// <summary>
        /// Views in order of their last activation. The last element is the most recently activated
        /// one.
        /// </summary>
        private List<object> _orderOfActivation = new List<object>();

        public SingleActiveRegionReactivation()
        {
            // Keeps the list in step with Views. Removed or replaced views drop out, and a reset
            // keeps only views still present.
            Views.CollectionChanged += (_, args) =>
            {
                switch (args.Action)
                {
                // Replace lands here too. The new view is not added to the list; it only enters
                // the list when it is activated.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (var oldView in args.OldItems)
                    {
                        _orderOfActivation.Remove(oldView);
                    }

                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    _orderOfActivation = _orderOfActivation.Where(x => Views.Contains(x)).ToList();
                    break;
                }

            };

            // When the last active view leaves while views remain, the most recently activated one
            // is activated again.
            ActiveViews.CollectionChanged += (_, args) =>
            {
                // Nun ist beim Navigieren auf die Wurzel der Hierarchie das alle
                // Views inactive sind. Leider wird trotzdem das Parent Active,
                // das als letztes war .. anschließend deactivaten die nächsten
                // aber das ist keine gute Selbstorganisation für Windows!
                switch (args.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        // Wir nehmen relativ zur Reihenfolge der Aktivierungen immer die letzte
                        // die noch in der Liste der Views enthalten ist.
                        if (!ActiveViews.Any()
                            && Views.Any()
                            && _orderOfActivation.Any())
                        {
                            Activate(_orderOfActivation.Last());
                        }
                        break;
                }

            };
        }

       /// <summary>
       /// Activated die View im Region und deactivated vorher aktive Views.
       /// </summary>
       /// <param name="view"></param>
        public override void Activate(object view)
        {
            // Wir wollen von der zuvor aktiven View ItemMetaData deaktivieren.
            object currentView = ActiveViews.FirstOrDefault();

            // Remove then Add moves a known view to the end, so each view appears once. With order
            // A, B, activating A gives B, A.
            _orderOfActivation.Remove(view);
            _orderOfActivation.Add(view);
            // Activate first, then deactivate the previous view. This way ActiveViews never
            // becomes empty in between, and the reactivation handler does not fire.
            base.Activate(view);

            // The previous view is deactivated only if it is a different view and is still in the
            // region.
            if (currentView != null
                   && currentView != view 
                   && Views.Contains(currentView))
            {
                base.Deactivate(currentView);
            }
        }

        public void RemoveAll()
        {
            // Die Kopie ist imp., da wir während der Enumeration die Collection modifizieren ..
            var meta = ItemMetadataCollection.ToList();
            // Clearing the metadata removes all views. Afterwards the region manager is detached
            // only from entries that still carry this region's manager.
            ItemMetadataCollection.Clear();

            foreach (var view in meta)
            {
                if (view != null && Prism.Regions.RegionManager.GetRegionManager(view) == RegionManager)
                {
                    view.ClearValue(Prism.Regions.RegionManager.RegionManagerProperty);
                }
            }
        }



   }
}
