using System;
using System.IO;

namespace RenneBex.IO
{
    /// <summary>
    /// Implements IPath over System.IO.Path. These calls work on strings only and never touch the
    /// disk.
    /// </summary>
    class SystemIOPath : IPath
    {
        /// <summary>
        /// If path2 is rooted, Path.Combine returns path2 and path1 is dropped.
        /// </summary>
        public virtual String Combine(String path1, String path2)
        {
            return Path.Combine(path1, path2);
        }

        /// <summary>
        /// Returns null when the path is a root, such as a bare drive.
        /// </summary>
        public virtual String GetDirectoryName(String path)
        {
            return Path.GetDirectoryName(path);
        }

        public virtual String GetExtension(String path)
        {
            return Path.GetExtension(path);
        }

        public virtual String GetFileName(String path)
        {
            return Path.GetFileName(path);
        }

        public virtual String GetPathRoot(String path)
        {
            return Path.GetPathRoot(path);
        }

        public virtual String GetTempPath()
        {
            return Path.GetTempPath();
        }

        public virtual Boolean IsPathRooted(String path)
        {
            return Path.IsPathRooted(path);
        }
    }
}
