/*
 * Holds an item ID list and exposes it as an IShellItem's path and absolute ID list, while the
 * rename, cut and overlay members are inert defaults for subclasses to override.
 */
using System;
using System.IO;
using System.Windows.Forms;
using RenneBex.IO;

namespace RenneBex {
	public class BaseShellItem : IShellItem {

		#region BaseShellItem implementation

		private ItemIdList itemIdList;

		/// <summary>
		/// Leaves the list null, so FullPath fails until AbsoluteItemIdList is assigned.
		/// </summary>
		public BaseShellItem() {

		}

		public BaseShellItem(ItemIdList itemIdList) {
			if (itemIdList == null) throw new ArgumentNullException("itemIdList");
			this.itemIdList = itemIdList;
		}

		#endregion

		#region IShellItem implementation


		public virtual string FullPath {
			get {
				return itemIdList.Path;
			}
		}

		public virtual ItemIdList AbsoluteItemIdList {
			get {
				return itemIdList;
			}
			set {
				itemIdList = value;
			}
		}

		public virtual bool Rename(string newName) {
			bool result = false;
			return result;
		}

		public virtual bool Cut {
			get {
				return false;
			}
			set {}
		}

		public virtual int OverlayImage {
			get {
				return -1;
			}
			set { }
		}

		#endregion
	}
}
