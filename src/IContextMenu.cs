/*
 * Declares the shell context menu interfaces. QueryContextMenu adds items to a menu handle using
 * command ids between idCmdFirst and idCmdLast, InvokeCommand runs one of them, and
 * GetCommandString writes help or verb text into a buffer of cch characters. IContextMenu2 adds
 * HandleMenuMsg so menu window messages can be passed to the handler.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

// ReSharper disable InconsistentNaming
namespace RenneBex
{
    #region IContextMenu

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214e4-0000-0000-c000-000000000046")]
    internal interface IContextMenu
    {
        [PreserveSig]
        Int32 QueryContextMenu(
            IntPtr hMenu,
            Int32 indexMenu,
            Int32 idCmdFirst,
            Int32 idCmdLast,
            CMF uFlags);

        [PreserveSig]
        Int32 InvokeCommand(
            ref CMINVOKECOMMANDINFOEX cmi);

        [PreserveSig]
        void GetCommandString(
            Int32 idcmd,
            GCS uflags,
            Int32 reserved,
            StringBuilder commandstring,
            Int32 cch);
    }


    /// <summary>
    /// Repeats the first three methods instead of inheriting them, because a ComImport interface
    /// gets no vtable slots from a base interface, so their order must match IContextMenu.
    /// </summary>
    [ComImport]
    [Guid("000214f4-0000-0000-c000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IContextMenu2
    {
        [PreserveSig]
        Int32 QueryContextMenu(
            IntPtr hMenu,
            Int32 indexMenu,
            Int32 idCmdFirst,
            Int32 idCmdLast,
            CMF uFlags);

        [PreserveSig]
        Int32 InvokeCommand(
            ref CMINVOKECOMMANDINFOEX cmi);

        [PreserveSig]
        void GetCommandString(
            Int32 idcmd,
            GCS uflags,
            Int32 reserved,
            StringBuilder commandstring,
            Int32 cch);

        [PreserveSig]
        Int32 HandleMenuMsg(
            Int32 message,
            IntPtr wParam,
            IntPtr lParam);
    }

    #endregion
}
