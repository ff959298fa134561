/*
 * Declares the COM known folder manager, which maps between known folder ids, CSIDL values, names,
 * paths and item id lists, returns IKnownFolder objects, and registers or unregisters folder
 * definitions. Methods without PreserveSig raise a COMException when the call fails. GetFolder and
 * FindFolderFromIDList instead return the HRESULT, so a caller can test for a missing folder
 * without catching.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RenneBex
{
    // ReSharper disable InconsistentNaming
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("8BE2D872-86AA-4d47-B776-32CCA40C7018")]
    internal interface IKnownFolderManager
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void FolderIdFromCsidl(
            Int32 csidl,
            [Out]
            out Guid knownFolderID);

        /// <summary>
        /// LPStruct passes the Guid as a pointer to a GUID, matching the native by-reference
        /// parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void FolderIdToCsidl(
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid id,
            out Int32 csidl);

        /// <summary>
        /// Returns a pointer to count GUIDs that COM allocated. The caller reads them from that
        /// block and then frees it with Marshal.FreeCoTaskMem.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetFolderIds(
            out IntPtr folders,
            out UInt32 count);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetFolder([In, MarshalAs(UnmanagedType.LPStruct)] Guid id, [Out, MarshalAs(UnmanagedType.Interface)] out IKnownFolder knownFolder);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetFolderByName(
            String canonicalName,
            [Out, MarshalAs(UnmanagedType.Interface)]
            out IKnownFolder knownFolder);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void RegisterFolder(
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid knownFolderGuid,
            [In]
            ref KnownFolderDefinition knownFolderDefinition);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void UnregisterFolder(
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid knownFolderGuid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void FindFolderFromPath(
            [In, MarshalAs(UnmanagedType.LPWStr)]
            String path,
            [In]
            Int32 mode,
            [Out, MarshalAs(UnmanagedType.Interface)]
            out IKnownFolder knownFolder);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        int FindFolderFromIDList(
            IntPtr pidl,
            [Out, MarshalAs(UnmanagedType.Interface)]
            out IKnownFolder knownFolder);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void Redirect();
    }
    // ReSharper restore InconsistentNaming
}
