using System;

namespace RenneBex
{
    /// <summary>
    /// Provides data for the FileMatch event.
    /// </summary>
    public class FileMatchEventArgs : EventArgs
    {
        private readonly string m_File;
        private bool m_FileMatchesSearchCriterion;


        /// <summary>
        /// Initializes a new instance of the FileMatchEventArgs class with the specified file name.
        /// </summary>
        /// <param name="p_File">The name of the file being examined.</param>
        public FileMatchEventArgs(string p_File)
        {
            m_File = p_File;
            // Every file counts as a match by default; a handler must set this to false to reject
            // it.
            m_FileMatchesSearchCriterion = true;
        }


        /// <summary>
        /// Gets the full path of the file being examined.
        /// </summary>
        public string File
        {
            get
            {
                return m_File;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file being examined matches the search criterion.
        /// </summary>
        public bool FileMatchesSearchCriterion
        {
            get { return m_FileMatchesSearchCriterion; }
            set { m_FileMatchesSearchCriterion = value; }
        }
    }
}
