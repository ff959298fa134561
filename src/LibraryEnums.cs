using System;

namespace RenneBex
{
    /// <summary>
    /// Special shell folders. Non-negative values are CSIDL values; negative ones have no CSIDL
    /// and are resolved through known folders or folder class identifiers.
    /// </summary>
    public enum ShellFolder
    {
        Desktop = 0x00,
        Internet = 0x01,
        Controls = 0x03,
        Personal = 0x05,
        Recent = 0x08,
        BitBucket = 0x0a,
        Drives = 0x11,
        Network = 0x12,
        Nethood = 0x13,
        Connections = 0x31,
        ComputersNearMe = 0x3d,
        Invalid = -1,
        Unknown = -2,
        FileSystemFolder = -3,
        Links = -4,
        QuickAccess = -5,
        Libraries = -6,
        DocumentsLibrary = -7,
        MusicLibrary = -8,
        PicturesLibrary = -9,
        VideosLibrary = -10,
        OneDrive = -11
    }

    public enum SystemImageListSize
    {
        LargeIcons,
        SmallIcons,
        ExtraLargeIcons,
        JumboIcons,
        OverlayIcons
    }

    [Flags]
    public enum ShellOperation
    {
        Copy = 0x001,
        Delete = 0x002,
        Cut = 0x004,
        Move = 0x008,
        Drag = 0x010,
        Drop = 0x020,
        Add = 0x040,
        Paste = 0x080,
        Remove = 0x100,
        Rename = 0x200,
        /// <summary>
        /// The operations that change the file system.
        /// </summary>
        FileSystem = Copy | Delete | Move | Paste | Rename
    }

    /// <summary>
    /// The values are the indexes of the state images in SystemImageListHelper.GetCheckboxImageList.
    /// </summary>
    public enum CheckState
    {
        None = 0,
        Disabled = 1,
        Checked = 2,
        UnChecked = 3,
        Grayed = 4
    }

    public enum CheckMode
    {
        None,
        Checkboxes,
        AutoSelect
    }

    /// <summary>
    /// Details is 0; the list view treats it as the mode whose scroll position is an item index.
    /// </summary>
    public enum ViewState
    {
        Details = 0,
        LargeIcons,
        SmallIcons,
        List,
        Tile,
        Thumbnails,
        ExtraLargeIcons,
        LargerIcons,
        Print
    }

    public enum ExplorerShowHeader
    {
        Auto,
        Always,
        Never
    }

    [Flags]
    public enum ExplorerPane
    {
        NoPane = 0x00,
        Navigation = 0x01,
        Commands = 0x02,
        CommandsOrganize = 0x04,
        CommandsView = 0x08,
        DetailsPane = 0x10,
        PreviewPane = 0x20,
        AddressBar = 0x40
    }

    [Flags]
    public enum ShellAutoComplete
    {
        Disabled = 0,
        FileSystem = 1,
        Url = 2
    }

    /// <summary>
    /// Change notification constants, given as <see cref="NotificationEvents"/> so they combine
    /// with ChangeNotificationEventArgs.Event.
    /// </summary>
    public static class ChangeNotification
    {
        public const NotificationEvents FILE_RENAMED = NotificationEvents.FileRename;
    }
}
