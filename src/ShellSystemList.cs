/*
 * Hosts the Windows shell's folder view inside a WinForms control by acting as the shell browser
 * (IShellBrowser) and common-dialog browser (ICommDlgBrowser) that the view calls back into.
 * Navigation setters such as Path, FolderIdList, SpecialFolder, FolderChanged and GoUp move an
 * internal ShellBrowser to a new folder, tell a connected ShellControlConnector, and then call
 * FullRefresh. FullRefresh builds a new IShellView window and destroys the previous one. While the
 * view enumerates, it calls IncludeObject, which filters items and fills Items; selection changes
 * arrive through OnStateChange. Two NativeWindow subclasses watch the inner view windows,
 * re-raising keyboard and mouse input on this control and tracking label editing. Nothing is built
 * until the control handle exists, because OnHandleCreated is what marks the control as
 * initialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using RenneBex.Com;
using static RenneBex.ShellApi;
using static RenneBex.ShellApi.NativeMethods;

// ReSharper disable InconsistentNaming
namespace RenneBex
{
	/// <summary>
	/// The shell calls this class's interface methods while CreateViewWindow runs and afterwards,
	/// so callbacks such as IncludeObject and OnStateChange can arrive in the middle of
	/// FullRefresh.
	/// </summary>
	[Description("This component embeds the native windows explorer control into a .net component.")]
	[ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexList16.gif")]
	public class ShellSystemList : Control, IOleWindow, IShellBrowser, IShellControl, ISupportInitializeNotification, ISupportInitialize, ICommDlgBrowser, ICommDlgBrowser2, IShellViewProvider
	{
		#region private fields

		/// <summary>
		/// HRESULT values returned to the shell; S_OK versus S_FALSE decides, for example, whether
		/// IncludeObject shows an item.
		/// </summary>
		private const int S_OK = 0;
		private const int S_FALSE = 1;
		private const int E_NOTIMPL = -2147467263;
		/// <summary>
		/// Window class name passed to FindWindowEx to find the list view child inside the shell
		/// view window after each rebuild.
		/// </summary>
		private const string ListViewClassName = "SysListView32";
		private const int GWL_WNDPROC = -4;
		private const uint CDBOSC_SELCHANGE = 2u;
		private const uint WM_KEYDOWN = 256u;
		private const uint CDB2N_CONTEXTMENU_START = 1u;
		private const uint CDB2GVF_SHOWALLFILES = 1u;
		/// <summary>
		/// Message sent by TryGetEditControl to fetch the handle of the list view's in-place label
		/// edit box.
		/// </summary>
		private const int LVM_GETEDITCONTROL = 0x1018;
		// GMEM_MOVEABLE | GMEM_DISCARDABLE
		private const uint GlobalAllocFlags = 0x102;
		// Operations after which connected controls are refreshed
		private const int RefreshingOperations = 642;

		/// <summary>
		/// Set from m_ShellView at the end of each successful FullRefresh and null before that;
		/// GetItem and GetShellItem return null while it is null.
		/// </summary>
		private IFolderView FolderView;

		/// <summary>
		/// A fresh, empty HGlobal-backed stream is created on every FullRefresh and handed to the
		/// view through GetViewStateStream.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IStream m_ViewState;
		/// <summary>
		/// Reentrancy guard for FullRefresh; any FullRefresh call made while a rebuild is running
		/// returns at once.
		/// </summary>
		private bool m_FolderViewFilling;
		private ListViewNativeWindow m_ListViewNativeWindow;
		private ShellViewNativeWindow m_ShellViewNativeWindow;
		private readonly ShellBrowser m_ShellBrowser = new ShellBrowser();
		private ShellControlConnector m_ShellControlConnector;
		private FolderFlags m_FolderFlags = FolderFlags.NoClientEdge;
		private Color? m_TextColor;
		private bool m_Transparent;
		private EventHandler m_BeforeFullRefresh;
		private EventHandler m_Populated;
		private EventHandler m_PathChanged;
		private EventHandler<OperationEventArgs> m_OperationPerformed;
		private EventHandler<AddSystemListItemEventArgs> m_AddItem;
		private EventHandler m_SelectionChanged;
		/// <summary>
		/// Non-zero only while a label edit is active; InEditMode reads it, F2 and
		/// TryGetEditControl set it, and LVN_ENDLABELEDIT clears it.
		/// </summary>
		private IntPtr m_EditControl = IntPtr.Zero;
		/// <summary>
		/// Lazily built column caches; FullRefresh resets both because each new view window has its
		/// own columns.
		/// </summary>
		private ShellViewColumns m_cachedColumns;
		private ShellViewColumns m_cachedAllColumns;
		/// <summary>
		/// Full path of the item to select after the next fill. CreateDir and GoUp set it,
		/// selection changes update it, and FolderChanged clears it.
		/// </summary>
		private string m_ItemWhichEditModeShouldBeStarted = string.Empty;
		private bool m_IsInitialized;
		private EventHandler m_Initialized;
		private EventHandler m_ShowOptionChanged;
		private EventHandler<InvokeCommandEventArgs> m_DefaultAction;
		private EventHandler m_ViewChanged;

		private IShellView m_ShellView;
		private readonly ShellSystemListItemCollection m_ShellSystemListItemCollection;
		private FolderViewMode m_ViewMode = FolderViewMode.Auto;
		private int m_ThumbnailSize = 96;
		private FolderSettings m_FolderSettings;
		private IntPtr m_ListView_WindowHandle;
		private IntPtr m_ShellView_WindowHandle;
		/// <summary>
		/// Stays -1 until OnHandleCreated stores the handle value, which is then used as the key
		/// when queueing FolderViewFill on the worker pool.
		/// </summary>
		private int m_WorkerCookie = -1;
		/// <summary>
		/// One-shot timer whose Elapsed handler reports the current selection to the connector.
		/// </summary>
		private System.Timers.Timer m_SelectionTimer;
		private bool m_ShowContextMenu = true;
		private bool m_ShowBackgroundContextMenu = true;
		private ShellItemFilter m_ContentFilter = new ShellItemFilter();
		/// <summary>
		/// When true, FolderViewFill starts label editing on the selected item and then clears the
		/// flag; CreateDir sets it together with the item path.
		/// </summary>
		private bool m_EditAfterFill;
		/// <summary>
		/// Environment.TickCount of the last selection change, used to throttle SelectionChanged
		/// events.
		/// </summary>
		private int m_LastSelectionChange;
		private ContextMenuStrip m_ContextMenuStrip;

		#endregion private fields

		public ShellSystemList()
		{
			m_ShellSystemListItemCollection = new ShellSystemListItemCollection(this);
			// Lets an "Open" on a single folder navigate inside this control instead of opening a
			// shell window.
			m_ShellBrowser.BeforeShellCommand += ShellBrowser_BeforeShellCommand;
			// The filter needs the browser as its host to evaluate items relative to the current
			// folder; FullRefresh assigns it again each time.
			m_ContentFilter.Host = Browser;
			m_ContentFilter.FilterChanged += ContentFilter_FilterChanged;

			m_SelectionTimer = new System.Timers.Timer();
			m_SelectionTimer.Enabled = false;
			m_SelectionTimer.Interval = 300d;
			// SynchronizingObject makes Elapsed run on the control's UI thread, so the handler can
			// touch the shell view and list view directly.
			m_SelectionTimer.SynchronizingObject = this;
			m_SelectionTimer.Elapsed += SelectionTimer_Elapsed;

			Width = 400;
			Height = 300;
		}

		/// <summary>
		/// Stops the timer first so each Start produces a single report, then passes the absolute
		/// ID list of the lowest-index selected item to the connector, or null when nothing is
		/// selected or the item has no ID list.
		/// </summary>
		private void SelectionTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			m_SelectionTimer.Stop();

			// A missing connector or a view that is not built yet leaves nothing to report.
			if (m_ShellControlConnector == null)
			{
				return;
			}

			if (m_ShellView == null)
			{
				return;
			}

			// Selected scans items with one list view message each until it finds the first
			// selected item, so this read costs time proportional to the index.
			var selected = Selected;

			if (selected != null && selected.AbsoluteItemIdList != null)
			{
				m_ShellControlConnector.SelectedFileChanged(this, Selected.AbsoluteItemIdList);
			}
			else
			{
				m_ShellControlConnector.SelectedFileChanged(this, null);
			}
		}

		/// <summary>
		/// Filter changes made before the handle exists, for example from designer-serialized
		/// settings, are applied by the first FullRefresh instead.
		/// </summary>
		private void ContentFilter_FilterChanged(object sender, EventArgs e)
		{
			if (!m_IsInitialized)
			{
				return;
			}

			FullRefresh();
			OnShowOptionChanged();
		}

		#region protected properties

		internal IFolderView IFolderView => FolderView;

		internal IShellView ShellView => m_ShellView;

		private ShellBrowser Browser => m_ShellBrowser;

		#endregion protected properties

		#region public properties

		[Category("ShellBrowser")]
		[Description("Get or set the ItemIdList of the folder the component currently displays respectively the folder the component shall display.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ItemIdList FolderIdList
		{
			get => m_ShellBrowser.FolderIdList;
			set
			{
				// Null or invalid ID lists are ignored and the current folder stays shown.
				if (value == null || value.IsInvalid)
				{
					return;
				}

				m_ShellBrowser.FolderIdList = value;
				InformPathChanged();
				FullRefresh();
			}
		}

		[Category("ShellBrowser")]
		[Description("This property allows you to get or set the folder, which contents should be displayed.")]
		public string Path
		{
			get => m_ShellBrowser.Folder;
			set
			{
				// Setting Path is ignored in the designer, so serialized paths never trigger
				// navigation there.
				if (DesignMode)
				{
					return;
				}

				// SamePath avoids a rebuild when the new value names the folder already shown.
				if (PathCollection.SamePath(m_ShellBrowser.Folder, value))
				{
					return;
				}

				try
				{
					m_ShellBrowser.Folder = value;
					InformPathChanged();
					FullRefresh();
				}
				catch (DirectoryNotFoundException exception)
				{
					if (!DesignMode)
					{
						// A missing directory is reported through ThrowError with
						// ShowErrorMessages, so whether a message box appears follows that
						// setting; the folder is left unchanged.
						ShellBrowser.ThrowError(exception.Message, ShowErrorMessages, exception);
					}
				}
			}
		}

		[DefaultValue(ShellFolder.Drives)]
		[Category("ShellBrowser")]
		[Description("SpecialFolder allows you to set or get the type of the currently listed folder.")]
		public ShellFolder SpecialFolder
		{
			get => m_ShellBrowser.SpecialFolder;
			set
			{
				// FileSystemFolder is not a place to navigate to, and a folder that is already
				// shown needs no rebuild. ArgumentException from the browser is swallowed, so an
				// unusable value leaves the view as it was.
				if (DesignMode || (value == ShellFolder.FileSystemFolder) || FolderIdList.IsSpecialFolder(value))
				{
					return;
				}

				try
				{
					m_ShellBrowser.SpecialFolder = value;
					InformPathChanged();
					FullRefresh();
				}
				catch (ArgumentException)
				{
				}
			}
		}

		[Category("ShellBrowser")]
		[Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
		[DefaultValue(null)]
		public ShellControlConnector ShellControlConnector
		{
			get => m_ShellControlConnector;
			set
			{
				if (m_ShellControlConnector == value)
				{
					return;
				}

				// The old connector is deregistered before the new one is registered, so this
				// control is never registered with two connectors at once.
				m_ShellControlConnector?.DeregisterShellControl(this);

				m_ShellControlConnector = value;

				m_ShellControlConnector?.RegisterShellControl(this);
			}
		}

		[Category("Appearance")]
		[DefaultValue(false)]
		[Description("If set to true the ShellList component will show a MessageBox if an error occured otherwise the errors will only be logged to the Debug output.")]
		public bool ShowErrorMessages
		{
			get => m_ShellBrowser.ShowErrorMessages;
			set
			{
				if (m_ShellBrowser.ShowErrorMessages == value)
				{
					return;
				}

				m_ShellBrowser.ShowErrorMessages = value;
				OnShowOptionChanged();
			}
		}

		/// <summary>
		/// Returns the ShellSystemListItems contained in this ShellListView.
		/// </summary>
		[Browsable(false)]
		public ShellSystemListItemCollection Items => m_ShellSystemListItemCollection;

		protected override CreateParams CreateParams
		{
			[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				var createParams = base.CreateParams;
				// Clears the client-edge extended style bit; the folder view is also created with
				// NoClientEdge, so no sunken border appears.
				createParams.ExStyle &= ~0x200; // disable Client Edge
				return createParams;
			}
		}

		[Category("ShellBrowser")]
		[Description("This property allows to set the different view modes of the windows explorer listview control. In comparison to the ShellListView the ShellSystemList provides a greater variety of possibilities.")]
		[DefaultValue(FolderViewMode.Auto)]
		public FolderViewMode View
		{
			get => m_ViewMode;
			set
			{
				if (m_ViewMode == value)
				{
					return;
				}

				// Content mode exists only from Windows 7 on; on older systems the request is
				// ignored and the current mode is kept.
				if ((value == FolderViewMode.Content) && !ShellBrowser.IsWindows7OrLater)
				{
					return;
				}

				m_ViewMode = value;
				// Changing the mode rebuilds the view, and ViewChanged is raised after the
				// rebuild.
				FullRefresh();
				OnViewChanged();
			}
		}

		[Browsable(false)]
		[DefaultValue(false)]
		[Category("ShellBrowser")]
		[Description("Obsolete - use View = FolderViewMode.Thumbnail instead.")]
		public bool Thumbnails
		{
			// Maps true to Thumbnail and false to Auto, so a Thumbnails = false call resets any
			// other mode as well.
			get => View == FolderViewMode.Thumbnail;
			set
			{
				if (value)
				{
					View = FolderViewMode.Thumbnail;
				}
				else
				{
					View = FolderViewMode.Auto;
				}
			}
		}

		public int ThumbnailSize
		{
			get => m_ThumbnailSize;
			set
			{
				// The size is stored always but applied at once only in Thumbnail view;
				// FullRefresh applies it again after every rebuild in that mode.
				m_ThumbnailSize = value;

				if (View == FolderViewMode.Thumbnail)
				{
					SetViewModeAndIconSize();
				}
			}
		}

		/// <summary>
		/// Works only once the control is initialized and the view supports IFolderView2. Thumbnail
		/// mode sends m_ThumbnailSize, for example 96; every other mode sends -1 in place of a
		/// pixel size. A failing HRESULT is reported through ThrowError.
		/// </summary>
		private void SetViewModeAndIconSize()
		{
			if (!IsInitialized)
			{
				return;
			}

			if (!(IFolderView is IFolderView2 folderView2))
			{
				return;
			}

			int iconSize;

			if (View == FolderViewMode.Thumbnail)
			{
				iconSize = m_ThumbnailSize;
			}
			else
			{
				iconSize = -1;
			}

			var hResult = folderView2.SetViewModeAndIconSize((int)View, iconSize);

			if (!Succeeded(hResult))
			{
				ShellBrowser.ThrowError("ViewMode and/or iconSize could not be set: "
										+ GetErrorMessageText(hResult), ShowErrorMessages, null);
			}
		}

		[Category("ShellBrowser")]
		[Description("Get or set the FolderFlags that specify how the ListView displaysit's content. The flags can be or'ed together, ie. \"FolderFlags.NoColumnHeader | FolderFlags.AbbreviatedNames\"in the designer this is specified by a comma-separation: NoColumnHeader,AbbreviatedNames Not all of the flags are supported by the control currently.")]
		public FolderFlags ViewFolderFlags
		{
			get => m_FolderFlags;
			set
			{
				if (m_FolderFlags == value)
				{
					return;
				}

				m_FolderFlags = value;
				FullRefresh();
			}
		}

		/// <summary>
		/// The mask limits the change to the two check-box bits, so other bits in m_FolderFlags are
		/// not applied live here; they reach the view only through a rebuild.
		/// </summary>
		private void ApplyCurrentFolderFlags()
		{
			if (!(IFolderView is IFolderView2 iFolderView2))
			{
				return;
			}

			var uMask = (uint)(FolderFlags.CheckSelect | FolderFlags.AutoCheckSelect);
			iFolderView2.SetCurrentFolderFlags(uMask, (uint)m_FolderFlags);
		}

		[Category("ShellBrowser")]
		[Description(" Gets or sets a value defining the current CheckMode. Note: FolderViewMode.SmallIcon and CheckMode.Checkboxes do not work correctly.")]
		public CheckMode CheckMode
		{
			// Reads the folder settings last built or set, not the live view. CheckSelect takes
			// precedence, because Checkboxes mode sets both bits.
			get
			{
				var cm = CheckMode.None;

				if ((m_FolderSettings.FolderFlags & FolderFlags.CheckSelect) == FolderFlags.CheckSelect)
				{
					cm = CheckMode.Checkboxes;
				}
				else if ((m_FolderSettings.FolderFlags & FolderFlags.AutoCheckSelect) == FolderFlags.AutoCheckSelect)
				{
					cm = CheckMode.AutoSelect;
				}

				return cm;
			}
			set
			{
				CheckMode oldCheckMode;
				// Coercion order matters: SmallIcon plus Checkboxes becomes AutoSelect first, and
				// AutoSelect then becomes None on systems before Vista.
				if (View == FolderViewMode.SmallIcon && value == CheckMode.Checkboxes)
				{
					// Checkboxes can't be clicked in FolderViewMode.SmallIcon
					value = CheckMode.AutoSelect;
				}

				if (value == CheckMode.AutoSelect)
				{
					if (!ShellBrowser.IsVistaOrLater)
					{
						// AutoSelect with Checkboxes is not supported on Windows XP
						value = CheckMode.None;
					}
				}

				// Read before the flags change so the old and new modes can be compared.
				oldCheckMode = CheckMode;

				if (value == CheckMode.None)
				{
					// Clear old flags
					m_FolderSettings.FolderFlags &= ~FolderFlags.CheckSelect;
					m_FolderSettings.FolderFlags &= ~FolderFlags.AutoCheckSelect;
				}
				else if (value == CheckMode.Checkboxes)
				{
					m_FolderSettings.FolderFlags |= FolderFlags.CheckSelect;
					m_FolderSettings.FolderFlags |= FolderFlags.AutoCheckSelect;
				}
				else if (value == CheckMode.AutoSelect)
				{
					m_FolderSettings.FolderFlags &= ~FolderFlags.CheckSelect;
					m_FolderSettings.FolderFlags |= FolderFlags.AutoCheckSelect;
				}

				// Copied back so the next FullRefresh, which rebuilds from m_FolderFlags, keeps
				// the chosen mode.
				m_FolderFlags = m_FolderSettings.FolderFlags;

				// Turning check boxes on or off needs a new view window. Switching between None
				// and AutoSelect is applied live through the mask, for example None to AutoSelect
				// only calls ApplyCurrentFolderFlags.
				if (oldCheckMode == CheckMode.Checkboxes || value == CheckMode.Checkboxes)
				{
					FullRefresh();
				}
				else
				{
					ApplyCurrentFolderFlags();
				}
			}
		}

		protected void SelectParent()
		{
			// Moves the browser one level up and then requests a rebuild for the parent folder.
			m_ShellBrowser.SelectParent();
			FullRefresh();
		}

		/// <summary>
		/// -2 selects every item and -1 clears the selection by passing index -1, which the list
		/// view treats as all items. Any other index is added to the selection and, if nothing was
		/// selected yet, also gets focus; other selected items stay selected.
		/// </summary>
		public void SelectItem(int index)
		{
			const int allItems = -2;
			switch (index)
			{
				case allItems:
					// select all
					ListViewEx.SetListViewItemState(ListViewHandle, -1, LVIS.LVIS_SELECTED, LVIS.LVIS_SELECTED);

					break;
				case -1:
					// deselect all
					ListViewEx.SetListViewItemState(ListViewHandle, -1, LVIS.LVIS_SELECTED, 0);
					break;
				default:
					if (SelCount == 0)
					{
						ListViewEx.SetListViewItemState(ListViewHandle, index, LVIS.LVIS_FOCUSED | LVIS.LVIS_SELECTED, LVIS.LVIS_FOCUSED | LVIS.LVIS_SELECTED);
					}
					else
					{
						ListViewEx.SetListViewItemState(ListViewHandle, index, LVIS.LVIS_SELECTED, LVIS.LVIS_SELECTED);
					}

					break;
			}
		}

		/// <summary>
		/// Sends one state query per item and reads ItemCount again on every loop pass, so the cost
		/// grows with the folder size.
		/// </summary>
		public int SelCount
		{
			get
			{
				var count = 0;
				var index = 0;
				while (index <= (ItemCount - 1))
				{
					if (IsSelected(index))
					{
						count++;
					}

					index++;
				}

				return count;
			}
		}

		[Browsable(false)]
		public ShellSystemListItem Selected => GetShellItem(SelectedIndex);

		[Category("ShellBrowser")]
		[Description("Returns a list of full paths for the items selected in the view. Objects that do not have a filesystem path, are not within this list.")]
		public List<string> SelectedFiles
		{
			get
			{
				var fileList = new List<string>();

				foreach (var item in SelectedItemIdLists)
				{
					var selectedPath = item.Path;

					if (selectedPath.Length <= 0)
					{
						continue;
					}

					fileList.Add(selectedPath);
				}

				return fileList;
			}
		}

		/// <summary>
		/// Prefers the folder view's own count of all items and falls back to asking the list view
		/// window when no folder view exists yet.
		/// </summary>
		public int ItemCount
		{
			get
			{
				if (IFolderView != null)
				{
					IFolderView.ItemCount((uint)SVGIO.SVGIO_ALLVIEW, out var itemCount);
					return itemCount;
				}

				return ListViewEx.GetItemCount(ListViewHandle);
			}
		}

		/// <summary>
		/// Returns false while no list view window exists, so the scanning properties report
		/// nothing selected before the first rebuild.
		/// </summary>
		public bool IsSelected(int pIndex)
		{
			int flags;
			if (ListViewHandle != IntPtr.Zero)
			{
				flags = ListViewEx.GetListViewItemState(ListViewHandle, pIndex, LVIS.LVIS_SELECTED);
			}
			else
			{
				return false;
			}

			return (flags & (int)LVIS.LVIS_SELECTED) == (int)LVIS.LVIS_SELECTED;
		}

		/// <summary>
		/// Get the selected index in the SystemShellView. This property is -1, if nothing is selected. Please use 'SelectedItemIdList' if you want to determine if nothing at all is selected, since determining the selected index involves a search via 'IndexOf(ItemIdList)'.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Get the selected index in the SystemShellView. This property is -1, if nothing is selected. Please use 'SelectedItemIdList' if you want to determine if nothing at all is selected, since determining the selected index involves a search via 'IndexOf(ItemIdList)'.")]
		public int SelectedIndex
		{
			// Returns the lowest selected index; with items 2 and 5 selected the result is 2, and
			// -1 when none is selected.
			get
			{
				var index = 0;

				while (index <= (ItemCount - 1))
				{
					if (IsSelected(index))
					{
						return index;
					}

					index += 1;
				}

				return -1;
			}
		}

		[Category("ShellBrowser")]
		[Description("Get the full path of the selected item. Returns null if nothing is selected.")]
		public string SelectedPath
		{
			// The first item from the view's selection data object, or null.
			get
			{
				var selectedItem = SelectedItemIdList;

				if (!(selectedItem is ItemIdList))
				{
					return null;
				}

				return (selectedItem as ItemIdList).Path;
			}
		}

		/// <summary>
		/// Get the selected items.
		/// </summary>
		protected ItemIdList[] SelectedItemIdLists
		{
			// Never returns null; when there is no data object or no ID lists, an empty array
			// comes back so callers can test Length.
			get
			{
				var dataObject = GetSelectedDataObject(SVGIO.SVGIO_SELECTION);

				ItemIdList[] itemIdLists = null;
				if (dataObject is DataObject)
				{
					itemIdLists = ShellBrowser.GetItemIDListsFromDataObject(dataObject as DataObject).ToArray();
				}

				if (itemIdLists != null)
				{
					return itemIdLists;
				}

				return new ItemIdList[0];
			}
		}

		[Browsable(false)]
		public ItemIdList SelectedItemIdList
		{
			// Takes only the first ID list of the selection's data object, in the order the shell
			// put it there.
			get
			{
				var dataObject = GetSelectedDataObject(SVGIO.SVGIO_SELECTION);

				if (!(dataObject is DataObject))
				{
					return null;
				}

				var list = ShellBrowser.GetItemIDListsFromDataObject((DataObject)dataObject);

				if (list is null)
				{
					return null;
				}

				return list.Count > 0 ? list[0] : null;
			}
		}

		/// <summary>
		/// Asks the current shell view for an IDataObject over the given item set, so m_ShellView
		/// must already exist; a null object from the view yields null.
		/// </summary>
		internal DataObject GetSelectedDataObject(SVGIO option)
		{
			object dataObject = null;

			var iid = IID_IDataObject;

			m_ShellView.GetItemObject(option, ref iid, out dataObject);

			if (dataObject is null)
			{
				return null;
			}

			return new DataObject(dataObject as System.Runtime.InteropServices.ComTypes.IDataObject);
		}

		/// <summary>
		/// retrieves the index of the item in the listview denoted by the pathname
		/// if the file is not found, -1 is returned
		/// </summary>
		/// <param name="pPath"></param>
		public int IndexOf(string pPath)
		{
			var index = IndexOf(new ItemIdList(pPath));
			if (index < 0)
			{
				index = IndexOf(ItemIdList.FromParentAndName(Browser.Interface, RenneBex.IO.Path.GetFileName(pPath)));
			}

			return index;
		}

		/// <summary>
		/// retrieves the index of the item in the listview corresponding to the itemidlist
		/// if the item is not found, -1 is returned
		/// </summary>
		/// <returns></returns>
		public int IndexOf(ItemIdList pItemIdList)
		{
			if (pItemIdList == null)
			{
				return -1;
			}

			var rv = 0;

			try
			{
				var comparisonItem = GetShellItem(rv);

				while (comparisonItem is ShellSystemListItem)
				{
					if (comparisonItem.AbsoluteItemIdList.Equals(pItemIdList))
					{
						return rv;
					}

					rv++;
					comparisonItem = GetShellItem(rv);
				}
			}
			catch (COMException)
			{
				// ignore
			}

			return -1;
		}

		/// <summary>
		/// Gets the ShellSystemListItem of the item with the specified index. This
		/// function should not be used for filtering for items!
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public ShellSystemListItem GetShellItem(int index)
		{
			if (FolderView == null)
			{
				return null;
			}

			if (index < 0)
			{
				return null;
			}

			var comparisonItem = GetItem(index);

			return comparisonItem is ItemIdList ? new ShellSystemListItem((ItemIdList)comparisonItem) : null;
		}

		/// <summary>
		/// Gets the child ID list at the index from the folder view and combines it with the
		/// current folder through m_ShellBrowser.ItemIdList, which changes that browser state as a
		/// side effect. A COMException is rethrown only when ShowErrorMessages is true; otherwise
		/// null is returned.
		/// </summary>
		public ItemIdList GetItem(int index)
		{
			if (FolderView == null)
			{
				return null;
			}

			if (index < 0)
			{
				return null;
			}

			ItemIdListBase2 rv = null;

			try
			{
				IntPtr item;

				if (Succeeded(FolderView.Item(index, out item)))
				{
					m_ShellBrowser.ItemIdList = new ItemIdList(item);

					rv = m_ShellBrowser.AbsoluteItemIdList;
				}
			}
			catch (COMException)
			{
				if (ShowErrorMessages)
				{
					throw;
				}
			}

			return (ItemIdList)rv;
		}

		#endregion public properties

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Category("ShellBrowser")]
		[Description("The current version of the ShellBrowser.")]
		public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

		[Category("ShellBrowser")]
		[Description("Get or set the TextColor of the Control")]
		public Color? TextColor
		{
			get => m_TextColor;
			set
			{
				// Refreshes only on a real change, such as a color set to null or to a different
				// color; setting the same color again does nothing. The color itself is sent to
				// the list view during the rebuild.
				if (
					(value == null && m_TextColor != null) ||
					(value != null && value != m_TextColor)
					)
				{
					m_TextColor = value;
					FullRefresh();
				}
			}
		}

		[DefaultValue(false)]
		[Category("ShellBrowser")]
		[Description("Get or set the transparency value of the Control")]
		public bool Transparent
		{
			get => m_Transparent;
			set
			{
				// Every assignment rebuilds the view, even when the value does not change.
				m_Transparent = value;
				FullRefresh();
			}
		}

		[DefaultValue(true)]
		[Category("Appearance")]
		[Description("If set to true, the Windows Explorer context menu will be shown, if a right click event occurs.")]
		public bool ShowContextMenu
		{
			get => m_ShowContextMenu;
			set
			{
				if (m_ShowContextMenu == value)
				{
					return;
				}

				m_ShowContextMenu = value;
				OnShowOptionChanged();
			}
		}

		[DefaultValue(true)]
		[Description("If set to true, the Windows Explorer background context menu will be shown, if a right click event occurs.")]
		[Category("Appearance")]
		public bool ShowBackgroundContextMenu
		{
			get => m_ShowBackgroundContextMenu;
			set
			{
				if (m_ShowBackgroundContextMenu == value)
				{
					return;
				}

				m_ShowBackgroundContextMenu = value;
				OnShowOptionChanged();
			}
		}

		/// <summary>
		/// The Show* and Filter properties below forward to whichever filter object this property
		/// holds; a filter change raises FilterChanged, which rebuilds the view.
		/// </summary>
		[Description("Contains diverse settings concerning the filtering of contents")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("ShellBrowser")]
		public ShellItemFilter ContentFilter
		{
			get => m_ContentFilter;
			set => m_ContentFilter = value;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(true)]
		[Browsable(false)]
		[Description("Is set to 'true', hidden elements will also be shown")]
		public bool ShowHidden
		{
			get => ContentFilter.ShowHidden;
			set => ContentFilter.ShowHidden = value;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(true)]
		[Browsable(false)]
		[Description("If set to 'false', the Network Neighbourhood will be hidden")]
		public bool ShowNetHood
		{
			get => ContentFilter.ShowNethood;
			set => ContentFilter.ShowNethood = value;
		}

		[Description("If set to true, files will be shown in the control")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(true)]
		[Browsable(false)]
		public bool ShowFiles
		{
			get => ContentFilter.ShowFiles;
			set => ContentFilter.ShowFiles = value;
		}

		[Description("Allow folders in the control.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[DefaultValue(true)]
		public bool ShowFolders
		{
			get => ContentFilter.ShowFolders;
			set => ContentFilter.ShowFolders = value;
		}

		[Browsable(false)]
		[Description("If set to true, the recycle bin will be visible, otherwise hidden")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(true)]
		public bool ShowRecycleBin
		{
			get => ContentFilter.ShowRecycleBin;
			set => ContentFilter.ShowRecycleBin = value;
		}

		[DefaultValue(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Description("Use FileSystemOnly to specify, if only file system objects should be displayed.")]
		public bool FileSystemOnly
		{
			get => ContentFilter.FileSystemOnly;
			set => ContentFilter.FileSystemOnly = value;
		}

		[Description("Allows you to filter objects by filename patterns. E.g. '*.png;*.jpg'")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string Filter
		{
			get => ContentFilter.FilePatternFilter;
			set => ContentFilter.FilePatternFilter = value;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Allows you to filter objects by regular expressions. Use this property within your code.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Regex FilterRegex
		{
			get => ContentFilter.FilterRegex;
			set => ContentFilter.FilterRegex = value;
		}

		/// <summary>
		/// Hides the base property and keeps the strip in its own field, so the base Control never
		/// shows it on its own; DisplayContextMenu passes it to ShellBrowser.ShowContextMenu with
		/// the shell menu.
		/// </summary>
		[DefaultValue(null)]
		[Category("Behavior")]
		[Description("Gets or sets the System.Windows.Forms.ContextMenuStrip associated with this control")]
		public new ContextMenuStrip ContextMenuStrip
		{
			get => m_ContextMenuStrip;
			set => m_ContextMenuStrip = value;
		}

		public new ContextMenu ContextMenu
		{
			get => base.ContextMenu;
			set => base.ContextMenu = value;
		}

		#region Overrides

		/// <summary>
		/// The shell view draws its own content, so these appearance properties are hidden from the
		/// designer; the setters for ForeColor, BackgroundImage, BackgroundImageLayout and Font
		/// discard the value.
		/// </summary>
		[Browsable(false)]
		public override Color BackColor
		{
			get => base.BackColor;
			set => base.BackColor = value;
		}

		[Browsable(false)]
		public override Color ForeColor
		{
			get => base.ForeColor;
			set { }
		}

		[Browsable(false)]
		public override Image BackgroundImage
		{
			get => base.BackgroundImage;
			set { }
		}

		[Browsable(false)]
		public override ImageLayout BackgroundImageLayout
		{
			get => base.BackgroundImageLayout;
			set { }
		}

		[Browsable(false)]
		public override Font Font
		{
			get => base.Font;
			set { }
		}

		#endregion

		#region Events

		/// <summary>
		/// This event gets fired before the view gets refreshed.
		/// </summary>
		public event EventHandler BeforeFullRefresh
		{
			// Synchronized accessors lock on this instance while a handler is added or removed;
			// the same pattern is used for the other events.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add => m_BeforeFullRefresh += value;
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove => m_BeforeFullRefresh -= value;
		}

		/// <summary>
		/// This event is fired after a refresh has finished.
		/// </summary>
		public event EventHandler Populated
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add => m_Populated += value;
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove => m_Populated -= value;
		}

		/// <summary>
		/// This event gets fired after the path has been changed.
		/// </summary>
		public event EventHandler PathChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add => m_PathChanged += value;
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove => m_PathChanged -= value;
		}

		/// <summary>
		/// This event is fired after a ShellSystemListView executed a shell operation like pasting.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired after a ShellSystemListView executed a shell operation like pasting.")]
		public event EventHandler<OperationEventArgs> OperationPerformed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add => m_OperationPerformed += value;
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove => m_OperationPerformed -= value;
		}

		public event EventHandler<AddSystemListItemEventArgs> AddItem
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add => m_AddItem += value;
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove => m_AddItem -= value;
		}

		public event EventHandler SelectionChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add => m_SelectionChanged += value;
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove => m_SelectionChanged -= value;
		}

		[Description("This event is fired if a ShowOption was changed.")]
		public event EventHandler ShowOptionChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add => m_ShowOptionChanged += value;
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove => m_ShowOptionChanged -= value;
		}

		[Category("ShellBrowser")]
		[Description("This event occurs if the user triggers the default command, e.g. double clicked on an item.")]
		public event EventHandler<InvokeCommandEventArgs> DefaultAction
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add => m_DefaultAction += value;
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove => m_DefaultAction -= value;
		}

		protected virtual void OnBeforeFullRefresh()
		{
			if (m_BeforeFullRefresh == null)
			{
				return;
			}

			m_BeforeFullRefresh(this, new EventArgs());
		}

		protected virtual void OnPopulated()
		{
			if (m_Populated == null)
			{
				return;
			}

			m_Populated(this, new EventArgs());
		}

		protected virtual void OnPathChanged()
		{
			if (m_PathChanged == null)
			{
				return;
			}

			m_PathChanged(this, new EventArgs());
		}

		protected virtual void OnAddItem(AddSystemListItemEventArgs eventArgs)
		{
			m_AddItem?.Invoke(this, eventArgs);
		}

		private void OnSelectionChanged()
		{
			if (m_SelectionChanged == null)
			{
				return;
			}

			m_SelectionChanged(this, new EventArgs());
		}

		private void OnShowOptionChanged()
		{
			if (m_ShowOptionChanged == null)
			{
				return;
			}

			m_ShowOptionChanged(this, new EventArgs());
		}

		/// <summary>
		/// Raises nothing for a null or empty path list. Connected controls are refreshed only when
		/// the operation's flag bits overlap RefreshingOperations; a combined value such as Delete
		/// | Remove qualifies if either bit is in that mask.
		/// </summary>
		protected void OnOperation(ShellOperation p_Operation, PathCollection p_Paths, string p_Destination)
		{
			if (p_Paths == null || p_Paths.Count == 0)
			{
				return;
			}

			m_OperationPerformed?.Invoke(this, new OperationEventArgs(this, p_Operation, p_Paths, p_Destination));

			if ((RefreshingOperations & (int)p_Operation) <= 0)
			{
				return;
			}

			this.ShellControlConnector?.SmartRefreshControls(this);
		}
		#endregion

		#region methods

		/// <summary>
		/// Only the connector is told here; the PathChanged event is raised later by FullRefresh
		/// after the new view is built. Nothing is sent in the designer.
		/// </summary>
		protected void InformPathChanged()
		{
			var folderIdList = m_ShellBrowser.FolderIdList;
			if (this.ShellControlConnector == null)
			{
				return;
			}

			if (this.DesignMode)
			{
				return;
			}

			this.ShellControlConnector.PathChanged(this, folderIdList);
		}

		protected override void CreateHandle() => base.CreateHandle();

		/// <summary>
		/// A temporary browser builds the UI object for the current selection and is disposed
		/// afterwards; null when nothing is selected.
		/// </summary>
		protected object GetUIObject(Guid riid)
		{
			var selectedItemIdLists = SelectedItemIdLists;

			if (selectedItemIdLists.Length == 0)
			{
				return null;
			}

			using (var shellBrowser = new ShellBrowser())
			{
				return shellBrowser.GetUIObject(riid, selectedItemIdLists);
			}
		}

		/// <summary>
		/// Only items with a file system path are copied into MultiObjects. If there are none, the
		/// method returns false and MultiObjects keeps its previous content.
		/// </summary>
		private bool CreateShellBrowserSelection()
		{
			var selection = SelectedFiles.ToArray();
			if (selection.Length < 1)
			{
				return false;
			}

			m_ShellBrowser.MultiObjects.Clear();

			foreach (var s in selection)
			{
				m_ShellBrowser.MultiObjects.Add(s);
			}

			return true;
		}

		/// <summary>
		/// Handler for the browser's rename request; LVM_EDITLABEL returns the edit box handle,
		/// which puts the control into edit mode.
		/// </summary>
		internal void OnEditSelected(object sender, EventArgs e)
		{
			var selectedIndex = SelectedIndex;

			if (selectedIndex >= 0)
			{
				// Edit SelectedIndex
				m_EditControl = SendMessage(ListViewHandle, LVM.LVM_EDITLABEL, (IntPtr)selectedIndex, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Returns whether the command reported that a refresh is needed. With one selected item,
		/// open or default on a folder navigates in place, on a link to a folder follows the link
		/// target, and any other verb runs through the item's context menu. Several items go
		/// through MultiObjects. An empty selection is only allowed for paste.
		/// </summary>
		public bool InvokeCommandOnSelected(string command)
		{
			var refresh = false;

			var pDataObj = GetSelectedDataObject(SVGIO.SVGIO_SELECTION);
			if (pDataObj is null)
			{
				return false;
			}

			var itemIdListList = ShellBrowser.GetItemIDListsFromDataObject(pDataObj);

			if (itemIdListList.Count == 0 && !ShellCommand.IsPaste(command))
			{
				return false;
			}

			if (itemIdListList.Count == 1)
			{
				var itemIdList = itemIdListList[0];
				m_ShellBrowser.AbsoluteItemIdList = itemIdList;

				if (ShellCommand.IsOpen(command) || ShellCommand.IsDefault(command))
				{
					// From Windows 7 on, the Control Panel item is handed to the shell to open,
					// because navigating into it here would show an empty view.
					if (ShellBrowser.IsWindows7OrLater
						&& itemIdList.Caption.Equals(ResourceUtils.ResourceControlPanel, StringComparison.CurrentCultureIgnoreCase))
					{
						// The control panel is opened by the shell
						refresh = m_ShellBrowser.InvokeContextMenuCommand(command);
					}
					else
					{
						var linkTarget = m_ShellBrowser.AbsoluteItemIdList != null
							? m_ShellBrowser.AbsoluteItemIdList.LinkTarget
							: null;

						if (m_ShellBrowser.IsFolder)
						{
							m_ShellBrowser.BrowseObject();
							InformPathChanged();
							FullRefresh();
							refresh = true;
						}
						else if (linkTarget != null && !linkTarget.IsInvalid && linkTarget.IsFolder)
						{
							// follow links to folders
							m_ShellBrowser.FolderIdList = linkTarget;
							InformPathChanged();
							FullRefresh();
							refresh = true;
						}
						else
						{
							refresh = m_ShellBrowser.InvokeContextMenuCommand(command);
						}
					}
				}
				else
				{
					refresh = m_ShellBrowser.InvokeContextMenuCommand(command);
				}
			}
			else
			{
				// Used for several items and for paste with nothing selected; in the second case
				// no file paths exist, so MultiObjects keeps whatever it held before.
				CreateShellBrowserSelection();
				refresh = m_ShellBrowser.InvokeContextMenuCommand(command);
			}

			// Cut items are greyed only after the verb has run, so the clipboard already holds
			// them.
			if (ShellCommand.IsCut(command))
			{
				MarkSelectedAsCut();
			}

			return refresh;
		}

		/// <summary>
		/// Clears the cut state on every item by passing index -1, then sets it on each selected
		/// item, then reports a Cut operation for the selected file paths.
		/// </summary>
		private void MarkSelectedAsCut()
		{
			ListViewEx.SetListViewItemState(ListViewHandle, -1, LVIS.LVIS_CUT, 0);

			for (var index = 0; index <= ItemCount - 1; index++)
			{
				if (IsSelected(index))
				{
					ListViewEx.SetListViewItemState(ListViewHandle, index, LVIS.LVIS_CUT, LVIS.LVIS_CUT);
				}
			}

			OnOperation(ShellOperation.Cut, new PathCollection(SelectedFiles), null);
		}

		/// <summary>
		/// Runs the verb against the current folder itself, which is how Ctrl+V pastes into the
		/// shown folder whatever is selected.
		/// </summary>
		public bool InvokeCommandOnFolder(string command)
		{
			using (var shellBrowser = new ShellBrowser())
			{
				shellBrowser.AbsoluteItemIdList = m_ShellBrowser.FolderIdList;
				return shellBrowser.InvokeContextMenuCommand(command);
			}
		}

		/// <summary>
		/// Returns null when nothing is selected, an empty string when menus are off or no
		/// IContextMenu is available, and otherwise the chosen verb. Rename is wired to label
		/// editing only while the menu is open.
		/// </summary>
		public string DisplayContextMenu(Point p)
		{
			var command = string.Empty;

			var selectedItemIdLists = SelectedItemIdLists;
			if (selectedItemIdLists.Length == 0)
			{
				return null;
			}

			if (!ShowContextMenu)
			{
				return command;
			}

			var firstItem = selectedItemIdLists[0];
			m_ShellBrowser.AbsoluteItemIdList = firstItem;

			if (m_ShellBrowser.CanRename())
			{
				m_ShellBrowser.RenameItemSelected += OnEditSelected;
			}

			object contextMenu = null;

			using (var shellBrowser = new ShellBrowser())
			{
				var pDataObj = GetSelectedDataObject(SVGIO.SVGIO_SELECTION);

				if (pDataObj != null)
				{
					// for some reason, explorer always returns the path corresponding to the relative drive, ie "control panel" is returned as misc\controlpanel
					var itemIdListList = ShellBrowser.GetRelativeItemIDListsFromDataObject(pDataObj, out ItemIdList itemIdListParent);

					// convert from list to array
					var itemIdListCount = 0;
					var itemIdListArray = new ItemIdList[itemIdListList.Count];
					foreach (var item in itemIdListList)
					{
						itemIdListArray[itemIdListCount++] = item;
					}

					// An invalid or missing parent leaves the temporary browser on its default
					// folder.
					if (itemIdListParent != null && !itemIdListParent.IsInvalid)
					{
						shellBrowser.FolderIdList = itemIdListParent;
					}

					contextMenu = shellBrowser.GetUIObject(IID_IContextMenu, itemIdListArray);
				}
			}

			if (!(contextMenu is IContextMenu))
			{
				return command;
			}

			// A ContextMenuStrip takes precedence over a classic ContextMenu when both are set.
			if (ContextMenuStrip != null)
			{
				command = m_ShellBrowser.ShowContextMenu(p, ContextMenuStrip, contextMenu as IContextMenu);
			}
			else
			{
				command = m_ShellBrowser.ShowContextMenu(p, ContextMenu, contextMenu as IContextMenu);
			}

			m_ShellBrowser.RenameItemSelected -= OnEditSelected;

			// Operations are reported after the verb returns, so listeners see completed deletes,
			// pastes and cuts.
			if (ShellCommand.IsDelete(command))
			{
				OnOperation(ShellOperation.Delete | ShellOperation.Remove, new PathCollection(SelectedFiles), null);
			}

			if (ShellCommand.IsPaste(command))
			{
				// Paste reports the clipboard's file drop list, with the first selected item's
				// path as the destination.
				OnOperation(ShellOperation.Paste | ShellOperation.Add, new PathCollection(Clipboard.GetFileDropList()), firstItem.Path);
			}

			if (ShellCommand.IsCut(command))
			{
				MarkSelectedAsCut();
				OnOperation(ShellOperation.Cut, new PathCollection(SelectedFiles), null);
			}

			return command;
		}

		/// <summary>
		/// Handles only the "Open" verb on exactly one existing directory. It navigates inside this
		/// control and sets ExecuteShellCommand to false so the shell does not also open a window.
		/// </summary>
		private void ShellBrowser_BeforeShellCommand(object sender, BeforeShellCommandEventArgs e)
		{
			if (!e.Verb.Equals("Open", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			if (e.Paths.Count != 1)
			{
				return;
			}

			if (!RenneBex.IO.Directory.Exists(e.Paths[0]))
			{
				return;
			}

			// open folders within this control
			InvokeCommandOnSelected(e.Verb);
			e.ExecuteShellCommand = false;
		}

		/// <summary>
		/// Also reached asynchronously for key messages forwarded from the list view. Backspace
		/// goes up a level, Alt+Enter shows properties, and F2 starts editing the first selected
		/// item.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			var keyCode = e.KeyCode;
			switch (keyCode)
			{
				case Keys.Back:
					GoUp();
					e.Handled = true;
					return;
				case Keys.Return:
					if (ModifierKeys == Keys.Alt)
					{
						InvokeCommandOnSelected("properties");
						e.Handled = true;
					}

					return;
				case Keys.F2:
					// Edit!
					var selectedIndex = SelectedIndex;
					if (selectedIndex >= 0)
					{
						m_EditControl = SendMessage(ListViewHandle, LVM.LVM_EDITLABEL, (IntPtr)selectedIndex, IntPtr.Zero);
						e.Handled = true;
					}

					return;
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			// F5 rebuilds this view and asks the connector to refresh the connected controls.
			if (e.KeyCode == Keys.F5)
			{
				FullRefresh();
				ShellControlConnector?.SmartRefreshControls(this);
				e.Handled = true;
			}
		}

		public void SelectAll() => SelectItem(-2);

		/// <summary>
		/// Passing a null item with SVSI_DESELECTOTHERS clears the whole selection through the
		/// shell view rather than through list view messages.
		/// </summary>
		public void DeselectAll()
		{
			if (m_ShellView != null)
			{
				m_ShellView.SelectItem(IntPtr.Zero, SVSI.SVSI_DESELECTOTHERS);
			}
		}

		/// <summary>
		/// Creates a new directory in the current folder.
		/// </summary>
		[Description("Creates a new directory in the current folder.")]
		public bool CreateDir(string p_Name, bool p_EditMode)
		{
			// An empty name falls back to the localized "New Folder" resource; the folder is
			// created below the current Path.
			if (p_Name.Length <= 0)
			{
				p_Name = ResourceUtils.ResourceNewFolder;
			}

			var newDir = RenneBex.IO.Path.Combine(Path, p_Name);
			var success = CreateDirectory(newDir, ShowErrorMessages);

			// A folder that already exists is treated like a new one for notification and refresh,
			// but the return value is still CreateDirectory's result.
			if (success || RenneBex.IO.Directory.Exists(newDir))
			{
				// Notify shell
				ShellChangeNotifier.SendChangeNotify(NotificationEvents.FolderCreate, newDir);

				// Prepare for rename event
				if (p_EditMode)
				{
					// FolderViewFill selects this path and starts label editing once the rebuilt
					// view is filled.
					m_ItemWhichEditModeShouldBeStarted = newDir;
					m_EditAfterFill = true;
				}

				SmartRefresh();
			}

			return success;
		}

		/// <summary>
		/// Available only from Vista on, otherwise null; the instance is cached and reset by each
		/// FullRefresh.
		/// </summary>
		public ShellViewColumns Columns
		{
			get
			{
				if (!ShellBrowser.IsVistaOrLater)
				{
					return null;
				}

				return m_cachedColumns ?? (m_cachedColumns = new ShellViewColumns(this, false));
			}
		}

		public ShellViewColumns AllColumns
		{
			get
			{
				if (!ShellBrowser.IsVistaOrLater)
				{
					return null;
				}

				return m_cachedAllColumns ?? (m_cachedAllColumns = new ShellViewColumns(this, true));
			}
		}

		public bool IsColumnAvailable(SHCOLUMNID pColKey)
		{
			if (!ShellBrowser.IsVistaOrLater)
			{
				return false;
			}

			return AllColumns.Contains(pColKey);
		}

		protected override void OnResize(EventArgs e)
		{
			// Keeps the shell view window filling the control. Before the first rebuild the handle
			// is zero.
			SetWindowPos(m_ShellView_WindowHandle, IntPtr.Zero, 0, 0, Width, Height,
						 (uint)(SWP.SWP_NOZORDER | SWP.SWP_NOACTIVATE));
			base.OnResize(e);
		}

		#region Input handling

		/// <summary>
		/// Takes navigation keys before dialog processing uses them. Shift is stripped so
		/// Shift+arrow still matches and extends the selection. In edit mode the key goes to the
		/// edit box; otherwise Enter runs the default command and arrows are sent to the list view.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			var handled = false;
			var strippedKey = keyData & ~Keys.Shift;

			switch (strippedKey)
			{
				case Keys.Return:
				case Keys.Right:
				case Keys.Down:
				case Keys.Left:
				case Keys.Up:
					handled = true;
					if (InEditMode)
					{
						if (m_EditControl != IntPtr.Zero)
						{
							SendMessage(m_EditControl, msg.Msg, msg.WParam, msg.LParam);
						}
					}
					else if (strippedKey == Keys.Return)
					{
						if ((keyData & Keys.Alt) == Keys.Alt)
						{
							// Alt + Enter is handled below
							handled = false;
						}
						else
						{
							InvokeCommandOnSelected("default");
						}
					}
					else
					{
						// Navigate items
						SendMessage(ListViewHandle, msg.Msg, msg.WParam, msg.LParam);
					}

					break;
			}

			if (handled)
			{
				return true;
			}

			// Only the bare Delete key is handled here; in edit mode it deletes text, otherwise it
			// deletes the selection.
			if (keyData == Keys.Delete)
			{
				if (InEditMode)
				{
					if (m_EditControl != IntPtr.Zero)
					{
						SendMessage(m_EditControl, msg.Msg, msg.WParam, msg.LParam);
					}
				}
				else
				{
					InvokeCommandOnSelected("delete");
				}

				return true;
			}

			// Modifiers other than Control must be absent; for example Ctrl+Shift+A leaves A|Shift
			// after removing Control and falls through.
			if ((keyData & Keys.Control) == Keys.Control)
			{
				switch (keyData & ~Keys.Control)
				{
					case Keys.A:
						SelectAll();
						return true;
					case Keys.C:
						// Outside edit mode Ctrl+C copies items; inside it the key falls through
						// so the edit box can copy text.
						if (!InEditMode)
						{
							InvokeCommandOnSelected("copy");
							return true;
						}

						break;
					case Keys.V:
						InvokeCommandOnFolder("paste");
						return true;
					case Keys.X:
						InvokeCommandOnSelected("cut");
						return true;
				}
			}

			if ((keyData & Keys.Alt) == Keys.Alt && (keyData & ~Keys.Alt) == Keys.Return)
			{
				// Alt + Enter
				InvokeCommandOnSelected("properties");
				return true;
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void OnEnter(EventArgs e)
		{
			// Focus goes to the inner list view, because this control's own window is only a
			// container.
			SetFocus(ListViewHandle);

			base.OnEnter(e);
		}

		public new bool Focused
		{
			// True when the window that has focus is a child of this control. The setter acts only
			// on true.
			get => IsChild(Handle, GetFocus());
			// in case of a listview or the like, this sets the focus to the listview
			set
			{
				if (value)
				{
					SetFocus(ListViewHandle);
				}
			}
		}

		internal IntPtr ShellView_WindowHandle => m_ShellView_WindowHandle;

		internal IntPtr ListViewHandle => m_ListView_WindowHandle;

		#endregion

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
		}

		public void Refresh(RefreshLevel pLevel)
			=> Refresh(pLevel, null);

		/// <summary>
		/// Full and Smart both rebuild the whole view; any other level does nothing.
		/// </summary>
		public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
		{
			switch (pLevel)
			{
				case RefreshLevel.Full:

					break;
				case RefreshLevel.Smart:

					break;
				default:
					return;
			}

			FullRefresh();
		}

		/// <summary>
		/// Refreshes the shell list view.
		/// </summary>
		public virtual void FullRefresh()
		{
			if (!IsInitialized && !DesignMode)
			{
				return;
			}

			if (m_FolderViewFilling)
			{
				return;
			}

			m_FolderViewFilling = true;

			try
			{
				ContentFilter.Host = m_ShellBrowser;

				if (Handle == IntPtr.Zero)
				{
					return;
				}

				OnBeforeFullRefresh();

				// Focus is read before the rebuild so it can be put back on the new list view.
				var hasFocous = Focused;

				// The old view is passed to the new one while its window is created and is
				// destroyed only after the new window exists, which avoids an empty frame.
				var destrovedShellView = m_ShellView;

				var iid = IID_IShellView;
				object ptr_ShellView = null;

				try
				{
					// A zero-size, moveable HGlobal stream is created with delete-on-release set,
					// so releasing the stream frees the memory.
					Marshal.ThrowExceptionForHR(CreateStreamOnHGlobal(GlobalAlloc(GlobalAllocFlags, UIntPtr.Zero), true, out m_ViewState));
					Marshal.ThrowExceptionForHR(m_ShellBrowser.Interface.CreateViewObject(Handle, ref iid, out ptr_ShellView));
				}
				catch (Exception exception)
				{
					// Only COM and bad-image failures are handled here; other exceptions
					// propagate. Handled failures move the browser to the parent folder and stop
					// this rebuild.
					if (!(exception is COMException) && !(exception is BadImageFormatException))
					{
						throw;
					}

					if (ShowErrorMessages)
					{
						var locationUnavailable = GetShell32ResourceString(RES_ID_SHELL32.UNAVAILABLE_ACCESS);
						MessageBox.Show(
							exception.Message,
							$"{locationUnavailable ?? Resources.Location_Unavailable}",
							MessageBoxButtons.OK,
							MessageBoxIcon.Stop);
					}

					SelectParent();
					return;
				}

				m_ShellView = ptr_ShellView as IShellView;
				if (m_cachedColumns != null)
				{
					m_cachedColumns._reset();
				}

				if (m_cachedAllColumns != null)
				{
					m_cachedAllColumns._reset();
				}

				// These flags are forced on every rebuild no matter what the caller set, and they
				// accumulate in m_FolderFlags.
				m_FolderFlags |= FolderFlags.NoClientEdge; // hide the default border and raised look
				m_FolderFlags |= FolderFlags.ExtendedTiles;

				if (Transparent)
				{
					m_FolderFlags |= FolderFlags.Transparent;
				}

				if (ShellBrowser.IsVistaOrLater)
				{
					m_FolderFlags |= FolderFlags.AutoArrange;
				}

				m_FolderFlags |= FolderFlags.NoHeaderInAllViews;

				m_FolderSettings.FolderFlags = m_FolderFlags;
				m_FolderSettings.ViewMode = View;

				int left = 0;
				// The view window is placed over the control's full size, starting at 0,0.
				var rect = new RECT(left, left, Width - left, Height - left);

				m_ShellView_WindowHandle = IntPtr.Zero;
				// Items is emptied before the view is created, because the view calls
				// IncludeObject during enumeration to fill it again.
				Items.ClearInternal();

				// This is read after the handle was reset above, so it is zero and the check
				// further down re-hooks the shell view window whenever a window was returned.
				var oldShellViewWindowHandle = m_ShellView_WindowHandle;
				var retValue = 0;

				try
				{
					// IShellView3 lets the view mode and folder flags be forced; older views take
					// them through the FOLDERSETTINGS structure instead.
					if (m_ShellView is IShellView3 shellView3)
					{
						var gfvcvParameters = SV3CVW3_FLAGS.FORCEVIEWMODE | SV3CVW3_FLAGS.FORCEFOLDERFLAGS;
						uint hwndView;

						retValue = shellView3.CreateViewWindow3(
							 this as IShellBrowser,
							 destrovedShellView,
							 gfvcvParameters,
							 m_FolderFlags,
							 m_FolderFlags,
							 (int)View, 0, ref rect, out hwndView);

						m_ShellView_WindowHandle = new IntPtr((long)hwndView);
					}
					else
					{
						retValue = m_ShellView.CreateViewWindow(
							 destrovedShellView,
							 ref m_FolderSettings,
							 this as IShellBrowser,
							 ref rect,
							 ref m_ShellView_WindowHandle);
					}

					Marshal.ThrowExceptionForHR(retValue);
				}
				catch (FileNotFoundException exception)
				{
					// A drive that is not ready abandons the rebuild quietly.
					if (exception.Message.Contains("HRESULT: 0x80070015"))
					{
						// 0x80070015 - Device not ready
						return;
					}
					throw;
				}
				catch (COMException exception)
				{
					// 0x800704C7 - The operation was canceled by the user
					if (exception.ErrorCode == -2147023673)
					{
						return;
					}
					throw;
				}
				catch (SystemException exception)
				{
					// Bad image and access errors are reported the same way as view creation
					// errors and move the browser to the parent folder.
					if ((exception is BadImageFormatException) || (exception is UnauthorizedAccessException))
					{
						if (ShowErrorMessages)
						{
							var locationUnavailable = GetShell32ResourceString(RES_ID_SHELL32.UNAVAILABLE_ACCESS);
							MessageBox.Show(
								exception.Message,
								$"{locationUnavailable ?? Resources.Location_Unavailable}",
								MessageBoxButtons.OK,
								MessageBoxIcon.Stop);
						}
						SelectParent();
						return;
					}
					throw;
				}

				m_ShellView.UIActivate(1); // SVUIA_ACTIVATE_NOFOCUS

				var oldListViewWindowHandle = m_ListView_WindowHandle;
				// Found again after every rebuild, because each view window creates its own list
				// view child.
				m_ListView_WindowHandle = FindWindowEx(m_ShellView_WindowHandle, IntPtr.Zero, ListViewClassName, IntPtr.Zero);

				if (oldShellViewWindowHandle != m_ShellView_WindowHandle)
				{
					if (m_ShellViewNativeWindow == null)
					{
						m_ShellViewNativeWindow = new ShellViewNativeWindow(this);
					}
					else
					{
						// The old subclass is released before the same NativeWindow object is
						// attached to the new window.
						m_ShellViewNativeWindow.DestroyHandle();
					}

					m_ShellViewNativeWindow.AssignHandle(m_ShellView_WindowHandle);
				}

				if (oldListViewWindowHandle != m_ListView_WindowHandle)
				{
					if (m_ListViewNativeWindow == null)
					{
						m_ListViewNativeWindow = new ListViewNativeWindow(this);
					}
					else
					{
						m_ListViewNativeWindow.DestroyHandle();
					}
					m_ListViewNativeWindow.AssignHandle(m_ListView_WindowHandle);

					// ToWin32 converts the color to a COLORREF. It has to be sent again to each
					// new list view window, because the old window's setting is lost.
					if (m_TextColor.HasValue)
					{
						var clr = ColorTranslator.ToWin32(m_TextColor.Value);
						SendMessage(m_ListView_WindowHandle, LVM.LVM_SETTEXTCOLOR, IntPtr.Zero, (IntPtr)clr);
					}
				}

				// Raised after every successful rebuild, even when only the view mode or flags
				// changed.
				OnPathChanged();

				if (hasFocous)
				{
					SetFocus(m_ListView_WindowHandle);
				}

				if (destrovedShellView != null)
				{
					destrovedShellView.DestroyViewWindow();
				}

				try
				{
					// The fill step is queued on the worker pool, keyed by the control's cookie,
					// so it runs after this method has returned and marshals itself back to the UI
					// thread.
					FolderView = (IFolderView)m_ShellView;

					WorkerThreadPool.Instance.QueueUserWorkItem(FolderViewFillDelegate, null, m_WorkerCookie, 400);
				}
				catch (InvalidCastException exception)
				{
					exception.GetHashCode();
				}

				if (View == FolderViewMode.Thumbnail)
				{
					SetViewModeAndIconSize();
				}

				ApplyCurrentFolderFlags();
			}
			finally
			{
				// Cleared in finally so early returns and exceptions do not block later refreshes.
				m_FolderViewFilling = false;
			}
		}

		private void FolderViewFillDelegate(object state) => FolderViewFill();

		/// <summary>
		/// Invoked from the pool thread, it re-enters itself on the UI thread; an
		/// InvalidOperationException, raised when the handle goes away between the check and
		/// Invoke, is swallowed. It then raises Populated, selects the remembered item and starts
		/// editing if CreateDir requested it.
		/// </summary>
		private void FolderViewFill()
		{
			if (InvokeRequired && IsHandleCreated && (!Disposing) && (!IsDisposed))
			{
				try
				{
					Invoke(new MethodInvoker(FolderViewFill));
				}
				catch (InvalidOperationException)
				{
				}

				return;
			}

			OnPopulated();

			if (!string.IsNullOrEmpty(m_ItemWhichEditModeShouldBeStarted))
			{
				var index = IndexOf(m_ItemWhichEditModeShouldBeStarted);
				if (index >= 0)
				{
					SelectItem(index);
				}
			}

			if (m_EditAfterFill)
			{
				EditSelected();
				m_EditAfterFill = false;
			}
		}

		public void SmartRefresh() => FullRefresh();

		/// <summary>
		/// Informs listview to change - and view it.
		/// </summary>
		// EventHandler for changing folders
		public void FolderChanged(ItemIdList p_ItemIdList)
		{
			if (p_ItemIdList == null)
			{
				return;
			}

			if (p_ItemIdList.IsInvalid)
			{
				return;
			}

			if (ShellBrowser.IsWindows7OrLater)
			{
				// The 'Control Panel' folder is empty in the view, so it is opened by the shell
				if (p_ItemIdList.Caption.Equals(ResourceUtils.ResourceControlPanel,
												StringComparison.CurrentCultureIgnoreCase))
				{
					InformPathChanged();

					using (var shellBrowser = new ShellBrowser(p_ItemIdList))
					{
						shellBrowser.InvokeContextMenuCommand("default");
					}

					return;
				}
			}

			m_ShellBrowser.FolderIdList = p_ItemIdList;

			// Clearing the remembered item keeps a selection from the old folder from being
			// applied in the new one.
			m_ItemWhichEditModeShouldBeStarted = string.Empty;

			InformPathChanged();

			FullRefresh();
		}

		public void SelectedFileChange(ItemIdList p_ItemIdList)
		{
		}

		/// <summary>
		/// The desktop has no parent, so false is returned. Otherwise the current folder is
		/// remembered so it is selected in the parent: going up from C:\Data\Logs shows C:\Data
		/// with Logs selected.
		/// </summary>
		public bool GoUp()
		{
			// The desktop has no parent
			if (m_ShellBrowser.SpecialFolder == ShellFolder.Desktop)
			{
				return false;
			}

			// remember the folder to select it in the parent
			m_ItemWhichEditModeShouldBeStarted = m_ShellBrowser.Folder;

			m_ShellBrowser.SelectParent();

			InformPathChanged();

			FullRefresh();

			return true;
		}

		private void InvokeSetPath(string path) => Path = path;

		private void InvokeSetSpecialFolder(ShellFolder specialFolder)
		{
			if (specialFolder == ShellFolder.FileSystemFolder)
			{
				return;
			}

			SpecialFolder = specialFolder;
		}

		/// <summary>
		/// With no regular expression set, every name matches.
		/// </summary>
		protected bool FilterMatch(string p_ObjectName)
		{
			if (ContentFilter.FilterRegex == null)
			{
				return true;
			}

			return ContentFilter.FilterRegex.Match(p_ObjectName).Success;
		}

		/// <summary>
		/// Called for each item the view enumerates; a subclass can override it to change which
		/// items appear.
		/// </summary>
		protected virtual bool IncludeObjectInList(ItemIdList p_ItemIdList) => ContentFilter.IsIncluded(p_ItemIdList);
		#endregion methods

		#region ISupportInitialize

		public void BeginInit() => m_IsInitialized = false;

		/// <summary>
		/// Marks the control initialized and stores the handle value as the worker cookie. When
		/// enabled and visible, it falls back to the desktop if no folder was set, then builds the
		/// view.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			m_IsInitialized = true;

			if (m_WorkerCookie < 0)
			{
				m_WorkerCookie = (int)Handle;
			}

			if (!Enabled)
			{
				return;
			}

			if (!Visible)
			{
				return;
			}

			if (m_ShellBrowser.Interface == null)
			{
				m_ShellBrowser.SpecialFolder = ShellFolder.Desktop;
			}

			FullRefresh();
		}

		/// <summary>
		/// Only raises Initialized; the control becomes usable when its handle is created, not
		/// here.
		/// </summary>
		public void EndInit()
		{
			if (m_Initialized == null)
			{
				return;
			}

			m_Initialized(this, new EventArgs());
		}

		public event EventHandler Initialized
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_Initialized += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_Initialized -= value;
			}
		}

		[Browsable(false)]
		public bool IsInitialized => m_IsInitialized;
		#endregion ISupportInitialize

		#region implement IShellBrowser

		/// <summary>
		/// The shell view uses this handle as its parent window.
		/// </summary>
		public int GetWindow(out IntPtr phwnd)
		{
			phwnd = Handle;
			return S_OK;
		}

		public int ContextSensitiveHelp(bool fEnterMode) => S_OK;

		int IShellBrowser.InsertMenusSB(IntPtr a, ref IntPtr b) => S_OK;

		int IShellBrowser.SetMenuSB(IntPtr a, IntPtr b, IntPtr c) => S_OK;

		int IShellBrowser.RemoveMenusSB(IntPtr a) => S_OK;

		int IShellBrowser.SetStatusTextSB(string a) => S_OK;

		int IShellBrowser.EnableModelessSB(bool a) => S_OK;

		int IShellBrowser.TranslateAcceleratorSB(IntPtr a, short b) => S_OK;

		/// <summary>
		/// Navigation requests from the view are acknowledged but ignored; this control navigates
		/// through OnDefaultCommand and its own methods instead.
		/// </summary>
		int IShellBrowser.BrowseObject(IntPtr a, uint b) => S_OK;

		/// <summary>
		/// Hands the view the stream created in the current FullRefresh.
		/// </summary>
		int IShellBrowser.GetViewStateStream(uint a, out System.Runtime.InteropServices.ComTypes.IStream b)
		{
			b = m_ViewState;
			return S_OK;
		}

		/// <summary>
		/// Reports no toolbar or status bar, since this host has none.
		/// </summary>
		int IShellBrowser.GetControlWindow(uint a, out IntPtr b)
		{
			b = IntPtr.Zero;
			return S_OK;
		}

		int IShellBrowser.SendControlMsg(uint a, uint b, uint c, uint d, ref long e) => S_OK;

		/// <summary>
		/// Lets the view and shell query the view currently hosted here.
		/// </summary>
		int IShellBrowser.QueryActiveShellView(ref IShellView a)
		{
			a = m_ShellView;
			return S_OK;
		}

		int IShellBrowser.OnViewWindowActive(IShellView a) => S_OK;

		int IShellBrowser.SetToolbarItems(IntPtr a, uint b, uint c) => S_OK;

		#endregion implement IShellBrowser

		#region private methods

		protected bool InEditMode => m_EditControl != IntPtr.Zero;

		internal void NullEditControl() => m_EditControl = IntPtr.Zero;

		/// <summary>
		/// Called when a label edit begins, to find the edit box so keys can be sent to it.
		/// </summary>
		internal void TryGetEditControl() => m_EditControl = SendMessage(m_ListViewNativeWindow.Handle, LVM_GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero);

		/// <summary>
		/// Focuses the list view and sends a synthetic F2 key-down to this control, so the F2
		/// branch of the key handling starts label editing on the selected item.
		/// </summary>
		private void EditSelected()
		{
			Focused = true;
			SendMessage(Handle, (int)WM_KEYDOWN, new IntPtr((int)Keys.F2), IntPtr.Zero);
		}

		#endregion private methods

		#region ShellViewNativeWindow
		/// <summary>
		/// Subclasses the shell view window, which receives the list view's WM_NOTIFY messages, to
		/// follow the start and end of label editing; every message is passed on afterwards.
		/// </summary>
		internal class ShellViewNativeWindow : NativeWindow
		{
			private readonly ShellSystemList m_ShellSystemList;
			// Obfuscator table: indexed up to 372 by other code, no content.
			internal static byte[] ႤႨ = new byte[373];

			public ShellViewNativeWindow(ShellSystemList shellSystemList) => m_ShellSystemList = shellSystemList;

			protected override void WndProc(ref Message m)
			{
				if ((WM)(uint)m.Msg == WM.NOTIFY)
				{
					var nmhdr = (NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NMHDR));

					// ReSharper disable once SwitchStatementMissingSomeCases
					switch ((LVN)nmhdr.code)
					{
						case LVN.LVN_BEGINLABELEDIT:
							m_ShellSystemList.TryGetEditControl();
							break;
						case LVN.LVN_ENDLABELEDIT:
							m_ShellSystemList.NullEditControl();
							break;
					}
				}

				base.WndProc(ref m);
			}

		}
		#endregion ShellViewNativeWindow

		#region ListViewNativeWindow
		/// <summary>
		/// Subclasses the inner list view. Keyboard, mouse and context-menu messages are re-raised
		/// on the control through BeginInvoke and then passed on, except for cases that return
		/// early so the list view never sees them.
		/// </summary>
		internal class ListViewNativeWindow : NativeWindow
		{
			private delegate void KeyEventDelegate(KeyEventArgs args);
			private delegate void KeyPressEventDelegate(KeyPressEventArgs args);
			private delegate void MouseEventDelegate(MouseEventArgs args);
			private delegate string ContextMenuEventDelegate(Point mousePosition);

			private readonly ShellSystemList m_ShellSystemList;
			public ListViewNativeWindow(ShellSystemList shellSystemList) => m_ShellSystemList = shellSystemList;

			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				KeyEventArgs kea;
				MouseEventArgs mea;
				KeyPressEventArgs kpea;
				Point mousePosition;

				// ReSharper disable once SwitchStatementMissingSomeCases
				switch ((WM)(uint)m.Msg)
				{
					case WM.KILLFOCUS:
						m_ShellSystemList.Focused = false;
						break;
					case WM.CONTEXTMENU:
						if (m_ShellSystemList.DesignMode)
						{
							break;
						}

						var selectedItemIdLists = m_ShellSystemList.SelectedItemIdLists;

						// nothing selected, show the background context menu
						if (selectedItemIdLists.Length == 0)
						{
							if (m_ShellSystemList.ShowBackgroundContextMenu)
							{
								break;
							}

							return;
						}

						if (!m_ShellSystemList.ShowContextMenu)
						{
							return;
						}

						mousePosition = Control.MousePosition;
						if (selectedItemIdLists.Length == 1 && selectedItemIdLists[0].SpecialFolder == ShellFolder.Personal)
						{
							// The control's own DisplayContextMenu is posted, and the message is
							// swallowed so the list view does not also show the shell's menu.
							m_ShellSystemList.BeginInvoke(new ContextMenuEventDelegate(m_ShellSystemList.DisplayContextMenu), mousePosition);
						}
						else
						{
							m_ShellSystemList.BeginInvoke(new ContextMenuEventDelegate(m_ShellSystemList.DisplayContextMenu), mousePosition);
						}

						return;
					case WM.KEYFIRST:
					case WM.SYSKEYDOWN:
						// Only the virtual key from WParam is forwarded; KEYFIRST has the same
						// value as WM_KEYDOWN.
						kea = new KeyEventArgs((Keys)(int)m.WParam);
						m_ShellSystemList.BeginInvoke(new KeyEventDelegate(m_ShellSystemList.OnKeyDown), kea);
						break;
					case WM.KEYUP:
					case WM.SYSKEYUP:
						kea = new KeyEventArgs((Keys)(int)m.WParam);
						m_ShellSystemList.BeginInvoke(new KeyEventDelegate(m_ShellSystemList.OnKeyUp), kea);
						// Key-up messages are consumed here after being posted to OnKeyUp.
						return;
					case WM.CHAR:
						kpea = new KeyPressEventArgs(Convert.ToChar((int)m.WParam));
						m_ShellSystemList.BeginInvoke(new KeyPressEventDelegate(m_ShellSystemList.OnKeyPress), kpea);
						break;
					case WM.MOUSEFIRST:
						// Control.MousePosition gives screen coordinates, so the forwarded mouse
						// events carry screen positions, not client ones.
						mousePosition = Control.MousePosition;
						mea = new MouseEventArgs(MouseButtons.None, 0, mousePosition.X, mousePosition.Y, 0);
						m_ShellSystemList.BeginInvoke(new MouseEventDelegate(m_ShellSystemList.OnMouseMove), mea);
						break;
					case WM.LBUTTONDOWN:
						mousePosition = Control.MousePosition;
						mea = new MouseEventArgs(MouseButtons.Left, 0, mousePosition.X, mousePosition.Y, 0);
						m_ShellSystemList.BeginInvoke(new MouseEventDelegate(m_ShellSystemList.OnMouseDown), mea);
						break;
					case WM.LBUTTONUP:
						mousePosition = Control.MousePosition;
						mea = new MouseEventArgs(MouseButtons.Left, 0, mousePosition.X, mousePosition.Y, 0);
						m_ShellSystemList.BeginInvoke(new MouseEventDelegate(m_ShellSystemList.OnMouseUp), mea);
						break;
					case WM.LBUTTONDBLCLK:
						mousePosition = Control.MousePosition;
						mea = new MouseEventArgs(MouseButtons.Left, 2, mousePosition.X, mousePosition.Y, 0);
						// A double click is raised at once rather than posted.
						m_ShellSystemList.OnMouseDoubleClick(mea);
						break;
				}

				base.WndProc(ref m);
			}
		}
		#endregion ListViewNativeWindow

		#region CommDlgBrowser2

		/// <summary>
		/// Double-clicked on the item.
		/// </summary>
		int ICommDlgBrowser.OnDefaultCommand(IntPtr a)
		{
			if (DesignMode)
			{
				return S_OK;
			}

			if (m_DefaultAction != null)
			{
				var args = new InvokeCommandEventArgs("default");
				m_DefaultAction(this, args);
				if (args.InvocationProcessed)
				{
					return S_OK;
				}
			}

			// Default Action
			InvokeCommandOnSelected("default");

			return S_OK;
		}

		/// <summary>
		/// Returns S_OK if the item was added to the view, S_FALSE otherwise.
		/// </summary>
		/// <returns></returns>
		int ICommDlgBrowser.IncludeObject(IntPtr a, IntPtr b)
		{
			var result = S_FALSE;
			var itemIdList = new ItemIdList(ItemIdList.CopyItemIdList(b));
			if (IncludeObjectInList(itemIdList))
			{
				// The item gets its position in the list as built so far, which is Items.Count.
				var obj = new ShellSystemListItem(this, itemIdList, Items.Count);

				var e = new AddSystemListItemEventArgs(obj);

				OnAddItem(e);

				if (e.CanAdd)
				{
					Items.AddInternal(obj);
					result = S_OK;
				}
			}

			return result;
		}

		/// <summary>
		/// Only selection changes are handled. SelectionChanged is raised only when more than 100
		/// ms have passed since the last change: changes at 0, 50 and 120 ms raise it only at 0,
		/// since each gap is measured from the previous change.
		/// </summary>
		int ICommDlgBrowser.OnStateChange(IntPtr a, uint b)
		{
			if (b != CDBOSC_SELCHANGE)
			{
				return S_OK;
			}

			if ((Environment.TickCount - m_LastSelectionChange) > 100)
			{
				if (Selected is ShellSystemListItem selected)
				{
					// Remembered so a later rebuild selects this item again.
					m_ItemWhichEditModeShouldBeStarted = selected.FullPath;
				}

				OnSelectionChanged();
			}

			m_LastSelectionChange = Environment.TickCount;
			// The connector is told when the timer fires, not at once.
			m_SelectionTimer.Start();

			return S_OK;
		}

		int ICommDlgBrowser2.OnDefaultCommand(IntPtr a) => ((ICommDlgBrowser)this).OnDefaultCommand(a);

		int ICommDlgBrowser2.IncludeObject(IntPtr a, IntPtr b) => ((ICommDlgBrowser)this).IncludeObject(a, b);

		int ICommDlgBrowser2.OnStateChange(IntPtr a, uint b) => ((ICommDlgBrowser)this).OnStateChange(a, b);

		/// <summary>
		/// When the view opens its context menu, the view mode it reports is copied into m_ViewMode
		/// without a rebuild, so View follows changes made from the shell's menu.
		/// </summary>
		int ICommDlgBrowser2.Notify(IntPtr a, uint b)
		{
			switch (b)
			{
				case CDB2N_CONTEXTMENU_START:
					IFolderView iFolderView;

					if ((iFolderView = (IFolderView)Marshal.GetTypedObjectForIUnknown(a, typeof(IFolderView))) != null)
					{
						uint viewMode;
						if (iFolderView.GetCurrentViewMode(out viewMode) == S_OK)
						{
							m_ViewMode = (FolderViewMode)(int)viewMode;
						}
					}

					break;
			}

			return S_OK;
		}

		/// <summary>
		/// Indicates that the view has changed.
		/// </summary>
		public event EventHandler ViewChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add => m_ViewChanged += value;
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove => m_ViewChanged -= value;
		}

		private void OnViewChanged()
		{
			if (m_ViewChanged == null)
			{
				return;
			}

			m_ViewChanged(this, new EventArgs());
		}

		int ICommDlgBrowser2.GetDefaultMenuText(IntPtr a, string b, int c)
		{
			b = "\0\0";
			return S_OK;
		}

		int ICommDlgBrowser2.GetViewFlags(ref uint a)
		{
			// Asks the view to list all files, including hidden and system ones, so IncludeObject
			// and the content filter decide what is shown.
			a = CDB2GVF_SHOWALLFILES;
			return S_OK;
		}

		#endregion CommDlgBrowser2

		#region IShellViewProvider
		/// <summary>
		/// Exposes the current shell view to code that has only the IShellViewProvider interface.
		/// </summary>
		IShellView IShellViewProvider.GetShellView() => ShellView;
		#endregion

		private delegate void CallDelegate();
		private delegate void EditSelectedDelegate();
		private delegate void InvokeSetPathDelegate(string path);
		private delegate void InvokeSetSpecialFolderDelegate(ShellFolder specialFolder);
	}
}
