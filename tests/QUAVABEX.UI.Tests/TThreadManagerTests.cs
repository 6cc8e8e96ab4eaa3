using System.Collections.Generic;
using System.Threading;
using EvriTia;
using Xunit;

namespace QUAVABEX.UI.Tests
{
    /// <summary>
    /// EvriTia's background job queue: queued jobs of one kind start oldest first, and of queued
    /// "only the last counts" jobs only the newest runs.
    /// </summary>
    public class TThreadManagerTests
    {
        [Fact]
        public void QueuedJobsOfOneKind_StartOldestFirst_AndOnlyTheLastOfTheOnlyLastJobs()
        {
            var manager = TThreadManager.Current;
            var ran = new List<string>();
            var gate = new ManualResetEventSlim(false);
            var done = new CountdownEvent(3);

            ThreadStart Job(string name, bool wait) => () =>
            {
                lock (ran)
                    ran.Add(name);
                if (wait) gate.Wait(5000);
                done.Signal();
            };

            // The others are queued while the first one runs.
            manager.StartThread("first", Job("first", true), TThreadOperation.CheckSaldo);
            SpinWait.SpinUntil(() => { lock (ran) return ran.Count == 1; }, 5000);
            manager.StartThread("plain", Job("plain", false), TThreadOperation.CheckSaldo);
            manager.StartThread("old", Job("old", false), TThreadOperation.CheckSaldo, true);
            manager.StartThread("new", Job("new", false), TThreadOperation.CheckSaldo, true);
            gate.Set();

            try
            {
                Assert.True(done.Wait(10000));
                Thread.Sleep(600);
                lock (ran)
                    Assert.Equal(new[] { "first", "plain", "new" }, ran);
            }
            finally
            {
                // The manager's polling thread is a foreground thread; stop it so the test run can end.
                manager.Shutdown();
            }
        }

        [Fact]
        public void QueuedJobOfAKind_WaitsWhileTheRunningOneIsBlocked_AndGetsItsParameter()
        {
            var manager = TThreadManager.Current;
            var gate = new ManualResetEventSlim(false);
            var firstRuns = new ManualResetEventSlim(false);
            object received = null;
            var secondRan = new ManualResetEventSlim(false);

            // CleanUp is called here too, as the polling thread may already be shut down.
            manager.StartThread("blocked", () => { firstRuns.Set(); gate.Wait(5000); }, TThreadOperation.LoadDokument);
            manager.CleanUp();
            Assert.True(firstRuns.Wait(5000));
            manager.StartThread("second", p => { received = p; secondRan.Set(); }, TThreadOperation.LoadDokument, "Beleg 7");
            Thread.Sleep(100);
            manager.CleanUp();
            try
            {
                Assert.False(secondRan.Wait(500));
            }
            finally
            {
                gate.Set();
            }

            Assert.True(SpinWait.SpinUntil(() => { manager.CleanUp(); return secondRan.Wait(100); }, 5000));
            Assert.Equal("Beleg 7", received);
        }
    }
}
