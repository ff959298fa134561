namespace RenneBex
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Security.Permissions;
    using System.Windows.Forms;

  /// <summary>Your base class for various shell controls, contains various glue code for shell functionality. </summary>
  public abstract class CustomEditComboBox : ComboBox, ISupportInitializeNotification
  {
    private ShellAutoComplete autoCompletionMode = ShellAutoComplete.FileSystem;

    /// <summary> Autocompletion target. </summary>
    [Category("ShellBrowser"), Description("This property controls the availability of the shells autocompletion mode, if set to FileSystem, Url or both, the ComboBox provides a TextField the user can type to. If disabled the default combobox behavior without editing functionality is used. Both, FileSystem and Url can be specified at once. ShellAutoComplete.Url includes the URLs in the users History and Recently Used lists and needs to be used to also provide autocompletion for UNC-Paths."),
    DefaultValue(ShellAutoComplete.FileSystem)]
    public ShellAutoComplete ShellAutoCompletionMode
    {
      get
      {
        return this.autoCompletionMode;
      }

      set
      {
        if (this.autoCompletionMode != value)
        {
          this.autoCompletionMode = value;
          this.ApplyAutoCompletion();
        }
      }
    }

    private TextBox overlayTextBox;

    private bool useSystemStyles;

    private bool useSystemFont;

    private bool isInitializing;

    private EventHandler initialized;

    /// <summary> Constructor. </summary>
    protected CustomEditComboBox()
    {
      this.UseSystemStyles = true;
      this.UseSystemFont = true;
      // The heights are scaled from 96-DPI values. At 144 DPI the factor is 1.5, which gives an
      // item height of 24 and a control height of 33.
      this.ItemHeight = (int)(16f * this.DPIFactor);
      this.Height = (int)(22f * this.DPIFactor);
    }

    private bool ApplyAutoCompletion()
    {
      // Autocompletion needs the overlay text box. When it is disabled, the overlay is hidden and
      // the combo box itself becomes selectable again, so the plain drop-down behaviour takes
      // over.
      this.OverlayTextBox.Visible = this.autoCompletionMode != ShellAutoComplete.Disabled;
      this.SetStyle(ControlStyles.Selectable, this.autoCompletionMode == ShellAutoComplete.Disabled);
      // The FileSystem and Url flags are tested separately, so a mode that has both bits set
      // enables both sources at once.
      return ShellApi.EnableAutoComplete(this.OverlayTextBox, (this.autoCompletionMode & ShellAutoComplete.FileSystem) != 0, (this.autoCompletionMode & ShellAutoComplete.Url) != 0);
    }

    private void CreateOverlayTextBox()
    {
      this.overlayTextBox = new TextBox();
      this.overlayTextBox.BorderStyle = BorderStyle.None;
      this.overlayTextBox.Resize += new EventHandler(this.OnOverlayResize);
      this.overlayTextBox.Parent = this;
      this.overlayTextBox.KeyUp += new KeyEventHandler(this.OnOverlayKeyUp);

      // Above 96 DPI the box is made multiline so that its text can use the full height it is
      // given. Pasted or typed line breaks are then stripped again when Return is pressed.
      if (ShellControlHelper.GetCurrentDPI() > 96)
      {
        this.overlayTextBox.Multiline = true;
      }

      this.overlayTextBox.WordWrap = false;

      this.ApplyAutoCompletion();
    }

    /// <summary> DPI factor. </summary>
    protected float DPIFactor
    {
      [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
      get
      {
        float dpi;
        // A graphics object is created and disposed on every read, so callers should not read this
        // in a tight loop.
        using (Graphics gfx = this.CreateGraphics())
        {
          dpi = gfx.DpiX / 96.0f;
        }

        return dpi;
      }
    }

    /// <summary> Gets the text box area. </summary>
    protected TextBox OverlayTextBox
    {
      get
      {
        // The overlay is created lazily on first access and added to Controls once. Any member
        // that reads it through this property can trigger its creation.
        if (this.overlayTextBox == null)
        {
          this.CreateOverlayTextBox();
          this.Controls.Add(this.overlayTextBox);
        }

        return this.overlayTextBox;
      }
    }

    /// <summary> Gets or sets a value indicating whether the control should use the system specific design i.e. Vista visual styles. </summary>
    [Category("ShellBrowser"), Description("Use this property to turn on or off the usage of the system specific design, i.e. enable Vista visual styles of the explorer components."), DefaultValue(true)]
    public bool UseSystemStyles
    {
      get
      {
        return this.useSystemStyles;
      }

      set
      {
        this.useSystemStyles = value;

        // Turning system styles on also forces the system font. Turning them off leaves the font
        // setting as it is.
        if (this.useSystemStyles)
        {
          this.UseSystemFont = true;
        }
      }
    }

    /// <summary> Gets or sets a value indicating whether the control should use the system default font. </summary>
    [Category("ShellBrowser"), DefaultValue(true), Description("Set this property to true if you want the component to utilize the default system font. It is also set to true if the UseSystemStyles property is set.")]
    public bool UseSystemFont
    {
      get { return this.useSystemFont; }
      set
      {
        this.useSystemFont = value;

        if (value)
        {
          this.SetFont(SystemFonts.IconTitleFont);
        }
      }
    }

    /// <summary> Changes the font of the component. </summary>
    /// <param name="value"> The new font. </param>
    protected void SetFont(Font value)
    {
      base.Font = value;
    }

    /// <summary> Adjust size on resize. </summary>
    /// <param name="sender"> Sender input. </param>
    /// <param name="e">Event arguments.</param>
    protected void OnOverlayResize(object sender, EventArgs e)
    {
      this.AdjustTextBoxSize();
    }

    /// <summary> On the size changed of any of the controls. </summary>
    /// <param name="e"> Event arguments. </param>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      this.AdjustTextBoxSize();
    }

    /// <summary> Inherits the on handle creation behaviour. </summary>
    /// <param name="e"> Event data. </param>
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);

      if (this.UseSystemStyles)
      {
        this.EnableSystemStyles();
      }

      if (this.UseSystemFont)
      {
        this.SetFont(SystemFonts.IconTitleFont);
      }

      // Re-applies the stored mode now that a window handle exists.
      this.ApplyAutoCompletion();
    }

    /// <summary> Adjust the text box to the right size. </summary>
    protected void AdjustTextBoxSize()
    {
      if (this.overlayTextBox == null)
      {
        return;
      }

      // Before Vista the icon column is fixed at 16 pixels. On Vista and later it follows the
      // system small icon size.
      int posX = ShellBrowser.IsVistaOrLater ? SystemInformation.SmallIconSize.Width : 16;
      this.overlayTextBox.Left = posX + 2 * SystemInformation.Border3DSize.Width;
      this.overlayTextBox.Top = SystemInformation.Border3DSize.Height + 1;
      // The width leaves room for the icon area on the left, the border on both sides and the
      // drop-down button, which is taken to be as wide as a vertical scroll bar.
      int w = this.Width - this.overlayTextBox.Left - SystemInformation.Border3DSize.Width - 1 - SystemInformation.VerticalScrollBarWidth;
      // The height is measured from the top offset and the bottom border, plus one pixel.
      int h = this.Height - this.overlayTextBox.Top - SystemInformation.Border3DSize.Height + 1;
      this.overlayTextBox.Bounds = new Rectangle(this.overlayTextBox.Left, this.overlayTextBox.Top, w, h);
    }

    /// <summary> On a key released in the overlay text box. </summary>
    /// <param name="sender"> Sender input. </param>
    /// <param name="e"> Key event arguments. </param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void OnOverlayKeyUp(object sender, KeyEventArgs e)
    {
      Keys key = e.KeyCode;

      if (key == Keys.Return)
      {
        if (this.overlayTextBox != null)
        {
          // evaluates the textbox text and typein into the combo
          this.TryExecuteOverlayTextBoxCommand(this.overlayTextBox.Text.Replace("\r\n", String.Empty));
        }
      }
      else if (key == Keys.Down && e.Modifiers == Keys.Alt)
      {
        this.Focus();
        this.DroppedDown = true;
      }
    }

    /// <summary> Enables the system styles on the control - Vista and higher. </summary>
    public void EnableSystemStyles()
    {
      // The explorer theme is applied to the window handle, so reading Handle here creates the
      // handle if it does not exist yet.
      VistaControl.SetWindowThemeChecked(this.Handle, "explorer", null);
      this.UseSystemFont = true;
    }

    /// <summary> Overlay text was changed - update the included list. </summary>
    /// <param name="p_ShellText"> The shell text. </param>
    internal abstract void TryExecuteOverlayTextBoxCommand(string p_ShellText);

    #region ISupportInitialize Members

    internal EventHandler<ShowOptionEventArgs> showOptionChanged;

    /// <summary> Register to this event for controls initialization completed event. </summary>
    [Description("This Event occurs when initialization of the component is completed."), Category("ShellBrowser")]
    [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Use pattern")]
    public event EventHandler Initialized
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        this.initialized += value;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        this.initialized -= value;
      }
    }

    /// <summary> Gets a value indicating whether the component is initialized or not. </summary>
    [Description("This property is true if the component is completely initialized."), Category("ShellBrowser")]
    
    [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Use pattern")]
    public bool IsInitialized
    {
      get
      {
        return !this.isInitializing;
      }
    }

    /// <summary> Implements the initialization begin method. </summary>
    [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Use pattern")]
    public void BeginInit()
    {
      this.isInitializing = true;
    }

    /// <summary> Implements the end init method. </summary>
    [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Use pattern")]
    public void EndInit()
    {
      // The system font is applied again after initialization, because a font set during
      // initialization does not clear UseSystemFont.
      this.isInitializing = false;

      if (this.UseSystemFont)
      {
        this.SetFont(SystemFonts.IconTitleFont);
      }

      // The handler is copied to a local before the null check, so a concurrent remove cannot null
      // it between the test and the call.
      var h = this.initialized;
      if (h != null)
      {
        h(this, new EventArgs());
      }
    }
    #endregion

    /// <summary> Get or set the font. </summary>
    public override Font Font
    {
      get
      {
        return base.Font;
      }

      set
      {
        base.Font = value;

        // During initialization and at run time, setting Font keeps UseSystemFont as it is. Only a
        // font chosen in the designer switches the system font off.
        if (this.isInitializing)
        {
          return;
        }

        if (!this.DesignMode)
        {
          return;
        }

        this.UseSystemFont = false;
      }
    }
  }
}
