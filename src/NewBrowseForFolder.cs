using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// The Vista-style folder picker (IFileDialog with FOS_PICKFOLDERS). With ForceOldDialog set
    /// it shows the WinForms FolderBrowserDialog instead.
    /// </summary>
    internal class NewBrowseForFolder
    {
        private const uint FOS_PICKFOLDERS = 0x00000020;
        private const uint FOS_FORCEFILESYSTEM = 0x00000040;
        private const uint FOS_ALLNONSTORAGEITEMS = 0x00000080;
        private const int ERROR_CANCELLED = unchecked((int)0x800704C7);

        public string Title { get; set; }

        public string Description { get; set; }

        public bool FileSystemOnly { get; set; }

        public bool ShowNewFolderButton { get; set; } = true;

        public bool ForceOldDialog { get; set; }

        /// <summary>
        /// The folder chosen last; null until a folder was chosen.
        /// </summary>
        public ItemIdList SelectedFolderIdList { get; set; }

        public DialogResult ShowDialog(IntPtr hwndOwner)
        {
            if (ForceOldDialog || !ShellBrowser.IsVistaOrLater)
                return ShowFolderBrowserDialog(hwndOwner);

            var dialog = (IFileDialog)new FileOpenDialog();
            try
            {
                uint options;
                dialog.GetOptions(out options);
                options |= FOS_PICKFOLDERS | (FileSystemOnly ? FOS_FORCEFILESYSTEM : FOS_ALLNONSTORAGEITEMS);
                dialog.SetOptions(options);
                if (!string.IsNullOrEmpty(Title))
                    dialog.SetTitle(Title);

                int hr = dialog.Show(hwndOwner);
                if (hr == ERROR_CANCELLED)
                    return DialogResult.Cancel;
                Marshal.ThrowExceptionForHR(hr);

                IShellItemNative item;
                dialog.GetResult(out item);
                SelectedFolderIdList = new ItemIdList(item);
                return DialogResult.OK;
            }
            finally
            {
                Marshal.ReleaseComObject(dialog);
            }
        }

        private DialogResult ShowFolderBrowserDialog(IntPtr hwndOwner)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                if (SelectedFolderIdList != null && !SelectedFolderIdList.IsInvalid)
                    dialog.SelectedPath = SelectedFolderIdList.Path;

                DialogResult result = dialog.ShowDialog(hwndOwner == IntPtr.Zero ? null : Control.FromHandle(hwndOwner));
                if (result == DialogResult.OK)
                    SelectedFolderIdList = new ItemIdList(dialog.SelectedPath);
                return result;
            }
        }

        [ComImport, Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
        private class FileOpenDialog
        {
        }

        /// <summary>
        /// IFileDialog (with IModalWindow::Show first), declared up to GetResult.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("42F85136-DB7E-439C-85F1-E4075D135FC8")]
        private interface IFileDialog
        {
            [PreserveSig]
            int Show(IntPtr hwndOwner);
            void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);
            void SetFileTypeIndex(uint iFileType);
            void GetFileTypeIndex(out uint piFileType);
            void Advise(IntPtr pfde, out uint pdwCookie);
            void Unadvise(uint dwCookie);
            void SetOptions(uint fos);
            void GetOptions(out uint pfos);
            void SetDefaultFolder(IShellItemNative psi);
            void SetFolder(IShellItemNative psi);
            void GetFolder(out IShellItemNative ppsi);
            void GetCurrentSelection(out IShellItemNative ppsi);
            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
            void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
            void GetResult(out IShellItemNative ppsi);
        }
    }
}
