/*
 * Declares the shell thumbnail extraction interface. GetLocation is called first with the
 * requested size, colour depth and flags, which it may adjust, and Extract then returns a bitmap
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RenneBex
{
    // ReSharper disable InconsistentNaming
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("BB2E617C-0920-11d1-9A0B-00C04FC2D6C1")]
    // ReSharper restore InconsistentNaming
    internal interface IExtractImage
    {
        [PreserveSig]
        Int32 GetLocation(
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszPathBuffer,
            Int32 cch,
                            ref Int32 pdwPriority,
                            ref SIZE prgSize,
                            Int32 dwRecClrDepth,
                            ref Int32 pdwFlags);

        [PreserveSig]
        Int32 Extract(
            out IntPtr phBmpThumbnail);
    }
}
