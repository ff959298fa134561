using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PDFXCoreAPI
{
    /// <summary>
    /// The interop types the other files of this folder and ObreViaFileFunctions name, declared here
    /// because the SDK's type library is not part of the project. Only the members that are called
    /// are declared; the Guids are this project's own, not the SDK's.
    /// </summary>
    [TypeLibType(256)]
    [ComImport]
    [Guid("6B1C3E55-0B7A-4C4E-9B1D-2F7A1E2C3D01")]
    [InterfaceType(1)]
    public interface IPXC_Document
    {
        /// <summary>
        /// Zero when the document has no security handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint GetSecurityHandlerType([In] bool bForEncryption);
    }

    [TypeLibType(256)]
    [ComImport]
    [Guid("6B1C3E55-0B7A-4C4E-9B1D-2F7A1E2C3D02")]
    [InterfaceType(1)]
    public interface IPXS_Inst
    {
    }

    [TypeLibType(256)]
    [ComImport]
    [Guid("6B1C3E55-0B7A-4C4E-9B1D-2F7A1E2C3D03")]
    [InterfaceType(1)]
    public interface IPXC_GetPageTextOptions
    {
    }

    [TypeLibType(256)]
    [ComImport]
    [Guid("6B1C3E55-0B7A-4C4E-9B1D-2F7A1E2C3D04")]
    [InterfaceType(1)]
    public interface IProgressMon
    {
    }

    /// <summary>
    /// The six numbers of a PDF transformation matrix, in PDF order a b c d e f.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct PXC_Matrix
    {
        public double a;

        public double b;

        public double c;

        public double d;

        public double e;

        public double f;
    }
}
