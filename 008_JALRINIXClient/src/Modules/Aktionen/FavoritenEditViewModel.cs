/*
 * Edits a working copy of a favorite that arrives in a typed notification, and hands the result
 * back through that notification when saved. OnLoadContent builds the choice lists from
 * FavoritenVM's static dictionaries and wraps the notification's Poco in a new FavoritenVM. It
 * then loads that copy's three quick-filter and three sort values into paired enum and tuple
 * properties, and starts editing. The setters of each pair keep both sides in step, so the view
 * can bind either one. OnValidate rejects empty or duplicate names. OnSave writes the six enum
 * values back into the copy, puts the copy into the notification and sets Confirmed, while
 * OnCancel only clears Confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using QUAVABEX.UI.Base.ViewModels;
using Prism.Regions;
using JALRINIX.Common.Services;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model;
using QUAVABEX.DataModel;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// ViewModel zur Bearbeitung eines Favoriten
    /// </summary>
    public class FavoritenEditViewModel : EditReadonlyViewModel<FavoritenEditNotification>, INavigationAware
    {
        private readonly ILoginService _loginService;
        private readonly IFavoritenService _favoritenService;

        /// <summary>
        /// Set in OnLoadContent to the notification's own Poco, not to the working copy held by
        /// SelectedFavorit.
        /// </summary>
        private FavoritenPoco _favoritBeforeChanges;
        private FavoritenVM _selectedFavorit;
        private string _tabTitle;
        private bool _isOkEnabled;
        /// <summary>
        /// Choice lists of (enum, display text) pairs, filled in OnLoadContent; the view binds its
        /// selections to the matching Selected… tuple properties.
        /// </summary>
        private List<Tuple<AktionenSchnellfilterEnum, string>> _listSchnellfilter;
        private List<Tuple<AktionenSortEnum, string>> _listSortierungen;
        /// <summary>
        /// Same entries as _listSortierungen minus AktionenSortEnum.Kein, so the Abrufer sorting
        /// cannot be set to Kein from this list.
        /// </summary>
        private List<Tuple<AktionenSortEnum, string>> _listSortierungenAbrufer;

        /// <summary>
        /// Each selection is held twice, as an enum and as an (enum, text) tuple; the property
        /// setters below keep both fields consistent.
        /// </summary>
        private AktionenSchnellfilterEnum _selectedSchnellfilterSammelEnum;
        private Tuple<AktionenSchnellfilterEnum, string> _selectedSchnellfilterSammel;

        private AktionenSortEnum _selectedSortierungSammelEnum;
        private Tuple<AktionenSortEnum, string> _selectedSortierungSammel;

        private AktionenSchnellfilterEnum _selectedSchnellfilterAuftragEnum;
        private Tuple<AktionenSchnellfilterEnum, string> _selectedSchnellfilterAuftrag;

        private AktionenSortEnum _selectedSortierungAuftragEnum;
        private Tuple<AktionenSortEnum, string> _selectedSortierungAuftrag;

        private AktionenSchnellfilterEnum _selectedSchnellfilterAbruferEnum;
        private Tuple<AktionenSchnellfilterEnum, string> _selectedSchnellfilterAbrufer;

        private AktionenSortEnum _selectedSortierungAbruferEnum;
        private Tuple<AktionenSortEnum, string> _selectedSortierungAbrufer;

        public FavoritenEditViewModel(IFavoritenService favoritenService, ILoginService loginService)
        {
            _favoritenService = favoritenService;
            _loginService = loginService;
        }

        /// <summary>
        /// ausgewähltes Favorit
        /// </summary>
        public FavoritenVM SelectedFavorit
        {
            get => _selectedFavorit;
            set => SetProperty(ref _selectedFavorit, value);
        }

        /// <summary>
        /// Tab-Bezeichnung
        /// </summary>
        public string TabTitle
        {
            get => _tabTitle;
            set => SetProperty(ref _tabTitle, value);
        }

        /// <summary>
        /// IsOk-button gettable?
        /// </summary>
        public bool IsOkEnabled
        {
            get => _isOkEnabled;
            set => SetProperty(ref _isOkEnabled, value);
        }

        /// <summary>
        /// Für die Bearbeitung von IsSuperuser-Property gesetzt?
        /// </summary>
        public bool CanEditIsSuperuser
        {
            get
            {
                // Asked from the login service on every read; no change notification is raised, so
                // a binding sees the value as it was when it first read it.
                return _loginService.GetIsBridalinUser();
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            // IsCreate chooses only the tab caption; the rest of the loading runs the same way for
            // new and existing favorites.
            if (NotificationTyped.IsCreate)
            {
                TabTitle = "Favoriten erstellen";
            }
            else
            {
                TabTitle = "Favoriten bearbeiten";
            }

            // Neither this view nor its parent asks about unsaved changes on exit.
            ExitBehavior = ExitBehavior.DoNotAskToSave;
            ParentExitBehavior = ExitBehavior.DoNotAskToSave;
            // Turning each dictionary entry into a Tuple gives list items of the same shape as the
            // tuples the selection setters create; Tuple.Equals compares the components, so a
            // freshly built tuple matches its list entry by value.
            ListSchnellfilter = FavoritenVM.EnumResourceFilterDictionary.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToList();
            ListSortierungen = FavoritenVM.EnumResourceSortDictionary.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToList();
            // Only the Kein key is filtered out, and the rest keeps the dictionary's order.
            ListSortierungenAbrufer = FavoritenVM.EnumResourceSortDictionary.Where(kv => kv.Key != AktionenSortEnum.Kein).Select(kv => Tuple.Create(kv.Key, kv.Value)).ToList();

            // Edits go to this new FavoritenVM over CopyDeep's result; the notification's
            // SelectedFavorit is only replaced in OnSave, so cancelling leaves it untouched.
            SelectedFavorit = new FavoritenVM(NotificationTyped.SelectedFavorit.Poco.CopyDeep());
            // On first load every tuple field is still null, so each enum setter builds its tuple
            // even when the value equals the enum default and SetProperty reports no change.
            SelectedSchnellfilterSammelEnum = SelectedFavorit.SchnellfilterSammelrabatte;
            SelectedSchnellfilterAuftragEnum = SelectedFavorit.SchnellfilterAuftragsrabatte;
            SelectedSchnellfilterAbruferEnum = SelectedFavorit.SchnellfilterAbrufer;
            SelectedSortierungSammelEnum = SelectedFavorit.SortierungSammelrabatte;
            SelectedSortierungAuftragEnum = SelectedFavorit.SortierungAuftragsrabatte;
            // If the loaded favorite holds Kein here, the tuple built for it is not one of the
            // entries in ListSortierungenAbrufer.
            SelectedSortierungAbruferEnum = SelectedFavorit.SortierungAbrufer;
            _favoritBeforeChanges = NotificationTyped.SelectedFavorit.Poco;
            // StartEdit runs only after the copy and all six selections are in place; OnStartEdit
            // is kept empty because this method already does the setup.
            StartEdit();
            IsOkEnabled = true;
        }

        protected override void OnStartEdit()
        {
            // do nothing here, see OnLoadContent()
        }

        protected override void OnEndEdit(bool saved)
        {
        }

        /// <summary>
        /// Returns null when no check hits; otherwise returns the first error found, with the name
        /// emptiness checked first.
        /// </summary>
        protected override async Task<ValidationError> OnValidate()
        {
            if (string.IsNullOrWhiteSpace(SelectedFavorit.Bezeichnung))
            {
                return new ValidationError("Die Favoritenbezeichnung ist leer.\nBitte wählen Sie eine eindeutige Favoritenbezeichnung.", "Obleza Digital");
            }

            // Names are compared trimmed and lower-cased. For example, a new user favorite named "
            // Lager " becomes "lager". If ExistingUserFavoriten contains "lager", the original
            // name (null for a new one) differs, so the duplicate error is returned. Keeping the
            // favorite's own unchanged name passes.
            if (NotificationTyped.ExistingUserFavoriten.Contains(SelectedFavorit.Bezeichnung.Trim().ToLower()))
                if (NotificationTyped.SelectedFavorit.Bezeichnung?.Trim().ToLower() != SelectedFavorit.Bezeichnung.Trim().ToLower() && !SelectedFavorit.IstBridalinFavorit)
                    return new ValidationError("Diese Favoritenbezeichnung wird bereits verwendet.\nBitte wählen Sie eine eindeutige Favoritenbezeichnung.", "Obleza Digital");

            // The Bridalin list is checked only for favorites with IstBridalinFavorit set, and the
            // user list above only for the others, so one name can exist once in each list.
            if (NotificationTyped.ExistingBridalinFavoriten.Contains(SelectedFavorit.Bezeichnung.Trim().ToLower()))
                if (NotificationTyped.SelectedFavorit.Bezeichnung?.Trim().ToLower() != SelectedFavorit.Bezeichnung.Trim().ToLower() && SelectedFavorit.IstBridalinFavorit)
                    return new ValidationError("Diese Favoritenbezeichnung wird bereits verwendet.\nBitte wählen Sie eine eindeutige Favoritenbezeichnung.", "Obleza Digital");

            return null;
        }

        /// <summary>
        /// The six selections live in this view model's own fields while editing, so they reach the
        /// favorite only through these assignments.
        /// </summary>
        protected override void OnSave()
        {
            SelectedFavorit.SchnellfilterSammelrabatte = SelectedSchnellfilterSammelEnum;
            SelectedFavorit.SchnellfilterAuftragsrabatte = SelectedSchnellfilterAuftragEnum;
            SelectedFavorit.SchnellfilterAbrufer = SelectedSchnellfilterAbruferEnum;
            SelectedFavorit.SortierungSammelrabatte = SelectedSortierungSammelEnum;
            SelectedFavorit.SortierungAuftragsrabatte = SelectedSortierungAuftragEnum;
            SelectedFavorit.SortierungAbrufer = SelectedSortierungAbruferEnum;

            // The caller reads the edited copy from the notification; Confirmed = true tells it
            // the dialog was saved rather than cancelled.
            NotificationTyped.SelectedFavorit = SelectedFavorit;
            NotificationTyped.Confirmed = true;

            EndEdit();
        }

        protected override bool IsSaveRequiredImpl()
        {
            // Always reporting true makes the base class treat every OK as a change that needs
            // saving.
            return true;
        }

        protected override void OnCancel()
        {
            // Confirmed is cleared before ending the edit, and EndEdit is called only while
            // IsEditable holds.
            NotificationTyped.Confirmed = false;
            if (IsEditable)
            {
                EndEdit();
            }
        }

        /// <summary>
        /// <see cref="ListSchnellfilter"/>
        /// </summary>
        public List<Tuple<AktionenSchnellfilterEnum, string>> ListSchnellfilter
        {
            get => _listSchnellfilter;
            set => SetProperty(ref _listSchnellfilter, value);
        }

        /// <summary>
        /// <see cref="ListSortierungen"/>
        /// </summary>
        public List<Tuple<AktionenSortEnum, string>> ListSortierungen
        {
            get => _listSortierungen;
            set => SetProperty(ref _listSortierungen, value);
        }

        /// <summary>
        /// <see cref="ListSortierungenAbrufer"/>
        /// </summary>
        public List<Tuple<AktionenSortEnum, string>> ListSortierungenAbrufer
        {
            get => _listSortierungenAbrufer;
            set => SetProperty(ref _listSortierungenAbrufer, value);
        }

        /// <summary>
        /// <see cref="SelectedSchnellfilterSammelEnum"/>
        /// </summary>
        public AktionenSchnellfilterEnum SelectedSchnellfilterSammelEnum
        {
            get => _selectedSchnellfilterSammelEnum;
            set
            {
                // SetProperty returns true only when the value changed; the null check covers the
                // first assignment, where the value may equal the field's default and would
                // otherwise leave the tuple unset.
                if (SetProperty(ref _selectedSchnellfilterSammelEnum, value) || this.SelectedSchnellfilterSammel == null)
                {
                    this.SelectedSchnellfilterSammel = new Tuple<AktionenSchnellfilterEnum, string>(this.SelectedSchnellfilterSammelEnum, FavoritenVM.EnumResourceFilterDictionary[SelectedSchnellfilterSammelEnum]);
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSchnellfilterSammel"/>
        /// </summary>
        public Tuple<AktionenSchnellfilterEnum, string> SelectedSchnellfilterSammel
        {
            get => _selectedSchnellfilterSammel;
            set
            {
                if (SetProperty(ref _selectedSchnellfilterSammel, value))
                {
                    // Reverse lookup by display text: the first entry whose text matches wins, and
                    // if none matches FirstOrDefault yields the enum's default key. The enum
                    // setter then builds a new tuple with the same components, and the round trip
                    // stops once a SetProperty call reports no change.
                    this.SelectedSchnellfilterSammelEnum = FavoritenVM.EnumResourceFilterDictionary.FirstOrDefault(x => x.Value == SelectedSchnellfilterSammel.Item2).Key;
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSortierungSammelEnum"/>
        /// </summary>
        public AktionenSortEnum SelectedSortierungSammelEnum
        {
            get => _selectedSortierungSammelEnum;
            set
            {
                if (SetProperty(ref _selectedSortierungSammelEnum, value) || this.SelectedSortierungSammel == null)
                {
                    // The indexer throws KeyNotFoundException for an enum value missing from
                    // EnumResourceSortDictionary.
                    this.SelectedSortierungSammel = new Tuple<AktionenSortEnum, string>(this.SelectedSortierungSammelEnum, FavoritenVM.EnumResourceSortDictionary[SelectedSortierungSammelEnum]);
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSortierungSammel"/>
        /// </summary>
        public Tuple<AktionenSortEnum, string> SelectedSortierungSammel
        {
            get => _selectedSortierungSammel;
            set
            {
                if (SetProperty(ref _selectedSortierungSammel, value))
                {
                    // Same reverse lookup as for the quick filter, against the sort dictionary.
                    this.SelectedSortierungSammelEnum = FavoritenVM.EnumResourceSortDictionary.FirstOrDefault(x => x.Value == SelectedSortierungSammel.Item2).Key;
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSchnellfilterAuftragEnum"/>
        /// </summary>
        public AktionenSchnellfilterEnum SelectedSchnellfilterAuftragEnum
        {
            get => _selectedSchnellfilterAuftragEnum;
            set
            {
                if (SetProperty(ref _selectedSchnellfilterAuftragEnum, value) || this.SelectedSchnellfilterAuftrag == null)
                {
                    // Same pairing as the Sammel quick filter, for the Auftrag selection; OnSave
                    // writes it to SchnellfilterAuftragsrabatte.
                    this.SelectedSchnellfilterAuftrag = new Tuple<AktionenSchnellfilterEnum, string>(this.SelectedSchnellfilterAuftragEnum, FavoritenVM.EnumResourceFilterDictionary[SelectedSchnellfilterAuftragEnum]);
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSchnellfilterAuftrag"/>
        /// </summary>
        public Tuple<AktionenSchnellfilterEnum, string> SelectedSchnellfilterAuftrag
        {
            get => _selectedSchnellfilterAuftrag;
            set
            {
                if (SetProperty(ref _selectedSchnellfilterAuftrag, value))
                {
                    // Looks up by Item2 only, so a tuple with a mismatched enum in Item1 is
                    // corrected to the key that belongs to its text.
                    this.SelectedSchnellfilterAuftragEnum = FavoritenVM.EnumResourceFilterDictionary.FirstOrDefault(x => x.Value == SelectedSchnellfilterAuftrag.Item2).Key;
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSortierungAuftragEnum"/>
        /// </summary>
        public AktionenSortEnum SelectedSortierungAuftragEnum
        {
            get => _selectedSortierungAuftragEnum;
            set
            {
                if (SetProperty(ref _selectedSortierungAuftragEnum, value) || this.SelectedSortierungAuftrag == null)
                {
                    // Built from the full sort dictionary, so Kein is accepted here as well.
                    this.SelectedSortierungAuftrag = new Tuple<AktionenSortEnum, string>(this.SelectedSortierungAuftragEnum, FavoritenVM.EnumResourceSortDictionary[SelectedSortierungAuftragEnum]);
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSortierungAuftrag"/>
        /// </summary>
        public Tuple<AktionenSortEnum, string> SelectedSortierungAuftrag
        {
            get => _selectedSortierungAuftrag;
            set
            {
                if (SetProperty(ref _selectedSortierungAuftrag, value))
                {
                    // The Auftrag sorting uses ListSortierungen, which includes Kein, so every key
                    // can come back through this lookup.
                    this.SelectedSortierungAuftragEnum = FavoritenVM.EnumResourceSortDictionary.FirstOrDefault(x => x.Value == SelectedSortierungAuftrag.Item2).Key;
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSchnellfilterAbruferEnum"/>
        /// </summary>
        public AktionenSchnellfilterEnum SelectedSchnellfilterAbruferEnum
        {
            get => _selectedSchnellfilterAbruferEnum;
            set
            {
                if (SetProperty(ref _selectedSchnellfilterAbruferEnum, value) || this.SelectedSchnellfilterAbrufer == null)
                {
                    // Same pairing as the other quick filters, written back to
                    // SchnellfilterAbrufer in OnSave.
                    this.SelectedSchnellfilterAbrufer = new Tuple<AktionenSchnellfilterEnum, string>(this.SelectedSchnellfilterAbruferEnum, FavoritenVM.EnumResourceFilterDictionary[SelectedSchnellfilterAbruferEnum]);
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSchnellfilterAbrufer"/>
        /// </summary>
        public Tuple<AktionenSchnellfilterEnum, string> SelectedSchnellfilterAbrufer
        {
            get => _selectedSchnellfilterAbrufer;
            set
            {
                if (SetProperty(ref _selectedSchnellfilterAbrufer, value))
                {
                    // Reverse lookup for the Abrufer quick filter, as for the other two filters.
                    this.SelectedSchnellfilterAbruferEnum = FavoritenVM.EnumResourceFilterDictionary.FirstOrDefault(x => x.Value == SelectedSchnellfilterAbrufer.Item2).Key;
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSortierungAbruferEnum"/>
        /// </summary>
        public AktionenSortEnum SelectedSortierungAbruferEnum
        {
            get => _selectedSortierungAbruferEnum;
            set
            {
                if (SetProperty(ref _selectedSortierungAbruferEnum, value) || this.SelectedSortierungAbrufer == null)
                {
                    // The lookup uses the full sort dictionary, not ListSortierungenAbrufer, so a
                    // Kein value still produces a tuple, one with no matching list entry.
                    this.SelectedSortierungAbrufer = new Tuple<AktionenSortEnum, string>(this.SelectedSortierungAbruferEnum, FavoritenVM.EnumResourceSortDictionary[SelectedSortierungAbruferEnum]);
                }
            }
        }

        /// <summary>
        /// <see cref="SelectedSortierungAbrufer"/>
        /// </summary>
        public Tuple<AktionenSortEnum, string> SelectedSortierungAbrufer
        {
            get => _selectedSortierungAbrufer;
            set
            {
                if (SetProperty(ref _selectedSortierungAbrufer, value))
                {
                    // A tuple chosen from ListSortierungenAbrufer never carries Kein, so this
                    // lookup returns a non-Kein key unless two entries share the same text.
                    this.SelectedSortierungAbruferEnum = FavoritenVM.EnumResourceSortDictionary.FirstOrDefault(x => x.Value == SelectedSortierungAbrufer.Item2).Key;
                }
            }
        }
    }
}
