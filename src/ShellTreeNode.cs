using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using RenneBex.IO;

namespace RenneBex
{
    /// <summary>
    /// A derivation of the TreeNode for use in the Shell Tree
    /// Provides features specific to the Shell
    /// </summary>
    [DebuggerDisplay("FullPath={FullPath} IsFolder={IsFolder}")]
    public class ShellTreeNode : TreeNode, IShellItem
    {
        /// <summary>
        /// Refresh direction when setting the check state.
        /// </summary>
        public enum RefreshDirection
        {
            /// <summary>
            /// Set the check state of the parent nodes.
            /// </summary>
            ASCEND,
            /// <summary>
            /// Set the check state of the child nodes.
            /// </summary>
            DESCEND,
            /// <summary>
            /// Set the check state of the parent and child nodes.
            /// </summary>
            BOTH
        };

        #region private variables

        private bool m_bCut;
        private bool m_bIsFolder;
        private bool m_CheckState;
        private bool m_bValueChanging;
        private bool m_bEnableRedraw;
        private NodeData m_data;

        internal bool m_bExpanded;
        internal bool m_bAddedByNavigation;
        internal bool m_bIsSeparator;

        /// <summary>
        /// The node's id lists, overlay index and the enumerable and disabled flags.
        /// </summary>
        private struct NodeData
        {
            public bool m_isEnumerable;
            public ItemIdList m_relativeItemIdList;
            public bool m_isDisabled;
            public ItemIdList m_absoluteItemIdList;
            public int m_overlayIndex;
        }


        #endregion
        #region constructor

        /// <summary>
        /// Creates a new instance of a ShellTreeNode
        /// </summary>
        /// <param name="p_AbsoluteItemIdList">The associated ItemIdList</param>
        /// <param name="p_Text">The node's caption</param>
        /// <param name="p_Parent">The parent node (null if root node)</param>
        public ShellTreeNode(ItemIdList p_AbsoluteItemIdList, string p_Text, ShellTreeNode p_Parent, bool p_IsFolder, bool p_IsEnumerable)
            : base(p_Text)
        {
            m_bIsFolder = true;
            this.m_data.m_isEnumerable = true;
            m_CheckState = true;
            AbsoluteItemIdList = p_AbsoluteItemIdList;
            m_bIsFolder = p_IsFolder;
            this.m_data.m_isEnumerable = p_IsEnumerable;
            if (p_Parent != null) p_Parent.Nodes.Add(this);
        }

        public ShellTreeNode(ItemIdList p_AbsoluteItemIdList, string p_Text, ShellTreeNode p_Parent, bool p_IsFolder)
            : this(p_AbsoluteItemIdList, p_Text, p_Parent, p_IsFolder, true) { }

        #endregion
        #region public methods

        /// <summary>
        /// Refresh the node and all sub-items
        /// </summary>
        public void Refresh(bool p_Recursive)
        {
            TreeView.OnEntireTreeNodesDownloaded(this, p_Recursive);
        }

        internal void SetText()
        {
            if (AbsoluteItemIdList == null) return;
            // A temporary browser is built over the tree view's shared one, pointed at this node's
            // id list, and disposed once the caption has been read.
            using (ShellBrowser tmpBrowser = new ShellBrowser(TreeView.ShellBrowser))
            {
                tmpBrowser.AbsoluteItemIdList = this.AbsoluteItemIdList;
                TreeView.CompleteDetails(this, false, tmpBrowser);
                this.Text = tmpBrowser.GetShellObjectName();
            }
        }

        /// <summary>
        /// Resort sub nodes
        /// </summary>
        public void Sort()
        {
            if (Nodes.Count == 0) return;
            object tmpArray;
            // BeginUpdate keeps the tree from repainting while the children are cleared and
            // re-added, and the finally block always pairs it with EndUpdate.
            TreeView.BeginUpdate();
            // Clearing the children can drop the selection, so it is saved here and restored in
            // the finally block.
            IShellItem tmpNode = TreeView.SelectedNode;

            try
            {
                // Children are copied out, sorted with the tree view as comparer, then put back in
                // order, since TreeNodeCollection has no in-place sort.
                tmpArray = new TreeNode[Nodes.Count];
                Nodes.CopyTo((TreeNode[])tmpArray, 0);
                Array.Sort((TreeNode[])tmpArray, this.TreeView);
                Nodes.Clear();
                Nodes.AddRange((TreeNode[])tmpArray);
            }
            finally
            {
                TreeView.SelectedNode = tmpNode as ShellTreeNode;
                TreeView.EndUpdate();
            }
        }

        /// <summary>
        /// Rename the node and the corresponding file system object
        /// </summary>
        /// <param name="p_NewName">New name for the file system object</param>
        /// <param name="p_invokeLater">Whether to run the rename asynchronously or synchronously</param>
        /// <returns>True if the rename worked</returns>
        protected internal bool Rename(string p_NewName, bool p_invokeLater)
        {
            // A rename on an invalid id list fails at once, before any browser is created or state
            // is changed.
            if (this.AbsoluteItemIdList.IsInvalid) return false;

            bool tmpResult;
            using (ShellBrowser tmpBrower = new ShellBrowser(AbsoluteItemIdList))
            {
                // The tree view flag is saved, set for the whole rename and restored in the
                // finally block, including on the early return when the rename fails.
                bool tmpOldValue = TreeView.IsRenaming;
                TreeView.IsRenaming = true;

                try
                {
                    tmpBrower.ShowErrorMessages = true;
                    // The caption is set from the value returned even on failure; only afterwards
                    // does the result decide whether to go on.
                    Text = tmpBrower.Rename(p_NewName, out tmpResult);
                    if (!tmpResult) return false;

                    // Renaming gives the item a new id list, so it must be taken from the browser
                    // before the icon is looked up or the children refreshed.
                    AbsoluteItemIdList = tmpBrower.AbsoluteItemIdList;
                    int tmpIcon = SystemImageListHelper.GetIndexFromItemIdList(AbsoluteItemIdList, IsSelected, SystemImageListSize.SmallIcons);

                    if (ImageIndex != tmpIcon)
                    {
                        // The selected image is only set when the node is selected, so a selected
                        // node does not show a stale icon after the rename.
                        if (IsSelected)
                        {
                            SelectedImageIndex = tmpIcon;
                        }
                        ImageIndex = tmpIcon;
                    }

                    // The expanded state is read before the children are cleared, since clearing
                    // and refreshing can collapse the node.
                    bool tmpIsExpanded = this.IsExpanded;

                    if (TreeView != null)
                    {
                        if (HasChildren)
                        {
                            // Old children hold id lists under the old name; they are dropped and
                            // the dummy child is added so the node can still expand and enumerate
                            // again.
                            Nodes.Clear();
                            HasChildren = true;
                        }
                        this.Refresh(true);
                    }

                    if (tmpIsExpanded == true)
                    {
                        this.Expand();
                    }

                    if (Parent != null)
                    {
                        if (p_invokeLater)
                        {
                            try
                            {
                                // Deferred sorting runs on the UI thread later; if the tree view
                                // is gone or has no handle the call throws, and that error is
                                // ignored so the rename still succeeds.
                                TreeView.BeginInvoke(new MethodInvoker(SortParentAndEnsureVisible));
                            }
                            catch (InvalidAsynchronousStateException)
                            {
                            }
                            catch (InvalidOperationException)
                            {
                            }
                        }
                        else
                        {
                            // Sorting the parent repositions the renamed node among its siblings,
                            // and EnsureVisible scrolls it back into view.
                            Parent.Sort();
                            EnsureVisible();
                        }
                    }
                }
                finally
                {
                    TreeView.IsRenaming = tmpOldValue;
                }
            }

            return tmpResult;
        }

        /// <summary>
        /// Rename the node and the coressponding file system object
        /// </summary>
        /// <param name="p_NewName">New name for the file system object</param>
        /// <returns>True if the rename worked</returns>
        public bool Rename(string p_NewName)
        {
            bool tmpReturn = Rename(p_NewName, false);
            return tmpReturn;
        }

        /// <summary>
        /// Create a new subfolder
        /// </summary>
        /// <param name="p_FolderName">The new folders name</param>
        /// <returns>True if successful</returns>
        public bool CreateFolder(string p_FolderName)
        {
            // Only folders can hold a subfolder; for anything else nothing is created.
            if (IsFolder == false) return false;

            // The result of CreateDirectory is not checked, so this method returns true whenever
            // the node is a folder.
            ShellApi.NativeMethods.CreateDirectory(RenneBex.IO.Path.Combine(FullPath, p_FolderName), TreeView.ShowErrorMessages);

            // A node with no children gets the dummy child so it shows an expand button and will
            // enumerate the new folder.
            if (Nodes.Count == 0)
            {
                Nodes.Add(new DummyHasChildrenTreeNode());
            }

            return true;
        }

        /// <summary>
        /// Toggles the checkbox for this node
        /// </summary>
        public void InvertCheckState()
        {
            if (TreeView == null) return;
            if (!TreeView.CheckBoxes) return;
            if (TreeView.ShellControlConnector == null) return;

            switch (CheckState)
            {
                case CheckState.Checked:
                    CheckState = CheckState.UnChecked;
                    break;
                case CheckState.UnChecked:
                    CheckState = CheckState.Checked;
                    break;
                // A grayed node (some children checked) becomes fully checked when toggled, never
                // unchecked.
                case CheckState.Grayed:
                    CheckState = CheckState.Checked;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Refreshes the check state of this node from the selection list
        /// </summary>
        public void RefreshCheckState()
        {
            if (TreeView.CheckBoxes == false) return;
            if (TreeView.ShellControlConnector == null) return;

            // Disabled nodes and nodes without a valid id list show the disabled look instead of a
            // checkbox.
            if (m_bDisabled || AbsoluteItemIdList == null || AbsoluteItemIdList.IsInvalid)
            {
                SetDisabledState();
                return;
            }

            // A node without an icon index yet gets no checkbox state.
            if (ImageIndex <= -1) return;

            // An unset state image index is set to 0 so the node has a state image before the
            // selection lookup finishes.
            if (StateImageIndex == -1)
            {
                StateImageIndex = 0;
            }

            // Looking up the check state in the selection list is queued on a worker thread; the
            // result comes back through SetCheckState, which moves to the UI thread.
            WorkerThreadPool.Instance.QueueUserWorkItem(new WaitCallback(UpdateCheckStateFromSelection), null, TreeView.ThreadedDrawingGuid);
        }

        private void UpdateCheckStateFromSelection(object p_Args)
        {
            // The node may have been removed or the tree disposed while the work item was queued,
            // so both are checked again here.
            if (TreeView != null && TreeView.IsHandleCreated && !TreeView.Disposing)
            {
                if (TreeView.ShellControlConnector != null && TreeView.ShellControlConnector.SelectionList != null)
                {
                    CheckState tmpCheckState = TreeView.ShellControlConnector.SelectionList.IsItemIdSelected(this.AbsoluteItemIdList);
                    SetCheckState(tmpCheckState);
                }
            }
        }

        /// <summary>
        /// Refreshes the check state of this node and, depending on the direction,
        /// of its parent or child nodes
        /// </summary>
        public void RefreshCheckState(RefreshDirection refreshDirection)
        {
            if (TreeView == null) return;
            if (TreeView.ShellControlConnector == null) return;

            // This node is always refreshed first, then the walk goes in the given direction.
            RefreshCheckState();
            switch (refreshDirection)
            {
                case RefreshDirection.ASCEND:
                    if (Parent != null)
                    {
                        Parent.RefreshCheckState(refreshDirection);
                    }
                    break;
                case RefreshDirection.DESCEND:
                    foreach (TreeNode tmpNode in Nodes)
                    {
                        if (tmpNode is ShellTreeNode)
                        {
                            ((ShellTreeNode)tmpNode).RefreshCheckState(refreshDirection);
                        }
                    }
                    break;
                // BOTH does not recurse with BOTH; the parent chain goes up only and the children
                // go down only, so the walk never turns back on itself.
                case RefreshDirection.BOTH:
                    if (Parent != null)
                    {
                        Parent.RefreshCheckState(RefreshDirection.ASCEND);
                    }

                    foreach (TreeNode tmpNode in Nodes)
                    {
                        if (tmpNode is ShellTreeNode)
                        {
                            ((ShellTreeNode)tmpNode).RefreshCheckState(RefreshDirection.DESCEND);
                        }
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Get an IDataobject for this folder
        /// </summary>
        /// <returns>An IDataobject</returns>
        public System.Runtime.InteropServices.ComTypes.IDataObject GetDataObject()
        {
            // The namespace root has no parent folder to ask for a data object, so null is
            // returned.
            if (AbsoluteItemIdList.IsRootOfNamespace)
            {
                return null;
            }

            using (ShellBrowser tmpBrowser = new ShellBrowser(AbsoluteItemIdList))
            {
                return tmpBrowser.GetUIObject(ShellApi.IID_IDataObject) as System.Runtime.InteropServices.ComTypes.IDataObject;
            }
        }

        internal IOleDropTarget GetDropTarget()
        {
            if (m_bDisabled) return null;
            if (AbsoluteItemIdList == null || AbsoluteItemIdList.IsInvalid) return null;
            // The drop target is taken from the tree view's shared browser, which is pointed at
            // this node first; this changes that browser's current item.
            TreeView.ShellBrowser.AbsoluteItemIdList = AbsoluteItemIdList;
            return TreeView.ShellBrowser.GetOleDropTarget();
        }

        /// <summary>
        /// Returns the child node with the given caption (case insensitive)
        /// </summary>
        /// <param name="p_ChildNodeCaption">The caption of the child node</param>
        /// <returns>The child node, or null if not found</returns>
        public ShellTreeNode GetChildNode(string p_ChildNodeCaption)
        {
            // Every child must be a ShellTreeNode here; a dummy child of another type would make
            // the cast in the loop throw.
            foreach (ShellTreeNode tmpNode in Nodes)
            {
                if (string.Equals(tmpNode.Text, p_ChildNodeCaption, StringComparison.CurrentCultureIgnoreCase))
                {
                    return tmpNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the icon or the overlay icon of the node
        /// </summary>
        /// <param name="iconIndex">The image index</param>
        /// <param name="overlay">True to set the overlay icon, false to set the node icon</param>
        public void SetIcon(int iconIndex, bool overlay)
        {
            try
            {
                if (TreeView == null || !TreeView.IsHandleCreated || TreeView.Disposing || TreeView.IsDisposed)
                    return;

                try
                {
                    // Icon updates can come from worker threads, so the call is posted to the UI
                    // thread and runs again there.
                    if (TreeView.InvokeRequired)
                    {
                        TreeView.BeginInvoke((MethodInvoker)delegate
                        {
                            SetIcon(iconIndex, overlay);
                        });
                        return;
                    }

                    if (overlay)
                    {
                        // Any negative overlay index is set to -1, which after the +1 in
                        // OverlayImage gives overlay 0, that is, no overlay.
                        if (iconIndex <= -1)
                        {
                            iconIndex = -1;
                        }
                        if (OverlayImage != iconIndex)
                        {
                            OverlayImage = iconIndex;
                        }
                    }
                    else if (ImageIndex != iconIndex)
                    {
                        if (IsSelected)
                        {
                            SelectedImageIndex = iconIndex;
                        }
                        ImageIndex = iconIndex;
                    }
                }
                catch (InvalidAsynchronousStateException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
            catch (NullReferenceException)
            {
            }
        }

        #endregion
        #region private methods

        /// <summary>
        /// The item is changed through TVM_SETITEM on its native handle, because TreeNode has no
        /// property for these state bits.
        /// </summary>
        private void SetItemState(TVIS p_StateMask, int p_Value)
        {
            TVITEM tmpItem = new TVITEM();
            tmpItem.hItem = Handle; tmpItem.mask = TVIF.TVIF_STATE; tmpItem.stateMask = p_StateMask;
            tmpItem.state = p_Value;
            ShellApi.NativeMethods.SendMessage(TreeView.Handle, TVM.TVM_SETITEM, new IntPtr(Index), ref tmpItem);
        }

        internal void SetDisabledState()
        {
            if (ShellBrowser.IsVistaOrLater && System.Windows.Forms.Application.RenderWithVisualStyles)
            {
                TVITEMEX tmpItemEx = new TVITEMEX();
                tmpItemEx.hItem = Handle;
                tmpItemEx.mask = TVIF.TVIF_STATEEX;
                // The value 2 is set as the extended item state on Vista and later when visual
                // styles are on; older systems only get the icon changes below.
                tmpItemEx.uStateEx = 0x00000002;
                ShellApi.NativeMethods.SendMessage(TreeView.Handle, TVM.TVM_SETITEM, new IntPtr(Index), ref tmpItemEx);
            }

            // -2 is used for both image indexes, and StateImageIndex -1 removes the checkbox.
            ImageIndex = -2;
            SelectedImageIndex = -2;
            StateImageIndex = -1;
        }

        #endregion
        #region public properties

        internal bool m_bIsFolderFlag
        {
            get { return m_bValueChanging; }
            set { m_bValueChanging = value; }
        }

        internal bool m_bRedrawEnabled
        {
            get { return m_bEnableRedraw; }
            set { m_bEnableRedraw = value; }
        }

        /// <summary>
        /// Whether the node is disabled.
        /// </summary>
        internal bool m_bDisabled
        {
            get { return this.m_data.m_isDisabled; }
            set { this.m_data.m_isDisabled = value; }
        }

        /// <summary>
        /// Full path of the file system object this node represents.
        /// </summary>
        public string FullPath
        {
            get
            {
                return AbsoluteItemIdList.Path;
            }
        }

        /// <summary>
        /// Reference to the parent node, or null if this is the root node.
        /// </summary>
        public new ShellTreeNode Parent
        {
            get
            {
                return (ShellTreeNode)base.Parent;
            }
        }

        /// <summary>
        /// Whether this node represents a filesystem folder.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                return m_bIsFolder;
            }
        }

        /// <summary>
        /// Whether the children of this node are enumerable.
        /// </summary>
        public bool IsEnumerable
        {
            get
            {
                return this.m_data.m_isEnumerable;
            }
        }

        /// <summary>
        /// Whether this node has any child nodes present in <see cref="TreeNode.Nodes" />.
        /// Setting to <code>true</code> adds the <see cref="DummyHasChildrenTreeNode"/> instance
        /// if no child nodes exist, which enables node expansion when not yet enumerated.
        /// Setting to <code>false</code> removes all child nodes.
        /// </summary>
        public new bool HasChildren
        {
            get
            {
                return base.Nodes.Count > 0;
            }
            set
            {
                if (value)
                {
                    if (base.Nodes.Count != 0)
                    {
                        return;
                    }

                    base.Nodes.Add(new DummyHasChildrenTreeNode());

                    if (this.IsExpanded)
                    {
                        this.Collapse();
                    }

                    return;
                }

                // Mono repaints the tree even when an empty collection is cleared, and the repaint
                // of this node comes back here, so only a filled collection is cleared.
                if (base.Nodes.Count != 0)
                    base.Nodes.Clear();
            }
        }

        /// <summary>
        /// Absolute item ID list for the element that this node represents.
        /// </summary>
        public ItemIdList AbsoluteItemIdList
        {
            get
            {
                return this.m_data.m_absoluteItemIdList;
            }
            private set
            {
                this.m_data.m_absoluteItemIdList = value;
                // The relative id list is kept in step with the absolute one: it is always the
                // last part, and is left unchanged when null is set.
                if (this.m_data.m_absoluteItemIdList != null)
                {
                    this.m_data.m_relativeItemIdList = (ItemIdList)this.m_data.m_absoluteItemIdList.LastPart();
                }
            }
        }

        internal ItemIdList RelativeItemIdList
        {
            get
            {
                return this.m_data.m_relativeItemIdList;
            }
        }

        /// <summary>
        /// <see cref="RenneBex.ShellFolder"/> enum object reference of this node, if applicable.
        /// </summary>
        public ShellFolder SpecialFolder
        {
            get
            {
                return AbsoluteItemIdList.SpecialFolder;
            }
        }

        /// <summary>
        /// The <see cref="ShellTreeView"/> that contains this node (downcasted <see cref="TreeNode.TreeView"/>).
        /// </summary>
        public new ShellTreeView TreeView
        {
            get
            {
                return (ShellTreeView)base.TreeView;
            }
        }

        /// <summary>
        /// Whether the node is displayed as part of a cut operation.
        /// </summary>
        public bool Cut
        {
            get
            {
                return m_bCut;
            }
            set
            {
                // The value is only stored when the node is in a tree, so it stays false until
                // then and the native state matches the field.
                if (m_bCut == value) return;
                if (TreeView == null) return;
                m_bCut = value;
                // 4 is the TVIS_CUT bit itself, because the stateMask limits the change to that
                // bit.
                SetItemState(TVIS.TVIS_CUT, m_bCut ? 4 : 0);
            }
        }

        /// <summary>
        /// Gets / sets the overlay image index.
        /// </summary>
        public int OverlayImage
        {
            get
            {
                return m_data.m_overlayIndex;
            }
            set
            {
                // The index is stored before the handle is read, so if the node has no handle yet
                // the value is still kept.
                m_data.m_overlayIndex = value; TVITEM tmpItem = new TVITEM();
                try
                {
                    tmpItem.hItem = Handle;
                }
                catch (NullReferenceException)
                {
                    return;
                }

                tmpItem.mask = TVIF.TVIF_STATE;
                tmpItem.stateMask = TVIS.TVIS_OVERLAYMASK;
                // Overlay images are 1-based in the native state: index 0 is stored as overlay 1,
                // and -1 as 0, which means no overlay.
                tmpItem.state = ShellApi.INDEXTOOVERLAYMASK(m_data.m_overlayIndex + 1);
                ShellApi.NativeMethods.SendMessage(this.TreeView.Handle, TVM.TVM_SETITEM, new IntPtr(Index), ref tmpItem);
            }
        }

        #region private col helpers
        /// <summary>
        /// Updates the checkstate of a node, invoking the UI thread if required.
        /// </summary>
        /// <param name="p_Value">The <see cref="CheckState"/> value to use to update the UI.</param>
        private void SetCheckState(CheckState p_Value)
        {
            try
            {
                if (TreeView == null || TreeView.IsDisposed || TreeView.Disposing)
                    return;

                if (TreeView.InvokeRequired)
                {
                    TreeView.BeginInvoke((MethodInvoker)delegate()
                    {
                        SetCheckState(p_Value);
                    });
                    return;
                }

                // A node with no icon yet is left alone; the state is set again later by
                // RefreshCheckState.
                if (ImageIndex == -1)
                    return;

                // The old state is read so the change event fires only on a real change, and not
                // on the first time a state is given (old index -1).
                int tmpCheckState = StateImageIndex;
                StateImageIndex = (int)p_Value;

                if (tmpCheckState >= 0 && tmpCheckState != (int)p_Value)
                {
                    TreeView.OnCheckStateChanged(this, (CheckState)tmpCheckState);
                }
            }
            catch (InvalidAsynchronousStateException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (NullReferenceException)
            {
            }
        }
        #endregion

        /// <summary>
        /// True when the node's checkbox is set, otherwise false.
        /// Same as using <see cref="CheckState"/> but using bool.
        /// </summary>
        public bool Checked
        {
            get
            {
                return CheckState == CheckState.Checked;
            }
            set
            {
                CheckState = value == true ? CheckState.Checked : CheckState.UnChecked;
            }
        }

        /// <summary>
        /// Gets / sets the checkbox representation of the node.
        /// </summary>
        public CheckState CheckState
        {
            get
            {
                // Reading the check state of a node with no state image gives it one first, so the
                // cast below always has a valid value.
                if (StateImageIndex == -1)
                {
                    SetCheckState(CheckState.None);
                }

                return (CheckState)StateImageIndex;
            }
            set
            {
                // Setting the same state again does nothing, which also stops the BOTH refresh
                // from recursing through this setter.
                if (StateImageIndex == (int)value)
                    return;

                // The UI is updated before the selection list is changed, and the refresh
                // afterwards reads the list back for this node, its parents and its children.
                this.SetCheckState(value);

                if (TreeView != null && TreeView.ShellControlConnector != null)
                {
                    switch (value)
                    {
                        case CheckState.Checked:
                            TreeView.ShellControlConnector.SelectionList.AddPathToSelection(FullPath);
                            break;
                        case CheckState.UnChecked:
                            TreeView.ShellControlConnector.SelectionList.RemovePathFromSelection(FullPath);
                            break;
                        default:
                            break;
                    }
                }

                RefreshCheckState(RefreshDirection.BOTH);
            }
        }

        /// <summary>
        /// Sets whether the node is the drop target of the current drag and drop operation
        /// </summary>
        internal bool m_bSelectedForDnd
        {
            set
            {
                if (value)
                {
                    // Only the first highlight of a drag saves the selected node and clears the
                    // highlight; later calls just move the highlight.
                    if (TreeView.SelectedNodeBeforeDropHighlight == null)
                    {
                        TreeView.SelectedNodeBeforeDropHighlight = TreeView.SelectedNode;
                        ShellApi.NativeMethods.SendMessage(TreeView.Handle, TVM.TVM_SELECTITEM,
                            TVGN.TVGN_DROPHILITE, IntPtr.Zero);
                    }

                    ShellApi.NativeMethods.SendMessage(TreeView.Handle, TVM.TVM_SELECTITEM, TVGN.TVGN_DROPHILITE,
                       Handle);
                    return;
                }

                ShellApi.NativeMethods.SendMessage(TreeView.Handle, TVM.TVM_SELECTITEM, TVGN.TVGN_DROPHILITE,
                    IntPtr.Zero);

                // When the highlight ends, the node selected before the drag is selected again and
                // the saved value cleared.
                if (TreeView.SelectedNodeBeforeDropHighlight != null)
                {
                    TreeView.SelectedNode = TreeView.SelectedNodeBeforeDropHighlight;
                    TreeView.SelectedNodeBeforeDropHighlight = null;
                }
            }
        }

        internal bool m_bCheckStateFlag
        {
            get
            {
                return m_CheckState;
            }
            set
            {
                m_CheckState = value;
            }
        }
        #endregion
        #region private methods

        private void SortParentAndEnsureVisible()
        {
            Parent.Sort();
            EnsureVisible();
        }
        #endregion
    }
}
