using System.ComponentModel;
using RenneBex.IO;
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    /// <summary>
    /// This class is used as a wrapper around the Win32 shell API
    /// </summary>
    public partial class ShellBrowser : Component
    {
        #region Invokes

        /// <summary>
        /// Invokes the given shell command to the active object or, if not empty, to the object in the MultiObjects property.
        /// </summary>
        [Description("Invokes the given shell command to the active object or, if not empty, to the object in the MultiObjects property.")]
        public bool InvokeContextMenuCommand(string Command)
        {
            bool result = false;        //  Result from invoked command

            //  Call OnContextMenuItemSelected; a handler that clears ExecuteCommand stops the command
            if (!OnContextMenuItemSelected(Command))
            {
                return result;
            }

            CheckIfValid(true);

            if (Interface == null)
                throw new InvalidOperationException("ShellBrowser.InvokeContextMenuCommand: There is no active shell folder for which the command could be executed");

            // An empty command is treated as the default verb.
            if (string.IsNullOrEmpty(Command))
            {
                //  No command
                Command = "default";
            }

            // Deleting with nothing selected or an item lacking SFGAO_CANDELETE returns false
            // before any menu is built.
            if (ShellCommand.IsDelete(Command))
            {
                if (ItemIdList == null)
                {
                    if (m_multiObjects.Count <= 0)
                        return result;
                }
                else if (MultiObjects.Count == 0)
                {
                    //  The item must be deletable
                    if ((GetAttributes(SFGAOF.SFGAO_CANDELETE) & SFGAOF.SFGAO_CANDELETE) == 0)
                        return result;
                }
            }

            string FullPath = string.Empty;

            using (SetCursor sc = new SetCursor())  //  set busy cursor
            {
                try
                {
                    FullPath = string.Empty;

                    if (MultiObjects.Count > 0)
                    {
                        // The default verb cannot be sent to a whole selection at once, so each
                        // object is invoked on its own.
                        if (ShellCommand.IsDefault(Command))
                            return InvokeContextMenuCommandOnMultiObjects(Command);

                        //  Get full path of the first item
                        if (Path.IsPathRooted(MultiObjects[0]))
                            FullPath = MultiObjects[0];
                        else
                            FullPath = Folder + MultiObjects[0];
                    }
                    else
                    {
                        FullPath = Folder + ObjectName;
                    }

                    //  Invoke specific ContextMenu
                    IContextMenu ctxmenu = GetUIObject(ShellApi.IID_IContextMenu) as IContextMenu;

                    if (!(ctxmenu is IContextMenu))
                    {
                        //  No contextmenu exists
                        return result;
                    }

                    if (!OnBeforeShellCommand(Command))
                    {
                        return result;
                    }

                    IntPtr hMenu = ShellApi.NativeMethods.CreatePopupMenu();

                    try
                    {
                        if (ShellCommand.IsDefault(Command))
                        {
                            //  Just try to call the default verb of the item
                            if (ShellApi.Succeeded(ctxmenu.QueryContextMenu(hMenu, 0, 1, 32767, CMF.CMF_DEFAULTONLY)))
                            {
                                // GetMenuDefaultItem returns -1 (as uint) when there is no default
                                // item; only a non-zero id is passed on, and ids start at 1
                                // because QueryContextMenu was given idCmdFirst = 1.
                                int defaultItem = ShellApi.NativeMethods.GetMenuDefaultItem(hMenu, 0, 0);

                                if (defaultItem != 0)
                                    return Invoke(string.Empty, defaultItem, ctxmenu);
                            }
                        }
                        else if (ShellCommand.IsRename(Command))
                        {
                            // Rename is not sent to the shell handler; the parent did not take it
                            // above, so the rename event is raised here.
                            OnRenameItemSelected();
                            result = true;
                        }
                        else
                        {
                            //  Execute the verb using the handler, which is able to execute exactly this command
                            ctxmenu.QueryContextMenu(hMenu, 0, 1, 32767, CMF.CMF_EXPLORE);
                            result = Invoke(Command, -1, ctxmenu);
                        }
                    }
                    finally
                    {
                        // The popup menu is native; it is destroyed even if QueryContextMenu or
                        // InvokeCommand throws.
                        ShellApi.NativeMethods.DestroyMenu(hMenu);
                    }

                    if (ShellCommand.IsDelete(Command))
                    {
                        //  If the item still exists after a synchronous delete, the command failed
                        if (!AsyncOperations)
                        {
                            // This check is only meaningful when the delete ran synchronously;
                            // with async operations the file may still exist while the shell works
                            // on it.
                            if (PathCollection.FileOrFolderExists(FullPath))
                            {
                                result = false;
                            }
                        }
                    }
                }
                finally
                {
                    // The selection is cleared on every path, including early returns and
                    // exceptions, so the next command starts with only the active object.
                    MultiObjects.Clear();
                    // Shell extensions can change the floating-point control word; it is restored
                    // here after any native call.
                    ResetFPU();
                }
            }

            return result;
        }

        /// <summary>
        /// Invokes the given verb or, if CommandId is greater than zero, the menu command with this id on the given context menu
        /// </summary>
        private bool Invoke(string Command, int CommandId, IContextMenu p)
        {
            CMINVOKECOMMANDINFOEX ci;
            ci = new CMINVOKECOMMANDINFOEX();

            ci.cbSize = Marshal.SizeOf(ci);
            CMIC flags = CMIC.CMIC_MASK_UNICODE;

            // With async disabled the handler must finish before InvokeCommand returns, which the
            // delete check after invocation relies on.
            if (AsyncOperations)
                flags |= CMIC.CMIC_MASK_ASYNCOK;
            else
                flags |= CMIC.CMIC_MASK_NOASYNC;

            ci.fMask = flags;
            ci.hwnd = GetWindowHandle(true);

            if (CommandId > 0)
            {
                // Menu ids were assigned from 1, so the shell expects the zero-based offset; an id
                // of 5 is sent as MAKEINTRESOURCE(4). The verb travels as an integer in the
                // pointer, not as a string.
                ci.lpVerb = (IntPtr)(CommandId - 1);
                ci.lpVerbW = (IntPtr)(CommandId - 1);
            }
            else
            {
                // A negative or zero CommandId means the verb is passed by name, so both ANSI and
                // Unicode copies are allocated in unmanaged memory.
                ci.lpVerb = Marshal.StringToHGlobalAnsi(Command);
                ci.lpVerbW = Marshal.StringToHGlobalUni(Command);
            }

            ci.dwHotKey = 0;
            ci.hIcon = IntPtr.Zero;
            // 1 is SW_SHOWNORMAL, the show state for any window the command opens.
            ci.nShow = 1;
            ci.lpParameters = null;

            ci.lpDirectory = null;
            ci.lpTitle = null;
            ci.lpTitleW = null;
            ci.lpParametersW = null;
            ci.lpDirectoryW = null;

            if (Folder.Length > 0)
            {
                // Directories of 260 characters or more are not passed, so the handler falls back
                // to its own working directory.
                if (Folder.Length < 260)
                    ci.lpDirectoryW = Folder;
            }

            ci.ptInvoke.X = 0;
            ci.ptInvoke.Y = 0;

            //  Now call the desired command

            return ShellApi.Succeeded(p.InvokeCommand(ref ci));
        }


        #endregion

        #region Helpers

        public bool InvokeContextMenuCommandOnMultiObjects(string command)
        {
            bool result = true;

            //  Call the command for each object in the list //
            using (ShellBrowser browser = new ShellBrowser())
            {
                browser.Folder = Folder;

                foreach (string multiObject in m_multiObjects)
                {
                    browser.ObjectName = multiObject;

                    // The result is true only if every object's command succeeded; a failure does
                    // not stop the loop, so later objects are still processed.
                    result &= browser.InvokeContextMenuCommand(command);
                }
            }

            return result;
        }

        #endregion

        #region Special Folder Info

        /// <summary>
        /// Can be used to query if the currently active object is a folder or not.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Can be used to query if the currently active object is a folder or not.")]
        public bool IsFolder
        {
            get
            {
                if (ItemIdList == null)
                    return false;

                if (ItemIdList.IsInvalid)
                {
                    return false;
                }
                else
                {
                    if (FileSystemOnly)
                    {
                        if (HasAttributes(SFGAOF.SFGAO_FOLDER))
                        {
                            if (HasAttributes(SFGAOF.SFGAO_FILESYSANCESTOR))
                            {
                                // Zip archives report folder attributes but are treated as files
                                // when only file system objects are shown.
                                return !HasFileExtension(ObjectName, ".ZIP");
                            }
                            else
                                return false;
                        }
                        else
                            if (HasAttributes(SFGAOF.SFGAO_FILESYSTEM))
                        {
                            return false;
                        }
                        else
                            return false;
                    }
                    else
                        return HasAttributes(SFGAOF.SFGAO_FOLDER);
                }
            }
        }

        /// <summary>
        /// Checks if the currently active object has subfolders.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Checks if the currently active object has subfolders.")]
        public bool HasSubFolders
        {
            get
            {
                if (ItemIdList == null)
                    throw new InvalidOperationException("No active Element in ShellBrowser. Cannot return a value for HasSubFolders()");

                // A negative value means not yet computed; the result is cached as 0 or 1 for
                // later reads.
                if (_subFoldersState < 0)
                {
                    if (HasFileExtension(ObjectName, ".ZIP"))
                    {
                        // A zip file counts as having subfolders only when non-file-system items
                        // are shown, since only then can it be browsed.
                        if (FileSystemOnly)
                            _subFoldersState = 0;
                        else
                            _subFoldersState = 1;
                    }
                    else if (FileSystemOnly)
                    {
                        // Any one of these attribute bits is enough to mark the item as having
                        // subfolders.
                        if (HasAttributes(SFGAOF.SFGAO_FILESYSANCESTOR | SFGAOF.SFGAO_FILESYSTEM | SFGAOF.SFGAO_HASSUBFOLDER))
                            _subFoldersState = 1;
                        else
                            _subFoldersState = 0;
                    }
                    else if (SpecialFolder.Equals(ShellFolder.Controls))
                    {
                        _subFoldersState = 1;
                    }
                    else if (SpecialFolder.Equals(ShellFolder.Unknown) && string.IsNullOrEmpty(FullPath))
                    {
                        // With no known special folder and no path, the answer depends on whether
                        // the item can be enumerated.
                        _subFoldersState = IsEnumerable ? 1 : 0;
                    }
                    else
                    {
                        if (HasAttributes(SFGAOF.SFGAO_HASSUBFOLDER))
                            _subFoldersState = 1;
                        else
                            _subFoldersState = 0;
                    }
                }

                return _subFoldersState > 0;
            }
        }

        /// <summary>
        /// Checks if the currently active object is hidden.
        /// </summary>
        [Description("Checks if the currently active object is hidden.")]
        public bool IsHidden()
        {
            return HasAttributes(SFGAOF.SFGAO_HIDDEN);
        }

        /// <summary>
        /// Checks if the currently active object is compressed.
        /// </summary>
        [Description("Checks if the currently active object is compressed.")]
        public bool IsCompressed()
        {
            return HasAttributes(SFGAOF.SFGAO_COMPRESSED);
        }

        public bool CanRename()
        {
            return HasAttributes(SFGAOF.SFGAO_CANRENAME);
        }

        /// <summary>
        /// Checks if the currently active object is encrypted.
        /// </summary>
        [Description("Checks if the currently active object is encrypted.")]
        public bool IsEncrypted()
        {
            return HasAttributes(SFGAOF.SFGAO_ENCRYPTED);
        }

        /// <summary>
        /// Checks if the currently active object is a file system object that can be accesses through a path.
        /// </summary>
        [Description("Checks if the currently active object is a file system object that can be accesses through a path.")]
        public bool IsFileSystemFolder()
        {
            // The desktop has a file system path but is never treated as a file system folder
            // here.
            if (FolderIdList.IsSpecialFolder(ShellFolder.Desktop))
            {
                return (false);
            }
            else
            {
                if (Folder.Length > 0)
                {
                    // The trailing delimiter is removed first so that a folder such as C:\a.zip\
                    // is still recognised by its extension; the comparison ignores case.
                    return (!Path.GetExtension(PathCollection.ExcludeTrailingPathDelimiter(Folder)).Equals(".ZIP", StringComparison.CurrentCultureIgnoreCase));
                }
                else
                    return (false);
            }
        }

        /// <summary>
        /// Checks if the currently active object is a link or shortcut.
        /// </summary>
        [Description("Checks if the currently active object is a link or shortcut.")]
        public bool IsLink()
        {
            return HasAttributes(SFGAOF.SFGAO_LINK);
        }

        /// <summary>
        /// Checks if the currently active object is a link to another folder and returns the path to it.
        /// </summary>
        [Description("Checks if the currently active object is a link to another folder and returns the path to it.")]
        public string IsLinkToFolder()
        {
            if (IsLink() == false)
                return string.Empty;
            else
            {
                // Only links whose target is an existing directory return a path; links to files
                // or missing targets give an empty string.
                string target = ShellApi.GetLinkTarget(Folder + ObjectName);

                if (Directory.Exists(target))
                {
                    return (target);
                }
                else
                    return string.Empty;
            }
        }

        #endregion
    }
}
