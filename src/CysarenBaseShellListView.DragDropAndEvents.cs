/*
 * Keeps the list view's item selection in step with a list of selected paths, routes drag-and-drop
 * through a shell drop-target helper, and raises the control's column, operation and check-state
 * events. While HandleSelectedFilesChange re-applies m_SelectedFiles, it detaches itself and
 * HandleItemSelectionChanged and attaches them again at the end, so the collection and the
 * selection do not update each other in a loop. When ShellDragDrop is on, the drag handlers share
 * m_DropTargetHelper and m_DroppedDataObject: OnDragEnter creates the helper if needed, OnDragOver
 * forwards to it, and OnDragLeave (also called by OnDragDrop) releases it.
 * OnOperationForShellCommand turns a shell command into OnOperation calls, which raise
 * OperationPerformed and can refresh connected controls.
 */
using RenneBex;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RenneBex.Com;
using RenneBex.IO;

namespace RenneBex
{
    public partial class CysarenBaseShellListView : SystemListView, IShellControl, IDropTarget, ISupportInitializeNotification, IComparer
    {
        #region Methods

        #region Set Selected Files

        /// <summary>
        /// Does nothing when m_SelectedFiles is null or empty. The loop runs from the last path to
        /// the first, so removing an entry that cannot be found does not shift the entries still to
        /// be visited.
        /// </summary>
        internal void HandleSelectedFilesChange(object sender, EventArgs e)
        {
            if (m_SelectedFiles != null && m_SelectedFiles.Count > 0)
            {
                // Detached so that selecting items here does not call ResetSelectedFiles once per
                // item, and a Change raised by the collection during the loop does not re-enter
                // this handler.
                m_SelectedFiles.Change -= this.HandleSelectedFilesChange;
                ItemSelectionChanged -= this.HandleItemSelectionChanged;
                BeginUpdate();
                try
                {
                    bool v_ItemFocused = false;
                    // This copy of m_ShellBrowser resolves each name to an item id list and is
                    // disposed when the loop ends.
                    using (RenneBex.ShellBrowser v_ShellBrowser = new RenneBex.ShellBrowser(m_ShellBrowser))
                    {
                        for (int v_Index = m_SelectedFiles.Count - 1; v_Index >= 0; v_Index--)
                        {
                            // In this mode items are looked up by full path with FindPath, and a
                            // path with no matching item is skipped but stays in the collection.
                            if (m_CollectSelectedPaths)
                            {
                                ShellListBaseItem v_Item = FindPath(m_SelectedFiles[v_Index], false) as ShellListBaseItem;
                                if (v_Item == null)
                                    continue;
                                v_Item.Selected = true;
                                // Only the first item matched takes focus and is scrolled into
                                // view; later matches are only selected.
                                if (v_ItemFocused)
                                    continue;
                                v_Item.Focused = true;
                                v_Item.EnsureVisible();
                                v_ItemFocused = true;
                                continue;
                            }
                            try
                            {
                                // A drive path is given to the browser whole, while any other path
                                // is reduced to its file name.
                                if (PathCollection.IsDrive(m_SelectedFiles[v_Index]))
                                    v_ShellBrowser.ObjectName = m_SelectedFiles[v_Index];
                                else
                                    v_ShellBrowser.ObjectName = RenneBex.IO.Path.GetFileName(m_SelectedFiles[v_Index]);
                            }
                            catch (FileNotFoundException)
                            {
                                // A name the browser cannot find is dropped from m_SelectedFiles,
                                // and the loop moves on to the next entry.
                                m_SelectedFiles.Delete(v_Index);
                                continue;
                            }
                            // SelectPidl is asked to focus only while no item has focus yet, and a
                            // true result marks focus as taken.
                            if ((v_ShellBrowser.ItemIdList != null) && (SelectPidl(v_ShellBrowser.ItemIdList, !v_ItemFocused) == true))
                                v_ItemFocused = true;
                        }
                    }
                }
                finally
                {
                    EndUpdate();
                    // Called once directly, with null arguments, before the handler is attached
                    // again, so the selected-files state is reset once for the whole batch.
                    this.HandleItemSelectionChanged(this, null);
                    ItemSelectionChanged += this.HandleItemSelectionChanged;
                    m_SelectedFiles.Change += this.HandleSelectedFilesChange;
                }
            }
        }

        /// <summary>
        /// Overridable: the base version only resets the selected-files state whenever item
        /// selection changes.
        /// </summary>
        internal virtual void HandleItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            ResetSelectedFiles();
        }

        #endregion

        #region Drag & Drop

        /// <summary>
        ///     <para>
        ///         <b>WM_DRAG* notification</b>
        ///     </para>
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            // With shell drag-and-drop off, the standard ItemDrag behaviour runs. Otherwise the
            // drag helper is created for m_DraggedDataObject and the base ItemDrag event is not
            // raised.
            if ((ShellDragDrop == false))
            {
                base.OnItemDrag(e);
                return;
            }
            ShellControlHelper.CreateDragHelper(m_DraggedDataObject);
        }

        /// <summary>
        ///     <para>
        ///         <b>WM_DRAG* notification</b>
        ///     </para>
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            if (DesignMode == true)
                return;
            if (ShellDragDrop == false)
            {
                base.OnDragEnter(drgevent);
                return;
            }
            // Stored for the helper calls and stays null when the dragged data is not a COM
            // IDataObject.
            m_DroppedDataObject = drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject;
            if (m_DropTargetHelper == null)
            {
                object v_IDropTargetHelper = null;
                // The shell drag-drop helper is created from its CLSID on the first drag that
                // enters, and kept until OnDragLeave releases it.
                v_IDropTargetHelper = Activator.CreateInstance(Type.GetTypeFromCLSID(ShellApi.CLSID_DragDropHelper, true));
                if (v_IDropTargetHelper != null)
                    m_DropTargetHelper = v_IDropTargetHelper as RenneBex.Com.IDropTargetHelper;
            }
            Point v_Point = new Point(drgevent.X, drgevent.Y);
            if (m_DropTargetHelper != null)
            {
                try
                {
                    // If the helper's DragEnter fails or throws ArgumentException, the helper is
                    // dropped, and OnDragOver and OnDragLeave then skip it for this drag.
                    if (ShellApi.Failed(m_DropTargetHelper.DragEnter(this.Handle, m_DroppedDataObject, ref v_Point, drgevent.AllowedEffect)))
                        m_DropTargetHelper = null;
                }
                catch (ArgumentException)
                {
                    m_DropTargetHelper = null;
                }
            }
        }

        /// <summary>
        ///     <para>
        ///         <b>WM_DRAG* notification</b>
        ///     </para>
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            if (DesignMode == true)
                return;
            if (ShellDragDrop == false)
            {
                base.OnDragOver(e);
                return;
            }
            if (m_DropTargetHelper != null)
            {
                // DragEventArgs carries screen coordinates, which the helper expects, so they
                // are passed on as given.
                Point v_Point = new Point(e.X, e.Y);
                // The effect already set on the event is passed on, so the helper's feedback
                // matches what the drop would do.
                this.m_DropTargetHelper.DragOver(ref v_Point, e.Effect);
            }
            base.OnDragOver(e);
        }

        /// <summary>
        ///     <para>
        ///         <b>WM_DRAG* notification</b>
        ///     </para>
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            if (DesignMode == true)
                return;
            if (ShellDragDrop == false)
            {
                base.OnDragLeave(e);
                return;
            }
            if (m_DropTargetHelper != null)
            {
                // Released after DragLeave, so the next OnDragEnter creates a fresh helper.
                this.m_DropTargetHelper.DragLeave();
                m_DropTargetHelper = null;
            }
            // The drop-target item and the stored data object are cleared, so no state is left
            // from the drag that ended.
            DropItem = null;
            m_DroppedDataObject = null;
            base.OnDragLeave(e);
        }

        /// <summary>
        /// Lets derived classes raise the standard DragDrop event without running the shell
        /// handling below.
        /// </summary>
        protected void BaseOnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
        }

        /// <summary>
        ///     <para>
        ///         <b>WM_DRAG* notification</b>
        ///     </para>
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            if (DesignMode == true)
                return;
            if (ShellDragDrop == false)
            {
                base.OnDragDrop(drgevent);
                return;
            }

            // The effect is set to None and the drop is finished through OnDragLeave, which tears
            // down the helper and drag state; the base DragDrop event is not raised here.
            drgevent.Effect = DragDropEffects.None;
            this.OnDragLeave(drgevent);            
        }

        #endregion

        #region Columns

        /// <summary>
        /// Returns without changes when no CreatedColumns callback is set; after the callback runs,
        /// the shell name column is inserted at index 0 if it is not already present.
        /// </summary>
        protected void OnCreateColumns()
        {
            if (m_InitializationData.CreatedColumns == null)
                return;
            m_InitializationData.CreatedColumns(this, new EventArgs());
            if (Columns[SHCOLUMNID.ShellColumnName] == null)
                Columns.Insert(0, SHCOLUMNID.ShellColumnName);
        }

        protected void OnBeforeShellDrop(BeforeShellDropEventArgs p_EventArgs)
        {
            if (this.m_BeforeShellDrop != null)
                this.m_BeforeShellDrop(this, p_EventArgs);
        }

        protected void OnShowOptionChanged()
        {
            if (m_ShowOptionChanged != null)
                m_ShowOptionChanged(this, new EventArgs());
        }

        protected void OnOperation(ShellOperation p_Operation, StringCollection p_Paths, string p_Destination)
        {
            // Duplicates are allowed so that every entry of the string collection is carried over.
            PathCollection v_Paths = new PathCollection() { AllowDuplicates = true };
            v_Paths.Add(p_Paths);
            OnOperation(p_Operation, v_Paths, p_Destination);
        }

        protected void OnOperation(ShellOperation p_Operation, PathCollection p_Paths, string p_Destination)
        {
            // A null or empty path list raises no event and refreshes nothing.
            if ((p_Paths == null) || (p_Paths.Count == 0))
                return;
            if (this.m_OperationPerformed != null)
                this.m_OperationPerformed(this, new OperationEventArgs(this, p_Operation, p_Paths, p_Destination));
            // A bit mask test: for example, Delete | Remove shares the Delete bit and triggers the
            // refresh, while Add alone does not.
            if ((((int)((ShellOperation.Delete | ShellOperation.Cut | ShellOperation.Paste | ShellOperation.Rename) & p_Operation))) > 0)
            {
                if (this.ShellControlConnector != null)
                    this.ShellControlConnector.SmartRefreshControls(this);
            }
        }

        /// <summary>
        /// When no affected files are given, paste and copy take the clipboard's file drop list and
        /// other commands take the current selection. The checks are independent, so a command
        /// matching more than one test is reported more than once.
        /// </summary>
        protected void OnOperationForShellCommand(string command, PathCollection affectedFiles, string destination)
        {
            if (affectedFiles == null)
            {
                affectedFiles = new PathCollection() { AllowDuplicates = true };
                if (ShellCommand.IsPaste(command) || ShellCommand.IsCopy(command))
                    affectedFiles.Add(Clipboard.GetFileDropList());
                else
                    affectedFiles.Add(this.SelectedFiles);
            }
            if (ShellCommand.IsDelete(command))
                this.OnOperation(ShellOperation.Delete | ShellOperation.Remove, affectedFiles, null);
            if (ShellCommand.IsPaste(command))
                this.OnOperation(ShellOperation.Paste | ShellOperation.Add, affectedFiles, destination);
            if (!ShellCommand.IsCut(command))
                return;
            // Cut marks are cleared on every item first, so only the items selected for this cut
            // keep the mark.
            foreach (ShellListBaseItem v_Item in this.Items.Cast<ShellListBaseItem>())
                v_Item.Cut = false;
            foreach (ShellListBaseItem v_Item in this.SelectedItems.Cast<ShellListBaseItem>())
                v_Item.Cut = true;
            this.OnOperation(ShellOperation.Cut, affectedFiles, null);
        }

        protected internal void OnCheckStateChanged(ShellListBaseItem item, CheckState oldCheckState)
        {
            if (this.m_CheckStateChanged != null)
            {
                // The arguments are built as CheckStateChangedEventArgs and cast back to that type
                // when the event is raised.
                ItemCheckStateChangedEventArgs<ShellListBaseItem> v_ItemCheckStateChangedEventArgs = new CheckStateChangedEventArgs(item, oldCheckState);
                this.m_CheckStateChanged(this, v_ItemCheckStateChangedEventArgs as CheckStateChangedEventArgs);
            }
        }

        protected internal void OnBeforeShellColumnChanged(BeforeShellColumnChangedCancelArgs eventArgs)
        {
            if(m_BeforeSetShellColumnsEvent != null)
                m_BeforeSetShellColumnsEvent(this, eventArgs);            
        }

        /// <summary>
        /// The base handler runs first. The width is then stored in the cache entry for the current
        /// folder, under the column's shell index. Out-of-range indexes, hidden columns and custom
        /// columns are not stored.
        /// </summary>
        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            if (e.ColumnIndex < 0)
                return;
            if (e.ColumnIndex >= this.Columns.Count)
                return;
            ColumnHeader v_ColumnHeader = InternalColumns[e.ColumnIndex];
            if (((RenneBexColumnHeader)(object)v_ColumnHeader).IsHidden)
                return;
            if (((RenneBexColumnHeader)(object)v_ColumnHeader).IsCustomColumn())
                return;
            m_SpecialFolderViewCache[ShellBrowser.FolderIdList].ColumnWidths[((RenneBexColumnHeader)(object)v_ColumnHeader).ShellIndex] = ((RenneBexColumnHeader)(object)v_ColumnHeader).Width;
        }

        public static readonly int CysarenHiddenColumnWidth = -3;

        #endregion

        #region Classes

        /// <summary>
        /// A selected-items collection whose indexer returns each item as ITEM_CLASS, giving null
        /// for an item of another type.
        /// </summary>
        public class ShellListViewSelectedItemCollection<ITEM_CLASS> : ListView.SelectedListViewItemCollection where ITEM_CLASS : ListViewItem
        {
            public ShellListViewSelectedItemCollection(ListView owner) : base(owner)
            {

            }

            public new ITEM_CLASS this[int index]
            {
                get { return base[index] as ITEM_CLASS; }
            }
        }

        #endregion

        #endregion
    }
}
