/*
 * Holds a Thread together with a name and caller-set tags: a creation time, an operation kind and
 * a flag, none of which this class reads itself. The constructor creates the thread but does not
 * run it. Only Start runs it, handing the stored name to Start2. ThreadIsAlive and ThreadState
 * read straight from the wrapped thread. TThreadOperation lists the kinds that Operation can hold.
 */
using QUAVABEX.Threading;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace EvriTia
{
    public class TThreadInfo
    {
        private readonly Thread _thread;
        private readonly string _threadName;
        public long CreatedAt { get; set; }
        /// <summary>
        /// Before Start this is false, and ThreadState reports Unstarted.
        /// </summary>
        public bool ThreadIsAlive => _thread.IsAlive;
        public ThreadState ThreadState => _thread.ThreadState;
        public TThreadOperation Operation { get; set; }
        public bool ShouldStartOnlyLast { get; set; }

        public TThreadInfo(ThreadStart threadStart, string threadName)
        {
            _thread = new Thread(threadStart);
            _threadName = threadName;
        }

        public TThreadInfo(ParameterizedThreadStart threadStart, string threadName)
        {
            _thread = new Thread(threadStart);
            _threadName = threadName;
        }

        public void Start()
        {
            // Start2 comes from QUAVABEX.Threading and takes the stored name. A Thread can be started
            // only once, so a second call throws.
            _thread.Start2(_threadName);
        }
    }

    public enum TThreadOperation
    {
        LoadJournal = 0,
        LoadListe = 1,
        QueueWatchdog = 2,
        CheckInventur = 3,
        CheckJahresabschluss = 4,
        LoadDokument = 5,
        LoadListenTab = 6,
        CheckSaldo = 7,
        CalculateLagerstand = 20,
        CalculateLagerstandLB = 21,
        CalculateLagerstandKB = 22,
        CalculateLagerstandEB = 23,
        CalculateLagerstandKorrB = 24,
        CalculateLagerstandKorrB2 = 25,
        CalculateLagerstandEE = 26,
    }
}
