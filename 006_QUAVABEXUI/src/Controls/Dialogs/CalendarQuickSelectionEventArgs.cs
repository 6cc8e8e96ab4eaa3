using System;

namespace QUAVABEX.UI.Controls.Dialogs
{
    /// <summary>
    /// Qiuck selection event args.
    /// </summary>
    public class CalendarQuickSelectionEventArgs
        : EventArgs
    {
        /// <summary>
        /// Quick sleection type
        /// </summary>
        public DateSelectorQuickSelectionType Type { get; }

        /// <summary>
        /// Multiplier to increase value in dates.
        /// </summary>
        public int Multiplier { get; }

        /// <summary>
        /// Multiplier is stored unchecked, so zero or negative values reach handlers unchanged and
        /// must be handled there.
        /// </summary>
        public CalendarQuickSelectionEventArgs(DateSelectorQuickSelectionType type, int multiplier)
        {
            Type = type;
            Multiplier = multiplier;
        }
    }
}
