/*
 * Queues actions and value-returning functions as tasks, and lets callers stop execution and check
 * for cancellation.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALRINIX.DataService.Threading
{
    public interface IExecutor
    {
        Task Queue(Action action);
        Task<T> Queue<T>(Func<T> func);
        void StopExecution();
        bool IsExecCanceled();
    }
}
