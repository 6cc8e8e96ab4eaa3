/*
 * Carries a date request into the selector dialog and its answer back out, as a Prism
 * Confirmation. Each constructor fixes the mode, single or range, along with the starting
 * selection, the minimum calendar mode and optional bounds. The SetResult overloads store the
 * chosen dates and mark the notification confirmed.
 */
using System;
using Prism.Interactivity.InteractionRequest;
using Infragistics.Windows.Editors;

namespace QUAVABEX.UI.Controls.Dialogs
{
    public class DateSelectorNotification : Confirmation
    {

        public DateSelectorMode SelectorMode { get; }

        public DateTime? SelectionSingle { get; private set; }

        public DateTime? SelectionFrom { get; private set; }

        public DateTime? SelectionTo { get; private set; }

        public CalendarMode MinCalendarMode { get; private set; }
        
        public DateTime? MinDate { get; }

        public DateTime? MaxDate { get; }

        /// <summary>
        /// Single mode leaves SelectionFrom and SelectionTo null; the range constructor likewise
        /// leaves SelectionSingle null.
        /// </summary>
        public DateSelectorNotification(DateTime? selectionSingle, CalendarMode minCalendarMode = CalendarMode.Days, DateTime? minDate = null, DateTime? maxDate = null)
        {
            this.SelectorMode = DateSelectorMode.Single;

            this.SelectionSingle = selectionSingle;

            this.MinCalendarMode = minCalendarMode;

            this.MinDate = minDate;
            this.MaxDate = maxDate;
        }

        public DateSelectorNotification(DateTime? selectionFrom, DateTime? selectionTo, CalendarMode minCalendarMode = CalendarMode.Days, DateTime? minDate = null, DateTime? maxDate = null)
        {
            this.SelectorMode = DateSelectorMode.Range;
            this.SelectionFrom = selectionFrom;

            this.SelectionTo = selectionTo;

            this.MinCalendarMode = minCalendarMode;

            this.MinDate = minDate;
            this.MaxDate = maxDate;

        }

        /// <summary>
        /// Callers such as ShowRange copy dates back only when Confirmed is true; a notification
        /// never passed to SetResult keeps Confirmed at its default of false.
        /// </summary>
        public void SetResult(DateTime? selectionFrom, DateTime? selectionTo)
        {
            this.SelectionFrom = selectionFrom;
            this.SelectionTo = selectionTo;

            this.Confirmed = true;
        }

        public void SetResult(DateTime? selectionSingle)
        {
            this.SelectionSingle = selectionSingle;

            this.Confirmed = true;
        }
    }
}
