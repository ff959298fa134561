/*
 * Declares COM interop interfaces for a PDF core library. An instance object creates bit sets and
 * exposes a math helper, and further interfaces cover colours, rectangle transforms, a document
 * authentication callback, document info strings, and page geometry and text. Every member is
 * marked InternalCall with the Runtime code type, so each call is routed through the runtime's COM
 * interop layer and none has a managed body.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PDFXCoreAPI
{
    /// <summary>
    /// TypeLibType 256 marks the interface as OLE Automation compatible, and with no InterfaceType
    /// attribute it is imported as a dual interface.
    /// </summary>
    [TypeLibType(256)]
    [ComImport]
    [Guid("8BBF60F1-4F14-4B8A-AE83-B653777A1CFB")]
    public interface IAUX_Inst
    {
        /// <summary>
        /// The bit count is unsigned, and the returned interface pointer is marshalled as an
        /// interface.
        /// </summary>
        [DispId(0x60020006)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        IBitSet CreateBitSet([In] uint nBitsCount);
        [DispId(0x60020025)]
        IMathHelper MathHelper { [DispId(0x60020025), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [TypeLibType(256)]
    [Guid("8D9D0789-13B9-4FC5-92F3-B495D0D59B9B")]
    [DefaultMember("Item")]
    [ComImport]
    public interface IBitSet
    {
        /// <summary>
        /// The optional arguments make Set(i) compile as Set(i, 1, true).
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(0x60020006)]
        void Set([In] uint nStartIndex, [In] uint nCount = 1, [In] bool bOn = true);
    }

    [Guid("57D183BC-4616-490C-A36E-358264CD7B3B")]
    [ComImport]
    [TypeLibType(256)]
    public interface IColor
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(0x60020008)]
        void SetRGB([In] float nR, [In] float nG, [In] float nB);
    }

    [ComImport]
    [InterfaceType(1)]
    [TypeLibType(256)]
    [Guid("25EECADF-031B-4C5E-AF0A-F28A54FE7710")]
    public interface IMathHelper
    {
        /// <summary>
        /// The matrix is only passed in, while the rectangle is marshalled both ways, so pRect
        /// holds the transformed result after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Rect_Transform([In] ref PXC_Matrix pMatrix, [In, Out] ref PXC_Rect pRect);
    }

    [ComImport]
    [Guid("DC9AAE23-822B-450A-B564-0EF534066C6D")]
    [TypeLibType(256)]
    public interface IPXC_DocAuthCallback
    {
        [DispId(0x60020000)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AuthDoc([In, MarshalAs(UnmanagedType.Interface)] IPXC_Document pDoc, [In] uint nFlags);
    }

    [Guid("0FD9E3C8-BAD5-4205-B969-B190B7989C5D")]
    [ComImport]
    [TypeLibType(256)]
    [InterfaceType(1)]
    public interface IPXC_DocumentInfo
    {
        /// <summary>
        /// IndexerName exposes this indexer to other languages as InfoStr while C# callers still
        /// write info[key]; strings cross as BSTR in both directions, and DispId 0 marks it as the
        /// default member.
        /// </summary>
        [IndexerName("InfoStr")]
        [DispId(0)]
        string this[[In] PXC_DocumentInfoKey nKey] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    [InterfaceType(1)]
    [Guid("9FACB350-6307-4360-9D50-53C1E42F3C5F")]
    [TypeLibType(256)]
    [ComImport]
    public interface IPXC_Page
    {
        /// <summary>
        /// Both accessors of this read-write property share DispId 0x60010004.
        /// </summary>
        [DispId(0x60010004)]
        int Rotation { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60010004)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60010004)] [param: In] set; }
        [DispId(0x6001000B)]
        PXC_Matrix Matrix { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x6001000B)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetDimension(out double nWidth, out double nHeight);
        /// <summary>
        /// bNoCache defaults to false, so GetText(options) compiles as GetText(options, false).
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IPXC_PageText GetText([In, MarshalAs(UnmanagedType.Interface)] IPXC_GetPageTextOptions pOptions, [In] bool bNoCache = false);
    }
}
