namespace QUAVABEX.UI.Base.Views
{
    /// <summary>
    /// View ohne Inhalt für kurze Container. Der Container ist nicht focussierbar.
    /// </summary>
    public class EmptyWindow : BaseWindow
    {
        public EmptyWindow()
            : base(null)
        {
            // Not focusable, so the empty container never takes keyboard focus itself.
            this.Focusable = false;
        }
    }
}
