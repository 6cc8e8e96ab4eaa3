/*
 * Code-behind that, once the control is loaded, fills three named regions with AktionenView on the
 * dispatcher, giving each region its own region manager.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using QUAVABEX.Threading;
using QUAVABEX.UI;
using QUAVABEX.UI.Base.Views;
using Prism.Regions;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Interaction logic for AktionenSessionView.xaml
    /// </summary>
    public partial class AktionenSessionView : BaseUserControl
    {
        public AktionenSessionView()
        {
            InitializeComponent();

            Loaded += (_, __) =>
            {
                var rm = RegionManager;

                // The three steps run one after another with short pauses of 50, 100 and 50 ms,
                // and each region gets a fresh region manager before navigating, so the three
                // views don't share one.
                var task = Dispatcher.InvokeAsync(async () =>
                {
                    await Task.Delay(50);
                    var sammelrabatteRegion = rm.Regions["SammelrabatteRegion"];
                    sammelrabatteRegion.RegionManager = rm.CreateRegionManager();
                    sammelrabatteRegion.NavigationService.RequestNavigate("AktionenView");

                    await Task.Delay(100);
                    var auftragsrabatteRegion = rm.Regions["AuftragsrabatteRegion"];
                    auftragsrabatteRegion.RegionManager = rm.CreateRegionManager();
                    auftragsrabatteRegion.NavigationService.RequestNavigate("AktionenView");

                    await Task.Delay(50);
                    var abruferregion = rm.Regions["AbruferRegion"];
                    abruferregion.RegionManager = rm.CreateRegionManager();
                    abruferregion.NavigationService.RequestNavigate("AktionenView");
                });
                // InvokeAsync yields an operation whose result is the lambda's task; Unwrap gives
                // that inner task, so an exception thrown after an await is logged rather than
                // lost.
                task.Task.Unwrap().FireAndLogException(BDSUILog.Logger, "AktionenSessionView fehler beim Navigieren zu den Views der Tabs.");
            };
        }
    }
}
