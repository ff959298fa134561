/*
 * Declares the interface through which a shell handler receives its file contents as a stream,
 * with grfMode carrying the access mode flags.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RenneBex
{
    // ReSharper disable InconsistentNaming
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("b824b49d-22ac-4161-ac8a-9916e8fa3f7f")]
// ReSharper restore InconsistentNaming
    internal interface IInitializeWithStream
    {
        [PreserveSig]
        Int32 Initialize(IStream stream, uint grfMode);
    }
}
