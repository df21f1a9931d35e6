/*
 * Runs queued work items as tasks that each get a cancellation token, keeping at most
 * MaxParallelThreads of them unfinished at once. Inputs, methods and tokens sit in three queues
 * that are dequeued in step; in single-token mode the token queue holds one token that every task
 * reuses. StartThreads launches a first batch, then loops until the queue is empty: it snapshots
 * the unfinished tasks, fills free slots under the lock and waits for one of the snapshot to end.
 * AddToQueue can feed more items from another thread while that loop runs, and the
 * maxParallelThread instance is the lock that guards the queues and the task list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using GaldaLor.Framework.Exceptions;
using GaldaLor.Framework.Exceptions.Types;
using GaldaLor.Framework.BaseLibraries;
using GaldaLor.Framework.Threading.Constants;
using System.Diagnostics;
using GaldaLor.Framework.Threading.Types;

namespace GaldaLor.Framework.Threading
{
    /// <summary>
    /// StartThreads may run only once per instance, and WaitAllThread then waits on every task it
    /// started.
    /// </summary>
    public class ThreadManagerWithCancel<TInput, TResultParent> : BaseClass
    {

        /// <summary>
        /// Every task started so far, finished or not, in start order; a non-empty list marks the
        /// manager as started.
        /// </summary>
        public List<Task<TResultParent>> ParentThreads
        {
            get
            {
                return parentTasks;
            }
        }
        /// <summary>
        /// Inputs not yet started; each pass dequeues from it, so Count reaches zero once every
        /// item has a task, not once the tasks finish.
        /// </summary>
        public Queue<TInput> ThreadQueue
        {
            get
            {
                return threadQueue;
            }
        }
        /// <summary>
        /// A new cap takes effect the next time free slots are counted. If it drops below the
        /// number of unfinished tasks, no new task starts until enough of them end.
        /// </summary>
        public int MaxParallelThreads
        {
            get
            {
                return maxParallelThread.Count;
            }
            set
            {
                maxParallelThread.Count = value;
            }
        }
        #region Private Members
        /// <summary>
        /// Bounds only the first batch in RunAllInitialTasks; later passes use the cap and the
        /// queue length alone.
        /// </summary>
        private int totalNumberOfThreads;
        private List<Task<TResultParent>> parentTasks;
        private Queue<TInput> threadQueue;
        /// <summary>
        /// In per-item mode this holds one token per queued input, dequeued together with it; in
        /// single-token mode it holds the shared token at its head, which is never dequeued.
        /// </summary>
        private Queue<CancellationToken> cancellationTokenQueue;
        private Queue<ThreadActionCancelToken<TInput, TResultParent>> methodsToExecuteToken;
        private MaxParallelThread maxParallelThread = new MaxParallelThread();
        /// <summary>
        /// When set, tasks are created with AttachedToParent, so an enclosing parent task does not
        /// complete until they do.
        /// </summary>
        private bool IsChildThread = false;
        /// <summary>
        /// Set by the single-token constructor or InsertIntoQueue overload and never cleared; from
        /// then on every task gets the token at the head of cancellationTokenQueue.
        /// </summary>
        private bool IsSingleCancel = false;
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor for Thread Manager
        /// </summary>
        /// <param name="maxParallelThreads"></param>
        /// <param name="totalNumberOfThreads"></param>
        /// <param name="queueItems"></param>
        /// <param name="methodsToExecute"></param>
        public ThreadManagerWithCancel(int maxParallelThreads, int totalNumberOfThreads, TInput[] queueItems, ThreadActionCancelToken<TInput, TResultParent>[] methodsToExecute, CancellationToken[] cancelTokens, bool isChildThread = false)
        {
            // Inputs and methods must pair one to one; the token array is compared with them
            // later, in InsertIntoQueue.
            if (queueItems.Length != methodsToExecute.Length)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.ArgumentLengthMismatch);
            }
            if (queueItems == null || methodsToExecute == null || queueItems.Length == 0 || methodsToExecute.Length == 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.NothingToRun);
            }
            // Per-item tokens: the task for queueItems[i] runs with cancelTokens[i].
            InitializeThreadManager(maxParallelThreads, totalNumberOfThreads, queueItems, methodsToExecute, cancelTokens, isChildThread);
        }
        /// <summary>
        /// Single-token form: every item, including items added later, runs with cancelToken.
        /// </summary>
        public ThreadManagerWithCancel(int maxParallelThreads, int totalNumberOfThreads, TInput[] queueItems, ThreadActionCancelToken<TInput, TResultParent>[] methodsToExecute, CancellationToken cancelToken, bool isChildThread = false)
        {
            if (queueItems.Length != methodsToExecute.Length)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.ArgumentLengthMismatch);
            }
            if (queueItems == null || methodsToExecute == null || queueItems.Length == 0 || methodsToExecute.Length == 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.NothingToRun);
            }
            InitializeThreadManager(maxParallelThreads, totalNumberOfThreads,queueItems,methodsToExecute, cancelToken, isChildThread);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Picks up tasks to run based on MaximumParallelThreads.
        /// </summary>
        public void StartThreads()
        {
            // Throws when nothing is queued. All three queues must exist and be non-empty, so a
            // per-item manager built with a null token array cannot start.
            if (threadQueue == null ||  methodsToExecuteToken== null || cancellationTokenQueue == null || threadQueue.Count == 0 || methodsToExecuteToken.Count == 0 || cancellationTokenQueue.Count == 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.NothingToRun);
            }
            // Any task in parentTasks means StartThreads has already run.
            if (parentTasks != null && parentTasks.Count > 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.StartMethodAlreadyExecuted);
            }
            // Once this first batch has started, AddToQueue calls start their own items instead of
            // leaving them for this loop.
            RunAllInitialTasks();

            // Returns as soon as every queued item has a task; WaitAllThread is what waits for the
            // tasks to finish.
            while (threadQueue.Count > 0)
            {
                Task<TResultParent>[] currentTasks = GetAllRunningTask();
                // Every free slot gets a queued item, and one item starts when nothing was started
                // yet; the lock keeps AddToQueue on another thread out meanwhile.
                lock (maxParallelThread)
                {
                    // Example: with a cap of 3 and 3 unfinished tasks, nothing starts; with 1
                    // unfinished task and 5 items queued, 2 start.
                    CreateAndRunMultipleTasksTokens(currentTasks == null ? 1 : GetNumberOfTasksToRun());
                }
                if (currentTasks != null && threadQueue.Count > 0)
                {
                    // Blocks until any task that was running before the slots were counted ends,
                    // so a slot freed meanwhile is filled on the next pass.
                    Task.WaitAny(currentTasks);
                }
            }
        }

        /// <summary>
        /// Use this method to start threads with a fresh item. 
        /// </summary>
        /// <param name="queueThreadInputs"></param>
        /// <param name="actionsToExecute"></param>
        public void StartThreads(TInput[] queueThreadInputs, ThreadActionCancelToken<TInput, TResultParent>[]  actionsToExecute, CancellationToken[] cancellationTokens)
        {
            // The per-item form also needs a token array; lengths are compared in InsertIntoQueue
            // before anything is queued.
            if (queueThreadInputs == null || actionsToExecute == null || cancellationTokens == null || queueThreadInputs.Length == 0 || actionsToExecute.Length == 0 || cancellationTokens.Length == 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.NothingToRun);
            }
            if (parentTasks != null && parentTasks.Count > 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.StartMethodAlreadyExecuted);
            }
            // The queues are filled first, so the empty and already-started checks in StartThreads
            // see the new items.
            InsertIntoQueue(queueThreadInputs, actionsToExecute, cancellationTokens);
            StartThreads();
        }
        public void StartThreads(TInput[] queueThreadInputs, ThreadActionCancelToken<TInput, TResultParent>[] actionsToExecute, CancellationToken cancellationToken)
        {
            if (queueThreadInputs == null || actionsToExecute == null || queueThreadInputs.Length == 0 || actionsToExecute.Length == 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.NothingToRun);
            }
            if (parentTasks != null && parentTasks.Count > 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.StartMethodAlreadyExecuted);
            }
            // If a token is already queued, cancellationToken is not added, and the token at the
            // head of the queue is used for every item.
            InsertIntoQueue(queueThreadInputs, actionsToExecute, cancellationToken);
            StartThreads();
        }
        /// <summary>
        /// Adds items to queue after StartThreads has been called to the queue that is being processed.
        /// </summary>
        /// <param name="queueThreadInputs"></param>
        /// <param name="queueActionMethods"></param>
        /// <returns></returns>
        public Queue<TInput> AddToQueue(TInput[] queueThreadInputs, ThreadActionCancelToken<TInput, TResultParent>[] queueActionMethods, CancellationToken[] cancellationTokens)
        {
            // A null or empty input changes nothing and returns the live queue.
            if (queueThreadInputs == null || queueThreadInputs.Length == 0)
            {
                return threadQueue;
            }
            else
            {
                // The lock keeps this insert from interleaving with a StartThreads pass that is
                // dequeuing on another thread.
                lock (maxParallelThread)
                {
                    InsertIntoQueue(queueThreadInputs, queueActionMethods, cancellationTokens);
                }
                // Blocks the caller until every added item has a task, provided the manager has
                // started.
                StartAddedItems();
                return this.ThreadQueue;
            }
        }
        public Queue<TInput> AddToQueue(TInput[] queueThreadInputs, ThreadActionCancelToken<TInput, TResultParent>[] queueActionMethods)
        {
            if (queueThreadInputs == null || queueThreadInputs.Length == 0)
            {
                return threadQueue;
            }
            else
            {
                lock (maxParallelThread)
                {
                    // A default token is queued only when no token is queued yet. Because this
                    // switches the manager to single-token mode, items already queued also take
                    // the head token from then on.
                    InsertIntoQueue(queueThreadInputs, queueActionMethods, default(CancellationToken));
                }
                StartAddedItems();
                return this.ThreadQueue;
            }
        }
        /// <summary>
        /// Blocks until one of the tasks that were unfinished at the call ends, and returns its
        /// index in that snapshot, not in ParentThreads.
        /// </summary>
        public int WaitAnyThread()
        {
            int returnValue;
            try
            {
                returnValue =Task.WaitAny(GetAllRunningTask());
            }
            catch(OperationCanceledException exception)
            {
                // -1 marks a cancelled wait. StartAddedItems ignores the return value and simply
                // counts free slots again.
                returnValue = -1;
                logger.Debug(ThreadManagerConstants.TaskCancelled  + exception.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// Waits for all threads to complete. 
        /// This method can be executed only after calling start method.
        /// </summary>
        public void WaitAllThread()
        {
            try
            {
                // Finished tasks are waited on too, so a task that faulted before this call still
                // makes WaitAll throw. Cancelled tasks surface as AggregateException, which is
                // handled below when it holds cancellations alone.
                Task<TResultParent>[] allTasks;
                lock (maxParallelThread)
                {
                    allTasks = parentTasks.ToArray();
                }
                Task.WaitAll(allTasks);
            }
            catch(AggregateException exception) when (exception.InnerExceptions.All(inner => inner is OperationCanceledException))
            {
                // A faulted task, alone or mixed with cancelled ones, fails the filter, so that
                // AggregateException reaches the caller unchanged.
                logger.Debug(ThreadManagerConstants.TaskCancelled + exception.Message);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Per-item setup leaves IsSingleCancel false and queues nothing unless all three arrays
        /// are given.
        /// </summary>
        private void InitializeThreadManager(int noOfConcurrentThreads, int totalNumberOfThreads, TInput[] queue, ThreadActionCancelToken<TInput, TResultParent>[] methodsCancel, CancellationToken[] cancelTokens, bool isChildThread)
        {
            maxParallelThread.Count = noOfConcurrentThreads;
            this.totalNumberOfThreads = totalNumberOfThreads;
            this.IsChildThread = isChildThread;
            this.parentTasks = new List<Task<TResultParent>>();
            if (queue != null && methodsCancel != null && cancelTokens != null)
            {
                InsertIntoQueue(queue, methodsCancel, cancelTokens);
            }
        }
        /// <summary>
        /// Sets single-token mode before the insert, so every task gets the same token.
        /// </summary>
        private void InitializeThreadManager(int noOfConcurrentThreads, int totalNumberOfThreads, TInput[] queue, ThreadActionCancelToken<TInput, TResultParent>[] methodsCancel, CancellationToken cancelToken, bool isChildThread)
        {
            maxParallelThread.Count = noOfConcurrentThreads;
            this.totalNumberOfThreads = totalNumberOfThreads;
            this.IsChildThread = isChildThread;
            IsSingleCancel = true;
            this.parentTasks = new List<Task<TResultParent>>();
            if (queue != null && methodsCancel != null)
            {
                InsertIntoQueue(queue, methodsCancel, cancelToken);
            }
        }

        /// <summary>
        /// Enqueues the three arrays side by side, so each dequeue pass gets a matching input,
        /// method and token. Lengths are checked before anything is queued, so a mismatch leaves
        /// the queues unchanged.
        /// </summary>
        private void InsertIntoQueue(TInput[] queueThreadInputs, ThreadActionCancelToken<TInput, TResultParent>[] queueActionMethods, CancellationToken[] cancellationTokens)
        {
            // A null input is ignored here; the public callers reject null or empty inputs before
            // reaching this.
            if (queueThreadInputs == null)
            {
                return;
            }
            if (queueThreadInputs.Length != queueActionMethods.Length || queueThreadInputs.Length != cancellationTokens.Length)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.ArgumentLengthMismatch);
            }

            // The queues are created on first insert, which is why StartThreads checks them for
            // null.
            if (threadQueue == null)
            { threadQueue = new Queue<TInput>(); }

            if (methodsToExecuteToken == null)
            { methodsToExecuteToken = new Queue<ThreadActionCancelToken<TInput, TResultParent>>(); }
            if (cancellationTokenQueue == null)
            { cancellationTokenQueue = new Queue<CancellationToken>(); }
            for (int index = 0; index < queueThreadInputs.Length; index++)
            {
                threadQueue.Enqueue(queueThreadInputs[index]);
                methodsToExecuteToken.Enqueue(queueActionMethods[index]);
                cancellationTokenQueue.Enqueue(cancellationTokens[index]);
            }
        }
        private void InsertIntoQueue(TInput[] queueThreadInputs, ThreadActionCancelToken<TInput, TResultParent>[] queueActionMethods,CancellationToken cancellationToken)
        {
            // Set before the null check, so even a call that queues nothing switches the manager
            // to the shared token.
            IsSingleCancel = true;
            if (queueThreadInputs == null)
            {
                return;
            }
            if (queueThreadInputs.Length != queueActionMethods.Length)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.ArgumentLengthMismatch);
            }
            if (threadQueue == null)
            { threadQueue = new Queue<TInput>(); }
            if (methodsToExecuteToken == null)
            { methodsToExecuteToken = new Queue<ThreadActionCancelToken<TInput, TResultParent>>(); }
            if (cancellationTokenQueue == null)
            { cancellationTokenQueue = new Queue<CancellationToken>(); }
            for (int index = 0; index < queueThreadInputs.Length; index++)
            {
                threadQueue.Enqueue(queueThreadInputs[index]);
                methodsToExecuteToken.Enqueue(queueActionMethods[index]);
            }
            // Only the first token is kept. Example: a manager built with token A keeps running
            // new items with A after a token-less AddToQueue.
            if (cancellationTokenQueue.Count == 0)
            {
                cancellationTokenQueue.Enqueue(cancellationToken);
            }
            
        }

        /// <summary>
        /// Runs until every added item is started, waiting for a running task while no slot is
        /// free. Before any start the items stay queued for StartThreads.
        /// </summary>
        private void StartAddedItems()
        {
            // The loop also ends when a StartThreads pass on another thread has already taken the
            // remaining items.
            while (threadQueue.Count > 0 && parentTasks.Count > 0)
            {
                // Loop to check if there is free thread for running. 
                int noOfTasks;
                lock (maxParallelThread)
                {
                    // Slots are counted with the lock held; Monitor is re-entrant, so the nested
                    // locks in GetNumberOfTasksToRun and GetAllRunningTask do not block this
                    // thread.
                    noOfTasks = GetNumberOfTasksToRun();
                    if (noOfTasks > 0)
                    {
                        CreateAndRunMultipleTasksTokens(noOfTasks);
                    }
                }
                if (noOfTasks <= 0)
                {
                    // Waits for a task to end before counting again; without this the loop would
                    // spin while every slot is full.
                    WaitAnyThread();
                }
            }
        }

        private void RunAllInitialTasks()
        {
            Monitor.Enter(maxParallelThread);
            // Takes the smallest of the parallel cap, the total and the queue. Example: cap 8 and
            // total 3 start 3 tasks.
            int numberOfTasks = maxParallelThread.Count > totalNumberOfThreads ? totalNumberOfThreads : maxParallelThread.Count;
            // Capping by the queue length keeps Dequeue off an empty queue. Example: cap 8, total
            // 10 and 2 queued start 2.
            numberOfTasks = Math.Min(numberOfTasks, threadQueue.Count);
            CreateAndRunMultipleTasksTokens(numberOfTasks);
            Monitor.Exit(maxParallelThread);
        }

        /// <summary>
        /// Callers cap numberOfTasks at threadQueue.Count, so every Dequeue finds an item; a zero
        /// or negative count starts nothing.
        /// </summary>
        private void CreateAndRunMultipleTasksTokens(int numberOfTasks)
        {
            for (int index = 0; index < numberOfTasks; index++)
            {
                TInput threadArgument = threadQueue.Dequeue();
                ThreadActionCancelToken<TInput, TResultParent> methodToExecute = methodsToExecuteToken.Dequeue();
                if (IsSingleCancel )
                {
                    // First() peeks without dequeuing, so the single token stays in place for
                    // every later item.
                    parentTasks.Add(CreateAndRunSingleTask(threadArgument, methodToExecute,cancellationTokenQueue.First()));
                }
                else
                {
                    // The per-item token is dequeued together with its input, keeping the three
                    // queues aligned.
                    parentTasks.Add(CreateAndRunSingleTask(threadArgument, methodToExecute, cancellationTokenQueue.Dequeue()));
                }
                
            }
        }

        /// <summary>
        /// Passing the token to the Task constructor lets the task end as Canceled without running
        /// the method if the token fires before it starts; the same token is also handed to the
        /// method so it can check for cancellation while it runs.
        /// </summary>
        private Task<TResultParent> CreateAndRunSingleTask(TInput threadArgument, ThreadActionCancelToken<TInput, TResultParent> methodToExecute, CancellationToken cancel)
        {
            Task<TResultParent> returnTask;
            if (IsChildThread)
            {
                returnTask = new Task<TResultParent>(() => methodToExecute(threadArgument,cancel),cancel, TaskCreationOptions.AttachedToParent);
                
            }
            else
            {
                returnTask = new Task<TResultParent>(() => methodToExecute(threadArgument,cancel),cancel);
            }
            // Start is called separately so the creation options apply before the task is
            // scheduled. A task whose token is already cancelled has ended as Canceled, so Start
            // throws and the task is kept as it is.
            try
            {
                returnTask.Start();
            }
            catch (InvalidOperationException) when (cancel.IsCancellationRequested)
            {
            }
            return returnTask;
        }

        /// <summary>
        /// Returns null when nothing has started; otherwise it returns the tasks not yet
        /// RanToCompletion, Faulted or Canceled, copied under the lock so callers can wait on the
        /// copy while parentTasks grows.
        /// </summary>
        private Task<TResultParent>[] GetAllRunningTask()
        {
            if (parentTasks == null || parentTasks.Count == 0)
            {
                return null;
            }
            else {
                List<Task<TResultParent>> tasksList = new List<Task<TResultParent>>();
                lock (maxParallelThread)
                {
                    foreach (Task<TResultParent> task in parentTasks)
                    {
                        if (task.Status == TaskStatus.Running || task.Status == TaskStatus.Created || task.Status == TaskStatus.WaitingForActivation
                            || task.Status == TaskStatus.WaitingForChildrenToComplete || task.Status == TaskStatus.WaitingToRun)
                        {
                            tasksList.Add(task);
                        }
                    }
                }
                return tasksList.ToArray();
            }
        }

        /// <summary>
        /// Free slots are the cap minus the unfinished tasks, limited by the queue length. Example:
        /// with a cap of 4 and 1 unfinished task, 10 queued gives 3 and 2 queued gives 2. If
        /// nothing has started, it returns 0.
        /// </summary>
        private int GetNumberOfTasksToRun()
        {
            Task<TResultParent>[] runningTasks = GetAllRunningTask();
            int returnValue = 0;
            Monitor.Enter(maxParallelThread);
            // Only equality is tested, so unfinished tasks above a lowered cap give a negative
            // result (cap 2 with 3 unfinished gives -1), and the loops that use it start nothing.
            if (runningTasks == null || runningTasks.Length == maxParallelThread.Count)
            {
                returnValue = 0;
            }
            else
            {
                returnValue = (maxParallelThread.Count - runningTasks.Length) > threadQueue.Count ?
                threadQueue.Count : (maxParallelThread.Count - runningTasks.Length);
            }
            Monitor.Exit(maxParallelThread);
            return returnValue;
        }
        #endregion
    }
}
