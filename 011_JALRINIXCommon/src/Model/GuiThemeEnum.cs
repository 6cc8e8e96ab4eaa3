namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Legt fest, welches Theme angewendet wird.
    /// Grund für den Namen: Wird mit jeder WF-Version mehr.
    /// </summary>
    public enum GuiThemeEnum
    {
        /// <summary>
        /// Empfohlen.
        /// </summary>
        Light = 1,
        /// <summary>
        /// Only Light is marked as recommended; Medium and Dark are other choices.
        /// </summary>
        Medium = 2,
        Dark = 3
    }
}
