using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>
	/// Defines a ListView that uses the systems shell to display a collection of items
	/// </summary>
	public partial class CysarenBaseShellListView : SystemListView, IShellControl
	{
		/// <summary>
		/// Finds the position where the context menu is shown
		/// </summary>
		/// <returns>
		/// The position below the label of the last selected item, or a default position if nothing is selected
		/// </returns>
		protected Point FindContextMenuPosition()
		{
			Rectangle rect = new Rectangle();
			// The fallback of (20, 20) is in client coordinates and is used when nothing is
			// selected.
			Point contextMenuPosition = new Point(20, 20);
			if (this.SelectedItems.Count > 0)
			{
				// The menu opens at the bottom-left of the label of the last selected item.
				rect = this.SelectedItems[this.SelectedItems.Count - 1].GetBounds(ItemBoundsPortion.Label);
				contextMenuPosition.X = rect.Left;
				contextMenuPosition.Y = rect.Bottom;
			}
			return contextMenuPosition;
		}

		/// <summary>
		/// Displays the context menu.
		/// </summary>
		/// <returns>The pressed command</returns>
		public string DisplayContextMenu()
		{
			// With nothing selected no menu is shown and null is returned, whereas the Point
			// overload returns an empty string in that case.
			return this.SelectedItems.Count == 0 ? null : DisplayContextMenu(FindContextMenuPosition());
		}

		/// <summary>
		/// Displays the context menu.
		/// </summary>
		/// <param name="p"></param>
		/// <returns>The pressed command</returns>
		public string DisplayContextMenu(Point p)
		{
			string cmd = string.Empty;
			if (this.ShowContextMenu)
			{
				if (this.SelectedItems.Count <= 0)
				{
					return cmd;
				}
				// The clipboard file list is read before the shell menu runs, so a paste reports
				// the files that were on the clipboard when the menu opened rather than whatever
				// the command leaves there.
				System.Collections.Specialized.StringCollection sel = Clipboard.GetFileDropList();
				// The selection is copied before the menu runs because a delete command changes
				// SelectedFiles; this copy is what gets reported for a delete.
				PathCollection oldselection = new PathCollection(this.SelectedFiles);

				if (this.LabelEdit)
				{
					// The rename handler is attached only for the lifetime of this menu call and
					// detached in the finally block, so repeated menu calls do not stack handlers.
					m_ShellBrowser.RenameItemSelected += RenameListViewItem;
				}
				try
				{
					if (this.ContextMenuStrip != null)
					{
						cmd = this.m_ShellBrowser.ShowItemOrSelectionContextMenu(this.PointToScreen(p), this.ContextMenuStrip, this.GetUIObject(ShellApi.IID_IContextMenu) as IContextMenu);
					}
					else
					{
						cmd = this.m_ShellBrowser.ShowItemOrSelectionContextMenu(this.PointToScreen(p), this.ContextMenu, this.GetUIObject(ShellApi.IID_IContextMenu) as IContextMenu);
					}
				}
				catch (DirectoryNotFoundException)
				{
					return cmd;
				}
				catch (FileNotFoundException)
				{
					return cmd;
				}
				catch (ArgumentNullException)
				{
					// When no shell menu can be built, the control's own ContextMenuStrip is shown
					// instead, and cmd stays empty.
					if (this.ContextMenuStrip != null)
					{
						this.ContextMenuStrip.Show(this.PointToScreen(p));
					}
				}
				finally
				{
					m_ShellBrowser.RenameItemSelected -= RenameListViewItem;
				}

				PathCollection paths = null;
				string movePath = null;
				if (ShellCommand.IsPaste(cmd))
				{
					// A paste targets the first selected item's path, while the popup position
					// comes from the last selected item.
					movePath = ((ShellListBaseItem)this.SelectedItems[0]).FullPath;
					paths = new PathCollection();
					// Duplicates are allowed so that every clipboard entry is reported, even when
					// two entries share a path.
					paths.AllowDuplicates = true;
					paths.Add(sel);
				}
				else if (ShellCommand.IsDelete(cmd))
				{
					paths = oldselection;
				}
				// For commands other than paste or delete, both paths and movePath are null.
				OnOperationForShellCommand(cmd, paths, movePath);
			}
			return cmd;
		}

		#region Initialization

		/// <summary>
		/// Outputs an error message
		/// </summary>
		/// <param name="message">The message to write</param>
		protected void LogError(string message)
		{
			LogError(message, null);
		}

		/// <summary>
		/// Outputs an error message
		/// </summary>
		/// <param name="message">The message to write</param>
		/// <param name="exception">The exception to write out</param>
		protected void LogError(string message, Exception exception)
		{
			ShellBrowser.ShowError(message, this.ShowErrorMessages, exception);
		}

		/// <summary>
		/// This event is fired after the initialization of the component
		/// </summary>
		[Description("This event is fired after the initialization of the component.")]
		public event EventHandler Initialized
		{
			add
			{
				m_InitializedEvent += value;
			}
			remove
			{
				m_InitializedEvent -= value;
			}
		}

		/// <summary>
		/// This event is fired after a the necessary columns were created
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired after a the necessary columns were created.")]
		public event EventHandler CreatedColumns
		{
			add
			{
				m_InitializationData.CreatedColumns += value;
			}
			remove
			{
				m_InitializationData.CreatedColumns -= value;
			}
		}

		/// <summary>
		/// Occurs after a shell operation was performed due to interaction with the user.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired after a FileList executed a shell operation like copying.")]
		public event EventHandler<OperationEventArgs> OperationPerformed
		{
			add
			{
				m_OperationPerformed += value;
			}
			remove
			{
				m_OperationPerformed -= value;
			}
		}

		/// <summary>
		/// Occurs when a column is selected/deselected from the context menu of the list header
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired when a column is selected/deselected from the context menu of the list header.")]
		public event EventHandler<BeforeShellColumnChangedCancelArgs> BeforeShellColumnChanged
		{
			add
			{
				m_BeforeSetShellColumnsEvent += value;
			}
			remove
			{
				m_BeforeSetShellColumnsEvent -= value;
			}
		}

		/// <summary>
		/// Occurs before a ListView that inherits from CysarenBaseShellListView executes a shell drop
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired before a ListView that inherits from CysarenBaseShellListView executes a shell drop.")]
		public event EventHandler<BeforeShellDropEventArgs> BeforeShellDrop
		{
			add
			{
				m_BeforeShellDrop += value;
			}
			remove
			{
				m_BeforeShellDrop -= value;
			}
		}
		#endregion Initialization

		/// <summary>
		/// Occurs when a ShowOption was changed
		/// </summary>
		[Description("This event is fired if a ShowOption was changed.")]
		public event EventHandler ShowOptionChanged
		{
			add
			{
				m_ShowOptionChanged += value;
			}

			remove
			{
				m_ShowOptionChanged -= value;
			}
		}
		/// <summary>
		/// Occurs when the state of a checkbox was changed by the user
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired when the state of a checkbox was changed by the user.")]
		public event EventHandler<CheckStateChangedEventArgs> CheckStateChanged
		{
			add
			{
				m_CheckStateChanged += value;
			}

			remove
			{
				m_CheckStateChanged -= value;
			}
		}

		/// <summary>
		/// Handles the show tooltip event in order to implement and modify the default behaviour.
		/// </summary>
		/// <param name="eventArgs">The ShowToolTipEventArgs of the SystemListView</param>
		protected override void OnItemShowToolTip(SystemListView.ShowToolTipEventArgs eventArgs)
		{
			ShellListBaseItem item = eventArgs.Item as ShellListBaseItem;

			if (item is ShellListParentFolderItem)
			{
				base.OnItemShowToolTip(eventArgs);
				return;
			}
			// Items without an id list, or with info tips turned off, keep the default tooltip
			// behaviour.
			if (item == null || ShowInfoToolTips == false || item.AbsoluteItemIdList == null)
			{
				base.OnItemShowToolTip(eventArgs);
				return;
			}
			// An invalid id list suppresses the tooltip entirely, because the base handler is
			// never called.
			if (item.AbsoluteItemIdList.IsInvalid)
			{
				return;
			}

			// A separate ShellBrowser is created and disposed for each tooltip, so the shared
			// m_ShellBrowser's ItemIdList is left untouched.
			using (ShellBrowser browser = new ShellBrowser(item.AbsoluteItemIdList))
			{
				item.ToolTipText = browser.GetInfoTip(UseSlowInfoTip);
			}
			base.OnItemShowToolTip(eventArgs);
		}

		/// <summary>
		/// Occurs when the control is created
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// A disabled or hidden control, or one with NoFillOnStartup set, stays empty until it
			// is refreshed explicitly.
			if (!this.Enabled || !this.Visible || this.NoFillOnStartup)
			{
				return;
			}
			this.FullRefresh();
		}

		/// <summary>
		/// Occurs after the handle for the listview has been created
		/// </summary>
		/// <param name="e">The passed EventArgs</param>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// The large image list is cleared first so that a list from a previous view state is
			// not kept after the handle is recreated.
			LargeImageList = null;
			if (this.ViewState == ViewState.Thumbnails)
			{
				LargeImageList = thumbNailImageList;
			}
			else if (m_viewState == ViewState.LargeIcons || this.ViewState == ViewState.ExtraLargeIcons || this.ViewState == ViewState.Tile || this.ViewState == ViewState.LargerIcons)
			{
				m_LargeImageListHelper.Size = SystemImageListHelper.SizeForViewState(m_viewState);
				m_LargeImageListHelper.SetSystemImageList(this);
			}
			else
			{
				m_SmallImageListHelper.SetSystemImageList(this);
			}
			// Registration with the connector happens only once initialization is complete;
			// m_Initialized is set afterwards on every handle creation.
			if (IsInitialized)
			{
				if (this.ShellControlConnector != null)
					this.ShellControlConnector.RegisterShellControl(this);
				if (this.DesignMode)
					FullRefresh();
			}
			m_Initialized = true;
		}

		/// <summary>
		/// Handles the Resize event. Inherited classes can override this to add their own behaviour
		/// </summary>
		/// <param name="e">The EventArgs</param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			this.DoAutoSizeColumn();
		}
		#region Renaming

		/// <summary>
		/// Prepares for label editing
		/// </summary>
		/// <param name="e">The passed EventArgs</param>
		protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
		{
			const int LVM_GETEDITCONTROL = 0x1018;
			object item = this.Items[e.Item];
			ShellListBaseItem shellbase = item as ShellListBaseItem;
			if (shellbase == null)
			{
				e.CancelEdit = true;
				return;
			}

			// An invalid relative id list cannot be asked whether it can be renamed, so the edit
			// is cancelled up front.
			if (shellbase.RelativeItemIdList.IsInvalid)
			{
				e.CancelEdit = true;
				return;
			}
			// This sets the shared browser's current item, which CanRename on the next line relies
			// on.
			m_ShellBrowser.ItemIdList = shellbase.RelativeItemIdList;
			e.CancelEdit = !m_ShellBrowser.CanRename();
			base.OnBeforeLabelEdit(e);
			if (e.CancelEdit)
			{
				return;
			}
			// The native edit box exists only after the base handler has let the edit continue, so
			// its handle is fetched last.
			IntPtr textboxHandle = ShellApi.NativeMethods.SendMessage(new HandleRef(this, this.Handle), LVM_GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero);
			string name = string.Empty;
			if (textboxHandle != IntPtr.Zero)
			{
				// The caption may be replaced with an editable form of the name, which can differ
				// from the displayed text.
				ShellControlHelper.SetEditableCaption(textboxHandle, shellbase, shellbase.Text, ref name);
			}
		}

		/// <summary>
		/// Handles the final processing of label editing
		/// </summary>
		/// <param name="e">The passed EventArgs</param>
		protected override void OnAfterLabelEdit(LabelEditEventArgs e)
		{
			ShellListBaseItem shellbase = (ShellListBaseItem)this.Items[e.Item];
			// An empty or null label, which includes an edit cancelled with Escape, never reaches
			// Rename.
			if (string.IsNullOrEmpty(e.Label))
			{
				e.CancelEdit = true;
			}
			base.OnAfterLabelEdit(e);
			if (e.CancelEdit)
			{
				return;
			}

			string oldFullPath = shellbase.FullPath;
			if (shellbase.Rename(e.Label))
			{
				PathCollection oldPath = new PathCollection();
				// This is read before Rename, so it holds the path before the rename; the path
				// after the rename is passed as the target.
				oldPath.Add(oldFullPath);
				// On Vista and later the list is refreshed from the shell, and the edit is
				// cancelled so the control does not overwrite the refreshed item text with the
				// typed label.
				if (ShellBrowser.IsVistaOrLater)
				{
					SmartRefresh();
					e.CancelEdit = true;
				}
				OnOperation(ShellOperation.Rename, oldPath, shellbase.FullPath);
			}
			else
			{
				e.CancelEdit = true;
				// When a rename fails, the label reverts and editing restarts so the user can try
				// another name.
				shellbase.BeginEdit();
			}
		}
		#endregion
	}
}
