/*
 * Declares directory operations on path strings: existence checks, recursive or plain deletion,
 * creation returning an IDirectoryInfo, listing entries, and setting the current directory.
 */
using System;
using System.Diagnostics.Contracts;

namespace RenneBex.IO
{
    interface IDirectory
    {
        Boolean Exists(String dirName);

        void Delete(String path, Boolean recursive);

        IDirectoryInfo CreateDirectory(String path);

        String[] GetFiles(String path);

        String[] GetFileSystemEntries(String path);

        String[] GetDirectories(String path);

        void SetCurrentDirectory(String path);
    }
}
