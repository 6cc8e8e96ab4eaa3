/*
 * Starts threads while keeping a static list of them; when a logger is set, it logs every tracked
 * thread as alive or died and drops the dead ones.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;

namespace QUAVABEX.Threading
{

  public static class ThreadExtensions
  {


    /// <summary>
    /// Set under the same lock as the thread list, so Start2 reads the logger and the list
    /// together.
    /// </summary>
    public static ILogger Logger { set { lock (_lstThreads) { _logger = value; } } }

    public static void Start2(this Thread t, string Name)
    {
      // Unnamed threads get a local-time stamp prefix; an existing name is kept unchanged.
      if (t.Name == null)
        t.Name = DateTime.Now.ToString("yyyyMMddHHmmss.fffffff") + " " + Name;

      lock (_lstThreads)
        _lstThreads.Add(t);
      t.Start();

      ILogger logger;
      List<Thread> lstThreadsCopy;
      lock (_lstThreads)
      {
        lstThreadsCopy = new List<Thread>(_lstThreads);
        logger = _logger;
      }

      if (logger != null)
      {
        foreach (var tt in lstThreadsCopy)
        {
          if (tt.IsAlive)
          {
            logger.LogDebug("Thread (Alive) " + tt.Name);
          }
          else if (!tt.IsAlive)
          {
            logger.LogDebug("Thread (died) " + tt.Name);
            lock (_lstThreads)
              _lstThreads.Remove(tt);
          }
        }
      }
    }

    private static ILogger _logger = null;
    private static List<Thread> _lstThreads = new List<Thread>();

  }

}
