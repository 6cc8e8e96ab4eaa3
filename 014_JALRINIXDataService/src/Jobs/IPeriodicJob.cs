/*
 * A job run repeatedly with PeriodicJobArgs that returns a JobResult. Implementers must also be
 * disposable.
 */
using System;

namespace JALRINIX.DataService.Jobs
{
    public interface IPeriodicJob : IDisposable
    {
       JobResult Execute(PeriodicJobArgs args);
    }

}
