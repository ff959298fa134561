/*
 * Wraps the Windows shell change-notification API as a component. Start registers a callback
 * window with SHChangeNotifyRegister, either for one root item or for each entry of the
 * Directories collection, and Stop deregisters them. WindowProc decodes a notification message,
 * copies its PIDLs, derives paths and raises Change and ChangePIDL. Enabled drives Start and Stop,
 * while Recursive, EventFilter and collection edits re-register. With nothing to watch, every
 * drive is added automatically and cleared again on Stop, and the changing flag keeps these
 * internal collection edits from triggering restarts.
 */
using System;
using System.ComponentModel;
using System.Drawing; 
using System.Globalization;
using System.Runtime.InteropServices; 
using System.Windows.Forms;


namespace RenneBex
{
	[ 
	DefaultEvent("Change"), 
	ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexChangeNotifier16.gif"), 
	Description("Use this component to get information about changes in the file system (copy, move or delete operations) and other changes relevant for shell operations. The Directory property decides which part of the shell namespace will be watched for changes.")
	]
	public partial class ShellChangeNotifier : Component
	{
		#region Embedded Types

		/// <summary>
		/// Mirrors the two PIDL pointers that the notification message's WParam points to;
		/// WindowProc reads it with Marshal.PtrToStructure.
		/// </summary>
		private struct PidlList
		{
			public IntPtr pidl1;
			public IntPtr pidl2;
		}

		/// <summary>
		/// SHChangeNotifyEntry: the item to watch and whether its subfolders are watched too.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SHChangeNotifyEntry
		{
			public IntPtr pidl;
			/// <summary>
			/// Marshals as a 4-byte Win32 BOOL, as the native entry expects.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool fRecursive;
		}
		
		#endregion

		#region Construction and Destruction

		public ShellChangeNotifier()
		{
			recursive	= true;
			directories	= new PathCollection(); 
			
			// The desktop folder is the default shell folder.
			m_ShellFolder	= ShellApi.Desktop;
			// By default every listed event is reported except NetUnshare, which WindowProc maps
			// onto NetShare anyway.
			m_EventFilter	= NotificationEvents.AssociationChange | NotificationEvents.AttributesChange | NotificationEvents.FileChange | 
				NotificationEvents.FileCreate | NotificationEvents.FileDelete | NotificationEvents.FileRename | 
				NotificationEvents.DriveAdd | NotificationEvents.DriveRemove | NotificationEvents.ShellDriveAdd | 
				NotificationEvents.DriveSpaceChange | NotificationEvents.MediaInsert | NotificationEvents.MediaRemove | 
				NotificationEvents.FolderCreate | NotificationEvents.FolderDelete | NotificationEvents.FolderRename | 
				NotificationEvents.FolderUpdate | NotificationEvents.NetShare | NotificationEvents.ServerDisconnect | 
				NotificationEvents.ImageListChange;
			
			if(!DesignMode)
				notifierWin = new RenneBex.IO.ChangeNotifierCallBackForm(this); 

			// The handlers stop registration before an edit and re-register afterwards, so the
			// handle stored on each entry stays in step with its path.
			this.directories.Change += new EventHandler(this.directories_Change); 
			this.directories.Changing += new EventHandler(this.directories_Changing);
			
			if(DesignMode)
				this.Enabled = true;
		}

		#endregion		

		#region Private Members

		internal const int ReleaseYear = 2011;

		/// <summary>
		/// Owns the window whose handle receives shell messages; without it ShellNotifyRegister
		/// registers nothing.
		/// </summary>
		private RenneBex.IO.ChangeNotifierCallBackForm notifierWin;
		private bool recursive;
		private bool enabled;
		/// <summary>
		/// True while registrations are in place, which can differ from enabled, the requested
		/// state.
		/// </summary>
		private bool active;
		/// <summary>
		/// Set while the component edits directories itself, so the collection handlers ignore
		/// those edits.
		/// </summary>
		private bool changing;
		/// <summary>
		/// Registration handle for rootParent; handles for directory entries are kept as each
		/// entry's object.
		/// </summary>
		private int m_Handle;
		private ItemIdList rootParent;
		private NotificationEvents m_EventFilter;
		private PathCollection directories;
		private IShellFolder m_ShellFolder;
		/// <summary>
		/// True when the drives in directories were added by CheckAllDrivesWatched rather than by
		/// the user.
		/// </summary>
		private bool allDrivesWatched;
		private ItemIdList lastItemIdList;
		private NotificationEvents lastEvent;
		private int lastEventTick;

		#endregion

		#region Method Dispose

		protected override void Dispose( bool disposing )
		{
			try
			{
				// Going through the property stops and deregisters every active registration
				// before the window is released.
				Enabled = false; 

				if(lastItemIdList != null)
					lastItemIdList.Dispose();			

				if(disposing)
				{
					if(notifierWin != null)
						notifierWin.Dispose(); 
				}

				notifierWin = null; 
			}
			finally
			{
				base.Dispose (disposing);   
			}
		}


		#endregion

		#region directories Collection Event Handling

		internal void directories_Changing(object sender, EventArgs e)
		{
			// Ignores edits made by Start, Stop or WindowProc themselves, which would otherwise
			// recurse into Stop.
			if(this.changing)
				return; 

			if(this.Enabled)
				Stop(); 
		}

		internal void directories_Change(object sender, EventArgs e)
		{
			if(this.changing)
				return; 

			if(this.Enabled)
			{
				Stop(); 
				// Stop leaves enabled untouched, so this re-registers the edited collection with
				// fresh handles.
				if(this.Enabled)
					Start(); 
			}
		}
 
		#endregion

		#region Internal Methods

		public bool AllDrivesWatched
		{
			get { return allDrivesWatched; }
		}

		private void CheckAllDrivesWatched()
		{
			// Set before enumerating so the added drives are cleared again by
			// ResetAllDrivesWatched.
			this.allDrivesWatched = true;

			using(ShellBrowser sb = new ShellBrowser())
			{
				sb.SpecialFolder = ShellFolder.Drives;
				try
				{
					while(sb.Next())
					{
						// Only drive roots are added; enumeration failures are swallowed, keeping
						// whatever drives were already added.
						if(PathCollection.IsDrive(sb.AbsoluteItemIdList.Path))
							this.directories.AddPath(sb.AbsoluteItemIdList.Path);
					}
				}
				catch(SystemException)
				{
				}
			}
		}
 
		private void ResetAllDrivesWatched()
		{
			if(!this.allDrivesWatched)
				return; 
			
			this.changing	= true;
			try
			{
				// Removes only the automatically added drives; changing suppresses the collection
				// handlers, which would otherwise stop and restart.
				this.directories.Clear();
			}
			finally
			{
				this.allDrivesWatched = false;
				this.changing = false;
			}
			
		}

		// SHCNRF_InterruptLevel | SHCNRF_ShellLevel; without SHCNRF_NewDelivery the message carries
		// the two PIDLs in WParam and the event in LParam, as WindowProc reads them.
		private const int SHCNRF_InterruptLevel = 0x0001;
		private const int SHCNRF_ShellLevel = 0x0002;

		[DllImport("shell32.dll")]
		private static extern uint SHChangeNotifyRegister(IntPtr hwnd, int fSources, int fEvents, int wMsg, int cEntries, ref SHChangeNotifyEntry pshcne);

		/// <summary>
		/// Registers the item with the shell, which then posts its changes to the callback window.
		/// Returns the handle for ShellNotifyUnregister, or 0 if nothing was registered.
		/// </summary>
		protected int ShellNotifyRegister(ItemIdList pItemIdList, bool pRecursive)
		{
			// Returns 0 when there is no callback window or no valid item, and callers treat 0 as
			// "not registered".
			if(notifierWin == null || pItemIdList == null || pItemIdList.IsInvalid)
				return 0;

			SHChangeNotifyEntry entry = new SHChangeNotifyEntry();
			entry.pidl = pItemIdList.IdList;
			entry.fRecursive = pRecursive;
			return (int)SHChangeNotifyRegister(notifierWin.Handle, SHCNRF_InterruptLevel | SHCNRF_ShellLevel, (int)m_EventFilter,
				RenneBex.IO.ChangeNotifierCallBackForm.ShellChangeNotificationMessage, 1, ref entry);
		}

		protected static void ShellNotifyUnregister(int pNotifyHandle)
		{
			// A zero handle was never registered, so there is nothing to release; deregistration
			// errors are ignored.
			if(pNotifyHandle == 0)
				return;
						
			try
			{
				ShellApi.NativeMethods.SHChangeNotifyDeregister((uint)pNotifyHandle);
			}
			catch(Exception)
			{
			}
		}		

		#endregion

		#region Change Notification

		protected void Start()
		{
			if(!enabled)
				return ; 
			
			if(DesignMode)
				return; 

			try
			{
				changing		= true;
				// Copied so the all-drives case can force recursion without altering the Recursive
				// property.
				bool recursiveL	= recursive; 

				// A root item takes precedence; the Directories collection is ignored while one is
				// set.
				if(this.rootParent != null)	
				{
					// register root directory
					if(!this.rootParent.IsInvalid)
						this.m_Handle = ShellNotifyRegister(this.rootParent, recursiveL); 
				}
				else
				{
					// With no directories and no ChangePIDL subscriber, all drives are watched
					// recursively.
					if(this.directories.Count == 0 && this.ChangePIDL == null)
					{
						CheckAllDrivesWatched();
						recursiveL = true; 
					}

					// register common directories
					for(int i = 0; i < directories.Count; i++) 
					{
						// Only entries with no stored handle are registered, so calling Start
						// again after DriveAdd registers just the new drive.
						if(this.directories.Objects(i) == null)	
						{
							// The handle, possibly 0, is stored as the entry's object for Stop to
							// deregister.
							this.directories.Update(i, ShellNotifyRegister(new ItemIdList(this.directories[i]), recursiveL)); 
						}
					}
				}
			}
			finally
			{
				changing = false;
			}
			// Set even if a registration returned 0.
			active		= true;
		}
		
		protected void Stop()
		{
			if(!active)
				return; 
			
			// Cleared first so a nested Stop triggered by the edits below returns at once.
			active		= false; 

			try
			{
				changing	= true;
				if(this.m_Handle != 0)
				{
					ShellNotifyUnregister(this.m_Handle);
					this.m_Handle = 0;
				}

				for(int i = 0; i < directories.Count; i++)
				{
					if(this.directories.Objects(i) != null)
					{
						ShellNotifyUnregister((int)this.directories.Objects(i));
						this.directories.Update(i, null);
					}
				}

				// Runs last, after the automatic drive entries have been deregistered.
				this.ResetAllDrivesWatched();
			}
			finally
			{
				changing	= false;
			}
		}

		public void Clear()
		{
			Stop(); 
				
			// Clears through the public collection while stopped; Start then falls back to
			// watching all drives unless ChangePIDL has subscribers.
			this.Directories.Clear(); 
			
			Start(); 
		}
		

		#endregion

		#region WindowProc

		internal void WindowProc(ref Message m)
		{
			if(!this.Enabled)
				return; 
			
			PidlList pl; 
			NotificationEvents eventId	= (NotificationEvents)m.LParam.ToInt32();

			if(eventId == NotificationEvents.NetUnshare)
				eventId = NotificationEvents.NetShare; 
				
			pl = (PidlList)Marshal.PtrToStructure(m.WParam, typeof(PidlList)); 

			// The PIDLs are copied so the ItemIdList objects stay valid after the message is
			// handled.
			ItemIdList tmp1		= new ItemIdList(ItemIdList.CopyItemIdList(pl.pidl1));
			ItemIdList tmp2		= (pl.pidl2 == IntPtr.Zero) ? null : new ItemIdList(ItemIdList.CopyItemIdList(pl.pidl2));

			string path1 = string.Empty;
			string path2 = string.Empty; 

			// event dispatching
			if(this.Change != null)
			{
				switch (eventId)
				{
					case NotificationEvents.DriveRemove:
					{
						// In all-drives mode the removed drive leaves the watched collection.
						if(this.allDrivesWatched)
							directories.Remove(tmp1.Path);
						break;
					}

					case NotificationEvents.DriveAdd:
					{
						if(this.allDrivesWatched)
						{
							this.changing = true;
							try
							{
								directories.AddPath(tmp1.Path);
							}
							finally
							{
								this.changing = false;
							}
							// Start registers only the newly added entry, since the others already
							// hold handles, and recursion is forced as in the all-drives case.
							bool recursiveOld = this.recursive;
							this.recursive = true;
							Start();
							this.recursive = recursiveOld;
						}
						break;
					}

					case NotificationEvents.FileChange:
					{
						if(RenneBex.IO.Directory.Exists(tmp1.Path))
						{
							eventId = NotificationEvents.FolderUpdate;
							// A change to a directory becomes FolderUpdate; if the filter excludes
							// that, the message is dropped and no event is raised.
							if((eventId & this.EventFilter) == 0)
								return;
						}
						path1 = tmp1.Path;
						break;
					}

					case NotificationEvents.ImageListChange:
					{
						// For this event the second pointer is passed on as a number in path1, not
						// resolved to a path.
						path1 = pl.pidl2.ToInt32().ToString(CultureInfo.InvariantCulture);
						break;
					}

					case NotificationEvents.AssociationChange:
						break;
					
					default:
					{
						path1 = tmp1.Path;
						if(tmp2 != null)
							path2 = tmp2.Path;
						break; 
					}
				}
			}

			// Records the most recent event, its item and its tick count.
			this.lastEvent		= eventId;
			this.lastItemIdList	= tmp1;
			this.lastEventTick	= Environment.TickCount;

			this.OnChange(eventId, path1, path2);
			this.OnChangePIDL(eventId, tmp1, tmp2);

			m.Result = IntPtr.Zero; 
		}
		
		public void Restart()
		{
			// Does nothing when not registered, so property changes while disabled only take
			// effect at the next Start.
			if(!this.active)
				return;
			
			Stop(); 
			Start(); 
		}
		
		#endregion

		#region Public Methods and Delegates

		#region Send Change Notify
	
		public static void SendChangeNotify(NotificationEvents p_Event, string p_Path)
		{
			SendChangeNotify(p_Event, p_Path, null); 
		}

		public static void SendChangeNotify(NotificationEvents p_Event, string p_Path1, string p_Path2)
		{
			// The first path is required; the second may be null for single-path events.
			if(string.IsNullOrEmpty(p_Path1))
				throw new ArgumentNullException("p_Path1"); 

			// Paths are passed as wide strings, and the event value is cast directly to the
			// shell's event type.
			ShellApi.NativeMethods.SHChangeNotify((SHCNE)p_Event, SHCNF.SHCNF_PATHW, p_Path1, p_Path2); 
		}

		#endregion

		public event EventHandler<ChangeNotificationPidlEventArgs> ChangePIDL; 
		
		#endregion

		#region Protected Methods

		protected void OnChange(NotificationEvents pEvent, string pPath1, string pPath2)
		{
			if(this.Change != null)
				this.Change(this, new ChangeNotificationEventArgs(pEvent, pPath1, pPath2));
		}
		
		protected void OnChangePIDL(NotificationEvents pEvent, ItemIdList pItemIdList1, ItemIdList pItemIdList2)
		{
			if(this.ChangePIDL != null) 
				this.ChangePIDL(this, new ChangeNotificationPidlEventArgs(pEvent, pItemIdList1, pItemIdList2)); 
		}

		#endregion

		#region Public Properties
		
		/// <summary> Gets the version number of the ShellBrowser. </summary>
		[Category("ShellBrowser"), 
		Browsable(true),
		Description("The current version of the ShellBrowser."),
		EditorBrowsable(EditorBrowsableState.Always)
		]
		public string Version
		{
			get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}
		
		internal ItemIdList ItemIdList
		{
			// Alias for RootParent.
			set { RootParent = value; }
		}


		internal ItemIdList RootParent
		{
			set
			{
				// Registrations are released before the root is replaced; a null root leaves
				// notifications stopped.
				Stop();  
				ResetAllDrivesWatched();
				this.rootParent		= value; 
				if(this.rootParent != null)
					Start(); 
			}
		}
		
		[Category("ShellBrowser"), 
		Description("Set to true to enable listening to change notifications.")]
		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if(value == enabled)
					return; 
							
				// Set before Start, which returns early unless enabled is true.
				enabled	= value;
				if(value)
					Start(); 
				else
					Stop(); 
			}
		}
			
		[Category("ShellBrowser"), 
		Description("Set to true, if change notifications for subfolders are desired as well.")
		] 
		public bool Recursive
		{
			get { return recursive; }
			set
			{
				if(recursive == value)
					return ; 
							
				recursive = value;
				// Re-registers with the new recursion setting if currently active.
				this.Restart(); 
			}
		}

		[Category("ShellBrowser"), 
		Description("Allows to define which shell change events should be reported.")
		] 
		public NotificationEvents EventFilter
		{
			get { return m_EventFilter; }
			set 
			{
				if(m_EventFilter == value)
					return; 
				
				m_EventFilter = value;
				// The filter is passed at registration time, so active registrations must be
				// redone.
				this.Restart(); 
			}
		}
		
		[Category("ShellBrowser"),
		Browsable(false), 
		Description("The directories to receive change notifications for. Leave empty to receive change notifications for the whole file system.")
		]
		public PathCollection Directories
		{
			get { return directories; }
		}

		#endregion

		[Category("ShellBrowser")]
		public event EventHandler<ChangeNotificationEventArgs> Change; 		
	}
}
