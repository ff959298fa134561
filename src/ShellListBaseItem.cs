/*
 * An abstract list-view row that stands for one shell item, found by an absolute and a relative
 * item ID list, inside a CysarenBaseShellListView. The ID lists are reloaded lazily through
 * ReloadItemIdList, and a small flag set records whether details are complete, column info is
 * available and the item is cut. Sub-item texts and a parallel array of variant column values are
 * kept in step. The check state lives in StateImageIndex and is mirrored into the connector's
 * selection list; RefreshCheckState shows Grayed, works out the real state on a worker thread, and
 * marshals it back. Thumbnail, image, overlay, cut and details updates that come from worker
 * threads are likewise marshalled to the control's thread before native item state is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using RenneBex.IO;

namespace RenneBex
{
	/// <summary>
	/// This type represents an item in a ListView that supports the IListBaseItem interface.
	/// </summary>
	[Serializable]
	public abstract class ShellListBaseItem : ListViewItem, IListBaseItem, IDropTarget, IShellItem
	{
		#region Nested Types

		/// <summary>
		/// Bits combined in m_ItemState; each property sets, clears and tests its own bit without
		/// touching the others.
		/// </summary>
		[Flags]
		protected enum ItemState
		{
			DetailsCompleted    = 0x00000001,
			ColumnInfoAvailable = 0x00000002,
			Cut                 = 0x00000004
		}

		/// <summary>
		/// A snapshot of display values that can be built off the UI thread and applied by
		/// SetDetails; a negative ImageIndex keeps the current image.
		/// </summary>
		internal struct Details
		{
			public string ToolTipText;
			public int    ImageIndex;
			public bool   Ghosted;
		}

		/// <summary>
		/// Delegate signatures used to marshal the matching setters to the control's thread through
		/// Invoke, BeginInvoke or InvokeAsynchronous.
		/// </summary>
		private delegate void InvokeSetDetailsDelegate(ListView listView, Details details);
		private delegate void SetBitmapDelegate(ImageList imageList, Bitmap bitmap, ShellBrowser shellBrowser);
		private delegate void SetImageIndexDelegate(int imageIndex);
		private delegate void SetCutDelegate(bool cut);

		#endregion

		#region Fields

		/// <summary>
		/// Filled by the ShellListView getter on its first non-null lookup; later reads return this
		/// cached value.
		/// </summary>
		private CysarenBaseShellListView  m_ListView;

		/// <summary>
		/// The PIDL relative to the parent folder.
		/// </summary>
		protected internal ItemIdList m_RelativeItemIdList;

		/// <summary>
		/// The absolute PIDL. This PIDL can inlude a trailing file
		/// system path. If a full path is set, IsFileSystem returns true.
		/// </summary>
		protected internal ItemIdList m_AbsoluteItemIdList;

		/// <summary>
		/// Current item state.
		/// </summary>
		protected ItemState           m_ItemState;

		/// <summary>
		/// Holds the index of an optional overlay image or
		/// -1, if the item has no overlay image.
		/// </summary>
		protected int                 m_OverlayImage;

		/// <summary>
		/// Variant values kept parallel to SubItems by position; EnsureSubItems sizes it to the
		/// shell column count, and null means the values are not loaded.
		/// </summary>
		protected internal object[]   m_VariantColumnTexts;

		#endregion

		#region Abstract members

		public abstract void CompleteDetails(CysarenBaseShellListView listView);

		internal abstract void ReloadItemIdList();

		internal abstract void RefreshDetails();

		internal abstract void RefreshDetails(int index);

		#endregion

		#region Constructors and destructor

		protected ShellListBaseItem(string p_Text) : base(p_Text)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the parent <b>CysarenBaseShellListView</b> control the item belongs to.
		/// </summary>
		public CysarenBaseShellListView ShellListView
		{
			get
			{
				// Cast once and cache; while the item is not in a CysarenBaseShellListView the
				// cast yields null and is tried again on the next read.
				if(m_ListView == null)
					m_ListView=ListView as CysarenBaseShellListView;
				return m_ListView;
			}
		}

		public bool DetailsCompleted
		{
			get { return ((ItemState.DetailsCompleted&m_ItemState) == ItemState.DetailsCompleted); }
			protected set
			{
				if(value)
					m_ItemState|=ItemState.DetailsCompleted;
				else
					m_ItemState&=~ItemState.DetailsCompleted;
			}
		}

		/// <summary>
		/// Returns the absolute path to the file or structure and possibly
		/// trailing elements.
		/// </summary>
		public string FullPath
		{
			get
			{
				// Relies on ReloadItemIdList to populate the absolute list before Path is read.
				if(m_AbsoluteItemIdList == null)
				    ReloadItemIdList();

				return m_AbsoluteItemIdList.Path;
			}
		}

		public ItemIdList AbsoluteItemIdList
		{
			get
			{
				if(m_AbsoluteItemIdList == null)
					ReloadItemIdList();

				return m_AbsoluteItemIdList;
			}
			internal set
			{
				m_AbsoluteItemIdList=value;

				// The relative list is derived only from a valid absolute list; assigning null or
				// an invalid list leaves the previous relative list in place.
				if(m_AbsoluteItemIdList != null &&
				   m_AbsoluteItemIdList.IsInvalid == false)
					m_RelativeItemIdList=m_AbsoluteItemIdList.LastPart();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the item is checked.
		/// </summary>
		public bool Checked
		{
			get { return (CheckState == CheckState.Checked); }
			set { CheckState=(value) ? CheckState.Checked : CheckState.UnChecked; }
		}

		public CheckState CheckState
		{
			// The state image index doubles as the CheckState value, so the enum values map
			// directly onto state image slots.
			get { return (CheckState)StateImageIndex; }
			set
			{
				// Returning early on an unchanged state avoids a redundant repaint and
				// selection-list update.
				if(StateImageIndex == (int)value)
					return;

				StateImageIndex=(int)value;
				// Mono's list view does not redraw an item for a new state image.
				ListView?.Invalidate(Bounds);

				CysarenBaseShellListView listView=(ListView as CysarenBaseShellListView);
				
				if(listView == null)
					return;
				
				if(listView.ShellControlConnector == null)
					return;

				// Only Checked and UnChecked reach the selection list; Grayed and other states
				// change just the state image.
				switch(value)
				{
					case CheckState.Checked:
						listView.IsUpdating=true;
						listView.ShellControlConnector.SelectionList.AddPathToSelection(FullPath);
						listView.IsUpdating=false;
						break;

					case CheckState.UnChecked:
						listView.IsUpdating=true;
						listView.ShellControlConnector.SelectionList.RemovePathFromSelection(FullPath);
						listView.IsUpdating=false;
						break;
				}
			}
		}

		/// <summary>
		/// Whether the folder contents behind the item are out of date; only the parent folder
		/// item says so.
		/// </summary>
		internal virtual bool FolderContentsStale
		{
			// The base item never reports stale contents.
			get { return false; }
		}

		public virtual bool ColumnInfoAvailable
		{
			get { return ((ItemState.ColumnInfoAvailable&m_ItemState) == ItemState.ColumnInfoAvailable); }
			internal set
			{
				if(value)
					m_ItemState|=ItemState.ColumnInfoAvailable;
				else
					m_ItemState&=~ItemState.ColumnInfoAvailable;
			}
		}

		protected internal object[] VariantColumnTexts
		{
			get
			{
				// Null is replaced by an empty array so Length can always be read;
				// InvalidateDetails sets it back to null.
				if(m_VariantColumnTexts == null)
					m_VariantColumnTexts=new object[0];

				return m_VariantColumnTexts;
			}
			protected set { m_VariantColumnTexts=value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the item's icon is visually ghosted,
		/// which indicates that it is about to be cut if in the context of drag and drop
		/// operations.
		/// </summary>
		public bool Cut
		{
			get { return ((ItemState.Cut == (m_ItemState&ItemState.Cut))); }
			set
			{
				// An unchanged value skips the native state update in RefreshGhostedState.
				if(Cut == value)
					return;

				if(value)
					m_ItemState|=ItemState.Cut;
				else
					m_ItemState&=~ItemState.Cut;

				RefreshGhostedState();
			}
		}

		bool IDropTarget.IsDropTarget
		{
			set
			{
				if(ListView == null)
					return;

				if(ListView.IsHandleCreated == false)
					return;

				// Toggles the native drop-highlight bit; this needs a created handle and is
				// skipped otherwise.
				ListViewEx.SetListViewItemState(ListView.Handle, Index, LVIS.LVIS_DROPHILITED, (LVIS)((value) ? LVIS.LVIS_DROPHILITED : 0));
			}
		}

		/// <summary>
		/// Gets or sets an optional index of an overlay image. The value -1 indicates 
		/// no overlay image at all.
		/// </summary>
		public int OverlayImage
		{
			get { return m_OverlayImage; }
			set
			{
				m_OverlayImage=value;
				RefreshOverlayImageIndex();
			}
		}
		
		public ItemIdList RelativeItemIdList
		{
			get
			{
				// Reloaded both when missing and when it no longer resolves.
				if(m_RelativeItemIdList == null || m_RelativeItemIdList.IsInvalid)
					ReloadItemIdList();
				
				return m_RelativeItemIdList;
			}
		}
		#endregion

		#region Methods

		public virtual void Reload(ItemIdList pItemIdList)
		{
			// The new list is adopted only if it reloads and is valid. Details are invalidated and
			// recomputed in either case, and CompleteDetails() throws if the item is not in a
			// CysarenBaseShellListView.
			if(pItemIdList != null && pItemIdList.Reload() && pItemIdList.IsInvalid == false)
				AbsoluteItemIdList=pItemIdList;

			InvalidateDetails();
			CompleteDetails();
		}

		#region internal code

		/// <summary>
		/// Clears both flags and the variant values so the next CompleteDetails recomputes
		/// everything.
		/// </summary>
		internal void InvalidateDetails()
		{
			ColumnInfoAvailable=false;
			DetailsCompleted=false;
			m_VariantColumnTexts=null;
		}

		internal virtual void EnsureSubItems(CysarenBaseShellListView listView)
		{
			// A null argument falls back to the owning view; with neither, nothing is done.
			if(listView == null && (listView=ListView as CysarenBaseShellListView) == null)
				return;

			if(listView.NumShellColumns == 0)
				return;

			int columnCount=listView.NumShellColumns;

			// SubItems counts the item's own text as entry 0. Example: Count 1 and 4 shell columns
			// adds 3 empty sub-items. Extra sub-items are never removed here.
			while(SubItems.Count < columnCount)
				SubItems.Add(String.Empty);

			// A length mismatch replaces the array, discarding every previously loaded value.
			if(VariantColumnTexts.Length != columnCount)
				m_VariantColumnTexts=new object[columnCount];
		}

		internal void InternalInsertVariantColumnText(int position, string text, object pVariant)
		{
			if(position < 0)
				return;

			object[] values=VariantColumnTexts;
			// The value array grows by one, matching the sub-item about to be inserted.
			Array.Resize<object>(ref values, values.Length+1);

			// A position at or past the end appends both the text and the value.
			if(position >= SubItems.Count)
			{
				SubItems.Add(text);
				values[values.Length-1]=pVariant;
			}
			else
			{
				SubItems.Insert(position, new ListViewSubItem(this, text));

				// Shifts values right to open the slot. Example: values length 2 resized to 3,
				// position 1: values[2]=values[1], then values[1]=pVariant.
				for(int i=values.Length-2; i >= position; --i)
					values[i+1]=values[i];

				values[position]=pVariant;
			}

			VariantColumnTexts=values;
		}

		internal void InternalInsertTextColumn(int position, string text)
		{
			if(position < 0)
				return;

			if(position >= SubItems.Count)
				SubItems.Add(text);
			else
				SubItems.Insert(position, new ListViewSubItem(this, text));
		}

		public virtual object GetVariantValue(SHCOLUMNID pColumnId, bool pForceLoading)
		{
			// Returns nothing before Vista. The name column is answered from Text without touching
			// the shell.
			if(ShellBrowser.IsVistaOrLater == false)
				return null;

			if(pColumnId == SHCOLUMNID.ShellColumnName)
				return Text;

			// Without forced loading, only the name column gets a value.
			if(pForceLoading == false)
				return null;

			if(AbsoluteItemIdList == null)
				return null;

			if(AbsoluteItemIdList.IsInvalid)
				return null;

			return AbsoluteItemIdList.GetPropertyVariantValue(pColumnId);
		}

		protected internal virtual void RemoveSubItem(int pPosition)
		{
			if(pPosition < 0)
				return;

			if(pPosition > SubItems.Count-1)
				return;

			SubItems.RemoveAt(pPosition);
		}

		/// <summary>
		/// Renames the item.
		/// </summary>
		/// <param name="p_NewName">
		/// The new name for this item.
		/// </param>
		/// <returns>
		/// Returns <b>true</b> on success, or <b>false</b> on failure.
		/// </returns>
		public virtual bool Rename(string p_NewName)
		{
			// The old path is captured before the rename so AfterRename can update selection
			// entries.
			if(AbsoluteItemIdList.IsInvalid)
				return false;

			string path=AbsoluteItemIdList.Path;

			// A handler can process "rename" itself; InvocationProcessed is then reported as
			// success with no shell rename.
			InvokeCommandEventArgs e=new InvokeCommandEventArgs("rename");
			(ListView as CysarenBaseShellListView).OnBeforeInvokeCommand(e);

			if(e.InvocationProcessed)
				return true;

			bool success=false;

			using(ShellBrowser sb=new ShellBrowser(AbsoluteItemIdList))
			{
				sb.ShowErrorMessages=true;
				string newName=sb.Rename(p_NewName, out success);

				if(success)
					AfterRename(sb, newName, path);
			}

			return success;
		}

		protected void AfterRename(ShellBrowser sb, string newName, string oldPath)
		{
			// Adopts the shell's new name and ID lists, then rebuilds details so the columns
			// reflect the renamed item.
			Text=newName;
			m_RelativeItemIdList=sb.ItemIdList;
			m_AbsoluteItemIdList=sb.AbsoluteItemIdList;

			InvalidateDetails();
			CompleteDetails();

			CysarenBaseShellListView listView=ListView as CysarenBaseShellListView;

			if(String.IsNullOrEmpty(oldPath))
				return;

			if(listView == null)
				return;

			if(listView.IsHandleCreated == false)
				return;

			// The change handler is detached while both selection lists are updated, then called
			// once directly and reattached in finally. SelectedFiles is given file names and the
			// connector's list full paths.
			listView.SelectedFiles.Change -= listView.HandleSelectedFilesChange;

			try
			{
				listView.SelectedFiles.PathWasRenamed(Path.GetFileName(oldPath), Path.GetFileName(FullPath));

				if(listView.ShellControlConnector != null)
					listView.ShellControlConnector.SelectionList.PathWasRenamed(oldPath, FullPath);

				listView.HandleSelectedFilesChange(this, null);
			}
			finally
			{
				listView.SelectedFiles.Change += listView.HandleSelectedFilesChange;
			}
		}

		protected internal void RefreshGhostedState()
		{
			ListView listView=ListView;
			
			if(listView == null)
				return;

			if(listView.IsHandleCreated == false)
				return;

			// Mirrors the Cut flag into the native LVIS_CUT bit, which draws the icon ghosted.
			ListViewEx.SetListViewItemState(listView.Handle, Index, LVIS.LVIS_CUT, (LVIS)((Cut) ? LVIS.LVIS_CUT : 0));
		}

		protected internal void RefreshOverlayImageIndex()
		{
			ShellListView listView;

			if((listView=ListView as ShellListView) == null)
				return;

			if(listView.IsHandleCreated == false)
				return;

			if(listView.ShowOverlayIcons == false)
				return;

			// The stored index is shifted by one so -1 (no overlay) becomes 0, which clears the
			// overlay mask; index 0 becomes overlay 1.
			ListViewEx.SetListViewItemState(listView.Handle, Index, LVIS.LVIS_OVERLAYMASK, (LVIS)ShellApi.INDEXTOOVERLAYMASK(m_OverlayImage+1));
		}

		/// <summary>
		/// Inverts the check state. If the item is checked, check state will be Unchecked. 
		/// If unchecked, check state will be checked.
		/// </summary>
		/// <remarks>
		/// This method does nothing if the parent view does not indicate item check boxes.
		/// If the check state changed the ListView's OnCheckStateChanged method will
		/// be called.
		/// </remarks>
		public void InvertCheckState()
		{
			CysarenBaseShellListView listView;

			if((listView=ListView as CysarenBaseShellListView) == null)
				return;

			if(listView.IsHandleCreated == false)
				return;

			if(listView.CheckBoxes == false)
				return;

			if(listView.ShellControlConnector == null)
				return;

			// The old state is kept so OnCheckStateChanged is raised only on a real change.
			CheckState oldCheckState=CheckState;

			listView.IsUpdating=true;

			try
			{
				// Grayed counts as unchecked and becomes Checked; any other state, such as None,
				// is left as it is.
				switch(CheckState)
				{
					case CheckState.Checked:
						CheckState=CheckState.UnChecked;
						break;

					case CheckState.UnChecked:
					case CheckState.Grayed:
						CheckState=CheckState.Checked;
						break;
				}
			}
			finally
			{
				listView.IsUpdating=false;
			}

			if(oldCheckState != CheckState)
				listView.OnCheckStateChanged(this, oldCheckState);
		}

		public void RefreshCheckState()
		{
			CysarenBaseShellListView listView;

			if((listView=ListView as CysarenBaseShellListView) == null)
				return;

			if(listView.IsHandleCreated == false)
				return;

			if(listView.CheckBoxes == false)
			{
				// A view without check boxes forces None, which hides the state image.
				CheckState=CheckState.None;
				return;
			}

			if(listView.ShellControlConnector == null)
				return;

			string path=FullPath;

			// Paths shorter than three characters, including an empty path, are left unchanged.
			if(path.Length < 3)
				return;

			// Grayed is shown until the worker thread delivers the real state.
			CheckState=CheckState.Grayed;

			// The lookup runs on the shared worker pool under the view's WorkerTag.
			WorkerThreadPool.Instance.QueueUserWorkItem(new WaitCallback(LoadCheckState), null, listView.WorkerTag);
		}

		private void LoadCheckState(object pState)
		{
			CysarenBaseShellListView listView;

			if((listView=ListView as CysarenBaseShellListView) == null)
				return;

			if(listView.IsHandleCreated == false)
				return;

			if(listView.Disposing)
				return;

			if(listView.ShellControlConnector == null)
				return;

			if(listView.ShellControlConnector.SelectionList == null)
				return;

			// This query runs on the worker thread; SetCheckState moves the result to the UI
			// thread.
			CheckState state=listView.ShellControlConnector.SelectionList.IsItemIdSelected(AbsoluteItemIdList);
			SetCheckState(state);
		}

		private void SetCheckState(CheckState state)
		{
			// InvalidAsynchronousStateException and InvalidOperationException are swallowed,
			// covering a control that is torn down during the call.
			try
			{
				if(ListView == null)
					return;

				if(ListView.IsDisposed)
					return;

				if(ListView.Disposing)
					return;

				// Off the UI thread, the method queues itself with BeginInvoke and returns; the
				// state is applied on the second pass.
				if(ListView.InvokeRequired)
				{
					MethodInvoker del=delegate()
					{
						SetCheckState(state);
					};

					ListView.BeginInvoke(del);
					return;
				}

				if(StateImageIndex == (int)state)
					return;

				CheckState oldState=(CheckState)StateImageIndex;

				StateImageIndex=(int)state;
				ListView.Invalidate(Bounds);

				// Leaving the Disabled state does not raise OnCheckStateChanged.
				if(oldState != CheckState.Disabled)
					((CysarenBaseShellListView)ListView).OnCheckStateChanged(this, oldState);
			}
			catch(InvalidAsynchronousStateException) {}
			catch(InvalidOperationException) {}
		}

		protected void InvokeSetThumbnailImage(ImageList imageList, Bitmap bitmap, ShellBrowser shellBrowser)
		{
			if(ListView == null)
				return;

			if(ListView.IsHandleCreated == false)
				return;

			if(ListView.Disposing)
				return;

			if(ListView.InvokeRequired)
			{
				try
				{
					// Synchronous marshal. The bitmap is disposed on NullReferenceException, and
					// on InvalidOperationException only when the control is null, disposing or
					// handle-less.
					ListView.Invoke(new SetBitmapDelegate(SetThumbnailBitmap), imageList, bitmap, shellBrowser);
				}
				catch(NullReferenceException)
				{
					if(bitmap != null)
						bitmap.Dispose();
				}
				catch(InvalidOperationException)
				{
					if(ListView == null || ListView.Disposing || ListView.IsHandleCreated == false)
					{
						if(bitmap != null)
							bitmap.Dispose();
					}
				}
			}
			else
			{
				SetThumbnailBitmap(imageList, bitmap, shellBrowser);
			}
		}

		protected void SetThumbnailBitmap(ImageList imageList, Bitmap bitmap, ShellBrowser shellBrowser)
		{
			if(imageList == null)
				return;

			if(imageList.Images == null)
				return;

			bool previousListSwitch=false;

			#region Exchange temporary and active imagelist

			// While the bitmap is added, the image list is detached from LargeImageList if it is
			// attached there, and reattached in finally even if the add throws.
			if(ShellListView != null && ShellListView.LargeImageList == imageList)
			{
				previousListSwitch=true;
				ShellListView.LargeImageList=null;
			}

			#endregion

			try
			{
				// Add the bitmap to the image list the item is associated with
				int imageIndex=imageList.Images.Add(bitmap, Color.Transparent);

				SetImageIndex(imageIndex);
			}
			finally
			{
				#region Exchange temporary and active imagelist back

				if(previousListSwitch)				
					ShellListView.LargeImageList=imageList;

				#endregion
			}

			// With a ShellBrowser, the real thumbnail is then requested asynchronously, passing
			// the image list as the callback state.
			if(shellBrowser == null)
				return;

			if(ListView == null)
				return;

			if((ListView is CysarenBaseShellListView) == false)
				return;

			int threadId=((CysarenBaseShellListView)ListView).WorkerTag;

			shellBrowser.GetThumbnailBitmap(imageList.ImageSize, new GetThumbnailCallback(GetThumbnailCallback), imageList, threadId);
		}

		protected void GetThumbnailCallback(Image pThumbnail, Bitmap pBitmapSource, object pState)
		{
			if(pThumbnail == null)
				return;

			if(ListView == null)
				return;

			if(ListView.IsHandleCreated == false)
				return;

			if(ListView.Disposing)
				return;

			if(ListView.IsDisposed)
				return;

			// The state is the image list that SetThumbnailBitmap passed to GetThumbnailBitmap.
			ImageList imageList=(ImageList)pState;
			MethodInvoker d=()=>
			{
				SystemImageListHelper.ReplaceIconByThumbnail(imageList, ImageIndex, pThumbnail, pBitmapSource);
				RefreshThumbnailBitmap();
			};

			// InvalidState means the control can no longer run the delegate, so both images are
			// disposed; NoInvokeRequired means the delegate did not run and the work is done
			// inline.
			WorkerThreadPool.InvokeReturn returnCode=WorkerThreadPool.Instance.InvokeSynchronous(ListView, d, new object[0]);

			if(returnCode == WorkerThreadPool.InvokeReturn.InvalidState)
			{
				if(pThumbnail != null)
					pThumbnail.Dispose();

				if(pBitmapSource != null)
					pBitmapSource.Dispose();

				return;
			}

			if(returnCode == WorkerThreadPool.InvokeReturn.NoInvokeRequired)
			{
				SystemImageListHelper.ReplaceIconByThumbnail(imageList, ImageIndex, pThumbnail, pBitmapSource);
				RefreshThumbnailBitmap();
			}
		}

		internal void RefreshThumbnailBitmap()
		{
			// Setting -1 and then the old index makes the view redraw an image that was replaced
			// in place at the same index.
			int index=ImageIndex;
			SetImageIndex(-1);
			SetImageIndex(index);
		}

		protected void SetImageIndex(int imageIndex) { ImageIndex=imageIndex; }
		/// <summary>
		/// Any negative index is normalised to -1, meaning no overlay.
		/// </summary>
		private void SetOverlayIndex(int imageIndex) { OverlayImage=(imageIndex < 0) ? -1 : imageIndex; }
		private void SetCutValue(bool cut) { Cut=cut; }

		protected void InvokeSetImageIndex(int imageIndex)
		{
			ListView listView;

			if((listView=ListView) == null)
				return;

			if(listView.IsHandleCreated == false)
				return;

			if(ListView.Disposing)
				return;

			// Marshalled asynchronously; the caller does not wait for the index to be set.
			if(listView.InvokeRequired)
				listView.BeginInvoke(new SetImageIndexDelegate(SetImageIndex), imageIndex);
			else
				SetImageIndex(imageIndex);
		}

		/// <summary>
		/// Any other return from InvokeAsynchronous leaves the call to it, and nothing more is done
		/// here.
		/// </summary>
		protected void InvokeSetOverlayIndex(int imageIndex)
		{
			// As for the cut state, no marshalling needed means the index is set right here.
			if(WorkerThreadPool.Instance.InvokeAsynchronous(ListView, new SetImageIndexDelegate(SetOverlayIndex), new object[]{imageIndex}) == WorkerThreadPool.InvokeReturn.NoInvokeRequired)
				SetOverlayIndex(imageIndex);
		}

		/// <summary>
		/// Same pattern as InvokeSetOverlayIndex, setting the cut flag inline when no marshalling
		/// is needed.
		/// </summary>
		protected void InvokeSetCut(bool cut)
		{
			if(WorkerThreadPool.Instance.InvokeAsynchronous(ListView, new SetCutDelegate(SetCutValue), new object[]{cut}) == WorkerThreadPool.InvokeReturn.NoInvokeRequired)
				SetCutValue(cut);
		}

		#endregion

		/// <summary>
		/// This helper method complete the item's details loading needed columns.
		/// </summary>
		/// <exception cref="T:System.InvalidOperationException">
		/// Thrown when the item has not been added to a ListView yet.
		/// Use CompleteDetails(ListView) instead.
		/// </exception>
		/// <seealso cref="M:CompleteDetails(ListView)"/>
		public void CompleteDetails()
		{
			// Needs a hosting CysarenBaseShellListView and throws otherwise.
			CysarenBaseShellListView listView=ListView as CysarenBaseShellListView;

			if(listView == null)
				throw new InvalidOperationException("Cannot complete the details for a ListViewItem that has not been added to the ListView yet. Consider using the method CompleteDetails(ListView) instead.");

			CompleteDetails(listView);
		}

		internal void InvokeSetDetails(ListView listView, Details details)
		{
			// A null view throws, while a disposing or disposed view is skipped silently.
			if(listView == null)
				throw new ArgumentNullException("listView");

			if(listView.Disposing)
				return;

			if(listView.IsDisposed)
				return;

			if(listView.InvokeRequired)
			{
				// The handle and disposal checks are repeated just before BeginInvoke, which needs
				// a live handle.
				if(listView.IsHandleCreated == false)
					return;

				if(listView.Disposing)
					return;

				if(listView.IsDisposed)
					return;

				listView.BeginInvoke(new InvokeSetDetailsDelegate(SetDetails), listView, details);
				return;
			}

			SetDetails(listView, details);
		}

		private void SetDetails(ListView listView, Details details)
		{
			ToolTipText=details.ToolTipText;

			Cut=details.Ghosted;

			// A negative image index keeps the current image.
			if(details.ImageIndex >= 0)
				SetImageIndex(details.ImageIndex);
		}

		#endregion
	}
}
