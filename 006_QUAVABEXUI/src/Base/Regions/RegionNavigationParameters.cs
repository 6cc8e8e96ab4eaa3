using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using System;

namespace QUAVABEX.UI.Base.Regions
{
    /// <summary>
    /// Wird als NavigationParameters beim RequestNavigate (siehe RegionNavigationAction) mitgegeben,
    /// um Notifikation in das Dialog-Fenster mit Qualifier nachzureichen, so das Prism die Views
    /// nicht neu erzeugt.
    /// </summary>
    public class RegionNavigationParameters : NavigationParameters
    {
        /// <summary>
        /// Keys under which the navigation target finds the notification and the completion
        /// callback.
        /// </summary>
        public const string NavParam_Notification = "notification";
        public const string NavParam_FinishInteraction = "finishInteraction";

        /// <summary>
        /// ctor adds the notification and the finish callback as parameters
        /// </summary>
        /// <param name="notification">The notification parameter.</param>
        public RegionNavigationParameters(INotification notification, Action finishInteraction = null): base()
        {
            Add(NavParam_Notification, notification);
            // Added even when null, so the key is always present. Readers must expect a null
            // callback.
            Add(NavParam_FinishInteraction, finishInteraction);
        }
    }
}
