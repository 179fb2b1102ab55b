/*
 * Runs a TaskManager subclass that counts each item it processes. The test checks that 20 queued
 * items each run exactly once on four threads, that StatusChanged reports StartPending, Running
 * and finally Stopped with no repeats, and that Stop during a run starts no further workers.
 * WaitFor polls every 20 ms for up to 10 seconds and returns either way, so the assertions after
 * it report a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;
using Zendarel.Task;

namespace Zendarel.Tests.Foundation
{
    public class TaskManagerTests
    {
        private class CountingManager : TaskManager<string>
        {
            public readonly ConcurrentDictionary<string, int> Seen = new ConcurrentDictionary<string, int>();
            public override bool ProcWorkItem(string item)
            {
                // AddOrUpdate keeps counts correct across worker threads; any value above 1 means
                // an item ran twice.
                Seen.AddOrUpdate(item, 1, (k, v) => v + 1);
                return true;
            }
        }

        private static void WaitFor(Func<bool> done)
        {
            for (Stopwatch sw = Stopwatch.StartNew(); !done() && sw.ElapsedMilliseconds < 10000; )
                Thread.Sleep(20);
        }

        [Fact]
        public void EveryItemRunsOnceAndStopEndsTheRun()
        {
            var manager = new CountingManager();
            var statuses = new List<TaskManagerStatus>();
            // The handler records the manager's Status when the event fires, not anything from the
            // event arguments.
            manager.StatusChanged += (s, e) => statuses.Add(manager.Status);
            for (int i = 0; i < 20; i++)
                manager.SetWorkItem("item" + i);

            manager.Start(4);
            // Waiting on Running as well as the count keeps the next assertion from racing the
            // status change.
            WaitFor(() => manager.Seen.Count == 20 && manager.Status == TaskManagerStatus.Running);
            Assert.Equal(TaskManagerStatus.Running, manager.Status);
            manager.Stop();
            WaitFor(() => manager.Status == TaskManagerStatus.Stopped);

            Assert.Equal(20, manager.Seen.Count);
            Assert.All(manager.Seen.Values, n => Assert.Equal(1, n));
            Assert.Equal(TaskManagerStatus.StartPending, statuses[0]);
            Assert.Equal(TaskManagerStatus.Running, statuses[1]);
            Assert.Equal(TaskManagerStatus.Stopped, statuses.Last());
            // Zip pairs each status with the next one, so no true means no status was reported
            // twice in a row.
            Assert.DoesNotContain(true, statuses.Zip(statuses.Skip(1), (a, b) => a == b));

            // Stop during a run: Running is set once, and no worker starts after Stop.
            int started = 0;
            // Attached only now, this handler counts just the second run's threads.
            manager.ThreadStarted += (s, e) => Interlocked.Increment(ref started);
            statuses.Clear();
            for (int i = 0; i < 40; i++)
                manager.SetWorkItem("more" + i);
            manager.Start(4);
            // 28 means 20 from the first run plus 8 of the 40 new items, so work is still queued
            // when Stop is called.
            WaitFor(() => manager.Seen.Count >= 28);
            manager.Stop();
            WaitFor(() => manager.Status == TaskManagerStatus.Stopped);
            // Running appears once even though four threads start, and StopPending comes between
            // Running and Stopped.
            Assert.Equal("StartPending,Running,StopPending,Stopped", string.Join(",", statuses));
            Assert.Equal(4, started);
            // Asking for 65 threads is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.Start(65));
        }
    }
}
