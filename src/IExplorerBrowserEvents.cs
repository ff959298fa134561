/*
 * Declares the callback interface through which an explorer browser reports its view being created
 * and each stage of a navigation. The target folder is passed as an item id list pointer, and each
 * method returns its HRESULT directly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RenneBex
{
    [ComImport]
    [Guid("361bbdc7-e6ee-4e13-be58-58e2240c810f")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IExplorerBrowserEvents
    {
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int OnNavigationPending(IntPtr pidlFolder);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int OnViewCreated([MarshalAs(UnmanagedType.IUnknown)] 
                                                 Object psv);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int OnNavigationComplete(IntPtr pidlFolder);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int OnNavigationFailed(IntPtr pidlFolder);
    }
}
