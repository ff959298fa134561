using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>
	/// ShellBrowser class.
	/// </summary>
	[DefaultEvent("ContextMenuItemSelected")]
	[Description("This class is used as a wrapper around the Win32 shell API.")]
	[ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.ShellBrowserIcon16.gif")]
	public partial class ShellBrowser : Component
	{
		/// <summary>The maximum supported columns</summary>
		public const int MAX_COLUMNS = 290;

		internal const int MaxColumnIndex = 289;

		private const int InvalidIndex = -1;
		private const int STREAM_SEEK_SET = 0;
		private const int STREAM_SEEK_CUR = 1;

		IShellFolder _IShellFolder;
		IShellFolder2 _IShellFolder2;
		ItemIdList _FolderIdList;
		ItemIdList _ObjectIdList;
		ItemIdList _absoluteItemIdList;
		bool _FileSystemOnly;
		Regex _FilterRegEx;
		bool _ReadOnly;
		bool _ShowErrorMessages;

		/// <summary>
		/// Whether operation events are marshalled back onto the creator thread
		/// </summary>
		private static bool _UseAsyncOperation = true;
		private static ThumbnailUnavailableHandler _TUH;

		/// <summary>
		/// COM thread synchronization
		/// </summary>
		static int _iComThreadCount = 0;
		static object _oShlObjCreateComThread;
		static System.Version _oWindowsVersion;
		static bool? _isWindows7OrLater = null;
		static bool _isVistaOrLater;
		static bool _isVistaOrLaterKnown;

		private bool _hasSubFolders;

		/// <summary>
		/// Handler for operation events.
		/// </summary>
		private EventHandler operationHandler;

		ErrorModes _errorMode;
		int _subFoldersState;
		string _filter;
		StringCollection m_multiObjects;
		IEnumIDList _enumIDList;

		// es/et: licence refused / checked; er: PresentationFramework is loaded.
		bool _showShellContextMenuOnTop;
		bool es;
		bool et;
		bool _shellDetailsUnavailable;
		static bool? er;
		Control _parentControl;
		EventHandler<ContextMenuItemSelectedEventArgs> _contextMenuItemSelected;
		EventHandler<BeforeShellCommandEventArgs> _beforeShellCommand;

		/// <summary>
		/// Initializes the <see cref="ShellBrowser"/> class.
		/// </summary>
		static ShellBrowser()
		{
			// Initalize com thread synchronization
			if (IsVistaOrLater && Environment.Version.Major == 4 && _oShlObjCreateComThread == null)
			{
				// The shell thread reference is created once per process: the static constructor
				// runs once, and the null check keeps a second creation from replacing the stored
				// reference. It is only attempted on Vista or later under a version 4 runtime.
				if (ShellApi.Succeeded(ShellApi.NativeMethods.SHCreateThreadRef(ref _iComThreadCount, out _oShlObjCreateComThread)))
				{
					// The reference is registered with the shell only after creation succeeded; a
					// failed create leaves the thread without a registered reference.
					ShellApi.NativeMethods.SHSetThreadRef(_oShlObjCreateComThread);
				}
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ShellBrowser"/> class.
		/// Class constructor.
		/// </summary>
		public ShellBrowser()
		{
			_errorMode = ErrorModes.FailCriticalErrors;
			_FolderIdList = new ItemIdList();
			_ObjectIdList = new ItemIdList();
			_subFoldersState = -1;
			_filter = string.Empty;
			m_multiObjects = new StringCollection();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ShellBrowser"/> class.
		/// Class constructor.
		/// </summary>
		/// <param name="p_ShellFolder">
		/// Defines the <see cref="ShellFolder"/> property.
		/// </param>
		public ShellBrowser(ShellFolder p_ShellFolder)
		{
			_errorMode = ErrorModes.FailCriticalErrors;
			_FolderIdList = new ItemIdList();
			_ObjectIdList = new ItemIdList();
			_subFoldersState = -1;
			_filter = string.Empty;
			m_multiObjects = new StringCollection();

			try
			{
				// A special folder that cannot be resolved raises ArgumentException here; it is
				// swallowed so the browser is still constructed, just with no active folder.
				SpecialFolder = p_ShellFolder;
			}
			// Ignore exceptions while setting active special folder if no Desktop item is there
			catch (ArgumentException)
			{
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ShellBrowser"/> class.
		/// Class constructor.
		/// </summary>
		/// <param name="ObjectPath">
		///  Defines the <see cref="string ObjectPath"/> property.
		/// </param>
		public ShellBrowser(string ObjectPath)
		{
			_errorMode = ErrorModes.FailCriticalErrors;
			_FolderIdList = new ItemIdList();
			_ObjectIdList = new ItemIdList();
			_subFoldersState = -1;
			_filter = string.Empty;
			m_multiObjects = new StringCollection();
			this.ObjectName = ObjectPath;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ShellBrowser"/> class.
		/// Class constructor.
		/// </summary>
		/// <param name="ActiveShellObject">
		/// Defines the <see cref="ItemIdList ActiveShellObject"/> property.
		/// </param>
		public ShellBrowser(ItemIdList ActiveShellObject)
		{
			_errorMode = ErrorModes.FailCriticalErrors;
			_FolderIdList = new ItemIdList();
			_ObjectIdList = new ItemIdList();
			_subFoldersState = -1;
			_filter = string.Empty;
			m_multiObjects = new StringCollection();
			AbsoluteItemIdList = ActiveShellObject;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ShellBrowser"/> class.
		/// Class constructor.
		/// </summary>
		/// <param name="copyBrowser">
		///  Defines the <see cref="ShellBrowser copyBrowser"/> property.
		/// </param>
		public ShellBrowser(ShellBrowser copyBrowser) : this()
		{
			// A null source yields a browser in the default state set up by the parameterless
			// constructor.
			if (copyBrowser == null)
			{
				return;
			}

			ShowErrorMessages = copyBrowser.ShowErrorMessages;
			FileSystemOnly = copyBrowser.FileSystemOnly;
			ReadOnly = copyBrowser.ReadOnly;
			ShowShellContextMenuOnTop = copyBrowser.ShowShellContextMenuOnTop;
			Filter = copyBrowser.Filter;
			// The folder is copied last, after the filter and flags, so the new folder is taken on
			// with the copied settings already in place.
			FolderIdList = copyBrowser.FolderIdList;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="ShellBrowser"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Assigning null through the property also drops the cached IShellFolder2 and
				// clears the subfolder flag before the lists are released.
				Interface = null;
				_enumIDList = null;
				IShellFolder2 = null;

				_FolderIdList = null;
				_ObjectIdList = null;
				_absoluteItemIdList = null;
			}
			finally
			{
				// Runs even if releasing the shell interfaces throws, so the base component is
				// always disposed.
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a operetion thread should marshall events back onto the creator thread
		/// </summary>
		/// <value><c>true</c> if async operation is allowed; otherwise, <c>false</c>.</value>
		public static bool AsyncOperations
		{
			get { return _UseAsyncOperation; }
			set { _UseAsyncOperation = value; }
		}

		internal static ThumbnailUnavailableHandler ThumbnailUnavailableHandler
		{
			get { return _TUH; }
			set { _TUH = value; }
		}

		// Version property
		/// <summary>
		/// Gets the <see cref="Version"/>.
		/// </summary>
		[Browsable(true)]
		[Category("ShellBrowser")]
		[Description("The current version of the ShellBrowser.")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public string Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		// FolderIDList
		/// <summary>
		/// Gets the <see cref="FolderIdList"/>.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ItemIdList FolderIdList
		{
			get { return _FolderIdList; }
			set
			{
				// The active object is kept, so callers can put back a saved object and folder in
				// either order. A list that cannot be bound to a folder throws
				// DirectoryNotFoundException, as the callers expect. Enumeration starts again even
				// for the same folder.
				IShellFolder folder = value == null ? null : value.BindToFolder();
				if (value != null && folder == null)
					throw new System.IO.DirectoryNotFoundException("The folder " + value.Path + " cannot be found.");
				_absoluteItemIdList = null;
				_subFoldersState = -1;
				_FolderIdList = value;
				Interface = folder;
				Reset();
			}
		}

		// OtherObjectIdList
		/// <summary>
		/// Gets or sets the <see cref="ItemIdList"/>.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ItemIdList ItemIdList
		{
			get { return _ObjectIdList; }
			set
			{
				// The absolute list is cached as folder plus item; any change to the item must
				// drop the cache or the stale combined path would be returned.
				if (_absoluteItemIdList != null) _absoluteItemIdList = null;
				_ObjectIdList = value;
				// A new item invalidates any change index that was begun, so it returns to the -1
				// "none" state.
				_subFoldersState = -1;
			}
		}

		// Hlp-functions
		/// <summary>
		/// Check if the object is valid
		/// </summary>
		/// <param name="p_ThrowException">
		///  Defines the <see cref="bool p_ThrowException"/> property.
		/// </param>
		/// <returns>The <see cref="bool"/> <see langword="true"/> if valid; otherwise <see langword="false"/></returns>
		protected internal bool CheckIfValid(bool p_ThrowException)
		{
			// Requires an active object as well as an active folder.
			return CheckIfValid(p_ThrowException, false);
		}

		protected internal bool CheckIfValid(bool p_ThrowException, bool p_FolderOnly)
		{
			// A folder must be active in every case; with no valid folder nothing else is checked.
			if (_FolderIdList == null || _FolderIdList.IsInvalid)
			{
				if (p_ThrowException)
				{
					throw new InvalidOperationException("An operation was performed when no folder was active");
				}
				else
				{
					return false;
				}
			}

			if (p_FolderOnly)
			{
				return true;
			}

			// With a valid folder, any one of these is enough: a valid single item, at least one
			// path in MultiObjects, or the Desktop as the active folder. The Desktop counts
			// because it is the namespace root and has no parent item.
			if (this.ItemIdList != null && !this.ItemIdList.IsInvalid)
			{
				return true;
			}

			if (m_multiObjects.Count != 0)
			{
				return true;
			}

			if (SpecialFolder == ShellFolder.Desktop)
			{
				return true;
			}

			if (p_ThrowException)
			{
				throw new InvalidOperationException("An operation was performed when no object was active");
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="ItemIdList"/>.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ItemIdList AbsoluteItemIdList
		{
			get
			{
				if (CheckIfValid(false) == false)
				{
					return null;
				}

				// Built lazily and cached; the ItemIdList setter clears the cache when the item
				// changes.
				if (_absoluteItemIdList == null && _FolderIdList != null)
				{
					_absoluteItemIdList = _FolderIdList.Concat(this.ItemIdList);
				}

				return _absoluteItemIdList;
			}
			set
			{
				if (value == null || value.IsInvalid)
				{
					ItemIdList = null;
					return;
				}

				// The Desktop is the root and has no parent, so it becomes the folder with no
				// object; any other list is split into its parent folder and its last item.
				if (value.Count == 0)
				{
					FolderIdList = value;
					ItemIdList = null;
					return;
				}

				FolderIdList = value.Parent;
				ItemIdList = value.LastPart();
			}
		}

		// IShellFolder
		/// <summary>
		/// Gets the <see cref="IShellFolder"/>.
		/// </summary>
		internal IShellFolder Interface
		{
			get { return _IShellFolder; }
			private set
			{
				// Assigning the same interface again does nothing, so the enumeration is not reset
				// without need.
				if (_IShellFolder != value)
				{
					_IShellFolder2 = null;
					_hasSubFolders = false;

					// The enumeration is reset before the new interface is stored.
					Reset();

					_IShellFolder = value;
				}
			}
		}

		// IShellFolder2
		/// <summary>
		/// Gets the <see cref="IShellFolder2"/>.
		/// </summary>
		internal IShellFolder2 IShellFolder2
		{
			get
			{
				if (_IShellFolder2 == null)
				{
					// Queried once from the current interface and cached; the Interface setter
					// clears the cache when the folder changes. Stays null if the folder does not
					// implement IShellFolder2.
					_IShellFolder2 = Interface as IShellFolder2;
				}
				return _IShellFolder2;
			}

			private set { _IShellFolder2 = value; }
		}

		// FileSystemOnly
		/// <summary>
		/// Gets or sets a value indicating whether <see cref="FileSystemOnly"/> is enabled.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue(false)]
		[Description("If set to 'true', only file system objects with a valid file system path will be returned by the Next() method.")]
		public bool FileSystemOnly
		{
			get { return _FileSystemOnly; }
			set { _FileSystemOnly = value; }
		}

		// Filter
		/// <summary>
		/// Gets or sets the <see cref="Filter"/>.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue("")]
		[Description("Define a filter like *.txt so that only certain files will be enumerated")]
		public string Filter
		{
			get { return _filter; }
			set
			{
				// Null is stored as an empty string so the getter never returns null; the regex is
				// still built from the raw value.
				_filter = value == null ? String.Empty : value;
				_FilterRegEx = Filter2Regex(value);
			}
		}

		// Folder
		/// <summary>
		/// Gets or sets the <see cref="Folder"/>.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("The file system path of the currently active folder. Use Folder to specify the path of the folder, which should be browsed or to get the path that is currently active.")]
		public string Folder
		{
			get
			{
				if (_FolderIdList == null)
				{
					return string.Empty;
				}

				var FolderPath = _FolderIdList.Path;

				// An empty path, as for virtual folders without a file system path, is returned
				// unchanged and gets no trailing delimiter.
				if (FolderPath.Length > 0)
				{
					FolderPath = PathCollection.IncludeTrailingPathDelimiter(FolderPath);
				}

				return FolderPath;
			}
			set
			{
				// Setting the same non-empty path is a no-op. An empty value is not
				// short-circuited, so it still goes through parsing.
				if (PathCollection.SamePath(value, Folder) && !string.IsNullOrEmpty(value))
				{
					return;
				}

				var Temp = Folder;
				var NewFolderIdList = new ItemIdList(value);

				if (NewFolderIdList.IsInvalid)
				{
					// The previous path is assigned back through this setter before reporting the
					// failure.
					Folder = Temp;

					if (this.ShowErrorMessages)
					{
						// The exception is thrown only when ShowErrorMessages is set; otherwise an
						// invalid path is ignored silently.
						throw new DirectoryNotFoundException(value);
					}

					return;
				}

				FolderIdList = NewFolderIdList;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="FullPath"/>.
		/// </summary>
		[Browsable(false)]
		public string FullPath
		{
			get { return AbsoluteItemIdList == null ? string.Empty : AbsoluteItemIdList.Path; }
			set { ObjectName = value; }
		}

		// SpecialFolder
		/// <summary>
		/// Gets or sets the <see cref="SpecialFolder"/>.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Get or set a special folder as the currently active folder")]
		public ShellFolder SpecialFolder
		{
			get { return FolderIdList.SpecialFolder; }
			set
			{
				// Unknown, FileSystemFolder and Invalid name no concrete location, so they are
				// ignored and the active folder stays as it is.
				if (value == ShellFolder.Unknown)
					return;

				if (value == ShellFolder.FileSystemFolder)
					return;

				if (value == ShellFolder.Invalid)
					return;

				// The Documents library is only requested on Windows 7 or later; on earlier
				// systems the request is ignored.
				if (IsWindows7OrLater == false && value == ShellFolder.DocumentsLibrary)
					return;

				// The Desktop uses the shared Desktop list instead of resolving a new one.
				FolderIdList = value == ShellFolder.Desktop ? ItemIdList.DesktopItemIdList : new ItemIdList(value);
			}
		}

		// SpecialObject
		/// <summary>
		/// Gets or sets the <see cref="SpecialObject"/>.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Get or set a special object as the currently active object")]
		public ShellFolder SpecialObject
		{
			// Returns Unknown when no folder or object is active instead of dereferencing a null
			// absolute list.
			get { return CheckIfValid(false) == false ? ShellFolder.Unknown : AbsoluteItemIdList.SpecialFolder; }
			set
			{
				if (value != ShellFolder.Desktop)
					if (value != ShellFolder.Unknown)
						AbsoluteItemIdList = new ItemIdList(value);
					else
						return;
				else
					// Cannot set the desktop as the current object. Use the FolderIdList property to set the
					// desktop folder as the current folder.		
					throw new InvalidOperationException("The Desktop cannot be the active object as it is the root of the shell namespace and has no parent.");
			}
		}

		// MultiObjects
		/// <summary>
		/// Gets the <see cref="MultiObjects"/>.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Full path of one or more file system objects to show the context menu or invoke context menu commands for multiple files or folders.")]
		public StringCollection MultiObjects
		{
			get { return m_multiObjects; }
		}
	}
}
