/*
 * Displays a preview of one file inside a WinForms control. Setting Path or ItemIdList calls Open,
 * which records the item, drops the previous handler and raises LoadPreview. It then shows a
 * caller-supplied handler, starts a registered handler found by GUID, or shows a thumbnail; the
 * registered handler's result returns through OnLoadedPreviewHandler. Per-item state sits in the
 * thrd object, and ShellPreviewHandler holds the active handler, unloading the previous one on
 * each replacement. A ShellChangeNotifier watches the current file and triggers FullRefresh on
 * change, delete or rename, and OnPaint shows defaultTextString as the fallback text.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Threading;
using System.IO;
using IO = System.IO;
using System.ComponentModel;
using RenneBex.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing;
using System.Diagnostics;
using Microsoft.Win32;

namespace RenneBex
{
	[Description("Use this component to display a preview of a file. Depending on the installed PreviewHandlers not all files types support a preview. If no preview is registered, a thumbnail of the file is shown. You may either set the Path property to set a path to a file to load the preview or you may synchronize it to a ShellListView or ShellTreeView component using the ShellControlConnector property")]
	[ToolboxItem(true)]
	[ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexFilePreview16.bmp")]
	public partial class ShellFilePreview : Control, IShellControl, ISupportInitializeNotification, ISupportInitialize
	{
		#region members
		/// <summary>
		/// Also used, wrapped in braces, as the shellex subkey name under which
		/// GetPreviewHandlerGuid looks up a file type's preview handler CLSID.
		/// </summary>
		private const string defaultPreviewHandlerGuid = "8895b1c6-b41f-4c1c-a562-0d564250836f";
		internal static readonly System.Guid PdfPreviewHandler = new Guid(defaultPreviewHandlerGuid);
		internal static readonly Guid WordPreviewHandler = new Guid("{dc6efb56-9cfa-464d-8880-44885d7dc193}");
		internal static readonly Guid ExcelViewHandler = new Guid("{53bedf0b-4e5b-4183-8dc9-b844344fa104}");
		internal static readonly Guid PowerPointViewHandler = new Guid("{435fdba0-964c-43a7-8aff-cc94e21b2249}");
		public static readonly Guid WebPreviewHandler = new Guid("{d99d682b-76e3-471e-8f43-afc1ec720414}");
		
		/// <summary>
		/// The preview handlers registered for Outlook messages (.msg) and mail files (.eml).
		/// </summary>
		internal static Guid PreviewMsgId { get { return GetPreviewHandlerGuid(".msg"); } }
		/// <summary>
		/// Evaluated on every access, so each read performs a fresh registry lookup and returns
		/// Guid.Empty when no handler is registered or the OS predates Vista.
		/// </summary>
		internal static Guid PreviewEmlId { get { return GetPreviewHandlerGuid(".eml"); } }
		
		private WorkerThreadPool workerThreadPool = new WorkerThreadPool(true);		
		internal WorkerThreadPool ProgressWorkerThreadPool  { get { return workerThreadPool; } }
		
		/// <summary>
		/// Stops the pool in order: cancel pending work, wait for running work to finish, then
		/// dispose. Both Dispose and OnHandleDestroyed call DisposeThreads, and the
		/// ObjectDisposedException catch lets the second teardown end without error.
		/// </summary>
		private void FreeWorkerThreads()
		{
			try
			{
				ProgressWorkerThreadPool.CheckDisposed();
				ProgressWorkerThreadPool.TerminateProcessing(false);
				ProgressWorkerThreadPool.WaitFinish();
				ProgressWorkerThreadPool.Dispose();
			}
			catch(ObjectDisposedException){}
			Log.LogDebugMessage("ThreadPool finished");
		}
		#endregion
		#region properties
		/// <summary>
		/// Holds the current item, the creating thread's id and synchronization context, the
		/// ISupportInitialize state and the backing delegates of the custom events; the event
		/// accessors combine and remove delegates directly on these fields.
		/// </summary>
		private class ThrdProp
		{
			internal ItemIdList itemIdList = null;
			
			internal int ThreadId;
			/// <summary>
			/// null until BeginInit, true between BeginInit and EndInit, false afterwards.
			/// </summary>
			internal Nullable<bool> initState = null;
			internal System.Threading.SynchronizationContext threadSynchronizationContext = null;
			
			internal EventHandler<LoadPreviewEventArgs> dgLoadPreview;
			internal EventHandler dgAfterPreviewLoaded;
			internal EventHandler dgInitialized;
		}
		private ThrdProp thrd = new ThrdProp();
		
		/// <summary>
		/// Gets or sets the resource string which is shown when no preview is loaded.
		/// </summary>
		private string defaultTextString;
		
		// whether a thumbnail is loaded if the PreviewHandler could not be loaded
		private bool loadThumbnail;
				
		/// <summary>
		/// Gets or sets the ItemIdList that is previewed. 
		/// </summary>
		[Browsable(false)]
		[Description("Gets or sets the absolute ItemIdList that is previewed.")]
		public ItemIdList ItemIdList
		{
			get
			{
				return thrd.itemIdList;
			}
			// Open runs first and does the loading. The notifier is then pointed at the new item
			// and enabled per AutomaticRefresh, which overrides the unconditional enabling at the
			// end of Open.
			set 
			{
				Open(value);
				if (value == null)
				{
					shellChangeNotifier.Enabled = false;
					return;
				}
			
				shellChangeNotifier.ItemIdList = value;
				shellChangeNotifier.Enabled = automaticRefresh;
			}
		}
		
		/// <summary>
		/// Gets or sets the path of the file that is currently displayed. 
		/// </summary>
		[Description("The Path property contains the full path of the file that is currently shown in the FilePreview control.")]
		[Category("ShellBrowser")]
		public virtual string Path 
		{
			get 
			{
				if (thrd.itemIdList != null && !thrd.itemIdList.IsInvalid)
					return thrd.itemIdList.Path;
				return null;
			}
			// A null or empty value clears the preview. A non-empty value that yields an invalid
			// ItemIdList throws FileNotFoundException before anything is changed.
			set 
			{
				ItemIdList tempItemIdList = null;
				if (!string.IsNullOrEmpty(value))
				{
					tempItemIdList = new ItemIdList(value);
				}
				else
				{
					tempItemIdList = null;
				}
				if (tempItemIdList != null)
					if (tempItemIdList.IsInvalid) throw new FileNotFoundException ("Cannot open: " + value);
				ItemIdList = tempItemIdList;
			}
		}
		
		private bool automaticRefresh = true;
		private ShellChangeNotifier shellChangeNotifier;
		/// <summary>
		/// Gets or sets a value indicating whether the FilePreview automatically refreshs when the selected file is changed. 
		/// </summary>
		[Description("Controls whether the component automatically reloads the preview when the file is changed. ")]
		[Category("ShellBrowser")]
		[Browsable(true)]
		[DefaultValue(true)]
		public bool AutomaticRefresh
		{
			get { return automaticRefresh; }
			set
			{
				// Applied to the notifier at once; the next ItemIdList assignment applies it
				// again.
				automaticRefresh = value;
				shellChangeNotifier.Enabled = automaticRefresh ;
			}
		}
		
		// PreviewHandler of loaded item
		private IShellPreviewHandler _shellPreviewHandler = null;
		internal IShellPreviewHandler ShellPreviewHandler 
		{
			get { return _shellPreviewHandler; }
			// Assigning the same instance does nothing. Any other assignment, including null,
			// unloads the previous handler first, so only one handler stays loaded. Open and Clear
			// rely on assigning null to release the current preview.
			set 
			{
				if (_shellPreviewHandler == value) return;
				
				if (_shellPreviewHandler != null)
				{
					_shellPreviewHandler.Unload();
				}
				_shellPreviewHandler = value;
			}
		}
		
		internal System.Threading.SynchronizationContext ThreadSynchronizationContext {
			get { return thrd.threadSynchronizationContext; }
		}
		
		/// <summary>
		/// Gets the current version of the ShellBrowser.
		/// </summary>
		[Description("The current version of the ShellBrowser.")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Category("ShellBrowser")]
		public string Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}
		
		#endregion
		
		#region constructor
		/// <summary>
		/// Records the creating thread's id and synchronization context;
		/// SynchronizationContext.Current may be null when that thread has none installed.
		/// </summary>
		private void Init()
		{
			int mainThreadID = Thread.CurrentThread.ManagedThreadId;
			thrd.ThreadId = mainThreadID;
			thrd.threadSynchronizationContext = SynchronizationContext.Current as System.Threading.SynchronizationContext;
			Log.LogDebugMessage(string.Format("ShellFilePreview created Version: {0}", this.Version));
			
		}
		/// <summary>
		/// Constructor. 
		/// </summary>
		public ShellFilePreview()
		{
			thrd.initState = null;
			defaultTextString = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.PREVIEW_SELECT_FILE);
			automaticRefresh = true;
			
			// The filter adds file change and delete events to the notifier's existing filter;
			// ShellChangeNotifierChange reacts only to events on the current path.
			shellChangeNotifier = new ShellChangeNotifier();
			shellChangeNotifier.Enabled = automaticRefresh;
			shellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>(ShellChangeNotifierChange);
			shellChangeNotifier.EventFilter |= NotificationEvents.FileChange | NotificationEvents.FileDelete;
			Init();
		}
		#endregion
		
		#region dispose
		/// <summary>
		/// Releases the preview handler and worker threads before the base control is disposed.
		/// </summary>
		protected override void Dispose(bool disposing) 
		{
			Log.LogDebugMessage("Disposing Preview");
			DisposeThreads();
			base.Dispose(disposing);
		}
		
		private void DisposeThreads()
		{
			Clear();
		
			FreeWorkerThreads();
		}
		#endregion
		
		#region PreviewHandler
		
		// checks whether PreviewHandlers are supported by the operating system and the registry contains the well-known registry values
		internal static Guid GetPreviewHandlerGuid(string extension)
		{
			// PreviewHandlers are only available in Vista or higher
			if(!ShellBrowser.IsVistaOrLater) 
			{
				Log.LogDebugMessage("PreviewHandlers are only available in Vista and higher");
				return Guid.Empty;
			}
			
			// {8895b1C6-B41F-4C1C-A562-0D564250836F}  Shell IPreviewHandler associated with a file type 
			// 
			// http://msdn.microsoft.com/en-us/library/cc144110(VS.85).aspx
			string previewHandlerKey = "{" + defaultPreviewHandlerGuid + "}";

			// 1. file extension
			// .aaa -> SystemFileAssociations\.pdf\shellex\{8895b1c6-b41f-4c1c-a562-0d564250836f}
			// 2. (if does not exist, PerceivedType) 
			// .doc -> SystemFileAssociations\Document\shellex\{8895b1c6-b41f-4c1c-a562-0d564250836f}

			RegistryKey sysFileExtensionKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension);
			
			// Both values pass through Convert.ToString, so once the extension key exists they are
			// strings, empty when the value is missing. They stay null only when the extension has
			// no key.
			object defaultValue = null;
			object perceivedType = null;
			if (sysFileExtensionKey != null)
			{
				defaultValue = Convert.ToString(sysFileExtensionKey.GetValue(null));
				perceivedType = Convert.ToString(sysFileExtensionKey.GetValue("PerceivedType"));
			}
			
			// Lookup order, first hit wins: the ProgID named by the extension's default value, the
			// extension itself, SystemFileAssociations\extension, then
			// SystemFileAssociations\PerceivedType, each under shellex\{…}.
			// ReadPreviewTypeFromRegistry tries the per-user classes before HKCR. Example: for
			// .abc whose default value is abcfile, the first probe is
			// abcfile\shellex\{8895b1c6-…}.
			RegistryKey testKey = null;
			if(defaultValue is string)
			{
				testKey = ReadPreviewTypeFromRegistry(string.Format(@"{0}\shellex\{1}", defaultValue as string, previewHandlerKey));
			}

			if (testKey == null)
				testKey = ReadPreviewTypeFromRegistry(string.Format(@"{0}\shellex\{1}", extension, previewHandlerKey));
			
			if (testKey == null)
				testKey = ReadPreviewTypeFromRegistry(string.Format(@"SystemFileAssociations\{0}\shellex\{1}", extension, previewHandlerKey));
			
			if (testKey == null)
			{
				if (perceivedType as string != null)
				{
					testKey = ReadPreviewTypeFromRegistry(string.Format(@"SystemFileAssociations\{0}\shellex\{1}", (perceivedType as string), previewHandlerKey));
				}
				if (testKey == null)
					return Guid.Empty;
			}
			// The key's default value is parsed as the handler's CLSID; new Guid throws if the
			// text is not in GUID format.
			string guid = Convert.ToString(testKey.GetValue(null));
			return new Guid(guid);
		}
		#endregion
		
		#region Init
		/// <summary>
		/// Fallback after a registered handler failed. It logs a hint when the process name
		/// contains vshost or a matching .vshost process is running, and for .pdf files it tries
		/// PdfPreviewHandler. Returns whether that load succeeded; the pdf handler stays in
		/// ShellPreviewHandler even when Load returns false.
		/// </summary>
		private bool CheckHostProcess()
		{
			bool customPreviewHandler = false;
			if (AppDomain.CurrentDomain.FriendlyName.Contains("vshost") || Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".vshost").GetLength(0) > 0)
			{
				string message = "The registered PreviewHandler could not be instantiated. \r\nTry disabling the hosting process in your project settings or close Visual Studio and run your progam from Explorer. \r\nSee Debug output for further information.";
				Log.LogMessage(message);
			}
			if (".pdf".Equals(RenneBex.IO.Path.GetExtension(thrd.itemIdList.Path), StringComparison.OrdinalIgnoreCase))
			{
				Log.LogDebugMessage("Loading PreviewHandler failed. Trying to load pdf file via pdf ocx control");
				ShellPreviewHandler = new PdfPreviewHandler(this);
				customPreviewHandler = ShellPreviewHandler.Load(this, thrd.itemIdList.Path, thrd.itemIdList);
			}
			return customPreviewHandler;
		}

		/// <summary>
		/// Fallback chain: a successfully loaded pdf handler is shown. Otherwise a thumbnail is
		/// shown only when the last LoadPreview event left LoadThumbnail set; otherwise no handler
		/// is shown and OnPaint draws defaultTextString.
		/// </summary>
		private void InitPreview()
		{
			bool CustomPreviewHandler = CheckHostProcess();
			
			if(CustomPreviewHandler)
			{
				ShellPreviewHandler.Show();
				return;
			}
			
			if(!loadThumbnail) 
				return;
				
			Log.LogDebugMessage("Loading PreviewHandler failed. Trying to load thumbnail of file.");
			ShowThumbnail();
		}
		
		/// <summary>
		/// Replaces the current handler, unloading it, with an ImagePreviewHandler that is loaded
		/// and shown for the current item.
		/// </summary>
		private void ShowThumbnail()
		{
			if (thrd.itemIdList == null)
				return;
			
			ShellPreviewHandler = new ImagePreviewHandler(this);
			
			ShellPreviewHandler.Load(this, this.Path, thrd.itemIdList);
			ShellPreviewHandler.Show();
		}
		#endregion
		
		#region preview loaded event handler
		
		
		
		/// <summary>
		/// Completion callback of CommonPreviewHandler, which may arrive after the selection moved
		/// on. A result for any item other than the current thrd.itemIdList is unloaded and
		/// dropped, so a slow load never replaces a newer preview. On success the handler becomes
		/// current and is shown, then AfterPreviewLoaded fires; a COMException from Show releases
		/// it and sets the not-possible text.
		/// </summary>
		void OnLoadedPreviewHandler(IShellPreviewHandler shellPreviewHandler, ItemIdList item, bool success, Exception ex)
		{
			Log.LogDebugMessage(string.Format("Id {2}, Thread {1}: Loading finished {0}", item.Path, Thread.CurrentThread.ManagedThreadId, "-"));

			if(success)
			{
				if (item != thrd.itemIdList) 
				{
					shellPreviewHandler.Unload();
					return;
				}
				
				this.ShellPreviewHandler = shellPreviewHandler;
				try
				{
					ShellPreviewHandler.Show();
					OnAfterPreviewLoaded(new EventArgs());
				}
				catch(COMException comException)
				{
					Log.LogException("Loading file failed", comException as COMException);
					ShellPreviewHandler = null;
					defaultTextString = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.PREVIEW_NOT_POSSIBLE);
				}
			}
			else
			{
				// Loading file failed
				shellPreviewHandler.Unload();
				
				// No exception selects the no-preview-available text; an exception selects the
				// not-possible text.
				if(ex == null)
				{
					defaultTextString = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.PREVIEW_NO_PREVIEW_AVAILABLE);
				}
				else
				{
					defaultTextString = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.PREVIEW_NOT_POSSIBLE);
				}
				
				// Fallbacks are attempted only for the item that is still current.
				if(item == thrd.itemIdList) 
				{
					InitPreview();
				}
			}
		}
		#endregion
		
		#region Utils
		/// <summary>
		/// Reopening an item equal to the current one does nothing; FullRefresh clears the item
		/// first to force a reload.
		/// </summary>
		protected virtual void Open(ItemIdList fileItemIdList)
		{
			if(thrd.itemIdList != null && thrd.itemIdList.Equals(fileItemIdList))
				return;
			
			// An invalid item is treated as null, which clears the preview below.
			if(fileItemIdList != null && fileItemIdList.IsInvalid) fileItemIdList = null;
			
			// The item is recorded before the Enabled check, so a disabled control still remembers
			// it and OnEnabledChanged reloads it through FullRefresh once re-enabled.
			thrd.itemIdList = fileItemIdList;
			
			if(!Enabled) return;
			
			if(this.DesignMode) 
			{
				defaultTextString = !string.IsNullOrEmpty( Path ) ? Path : this.Name;
				return;
			}
			
			if (thrd.itemIdList == null)
			{
				Clear();
				defaultTextString = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.PREVIEW_SELECT_FILE);
				Invalidate();
				return;
			}
			LoadPreviewEventArgs loadPreviewEventArgs = null;
			
			Log.LogDebugMessage(string.Format("Opening file: {0}", thrd.itemIdList == null ? "null" : thrd.itemIdList.Path));
			
			try
			{
				// Unloads the previous handler before anything new is loaded.
				ShellPreviewHandler = null;
				// True when a custom handler was shown or a handler GUID remains. With a GUID,
				// AfterLoadPreview starts the asynchronous load; the text is then emptied so
				// OnPaint draws nothing over the preview.
				if(LoadCustomPreviewHandler(ref loadPreviewEventArgs))
				{
					AfterLoadPreview(loadPreviewEventArgs.PreviewHandlerGuid, loadPreviewEventArgs.CustomPreviewHandler);
					defaultTextString = string.Empty;
				}
			}
			finally 
			{
				// Runs even if loading throws, so the control repaints and the notifier watches
				// the new item.
				Invalidate();
				shellChangeNotifier.ItemIdList = thrd.itemIdList;
				shellChangeNotifier.Enabled = true;
			}
		}
		
		/// <summary>
		/// Checks whether the given item is an existing file that can be previewed
		/// </summary>
		/// <param name="item">the item to check</param>
		/// <returns>true, if the item can be previewed, otherwise false</returns>
		private bool CanPreview(ItemIdList item)
		{
			// Requires a valid, non-folder item whose non-empty path exists as a file and does not
			// end in .lnk, compared case-insensitively.
			bool canPreview = item != null && !item.IsInvalid && !item.IsFolder;
			if (canPreview)
			{
				canPreview = !string.IsNullOrEmpty(item.Path) && RenneBex.IO.File.Exists(item.Path) && !".lnk".Equals(RenneBex.IO.Path.GetExtension(item.Path), StringComparison.OrdinalIgnoreCase);
			}
			return canPreview;
		}
		
		#region LoadPreviewEvent
		/// <summary>
		/// Loads the current selected item
		/// </summary>
		/// <param name="args">arguments, which are set, depending on the registered eventhandlers</param>
		/// <returns>true, if a custom previewhandler was loaded or a PreviewHandler guid is set, otherwise false</returns>
		private bool LoadCustomPreviewHandler(ref LoadPreviewEventArgs args)
		{
			if (!CanPreview(thrd.itemIdList))
			{
				defaultTextString = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.PREVIEW_NO_PREVIEW_AVAILABLE);
				return false;
			}
			
			// Even if this event is not handled, we still try to determine a registered PreviewHandler for the extension
			args = new LoadPreviewEventArgs(thrd.itemIdList.Path);
			// Handlers may set CustomPreviewHandler, LoadThumbnail or PreviewHandlerGuid on args;
			// the ref parameter hands the same object back so Open can read the chosen GUID.
			OnLoadPreview(args);

			// Kept for InitPreview, which consults it when a registered handler later fails.
			loadThumbnail = args.LoadThumbnail;
			if (args.CustomPreviewHandler != null)
			{
				// Make sure to call Show() and Load() of the PreviewHandler
				args.CustomPreviewHandler.Load(this, thrd.itemIdList.Path, thrd.itemIdList);
				args.CustomPreviewHandler.Show();
				ShellPreviewHandler = args.CustomPreviewHandler;
				return true;
			}
			
			// LoadThumbnail overrides any GUID, so a thumbnail is shown instead of starting a
			// registered handler.
			if (args.LoadThumbnail)
				args.PreviewHandlerGuid = null;
			
			if (args.PreviewHandlerGuid.HasValue)
				return true;
			
			// Returns false after showing the thumbnail, so Open skips AfterLoadPreview and keeps
			// this text.
			defaultTextString = ShellApi.GetShell32ResourceString(RES_ID_SHELL32.PREVIEW_NO_PREVIEW_AVAILABLE);
			ShowThumbnail();
			return false;
		}
		#endregion
		
		/// <summary>
		/// Clears the current loaded File/image
		/// </summary>
		public virtual void Clear() 
		{
			// Clearing the item means the next Open with the same item loads it again, because
			// Open's equality shortcut no longer matches.
			thrd.itemIdList = null;
			ShellPreviewHandler = null;
		}
		
		#region IShellChangeNotify
		private void ShellChangeNotifierChange(object sender, ChangeNotificationEventArgs e)
		{
			// Only events for the currently shown path trigger a reload.
			if(PathCollection.SamePath(e.Path1, this.Path))
			{
				// For a rename the item is rebuilt from the new path, Path2, before refreshing.
				if((e.Event & ChangeNotification.FILE_RENAMED) > 0)
				{
					thrd.itemIdList = new ItemIdList(e.Path2);
				}
				FullRefresh();
			}
		}
		#endregion
		
		#region IShellControl
		/// <summary>
		/// Refresh current view; use Smart Refresh to avoid unnecessary refreshings
		/// </summary>
		public void Refresh(RefreshLevel pLevel) 
		{
			Refresh(pLevel, null);
		}

		public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList) 
		{
			// Only the enum's default value triggers a reload; other levels do nothing here.
			if (pLevel == default(RefreshLevel))
				FullRefresh();
		}

		/// <summary>
		/// Full refresh
		/// </summary>
		public void FullRefresh() 
		{
			// Saves the item, clears it so Open's same-item shortcut does not apply, then
			// reassigns it through the setter to reload from scratch and re-arm the notifier.
			ItemIdList tempItemIdList = thrd.itemIdList;
			Clear();
			ItemIdList = tempItemIdList;
		}
		
		/// <summary>
		/// reload picture/file
		/// </summary>
		public void SmartRefresh()
		{
			// Passes RefreshLevel.Smart, so this reloads only if Smart is the enum's default
			// value.
			Refresh(RefreshLevel.Smart, null);
		}

		/// <summary>
		/// Changes selected a folder
		/// </summary>
		/// <param name="p_ItemIdList"></param>
		public void FolderChanged(ItemIdList p_ItemIdList) 
		{
			// The item is dropped and the handler unloaded.
			Clear();
		}

		/// <summary>
		/// Changes selected a file
		/// </summary>
		/// <param name="p_ItemIdList"></param>
		public void SelectedFileChange(ItemIdList p_ItemIdList) 
		{
			this.ItemIdList = p_ItemIdList;
		}

		/// <summary>
		/// Navigates upper
		/// </summary>
		/// <returns></returns>
		public bool GoUp() 
		{
			// There is no hierarchy to navigate, so this always reports that no navigation
			// happened.
			return false;
		}
		#endregion
		
		#region ShellControlConnector
		private ShellControlConnector shellControlConnector;
		/// <summary>
		/// Gets or sets the ShellControlConnector 
		/// </summary>
		[Browsable(true)]
		[Category("ShellBrowser")]
		[Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls")]
		public ShellControlConnector ShellControlConnector 
		{
			get 
			{
				return this.shellControlConnector; 
			}
			// The old connector is deregistered before the new one is registered, also when the
			// same connector is assigned again.
			set 
			{
				if (this.shellControlConnector != null)
					this.shellControlConnector.DeregisterShellControl(this);
				this.shellControlConnector = value;
				if (this.shellControlConnector != null)
					this.shellControlConnector.RegisterShellControl(this);
			}
		}
		#endregion
		
		#region ISupportInitialize
		/// <summary>
		/// Called before object initialization
		/// </summary>
		public void BeginInit()
		{
			thrd.initState = true;
		}
		/// <summary>
		/// Called after object initialization
		/// </summary>
		public void EndInit()
		{
			// Marks initialization complete, then raises Initialized synchronously.
			thrd.initState = false;
			if(thrd.dgInitialized != null) 
			{
				thrd.dgInitialized(this, new EventArgs());
			}
		}

		/// <summary>
		/// When object is initialized
		/// </summary>
		public event EventHandler Initialized
		{
			add
			{
				thrd.dgInitialized = Delegate.Combine(thrd.dgInitialized, value) as EventHandler;
			}
			remove
			{
				thrd.dgInitialized = Delegate.Remove(thrd.dgInitialized, value) as EventHandler;
			}
		}

		/// <summary>
		/// Returns true, if control is complete initialized
		/// </summary>
		[Browsable(false)]
		public bool IsInitialized
		{
			get {
				// True only after EndInit; a control never put through BeginInit and EndInit
				// reports false.
				return thrd.initState == false ? true : false;
			}
		}
		#endregion
		#endregion
	}
}
