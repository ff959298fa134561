using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
	public partial class ShellTreeView : TreeView, IShellControl, ISupportInitializeNotification, IComparer
	{
		#region Eventhandling, delegates and callbacks
		/* ---------------------------------------------------------------------------- */
		/// <summary>
		/// Refreshes the network node on each timer tick; the timer is stopped after a few ticks.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnNetworkRefreshTick(object sender, EventArgs e)
		{
			// The tick count rolls over after the fourth tick: the timer stops and the count
			// returns to zero for the next start.
			this.m_settings.NetworkRefreshTickCount++;
			if (this.m_settings.NetworkRefreshTickCount > 3)
			{
				this.m_networkRefreshTimer.Stop();
				this.m_settings.NetworkRefreshTickCount = 0;
			}

			ShellTreeNode nearest = null;
			IShellItem item = this.FindNode(new ItemIdList(ShellFolder.Network), false, ref nearest);
			if (item is ShellTreeNode)
			{
				// The tick can fire while the control is being torn down, so disposal is checked
				// first and an ObjectDisposedException during refresh is ignored.
				if (!this.IsDisposed && !this.Disposing)
				{
					try
					{
						this.RefreshNode(item as ShellTreeNode, false, false);
						if (this.SelectedNode != null)
						{
							this.SelectedNode.EnsureVisible();
						}
					}
					catch (ObjectDisposedException)
					{
					}
				}
			}
		}
		#endregion
		#region Methods
		/* ---------------------------------------------------------------------------- */
		/// <summary>
		/// エクスプローラーのシステムスタイルを有効にする。
		/// </summary>
		public void EnableSystemStyles()
		{
			// turn off ShowLines for VistaStyle TreeViews
			if (ShellBrowser.IsVistaOrLater)
			{
				// Explorer styling on Vista and later draws no connector lines, so they are turned
				// off before the theme is set.
				base.ShowLines = false;

				// Use the Explorers' TreeView-theme
				VistaControl.SetWindowThemeChecked(this.Handle, "explorer", null);

				// Use the Explorers' fading expandos
				VistaControl.SendMessage(
					this.Handle,
					VistaConstsTreeView.TVM_SETEXTENDEDSTYLE,
					0,
					VistaConstsTreeView.TVS_EX_FADEINOUTEXPANDOS);
			}
		}

		/* ---------------------------------------------------------------------------- */
		/// <summary>
		/// アイコンサイズ
		/// </summary>
		[DefaultValue(false)]
		[Browsable(true)]
		[Category("ShellBrowser")]
		[Description(@"Set the icon size. True for LargeIcons, false for SmallIcons.")]
		public bool LargeIcons
		{
			get { return m_shlImageListHelper.Size == SystemImageListSize.LargeIcons; }
			set
			{
				this.BeginUpdate();
				if (value)
				{
					m_shlImageListHelper.Size = SystemImageListSize.LargeIcons;
					// Indent follows the icon size: 35 for large icons and 19 for small icons.
					this.Indent = 35;
				}
				else
				{
					m_shlImageListHelper.Size = SystemImageListSize.SmallIcons;
					this.Indent = 19;
				}
				// The system image list is attached only after initialization and only if no image
				// list is set yet.
				if (this.IsInitialized)
				{
					if (base.ImageList == null)
					{
						m_shlImageListHelper.SetSystemImageList(this);
					}
				}
				this.EndUpdate();
			}
		}

		/* ---------------------------------------------------------------------------- */
		/// <summary>
		/// 接続線表示可否
		/// </summary>
		[Browsable(false)]
		[DefaultValue(false)]
		public new bool ShowLines
		{
			get { return base.ShowLines; }
			set
			{
				// With system styles on Vista or later, setting lines to true is ignored; in the
				// designer a warning is shown only when the value would change.
				if (UseSystemStyles)
				{
					if (ShellBrowser.IsVistaOrLater)
					{
						if (value)
						{
							if (DesignMode)
							{
								if (base.ShowLines != value)
								{
									MessageBox.Show(Resources.TreeView_ShowLines_Warning);
								}
							}
						}
						return;
					}
				}
				// Lines can be set freely only when system styles are off or the OS is older than
				// Vista.
				base.ShowLines = value;
			}
		}

		/* ---------------------------------------------------------------------------- */
		/// <summary>
		/// Searches from the given position to the root to obtain the node
		/// corresponding to the pointed itemidlist and its nearest parent node.
		/// </summary>
		/// <param name="pItemIdList">absolute itemidlist to find</param>
		/// <param name="pForceExpand">force expantion of the path to the given location</param>
		/// <param name="pNearestParent">same or nearest parent node to the given location</param>
		/// <returns>the node corresponding to the given location, if found</returns>
		protected internal ShellTreeNode FindNode(ItemIdList pItemIdList, bool pForceExpand, ref ShellTreeNode pNearestParent)
		{
			IShellItem item = this.RootNode;
			ShellTreeNode NearestParent = null;
			TreeNode FoundNode = null;

			// Searches each top level root in turn until one contains the target; the loop ends
			// when NextNode is null.
			while (item is ShellTreeNode)
			{
				FoundNode = this.FindNode(item as ShellTreeNode, pItemIdList, pForceExpand, ref NearestParent);
				if (FoundNode == null)
				{
					// Keeps the deepest partial match across all top level roots, compared by
					// idlist length, so a later root with a shallower match does not replace it.
					if (NearestParent != null
						&& (pNearestParent == null || pNearestParent.AbsoluteItemIdList.Count < NearestParent.AbsoluteItemIdList.Count))
					{
						pNearestParent = NearestParent;
					}
					item = (ShellTreeNode)(item as ShellTreeNode).NextNode;
					continue;
				}
				break;
			}

			return FoundNode as ShellTreeNode;
		}

		/* ---------------------------------------------------------------------------- */
		/// <summary>
		/// フォルダ ID リストに基づいたノードを選択する
		/// </summary>
		/// <param name="p_ItemIdList">フォルダ ID リスト</param>
		/// <returns>操作成功ならば true</returns>
		protected bool GotoFolderIdList(ItemIdList p_ItemIdList)
		{
			return this.GotoFolderIdList(p_ItemIdList, GotoFolderIdListAction.Select);
		}

		/* ---------------------------------------------------------------------------- */
		/// <summary>
		/// フォルダ ID リストに基づいたノードを選択する
		/// </summary>
		/// <param name="p_ItemIdList">フォルダ ID リスト</param>
		/// <param name="p_Action">実行する操作</param>
		/// <returns>操作成功ならば true</returns>
		public bool GotoFolderIdList(ItemIdList p_ItemIdList, GotoFolderIdListAction p_Action)
		{
			ShellTreeNode nearest = null;

			if (p_ItemIdList == null)
			{
				throw new ArgumentNullException("p_ItemIdList");
			}
			else if (p_ItemIdList.IsInvalid)
			{
				// An invalid idlist returns false rather than throwing; only null throws.
				return false;
			}

			if (this.RootNode == null)
			{
				return false;
			}

			if (p_Action == GotoFolderIdListAction.Select)
			{
				// Selecting the node that is already selected returns at once, with no wait cursor
				// and no tree search.
				if (this.SelectedNode != null && this.SelectedNode.AbsoluteItemIdList != null)
				{
					if (this.SelectedNode.AbsoluteItemIdList.CompareTo(p_ItemIdList) == 0)
					{
						return true;
					}
				}
			}

			/////////////////////////////////////////////////////////////////

			using (p_Action == GotoFolderIdListAction.Select
				? new SetCursor(System.Windows.Forms.Cursors.WaitCursor)
				: new SetCursor(System.Windows.Forms.Cursors.AppStarting))
			{
				// RootNode is checked again here because it may have changed since the first
				// check.
				if (this.RootNode == null)
				{
					return false;
				}

				// find the node for the itemidlist or the nearest parent node
				ShellTreeNode foundNode = FindNode(p_ItemIdList, (p_Action == GotoFolderIdListAction.Select || p_Action == GotoFolderIdListAction.Edit), ref nearest);

				// couldn't find exact node
				if (foundNode == null)
				{
					if (nearest == null)
					{
						return false;
					}

					// nothing to delete or edit
					if (p_Action == GotoFolderIdListAction.Delete || p_Action == GotoFolderIdListAction.Edit)
					{
						return false;
					}

					// A missing target is refreshed through its nearest existing ancestor, turning
					// the action into a plain Refresh.
					if (p_Action == GotoFolderIdListAction.RefreshParent)
					{
						p_Action = GotoFolderIdListAction.Refresh;
						foundNode = nearest;
					}
					else if (p_Action == GotoFolderIdListAction.Select
						|| (p_Action == GotoFolderIdListAction.Add
							&& (PathCollection.IsDrive(p_ItemIdList.Path) || p_ItemIdList.IsInNetwork)))
					{
						// create the missing nodes down to the given location
						foundNode = nearest;
						// Walks one level deeper per pass, adding the child whose idlist is the
						// first Count+1 parts of the target; e.g. nearest at depth 2 and target at
						// depth 5 adds nodes at depths 3, 4 and 5.
						while (foundNode.AbsoluteItemIdList.Count < p_ItemIdList.Count)
						{
							ShellBrowser browser = new ShellBrowser(m_shellBrowser);
							browser.AbsoluteItemIdList = (ItemIdList)p_ItemIdList.GetPart(0, foundNode.AbsoluteItemIdList.Count + 1);
							foundNode = AddShellItem(nearest, browser);
							// Sorts after every insert so each new node sits in order among its
							// siblings.
							nearest.Sort();
							// If a level cannot be added, the loop ends and the later type check
							// returns false.
							if (foundNode == null)
							{
								break;
							}
							if (p_Action == GotoFolderIdListAction.Select)
							{
								foundNode.m_bAddedByNavigation = true;
							}
							nearest = foundNode;
						}
					}
				}

				if (foundNode == null)
				{
					return false;
				}

				switch (p_Action)
				{
					case GotoFolderIdListAction.Select:
						this.Ⴓ = 0;
						SelectedNode = foundNode;
						if (this.IsInitialized && this.Visible && this.SelectedNode != null)
						{
							this.SelectedNode.EnsureVisible();
						}
						break;

					case GotoFolderIdListAction.Refresh:
						// Passes true when the tree is rooted at a file system folder.
						OnEntireTreeNodesDownloaded(foundNode, (String.IsNullOrEmpty(this.RootedAtFileSystemFolder) == false));
						break;

					case GotoFolderIdListAction.RefreshParent:
						if (foundNode.Parent != null)
						{
							OnEntireTreeNodesDownloaded(foundNode.Parent, false);
						}
						else
						{
							foundNode.SetText();
						}
						break;

					case GotoFolderIdListAction.Delete:
						// Removing the selected node moves the selection to its parent, which may
						// be null for a top level node.
						if (foundNode.IsSelected)
						{
							this.Ⴓ = 0;
							nearest = foundNode.Parent;
							// The remove runs between AddRecursiveCall and RemoveRecursiveCall on the
							// connector whenever it is set.
							if (this.m_shellControlConnector != null)
							{
								this.m_shellControlConnector.AddRecursiveCall();
							}
							// delete item from view
							foundNode.Remove();

							if (this.m_shellControlConnector != null)
							{
								this.m_shellControlConnector.RemoveRecursiveCall();
							}
							SelectedNode = nearest;
						}
						else
						{
							foundNode.Remove();
						}
						break;

					case GotoFolderIdListAction.Edit:
						// select item and enter edit mode
						this.Ⴓ = 0;
						// The found node is selected first so the label editor opens on it.
						SelectedNode = (ShellTreeNode)foundNode;
						SelectedNode.BeginEdit();
						break;

					default:
						break;
				}
			}

			return true;
		}
		#endregion
		#region Iterators
		/* ---------------------------------------------------------------------------- */
		/// <summary>
		/// Iterate all top level nodes.
		/// </summary>
		/// <param name="p_Action"></param>
		/// <param name="p_State"></param>
		private void IterateRoots(IterateRootsDelegate p_Action, object p_State)
		{
			TreeNode node = this.RootNode;

			while (node != null)
			{
				p_Action(node as ShellTreeNode, p_State);
				node = ((ShellTreeNode)node).NextNode as ShellTreeNode;
			}
		}
		#endregion
		/* ---------------------------------------------------------------------------- */
		/// <summary>
		/// Invoke the label editor on the selected ShellTreeNode.
		/// </summary>
		internal void OnBeginEdit(object sender, EventArgs e)
		{
			// The context menu's node is edited when set; otherwise the selected node is edited, and with neither
			// nothing happens.
			if (this.m_settings.ContextMenuNode != null)
			{
				this.m_settings.ContextMenuNode.BeginEdit();
			}
			else if (this.SelectedNode != null)
			{
				this.SelectedNode.BeginEdit();
			}
		}

		/* ---------------------------------------------------------------------------- */
		/// <summary>
		/// Display context menu for the PIDL
		/// </summary>
		/// <param name="p">location to show context menu</param>
		/// <returns>the file system path of the item if sucessful, or null on failure</returns>
		public string DisplayContextMenu(Point p)
		{
			string retval = this.ShowContextMenuForNode(this.SelectedNode, p);
			return retval;
		}
	}
}
