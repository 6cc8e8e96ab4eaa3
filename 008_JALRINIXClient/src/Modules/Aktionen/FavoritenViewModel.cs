/*
 * Drives the favourite toggle. ModifyFavoritenAuswahl switches the favourite held in the region
 * context's SessionViewModel on or off, and OnInitialize sets the tooltip text. All favourite
 * state is read from and written to RegionContext.RegionContext, so apart from the tooltip the
 * view model holds nothing itself.
 */
using System.Threading.Tasks;
using QUAVABEX.UI;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.Modules.Common;
using Unity;

namespace JALRINIX.Client.Modules.Aktionen
{
    public class FavoritenViewModel : WindowViewModel<AktionenNotification, AktionContext>
    {
        public AsyncDelegateCommand ModifyFavoritenAuswahl { get; private set; }
        
        string _favoritenTooltip;

        public FavoritenViewModel()
        {
            ModifyFavoritenAuswahl = new AsyncDelegateCommand(ModifyFavorit);
            
        }

        private Task ModifyFavorit()
        {
            // Activates when no favourite is active and the context's SelectedFavorit has a
            // non-empty Bezeichnung; otherwise, if one is active, it deactivates it.
            if (!RegionContext.RegionContext.SessionViewModel.FavoritIsSelected && 
                    !RegionContext.RegionContext.SelectedFavorit.Bezeichnung.IsNullOrEmpty())
            {
                var favorit = RegionContext.RegionContext.SelectedFavorit;

                // Assigning EmptyFavorit before favorit makes the final assignment a change from
                // EmptyFavorit, even when favorit was already the stored value.
                RegionContext.RegionContext.SessionViewModel.SelectedFavorit = EmptyFavorit;
                RegionContext.RegionContext.SessionViewModel.SelectedFavorit = favorit;
            }
            else if (RegionContext.RegionContext.SessionViewModel.FavoritIsSelected)
            {
                // Deactivation resets the selection on the three headers instead of on
                // SessionViewModel itself.
                RegionContext.RegionContext.SessionViewModel.SammelrabatteHeader.SelectedFavorit = EmptyFavorit;
                RegionContext.RegionContext.SessionViewModel.AuftragsrabatteHeader.SelectedFavorit = EmptyFavorit;
                RegionContext.RegionContext.SessionViewModel.AbruferHeader.SelectedFavorit = EmptyFavorit;
            }

            // Runs synchronously; the completed Task only satisfies AsyncDelegateCommand's
            // signature.
            return Task.CompletedTask;
        }

        FavoritenVM EmptyFavorit
        {
            get { return RegionContext.RegionContext.SessionViewModel.EmptyFavorit; }
        }
        
        
        public string FavoritenTooltip
        {
            get => _favoritenTooltip;
            set { SetProperty(ref _favoritenTooltip, value); }
        }
        #region Initialize
        protected override void OnInitialize()
        {
            base.OnInitialize();
            FavoritenTooltip = "Mit Klick kann der gewählte Favorit aktiviert und deaktiviert werden.\nEin leuchtender Stern bedeutet, dass der Favorit aktiv ist.";
        }
        #endregion
    }
}
