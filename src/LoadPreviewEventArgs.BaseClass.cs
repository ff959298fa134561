using System;

namespace RenneBex
{
	/// <summary>
	/// Provides data for the LoadPreview of the IShellViewControl.
	/// </summary>
	public partial class LoadPreviewEventArgs : OperationEventArgs
	{
	}
}
