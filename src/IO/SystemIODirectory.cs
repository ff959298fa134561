/*
 * Forwards directory operations to the static System.IO.Directory methods. Every member is
 * virtual, so a subclass can swap in another implementation behind IDirectory.
 */
using System;
using System.IO;

namespace RenneBex.IO
{
    class SystemIODirectory : IDirectory
    {
        public virtual bool Exists(String dirName)
        {
            return System.IO.Directory.Exists(dirName);
        }

        public virtual void Delete(String path, bool recursive)
        {
            System.IO.Directory.Delete(path, recursive);
        }

        /// <summary>
        /// If the directory already exists, Directory.CreateDirectory returns its info without
        /// error; the result is wrapped in SystemIODirectoryInfo.
        /// </summary>
        public virtual IDirectoryInfo CreateDirectory(String path)
        {
            return new SystemIODirectoryInfo(System.IO.Directory.CreateDirectory(path));
        }

        /// <summary>
        /// Returns full paths of files only, not subdirectories, in no guaranteed order.
        /// </summary>
        public virtual String[] GetFiles(String path)
        {
            String[] files;

            files = System.IO.Directory.GetFiles(path);

            return files;
        }

        public virtual String[] GetFileSystemEntries(String path)
        {
            return System.IO.Directory.GetFileSystemEntries(path);
        }

        public virtual String[] GetDirectories(String path)
        {
            return System.IO.Directory.GetDirectories(path);
        }

        /// <summary>
        /// Changes the process-wide working directory, which affects every later relative path.
        /// </summary>
        public virtual void SetCurrentDirectory(String path)
        {
            System.IO.Directory.SetCurrentDirectory(path);
        }
    }
}
