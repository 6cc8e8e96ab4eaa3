using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace QUAVABEX.Threading
{

  public static class TaskTools
  {
    /// <summary>
    /// Returns an already faulted task. The exception is thrown inside the task, so its stack trace
    /// records the throw there.
    /// </summary>
    public static Task FromExWithCurrentStack(Exception ex)
    {
      Task task = new Task(() =>
      {
        throw ex;
      });
      // Runs on the calling thread, so the task is faulted before it is returned.
      task.RunSynchronously();
      return task;
    }

    public static Task<T> FromExWithCurrentStack<T>(Exception ex)
    {
      Task<T> task = new Task<T>(() =>
      {
        throw ex;
      });
      task.RunSynchronously();
      return task;
    }



    /// <summary>
    /// Simplifies subscription "Fire-and-Forget" tasks. It logs the error if the task faulted. Useful if e.g. title and context are no option.
    /// It's basically a less cumbersome syntax for ContinueWith.
    /// </summary>
    public static void FireAndLogException(this Task thiz, [NotNull] ILogger logger)
    {
      thiz.FireAndLogException(logger, "Fire-and-Forget Task hat eine Exception verursacht.");
    }


    /// <summary>
    /// Simplifies subscription "Fire-and-Forget" tasks. It logs the error if the task faulted. Useful if e.g. title and context are no option.
    /// It's basically a less cumbersome syntax for ContinueWith.
    /// </summary>
    public static void FireAndLogException(this Task thiz, [NotNull] ILogger logger, string message)
    {
      thiz.FireAndLogException(logger, message, LogLevel.Error);
    }


    /// <summary>
    /// Simplifies subscription "Fire-and-Forget" tasks. It logs the error if the task faulted. Useful if e.g. title and context are no option.
    /// It's basically a less cumbersome syntax for ContinueWith.
    /// </summary>
    public static void FireAndLogException(this Task thiz, [NotNull] ILogger logger, string message, LogLevel logLevel)
    {
      if (logger == null) throw new ArgumentNullException(nameof(logger));

      // The log runs only for faulted tasks: cancelled and successfully completed tasks log
      // nothing. ExecuteSynchronously keeps the log on the completing thread.
      thiz.ContinueWith(
        task =>
        {
         logger.Log(logLevel, task.Exception, message);
        }
        , TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
    }

    /// <summary>
    /// Simplifies subscription "Fire-and-Forget" tasks. It logs the error if the task faulted. Useful if e.g. title and context are no option.
    /// It's basically a less cumbersome syntax for ContinueWith.
    /// </summary>
    public static void FireAndLogException(this Task thiz, [NotNull] ILogger logger, string message, LogLevel logLevel, params Type[] patterns)
    {
      // Each type becomes a pattern with the same message and level. Only faults whose exception
      // matches one of the types are logged.
      thiz.FireAndLogException(logger, patterns.Select(x => (x, message, logLevel)).ToArray());
    }

    /// <summary>
    /// Simplifies subscription "Fire-and-Forget" tasks. It logs the error if the task faulted. Useful if e.g. title and context are no option.
    /// It's basically a less cumbersome syntax for ContinueWith.
    /// </summary>
    public static void FireAndLogException(this Task thiz, [NotNull] ILogger logger, params (Type, string, LogLevel)[] patterns)
    {
      // A null type matches every exception, so it can serve as a final catch-all entry.
      thiz.FireAndLogException(logger, patterns.Select(x => (x.Item1 == null ? (Func<Exception, bool>)(_ => true) : (ex => x.Item1.IsInstanceOfType(ex)), x.Item2, x.Item3)).ToArray());
    }



    /// <summary>
    /// Simplifies subscription "Fire-and-Forget" tasks. It logs the error if the task faulted. Useful if e.g. title and context are no option.
    /// It's basically a less cumbersome syntax for ContinueWith.
    /// </summary>
    public static void FireAndLogException(this Task thiz, [NotNull] ILogger logger, string message, LogLevel logLevel, params Func<Exception, bool>[] patterns)
    {
      thiz.FireAndLogException(logger, patterns.Select(x => (x, message, logLevel)).ToArray());
    }

    /// <summary>
    /// Simplifies subscription "Fire-and-Forget" tasks. It logs the error if the task faulted. Useful if e.g. title and context are no option.
    /// It's basically a less cumbersome syntax for ContinueWith.
    /// </summary>
    public static void FireAndLogException(this Task thiz, [NotNull] ILogger logger, params (Func<Exception, bool>, string, LogLevel)[] patterns)
    {
      if (logger == null) throw new ArgumentNullException(nameof(logger));

      thiz.ContinueWith(
        task => {
          try
          {
            // Patterns are tried in order, and only the first matching one is logged. A fault that
            // matches no pattern is not logged at all.
            foreach ((Func<Exception, bool> pred, string message, LogLevel logLevel) in patterns)
            {
              if (pred != null)
              {
                // Predicates see the first inner exception of the AggregateException, not the
                // wrapper. The log call still receives the whole aggregate.
                if (!pred(task.Exception?.InnerException ?? task.Exception)) continue;
              }
              logger.Log(logLevel, task.Exception, message);
              break;
            }
          }
          catch (Exception e)
          {
            logger.LogError(e, "Fehler bei der Auswertung der Prädikate ob eine Exception eines Tasks von FireAndLogException gelogged werden soll.");
            logger.LogError(task.Exception, "Fire-and-Forget Task hat eine Exception verursacht.");
          }
        }
        , TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
    }


    /// <summary>
    /// Awaits the task and disposes the given object afterwards. Errors from Dispose are logged if a logger is given.
    /// </summary>
    public static async Task ContinueWithDisposing(this Task task, IDisposable disposable, ILogger logger = null, LogLevel logLevel = LogLevel.Error)
    {
      // The object is disposed whether the task succeeds, faults or is cancelled. The task's own
      // exception is still rethrown to the caller.
      try
      {
        await task;
      }
      finally
      {
        try
        {
          disposable.Dispose();
        }
        catch (Exception ex)
        {
          logger?.Log(logLevel, ex, "Fehler beim Aufruf von dispose.");
        }
      }
    }


    /// <summary>
    /// Awaits the task and disposes the given objects afterwards. Errors from Dispose are logged if a logger is given.
    /// </summary>
    public static async Task ContinueWithDisposing(this Task task, IDisposable[] disposable, ILogger logger = null, LogLevel logLevel = LogLevel.Error)
    {
      try
      {
        await task;
      }
      finally
      {
        // Every element is disposed in array order. A failing Dispose is logged and does not stop
        // the remaining ones, and a null element counts as a failure.
        foreach (var dis in disposable)
        {
          try
          {
            dis.Dispose();
          }
          catch (Exception ex)
          {
            logger?.Log(logLevel, ex, "Fehler beim Aufruf von dispose.");
          }
        }
      }
    }


    /// <summary>
    /// Awaits the task and disposes the given object afterwards. Errors from Dispose are logged if a logger is given.
    /// </summary>
    public static async Task<T> ContinueWithDisposing<T>(this Task<T> task, IDisposable disposable, ILogger logger = null, LogLevel logLevel = LogLevel.Error)
    {
      try
      {
        return await task;
      }
      finally
      {
        try
        {
          disposable.Dispose();
        }
        catch (Exception ex)
        {
          logger?.Log(logLevel, ex, "Fehler beim Aufruf von dispose.");
        }
      }
    }


    /// <summary>
    /// Awaits the task and disposes the given objects afterwards. Errors from Dispose are logged if a logger is given.
    /// </summary>
    public static async Task<T> ContinueWithDisposing<T>(this Task<T> task, IDisposable[] disposable, ILogger logger = null, LogLevel logLevel = LogLevel.Error)
    {
      try
      {
        return await task;
      }
      finally
      {
        foreach (var dis in disposable)
        {
          try
          {
            dis.Dispose();
          }
          catch (Exception ex)
          {
            logger?.Log(logLevel, ex, "Fehler beim Aufruf von dispose.");
          }
        }
      }
    }
  }
}
