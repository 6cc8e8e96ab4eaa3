/*
 * Hosts an embedded window inside a WPF Decorator, passing show and close calls to a helper
 * created in the constructor. The helper is set to draw a border and calls back into Adjust when
 * it computes its layout.
 */
using System.Windows.Automation;
using System.Windows.Controls;
using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Controls
{
    /// <inheritdoc cref="IEmbeddedWindowHost" />
    public class EmbeddedWindowHost : Decorator, IEmbeddedWindowHost
    {
        private EmbeddedWindowHelper _helper;

        /// <summary>
        ///     Ctor
        /// </summary>
        public EmbeddedWindowHost()
        {
            _helper = new EmbeddedWindowHelper(this)
            {
                BorderAroundControl = true,
                AdjustMeasurements = Adjust
            };
        }

        /// <summary>
        /// The helper calls this with its computed measurements. Only the window width is changed,
        /// and only when the helper has a desired width; the hole width, height and margins pass
        /// through unchanged.
        /// </summary>
        private void Adjust(ref double windowWidth, ref double holeWidth, ref double height, ref double marginLeft, ref double marginRight)
        {
            if (_helper.DesiredWindowWidth.HasValue)
            {
                windowWidth = _helper.DesiredWindowWidth.Value;
            }
        }

        /// <inheritdoc />
        public void CloseEmbeddedWindow(bool shouldAnimate)
        {
            _helper.CloseEmbeddedWindow(shouldAnimate);
        }

        /// <inheritdoc />
        public void ShowEmbeddedWindow(BaseUserControl baseUserControl, bool shouldAnimate)
        {
            _helper.ShowEmbeddedWindow(baseUserControl, shouldAnimate);
        }
    }
}
