/*
 * Fills and refreshes the folder nodes of the tree, doing the slow shell queries off the UI thread
 * where it can. CompleteDetails sets a node's icon, colour and cut state and raises
 * OnFolderUpdated. When ShowFiles is false, it also queues the object overload of AddInBackGrnd on
 * the worker pool. That overload reads the folder's subfolder state and hands the answer to the
 * second overload, which sets HasChildren on the UI thread through BeginInvoke. RefreshNode
 * re-reads an expanded folder in three passes: it clears every child's m_bCheckStateFlag, marks or
 * adds each item it finds, then removes unmarked children.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// Component derived from TreeView. 
    /// Represents a TreeView of folders, which mimics Windows Explorer.
    /// </summary>
    public partial class ShellTreeView : TreeView, IShellControl, ISupportInitializeNotification
    {
        /// <summary>
        /// Builds a node with CreateShellTreeNode and returns null, leaving the parent unchanged,
        /// if none was made. Otherwise the node is appended to the parent and returned.
        /// </summary>
        protected ShellTreeNode AddShellItem(ShellTreeNode pParent, ShellBrowser pShellBrowser)
        {
            ShellTreeNode lNewNode = CreateShellTreeNode(pParent, pShellBrowser);

            if (lNewNode == null)
                return null;

            // Only the first child is tested, so the placeholder is dropped once, when the first
            // real child arrives.
            if (pParent.Nodes.Count > 0)
                if (pParent.Nodes[0] is DummyHasChildrenTreeNode)
                    pParent.Nodes.RemoveAt(0);

            pParent.Nodes.Add(lNewNode);

            // A node whose m_bExpanded flag is set is expanded once it has a real child.
            if (pParent.m_bExpanded)
                pParent.Expand();

            return lNewNode;
        }

        /// <summary>
        /// WaitCallback entry run on a pool thread. State must be a ShellTreeNode. It returns early
        /// if the node has left its tree or the tree has no handle yet or is being disposed,
        /// because BeginInvoke needs a live handle.
        /// </summary>
        private void AddInBackGrnd(object state)
        {
            ShellTreeNode pNode = state as ShellTreeNode;

            if (pNode == null)
                throw new ArgumentNullException("state");

            TreeView lTreeView = pNode.TreeView;

            if (lTreeView == null)
                return;

            // The finally block disposes this browser on every path, including the early return.
            ShellBrowser lShBr = new ShellBrowser();
            try
            {
                if (!lTreeView.IsHandleCreated || lTreeView.Disposing)
                {
                    return;
                }

                try
                {
                    lShBr.AbsoluteItemIdList = pNode.AbsoluteItemIdList;
                    // A node is given children only if the folder reports subfolders and can also
                    // be enumerated.
                    bool hasSubFolders = lShBr.HasSubFolders;
                    AddInBackGrnd(pNode, hasSubFolders && lShBr.IsEnumerable);
                }
                catch (InvalidOperationException)
                {
                    //Ignore if this is the case (control has been disposed)
                }
                return;
            }
            finally
            {
                if (lShBr is ShellBrowser)
                    ((IDisposable)lShBr).Dispose();
            }
        }

        /// <summary>
        /// From a worker thread, the HasChildren assignment is posted with BeginInvoke and the
        /// method returns without waiting. On the UI thread it is applied at once. Errors from a
        /// control disposed in between are ignored.
        /// </summary>
        private void AddInBackGrnd(ShellTreeNode pNode, bool pHasChildren)
        {
            MulticastDelegate Invoker = null;

            try
            {
                if (InvokeRequired)
                {
                    if (Invoker == null) Invoker = new MethodInvoker(() =>  
                        {
                            pNode.HasChildren = pHasChildren;
                        }
                    );

                    BeginInvoke((MethodInvoker)Invoker);
                    return;
                }
                pNode.HasChildren = pHasChildren;

            }
            catch (InvalidAsynchronousStateException)
            {
                //Occurs when control has been disposed, 
                //but thread gets here
                return;
            }
            catch (InvalidOperationException)
            {
                //Ignore if this is the case (control has been disposed)
            }
        }

        /// <summary>
        /// With no browser passed, the tree's own m_shellBrowser supplies the compressed, encrypted
        /// and attribute checks.
        /// </summary>
        protected internal void CompleteDetails(ShellTreeNode p_Node, bool p_FullRefresh, ShellBrowser p_ShellBrowser)
        {
            if (p_ShellBrowser == null)
                p_ShellBrowser = m_shellBrowser;

            if (p_Node == null) throw new ArgumentNullException("p_Node");

            // ImageIndex -1 means no icon yet. A generic folder icon, or one chosen by the file
            // extension, is shown until the asynchronous fetch calls SetIcon.
            if (p_Node.ImageIndex == -1)
                if (p_Node.IsFolder)
                    p_Node.ImageIndex = SystemImageListHelper.GetFolderIconNumber(false, SystemImageListSize.SmallIcons);
                else
                    p_Node.ImageIndex = SystemImageListHelper.GetIndexFromExtension(RenneBex.IO.Path.GetExtension(p_Node.FullPath));

            SystemImageListHelper.FetchIconAsync(p_Node.AbsoluteItemIdList, p_Node.IsSelected, false, SystemImageListSize.SmallIcons,
                new SystemImageListHelper.SetIconDelegate(p_Node.SetIcon), ThreadedDrawingGuid);

            // Without files in the tree, a background check decides whether the expand box should
            // appear.
            if (ShowFiles == false)
                WorkerThreadPool.Instance.QueueUserWorkItem(new WaitCallback(AddInBackGrnd), p_Node, ThreadedDrawingGuid);

            if (ShowOverlayIcons)
            {
                // Encrypted is tested after compressed, so an item that is both gets
                // ShowColorEncrypted.
                if (p_ShellBrowser.IsCompressed())
                    p_Node.ForeColor = ShowColorCompressed;

                if (p_ShellBrowser.IsEncrypted())
                    p_Node.ForeColor = ShowColorEncrypted;
            }

            if (CheckBoxes)
                p_Node.RefreshCheckState();

            // Ghosted or hidden items are drawn as cut, the same way Explorer dims them.
            if (p_ShellBrowser.HasAttributes(SFGAOF.SFGAO_GHOSTED | SFGAOF.SFGAO_HIDDEN))
                p_Node.Cut = true;

            // A full refresh with overlays on starts a second fetch under the FailCriticalErrors
            // mode, set only for this call. In every other case the overlay is cleared.
            if (p_FullRefresh && ShowOverlayIcons)
            {
                using (ChangeErrorMode lErrorMode = new ChangeErrorMode(ErrorModes.FailCriticalErrors))
                {
                    SystemImageListHelper.FetchIconAsync(p_Node.AbsoluteItemIdList, false, true, SystemImageListSize.SmallIcons, new SystemImageListHelper.SetIconDelegate(p_Node.SetIcon), ThreadedDrawingGuid);
                }
            }
            else
                p_Node.OverlayImage = -1;

            OnFolderUpdated(new UpdateFolderEventArgs(this, p_Node));
        }

        /// <summary>
        /// True only while the selected node's label is being edited; false with no selection.
        /// </summary>
        protected bool IsEditing
        {
            get
            {
                if (SelectedNode != null)
                    return SelectedNode.IsEditing;
                return false;
            }
        }

        /// <summary>
        /// Any exception from the refresh is swallowed, so a failed download never reaches the
        /// caller.
        /// </summary>
        internal void OnEntireTreeNodesDownloaded(ShellTreeNode pNode, bool pRecursive)
        {
            try
            {
                RefreshNode(pNode, pRecursive, true);
            }
            catch (Exception)
            { }
        }

        internal void OnChildNodesDownloaded(DummyHasChildrenTreeNode one, bool state)
        {
        }

        /// <summary>
        /// Refreshes <i>p_node</i> and if <i>p_recursive</i> is <c>true</c>, all nodes under it.
        /// </summary>
        /// <param name="p_Node">Node to refresh from</param>
        /// <param name="p_Recursive"><b>true</b> to refresh all nodes under <i>p_Node</i>, else <b>false</b></param>
        protected void RefreshNode(ShellTreeNode p_Node, bool p_Recursive, bool p_FullRefresh)
        {
            if (p_Node == null) throw new ArgumentNullException("p_Node");

            // Disposed in the finally block, whichever return is taken.
            ShellBrowser lShBr = new ShellBrowser(m_shellBrowser);
            try
            {
                if (!p_Node.HasChildren)
                    return;

                // A collapsed node is not enumerated. Its children are discarded and HasChildren
                // is set back to true.
                if (!p_Node.IsExpanded)
                {
                    p_Node.Nodes.Clear();
                    p_Node.HasChildren = true;
                    return;
                }

                // Above 500 children the item-by-item merge is skipped in favour of FillFolder.
                // For example, 501 children go to FillFolder, while 500 are merged.
                if (p_Node.Nodes.Count > 500)
                {
                    FillFolder(p_Node);
                    return;
                }

                lShBr.AbsoluteItemIdList = p_Node.AbsoluteItemIdList;

                // The Desktop skips the validity check, CompleteDetails and BrowseObject, and its
                // items are enumerated directly.
                if (!p_Node.AbsoluteItemIdList.IsSpecialFolder(ShellFolder.Desktop))
                {
                    // A folder that no longer resolves takes its node out of the tree.
                    if (!((ShellBrowser)lShBr).CheckIfValid(false))
                    {
                        p_Node.Remove();
                        return;
                    }

                    CompleteDetails(p_Node, p_FullRefresh, lShBr);
                    lShBr.BrowseObject();
                }


                // First pass: clear every mark, so only items seen again in this enumeration end
                // up marked.
                foreach (TreeNode lNode in p_Node.Nodes)
                {
                    ShellTreeNode lShNode = lNode as ShellTreeNode;

                    if (lShNode is ShellTreeNode)
                    {
                        lShNode.m_bCheckStateFlag = false;
                    }
                }

                // If enumeration throws, the loop ends and the clean-up below still runs with the
                // marks gathered so far.
                try
                {
                    //Iterate all items
                    while (lShBr.Next())
                    {
                        // Items that FolderContentsChanged rejects are neither marked nor added.
                        if (!FolderContentsChanged(lShBr))
                            continue;

                        //Check if found node alreay exists in nodecollection
                        ShellTreeNode lFoundNode = FindNodeInNodes(p_Node, lShBr.ItemIdList, lShBr);

                        if (lFoundNode != null)
                        {
                            // Under Drives, the text is reassigned only when it differs ignoring
                            // case. Elsewhere it is always reassigned.
                            if(lShBr.FolderIdList.IsSpecialFolder(ShellFolder.Drives))  //dont touch rename for drives
                            {
                                if(!((ShellBrowser)lShBr).GetShellObjectName().Equals(lFoundNode.Text, StringComparison.OrdinalIgnoreCase))
                                    lFoundNode.Text = ((ShellBrowser)lShBr).GetShellObjectName();
                            }
                            else
                                lFoundNode.Text = ((ShellBrowser)lShBr).GetShellObjectName();

                            // Marking keeps the node in the sweep. Clearing the navigation flag
                            // lets a later refresh remove it once the item disappears.
                            lFoundNode.m_bCheckStateFlag = true;
                            lFoundNode.m_bAddedByNavigation = false;
                            continue;
                        }

                        // New items are not inserted while a label is being edited. Sorting after
                        // each insert keeps the children ordered.
                        if (IsEditing == false)
                        {
                            AddShellItem(p_Node, lShBr);
                            p_Node.Sort();
                        }
                    }
                }
                catch (SystemException)
                {
                }

                // If the selected node was neither found again nor has its m_bAddedByNavigation flag set, it is
                // about to be removed, so selection moves to its parent first.
                if (SelectedNode != null && !((ShellTreeNode)SelectedNode).m_bCheckStateFlag && !((ShellTreeNode)SelectedNode).m_bAddedByNavigation && SelectedNode.Parent != null)
                {
                    SelectedNode = SelectedNode.Parent;
                    SelectedNode.Expand();
                }

                // Third pass: the index advances only when a node stays. A removal shifts the next
                // node into the same slot. For example, with [A marked, B unmarked, C marked], A
                // stays (index 1), B is removed and C moves to 1, C stays (index 2), and the loop
                // ends.
                int pIndex = 0;

                //Clean up. Delete all nodes, wich aren't present anymore
                while (pIndex < p_Node.Nodes.Count)
                {
                    // Null entries and the placeholder are never removed here.
                    if (p_Node.Nodes[pIndex] == null || p_Node.Nodes[pIndex] is DummyHasChildrenTreeNode)
                    {
                        pIndex++;
                        continue;
                    }

                    ShellTreeNode lNode = p_Node.Nodes[pIndex] as ShellTreeNode;

                    // Only children that still exist are refreshed recursively.
                    if (lNode.m_bCheckStateFlag)
                    {
                        if(p_Recursive)
                            RefreshNode(lNode, p_Recursive, p_FullRefresh);
                        pIndex++;
                    }
                    else if (lNode.m_bAddedByNavigation)
                    {
                        pIndex++;
                    }
                    else
                    {
                        p_Node.Nodes.RemoveAt(pIndex);
                    }
                }
            }
            finally
            {
                if (lShBr is ShellBrowser)
                    ((IDisposable)lShBr).Dispose();
            }
        }

        /// <summary>
        /// Enables the WSearch brief notification event
        /// </summary>
        private void EnableWsearchBriefNotification()
        {
            // Does nothing before Vista. The timer and its Tick handler are created once, so
            // repeated calls only restart it. It is a Windows Forms timer, so OnNetworkRefreshTick
            // fires on the UI thread every 3000 ms, that is every 3 seconds.
            if (ShellBrowser.IsVistaOrLater == false) return;
            if (m_networkRefreshTimer == null)
            {
                m_networkRefreshTimer = new System.Windows.Forms.Timer();

                m_networkRefreshTimer.Interval = 3000;
                m_networkRefreshTimer.Tick += OnNetworkRefreshTick;
            }

            m_networkRefreshTimer.Start();
        }
    }
}
