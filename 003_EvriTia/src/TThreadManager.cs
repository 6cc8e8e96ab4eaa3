/*
 * Queues threads by operation kind and starts one only when no thread of that kind is alive. A
 * background loop calls CleanUp every 200 ms. StartThread only records unstarted entries, each
 * stamped with a rising counter. CleanUp drops finished entries and, for each idle kind, starts
 * the oldest queued one. All list access happens under a lock on _threads.
 */
using EvriTia;
using QUAVABEX.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EvriTia
{
    public class TThreadManager
    {
        List<TThreadInfo> _threads;
        /// <summary>
        /// Created on first read of Current, which also starts the polling loop from the
        /// constructor.
        /// </summary>
        static TThreadManager _current;

        public static TThreadManager Current
        {
            get
            {
                if( _current == null )
                    _current = new TThreadManager();

                return _current;
            }
        }

        /// <summary>
        /// Starts at long.MinValue and only ever increases inside the lock, so sorting by CreatedAt
        /// gives enqueue order.
        /// </summary>
        long _CreatedAt = long.MinValue;

        private TThreadManager()
        {
            _threads = new List<TThreadInfo>();

            new Thread( DoManaging ).Start2( "TThreadManager.DoManaging" );
        }

        volatile bool _bShutdown = false;

        [System.Diagnostics.DebuggerHidden]
        private void DoManaging()
        {
            while( !_bShutdown )
            {
                CleanUp();
                // A queued thread can wait up to this interval to start unless CleanUp is called
                // directly.
                Thread.Sleep( 200 );
            }
        }

        public void StartThread( string threadName, ThreadStart start, TThreadOperation top, bool bShouldStartOnlyLast = false )
        {
            lock( _threads )
            {
                _threads.Add( new TThreadInfo( start, threadName ) { Operation = top, ShouldStartOnlyLast = bShouldStartOnlyLast, CreatedAt = _CreatedAt++ } );
            }
        }

        public void StartThread( string threadName, ParameterizedThreadStart start, TThreadOperation top, object parameter, bool bShouldStartOnlyLast = false )
        {
            lock( _threads )
            {
                // The parameter is captured in a closure so the entry can be stored and started
                // like a plain ThreadStart.
                _threads.Add( new TThreadInfo( new ThreadStart( () => start( parameter ) ), threadName ) { Operation = top, ShouldStartOnlyLast = bShouldStartOnlyLast, CreatedAt = _CreatedAt++ } );
            }
        }

        public void CleanUp()
        {
            lock( _threads )
            {
                // Unstarted entries also report not alive, so the state check keeps queued work
                // from being dropped.
                foreach( var inactive in _threads.Where( n => !n.ThreadIsAlive && n.ThreadState != ThreadState.Unstarted ).ToList() )
                {
                    _threads.Remove( inactive );
                }

                foreach( var g in _threads.GroupBy( n => n.Operation ).ToList() )
                {
                    // A kind counts as busy while one of its threads is alive.
                    bool atLeastOneIsActive = g.FirstOrDefault( n => n.ThreadIsAlive ) != null;

                    if( !atLeastOneIsActive )
                    {
                        var toRunList = g.Where( n => n.ThreadState == ThreadState.Unstarted ).OrderBy( n => n.CreatedAt ).ToList();
                        // For example, with A (flagged), B and C (flagged) queued in that order, C
                        // is kept and A removed. B then starts first and C runs later.
                        var lastToStartOfOnlyGroup = toRunList.LastOrDefault( x => x.ShouldStartOnlyLast );

                        if( lastToStartOfOnlyGroup != null )
                        {
                            foreach( var t in toRunList.Where( x => x.ShouldStartOnlyLast && x != lastToStartOfOnlyGroup ).ToList() )
                            {
                                _threads.Remove( t );
                                toRunList.Remove( t );
                            }
                        }
                        
                        var toRun = toRunList.FirstOrDefault();

                        if( toRun != null )
                        {
                            try
                            {

                                // A failure to start is swallowed, so one bad entry does not stop
                                // the other groups.
                                toRun.Start();
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // Catches threads that reached Stopped after the first sweep.
                _threads.RemoveAll( n => n.ThreadState == ThreadState.Stopped );
            }
        }
        /// <summary>
        /// Only ends the polling loop. Running threads are left alone, and queued ones start only
        /// if CleanUp is called.
        /// </summary>
        public void Shutdown()
        {
            _bShutdown = true;
        }

        public bool ShouldShutdown => _bShutdown;

        public bool IsActive( TThreadOperation tThreadOperation )
        {
            lock( _threads )
            {
                return _threads.ToList().Any( n => n.Operation == tThreadOperation && n.ThreadIsAlive );
            }
        }

        public bool IsQueuedOrAlive( TThreadOperation tThreadOperation )
        {
            lock( _threads )
            {
                // Unlike IsActive, this also counts entries still waiting to start.
                return _threads.ToList().Any( n => n.Operation == tThreadOperation && (n.ThreadState == ThreadState.Unstarted || n.ThreadIsAlive) );
            }
        }
    }
}
