using System.Linq;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Members of AlphascheinViewModel that its other parts use.
    /// </summary>
    public partial class AlphascheinViewModel
    {
        /// <summary>True when the list holds at least one document (raised after each load).</summary>
        public bool HasPositionen => Positionen != null && Positionen.Any();

        /// <summary>
        /// Greater than 0 while this view model publishes its own SelectedPositionChangedEvent, so that
        /// SelectedPositionChanged ignores the echo.
        /// </summary>
        private int IsSelectedPositionenChanging { get; set; }

        /// <summary>Where LoggingHelper.LogDuration writes the load durations.</summary>
        private ILogger MessageQueue => _logger;

        /// <summary>The filter the last load of the list ran with (the applied filter, else the default).</summary>
        private FilterPoco _alphascheinFilterPoco;

        private void CreateAlphascheinFilterPoco()
        {
            _alphascheinFilterPoco = (IsFiltered ? FilterApplied : null) ?? FilterPoco.CreateDefault();
        }

        /// <summary>
        /// Switches bulk approval (marking) on while the move dialog is open, so the marked source row
        /// shows and the other tabs are locked; switches it off again afterwards.
        /// </summary>
        private void ActivateFreigabe(bool aktiv)
        {
            IsSammelfreigabeActive = aktiv;
        }
    }
}
