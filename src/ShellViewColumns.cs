/*
 * Exposes the columns of a shell view as a list, backed by the native IColumnManager that is
 * queried from the view on first use. The list of ShellViewColumn entries is built lazily from the
 * manager and cached, and each edit (show, hide, insert, move, clear, replace) computes a new
 * ordered list of column IDs and pushes the whole list back to the view with SetColumns. A
 * read-only instance rejects every edit: the edit methods return false or do nothing, and the
 * indexer setter always throws. ChangeColumn and SetColumns drop cached state, so later reads
 * query the view again.
 */
namespace RenneBex 
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class ShellViewColumns :
        IList<ShellViewColumn>
    {
        #region Fields (4) 

        /// <summary>
        /// When true, every edit is refused, and the cached list is filled with all of the view's
        /// columns rather than only the visible ones.
        /// </summary>
        private bool _isReadOnly;
        private IShellViewProvider _shellView;
        private IColumnManager _columnManager;
        private List<ShellViewColumn> m_columnCollection;

        #endregion Fields 

        #region Constructors (1) 

        internal ShellViewColumns(IShellViewProvider pShellView, bool pIsReadOnly)
        {
            _shellView = pShellView;
            _isReadOnly = pIsReadOnly;
        }

        #endregion Constructors 

        #region Properties (5) 

        public int Count => _columnCollection.Count;

        public bool IsReadOnly => _isReadOnly;

        public ShellViewColumn this[int index]
        {
            get
            {
                return _columnCollection[index];
            }
            // Columns cannot be replaced by position; use Insert, Show or Hide.
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Built on first access and kept until _reset or SetColumns clears it; null means it must
        /// be rebuilt.
        /// </summary>
        private List<ShellViewColumn> _columnCollection
        {
            get
            {
                if (m_columnCollection == null)
                {
                    m_columnCollection = new List<ShellViewColumn>();
                    // The read-only flag is passed as pGetAll, so a read-only list holds every
                    // column and a writable list holds only the visible ones.
                    IList<SHCOLUMNID> array = GetColumnsInternal(_isReadOnly);
                    for (int i = 0; i < array.Count; ++i)
                    {
                        CM_COLUMNINFO? columnInfo =
                            GetColumnInfo(array[i], CM_MASK.CM_MASK_NAME);
                        // Columns whose info cannot be read, or whose name is empty, are left out,
                        // so Count can be smaller than the native column count.
                        if (columnInfo == null)
                        {
                            continue;
                        }

                        string name = columnInfo.Value.wszName;
                        if (string.IsNullOrEmpty(name))
                        {
                            continue;
                        }

                        m_columnCollection.Add(
                            new ShellViewColumn(this, array[i], name));
                    }
                    return m_columnCollection;
                }
                return m_columnCollection;
            }
        }

        private IColumnManager _columns
        {
            get
            {
                // The manager is obtained once and reused until _reset clears it; this stays null
                // if the view does not support IColumnManager.
                if (_columnManager == null)
                {
                    // new up the interface.
                    IntPtr nativeInterface = Marshal.GetIUnknownForObject(
                        _shellView.GetShellView());

                    IntPtr pListColumn = IntPtr.Zero;
                    Marshal.QueryInterface(nativeInterface,
                        ref ShellApi.IID_IColumnManager, out pListColumn);
                    // The raw IUnknown was needed only for the query, so its reference is released
                    // straight away.
                    Marshal.Release(nativeInterface);

                    if (pListColumn != IntPtr.Zero)
                    {
                        _columnManager =
                            (IColumnManager)Marshal.GetObjectForIUnknown(pListColumn);
                        // GetObjectForIUnknown holds its own reference to the object, so the
                        // pointer returned by QueryInterface is released here.
                        Marshal.Release(pListColumn);
                    }
                }

                return _columnManager;
            }
        }

        #endregion Properties 

        #region Methods (28) 

        // Public Methods (10) 

        public void Add(ShellViewColumn pColumn)
            => ChangeColumn(pColumn.ShellColumnId, Count);

        /// <summary>
        /// Appends by asking ChangeColumn to put the column at the end of the visible list; its
        /// success result is discarded.
        /// </summary>
        public void Add(SHCOLUMNID pShellColumnId)
            => ChangeColumn(pShellColumnId, Count);

        public void Clear()
        {
            if (_isReadOnly)
            {
                return;
            }
            // The cache is cleared even if the view rejects the empty column list.
            SetColumnsInternal(_columns, new List<SHCOLUMNID>());
            m_columnCollection?.Clear();
        }

        public bool Contains(SHCOLUMNID pShellColumnId)
        {
            foreach (ShellViewColumn shellColumn in _columnCollection)
            {
                if (shellColumn.ShellColumnId.Equals(pShellColumnId))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Contains(ShellViewColumn item)
            => _columnCollection.Contains(item);

        public void CopyTo(ShellViewColumn[] array, int arrayIndex)
            => _columnCollection.CopyTo(array, arrayIndex);

        public IEnumerator<ShellViewColumn> GetEnumerator()
            => _columnCollection.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => _columnCollection.GetEnumerator();

        public int IndexOf(ShellViewColumn item)
            => _columnCollection.IndexOf(item);

        public int IndexOf(SHCOLUMNID pShellColumnId)
        {
            for (int i = 0; i <= _columnCollection.Count - 1; ++i)
            {
                if (_columnCollection[i].ShellColumnId.Equals(pShellColumnId))
                {
                    return i;
                }
            }
            return -1;
        }

        // Protected Internal Methods (4) 

        protected internal int GetColumnWidth(SHCOLUMNID pShellColumnId)
        {
            // Returns 0 when the width cannot be read.
            int num = 0;
            CM_COLUMNINFO? columnInfo = GetColumnInfo
                (pShellColumnId, CM_MASK.CM_MASK_WIDTH);
            if (columnInfo != null)
            {
                num = columnInfo.Value.uWidth;
            }
            return num;
        }

        protected internal string GetColumnName(SHCOLUMNID pShellColumnId)
        {
            object name = null;
            CM_COLUMNINFO? columnInfo = GetColumnInfo
                (pShellColumnId, CM_MASK.CM_MASK_NAME);
            if (columnInfo != null)
            {
                name = columnInfo.Value.wszName;
            }
            // Returns null when the name cannot be read.
            return name as string;
        }

        protected internal void SetColumnName(
            SHCOLUMNID pShellColumnId, string pNewName)
        {
            // Builds the structure from scratch, so only the name is sent to the view.
            CM_COLUMNINFO pColumnInfo = default(CM_COLUMNINFO);
            pColumnInfo.cbSize =
                (uint)Marshal.SizeOf(default(CM_COLUMNINFO));
            pColumnInfo.dwMask = (uint)CM_MASK.CM_MASK_NAME;
            pColumnInfo.wszName = pNewName;

            _columns.SetColumnInfo(pShellColumnId, ref pColumnInfo);
        }

        protected internal void SetColumnWidth(
            SHCOLUMNID pShellColumnId, int pNewWidth)
        {
            CM_COLUMNINFO? columnInfo =
                GetColumnInfo(pShellColumnId, CM_MASK.CM_MASK_WIDTH);
            if (columnInfo == null)
            {
                return;
            }

            // Starts from the values just read, so cbSize and the width mask carry over and only
            // uWidth changes.
            CM_COLUMNINFO pColumnInfo = columnInfo.Value;
            pColumnInfo.uWidth = pNewWidth;

            _columns.SetColumnInfo(pShellColumnId, ref pColumnInfo);
        }

        // Public Methods (9) 

        public bool Hide(SHCOLUMNID pShellColumnId)
        {
            // Returns false when the list is read-only, when the column is not visible, or when
            // the view rejects the shortened list.
            if (_isReadOnly)
            {
                return false;
            }
            if (Contains(pShellColumnId))
            {
                object array = GetSHColumnIds();
                ((IList<SHCOLUMNID>)array).Remove(pShellColumnId);
                if (SetColumnsInternal(_columns,
                    (IList<SHCOLUMNID>)array))
                {
                    // The cache is changed only after the view accepts the new list, so the two
                    // stay in step.
                    return _columnCollection.Remove(
                        this[IndexOf(pShellColumnId)]);
                }
            }
            return false;
        }

        public void Insert(int index, ShellViewColumn item)
            => Insert(index, item.ShellColumnId);

        public void Insert(int index, SHCOLUMNID pShellColumnId)
            => ChangeColumn(pShellColumnId, index);

        public bool Remove(SHCOLUMNID pShellColumnId) => Hide(pShellColumnId);

        public bool Remove(ShellViewColumn item)
            => Remove(item.ShellColumnId);

        /// <summary>
        /// An out-of-range index throws from the indexer; otherwise the result of Hide is
        /// discarded.
        /// </summary>
        public void RemoveAt(int index) => Hide(this[index].ShellColumnId);

        /// <summary>
        /// An index of -1 tells ChangeColumn to place the column after the nearest earlier column
        /// that is already visible, keeping the view's own column order.
        /// </summary>
        public bool Show(SHCOLUMNID pShellColumnId) =>
            ChangeColumn(pShellColumnId, -1);

        public bool SetColumns(IList<SHCOLUMNID> pShellColumnIds)
        {
            if (_isReadOnly)
            {
                return false;
            }
            bool flag = SetColumnsInternal(_columns, pShellColumnIds);

            // refresh cache column info.
            m_columnCollection = null;
            // The cache is cleared whether or not the call succeeded, so the next read shows what
            // the view really holds.
            return flag;
        }

        public IList<SHCOLUMNID> GetSHColumnIds()
        {
            List<SHCOLUMNID> shColumnIds = new List<SHCOLUMNID>();
            foreach (ShellViewColumn shellColumn in _columnCollection)
            {
                shColumnIds.Add(shellColumn.ShellColumnId);
            }
            return shColumnIds;
        }

        // Internal Methods (4) 

        internal void _reset()
        {
            // Drops both caches, so the next access queries the shell view again.
            _columnManager = null;
            m_columnCollection = null;
        }

        internal IList<SHCOLUMNID> GetColumnsInternal(bool pGetAll)
        {
            uint pnNumColumns = 0;
            CM_ENUM_FLAGS pFlags = 0;
            pFlags = pGetAll ? CM_ENUM_FLAGS.CM_ENUM_ALL : CM_ENUM_FLAGS.CM_ENUM_VISIBLE;
            // The count is read first so that the array passed to GetColumns has the right size;
            // the HRESULTs of both calls are not checked.
            _columns.GetColumnCount(pFlags, out pnNumColumns);

            object rgclmnID = new SHCOLUMNID[pnNumColumns];
            _columns.GetColumns(pFlags, rgclmnID as SHCOLUMNID[],
                pnNumColumns);

            return new List<SHCOLUMNID>(rgclmnID as SHCOLUMNID[]);
        }

        internal CM_COLUMNINFO? GetColumnInfo(SHCOLUMNID pShellColumnId,
            CM_MASK pmask)
        {
            CM_COLUMNINFO pColumnInfo = new CM_COLUMNINFO ();
            pColumnInfo.cbSize = (uint)Marshal.SizeOf(pColumnInfo);
            pColumnInfo.dwMask = (uint)pmask;

            // The ID is copied into a local because the native call takes it by reference.
            SHCOLUMNID theColID = pShellColumnId;
            if (!ShellApi.Succeeded(_columns.GetColumnInfo(ref theColID,
                ref pColumnInfo)))
            {
                return null;
            }
            return pColumnInfo;
        }

        internal bool ChangeColumn(SHCOLUMNID pShellColumnId, int pIndex)
        {
            if (_isReadOnly)
            {
                return false;
            }

            // Resets the caches so the positions below are worked out from the view's current
            // state, not from stale data.
            _reset();
            object shColumnIds = GetColumnsInternal(true);
            // The full column list gives the view's own order, which is needed for placing a
            // column at index -1; an ID unknown to the view is refused.
            int allIndex = ((IList<SHCOLUMNID>)shColumnIds).IndexOf(pShellColumnId);
            if (allIndex == -1)
            {
                return false;
            }

            int insertIndex = pIndex;
            // Indices past the end are clamped to the end, so Add and Insert never throw for a
            // large index.
            if (insertIndex > _columnCollection.Count)
            {
                insertIndex = _columnCollection.Count;
            }
            else if (insertIndex == -1)
            {
                // place behind the nearest preceding visible column.
                insertIndex = 0;
                // Example: visible [A,B,C], all [A,X,B,Y,C]; showing Y gives allIndex 3, the loop
                // finds B at visible index 1, so insertIndex becomes 2 and the result is
                // [A,B,Y,C].
                for (int i = allIndex - 1; i >= 0; --i)
                {
                    int visibleIndex = IndexOf(((IList<SHCOLUMNID>)shColumnIds)[i]);
                    if (visibleIndex >= 0)
                    {
                        insertIndex = visibleIndex + 1;
                        break;
                    }
                }
            }

            // remove the old item if any.
            int cindex = IndexOf(pShellColumnId);
            if (cindex > -1)
            {
                // The column is already at the wanted place, so the view is not called.
                if (cindex == insertIndex)
                {
                    return true;
                }

                // adjust insert index to the correct value.
                if (insertIndex > cindex)
                {
                    // Removing the column first shifts later items left by one. Example: visible
                    // [A,B,C], Insert(3, A) clamps to 3, then becomes 2 here, and the result is
                    // [B,C,A].
                    insertIndex--;
                }

                // The cached entry is taken out here and put back below at its new position.
                _columnCollection.RemoveAt(cindex);
            }

            // add(insert) empty object.
            // SetColumnsInternal proc use (invisable) SHCOLUMNID property of column item only.
            _columnCollection.Insert(insertIndex, new ShellViewColumn (this, pShellColumnId,null));

            // set to view.
            return SetColumnsInternal (_columns , GetSHColumnIds());
        }

        // Private Methods (1) 

        private bool SetColumnsInternal(IColumnManager pColumnManager, IList<SHCOLUMNID> pShellColumnIds)
        {
            // The native call takes an array and a count, so the list is copied into an array of
            // matching size.
            object rgclmn = new SHCOLUMNID[pShellColumnIds.Count];
            pShellColumnIds.CopyTo(rgclmn as SHCOLUMNID[], 0);
            return ShellApi.Succeeded(
                pColumnManager.SetColumns(rgclmn as SHCOLUMNID[],
                (uint)pShellColumnIds.Count));
        }

        #endregion Methods 
    }
}
