namespace RenneBex
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Media;
	using System.Security.Permissions;
	using System.Windows.Forms;

	using RenneBex.Com;
	using RenneBex.IO;

	/// <summary>
	/// The ShellTreeView Component is an Explorer compatible filetree
	/// supporting the win32 shell extensions and much more
	/// </summary>
	public partial class ShellTreeView : TreeView, IShellControl, ISupportInitializeNotification, IComparer
	{
		#region Public Properties

		#region ShellControlConnector

		/// <summary>
		/// Gets or sets the ShellControlConnector, which connects
		/// this control to some other ShellControls of the same type.
		/// </summary>
		[
			DefaultValue(null),
			Description("Connects this control to a ShellControlConnector component, " +
				"which allows to synchronize several shell controls."),
			Category("ShellBrowser")
		]
		public ShellControlConnector ShellControlConnector
		{
			get {return m_shellControlConnector;}
			set
			{
				// At design time no connector registration takes place and the value is not
				// stored.
				if (DesignMode)
					return;

				// The old connector is released before the new one is stored, so this control is
				// never registered with two connectors at once; assigning the same connector
				// deregisters and re-registers it.
				if (m_shellControlConnector != null)
					m_shellControlConnector.DeregisterShellControl(this);

				m_shellControlConnector = value;

				if (m_shellControlConnector != null)
					m_shellControlConnector.RegisterShellControl(this);
			}
		}

		#endregion
		#endregion

		#region Base Behaviour

		/// <summary>
		/// Alt+Left and Alt+Right for moving in the history, Return for Start Edit of Label,
		/// Ctrl+C, Ctrl+X and Ctrl+V for Copy, Cut and Paste,
		/// Delete for Deleting File or Directory, Space for inverting the check state
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Every key starts as handled; branches that do not act reset this, so only keys this
			// control consumed are kept from the base TreeView and from producing a KeyPress.
			e.Handled = true;

			switch (e.KeyCode)
			{
				case Keys.Left:
					// Without Alt, or with no connector to hold the history, Left and Right fall
					// through to the normal tree navigation.
					if (e.Alt && ShellControlConnector != null)
						ShellControlConnector.MoveInHistory(-1);
					else
						e.Handled = false;
					break;
				case Keys.Right:
					if (e.Alt && ShellControlConnector != null)
						ShellControlConnector.MoveInHistory(1);
					else
						e.Handled = false;
					break;
				case Keys.C:
					if (e.Control) InvokeCommandOnSelected("copy");
					else e.Handled = false;
					break;
				case Keys.X:
					if (e.Control) InvokeCommandOnSelected("cut");
					else e.Handled = false;
					break;
				case Keys.V:
					if (e.Control) InvokeCommandOnSelected("paste");
					else e.Handled = false;
					break;
				case Keys.Apps:
					// When context menus are off, Apps is left unhandled so the base control still
					// sees it.
					e.Handled = ShowContextMenu;
					if (ShowContextMenu && SelectedNode != null)
					{
						if (ShellContextMenu)
							ShowContextMenuForNode(SelectedNode,
								new Point(SelectedNode.Bounds.X, SelectedNode.Bounds.Y));
						else if (ContextMenuStrip != null)
							ContextMenuStrip.Show(PointToScreen(
								new Point(SelectedNode.Bounds.X, SelectedNode.Bounds.Y)));
					}
					break;
				case Keys.Delete:
					InvokeCommandOnSelected("delete");
					break;
				case Keys.F5:
					FullRefresh();
					break;
				case Keys.Return:
					BeginLabelEditOnReturn();
					break;
				case Keys.Space:
					// Space only toggles the check state when check boxes are shown and a
					// connector is attached; otherwise the key is still marked handled and
					// swallowed.
					if (CheckBoxes && ShellControlConnector != null)
					{
						ShellTreeNode selectedNode = SelectedNode;
						if (selectedNode != null)
							selectedNode.InvertCheckState();
					}
					break;
				default:
					e.Handled = false;
					break;
			}

			// Suppressing the key press mirrors Handled, so a consumed shortcut such as Ctrl+C
			// does not also reach incremental search or label editing.
			e.SuppressKeyPress = e.Handled;

			base.OnKeyDown(e);
		}

		#region GoUp implementation

		/// <summary>
		/// Selects the parent of the selected node
		/// </summary>
		/// <returns></returns>
		public bool GoUp()
		{
			ShellTreeNode selectedNode = SelectedNode;
			if (selectedNode == null)
				return false;

			if (selectedNode.Parent == null)
				return false;

			SelectedNode = (ShellTreeNode)selectedNode.Parent;

			return true;
		}
		#endregion

		#endregion

		#region IShellControl

		/// <summary>
		/// Occurs if the displayed folder was changed.
		/// </summary>
		public void FolderChanged(ItemIdList p_ItemIdList)
		{
			if (m_ignoreFolderChanges)	return;
			if (p_ItemIdList == null) throw new ArgumentNullException("p_ItemIdList");
			// A folder that is already selected is not navigated to again, which avoids
			// re-expanding the tree when linked controls echo the change back.
			if (SelectedNode != null && p_ItemIdList.Equals(SelectedNode.AbsoluteItemIdList)) return;

			GotoFolderIdList(p_ItemIdList);
		}

		/// <summary>
		/// Occurs if the selected file was changed.
		/// </summary>
		public void SelectedFileChange(ItemIdList p_ItemIdList)
		{
			if (m_ignoreFolderChanges) return;
			if (p_ItemIdList == null) return;
			if (!ShowFiles) return;

			// The file's own id is dropped and only its parent folder is selected; for a list of 3
			// ids, the first 2 are kept.
			GotoFolderIdList(p_ItemIdList.GetPart(0, p_ItemIdList.Count - 1));
		}
		#endregion

		#region Initializable

		/// <summary>
		/// Initializes the control. This method should only be called by
		/// the common language runtime.
		/// </summary>
		public void BeginInit()
		{
			m_settings.Initialized = false;
		}

		/// <summary>
		/// Finishes the initialization of the control. This method should only be called by
		/// the common language runtime.
		/// </summary>
		public void EndInit()
		{
			// Ending initialization twice does nothing; the flag is set first so the rest runs
			// only once.
			if (m_settings.Initialized)
				return;

			m_settings.Initialized = true;

			Sorted = false;
			Initialize();

			#region Themes API & SystemFont initialization

			if (UseSystemStyles)
				EnableSystemStyles();

			// Assigning the property to itself reruns its setter so the font is applied now that
			// initialization has finished.
			UseSystemFont = UseSystemFont;

			#endregion
			#region Tree initialization

			if (Nodes.Count == 0)
				RefreshContents();

			if (!NoFillOnStartup)
			{
				if (RootNode != null && !RootNode.IsExpanded)
					RootNode.Expand();
			}
			#endregion

			// If no start folder was stored during initialization, the tree opens on the Drives
			// folder.
			if (m_settings.CurrentAbsoluteItemIdList == null)
				m_settings.CurrentAbsoluteItemIdList = new ItemIdList(ShellFolder.Drives);

			if (m_settings.CurrentAbsoluteItemIdList != null)
			{
				GotoFolderIdList(m_settings.CurrentAbsoluteItemIdList, GotoFolderIdListAction.Select);
				// The pending folder is cleared after use so a later initialization pass does not
				// jump back to it.
				m_settings.CurrentAbsoluteItemIdList = null;
			}

			if (m_initialized != null)
				m_initialized(this, new EventArgs());
		}

		/// <summary>
		/// This event is fired when initialization of the component is completed.
		/// </summary>
		[
			Category("ShellBrowser"),
			Description("This Event occurs when initialization of the " +
				"component is completed.")
		]
		public event EventHandler Initialized
		{
			add {m_initialized += value;}
			remove {m_initialized -= value;}
		}

		/// <summary>
		/// Gets a boolean value indicating whether the component is initialized.
		/// </summary>
		[Browsable(false)]
		public bool IsInitialized
		{
			get {return m_settings.Initialized;}
		}

		/// <summary>
		/// Gets a boolean value indicating whether the component is initializing.
		/// </summary>
		[Browsable(false)]
		public bool IsInitializing
		{
			get {return !m_settings.Initialized;}
		}
		#endregion

		#region ShellBrowser MyNotify

		/// <summary>
		/// This event is fired if a ShowOption was changed.
		/// </summary>
		[
			Category("ShellBrowser"),
			Description("This event is fired if a ShowOption was changed.")
		]
		public event EventHandler ShowOptionChanged
		{
			add {m_settings.ShowOptionChanged = (EventHandler)Delegate.Combine(m_settings.ShowOptionChanged, value);}
			remove {m_settings.ShowOptionChanged = (EventHandler)Delegate.Remove(m_settings.ShowOptionChanged, value);}
		}

		/// <summary>
		/// This event is fired when the state of a checkbox was changed by the user.
		/// </summary>
		[
			Category("ShellBrowser"),
			Description("This event is fired when the state of a checkbox was changed by " +
				"the user.")
		]
		public event EventHandler<NodeCheckStateChangedEventArgs> CheckStateChanged
		{
			add {m_settings.CheckStateChanged = (EventHandler<NodeCheckStateChangedEventArgs>)Delegate.Combine(m_settings.CheckStateChanged, value);}
			remove {m_settings.CheckStateChanged = (EventHandler<NodeCheckStateChangedEventArgs>)Delegate.Remove(m_settings.CheckStateChanged, value);}
		}

		/// <summary>
		/// Returns whether the given shell item is shown in the tree.
		/// </summary>
		internal virtual bool FolderContentsChanged(ShellBrowser node)
		{
			// Non-folder items are hidden when files are not shown, except inside the Links
			// folder, which always lists its items.
			if (!ShowFiles && !node.IsFolder
				&& ShellBrowser.FolderIdList.SpecialFolder != ShellFolder.Links)
				return false;

			if (!ShowHidden && node.IsHidden())
				return false;

			if (!ShowNetHood && (node.SpecialObject == ShellFolder.Network ||
				node.SpecialObject == ShellFolder.Nethood))
				return false;

			// The recycle bin is only filtered out when it appears as a folder.
			if (!ShowRecycleBin && node.IsFolder
				&& node.SpecialObject == ShellFolder.BitBucket)
				return false;

			return true;
		}

		/// <summary>
		/// Fires the ShowOptionChanged event.
		/// </summary>
		private void FireShellChangeNotify()
		{
			if (m_settings.ShowOptionChanged == null)
				return;

			m_settings.ShowOptionChanged(this, new EventArgs());
		}
		#endregion

		#region IComparer Members

		/// <summary>
		/// Nodes that are not ShellTreeNodes or have no absolute id list compare as equal, so the
		/// sort leaves their relative order to the sorting routine.
		/// </summary>
		public int Compare(object x, object y)
		{
			ShellTreeNode tmp_ThisTreeNode, tmp_OtherTreeNode;
			tmp_ThisTreeNode = x as ShellTreeNode;
			tmp_OtherTreeNode = y as ShellTreeNode;

			if (tmp_ThisTreeNode == null) return 0;

			if (tmp_OtherTreeNode == null)
				return 0;

			if (tmp_ThisTreeNode.AbsoluteItemIdList == null)
				return 0;

			if (tmp_OtherTreeNode.AbsoluteItemIdList == null)
				return 0;

			return tmp_ThisTreeNode.AbsoluteItemIdList.CompareTo(tmp_OtherTreeNode.AbsoluteItemIdList);
		}
		#endregion

	}
}
