using System;

namespace RenneBex
{
	/// <summary>
	/// Provides data for the LoadPreview of the IShellViewControl.
	/// </summary>
	public class LoadPreviewEventArgs : OperationEventArgs
	{
		/// <summary>
		/// Initializes a new instance of the LoadPreviewEventArgs class with the specified data.
		/// </summary>
		/// <param name="absolutePath">The absolute path of the currently selected item.</param>
		public LoadPreviewEventArgs(string absolutePath) : base(absolutePath)
		{
		}
		
		/// <summary>
		/// Gets or sets whether to load the ThumbnailProvider instead of a PreviewHandler 
		/// </summary>
		public bool LoadThumbnail { get; set;}
		
		/// <summary>
		/// Gets or sets custom PreviewHandler guid of the currently selected item. This will override the default registered handler. This will be ignored if LoadThumbnail is true.
		/// </summary>
		public Guid? PreviewHandlerGuid { get; set;}
		
		/// <summary>
		/// Gets or sets custom IShellPreviewHandler of the currently selected item. This will override the default registered handler. This will be ignored if LoadThumbnail is true.
		/// </summary>
		public IShellPreviewHandler CustomPreviewHandler { get; set;}
	}
}
