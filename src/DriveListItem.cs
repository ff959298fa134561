namespace RenneBex;

using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// A derived <see cref="CustomFileListItem"/> class that represents a mounted drive (subfolder).
/// </summary>
[Serializable]
public class DriveListItem : CustomFileListItem
{
	private long totalBytes;

	private long availableBytes;

	public DriveListItem()
	{
	}

	public DriveListItem(string path) : base(path)
	{
		Path = path;
	}

	/// <summary>
	/// Gets or sets the path of the folder represented by this instance.
	/// </summary>
	/// <value><para>The path of the folder represented by this instance.</para>
	/// </value>
	public override string Path
	{
		get
		{
			return base.Path;
		}
		set
		{
			// Text follows the path so the list shows the drive root.
			base.Path = value;
			Text = value;
			long availableFreeBytes = 0L;
			long totalNumberOfBytes = 0L;
			bool success = false;
			using (ShellBrowser browser = new ShellBrowser())
			{
				try
				{
					// A path the shell cannot resolve ends here with a generic folder icon and no
					// size query, leaving both sizes at zero.
					browser.AbsoluteItemIdList = new ItemIdList(Path);
					SetImageIndex(browser.IconNumber);
				}
				catch (ArgumentNullException)
				{
					SetImageIndex(SystemImageListHelper.GetFolderIconNumber(false, SystemImageListSize.SmallIcons));
					return;
				}
			}
			// Critical-error dialogs are suppressed for this call, so an empty drive returns
			// failure instead of prompting the user.
			using (ChangeErrorMode errorMode = new ChangeErrorMode(ErrorModes.FailCriticalErrors))
			{
				long totalNumberOfFreeBytes;
				success = ShellApi.NativeMethods.GetDiskFreeSpaceEx(value, out availableFreeBytes, out totalNumberOfBytes, out totalNumberOfFreeBytes);
				// On failure the previous sizes are kept, so a drive that stops answering keeps
				// its last known values.
				if (success)
				{
					availableBytes = availableFreeBytes;
					totalBytes = totalNumberOfBytes;
				}
			}
		}
	}

	/// <summary>
	/// Gets the total number of bytes on the drive.
	/// </summary>
	/// <value><para>The total number of bytes on the drive.</para>
	/// </value>
	public long TotalBytes
	{
		get
		{
			return totalBytes;
		}
	}

	/// <summary>
	/// Gets the number of currently available bytes on the drive.
	/// </summary>
	/// <value><para>The number of currently available bytes on the drive.</para>
	/// </value>
	public long AvailableBytes
	{
		get
		{
			return availableBytes;
		}
	}

	/// <summary>
	/// Gets the available space on the drive as a percentage in relation to the total size.
	/// </summary>
	/// <value><para>The available space as percentage of the available free space of the drive in relation to its
	/// total size.</para>
	/// </value>
	public double AvailablePercent
	{
		get
		{
			// A zero total, for example an unreadable drive, gives 0 instead of dividing by zero.
			// Example: 25 GB free of 100 GB gives 25.0.
			if (TotalBytes > 0L)
			{
				return (double)AvailableBytes / (double)TotalBytes * 100.0;
			}
			return 0.0;
		}
	}

	public override void AcquireImageIndecesViaThreadPool()
	{
	}

	/// <summary>
	/// Complete the Lazy information for this item.
	/// </summary>
	/// <param name="listView">listView - the RenneBexListView parent</param>
	public override void CompleteDetails(CysarenBaseShellListView listView)
	{
		DriveList driveList = listView as DriveList;
		if (driveList == null)
		{
			return;
		}
		// Total, free and percent are written to sub-items 1 to 3, so at least four columns are
		// needed.
		if (driveList.NumShellColumns < 4)
		{
			return;
		}
		EnsureSubItems(driveList);
		if (listView.CheckBoxes)
		{
			// Posted to the list view's thread with BeginInvoke because this can run from a
			// background process.
			listView.BeginInvoke(new MethodInvoker(RefreshCheckStateCallback));
		}
		SubItems[1].Text = ShellApi.NativeMethods.FormatByteSize(TotalBytes, false);
		SubItems[2].Text = ShellApi.NativeMethods.FormatByteSize(AvailableBytes, false);
		// One decimal in the current culture, so 25 shows as "25.0%".
		SubItems[3].Text = string.Format(CultureInfo.CurrentCulture, "{0:0.0}%", AvailablePercent);
		ColumnInfoAvailable = true;
	}

	internal override void EnsureSubItems(CysarenBaseShellListView listView)
	{
		// Pads with empty sub-items so the indexed writes below stay in range.
		while (SubItems.Count < listView.NumShellColumns)
		{
			SubItems.Add(string.Empty);
		}
	}

	internal override void RefreshDetails()
	{
		CompleteDetails(base.ListView as CysarenBaseShellListView);
	}

	internal override void RefreshDetails(int options)
	{
		RefreshDetails();
	}

	private void RefreshCheckStateCallback()
	{
		RefreshCheckState();
	}
}
