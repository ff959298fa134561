/*
 * Runs shell context-menu commands for tree nodes, locates child nodes by item ID list, reports
 * selection changes to a connected shell control and shows error boxes. Both command paths work on
 * a temporary ShellBrowser built from m_shellBrowser and pointed at the target node's item ID
 * list. They then mirror the command's effect in the tree: cut marking through m_cutNode, and
 * delete, paste and cut notifications. Selection flows from OnAfterSelect to InformPathChanged,
 * which either defers through m_pathChangedTimer or calls the connector directly.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using IO = System.IO;

namespace RenneBex
{
    #region Using Directives

    using System.Drawing;

    #endregion // Using Directives

    #region ShellTreeView Class

    /// <summary>
    /// A Shell-Browser Windows Forms Treeview Control
    /// </summary>
    public partial class ShellTreeView : TreeView, IShellControl, ISupportInitializeNotification, IComparer
    {
        #region Public Methods

        /// <summary>
        /// The ShowContextMenuForNode
        /// </summary>
        /// <param name="p_ShellTreeNode">The p_ShellTreeNode<see cref="ShellTreeNode"/></param>
        /// <param name="p">The p<see cref="Point"/></param>
        /// <returns>The <see cref="string"/></returns>
        public string ShowContextMenuForNode(ShellTreeNode p_ShellTreeNode, Point p)
        {
            // A null node is rejected before any menu work. A disabled ShowContextMenu setting or
            // the Desktop root returns an empty string, so callers can treat empty as "no command
            // chosen".
            if (p_ShellTreeNode == null)
                throw new ArgumentNullException("p_ShellTreeNode");

            if (!(ShowContextMenu))
                return string.Empty;

            string result = null;

            if (p_ShellTreeNode.AbsoluteItemIdList.IsSpecialFolder (ShellFolder.Desktop))
                return string.Empty;

            // The temporary browser is a copy built from m_shellBrowser and disposed by the using
            // block, so pointing it at this node leaves the tree's own browser position untouched.
            using (ShellBrowser displayTree = new ShellBrowser(m_shellBrowser))
            {
                // m_settings.ContextMenuNode is set only while the menu is open and is cleared afterwards, so it
                // never points at a node once the menu has closed.
                m_settings.ContextMenuNode = p_ShellTreeNode as ShellTreeNode;
                // Rename requests from the menu are routed to OnBeginEdit only when label editing
                // is allowed.
                if (LabelEdit)
                    displayTree.RenameItemSelected += OnBeginEdit;

                displayTree.AbsoluteItemIdList = p_ShellTreeNode.AbsoluteItemIdList;
                // A ContextMenuStrip takes priority over the legacy ContextMenu; the point is
                // converted from client to screen coordinates first.
                if (ContextMenuStrip != null)
                    result = displayTree.ShowContextMenu(PointToScreen(p), ContextMenuStrip);
                else
                    result = displayTree.ShowContextMenu(PointToScreen(p), ContextMenu);

                m_settings.ContextMenuNode = null;
                // Removing the handler is harmless when it was never added because LabelEdit was
                // false.
                displayTree.RenameItemSelected -= OnBeginEdit;

                // These checks are independent ifs, not else-ifs, so each recognized command
                // string triggers its own follow-up. Paste passes the clipboard's file-drop list
                // as the source and this node's path as the destination.
                if (ShellCommand.IsDelete(result))
                    MenuEventDelete(ShellOperation.Delete | ShellOperation.Remove, p_ShellTreeNode.FullPath, null);
                if (ShellCommand.IsPaste(result))
                    MenuEventDelete(ShellOperation.Paste | ShellOperation.Add, Clipboard.GetFileDropList(), p_ShellTreeNode.FullPath);
                if (ShellCommand.IsUndelete(result))
                    this.FullRefresh();
                ShellCommand.IsEmptyBitBucket(result);
                // Only one node carries the cut mark at a time: the previous m_cutNode is unmarked
                // before this node replaces it.
                if (ShellCommand.IsCut(result))
                {
                    if (m_cutNode != null) m_cutNode.Cut = false;
                    m_cutNode = p_ShellTreeNode;
                    p_ShellTreeNode.Cut = true;
                    MenuEventDelete(ShellOperation.Cut, p_ShellTreeNode.FullPath, null);
                }

                return result;
            }
        }

        /// <summary>
        /// The InvokeCommandOnSelected
        /// </summary>
        /// <param name="command">The command<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool InvokeCommandOnSelected(string command)
        {
            // A null command throws. With no selected node the method returns false without
            // running anything.
            if (command == null)
                throw new ArgumentNullException("command");

            bool bln = false;

            if (SelectedNode == null)
                return bln;

            InvokeCommandEventArgs arg = new InvokeCommandEventArgs(command);
            // Handlers of the before-event can set InvocationProcessed to claim the command, in
            // which case it counts as successful and the shell is never asked.
            OnBeforeInvokeCommandOnSelected(arg);

            if (arg.InvocationProcessed)
                return true;

            using (ShellBrowser displayTree = new ShellBrowser(m_shellBrowser))
            {
                ((ShellBrowser)displayTree).ItemIdList = SelectedNode.RelativeItemIdList;
                ((ShellBrowser)displayTree).AbsoluteItemIdList = SelectedNode.AbsoluteItemIdList;

                // Paths are gathered before the command runs. For a paste they are the clipboard
                // file-drop list; otherwise they are the selected node's path.
                PathCollection paths;
                if (ShellCommand.IsPaste(command))
                    paths = new PathCollection(Clipboard.GetFileDropList());
                else
                    paths = new PathCollection(SelectedNode.FullPath);

                bln = displayTree.InvokeContextMenuCommand(command);
                if (command.ToLowerInvariant() != null)
                {
                    string obj = command.ToLowerInvariant();
                    // Matching is case-insensitive, so "Cut" and "CUT" both select this branch.
                    // Cut marking happens whether or not the shell reported success, while the
                    // delete and paste notifications below require success.
                    if (obj == "cut")
                    {
                        if (m_cutNode != null) m_cutNode.Cut = false;
                        m_cutNode = SelectedNode;
                        SelectedNode.Cut = true;
                        MenuEventDelete(ShellOperation.Cut, SelectedNode.FullPath, null);
                    }
                    else if (obj == "delete")
                    {
                        if (bln)
                            OnOperation(ShellOperation.Delete | ShellOperation.Remove, paths, string.Empty);
                    }
                    else if (obj == "paste")
                    {
                        // The selected folder is refreshed without waiting for the success flag,
                        // so pasted items can appear even if the invocation returned false.
                        if (SelectedNode.IsFolder)
                            SelectedNode.Refresh(false);
                        if (bln)
                            OnOperation(ShellOperation.Paste | ShellOperation.Add, paths, displayTree.FullPath);
                    }
                    else if (obj == "rename" && LabelEdit)
                        SelectedNode.BeginEdit();
                }
            }

            return bln;
        }
        #endregion // Public Methods

        #region Private Methods
        #region Tree Handlers

        #region Node Search-AddressBar
        /// <summary>
        /// Searches only the direct children of a, not deeper levels, comparing each child's
        /// relative item ID list with b. It returns the first match or null. A null c falls back to
        /// m_shellBrowser, and children that are not ShellTreeNodes or lack a relative list are
        /// skipped.
        /// </summary>
        private ShellTreeNode FindNodeInNodes(ShellTreeNode a, ItemIdList b, ShellBrowser c)
        {
            if (c == null)
                c = m_shellBrowser;

            foreach (TreeNode node in a.Nodes)
            {
                ShellTreeNode stn = node as ShellTreeNode;
                if (stn == null || stn.RelativeItemIdList == null)
                    continue;

                if (c.ComparePidls(b, stn.RelativeItemIdList, 0) == 0)
                    return stn;
            }
            return null;
        }
        #endregion

        #region Node Selection/Informers
        /// <summary>
        /// Informs the path changed.
        /// </summary>
        /// <param name="p_NewNode">The p_ new node.</param>
        protected void InformPathChanged(ShellTreeNode p_NewNode)
        {
            if (m_shellControlConnector == null)
                return;
            if (p_NewNode == null)
                return;

            // The parent-folder item is shown for any node below the root level (Level > 0). This
            // is set even before initialization completes.
            m_shellControlConnector.ShowParentfolderItem = p_NewNode.Level > 0;

            if (!IsInitialized)
                return;

            // With an interval above 1 the notification is deferred to m_pathChangedTimer and
            // nothing is sent now.
            if (m_pathChangedTimer.Interval > 1)
            {
                m_pathChangedTimer.Start();
                return;
            }

            try
            {
                // Enumerable folders are reported directly. Anything else is treated as a
                // file-like item, unless it is a link whose target is a folder.
                if (p_NewNode.IsFolder && p_NewNode.IsEnumerable)
                    m_shellControlConnector.PathChanged(this, p_NewNode.AbsoluteItemIdList);
                else
                {
                    ItemIdList iiList = p_NewNode.AbsoluteItemIdList;
                    if (iiList.HasAttributes(SFGAOF.SFGAO_LINK))
                    {
                        // When the link target cannot be resolved the link itself is kept, so the
                        // later calls still receive a usable list.
                        iiList = p_NewNode.AbsoluteItemIdList.LinkTarget ?? iiList;
                        if (iiList.IsFolder)
                        {
                            m_shellControlConnector.PathChanged(this, iiList);
                            return;
                        }
                    }

                    // The parent folder is reported first, then the item itself as the selected
                    // file.
                    m_shellControlConnector.PathChanged(this, iiList.Parent);
                    m_shellControlConnector.SelectedFileChanged(this, iiList);
                }
            }
            finally
            {
                // Runs even if a connector call throws, resetting the timer interval to
                // ChangeDelay after every immediate notification.
                this.ChangeTimerInterval = ChangeDelay;
            }
        }

        /// <summary>
        /// Called when [after select].
        /// </summary>
        /// <param name="e">The <see cref="TreeViewEventArgs"/> instance containing the event data.</param>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            if (e.Node is ShellTreeNode)
            {
                ShellTreeNode sNode = e.Node as ShellTreeNode;
                // With expand-to-current-folder enabled, a node that is a link, or a child of
                // Quick Access, Links or Recent, is redirected to its real target folder.
                if (ShellControlHelper.ShellExpandToCurrentFolder()
                    && ((sNode.Parent != null && sNode.Parent.AbsoluteItemIdList.IsSpecialFolder(new ShellFolder[] { ShellFolder.QuickAccess, ShellFolder.Links, ShellFolder.Recent }))
                        || sNode.AbsoluteItemIdList.HasAttributes(SFGAOF.SFGAO_LINK)))
                {
                    var truePIdList = sNode.AbsoluteItemIdList.LinkTarget;
                    // On Windows 10 or later, a two-element target that carries the Quick Access
                    // folder ID is re-parsed from its display path to get an ordinary item ID
                    // list.
                    if (truePIdList != null && ShellBrowser.IsWindows10OrLater && truePIdList.Count == 2)
                    {
                        if (truePIdList.HasFolderId(ShellFolder.QuickAccess))
                            truePIdList = ItemIdList.Parse(truePIdList.DisplayPath);
                    }

                    // A successful jump returns early. That skips InformPathChanged and
                    // base.OnAfterSelect, so no AfterSelect event is raised for the link node
                    // itself.
                    if (truePIdList != null && !(truePIdList.IsInvalid) 
                        && truePIdList != sNode.AbsoluteItemIdList && truePIdList.IsFolder 
                        && GotoFolderIdList(truePIdList))
                        return;
                }

                InformPathChanged(sNode);

                // Root nodes are reported to the connector but do not move m_shellBrowser or
                // change their selected icon.
                if (e.Node.Parent != null)
                {
                    // just navigates to the folder that was selected.
                    if (sNode.AbsoluteItemIdList != null)
                    {
                        if (!(sNode.AbsoluteItemIdList.IsInvalid))
                        {
                            m_shellBrowser.AbsoluteItemIdList = sNode.AbsoluteItemIdList;
                        }
                        // The selected icon is refreshed from the system small-icon list even when
                        // the item ID list is invalid.
                        e.Node.SelectedImageIndex = SystemImageListHelper.GetIndexFromItemIdList(sNode.AbsoluteItemIdList, true, SystemImageListSize.SmallIcons);
                    }
                }
            }
            base.OnAfterSelect(e);
        }
        #endregion Node Selection/Informers
        #endregion Tree Handlers

        /// <summary>
        /// Shows the error with conditions.
        /// </summary>
        /// <param name="a">A.</param>
        private void ShowErrorWithConditions(string a) => ShowErrorWithConditions(a, null);

        /// <summary>
        /// Shows the error with conditions.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        private void ShowErrorWithConditions(string a, Exception b)
        {
            if (!ShowErrorMessages)
                return;
            // The caption is the text of the first open form, or empty when no form is open.
            string c = (Application.OpenForms.Count > 0) ? Application.OpenForms[0].Text : string.Empty;
            // With an exception the message box shows the given text, a line break, then the
            // exception's message. Nothing is shown at all when ShowErrorMessages is off.
            if (b == null)
            {
                MessageBox.Show(a, c, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            else
                MessageBox.Show(a + "\r\n" + b.Message, c, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion //Private Methods
    }
    #endregion //ShellTreeView Class
}
