/*
 * Maintains a selection of file-system paths, where a file is stored as its own path and a whole
 * folder as the folder path plus a separator and '*', and answers whether a given path is checked,
 * grayed or unchecked. Adding a path resolves folder links and formats the path, replaces any
 * entries below it, then climbs the tree and collapses a folder into one entry once every child is
 * selected. Removing a path that is selected only through an ancestor splits that ancestor into
 * entries for the remaining siblings. Size, file and folder totals live in inherited fields, with
 * folder sizes added on a callback and tracked by a counter of pending calculations. BeginUpdate
 * and EndUpdate nest: SelectionChanged fires when the outermost EndUpdate runs, and
 * CompletedSizeCalculation fires once no calculation is pending and no add or remove is in
 * progress.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Threading;

using RenneBex.IO;

#endregion

#pragma warning disable 1574,1591

namespace RenneBex
{
    /// <summary>
    /// Entries are kept in formatted form, so lookups through Contains and IndexOf only match a
    /// path after it has gone through FormatSelectionPath (a folder becomes "C:\Data\*", a file
    /// stays "C:\Data\a.txt").
    /// </summary>
    [Serializable]
    public class PathSelectionList : BaseSelectionList, IEnumerable<string>, IEnumerable
    {
        #region Globals

        /// <summary>
        /// Number of size calculations still running. CalculateAndUpdateSize increments it, and it
        /// is decremented either at the end of the file branch or in GetFolderSizeCallback; the
        /// completion event is raised only when it is back at zero.
        /// </summary>
        private int m_CountOfBackroundThreads = 0;

        /// <summary>
        /// When true, a path recognised by IsLinkedPath is replaced by its link target before it is
        /// checked, added or removed; when false, such paths are ignored.
        /// </summary>
        private bool m_UsedLinkTargetReplacement = true;

        /// <summary>
        /// True while an add or remove is in progress, which holds back CompletedSizeCalculation.
        /// It is volatile because size callbacks read it outside the calling thread.
        /// </summary>
        private volatile bool m_UpdateList = true;

        #endregion

        #region Overrides

        #region Static protected methods

        /// <summary>
        /// Brings a path into the stored entry form and reports whether it names an existing file
        /// or folder. The ref argument is changed even when false is returned: "C:\Gone*" comes
        /// back as "C:\Gone". An existing folder "C:\Data*" or "C:\Data" becomes "C:\Data\*".
        /// </summary>
        protected static bool FormatSelectionPath(ref string p_Path)
        {
            if (string.IsNullOrEmpty(p_Path))
            {
                throw new ArgumentNullException("p_Path");
            }
            // "." and ".." are rejected without touching the disk.
            if (p_Path == ".")
            {
                return false;
            }
            if (p_Path == "..")
            {
                return false;
            }

            // Strips the trailing '*' first, so the existence checks below run on the real path.
            p_Path = p_Path.TrimEnd('*');

            if (File.Exists(p_Path))
            {
                return true;
            }

            bool rv = Directory.Exists(p_Path);

            // Only folders get the "\*" suffix; files keep their plain path.
            if (rv)
            {
                p_Path = Path.Combine(p_Path, "*");
            }

            return rv;
        }

        #endregion

        /// <summary>
        /// A path counts as fully selected when it is listed itself, or when its parent folder
        /// entry is found through the recursive parent lookup.
        /// </summary>
        protected bool IsItemFullSelected(
            string p_Path)
        {
            string directoryPath;

            if (string.IsNullOrEmpty(p_Path))
            {
                throw new ArgumentNullException("p_Path");
            }
            if (Contains(p_Path))
            {
                return true;
            }

            // A plain path moves to "parent\*", so a file or folder counts as selected when an
            // ancestor folder entry exists.
            if (!p_Path.EndsWith("*", StringComparison.Ordinal))
            {
                if (PathCollection.IsUNCPath(p_Path))
                {
                    directoryPath = p_Path.TrimEnd('*').TrimEnd(Path.DirectorySeparatorChar);
                }
                else
                {
                    directoryPath = p_Path.TrimEnd(Path.DirectorySeparatorChar);
                }

                if (!string.IsNullOrEmpty(directoryPath))
                {
                    // When no parent is left (a root), the walk stops here and false is returned
                    // at the end.
                    directoryPath = PathCollection.GetParentPathFromPath(directoryPath);

                    if (!string.IsNullOrEmpty(directoryPath))
                    {
                        directoryPath = Path.Combine(directoryPath, "*");

                        // The SamePath guard stops the recursion when the parent entry would be
                        // the path itself.
                        if (!PathCollection.SamePath(directoryPath, p_Path))
                        {
                            if (IsItemFullSelected(directoryPath))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            else
            {
                // For a star entry, recursion continues only when parent plus "*" gives back the
                // same path. It then retries with the star removed, so the plain branch above
                // checks the next ancestor: "C:\A\B\*" leads to "C:\A\B\", and from there to
                // "C:\A\*".
                directoryPath = Path.Combine(PathCollection.GetParentPathFromPath(p_Path), "*");

                if (PathCollection.SamePath(directoryPath, p_Path))
                {
                    if (IsItemFullSelected(directoryPath.TrimEnd('*')))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Turns the stored entries into a tri-state answer. The path is Checked when it is listed
        /// itself (flag false) or when it is covered by an ancestor folder entry (flag true). It is
        /// Grayed when some entry lies below it, and UnChecked otherwise; None is never returned
        /// from here.
        /// </summary>
        protected CheckState GetCheckState(
            string p_Path, 
            ref bool bIsSubItemOf)
        {
            CheckState OutState = CheckState.None;

            if (string.IsNullOrEmpty(p_Path))
            {
                throw new ArgumentNullException("p_Path");
            }

            // The loop body always returns on its first pass.
            while (true)
            {
                // Cleared first, so the caller sees true only from the ancestor case below.
                bIsSubItemOf = false;

                if (Contains(p_Path))
                {
                    return CheckState.Checked;
                }

                // Reaching this point means the path is not listed itself, so a true result here
                // can only come from an ancestor entry.
                if (IsItemFullSelected(p_Path))
                {
                    bIsSubItemOf = true;
                    return CheckState.Checked;
                }


                // This is a full scan of all entries. For "C:\A\*" with an entry "C:\A\B\x.txt"
                // present, the result is Grayed.
                IEnumerator iter = this.GetEnumerator();

                try
                {
                    while (iter.MoveNext())
                    {
                        string pathSVA = (string)iter.Current;

                        if (PathCollection.IsSubPathOf(p_Path, pathSVA))
                        {
                            OutState = CheckState.Grayed;
                        }
                    }
                }
                finally
                {
                    IDisposable disposer = iter as IDisposable;

                    if (disposer != null)
                    {
                        disposer.Dispose();
                    }
                }

                if (OutState != CheckState.Grayed)
                {
                    return CheckState.UnChecked;
                }
                return OutState;
            }
        }

        /// <summary>
        /// Removes every entry lying below the given folder. The '*' is trimmed so "C:\A\*" matches
        /// entries such as "C:\A\B\*". DeleteEntry also subtracts the sizes of removed entries.
        /// </summary>
        protected void RemoveSubFolders(string p_Path)
        {
            if (string.IsNullOrEmpty(p_Path))
            {
                return;
            }

            p_Path = p_Path.TrimEnd('*');

            // Walks backwards so that deleting entry j does not shift entries that have not been
            // visited yet.
            for (int j = this.Count-1; j >= 0; j--)
            {
                string pathCompareStr = this[j];

                if (PathCollection.IsSubPathOf(p_Path, pathCompareStr))
                {
                    DeleteEntry(j);
                }
            }
        }

        /// <summary>
        /// Adds a path's size and counts to the totals, or subtracts them when p_Subtract is true.
        /// A file is handled immediately; a folder is summed through GetFolderSize, and the result
        /// arrives on GetFolderSizeCallback.
        /// </summary>
        protected override void CalculateAndUpdateSize(
            string p_Path,
            bool p_Subtract)
        {
            if (string.IsNullOrEmpty(p_Path))
            {
                throw new ArgumentNullException("p_Path");
            }

            // Returns before the counter is touched, so disabled calculation leaves
            // m_CountOfBackroundThreads balanced.
            if (!CalculateSelectedFiles)
            {
                return;
            }

            System.Threading.Interlocked.Increment(ref m_CountOfBackroundThreads);

            // For a folder, the counter is decremented later in the callback, not here; p_Subtract
            // travels as the callback state.
            if (p_Path.EndsWith("*", StringComparison.Ordinal) || Directory.Exists(p_Path))
            {
                PathCollection.GetFolderSize(p_Path.TrimEnd('*'), new PathCollection.GetFolderSizeCallbackDelegate(GetFolderSizeCallback), p_Subtract, this.GetHashCode());
                return;
            }
            // The file branch changes the file count by one and adds or subtracts the size of that
            // single file.
            if (p_Subtract)
            {
                System.Threading.Interlocked.Decrement(ref m_FileCount);
                Size -= File.GetSize(p_Path);
            }
            else
            {
                System.Threading.Interlocked.Increment(ref m_FileCount);
                Size += File.GetSize(p_Path);
            }

            System.Threading.Interlocked.Decrement(ref m_CountOfBackroundThreads);

            OnCompletedSizeCalculation();
        }

        /// <summary>
        /// Applies the folder totals to the running sums. The boxed p_State is the p_Subtract flag
        /// passed by CalculateAndUpdateSize. For example, a removed folder reporting 4096 bytes and
        /// 3 files lowers m_Size by 4096 and m_FileCount by 3.
        /// </summary>
        protected void GetFolderSizeCallback(
            string p_Path,
            long p_Size,
            int p_FileCount,
            int p_FolderCount,
            object p_State)
        {
            if ((bool)p_State)
            {
                System.Threading.Interlocked.Add(ref m_Size, -p_Size);
                System.Threading.Interlocked.Add(ref m_FileCount, -p_FileCount);
                System.Threading.Interlocked.Add(ref m_FolderCount, -p_FolderCount);
            }
            else
            {
                System.Threading.Interlocked.Add(ref m_Size, p_Size);
                System.Threading.Interlocked.Add(ref m_FileCount, p_FileCount);
                System.Threading.Interlocked.Add(ref m_FolderCount, p_FolderCount);
            }

            // This decrement closes the increment made in CalculateAndUpdateSize, and the
            // completion event may follow.
            System.Threading.Interlocked.Decrement(ref m_CountOfBackroundThreads);

            OnCompletedSizeCalculation();
        }

        /// <summary>
        /// Raises CompletedSizeCalculation only when no calculation is pending and m_UpdateList has
        /// been cleared by the outermost add or remove. A calculation that finishes while an
        /// operation is still running raises nothing.
        /// </summary>
        protected void OnCompletedSizeCalculation()
        {
            if (Object.Equals(m_CountOfBackroundThreads, 0))
            {
                if (!m_UpdateList)
                {
                    if (CompletedSizeCalculation != null)
                    {
                        CompletedSizeCalculation(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Replaces a selected folder with explicit entries for its children, leaving out
        /// p_ExcludeFolder, and repeats this upward while the parent is Checked. Example: with
        /// "C:\A\*" selected and "C:\A\B\c.txt" being removed, B's other children and then A's
        /// children other than B are added. The result is "C:\A", the highest folder that was
        /// split.
        /// </summary>
        protected string AddAllExclude(
            string p_Path,
            string p_ExcludeFolder)
        {
            // p_Path is split into its children, so it no longer counts as a selected folder.
            if (CalculateSelectedFiles)
            {
                System.Threading.Interlocked.Decrement(ref m_FolderCount);
            }
            // Subfolders are added as "sub\*" folder entries, files as plain paths. AddPath is
            // used here, so the totals are not changed.
            string[] subdirectories = Directory.GetDirectories(p_Path);
            for (int j = 0; j < subdirectories.Length; j++)
            {
                string localPath = subdirectories[j];

                if (PathCollection.SamePath(localPath, p_ExcludeFolder))
                {
                    continue;
                }
                this.AddPath(PathCollection.IncludeTrailingPathDelimiter(localPath) + '*');
            }

            string[] files = Directory.GetFiles(p_Path);
            for (int j = 0; j < files.Length; j++)
            {
                string localPath = files[j];

                if (PathCollection.SamePath(localPath, p_ExcludeFolder))
                {
                    continue;
                }
                this.AddPath(localPath);
            }
            // If the parent is also selected, it is split the same way, this time leaving out
            // p_Path.
            if (this.IsPathSelected(PathCollection.GetParentPathFromPath(p_Path)) == CheckState.Checked)
            {
                return AddAllExclude(PathCollection.GetParentPathFromPath(p_Path), p_Path);
            }
            return p_Path;
        }

        /// <summary>
        /// Tells whether a path is wholly covered by entries: it is listed itself, it is listed as
        /// a folder entry, or it is a folder whose children are all covered, checked recursively.
        /// An unlisted file, an empty folder, or any system error while listing entries gives
        /// false.
        /// </summary>
        protected bool CompleteChildPathSelected(
            string sFQPath)
        {
            if (string.IsNullOrEmpty(sFQPath))
            {
                return false;
            }

            sFQPath = PathCollection.ExcludeTrailingPathDelimiter(sFQPath);

            // The trailing delimiter was removed above, so both the plain form and the "\*" folder
            // form can be looked up.
            if (!Contains(sFQPath))
            {
                if (Contains(sFQPath + Path.DirectorySeparatorChar + '*'))
                {
                    return true;
                }
                else
                {
                    if (File.Exists(sFQPath))
                    {
                        return false;
                    }

                    try
                    {
                        string[] itemEnumerator = Directory.GetFileSystemEntries(sFQPath);

                        if (itemEnumerator.Length != 0)
                        {
                            for (int i1 = 0; i1 < itemEnumerator.Length; i1++)
                            {
                                if (!CompleteChildPathSelected(itemEnumerator[i1]))
                                {
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            // An empty folder that is not itself listed does not count as
                            // complete.
                            return false;
                        }
                    }
                    catch (System.SystemException)
                    {
                        // Missing, inaccessible or invalid folders are treated as not selected,
                        // and no exception reaches the caller.
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Shared lookup for the public check methods. Empty or non-existent paths give None. A
        /// link path is replaced by its target, or gives None when link replacement is off. The
        /// path is then formatted and passed to GetCheckState.
        /// </summary>
        protected override CheckState PathSelected(
            string pPath,
            out bool pIsSubItemOf)
        {
            pIsSubItemOf = false;

            if (string.IsNullOrEmpty(pPath))
            {
                return CheckState.None;
            }

            if (!PathCollection.FileOrFolderExists(pPath))
            {
                return CheckState.None;
            }

            if (IsLinkedPath(pPath))
            {
                if (m_UsedLinkTargetReplacement)
                {
                    pPath = ShellApi.GetLinkTarget(pPath);
                }
                else
                {
                    return CheckState.None;
                }
            }

            if (string.IsNullOrEmpty(pPath))
            {
                return CheckState.None;
            }

            // The return value is not needed: the path is known to exist, and only the formatted
            // form matters for the lookup.
            FormatSelectionPath(ref pPath);

            return GetCheckState(pPath, ref pIsSubItemOf);
        }

        [Description("Returns the CheckState for the passed path.")]
        public CheckState IsPathSelected(
            string aPath)
        {
            bool isSubItemOf = false;

            return PathSelected(aPath, out isSubItemOf);
        }


        /// <summary>
        /// Maps shell items to a check state. Desktop and the drives folder are Grayed when any
        /// drive-letter entry exists, the network folder when any UNC entry exists, and other items
        /// are looked up by their file-system path. A null list or an item without a path gives
        /// None.
        /// </summary>
        internal CheckState IsItemIdSelected(
            ItemIdList listItemIdList)
        {
            if (listItemIdList == null)
            {
                return CheckState.None;
            }

            ShellFolder specialFolder = listItemIdList.SpecialFolder;

            if (specialFolder == ShellFolder.Desktop)
            {
                if (IsLocalPathSelected)
                {
                    return CheckState.Grayed;
                }
                else
                {
                    return CheckState.None;
                }
            }

            switch (specialFolder)
            {
                case ShellFolder.Drives:
                    if (IsLocalPathSelected)
                    {
                        return CheckState.Grayed;
                    }
                    else
                    {
                        return CheckState.None;
                    }
                case ShellFolder.Network:
                    if (IsUNCPathSelected)
                    {
                        return CheckState.Grayed;
                    }
                    else
                    {
                        return CheckState.None;
                    }
            }

            string pPath = listItemIdList.Path;
            bool pIsSubItemOf;

            if (!string.IsNullOrEmpty(pPath))
            {
                return PathSelected(pPath, out pIsSubItemOf);
            }

            return CheckState.None;
        }

        #region ShellLink handling

        /// <summary>
        /// A folder counts as a link when it contains a file named "target.lnk". For "C:\L\*" the
        /// check is "C:\L\target.lnk", and for "C:\L" a delimiter is added first. A plain file path
        /// ends up checking a name below the file, so it normally gives false.
        /// </summary>
        protected static bool IsLinkedPath(
            string sFQPath)
        {
            string linkInfoPath;

            if (string.IsNullOrEmpty(sFQPath))
            {
                throw new ArgumentNullException("sFQPath");
            }

            if (sFQPath.Length <= 0)
            {
                return false;
            }
            if (sFQPath.EndsWith("*", StringComparison.Ordinal))
            {
                linkInfoPath = sFQPath.Substring(0, sFQPath.Length - 1);
            }
            else
            {
                linkInfoPath = PathCollection.IncludeTrailingPathDelimiter(sFQPath);
            }

            return File.Exists(linkInfoPath + "target.lnk");
        }

        #endregion

        /// <summary>
        /// Rewrites entries after a rename by ordinal, case-sensitive prefix matching. An exact
        /// match becomes the new path, and an entry below it keeps its tail: with "C:\A" renamed to
        /// "C:\B", "C:\A\x.txt" becomes "C:\B\x.txt".
        /// </summary>
        public override void PathWasRenamed(
            string pOldPath,
            string pNewPath)
        {
            string item;

            List<string> requeueList = new List<string>();

            for (int i = 0; i < this.Count; i++)
            {
                item = this[i];

                if (item.Equals(pOldPath))
                {
                    BaseRemoveAt(i);
                    // Stepping back keeps i on the entry that moved into the removed slot.
                    i--;
                    requeueList.Add(pNewPath);
                    continue;
                }
                if (item.StartsWith(pOldPath + "\\", StringComparison.Ordinal))
                {
                    item = pNewPath + item.Substring(pOldPath.Length);
                    BaseRemoveAt(i);
                    i--;
                    requeueList.Add(item);
                }
            }

            // New paths are added only after the scan, so rewritten entries are not visited again.
            foreach (string str2 in requeueList)
            {
                this.AddPath(str2);
            }
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Starts a batch. Calls nest, and SelectionChanged is held back until the matching
        /// EndUpdate calls bring the counter to zero.
        /// </summary>
        public void BeginUpdate()
        {
            System.Threading.Interlocked.Increment(ref m_UpdateCounter);
        }

        public static CheckState BoolToSelectionState(
            bool p_Value)
        {
            if (p_Value)
            {
                return CheckState.Checked;
            }
            else
            {
                return CheckState.UnChecked;
            }
        }

        /// <summary>
        /// Ends a batch. With two BeginUpdate calls, the first EndUpdate leaves 1 and returns, and
        /// the second reaches 0 and raises SelectionChanged. An unmatched call drops to -1, is
        /// reset to 0 and still raises the event.
        /// </summary>
        public void EndUpdate()
        {
            int temp_Counter = System.Threading.Interlocked.Decrement(ref m_UpdateCounter);
            if (temp_Counter < 0)
            {
                m_UpdateCounter = 0;
            }
            else
            {
                if (m_UpdateCounter != 0)
                {
                    return;
                }
            }
            this.OnSelectionChanged();
        }

        [Description("Adds a path to the list of selected paths.")]
        public override void AddPathToSelection(
            string p_Path)
        {
            AddPathToSelection(p_Path, false);
        }

        /// <summary>
        /// Adds a path and then tries to collapse upward. parent_solved is true only on the inner
        /// call made for a completed parent, so the outermost call alone clears m_UpdateList.
        /// </summary>
        private void AddPathToSelection(
            string p_Path,
            bool parent_solved)
        {
            CheckState cs;
            bool bIsSubItemOf;

            if (string.IsNullOrEmpty(p_Path))
            {
                return;
            }

            this.BeginUpdate();
            // Set before any size calculation starts, so callbacks that arrive during the add do
            // not raise CompletedSizeCalculation early.
            m_UpdateList = true;
            try
            {
                while (true)
                {
                    if (IsLinkedPath(p_Path))
                    {
                        if (m_UsedLinkTargetReplacement)
                        {
                            p_Path = ShellApi.GetLinkTarget(p_Path);
                        }
                        else
                        {
                            return;
                        }
                    }

                    // Non-existent paths, "." and ".." end the call without any change.
                    if (!FormatSelectionPath(ref p_Path))
                    {
                        return;
                    }

                    cs = PathSelected(p_Path, out bIsSubItemOf);

                    // The path is already covered, directly or by an ancestor, so nothing is added
                    // and the totals do not change.
                    if ((cs == CheckState.Checked))
                    {
                        break;
                    }
                    // Entries below the new folder are removed first, and their sizes subtracted,
                    // so the folder total added next does not count them twice.
                    if (cs == CheckState.Grayed)
                    {
                        RemoveSubFolders(p_Path);
                    }

                    this.CalculateAndUpdateSize(p_Path, false);
                    this.AddPath(p_Path);

                    if (this.IsItemFullSelected(p_Path))
                    {
                        string solveParentPath;
                        try
                        {
                            if (string.IsNullOrEmpty(p_Path))
                            {
                                break;
                            }
                            // Finds the highest folder whose whole content is now selected.
                            // Example: if "C:\A" holds only x.txt and y.txt and x.txt is already
                            // listed, adding y.txt gives back "C:\A".
                            solveParentPath = CompletePathSelected(
                                PathCollection.ExcludeTrailingPathDelimiter(p_Path.TrimEnd('*')));
                        }
                        catch (ArgumentNullException argNullEx)
                        {
                            // CompletePathSelectedExclude throws with the name "Folder" when there
                            // is no parent folder, as for a root for which Path.GetDirectoryName
                            // returns null. That case ends the add quietly; any other
                            // ArgumentNullException is rethrown.
                            if (!argNullEx.Message.Contains("Folder"))
                            {
                                throw new ArgumentNullException(argNullEx.Message, argNullEx);
                            }
                            return;
                        }

                        if (PathCollection.SamePath(solveParentPath, p_Path))
                        {
                            break;
                        }
                        else
                        {
                            // Adding the completed parent finds it Grayed, which replaces the
                            // child entries with one folder entry and may climb further.
                            this.AddPathToSelection(solveParentPath, true);
                            break;
                        }
                    }
                    break;
                }
            }
            finally
            {
                // Cleared before EndUpdate, so pending size results can raise
                // CompletedSizeCalculation once their counter reaches zero.
                if (!parent_solved)
                {
                    m_UpdateList = false;
                }
                this.EndUpdate();
            }
        }


        protected void DeleteEntry(int pIndex)
        {
            DeleteEntry(pIndex, true);
        }

        /// <summary>
        /// Removes one entry by index. The stored key is read before Delete, because the size
        /// subtraction needs the path. pCalculateSizeAndCount is false when the size has already
        /// been accounted for elsewhere.
        /// </summary>
        protected void DeleteEntry(
            int pIndex,
            bool pCalculateSizeAndCount)
        {
            string sPath = BaseGetKey(pIndex);

            if (CalculateSelectedFiles)
            {
                if (pCalculateSizeAndCount)
                {
                    CalculateAndUpdateSize(sPath, true);
                }
            }

            Delete(pIndex);
        }

        [Description("Remove item from selection list via full qualified path.")]
        public override void RemovePathFromSelection(
            string pPath)
        {
            RemovePathFromSelection(pPath, false);
        }

        /// <summary>
        /// Removes a path from the selection. A Grayed path also loses every entry below it. A path
        /// covered only by a selected ancestor is cut out by splitting that ancestor. None means
        /// the path no longer exists on disk: its entry is still deleted, but the totals are not
        /// changed.
        /// </summary>
        private void RemovePathFromSelection(
            string pPath, 
            bool parent_solved)
        {
            string fqPath;
            string parentPath = null;
            bool bIsSubItemOf;

            CheckState cs;
            int pathIndexFound;

            this.BeginUpdate();
            try
            {
                // Thrown inside the try, so the finally block still runs the matching EndUpdate.
                if (string.IsNullOrEmpty(pPath))
                {
                    throw new ArgumentNullException("pPath");
                }

                fqPath = pPath;

                if (IsLinkedPath(fqPath))
                {
                    if (m_UsedLinkTargetReplacement)
                    {
                        fqPath = ShellApi.GetLinkTarget(fqPath);
                    }
                    else
                    {
                        return;
                    }
                }

                cs = PathSelected(fqPath, out bIsSubItemOf);

                // A path that is not selected leaves the list unchanged.
                if (cs == CheckState.UnChecked)
                {
                    return;
                }

                if (cs == CheckState.Checked || cs == CheckState.None)
                {
                    // Star entries need GetParentPathFromPath, because Path.GetDirectoryName would
                    // return the folder itself for "C:\A\*".
                    if (pPath.EndsWith("*", StringComparison.Ordinal))
                    {
                        parentPath = PathCollection.GetParentPathFromPath(pPath);
                    }
                    else
                    {
                        parentPath = Path.GetDirectoryName(pPath);
                    }

                    // This handles a path that is selected only through a selected parent. The
                    // parent entry is replaced by explicit entries for all its siblings except
                    // this path; the siblings stay in the totals, only this path's size is taken
                    // off.
                    if (IsPathSelected(parentPath) == CheckState.Checked
                        && String.Compare(pPath, parentPath, StringComparison.OrdinalIgnoreCase) != 0
                        && bIsSubItemOf)
                    {
                        // The ancestor is split into sibling entries without changing the totals,
                        // only the removed path's size is subtracted, and the split folder's own
                        // entry is then deleted with size calculation off.
                        parentPath = AddAllExclude(PathCollection.GetParentPathFromPath(pPath), pPath);
                        CalculateAndUpdateSize(pPath, true);

                        FormatSelectionPath(ref parentPath);
                        pathIndexFound = IndexOf(parentPath);

                        if (pathIndexFound >= 0)
                        {
                            DeleteEntry(pathIndexFound, false);
                        }
                    }
                }

                FormatSelectionPath(ref fqPath);
                pathIndexFound = IndexOf(fqPath);

                if (pathIndexFound >= 0)
                {
                    // A missing path (None) cannot be sized, so its entry is deleted without
                    // touching the totals.
                    DeleteEntry(pathIndexFound, (cs != CheckState.None));
                }

                if (cs == CheckState.Grayed)
                {
                    RemoveSubFolders(fqPath);
                }
            }
            finally
            {
                this.EndUpdate();
                if (!parent_solved)
                {
                    m_UpdateList = false;
                }
            }
        }

        /// <summary>
        /// Splits a path into its containing folder and the child to leave out, then asks how far
        /// up the selection is complete. Example: "C:\A\y.txt" becomes folder "C:\A" and child
        /// "C:\A\y.txt".
        /// </summary>
        protected override string CompletePathSelected(
            string p_Path)
        {
            if (string.IsNullOrEmpty(p_Path))
            {
                throw new ArgumentNullException("p_Path");
            }

            string sFolder = Path.GetDirectoryName(p_Path);
            string sExFolder = p_Path.TrimEnd(Path.DirectorySeparatorChar).TrimEnd('*');

            return CompletePathSelectedExclude(sFolder, sExFolder);
        }

        /// <summary>
        /// Climbs from pFolder while every child other than pExFolder is covered, and returns the
        /// highest folder reached. The first incomplete sibling stops the climb and returns
        /// pExFolder, so when nothing completes, the caller gets its own path back. A root with no
        /// parent, or a folder that no longer exists, is returned with a trailing delimiter.
        /// </summary>
        protected string CompletePathSelectedExclude(
            string pFolder,
            string pExFolder)
        {

            bool result;

            if (string.IsNullOrEmpty(pFolder))
            {
                throw new ArgumentNullException("Folder");
            }
            if (string.IsNullOrEmpty(pExFolder))
            {
                throw new ArgumentNullException("pExFolder");
            }

            result = true;

            if (pFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                pFolder = PathCollection.ExcludeTrailingPathDelimiter(pFolder);
            }
            if (!Directory.Exists(pFolder))
            {
                return PathCollection.IncludeTrailingPathDelimiter(pExFolder);
            }

            string[] item = Directory.GetFileSystemEntries(PathCollection.IncludeTrailingPathDelimiter(pFolder));

            for (int i = 0; i < item.Length; i++)
            {
                string childPath = item[i];
                // Skipped by exact string match, so pExFolder must be spelled exactly as
                // GetFileSystemEntries returns it.
                if (childPath.Equals(pExFolder))
                {
                    continue;
                }

                // Stops at the first sibling that is not fully selected.
                result &= CompleteChildPathSelected(childPath);
                if (!result)
                {
                    return pExFolder;
                }
            }

            if (pFolder == pExFolder)
            {
                return PathCollection.IncludeTrailingPathDelimiter(pExFolder);
            }

            // Path.GetDirectoryName returns null for a root, so a fully selected drive comes back
            // as "C:\".
            string solvedParentFolder = Path.GetDirectoryName(pFolder);
            if (solvedParentFolder == null)
            {
                return PathCollection.IncludeTrailingPathDelimiter(pFolder);
            }
            return CompletePathSelectedExclude(Path.GetDirectoryName(pFolder), pFolder);
        }

        /// <summary>
        /// Zeroes the three totals by adding the negative of each current value through
        /// Interlocked.Add.
        /// </summary>
        private void InternalReset()
        {
            System.Threading.Interlocked.Add(ref m_FileCount, -m_FileCount);
            System.Threading.Interlocked.Add(ref m_FolderCount, -m_FolderCount);
            System.Threading.Interlocked.Add(ref m_Size, -m_Size);
        }

        protected void OnSelectionChanged()
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new EventArgs());
            }
        }

        [Description("Returns true, if files on local drives are selected.")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsLocalPathSelected
        {
            get
            {
                string isPath;

                IEnumerator iter = this.GetEnumerator();

                try
                {
                    while (iter.MoveNext())
                    {
                        isPath = (string)iter.Current;
                        // Looks for a drive-letter entry such as "C:\...", identified by ':' as
                        // its second character.
                        if (isPath[1].CompareTo(':') == 0)
                        {
                            return true;
                        }
                    }
                }
                finally
                {
                    IDisposable disposer = iter as IDisposable;

                    if (disposer != null)
                    {
                        disposer.Dispose();
                    }
                }
                return false;
            }
        }

        [Description("Returns true, if files on UNC paths are selected.")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsUNCPathSelected
        {
            get
            {
                string aPath;
                char aChar;

                IEnumerator iter = this.GetEnumerator();

                try
                {
                    while (iter.MoveNext())
                    {
                        aPath = (string)iter.Current;
                        // A UNC entry is recognised by two leading backslashes, as in
                        // "\\server\share\*".
                        if (aPath[0].CompareTo('\\') != 0)
                        {
                            continue;
                        }

                        aChar = aPath[1];

                        if (aChar.CompareTo('\\') != 0)
                        {
                            continue;
                        }
                        return true;
                    }
                }
                finally
                {
                    IDisposable disposer = iter as IDisposable;

                    if (disposer != null)
                    {
                        disposer.Dispose();
                    }
                }
                return false;
            }
        }

        #region Events

        /// <summary>
        /// Raised from OnCompletedSizeCalculation when the pending-calculation counter is zero and
        /// no add or remove is running.
        /// </summary>
        [Category("ShellBrowser")]
        public event EventHandler CompletedSizeCalculation;

        /// <summary>
        /// Raised by EndUpdate when the outermost batch ends, which includes the batch each add or
        /// remove opens for itself.
        /// </summary>
        [Category("ShellBrowser")]
        public event EventHandler SelectionChanged;

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Each call creates a new FileEnumerator over this list.
        /// </summary>
        public IEnumerable<string> GetFileEnumerator()
        {
            return new FileEnumerator(this);
        }

        #endregion
    }
}

#pragma warning restore 1574,1591
