#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using RenneBex.IO;
using Control = System.Windows.Forms.Control;

#endregion

#region

using ComTypes = System.Runtime.InteropServices.ComTypes;

#endregion

// ReSharper disable RedundantEmptySwitchSection
namespace RenneBex {
  public partial class CysarenBaseShellListView : SystemListView, IShellControl, IDropTarget, ISupportInitializeNotification,
                                              IComparer {
    #region Properties

    /// <summary>
    /// Provides a list of all selected files.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Description("Provides a list of all selected files.")]
    [Category("ShellBrowser")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public RenneBex.PathCollection SelectedFiles {
      get {
        if (m_SelectedFiles == null) {
          m_SelectedFiles = new RenneBex.PathCollection();
          m_SelectedFiles.Change += HandleSelectedFilesChange;
        }

        // With no selection the cache is always cleared, so the next non-empty selection rebuilds
        // it.
        if (SelectedItems.Count == 0) {
          m_SelectedFiles.Clear();
          return m_SelectedFiles;
        }

        // The paths are rebuilt only while the cached list is empty. Otherwise the cached paths
        // are returned without comparing them to the current selection.
        if (m_SelectedFiles.Count > 0) {
          return m_SelectedFiles;
        }

        foreach (ListViewItem i in SelectedItems) {
          // Items whose own Selected flag is false are skipped, and so is the parent folder entry,
          // so neither ever shows up in the result.
          if (!((ShellListBaseItem) i).Selected || i is ShellListParentFolderItem) {
            continue;
          }

          if (m_CollectSelectedPaths) {
            m_SelectedFiles.AddPath(((ShellListBaseItem) i).FullPath);
          } else {
            // A separate browser instance is created and disposed for each item. Changing its
            // ItemIdList leaves m_ShellBrowser pointing where it was.
            using (var shellBrowser = new ShellBrowser(m_ShellBrowser)) {
              shellBrowser.ItemIdList = ((ShellListBaseItem) i).RelativeItemIdList;
              // The relative id list is tried first. If it does not resolve, the item's absolute
              // id list is used instead, but only when that list is valid.
              if (!shellBrowser.CheckIfValid(false) && !((ShellListBaseItem) i).AbsoluteItemIdList.IsInvalid) {
                shellBrowser.AbsoluteItemIdList = ((ShellListBaseItem) i).AbsoluteItemIdList;
              }

              // If neither id list resolves, the item's Text is added instead. Every item that
              // passes the filter therefore adds exactly one entry.
              if (shellBrowser.CheckIfValid(false)) {
                string objectName = shellBrowser.ObjectName;
                // An empty ObjectName falls back to the shell's display name for the object.
                if (string.IsNullOrEmpty(objectName)) {
                  objectName = shellBrowser.GetShellObjectName();
                }

                m_SelectedFiles.AddPath(objectName);
              } else
                m_SelectedFiles.AddPath(((ShellListBaseItem) i).Text);
            }
          }
        }

        return m_SelectedFiles;
      }
    }

    /// <summary>
    /// Gets the version of the shell browser.
    /// </summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Description("The current version of the ShellBrowser.")]
    [Category("ShellBrowser")]
    public string Version {
      get {
        return Assembly.GetExecutingAssembly().GetName().Version.ToString();
      }
    }

    internal bool IsInitializedFolder {
      get {
        // This state is kept per folder, keyed by the current FolderIdList.
        return m_SpecialFolderViewCache[m_ShellBrowser.FolderIdList].IsInitialized;
      }
      set {
        m_SpecialFolderViewCache[m_ShellBrowser.FolderIdList].IsInitialized = value;
      }
    }

    internal ImageList thumbNailImageList {
      get {
        // The list is created lazily on first access. After that it is replaced only by
        // CleanUpThumbnails.
        if (_thumbNailImageList == null) {
          CreateThumbnailImageList();
        }

        return _thumbNailImageList;
      }
    }

    internal int WorkerTag {
      get {
        // A negative value means the tag is not set yet. It is set once to the hash code and stays
        // stable afterwards, so work queued earlier and the termination in Dispose use the same
        // tag.
        if (m_InitializationData.Object < 0) {
          m_InitializationData.Object = GetHashCode();
        }

        return m_InitializationData.Object;
      }
    }

    /// <summary>
    /// Specifies whether the listview is in virtual mode or not.
    /// </summary>
    [Browsable(false)]
    public bool VirtualMode {
      // This is always false here.
      get {
        return false;
      }
    }

    /// <summary>
    /// Gets or sets the size of the list when it is operating in virtual mode.
    /// </summary>
    /// <returns>The number of items in the list view that are stored by the control's parent.</returns>
    [Browsable(false)]
    public int VirtualListSize {
      // The getter always returns 0, while the setter still forwards the value to the base.
      get {
        return 0;
      }
      set {
        base.VirtualListSize = value;
      }
    }

    #endregion

    /// <summary>
    /// Gets the IComparer instance needed to do custom sorting.
    /// </summary>
    /// <returns>An IComparer instance or null if no compare operation needed.</returns>
    protected virtual IComparer GetListViewItemSorter() {
      return null;
    }

    /// <summary>
    /// Gets a boolean value that indicates if a column os visible by default.
    /// </summary>
    /// <param name="shellColumnId">The shell column id to check.</param>
    /// <param name="columnWidth">Returns the initial display width size of the column.</param>
    /// <returns>True if the column is visible by default, otherwise false.</returns>
    protected virtual bool IsColumnVisibleByDefault(int shellColumnId, out int columnWidth) {
      ShellBrowser.GetColumnInfo(shellColumnId, out columnWidth);
      // A width of zero or less means the column is hidden by default. The category column is also
      // hidden, whatever its width.
      bool flag = columnWidth > 0;
      if (!flag) {
        return false;
      }

      SHCOLUMNID shColumnIdFromColumnNumber = ShellBrowser.GetShColumnIdFromColumnNumber(shellColumnId);
      return !SHCOLUMNID.ShellColumnCategory.Equals(shColumnIdFromColumnNumber);
    }

    /// <summary>
    /// Occurs when columns are initialized.
    /// </summary>
    protected virtual void InitColumns() {
    }

    /// <summary>
    /// Adds a RenneBexColumnHeader instance for the specified column.
    /// </summary>
    /// <param name="pShellColumnIndex">The CoumnManager index of the column.</param>
    /// <returns>A RenneBexColumnHeader instance or null if the supplied column is unknown.</returns>
    protected virtual ColumnHeader AddShellColumn(int pShellColumnIndex) {
      return AddShellColumn(pShellColumnIndex, 0);
    }

    /// <summary>
    /// Adds a RenneBexColumnHeader instance for the specified column.
    /// </summary>
    /// <param name="pShellColumnIndex">The CoumnManager index of the column.</param>
    /// <param name="pWidth">The initial display width of the column.</param>
    /// <returns>A RenneBexColumnHeader instance or null if the supplied column is unknown.</returns>
    protected virtual RenneBexColumnHeader AddShellColumn(int pShellColumnIndex, int pWidth) {
      // Only shell column indices 0 to 290 inclusive are accepted. Anything outside that range
      // returns null and leaves the headers untouched.
      if (pShellColumnIndex < 0 || pShellColumnIndex > 290) {
        return null;
      }

      // EndUpdate sits in finally so redrawing resumes even if AddHeader throws.
      BeginUpdate();
      RenneBexColumnHeader columnHeader;
      try {
        // The result is null when AddHeader returns something that is not a RenneBexColumnHeader.
        columnHeader = InternalColumns.AddHeader(pShellColumnIndex) as RenneBexColumnHeader;
      } finally {
        EndUpdate();
      }

      return columnHeader;
    }

    /// <summary>
    /// Updates the visibility state of the given column.
    /// </summary>
    /// <param name="p_ColIndex">The shell column id.</param>
    /// <param name="visible">Whether to display of hide the column.</param>
    /// <returns>-1 if the operation was successful, otherwise an error code that could have multiple reasons.</returns>
    /// <remarks>After the visibility of all columns is changed <see cref="FinalizeColumnVisibilityChange"/> is called automatically.</remarks>
    public int SetColumnVisibility(int p_ColIndex, bool visible) {
      // Return codes are -1 for success, -2 when the Name column is asked to hide, and -3 when the
      // column is not available in this folder.
      if (!m_ShellBrowser.IsColumnAvailable(p_ColIndex)) {
        return -3;
      }

      return SetColumnVisibility(m_ShellBrowser.GetShColumnIdFromColumnNumber(p_ColIndex), visible);
    }

    /// <summary>
    /// Updates the visibility state of the given column.
    /// </summary>
    /// <param name="p_ColID">The shell column id.</param>
    /// <param name="visible">Whether to display of hide the column.</param>
    /// <returns>-1 if the operation was successful, otherwise an error code that could have multiple reasons.</returns>
    /// <remarks>After the visibility of all columns is changed <see cref="FinalizeColumnVisibilityChange"/> is called automatically.</remarks>
    public virtual int SetColumnVisibility(SHCOLUMNID p_ColID, bool visible) {
      // The sort columns are marked invalid in finally, so this happens even when showing or
      // hiding fails or throws.
      try {
        return visible ? ShowColumn(p_ColID) : HideColumn(p_ColID);
      } finally {
        m_SortColumnsInvalid = true;
      }
    }

    /// <summary>
    /// Called if all column visibility changes via <see cref="SetColumnVisibility(SHCOLUMNID, bool)"/>> are finished.
    /// </summary>
    protected internal void FinalizeColumnVisibilityChange() {
      // A sort column that is no longer visible is reset to invalid, so the folder's state never
      // names a removed column as its sort key.
      SHCOLUMNID shcolumnid = m_SpecialFolderViewCache[m_ShellBrowser.FolderIdList].SortColumnShellId;
      if ((shcolumnid != SHCOLUMNID.ShellColumnInvalid) && (Columns[shcolumnid] == null)) {
        m_SpecialFolderViewCache[m_ShellBrowser.FolderIdList].SortColumnShellId = SHCOLUMNID.ShellColumnInvalid;
      }

      // Column widths are recalculated after the set of visible columns has settled.
      DoAutoSizeColumn();
    }

    /// <summary>
    /// Shows the specified column.
    /// </summary>
    /// <param name="pShellColumnId">The shell column id to show.</param>
    /// <returns>The new ColumnHeader index.</returns>
    protected virtual int ShowColumn(SHCOLUMNID pShellColumnId) {
      if (Columns == null) {
        return -1;
      }

      object columnHeader = Columns.Show(pShellColumnId);
      SaveHeaderInfo();
      // The result is -1 when Show returns null.
      return columnHeader != null ? ((RenneBexColumnHeader) columnHeader).Index : -1;
    }

    /// <summary>
    /// Updates all available subitems after the supplied column gets visible.
    /// </summary>
    /// <param name="p_ColID">The shell column ID of the column.</param>
    /// <param name="p_LocalIndex">The in the LocalSubitemIndex property set index of the column.</param>
    protected internal virtual void UpdateSubitemsAfterColumnGetsVisible(SHCOLUMNID p_ColID, int p_LocalIndex) {
      using (var shellBrowser = new ShellBrowser()) {
        bool flag = InternalColumns.HasCustomColumns();
        // Items with a negative ImageIndex are skipped and keep no text for the new column.
        for (int index = 0; index < Items.Count; ++index) {
          if (Items[index].ImageIndex < 0) {
            continue;
          }

          var listBaseItem = Items[index] as ShellListBaseItem;
          if (listBaseItem == null) {
            continue;
          }

          // Without custom columns, items that have no column info yet are skipped.
          if (!flag && !listBaseItem.ColumnInfoAvailable) {
            continue;
          }

          shellBrowser.AbsoluteItemIdList = listBaseItem.AbsoluteItemIdList;
          object asyncInfo = null;
          string text = string.Empty;
          if (Items[index].ImageIndex >= 0) {
            text = shellBrowser.GetColumnText(p_ColID, false, out asyncInfo);
          }

          // The text is stored at the local subitem index. asyncInfo travels with it and may be
          // non-null when the text is delivered later.
          listBaseItem.InternalInsertVariantColumnText(p_LocalIndex, text, asyncInfo);
        }
      }
    }

    /// <summary>
    /// Hides the specified column in the view.
    /// </summary>
    /// <param name="pShellColumnId">The internal columns collection index of the column.</param>
    /// <returns>Always -1.</returns>
    protected virtual int HideColumn(SHCOLUMNID pShellColumnId) {
      if (Columns == null) {
        return -1;
      }

      // The Name column can never be hidden.
      if (pShellColumnId == SHCOLUMNID.ShellColumnName) {
        return -2;
      }

      Columns.Remove(pShellColumnId);
      SaveHeaderInfo();
      return -1;
    }

    /// <summary>
    /// Displays the context menu for the individual columns.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    protected virtual void DisplayHeaderContextMenu(object sender) {
      // Child windows are enumerated before HeaderRectangle is read. The menu then opens only when
      // the mouse is inside the header and a HeaderMenuStrip is set.
      ShellApi.NativeMethods.EnumChildWindows(Handle, new EnumWinCallBackDelegate(FindHeaderControl), IntPtr.Zero);
      Rectangle headerRectangle = HeaderRectangle;
      if (!headerRectangle.Contains(Control.MousePosition)) {
        return;
      }

      if (HeaderMenuStrip == null) {
        return;
      }

      HeaderMenuStrip.Show(Control.MousePosition);
    }

    public virtual void Refresh(RefreshLevel pLevel) {
      Refresh(pLevel, null);
    }

    /// <summary>
    /// pItemIdList is not used here. Levels other than Full, Smart and Checkboxes do nothing.
    /// </summary>
    public virtual void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList) {
      RefreshLevel refreshLevel = pLevel;
      switch (refreshLevel) {
        case RefreshLevel.Full:
          FullRefresh();
          break;

        case RefreshLevel.Smart:
        case RefreshLevel.Checkboxes:
          SmartRefresh();
          break;
      }
    }

    public virtual void SmartRefresh() {
      // not implemented in the base class
    }

    public virtual void FullRefresh() {
      // not implemented in the base class
    }

    /// <summary>
    /// Gets the IUnknown pointer for the specified IID.
    /// </summary>
    /// <param name="riid">The IID to get.</param>
    /// <returns>The IUnknown pointer or null.</returns>
    protected virtual object GetUIObject(Guid riid) {
      return null;
    }

    /// <summary>
    /// Goes to the parent folder.
    /// </summary>
    /// <returns>True if the operation was successful, otherwise false.</returns>
    public virtual bool GoUp() {
      return false;
    }

    /// <summary>
    /// Gets called if the active folder should change.
    /// </summary>
    [Description("Gets called if the active folder should change.")]
    public virtual void FolderChanged(ItemIdList p_ItemIdList) {
    }

    /// <summary>
    /// Gets called if the selected file should change.
    /// </summary>
    [Description("Gets called if the selected file should change.")]
    public virtual void SelectedFileChange(ItemIdList p_ItemIdList) {
    }

    /// <summary>
    /// Performs sorting between the two specified items.
    /// </summary>
    /// <param name="x">The item.</param>
    /// <param name="y">The item to compare with.</param>
    public virtual int Compare(object x, object y) {
      int result;

      // The sign tells CustomCompare the direction. Ascending gives 1, and both Descending and
      // None give -1.
      if (Sorting == SortOrder.Ascending) {
        result = 1; //Asc
      } else {
        result = -1; //Desc
      }

      return CustomCompare(x as ListViewItem, y as ListViewItem, result);
    }

    /// <summary>
    /// Removes the specified item from the collection.
    /// </summary>
    /// <param name="item"></param>
    protected internal virtual void RemoveItemFromList(ShellListBaseItem item) {
      // The item is removed from the list only. Nothing else about it is released here.
      Items.Remove(item);
    }

    /// <summary>
    /// When overridden in a derived class, releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control" /> and its child controls and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing) {
      // Background work items carrying this control's tag are terminated before the base disposal.
      // This keeps queued work from running against a disposed control.
      WorkerThreadPool.Instance.TerminateWorkItemsForTag(WorkerTag);
      base.Dispose(disposing);
    }

    protected internal void InvalidateSortColumns() {
      m_SortColumnsInvalid = true;
    }

    protected void CleanUpThumbnails() {
      // The old list is kept so it can be cleared after the new one is assigned. The property
      // therefore never has to create a list on demand here.
      ImageList imageList = _thumbNailImageList;
      CreateThumbnailImageList();

      if (imageList == null) {
        return;
      }

      imageList.Images.Clear();
    }

    private void CreateThumbnailImageList() {
      _thumbNailImageList = new ImageList();
      _thumbNailImageList.ImageSize = ThumbnailSize;
      // 32-bit depth keeps the alpha channel of the thumbnails.
      _thumbNailImageList.ColorDepth = ColorDepth.Depth32Bit;
      // The items dispose each bitmap once it is added. Mono's image list keeps added images by
      // reference until its handle exists (Windows copies them), so the handle is made at once.
      _ = _thumbNailImageList.Handle;
    }

    protected void ResetItems() {
      // Every item is cast to ShellListBaseItem. An item of any other type throws
      // InvalidCastException.
      foreach (IShellItem listBaseItem in Items) {
        ((ShellListBaseItem) listBaseItem).InvalidateDetails();
      }
    }
  }
}
