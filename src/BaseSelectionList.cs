using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// Implements base functionality related to maintaining selections.
    /// </summary>
    [Serializable]
    public abstract class BaseSelectionList : PathCollection
    {
        #region Member Variables

        /// <summary>
        /// Overall size of all the items in the list.
        /// </summary>
        protected long m_Size;

        /// <summary>
        /// Count of the overal number of files in the list.
        /// </summary>
        protected int m_FileCount;

        /// <summary>
        /// Count of the overal number of folders in the list.
        /// </summary>
        protected int m_FolderCount;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Create an instance.
        /// </summary>
        protected BaseSelectionList()
        {
            // Selections only accept paths that exist on disk.
            CheckIfExists = true;
        }

        ~BaseSelectionList()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Pending work items are only cancelled on explicit disposal; the finalizer path
                // skips this.
                AbortSizeCalculation();
            }

            base.Dispose(disposing);
        }
        #endregion Constructors

        #region Implementation

        /// <summary>
        /// Recalculate selection size and file count.
        /// </summary>
        /// <param name="p_Path">A selected file.</param>
        /// <param name="p_Subtract">Flag to indicate whether to subtract size and count from totals.</param>
        protected abstract void CalculateAndUpdateSize(string p_Path, bool p_Subtract);

        /// <summary>
        /// Determine if the specified path is selected.
        /// </summary>
        /// <param name="pPath">The path to test.</param>
        /// <param name="pIsSubItemOf">True if the path is a subitem of another selected item.</param>
        protected abstract CheckState PathSelected(string pPath, out bool pIsSubItemOf);

        /// <summary>
        /// Normalizes partially specified paths (if needed) to complete paths.
        /// </summary>
        /// <param name="p_Path">A partially or full specified path.</param>
        /// <returns>The full version of the path (just to be sure).</returns>
        protected abstract string CompletePathSelected(string p_Path);

        /// <summary>
        /// Adds the item at the specified path and updates the size and
        /// count of the selected items.
        /// </summary>
        /// <param name="p_Path">Full path to the item to add to the selected collection.</param>
        public abstract void AddPathToSelection(string p_Path);

        /// <summary>
        /// Removes the item at the specified path and updates the size and
        /// count of the selected items.
        /// </summary>
        /// <param name="p_Path">Full path to the item to remove from the selected collection.</param>
        public abstract void RemovePathFromSelection(string p_Path);

        /// <summary>
        /// Aborts the calculation of the selected file sizes.
        /// </summary>
        [Description("Aborts the calculation of the selected files size.")]
        protected void AbortSizeCalculation()
        {
            // Work items are queued under this instance's hash code as their tag, so only this
            // list's pending size calculations are stopped; the totals are then reset so partial
            // results are not kept.
            WorkerThreadPool.Instance.TerminateWorkItemsForTag(this.GetHashCode());

            // Adding the negated current value zeroes the field through Interlocked, so the write
            // is atomic with respect to worker threads that add to the same field; a value added
            // between the read and the add survives.
            Interlocked.Add(ref m_FileCount, -m_FileCount);
            Interlocked.Add(ref m_FolderCount, -m_FolderCount);
            Interlocked.Add(ref m_Size, -m_Size);
        }

        /// <summary>
        /// Get the file or folder path for the item at the specified index.
        /// </summary>
        /// <param name="pIndex">The index of the item to return the path for.</param>
        /// <returns>The file or folder path for the item.</returns>
        protected string GetListItem(int pIndex)
        {
            // Items are stored untyped by the base collection and converted back to their string
            // path here.
            return BaseGet(pIndex).ToString();
        }

        public override void Clear()
        {
            // Totals are zeroed before the items are removed, so counts never describe items no
            // longer in the list once Clear returns.
            Interlocked.Add(ref m_FileCount, -m_FileCount);
            Interlocked.Add(ref m_FolderCount, -m_FolderCount);
            Interlocked.Add(ref m_Size, -m_Size);

            base.Clear();
        }

        #endregion Implementation

        #region Properties

        /// <summary>
        /// Get the total size of the selected items.
        /// </summary>
        [Description( "Get the total size of the selected items." )]
        public long Size
        {
            get { return m_Size; }
            protected set { m_Size = value; }
        }

        /// <summary>
        /// Get the total number of selected files.
        /// </summary>
        [Description("Get the total number of selected files.")]
        public int FileCount
        {
            get { return m_FileCount; }
            protected set { m_FileCount = value; }
        }

        /// <summary>
        /// Get the total number of selected folders.
        /// </summary>
        [Description("Get the total number of selected folders.")]
        public int FolderCount
        {
            get { return m_FolderCount; }
            protected set { m_FolderCount = value; }
        }

        bool m_CalculateFiles = true;
        /// <summary>
        /// Controls whether the size and count of the selected files is calculated.
        /// </summary>
        [Description("Controls whether the size and count of the selected files is calculated.")]
        public bool CalculateSelectedFiles
        {
            get { return m_CalculateFiles; }
            set
            {
                // Setting the same value again does nothing, so totals are not reset or
                // recalculated needlessly.
                if (value == m_CalculateFiles)
                {
                    return;
                }

                m_CalculateFiles = value;
                // Only size and file count are reset here; the folder count is left unchanged when
                // size counting is switched on or off.
                Interlocked.Add(ref m_Size, -m_Size);
                Interlocked.Add(ref m_FileCount, -m_FileCount);

                //recalculate
                if (!m_CalculateFiles)
                {
                    // When counting is turned off, totals stay at zero until it is turned back on.
                    return;
                }

                //recalculte all the files
                foreach (string item in this)
                {
                    // Every item is re-added with p_Subtract false, which relies on the totals
                    // having just been zeroed; skipping the reset would double count.
                    CalculateAndUpdateSize(item, false);
                }

            }
        }

        #endregion Properties

    }//eof class

}//eof namespace
