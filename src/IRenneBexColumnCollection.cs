/*
 * Collection of column headers that can be reached by list position, by shell column id or by
 * shell column index. Columns are added, inserted, shown or removed either as header objects or by
 * id. The Windows Forms header overload is obsolete.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RenneBex
{
    public interface IRenneBexColumnCollection : ICollection
    {
        RenneBexColumnHeader Show(SHCOLUMNID pShellColumnId);
        RenneBexColumnHeader Add(SHCOLUMNID pShellColumnId);
        RenneBexColumnHeader Insert(int pIndex, SHCOLUMNID pShellColumnId);

        [Obsolete("Use Add(RenneBexColumnHeader instead")]
        int Add(System.Windows.Forms.ColumnHeader pHeader);
        int Add(RenneBexColumnHeader pHeader);
        void Remove(RenneBexColumnHeader pHeader);
        void Remove(SHCOLUMNID pShellColumnId);
        void Clear();

        RenneBexColumnHeader this[Int32 index] { get; }
        RenneBexColumnHeader this[SHCOLUMNID pShellColumnId] { get; }

        RenneBexColumnHeader GetColumnByShellIndex(int pShellIndex);
    }
}
