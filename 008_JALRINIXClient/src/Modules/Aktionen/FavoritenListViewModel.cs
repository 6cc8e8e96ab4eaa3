/*
 * Backs a favourites list window. It loads favourites from IFavoritenService into Positionen and
 * offers edit, duplicate, create and delete commands that act on ActivePosition. Edit, duplicate
 * and create open the FavoritenEditNotification dialog through FavoritenEditViewRequest, passing
 * the names of existing user and IstBridalinFavorit entries. On confirmation they call the
 * service, and ReloadData rebuilds Positionen before the saved entry is found again and selected.
 * Duplicate and create first insert a placeholder at index 0 and remove it on cancel. Edit and
 * delete of flagged entries need ILoginService.GetIsBridalinUser to return true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Interactivity.InteractionRequest;

using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;
using JALRINIX.Client.Modules.Common;
using Prism.Commands;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Aktionen
{
    internal class FavoritenListViewModel : WindowViewModel<Confirmation, AktionContext>
    {
        private readonly ILogger _logger;
        private readonly IFavoritenService _favoritenService;
        private readonly ILoginService _loginService;

        /// <summary>
        /// ReloadData replaces this collection as a whole, so FavoritenVM instances held from
        /// before a reload are not in the new collection.
        /// </summary>
        private ObservableCollection<FavoritenVM> _positionen;
        /// <summary>
        /// Commands set this to a one-element array holding ActivePosition, or in create-cancel and
        /// delete to an empty array when nothing is active.
        /// </summary>
        private object[] _selectedPositions;
        /// <summary>
        /// Typed as object; every command casts it to FavoritenVM and treats a failed cast the same
        /// as null.
        /// </summary>
        private object _activePosition;

        public ICommand FavoritenEditCommand { get; }
        public ICommand FavoritenDuplizierenCommand { get; }
        public ICommand FavoritenCreateCommand { get; }
        public ICommand FavoritenDeleteCommand { get; }
        public DialogInteractionRequest<FavoritenEditNotification> FavoritenEditViewRequest { get; private set; }

        public ObservableCollection<FavoritenVM> Positionen
        {
            get { return _positionen; }
            set { SetProperty(ref _positionen, value); }
        }

        public object[] SelectedPositions
        {
            get { return _selectedPositions; }
            set { SetProperty(ref _selectedPositions, value); }
        }

        public object ActivePosition
        {
            get { return _activePosition; }
            set { SetProperty(ref _activePosition, value); }
        }

        public bool CanEditIsSuperuser
        {
            // Favourites with IstBridalinFavorit set may be edited or deleted only when this
            // returns true.
            get => _loginService.GetIsBridalinUser();
        }

        public FavoritenListViewModel(ILogger logger, IFavoritenService favoritenService, ILoginService loginService)
        {
            _logger = logger;
            _favoritenService = favoritenService;
            _loginService = loginService;

            Positionen = new ObservableCollection<FavoritenVM>();

            FavoritenEditViewRequest = new DialogInteractionRequest<FavoritenEditNotification>(new CloseViewStrategy());

            // ObservesProperty re-queries each CanExec whenever ActivePosition raises a change, so
            // edit and delete follow the current row and its IstBridalinFavorit flag.
            FavoritenEditCommand = new AsyncDelegateCommand(FavoritenEditExec, FavoritenEditCanExec).ObservesProperty(() => ActivePosition);
            FavoritenDuplizierenCommand = new AsyncDelegateCommand(FavoritenDuplizierenExec, FavoritenDuplizierenCanExec).ObservesProperty(() => ActivePosition);
            FavoritenCreateCommand = new AsyncDelegateCommand(FavoritenCreateExec, FavoritenCreateCanExec).ObservesProperty(() => ActivePosition);
            FavoritenDeleteCommand = new AsyncDelegateCommand(FavoritenDeleteExec, FavoritenDeleteCanExec).ObservesProperty(() => ActivePosition);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        /// <summary>
        /// Declared async void, so exceptions from ReloadData are caught and logged here, since no
        /// Task exists for a caller to observe.
        /// </summary>
        protected async override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            try
            {
                await ReloadData();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "");
            }
        }

        /// <summary>
        /// Wraps each favourite from the service in a FavoritenVM and replaces Positionen through
        /// its setter, which raises one property change instead of per-item collection events.
        /// </summary>
        private async Task ReloadData()
        {
            var favoriten = _favoritenService.GetFavoriten();
            var result = await Task.Run(() =>
            {
                return favoriten.Select(favorit => new FavoritenVM(favorit));
            });

            Positionen = new ObservableCollection<FavoritenVM>(result);
        }

        #region PositionEdit
        private bool FavoritenEditCanExec()
        {
            var posVM = ActivePosition as FavoritenVM;
            // Null ActivePosition, or a Bridalin favourite for a user without the privilege,
            // disables the command.
            return posVM != null && (!posVM.IstBridalinFavorit || this.CanEditIsSuperuser);
        }

        private async Task FavoritenEditExec()
        {
            var selectedFavorit = ActivePosition as FavoritenVM;

            if (selectedFavorit == null) return;

            // Awaits the dialog result; the notification carries the selected favourite together
            // with the lower-cased names from both helper methods.
            var notification = await FavoritenEditViewRequest.Raise(new FavoritenEditNotification()
            {
                IsCreate = false,
                SelectedFavorit = selectedFavorit,
                ExistingUserFavoriten = GetUserFavoritenBezeichnungen(),
                ExistingBridalinFavoriten = GetBridalinFavoritenBezeichnungen()
            });
            var result = notification;

            if (result.Confirmed)
            {
                try
                {
                    // The Poco of the dialog's SelectedFavorit is what gets saved, and the list is
                    // rebuilt only after the update call returns.
                    _favoritenService.UpdateFavorit(result.SelectedFavorit.Poco);
                    await ReloadData();

                    // ReloadData created new instances, so the saved favourite is found again by
                    // name plus Bridalin flag. SingleOrDefault throws if more than one entry
                    // matches, and that ends up in the catch below.
                    ActivePosition = Positionen?.Where(u => u.Bezeichnung == result.SelectedFavorit.Bezeichnung && result.SelectedFavorit.IstBridalinFavorit == u.IstBridalinFavorit).SingleOrDefault();
                    if (ActivePosition != null) 
                        SelectedPositions = new object[] { ActivePosition };
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "");
                    await this.ShowMessageBox("Beim Ändern des Favoriten ist ein unerwarteter Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);
                }
            }
        }
        #endregion

        #region PositionDuplizieren
        private bool FavoritenDuplizierenCanExec()
        {
            return true;
        }

        private async Task FavoritenDuplizierenExec()
        {
            var selectedFavorit = ActivePosition as FavoritenVM;
            if (selectedFavorit == null) return;

            // Copies the selected Poco with CopyDeep into a new FavoritenVM, which stays at the
            // top of the list as a placeholder while the dialog is open.
            var newFavorit = new FavoritenVM(QUAVABEX.DataModel.CopyableTrait.CopyDeep<FavoritenPoco>(selectedFavorit.Poco));
            Positionen.Insert(0, newFavorit);

            ActivePosition = Positionen[0];

            // These are cleared after the copy is inserted, so it carries neither the source's Id
            // nor its name, and both name helpers skip it because its Bezeichnung is empty.
            newFavorit.Id = 0;
            newFavorit.Bezeichnung = string.Empty;
            // A copy of a Bridalin favourite always becomes a user favourite.
            newFavorit.IstBridalinFavorit = false;

            var notification = await FavoritenEditViewRequest.Raise(new FavoritenEditNotification()
            {
                IsCreate = true,
                SelectedFavorit = newFavorit,
                ExistingUserFavoriten = GetUserFavoritenBezeichnungen(),
                ExistingBridalinFavoriten = GetBridalinFavoritenBezeichnungen()
            });
            var result = notification;

            if (result.Confirmed)
            {
                try
                {
                    // A confirmed copy is saved with CreateFavorit, not UpdateFavorit. The saved
                    // entry is then found with the same name-and-flag lookup used after an edit.
                    _favoritenService.CreateFavorit(result.SelectedFavorit.Poco);
                    await ReloadData();

                    ActivePosition = Positionen?
                        .Where(u => u.Bezeichnung == result.SelectedFavorit.Bezeichnung && 
                            result.SelectedFavorit.IstBridalinFavorit == u.IstBridalinFavorit)
                        .SingleOrDefault();
                    if(ActivePosition != null) 
                        SelectedPositions = new object[] { ActivePosition };
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "");
                    await this.ShowMessageBox("Beim Ändern des Favoriten ist ein unerwarteter Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);
                }
            }
            else
            {
                // On cancel, index 0 is still the placeholder because nothing reloaded the list,
                // and the source entry is selected again as the same instance.
                Positionen.RemoveAt(0);
                ActivePosition = selectedFavorit;
                if(ActivePosition != null)
                    SelectedPositions = new object[] { ActivePosition };
            }   
        }
        #endregion

        #region PositionCreate
        private bool FavoritenCreateCanExec()
        {
            return true;
        }

        private async Task FavoritenCreateExec()
        {
            var previousPosition = ActivePosition;
            // The new entry starts from the service's default Poco; previousPosition keeps the old
            // selection so a cancel can restore it.
            var newFavorit = new FavoritenVM(_favoritenService.GetDefaultFavoriten());
            Positionen.Insert(0, newFavorit);

            // ElementAt(0) is the entry just inserted, so ActivePosition points at the new row
            // while the dialog is open.
            ActivePosition = Positionen?.ElementAt(0);

            var notification = await FavoritenEditViewRequest.Raise(new FavoritenEditNotification()
            {
                IsCreate = true,
                SelectedFavorit = newFavorit,
                ExistingUserFavoriten = GetUserFavoritenBezeichnungen(),
                ExistingBridalinFavoriten = GetBridalinFavoritenBezeichnungen()
            });
            var result = notification;

            if (result.Confirmed)
            {
                try
                {
                    _favoritenService.CreateFavorit(result.SelectedFavorit.Poco);
                    await ReloadData();

                    ActivePosition = Positionen?
                        .Where(u => u.Bezeichnung == result.SelectedFavorit.Bezeichnung && 
                            result.SelectedFavorit.IstBridalinFavorit == u.IstBridalinFavorit)
                        .SingleOrDefault();
                    if (ActivePosition != null) 
                        SelectedPositions = new object[] { ActivePosition };
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "");
                    await this.ShowMessageBox("Beim Ändern des Favoriten ist ein unerwarteter Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);
                }
            }
            else
            {
                // Cancel removes the placeholder and restores the old selection. If there was
                // none, SelectedPositions becomes an empty array rather than keeping the
                // placeholder.
                Positionen.RemoveAt(0);
                ActivePosition = previousPosition;
                if (ActivePosition != null)
                    SelectedPositions = new object[] { ActivePosition };
                else
                    SelectedPositions = new object[0];
            }
        }
        #endregion

        #region PositionDelete
        /// <summary>
        /// Same rule as FavoritenEditCanExec. For example, IstBridalinFavorit true with
        /// GetIsBridalinUser false gives false, and a non-flagged entry gives true for any user.
        /// </summary>
        private bool FavoritenDeleteCanExec()
        {
            var posVM = ActivePosition as FavoritenVM;
            return posVM != null && (!posVM.IstBridalinFavorit || this.CanEditIsSuperuser);
        }

        private async Task FavoritenDeleteExec()
        {
            var selectedFavorit = ActivePosition as FavoritenVM;

            if (selectedFavorit == null) return;

            // Repeats the CanExec rule at run time: non-flagged entries always pass, and flagged
            // ones pass only when GetIsBridalinUser returns true.
            if (!selectedFavorit.IstBridalinFavorit || (selectedFavorit.IstBridalinFavorit && _loginService.GetIsBridalinUser()))
            {
                try
                {
                    var result = await this.ShowMessageBox($"Möchten Sie den Favoriten '{selectedFavorit.Bezeichnung}' wirklich löschen?",
                        MessageType.Question, "Obleza Digital", MessageBoxButton.ButtonsYesNo);
                    // Any answer other than Yes returns here, which skips the reload and
                    // reselection at the end of the method.
                    if (result != MessageBoxButton.ButtonYes) return;
                    _favoritenService.DeleteFavorit(selectedFavorit.Poco);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "");
                    await this.ShowMessageBox("Beim Löschen des Favoriten ist ein unerwarteter Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);
                }
            }
            else if (!_loginService.GetIsBridalinUser())
            {
                await this.ShowMessageBox($"Benutzer können keinen Bridalin-Favoriten löschen.");
            }

            // Runs after a successful delete, after a failed delete and after the privilege
            // message. ActivePosition is then looked up again in the rebuilt Positionen.
            await ReloadData();
            // Matches by Id because ReloadData created new instances. When no entry with that Id
            // is present, ActivePosition becomes null and the selection an empty array.
            ActivePosition = Positionen?.FirstOrDefault(u => u.Id == selectedFavorit.Id);
            SelectedPositions = ActivePosition != null ? new object[] { ActivePosition } : new object[0];
        }
        #endregion

        /// <summary>
        /// Returns trimmed, lower-cased names of non-flagged entries, so " Sale " becomes "sale".
        /// Null or empty names are skipped, including a duplicate placeholder's.
        /// </summary>
        private List<string> GetUserFavoritenBezeichnungen()
        {
            return Positionen
                .Where(favorit => !string.IsNullOrEmpty(favorit.Bezeichnung) && !favorit.IstBridalinFavorit)
                .Select(favorit => favorit.Bezeichnung.Trim().ToLower())
                .ToList();
        }

        /// <summary>
        /// Applies the same normalisation to entries with IstBridalinFavorit set, so the dialog
        /// receives the two name sets separately.
        /// </summary>
        private List<string> GetBridalinFavoritenBezeichnungen()
        {
            return Positionen
                .Where(favorit => !string.IsNullOrEmpty(favorit.Bezeichnung) && favorit.IstBridalinFavorit)
                .Select(favorit => favorit.Bezeichnung.Trim().ToLower())
                .ToList();
        }
    }
}
