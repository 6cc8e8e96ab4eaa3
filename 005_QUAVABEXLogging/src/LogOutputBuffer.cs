using System.Collections.Concurrent;

namespace QUAVABEX.Logging
{
    /// <summary>
    /// Threadsichere FIFO-Warteschlange der noch nicht ausgegebenen Log-Einträge. Beliebig viele
    /// Threads dürfen einstellen, die Ausgabe-Task entnimmt.
    /// </summary>
    public class LogOutputBuffer
    {
        private readonly ConcurrentQueue<LogOutputBufferItem> _queue = new ConcurrentQueue<LogOutputBufferItem>();

        /// <summary>
        /// Ungefähre Anzahl der wartenden Einträge.
        /// </summary>
        public int Count => _queue.Count;

        public void Enqueue(LogOutputBufferItem item)
        {
            _queue.Enqueue(item);
        }

        public bool TryDequeue(out LogOutputBufferItem item)
        {
            return _queue.TryDequeue(out item);
        }
    }
}
