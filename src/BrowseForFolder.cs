using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// A BrowseForFolder dialog that uses the Vista-style dialog by default instead
    /// of a simple directory tree.
    /// </summary>
    [ToolboxItem(false),
    Description("A BrowseForFolder dialog that uses the Vista-style dialog by default instead of a simple directory tree.")]
    public partial class BrowseForFolder : CommonDialog
    {
        public string Title
        {
            get { return m_newDialog.Title; }
            set { m_newDialog.Title = value; }
        }

        public string Description
        {
            get { return m_newDialog.Description; }
            set { m_newDialog.Description = value; }
        }

        public Environment.SpecialFolder RootFolder
        {
            get { return m_rootFolder; }
            set { m_rootFolder = value; }
        }
        private Environment.SpecialFolder m_rootFolder;

        public string SelectedPath
        {
            get { return m_selectedPath; }
            set { m_selectedPath = value; }
        }
        private string m_selectedPath;

        public ItemIdList SelectedFolderIdList
        {
            get { return m_newDialog.SelectedFolderIdList; }
        }

        public bool FileSystemOnly
        {
            get { return m_newDialog.FileSystemOnly; }
            set { m_newDialog.FileSystemOnly = value; }
        }

        public bool ShowNewFolderButton
        {
            get { return m_newDialog.ShowNewFolderButton; }
            set { m_newDialog.ShowNewFolderButton = value; }
        }

        public bool ForceOldDialog
        {
            get { return m_newDialog.ForceOldDialog; }
            set { m_newDialog.ForceOldDialog = value; }
        }

        /// <summary>
        /// Title, Description, FileSystemOnly, ShowNewFolderButton, ForceOldDialog and the selected
        /// id list are stored here; RootFolder and SelectedPath are kept on this class instead.
        /// </summary>
        NewBrowseForFolder m_newDialog = new NewBrowseForFolder();

        /// <summary>
        /// Shows the standard (shell32 helper) browse dialog.
        /// </summary>
        private DialogResult ShowOldDialog(IntPtr hwndOwner)
        {
            DialogResult result;
            FolderBrowserDialog dlg;

            // use the regular dialog since we don't support Vista dialog
            dlg = new FolderBrowserDialog();
            // The classic dialog takes only Description, so Title has no effect on this path.
            dlg.Description = Description;
            dlg.RootFolder = RootFolder;
            dlg.SelectedPath = SelectedPath;
            dlg.ShowNewFolderButton = this.ShowNewFolderButton;
            result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                m_selectedPath = dlg.SelectedPath;
                // SelectedFolderIdList reads from m_newDialog, so it is refreshed here to match the chosen
                // path; on Cancel both keep their earlier values.
                m_newDialog.SelectedFolderIdList = new ItemIdList(SelectedPath);
            }

            return result;

        }

        /// <summary>
        /// Shows the Vista-style dialog through m_newDialog, opening in SelectedPath; on OK the chosen folder's
        /// path is kept here too. Where m_newDialog can't create its dialog (None), the classic one is shown.
        /// </summary>
        private DialogResult ShowNewDialog(IntPtr hwndOwner)
        {
            DialogResult result = m_newDialog.ShowDialog(hwndOwner, SelectedPath);
            if (result == DialogResult.None)
                return ShowOldDialog(hwndOwner);
            if (result == DialogResult.OK)
                m_selectedPath = m_newDialog.SelectedFolderIdList.Path;
            return result;
        }

        /// <summary>
        /// Returns true only for OK. The modern dialog is used unless ForceOldDialog is set or the
        /// system is older than Vista.
        /// </summary>
        protected override bool RunDialog(IntPtr pOwner)
        {

            // use the vista style folder browser?
            if (!ForceOldDialog && ShellBrowser.IsVistaOrLater)
            {
                return (this.ShowNewDialog(pOwner) == DialogResult.OK);
            }
            else
            {
                return (this.ShowOldDialog(pOwner) == DialogResult.OK);
            }
        }

        public override void Reset()
        {
        }
    }

}
