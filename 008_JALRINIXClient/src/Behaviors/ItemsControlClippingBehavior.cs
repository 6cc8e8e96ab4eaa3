using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using QUAVABEX.UI;

namespace JALRINIX.Client.Behaviors
{
    /// <summary>
    /// Hides the items of ItemsControl that do not fit within its height. The associated Panel is
    /// the items panel whose children get hidden.
    /// </summary>
    public class ItemsControlClippingBehavior : Behavior<Panel>
    {
        public static readonly DependencyProperty ItemsControlProperty = DependencyProperty.Register(
            "ItemsControl", typeof(ItemsControl), typeof(ItemsControlClippingBehavior), new PropertyMetadata(default(ItemsControl)));

        public ItemsControl ItemsControl
        {
            get { return (ItemsControl)GetValue(ItemsControlProperty); }
            set { SetValue(ItemsControlProperty, value); }
        }

        private ItemsControlClippingAlgorithm _clippingAlgorithm;
        /// <summary>Called after the behavior is attached to an AssociatedObject.</summary>
        /// <remarks>
        ///             Override this to hook up functionality to the AssociatedObject.
        ///             </remarks>
        protected override void OnAttached()
        {
            base.OnAttached();

            try
            {
                // ItemsControl must already be set when the behavior attaches. If it is null, the
                // constructor throws, the error is logged here and no clipping happens.
                _clippingAlgorithm = new ItemsControlClippingAlgorithm(ItemsControl, this.AssociatedObject,
                    BDSUILog.Logger);
            }
            catch (Exception ex)
            {
                // be graceful upon failure
                BDSUILog.Logger.LogError(ex,
                    "Fehler beim anwenden des ItemsControlClippingBehavior. Die Elemente werden einfach ggf. abgeschnitten werden.");
                // Left null so that OnDetaching skips Dispose.
                _clippingAlgorithm = null;
            }
        }

        /// <summary>Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.</summary>
        /// <remarks>
        ///             Override this to unhook functionality from the AssociatedObject.
        ///             </remarks>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unsubscribes the layout and load handlers so the algorithm stops reacting to the
            // control.
            _clippingAlgorithm?.Dispose();
            _clippingAlgorithm = null;
        }
    }
}
