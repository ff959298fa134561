using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace RenneBex
{
	/// <summary>
    /// Summary description for ItemIdList.
    /// </summary>
    public partial class ItemIdList : ItemIdListBase2, IComparable<ItemIdList>
    {
        #region '' Declarations and Initializations ''
        private string                                 pDisplayName;
        private string                                 parentPath;
        [ThreadStatic()]
        private static IKnownFolderManager             FKnownFolderManager;
        private static ItemIdList                      FLinksItemIdList;
        public static readonly ItemIdList              EmptyIdList = new ItemIdList();
        private static object                          __Object = new object();
        private static Dictionary<ShellFolder, ItemIdList> FIdLists;
        private static ItemIdList                      pFDesktopItemIdList = new ItemIdList(ShellFolder.Desktop);
        private CysarenPathExistsWorkItem.ItemInfo         pPathExistsWorkItem;
        #endregion

        #region '' Constructors ''
        public ItemIdList()
            : base(IntPtr.Zero)
        {
            // NOTE: This constructor creates an empty ItemIdList (PIDL)
        }

        internal ItemIdList(IntPtr idList)
            : base(idList)
        {
        }

        internal ItemIdList(IntPtr idList, IShellItemNative aShellItem)
            : this(idList)
        {
            this.pShellItem = aShellItem;
        }

        public ItemIdList(Environment.SpecialFolder aSpecialFolder)
            : base(IntPtr.Zero)
        {
            // NOTE: This constructor creates an ItemIdList (PIDL) for a special folder
            this.Path = Environment.GetFolderPath(aSpecialFolder);
        }

        public ItemIdList(string aPath)
            : base(IntPtr.Zero)
        {
            // NOTE: This constructor creates an ItemIdList for a path
            this.Path = aPath;
        }

        internal ItemIdList(IShellItemNative aShellItem)
            : base(IntPtr.Zero)
        {
            IntPtr idList = GetIDForShellItem(aShellItem);
            if (idList != IntPtr.Zero)
                this.IdList = idList;
        }

        internal ItemIdList(IShellFolder aShellFolder, string DisplayPath)
            : base(IntPtr.Zero)
        {
            var attributes = 0;
            if (aShellFolder == null)
                aShellFolder = ShellApi.Desktop;

            int hr;
            var idList = IntPtr.Zero;
            if (ShellApi.Succeeded(aShellFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, DisplayPath, out hr,
                    out idList, ref attributes)))
                this.IdList = idList;
            this.pDisplayName = DisplayPath;
        }

        /// <summary>
        /// A null or empty path maps to Drives, and a bare "\\" maps to Network with "\\" kept as
        /// its display name.
        /// </summary>
        internal static ItemIdList Create(IShellFolder aShellFolder, string DisplayPath)
        {
            if (string.IsNullOrEmpty(DisplayPath))
                return new ItemIdList(ItemIdList.GetForSpecialFolder(ShellFolder.Drives));
            else if (DisplayPath.Equals(@"\\"))
            {
                var aItemIdList = new ItemIdList(ItemIdList.GetForSpecialFolder(ShellFolder.Network));
                aItemIdList.pDisplayName = DisplayPath;
                return aItemIdList;            
			}
            else
                return new ItemIdList(aShellFolder, DisplayPath);
        }
        #endregion

        #region '' Methods '' 
        /// <summary>
        /// Tries the whole path first; if that gives an empty list, it falls back to parsing the
        /// path part by part. Returns null when both fail, and the caller owns the result.
        /// </summary>
        public static ItemIdList Parse(string p_DisplayPath)
        {
            var aItemIdList = new ItemIdList(p_DisplayPath);
            if (!aItemIdList.IsInvalid)
                return aItemIdList;
            aItemIdList.Dispose();
            var idList = ParsePathParts(p_DisplayPath);
            if (idList != IntPtr.Zero)
                return new ItemIdList(idList);
            return null;
        }

        internal static ItemIdList CreateFromShellItem(IShellItemNative aShellItem)
        {
            IntPtr idList = GetIDForShellItem(aShellItem);
            if (idList != IntPtr.Zero)
                return new ItemIdList(idList, aShellItem);
            return null;
        }

        /// <summary>
        /// Returns a new identifier list that the caller owns, or IntPtr.Zero on failure; the
        /// IUnknown reference taken here is always released, even when the call throws.
        /// </summary>
        internal static IntPtr GetIDForShellItem(IShellItemNative aShellItem)
        {
            var pIUnknown = Marshal.GetIUnknownForObject(aShellItem);
            try
            {
                var pIdList = IntPtr.Zero;
                var hr = ShellApi.NativeMethods.SHGetIDListFromObject(pIUnknown, out pIdList);
                if (ShellApi.Succeeded(hr))
                    return pIdList;
                return IntPtr.Zero;
            }
            finally
            {
                Marshal.Release(pIUnknown);
            }
        }

        /// <summary>
        /// The COM objects held by this instance are released before the base class frees the
        /// identifier list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (pShellItem != null)
                Marshal.ReleaseComObject(pShellItem);
            if (this.pPathExistsWorkItem.WP_OBJECTNAME != null)
            {
                Marshal.ReleaseComObject(this.pPathExistsWorkItem.WP_OBJECTNAME);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The handle is CoTaskMem memory owned by this instance, so it is freed here exactly once
        /// and zeroed so that IsInvalid reports true afterwards.
        /// </summary>
        protected sealed override bool ReleaseHandle()
        {
            if (IsInvalid)
                return true;
            lock (__Object)
            {
                Marshal.FreeCoTaskMem(handle);
                handle = IntPtr.Zero;
            }
            return true;
        }
        #endregion

        public override bool IsInvalid
        {
            get
            {
                return this.handle == IntPtr.Zero;
            }
        }

        internal IntPtr IdList
        {
            get
            {
                return this.handle;
            }
            private set
            {
                // The previous handle is freed before the new one is stored, and every cached
                // value that was derived from it (special folder, names, parent path, folder flag)
                // is cleared so none of them outlive the list they came from.
                this.ReleaseHandle();
                this.handle = value;
                this.pPathExistsWorkItem.pSpecialFolder = null;
                this.pDisplayName = null;
                this.parentPath = null;
                this.pPathExistsWorkItem.IsFolder = null;
            }
        }

        public bool IsRootOfNamespace
        {
            get
            {
                return (this.Count == 0);
            }
        }

        [DoNotObfuscate]
        public string Path
        {
            get
            {
                return this.GetDisplayName(SIGDN.SIGDN_FILESYSPATH);
            }
            // The display name becomes the resolved file system path when parsing succeeds;
            // otherwise, or when that path is empty, the text that was passed in is kept.
            private set
            {
                this.IdList = GetPidlForPath(null, value);
                if (!this.IsInvalid)
                    this.pDisplayName = this.Path;
                if (string.IsNullOrEmpty(this.pDisplayName))
                    this.pDisplayName = value;
            }
        }

        public string DisplayPath
        {
            get
            {
                return this.GetDisplayName(SIGDN.SIGDN_DESKTOPABSOLUTEEDITING);
            }
        }

        public bool IsFolder
        {
            get
            {
                // Computed once and cached. Before Vista the Desktop folder counts as a folder
                // without querying its attributes; in every other case the SFGAO_FOLDER attribute
                // decides.
                if (!this.pPathExistsWorkItem.IsFolder.HasValue)
                    this.pPathExistsWorkItem.IsFolder = !(ShellBrowser.IsVistaOrLater || (this.SpecialFolder != ShellFolder.Desktop)) || this.HasAttributes(SFGAOF.SFGAO_FOLDER);
                return this.pPathExistsWorkItem.IsFolder.Value;
            }

            internal set
            {
                this.pPathExistsWorkItem.IsFolder = value;
            }
        }

        public string ParentPath
        {
            get
            {
                // An empty or null Path is cached as it is, so items outside the file system have
                // no parent path.
                if (this.parentPath == null)
					this.parentPath = string.IsNullOrEmpty(this.Path) ? this.Path : PathCollection.GetParentPathFromPath(this.Path);
                return this.parentPath;
            }
        }

        private static string GetDomain(ShellFolder aShellFolder, ItemIdList aSelection)
        {
            using (var aBrowser = new ShellBrowser())
            {
                try
                {
                    aBrowser.SpecialFolder = aShellFolder;
                }
                catch (ArgumentException)
                {
                    return string.Empty;
                }
                aBrowser.ItemIdList = aSelection;
                return aBrowser.GetDomain();
            }
        }

        public string Caption
        {
            get
            {
                return this.GetDisplayName(SIGDN.SIGDN_PARENTRELATIVE);
            }
        }

        public string Name
        {
            get
            {
                var aName = this.GetDisplayName(SIGDN.SIGDN_FILESYSPATH);
                // Drive roots keep their full path because taking the file name of one would give
                // an empty string.
                if (aName == string.Empty)
                    return aName;
                if (PathCollection.IsDrive(aName))
                    return aName;
                return RenneBex.IO.Path.GetFileName(aName);
            }
        }

        public ShellFolder SpecialFolder
        {
            get
            {
                if (this.pPathExistsWorkItem.pSpecialFolder.HasValue)
                    return this.pPathExistsWorkItem.pSpecialFolder.Value;
                this.pPathExistsWorkItem.pSpecialFolder = this.GetSpecialFolder();
                return this.pPathExistsWorkItem.pSpecialFolder.Value;
            }
        }

        #region ' Links '

        internal System.Runtime.InteropServices.ComTypes.IStream ShellStream { get; }

        internal static ItemIdList Links
        {
            get
            {
                // Falls back to the Controls folder when the class identifier cannot be parsed;
                // the value is cached in a static and is not synchronised.
                if (FLinksItemIdList == null)
                {
                    FLinksItemIdList = Parse("::{26EE0668-A00A-44D7-9371-BEB064C98683}");
                    if (FLinksItemIdList == null)
                        FLinksItemIdList = GetForSpecialFolder(ShellFolder.Controls);
                }
                return FLinksItemIdList;
            }
        }
        #endregion
        #region ' IdLists '
        /// <summary>
        /// Before Windows 10, QuickAccess falls back to Links. Returns null when the folder is
        /// absent from the cache, for example when building it threw during initialisation.
        /// </summary>
        public static ItemIdList GetForSpecialFolder(ShellFolder aSpecialFolder)
        {
            if (aSpecialFolder == ShellFolder.QuickAccess)
            {
                if (!ShellBrowser.IsWindows10OrLater)
                    aSpecialFolder = ShellFolder.Links;
            }
            ItemIdList aItemIdList;
            IdLists.TryGetValue(aSpecialFolder, out aItemIdList);
            return aItemIdList;
        }

        public bool IsSpecialFolder(ShellFolder aShellFolder)
        {
            // Once the special folder is cached, the answer comes from the cache alone and no
            // comparison is made.
            if (this.pPathExistsWorkItem.pSpecialFolder.HasValue)
            {
                var aSpecialFolder = this.pPathExistsWorkItem.pSpecialFolder;
                if (aSpecialFolder == aShellFolder)
                    return aSpecialFolder.HasValue;
                return false;
            }
            // A match is cached so later queries for this instance can skip the comparison.
            var isSame = this.CompareTo(GetForSpecialFolder(aShellFolder)) == 0;
            if (isSame)
                this.pPathExistsWorkItem.pSpecialFolder = aShellFolder;
            return isSame;
        }

        public bool IsSpecialFolder(ShellFolder[] pShellFolders)
		{
			foreach (ShellFolder aFolder in pShellFolders)
			{
				if (this.IsSpecialFolder(aFolder))
					return true;
			}
			return false;
        }

        /// <summary>
        /// Throws a NullReferenceException when no list is cached for the folder.
        /// </summary>
        internal bool Is(ShellFolder aFolder)
        {
            return (GetForSpecialFolder(aFolder).IsParentOf(this));
        }

        #endregion
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var aItemIdList = obj as ItemIdList;
            if (aItemIdList != null)
                return Equals(aItemIdList);
            return false;
        }

        public bool Equals(ItemIdList other)
        {
            if (other == null)
                return false;
            if (IsInvalid)
                return false;
            if (other.IsInvalid)
                return false;
            // When both lists are non-empty and this one has a file system path, equality is
            // decided by comparing paths, not identifiers.
            if ((Math.Min(this.Count, other.Count) > 0) && (this.Path != string.Empty))
                return PathCollection.SamePath(this.Path, other.Path);
            if (ReferenceEquals(this, other))
                return true;
            // Lists of different lengths are never equal on this path.
            if (this.Count == other.Count)
                return CompareTo(other) == 0;
            return false;
        }

        /// <summary>
        /// An empty list returns this same instance, not a copy.
        /// </summary>
        public ItemIdList LastPart()
        {
            if (this.Count > 0)
                return this.GetPart(this.Count - 1, 1);
            return this;
        }

        public ItemIdList LinkTarget
        {
            get
            {
                ItemIdListBase2 lnkTarget;
                try
                {
                    // When the item is not a link, or resolving it fails or throws, the item
                    // itself is returned.
                    lnkTarget = ShellApi.GetLinkTargetIdList(this.Path);
                    if (!(lnkTarget is ItemIdList))
                        lnkTarget = this;
                }
                catch (Exception)
                {
                    lnkTarget = this;
                }
                return lnkTarget as ItemIdList;
            }
        }

        public object GetPropertyVariantValue(SHCOLUMNID pShellColumnID)
        {
            object svalue = null;
            // Before Vista this always returns null.
            if (ShellBrowser.IsVistaOrLater)
            {
                var propVariant = this.GetPropVariant(pShellColumnID);
                ShellApi.NativeMethods.PropVariantToVariant(ref propVariant, out svalue);
            }
            return svalue;
        }

        internal static ItemIdList DesktopItemIdList
        {
            get
            {
                return pFDesktopItemIdList;
            }
        }

        private static Dictionary<ShellFolder, ItemIdList> IdLists
        {
            get
            {
                // Built lazily on first use and without locking.
                if (FIdLists == null)
                    InitIdLists();
                return FIdLists;
            }
        }

        private static IntPtr AllocItemIdList(int size)
        {
            return Marshal.AllocCoTaskMem(size);
        }

        /// <summary>
        /// Returns the byte length of the whole list including the 2-byte zero terminator, e.g. two
        /// items of 20 and 14 bytes give 20 + 14 + 2 = 36; a zero pointer gives 0.
        /// </summary>
        protected static int GetPidlSize(IntPtr idList)
        {
            int size;
            short cb;
            if (idList == IntPtr.Zero)
                return 0;
            size = 0;
            // Each item starts with a 16-bit byte count, and a count of 0 marks the end of the
            // list.
            cb = Marshal.ReadInt16(idList);
            size += 2;

            while (cb != 0)
            {
                size += (int)cb;
                idList = ShellApi.NativeMethods.ILGetNext(idList);
                cb = Marshal.ReadInt16(idList);
            }
            return size;
        }

        /// <summary>
        /// Counts the items up to the zero terminator, so an empty list (terminator only) gives 0
        /// and a zero pointer also gives 0.
        /// </summary>
        protected static int GetPidlCount(IntPtr idList)
        {
            int cb;
            if (idList == IntPtr.Zero)
                return 0;
            cb = 0;
            var cu = Marshal.ReadInt16(idList);

            while (cu != 0)
            {
                cb += 1;
                idList = ShellApi.NativeMethods.ILGetNext(idList);
                cu = Marshal.ReadInt16(idList);
            }
            return cb;
        }

        internal static string StrRetToString(STRRET strRet)
        {
            return ItemIdList.StrRetPtrToString(null, strRet);
        }

        public static IntPtr CopyItemIdList(IntPtr source)
        {
            return ShellApi.NativeMethods.ILClone(source);
        }

        private static IntPtr GetPidlForPath(IShellFolder p_Folder, string p_DisplayPath)
        {
            var sfgao = 0;
            IntPtr hwnd;
            IntPtr idList = IntPtr.Zero;
            // An empty path resolves to the Drives folder instead of being parsed.
            if (p_DisplayPath.Length == 0)
            {
                ShellApi.NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL.CSIDL_DRIVES, out idList);
                return idList;
            }
            if (PathCollection.IsDrive(p_DisplayPath))
                PathCollection.IncludeTrailingPathDelimiter(p_DisplayPath);
            // Only UNC paths are parsed with a window handle, which sends them past the quick
            // parsers below and straight to the desktop ParseDisplayName.
            if (PathCollection.IsUNCPath(p_DisplayPath))
                hwnd = Process.GetCurrentProcess().Handle;
            else
                hwnd = IntPtr.Zero;
            // Plain paths try ILCreateFromPathW first and then SHParseDisplayName; the desktop
            // folder is the last fallback.
            if ((p_Folder == null) && (hwnd == IntPtr.Zero))
            {
                idList = ShellApi.NativeMethods.ILCreateFromPathW(p_DisplayPath);
                if (idList != IntPtr.Zero)
                    return idList;
                uint pchEaten;
                if (ShellApi.Succeeded(ShellApi.NativeMethods.SHParseDisplayName(p_DisplayPath, IntPtr.Zero, out idList, 0, out pchEaten)))
                    if (idList != IntPtr.Zero)
                        return idList;
            }
            // The folder passed in is replaced here, so parsing always runs against the desktop.
            p_Folder = ShellApi.Desktop;
            int npchEaten = 0;
            var aIdList = IntPtr.Zero;
            if (p_Folder != null)
            {
                var hrLast = p_Folder.ParseDisplayName(hwnd, IntPtr.Zero, p_DisplayPath, out npchEaten, out aIdList, ref sfgao);
                if (ShellApi.Succeeded(hrLast))
                    idList = aIdList;
            }
            return idList;
        }

        /// <summary>
        /// QuickAccess and Links are built from folder class identifiers. On Vista and later, known
        /// folders come from SHGetKnownFolderIDList, and any other non-negative value is treated as
        /// a CSIDL. If no branch builds an item, the line that stores the special folder throws,
        /// and InitIdLists skips that folder.
        /// </summary>
        private static ItemIdList CreateKnownFolderIdList(ShellFolder aShellFolder)
        {
            var aIdList = IntPtr.Zero;
            ItemIdListBase2 aShellFolderItem = null;
            if (aShellFolder == ShellFolder.QuickAccess)
            {
                aShellFolderItem = new ItemIdList("shell:::" + ShellApi.FolderClassId_QuickAccess);
            }
            else if (aShellFolder == ShellFolder.Links)
            {
                aShellFolderItem = new ItemIdList("shell:::" + ShellApi.FolderClassId_Favorites);
            }
            else if (ShellBrowser.IsVistaOrLater && ShellApi.KnownFolders.ContainsKey(aShellFolder))
            {
                if (ShellApi.Succeeded(ShellApi.NativeMethods.SHGetKnownFolderIDList(ShellApi.KnownFolders[aShellFolder], 0, IntPtr.Zero, out aIdList)))
                    aShellFolderItem = new ItemIdList(aIdList);
            }
            else if (aShellFolder >= 0)
            {
                // The result is ignored, so a failed lookup produces an empty ItemIdList.
                ShellApi.Succeeded(ShellApi.NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, (CSIDL)aShellFolder, out aIdList));
                aShellFolderItem = new ItemIdList(aIdList);
            }
            var aItemIdList = ((aShellFolderItem as ItemIdList));
            // Generic folder kinds are recorded as Invalid so that SpecialFolder does not report
            // them as special folders.
            if ((aShellFolder == ShellFolder.FileSystemFolder) || (aShellFolder == ShellFolder.Unknown))
                aItemIdList.pPathExistsWorkItem.pSpecialFolder = ShellFolder.Invalid;
            else
                aItemIdList.pPathExistsWorkItem.pSpecialFolder = aShellFolder;
            return (aItemIdList);
        }

        #region '' Internal IdList Operations ''

        /// <summary>
        /// The first segment is resolved as a root. A lone root is returned directly, and a root
        /// that is a special folder parses the rest relative to it; otherwise the desktop and then
        /// the Drives folder parse the full path.
        /// </summary>
        private static IntPtr ParsePathParts(string p_DisplayPath)
        {
            IntPtr idList = IntPtr.Zero;
            ShellFolder aShellFolder;

            // Backslash runs are collapsed, so a path such as "\\server\share" splits into two
            // parts.
            var aParts = p_DisplayPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (aParts.Length == 0)
                return idList;
            var aRootIdList = GetPidlForRoot(aParts[0]);
            if ((aRootIdList != IntPtr.Zero) && (aParts.Length == 1))
                return aRootIdList;
            aShellFolder = ShellFolder.Desktop;
            if (aRootIdList != IntPtr.Zero)
            {
                // This temporary wrapper takes ownership of the root list and frees it on dispose,
                // so the root pointer is never returned on this branch.
                var anItemIdList = new ItemIdList(aRootIdList);
                try
                {
                    if ((anItemIdList != null) && !anItemIdList.IsInvalid)
                    {
                        switch (anItemIdList.SpecialFolder)
                        {
                            case ShellFolder.FileSystemFolder:
                            case ShellFolder.Unknown:
                            case ShellFolder.Invalid:
                                break;
                            default:
                                aShellFolder = anItemIdList.SpecialFolder;
                                idList = GetParseNameNative(aShellFolder, p_DisplayPath, 1);
                                break;
                        }
                    }
                }
                finally
                {
                    if (anItemIdList != null)
                        anItemIdList.Dispose();
                }
            }
            if (idList == IntPtr.Zero)
                idList = GetParseNameNative(ShellFolder.Desktop, p_DisplayPath, 0);
            if (idList == IntPtr.Zero)
                idList = GetParseNameNative(ShellFolder.Drives, p_DisplayPath, 0);
            return idList;
        }

        /// <summary>
        /// Builds one entry per ShellFolder value; a value that throws is left out, which makes
        /// GetForSpecialFolder return null for it.
        /// </summary>
        private static void InitIdLists()
        {
            var aFolders = Enum.GetValues(typeof(ShellFolder));
            FIdLists = new Dictionary<ShellFolder, ItemIdList>();
            foreach (ShellFolder aFolder in aFolders)
            {
                try
                {
                    FIdLists.Add(aFolder, CreateKnownFolderIdList(aFolder));
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
    }
}
