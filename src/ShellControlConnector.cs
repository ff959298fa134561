/*
 * Keeps a set of registered shell controls in step by forwarding refresh requests, folder changes
 * and selected-file changes to every registered control except the one that reported them. A
 * shared ConnectorState holds the enabled flag, the shared selection list, the back/forward
 * history and a recursion counter. While a folder or file change is being forwarded, the counter
 * is above zero, so notifications that controls send back during that pass are dropped instead of
 * bouncing around again. Each folder change reported through PathChanged also moves the history,
 * and MoveInHistory replays a stored folder to all controls without adding a new entry.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;

namespace RenneBex {
    [Description("This component is able to synchronize several of the visual shell components ShellTreeView, ShellListView and ThumbnailImage. Just drop a ShellControlConnector component to this form and assign the ShellControlConnector property of all shell components to the ShellControlConnector component. You can refresh all connected shell controls by using the FullRefresh() method. If you want to use CheckBoxes in a ShellTreeView or ShellListView, that must be connected to a ShellControlConnector. The ShellControlConnector will synchronize the selected files and folder in the different shell controls.")]
    [ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexControlConnector16.gif")]
    public class ShellControlConnector : System.ComponentModel.Component 
    {
        // Save shell controls that are connected to this controller.
        private System.Collections.Generic.List<IShellControl> m_ShellControls;

        /// <summary>
        /// Starts as true; it is only stored and exposed through ShowParentfolderItem.
        /// </summary>
        private bool m_ShowParentfolderItem;

        /// <summary>
        /// When true, OnPathChanged first asks the first registered ShellTreeView whether the new
        /// path lies under its root, and forwards nothing if it does not.
        /// </summary>
        private bool m_ConsiderRootedAtProperty;

        /// <summary>
        /// Created first in the constructor, because Enabled, SelectionList and the history members
        /// all read through it.
        /// </summary>
        private ConnectorState CacheLocked;

        /// <summary>
        /// The connector's state: enabled flag, selection list, history and the recursion counter.
        /// </summary>
        private sealed class ConnectorState
        {
            /// <summary>
            /// When false, Refresh, PathChanged and SelectedFileChanged return at once.
            /// </summary>
            public bool Enabled;
            public EventHandler FolderChanged;
            public PathSelectionList PathSelector;
            /// <summary>
            /// Number of forwarding passes now running; any value above zero makes incoming
            /// notifications be ignored.
            /// </summary>
            public int RecursiveCall;
            /// <summary>
            /// Visited folders in order of visit, indexed by m_HistoryCursor.
            /// </summary>
            public System.Collections.Generic.List<ShellItem> _History;
        }

        /// <summary>
        /// -1 means the history is empty; otherwise it is the index of the current folder in
        /// _History.
        /// </summary>
        private int m_HistoryCursor;
        /// <summary>
        /// Trimming runs before the new item is added, so the list can hold one more entry than
        /// this. With a limit of 100 and 101 entries, one entry is dropped from the front and one
        /// is appended, leaving 101.
        /// </summary>
        private int m_HistoryMaximumEntries;

        /// <summary>
        /// Backing delegate for the FileChanged event; it is raised by OnFileChanged.
        /// </summary>
        private EventHandler m_FileChanged;

        public ShellControlConnector() {
            // Must come before any access to Enabled, SelectionList or the history.
            CacheLocked = new ConnectorState();
            m_ShellControls = new System.Collections.Generic.List<IShellControl>();
            CacheLocked.Enabled = true; 
            m_ShowParentfolderItem = true;
            CacheLocked.PathSelector = new PathSelectionList();
            CacheLocked._History = new System.Collections.Generic.List<ShellItem>();
            m_HistoryCursor = -1;
            m_HistoryMaximumEntries = 100;
            // Register the Event to do the refresh for all connected controls if 
            // CheckBoxChanged triggered.
            this.SelectionList.SelectionChanged += new System.EventHandler(this.HandleSelectionChanged);
            // Both selection events lead to the same checkbox-level refresh.
            this.SelectionList.Change        += new System.EventHandler(this.HandleSelectionChanged);
        }

        /// <summary>
        /// The sender is null here, so no control is skipped; the refresh is still dropped while
        /// disabled or during a forwarding pass.
        /// </summary>
        private void HandleSelectionChanged(object sender, EventArgs e) {
            Refresh(RefreshLevel.Checkboxes);
        }

        /// <summary>
        /// Must be paired with RemoveRecursiveCall; the callers in this class do so in a finally
        /// block, so an exception cannot leave forwarding blocked.
        /// </summary>
        internal void AddRecursiveCall() {
            this.CacheLocked.RecursiveCall++;
        }

        internal void RemoveRecursiveCall() {
            this.CacheLocked.RecursiveCall--;
        }



        private bool RecursiveCallHappended() {
            return (this.CacheLocked.RecursiveCall > 0);
        }

        /// <summary>
        /// Called by PathChanged after the new folder has been forwarded to the other controls.
        /// </summary>
        protected virtual void OnFolderChanged()  {
            if (this.CacheLocked.FolderChanged != null)
                this.CacheLocked.FolderChanged(this, new EventArgs());
        }

        protected virtual void OnFileChanged()  {
            if (this.m_FileChanged != null)
                this.m_FileChanged(this, new EventArgs());
        }

        // Add a shell control element (ShellTreeView or ShellListView) to the collection of shell controls
        public virtual void RegisterShellControl(IShellControl aControl) {
            // Duplicates are ignored, so a control gets each notification once. Removing a control
            // that is not registered does nothing.
            if (!m_ShellControls.Contains(aControl))
                m_ShellControls.Add(aControl);
        }

        // Remove a shell control element (ShellTreeView or ShellListView) from the collection of shell controls
        public virtual void DeregisterShellControl(IShellControl aControl) {
            m_ShellControls.Remove(aControl);
        }

        // By calling SmartRefreshControls we want to have a smart refresh in all connected controls.
        public virtual void SmartRefreshControls(IShellControl p_CallingControl)  {
            System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.SmartRefreshControls: {0}", p_CallingControl), "ShellControlConnector");
            // Unlike Refresh, this checks neither Enabled nor the recursion counter.
            foreach(IShellControl control in m_ShellControls) {
                System.Diagnostics.Debug.WriteLine("".PadRight(4) + string.Format("Target control: {0}", control as IShellControl), "ShellControlConnector");
                if (control == p_CallingControl)
                    System.Diagnostics.Debug.WriteLine("".PadRight(4) + string.Format("Target is same as calling, skipped."), "ShellControlConnector");
                else
                    (control as IShellControl).SmartRefresh();
            }
        }

        // Refresh with check, if process is enabled and if already a recursion happended.
        // pLevel defines whether Full or SmartRefresh should be used.
        public virtual void Refresh(IShellControl pSenderControl, RefreshLevel pLevel, ItemIdList pItemIdList) {
            System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.Refresh: {0}, {1}", pSenderControl, pLevel), "ShellControlConnector");
            // Dropping the call during a forwarding pass keeps a control that refreshes in
            // reaction from setting off a new round.
            if (!Enabled || RecursiveCallHappended())
                return;

            foreach(IShellControl ctrl in m_ShellControls) {
                System.Diagnostics.Debug.WriteLine("".PadRight(4) + string.Format("Target control: {0}", ctrl), "ShellControlConnector");
                // A null sender matches no control, so every registered control is refreshed.
                if (ctrl == pSenderControl)
                    System.Diagnostics.Debug.WriteLine("".PadRight(4) + string.Format("Target is same as calling, skipped."), "ShellControlConnector");
                else
                    (ctrl as IShellControl).Refresh(pLevel, pItemIdList);
            }
        }

        /// <summary>
        /// Passes a null sender and no item, so all controls get the given level.
        /// </summary>
        public void Refresh(RefreshLevel pLevel) {
            Refresh(null, pLevel, null);
        }
   
        // This method performs the refresh for all connected controls. The calling control we ignore. The calling control is also the
        // sender of the RefreshRequested event. Usually we do not want to refresh it, because this is the one that initiated the event.
        public virtual void FullRefreshControls(IShellControl p_CallingControl)  {
            System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.FullRefreshControls: {0}", p_CallingControl), "ShellControlConnector");
            // The caller is skipped because it started the request.
            Refresh(p_CallingControl, RefreshLevel.Full, null);
        }

        [Description("This public method is used by the connected controls for synchronization. Usually this method should not be called by the user directly.")]
        public virtual void PathChanged(IShellControl p_Sender, ItemIdList p_ItemIdList)  {
            System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.PathChanged: {0}, {1}", p_Sender, p_ItemIdList), "ShellControlConnector");
            // A disabled connector or a call from inside a forwarding pass neither changes the
            // history nor notifies anyone.
            if ((!Enabled) || RecursiveCallHappended())
                return;
            
            ShellItem newItem = new ShellItem(p_ItemIdList);
            ShellItem currentItem = null;
            // With a cursor of -1 there is no current item to compare against.
            if (m_HistoryCursor >= 0)
                currentItem = this.CacheLocked._History[m_HistoryCursor];

            // Only a valid item that differs from the current one is recorded, so reporting the
            // same folder twice makes no duplicate entry. The controls are notified either way.
            if ((newItem.PIDL != null) && !newItem.PIDL.IsInvalid && (newItem.CompareTo(currentItem) != 0)) {
                if (this.CacheLocked._History.Count > 0) {
                    // Entries ahead of the cursor are dropped, like a browser's forward list. With
                    // [A,B,C] and a cursor of 1, moving to D removes C and gives [A,B,D] with a
                    // cursor of 2.
                    this.CacheLocked._History.RemoveRange(m_HistoryCursor + 1, this.CacheLocked._History.Count - (m_HistoryCursor + 1));
                }
                if (this.CacheLocked._History.Count > m_HistoryMaximumEntries) {
                    int delta = this.CacheLocked._History.Count - m_HistoryMaximumEntries;
                    this.CacheLocked._History.RemoveRange(0, delta);
                    // Keeps the cursor on the same item after entries are removed from the front.
                    m_HistoryCursor -= delta;
                }
                this.CacheLocked._History.Add(newItem);
                m_HistoryCursor++;
            }

            // Runs whether or not the item was added to the history.
            OnPathChanged(p_Sender, p_ItemIdList);
            OnFolderChanged();
        }

        /// <summary>
        /// The attribute marks the property obsolete, but OnPathChanged still reads the field it
        /// sets.
        /// </summary>
        [Obsolete("Not supported anymore, handled in the ShellTree")]
        [DefaultValue(false), Category("ShellBrowser"),
        Description("Suppress informing connected controls on paths outside ShellTreeView.RootedAt/RootedAtFileSystemFolder")]
        public bool ConsiderRootedAtProperty {
            get { return m_ConsiderRootedAtProperty; }
            set { m_ConsiderRootedAtProperty = value; }
        }

        /// <summary>
        /// Decides whether a tree rooted at a special folder would show the given item. A Desktop
        /// root shows everything. File-system, unknown or invalid items are shown under Drives, and
        /// under Network only when they are in the network. Any other special item is shown under
        /// the same folder, or under Drives unless it is one of the listed non-drive folders.
        /// </summary>
        internal static bool WillPathBeShown(ShellFolder rootFolder, ItemIdList sharedPathItem) {
            if (sharedPathItem == null)
                return false;
            
            if (rootFolder == ShellFolder.Desktop)
                return true;

            ShellFolder sharedPathItemSpecialFolder = sharedPathItem.SpecialFolder;
            if ((sharedPathItemSpecialFolder == ShellFolder.Unknown)
                || (sharedPathItemSpecialFolder == ShellFolder.FileSystemFolder)
                || (sharedPathItemSpecialFolder == ShellFolder.Invalid)) {
                if (rootFolder == ShellFolder.Drives)
                    return true;
                if ((rootFolder == ShellFolder.Network) && sharedPathItem.IsInNetwork)
                    return true;
            } else {
                if (rootFolder == sharedPathItemSpecialFolder)
                    return true;

                if (rootFolder == ShellFolder.Drives) {
                    switch (sharedPathItemSpecialFolder) {
                    case ShellFolder.Desktop:
                    case ShellFolder.Internet:
                    case ShellFolder.Network:
                    case ShellFolder.Connections:
                    case ShellFolder.ComputersNearMe:
                        return false;
                    default:
                        return true;
                    }
                }
            }

            // Last resort: the root is turned into a file-system path. A root with no such path
            // counts as not shown.
            using (ShellBrowser aBrowser = new ShellBrowser(rootFolder)) {
                string sharedPath = aBrowser.Folder as string;
                if (string.IsNullOrEmpty(sharedPath))
                    return false;
                
                return WillPathBeShown(sharedPath, sharedPathItem);
            }
        }

        /// <summary>
        /// True when the item's path equals the root path or lies below it. An item with no path,
        /// or the Desktop item, is never counted as shown.
        /// </summary>
        internal static bool WillPathBeShown(string sharedPathString, ItemIdList itemIdList) {
            string itemPath = itemIdList.Path;
            if (string.IsNullOrEmpty(itemPath))
                return false;

            if (itemIdList.SpecialFolder == ShellFolder.Desktop)
                return false;
            
            if (PathCollection.SamePath(sharedPathString, itemPath))
                return true;

            return PathCollection.IsSubPathOf(sharedPathString, itemPath);
        }

        private void OnPathChanged(IShellControl p_Sender, ItemIdList p_ItemIdList) {
            System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.OnPathChanged: {0}, {1}", p_Sender, p_ItemIdList), "ShellControlConnector");
            
            // Raised before any control is told, so PathChanged or SelectedFileChanged calls that
            // controls make while reacting are ignored until the finally block lowers the counter.
            AddRecursiveCall();
            
            try {
                if (this.m_ConsiderRootedAtProperty) {
                    foreach (IShellControl aControl in this.m_ShellControls) {
						ShellTreeView aTreeView = aControl as ShellTreeView;
                        // Only the first ShellTreeView is consulted; the break after it ends the
                        // search.
                        if ((object)aTreeView == null)
                            continue;
                        bool willBeShown;
                        if (aTreeView.IsRootedAtSpecialFolder())
                            willBeShown = WillPathBeShown(aTreeView.RootedAt, p_ItemIdList);
                        else
                            willBeShown = WillPathBeShown(aTreeView.RootedAtFileSystemFolder, p_ItemIdList);
                        // Leaving here skips forwarding to every control. The finally block still
                        // restores the counter.
                        if (!willBeShown)
                            return;
                        break;
                    }
                }
                //set to all controls except the sender
                foreach (IShellControl aControl in m_ShellControls) {
					System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.OnPathChanged: {0}", aControl as IShellControl), "ShellControlConnector");
                    // A null sender, as passed by MoveInHistory, matches nothing, so every control
                    // receives the folder.
                    if (aControl.Equals(p_Sender))
                        System.Diagnostics.Debug.WriteLine("".PadRight(4) + string.Format("OnPathChanged Target is same as calling, skipped."), "ShellControlConnector");
                    else
                        aControl.FolderChanged(p_ItemIdList);
				}
			} finally {
				RemoveRecursiveCall();
			}
		}

		[Description("This property contains the index of the current item in the history list"),Browsable(false)]
		public int HistoryCursor {
			get {
				return m_HistoryCursor;
			}
		}

		/// <summary>
		/// Clamps the target index to the history. With 5 entries and a cursor of 3, a delta of +4
		/// gives 4 and a delta of -10 gives 0. The history itself is not changed, FolderChanged is
		/// not raised and Enabled is not checked. Because the recursion counter is up during
		/// forwarding, controls reporting the new folder back do not add it to the history.
		/// </summary>
		public void MoveInHistory(int delta) {
            System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.MoveInHistory: {0}", delta), "ShellControlConnector");
            if (m_HistoryCursor == -1 || delta == 0)
                return;

            if (m_HistoryCursor + delta >= CacheLocked._History.Count) {
                m_HistoryCursor = CacheLocked._History.Count - 1;
            }
            else if (m_HistoryCursor + delta >= 0) {
                m_HistoryCursor += delta;
            }
            else {
                m_HistoryCursor = 0;
            }

            OnPathChanged(null, CacheLocked._History[m_HistoryCursor].PIDL); 
		}

		/// <summary>
		/// Uses the same bounds as MoveInHistory but does not clamp. It is true only when cursor
		/// plus delta falls within 0 to Count-1.
		/// </summary>
		public bool IsMovePossible(int delta) {
            System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.IsMovePossible"), "ShellControlConnector");
            if (m_HistoryCursor == -1 || delta == 0)
                return false;
			
            if (m_HistoryCursor + delta >= CacheLocked._History.Count) {
                return false;
			}
			
            return m_HistoryCursor + delta >= 0;
		}

		/// <summary>
		/// An index outside the list returns null instead of throwing.
		/// </summary>
		public ShellItem GetHistoryElement(int p_Index) {
            System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.GetHistoryElement: {0}", p_Index), "ShellControlConnector");
			if ((p_Index >= CacheLocked._History.Count) || (p_Index < 0)) {
				return null;
			}
			return (CacheLocked._History as System.Collections.Generic.List<ShellItem>)[p_Index] as ShellItem;
		}

		[Browsable(false),Description("The count of the items available in the history. This property is useful to call e.g. MoveInHistory")]
		public int HistoryCount {
			get { 
				return CacheLocked._History.Count;
			}
		}

        public System.Collections.Generic.IEnumerable<ShellItem> GetHistoryEnumerable() {
            System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.GetHistoryEnumerable: {0}", this.CacheLocked._History.Count), "ShellControlConnector");
            // Returns the history list object itself, not a copy, so later navigation changes what
            // it yields.
            return (this.CacheLocked._History as System.Collections.Generic.List<ShellItem>);
        }
        
        public string GetCaptionForHistoryElement(int p_Index) {
			System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.GetCaptionForHistoryElement: {0}", p_Index), "ShellControlConnector");
			// Returns null for an index outside the history, the same as GetHistoryElement.
			ShellItem aItem = GetHistoryElement(p_Index);
			
			if (null == aItem) {
				return null;
			}
			
			return aItem.Caption;
		}

        [Description("This public method is used by the connected controls for synchronization. Usually this method should not be called by the user directly.")]
        public virtual void SelectedFileChanged(IShellControl p_Sender, ItemIdList p_ItemIdList) {
            System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.SelectedFileChanged: {0}, {1}", p_Sender, p_ItemIdList), "ShellControlConnector");
            // Same guard as PathChanged, so a control that changes its own selection in reaction
            // does not start a new round.
            if (!Enabled || RecursiveCallHappended())
                return;
            AddRecursiveCall();
            try {
                foreach (IShellControl  sc in m_ShellControls) {
                    System.Diagnostics.Debug.WriteLine(string.Format("ShellControlConnector.SelectedFileChanged: {0}", sc as IShellControl), "ShellControlConnector");
                    if (((IShellControl)sc).Equals(p_Sender))
                        System.Diagnostics.Debug.WriteLine("".PadRight(4) + string.Format("SelectedFileChanged Target is same as calling, skipped."), "ShellControlConnector");
                    else
                        (sc as IShellControl).SelectedFileChange(p_ItemIdList);
                }
            } finally {
                RemoveRecursiveCall();
            }

            // Raised after the counter has been restored, and only when forwarding was not skipped
            // by the guard.
            OnFileChanged();
        }

        [Category("ShellBrowser"),Browsable(true),Description("The current version of the ShellBrowser."), EditorBrowsable(EditorBrowsableState.Always)]
        public string Version {
            get {
                // Reports the version of the assembly that contains this class.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        [Category("ShellBrowser")]
        public bool Enabled {
			get {
                return CacheLocked.Enabled; 
			}
			set {
                CacheLocked.Enabled = value;
			}
		}

        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowParentfolderItem {
            get {
                return m_ShowParentfolderItem;
            }
            set {
                m_ShowParentfolderItem = value;
            }
        }
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PathSelectionList SelectionList {
            get {
                return CacheLocked.PathSelector;
            }
        }

        [Category("ShellBrowser"), Description("EventHandler for the FolderChanged event, which is triggered when the path has changed in one of the connected controls.")]
		public event System.EventHandler FolderChanged {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
                // The handlers are stored in CacheLocked, where OnFolderChanged reads them.
                // Synchronized makes the add and remove accessors lock on this instance.
                CacheLocked.FolderChanged = (EventHandler)Delegate.Combine(CacheLocked.FolderChanged, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
                CacheLocked.FolderChanged = (EventHandler)Delegate.Remove(CacheLocked.FolderChanged, value);
			}
        }

        [Category("ShellBrowser"), Description("EventHandler for the FolderChanged event, which is triggered when the selected files has changed in one of the connected controls.")]
		public event System.EventHandler FileChanged {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
                m_FileChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
                m_FileChanged -= value;
			}
		}
	}
}
