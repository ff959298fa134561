/*
 * Keeps a directory-info object as an untyped reference, and its base class's own DirectoryInfo
 * field stays null.
 */
using System;

namespace RenneBex.IO
{
    class AlphaFSDirectoryInfo : SystemIODirectoryInfo, IDirectoryInfo
    {
        private object m_DirInfo;

        public AlphaFSDirectoryInfo(Object alphaFSDirectoryInfo)
        {
            m_DirInfo = alphaFSDirectoryInfo;
        }
    }
}
