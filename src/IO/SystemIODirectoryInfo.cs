/*
 * Holds a DirectoryInfo given at construction; the parameterless constructor leaves it null for
 * subclasses.
 */
using System.IO;

namespace RenneBex.IO
{
    class SystemIODirectoryInfo : IDirectoryInfo
    {
        private DirectoryInfo m_DirInfo;

        public SystemIODirectoryInfo()
        { }

        public SystemIODirectoryInfo(DirectoryInfo directoryInfo)
        {
            m_DirInfo = directoryInfo;
        }
    }
}
