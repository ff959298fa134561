using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RenneBex.Com;

namespace RenneBex {
	#region ShellBrowser

	/// <summary>
	/// This class is used as a wrapper around the Win32 shell API and main component in RenneBex.
	/// </summary>
	public partial class ShellBrowser : Component  {

		#region implementation WIndows Explorer

		/// <summary>
		/// Moves to the next item of the current folder that passes the filter.
		/// Returns false when there are no more items.
		/// </summary>
		public bool Next (){
			const int E_ACCESSDENIED = -2147024891;

			// The enumerator is created lazily on the first call and kept between calls, so each
			// call continues where the last one stopped.
			if (_enumIDList == null) {
				ChangeErrorMode errorMode = new ChangeErrorMode(_errorMode);
				try {
					if (Interface == null)
						return false;
					SHCONTF flags = SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS | SHCONTF.SHCONTF_INCLUDEHIDDEN;
					// Network folders are enumerated with the async flag because listing them can
					// be slow.
					if (FolderIdList.IsSpecialFolder(ShellFolder.Network))
						flags |= SHCONTF.ENABLE_ASYNC;
					int hr = Interface.EnumObjects(GetWindowHandle(false), flags, out _enumIDList);
					// Access denied is raised as an exception so the caller can tell it apart from
					// an empty or unreadable folder, which simply returns false.
					if (hr == E_ACCESSDENIED)
						throw new UnauthorizedAccessException("Access denied");
					if (!ShellApi.Succeeded(hr))
						return false;
					if (_enumIDList == null)
						return false;
				} finally {
					// The previous error mode is restored even when enumeration fails or throws.
					errorMode.Dispose();
				}
			}

			IntPtr pidl;
			ulong fetched;
			try {
				// Items are fetched one at a time, and a non-zero result (S_FALSE or an error)
				// ends the walk; skipped items continue the loop without leaving the method.
				while (_enumIDList.Next(1u, out pidl, out fetched) == 0) {
					ItemIdList = new ItemIdList(pidl);
					if (FileSystemOnly && !HasAttributes(SFGAOF.SFGAO_FILESYSTEM) && !HasAttributes(SFGAOF.SFGAO_FILESYSANCESTOR)) {
						if (string.IsNullOrEmpty(ObjectName))
							continue;
						if (!ObjectName.StartsWith("RECYCLE", StringComparison.CurrentCultureIgnoreCase)) {
							// Inside a non-file-system item, only a Drives or Network object is
							// kept, and only while the current folder is not the Network folder
							// itself; everything else is skipped.
							if (!((SpecialObject == ShellFolder.Drives || SpecialObject == ShellFolder.Network) && SpecialFolder != ShellFolder.Network)
								|| SpecialFolder == ShellFolder.Network)
								continue;
						}
					}
					if (FilterMatch())
						return true;
				}
			} catch (AccessViolationException) {
				// After an access violation in the enumerator, one more item is tried; if that
				// also fails, the current id list is cleared and the enumeration ends below.
				try {
					if (ShellApi.Succeeded(_enumIDList.Next(1u, out pidl, out fetched))) {
						ItemIdList = new ItemIdList(pidl);
						return true;
					}
				} catch (AccessViolationException) {
					ItemIdList = null;
				}
			}

			// Releasing and nulling the enumerator at the end means the next call starts a fresh
			// enumeration of the folder from the first item.
			if (_enumIDList != null) {
				Marshal.ReleaseComObject(_enumIDList);
				_enumIDList = null;
			}
			return false;
		}

		/// <summary>
		/// Points the absolute id list to the folder id list.
		/// </summary>
		public bool SelectParent(){
			AbsoluteItemIdList = FolderIdList;
			return true;
		}
		#endregion

		#region IContextMenu2Support

		internal static ContextMenu ContextMenuStripToContextMenu(ContextMenuStrip pContextMenuStrip) {
			var w = new ContextMenuStripWrapper(pContextMenuStrip);
			return w;
		}

		internal string ShowItemOrSelectionContextMenu(System.Drawing.Point p, ContextMenuStrip pContextMenu, IContextMenu c) {
			Menu pm = ContextMenuStripToContextMenu(pContextMenu);
			try {
				return ShowItemOrSelectionContextMenu(p, pm as ContextMenu, c) as string;
			} finally {
				if (pm is ContextMenu)
					(pm as ContextMenu).Dispose();
			}
		}
		/// <summary>
		/// Queries the context menu of the background of the current folder view.
		/// </summary>
		internal void QueryBackgroundContextMenu(System.Drawing.Point p) {

			if (Interface == null) {
				throw new InvalidOperationException("ShellBrowser.QueryBackgroundContextMenu: There is no active shell folder for which the command could be executed");
			}
			Guid g = ShellApi.IID_IShellView;
			object o;
			int hr = Interface.CreateViewObject(GetWindowHandle(false), ref g, out o);
			if (!ShellApi.Succeeded(hr))
				return;
			Guid iidContextMenu = ShellApi.IID_IContextMenu;
			object menuObject = null;
			hr = (o as IShellView).GetItemObject(SVGIO.SVGIO_BACKGROUND, ref iidContextMenu, out menuObject);
			if (!ShellApi.Succeeded(hr))
				return;
			IContextMenu2 c = menuObject as IContextMenu as IContextMenu2;
			if (c == null)
				return;

			// Ids 0 to 255 are reserved for the shell's entries in the temporary menu.
			using (var shpnl = new ShellPartContextMenu(null)) {
				c.QueryContextMenu(shpnl.Handle, 0, 0, 255, CMF.CMF_EXPLORE);
			}
		}

		/// <summary>
		/// Builds the query flags and shows the context menu.
		/// </summary>
		internal string ShowItemOrSelectionContextMenu(System.Drawing.Point p, Menu b, IContextMenu c) {

			CMF qcmdsflags = CMF.CMF_EXPLORE;
			// Rename is offered only when operationHandler is set.
			if (operationHandler != null)
				qcmdsflags |= CMF.CMF_CANRENAME;
			// Holding Shift asks the shell for extended verbs, as Explorer does.
			if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift) {
				qcmdsflags |= CMF.CMF_EXTENDEDVERBS;
			}
			return ShowShellContextMenu(p, b, c, qcmdsflags);
		}
		#endregion

		#region ShowContextMenu and overrides

		/// <summary>
		/// Shows the context menu for the selected or contained item.
		/// </summary>
		public string ShowContextMenu(System.Drawing.Point p) {
			return ShowContextMenu(p, (Menu)null);
		}
		/// <summary>
		/// Shows the context menu for the selected or contained item.
		/// </summary>
		public string ShowContextMenu(System.Drawing.Point p, Menu pMenu) {

			// get context menu
			IContextMenu menu = GetUIObject(ShellApi.IID_IContextMenu) as IContextMenu;

			// An empty string means no context menu could be obtained for the item.
			if (menu == null) {
				return string.Empty;
			}

			return ShowItemOrSelectionContextMenu(p, pMenu, menu);
		}

		public string ShowContextMenu(System.Drawing.Point pPosition, ContextMenuStrip pContextMenuStrip)
{
			using (var pMenu = ContextMenuStripToContextMenu(pContextMenuStrip)) {
				return ShowContextMenu(pPosition, pMenu);
			}
		}

		/// <summary>
		/// Shows the given context menu of the selected items.
		/// </summary>
		internal string ShowContextMenu(System.Drawing.Point p, ContextMenuStrip pContextMenuStrip, IContextMenu c) {
			return ShowItemOrSelectionContextMenu(p, pContextMenuStrip, c);
		}

		internal string ShowContextMenu(System.Drawing.Point p, Menu pMenu, IContextMenu c) {
			return ShowItemOrSelectionContextMenu(p, pMenu, c);
		}


		#endregion
	}
	#endregion
}
