/*
 * Wraps a WaitCallback and its state as a pool work item and reports completion on a given
 * synchronization context. Each constructor installs that context on the calling thread before
 * AsyncOperationManager creates the operation, so the operation posts back to it. After DoWork
 * runs the callback on the worker thread, the WorkDone handler posts Result through the operation,
 * and PostCompletedCallBack raises Completed on the context's thread.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace RenneBex
{
	internal class GUIWaitCallbackWorkItem : BasicWorkItem
	{
		AsyncOperation m_Operation;
		EventHandler<GUIWorkItemCompletedEventArgs> _completed;
		readonly WaitCallback m_WaitCallBack;
		readonly object m_Data;


		internal event EventHandler<GUIWorkItemCompletedEventArgs> Completed
		{
			add
			{
				_completed += value;
			}
			remove
			{
				_completed -= value;
			}
		}

		public GUIWaitCallbackWorkItem(WaitCallback waitCallBack, object taskData, SynchronizationContext synchronizationContext)
		{
			SynchronizationContext.SetSynchronizationContext(synchronizationContext);
			m_Operation = AsyncOperationManager.CreateOperation(null);

			this.WorkDone += new EventHandler(GUIWaitCallbackWorkItem_WorkDone);

			m_WaitCallBack = waitCallBack;
			m_Data = taskData;
		}

		public GUIWaitCallbackWorkItem(WaitCallback waitCallBack, object taskData, int tag, SynchronizationContext synchronizationContext)
		{
			SynchronizationContext.SetSynchronizationContext(synchronizationContext);
			m_Operation = AsyncOperationManager.CreateOperation(null);

			this.WorkDone += new EventHandler(GUIWaitCallbackWorkItem_WorkDone);

			m_WaitCallBack = waitCallBack;
			m_Data = taskData;
			this.Tag = tag;

		}


		public override void DoWork()
		{
			// A terminated item skips the callback and leaves Result null, but HandleWorkItem
			// still raises WorkDone, so Completed is raised anyway.
			if (IsTerminated)
			{
				return;
			}

			m_WaitCallBack(m_Data);
			// Result is the same taskData object, so Completed handlers see any changes the
			// callback made to it.
			Result = m_Data;
		}

		void GUIWaitCallbackWorkItem_WorkDone(object sender, EventArgs e)
		{
			PostCompleted(Result);
		}

		void PostCompleted(object pResult)
		{
			m_Operation.PostOperationCompleted(PostCompletedCallBack, pResult);
		}

		protected virtual void OnCompleted(GUIWorkItemCompletedEventArgs e)
		{
			var handler = _completed;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void PostCompletedCallBack(object state)
		{
			OnCompleted(new GUIWorkItemCompletedEventArgs(state));
		}

		/// <summary>
		/// Per-control state of a CysarenBaseShellListView. Object is the worker tag (-1 until set).
		/// </summary>
		internal class ListViewSettings
		{
			internal int FocusedItemIndex;
			internal int HotItemIndex;
			internal bool ForceWindowsXpStyle;
			internal System.Windows.Forms.ContextMenuStrip HeaderMenuStrip;
			internal System.Drawing.Size ThumbnailSize;
			internal int Object = -1;
			internal ShellListBaseItem DropItem;
			internal EventHandler CreatedColumns;
			internal int AutoSizeColumn;
			internal SHCOLUMNID SortColumnShellId;
		}
	}
}
