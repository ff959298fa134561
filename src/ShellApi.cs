/*
 * Static helpers around the Windows shell: COM interface ids, the desktop folder, HRESULT tests,
 * shell32 strings, registry reads, edit autocomplete, drag auto-scroll, a recursive child-window
 * search, file names from dropped data, and reading and writing shell links, plus the P/Invoke
 * declarations these helpers and the rest of the library call. ShellApi keeps two pieces of static
 * state: the desktop folder, fetched on first use and then reused, and the tick of the last
 * auto-scroll, shared by every control. The link helpers create the object, then load or set it,
 * then release it in a finally block. VistaControl and ListViewEx wrap shell item creation,
 * theming, list view item state and header sort arrows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Microsoft.Win32;
using ComTypes = System.Runtime.InteropServices.ComTypes;

// ReSharper disable InconsistentNaming
namespace RenneBex
{
    #region ShellApi

    internal static class ShellApi
    {
        /// <summary>
        /// The longest extended-length path in characters; GetLinkTarget sizes its buffer with it.
        /// </summary>
        public const int MAX_NTFSPATH = 32767;
        /// <summary>
        /// Index for GetDeviceCaps that returns horizontal pixels per logical inch, which is 96 at
        /// 100% scaling.
        /// </summary>
        public const int LOGPIXELSX = 88;
        public const int WM_SETTEXT = 0x000C;

        /// <summary>
        /// Interface ids passed as riid to CoCreateInstance, QueryInterface or shell factory calls;
        /// each has to equal the Guid of the matching interface.
        /// </summary>
        public static readonly Guid IID_IContextMenu = new Guid("000214e4-0000-0000-c000-000000000046");
        public static readonly Guid IID_IDataObject = new Guid("0000010e-0000-0000-c000-000000000046");
        public static readonly Guid IID_IDropTarget = new Guid("00000122-0000-0000-c000-000000000046");
        public static readonly Guid IID_IPreviewHandler = new Guid("8895b1c6-b41f-4c1c-a562-0d564250836f");
        public static readonly Guid IID_IPropertyDescription = new Guid("6f79d558-3e96-4549-a1d1-7d75d2288814");
        public static readonly Guid IID_IQueryInfo = new Guid("00021500-0000-0000-c000-000000000046");
        public static readonly Guid IID_IShellDetails = new Guid("000214ec-0000-0000-c000-000000000046");
        public static readonly Guid IID_IShellItem = new Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe");
        public static readonly Guid IID_IShellItemArray = new Guid("b63ea76d-1f85-456f-a19c-48159efa858b");
        public static readonly Guid IID_IShellView = new Guid("000214e3-0000-0000-c000-000000000046");
        /// <summary>
        /// A class id, not an interface id; it is created with CoCreateInstance.
        /// </summary>
        public static readonly Guid CLSID_DragDropHelper = new Guid("4657278a-411b-11d2-839a-00c04fd918d0");

        /// <summary>
        /// Not readonly: Marshal.QueryInterface takes it by ref.
        /// </summary>
        public static Guid IID_IColumnManager = new Guid("d8ec27bb-3f3b-4042-b10a-4acfd924d453");

        /// <summary>
        /// The shell link object behind .lnk files, created by CreateShellLink.
        /// </summary>
        private static readonly Guid CLSID_ShellLink = new Guid("00021401-0000-0000-c000-000000000046");

        /// <summary>
        /// Appended to "shell:::", so the braces are part of the text.
        /// </summary>
        public const string FolderClassId_QuickAccess = "{679f85cb-0220-4080-b29b-5540cc05aab6}";
        public const string FolderClassId_Favorites = "{323ca680-c24d-4099-b94d-446dd2d7249e}";

        /// <summary>
        /// Folders without a CSIDL, reached through SHGetKnownFolderIDList.
        /// </summary>
        public static readonly Dictionary<ShellFolder, Guid> KnownFolders = new Dictionary<ShellFolder, Guid>
        {
            { ShellFolder.Libraries, new Guid("1b3ea5dc-b587-4786-b4ef-bd1dc332aeae") },
            { ShellFolder.DocumentsLibrary, new Guid("7b0db17d-9cd2-4a93-9733-46cc89022e7c") },
            { ShellFolder.MusicLibrary, new Guid("2112ab0a-c86a-4ffe-a368-0de96e47012e") },
            { ShellFolder.PicturesLibrary, new Guid("a990ae9f-a03b-4e80-94bc-9912d7504104") },
            { ShellFolder.VideosLibrary, new Guid("491e922f-5643-4af4-a7eb-4e7a138d8174") },
            { ShellFolder.OneDrive, new Guid("a52bba46-e9e1-435f-b3d9-28daa648c0f6") },
        };

        /// <summary>
        /// GetRegValue casts this value to RegistryHive, whose members use the same native key
        /// values, so HKEY_CURRENT_USER becomes RegistryHive.CurrentUser.
        /// </summary>
        internal enum RegRootKey : uint
        {
            HKEY_CURRENT_USER = 0x80000001,
        }

        /// <summary>
        /// GetRegValue reads only the two WOW64 bits, to pick the registry view, and always opens
        /// the key read-only.
        /// </summary>
        [Flags]
        internal enum RegistryAccess
        {
            QueryValue = 0x0001,
            WOW64_64Key = 0x0100,
            WOW64_32Key = 0x0200,
        }

        /// <summary>
        /// KEYFIRST equals WM_KEYDOWN and MOUSEFIRST equals WM_MOUSEMOVE, so they double as those
        /// messages.
        /// </summary>
        internal enum WM : uint
        {
            KILLFOCUS = 0x0008,
            DRAWITEM = 0x002B,
            MEASUREITEM = 0x002C,
            NOTIFY = 0x004E,
            CONTEXTMENU = 0x007B,
            KEYFIRST = 0x0100,
            KEYUP = 0x0101,
            CHAR = 0x0102,
            SYSKEYDOWN = 0x0104,
            SYSKEYUP = 0x0105,
            INITMENUPOPUP = 0x0117,
            MENUSELECT = 0x011F,
            MENUCHAR = 0x0120,
            MOUSEFIRST = 0x0200,
            LBUTTONDOWN = 0x0201,
            LBUTTONUP = 0x0202,
            LBUTTONDBLCLK = 0x0203,
        }

        /// <summary>
        /// The standard clipboard format of a dropped file list.
        /// </summary>
        private const int CF_HDROP = 15;
        /// <summary>
        /// Maps the module only to read its resources; none of its code runs.
        /// </summary>
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x2;
        private const int WM_VSCROLL = 0x0115;
        /// <summary>
        /// wParam values of WM_VSCROLL: scroll one line up or one line down.
        /// </summary>
        private const int SB_LINEUP = 0;
        private const int SB_LINEDOWN = 1;

        private static IShellFolder desktop;
        /// <summary>
        /// One value shared by all controls, so a scroll in one control also delays auto-scroll in
        /// another.
        /// </summary>
        private static int lastAutoScrollTick;

        /// <summary>
        /// The desktop folder, fetched once and kept.
        /// </summary>
        internal static IShellFolder Desktop
        {
            get
            {
                // Fetched on first access; a failing HRESULT is thrown as an exception here.
                if (desktop == null)
                    Marshal.ThrowExceptionForHR(NativeMethods.SHGetDesktopFolder(out desktop));
                return desktop;
            }
        }

        /// <summary>
        /// The sign bit of an HRESULT marks failure, so S_FALSE (1) counts as success and E_FAIL as
        /// failure.
        /// </summary>
        public static bool Succeeded(int hr) => hr >= 0;

        public static bool Failed(int hr) => hr < 0;

        /// <summary>
        /// Puts a one-based overlay index into bits 8 to 11 of an item state: 2 gives 0x200, which
        /// falls inside TVIS_OVERLAYMASK 0x0F00.
        /// </summary>
        public static int INDEXTOOVERLAYMASK(int i) => i << 8;

        /// <summary>
        /// Win32Exception looks up the system message text for the code.
        /// </summary>
        public static string GetErrorMessageText(int errorCode) => new Win32Exception(errorCode).Message;

        public static DateTime FiletimeToDateTime(ComTypes.FILETIME fileTime)
        {
            // The low half goes through uint so its top bit is not sign-extended: a low half of -1
            // becomes 4294967295, not a value with every high bit set. FromFileTime returns local
            // time.
            return DateTime.FromFileTime(((long)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime);
        }

        /// <summary>
        /// Returns null when shell32 or the string cannot be loaded.
        /// </summary>
        public static string GetShell32ResourceString(RES_ID_SHELL32 id)
        {
            // Each successful load is paired with FreeLibrary in the finally block, including when
            // no string is found.
            var module = NativeMethods.LoadLibraryEx("shell32.dll", IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (module == IntPtr.Zero)
                return null;
            try
            {
                var buffer = new StringBuilder(1024);
                // LoadString returns the number of characters copied, or 0 when the id has no
                // string; a string longer than 1023 characters comes back cut.
                return NativeMethods.LoadString(module, (uint)id, buffer, buffer.Capacity) > 0 ? buffer.ToString() : null;
            }
            finally
            {
                NativeMethods.FreeLibrary(module);
            }
        }

        public static object GetRegValue(RegRootKey rootKey, string subKey, RegistryAccess access, string valueName, object defaultValue)
        {
            // The 64-bit view wins when both WOW64 bits are set; with neither, the process's own
            // view is used.
            var view = (access & RegistryAccess.WOW64_64Key) != 0 ? RegistryView.Registry64
                : (access & RegistryAccess.WOW64_32Key) != 0 ? RegistryView.Registry32 : RegistryView.Default;
            using (var baseKey = RegistryKey.OpenBaseKey((RegistryHive)(int)rootKey, view))
            using (var key = baseKey.OpenSubKey(subKey, false))
            {
                // A missing key and a missing value both return defaultValue.
                return key == null ? defaultValue : key.GetValue(valueName, defaultValue);
            }
        }

        public static bool EnableAutoComplete(Control control, bool fileSystem, bool url)
        {
            // With no source selected, suggest and append are forced off; with a source, only the
            // source bits are passed and the FORCE bits are left out.
            var flags = SHACF.SHACF_AUTOSUGGEST_FORCE_OFF | SHACF.SHACF_AUTOAPPEND_FORCE_OFF;
            if (fileSystem || url)
                flags = (fileSystem ? SHACF.SHACF_FILESYSTEM : 0) | (url ? SHACF.SHACF_URLALL : 0);
            // control.Handle creates the window handle if it does not exist yet.
            return Succeeded(NativeMethods.SHAutoComplete(control.Handle, flags));
        }

        /// <summary>
        /// Scrolls one line when the point lies within a line's height of the top or bottom edge
        /// and at least delay milliseconds passed since the last scroll. True when it scrolled.
        /// </summary>
        public static bool CheckAutoScroll(Control control, Point clientPoint, int delay)
        {
            int direction;
            // The edge zones are one font height tall: with a client height of 200 and a font
            // height of 15, a Y below 15 scrolls up and a Y above 185 scrolls down.
            if (clientPoint.Y < control.Font.Height)
                direction = SB_LINEUP;
            else if (clientPoint.Y > control.ClientSize.Height - control.Font.Height)
                direction = SB_LINEDOWN;
            else
                return false;

            // The difference stays correct across the wraparound of TickCount after about 24.9
            // days.
            if (unchecked(Environment.TickCount - lastAutoScrollTick) < delay)
                return false;
            lastAutoScrollTick = Environment.TickCount;
            // The tick is stored before the message is sent, so the delay counts from this scroll.
            NativeMethods.SendMessage(control.Handle, WM_VSCROLL, (IntPtr)direction, IntPtr.Zero);
            return true;
        }

        /// <summary>
        /// Like FindWindowEx, but searches all descendants. An empty window text matches any.
        /// </summary>
        public static IntPtr FindChildWindow(IntPtr parent, IntPtr childAfter, string className, string windowText)
        {
            // Searches the direct children first, starting after childAfter, then goes depth first
            // into each child; childAfter applies only at the top level.
            if (parent == IntPtr.Zero)
                return IntPtr.Zero;
            // FindWindowEx ignores a null title, so an empty windowText matches any window text.
            var title = string.IsNullOrEmpty(windowText) ? null : windowText;
            var found = NativeMethods.FindWindowEx(parent, childAfter, className, title);
            if (found != IntPtr.Zero)
                return found;

            // Passing null for both class and title lists every direct child in turn, each call
            // starting after the previous one.
            var child = NativeMethods.FindWindowEx(parent, IntPtr.Zero, null, null);
            while (child != IntPtr.Zero)
            {
                found = FindChildWindow(child, IntPtr.Zero, className, windowText);
                if (found != IntPtr.Zero)
                    return found;
                child = NativeMethods.FindWindowEx(parent, child, null, null);
            }
            return IntPtr.Zero;
        }

        public static IntPtr PidlFromShellItem(IShellItemNative item) => ItemIdList.GetIDForShellItem(item);

        public static string[] GetFileNamesFromIDataObjectW(System.Windows.Forms.IDataObject dataObject) => GetFileNamesFromHDrop(dataObject, true);

        public static string[] GetFileNamesFromIDataObjectA(System.Windows.Forms.IDataObject dataObject) => GetFileNamesFromHDrop(dataObject, false);

        /// <summary>
        /// Reads the CF_HDROP medium of the data object; null when it has none.
        /// </summary>
        private static string[] GetFileNamesFromHDrop(System.Windows.Forms.IDataObject dataObject, bool unicode)
        {
            // Only data objects that also implement the COM IDataObject, such as the WinForms
            // DataObject, can be read; any other object gives null.
            var comDataObject = dataObject as ComTypes.IDataObject;
            if (comDataObject == null)
                return null;

            // lindex -1 asks for all of the data, and the medium must be an HGLOBAL.
            var format = new ComTypes.FORMATETC
            {
                cfFormat = CF_HDROP,
                dwAspect = ComTypes.DVASPECT.DVASPECT_CONTENT,
                lindex = -1,
                tymed = ComTypes.TYMED.TYMED_HGLOBAL
            };
            ComTypes.STGMEDIUM medium;
            try
            {
                // GetData throws when the object carries no file list, and that is turned into
                // null.
                comDataObject.GetData(ref format, out medium);
            }
            catch (COMException)
            {
                return null;
            }

            try
            {
                // The HGLOBAL of the medium is the HDROP that DragQueryFile reads.
                var hDrop = medium.unionmember;
                // Index uint.MaxValue makes DragQueryFile return the number of files instead of a
                // name.
                var count = unicode ? NativeMethods.DragQueryFileW(hDrop, uint.MaxValue, null, 0)
                    : NativeMethods.DragQueryFileA(hDrop, uint.MaxValue, null, 0);
                var fileNames = new string[count];
                // Reads one name per index from 0 to count - 1, so the array keeps the order of
                // the drop.
                for (uint i = 0; i < count; i++)
                {
                    // With a null buffer, the call returns the name's length without its
                    // terminator, hence the + 1: a 10-character name gets a buffer of 11.
                    var length = unicode ? NativeMethods.DragQueryFileW(hDrop, i, null, 0)
                        : NativeMethods.DragQueryFileA(hDrop, i, null, 0);
                    var buffer = new StringBuilder((int)length + 1);
                    if (unicode)
                        NativeMethods.DragQueryFileW(hDrop, i, buffer, buffer.Capacity);
                    else
                        NativeMethods.DragQueryFileA(hDrop, i, buffer, buffer.Capacity);
                    fileNames[i] = buffer.ToString();
                }
                return fileNames;
            }
            finally
            {
                // Frees the medium, and with it the HDROP, once the names have been copied into
                // strings.
                NativeMethods.ReleaseStgMedium(ref medium);
            }
        }

        public static string GetLinkTarget(string linkPath)
        {
            // Throws when the file cannot be loaded as a link; in that case there is nothing left
            // to release.
            var link = LoadShellLink(linkPath);
            try
            {
                // GetPath gets no find data (IntPtr.Zero) and flags 0.
                var target = new StringBuilder(MAX_NTFSPATH);
                ((IShellLinkW)link).GetPath(target, target.Capacity, IntPtr.Zero, 0);
                return target.ToString();
            }
            finally
            {
                // Released even when GetPath throws, because LoadShellLink hands over an object
                // this method owns.
                Marshal.ReleaseComObject(link);
            }
        }

        /// <summary>
        /// Null when the link has no target id list.
        /// </summary>
        public static ItemIdList GetLinkTargetIdList(string linkPath)
        {
            var link = LoadShellLink(linkPath);
            try
            {
                ((IShellLinkW)link).GetIDList(out var idList);
                return idList == IntPtr.Zero ? null : new ItemIdList(idList);
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }

        public static void CreateShellShortcut(string targetPath, string linkPath)
        {
            // Calls SetPath, then Save with fRemember true, which writes the .lnk at linkPath and
            // makes it the object's current file.
            var link = CreateShellLink();
            try
            {
                ((IShellLinkW)link).SetPath(targetPath);
                ((ComTypes.IPersistFile)link).Save(linkPath, true);
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }

        private static object CreateShellLink()
        {
            object link;
            // Throws on any failing HRESULT, so callers always receive a created object.
            Marshal.ThrowExceptionForHR(NativeMethods.CoCreateInstance(CLSID_ShellLink, IntPtr.Zero, 1 /* CLSCTX_INPROC_SERVER */,
                typeof(IShellLinkW).GUID, out link));
            return link;
        }

        private static object LoadShellLink(string linkPath)
        {
            // If Load fails, the new object is released before the exception propagates, so only a
            // loaded link reaches the caller, which must then release it.
            var link = CreateShellLink();
            try
            {
                ((ComTypes.IPersistFile)link).Load(linkPath, 0 /* STGM_READ */);
            }
            catch
            {
                Marshal.ReleaseComObject(link);
                throw;
            }
            return link;
        }

        /// <summary>
        /// Resets the floating point unit, which some native components leave changed.
        /// </summary>
        public static void FixFPU() => NativeMethods._fpreset();

        /// <summary>
        /// COM calls methods by vtable slot, so they stay in native order up to SetPath, the last
        /// one this class calls.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("000214f9-0000-0000-c000-000000000046")]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
            void Resolve(IntPtr hwnd, uint fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }

        #region NativeMethods

        /// <summary>
        /// P/Invoke declarations grouped by DLL, plus small wrappers where a call needs a
        /// conversion or an extra step.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// fnBar values for GetScrollInfo.
            /// </summary>
            public const int SB_HORZ = 0;
            public const int SB_VERT = 1;

            // shell32

            [DllImport("shell32.dll")]
            internal static extern int SHGetDesktopFolder([MarshalAs(UnmanagedType.Interface)] out IShellFolder ppshf);

            /// <summary>
            /// With SHCNF_PATHW, the two strings are passed as UTF-16 paths; a null string is
            /// passed as a null pointer.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            internal static extern void SHChangeNotify(SHCNE wEventId, SHCNF uFlags, string dwItem1, string dwItem2);

            [DllImport("shell32.dll")]
            internal static extern bool SHChangeNotifyDeregister(uint ulID);

            [DllImport("shell32.dll")]
            internal static extern int SHDoDragDrop(IntPtr hwnd, ComTypes.IDataObject pdata, [MarshalAs(UnmanagedType.Interface)] object pdsrc,
                int dwEffect, out int pdwEffect);

            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SHGetFileInfo(string pszPath, FileAttributes dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags);

[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SHGetFileInfo(IntPtr pidl, FileAttributes dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags);

            [DllImport("shell32.dll")]
            internal static extern int SHGetIDListFromObject(IntPtr punk, out IntPtr ppidl);

            [DllImport("shell32.dll")]
            internal static extern int SHGetImageList(int iImageList, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out Com.IImageList ppv);

            /// <summary>
            /// The same export as SHGetImageList, but the interface pointer comes back raw, a form
            /// the comctl32 ImageList_ functions accept as an image list handle.
            /// </summary>
            [DllImport("shell32.dll", EntryPoint = "SHGetImageList")]
            internal static extern int SHGetImageListHandle(int iImageList, ref Guid riid, ref IntPtr handle);

            /// <summary>
            /// LPStruct passes the Guid by reference, as the native REFKNOWNFOLDERID expects.
            /// </summary>
            [DllImport("shell32.dll")]
            internal static extern int SHGetKnownFolderIDList([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppidl);

            [DllImport("shell32.dll")]
            internal static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl);

            /// <summary>
            /// sfgaoIn 0 requests no attributes; the caller has to free the returned pidl.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            internal static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

            [DllImport("shell32.dll")]
            internal static extern IntPtr ILClone(IntPtr pidl);

            [DllImport("shell32.dll")]
            internal static extern IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);

            /// <summary>
            /// Returns zero when the path cannot be turned into an id list.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr ILCreateFromPathW(string pszPath);

            /// <summary>
            /// Steps to the next item id in a list, returning zero at the end.
            /// </summary>
            [DllImport("shell32.dll")]
            internal static extern IntPtr ILGetNext(IntPtr pidl);

            /// <summary>
            /// cch counts characters; the A form reads the names as ANSI.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            internal static extern uint DragQueryFileW(IntPtr hDrop, uint iFile, StringBuilder lpszFile, int cch);

            [DllImport("shell32.dll", CharSet = CharSet.Ansi)]
            internal static extern uint DragQueryFileA(IntPtr hDrop, uint iFile, StringBuilder lpszFile, int cch);

            // user32

            [DllImport("user32.dll")]
            internal static extern IntPtr CreatePopupMenu();

            [DllImport("user32.dll")]
            internal static extern bool DestroyMenu(IntPtr hMenu);

            [DllImport("user32.dll")]
            internal static extern int GetMenuDefaultItem(IntPtr hMenu, uint fByPos, uint gmdiFlags);

            [DllImport("user32.dll")]
            internal static extern int GetMenuItemID(IntPtr hMenu, int nPos);

            /// <summary>
            /// uFlags takes ShellTrackPopupMenu values; with TPM_RETURNCMD, the result is the
            /// chosen command id.
            /// </summary>
            [DllImport("user32.dll")]
            internal static extern int TrackPopupMenu(IntPtr hMenu, uint uFlags, int x, int y, int nReserved, IntPtr hWnd, IntPtr prcRect);

            [DllImport("user32.dll")]
            internal static extern bool DestroyIcon(IntPtr hIcon);

            /// <summary>
            /// The callback receives every descendant, not only the direct children.
            /// </summary>
            [DllImport("user32.dll")]
            internal static extern bool EnumChildWindows(IntPtr hWndParent, EnumWinCallBackDelegate lpEnumFunc, IntPtr lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

            /// <summary>
            /// This overload takes the title as a pointer, so IntPtr.Zero can be passed as the
            /// window name.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, IntPtr lpszWindow);

            [DllImport("user32.dll")]
            internal static extern IntPtr GetFocus();

            [DllImport("user32.dll")]
            internal static extern IntPtr SetFocus(IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern bool IsChild(IntPtr hWndParent, IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern bool GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi);

            /// <summary>
            /// The rectangle is in screen coordinates.
            /// </summary>
            [DllImport("user32.dll")]
            internal static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

            /// <summary>
            /// Only one window can be locked at a time; IntPtr.Zero unlocks it.
            /// </summary>
            [DllImport("user32.dll")]
            internal static extern bool LockWindowUpdate(IntPtr hWndLock);

            /// <summary>
            /// uFlags takes SWP values such as SWP_NOZORDER | SWP_NOACTIVATE (0x14), which keep the
            /// z-order and leave activation unchanged.
            /// </summary>
            [DllImport("user32.dll")]
            internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

            /// <summary>
            /// The overloads differ only in the types of msg and lParam, so enum messages, strings,
            /// arrays and structs can be passed without casts at the call site.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SendMessage(IntPtr hWnd, LVM msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// An int array is passed as a pointer to its first element, as array-taking messages
            /// expect.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SendMessage(IntPtr hWnd, LVM msg, IntPtr wParam, int[] lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SendMessage(IntPtr hWnd, TVM msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// ref passes the address of the TVITEM for the duration of the call, so the caller
            /// sees any fields the control writes back.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SendMessage(IntPtr hWnd, TVM msg, IntPtr wParam, ref TVITEM lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SendMessage(IntPtr hWnd, TVM msg, IntPtr wParam, ref TVITEMEX lParam);

            /// <summary>
            /// wParam is pointer sized, so the flag goes through as an IntPtr.
            /// </summary>
            internal static IntPtr SendMessage(IntPtr hWnd, TVM msg, TVGN wParam, IntPtr lParam) =>
                SendMessage(hWnd, msg, (IntPtr)(int)wParam, lParam);

            // kernel32

            [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
            private static extern void MoveMemory(IntPtr destination, IntPtr source, UIntPtr length);

            /// <summary>
            /// length must not be negative, because the uint cast turns -1 into 4294967295 bytes.
            /// RtlMoveMemory also copies overlapping ranges correctly.
            /// </summary>
            internal static void CopyMemory(IntPtr destination, IntPtr source, int length) =>
                MoveMemory(destination, source, (UIntPtr)(uint)length);

            /// <summary>
            /// SetLastError keeps the error code for Marshal.GetLastWin32Error in the wrapper
            /// below.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);

            /// <summary>
            /// Creates the folder; on failure the system message is shown when showErrors is set.
            /// </summary>
            internal static bool CreateDirectory(string path, bool showErrors)
            {
                if (CreateDirectory(path, IntPtr.Zero))
                    return true;
                // Read straight after the call, before MessageBox can overwrite the thread's last
                // error.
                var error = Marshal.GetLastWin32Error();
                if (showErrors)
                    MessageBox.Show(new Win32Exception(error).Message, path, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            /// <summary>
            /// On failure the handle is INVALID_HANDLE_VALUE (-1), not zero; a valid handle is
            /// closed with FindClose.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            internal static extern bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

            [DllImport("kernel32.dll")]
            internal static extern bool FindClose(IntPtr hFindFile);

            /// <summary>
            /// All three results are byte counts; the first one is limited by the caller's quota.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            internal static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out long lpFreeBytesAvailable, out long lpTotalNumberOfBytes,
                out long lpTotalNumberOfFreeBytes);

            /// <summary>
            /// Returns the length copied, or the size needed when cchBuffer is too small, and 0 on
            /// failure.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            internal static extern uint GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, uint cchBuffer);

            [DllImport("kernel32.dll")]
            internal static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

            [DllImport("kernel32.dll")]
            internal static extern bool FreeLibrary(IntPtr hModule);

            // ole32

            [DllImport("ole32.dll")]
            internal static extern int CoCreateInstance([MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, IntPtr pUnkOuter, uint dwClsContext,
                [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

            /// <summary>
            /// An hGlobal of zero makes the call allocate new memory for the stream.
            /// </summary>
            [DllImport("ole32.dll")]
            internal static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out ComTypes.IStream ppstm);

            [DllImport("ole32.dll")]
            internal static extern void ReleaseStgMedium(ref ComTypes.STGMEDIUM pmedium);

            // propsys

            [DllImport("propsys.dll")]
            internal static extern int PSGetPropertyDescription(ref SHCOLUMNID propkey, ref Guid riid,
                [MarshalAs(UnmanagedType.Interface)] out IPropertyDescription ppv);

            /// <summary>
            /// Converts to a VARIANT, which the marshaler turns into a managed object.
            /// </summary>
            [DllImport("propsys.dll")]
            internal static extern int PropVariantToVariant(ref PropVariant pPropVar, [MarshalAs(UnmanagedType.Struct)] out object pVar);

            /// <summary>
            /// Returns below zero, zero or above zero as var1 sorts before, with or after var2.
            /// </summary>
            [DllImport("propsys.dll")]
            internal static extern int VariantCompare([In, MarshalAs(UnmanagedType.Struct)] ref object var1, [In, MarshalAs(UnmanagedType.Struct)] ref object var2);

            // shlwapi

            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "PathMatchSpecW")]
            internal static extern bool PathMatchSpec(string pszFile, string pszSpec);

            /// <summary>
            /// Compares runs of digits as numbers, so "file2" sorts before "file10".
            /// </summary>
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
            internal static extern int StrCmpLogicalW(string psz1, string psz2);

            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "StrFormatByteSizeW")]
            private static extern IntPtr FormatByteSize(long qdw, StringBuilder pszBuf, uint cchBuf);

            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "StrFormatKBSizeW")]
            private static extern IntPtr FormatKBSize(long qdw, StringBuilder pszBuf, uint cchBuf);

            /// <summary>
            /// alwaysKB gives the "123 KB" form of the size column, else bytes, KB, MB … as fits.
            /// </summary>
            internal static string FormatByteSize(long size, bool alwaysKB)
            {
                // The native calls write into this 64-character buffer, and cchBuf passes its
                // capacity.
                var buffer = new StringBuilder(64);
                if (alwaysKB)
                    FormatKBSize(size, buffer, (uint)buffer.Capacity);
                else
                    FormatByteSize(size, buffer, (uint)buffer.Capacity);
                return buffer.ToString();
            }

            /// <summary>
            /// Gives an object its site; a null site clears it.
            /// </summary>
            [DllImport("shlwapi.dll")]
            internal static extern int IUnknown_SetSite([MarshalAs(UnmanagedType.IUnknown)] object punk, [MarshalAs(UnmanagedType.IUnknown)] object punkSite);

            [DllImport("shlwapi.dll")]
            internal static extern int SHCreateThreadRef(ref int pcRef, [MarshalAs(UnmanagedType.IUnknown)] out object ppunk);

            [DllImport("shlwapi.dll")]
            internal static extern int SHSetThreadRef([MarshalAs(UnmanagedType.IUnknown)] object punk);

            [DllImport("shlwapi.dll")]
            internal static extern int SHAutoComplete(IntPtr hwndEdit, SHACF dwFlags);

            // comctl32

            [DllImport("comctl32.dll")]
            internal static extern bool ImageList_Draw(IntPtr himl, int i, IntPtr hdcDst, int x, int y, ILD fStyle);

            /// <summary>
            /// The returned HICON is a new icon that DestroyIcon has to free.
            /// </summary>
            [DllImport("comctl32.dll")]
            internal static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

            [DllImport("comctl32.dll")]
            internal static extern bool ImageList_GetIconSize(IntPtr himl, out int cx, out int cy);

            // gdi32

            [DllImport("gdi32.dll")]
            internal static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

            // mpr

            [DllImport("mpr.dll", CharSet = CharSet.Unicode, EntryPoint = "WNetGetConnectionW")]
            internal static extern int WNetGetConnection(string lpLocalName, StringBuilder lpRemoteName, ref int lpnLength);

            // msvcrt

            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void _fpreset();
        }

        #endregion
    }

    #endregion

    #region VistaControl

    /// <summary>
    /// Declarations for shell item creation and window theming, plus an int-argument helper for
    /// messages.
    /// </summary>
    internal static class VistaControl
    {
        /// <summary>
        /// Fails with a negative HRESULT for a path that does not parse; NewBrowseForFolder then
        /// leaves the start folder unset.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHCreateItemFromParsingName(string pszPath, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out IShellItemNative ppv);

        /// <summary>
        /// Builds a shell item array from the items of a dropped or copied data object.
        /// </summary>
        [DllImport("shell32.dll")]
        internal static extern int SHCreateShellItemArrayFromDataObject(ComTypes.IDataObject pdo, ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out IShellItemArray ppv);

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        /// <summary>
        /// The ints are widened to IntPtr; a negative lParam keeps its sign on 64 bit.
        /// </summary>
        internal static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam) =>
            ShellApi.NativeMethods.SendMessage(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam);

        /// <summary>
        /// Applies the theme only where visual styles are in use.
        /// </summary>
        internal static void SetWindowThemeChecked(IntPtr hWnd, string subAppName, string subIdList)
        {
            if (VisualStyleRenderer.IsSupported)
                SetWindowTheme(hWnd, subAppName, subIdList);
        }
    }

    #endregion

    #region ListViewEx

    /// <summary>
    /// List view and header helpers that work by sending messages to the native handle.
    /// </summary>
    internal static class ListViewEx
    {
        /// <summary>
        /// HDM_FIRST (0x1200) plus 11 and 12, the wide forms; HDI_FORMAT makes fmt the only field
        /// read or written.
        /// </summary>
        private const int HDM_GETITEMW = 0x120B;
        private const int HDM_SETITEMW = 0x120C;
        private const uint HDI_FORMAT = 0x0004;
        /// <summary>
        /// The header's sort arrow bits; SetColumnBitmap sets at most one of them per column.
        /// </summary>
        private const int HDF_SORTDOWN = 0x0200;
        private const int HDF_SORTUP = 0x0400;

        /// <summary>
        /// The native LVITEM up to iIndent; LVM_SETITEMSTATE reads only its state and stateMask.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LVITEM
        {
            public uint mask;
            public int iItem;
            public int iSubItem;
            public LVIS state;
            public LVIS stateMask;
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            public IntPtr lParam;
            public int iIndent;
        }

        /// <summary>
        /// The whole native HDITEM, so the control writes fmt into memory that this struct owns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct HDITEM
        {
            public uint mask;
            public int cxy;
            public IntPtr pszText;
            public IntPtr hbm;
            public int cchTextMax;
            public int fmt;
            public IntPtr lParam;
            public int iImage;
            public int iOrder;
            public uint type;
            public IntPtr pvFilter;
            public uint state;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, LVM msg, IntPtr wParam, ref LVITEM lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref HDITEM lParam);

        internal static int GetItemCount(IntPtr hWnd) =>
            ShellApi.NativeMethods.SendMessage(hWnd, LVM.LVM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero).ToInt32();

        /// <summary>
        /// Returns only the state bits set in mask, e.g. whether LVIS_SELECTED is on.
        /// </summary>
        internal static int GetListViewItemState(IntPtr hWnd, int index, LVIS mask) =>
            ShellApi.NativeMethods.SendMessage(hWnd, LVM.LVM_GETITEMSTATE, (IntPtr)index, (IntPtr)(int)mask).ToInt32();

        /// <summary>
        /// Sets the bits of mask to those of state; index -1 means every item.
        /// </summary>
        internal static void SetListViewItemState(IntPtr hWnd, int index, LVIS mask, LVIS state)
        {
            // Bits of stateMask that are clear in state get cleared: mask LVIS_SELECTED with state
            // 0 deselects.
            var item = new LVITEM { stateMask = mask, state = state };
            SendMessage(hWnd, LVM.LVM_SETITEMSTATE, (IntPtr)index, ref item);
        }

        /// <summary>
        /// Shows the sort arrow of the given order on one column and removes it from the others.
        /// </summary>
        internal static void SetColumnBitmap(ListView listView, int columnIndex, SortOrder sortOrder)
        {
            // When no header window is returned, nothing changes.
            var header = ShellApi.NativeMethods.SendMessage(listView.Handle, LVM.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
            if (header == IntPtr.Zero)
                return;
            for (var i = 0; i < listView.Columns.Count; i++)
            {
                // The format is read first so alignment and the other fmt bits survive; only the
                // two sort bits are replaced.
                var item = new HDITEM { mask = HDI_FORMAT };
                SendMessage(header, HDM_GETITEMW, (IntPtr)i, ref item);
                item.fmt &= ~(HDF_SORTUP | HDF_SORTDOWN);
                // SortOrder.None sets no arrow. With column 2 and Ascending, column 2 gets
                // HDF_SORTUP and every other column has both bits cleared.
                if (i == columnIndex && sortOrder == SortOrder.Ascending)
                    item.fmt |= HDF_SORTUP;
                else if (i == columnIndex && sortOrder == SortOrder.Descending)
                    item.fmt |= HDF_SORTDOWN;
                SendMessage(header, HDM_SETITEMW, (IntPtr)i, ref item);
            }
        }
    }

    #endregion
}
