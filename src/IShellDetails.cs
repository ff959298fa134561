/*
 * COM declaration for reading a folder's column details for each item.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        Guid("000214EC-0000-0000-C000-000000000046")]
    interface IShellDetails
    {
        /// <summary>
        /// A zero pidl requests the column header instead of an item's details.
        /// </summary>
        [PreserveSig]
        int GetDetailsOf(IntPtr pidl, uint col, ref ShellDetails info);

        [PreserveSig]
        int ColumnClick(uint col);
    }
}
