using System;
using System.Reflection;

namespace RenneBex.IO {
	/// <summary>  equalent to .NET framework System.IO.Path  </summary>
	internal class AlphaFSPath : SystemIOPath, IPath
	{
		private Assembly m_Assembly;
		/// <summary>
		/// Static and shared, like DirectoryType, so every instance uses the first resolved Path
		/// type.
		/// </summary>
		private static Type m_PathType;
		private Type PathType
		{
			get
			{
				if (m_PathType == null)
				{
					// The full type name has to match the library's namespace exactly, or null is
					// returned.
					m_PathType = m_Assembly.GetType("Alphaleonis.Win32.Filesystem.Path");
				}
				return m_PathType;
			}
		}

		/// <summary>
		/// Both methods share this delegate type because each maps one string to one string.
		/// </summary>
		delegate String StringFromPathDelegate(String path);
		private StringFromPathDelegate m_PathGetDirectoryDelegate;
		private StringFromPathDelegate m_PathGetPathRootDelegate;

		/// <summary>Constructor - must be passed an instance of the assembly that contains Alphaleonis.Win32.Filesystem</summary>
		internal AlphaFSPath(Assembly p_Assembly)
		{
			m_Assembly = p_Assembly;
		}

		/// <summary>Gets the directory for the current file.</summary>
		public override string GetDirectoryName(String path)
		{
			if (m_PathGetDirectoryDelegate == null)
			{
				// Only the single-string overload is bound; the extra AlphaFS overloads are not
				// reachable through this class.
				MethodInfo RealMethod = PathType.GetMethod("GetDirectoryName", new Type[] { typeof(string) });
				m_PathGetDirectoryDelegate = (StringFromPathDelegate)Delegate.CreateDelegate(typeof(StringFromPathDelegate), null, RealMethod);
			}
			return m_PathGetDirectoryDelegate(path);
		}

		/// <summary>Gets the path root for the current file.</summary>
		public override String GetPathRoot(String path)
		{
			if (m_PathGetPathRootDelegate == null)
			{
				// For extended-length paths the root returned by AlphaFS may differ from what
				// System.IO returns.
				MethodInfo RealMethod = PathType.GetMethod("GetPathRoot", new Type[] { typeof(string) });
				m_PathGetPathRootDelegate = (StringFromPathDelegate)Delegate.CreateDelegate(typeof(StringFromPathDelegate), null, RealMethod);
			}
			return m_PathGetPathRootDelegate(path);
		}
	}
}
