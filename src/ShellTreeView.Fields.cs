/*
 * Holds the fields and small helpers of ShellTreeView: per-instance settings in one
 * TreeViewSettings object, drag, cut and timer state, and two static root-walking delegates shared
 * by every tree. FindNode walks down from a start node by comparing absolute item id lists. It
 * descends only into the child that is, or contains, the target. SafeInvoke moves a walk over the
 * roots onto the control's thread, where the per-root handler refreshes each root with everything
 * loaded below it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex {
    public partial class ShellTreeView {
        // ShellTreeNode's names for two private fields of ShellTreeView.cs.
        internal bool IsRenaming { get { return m_isEditing; } set { m_isEditing = value; } }
        /// <summary>
        /// Both properties only forward to the fields, so writing SelectedNodeBeforeDropHighlight
        /// also changes m_singleSelectionStart, and the reverse.
        /// </summary>
        internal ShellTreeNode SelectedNodeBeforeDropHighlight { get { return m_singleSelectionStart; } set { m_singleSelectionStart = value; } }

        /// <summary>
        /// Static, so one delegate serves every ShellTreeView instance.
        /// </summary>
        private static IterateRootsDelegate MultipleRootsIterateDelegate;
        private static IterateRootsDelegate RefreshCheckStateIterateDelegate;
        /// <summary>
        /// Readonly: the settings object is made once per tree, and its fields are changed in
        /// place.
        /// </summary>
        private readonly TreeViewSettings m_settings = new TreeViewSettings();
        private readonly ArrayList m_childNodeBuffer = new ArrayList();
        private string m_rootedAtFolder = string.Empty;
        private bool m_allowdrag = true;
        private bool m_showHidden = true;
        private bool m_showNetHood = true;
        private bool m_showOverlayIcons;
        private bool m_noFillOnStartup;
        private bool m_ignoreFolderChanges;
        private bool m_suppressDrawNode;
        private int Ⴓ;
        private int m_dragHoverStartTick;
        private Color m_showColorCompressed;
        private Color m_showColorEncrypted;
        private ShellTreeNode m_draggedNode;
        private ShellTreeNode m_cutNode;
        private System.Windows.Forms.Timer m_networkRefreshTimer;

        /// <summary>
        /// Tag of the work items this tree queues on the WorkerThreadPool.
        /// </summary>
        internal int ThreadedDrawingGuid {
            // The tag is this control's GetHashCode value, so every work item queued by one tree
            // carries the same tag.
            get { return this.GetHashCode(); }
        }

        internal bool IsRootedAtSpecialFolder() {
            return this.m_rootedAt != ShellFolder.FileSystemFolder;
        }

        /// <summary>
        /// Searches the branch below pStartNode for the node of the id list. pNearestParent gets the
        /// deepest node passed on the way down.
        /// </summary>
        protected internal ShellTreeNode FindNode(ShellTreeNode pStartNode, ItemIdList pItemIdList, bool pForceExpand, ref ShellTreeNode pNearestParent) {
            ShellTreeNode node = pStartNode;
            // Each pass either returns or moves one level down, to the child on the path to the
            // target. Example: from /tmp towards /tmp/a/b, /tmp is a parent, so pNearestParent
            // becomes /tmp and the child /tmp/a is taken. /tmp/a then records itself and takes
            // /tmp/a/b, which the next pass returns.
            while (node != null && node.AbsoluteItemIdList != null) {
                if (node.AbsoluteItemIdList.CompareTo(pItemIdList) == 0)
                    return node;
                // A start node off the target's path ends the search at once and leaves
                // pNearestParent as it was.
                if (!node.AbsoluteItemIdList.IsParentOf(pItemIdList))
                    return null;
                pNearestParent = node;
                // With pForceExpand the node is expanded before its children are scanned;
                // otherwise only the children it already has are searched.
                if (pForceExpand && !node.IsExpanded)
                    node.Expand();

                ShellTreeNode next = null;
                foreach (TreeNode child in node.Nodes) {
                    ShellTreeNode shellChild = child as ShellTreeNode;
                    if (shellChild != null && shellChild.AbsoluteItemIdList != null
                        && (shellChild.AbsoluteItemIdList.CompareTo(pItemIdList) == 0 || shellChild.AbsoluteItemIdList.IsParentOf(pItemIdList))) {
                        next = shellChild;
                        break;
                    }
                }
                // If no child matches, node becomes null and the loop ends. Null is returned, and
                // pNearestParent keeps the deepest ancestor found.
                node = next;
            }
            return null;
        }

        /// <summary>
        /// Walks the roots on the control's thread.
        /// </summary>
        private void SafeInvoke(IterateRootsDelegate p_Action, object p_State) {
            // Invoke blocks until the walk has run on the control's thread, so the caller sees it
            // finished in both branches.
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
        private void BeginLabelEditOnReturn() {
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
            public ItemIdList CurrentAbsoluteItemIdList;
            public EventHandler<NodeCheckStateChangedEventArgs> CheckStateChanged;
            public EventHandler ShowOptionChanged;
            public ShellTreeNode DragOverNode;
            public int NetworkRefreshTickCount;
            public System.Windows.Forms.Timer BeginEditTimer;
            public bool Initialized;
            public ShellTreeNode ContextMenuNode;
            public IOleDropTarget ShellDropTarget;
            public int DragKeyState;
        }
    }
}
