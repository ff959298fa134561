/*
 * Declares the COM input object interface that lets a hosted object be activated or deactivated,
 * report whether it has keyboard focus and get first chance at accelerator keys. The native MSG is
 * marshalled as a Windows Forms Message.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
// ReSharper disable InconsistentNaming
namespace RenneBex
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("68284fAA-6A48-11D0-8c78-00C04fd918b4")]
    internal interface IInputObject
    {
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int UIActivateIO(
            bool fActivate,
            ref Message pMsg);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int HasFocusIO();

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int TranslateAcceleratorIO(
            ref Message pMsg);
    }
}
