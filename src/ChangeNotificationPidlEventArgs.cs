namespace RenneBex
{
	#region namespace using

	using System;
	using System.ComponentModel;

	#endregion namespace using


	#region class ChangeNotificationPidlEventArgs

	/// <summary>
	/// The ChangeNotificationEventArgs contains data for the OnChange event.
	/// </summary>
	[Description("The ChangeNotificationEventArgs contains data for the OnChange event.")]
	public class ChangeNotificationPidlEventArgs : EventArgs
	{
		#region constructor

		/// <summary>
		/// Internal constructor needed for MOCKING
		/// </summary>
		internal ChangeNotificationPidlEventArgs(NotificationEvents aEvent, ItemIdList aPidl1, ItemIdList aPidl2)
		{
			// The id lists are kept by reference, not copied, so the caller must keep them valid
			// for as long as handlers may read them.
			_event = aEvent;
			_pidl1 = aPidl1;
			_pidl2 = aPidl2;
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
		public ItemIdList Pidl1
		{
			get
			{
				return _pidl1;
			}
		}

		/// <summary>
		/// The variable path2 contains the destination path for the events: FolderRename, FileRename.
		/// </summary>
		[Description("The variable path2 contains the destination path for the events: FolderRename, FileRename.")]
		public ItemIdList Pidl2
		{
			get
			{
				// May be null for events that have no second item; only rename events are
				// documented to carry a destination.
				return _pidl2;
			}
		}

		#endregion properties

		#region member data

		private ItemIdList _pidl1;
		private ItemIdList _pidl2;
		private NotificationEvents _event;

		#endregion member data
	}
	#endregion class ChangeNotificationPidlEventArgs
}
