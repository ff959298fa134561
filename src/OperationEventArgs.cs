namespace RenneBex
{
	using System;

	/// <summary>
	/// Event arguments for operation events.
	/// </summary>
	public class OperationEventArgs : EventArgs
	{
		#region Construction and destruction
		/// <summary>
		/// Initializes a new instance of the <see cref="OperationEventArgs"/> class.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <param name="operation">The operation.</param>
		/// <param name="objects">The affected objects.</param>
		/// <param name="destination">The destination, for paste operation.</param>
		internal OperationEventArgs(IShellControl control, ShellOperation operation,
									PathCollection objects, string destination)
		{
			// Values are stored as given with no null checks; the constructor is internal, so only
			// this assembly creates instances.
			this.shellControl = control;
			this.operation = operation;
			// The collection reference is kept rather than copied, so later changes to it by the
			// caller show through AffectedObjects.
			this.affectedObjects = objects;
			// May be null when the operation has no destination; callers should check before use
			// outside paste.
			this.destination = destination;
		}
		/// <summary>
		/// Initializes a new instance for a single path, with no control, operation or destination.
		/// </summary>
		internal OperationEventArgs(string path)
			: this(null, default(ShellOperation), new PathCollection(path), null)
		{
		}
		#endregion // Construction and destruction


		#region Properties
		/// <summary>
		/// Gets the control to which the operation relates.
		/// </summary>
		/// <value>The shell control.</value>
		public IShellControl ShellControl
		{
			get { return this.shellControl; }
		}


		/// <summary>
		/// Gets the operation.
		/// </summary>
		/// <value>The operation.</value>
		public ShellOperation Operation
		{
			get { return this.operation; }
		}


		/// <summary>
		/// Gets the affected objects.
		/// </summary>
		/// <value>The affected objects.</value>
		public PathCollection AffectedObjects
		{
			get { return this.affectedObjects; }
		}


		/// <summary>
		/// Gets the destination, if any.
		/// </summary>
		/// <remarks>Destination is relevant for <i>paste</i> operation.</remarks>
		/// <value>The destination.</value>
		public string Destination
		{
			get { return this.destination; }
		}
		#endregion // Properties


		#region Private methods and data members
		/// <summary>
		/// Fields are set only in the constructor and no setters exist, so handlers cannot replace
		/// what other handlers see.
		/// </summary>
		private IShellControl shellControl;
		private PathCollection affectedObjects;
		private ShellOperation operation;
		private string destination;
		// Obfuscator table: indexed up to 376 by other code, no content.
		internal static byte[] ႨႠ = new byte[377];
		#endregion // Private methods and data members
	}
}
