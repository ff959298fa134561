/*
 * Adds shell drag and drop to the tree view, both as a drag source and as a drop target. Dragging
 * a node starts a shell drag with the node's data object and the effects a ShellBrowser reports
 * for it. When that drag ends, the reported effect is turned into ShellOperation flags for
 * MenuEventDelete. For incoming drags, OnDragEnter stores the data object and creates the
 * drag-image helper. OnDragOver tracks the hovered node in m_settings and forwards calls to that
 * node's shell drop target. OnDragDrop performs the drop and always ends by calling OnDragLeave,
 * which releases the targets and clears the shared drag state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using RenneBex.Com;
using RenneBex;
using System.Runtime.InteropServices.ComTypes;
namespace RenneBex
{
    /// <summary>
    /// Displays the file system hierarchically, similar to Windows Explorer.
    /// </summary>
    public partial class ShellTreeView : TreeView, IShellControl, ISupportInitializeNotification, ISupportInitialize, IComparer
    {
        #region Methods 

        /// <summary>
        /// Raises the ItemDrag event.
        /// </summary>
        /// <param name="e">An ItemDragEventArgs that contains the event data.</param>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            // Receives the effect the drop target reported; 0 means nothing was dropped.
            int pdwEffect;
            ShellOperation by;
            DragDropEffects supportedEffects;

            if (!AllowDrag)
                return;

            if (DesignMode)
                return;

            // Handlers of ItemDrag only run after the AllowDrag and design-mode checks pass; with
            // ShellDragDrop off, raising the event is all that happens.
            base.OnItemDrag(e);
            if (!ShellDragDrop)
                return;

            // Kept in a field so OnDragOver can recognise when the pointer is over the node being
            // dragged and refuse it as a target.
            m_draggedNode = (ShellTreeNode) e.Item;
            m_dataObject = m_draggedNode.GetDataObject();
            if (m_dataObject != null)
            {
                // The drag helper is attached to the data object before the drag starts so the
                // drag image is available.
                ShellControlHelper.CreateDragHelper(m_dataObject);
                // A temporary ShellBrowser built from m_shellBrowser is pointed at the dragged
                // item only to ask which effects it supports, and is disposed right after.
                using (ShellBrowser sh = new ShellBrowser(m_shellBrowser))
                {
                    sh.AbsoluteItemIdList = m_draggedNode.AbsoluteItemIdList;
                    supportedEffects = sh.GetDragEffects();
                }

                // Both branches block until the drag ends and leave the final effect in pdwEffect.
                if (ShellBrowser.IsVistaOrLater)
                    ShellApi.NativeMethods.SHDoDragDrop(Handle, m_dataObject, null, (int) supportedEffects, out pdwEffect);
                else
                    pdwEffect = (int) DoDragDrop(m_dataObject, supportedEffects);

                // The parent is refreshed because a move may have taken the item away from it.
                if (m_draggedNode != null)
                {
                    if (m_draggedNode.Parent != null)
                        m_draggedNode.Parent.Refresh(false);
                }
                // Pending window messages are processed before the follow-up operation runs.
                Application.DoEvents();
                if (pdwEffect == 0)
                    return;

                by = ShellOperation.Drag;

                // Example: pdwEffect 3 (Copy 1 | Move 2) yields Drag|Copy|Move|Remove.
                if ((pdwEffect & (int) DragDropEffects.Copy) != 0)
                    by |= ShellOperation.Copy;
                if ((pdwEffect & (int) DragDropEffects.Move) != 0)
                    by |= ShellOperation.Move | ShellOperation.Remove;

                // The COM data object is wrapped in a WinForms DataObject only to read its file
                // drop list.
                DataObject ddo = new DataObject(m_dataObject);
                MenuEventDelete(by, ddo.GetFileDropList(), null);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="drgevent"></param>
        /// <seealso cref="System.Windows.Forms.TreeView.OnDragEnter"/>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            object o;
            if (DesignMode) return;

            if (!ShellDragDrop)
            {
                base.OnDragEnter(drgevent);
                return;
            }

            // The effect starts as None; OnDragOver decides the real effect per hovered node.
            drgevent.Effect = DragDropEffects.None;
            m_dataObject = drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject;

            o = null;
            // m_dropTargetHelper is cleared in OnDragLeave, so a new helper is created for each
            // drag. Passing true makes GetTypeFromCLSID throw if the class cannot be resolved.
            if (m_dropTargetHelper == null)
            {
                Type ct;
                ct = Type.GetTypeFromCLSID(ShellApi.CLSID_DragDropHelper, true);
                o = Activator.CreateInstance(ct);
            }
            if (o != null)
                m_dropTargetHelper = o as IDropTargetHelper;

            System.Drawing.Point pt = new System.Drawing.Point(drgevent.X, drgevent.Y);
            if (m_dropTargetHelper != null)
            {
                try
                {
                    // On a failing result or an ArgumentException the helper is dropped, so
                    // OnDragOver and OnDragLeave skip it for this drag.
                    if (ShellApi.Failed(m_dropTargetHelper.DragEnter(Handle, m_dataObject, ref pt, (DragDropEffects) drgevent.AllowedEffect)))
                        m_dropTargetHelper = null;
                }
                catch (ArgumentException)
                {
                    m_dropTargetHelper = null;
                }
            }
            base.OnDragEnter(drgevent);
        }

        /// <summary>
        /// </summary>
        /// <param name="drgevent"></param>
        /// <seealso cref="System.Windows.Forms.TreeView.OnDragOver"/>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            TreeNode tn;
            System.Drawing.Point tvp;
            DragDropEffects e;
            IDropTarget dt;

            if (DesignMode) return;

            if (!ShellDragDrop)
            {
                base.OnDragOver(drgevent);
                return;
            }

            // Event coordinates are screen coordinates. They are converted only for GetNodeAt,
            // while the shell target and the helper receive screen coordinates.
            tvp = PointToClient(new System.Drawing.Point(drgevent.X, drgevent.Y));
            drgevent.Effect = DragDropEffects.None;

            try
            {
                tn = (ShellTreeNode) GetNodeAt(tvp);
                // Saved because OnDragDrop passes this key state to Drop.
                m_settings.DragKeyState = drgevent.KeyState;
                e = drgevent.AllowedEffect;

                // All means no restriction; otherwise the allowed effects are masked, e.g.
                // AllowedEffect Copy|Move with CopyMode Copy leaves Copy.
                if (CopyMode != DragDropEffects.All) e &= CopyMode;
                // On entering a new node, the old target gets DragLeave, the new node is marked,
                // and the hover timer restarts. This event then returns with Effect None; DragOver
                // only reaches the new target on the next event.
                if (tn != m_settings.DragOverNode)
                {
                    if (m_settings.DragOverNode != null) m_settings.DragOverNode.m_bSelectedForDnd = false;

                    if (m_settings.ShellDropTarget != null)
                        m_settings.ShellDropTarget.DragLeave();

                    m_settings.ShellDropTarget = null;
                    m_settings.DragOverNode = tn as ShellTreeNode;

                    if (m_settings.DragOverNode != null)
                    {
                        // Hovering the dragged node itself leaves ShellDropTarget null, so a node
                        // cannot be dropped onto itself.
                        if (m_settings.DragOverNode == m_draggedNode)
                            return;

                        m_settings.DragOverNode.m_bSelectedForDnd = true;
                        m_dragHoverStartTick = Environment.TickCount;
                        m_settings.ShellDropTarget = m_settings.DragOverNode.GetDropTarget();
                    }

                    if (m_settings.ShellDropTarget != null)
                    {
                        //DragOver must never be called after DragEnter returned an error. 
                        if (ShellApi.Failed(
                            m_settings.ShellDropTarget.DragEnter(m_dataObject, drgevent.KeyState, default(POINTL), ref e)))
                        {
                            // The target is discarded so DragOver and Drop are never sent to it
                            // after a failed DragEnter.
                            e = DragDropEffects.None;
                            m_settings.ShellDropTarget = null;
                        }
                    }

                    if (m_settings.DragOverNode != null)
                    {
                        // Clears IsDropTarget on the hovered node when it implements the
                        // IDropTarget type used here.
                        dt = m_settings.DragOverNode as IDropTarget;
                        if (dt is IDropTarget)
                            dt.IsDropTarget = false;
                    }
                    return;
                }

                if (AutoScrollDelay > 0)
                    ShellApi.CheckAutoScroll(this, tvp, AutoScrollDelay);

                if (AutoExpandDelay > 0 && m_settings.DragOverNode != null)
                {
                    // Example: hover started at tick 10000 with AutoExpandDelay 1500; the node
                    // expands once TickCount passes 11500.
                    if (Environment.TickCount > m_dragHoverStartTick + AutoExpandDelay)
                        m_settings.DragOverNode.Expand();
                }

                // Without a shell target nothing can be dropped, so the effect is None.
                if (m_settings.ShellDropTarget != null)
                    m_settings.ShellDropTarget.DragOver(drgevent.KeyState, new POINTL(drgevent.X, drgevent.Y), ref e);
                else
                    e = DragDropEffects.None;

                drgevent.Effect = e;
            }
            finally
            {
                // Runs in finally so the drag-image helper sees every DragOver, including the
                // early returns, with the final Effect.
                if (m_dropTargetHelper != null)
                {
                    System.Drawing.Point sp = new System.Drawing.Point(drgevent.X, drgevent.Y);
                    m_dropTargetHelper.DragOver(ref sp, drgevent.Effect);
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="e"></param>
        /// <seealso cref="System.Windows.Forms.TreeView.OnDragLeave"/>
        protected override void OnDragLeave( EventArgs e)
        {
            if (DesignMode)
                return;

            if (!ShellDragDrop)
            {
                base.OnDragLeave(e);
                return;
            }

            if (ShellDragDrop)
            {
                // Clears the drag highlight flags on both the root and the hovered node.
                if (RootNode != null) RootNode.m_bSelectedForDnd = false;

                if (m_settings.DragOverNode != null) m_settings.DragOverNode.m_bSelectedForDnd = false;

                if (m_dropTargetHelper != null)
                {
                    m_dropTargetHelper.DragLeave();
                    m_dropTargetHelper = null;
                }
            }

            // Resets all per-drag state so the next drag starts clean; OnDragDrop relies on this
            // through its finally block.
            if (m_settings.ShellDropTarget != null)
                m_settings.ShellDropTarget.DragLeave();

            m_settings.ShellDropTarget = null;
            m_settings.DragKeyState = 0;
            m_settings.DragOverNode = null as ShellTreeNode;
        }
           
        /// <summary>
        /// </summary>
        /// <param name="drgevent"></param>
        /// <seealso cref="System.Windows.Forms.TreeView.OnDragDrop"/>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            ICollection<string> items;
            DragDropEffects e;
            bool dropexecuted = false;
            BeforeShellDropEventArgs bsda;
            RenneBex.ShellOperation sho;

            if (DesignMode) return;

            if (!ShellDragDrop)
            {
                base.OnDragDrop(drgevent);
                return;
            }

            try
            {
                // The dropped paths are collected once and passed to BeforeShellDrop handlers and
                // to OnOperation.
                items = new RenneBex.PathCollection(drgevent.Data);

                e = drgevent.AllowedEffect;
                if (CopyMode != DragDropEffects.All) e &= CopyMode;
                dropexecuted = false;

                bsda = new BeforeShellDropEventArgs(m_settings.DragOverNode, items as RenneBex.PathCollection, drgevent.Data);

                // No shell target means there is nothing to drop on: empty space, the dragged
                // node, or a target whose DragEnter failed.
                if (m_settings.ShellDropTarget == null)
                    return;

                // Handlers can cancel the shell drop by clearing ExecuteShellDrop.
                OnBeforeShellDrop(bsda as BeforeShellDropEventArgs);
                if (!((BeforeShellDropEventArgs) bsda).ExecuteShellDrop)
                    return;

                // Drop receives the key state saved by the last DragOver and the CopyMode-masked
                // effect, and writes the performed effect back into e.
                dropexecuted = ShellApi.Succeeded(
                    m_settings.ShellDropTarget.Drop(drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject, m_settings.DragKeyState,
                              new POINTL(drgevent.X, drgevent.Y), ref e));
                if (!dropexecuted)
                    return;

                if (!((BeforeShellDropEventArgs) bsda).ExecuteShellDrop)
                    return;

                sho = ShellOperation.Drop;
                // An exact Move or Copy adds that flag. Other non-None combinations are reported
                // with only the Drop flag.
                if (e != DragDropEffects.None)
                {
                    if (e == DragDropEffects.Move)
                        sho |= ShellOperation.Move;
                    else if (e == DragDropEffects.Copy)
                        sho |= ShellOperation.Copy;
                    OnOperation(sho, items as RenneBex.PathCollection, m_settings.DragOverNode.FullPath);
                }
                else
                {
                    drgevent.Effect = DragDropEffects.None;
                    // When the target reports no effect but paths were dropped, the operation is
                    // still reported as a Move.
                    if (items is RenneBex.PathCollection && (items as RenneBex.PathCollection).Count > 0)
                    {
                        sho |= ShellOperation.Move;
                        OnOperation(sho, items as RenneBex.PathCollection, m_settings.DragOverNode.FullPath);
                    }
                }

                // Refreshed so the drop result appears under the target node.
                if (m_settings.DragOverNode != null)
                    m_settings.DragOverNode.Refresh(false);
            }
            finally
            {
                // Runs after every exit path, including the early returns, so targets are released
                // and drag state is reset.
                OnDragLeave(null);
            }
        }
        #endregion Methods 
    }

}
