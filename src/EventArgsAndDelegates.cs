using System;
using System.Drawing;

namespace RenneBex
{
    /// <summary>
    /// Event arguments for BeforeShellCommand. Clear ExecuteShellCommand to stop the verb.
    /// </summary>
    public class BeforeShellCommandEventArgs : EventArgs
    {
        private readonly string verb;
        private readonly PathCollection paths;

        public BeforeShellCommandEventArgs(string verb, PathCollection paths)
        {
            this.verb = verb;
            this.paths = paths;
            ExecuteShellCommand = true;
        }

        /// <summary>The verb of the shell command, e.g. "open" or "delete".</summary>
        public string Verb
        {
            get { return verb; }
        }

        /// <summary>The objects the command is executed on.</summary>
        public PathCollection Paths
        {
            get { return paths; }
        }

        /// <summary>True (the default) to let the shell execute the command.</summary>
        public bool ExecuteShellCommand { get; set; }
    }

    /// <summary>
    /// Event arguments for BeforeShellDrop. Clear ExecuteShellDrop to stop the shell drop.
    /// </summary>
    public class BeforeShellDropEventArgs : EventArgs
    {
        private readonly object target;
        private readonly PathCollection paths;
        private readonly System.Windows.Forms.IDataObject data;

        public BeforeShellDropEventArgs(object target, PathCollection paths, System.Windows.Forms.IDataObject data)
        {
            this.target = target;
            this.paths = paths;
            this.data = data;
            ExecuteShellDrop = true;
        }

        /// <summary>The item or node the objects are dropped on; null for the control itself.</summary>
        public object Target
        {
            get { return target; }
        }

        /// <summary>The dropped objects.</summary>
        public PathCollection Paths
        {
            get { return paths; }
        }

        /// <summary>The data object of the drop.</summary>
        public System.Windows.Forms.IDataObject Data
        {
            get { return data; }
        }

        /// <summary>True (the default) to let the shell perform the drop.</summary>
        public bool ExecuteShellDrop { get; set; }
    }

    /// <summary>
    /// Event arguments for ContextMenuItemSelected. Clear ExecuteCommand to stop the command.
    /// </summary>
    public class ContextMenuItemSelectedEventArgs : EventArgs
    {
        private readonly string command;

        public ContextMenuItemSelectedEventArgs(string command)
        {
            this.command = command;
            ExecuteCommand = true;
        }

        /// <summary>The selected command.</summary>
        public string Command
        {
            get { return command; }
        }

        /// <summary>True (the default) to execute the command.</summary>
        public bool ExecuteCommand { get; set; }
    }

    /// <summary>
    /// Event arguments for WorkerThreadPool.NewWorkItemEvent.
    /// </summary>
    public class NewWorkItemEventArgs : EventArgs
    {
        private readonly IWorkItem workItem;

        public NewWorkItemEventArgs(IWorkItem workItem)
        {
            this.workItem = workItem;
        }

        /// <summary>The work item handed to a worker thread.</summary>
        public IWorkItem WorkItem
        {
            get { return workItem; }
        }
    }

    /// <summary>
    /// Receives a thumbnail; pImage is null when none could be made.
    /// </summary>
    public delegate void GetThumbnailCallback(Image pImage, Bitmap pBitmapSource, object pState);

    /// <summary>
    /// Makes a thumbnail of the given path where the shell gives none; returns null if it cannot.
    /// Set with ShellBrowser.SetThumbnailProvider.
    /// </summary>
    public delegate Image ThumbnailUnavailableHandler(string pPath, Size pSize);

    public delegate bool EnumWinCallBackDelegate(IntPtr hWnd, IntPtr lParam);

    internal delegate void InvokeCompleteDetailsDelegate(CysarenBaseShellListView p_ListView, ItemIdList p_AbsoluteItemIdList, bool p_BeginInvoke);
}
