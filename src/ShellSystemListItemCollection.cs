/*
 * A collection of ShellSystemListItem objects that keeps its owning ShellSystemList in a small
 * holder class and holds a separate list for selected items. Because the base is built read-only,
 * the public mutating members throw, and contents change only through the base's internal
 * AddInternal and ClearInternal.
 */
using System.Collections.Generic;
using RenneBex.IO;

namespace RenneBex {
	public class ShellSystemListItemCollection : SystemShellListItemCollection<ShellSystemListItem> {

		internal class DispHandles {

			public DispHandles(ShellSystemList shellSystemList) {
				ShellSystemList = shellSystemList;
			}

			#region ShellSystemListView

			private ShellSystemList _ShellSystemList;
			/// <summary>
			/// Gets the <see cref="ShellSystemList"/>
			/// </summary>
			public ShellSystemList ShellSystemList {
				get {
					return _ShellSystemList;
				}
				set {
					_ShellSystemList = value;
				}
			}

			#endregion
		}

		private const string NullError = "ShellSystemListViewItemCollection";

		readonly internal DispHandles _DispHandles;

		#region ShellSystemListViewItemCollection implementation

		readonly internal List<ShellSystemListItem> _SelectedShellItems;

		internal ShellSystemListItemCollection(ShellSystemList shellSystemList) : base(true) {
			_DispHandles = new DispHandles(shellSystemList);
			_SelectedShellItems = new List<ShellSystemListItem>();
		}

		public ShellSystemList ShellSystemList {
			get {
				return _DispHandles.ShellSystemList;
			}
		}

		#endregion
	}
}
