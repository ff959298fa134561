/*
 * Builds and fills a tree of shell namespace items. Roots are added from a path or a special
 * folder, and a node's children are filled by pointing the shared m_shellBrowser at its folder and
 * walking its items. Each item goes through CreateShellTreeNode and the AddTreeNode event, and the
 * kept nodes are sorted with the view's own comparer before being added. Filled folders are then
 * registered with the change notifier. New folders can be created, selected and put into label
 * edit, with a short timer delaying the edit.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Threading;
using IO = RenneBex.IO;

namespace RenneBex
{
    public partial class ShellTreeView: TreeView,
       IShellControl, 
       ISupportInitializeNotification,
       IComparer
    {
        #region Private Methods
        /// <summary>
        /// Returns silently for a null node or a null or invalid ID list. It rebuilds the node's
        /// children inside one BeginUpdate/EndUpdate pair.
        /// </summary>
        protected void FillFolder( ShellTreeNode p_Node )
        {
            if ( p_Node == null )
                return;

            if ( p_Node.AbsoluteItemIdList == null )
                return;

            if ( p_Node.AbsoluteItemIdList.IsInvalid )
                return;

            // The timer's Enabled state is saved here and restored in finally, so filling leaves
            // the timer as it found it, even on early return.
            bool timer_enabled = m_pathChangedTimer.Enabled;
            using ( new SetCursor() )
            {
                BeginUpdate();
                // m_childNodeBuffer is a shared field, so it is cleared on each fill to keep nodes
                // from an earlier fill out of this one.
                m_childNodeBuffer.Clear();

                try
                {
                    p_Node.Nodes.Clear();

                    try
                    {
                        // Setting FolderIdList moves the shared browser to this folder before
                        // Next() is called. A missing directory ends the fill here, leaving the
                        // node empty, and finally still runs.
                        m_shellBrowser.FolderIdList = p_Node.AbsoluteItemIdList;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        return;
                    }
                    try
                    {
                        ShellTreeNode display_node;
                        while ( m_shellBrowser.Next() )
                        {
                            // CreateShellTreeNode returns null for items that are filtered out or
                            // vetoed, and those are skipped.
                            display_node = CreateShellTreeNode(p_Node, m_shellBrowser);
                            if (display_node == null)
                                continue;

                            m_childNodeBuffer.Add(display_node);
                        }
                        if (m_childNodeBuffer.Count > 0 )
                        {
                            // Sort(this) uses this view's own IComparer implementation to order
                            // the siblings.
                            m_childNodeBuffer.Sort(this);

                            if (p_Node.Nodes.Count > 0)
                            {
                                if (p_Node.Nodes[0] is DummyHasChildrenTreeNode)
                                    p_Node.Nodes.RemoveAt(0);
                            }

                            // Adds all children in one AddRange call. The buffer's object array is
                            // converted to a typed ShellTreeNode[].
                            p_Node.Nodes.AddRange((ShellTreeNode[])m_childNodeBuffer.ToArray(typeof(ShellTreeNode)));

                            // Expands the node after filling unless its m_bExpanded flag is set.
                            if ( p_Node.m_bExpanded == false )
                                p_Node.Expand();
                        }
                    }
                    catch(SystemException)
                    {
                    }
                    // Only non-root folders (Level > 0) whose path is not UNC are watched for
                    // changes. Root nodes and network paths are not added.
                    if ( p_Node.Level > 0 && !PathCollection.IsUNCPath( p_Node.FullPath ) )
                        m_shellChangeNotifier.Directories.Add( p_Node.FullPath );
                }
                finally
                {
                    EndUpdate();
                    m_pathChangedTimer.Enabled = timer_enabled;
                }
            }
        }

        /// <summary>
        /// Returns null for a null or invalid ID list; otherwise the new root is appended after any
        /// existing roots.
        /// </summary>
        ShellTreeNode CreateRootNode( ItemIdList p_IdList )
        {
            if ( p_IdList == null )
                return null;

            if ( p_IdList.IsInvalid )
                return null;

            ShellTreeNode separator_node = null;

            // When a root already exists on Vista or later with visual and system styles on, a
            // disabled separator node with an empty ID list is inserted first. The roots then
            // appear as visually separate groups.
            if ( RootNode != null && ShellBrowser.IsVistaOrLater )
            { 
                if ( Application.RenderWithVisualStyles && UseSystemStyles )
                {
                    separator_node = new ShellTreeNode(ItemIdList.EmptyIdList, null, null, true);
                    separator_node.m_bIsSeparator = true;
                    Nodes.Add(separator_node);
                    ((ShellTreeNode)separator_node).SetDisabledState();
                }
            }
            ShellTreeNode node = new ShellTreeNode( p_IdList, null, null, true );
            // The Desktop root always shows an expand marker. Other roots ask the shared browser,
            // repositioned by AbsoluteItemIdList, whether subfolders exist. For example, with
            // ShowFiles and ShowHidden both false and no subfolders, the root gets no marker.
            if ( p_IdList.SpecialFolder == ShellFolder.Desktop )
            {
                node.Text = ShellBrowser.GetDesktopName();
                Nodes.Add(node);
                node.HasChildren = true;
            }
            else
            {
                m_shellBrowser.AbsoluteItemIdList = p_IdList;
                node.Text = p_IdList.Caption;
                Nodes.Add(node);
                node.HasChildren = ShowFiles || ShowHidden || m_shellBrowser.HasSubFolders;
            }
            // The system image list is queried twice: false gives the normal image and true gives
            // the selected image.
            node.ImageIndex = SystemImageListHelper.GetIndexFromItemIdList(p_IdList, false, SystemImageListSize.SmallIcons);
            node.SelectedImageIndex = SystemImageListHelper.GetIndexFromItemIdList(p_IdList, true, SystemImageListSize.SmallIcons);

            return node;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Parses the path into an ID list and returns null when the result is invalid.
        /// </summary>
        public ShellTreeNode AddRoot( string pFolderPath )
        {
            object result = null;
            ItemIdList id_list = (ItemIdList)ItemIdList.Parse( pFolderPath );
            if ( !id_list.IsInvalid )
            { 
                result = CreateRootNode((ItemIdList)id_list);
            }
            return (ShellTreeNode)result;
        }

        /// <summary>
        /// Unknown and Invalid are rejected, as is any folder whose ID list is invalid; in those
        /// cases null is returned.
        /// </summary>
        public ShellTreeNode AddRoot( ShellFolder pSpecialFolder )
        {
            object id_list = null;
            object result = null;
            if ( pSpecialFolder != ShellFolder.Unknown && pSpecialFolder != ShellFolder.Invalid )
            { 
                id_list = new ItemIdList(pSpecialFolder);

                if ( !(id_list as ItemIdList).IsInvalid )
                    result = CreateRootNode((ItemIdList)id_list);
            }
            return result as ShellTreeNode;
        }

        public void ClearRoots()
        {
            BeginUpdate();
            this.SuspendLayout();
            try
            {
                // Clearing the selection first means no selection refers to a node about to be
                // removed.
                SelectedNode = null;
                Nodes.Clear();
                // Clears the change notifier's root along with the root nodes.
                m_shellChangeNotifier.RootParent = null;
            }
            finally
            {
                EndUpdate();
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Expands the selected node, then compares its children's text by exact, case-sensitive
        /// equality. Returns false when nothing is selected or no child matches.
        /// </summary>
        public bool SelectSubFolder( string p_FolderName )
        {
            if ( p_FolderName == null )
                throw new ArgumentNullException("p_FolderName");

            if ( SelectedNode != null )
            {
                if ( !SelectedNode.IsExpanded )
                    SelectedNode.Expand();

                foreach( ShellTreeNode n in SelectedNode.Nodes )
                {
                    if ( n.Text.Equals(p_FolderName) )
                    {
                        SelectedNode = n;
                        return true;
                    }
                }
            }
            return false;
        }

        [Description("Creates a new directory in the current folder.")]
        public void CreateDir( string p_Path, string p_FolderName, bool p_EditMode )
        {
            // A null or empty name falls back to the resource string for a new folder.
            if ( string.IsNullOrEmpty( p_FolderName ) )
                p_FolderName = ResourceUtils.ResourceNewFolder;

            string path = IO.Path.Combine(p_Path, p_FolderName);
            ShellApi.NativeMethods.CreateDirectory(path, this.ShowErrorMessages);

            // Raises a FolderCreate notification for the combined path.
            ShellChangeNotifier.SendChangeNotify(NotificationEvents.FolderCreate, path as string);

            // In edit mode the tree is fully refreshed, and only then is the new folder located,
            // with the Edit action.
            if ( p_EditMode )
            {
                FullRefresh();
                GotoFolderIdList(new ItemIdList(path as string), GotoFolderIdListAction.Edit);
            }
        }

        /// <summary>
        /// Does nothing without a selected node or when the node's CreateFolder returns false.
        /// </summary>
        public void CreateDir( string p_FolderName, bool p_EditMode )
        {
            if ( string.IsNullOrEmpty( p_FolderName ) )
                p_FolderName = ResourceUtils.ResourceNewFolder;

            if ( SelectedNode == null )
                return;

            if ( !SelectedNode.CreateFolder(p_FolderName) )
                return;

            if ( !SelectedNode.IsExpanded )
                SelectedNode.Expand();

            // After SmartRefresh the node is expanded again before its children are searched for
            // the new name.
            SmartRefresh();

            if ( !SelectedNode.IsExpanded )
                SelectedNode.Expand();
            foreach( var node in SelectedNode.Nodes )
            {
                if ( !(node is ShellTreeNode) )
                    continue;
                if ( !((ShellTreeNode)node).Text.Equals(p_FolderName) )
                    continue;
                SelectedNode = (ShellTreeNode)node;
                if ( p_EditMode )
                {
                    // A 20 ms timer starts label edit on a later tick instead of right away, after
                    // the selection change.
                    this.m_settings.BeginEditTimer = new System.Windows.Forms.Timer();
                    m_settings.BeginEditTimer.Interval = 20;
                    m_settings.BeginEditTimer.Tick += new EventHandler( OnEditTimerTick );
                    m_settings.BeginEditTimer.Start();
                }
                break;
            }
        }

        void OnEditTimerTick(object sender, EventArgs e)
        {
            // Stopping the timer first makes BeginEdit run once per timer.
            m_settings.BeginEditTimer.Stop();
            SelectedNode.BeginEdit();
        }
        #endregion

        #region Private Event Methods
        /// <summary>
        /// With no handler attached, every node is accepted. Otherwise the handler's CanAdd
        /// decides.
        /// </summary>
        protected bool OnAddTreeNode( ShellTreeNode p_Node )
        {
            if ( this.m_addTreeNode == null )
                return true;

            AddTreeNodeEventArgs e = new AddTreeNodeEventArgs(p_Node);
            m_addTreeNode(this, e);
            return ((AddTreeNodeEventArgs)e).CanAdd;
        }

        protected ShellTreeNode CreateShellTreeNode( ShellTreeNode p_Parent, ShellBrowser pShellBrowser)
        {
            // On Windows 7 or later, with files shown, Desktop children named like Control Panel
            // (case-insensitive) or not enumerable are dropped.
            if ( ShellBrowser.IsWindows7OrLater && ShowFiles && p_Parent.AbsoluteItemIdList.IsSpecialFolder(ShellFolder.Desktop) )
            {
                if ( pShellBrowser.GetShellObjectName().Equals( ResourceUtils.ResourceControlPanel, StringComparison.CurrentCultureIgnoreCase ) )
                    return null;
                if ( pShellBrowser.IsEnumerable == false )
                    return null;
            }
            if ( !FolderContentsChanged(pShellBrowser) )
                return null;

            ShellTreeNode p_Node = null;

            // The last argument is true for enumerable items, and for any child of the Links
            // special folder.
            p_Node = new ShellTreeNode(
                pShellBrowser.AbsoluteItemIdList,
                pShellBrowser.GetShellObjectName(),
                null,
                pShellBrowser.IsFolder,
                pShellBrowser.IsEnumerable || p_Parent.SpecialFolder == ShellFolder.Links);

            if ( !OnAddTreeNode( p_Node ) )
                return null;

            // With files shown, only enumerable folders get an expand marker. Without files, every
            // node does.
            if ( ShowFiles )
                p_Node.HasChildren = pShellBrowser.IsFolder && pShellBrowser.IsEnumerable;
            else
                p_Node.HasChildren = true;

            return p_Node;
        }
        #endregion
    }
}
