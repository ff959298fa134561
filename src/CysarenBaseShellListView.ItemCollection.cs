/*
 * Wraps the list view's item collection so that indexing hands back items typed as the chosen item
 * class.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;

namespace RenneBex
{
	public partial class CysarenBaseShellListView : SystemListView, IShellControl, IDropTarget,
		ISupportInitializeNotification, IComparer
	{
		public class ShellListViewItemCollection<ITEM_CLASS> : ListView.ListViewItemCollection where ITEM_CLASS : ListViewItem
		{
			public ShellListViewItemCollection(ListView owner) : base(owner) { }
			public new ITEM_CLASS this[int index]
			{
				get
				{
					// An item of another class gives null here rather than an exception.
					return base[index] as ITEM_CLASS;
				}
			}
		}
	}
}
