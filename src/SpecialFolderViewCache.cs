/*
 * Keeps one set of column settings per kind of shell folder, so folders of the same kind share a
 * sort column, column widths and visible columns. The ItemIdList indexer turns a folder into a
 * key, which is either a ShellFolder value or a ZIP marker string. It then passes that key to the
 * private indexer, which sets Key and returns the matching entry. Setting Key creates a
 * ColumnProperties entry the first time a key is seen. Initialized reads and writes the flag of
 * whichever entry Key last selected, so it applies to the folder most recently looked up.
 */
using System.Collections.Generic;

namespace RenneBex
{
    internal class SpecialFolderViewCache
    {
		internal SHCOLUMNID DefaultSortColumn
		{
			get { return m_DefaultSortColumn; }
			set { m_DefaultSortColumn = value; }
		}
		private SHCOLUMNID m_DefaultSortColumn = SHCOLUMNID.ShellColumnInvalid;

		public object Key
		{
			get { return m_Key; }
			set
			{
				m_Key = value;
				if (!m_ColumnPropertiesForSpecialFolderDict.ContainsKey(m_Key))
				{
					// A new entry takes whatever DefaultSortColumn holds at that moment, and later
					// changes to DefaultSortColumn leave entries already created unchanged.
					m_ColumnPropertiesForSpecialFolderDict.Add(m_Key, new ColumnProperties(DefaultSortColumn));
				}
			}
		}
		object m_Key = ShellFolder.Invalid;
		private ColumnProperties this[object pKey]
		{
			get
			{
				Key = pKey;
				return m_ColumnPropertiesForSpecialFolderDict[pKey];
			}
		}
		/// <summary>
		/// Unknown, Invalid and plain file system folders map to themselves. A library path maps to
		/// the first specific library that matches, checked in the order pictures, videos, music,
		/// documents, and otherwise keeps the folder value it started with. Any .ZIP path shares
		/// the single "ZIP-FILE" key.
		/// </summary>
		private object GetKeyForItemIdList(ItemIdList pItemIdList)
		{
			ShellFolder lShellFolder;
			if (pItemIdList == null) return ShellFolder.Invalid;
			if (!pItemIdList.IsInvalid)
			{
				lShellFolder = pItemIdList.SpecialFolder;
				if (lShellFolder == ShellFolder.Unknown)
				{
					return lShellFolder;
				}
				if (lShellFolder == ShellFolder.Invalid)
				{
					return ShellFolder.Invalid;
				}
				if (lShellFolder == ShellFolder.FileSystemFolder
					/* Exclude ZIP-file handling here, since otherwise we must
					 * verify existence of given path. */
					)
				{
					return lShellFolder;
				}
				if (pItemIdList.HasFolderId(ShellFolder.Libraries))
				{
					if (pItemIdList.HasFolderId(ShellFolder.PicturesLibrary))
					{
						lShellFolder = ShellFolder.PicturesLibrary;
					}
					else if (pItemIdList.HasFolderId(ShellFolder.VideosLibrary))
					{
						lShellFolder = ShellFolder.VideosLibrary;
					}
					else if (pItemIdList.HasFolderId(ShellFolder.MusicLibrary))
					{
						lShellFolder = ShellFolder.MusicLibrary;
					}
					else if (pItemIdList.HasFolderId(ShellFolder.DocumentsLibrary))
					{
						lShellFolder = ShellFolder.DocumentsLibrary;
					}
					return lShellFolder;
				}
				if (ShellBrowser.HasFileExtension(pItemIdList.Path, ".ZIP"))
				{
					return "ZIP-FILE";
				}
				return lShellFolder;
			}
			return ShellFolder.Invalid;
		}
		internal ColumnProperties this[ItemIdList pItemIdList]
		{
			get
			{
				return this[GetKeyForItemIdList(pItemIdList)];
			}
		}
		internal bool Initialized
		{
			get
			{
				return
					m_ColumnPropertiesForSpecialFolderDict[m_Key].IsInitialized;
			}
			set
			{
				m_ColumnPropertiesForSpecialFolderDict[m_Key].IsInitialized = value;
			}
		}
		private Dictionary<object, ColumnProperties> m_ColumnPropertiesForSpecialFolderDict = new Dictionary<object, ColumnProperties>();
    }
    internal class ColumnProperties
    {
		private SHCOLUMNID m_SortColumnShellId;
		private bool m_Initialized;
		private int[] m_ColumnWidths;
		private SHCOLUMNID[] m_VisibleColumns;
		/// <summary>
		/// 289 is the last valid index of the 290-slot width array created in the constructor.
		/// </summary>
		private int m_MaxLocalColumnIndex = 289;

		public ColumnProperties(SHCOLUMNID pInitialSortColumn)
		{
			m_SortColumnShellId = pInitialSortColumn;
			IsInitialized = false;
			m_ColumnWidths = new int[290];
			// Every slot starts at the hidden-column width, so each column begins with that width
			// until another value is stored.
			for (int i = 0; i < m_ColumnWidths.Length; i++) m_ColumnWidths[i] = CysarenBaseShellListView.CysarenHiddenColumnWidth;
		}
		public SHCOLUMNID SortColumnShellId
		{
			get { return m_SortColumnShellId; }
			set { m_SortColumnShellId = value; }
		}
		public bool IsInitialized
		{
			get { return m_Initialized; }
			set { m_Initialized = value; }
		}
		public int MaxLocalColumnIndex
		{
			get
			{
				return m_MaxLocalColumnIndex;
			}
			set
			{
				m_MaxLocalColumnIndex = value;
			}
		}
		public int[] ColumnWidths { get { return m_ColumnWidths; } }
		public SHCOLUMNID[] VisibleColumns
		{
			get
			{
				return m_VisibleColumns;
			}
			set
			{
				m_VisibleColumns = value;
			}
		}
    }
}
