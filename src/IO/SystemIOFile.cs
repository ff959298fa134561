/*
 * Forwards file operations to the static System.IO.File methods, with each member virtual so a
 * subclass can override it.
 */
using System;
using System.IO;

namespace RenneBex.IO
{
    class SystemIOFile : IFile
    {
        public virtual bool Exists(String filename)
        {
            return System.IO.File.Exists(filename);
        }

        public virtual void Delete(String path)
        {
            System.IO.File.Delete(path);
        }

        /// <summary>
        /// This two-argument File.Copy throws IOException if the destination already exists; it
        /// never overwrites.
        /// </summary>
        public virtual void Copy(String src, String destination)
        {
            System.IO.File.Copy(src, destination);
        }

        public virtual void Move(String src, String destination)
        {
            System.IO.File.Move(src, destination);
        }

        /// <summary>
        /// Overwrites any existing file at the path; the caller must dispose the returned stream.
        /// </summary>
        public virtual FileStream Create(String path)
        {
            return System.IO.File.Create(path);
        }

        public virtual FileStream Open(String path, FileMode filemode, FileAccess fileAccess, FileShare fileshare)
        {
            return System.IO.File.Open(path, filemode, fileAccess, fileshare);
        }

        public virtual FileAttributes GetAttributes(String path)
        {
            return System.IO.File.GetAttributes(path);
        }

        /// <summary>
        /// The three time getters return local time, not UTC.
        /// </summary>
        public virtual DateTime GetCreationTime(String path)
        {
            return System.IO.File.GetCreationTime(path);
        }

        public virtual DateTime GetLastAccessTime(String path)
        {
            return System.IO.File.GetLastAccessTime(path);
        }

        public virtual DateTime GetLastWriteTime(String path)
        {
            return System.IO.File.GetLastWriteTime(path);
        }
    }
}
