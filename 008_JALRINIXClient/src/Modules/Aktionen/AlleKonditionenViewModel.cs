using QUAVABEX.UI.Base.ViewModels;
using System.Linq;
using System.Collections.Generic;
using JALRINIX.Client.Modules.Common;
using Prism.Regions;
using System.Threading.Tasks;
using QUAVABEX.UI.Base.Commands;
using Prism.Commands;
using System.Windows.Input;
using System;
namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// View model of the sliding panel listing all conditions; it coordinates open and close
    /// animations with its view.
    /// </summary>
    public class AlleKonditionenViewModel : WindowViewModel<AlleKonditionenNotification, AktionContext>
    {
        private IList<KonditionenNotification> _alleKonditionen;
        // Nötig für Animationen (erst zusperren, wenn Ziel erreicht)
        private bool _closeAnimationFinished;

        public ICommand HideAndereAktionenCommand { get; private set; }
        public IList<KonditionenNotification> AlleKonditionen
        {
            get => _alleKonditionen;
            set => SetProperty(ref _alleKonditionen, value);
        }

        // Erleichtert Animationen in der View
        // Dient als Trigger, um das Property im ViewModel setzen zu können und die anschließende Animation aufzurufen
        public int DoCloseAnimation { get; }
        /// <summary>
        /// These properties carry no value; raising their change notification is what triggers the
        /// animation in the view.
        /// </summary>
        public int DoOpenAnimation { get; }
        public AlleKonditionenViewModel()
        {
            _alleKonditionen = new List<KonditionenNotification>();
            HideAndereAktionenCommand = new AsyncDelegateCommand(async () =>
            {
                if (RegionContext != null && RegionContext.AktionenViewModel != null)
                    await RegionContext.AktionenViewModel.CloseAndereAktionen();
            });
        }

        // Hinzufügen der Konditionen-Notifications für die Views in den SubRegions
        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            // One condition notification per position, all sharing the parent view model.
            AlleKonditionen = NotificationTyped.Aktionen.Select(aktion => new KonditionenNotification(NotificationTyped.AktionenViewModel) { KontraktZeile = aktion }).ToList();
        }
        // Setzen des Propertys, welches das Animieren triggert
        protected override Task OnShowContent(bool initialShow)
        {
            RaisePropertyChanged(nameof(DoOpenAnimation));
            return base.OnShowContent(initialShow);
        }

        /// <summary>
        /// The animation plays only when the user navigates away and the close succeeded; the wait
        /// is capped at 25 × 50 ms = 1.25 s so a missing completion never blocks closing.
        /// </summary>
        protected async override Task<bool> OnCloseContent(CloseContentReason reason)
        {
            var closed = await base.OnCloseContent(reason);
            // Animieren als asynchronous gestalten, im Grunde aber so Synchronous, damit das Öffnen einer Aktion in der Tatbestand erst beginnt, wenn alle anderen Aktionen geschlossen wurden
            if (reason == CloseContentReason.UserNavigation && closed)
            {
                // Reset before triggering, so a flag left from an earlier close does not end the
                // wait at once.
                _closeAnimationFinished = false;
                RaisePropertyChanged(nameof(DoCloseAnimation));
                // Warten auf "CloseAnimationFinished()" oder 1,25s
                for (int loop = 0; !_closeAnimationFinished && loop < 25; loop++)
                    await Task.Delay(50);
            }
            return closed;
        }

        // Aufgerufen in der View, nach ablaufen der Animation
        public void OpenAnimationFinished()
        {
            // Sichtbarkeit des "Weitere Angebote ausblenden" - Buttons auf Visibility.Visible setzen
            NotificationTyped.AktionenViewModel.ShowCloseAndereAktionen = true;
        }
        // Aufgerufen in der View, nach ablaufen der Animation
        public void CloseAnimationFinished()
        {
            _closeAnimationFinished = true;
        }
    }
}
