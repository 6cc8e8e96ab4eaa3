using System;

namespace QUAVABEX.UI.Controls.Dialogs
{
    /// <summary>
    /// Arguments for date field change.
    /// </summary>
    public class CalendarSelectionEventArgs
        : EventArgs
    {
        /// <summary>
        /// Date from
        /// </summary>
        public DateTime? DateFrom { get; }

        /// <summary>
        /// Date to.
        /// </summary>
        public DateTime? DateTo { get; }

        /// <summary>
        /// Specifies if dates changed from form.
        /// </summary>
        public bool FromMoving { get; }

        /// <summary>
        /// Both dates are nullable and stored as given, so either end of the range may be null; no
        /// ordering between them is checked here.
        /// </summary>
        public CalendarSelectionEventArgs(DateTime? dateFrom, DateTime? dateTo, bool fromMoving)
        {
            DateFrom = dateFrom;
            DateTo = dateTo;
            FromMoving = fromMoving;
        }
    }
}
