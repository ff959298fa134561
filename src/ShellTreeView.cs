/*
 * A Windows Forms tree view that shows shell folders and fills a node's children only when that
 * node is first expanded. It stays in step with the file system through a shell change notifier.
 * The notifier's filter and handler are set once the window handle exists, and each notification
 * becomes a GotoFolderIdList action: delete, refresh, add or refresh parent. A label edit is
 * checked with CanRename before the edit box opens, and the rename runs after the edit. A one-shot
 * timer later reports a path change for the selected node.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace RenneBex {
    [System.Drawing.ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexTree16.gif")]
    [Description("The ShellTreeView Component is an Explorer compatible filetree supporting the win32 shell extensions and much more")]
    public partial class ShellTreeView : System.Windows.Forms.TreeView, IShellControl, ISupportInitializeNotification, ISupportInitialize, IComparer {
        private const int TIMER_DELAY_INTERVALL = 500;
        private const int PATH_CHANGED_TIMER_INTERVAL = 1;
        private const int SELECTION_LIST_CONNECT_WAIT_TIME = 500;
        private const int IMAGE_INDEX_COMPLUTER = 19;
        private const int IMAGE_INDEX_NETWORK = 35;
        /// <summary>
        /// Win32 tree view message that returns the handle of the label edit box; OnBeforeLabelEdit
        /// sends it to reach that box.
        /// </summary>
        private const int TVM_GETEDITCONTROL = 0x110F;

        /// <summary>
        /// Template for the temporary ShellBrowser built in OnBeforeLabelEdit; after a rename its
        /// Folder is compared with the selected node's FullPath.
        /// </summary>
        private ShellBrowser m_shellBrowser = new ShellBrowser();
        private ShellFolder m_rootedAt = ShellFolder.Unknown;

        private string m_currentClipboardPath;
        private ShellChangeNotifier m_shellChangeNotifier = new ShellChangeNotifier();
        private SystemImageListHelper m_shlImageListHelper = new SystemImageListHelper(SystemImageListSize.SmallIcons);

        /// <summary>
        /// Fires once per start: its Tick handler disables it again before calling
        /// InformPathChanged for the selected node.
        /// </summary>
        private System.Windows.Forms.Timer m_pathChangedTimer = new System.Windows.Forms.Timer();

        RenneBex.Com.IDropTargetHelper m_dropTargetHelper;

        System.Runtime.InteropServices.ComTypes.IDataObject m_dataObject;
        bool m_blockDragDrop = true;
        DragDropEffects m_dropEffect = DragDropEffects.All;

        private ShellTreeNode m_singleSelectionStart;
        // Drag images
        private int m_draggedImageIndex = 0;

        // Context menus
        ContextMenuStrip m_contextMenuStrip;

        private ShellTreeNode m_activeOrSelectedNode;
        private ShellTreeNode m_contextNode;

        private MultipleRoots m_multipleRoots;
        /// <summary>
        /// Set through a ref argument by SetEditableCaption when editing starts; OnAfterLabelEdit
        /// cancels any edit whose final label equals it, so unchanged text never triggers a rename.
        /// </summary>
        private string m_previewedLabel = String.Empty;

        // Labeledit
        private bool m_isEditing;
        private ArrayList m_receivedTreeRenamedNotifications = new ArrayList();
        private System.Windows.Forms.Timer m_selectionTimer;

        // Event handlers
        private EventHandler<AddTreeNodeEventArgs> m_addTreeNode;
        private EventHandler<UpdateFolderEventArgs> m_folderUpdated;
        private EventHandler<OperationEventArgs> m_operation;
        private EventHandler<InvokeCommandEventArgs> m_invokeCommand;

        private bool m_showFiles;
        private ShellControlConnector m_shellControlConnector;
        private EventHandler m_initialized;
        private bool m_shellDragDrop = true;
        private bool m_useSystemFont = true;
        private bool m_showRootLines;
        private bool m_hideSelection;
        private Color m_selectionBackColor;
        private Color m_selectionForeColor;

        #region Construction
        public ShellTreeView () {
            base.ShowRootLines = false;
            base.ShowLines = false;
            base.HideSelection = false;
            this.ChangeTimerInterval = this.ChangeDelay;

            m_pathChangedTimer.Tick += new System.EventHandler(m_pathChangedTimer_Tick);

            Sorted = false;
            LabelEdit = true;
            AllowDrop = true;
            ShellContextMenu = true;
            m_multipleRoots = RenneBex.MultipleRoots.MultipleRoots;

            this.ShowRootLines = true;

            // Only enabled here; the event filter and the ChangePIDL handler are set in
            // OnHandleCreated.
            this.m_shellChangeNotifier.Enabled = true;

            // Auto drawing.
            this.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            // Mono draws no plus/minus signs for OwnerDrawAll; OwnerDrawText still calls OnDrawNode.
            if (ShellBrowser.IsMono)
                base.DrawMode = TreeViewDrawMode.OwnerDrawText;
            this.UseSystemFont = true;
            this.ShellDragDrop = true;
        }
        #endregion

        /// <summary>
        /// Disabling first makes each start give one tick; resetting to 1 ms restores the short
        /// default, whatever interval the last start used.
        /// </summary>
        void m_pathChangedTimer_Tick(object sender, EventArgs e) {
            this.m_pathChangedTimer.Enabled = false;
            this.m_pathChangedTimer.Interval = 1;
            this.InformPathChanged(this.SelectedNode);
        }

        /// <summary>
        /// Forcing handle creation runs OnHandleCreated, which sets the image list, refreshes check
        /// states and sets up change notification.
        /// </summary>
        internal void Initialize() {
            if (!this.IsHandleCreated) {
                this.CreateHandle();
            }
        }

        /// <summary>
        /// Initialization counts as complete once any root other than ShellFolder.Unknown has been
        /// assigned.
        /// </summary>
        internal bool IsCompletedInitialized() {
            return this.RootedAt != ShellFolder.Unknown;
        }
        #region Overrides

        protected override void OnCreateControl() {
            object newSelection = null;
            base.OnCreateControl();
            // Zero or one node means the tree was never filled below its root, so the root is
            // assigned again to refill it. The old selection is kept as an id list and reselected
            // afterwards.
            if (this.Nodes.Count <= 1) {
                // Get the selected item
                if (this.SelectedNode != null)
                    newSelection = this.SelectedNode.AbsoluteItemIdList;

                // Apply the root again to fill the tree
                this.RootedAt = this.RootedAt;

                // The selection is restored only if its id list is still valid after the refill.
                if (newSelection != null && (newSelection as ItemIdList).IsInvalid == false)
                    this.GotoFolderIdList((ItemIdList)newSelection, GotoFolderIdListAction.Select);
            }
            ((ISupportInitialize)this).EndInit();
        }

        protected override void OnHandleCreated(EventArgs e) {
            NotificationEvents shellChangeEvents;

            base.OnHandleCreated(e);

            // Use the system image list when no image list is assigned
            if (this.ImageList == null)
                this.m_shlImageListHelper.SetSystemImageList(this);

            // A check state looked up before the handle existed was dropped (see
            // ShellTreeNode.RefreshCheckState), so the states are read again now.
            if (this.CheckBoxes)
                this.Refresh(RefreshLevel.Checkboxes);

            // Add events to be listen for
            this.m_shellChangeNotifier.EventFilter =
                        NotificationEvents.FileDelete
                    | NotificationEvents.DriveAdd
                    | NotificationEvents.DriveRemove
                    | NotificationEvents.ShellDriveAdd
                    | NotificationEvents.MediaInsert
                    | NotificationEvents.MediaRemove
                    | NotificationEvents.FolderCreate
                    | NotificationEvents.FolderDelete
                    | NotificationEvents.FolderRename
                    | NotificationEvents.FolderUpdate
                    | NotificationEvents.NetShare;

            // FileDelete is already in the base filter; file create and rename events matter only
            // when files are shown as nodes.
            if (this.ShowFiles) {
                shellChangeEvents = NotificationEvents.FileDelete
                    | NotificationEvents.FileCreate
                    | NotificationEvents.FileRename;
                this.m_shellChangeNotifier.EventFilter |= shellChangeEvents;
            }

            this.m_shellChangeNotifier.ChangePIDL += new System.EventHandler<ChangeNotificationPidlEventArgs>(ChangeNotificationHandler);
            this.m_shellChangeNotifier.Recursive = true;
        }

        /// <summary>
        /// The notifier and the connector are released only on an explicit dispose. Worker items
        /// tagged with ThreadedDrawingGuid are ended on both paths.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (this.m_shellChangeNotifier != null)
                    this.m_shellChangeNotifier.Dispose();
                this.ShellControlConnector = null;
            }

            WorkerThreadPool.Instance.TerminateWorkItemsForTag(this.ThreadedDrawingGuid);
            base.Dispose(disposing);
        }

        protected void ChangeNotificationHandler(object sender, ChangeNotificationPidlEventArgs p_changeNotificationEventPidlArgs) {
            // Notifications are dropped during initialization, before a handle exists, during
            // design mode and while a label edit is in progress. While OnAfterLabelEdit sets
            // m_isEditing, the tree's own rename is not handled again here. A null argument is
            // rejected only after these checks.
            if (this.IsInitializing || !this.IsHandleCreated || this.IsEditing)
                return;

            if (this.m_isEditing)
                return;
            if (this.DesignMode)
                return;

            if (p_changeNotificationEventPidlArgs == null)
                throw new System.ArgumentNullException("p_changeNotificationEventPidlArgs");

            switch (p_changeNotificationEventPidlArgs.Event) {
                case NotificationEvents.FileDelete:
                case NotificationEvents.FolderDelete:
                case NotificationEvents.DriveRemove:
                    this.GotoFolderIdList(p_changeNotificationEventPidlArgs.Pidl1, GotoFolderIdListAction.Delete);
                    break;
                case NotificationEvents.FileChange:
                case NotificationEvents.FolderUpdate:
                    this.GotoFolderIdList(p_changeNotificationEventPidlArgs.Pidl1, GotoFolderIdListAction.Refresh);
                    break;
                case NotificationEvents.FileCreate:
                case NotificationEvents.FolderCreate:
                    // If the new item could not be added as a node, the selected node is refreshed
                    // instead.
                    if (!this.GotoFolderIdList(p_changeNotificationEventPidlArgs.Pidl1, GotoFolderIdListAction.Add)) {
                        if (this.SelectedNode != null)
                            this.RefreshNode(this.SelectedNode, false, false);
                    }
                    break;
                case NotificationEvents.NetShare:
                case NotificationEvents.NetUnshare:
                    this.GotoFolderIdList(p_changeNotificationEventPidlArgs.Pidl1, GotoFolderIdListAction.Refresh);
                    break;
                case NotificationEvents.FileRename:
                // Pidl1 is the old location and Pidl2 the new one. Both parents are refreshed,
                // which also covers a move between folders.
                case NotificationEvents.FolderRename:
                    this.GotoFolderIdList(p_changeNotificationEventPidlArgs.Pidl1, GotoFolderIdListAction.RefreshParent);
                    this.GotoFolderIdList(p_changeNotificationEventPidlArgs.Pidl2, GotoFolderIdListAction.RefreshParent);
                    break;
                default:
                    // Any other event in the filter, such as drive add or media insert, refreshes
                    // the parent of the item.
                    this.GotoFolderIdList(p_changeNotificationEventPidlArgs.Pidl1, GotoFolderIdListAction.RefreshParent);
                    break;
            }

            // Keep the selection list in sync with renamed items
            if (this.ShellControlConnector != null
                && ((NotificationEvents.FileRename | NotificationEvents.FolderRename) & p_changeNotificationEventPidlArgs.Event) != 0) {
                // The flags are tested as a bitmask, so either rename event moves the selection
                // entry from the old path to the new one.
                this.ShellControlConnector.SelectionList.PathWasRenamed(
                    p_changeNotificationEventPidlArgs.Pidl1.Path,
                    p_changeNotificationEventPidlArgs.Pidl2.Path);
            }
        }

        /// <summary>
        /// Children are loaded lazily: a DummyHasChildrenTreeNode as the first child marks a folder
        /// not yet filled, and FillFolder replaces it. AutomaticRefresh is off while filling and is
        /// restored in the finally block even if filling throws.
        /// </summary>
        protected override void OnBeforeExpand(TreeViewCancelEventArgs e) {
            ShellTreeNode node;
            bool autoRefreshOld = this.AutomaticRefresh;
            this.AutomaticRefresh = false;
            try {
                node = (ShellTreeNode)e.Node;

                if (node.AbsoluteItemIdList != null) {
                    if (node.AbsoluteItemIdList.IsSpecialFolder(ShellFolder.Network)) {
                        node.m_bExpanded = true; // is expanded.
                        this.EnableWsearchBriefNotification();
                    }
                    if (node.HasChildren) {
                        if (node.Nodes[0] is DummyHasChildrenTreeNode)
                            this.FillFolder(node);
                    }
                    if (this.CheckBoxes) {
                        // Newly filled children take their check state from this node.
                        node.RefreshCheckState(ShellTreeNode.RefreshDirection.DESCEND);
                    }
                } // of itemIdList is not null
            } finally {
                this.AutomaticRefresh = autoRefreshOld;
            }
            base.OnBeforeExpand(e);
        }

        /// <summary>
        /// Clears the flag that OnBeforeExpand sets on network nodes.
        /// </summary>
        protected override void OnBeforeCollapse(TreeViewCancelEventArgs e) {
            ShellTreeNode node = (ShellTreeNode)e.Node;
            node.m_bExpanded = false; // is collapsed.
            base.OnBeforeCollapse(e);
        }

        /// <summary>
        /// Builds a temporary ShellBrowser from the tree's own browser, points it at the node and
        /// cancels the edit when the item cannot be renamed. The browser is disposed in the finally
        /// block.
        /// </summary>
        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e) {
            ShellTreeNode sel;
            IntPtr textBox;

            sel = e.Node as ShellTreeNode;

            if (sel == null)
                return;

            if (sel.AbsoluteItemIdList != null && sel.AbsoluteItemIdList.IsInvalid == false) {
                ShellBrowser sb = null;

                try {
                    sb = new ShellBrowser(this.m_shellBrowser);
                    sb.AbsoluteItemIdList = sel.AbsoluteItemIdList;
                    // When the absolute id list gives no relative id list, the node's own relative
                    // id list is used.
                    if (sb.ItemIdList == null)
                        sb.ItemIdList = sel.RelativeItemIdList;

                    e.CancelEdit = !sb.CanRename();
                } finally {
                    if (sb != null)
                        sb.Dispose();
                }
            }

            // The base event runs after the CanRename check, so subscribers can still cancel or
            // re-enable the edit before the edit box is touched.
            base.OnBeforeLabelEdit(e);
            if (e.CancelEdit)
                return;

            textBox = ShellApi.NativeMethods.SendMessage(new HandleRef(this, this.Handle), TVM_GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero);

            // A zero handle means no edit box is open, so the caption is left alone.
            if (textBox == IntPtr.Zero)
                return;

            ShellControlHelper.SetEditableCaption(textBox, (IShellItem)sel, sel.Text, ref this.m_previewedLabel);
        }

        /// <summary>
        /// m_isEditing stays true for the whole method, so change notifications caused by this
        /// rename are ignored by ChangeNotificationHandler; the finally block clears it.
        /// </summary>
        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e) {
            ShellTreeNode sel;
            PathCollection transferedFiles;

            m_isEditing = true;
            try {
                // For example, when the edit opened with "Docs" and ends as "Docs", the edit is
                // cancelled and no rename runs; a null or empty label is also cancelled.
                if (string.IsNullOrEmpty(e.Label) || this.m_previewedLabel == e.Label)
                    e.CancelEdit = true;
                if (e.CancelEdit == true)
                    return;
                sel = e.Node as ShellTreeNode;
                if (!(sel is ShellTreeNode))
                    e.CancelEdit = true;
                // Subscribers get a "rename" command first. If they mark it processed, the edit is
                // cancelled and the tree does not rename the item itself.
                EventArgs invocationArgs = new InvokeCommandEventArgs("rename");// Give another chance when the label is invalid.
                this.OnBeforeInvokeCommandOnSelected((InvokeCommandEventArgs)invocationArgs);
                if (((InvokeCommandEventArgs)invocationArgs).InvocationProcessed) {
                    e.CancelEdit = true;
                }
                if (e.CancelEdit == false) {
                    transferedFiles = new PathCollection();
                    // The full path is taken before the rename, so the operation event gets both
                    // the old path list and the new path.
                    transferedFiles.Add(sel.FullPath);
                    if (sel.Rename(e.Label, true) == false) {
                        e.CancelEdit = true;
                        // A failed rename reopens the edit box so the user can enter a different
                        // name.
                        sel.BeginEdit(); // Editing was aborted, let it go on.
                    } else {
                        OnOperation(ShellOperation.Rename, transferedFiles, sel.FullPath);
                        // If the selected node's path is the browser's current folder, the change
                        // is reported for the selected node; otherwise for the renamed node.
                        if (this.SelectedNode != null && this.SelectedNode.FullPath.Equals(this.m_shellBrowser.Folder)) {
                            this.InformPathChanged(this.SelectedNode);
                        } else {
                            this.InformPathChanged(sel);
                        }
                    }
                }
                base.OnAfterLabelEdit(e);
            } finally {
                m_isEditing = false;
            }
        }
        #endregion
    }
}
