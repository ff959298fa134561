using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace RenneBex
{
    /// <summary>
    /// Enumerates all files of a path collection, including the files
    /// contained in the folders of the collection and their subfolders.
    /// </summary>
    internal class FileEnumerator : IEnumerable<string>
    {
        #region Member Variables

        /// <summary>
        /// Copy of the paths to enumerate.
        /// </summary>
        private PathCollection m_PathCollection;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="aPathCollection">The paths to enumerate.</param>
        public FileEnumerator(PathCollection aPathCollection)
        {
            // The paths are copied into a new collection so later changes to the source do not
            // affect an enumeration in progress; duplicate handling follows the source.
            m_PathCollection = new PathCollection();
            m_PathCollection.AllowDuplicates = aPathCollection.AllowDuplicates;
            m_PathCollection.Add((IEnumerable)aPathCollection);
        }

        #endregion Constructors

        #region Implementation

        /// <summary>
        /// Returns each existing file of the collection and every file below each existing folder.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            foreach (string item in m_PathCollection)
            {
                // Trailing asterisks are stripped so that an entry marked with a wildcard suffix
                // resolves to the plain file or folder path.
                string path = item.TrimEnd('*');

                if (RenneBex.IO.File.Exists(path))
                {
                    yield return path;
                }

                // This is not an else branch; a path that tests as both file and folder yields
                // itself and then its contents.
                if (RenneBex.IO.Directory.Exists(path))
                {
                    string[] files;
                    try
                    {
                        // The delimiter is appended so the folder is searched as a directory; all
                        // subfolders are included.
                        files = PathCollection.SafeGetFileSystemEntries(PathCollection.IncludeTrailingPathDelimiter(path), "*", SearchOption.AllDirectories);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // An access failure anywhere in the tree drops every file of that folder,
                        // and enumeration continues with the next item.
                        files = new string[0];
                    }

                    foreach (string file in files)
                    {
                        yield return file;
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion Implementation

    }//eof class

}//eof namespace
