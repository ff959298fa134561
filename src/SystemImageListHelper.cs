namespace RenneBex
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;
    using RenneBex.Com;

    /// <summary>
    /// The class SystemImageListHelper replaces the default ImageList used in the components of your application with an ImageList of
    /// the system. You need this class if you are using a Tree- or ListView in your application which should look alike the Windows
    /// Explorer.
    /// </summary>
    /// <example>
    /// <code>
    /// <![CDATA[
    ///  public class MyForm : System.Windows.Forms.Form
    ///	 {
    ///	 	private SystemImageListHelper sysImageList;
    ///	 
    /// 	public MyForm()
    ///		{		
    ///			sysImageList = new SystemImageListHelper();
    ///		}
    ///		
    /// 	private void InitializeListView()
    ///		{
    ///			listView1.Columns.Add( "Name", 80, HorizontalAlignment.Left );
    ///			listView1.View = View.Details;
    /// 		sysImageList.SetSystemImageList( listView1 );
    ///		}
    ///		}
    /// ]]>
    /// </code>
    /// </example>
    public partial class SystemImageListHelper
    {
        /// <summary>
        /// No background color
        /// </summary>
        private const uint CLR_NONE = 0xFFFFFFFF;

        private const int IMAGE_SIZE_16 = 16;
        private const int TVSIL_NORMAL = 0;

        /// <summary>
        /// Delegate for the SetIconAsync method callback
        /// </summary>
        public delegate void SetIconDelegate( int newIndex, bool overlay );

        private SystemImageListSize systemImageListSize = SystemImageListSize.SmallIcons;
        private static ImageList checkboxImageList;
        private IntPtr systemImageList = IntPtr.Zero;
        private static Dictionary<string, string> fileTypeCache = new Dictionary<string, string>();
        private static string folderTypeName;
        private static int folderIconNumberOpenLarge = -1;
        private static int folderIconNumberCloseLarge = -1;
        private static int folderIconNumberOpenSmall = -1;
        private static int folderIconNumberCloseSmall = -1;
        private static int fileIconNumber = -1;
        private int backgroundColor = -1;
        private int width;
        private int height;
        private InterpolationMode interpolationMode;

        /// <summary>
        /// Constructs a new SystemImageListHelper instance.
        /// </summary>
        public SystemImageListHelper()
        {
            this.systemImageListSize = SystemImageListSize.SmallIcons;
            this.interpolationMode = InterpolationMode.HighQualityBicubic;
            this.systemImageList = IntPtr.Zero;
            this.backgroundColor = -1;
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Constructs a new SystemImageListHelper instance and sets its size in one step.
        /// </summary>
        public SystemImageListHelper( SystemImageListSize aSize )
        {
            this.systemImageListSize = SystemImageListSize.SmallIcons;
            this.interpolationMode = InterpolationMode.HighQualityBicubic;
            this.systemImageList = IntPtr.Zero;
            this.backgroundColor = -1;
            GC.SuppressFinalize( this );
            // Size is set last, after the defaults. Passing SmallIcons is then a no-op because of
            // the setter's equality check.
            this.Size = aSize;
        }

        /// <summary>
        /// Get the kind of system image list size needed for the specified view state.
        /// </summary>
        /// <param name="viewState">The view state to get the needed system image list size for.</param>
        /// <returns>The needed system image list size.</returns>
        public static SystemImageListSize SizeForViewState( ViewState viewState )
        {
            // Thumbnails use the large list, and Tile, List and Details fall back to the small
            // one. Only ExtraLargeIcons and LargerIcons map to the bigger lists.
            SystemImageListSize listSize = SystemImageListSize.SmallIcons;

            switch( viewState )
            {
                case ViewState.ExtraLargeIcons:
                    listSize = SystemImageListSize.JumboIcons;
                    break;

                case ViewState.LargerIcons:
                    listSize = SystemImageListSize.ExtraLargeIcons;
                    break;

                case ViewState.LargeIcons:
                case ViewState.Thumbnails:
                    listSize = SystemImageListSize.LargeIcons;
                    break;

                case ViewState.Tile:
                case ViewState.SmallIcons:
                case ViewState.List:
                case ViewState.Details:
                default:
                    listSize = SystemImageListSize.SmallIcons;
                    break;
            }
            return listSize;
        }

        /// <summary>
        /// Get the SystemIcons for a specified file.
        /// </summary>
        /// <param name="pFilepath">Path to file to get the icons for.</param>
        /// <param name="pOpened">true if you need the icons for the open state</param>
        /// <param name="pAttributes">File attributes to use in case of a "fake" file. See remarks.</param>
        /// <param name="pSize">Size of the icons</param>
        /// <remarks>
        /// The <i>pFilepath</i> param normally contains a physical file or directory. It is however
        /// possible to specify a fake filename which doesn't exist physically. This is the case when
        /// you want the icon for a file type which is not currently present on your system. In this
        /// case you must give the actual file attributes
        /// (FileAttributes.Normal, FileAttributes.Directory...) in the pAttributes param.
        /// <br/>
        /// If you need fileattributes of an existing file, use System.IO.File.GetAttributes(myFilepath).
        /// </remarks>
        protected static int GetFileInfo( string pFilepath, bool pOpened, FileAttributes pAttributes, SystemImageListSize pSize )
        {
            var shinfo = new SHFILEINFO();

            var shellIconIndex = new IntPtr();
            int i;
            var flags = SHGFI.SHGFI_SYSICONINDEX;
            switch( pSize )
            {
                case SystemImageListSize.LargeIcons:
                    flags |= SHGFI.SHGFI_ADDOVERLAYS | SHGFI.SHGFI_ICON;
                    break;

                case SystemImageListSize.SmallIcons:
                    flags |= SHGFI.SHGFI_SMALLICON | SHGFI.SHGFI_ADDOVERLAYS | SHGFI.SHGFI_ICON;
                    break;
            }

            if( pOpened )
            {
                flags |= SHGFI.SHGFI_OPENICON;
            }

            shinfo = new SHFILEINFO();
            // Nonzero attributes add SHGFI_USEFILEATTRIBUTES, so the path need not exist. The
            // lookup then goes by name and the given attributes only. Zero attributes mean the
            // real item is looked at.
            if( pAttributes != 0 )
            {
                flags |= SHGFI.SHGFI_USEFILEATTRIBUTES;
            }

            // Preventing error dialogs to pop up (Request CD-ROM....)
            ChangeErrorMode errMode = new ChangeErrorMode( ErrorModes.FailCriticalErrors );
            try
            {
                // A nonzero return means success. With SHGFI_ICON set, the call also makes an icon
                // handle. Only the index is kept, so that icon is destroyed at once.
                // ExtraLargeIcons and JumboIcons add no flags: for them only SHGFI_SYSICONINDEX is
                // set and just the index is read.
                shellIconIndex = ShellApi.NativeMethods.SHGetFileInfo( pFilepath, pAttributes, ref shinfo, Marshal.SizeOf( shinfo ), flags );
                if( !shellIconIndex.Equals( IntPtr.Zero ) )
                {
                    ShellApi.NativeMethods.DestroyIcon( shinfo.hIcon );
                    i = shinfo.iIcon;
                }
                else
                {
                    // -1 marks a failed lookup. Callers test for values below zero.
                    i = -1;
                }
            }
            finally
            {
                // Disposing restores the previous error mode. Doing it in finally means a failed
                // call can't leave critical-error dialogs turned off for the whole process.
                errMode.Dispose();
            }
            return i;
        }

        /// <summary>
        /// Is obsolete. Use ImageWidth.
        /// </summary>
        [Obsolete( "Use ImageWidth" )]
        public int GetWidth() => this.ImageWidth;

        private const SHGFI SHGFI_PIDL = ( SHGFI )0x00000008;

        /// <summary>
        /// Get the icon-number of the item the id list points to, or -1 if the shell gives none.
        /// </summary>
        public static int GetIndexFromItemIdList( ItemIdList pItemIdList, bool pOpened, SystemImageListSize pSize )
        {
            if( pItemIdList == null || pItemIdList.IsInvalid )
            {
                return -1;
            }
            var shinfo = new SHFILEINFO();
            var flags = SHGFI.SHGFI_SYSICONINDEX | SHGFI_PIDL;
            if( pSize == SystemImageListSize.SmallIcons )
            {
                flags |= SHGFI.SHGFI_SMALLICON;
            }
            if( pOpened )
            {
                flags |= SHGFI.SHGFI_OPENICON;
            }
            using( new ChangeErrorMode( ErrorModes.FailCriticalErrors ) )
            {
                if( ShellApi.NativeMethods.SHGetFileInfo( pItemIdList.IdList, 0, ref shinfo, Marshal.SizeOf( shinfo ), flags ).Equals( IntPtr.Zero ) )
                {
                    return -1;
                }
            }
            return shinfo.iIcon;
        }

        /// <summary>
        /// Get the icon-number of the icon which is associated to the specified path
        /// </summary>
        /// <param name="pPath">A path to any item (file or folder) on the fs</param>
        /// <returns></returns>
        public static int GetIndexFromPath( string pPath )
        {
            var iconIndex = GetFileInfo( pPath, false, 0, SystemImageListSize.SmallIcons );
            // If the shell gives no index for the real item, the path is classified by hand: an
            // existing directory gets the closed folder icon, anything else gets the icon of its
            // extension. Both fallbacks are small icons.
            if( iconIndex < 0 )
            {
                if( RenneBex.IO.Directory.Exists( pPath ) )
                {
                    iconIndex = GetFolderIconNumber( false, SystemImageListSize.SmallIcons );
                }
                else
                {
                    iconIndex = GetIndexFromExtension( RenneBex.IO.Path.GetExtension( pPath ) );
                }
            }
            return iconIndex;
        }

        /// <summary>
        /// Get the icon-number for the specified file extension
        /// </summary>
        /// <param name="pExtension"></param>
        /// <returns></returns>
        public static int GetIndexFromExtension( string pExtension )
        {
            if( pExtension == null )
            {
                throw new ArgumentNullException( "pExtension" );
            }
            string toGet = Environment.SystemDirectory + "\test";
            // A leading dot is optional: "txt" and ".txt" build the same name.
            if( pExtension.StartsWith( ".", StringComparison.Ordinal ) )
            {
                toGet += pExtension;
            }
            else
            {
                toGet += "." + pExtension;
            }
            // even though we are only dealing with the filename, it will get the file type icon.
            // give file a normal type for below method call
            return GetFileInfo( toGet, false, FileAttributes.Normal, SystemImageListSize.SmallIcons );
        }

        /// <summary>
        /// Get the index of the folder icon.
        /// </summary>
        /// <param name="pOpened">Set to true to get the icon indicating an opened folder.</param>
        /// <returns></returns>
        public int GetFolderIconNumber( bool pOpened ) => GetFolderIconNumber( pOpened, this.Size );

        /// <summary>
        /// Get the index of the folder icon.
        /// </summary>
        /// <param name="pOpened">Set to true to get the icon indicating an opened folder.</param>
        /// <param name="pSize">Size of the image</param>
        /// <returns>The icon index</returns>
        public static int GetFolderIconNumber( bool pOpened, SystemImageListSize pSize )
        {
            // All four folder indexes are filled together on the first call, so testing one of
            // them is enough. If that first lookup failed (-1), the lookup runs again on the next
            // call. The temp directory is used because it always exists and shows a plain folder
            // icon.
            if( folderIconNumberOpenSmall < 0 )
            {
                string s = RenneBex.IO.Path.GetTempPath();
                folderIconNumberOpenSmall = GetFileInfo( s, true, 0, SystemImageListSize.SmallIcons );
                folderIconNumberCloseSmall = GetFileInfo( s, false, 0, SystemImageListSize.SmallIcons );
                folderIconNumberOpenLarge = GetFileInfo( s, true, 0, SystemImageListSize.LargeIcons );
                folderIconNumberCloseLarge = GetFileInfo( s, false, 0, SystemImageListSize.LargeIcons );
            }
            int flag;
            switch( pSize )
            {
                case SystemImageListSize.SmallIcons:
                    flag = ( !pOpened ? folderIconNumberCloseSmall : folderIconNumberOpenSmall );
                    break;

                case SystemImageListSize.LargeIcons:
                // Every size other than SmallIcons gets the large folder index.
                default:
                    flag = !pOpened ? folderIconNumberCloseLarge : folderIconNumberOpenLarge;
                    break;
            }
            return flag;
        }

        /// <summary>
        /// Get the "not-associated"-icon number
        /// </summary>
        /// <returns></returns>
        public static int GetFileDefaultIconNumber()
        {
            // The result is cached. A failed lookup stays below zero and is retried on the next
            // call.
            if( fileIconNumber < 0 )
            {
                fileIconNumber = GetIndexFromExtension( "UNKNOWN_EXTENSION" ); // any non-existant extension will return the default-icon
            }
            return fileIconNumber;
        }

        /// <summary>
        /// Get a descriptive type name from a file name.
        /// </summary>
        /// <param name="pExtension"></param>
        /// <returns></returns>
        public static string GetFileType( string pExtension )
        {
            string a;
            a = GetFileType( pExtension, false );
            return a;
        }

        /// <summary>
        /// Get a descriptive type name for a file type or files of the
        /// same type.
        /// </summary>
        /// <param name="pExtension">The (last 3 characters) of a filename or a file extension of ANY length. Please note that you must give *complete* extensions (like mylib.dll) otherwise the return value is undefined.</param>
        /// <returns></returns>
        public static string GetFileType( string pExtension, bool pIsFolder )
        {
            var shinfo = new SHFILEINFO();

            IntPtr r;
            // Folders return the shared folder type name before the null check, so a null
            // extension is allowed when pIsFolder is true.
            if( pIsFolder )
                return FILETYPE_FOLDER;
            if( pExtension == null )
            {
                throw new ArgumentNullException( "pExtension" );
            }
            if( !pExtension.StartsWith( ".", StringComparison.Ordinal ) )
            {
                pExtension = "." + pExtension;
            }
            // Cache keys are upper-case, so ".txt" and ".TXT" share one entry. Failed lookups
            // return an empty string and are not cached, so they are tried again next time.
            if( fileTypeCache.ContainsKey( pExtension.ToUpperInvariant() ) )
            {
                return fileTypeCache[pExtension.ToUpperInvariant()];
            }
            // fake the call so the icons are not required
            const SHGFI flags = SHGFI.SHGFI_TYPENAME | SHGFI.SHGFI_USEFILEATTRIBUTES;
            shinfo = new SHFILEINFO();
            // SHGFI_USEFILEATTRIBUTES lets the shell name the type of a file that does not exist,
            // so no real file of that extension is needed.
            r = ShellApi.NativeMethods.SHGetFileInfo( Environment.SystemDirectory + "\\test" + pExtension, FileAttributes.Normal, ref shinfo, Marshal.SizeOf( shinfo ), flags );
            if( r.Equals( IntPtr.Zero ) )
            {
                return string.Empty;
            }
            fileTypeCache.Add( pExtension.ToUpperInvariant(), shinfo.szTypeName );
            return shinfo.szTypeName;
        }

        /// <summary>
        /// Thread proc to fetch the icon number
        /// </summary>
        public static void FetchIcon( object state )
        {
            // This runs on a worker thread, and the callback is invoked on that same thread. A
            // null or invalid id list returns without calling the callback at all.
            var output = 0;
            var args = ( FetchIconArgs )state;
            if( args.Pidl == null )
            {
                return;
            }
            if( args.Pidl.IsInvalid )
            {
                return;
            }
            // overlay lookup
            if( args.Overlay )
            {
                // For an overlay request, the result is the overlay index, not an image index. The
                // Overlay flag is passed on so the callback can tell the two apart.
                using( var browser = new ShellBrowser() )
                {
                    browser.AbsoluteItemIdList = args.Pidl;
                    output = browser.GetOverlayIndex();
                }
            }
            else
            {
                // normal lookup
                output = GetIndexFromItemIdList( args.Pidl, args.Opened, args.Size );
            }

            if( args.Callback != null )
            {
                args.Callback.Invoke( output, args.Overlay );
            }
        }

        // Do the icon fetch async.
        public static void FetchIconAsync( ItemIdList itemIdList, bool opened, bool overlay, SystemImageListSize size, SetIconDelegate callback,
                                           int workItemTag )
        {
            // set up the fetch icon args
            var fetchIconArgs = new FetchIconArgs( callback, itemIdList, opened, overlay, size );

            // queue up the icon fetch
            WorkerThreadPool.Instance.QueueUserWorkItem( FetchIcon, fetchIconArgs, workItemTag );
        }

        /// <summary>
        /// Containing data that is used in an asynchronous call to FetchIcon()
        /// </summary>
        public struct FetchIconArgs
        {
            /// <summary>
            /// This is a struct, so each queued work item gets its own copy of these fields.
            /// </summary>
            public SetIconDelegate Callback;
            public ItemIdList Pidl;
            public bool Opened;
            public bool Overlay;
            public SystemImageListSize Size;

            public FetchIconArgs( SetIconDelegate callback, ItemIdList pidl, bool opened, bool overlay, SystemImageListSize size )
            {
                this.Callback = callback;
                this.Pidl = pidl;
                this.Opened = opened;
                this.Size = size;
                this.Overlay = overlay;
            }
        }

        /// <summary>
        /// Get the icon number of the local file system objects. The function will find the appropriate icon
        /// under ie. My Computer (drive letters), My Network Places, Internet Explorer and Recycle Bin.
        /// </summary>
        /// <param name="pSpecialFolder">The special folder to get the icon for.</param>
        /// <param name="pOpened">Set to true to get the icon indicating an opened folder.</param>
        public int GetSpecialFolderIcon( Environment.SpecialFolder pSpecialFolder, bool pOpened )
            => GetFileInfo(
                           Environment.GetFolderPath( pSpecialFolder ),
                           pOpened,
                           0,
                           this.Size
                          );

        /// <summary>
        /// The icon number of the closed special folder
        /// </summary>
        /// <param name="pSpecialFolder"></param>
        /// <returns></returns>
        public int GetSpecialFolderIcon( Environment.SpecialFolder pSpecialFolder )
            => this.GetSpecialFolderIcon( pSpecialFolder, false );

        /// <summary>
        /// Returns the index for the system image list icon of the item which is represented by the folder given as <paramref name="pSpecialFolder"/>
        /// </summary>
        public int GetSpecialFolderIcon( ShellFolder pSpecialFolder, bool pOpened )
        {
            // The temporary id list is disposed as soon as the index has been read.
            using( var toClose = new ItemIdList( pSpecialFolder ) )
            {
                return GetIndexFromItemIdList( toClose, pOpened, this.Size );
            }
        }

        /// <summary>
        /// Returns the index for the system image list icon of the item which is represented by the folder given as <paramref name="pSpecialFolder"/>
        /// </summary>
        public int GetSpecialFolderIcon( ShellFolder pSpecialFolder ) => this.GetSpecialFolderIcon( pSpecialFolder, false );

        /// <summary>
        /// Sets the system image list to the designated ListView
        /// </summary>
        /// <param name="aListView"></param>
        public void SetSystemImageList( ListView aListView )
        {
            if( aListView == null )
            {
                throw new ArgumentNullException( "aListView" );
            }
            // The ListView wParam picks which list to replace: 1 sets the small image list, 0 sets
            // the normal (large) one. Reading Handle may throw if no system list can be got.
            var smallImageListResult = 0;
            if( this.Size == SystemImageListSize.SmallIcons )
            {
                smallImageListResult = 1;
            }
            _ = ShellApi.NativeMethods.SendMessage( aListView.Handle, LVM.LVM_SETIMAGELIST, ( IntPtr )smallImageListResult, this.Handle );
            // Mono's list view takes no LVM_SETIMAGELIST and lays its items out from its own image
            // lists: it gets one of this list's image size, so each item keeps room for its icon.
            if( ShellBrowser.IsMono )
            {
                var imageList = new ImageList { ImageSize = new Size( this.ImageWidth, this.ImageHeight ) };
                if( smallImageListResult == 1 ) aListView.SmallImageList = imageList; else aListView.LargeImageList = imageList;
            }
        }

        /// <summary>
        /// Sets the system image list to the designated treeview control.
        /// </summary>
        /// <param name="aTreeView">The treeview to set the system image list to.</param>
        public void SetSystemImageList( TreeView aTreeView )
        {
            if( aTreeView == null )
            {
                throw new ArgumentNullException( "aTreeView" );
            }
            // TVSIL_NORMAL replaces the tree's main image list, not its state image list.
            var wParam = ( IntPtr )TVSIL_NORMAL;
            _ = ShellApi.NativeMethods.SendMessage( aTreeView.Handle, TVM.TVM_SETIMAGELIST, wParam, this.Handle );
        }

        /// <summary>
        /// Gets image width of the images in the current image list.
        /// </summary>
        [Description( "The width of the images in the current image list." )]
        public int ImageWidth
        {
            get
            {
                // The size is read lazily and cached until Size changes. If the query fails, 16x16
                // is assumed for small lists and 32x32 for all others.
                if( this.width <= 0 )
                {
                    if( !ShellApi.NativeMethods.ImageList_GetIconSize( this.Handle, out this.width, out this.height ) )
                    {
                        switch( this.Size )
                        {
                            case SystemImageListSize.SmallIcons:
                                this.width = this.height = IMAGE_SIZE_16;
                                break;
                            default:
                                this.width = this.height = 32;
                                break;
                        }
                    }
                }
                return this.width;
            }
        }

        /// <summary>
        /// Gets image height of the images in the current image list.
        /// </summary>
        [Description( "The height of the images in the current image list." )]
        public int ImageHeight
        {
            get
            {
                // Reading ImageWidth fills height as a side effect.
                if( this.height <= 0 )
                {
                    var width = this.ImageWidth;
                }
                return this.height;
            }
        }

        /// <summary>
        /// Returns the icon as a bitmap.
        /// </summary>
        /// <param name="iconNumber"></param>
        /// <returns></returns>
        public Bitmap GetIconAsBitmap( int iconNumber )
        {
            // The icon is drawn at 0,0 at the list's native size, without scaling.
            Image bmpTarget = new Bitmap( this.ImageWidth, this.ImageHeight );
            using( Graphics graph = Graphics.FromImage( bmpTarget as Bitmap ) )
            {
                var hdcDest = graph.GetHdc();
                try
                {
                    ShellApi.NativeMethods.ImageList_Draw( this.Handle, iconNumber, hdcDest, 0, 0, ILD.ILD_NORMAL );
                }
                finally
                {
                    graph.ReleaseHdc( hdcDest );
                }
            }
            return bmpTarget as Bitmap;
        }

        /// <summary>
        /// Converts the icon given by <paramref name="pIconNumber"/> to a Bitmap image and resizes it to the given <paramref name="pSize"/>.
        /// </summary>
        /// <param name="pIconNumber">The number of the icon in the system image list</param>
        /// <param name="pSize">Size of the output image</param>
        /// <param name="pFrameColor">Frame color of the image</param>
        public Bitmap GetIconAsBitmap( int pIconNumber, Size pSize, Color pFrameColor )
            => this.GetIconAsBitmap( pIconNumber, pSize, pFrameColor, false );

        /// <summary>
        /// Converts the icon given by <paramref name="pIconNumber"/> to a Bitmap image and resizes it to the given <paramref name="pSize"/>.
        /// </summary>
        /// <param name="pIconNumber">The number of the icon in the system image list</param>
        /// <param name="pSize">Size of the output image</param>
        /// <param name="pFrameColor">Frame color of the image</param>
        /// <param name="p_ExtraLarge"></param>
        public Bitmap GetIconAsBitmap( int pIconNumber, Size pSize, Color pFrameColor, bool p_ExtraLarge )
        {
            var output = new Bitmap( pSize.Width, pSize.Height, PixelFormat.Format32bppRgb );
            output.MakeTransparent();
            using( Graphics graph = Graphics.FromImage( output as Bitmap ) )
            {
                IntPtr hIcon = IntPtr.Zero;
                try
                {
                    // ImageList_GetIcon makes a new icon handle. Icon.FromHandle does not take
                    // ownership of it, so the finally block must destroy it.
                    hIcon = ShellApi.NativeMethods.ImageList_GetIcon( this.Handle, pIconNumber, 0 );
                    using( var iconToProcess = Icon.FromHandle( hIcon ) )
                    {
                        graph.InterpolationMode = this.InterpolationMode;
                        if( ShellBrowser.IsVistaOrLater )
                        {
                            // icons which do not fit into the bitmap are shrunk to fill it with a margin of 2 pixels
                            var dx = iconToProcess.Width;
                            var dy = iconToProcess.Height;
                            // Example: a 32x32 icon in a 48x48 bitmap gets x = y = 8. A 256x256
                            // icon in the same bitmap is shrunk to 44x44 at 2,2.
                            var x = Convert.ToInt32( ( output.Width - dx ) / 2 );
                            var y = Convert.ToInt32( ( output.Height - dy ) / 2 );
                            if( dx >= output.Width )
                            {
                                x = 2;
                                dx = output.Width - 4;
                            }
                            if( dy >= output.Height )
                            {
                                y = 2;
                                dy = output.Height - 4;
                            }
                            var destRect = new Rectangle( x, y, dx, dy );
                            graph.DrawIcon( iconToProcess, destRect );
                        }
                        else
                        {
                            // Before Vista the icon is drawn at its own size and centred using 32
                            // or 16 pixels. A 16 icon in a 48 bitmap lands at 16,16.
                            var p_Size = Size == SystemImageListSize.LargeIcons ? 32 : IMAGE_SIZE_16;
                            var p_IconXPos = Convert.ToInt32( ( output.Width - p_Size ) / 2 );
                            var p_IconYPos = Convert.ToInt32( ( output.Height - p_Size ) / 2 );
                            graph.DrawIcon( iconToProcess, p_IconXPos, p_IconYPos );
                        }
                    }
                }
                finally
                {
                    // The handle is destroyed even if drawing fails. It is checked for zero first,
                    // so a failed ImageList_GetIcon isn't destroyed.
                    if( hIcon != IntPtr.Zero )
                    {
                        // DestroyIcon() bzw. FreeIcon() müssen immer dann aufgerufen werden, wenn der Einsatz eines solchen Icons beendet ist.
                        ShellApi.NativeMethods.DestroyIcon( hIcon );
                    }
                }
                // A frame in pFrameColor is drawn only before Vista. From Vista on, pFrameColor is
                // unused.
                if( !ShellBrowser.IsVistaOrLater )
                {
                    using( var framePen = new Pen( pFrameColor ) )
                    {
                        graph.DrawRectangle( framePen, new Rectangle( 0, 0, output.Width - 1, output.Height - 1 ) );
                    }
                }
            }
            return output as Bitmap;
        }

        public static void ReplaceIconByThumbnail( ImageList pImageList, int pImageIndex, Image pThumbnail, Image pBitmapSource )
        {
            try
            {
                if( pThumbnail == null )
                    return;

                var pi_Size = pImageList.ImageSize;
                Bitmap b_Thumbnail;

                // The old image at the index is disposed before it is replaced.
                if( pImageList.Images.Empty == false && pImageIndex < pImageList.Images.Count )
                    pImageList.Images[pImageIndex].Dispose();

                // An index past the end discards the thumbnail and leaves the list as it was.
                if( pImageIndex >= pImageList.Images.Count )
                {
                    pThumbnail.Dispose();
                    return;
                }

                // A thumbnail smaller than the list's image size in either direction is centred on
                // a transparent canvas of the full size. Example: a 64x64 thumbnail in a 96x96
                // list is drawn at 16,16.
                if( pThumbnail.Width < pi_Size.Width || pThumbnail.Height < pi_Size.Height ) // Extend small images
                {
                    b_Thumbnail = new Bitmap( pi_Size.Width, pi_Size.Height, PixelFormat.Format32bppArgb );
                    b_Thumbnail.MakeTransparent();
                    var ig_Graph = Graphics.FromImage( b_Thumbnail as Bitmap ) as IDisposable;
                    try
                    {
                        // Zentrieren
                        var li_X = ( pi_Size.Width - pThumbnail.Width ) / 2;
                        var li_Y = ( pi_Size.Height - pThumbnail.Height ) / 2;
                        ( ig_Graph as Graphics ).DrawImage( pThumbnail, li_X, li_Y );
                    }
                    finally
                    {
                        if( ig_Graph != null )
                            ( ig_Graph as Graphics ).Dispose();
                    }
                    pThumbnail = b_Thumbnail as Bitmap;
                }

                pImageList.Images[pImageIndex] = pThumbnail;
            }
            finally
            {
                // pBitmapSource is disposed on every path, including the early returns.
                if( pBitmapSource != null )
                    pBitmapSource.Dispose();
                if( pThumbnail != null )
                    pThumbnail.Dispose();
            }
        }

        /// <summary>
        /// The icons are prepared by using an Interpolationmode. You can modify which quality the icons have
        /// by setting the InterpolationMode.
        /// </summary>
        [DefaultValue( typeof( InterpolationMode ), "HighQualityBicubic" )]
        public InterpolationMode InterpolationMode
        {
            get => this.interpolationMode;
            set => this.interpolationMode = value;
        }

        /// <summary>
        /// Get the checkbox image list.
        /// </summary>
        /// <returns></returns>
        public static ImageList GetCheckboxImageList()
        {
            // The list is built once and shared by all instances. Index 0 is a blank 16x16 image,
            // and indexes 1 to 4 hold the states in the order added here, so callers depend on
            // this order.
            if( checkboxImageList == null )
            {
                checkboxImageList = new ImageList();
                checkboxImageList.Images.Add( new Bitmap( 16, 16 ) );
                checkboxImageList.Images.Add( GetCheckboxBitmap( CheckBoxState.UncheckedDisabled ) );
                checkboxImageList.Images.Add( GetCheckboxBitmap( CheckBoxState.CheckedNormal ) );
                checkboxImageList.Images.Add( GetCheckboxBitmap( CheckBoxState.UncheckedNormal ) );
                checkboxImageList.Images.Add( GetCheckboxBitmap( CheckBoxState.CheckedDisabled ) );
            }
            return checkboxImageList;
        }

        /// <summary>
        /// Gets the icon for the specified file
        /// </summary>
        /// <param name="name"></param>
        /// <param name="size"></param>
        /// <param name="linkOverlay"></param>
        /// <returns></returns>
        public static Icon GetFileIcon( string name, SystemImageListSize size, bool linkOverlay )
        {
            // The name is parsed as a Uri, so both file URIs and plain local paths are accepted. A
            // string that is not a valid URI throws UriFormatException.
            var uri = new Uri( name );
            name = uri.LocalPath;

            // create the struct for the file info
            var info = new SHFILEINFO();

            // we at least want to get icons
            var flags = SHGFI.SHGFI_ICON | SHGFI.SHGFI_USEFILEATTRIBUTES;

            // do we need the link overlays?
            if( linkOverlay )
            {
                flags |= SHGFI.SHGFI_LINKOVERLAY;
            }

            // do we want small or large icons?
            if( SystemImageListSize.SmallIcons == size )
            {
                flags |= SHGFI.SHGFI_SMALLICON;
            }

            ShellApi.NativeMethods.SHGetFileInfo( name, FileAttributes.Normal, ref info, Marshal.SizeOf( info ), flags );
            // The icon is cloned so the native handle can be destroyed right away. The returned
            // Icon belongs to the caller.
            var icon = ( Icon )Icon.FromHandle( info.hIcon ).Clone();
            ShellApi.NativeMethods.DestroyIcon( info.hIcon );
            // return the icon - it is the caller's responsibility to destroy it
            return icon;
        }

        #region Checkbox helper methods

        /// <summary>
        /// Get a checkbox bitmap.
        /// </summary>
        /// <param name="cbstate"></param>
        /// <returns></returns>
        protected static Bitmap GetCheckboxBitmap( CheckBoxState cbstate )
        {
            Image b = new Bitmap( 16, 16 );
            var gdiCheckBoxGraphics = Graphics.FromImage( b as Bitmap );
            // With visual styles, the bitmap is resized to the glyph size plus 3 pixels. Without
            // them, it stays 16x16.
            if( Application.RenderWithVisualStyles )
            {
                var checkBoxSize = CheckBoxRenderer.GetGlyphSize( gdiCheckBoxGraphics, cbstate );
                // Add a space between the check box and text
                var sizeGlyphWithMargin = checkBoxSize.Width + 3;
                b = new Bitmap( b as Bitmap, sizeGlyphWithMargin, sizeGlyphWithMargin );
                gdiCheckBoxGraphics = Graphics.FromImage( b as Bitmap );
            }
            // The checkbox is drawn at 1,1, which leaves a one-pixel margin at the top and left.
            CheckBoxRenderer.DrawCheckBox( gdiCheckBoxGraphics, new Point( 1, 1 ), cbstate );
            return b as Bitmap;
        }

        #endregion Checkbox helper methods

        private static string FILETYPE_FOLDER
        {
            get
            {
                // The folder type name is looked up once. A failure is cached as an empty string
                // and is not retried.
                if( folderTypeName != null )
                {
                    return folderTypeName;
                }
                var shinfo = new SHFILEINFO();
                // Directory attributes plus SHGFI_USEFILEATTRIBUTES give the generic folder type
                // name without any real folder.
                var hr = ShellApi.NativeMethods.SHGetFileInfo( "test", FileAttributes.Directory, ref shinfo, Marshal.SizeOf( shinfo ),
                                                               SHGFI.SHGFI_TYPENAME | SHGFI.SHGFI_USEFILEATTRIBUTES );
                if( hr.Equals( IntPtr.Zero ) )
                    return folderTypeName = string.Empty;
                return folderTypeName = shinfo.szTypeName;
            }
        }

        internal int BackgroundColor
        {
            get => this.backgroundColor;
            set => this.backgroundColor = value;
        }

        /// <summary>
        /// Handle to the image list provided by the OS.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        protected IntPtr Handle
        {
            get
            {
                // The handle is fetched once and cached. The Size setter clears it to zero, so the
                // next read fetches the list for the new size.
                if( !this.systemImageList.Equals( IntPtr.Zero ) )
                {
                    return this.systemImageList;
                }

                var ext = SHGFI.SHGFI_SYSICONINDEX | SHGFI.SHGFI_USEFILEATTRIBUTES;

                if( this.Size == SystemImageListSize.SmallIcons )
                {
                    ext |= SHGFI.SHGFI_SMALLICON;
                }

                var shfi = new SHFILEINFO();

                // if we are not running XP or greater then use SHGetFileInfo
                if( !ShellBrowser.IsXpOrLater )
                {
                    // Before XP, SHGetFileInfo with SHGFI_SYSICONINDEX returns the system image
                    // list handle itself, not a success flag. The small flag picks the small list;
                    // all other sizes get the large list.
                    this.systemImageList = ShellApi.NativeMethods.SHGetFileInfo( Environment.SystemDirectory, 0, ref shfi, Marshal.SizeOf( shfi ), ext );
                }
                else
                {
                    // SHIL_LARGE is the starting value, so OverlayIcons and any unknown size use
                    // the large list.
                    SHIL index = SHIL.SHIL_LARGE;
                    switch( this.Size )
                    {
                        case SystemImageListSize.LargeIcons:
                            index = SHIL.SHIL_LARGE;
                            break;

                        case SystemImageListSize.SmallIcons:
                            index = SHIL.SHIL_SMALL;
                            break;

                        case SystemImageListSize.ExtraLargeIcons:
                            index = SHIL.SHIL_EXTRALARGE;
                            break;

                        case SystemImageListSize.JumboIcons:
                            // SHIL_JUMBO is only asked for on Vista or later; earlier systems get
                            // the extra large list instead.
                            index = ShellBrowser.IsVistaOrLater ? SHIL.SHIL_JUMBO : SHIL.SHIL_EXTRALARGE;
                            break;

                        case SystemImageListSize.OverlayIcons:
                        default:
                            break;
                    }

                    // This is the interface id of IImageList, used both to get the COM object and
                    // to get the raw handle.
                    var iidImageList = new Guid( "46EB5926-582E-4017-9FDF-E8998DAA0950" );
                    try
                    {
                        RenneBex.Com.IImageList iml = null;
                        ShellApi.NativeMethods.SHGetImageList( ( int )index, ref iidImageList, out iml );
                        var unused = 0;
                        // A negative BackgroundColor, which is the default -1, maps to CLR_NONE,
                        // so icons are drawn without a background fill. Otherwise the value is
                        // passed as the list's background color.
                        iml.SetBkColor( this.BackgroundColor >= 0 ? ( uint )this.BackgroundColor : CLR_NONE, ref unused );
                    }
                    catch( InvalidCastException )
                    {
                    }
                    // The background color is set before this handle is taken, so the handle given
                    // to controls already uses that color.
                    ShellApi.NativeMethods.SHGetImageListHandle( ( int )index, ref iidImageList, ref this.systemImageList );
                }

                // Still no success?
                if( this.systemImageList.Equals( IntPtr.Zero ) )
                {
                    throw new ExternalException( "Could not get handle of system image list" );
                }

                return this.systemImageList;
            }
        }

        /// <summary>
        /// Sets/gets the size of used images.
        /// </summary>
        [Category( "ShellBrowser" )]
        [Description( "Decides which size the icons of the system image list should have" )]
        public SystemImageListSize Size
        {
            get => this.systemImageListSize;
            set
            {
                // Setting the same size keeps the cached handle and sizes. A new size clears them,
                // so the next read of Handle, ImageWidth or ImageHeight fetches fresh values.
                if( this.systemImageListSize == value )
                {
                    return;
                }
                this.systemImageListSize = value;
                this.systemImageList = IntPtr.Zero;
                this.width = 0;
                this.height = 0;
            }
        }
    }
}
