/*
 * COM declaration asking a folder which overlay applies to one of its child items.
 */
using System;
using System.Runtime.InteropServices;


namespace RenneBex
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        Guid("7D688A70-C613-11D0-999B-00C04FD655E1")]
    interface IShellIconOverlay
    {

        [PreserveSig]
        int GetOverlayIndex(IntPtr pidlItem, out int pIndex);

        /// <summary>
        /// Yields an index into the system image list, not an overlay index.
        /// </summary>
        [PreserveSig]
        int GetOverlayIconIndex(IntPtr pidlItem, out int pIconIndex);
    }
}
