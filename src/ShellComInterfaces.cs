/*
 * Declares managed views of native Windows shell COM interfaces, which cover hosting a shell view,
 * the explorer browser control, known folders, preview handlers, drag images, property
 * descriptions, info tips and an automation interface called through IDispatch. Each interface is
 * marked ComImport, so the runtime calls its methods through vtable slots in declaration order,
 * and the declared order has to match the native layout. Methods marked PreserveSig hand back
 * their HRESULT as an int, while the others turn a failing HRESULT into an exception.
 * ExplorerBrowserNative carries only a class id, so constructing it with new creates the native
 * object through COM.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

// ReSharper disable InconsistentNaming
namespace RenneBex
{
    /// <summary>
    /// The IOleWindow slots come first. Every method returns its HRESULT.
    /// </summary>
    [ComImport]
    [Guid("000214E2-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellBrowser
    {
        /// <summary>
        /// PreserveSig keeps success codes such as S_FALSE visible to the caller, which an
        /// exception-mapping signature would discard.
        /// </summary>
        [PreserveSig]
        int GetWindow(out IntPtr phwnd);

        [PreserveSig]
        int ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);

        [PreserveSig]
        int InsertMenusSB(IntPtr hmenuShared, ref IntPtr lpMenuWidths);

        [PreserveSig]
        int SetMenuSB(IntPtr hmenuShared, IntPtr holemenuRes, IntPtr hwndActiveObject);

        [PreserveSig]
        int RemoveMenusSB(IntPtr hmenuShared);

        [PreserveSig]
        int SetStatusTextSB([MarshalAs(UnmanagedType.LPWStr)] string pszStatusText);

        [PreserveSig]
        int EnableModelessSB([MarshalAs(UnmanagedType.Bool)] bool fEnable);

        [PreserveSig]
        int TranslateAcceleratorSB(IntPtr pmsg, short wID);

        /// <summary>
        /// The pidl is passed as a raw pointer, so the marshaler neither copies nor frees it, and
        /// the caller keeps ownership.
        /// </summary>
        [PreserveSig]
        int BrowseObject(IntPtr pidl, uint wFlags);

        [PreserveSig]
        int GetViewStateStream(uint grfMode, out IStream ppStrm);

        [PreserveSig]
        int GetControlWindow(uint id, out IntPtr phwnd);

        [PreserveSig]
        int SendControlMsg(uint id, uint uMsg, uint wParam, uint lParam, ref long pret);

        /// <summary>
        /// The view pointer is passed by reference, so the caller must supply a variable and read
        /// the returned interface from it after a success HRESULT.
        /// </summary>
        [PreserveSig]
        int QueryActiveShellView([MarshalAs(UnmanagedType.Interface)] ref Com.IShellView ppshv);

        [PreserveSig]
        int OnViewWindowActive([MarshalAs(UnmanagedType.Interface)] Com.IShellView pshv);

        [PreserveSig]
        int SetToolbarItems(IntPtr lpButtons, uint nButtons, uint uFlags);
    }

    /// <summary>
    /// The view pointers arrive as raw IShellView pointers owned by the caller.
    /// </summary>
    [ComImport]
    [Guid("000214F1-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICommDlgBrowser
    {
        [PreserveSig]
        int OnDefaultCommand(IntPtr ppshv);

        [PreserveSig]
        int OnStateChange(IntPtr ppshv, uint uChange);

        [PreserveSig]
        int IncludeObject(IntPtr ppshv, IntPtr pidl);
    }

    /// <summary>
    /// Inside this namespace, this declaration hides System.IServiceProvider, so unqualified uses
    /// resolve to the COM shape.
    /// </summary>
    [ComImport]
    [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IServiceProvider
    {
        /// <summary>
        /// The interface comes back as a raw IntPtr rather than a wrapped object, so the caller
        /// must convert it and later release it.
        /// </summary>
        [PreserveSig]
        int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject);
    }

    [ComImport]
    [Guid("DFD3B6B5-C10C-4BE9-85F6-A66969F402F6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IExplorerBrowser
    {
        /// <summary>
        /// None of these slots are PreserveSig, so a failing HRESULT from Initialize or any later
        /// call surfaces as a COMException.
        /// </summary>
        void Initialize(IntPtr hwndParent, ref RECT prc, ref Com.FolderSettings pfs);

        void Destroy();

        void SetRect(ref IntPtr phdwp, RECT rcBrowser);

        void SetPropertyBag([MarshalAs(UnmanagedType.LPWStr)] string pszPropertyBag);

        void SetEmptyText([MarshalAs(UnmanagedType.LPWStr)] string pszEmptyText);

        void SetFolderSettings(ref Com.FolderSettings pfs);

        /// <summary>
        /// The cookie returned here is the only handle that Unadvise accepts for removing the same
        /// event sink.
        /// </summary>
        void Advise(IntPtr psbe, out uint pdwCookie);

        void Unadvise(uint dwCookie);

        void SetOptions(ExplorerBrowserOptions dwFlag);

        void GetOptions(out ExplorerBrowserOptions pdwFlag);

        void BrowseToIDList(IntPtr pidl, uint uFlags);

        void BrowseToObject([MarshalAs(UnmanagedType.IUnknown)] object punk, uint uFlags);

        void FillFromObject([MarshalAs(UnmanagedType.IUnknown)] object punk, int dwFlags);

        void RemoveAll();

        /// <summary>
        /// PreserveSig lets the caller test for "no current view" as a code instead of catching an
        /// exception; on success ppv holds a raw interface pointer that the caller releases.
        /// </summary>
        [PreserveSig]
        int GetCurrentView(ref Guid riid, out IntPtr ppv);
    }

    /// <summary>
    /// CLSID_ExplorerBrowser.
    /// </summary>
    [ComImport]
    [Guid("71F96385-DDD6-48D3-A0C1-AE06E8B055FB")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class ExplorerBrowserNative
    {
    }

    [ComImport]
    [Guid("E07010EC-BC17-44C0-97B0-46C7C95B9EDC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IExplorerPaneVisibility
    {
        /// <summary>
        /// The pane is selected by GUID, and the state comes back through the out enum only when
        /// the returned HRESULT reports success.
        /// </summary>
        [PreserveSig]
        int GetPaneState(ref Guid epane, out ExplorerPaneState peps);
    }

    [ComImport]
    [Guid("3AA7AF7E-9B36-420C-A8E3-F77D4674A488")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IKnownFolder
    {
        void GetId(out Guid pkfid);

        void GetCategory(out int pCategory);

        /// <summary>
        /// The out parameter is typed as IShellItemNative, so riid must name that interface's IID
        /// or the wrapper will not match the returned pointer.
        /// </summary>
        void GetShellItem(uint dwFlags, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellItemNative ppv);

        /// <summary>
        /// The marshaler copies the task-allocated native string into a managed string and frees
        /// the native buffer.
        /// </summary>
        void GetPath(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] out string ppszPath);

        void SetPath(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszPath);

        /// <summary>
        /// The returned pidl is raw memory owned by the caller, who must free it once it is no
        /// longer needed.
        /// </summary>
        void GetIDList(uint dwFlags, out IntPtr ppidl);

        void GetFolderType(out Guid pftid);

        void GetRedirectionCapabilities(out uint pCapabilities);

        void GetFolderDefinition(out KnownFolderDefinition pKFD);
    }

    /// <summary>
    /// Failures throw, so callers wrap these calls in try/catch.
    /// </summary>
    [ComImport]
    [Guid("8895B1C6-B41F-4C1C-A562-0D564250836F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPreviewHandler
    {
        /// <summary>
        /// SetWindow supplies the host window and bounds before DoPreview renders, and SetRect
        /// later repositions the same preview within that window.
        /// </summary>
        void SetWindow(IntPtr hwnd, ref RECT prc);

        void SetRect(ref RECT prc);

        void DoPreview();

        void Unload();

        void SetFocus();

        void QueryFocus(out IntPtr phwnd);

        /// <summary>
        /// This is the only PreserveSig slot here, because S_OK and S_FALSE report whether the
        /// handler consumed the key, and an exception mapping cannot tell them apart.
        /// </summary>
        [PreserveSig]
        int TranslateAccelerator(ref MSG pmsg);
    }

    [ComImport]
    [Guid("B7D14566-0509-4CCE-A71F-0A554233BD9B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInitializeWithFile
    {
        /// <summary>
        /// The handler receives a file path plus STGM access flags, unlike the item-based variant
        /// that follows.
        /// </summary>
        void Initialize([MarshalAs(UnmanagedType.LPWStr)] string pszFilePath, uint grfMode);
    }

    [ComImport]
    [Guid("7F73BE3F-FB79-493C-A6C7-7EE14E245841")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInitializeWithItem
    {
        /// <summary>
        /// The item-based entry point receives a shell item instead of a path, for handlers that
        /// support it.
        /// </summary>
        void Initialize([MarshalAs(UnmanagedType.Interface)] IShellItemNative psi, uint grfMode);
    }

    /// <summary>
    /// The IDragSourceHelper slots come first, before SetFlags. The point is in screen coordinates.
    /// </summary>
    [ComImport]
    [Guid("83E07D0D-0C5F-4163-BF1A-60B274051E40")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDragSourceHelper2
    {
        [PreserveSig]
        int InitializeFromBitmap(ref Com.ShDragImage pshdi, IDataObject pDataObject);

        /// <summary>
        /// System.Drawing.Point is two 32-bit ints, matching the native POINT layout passed by
        /// reference here.
        /// </summary>
        [PreserveSig]
        int InitializeFromWindow(IntPtr hwnd, ref Point ppt, IDataObject pDataObject);

        /// <summary>
        /// Declared after both IDragSourceHelper slots, because it occupies the vtable slot that
        /// follows them.
        /// </summary>
        [PreserveSig]
        int SetFlags(int dwFlags);
    }

    /// <summary>
    /// Only the slots up to FormatForDisplay are declared; their order is the native one. The
    /// returned strings are task-allocated.
    /// </summary>
    [ComImport]
    [Guid("6F79D558-3E96-4549-A1D1-7D75D2288814")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyDescription
    {
        [PreserveSig]
        int GetPropertyKey(out SHCOLUMNID pkey);

        [PreserveSig]
        int GetCanonicalName([MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        /// <summary>
        /// VARTYPE is a 16-bit value, hence ushort.
        /// </summary>
        [PreserveSig]
        int GetPropertyType(out ushort pvartype);

        [PreserveSig]
        int GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        [PreserveSig]
        int GetEditInvitation([MarshalAs(UnmanagedType.LPWStr)] out string ppszInvite);

        [PreserveSig]
        int GetTypeFlags(uint mask, out uint ppdtFlags);

        [PreserveSig]
        int GetViewFlags(out uint ppdvFlags);

        /// <summary>
        /// The width is measured in characters, not pixels.
        /// </summary>
        [PreserveSig]
        int GetDefaultColumnWidth(out uint pcxChars);

        [PreserveSig]
        int GetDisplayType(out Com.PropertyDisplayType pdisplaytype);

        [PreserveSig]
        int GetColumnState(out SHCOLSTATE pcsFlags);

        [PreserveSig]
        int GetGroupingRange(out int pgr);

        [PreserveSig]
        int GetRelativeDescriptionType(out int prdt);

        /// <summary>
        /// Both values go in by reference and two descriptions come out, one for each value.
        /// </summary>
        [PreserveSig]
        int GetRelativeDescription(ref PropVariant propvar1, ref PropVariant propvar2, [MarshalAs(UnmanagedType.LPWStr)] out string ppszDesc1, [MarshalAs(UnmanagedType.LPWStr)] out string ppszDesc2);

        [PreserveSig]
        int GetSortDescription(out Com.PropertySortDescription psd);

        [PreserveSig]
        int GetSortDescriptionLabel([MarshalAs(UnmanagedType.Bool)] bool fDescending, [MarshalAs(UnmanagedType.LPWStr)] out string ppszDescription);

        [PreserveSig]
        int GetAggregationType(out int paggtype);

        [PreserveSig]
        int GetConditionType(out Com.PropertyConditionType pcontype, out int popDefault);

        [PreserveSig]
        int GetEnumTypeList(ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int CoerceToCanonicalValue(ref PropVariant ppropvar);

        /// <summary>
        /// The value is marshaled from a managed object, and the formatted text comes back as a
        /// task-allocated string that the marshaler frees.
        /// </summary>
        [PreserveSig]
        int FormatForDisplay(ref object propvar, PropertyDescriptionFormatOptions pdfFlags, [MarshalAs(UnmanagedType.LPWStr)] out string ppszDisplay);
    }

    [ComImport]
    [Guid("00021500-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IQueryInfo
    {
        /// <summary>
        /// The tip string is passed by reference, so its native pointer is written back into the
        /// managed string on return.
        /// </summary>
        [PreserveSig]
        int GetInfoTip(QITIPF dwFlags, [MarshalAs(UnmanagedType.LPWStr)] ref string ppwszTip);

        [PreserveSig]
        int GetInfoFlags(out uint pdwFlags);
    }

    /// <summary>
    /// The Acrobat viewer control's automation interface, called through IDispatch by id.
    /// </summary>
    [ComImport]
    [Guid("3B813CE7-7C10-4F84-AD06-9DF76D97A9AA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface IAcroAXDocShim
    {
        /// <summary>
        /// Get and set both go through IDispatch::Invoke with dispatch id 1, so only the DispId has
        /// to match the control and the property name is just a label.
        /// </summary>
        [DispId(1)]
        string src { get; set; }

        /// <summary>
        /// This is invoked late-bound by dispatch id 12 with a single string argument.
        /// </summary>
        [DispId(12)]
        void setLayoutMode(string layoutMode);
    }
}
