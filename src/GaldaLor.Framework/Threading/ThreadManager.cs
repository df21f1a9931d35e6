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
    /// Runs queued jobs as tasks, at most MaxParallelThreads at once, without cancellation support.
    /// </summary>
    public class ThreadManager<TInput, TResultParent>: BaseClass
    {
        #region Properties

        public List<Task<TResultParent>> ParentThreads
        {
            get
            {
                return parentTasks;
            }
        }
        public Queue<TInput> ThreadQueue
        {
            get
            {
                return threadQueue;
            }
        }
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
        #endregion

        #region Private Members
        private int totalNumberOfThreads;
        private List<Task<TResultParent>> parentTasks;
        private Queue<TInput> threadQueue;
        private Queue<ThreadAction<TInput, TResultParent>> methodsToExecute;
        private bool IsChildThread=false;
        private MaxParallelThread maxParallelThread = new MaxParallelThread();
        #endregion
        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="maxParallelThreads"></param>
        /// <param name="totalNumberOfThreads"></param>
        public ThreadManager(int maxParallelThreads, int totalNumberOfThreads,bool IsChildThread=false)
        {
            InitializeThreadManager(maxParallelThreads, totalNumberOfThreads, null, null, IsChildThread);
        }

        /// <summary>
        /// Constructor for Thread Manager
        /// </summary>
        /// <param name="maxParallelThreads"></param>
        /// <param name="totalNumberOfThreads"></param>
        /// <param name="queueItems"></param>
        /// <param name="methodsToExecute"></param>
        public ThreadManager(int maxParallelThreads, int totalNumberOfThreads, TInput[] queueItems, ThreadAction<TInput, TResultParent>[] methodsToExecute, bool isChildThread = false)
        {
            InitializeThreadManager(maxParallelThreads, totalNumberOfThreads, queueItems, methodsToExecute, isChildThread);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the thread manager
        /// </summary>
        /// <param name="noOfConcurrentThreads"></param>
        /// <param name="totalNumberOfThreads"></param>
        /// <param name="queue"></param>
        /// <param name="methods"></param>
        private void InitializeThreadManager(int noOfConcurrentThreads, int totalNumberOfThreads, TInput[] queue, ThreadAction<TInput, TResultParent>[] methods, bool isChildThread)
        {
            maxParallelThread.Count = noOfConcurrentThreads;
            this.totalNumberOfThreads = totalNumberOfThreads;
            this.IsChildThread = isChildThread;
            this.parentTasks = new List<Task<TResultParent>>();
            if (queue != null && methods != null)
            {
                InsertIntoQueue(queue, methods);
            }
        }
        private void InsertIntoQueue(TInput[] queueThreadInputs, ThreadAction<TInput, TResultParent>[] queueActionMethods)
        {
            if (queueThreadInputs == null)
            {
                return;
            }
            // Inputs and methods are stored in two queues dequeued together, so their lengths must
            // match.
            if (queueThreadInputs.Length != queueActionMethods.Length)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.ArgumentLengthMismatch);
            }

            if (threadQueue == null)
            { threadQueue = new Queue<TInput>(); }

            if (methodsToExecute == null)
            { methodsToExecute = new Queue<ThreadAction<TInput, TResultParent>>(); }
            for (int index = 0; index < queueThreadInputs.Length; index++)
            {
                threadQueue.Enqueue(queueThreadInputs[index]);
                methodsToExecute.Enqueue(queueActionMethods[index]);
            }
        }

        /// <summary>
        /// Runs all the intital tasks based on the maximumParallelThread count. 
        /// </summary>
        private void RunAllInitialTasks()
        {
            Monitor.Enter(maxParallelThread);
            // The first batch is the smallest of the cap, totalNumberOfThreads and the queue.
            // Example: cap 4 and total 2 start 2.
            int numberOfTasks = maxParallelThread.Count > totalNumberOfThreads ? totalNumberOfThreads : maxParallelThread.Count;
            numberOfTasks = Math.Min(numberOfTasks, threadQueue.Count);
            CreateAndRunMultipleTasks(numberOfTasks);
            Monitor.Exit(maxParallelThread);
        }

        /// <summary>
        /// Starts new tasks based on maximumParallelThread count.
        /// </summary>
        /// <param name="numberOfTasks"></param>
        private void CreateAndRunMultipleTasks(int numberOfTasks)
        {
            // numberOfTasks must not exceed the queue length, or Dequeue throws.
            for (int index = 0; index < numberOfTasks; index++)
            {
                TInput threadArgument = threadQueue.Dequeue();
                ThreadAction<TInput, TResultParent> methodToExecute = methodsToExecute.Dequeue();
                parentTasks.Add(CreateAndRunSingleTask(threadArgument, methodToExecute));
            }
        }

        private Task<TResultParent> CreateAndRunSingleTask(TInput threadArgument, ThreadAction<TInput, TResultParent> methodToExecute)
        {
            Task<TResultParent> tempTask;
            if (IsChildThread)
            {
                // AttachedToParent makes an enclosing parent task wait for this one to finish.
                tempTask = new Task<TResultParent>(() => methodToExecute(threadArgument), TaskCreationOptions.AttachedToParent);
            }
            else
            {
                tempTask = new Task<TResultParent>(() => methodToExecute(threadArgument));
            }
            tempTask.Start();
            return tempTask;
        }

        /// <summary>
        /// Identifies all the currently running task
        /// </summary>
        /// <returns></returns>
        private Task<TResultParent>[] GetAllRunningTask()
        {
            if (parentTasks == null || parentTasks.Count == 0)
            {
                return null;
            }
            else
            {
                List<Task<TResultParent>> tasksList = new List<Task<TResultParent>>();
                lock (maxParallelThread)
                {
                    foreach (Task<TResultParent> task in parentTasks)
                    {
                        // Only unfinished states are counted as running, so finished, faulted and
                        // cancelled tasks free their slots.
                        if (task.Status == TaskStatus.Running || task.Status == TaskStatus.Created || task.Status == TaskStatus.WaitingForActivation ||
                            task.Status== TaskStatus.WaitingForChildrenToComplete ||  task.Status==TaskStatus.WaitingToRun)
                        {
                            tasksList.Add(task);
                        }
                    }
                }
                // This log line runs on every poll, including each pass of the AddToQueue loop.
                logger.Debug("Number of running tasks = " + tasksList.Count.ToString());
                return tasksList.ToArray();
            }
        }

        private int GetNumberOfTasksToRun()
        {
            Task<TResultParent>[] runningTasks = GetAllRunningTask();
            int returnValue = 0;
            Monitor.Enter(maxParallelThread);
            // With equal counts no slot is free; if the cap was lowered below the running count,
            // the else branch gives a negative number, which starts nothing.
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

        #region Public Methods
        /// <summary>
        /// Picks up tasks to run based on MaximumParallelThreads.
        /// </summary>
        public void StartThreads()
        {
            if (threadQueue == null || methodsToExecute == null || threadQueue.Count == 0 || methodsToExecute.Count == 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.NothingToRun);
            }
            // Any existing task means a start has already happened, so a second start is refused.
            if (parentTasks != null && parentTasks.Count > 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.StartMethodAlreadyExecuted);
            }
            RunAllInitialTasks();

            while (threadQueue.Count > 0)
            {
                Task<TResultParent>[] currentTasks = GetAllRunningTask();
                // Every free slot gets a queued item, which keeps the running count at the cap;
                // the lock keeps AddToQueue on another thread out meanwhile. A task that ends
                // after the tasks above were taken is among them, so the wait below ends for it.
                lock (maxParallelThread)
                {
                    CreateAndRunMultipleTasks(GetNumberOfTasksToRun());
                }
                
                // There is no null guard here, so a first batch of zero makes WaitAny throw
                // ArgumentNullException.
                if (threadQueue.Count > 0)
                {
                    Task.WaitAny(currentTasks);
                }
            }
        }

        /// <summary>
        /// Use this method to start threads with a fresh item. 
        /// </summary>
        /// <param name="queueThreadInputs"></param>
        /// <param name="actionsToExecute"></param>
        public void StartThreads(TInput[] queueThreadInputs, ThreadAction<TInput, TResultParent>[] actionsToExecute)
        {
            if (queueThreadInputs == null || actionsToExecute == null || queueThreadInputs.Length == 0 || actionsToExecute.Length == 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.NothingToRun);
            }
            if (parentTasks != null && parentTasks.Count > 0)
            {
                throw new AppException(ExceptionTypes.ThreadGeneric, ThreadManagerConstants.StartMethodAlreadyExecuted);
            }
            InsertIntoQueue(queueThreadInputs, actionsToExecute);
            StartThreads();
        }

        /// <summary>
        /// Adds items to queue after StartThreads has been called to the queue that is being processed.
        /// </summary>
        /// <param name="queueThreadInputs"></param>
        /// <param name="queueActionMethods"></param>
        /// <returns></returns>
        public Queue<TInput> AddToQueue(TInput[] queueThreadInputs, ThreadAction<TInput, TResultParent>[] queueActionMethods)
        {
            if (queueThreadInputs == null || queueThreadInputs.Length == 0)
            {
                return threadQueue;
            }
            else
            {
                lock (maxParallelThread)
                {
                    InsertIntoQueue(queueThreadInputs, queueActionMethods);
                }
                // Runs until every added item is started, waiting for a running task while no slot
                // is free. Before any start the items stay queued for StartThreads.
                while (threadQueue.Count > 0 && parentTasks.Count > 0)
                {
                    // Loop to check if there is free thread for running. 
                    int noOfTasks;
                    lock (maxParallelThread)
                    {
                        noOfTasks = GetNumberOfTasksToRun();
                        if (noOfTasks > 0 && parentTasks.Count > 0)
                        {
                            CreateAndRunMultipleTasks(noOfTasks);
                        }
                    }
                    if (noOfTasks <= 0)
                    {
                        WaitAnyThread();
                    }
                }
                return this.ThreadQueue;
            }
        }
        
        /// <summary>
        /// It waits for any child thread to complete. 
        /// </summary>
        /// <returns></returns>
        public int WaitAnyThread()
        {
            // A faulted task does not make WaitAny throw; it returns that task's index.
            return Task.WaitAny(GetAllRunningTask());
        }

        /// <summary>
        /// Waits for all threads to complete. 
        /// This method can be executed only after calling start method.
        /// </summary>
        public void WaitAllThread()
        {
            // Finished tasks are waited on too, so if any task faulted, even before this call,
            // this throws AggregateException holding the task exceptions.
            Task<TResultParent>[] allTasks;
            lock (maxParallelThread)
            {
                allTasks = parentTasks.ToArray();
            }
            Task.WaitAll(allTasks);
        }
        #endregion 
    }
}
