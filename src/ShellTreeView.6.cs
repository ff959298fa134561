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
            int pdwEffect;
            ShellOperation by;
            DragDropEffects supportedEffects;

            if (!AllowDrag)
                return;

            if (DesignMode)
                return;

            base.OnItemDrag(e);
            if (!ShellDragDrop)
                return;

            ႣႷ = (ShellTreeNode) e.Item;
            ႣႥ = ႣႷ.GetDataObject();
            if (ႣႥ != null)
            {
                ShellControlHelper.CreateDragHelper(ႣႥ);
                using (ShellBrowser sh = new ShellBrowser(ႠႰ))
                {
                    sh.AbsoluteItemIdList = ႣႷ.AbsoluteItemIdList;
                    supportedEffects = sh.GetDragEffects();
                }

                // SHDoDragDrop is used from Vista on; older systems use the WinForms loop. Both
                // give back the effect that was performed.
                if (ShellBrowser.IsVistaOrLater)
                    ShellApi.NativeMethods.SHDoDragDrop(Handle, ႣႥ, null, (int) supportedEffects, out pdwEffect);
                else
                    pdwEffect = (int) DoDragDrop(ႣႥ, supportedEffects);

                // The source folder is refreshed after the drag because a move may have removed
                // the item from it.
                if (ႣႷ != null)
                {
                    if (ႣႷ.Parent != null)
                        ႣႷ.Parent.Refresh(false);
                }
                Application.DoEvents();
                // An effect of zero means nothing was done, so no operation is reported.
                if (pdwEffect == 0)
                    return;

                by = ShellOperation.Drag;

                if ((pdwEffect & (int) DragDropEffects.Copy) != 0)
                    by |= ShellOperation.Copy;
                // A move also reports Remove, because the dragged items no longer exist at the
                // source.
                if ((pdwEffect & (int) DragDropEffects.Move) != 0)
                    by |= ShellOperation.Move | ShellOperation.Remove;

                DataObject ddo = new DataObject(ႣႥ);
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

            drgevent.Effect = DragDropEffects.None;
            ႣႥ = drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject;

            o = null;
            // The drop-target helper is created only once and kept until DragLeave releases it.
            if (ႣႣ == null)
            {
                Type ct;
                ct = Type.GetTypeFromCLSID(ShellApi.CLSID_DragDropHelper, true);
                o = Activator.CreateInstance(ct);
            }
            if (o != null)
                ႣႣ = o as IDropTargetHelper;

            System.Drawing.Point pt = new System.Drawing.Point(drgevent.X, drgevent.Y);
            if (ႣႣ != null)
            {
                try
                {
                    // If the helper fails or rejects its arguments, it is dropped for the rest of
                    // this drag and helper calls are skipped.
                    if (ShellApi.Failed(ႣႣ.DragEnter(Handle, ႣႥ, ref pt, (DragDropEffects) drgevent.AllowedEffect)))
                        ႣႣ = null;
                }
                catch (ArgumentException)
                {
                    ႣႣ = null;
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

            tvp = PointToClient(new System.Drawing.Point(drgevent.X, drgevent.Y));
            drgevent.Effect = DragDropEffects.None;

            try
            {
                tn = (ShellTreeNode) GetNodeAt(tvp);
                // Key state is kept so that Drop later gets the modifier keys from the last
                // DragOver.
                cw.Ⴜ = drgevent.KeyState;
                e = drgevent.AllowedEffect;

                // CopyMode limits the effects offered to the shell target, unless it allows all of
                // them.
                if (CopyMode != DragDropEffects.All) e &= CopyMode;
                // A change of node under the pointer resets highlight, target and hover time, and
                // this pass ends with no effect. The next pass over the same node does the
                // scrolling, expanding and DragOver.
                if (tn != cw.Ⴄ)
                {
                    if (cw.Ⴄ != null) cw.Ⴄ.h_ = false;

                    if (cw.Ⴗ != null)
                        cw.Ⴗ.DragLeave();

                    cw.Ⴗ = null;
                    cw.Ⴄ = tn as ShellTreeNode;

                    if (cw.Ⴄ != null)
                    {
                        // Hovering over the node being dragged ends the pass before a shell target
                        // is taken, so an item cannot be dropped onto itself.
                        if (cw.Ⴄ == ႣႷ)
                            return;

                        cw.Ⴄ.h_ = true;
                        // The time the pointer reached this node starts the auto-expand delay
                        // checked below.
                        ႥႠ = Environment.TickCount;
                        cw.Ⴗ = cw.Ⴄ.Ⴗ();
                    }

                    // The shell target's DragEnter runs only once, when the pointer first reaches
                    // a new node. A failure clears the target so that later passes report no
                    // effect and never call its DragOver.
                    if (cw.Ⴗ != null)
                    {
                        //DragOver must never be called after DragEnter returned an error. 
                        if (ShellApi.Failed(
                            cw.Ⴗ.DragEnter(ႣႥ, drgevent.KeyState, default(POINTL), ref e)))
                        {
                            e = DragDropEffects.None;
                            cw.Ⴗ = null;
                        }
                    }

                    if (cw.Ⴄ != null)
                    {
                        dt = cw.Ⴄ as IDropTarget;
                        if (dt is IDropTarget)
                            dt.IsDropTarget = false;
                    }
                    return;
                }

                if (AutoScrollDelay > 0)
                    ShellApi.CheckAutoScroll(this, tvp, AutoScrollDelay);

                if (AutoExpandDelay > 0 && cw.Ⴄ != null)
                {
                    // The node expands once it has been hovered longer than AutoExpandDelay
                    // milliseconds. For example, with a delay of 1000 and an entry time of 5000,
                    // it expands on any pass after 6000.
                    if (Environment.TickCount > ႥႠ + AutoExpandDelay)
                        cw.Ⴄ.Expand();
                }

                if (cw.Ⴗ != null)
                    cw.Ⴗ.DragOver(drgevent.KeyState, new POINTL(drgevent.X, drgevent.Y), ref e);
                else
                    e = DragDropEffects.None;

                drgevent.Effect = e;
            }
            finally
            {
                // The helper always gets the final effect, including None, so its drag image stays
                // in step even when an earlier step returns or throws.
                if (ႣႣ != null)
                {
                    System.Drawing.Point sp = new System.Drawing.Point(drgevent.X, drgevent.Y);
                    ႣႣ.DragOver(ref sp, drgevent.Effect);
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
                if (RootNode != null) RootNode.h_ = false;

                if (cw.Ⴄ != null) cw.Ⴄ.h_ = false;

                // Releasing the helper here makes the next DragEnter create a new one.
                if (ႣႣ != null)
                {
                    ႣႣ.DragLeave();
                    ႣႣ = null;
                }
            }

            if (cw.Ⴗ != null)
                cw.Ⴗ.DragLeave();

            cw.Ⴗ = null;
            cw.Ⴜ = 0;
            cw.Ⴄ = null as ShellTreeNode;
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
                items = new RenneBex.PathCollection(drgevent.Data);

                e = drgevent.AllowedEffect;
                if (CopyMode != DragDropEffects.All) e &= CopyMode;
                dropexecuted = false;

                bsda = new BeforeShellDropEventArgs(cw.Ⴄ, items as RenneBex.PathCollection, drgevent.Data);

                // Without a shell target for the node, nothing is dropped and no event is raised.
                if (cw.Ⴗ == null)
                    return;

                OnBeforeShellDrop(bsda as BeforeShellDropEventArgs);
                // Handlers of BeforeShellDrop can cancel the shell drop by clearing
                // ExecuteShellDrop.
                if (!((BeforeShellDropEventArgs) bsda).ExecuteShellDrop)
                    return;

                // Drop gets the key state saved during DragOver, because DragDrop's own key state
                // may differ once the button is released.
                dropexecuted = ShellApi.Succeeded(
                    cw.Ⴗ.Drop(drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject, cw.Ⴜ,
                              new POINTL(drgevent.X, drgevent.Y), ref e));
                if (!dropexecuted)
                    return;

                if (!((BeforeShellDropEventArgs) bsda).ExecuteShellDrop)
                    return;

                sho = ShellOperation.Drop;
                if (e != DragDropEffects.None)
                {
                    if (e == DragDropEffects.Move)
                        sho |= ShellOperation.Move;
                    else if (e == DragDropEffects.Copy)
                        sho |= ShellOperation.Copy;
                    OnOperation(sho, items as RenneBex.PathCollection, cw.Ⴄ.FullPath);
                }
                else
                {
                    drgevent.Effect = DragDropEffects.None;
                    if (items is RenneBex.PathCollection && (items as RenneBex.PathCollection).Count > 0)
                    {
                        sho |= ShellOperation.Move;
                        OnOperation(sho, items as RenneBex.PathCollection, cw.Ⴄ.FullPath);
                    }
                }

                if (cw.Ⴄ != null)
                    cw.Ⴄ.Refresh(false);
            }
            finally
            {
                // Drag state is cleared on every exit, whether the drop succeeded, was cancelled
                // or threw.
                OnDragLeave(null);
            }
        }
        #endregion Methods 
    }

}
