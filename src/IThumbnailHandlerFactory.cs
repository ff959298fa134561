/*
 * COM declaration, in vtable order, through which a folder supplies thumbnail handlers for its
 * children.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("e35b4b2e-00da-4bc1-9f13-38bc11f5d417")]
    interface IThumbnailHandlerFactory
    {
        /// <summary>
        /// riid names the handler interface that is wanted.
        /// </summary>
        [PreserveSig]
        int GetThumbnailHandler(IntPtr pidlChild, IntPtr iBindCtx, ref Guid riid, [MarshalAs(UnmanagedType.Interface)]out object ppv);
    }
}
