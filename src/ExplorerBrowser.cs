/*
 * Hosts the native shell ExplorerBrowser inside a WinForms UserControl, or on older systems and
 * non-Windows hosts builds a combo box, tree view and system list in a SplitContainer instead. All
 * settings live in the BrowserState struct and the ShellBrowser helper. Property setters and
 * FullRefresh push that state into whichever view is active. The native browser calls back through
 * the COM interfaces this class implements: navigation events, filtering in IncludeObject, pane
 * visibility and services. Keyboard input reaches it through an application message filter that is
 * registered only while a native browser exists. BeginUpdate and EndUpdate bracket work during
 * which FullRefresh and the CheckMode setter do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenneBex
{
  [Description ("This component embeds the native windows ExplorerBrowser control into a .net component.")]
  [ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.ExplorerBrowser16.gif")]
  [ToolboxItem (true)]
  public partial class ExplorerBrowser : UserControl, IServiceProvider, IExplorerBrowserEvents, Com.ICommDlgBrowser2, IExplorerPaneVisibility, IMessageFilter, IShellControl, ISupportInitializeNotification, ISupportInitialize, IShellViewProvider
  {
    #region Constants

    private const int INTERNAL_ERROR = -2147024726; // 0x800700AA
    private const int E_NOINTERFACE = -2147467262; // 0x80004002
    /// <summary>
    /// Service id matched in QueryService; requests for it are answered with this control's
    /// IExplorerPaneVisibility.
    /// </summary>
    internal const string SID_ExplorerBrowserFrame = "e07010ec-bc17-44c0-97b0-46c7c95b9edc";
    #endregion

    #region Variables
    /// <summary>
    /// Created only by the pre-Vista path; Panel1 holds the tree view and Panel2 the system list.
    /// </summary>
    private SplitContainer splitContainer;
    /// <summary>
    /// Cached view interfaces from the native browser. Each Retrieve call releases the previous
    /// object and queries a fresh one, so a returned reference is only good until the next call.
    /// </summary>
    private Com.IFolderView mIFolderView;
    private Com.IShellView mIShellView;

    /// <summary>
    /// Holds the current folder for both paths; TryNavigateToLocal, GoUp and OnNavigationComplete
    /// write its FolderIdList.
    /// </summary>
    private ShellBrowser mShellBrowser;
    /// <summary>
    /// Lazily built cache behind CheckedItems, cleared by ResetItemCollections like the other item
    /// caches.
    /// </summary>
    private SystemShellListItemCollection<BaseShellItem> mLegacyCheckedItems;
    /// <summary>
    /// Cookie returned by Advise in CreateExplorerBrowser and passed back to Unadvise in
    /// DestroyExplorerBrowser.
    /// </summary>
    private uint mControlShellViewEventCookie;

    // Size of thumbnails (when thumbnail views are used)
    private int mThumbnailSize;

    /// <summary>
    /// Subscribing to AddItem makes GetViewFlags ask the view to call IncludeObject, which raises
    /// this event for every item.
    /// </summary>
    private EventHandler<AddBaseItemEventArgs> mAddItemEvent;
    private EventHandler mBeforeFullRefreshEvent;
    private EventHandler mPathChangedEvent;
    private EventHandler mViewChangedEvent;
    private EventHandler mNavigationCompleteEvent;
    /// <summary>
    /// Column caches for the visible and the full column sets. They are cleared after each
    /// navigation and on destroy, because they describe the previous view.
    /// </summary>
    private ShellViewColumns mColumns;
    private ShellViewColumns mAllColumns;
    private EventHandler mInitializedEvent;

    // the main browser object
    private BrowserState mShellListData;
    #endregion // Variables

    #region Properties

    /// <summary>
    /// Mutable struct kept in a field and always accessed through that field, so member writes land
    /// in place. Copying it to a local would detach later writes from the control.
    /// </summary>
    private struct BrowserState
    {
      /// <summary>
      /// Host window of the native browser, filled lazily by mControlSite and zeroed on destroy.
      /// </summary>
      internal IntPtr hWnd;
      internal IExplorerBrowser mIExplorerBrowser;
      /// <summary>
      /// Child window handles found by class name and cached. They are zeroed on destroy; the
      /// list-view handle is also zeroed after each navigation, because the view window is
      /// recreated per folder.
      /// </summary>
      internal IntPtr hWndTreeView;
      internal IntPtr hWndListView;
      /// <summary>
      /// Set by EndInit; ReadViewMode, UpdateViewMode and filter-triggered refreshes do nothing
      /// until it is true.
      /// </summary>
      internal bool mInitialized;
      /// <summary>
      /// Property bag name handed to SetPropertyBag, set to the full type name in the constructor.
      /// </summary>
      internal string mPropertyBag;
      /// <summary>
      /// Folder view mode and flags, passed by ref to Initialize and SetFolderSettings; the View,
      /// CheckMode, ShowHeader and ViewFolderFlags properties all edit this copy.
      /// </summary>
      internal Com.FolderSettings mFolderSettings;
      internal ExplorerPane mVisiblePanes;
      internal ShellItemFilter mContentFilter;

      /// <summary>
      /// Child controls. The combo box exists on both paths; the tree view and system list exist
      /// only on the pre-Vista path, and mShellList being non-null is how the rest of the class
      /// tells the two paths apart.
      /// </summary>
      internal ShellComboBox mComboBox;
      internal ShellTreeView mTreeView;
      internal ShellSystemList mShellList;
      internal ShellControlConnector mConnector;

      /// <summary>
      /// Lazily built item collections, set to null whenever the view reports a change so that the
      /// next read queries the view again.
      /// </summary>
      internal SystemShellListItemCollection<BaseShellItem> mItems;
      internal SystemShellListItemCollection<BaseShellItem> mSelectedItems;

      internal EventHandler mSelectionChangedEvent;
      internal EventHandler mNavigationFailedEvent;
      internal EventHandler<InvokeCommandEventArgs> mInvokeCommandEvent;

      /// <summary>
      /// Nesting counter changed by BeginUpdate and EndUpdate; while above zero, FullRefresh and
      /// the CheckMode setter return at once.
      /// </summary>
      internal int mUpdateCount;
    }

    /// <summary>
    /// Asks the native browser for its window through IOleWindow the first time and caches it in
    /// hWnd. Returns zero while no native browser exists.
    /// </summary>
    internal IntPtr mControlSite
    {
      get
      {
        if( mShellListData.hWnd == IntPtr.Zero && mShellListData.mIExplorerBrowser != null )
          ( (Com.IOleWindow)mShellListData.mIExplorerBrowser ).GetWindow( out mShellListData.hWnd );

        return mShellListData.hWnd;
      }
    }

    internal IntPtr mTreeViewNativeWindow
    {
      get
      {
        if( mShellListData.hWndTreeView == IntPtr.Zero )
        {
          if( mControlSite == IntPtr.Zero )
            return IntPtr.Zero;

          // Reading mControlSite above fills hWnd, so the search runs under the browser's host
          // window; a zero result is not cached and the search repeats on the next read.
          mShellListData.hWndTreeView = ShellApi.FindChildWindow
          (
            mShellListData.hWnd ,
            IntPtr.Zero ,
            "SysTreeView32" ,
            String.Empty
          );
        }

        return mShellListData.hWndTreeView;
      }
    }

    /// <summary>
    /// Finds the list window in two steps: first the view window under the host, then its inner
    /// DirectUIHWND child, which is the window that takes focus.
    /// </summary>
    internal IntPtr mListViewNativeWindow
    {
      get
      {
        if( mShellListData.hWndListView == IntPtr.Zero )
        {
          if( mControlSite == IntPtr.Zero )
            return IntPtr.Zero;

          mShellListData.hWndListView = ShellApi.FindChildWindow
          (
            mShellListData.hWnd ,
            IntPtr.Zero ,
            "SHELLDLL_DefView" ,
            String.Empty
          );

          mShellListData.hWndListView = ShellApi.FindChildWindow
          (
            mShellListData.hWndListView ,
            IntPtr.Zero ,
            "DirectUIHWND" ,
            String.Empty
          );
        }

        return mShellListData.hWndListView;
      }
    }
    #endregion // Properties

    // Windows' native ExplorerBrowser exists only on Windows; elsewhere OSVersion is the host's own
    // (under Mono on Linux the kernel version), so the pre-Vista stand-in is used there.
    private static bool IsPreVista() => !ShellBrowser.IsVistaOrLater || Environment.OSVersion.Platform != PlatformID.Win32NT;

    #region ctor
    /// <summary>
    /// Defaults: Drives folder, Auto view mode, navigation and address panes, 96-pixel thumbnails,
    /// and NoHeaderInAllViews set, so ShowHeader starts as Auto.
    /// </summary>
    public ExplorerBrowser()
    {
      this.mShellListData = new BrowserState();
      this.mShellListData.mPropertyBag = typeof( ExplorerBrowser ).FullName;

      this.mShellBrowser = new ShellBrowser();
      this.mShellListData.mFolderSettings = new Com.FolderSettings();
      ExplorerPane visiblePanes = ExplorerPane.Navigation | ExplorerPane.AddressBar;
      this.mShellListData.mVisiblePanes = visiblePanes;
      object obj = new ShellItemFilter();
      this.mShellListData.mContentFilter = obj as ShellItemFilter;
      this.mThumbnailSize = 96;
      this.mShellBrowser.SpecialFolder = ShellFolder.Drives;

      this.mShellListData.mFolderSettings.ViewMode = Com.FolderViewMode.Auto;
      this.mShellListData.mFolderSettings.FolderFlags |= FolderFlags.NoHeaderInAllViews;

      // Only the filter created here is subscribed; a filter assigned later through ContentFilter
      // is not hooked to this handler.
      this.mShellListData.mContentFilter.FilterChanged += OnContentFilterChanged;
    }
    #endregion // ctor

    #region Overrides

    /// <summary>
    /// Custom tab order for the native path: from the combo box forward to the tree (or to the list
    /// when there is no tree), from the tree forward to the list and backward to the combo box.
    /// Every other case falls back to the standard WinForms processing.
    /// </summary>
    protected override bool ProcessTabKey( bool forward )
    {
      if( mShellListData.mIExplorerBrowser == null )
        return base.ProcessTabKey( forward );

      IntPtr Focus = IntPtr.Zero;
      IntPtr FocusBackup = ShellApi.NativeMethods.GetFocus();

      // ContainsFocus without Focused means an inner edit of the combo box holds focus rather than
      // the combo control itself.
      if( mShellListData.mComboBox != null
      && mShellListData.mComboBox.ContainsFocus
      && !mShellListData.mComboBox.Focused )
      {
        if( !forward )
          return base.ProcessTabKey( forward );

        if( mTreeViewNativeWindow != IntPtr.Zero )
          Focus = mShellListData.hWndTreeView;
        else
          Focus = mListViewNativeWindow;
      }
      else if( mTreeViewNativeWindow != IntPtr.Zero )
      {
        // Only a tree that currently holds focus is handled here; focus elsewhere, such as in the
        // list, uses the default processing.
        if( FocusBackup != mShellListData.hWndTreeView )
          return base.ProcessTabKey( forward );

        if( forward )
          Focus = mListViewNativeWindow;
        else
          Focus = mShellListData.mComboBox.Handle;
      }

      if( Focus == IntPtr.Zero )
        return base.ProcessTabKey( forward );

      // The combo box is a managed control, so it gets focus through SelectNextControl; native
      // child windows get it through SetFocus.
      if( Focus == mShellListData.mComboBox.Handle )
        mShellListData.mComboBox.SelectNextControl( mShellListData.mComboBox , true , true , true , true );
      else
        ShellApi.NativeMethods.SetFocus( Focus );

      return true;
    }

    /// <summary>
    /// Filter changes before EndInit are ignored, because the settings are then still being loaded
    /// and a refresh would be wasted.
    /// </summary>
    void OnContentFilterChanged( object sender , EventArgs e )
    {
      if( mShellListData.mInitialized == true )
        FullRefresh();
    }

    /// <summary>
    /// Builds the visible parts once the handle exists. Nothing is built in the designer, where
    /// OnPaint draws a placeholder instead.
    /// </summary>
    protected override void OnCreateControl()
    {
      base.OnCreateControl();

      if( DesigningModeEx )
        return;

      // Gives the filter the ShellBrowser before any items are listed, so filtering can use the
      // current folder context.
      UpdateContentFilter();

      OnBeforeFullRefresh();

      mShellListData.mComboBox = new ShellComboBox();
      mShellListData.mComboBox.Parent = this;
      this.Controls.Add( mShellListData.mComboBox );
      mShellListData.mComboBox.Dock = DockStyle.Top;

      // Fallback path: the managed controls take over the settings kept on this control, and their
      // events are routed to this control's own events.
      if( IsPreVista() )
      {
        // create splitcontainer
        splitContainer = new SplitContainer();
        splitContainer.Dock = DockStyle.Fill;
        mShellListData.mTreeView = new ShellTreeView();
        splitContainer.Panel1.Controls.Add( mShellListData.mTreeView );
        mShellListData.mTreeView.Dock = DockStyle.Fill;
        mShellListData.mTreeView.RootedAt = ShellFolder.Desktop;
        mShellListData.mShellList = new ShellSystemList();
        splitContainer.Panel2.Controls.Add( mShellListData.mShellList );
        mShellListData.mShellList.Dock = DockStyle.Fill;
        mShellListData.mShellList.ViewFolderFlags =
                FolderFlags.AutoArrange
                | FolderFlags.NoClientEdge
                | FolderFlags.NoHeaderInAllViews
                | FolderFlags.ExtendedTiles;

        mShellListData.mShellList.SelectionChanged += OnSelectionChanged;
        mShellListData.mShellList.PathChanged += OnPathChanged;
        mShellListData.mShellList.DefaultAction += OnDefaultAction;
        mShellListData.mShellList.ViewChanged += OnViewChanged;
        mShellListData.mShellList.ContentFilter = ContentFilter;

        mShellListData.mShellList.View = View;
        mShellListData.mShellList.ThumbnailSize = ThumbnailSize;

        // Path is assigned before SpecialFolder, so when both are set the special folder is the
        // one that ends up in the list.
        mShellListData.mShellList.Path = Path;
        mShellListData.mShellList.SpecialFolder = SpecialFolder;

        Controls.Add( splitContainer );
        splitContainer.BringToFront();
      }
      else
      {
        // BeginUpdate keeps the property setters below from calling FullRefresh and from
        // re-entering the CheckMode setter while the browser is still being set up.
        BeginUpdate();
        try
        {
          CreateExplorerBrowser();
          // Navigation can report back through OnNavigationComplete, which reads the view mode and
          // icon size from the native view. Saving and restoring them keeps the values configured
          // on this control, and the View setter then pushes them to the native view.
          Com.FolderViewMode viewModeOld = View;
          int thumbnailSizeOld = mThumbnailSize;
          NavigateToFolder();
          mThumbnailSize = thumbnailSizeOld;
          View = viewModeOld;
          ViewFolderFlags = mShellListData.mFolderSettings.FolderFlags;
          // Checkboxes appear only after the shell view is refreshed with the check flags in
          // place.
          if( CheckMode == CheckMode.Checkboxes )
            RefreshView_native();
        }
        finally
        {
          EndUpdate();
        }
      }

      // Ensures a connector always exists after creation; the setter registers this control and
      // reports its current folder.
      ShellControlConnector = mShellListData.mConnector ?? new ShellControlConnector();
      // Runs after the browser exists, so ResizeExplorerBrowser can place it below a visible combo
      // box.
      SetupPanes();
    }

    /// <summary>
    /// Mirrors a view change made in the system list into this control's settings, which also
    /// raises ViewChanged.
    /// </summary>
    private void OnViewChanged( object sender , EventArgs e ) =>
      View = mShellListData.mShellList.View;

    private void OnDefaultAction( object sender , InvokeCommandEventArgs e ) =>
      OnInvokeCommand( e );

    /// <summary>
    /// Any path change makes the cached item lists stale, so they are dropped before the events are
    /// raised.
    /// </summary>
    private void OnPathChanged( object sender , EventArgs e )
    {
      ResetItemCollections();
      OnPathChanged();
      OnNavigationComplete();
    }

    private void OnSelectionChanged( object sender , EventArgs e )
    {
      ResetItemCollections();
      OnSelectionChanged();
    }

    #region OnHandleDestroyed;Dispose

    /// <summary>
    /// The native browser is bound to this window handle, so it is torn down with the handle;
    /// FullRefresh recreates it when needed.
    /// </summary>
    protected override void OnHandleDestroyed( EventArgs e )
    {
      DestroyExplorerBrowser();
      base.OnHandleDestroyed( e );
    }

    protected override void Dispose( bool disposing ) =>
      base.Dispose( disposing );
    #endregion // OnHandleDestroyed;Dispose

    #endregion // Overrides

    #region DesigingMode

    /// <summary>
    /// True in the designer, at design-time licensing, or when the current process name contains
    /// "devenv". The process check catches hosting cases in which DesignMode is still false.
    /// </summary>
    [Browsable (false)]
    [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
    internal bool DesigningModeEx
    {
      get
      {
        if( DesignMode
        || LicenseManager.UsageMode == LicenseUsageMode.Designtime )
          return true;

        using( Process process = Process.GetCurrentProcess() )
          return process.ProcessName.ToLowerInvariant().Contains( "devenv" );
      }
    }
    #endregion //DesigningMode

    #region Properties

    [Category ("ShellBrowser")]
    [Description ("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
    [DesignerSerializationVisibility (DesignerSerializationVisibility.Visible)]
    [DefaultValue (null)]
    public ShellControlConnector ShellControlConnector
    {
      get => mShellListData.mConnector;
      // Moves registration from the old connector to the new one and passes the connector on to
      // the child controls. Even when the value is unchanged, the current folder is still reported
      // to the connector.
      set
      {
        if( value != mShellListData.mConnector )
        {
          if( mShellListData.mConnector != null )
            mShellListData.mConnector.DeregisterShellControl( this );

          mShellListData.mConnector = value;

          if( mShellListData.mConnector != null )
            mShellListData.mConnector.RegisterShellControl( this );

          if( mShellListData.mComboBox != null )
            mShellListData.mComboBox.ShellControlConnector = value;

          if( mShellListData.mTreeView != null )
            mShellListData.mTreeView.ShellControlConnector = value;

          if( mShellListData.mShellList != null )
            mShellListData.mShellList.ShellControlConnector = value;
        }

        if( mShellListData.mConnector != null )
          mShellListData.mConnector.PathChanged( this , mShellBrowser.FolderIdList );
      }
    }


    [Category ("ShellBrowser")]
    [Description ("Get or set the ItemIdList of the folder the component currently displays respectively the folder the component shall display.")]
    [Browsable (false)]
    [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
    [EditorBrowsable (EditorBrowsableState.Always)]
    public ItemIdList FolderIdList
    {
      get => mShellBrowser.FolderIdList;
      // TryNavigateToLocal returns false for null, invalid or unchanged lists; only a real change
      // navigates the view and informs the connector.
      set
      {
        try
        {
          if( this.TryNavigateToLocal(value) )
          {
            this.NavigateToFolder();
            this.ConnectorPathChanged();
          }
        }
        catch(Exception ex)
        {
          // Argument and missing-directory errors count as a failed navigation and raise
          // NavigationFailed; any other exception reaches the caller.
          if((ex is ArgumentException == false) && (ex is System.IO.DirectoryNotFoundException == false))
            throw;

          OnNavigationFailed();
        }
      }
    }

    [Description ("This property allows you to get or set path of the folder, that should be displayed.")]
    [Category ("ShellBrowser")]
    public string Path
    {
      // Returns the file-system path when one exists, otherwise the display path of the id list,
      // such as for virtual folders.
      get
      {
        return String.IsNullOrEmpty( mShellBrowser.Folder ) ?
          mShellBrowser.FolderIdList.DisplayPath :
          mShellBrowser.Folder;
      }
      set
      {
        // Parse may return something other than an ItemIdList; that case and an invalid list
        // report an error and leave the folder unchanged.
        object result = ItemIdList.Parse(value);
        if( result is ItemIdList == false
        || (result as ItemIdList).IsInvalid )
        {
          ShellBrowser.Error(
          ShellApi.GetErrorMessageText( 3 ) + " (" + value + ")",
          ShowErrorMessages , null );

          return;
        }

        FolderIdList = result as ItemIdList;
      }
    }

    [Description ("If set to true the component will show a MessageBox if an error occured otherwise the errors will only be logged to the Debug output.")]
    [DefaultValue (false)]
    [Category ("Appearance")]
    public bool ShowErrorMessages
    {
      get
      {
        return this.mShellBrowser.ShowErrorMessages;
      }
      set
      {
        if(this.mShellBrowser.ShowErrorMessages != value) 
        {
          this.mShellBrowser.ShowErrorMessages = value;
        }
      }
    }

    [Category ("ShellBrowser")]
    [DefaultValue (ShellFolder.Drives)]
    [Description ("SpecialFolder allows you to set or get the type of the currently listed folder.")]
    public ShellFolder SpecialFolder
    {
      get
      {
        return mShellBrowser.SpecialFolder;
      }
      // Invalid, Unknown and FileSystemFolder are ignored and leave the folder unchanged; any
      // other value builds an id list and navigates through FolderIdList.
      set
      {
        if(value == ShellFolder.Invalid)
          return;

        if(value == ShellFolder.Unknown)
          return;

        if(value == ShellFolder.FileSystemFolder)
          return;

        FolderIdList = new ItemIdList(value);
      }
    }

    [Description ("This property allows to set the different view modes of the ExplorerBrowser control. In comparison to the ShellListView the ExplorerBrowser provides a greater variety of possibilities.")]
    [Category ("ShellBrowser")]
    [DefaultValue (Com.FolderViewMode.Auto)]
    public Com.FolderViewMode View
    {
      get => mShellListData.mFolderSettings.ViewMode;
      set
      {
        // Content mode is accepted only on Windows 7 or later; on older systems the request is
        // silently dropped.
        if( value == Com.FolderViewMode.Content
        && ShellBrowser.IsWindows7OrLater == false )
          return;

        mShellListData.mFolderSettings.ViewMode = value;
        // Passing -1 makes UpdateViewMode derive the icon size from the new mode.
        UpdateViewMode( -1 );

        // Checkboxes do not work in SmallIcon mode, so switching to SmallIcon downgrades the check
        // mode to AutoSelect.
        if( CheckMode == CheckMode.Checkboxes
        && value == Com.FolderViewMode.SmallIcon )
          CheckMode = CheckMode.AutoSelect;

        OnViewChanged();
      }
    }

    [Category ("ShellBrowser")]
    [Description ("Gets or sets the size of the icons that is applied when ViewMode is set to FolderViewMode.Thumbnail")]
    public int ThumbnailSize
    {
      get
      {
        return mThumbnailSize;
      }
      set
      {
        // The size is always stored but reaches the native view only in Thumbnail mode; otherwise
        // it waits for a later switch to Thumbnail.
        mThumbnailSize = value;
        if (View == Com.FolderViewMode.Thumbnail)
          UpdateViewMode( -1 );
      }
    }

    [Category ("ShellBrowser")]
    [Description ("Gets or sets the panes that are/should be visible.")]
    public ExplorerPane VisiblePanes
    {
      get
      {
        return mShellListData.mVisiblePanes;
      }
      set
      {
        // SetupPanes updates the managed parts. FullRefresh recreates the native browser, which
        // then queries GetPaneState again for the new panes.
        mShellListData.mVisiblePanes = value;
        SetupPanes();

        if(mShellListData.mIExplorerBrowser != null)
          this.FullRefresh();
      }
    }

    [Category ("ShellBrowser")]
    [Description ("Get or set the FolderFlags that specify how the ListView displays its content.")]
    public FolderFlags ViewFolderFlags
    {
      get
      {
        return mShellListData.mFolderSettings.FolderFlags;
      }
      set
      {
        // With a native browser the whole settings struct is reapplied and the view mode
        // re-pushed; on the fallback path only the flags go to the system list.
        mShellListData.mFolderSettings.FolderFlags = value;

        if(mShellListData.mIExplorerBrowser != null) 
        {
          mShellListData.mIExplorerBrowser.SetFolderSettings(ref mShellListData.mFolderSettings);
          UpdateViewMode( -1 );
          return;
        }

        if( mShellListData.mShellList != null )
          mShellListData.mShellList.ViewFolderFlags = value;
      }
    }

    /// <summary>
    /// Refreshes the current shell view, which makes check-box flag changes visible; does nothing
    /// when no view is available.
    /// </summary>
    internal void RefreshView_native()
    {
      if(this.RetrieveIShellViewComObject() != null)
        this.RetrieveIShellViewComObject().Refresh();
    }

    [Browsable (false)]
    [Description (" Gets or sets a value indicating whether the control displays checkboxes")]
    [Category ("ShellBrowser")]
    public bool AutoCheckSelect
    {
      // True only when CheckSelect is set, which the CheckMode getter reports as Checkboxes.
      get => (mShellListData.mFolderSettings.FolderFlags & FolderFlags.CheckSelect) == FolderFlags.CheckSelect;
      set => CheckMode = value ? CheckMode.AutoSelect : CheckMode.None;
    }

    [Description ("Gets or sets a value defining the current CheckMode. Note: FolderViewMode.SmallIcon and CheckMode.Checkboxes do not work correctly, so in this ViewMode the value will be changed to AutoSelect.")]
    [Category ("ShellBrowser")]
    public CheckMode CheckMode
    {
      // The system list reports its own mode. Otherwise CheckSelect wins over AutoCheckSelect,
      // because Checkboxes sets both flags.
      get
      {
        if( mShellListData.mShellList != null )
          return mShellListData.mShellList.CheckMode;

        if( ( mShellListData.mFolderSettings.FolderFlags & FolderFlags.CheckSelect )
        == FolderFlags.CheckSelect )
          return CheckMode.Checkboxes;

        if( ( mShellListData.mFolderSettings.FolderFlags & FolderFlags.AutoCheckSelect )
        == FolderFlags.AutoCheckSelect )
          return CheckMode.AutoSelect;

        return CheckMode.None;
      }
      set
      {
        // Ignored during BeginUpdate/EndUpdate, including the CheckMode = CheckMode call in
        // OnNavigationComplete when it runs inside an update.
        if( mShellListData.mUpdateCount > 0 )
          return;

        if( mShellListData.mShellList != null )
        {
          mShellListData.mShellList.CheckMode = value;
          return;
        }

        // Same SmallIcon downgrade as in the View setter, applied before the flags are computed.
        if( View == Com.FolderViewMode.SmallIcon
        && value == CheckMode.Checkboxes )
          value = CheckMode.AutoSelect;

        CheckMode
        oldcheckmode = CheckMode;

        switch( value )
        {
          case CheckMode.None:
            mShellListData.mFolderSettings.FolderFlags &=
              ~FolderFlags.CheckSelect;

            mShellListData.mFolderSettings.FolderFlags &=
              ~FolderFlags.AutoCheckSelect;
            break;

          case CheckMode.AutoSelect:

            mShellListData.mFolderSettings.FolderFlags &= ~FolderFlags.CheckSelect;

            mShellListData.mFolderSettings.FolderFlags |= FolderFlags.AutoCheckSelect;
            break;

          case CheckMode.Checkboxes:
            mShellListData.mFolderSettings.FolderFlags |= FolderFlags.CheckSelect;
            mShellListData.mFolderSettings.FolderFlags |= FolderFlags.AutoCheckSelect;
            break;
        }

        // Turning check boxes on or off needs a recreated browser. Example: AutoSelect to
        // Checkboxes triggers FullRefresh, while None to AutoSelect only reapplies the flags
        // through ViewFolderFlags.
        if( value != oldcheckmode
        && ( value == CheckMode.Checkboxes
        || oldcheckmode == CheckMode.Checkboxes ) )
        {
          FullRefresh();
          return;
        }

        ViewFolderFlags = mShellListData.mFolderSettings.FolderFlags;
      }
    }

    [Description ("Gets or sets a value indicating if column headers should be shown.")]
    [DefaultValue (ExplorerShowHeader.Auto)]
    [Category ("ShellBrowser")]
    public ExplorerShowHeader ShowHeader
    {
      // NoColumnHeader maps to Never; otherwise NoHeaderInAllViews maps to Auto; with neither flag
      // set the result is Always.
      get
      {
        ExplorerShowHeader ret = ExplorerShowHeader.Always;

        if( ( mShellListData.mFolderSettings.FolderFlags & FolderFlags.NoColumnHeader )
        == FolderFlags.NoColumnHeader )
          return ExplorerShowHeader.Never;

        if( ( mShellListData.mFolderSettings.FolderFlags & FolderFlags.NoHeaderInAllViews )
        == FolderFlags.NoHeaderInAllViews )
          return ExplorerShowHeader.Auto;

        return ret;
      }
      set
      {
        // These locals hold whether each suppressing flag is currently set; the names do not match
        // that meaning.
        bool ColumnHeader = (
        mShellListData.mFolderSettings.FolderFlags & FolderFlags.NoColumnHeader )
        == FolderFlags.NoColumnHeader;

        bool HeaderInAllViews = (
          mShellListData.mFolderSettings.FolderFlags & FolderFlags.NoHeaderInAllViews )
          == FolderFlags.NoHeaderInAllViews;

        // Each case rewrites both flags and recreates the browser only when the current pair
        // differs from the target. Example: Auto to Always clears NoHeaderInAllViews and
        // refreshes, while Always to Always does nothing.
        switch( value )
        {
          case ExplorerShowHeader.Always:
            if( ColumnHeader || HeaderInAllViews ) 
            {
              mShellListData.mFolderSettings.FolderFlags &= ~FolderFlags.NoColumnHeader;
              mShellListData.mFolderSettings.FolderFlags &= ~FolderFlags.NoHeaderInAllViews;
              FullRefresh();
            }
            break;
          case ExplorerShowHeader.Never:
            if( !ColumnHeader || HeaderInAllViews ) 
            {
              mShellListData.mFolderSettings.FolderFlags |= FolderFlags.NoColumnHeader;
              mShellListData.mFolderSettings.FolderFlags &= ~FolderFlags.NoHeaderInAllViews;
              FullRefresh();
            }
            break;
          case ExplorerShowHeader.Auto:
            if( ColumnHeader || !HeaderInAllViews )
            {
              mShellListData.mFolderSettings.FolderFlags &= ~FolderFlags.NoColumnHeader;
              mShellListData.mFolderSettings.FolderFlags |= FolderFlags.NoHeaderInAllViews;
              FullRefresh();
            }
            break;
        }
      }
    }

    [Category ("ShellBrowser")]
    [DesignerSerializationVisibility (DesignerSerializationVisibility.Content)]
    [Description ("A ShellItemFilter specifiying filter criteria for the control.")]
    public ShellItemFilter ContentFilter
    {
      get
      {
        return mShellListData.mContentFilter;
      }
      set
      {
        // The previous filter stays subscribed to OnContentFilterChanged and the new one is not
        // subscribed, so its changes do not trigger a refresh here.
        mShellListData.mContentFilter = value as ShellItemFilter;

        if( mShellListData.mShellList != null )
          mShellListData.mShellList.ContentFilter = value;
      }
    }

    [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
    [Description ("Collection of items contained in the ExplorerBrowser.")]
    [EditorBrowsable (EditorBrowsableState.Always)]
    [Browsable (false)]
    public SystemShellListItemCollection<BaseShellItem> Items
    {
      get
      {
        // Built on first read in view order and kept until ResetItemCollections or destroy clears
        // it.
        if( mShellListData.mItems == null )
          mShellListData.mItems =
             GetShellListItemCollection( RetrieveIFolderViewComObject() ,
            Com.SVGIO.SVGIO_FLAG_VIEWORDER | Com.SVGIO.SVGIO_ALLVIEW );

        return mShellListData.mItems;
      }
    }

    [Description ("Collection of items that are selected in the ExplorerBrowser.")]
    [Browsable (false)]
    [EditorBrowsable (EditorBrowsableState.Always)]
    [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
    public SystemShellListItemCollection<BaseShellItem> SelectedItems
    {
      get
      {
        if( mShellListData.mSelectedItems == null )
          mShellListData.mSelectedItems = GetShellListItemCollection( RetrieveIFolderViewComObject() , Com.SVGIO.SVGIO_SELECTION );

        return mShellListData.mSelectedItems;
      }
    }

    [Browsable (false)]
    [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
    [EditorBrowsable (EditorBrowsableState.Always)]
    [Description ("Gets or sets the selected item identifier list. A previous selection is removed.")]
    public ItemIdList SelectedItemIdList
    {
      get
      {
        // Returns the first selected item's absolute id list, or null when nothing is selected.
        SystemShellListItemCollection<BaseShellItem> x =
          this.SelectedItems;

        if( x.Count < 1 )
          return null;

        return x[0].AbsoluteItemIdList;
      }        
    }

    [Browsable (false)]
    [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
    [EditorBrowsable( EditorBrowsableState.Never )]
    [Description ("Gets the checked items. Same as selected items.")]
    public SystemShellListItemCollection<BaseShellItem> CheckedItems
    {
      get
      {
        if( mLegacyCheckedItems == null )
          mLegacyCheckedItems = GetShellListItemCollection( RetrieveIFolderViewComObject() , Com.SVGIO.SVGIO_CHECKED );

        return mLegacyCheckedItems;
      }
    }
    #endregion

    #region Events

    [Category("ShellBrowser")]
    [Description ("This event occurs if a ListItem is to be added to the list. If the CanAdd property of the event args is set to false in an event handler, the item will not be added to the listview.")]
    public event EventHandler<AddBaseItemEventArgs> AddItem
    {
      // Synchronized accessors lock on this instance while changing the handler list.
      [MethodImpl (MethodImplOptions.Synchronized)]
      add { mAddItemEvent += value; }
      [MethodImpl (MethodImplOptions.Synchronized)]
      remove { mAddItemEvent -= value; }
    }

    [Category("ShellBrowser")]
    [Description ("This event occurs, if a selection changed in the listview")]
    public event EventHandler SelectionChanged
    {
      // These three events store their handlers inside BrowserState, unlike the other events,
      // which use plain fields.
      [MethodImpl (MethodImplOptions.Synchronized)]
      add { mShellListData.mSelectionChangedEvent = (EventHandler)Delegate.Combine(mShellListData.mSelectionChangedEvent, value); }
      [MethodImpl (MethodImplOptions.Synchronized)]
      remove { mShellListData.mSelectionChangedEvent = (EventHandler)Delegate.Remove(mShellListData.mSelectionChangedEvent, value); }
    }

    #region mBeforeFullRefreshEvent
    [Description ("This event occurs right before the FullRefresh method is called.")]
    [Category ("ShellBrowser")]
    public event EventHandler BeforeFullRefresh
    {
      [MethodImpl (MethodImplOptions.Synchronized)]
      add { mBeforeFullRefreshEvent += value; }
      [MethodImpl (MethodImplOptions.Synchronized)]
      remove { mBeforeFullRefreshEvent -= value; }
    }
    #endregion

    [Category ("ShellBrowser")]
    [Description ("This event occurs if the path changed that the control displays.")]
    public event EventHandler PathChanged
    {
      [MethodImpl (MethodImplOptions.Synchronized)]
      add { mPathChangedEvent += value; }
      [MethodImpl (MethodImplOptions.Synchronized)]
      remove { mPathChangedEvent -= value; }
    }

    [Description ("This event happens on view changes of the control.")]
    [Category ("ShellBrowser")]
    public event EventHandler ViewChanged
    {
      [MethodImpl (MethodImplOptions.Synchronized)]
      add { mViewChangedEvent += value; }
      [MethodImpl (MethodImplOptions.Synchronized)]
      remove { mViewChangedEvent -= value; }
    }

    [Category ("ShellBrowser")]
    [Description ("Occurs when navigating to a folder has been completed successfully.")]
    public event EventHandler NavigationComplete
    {
      [MethodImpl (MethodImplOptions.Synchronized)]
      add { mNavigationCompleteEvent += value; }
      [MethodImpl (MethodImplOptions.Synchronized)]
      remove { mNavigationCompleteEvent -= value; }
    }

    [Category ("ShellBrowser")]
    [Description ("Occurs when navigating to a folder has failed.")]
    public event EventHandler NavigationFailed
    {
      [MethodImpl (MethodImplOptions.Synchronized)]
      add { mShellListData.mNavigationFailedEvent = (EventHandler)Delegate.Combine(mShellListData.mNavigationFailedEvent, value); }
      [MethodImpl (MethodImplOptions.Synchronized)]
      remove { mShellListData.mNavigationFailedEvent = (EventHandler)Delegate.Remove(mShellListData.mNavigationFailedEvent, value); }
    }

    #region DefaultAction
    [Category ("ShellBrowser")]
    [Description ("This event occurs when the user triggers the default command, e.g. double clicked on an item.")]
    public event EventHandler<InvokeCommandEventArgs> DefaultAction
    {
      [MethodImpl (MethodImplOptions.Synchronized)]
      add { mShellListData.mInvokeCommandEvent = (EventHandler<InvokeCommandEventArgs>)Delegate.Combine(mShellListData.mInvokeCommandEvent, value); }
      [MethodImpl (MethodImplOptions.Synchronized)]
      remove { mShellListData.mInvokeCommandEvent = (EventHandler<InvokeCommandEventArgs>)Delegate.Remove(mShellListData.mInvokeCommandEvent, value); }
    }
    #endregion
    #endregion

    #region Methods

    #region internal Methods
    /// <summary>
    /// Returns default settings when no shell view is available; otherwise the view fills them with
    /// its current state.
    /// </summary>
    internal Com.FolderSettings GetFolderSettings_native()
    {
      Com.FolderSettings s = new Com.FolderSettings();

      Com.IShellView sv = this.RetrieveIShellViewComObject();

      if (sv != null)
        sv.GetCurrentInfo(ref s);

      return s;
    }

    /// <summary>
    /// Interlocked keeps the counter consistent across threads. Every BeginUpdate must be paired
    /// with an EndUpdate, or FullRefresh and CheckMode stay disabled.
    /// </summary>
    public void BeginUpdate() =>
      System.Threading.Interlocked.Increment( ref mShellListData.mUpdateCount );

    public void EndUpdate() =>
      System.Threading.Interlocked.Decrement( ref mShellListData.mUpdateCount );

    /// <summary>
    /// Copies the native view state back into this control. Without viewChanged, an Auto view mode
    /// stays Auto, so automatic mode choice survives a navigation.
    /// </summary>
    private void ReadViewMode( bool viewChanged )
    {
      if( IsInitialized == false )
        return;

      int iconSize = -1;
      int viewModeInt = 0;

      Com.IFolderView2 folderView2 = RetrieveIFolderViewComObject() as Com.IFolderView2;
      if( folderView2 == null )
        return;

      if( ShellApi.Succeeded( folderView2.GetViewModeAndIconSize(
        out viewModeInt , out iconSize ) ) == false )
        return;

      if( viewChanged == true
      || mShellListData.mFolderSettings.ViewMode != Com.FolderViewMode.Auto )
      {
        Com.FolderViewMode viewMode = (Com.FolderViewMode)viewModeInt;

        // The native Icon mode covers several sizes. Example: 16 becomes SmallIcon, 48 becomes
        // Icon, and 96 becomes Thumbnail; when the control is already in Thumbnail it stays
        // Thumbnail whatever the size.
        if( viewMode == Com.FolderViewMode.Icon )
        {
          if( View == Com.FolderViewMode.Thumbnail )
            viewMode = Com.FolderViewMode.Thumbnail;
          else if( iconSize == 16 )
            viewMode = Com.FolderViewMode.SmallIcon;
          else if( iconSize == 48 )
            viewMode = Com.FolderViewMode.Icon;
          else
            viewMode = Com.FolderViewMode.Thumbnail;
        }

        mShellListData.mFolderSettings.ViewMode = viewMode;
      }

      // Keeps the rule that SmallIcon never uses check boxes when the view itself switched to
      // SmallIcon.
      if( CheckMode == CheckMode.Checkboxes
      && View == Com.FolderViewMode.SmallIcon )
        CheckMode = CheckMode.AutoSelect;

      // Stored for every mode, so after a Details view the value is whatever size the view
      // reported.
      mThumbnailSize = iconSize;
    }

    /// <summary>
    /// A size of -1 is resolved from the mode: Thumbnail uses mThumbnailSize, Icon 48 and SmallIcon
    /// 16. Other modes pass -1 on to the view unchanged.
    /// </summary>
    private void UpdateViewMode( int desiredIconSize )
    {
      if( IsInitialized == false )
        return;

      Com.IFolderView2 folderView2 = RetrieveIFolderViewComObject() as Com.IFolderView2;
      if( folderView2 != null )
      {
        if( desiredIconSize == -1 )
        {
          if( View == Com.FolderViewMode.Thumbnail )
            desiredIconSize = mThumbnailSize;
          else if( View == Com.FolderViewMode.Icon )
            desiredIconSize = 48;
          else if( View == Com.FolderViewMode.SmallIcon )
            desiredIconSize = 16;
        }

        int hr = folderView2.SetViewModeAndIconSize( (int)View , desiredIconSize );
        if( ShellApi.Succeeded( hr ) == false )
          ShellBrowser.Error( "ViewMode and/or iconSize could not be set: "
            + ShellApi.GetErrorMessageText( hr ) , ShowErrorMessages , null );
        return;
      }

      // Fallback path: the system list applies the mode by itself.
      if( mShellListData.mShellList != null )
        mShellListData.mShellList.View = View;
    }

    /// <summary>
    /// The system list supplies its own view. Otherwise the previous wrapper is released and the
    /// current view is queried again, so a stale view from an earlier folder is never returned; the
    /// result is null when there is no browser or the query fails.
    /// </summary>
    internal Com.IFolderView RetrieveIFolderViewComObject()
    {
      if( mShellListData.mShellList != null )
        return mShellListData.mShellList.IFolderView;

      if( mIFolderView != null )
      {
        Marshal.ReleaseComObject( mIFolderView );
        mIFolderView = null;
      }

      if( mShellListData.mIExplorerBrowser == null )
        return mIFolderView;

      IntPtr iFolderViewPtr = IntPtr.Zero;

      // Interface id requested from GetCurrentView; the result is cast to the base IFolderView,
      // while callers test for IFolderView2 with as.
      Guid iidIFolderView2 = new Guid( "CDE725B0-CCC9-4519-917E-325D72FAB4CE" );
      if( ShellApi.Succeeded(
      mShellListData.mIExplorerBrowser.GetCurrentView( ref iidIFolderView2 ,
      out iFolderViewPtr ) ) )
      {
        this.mIFolderView = (Com.IFolderView)
          Marshal.GetObjectForIUnknown( iFolderViewPtr );
        // The runtime wrapper holds its own reference, so the reference handed out by
        // GetCurrentView is released here.
        Marshal.Release( iFolderViewPtr );
      }

      return mIFolderView;
    }

    /// <summary>
    /// Same release-and-requery pattern as RetrieveIFolderViewComObject, for the IShellView
    /// interface.
    /// </summary>
    internal Com.IShellView RetrieveIShellViewComObject()
    {
      if( mShellListData.mShellList != null )
        return mShellListData.mShellList.ShellView;

      if( mIShellView != null )
      {
        Marshal.ReleaseComObject( mIShellView );
        mIShellView = null;
      }

      if( mShellListData.mIExplorerBrowser == null )
        return mIShellView;

      IntPtr iShellViewPtr = IntPtr.Zero;

      Guid iidIShellView = ShellApi.IID_IShellView;
      if( ShellApi.Succeeded(
      mShellListData.mIExplorerBrowser.GetCurrentView( ref iidIShellView ,
      out iShellViewPtr ) ) )
      {
        this.mIShellView = (Com.IShellView)
          Marshal.GetObjectForIUnknown( iShellViewPtr );
        Marshal.Release( iShellViewPtr );
      }

      return mIShellView;
    }

    /// <summary>
    /// Shows the combo box per AddressBar and, on the fallback path, collapses the tree panel when
    /// Navigation is off. The native browser is resized afterwards because the combo box height may
    /// have changed.
    /// </summary>
    private void SetupPanes()
    {
      if( mShellListData.mComboBox != null )
        mShellListData.mComboBox.Visible =
          (mShellListData.mVisiblePanes & ExplorerPane.AddressBar) == ExplorerPane.AddressBar;

      if( mShellListData.mShellList != null )
      {
        bool navigationVisible =
          ( mShellListData.mVisiblePanes & ExplorerPane.Navigation ) == ExplorerPane.Navigation;
        mShellListData.mTreeView.Visible = navigationVisible;
        splitContainer.Panel1Collapsed = !navigationVisible;
      }

      ResizeExplorerBrowser();
    }

    /// <summary>
    /// Only records the new folder in mShellBrowser and reports whether it differs; callers must
    /// navigate the view themselves. Null, invalid and equal lists return false.
    /// </summary>
    bool TryNavigateToLocal( ItemIdList folderIdList )
    {
      if( folderIdList == null )
        return false;

      if( folderIdList.IsInvalid )
        return false;

      if (folderIdList.CompareTo(mShellBrowser.FolderIdList) == 0)
        return false;

      mShellBrowser.FolderIdList = folderIdList;

      return true;
    }

    /// <summary>
    /// Shows the folder of mShellBrowser in the native browser, or before Vista in the system list.
    /// </summary>
    private void NavigateToFolder()
    {
      if( mShellListData.mShellList != null )
        mShellListData.mShellList.FolderIdList = mShellBrowser.FolderIdList;
      else if( mShellListData.mIExplorerBrowser != null )
        mShellListData.mIExplorerBrowser.BrowseToIDList( mShellBrowser.FolderIdList.IdList , 0 /* SBSP_ABSOLUTE */ );
    }

    /// <summary>
    /// Applies the selection flags to the item at the given index of the current view.
    /// </summary>
    private void UpdateSelection( int index , Com.SVSI flags )
    {
      Com.IFolderView folderView = RetrieveIFolderViewComObject();
      if( folderView != null )
        folderView.SelectItem( index , (uint)flags );
    }

    internal void UpdateContentFilter()
    {
      if( mShellListData.mContentFilter != null )
        mShellListData.mContentFilter.ShellBrowser = mShellBrowser;
    }

    private void ConnectorPathChanged()
    {
      if (this.ShellControlConnector == null)
        return;

      if (DesigningModeEx)
        return;

      this.ShellControlConnector.PathChanged(this, mShellBrowser.FolderIdList);
    }

    /// <summary>
    /// Tries three sources in turn: the native view's item array, the system list's data object,
    /// and finally a direct enumeration of the folder, which is used only for SVGIO_ALLVIEW. A null
    /// view yields an empty collection.
    /// </summary>
    internal SystemShellListItemCollection<BaseShellItem> GetShellListItemCollection( Com.IFolderView pView , Com.SVGIO nFlags )
    {
      SystemShellListItemCollection<BaseShellItem> col =
        new SystemShellListItemCollection<BaseShellItem>( true );

      if( pView == null )
        return col;

      object shellItemArrayObj = null;
      bool success = false;

      if( mShellListData.mIExplorerBrowser != null
      && ShellApi.Succeeded( pView.Items(
          (UInt32)nFlags ,
          ShellApi.IID_IShellItemArray ,
          out shellItemArrayObj ) ) )
      {
        IShellItemArray IShellArray = shellItemArrayObj as IShellItemArray;

        // The array is released even if reading items throws, and success is then left false.
        try
        {
          uint itemCount = 0;
          IShellArray.GetCount( out itemCount );

          for( uint i = 0 ; i < itemCount ; ++i )
          {
            IShellItemNative item = null;
            IShellArray.GetItemAt( i , out item );

            IntPtr pidl = ShellApi.PidlFromShellItem( item );

            // Items whose id list cannot be obtained are skipped, so the count may be lower than
            // the view's.
            if( pidl != IntPtr.Zero )
              col.AddInternal( new BaseShellItem( new ItemIdList( pidl ) ) );
          }

          success = true;
        }
        finally
        {
          Marshal.ReleaseComObject( IShellArray );
        }
      }

      if( success == false && mShellListData.mShellList != null )
      {
        System.Runtime.InteropServices.ComTypes.IDataObject dataObject =
          mShellListData.mShellList.GetSelectedDataObject( nFlags );

        if( dataObject != null )
        {
          List<ItemIdList> fdiList =
            ShellBrowser.GetItemIDListsFromDataObject( (DataObject)dataObject ) as List<ItemIdList>;

          foreach( ItemIdList idl in fdiList )
            col.AddInternal( new BaseShellItem( idl ) );

          success = true;
        }
      }

      if( ( success == false )
      && ( nFlags == Com.SVGIO.SVGIO_ALLVIEW ) )
      {
        // Enumerates a copy of the current folder's ShellBrowser, leaving the control's own
        // ShellBrowser untouched.
        using( ShellBrowser sh = new ShellBrowser( mShellBrowser ) )
        {
          while( sh.Next() )
            col.AddInternal( new BaseShellItem( sh.AbsoluteItemIdList ) );
        }
      }

      return col;
    }
    #endregion // internal Methods

    #region Event Handled

    /// <summary>
    /// Runs both for managed key events and for key-up messages forwarded by PreFilterMessage from
    /// the native view.
    /// </summary>
    protected override void OnKeyUp( KeyEventArgs e )
    {
      base.OnKeyUp( e );

      if( e.Handled == true )
        return;

      switch (e.KeyCode)
      {
        // Refreshes this control, then asks the connector to refresh the other controls registered
        // with it.
        case Keys.F5:
          FullRefresh();
          if (ShellControlConnector != null)
            ShellControlConnector.SmartRefreshControls(this);
          e.Handled = true;
          return;

        // Alt+Left and Alt+Right step back and forward in the connector's shared history.
        case Keys.Left:
          if( e.Alt && ShellControlConnector != null )
            ShellControlConnector.MoveInHistory(-1);
          return;

        case Keys.Right:
          if( e.Alt && ShellControlConnector != null )
            ShellControlConnector.MoveInHistory(1);
          return;
      }
    }

    /// <summary>
    /// In the designer no native browser is created, so the control paints a window-colored box
    /// with its name.
    /// </summary>
    protected override void OnPaint( PaintEventArgs e )
    {
      if (DesigningModeEx)
      {
        if (e != null)
        {
          using (Brush brush = new SolidBrush(SystemColors.Window))
          {
            e.Graphics.FillRectangle(brush, ClientRectangle);
          }

          TextRenderer.DrawText( e.Graphics , "ExplorerBrowser" , Font ,
            ClientRectangle ,
            ForeColor , TextFormatFlags.EndEllipsis
            | TextFormatFlags.HorizontalCenter
            | TextFormatFlags.VerticalCenter );
        }
      }
      base.OnPaint(e);
    }

    protected override void OnResize( EventArgs e )
    {
      this.ResizeExplorerBrowser();
      base.OnResize( e );
    }

    #region internal
    /// <summary>
    /// Positions the native browser over the client area, minus the height of a visible combo box
    /// at the top.
    /// </summary>
    private void ResizeExplorerBrowser()
    {
      if( mShellListData.mIExplorerBrowser == null )
        return;

      IntPtr hWnd = IntPtr.Zero;
      RECT rc = new RECT( ClientRectangle );
      if( mShellListData.mComboBox != null && mShellListData.mComboBox.Visible )
        rc.top += mShellListData.mComboBox.Height;

      mShellListData.mIExplorerBrowser.SetRect( ref hWnd , rc );
    }

    #region EventDispatching
    protected virtual void OnAddItem( AddBaseItemEventArgs eventArgs )
    {
      if (this.mAddItemEvent != null)
      {
        this.mAddItemEvent(this, eventArgs);
      }
    }

    protected virtual void OnBeforeFullRefresh()
    {
      if( mBeforeFullRefreshEvent != null )
        mBeforeFullRefreshEvent( this , new EventArgs() );
    }

    protected virtual void OnPathChanged()
    {
      if( mPathChangedEvent != null )
        mPathChangedEvent( this , new EventArgs() );
    }

    private void OnSelectionChanged()
    {
      if (this.mShellListData.mSelectionChangedEvent != null)
      {
        this.mShellListData.mSelectionChangedEvent(this, new EventArgs());
      }
    }

    private void OnViewChanged()
    {
      if( mViewChangedEvent != null )
        mViewChangedEvent( this , new EventArgs() );
    }

    private void OnNavigationComplete()
    {
      if( mNavigationCompleteEvent != null )
        mNavigationCompleteEvent( this , new EventArgs() );
    }

    private void OnNavigationFailed()
    {
      if( mShellListData.mNavigationFailedEvent != null )
        mShellListData.mNavigationFailedEvent( this , new EventArgs() );
    }

    private void OnInvokeCommand( InvokeCommandEventArgs e )
    {
      if (mShellListData.mInvokeCommandEvent != null)
      {
        mShellListData.mInvokeCommandEvent(this, e);
      }
    }
    #endregion // EventDispatching

    /// <summary>
    /// Drops all three item caches so that the next read of Items, SelectedItems or CheckedItems
    /// queries the view again.
    /// </summary>
    private void ResetItemCollections()
    {
      mShellListData.mItems = null;
      mShellListData.mSelectedItems = null;
      mLegacyCheckedItems = null;
    }

    #region Create/Destroy ExplorerBrowser
    /// <summary>
    /// The order matters: the site must be set before Initialize so the browser can query this
    /// control's services, the event sink is advised to receive navigation events, and options are
    /// set before Initialize.
    /// </summary>
    private void CreateExplorerBrowser()
    {
      if( IsPreVista() )
        return;

      if( DesigningModeEx )
        return;

      mShellListData.mIExplorerBrowser = new ExplorerBrowserNative() as IExplorerBrowser;

      ShellApi.NativeMethods.IUnknown_SetSite( mShellListData.mIExplorerBrowser , this );
      // Advise takes its own reference to the sink, so the pointer obtained here is released right
      // after.
      IntPtr eventsPtr = Marshal.GetComInterfaceForObject( this , typeof( IExplorerBrowserEvents ) );
      mShellListData.mIExplorerBrowser.Advise(
        eventsPtr ,
        out mControlShellViewEventCookie );
      Marshal.Release( eventsPtr );

      RECT rect = new RECT( ClientRectangle );

      if( mShellListData.mComboBox != null && mShellListData.mComboBox.Visible )
        rect.top += mShellListData.mComboBox.Height;

      mShellListData.mIExplorerBrowser.SetOptions( ExplorerBrowserOptions.ShowFrames );
      mShellListData.mIExplorerBrowser.Initialize( Handle , ref rect , ref mShellListData.mFolderSettings );

      mShellListData.mIExplorerBrowser.SetPropertyBag( mShellListData.mPropertyBag );

      // Keyboard input for the native child windows passes through PreFilterMessage from here on.
      System.Windows.Forms.Application.AddMessageFilter( this );
    }

    /// <summary>
    /// Tears down in the opposite order from CreateExplorerBrowser and clears every cache tied to
    /// the old view. The cached window handles are zeroed so the lazy getters search again for the
    /// next browser.
    /// </summary>
    void DestroyExplorerBrowser()
    {      
      System.Windows.Forms.Application.RemoveMessageFilter(this);

      if (mIFolderView != null)
      {
        Marshal.ReleaseComObject(mIFolderView);
        mIFolderView = null;
      }

      if (mIShellView != null)
      {
        Marshal.ReleaseComObject(this.mIShellView);
        mIShellView = null;
      }

      if( mShellListData.mItems != null )
      {
        mShellListData.mItems.ClearInternal();
        mShellListData.mItems = null;
      }

      if( mShellListData.mSelectedItems != null )
        mShellListData.mSelectedItems.ClearInternal();
      mShellListData.mSelectedItems = null;

      if( mLegacyCheckedItems != null )
      {
        mLegacyCheckedItems.ClearInternal();
        mLegacyCheckedItems = null;
      }

      if( mColumns != null )
        mColumns.Clear();

      if( mAllColumns != null )
        mAllColumns.Clear();

      if( mShellListData.mIExplorerBrowser != null ) 
      {
        // The events are unadvised and the site cleared before Destroy, so no callbacks reach this
        // control during teardown.
        mShellListData.mIExplorerBrowser.Unadvise( mControlShellViewEventCookie );

        ShellApi.NativeMethods.IUnknown_SetSite( mShellListData.mIExplorerBrowser , null );

        mShellListData.mIExplorerBrowser.Destroy();
        Marshal.ReleaseComObject( mShellListData.mIExplorerBrowser );
        mShellListData.mIExplorerBrowser = null;
      }

      mShellListData.hWnd = IntPtr.Zero;
      mShellListData.hWndTreeView = IntPtr.Zero;
      mShellListData.hWndListView = IntPtr.Zero;
    }
    #endregion // Create/Destroy
    #endregion
    #endregion

    /// <summary>
    /// Three cases: no selection with a paste verb pastes into the current folder; one item runs
    /// the verb on that item; several items run it on their file paths together. Returns false when
    /// there is nothing to act on.
    /// </summary>
    public bool InvokeCommandOnSelected( string command )
    {
      bool ret = false;

      SystemShellListItemCollection<BaseShellItem> selectedItems = SelectedItems;
      if (selectedItems.Count == 0 && ShellCommand.IsPaste(command))
      {
        using (ShellBrowser sh = new ShellBrowser()) 
        { 
          sh.AbsoluteItemIdList = mShellBrowser.FolderIdList;
          return sh.InvokeContextMenuCommand("paste");
        }
      }

      if (selectedItems.Count == 1) 
      {
        ItemIdList sii = selectedItems[0].AbsoluteItemIdList;

        using (ShellBrowser sh = new ShellBrowser(mShellBrowser)) 
        { 
          sh.AbsoluteItemIdList = sii;

          // Open or default on a link to a folder, or on a folder itself, navigates this control
          // instead of starting the shell action.
          if (ShellCommand.IsOpen(command) || ShellCommand.IsDefault(command)) 
          { 
            ItemIdList temp = sh.AbsoluteItemIdList != null ?
              sh.AbsoluteItemIdList.LinkTarget : null;

            if (temp != null && temp.IsInvalid == false && temp.IsFolder)
            {
              mShellBrowser.FolderIdList = temp;
              NavigateToFolder();
              return true;
            }

            if (sh.IsFolder)
            {
              mShellBrowser.FolderIdList = sii;
              NavigateToFolder();
              return true;
            }
          }

          ret = sh.InvokeContextMenuCommand(command);
        }// using (ShellBrowser)

        return ret;
      }

      // Items without a file path are not included, so several virtual items can leave the list
      // empty.
      String[] ShellObjects = selectedItems.GetFilePaths();

      if (ShellObjects.Length < 1)
        return false;

      // MultiObjects is cleared first so that paths from an earlier call are not acted on again.
      mShellBrowser.MultiObjects.Clear();

      mShellBrowser.MultiObjects.AddRange(ShellObjects);
      ret = mShellBrowser.InvokeContextMenuCommand(command);

      return ret;
    }

    /// <summary>
    /// Runs the verb on the current folder itself through a separate ShellBrowser.
    /// </summary>
    public bool InvokeCommandOnFolder(string command) 
    {
      using(ShellBrowser sh = new ShellBrowser()) 
      { 
        sh.AbsoluteItemIdList = mShellBrowser.FolderIdList;
        bool ret = sh.InvokeContextMenuCommand(command);
        return ret;
      }
    }

    #region Columns
    /// <summary>
    /// Null before Vista. The column set is created once and bound to the system list or to this
    /// control, depending on the path; navigation and destroy clear its contents.
    /// </summary>
    public ShellViewColumns Columns
    {
      get
      {
        if( !ShellBrowser.IsVistaOrLater )
          return null;

        if( mColumns == null )
        {
          if( mShellListData.mShellList != null )
            mColumns = new ShellViewColumns( mShellListData.mShellList , false );
          else
            mColumns = new ShellViewColumns( this , false );
        }

        return mColumns;
      }
    }

    public ShellViewColumns AllColumns
    {
      get
      {
        if( !ShellBrowser.IsVistaOrLater )
          return null;

        if( mAllColumns == null )
        {
          if( mShellListData.mShellList != null )
            mAllColumns = new ShellViewColumns( mShellListData.mShellList , true );
          else
            mAllColumns = new ShellViewColumns( this , true );
        }

        return mAllColumns;
      }
    }

    /// <summary>
    /// Looks the id up in the full column set of the current view, not only in the visible columns.
    /// </summary>
    public bool IsColumnAvailable( SHCOLUMNID pShellColumnId )
    {
      if( !ShellBrowser.IsVistaOrLater )
        return false;

      return AllColumns.Contains( pShellColumnId );
    }
    #endregion // Columns

    #region overriden: BackColor;BackgroundImage;BackgroundImageLayout;Font
    /// <summary>
    /// Appearance properties hidden from the property grid; only BackColor keeps a working setter,
    /// and assignments to the others are ignored.
    /// </summary>
    [Browsable (false)]
    public override Color BackColor
    {
      get => base.BackColor;
      set => base.BackColor = value;
    }

    [Browsable (false)]
    public override Color ForeColor
    {
      get => base.ForeColor;
      set { }
    }

    [Browsable (false)]
    public override Image BackgroundImage
    {
      get => base.BackgroundImage;
      set { }
    }

    [Browsable (false)]
    public override ImageLayout BackgroundImageLayout
    {
      get => base.BackgroundImageLayout;
      set { }
    }

    [Browsable (false)]
    public override Font Font
    {
      get => base.Font;
      set { }
    }
    #endregion // overriden: BackColor;BackgroundImage;BackgroundImageLayout;Font

    #region IExplorerBrowserEvents Members

    int IExplorerBrowserEvents.OnNavigationPending( IntPtr pidlFolder )
    {
      return 0;
    }

    /// <summary>
    /// Pending and view-created notifications need no handling; returning 0 lets the browser
    /// proceed.
    /// </summary>
    int IExplorerBrowserEvents.OnViewCreated( object shellView )
    {
      return 0;
    }

    /// <summary>
    /// Central handler after a native navigation: records the folder, clears column and item
    /// caches, raises PathChanged, informs the filter and the connector, resyncs the view mode, and
    /// raises ViewChanged and NavigationComplete.
    /// </summary>
    int IExplorerBrowserEvents.OnNavigationComplete( IntPtr pidlFolder )
    {
      if (this.mShellBrowser != null)
        this.mShellBrowser.FolderIdList = new ItemIdList(ItemIdList.CopyItemIdList(pidlFolder));

      if (mColumns != null)
        mColumns.Clear();

      if (mAllColumns != null)
        mAllColumns.Clear();

      ResetItemCollections();
      mShellListData.hWndListView = IntPtr.Zero;
      OnPathChanged();

      UpdateContentFilter();
      ConnectorPathChanged();

      ReadViewMode(false);
      // Reassigning the current value reapplies the check flags to the new view through
      // ViewFolderFlags; since the mode is unchanged, no FullRefresh follows.
      this.CheckMode = this.CheckMode;

      OnViewChanged();
      OnNavigationComplete();
      return 0;
    }

    int IExplorerBrowserEvents.OnNavigationFailed( IntPtr pidlFolder )
    {
      OnNavigationFailed();
      return 0;
    }
    #endregion // IExplorerBrowserEvents Members

    #region ICommDlgBrowser2 Members

    /// <summary>
    /// Returning 0 means the double-click was handled here. A nonzero value hands the action back
    /// to the view, which happens when no handler processed it and AutoCheckSelect is off.
    /// </summary>
    int Com.ICommDlgBrowser2.OnDefaultCommand( IntPtr ppshv )
    {
      if( DesigningModeEx )
        return 0;

      InvokeCommandEventArgs args = new InvokeCommandEventArgs( "default" );
      OnInvokeCommand( args );

      if( args.InvocationProcessed )
        return 0;

      if( !AutoCheckSelect )
        return 1;

      InvokeCommandOnSelected( "default" );
      return 0;
    }

    /// <summary>
    /// Every state change invalidates the cached item lists; only change code 2 raises
    /// SelectionChanged.
    /// </summary>
    int Com.ICommDlgBrowser2.OnStateChange( IntPtr ppshv , uint uChange )
    {
      ResetItemCollections();

      if( uChange == 2 )
        OnSelectionChanged();

      return 0;
    }

    /// <summary>
    /// Called for each item when GetViewFlags asks for it. Returns 0 to show the item and 1 to hide
    /// it: first the content filter decides, then AddItem handlers may veto through CanAdd.
    /// </summary>
    int Com.ICommDlgBrowser2.IncludeObject( IntPtr ppshv , IntPtr pidl )
    {
      ResetItemCollections();

      bool include = true;

      using( ItemIdList itemIdList = new ItemIdList( ItemIdList.CopyItemIdList( pidl ) ) )
      {
        if( mShellListData.mContentFilter != null )
          include = mShellListData.mContentFilter.IsIncluded( itemIdList );

        if( include
        && mShellBrowser != null
        && mShellBrowser.FolderIdList != null )
        {
          // The view passes ids relative to the folder, so the current folder is prepended to give
          // handlers an absolute id list.
          ItemIdList absolute = mShellBrowser.FolderIdList.Concat( itemIdList );
          BaseShellItem item = new BaseShellItem( absolute );

          AddBaseItemEventArgs args = new AddBaseItemEventArgs( item );
          OnAddItem( args );
          include = args.CanAdd;
        }
      }

      return include ? 0 : 1;
    }

    /// <summary>
    /// Notify code 1 means the view changed itself, so the new mode is read back with viewChanged
    /// true and ViewChanged is raised.
    /// </summary>
    int Com.ICommDlgBrowser2.Notify( IntPtr ppshv , uint dwNotifyType )
    {
      if( dwNotifyType == 1 )
      {
        ReadViewMode( true );
        OnViewChanged();
      }

      return 0;
    }

    /// <summary>
    /// A negative value leaves the default menu text unchanged.
    /// </summary>
    int Com.ICommDlgBrowser2.GetDefaultMenuText( IntPtr ppshv , string pszText , int cchMax )
    {
      return -1;
    }

    /// <summary>
    /// Bit 8 is always set. Bit 16 is added only when neither an active filter nor an AddItem
    /// handler exists, the only two things IncludeObject consults.
    /// </summary>
    int Com.ICommDlgBrowser2.GetViewFlags( ref uint pdwFlags )
    {
      pdwFlags |= 8;

      bool includeObjects =
        ( mShellListData.mContentFilter != null && mShellListData.mContentFilter.IsSet() )
        || mAddItemEvent != null;

      if( !includeObjects )
        pdwFlags |= 16;

      return 0;
    }
    #endregion // ICommDlgBrowser2 Members

    #region Public Members

    /// <summary>
    /// Returns the current version of WindowsFormsExplorerBrowser control.
    /// </summary>
    [EditorBrowsable (EditorBrowsableState.Always)]
    [Browsable (true)]
    [Category ("ShellBrowser")]
    [Description ("The current version of the ShellBrowser.")]
    public string Version =>
      Assembly.GetExecutingAssembly().GetName().Version.ToString();

    #endregion // Public Members

    #region Public Methods HLP Members

    /// <summary>
    /// returns index of specified ItemIDList
    /// </summary>
    /// <param name="pItemIdList">ItemIDList to search for</param>
    /// <returns>index of found ItemIDList</returns>
    public int IndexOf( ItemIdList pItemIdList )
    {
      // Linear search over Items that returns the position in view order, or -1 when nothing
      // matches. Items that throw a COMException while being compared are skipped but still
      // counted in the index.
      if (pItemIdList == null)
        return -1;

      int index = -1;

      foreach( BaseShellItem current in this.Items )
      {
        index++;

        try
        {
          if( current != null
          && current.AbsoluteItemIdList != null
          && current.AbsoluteItemIdList.CompareTo( pItemIdList ) == 0 )
            return index;
        }
        catch( COMException )
        {
        }
      }

      return -1;
    }

    /// <summary>
    /// Gets the index of the ListItem with the specified path in the list view.
    /// </summary>
    /// <param name="pPath"></param>
    public int IndexOf(string pPath)
    {
      // Tries the path as given first. Example: for a path ending in a.txt that does not match,
      // the search retries with the current folder's id list plus a.txt.
      int ret = IndexOf(new ItemIdList(pPath));

      if (ret >= 0)
        return ret;

      return IndexOf(
        ItemIdList.Combine(mShellBrowser.FolderIdList, IO.Path.GetFileName(pPath))
      );
    }

    /// <summary>
    /// Set item state to selected or not selected at the given index.
    /// </summary>
    /// <param name="index">index of the ListItem to change the state.</param>
    /// <param name="add">determines if new ListItem is added to previously selected items or replaces the selected ones.</param>
    public void SelectItem(int index, bool add)
    {
      // Select and scroll into view; without add, any other selection is cleared.
      Com.SVSI nFlags =  Com.SVSI.SVSI_SELECT | Com.SVSI.SVSI_ENSUREVISIBLE;
      if (!add)
      {
        nFlags |= Com.SVSI.SVSI_DESELECTOTHERS;
      }

      this.UpdateSelection(index, nFlags);
    }

    /// <summary>
    /// Set item state to checked at the given index.
    /// </summary>
    /// <param name="index">index of the ListItem to change the state.</param>
    public void CheckItem(int index)
    {
      // Checks the box in Checkboxes mode; in other modes the item is selected instead.
      Com.SVSI flags = Com.SVSI.SVSI_ENSUREVISIBLE;
      if (CheckMode == CheckMode.Checkboxes)
      {
        flags |= Com.SVSI.SVSI_CHECK;
      }
      else
      {
        flags |= Com.SVSI.SVSI_SELECT;
      }
      this.UpdateSelection(index, flags);
    }

    /// <summary>
    /// Set item state to selected at the given index.
    /// </summary>
    /// <param name="index">index of the ListItem to change the state.</param> 
    public void SelectItem(int index)
    {
      this.SelectItem(index, true);
    }

    /// <summary>
    /// Ensure the ListItem at the specified index is scrolled into view.
    /// </summary>
    /// <param name="index">index of the ListItem to scroll.</param>
    public void EnsureVisible(int index)
    {
      Com.SVSI nFlags = Com.SVSI.SVSI_ENSUREVISIBLE;

      this.UpdateSelection(index, nFlags);
    }

    /// <summary>
    /// Deselect all ListItems in the list view.
    /// </summary>
    public void DeselectAll()
    {
      // A null item together with SVSI_DESELECTOTHERS clears the whole selection without selecting
      // anything.
      Com.IShellView r;

      if( ( r = RetrieveIShellViewComObject() ) == null )
        return;

      r.SelectItem( IntPtr.Zero , Com.SVSI.SVSI_DESELECTOTHERS );
    }
    #endregion // Public Methods HLP Members

    #region Public Methods Refresh Members

    /// <summary>
    /// Makes a complete refresh of the ListView content.
    /// </summary>
    public virtual void FullRefresh()
    {
      // Skipped entirely during an update. Otherwise it sets the update count itself, so nested
      // property setters cannot start a second refresh.
      if( mShellListData.mUpdateCount > 0 )
        return;

      BeginUpdate();

      try
      {
        if( IsHandleCreated == false )
          return;

        if( mShellListData.mShellList != null )
        {
          mShellListData.mShellList.FullRefresh();
          return;
        }

        OnBeforeFullRefresh();

        // The current view mode and icon size are read before the browser is destroyed, so the
        // recreated browser gets the same size back through UpdateViewMode.
        ReadViewMode( false );
        int desiredIconSize = mThumbnailSize;
        DestroyExplorerBrowser();

        CreateExplorerBrowser();
        NavigateToFolder();
        ViewFolderFlags = mShellListData.mFolderSettings.FolderFlags;

        if( CheckMode == CheckMode.Checkboxes )
          RefreshView_native();

        UpdateViewMode( desiredIconSize );
      }
      finally 
      {
        EndUpdate();
      }
    }

    public bool GoUp()
    {
      // The desktop has no parent, so nothing happens and false is returned.
      if (mShellBrowser.SpecialFolder == ShellFolder.Desktop)
        return false;

      mShellBrowser.SelectParent();
      NavigateToFolder();
      ConnectorPathChanged();

      return true;
    }
    #endregion // FullRefresh

    #region IShellConnector Members

    public void Refresh( RefreshLevel pLevel ) =>
      Refresh( pLevel , null );

    /// <summary>
    /// Both Full and Smart recreate the browser; other levels do nothing.
    /// </summary>
    public void Refresh( RefreshLevel pLevel , ItemIdList pItemIdList )
    {
      switch( pLevel )
      {
        case RefreshLevel.Full:
          FullRefresh();
          break;
        case RefreshLevel.Smart:
          FullRefresh();
          break;
      }
    }

    /// <summary>
    /// Makes a smart refresh of the ListView content.
    /// </summary>
    public void SmartRefresh() =>
      FullRefresh();

    /// <summary>
    /// Fires a folder changed event to all connected controls.
    /// </summary>
    /// <param name="p_ItemIdList">PIDL of the folder the control shall display.</param>
    public void FolderChanged(ItemIdList p_ItemIdList)
    {
      if( p_ItemIdList == null )
        return;
      if( p_ItemIdList.IsInvalid )
        return;

      // On the fallback path only the folder is recorded here and the system list is not
      // navigated; the native path goes through the FolderIdList setter, which also navigates and
      // informs the connector.
      if( mShellListData.mShellList != null )
      {
        this.TryNavigateToLocal(p_ItemIdList);
        return;
      }

      this.FolderIdList = p_ItemIdList;
    }

    /// <summary>
    /// Fires a SelectedFileChange event to all connected controls.
    /// </summary>
    /// <param name="p_ItemIdList">PIDL of the file that was selected.</param>
    public void SelectedFileChange(ItemIdList p_ItemIdList)
    {
    }
    #endregion

    #endregion

    #region ISupportInitializeNotification Members

    /// <summary>
    /// Clears the initialized flag so view-mode syncing and filter refreshes wait until EndInit.
    /// </summary>
    public void BeginInit()
    {
      mShellListData.mInitialized = false;
    }

    public void EndInit()
    {
      mShellListData.mInitialized = true;

      if( mInitializedEvent != null )
        mInitializedEvent( this , new EventArgs() );
    }

    public event EventHandler Initialized
    {
      [MethodImpl (MethodImplOptions.Synchronized)]
      add { mInitializedEvent += value; }
      [MethodImpl (MethodImplOptions.Synchronized)]
      remove { mInitializedEvent -= value; }
    }

    [Category ("ShellBrowser")]
    [Browsable (false)]
    [Description ("This property is true if the component is completely initialized.")]
    public bool IsInitialized => mShellListData.mInitialized;

    #endregion // ISupportInitializeNotification Members

    #region IServiceProvider Members
    /// <summary>
    /// Provides the required services through the native interfaces.
    /// </summary>
    /// <param name="guidService">The service to provide.</param>
    /// <param name="riid">The COM reference to provide.</param>
    /// <param name="ppvObject">The native pointer to the reference.</param>
    /// <returns></returns>
    int IServiceProvider.QueryService( ref Guid guidService , ref Guid riid ,
      out IntPtr ppvObject )
    {
      // Services are answered by handing out COM pointers to this object; the caller receives a
      // counted reference from GetComInterfaceForObject and owns it.
      if( guidService.CompareTo( new Guid( SID_ExplorerBrowserFrame ) ) == 0 )
      {
        ppvObject = Marshal.GetComInterfaceForObject
        ( this , typeof( IExplorerPaneVisibility ) );

        return 0;
      }

      // Only these two id pairs, in any combination of service and interface, get the
      // ICommDlgBrowser2 view of this control; anything else returns E_NOINTERFACE with a null
      // pointer.
      if( ( guidService.CompareTo( new Guid( "000214F1-0000-0000-C000-000000000046" ) ) == 0
        || guidService.CompareTo( new Guid( "10339516-2894-11d2-9039-00C04F8EEB3E" ) ) == 0 )
      && ( riid.CompareTo( new Guid( "000214F1-0000-0000-C000-000000000046" ) ) == 0
        || riid.CompareTo( new Guid( "10339516-2894-11d2-9039-00C04F8EEB3E" ) ) == 0 ) )
      {
        ppvObject = Marshal.GetComInterfaceForObject(
          this , typeof( Com.ICommDlgBrowser2 ) );

        return 0;
      }

      ppvObject = IntPtr.Zero;

      return E_NOINTERFACE;
    }
    #endregion

    #region IExplorerPaneVisibility Members
    /// <summary>
    /// Gets a value inidcating whether the specified pane should be shown or not.
    /// </summary>
    /// <param name="epane">A GUID that indentifies the panel.</param>
    /// <param name="peps">The visibility of the queried panel.</param>
    /// <returns></returns>
    int IExplorerPaneVisibility.GetPaneState( ref Guid epane , out ExplorerPaneState peps )
    {
      ExplorerPane pane;

      // Guid.ToString gives lowercase text, so the case labels must stay lowercase. Ids not listed
      // here map to NoPane, which always ends up off.
      switch( epane.ToString() )
      {
        case "d9745868-ca5f-4a76-91cd-f5a129fbb076":
          pane = ExplorerPane.Commands;
          break;
        case "72e81700-e3ec-4660-bf24-3c3b7b648806":
          pane = ExplorerPane.CommandsOrganize;
          break;
        case "21f7c32d-eeaa-439b-bb51-37b96fd6a943":
          pane = ExplorerPane.CommandsView;
          break;
        case "43abf98b-89b8-472d-b9ce-e69b8229f019":
          pane = ExplorerPane.DetailsPane;
          break;
        case "cb316b22-25f7-42b8-8a09-540d23a43c2f":
          pane = ExplorerPane.Navigation;
          break;
        case "893c63d1-45c8-4d17-be19-223be71be365":
          pane = ExplorerPane.PreviewPane;
          break;
        default:
          pane = ExplorerPane.NoPane;
          break;
      }

      // Force is set in both branches, so the browser shows exactly the panes listed in
      // VisiblePanes.
      if( ( (int)VisiblePanes & (int)pane ) > 0 )
        peps = ExplorerPaneState.DefaultOn | ExplorerPaneState.Force;
      else
        peps = ExplorerPaneState.DefaultOff | ExplorerPaneState.Force;

      return 0;
    }

    #endregion

    #region IMessageFilter Members
    /// <summary>
    /// Monitor keyboard messages to control key presses correctly.
    /// </summary>
    /// <param name="m">The message to filter.</param>
    /// <returns></returns>
    bool IMessageFilter.PreFilterMessage( ref Message m )
    {
      // Result 0 means the message was consumed; messages are never touched while no browser
      // exists or focus is outside this control.
      int result = 1;

      if( mShellListData.mIExplorerBrowser == null )
        return false;

      if( !ContainsFocus )
        return false;

      bool isKeyMessage = false;
      KeyEventArgs e;

      switch( (ShellApi.WM)(uint)m.Msg )
      {
        case ShellApi.WM.KEYFIRST:
        case ShellApi.WM.SYSKEYDOWN:
          e = new KeyEventArgs((Keys)m.WParam.ToInt32());
          OnKeyDown(e);
          isKeyMessage = true;
          if( e.Handled )
            result = 0;
          break;

        case ShellApi.WM.KEYUP:
        case ShellApi.WM.SYSKEYUP:
          // Key-up adds the current modifier keys, so OnKeyUp sees combinations such as Alt+Left.
          // Key-down passes only the key code.
          e = new KeyEventArgs((Keys)(m.WParam.ToInt32() | (int)ModifierKeys));
          OnKeyUp(e);
          isKeyMessage = true;
          if( e.Handled )
            result = 0;
          break;
      }

      // Non-key messages are never consumed, because result is still 1.
      if( isKeyMessage == false )
        return result == 0;

      // Keys in the focused tree, except Tab, are sent straight to it and swallowed; Tab is left
      // to WinForms so ProcessTabKey can move focus.
      if( ShellApi.NativeMethods.GetFocus() == mTreeViewNativeWindow )
      {
        if( m.WParam.ToInt32() == (int)Keys.Tab )
          return result == 0;

        ShellApi.NativeMethods.SendMessage( mTreeViewNativeWindow , m.Msg , m.WParam , m.LParam );
        return true;
      }

      // Inside the browser's windows the native accelerator handling runs; a result of 0 means it
      // translated the key and the message is consumed.
      if( ShellApi.NativeMethods.IsChild( mControlSite , ShellApi.NativeMethods.GetFocus() ) )
        result = ( (IInputObject)mShellListData.mIExplorerBrowser ).TranslateAcceleratorIO( ref m );

      return result == 0;
    }
    #endregion

    #region IShellViewProvider Members

    /// <summary>
    /// Lets other components get the current shell view, subject to the same release-on-next-call
    /// rule as RetrieveIShellViewComObject.
    /// </summary>
    Com.IShellView IShellViewProvider.GetShellView() =>
      RetrieveIShellViewComObject();

    #endregion
  }
}
