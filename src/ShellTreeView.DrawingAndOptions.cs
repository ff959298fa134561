/*
 * A TreeView of shell folders that fills in each node's details only when the node is painted, and
 * exposes designer options that either pass through to a shared ShellBrowser and settings object
 * or rebuild the tree. Setting RootedAt or RootedAtFileSystemFolder updates the root fields and
 * then calls RefreshContents, which clears the tree, adds the roots again and reselects the
 * previous path. Turning CheckBoxes on or off swaps the StateImageList through SetImageListMember,
 * which detaches and reattaches the nodes around that swap. The single m_shellBrowser is reused
 * for every node, so its AbsoluteItemIdList holds whichever node was painted last.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using RenneBex;
using RenneBex.IO;

namespace RenneBex
{
	public partial class ShellTreeView : System.Windows.Forms.TreeView, IShellControl, ISupportInitializeNotification, ISupportInitialize, IComparer
	{
	#region Overrides
		#region OnDrawNode
		/// <summary>
		/// Details are loaded lazily at paint time, and only for a node with nonzero width whose
		/// ImageIndex is still -1.
		/// </summary>
		protected override void OnDrawNode(DrawTreeNodeEventArgs e)
		{
			// When suppressed, nothing is painted at all, not even by the base class.
			if (this.m_suppressDrawNode)
				return;
			// Lets the system draw the text and icon after the extra work below.
			e.DrawDefault = true;
			if (e.Node as DummyHasChildrenTreeNode == null) //Skip dummy child used for "+" sign display
			{
				if (e.Bounds.Width > 0 && e.Node.ImageIndex == -1)
				{
					// Every node that is not a dummy is cast to ShellTreeNode, so only
					// ShellTreeNode instances may be added here.
					TreeNode CurrentNode = (TreeNode) e.Node;
					// Returns before base.OnDrawNode when m_bIsSeparator is set, so such a node gets no icon
					// lookup on this pass.
					if (((ShellTreeNode) CurrentNode).m_bIsSeparator)
						return;
					// A null or invalid id list gets no detail lookup, but the node is still
					// painted by base.OnDrawNode.
					if ((CurrentNode as ShellTreeNode).AbsoluteItemIdList != null && !((ShellTreeNode) CurrentNode).AbsoluteItemIdList.IsInvalid)
					{
						// The shared browser is pointed at this node before CompleteDetails
						// receives it, so this assignment must stay ahead of that call.
						this.m_shellBrowser.AbsoluteItemIdList = (CurrentNode as ShellTreeNode).AbsoluteItemIdList;
						this.CompleteDetails((ShellTreeNode) e.Node, true, this.m_shellBrowser);
					}
				}
			}
			// Mono paints no selection behind an owner-drawn node.
			if (ShellBrowser.IsMono && e.Node.IsSelected)
				e.Graphics.FillRectangle(Focused ? SystemBrushes.Highlight : SystemBrushes.Control, e.Bounds);
			base.OnDrawNode(e);
		}
		#endregion
	#endregion

	#region properties
	#region non-designer
		#region internal
		internal ShellBrowser ShellBrowser
		{
			get { return this.m_shellBrowser; }
		}

		/// <summary>
		/// Indicates a session-specific identifier for the component
		/// </summary>
		internal int NotificationUniqueID
		{
			get
			{
				// A negative value means unset; the first read stores GetHashCode in the settings,
				// so every later read returns that same number.
				if (this.m_settings.NotificationUniqueID < 0)
					this.m_settings.NotificationUniqueID = this.GetHashCode();
				return this.m_settings.NotificationUniqueID;
			}
		}
		#endregion
		#region public
		#region ShellDragDrop
		[Category("ShellBrowser"),  
		Description("Activates/deactivates the internal drag drop handling of the component."), 
		DefaultValue(true)]
		public bool ShellDragDrop
		{
			get
			{
				return this.m_shellDragDrop;
			}
			set
			{
				this.m_shellDragDrop = (bool) value;
			}
		}
		#endregion
		#region ShowShellContextMenuOnTop
		[Description("If a popup menu is already assigned to the control and this property is true, the Windows Explorer context menu will be added on top, otherwise on bottom of the popup menu"),
		Category("ShellBrowser"),
		DefaultValue(false)]
		public bool ShowShellContextMenuOnTop
		{
			get
			{
				return this.m_shellBrowser.ShowShellContextMenuOnTop;
			}
			set
			{

					this.m_shellBrowser.ShowShellContextMenuOnTop = value;
	
			}
		}
		#endregion
		#region CurrentSelectedNode
		internal ShellTreeNode CurrentSelectedNode
		{
			get
			{
				ShellTreeNode MyValue = this.m_activeOrSelectedNode;
				return MyValue;
			}
			set
			{
				this.m_activeOrSelectedNode = (ShellTreeNode)value;
			}
		}
		#endregion
		#region SetImageListMember
		/// <summary>
		/// The tree's own StateImageList assignment destroys the nodes, so the top-level nodes are
		/// moved out to an array first and added back afterwards, with their children carried
		/// along.
		/// </summary>
		private void SetImageListMember(ImageList NormalImageList)
		{
			//save the selected file info (field 'SelectedPath' gets overridden otherwise!)
			object savedSelectedNode = this.SelectedNode;
			object savedTopNode = this.TopNode;
			//copy shell tree nodes to array (necessary, because "StateImageList = NormalImageList;" destroys the shell tree nodes)
			Array ShellTreeNodeArray = null;
			// Paired with ResumeLayout and EndUpdate in the finally block, so painting resumes
			// even if the swap throws.
			this.BeginUpdate();
			this.SuspendLayout();
			try
			{
				int arrCnt = this.Nodes.Count;
				ShellTreeNodeArray = new TreeNode[arrCnt];
				this.Nodes.CopyTo((TreeNode[]) ShellTreeNodeArray, 0);
				this.Nodes.Clear();
				this.StateImageList = NormalImageList;
				//copying back shell tree nodes from array
				this.Nodes.AddRange((TreeNode[]) ShellTreeNodeArray);
			}
			finally
			{
				this.ResumeLayout();
				this.EndUpdate();
				//restore previously selected file info (field 'SelectedPath' gets overridden otherwise!)
				this.SelectedNode = (ShellTreeNode)savedSelectedNode;
				this.TopNode = (TreeNode) savedTopNode;
			}
		}
		#endregion
		#region CheckBoxes
		[Category("ShellBrowser"), 
		DefaultValue(false), 
		Description("Use this property to turn on or off the checkboxes for file and folder selection. " + 
			"The checkboxes will only work, if a ShellControlConnector instance has been assigned to the ShellControlConnector " +
			"property of this component. It will automatically synchronize the selection state of the items in " + 
			"multiple shell controls linked together with this ShellControlConnector.")]
		public bool CheckBoxes
		{
			get { return m_settings.CheckBoxes; }
			set
			{
				if (m_settings.CheckBoxes != value)
				{
					m_settings.CheckBoxes = value;
					if (m_settings.CheckBoxes)
					{
						// Warn only at runtime when no ShellControlConnector is assigned.
						bool showWarning = this.ShellControlConnector == null && this.DesignMode == false;
						// In both the warning case and the initializing case, the checkbox image
						// list and a checkbox refresh are applied and the method returns before
						// the roots are iterated; with a warning, the setting is first reset to
						// false.
						if (showWarning || this.IsInitializing)
						{
							if (showWarning)
							{
								m_settings.CheckBoxes = false;
								MessageBox.Show(Resources.FenroBex_Checkbox_Warning + this.GetType().ToString());
							}
							SetImageListMember(SystemImageListHelper.GetCheckboxImageList());
							Refresh(RefreshLevel.Checkboxes, (ItemIdList) null);
							return;
						}
						SetImageListMember(SystemImageListHelper.GetCheckboxImageList());
					}
					else
						SetImageListMember(null);
					// The delegate sits in a static field and is created once, bound to
					// RefreshCheckState of the first instance that reaches this line; later
					// instances reuse it.
					if (ShellTreeView.MultipleRootsIterateDelegate == null)
						ShellTreeView.MultipleRootsIterateDelegate = new IterateRootsDelegate(RefreshCheckState);
					// The check states of the nodes under every root are read again so they match
					// the new checkbox state.
					IterateRoots(ShellTreeView.MultipleRootsIterateDelegate, null);
				}
			}
		}
		#endregion
		#region LabelEdit
		[Category("Behavior"), 
		Description("Gets or sets a value indicating whether the label text of the tree nodes can be edited."), 
		DefaultValue(true)] 
		new public bool LabelEdit
		{
			get
			{
				return base.LabelEdit;
			}
			set
			{
				base.LabelEdit = value;
			}
		}

		#endregion
		#region FileSystemOnly
		[Category("ShellBrowser"),
		DefaultValue(false),
		Description("Use FileSystemOnly to specify, if only file system objects should be displayed.")]
		public bool FileSystemOnly
		{
			get
			{
				return this.m_shellBrowser.FileSystemOnly;
			}
			set
			{
				this.m_shellBrowser.FileSystemOnly = value;
				// Rebuilds the tree on every assignment, even when the value is unchanged.
				this.FullRefresh();
			}
		}
		#endregion
		#region AllowDrop
		[Category("ShellBrowser"),  
		DefaultValue(true), 
		Description("Use this property to turn on or off drag and drop support with the Windows Explorer.")]
		public override bool AllowDrop
		{
			get
			{

				return base.AllowDrop;
			}
			set
			{
				base.AllowDrop = (bool) value;
			}
		}
		#endregion
		#region AllowDrag
		[Category("ShellBrowser"),  
		DefaultValue(true), 
		Description("Use this property to turn on or off drag support with the Windows Explorer.")]
		public bool AllowDrag
		{
			get
			{

				return this.m_allowdrag;
			}
			set
			{
				this.m_allowdrag = (bool) value;
			}
		}
		#endregion
		#region UseSystemStyles
		[Category("ShellBrowser"), 
		DefaultValue(true), 
		Description("Use this property to turn on or off the usage of the system specific design, i.e. enable Vista visual styles of the explorer components.")]
		public bool UseSystemStyles
		{
			get 
			{
				return this.m_settings.UseSystemStyles; 
			}
			set 
			{
				this.m_settings.UseSystemStyles = value; 
			}
		}
		#endregion
		#region UseSystemFont
		[Category("ShellBrowser"), 
		DefaultValue(true), 
		Description("Set this property to true if you want the component to utilize the default system font. It is also set to true if the UseSystemStyles property is set.")]
		public bool UseSystemFont
		{
			get 
			{ 
				return this.m_useSystemFont;
			}
			set 
			{
				this.m_useSystemFont = value;
				if (value)
				{
					// SetFont writes base.Font directly, so the Font override below does not
					// switch UseSystemFont back off. For example, a Font.Height of 16 gives an
					// ItemHeight of 24 on Windows 8 or later and 20 otherwise. Setting false
					// leaves the current font unchanged.
					this.SetFont(System.Drawing.SystemFonts.IconTitleFont);
					if (ShellBrowser.IsWindows8OrLater)
						this.ItemHeight = (int) Math.Truncate(this.Font.Height * 1.5);
					else
						this.ItemHeight = (int) Math.Truncate(this.Font.Height * 1.25 );
						
				}

			}
		}

		protected void SetFont(Font value)
		{
			base.Font = value;
		}

		public override Font Font
		{
			get { return base.Font; }
			set
			{
				base.Font = value;
				// After initialization, assigning a font in the designer turns UseSystemFont off.
				if (IsInitializing == false)
				{
					if (this.DesignMode == true)
						this.UseSystemFont = false;
				}
			}
		}
		#endregion
		#region RootedAt
		[Category("ShellBrowser"),
		Description("Defines the root folder the ShellTreeView will display.")]
		public ShellFolder RootedAt 
		{
			get
			{
				this.m_shellBrowser.Walk(DesignMode);
				return this.m_rootedAt;
			}
			set
			{
				// Also runs when the value is unchanged but the tree is empty, so assigning the
				// same value again can fill the tree.
				if (value != this.m_rootedAt || this.Nodes.Count == 0)
				{
					this.m_rootedAt = value;
					// Unknown is stored, but the tree is not rebuilt.
					if (this.m_rootedAt == ShellFolder.Unknown)
						return;
					// Any root other than FileSystemFolder forces single-root mode.
					if (this.m_rootedAt != ShellFolder.FileSystemFolder)
						this.m_multipleRoots = RenneBex.MultipleRoots.SingleRoot;
					// Because the folder string is cleared, a FileSystemFolder set here adds no
					// root in RefreshContents. The Desktop fallback there then applies unless the
					// control is initializing with NoFillOnStartup set.
					this.m_rootedAtFolder = string.Empty;

					RefreshContents();
					if (this.SelectedNode == null)
						this.SpecialFolder = value;
				}
			}
		}

		private void RefreshContents()
		{
			ShellTreeNode RootNode = null;

			using (new SetCursor())
			{
				this.BeginUpdate();
				this.SuspendLayout();
				try
				{
					// The selected id list is captured before clearing, and GotoFolderIdList
					// selects it again at the end.
					ItemIdList selectedPath = this.SelectedNode == null ? null : this.SelectedNode.AbsoluteItemIdList;

					this.SelectedNode = null;
					this.Nodes.Clear();
					// Before Vista, only an expanded Desktop root is added. Later versions add the
					// roots chosen by the shell's navigation-pane settings and set the change
					// notifier's parent to Drives.
					if (this.MultipleRoots != RenneBex.MultipleRoots.SingleRoot)
					{
						if (ShellBrowser.IsVistaOrLater == false)
						{
							AddRoot(ShellFolder.Desktop).Expand();
							this.m_shellChangeNotifier.RootParent = new ItemIdList(ShellFolder.Desktop);
						}
						else
						{
							if (ShellControlHelper.ShellShowFavorites())
							{
								AddRoot(ShellFolder.QuickAccess).Expand();
							}
							if (ShellControlHelper.ShellShowAllFolders())
							{
								AddRoot(ShellFolder.Desktop).Expand();
							}
							else
							{
								if (ShellControlHelper.ShellShowOneDrive())
								{
									AddRoot(ShellFolder.OneDrive);
								}
								AddRoot(ShellFolder.Drives).Expand();
								if (ShellControlHelper.ShellShowLibraries())
								{
									AddRoot(ShellFolder.Libraries);
								}
								AddRoot(ShellFolder.Network);
							}
							this.m_shellChangeNotifier.RootParent = new ItemIdList(ShellFolder.Drives);
						}
					}
					else
					{//Single root
						// Unknown, Invalid, or FileSystemFolder with an empty path yields no
						// RootNode here.
						if (this.m_rootedAt == ShellFolder.Unknown || this.m_rootedAt == ShellFolder.Invalid || this.m_rootedAt == ShellFolder.FileSystemFolder)
						{
							if (this.m_rootedAt == ShellFolder.FileSystemFolder && !string.IsNullOrEmpty(this.m_rootedAtFolder))
								RootNode = this.AddRoot(this.m_rootedAtFolder);
						}
						else
							RootNode = this.AddRoot(this.m_rootedAt);

						if (RootNode != null)
						{
							// NoFillOnStartup leaves the root collapsed, but the change notifier
							// is still set to watch it.
							if (this.NoFillOnStartup == false)
								RootNode.Expand();

							this.m_shellChangeNotifier.RootParent = RootNode.AbsoluteItemIdList;
						}
					}
					// Adds a fallback Desktop root to an empty tree unless the control is
					// initializing with NoFillOnStartup set.
					if (this.IsInitializing == false || this.NoFillOnStartup == false)
					{
						if (this.Nodes.Count == 0)
							AddRoot(ShellFolder.Desktop);
					}

					if (selectedPath != null)
						GotoFolderIdList(selectedPath, ShellTreeView.GotoFolderIdListAction.Select);
				}
				finally
				{
					this.EndUpdate();
					this.ResumeLayout();
				}
			}
		}

		[Description("You can use this property to set the specific folder, which should be used as root for the RenneBexTree.  When this property is assigned with a valid file system path, then 'RootedAt' will be set to SF_UNKNOWN."),
		Category("ShellBrowser")]
		public string RootedAtFileSystemFolder
		{
			get { return this.m_rootedAtFolder; }
			set
			{
				// The timer is off during the change and gets its previous state back in finally,
				// including after the early returns.
				bool currEnabled = this.m_pathChangedTimer.Enabled;
				try
				{
					this.m_pathChangedTimer.Enabled = false;

					// An empty value clears the folder without a rebuild and leaves m_rootedAt
					// unchanged.
					if (string.IsNullOrEmpty(value) == true)
					{
						this.m_rootedAtFolder = string.Empty;
						return;
					}
					if (RenneBex.IO.Directory.Exists(value) == false)
					{
						// A missing directory only reports an error; no field changes.
						this.ShowErrorWithConditions(RenneBex.ShellApi.GetErrorMessageText(3) + " (" + value + ")");
						return;
					}

					this.m_rootedAtFolder = value;
					// Only the MultipleRoots mode is switched to SingleRoot; any other mode is
					// left as it is.
					if (this.MultipleRoots == RenneBex.MultipleRoots.MultipleRoots)
						this.m_multipleRoots = RenneBex.MultipleRoots.SingleRoot;

					// Writes the field directly, because the RootedAt setter would clear
					// m_rootedAtFolder again.
					this.m_rootedAt = ShellFolder.FileSystemFolder; //dont change to RootedAt!!!
					this.RefreshContents();
					// If nothing was reselected after the rebuild, the new folder itself becomes
					// the selection.
					if (this.SelectedNode == null)
						this.SelectedPath = value;
				}
				finally
				{
					this.m_pathChangedTimer.Enabled = currEnabled;
				}
			}
		}
		#endregion
		#endregion
	#endregion
	#endregion
	}
}
