using System;

namespace RenneBex.IO
{
    /// <summary>
    /// Path string operations, implemented over System.IO.Path or AlphaFS.
    /// </summary>
    interface IPath
    {
        String Combine(String path1, String path2);

        String GetDirectoryName(String path);

        String GetExtension(String path);

        String GetFileName(String path);

        String GetPathRoot(String path);

        String GetTempPath();

        Boolean IsPathRooted(String path);
    }
}
