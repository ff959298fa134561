using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// Provides the methods a preview handler must implement.
    /// </summary>
    public interface IShellPreviewHandler
    {
        /// <summary>
        /// Load or reload a file.
        /// </summary>
        /// <param name="p_Parent">Parent</param>
        /// <param name="p_Path">Path</param>
        /// <param name="p_AbsolutePidl">Absolute Pidl</param>
        /// <returns>Load succeeded</returns>
        bool Load(ShellFilePreview p_Parent, string p_Path, ItemIdList p_AbsolutePidl);

        /// <summary>
        /// Unload any file currently in this control.
        /// </summary>
        void Unload();

        ///<summary>
        ///Shows the control.
        ///</summary>
        void Show();

        /// <summary>
        /// Resizes the control.
        /// </summary>
        void Resize();

    }
}
