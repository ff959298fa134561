/*
 * Declares file operations on path strings: existence, deletion, copy, move, opening streams, and
 * reading attributes and timestamps.
 */
using System;
using System.IO;

namespace RenneBex.IO
{
    interface IFile
    {
        Boolean Exists(String path);

        void Delete(String path);

        void Copy(String src, String destination);

        void Move(String src, String destination);

        FileStream Create(String path);

        /// <summary>
        /// Unlike Create, this takes mode, access and sharing as separate arguments.
        /// </summary>
        FileStream Open(String path, FileMode filemode, FileAccess fileAccess, FileShare fileshare);

        FileAttributes GetAttributes(String path);

        DateTime GetCreationTime(String path);

        DateTime GetLastAccessTime(String path);

        DateTime GetLastWriteTime(String path);
    }
}
