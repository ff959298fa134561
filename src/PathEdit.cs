using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace RenneBex
{
    /// <summary>
    /// A UserControl class to handle with the shell browser allowing the user to select the path of a file which can be typed in or which may be selected from the shell browser. The control also contains an editbox that supports shell autocompletion.
    /// </summary>
    [ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.CysarenPathEdit16.gif")]
    [DefaultProperty("Path")]
    [DefaultEvent("ButtonClick")]
    [DefaultBindingProperty("Path")]
    [Description("The PathEdit is a simple component that allows the user to enter a path or to browse for it. The user can open a browse dialog by pressing the button on the right. Use the Path property to set a default path or the get the path that the user has finally chosen. Use The FolderMode property to define if the user should enter / browse for a path to a file or a folder.")]
    public class PathEdit : UserControl, INotifyPropertyChanged
    {
        private const string PATH = "Path";

        /// <summary>
        /// Holds the browse-dialog settings behind DialogTitle, FileFilter, FolderMode and
        /// DefaultExt. Both dialogs read from it when they are opened.
        /// </summary>
        PathEditSettings info = new PathEditSettings();

        private sealed class PathEditSettings
        {
            public string DefaultExt;
            public string DialogTitle;
            public string Filter;
            public bool FolderMode;
        }

        private TextBox m_PathEditor;
        private Button m_Button;
        private ShellAutoComplete m_ShellAutoCompletion = ShellAutoComplete.FileSystem;
        private ToolTip m_ToolTip;
        private BrowseForFolder m_FolderBrowserDialog;
        private OpenFileDialog m_FileBrowserDialog;       
        private string[] m_FileNames;

        /// <summary>
        /// Necessary Event for ITextBindable
        /// </summary>
        private EventHandler m_OnChange;
        /// <summary>
        /// PropertyChangedEventHandler
        /// </summary>
        private PropertyChangedEventHandler m_OnPropertyChange;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Windows.Forms.UserControl"/> class.
        /// </summary>
        public PathEdit()
        {
            // Empty strings match the DefaultValue("") attributes, so the designer does not
            // serialize these properties until they are changed.
            info.Filter = string.Empty;
            info.DefaultExt = string.Empty;
            info.DialogTitle = string.Empty;

            this.m_ShellAutoCompletion = ShellAutoComplete.FileSystem;
            // The size is set before the children exist, so the children can copy Height. Any
            // OnResize raised here returns early through the null checks in OnResize.
            this.Height = 21;
            this.Width = 185;

            //Initialize the textbox width the browse button
            m_PathEditor = new TextBox();
            m_PathEditor.Height = this.Height;
            m_PathEditor.Parent = this;
            m_PathEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_PathEditor.TextChanged += new EventHandler(this.TextBox_Modified);
            // The shell autocompletion call needs the textbox's window handle. The mode is applied
            // again whenever a handle is created, so the setting survives handle recreation.
            m_PathEditor.HandleCreated += new EventHandler(PathEdit_HandleCreated);

            m_Button = new Button();
            m_Button.Text = Resources.Elipsis;
            m_Button.Height = this.Height;
            m_Button.Width = CommonHelpFunctions.GetTextWidth(m_Button.Text, m_Button.Font);
            // This width is temporary. The OnResize call at the end of the constructor recomputes
            // it from the control width.
            m_PathEditor.Width = m_Button.Width;
            m_Button.Left = this.Width - m_Button.Width;
            m_Button.Parent = this;
            m_Button.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            m_Button.Click += new EventHandler(this.Button_Pressed);

            this.m_ToolTip = new ToolTip();

            // Runs the layout once now that both children exist. The earlier resizes triggered by
            // setting Height and Width returned before doing any layout.
            OnResize(new EventArgs());

        }


        #region Properties

        #region Category: ShellBrowser

        /// <summary>
        /// Version of the Control
        /// </summary>
        [Category("ShellBrowser"), Description("The current version of the ShellBrowser.")]
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public string Version
        {
            // Reports the version of the assembly that contains this control.
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// This property allows to set a title for the dialog.
        /// </summary>
        [Category("ShellBrowser")]
        [DefaultValue("")]
        [Description("Change the window title of the browse dialog, that will be opened if the user pressed the browse button on the right.")]
        [Localizable(true)]
        public string DialogTitle
        {
            get { return info.DialogTitle; }
            set { info.DialogTitle = value; }
        }

        /// <summary>
        /// FileFilter for the builtin OpenFileDialog
        /// </summary>
        [Category("ShellBrowser")]
        [DefaultValue("")]
        [Description("Edit your own filter options for the opendialog.")]
        public string FileFilter
        {
            get { return info.Filter; }
            set { info.Filter = value as string; }
        }

        /// <summary>
        /// Browse For Folder or Browse For File
        /// </summary>
        [Category("ShellBrowser")]
        [Description("Use this property to select if the dialog for browsing for a file, or for a folder should be displayed.")]
        public bool FolderMode
        {
            get { return info.FolderMode; }
            set { info.FolderMode = value; }
        }

        /// <summary>
        /// Checks if the path of the pathedit is a file
        /// </summary>
        [Category("ShellBrowser")]
        [Description("Check if the selected file or folder is existing on your system at the moment.")]
        public bool IsValidPath
        {
            get
            {
                // The existence check depends on FolderMode. A path to an existing folder reports
                // false while FolderMode is off, and a file path reports false while it is on.
                if (info.FolderMode)
                    return RenneBex.IO.Directory.Exists(m_PathEditor.Text);
                else
                    return RenneBex.IO.File.Exists(m_PathEditor.Text);
            }
        }

        /// <summary>
        /// Path to a file or a folder
        /// </summary>
        [Bindable(true)]
        [Category("ShellBrowser")]
        [Description("Use this property to get or set the path in the edit field.")]
        public string Path
        {
            get { return m_PathEditor.Text; }
            set
            {
                m_PathEditor.Text = value;
                // When the value differs from the current text, TextChanged also raises
                // PropertyChanged("Path") through TextBox_Modified. Listeners then get the
                // notification twice.
                OnPropertyChanged(PATH);
            }
        }

        /// <summary>
        /// Default Extension used when user selected 'browse'
        /// </summary>
        [Category("ShellBrowser")]
        [DefaultValue("")]
        [Description("Gets or sets the default file name extension.")]
        public string DefaultExt
        {
            get { return info.DefaultExt; }
            set { info.DefaultExt = value; }
        }

        /// <summary>
        /// boolean flag if the Textbox has the focus
        /// </summary>
        [Category("ShellBrowser")]
        [Description("Gets a value indicating whether the TextBox control has input focus.")]
        public bool Focused
        {
            get
            {
                // Reports the focus of the inner textbox, not of the UserControl itself.
                if (m_PathEditor == null)
                    return false;
                else
                    return m_PathEditor.Focused;
            }
        }

        /// <summary>
        /// Returns the textbox of the pathedit for direct access
        /// </summary>
        [Category("ShellBrowser")]
        [Browsable(false)]
        [Description("Gives access to the embedded TextBox.")]
        public TextBox TextBox
        {
            get { return m_PathEditor; }
        }

        /// <summary>
        /// The embedded textbox's tooltip text gets returned
        /// </summary>
        [Localizable(true)]
        [Description("Sets the ToolTip text for the embedded TextBox")]
        [Category("ShellBrowser")]
        [Browsable(true)]
        public string ToolTip
        {
            get
            {
                // The tooltip is attached to the textbox only, so hovering the button shows
                // nothing.
                return this.m_ToolTip.GetToolTip(TextBox);
            }
            set
            {
                this.m_ToolTip.SetToolTip(TextBox, value);
            }
        }

        /// <summary>
        /// Get or set the contextmenu 
        /// </summary>
        [Description("Get or set the contextmenu strip of the control")]
        public override ContextMenuStrip ContextMenuStrip
        {
            get
            {
                // The menu is stored on the textbox. The base control's ContextMenuStrip is never
                // set, so right-clicking the button shows no menu.
                return TextBox.ContextMenuStrip;
            }
            set
            {
                TextBox.ContextMenuStrip = value;
            }
        }

        /// <summary>
        /// Override the base method to get or set the value of the path
        /// </summary>
        [Description("Get or set the text visible in the editor.")]
        [Category("ShellBrowser")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            get
            {
                return Path;
            }
            set
            {
                // Delegates to Path so that setting Text also raises the binding notifications.
                Path = value;
            }
        }

        /// <summary>
        /// Button
        /// </summary>
        [Category("ShellBrowser")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Gives access to the embedded Button.")]
        public Button Button
        {
            get
            {
                return m_Button;
            }
        }

        /// <summary>
        /// FolderBrowserDialog
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Category("ShellBrowser")]
        [Description("Returns a reference to a FolderBrowserDialog.")]
        public BrowseForFolder FolderBrowserDialog
        {
            get
            {
                // Created lazily and then kept, so anything set on the dialog carries over from
                // one opening to the next.
                if (this.m_FolderBrowserDialog == null)
                    m_FolderBrowserDialog = new BrowseForFolder();

                return m_FolderBrowserDialog;
            }
        }

        /// <summary>
        /// FileBrowserDialog
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Returns a reference to an OpenFileDialog")]
        [Category("ShellBrowser")]
        public OpenFileDialog FileBrowserDialog
        {
            get
            {
                // Created lazily and kept, so the dialog's own state persists between openings.
                if (m_FileBrowserDialog == null)
                    m_FileBrowserDialog = new OpenFileDialog();

                return m_FileBrowserDialog;
            }
        }

        /// <summary>
        /// Returns an array of selected Filenames
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string[] FileNames
        {
            get
            {
                return m_FileNames;
            }
            set
            {
                m_FileNames = value;
            }
        }

        /// <summary>
        /// Set and get the autocompletion mode
        /// </summary>
        [Category("ShellBrowser")]
        [DefaultValue(ShellAutoComplete.FileSystem)]
        [Description("This property controls the availability of the shells autocompletion mode, if set to FileSystem, Url or both, the PathEdit control provides autocompletion mode with a via a drop down box. If disabled the default behavior is used. Both, FileSystem and Url can be specified at once. ShellAutoComplete.FileSystem is enabled by default. ShellAutoComplete.Url needs to be used to also provide autocompletion for UNC-Paths.")]
        public ShellAutoComplete ShellAutoCompletionMode
        {
            get
            {
                return this.m_ShellAutoCompletion;
            }
            set
            {
                this.m_ShellAutoCompletion = value;
                // Each flag is tested separately, so FileSystem and Url can both be enabled. With
                // neither set, both arguments are false.
                ShellApi.EnableAutoComplete(this.m_PathEditor, (this.m_ShellAutoCompletion & ShellAutoComplete.FileSystem) != 0, (this.m_ShellAutoCompletion & ShellAutoComplete.Url) != 0);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// OnHandleCreated call to ensure that the shell autocompletion mode is set
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PathEdit_HandleCreated(Object sender, EventArgs e)
        {
            // Re-applies the stored mode now that a window handle exists.
            this.ShellAutoCompletionMode = this.m_ShellAutoCompletion;
        }

        #region Methods

        /// <summary>
        /// OnClick function of the button, it calls the opendialog
        /// </summary>
        protected void BrowseForFolder()
        {
            BrowseForFolder filedlg = FolderBrowserDialog;

            // The typed text seeds the dialog only while SelectedPath is empty. After the first
            // successful browse, the previous selection takes precedence over the text.
            if (string.IsNullOrEmpty(FolderBrowserDialog.SelectedPath))
                filedlg.SelectedPath = this.m_PathEditor.Text;

            // The title is copied only when the dialog has no Description yet, so a Description
            // set directly on FolderBrowserDialog wins.
            if (!string.IsNullOrEmpty(info.DialogTitle))
                if (string.IsNullOrEmpty(FolderBrowserDialog.Description))
                    FolderBrowserDialog.Description = info.DialogTitle;

            // Assigning the textbox text raises Change and PropertyChanged; a cancelled dialog
            // leaves the text untouched.
            if (filedlg.ShowDialog() == DialogResult.OK)
                this.m_PathEditor.Text = filedlg.SelectedPath;
        }

        protected void BrowseForFile()
        {
            OpenFileDialog filedlg = FileBrowserDialog;
            // Unlike the folder dialog, the title is overwritten on every opening, even with an
            // empty string.
            FileBrowserDialog.Title = DialogTitle;
            string dummy = m_PathEditor.Text;
            if (!string.IsNullOrEmpty(dummy))
            {
                // If the text is not an existing folder, its parent is used as the start folder.
                // For example, "C:\a\b.txt" starts the dialog in "C:\a".
                if (!RenneBex.IO.Directory.Exists(dummy))
                    dummy = RenneBex.IO.Path.GetDirectoryName(m_PathEditor.Text);
                FileBrowserDialog.InitialDirectory = dummy;
            }

            filedlg.DefaultExt = info.DefaultExt;
            filedlg.Filter = info.Filter;

            if (filedlg.ShowDialog() == DialogResult.OK)
            {
                // FileNames is updated only on OK. After a cancel it keeps the previous selection,
                // or null if nothing was ever chosen.
                m_FileNames = filedlg.FileNames;
                m_PathEditor.Text = filedlg.FileName;
            }
        }

        /// <summary>
        /// Place focus into the textbox
        /// </summary>
        /// <returns></returns>
        [Description("Sets input focus to the TextBox control.")]
        public bool Focus()
        {
            // Moves focus to the inner textbox rather than to the UserControl itself.
            if (m_PathEditor == null)
                return false;
            else
                return m_PathEditor.Focus();
        }

        #endregion

        #region event Button_Pressed
        /// <summary>
        /// button pressed: browse for folder or file, dependin on the property FolderMode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Pressed(Object sender, EventArgs e)
        {
            // ButtonClick handlers are attached to the same button. Because this handler was
            // subscribed in the constructor, it runs first, so the dialog closes before those
            // handlers run.
            if (info.FolderMode)
                this.BrowseForFolder();
            else
                BrowseForFile();
        }
        #endregion

        #region Event TextBox_changed

        /// <summary>
        /// Occurs when the Text in the TextBox changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_Modified(Object sender, EventArgs e)
        {
            this.OnPropertyChanged(PATH);
            this.OnChange();
        }

        #endregion

        #region OnResize
        /// <summary>
        /// Resize function: a Pathedit has only one editfield and a button. The textbox and the button are automatically resized when the pathedit is rescaled.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // Let the base class do its thing.
            base.OnResize(e);

            // OnResize also fires from the size assignments in the constructor, before the
            // children are created.
            if (m_Button == null)
                return;
            if (m_PathEditor == null)
                return;
            // The control's height is locked to the textbox height plus one pixel. Setting Height
            // here raises OnResize again, and that nested call assigns the same values.
            this.Height = m_PathEditor.Height + 1;
            m_Button.Width = CommonHelpFunctions.GetTextWidth(m_Button.Text, m_Button.Font);

            // With a width of 185 and a 25-pixel button, the editor gets 160 pixels and the button
            // starts at x = 160.
            m_PathEditor.Width = this.Width - m_Button.Width;
            m_Button.Left = m_PathEditor.Width;

        }

        #endregion

        #region Events

        #region Events for ITextBindable

        /// <summary>
        /// Occurs when the Text in the TextBox changes.
        /// </summary>
        [Description("Occurs when the Text in the TextBox changes.")]
        [Category("ShellBrowser")]
        public event EventHandler Change
        {
            add
            {
                m_OnChange += value;
            }
            remove
            {
                m_OnChange -= value;
            }
        }

        /// <summary>
        /// Fires the Change event, when the text in the TextBox changes.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("Fires the Change event, when the text in the TextBox changes.")]
        protected void OnChange()
        {
            // Nothing is raised when there are no subscribers.
            if (m_OnChange == null)
                return;
            m_OnChange(this, new EventArgs());
        }

        #endregion

        /// <summary>
        /// ButtonClick-Event -> occurs if the button of the PathEdit control has been clicked
        /// </summary>
        [Category("ShellBrowser")]
        [Description("This event occurs if the button of the PathEdit control has been clicked.")]
        public event EventHandler ButtonClick
        {
            add
            {
                // Subscribes directly on the inner button, so sender is the Button, not the
                // PathEdit.
                m_Button.Click += value;
            }
            remove
            {
                m_Button.Click -= value;
            }
        }

        /// <summary>
        /// OnClick-Event -> Ocurrs when the user clicked on the editfield
        /// </summary>
        [Category("ShellBrowser"), Description("This event occurs if the user clicked on the editfield.")]
        public event EventHandler EditFieldClick
        {
            add
            {
                // Forwarded to the inner textbox, so sender is the TextBox, not the PathEdit.
                m_PathEditor.Click += value;
            }
            remove
            {
                m_PathEditor.Click -= value;
            }
        }

        /// <summary>
        /// KeyDown-Event
        /// </summary>
        public event KeyEventHandler EditFieldKeyDown
        {
            add
            {
                m_PathEditor.KeyDown += value;
            }
            remove
            {
                m_PathEditor.KeyDown -= value;
            }
        }

        /// <summary>
        /// KeyUp-Event
        /// </summary>
        public event KeyEventHandler EditFieldKeyUp
        {
            add
            {
                m_PathEditor.KeyUp += value;
            }
            remove
            {
                m_PathEditor.KeyUp -= value;
            }
        }

        /// <summary>
        /// KeyPress-Event
        /// </summary>
        public event KeyPressEventHandler EditFieldKeyPress
        {
            add
            {
                m_PathEditor.KeyPress += value;
            }
            remove
            {
                m_PathEditor.KeyPress -= value;
            }
        }

        /// <summary>
        /// Enter-Event
        /// </summary>
        public event EventHandler EditFieldEnter
        {
            add
            {
                m_PathEditor.Enter += value;
            }
            remove
            {
                m_PathEditor.Enter -= value;
            }
        }

        /// <summary>
        /// Leave-Event
        /// </summary>
        public event EventHandler EditFieldLeave
        {
            add
            {
                m_PathEditor.Leave += value;
            }
            remove
            {
                m_PathEditor.Leave -= value;
            }
        }

        /// <summary>
        /// PropertyChanged-Event occurs if a property of the component has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                m_OnPropertyChange += value;
            }
            remove
            {
                m_OnPropertyChange -= value;
            }
        }

        /// <summary>
        /// Fires the property changed event
        /// </summary>
        /// <param name="pr">the name of the changed property</param>
        private void OnPropertyChanged(string pr)
        {
            if (m_OnPropertyChange == null)
                return;

            // The sender is the PathEdit, and the property name is passed unchanged.
            m_OnPropertyChange(this, new PropertyChangedEventArgs(pr));
        }

        #endregion
    }
}
