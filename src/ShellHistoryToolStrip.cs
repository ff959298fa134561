/*
 * Provides a ToolStrip with Back and Forward split buttons that page through the navigation
 * history held by a ShellControlConnector. Once a connector is assigned, the strip registers with
 * it. Each call to FolderChanged(ItemIdList) rebuilds both drop-down lists from the connector's
 * history around its cursor. Clicking a button moves one step, picking a drop-down entry jumps
 * several steps, and both end by calling RedisplayHistoryLists so that the lists and enabled
 * states follow the new cursor. The two buttons share one pair of stored handlers and one flag
 * that swallows the next click after a drop-down opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Permissions;

namespace RenneBex
{
  /// <summary>
  /// The ShellHistoryToolstrip menu provides a convenient way to navigate just 
  /// like you would do using the explorer.
  /// Simply drop the ShellHistoryToolStrip on a ToolStrip container and connect
  /// it to a ShellControlConnector, off you go!
  /// Customize your forward and back button in the properties editor like you would
  /// do with any other button in your project.
  /// You can easily add more ToolStripItems to the menu if you desire.
  /// </summary>
  [ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexHistoryToolStrip16.gif"), ToolboxItem(true)]
  [Description("The ShellHistoryToolstrip menu provides a convenient way to navigate just like you would do using the explorer." +
  "Simply drop the ShellHistoryToolStrip on a ToolStrip container and connect it to a ShellControlConnector, off you go!" +
  "Customize your forward and back button in the properties editor like you would do with any other button in your project." +
  "You can easily add more ToolStripItems to the menu if you desire.")]
  public class ShellHistoryToolStrip : System.Windows.Forms.ToolStrip, IShellControl, 
                                               System.ComponentModel.ISupportInitializeNotification
  {  
    private readonly ShellBrowser m_ShellBrowser = new ShellBrowser();
    private ShellControlConnector m_ShellControlConnector;
    private System.Windows.Forms.ToolStripSplitButton m_HistoryBackButton;
    private System.Windows.Forms.ToolStripSplitButton m_HistoryForwardButton;
    /// <summary>
    /// Set when either drop-down opens. The next Click on either button then only clears it instead
    /// of moving in history.
    /// </summary>
    private bool m_DontHandleHistoryClicks;
    private bool m_HasInitialized;
    private System.EventHandler m_Initialized;
    /// <summary>
    /// Upper bound on entries per drop-down. Zero or a negative value leaves both lists empty
    /// because the loop countdown fails at once.
    /// </summary>
    private int m_MaxLength = 9;

    /// <summary>
    /// Builds both buttons with embedded arrow images, with magenta drawn as transparent, and adds
    /// Back before Forward. The handler delegates are created first because AddHistoryHandlers
    /// attaches the fields; the same stored instances are what RemoveHistoryHandlers detaches
    /// later.
    /// </summary>
    public ShellHistoryToolStrip()
    {
      mp_ButtonClick = new System.EventHandler(this.HistoryButtonClick);
      mp_DropDownOpening = new System.EventHandler(this.HistoryDropDownOpening);
      m_HistoryBackButton = new System.Windows.Forms.ToolStripSplitButton(string.Empty);
      m_HistoryBackButton.Image = RenneBex.Resources.RenneBexHistoryToolStripArrowLeft;
      m_HistoryBackButton.ImageScaling = ToolStripItemImageScaling.SizeToFit;
      m_HistoryBackButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      m_HistoryForwardButton = new ToolStripSplitButton(string.Empty) as ToolStripSplitButton;
      m_HistoryForwardButton.Image = RenneBex.Resources.RenneBexHistoryToolStripArrowRight;
      m_HistoryForwardButton.ImageScaling = ToolStripItemImageScaling.SizeToFit;
      m_HistoryForwardButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      AddHistoryHandlers(m_HistoryBackButton);
      AddHistoryHandlers(m_HistoryForwardButton);
      this.Items.Add(m_HistoryBackButton);
      this.Items.Add(m_HistoryForwardButton);
    }

    /// <summary>
    /// The current version of the ShellBrowser.
    /// </summary>
    [Category("ShellBrowser"),
      Browsable(true),
      EditorBrowsable(EditorBrowsableState.Always),
      Description("The current version of the ShellBrowser.")]
    public string Version
    {
      // Reads the version of the executing assembly on each call.
      get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
    }

    /// <summary>
    /// Set the maximum length of the displayed history list. This List is obtained from the registered 
    /// ShellControlConnector.
    /// </summary>
    [ DefaultValue(9),
      Category("ShellBrowser"),
      Description("Set the maximum length of the displayed history list. This List is obtained from the registered ShellControlConnector.")]
    public int HistoryMaxLength 
    { 
        get { return m_MaxLength; }
        set
        {
            // Lists are rebuilt only when the value actually changes; without a connector the
            // rebuild returns at once.
            if (m_MaxLength != value)
            {
                m_MaxLength = value;
                RedisplayHistoryLists();
            }
        }
    }

    /// <summary>
    /// The Back button of the ShellHistoryToolStrip
    /// customize it as you wish
    /// </summary>
    [Description("The Back button of the ShellHistoryToolStrip " +
      "customize it as you wish"),
      Category("ShellBrowser"),
      DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
    ]
    public ToolStripSplitButton HistoryBackButton
    {
      get { return m_HistoryBackButton; }
      set 
        {
          // The old button loses its place and handlers before the new one is wired in. The new
          // button is inserted at position 0, and assigning null leaves the strip without a Back
          // button.
          if(m_HistoryBackButton != null)
          {
            this.Items.Remove(m_HistoryBackButton);
            RemoveHistoryHandlers(m_HistoryBackButton);
          }
          m_HistoryBackButton = value;
          if(m_HistoryBackButton != null)
          {
            AddHistoryHandlers(m_HistoryBackButton);
            this.Items.Insert(0, m_HistoryBackButton);
          }
        }
    }

    /// <summary>
    /// The Forward button of the ShellHistoryToolStrip
    /// customize it as you wish
    /// </summary>
    [Description("The Forward button of the ShellHistoryToolStrip " +
      "customize it as you wish."),
      Category("ShellBrowser"),
      DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
    ]
    public ToolStripSplitButton HistoryForwardButton
    {
      get { return m_HistoryForwardButton; }
      set 
        {
          // Same swap as the Back setter, and the new Forward button is also inserted at position
          // 0, so after this assignment it sits before the Back button.
          if(m_HistoryForwardButton != null)
          {
            this.Items.Remove(m_HistoryForwardButton);
            RemoveHistoryHandlers(m_HistoryForwardButton);
          }
          m_HistoryForwardButton = value as ToolStripSplitButton;
          if(m_HistoryForwardButton != null)
          {
            AddHistoryHandlers(m_HistoryForwardButton);
            this.Items.Insert(0, m_HistoryForwardButton);
          }
        }
    }

    /// <summary>
    /// Connects this control to a ShellControlConnector component, which allows to synchronize
    /// several shell controls.
    /// </summary>
    [Category("ShellBrowser"),
    Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls."),
    DefaultValue(null)]
    public ShellControlConnector ShellControlConnector
    {
        get { return m_ShellControlConnector; }
        set
        {
            // At design time the assignment is dropped entirely, so no connector is stored or
            // registered. Otherwise the old connector is deregistered before the new one
            // registers, and assigning the same connector again deregisters and then re-registers
            // it.
            if (DesignMode)
                return;
            if (m_ShellControlConnector != null)
            {
                // deregisteren, wenn nicht null.
                m_ShellControlConnector.DeregisterShellControl(this);
            }

            m_ShellControlConnector = value;

            if (m_ShellControlConnector != null)
            {
                // registrieren.
                m_ShellControlConnector.RegisterShellControl(this);
            }
        }
    }
    #region event delegates
    /// <summary>
    /// Stored once so that both buttons and both setters add and remove identical delegate
    /// instances.
    /// </summary>
    private EventHandler mp_ButtonClick;
    private EventHandler mp_DropDownOpening;
    #endregion event delegates

    private void AddHistoryHandlers(ToolStripSplitButton ButtonForAction)
    {
      ButtonForAction.Click += mp_ButtonClick;
      ButtonForAction.DropDownOpening += mp_DropDownOpening;
    }

    private void RemoveHistoryHandlers(ToolStripSplitButton ButtonForAction)
    {
      ButtonForAction.Click -= mp_ButtonClick;
      ButtonForAction.DropDownOpening -= mp_DropDownOpening;
    }

    protected void FolderChanged(System.Object p_Sender, System.EventArgs p_EventArgs)
    {
    }

    /// <summary>
    /// Rebuilds both drop-downs from the connector's history around HistoryCursor and sets each
    /// button's Enabled state from IsMovePossible with -1 or +1. Does nothing without a connector.
    /// </summary>
    internal void RedisplayHistoryLists()
    {
      if (m_ShellControlConnector == null)
        return;

      // The back list walks downward from the entry just before the cursor, so drop-down item 0 is
      // the most recent earlier entry. Example: with cursor 5 and max 9 it reads elements 4, 3, 2
      // and so on, until one is not a ShellItem or nine items have been added.
      int index = m_ShellControlConnector.HistoryCursor - 1;
      int thelength = m_MaxLength;
      m_HistoryBackButton.DropDown.Items.Clear();
      Object HistoryElement = m_ShellControlConnector.GetHistoryElement(index);
      // The ShellItem test runs first, so the countdown is only spent on entries that are actually
      // listed.
      while ((HistoryElement as ShellItem) != null && thelength-- > 0)
      {
        m_HistoryBackButton.DropDown.Items.Add((HistoryElement as ShellItem).Caption, ((ShellItem) HistoryElement).SystemImage,
          new System.EventHandler(this.Historybackward_Selected));
        index--;
        HistoryElement = m_ShellControlConnector.GetHistoryElement(index);
      }    

      // The forward list mirrors the back list, reading cursor+1, cursor+2 and onward.
      index = m_ShellControlConnector.HistoryCursor + 1;
      thelength = m_MaxLength;
      m_HistoryForwardButton.DropDown.Items.Clear();
      HistoryElement = m_ShellControlConnector.GetHistoryElement(index);
      while (HistoryElement is ShellItem && thelength-- > 0)
      {
        m_HistoryForwardButton.DropDown.Items.Add(((ShellItem) HistoryElement).Caption,
          (HistoryElement as ShellItem).SystemImage,
          new System.EventHandler(this.Historyforward_Selected));
        index++;
        HistoryElement = m_ShellControlConnector.GetHistoryElement(index);
      }
      m_HistoryForwardButton.Enabled = m_ShellControlConnector.IsMovePossible(1);
      m_HistoryBackButton.Enabled = m_ShellControlConnector.IsMovePossible(-1);
    }

    /// <summary>
    /// Attached to both buttons; it only sets the flag.
    /// </summary>
    private void HistoryDropDownOpening(object sender, System.EventArgs e)
    {
      m_DontHandleHistoryClicks = true;
    }

    /// <summary>
    /// Moves one step: -1 for Back, +1 for Forward, and 0 for any other sender. When the drop-down
    /// flag is set, the click is consumed only to clear it.
    /// </summary>
    private void HistoryButtonClick(object sender, System.EventArgs e)
    {
      int count = 0;
      if (m_ShellControlConnector != null)
      {
        if (m_DontHandleHistoryClicks)
          m_DontHandleHistoryClicks = false;
        else
        {
          if (sender == m_HistoryBackButton)
            count = -1;
          else if (sender == m_HistoryForwardButton)
            count = 1;
          // The move and the rebuild happen only if the connector allows that offset.
          if (m_ShellControlConnector.IsMovePossible(count))
          {
            m_ShellControlConnector.MoveInHistory(count);
            RedisplayHistoryLists();
          }
        }
      }
    }

    /// <summary>
    /// The item at drop-down index i was read from HistoryCursor - 1 - i, so moving by -i-1 lands
    /// on it. Example: the third entry has index 2 and moves by -3. Senders that are not
    /// ToolStripItems are ignored.
    /// </summary>
    private void Historybackward_Selected(object sender, System.EventArgs e)
    { 
      IDisposable _SenderAsISupportIntializeNotification = sender as System.Windows.Forms.ToolStripItem;
      if (_SenderAsISupportIntializeNotification is System.Windows.Forms.ToolStripItem)
      {
        int index = m_HistoryBackButton.DropDown.Items.IndexOf((System.Windows.Forms.ToolStripItem)_SenderAsISupportIntializeNotification);
        m_ShellControlConnector.MoveInHistory(-index - 1);
        RedisplayHistoryLists();
      }
    }

    /// <summary>
    /// Mirror of the backward case: the item at index i came from HistoryCursor + 1 + i, so moving
    /// by i+1 reaches it, and index 0 moves by +1.
    /// </summary>
    private void Historyforward_Selected(object sender, System.EventArgs e)
    {
      IDisposable _SenderAsISupportIntializeNotification = sender as System.Windows.Forms.ToolStripItem;
      if (_SenderAsISupportIntializeNotification is System.Windows.Forms.ToolStripItem)
      {
        int index = m_HistoryForwardButton.DropDown.Items.IndexOf((System.Windows.Forms.ToolStripItem)_SenderAsISupportIntializeNotification);
        m_ShellControlConnector.MoveInHistory(index + 1);
        RedisplayHistoryLists();
      }
    }

    #region IShellControl Members

    /// <summary>
    /// A reported folder change rebuilds both lists; the id list argument is not read.
    /// </summary>
    public void FolderChanged(ItemIdList p_ItemIdList)
    {
      this.RedisplayHistoryLists();
    }

    /// <summary>
    /// The Refresh variants, FullRefresh, SmartRefresh and SelectedFileChange have no effect on
    /// this strip.
    /// </summary>
    public void Refresh(RefreshLevel pLevel)
    {

    }

    public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
    {
    }

    public void FullRefresh()
    {
    }

    public void SmartRefresh()
    {
    }

    public void SelectedFileChange(ItemIdList p_ItemIdList)
    {
    }

    /// <summary>
    /// Returns false on every call, and this strip never navigates to a parent folder.
    /// </summary>
    public bool GoUp()
    {
      return false;
    }
    #endregion

    #region ISupportInitializeNotification Members

    public void BeginInit()
    {
    }

    /// <summary>
    /// BeginInit does nothing. EndInit marks the control initialized and then raises Initialized
    /// for any subscribers.
    /// </summary>
    public void EndInit()
    {
      m_HasInitialized = true;
      if (m_Initialized != null)
        m_Initialized(this, new EventArgs());
    }

    public event System.EventHandler Initialized
    {
      // Handlers are combined into one delegate. Removing the last one leaves the field null,
      // which EndInit checks before raising the event.
      add { m_Initialized = (System.EventHandler)System.Delegate.Combine(m_Initialized, value); }
      remove { m_Initialized = System.Delegate.Remove(m_Initialized, value) as System.EventHandler; }
    }

    [Browsable(false)]
    public bool IsInitialized
    {
      get { return m_HasInitialized; }
    }

    #endregion
  }
}
