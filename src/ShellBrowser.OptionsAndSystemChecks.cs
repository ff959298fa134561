using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows.Forms;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using RenneBex.IO;

namespace RenneBex
{
	public partial class ShellBrowser : Component
	{
		#region ObjectName
		/// <summary>
		/// Name of the currently active object in the file system
		/// </summary>
		[Description("Name of the currently active object in the file system"), Category("ShellBrowser")]
		public string ObjectName
		{
			get
			{
				// The parsing name relative to the folder, which for file system objects is the
				// file name with its extension.
				return GetItemDisplayName(SHGNO.SHGDN_INFOLDER | SHGNO.SHGDN_FORPARSING);
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				if (value.Length == 0)
				{
					this.ItemIdList = null;
					return;
				}
				// Paths longer than three characters lose a trailing delimiter; a drive root such
				// as "C:\" keeps it so it still counts as a drive.
				if (value.Length > 3)
					value = PathCollection.ExcludeTrailingPathDelimiter(value);
				// A value with a directory separator is a full path: the folder is switched to its
				// parent and the setter is re-entered with the bare file name.
				if (value.Contains(Path.DirectorySeparatorChar.ToString()))
				{
					if (PathCollection.IsDrive(value))
					{
						// Selecting the drive that is already the folder does nothing, so
						// SelectParent is only called on a real change.
						if (!Folder.Equals(value, StringComparison.CurrentCultureIgnoreCase))
						{
							Folder = value;
							SelectParent();
						}
						return;
					}
					try
					{
						string directoryPath;
						directoryPath = Path.GetDirectoryName(value);
						// The folder ID list is rebuilt only when the parent differs from the
						// current folder, so repeated selections in one folder reuse it.
						if ((!string.IsNullOrEmpty(directoryPath)) && (!PathCollection.SamePath(directoryPath, Folder)))
							this.FolderIdList = new ItemIdList(Path.GetDirectoryName(value));
						if (this.FolderIdList.IsInvalid)
							throw new System.IO.FileNotFoundException("Cannot find object " + value);
						// Recursive call with a name that has no separator, so it takes the lookup
						// path below against the new folder.
						this.ObjectName = Path.GetFileName(value);
					}
					catch (System.IO.PathTooLongException)
					{
					}
					// An over-long path is ignored without changing the selection or raising an
					// error.
					return;
				}

				if (Interface == null)
					throw new InvalidOperationException("ShellBrowser.ObjectName: There is no active shell folder for which the command could be executed");

				// Critical-error dialogs (for example for an empty removable drive) are suppressed
				// only for the duration of the lookup.
				using (ChangeErrorMode changeErrorMode = new ChangeErrorMode(ErrorModes.FailCriticalErrors))
				{
					ItemIdList = ItemIdList.Create(Interface, value);
				}

				// A direct parse by name succeeded, so no enumeration is needed.
				if (this.ItemIdList != null && !this.ItemIdList.IsInvalid)
					return;

				try
				{
					// Fallback: enumerate the folder and compare against both the object name and
					// the shell display name, so a name with hidden extension can still match.
					while ((Interface != null) && Next())
					{
						if (PathCollection.SamePath(value, ObjectName) || PathCollection.SamePath(value, GetShellObjectName()))
						{
							// Enumeration is reset on a match so later walks start from the
							// beginning.
							Reset();
							return;
						}
					}
				}
				catch (SystemException) { }
				// Reached both when nothing matched and when enumeration threw a SystemException;
				// the browser is left on no item rather than on the last one the walk reached.
				this.ItemIdList = null;
				throw new System.IO.FileNotFoundException("Cannot find object " + value + " in folder: " + Folder);
			}
		}
		#endregion

		#region ReadOnly
		/// <summary>
		/// If set to 'true', context menu operations that make changes 
		/// to the file system will not be executed.
		/// </summary>
		[Description("If set to 'true', context menu operations that make changes to the file system " +
			"will not be executed."), Category("ShellBrowser"), DefaultValue(false)]
		public bool ReadOnly
		{
			get
			{
				return this._ReadOnly;
			}
			set
			{
				this._ReadOnly = value;
			}
		}
		#endregion

		#region ShowErrorMessages
		/// <summary>
		/// If set to to 'true', error messages will be shown to the user. 
		/// If set to 'false', error messages will be suppressed.
		/// </summary>
		[Description("If set to to 'true', error messages will be shown to the user. If set to 'false', error messages will be suppressed."),
		Category("ShellBrowser")]
		public bool ShowErrorMessages
		{
			get
			{
				// Error messages are shown exactly when FailCriticalErrors is not set in the error
				// mode.
				return ((this._errorMode & ErrorModes.FailCriticalErrors) == 0);
			}
			set
			{
				this._errorMode = (value ? 0 : ErrorModes.FailCriticalErrors);
			}
		}
		#endregion

		#region DefaultSortColumn
		/// <summary>
		/// DEPRECATED: Added for compatibility reasons. Do not use
		/// </summary>
		[Category("ShellBrowser")]
		public int DefaultSortColumn
		{
			get
			{
				return 0;
			}
		}
		#endregion

		#region ContextMenuOnTop
		/// <summary>
		/// Decides if the shell context menu is added above or below the supplied ContextMenuStrip.
		/// </summary>
		[Description("Decides if the shell context menu is added above or below the supplied ContextMenuStrip."),
		Category("ShellBrowser"), DefaultValue(false)]
		public bool ShowShellContextMenuOnTop
		{
			get
			{
				return this._showShellContextMenuOnTop;
			}
			set
			{
				this._showShellContextMenuOnTop = value;
			}
		}
		#endregion membervariable

		#region SHELLBROWSE EVENT HANDLING

		#region membervariables
		/// <summary>
		/// Returns the window handle for the main application (0 if called from non-UI controls)
		/// </summary>
		/// <param name="p_HandleRequired">Specifies if the handle is required at all costs</param>
		/// <returns>Window handle or IntPtr.Zero</returns>
		protected IntPtr GetWindowHandle(bool p_HandleRequired)
		{
			// With error messages suppressed no parent window is ever returned, so dialogs that
			// need one get IntPtr.Zero.
			if (!this.ShowErrorMessages)
				return IntPtr.Zero;

			if (p_HandleRequired)
				return Process.GetCurrentProcess().MainWindowHandle;

			// Without a parent control, network folders and drive roots get no window.
			if (this._parentControl == null)
			{
				if (this.FolderIdList == null)
					return IntPtr.Zero;

				// If we work on network paths, there is no window for the object
				if (this.FolderIdList.IsInNetwork)
					return IntPtr.Zero;

				if (PathCollection.IsDrive(this.FolderIdList.Path))
					return IntPtr.Zero;
			}

			// Only ZIP folders get the main window here; every other case returns IntPtr.Zero.
			if (HasFileExtension(Folder, ".ZIP"))
				return Process.GetCurrentProcess().MainWindowHandle;
			return IntPtr.Zero;
		}
		#endregion

		internal static void ThrowError(string message, bool alwaysShow, Exception e) => ShowError(message, alwaysShow, e);
		internal static void Error(string message, bool alwaysShow, Exception e) => ShowError(message, alwaysShow, e);
		internal static void MsgBox(string message, bool alwaysShow, Exception e) => ShowError(message, alwaysShow, e);

		internal static void ShowError(string message, bool alwaysShow, Exception e)
		{
			string caption;

			// Without an exception the message is shown only when alwaysShow is set.
			if (e == null && !alwaysShow)
				return;

			// Get the caption from the windows form
			caption = (Application.OpenForms.Count > 0) ? Application.OpenForms[0].Text : string.Empty;
			if (e == null)
			{
				MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			MessageBox.Show(message + "\r\n" + e.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		#endregion

		#region OperatingSystemInfo
		/// <summary>
		/// Returns 'true' if the operating system version running is more
		/// than or equal to Windows XP
		/// </summary>
		public static bool IsXpOrLater
		{
			get
			{
				return Environment.OSVersion.Version >= new Version(5, 1);
			}
		}

		/// <summary>
		/// True under Mono, whose Windows Forms the controls meet in a few places of their own.
		/// </summary>
		internal static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

		/// <summary>
		/// Returns 'true' if the operating system version running is more
		/// than or equal to Windows Vista 
		/// </summary>
		public static bool IsVistaOrLater
		{
			get
			{
				return Environment.OSVersion.Version.Major >= 6;
			}
		}

		/// <summary>
		/// Returns 'true' if the operating system version running is more
		/// than or equal to Windows 7
		/// </summary>
		public static bool IsWindows7OrLater
		{
			get
			{
				return Environment.OSVersion.Version >= new Version(6, 1);
			}
		}

		/// <summary>
		/// Returns 'true' if the operating system version running is more
		/// than or equal to Windows 8 
		/// </summary>
		public static bool IsWindows8OrLater
		{
			get
			{
				return Environment.OSVersion.Version >= new Version(6, 2);
			}
		}

		/// <summary>
		/// Returns 'true' if the operating system version running is more
		/// than or equal to Windows 10 
		/// </summary>
		public static bool IsWindows10OrLater
		{
			get
			{
				if (_oWindowsVersion == null)
				{
					// The registry major and minor values are preferred over
					// Environment.OSVersion; when the major value is missing the OSVersion value
					// is used. The result is cached in _oWindowsVersion for the process lifetime.
					var major = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null);
					if (major != null)
						_oWindowsVersion = new Version((int)major, (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMinorVersionNumber", 0));
					else
						_oWindowsVersion = Environment.OSVersion.Version;
				}
				return _oWindowsVersion >= new Version(10, 0);
			}
		}

		/// <summary>
		/// Returns 'true' if the explorer window is setup to not show 
		/// file extensions
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults"), SuppressMessage("Microsoft.VisualStudio.CodeQuality.Analyzers", "CA2202:Do not dispose objects multiple times")]
		public static bool FileExtensionsHidden
		{
			get
			{
				// Check registry key
				RegistryKey key = null;
				int keyVal = 0;
				key = (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Resources.ExtensionsHiddenKey));
				if (key != null)
				{
					try
					{
						// A value that is not an int reports extensions as shown; a missing key or
						// value yields 0, also shown.
						keyVal = (int)key.GetValue(Resources.ExtensionsHiddenValue, 0);
					}
					catch (InvalidCastException)
					{
						return false;
					}
					finally
					{
						// The key is closed on every path, including the early return from the
						// catch.
						key.Close();
					}
				}
				return (keyVal != 0);
			}
		}
		#endregion OperatingSystemInfo

		#region License check

		/// <summary>
		/// Returns if we are in designer mode
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2102:CatchNonClsCompliantExceptionsInGeneralHandlers")]
		internal static bool InDesignMode()
		{
			// The result is cached after the first module scan; a loaded PresentationFramework
			// (plain or native image) counts as design mode.
			if (er.HasValue)
				return er.Value;

			var modules = Process.GetCurrentProcess().Modules;

			foreach (ProcessModule module in modules)
			{
				if (module.ModuleName.Contains("PresentationFramework.dll"))
				{
					er = new bool?(true);
					return er.Value;
				}
				if (module.ModuleName.Contains("PresentationFramework.ni.dll"))
				{
					er = new bool?(true);
					return er.Value;
				}
			}

			er = new bool?(false);
			return er.Value;
		}

		/// <summary>
		/// Returns 'true' if the process hosts WPF (PresentationFramework is loaded)
		/// </summary>
		internal static bool IsWpf()
		{
			return InDesignMode();
		}

		/// <summary>
		/// Returns 'true' if the common controls version 6 (visual styles) is in use; the designer
		/// is not checked.
		/// </summary>
		internal static bool CheckCommonControlLibraryVersion(bool designMode)
		{
			return designMode || Application.RenderWithVisualStyles;
		}

		/// <summary>
		/// Returns the display name of the Desktop
		/// </summary>
		public static string GetDesktopName()
		{
			return ItemIdList.DesktopItemIdList.Caption;
		}

		/// <summary>
		/// Checks if the current user is the administrator of the system
		/// </summary>
		public static bool IsAdmin()
		{
			WindowsIdentity identity;
			WindowsPrincipal principal;

			identity = WindowsIdentity.GetCurrent();
			principal = new WindowsPrincipal(identity);
			return (principal.IsInRole(WindowsBuiltInRole.Administrator));
		}

		/// <summary>
		/// Checks if the specified wild card pattern is contained in the specified string
		/// </summary>
		public static bool MatchPattern(string element, string pattern)
		{
			if (pattern == null)
				throw new ArgumentNullException("pattern");
			if (element == null)
				return false;

			// "*." matches names starting with a dot directly, such as ".profile"; other names go
			// to PathMatchSpec.
			if (pattern.Equals("*."))
			{
				if (element.IndexOf('.') == 0)
					return true;
				return ShellApi.NativeMethods.PathMatchSpec(element, pattern);
			}

			// Work around PathMatchSpec API since this doesn't properly support *.*
			if (pattern.Contains("*.*"))
				return ShellApi.NativeMethods.PathMatchSpec(element, pattern.Replace("*.*", "*.*.*"));

			return ShellApi.NativeMethods.PathMatchSpec(element, pattern);
		}

		/// <summary>
		/// Call to reset the FPU to a known state
		/// </summary>
		public static void ResetFPU()
		{
			ShellApi.FixFPU();
		}

		internal bool Ⴈ(bool checkLicense) => CheckDevelopmentLicense(checkLicense);
		internal bool m_IsInDesignMode(bool checkLicense) => CheckDevelopmentLicense(checkLicense);
		internal bool Invoce_IfRequired(bool checkLicense) => CheckDevelopmentLicense(checkLicense);
		internal bool Walk(bool checkLicense) => CheckDevelopmentLicense(checkLicense);

		internal bool CheckDevelopmentLicense(bool checkLicense)
		{
			// Without a check the cached result from an earlier check is returned, false if none
			// ran yet.
			if (!checkLicense)
				return es;

			// The licence is verified and the notice shown at most once per instance; et records
			// that the check ran.
			if (!et)
			{
				es = !LicenseChecking.VerifyDevelopmentLicense();
				et = true;

				if (es)
				{
					var res = MessageBox.Show("You may not use the ShellBrowser .Net Edition components in an IDE.\r\nWould you like to get further information on the components features and how to purchase it?", "ShellBrowser .Net Edition: No Development License found", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
					if (res == DialogResult.Yes)
						Process.Start("http://www.vendor.example/developer/index.shtml");
				}
			}
			return es;
		}

		/// <summary>
		/// Sets a callback method that can be used to create thumbnails for file
		/// types that are not supported by the ShellThumbnailProvider interface
		/// </summary>
		public static void SetThumbnailProvider(ThumbnailUnavailableHandler pMethod)
		{
			ShellBrowser.ThumbnailUnavailableHandler = pMethod;
		}
		#endregion

		#region OnRenameItemSelected
		/// <summary>
		/// Raises to the event handler
		/// </summary>
		protected void OnRenameItemSelected()
		{
			if (operationHandler == null)
				return;
			operationHandler(this, new EventArgs());
		}
		#endregion

		#region OnContextMenuItemSelected
		/// <summary>
		/// Raises the ContextMenuItemSelected event
		/// </summary>
		/// <param name="command">The command to execute (use GetCommandStringFromID to query)</param>
		/// <returns>'true', if the operation is to executed by the caller, 'false' if the user canceled it</returns>
		protected bool OnContextMenuItemSelected(string command)
		{
			ContextMenuItemSelectedEventArgs e;

			// With no handler the command always executes.
			if (this._contextMenuItemSelected == null)
				return true;
			e = new ContextMenuItemSelectedEventArgs(command);
			this._contextMenuItemSelected(this, e);
			return e.ExecuteCommand;
		}
		#endregion

		#region OnBeforeShellCommand
		/// <summary>
		/// Raises the BeforeShellCommand
		/// </summary>
		/// <param name="verb">Tray command name</param>
		/// <returns>true if the verb should be executed, false otherwise</returns>
		protected bool OnBeforeShellCommand(string verb)
		{
			// Create PathCollection from the currently selected files
			PathCollection objects;
			BeforeShellCommandEventArgs eventArgs;

			// With no handler the verb always executes.
			if (this._beforeShellCommand == null)
				return true;
			// Multiple selection wins; otherwise the single path is built from Folder and
			// ObjectName.
			if (this.MultiObjects.Count > 0)
				objects = new PathCollection(this.MultiObjects);
			else
				objects = new PathCollection(Path.Combine(this.Folder, this.ObjectName));
			eventArgs = new BeforeShellCommandEventArgs(verb, objects);
			this._beforeShellCommand(this, eventArgs);
			return eventArgs.ExecuteShellCommand;
		}
		#endregion
	}

}
