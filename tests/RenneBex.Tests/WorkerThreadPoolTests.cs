using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using RenneBex;
using Xunit;

namespace RenneBex.Tests
{
    public class WorkerThreadPoolTests
    {
        [Fact]
        public void QueuedItemsRun_WaitFinishWaits_AndEventsAreRaised()
        {
            WorkerThreadPool pool = new WorkerThreadPool();
            ConcurrentBag<int> done = new ConcurrentBag<int>();
            int allDone = 0, workDone = 0;
            pool.AllWorkItemsDone += (s, e) => Interlocked.Increment(ref allDone);

            for (int i = 0; i < 5; i++)
                pool.QueueUserWorkItem(state => { Thread.Sleep(50); done.Add((int)state); }, i);
            ManualResetEvent attached = new ManualResetEvent(false);
            IWorkItem item = pool.QueueUserWorkItem(state => { attached.WaitOne(); done.Add(99); });
            item.WorkDone += (s, e) => Interlocked.Increment(ref workDone);
            attached.Set();

            Assert.True(pool.WaitFinish(10000));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 99 }, done.ToArray().OrderBy(n => n));
            Assert.True(SpinWait.SpinUntil(() => allDone > 0 && workDone == 1, 5000));
            pool.Dispose();
        }

        [Fact]
        public void TerminateWorkItemsForTag_RemovesTheQueuedItemsOfThatTag()
        {
            WorkerThreadPool pool = new WorkerThreadPool { MaxWorkerThreads = 1 };
            ManualResetEvent release = new ManualResetEvent(false);
            ConcurrentBag<string> ran = new ConcurrentBag<string>();
            pool.QueueUserWorkItem(state => { release.WaitOne(); ran.Add("blocker"); }, null, 1);
            pool.QueueUserWorkItem(state => ran.Add("tag7"), null, 7);
            pool.QueueUserWorkItem(state => ran.Add("tag7"), null, 7);
            pool.QueueUserWorkItem(state => ran.Add("tag8"), null, 8);

            Assert.Equal(2, pool.TerminateWorkItemsForTag(7));
            release.Set();

            Assert.True(pool.WaitFinish(10000));
            Assert.Equal(new[] { "blocker", "tag8" }, ran.ToArray().OrderBy(s => s));
            pool.Dispose();
        }

        [Fact]
        public void CpuUsage_GivesAnIdlePercentage()
        {
            int idle = WorkerThreadPool.GetCpuUsage();
            Thread.Sleep(200);
            idle = WorkerThreadPool.GetCpuUsage();

            Assert.InRange(idle, 0, 100);
        }
    }
}
