using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex {
    public partial class ShellTreeView {
        // The obfuscated names used by the partial files stand for the fields of ShellTreeView.cs.
        internal ShellBrowser ႠႰ { get { return m_shellBrowser; } }
        internal ShellBrowser Ⴍ { get { return m_shellBrowser; } }
        private ShellFolder ႠႠ { set { m_rootedAt = value; } }
        private string ႠႣ { set { m_rootedAtFolder = value; } }
        private SystemImageListHelper ႠႤ { get { return m_shlImageListHelper; } }
        private ShellChangeNotifier ႠႥ { get { return m_shellChangeNotifier; } }
        private System.Windows.Forms.Timer ႠႳ { get { return m_pathChangedTimer; } }
        private const int Ⴅ = PATH_CHANGED_TIMER_INTERVAL;
        internal int Ⴃ { get { return ThreadedDrawingGuid; } }
        private RenneBex.Com.IDropTargetHelper ႣႣ { get { return m_dropTargetHelper; } set { m_dropTargetHelper = value; } }
        private System.Runtime.InteropServices.ComTypes.IDataObject ႣႥ { get { return m_dataObject; } set { m_dataObject = value; } }
        private DragDropEffects ႣႨ { get { return m_dropEffect; } set { m_dropEffect = value; } }
        private ContextMenuStrip ႥႨ { get { return m_contextMenuStrip; } set { m_contextMenuStrip = value; } }
        private MultipleRoots ႤႰ { get { return m_multipleRoots; } set { m_multipleRoots = value; } }
        private EventHandler<AddTreeNodeEventArgs> ႤႭ { get { return m_addTreeNode; } set { m_addTreeNode = value; } }
        private EventHandler<UpdateFolderEventArgs> ႤႷ { get { return m_folderUpdated; } set { m_folderUpdated = value; } }
        private EventHandler<OperationEventArgs> ႤႼ { get { return m_operation; } set { m_operation = value; } }
        private EventHandler<InvokeCommandEventArgs> ႳႰ { get { return m_invokeCommand; } set { m_invokeCommand = value; } }
        private EventHandler ႳႤ { get { return m_initialized; } set { m_initialized = value; } }
        private ShellControlConnector ႳႥ { get { return m_shellControlConnector; } set { m_shellControlConnector = value; } }
        internal bool Ⴐ { get { return m_isEditing; } set { m_isEditing = value; } }
        internal ShellTreeNode Ⴗ { get { return m_singleSelectionStart; } set { m_singleSelectionStart = value; } }
        private EventHandler ႰႨ { get { return OnNetworkRefreshTick; } }
        private bool ႭႭ(ShellBrowser node) { return FolderContentsChanged(node); }
        private ShellTreeNode ႰႥ(ShellTreeNode a, ItemIdList b, ShellBrowser c) { return FindNodeInNodes(a, b, c); }
        internal void ႷႠ(ShellTreeNode pNode, bool pRecursive) { OnEntireTreeNodesDownloaded(pNode, pRecursive); }
        private void ႭႷ() { RefreshContents(); }
        private void ႷႷ() { Initialize(); }

        private static IterateRootsDelegate MultipleRootsIterateDelegate;
        private static IterateRootsDelegate ႨႭ;
        private readonly TreeViewSettings cw = new TreeViewSettings();
        private readonly ArrayList ႤႥ = new ArrayList();
        private string m_rootedAtFolder = string.Empty;
        private bool m_allowdrag = true;
        private bool ႳႳ = true;
        private bool ႳႨ = true;
        private bool ႳႭ;
        private bool ႳႼ;
        private bool ႤႣ;
        private bool ႳႣ;
        private int Ⴓ;
        private int ႥႠ;
        private Color ႨႣ;
        private Color ႨႥ;
        private ShellTreeNode ႣႷ;
        private ShellTreeNode ႥႷ;
        private System.Windows.Forms.Timer ႤႳ;

        /// <summary>
        /// Tag of the work items this tree queues on the WorkerThreadPool.
        /// </summary>
        internal int ThreadedDrawingGuid {
            // The hash code tags this tree's work items. Two trees can share a hash code, so the
            // tag is not proven unique.
            get { return this.GetHashCode(); }
        }

        internal bool IsRootedAtSpecialFolder() {
            // Every rooted-at value except FileSystemFolder counts as special.
            return this.m_rootedAt != ShellFolder.FileSystemFolder;
        }

        /// <summary>
        /// Searches the branch below pStartNode for the node of the id list. pNearestParent gets the
        /// deepest node passed on the way down.
        /// </summary>
        protected internal ShellTreeNode FindNode(ShellTreeNode pStartNode, ItemIdList pItemIdList, bool pForceExpand, ref ShellTreeNode pNearestParent) {
            // Walks one branch only. Id lists nest, so a node that neither is the target nor holds
            // it means the target is not below pStartNode.
            ShellTreeNode node = pStartNode;
            while (node != null && node.AbsoluteItemIdList != null) {
                if (node.AbsoluteItemIdList.CompareTo(pItemIdList) == 0)
                    return node;
                // This also returns null when pStartNode itself is not an ancestor, and then
                // pNearestParent stays as passed in.
                if (!node.AbsoluteItemIdList.IsParentOf(pItemIdList))
                    return null;
                pNearestParent = node;
                // Without pForceExpand the search sees only the children the node already has.
                if (pForceExpand && !node.IsExpanded)
                    node.Expand();

                ShellTreeNode next = null;
                foreach (TreeNode child in node.Nodes) {
                    ShellTreeNode shellChild = child as ShellTreeNode;
                    // The first child that is the target or holds it is taken. Nodes that are not
                    // ShellTreeNodes, or have no id list, are skipped.
                    if (shellChild != null && shellChild.AbsoluteItemIdList != null
                        && (shellChild.AbsoluteItemIdList.CompareTo(pItemIdList) == 0 || shellChild.AbsoluteItemIdList.IsParentOf(pItemIdList))) {
                        next = shellChild;
                        break;
                    }
                }
                node = next;
            }
            // Reached when no child leads on, or a node on the way has no id list. pNearestParent
            // then holds the deepest ancestor found.
            return null;
        }

        /// <summary>
        /// Walks the roots on the control's thread.
        /// </summary>
        private void SafeInvoke(IterateRootsDelegate p_Action, object p_State) {
            // Invoke blocks until the walk has run on the control's thread.
            if (this.InvokeRequired)
                this.Invoke(new MethodInvoker(delegate { IterateRoots(p_Action, p_State); }));
            else
                IterateRoots(p_Action, p_State);
        }

        /// <summary>
        /// Refreshes a root and everything loaded below it.
        /// </summary>
        private void IterateRoots(ShellTreeNode p_Root, object p_State) {
            OnEntireTreeNodesDownloaded(p_Root, true);
        }

        /// <summary>
        /// Return starts the label edit of the selected node.
        /// </summary>
        private void ႭႠ() {
            // Nothing happens unless LabelEdit is on.
            if (this.LabelEdit)
                OnBeginEdit(this, EventArgs.Empty);
        }

        /// <summary>
        /// Settings and drag, drop and context menu state of the tree.
        /// </summary>
        private sealed class TreeViewSettings {
            public int AutoExpandDelay = 1600;
            public int AutoScrollDelay = 150;
            public int ChangeDelay = TIMER_DELAY_INTERVALL;
            public bool CheckBoxes;
            public int NotificationUniqueID = -1;
            public bool ShellContextMenuEnabled = true;
            public bool ShowContextMenu = true;
            public bool ShowRecycleBin = true;
            public bool UseSystemStyles = true;
            public EventHandler<BeforeShellDropEventArgs> BeforeShellDrop;
            public ItemIdList Ⴃ;
            public EventHandler<NodeCheckStateChangedEventArgs> ႣႣ;
            public EventHandler ႣႨ;
            public ShellTreeNode Ⴄ;
            public int ႨႤ;
            public System.Windows.Forms.Timer ႨႳ;
            public bool Ⴍ;
            public ShellTreeNode Ⴐ;
            public IOleDropTarget Ⴗ;
            public int Ⴜ;

            public ItemIdList CurrentAbsoluteItemIdList { get { return Ⴃ; } set { Ⴃ = value; } }
            public EventHandler<NodeCheckStateChangedEventArgs> CheckStateChanged { get { return ႣႣ; } }
            public bool Initialized { get { return Ⴍ; } }
            public ShellTreeNode Node { set { Ⴐ = value; } }
        }
    }
}
