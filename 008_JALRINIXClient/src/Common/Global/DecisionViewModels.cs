using QUAVABEX.UI.Base.ViewModels;

namespace JALRINIX.Client.Common.Global.Constants
{
    /// <summary>
    /// Exit behaviours of the decision dialogs: leaving with changes asks whether to save them
    /// (yes / no).
    /// </summary>
    public static class DecisionViewModels
    {
        public const ExitBehavior exitBehaviorDecisionViewYesNoText = ExitBehavior.Prompt;
    }
}
