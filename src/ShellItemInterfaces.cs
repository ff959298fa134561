/*
 * Declares IShellItem, IShellItem2 and IShellItemArray for COM interop. IShellItem2Native
 * redeclares the five base methods with new because .NET interop interfaces gain no vtable slots
 * from their base interfaces, and the order must match the native vtable. Methods marked
 * PreserveSig return HRESULTs for the caller to check, while the others turn a failing HRESULT
 * into an exception. Several members hand back raw pointers, which leaves releasing the memory or
 * the object to the caller.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RenneBex
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
    interface IShellItemNative
    {
        /// <summary>
        /// rbhid selects the kind of handler and riid the interface; ppvOut is a raw interface
        /// pointer whose reference the caller must release.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        int BindToHandler([In] IntPtr pbc, [In] ref Guid rbhid, [In] ref Guid riid, [Out] out IntPtr ppvOut);

        [PreserveSig]
        void GetParent(out IShellItemNative ppsi);

        /// <summary>
        /// The name is CoTaskMemAlloc memory: read it with Marshal.PtrToStringUni, then free it
        /// with Marshal.FreeCoTaskMem.
        /// </summary>
        [PreserveSig]
        int GetDisplayName([In] SIGDN sigdnName, out IntPtr ppszName);

        /// <summary>
        /// Only bits inside sfgaoMask are reported. S_FALSE, which is 1, still means success when
        /// not every masked attribute is set.
        /// </summary>
        [PreserveSig]
        int GetAttributes([In] SFGAOF sfgaoMask, out SFGAOF psfgaoAttribs);

        [PreserveSig]
        int Compare([In, MarshalAs(UnmanagedType.Interface)] IShellItemNative psi, [In] UInt32 hint, out Int32 piOrder);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        Guid("7E9FB0D3-919F-4307-AB2E-9B1860310C93")]
    interface IShellItem2Native : IShellItemNative
    {
        [PreserveSig]
        new int BindToHandler([In] IntPtr pbc, [In] ref Guid rbhid, [In] ref Guid riid, [Out] out IntPtr ppvOut);

        [PreserveSig]
        new int GetParent([Out, MarshalAs(UnmanagedType.Interface)] out IShellItemNative ppsi);

        /// <summary>
        /// Because the parameter is declared as an out string, the marshaler copies and frees the
        /// native name; sigdnName takes the raw SIGDN value.
        /// </summary>
        [PreserveSig]
        new int GetDisplayName([In] Int32 sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        /// <summary>
        /// Without PreserveSig, a failing HRESULT here is thrown as an exception.
        /// </summary>
        new void GetAttributes([In] Int32 sfgaoMask, out Int32 psfgaoAttribs);

        new void Compare([In, MarshalAs(UnmanagedType.Interface)] IShellItemNative psi, [In] UInt32 hint, out Int32 piOrder);

        //Specialized for IShellItem2
        Int32 GetPropertyStore([In] Int32 flags, [In] ref Guid riid, [Out, MarshalAs(UnmanagedType.Interface)] out object ppv);

        void GetPropertyStoreWithCreateObject([In] Int32 flags, [In, MarshalAs(UnmanagedType.IUnknown)] object punkCreateObject, [In] ref Guid riid, [Out] out IntPtr ppv);

        /// <summary>
        /// rgKeys is passed by ref as the first of cKeys consecutive keys.
        /// </summary>
        void GetPropertyStoreForKeys([In] ref SHCOLUMNID rgKeys, [In] UInt32 cKeys, [In] Int32 flags, [In] ref Guid riid, [Out, MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        void GetPropertyDescriptionList([In] ref SHCOLUMNID keyType, [In] ref Guid riid, [Out] out IntPtr ppv);

        Int32 Update([In, MarshalAs(UnmanagedType.Interface)] object pbc);

        void GetProperty([In] ref SHCOLUMNID key, out PropVariant ppropvar);

        void GetCLSID([In] ref SHCOLUMNID key, out Guid pclsid);

        void GetFileTime([In] ref SHCOLUMNID key, out System.Runtime.InteropServices.ComTypes.FILETIME pft);

        void GetInt32([In] ref SHCOLUMNID key, out Int32 pi);

        /// <summary>
        /// PreserveSig lets a missing property come back as an HRESULT instead of an exception.
        /// </summary>
        [PreserveSig]
        int GetString([In] ref SHCOLUMNID key, [MarshalAs(UnmanagedType.LPWStr)] out string ppsz);

        void GetUInt32([In] ref SHCOLUMNID key, out UInt32 pui);

        void GetUInt64([In] ref SHCOLUMNID key, out UInt64 pull);

        /// <summary>
        /// pf is a Win32 BOOL: zero means false and any other value means true.
        /// </summary>
        void GetBool([In] ref SHCOLUMNID key, out Int32 pf);
    }

    /// <summary>
    /// No member has PreserveSig, so failures surface as exceptions.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("B63EA76D-1F85-456F-A19C-48159EFA858B")]
    interface IShellItemArray
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void BindToHandler([In] [MarshalAs(UnmanagedType.Interface)] object /*IBindCtx*/ pbc, [In] ref Guid rbhid, [In] ref Guid riid, [Out] [MarshalAs(UnmanagedType.Interface)] out object ppv);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetPropertyStore([In] Int32 flags, [In] ref Guid riid, out IntPtr ppv);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetPropertyDescriptionList([In] ref SHCOLUMNID keyType, [In] ref Guid riid, out IntPtr ppv);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetAttributes([In] UInt32 dwAttribFlags, [In] uint sfgaoMask, out /*SFGAOF*/UInt32 psfgaoAttribs);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetCount(out uint pdwNumItems);

        /// <summary>
        /// dwIndex runs from 0 to one less than the count that GetCount returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetItemAt([In] UInt32 dwIndex, [Out] [MarshalAs(UnmanagedType.Interface)] out IShellItemNative ppsi);

        /// <summary>
        /// ppenumShellItems is a raw enumerator pointer that the caller must release.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void EnumItems([Out] [MarshalAs(UnmanagedType.Interface)] out IntPtr ppenumShellItems);
    }
}
