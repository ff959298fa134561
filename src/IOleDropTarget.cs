/*
 * Declares the OLE drop target interface. It gets DragEnter when a drag arrives, DragOver as the
 * drag moves, and then DragLeave or Drop. pdwEffect comes in holding the effects the source allows
 * and goes back holding the effect chosen. pt is the cursor position.
 */
using System;

// ReSharper disable InconsistentNaming
namespace RenneBex
{
    using System.Runtime.InteropServices;

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000122-0000-0000-C000-000000000046")]
    interface IOleDropTarget
    {
        [PreserveSig]
        Int32 DragEnter(
        [In] System.Runtime.InteropServices.ComTypes.IDataObject pDataObj,
        [In] Int32 grfKeyState,
        [In] POINTL pt,
        [In, Out] ref System.Windows.Forms.DragDropEffects pdwEffect);
        
        [PreserveSig]
        Int32 DragOver(
        [In] Int32 grfKeyState,
        [In] POINTL pt,
        [In, Out] ref System.Windows.Forms.DragDropEffects pdwEffect);

        [PreserveSig]
        Int32 DragLeave();

        [PreserveSig]
        Int32 Drop(
        [In] System.Runtime.InteropServices.ComTypes.IDataObject pDataObj,
        [In] Int32 grfKeyState,
        [In] POINTL pt,
        [In, Out] ref System.Windows.Forms.DragDropEffects pdwEffect);
    }
}
