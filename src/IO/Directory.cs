using System;
using System.IO;

namespace RenneBex.IO {
	/// <summary>
	///   equalent to .NET framework System.IO.Directory
	/// </summary>
	internal class Directory
	{
		#region Singular Instance
		/// <summary>
		/// Created on first use, so the choice between AlphaFS and System.IO is made once per
		/// process and every later call goes to the same object.
		/// </summary>
		private static IDirectory instance = null;
		static IDirectory Instance
		{
			get
			{
				// The lazy check is not locked, so two threads arriving together may each build an
				// object; the last assignment wins.
				if (instance == null)
				{
					instance = IOFactory.GetNewDirectoryObject();
				}
				return instance;
			}
		}
		#endregion

		///<summary>Returns true if the given file or directory exists, otherwise false.</summary>
		public static bool Exists(string filename)
		{
			return Instance.Exists(filename);
		}

		/// <summary>Deletes the specified directory and, if indicated, any subdirectories and files in the directory. Deleting a directory can throw several exceptions. Be sure to wrap any call to this function in a try/catch block.</summary>
		public static void Delete(string path, bool recursive)
		{
			// Whichever back end is active, recursive false only removes the directory if it is
			// empty.
			Instance.Delete(path, recursive);
		}

		/// <summary>
		/// Creates all directories and subdirectories as specified by path. If the directory already exists, this method does nothing.
		/// </summary>
		/// <param name="path">The directory path to create.</param>
		public static IDirectoryInfo CreateDirectory(String path)
		{
			// The returned info is wrapped per back end, so callers see IDirectoryInfo rather than
			// the library's own type.
			return Instance.CreateDirectory(path);
		}

		/// <summary>Returns the names of files in the specified directory</summary>
		public static String[] GetFiles(String path)
		{
			return Instance.GetFiles(path);
		}

		/// <summary>Returns the names of all files and subdirectories in a directory.</summary>
		public static String[] GetFileSystemEntries( string path )
		{
			return Instance.GetFileSystemEntries(path);
		}

		/// <summary>Returns the names of subdirectories (including their paths) in the specified directory.</summary>
		public static String[] GetDirectories(String path)
		{
			return Instance.GetDirectories(path);
		}

		/// <summary>Sets the application's current working directory to the specified directory.</summary>
		public static void SetCurrentDirectory(string path)
		{
			Instance.SetCurrentDirectory(path);
		}
	}
}
