namespace RenneBex
{
	using System;


	/// <summary>
	/// Specifies shell command names.
	/// </summary>
	public static class ShellCommand
	{
		/// <summary>
		/// Executes the default action of the selected item.
		/// </summary>
		public const string Default = "default";
			
		/// <summary>
		/// Opens the selected folder or file.
		/// </summary>
		public const string Open = "open";
		
		/// <summary>
		/// Copies the selected files and folders.
		/// </summary>
		public const string Copy = "copy";
		
		/// <summary>
		/// Cuts the selected files and folders.
		/// </summary>
		public const string Cut = "cut";
		
		/// <summary>
		/// Deletes the selected files and folders.
		/// </summary>
		public const string Delete = "delete";
		
		/// <summary>
		/// Pastes a clipboard object.
		/// </summary>
		public const string Paste = "paste";
		
		/// <summary>
		/// Renames the selected folder/file.
		/// </summary>
		public const string Rename = "rename";
		
		/// <summary>
		/// Runs as administrator.
		/// </summary>
		public const string RunAs = "runas";
		
		/// <summary>
		/// Explores content of the selected folder.
		/// </summary>
		public const string Explore = "explore";
		
		/// <summary>
		/// Undeletes the selected item.
		/// </summary>
		public const string Undelete = "undelete";
		
		/// <summary>
		/// Show properties dialog.
		/// </summary>
		public const string Properties = "properties";
		
		/// <summary>
		/// Empty the bit bucket.
		/// </summary>
		public const string EmptyBitBucket = "empty";

		
		/// <summary>
		/// Determines whether the specified operation is default.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is default; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsDefault(string command)
		{
			// Calling Equals on the constant rather than on the argument means a null command
			// returns false instead of throwing. OrdinalIgnoreCase compares raw characters after
			// simple case folding, so "DEFAULT" and "Default" match while the result never depends
			// on the current culture.
			return ShellCommand.Default.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified operation is open.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is open; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsOpen(string command)
		{
			// Same pattern as IsDefault: null yields false, and "Open" or "OPEN" match the
			// lowercase constant without culture rules.
			return ShellCommand.Open.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified operation is copy.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is copy; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsCopy(string command)
		{
			// Null-tolerant, case-insensitive ordinal match; "COPY" returns true, "copy " with a
			// trailing space returns false because no trimming is done.
			return ShellCommand.Copy.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified operation is cut.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is cut; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsCut(string command)
		{
			// Matches "cut" in any letter case; a null command returns false.
			return ShellCommand.Cut.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified operation is delete.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is delete; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsDelete(string command)
		{
			// Matches "delete" in any letter case; a null command returns false.
			return ShellCommand.Delete.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified operation is undelete.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is undelete; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsUndelete(string command)
		{
			// Matches "undelete" only as a whole word, so "delete" does not match here and
			// "undelete" does not match IsDelete.
			return ShellCommand.Undelete.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified operation is paste.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is paste; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsPaste(string command)
		{
			// Matches "paste" in any letter case; a null command returns false.
			return ShellCommand.Paste.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified operation is rename.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is rename; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsRename(string command)
		{
			// Matches "rename" in any letter case; a null command returns false.
			return ShellCommand.Rename.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified operation is executed as administrator.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is to run as administrator; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsRunAs(string command)
		{
			// The comparison is against the single word "runas"; a spaced form such as "run as"
			// returns false.
			return ShellCommand.RunAs.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}
		
		/// <summary>
		/// Determines whether the specified operation is explore.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is to run explore; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsExplore(string command)
		{
			// Matches "explore" in any letter case; a null command returns false.
			return ShellCommand.Explore.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified operation is properties.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is to open properties; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsProperties(string command)
		{
			// Matches "properties" in any letter case; a null command returns false.
			return ShellCommand.Properties.Equals(
				command, StringComparison.OrdinalIgnoreCase);
		}
		
		/// <summary>
		/// Determines whether the specified operation is empty bit bucket.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>
		/// <c>true</c> if the specified command is to empty the bit bucket; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsEmptyBitBucket(string command)
		{
			// The command text tested is "empty", not the member name, so "EmptyBitBucket" as a
			// string returns false.
			return ShellCommand.EmptyBitBucket.Equals(
				command, StringComparison.OrdinalIgnoreCase);

		}
	}
}
