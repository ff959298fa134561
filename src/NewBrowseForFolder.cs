/*
 * Shows the shell's COM file open dialog in folder-picking mode and returns the chosen folder as
 * an ItemIdList. ShowDialog creates the dialog object, adds the folder options to its defaults,
 * sets the title and start folder, and shows it modally. On OK it stores the result in
 * SelectedFolderIdList. When the dialog cannot be created, it sets ForceOldDialog and returns None
 * instead of throwing; once the object exists, it is released in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// The Vista-style folder picker (IFileDialog with FOS_PICKFOLDERS). BrowseForFolder shows its
    /// classic dialog instead while ForceOldDialog is set.
    /// </summary>
    internal class NewBrowseForFolder
    {
        private static readonly Guid CLSID_FileOpenDialog = new Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7");
        /// <summary>
        /// In-process server only, so the dialog runs inside this process.
        /// </summary>
        private const uint CLSCTX_INPROC_SERVER = 1;
        private const uint FOS_PICKFOLDERS = 0x00000020;
        private const uint FOS_FORCEFILESYSTEM = 0x00000040;
        private const uint FOS_ALLNONSTORAGEITEMS = 0x00000080;
        /// <summary>
        /// The HRESULT form of the Win32 cancel error; the literal exceeds int.MaxValue, hence
        /// unchecked.
        /// </summary>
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

        /// <summary>
        /// Opens in startPath when it parses. Where the dialog's class is not registered, ForceOldDialog
        /// is set and None is returned, and the caller shows the classic dialog.
        /// </summary>
        public DialogResult ShowDialog(IntPtr hwndOwner, string startPath)
        {
            object instance;
            if (!ShellApi.Succeeded(ShellApi.NativeMethods.CoCreateInstance(CLSID_FileOpenDialog, IntPtr.Zero, CLSCTX_INPROC_SERVER, typeof(IFileDialog).GUID, out instance)))
            {
                ForceOldDialog = true;
                return DialogResult.None;
            }

            var dialog = (IFileDialog)instance;
            try
            {
                uint options;
                // Reads the dialog's default options first and ORs ours in, so its other defaults
                // stay set.
                dialog.GetOptions(out options);
                // FileSystemOnly limits picks to file system folders; otherwise folders without a
                // file system path can be chosen as well.
                options |= FOS_PICKFOLDERS | (FileSystemOnly ? FOS_FORCEFILESYSTEM : FOS_ALLNONSTORAGEITEMS);
                dialog.SetOptions(options);
                if (!string.IsNullOrEmpty(Title))
                    dialog.SetTitle(Title);
                IShellItemNative folder;
                // A start path that does not parse is ignored, and the dialog opens where it would
                // by default.
                if (!string.IsNullOrEmpty(startPath) && ShellApi.Succeeded(VistaControl.SHCreateItemFromParsingName(startPath, IntPtr.Zero, typeof(IShellItemNative).GUID, out folder)))
                    dialog.SetFolder(folder);

                // Show keeps its HRESULT (PreserveSig), so a cancel comes back as a value instead
                // of an exception; any other failure is thrown below, and success codes pass
                // through.
                int hr = dialog.Show(hwndOwner);
                if (hr == ERROR_CANCELLED)
                    return DialogResult.Cancel;
                Marshal.ThrowExceptionForHR(hr);

                IShellItemNative item;
                dialog.GetResult(out item);
                // The previous SelectedFolderIdList is replaced only on OK.
                SelectedFolderIdList = new ItemIdList(item);
                return DialogResult.OK;
            }
            finally
            {
                Marshal.ReleaseComObject(dialog);
            }
        }

        /// <summary>
        /// IFileDialog (with IModalWindow::Show first), declared up to GetResult.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("42F85136-DB7E-439C-85F1-E4075D135FC8")]
        private interface IFileDialog
        {
            /// <summary>
            /// COM calls methods by vtable slot, so they are declared in native order, with Show
            /// first as inherited from IModalWindow. Every slot up to GetResult is declared so that
            /// each call reaches the right entry.
            /// </summary>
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
