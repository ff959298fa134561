/*
 * Refreshes the shell tree and turns mouse, keyboard and window messages into shell actions.
 * FullRefresh cancels queued threaded drawing and then either re-applies RootedAt or walks the
 * existing roots. SmartRefresh re-reads only the selected node's parent and restores the selection
 * by path. OnOperation raises the operation event, reports path changes and asks the connector to
 * refresh linked controls. The input overrides open context menus, toggle check boxes, move
 * through history and start label edits. WndProc drops one message and runs two others with node
 * drawing suppressed.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
using System.Windows.Forms;
using RenneBex.IO;
using Microsoft.Win32;

namespace RenneBex {
    public partial class ShellTreeView : TreeView, IShellControl, ISupportInitializeNotification, IComparer
    {
        #region FullRefresh
        /// <summary>
        /// Refreshes all the tree nodes in a tree view.
        /// </summary>
        public void FullRefresh()
        {

            ShellTreeView.IterateRootsDelegate iterateRootsDelegate;

            // Nothing happens while the control is disabled, still initializing, or without a
            // window handle, so a rebuild only runs once the tree can be drawn.
            if(!Enabled) return;

            if(IsInitializing) return;


            if(!IsHandleCreated) return;

            // Pending drawing work items tagged with this control's guid are cancelled before any
            // nodes are rebuilt.
            WorkerThreadPool.Instance.TerminateWorkItemsForTag(ThreadedDrawingGuid);

            using (new SetCursor()) 
            {
                try 
                {
                    BeginUpdate();
                    // An empty tree is rebuilt by assigning RootedAt to itself, which re-runs its
                    // setter. A populated tree has its roots walked by IterateRoots, which is
                    // invoked through SafeInvoke.
                    if (this.Nodes.Count == 0)
                        RootedAt = RootedAt;
                    else 
                    {
                        iterateRootsDelegate = new ShellTreeView.IterateRootsDelegate(IterateRoots);
                        this.SafeInvoke(iterateRootsDelegate, null);
                    }

                }
                finally 
                {
                    // EndUpdate runs in finally so that BeginUpdate stays balanced even if the
                    // refresh throws.
                    EndUpdate();
                }
            }
        }
        #endregion


        // Refreshes the selected node in a tree view
        public void SmartRefresh()
        {
            // The refresh starts one level above the selection. If node C under parent B is
            // selected, B is refreshed; if a root is selected, that root itself is refreshed.
            ShellTreeNode top = SelectedNode;

            BeginUpdate();

            // The path is captured before nodes are rebuilt and reassigned in finally, so the
            // selection is restored by path even when node objects are replaced. A null or empty
            // path leaves the selection alone.
            string path = SelectedPath;
            try
            {
                if (top != null)
                {
                    if (top.Parent != null)
                        top = top.Parent;
                    RefreshNode(top, true, false);
                }

                // With automatic refresh off or check boxes shown, root nodes marked Cut are
                // refreshed as well. The check state of the refreshed node's parent is then
                // recomputed upward.
                if (!AutomaticRefresh || CheckBoxes)
                {
                    foreach (ShellTreeNode node in this.Nodes)
                    {
                        if (node.Cut)
                            RefreshNode(node, false, false);
                    }

                    if (top != null)
                    {
                        if (top.Parent != null)
                            top.Parent.RefreshCheckState(ShellTreeNode.RefreshDirection.ASCEND);
                    }
                }
            }
            finally
            {
                if (!String.IsNullOrEmpty(path))
                    SelectedPath = path;
                EndUpdate();
            }
        }


        public void OnFolderUpdated(UpdateFolderEventArgs p_UpdateFolderEventArgs)
        {
            if (m_folderUpdated != null)
                m_folderUpdated(this, p_UpdateFolderEventArgs);
        }


        /// <summary>
        /// Both overloads wrap their paths in a PathCollection and forward to OnOperation.
        /// </summary>
        private void MenuEventDelete(ShellOperation a, string b, string c) => OnOperation(a, new PathCollection(b), c);

        private void MenuEventDelete(ShellOperation a, StringCollection b, string c) => OnOperation(a, new PathCollection(b), c);

        protected void OnOperation(ShellOperation p_Operation, PathCollection p_Paths, string p_Destination)
        {
            // A null or empty path list raises no event and triggers no refresh.
            if (p_Paths == null || p_Paths.Count == 0)
                return;

            if (m_operation != null)
                m_operation(this, new OperationEventArgs(this, p_Operation, p_Paths, p_Destination));

            // Any operation with a FileSystem flag bit set reports the selected node's path as
            // changed before the connector refreshes linked controls.
            if ((p_Operation & ShellOperation.FileSystem) > 0)
                InformPathChanged(SelectedNode);

            if (this.ShellControlConnector != null)
                this.ShellControlConnector.SmartRefreshControls(this);
        }

        private void invokeCommand()
        {
            // The default command runs only for a selected node that is not enumerable.
            if (SelectedNode == null)
                return;

            if (SelectedNode.IsEnumerable)
                return;

            InvokeCommandOnSelected("default");
        }

        #region Event Handlers

        protected override void OnDoubleClick(EventArgs e)
        {

            ShellTreeNode clickedNode;

            // The node under the cursor is read before base.OnDoubleClick runs. The command is
            // invoked only when that node is also the selected one, so a double click on empty
            // space or on another node does nothing.
            clickedNode = this.GetNodeAt(this.PointToClient(MousePosition)) as ShellTreeNode;

            base.OnDoubleClick(e);


            if (clickedNode == null)
                return;

            if (clickedNode != SelectedNode)
                return;

            invokeCommand();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            ShellTreeNode node;
            ShellTreeNode selected;
            Rectangle checkBounds;

            if (e.Button == MouseButtons.Right)
            {
                if (!ShowContextMenu)
                    return;

                // A right click shows either the shell context menu for the node at the cursor or
                // the control's ContextMenuStrip. Only the ContextMenuStrip path also selects that
                // node first.
                node = this.GetNodeAt(e.X, e.Y) as ShellTreeNode;

                if (node is ShellTreeNode)
                {
                    if (ShellContextMenu)
                    {
                        this.ShowContextMenuForNode(node as ShellTreeNode, e.Location);
                    }
                    else if (ContextMenuStrip != null)
                    {
                        SelectedNode = node as ShellTreeNode;
                        ContextMenuStrip.Show(this.PointToScreen(e.Location));
                    }
                }
            }

            if (e.Button == MouseButtons.Left)
            {
                if (CheckBoxes)
                {
                    selected = this.GetNodeAt(e.X, e.Y) as ShellTreeNode;

                    if (selected == null)
                        return;

                    checkBounds = selected.Bounds;
                    // The check box sits left of the node image, so its left edge is the label
                    // bounds moved back by the image width, the state image width and a 2-pixel
                    // gap. Only clicks that fall within one state image width from that edge
                    // change the check state. Mono draws no node image (the system image list reaches
                    // only a native tree), so there the box lies directly left of the label.
                    checkBounds.X -= (ShellBrowser.IsMono ? 0 : m_shlImageListHelper.ImageWidth) + StateImageList.ImageSize.Width + 2;

                    // For example, with the label at X 60, a 16-pixel node image and a 16-pixel
                    // state image, checkBounds.X becomes 26, so clicks at X 26 through 41 toggle
                    // the box.
                    if (e.X >= checkBounds.X)
                        if (e.X < checkBounds.X + StateImageList.ImageSize.Width)
                            selected.InvertCheckState();

                }
            }

            // XButton1 steps back one history entry and XButton2 steps forward one; without a
            // connector, neither button does anything.
            if (e.Button == MouseButtons.XButton1)
            {

                // back arrow forward or backward to navigate within history
                if (ShellControlConnector != null)
                    ShellControlConnector.MoveInHistory(-1);
            }
            else if (e.Button == MouseButtons.XButton2)
            {
                if (ShellControlConnector != null)
                    ShellControlConnector.MoveInHistory(1);
            }

            this.Ⴓ = 0;

            base.OnMouseUp(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            Point point;
            Keys key;
            Rectangle selB;

            key = e.KeyCode;

            // The Apps key opens the context menu at the selected node's left edge, just below its
            // bounds, and marks the key handled. F2 starts editing the label only when LabelEdit
            // is on.
            if (key == Keys.Apps)
            {
                if (this.SelectedNode != null)
                {
                    if (this.ShowContextMenu)
                    {
                        selB = this.SelectedNode.Bounds;
                        point = selB.Location;
                        point.Y += this.SelectedNode.Bounds.Height;

                        this.DisplayContextMenu(point);
                        e.Handled = true;
                    }
                }
            }
            else if (key == Keys.F2)
            {
                if (this.LabelEdit)
                {
                    if (this.SelectedNode != null)
                        this.SelectedNode.BeginEdit();
                }
            }

            base.OnKeyUp(e);
        }

        [SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            // Message 20 is swallowed: Msg is zeroed and base processing is skipped.
            if (m.Msg == 20)
            {
                m.Msg = 0;
                return;
            }

            // m_suppressDrawNode is held true only while the base class processes messages 2 and
            // 11, and is cleared as soon as that call returns.
            if (m.Msg == 2 || m.Msg == 11)
            {
                m_suppressDrawNode = true;

                base.WndProc(ref m);

                m_suppressDrawNode = false;

                return;
            }
            base.WndProc(ref m);
        }
        #endregion

    }
}
