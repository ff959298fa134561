using System;
using System.Reflection;
using System.IO;

namespace RenneBex.IO {
	/// <summary>
	///   equalent to .NET framework System.IO.Directory
	/// </summary>
	internal class AlphaFSDirectory : SystemIODirectory, IDirectory
	{
		private Assembly m_Assembly;
		/// <summary>
		/// The Type is static and shared across instances, while the assembly is per instance; the
		/// first instance to resolve it fixes the type for all.
		/// </summary>
		private static Type m_DirectoryType;
		private Type DirectoryType
		{
			get
			{
				if (m_DirectoryType == null)
				{
					// If the assembly lacks this type, this returns null and the following
					// GetMethod calls throw NullReferenceException.
					m_DirectoryType = m_Assembly.GetType("Alphaleonis.Win32.Filesystem.Directory");
				}
				return m_DirectoryType;
			}
		}

		/// <summary>
		/// Each delegate signature has to match the static AlphaFS method exactly, or
		/// CreateDelegate throws ArgumentException.
		/// </summary>
		delegate Boolean DirectoryExistsDelegate(String path);
		private DirectoryExistsDelegate m_DirExistsDelegate;

		delegate void DirectoryDeleteDelegate(String path, Boolean recursive);
		private DirectoryDeleteDelegate m_DirDeleteDelegate;

		/// <summary>
		/// Returns object because the library's DirectoryInfo type is only known at run time.
		/// </summary>
		delegate object DirectoyInfoFromPathDelegate(String path);
		private DirectoyInfoFromPathDelegate m_CreateDirectoryDelegate;

		delegate string[] DirectoryGetStringArrayDelegate(String path);
		private DirectoryGetStringArrayDelegate m_DirectoryGetFilesDelegate;
		private DirectoryGetStringArrayDelegate m_DirectoryGetFileEntriesDelegate;
		private DirectoryGetStringArrayDelegate m_DirectoryGetDirectoriesDelegate;

		delegate void DirectoryVoidOperationOnPathDelegate(String path);
		private DirectoryVoidOperationOnPathDelegate m_DirectorySetCurrentDirectoryDelegate;

		/// <summary>Constructor - must be passed an instance of the assembly that contains Alphaleonis.Win32.Filesystem</summary>
		internal AlphaFSDirectory(Assembly p_Assembly)
		{
			m_Assembly = p_Assembly;
		}

		/// <summary>Returns true if the given file or directory exists, otherwise false.</summary>
		public override bool Exists(string path)
		{
			// The delegate is bound on first use and reused, so reflection lookup cost is paid
			// once per method per instance.
			if (m_DirExistsDelegate == null)
			{
				// The exact parameter list picks the single-string overload among the library's
				// overloads.
				MethodInfo RealMethod = DirectoryType.GetMethod("Exists", new Type[] { typeof(string) });
				// A null target creates an open delegate to a static method.
				m_DirExistsDelegate = (DirectoryExistsDelegate)Delegate.CreateDelegate(typeof(DirectoryExistsDelegate), null, RealMethod);
			}
			return m_DirExistsDelegate(path);
		}

		/// <summary>Deletes the specified directory and, if indicated, any subdirectories and files in the directory. Deleting a directory can throw several exceptions. Be sure to wrap any call to this function in a try/catch block.</summary>
		public override void Delete(String path, Boolean recursive)
		{
			if (m_DirDeleteDelegate == null)
			{
				// The parameter types must be string and bool to pick this overload; a different
				// list makes GetMethod return null.
				MethodInfo RealMethod = DirectoryType.GetMethod("Delete", new Type[] { typeof(string), typeof( bool ) } );
				m_DirDeleteDelegate = (DirectoryDeleteDelegate)Delegate.CreateDelegate(typeof(DirectoryDeleteDelegate), null, RealMethod);
			}
			m_DirDeleteDelegate(path, recursive);
		}

		/// <summary>Creates all directories and subdirectories as specified by path. If the directory already exists, this method does nothing.</summary>
		public override IDirectoryInfo CreateDirectory(string path)
		{
			if (m_CreateDirectoryDelegate == null)
			{
				MethodInfo RealMethod = DirectoryType.GetMethod("CreateDirectory", new Type[] { typeof(string) } );
				m_CreateDirectoryDelegate = (DirectoyInfoFromPathDelegate)Delegate.CreateDelegate(typeof(DirectoyInfoFromPathDelegate), null, RealMethod);
			}
			// The raw library object is wrapped so callers never depend on the AlphaFS types
			// directly.
			return new AlphaFSDirectoryInfo( m_CreateDirectoryDelegate(path ));
		}

		/// <summary>Returns the names of all files (including their paths) in the specified directory.</summary>
		public override string[] GetFiles(string path)
		{
			if (m_DirectoryGetFilesDelegate == null)
			{
				MethodInfo RealMethod = DirectoryType.GetMethod("GetFiles", new Type[] { typeof(string) });
				m_DirectoryGetFilesDelegate = (DirectoryGetStringArrayDelegate)Delegate.CreateDelegate(typeof(DirectoryGetStringArrayDelegate), null, RealMethod);
			}
			return m_DirectoryGetFilesDelegate(path);
		}


		/// <summary>Returns the names of all files and subdirectories in a directory.</summary>
		public override string[] GetFileSystemEntries(string path)
		{
			if (m_DirectoryGetFileEntriesDelegate == null)
			{
				MethodInfo RealMethod = DirectoryType.GetMethod("GetFileSystemEntries", new Type[] { typeof(string) });
				m_DirectoryGetFileEntriesDelegate = (DirectoryGetStringArrayDelegate)Delegate.CreateDelegate(typeof(DirectoryGetStringArrayDelegate), null, RealMethod);
			}
			return m_DirectoryGetFileEntriesDelegate(path);
		}

		/// <summary>Returns the names of subdirectories (including their paths) in the specified directory.</summary>
		public override string[] GetDirectories(string path)
		{
			if (m_DirectoryGetDirectoriesDelegate == null)
			{
				// GetMethod returns null if no overload matches exactly, and CreateDelegate then
				// throws ArgumentNullException.
				MethodInfo RealMethod = DirectoryType.GetMethod("GetDirectories", new Type[] { typeof(string) });

				m_DirectoryGetDirectoriesDelegate = (DirectoryGetStringArrayDelegate)Delegate.CreateDelegate(typeof(DirectoryGetStringArrayDelegate), null, RealMethod);
			}
			return m_DirectoryGetDirectoriesDelegate(path);
		}

		/// <summary>Sets the application's current working directory to the specified directory.</summary>
		public override void SetCurrentDirectory(string path)
		{
			if (m_DirectorySetCurrentDirectoryDelegate == null)
			{
				// This changes the process-wide working directory, which affects every relative
				// path used afterwards.
				MethodInfo RealMethod = DirectoryType.GetMethod("SetCurrentDirectory", new Type[] { typeof(string) });

				m_DirectorySetCurrentDirectoryDelegate = (DirectoryVoidOperationOnPathDelegate)Delegate.CreateDelegate(typeof(DirectoryVoidOperationOnPathDelegate), null, RealMethod);
			}
			m_DirectorySetCurrentDirectoryDelegate(path);
		}
	}
}
