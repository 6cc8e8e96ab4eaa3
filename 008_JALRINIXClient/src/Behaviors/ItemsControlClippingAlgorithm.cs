/*
 * Hides the trailing children of a panel that would not fit into the height of an items control,
 * and keeps that choice current as layout changes. The constructor subscribes to the control's
 * LayoutUpdated and Loaded events and runs a first check at once. Dispose removes both
 * subscriptions. Each check compares the current heights with the last ones seen and does nothing
 * when both match, so repeated layout passes cost little. Loaded clears that cache so a control
 * shown again is always checked anew.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace JALRINIX.Client.Behaviors
{
    public class ItemsControlClippingAlgorithm : IDisposable
    {
        private readonly ItemsControl _itemsControl;
        private readonly Panel _itemsPanel;

        private readonly ILogger _logger;
        /// <summary>
        /// Slack added to the control height before an item counts as overflowing.
        /// </summary>
        private readonly double _epsilon;
        /// <summary>
        /// -1 never equals a real ActualHeight, so it forces the next check to run.
        /// </summary>
        private double _oldItemsPanelHeight = -1;
        private double _oldSchnellwahlGridHeight = -1;

        public ItemsControlClippingAlgorithm(ItemsControl itemsControl, Panel itemsPanel, ILogger logger, double epsilon = 0.1)
        {
            _itemsControl = itemsControl ?? throw new ArgumentNullException(nameof(itemsControl));
            _itemsPanel = itemsPanel ?? throw new ArgumentNullException(nameof(itemsPanel));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _epsilon = epsilon;
            _itemsControl.LayoutUpdated += ItemsControlOnLayoutUpdated;
            _itemsControl.Loaded += ItemsControlOnLoaded;
            CheckSchnellwahlClipping();
        }

        public void Dispose()
        {
            _itemsControl.LayoutUpdated -= ItemsControlOnLayoutUpdated;
            _itemsControl.Loaded -= ItemsControlOnLoaded;
        }

        private void ItemsControlOnLayoutUpdated(object sender, EventArgs e)
        {
            CheckSchnellwahlClipping();
        }

        private void ItemsControlOnLoaded(object sender, EventArgs e)
        {
            // update clipping on reshows
            _oldItemsPanelHeight = -1;
            _oldSchnellwahlGridHeight = -1;
            CheckSchnellwahlClipping();
        }

        private void CheckSchnellwahlClipping()
        {
            if (_itemsPanel == null)
            {
                return;
            }

            if (!_itemsControl.IsLoaded || !_itemsPanel.IsLoaded)
            {
                return;
            }

            if (_oldItemsPanelHeight == _itemsPanel.ActualHeight &&
                _oldSchnellwahlGridHeight == _itemsControl.ActualHeight)
            {
                return;
            }
            else
            {
                try
                {
                    // Heights are stored before the item checks, so an empty or still-generating
                    // control is not checked again until one of the heights changes.
                    _oldItemsPanelHeight = _itemsPanel.ActualHeight;
                    _oldSchnellwahlGridHeight = _itemsControl.ActualHeight;

                    // Don't bother if there are no items.
                    // Also don't bother if the ItemContainerGenerator is in the middle of doing its job.
                    if (_itemsControl.ItemContainerGenerator.Items.Count == 0
                        || _itemsControl.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        return;
                    }
                    double height = 0;
                    // Cast throws on the first child that is not a ContentPresenter. The catch
                    // below logs it, and that child and the ones after it keep their old
                    // visibility.
                    foreach (ContentPresenter element in _itemsPanel.Children.Cast<ContentPresenter>())
                    {
                        height += element.ActualHeight;
                        // Running sum: with a control 100 high and three items 40 high, the sums
                        // 40 and 80 stay visible, and 120 exceeds 100.1, so the third item is
                        // hidden.
                        bool setHidden = height > _itemsControl.ActualHeight + _epsilon;

                        // Hidden, unlike Collapsed, keeps the item's layout space, so the
                        // children's heights stay as they were.
                        element.Visibility = setHidden ? Visibility.Hidden : Visibility.Visible;
                    }
                }
                catch (Exception e)
                {
                    // be graceful if the behavior is being firesq non-deterministically =(
                    _logger.LogError(e, "Fehler beim aktualisieren der anzuzeigenden Elemente.");
                }
            }
        }
    }
}
