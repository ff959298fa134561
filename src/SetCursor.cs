using System.Windows.Forms;

namespace RenneBex
{
    internal partial class SetCursor
    {
        /// <summary>
        /// Shows the given cursor until the next mouse message; the wait cursor state is left as
        /// it is, so Dispose has nothing to change.
        /// </summary>
        public SetCursor(Cursor pCursor)
        {
            m_OldUseWaitCursor = Application.UseWaitCursor;
            m_Active = true;
            Cursor.Current = pCursor;
        }
    }
}
