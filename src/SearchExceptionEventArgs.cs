/*
 * Carries an exception raised during a search together with the path being examined, and lets
 * handlers decide whether the search stops; the searcher raises it, reads ExceptionPermanent
 * afterwards, and either rethrows or carries on with the next folder.
 */
using System;

namespace RenneBex
{
    public class SearchExceptionEventArgs : EventArgs
    {
        private readonly string m_CurrentFile;
        private bool m_ExceptionHandled;

        private Exception m_Exception;
        private bool m_ExceptionPermanent;


        public Exception Exception
        {
            get { return m_Exception; }
        }

        /// <summary>
        /// Null when the failure came before any entry of the current folder was reached.
        /// </summary>
        public string CurrentFile
        {
            get
            {
                string currentFileFullPath = m_CurrentFile;
                return currentFileFullPath;
            }
        }

        public bool ExceptionHandled
        {
            get {
                return m_ExceptionHandled;
            }
            set { m_ExceptionHandled = value; }
        }

        /// <summary>
        /// True makes the searcher rethrow and end the search; the default false skips the rest of
        /// the failing folder and continues.
        /// </summary>
        public bool ExceptionPermanent
        {
            get { return m_ExceptionPermanent; }
            set { m_ExceptionPermanent = value; }
        }

        public SearchExceptionEventArgs(Exception p_Exception, string p_CurrentFileFullPath)
        {
            m_Exception = p_Exception;
            m_CurrentFile = p_CurrentFileFullPath;
        }
    }
}
