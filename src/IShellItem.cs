namespace RenneBex
{
	/// <summary>
	/// Provides methods that retrieve attributes of a Shell item object.
	/// </summary>
	public interface IShellItem
	{
		/// <summary>
		/// Gets the full path of this Shell item.
		/// </summary>
		string FullPath { get; }
		/// <summary>
		/// Gets an <see cref="ItemIdList"/> containing the absolute PIDL of this Shell item.
		/// </summary>
		ItemIdList AbsoluteItemIdList { get; }
		/// <summary>
		/// Renames this Shell item.
		/// </summary>
		/// <param name="p_NewName">The new name of the Shell item.</param>
		bool Rename(string p_NewName);
		/// <summary>
		/// Gets or sets whether the file item has already been cut, changing its icon.
		/// </summary>
		bool Cut { get; set; }
		/// <summary>
		/// Gets or sets the image index of the overlay image.
		/// </summary>
		int OverlayImage { get; set; }
	}
}
