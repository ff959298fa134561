/*
 * Runs one pooled background thread that sleeps on an AutoResetEvent until a work item is assigned
 * or the finished flag is set. It then calls the item's HandleWorkItem, clears the slot, hands
 * itself back to the pool and decrements the pool's shared work-item count, calling
 * RedoStartProcessing when the count reaches zero. Setting WorkItem and setting IsFinished both
 * signal the same event, so ExecuteThread checks IsFinished first after each wake. Idle and busy
 * times are tick-count differences in milliseconds.
 */
using System;
using System.Threading;

namespace RenneBex
{
	/// <summary>
	/// Wrapper class for System.Threading.Thread. CysarenThreads are managed by the
	/// WorkerThreadPool. The threaded Start function waits for an IWorkItem to be
	/// assigned and invokes User level code via IWorkItem.HandleWorkItem.
	/// </summary>
	public class CysarenThread : IDisposable
	{
		private readonly object m_ObjectLockWorkItem;
		private readonly object m_ObjectLockIsFinished;

		private IWorkItem _workItem;
		private Thread _thread;
		private WorkerThreadPool _threadPool;
		private readonly AutoResetEvent _awaitFinishedEvent;
		private long _idleStart;
		private long _busyStart;
		private bool _isFinished;
		private static int _threadCounter;

		public CysarenThread(WorkerThreadPool threadPool)
			: this(threadPool, false)
		{
		}

		public CysarenThread(WorkerThreadPool threadPool, bool initializeCOM)
		{
			m_ObjectLockWorkItem = new object();
			m_ObjectLockIsFinished = new object();
			_awaitFinishedEvent = new AutoResetEvent(false);

			// A _busyStart of -1 marks the thread as idle, and BusyTime then reports -1 instead of
			// an elapsed time.
			_busyStart = -1;

			if (threadPool == null)
			{
				throw new ArgumentNullException("threadPool");
			}

			_threadPool = threadPool;

			_thread = new Thread(new ThreadStart(ExecuteThread));
			// The apartment must be chosen before Start; initializeCOM selects a single-threaded
			// COM apartment, otherwise the thread joins the multithreaded one.
			_thread.SetApartmentState(initializeCOM ? ApartmentState.STA : ApartmentState.MTA);
			_thread.Name = "CysarenThread (pooled, #" + (_threadCounter++).ToString() + ")";
			_idleStart = Environment.TickCount;
			_thread.Start();
		}

		public IWorkItem WorkItem
		{
			get
			{
				lock (m_ObjectLockWorkItem)
				{
					return _workItem as IWorkItem;
				}
			}
			set
			{
				lock (m_ObjectLockWorkItem) {
					// Assigning the same item again does not signal, and assigning null clears the
					// slot without waking the thread.
					if(_workItem == value)
						return;
					_workItem = value;
					if (value != null)
						_awaitFinishedEvent.Set();
				}
			}
		}

		public long IdleTime
		{
			get
			{
				return Environment.TickCount - this._idleStart;
			}
		}

		public long BusyTime
		{
			get
			{
				return _busyStart < 0 ? -1 : Environment.TickCount - _busyStart;
			}
		}

		public void Stop()
		{
			IsFinished = true;
		}

		public bool Stop(int millis)
		{
			this.IsFinished = true;
			return this.Join(millis);
		}

		public bool Join(int millis)
		{
			return this._thread.Join(millis);
		}

		public void Abort()
		{
			this._thread.Abort();
		}

		private void ExecuteThread()
		{
			object workItem;
			this._idleStart = Environment.TickCount;
			try
			{
				while (true)
				{
					_awaitFinishedEvent.WaitOne();

					if (IsFinished == true)
					{
						break;
					}
					try
					{
						workItem = WorkItem;
						this._busyStart = Environment.TickCount;
						if (workItem is IWorkItem)
						{
							(workItem as IWorkItem).HandleWorkItem();
						}
						WorkItem = null;
						this._busyStart = -1;
						this._idleStart = Environment.TickCount;
						_threadPool.ReleaseThread(this);
					}
					finally
					{
						// The decrement sits in finally, so the pool's count still drops when the
						// work item throws.
						if (Interlocked.Decrement(ref _threadPool.m_WorkItemsCount) == 0)
						{
							_threadPool.RedoStartProcessing();
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				//thread is supposed to be aborted at this point
				//may be caused by watchdog.abort
			}
		}

		public bool IsFinished {
			get {
				lock (m_ObjectLockIsFinished) {
					return _isFinished;
				}
			}
			private set {
				lock (m_ObjectLockIsFinished) {
					_isFinished = value;
					_awaitFinishedEvent.Set();
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			_awaitFinishedEvent.Close();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
