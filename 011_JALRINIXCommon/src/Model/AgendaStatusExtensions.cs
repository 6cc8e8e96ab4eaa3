/*
 * Reads and edits the bit flags of an AgendaStatus value: Is tests bits, ChangeTo sets them and
 * ChangeToNot clears them, and each named helper is a one-line wrapper around one of these three
 * for a single flag. The enum is a value type, so no method changes its argument. Each ChangeTo...
 * method returns a new value that the caller must store back, for example status =
 * status.ChangeToClosed().
 */
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Extensionmethoden um Bits im Flag-Enum zu suchen.
    /// </summary>
    public static class AgendaStatusExtensions
    {
        /// <summary>
        /// True when at least one bit of status is also set in thiz. Passing a combination of flags
        /// therefore asks whether any of them is present, not whether all are, and a status with no
        /// bits set yields false.
        /// </summary>
        public static bool Is(this AgendaStatus thiz, AgendaStatus status)
            => (thiz & status) > 0;

        /// <summary>
        /// Bitwise OR: bits already set stay set, so calling it twice gives the same result as
        /// calling it once.
        /// </summary>
        public static AgendaStatus ChangeTo(this AgendaStatus thiz, AgendaStatus status)
            => thiz | status;

        /// <summary>
        /// AND with the complement clears exactly the bits of status and leaves all other bits
        /// untouched; clearing a bit that is not set returns thiz unchanged.
        /// </summary>
        public static AgendaStatus ChangeToNot(this AgendaStatus thiz, AgendaStatus status)
            => thiz & ~status;

        /// <summary>
        /// Open has no flag of its own and means only that the Closed bit is absent, so IsOpen and
        /// IsClosed always give opposite answers.
        /// </summary>
        public static bool IsOpen(this AgendaStatus thiz)
            => !thiz.IsClosed();

        /// <summary>
        /// Reopening clears only Closed; ActionExecuted, IsDeleted and the other bits keep their
        /// values.
        /// </summary>
        public static AgendaStatus ChangeToOpen(this AgendaStatus thiz)
            => thiz.ChangeToNot(AgendaStatus.Closed);

        public static bool IsClosed(this AgendaStatus thiz)
            => thiz.Is(AgendaStatus.Closed);

        public static AgendaStatus ChangeToClosed(this AgendaStatus thiz)
            => thiz.ChangeTo(AgendaStatus.Closed);

        public static bool IsActionExecuted(this AgendaStatus thiz)
            => thiz.Is(AgendaStatus.ActionExecuted);

        public static AgendaStatus ChangeToActionExecuted(this AgendaStatus thiz)
            => thiz.ChangeTo(AgendaStatus.ActionExecuted);

        public static AgendaStatus ChangeToActionNotExecuted(this AgendaStatus thiz)
            => thiz.ChangeToNot(AgendaStatus.ActionExecuted);

        public static bool IsDeleted(this AgendaStatus thiz)
            => thiz.Is(AgendaStatus.IsDeleted);

        public static AgendaStatus ChangeToDeleted(this AgendaStatus thiz)
            => thiz.ChangeTo(AgendaStatus.IsDeleted);

        public static AgendaStatus ChangeToNotDeleted(this AgendaStatus thiz)
            => thiz.ChangeToNot(AgendaStatus.IsDeleted);

        public static bool CanBeAutoProcessed(this AgendaStatus thiz)
            => thiz.Is(AgendaStatus.CanBeAutoProcessed);

        public static AgendaStatus ChangeToCanBeAutoProcessed(this AgendaStatus thiz)
            => thiz.ChangeTo(AgendaStatus.CanBeAutoProcessed);

        public static AgendaStatus ChangeToCannotBeAutoProcessed(this AgendaStatus thiz)
            => thiz.ChangeToNot(AgendaStatus.CanBeAutoProcessed);


        public static bool IsAutoProcessed(this AgendaStatus thiz)
            => thiz.Is(AgendaStatus.AutoProcessed);

        public static AgendaStatus ChangeToIsAutoProcessed(this AgendaStatus thiz)
            => thiz.ChangeTo(AgendaStatus.AutoProcessed);

        public static AgendaStatus ChangeToIsnotAutoProcessed(this AgendaStatus thiz)
            => thiz.ChangeToNot(AgendaStatus.AutoProcessed);
            
        public static bool CanGenerallyExecuteAction(this AgendaStatus thiz)
            => thiz.Is(AgendaStatus.CanGenerallyExecuteAction);

        public static AgendaStatus ChangeToCanGenerallyExecuteAction (this AgendaStatus thiz)
            => thiz.ChangeTo(AgendaStatus.CanGenerallyExecuteAction);

        public static AgendaStatus ChangeToCannotGenerallyExecuteAction(this AgendaStatus thiz)
            => thiz.ChangeToNot(AgendaStatus.CanGenerallyExecuteAction);

        public static bool CanExecuteAction(this AgendaStatus thiz)
            => thiz.Is(AgendaStatus.CanExecuteAction);

        public static AgendaStatus ChangeToCanExecuteAction(this AgendaStatus thiz)
            => thiz.ChangeTo(AgendaStatus.CanExecuteAction);

        public static AgendaStatus ChangeToCannotExecuteAction(this AgendaStatus thiz)
            => thiz.ChangeToNot(AgendaStatus.CanExecuteAction);
    }
}
