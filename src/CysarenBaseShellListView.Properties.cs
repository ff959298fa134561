using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using static RenneBex.ShellApi;
using RenneBex.IO;
using Microsoft.Win32.SafeHandles;

namespace RenneBex
{
  public partial class CysarenBaseShellListView : SystemListView, IShellControl, IDropTarget, System.ComponentModel.ISupportInitializeNotification
  {

    #region Properties

    /// <summary>
    /// Gets or sets the ShellItem that is currently highlighted because another ShellItem is dragged over it.
    /// </summary>
    protected ShellListBaseItem DropItem
    {
      get
      {
        return m_InitializationData.DropItem;
      }
      set
      {
        // The previous item's highlight is cleared before the new item is stored, so at most one
        // item shows as a drop target.
        if (m_InitializationData.DropItem != null)
        {
          if (m_InitializationData.DropItem is IDropTarget)
            (m_InitializationData.DropItem as IDropTarget).IsDropTarget = false;
        }

        // A value that is not a ShellListBaseItem is stored as null, which clears the drop target.
        m_InitializationData.DropItem = value as ShellListBaseItem;

        if (m_InitializationData.DropItem is IDropTarget)
          (m_InitializationData.DropItem as IDropTarget).IsDropTarget = true;
      }
    }


    /// <summary>
    /// Use this property to turn on or off the drop support with the Windows Explorer.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("Use this property to turn on or off the drop support with the Windows Explorer.")]
    [DefaultValue(true)]
    public override bool AllowDrop
    {
      get { return base.AllowDrop; }
      set { base.AllowDrop = value; }
    }

    /// <summary>
    /// Use this property to turn on or off drag support with the Windows Explorer.
    /// </summary>
    [Description("Use this property to turn on or off drag support with the Windows Explorer.")]
    [DefaultValue(true)]
    [Category("ShellBrowser")]
    public virtual bool AllowDrag
    {
      get
      {
        return m_AllowDrag;
      }
      set
      {
        m_AllowDrag = value;
      }
    }

    /// <summary>
    /// If set to true the ShellList component will show a MessageBox if an error occured otherwise the errors will only be logged to the Debug output.
    /// </summary>
    [Category("Appearance")]
    [Description("If set to true the ShellList component will show a MessageBox if an error occured otherwise the errors will only be logged to the Debug output.")]
    [DefaultValue(false)]
    public bool ShowErrorMessages
    {
      get
      {
        return m_ShellBrowser.ShowErrorMessages;
      }
      set
      {
        // The equality check keeps OnShowOptionChanged from firing when the value does not change.
        if (m_ShellBrowser.ShowErrorMessages == value)
          return;

        m_ShellBrowser.ShowErrorMessages = value;
        OnShowOptionChanged();
      }
    }

    /// <summary>
    /// If set to true, the context menu will be shown, if a right click event occurs.
    /// </summary>
    [Description("If set to true, the context menu will be shown, if a right click event occurs.")]
    [DefaultValue(true)]
    [Category("Appearance")]
    public bool ShowContextMenu
    {
      get
      {
        return m_ShowContextMenu;
      }
      set
      {
        // Same as ShowErrorMessages: OnShowOptionChanged runs only when the value actually
        // changes.
        if (m_ShowContextMenu == value)
          return;

        m_ShowContextMenu = value;
        OnShowOptionChanged();
      }
    }


    /// <summary>
    /// This property refers to the internally used ShellBrowser class, which provides additional functions and data.
    /// </summary>
    [Browsable(false)]
    public ShellBrowser ShellBrowser
    {
      get
      {
        return m_ShellBrowser;
      }
      set
      {
        m_ShellBrowser = value;
      }
    }


    /// <summary>
    /// If set to true, the control will not fill automatically after it was created. 
    /// The FullRefresh method must be called explicitly
    /// Since filling shell control with the appropriate
    /// items is a costly operation, this property can be useful to prevent unnecessary refreshes of the control.
    /// </summary>
    [Description("If set to true, the control will not fill automatically after it was created. The FullRefresh method must be called explicitly Since filling shell control with the appropriate items is a costly operation, this property can be useful to prevent unnecessary refreshes of the control.")]
    [Category("ShellBrowser")]
    [DefaultValue(false)]
    public virtual bool NoFillOnStartup
    {
      get
      {
        return m_NoFillOnStartup;
      }
      set
      {
        m_NoFillOnStartup = value;
      }
    }

    /// <summary>
    /// Çhecks whether the mouse cursor is above this control during drag-and-drop operations and
    /// draws the drag-images accordingly.
    /// </summary>
    [Browsable(false)]
    public bool IsDropTarget
    {
      get
      {
        return m_IsDropTarget;
      }
      set
      {
        m_IsDropTarget = value;
      }
    }

    /// <summary>
    /// This property is true if the component is completely initialized.
    /// </summary>
    [Browsable(false)]
    [Description("This property is true if the component is completely initialized.")]
    [Category("ShellBrowser")]
    public bool IsInitialized
    {
      get
      {
        return m_Initialized;
      }
    }

    /// <summary>
    /// This property is true while the component is initializing.
    /// </summary>
    [Browsable(false)]
    public bool IsInitializing
    {
      get
      {
        // This is always the negation of IsInitialized, so BeginInit makes it true.
        return !m_Initialized;
      }
    }

    /// <summary>
    /// Tells the component that the initialization process is starting.
    /// </summary>
    public void BeginInit()
    {
      m_Initialized = false;
    }

    /// <summary>
    /// Gets or sets the sort order for items in the control.
    /// </summary>
    [Description("Gets or sets the sort order for items in the control.")]
    public SortOrder Sorting
    {
      get
      {
        return m_SortOrder;
      }
      set
      {
        if (m_SortOrder == value) return;

        m_SortOrder = value;

        // Only the column bitmaps are updated here. The items are re-sorted by SetSortOrder.
        UpdateColumnBitmaps();
      }
    }

    /// <summary>
    /// Gets or sets the column according to which the listed objects are sorted. 
    /// If this is set to a negative value, sorting is disabled, this is useful to
    /// insert large amounts of items, e.g. during a search.
    /// </summary>
    [Category("ShellBrowser")]
    [DefaultValue(-1)]
    [Description("The column according to which the listed objects are sorted." +
      "If this is set to a negative value, sorting is disabled, this is useful to" +
      "insert large amounts of items, e.g. during a search.")]
    public virtual int SortColumn
    {
      get
      {
        // Syncs first so the returned index matches the current folder's stored column.
        SyncSortColumn();
        return m_SortColumnIndex;
      }
      set
      {
        // While initializing, the columns may not exist yet, so the value is only stored.
        if (IsInitializing)
        {
          m_InitialSortColumnIndex = value;
          return;
        }

        // In-range indexes map to the column's shell id. Out of range, 0 still means the name
        // column, and any other value, negative or too large, disables sorting.
        if (Columns != null && value >= 0 && value <= Columns.Count - 1)
        {
          SortColumnShellID = Columns[value].ShellColumnId;
          return;
        }

        if (value == 0)
          SortColumnShellID = SHCOLUMNID.ShellColumnName;
        else
        {
          // we need to disable sorting

          SortColumnShellID = SHCOLUMNID.ShellColumnInvalid;
        }
      }
    }

    private void SyncSortColumn()
    {
      // Returns at once unless SetSortOrder has changed the stored column since the last sync.
      if (!m_SortColumnsInvalid)
        return;

      // The sort column is kept per folder, looked up by the current folder's id list, so each
      // folder keeps its own choice.
      m_InitializationData.SortColumnShellId = m_SpecialFolderViewCache[m_ShellBrowser.FolderIdList].SortColumnShellId;

      if (m_InitializationData.SortColumnShellId != SHCOLUMNID.ShellColumnInvalid)
      {
        // A visible column gives both indexes. The name column still maps to 0 when it is not
        // listed. Any other hidden column gets -1 as its visible index but keeps its shell index,
        // so sorting can still use it.
        if (Columns != null && Columns[m_InitializationData.SortColumnShellId] != null)
        {
          m_SortColumnIndex = Columns[m_InitializationData.SortColumnShellId].Index;
          m_SortColumnShellIndex = Columns[m_InitializationData.SortColumnShellId].ShellIndex;
        }
        else if (m_InitializationData.SortColumnShellId == SHCOLUMNID.ShellColumnName)
          m_SortColumnShellIndex = m_SortColumnIndex = 0;
        else
        {
          m_SortColumnIndex = -1;
          m_SortColumnShellIndex = this.ShellBrowser.GetIndexOfShColumnID(m_InitializationData.SortColumnShellId);
        }
      }
      else
        m_SortColumnShellIndex = m_SortColumnIndex = -1;

      // Clearing the flag means later reads skip this lookup until SetSortOrder stores a different
      // column.
      m_SortColumnsInvalid = false;
    }

    /// <summary>
    /// The column id, according to which the listed objects are sorted. 
    /// </summary>
    [Browsable(false)]
    public SHCOLUMNID SortColumnShellID
    {
      get
      {
        // Syncs first so the id belongs to the current folder.
        SyncSortColumn();
        return m_InitializationData.SortColumnShellId;
      }
      set
      {
        SortOrder NewSortOrder = Sorting;

        // Setting the current column again flips the direction, a new column always starts
        // ascending, and the invalid id turns sorting off.
        if (value == SHCOLUMNID.ShellColumnInvalid)
          NewSortOrder = SortOrder.None;
        else if (value == m_InitializationData.SortColumnShellId)
          NewSortOrder = Sorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
        else
          NewSortOrder = SortOrder.Ascending;

        SetSortOrder(value, NewSortOrder);
      }
    }

    /// <summary>
    /// This function can be called to update the image/bitmap of the columns
    /// </summary>
    /// <param name="p_SortColumnShellId">The column to sort</param>
    /// 
    protected void SetSortOrder(SHCOLUMNID p_SortColumnShellId)
    {
      // Turning sorting on starts ascending, and the invalid id maps to no sorting.
      SetSortOrder(p_SortColumnShellId, p_SortColumnShellId == SHCOLUMNID.ShellColumnInvalid ? SortOrder.None : SortOrder.Ascending);

    }

    /// <summary>
    /// This function can be used to update the image/bitmap of the columns
    /// </summary>
    /// <param name="p_SortColumnShellId">The column to sort</param>
    /// <param name="p_SortOrder">The sort order</param>
    protected void SetSortOrder(SHCOLUMNID p_SortColumnShellId, SortOrder p_SortOrder)
    {
      // Even when nothing changes, the column bitmaps are refreshed.
      if (p_SortColumnShellId == m_InitializationData.SortColumnShellId && p_SortOrder == m_SortOrder)
      {
        UpdateColumnBitmaps();
        return;
      }

      if (p_SortColumnShellId != m_InitializationData.SortColumnShellId)
      {
        // The new column is written to the folder's entry and the cached indexes are marked stale
        // so the next read recomputes them.
        m_SpecialFolderViewCache[m_ShellBrowser.FolderIdList].SortColumnShellId = p_SortColumnShellId;
        m_SortColumnsInvalid = true;
      }

      if (p_SortOrder != Sorting)
        Sorting = p_SortOrder;

      UpdateColumnBitmaps();

      // check whether the internal view should be sorted, if not, we're done
      //
      if (p_SortColumnShellId == SHCOLUMNID.ShellColumnInvalid)
      {
        // With no sorter the items stay in insertion order, which keeps large inserts cheap.
        ListViewItemSorter = null;
        return;
      }

      using (new SetCursor())
      {
        // Assigning a sorter sorts the items. An existing sorter needs an explicit Sort call to
        // apply the new column or order.
        if (ListViewItemSorter == null)
          ListViewItemSorter = GetListViewItemSorter();
        else
          Sort();
      }
    }

    /// <summary>
    /// Adjust the size of the given column index so that it fills the remaining horizontal space.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("Adjust the size of the given column index so that it fills the remaining horizontal space.")]
    [Browsable(true)]
    public int AutoSizeColumn
    {
      get { return m_InitializationData.AutoSizeColumn; }
      set
      {
        if (value == m_InitializationData.AutoSizeColumn)
          return;

        m_InitializationData.AutoSizeColumn = value;
        // Before the handle exists or initialization ends, the index is only stored.
        if (this.IsHandleCreated && IsInitialized)
        {
          DoAutoSizeColumn();
        }
      }
    }

    [Browsable(false)]
    protected internal int NumShellColumns
    {
      get
      {
        // Returns 0 when the internal column list has not been created.
        if (InternalColumns != null)
          return InternalColumns.VisibleCount;
        else
          return 0;
      }
    }

    private int GetScrollPosition(bool horizontal)
    {
      // When ViewState is 0 the position is an item index taken from TopItem, not a scroll bar
      // position.
      if ((int)ViewState == 0)
        return Items.IndexOf(TopItem);
      SCROLLINFO scrollInfo = new SCROLLINFO();
      scrollInfo.cbSize = (uint)Marshal.SizeOf(scrollInfo);
      scrollInfo.fMask = (uint)ScrollInfoMask.SIF_RANGE | (uint)ScrollInfoMask.SIF_PAGE | (uint)ScrollInfoMask.SIF_TRACKPOS | (uint)ScrollInfoMask.SIF_POS;

      // Returns -1 when the scroll info cannot be read. The setter then leaves the view unchanged.
      if (!NativeMethods.GetScrollInfo(this.Handle, horizontal ? NativeMethods.SB_HORZ : NativeMethods.SB_VERT, ref scrollInfo))
        return -1;

      return scrollInfo.nPos;
    }

    /// <summary>
    /// Command the ListView to scroll the specified number of pixels in the vertical direction.
    /// </summary>
    protected int VerticalScrollPos
    {
      get
      {
        return GetScrollPosition(false);
      }
      set
      {
        // In the item-index mode the value is an item index, and an index outside Items throws.
        if ((int)ViewState == 0)
        {
          TopItem = Items[(int)value];
          return;
        }
        int currentPos = GetScrollPosition(false);
        if (currentPos > -1)
        {
          // LVM_SCROLL scrolls relative to the current position, so the difference is sent. For
          // example, from 120 to 200 sends 80, and from 200 to 120 sends -80.
          int delta = (int)value - currentPos;
          // A zero difference sends no message.
          if (delta == 0)
            return;

          NativeMethods.SendMessage(this.Handle, LVM.LVM_SCROLL, IntPtr.Zero, (IntPtr)delta);
        }
      }
    }

    /// <summary>
    /// Indicates whether the Windows ShellContextMenu should be shown or not.
    /// </summary>
    [Description("Indicates whether the Windows ShellContextMenu should be shown or not.")]
    [Category("ShellBrowser")]
    [DefaultValue(true)]
    public bool ShellContextMenu
    {
      get
      {
        return m_ShellContextMenu;
      }
      set
      {
        m_ShellContextMenu = value;
      }
    }

    [DefaultValue(false)]
    [Description("If a popup menu is already assigned to the control and this property is true, the Windows Explorer context menu will be added on top, otherwise on bottom of the popup menu")]
    [Category("ShellBrowser")]
    public bool ShowShellContextMenuOnTop
    {
      get
      {
        return this.ShellBrowser.ShowShellContextMenuOnTop;
      }
      set
      {
        this.ShellBrowser.ShowShellContextMenuOnTop = value;
      }
    }
    [Category("Behavior")]
    [Description("Gets or sets the System.Windows.Forms.ContextMenuStrip associated with this control")]
    [DefaultValue(null)]
    public ContextMenuStrip ContextMenuStrip
    {
      get
      {

        return m_ContextMenuStrip;
      }

      set
      {

        m_ContextMenuStrip = value;

      }
    }

    #endregion
  }
}
