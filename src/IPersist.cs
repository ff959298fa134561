/*
 * Declares the COM interface that reports the class id of an object's implementation.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    // ReSharper disable InconsistentNaming
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0000010c-0000-0000-c000-000000000046")]
    internal interface IPersist
    {
        [PreserveSig]
        void GetClassID(out Guid pClassID);
    }
}
