using System.Reflection;

namespace RenneBex.IO {
	/// <summary>Factory to get platform specific implementation of the I/O classes.</summary>
	internal class IOFactory
	{
		private static Assembly m_AlphaFS;
		private static bool m_CheckedAlphaFS = false;

		/// <summary>Returns true if AlphaFS could be loaded; the load is attempted only once.</summary>
		internal static bool AlphaFSLoaded()
		{
			// The result is cached in m_CheckedAlphaFS, so a missing library is probed for only
			// once per process.
			if (!m_CheckedAlphaFS)
			{
				try
				{
					// Loading by simple name means the assembly has to be resolvable from the
					// application's probe paths.
					m_AlphaFS = Assembly.Load("AlphaFS");
				}
				catch (System.IO.FileNotFoundException)
				{
					// A missing or unloadable assembly selects the System.IO fallback instead of
					// failing; any other load error still propagates.
					m_AlphaFS = null;
				}
				catch (System.IO.FileLoadException)
				{
					m_AlphaFS = null;
				}
				// Set after either outcome so a failed load is not retried on every call.
				m_CheckedAlphaFS = true;
			}
			return (m_AlphaFS != null);
		}

		internal static IFile GetNewFileObject()
		{
			if (AlphaFSLoaded())
			{
				// The loaded assembly is handed over so the wrapper can look up its types by name.
				return new AlphaFSFile( m_AlphaFS );
			}
			else
				return new SystemIOFile();
		}

		internal static IDirectory GetNewDirectoryObject()
		{
			if (AlphaFSLoaded())
			{
				return new AlphaFSDirectory( m_AlphaFS );
			}
			else
				return new SystemIODirectory();
		}

		internal static IPath GetNewPathObject()
		{
			if (AlphaFSLoaded())
			{
				return new AlphaFSPath( m_AlphaFS );
			}
			else
				return new SystemIOPath();
		}
	}
}
