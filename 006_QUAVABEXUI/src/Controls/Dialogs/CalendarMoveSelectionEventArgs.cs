using System;

namespace QUAVABEX.UI.Controls.Dialogs
{
    /// <summary>
    /// Move selection event args.
    /// </summary>
    public class CalendarMoveSelectionEventArgs
        : EventArgs
    {
        /// <summary>
        /// Quick sleection type
        /// </summary>
        public DateSelectorQuickSelectionType Type { get; }

        /// <summary>
        /// Move type quantity.
        /// </summary>
        public int Quantity { get; }

        /// <summary>
        /// Quantity is passed through as given; its sign and range are not checked here, so
        /// handlers must accept any int.
        /// </summary>
        public CalendarMoveSelectionEventArgs(DateSelectorQuickSelectionType type, int quantity)
        {
            Type = type;
            Quantity = quantity;
        }
    }
}
