using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace RenneBex
{
    public enum MultipleRoots
    {
        SingleRoot,
        MultipleRoots
    }
    public enum RefreshLevel
    {
        Full = 0,
        Smart = 1,
        Checkboxes = 2
    }

    public enum IconSize
    {
        /// <summary>
        /// Values are pixel edge lengths, so they can be used directly as sizes; Jumbo is 256 by
        /// 256.
        /// </summary>
        Small = 16,
        Medium = 48,
        Thumbnail = 96,
        Jumbo = 256
    }

    /// <summary>
    /// Field order and Unicode charset must match the native wide-character layout, so strings
    /// marshal as wide pointers; do not reorder.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct NETRESOURCE
    {
        public int dwScope;
        public int dwType;
        public RESOURCEDISPLAYTYPE dwDisplayType;
        public int dwUsage;
        public string LocalName;
        public string RemoteName;
        public string Comment;
        public string Provider;
    }

    [FlagsAttribute]
    internal enum RESOURCEDISPLAYTYPE : int
    {
        /// <summary>
        /// Generic is zero, so a bit test for it always succeeds; compare with equality instead.
        /// </summary>
        RESOURCEDISPLAYTYPE_GENERIC = 0,
        RESOURCEDISPLAYTYPE_DOMAIN = 1,
        RESOURCEDISPLAYTYPE_SERVER = 2,
    }

    [FlagsAttribute]
    internal enum LIBRARYSAVEFLAGS : int
    {
        /// <summary>
        /// FailIfThere is zero, the result of passing no flags.
        /// </summary>
        LSF_FAILIFTHERE = 0,
        LSF_OVERRIDEEXISTING = 1,
        LSF_MAKEUNIQUENAME = 2,
    }

    [FlagsAttribute]
    internal enum LIBRARYOPTIONFLAGS : int
    {
        LOF_DEFAULT = 0,
        LOF_PINNEDTONAVPANE = 1,
        /// <summary>
        /// The mask equals PinnedToNavPane because that is the only defined option bit.
        /// </summary>
        LOF_MASK_ALL = 1,
    }

    [Flags]
    internal enum SHCNRF : int
    {
        SHCNRF_InterruptLevel = 0x0001,
        SHCNRF_ShellLevel = 0x0002,
        SHCNRF_RecursiveInterrupt = 0x1000,
        /// <summary>
        /// With NewDelivery, the notification message carries a lock handle that the receiver must
        /// lock and unlock to read the event.
        /// </summary>
        SHCNRF_NewDelivery = 0x8000,
    }

    /// <summary>
    /// Backed by uint because AutoAppendForceOff (0x80000000) does not fit in int.
    /// </summary>
    [Flags]
    internal enum SHACF : uint
    {
        SHACF_DEFAULT = 0x00000000,       // Currently (SHACF_FILESYSTEM | SHACF_URLALL)
        SHACF_FILESYSTEM = 0x00000001,       // This includes the File System as well as the rest of the shell (Desktop\My Computer\Control Panel\)
        /// <summary>
        /// Enums may refer to later members; this is 0x2 | 0x4 = 0x6.
        /// </summary>
        SHACF_URLALL = (SHACF_URLHISTORY | SHACF_URLMRU),
        SHACF_URLHISTORY = 0x00000002,       // URLs in the User's History
        SHACF_URLMRU = 0x00000004,       // URLs in the User's Recently Used list.
        SHACF_VIRTUAL_NAMESPACE = 0x00000040,
        SHACF_USETAB = 0x00000008,       // This lets the user tab through the autosuggest results
        SHACF_FILESYS_ONLY = 0x00000010,
        SHACF_FILESYS_DIRS = 0x00000020,
        SHACF_AUTOSUGGEST_FORCE_ON = 0x10000000,       // Ignore the registry default and force the feature on.
        SHACF_AUTOSUGGEST_FORCE_OFF = 0x20000000,       // Ignore the registry default and force the feature off.
        SHACF_AUTOAPPEND_FORCE_ON = 0x40000000,       // Ignore the registry default and force the feature on. (Also know as AutoComplete)
        SHACF_AUTOAPPEND_FORCE_OFF = 0x80000000       // Ignore the registry default and force the feature off. (Also know as AutoComplete)
    }

    [Flags]
    internal enum LibraryFolderFilter : uint
    {
        LFF_FORCEFILESYSTEM = 0x1,
        LFF_STORAGEITEMS = 0x2,
        /// <summary>
        /// AllItems is ForceFileSystem | StorageItems (0x1 | 0x2).
        /// </summary>
        LFF_ALLITEMS = 0x3,
    }

    [Flags]
    internal enum SHGNO : int
    {
        /// <summary>
        /// Flags combine; InFolder | ForParsing (0x8001) yields a parsing name relative to the
        /// parent folder.
        /// </summary>
        SHGDN_NORMAL = 0,
        SHGDN_INFOLDER = 0x1,
        SHGDN_FOREDITING = 0x1000,
        SHGDN_FORADDRESSBAR = 0x4000,
        SHGDN_FORPARSING = 0x8000,
    }

    [Flags]
    internal enum QITIPF : int
    {
        QITIPF_DEFAULT = 0,
        QITIPF_USENAME = 0x1,
        QITIPF_LINKNOTARGET = 0x2,
        QITIPF_LINKUSETARGET = 0x4,
        QITIPF_USESLOWTIP = 0x8,
    }


    /// <summary>
    /// Field order mirrors the native message record, with the point split into pt_x and pt_y; keep
    /// it unchanged.
    /// </summary>
    internal struct MSG
    {
        IntPtr hwnd;
        int message;
        IntPtr wParam;
        IntPtr lParam;
        int time;
        int pt_x;
        int pt_y;
    }

    [Flags]
    public enum SFGAOF : int
    {
        SFGAO_CANCOPY = 0x1,       // = DROPEFFECT_COPY Objects can be copied
        SFGAO_CANMOVE = 0x2,       // = DROPEFFECT_MOVE Objects can be moved
        SFGAO_CANLINK = 0x4,       // = DROPEFFECT_LINK Objects can be linked
        SFGAO_STORAGE = 0x8,       // Objects are storage objects
        SFGAO_CANRENAME = 0x10,      // Objects can be renamed
        SFGAO_CANDELETE = 0x20,      // Objects can be deleted
        SFGAO_HASPROPSHEET = 0x40,      // Objects have property sheets
        SFGAO_DROPTARGET = 0x100,     // Objects are drop target
        /// <summary>
        /// 0x177 = CanCopy | CanMove | CanLink | CanRename | CanDelete | HasPropSheet | DropTarget;
        /// Storage (0x8) is left out.
        /// </summary>
        SFGAO_CAPABILITYMASK = 0x177,     //
        SFGAO_ENCRYPTED = 0x2000,    // Object is encrypted
        SFGAO_ISSLOW = 0x4000,    // The string is attributes that are slow to obtain
        SFGAO_GHOSTED = 0x8000,    // The string represents a "ghosted" (dimmed) icon.  The icon bit needs to be set also.  Normally used for hidden/system items."
        SFGAO_LINK = 0x10000,  // Yea, it's a link"
        SFGAO_SHARE = 0x20000,  // This item is sharable.  The Icon code needs to set the ISHARE as an icon overlay bit
        SFGAO_READONLY = 0x40000,  // Read Only
        SFGAO_HIDDEN = 0x80000,  // The SFGAO_HIDDEN flag is only used when an IShellFolder enumeration is performed and tested with SellFolder::GetAttributesOf.
        /// <summary>
        /// 0xFC000 covers the bits from IsSlow (0x4000) through Hidden (0x80000), Share included.
        /// </summary>
        SFGAO_DISPLAYATTRMASK = 0xFC000, // Mask for display attributes: SFGAO_ENCRYPTED | SFGAO_ISSLOW | SFGAO_GHOSTED | SFGAO_LINK | SFGAO_READONLY | SFGAO_HIDDEN | SFGAO_COMPRESSED"
        SFGAO_FILESYSANCESTOR = 0x10000000,  // This is a file system thing, but only the namespace version
        SFGAO_FOLDER = 0x20000000,  // This is a folder.  This might have be thought of as SFGAO_HASSUBFOLDERS, but we've been using it as "can create a folder in this thing
        SFGAO_FILESYSTEM = 0x40000000,  // This is a part of the file system
        /// <summary>
        /// Stored as int, this value is negative, so test it with a bitwise AND, never with a
        /// greater-than-zero check.
        /// </summary>
        SFGAO_HASSUBFOLDER = unchecked((int)0x80000000),  // this folder has subfolders, but it is still a bitbucket.
        SFGAO_VALIDATE = 0x1000000, // Invalidate cached information
        SFGAO_REMOVABLE = 0x2000000,  // Is this removeable media?
        SFGAO_COMPRESSED = 0x4000000,  // Object is compressed  (use alt color)
        SFGAO_BROWSABLE = 0x8000000,  // Supports IShellFolder, but only implements CreateViewObject() (non-folder view)
        SFGAO_NONENUMERATED = 0x100000,   // Should not be shown in Enumerations
        SFGAO_NEWCONTENT = 0x200000,   // This item has (uncached) new content
        /// <summary>
        /// CanMoniker, HasStorage and Stream share 0x400000; ToString shows only one of these
        /// names.
        /// </summary>
        SFGAO_CANMONIKER = 0x400000, // Legacy has SFGAO_CANMONIKER
        SFGAO_HASSTORAGE = 0x400000,
        SFGAO_STREAM = 0x400000,   // This is a Stream
        SFGAO_STORAGEANCESTOR = 0x800000,   // children of this item will need the STORAGE attribute
        /// <summary>
        /// 0x70C50008 = FileSystem | Folder | FileSysAncestor | StorageAncestor | Stream | ReadOnly
        /// | Link | Storage.
        /// </summary>
        SFGAO_STORAGECAPMASK = 0x70C50008,   // For determining storage capabilities, ie for open/save semantics
    }

    internal enum RES_ID_SHELL32 : uint
    {
        /// <summary>
        /// Text holds a printf-style placeholder, so fill it with C-style formatting, not
        /// String.Format.
        /// </summary>
        UNAVAILABLE_ACCESS = 6156,  //"Can't open %s. Access denied? Locked?"
        NAME = 8976,  //"Name"
        IN_FOLDER = 8977,  //"In Folder"
        NEW_FOLDER = 30320,  // "New Folder"
        NEW_FOLDER_VISTA = 30396, // "New folder"
        NEW_SHORTCUT = 30321, // "Shortc&ut"
        CONTROL_PANEL = 4161,  //"Control Panel"
        ALL_CONTROL_PANEL_ITEMS = 32012,  // "All Control Panel Items"
        PREVIEW_SELECT_FILE = 38245,  // "Select a file to preview."
        PREVIEW_NO_PREVIEW_AVAILABLE = 38246,  // "No preview available."
        PREVIEW_FILE_IN_USE = 38247,  // "This preview cannot be displayed because the file is in use."
        /// <summary>
        /// The "%d,%d" placeholders also need C-style formatting.
        /// </summary>
        PREVIEW_ERROR_IN_XY = 38248,  // "An error occurred in the application at (%d,%d)"
        PREVIEW_NOT_POSSIBLE = 38249,  // "The file may have been deleted or the preview cannot be displayed because the file is in use."
        PREVIEW_NO_PREVIEW_AT_THIS_LOCATION = 38250,  // "No preview at this location."
        CTX_PREVIEW = 8499,
        CTX_VIEW = 33585,
        CTX_VIEW_WIN2K = 33582,
        CTX_VIEW_THUMBNAIL = 16384, // 0x00004000  "Thumbnails"
        CTX_VIEW_THUMBNAIL_WIN2K = 4205, //"Thumbn&ails"
        CTX_VIEW_MEDIUM = 31138, // "&Medium Icons",
        CTX_VIEW_BIG = 33577, //""&Large Icons"
        CTX_VIEW_SMALL = 33578, // "S&mall Icons"
        CTX_VIEW_LIST = 33579, // "&List"
        CTX_VIEW_DETAILS = 33580, // ""Details"
        CTX_VIEW_TILES = 31142, // "&Tiles"
        CTX_REFRESH = 5268, // 0x00001494  "&Refresh"
        CTX_REFRESH_WIN2K = 5297, //"Ref&resh" 
        CTX_INSERT = 33562, //"&Insert"
        CTX_INSERTASLINK = 4151, // 0x00001037  "Create &Shortcut"
        CTX_NEW = 30315, // "&New"
        CTX_NEWFOLDER = 30317,  // "&Folder"
        CTX_PROPERTIES = 33555, // 0x00008313  ""Propert&ies"
        CTX_ARRANGEBY_WIN7 = 50690,   // "Sort by"
        CTX_ARRANGEBY_XP = 4259,  //0x000010A3 = "Arrange l&cons"
    }

    internal enum SHGDFIL : int
    {
        SHGDFIL_FINDDATA = 0x1,
        SHGDFIL_NETRESOURCE = 0x2,
    }

    internal enum LVS_EX : int
    {
        LVS_EX_GRIDLINES = 0x00000001,
        LVS_EX_SUBITEMIMAGES = 0x00000002,
        LVS_EX_CHECKBOXES = 0x00000004,
        LVS_EX_TRACKSELECT = 0x00000008,
        LVS_EX_HEADERDRAGDROP = 0x00000010,
        LVS_EX_FULLROWSELECT = 0x00000020,      // applies to report mode only
        LVS_EX_ONECLICKACTIVATE = 0x00000040,
        LVS_EX_TWOCLICKACTIVATE = 0x00000080,
        LVS_EX_FLATSB = 0x00000100,
        LVS_EX_REGIONAL = 0x00000200,
        LVS_EX_INFOTIP = 0x00000400,      // LPSTR_TEXTCALLBACK available in lParam of LVITEM
        LVS_EX_UNDERLINEHOT = 0x00000800,
        LVS_EX_UNDERLINECOLD = 0x00001000,
        LVS_EX_MULTIWORKAREAS = 0x00002000,
        LVS_EX_LABELTIP = 0x00004000,      // listview unfolds partly hidden labels if it does not have infotip text
        LVS_EX_BORDERSELECT = 0x00008000,      // border selection style instead of highlight
        LVS_EX_DOUBLEBUFFER = 0x00010000,
        LVS_EX_HIDELABELS = 0x00020000,
        LVS_EX_SINGLEROW = 0x00040000,
        LVS_EX_SNAPTOGRID = 0x00080000,      // Icons automatically snap to grid.
        LVS_EX_SIMPLESELECT = 0x00100000,      // Also changes overlay rendering to top right for icon mode.
    }

    /// <summary>
    /// On 32-bit, p and p2 fill the 8-byte data area, making 16 bytes; on 64-bit padding takes it
    /// to 24. vt says which field is valid.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PropVariant
    {
        public ushort vt;
        public ushort wReserved1;
        public ushort wReserved2;
        public ushort wReserved3;
        public IntPtr p;
        public int p2;
    }

    internal enum LVM : int
    {
        /// <summary>
        /// Each message is this base plus an offset, e.g. SetExtendedListViewStyle = 0x1000 + 54 =
        /// 0x1036.
        /// </summary>
        LVM_FIRST = 0x1000,      // ListView messages
        LVM_GETBKCOLOR = (LVM_FIRST + 0),
        LVM_SETBKCOLOR = (LVM_FIRST + 1),
        LVM_SETIMAGELIST = (LVM_FIRST + 3),
        LVM_GETITEMCOUNT = (LVM_FIRST + 4),
        LVM_SCROLL = (LVM_FIRST + 20),
        LVM_GETHEADER = (LVM_FIRST + 31),
        LVM_SETITEMSTATE = (LVM_FIRST + 43),
        LVM_GETITEMSTATE = (LVM_FIRST + 44),
        LVM_EDITLABEL = (LVM_FIRST + 23),
        LVM_GETEDITCONTROL = (LVM_FIRST + 24),
        LVM_GETTEXTCOLOR = (LVM_FIRST + 35),
        LVM_SETTEXTCOLOR = (LVM_FIRST + 36),
        LVM_SUBITEMHITTEST = (LVM_FIRST + 57),

        /// <summary>
        /// EditLabelW (offset 118) is the wide-character form of EditLabel (offset 23).
        /// </summary>
        LVM_EDITLABELW = (LVM_FIRST + 118),

        LVM_SETEXTENDEDLISTVIEWSTYLE = (LVM_FIRST + 54),
        LVM_GETEXTENDEDLISTVIEWSTYLE = (LVM_FIRST + 55),

        LVM_SETCOLUMNORDERARRAY = (LVM_FIRST + 58),
        LVM_GETCOLUMNORDERARRAY = (LVM_FIRST + 59),

        LVM_CANCELEDITLABEL = (LVM_FIRST + 179),
    }

    [FlagsAttribute]
    internal enum LVIF : int
    {
        LVIF_TEXT = 0x00000001,
        LVIF_IMAGE = 0x00000002,
        LVIF_PARAM = 0x00000004,
        LVIF_STATE = 0x00000008,
        LVIF_INDENT = 0x00000010,
        LVIF_NORECOMPUTE = 0x00000800,
    }

    [FlagsAttribute]
    internal enum LVIS : int
    {
        LVIS_FOCUSED = 0x0001,
        LVIS_SELECTED = 0x0002,
        LVIS_CUT = 0x0004,
        LVIS_DROPHILITED = 0x0008,
        LVIS_ACTIVATING = 0x0020,
        /// <summary>
        /// Bits 8 to 11 hold an overlay index shifted left by 8; bits 12 to 15 hold a state image
        /// index shifted left by 12. For example, state image 2 is 0x2000.
        /// </summary>
        LVIS_OVERLAYMASK = 0x0F00,
        LVIS_STATEIMAGEMASK = 0xF000,
    }

    [Flags]
    public enum NotificationEvents : int
    {
        AssociationChange = 0x08000000,
        AttributesChange = 0x00000800,
        FileChange = 0x00002000,
        FileCreate = 0x00000002,
        FileDelete = 0x00000004,
        FileRename = 0x00000001,
        DriveAdd = 0x00000100,
        DriveRemove = 0x00000080,
        ShellDriveAdd = 0x00010000,
        DriveSpaceChange = 0x00040000,
        MediaInsert = 0x00000020,
        MediaRemove = 0x00000040,
        FolderCreate = 0x00000008,
        FolderDelete = 0x00000010,
        FolderRename = 0x00020000,
        FolderUpdate = 0x00001000,
        NetShare = 0x00000200,
        NetUnshare = 0x00000400,
        ServerDisconnect = 0x00004000,
        ImageListChange = 0x00008000,
        DriveRemoved = DriveRemove,
        MediaRemoved = MediaRemove,
        FileUpdate = FileChange,
        /// <summary>
        /// 0x7fffffff sets every bit below the sign bit, so it overlaps every other member; test it
        /// with equality, not HasFlag.
        /// </summary>
        Unknown = 0x7fffffff
    }

    internal enum LVSIL : int
    {
        LVSIL_NORMAL = 0,
        LVSIL_SMALL = 1,
    }

    internal enum LVN : int
    {
        /// <summary>
        /// Notification codes are negative and count down, so Last (-199) is less than First
        /// (-100).
        /// </summary>
        LVN_FIRST = (0 - 100),      // listview
        LVN_LAST = (0 - 199),
        /// <summary>
        /// -175 and -176 are the wide-character label-edit codes; compare them with the
        /// notification header code as an int.
        /// </summary>
        LVN_BEGINLABELEDIT = (LVN_FIRST - 75),
        LVN_ENDLABELEDIT = (LVN_FIRST - 76),
    }
}
