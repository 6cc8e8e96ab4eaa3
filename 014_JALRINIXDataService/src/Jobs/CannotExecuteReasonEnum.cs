/*
 * Reasons a CanExecute check can give for not running a job. None is the zero default value.
 */
namespace JALRINIX.DataService.Jobs
{
    public enum CannotExecuteReasonEnum
    {
        None = 0,
        UnhandledExceptionDuringCanExecute = 1,
        SettingsIncorrect = 2,
        ErpTypeNotSupported = 3,
        ErpVersionNotSupported = 4,
        Nachtmodus = 5,
        ErpTypeNoOpNecessary = 6
    }
}
