using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using RenneBex.Com;
using System.ComponentModel;
using System.Reflection;
using Microsoft.Win32;
using RenneBex.IO;

namespace RenneBex {
	#region ShellTreeView

	/// <summary> ShellTreeView, a TreeView-Control representing the windows filesystem and lots more </summary>
	public partial class ShellTreeView : TreeView, IShellControl, ISupportInitializeNotification, IComparer {

		internal protected void OnCheckStateChanged(ShellTreeNode node, CheckState oldCheckState) {
			// The event args object is only created when someone is subscribed.
			if (m_settings.CheckStateChanged != null) {
				NodeCheckStateChangedEventArgs eargs = new NodeCheckStateChangedEventArgs(node, oldCheckState);
				m_settings.CheckStateChanged(this, eargs);
			}
		}

		/// <summary> Hides the selection when the control loses the focus. </summary>
		[DefaultValue(false)]
		public new bool HideSelection {
			get { return base.HideSelection; }
			set { base.HideSelection = value; }
		}

		/// <summary> If set to true, hidden elements will be shown too. </summary>
		[DefaultValue(true), Category("Appearance"), Description("Is set to 'true', hidden elements will be shown too")]
		public bool ShowHidden {
			// The tree is refilled and reinitialised only when the value actually changes, so
			// setting the current value again costs nothing. The other appearance setters below
			// follow the same pattern.
			get { return m_showHidden; }
			set {
				if (m_showHidden != value) {
					m_showHidden = value;
					FullRefresh();
					FireShellChangeNotify();
				}
			}
		}

		/// <summary> If set to false, the Network Neighbourhood will be hidden. </summary>
		[DefaultValue(true), Category("Appearance"), Description("If set to 'false', the Network Neighbourhood will be hidden")]
		public bool ShowNetHood {
			get { return m_showNetHood; }
			set {
				if (m_showNetHood != value) {
					m_showNetHood = value;
					FullRefresh();
					FireShellChangeNotify();
				}
			}
		}


		/// <summary> If set to false, no overlay icons will be shown, which improves the performance of the control. </summary>
		[DefaultValue(false), Category("Appearance"), Description("If set to 'false', no overlay icons will be show, which improves the performance of the control")]
		public bool ShowOverlayIcons {
			get { return m_showOverlayIcons; }
			set {
				if (m_showOverlayIcons != value) {
					m_showOverlayIcons = value;
					FullRefresh();
					FireShellChangeNotify();
				}
			}
		}


		/// <summary> If set to true, the Windows Explorer context menu will be shown, if the user right-clicks. </summary>
		[DefaultValue(true), Category("Appearance"), Description("If set to true, the Windows Explorer context menu will be shown, if the user right-clicks")]
		public bool ShowContextMenu {
			// This only reinitialises, because showing the context menu does not change which
			// items are in the tree, so no FullRefresh is needed.
			get { return m_settings.ShowContextMenu; }
			set {
				if (m_settings.ShowContextMenu != value) {
					m_settings.ShowContextMenu = value;
					FireShellChangeNotify();
				}
			}
		}


		/// <summary> If set to true the control will not fill automatically after it was created. The FullRefresh method must be called explicitly. Since filling shell control with the appropriate items is a costly operation, this property can be useful to prevent unneccessary refreshes of the control. </summary>
		[DefaultValue(false), Category("ShellBrowser"), Description("If set to true, the control will not fill automatically after it was created. The FullRefresh method must be called explicitly. Since filling shell control with the appropriate items is a costly operation, this property can be useful to prevent unneccessary refreshes of the control")]
		public bool NoFillOnStartup {
			// Setting this has no effect by itself; it neither fills nor clears the tree.
			get { return m_noFillOnStartup; }
			set { m_noFillOnStartup = value; }
		}

		/// <summary> If set to true, the recycly bin will be visible, otherwise hidden. </summary>
		[DefaultValue(true), Category("Appearance"), Description("If set to true, the recycly bin will be visible, otherwise hidden")]
		public bool ShowRecycleBin {
			get { return m_settings.ShowRecycleBin; }
			set {
				if (m_settings.ShowRecycleBin != value) {
					m_settings.ShowRecycleBin = value;
					FullRefresh();
					FireShellChangeNotify();
				}
			}
		}

		/// <summary> If set to true, messages boxes will be shown to the user for errors that occured. </summary>
		[DefaultValue(false), Category("Appearance"), Description("If set to true, messages boxes will be shown to the user for errors that occured.")]
		public bool ShowErrorMessages {
			// The error-message setting lives on another object, so this property only forwards it
			// and reinitialises.
			get { return m_shellBrowser.ShowErrorMessages; }
			set {
				if (m_shellBrowser.ShowErrorMessages != value) {
					m_shellBrowser.ShowErrorMessages = value;
					FireShellChangeNotify();
				}
			}
		}

		/// <summary> If set to true, files will be shown in the control. </summary>
		[DefaultValue(false), Category("Appearance"), Description("If set to true, files will be shown in the control")]
		public bool ShowFiles {
			get { return m_showFiles; }
			set {
				if (m_showFiles != value) {
					// The change-notification filter follows ShowFiles, so file create, delete and
					// rename events are received only while files are listed. The filter is
					// updated before the flag changes and before the tree is refilled.
					if (value)
						m_shellChangeNotifier.EventFilter |= NotificationEvents.FileDelete |
							NotificationEvents.FileCreate | NotificationEvents.FileRename;
					else {
						m_shellChangeNotifier.EventFilter &= ~NotificationEvents.FileDelete;
						m_shellChangeNotifier.EventFilter &= ~NotificationEvents.FileCreate;
						m_shellChangeNotifier.EventFilter &= ~NotificationEvents.FileRename;
					}
					m_showFiles = value;
					FullRefresh();
					FireShellChangeNotify();
				}
			}
		}

		/// <summary> Background color of the control </summary>
		public override Color BackColor {
			get { return base.BackColor; }
			set {
				base.BackColor = value;

				// Only when rows are not fully selected and the OS is older than Vista is the new
				// color packed into the mask as 0x00BBGGRR, red in the low byte. For example,
				// R=0x10, G=0x20, B=0x30 gives 0x302010.
				if (!FullRowSelect && !ShellBrowser.IsVistaOrLater)
					m_shlImageListHelper.BackgroundColor = value.R + (value.G << 8) + (value.B << 16);
			}
		}

		/// <summary> If set, compressed files an folders will be shown in that particular color, show normally otherwise (if null) </summary>
		[DefaultValue(null), Category("Appearance"), Description("If set, compressed files an folders will be shown in that particular color, show normally otherwise (if null).")]
		public Color ShowColorCompressed {
			get { return m_showColorCompressed; }
			set {
				// Color is a struct, so Equals compares by value, and Color.Empty stands for "no
				// special color".
				if (!m_showColorCompressed.Equals(value)) {
					m_showColorCompressed = value;
					FullRefresh();
					FireShellChangeNotify();
				}
			}
		}

		/// <summary> If set, encrypted files an folders will be shown in that particular color, show normally otherwise (if null) </summary>
		[DefaultValue(null), Category("Appearance"), Description("If set, encrypted files an folders will be shown in that particular color, show normally otherwise (if null).")]
		public Color ShowColorEncrypted {
			get { return m_showColorEncrypted; }
			set {
				if (!m_showColorEncrypted.Equals(value)) {
					m_showColorEncrypted = value;
					FullRefresh();
					FireShellChangeNotify();
				}
			}
		}

		/// <summary> Indicates whether lines are displayed between root nodes. </summary>
		[DefaultValue(false), Category("Behavior"), Description("Indicates whether lines are displayed between root nodes.")]
		public new bool ShowRootLines {
			get { return base.ShowRootLines; }
			set { base.ShowRootLines = value; }
		}

		/// <summary> Not yet Documented </summary>
		internal bool Data {
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			get { return m_ignoreFolderChanges; }
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			set { m_ignoreFolderChanges = value; }
		}

		/// <summary> Not yet Documented </summary>
		private static void Refresh(ShellTreeNode node, object param) {
			#region Preconditions
			// Only nodes whose ImageIndex is still -2 are updated; any other node returns at once.
			if (node.ImageIndex != -2)
				return;
			#endregion

			node.SetDisabledState();
		}

		/// <summary> Not yet Documented </summary>
		private static void RefreshCheckState(ShellTreeNode node, object param) {
			// The check state is recomputed from this node downward through its descendants.
			node.RefreshCheckState(ShellTreeNode.RefreshDirection.DESCEND);
		}

		/// <summary> Not yet Documented </summary>
		private delegate void IterateRootsDelegate(ShellTreeNode lRoot, object lParam);

		#region FillChildren


		/// <summary> Not yet Documented </summary>
		private delegate void SetHasChildrenFlag(ShellTreeNode pNode, bool pHasChildren);
		/// <summary> Not yet Documented </summary>
		private void FillChildren(ShellTreeNode node, object param) {
			#region Preconditions
			// A node that already has children is left alone, so running this over the roots never
			// fills a node a second time.
			if (node.HasChildren)
				return;
			#endregion

			AddInBackGrnd(node, true);
		}

		/// <summary>
		/// Carries the arguments of a SetHasChildren call as fields so the call can run later
		/// through a parameterless Invoke.
		/// </summary>
		private sealed class SetHasChildrenInvoker {
			public ShellTreeView treeView;
			public ShellTreeNode pNode;
			public bool pHasChildren;
			public SetHasChildrenInvoker() {
			}
			public void Invoke() { treeView.AddInBackGrnd(pNode, pHasChildren); }
		}

		#endregion

		/// <summary> Not yet Documented </summary>
		public enum GotoFolderIdListAction {
			/// <summary>
			/// Select is pinned to 0 and the later members number upward from it, so reordering
			/// them changes their values.
			/// </summary>
			Select = 0,
			Refresh,
			RefreshParent,
			Delete,
			Add,
			Edit,
		}
	}
	#endregion

	#region class UpdateFolderEventArgs

	/// <summary> EventArgs sent to the update event. </summary>
	public class UpdateFolderEventArgs : EventArgs {

		private object sender_;
		private ShellTreeNode node_;

		/// <summary> Ctor. </summary>
		public UpdateFolderEventArgs(object p_Sender, ShellTreeNode p_Node) {
			this.sender_ = p_Sender;
			this.node_ = p_Node;
		}

		/// <summary> The currently worked on shell control </summary>
		public object Sender {
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			get { return sender_; }
		}
		/// <summary> The treenode to be updated </summary>
		public ShellTreeNode Node {
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			get { return node_; }
		}
	}
	#endregion

	#region class AddTreeNodeEventArgs

	/// <summary> EventArgs sent to the add item event. </summary>
	public class AddTreeNodeEventArgs : EventArgs {

		private ShellTreeNode node_;
		private bool canAdd_;

		/// <summary> Ctor. </summary>
		public AddTreeNodeEventArgs(ShellTreeNode aNode) {
			node_ = aNode;
			// Items are added unless a handler sets CanAdd to false.
			this.canAdd_ = true;
		}
		/// <summary> The node to be added to the listview </summary>
		public ShellTreeNode Node {
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			get { return node_; }
		}

		/// <summary> Set to false to prevent the item from being added to the control </summary>
		[DefaultValue(true)]
		public bool CanAdd {
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			get { return canAdd_; }
			set {
				this.canAdd_ = value;
			}
		}

		/// <summary> The item's full path </summary>
		public string FullPath {
			[System.Diagnostics.DebuggerStepThrough]
			[System.Reflection.Obfuscation(Exclude = false, Feature = "renaming")]
			get { return node_.FullPath; }
		}
	}

	#endregion

	#region class NodeCheckStateChangedEventArgs

	/// <summary> EventArgs sent to the CheckStateChanged event. </summary>
	public class NodeCheckStateChangedEventArgs : ItemCheckStateChangedEventArgs<ShellTreeNode> {
		/// <summary> Ctor. </summary>
		public NodeCheckStateChangedEventArgs(ShellTreeNode node, CheckState oldCheckState)
			: base(node, oldCheckState) { }
	}

	#endregion

	/// <summary>
	/// A node type that can be told apart by its type from real shell nodes.
	/// </summary>
	class DummyHasChildrenTreeNode : TreeNode { }
}
