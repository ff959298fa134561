using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Security.Permissions;

namespace RenneBex
{
	public partial class CysarenBaseShellListView : SystemListView, IShellControl, IDropTarget, ISupportInitializeNotification, IComparer
	{
		#region Public Methods
		/// <summary>
		/// Determines whether the given column is a user-defined column.
		/// </summary>
		/// <param name="index">index of the column which is to check.</param>
		/// <returns>True if the column was added by the user otherwise false.</returns>
		public bool IsCustomColumn(int index)
		{
			if (this.Columns == null)
				return false;
			else if (this.Columns.Count <= index)
				return false;
			else
				return this.Columns[index].Tag == null;
		}

		/// <summary>
		/// Needed to override sorting routine.
		/// Compares two items in the ListView and returns an integer indicating the relative order of them.
		/// </summary>
		/// <param name="pItem1">First item to compare.</param>
		/// <param name="pItem2">Second item to compare.</param>
		/// <param name="pSortOrder">SortOrder.None, SortOrder.Ascending, or SortOrder.Descending</param>
		/// <returns>Less than zero if item1 belongs before item2, 
		/// zero if they are equal, or greater than zero if item1 belongs after item2.</returns>
		protected int CustomCompare(ListViewItem pItem1, ListViewItem pItem2, int pSortOrder)
		{
			// Ordering rule: when SortColumn is -1, out of range, or absent from both items, the
			// pair compares equal; an item lacking the subitem sorts before one that has it, and
			// that early return skips the pSortOrder flip, so cells without text stay at one end
			// in both directions.
			Int32 Result = 0;

			// Item in sorted order
			if (SortColumn != -1)
			{
				// The sort column does not exist
				if (this.Columns == null || SortColumn > this.Columns.Count - 1)
					return 0;

				// Subitem exists in item 1
				if (SortColumn < pItem1.SubItems.Count)
				{
					// Subitem exists in item 2
					if (SortColumn < pItem2.SubItems.Count)
					{
						// Call the Windows str compare for case insensitive comparison that is based on numbers
						Result = ShellApi.NativeMethods.StrCmpLogicalW(pItem1.SubItems[SortColumn].Text, pItem2.SubItems[SortColumn].Text);
					}
					// No subitem in item 2, so item 1 comes after
					else
						return 1;
				}
				// No subitem in item 1, so item 1 comes before
				else
				{
					// Does item 2 have the subitem?
					if (SortColumn < pItem2.SubItems.Count)
						return -1;

					// No subitems in item 1 or item 2, so they are equal
					return 0;
				}
			}
			// Unsorted item
			else
			{
				// No way to sort.
				return 0;
			}

			// For descending ordering, return negative compare
			return pSortOrder * Result;
		}

		/// <summary>
		/// Clears and recreates the columns and reloads the items.
		/// </summary>
		public virtual void ResetColumns()
		{
			this.ClearColumns();
			// The flag must be cleared between clearing and rebuilding so InitColumns creates the
			// columns again instead of treating the control as already set up.
			m_ColumnsCreated = false;
			this.InitColumns();
			this.ResetItems();
		}

		/// <summary>
		/// Clears the column collection.
		/// </summary>
		public virtual void ClearColumns()
		{
			// Before initialization ends nothing is cleared outside design mode, so calls during
			// setup leave the columns alone.
			if (!this.IsInitialized && !this.DesignMode)
				return;

			// Dropping the header menu means it is built again to match the new column set.
			this.HeaderMenuStrip = null;

			if (this.Columns != null)
				this.Columns.Clear();
		}

		/// <summary>
		/// Clears the columns and the items.
		/// </summary>
		public virtual void Clear()
		{
			this.ClearColumns();
			base.Clear();
		}

		/// <summary>
		/// Resizes the auto-size column so that all columns fill the client area.
		/// </summary>
		protected internal void DoAutoSizeColumn()
		{
			int index = this.AutoSizeColumn;
			if (this.Columns == null)
				return;
			if (index < 0 || index >= this.Columns.Count)
				return;
			ColumnHeader column = this.Columns[index];
			int width = 0;

			for (int i = 0; i < this.Columns.Count; i++)
				width = width + this.Columns[i].Width;
			// Custom columns and columns without an Int32 tag are always stretched; a shell column
			// is stretched only while a column exists for its shell index.
			if (this.IsCustomColumn(index) || !(column.Tag is Int32) || (column.Tag is Int32 && this.IsColumnVisible((int)column.Tag)))
			{
				column.Width = Math.Max(80, column.Width + (this.ClientSize.Width - width));
			}
		}

		/// <summary>
		/// Gets the index of the column in this instance with the specified ShColumnID, the visibility can be considered optionally.
		/// </summary>
		protected int GetIndexOfShColumnId(SHCOLUMNID p_ColID, bool mustBeVisible)
		{
			Int32 index = -1;
			// Lookup goes by shell column id; a plain ColumnHeader or a hidden column (when
			// visibility is required) yields -1.
			ColumnHeader column = this.Columns[p_ColID];

			if (column is RenneBexColumnHeader && (!mustBeVisible || ((RenneBexColumnHeader)column).Visible == true))
				index = ((RenneBexColumnHeader)column).Index;

			return index;
		}

		/// <summary>
		/// Gets the index of the column in this instance with the specified ShColumnID.
		/// </summary>
		public int GetIndexOfShColumnId(SHCOLUMNID p_ColID)
		{
			return GetIndexOfShColumnId(p_ColID, true);
		}

		/// <summary>
		/// Determines whether the column with the specified ShColumnID is displayed.
		/// </summary>
		public bool IsColumnVisible(SHCOLUMNID pColId)
		{
			RenneBexColumnHeader column = (RenneBexColumnHeader)this.Columns[pColId];

			// A column with a negative DisplayIndex counts as not shown whatever its Visible flag
			// says.
			if (column != null && column.DisplayIndex >= 0)
				return column.Visible;

			return false;
		}

		/// <summary>
		/// Determines whether a column exists for the specified shell column index.
		/// </summary>
		public bool IsColumnVisible(Int32 pShellIndex)
		{
			return (this.Columns.GetColumnByShellIndex(pShellIndex) != null);
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Updates the check state of the header menu item for the given column.
		/// </summary>
		internal void UpdateColumnMenuItems(SHCOLUMNID p_ColID)
		{
			// While the control is initializing the menu is not synchronised.
			if (this.IsInitializing)
				return;

			if (m_InitializationData.HeaderMenuStrip != null)
			{
				foreach (HeaderMenuItem item in m_InitializationData.HeaderMenuStrip.Items)
				{
					// Only the first menu item with a matching id is updated.
					if (p_ColID.Equals(item.ShColumnID))
					{
						item.Checked = IsColumnVisible(p_ColID);
						break;
					}
				}
			}
		}
		#endregion

		#region Private Methods
		private void CreateHeaderContextMenu()
		{
			m_InitializationData.HeaderMenuStrip = new ContextMenuStrip();
			ArrayList existingColumnNames = new ArrayList();

			try
			{
				// The loop stops at the first column that returns an empty name, so 290 only caps
				// the scan; columns the folder marks as secondary UI are skipped without ending
				// it.
				for (int item = 0; item < 290; item++)
				{
					SHCOLSTATE state = SHCOLSTATE.SHCOLSTATE_DEFAULT;

					if (m_ShellBrowser.IShellFolder2 != null)
					{
						// If the folder has no IShellFolder2 or the state query fails, the column
						// is treated as default and gets a menu entry.
						if (ShellApi.Succeeded(m_ShellBrowser.IShellFolder2.GetDefaultColumnState(item, out state)))
						{
							if ((state & SHCOLSTATE.SHCOLSTATE_SECONDARYUI) != 0)
								continue;
						}
					}

					string columnName = m_ShellBrowser.GetColumnText(item, true);
					if (columnName.Length <= 0)
						break;

					// Make sure we don't add same column names twice.
					if (existingColumnNames.Contains(columnName))
						continue;

					existingColumnNames.Add(columnName);
					HeaderMenuItem columnMenuItem = null;

					try
					{
						columnMenuItem = new HeaderMenuItem(columnName);
						columnMenuItem.ShColumnID = m_ShellBrowser.GetShColumnIdFromColumnNumber(item);
						columnMenuItem.Checked = IsColumnVisible(columnMenuItem.ShColumnID);

						// Column 0 stays checked but disabled so the user cannot hide it from the
						// menu.
						if (item == 0)
							columnMenuItem.Enabled = false;

						columnMenuItem.CheckOnClick = true;
						columnMenuItem.Click += new EventHandler(OnHeaderContextMenuClick);
						m_InitializationData.HeaderMenuStrip.Items.Add(columnMenuItem);
						// Ownership passes to the menu here; clearing the local keeps the finally
						// block from disposing an item that was added.
						columnMenuItem = null;
					}
					finally
					{
						// Runs only when construction or setup threw before the item was added, so
						// a half-built item is not leaked.
						if (columnMenuItem is HeaderMenuItem)
							columnMenuItem.Dispose();
					}
				}
			}
			finally
			{
				existingColumnNames.Clear();
			}
		}

		/// <summary>
		/// Stores the screen rectangle of the header control.
		/// </summary>
		/// <param name="hWnd">Handle of the header control.</param>
		/// <param name="hParent">Handle of the parent window.</param>
		/// <returns>Always false.</returns>
		private bool FindHeaderControl(IntPtr hWnd, IntPtr hParent)
		{
			RECT rect;
			if (ShellApi.NativeMethods.GetWindowRect(hWnd, out rect))
				HeaderRectangle = new Rectangle(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);
			else
				HeaderRectangle = Rectangle.Empty;

			// Returning false presumably ends the window enumeration after the first header
			// control; the rectangle is in screen coordinates.
			return false;
		}
		#endregion

		#region Internal Event Handlers

		/// <summary>
		/// Shows or hides the column belonging to the clicked header menu item.
		/// </summary>
		protected void OnHeaderContextMenuClick(Object sender, EventArgs args)
		{
			HeaderMenuItem columnMenuItem = sender as HeaderMenuItem;

			if (columnMenuItem == null)
				return;

			BeforeShellColumnChangedCancelArgs newArgs = new BeforeShellColumnChangedCancelArgs(
				columnMenuItem.ShColumnID, columnMenuItem.Checked);

			OnBeforeShellColumnChanged(newArgs);

			// The menu item already toggled itself through CheckOnClick, so a cancelled change has
			// to flip the check back to keep the menu matching the columns.
			if (newArgs.Cancel)
			{
				columnMenuItem.Checked = !columnMenuItem.Checked;
				return;
			}

			// Visibility is taken from the item's new check state, which CheckOnClick set before
			// this handler ran.
			SetColumnVisibility(columnMenuItem.ShColumnID, columnMenuItem.Checked);
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Creates the window handle if it does not exist yet.
		/// </summary>
		internal void CreateControl()
		{
			// Creating a handle on a disposed control would throw, so the call is ignored then.
			if (this.Disposing || this.IsDisposed)
				return;

			if (!this.IsHandleCreated)
				this.CreateHandle();
		}

		/// <summary>
		/// Determines whether the list contains no items.
		/// </summary>
		public bool IsEmpty()
		{
			return this.Items.Count == 0;
		}

		/// <summary>
		/// Clears the collection of selected files.
		/// </summary>
		internal void ResetSelectedFiles()
		{
			if (m_SelectedFiles != null)
				m_SelectedFiles.Clear();
		}
		#endregion

		#region Protected Event Handler
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// Both flags are reset on every press, so only the most recent button is recorded.
			m_DetectRightClick = (e.Button == MouseButtons.Right);
			m_DetectLeftClick = (e.Button == MouseButtons.Left);
		}
		#endregion
	}
}
