using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing;

namespace RenneBex
{
    [ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.CysarenThumbnailImage16.gif")]
    [Description("Use this component to display a thumbnail image of a file or folder. The same thumbnail image that the Windows Explorer uses will be shown. The Windows Shell does not supply a thumbnail image for all objects. You may either set the Path property to set a path to a file or folder for which the thumbnail image should be displayed. Or you may synchronize it to a ShellListView or ShellTreeView component using the ShellControlConnector property.")]
    public class ThumbnailImage : Panel, IShellControl, ISupportInitializeNotification
    {

        #region Private-Members
        private ShellBrowser m_ShellBrowser;
        private PictureBox m_pictureBox;
        private ShellControlConnector m_ShellControlConnector;

        // The current thumbnail is hold in the created Bitmap by the dependend WorkItem
        // because it may be scaled to the size of this view the dirty thumbnail has
        // to consevated during GetThumnailCallback(..).
        private System.Drawing.Bitmap m_CurrentBitmap = null;

        private bool? m_IsInitialized;
        private bool m_sUninitalizedEnable;
        private bool m_sIconsAsThumnbnails;

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("ShellBrowser")]
        [Description("The current version of the ShellBrowser.")]
        public string Version
        {
            get
            {
                System.Reflection.Assembly containgAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Reflection.AssemblyName assemblyName = containgAssembly.GetName();
                return assemblyName.Version.ToString();
            }
        }

        [Category("ShellBrowser")]
        [Description("The Path property contains the full path of the file or folder which thumbnail image is currently displayed.")]
        public string Path
        {
            get
            {
                if (!m_ShellBrowser.CheckIfValid(false))
                    return String.Empty;
                return m_ShellBrowser.AbsoluteItemIdList.Path;
            }
            set
            {
                // Null or empty clears and releases the picture and resets the browser folder;
                // ClearImage marshals itself when set from a worker thread.
                if (string.IsNullOrEmpty(value))
                {
                    ClearImage();

                    m_ShellBrowser.Folder = string.Empty;
                    return;
                }

                try
                {
                    // Assigning ObjectName may throw for an unknown path; the failure is reported
                    // and the image cleared instead of propagating.
                    m_ShellBrowser.ObjectName = value;
                }
                catch
                {
                    ShellBrowser.MsgBox("Cannot open: " + value,
                                        ShowErrorMessages,
                                        null);

                    if (IsInitialized)
                        ClearImage();
                    return;
                }

                // During designer initialization only the path is stored; EndInit loads it.
                if (IsInitialized)
                    GetThumbnailImage();
            }
        }



        [Category("Appearance")]
        [Description("If set to true the ThumbnailImage component will show a MessageBox if an error occured otherwise the errors will only be logged to the Debug output.")]
        [DefaultValue(false)]
        public bool ShowErrorMessages
        {
            get { return m_ShellBrowser.ShowErrorMessages; }
            set
            {
                if (m_ShellBrowser.ShowErrorMessages == value)
                    return;

                m_ShellBrowser.ShowErrorMessages = value;
            }
        }

        [Category("Behavior")]
        [Description("Indicates whether the control is enabled.")]
        [DefaultValue(true)]
        public new bool Enabled
        {
            // Returns the stored flag, not base.Enabled, so GetThumbnailImage checks exactly what
            // was last assigned.
            get { return m_sUninitalizedEnable; }
            set
            {
                if (m_sUninitalizedEnable == value)
                    return;

                m_sUninitalizedEnable = value;
                if (m_sUninitalizedEnable)
                {
                    // Path never returns null, so re-enabling always requests a thumbnail.
                    if (Path != null)
                        GetThumbnailImage();
                }
                else
                    ClearImage();
                // The base control is updated after the thumbnail request or clear.
                base.Enabled = Enabled;
            }
        }


        [Category("ShellBrowser")]
        [Description("Readonly property, which contains the currently shown thumbnail image.")]
        public System.Drawing.Image Image
        {
            get
            {
                // Invoce_IfRequired depends on DesignMode; its result is ignored here, so the
                // image is read either way.
                m_ShellBrowser.Invoce_IfRequired(DesignMode);
                return m_pictureBox.Image;
            }
            protected set
            {
                // When Invoce_IfRequired returns true the assignment is skipped.
                if (m_ShellBrowser.Invoce_IfRequired(DesignMode))
                    return;

                if (InvokeRequired
                && IsHandleCreated)
                    this.Invoke(new MethodInvoker(delegate() { m_pictureBox.Image = value; }));
                else
                    m_pictureBox.Image = value;
            }
        }


        [Category("ShellBrowser")]
        [Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls")]
        public ShellControlConnector ShellControlConnector
        {
            get { return m_ShellControlConnector; }
            set
            {
                if (m_ShellBrowser.Invoce_IfRequired(DesignMode))
                    return;

                // The old connector must deregister this control first, or it would keep
                // forwarding selection changes to it.
                if (m_ShellControlConnector != null)
                    m_ShellControlConnector.DeregisterShellControl(this);

                m_ShellControlConnector = value;

                if (m_ShellControlConnector != null)
                    m_ShellControlConnector.RegisterShellControl(this);
            }
        }

        /// <summary>If set to true (default) the component uses icons if the shown file system element does not supply a thumbnail. Set false if only thumbnails are to be used.</summary>
        [Category("ShellBrowser")]
        [Description("If set to true (default) the component uses icons if the shown file system element does not supply a thumbnail. Set false if only thumbnails are to be used.")]
        public bool IconsAsThumnbnails { get { return m_sIconsAsThumnbnails; } set { m_sIconsAsThumnbnails = value; } }

        /// <summary>Raised when a thumnail was loaded. Recalculated thumnbails, means the same image with another size, are also raising an event.</summary>
        public event System.EventHandler ThumbnailLoaded;

        /// <summary>Raised when a thumnail was loaded. Recalculated thumnbails, means the same image with another size, are also raising an event.</summary>
        protected internal void OnThumnbailLoaded(System.EventArgs e)
        {
            if (ThumbnailLoaded != null)
                ThumbnailLoaded(this, e);
        }


        public ThumbnailImage()
        {
            m_ShellBrowser = new ShellBrowser();
            m_pictureBox = new PictureBox();
            m_ShellControlConnector = new ShellControlConnector();
            m_IsInitialized = null;
            m_sUninitalizedEnable = true;
            // -1 means no handle yet; OnHandleCreated replaces it with the first handle value.
            m_HandleIdentifierTag = -1;
            m_sIconsAsThumnbnails = true;

            this.Controls.Add(m_pictureBox);
            m_pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            m_pictureBox.Dock = DockStyle.Fill;
            m_pictureBox.Click += new EventHandler(OnPictureBoxClick);
            m_pictureBox.DoubleClick += new EventHandler(OnPictureDoubleClick);
            this.VisibleChanged += new EventHandler(ThumbnailImage_VisibleChanged);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The tag is fixed from the first handle only; a recreated handle keeps the old tag so
            // work items queued earlier can still be matched and cancelled.
            if (m_HandleIdentifierTag < 0)
                m_HandleIdentifierTag = this.Handle.ToInt32();
        }



        /// <summary>
        /// The control deregisters from its connector, so a connector that outlives it no longer
        /// forwards selection changes to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_ShellControlConnector != null)
                m_ShellControlConnector.DeregisterShellControl(this);
            m_ShellControlConnector = null;

            if (disposing)
                if (m_pictureBox != null) m_pictureBox.Dispose();
            m_pictureBox = null;


            base.Dispose(disposing);
        }
        #endregion


        // Do not leak memory with continous changes by running a Dispose of
        // the last set thumbnail
        /// <summary>Clear image thumbnail. Releases the image.</summary>
        public void ClearImage()
        {
            // Bitmaps must be disposed on the UI thread that shows them, so calls from other
            // threads are marshalled and the method re-enters itself.
            if (this.InvokeRequired
            && this.IsHandleCreated)
            {
                this.Invoke(new MethodInvoker(ClearImage));
                return;
            }

            if (m_CurrentBitmap != null)
                m_CurrentBitmap.Dispose();

            // The shown image is disposed before being detached so repeated path changes do not
            // accumulate unreleased bitmaps.
            if (m_pictureBox.Image != null)
                m_pictureBox.Image.Dispose();
            m_pictureBox.Image = null;
        }

        #region Private-Status-Variables
        // unique identifier used for suppressing processed calls using a delegate which tag does not match;
        // only that is used to synchronize communication between the from-outside-called methods and the WorkItems
        // -> synchronizing method calls where one has found the next and this one is running as last and suspending the first one from running
        private int m_HandleIdentifierTag;


        /// <summary>Return the width of a sensible image. Subtract the padding.</summary>
        protected int ImageWidth { get { return this.Size.Width - this.Padding.Horizontal; } }
        protected int ImageHeight { get { return this.Size.Height - this.Padding.Vertical; } }
        #endregion


        /// <summary>
        /// A hidden control skips loading, so the thumbnail is requested again when it becomes
        /// visible.
        /// </summary>
        private void ThumbnailImage_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
                GetThumbnailImage();
        }


        protected void OnPictureBoxClick(object sender, EventArgs e)
        {
            this.OnClick(e);
        }

        protected void OnPictureDoubleClick(object sender, EventArgs e)
        {
            this.OnDoubleClick(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (this.DesignMode)
                return;

            if (m_pictureBox == null
            || !m_pictureBox.Visible)
                return;

            // Each resize requests a new scaled thumbnail, cancelling the previous request;
            // listeners get ThumbnailLoaded again for the new size.
            if (IsInitialized)
                GetThumbnailImage();
        }

        #region IShellControl Member

        public void FolderChanged(ItemIdList p_ItemIdList)
        {
            ClearImage();
        }

        public void SelectedFileChange(ItemIdList p_ItemIdList)
        {
            // The old image is released before the new item is set, so the old picture does not
            // linger while the new one loads.
            ClearImage();
            if (p_ItemIdList == null
            || p_ItemIdList.IsInvalid)
            {
                // Setting Path to null takes the empty-path branch, which also resets the browser
                // folder.
                Path = null;
                return;
            }
            m_ShellBrowser.AbsoluteItemIdList = p_ItemIdList;

            if (IsInitialized)
                GetThumbnailImage();
        }

        public void Refresh(RefreshLevel pLevel)
        {
            Refresh(pLevel,
                    null);
        }

        public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
        {
            switch (pLevel)
            {
                case RefreshLevel.Full:
                    FullRefresh();
                    break;
                case RefreshLevel.Smart:
                    SmartRefresh();
                    break;
            }
        }

        /// <summary>Frees all references and updates the display - here the ThumbnailImage display.</summary>
        public void FullRefresh()
        {
            // ClearImage releases the shown image and its source before the new one is asked for.
            ClearImage();

            if (IsInitialized)
                GetThumbnailImage();
        }

        /// <summary>Performs the same update as a full refresh.</summary>
        /// <remarks>Called by Refresh(RefreshLevel.Smart).</remarks>
        public void SmartRefresh()
        {
            FullRefresh();
        }

        public bool GoUp()
        {
            // A thumbnail view has no parent folder to navigate to, so it always reports that
            // navigation did not happen.
            return false;
        }
        #endregion



        #region Private-Methods

        protected void GetThumbnailImage()
        {
            // Without a handle the callback could not marshal to the UI thread and the tag may
            // still be -1.
            if (!this.IsHandleCreated)
                return;

            if (!Visible)
                return;

            if (!Enabled)
                return;

            // A missing or invalid item clears the old thumbnail rather than keeping the picture
            // of a previous selection.
            if (m_ShellBrowser.AbsoluteItemIdList == null)
            {
                ClearImage();
                return;
            }

            if (m_ShellBrowser.AbsoluteItemIdList.IsInvalid)
            {
                ClearImage();
                return;
            }

            // Padding may exceed the panel size; a zero or negative area gives no sensible
            // thumbnail size, so nothing is requested and the old image stays.
            if (ImageWidth <= 0)
                return;
            if (ImageHeight <= 0)
                return;

            // Pending work items carrying this control's tag are cancelled first, so a thumbnail
            // for an older path or size cannot arrive after the newer request.
            WorkerThreadPool.Instance.TerminateWorkItemsForTag(m_HandleIdentifierTag);
            
            m_ShellBrowser.GetThumbnailBitmap(new System.Drawing.Size(ImageWidth, ImageHeight),
                                              GetThumbnailCallback,
                                              this,
                                              m_HandleIdentifierTag,
                                              m_sIconsAsThumnbnails);
        }



        protected void GetThumbnailCallback(System.Drawing.Image pImage, System.Drawing.Bitmap pBitmapSource, object pState)
        {
            if (m_pictureBox == null)
                return;


            // The callback arrives on a pool thread; it re-enters itself on the UI thread, and
            // without a handle it falls through and runs on the calling thread.
            if (InvokeRequired)
            {
                MethodInvoker invoker = delegate
                {
                    GetThumbnailCallback(pImage, pBitmapSource, pState);
                };

                if (this.IsHandleCreated)
                {
                    try
                    {
                        this.Invoke(invoker);
                    }
                    catch (System.ComponentModel.InvalidAsynchronousStateException)
                    {
                        if (pImage != null)
                            pImage.Dispose();

                        if (pBitmapSource != null)
                            pBitmapSource.Dispose();
                    }
                    catch (System.InvalidOperationException)
                    {
                    }

                    return;
                }
            }

            // The previous picture and its source are released, and the new source is kept so
            // ClearImage can dispose it together with the shown image when the next path or size
            // replaces it.
            ClearImage();
            m_CurrentBitmap = pBitmapSource;
            // A null image means nothing was produced; its source is released at once, and the
            // event below still fires.
            if (pImage == null)
                ClearImage();

            if (m_ShellBrowser.AbsoluteItemIdList == null)
                return;

            // The image is shown only while the current item is still valid; otherwise the result
            // is discarded but the loaded event is still raised.
            if (!m_ShellBrowser.AbsoluteItemIdList.IsInvalid
            && pImage != null)
                m_pictureBox.Image = pImage;

            OnThumnbailLoaded(new EventArgs());
        }


        #endregion

        #region ISupportInitializeNotification Member

        public void BeginInit()
        {
            // Marks the designer init phase; until EndInit, setters and resizes skip loading so
            // the thumbnail is requested once with the final size and path.
            m_IsInitialized = true;
        }

        public void EndInit()
        {
            // Leaving the init phase makes IsInitialized true, which the following
            // GetThumbnailImage call does not check but other callers do.
            m_IsInitialized = false;

            GetThumbnailImage();

            if (Initialized == null)
                return;
            Initialized(this, new System.EventArgs());
        }

        public event System.EventHandler Initialized;

        [Browsable(false)]
        public bool IsInitialized
        {
            get
            {
                if (m_IsInitialized == null)
                    return true;

                // m_IsInitialized is null before BeginInit, true between BeginInit and EndInit,
                // and false afterwards; only in the middle state, while the designer initializes
                // the control, do Path, resize and selection changes wait for EndInit to load.
                return !(bool)m_IsInitialized;
            }
        }

        #endregion
    }
}
