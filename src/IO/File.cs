using System;
using System.IO;

namespace RenneBex.IO {
	/// <summary>Performs operations on System.IO.FileStream instances, which expose a Stream around a file, supporting both synchronous and asynchronous read and write operations. </summary>
	internal class File
	{
		/// <summary>
		/// Filled lazily from IOFactory; once set it is never replaced, even if AlphaFS becomes
		/// available later.
		/// </summary>
		private static IFile instance;
		static IFile Instance
		{
			get
			{
				// Same unlocked lazy pattern as Directory and Path, so concurrent first calls may
				// create more than one instance.
				if (instance == null)
				{
					instance = IOFactory.GetNewFileObject();
				}
				return instance;
			}
		}

		/// <summary>Returns true if the given file or directory exists, otherwise false.</summary>
		public static bool Exists(string path)
		{
			return Instance.Exists(path);
		}

		/// <summary>Deletes the specified file. Be sure to wrap any calls to this method in a try/catch block to handle any IO or security exceptions that might occur.</summary>
		public static void Delete(string path)
		{
			Instance.Delete(path);
		}

		/// <summary>Copies a file</summary>
		public static void Copy(string src, string destination)
		{
			Instance.Copy(src, destination);
		}

		/// <summary>Moves a file.</summary>
		public static void Move(string src, string destination)
		{
			Instance.Move(src, destination);
		}

		/// <summary>Creates a file at the specified path. If the file already exists, it is overwritten. Wrap any calls to this method in a try/catch statement to handle any exceptions that may occur.</summary>
		public static FileStream Create(string path)
		{
			// The stream is returned open; the caller owns it and must dispose it to release the
			// file handle.
			return Instance.Create(path);
		}

		/// <summary>Opens a file with the given filemode (read, write) fileAccess(read, write, readwrite) and fileshare (write, read, writeread). Any calls should be wrapped in a try/catch statement.</summary>
		public static FileStream Open(string path, FileMode filemode, FileAccess fileAccess, FileShare fileshare)
		{
			// The three mode arguments are passed through unchanged to the chosen back end.
			return Instance.Open(path, filemode, fileAccess, fileshare);
		}

		/// <summary>Returns a System.IO.FileAttribute for a particular file.</summary>
		public static FileAttributes GetAttributes(string path)
		{
			return Instance.GetAttributes(path);
		}

		/// <summary>Get the time a file or directory was created.</summary>
		public static DateTime GetCreationTime(string path)
		{
			return Instance.GetCreationTime(path);
		}

		/// <summary>Get the last time the file or directory was accessed.</summary>
		public static DateTime GetLastAccessTime(string path)
		{
			return Instance.GetLastAccessTime(path);
		}

		/// <summary>Gets the last date and time a file or directory was written.</summary>
		public static DateTime GetLastWriteTime( string path )
		{
			return Instance.GetLastWriteTime(path);
		}

		/// <summary>Gets the size of the file.</summary>
		public static long GetSize(string path)
		{
			// The size comes from PathCollection rather than the IFile instance, so it does not go
			// through the AlphaFS or System.IO choice made here.
			return PathCollection.GetFileSize( path );
		}
	}
}
