/*
 * Carries the data for a cancelable notification raised before a shell column changes: the
 * column's identifier and whether it was checked at that moment, with Cancel starting false so
 * handlers must set it to stop the change.
 */
using System.ComponentModel;

namespace RenneBex
{
    public class BeforeShellColumnChangedCancelArgs : CancelEventArgs
    {
        private bool m_Checked;

        private SHCOLUMNID m_ShellColumnId;

        public bool Checked
        {
            get
            {
                return m_Checked;
            }
        }

        public SHCOLUMNID ShellColumnId
        {
            get
            {
                char[] array = ImageFactoryThumbnailExtractorImpl.Ⴈ;
                return m_ShellColumnId;
            }
        }

        public BeforeShellColumnChangedCancelArgs(SHCOLUMNID shellColumnId, bool colWasChecked)
            : base(cancel: false)
        {
            // Checked holds the column's state before the change, not the requested new state.
            m_Checked = colWasChecked;
            m_ShellColumnId = shellColumnId;
        }
    }
}
