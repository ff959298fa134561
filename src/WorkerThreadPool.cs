using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Application=System.Windows.Forms.Application;

namespace RenneBex
{
    /// <summary>
    /// Class for asynchronous working and maintaining WorkItems (NOT T-Safe!!)
    /// </summary>
    public class WorkerThreadPool : IDisposable
    {
        public static bool DEBUG = false;
        private static readonly CpuUsage m_CpuUsage = new CpuUsage();
        private static bool m_Instance_UseLIFO   = false;
        private static bool m_Instance_InitCom  = true;

        private int m_MinWorkerThreads;
        private WorkItemsQueue m_WorkItemsQueue;
        private readonly bool m_InitCom;
        private readonly ItemsQueue<CysarenThread> m_IdleThreads;
        private readonly ItemsQueue<CysarenThread> m_BusyThreads;
        private readonly object m_ThreadListLock;
        internal int m_WorkItemsCount;
        private readonly object m_DisposeMonitor;
        private readonly object m_WorkerThreadLock;
        private bool m_IsDisposed;
        private readonly AutoResetEvent m_Semaphore;
        private bool m_QueryCpuUsage;
        private readonly object m_PausingMonitor;
        private readonly object m_TerminatedMonitor;
        private bool m_Terminated;
        private bool m_Paused;
        private int m_TagToTerminate;
        private int m_MaxTimeUntilHardTerminate;
        private int m_MaxCpuUsage;
        private int m_MaxWorkerThreads;
        private int m_ThreadCount;
        private int m_TerminatedWorkItemsCount;
        private Type m_typeToTerminate;
        private bool m_UseLIFO;

        #region WaitCallbackWorkItem Class and Action<T>

        internal class WaitCallbackWorkItem : BasicWorkItem
        {
            #region Constructors
            public WaitCallbackWorkItem(WaitCallback waitCallBack, object state)
            {
                m_WaitCallBack = waitCallBack;
                m_State        = state;
            }

            public WaitCallbackWorkItem(WaitCallback waitCallBack, object state, Int32 handle)
            {
                m_WaitCallBack = waitCallBack;
                m_State        = state;
                Tag            = handle;
            }
            
            public WaitCallbackWorkItem(WaitCallback waitCallBack, object state, Int32 handle, Int32 timeToWait)
            {
                m_WaitCallBack = waitCallBack;
                m_State        = state;
                Tag            = handle;
                m_timeToWait = timeToWait;
            }
            #endregion Constructors

            #region Fields

            private readonly WaitCallback m_WaitCallBack;
            private readonly Object       m_State;
            private Int32 m_timeToWait;

            #endregion Fields

            #region IWorkItem Members

            public override void DoWork()
            {
                // The optional delay runs on the worker thread before the callback. The item can
                // be terminated during the delay, and then the callback is skipped.
                if(m_timeToWait > 0)
                    Thread.Sleep(m_timeToWait);
                if (IsTerminated) return;
                
                m_WaitCallBack(m_State);
            }

            #endregion IWorkItem Members
        }

        /// <summary>
        /// A ActionWorkItem
        /// </summary>
        private class ActionWorkItem<T> : BasicWorkItem
        {
            #region Constructors

            public ActionWorkItem(Action<T> action, T state)
            {
                m_Action = action;
                m_State  = state;
            }

            public ActionWorkItem(Action<T> pAction, T pState, string pNameTag)
            {
                m_NameTag = pNameTag;
                m_Action  = pAction;
                m_State   = pState;
            }
            #endregion Constructors

            #region Fields

            private readonly Action<T> m_Action;
            private readonly T         m_State;
            private readonly string    m_NameTag = string.Empty;

            #endregion Fields

            #region IWorkItem Members

            public override void DoWork()
            {
                if (IsTerminated) return;
                m_Action(m_State);
            }

            #endregion IWorkItem Members

            /// <summary>
            /// Returns a string that represents the current object.
            /// </summary>
            /// <returns>
            /// A string that represents the current object.
            /// </returns>
            public override string ToString()
            {
                return this.m_NameTag;
            }
        }

        #endregion WaitCallbackWorkItem Class and Action<T>

        #region Protected Methods

        /// <summary>
        /// Creates worker threads until MinWorkerThreads threads exist
        /// </summary>
        protected virtual void CheckAddNewWorkerThread()
        {
            #region Assertations
            try
            {
                CheckDisposed();
            }
            catch (ObjectDisposedException)
            {
                // We can ignore this, because we have stopped now anyway
                return;
            }
            #endregion Assertations

            lock (m_ThreadListLock)
            {
                // The loop adds threads only up to MinWorkerThreads and never removes any when the
                // count is already higher.
                for (int i = m_ThreadCount; i < MinWorkerThreads; i++)
                    CreateWorkerThread();
            }
        }

        /// <summary>
        /// Creates a new thread and adds it to the idle list
        /// </summary>
        private CysarenThread CreateWorkerThread()
        {
            CysarenThread newWorker;
            lock (m_ThreadListLock)
            {
                newWorker = new CysarenThread(this, this.m_InitCom);
                m_IdleThreads.Add(newWorker);
                this.m_ThreadCount++;
            }

            return newWorker;
        }

        /// <summary>
        /// removes the thread out of the queuelist 
        /// no matter in witch list it is 
        /// useful to get out of a busy list
        /// </summary>
        /// <param name="worker"></param>
        private void RemoveThread(CysarenThread worker)
        {
            lock (m_ThreadListLock)
            {
                // Removal is tried on the idle list first, then on the busy list. The count drops
                // only if the thread was found in one of them, but Stop is called either way.
                bool removed = m_IdleThreads.Remove(worker);
                if (!removed)
                {
                    removed = m_BusyThreads.Remove(worker);
                }
                if (removed)
                    this.m_ThreadCount--;
            }
            worker.Stop();
        }

        
        /// <summary>
        /// The method checks, whether threads are idle for too long - if yes, the thread pool terminates the threads.
        /// </summary>
        public void RemoveThreadsExceedingMaxIdleTime()
        {
            #region Preconditions
            if (Terminated) return;
            #endregion Preconditions

            lock (m_ThreadListLock)
            {
                // Idle threads are retired only while the total exceeds MinWorkerThreads.
                // CheckIdleTime re-checks this per thread and decrements m_ThreadCount for each
                // thread it stops, so the re-check sees the current count.
                if (this.m_ThreadCount <= MinWorkerThreads) return;
                this.m_IdleThreads.RemoveItems(this.CheckIdleTime, null);
            }
        }

        /// <summary>
        /// Checks whether the given thread has been idle for more than MaxIdleTime and stops it if so.
        /// </summary>
        /// <returns></returns>
        private bool CheckIdleTime(CysarenThread thread, object obj)
        {
            lock (m_ThreadListLock)
            {
                if (this.m_ThreadCount <= MinWorkerThreads) return false;
            }

            if (thread.IdleTime <= MaxIdleTime) return false;

            lock (m_ThreadListLock)
            {
                this.m_ThreadCount--;
            }
            thread.Stop();
            return true;
        }

        /// <summary>
        /// The method checks whether threads are busy for too long. If so, the threads get aborted.
        /// </summary>
        public void AbortThreadsExceedingMaxBusyTime()
        {
            #region Preconditions
            if (Terminated) return;
            #endregion Preconditions

            int threadsToAbort;
            lock (m_ThreadListLock)
            {
                threadsToAbort = this.m_BusyThreads.RemoveItems(this.CheckBusyTime, null);

                if (threadsToAbort <= 0) return;
                int obj = this.m_ThreadCount - threadsToAbort;
                this.m_ThreadCount = obj;
            }
        }

        /// <summary>
        /// Checks whether a threads has been busy for more than MaxBusyTime
        /// </summary>
        /// <param name="thread"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CheckBusyTime(CysarenThread thread, object obj)
        {
            #region Conditions
            IWorkItem workItem = thread.WorkItem;

            if (workItem == null)
            {
                return false;
            }
            #endregion Conditions

            #region MaxBusyTime
            // A work item's own MaxBusyTime takes precedence when it is positive. Otherwise the
            // pool's default applies, which is 180000 ms from the constructor.
            Int32 maxWorkerTime = workItem.MaxBusyTime > 0 ? workItem.MaxBusyTime : MaxBusyTime;

            #endregion MaxBusyTime

            if (thread.BusyTime <= maxWorkerTime) return false;

            // Items that disallow abortion may run past the limit indefinitely.
            if (!workItem.AllowAbortUponExceedingTimeLimit) return false;

            // The thread gets 100 ms to stop cooperatively before Thread.Abort is used.
            if (!thread.Stop(100))
            {
                thread.Abort();
            }

            workItem.Terminate();
            return true;

        }

        /// <summary>
        /// Raises AllWorkItemsDone and releases the callers waiting for the pool to finish
        /// </summary>
        internal void RedoStartProcessing()
        {
            #region Assertations
            try
            {
                CheckDisposed();

                // The handler is copied to a local first, so an unsubscribe between the check and
                // the call cannot produce a null invoke.
                var handler = AllWorkItemsDone;
                if (handler != null)
                {
                    handler(this, new EventArgs());
                }

                // This releases one waiter in WaitFinish, because AutoResetEvent resets after a
                // single release.
                m_Semaphore.Set();
            }
            // Ignore this exception
            catch (ObjectDisposedException) { }
            #endregion
        }

        #endregion Protected Methods

        #region Public API Properties

        /// <summary>
        /// Gets the idle percentage of the cpu
        /// </summary>
        /// <returns></returns>
        public static Int32 GetCpuUsage()
        {
            return m_CpuUsage.GetIdlePercentage();
        }

        /// <summary>
        /// Determines whether the WorkerThreadPool should look whether the max. Cpu Usage is exceeded
        /// </summary>
        /// <value><c>true</c> if [query cpu usage]; otherwise, <c>false</c>.</value>
        public bool QueryCpuUsage
        {
            get { return this.m_QueryCpuUsage; }
            set { this.m_QueryCpuUsage = value; }
        }

        #endregion Public API Properties

        #region Public API Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkerThreadPool"/> class.
        /// </summary>
        public WorkerThreadPool() : this(false) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkerThreadPool"/> class.
        /// </summary>
        /// <param name="initializeCOM">if set to <c>true</c> [initialize COM].</param>
        public WorkerThreadPool(bool initializeCOM)
        {
            // Initializing Fields
            m_IdleThreads      = new ItemsQueue<CysarenThread>();
            m_BusyThreads      = new ItemsQueue<CysarenThread>();
            m_ThreadListLock   = new object();
            m_DisposeMonitor   = new object();
            m_WorkerThreadLock = new object();
            m_Semaphore        = new AutoResetEvent(false);
            m_QueryCpuUsage    = true;
            m_PausingMonitor   = new object();
            m_TerminatedMonitor = new object();
            // int.MaxValue is the "no tag" default for m_TagToTerminate.
            m_TagToTerminate   = int.MaxValue;
            m_MaxTimeUntilHardTerminate = 3000;
            m_MaxCpuUsage      = 80;
            m_InitCom = initializeCOM;
            m_WorkItemsQueue   = new WorkItemsQueue();
            
            //Settings
            this.MaxIdleTime   = 60000;
            this.MaxBusyTime   = 180000;
            this.m_MinWorkerThreads = 1;
            // The default upper bound is three threads per processor plus two. For example, 4
            // processors give 14.
            this.m_MaxWorkerThreads = Environment.ProcessorCount *3 + 2;

            // Under WPF, shutdown is hooked to System.Windows.Application.Exit through reflection,
            // so there is no compile-time dependency on PresentationFramework. If that assembly is
            // not loaded or Application.Current is null, the constructor returns early and no
            // minimum worker threads are created here.
            if (ShellBrowser.IsWpf())
            {
                Assembly foundPresentationFramework = null;
                MemberInfo applicationMi = null;
                // first check if there is an open WPFApplication, we must not call ApplicationExit in this case
                Assembly[] allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < allAssemblies.Length; i++)
                {
                    Assembly assembly = allAssemblies[i];
                    if (assembly.GetName().Name.Equals("PresentationFramework"))
                    {
                        // could be a WPF application
                        // find Application.Current
                        applicationMi = assembly.GetType("System.Windows.Application");
                        if (applicationMi is Type)
                        {
                            foundPresentationFramework = assembly;
                            break;
                        }
                    }
                }

                if (foundPresentationFramework == null)
                {
                    return;
                }

                // Find ExitEventArgs
                Type exitEventArgsType = foundPresentationFramework.GetType("System.Windows.ExitEventArgs");

                // Find Application.Current

                object current = ((Type) applicationMi).GetProperty("Current").GetValue(null, null);

                if (current == null)
                {
                    return;
                }

                EventInfo exitEventInfo = (((Type) applicationMi).GetEvent("Exit"));

                Type eventHandlerType = exitEventInfo.EventHandlerType;

                EventHandler applicationExiting = Application_ApplicationExit;

                // Application_ApplicationExit has the EventHandler signature. It is rebound to the
                // event's own handler type, which passes ExitEventArgs, an EventArgs subtype.
                exitEventInfo.AddEventHandler(current, Delegate.CreateDelegate(eventHandlerType,
                                                                                applicationExiting.Target,
                                                                                applicationExiting.Method));
            }
            else
            {
                Application.ApplicationExit += Application_ApplicationExit;
            }
            // The pool starts with MinWorkerThreads idle threads, which is 1 by default.
            this.CheckAddNewWorkerThread();
        }


        /// <summary>
        /// Handles the ApplicationExit event of the Application control.
        /// We want to stop our background worker thread then.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            KillQueues();
        }

        /// <summary>
        /// Checks whether this instance has been disposed. If so, an exception is thrown.
        /// </summary>
        /// <exception cref="ObjectDisposedException">if the instance has already been disposed</exception>
        protected internal void CheckDisposed()
        {
            lock (m_DisposeMonitor)
                if (this.m_IsDisposed)
                    throw new ObjectDisposedException("WorkerThreadPool");
        }

        /// <summary>
        /// Clears all queues and invokes abortion of threads.
        /// </summary>
        private void KillQueues()
        {
            #region Assertations
            try
            {
                CheckDisposed();
            }
            catch (ObjectDisposedException)
            {
                // We can ignore this, because we have stopped now anyway
                return;
            }
            #endregion Assertations

            #region KillWorkerThreads
            // Retrieving the threads and aborting them
            List<CysarenThread> threadsToAbort;
            lock (this.m_WorkerThreadLock)
            {
                while (true)
                {
                    var item = this.m_IdleThreads.DequeueFirst();
                    if (item == null)
                        break;
                    
                    item.Stop();
                }

                threadsToAbort = new List<CysarenThread>();
                while (true)
                {
                    var item = this.m_BusyThreads.DequeueFirst();
                    if (item == null)
                        break;
                    item.Stop();
                    threadsToAbort.Add(item);
                }

                // Busy threads get a fixed 250 ms after Stop to finish before any still running
                // are aborted.
                Thread.Sleep(250);

                foreach (var intervalThread in threadsToAbort)
                {
                    if (!intervalThread.IsFinished)
                    {
                        intervalThread.Abort();
                    }
                }

                // The event is closed here, so a later WaitFinish or Set on it throws. KillQueues
                // therefore runs at most once, guarded by CheckDisposed.
                m_Semaphore.Close();
            }
            #endregion
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            // KillQueues runs before m_IsDisposed is set, so its own CheckDisposed passes. A
            // second Dispose finds the flag set and returns at that check.
            lock (m_DisposeMonitor)
            {
                this.KillQueues();
                m_IsDisposed = true;
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the queue length.
        /// </summary>
        /// <value>The queue length.</value>
        public int QueueLength
        {
            get
            {
                return m_WorkItemsQueue.Count;
            }
        }

        /// <summary>
        /// Gets the number of threads in the busy queue.
        /// </summary>
        /// <value>The number of threads in the busy queue.</value>
        internal int BusyThreadsCount
        {
            get
            {
                return this.m_BusyThreads.Count;
            }
        }

        /// <summary>
        /// Puts a IWorkItem into the queue and starts processing.
        /// </summary>
        /// <param name="workItem"></param>
        public void AddWorkItem(IWorkItem workItem)
        {
            this.AddWorkItem(workItem, true);
        }

        /// <summary>
        /// Adds the item to the queue and starts processing, depending on specified value.
        /// </summary>
        /// <param name="workItem">The work item.</param>
        /// <param name="immediatelyStartProcessing">
        /// <c>true</c> to start processing of the queue immediately; <c>false</c> otherwise.
        /// </param>
        public void AddWorkItem(IWorkItem workItem, bool immediatelyStartProcessing)
        {
            try
            {
                CheckDisposed();
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            Interlocked.Increment(ref m_WorkItemsCount);

            m_WorkItemsQueue.Add(workItem);

            if (immediatelyStartProcessing)
            {
                CheckWorkItems();
            }
        }

        public IWorkItem QueueUserWorkItem<T>(Action<T> action) where T : class
        {
            // This sends a null state, and the class constraint on T is what allows the null.
            return QueueUserWorkItem(action,(T)null);
        }

        public IWorkItem QueueUserWorkItem<T>(Action<T> pAction, T pState) where T : class
        {
            var item = new ActionWorkItem<T>(pAction, pState);
            AddWorkItem(item);

            return item;
        }

        public IWorkItem QueueUserWorkItem<T>(Action<T> pAction, T pState, string pNameTag) where T : class
        {
            var item = new ActionWorkItem<T>(pAction, pState, pNameTag);
            AddWorkItem(item);
            return item;
        }

        public IWorkItem QueueUserWorkItem(WaitCallback waitCallBack)
        {
            var item = new WaitCallbackWorkItem(waitCallBack, null);
            AddWorkItem(item);
            return item;
        }

        public void QueueUserWorkItem(WaitCallback waitCallBack,
                                      object state)
        {
            AddWorkItem(new WaitCallbackWorkItem(waitCallBack, state));
        }

        public void QueueUserWorkItem(WaitCallback waitCallBack,
                                      object state, 
                                      int handle)
        {
            AddWorkItem(new WaitCallbackWorkItem(waitCallBack, state, handle));
        }

        /// <summary>
        /// Queues the user work item.
        /// </summary>
        /// <param name="waitCallBack">The wait call back.</param>
        /// <param name="state">The state.</param>
        /// <param name="handle">The handle.</param>
        /// <param name="timeToWait">The time to wait.</param>
        public void QueueUserWorkItem(WaitCallback waitCallBack,
                                      object state,
                                      int handle,
                                      int timeToWait)
        {
            AddWorkItem(new WaitCallbackWorkItem(waitCallBack, state, handle, timeToWait));
        }

        /// <summary>
        /// Queues the GUI work item.
        /// </summary>
        /// <param name="waitCallBack">The wait call back.</param>
        /// <param name="taskData">The task data.</param>
        /// <param name="completedHandler">The completed handler.</param>
        /// <param name="synchronizationContext">The synchronization context.</param>
        public void QueueGUIWorkItem(WaitCallback waitCallBack,
                                     object taskData,
                                     EventHandler<GUIWorkItemCompletedEventArgs> completedHandler,
                                     SynchronizationContext synchronizationContext)
        {
            // Create a new work item
            var guiWorkItem = new GUIWaitCallbackWorkItem(waitCallBack, taskData, synchronizationContext);
            guiWorkItem.Completed += completedHandler;

            // Add work item
            AddWorkItem(guiWorkItem);
        }

        /// <summary>
        /// Starts the processing of the threads
        /// </summary>
        public void StartProcessing()
        {
            #region Assertations
            try
            {
                CheckDisposed();
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            #endregion Assertations

            Terminated = false;

            CheckWorkItems();
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="WorkerThreadPool"/> is paused.
        /// </summary>
        /// <value><c>true</c> if paused; otherwise, <c>false</c>.</value>
        protected bool Paused
        {
            get
            {
                lock (this.m_PausingMonitor)
                {
                    return m_Paused;
                }
            }
            set
            {
                lock (this.m_PausingMonitor)
                {
                    if (value == this.m_Paused)
                        return;

                    m_Paused = value;

                    if (m_Paused)
                        return;

                    //Needed to restart work processing after having set to paused
                    this.StartProcessing();
                }
            }
        }


        /// <summary>
        /// The actual item that allocates the WorkItems
        /// </summary>
        private void CheckWorkItems()
        {
            #region Assertations
            if (Terminated) return;
            #endregion Assertations

            // A thread is added only when more items wait than there are idle threads, at most one
            // per call. It is added only while below MaxWorkerThreads and, when QueryCpuUsage is
            // set, while busy CPU (100 minus idle percentage) is below MaxCpuUsage. For example,
            // with idle at 30% and MaxCpuUsage 80, busy is 70, so a thread is created.
            if (m_WorkItemsQueue.Count > this.m_IdleThreads.Count)
            {
                lock (m_ThreadListLock)
                {
                    if (m_ThreadCount < MaxWorkerThreads &&
                        (!QueryCpuUsage || 100 - m_CpuUsage.GetIdlePercentage() < MaxCpuUsage))
                    {
                        this.CreateWorkerThread();
                    }
                }
            }
                
            #region Assertations
            // A paused pool may still have grown a thread above, but it hands out no items.
            if (Paused) return;
            #endregion Assertations
            #region Process
            while (m_WorkItemsQueue.Count > 0)
            {
                // Dispatch stops when either the queue or the idle list runs dry. Items left over
                // wait for a later call from ReleaseThread or AddWorkItem.
                CysarenThread worker = this.m_IdleThreads.DequeueFirst();
                if (worker == null)
                    break;

                IWorkItem workItem;
                if (UseLIFO)
                {
                    workItem = m_WorkItemsQueue.DequeueLast();
                }
                else
                {
                    workItem = m_WorkItemsQueue.DequeueFirst();
                }

                // The worker goes into the busy list before it receives its item. That way the
                // busy-time and tag scans can see it as soon as it starts.
                m_BusyThreads.Add(worker);

                // Throw Event
                var delegat = NewWorkItemEvent;
                if (delegat != null)
                    delegat(this, new NewWorkItemEventArgs(workItem));

                worker.WorkItem = workItem;
            }
            #endregion Process

            // Idle and busy time limits are enforced only as a side effect of dispatching. Nothing
            // here runs them on a timer.
            RemoveThreadsExceedingMaxIdleTime();
            AbortThreadsExceedingMaxBusyTime();
        }

        /// <summary>
        /// Is being called by the working threads, after they are done with processing.
        /// The thread is put back into the idle list unless the pool holds more threads than allowed.
        /// </summary>
        /// <param name="worker">Calling worker thread.</param>
        internal void ReleaseThread(CysarenThread worker)
        {
            #region Preconditions
            if (Terminated) return;
            #endregion Preconditions

            lock (m_ThreadListLock)
            {
                this.m_BusyThreads.Remove(worker);
                // A thread that is not put back into either list is stopped and no longer
                // counted in m_ThreadCount.
                if (this.m_ThreadCount <= MaxWorkerThreads)
                {
                    this.m_IdleThreads.Add(worker);
                }
                else
                {
                    this.m_ThreadCount--;
                    worker.Stop();
                }
            }

            CheckWorkItems();
        }

        /// <summary>
        /// Terminates all work within the queue.
        /// In other words: Kills queues and stops processing.
        /// </summary>
        public void TerminateProcessing()
        {
            TerminateProcessing(true);
        }

        public void TerminateProcessing(bool force) {
            if (force) {
                this.TerminateProcessing(this.MaxTimeUntilHardTerminate);
            }
            else {
                this.TerminateProcessing(-1);
            }
        }

        /// <summary>
        /// Terminates the processing, giving the workers 'graceTimeUntilAbortion' milliseconds to exit.
        /// </summary>
        /// <param name="millis">The millis.</param>
        public void TerminateProcessing(Int32 millis)
        {
            bool oldPaused = Paused;

            #region Stop Queueing
            // Preparing threads not to process anything after finished with the current WorkItem
            Paused = true;
            Terminated = true;

            // Clear the WorkItemsQueue so that no new items are allocated by other worker threads
            m_WorkItemsQueue.Clear(); 
            #endregion Stop Queueing

            #region Harvesting
            lock (this.m_ThreadListLock)
            {
                // CheckThread always returns true, so one pass normally empties the idle list. The
                // break only guards against a pass that removes nothing.
                while (this.m_IdleThreads.Count > 0)
                {
                    Int32 removedIdleThreads = this.m_IdleThreads.RemoveItems(this.CheckThread, null);
                    if (removedIdleThreads <= 0)
                        break;
                    this.m_ThreadCount -= removedIdleThreads;
                }

                if (this.m_BusyThreads.Count > 0)
                {
                    Int32 removedThreads = this.m_BusyThreads.RemoveItems(this.CheckThread, millis);
                    if (removedThreads > 0)
                        this.m_ThreadCount -= removedThreads;
                }
            }
            #endregion

            #region KillQueueRequests
            if (m_WorkItemsCount > 0)
            {
                // Zeroes the outstanding count in one atomic add. Items already dequeued by busy
                // threads are counted out here too, so the count is not decremented for them again
                // through this path.
                Interlocked.Add(ref m_WorkItemsCount, -m_WorkItemsCount);
                RedoStartProcessing();
            }
            #endregion

            m_Semaphore.Set();
            // Restoring Paused to false here calls StartProcessing, which sets Terminated back to
            // false. If the pool was not paused before the call, it is live again afterwards.
            this.Paused = oldPaused;
        }
        
        /// <summary>
        /// Indicates whether the workerthreadpool has already been terminated
        /// </summary>
        public bool Terminated
        {
            get
            {
                lock (m_TerminatedMonitor)
                {
                    return m_Terminated;
                }
            }
            private set
            {
                lock (m_TerminatedMonitor)
                {
                    m_Terminated = value;
                }
            }
        }

        /// <summary>
        /// Checks the thread.
        /// </summary>
        /// <param name="thread">The thread.</param>
        /// <param name="timeToWait">The time to wait.</param>
        /// <returns></returns>
        private bool CheckThread(CysarenThread thread, object timeToWait)
        {
            // A null argument means the idle-thread harvest, which uses MaxTimeUntilHardTerminate.
            // Busy threads get the caller's millis, and -1 comes from TerminateProcessing(false).
            int millis = timeToWait == null ? this.MaxTimeUntilHardTerminate : (int) timeToWait;
            if (!thread.Stop(millis))
            {
                thread.Abort();
            }
            if (thread.WorkItem != null)
            {
                thread.WorkItem.Terminate();
            }
            thread.Dispose();
            return true;
        }

        /// <summary>
        /// Terminates the work item of the thread if it carries the given tag.
        /// </summary>
        /// <param name="thread">The thread.</param>
        /// <param name="foundThreads">The tag.</param>
        private void TerminateWorkItemWithTag(CysarenThread thread, object foundThreads)
        {
            #region Preconditions

            object workItem = thread.WorkItem;
            if (workItem == null) return;

            int tag = (int) foundThreads;
            #endregion Preconditions
            if ((workItem as IWorkItem).Tag != tag)
            {
                return;
            }
            (workItem as IWorkItem).Terminate();
            this.m_TerminatedWorkItemsCount++;
        }

        /// <summary>
        /// Terminates all workitems for the given tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public virtual int TerminateWorkItemsForTag(int tag)
        {
            #region Preconditions
            try
            {
                CheckDisposed();
            }
            catch (ObjectDisposedException)
            {
                return 0;
            }

            if (m_WorkItemsCount == 0)
            {
                return 0;
            }
            #endregion Preconditions

            var removedItems = m_WorkItemsQueue.RemoveItemsWithTag(tag);

            // Decrement count of elements
            if (Interlocked.Add(ref m_WorkItemsCount, -removedItems.Count) == 0)
            {
                RedoStartProcessing();
            }

            // This is reset per call. TerminateWorkItemWithTag increments it for each running item
            // whose Tag matches.
            this.m_TerminatedWorkItemsCount = 0;

            // Pausing stops dispatch while the busy list is scanned. Resetting it to false in
            // finally calls StartProcessing, which clears Terminated as a side effect.
            Paused = true;
            try
            {
                this.m_BusyThreads.IterateList(this.TerminateWorkItemWithTag, false, tag);
            }
            finally
            {
                Paused = false;
            }
            // The count is queued items removed plus running items told to terminate. Running
            // items are only flagged, and their threads are not stopped.
            return removedItems.Count + this.m_TerminatedWorkItemsCount;
        }

        /// <summary>
        /// Checks whether the work item of the thread carries the tag to terminate.
        /// </summary>
        /// <param name="thread">The thread.</param>
        /// <returns></returns>
        private bool CheckThreadForTag(CysarenThread thread, object obj)
        {
            if (thread.WorkItem == null)
            {
                return false;
            }
            if (thread.WorkItem.Tag != m_TagToTerminate)
            {
                return false;
            }
            thread.WorkItem.Terminate();
            return this.CheckThread(thread, obj);
        }

        /// <summary>
        /// Checks the thread.
        /// </summary>
        /// <param name="thread">The thread.</param>
        /// <returns></returns>
        private bool CheckThreadForType(CysarenThread thread, object obj)
        {
            #region Preconditions

            IWorkItem workItem = thread.WorkItem;
            #endregion Preconditions
            if (workItem == null)
            {
                return false;
            }
            if (thread.WorkItem.GetType() != m_typeToTerminate)
            {
                return false;
            }
            thread.WorkItem.Terminate();
            return this.CheckThread(thread, obj);
        }

        /// <summary>
        /// Terminates the work items for type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public virtual int TerminateWorkItemsForType(Type type)
        {
            #region Preconditions
            // Unlike TerminateWorkItemsForTag, this lets ObjectDisposedException reach the caller.
            CheckDisposed();

            if (m_WorkItemsCount == 0)
            {
                return 0;
            }
            #endregion Preconditions

            var removedItems = m_WorkItemsQueue.RemoveItemsOfType(type);

            // Decrement count of elements
            if (Interlocked.Add(ref m_WorkItemsCount, -removedItems.Count) == 0)
            {
                RedoStartProcessing();
            }

            // CheckThreadForType reads this field because the RemoveItems callback gets no type
            // argument. It is cleared in finally so a later scan does not match a stale type.
            m_typeToTerminate = type;

            try
            {
                int removedThreads = this.m_BusyThreads.RemoveItems(this.CheckThreadForType, null);
                if (removedThreads > 0)
                {
                    lock (m_ThreadListLock)
                    {
                        this.m_ThreadCount -= removedThreads;
                    }
                }
            }
            finally
            {
                m_typeToTerminate = null;
            }

            return removedItems.Count;
        }

        /// <summary>
        /// Gets or sets the maximum idle time in milliseconds.
        /// </summary>
        public int MaxIdleTime { get; set; }

        /// <summary>
        /// Gets or sets the maximum busy time of a thread.
        /// </summary>
        public int MaxBusyTime { get; set; }

        /// <summary>
        /// Gets or sets the maximum time until a thread gets hard terminated after there has been a kill request
        /// </summary>
        public int MaxTimeUntilHardTerminate
        {
            get { return this.m_MaxTimeUntilHardTerminate; }
            set { this.m_MaxTimeUntilHardTerminate = value; }
        }


        /// <summary>
        /// Occurs when all workitems are done.
        /// </summary>
        public event EventHandler AllWorkItemsDone;

        /// <summary>
        /// Occurs when [new work item event].
        /// </summary>
        public event EventHandler<NewWorkItemEventArgs> NewWorkItemEvent;

        /// <summary>
        /// Gets the work items count.
        /// </summary>
        /// <value>The work items count.</value>
        public int WorkItemsCount
        {
            get
            {
                return m_WorkItemsCount;
            }
        }

        /// <summary>
        /// Gets or sets the maximum cpu usage.
        /// </summary>
        /// <value>The maximum cpu usage.</value>
        public int MaxCpuUsage
        {
            get { return this.m_MaxCpuUsage; }
            set { this.m_MaxCpuUsage = value; }
        }

        /// <summary>
        /// Gets or sets the minimum worker threads.
        /// </summary>
        /// <value>The minimum worker threads.</value>
        public int MinWorkerThreads
        {
            get { return this.m_MinWorkerThreads; }
            set
            {
                #region Preconditions
                // The minimum must be at least 1, and setting it creates threads immediately to
                // reach the new minimum.
                if (value < 1)
                    throw new ArgumentException("MinWorkerThreads");
                #endregion Preconditions
                this.m_MinWorkerThreads = value;
                CheckAddNewWorkerThread();
            }
        }

        /// <summary>
        /// Gets or sets the maximum worker threads.
        /// </summary>
        /// <value>The maximum worker threads.</value>
        public int MaxWorkerThreads
        {
            get { return this.m_MaxWorkerThreads; }
            set
            {
                #region Preconditions
                // The value is checked against the current minimum only. Raising MinWorkerThreads
                // later is not checked against this maximum.
                if (value < MinWorkerThreads)
                    throw new ArgumentOutOfRangeException("value",
                                                          "MaxWorkerThreads must at least be the size of MinWorkerThreads");
                #endregion Preconditions

                this.m_MaxWorkerThreads = value;
            }
        }

        /// <summary>
        /// If set to true, this thread pool works with the LIFO principle. Otherwise it works with the FIFO principle.
        /// </summary>
        /// <value><c>true</c> if [use LIF O]; otherwise, <c>false</c>.</value>
        public bool UseLIFO
        {
            get { return this.m_UseLIFO; }
            set
            {
                this.m_UseLIFO = value;
            }
        }

        /// <summary>
        /// Waits for finish.
        /// </summary>
        /// <returns></returns>
        public void WaitFinish()
        {
            WaitFinish(-1);
        }

        /// <summary>
        /// Returns a string with the current status
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string retValue = string.Empty;

            retValue += "WorkerItemsQueue: " +
                        m_WorkItemsQueue.Count +
                        " ThreadsIdle: " + this.m_IdleThreads.Count +
                        ", ThreadsBusy: " +
                        this.m_BusyThreads.Count + ", m_ThreadCount: " + this.m_ThreadCount +
                        ", Terminated: " + Terminated +
                        ", Paused: " + Paused + 
                        System.Environment.NewLine;
            if (this.m_BusyThreads != null && m_BusyThreads.Count > 0)
            {
                retValue += "Processing Items:" + System.Environment.NewLine;
                try
                {
                    foreach (CysarenThread intervalThread in this.m_BusyThreads)
                    {
                        if (intervalThread.WorkItem != null)
                        {
                            if (!string.IsNullOrEmpty(intervalThread.WorkItem.ToString()))
                            {
                                retValue += "\t- " + intervalThread.WorkItem.ToString() +
                                            System.Environment.NewLine;
                            }
                        }
                        else
                        {
                            retValue += "\t- Thread without active workitem" +
                                        System.Environment.NewLine;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Both lists are enumerated without a lock, so changes made concurrently by
                    // worker threads are reported in the text rather than thrown.
                    if (e is InvalidOperationException || e is NullReferenceException)
                    {
                        retValue += "Could not enumerate items, because the list has recently changed";
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            retValue += System.Environment.NewLine;
            if (m_WorkItemsQueue != null && m_WorkItemsQueue.Count > 0)
            {
                retValue += "Queued Items:" + System.Environment.NewLine;
                try
                {
                    foreach (IWorkItem workItem in m_WorkItemsQueue)
                    {
                        if (!string.IsNullOrEmpty(workItem.ToString()))
                        {
                            retValue += "\t- " + workItem.ToString() + System.Environment.NewLine;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (e is InvalidOperationException || e is NullReferenceException)
                    {
                        retValue += "Could not enumerate items, because the list has recently changed";
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Waits for finish.
        /// </summary>
        /// <param name="millis">The millis.</param>
        public bool WaitFinish(int millis)
        {
            // The wait succeeds when RedoStartProcessing or TerminateProcessing sets the event.
            // The value -1 waits indefinitely.
            return this.m_Semaphore.WaitOne(millis, false);
        }

        /// <summary>
        /// Invokes the specified delegate.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="deleg">The delegate.</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        internal InvokeReturn InvokeSynchronous(Control control, MethodInvoker deleg, params object[] args)
        {
            InvokeReturn retValue;

            // A control that is disposed or has no handle cannot marshal calls, so this reports
            // InvalidState without trying.
            if (control == null || control.IsDisposed || !control.IsHandleCreated)
            {
                return InvokeReturn.InvalidState;
            }

            // Can invoke?
            try
            {
                if (control.InvokeRequired)
                {
                    // invoke
                    control.Invoke(deleg, args);
                    retValue = InvokeReturn.Ok;
                }
                else
                {
                    // When already on the UI thread, the delegate is not run here, and the caller
                    // must run it directly.
                    retValue = InvokeReturn.NoInvokeRequired;
                }
            }
            catch (InvalidAsynchronousStateException)
            {
                retValue = InvokeReturn.InvalidState;
            }
            catch (InvalidOperationException)
            {
                retValue = InvokeReturn.InvalidState;
            }
            return retValue;
        }

        internal InvokeReturn InvokeAsynchronous(Control control, Delegate deleg, params object[] args)
        {
            InvokeReturn retValue;

            if (control == null || control.IsDisposed || !control.IsHandleCreated)
            {
                return InvokeReturn.InvalidState;
            }

            // Can invoke?
            try
            {
                if (control.InvokeRequired)
                {
                    // invoke
                    control.BeginInvoke(deleg, args);
                    retValue = InvokeReturn.Ok;
                }
                else
                {
                    retValue = InvokeReturn.NoInvokeRequired;
                }
            }
            catch (InvalidAsynchronousStateException)
            {
                retValue = InvokeReturn.InvalidState;
            }
            catch (InvalidOperationException)
            {
                retValue = InvokeReturn.InvalidState;
            }
            return retValue;
        }

        /// <summary>
        /// Posts the command to the control's thread without waiting for it.
        /// </summary>
        internal InvokeReturn QueueCommand(Control control, MethodInvoker command)
        {
            return InvokeAsynchronous(control, command);
        }


        internal enum InvokeReturn
        {
            Ok,
            NoInvokeRequired,
            InvalidState
        }
        #endregion Public API Methods

        #region Nested Classes

        /// <summary>
        /// Lazily initializes the WorkerThreadPool
        /// </summary>
        private class NestedSingleton
        {
            internal static readonly WorkerThreadPool m_Instance;

            static NestedSingleton()
            {
                // The static constructor runs on first access to Instance, so
                // InstanceInitializesCOM and InstanceUsesLIFO must be set before that first
                // access. Changing them afterwards has no effect on the singleton.
                m_Instance = new WorkerThreadPool(WorkerThreadPool.InstanceInitializesCOM);
                m_Instance.UseLIFO = WorkerThreadPool.InstanceUsesLIFO;
            }
        }

        #endregion Nested Classes


        /// <summary>
        /// Sets a value indicating whether [instance uses LIFO].
        /// </summary>
        /// <value><c>true</c> if [instance uses LIFO]; otherwise, <c>false</c>.</value>
        public static bool InstanceUsesLIFO
        {
            get
            {
                return m_Instance_UseLIFO;
            }
            set
            {
                WorkerThreadPool.m_Instance_UseLIFO = value;
            }
        }

        /// <summary>
        /// Initializes a value indicating whether the Singleton instance should initialize COM
        /// </summary>
        /// <value><c>true</c> if [instance inits COM]; otherwise, <c>false</c>.</value>
        public static bool InstanceInitializesCOM
        {
            get
            {
                return m_Instance_InitCom;
            }
            set
            {
                WorkerThreadPool.m_Instance_InitCom = value;
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static WorkerThreadPool Instance
        {
            get
            {
                return NestedSingleton.m_Instance;
            }
        }
    }
}
