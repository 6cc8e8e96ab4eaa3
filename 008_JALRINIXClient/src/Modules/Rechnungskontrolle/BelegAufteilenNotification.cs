/*
 * Passes the source AlphascheinVM, a collection of HerausloesenLieferscheinVM entries, the
 * logged-in user and a LieferscheinHerausloesenArt value to an interaction as a Prism
 * confirmation.
 */
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Prism.Interactivity.InteractionRequest;
using System.Collections.ObjectModel;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public class BelegAufteilenNotification : Confirmation
    {
        public BelegAufteilenNotification(AlphascheinVM quelle, ObservableCollection<HerausloesenLieferscheinVM> teile, UserPoco loggedInUser, LieferscheinHerausloesenArt art)
        {
            Quelle = quelle;
            Teile = teile;
            LoggedInUser = loggedInUser;
            Art = art;
        }

        /// <summary>
        /// Quelle is fixed at construction, while the receiver can replace the other values.
        /// </summary>
        public AlphascheinVM Quelle { get; }
        public ObservableCollection<HerausloesenLieferscheinVM> Teile { get; set; }
        public UserPoco LoggedInUser { get; set; }

        public LieferscheinHerausloesenArt Art { get; set; }
    }
}
