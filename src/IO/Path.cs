using System;

namespace RenneBex.IO {
	/// <summary>Performs operations on System.String instances that contain file or directory path information.</summary>
	internal class Path
	{
		#region Singular Instance
		/// <summary>
		/// Created on first call to any member, then shared by all later calls.
		/// </summary>
		private static IPath instance = null;
		static IPath Instance
		{
			get
			{
				if (instance == null)
				{
					instance = IOFactory.GetNewPathObject();
				}
				return instance;
			}
		}
		#endregion

		/// <summary>The System dependent directory seperator character</summary>
		public static readonly char DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
		/// <summary>The System dependent alternate directory seperator character</summary>
		public static readonly char AltDirectorySeparatorChar = System.IO.Path.AltDirectorySeparatorChar;
		/// <summary>The system dependent volume seperator character</summary>
		public static readonly char VolumeSeparatorChar = System.IO.Path.VolumeSeparatorChar;

		/// <summary>The maximum length of a path.</summary>
		public static int MaxPathLength()
		{
			// This mirrors the back-end choice in IOFactory, so the limit matches the classes
			// actually in use.
			if (IOFactory.AlphaFSLoaded())
			{
				// 32767 is the Windows limit for extended-length paths that AlphaFS can reach.
				return 32767;
			}
			else
			{
				// 260 is the classic MAX_PATH limit of the standard .NET Framework file APIs.
				return 260;
			}
		}

		/// <summary>Combines two strings in to one.</summary>
		public static string Combine(string path1, string path2)
		{
			// Only GetDirectoryName and GetPathRoot are routed through AlphaFS; Combine and the
			// other members use the inherited System.IO behaviour even when AlphaFS is loaded.
			return Instance.Combine(path1, path2);
		}

		/// <summary>Gets the directory for the current file.</summary>
		public static string GetDirectoryName(string path)
		{
			return Instance.GetDirectoryName(path);
		}

		/// <summary>Gets the file extension for the current file.</summary>
		public static string GetExtension(string path)
		{
			return Instance.GetExtension(path);
		}

		/// <summary>Gets the file name for the current file.</summary>
		public static string GetFileName(string path)
		{
			return Instance.GetFileName(path);
		}

		/// <summary>Gets the path root for the current file.</summary>
		public static string GetPathRoot(string path)
		{
			return Instance.GetPathRoot(path);
		}

		/// <summary>Returns path to the current user's temporary folder</summary>
		public static string GetTempPath()
		{
			// GetTempPath is not overridden in AlphaFSPath, so it always comes from System.IO.
			return Instance.GetTempPath();
		}

		/// <summary>Determines if the file path is rooted or if it is relative.</summary>
		public static bool IsPathRooted(string path)
		{
			return Instance.IsPathRooted(path);
		}
	}
}
