/*
 * Shows a dialog over and over so the user can manage the matches of one Evidenz. Each time the
 * dialog comes back with ShouldOpenSearch set, a tabbed search dialog opens with immutable
 * snapshots of the current match lists, and the Evidenz Art decides which tabs it offers. A
 * non-null search Result, either AlphascheinPositionPoco or EvidenzPoco items, is merged back into
 * the same lists in place. Unknown items become new active matches, and items found in
 * DeletedPositionen are moved back. The loop ends only when the dialog returns with
 * ShouldOpenSearch false.
 */
using QUAVABEX.Collections;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Carries the dialog's input and is also what it returns; HandleNotification reads its lists
    /// and changes them in place between dialog passes.
    /// </summary>
    public class EvidenzStreichenNotification : Prism.Interactivity.InteractionRequest.Confirmation, INotifyPropertyChanged
    {
        public bool IsReadonly { get; set; }

        public AlphascheinPositionVM AlphascheinPosition { get; set; }

        public EvidenzVM Evidenz { get; internal set; }

        /// <summary>
        /// Active matches; merged search results are appended here, so the list must be non-null
        /// and mutable.
        /// </summary>
        public List<EvidenzMatchPoco> MatchPositionen { get; set; }

        /// <summary>
        /// Matches marked as deleted; it is snapshotted for every search, so it must be non-null,
        /// and entries picked again leave it with Status Aktiv.
        /// </summary>
        public List<EvidenzMatchPoco> DeletedPositionen { get; set; }

        private bool _shouldOpenSearch;
        public bool ShouldOpenSearch
        {
            get => _shouldOpenSearch;
            // PropertyChanged fires only when the value really changes; setting true twice in a
            // row notifies once.
            set
            {
                var oldValue = _shouldOpenSearch;
                _shouldOpenSearch = value;
                if (oldValue != _shouldOpenSearch)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShouldOpenSearch"));
            }
        }

        public string SearchHeader { get; set; }

        public EvidenzVM Result { get; internal set; }

        /// <summary>
        /// When set, the search's FilteredOut list gets one extra match that wraps this evidence's
        /// Poco, next to MatchPositionen.
        /// </summary>
        public EvidenzVM Folgeevidenz { get; internal set; }

        public bool FolgeevidenzAngelegt { get; internal set; }

        public bool IsTurboActive { get; set; }
        public bool IsTurboModusEnabled { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each pass awaits the dialog and goes on with the notification it returns, which need not
        /// be the instance passed in.
        /// </summary>
        internal static async Task<EvidenzStreichenNotification> HandleNotification(EvidenzStreichenNotification notification, DialogInteractionRequest<EvidenzStreichenNotification> evidenzStreichenViewRequest, AsyncDelegateCommand<RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification> showTabsAsDialogCommand)
        {
            do
            {
                // Because of this reassignment, every later read in the pass uses the returned
                // notification, and so does the loop condition.
                notification = await evidenzStreichenViewRequest.Raise(notification);
                if (notification.ShouldOpenSearch)
                {
                    IEnumerable<EvidenzMatchPoco> matches = notification.MatchPositionen;
                    if (notification.Folgeevidenz != null)
                        matches = matches.ConcatSingle(new EvidenzMatchPoco { Evidenz = notification.Folgeevidenz.Poco });
                    RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification evidenzNotification;
                    // Tabs are given by index only; with a triggering Evidenz, tabs 0, 2 and 3 are
                    // enabled and the Art below picks the active one.
                    if (notification.Evidenz != null)
                    {
                        evidenzNotification = new RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification
                        {                           
                            EnabledTabs = new[] { 0, 2, 3 },
                            Breadcrumb = new[] { notification.SearchHeader },
                            Parameter = new RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification.ParameterEvidenzStreichen()
                            {
                                FilteredOut = matches.ToImmutableList(),
                                FilteredIn = notification.DeletedPositionen.ToImmutableList(),
                                AusloesendeEvidenz = notification.Evidenz.Poco
                            }
                        };
                        // For an Art not listed here, ActiveTab keeps its initial value and the
                        // enabled tabs stay 0, 2, 3. Example: a Retoure whose ZuRetoure is set
                        // gets ActiveTab 2 and tabs 0, 2, 3 and 5.
                        if (notification.Evidenz.Art == EvidenzArt.Alphaschein)
                            evidenzNotification.ActiveTab = 0;
                        else if (notification.Evidenz.Art == EvidenzArt.Retoure && notification.Evidenz.ZuRetoure == null)
                            evidenzNotification.ActiveTab = 2;
                        else if (notification.Evidenz.Art == EvidenzArt.Retoure && notification.Evidenz.ZuRetoure != null)
                        {
                            evidenzNotification.ActiveTab = 2;
                            evidenzNotification.EnabledTabs = new[] { 0, 2, 3, 5 };
                        }
                        else if (notification.Evidenz.Art == EvidenzArt.Call_Off)
                            evidenzNotification.ActiveTab = 3;
                        else if (notification.Evidenz.Art == EvidenzArt.Retourenmeldung)
                            evidenzNotification = new RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification
                            {                               
                                ActiveTab = 5,
                                EnabledTabs = new[] { 5 },
                                Breadcrumb = new[] { notification.SearchHeader },
                                Parameter = new RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification.ParameterEvidenzStreichen()
                                {
                                    FilteredOut = matches.ToImmutableList(),
                                    FilteredIn = notification.DeletedPositionen.ToImmutableList(),
                                    AusloesendeEvidenz = notification.Evidenz.Poco
                                }
                            };
                    }
                    else
                    {
                        // With no triggering Evidenz, only tab 5 is offered and AusloesendeEvidenz
                        // stays unset.
                        evidenzNotification = new RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification
                        {                          
                            ActiveTab = 5,
                            EnabledTabs = new[] { 5 },
                            Breadcrumb = new[] { notification.SearchHeader },
                            Parameter = new RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification.ParameterEvidenzStreichen()
                            {
                                FilteredOut = matches.ToImmutableList(),
                                FilteredIn = notification.DeletedPositionen.ToImmutableList()
                            }
                        };
                    }
                    // The search dialog returns its selection in evidenzNotification.Result; a
                    // null Result merges nothing, and the loop just reopens the first dialog if
                    // ShouldOpenSearch is still true.
                    await showTabsAsDialogCommand.ExecuteAsync(evidenzNotification);

                    if (evidenzNotification.Result != null)
                    {
                        IEnumerable<object> selektiertePositionen = null;
                        // Only the two list types below are handled; a Result of any other type is
                        // ignored.
                        switch(evidenzNotification.Result)
                        {
                            case List<AlphascheinPositionPoco> alphapos:
                                selektiertePositionen = alphapos;

                                if (selektiertePositionen == null)
                                    break;

                                foreach (var alphaPosition in selektiertePositionen.Cast<AlphascheinPositionPoco>().ToList())
                                {
                                    // A new match is added only if neither the active nor the
                                    // deleted list already holds the position, compared by key via
                                    // AlphascheinPosition or Evidenz.ZuPosition; a null one never
                                    // counts as the same.
                                    if (!notification.MatchPositionen.Any(p => BetrifftPosition(p, alphaPosition)) && !notification.DeletedPositionen.Any(p => BetrifftPosition(p, alphaPosition)))
                                    {
                                        // Each new match links the picked position to the
                                        // triggering Evidenz and starts as an active Normal match.
                                        notification.MatchPositionen.Add(new EvidenzMatchPoco
                                        {
                                            Art = EvidenzMatchArt.Normal,
                                            Evidenz = notification.Evidenz.Poco,
                                            AlphascheinPosition = alphaPosition,
                                            Status = EvidenzMatchStatus.Aktiv
                                        });
                                    }
                                    // The add above and this restore never both happen for one
                                    // position. If the position is in DeletedPositionen, the add
                                    // is skipped and it is moved back here instead of being
                                    // duplicated. If it is already in MatchPositionen, neither
                                    // step happens.
                                    var geloeschtePosition = notification.DeletedPositionen.FirstOrDefault(p => BetrifftPosition(p, alphaPosition));
                                    if (geloeschtePosition != null)
                                    {
                                        notification.DeletedPositionen.Remove(geloeschtePosition);
                                        // The status is set back to Aktiv before the match rejoins
                                        // the active list.
                                        geloeschtePosition.Status = EvidenzMatchStatus.Aktiv;
                                        notification.MatchPositionen.Add(geloeschtePosition);
                                    }
                                }
                                break;
                            case List<EvidenzPoco> evidenzen:

                                selektiertePositionen = evidenzen;

                                if (selektiertePositionen == null)
                                    break;

                                // This is false when there is no triggering Evidenz or Poco, so
                                // such picks are stored with the picked evidence as Evidenz.
                                var istRetoure = notification.Evidenz?.Poco?.Art == EvidenzArt.Retoure;
                                foreach (var evidenz in selektiertePositionen.Cast<EvidenzPoco>().ToList())
                                {
                                    // Evidences are compared by key on each match's Evidenz, not
                                    // by reference.
                                    if (!notification.MatchPositionen.Any(p => p.Evidenz.EqualsKey(evidenz)) && !notification.DeletedPositionen.Any(p => p.Evidenz.EqualsKey(evidenz)))
                                    {
                                        // The roles swap with istRetoure. For a Retoure trigger,
                                        // Evidenz holds the trigger and EvidenzRetoure the picked
                                        // evidence; otherwise the pick is Evidenz and the trigger
                                        // goes to EvidenzRetoure. Example: trigger Retoure R and
                                        // pick E give Evidenz R, EvidenzRetoure E.
                                        notification.MatchPositionen.Add(new EvidenzMatchPoco
                                        {
                                            Art = EvidenzMatchArt.Normal,
                                            Evidenz = istRetoure ? notification.Evidenz?.Poco : evidenz,
                                            AlphascheinPosition = notification.AlphascheinPosition?.Poco,
                                            EvidenzRetoure = istRetoure ? evidenz : notification.Evidenz?.Poco,
                                            Status = EvidenzMatchStatus.Aktiv
                                        });
                                    }
                                    // This is the same move-back rule as for positions: a deleted
                                    // match with this key leaves DeletedPositionen and rejoins
                                    // MatchPositionen as active.
                                    var geloeschtePosition = notification.DeletedPositionen.FirstOrDefault(p => p.Evidenz.EqualsKey(evidenz));
                                    if (geloeschtePosition != null)
                                    {
                                        notification.DeletedPositionen.Remove(geloeschtePosition);
                                        geloeschtePosition.Status = EvidenzMatchStatus.Aktiv;
                                        notification.MatchPositionen.Add(geloeschtePosition);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            while (notification.ShouldOpenSearch);

            // Returns the last notification the dialog gave back, with its match lists as changed
            // by every merged search.
            return notification;
        }

        /// <summary>
        /// p.Evidenz is read without a null check, so each match passed in must have an Evidenz;
        /// only the two compared values themselves may be null.
        /// </summary>
        private static bool BetrifftPosition(EvidenzMatchPoco p, AlphascheinPositionPoco alphaPosition)
        {
            return (((BasePoco)p.AlphascheinPosition)?.EqualsKey(alphaPosition) ?? false)
                || (((BasePoco)p.Evidenz.ZuPosition)?.EqualsKey(alphaPosition) ?? false);
        }
    }
}
