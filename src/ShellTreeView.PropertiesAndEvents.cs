using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// This Component is an Explorer compatible filetree supporting the win32 shell extensions and much more.
    /// </summary>
    public partial class ShellTreeView : TreeView, IShellControl, ISupportInitializeNotification, ISupportInitialize,
                                         IComparer
    {
        #region Properties

        /// <summary>
        /// Returns the root element of this treeview
        /// </summary>
        [Browsable(false)]
        [Description("Returns the root element of this treeview")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ShellTreeNode RootNode
        {
            get { return Nodes.Count > 0 ? (ShellTreeNode) Nodes[0] : null; }
        }

        /// <summary>
        /// Specifies the delay (in ms) between selection of a node and processing the event.
        /// </summary>
        [DefaultValue(500)]
        [Description("Specifies the delay (in ms) between selection of a node and processing the event.")]
        [Category("ShellBrowser")]
        public int ChangeDelay
        {
            get { return m_settings.ChangeDelay; }
            set
            {
                m_settings.ChangeDelay = value;
                // Keeps the selection timer in step with the delay held by m_settings, so a new delay
                // takes effect on the next selection change.
                ChangeTimerInterval = ChangeDelay;
            }
        }

        /// <summary>
        /// Gets or sets the timer's interval for the processing of the SelectedNodeChanged event.
        /// </summary>
        private int ChangeTimerInterval
        {
            // The timer never holds an interval of 0, so a delay of 0 is stored as
            // PATH_CHANGED_TIMER_INTERVAL and read back as 0; a stored value equal to it therefore
            // also reads as 0.
            get { return m_pathChangedTimer.Interval == PATH_CHANGED_TIMER_INTERVAL ? 0 : m_pathChangedTimer.Interval; }
            set { m_pathChangedTimer.Interval = value == 0 ? PATH_CHANGED_TIMER_INTERVAL : value; }
        }

        /// <summary>
        /// The tree nodes.
        /// </summary>
        [Category("ShellBrowser")]
        [Browsable(false)]
        [Description("Returns a collection containing all child ShellTreeNodes of the ShellTreeNode.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
        public new TreeNodeCollection Nodes
        {
            get { return base.Nodes; }
        }

        /// <summary>
        /// Gets or sets the selected node of the ShellTreeView.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ShellTreeNode SelectedNode
        {
            get { return (ShellTreeNode) base.SelectedNode; }
            set { base.SelectedNode = value; }
        }

        /// <summary>
        /// Gets or sets the selected path.
        /// </summary>
        /// <value>The path.</value>
        [Category("ShellBrowser")]
        [Description("Gets or sets the selected path.")]
        public string SelectedPath
        {
            get
            {
                // While initializing, no node may exist yet, so the path queued in m_settings is reported
                // instead of the selected node's path.
                if (IsInitializing && m_settings.CurrentAbsoluteItemIdList != null)
                {
                    return m_settings.CurrentAbsoluteItemIdList.Path;
                }
                if (SelectedNode == null)
                {
                    return string.Empty;
                }
                // In the designer a desktop-rooted first-level node has no path worth persisting,
                // so an empty string is returned.
                if (SelectedNode.Level == 0 && DesignMode && RootedAt == ShellFolder.Desktop)
                {
                    return string.Empty;
                }
                return SelectedNode.FullPath;
            }
            set
            {
                // An empty or null path is ignored rather than clearing the selection.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                // Setting the same path again does nothing, which avoids a needless navigation.
                if (SelectedPath == value)
                {
                    return;
                }
                IComparable<ItemIdList> result = null;
                try
                {
                    result = new ItemIdList(value);
                }
                catch
                {
                    if (ShowErrorMessages)
                    {
                        throw;
                    }
                }

                if (result == null)
                {
                    return;
                }

                // Before initialization ends the target is only stored in m_settings and applied later;
                // afterwards the tree navigates at once.
                if (IsInitialized)
                {
                    GotoFolderIdList((ItemIdList) result);
                }
                else
                {
                    m_settings.CurrentAbsoluteItemIdList = (ItemIdList) result;
                }
            }
        }

        /// <summary>
        /// Gets or sets the special folder path.
        /// </summary>
        /// <value>The path.</value>
        [Category("ShellBrowser")]
        [Description("Gets or sets the selected folder type.")]
        public ShellFolder SpecialFolder
        {
            get
            {
                ShellFolder result = ShellFolder.Unknown;
                // Same rule as SelectedPath: during initialization the queued item list answers
                // the query.
                if (IsInitializing && m_settings.CurrentAbsoluteItemIdList != null)
                {
                    result = m_settings.CurrentAbsoluteItemIdList.SpecialFolder;
                }
                else if (SelectedNode != null)
                {
                    if (SelectedNode.AbsoluteItemIdList != null)
                    {
                        result = SelectedNode.AbsoluteItemIdList.SpecialFolder;
                    }
                }

                // Invalid is reported as Unknown, so callers see only one "no special folder"
                // value.
                if (result == ShellFolder.Invalid)
                {
                    return ShellFolder.Unknown;
                }
                //return that value
                return result;
            }
            set
            {
                // Unknown, FileSystemFolder and Invalid do not name a concrete folder, so they
                // cannot be navigated to and are ignored.
                if (value == ShellFolder.Unknown)
                {
                    return;
                }
                if (value == ShellFolder.FileSystemFolder)
                {
                    return;
                }
                if (value == ShellFolder.Invalid)
                {
                    return;
                }
                if (SpecialFolder == value)
                {
                    return;
                }
                object result = null;

                try
                {
                    result = new ItemIdList(value);
                }
                catch
                {
                    if (ShowErrorMessages)
                    {
                        throw;
                    }
                }

                if (result is ItemIdList)
                {
                    if (IsInitialized)
                    {
                        // Unlike the SelectedPath setter, this navigation passes
                        // GotoFolderIdListAction.Select explicitly.
                        GotoFolderIdList(result as ItemIdList, GotoFolderIdListAction.Select);
                    }
                    else
                    {
                        m_settings.CurrentAbsoluteItemIdList = (ItemIdList) result;
                    }
                }
            }
        }

        /// <summary>
        /// Automatic refresh when a change in the filesystem occurs.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("Enables the automatic refreshes of the control, e.g. when a file is added or deleted in the " +
                     "current directory.")]
        [DefaultValue(true)]
        public bool AutomaticRefresh
        {
            get { return m_shellChangeNotifier.Enabled; }
            set { m_shellChangeNotifier.Enabled = value; }
        }

        /// <summary>
        /// Autoexpand delay.
        /// </summary>
        [Category("ShellBrowser")]
        [Description(
            "The delay in milliseconds after that a folder is expanded automatically during a drag and drop " +
            "operation.")]
        [DefaultValue(1600)]
        public int AutoExpandDelay
        {
            get { return m_settings.AutoExpandDelay; }
            set { m_settings.AutoExpandDelay = value; }
        }

        /// <summary>
        /// Gets or sets the autoscroll delay. The delay in milliseconds after that the Control scrols automatically when
        /// recognizing dragdrop.
        /// </summary>
        [Category("ShellBrowser")]
        [Description(
            "The delay in milliseconds after that the control scrolls automatically during a drag and drop " +
            "operation.")]
        [DefaultValue(150)]
        public int AutoScrollDelay
        {
            get { return m_settings.AutoScrollDelay; }
            set { m_settings.AutoScrollDelay = value; }
        }

        ///<summary>
        ///Gets or sets the DrawMode for the tree. This is done in the implementation to avoid changing a setting can
        /// corrupt a tree.
        ///</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Description("The value of the DrawMode property must always be TreeViewDrawMode.OwnerDrawAll.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new TreeViewDrawMode DrawMode
        {
            get { return base.DrawMode; }
            set
            {
                // Any value other than OwnerDrawAll is refused; the designer shows a message, and
                // at run time the value is silently replaced.
                if (value != TreeViewDrawMode.OwnerDrawAll)
                {
                    if (DesignMode)
                    {
                        MessageBox.Show(Resources.TreeView_DrawMode);
                    }
                }
                // Always forced, because the tree's drawing relies on owner drawing of all nodes.
                base.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            }
        }

        /// <summary>
        /// Gets or sets the copy mode. When gets true all data objects will be added copied. When its false all data
        /// objects will be moved.
        /// </summary>
        /// <value>The copy mode.</value>
        [Category("ShellBrowser")]
        [Description(
            "Copy mode allows you to control the behaviour when files or folders get dropped.")]
        [DefaultValue(DragDropEffects.All)]
        public DragDropEffects CopyMode
        {
            get { return m_dropEffect; }
            set { m_dropEffect = value; }
        }

        /// <summary>
        /// Gets or sets the context menu string.
        /// </summary>
        /// <value>The context menu.</value>
        [DefaultValue(null)]
        [Category("Behavior")]
        [Description("Gets or sets the System.Windows.Forms.ContextMenuStrip associated with this control")]
        public ContextMenuStrip ContextMenuStrip
        {
            get { return m_contextMenuStrip; }
            set { m_contextMenuStrip = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether shell context menu is shown.
        /// </summary>
        /// <value><c>true</c> if shell context menu; otherwise, <c>false</c>.</value>
        [Category("ShellBrowser")]
        [Description("Indicates whether the Windows ShellContextMenu should be shown or not.")]
        [DefaultValue(true)]
        public bool ShellContextMenu
        {
            get { return m_settings.ShellContextMenuEnabled; }
            set { m_settings.ShellContextMenuEnabled = value; }
        }

        /// <summary>
        /// Gets the current version of the shell browser.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("The current version of the ShellBrowser.")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        public string Version
        {
            // Reports the version of the assembly that contains this control, not of the hosting
            // application.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Gets or sets the multiple roots flag. This indicates if the tree is rooted on desktop and contains the myComputer,
        /// myDocuments and so on or if it is rooted another desired folder.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("Configuration of the roots that are displayed.")]
        [DefaultValue(MultipleRoots.MultipleRoots)]
        public MultipleRoots MultipleRoots
        {
            get { return m_multipleRoots; }

            set
            {
                // Setting the same value again does nothing, which avoids refilling the roots.
                if (m_multipleRoots == value)
                {
                    return;
                }
                m_multipleRoots = value;

                // Multiple roots clear the single-root target (m_rootedAt, m_rootedAtFolder) and show root
                // lines; a single root starts at the desktop with no root lines.
                if (m_multipleRoots == MultipleRoots.MultipleRoots)
                {
                    m_rootedAt = ShellFolder.Unknown;
                    m_rootedAtFolder = string.Empty;
                    ShowRootLines = true;
                }
                else
                {
                    RootedAt = ShellFolder.Desktop;
                    ShowRootLines = false;
                }

                // Roots are rebuilt only once m_settings is initialized; earlier changes are picked up
                // when initialization fills the tree.
                if (m_settings.Initialized)
                {
                    RefreshContents();
                }

                // If the change left nothing selected, a default folder is chosen: the desktop for
                // multiple roots, the drives folder for a single root.
                if (SelectedNode == null)
                {
                    if (m_multipleRoots == MultipleRoots.MultipleRoots)
                    {
                        SpecialFolder = ShellFolder.Desktop;
                    }
                    else
                    {
                        SpecialFolder = ShellFolder.Drives;
                    }
                }
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Is raised, when the content of a folder is updated.
        /// </summary>
        /// <value></value>
        [Category("ShellBrowser")]
        [Description("This Event is triggered every time a ShellTreeNode is added to the ShellTreeView,that is, it's " +
                     "structure changed.")]
        public event EventHandler<AddTreeNodeEventArgs> AddTreeNode
        {
            // The accessors are synchronized, so handlers can be added or removed from several
            // threads without losing updates.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_addTreeNode += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_addTreeNode -= value; }
        }

        /// <summary>
        /// Get's called when a shell folder is updated.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("This Event is triggered every time the details of a Node are updated")]
        public event EventHandler<UpdateFolderEventArgs> FolderUpdated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_folderUpdated += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_folderUpdated -= value; }
        }

        /// <summary>
        /// Is raised, when an Operation is executed for this ShellTreeView.
        /// </summary>
        /// <value></value>
        [Category("ShellBrowser")]
        [Description("This event is fired after a ShellTreeView executed a shell operation like pasting.")]
        public event EventHandler<OperationEventArgs> OperationPerformed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_operation += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_operation -= value; }
        }

        /// <summary>
        /// This event gets called before a shell command gets executed, that is a right-click operation on the ShellView or
        /// a similar operation. It is possible to change the command to be executed and the directory it is executed in
        /// </summary>
        [Category("ShellBrowser")]
        [Description(
            "This event is fired when a shell command is to be executed, ie. via the context menu" +
            "It is possible to permit the execution of the shell command by modifying the BeforeShellCommandEventArgs")]
        public event EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand
        {
            // This event is forwarded to m_shellBrowser, so handlers live there and are not stored on this
            // control.
            add { m_shellBrowser.BeforeShellCommand += value; }

            remove { m_shellBrowser.BeforeShellCommand -= value; }
        }

        /// <summary>
        /// This event occurs when a command is about to Execute the command
        /// </summary>
        [Category("ShellBrowser")]
        [Description(
            "Assign this event to be able to control the behaviour of the control when the user " +
            "double-clicks on an item to start the default action")]
        public event EventHandler<InvokeCommandEventArgs> BeforeInvokeCommandOnSelected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_invokeCommand += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_invokeCommand -= value; }
        }

        /// <summary>
        /// This event gets called before a shell drop operation takes place.
        /// It is possible to change the dragdrop effect by setting the DropEffect variable.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("This event is fired before a ShellTreeView executes a shell drop.")]
        public event EventHandler<BeforeShellDropEventArgs> BeforeShellDrop
        {
            // Handlers are kept in m_settings.BeforeShellDrop, which OnBeforeShellDrop raises.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_settings.BeforeShellDrop = (EventHandler<BeforeShellDropEventArgs>) Delegate.Combine(m_settings.BeforeShellDrop, value); }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_settings.BeforeShellDrop = (EventHandler<BeforeShellDropEventArgs>) Delegate.Remove(m_settings.BeforeShellDrop, value); }
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Raises the <see cref="E:BeforeInvokeCommandOnSelected"/> event.
        /// </summary>
        /// <param name="p_EventArgs">The <see cref="RenneBex.InvokeCommandEventArgs"/> instance
        /// containing the event data.</param>
        internal void OnBeforeInvokeCommandOnSelected(InvokeCommandEventArgs p_EventArgs)
        {
            // Returns early when nobody subscribed; the field is read twice, so a handler removed
            // between the check and the call on another thread is not guarded against.
            if (m_invokeCommand == null)
            {
                return;
            }
            m_invokeCommand(this, p_EventArgs);
        }

        /// <summary>
        /// Raises the BeforeShellDrop event
        /// </summary>
        /// <param name="p_EventArgs">The <see cref="RenneBex.BeforeShellDropEventArgs"/> instance
        /// containing the event data.</param>
        protected void OnBeforeShellDrop(BeforeShellDropEventArgs p_EventArgs)
        {
            if (m_settings.BeforeShellDrop == null)
            {
                return;
            }
            m_settings.BeforeShellDrop(this, p_EventArgs);
        }

        /// <summary>
        /// Refreshes the tree view. root node selection and scrolling position are kept.
        /// All subnodes are updated according to the settings.
        /// This method is normally called programmatically from outside.
        /// </summary>
        public virtual void Refresh(RefreshLevel pLevel)
        {
            Refresh(pLevel, null);
        }

        /// <summary>
        /// Refreshes the tree view relatively from the item identifier list
        /// submitted.The operation is repeated recursively until no new directories
        /// are discovered.
        /// </summary>
        /// <param name="pItemIdList">itemIdList dermining where to stop refreshing.
        /// The selection stays unchanged, as are the expanded directories.</param>
        ///<param name="pLevel"> the level of refreshing </param>
        public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
        {
            // Values other than Full, Smart and Checkboxes fall through the switch and do nothing.
            switch (pLevel)
            {
                case RefreshLevel.Full:
                    FullRefresh();
                    break;

                case RefreshLevel.Smart:
                    SmartRefresh();
                    break;

                case RefreshLevel.Checkboxes:
                    // With an item list only that branch's checkboxes are refreshed by navigating
                    // to it; without one every root is walked.
                    if (pItemIdList != null)
                    {
                        GotoFolderIdList(pItemIdList, GotoFolderIdListAction.Refresh);
                    }
                    else
                    {
                        // The delegate is created once and cached in RefreshCheckStateIterateDelegate, so later checkbox
                        // refreshes reuse it.
                        if (RefreshCheckStateIterateDelegate == null)
                        {
                            RefreshCheckStateIterateDelegate = RefreshCheckState;
                        }

                        IterateRoots(RefreshCheckStateIterateDelegate, null);
                    }
                    break;
            }
        }

        #endregion Methods
    }
}
