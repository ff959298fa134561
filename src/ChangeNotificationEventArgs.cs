namespace RenneBex
{
    using System;
    using System.ComponentModel;    
	
	#region class ChangeNotificationEventArgs

	/// <summary>
	/// The ChangeNotificationEventArgs contains data for the OnChange event.
	/// </summary>
	[Description("The ChangeNotificationEventArgs contains data for the OnChange event.")]
	public class ChangeNotificationEventArgs : EventArgs
	{	
		#region constructor

		/// <summary>
		/// Initializes a instance of the ChangeNotificationEventArgs class
		/// </summary>
		public ChangeNotificationEventArgs(NotificationEvents aEvent, string aPath1, string aPath2)
		{
			// The values are stored exactly as passed, with no check, so either path may be null;
			// Path2 is only meaningful for rename events.
			_event = aEvent;
			_path1 = aPath1;
			_path2 = aPath2;
		}
		#endregion constructor
		#region properties

		/// <summary>
		/// Contains the type of the event.
		/// </summary>
		[Description("Contains the type of the event.")]
		public NotificationEvents Event
		{
			get
			{				
				return _event;
			}
		}

		/// <summary>
		/// The variable path1 contains the path of the file or folder for that the event occurred.
		/// </summary>
		[Description("The variable path1 contains the path of the file or folder for that the event occurred.")]
		public string Path1
		{
			get
			{				
				// Returns the constructor value unchanged; the instance has no setters, so the
				// event data cannot change after it is raised.
				return _path1;
			}
		}

		/// <summary>
		/// The variable path2 contains the destination path for the events: FolderRename, FileRename.
		/// </summary>
		[Description("The variable path2 contains the destination path for the events: FolderRename, FileRename.")]
		public string Path2
		{
			get
			{				
				return _path2;
			}
		}
		#endregion properties
		#region member data

		private string _path1;
		private string _path2;
		private NotificationEvents _event;
		#endregion member data
	}			
	#endregion class ChangeNotificationEventArgs
}
