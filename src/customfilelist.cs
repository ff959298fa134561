/*
 * Shows an arbitrary, caller-supplied set of file and folder paths in a shell list view, each
 * wrapped in a LIST_ITEM, rather than the contents of one folder. Paths enter through Add or the
 * AddStrings overloads, which build items in CreateListItem, raise AddItem so a handler can veto,
 * and then insert into Items. Remove and Clear take them out and raise RemoveItem, ClearItems and
 * ItemListChanged. While AllowDuplicates is false, a path-keyed SortedDictionary mirrors Items;
 * CreateListItem, the add paths, Remove and Clear update it so lookups avoid a linear scan.
 * Keyboard, double-click and drag-and-drop are turned into shell verbs run through copies of the
 * shared m_ShellBrowser, and FullRefresh rebuilds the list by clearing it and re-adding its own
 * paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using RenneBex;

namespace RenneBex
{
	/// <summary>
	/// Derived classes supply CompleteDetails. LIST_ITEM needs a parameterless constructor because
	/// CreateListItem builds every item with new LIST_ITEM().
	/// </summary>
	public abstract class CustomFileList<LIST_ITEM> : CysarenBaseShellListView where LIST_ITEM : CustomFileListItem, new()
	{
	    /// <summary>
	    /// Created on first use by the BackgroundWorker property.
	    /// </summary>
	    private BackgroundWorker m_BackgroundWorker;

		/// <summary>
		/// When true, Add queues a path-exists work item for the new item, GetUIObject leaves out
		/// selected paths that no longer exist, and OnItemDrag skips missing paths when working out
		/// the allowed drag effects.
		/// </summary>
		[Description("If set to true, it is checked whether the files that are added to the list do exist on the filesystem.")]
		[Category("ShellBrowser")]
		[DefaultValue(false)]
		public bool CheckIfExists { get; set; }

		protected abstract void CompleteDetails(LIST_ITEM aItem);

		/// <summary>
		/// The cast relies on the base collection being the type named by
		/// GetSelectedItemCollectionType; if it were another type, as would give null.
		/// </summary>
		[Browsable(false)]
		public new ShellListViewSelectedItemCollection<LIST_ITEM> SelectedItems
		{
			get
			{
				return base.SelectedItems as ShellListViewSelectedItemCollection<LIST_ITEM>;
			}
		}

		/// <summary>
		/// OnBeforeShellCommand cancels the delete, cut and rename verbs while this is true. The
		/// Delete key then only takes the selected items out of the list instead of deleting them
		/// on disk.
		/// </summary>
		[Description("Prevents operations that change the file system from being executed.")]
		[Category("ShellBrowser")]
		[DefaultValue(false)]
		public bool ReadOnly { get; set; }

		/// <summary>
		/// Same cast as SelectedItems, relying on GetItemCollectionType.
		/// </summary>
		[Browsable(false)]
		public new ShellListViewItemCollection<LIST_ITEM> Items
		{
			get
			{
				return base.Items as ShellListViewItemCollection<LIST_ITEM>;
			}
		}

		[Category("ShellBrowser"), 
		 Description("Whether to allow duplicates in the Filelist or not, the default is to allow them.If AllowDuplicates is set to false, insertion to the FileList may get significantly slowerfor large sets of files."), 
		 DefaultValue(true)]
	    public bool AllowDuplicates
	    {
            get { return m_AllowDuplicates; }
	        set
	        {
                // Returning early when the value is unchanged avoids rebuilding or clearing the
                // dictionary for nothing.
                if (m_AllowDuplicates == value)
                    return;
                
                m_AllowDuplicates = value;
                // Turning duplicates off builds the dictionary from the current items, keeping the
                // first item for each path and removing later ones. i follows the item's position:
                // RemoveAt(i--) followed by i++ leaves i at the same index. For example, with
                // paths [a, b, a], the item at i=2 is removed, i drops to 1 and goes back to 2.
                if (!m_AllowDuplicates)
                {
                    int i = 0;
                    foreach (LIST_ITEM item in Items)
                    {
                        if (item != null)
                            if (!ItemsDictionary.ContainsKey(item.Path))
                                ItemsDictionary.Add(item.Path, item);
                            else
                                Items.RemoveAt(i--);
                        i++;
                    }
                }
                else
                    ItemsDictionary.Clear();
	        }
	    }
	    /// <summary>
	    /// Starting at true means the dictionary starts empty and unused.
	    /// </summary>
	    private bool m_AllowDuplicates = true;

        /// <summary>
        /// Keys are item paths compared with the default string comparer, which is case-sensitive,
        /// so "C:\A" and "c:\a" count as different entries.
        /// </summary>
        protected SortedDictionary<string, LIST_ITEM> ItemsDictionary
	    {
            get
            {
                return m_ItemsDictionary;
            }
	    }
	    private readonly SortedDictionary<string, LIST_ITEM> m_ItemsDictionary
	        = new SortedDictionary<string, LIST_ITEM>();


		/// <summary>
		/// Created lazily with progress reporting and cancellation enabled; no handlers are
		/// attached here.
		/// </summary>
		protected internal BackgroundWorker BackgroundWorker
		{
			get
			{
				if (m_BackgroundWorker == null)
				{
					m_BackgroundWorker = new BackgroundWorker();
					m_BackgroundWorker.WorkerReportsProgress = true;
					m_BackgroundWorker.WorkerSupportsCancellation = true;
				}
			    return m_BackgroundWorker;
			}
		}

		/// <summary>
		/// OnDrawItem reads this to choose between queuing icon lookup on the thread pool and
		/// completing the details at once on the UI thread.
		/// </summary>
		[Description("Whether to use the system threadpool to obtain information on listview items. " +
                     "If this property is false, the complete file detail information is retrieved " +
                     "as soon as the item is displayed the first time within the listview. Sometimes it is useful " +
                     "to have all file information fetched as soon as possible without loosing userinterface responsiveness. " +
                     "If set to true, the item information for all files in the listview is additionally fetched from the background this further " +
                     "enhances performance on multicore systems.")]
		[Category("ShellBrowser")]
		[DefaultValue(true)]
		[Browsable(false)]
		public bool UseThreadPool
		{
			get
			{
				return m_UseThreadPool;
			}
			set
			{
				m_UseThreadPool = value;
			}
		}
		private bool m_UseThreadPool = true;

		[Description("If this property is set to true, the user is allowed to drop items onto the background in order to add them to the displayed list of files.")]
		[Category("ShellBrowser")]
		[DefaultValue(true)]
		public bool AllowDropToTheBackground { get; set; }

        [Description("Copy mode allows you to control the behaviour when files or folders get dropped.")]
        [Category("ShellBrowser")]
		[DefaultValue(DragDropEffects.All)]
        public DragDropEffects CopyMode
        {
            get
            {
                return m_CopyMode;
            }
            set
            {
                m_CopyMode = value;
            }
        }
        private  DragDropEffects m_CopyMode = DragDropEffects.All;

        [Description("The delay in milliseconds after that the control scrolls automatically during a drag and drop operation.")]
        [Category("ShellBrowser")]
        [DefaultValue(150)]
        public int AutoScrollDelay
        {
            get
            {
                return m_AutoScrollDelay;
            }
            set
            {
                m_AutoScrollDelay = value;
            }
        }
        private int m_AutoScrollDelay = 150;

        /// <summary>
        /// The getter checks the common controls library version first. The setter always stores
        /// true whatever value is passed, and in the designer setting true shows a resource
        /// message.
        /// </summary>
        [Description("The value of the OwnerDraw property must always be true.")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool OwnerDraw
        {
            get
            {
                ShellBrowser.CheckCommonControlLibraryVersion(DesignMode);
                return base.OwnerDraw;
            }
            set
            {
                if (value)
                {
                    if (DesignMode)
                        MessageBox.Show(Resources.ListView_OwnerDraw);
                }
                base.OwnerDraw = true;
            }
        }

		/// <summary>
		/// Columns are rebuilt only when checkboxes are turned on, not when they are turned off.
		/// </summary>
		[Description("Use this property to turn on or off the checkboxes for file and folder selection. The checkboxes will only work, if a ShellControlConnector has been assigned to the ShellControlConnector property of this component. It will automatically synchronize the selection state of the items in multiple shell controls linked together with this ShellControlConnector.")]
		[Category("ShellBrowser")]
		public override bool CheckBoxes
		{
			get { return base.CheckBoxes; }
			set
			{
                if (base.CheckBoxes == value)
                    return;
                base.CheckBoxes = value;
			    if (base.CheckBoxes)
			        ResetColumns();
			}
		}

		/// <summary>
		/// Always false, so the list is filled on startup no matter what the base would return.
		/// </summary>
		[Browsable(false)]
		public override bool NoFillOnStartup
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Color is a struct whose default is Color.Empty. The equality check skips the full
		/// rebuild that every real change triggers through FullRefresh, after which
		/// OnShowOptionChanged is raised.
		/// </summary>
		[Description("If set, compressed files and folders will be shown in that particular color, show normally otherwise (if null).")]
		[Category("Appearance")]
		[DefaultValue(null)]
		public Color ShowColorCompressed
		{
            get
            {
                return m_ShowColorCompressed;
            }
			set
			{
                if (m_ShowColorCompressed.Equals(value))
                    return;

                m_ShowColorCompressed = value;
                FullRefresh();
                OnShowOptionChanged();
			}
		}
	    private Color m_ShowColorCompressed;

		/// <summary>
		/// Works like ShowColorCompressed: any real change rebuilds the list and raises
		/// OnShowOptionChanged.
		/// </summary>
		[Description("If set, encrypted files and folders will be shown in that particular color, show normally otherwise (if null).")]
		[Category("Appearance")]
		[DefaultValue(null)]
		public Color ShowColorEncrypted
		{
            get
            {
                return m_ShowColorEncrypted;
            }
			set
			{
                if (m_ShowColorEncrypted.Equals(value))
                    return;

                m_ShowColorEncrypted = value;
                FullRefresh();
                OnShowOptionChanged();
			}
		}
	    private Color m_ShowColorEncrypted;

        /// <summary>
        /// Any real change rebuilds the whole list through FullRefresh.
        /// </summary>
        [Description("If set to 'false', no overlay icons will be shown, which improves the performance of the control")]
        [Category("Appearance")]
        [DefaultValue(false)]
        public bool ShowOverlayIcons
        {
            get
            {
                return m_ShowOverlayIcons;
            }
            set
            {
                if (m_ShowOverlayIcons == value)
                    return;

                m_ShowOverlayIcons = value;
                FullRefresh();
                OnShowOptionChanged();
            }
        }
	    private bool m_ShowOverlayIcons;

	    /// <summary>
	    /// These two overrides tell the base which collection types to use, which the casts in
	    /// Items and SelectedItems depend on.
	    /// </summary>
	    protected override System.Type GetSelectedItemCollectionType()
		{
            return typeof(ShellListViewSelectedItemCollection<LIST_ITEM>);
		}

		protected override System.Type GetItemCollectionType()
		{
			return typeof(ShellListViewItemCollection<LIST_ITEM>);
		}

		/// <summary>
		/// The control itself is the sorter, so sorting uses the control's own Compare
		/// implementation.
		/// </summary>
		protected override System.Collections.IComparer GetListViewItemSorter()
		{
			return this;
		}

		/// <summary>
		/// Subscribing to BeforeShellCommand is what lets ReadOnly veto verbs on the shared
		/// browser.
		/// </summary>
		protected CustomFileList()
		{
			OwnerDraw = true;
			ShowContextMenu = true;
			ShellContextMenu = true;
			AllowDrop = true;
			AllowDropToTheBackground = true;
			UseSystemStyles = true;
			ViewState = ViewState.Details;
			m_ShellBrowser.BeforeShellCommand += OnBeforeShellCommand;
			m_CollectSelectedPaths = true;
		}

		/// <summary>
		/// The change notifier is disposed and the connector link dropped before base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ShellChangeNotifier.Dispose();
				ShellControlConnector = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Only items that are also FileListItem get their details refreshed; all others are
		/// skipped.
		/// </summary>
		protected void ResetItemDetails()
		{
			foreach (ListViewItem item in Items)
			{
				LIST_ITEM item2 = item as LIST_ITEM;
				if (item2 is FileListItem)
					item2.RefreshDetails();
			}
		}

		/// <summary>
		/// Builds a temporary ShellBrowser copy holding all selected paths and asks it for the
		/// requested COM interface. Any exception is swallowed and null is returned. OnItemDrag
		/// uses this to get the IDataObject for a drag.
		/// </summary>
		protected override object GetUIObject(Guid riid)
		{
		    object result = null;
			using (ShellBrowser shellBrowser = new ShellBrowser(m_ShellBrowser))
			{
			    foreach (LIST_ITEM item in SelectedItems)
			    {
			        if (CheckIfExists && !RenneBex.IO.File.Exists(item.FullPath))
			            continue;

			        shellBrowser.MultiObjects.Add(item.FullPath);
			    }
			    try
			    {
			        result = shellBrowser.GetUIObject(riid);
			    }
			    catch (Exception)
			    {
			    }
			}
			return result;
		}

		protected void CheckBoxHit(string path)
		{
		}

		/// <summary>
		/// BeginUpdate and SuspendLayout stop a repaint for every item. The method always returns
		/// true.
		/// </summary>
		[Description("Selects all items in a RenneBexList.")]
		public bool SelectAll()
		{
            BeginUpdate();
            SuspendLayout();
		    try
		    {
                foreach (LIST_ITEM listViewItem in Items)
                {
                    listViewItem.Selected = true;
                }
		    }
		    finally
		    {
		        ResumeLayout();
		        EndUpdate();
		    }
		    return true;
		}

		/// <summary>
		/// Hook run after each InvokeContextMenuCommand and at the start of FullRefresh; this base
		/// version does nothing.
		/// </summary>
		protected virtual bool Reset()
		{
			return true;
		}

		/// <summary>
		/// Details are fetched lazily the first time an item is drawn, and only for items that
		/// belong to a CustomFileList of the same item type.
		/// </summary>
		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
		    LIST_ITEM item = e.Item as LIST_ITEM;
		    if (item != null)
		    {
                object listView = item.ListView as CustomFileList<LIST_ITEM>;
                if (listView != null)
                {
                    if (!item.ColumnInfoAvailable)
                        item.RefreshDetails();
                    if (UseThreadPool)
                        item.AcquireImageIndecesViaThreadPool();
                    else
                        item.CompleteDetails();
                }
		    }
		    base.OnDrawItem(e);
		}

		protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
			base.OnDrawColumnHeader(e);
		}

		/// <summary>
		/// The verbs are compared case-sensitively against lowercase names.
		/// </summary>
		private void OnBeforeShellCommand(object sender, BeforeShellCommandEventArgs e)
		{
			if (ReadOnly && (e.Verb == "delete" || e.Verb == "cut" || e.Verb == "rename"))
			{
				e.ExecuteShellCommand = false;
			}
		}

		/// <summary>
		/// With duplicates allowed this is a linear scan through ReturnItemInList; otherwise a
		/// dictionary lookup. Both throw on a null name.
		/// </summary>
		public bool IsItemInList(string p_FileName)
		{
		    return AllowDuplicates? ReturnItemInList(p_FileName) != null
                                  : m_ItemsDictionary.ContainsKey(p_FileName);
		}

		/// <summary>
		/// In the scan case, string.Equals is ordinal and case-sensitive and the first match in
		/// list order is returned. Null is returned when nothing matches.
		/// </summary>
		public LIST_ITEM ReturnItemInList(string p_FileName)
		{
            if (p_FileName == null)
                throw new ArgumentNullException("p_FileName");

            LIST_ITEM item;
            if (AllowDuplicates)
            {
                foreach (LIST_ITEM o in Items)
                {
                    if (o != null && p_FileName.Equals(o.Path))
                    {
                        return o;
                    }
                }

                return null;
            }
            return m_ItemsDictionary.TryGetValue(p_FileName, out item) ? item : null;
		}

		/// <summary>
		/// Both short overloads pass false for p_ContainsDuplicates, so no lookup is done before
		/// creation. While AllowDuplicates is false, the dictionary still catches repeats.
		/// </summary>
		public List<LIST_ITEM> AddStrings(string[] p_Paths)
		{
			return AddStrings(p_Paths, false, false);
		}

		public List<LIST_ITEM> AddStrings(string[] p_Paths, bool p_Checked)
		{
			return AddStrings(p_Paths, p_Checked, false);
		}

		/// <summary>
		/// Creates an item for one path and queues it in itemsToBeAdded only when it is new and no
		/// AddItem handler vetoes it. An existing or vetoed item is still returned, but is not
		/// queued.
		/// </summary>
		protected LIST_ITEM AddPathToTempList(string p_Path, ItemIdList p_ItemIdList, bool p_Checked, bool p_ContainsDuplicates, List<LIST_ITEM> itemsToBeAdded)
		{
			bool p_PathAlreadyExisted;
			LIST_ITEM fileListItem = CreateListItem(p_Path, p_Checked, p_ContainsDuplicates, p_ItemIdList, out p_PathAlreadyExisted);
			if (fileListItem == null)
				return null;
			if (p_PathAlreadyExisted)
				return fileListItem;
			// Subitems are built only when a handler is attached, so handlers can read them during
			// AddItem.
			if (AddItem != null)
				fileListItem.EnsureSubItems(this);
			AddFileItemEventArgs addFileItemEventArgs = new AddFileItemEventArgs(fileListItem);
			OnAddItem(addFileItemEventArgs);
			// CreateListItem has already registered the new item in the dictionary, so a veto must
			// take it out again.
			if (!addFileItemEventArgs.CanAdd)
			{
				if (!AllowDuplicates)
					m_ItemsDictionary.Remove(fileListItem.Path);
				return fileListItem;
			}

			itemsToBeAdded.Add(fileListItem);
            if (CheckBoxes && p_Checked && ShellControlConnector != null)
                CheckBoxHit(p_Path);

            // State image 1 shows a checked box and 0 an unchecked one.
            fileListItem.StateImageIndex = p_Checked ? 1 : 0;
			return fileListItem;
		}

		/// <summary>
		/// Collects all new items first, then adds them with a single AddRange. The sorter is
		/// detached during the insert so items are not sorted one by one; restoring it through the
		/// ListView setter sorts once. ItemListChanged is raised once even when nothing was added.
		/// Only the newly added items are returned.
		/// </summary>
		public List<LIST_ITEM> AddStrings(IEnumerable<string> p_Paths, bool p_Checked, bool p_ContainsDuplicates)
		{
			List<LIST_ITEM> itemsToBeAdded = new List<LIST_ITEM>();
			foreach (string p_Path in p_Paths)
			{
				AddPathToTempList(p_Path, null, p_Checked, p_ContainsDuplicates, itemsToBeAdded);
			}
			object comparer = ListViewItemSorter;
            try
		    {
                ListViewItemSorter = null;
                Items.AddRange(itemsToBeAdded.ToArray());
		    }
		    finally
		    {
		        ListViewItemSorter = (System.Collections.IComparer) comparer;
		    }
			OnItemListChanged();
			return itemsToBeAdded;
		}

		/// <summary>
		/// Same as the string overload, but each item also copies the pointers of its ItemIdList,
		/// and the path comes from that list.
		/// </summary>
		internal List<LIST_ITEM> AddStrings(ItemIdList[] p_Paths, bool p_Checked, bool p_ContainsDuplicates)
		{
			List<LIST_ITEM> itemsToBeAdded = new List<LIST_ITEM>();
		    foreach (ItemIdList objectToBeCreated in p_Paths)
		    {
                AddPathToTempList(objectToBeCreated.Path, objectToBeCreated, p_Checked, p_ContainsDuplicates, itemsToBeAdded);
		    }
		    object comparer = ListViewItemSorter;
		    try
		    {
                ListViewItemSorter = null;
                Items.AddRange(itemsToBeAdded.ToArray());
		    }
		    finally
		    {
		        ListViewItemSorter = (System.Collections.IComparer) comparer;
		    }
		    OnItemListChanged();
			return itemsToBeAdded;
		}

		public virtual LIST_ITEM Add(string p_Path)
		{
			return Add(p_Path, false, false);
		}

		/// <summary>
		/// Detects an existing path in two ways. With p_CheckDuplicates, it searches first.
		/// Otherwise, while AllowDuplicates is false, the dictionary's Add throws on a repeated
		/// key. For example, with "C:\x" already listed and duplicates off, a new item is built,
		/// Add throws, the flag is set, and TryGetValue swaps in the listed item, so the new one is
		/// discarded.
		/// </summary>
		protected LIST_ITEM CreateListItem(string p_Path, bool p_Checked, bool p_CheckDuplicates, ItemIdList absoluteItemIdList, out bool p_PathAlreadyExisted)
		{
			LIST_ITEM result;
			if (p_CheckDuplicates && (result = ReturnItemInList(p_Path)) != null)
			{
				p_PathAlreadyExisted = true;
			    return result;
			}
		    result = new LIST_ITEM();
		    // An ImageIndex of -1 leaves the item without an icon until one is fetched.
		    result.ImageIndex = -1;
		    result.Path = p_Path;
		    result.Checked = p_Checked;
		    if (absoluteItemIdList != null)
				result.CopyIdlPointers(absoluteItemIdList);
			p_PathAlreadyExisted = false;

            if (!AllowDuplicates)
		    {
		        try
		        {
		            m_ItemsDictionary.Add(result.Path, result);
		        }
		        catch (ArgumentException)
		        {
		            p_PathAlreadyExisted = true;
		        }
		    }

		    if (p_PathAlreadyExisted)
		    {
		        m_ItemsDictionary.TryGetValue(result.Path, out result);
                return result;
		    }

			return result;
		}

		/// <summary>
		/// For an existing path, this returns the listed item without adding it again. A vetoed new
		/// item is removed from the dictionary and returned, but is not in the list. With
		/// CheckIfExists, an existence check is queued in every case, including for vetoed items.
		/// </summary>
		public LIST_ITEM Add(string p_Path, bool p_Checked, bool p_CheckDuplicates)
		{
			bool p_PathAlreadyExisted;
			LIST_ITEM item = CreateListItem(p_Path, p_Checked, p_CheckDuplicates, null, out p_PathAlreadyExisted);
			if (AddItem != null)
				item.EnsureSubItems(this);
			AddFileItemEventArgs e = new AddFileItemEventArgs(item);
			OnAddItem(e);
			if (e.CanAdd)
			{
				if (p_PathAlreadyExisted)
					return item;
				Items.Add(item);
				item.RefreshDetails();
				OnItemListChanged();
			}
			else if (!AllowDuplicates && !p_PathAlreadyExisted)
				m_ItemsDictionary.Remove(item.Path);
			if (CheckIfExists)
			{
				item.ExistenceCheckPending = true;
				WorkerThreadPool.Instance.AddWorkItem(
                    new CysarenPathExistsWorkItem(item, this, WorkerTag));
			}
			return item;
		}

        /// <summary>
        /// Resets selection, dictionary and items, then ends queued background work tagged with
        /// this control's WorkerTag before raising ClearItems and ItemListChanged.
        /// </summary>
        public void Clear()
        {
            ResetSelectedFiles();
            SelectedItems.Clear();
            m_ItemsDictionary.Clear();

            Items.Clear();
            WorkerThreadPool.Instance.TerminateWorkItemsForTag(WorkerTag);
            OnClearItems();
            OnItemListChanged();
        }

        public void CheckAll()
        {
            InternalCheckAll(true);
        }

        public void UnCheckAll()
        {
            InternalCheckAll(false);
        }

        /// <summary>
        /// Sets Checked on every item; null entries are skipped.
        /// </summary>
        internal void InternalCheckAll(bool p_Checked)
        {
            foreach (LIST_ITEM item in Items)
            {
                LIST_ITEM fileListItem = item;
                if (fileListItem != null)
                    fileListItem.Checked = p_Checked;
            }
        }

		/// <summary>
		/// Returns the item's Path, throwing for a null item.
		/// </summary>
		public string GetFullPath(LIST_ITEM p_FileListItem)
		{
			if (p_FileListItem == null)
				throw new ArgumentNullException("p_FileListItem");
            return p_FileListItem.Path;
		}

		public string GetFullPath(int p_Index)
		{
		    return GetFullPath(Items[p_Index]);
		}

		/// <summary>
		/// A double click runs the "default" shell verb on the selection.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			InvokeCommandOnSelected("default");
		}

		[Description(
			"Invokes the given shell command on the selected file(s)."
		)]
        public bool InvokeContextMenuCommand(string command)
        {
            try
            {
                using (ShellBrowser shellBrowser = new ShellBrowser(m_ShellBrowser))
                {
                    if (PrepareMultiObjects(shellBrowser))
                    {
                        if (ShellCommand.IsRename(command))
                            RenameListViewItem(null, null);
                        return shellBrowser.InvokeContextMenuCommand(command);
                    }
                    return false;
                }
            }
            finally
            {
                Reset();
            }
        }

        /// <summary>
        /// Raises BeforeInvokeCommand first so a handler can take over and have true returned. For
        /// paste and delete, the paths involved are captured before the command runs, because the
        /// verb can change the selection.
        /// </summary>
        public bool InvokeCommandOnSelected(string command)
        {
			if (command == null)
				throw new ArgumentNullException("command");
			if (SelectedItems.Count == 0)
				return false;


			InvokeCommandEventArgs invokeClickEventArgs = new InvokeCommandEventArgs(command);
			OnBeforeInvokeCommand(invokeClickEventArgs);
			if (invokeClickEventArgs.InvocationProcessed)
				return true;
			bool result = false;
			PathCollection stringCollection = null;
			if (ShellCommand.IsPaste(command))
			{
				stringCollection = new PathCollection();
				((PathCollection)stringCollection).AllowDuplicates = true;
				((PathCollection)stringCollection).Add(Clipboard.GetFileDropList());
			}
			else if (ShellCommand.IsDelete(command))
			{
				stringCollection = new PathCollection();
				((PathCollection)stringCollection).AllowDuplicates = true;
				((PathCollection)stringCollection).Add(SelectedFiles);
			}
			using (ShellBrowser shellBrowser = new ShellBrowser(m_ShellBrowser))
			{
				try
				{
				    // A single item is addressed through its parent folder and relative
				    // ItemIdList, or the drive itself when the path is a drive root. Several items
				    // go through MultiObjects.
				    if (SelectedItems.Count == 1)
                    {
					    ShellListBaseItem shellListBaseItem = (ShellListBaseItem) SelectedItems[0];
					    if (!(shellListBaseItem as CustomFileListItem).AbsoluteItemIdList.IsInvalid)
                        {
                            shellBrowser.Folder = PathCollection.IsDrive((shellListBaseItem as CustomFileListItem).Path)? (shellListBaseItem as CustomFileListItem).Path: RenneBex.IO.Path.GetDirectoryName((shellListBaseItem as CustomFileListItem).Path);
                            shellBrowser.ItemIdList = (shellListBaseItem as CustomFileListItem).RelativeItemIdList;
                            result = shellBrowser.InvokeContextMenuCommand(command);
                        }
                    }
                    else if (PrepareMultiObjects(shellBrowser))
                    {
                        result = shellBrowser.InvokeContextMenuCommand(command);
                    }
				}
                catch (FileNotFoundException) { }
                catch (DirectoryNotFoundException) { }
			}
			m_ShellBrowser.RenameItemSelected -= new EventHandler(RenameListViewItem);
			// Only a successful command raises the operation event. Paste reports the first
			// selected item's path as its target.
			if (result)
			{
                object retStr = null;
                if (ShellCommand.IsPaste(command))
					retStr = SelectedItems[0].FullPath;
			    OnOperationForShellCommand(command, stringCollection, retStr as string);
			}
			return result;
		}

        /// <summary>
        /// Fills the browser with the paths of selected items whose ItemIdList is valid and reports
        /// whether any were added.
        /// </summary>
        protected bool PrepareMultiObjects(ShellBrowser pShellBrowser)
        {
            pShellBrowser.MultiObjects.Clear();
            foreach (LIST_ITEM item in SelectedItems)
            {
                if (!item.AbsoluteItemIdList.IsInvalid)
                    pShellBrowser.MultiObjects.Add(GetFullPath(item));
            }
            return pShellBrowser.MultiObjects.Count > 0;
        }

        /// <summary>
		/// Removes an item from the list of items.
		/// Searches for an item with the filename = p_Filename.
		/// The filename needs to be passed in its full qualified version.
		/// If "AllowDuplicates" is set to true, this method is extremely slow because of
		/// the sequential search that is performed on the list.
		/// </summary>
		/// <param name="p_Filename">The full path of the item to remove.</param>
		/// <returns>A reference to the FileListItem previously removed.</returns>
		public LIST_ITEM Remove(string p_Filename)
		{
            // Returns null when the path is not listed.
            if (!AllowDuplicates)
            {
                LIST_ITEM item;
                return m_ItemsDictionary.TryGetValue(p_Filename, out item)? Remove(item): null;
            }
		    return Remove(ReturnItemInList(p_Filename));
		}

		/// <summary>
		/// Removes the given item and raises RemoveItem and then ItemListChanged. Returns null for
		/// null input, or when its path is not listed or not in the dictionary.
		/// </summary>
		protected LIST_ITEM Remove(LIST_ITEM p_Item)
		{
		    if (p_Item == null) return null;
		    bool flag;
            if (AllowDuplicates)
                flag = IsItemInList(p_Item.FullPath);
            else
                flag = m_ItemsDictionary.Remove(p_Item.Path);
            
            if (flag)
            {
                var item = p_Item;
                Items.Remove(p_Item);
                OnRemoveItem(new RemoveFileItemEventArgs(item));
                OnItemListChanged();
                return item;
			}
			return null;
		}
		/// <summary>
		/// Items of any other type are ignored.
		/// </summary>
		protected internal override void RemoveItemFromList(ShellListBaseItem item)
		{
		    if (item is LIST_ITEM)
				Remove((LIST_ITEM)item);
		}

		[Category("ShellBrowser")]
		[Description("This event is fired if a file is to be added to the listview. It is possible to prevent adding the file by setting the CanAdd flag in the AddItemEventArgs to false.")]
		public event EventHandler<AddFileItemEventArgs> AddItem;

		[Category("ShellBrowser")]
		[Description("This event is issued if a file is removed from the listview.")]
		public event EventHandler<RemoveFileItemEventArgs> RemoveItem;

		[Category("ShellBrowser")]
		[Description("This event occurs if the FileList is cleared by calling the clear() method.")]
		public event EventHandler<EventArgs> ClearItems;

		[Category("ShellBrowser")]
		[Description("This event occurs if the FileList changed, ie. an item was removed, added or the list is cleared.")]
		public event EventHandler<EventArgs> ItemListChanged;

		/// <summary>
		/// Raised after adds, removes and Clear, once per batch for AddStrings.
		/// </summary>
		protected void OnItemListChanged()
		{
			if (ItemListChanged != null)
				ItemListChanged(this, new EventArgs());
		}

		private void OnClearItems()
		{
			if (ClearItems != null)
				ClearItems(this, new EventArgs());
		}

		protected virtual void OnAddItem(AddFileItemEventArgs p_EventArgs)
		{
			if (AddItem != null)
				AddItem(this, p_EventArgs);
		}

		private void OnRemoveItem(RemoveFileItemEventArgs e)
		{
			if (RemoveItem != null)
				RemoveItem(this, e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// Handled starts as true. Cases that do not use the key set it back to false and pass the
		/// key to the base. Unmodified A, C, V, F2 and Return stay handled, so the base never sees
		/// them.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			e.Handled = true;
		    switch (e.KeyCode)
			{
			    case Keys.Return:
				{
				    // Alt+Enter opens Properties; Enter alone runs the default verb.
				    if (e.Alt)
				    {
				        InvokeContextMenuCommand("properties");
				    }
				    else
				    {
				        InvokeContextMenuCommand("default");
				    }
				    break;
				}
			    case Keys.Delete:
				{
				    // In read-only mode, Delete only takes the selected items out of the list;
				    // nothing on disk is touched.
				    if (!ReadOnly)
				    {
				        InvokeContextMenuCommand("delete");
				    }
				    else
				    {
				        foreach(LIST_ITEM item in SelectedItems)
				        {
                            Items.Remove(item);
				        }
				    }
				    break;
				}
			    case Keys.A:
				{
				    if (e.Control)
				    {
				        SelectAll();
				    }

				    break;
				}
			    case Keys.C:
				{
				    if (e.Control)
				    {
				        InvokeContextMenuCommand("copy");
				    }

				    break;
				}
			    case Keys.V:
				{
				    if (e.Control)
				    {
				        InvokeContextMenuCommand("paste");
				    }

				    break;
				}
			    case Keys.X:
				{
				    if (e.Control)
				    {
				        InvokeContextMenuCommand("cut");
				    }
				    else
				    {
				        e.Handled = false;
				    }

				    break;
				}
			    case Keys.F2:
				{
				    if (LabelEdit)
				    {
				        InvokeContextMenuCommand("rename");
				    }

				    break;
				}
			    // F5 rebuilds this control when it is enabled, and the connector refreshes the
			    // linked controls.
			    case Keys.F5:
				{
				    if (Enabled)
				    {
				        FullRefresh();
				    }

				    if (ShellControlConnector != null)
				    {
				        ShellControlConnector.FullRefreshControls(this);
				    }

				    break;
				}
			    // Shift+F10 shows the shell context menu, else the assigned ContextMenuStrip at
			    // the mouse position, else falls back to the base.
			    case Keys.F10: 
			        {
			            e.Handled = true;
                        if (e.Shift && ShowContextMenu)
				        {
				            if (ShellContextMenu)
				            {
				                DisplayContextMenu();
				            }
				            else if (ContextMenuStrip != null)
				            {
				                ContextMenuStrip.Show(MousePosition);
				            }
				            else
				            {
				                base.OnKeyDown(e);
				            }
				        }
			            else
                        {
                            e.Handled = false;
                            base.OnKeyDown(e);
                        }
				        break;
                    }
			    default:
			        {
				        e.Handled = false;
				        base.OnKeyDown(e);
				        break;
			        }
			}
		}

		/// <summary>
		/// Starts a shell drag of the selection. Allowed effects start as copy, move, link and
		/// scroll, and are narrowed to those every selected item allows. An exception while asking
		/// any item ends the drag without starting it.
		/// </summary>
		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			if (!ShellDragDrop)
			{
			    base.OnItemDrag(e);
			    return;
			}
            if (!AllowDrag)
                return;
            if (SelectedItems.Count == 0)
            {
                return;
            }

			DragDropEffects effects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll;
			m_ShellBrowser.MultiObjects.Clear();
			foreach (LIST_ITEM item in SelectedItems)
			{
                if (!CheckIfExists || PathCollection.FileOrFolderExists(item.FullPath))
                {
                    try
                    {
                        m_ShellBrowser.ObjectName = item.FullPath;
                        effects &= m_ShellBrowser.GetDragEffects();
                    }
                    catch (Exception)
                    {
			    		return;
                    }
				}
			}
            int res = 0;
            try
            {
                // The data object comes from GetUIObject; if none can be made, no drag begins.
                m_DraggedDataObject = GetUIObject(ShellApi.IID_IDataObject) as System.Runtime.InteropServices.ComTypes.IDataObject;
                if (m_DraggedDataObject == null)
                    return;

                base.OnItemDrag(e);

                // Vista and later use SHDoDragDrop; older systems use the WinForms DoDragDrop.
                if (ShellBrowser.IsVistaOrLater)
                    ShellApi.NativeMethods.SHDoDragDrop(Handle, m_DraggedDataObject, null, (int) effects, out res);
                else
                    res = (int) DoDragDrop(m_DraggedDataObject, effects);
            }
            finally
            {
                // The drop result becomes a ShellOperation. For example, a result of Move gives
                // Drag, Move and Remove, because the source files went away. Shared state is
                // cleared afterwards even on failure.
                DragDropEffects dropResult = (DragDropEffects) res;
                if (dropResult != DragDropEffects.None)
                {
                    ShellOperation operation = ShellOperation.Drag;
                    if ((dropResult & DragDropEffects.Copy) != 0)
                        operation |= ShellOperation.Copy;
                    if ((dropResult & DragDropEffects.Move) != 0)
                        operation |= ShellOperation.Move | ShellOperation.Remove;
                    OnOperation(operation, new DataObject(m_DraggedDataObject).GetFileDropList(), null);
                }
                m_ShellBrowser.MultiObjects.Clear();
                m_DraggedDataObject = null;
            }
		}

		/// <summary>
		/// Drops offer Link, because dropped paths are added to the list as references, not copied.
		/// When background drops are off, no effect is offered.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs drgevent)
		{
            if (DesignMode)
                return;
            if (!ShellDragDrop)
			{
                base.OnDragEnter(drgevent);
                return;
            }
            if (!AllowDropToTheBackground)
            {
                drgevent.Effect = DragDropEffects.None;
                base.OnDragEnter(drgevent);
                return;
            }
            drgevent.Effect = DragDropEffects.Link;
            base.OnDragEnter(drgevent);
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
            if (DesignMode)
                return;
			if (!ShellDragDrop)
			{
                base.OnDragOver(drgevent);
                return;
            }
            if (!AllowDropToTheBackground)
            {
                drgevent.Effect = DragDropEffects.None;
            }
		    base.OnDragOver(drgevent);
		}

		/// <summary>
		/// Collects the dropped file paths and raises BeforeShellDrop, which can cancel the drop.
		/// The paths are then added through AddStrings with no lookup first, so duplicates are held
		/// back only by the dictionary while AllowDuplicates is false.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs drgevent)
		{
            if (DesignMode)
                return;
            if (!ShellDragDrop)
			{
                base.OnDragDrop(drgevent);
                return;
            }

            m_DroppedDataObject = drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject;
            PathCollection strs = new PathCollection();
			((PathCollection)strs).AllowDuplicates = true;
			((PathCollection)strs).Add(drgevent.Data.GetData(DataFormats.FileDrop) as string[]);
			BeforeShellDropEventArgs beforeShellDropEventArgs = new BeforeShellDropEventArgs(null, (PathCollection)strs, drgevent.Data);
			OnBeforeShellDrop(beforeShellDropEventArgs);
			if (!beforeShellDropEventArgs.ExecuteShellDrop)
			{
                return;
            }

            var copyArray = new string[((PathCollection)strs).Count];
			((PathCollection)strs).CopyTo(copyArray, 0);
			AddStrings(copyArray);
            base.OnDragDrop(drgevent);
		}

		/// <summary>
		/// Clears any drop-target highlight left on an item when the drag leaves the control.
		/// </summary>
		protected override void OnDragLeave(EventArgs e)
		{
            if (DesignMode)
                return;
            if (!ShellDragDrop)
			{
                base.OnDragLeave(e);
                return;
            }

		    if (DropItem != null)
                ((IDropTarget)DropItem).IsDropTarget = false;
		    DropItem = null;

			base.OnDragLeave(e);
        }

		/// <summary>
		/// m_IsRefreshing blocks re-entry, since Clear and AddStrings raise events whose handlers
		/// could call back in. Change notifications are off during the rebuild. The paths are
		/// copied before Clear empties the list, then added again, so any item details are rebuilt.
		/// </summary>
		public override void FullRefresh()
		{
			if (!Enabled || IsInitializing || m_IsRefreshing)
				return;

            ShellChangeNotifier.Enabled = false;
			m_IsRefreshing = true;
            Reset();

            string[] items;
            BeginUpdate();
		    try
		    {
		        InitColumns();

		        items = new string[Items.Count];
		        for (int i = 0; i < Items.Count; i++)
		            items[i] = Items[i].Path;

		        Clear();

		        AddStrings(items);
		        UpdateColumnBitmaps();
		    }
		    finally
		    {
		        EndUpdate();
		        m_IsRefreshing = false;
		        Invalidate();
		        // Notifications come back on only when AutomaticRefresh is set and the control is
		        // not in the designer.
		        ShellChangeNotifier.Enabled = AutomaticRefresh && !DesignMode;
		    }
		}

		/// <summary>
		/// Repaints and re-syncs each item's check state without rebuilding the list.
		/// </summary>
		public override void SmartRefresh()
		{
			Invalidate();
			foreach (IShellItem item in Items)
				((ShellListBaseItem)item).RefreshCheckState();
		}

	}
}
