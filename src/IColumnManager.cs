/*
 * Declares the shell column manager interface for reading and changing a view's columns, each
 * identified by an SHCOLUMNID. Every method returns its HRESULT, so callers must check the codes
 * themselves.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// ReSharper disable InconsistentNaming
namespace RenneBex
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("d8ec27bb-3f3b-4042-b10a-4acfd924d453")]
    internal interface IColumnManager
    {
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int SetColumnInfo(
            [In]
            ref SHCOLUMNID propkey,
            [In]
            ref CM_COLUMNINFO pcmci);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetColumnInfo(ref SHCOLUMNID propKey, ref CM_COLUMNINFO pcmci);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetColumnCount(
            CM_ENUM_FLAGS dwFlags,
            out uint puCount);

        /// <summary>
        /// The caller allocates rgkeyOrder with cColumns entries, usually the count from
        /// GetColumnCount with the same flags, and the callee fills it.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetColumns(
            CM_ENUM_FLAGS dwFlags, [MarshalAs(UnmanagedType.LPArray), Out] SHCOLUMNID[] rgkeyOrder, uint cColumns);

        /// <summary>
        /// cVisible tells how many entries of rgkeyOrder are shown.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int SetColumns([In, MarshalAs(UnmanagedType.LPArray)]
                              SHCOLUMNID[] rgkeyOrder, uint cVisible);
    }
}
