/*
 * Keeps a list view's column headers as RenneBexColumnHeader objects tied to shell columns, and
 * shows, adds, finds or removes them by list index, key, shell column id or shell index. Every
 * header entering through Add is wrapped if needed and, when its shell column id is invalid, given
 * a custom id from a counter. Show and RemoveAt work through the owning view held in
 * _visibilityChangeData: they invalidate its sort columns, read or write its per-folder column
 * width cache, keep item subitems in step and refresh the column menu in finally blocks. A
 * separate counter tracks visible columns; Show and AddHeader raise it, RemoveAt lowers it and
 * Clear resets it.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace RenneBex
{
    public class RenneBexColumnCollection : ListView.ColumnHeaderCollection, IRenneBexColumnCollection
    {

        /// <summary>
        /// Kept by hand: making an existing hidden header visible in Show, or calling Add directly,
        /// leaves it unchanged.
        /// </summary>
        private int _visibleColumnCnt;
        //member variables
        private int _idCnt = -1; //unique id generator 
        /// <summary>
        /// Holds only the owning list view; Show and RemoveAt reach the view through its Owner,
        /// which only the constructor sets.
        /// </summary>
        private LoadPreviewEventArgs.OwnerData _visibilityChangeData = new LoadPreviewEventArgs.OwnerData();


        public RenneBexColumnCollection(CysarenBaseShellListView owner) : base((ListView) owner)
        {
            _idCnt = 0;
            _visibilityChangeData.Owner = (IComparer) owner as CysarenBaseShellListView;
        }

        [Obsolete("Use Add(RenneBexColumnHeader) instead")]
        public override int Add(ColumnHeader pValue)
        {
            // Plain headers are wrapped so that every entry in the collection can be cast to
            // RenneBexColumnHeader by the indexers.
            if (pValue is RenneBexColumnHeader == false) {
                var h = new RenneBexColumnHeader(pValue);
                // The recursive call comes back into this method with a RenneBexColumnHeader, so
                // the id check and base.Add below run for the wrapper, not the original header.
                return Add((RenneBexColumnHeader) h);
            }
            // Headers without a valid shell column id get a custom id from _idCnt so that lookups
            // by SHCOLUMNID can tell them apart.
            if (((RenneBexColumnHeader) pValue).ShellColumnId.IsInvalid()) {
                var sh = (RenneBexColumnHeader) pValue;
                sh.ShellColumnId = SHCOLUMNID.CreateCustomColumnId(_idCnt++);
            }
            return base.Add(pValue);
        }

        public int Add(RenneBexColumnHeader pValue)
        {
            return Add((ColumnHeader) pValue);
        }

        public new RenneBexColumnHeader this[int pIndex] {
            get { return (RenneBexColumnHeader) base[pIndex]; }
        }

        public new RenneBexColumnHeader this[string pKey] {
            get { return (RenneBexColumnHeader) base[pKey]; }
        }

        public RenneBexColumnHeader this[SHCOLUMNID pShellColumnId] {
            get { return GetColumnBySHColumnID(pShellColumnId); }
        }

        public override void Clear()
        {
            // Resetting _idCnt once no headers remain lets custom ids restart at 0.
            base.Clear();
            _idCnt = 0;
            _visibleColumnCnt = 0;
        }

        public override void RemoveAt(int pIndex)
        {
            // Sort columns are invalidated before the range check, so an out-of-range index is
            // ignored but still triggers this.
            _visibilityChangeData.Owner.InvalidateSortColumns();
            if (pIndex < 0 || pIndex > Count - 1) {
                return;
            }
            ColumnHeader hr = this[pIndex];
            try {
                if (((RenneBexColumnHeader) hr).ShellIndex >= 0) {
                    // The current width is saved into the current folder's cached widths at the
                    // header's shell index, the slot Show reads when recreating the column; custom
                    // columns with a negative shell index are skipped.
                    _visibilityChangeData.Owner.m_SpecialFolderViewCache[_visibilityChangeData.Owner.ShellBrowser.FolderIdList].ColumnWidths[((RenneBexColumnHeader) hr).ShellIndex] = ((RenneBexColumnHeader) hr).Width;
                }
                _visibleColumnCnt -= 1;
                base.RemoveAt(pIndex);
                // Each item's subitem at the same position is dropped so subitems stay aligned
                // with the remaining columns.
                foreach (ShellListBaseItem x in _visibilityChangeData.Owner.Items) {
                    x.RemoveSubItem(pIndex);
                }
            } finally {
                // These run even if saving the width or removing the header throws.
                _visibilityChangeData.Owner.FinalizeColumnVisibilityChange();
                _visibilityChangeData.Owner.UpdateColumnMenuItems(((RenneBexColumnHeader) hr).ShellColumnId);
            }
        }

        /// <summary>
        /// Returns the existing header for the id after making it visible, or creates one from the
        /// shell browser at pPos (-1 picks a position), or null when the id is invalid or its shell
        /// index is out of range. The outer finally runs on every return after the invalid-id
        /// check, so autosizing and the menu refresh happen even when nothing is added.
        /// </summary>
        protected RenneBexColumnHeader Show(SHCOLUMNID pShellColumnId, int pPos)
        {
            if (pShellColumnId == SHCOLUMNID.ShellColumnInvalid)return null;
            object column = null;
            _visibilityChangeData.Owner.InvalidateSortColumns();
            _visibilityChangeData.Owner.IsUpdating = true;
            try {
                int i = -1;
                bool added = true;
                column = this[pShellColumnId];
                if (!(column is RenneBexColumnHeader)) {
                    i = _visibilityChangeData.Owner.ShellBrowser.GetIndexOfShColumnID(pShellColumnId);
                    if (i < 0 || i > 290) {
                        added = false;
                    }
                } else {
                    if (((RenneBexColumnHeader)column).Visible == false) {
                        ((RenneBexColumnHeader)column).Visible = true;
                    }
                    // An existing header is not counted again in _visibleColumnCnt.
                    added = false;
                }
                if (added == false)return (RenneBexColumnHeader)column;
                _visibilityChangeData.Owner.BeginUpdate();
                try {
                    int pPosRely = pPos;
                    int curIndex;
                    if (pPos == -1) {
                        //place the column behind the last shell column with a lower shell index
                        pPos = 0;
                        pPosRely = 0;
                        // Example: headers with shell indices 0, 2 and 5 and a new column of shell
                        // index 3; scanning from the end skips 5, stops at 2 in list position 1,
                        // giving pPos 2 and a display index one past that header's. With no match
                        // the column goes first.
                        for (curIndex = Count - 1; curIndex >= 0; curIndex--) {
                            if (!this[curIndex].IsCustomColumn() && this[curIndex].ShellIndex < i) {
                                pPos = curIndex + 1;
                                pPosRely = this[curIndex].DisplayIndex + 1;
                                break;
                            }
                        }
                    }
                    // Fixed-position headers are stepped over so the new column does not land in
                    // front of them; the loop stops at the last entry.
                    while (pPos < Count - 1 && this[pPos].FixedPosition) {
                        pPos++;
                    }
                    // The width comes from the folder's cached widths at shell index i, the same
                    // slot RemoveAt writes to.
                    column = new RenneBexColumnHeader();
                    ((RenneBexColumnHeader) column).SetShellColumn(_visibilityChangeData.Owner.ShellBrowser, i, _visibilityChangeData.Owner.m_SpecialFolderViewCache[_visibilityChangeData.Owner.ShellBrowser.FolderIdList].ColumnWidths[i]);
                    // A position at or past Count, as Add(SHCOLUMNID) passes, appends.
                    if (pPos < Count) {
                        Insert(pPos, (RenneBexColumnHeader) column);
                    } else {
                        Add((RenneBexColumnHeader) column);
                    }
                    // pPos is the collection index and pPosRely the on-screen order; they differ
                    // when headers were reordered on screen or the fixed-position loop moved pPos.
                    if (pPos != pPosRely) {
                        ((RenneBexColumnHeader) column).DisplayIndex = pPosRely;
                    }
                    _visibleColumnCnt += 1;
                    // Uses the header's final collection index so the owner fills subitems in the
                    // matching slot.
                    _visibilityChangeData.Owner.UpdateSubitemsAfterColumnGetsVisible(pShellColumnId, ((RenneBexColumnHeader) column).Index);
                } finally {
                    _visibilityChangeData.Owner.EndUpdate();
                }
            } finally {
                _visibilityChangeData.Owner.IsUpdating = false;
                _visibilityChangeData.Owner.DoAutoSizeColumn();
                _visibilityChangeData.Owner.UpdateColumnMenuItems(pShellColumnId);
            }
            // column is null here only when the shell index was out of range.
            if (column is RenneBexColumnHeader)return (RenneBexColumnHeader) column;
            return null;
        }

        public RenneBexColumnHeader Show(SHCOLUMNID pShellColumnId)
        {
            return Show(pShellColumnId, -1);
        }

        public RenneBexColumnHeader Add(SHCOLUMNID pShellColumnId)
        {
            return Show(pShellColumnId, this.Count);
        }

        public RenneBexColumnHeader AddHeader(int pShellIndex)
        {
            return AddHeader(-1, pShellIndex);
        }

        /// <summary>
        /// Adds a bare header without touching the owner's items, sort state or width cache; a
        /// negative or past-the-end position appends.
        /// </summary>
        public RenneBexColumnHeader AddHeader(int pPosition, int pShellIndex)
        {
            var column = new RenneBexColumnHeader();
            if (pPosition < 0) {
                Add(column);
            } else if (pPosition > Count - 1) {
                Add(column);
            } else {
                Insert(pPosition, (RenneBexColumnHeader) column);
            }
            column.ShellIndex = pShellIndex;
            _visibleColumnCnt += 1;
            column.FixedPosition = false;
            return (RenneBexColumnHeader) column;
        }

        public RenneBexColumnHeader AddHeader(SHCOLUMNID pShellColumnId)
        {
            return AddHeader(-1, pShellColumnId);
        }

        public RenneBexColumnHeader AddHeader(int pPosition, SHCOLUMNID pShellColumnId)
        {
            // Invalid ids are refused; no existing header with this id is looked up first, unlike
            // in Show.
            if (pShellColumnId == SHCOLUMNID.ShellColumnInvalid)return null;
            var column = new RenneBexColumnHeader();
            if (pPosition < 0) {
                Add(column);
            } else if (pPosition > Count - 1) {
                Add(column);
            } else {
                Insert(pPosition, (RenneBexColumnHeader) column);
            }
            ((RenneBexColumnHeader) column).ShellColumnId = pShellColumnId;
            _visibleColumnCnt += 1;
            ((RenneBexColumnHeader) column).FixedPosition = false;
            return (RenneBexColumnHeader) column;
        }

        /// <summary>
        /// Linear scan returning the first header with the given shell index; negative indices,
        /// which mark custom columns, return null at once.
        /// </summary>
        public RenneBexColumnHeader GetColumnByShellIndex(int pShellIndex)
        {
            if (pShellIndex < 0)return null;
            int i;
            for (i = 0; i <= Count - 1; i++) {
                if (this[i].ShellIndex == pShellIndex) {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// First match by id, or null; the SHCOLUMNID indexer and Show rely on the null to decide
        /// whether to create a header.
        /// </summary>
        public RenneBexColumnHeader GetColumnBySHColumnID(SHCOLUMNID pShellColumnId)
        {
            int i;
            for (i = 0; i <= Count - 1; i++) {
                if (this[i].ShellColumnId == pShellColumnId) {
                    return this[i];
                }
            }
            return null;
        }

        public bool HasCustomColumns()
        {
            int i;
            for (i = 0; i <= Count - 1; i++) {
                if (IsCustomColumn(i))return true;
            }
            return false;
        }

        public bool IsCustomColumn(int pIndex)
        {
            // Out-of-range positions count as not custom instead of throwing.
            if (pIndex < 0 || pIndex > Count - 1)return false;
            return this[pIndex].ShellIndex < 0;
        }

        public RenneBexColumnHeader Insert(int pIndex, SHCOLUMNID pShellColumnId)
        {
            return Show(pShellColumnId, pIndex);
        }

        public void Remove(RenneBexColumnHeader pHeader)
        {
            if (pHeader == null)return;
            // The name column is never removed through this method.
            if (pHeader.ShellColumnId == SHCOLUMNID.ShellColumnName)return;
            RemoveAt(pHeader.Index);
        }

        public void Remove(SHCOLUMNID pShellColumnId)
        {
            // An id with no header gives null from the indexer, which the overload above ignores.
            Remove(this[pShellColumnId]);
        }

        internal int VisibleCount {
            get { return _visibleColumnCnt; }
        }

        internal int MaxShellIndex {
            get {
                // Starting at 0 means an empty collection, or one holding only custom columns,
                // reports 0.
                int max = 0;
                foreach (RenneBexColumnHeader column in this) {
                    if (column.ShellIndex > max) {
                        max = column.ShellIndex;
                    }
                }
                return max;
            }
        }

    }


}
