/*
 * Exercises the two thread managers, which take a concurrency cap, an expected total, and one
 * input and one action per input, start them with StartThreads, accept more through AddToQueue,
 * and expose each job's task in ParentThreads for WaitAllThread and the checks. Square records how
 * many calls overlap so the cap can be measured. HoldingScheduler lets a test run StartThreads
 * where a task queued on that scheduler waits for a condition, to force tasks that end together.
 * The cancel variant also takes one shared token or one per job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaldaLor.Framework.Exceptions;
using GaldaLor.Framework.Threading;
using GaldaLor.Framework.Threading.Types;
using Xunit;

namespace GaldaLor.Tests.Framework
{
    public class ThreadManagerTests
    {
        private int running;
        private int mostRunning;

        /// <summary>
        /// Counts calls in progress and keeps the highest count seen; the 30 ms sleep makes calls
        /// overlap so a breached cap would show.
        /// </summary>
        private int Square(int input)
        {
            int now = Interlocked.Increment(ref running);
            // A lock guards the read-compare-write of the maximum, which Interlocked has no single
            // call for.
            lock (this)
            {
                mostRunning = Math.Max(mostRunning, now);
            }
            Thread.Sleep(30);
            Interlocked.Decrement(ref running);
            return input * input;
        }

        private ThreadAction<int, int>[] Actions(int count)
        {
            // The same delegate repeated, since each input needs its own action entry and the
            // lengths must match.
            return Enumerable.Repeat(new ThreadAction<int, int>(Square), count).ToArray();
        }

        [Fact]
        public void RunsEveryItemWithinTheCapAndReturnsTheResults()
        {
            int[] inputs = Enumerable.Range(1, 10).ToArray();
            var manager = new ThreadManager<int, int>(3, inputs.Length, inputs, Actions(inputs.Length));

            manager.StartThreads();
            manager.WaitAllThread();

            // Results are sorted because jobs finish in no fixed order.
            Assert.Equal(inputs.Select(i => i * i), manager.ParentThreads.Select(t => t.Result).OrderBy(r => r));
            Assert.InRange(mostRunning, 1, 3);
        }

        [Fact]
        public void RefusesASecondStartAnEmptyQueueAndMismatchedLengths()
        {
            var manager = new ThreadManager<int, int>(2, 2, new[] { 1, 2 }, Actions(2));
            manager.StartThreads();
            Assert.Throws<AppException>(() => manager.StartThreads(new[] { 3 }, Actions(1)));

            // A total of 0 with nothing queued is refused at start, while 3 inputs with 2 actions
            // are refused at construction.
            Assert.Throws<AppException>(() => new ThreadManager<int, int>(2, 0).StartThreads());
            Assert.Throws<AppException>(() => new ThreadManager<int, int>(2, 3, new[] { 1, 2, 3 }, Actions(2)));
        }

        [Fact]
        public void AddToQueueRunsItemsAddedAfterTheStart()
        {
            var manager = new ThreadManager<int, int>(2, 2, new[] { 1, 2 }, Actions(2));
            manager.StartThreads();

            manager.AddToQueue(new[] { 3, 4, 5 }, Actions(3));
            manager.WaitAllThread();

            Assert.Equal(new[] { 1, 4, 9, 16, 25 }, manager.ParentThreads.Select(t => t.Result).OrderBy(r => r));
        }

        [Fact]
        public void ATotalAboveTheQueueStartsWhatIsQueuedAndAddingBeforeTheStartWaitsForIt()
        {
            var manager = new ThreadManager<int, int>(4, 10, new[] { 1, 2 }, Actions(2));
            // AddToQueue before the start must return within 5 s rather than wait for the start;
            // the total of 10 is never reached, yet StartThreads runs the 3 queued items.
            Assert.True(Task.Run(() => manager.AddToQueue(new[] { 3 }, Actions(1))).Wait(5000), "AddToQueue before the start did not return");

            manager.StartThreads();
            manager.WaitAllThread();

            Assert.Equal(new[] { 1, 4, 9 }, manager.ParentThreads.Select(t => t.Result).OrderBy(r => r));
        }

        [Fact]
        public void WaitAllThrowsForATaskThatFaultedBeforeIt()
        {
            var manager = new ThreadManager<int, int>(2, 2, new[] { 0, 1 }, Enumerable.Repeat(new ThreadAction<int, int>(input => 1 / input), 2).ToArray());
            manager.StartThreads();
            // Waiting for both tasks to finish puts the fault before WaitAllThread is called.
            Assert.True(SpinWait.SpinUntil(() => manager.ParentThreads.All(t => t.IsCompleted), 5000));

            Assert.IsType<DivideByZeroException>(Assert.Throws<AggregateException>(() => manager.WaitAllThread()).InnerException);
        }

        [Fact]
        public void AddToQueueFromAnotherThreadWhileStartThreadsRunsLosesNoItem()
        {
            int[] first = Enumerable.Range(1, 300).ToArray();
            int[] added = Enumerable.Range(301, 300).ToArray();
            // Cap 2 with 300 jobs keeps StartThreads busy long enough for the addition to overlap
            // it.
            var manager = new ThreadManager<int, int>(2, 2, first, Enumerable.Repeat(new ThreadAction<int, int>(input => input), first.Length).ToArray());

            Task start = Task.Run(() => manager.StartThreads());
            Assert.True(SpinWait.SpinUntil(() => manager.ParentThreads.Count > 0, 5000));
            Task add = Task.Run(() => manager.AddToQueue(added, Enumerable.Repeat(new ThreadAction<int, int>(input => input), added.Length).ToArray()));
            Assert.True(Task.WaitAll(new[] { start, add }, 20000), "the start or the addition did not end");
            manager.WaitAllThread();

            // The sorted results must be 1 to 600 exactly, so an item lost or run twice fails.
            Assert.Equal(first.Concat(added), manager.ParentThreads.Select(t => t.Result).OrderBy(r => r));
        }

        [Fact]
        public void TasksThatEndTogetherAreAllReplacedUpToTheCap()
        {
            // Tasks 1 and 2 end at once, and task 3 is started only when both have ended; tasks 3
            // and 4 each wait for the other to run beside it.
            int started = 0;
            // Inputs 1 and 2 return true at once; 3 and 4 bump started, always positive after the
            // increment, then wait up to 3 s for both to have started and return false on timeout.
            Func<int, bool> job = input => input < 3 || (Interlocked.Increment(ref started) > 0 && SpinWait.SpinUntil(() => Volatile.Read(ref started) == 2, 3000));
            var manager = new ThreadManager<int, bool>(2, 2, new[] { 1, 2, 3, 4 }, Enumerable.Repeat(new ThreadAction<int, bool>(job), 4).ToArray());
            // True except while exactly two tasks are listed and not all finished, so a start held
            // on it waits for tasks 1 and 2 to end.
            Func<bool> firstTwoEnded = () => manager.ParentThreads.Count != 2 || manager.ParentThreads.All(t => t.IsCompleted);

            // StartThreads runs on HoldingScheduler; every result true shows tasks 3 and 4 ran
            // side by side after 1 and 2 ended, up to the cap of 2.
            Task.Factory.StartNew(manager.StartThreads, CancellationToken.None, TaskCreationOptions.None, new HoldingScheduler(firstTwoEnded)).Wait();
            manager.WaitAllThread();
            Assert.All(manager.ParentThreads, t => Assert.True(t.Result));

            // Reset so the same job can run again, now through the variant with a token that is
            // never cancelled.
            started = 0;
            var cancelManager = new ThreadManagerWithCancel<int, bool>(2, 2, new[] { 1, 2, 3, 4 }, Enumerable.Repeat(new ThreadActionCancelToken<int, bool>((input, token) => job(input)), 4).ToArray(), CancellationToken.None);
            firstTwoEnded = () => cancelManager.ParentThreads.Count != 2 || cancelManager.ParentThreads.All(t => t.IsCompleted);

            Task.Factory.StartNew(cancelManager.StartThreads, CancellationToken.None, TaskCreationOptions.None, new HoldingScheduler(firstTwoEnded)).Wait();
            cancelManager.WaitAllThread();
            Assert.All(cancelManager.ParentThreads, t => Assert.True(t.Result));
        }
    }

    /// <summary>
    /// Runs tasks on the thread pool, but holds the thread that starts one until hold is true.
    /// </summary>
    public class HoldingScheduler : TaskScheduler
    {
        private readonly Func<bool> hold;

        public HoldingScheduler(Func<bool> hold)
        {
            this.hold = hold;
        }

        /// <summary>
        /// Holds the queuing thread for at most 5 s, so a condition never met only delays the task,
        /// then hands it to the pool.
        /// </summary>
        protected override void QueueTask(Task task)
        {
            SpinWait.SpinUntil(hold, 5000);
            ThreadPool.QueueUserWorkItem(_ => TryExecuteTask(task));
        }

        /// <summary>
        /// Refusing inline runs keeps a task from bypassing the hold by running on a thread that
        /// waits on it.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return null;
        }
    }

    public class ThreadManagerWithCancelTests
    {
        [Fact]
        public void EachJobGetsItsTokenAndACancelledTokenEndsItsJobCancelled()
        {
            var live = new CancellationTokenSource();
            var cancelled = new CancellationTokenSource();
            ThreadActionCancelToken<int, bool> job = (input, token) =>
            {
                // Input 2 gets the cancelled source's token, blocks until it is cancelled and then
                // throws, so its task ends Canceled.
                if (input == 2)
                {
                    token.WaitHandle.WaitOne();
                    token.ThrowIfCancellationRequested();
                }
                // Job 1 returns true only when it received the live token, so the tokens map to
                // the jobs in order.
                return token == live.Token;
            };
            var manager = new ThreadManagerWithCancel<int, bool>(2, 2, new[] { 1, 2 }, new[] { job, job }, new[] { live.Token, cancelled.Token });

            manager.StartThreads();
            cancelled.Cancel();
            Assert.True(SpinWait.SpinUntil(() => manager.ParentThreads[1].IsCompleted, 5000));

            Assert.True(manager.ParentThreads[0].Result);
            Assert.True(manager.ParentThreads[1].IsCanceled);
        }

        [Fact]
        public void ATotalAboveTheQueueStartsWhatIsQueuedAndAddingBeforeTheStartWaitsForIt()
        {
            ThreadActionCancelToken<int, int> square = (input, token) => input * input;
            var manager = new ThreadManagerWithCancel<int, int>(4, 10, new[] { 1, 2 }, new[] { square, square }, CancellationToken.None);
            Assert.True(Task.Run(() => manager.AddToQueue(new[] { 3 }, new[] { square })).Wait(5000), "AddToQueue before the start did not return");

            manager.StartThreads();
            manager.WaitAllThread();

            Assert.Equal(new[] { 1, 4, 9 }, manager.ParentThreads.Select(t => t.Result).OrderBy(r => r));
        }

        [Fact]
        public void JobsLeftWhenTheSharedTokenIsCancelledEndCancelledAndWaitAllHandlesIt()
        {
            var source = new CancellationTokenSource();
            ThreadActionCancelToken<int, int> job = (input, token) =>
            {
                // With cap 1 the jobs run one by one, so cancelling the shared source in job 1
                // leaves jobs 2 and 3 to end Canceled, and WaitAllThread must not throw for them.
                if (input == 1)
                    source.Cancel();
                return input;
            };
            var manager = new ThreadManagerWithCancel<int, int>(1, 1, new[] { 1, 2, 3 }, new[] { job, job, job }, source.Token);

            manager.StartThreads();
            manager.WaitAllThread();

            Assert.Equal(1, manager.ParentThreads[0].Result);
            Assert.All(manager.ParentThreads.Skip(1), t => Assert.True(t.IsCanceled));
        }

        [Fact]
        public void WaitAllHandlesATaskCancelledWhileItWaitsAndThrowsForAFault()
        {
            var source = new CancellationTokenSource();
            ThreadActionCancelToken<int, int> job = (input, token) =>
            {
                token.WaitHandle.WaitOne();
                token.ThrowIfCancellationRequested();
                return input;
            };
            var manager = new ThreadManagerWithCancel<int, int>(1, 1, new[] { 1 }, new[] { job }, source.Token);
            manager.StartThreads();

            // The cancel arrives 200 ms later, while WaitAllThread is already waiting; it returns
            // without throwing.
            source.CancelAfter(200);
            manager.WaitAllThread();
            Assert.True(manager.ParentThreads[0].IsCanceled);

            ThreadActionCancelToken<int, int> divide = (input, token) => 1 / input;
            manager = new ThreadManagerWithCancel<int, int>(1, 1, new[] { 0 }, new[] { divide }, CancellationToken.None);
            manager.StartThreads();
            Assert.True(SpinWait.SpinUntil(() => manager.ParentThreads[0].IsCompleted, 5000));
            // A fault, unlike a cancellation, still makes WaitAllThread throw.
            Assert.Throws<AggregateException>(() => manager.WaitAllThread());
        }
    }
}
