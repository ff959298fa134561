/*
 * Declares the COM interface, bound by its GUID, through which an object is asked for a thumbnail
 * bitmap handle.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    [Guid("e357fccd-a995-4576-b01f-234630154e96")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IThumbnailProvider
    {
        /// <summary>
        /// Returns the raw HRESULT instead of throwing, so callers must check it.
        /// </summary>
        [PreserveSig]
        int GetThumbnail(uint cx, out IntPtr phBmpThumbnail, [MarshalAs(UnmanagedType.U4)] out WTS_ALPHATYPE wtsAlpha);
    }
}
