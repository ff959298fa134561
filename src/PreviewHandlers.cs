#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Threading;

namespace RenneBex
{
    /// <summary>
    /// Abstract base class for preview handlers, such as CommonPreviewHandler, which
    /// uses the IPreviewHandler interface to host preview handlers
    /// </summary>
    internal abstract class BasePreviewHandler : IShellPreviewHandler
    {
        #region Vars
        private string m_Path;
        private ItemIdList m_ItemIdList;
        private Guid m_PreviewHandlerGuid;
        private ShellFilePreview m_HostControl;
        #endregion

        #region Properties

        public abstract void Unload();

        public abstract void Show();

        public abstract void Resize();

        protected string Path
        {
            get { return m_Path; }
            set { m_Path = value; }
        }

        protected ItemIdList ItemIdList
        {
            get { return m_ItemIdList; }
            set { m_ItemIdList = value; }
        }

        protected Guid PreviewHandlerGuid
        {
            get { return m_PreviewHandlerGuid; }
            set { m_PreviewHandlerGuid = value; }
        }

        protected internal ShellFilePreview HostControl
        {
            get { return m_HostControl; }
            set { m_HostControl = value; }
        }

        #endregion

        #region Constructor

        public BasePreviewHandler(ShellFilePreview p_Parent)
        {
            m_HostControl = p_Parent;
        }

        #endregion

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BasePreviewHandler()
        {
            Dispose(false);
        }

        #endregion

        #region IShellPreviewHandler Members

        public virtual bool Load(ShellFilePreview p_Parent, string p_Path, ItemIdList p_AbsolutePidl)
        {
            m_Path = p_Path;
            ItemIdList = p_AbsolutePidl;
            return true;
        }
        #endregion
    }

    /// <summary>
    /// PreviewHandler class that can work with any Preview Handler that implements IPreviewHandler
    /// This will be practically all modern handlers, as long as they return S_OK from DoPreview
    /// without having to do some very specific things, that is known to be specific to certain
    /// handlers
    /// </summary>
    internal class CommonPreviewHandler : BasePreviewHandler
    {
        #region Vars

        private static object m_LockObject = new object();

        private IPreviewHandler m_PreviewHandlerCom;

        /// <summary>
        /// And IStream created from our file, used by those handlers implementing IInitializeWithStream
        /// We keep it around so that we can properly release it
        /// </summary>
        private System.IO.Stream m_PreviewStream;

        private Panel m_Panel;

        #endregion
        #region IsOutlookHandler
        
        internal static bool IsOutlookHandler(Guid value)
        {
            if (ShellFilePreview.PreviewMsgId.Equals(value) || ShellFilePreview.PreviewEmlId.Equals(value))
                return true;

            return false;
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// And IStream created from our file, used by those handlers implementing IInitializeWithStream
        /// We keep it around so that we can properly release it
        /// </summary>
        private System.IO.Stream PreviewStream
        {
            get { return m_PreviewStream; }
            // Assigning a new stream closes the previous one first, so only one file handle is
            // held at a time.
            set { if (m_PreviewStream != null) m_PreviewStream.Close(); m_PreviewStream = value; }
        }

        internal WorkerThreadPool ThreadPool
        {
            get { return HostControl.ProgressWorkerThreadPool; }
        }

        #endregion

        #region Constructor

        internal CommonPreviewHandler(ShellFilePreview parent)
            : base(parent)
        {
        }

        /// <exception cref="COMException">Represents errors that occur during COM interop, and that do not map to any of the standard HRESULTs.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The exception that is thrown when the
        /// value of an argument is outside the allowable range of values as defined by the invoked method.</exception>
        /// <exception cref="ArgumentNullException">The exception that is thrown when a null reference
        /// is passed to a method that does not accept it as a valid argument.</exception>
        /// <exception cref="InvalidComObjectException">The COM object that is being
        /// used has been disconnected from its underlying RCW.</exception>
        internal CommonPreviewHandler(ShellFilePreview parent, Guid p_PreviewHandlerGUID)
            : this(parent)
        {
            // Guid.Empty means no handler is registered, so nothing can be created from it.
            if (p_PreviewHandlerGUID == Guid.Empty)
                throw new ArgumentOutOfRangeException("p_PreviewHandlerGUID", "A valid Guid must be supplied");

            PreviewHandlerGuid = p_PreviewHandlerGUID;

            // Passing true makes an unknown class id throw here, before any instance is created.
            Type comType = Type.GetTypeFromCLSID(PreviewHandlerGuid, true);

            Log.LogDebugMessage(string.Format("Type: {0}", Log.GetNameForGuid(PreviewHandlerGuid)));

            // These handlers are created in a separate local server process (CLSCTX_LOCAL_SERVER =
            // 4) instead of through Activator.CreateInstance.
            if (PreviewHandlerGuid.Equals(ShellFilePreview.PdfPreviewHandler) || IsOutlookHandler(PreviewHandlerGuid))
            {
                object comObjPh;
                int result = ShellApi.NativeMethods.CoCreateInstance(PreviewHandlerGuid, IntPtr.Zero, 4 /* CLSCTX.CLSCTX_LOCAL_SERVER*/,
                    ShellApi.IID_IPreviewHandler, out comObjPh);

                if (!ShellApi.Succeeded(result))
                {
                    Log.LogDebugMessage(string.Format("Error instantiating the PreviewHandler as Local_Server: {0}: {1}",
                        result, ShellApi.GetErrorMessageText(result)));

                    // if the exception says
                    // "Retrieving the COM class factory for remote component with CLSID {6D2B5079-2F0B-48DD-AB7F-97CEC514D30B} failed due to the following error: 80080005 "
                    // the Visual Studio Hosting Process is causing it
                    // see http://stackoverflow.com/questions/278592/retrieving-the-com-class-factory-for-component-with-clsid-failed-due-to-the
                    if (System.AppDomain.CurrentDomain.FriendlyName.EndsWith("vshost.exe", StringComparison.OrdinalIgnoreCase))
                        Log.LogMessage("Some PreviewHandlers don't work when the Visual Studio hosting process is running. Try disabling it in your project properties (\"Project properties\\Debug\\Enable Visual Studio hosting process\"");

                    
                    throw new System.Runtime.InteropServices.COMException(ShellApi.GetErrorMessageText(result));
                }

                // The as-cast gives null when the object does not expose IPreviewHandler; Show and
                // OnUnload then fail on that null.
                m_PreviewHandlerCom = (comObjPh as IPreviewHandler);
            }
            else
            {
                m_PreviewHandlerCom = (Activator.CreateInstance(comType) as IPreviewHandler);
            }
            Log.LogDebugMessage("ComObject created");
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            // The stream is closed here but the field is not cleared; a later PreviewStream
            // assignment will close it a second time.
            if (m_PreviewStream != null)
            {
                m_PreviewStream.Close();
                m_PreviewStream.Dispose();
            }

            // Unload only queues the release of the COM object, so it can still be alive when
            // base.Dispose runs.
            Unload();

            base.Dispose(disposing);
        }

        #endregion

        #region Delegates and Events

        internal delegate void LoadedEventHandler(IShellPreviewHandler sender, ItemIdList pItemIdList, bool succeeded, Exception loadException);
        internal event LoadedEventHandler OnLoadedPreview;

        #endregion

        #region Methods

        /// <exception cref="COMException">Represents errors that occur during COM interop, and that do not map to any of the standard HRESULTs.</exception>
        /// <exception cref="InvalidComObjectException">The COM object that is being
        /// used has been disconnected from its underlying RCW.</exception>
        protected bool InitializeHandler(LoadArgs args)
        {
            // tailored for each type of Preview Handler, create and initialize it
            // must be an IPreviewHandler of course, and must implement one of the interfaces
            // IInitializeWithFile, IInitializeWithStream or IInitializeWithItem
            // (as achievied through COM interop)
            bool initialized = false;

            // Every initialization route below needs a file system path, so a pidl without one
            // cannot be previewed.
            if (string.IsNullOrEmpty(this.ItemIdList.Path))
            {
                // return if we do not even have a full path for IInitializeWithFile or IInitializeWithStream
                return false;
            }

            #region IInitializeWithFile
            // when using InitializeWithFile, many handlers cannot close the file after they are done
            // this means that we have to keep the file open, either for the whole time our viewer is active,
            // or until a new preview is opened
            if (!initialized)
            {
                // The as-cast triggers a COM QueryInterface, which yields null when the handler
                // does not implement the interface.
                IInitializeWithFile initializeWithFile = m_PreviewHandlerCom as IInitializeWithFile;
                if (initializeWithFile != null)
                {
                    // The order file, then stream, then item follows the initialized flag; the
                    // first interface that succeeds wins and the others are skipped.
                    try
                    {
                        initializeWithFile.Initialize(ItemIdList.Path, 0);
                        initialized = true;
                    }
                    catch (InvalidCastException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Log.LogException("Error in IInitializeWithFile.Initialize", ex);
                        // A failure is recorded but the next interface is still tried; a later
                        // success leaves this exception in args anyway.
                        args.LoadException = ex;
                    }
                }
            }
            #endregion

            #region IInitializeWithStream
            if (!initialized)
            {
                IInitializeWithStream initializeWithStream = m_PreviewHandlerCom as IInitializeWithStream;
                if (initializeWithStream != null)
                {
                    
                    try
                    {
                        System.Runtime.InteropServices.ComTypes.IStream pstream;

                        // A stream supplied with the pidl is used as is; otherwise the file is
                        // opened here.
                        if (ItemIdList.PIDLStream != null)
                            pstream = ItemIdList.PIDLStream;
                        else
                        {
                            // The share flags let other processes keep writing, renaming or
                            // deleting the file while the handler holds it open.
                            PreviewStream = RenneBex.IO.File.Open(ItemIdList.Path, System.IO.FileMode.Open, System.IO.FileAccess.Read,
                                System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete);

                            // The wrapper exposes the managed stream as a COM IStream;
                            // PreviewStream keeps the file open until it is replaced or disposed.
                            pstream = new StreamWrapper(PreviewStream);
                        }

                        // Note: Don't try and obtain an IStream from a non FileSystem Shell Folder as all we will get back is a stream
                        // representing an empty shell stream object and will not be able to access the item itself
                        if (ShellApi.Succeeded(initializeWithStream.Initialize(pstream, 0)))
                        {
                            // Only the stream that came from the pidl is a COM object and gets
                            // released; the wrapper is owned through PreviewStream.
                            if (!(pstream is StreamWrapper))
                                Marshal.ReleaseComObject(pstream);

                            initialized = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogException("Error in IInitializeWithStream.Initialize", ex);
                        args.LoadException = ex;
                    }

                }
            }
            #endregion

            #region IInitializeWithItem
            if (!initialized)
            {
                // try: IInitializeWithItem.Initialize
                IInitializeWithItem initializeWithItem = m_PreviewHandlerCom as IInitializeWithItem;
                if (initializeWithItem != null)
                {
                    IShellItemNative ppv;

                    // The returned HRESULT is not checked, so ppv can be null when the path cannot
                    // be parsed.
                    VistaControl.SHCreateItemFromParsingName(
                        ItemIdList.Path,
                        IntPtr.Zero,
                        ShellApi.IID_IShellItem,
                        out ppv);

                    try
                    {
                        initializeWithItem.Initialize(ppv, 0);
                        initialized = true;
                    }
                    catch (Exception ex)
                    {
                        Log.LogException("Error in IInitializeWithItem.Initialize", ex);
                        args.LoadException = ex;
                    }
                }
            }
            #endregion

            return initialized;
        }

        public override bool Load(ShellFilePreview p_Parent, string p_Path, ItemIdList p_AbsolutePidl)
        {
            Log.LogDebugMessage(string.Format("Id {2}, Thread {1}: Loading {0}", p_Path,
                System.Threading.Thread.CurrentThread.ManagedThreadId, "-"));

            base.Load(p_Parent, p_Path, p_AbsolutePidl);

            LoadArgs loadArgs = new LoadArgs(ItemIdList, this, false);

            // Initialization runs on the pool thread; the Completed event reports the result
            // through OnLoadedPreview.
            GUIWaitCallbackWorkItem workItem = new GUIWaitCallbackWorkItem(HandleStateInLoadCommon, loadArgs, p_Parent.ThreadSynchronizationContext);
            
            workItem.Completed += new EventHandler<GUIWorkItemCompletedEventArgs>(HandleLoadWorkItem_Completed);
            ThreadPool.AddWorkItem(workItem);

            // This always returns true because loading is asynchronous; the actual outcome arrives
            // through OnLoadedPreview.
            return true;
        }

        private void HandleLoadWorkItem_Completed(object sender, GUIWorkItemCompletedEventArgs e)
        {
            LoadArgs args = (LoadArgs)e.Result;
            // OnLoadedPreview has no null check, so a subscriber must be attached before Load is
            // called.
            OnLoadedPreview(this, args.IdList, args.Success, args.LoadException);
        }

        public override void Show()
        {
            Log.LogDebugMessage(string.Format("Id {2}, Thread {1}: Showing {0}", this.ItemIdList.Path,
                System.Threading.Thread.CurrentThread.ManagedThreadId, "-"));

            // The static lock serializes SetWindow and DoPreview against OnUnload across all
            // handler instances.
            lock (m_LockObject)
            {
                m_Panel = new Panel();
                m_Panel.Parent = HostControl;
                m_Panel.Dock = DockStyle.Fill;
                HostControl.Controls.Add(m_Panel);

                // The handler draws into the panel's client area, given in panel coordinates.
                RECT rcParent = new RECT(m_Panel.ClientRectangle);

                m_PreviewHandlerCom.SetWindow(m_Panel.Handle, ref rcParent);
                m_PreviewHandlerCom.DoPreview();

                // Refresh repaints the host after the handler has created its window.
                HostControl.Refresh();

            }
            Log.LogDebugMessage(string.Format("Id {2}, Thread {1}: Showing finished {0}", this.ItemIdList.Path,
                System.Threading.Thread.CurrentThread.ManagedThreadId, "-"));
        }

        public override void Resize()
        {
            if (m_PreviewHandlerCom == null)
                return;

            // m_Panel is null until Show has run, so calling Resize between Load and Show throws.
            RECT rcParent = new RECT(m_Panel.ClientRectangle);
            try
            {
                m_PreviewHandlerCom.SetRect(ref rcParent);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.LogException("ComException in SetRect", ex);
            }
        }

        public override void Unload()
        {
            if (m_PreviewHandlerCom != null)
            {
                Log.LogDebugMessage(string.Format("Id {2}, Thread {1} Unloading {0}", this.Path,
                    System.Threading.Thread.CurrentThread.ManagedThreadId, "-"));

                // The panel leaves the host at once, while the COM release and panel disposal
                // follow in queued work.
                if (m_Panel != null)
                    HostControl.Controls.Remove(m_Panel);
                ThreadPool.QueueGUIWorkItem(OnUnload, null, HandleLoadWorkItem_OnUnloadCompleted, HostControl.ThreadSynchronizationContext);
            }
        }

        private void OnUnload(object state)
        {
            try
            {
                lock (m_LockObject)
                {
                    if (m_PreviewHandlerCom == null)
                        return;

                    // The handler's own Unload runs before the release, so it can free its file
                    // and window first.
                    m_PreviewHandlerCom.Unload();

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_PreviewHandlerCom);

                    // Clearing the field makes later Unload and Resize calls do nothing.
                    m_PreviewHandlerCom = null;

                    Log.LogDebugMessage(string.Format("Id {2}, Thread {1}: Unloading finished {0}", this.Path,
                        System.Threading.Thread.CurrentThread.ManagedThreadId, "-"));
                }

            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.LogException("Error unloading ComObject: {0}", ex);

            }
            catch (InvalidCastException ex)
            {
                Log.LogException("Error unloading ComObject: {0}", ex);
            }
            catch (InvalidComObjectException ex)
            {
                Log.LogException("Error unloading ComObject: {0}", ex);
            }
        }

        private void HandleLoadWorkItem_OnUnloadCompleted(object sender, GUIWorkItemCompletedEventArgs e)
        {
            if (m_Panel != null)
            {
                // The panel is disposed only after the COM object is released, so the handler
                // never keeps a window whose parent is already destroyed.
                m_Panel.Dispose();
                m_Panel = null;
            }
        }

        private void HandleStateInLoadCommon(object state)
        {
            bool initialized;
            
            try
            {
                initialized = InitializeHandler((LoadArgs)state);
            }
            catch (Exception ex)
            {
                ((LoadArgs)state).LoadException = ex;

                // When the host is gone or the error is a COM error, the failure counts as a
                // failed load; any other exception is rethrown on the worker.
                if (HostControl == null || HostControl.IsDisposed)
                    initialized = false;
                else if (ex is System.Runtime.InteropServices.COMException || ex is InvalidComObjectException)
                    initialized = false;
                else
                    throw;
            }

            ((LoadArgs)state).Success = initialized;
        }

        #endregion

        #region LoadArgs
        /// <summary>
        /// Travels through the worker thread as its state and comes back as the result, with the
        /// outcome and any exception from the load.
        /// </summary>
        protected class LoadArgs
        {
            #region Vars
            ItemIdList m_ItemIdList;
            CommonPreviewHandler m_PreviewHandler;
            bool m_Success;
            Exception m_LoadException;
            #endregion
            #region Properties
            public ItemIdList IdList
            {
                get { return m_ItemIdList; }
                set { m_ItemIdList = value; }
            }

            public CommonPreviewHandler PreviewHandler
            {
                get { return m_PreviewHandler; }
                set { m_PreviewHandler = value; }
            }

            public bool Success
            {
                get { return m_Success; }
                set { m_Success = value; }
            }

            public Exception LoadException
            {
                get { return m_LoadException; }
                set { m_LoadException = value; }
            }
            #endregion

            public LoadArgs(ItemIdList itemIdList, CommonPreviewHandler previewHandler, bool success)
            {
                IdList = itemIdList;
                PreviewHandler = previewHandler;
                Success = success;
            }
        }
        #endregion

    }
}
