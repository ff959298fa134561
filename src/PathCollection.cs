using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Path = RenneBex.IO.Path;


namespace RenneBex
{
    /// <summary>
    /// Paths are stored as keys in unified form. Each key may carry an optional object set through
    /// Update.
    /// </summary>
    [Serializable]
    public class PathCollection
        : NameObjectCollectionBase, ICollection<string>
    {

        /// <summary>
        /// Called once with the total byte size, the file count and the folder count, the folder
        /// itself included. The state is passed back unchanged.
        /// </summary>
        public delegate void GetFolderSizeCallbackDelegate(String path, long foldersize, int filecount, int foldercount, object state);


        #region ----==== Fields ====----


        public static readonly string DOUBLE_SLASH = Path.DirectorySeparatorChar + "" + Path.DirectorySeparatorChar;
        bool m_Check = false;
        protected int m_UpdateCounter = 0;
        protected bool m_AllowDuplicates = false;

        #endregion


        #region ----==== Properties ====----


        public bool CheckIfExists
        {
            get { return m_Check; }
            set { m_Check = value; }
        }

        public bool IsReadOnly
        {
            get { return base.IsReadOnly; }
            set { base.IsReadOnly = value; }
        }

        public bool AllowDuplicates
        {
            get { return m_AllowDuplicates; }
            set { m_AllowDuplicates = value; }
        }


		#endregion

		#region ----==== Constructors and Dtors ====----


        public PathCollection()
        {
        }

        /// <summary>
        /// Create a collection of paths where <paramref name="p_StringCollection" /> 
        /// is added all at once. If more than one item with the same 
        /// path is found, only the first will be stored.
        /// </summary>
        /// <param name="p_StringCollection"></param>
        public PathCollection(IEnumerable<string> p_StringCollection)
        {
            // The list is passed as the non-generic IEnumerable so the batch Add runs, with each
            // element converted to text by ToString. A null list adds nothing.
            Add(p_StringCollection as System.Collections.IEnumerable);
        }

        /// <summary>
        /// Create a collection of paths where <paramref name="p_StringCollection" /> 
        /// is added all at once. If more than one item with the same 
        /// path is found, only the first will be stored.
        /// </summary>
        /// <param name="p_StringCollection"></param>
        public PathCollection(System.Collections.Specialized.StringCollection p_StringCollection)
        {
            Add(p_StringCollection as System.Collections.IEnumerable);
        }

        /// <summary>
        /// Create a collection of strings that are extracted from 
        /// <paramref name="p_dataObject" />.
        /// This could be a drop object from explorer or an Outlook mail with 
        /// attachment drop.
        /// </summary>
        /// <param name="p_dataObject"></param>
        public PathCollection(IDataObject p_dataObject)
        {
            // Dropped items are kept even when repeated, so one entry is kept per drop item.
            AllowDuplicates = true;
            var filedrops = p_dataObject.GetData(DataFormats.FileDrop) as string[];
            if (filedrops == null)
            {
                // If there is no standard FileDrop list, file names are taken from the data object
                // through ShellApi. The wide-character form is tried first, then the ANSI form.
                filedrops = ShellApi.GetFileNamesFromIDataObjectW(p_dataObject);
                if (filedrops == null)
                    filedrops = ShellApi.GetFileNamesFromIDataObjectA(p_dataObject);
            }
            if (filedrops != null)
                Add(filedrops);
        }

        public PathCollection(string p_InitialMember)
        {
            Add(p_InitialMember);
        }

        #endregion


        #region ----==== Methods ====----

        #region ----==== IDisposable Members ====----
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }


        #endregion


        /// <summary>
        /// Shared by every add path. It does not raise change events, so bulk callers can raise
        /// them once around the whole batch.
        /// </summary>
        protected internal void AddPath(string aPath)
        {
            // Paths have to be unified, so that they can be in a hashtable
            aPath = UnifyPath(aPath);

            // If it is a physical file system list and the path doesn't 
            // exist, it should not be added to the pathlist.
            if ((CheckIfExists) && (!FileOrFolderExists(aPath)))
                return;

            // If its a duplicate, it is skipped
            if (!m_AllowDuplicates)
            {
                // The duplicate check compares each stored key in turn with SamePath, so every add
                // costs time proportional to the collection size.
                if (Contains(aPath))
                    return;
            }
            BaseAdd(aPath, null);
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        public void Add(string item)
        {
            OnChanging();
            AddPath(item);
            OnChanged();
        }

        /// <summary>
        /// Adds the items of the IEnumerable to the path collections
        /// </summary>
        /// <param name="eEnum">IEnumerable of paths</param>
        public void Add(IEnumerable eEnum)
        {
            if (eEnum == null)
                return;

            OnChanging();
            IEnumerator numerator = eEnum.GetEnumerator();
            try
            {
                while (numerator.MoveNext())
                {
                    var current = numerator.Current;
                    // A null element throws here. The finally block still disposes the enumerator,
                    // but OnChanged is never raised.
                    AddPath(current.ToString());
                }
            }
            finally
            {
                var enumerator = numerator as IDisposable;
                if (enumerator != null)
                    enumerator.Dispose();
            }
            OnChanged();
        }

        /// <summary>
        /// Deletes the folder at the specified index in the collection.
        /// </summary>
        /// <param name="index">The folder index.</param>
        public void Delete(int index)
        {
            Remove(BaseGetKey(index));
        }

        /// <summary>
        /// deletes the specified folder from the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>true if the item was found</returns>
        public bool Remove(string item)
        {
            // The first entry matching by SamePath is looked up and removed at its index, so the
            // result tells whether anything was actually removed.
            int index = this.IndexOf(item);
            bool onCollection = index >= 0;
            OnChanging();
            if (onCollection)
                BaseRemoveAt(index);
            OnChanged();
            return onCollection;
        }

        protected void OnChanged()
        {
            if (Change != null)
            {
                // While m_UpdateCounter is above zero, Change is held back. Changing is never held
                // back.
                if (m_UpdateCounter <= 0)
                    Change(this, new EventArgs());
            }
        }

        protected void OnChanging()
        {
            if (Changing != null)
                Changing(this, new EventArgs());
        }

        /// <summary>
        /// Replaces the old path by the new path in the collection.
        /// </summary>
        /// <param name="p_OldName"></param>
        /// <param name="p_NewName"></param>
        public virtual void PathWasRenamed(string p_OldName, string p_NewName)
        {
            // The old name is unified so that it matches the stored key form. The new name goes
            // through AddPath, which means it may be dropped as missing or as a duplicate.
            p_OldName = UnifyPath(p_OldName);
            OnChanging();
            BaseRemove(p_OldName);

            AddPath(p_NewName);
            OnChanged();
        }

        /// <summary>
        /// Simple GetEnumerator wrapper that creates the generic interface exclusively.
        /// </summary>
        IEnumerator<String> IEnumerable<String>.GetEnumerator()
        {
            // Wraps the base key enumerator so generic callers receive the path strings.
            return new CastEnumerator(base.GetEnumerator());
        }

        #region ----==== Operator[] ====----


        /// <summary>
        /// Gets a path from its index.
        /// </summary>
        public string this[int index]
        {
            get { return BaseGetKey(index); }
        }

        /// <summary>
        /// Gets an object calculated from its index.
        /// </summary>
        public object Objects(int index)
        {
            return BaseGet(index);
        }

        /// <summary>
        /// Updates an object for path at the specified index.
        /// </summary>
        public void Update(int index, object o)
        {
            BaseSet(index, o);
        }
        #endregion

        private class CastEnumerator : IEnumerator<String>
        {
            readonly IEnumerator m_Original;
            internal CastEnumerator(IEnumerator p_Original)
            {
                m_Original = p_Original;
            }
            // typed
            public String Current
            {
                get
                {
                    var current = (String)m_Original.Current;
                    return current;
                }
            }

            // untyped
            Object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            // dispose
            public void Dispose()
            {
            }

            // next
            public Boolean MoveNext()
            {

                return m_Original.MoveNext();
            }

            // reset
            public void Reset()
            {
                m_Original.Reset();
            }
        }


        /// <summary>
        /// Returns true if this is contained on hashfolders.
        /// </summary>
        public bool Contains(string item)
        {
            // The match is made by SamePath, so "C:\dir" counts as contained when "C:\dir\" or a
            // short-name form of it is stored.
            return (IndexOf(item) >= 0);
        }

        public int IndexOf(string item)
        {
            string[] keys = BaseGetAllKeys();
            for (int i = 0; i < keys.Length; i++)
            {
                string key = keys[i];
                if (SamePath(key, item))
                    return i;

            }
            return -1;
        }

        /// <summary>
        /// Empties the entire collection.
        /// </summary>
        public virtual void Clear()
        {
            OnChanging();
            BaseClear();
            OnChanged();
        }

        /// <summary>
        /// Creates a copy of the path collection.
        /// </summary>
        /// <returns></returns>
        public PathCollection Clone()
        {
            // The clone gets its own storage with the same paths and objects, and also takes the
            // event subscribers.
            PathCollection clone = new PathCollection();
            clone.m_Check = m_Check;
            clone.m_AllowDuplicates = m_AllowDuplicates;
            clone.m_UpdateCounter = m_UpdateCounter;
            for (int i = 0; i < Count; i++)
                clone.BaseAdd(BaseGetKey(i), BaseGet(i));
            clone.IsReadOnly = IsReadOnly;
            clone.Change = Change;
            clone.Changing = Changing;
            return clone;
        }

        public void CopyTo(string[] array, int arrayIndex)
        {
            ((ICollection)this).CopyTo(array, arrayIndex);
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (string path in this)
            {
                text.Append(path);
                text.Append("\n");
            }
            return text.ToString();
        }

        // ---------------- static members -----------------

        public static string UnifyPath(String aPath)
        {
            if (String.IsNullOrEmpty(aPath))
                return String.Empty;

            // a drive keeps its backslash
            if (IsDrive(aPath) && aPath.Contains("\\") && !aPath.EndsWith("*", StringComparison.Ordinal))
                return IncludeTrailingPathDelimiter(aPath);

            return ExcludeTrailingPathDelimiter(aPath);
        }

        public static string IncludeTrailingPathDelimiter(string aPath)
        {
            if (aPath is null) throw new ArgumentNullException("aPath");
            if (aPath.Length > 0 && aPath[aPath.Length - 1] != Path.DirectorySeparatorChar)
            {
                // Paths containing "//" are returned without a separator being appended.
                if (aPath.IndexOf("//") < 0)
                {
                    return aPath + Path.DirectorySeparatorChar;
                }
            }
            return aPath;
        }

        public static string ExcludeTrailingPathDelimiter(string aPath)
        {
            if (aPath is null) throw new ArgumentNullException("aPath");
            if (aPath.Length > 0 && aPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                return aPath.Substring(0, aPath.Length - 1);
            return aPath;
        }

        /// <summary>
        /// Gets whether this file or folder exists.
        /// </summary>
        /// <param name="aPath">the full path</param>
        /// <returns>True if it does exist</returns>
        public static bool FileOrFolderExists(string aPath)
        {
            if (String.IsNullOrEmpty(aPath))
                return false;
            // A trailing "*" is removed so that "C:\dir\*" is checked as the folder itself.
            if (aPath.EndsWith("*", StringComparison.Ordinal))
                aPath = aPath.TrimEnd(new char[] { '*' });
            if (RenneBex.IO.File.Exists(aPath))
                return true;
            return RenneBex.IO.Directory.Exists(ExcludeTrailingPathDelimiter(aPath));
        }

        public static bool IsAbsolutePath(string pPath)
        {
            return IsLocalPath(pPath) || IsUNCPath(pPath);
        }
        public static bool IsLocalPath(string pPath)
        {
            // A local path needs a letter, a colon and a backslash, as in "C:\". A bare "C:" fails
            // this test.
            if (pPath.Length < 3) return false;
            if (pPath[1] != ':')
                return false;
            if (pPath[2] != '\\')
                return false;
            if (pPath[0] < 'a')
            {
                if (pPath[0] < 'A')
                    return false;
                if (pPath[0] <= 'Z')
                    return true;
                return false;
            }
            return pPath[0] <= 'z';
        }

        /// <summary>
        /// Returns true if the passed aPath is a drive only
        /// </summary>
        /// <param name="pPath"></param>
        /// <returns></returns>
        public static bool IsDrive(string pPath)
        {
            if (pPath is null) throw new ArgumentNullException("pPath");
            if (pPath.Length == 0)
                return false;
            // Shell namespace names starting with "{", and strings that start with neither a
            // letter nor a backslash, are rejected before GetPathRoot is asked.
            if ((pPath.StartsWith("{", StringComparison.Ordinal))
                || (!((pPath.StartsWith("\\", StringComparison.Ordinal))
                    || (pPath[0] >= 'A') && (pPath[0] <= 'Z') || (pPath[0] >= 'a') && (pPath[0] <= 'z'))))
                return false;
            String root;
            try
            {
                root = Path.GetPathRoot(pPath);
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (PathTooLongException)
            {
                return false;
            }
            // The path is a drive only if it equals its own root, compared the way SamePath
            // compares. Both "C:" and "C:\" qualify.
            return SamePath(pPath, root);
        }

        public static string GetLongPath(string pPath)
        {
            if (pPath == null)
                return null;
            StringBuilder longPath = new StringBuilder(ShellApi.MAX_NTFSPATH);

            // If the conversion fails, for example because the path does not exist, the input is
            // returned unchanged.
            if (pPath.Length < 10 || ShellApi.NativeMethods.GetLongPathName(pPath.ToString(), (longPath), (uint)ShellApi.MAX_NTFSPATH) == 0)
                return pPath;

            return longPath.ToString();

        }

        /// <summary>
        /// Returns whether the two Paths are the same
        /// </summary>
        /// <param name="path1">a path</param>
        /// <param name="path2">another path</param>
        /// <returns>true if these are the same path</returns>
        /// <remarks>
        /// the difference is that the '\' at the end of a folder
        /// have to be included or excluded. paths that contain a '~' 
        /// are converted to long path, so that the functions can get
        /// the same result from dos and long path.
        /// <example>this list contains all the checkpaths done with 
        /// <para>SamePath("\\Programme\\", "\\Programme\\")</para>
        /// who could be exchanged with src and dest from the method
        /// it could also be that the order of src and dest could change
        /// </example>
        /// <list type="table">
        /// <item><para>"\\Programme",   "\\Programme"</para></item>
        /// <item><para>"\\Programme\\",  "\\Programme\\"</para></item>
        /// <item><para>"\\Program~1\\",  "\\Programme\\"</para></item>
        /// <item><para>"\\Programme\\*", "\\Programme\\*"</para></item>
        /// <item><para>"\\Program~1\\*", "\\Programme\\*"</para></item>
        /// <item><para>"\\Programme",   "\\Programme\\"</para></item>
        /// <item><para>"\\Program~1",   "\\Programme\\"</para></item>
        /// <item><para>"\\Programme\\",  "\\Programme"</para></item>
        /// <item><para>"\\Program~1\\",  "\\Programme"</para></item>
        /// </list>
        /// </remarks>
        public static bool SamePath(string path1, string path2)
        {
            if (path1 == null)
                return false;
            if (path2 == null)
                return false;
            if (String.IsNullOrEmpty(path1))
                return String.IsNullOrEmpty(path2);
            if (String.IsNullOrEmpty(path2))
                return false;
            // A trailing "*" is ignored, so "C:\dir\*" and "C:\dir\" compare as the same. A lone
            // "*" becomes empty and never matches anything.
            if (path1[path1.Length - 1] == '*')
                path1 = path1.Substring(0, path1.Length - 1);
            if (path2[path2.Length - 1] == '*')
                path2 = path2.Substring(0, path2.Length - 1);
            if (path1.Length == 0)
                return false;
            if (path2.Length == 0)
                return false;
            // 8.3 short names (containing "~") are expanded first. This lets the short and long
            // forms of one path compare as equal.
            if (path1.Contains("~"))
                path1 = GetLongPath(path1);
            if (path2.Contains("~"))
                path2 = GetLongPath(path2);
            // If either side ends in a separator, the other side gets one too before the compare.
            // This makes "C:\dir" and "C:\dir\" equal. The compare ignores case and follows the
            // current culture.
            if (path1[path1.Length - 1] == Path.DirectorySeparatorChar)
                return path1.Equals(IncludeTrailingPathDelimiter(path2), StringComparison.CurrentCultureIgnoreCase);
            if (path2[path2.Length - 1] == Path.DirectorySeparatorChar)
                return IncludeTrailingPathDelimiter(path1).Equals(path2, StringComparison.CurrentCultureIgnoreCase);
            return path1.Equals(path2, StringComparison.CurrentCultureIgnoreCase);
        }

        // ------------------- UNC -------------------

        /// <summary>
        /// Returns true if the path is UNC
        /// </summary>
        /// <param name="aPath">path</param>
        /// <remarks>
        /// 	<para>A valid path to a network resource can start with
        ///  \\server\volume
        /// or with extended length syntax like:
        /// \\?\UNC\server\volume</para>
        /// 
        /// </remarks>
        /// <returns>True is the path is UNC</returns>
        public static bool IsUNCPath(string aPath)
        {
            if (aPath == null)
                throw new ArgumentNullException("aPath");

            if (aPath.Length <= 2)
                return false;

            if (aPath[0] != '\\' || aPath[1] != '\\')
                return false;

            // Check for \\?\UNC\
            if (aPath.Length >= 4 && aPath[2] == '?' && aPath[3] == '\\')
            {
                // Shortest possible extended UNC prefix: "\\?\UNC\"
                if (aPath.Length < 8)
                    return false;
                return (aPath[4] == 'U' || aPath[4] == 'u') &&
                    (aPath[5] == 'N' || aPath[5] == 'n') &&
                    (aPath[6] == 'C' || aPath[6] == 'c') &&
                    aPath[7] == '\\';
            }

            // \\server\volume
            return (aPath.IndexOf('\\', 2) > 0);
        }


        public static string GetDomainFromUNCPath(string aPath)
        {
            if (aPath == null)
                throw new ArgumentNullException("aPath");
            if (!IsUNCPath(aPath))
                return null;

            aPath = aPath.Substring(2);
            int slash = aPath.IndexOfAny(new char[] { Path.DirectorySeparatorChar });
            return aPath.Substring(0, slash);
        }


        /// <summary>
        /// Retrieves the server path that the specified local path points at.
        /// In case the path is mapped, the path is mapped back (by querying WNetGetConnection).
        /// </summary>
        /// <param name="filePath">The local path.</param>
        /// <returns>The path interpreted by the specified server.</returns>
        /// <exception cref="System.IO.IOException">Path is not mapped or invalid.</exception>
        /// <exception cref="System.ArgumentException"><para>The specified filePath is a null reference or an empty string.</para>
        /// <para>-or-</para>
        /// <para>The specified filePath is not rooted.</para>
        /// </exception>
        public static string GetUNCPathFromMappedDrive(string filePath)
        {
            if (!Path.IsPathRooted(filePath))
                throw new ArgumentException("The given path is not rooted", "filePath");
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentException("The argument cannot be null or empty.", "filePath");

            // Network path will be at least 3 chars e.g. \\pc (if path contains multiple \\ then we assume it is already resolved)
            if (filePath.IndexOf(Path.VolumeSeparatorChar) > 1)
                return filePath;

            // Check for multiple \\ (assume resolved).
            if (filePath.StartsWith(Path.DirectorySeparatorChar + "" + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                return filePath;

            // The root has its trailing backslash removed. For example, "Z:\docs" gives "Z:", the
            // device name WNetGetConnection expects.
            var drive = Path.GetPathRoot(filePath).TrimEnd(Path.DirectorySeparatorChar);

            int bufferSize = 1024;
            var sb = new StringBuilder(bufferSize);
            
            int result = ShellApi.NativeMethods.WNetGetConnection(drive, sb, ref bufferSize);
            WNetGetConnectionResultCodes error = (WNetGetConnectionResultCodes)result;

            if (result == 0)
            {
                //Connection was found. We have the UNC path.
                //Attach the rest of the local filePath.
                return Path.Combine(sb.ToString(), filePath.Substring(Path.GetPathRoot(filePath).Length));
            }

            switch (error)
            {
                case WNetGetConnectionResultCodes.ERROR_BAD_DEVICE:
                case WNetGetConnectionResultCodes.ERROR_CONNECTION_UNAVAIL:
                case WNetGetConnectionResultCodes.ERROR_NO_NET_OR_BAD_PATH:
                case WNetGetConnectionResultCodes.ERROR_EXTENDED_ERROR:
                case WNetGetConnectionResultCodes.ERROR_NO_NETWORK:
                case WNetGetConnectionResultCodes.ERROR_NOT_CONNECTED:
                case WNetGetConnectionResultCodes.ERROR_NOT_SUPPORTED:
                case WNetGetConnectionResultCodes.ERROR_MORE_DATA:
                    throw new System.IO.IOException(
                        string.Format(CultureInfo.CurrentCulture, "Error({0}) when retrieving network path for '{1}' - {2}", result, filePath, error));

                default:
                    // Any other non-zero code is raised as an exception for that HRESULT. The
                    // filePath is returned only when no exception is raised for that code.
                    Marshal.ThrowExceptionForHR(result);
                    return filePath;
            }
        }

        /// <summary>
        /// Returns the path from the full path
        /// </summary>
        /// <param name="aPath">full path</param>
        /// <remarks>
        /// exludes the trailing backslash from the aPath first.
        /// this has an effect when the last path before the
        /// '\' is a folder (not a file) e.g. "d:\temp\"
        /// </remarks>
        /// <returns>the parent path from a path or file</returns>
        public static string GetParentPathFromPath(string aPath)
        {
            // "/" is the drive here and, like "C:\", has no parent; cut to "" it is no path at all.
            string path = ExcludeTrailingPathDelimiter(aPath);
            return path.Length == 0 ? null : Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Returns true if the PossibleSubpath is a path under the superior path
        /// given.
        /// </summary>
        /// <param name="p_SuperiorPath"></param>
        /// <param name="p_PossibleSubPath"></param>
        /// <returns></returns>
        public static bool IsSubPathOf(string p_SuperiorPath, string p_PossibleSubPath)
        {
            if (p_PossibleSubPath == null)
                throw new ArgumentNullException("p_PossibleSubPath");
            if (p_SuperiorPath == null)
                throw new ArgumentNullException("p_SuperiorPath");
            if (String.IsNullOrEmpty(p_PossibleSubPath))
                return false;
            if (SamePath(p_SuperiorPath, p_PossibleSubPath))
                return false;

            p_SuperiorPath = p_SuperiorPath.Trim(new char[] { '*' });
            if (!p_SuperiorPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                p_SuperiorPath = p_SuperiorPath + Path.DirectorySeparatorChar;
            // The parent is given exactly one trailing separator before the prefix test, and any
            // "*" is trimmed from both ends. This way "C:\ab" does not count as under "C:\a". A
            // path equal to the parent is not a subpath.
            return p_PossibleSubPath.StartsWith(p_SuperiorPath, StringComparison.CurrentCultureIgnoreCase);
        }

        public static long GetFolderSize(string p_Path)
        {
            // the size of the files in this folder and sub folders.
            long size = 0;

            #region Get Folder Size

            string[] folders = RenneBex.IO.Directory.GetDirectories(p_Path);
            foreach (string folder in folders)
            {
                // An entry with a path that is too long is skipped. Any other exception propagates
                // and ends the whole total.
                try
                {
                    size += GetFolderSize(folder);
                }
                catch (PathTooLongException) { }
            }

            // Add file sizes.
            long l = 0;
            String[] files = RenneBex.IO.Directory.GetFiles(p_Path);
            foreach (String file in files)
            {
                try
                {
                    l = RenneBex.IO.File.GetSize(file);
                    size += l;
                }
                catch (PathTooLongException) { }
            }
            #endregion

            return size;
        }

        public static long GetFileSize(string path)
        {
            WIN32_FIND_DATA findData;
            IntPtr findHandle = SafeFindFirstFile(path, out findData);

            if (findHandle == (IntPtr)(-1))
                return 0;

            try
            {
                // The find data splits the size into two 32-bit halves. The high half is shifted
                // up 32 bits and the low half is OR-ed in. For example, high = 1 and low = 5 gives
                // 4294967301.
                return (((long)findData.nFileSizeHigh) << 32) | (findData.nFileSizeLow & uint.MaxValue);
            }
            finally
            {
                ShellApi.NativeMethods.FindClose(findHandle);
            }
        }

        internal static string[] SafeGetFileSystemEntries(string path)
        {
            return SafeGetFileSystemEntries(path, "*", SearchOption.TopDirectoryOnly);
        }

        internal static string[] SafeGetFileSystemEntries(string path, string searchPattern, SearchOption searchOption)
        {
            List<string> filesEntries = new List<string>();
            SafeGetFileSystemEntries(filesEntries, path, searchPattern, searchOption);
            return filesEntries.ToArray();
        }

        internal static IntPtr SafeFindFirstFile(string path, out WIN32_FIND_DATA findData)
        {
            // Paths over 260 characters need the extended-length prefix to reach FindFirstFileW. A
            // path that already carries the prefix is left as it is. UNC paths become
            // "\\?\UNC\server\..." with their leading two backslashes dropped.
            if (path.Length > 260 && !path.StartsWith("\\\\?\\", StringComparison.Ordinal))
            {
                if (path.StartsWith("\\\\", StringComparison.Ordinal))
                    path = "\\\\?\\UNC\\" + path.Substring(2, path.Length - 2);
                else
                    path = "\\\\?\\" + path;
            }
            return ShellApi.NativeMethods.FindFirstFileW(path, out findData);
        }

        static void SafeGetFileSystemEntries(List<string> filesEntries, string directory, string searchPattern, SearchOption searchOption)
        {
            WIN32_FIND_DATA findFileData;
            IntPtr hFindFile = SafeFindFirstFile(directory + searchPattern, out findFileData);

            if (hFindFile == (IntPtr)(-1))
                return;

            try
            {
                do
                {
                    if (findFileData.cFileName.Equals("."))
                        continue;

                    if (findFileData.cFileName.Equals(".."))
                        continue;

                    // Reparse points such as junctions and symbolic links are skipped. Following
                    // them could count the same data twice or recurse without end.
                    if (((uint)findFileData.dwFileAttributes & (uint)FileAttributes.ReparsePoint) > 0)
                        continue;

                    string filePath = directory + findFileData.cFileName;

                    // searchOption = SearchOption.AllDirectories
                    if (((uint)findFileData.dwFileAttributes & (uint)FileAttributes.Directory) > 0)
                    {
                        if (searchOption == SearchOption.AllDirectories)
                            SafeGetFileSystemEntries(filesEntries, filePath + Path.DirectorySeparatorChar, searchPattern, searchOption);
                        continue;
                    }

                    filesEntries.Add(filePath);
                }
                while (ShellApi.NativeMethods.FindNextFileW(hFindFile, out findFileData));
            }
            finally
            {
                ShellApi.NativeMethods.FindClose(hFindFile);
            }
        }

        public static long GetFolderSize(string p_Path, out int p_FileCount, out int p_FolderCount)
        {
            // the size of the files in this folder and sub folders in bytes.
            long size = 0;
            WIN32_FIND_DATA findData;
            IntPtr findHandle;
            long folderSize;
            int fileCount;
            int folderCount;

            p_FileCount = 0;
            // The count starts at 1 because the folder being measured counts itself. Each
            // subfolder adds its own count, so a folder with two empty subfolders reports 3.
            p_FolderCount = 1; // this is the current folder
            // The separator must be present before "*" and the child names are appended. Without
            // it, "C:\a" would search "C:\a*" and build paths like "C:\afile".
            p_Path = IncludeTrailingPathDelimiter(p_Path);

            findHandle = ShellApi.NativeMethods.FindFirstFileW(p_Path + "*", out findData);
            // An invalid handle means the folder could not be listed. It then reports size 0, no
            // files, and a folder count of 1.
            if (findHandle == (IntPtr)(-1))
                return 0;

            try
            {
                do
                {
                    if (findData.cFileName.Equals("."))
                        continue;

                    if (findData.cFileName.Equals(".."))
                        continue;

                    // Reparse points are skipped, so linked folders are neither counted nor
                    // descended into.
                    if (((uint)findData.dwFileAttributes & (uint)FileAttributes.ReparsePoint) > 0)
                        continue;

                    folderSize = 0;
                    if (((uint)findData.dwFileAttributes & (uint)FileAttributes.Directory) > 0)
                    {
                        folderSize = GetFolderSize(
                                        p_Path + findData.cFileName + Path.DirectorySeparatorChar,
                                        out fileCount, out folderCount);
                        p_FileCount += fileCount;
                        p_FolderCount += folderCount;
                    }
                    else
                    {
                        p_FileCount++;
                        // Same combination of the high and low halves as in GetFileSize. For
                        // example, high = 0 and low = 1024 gives 1024 bytes.
                        folderSize = (((long)findData.nFileSizeHigh) << 32) | findData.nFileSizeLow;
                    }
                    size += folderSize;
                } while (ShellApi.NativeMethods.FindNextFileW(findHandle, out findData));
            }
            finally
            {
                // Close the find handle
                ShellApi.NativeMethods.FindClose(findHandle);
            }

            return size;
        }
      
        public static long GetFolderSize260(string p_Path, out int p_FileCount, out int p_FolderCount)
        {
            // the size of the files in this folder and sub folders in bytes.
            long size = 0;

            p_FileCount = 0;
            p_FolderCount = 1; // the current folder

            try
            {
                #region Get Folder Size

                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(p_Path);
                System.IO.DirectoryInfo[] directories = di.GetDirectories();
                for (int i = 0; i < directories.Length; i++)
                {
                    System.IO.DirectoryInfo folder = directories[i];
                    int fileCount = 0;
                    int folderCount = 0;
                    // Each subfolder is measured with the FindFirstFile-based overload, not this
                    // one. Only the top level goes through DirectoryInfo.
                    size = size + GetFolderSize(folder.FullName, out fileCount, out folderCount);
                    p_FileCount = p_FileCount + fileCount;
                    p_FolderCount = p_FolderCount + folderCount;
                }

                // Add file sizes.
                System.IO.FileInfo[] files = di.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    System.IO.FileInfo file = files[i];
                    p_FileCount++;
                    size = size + file.Length;
                }
                #endregion
            }
            catch (UnauthorizedAccessException) { }

            return size;
        }

        private class GetFolderSizeTaskInfo
        {
            string m_Path;
            object m_State;
            GetFolderSizeCallbackDelegate m_CallBack;

            public GetFolderSizeTaskInfo(string p_Path, GetFolderSizeCallbackDelegate p_CallBack, object p_State)
            {
                m_Path = p_Path;
                m_State = p_State;
                m_CallBack = p_CallBack;
            }

            public String Path
            {
                get { return m_Path; }
                set { m_Path = value; }
            }

            public GetFolderSizeCallbackDelegate CallBack
            {
                get { return m_CallBack; }
                set { m_CallBack = value; }
            }

            public object State
            {
                get { return m_State; }
                set { m_State = value; }
            }

        }

        /// <summary>
        /// Runs on a pool thread, so the callback is raised on that thread and not on the UI
        /// thread.
        /// </summary>
        private static void GetFolderSize_WorkerCallback(object o)
        {
            GetFolderSizeTaskInfo info = o as GetFolderSizeTaskInfo;

            int filecount;
            int foldercount;
            long result;
            result = GetFolderSize(info.Path, out filecount, out foldercount);

            info.CallBack(info.Path, result, filecount, foldercount, info.State);
        }


        public static void GetFolderSize(
            string p_Path,
            GetFolderSizeCallbackDelegate p_Callback,
            object p_State)
        {
            GetFolderSize(p_Path, p_Callback, p_State, 0);
        }
        public static void GetFolderSize(
            string p_Path,
            GetFolderSizeCallbackDelegate p_Callback,
            object p_State,
            int handle)
        {


            // Queues the scan and returns at once. The result arrives later through the callback.
            WorkerThreadPool.Instance.QueueUserWorkItem(
                GetFolderSize_WorkerCallback,
                new GetFolderSizeTaskInfo(p_Path, p_Callback, p_State),
                handle);
        }
        #endregion

        public event EventHandler Change;
        public event EventHandler Changing;

    }
}
