/*
 * Represents one row of a ShellSystemList, and its absolute ID list is the list's folder ID list
 * followed by a child ID list. Setting Cut or OverlayImage keeps the value and, if the owning list
 * has a window handle, writes matching state to row Index of that list view. Renaming always
 * throws.
 */
using System;

using RenneBex.IO;

namespace RenneBex {
	public class ShellSystemListItem : BaseShellItem {

		#region ShellSystemListItem implementation

		private readonly ShellSystemList _ShellSystemList;

		public ShellSystemListItem(ShellSystemList shellSystemList, ItemIdList itemIdList, int index) {
			_OverlayImage = -1;
			if (shellSystemList == null) throw new ArgumentNullException("shellSystemList");
			if (itemIdList == null) throw new ArgumentNullException("itemIdList");

			_ShellSystemList = shellSystemList;

			// Stores the folder's ID list followed by the child's, so the item's list is absolute
			// rather than relative to the folder.
			AbsoluteItemIdList = _ShellSystemList.FolderIdList.Concat(itemIdList);
			_Index = index;
		}

		/// <summary>
		/// This constructor leaves the owning list null, so setting Cut or OverlayImage through it
		/// only stores the value.
		/// </summary>
		public ShellSystemListItem(ItemIdList itemIdList) {
			// With this constructor, Index keeps its default of 0.
			_OverlayImage = -1;
			if (itemIdList == null) throw new ArgumentNullException("itemIdList");

			AbsoluteItemIdList = itemIdList;
		}

		public ShellSystemList ShellSystemList {
			get {
				return _ShellSystemList;
			}
		}

		public override bool Rename(string newName) {
			throw new InvalidOperationException(string.Format("A {0} cannot be renamed", ("ShellSystemListItem")));
		}

		private int _Index;
		public int Index {
			get {
				return _Index;
			}
		}

		private bool _CutSelection;
		public override bool Cut {
			get {
				return _CutSelection;
			}
			set {
				// Only a real change is written to the list view, so assigning the same value does
				// nothing.
				if (_CutSelection != value) {
					_CutSelection = value;

					if (_ShellSystemList != null && _ShellSystemList.Handle != IntPtr.Zero) {
						ListViewEx.SetListViewItemState(_ShellSystemList.Handle, Index, LVIS.LVIS_CUT, _CutSelection ? LVIS.LVIS_CUT : (LVIS)0);
					}
				}
			}
		}

		private int _OverlayImage = -1;
		public override int OverlayImage {
			get {
				return _OverlayImage;
			}
			set {
				_OverlayImage = value;

				if (_ShellSystemList != null && _ShellSystemList.Handle != System.IntPtr.Zero) {
					// Unlike Cut, every assignment is written. The value is shifted by one first,
					// so the default -1 sends 0 and 2 sends 3.
					ListViewEx.SetListViewItemState(_ShellSystemList.Handle, Index, LVIS.LVIS_OVERLAYMASK, (LVIS)ShellApi.INDEXTOOVERLAYMASK(_OverlayImage + 1));
				}
			}
		}

		[Obsolete("use AbsoluteItemIdList")] 
		public ItemIdList ItemIdList {
			get {
				return AbsoluteItemIdList;
			}
		}

		public string Caption {
			get {
				return AbsoluteItemIdList.Caption;
			}
		}

		#endregion
	}
}
