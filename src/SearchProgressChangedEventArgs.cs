using System;
using System.Linq;

namespace RenneBex
{
    /// <summary>
    /// Provides data for the SearchProgressChanged event.
    /// </summary>
    public class SearchProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Stays 0 when no estimate exists, so 0 can mean either no estimate or no progress yet;
        /// the caller cannot tell these apart.
        /// </summary>
        private readonly int m_PercentageEstimated;
        private string m_LastFileSeen;
        private string m_CurrentFolder;
        /// <summary>
        /// MatchCount is set after construction and holds only the matches found since the previous
        /// report.
        /// </summary>
        private int m_MatchCount;

        /// <summary>
        /// Initializes a new instance of the SearchProgressChangedEventArgs class with the specified last file seen.
        /// </summary>
        public SearchProgressChangedEventArgs(string p_LastSeenFile, string p_CurrentFolder) : this(p_LastSeenFile, p_CurrentFolder, 0) { }

        /// <summary>
        /// Initializes a new instance of the SearchProgressChangedEventArgs class with the specified last file seen and percentage estimated.
        /// </summary>
        public SearchProgressChangedEventArgs(string p_LastSeenFile, string p_CurrentFolder, int p_PercentageEstimated)
        {
            m_CurrentFolder = p_CurrentFolder;
            m_LastFileSeen = p_LastSeenFile as string;

            // Values above 100 are capped by the caller before they reach this constructor.
            m_PercentageEstimated = p_PercentageEstimated;
        }


        /// <summary>
        /// The path of the last file seen by the search engine.
        /// </summary>
        public string LastFileSeen
        {
            get
            {
                return m_LastFileSeen;
            }
        }

        /// <summary>
        /// The current folder getting searched.
        /// </summary>
        public string CurrentFolder
        {
            get
            {
                return m_CurrentFolder;
            }
        }

        /// <summary>
        /// Percentage esimated currently searched of a whole search.
        /// </summary>
        public int PercentageEstimated
        {
            get { return m_PercentageEstimated; }
        }

        /// <summary>
        /// Amount of matched items from the search.
        /// </summary>
        public int MatchCount
        {
            get
            {
                return m_MatchCount;
            }
            set { m_MatchCount = value; }
        }
    }
}
