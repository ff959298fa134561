/*
 * Wraps a shell item ID list (PIDL) held in COM task memory as a handle that is freed on release,
 * and answers questions about the item it names. Constructors and Parse build the list from file
 * paths, special folders, shell items or a folder plus a relative name. When a plain parse fails,
 * Parse matches the first path part against the Desktop and its items. Names and attributes are
 * read by binding to the folder that holds the last item and calling GetDisplayNameOf or
 * GetAttributesOf. A static map, built on first use, links each ShellFolder value to its list so
 * that lists can be matched to special folders. Per-instance caches (display name, parent path,
 * special folder, folder flag) are cleared whenever the IdList setter swaps the handle.
 */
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
        /// <summary>
        /// Display name cache, filled by the Path setter and the parsing constructor and cleared by
        /// the IdList setter.
        /// </summary>
        private string                                 pDisplayName;
        /// <summary>
        /// Cache for ParentPath; it is null until first read and is reset by the IdList setter.
        /// </summary>
        private string                                 parentPath;
        [ThreadStatic()]
        private static IKnownFolderManager             FKnownFolderManager;
        /// <summary>
        /// Cache for Links, filled on first read.
        /// </summary>
        private static ItemIdList                      FLinksItemIdList;
        /// <summary>
        /// Shared instance with a zero handle, so IsInvalid is true and disposing it frees nothing.
        /// </summary>
        public static readonly ItemIdList              EmptyIdList = new ItemIdList();
        /// <summary>
        /// Lock shared by every instance, taken in ReleaseHandle around freeing the task memory.
        /// </summary>
        private static object                          __Object = new object();
        /// <summary>
        /// Built by InitIdLists on the first read of IdLists; a folder whose list could not be
        /// created has no entry.
        /// </summary>
        private static Dictionary<ShellFolder, ItemIdList> FIdLists;
        /// <summary>
        /// Running this initializer calls GetForSpecialFolder, which reads IdLists, so loading the
        /// type also builds the whole special folder map.
        /// </summary>
        private static ItemIdList                      pFDesktopItemIdList = new ItemIdList(ShellFolder.Desktop);
        /// <summary>
        /// Holds the per-instance special folder, folder flag and cached IShellItem2
        /// (WP_OBJECTNAME); its members are written in place through this field.
        /// </summary>
        private CysarenPathExistsWorkItem.ItemInfo         pPathExistsWorkItem;
        #endregion

        #region '' Constructors ''
        /// <summary>
        /// The handle stays zero, so IsInvalid is true, Count is 0 and ReleaseHandle has nothing to
        /// free.
        /// </summary>
        public ItemIdList()
            : base(IntPtr.Zero)
        {
            // NOTE: This constructor creates an empty ItemIdList (PIDL)
        }

        /// <summary>
        /// Takes ownership of idList: ReleaseHandle frees it with FreeCoTaskMem, so it must come
        /// from the COM task allocator and the caller must not free it.
        /// </summary>
        internal ItemIdList(IntPtr idList)
            : base(idList)
        {
        }

        /// <summary>
        /// Keeps the shell item as well; Dispose releases it, and GetShellItem2 reuses it when it
        /// implements IShellItem2Native.
        /// </summary>
        internal ItemIdList(IntPtr idList, IShellItemNative aShellItem)
            : this(idList)
        {
            this.NativeShellItem = aShellItem;
        }

        /// <summary>
        /// GetFolderPath gives an empty string for a folder this system lacks, and the Path setter
        /// turns an empty path into the Drives list.
        /// </summary>
        public ItemIdList(Environment.SpecialFolder aSpecialFolder)
            : base(IntPtr.Zero)
        {
            // NOTE: This constructor creates an ItemIdList (PIDL) for a special folder
            this.Path = Environment.GetFolderPath(aSpecialFolder);
        }

        /// <summary>
        /// A null path throws in GetPidlForPath when it reads Length; an empty path gives the
        /// Drives list.
        /// </summary>
        public ItemIdList(string aPath)
            : base(IntPtr.Zero)
        {
            // NOTE: This constructor creates an ItemIdList for a path
            this.Path = aPath;
        }

        /// <summary>
        /// A special folder that is not available on this system gives an empty (invalid) ItemIdList,
        /// as the callers test IsInvalid.
        /// </summary>
        public ItemIdList(ShellFolder aSpecialFolder)
            : base(IntPtr.Zero)
        {
            // ILClone gives this instance its own memory, so disposing it leaves the shared map
            // entry intact.
            var aSource = GetForSpecialFolder(aSpecialFolder);
            if (aSource == null || aSource.IsInvalid)
                return;
            this.IdList = CopyItemIdList(aSource.IdList);
            // Must follow the IdList assignment, because the setter clears the cached special
            // folder.
            this.pPathExistsWorkItem.pSpecialFolder = aSource.pPathExistsWorkItem.pSpecialFolder;
        }

        /// <summary>
        /// Copies the list; a null or empty source gives an empty ItemIdList.
        /// </summary>
        public ItemIdList(ItemIdList aItemIdList)
            : base(IntPtr.Zero)
        {
            if (aItemIdList == null || aItemIdList.IsInvalid)
                return;
            // The copy is independent memory, and the special folder is copied after it because
            // the setter resets it.
            this.IdList = CopyItemIdList(aItemIdList.IdList);
            this.pPathExistsWorkItem.pSpecialFolder = aItemIdList.pPathExistsWorkItem.pSpecialFolder;
        }

        internal ItemIdList(IShellItemNative aShellItem)
            : base(IntPtr.Zero)
        {
            // The list from SHGetIDListFromObject is new memory owned by this instance; unlike the
            // two-argument constructor, the shell item is not kept.
            IntPtr idList = GetIDForShellItem(aShellItem);
            if (idList != IntPtr.Zero)
                this.IdList = idList;
        }

        /// <summary>
        /// The list is relative to aShellFolder, not absolute, unless the folder is the Desktop,
        /// which a null argument selects.
        /// </summary>
        internal ItemIdList(IShellFolder aShellFolder, string DisplayPath)
            : base(IntPtr.Zero)
        {
            var attributes = 0;
            if (aShellFolder == null)
                aShellFolder = ShellApi.Desktop;

            // ParseDisplayName's third out value is the count of characters parsed, not a result
            // code.
            int hr;
            var idList = IntPtr.Zero;
            if (ShellApi.Succeeded(aShellFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, DisplayPath, out hr,
                    out idList, ref attributes)))
                this.IdList = idList;
            // Set after IdList because the setter nulls it; it is kept even when parsing fails and
            // the list stays invalid.
            this.pDisplayName = DisplayPath;
        }

        /// <summary>
        /// An empty path gives a copy of Drives; exactly "\\" gives a copy of Network that keeps
        /// "\\" as its display name; any other path is parsed against the folder.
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
        /// First tries the text as a path through GetPidlForPath; if that gives no list, it falls
        /// back to ParsePathParts. It returns null, not an empty list, when both fail.
        /// </summary>
        public static ItemIdList Parse(string p_DisplayPath)
        {
            var aItemIdList = new ItemIdList(p_DisplayPath);
            if (!aItemIdList.IsInvalid)
                return aItemIdList;
            // The failed instance has a zero handle, so disposing it frees no list memory.
            aItemIdList.Dispose();
            var idList = ParsePathParts(p_DisplayPath);
            if (idList != IntPtr.Zero)
                return new ItemIdList(idList);
            return null;
        }

        /// <summary>
        /// Returns null when the shell item yields no list; on success the new instance also keeps
        /// the shell item.
        /// </summary>
        internal static ItemIdList CreateFromShellItem(IShellItemNative aShellItem)
        {
            IntPtr idList = GetIDForShellItem(aShellItem);
            if (idList != IntPtr.Zero)
                return new ItemIdList(idList, aShellItem);
            return null;
        }

        /// <summary>
        /// GetIUnknownForObject adds a reference, which the finally block releases. The result is
        /// new task memory owned by the caller, or zero on failure.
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
        /// Releases the cached shell items before the base class releases the list handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (NativeShellItem != null)
                Marshal.ReleaseComObject(NativeShellItem);
            if (this.pPathExistsWorkItem.WP_OBJECTNAME != null)
            {
                Marshal.ReleaseComObject(this.pPathExistsWorkItem.WP_OBJECTNAME);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Zeroing Handle after freeing makes IsInvalid true, so a second call, such as the one the
        /// IdList setter makes, does nothing.
        /// </summary>
        protected sealed override bool ReleaseHandle()
        {
            if (IsInvalid)
                return true;
            lock (__Object)
            {
                Marshal.FreeCoTaskMem(Handle);
                Handle = IntPtr.Zero;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Only a zero pointer is invalid; the Desktop's list is a valid handle whose Count is 0.
        /// </summary>
        public override bool IsInvalid
        {
            get
            {
                return this.Handle == IntPtr.Zero;
            }
        }

        /// <summary>
        /// The setter frees the old memory and clears every cache, so anything that must survive,
        /// such as the special folder, has to be set after it.
        /// </summary>
        internal IntPtr IdList
        {
            get
            {
                return this.Handle;
            }
            private set
            {
                this.ReleaseHandle();
                this.Handle = value;
                this.pPathExistsWorkItem.pSpecialFolder = null;
                this.pDisplayName = null;
                this.parentPath = null;
                this.pPathExistsWorkItem.IsFolder = null;
            }
        }

        /// <summary>
        /// Also true for an invalid list, since GetPidlCount returns 0 for a zero handle.
        /// </summary>
        public bool IsRootOfNamespace
        {
            get
            {
                return (this.Count == 0);
            }
        }

        /// <summary>
        /// Empty for items outside the file system, because GetName checks SFGAO_FILESYSTEM before
        /// asking for this name.
        /// </summary>
        [DoNotObfuscate]
        public string Path
        {
            get
            {
                return this.GetDisplayName(SIGDN.SIGDN_FILESYSPATH);
            }
            // Keeps the resolved file system path as the display name; when parsing fails or the
            // item has no file system path, it keeps the text it was given instead.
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

        /// <summary>
        /// Before Vista the Desktop counts as a folder without asking; in every other case the
        /// SFGAO_FOLDER attribute decides. The answer is cached until the list changes.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                // Reading SpecialFolder here may scan the whole special folder map on first use.
                if (!this.pPathExistsWorkItem.IsFolder.HasValue)
                    this.pPathExistsWorkItem.IsFolder = !(ShellBrowser.IsVistaOrLater || (this.SpecialFolder != ShellFolder.Desktop)) || this.HasAttributes(SFGAOF.SFGAO_FOLDER);
                return this.pPathExistsWorkItem.IsFolder.Value;
            }

            // Lets callers that already know the answer fill the cache and skip the attribute
            // query.
            internal set
            {
                this.pPathExistsWorkItem.IsFolder = value;
            }
        }

        public string ParentPath
        {
            get
            {
                // An empty Path is cached as is; otherwise the parent is worked out from the path
                // text, not from the list.
                if (this.parentPath == null)
					this.parentPath = string.IsNullOrEmpty(this.Path) ? this.Path : PathCollection.GetParentPathFromPath(this.Path);
                return this.parentPath;
            }
        }

        /// <summary>
        /// Returns an empty string when the browser rejects the special folder; the browser is
        /// disposed in every case.
        /// </summary>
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

        /// <summary>
        /// The name relative to its parent; GetPidlForRoot matches root names against it.
        /// </summary>
        public string Caption
        {
            get
            {
                return this.GetDisplayName(SIGDN.SIGDN_PARENTRELATIVE);
            }
        }

        /// <summary>
        /// Gives an empty string for items with no file system path; a drive path is returned whole
        /// instead of being passed to GetFileName.
        /// </summary>
        public string Name
        {
            get
            {
                var aName = this.GetDisplayName(SIGDN.SIGDN_FILESYSPATH);
                if (aName == string.Empty)
                    return aName;
                if (PathCollection.IsDrive(aName))
                    return aName;
                return RenneBex.IO.Path.GetFileName(aName);
            }
        }

        /// <summary>
        /// The first read runs GetSpecialFolder, and the result, including FileSystemFolder or
        /// Unknown, is cached until the list changes.
        /// </summary>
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

        /// <summary>
        /// If both the parse and the Controls entry give null, the field stays null and both are
        /// tried again on the next read.
        /// </summary>
        internal static ItemIdList Links
        {
            get
            {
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
        /// Before Windows 10, QuickAccess is looked up as Links. The result is the shared map
        /// instance, so callers must not dispose it; it is null when the folder has no entry.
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

        /// <summary>
        /// With a cached special folder this needs no shell call; otherwise it compares against the
        /// map entry and caches a match. For example, a list cached as FileSystemFolder returns
        /// false for Desktop at once.
        /// </summary>
        public bool IsSpecialFolder(ShellFolder aShellFolder)
        {
            if (this.pPathExistsWorkItem.pSpecialFolder.HasValue)
            {
                var aSpecialFolder = this.pPathExistsWorkItem.pSpecialFolder;
                if (aSpecialFolder == aShellFolder)
                    return aSpecialFolder.HasValue;
                return false;
            }
            // CompareTo returns 1 for a null argument, so a folder missing from the map never
            // matches.
            var isSame = this.CompareTo(GetForSpecialFolder(aShellFolder)) == 0;
            if (isSame)
                this.pPathExistsWorkItem.pSpecialFolder = aShellFolder;
            return isSame;
        }

        /// <summary>
        /// True as soon as one folder matches; an empty array gives false.
        /// </summary>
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
        /// True only for strict descendants of the folder; it throws when the folder has no map
        /// entry, because IsParentOf is called on null.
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

        /// <summary>
        /// Any object that is not an ItemIdList, including null, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var aItemIdList = obj as ItemIdList;
            if (aItemIdList != null)
                return Equals(aItemIdList);
            return false;
        }

        /// <summary>
        /// Invalid lists are never equal, not even to themselves. Path text is compared when
        /// neither list is the Desktop and this one has a file system path; otherwise lists of
        /// equal length are compared by the Desktop folder.
        /// </summary>
        public bool Equals(ItemIdList other)
        {
            if (other == null)
                return false;
            if (IsInvalid)
                return false;
            if (other.IsInvalid)
                return false;
            // Min greater than 0 means neither list is the Desktop, whose Count is 0.
            if ((Math.Min(this.Count, other.Count) > 0) && (this.Path != string.Empty))
                return PathCollection.SamePath(this.Path, other.Path);
            if (ReferenceEquals(this, other))
                return true;
            if (this.Count == other.Count)
                return CompareTo(other) == 0;
            return false;
        }

        /// <summary>
        /// For the Desktop it returns this same instance rather than a copy, so disposing the
        /// result disposes this list.
        /// </summary>
        public ItemIdList LastPart()
        {
            if (this.Count > 0)
                return this.GetPart(this.Count - 1, 1);
            return this;
        }

        /// <summary>
        /// Falls back to this same instance when the target cannot be read or is not an ItemIdList.
        /// </summary>
        public ItemIdList LinkTarget
        {
            get
            {
                ItemIdListBase2 lnkTarget;
                try
                {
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

        /// <summary>
        /// Returns null before Vista; otherwise it converts the PROPVARIANT that GetPropVariant
        /// read, which is empty when the item or property was unavailable.
        /// </summary>
        public object GetPropertyVariantValue(SHCOLUMNID pShellColumnID)
        {
            object svalue = null;
            if (ShellBrowser.IsVistaOrLater)
            {
                var propVariant = this.GetPropVariant(pShellColumnID);
                ShellApi.NativeMethods.PropVariantToVariant(ref propVariant, out svalue);
            }
            return svalue;
        }

        /// <summary>
        /// Shared instance created while the type loads; callers must not dispose it.
        /// </summary>
        internal static ItemIdList DesktopItemIdList
        {
            get
            {
                return pFDesktopItemIdList;
            }
        }

        /// <summary>
        /// Builds the map on the first read; later reads return the same dictionary.
        /// </summary>
        private static Dictionary<ShellFolder, ItemIdList> IdLists
        {
            get
            {
                if (FIdLists == null)
                    InitIdLists();
                return FIdLists;
            }
        }

        /// <summary>
        /// COM task memory matches the FreeCoTaskMem in ReleaseHandle.
        /// </summary>
        private static IntPtr AllocItemIdList(int size)
        {
            return Marshal.AllocCoTaskMem(size);
        }

        /// <summary>
        /// Adds each item's leading cb field, which counts its own bytes, and then 2 for the zero
        /// terminator. For example, items of 20 and 14 bytes give 36.
        /// </summary>
        protected static int GetPidlSize(IntPtr idList)
        {
            int size;
            short cb;
            if (idList == IntPtr.Zero)
                return 0;
            size = 0;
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
        /// Counts items up to the zero-length terminator; the Desktop's bare terminator gives 0.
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

        /// <summary>
        /// With no list to count from, an offset-type name comes back empty.
        /// </summary>
        internal static string StrRetToString(STRRET strRet)
        {
            return ItemIdList.StrRetPtrToString(null, strRet);
        }

        /// <summary>
        /// The clone is new task memory that the caller owns.
        /// </summary>
        public static IntPtr CopyItemIdList(IntPtr source)
        {
            return ShellApi.NativeMethods.ILClone(source);
        }

        /// <summary>
        /// An empty path gives the Drives list. Other paths try ILCreateFromPathW, then
        /// SHParseDisplayName, then the Desktop's ParseDisplayName, returning the first non-zero
        /// list, or zero when all fail.
        /// </summary>
        private static IntPtr GetPidlForPath(IShellFolder p_Folder, string p_DisplayPath)
        {
            var sfgao = 0;
            IntPtr hwnd;
            IntPtr idList = IntPtr.Zero;
            if (p_DisplayPath.Length == 0)
            {
                ShellApi.NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL.CSIDL_DRIVES, out idList);
                return idList;
            }
            if (PathCollection.IsDrive(p_DisplayPath))
                PathCollection.IncludeTrailingPathDelimiter(p_DisplayPath);
            if (PathCollection.IsUNCPath(p_DisplayPath))
                hwnd = Process.GetCurrentProcess().Handle;
            else
                hwnd = IntPtr.Zero;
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
            // The last attempt always parses against the Desktop, whatever folder was passed in.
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
        /// QuickAccess and Links are opened by folder class id, other folders by known folder id on
        /// Vista or later, and the rest by CSIDL when the value is not negative. If no branch
        /// builds an item, the cast below gives null and setting its folder throws, which
        /// InitIdLists catches by leaving the folder out of the map.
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
                // The result is not checked, so a failed lookup can store an invalid entry, which
                // callers skip through IsInvalid.
                ShellApi.Succeeded(ShellApi.NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, (CSIDL)aShellFolder, out aIdList));
                aShellFolderItem = new ItemIdList(aIdList);
            }
            var aItemIdList = ((aShellFolderItem as ItemIdList));
            // These two values are stored as Invalid, and GetSpecialFolder skips their keys when
            // it matches lists.
            if ((aShellFolder == ShellFolder.FileSystemFolder) || (aShellFolder == ShellFolder.Unknown))
                aItemIdList.pPathExistsWorkItem.pSpecialFolder = ShellFolder.Invalid;
            else
                aItemIdList.pPathExistsWorkItem.pSpecialFolder = aShellFolder;
            return (aItemIdList);
        }

        #region '' Internal IdList Operations ''

        /// <summary>
        /// For "A\B\C", the root A is looked up among the Desktop and its items. If A maps to a
        /// special folder, "B\C" is parsed inside it; otherwise the whole path is parsed under the
        /// Desktop and then under Drives.
        /// </summary>
        private static IntPtr ParsePathParts(string p_DisplayPath)
        {
            IntPtr idList = IntPtr.Zero;
            ShellFolder aShellFolder;

            var aParts = p_DisplayPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (aParts.Length == 0)
                return idList;
            var aRootIdList = GetPidlForRoot(aParts[0]);
            // A single root part returns the root list directly, and ownership passes to the
            // caller.
            if ((aRootIdList != IntPtr.Zero) && (aParts.Length == 1))
                return aRootIdList;
            aShellFolder = ShellFolder.Desktop;
            if (aRootIdList != IntPtr.Zero)
            {
                // Wrapping the root list makes the finally block free it; any list from
                // GetParseNameNative is separate memory.
                var anItemIdList = new ItemIdList(aRootIdList);
                try
                {
                    if ((anItemIdList != null) && !anItemIdList.IsInvalid)
                    {
                        // Reading SpecialFolder matches the root against the map; plain file
                        // system roots fall through to the Desktop and Drives attempts.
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
            // Fallbacks parse the full path with nothing skipped.
            if (idList == IntPtr.Zero)
                idList = GetParseNameNative(ShellFolder.Desktop, p_DisplayPath, 0);
            if (idList == IntPtr.Zero)
                idList = GetParseNameNative(ShellFolder.Drives, p_DisplayPath, 0);
            return idList;
        }

        private static void InitIdLists()
        {
            // Tries every ShellFolder value; any folder whose list throws while being built is
            // left out, so lookups for it return null.
            var aFolders = Enum.GetValues(typeof(ShellFolder));
            // Assigned before the loop, so a read of IdLists during the loop would see the partial
            // map instead of starting another build.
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

        /// <summary>
        /// Parses the display path relative to the special folder, leaving out its first
        /// aSkipParts parts, and returns the absolute list (IntPtr.Zero on failure).
        /// </summary>
        private static IntPtr GetParseNameNative(ShellFolder aRoot, string p_DisplayPath, int aSkipParts)
        {
            // For "A\B\C" with aSkipParts 1, "B\C" is parsed in the root's folder and the relative
            // result is appended to the root's list.
            var aRootIdList = GetForSpecialFolder(aRoot);
            if ((aRootIdList == null) || aRootIdList.IsInvalid)
                return IntPtr.Zero;
            var aParts = p_DisplayPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // When nothing is left after skipping, a copy of the root list is the answer.
            if (aParts.Length <= aSkipParts)
                return CopyItemIdList(aRootIdList.IdList);
            var aFolder = aRootIdList.BindToFolder();
            if (aFolder == null)
                return IntPtr.Zero;
            int pchEaten;
            var sfgao = 0;
            var aIdList = IntPtr.Zero;
            // The rest of the parts is rejoined with single backslashes, so doubled separators in
            // the input are dropped.
            if (!ShellApi.Succeeded(aFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, string.Join("\\", aParts, aSkipParts, aParts.Length - aSkipParts), out pchEaten, out aIdList, ref sfgao)) || (aIdList == IntPtr.Zero))
                return IntPtr.Zero;
            // ILCombine makes a new list, so the relative one is freed straight after.
            var aResult = ShellApi.NativeMethods.ILCombine(aRootIdList.IdList, aIdList);
            Marshal.FreeCoTaskMem(aIdList);
            return aResult;
        }

        /// <summary>
        /// Finds the Desktop or the Desktop item whose display name is the given root name, and
        /// returns a copy of its list (IntPtr.Zero if there is none).
        /// </summary>
        private static IntPtr GetPidlForRoot(string aRootName)
        {
            // Names are matched case-insensitively in the current culture, first against the
            // Desktop and then against each Desktop item.
            if (aRootName.Equals(DesktopItemIdList.Caption, StringComparison.CurrentCultureIgnoreCase))
                return CopyItemIdList(DesktopItemIdList.IdList);
            IEnumIDList aEnum;
            if (!ShellApi.Succeeded(ShellApi.Desktop.EnumObjects(IntPtr.Zero, SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS, out aEnum)) || (aEnum == null))
                return IntPtr.Zero;
            try
            {
                IntPtr aChild;
                ulong aFetched;
                // Next returns 0 only while it fetches an item, so the loop ends at the end of the
                // list or on an error.
                while (aEnum.Next(1, out aChild, out aFetched) == 0)
                {
                    // The wrapper frees each child when the comparison is done, which is why a
                    // match returns a copy.
                    using (var aItem = new ItemIdList(aChild))
                    {
                        if (aRootName.Equals(aItem.Caption, StringComparison.CurrentCultureIgnoreCase))
                            return CopyItemIdList(aItem.IdList);
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(aEnum);
            }
            return IntPtr.Zero;
        }
        #endregion

        #region '' IdList Parts and Names ''
        /// <summary>
        /// Values of STRRET.uType that StrRetPtrToString tells apart.
        /// </summary>
        private const uint STRRET_WSTR = 0;
        private const uint STRRET_OFFSET = 1;
        private const uint STRRET_CSTR = 2;

        /// <summary>
        /// The number of items; the Desktop (an empty list) has 0.
        /// </summary>
        public int Count
        {
            get
            {
                // Walks the whole list on every read.
                return GetPidlCount(this.Handle);
            }
        }

        /// <summary>
        /// A new list without the last item, or null for the Desktop.
        /// </summary>
        public ItemIdList Parent
        {
            // Returns a new list that the caller owns; an invalid list also gives null, since its
            // Count is 0.
            get
            {
                var aCount = this.Count;
                if (aCount == 0)
                    return null;
                return this.GetPart(0, aCount - 1);
            }
        }

        /// <summary>
        /// True for items under the Network folder or with a UNC file system path.
        /// </summary>
        public bool IsInNetwork
        {
            get
            {
                return this.HasFolderId(ShellFolder.Network) || PathCollection.IsUNCPath(this.Path);
            }
        }

        internal System.Runtime.InteropServices.ComTypes.IStream PIDLStream
        {
            get
            {
                return this.ShellStream;
            }
        }

        /// <summary>
        /// Callers in this file only test the result against zero.
        /// </summary>
        public int CompareTo(ItemIdList other)
        {
            if (other == null)
                return 1;
            // Invalid lists sort before valid ones and are equal among themselves.
            if (this.IsInvalid || other.IsInvalid)
                return (this.IsInvalid ? 0 : 1) - (other.IsInvalid ? 0 : 1);
            // The Desktop's CompareIDs compares absolute lists with lParam 0.
            return ShellApi.Desktop.CompareIDs(0, this.Handle, other.Handle);
        }

        /// <summary>
        /// Returns a new list of aCount items starting at item aStart; it stops early at the end of
        /// this list.
        /// </summary>
        public ItemIdList GetPart(int aStart, int aCount)
        {
            // An invalid list gives a new empty, invalid list rather than null.
            if (IsInvalid)
                return new ItemIdList();
            var aFirst = this.Handle;
            // Both walks stop at the terminator, so indexes past the end are clamped instead of
            // running off the list.
            for (var i = 0; (i < aStart) && (Marshal.ReadInt16(aFirst) != 0); i++)
                aFirst = ShellApi.NativeMethods.ILGetNext(aFirst);
            var aEnd = aFirst;
            for (var i = 0; (i < aCount) && (Marshal.ReadInt16(aEnd) != 0); i++)
                aEnd = ShellApi.NativeMethods.ILGetNext(aEnd);
            // For a list of three items, GetPart(1, 5) starts at the second item and stops at the
            // terminator, copying two items; a start past the end gives size 0.
            var aSize = (int)(aEnd - aFirst);
            var aBytes = new byte[aSize];
            Marshal.Copy(aFirst, aBytes, 0, aSize);
            // Two extra bytes hold the zero terminator, so a size of 0 gives the Desktop's empty
            // but valid list.
            var aIdList = AllocItemIdList(aSize + 2);
            Marshal.Copy(aBytes, 0, aIdList, aSize);
            Marshal.WriteInt16(aIdList, aSize, 0);
            return new ItemIdList(aIdList);
        }

        public ItemIdList Concat(ItemIdList aItemIdList)
        {
            // ILCombine returns new memory owned by the result; a null argument is passed as a
            // zero pointer.
            return new ItemIdList(ShellApi.NativeMethods.ILCombine(this.Handle, aItemIdList == null ? IntPtr.Zero : aItemIdList.Handle));
        }

        /// <summary>
        /// The absolute list of the object with the given name in the given folder, or an empty
        /// list when there is none.
        /// </summary>
        internal static ItemIdList Combine(ItemIdList aParent, string aName)
        {
            // A null parent or one that cannot be bound gives an empty, invalid list, as does a
            // name the folder cannot parse.
            var aFolder = aParent == null ? null : aParent.BindToFolder();
            if (aFolder == null)
                return new ItemIdList();
            using (var aChild = new ItemIdList(aFolder, aName))
            {
                if (aChild.IsInvalid)
                    return new ItemIdList();
                // The relative child is disposed after the concatenation, which has already copied
                // its bytes.
                return aParent.Concat(aChild);
            }
        }

        /// <summary>
        /// The list of the object with the given name relative to the given folder.
        /// </summary>
        internal static ItemIdList FromParentAndName(IShellFolder aParentFolder, string aName)
        {
            // The result is relative to aParentFolder, not absolute.
            return new ItemIdList(aParentFolder, aName);
        }

        /// <summary>
        /// True only for a strict ancestor. For example, a list of 2 items compared with one of 4
        /// checks the child's first 2 items; equal lengths give false.
        /// </summary>
        public bool IsParentOf(ItemIdList aChild)
        {
            if ((aChild == null) || this.IsInvalid || aChild.IsInvalid)
                return false;
            var aCount = this.Count;
            if (aChild.Count <= aCount)
                return false;
            using (var aPart = aChild.GetPart(0, aCount))
                return this.CompareTo(aPart) == 0;
        }

        /// <summary>
        /// True if the special folder exists and this list lies below it.
        /// </summary>
        internal bool HasFolderId(ShellFolder aFolder)
        {
            // False when the folder has no map entry.
            var aFolderIdList = GetForSpecialFolder(aFolder);
            return (aFolderIdList != null) && aFolderIdList.IsParentOf(this);
        }


        /// <summary>
        /// True only if every requested attribute bit comes back set. For example, asking for
        /// FOLDER and FILESYSTEM on a virtual folder returns false.
        /// </summary>
        public bool HasAttributes(SFGAOF aAttributes)
        {
            IntPtr aChild;
            var aParent = this.BindToParent(out aChild);
            if (aParent == null)
                return false;
            var aResult = aAttributes;
            if (!ShellApi.Succeeded(aParent.GetAttributesOf(1, ref aChild, ref aResult)))
                return false;
            return (aResult & aAttributes) == aAttributes;
        }

        /// <summary>
        /// Parses the object again from its parsing name, so a list that came from a change
        /// notification is replaced by a complete one. Returns false if that fails.
        /// </summary>
        public bool Reload()
        {
            // Invalid lists cannot be reloaded, and the Desktop is returned unchanged as success.
            if (this.IsInvalid)
                return false;
            if (this.Count == 0)
                return true;
            var aParseName = this.GetName(SHGNO.SHGDN_FORPARSING, false);
            if (aParseName.Length == 0)
                return false;
            var aIdList = GetPidlForPath(null, aParseName);
            if (aIdList == IntPtr.Zero)
                return false;
            // Setting IdList frees the old memory and clears every cache.
            this.IdList = aIdList;
            return true;
        }

        internal string GetDisplayName(SIGDN aNameType)
        {
            // SIGDN values carry the SHGDN flags in their low word; only file system objects have
            // a file system path.
            return this.GetName((SHGNO)((uint)aNameType & 0xFFFF), aNameType == SIGDN.SIGDN_FILESYSPATH);
        }

        /// <summary>
        /// For the Desktop, BindToParent gives the Desktop itself with an empty relative list,
        /// which names the Desktop.
        /// </summary>
        private string GetName(SHGNO aFlags, bool aFileSystemOnly)
        {
            IntPtr aChild;
            var aParent = this.BindToParent(out aChild);
            if (aParent == null)
                return string.Empty;
            if (aFileSystemOnly)
            {
                var aAttributes = SFGAOF.SFGAO_FILESYSTEM;
                // When aFileSystemOnly is set, an item without SFGAO_FILESYSTEM gives an empty
                // string instead of a name.
                if (!ShellApi.Succeeded(aParent.GetAttributesOf(1, ref aChild, ref aAttributes)) || ((aAttributes & SFGAOF.SFGAO_FILESYSTEM) == 0))
                    return string.Empty;
            }
            STRRET aName;
            if (!ShellApi.Succeeded(aParent.GetDisplayNameOf(aChild, aFlags, out aName)))
                return string.Empty;
            // Passing this lets offset-type names be read relative to this list's last item.
            return StrRetPtrToString(this, aName);
        }

        /// <summary>
        /// Reads the name and frees it. An offset name counts from the last item of the given list,
        /// the one the name was asked for.
        /// </summary>
        internal static unsafe string StrRetPtrToString(ItemIdList aItemIdList, STRRET aStrRet)
        {
            // Only the wide-string form owns memory, and it is freed here once read.
            switch (aStrRet.uType)
            {
                case STRRET_WSTR:
                    var aText = Marshal.PtrToStringUni(aStrRet.pOleStr);
                    Marshal.FreeCoTaskMem(aStrRet.pOleStr);
                    return aText ?? string.Empty;
                case STRRET_OFFSET:
                    if ((aItemIdList == null) || aItemIdList.IsInvalid)
                        return string.Empty;
                    // The offset sits in the low 32 bits of the union field and counts from the
                    // start of the last item; for example, an offset of 4 reads from the fifth
                    // byte of that item.
                    return Marshal.PtrToStringAnsi(aItemIdList.LastItem() + (int)(aStrRet.pOleStr.ToInt64() & 0xFFFFFFFF)) ?? string.Empty;
                case STRRET_CSTR:
                    // The characters lie inline in the struct, starting where pOleStr is stored,
                    // so the field's own address is read; this is why the method is unsafe.
                    return Marshal.PtrToStringAnsi((IntPtr)(&aStrRet.pOleStr)) ?? string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Only the wide-string form owns memory, so the other forms need no freeing.
        /// </summary>
        internal static void FreeStrRet(STRRET aStrRet)
        {
            if ((aStrRet.uType == STRRET_WSTR) && (aStrRet.pOleStr != IntPtr.Zero))
                Marshal.FreeCoTaskMem(aStrRet.pOleStr);
        }

        /// <summary>
        /// Returns an empty PROPVARIANT when there is no shell item or the property read throws a
        /// COMException.
        /// </summary>
        internal PropVariant GetPropVariant(SHCOLUMNID aKey)
        {
            var aPropVariant = new PropVariant();
            var aShellItem = this.GetShellItem2();
            if (aShellItem == null)
                return aPropVariant;
            try
            {
                aShellItem.GetProperty(ref aKey, out aPropVariant);
            }
            catch (COMException)
            {
            }
            return aPropVariant;
        }

        /// <summary>
        /// The shell item this list came from, or one made from its parsing name, kept until
        /// Dispose.
        /// </summary>
        private IShellItem2Native GetShellItem2()
        {
            // The shell item this list was built from is used first when it supports
            // IShellItem2Native.
            var aShellItem = this.NativeShellItem as IShellItem2Native;
            if (aShellItem != null)
                return aShellItem;
            // One made from the parsing name is cached until Dispose; a failed attempt is not
            // cached, so it is tried again on the next call.
            if ((this.pPathExistsWorkItem.WP_OBJECTNAME == null) && !this.IsInvalid)
            {
                IShellItemNative aItem;
                if (ShellApi.Succeeded(VistaControl.SHCreateItemFromParsingName(this.GetName(SHGNO.SHGDN_FORPARSING, false), IntPtr.Zero, typeof(IShellItem2Native).GUID, out aItem)))
                    this.pPathExistsWorkItem.WP_OBJECTNAME = aItem as IShellItem2Native;
            }
            return this.pPathExistsWorkItem.WP_OBJECTNAME;
        }

        /// <summary>
        /// Only entries with the same item count reach the shell comparison. The first match in
        /// dictionary order wins, and a list that matches none becomes FileSystemFolder if it has a
        /// path, otherwise Unknown.
        /// </summary>
        private ShellFolder GetSpecialFolder()
        {
            if (this.IsInvalid)
                return ShellFolder.Invalid;
            var aCount = this.Count;
            foreach (var aEntry in IdLists)
            {
                if ((aEntry.Key == ShellFolder.FileSystemFolder) || (aEntry.Key == ShellFolder.Unknown) || (aEntry.Key == ShellFolder.Invalid))
                    continue;
                if ((aEntry.Value == null) || aEntry.Value.IsInvalid || (aEntry.Value.Count != aCount))
                    continue;
                if (this.CompareTo(aEntry.Value) == 0)
                    return aEntry.Key;
            }
            return this.Path.Length > 0 ? ShellFolder.FileSystemFolder : ShellFolder.Unknown;
        }

        /// <summary>
        /// The shell folder of this list, or null if it cannot be bound.
        /// </summary>
        internal IShellFolder BindToFolder()
        {
            // The Desktop binds to itself; other lists are bound from the Desktop using the
            // absolute list.
            if (this.IsInvalid)
                return null;
            if (this.Count == 0)
                return ShellApi.Desktop;
            IShellFolder aFolder;
            if (ShellApi.Succeeded(ShellApi.Desktop.BindToObject(this.Handle, IntPtr.Zero, typeof(IShellFolder).GUID, out aFolder)))
                return aFolder;
            return null;
        }

        /// <summary>
        /// The folder that holds the last item, with that item's relative list; the Desktop holds
        /// itself.
        /// </summary>
        private IShellFolder BindToParent(out IntPtr aChildIdList)
        {
            // The returned child pointer points into this list's own memory, so it is only valid
            // while this instance is alive and unchanged.
            aChildIdList = IntPtr.Zero;
            if (this.IsInvalid)
                return null;
            aChildIdList = this.LastItem();
            var aCount = this.Count;
            if (aCount <= 1)
                return ShellApi.Desktop;
            // The temporary parent list is disposed after binding; the bound folder does not
            // depend on it.
            using (var aParentIdList = this.GetPart(0, aCount - 1))
                return aParentIdList.BindToFolder();
        }

        /// <summary>
        /// Takes Count − 1 steps; for the Desktop it takes none and returns the handle, which
        /// points at the bare terminator.
        /// </summary>
        private IntPtr LastItem()
        {
            var aItem = this.Handle;
            var aCount = this.Count;
            for (var i = 0; i < aCount - 1; i++)
                aItem = ShellApi.NativeMethods.ILGetNext(aItem);
            return aItem;
        }
        #endregion
    }
}
