using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenneBex.Com
{
    #region Base 

    /// <summary>
    /// Members take implicit values from zero in declaration order, so inserting or reordering one
    /// changes the number of every member after it.
    /// </summary>
    public enum PropEnumType
    {
        /// <summary>
        /// This member is zero, so a default-initialized PropEnumType reads as DiscreteValue.
        /// </summary>
        DiscreteValue,
        RangedValue,
        DefaultValue,
        EndRange,
    }

    /// <summary>
    /// The values run from 0 to 4 in declaration order. Reordering changes the number each sort
    /// description maps to.
    /// </summary>
    public enum PropertySortDescription
    {
        General,
        AToZ,
        LowestToHighest,
        SmallestToBiggest,
        OldestToNewest
    }

    /// <summary>
    /// The implicit values run from 0 to 4. String is zero, so an unset field holds String.
    /// </summary>
    public enum PropertyDisplayType
    {
        String,
        Number,
        Boolean,
        DateTime,
        Enumerated
    }

    /// <summary>
    /// None is zero, so an uninitialized PropertyConditionType reads as None and not as a real
    /// condition type.
    /// </summary>
    public enum PropertyConditionType
    {
        None,
        String,
        Size,
        DateTime,
        Boolean,
        Number
    }

    /// <summary>
    /// Sequential layout keeps the declared field order, so native code sees propKey first and then
    /// SortDirection. Do not reorder or insert fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeSortColumn
    {
        public SHCOLUMNID propKey;
        /// <summary>
        /// This field is a 4-byte signed int, matching the layout the native side reads.
        /// </summary>
        public int SortDirection;
    }

    /// <summary>
    /// Structure used to set the drag image/icon which is shown when 
    /// dragging a shell item.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct ShDragImage
    {
        /// <summary>
        /// Contains the size of the source image.
        /// </summary>
        public Size sizeDragImage;
        /// <summary>
        /// Contains the offset of the mouse from the upper-left corner of the dragging image.
        /// </summary>
        public Point ptOffset;
        /// <summary>
        /// Contains a handle to the drag image bitmap. Be sure to remove it from memory in the Dispose method.
        /// </summary>
        public IntPtr hbmpDragImage;
        private int crColorKeyValue;
        /// <summary>
        /// Contains the color to be treated as transparent when the drag image is drawn.
        /// </summary>
        public Color crColorKey
        {
            get { return ColorTranslator.FromWin32(crColorKeyValue); }
            set { crColorKeyValue = ColorTranslator.ToWin32(value); }
        }
    }

    #endregion

    #region Native

    /// <summary>
    /// The enum is backed by uint because SVGIO_FLAG_VIEWORDER sets bit 31, which a signed int
    /// cannot hold as a positive constant.
    /// </summary>
    internal enum SVGIO : uint
    {
        SVGIO_BACKGROUND = 0,
        SVGIO_SELECTION,
        SVGIO_ALLVIEW,
        SVGIO_CHECKED,
        /// <summary>
        /// Keeps the low four bits, which hold one of the values above; higher bits carry flags.
        /// For example, (SVGIO_SELECTION | SVGIO_FLAG_VIEWORDER) &amp; SVGIO_TYPEMASK yields
        /// SVGIO_SELECTION.
        /// </summary>
        SVGIO_TYPEMASK = 0x0000000F,
        /// <summary>
        /// OR this with one of the type values. On its own it still reads as SVGIO_BACKGROUND,
        /// because that type is zero.
        /// </summary>
        SVGIO_FLAG_VIEWORDER = 0x80000000,     // bit flag
    }

    /// <summary>
    /// Each named value is one bit, so values combine with OR. DEFAULT is zero and sets nothing.
    /// </summary>
    internal enum SV3CVW3_FLAGS
    {
        DEFAULT = 0x00000000,
        NONINTERACTIVE = 0x00000001,
        FORCEVIEWMODE = 0x00000002,
        FORCEFOLDERFLAGS = 0x00000004,
    }

    /// <summary>
    /// The values run from 0 to 3 in declaration order. UIActivate takes a uint, so cast them; for
    /// example, (uint)SVUIA_STATUS.SVUIA_ACTIVATEFOCUS is 2.
    /// </summary>
    internal enum SVUIA_STATUS
    {
        SVUIA_DEACTIVATE = 0,
        SVUIA_ACTIVATENOFOCUS,
        SVUIA_ACTIVATEFOCUS,
        SVUIA_INPLACEACTIVATE,
    }

    #region Check Boxes

    /// <summary>
    /// Not every member is a single bit. SVSI_DESELECT is zero, so HasFlag(SVSI_DESELECT) is always
    /// true. SVSI_EDIT (0x3) and SVSI_KEYBOARDSELECT (0x401) both contain SVSI_SELECT, so
    /// HasFlag(SVSI_SELECT) is true when only one of them was set. Test exact bits with masks
    /// instead. The enum is backed by uint so that SVSI_NOSTATECHANGE can use the top bit, and
    /// SelectItem marshals it as U4.
    /// </summary>
    [Flags]
    internal enum SVSI : uint
    {
        /// <summary>
        /// Deselect item.
        /// </summary>
        SVSI_DESELECT = 0x00000000,
        /// <summary>
        /// Select item.
        /// </summary>
        SVSI_SELECT = 0x00000001,
        /// <summary>
        /// Put the item in rename mode and select it.
        /// </summary>
        SVSI_EDIT = 0x00000003,      // includes SVSI_SELECT
        /// <summary>
        /// Deselect all other items.
        /// </summary>
        SVSI_DESELECTOTHERS = 0x00000004,
        /// <summary>
        /// Ensure that the item is entirely visible, scrolling if needed.
        /// </summary>
        SVSI_ENSUREVISIBLE = 0x00000008,
        /// <summary>
        /// Give the item the focus.
        /// </summary>
        SVSI_FOCUSED = 0x00000010,
        /// <summary>
        /// Translate the pt parameter from view window to LV client coordinates.
        /// </summary>
        SVSI_TRANSLATEPT = 0x00000020,
        /// <summary>
        /// Make this item the selection anchor, deselect all other items.
        /// </summary>
        SVSI_SELECTIONMARK = 0x00000040,
        /// <summary>
        /// Position the item at the location specified by the pt parameter.
        /// </summary>
        SVSI_POSITIONITEM = 0x00000080,
        /// <summary>
        /// Check the item.
        /// </summary>
        SVSI_CHECK = 0x00000100,
        /// <summary>
        /// Uncheck the item.
        /// </summary>
        SVSI_CHECK2 = 0x00000200,    // add this flag to SVSI_CHECK to CLEAR a check rather than setting that check
        /// <summary>
        /// For accessibility. For more information, see MSAA Events.
        /// </summary>
        SVSI_KEYBOARDSELECT = 0x00000401,
        /// <summary>
        /// Do not put focus on the item.
        /// </summary>
        SVSI_NOTAKEFOCUS = 0x40000000,
        /// <summary>
        /// Don't change the state of item.
        /// </summary>
        SVSI_NOSTATECHANGE = 0x80000000,
    }

    #endregion

    #endregion

    #region wrong context...

    /// <summary>
    /// COM calls this interface through its vtable by slot, so the methods must stay in exactly
    /// this order, including GetWindow and ContextSensitiveHelp at the head. Adding, removing or
    /// swapping one sends every later call to the wrong native method. Methods without PreserveSig
    /// turn a failing HRESULT into an exception. Those marked PreserveSig return the raw result
    /// instead, and the caller must check it.
    /// </summary>
    [ComImport()]
    [Guid("000214E3-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellView
    {
        /// <summary>
        /// Returns the window handle of the view window.
        /// </summary>
        /// <param name="phwnd"></param>
        void GetWindow(out IntPtr phwnd);
        /// <summary>
        /// Enters or exits context-sensitive help mode.
        /// </summary>
        /// <param name="fEnterMode"></param>
        void ContextSensitiveHelp(bool fEnterMode);
        /// <summary>
        /// Translates accelerator keystrokes intended for the browser when the view window has the focus.
        /// </summary>
        /// <param name="pmsg"></param>
        /// <returns></returns>
        [PreserveSig]
        Int64 TranslateAccelerator(IntPtr pmsg);
        /// <summary>
        /// Enables or disables modeless behavior.
        /// </summary>
        /// <param name="fEnable"></param>
        void EnableModeless(bool fEnable);
        /// <summary>
        /// Called when the browser is creating and destroying the view to give
        /// the view a chance to activate or deactivate any user interface (UI).
        /// </summary>
        /// <param name="uState"></param>
        void UIActivate(uint uState);
        /// <summary>
        /// Tells the view to refresh its display.
        /// </summary>
        void Refresh();
        /// <summary>
        /// Creates the view window.
        /// </summary>
        /// <param name="psvPrevious"></param>
        /// <param name="pfs"></param>
        /// <param name="psb"></param>
        /// <param name="prcView"></param>
        /// <param name="phWnd"></param>
        /// <returns></returns>
        Int32 CreateViewWindow([MarshalAs(UnmanagedType.Interface)]IShellView psvPrevious, ref FolderSettings pfs, [MarshalAs(UnmanagedType.Interface)]IShellBrowser psb, ref RECT prcView, ref IntPtr phWnd);
        /// <summary>
        /// Destroys the view window.
        /// </summary>
        void DestroyViewWindow();
        /// <summary>
        /// Returns information about the view folder settings.
        /// </summary>
        /// <param name="pfs"></param>
        void GetCurrentInfo(ref FolderSettings pfs);
        /// <summary>
        /// Adds view-specific pages to the Folder Options property sheet.
        /// </summary>
        /// <param name="dwReserved"></param>
        /// <param name="pfnPtr"></param>
        /// <param name="lparam"></param>
        void AddPropertySheetPages(long dwReserved, ref IntPtr pfnPtr, Int32 lparam);
        /// <summary>
        /// Saves some or all of a view's state, associating it with a Stream object.
        /// </summary>
        void SaveViewState();
        /// <summary>
        /// Selects or deselects one or more namespace items in a Microsoft Shell view.
        /// </summary>
        /// <param name="pidlItem"></param>
        /// <param name="uFlags"></param>
        void SelectItem(IntPtr pidlItem, [MarshalAs(UnmanagedType.U4)]SVSI uFlags);
        /// <summary>
        /// Retrieves an object that reflects the state of the Shell view.
        /// </summary>
        /// <param name="aspectOfView"></param>
        /// <param name="riid"></param>
        /// <param name="ppv"></param>
        /// <returns></returns>
        [PreserveSig()]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Int32 GetItemObject([MarshalAs(UnmanagedType.U4)] SVGIO aspectOfView, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
    }

    /// <summary>
    /// C# interface inheritance does not carry COM vtable slots for IUnknown-based interfaces, so
    /// every IShellView method is repeated here first, in the same order, before the four new ones.
    /// Here GetItemObject takes ppv by ref rather than out. On methods without PreserveSig, an int
    /// return is the marshalled result and not the HRESULT, so failures still throw.
    /// </summary>
    [ComImport()]
    [Guid("88E39E80-3578-11CF-AE69-08002B2E1262")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellView2
    {
        /// <summary>
        /// Returns the window handle of the view window.
        /// </summary>
        /// <param name="phwnd"></param>
        void GetWindow(out IntPtr phwnd);
        /// <summary>
        /// Enters or exits context-sensitive help mode.
        /// </summary>
        /// <param name="fEnterMode"></param>
        void ContextSensitiveHelp(bool fEnterMode);
        /// <summary>
        /// Translates accelerator keystrokes intended for the browser when the view window has the focus.
        /// </summary>
        /// <param name="pmsg"></param>
        /// <returns></returns>
        [PreserveSig()]
        Int64 TranslateAccelerator(IntPtr pmsg);
        /// <summary>
        /// Enables or disables modeless behavior.
        /// </summary>
        /// <param name="fEnable"></param>
        void EnableModeless(bool fEnable);
        /// <summary>
        /// Called when the browser is creating and destroying the view to give
        /// the view a chance to activate or deactivate any user interface (UI).
        /// </summary>
        /// <param name="uState"></param>
        void UIActivate(uint uState);
        /// <summary>
        /// Tells the view to refresh its display.
        /// </summary>
        void Refresh();
        /// <summary>
        /// Creates the view window.
        /// </summary>
        /// <param name="psvPrevious"></param>
        /// <param name="pfs"></param>
        /// <param name="psb"></param>
        /// <param name="prcView"></param>
        /// <param name="phWnd"></param>
        /// <returns></returns>
        Int32 CreateViewWindow([MarshalAs(UnmanagedType.Interface)]IShellView psvPrevious, ref FolderSettings pfs, [MarshalAs(UnmanagedType.Interface)]IShellBrowser psb, ref RECT prcView, ref IntPtr phWnd);
        /// <summary>
        /// Destroys the view window.
        /// </summary>
        void DestroyViewWindow();
        /// <summary>
        /// Returns information about the view folder settings.
        /// </summary>
        /// <param name="pfs"></param>
        void GetCurrentInfo(ref FolderSettings pfs);
        /// <summary>
        /// Adds view-specific pages to the Folder Options property sheet.
        /// </summary>
        /// <param name="dwReserved"></param>
        /// <param name="pfnPtr"></param>
        /// <param name="lparam"></param>
        void AddPropertySheetPages(long dwReserved, ref IntPtr pfnPtr, Int32 lparam);
        /// <summary>
        /// Saves some or all of a view's state, associating it with a Stream object.
        /// </summary>
        void SaveViewState();
        /// <summary>
        /// Selects or deselects one or more namespace items in a Microsoft Shell view. </summary>
        /// <param name="pidlItem"></param>
        /// <param name="uFlags"></param>
        void SelectItem(IntPtr pidlItem, [MarshalAs(UnmanagedType.U4)]SVSI uFlags);
        /// <summary>
        /// Retrieves an object that reflects the state of the Shell view. </summary>
        /// <param name="aspectOfView"></param>
        /// <param name="riid"></param>
        /// <param name="ppv"></param>
        /// <returns></returns>
        [PreserveSig()]
        int GetItemObject([MarshalAs(UnmanagedType.U4)]SVGIO aspectOfView, ref Guid riid, [MarshalAs(UnmanagedType.Interface)]ref object ppv);
        /// <summary>
        /// Identifies the current Microsoft Shell view. </summary>
        /// <param name="pvid"></param>
        /// <param name="uView"></param>
        /// <returns></returns>
        int GetView(ref Guid pvid, UInt64 uView);
        /// <summary>
        /// Creates the view window using SV2CVW2_PARAMS or SV3CVW3_PARAMS. </summary>
        /// <param name="lpParams"></param>
        /// <returns></returns>
        int CreateViewWindow2(ref SV2CVW2_PARAMS lpParams);
        /// <summary>
        /// Informs the Shell view to initiate renaming the selected item. </summary>
        /// <param name="pidlNew"></param>
        /// <returns></returns>
        int HandleRename(ref IntPtr pidlNew);
        /// <summary>
        /// Selects, positions, or edits an item in the view. </summary>
        /// <param name="pidlItem"></param>
        /// <param name="uFlags"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        int SelectAndPositionItem(ref IntPtr pidlItem, UInt32 uFlags, ref POINT point);
    }

    /// <summary>
    /// The layout must match IShellView2 slot for slot, with CreateViewWindow3 appended last.
    /// dwMask picks which FolderFlags bits of dwFlags take effect.
    /// </summary>
    [ComImport()]
    [Guid("EC39FA88-F8AF-41C5-8421-38BED28F4673")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellView3
    {
        /// <summary>
        /// Returns the window handle of the view window.
        /// </summary>
        /// <param name="phwnd"></param>
        void GetWindow(out IntPtr phwnd);
        /// <summary>
        /// Enters or exits context-sensitive help mode.
        /// </summary>
        /// <param name="fEnterMode"></param>
        void ContextSensitiveHelp(bool fEnterMode);
        /// <summary>
        /// Translates accelerator keystrokes intended for the browser when the view window has the focus.
        /// </summary>
        /// <param name="pmsg"></param>
        /// <returns></returns>
        [PreserveSig()]
        Int64 TranslateAccelerator(IntPtr pmsg);
        /// <summary>
        /// Enables or disables modeless behavior.
        /// </summary>
        /// <param name="fEnable"></param>
        void EnableModeless(bool fEnable);
        /// <summary>
        /// Called when the browser is creating and destroying the view to give
        /// the view a chance to activate or deactivate any user interface (UI).
        /// </summary>
        /// <param name="uState"></param>
        void UIActivate(uint uState);
        /// <summary>
        /// Tells the view to refresh its display.
        /// </summary>
        void Refresh();
        /// <summary>
        /// Creates the view window.
        /// </summary>
        /// <param name="psvPrevious"></param>
        /// <param name="pfs"></param>
        /// <param name="psb"></param>
        /// <param name="prcView"></param>
        /// <param name="phWnd"></param>
        /// <returns></returns>
        Int32 CreateViewWindow([MarshalAs(UnmanagedType.Interface)]IShellView psvPrevious, ref FolderSettings pfs, [MarshalAs(UnmanagedType.Interface)]IShellBrowser psb, ref RECT prcView, ref IntPtr phWnd);
        /// <summary>
        /// Destroys the view window.
        /// </summary>
        void DestroyViewWindow();
        /// <summary>
        /// Returns information about the view folder settings.
        /// </summary>
        /// <param name="pfs"></param>
        void GetCurrentInfo(ref FolderSettings pfs);
        /// <summary>
        /// Adds view-specific pages to the Folder Options property sheet.
        /// </summary>
        /// <param name="dwReserved"></param>
        /// <param name="pfnPtr"></param>
        /// <param name="lparam"></param>
        void AddPropertySheetPages(long dwReserved, ref IntPtr pfnPtr, Int32 lparam);
        /// <summary>
        /// Saves some or all of a view's state, associating it with a Stream object.
        /// </summary>
        void SaveViewState();
        /// <summary>
        /// Selects or deselects one or more namespace items in a Microsoft Shell view.
        /// </summary>
        /// <param name="pidlItem"></param>
        /// <param name="uFlags"></param>
        void SelectItem(IntPtr pidlItem, [MarshalAs(UnmanagedType.U4)]SVSI uFlags);
        /// <summary>
        /// Retrieves an object that reflects the state of the Shell view. </summary>
        /// <param name="aspectOfView"></param>
        /// <param name="riid"></param>
        /// <param name="ppv"></param>
        /// <returns></returns>
        [PreserveSig()]
        int GetItemObject([MarshalAs(UnmanagedType.U4)]SVGIO aspectOfView, ref Guid riid, [MarshalAs(UnmanagedType.Interface)]ref object ppv);
        /// <summary>
        /// Identifies the current Microsoft Shell view. </summary>
        /// <param name="pvid"></param>
        /// <param name="uView"></param>
        /// <returns></returns>
        int GetView(ref Guid pvid, UInt64 uView);
        /// <summary>
        /// Creates the view window using SV2CVW2_PARAMS or SV3CVW3_PARAMS. </summary>
        /// <param name="lpParams"></param>
        /// <returns></returns>
        int CreateViewWindow2(ref SV2CVW2_PARAMS lpParams);
        /// <summary>
        /// Informs the Shell view to initiate renaming the selected item. </summary>
        /// <param name="pidlNew"></param>
        /// <returns></returns>
        int HandleRename(ref IntPtr pidlNew);
        /// <summary>
        /// Selects, positions, or edits an item in the view. </summary>
        /// <param name="pidlItem"></param>
        /// <param name="uFlags"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        int SelectAndPositionItem(ref IntPtr pidlItem, UInt32 uFlags, ref POINT point);
        /// <summary>
        /// Creates a new Shell view. </summary>
        /// <param name="psbOwner"></param>
        /// <param name="psvPrevious"></param>
        /// <param name="dwViewFlags"></param>
        /// <param name="dwMask"></param>
        /// <param name="dwFlags"></param>
        /// <param name="fvMode"></param>
        /// <param name="pvid"></param>
        /// <param name="prcView"></param>
        /// <param name="phWnd"></param>
        /// <returns></returns>
        int CreateViewWindow3([In][MarshalAs(UnmanagedType.Interface)] IShellBrowser psbOwner, [In][MarshalAs(UnmanagedType.Interface)] IShellView psvPrevious,
            [In] SV3CVW3_FLAGS dwViewFlags, [In] FolderFlags dwMask, [In] FolderFlags dwFlags, [In] Int32 fvMode,
            [In] Int32 pvid, [In][Out] ref RECT prcView, out UInt32 phWnd);
    }

    #endregion

}
