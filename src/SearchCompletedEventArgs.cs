using System;

namespace RenneBex
{
    /// <summary>
    /// Provides data for the SearchCompleted event.
    /// </summary>
    public class SearchCompletedEventArgs : EventArgs
    {
        private bool m_Cancelled;
        private Exception m_Error;



        /// <summary>
        /// Initializes a new instance of the SearchCompletedEventArgs class.
        /// </summary>
        public SearchCompletedEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SearchCompletedEventArgs class with the specified cancellation flag.
        /// </summary>
        public SearchCompletedEventArgs(bool p_Cancelled)
        {
            // The parameterless constructor leaves Cancelled false and Error null, which stands
            // for a normal finish.
            m_Cancelled = p_Cancelled;
        }

        /// <summary>
        /// Initializes a new instance of the SearchCompletedEventArgs class with the specified error.
        /// </summary>
        public SearchCompletedEventArgs(Exception p_Error)
        {
            // Only one of error or cancellation can be set through the constructors; the other
            // keeps its default, false or null.
            m_Error = p_Error as Exception;
        }


        /// <summary>
        /// Gets a value indicating whether a search was cancelled.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                bool cancelledStatus = m_Cancelled;

                return cancelledStatus;
            }
        }

        /// <summary>
        /// Gets the Exception that occurred during a search.
        /// </summary>
        public Exception Error
        {
            get
            {
                return m_Error;
            }
        }
    }
}
