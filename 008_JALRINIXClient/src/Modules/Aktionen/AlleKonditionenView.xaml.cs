/*
 * Keeps its panel in step with an AlleKonditionenViewModel: it rebuilds one KonditionenView per
 * notification when AlleKonditionen changes, and slides MainControl in or out when the view model
 * raises DoOpenAnimation or DoCloseAnimation. The subscription follows the view model whenever it
 * is replaced, and each animation reports its end back through OpenAnimationFinished or
 * CloseAnimationFinished.
 */
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Base.ViewModels;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Interaction logic for AlleKonditionenView.xaml
    /// </summary>
    public partial class AlleKonditionenView
    {
        public AlleKonditionenView()
        {
            InitializeComponent();

            // Moving the handler from the old view model to the new one stops a replaced model
            // from still driving this view; the panel is rebuilt right away so it matches the new
            // model.
            ViewModelChangedAdd<AlleKonditionenViewModel>((vmOld, vmNew) =>
            {
                if (vmOld != null)
                    vmOld.PropertyChanged -= ViewModelPropertyChanged;
                if (vmNew != null)
                    vmNew.PropertyChanged += ViewModelPropertyChanged;
                UpdateKonditionenFromViewModel();
            });

        }

        private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names act only as signals here; their values are not read, and other names
            // are ignored.
            switch (e.PropertyName)
            {
                case nameof(AlleKonditionenViewModel.AlleKonditionen):
                    UpdateKonditionenFromViewModel();
                    break;
                case nameof(AlleKonditionenViewModel.DoCloseAnimation):
                    CloseAnimation();
                    break;
                case nameof(AlleKonditionenViewModel.DoOpenAnimation):
                    OpenAnimation();
                    break;
            }
        }

        // Wird aufgerufen, wenn das ViewModel DoOpenAnimation meldet
        private void OpenAnimation()
        {
            // Storyboard
            Storyboard storyboard = new Storyboard();

            // X-Position von RenderTransform animieren

            var animationX = new DoubleAnimation
            {
                From = 1010,
                To = 0,
            };
            // The path expects MainControl's RenderTransform to be a TranslateTransform; with no
            // Duration set, the slide from 1010 to 0 takes the WPF default of one second.
            Storyboard.SetTargetProperty(animationX, new PropertyPath("(RenderTransform).(TranslateTransform.X)"));
            Storyboard.SetTarget(animationX, MainControl);
            storyboard.Children.Add(animationX);

            // Wenn Animation beendet, dann Bestätigung an ViewModel senden
            storyboard.Completed += (sender, args) =>
            {
                // MainControl is disabled while it moves and is re-enabled here before the view
                // model is told that the slide-in ended.
                MainControl.IsEnabled = true;
                if (DataContext is AlleKonditionenViewModel viewModel)
                    viewModel.OpenAnimationFinished();
            };

            // Steuerelement sperren
            MainControl.IsEnabled = false;

            // Animation starten
            storyboard.Begin();
        }

        // Wird aufgerufen, wenn das ViewModel DoCloseAnimation meldet
        private void CloseAnimation()
        {
            // Storyboard
            Storyboard storyboard = new Storyboard();

            // X-Position von RenderTransform animieren
            var animationX = new DoubleAnimation
            {
                From = 0,
                To = 1010,
            };
            Storyboard.SetTargetProperty(animationX, new PropertyPath("(RenderTransform).(TranslateTransform.X)"));
            Storyboard.SetTarget(animationX, MainControl);
            storyboard.Children.Add(animationX);

            // Wenn Animation beendet, dann Bestätigung an ViewModel senden
            storyboard.Completed += (sender, args) =>
            {
                // The view model's close waits for this call, polling for it for up to 1.25
                // seconds.
                MainControl.IsEnabled = true;
                if (DataContext is AlleKonditionenViewModel viewModel)
                    viewModel.CloseAnimationFinished();
            };

            // Steuerelement sperren
            MainControl.IsEnabled = false;

            //Animation starten
            storyboard.Begin();
        }

        // Generiert die Konditionen-Views aus den im ViewModel übergebenen Notifications
        private void UpdateKonditionenFromViewModel()
        {
            // Clearing first prevents duplicates on a rebuild; if the DataContext is not an
            // AlleKonditionenViewModel, the panel stays empty.
            AlleKonditionen.Children.Clear();
            if (DataContext is AlleKonditionenViewModel viewModel)
            {
                foreach (KonditionenNotification k in viewModel.AlleKonditionen)
                {
                    // Each child view is created through the factory with the Unity container and
                    // its notification, then spaced with 5 units on the right and 30 below.
                    var newView = ViewViewModelFactory.CreateQuavabexView<KonditionenView>(UnityContainer, k);
                    newView.Padding = new Thickness(0, 0, 5, 30);
                    newView.SetGridHeightAuto();
                    AlleKonditionen.Children.Add(newView);
                    // Kommuniziert das Hinzufügen des Views an das ViewModel
                    ViewViewModelFactory.ViewAdded(newView, viewModel);
                }
            }
        }
    }
}
