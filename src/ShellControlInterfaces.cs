/*
 * Declares IShellFolder and IShellFolder2 for COM interop, so code holding a folder can parse
 * names into PIDLs, enumerate children, bind to subfolders, and query attributes, names, UI
 * objects and column details. Both are IUnknown-based, so the order of declarations must match the
 * native vtable exactly. Every method keeps PreserveSig, so failures arrive as HRESULT return
 * values that callers must check rather than as exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        Guid("000214E6-0000-0000-C000-000000000046")]
    interface IShellFolder
    {
        /// <summary>
        /// The PIDL returned in ppidl is relative to this folder and owned by the caller;
        /// pdwAttributes carries in the attributes asked for and carries out those that hold.
        /// </summary>
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [In, MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                                out int pchEaten, out IntPtr ppidl, ref int pdwAttributes);

        /// <summary>
        /// grfFlags chooses which children the enumerator yields, such as folders, non-folders or
        /// hidden items.
        /// </summary>
        [PreserveSig]
        int EnumObjects(IntPtr hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList);

        /// <summary>
        /// LPStruct marshals the by-value Guid as a pointer to it, which matches the native REFIID
        /// parameter.
        /// </summary>
        [PreserveSig, STAThread]
        int BindToObject(IntPtr pidl, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
                                out IShellFolder ppv);

        [PreserveSig]
        int BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

        /// <summary>
        /// The ordering sits in the low 16 bits of the returned HRESULT: negative, zero or positive
        /// as pidl1 sorts before, equal to or after pidl2. Declaring Int16 reads those bits as a
        /// signed value.
        /// </summary>
        [PreserveSig]
        Int16 CompareIDs(Int32 lParam, IntPtr pidl1, IntPtr pidl2);

        [PreserveSig]
        int CreateViewObject(IntPtr hwndOwner, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        /// <summary>
        /// Passing one IntPtr by ref hands the native side a pointer to a single PIDL, so this form
        /// fits a cidl of 1. rgfInOut goes in as the mask of attributes asked for and comes back
        /// with those that hold.
        /// </summary>
        [PreserveSig]
        int GetAttributesOf(int cidl, ref IntPtr apidl, ref SFGAOF rgfInOut);

        /// <summary>
        /// apidl holds cidl child PIDLs of this folder; riid picks the UI object wanted, such as a
        /// context menu or a data object.
        /// </summary>
        [PreserveSig]
        int GetUIObjectOf(IntPtr hwndOwner, int cidl, [In, MarshalAs(UnmanagedType.LPArray,SizeParamIndex=1)] IntPtr[] apidl, [In] ref
        Guid riid, int rgfReserved, [MarshalAs(UnmanagedType.Interface)] out object ppv);

        /// <summary>
        /// The STRRET may own a string allocated for the caller, so it must be converted and
        /// released, for example with StrRetToBuf.
        /// </summary>
        [PreserveSig]
        int GetDisplayNameOf(IntPtr pidl, SHGNO uFlags, out STRRET pName);

        /// <summary>
        /// ppidlOut receives the renamed item's new relative PIDL, which the caller then owns.
        /// </summary>
        [PreserveSig]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [In, MarshalAs(UnmanagedType.LPWStr)] string pszName, SHGNO uFlags,
            out IntPtr ppidlOut);
	}

    /// <summary>
    /// This interface is not derived from IShellFolder in C#, so its first ten methods repeat the
    /// IShellFolder slots in the same order before the IShellFolder2 additions.
    /// </summary>
    [ComImport]
    [Guid("93F2F68C-1D1B-11D3-A30E-00C04F79ABD1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellFolder2
    {
        //Standard IShellFolder
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [In, MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                                out UInt32 pchEaten, out IntPtr ppidl, ref UInt32 pdwAttributes);

        [PreserveSig]
        int EnumObjects(UInt32 hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList);

        [PreserveSig]
        int BindToObject(IntPtr pidl, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
                                out IShellFolder ppv);

        [PreserveSig]
        UInt32 BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

        /// <summary>
        /// Unlike the Int16 version in IShellFolder, callers must take the low 16 bits themselves:
        /// 0x0000FFFF is 65535 as an int but -1 as a short.
        /// </summary>
        [PreserveSig]
        int CompareIDs(Int32 lParam, IntPtr pidl1, IntPtr pidl2);

        [PreserveSig]
        UInt32 CreateViewObject(IntPtr hwndOwner, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

        [PreserveSig]
        int GetAttributesOf(int cidl, ref IntPtr apidl, ref SFGAOF rgfInOut);

        [PreserveSig]
        int GetUIObjectOf(UInt32 hwndOwner, int cidl, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl, [In] ref
        Guid riid, UInt32 rgfReserved, [MarshalAs(UnmanagedType.Interface)] out object ppv);

        [PreserveSig]
        int GetDisplayNameOf(IntPtr pidl, SHGNO uFlags, out STRRET pName);

        [PreserveSig]
        UInt32 SetNameOf(IntPtr hwnd, IntPtr pidl, [In, MarshalAs(UnmanagedType.LPWStr)] string pszName, SHGNO uFlags,
            out IntPtr ppidlOut);

        [PreserveSig]
        int GetDefaultSearchGUID(ref Guid lpGUID);

        [PreserveSig]
        int EnumSearches(IntPtr pEnum);

        /// <summary>
        /// pSort and pDisplay receive the column indexes used for default sorting and default
        /// display.
        /// </summary>
        [PreserveSig]
        int GetDefaultColumn(Int32 dwReserved, ref UInt32 pSort, ref UInt32 pDisplay);

        [PreserveSig]
        int GetDefaultColumnState(int iColumn, out SHCOLSTATE pcsFlags);

        /// <summary>
        /// pscid names a property, and its value comes back as a VARIANT converted to object.
        /// </summary>
        [PreserveSig]
        int GetDetailsEx(IntPtr pidl, ref SHCOLUMNID pscid, out object pv);

        /// <summary>
        /// A zero pidl returns the column header details for iColumn.
        /// </summary>
        [PreserveSig]
        int GetDetailsOf(IntPtr pidl, int iColumn, out ShellDetails sd);

        [PreserveSig]
        int MapColumnToSCID(int iColumn, out SHCOLUMNID pscid);

    }
}
