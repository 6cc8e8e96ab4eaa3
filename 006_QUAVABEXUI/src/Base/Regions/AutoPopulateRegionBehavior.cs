    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
using System.Windows;
using QUAVABEX.UI.Base.Views;
using Microsoft.Extensions.Logging;
using Prism.Common;
    using Prism.Regions;
    using Prism.Regions.Behaviors;
    using Unity;

    namespace QUAVABEX.UI.Base.Regions
    {
        /// <summary>
        /// RegionBehavior, der versucht Views aus einer statischen Region zu laden.
        /// Er läuft an, sobald der Name und RegionManager gesetzt ist.
        /// Hilfreich um etwa Toolbar-Buttons von UserControls in einem Fenster anzuzeigen.
        /// </summary>
        public class AutoPopulateRegionBehavior : RegionBehavior, IHostAwareRegionBehavior
        {
            private ILogger _logger;

            /// <summary>
            /// Der Schlüssel des Behaviours. Benötigt zur Registrierung des RegionAdapters.
            /// </summary>
            public const string BehaviorKey = "AutoPopulate";

            public AutoPopulateRegionBehavior(ILogger<AutoPopulateRegionBehavior> logger)
            {
                _logger = logger;
            }

            /// <summary>
            /// Das UserControl oder Fenster in der die Region definiert wird.
            /// </summary>
            public DependencyObject HostControl { get; set; }

            /// <summary>
            /// Dieser Aufruf wird genutzt um auf Änderungen der Region über ein PropertyChanged Event zu reagieren.
            /// Zusätzlich wird versucht die Views direkt aus einer Region nachzuladen.
            /// </summary>
            protected override void OnAttach()
            {
                // Subscribed before the check below, so population still starts if Name or
                // RegionManager is only set after attaching.
                Region.PropertyChanged += Region_PropertyChanged;

                // Both a name and a region manager are needed. Otherwise population waits for
                // Region_PropertyChanged.
                if (!string.IsNullOrEmpty(Region.Name) && Region.RegionManager != null)
                {
                    StartPopulatingContent();
                }
            }

            /// <summary>
            /// Versucht Views aus einer Region zu laden.
            /// </summary>
            private void StartPopulatingContent()
            {
                // Views are set up with the container of the enclosing BaseWindow. Without such a
                // window nothing is added.
                var window = FindWindow(HostControl);

                if (window == null)
                {
                    _logger.LogError("Das Fenster, das mit UI Elementen befüllt werden soll, wurde nicht gefunden.");
                    return;
                }

                foreach (var view in CreateViewsToAutoPopulate())
                {
                    // Each view is initialized against the window's container before it enters the
                    // region.
                    ViewViewModelFactory.InitQuavabexView(window.UnityContainer, view);
                    AddViewIntoRegion(view);
                }

                // Durch den Aufruf wird der die Methode OnViewRegistered aufgerufen,
                // sobald eine View in die Region kommt.
                window.UnityContainer.Resolve<IRegionViewRegistry>().ContentRegistered += OnViewRegistered;
            }

            /// <summary>
            /// Sucht die Views, die in der Region definiert sind.
            /// </summary>
            protected IEnumerable<object> CreateViewsToAutoPopulate()
            {
                RegionManager regionManager;

                try
                {
                    // Exceptions during the lookup are logged and yield an empty sequence, so
                    // population adds nothing instead of failing.
                    regionManager = FindRegionManager(HostControl);
                }
                catch (Exception)
                {
                    _logger.LogError("Das Suchen des RegionManagers des Host Controls hat eine Exception verursacht. Wahrscheinlich wird ein UserControl in eine Region geladen, das nicht von BaseUserControl abgeleitet ist oder eine Region in einem Fenster definiert, das nicht von BaseWindow abgeleitet ist.");
                    return Enumerable.Empty<object>();
                }

                // Hier wird der RegionManager nach den Inhalten gefragt.
                try
                {
                    // Asks the found region manager for the contents registered under this
                    // region's name.
                    return regionManager.GetContents(Region.Name);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Das Suchen der UI Elemente in der Region " + Region.Name + " hat zu einer Exception geführt. Vermutlich sollte auf ein Fenster zugegriffen werden, das bereits geschlossen wurde.");
                    return Enumerable.Empty<object>();
                }
            }

            /// <summary>
            /// Fügt eine View in die Region definiert in diesm Behaviour hinein.
            /// </summary>
            protected virtual void AddViewIntoRegion(object viewToAdd)
            {
                // Virtual so derived behaviors can change how a view enters the region.
                Region.Add(viewToAdd);
            }

            private void Region_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // && binds tighter than ||, so a Name change counts only when the name is
                // non-empty, while any RegionManager change passes on to the check below.
                if (e.PropertyName == "Name" && !string.IsNullOrEmpty(Region.Name) || e.PropertyName == "RegionManager")
                {
                    if (!string.IsNullOrEmpty(Region.Name) && Region.RegionManager != null)
                    {
                        StartPopulatingContent();
                    }
                }
            }

            /// <summary>
            /// Wir warten auf das Registered Event welches von PopulateRegion ausgelöst wird.
            /// Wenn eine View in unsere Region gelegt wird, wird diese automatisch hinten drangehängt.
            /// </summary>
            public virtual void OnViewRegistered(object sender, ViewRegisteredEventArgs e)
            {
                // A null argument throws; it is not ignored.
                if (e == null)
                {
                    throw new ArgumentNullException(nameof(e));
                }

                // Registrations for other region names are ignored. Matching views are appended to
                // this region.
                if (e.RegionName == Region.Name)
                {
                    object view = e.GetView();
                    AddViewIntoRegion(view);
                }
            }

            private RegionManager FindRegionManager(DependencyObject dependencyObject)
            {
                // A region manager attached to the element itself wins. "as RegionManager" gives
                // null for any other IRegionManager implementation.
                var regionManager = Prism.Regions.RegionManager.GetRegionManager(dependencyObject);
                if (regionManager != null)
                {
                    return regionManager as RegionManager;
                }

                // Recursion climbs to the root. The BaseUserControl fallback below is only reached
                // for the topmost element, which has no parent.
                DependencyObject parent = this.GetParent(dependencyObject);
                if (parent != null)
                {
                    return this.FindRegionManager(parent);
                }

                if (dependencyObject is BaseUserControl)
                {
                    return (dependencyObject as BaseUserControl).RegionManager as RegionManager;
                }

                return null;
            }

            private DependencyObject GetParent(DependencyObject dependencyObject)
            {
                if (dependencyObject == null)
                {
                    throw new ArgumentNullException();
                }

                // The logical parent comes first. An element without one falls back to its
                // TemplatedParent.
                DependencyObject parent = LogicalTreeHelper.GetParent(dependencyObject);
                if (parent == null)
                {
                    var frameworkElement = dependencyObject as FrameworkElement;
                    if (frameworkElement != null)
                    {
                        parent = frameworkElement.TemplatedParent;
                        if (parent == null)
                        {
                            return null;
                        }

                        // Runs at least once, so the templated parent itself is never returned.
                        // The result is the first logical ancestor that is a FrameworkElement with
                        // a DataContext.
                        do
                        {
                            parent = LogicalTreeHelper.GetParent(parent);
                        }
                        while (parent != null && (!(parent is FrameworkElement) || (parent as FrameworkElement).DataContext == null));
                    }
                }

                return parent;
            }

            private BaseWindow FindWindow(DependencyObject dependencyObject)
            {
                if (dependencyObject == null)
                {
                    throw new ArgumentNullException();
                }

                // The walk stops at the first BaseWindow. It returns null if the root is reached
                // without one.
                if (dependencyObject is BaseWindow)
                {
                    return dependencyObject as BaseWindow;
                }

                DependencyObject parent = this.GetParent(dependencyObject);
                if (parent != null)
                {
                    return this.FindWindow(parent);
                }

                return null;
            }
        }
    }
