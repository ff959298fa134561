/*
 * Declares COM interfaces, enums and structs used to read PDF pages and their text through
 * embedded interop types, marked with TypeIdentifier so the types are matched by identity rather
 * than loaded from a separate interop assembly. Callers reach a page through IPXC_Pages, read its
 * text through IPXC_PageText, and walk blocks and paragraphs through IPXC_TextBlockInfo, with the
 * structs carrying results back by value. The member bodies are supplied by the runtime's COM
 * interop layer, so declaration order and signatures must match the native interface exactly.
 */
namespace PDFXCoreAPI;

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

/// <summary>
/// InterfaceType 1 means an IUnknown-based interface, so each member is called through its vtable
/// slot in declaration order; reordering, adding or removing members here changes which native
/// method a call reaches.
/// </summary>
[ComImport, Guid("BAB37980-B8BF-4897-B934-A5C2FEF95240"), TypeIdentifier, InterfaceType((short)1)]
public interface IPXC_PageText
{
	/// <summary>
	/// IndexerName keeps the C# indexer syntax while the underlying accessor is named get_CharRect,
	/// matching the native property name.
	/// </summary>
	[IndexerName("CharRect")]
	[DispId(1610678276)]
	PXC_Rect this[[In] uint nCharIndex]
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		get;
	}

	[DispId(1610678279)]
	uint CharsCount
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		get;
	}

	/// <summary>
	/// SpecialName accessors declared as plain methods stand in for indexed properties; C# callers
	/// invoke get_CharFlags directly instead of using property syntax.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
	[SpecialName]
	uint get_CharFlags([In] uint nCharIndex);

	/// <summary>
	/// The native side returns a BSTR, which the marshaller converts to a managed string and frees.
	/// </summary>
	[return: MarshalAs(UnmanagedType.BStr)]
	[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
	string GetChars([In] uint nFirstCharIndex, [In] uint nCharsCount);

	[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
	[SpecialName]
	PXC_TextLineInfo get_LineInfo([In] uint nLineIndex);

	[DispId(1610678295)]
	uint BlocksCount
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		get;
	}

	[return: MarshalAs(UnmanagedType.Interface)]
	[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
	[SpecialName]
	IPXC_TextBlockInfo get_BlockInfo([In] uint nBlockIndex);
}

[ComImport, Guid("05403A24-06D0-4F8C-8435-30A86036B7F0"), TypeIdentifier, InterfaceType((short)1)]
public interface IPXC_Pages
{
	[DispId(1)]
	uint Count
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		get;
	}

	/// <summary>
	/// DispId 0 marks this indexer as the default member for late-bound callers.
	/// </summary>
	[DispId(0)]
	IPXC_Page this[[In] uint nIndex]
	{
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		get;
	}

	/// <summary>
	/// pProgress defaults to null so callers can omit a progress monitor.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
	void InsertPagesFromDoc([In] [MarshalAs(UnmanagedType.Interface)] IPXC_Document pSrcDoc, [In] uint nInsertBefore, [In] uint nStartPage, [In] uint nNumPages, [In] uint nInsertPagesFlags, [In] [MarshalAs(UnmanagedType.Interface)] IProgressMon pProgress = null);
}

[ComImport, Guid("1521702D-3D31-40C1-8902-3BB50BC219C6"), TypeIdentifier, InterfaceType((short)1)]
public interface IPXC_TextBlockInfo
{
	[DispId(1610678272)]
	uint ParaCount
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		get;
	}

	[IndexerName("ParaInfo")]
	[DispId(1610678273)]
	PXC_TextParaInfo this[[In] uint nParaIndex]
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		get;
	}
}

[TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_DocumentInfoKey")]
public enum PXC_DocumentInfoKey
{
	DocInfo_Title,
	DocInfo_Author,
	DocInfo_Subject,
	DocInfo_Keywords,
	DocInfo_Creator,
	DocInfo_Producer,
	DocInfo_CreatorTool,
	DocInfo_CreationDate,
	DocInfo_ModDate,
	/// <summary>
	/// Sentinel after the last key; with implicit numbering it equals 9, the count of real keys.
	/// </summary>
	_DocInfo_Last_
}

[TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_PermStatus")]
public enum PXC_PermStatus
{
	Perm_ReqDenied,
	Perm_ReqGranted,
	Perm_ReqUnknownObject,
	Perm_ReqUnknownOperation,
	Perm_ReqOperationNA,
	Perm_ReqPending
}

/// <summary>
/// Field order is left, bottom, right, top and must stay so, since the native struct is copied
/// field by field in this sequence.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_Rect")]
public struct PXC_Rect
{
	public double left;

	public double bottom;

	public double right;

	public double top;
}

/// <summary>
/// Single-precision counterpart of PXC_Rect, packed to 4 because all four fields are floats.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4), TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_RectF")]
public struct PXC_RectF
{
	public float left;

	public float bottom;

	public float right;

	public float top;
}

[TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_RequestObj")]
public enum PXC_RequestObj
{
	/// <summary>
	/// Numbering starts at 1, so the sentinel _Perm_ObjLast_ ends up as 11.
	/// </summary>
	Perm_ObjDoc = 1,
	Perm_ObjPage,
	Perm_ObjLink,
	Perm_ObjBookmark,
	Perm_ObjThumbnail,
	Perm_ObjAnnot,
	Perm_ObjForm,
	Perm_ObjSignature,
	Perm_ObjEF,
	Perm_ObjReaderAnnot,
	_Perm_ObjLast_
}

[TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_RequestOper")]
public enum PXC_RequestOper
{
	/// <summary>
	/// Values run from 1 to 33, which puts the sentinel _Perm_OperLast_ at 34.
	/// </summary>
	Perm_OperAll = 1,
	Perm_OperCreate,
	Perm_OperDelete,
	Perm_OperModify,
	Perm_OperCopy,
	Perm_OperAccessible,
	Perm_OperSelect,
	Perm_OperOpen,
	Perm_OperSecure,
	Perm_OperPrintHigh,
	Perm_OperPrintLow,
	Perm_OperFillIn,
	Perm_OperRotate,
	Perm_OperCrop,
	Perm_OperSummarize,
	Perm_OperInsert,
	Perm_OperReplace,
	Perm_OperReorder,
	Perm_OperFullSave,
	Perm_OperImport,
	Perm_OperExport,
	Perm_OperAny,
	Perm_OperUnknownOpr,
	Perm_OperSubmitStandalone,
	Perm_OperSpawnTemplate,
	Perm_OperOnline,
	Perm_OperSummaryView,
	Perm_OperBarcodePlaintext,
	Perm_OperUIsave,
	Perm_OperUIprint,
	Perm_OperUIemail,
	Perm_OperSnapshot,
	Perm_OperSearch,
	_Perm_OperLast_
}

[TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_TextJustification")]
public enum PXC_TextJustification
{
	TJ_Default = -1,
	TJ_Left,
	TJ_Center,
	TJ_Right,
	TJ_Justify,
	TJ_JustifyAll,
	TJ_Radix,
	/// <summary>
	/// These vertical names reuse the horizontal values: TJ_Top equals TJ_Left (0), TJ_Middle
	/// equals TJ_Center (1), TJ_Bottom equals TJ_Right (2), so a switch cannot tell them apart.
	/// </summary>
	TJ_Top = 0,
	TJ_Bottom = 2,
	TJ_Middle = 1
}

[StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_TextLineInfo")]
public struct PXC_TextLineInfo
{
	public PXC_Matrix Matrix;

	public PXC_RectF rcBBox;

	/// <summary>
	/// nFirstCharIndex and nCharsCount form the same start-and-count pair that GetChars takes.
	/// </summary>
	public uint nFirstCharIndex;

	public uint nCharsCount;

	public uint nFlags;

	public uint nBlockIndex;

	public uint nParaIndex;
}

[StructLayout(LayoutKind.Sequential, Pack = 4), TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_TextParaInfo")]
public struct PXC_TextParaInfo
{
	public uint nFirstLineIndex;

	public uint nLinesCount;

	public PXC_TextJustification nTextAlign;

	public PXC_RectF rcBBox;
}

[TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_TextRenderingMode")]
public enum PXC_TextRenderingMode
{
	TRM_Fill,
	TRM_Stroke,
	TRM_FillStroke,
	TRM_None,
	/// <summary>
	/// TRM_Clip_Flag takes the next implicit value 4, the same as TRM_Clip_Fill; the clip modes
	/// that follow are 5, 6 and 7, each the matching base mode plus 4.
	/// </summary>
	TRM_Clip_Flag,
	TRM_Clip_Fill = 4,
	TRM_Clip_Stroke,
	TRM_Clip_FillStroke,
	TRM_Clip
}

[TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI.PXC_WatermarkType")]
public enum PXC_WatermarkType
{
	Watermark_Text,
	Watermark_Image,
	Watermark_PDF
}

/// <summary>
/// Pack 8 with IntPtr fields keeps this layout in step with the native certificate context on both
/// 32- and 64-bit processes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8), TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "PDFXCoreAPI._CERT_CONTEXT")]
public struct _CERT_CONTEXT
{
	public uint dwCertEncodingType;

	/// <summary>
	/// pbCertEncoded points to the encoded bytes and cbCertEncoded holds their length; both belong
	/// to native memory.
	/// </summary>
	public IntPtr pbCertEncoded;

	public uint cbCertEncoded;

	public IntPtr pCertInfo;

	public IntPtr hCertStore;
}
