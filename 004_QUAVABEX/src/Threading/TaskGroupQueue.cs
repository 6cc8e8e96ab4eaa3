/*
 * Runs delegates in groups identified by a key compared with the supplied equality function.
 * Delegates whose keys match share one group and may run concurrently, while groups run one after
 * another in the order they were first created. Each group waits on the completion source of the
 * group created before it. Every finished delegate triggers a check under the lock that, once all
 * of its group's tasks are complete, drops the group from the head of the list and completes its
 * source, which releases the next group. The four Execute overloads share this logic and differ
 * only in delegate shape and unwrapping.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QUAVABEX.Threading
{

  /// <summary>
  /// Dient der Ausführung auf Sequentialität von Gruppen.
  /// </summary>
  public class TaskGroupQueue<TKey>
  {
    /// <summary>
    /// Uses the default thread-pool scheduler for both the delegates and the bookkeeping
    /// continuations.
    /// </summary>
    public TaskGroupQueue(ILogger logger, Func<TKey, TKey, bool> eq)
      : this(logger, TaskScheduler.Default, eq)
    {
    }

    public TaskGroupQueue(ILogger logger, TaskScheduler scheduler, Func<TKey, TKey, bool> eq)
    {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
      _eq = eq;
    }

    /// <summary>
    /// Guards _taskGroups and each group's Tasks list; every read or change of either happens
    /// inside this lock.
    /// </summary>
    private readonly object _taskGroupsLck = new object();

    /// <summary>
    /// Groups in creation order; the first entry is the oldest group still tracked.
    /// </summary>
    private readonly List<TaskGroup> _taskGroups = new List<TaskGroup>();

    private readonly TaskScheduler _scheduler;

    private readonly Func<TKey, TKey, bool> _eq;

    private readonly ILogger _logger;


    /// <summary>
    /// Example: Execute(A, a1), Execute(B, b1), Execute(A, a2) puts a1 and a2 in group A, where
    /// they may run together, and b1 starts only after both have finished, because group B waits on
    /// group A's completion source.
    /// </summary>
    public Task Execute(TKey key, Action action)
    {
      TaskGroup group;
      Task task;

      lock (_taskGroupsLck)
      {
        // A group is only added when none matches, so with a consistent _eq at most one matches;
        // SingleOrDefault throws otherwise.
        group = _taskGroups.SingleOrDefault(x => _eq(key, x.Key));
        if (group == null)
        {
          // A new group chains onto the last group's completion source, or onto an already
          // completed task when the list is empty, so it can start at once.
          group = new TaskGroup(key, _taskGroups.LastOrDefault()?.ThisGroupComplete.Task);
          _taskGroups.Add(group);
        }

        // With no continuation options this runs as soon as the previous group is signalled; that
        // task is only ever completed through TrySetResult, so the delegate always gets to run.
        task = group.PreviousGroupComplete.ContinueWith(_ => action(), _scheduler);
        group.Tasks.Add(task);
      }
      // Registered outside the lock. It runs whether the delegate succeeded, failed or was
      // cancelled, so a failing delegate still releases the next group; errors in this bookkeeping
      // are only logged and never reach the caller.
      task.ContinueWith(_ =>
      {
        lock (_taskGroupsLck)
        {
          // The task was added to Tasks before this continuation was registered, and the list only
          // grows, so this guard does not fire in normal use.
          if (group.Tasks.Any() == false) throw new Exception("Invalidate State, since there are no tasks in the list.");

          // Only the last of a group's tasks to finish completes the group; earlier finishers see
          // unfinished siblings and do nothing.
          if (group.Tasks.All(t => t.IsCompleted))
          {
            // Once removed, a later call with the same key starts a fresh group behind whatever
            // groups remain.
            if (_taskGroups.FirstOrDefault() == group)
            {
              _taskGroups.RemoveAt(0);
            }          

            // TrySetResult tolerates a second call, which happens when several sibling
            // continuations each find all tasks complete.
            group.ThisGroupComplete.TrySetResult(null);
          }     
        }
      }, _scheduler).FireAndLogException(_logger, "Problem beim Code, welcher dafür sorgt, dass die nächste Task-Group ausgeführt werden kann.");

      // Returns the delegate's own task rather than the bookkeeping continuation, so callers see
      // the delegate's result and exception.
      return task;
    }

    /// <summary>
    ///   Adds an action ("factory"). The key determines the execution sequence. The function exit when the action was added,
    ///   whether or not the action has been executed.
    /// </summary>
    /// <param name = "key">key</param>
    /// <param name = "action">action, which is executed when it's his turn</param>
    public Task<T> Execute<T>(TKey key, Func<T> action)
    {
      TaskGroup group;
      Task<T> task;

      lock (_taskGroupsLck)
      {
        group = _taskGroups.SingleOrDefault(x => _eq(key, x.Key));
        if (group == null)
        {
          group = new TaskGroup(key, _taskGroups.LastOrDefault()?.ThisGroupComplete.Task);
          _taskGroups.Add(group);
        }

        task = group.PreviousGroupComplete.ContinueWith(_ => action(), _scheduler);
        group.Tasks.Add(task);
      }
      task.ContinueWith(_ =>
      {
        lock (_taskGroupsLck)
        {
          if (group.Tasks.Any() == false) throw new Exception("Invalidate State, since there are no tasks in the list.");

          if (group.Tasks.All(t => t.IsCompleted))
          {
            if (_taskGroups.FirstOrDefault() == group)
            {
              _taskGroups.RemoveAt(0);
            }
            group.ThisGroupComplete.TrySetResult(null);
          }
        }
      }, _scheduler).FireAndLogException(_logger, "Problem beim Code, welcher dafür sorgt, dass die nächste Task-Group ausgeführt werden kann.");

      return task;
    }

    public Task Execute(TKey key, Func<Task> action)
    {
      TaskGroup group;
      Task task;

      lock (_taskGroupsLck)
      {
        group = _taskGroups.SingleOrDefault(x => _eq(key, x.Key));
        if (group == null)
        {

          group = new TaskGroup(key, _taskGroups.LastOrDefault()?.ThisGroupComplete.Task);
          _taskGroups.Add(group);
        }

        // Unwrap makes the group's entry the inner async task, so the group counts as complete
        // only when that task finishes, not when action merely returns it.
        task = group.PreviousGroupComplete.ContinueWith(_ => action(), _scheduler).Unwrap();
        group.Tasks.Add(task);
      }
      task.ContinueWith(_ =>
      {
        lock (_taskGroupsLck)
        {
          if (group.Tasks.Any() == false) throw new Exception("Invalidate State, since there are no tasks in the list.");

          if (group.Tasks.All(t => t.IsCompleted))
          {
            if (_taskGroups.FirstOrDefault() == group)
            {
              _taskGroups.RemoveAt(0);
            }

            group.ThisGroupComplete.TrySetResult(null);
          }
        }
      }, _scheduler).FireAndLogException(_logger, "Problem beim Code, welcher dafür sorgt, dass die nächste Task-Group ausgeführt werden kann.");

      return task;
    }

    /// <summary>
    ///   Adds an action ("factory"). The key determines the execution sequence. The function exit when the action was added,
    ///   whether or not the action has been executed.
    /// </summary>
    /// <param name = "key">key</param>
    /// <param name = "action">action, which is executed when it's his turn</param>
    public Task<T> Execute<T>(TKey key, Func<Task<T>> action)
    {
      TaskGroup group;
      Task<T> task;

      lock (_taskGroupsLck)
      {
        group = _taskGroups.SingleOrDefault(x => _eq(key, x.Key));
        if (group == null)
        {
          group = new TaskGroup(key, _taskGroups.LastOrDefault()?.ThisGroupComplete.Task);
          _taskGroups.Add(group);
        }

        task = group.PreviousGroupComplete.ContinueWith(_ => action(), _scheduler).Unwrap();
        group.Tasks.Add(task);
      }
      task.ContinueWith(_ =>
      {
        lock (_taskGroupsLck)
        {
          if (group.Tasks.Any() == false) throw new Exception("Invalidate State, since there are no tasks in the list.");

          if (group.Tasks.All(t => t.IsCompleted))
          {
            if (_taskGroups.FirstOrDefault() == group)
            {
              _taskGroups.RemoveAt(0);
            }
            group.ThisGroupComplete.TrySetResult(null);
          }
        }
      }, _scheduler).FireAndLogException(_logger, "Problem beim Code, welcher dafür sorgt, dass die nächste Task-Group ausgeführt werden kann.");

      return task;
    }

    /// <summary>
    /// Per-key bookkeeping: the tasks queued under the key and the signal the following group waits
    /// on.
    /// </summary>
    private class TaskGroup
    {

      public readonly TKey Key;
      public readonly TaskCompletionSource<object> ThisGroupComplete;
      public readonly Task PreviousGroupComplete;
      public readonly List<Task> Tasks;

      public TaskGroup(TKey key, Task previousGroupComplete)
      {
        this.Key = key;
        this.ThisGroupComplete = new TaskCompletionSource<object>();
        // A null predecessor means no earlier group was tracked, so the group may start
        // immediately.
        this.PreviousGroupComplete = previousGroupComplete ?? Task.CompletedTask;
        this.Tasks = new List<Task>();
      }
    }

  }
}
