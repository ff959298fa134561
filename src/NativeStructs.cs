/*
 * Mirrors native structures field by field as the Windows headers declare them, for passing by
 * value or by ref to P/Invoke calls and COM methods. Sequential layout keeps declaration order, so
 * fields must not be reordered, added or retyped. Pointer-sized members stay IntPtr so the size is
 * right on both 32 and 64 bit. Inline character arrays use ByValTStr with a fixed SizeConst, which
 * the marshaler copies to and from a managed string.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

// ReSharper disable InconsistentNaming
namespace RenneBex
{
    /// <summary>
    /// right and bottom are exclusive edges, not a width and height.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        /// <summary>
        /// Rectangle.Right and Bottom are X plus Width and Y plus Height, so Rectangle(10, 20, 30,
        /// 40) gives RECT(10, 20, 40, 60).
        /// </summary>
        public RECT(Rectangle rectangle)
            : this(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom)
        {
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Same layout as POINT; the native APIs that take POINTL name it that way.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct POINTL
    {
        public int x;
        public int y;

        public POINTL(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct SIZE
    {
        public int cx;
        public int cy;
    }

    /// <summary>
    /// uType says which member of the union is valid: 0 pOleStr, 1 uOffset, 2 cStr. The union
    /// starts at pointer alignment and cStr runs on into _cStr, giving the native size on 32 and
    /// 64 bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct STRRET
    {
        /// <summary>
        /// Only uType and pOleStr are named; an offset or an inline ANSI string has to be read from
        /// the raw bytes of the union.
        /// </summary>
        public uint uType;
        public IntPtr pOleStr;
        private fixed byte _cStr[256];
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WIN32_FIND_DATA
    {
        public System.IO.FileAttributes dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        /// <summary>
        /// The file size is split into two halves: ((ulong)nFileSizeHigh &lt;&lt; 32) |
        /// nFileSizeLow, so high 1 and low 5 give 4294967301 bytes.
        /// </summary>
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        /// <summary>
        /// 260 UTF-16 characters are stored inline (520 bytes), with the terminator counted.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct SV2CVW2_PARAMS
    {
        public uint cbSize;
        public IntPtr psvPrev;
        public IntPtr pfs;
        public IntPtr psbOwner;
        public IntPtr prcView;
        public IntPtr pvid;
        public IntPtr hwndView;
    }

    /// <summary>
    /// cbSize must hold the struct size; dwMask (CM_MASK) selects the fields read or written.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CM_COLUMNINFO
    {
        public uint cbSize;
        public uint dwMask;
        public uint dwState;
        public int uWidth;
        public uint uDefaultWidth;
        public uint uIdealWidth;
        /// <summary>
        /// 80 characters are stored inline; the marshaler cuts a longer name.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string wszName;
    }

    /// <summary>
    /// lpVerb and lpVerbW hold either a string pointer or a menu offset in the low word.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CMINVOKECOMMANDINFOEX
    {
        /// <summary>
        /// Holds both an ANSI and a wide set of fields: the LPStr strings are converted to ANSI
        /// copies, the LPWStr ones to UTF-16, and CMIC_MASK_UNICODE in fMask tells the handler
        /// which set to read.
        /// </summary>
        public int cbSize;
        public CMIC fMask;
        public IntPtr hwnd;
        public IntPtr lpVerb;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpParameters;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpDirectory;
        public int nShow;
        public int dwHotKey;
        public IntPtr hIcon;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpTitle;
        public IntPtr lpVerbW;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpParametersW;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpDirectoryW;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpTitleW;
        public POINT ptInvoke;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct LVHITTESTINFO
    {
        /// <summary>
        /// System.Drawing.Point is two ints in X, Y order, the same layout as the native POINT.
        /// </summary>
        public Point pt;
        public uint flags;
        public int iItem;
        public int iSubItem;
        public int iGroup;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct KnownFolderDefinition
    {
        public int category;
        /// <summary>
        /// The marshaler does not convert the string members because they are raw pointers, so
        /// reading one needs Marshal.PtrToStringUni.
        /// </summary>
        public IntPtr pszName;
        public IntPtr pszDescription;
        public Guid fidParent;
        public IntPtr pszRelativePath;
        public IntPtr pszParsingName;
        public IntPtr pszTooltip;
        public IntPtr pszLocalizedName;
        public IntPtr pszIcon;
        public IntPtr pszSecurity;
        public uint dwAttributes;
        public int kfdFlags;
        public Guid ftidType;
    }

    /// <summary>
    /// Notification codes are negative, so code is an int.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NMHDR
    {
        public IntPtr hwndFrom;
        /// <summary>
        /// idFrom is pointer sized, so IntPtr keeps code at the right offset on 64 bit.
        /// </summary>
        public IntPtr idFrom;
        public int code;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct SCROLLINFO
    {
        public uint cbSize;
        public uint fMask;
        public int nMin;
        public int nMax;
        /// <summary>
        /// nPage is unsigned; with nMax 100 and nPage 10, the highest nPos the scroll bar accepts
        /// is 91.
        /// </summary>
        public uint nPage;
        public int nPos;
        public int nTrackPos;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct SHFILEINFO
    {
        /// <summary>
        /// hIcon is filled only when SHGFI_ICON was requested, and iIcon only with
        /// SHGFI_SYSICONINDEX or SHGFI_ICON.
        /// </summary>
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct TVITEM
    {
        /// <summary>
        /// mask says which fields are valid; for TVM_SETITEM with TVIF_STATE, only hItem, state and
        /// stateMask are read.
        /// </summary>
        public TVIF mask;
        public IntPtr hItem;
        public int state;
        public TVIS stateMask;
        public IntPtr pszText;
        public int cchTextMax;
        public int iImage;
        public int iSelectedImage;
        public int cChildren;
        public IntPtr lParam;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct TVITEMEX
    {
        /// <summary>
        /// Starts with the same fields as TVITEM, so either struct can go to the same message; the
        /// extra members, such as uStateEx with TVIF_STATEEX, exist only here.
        /// </summary>
        public TVIF mask;
        public IntPtr hItem;
        public int state;
        public TVIS stateMask;
        public IntPtr pszText;
        public int cchTextMax;
        public int iImage;
        public int iSelectedImage;
        public int cChildren;
        public IntPtr lParam;
        public int iIntegral;
        public uint uStateEx;
        public IntPtr hwnd;
        public int iExpandedImage;
        public int iReserved;
    }
}
