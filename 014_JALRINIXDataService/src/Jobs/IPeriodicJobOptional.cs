/*
 * A periodic job that can first report whether it may run, and the reason if not.
 */
namespace JALRINIX.DataService.Jobs
{
    public interface IPeriodicJobOptional : IPeriodicJob
    {
        (bool CanExec, CannotExecuteReasonEnum Reason) CanExecute();
    }
}
