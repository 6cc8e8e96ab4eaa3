using System.Collections.Generic;
using JALRINIX.Client.Modules.Common;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Carries the chosen favourite and the edit or create mode into the dialog and back out again.
    /// </summary>
    public class FavoritenEditNotification : Confirmation
    {
        public FavoritenVM SelectedFavorit { get; set; }
        public bool IsEdit { get; set; }
        public bool IsCreate { get; set; }
        /// <summary>
        /// Names already in use by the user and by Bridalin, kept in separate lists.
        /// </summary>
        public List<string> ExistingUserFavoriten { get; set; }
        public List<string> ExistingBridalinFavoriten { get; set; }
    }
}
