/*
 * Forwards path handling to the static System.IO.Path methods, with each member virtual so a
 * subclass can override it.
 */
using System;
using System.IO;

namespace RenneBex.IO
{
    class SystemIOPath : IPath
    {
        public virtual String Combine(String path1, String path2)
        {
            // If path2 is rooted, Path.Combine returns path2 alone, dropping path1; for example
            // "a" with "C:\b" gives "C:\b".
            return System.IO.Path.Combine(path1, path2);
        }

        /// <summary>
        /// Returns null for a root such as "C:\", so callers walking up a tree can stop there.
        /// </summary>
        public virtual String GetDirectoryName(String path)
        {
            return System.IO.Path.GetDirectoryName(path);
        }

        public virtual String GetExtension(String path)
        {
            return System.IO.Path.GetExtension(path);
        }

        public virtual String GetFileName(String path)
        {
            return System.IO.Path.GetFileName(path);
        }

        public virtual String GetPathRoot(String path)
        {
            return System.IO.Path.GetPathRoot(path);
        }

        public virtual String GetTempPath()
        {
            return System.IO.Path.GetTempPath();
        }

        public virtual Boolean IsPathRooted(String path)
        {
            return System.IO.Path.IsPathRooted(path);
        }
    }
}
