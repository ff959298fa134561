namespace RenneBex
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Runtime.CompilerServices;
  using System.Security.Permissions;
  using System.Windows.Forms;
  using RenneBex.IO;

  /// <summary>
  /// CustomFolderComboBox displays a list of special folders as a dropdown
  /// list with Explorer-like formating.
  /// </summary>
  [Description("The CustomFolderComboBox is a simple component that allows to display folders and drives in a combo box with its associated icons. It is kept with basic functionality to allow for further extension by the programmer."), ToolboxBitmap(typeof(RenneBex.Resfinder), "RenneBex.Resources.RenneBexCustomCombo16.gif")]
  public abstract class CustomFolderComboBox : CustomEditComboBox
  {
    #region Member Variables

    /// <summary> Toggles a full path or folder name, only. </summary>
    private bool showFullPath;

    /// <summary> Reference: The parent/owner shell control. </summary>
    internal ShellBrowser ownerBrowser;

    /// <summary> Should show the symbolic links (not enabled, reserved)? </summary>
    internal bool showLinks;

    /// <summary> Should show the FAT32 hidden files? </summary>
    internal bool showHiddenFiles;

    /// <summary> Should show the systems hidden files? </summary>
    internal bool showSystemFiles;

    /// <summary> Should show compressed files? </summary>
    internal bool showCompressedFiles;

    /// <summary> Used to save the ComboBox style as, e.g., an editable box, on the chage. </summary>
    internal ComboBoxStyle savedDropDownStyle;

    #endregion

    #region Properties

    /// <summary>
    /// Show full paths in the textbox of the edit combo, or just the
    /// folder names.
    /// </summary>
    [Category("ShellBrowser"), DefaultValue(false), Description("If set to true, the full path of the selected item is shown in the combobox")]
    public bool ShowFullPath
    {
      get
      {
        return this.showFullPath;
      }

      set
      {
        if (this.showFullPath != value)
        {
          this.showFullPath = value;
          this.UpdateOverlayTextBox();
          // Only the display text changed, so listeners are told that no full refresh is needed.
          this.OnShowOptionChanged(this, false);
        }
      }
    }

    #endregion

    #region Member Functions

    /// <summary> Create a new instance of the CustomFolderComboBox class. </summary>
    protected CustomFolderComboBox()
    {
      this.DrawItem += new DrawItemEventHandler(this.CustomFolderComboDrawItemHandler);
    }

    /// <summary> Used to draw the type of shellitem into the combobox. </summary>
    /// <param name="sender"> Sender input. </param>
    /// <param name="p_DrawItemEvent"> Drawing events. </param>
    protected void CustomFolderComboDrawItemHandler(object sender, DrawItemEventArgs p_DrawItemEvent)
    {
      if (p_DrawItemEvent == null)
      {
        throw new ArgumentNullException("p_DrawItemEvent");
      }

      // An index outside the item range, such as -1 for an empty selection, only gets its
      // background drawn. In-range items that are not ShellComboItem are left undrawn.
      if (p_DrawItemEvent.Index >= 0 && p_DrawItemEvent.Index < this.Items.Count)
      {
        var listComboItem = this.Items[p_DrawItemEvent.Index] as ShellComboItem;

        if (listComboItem is ShellComboItem)
        {
          (listComboItem as ShellComboItem).DrawItem(this, p_DrawItemEvent, this.showFullPath);
        }

        return;
      }

      p_DrawItemEvent.DrawBackground();
    }

    /// <summary> Updates the display within the inner textbox region of the combobox. </summary>
    protected void UpdateOverlayTextBox()
    {
      // Nothing is shown unless the selected item is a ShellComboItem. A null selection or any
      // other item type leaves the text untouched.
      object item = this.SelectedItem as ShellComboItem;

      if (!((ShellComboItem)item is ShellComboItem))
      {
        return;
      }

      // The caption is shown only when the overlay is not focused and full paths are off. While
      // the user is editing, the full path is shown so it can be changed.
      if (!this.OverlayTextBox.Focused && !this.ShowFullPath)
      {
        this.OverlayTextBox.Text = (item as ShellComboItem).Caption;
      }
      else
      {
        // Items with an empty path, such as virtual folders, fall back to their caption.
        this.OverlayTextBox.Text = (item as ShellComboItem).PIDL.Path.Length > 0 ? (item as ShellComboItem).PIDL.Path : (item as ShellComboItem).Caption;
      }

      this.Refresh();
    }

    /// <summary> Register to get informed about a show option change. </summary>
    [Category("ShellBrowser"), Description("Register to this event to get informed about an optionchange of the Show{...} properties.")]
    public event EventHandler<ShowOptionEventArgs> ShowOptionChangedEvent
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        this.showOptionChanged += value;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        this.showOptionChanged -= value;
      }
    }

    /// <summary> Call to signal that a show option has changed. </summary>
    /// <param name="p_Sender"> Who is the caller?. </param>
    /// <param name="p_NeedFullRefresh"> Should we do a full refresh (false for toolbaritem changes). </param>
    protected void OnShowOptionChanged(object p_Sender, bool p_NeedFullRefresh)
    {
      // With no subscribers this returns without creating event arguments.
      if (this.showOptionChanged == null)
      {
        return;
      }

      this.showOptionChanged(p_Sender, new ShowOptionEventArgs(p_NeedFullRefresh));
    }

    #endregion
  }

  /// <summary> Event arguments for the show option change event. </summary>
  public class ShowOptionEventArgs : EventArgs
  {
    #region Public accessors

    /// <summary> Readonly member variable. </summary>
    private readonly bool needFullRefresh;

    /// <summary> Gets a value indicating whether we will do a full refresh or not. </summary>
    public bool NeedFullRefresh
    {
      get
      {
        return this.needFullRefresh;
      }
    }

    #endregion

    #region Constructors

    /// <summary> Create a new instance of the ShowOptionEventArgs class. </summary>
    public ShowOptionEventArgs()
      : this(true)
    {
    }

    /// <summary> Create a new instance of the ShowOptionEventArgs class. </summary>
    /// <param name="p_NeedFullRefresh"> Should we do a full refresh? </param>
    public ShowOptionEventArgs(bool p_NeedFullRefresh)
    {
      this.needFullRefresh = p_NeedFullRefresh;
    }

    #endregion
  }
}
