/*
 * Shows the contents of one shell folder, held by m_ShellBrowser, in an owner-drawn list and keeps
 * the list in step with the shell. FullRefresh clears the list and enumerates the folder again
 * through AddItems and AddShellItem, which collect new ShellListItem objects in m_PendingItems so
 * they can be added in one batch. SmartRefresh instead marks the items that still exist, appends
 * the new ones and removes the rest. Shell change notifications and drops restart a 600 ms timer
 * whose handler runs SmartRefresh, so a burst of events leads to a single update. Item details are
 * completed when an item is drawn, optionally on a worker pool tagged with WorkerTag, and
 * FullRefresh cancels that pool's queued work. Keys, mouse buttons, context-menu commands and drag
 * and drop are passed to the shell through m_ShellBrowser, and an optional ShellControlConnector
 * is told about path and selection changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace RenneBex
{
        internal partial class SetCursor : IDisposable
        {
            /// <summary>
            /// Value of Application.UseWaitCursor taken by the constructor and put back on the
            /// first Dispose. Because the earlier value is restored rather than false, nested
            /// SetCursor scopes leave the outer wait cursor in place.
            /// </summary>
            bool m_OldUseWaitCursor;
            /// <summary>
            /// True from construction until the first Dispose, so any later Dispose call does
            /// nothing and cannot restore a stale value.
            /// </summary>
            bool m_Active;
            public SetCursor()
            {
                m_OldUseWaitCursor = Application.UseWaitCursor;
                Application.UseWaitCursor = true;
                m_Active = true;
            }
            public void Dispose()
            {
                if (m_Active)
                {
                    m_Active = false;
                    Application.UseWaitCursor = m_OldUseWaitCursor;
                }
            }
        }
    ///<summary> The ShellListView Component allows browsing of the file system via Net.
    ///</summary>
    [Description("The ShellListView Component is an Explorer compatible filelist supporting the win32 shell extensions and much more")]
    [ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexList16.gif")]
    [ToolboxItem(true)]
    public class ShellListView : CysarenBaseShellListView, ISupportInitializeNotification, ISupportInitialize
    {
        #region struct UserWorkItemState
        /// <summary>
        /// Bundles the item and its absolute id list into the single state object that a
        /// WaitCallback accepts; it is built in AcquireImageIndecesViaThreadPool and unpacked in
        /// ProcessWorkItem.
        /// </summary>
        private struct UserWorkItemState
        {
            public ItemIdList absoluteItemList;
            public ShellListItem item;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Read by CompleteDetails on every call, so changing it only affects items drawn after the
        /// change.
        /// </summary>
        bool m_UseThreadPool;
        /// <summary>
        /// Receives each item created by AddShellItem during enumeration. FullRefresh and
        /// SmartRefresh copy it to an array, add the array with one AddRange and clear it in a
        /// finally block, so items never stay here between refreshes.
        /// </summary>
        List<ListViewItem> m_PendingItems;
        /// <summary>
        /// Set by SmartRefresh when it adds or removes items while m_DragLeaveOccurred is set;
        /// OnMouseUp then skips its own extra SmartRefresh and resets both flags.
        /// </summary>
        bool m_ListChangedAfterDragLeave;
        /// <summary>
        /// Set by OnDragLeave and reset by OnMouseUp, which uses it to refresh once after a drag
        /// has left the control.
        /// </summary>
        bool m_DragLeaveOccurred;
        bool m_ShowHidden;
        bool m_ShowFiles;
        /// <summary>
        /// Holds settings that live outside this class's own fields: the refresh timer, the
        /// Populated handlers, the sort, colour and visibility options, and the list of dropped
        /// files that the timer handler selects again after a refresh.
        /// </summary>
        Log.ListControlSettings m_Settings;
        EventHandler m_BeforeFullRefresh;
        EventHandler m_PathChanged;
        EventHandler<AddItemEventArgs> m_AddItem;
        bool m_ShowNetHood;
        bool m_ShowOverlayIcons;
        // Set while the list is reloading, a label is edited or the control is disposed.
        bool m_SuppressRefresh;
        #endregion

        /// <summary>
        /// Indicates whether the list was changed after a drag operation left the control.
        /// </summary>
        protected bool ListChangedAfterDragLeave
        {
            get { return m_ListChangedAfterDragLeave; }
            set { m_ListChangedAfterDragLeave = value; }
        }

        /// <summary>
        /// Indicates whether a drag operation left the control.
        /// </summary>
        protected bool DragLeaveOccurred
        {
            get { return m_DragLeaveOccurred; }
            set { m_DragLeaveOccurred = value; }
        }

        /// <summary>
        /// Tells the base class which collection type to create for SelectedItems, so that the
        /// typed SelectedItems property below can cast base.SelectedItems to it.
        /// </summary>
        protected override Type GetSelectedItemCollectionType()
        {
            return typeof(CysarenBaseShellListView.ShellListViewSelectedItemCollection<ShellListItem>);
        }

        /// <summary>
        /// Tells the base class which collection type to create for Items; the typed Items property
        /// relies on this to cast base.Items.
        /// </summary>
        protected override Type GetItemCollectionType()
        {
            return typeof(CysarenBaseShellListView.ShellListViewItemCollection<ShellListItem>);
        }

        #region BeforeFullRefresh event
        [Category("ShellBrowser")]
        [Description("This event is fired when a FullRefresh() has been executed.")]
        public event EventHandler BeforeFullRefresh
        {
            // Synchronized accessors lock on the control instance, so handlers added or removed
            // from other threads do not lose each other's changes.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_BeforeFullRefresh += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_BeforeFullRefresh -= value; }
        }
        ///<summary>Calls the BeforeFullRefresh event</summary>
        protected void OnBeforeFullRefresh()
        {
            // Raised by FullRefresh after background detail work has been cancelled and before the
            // list is cleared, so handlers still see the old items.
            if (m_BeforeFullRefresh != null)
                m_BeforeFullRefresh(this, new EventArgs());
        }
        #endregion

        #region BeforeShellCommand event
        /// <summary>This event is fired before a shell command is executed, ie via a context menu command. It is possible to permit the execution of the shell command by modifyting the <see cref="BeforeShellCommandEventArgs"/></summary>
        [Category("ShellBrowser")]
        [Description("This event is fired when a shell command is to be executed, ie. via the context menu" +
                "It is possible to permit the execution of the shell command by modifying the BeforeShellCommandEventArgs")]
        public event EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand
        {
            // Handlers are stored on m_ShellBrowser, which raises the event itself when it runs a
            // context-menu command.
            add { m_ShellBrowser.BeforeShellCommand += value; }
            remove { m_ShellBrowser.BeforeShellCommand -= value; }
        }
        #endregion

        #region protected Populated
        ///<summary>Calls the Populated event.</summary>
        protected void OnPopulated()
        {
            // Raised at the end of a successful FullRefresh, after the batch of items has been
            // added and the saved selection restored.
            if (m_Settings.Populated != null)
                m_Settings.Populated(this, new EventArgs());
        }
        ///<summary>This event is fired after a ShellListView was filled completely.</summary>
        [Category("ShellBrowser")]
        [Description("This event is fired after a ShellListView was filled completely.")]
        public event EventHandler Populated
        {
            // Handlers are kept in m_Settings.Populated rather than in a field of this class, and
            // are combined and removed by hand with Delegate.Combine and Delegate.Remove.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_Settings.Populated = (EventHandler)Delegate.Combine(m_Settings.Populated, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_Settings.Populated = (EventHandler)Delegate.Remove(m_Settings.Populated, value); }
        }
        #endregion
        #region PathChanged
        /// <summary>
        /// Calls the PathChanged event.
        /// </summary>
        protected void OnPathChanged()
        {
            if (m_PathChanged != null)
                m_PathChanged(this, new EventArgs());
        }
        /// <summary>
        /// This event is fired when the users changes the path.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("This event is fired when the users changes the path.")]
        public event EventHandler PathChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_PathChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_PathChanged -= value; }
        }
        /// <summary>
        /// Calls the AddItem event.
        /// </summary>
        /// <remarks>Only if validation succeeds, the item will be inserted into the ListView.</remarks>
        protected bool OnAddItem(ShellListItem pItem)
        {
            // With no handlers every item is accepted. Otherwise the CanAdd value left by the
            // handlers decides, and AddShellItem discards the item when it is false.
            if (m_AddItem == null)
                return true;
            AddItemEventArgs e = new AddItemEventArgs(pItem);
            m_AddItem(this, e);
            return e.CanAdd;
        }
        /// <summary>
        /// This event is fired whenever a new item is added to a ShellListView
        /// </summary>
        [Category("ShellBrowser")]
        [Description("This event is fired whenever a new item is added to a ShellListView")]
        public event EventHandler<AddItemEventArgs> AddItem
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_AddItem += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_AddItem -= value; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Determines wether a file object should be displayed.
        /// </summary>
        ///<param name="item">The ShellBrowser positioned on the file object.</param>
        internal virtual bool ShouldShowItem(ShellBrowser item)
        {
            // Each check can only reject an item. For example, a hidden folder with ShowHidden
            // true and ShowFolders false passes the first check and is rejected by the last one.
            // AddShellItem and SmartRefresh both call this.
            if (!ShowHidden && item.IsHidden())
                return false;

            // With ShowNetHood off, both the Network and the Nethood special objects are hidden.
            if (!ShowNetHood)
                switch (item.SpecialObject)
                {
                    case ShellFolder.Network:
                    case ShellFolder.Nethood:
                        return false;
                }

            if (!ShowRecycleBin && item.SpecialObject == ShellFolder.BitBucket)
                return false;

            if (!ShowFiles && !item.IsFolder)
                return false;

            if (!ShowFolders && item.IsFolder)
                return false;
            return true;
        }
        [Category("Appearance")]
        [DefaultValue(true)]
        [Description("Is set to 'true', hidden elements will also be shown")]
        public bool ShowHidden
        {
            get { return m_ShowHidden; }
            // Only a real change does anything: the whole list is rebuilt by FullRefresh before
            // OnShowOptionChanged is raised. The other Show setters below follow the same pattern.
            set
            {
                if (m_ShowHidden != value)
                {
                    m_ShowHidden = value;
                    FullRefresh();
                    OnShowOptionChanged();
                }
            }
        }
        [Category("Appearance")]
        [DefaultValue(true)]
        [Description("If set to 'false', the Network Neighbourhood will be hidden")]
        public bool ShowNetHood
        {
            get { return m_ShowNetHood; }
            set
            {
                if (m_ShowNetHood != value)
                {
                    m_ShowNetHood = value;
                    FullRefresh();
                    OnShowOptionChanged();
                }
            }
        }
        [Category("Appearance")]
        [DefaultValue(false)]
        [Description("If set to 'false', no overlay icons will be shown, which improves the performance of the control")]
        public bool ShowOverlayIcons
        {
            get { return m_ShowOverlayIcons; }
            set
            {
                if (m_ShowOverlayIcons != value)
                {
                    m_ShowOverlayIcons = value;
                    FullRefresh();
                    OnShowOptionChanged();
                }
            }
        }
        [Category("Appearance")]
        [DefaultValue(true)]
        [Description("If set to true, the recycle bin will be visible, otherwise hidden")]
        public bool ShowRecycleBin
        {
            get { return m_Settings.ShowRecycleBin; }
            set
            {
                if (m_Settings.ShowRecycleBin != value)
                {
                    m_Settings.ShowRecycleBin = value;
                    FullRefresh();
                    OnShowOptionChanged();
                }
            }
        }
        [Category("Appearance")]
        [DefaultValue(true)]
        [Description("If set to true, files will be shown in the control")]
        public bool ShowFiles
        {
            get { return m_ShowFiles; }
            set
            {
                if (m_ShowFiles != value)
                {
                    m_ShowFiles = value;
                    FullRefresh();
                    OnShowOptionChanged();
                }
            }
        }
        [Category("Appearance")]
        [DefaultValue((string)null)]
        [Description(
            "If set, compressed files and folders will be shown in that particular color, show normally otherwise (if null).")]
        public Color ShowColorCompressed
        {
            get { return m_Settings.CompressedColor; }
            set
            {
                // Color.Equals also compares whether a colour is named, so assigning an ARGB value
                // equal to a named colour counts as a change and reloads the list.
                if (!m_Settings.CompressedColor.Equals(value))
                {
                    m_Settings.CompressedColor = value;
                    FullRefresh();
                    OnShowOptionChanged();
                }
            }
        }
        [Category("Appearance")]
        [DefaultValue((string)null)]
        [Description(
            "If set, encrypted files and folders will be shown in that particular color, show normally otherwise (if null).")]
        public Color ShowColorEncrypted
        {
            get { return m_Settings.EncryptedColor; }
            set
            {
                if (!m_Settings.EncryptedColor.Equals(value))
                {
                    m_Settings.EncryptedColor = value;
                    FullRefresh();
                    OnShowOptionChanged();
                }
            }
        }
        /// <summary>
        /// Use this property to show an additional folder ".." to navigate upwards
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        [Description("Use this property to show an additional folder \"..\" to navigate upwards")]
        public bool ShowParentFolder
        {
            get { return m_Settings.ShowParentFolder; }
            set
            {
                if (m_Settings.ShowParentFolder != value)
                {
                    m_Settings.ShowParentFolder = value;
                    FullRefresh();
                    OnShowOptionChanged();
                }
            }
        }
        /// <summary>
        /// Allow folders in the control.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(true)]
        [Description("Allow folders in the control.")]
        public bool ShowFolders
        {
            get { return m_Settings.ShowFolders; }
            set
            {
                if (m_Settings.ShowFolders != value)
                {
                    m_Settings.ShowFolders = value;
                    FullRefresh();
                    OnShowOptionChanged();
                }
            }
        }

        [Description("FolderIdList contains a pointer to the ItemIdList of the current folder.")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ItemIdList FolderIdList
        {
            get { return m_ShellBrowser.FolderIdList; }
            // Null or invalid lists are ignored without an error. Unlike Path and FolderChanged,
            // this setter neither clears the selection nor calls InformPathChanged, so a connector
            // and PathChanged handlers are not told.
            set
            {
                if (value == null || value.IsInvalid)
                    return;
                m_ShellBrowser.FolderIdList = value;
                FullRefresh();
            }
        }

        [Category("ShellBrowser")]
        [Description("Use this property to control whether the control should show the details of each item when in Details ViewState.")]
        [DefaultValue(true)]
        public bool Details
        {
            get { return m_Settings.ShowDetails; }
            set
            {
                // An unchanged value returns early, so no reload happens.
                if (m_Settings.ShowDetails == value)
                    return;
                m_Settings.ShowDetails = value;
                FullRefresh();
            }
        }

        [DefaultValue(false)]
        [Category("ShellBrowser")]
        [Description("Use FileSystemOnly to specify, if only file system objects should be displayed.")]
        public bool FileSystemOnly
        {
            get { return m_ShellBrowser.FileSystemOnly; }
            set
            {
                // Unlike the other setters, this reloads the list even when the value is
                // unchanged.
                m_ShellBrowser.FileSystemOnly = value;
                FullRefresh();
            }
        }

        [Description("Gets or sets a value indicating whether the label text of the list items can be edited.")]
        [DefaultValue(true)]
        [Category("Behavior")]
        public bool LabelEdit
        {
            get { return base.LabelEdit; }
            set { base.LabelEdit = value; }
        }

        [Category("ShellBrowser")]
        [Description("Allows you to filter objects by filename patterns.")]
        public string Filter
        {
            get { return m_ShellBrowser.Filter; }
            set
            {
                // string.Equals treats two null filters as equal, so clearing an already empty
                // filter does not reload.
                if (string.Equals(m_ShellBrowser.Filter, value))
                    return;
                m_ShellBrowser.Filter = value;
                FullRefresh();
            }
        }

        [Description("This property allows you to get or set the folder, which contents should be displayed.")]
        [Category("ShellBrowser")]
        public string Path
        {
            get
            {
                this.ShellBrowser.Ⴈ(this.DesignMode);
                return m_ShellBrowser.Folder;
            }
            set
            {
                if (this.ShellBrowser.Ⴈ(this.DesignMode))
                    return;
                // While the control is initializing, the list is cleared and the folder is only
                // stored. FullRefresh would return at once anyway because of IsInitializing.
                if (IsInitializing)
                {
                    Clear();
                    m_ShellBrowser.Folder = value;
                    return;
                }
                // The same path is skipped only when the list holds more than one item. An empty
                // list, or one holding a single entry such as only the ".." item, is loaded again.
                if (PathCollection.SamePath(m_ShellBrowser.Folder, value) && Items.Count > 1)
                    return;
                // The folder is assigned first, so if it throws DirectoryNotFoundException the
                // selection, the path notifications and the reload are all skipped. The message
                // box appears only when ShowErrorMessages is set.
                try
                {
                    m_ShellBrowser.Folder = value;
                    SelectedFiles.Clear();
                    InformPathChanged();
                    FullRefresh();
                }
                catch (DirectoryNotFoundException ex)
                {
                    if (ShowErrorMessages)
                        MessageBox.Show(ex.Message);
                }
            }
        }

        [DefaultValue((string)null)]
        [Category("ShellBrowser")]
        [Description("Gets or sets the ContextMenuStrip that is displayed if no item of the listview is under the cursor if the user clicks the right mouse button")]
        public override ContextMenuStrip BackgroundContextMenu
        {
            get { return base.BackgroundContextMenu; }
            set
            {
                // When the menu is a BackgroundContextMenu it is linked back to this list; any
                // other ContextMenuStrip is stored unchanged.
                base.BackgroundContextMenu = value;
                BackgroundContextMenu menu = value as BackgroundContextMenu;
                if (menu != null)
                    menu.ListView = this;
            }
        }

        /// <summary>
        /// A negative column makes Compare return 0 for every pair, which keeps the order in which
        /// items were added.
        /// </summary>
        [Description("The column according to which the listed objects are sorted.If this is set to a negative value, sorting is disabled, this is useful to insert large amounts of items, e.g. during a search.")]
        [DefaultValue(0)]
        [Category("ShellBrowser")]
        public int SortColumn
        {
            get { return base.SortColumn; }
            set { base.SortColumn = value; }
        }

        [DefaultValue(ShellFolder.Drives)]
        [Description("SpecialFolder allows you to set or get the type of the currently listed folder.")]
        [Category("ShellBrowser")]
        public ShellFolder SpecialFolder
        {
            get { return m_ShellBrowser.SpecialFolder; }
            set
            {
                if (this.ShellBrowser.Ⴈ(this.DesignMode))
                    return;
                // FileSystemFolder assignments are ignored.
                if (value == ShellFolder.FileSystemFolder)
                    return;
                // If the current folder already is the requested special folder, nothing is
                // reloaded.
                if (FolderIdList.IsSpecialFolder(value))
                    return;
                try
                {
                    m_ShellBrowser.SpecialFolder = value;
                    InformPathChanged();
                    FullRefresh();
                }
                catch (ArgumentException)
                {
                }
            }
        }

        [Category("ShellBrowser")]
        [Description("Loads item details in the background.")]
        [Browsable(false)]
        [DefaultValue(true)]
        public bool UseThreadPool
        {
            // Only CompleteDetails reads this flag; when it is false, details are loaded on the UI
            // thread during drawing.
            get { return m_UseThreadPool; }
            set { m_UseThreadPool = value; }
        }

        [Browsable(true)]
        [Category("ShellBrowser")]
        [Description("Gets or sets how items are displayed in the ShellListView control.")]
        [DefaultValue(RenneBex.ViewState.Details)]
        public ViewState ViewState
        {
            get { return base.ViewState; }
            set { base.ViewState = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Returns a collection containing all ShellListItems in the ShellListView.")]
        [Browsable(false)]
        public CysarenBaseShellListView.ShellListViewItemCollection<ShellListItem> Items
        {
            // Every read calls CreateControl first, so the first access to Items can create the
            // control.
            get
            {
                CreateControl();
                return base.Items as CysarenBaseShellListView.ShellListViewItemCollection<ShellListItem>;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("The value of the OwnerDraw property must always be true.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public bool OwnerDraw
        {
            get { return base.OwnerDraw; }
            set
            {
                // The base value is always set to true whatever is assigned, because details are
                // loaded from OnDrawItem, which only runs while owner drawing is on.
                if (value && this.DesignMode)
                    MessageBox.Show(Resources.ListView_OwnerDraw);
                base.OwnerDraw = true;
            }
        }

        [DefaultValue(DragDropEffects.All)]
        [Category("ShellBrowser")]
        [Description("Copy mode allows you to control the behaviour when files or folders get dropped.")]
        public DragDropEffects CopyMode
        {
            // All means no restriction. Any other value is ANDed with the effects offered by the
            // drag source in OnDragOver and OnDragDrop.
            get { return _DragDropEffects; }
            set { _DragDropEffects = value; }
        }

        [DefaultValue(150)]
        [Category("ShellBrowser")]
        [Description("The delay in milliseconds after that the control scrolls automatically during a drag and drop operation.")]
        public int AutoScrollDelay
        {
            // A value of 0 or less turns off the auto-scroll check in OnDragOver.
            get { return m_Settings.AutoScrollDelay; }
            set { m_Settings.AutoScrollDelay = value; }
        }

        public CysarenBaseShellListView.ShellListViewSelectedItemCollection<ShellListItem> SelectedItems
        {
            get { return base.SelectedItems as CysarenBaseShellListView.ShellListViewSelectedItemCollection<ShellListItem>; }
        }
        #endregion
        #region Constructor & Initializing
        /// <summary>
        /// Initializes an instance of the ShellList Class
        /// </summary>
        public ShellListView()
        {
            // m_Settings must exist before the lines below, which write into it. Defaults are
            // stored in the backing fields and in m_Settings directly rather than through the Show
            // setters, so no FullRefresh is triggered while the control is being built.
            m_Settings = new Log.ListControlSettings();
            m_Settings.RefreshTimer = new System.Timers.Timer();
            m_Settings.ShowDetails = true;
            _DragDropEffects = DragDropEffects.All;
            m_Settings.AutoScrollDelay = 150;
            m_UseThreadPool = true;
            m_PendingItems = new List<ListViewItem>();
            _dragItems = new System.Collections.ArrayList();
            m_ShowHidden = true;
            m_ShowNetHood = true;
            m_Settings.ShowRecycleBin = true;
            m_ShowFiles = true;
            m_Settings.ShowFolders = true;
            // The OwnerDraw setter forces true anyway; this line switches owner drawing on for the
            // new control.
            OwnerDraw = true;
            ViewState = ViewState.Details;
            // Drives is the first folder shown, matching the DefaultValue of SpecialFolder.
            m_ShellBrowser.SpecialFolder = ShellFolder.Drives;
            // Sorting starts on the name column; m_InitialSortColumnIndex 0 is applied once by
            // InitColumns the first time columns are created.
            m_SpecialFolderViewCache.DefaultSortColumn = SortColumnShellID = SHCOLUMNID.ShellColumnName;
            m_InitialSortColumnIndex = 0;
            ShellContextMenu = true;
            LabelEdit = true;
            AllowDrop = true;
            // Every selection change updates the selected-files cache and informs the connector
            // through HandleItemSelectionChanged.
            this.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(HandleItemSelectionChanged);

            // The timer stays off until a change arrives. SynchronizingObject marshals Elapsed
            // onto the control's thread, so OnRefreshTimerElapsed can change Items directly; the
            // 600 ms interval is the wait after the last restart.
            m_Settings.RefreshTimer.Enabled = false;
            m_Settings.RefreshTimer.Interval = 600;
            m_Settings.RefreshTimer.SynchronizingObject = this;
            m_Settings.RefreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnRefreshTimerElapsed);

            // Notifications stay off until FullRefresh finishes, which turns them on only when
            // AutomaticRefresh is set and the control is not in design mode.
            ShellChangeNotifier.Enabled = false;
            ShellChangeNotifier.ChangePIDL += new EventHandler<ChangeNotificationPidlEventArgs>(ChangeNotificationHandler);
            ShellChangeNotifier.Recursive = false;
            // With AutomaticRefresh set, each FullRefresh points the notifier at the folder just
            // loaded.
            AutomaticRefresh = true;
            this.BackgroundContextMenu = new BackgroundContextMenu();
        }

        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // Set before anything is released, so ChangeNotificationHandler and SmartRefresh
            // return at once while the control is being torn down.
            m_SuppressRefresh = true;
            if (disposing)
            {
                // Release the managed resources you added in
                // this derived class here.
                m_Settings.RefreshTimer.Dispose();
                ShellChangeNotifier.Dispose();
                ShellControlConnector = null;
            }

            // Call Dispose on your base class.
            base.Dispose(disposing);
        }
        #endregion
        #region Drawing
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // Default drawing is kept; drawing only serves as the trigger for loading details.
            // Only items that get drawn load details, and the guards in
            // AcquireImageIndecesViaThreadPool stop repeated draws from queuing the same item
            // twice.
            e.DrawDefault = true;
            ShellListItem item = e.Item as ShellListItem;
            if (item != null)
                CompleteDetails(item);
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawSubItem(e);
            if (e.DrawDefault)
                e.DrawBackground();
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override System.Collections.IComparer GetListViewItemSorter()
        {
            // The control acts as its own sorter, so ListView sorting goes through Compare below.
            return this;
        }
        #endregion
        #region Refreshing
        /// <summary>
        /// The sender and e arguments are not used; ChangeNotificationHandler calls this with e set
        /// to null after removing a selected item.
        /// </summary>
        internal override void HandleItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // The selected-files cache is cleared on every change, whether or not a connector is
            // attached.
            m_SelectedFiles.Clear();

            if (this.ShellControlConnector == null)
                return;

            // The connector hears null when the selection becomes empty and the absolute id list
            // when exactly one valid item is selected. Multiple selections send nothing.
            if (SelectedItems.Count == 0)
            {
                this.ShellControlConnector.SelectedFileChanged(this, null);
                return;
            }
            if (SelectedItems.Count != 1)
                return;

            ShellListItem selected = SelectedItems[0];
            if (selected.AbsoluteItemIdList.IsInvalid)
                return;
            this.ShellControlConnector.SelectedFileChanged(this, selected.AbsoluteItemIdList);
        }
        private void OnRefreshTimerElapsed(object sender, EventArgs e)
        {
            // The timer is switched off first, so each Start leads to one SmartRefresh.
            m_Settings.RefreshTimer.Enabled = false;
            SmartRefresh();

            // DroppedFiles is filled by OnDragDrop. After the refresh the dropped items are
            // selected again by file name.
            if (m_Settings.DroppedFiles == null)
                return;
            // An empty list is reset to null without touching the selection.
            if (m_Settings.DroppedFiles.Count == 0)
            {
                m_Settings.DroppedFiles = null;
                return;
            }

            // The list is copied and reset before the loop, so the next drop starts a fresh list.
            var files = m_Settings.DroppedFiles.ToArray();
            m_Settings.DroppedFiles = null;

            ShellListItem renamed = null;
            this.Focus();
            // Every item is deselected, and an item is selected again when its file name equals
            // the file name of a dropped path, compared with string.Equals and so case-sensitive.
            // For example, dropping "C:\a\report.txt" selects the item whose file name is
            // "report.txt". The first match in list order is scrolled into view.
            foreach (ShellListItem item in Items)
            {
                item.Selected = false;
                foreach (string file in files)
                {
                    string fileToCompare = RenneBex.IO.Path.GetFileName(file);
                    if (RenneBex.IO.Path.GetFileName(item.FullPath).Equals(fileToCompare))
                    {
                        if (renamed == null)
                            renamed = item;
                        item.Selected = true;
                        break;
                    }
                }
            }
            if (renamed != null)
            {
                renamed.EnsureVisible();
            }
        }
        /// <summary>
        /// Handles the change notifications of the shell for the displayed folder.
        /// </summary>
        protected void ChangeNotificationHandler(object sender, ChangeNotificationPidlEventArgs e)
        {
            // Notifications are ignored before the handle exists, in design mode, while a refresh
            // or label edit is running, and during disposal.
            if (!this.IsHandleCreated || this.DesignMode || m_SuppressRefresh || this.Disposing)
                return;
            if (e == null)
                throw new ArgumentNullException("e");

            // Removed media, removed drives and share changes reload the whole list at once. The
            // timer is stopped so that a pending SmartRefresh does not follow the reload.
            if ((e.Event & (NotificationEvents.MediaRemoved | NotificationEvents.DriveRemoved | NotificationEvents.NetShare)) != 0)
            {
                m_Settings.RefreshTimer.Enabled = false;
                // When the Drives folder is shown and a drive or medium was removed, the
                // PathCollection that FullRefresh builds to restore the selection gets
                // CheckIfExists, so vanished drives are not selected again. FullRefresh resets the
                // flag after one use.
                if (this.ShellBrowser.FolderIdList.IsSpecialFolder(ShellFolder.Drives)
                    && (e.Event & (NotificationEvents.MediaRemoved | NotificationEvents.DriveRemoved)) != 0)
                    m_Settings.CheckSelectionExists = true;
                FullRefresh();
                return;
            }

            // A deleted item found in the list is removed directly without a refresh. If it was
            // selected, the selection handler runs so the connector learns of the change. If no
            // item is found, the remaining checks still run.
            if ((e.Event & (NotificationEvents.FileDelete | NotificationEvents.FolderDelete)) != 0)
            {
                ShellListItem deleted = ItemOfPidl(e.Pidl1.LastPart()) as ShellListItem;
                if (deleted != null)
                {
                    bool wasSelected = deleted.Selected;
                    deleted.Remove();
                    if (wasSelected)
                        HandleItemSelectionChanged(this, null);
                    return;
                }
            }

            // In thumbnail view, updates to a path ending in "Thumbs.db" (ordinal comparison) are
            // ignored.
            if (this.ViewState == ViewState.Thumbnails
                && (e.Event & NotificationEvents.FileUpdate) != 0
                && e.Pidl1.Path.EndsWith("Thumbs.db", StringComparison.Ordinal))
                return;

            // Folder updates for any folder other than the one shown are ignored.
            if ((e.Event & NotificationEvents.FolderUpdate) != 0 && !PathCollection.SamePath(e.Pidl1.Path, Path))
                return;

            // A file update inside the shown folder reloads only that item. The method returns
            // even when no matching item exists, so the timer is not restarted.
            if ((e.Event & NotificationEvents.FileUpdate) != 0 && PathCollection.SamePath(e.Pidl1.ParentPath, m_ShellBrowser.Folder))
            {
                ShellListItem updated = ItemOfPidl(e.Pidl1.LastPart()) as ShellListItem;
                if (updated != null)
                    updated.Reload(e.Pidl1);
                return;
            }

            // A rename updates the connector's selection list. If the shown folder itself was
            // renamed, Path is set to the new path, which reloads the list; the timer below is
            // still restarted afterwards.
            if (e.Event == NotificationEvents.FileRename || e.Event == NotificationEvents.FolderRename)
            {
                if (this.ShellControlConnector != null)
                    this.ShellControlConnector.SelectionList.PathWasRenamed(e.Pidl1.Path, e.Pidl2.Path);
                if (e.Event == NotificationEvents.FolderRename && PathCollection.SamePath(e.Pidl1.Path, Path))
                    Path = e.Pidl2.Path;
            }

            // Stop followed by Start restarts the 600 ms interval. For example, ten notifications
            // arriving 100 ms apart lead to a single SmartRefresh 600 ms after the last one.
            m_Settings.RefreshTimer.Stop();
            m_Settings.RefreshTimer.Start();
        }
        /// <summary>
        /// Refreshes the whole ShellListView's contents.
        /// </summary>
        [Description("Fully refreshs the contents of the control.")]
        public override void FullRefresh()
        {
            // Returns without work when the control is disabled, initializing or already
            // refreshing, so nested calls from handlers do nothing.
            if (!Enabled || IsInitializing || base.m_IsRefreshing)
                return;

            if (m_ShellBrowser.FolderIdList == null || m_ShellBrowser.FolderIdList.IsInvalid)
                throw new InvalidOperationException("ShellList.FullRefresh() called before a path was set.");

            // The wait cursor covers the whole reload and is restored even if it throws.
            using (SetCursor d = new SetCursor())
            {
                // Notifications are paused, and queued detail work for this control's WorkerTag is
                // cancelled because the items it would update are about to be discarded.
                ShellChangeNotifier.Enabled = false;
                WorkerThreadPool.Instance.TerminateWorkItemsForTag(WorkerTag);
                OnBeforeFullRefresh();
                // Blocks SmartRefresh and ChangeNotificationHandler until the outer finally below.
                m_SuppressRefresh = true;
                // The current selection is saved by path before the items are cleared, so it can
                // be restored after enumeration. CheckSelectionExists is read once and reset here.
                PathCollection additionalSelected = new PathCollection();
                additionalSelected.CheckIfExists = m_Settings.CheckSelectionExists;
                m_Settings.CheckSelectionExists = false;
                additionalSelected.Add(SelectedFiles);
                BeginUpdate();
                // Marks a refresh in progress so that re-entrant FullRefresh or SmartRefresh calls
                // return at once. It is cleared in a finally block together with EndUpdate.
                base.m_IsRefreshing = true;
                try
                {
                    Items.Clear();
                    CleanUpThumbnails();
                    InitColumns();
                    InvalidateSortColumns();
                    SetSortOrder(SortColumnShellID, Sorting);
                    // Selections of more than 50 paths are matched item by item inside AddItems;
                    // smaller ones are restored later through SelectedFiles. When AddItems reports
                    // access denied, the browser moves to the parent and lists that instead. The
                    // climb stops at the desktop even if the desktop listing also fails.
                    while (!AddItems(additionalSelected.Count > 50 ? additionalSelected : null))
                    {
                        if (this.m_ShellBrowser.AbsoluteItemIdList != null && this.m_ShellBrowser.AbsoluteItemIdList.IsSpecialFolder(ShellFolder.Desktop))
                            break;
                        this.m_ShellBrowser.SelectParent();
                    }

                    try
                    {
                        // Pending items are copied and added with one AddRange. The ".." item is
                        // added on its own before the batch, and Compare keeps it first.
                        var items = new ListViewItem[m_PendingItems.Count];
                        m_PendingItems.CopyTo(items);
                        if (ViewState == ViewState.Thumbnails)
                        {
                            // The image list is set to null before the thumbnail list is assigned
                            // again, so the list view takes up that image list anew.
                            LargeImageList = null;
                            LargeImageList = thumbNailImageList;
                        }
                        if (ShowParentFolder)
                            AddParentFolderItem();
                        if (ViewState == ViewState.Tile)
                            m_LargeImageListHelper.SetSystemImageList(this);
                        Items.AddRange(items);
                    }
                    finally
                    {
                        // EndUpdate and the refreshing flag are reset here on success and on
                        // failure, and pending items are dropped either way.
                        EndUpdate();
                        base.m_IsRefreshing = false;
                        m_PendingItems.Clear();
                    }
                    // In design mode, details are loaded for every item at once.
                    if (DesignMode)
                        foreach (ShellListItem item in Items)
                            CompleteDetails(item);

                    // Small selections are restored after the items exist. For example, with 3
                    // paths saved, null was passed to AddItems and the 3 paths are added back
                    // here; with 80, they were already matched during enumeration.
                    if (SelectedFiles.Count <= 50)
                        SelectedFiles.Add(additionalSelected);

                    OnPopulated();
                    // Watching starts on the new folder only after the list is filled.
                    if (AutomaticRefresh)
                        this.ShellChangeNotifier.RootParent = FolderIdList;
                }
                finally
                {
                    // Handles exceptions thrown before the inner try, for example in InitColumns
                    // or AddItems, where the inner finally did not run. The flag test stops
                    // EndUpdate from running twice.
                    if (base.m_IsRefreshing)
                    {
                        EndUpdate();
                        base.m_IsRefreshing = false;
                    }
                    m_SuppressRefresh = false;
                    // Notifications resume only when AutomaticRefresh is on and the control is not
                    // in design mode.
                    ShellChangeNotifier.Enabled = AutomaticRefresh && !this.DesignMode;
                }
            }
        }
        /// <summary>
        /// Refreshes the whole ShellListView's contents. Only changes will be applied.
        /// </summary>
        [Description("Performs a quick refresh of the contents of the ShellListView.")]
        public override void SmartRefresh()
        {
            // Returns when the control is disabled, a full refresh is running, or refreshes are
            // suppressed by a label edit or disposal.
            if (!Enabled || m_SuppressRefresh || base.m_IsRefreshing)
                return;

            // Lists with more than 500 items are fully reloaded instead, with window drawing
            // locked so the list does not flicker. The scroll position is restored only if it is
            // still a valid index; for example, 700 is not restored when the list now holds 650
            // items.
            if (Items.Count > 500)
            {
                int scrollPos = VerticalScrollPos;
                ShellApi.NativeMethods.LockWindowUpdate(this.Handle);
                try
                {
                    FullRefresh();
                    if (scrollPos > -1 && scrollPos <= Items.Count - 1)
                        VerticalScrollPos = scrollPos;
                }
                finally
                {
                    ShellApi.NativeMethods.LockWindowUpdate(IntPtr.Zero);
                }
                return;
            }

            // Collects the paths of cut items that have disappeared, so they can be reported after
            // the sweep.
            PathCollection selected = new PathCollection();

            // Mark phase: each item's flag is cleared, and enumeration sets it again for items
            // that still exist. The ".." item is left out.
            foreach (ShellListItem item in Items)
                if (!(item is ShellListParentFolderItem))
                    item.m_AddedInvoked = false;

            try
            {
                // Items not yet in the list are created through AddShellItem and wait in
                // m_PendingItems. A SystemException during enumeration ends the loop but not the
                // refresh.
                while (m_ShellBrowser.Next())
                {
                    if (!ShouldShowItem(m_ShellBrowser))
                        continue;

                    ShellListItem item = ItemOfPidl(m_ShellBrowser.ItemIdList) as ShellListItem;
                    if (item == null)
                    {
                        AddShellItem();
                        continue;
                    }
                    item.m_AddedInvoked = true;

                    // In the Drives folder, the display names of existing entries are read again.
                    if (m_ShellBrowser.FolderIdList.IsSpecialFolder(ShellFolder.Drives))
                        item.Text = m_ShellBrowser.GetShellObjectName();
                    if (ViewState == ViewState.Thumbnails && (DateTime.Now - m_ShellBrowser.GetLastChangeDate()).Seconds < 0.0002)
                        item.CompleteDetails(this);
                }
            }
            catch (SystemException)
            {
            }
            try
            {
                // Newly found items are added in one batch, and the pending list is cleared even
                // if adding fails.
                ListViewItem[] items = new ListViewItem[m_PendingItems.Count];
                m_PendingItems.CopyTo(items);
                if (items.Length > 0)
                    Items.AddRange(items);

                // Any addition after a drag has left the control is recorded, so OnMouseUp skips
                // its extra SmartRefresh.
                if (m_DragLeaveOccurred)
                    m_ListChangedAfterDragLeave = true;
            }
            finally
            {
                m_PendingItems.Clear();
            }
            // Sweep phase: check states are refreshed for every item, and items whose flag stayed
            // false are removed.
            foreach (ShellListItem item in Items)
            {
                if (item == null)
                    continue;
                item.RefreshCheckState();
                if (item.m_AddedInvoked)
                    continue;
                // Removed items that were marked Cut are gathered and reported with Cut and
                // Remove, for example after a cut-and-paste moved them into another folder.
                if (item.Cut)
                    selected.Add(item.FullPath);
                item.Remove();
                if (m_DragLeaveOccurred)
                    m_ListChangedAfterDragLeave = true;
            }
            if (selected.Count > 0)
                OnOperation(ShellOperation.Cut | ShellOperation.Remove, selected, String.Empty);
        }
        /// <summary>
        /// Performs autoresizing of a column.
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="headerAutoResize"></param>
        public void AutoResizeColumn(int columnIndex, ColumnHeaderAutoResizeStyle headerAutoResize)
        {
            // The list is brought up to date first so widths match the current contents. Resizing
            // is skipped for an empty list.
            SmartRefresh();
            if (Items.Count > 0)
                base.AutoResizeColumn(columnIndex, headerAutoResize);
        }

        /// <summary>
        /// Performs autoresizing of all columns.
        /// </summary>
        /// <param name="headerAutoResize"></param>
        public void AutoResizeColumns(ColumnHeaderAutoResizeStyle headerAutoResize)
        {
            // Same as AutoResizeColumn but for every column: refresh first, then resize only when
            // items exist.
            SmartRefresh();
            if (Items.Count > 0)
                base.AutoResizeColumns(headerAutoResize);
        }
        /// <summary>
        /// Gets called if the active folder should change.
        /// </summary>
        /// <param name="p_ItemIdList">An ItemIdList structure</param>
        [Description("Gets called if the active folder should change.")]
        public override void FolderChanged(ItemIdList p_ItemIdList)
        {
            // && binds tighter than ||, so the call returns for a null or invalid list, or for the
            // folder already shown when the list has items. An empty list is loaded even for the
            // same folder.
            if (p_ItemIdList == null || p_ItemIdList.IsInvalid || p_ItemIdList.CompareTo(FolderIdList) == 0 && Items.Count > 0)
                return;

            try
            {
                m_ShellBrowser.FolderIdList = p_ItemIdList;
                // Before the handle exists, the folder is only stored and nothing is loaded.
                if (!this.IsHandleCreated)
                {
                    return;
                }
                SelectedItems.Clear();
                InformPathChanged();
                FullRefresh();
            }
            catch (DirectoryNotFoundException)
            {
                // If the folder no longer exists, the list is emptied; the folder id may already
                // have been replaced.
                Items.Clear();
            }
        }
        /// <summary>
        /// Gets called if the selected file should change.
        /// </summary>
        /// <param name="p_ItemIdList"></param>
        [Description("Gets called if the selected file should change.")]
        public override void SelectedFileChange(ItemIdList p_ItemIdList)
        {
            // Both selections are always cleared. A new item is selected only if its parent is the
            // folder shown, otherwise the list ends up with nothing selected.
            SelectedFiles.Clear();
            SelectedItems.Clear();

            if (p_ItemIdList == null)
                return;

            if (!m_ShellBrowser.FolderIdList.Equals(p_ItemIdList.Parent))
                return;

            m_ShellBrowser.AbsoluteItemIdList = p_ItemIdList;
            SelectPidl(p_ItemIdList.LastPart());
        }
        /// <summary>
        /// Restarts the refresh timer unless the control is in design mode.
        /// </summary>
        protected void FileChange()
        {
            if (this.DesignMode)
                return;
            m_Settings.RefreshTimer.Stop();
            m_Settings.RefreshTimer.Start();
        }
        #endregion
        /// <summary>
        /// Compare two ShellListItem objects with their ItemIdList with eachother. User added columns will be compared by the item's SubItem strings at the SortColumn index.
        /// </summary>
        [Description("Compare two ShellListItem objects with their ItemIdList with eachother. User added columns will be compared by the item's SubItem strings at the SortColumn index.")]
        public override int Compare(object x, object y)
        {
            // A negative sort column makes every pair equal. A null second item sorts after a
            // valid first one, and the ".." item sorts first in both directions because the order
            // factor is not applied to it. Custom columns compare subitem strings, Libraries on
            // Vista and later compare variant values for columns above 0, and everything else is
            // compared by the shell using the column index.
            int sortColumn = SortColumn;
            if (sortColumn < 0)
                return 0;
            ShellListItem i1 = x as ShellListItem;
            ShellListItem i2 = y as ShellListItem;
            if (i1 == null)
                return 0;
            if (i2 == null)
                return 1;
            if (i1 is ShellListParentFolderItem)
                return -1;
            if (i2 is ShellListParentFolderItem)
                return 1;

            // The factor flips the sign for descending order; for example, a shell result of -1
            // becomes 1.
            int orderMod = Sorting == SortOrder.Ascending ? 1 : -1;
            if (IsCustomColumn(sortColumn))
            {
                return CustomCompare(i1, i2, orderMod);
            }
            if (RenneBex.ShellBrowser.IsVistaOrLater && SortColumn > 0 && FolderIdList.HasFolderId(ShellFolder.Libraries))
            {
                object v1 = i1.GetVariantValue(SortColumnShellID, true);
                object v2 = i2.GetVariantValue(SortColumnShellID, true);
                return orderMod * ShellApi.NativeMethods.VariantCompare(ref v1, ref v2);
            }
            return orderMod * m_ShellBrowser.ComparePidls(i1.m_RelativeItemIdList, i2.m_RelativeItemIdList, m_SortColumnShellIndex);
        }

        #region Mouse & keyboard
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Runs once after a drag left the control: the list is refreshed unless it already
            // changed, and two private state bits of the base ListView are cleared when both are
            // set. If reflection cannot find the field, that step is skipped.
            if (m_DragLeaveOccurred)
            {
                if (!m_ListChangedAfterDragLeave)
                    SmartRefresh();

                FieldInfo stateField = typeof(ListView).GetField("listViewState", BindingFlags.Instance | BindingFlags.NonPublic);
                if (stateField != null)
                {
                    BitVector32? state = stateField.GetValue(this) as BitVector32?;
                    if (state.HasValue)
                    {
                        const int firstStateBit = 0x00100000;
                        const int secondStateBit = 0x08000000;
                        if (state.Value[firstStateBit] && state.Value[secondStateBit])
                        {
                            BitVector32 newState = state.Value;
                            newState[firstStateBit] = false;
                            newState[secondStateBit] = false;
                            stateField.SetValue(this, newState);
                        }
                    }
                }
                m_ListChangedAfterDragLeave = false;
                m_DragLeaveOccurred = false;
            }

            // The mouse back and forward buttons step through the connector's history, one entry
            // at a time.
            if (e.Button == MouseButtons.XButton1 && this.ShellControlConnector != null)
                this.ShellControlConnector.MoveInHistory(-1);
            if (e.Button == MouseButtons.XButton2 && this.ShellControlConnector != null)
                this.ShellControlConnector.MoveInHistory(1);
            base.OnMouseUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Set to handled by default; each case sets it back to false when it does not use the
            // key, so other handlers still see it.
            e.Handled = true;
            switch (e.KeyCode)
            {
                case Keys.Back:
                    // Backspace goes up a folder when there is no connector or the connector shows
                    // the ".." item; otherwise it steps back in history.
                    if (this.ShellControlConnector == null || this.ShellControlConnector.ShowParentfolderItem)
                        GoUp();
                    else
                        this.ShellControlConnector.MoveInHistory(-1);
                    break;
                case Keys.Return:
                    if (e.Alt)
                        InvokeCommandOnSelected("properties");
                    else
                        InvokeCommandOnSelected("default");
                    break;
                case Keys.Space:
                    // Without checkboxes, Space passes through. With checkboxes, the focused
                    // item's check state is inverted only when a connector is attached.
                    if (!CheckBoxes)
                    {
                        e.Handled = false;
                        break;
                    }
                    if (this.ShellControlConnector != null)
                    {
                        ShellListItem focused = FocusedItem as ShellListItem;
                        if (focused != null)
                            focused.InvertCheckState();
                    }
                    break;
                case Keys.Left:
                    if (e.Alt && this.ShellControlConnector != null)
                        this.ShellControlConnector.MoveInHistory(-1);
                    else
                        e.Handled = false;
                    break;
                case Keys.Up:
                    if (e.Alt)
                        GoUp();
                    else
                        e.Handled = false;
                    break;
                case Keys.Right:
                    if (e.Alt && this.ShellControlConnector != null)
                        this.ShellControlConnector.MoveInHistory(1);
                    else
                        e.Handled = false;
                    break;
                case Keys.Delete:
                    InvokeCommandOnSelected("delete");
                    break;
                case Keys.A:
                    if (e.Control)
                        SelectAll();
                    else
                        e.Handled = false;
                    break;
                case Keys.C:
                    if (e.Control)
                        InvokeCommandOnSelected("copy");
                    else
                        e.Handled = false;
                    break;
                case Keys.V:
                    if (e.Control)
                    {
                        // Ctrl+V pastes into the folder itself, not into a selected item, and asks
                        // the connector to refresh its controls when the paste succeeds.
                        if (InvokeCommandOnFolder("paste") && this.ShellControlConnector != null)
                            this.ShellControlConnector.SmartRefreshControls(this);
                    }
                    else
                        e.Handled = false;
                    break;
                case Keys.X:
                    if (e.Control)
                        InvokeCommandOnSelected("cut");
                    else
                        e.Handled = false;
                    break;
                case Keys.Apps:
                    // Handled follows ShowContextMenu. With nothing selected, the background menu
                    // opens at (0, 0); otherwise the item menu opens. When the shell menu is off,
                    // the control's own ContextMenuStrip opens at the mouse position.
                    e.Handled = ShowContextMenu;
                    if (!ShowContextMenu)
                        break;
                    if (ShellContextMenu)
                    {
                        if (SelectedItems.Count == 0)
                            DisplayBackgroundContextMenu(new Point(0, 0));
                        else
                            DisplayContextMenu();
                    }
                    else if (ContextMenuStrip != null)
                        ContextMenuStrip.Show(Control.MousePosition);
                    break;
                case Keys.F2:
                    InvokeCommandOnSelected("rename");
                    break;
                case Keys.F5:
                    FullRefresh();
                    break;
                case Keys.F10:
                    if (e.Shift && ShowContextMenu)
                        DisplayContextMenu();
                    else
                        e.Handled = false;
                    break;
                default:
                    e.Handled = false;
                    break;
            }
            // The base handler runs even for keys handled here, with Handled telling it whether
            // the key was used.
            base.OnKeyDown(e);
        }

        [Description("Selects all items in a RenneBexList.")]
        public bool SelectAll()
        {
            // Updates and layout are suspended while every item is selected, so the list is
            // redrawn once. The method returns true whenever it completes.
            BeginUpdate();
            this.SuspendLayout();
            try
            {
                foreach (ShellListItem item in Items)
                    item.Selected = true;
            }
            finally
            {
                this.ResumeLayout();
                EndUpdate();
            }
            return true;
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            // Runs the default command on the selection, which for folders opens them in place
            // through InvokeCommandOnSelected.
            InvokeCommandOnSelected("default");
        }
        #endregion

        #region Commands
        /// <summary>
        /// Passes the selected files to the ShellBrowser for a command on multiple objects.
        /// </summary>
        protected bool PrepareMultiObjects()
        {
            // Adds the selected paths to the shell browser's MultiObjects and reports whether that
            // collection ends up non-empty. It does not clear the collection first.
            foreach (string file in SelectedFiles)
                m_ShellBrowser.MultiObjects.Add(file);
            return m_ShellBrowser.MultiObjects.Count > 0;
        }

        [Description("Creates a new directory in the current folder.")]
        public void CreateDir(string p_Name, bool p_EditMode)
        {
            // When edit mode is requested while a label edit is active, that edit is cancelled
            // before the new folder is created.
            if (p_EditMode && FocusedItem != null && m_SuppressRefresh)
                ShellApi.NativeMethods.SendMessage(this.Handle, LVM.LVM_CANCELEDITLABEL, (IntPtr)FocusedItem.Index, IntPtr.Zero);

            // An empty or null name falls back to the resource name for a new folder.
            if (string.IsNullOrEmpty(p_Name))
                p_Name = ResourceUtils.ResourceNewFolder;

            string newPath = RenneBex.IO.Path.Combine(Path, p_Name);
            string folderName = p_Name;
            // Picks the first free name. For example, if "New folder" exists, "New folder (2)" is
            // tried, then "(3)", and so on with no upper limit.
            int counter = 2;
            while (RenneBex.IO.Directory.Exists(newPath))
            {
                folderName = p_Name + " (" + counter + ")";
                newPath = RenneBex.IO.Path.Combine(Path, folderName);
                counter++;
            }
            ShellApi.NativeMethods.CreateDirectory(newPath, ShowErrorMessages);
            // The shell is notified of the new folder, so watchers such as this control's notifier
            // learn about it.
            RenneBex.ShellChangeNotifier.SendChangeNotify(NotificationEvents.FolderCreate, newPath);

            if (!p_EditMode)
                return;

            // In edit mode the list is refreshed first so the new item exists, then the item is
            // found by its text, selected alone and put into label editing. If no item is found,
            // the method ends quietly.
            SmartRefresh();
            ListViewItem newItem = FindItemWithText(folderName);
            if (newItem == null)
                return;
            SelectedItems.Clear();
            newItem.Selected = true;
            newItem.BeginEdit();
        }

        [Description("Creates a new shortcut in the current folder.")]
        public void CreateShortcut(string pName, string pTarget)
        {
            if (string.IsNullOrEmpty(pName))
                pName = ResourceUtils.ResourceNewShortcut;

            // A name ending in "lnk" loses its last 4 characters, so "Shortcut.lnk" gives the base
            // name "Shortcut".
            string baseName = RenneBex.ShellBrowser.HasFileExtension(pName, "lnk") ? pName.Substring(0, pName.Length - 4) : pName;
            string linkPath = RenneBex.IO.Path.Combine(Path, RenneBex.ShellBrowser.EnsureExtension(pName, ".lnk"));
            // Numbered names are tried when the file exists, for example "Shortcut (1).lnk" up to
            // "Shortcut (10).lnk". If all of those exist as well, the method returns without
            // creating anything.
            int counter = 1;
            while (RenneBex.IO.File.Exists(linkPath))
            {
                string candidate = baseName + " (" + counter + ")";
                linkPath = RenneBex.IO.Path.Combine(Path, RenneBex.ShellBrowser.EnsureExtension(candidate, ".lnk"));
                if (counter > 10)
                    return;
                counter++;
            }
            ShellApi.CreateShellShortcut(pTarget, linkPath);
        }

        public bool InvokeCommandOnSelected(string command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            // BeforeInvokeCommand handlers can take over the command; it then counts as successful
            // without touching the shell.
            InvokeCommandEventArgs args = new InvokeCommandEventArgs(command);
            OnBeforeInvokeCommand(args);
            if (args.InvocationProcessed)
                return true;

            if (SelectedItems.Count == 0)
                return false;

            // With only the ".." item selected, the default command goes up a folder, and any
            // other command is reported as successful without doing anything.
            if (SelectedItems.Count == 1 && SelectedItems[0] is ShellListParentFolderItem)
            {
                if (ShellCommand.IsDefault(command))
                    return GoUp();
                return true;
            }

            // While the command runs, a rename started by the shell is routed to
            // RenameListViewItem. The handler is removed again after the command.
            if (LabelEdit)
                m_ShellBrowser.RenameItemSelected += new EventHandler(RenameListViewItem);

            bool result = false;
            PathCollection paths = null;
            // The affected paths are captured before the command runs: the clipboard files for
            // paste and the selection for delete. These are passed to OnOperationForShellCommand
            // afterwards.
            if (ShellCommand.IsPaste(command))
                paths = new PathCollection(Clipboard.GetFileDropList());
            else if (ShellCommand.IsDelete(command))
                paths = new PathCollection((IEnumerable<string>)SelectedFiles);

            if (SelectedItems.Count == 1)
            {
                // For a single item, the shell browser is positioned on it; commands other than
                // default and open go straight to its context menu.
                m_ShellBrowser.ItemIdList = SelectedItems[0].m_RelativeItemIdList;
                if (!ShellCommand.IsDefault(command) && !ShellCommand.IsOpen(command))
                {
                    result = m_ShellBrowser.InvokeContextMenuCommand(command);
                }
                else if (m_ShellBrowser.IsFolder
                    && (!RenneBex.ShellBrowser.HasFileExtension(this.ShellBrowser.ObjectName, ".zip") || !FileSystemOnly)
                    && this.ShellBrowser.SpecialFolder != ShellFolder.BitBucket
                    && m_ShellBrowser.IsEnumerable)
                {
                    try
                    {
                        if (m_ShellBrowser.BrowseObject())
                        {
                            InformPathChanged();
                            FullRefresh();
                            result = true;
                        }
                    }
                    catch (DirectoryNotFoundException)
                    {
                        Items.Clear();
                        result = false;
                    }
                }
                else if (m_ShellBrowser.IsLink()
                    && m_ShellBrowser.AbsoluteItemIdList != null
                    && m_ShellBrowser.AbsoluteItemIdList.LinkTarget.IsFolder)
                {
                    m_ShellBrowser.FolderIdList = m_ShellBrowser.AbsoluteItemIdList.LinkTarget;
                    InformPathChanged();
                    FullRefresh();
                    result = true;
                }
                else
                {
                    // Anything else, such as a plain file, runs the shell command; PathChanged is
                    // raised when it succeeds.
                    result = m_ShellBrowser.InvokeContextMenuCommand(command);
                    if (result)
                        OnPathChanged();
                }
            }
            else if (PrepareMultiObjects())
            {
                result = m_ShellBrowser.InvokeContextMenuCommand(command);
            }

            // Delegate equality lets a new delegate for the same method remove the one added
            // earlier.
            m_ShellBrowser.RenameItemSelected -= new EventHandler(RenameListViewItem);
            if (!result)
                return result;

            // For paste, the first selected item is reported as the target.
            string target = null;
            if (ShellCommand.IsPaste(command))
                target = SelectedItems[0].FullPath;
            OnOperationForShellCommand(command, paths, target);
            // When automatic refresh is off, a delete restarts the refresh timer so the list still
            // updates.
            if (ShellCommand.IsDelete(command) && !AutomaticRefresh)
                FileChange();
            return result;
        }

        public bool InvokeCommandOnFolder(string command)
        {
            // A separate browser positioned on the folder itself runs the command, so
            // m_ShellBrowser's current item is not disturbed. The using block disposes the
            // separate browser afterwards.
            using (ShellBrowser folderBrowser = new ShellBrowser())
            {
                folderBrowser.AbsoluteItemIdList = m_ShellBrowser.FolderIdList;
                // The clipboard files and the selection are read before the command, because paste
                // and delete can change them.
                StringCollection clipboardFiles = Clipboard.GetFileDropList();
                PathCollection selectedFiles = SelectedFiles;
                bool result = folderBrowser.InvokeContextMenuCommand(command);
                if (result)
                {
                    PathCollection paths = null;
                    if (ShellCommand.IsPaste(command))
                        paths = new PathCollection(clipboardFiles);
                    else if (ShellCommand.IsDelete(command))
                        paths = selectedFiles;
                    OnOperationForShellCommand(command, paths, folderBrowser.FullPath);
                }
                return result;
            }
        }

        protected override object GetUIObject(Guid riid)
        {
            // Builds the id lists for the shell's UI object from the selection, skipping the ".."
            // item and invalid ids.
            ItemIdList[] itemIdLists = new ItemIdList[SelectedItems.Count];
            int count = 0;
            foreach (ShellListItem item in SelectedItems)
            {
                if (item is ShellListParentFolderItem || item.RelativeItemIdList.IsInvalid)
                    continue;
                itemIdLists[count++] = item.RelativeItemIdList;
            }
            return m_ShellBrowser.GetUIObject(riid, itemIdLists);
        }

        public override bool GoUp()
        {
            // An empty folder id list has no parent, so the method returns false, as it does when
            // the browser cannot move up.
            if (FolderIdList.Count == 0)
                return false;
            if (!m_ShellBrowser.SelectParent())
                return false;

            // After SelectParent, the browser's current item is the folder just left. It is
            // selected again after the reload, so the user sees where they came from.
            ItemIdList previousFolder = m_ShellBrowser.ItemIdList;
            InformPathChanged();
            FullRefresh();
            ResetSelectedFiles();
            SelectPidl(previousFolder);
            return true;
        }

        protected void InformPathChanged()
        {
            // Selection and sort order are reset only once the handle exists. The connector and
            // PathChanged handlers are told in both cases.
            if (this.IsHandleCreated)
            {
                SelectedItems.Clear();
                Sorting = SortOrder.Ascending;
            }
            if (this.ShellControlConnector != null)
                this.ShellControlConnector.PathChanged(this, m_ShellBrowser.FolderIdList);
            OnPathChanged();
        }

        protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
        {
            // Blocks SmartRefresh and change notifications while a label is being edited, so a
            // reload cannot discard the edit. OnAfterLabelEdit lifts the block.
            m_SuppressRefresh = true;
            base.OnBeforeLabelEdit(e);
        }

        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            m_SuppressRefresh = false;
            base.OnAfterLabelEdit(e);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null item rather than returning null.
        /// </summary>
        public static string GetFullPath(ShellListBaseItem aItem)
        {
            if (aItem == null)
                throw new ArgumentNullException("aItem");
            return aItem.FullPath;
        }
        #endregion

        #region Details
        protected void CompleteDetails(ShellListItem aItem)
        {
            // Details are always refreshed first. Image indices are then loaded either on the
            // worker pool or directly on the calling thread, depending on UseThreadPool.
            aItem.RefreshDetails();
            if (UseThreadPool)
                AcquireImageIndecesViaThreadPool(aItem);
            else
                aItem.CompleteDetails(this);
        }
        protected void AcquireImageIndecesViaThreadPool(ShellListItem aItem)
        {
            // Nothing is queued when details are already complete, or while m_SetListItem is set.
            // m_SetListItem marks work already queued for the item and is cleared by
            // ProcessWorkItem when the work finishes.
            if (aItem.DetailsCompleted)
                return;
            if (aItem.m_SetListItem != null)
                return;

            WaitCallback wcb = new WaitCallback(ProcessWorkItem);
            var workItem = new UserWorkItemState();
            workItem.item = aItem;
            workItem.absoluteItemList = aItem.AbsoluteItemIdList;
            aItem.m_SetListItem = wcb;
            // The WorkerTag lets FullRefresh cancel every queued job of this control with one
            // call.
            WorkerThreadPool.Instance.QueueUserWorkItem(wcb, workItem, WorkerTag);
        }
        void ProcessWorkItem(object objWorkItem)
        {
            // Runs on a worker thread with the id list taken when the work was queued, then clears
            // the queued marker so the item may be queued again.
            UserWorkItemState workItem = (UserWorkItemState)objWorkItem;
            var item = workItem.item;
            item.CompleteDetailsOnly(this, workItem.absoluteItemList, false);
            item.m_SetListItem = null;
        }
        /// <summary>
        /// Enumerates the current folder and creates the ShellListItems.
        /// </summary>
        /// <returns>false, if the access to the folder was denied.</returns>
        bool AddItems(PathCollection additionalSelected)
        {
            // Each enumerated object goes through AddShellItem. When a collection is given, the
            // new item is selected if its id list name is in it. Access denied returns false, and
            // FullRefresh then climbs to the parent.
            try
            {
                while (m_ShellBrowser.Next())
                {
                    ShellListItem UserData = AddShellItem();
                    if (additionalSelected != null && UserData != null && UserData.AbsoluteItemIdList != null)
                        UserData.Selected = additionalSelected.Contains(UserData.AbsoluteItemIdList.Name);
                }
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
        /// <summary>
        /// Creates a new ShellListItem and initializes it with the values of <see cref="m_ShellBrowser"/>.
        /// </summary>
        protected ShellListItem AddShellItem()
        {
            // Objects with an empty display name are skipped.
            string itemName = m_ShellBrowser.GetShellObjectName();
            if (string.IsNullOrEmpty(itemName))
                return null;
            // On Windows 7 and later, on the desktop, the Control Panel folder and the
            // all-elements entry are not listed; their names are matched without regard to case in
            // the current culture.
            if (RenneBex.ShellBrowser.IsWindows7OrLater && m_ShellBrowser.FolderIdList.IsSpecialFolder(ShellFolder.Desktop))
            {
                if (itemName.Equals(ResourceUtils.ResourceControlPanel, StringComparison.CurrentCultureIgnoreCase) && this.ShellBrowser.IsFolder)
                    return null;
                if (itemName.Equals(ResourceUtils.ResourceAllControlPanelElements, StringComparison.CurrentCultureIgnoreCase))
                    return null;
            }
            if (!ShouldShowItem(m_ShellBrowser))
                return null;

            ShellListItem UserData = new ShellListItem(m_ShellBrowser.AbsoluteItemIdList, m_ShellBrowser.ItemIdList, itemName as string, m_ShellBrowser.IsFolder);
            // Subitems are built only when AddItem handlers exist, so those handlers see a filled
            // item before deciding.
            if (m_AddItem != null)
                UserData.EnsureSubItems(this);
            if (!OnAddItem(UserData))
                return null;

            // Accepted items are queued rather than added, and the caller adds the whole batch.
            m_PendingItems.Add(UserData);
            return UserData;
        }
        #endregion
        #region Column setup
        protected void AddParentFolderItem()
        {
            // The ".." item is added only when no connector is attached or the connector allows
            // it, and never for an empty folder id list. It is added straight to Items, ahead of
            // the pending batch.
            if (ShellControlConnector == null || ShellControlConnector.ShowParentfolderItem)
            {
                if (FolderIdList.Count <= 0)
                    return;
                ShellListParentFolderItem item = new ShellListParentFolderItem();
                item.CheckState = CheckState.None;
                Items.Add(item);
                CompleteDetails(item);
            }
        }

        void AddDefaultColumns()
        {
            // Probes the first 290 column indices and adds a header, with its default width, for
            // each one the shell reports as visible by default.
            for (int index = 0; index < 290; index++)
            {
                int width;
                if (IsColumnVisibleByDefault(index, out width))
                {
                    InternalColumns.AddHeader(index).Width = width;
                }
            }
        }

        bool AddVisibleColumns()
        {
            // Uses the visible columns and widths cached for this folder, skipping custom column
            // ids. A header without a shell index makes the method return false, and InitColumns
            // then falls back to the default columns.
            SHCOLUMNID[] visible = m_SpecialFolderViewCache[this.ShellBrowser.FolderIdList].VisibleColumns;
            for (int index = 0; index < visible.Length; index++)
            {
                SHCOLUMNID shColumn = visible[index];
                if (shColumn.IsCustomId())
                    continue;

                RenneBexColumnHeader header = InternalColumns.AddHeader(shColumn);
                if (header.ShellIndex < 0)
                    return false;
                header.Width =
                    m_SpecialFolderViewCache[this.ShellBrowser.FolderIdList].ColumnWidths[header.ShellIndex];
            }
            return true;
        }
        protected override void InitColumns()
        {
            // Columns are only built in Details and Tile views; in Tile view, only when there are
            // no shell columns yet.
            if (ViewState != ViewState.Details && ViewState != ViewState.Tile)
                return;
            if (ViewState == ViewState.Tile && NumShellColumns > 0)
                return;
            BeginUpdate();
            try
            {
                // The first build, or a folder without cached columns, gets the default columns.
                // The initial sort column is applied once; it is then set to -2 so the >= -1 test
                // fails on later builds.
                bool find = !base.m_ColumnsCreated;
                ClearColumns();
                if (find || m_SpecialFolderViewCache[this.ShellBrowser.FolderIdList].VisibleColumns == null)
                {
                    AddDefaultColumns();
                    if (m_InitialSortColumnIndex >= -1)
                    {
                        SortColumn = m_InitialSortColumnIndex;
                        m_InitialSortColumnIndex = -2;
                    }
                    SaveHeaderInfo();
                }
                else if (!AddVisibleColumns())
                {
                    ClearColumns();
                    AddDefaultColumns();
                }
            }
            finally
            {
                // m_ColumnsCreated is updated, the columns are sized and updates resume even if
                // building the columns failed.
                base.m_ColumnsCreated = Columns.Count > 0;
                DoAutoSizeColumn();
                EndUpdate();
            }
            OnCreateColumns();
        }
        #endregion

        #region Drag & drop
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            // Without shell drag and drop the base handling runs. With AllowDrag off, nothing
            // happens.
            if (!ShellDragDrop)
            {
                base.OnItemDrag(e);
                return;
            }
            if (!AllowDrag)
                return;

            try
            {
                // The shell data object is built from the selection. A FileNotFoundException
                // leaves it null, and the drag is abandoned.
                m_DraggedDataObject = GetUIObject(ShellApi.IID_IDataObject) as System.Runtime.InteropServices.ComTypes.IDataObject;
            }
            catch (FileNotFoundException)
            {
            }
            if (m_DraggedDataObject == null)
                return;

            try
            {
                // Starts from Copy, Move, Link and Scroll and keeps only the effects every
                // selected item allows. For example, items allowing Copy|Link and Copy|Move leave
                // Copy, plus any Scroll both allow.
                DragDropEffects effects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll;
                foreach (ShellListBaseItem item in SelectedItems)
                {
                    if (item is ShellListParentFolderItem)
                        continue;
                    m_ShellBrowser.ItemIdList = item.m_RelativeItemIdList;
                    effects &= m_ShellBrowser.GetDragEffects();
                }

                base.OnItemDrag(e);
                int result;
                // On Vista and later the shell's own drag loop is used; earlier systems use the
                // WinForms DoDragDrop.
                if (RenneBex.ShellBrowser.IsVistaOrLater)
                    ShellApi.NativeMethods.SHDoDragDrop(this.Handle, m_DraggedDataObject, null, (int)effects, out result);
                else
                    result = (int)this.DoDragDrop(m_DraggedDataObject, effects);

                DragDropEffects performed = (DragDropEffects)result;
                if (performed == DragDropEffects.None)
                    return;

                // The result becomes a Drag operation, with Copy added for copies and Move plus
                // Remove added for moves. No operation is reported when nothing was dropped.
                ShellOperation operation = ShellOperation.Drag;
                if ((performed & DragDropEffects.Copy) != 0)
                    operation |= ShellOperation.Copy;
                if ((performed & DragDropEffects.Move) != 0)
                    operation |= ShellOperation.Move | ShellOperation.Remove;
                OnOperation(operation, new DataObject(m_DraggedDataObject).GetFileDropList(), (string)null);
            }
            finally
            {
                // Cleared on every exit, because GetDropTarget and OnDragOver treat a non-null
                // value as a drag that started in this control.
                m_DraggedDataObject = null;
            }
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            if (this.DesignMode)
                return;
            if (!ShellDragDrop)
            {
                base.OnDragOver(drgevent);
                return;
            }

            // Click detection is reset while something is dragged over the list.
            m_DetectRightClick = false;
            m_DetectLeftClick = false;
            try
            {
                Point clientPoint = this.PointToClient(new Point(drgevent.X, drgevent.Y));
                ShellListItem item = (ShellListItem)GetItemAt(clientPoint.X, clientPoint.Y);
                DragDropEffects effect = drgevent.AllowedEffect;
                // The effect is limited to CopyMode unless CopyMode is All.
                if (CopyMode != DragDropEffects.All)
                    effect &= CopyMode;

                // While auto-scrolling, the method returns without updating the effect; the
                // finally block still runs the base handler.
                if (AutoScrollDelay > 0 && drgevent.Y > 0 && ShellApi.CheckAutoScroll(this, clientPoint, AutoScrollDelay))
                    return;

                // When the item under the cursor changes, or there is no target yet, the old
                // target gets DragLeave and the new one gets DragEnter. A failed DragEnter leaves
                // no target.
                if ((object)DropItem != item || _DropTarget == null)
                {
                    if (_DropTarget != null)
                    {
                        _DropTarget.DragLeave();
                        _DropTarget = null;
                    }
                    _DropTarget = GetDropTarget(item);
                    if (_DropTarget != null)
                    {
                        if (ShellApi.Succeeded(_DropTarget.DragEnter(m_DroppedDataObject, drgevent.KeyState, default(POINTL), ref effect)))
                            DropItem = item;
                        else
                            _DropTarget = null;
                    }
                    else if (RenneBex.ShellBrowser.IsVistaOrLater && m_DraggedDataObject == null && drgevent.X >= 0)
                    {
                        OnDragOver(new DragEventArgs(drgevent.Data, drgevent.KeyState, -1, -1, drgevent.AllowedEffect, drgevent.Effect));
                        return;
                    }
                    else
                    {
                        _DropTarget = null;
                        IDropTarget dropTarget = DropItem as IDropTarget;
                        if (dropTarget != null)
                            dropTarget.IsDropTarget = false;
                    }
                }

                // Without a target, the drop is refused by setting the effect to None.
                if (_DropTarget != null)
                    _DropTarget.DragOver(drgevent.KeyState, default(POINTL), ref effect);
                else
                    effect = DragDropEffects.None;
                drgevent.Effect = effect;
            }
            finally
            {
                // The base handler runs on every path, including the auto-scroll return.
                base.OnDragOver(drgevent);
            }
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            if (this.DesignMode)
                return;
            if (!ShellDragDrop)
            {
                base.OnDragDrop(drgevent);
                return;
            }

            // When no effect is possible, the drop is treated as a drag leave and the current
            // target is released.
            BaseOnDragDrop(drgevent);
            if (drgevent.Effect == DragDropEffects.None)
            {
                OnDragLeave(drgevent);
                return;
            }

            // Allowed effects are limited by CopyMode the same way as in OnDragOver.
            PathCollection droppedFiles = new PathCollection(drgevent.Data);
            DragDropEffects allowed = drgevent.AllowedEffect;
            if (CopyMode != DragDropEffects.All)
                allowed &= CopyMode;

            string target = null;
            bool dropped = false;
            BeforeShellDropEventArgs beforeDrop = new BeforeShellDropEventArgs(DropItem, droppedFiles, drgevent.Data);
            DragDropEffects performed = DragDropEffects.None;
            if (_DropTarget != null)
            {
                // BeforeShellDrop handlers can veto the shell drop through ExecuteShellDrop.
                OnBeforeShellDrop(beforeDrop);
                if (beforeDrop.ExecuteShellDrop)
                {
                    if (m_DropTargetHelper != null)
                        m_DropTargetHelper.DragLeave();
                    System.Runtime.InteropServices.ComTypes.IDataObject dataObject = drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject;
                    dropped = ShellApi.Succeeded(_DropTarget.Drop(dataObject, drgevent.KeyState, new POINTL(drgevent.X, drgevent.Y), ref allowed));
                    // The effect the shell actually performed is read from the "Performed
                    // DropEffect" data as a 4-byte value. Data too short for that throws an
                    // ArgumentException, which is ignored and leaves the effect at None.
                    MemoryStream stream = (MemoryStream)drgevent.Data.GetData("Performed DropEffect");
                    if (stream != null)
                    {
                        byte[] bytes = stream.ToArray();
                        try
                        {
                            performed = (DragDropEffects)(int)BitConverter.ToUInt32(bytes, 0);
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
            }

            // The dropped paths are kept in m_Settings, so OnRefreshTimerElapsed can select them
            // after the next refresh.
            if (m_Settings.DroppedFiles == null)
                m_Settings.DroppedFiles = new List<string>();
            else
                m_Settings.DroppedFiles.Clear();
            m_Settings.DroppedFiles.AddRange(droppedFiles);
            // The target is the item under the cursor, or the shown folder when the drop lands on
            // the background.
            if (DropItem != null)
                target = DropItem.FullPath;
            else
                target = Path;

            base.OnDragDrop(drgevent);
            ShellOperation operation = ShellOperation.Drop;
            // No operation is reported unless the shell drop ran and succeeded.
            if (!dropped || !beforeDrop.ExecuteShellDrop)
                return;

            // When the shell reports no effect, the allowed effects are used instead. Only an
            // exact Move or Copy adds a flag; a combination such as Copy|Move is reported as a
            // plain Drop.
            if (performed == DragDropEffects.None && allowed != DragDropEffects.None)
                performed = allowed;
            if (performed != DragDropEffects.None)
            {
                if (performed == DragDropEffects.Move)
                    operation |= ShellOperation.Move;
                if (performed == DragDropEffects.Copy)
                    operation |= ShellOperation.Copy;
            }
            OnOperation(operation, droppedFiles, target);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            if (this.DesignMode)
                return;
            if (!ShellDragDrop)
            {
                base.OnDragLeave(e);
                return;
            }
            // The current target is released and the leave is recorded, so OnMouseUp can refresh
            // after the drag.
            if (_DropTarget != null)
            {
                _DropTarget.DragLeave();
                _DropTarget = null;
            }
            m_DragLeaveOccurred = true;
            base.OnDragLeave(e);
        }

        internal IOleDropTarget GetDropTarget(ShellListBaseItem item)
        {
            // A drop on the background targets the shown folder itself, except for drags that
            // started in this list, which get no target. The browser moves to the parent so the
            // shown folder becomes its current item, and BrowseObject then moves back into it.
            if (item == null)
            {
                if (m_DraggedDataObject != null)
                    return null;
                m_ShellBrowser.SelectParent();
                IOleDropTarget folderTarget = (IOleDropTarget)m_ShellBrowser.GetOleDropTarget();
                m_ShellBrowser.BrowseObject();
                return folderTarget;
            }

            if (item is ShellListParentFolderItem)
            {
                // For the ".." item, a separate browser moves up twice, so its current item is the
                // parent of the shown folder, and that folder becomes the drop target.
                using (ShellBrowser parentBrowser = new ShellBrowser())
                {
                    parentBrowser.FolderIdList = m_ShellBrowser.FolderIdList;
                    parentBrowser.SelectParent();
                    parentBrowser.SelectParent();
                    return (IOleDropTarget)parentBrowser.GetOleDropTarget();
                }
            }

            // Any other item is its own drop target; m_ShellBrowser is left positioned on it.
            m_ShellBrowser.ItemIdList = item.RelativeItemIdList;
            return (IOleDropTarget)m_ShellBrowser.GetOleDropTarget();
        }
        #endregion

        /// <summary>
        /// Sorts the ShellListView. If no sort order is set, the items are sorted ascending.
        /// </summary>
        public void Sort()
        {
            // A control with no sort order is switched to ascending before sorting, so Compare's
            // order factor is 1.
            if (Sorting == SortOrder.None)
                Sorting = SortOrder.Ascending;

            base.Sort();
        }
    }
}
