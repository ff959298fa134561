/*
 * Declares the base COM interface so code can query, reference-count and release raw COM pointers
 * directly.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    [Guid("00000000-0000-0000-C000-000000000046")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IUnknown
    {
        /// <summary>
        /// With PreserveSig, results come back as raw values and failures raise no exception.
        /// </summary>
        [PreserveSig]
        IntPtr QueryInterface(ref Guid riid, ref IntPtr pVoid);

        [PreserveSig]
        IntPtr AddRef();

        [PreserveSig]
        IntPtr Release();
    }
}
