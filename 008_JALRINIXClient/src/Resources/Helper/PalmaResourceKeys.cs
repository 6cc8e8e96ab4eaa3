using System.Windows;

namespace JALRINIX.Common.UI.Ressources.Helper
{
    /// <summary>
    /// Keys of the Palma resources (Controls/Palma_Controls.xaml) that views look up by key.
    /// </summary>
    public static class PalmaResourceKeys
    {
        public static readonly ComponentResourceKey BackgroundTransparantHeader = new ComponentResourceKey(typeof(PalmaResourceKeys), nameof(BackgroundTransparantHeader));
    }
}
