/*
 * Declares Win32, shell and common-control constants as typed enums and constant classes for the
 * library's P/Invoke and COM calls. Each value crosses to native code unchanged, so it has to
 * equal its native counterpart bit for bit. The [Flags] types combine with OR, while the others
 * name a single choice. Underlying types follow the native parameters, so values with the top bit
 * set, as in SIGDN, need uint.
 */
using System;

// ReSharper disable InconsistentNaming
namespace RenneBex
{
    [Flags]
    internal enum CMF : uint
    {
        CMF_DEFAULTONLY = 0x00000001,
        CMF_EXPLORE = 0x00000004,
        CMF_CANRENAME = 0x00000010,
        CMF_EXTENDEDVERBS = 0x00000100,
    }

    [Flags]
    internal enum CMIC : uint
    {
        /// <summary>
        /// CMIC_MASK_UNICODE tells the handler to read the wide lpVerbW and related fields of
        /// CMINVOKECOMMANDINFOEX instead of the ANSI ones.
        /// </summary>
        CMIC_MASK_NOASYNC = 0x00000100,
        CMIC_MASK_UNICODE = 0x00004000,
        CMIC_MASK_ASYNCOK = 0x00100000,
    }

    /// <summary>
    /// Not [Flags]: ALL and VISIBLE are alternatives when enumerating the columns of
    /// IColumnManager.
    /// </summary>
    internal enum CM_ENUM_FLAGS : uint
    {
        CM_ENUM_ALL = 0x00000001,
        CM_ENUM_VISIBLE = 0x00000002,
    }

    [Flags]
    internal enum CM_MASK : uint
    {
        CM_MASK_WIDTH = 0x00000001,
        CM_MASK_NAME = 0x00000008,
    }

    internal enum CSIDL : int
    {
        CSIDL_DRIVES = 0x0011,
    }

    internal enum DEFAULTSAVEFOLDERTYPE : int
    {
        DSFT_DETECT = 1,
        DSFT_PRIVATE = 2,
        DSFT_PUBLIC = 3,
    }

    /// <summary>
    /// The wide forms carry the Unicode bit (4), so GCS_VERBW asks for the verb as UTF-16.
    /// </summary>
    internal enum GCS : int
    {
        GCS_VERBW = 0x00000004,
    }

    [Flags]
    internal enum ILD : uint
    {
        ILD_NORMAL = 0x00000000,
    }

    /// <summary>
    /// The event ids are those of NotificationEvents, which is cast to this type.
    /// </summary>
    [Flags]
    internal enum SHCNE : int
    {
    }

    internal enum SHCNF : uint
    {
        /// <summary>
        /// SHCNF_PATHW marks dwItem1 and dwItem2 of SHChangeNotify as UTF-16 paths, which matches
        /// its Unicode string parameters.
        /// </summary>
        SHCNF_PATHW = 0x0005,
    }

    /// <summary>
    /// The low four bits hold the column type; the flags start at 0x10.
    /// </summary>
    [Flags]
    internal enum SHCOLSTATE : uint
    {
        SHCOLSTATE_DEFAULT = 0x00000000,
        SHCOLSTATE_ONBYDEFAULT = 0x00000010,
        SHCOLSTATE_SECONDARYUI = 0x00000080,
        SHCOLSTATE_HIDDEN = 0x00000100,
    }

    [Flags]
    internal enum SHCONTF : uint
    {
        SHCONTF_FOLDERS = 0x00000020,
        SHCONTF_NONFOLDERS = 0x00000040,
        SHCONTF_INCLUDEHIDDEN = 0x00000080,
        ENABLE_ASYNC = 0x00008000,
    }

    [Flags]
    internal enum SHGFI : uint
    {
        SHGFI_SMALLICON = 0x00000001,
        SHGFI_OPENICON = 0x00000002,
        SHGFI_USEFILEATTRIBUTES = 0x00000010,
        SHGFI_ADDOVERLAYS = 0x00000020,
        /// <summary>
        /// SHGFI_ICON returns an HICON in SHFILEINFO.hIcon that DestroyIcon has to free;
        /// SHGFI_SYSICONINDEX returns only the index into the system image list.
        /// </summary>
        SHGFI_ICON = 0x00000100,
        SHGFI_TYPENAME = 0x00000400,
        SHGFI_SYSICONINDEX = 0x00004000,
        SHGFI_LINKOVERLAY = 0x00008000,
    }

    internal enum SHIL : int
    {
        /// <summary>
        /// These are indexes passed to SHGetImageList, not pixel sizes; JUMBO is 4, so the values
        /// are not contiguous.
        /// </summary>
        SHIL_LARGE = 0,
        SHIL_SMALL = 1,
        SHIL_EXTRALARGE = 2,
        SHIL_JUMBO = 4,
    }

    internal enum SIGDN : uint
    {
        SIGDN_DESKTOPABSOLUTEEDITING = 0x8004C000,
        SIGDN_FILESYSPATH = 0x80058000,
        SIGDN_PARENTRELATIVE = 0x80080001,
    }

    [Flags]
    internal enum SWP : uint
    {
        SWP_NOZORDER = 0x0004,
        SWP_NOACTIVATE = 0x0010,
    }

    [Flags]
    internal enum ScrollInfoMask : uint
    {
        /// <summary>
        /// SIF_TRACKPOS reads the thumb position while it is being dragged; SIF_RANGE | SIF_PAGE |
        /// SIF_POS is 0x7.
        /// </summary>
        SIF_RANGE = 0x0001,
        SIF_PAGE = 0x0002,
        SIF_POS = 0x0004,
        SIF_TRACKPOS = 0x0010,
    }

    [Flags]
    internal enum ShellTrackPopupMenu : uint
    {
        TPM_LEFTALIGN = 0x0000,
        TPM_RIGHTBUTTON = 0x0002,
        /// <summary>
        /// With TPM_RETURNCMD, TrackPopupMenu returns the chosen command id, or 0 when none was
        /// chosen, instead of posting WM_COMMAND.
        /// </summary>
        TPM_RETURNCMD = 0x0100,
    }

    internal enum TVGN : int
    {
        TVGN_DROPHILITE = 0x0008,
    }

    [Flags]
    internal enum TVIF : uint
    {
        TVIF_STATE = 0x0008,
        /// <summary>
        /// TVIF_STATEEX makes uStateEx valid, so it needs TVITEMEX rather than TVITEM.
        /// </summary>
        TVIF_STATEEX = 0x0100,
    }

    [Flags]
    internal enum TVIS : uint
    {
        TVIS_CUT = 0x0004,
        /// <summary>
        /// The overlay index sits in bits 8 to 11, where ShellApi.INDEXTOOVERLAYMASK shifts it.
        /// </summary>
        TVIS_OVERLAYMASK = 0x0F00,
    }

    /// <summary>
    /// Tree-view messages are TV_FIRST (0x1100) plus an offset; TVM_SETITEM is the wide form.
    /// </summary>
    internal enum TVM : int
    {
        TVM_SETIMAGELIST = 0x1100 + 9,
        TVM_SELECTITEM = 0x1100 + 11,
        TVM_SETITEM = 0x1100 + 63,
    }

    internal enum WTS_ALPHATYPE : uint
    {
        WTSAT_UNKNOWN = 0,
        WTSAT_RGB = 1,
        WTSAT_ARGB = 2,
    }

    /// <summary>
    /// System error codes that WNetGetConnection returns.
    /// </summary>
    internal enum WNetGetConnectionResultCodes : int
    {
        ERROR_NOT_SUPPORTED = 50,
        /// <summary>
        /// ERROR_MORE_DATA means the buffer was too small; the length argument then holds the size
        /// needed.
        /// </summary>
        ERROR_MORE_DATA = 234,
        ERROR_BAD_DEVICE = 1200,
        ERROR_CONNECTION_UNAVAIL = 1201,
        ERROR_NO_NET_OR_BAD_PATH = 1203,
        ERROR_EXTENDED_ERROR = 1208,
        ERROR_NO_NETWORK = 1222,
        ERROR_NOT_CONNECTED = 2250,
    }

    /// <summary>
    /// SetErrorMode flags; FailCriticalErrors suppresses the critical-error message box.
    /// </summary>
    [Flags]
    internal enum ErrorModes : uint
    {
        FailCriticalErrors = 0x0001,
    }

    /// <summary>
    /// The native folder view flags (FWF_*). Values combine with OR.
    /// </summary>
    [Flags]
    public enum FolderFlags : uint
    {
        AutoArrange = 0x00000001,
        AbbreviatedNames = 0x00000002,
        Transparent = 0x00000100,
        NoClientEdge = 0x00000200,
        CheckSelect = 0x00040000,
        NoColumnHeader = 0x00800000,
        NoHeaderInAllViews = 0x01000000,
        ExtendedTiles = 0x02000000,
        AutoCheckSelect = 0x08000000,
    }

    [Flags]
    internal enum ExplorerBrowserOptions : uint
    {
        ShowFrames = 0x00000002,
    }

    [Flags]
    internal enum ExplorerPaneState : uint
    {
        /// <summary>
        /// Force combines with DefaultOn or DefaultOff, e.g. 0x20001, to override the user's choice
        /// for a pane.
        /// </summary>
        DefaultOn = 0x00000001,
        DefaultOff = 0x00000002,
        Force = 0x00020000,
    }

    [Flags]
    internal enum PropertyDescriptionFormatOptions : uint
    {
        None = 0x00000000,
        AlwaysKB = 0x00000004,
    }

    internal static class VistaConstsListView
    {
        /// <summary>
        /// The enum values as int constants, for the SendMessage overloads that take an int
        /// message.
        /// </summary>
        internal const int LVM_SETEXTENDEDLISTVIEWSTYLE = (int)LVM.LVM_SETEXTENDEDLISTVIEWSTYLE;
        internal const int LVS_EX_DOUBLEBUFFER = (int)LVS_EX.LVS_EX_DOUBLEBUFFER;
    }

    internal static class VistaConstsTreeView
    {
        internal const int TVM_SETEXTENDEDSTYLE = 0x1100 + 44;
        internal const int TVS_EX_FADEINOUTEXPANDOS = 0x0040;
    }
}
