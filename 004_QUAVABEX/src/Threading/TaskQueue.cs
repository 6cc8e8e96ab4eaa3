/*
 * Runs delegates strictly one after another on a scheduler by chaining each new task onto the most
 * recently queued one. A single field holds that tail task under a lock. Each task's continuation
 * clears the field if the task is still the tail, so an idle queue starts the next delegate
 * directly through the task factory.
 */
using System;
using System.Threading.Tasks;

namespace QUAVABEX.Threading
{

  /// <summary>
  /// Simple class to make sure that all tasks added to it are executed in sequential order 
  /// (no parallel execution), similar to single-threaded apartment GUI components.
  /// </summary>
  public class TaskQueue
  {
    /// <summary>
    /// Default is using the thread pool
    /// </summary>
    public TaskQueue() : this(TaskScheduler.Default) { }

    /// <summary>
    /// Guards _lastNotCompletedTask, which both enqueueing and cleanup read and write.
    /// </summary>
    private readonly object _lastNotCompletedTaskLck = new object();

    public TaskQueue(TaskScheduler scheduler)
    {
      _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
      _taskFactory = new TaskFactory(_scheduler);
    }

    /// <summary>
    /// Tail of the chain; null means no queued delegate is still pending.
    /// </summary>
    private Task _lastNotCompletedTask = null;
    private readonly TaskScheduler _scheduler;
    private readonly TaskFactory _taskFactory;

    public Task Execute(Action action)
    {
      Task newTask;
      lock (_lastNotCompletedTaskLck)
      {
        if (_lastNotCompletedTask == null)
        {
          newTask = _taskFactory.StartNew(action);
        }
        else
        {
          // The continuation runs however the predecessor ended, so a faulted or cancelled
          // delegate does not stop later ones.
          newTask = _lastNotCompletedTask.ContinueWith(_ => action(), _scheduler);
        }
        _lastNotCompletedTask = newTask;
      }
      // Clears the tail only if no newer task was queued meanwhile; otherwise the newer task stays
      // the tail.
      newTask.ContinueWith(_ =>
      {
        lock (_lastNotCompletedTaskLck)
        {
          if (_lastNotCompletedTask == newTask) _lastNotCompletedTask = null;
        }
      }, _scheduler);
      return newTask;
    }

    public Task<T> Execute<T>(Func<T> action)
    {
      Task<T> newTask;
      lock (_lastNotCompletedTaskLck)
      {
        if (_lastNotCompletedTask == null)
        {
          newTask = _taskFactory.StartNew(action);
        }
        else
        {
          newTask = _lastNotCompletedTask.ContinueWith(_ => action(), _scheduler);
        }
        _lastNotCompletedTask = newTask;
      }
      newTask.ContinueWith(_ =>
      {
        lock (_lastNotCompletedTaskLck)
        {
          if (_lastNotCompletedTask == newTask) _lastNotCompletedTask = null;
        }
      }, _scheduler);
      return newTask;
    }

    public Task Execute(Func<Task> action)
    {
      Task newTask;
      lock (_lastNotCompletedTaskLck)
      {
        if (_lastNotCompletedTask == null)
        {
          // StartNew on a Func<Task> yields a Task<Task>. Unwrap makes the tail the inner task, so
          // the next delegate waits until the async work finishes, not just until it has started.
          newTask = _taskFactory.StartNew(action).Unwrap();
        }
        else
        {
          // Same unwrapping as the idle case, so chaining also waits for the inner async work.
          newTask = _lastNotCompletedTask.ContinueWith(_ => action(), _scheduler).Unwrap();
        }
        _lastNotCompletedTask = newTask;
      }
      newTask.ContinueWith(_ =>
      {
        lock (_lastNotCompletedTaskLck)
        {
          if (_lastNotCompletedTask == newTask) _lastNotCompletedTask = null;
        }
      }, _scheduler);
      return newTask;
    }

    public Task<T> Execute<T>(Func<Task<T>> action)
    {
      Task<T> newTask;
      lock (_lastNotCompletedTaskLck)
      {
        if (_lastNotCompletedTask == null)
        {
          newTask = _taskFactory.StartNew(action).Unwrap();
        }
        else
        {
          newTask = _lastNotCompletedTask.ContinueWith(_ => action(), _scheduler).Unwrap();
        }
        _lastNotCompletedTask = newTask;
      }
      newTask.ContinueWith(_ =>
      {
        lock (_lastNotCompletedTaskLck)
        {
          if (_lastNotCompletedTask == newTask) _lastNotCompletedTask = null;
        }
      }, _scheduler);
      return newTask;
    }
  }
}
