using System;
using System.Linq;
using System.Threading;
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

        private int Square(int input)
        {
            int now = Interlocked.Increment(ref running);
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
            return Enumerable.Repeat(new ThreadAction<int, int>(Square), count).ToArray();
        }

        [Fact]
        public void RunsEveryItemWithinTheCapAndReturnsTheResults()
        {
            int[] inputs = Enumerable.Range(1, 10).ToArray();
            var manager = new ThreadManager<int, int>(3, inputs.Length, inputs, Actions(inputs.Length));

            manager.StartThreads();
            manager.WaitAllThread();

            Assert.Equal(inputs.Select(i => i * i), manager.ParentThreads.Select(t => t.Result).OrderBy(r => r));
            Assert.InRange(mostRunning, 1, 3);
        }

        [Fact]
        public void RefusesASecondStartAnEmptyQueueAndMismatchedLengths()
        {
            var manager = new ThreadManager<int, int>(2, 2, new[] { 1, 2 }, Actions(2));
            manager.StartThreads();
            Assert.Throws<AppException>(() => manager.StartThreads(new[] { 3 }, Actions(1)));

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
                if (input == 2)
                {
                    token.WaitHandle.WaitOne();
                    token.ThrowIfCancellationRequested();
                }
                return token == live.Token;
            };
            var manager = new ThreadManagerWithCancel<int, bool>(2, 2, new[] { 1, 2 }, new[] { job, job }, new[] { live.Token, cancelled.Token });

            manager.StartThreads();
            cancelled.Cancel();
            Assert.True(SpinWait.SpinUntil(() => manager.ParentThreads[1].IsCompleted, 5000));

            Assert.True(manager.ParentThreads[0].Result);
            Assert.True(manager.ParentThreads[1].IsCanceled);
        }
    }
}
