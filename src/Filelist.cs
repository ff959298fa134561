using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// Display a filelist including all the relevant file information.
    /// Use the filelist, if you want to search for files or folders within a specific path,
    /// use for selecting of files or folders,
    /// or just to display several files residing in different folders and/or be able to use drag&amp;drop operations
    /// with the files.
    /// </summary>
    [ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexFileList16.gif"), 
    Description("Use the Filelist if you want to search for files or folders within a specific path. You can also display several files residing in different folders, and allow the user to use drag&drop operations to manage the files.")]
    [ToolboxItem( true )]
    public class FileList : CustomFileList<FileListItem>,
        IFileMatcher
    {
        #region Properties

        /// <summary>
        /// Gets or sets how items are displayed in the ShellListView control.
        /// </summary>
        /// <value>The view state.</value>
        [Browsable(true), Description("Gets or sets how items are displayed in the ShellListView control."),
        Category("ShellBrowser"),
        DefaultValue( ViewState.Details )]
        public new  ViewState ViewState
        {
            get
            {
                return base.ViewState;
            }
            set 
            {
                if( base.ViewState != value )
                {
                    base.ViewState = value;
                    // Item details are reset whenever the view changes; setting the current view
                    // again does nothing.
                    ResetItemDetails();
                }
            }
        }

        /// <summary>
        /// Gets or sets the search options
        /// </summary>
        /// <value>The search options.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        Category("ShellBrowser"),
        Description("The SearchOptions are used to set different options before calling the Search method.")]
        public SearchOptions SearchOptions
        {
            get
            {
                return m_SearchOptions;
            }
            set
            {
                if(value == null)
                {
                    // A null value is rejected, so m_SearchOptions is never null after
                    // construction.
                    throw new ArgumentNullException("value", "SearchOptions cannot be null");
                }
                m_SearchOptions = value;
            }
        }

        /// <summary>
        /// Indicates whether a size detail should be calculated for folder entries.
        /// <note>Not supported anymore.</note>
        /// </summary>
        [Obsolete( "Not supported anymore." ), Browsable(false), 
        Description("Attribute is deprecated."),
        DefaultValue(false)]
        public bool CountFolders
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns the amount of items in the FileList.
        /// </summary>
        [Category("ShellBrowser"), Description("This property returns the number of files in the FileList. If the FileList contains folders the files in those particular folders are also counted.")]
        public int TotalFileCount
        {
            get
            {
                // This counts the items in the list, folders included.
                return Items.Count;
            }
        }

        /// <summary>
        /// Returns the total size of all items in the FileList.
        /// </summary>
        [Category("ShellBrowser"), Description("This property returns the size of all files in the FileList. If the FileList contains folders, the foldersize is determined recursively.")]
        public long TotalFileSize
        {
            get
            {
                long l_Size = 0;
                // All items are summed as they are, folders included.
                foreach( FileListItem l_Item in Items )
                {
                    l_Size += l_Item.FileSize;
                }
                return l_Size;
            }
        }
        /// <summary>
        /// Gets the column index of the "In Folder"
        /// Column.
        /// </summary>
        [Browsable(false)]
        public long InFolderColumnIndex
        {
            get
            {
                return m_ParentFolderColumnIndex;
            }
        }

        /// <summary>
        /// Tile view shows item details only when there are columns besides the name.
        /// </summary>
        internal bool ShowTileDetails
        {
            get
            {
                return Columns.Count > 1;
            }
        }

        #endregion

        #region Member variables

        private SearchOptions m_SearchOptions;
        private int m_ParentFolderColumnIndex;
        private IShellFolder m_DesktopFolder;
        private FileSearcher m_SearcherThread;
        private bool m_ColumnsInitialized;
        private EventHandler<SearchExceptionEventArgs> m_SearchException;
        private EventHandler<EventArgs> m_FinishHandler;
        private EventHandler<SearchCompletedEventArgs> m_SearchCompleted;
        private EventHandler<SearchProgressChangedEventArgs> m_SearchProgressChanged;
        private EventHandler<FileMatchEventArgs> m_FileMatches;
        private bool m_InColumnsInitializing;
        private bool m_InEditingMode;
        private int m_MaxFolderSearchNotificationSize = 10000;

        #endregion

        #region Search results

        /// <summary>
        /// Updates the FileList from the result of a FileSearcher.
        /// </summary>
        /// <param name="p_Dequeue">The last queue of results</param>
        internal List<FileListItem> UpdateFromDequeue(IEnumerable<FileSearcher.FoundItem> p_Dequeue)
        {
            List<FileListItem> l_FileListItems = new List<FileListItem>();

            foreach( FileSearcher.FoundItem l_Item in p_Dequeue )
            {
                // Found items are collected in a temporary list first and then added in one
                // AddRange, so OnItemListChanged fires once per batch instead of once per file.
                FileListItem l_NewItem = AddPathToTempList(l_Item.Path, null, false, false, l_FileListItems);
                l_NewItem.IsFolder = l_Item.IsFolder;
                l_NewItem.FileSize = l_Item.FileSize;
            }
            // The returned list holds only the items from this batch, not the whole contents of
            // the list.
            Items.AddRange(l_FileListItems.ToArray());
            OnItemListChanged();
            return l_FileListItems;
        }

        #endregion

        #region Member methods
        /// <summary>
        /// Provides the type of the collection of selected items.
        /// </summary>
        /// <returns></returns>
        protected override Type GetSelectedItemCollectionType()
        {
            return typeof( ShellListViewSelectedItemCollection<FileListItem> );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileList"/> class.
        /// </summary>
        public FileList()
            : base()
        {
            // The parent folder column starts at index 1, matching the position used for it when
            // columns are created and shown.
            m_ParentFolderColumnIndex = 1;
            m_DesktopFolder = ShellApi.Desktop;
            //Initialize Search stuff
            this.SearchOptions = new SearchOptions();

            this.HeaderRightClick += new SystemListView.HeaderRightClickHandler(DisplayHeaderContextMenu);
            this.ShellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>(OnShellChangeNotifier_Change);

            // Configure Change notifier
            this.ShellChangeNotifier.EventFilter = NotificationEvents.FileChange | NotificationEvents.FileCreate | NotificationEvents.FileDelete |
               NotificationEvents.FileRename | NotificationEvents.DriveAdd | NotificationEvents.DriveRemove | NotificationEvents.ShellDriveAdd |
               NotificationEvents.FolderCreate | NotificationEvents.FolderDelete | NotificationEvents.FolderRename | NotificationEvents.FolderUpdate;

            this.AutomaticRefresh = true;
            this.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(HandleItemSelectionChanged);
            // m_Initialized is set last, after all handlers and the notifier are configured.
            this.m_Initialized = true;
        }
        /// <summary>
        /// Raises the SelectedFileChanged event.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="args">The event data.</param>
        internal override void HandleItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs args)
        {
            base.HandleItemSelectionChanged(sender, args);
            // Without a connector there is no one to notify about the selection.
            if( ShellControlConnector == null ) return;
            if (this.SelectedItems.Count == 0 )
            {
                // An empty selection is reported to the connector as null.
                ShellControlConnector.SelectedFileChanged(this, null);
                return;
            }

            // Selecting several items sends no notification, so the connector keeps the last
            // single selection.
            if( this.SelectedItems.Count > 1 )
            {
                return;
            }

            ListViewItem l_Item = this.SelectedItems[0];
            // An item without a valid absolute id list sends no notification.
            if( ! (l_Item as ShellListBaseItem).AbsoluteItemIdList.IsInvalid )
                ShellControlConnector.SelectedFileChanged( this, (l_Item as ShellListBaseItem).AbsoluteItemIdList );
        }
        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="ShellListView"/> and optionally
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Cancel a running search
            if (m_SearcherThread != null)
            {
                m_SearcherThread.Cancel();
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// Compare two LIST_ITEM objects with their ItemIdList with each other.
        /// User added columns will be compared by the Text property of the ShellListItems.
        /// </summary>
        /// <param name="x">A list item will be compared to another one.</param>
        /// <param name="y"></param>
        /// <returns>The result of the comparison.</returns>
        [Description("Compare two LIST_ITEM objects with their ItemIdList with each other. User added columns will be compared by the Text property of the ShellListItems.")]
        public override int Compare(object x, object y)
        {
            int l_RetVal = 0;  // Result of the comparison

            // Watch the sort direction
            int l_Modifier;

            if (this.Sorting == System.Windows.Forms.SortOrder.Ascending)
                l_Modifier = 1;
            else
                l_Modifier = -1;

            FileListItem l_ItemX, l_ItemY;

            int l_ColumnIndex = SortColumn;
            // A sort column outside the current column range, or items that are not FileListItems,
            // compare as equal and leave the order unchanged.
            if (l_ColumnIndex < 0)
                return 0;
            if ( l_ColumnIndex > this.Columns.Count-1)
                return 0;
            // Get the two items to compare.
            l_ItemX = x as FileListItem;
            l_ItemY = y as FileListItem;
            if( ! (l_ItemX is FileListItem) )
                return 0;
            if( ! (l_ItemY is FileListItem) )
                return 0;

            // Sorting by parent folder compares folders first, then puts folders above files, then
            // compares full paths. The folder-before-file step ignores l_Modifier, so folders stay
            // on top in both ascending and descending order.
            if( SortColumnShellID.Equals( SHCOLUMNID.ShellColumnParentFolder ) )
            {
                l_RetVal = l_Modifier * String.Compare( l_ItemX.ParentPath, l_ItemY.ParentPath, System.StringComparison.OrdinalIgnoreCase );
                if( l_RetVal != 0 )
                    return l_RetVal;

                // Folders should always be sorted over files.
                if( l_ItemX.IsFolder ^ l_ItemY.IsFolder )
                {
                    if( l_ItemX.IsFolder )
                        return -1;
                    else
                        return 1;
                }

                l_RetVal = l_Modifier * String.Compare( l_ItemX.Path, l_ItemY.Path, System.StringComparison.OrdinalIgnoreCase );
                return l_RetVal;
            }

            // Sorting by name puts folders above files in both directions, and only the file name
            // part of the path is compared, case-insensitively.
            if( SortColumnShellID.Equals( SHCOLUMNID.ShellColumnName ) )
            {
                // Folders should always be sorted over files.
                if( l_ItemX.IsFolder ^ l_ItemY.IsFolder )
                {
                    if( l_ItemX.IsFolder )
                        return -1;
                    else
                        return 1;
                }
                return (l_Modifier * String.Compare( RenneBex.IO.Path.GetFileName(l_ItemX.Path), RenneBex.IO.Path.GetFileName(l_ItemY.Path), System.StringComparison.OrdinalIgnoreCase ));
            }

            // Only sort by size if we sort by size column and both sizes are known
            if( SortColumnShellID.Equals( SHCOLUMNID.ShellColumnSize ) && l_ItemX.FileSize >= 0 && l_ItemY.FileSize >= 0 )
            {
                l_RetVal = l_ItemX.FileSize.CompareTo(l_ItemY.FileSize);
                if( l_RetVal != 0 )
                    return l_Modifier * l_RetVal;

                // Folders should always be sorted over files.
                if( l_ItemX.IsFolder ^ l_ItemY.IsFolder )
                {
                    if( l_ItemX.IsFolder )
                        return -1;
                    else
                        return 1;
                }

                // Equal sizes between two files, or between two folders, are ordered by full path
                // so the order is stable for items with the same size.
                l_RetVal = String.Compare( l_ItemX.Path, l_ItemY.Path, System.StringComparison.OrdinalIgnoreCase );
                return l_Modifier * l_RetVal;
            }

            // Both type columns are ordered by the shell's type name for the extension, with
            // folders given their own type text.
            if( SortColumnShellID.Equals( SHCOLUMNID.ShellColumnElementType ) || SortColumnShellID.Equals( SHCOLUMNID.ShellColumnType ) )
            {
                return l_Modifier * String.Compare( SystemImageListHelper.GetFileType( RenneBex.IO.Path.GetExtension( l_ItemX.Path ), l_ItemX.IsFolder ),
                                                    SystemImageListHelper.GetFileType( RenneBex.IO.Path.GetExtension( l_ItemY.Path ), l_ItemY.IsFolder ) );
            }

                #region ShellBrowser
                // On Vista or later, shell columns are compared through their variant values;
                // custom columns always go to CustomCompare.
                if( ShellBrowser.IsVistaOrLater )
                {
                    // Shell columns are compared via their variant values.
                    if( !IsCustomColumn(l_ColumnIndex) )
                    {
                        object l_Object1 = l_ItemX.GetVariantValue(SortColumnShellID, true);
                        object l_Object2 = l_ItemY.GetVariantValue(SortColumnShellID, true);
                        return ( l_Modifier * ShellApi.NativeMethods.VariantCompare( ref l_Object1, ref l_Object2 ) );
                    }
                }

                // PrepareSort is only called when both items have a valid item id list; otherwise
                // CustomCompare is still called with the items as they are.
                if( !l_ItemX.AbsoluteItemIdList.IsInvalid && !l_ItemY.AbsoluteItemIdList.IsInvalid )
                {
                    l_ItemX.RefreshDetailsIfRequired();
                    l_ItemY.RefreshDetailsIfRequired();
                }
                return CustomCompare(l_ItemX, l_ItemY, l_Modifier);
                #endregion
        }

        /// <summary>
        /// Add a new file for the file list
        /// </summary>
        /// <param name="pPath">Add a new file to the file list</param>
        /// <param name="pChecked">Determines whether the entry is checked (if the list has checkboxes)</param>
        /// <returns>Returns a link object that represents the newly added file </returns>
        public FileListItem Add(string pPath, bool pChecked)
        {
            FileListItem l_NewItem = Add(pPath, pChecked, false);
            if (ShellControlConnector != null)
            {
                if (CheckBoxes)
                {
                    // With checkboxes, the connector is told about the new path through
                    // CheckBoxHit.
                    CheckBoxHit(l_NewItem.Path);
                }
            }
            return l_NewItem;
        }

        /// <summary>
        /// Overrides the processing of the OnDrawItem method.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrawItem(System.Windows.Forms.DrawListViewItemEventArgs e)
        {
            // Every item is drawn by the default list view painting.
            e.DrawDefault = true;
            base.OnDrawItem(e);
            // Will get default processing
        }

        /// <summary>
        /// Perform a search at a specific directory, listing the found files in the FileList
        /// </summary>
        /// <param name="pPath">The path to search in.</param>
        public void Search(string pPath)
        {
            this.Search(pPath, false);
        }

        /// <summary>
        /// Perform a search at a specific directory, listing the found files in the FileList
        /// </summary>
        /// <param name="pPath">The path to search in.</param>
        /// <param name="pEstimate">Determines whether the exact number of files to be searched shall be estimated</param>
        public void Search(string pPath, bool pEstimate)
        {
            // A single path that does not exist always throws here, unlike the array overloads,
            // which skip it by default.
            if (!RenneBex.IO.Directory.Exists(pPath))
            {
                throw new ArgumentException( "No valid, existing directory passed as p_Path parameter");
            }
            string[] pPaths = new string[]{pPath};
            this.Search(pPaths, pEstimate);
        }
        
        /// <summary>
        /// Perform a search at a specific directory, listing the found files in the FileList
        /// </summary>
        /// <param name="pPaths">The List of folder to be searched at.</param>
        public void Search(string[] pPaths)
        {
            Search(pPaths, false);
        }

        /// <summary>
        /// Perform a search at a specific directory, listing the found files in the FileList
        /// </summary>
        /// <param name="pPaths">The List of folder to be searched at.</param>
        /// <param name="pEstimate">Determines whether the exact number of files to be searched shall be estimated</param>
        public void Search(string[] pPaths, bool pEstimate)
        {
            Search(pPaths, pEstimate, false);
        }

        /// <summary>
        /// Perform a search at a specific directory, listing the found files in the FileList
        /// </summary>
        /// <param name="pPaths">The List of folder to be searched at.</param>
        /// <param name="pEstimate">Determines whether the exact number of files to be searched shall be estimated</param>
        /// <param name="pThrowExceptionOnInvalidPath">Determines whether an exception shall be thrown in case of invalid search paths. 
        /// If false the search is continued on the next valid path.</param>
        public void Search(string[] pPaths, bool pEstimate, bool pThrowExceptionOnInvalidPath)
        {
            // If not all specified paths exist check for detailed exception or continue only on existing paths.
            List<string> l_Paths = new List<string>();
            foreach (string l_Path in pPaths)
            {
                if (RenneBex.IO.Directory.Exists(l_Path))
                {
                    l_Paths.Add(l_Path);
                }
                else
                {
                    if (pThrowExceptionOnInvalidPath)
                    {
                        throw new ArgumentException("No valid, existing directory passed as p_Paths parameter");
                    }
                }
            }
            // Paths that do not exist are dropped without notice unless
            // pThrowExceptionOnInvalidPath is true, so the search may run over fewer paths than
            // given, or over none.
            pPaths = l_Paths.ToArray();

            // Clear existing list
            ShellChangeNotifier.Directories.Clear();
            foreach( string l_Path in pPaths )
            {
                ShellChangeNotifier.Directories.Add( l_Path );
            }
            // Subfolders are watched only when the search itself is recursive, so notifications
            // cover the same range as the search.
            ShellChangeNotifier.Recursive = SearchOptions.RecursiveSearch;
            ShellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>(OnShellChangeNotifier_Change);

            // Create the background worker
            System.ComponentModel.BackgroundWorker l_Worker = new System.ComponentModel.BackgroundWorker();
            // Progress and completion are raised on the BackgroundWorker, which marshals these
            // events back to the thread that created it when that thread has a synchronization
            // context.
            l_Worker.WorkerReportsProgress = true;
            l_Worker.WorkerSupportsCancellation = true;
            l_Worker.ProgressChanged += new ProgressChangedEventHandler(OnSearchProgressChanged);
            l_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnSearchProcessCompleted);

            // Initialize the searcher thread
            m_SearcherThread = new FileSearcher(this.m_SearchOptions, pPaths, l_Worker, this, ( pEstimate ?
                FileSearcher.EstimationOption.PerformExactEstimation : FileSearcher.EstimationOption.ReturnImmediately));
            // Add method to handle SearchException from worker thread notification.
            m_SearcherThread.SearchExceptionOccurred += new EventHandler<SearchExceptionEventArgs>(m_SearcherThread_SearchExceptionOccurred);

            // The search runs in the background and Search returns before any result is added;
            // results arrive through OnSearchProgressChanged and OnSearchProcessCompleted.
            m_SearcherThread.Start(); // Initialize a worker thread for searching
        }

        /// <summary>
        /// Passes an exception of the searcher thread on to the SearchExceptionOccurred event.
        /// </summary>
        void m_SearcherThread_SearchExceptionOccurred(object sender, SearchExceptionEventArgs e)
        {
            // Exceptions from the searcher are passed on only when a handler is registered;
            // otherwise nothing happens here.
            if (m_SearchException == null) return;
            m_SearchException(sender, e);
        }

        /// <summary>
        /// Marks the list as being in editing mode.
        /// </summary>
        protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
        {
            m_InEditingMode = true;
            base.OnBeforeLabelEdit(e);
        }
        /// <summary>
        /// Marks the list as no longer being in editing mode.
        /// </summary>
        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            m_InEditingMode = false;
            base.OnAfterLabelEdit(e);
        }
        /// <summary>
        /// Handles the ShellChangeNotify event
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="args">The <see cref="ChangeNotificationEventArgs"/> instance containing the event data.</param>
        internal void OnShellChangeNotifier_Change(object sender, ChangeNotificationEventArgs args)
        {
            // While a label is being edited, no item is removed or added, so the item under edit
            // stays in place until OnAfterLabelEdit clears the flag.
            if( m_InEditingMode ) return;
            // Change notifications are ignored once the list holds
            // m_MaxFolderSearchNotificationSize items or more, so a very large result list is
            // never rechecked item by item on every folder change.
            if( Items.Count >= m_MaxFolderSearchNotificationSize ) return;

            // Folder changes are of no interest if only files are listed.
            if( (args.Event & (NotificationEvents.FolderCreate | NotificationEvents.FolderDelete | NotificationEvents.FolderRename)) != 0
                && m_SearchOptions.FilesOnly )
                return;

            switch (args.Event)
            {
                case NotificationEvents.FileDelete:
                case NotificationEvents.FolderDelete:
                    Remove( args.Path1 );
                    break;

                case NotificationEvents.FileRename:
                case NotificationEvents.FolderRename:
                    // A renamed item is removed and added again under its new name if it still matches.
                    if( Remove( args.Path1 ) == null ) return;
                    // The new name is run through the same FileMatches check as a searched file,
                    // so a rename that takes a file outside the search criteria drops it from the
                    // list.
                    if (!((IFileMatcher)this).FileMatches(m_SearchOptions, args.Path2)) return;
                    Add( args.Path2 );
                    break;

                case NotificationEvents.FolderUpdate:
                    foreach( FileListItem l_Item in Items )
                    {
                        // PathCheckPending keeps an item from being queued a second time while an
                        // earlier existence check for it is still outstanding.
                        if( l_Item.ExistenceCheckPending ) continue;
                        // Only items at or below the updated folder are rechecked; the check
                        // itself runs on the shared worker pool rather than on the UI thread.
                        if(!PathCollection.IsSubPathOf( args.Path1, l_Item.FullPath ) ) continue;
                        l_Item.ExistenceCheckPending = true;
                        WorkerThreadPool.Instance.AddWorkItem( new CysarenPathExistsWorkItem( l_Item, this, WorkerTag) );
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Cancel the search thread, if it exists.
        /// </summary>
        public void SearchCancel()
        {
            // Calling this before any search has started does nothing.
            if( m_SearcherThread == null ) return;
            m_SearcherThread.Cancel();
        }

        /// <summary>
        /// If the thread for this FileList finished,
        /// this intermediate method is called from the worker thread by invoking.
        /// This method then fires the FinishHandler.
        /// </summary>
        internal void OnUpdateFinished()
        {
            // SizeOrCountRefreshed is only raised here, when the worker thread reports that it has
            // finished.
            if( m_FinishHandler == null ) return;
            m_FinishHandler( this, new System.EventArgs() );
        }

        /// <summary>
        /// The search has progressed.
        /// Takes over the found files and invokes the SearchProgressChanged Event.
        /// </summary>
        /// <param name="a">Sender Object</param>
        /// <param name="b">Arguments</param>
        internal void OnSearchProgressChanged(object a, System.ComponentModel.ProgressChangedEventArgs b)
        {
            SearchProgressChangedEventArgs l_SearchProgressChangedEventArgs = b.UserState as SearchProgressChangedEventArgs;

            // Items are only taken from the searcher's queue when the progress report carries
            // matches; the progress event is raised in either case.
            if (l_SearchProgressChangedEventArgs.MatchCount > 0)
            {
                // Update the List Control
                BeginUpdate();
                m_SearcherThread.DequeueAllFilesAvailableTo(this);
                EndUpdate();
            }
            
            // Fire the custom search process changed event so that the progress changed event can be propagated
            // to the user
            OnSearchProgressChanged(l_SearchProgressChangedEventArgs);
        }

        /// <summary>
        /// Search Task is finished either completely or cancelled.
        /// Invoke SearchCompleted Event.
        /// </summary>
        /// <param name="a">Sender Object</param>
        /// <param name="b">Arguments</param>
        internal void OnSearchProcessCompleted(object a, System.ComponentModel.RunWorkerCompletedEventArgs b)
        {
            SearchCompletedEventArgs l_EventArgs = null;
            // Now, display the results.
            if (b.Error != null)
            {
                l_EventArgs = new SearchCompletedEventArgs(b.Error);
            }
            else if (b.Cancelled)
            {
                l_EventArgs = new SearchCompletedEventArgs(b.Cancelled);
                // A cancelled search discards the results still queued instead of adding them to
                // the list.
                m_SearcherThread.ClearQueueOfFoundFiles();
            }
            else
            {
                // Init with all existing found matches.
                m_SearcherThread.DequeueAllFilesAvailableTo(this);
                l_EventArgs = new SearchCompletedEventArgs();
            }
            OnSearchCompleted(l_EventArgs);
        }

        /// <summary>
        /// Indicates whether a file matches a set of constraints. the set of constraints have to be provided by
        /// the search options.
        /// </summary>
        /// <param name="p_SearchOptions">The SearchOptions object that provides the search criteria</param>
        /// <param name="filename">The filename of the file to be analyzed</param>
        /// <returns></returns>
        public virtual bool FileMatches(SearchOptions p_SearchOptions, string filename)
        {
            if (p_SearchOptions == null) throw new ArgumentNullException("p_SearchOptions");

            bool l_FileMatches = true;
            // Analyze file
            try
            {
                // When find data is available, attributes and times are read from it without
                // touching the file system; otherwise the three times are read from the file on
                // disk.
                if (p_SearchOptions.CurrentItem.HasValue)
                {
                    WIN32_FIND_DATA l_Data = p_SearchOptions.CurrentItem.Value;
                    bool l_IsFolder = (l_Data.dwFileAttributes & FileAttributes.Directory) > 0;
                    bool l_IsHidden = (l_Data.dwFileAttributes & FileAttributes.Hidden) > 0;
                    long l_Size = (long)l_Data.nFileSizeHigh << 32 | l_Data.nFileSizeLow;

                    //Should we exclude folders from the list?
                    if (p_SearchOptions.FilesOnly && l_IsFolder)
                    {
                        l_FileMatches = false;
                    }
                    //Should we exclude hidden files and folders from the list?
                    else if (!p_SearchOptions.IncludeHidden && l_IsHidden)
                    {
                        l_FileMatches = false;
                    }
                    // Files outside MinFileSize..MaxFileSize (zero: no upper limit) are left out.
                    else if (!l_IsFolder && (l_Size < p_SearchOptions.MinFileSize
                        || l_Size > (p_SearchOptions.MaxFileSize == 0 ? long.MaxValue : p_SearchOptions.MaxFileSize)))
                    {
                        l_FileMatches = false;
                    }
                    else
                    {
                        // Check attributes.
                        if (p_SearchOptions.CreationInterval != null)
                        {
                            DateTime l_FTC = ShellApi.FiletimeToDateTime(l_Data.ftCreationTime);
                            l_FileMatches = p_SearchOptions.CreationInterval.IsInInterval(l_FTC);
                        }

                        if (l_FileMatches)
                        {
                            if (p_SearchOptions.AccessInterval != null)
                            {
                                DateTime l_FTLA = ShellApi.FiletimeToDateTime(l_Data.ftLastAccessTime);
                                l_FileMatches = p_SearchOptions.AccessInterval.IsInInterval(l_FTLA);
                            }

                            if (l_FileMatches)
                            {
                                if (p_SearchOptions.LastWriteInterval != null)
                                {
                                    DateTime l_FTLW = ShellApi.FiletimeToDateTime(l_Data.ftLastWriteTime);
                                    l_FileMatches = p_SearchOptions.LastWriteInterval.IsInInterval(l_FTLW);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without find data, each interval that is set is combined with &=, so one
                    // failing interval makes the result false while the later checks still run.
                    if (p_SearchOptions.CreationInterval != null)
                    {
                        l_FileMatches &= p_SearchOptions.CreationInterval.IsInInterval(RenneBex.IO.File.GetCreationTime(filename));
                    }

                    if (p_SearchOptions.AccessInterval != null)
                    {
                        l_FileMatches &= p_SearchOptions.AccessInterval.IsInInterval(
                            RenneBex.IO.File.GetLastAccessTime(filename));
                    }

                    if (p_SearchOptions.LastWriteInterval != null)
                    {
                        l_FileMatches &= p_SearchOptions.LastWriteInterval.IsInInterval(
                            RenneBex.IO.File.GetLastWriteTime(filename));
                    }
                }
            }
            catch (ArgumentNullException)
            {
                l_FileMatches = false;
            }
            catch (UnauthorizedAccessException)
            {
                l_FileMatches = false;
            }
            catch (NotSupportedException)
            {
                l_FileMatches = false;
            }
            catch (FileNotFoundException)
            {
                l_FileMatches = false;
            }

            FileMatchEventArgs l_EventArgs = new FileMatchEventArgs(filename);
            l_EventArgs.FileMatchesSearchCriterion = l_FileMatches;

            // Raise this event for generic search constraints.
            OnFileMatches(l_EventArgs);
            return l_EventArgs.FileMatchesSearchCriterion;
        }
        #endregion

        #region Initialization methods
        /// <summary>
        /// Overrides the Reset method of the base class. This method is called when
        /// 1. The root is determined to start the shellbrowser
        /// 2. The folder contents of the shellbrowser change
        /// </summary>
        /// <returns>false, if the temporary folder is used as fallback, true otherwise
        /// </returns>
        protected override bool Reset()
        {
            // Deactivate the navigation possibilities of the browser
            this.ShellBrowser.SpecialFolder = ShellFolder.Personal;

            // Check if the browserfolder is valid
            if (this.ShellBrowser.CheckIfValid(false, true)) return true;

            // If not, start over with the windows tempfolder
            this.ShellBrowser.Folder = RenneBex.IO.Path.GetTempPath();
            if (this.ShellBrowser.CheckIfValid(false, true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Initializes the columns.
        /// </summary>
        protected override void InitColumns()
        {
            // Shell Columns already created before initialization is complete.
            if (IsInitializing)
            {
                return;
            }

            // Do this ONLY at RUNTIME!
            if (this.DesignMode)
            {
                return;
            }

            // In Details view, columns are created only if none exist yet; Tile view always goes
            // on; every other view leaves the columns unchanged.
            switch (this.ViewState)
            {
                case ViewState.Details:
                    // Only do this if columns are not already created
                    if (Columns.Count > 0)
                        return;
                    break;
                case ViewState.Tile:
                    break;
                default:
                    // Other views do not get any columns here.
                    return;
            }

            if (!Reset())
            {
                return;
            }

            BeginUpdate();

            m_InColumnsInitializing = true;
            try
            {
                // The first fill creates the default columns; later fills rebuild the columns from
                // those stored for the current folder, so user changes to the visible columns and
                // their widths are kept.
                if (!m_ColumnsCreated)
                {
                    // Create the default columns.
                    int l_Width;
                    // Every candidate column index in this range is asked whether it is visible by
                    // default, and only those columns are added, using the width returned for
                    // each.
                    for (int l_Index = 0; l_Index < 290; l_Index++)
                    {
                        if (IsColumnVisibleByDefault(l_Index, out l_Width))
                        {
                            InternalColumns.AddHeader(l_Index).Width = l_Width;
                        }
                    }

                    // The parent folder column is always placed at index 1 and fixed in position,
                    // which is the same index as m_ParentFolderColumnIndex and the index
                    // ShowColumn uses for it.
                    InternalColumns.AddHeader(1, SHCOLUMNID.ShellColumnParentFolder).FixedPosition = true;
                    CreateCustomColumns();
                }
                else
                {
                    // Create the columns in order
                    ClearColumns(); // Make the columns collection an empty list
                    SHCOLUMNID[] l_Columns = m_SpecialFolderViewCache[this.ShellBrowser.FolderIdList].VisibleColumns;

                    for (int l_Index = 0; l_Index < l_Columns.Length; l_Index++)
                    {
                        SHCOLUMNID l_ShellColumnID = l_Columns[l_Index];

                        // Custom ids are skipped while restoring; they are not re-created in this
                        // branch.
                        if (!l_ShellColumnID.IsCustomId())
                        {
                            RenneBexColumnHeader l_ColumnHeader = InternalColumns.AddHeader(l_ShellColumnID);
                            l_ColumnHeader.Width = m_SpecialFolderViewCache[this.ShellBrowser.FolderIdList].ColumnWidths[l_ColumnHeader.ShellIndex];
                            if (l_ColumnHeader.ShellColumnId == SHCOLUMNID.ShellColumnParentFolder)
                                l_ColumnHeader.FixedPosition = true;
                        }
                    }
                }
            }
            finally
            {
                // These steps run in finally, so even after a failure the control leaves update
                // mode and the initializing flag is cleared; m_FillListComplete is only set when
                // at least one column exists.
                m_ColumnsCreated = Columns.Count > 0;
                DoAutoSizeColumn();
                EndUpdate();
                m_InColumnsInitializing = false;
            }
            OnCreateColumns();
        }

        /// <summary>
        /// Captions the parent folder column when the shell does not supply it for the current folder.
        /// </summary>
        private void CreateCustomColumns()
        {
            RenneBexColumnHeader l_Column = InternalColumns[SHCOLUMNID.ShellColumnParentFolder];
            if (l_Column != null && l_Column.IsCustomColumn())
                l_Column.Text = m_ShellBrowser.GetColumnText(SHCOLUMNID.ShellColumnParentFolder, true);
        }

        /// <summary>
        /// Show a column with a specific ShellColumnId.
        /// </summary>
        /// <returns>Insertion index</returns>
        /// <param name="pShellColumnId">column id.</param>
        protected override int ShowColumn(SHCOLUMNID pShellColumnId)
        {
            int l_InsertIndex = -1;
            // Only the parent folder column gets a fixed insert index of 1; every other column is
            // inserted with an index of -1.
            if (pShellColumnId == SHCOLUMNID.ShellColumnParentFolder)
            {
                l_InsertIndex = 1;
            }
            int l_NewColumnIndex;
            l_NewColumnIndex = Columns.Insert(l_InsertIndex, pShellColumnId).Index;
            // Force to create custom columns
            CreateCustomColumns();
            return l_NewColumnIndex;
        }

        /// <summary>
        /// Updates the subitems of visible items with information from the given column index.
        /// </summary>
        /// <param name="p_ColID">The ColumnID that was initialized as visible.</param>
        /// <param name="p_LocalIndex">The local index of the column that was initialized as visible</param>
        protected internal override void UpdateSubitemsAfterColumnGetsVisible(SHCOLUMNID p_ColID, int p_LocalIndex)
        {
            using (ShellBrowser l_ShellBrowser = new ShellBrowser())
            {
                bool l_HasCustomColumns = InternalColumns.HasCustomColumns();

                for (int i = 0; i < Items.Count; i++)
                {
                    // Check whether the item is among the top most visible ones (then we get its imageindex)
                    if (Items[i].ImageIndex < 0)
                        continue;

                    // Subitem texts are only written when custom columns exist; without them, this
                    // loop changes nothing.
                    if (l_HasCustomColumns == true)
                    {
                        if ((Items[i] as ShellListBaseItem) == null)
                            continue;
                        l_ShellBrowser.AbsoluteItemIdList = (Items[i] as ShellListBaseItem).AbsoluteItemIdList;
                        string l_Valu = string.Empty;
                        l_Valu = l_ShellBrowser.GetColumnText(p_ColID, false);
                        (Items[i] as ShellListBaseItem).InternalInsertTextColumn(p_LocalIndex, l_Valu);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the columnheaders of this control.
        /// </summary>
        public override void ClearColumns()
        {
            m_ColumnsInitialized = false;
            base.ClearColumns();
        }
        #endregion

        #region ShellView
        /// <summary>
        /// Completes the details for a specific shell list item.
        /// </summary>
        /// <param name="aItem"></param>
        protected override void CompleteDetails(FileListItem aItem)
        {
            if (aItem == null)
            {
                throw new ArgumentNullException("aItem");
            }
            // Items that belong to a FileList also get the details without arguments; every item
            // then gets the details for this list.
            if ((aItem.ListView as FileList) is FileList)
            {
                aItem.CompleteDetails();
            }
            aItem.CompleteDetails(this);
        }
        /// <summary>
        /// Display Context Menu for header item
        /// </summary>
        protected override void DisplayHeaderContextMenu(object sender)
        {
            if(HeaderMenuStrip == null) return;

            // The parent folder entry is inserted into the header menu only once; ClearColumns
            // resets m_ColumnsInitialized so it is added again after the columns are rebuilt.
            if (!m_ColumnsInitialized && m_ParentFolderColumnIndex >= 0)
            {
                HeaderMenuItem l_MenuItem = null;
                try
                {
                    l_MenuItem = new HeaderMenuItem(m_ShellBrowser.GetColumnText(SHCOLUMNID.ShellColumnParentFolder, true));
                    l_MenuItem.CheckOnClick = true;
                    l_MenuItem.Checked = IsColumnVisible(SHCOLUMNID.ShellColumnParentFolder);
                    l_MenuItem.Click += new System.EventHandler(OnHeaderContextMenuClick);
                    l_MenuItem.ShColumnID = SHCOLUMNID.ShellColumnParentFolder;
                    // Insert the column at given index.
                    HeaderMenuStrip.Items.Insert(m_ParentFolderColumnIndex, l_MenuItem);
                    // The menu strip owns the item now.
                    l_MenuItem = null;
                }
                finally
                {
                    if (l_MenuItem != null)
                    {
                        l_MenuItem.Dispose();
                    }
                }
                m_ColumnsInitialized = true;
            }
            base.DisplayHeaderContextMenu(sender);
        }
        #endregion

        #region Events

        /// <summary>
        /// This event is fired when a shell command is to be executed,
        /// e.G. when a context menu is displayed.
        /// It is possible to permit the execution of the shell command by modifying the 'BeforeShellCommandEventArgs'.
        /// </summary>
        [Category("ShellBrowser")]
        [DescriptionAttribute("This event is fired when a shell command is to be executed, ie. via the context menuIt is possible to permit the execution of the shell command by modifying the BeforeShellCommandEventArgs")]
        public new event System.EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand
        {
            add
            {
                // Handlers are registered on the ShellBrowser, so BeforeShellCommand is raised by
                // the browser rather than by this control.
                ShellBrowser.BeforeShellCommand += value;
            }
            remove
            {
                ShellBrowser.BeforeShellCommand -= value;
            }
        }

        /// <summary>
        /// Occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("This event occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed.")]
        public event System.EventHandler<System.EventArgs> SizeOrCountRefreshed
        {
            // The add and remove accessors are synchronized so handlers can be added or removed
            // from different threads without losing a combined delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_FinishHandler = (System.EventHandler<System.EventArgs>)System.Delegate.Combine(m_FinishHandler, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_FinishHandler = (System.EventHandler<System.EventArgs>)System.Delegate.Remove(m_FinishHandler, value);
            }
        }

        /// <summary>
        /// Occurs if some searching is performed for every file of a search directory.
        /// </summary>
        [Category("ShellBrowser"),
        Description( "Register to this event if you want to further investigate the files the component examines." +
        "In the 'FileMatchEventArgs' you have access to the Filename and can explicitly specify whether the file matches, e.g. after you performed a pattern match within the data of the file."
        )]
        public event System.EventHandler<FileMatchEventArgs> SearchFileMatches
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_FileMatches += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_FileMatches -= value;
            }
        }

        /// <summary>
        /// Raises the FileMatches event.
        /// </summary>
        protected void OnFileMatches(FileMatchEventArgs p_EventArgs)
        {
            // With no handler registered, FileMatches returns its own result unchanged.
            if (m_FileMatches == null) return;
            this.m_FileMatches(this, p_EventArgs);
        }

        /// <summary>
        /// Occurs if the search process has reached the end.
        /// </summary>
        [Category("ShellBrowser"),
        Description("This event is fired when a search operation is complete, has been cancelled, or an error has been thrown.")]
        public event System.EventHandler<SearchCompletedEventArgs> SearchCompleted
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_SearchCompleted = (System.EventHandler<SearchCompletedEventArgs>)System.Delegate.Combine(m_SearchCompleted, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_SearchCompleted = (System.EventHandler<SearchCompletedEventArgs>)System.Delegate.Remove(m_SearchCompleted, value);
            }
        }

        /// <summary>
        /// Raises the SearchCompleted event.
        /// </summary>
        /// <param name="p_EventArgs">The <see cref="SearchCompletedEventArgs"/> instance containing the event data.</param>
        protected void OnSearchCompleted(SearchCompletedEventArgs p_EventArgs)
        {
            if (m_SearchCompleted == null) return;
            m_SearchCompleted(this, p_EventArgs);
        }

        /// <summary>
        /// Occurs if the search process does progress.
        /// </summary>
        [Category("ShellBrowser"),
        Description("This event is fired everytime the progress of the searcher changes, that is, when new items are filled to the FileList.")]
        public event System.EventHandler<SearchProgressChangedEventArgs> SearchProgressChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_SearchProgressChanged = (System.EventHandler<SearchProgressChangedEventArgs>)System.Delegate.Combine(m_SearchProgressChanged, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_SearchProgressChanged = (System.EventHandler<SearchProgressChangedEventArgs>)System.Delegate.Remove(m_SearchProgressChanged, value);
            }
        }
        /// <summary>
        /// Raises the SearchProgressChanged event.
        /// </summary>
        /// <param name="p_EventArgs">The <see cref="SearchProgressChangedEventArgs"/> instance containing the event data.</param>
        protected void OnSearchProgressChanged(SearchProgressChangedEventArgs p_EventArgs)
        {
           if (m_SearchProgressChanged == null) 
               return;
           m_SearchProgressChanged(this, p_EventArgs);
        }

        /// <summary>
        /// Occurs if an exception occurs while a single item is processed during the search.
        /// </summary>
        [Category("ShellBrowser"),
        Description("This event is fired everytime an exception occurs when a single item is processed during the search process. "+
        "It is possible to handle or ignore the exception and mark this in the SearchExceptionEventArgs "+
        "If e.g. the exception is permanent and is left unhandled the search will cancel, a FileList.SearchCompleted event will immediately follow which passes the Exception in the event args again, so it can be finally handled.")]
        public event System.EventHandler<SearchExceptionEventArgs> SearchExceptionOccurred
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_SearchException = (System.EventHandler<SearchExceptionEventArgs>)System.Delegate.Combine(m_SearchException, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_SearchException = (System.EventHandler<SearchExceptionEventArgs>)System.Delegate.Remove(m_SearchException, value);
            }
        }
        #endregion
    }
}
