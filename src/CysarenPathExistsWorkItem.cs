/*
 * Checks on a pool thread whether a list item's path still exists and, if not, queues a command
 * through WorkerThreadPool that removes the item from its list view. The finally block clears a
 * FileListItem's ExistenceCheckPending flag even when the check throws.
 */
using System.Windows.Forms;

namespace RenneBex
{
	internal class CysarenPathExistsWorkItem : BasicWorkItem
	{
		/// <summary>
		/// Values an ItemIdList caches about its item; null means not yet known.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ItemInfo
		{
			internal bool? IsFolder;

			internal ShellFolder? pSpecialFolder;

			internal IShellItem2Native WP_OBJECTNAME;
		}

		ShellListBaseItem m_Item;
		CysarenBaseShellListView m_ListView;

		public CysarenPathExistsWorkItem(ShellListBaseItem pItem, CysarenBaseShellListView pListView, int pTag)
		{
			m_Item = pItem;
			m_ListView = pListView;
			Tag = pTag;
		}

		public override void DoWork()
		{
			try
			{
				// A null or empty FullPath skips the check, so such items are never removed here.
				if(!string.IsNullOrEmpty(m_Item.FullPath) && !PathCollection.FileOrFolderExists(m_Item.FullPath))
				{
					WorkerThreadPool.Instance.QueueCommand(m_ListView, delegate()
					{
							m_ListView.RemoveItemFromList(m_Item);
					});
				}
			}
			finally
			{
				if (m_Item is FileListItem)
				{
					(m_Item as FileListItem).ExistenceCheckPending = false;
				}
			}
		}
	}
}
