/*
 * Declares the shell and common-control COM interfaces the library uses, with the folder view mode
 * enum and the FOLDERSETTINGS struct. Each interface is ComImport on IUnknown, so the runtime
 * builds the vtable from the declared method order. The methods must stay in native slot order,
 * because removing or reordering one sends calls to the wrong native method. Every method is
 * PreserveSig and returns the raw HRESULT instead of throwing, so callers must check it. An
 * interface that extends another redeclares the inherited slots, because a ComImport interface
 * does not take on the vtable of a base interface.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// ReSharper disable InconsistentNaming
namespace RenneBex.Com
{
    /// <summary>
    /// The native folder view modes (FVM_*). Auto (-1) lets the view choose.
    /// </summary>
    public enum FolderViewMode
    {
        /// <summary>
        /// These numbers go straight to the native view, so they must keep their values; Auto is
        /// -1, below the declared range 1 to 8.
        /// </summary>
        Auto = -1,
        Icon = 1,
        SmallIcon = 2,
        List = 3,
        Details = 4,
        Thumbnail = 5,
        Tile = 6,
        Thumbstrip = 7,
        Content = 8,
    }

    /// <summary>
    /// Matches the native FOLDERSETTINGS: two 32-bit values, view mode first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FolderSettings
    {
        /// <summary>
        /// Sequential layout keeps this field order in memory, so swapping the fields would swap
        /// view mode and flags in the native struct.
        /// </summary>
        public FolderViewMode ViewMode;
        public FolderFlags FolderFlags;
    }

    [ComImport]
    [Guid("00000114-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleWindow
    {
        /// <summary>
        /// The window handle comes back in phwnd, and the return value is an HRESULT, zero on
        /// success.
        /// </summary>
        [PreserveSig]
        int GetWindow(out IntPtr phwnd);

        /// <summary>
        /// The bool is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [PreserveSig]
        int ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
    }

    /// <summary>
    /// The ICommDlgBrowser slots come first, in the same order, before the three additions.
    /// </summary>
    [ComImport]
    [Guid("10339516-2894-11D2-9039-00C04F8EEB3E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICommDlgBrowser2
    {
        [PreserveSig]
        int OnDefaultCommand(IntPtr ppshv);

        [PreserveSig]
        int OnStateChange(IntPtr ppshv, uint uChange);

        [PreserveSig]
        int IncludeObject(IntPtr ppshv, IntPtr pidl);

        [PreserveSig]
        int Notify(IntPtr ppshv, uint dwNotifyType);

        [PreserveSig]
        int GetDefaultMenuText(IntPtr ppshv, [MarshalAs(UnmanagedType.LPWStr)] string pszText, int cchMax);

        /// <summary>
        /// The flags are passed by reference, so the method reads the caller's value and may change
        /// it.
        /// </summary>
        [PreserveSig]
        int GetViewFlags(ref uint pdwFlags);
    }

    [ComImport]
    [Guid("CDE725B0-CCC9-4519-917E-325D72FAB4CE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFolderView
    {
        [PreserveSig]
        int GetCurrentViewMode(out uint pViewMode);

        [PreserveSig]
        int SetCurrentViewMode(uint ViewMode);

        /// <summary>
        /// The Guid is marshalled as a pointer to a GUID, as the native REFIID expects, and ppv
        /// receives the interface asked for.
        /// </summary>
        [PreserveSig]
        int GetFolder([MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        /// <summary>
        /// The returned child id list is allocated with the task allocator; the caller frees it.
        /// </summary>
        [PreserveSig]
        int Item(int iItemIndex, out IntPtr ppidl);

        /// <summary>
        /// uFlags choose which items are counted, such as all of them or only the selected ones.
        /// </summary>
        [PreserveSig]
        int ItemCount(uint uFlags, out int pcItems);

        [PreserveSig]
        int Items(uint uFlags, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        int GetSelectionMarkedItem(out int piItem);

        [PreserveSig]
        int GetFocusedItem(out int piItem);

        [PreserveSig]
        int GetItemPosition(IntPtr pidl, out POINT ppt);

        [PreserveSig]
        int GetSpacing(ref POINT ppt);

        [PreserveSig]
        int GetDefaultSpacing(out POINT ppt);

        [PreserveSig]
        int GetAutoArrange();

        [PreserveSig]
        int SelectItem(int iItem, uint dwFlags);

        /// <summary>
        /// apidl and apt are raw pointers to native arrays of cidl item id lists and points, which
        /// the caller builds.
        /// </summary>
        [PreserveSig]
        int SelectAndPositionItems(uint cidl, IntPtr apidl, IntPtr apt, uint dwFlags);
    }

    /// <summary>
    /// The IFolderView slots are repeated first, in the same order, before the IFolderView2 ones.
    /// </summary>
    [ComImport]
    [Guid("1AF3A467-214F-4298-908E-06B03E0B39F9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFolderView2
    {
        [PreserveSig]
        int GetCurrentViewMode(out uint pViewMode);

        [PreserveSig]
        int SetCurrentViewMode(uint ViewMode);

        [PreserveSig]
        int GetFolder([MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        int Item(int iItemIndex, out IntPtr ppidl);

        [PreserveSig]
        int ItemCount(uint uFlags, out int pcItems);

        [PreserveSig]
        int Items(uint uFlags, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        int GetSelectionMarkedItem(out int piItem);

        [PreserveSig]
        int GetFocusedItem(out int piItem);

        [PreserveSig]
        int GetItemPosition(IntPtr pidl, out POINT ppt);

        [PreserveSig]
        int GetSpacing(ref POINT ppt);

        [PreserveSig]
        int GetDefaultSpacing(out POINT ppt);

        [PreserveSig]
        int GetAutoArrange();

        [PreserveSig]
        int SelectItem(int iItem, uint dwFlags);

        [PreserveSig]
        int SelectAndPositionItems(uint cidl, IntPtr apidl, IntPtr apt, uint dwFlags);

        /// <summary>
        /// The IFolderView2 slots start here, after the fourteen repeated IFolderView slots.
        /// </summary>
        [PreserveSig]
        int SetGroupBy(ref SHCOLUMNID key, [MarshalAs(UnmanagedType.Bool)] bool fAscending);

        [PreserveSig]
        int GetGroupBy(out SHCOLUMNID pkey, [MarshalAs(UnmanagedType.Bool)] out bool pfAscending);

        [PreserveSig]
        int SetViewProperty(IntPtr pidl, ref SHCOLUMNID propkey, ref PropVariant propvar);

        [PreserveSig]
        int GetViewProperty(IntPtr pidl, ref SHCOLUMNID propkey, out PropVariant ppropvar);

        [PreserveSig]
        int SetTileViewProperties(IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszPropList);

        [PreserveSig]
        int SetExtendedTileViewProperties(IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszPropList);

        [PreserveSig]
        int SetText(int iType, [MarshalAs(UnmanagedType.LPWStr)] string pwszText);

        [PreserveSig]
        int SetCurrentFolderFlags(uint dwMask, uint dwFlags);

        [PreserveSig]
        int GetCurrentFolderFlags(out uint pdwFlags);

        [PreserveSig]
        int GetSortColumnCount(out int pcColumns);

        /// <summary>
        /// The array is passed as a native C array, and cColumns gives its number of entries.
        /// </summary>
        [PreserveSig]
        int SetSortColumns([In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] NativeSortColumn[] rgSortColumns, int cColumns);

        /// <summary>
        /// The caller allocates the array, for example sized from GetSortColumnCount, and [Out]
        /// copies what the native side writes back into it.
        /// </summary>
        [PreserveSig]
        int GetSortColumns([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] NativeSortColumn[] rgSortColumns, int cColumns);

        [PreserveSig]
        int GetItem(int iItem, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        int GetVisibleItem(int iStart, [MarshalAs(UnmanagedType.Bool)] bool fPrevious, out int piItem);

        [PreserveSig]
        int GetSelectedItem(int iStart, out int piItem);

        /// <summary>
        /// With fNoneImpliesFolder true, an empty selection yields the folder itself as the single
        /// item.
        /// </summary>
        [PreserveSig]
        int GetSelection([MarshalAs(UnmanagedType.Bool)] bool fNoneImpliesFolder, out IShellItemArray ppsia);

        [PreserveSig]
        int GetSelectionState(IntPtr pidl, out uint pdwFlags);

        /// <summary>
        /// The verb is marshalled as an ANSI string, to match the native LPCSTR parameter.
        /// </summary>
        [PreserveSig]
        int InvokeVerbOnSelection([MarshalAs(UnmanagedType.LPStr)] string pszVerb);

        /// <summary>
        /// uViewMode takes the FolderViewMode numbers as int, and iImageSize takes the icon size in
        /// pixels.
        /// </summary>
        [PreserveSig]
        int SetViewModeAndIconSize(int uViewMode, int iImageSize);

        [PreserveSig]
        int GetViewModeAndIconSize(out int puViewMode, out int piImageSize);
    }

    /// <summary>
    /// Points are in the target window's client coordinates. The effect values are the DROPEFFECT
    /// bits, which DragDropEffects shares.
    /// </summary>
    [ComImport]
    [Guid("4657278B-411B-11D2-839A-00C04FD918D0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDropTargetHelper
    {
        /// <summary>
        /// System.Drawing.Point has the same two-int layout as the native POINT, so ref passes the
        /// pointer the helper takes; the data object is the COM IDataObject, not the Windows Forms
        /// one.
        /// </summary>
        [PreserveSig]
        int DragEnter(IntPtr hwndTarget, System.Runtime.InteropServices.ComTypes.IDataObject pDataObject, ref Point ppt, DragDropEffects dwEffect);

        [PreserveSig]
        int DragLeave();

        [PreserveSig]
        int DragOver(ref Point ppt, DragDropEffects dwEffect);

        [PreserveSig]
        int Drop(System.Runtime.InteropServices.ComTypes.IDataObject pDataObject, ref Point ppt, DragDropEffects dwEffect);

        [PreserveSig]
        int Show([MarshalAs(UnmanagedType.Bool)] bool fShow);
    }

    /// <summary>
    /// Only the slots up to SetBkColor are declared; their order is the native one.
    /// </summary>
    [ComImport]
    [Guid("46EB5926-582E-4017-9FDF-E8998DAA0950")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IImageList
    {
        [PreserveSig]
        int Add(IntPtr hbmImage, IntPtr hbmMask, out int pi);

        [PreserveSig]
        int ReplaceIcon(int i, IntPtr hicon, out int pi);

        [PreserveSig]
        int SetOverlayImage(int iImage, int iOverlay);

        [PreserveSig]
        int Replace(int i, IntPtr hbmImage, IntPtr hbmMask);

        [PreserveSig]
        int AddMasked(IntPtr hbmImage, int crMask, out int pi);

        /// <summary>
        /// pimldp points to a native draw-parameter struct that the caller fills in.
        /// </summary>
        [PreserveSig]
        int Draw(IntPtr pimldp);

        [PreserveSig]
        int Remove(int i);

        /// <summary>
        /// The returned icon handle belongs to the caller, which destroys it after use.
        /// </summary>
        [PreserveSig]
        int GetIcon(int i, uint flags, out IntPtr picon);

        [PreserveSig]
        int GetImageInfo(int i, IntPtr pImageInfo);

        [PreserveSig]
        int Copy(int iDst, [MarshalAs(UnmanagedType.IUnknown)] object punkSrc, int iSrc, uint uFlags);

        /// <summary>
        /// Merge and Clone return a raw interface pointer for riid, which the caller must release.
        /// </summary>
        [PreserveSig]
        int Merge(int i1, [MarshalAs(UnmanagedType.IUnknown)] object punk2, int i2, int dx, int dy, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int Clone(ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int GetImageRect(int i, out RECT prc);

        [PreserveSig]
        int GetIconSize(out int cx, out int cy);

        [PreserveSig]
        int SetIconSize(int cx, int cy);

        [PreserveSig]
        int GetImageCount(out int pi);

        [PreserveSig]
        int SetImageCount(uint uNewCount);

        /// <summary>
        /// clrBk is a COLORREF value, and pclr receives the previous background color.
        /// </summary>
        [PreserveSig]
        int SetBkColor(uint clrBk, ref int pclr);
    }
}
