using System;
using System.IO;
using System.Security;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Reflection;

using RenneBex;
using RenneBex.IO;

namespace RenneBex
{
	/// <summary>
	/// RenneBex Library main control. This control allows to navigate the local filesystem, complete with Special Folders and Remote Shares.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
	[Description("The ShellComboBox is a simple component that allows to display folders and drives in a combo box with its associated icons. It is perfectly analogous to the windows explorer file selection dropdown list and provides an editable field as well.")]
	[ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexCustomCombo16.gif")]
	public class ShellComboBox : RenneBex.CustomFolderComboBox, IShellControl
	{
		private ChangingFolderEventHandler m_ChangingFolder = new ChangingFolderEventHandler();

		/// <summary>
		/// Holds the folder currently shown and the flags used while it changes.
		/// </summary>
		private sealed class ChangingFolderEventHandler
		{
			public bool AllowOverlayTextBoxSelection;
			public ItemIdList FolderIdList;
			public bool IsChanging;
		}

		private bool m_NoFillOnStartup;

		/// <summary>
		/// Flags to specify the filter items to show in the ShellCombo.
		/// </summary>
		[FlagsAttribute]
		protected enum ListKind
		{
			/// <summary>
			/// Show only folder items.
			/// </summary>
		    FolderItems = 1,

			/// <summary>
			/// Show only special items.
			/// </summary>
		    SpecialItems = 2, 

			/// <summary>
			/// Show only files.
			/// </summary>
		    FileItems = 4, 

			/// <summary>
			/// Show all items.
			/// </summary>
		    AllItems = 7
		} // protected enum ListKind

		private bool m_DropDownWidthAutoAdjust = true;

		/// <summary>
		/// Gets or sets whether the drop-down width of the ShellCombo is automatically
		/// adjusted to the width of its longest item.
		/// </summary>
		[DefaultValue(true)]
		protected bool DropDownWidthAutoAdjust
		{
			get { return m_DropDownWidthAutoAdjust; }
			set { m_DropDownWidthAutoAdjust = value; }
		} // protected bool DropDownWidthAutoAdjust

		/// <summary>
		/// Contains the assembly version of the ShellBrowser.
		/// </summary>
		[Category("ShellBrowser")]
		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true)]
		[Description("The current version of the ShellBrowser.")]
		public string Version
		{
			get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		} // public string Version

		/// <summary>
		/// Provides a reference to the object collection for the ShellComboBox.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new ComboBox.ObjectCollection Items
		{
			get { return base.Items; }
		} // public new ComboBox.ObjectCollection Items

		private bool m_ShowDrives = true;

		/// <summary>
		/// Get/set the visibility of Drive Items in the combo box.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue(true)]
		[Description("If set to true, the ShellComboBox includes the Drives installed in the System.")]
		public bool ShowDrives
		{
			get { return m_ShowDrives; }
			set
			{
				if (value != m_ShowDrives)
				{
					m_ShowDrives = value;
					OnShowOptionChanged(this, true);
				} // if
			} // set
		} // public bool ShowDrives

		private bool m_ShowDesktopContent = true;

		/// <summary>
		/// Get/set the visibility of the children of the Desktop item.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue(true)]
		[Description("If set to true, the ShellComboBox includes the first level of content of the Desktop folder.")]
		public bool ShowDesktopContent
		{
			get { return m_ShowDesktopContent; }
			set
			{
				if(value != m_ShowDesktopContent)
				{
					m_ShowDesktopContent = value;
					OnShowOptionChanged(this, true);
				} // if
			} // set
		} // public bool ShowDesktopContent

		private bool m_ShowMyDocuments = true;

		/// <summary>
		/// Get/set the visibility of the "My Documents" root item.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue(true)]
		[Description("If set to true, the ShellComboBox includes the files in the first level of the \"My Documents\" folder.")]
		public bool ShowMyDocuments
		{
			get { return m_ShowMyDocuments; }
			set
			{
				if(m_ShowMyDocuments != value)
				{
					m_ShowMyDocuments = value;
					OnShowOptionChanged(this, true);
				} // if
			} // set
		} // public bool ShowMyDocuments

		private bool m_ShowNethood = false;

		/// <summary>
		/// Get/set the visibility of the Nethood item.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue(false)]
		[Description("If set to true, the Nethood is shown in the ShellCombo.")]
		public bool ShowNethood
		{
			get { return m_ShowNethood; }
			set
			{
				if (value != m_ShowNethood)
				{
					m_ShowNethood = value;
					OnShowOptionChanged(this, true);
				} // if
			} // set
		} // public bool ShowNethood

		private bool m_ShowNetwork = true;

		/// <summary>
		/// Get/set the visibility of the neighbouring computers in the network.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue(true)]
		[Description("If set to true, the Network Neighbourhood is shown in the ShellCombo.")]
		public bool ShowNetwork
		{
			get { return m_ShowNetwork; }
			set
			{
				if (value != m_ShowNetwork)
				{
					m_ShowNetwork = value;
					OnShowOptionChanged(this, true);
				} // if
			} // set
		} // public bool ShowNetwork

		private bool m_ShowRecycleBin = true;

		/// <summary>
		/// Get/set the visibility of the RecycleBin item.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue(true)]
		[Description("If set to true, the ShellCombo will show the Recycle Bin icon.")]
		public bool ShowRecycleBin
		{
			get { return m_ShowRecycleBin; }
			set
			{
				if (value != m_ShowRecycleBin)
				{
					m_ShowRecycleBin = value;
					OnShowOptionChanged(this, true);
				} // if
			} // set
		} // public bool ShowRecycleBin

		private bool m_FileSystemOnly;

		/// <summary>
		/// If set to true, the shell browser will not show any virtual items, only contents of the filesystem
		/// </summary>
		[Description("If this option is set to true, the ShellCombo will only show items of the filesystem and exclude virtual file items")]
		[Category("ShellBrowser")]
		[DefaultValue(false)]
		public bool FileSystemOnly
		{
			get { return m_FileSystemOnly; }
			set
			{
				if (value != m_FileSystemOnly)
				{
					// The filter goes to the browser before the full refresh, so the rebuilt list
					// uses the new setting.
					ownerBrowser.FileSystemOnly = m_FileSystemOnly = value;
					FullRefresh();
				} // if
			} // set
		} // public bool FileSystemOnly

		/// <summary>
		/// If set to true, the shell browser will not fill the control on startup
		/// </summary>
		[Description("If set to true the ShellCombo will not scan the filesystem and fill on startup, this is useful if the path to show is known only on runtime.")]
		[Category("ShellBrowser")]
		[DefaultValue(false)]
		public bool NoFillOnStartup
		{
			get
			{
				return m_NoFillOnStartup;
			}
			set
			{
				m_NoFillOnStartup = value;
			}
		} // public bool NoFillOnStartup

		/// <summary>
		/// Provides access to the height of the capability of the ShellComboBox. Use this property to
		/// alter the size of the ShellCombo to display ShellComboItems of varying sizes.
		/// </summary>
		[Description("The height, in pixels, of items in an owner-draw combo box.")]
		[Category("Behavior")]
		[DefaultValue(16)]
		public new int ItemHeight
		{
			get { return base.ItemHeight; }
			set { base.ItemHeight = value; }
		} // public new int ItemHeight

		/// <summary>
		/// Contains the protected internal reference to the ShellBrowser.
		/// </summary>
		protected internal ShellBrowser ShellBrowser
		{
			get { return ownerBrowser; }
		} // protected internal ShellBrowser ShellBrowser

		/// <summary>
		/// Provides read access to the DrawMode property.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		[Description("The value of DrawMode must always be OwnerDrawFixed for the ShellCombo to work.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new DrawMode DrawMode
		{
			get { return base.DrawMode; }
		} // public new DrawMode DrawMode

		/// <summary>
		/// Provides access to the DropDownStyle. If DropDownStyle is DropDown, the shell autocompletion
		/// mode is enabled. If it is DropDownList, the shell autocompletion is disabled, ie. no edit field
		/// is provided. The default value is ComboBoxStyle.Dropdown; ComboBoxStyle.Simple is not supported
		/// and ignored.
		/// </summary> 
		[Description("If DropDownStyle is DropDown, the shell autocompletion mode is enabled. If it is DropDownList, the shell autocompletion is disabled, ie. no edit field is provided. The default value is ComboBoxStyle.Dropdown; ComboBoxStyle.Simple is not supported and ignored.")]
		[DefaultValue(ComboBoxStyle.DropDown)]
		public new ComboBoxStyle DropDownStyle
		{
			get
			{
				return savedDropDownStyle;
			}
			set
			{
				if (savedDropDownStyle != value)
				{
					switch (value)
					{
					// Simple is treated as DropDown. The base combo stays DropDownList, and the
					// editable field is the overlay text box.
					case ComboBoxStyle.Simple:
						savedDropDownStyle = ComboBoxStyle.DropDown;
						ShellAutoCompletionMode = ShellAutoComplete.FileSystem | ShellAutoComplete.Url;
						break;
					case ComboBoxStyle.DropDown:
						savedDropDownStyle = ComboBoxStyle.DropDown;
						ShellAutoCompletionMode = ShellAutoComplete.FileSystem | ShellAutoComplete.Url;
						break;
					case ComboBoxStyle.DropDownList:
						savedDropDownStyle = ComboBoxStyle.DropDownList;
						ShellAutoCompletionMode = ShellAutoComplete.Disabled;
						break;
					} // switch
				} // if
			} // set
		} // public new ComboBoxStyle DropDownStyle

		/// <summary>
		/// Instantiates a new ShellComboBox.
		/// </summary>
		public ShellComboBox()
		{
			// Create the ShellBrowser
			ownerBrowser = new ShellBrowser();

			// Set default values
			m_ShowDrives = true;
			m_ShowDesktopContent = true;
			m_ShowMyDocuments = true;
			m_ShowNetwork = true;
			m_ShowRecycleBin = true;
			ownerBrowser.FileSystemOnly = m_FileSystemOnly;

			// Set draw mode
			base.DrawMode = DrawMode.OwnerDrawFixed;

			// Set default style
			savedDropDownStyle = ComboBoxStyle.DropDown;
			// The native combo is never editable; the typed path goes through the overlay text
			// box.
			base.DropDownStyle = ComboBoxStyle.DropDownList;

			this.ownerBrowser.SpecialFolder = ShellFolder.Desktop;

			this.SelectedIndexChanged += new EventHandler(this.CustomFolderComboSelectedIndexChanged);
			this.ShowOptionChangedEvent += new EventHandler<ShowOptionEventArgs>(CustomFolderComboShowOptionChanged);
			this.OverlayTextBox.Click += new EventHandler(OverlayTextBoxClicked);
			this.OverlayTextBox.Enter += new EventHandler(OverlayTextBoxEntered);
			this.OverlayTextBox.LostFocus += new EventHandler(OverlayTextBoxLostFocus);
			this.OverlayTextBox.GotFocus += new EventHandler(OverlayTextBoxGotFocus);

			// Finally refresh the control
			this.FullRefresh();
		} // public ShellComboBox()

		private void OverlayTextBoxGotFocus(object a_Sender, EventArgs a_Args)
		{
			UpdateOverlayTextBox();
		} // private void OverlayTextBoxGotFocus

		private void OverlayTextBoxLostFocus(object a_Sender, EventArgs a_Args)
		{
			UpdateOverlayTextBox();
		} // private void OverlayTextBoxLostFocus

		internal override void TryExecuteOverlayTextBoxCommand(string a_Command)
		{
			// Variables such as %USERPROFILE% are expanded before parsing, so typed environment
			// paths resolve.
			a_Command = System.Environment.ExpandEnvironmentVariables(a_Command);

			ItemIdList Result = ItemIdList.Parse(a_Command);

			// An unparsable command just refreshes the text box.
			if (Result != null)
			{
				if (Result.IsFolder)
				{
					ShellBrowser.FolderIdList = Result;
				} // if
				else
				{
					// A non-folder is selected as the absolute item, and its default verb is
					// invoked. The combo then moves to the folder that contains it.
					ShellBrowser.AbsoluteItemIdList = Result;

					Result = ShellBrowser.FolderIdList;
					ShellBrowser.InvokeContextMenuCommand("default");
				} // else

				FolderChanged(Result);
			} // if
			
			UpdateOverlayTextBox();
			// Focus moves on to the next control, starting from the text box if it still holds
			// focus.
			Parent.SelectNextControl(OverlayTextBox.Focused ? OverlayTextBox : (Control)this, true, true, true, true);
		} // internal override void TryExecuteOverlayTextBoxCommand

		private int FindItem(string a_Caption)
		{
			if (string.IsNullOrEmpty(a_Caption))
			{
				return -1;
			} // if

			for (int Index = 0; Index < Items.Count; ++Index)
			{
				if (((ShellComboItem)Items[Index]).Caption.Equals(a_Caption, StringComparison.CurrentCultureIgnoreCase))
				{
					return Index;
				} // if
			} // for

			return -1;
		} // private int FindItem

		/// <summary>
		/// Removes all non-persistent items from the combo box.
		/// </summary>
		protected void RemoveNonPersistentItems()
		{
			int Counter;
			// Mono raises SelectedIndexChanged when RemoveAt moves the selection (Windows does not);
			// the guard keeps that handler from rebuilding the list while it is emptied here.
			bool WasChanging = m_ChangingFolder.IsChanging;
			m_ChangingFolder.IsChanging = true;

			Counter = 0;
			// The counter only advances when nothing is removed, because RemoveAt shifts the next
			// item down to the same index.
			while (Counter < base.Items.Count)
			{
				ShellComboItem Item = base.Items[Counter] as ShellComboItem;
				if (Item is ShellComboItem)
				{
					if (Item.IsPersistent == false)
					{
						base.Items.RemoveAt(Counter);
					} // if
					else
					{
						++Counter;
					} // else
				} // if
				else
				{
					++Counter;
				} // else
			} // while
			m_ChangingFolder.IsChanging = WasChanging;
		} // protected void RemoveNonPersistentItems

		/// <summary>
		/// Refreshes all persistent items that are configured in the Options.
		/// </summary>
		protected virtual void RefreshPersistent()
		{
			// Init
			this.Items.Clear();

			// Add Desktop Root item
			this.AddPersistentRootItemDesktop();

			// Stop if not initialized yet and the control must not be filled on startup
			if (IsInitialized == false)
			{
				if (m_NoFillOnStartup)
				{
					return;
				} // if
			} // if

			using (ShellBrowser ShellBrowserDialog = new ShellBrowser())
			{
				ShellBrowserDialog.FileSystemOnly = m_FileSystemOnly;

				// Now add items
				List<ItemIdList> PIDLList = new List<ItemIdList>();
				this.GetPersistentItems(PIDLList);
				// Sorting by ItemIdList decides the order of the root items, whatever order
				// GetPersistentItems added them in.
				PIDLList.Sort();
				ShellComboItem[] Array = new ShellComboItem[PIDLList.Count];
				for (Int32 Index = 0; Index < PIDLList.Count; ++Index)
				{
					ShellBrowserDialog.AbsoluteItemIdList = PIDLList[Index];

					// Persistent root items get indent 1, directly under the Desktop at indent 0.
					Array[Index] = new ShellComboItem(PIDLList[Index], ShellBrowserDialog.GetShellObjectName(), 1, true);
				} // for

				// Add all items
				base.Items.AddRange(Array);

				if (m_ShowDrives == true)
				{
					AddShellFolder(ShellBrowserDialog, ShellFolder.Drives, ListKind.FolderItems | ListKind.SpecialItems, true);
				} // if

				// FullRefresh removes these non-persistent items before calling AddDesktopContent
				// again, so desktop children appear once in a full refresh.
				AddDesktopContent();
			} // using
		} //protected virtual void RefreshPersistent

		/// <summary>
		/// Gets all persistent ItemIdLists into P_PIDLList that have to be refreshed in RefreshPersistent.
		/// </summary>
		/// <param name="p_PIDLList"></param>
		protected virtual void GetPersistentItems(List<ItemIdList> p_PIDLList)
		{
			// Init
			ItemIdList TmpIdList = null;

			// Now add the root folders in this specific order only if shell folder is visible
			if (this.ShowMyDocuments == true)
			{
				TmpIdList = new ItemIdList(ShellFolder.Personal);
				if (TmpIdList.IsInvalid == false)
					p_PIDLList.Add(TmpIdList);
			} // if

			if (ShowDrives == true)
			{
				TmpIdList = new ItemIdList(ShellFolder.Drives);
				if (TmpIdList.IsInvalid == false)
					p_PIDLList.Add(TmpIdList);
			} // if
			if (ShowNethood == true)
			{
				TmpIdList = new ItemIdList(ShellFolder.Nethood);
				if (TmpIdList.IsInvalid == false)
					p_PIDLList.Add(TmpIdList);
			} // if

			if (ShowNetwork == true)
			{
				TmpIdList = new ItemIdList(ShellFolder.Network);
				if (TmpIdList.IsInvalid == false)
					p_PIDLList.Add(TmpIdList);
			} // if

			if (ShowRecycleBin == true)
			{
				TmpIdList = new ItemIdList(ShellFolder.BitBucket);
				if (TmpIdList.IsInvalid == false)
					p_PIDLList.Add(TmpIdList);
			} // if
		} // protected virtual void GetPersistentItems

		/// <summary>
		/// Adds the Desktop item to the combo box item list.
		/// </summary>
		public void AddPersistentRootItemDesktop()
		{
			ItemIdList IdList = new ItemIdList(ShellFolder.Desktop);
			ShellComboItem Item = new ShellComboItem(IdList, IdList.Caption, 0, true);

			// Now add the item to the list
			base.Items.Add(Item);
		} // public void AddPersistentRootItemDesktop

		/// <summary>
		/// Fill the initial (non-dynamic) content of the combo-box with ComboBoxItems
		/// </summary>
		protected void AddShellFolder(ShellBrowser p_ShellBrowser, ShellFolder p_ShellFolder, ListKind p_Filter, bool p_Persistent)
		{
			try
			{
				p_ShellBrowser.SpecialFolder = p_ShellFolder;
			} // try
			catch (ArgumentException)
			{
				return; // Cannot populate for this type of item, operation aborted.
			} // catch

			List<ItemIdList> Sorted = new List<ItemIdList>();

			try
			{
				while (p_ShellBrowser.Next())
				{
					// With FileItems set, anything that is not a folder is skipped, which makes
					// the flag filter the same way as FolderItems.
					if ((p_Filter & ListKind.FileItems) != 0)
					{
						if (p_ShellBrowser.IsFolder == false)
						{
							continue;
						} // if
					} // if
					if ((p_Filter & ListKind.FolderItems) != 0)
					{
						if (p_ShellBrowser.IsFolder == false)
						{
							continue;
						} // if

						// When FolderItems is set, file-system folders are taken here and skip the
						// special-item checks below.
						if (p_ShellBrowser.SpecialObject == ShellFolder.FileSystemFolder)
						{
							Sorted.Add(p_ShellBrowser.AbsoluteItemIdList);
							continue;
						} // if
					} // if

					if ((p_Filter & ListKind.SpecialItems) == 0)
					{
						if (p_ShellBrowser.SpecialObject != ShellFolder.FileSystemFolder)
						{
							continue; // don't add virtual folders...
						} // if
					} // if

					// Without FolderItems, file-system folders never get in; only special shell
					// objects remain.
					if (p_ShellBrowser.SpecialObject == ShellFolder.FileSystemFolder)
					{
						continue; // file system folders are only added as folder items
					} // if

					if (p_ShellBrowser.SpecialObject == ShellFolder.Unknown)
					{
						continue;
					} // if

					if (p_ShellBrowser.SpecialObject == ShellFolder.Invalid)
					{
						continue;
					} // if

					Sorted.Add(p_ShellBrowser.AbsoluteItemIdList);
				} // while
			} // try
			catch (SystemException)
			{
			} // catch

			// Sort('s)
			Sorted.Sort();

			// Fill combo-items, each item is inserted below its parent, so the sorted list is added in reverse order
			for (int counter = Sorted.Count - 1; counter >= 0; --counter)
			{
				AddIdListToCombo(Sorted[counter], p_Persistent);
			} // for
		} // protected void AddShellFolder

		// What to do when one of the Show* options is changed
		private void CustomFolderComboShowOptionChanged(object p_Sender, ShowOptionEventArgs p_Args)
		{
			if (p_Args.NeedFullRefresh)
			{
				FullRefresh();
			} // if
			else
			{
				Invalidate();
			} // else
		} // private void CustomFolderComboShowOptionChanged

		#region "UI"

		/// <summary>
		/// Overridden to dynamically adjust the drop-down width before showing the dropdown.
		/// </summary>
		protected override void OnDropDown(EventArgs e)
		{
			// First do a smart refresh
			this.SmartRefresh();

			// Adjust the dropdown width?
			if (DropDownWidthAutoAdjust)
			{
				// Try to retrieve the width of the list
				int DropDownMaxWidth = this.DropDownWidth;
				Font tmpFont = this.Font;
				int scrollBarWidth = 0;

				// the vertical scrollbar
				if (this.Items.Count > this.MaxDropDownItems)
				{
					scrollBarWidth = SystemInformation.VerticalScrollBarWidth;
				} // if

				using (Graphics graphics = this.CreateGraphics())
				{
					// iterate through all items
					foreach (object entry in Items)
					{
						ShellComboItem item = entry as ShellComboItem;
						if (item == null)
						{
							continue;
						} // if

						// item.Text + icons width
						int curWidth = (int)graphics.MeasureString(item.Caption, tmpFont).Width;

						int itemsMaxWidth = curWidth + scrollBarWidth;
						// Icon width is counted once per indent level plus once for the item's own
						// icon. A 16-pixel icon at indent 2 adds 48 pixels.
						itemsMaxWidth = itemsMaxWidth + (item.Indent * item.SystemImage.Width);
						itemsMaxWidth += item.SystemImage.Width;

						// is itemsMaxWidth bigger ?
						if (DropDownMaxWidth < itemsMaxWidth)
						{
							// set it to curWidth
							DropDownMaxWidth = itemsMaxWidth;
						} // if
					} // foreach
				} // using

				// The width only ever grows from the current DropDownWidth; it is never shrunk
				// back.
				this.DropDownWidth = DropDownMaxWidth;
			} // if

			// Finally show the drop down
			base.OnDropDown(e);

		} // protected override void OnDropDown

		#endregion "UI"

		#region "Refresh logic"

		/// <summary>
		/// Refreshes all contents of the control. Varying on the refresh level, this function can be as light-weight
		/// as refreshing the list of the current folder, but also a full refresh of the control, including the
		/// ShellComboBoxItems that are shown as long as the control is visible.
		/// </summary>
		public void Refresh(RefreshLevel pLevel)
		{
			Refresh(pLevel, null);
		} // public void Refresh

		/// <summary>
		/// Refreshes all contents of the control limited to the folder expressed by the p_ItemIdList. Varying on the refresh level, this function
		/// can be as light-weight as refreshing the list of the current folder, but also a full refresh of the control, including the
		/// ShellComboBoxItems that are shown as long as the control is visible.
		/// </summary>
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
			} // switch
		} // public void Refresh

		/// <summary>
		/// Performas a full refresh. Clears all items and performs an initial scan.
		/// </summary>
		public virtual void FullRefresh()
		{
			// Init
			BeginUpdate();
			RefreshPersistent();

			// Next, add the desktop sub-items
			RemoveNonPersistentItems();
			AddDesktopContent();

			// Select the current folder, or the first item if there is none
			if (m_ChangingFolder.FolderIdList != null)
			{
				SelectedIndex = AddIdListToCombo(m_ChangingFolder.FolderIdList);
			}
			else if (Items.Count > 0)
			{
				SelectedIndex = 0;
			} // else

			EndUpdate();
		} // public virtual void FullRefresh

		/// <summary>
		/// Refreshes only the current folder.
		/// </summary>
		public virtual void SmartRefresh()
		{
			// Init
			BeginUpdate();

			// Remember current selection
			int Index = this.SelectedIndex;

			// Remove all non-persistent items
			RemoveNonPersistentItems();

			// Add desktop children
			AddDesktopContent();

			// Insert content relative to children
			AddIdListToCombo(CurrentFolderIdList);

			// Reset selection without reacting to the change
			m_ChangingFolder.IsChanging = true;
			// The old index is restored only when it is still in range, since removing and
			// re-adding items can shorten the list.
			if (Index >= 0)
			{
				if (Index < Items.Count)
				{
					this.SelectedIndex = Index;
				} // if
			} // if
			m_ChangingFolder.IsChanging = false;
			EndUpdate();
		} // public virtual void SmartRefresh

		#endregion "Refresh logic"

		#region "Desktop scanning"

		/// <summary>
		/// Proceeds desktop scanning, this is not refresh. Adds the file system folders that are
		/// direct children of the desktop to the combo box.
		/// </summary>
		public virtual void AddDesktopContent()
		{
			if (ShowDesktopContent == false)
			{
				return;
			} // if

			using (ShellBrowser ShellBrowserDialog = new ShellBrowser())
			{

				ShellBrowserDialog.FileSystemOnly = m_FileSystemOnly;
				ShellBrowserDialog.SpecialFolder = ShellFolder.Desktop;

				// Prepare items
				List<ShellComboItem> NewContents = new List<ShellComboItem>();
				try
				{
					while (ShellBrowserDialog.Next())
					{
						if (ShellBrowserDialog.IsFolder)
						{
							// Only file-system folders on the desktop are listed; virtual desktop
							// items come from the persistent list.
							if (ShellBrowserDialog.SpecialObject == ShellFolder.FileSystemFolder)
							{
								ItemIdList NewItemIdList = ShellBrowserDialog.AbsoluteItemIdList;

								// Desktop children get indent 1 and are non-persistent, so a smart
								// refresh removes them and adds them again.
								ShellComboItem Item = new ShellComboItem(NewItemIdList, ShellBrowserDialog.GetShellObjectName(), 1, false);

								NewContents.Add(Item);
							} // if
						} // if
					} // while

					// Sort('s)
					NewContents.Sort();

					// Next, add the desktop sub-items
					base.Items.AddRange(NewContents.ToArray());
				}
                catch (SystemException)
                {
                }
			} // using
		} // public virtual void AddDesktopContent

		#endregion "Desktop scanning"

		#region "other logic"

		/// <summary>
		/// Sets the ItemIdList of currently expanded folder. Mostly used by ShellTree.
		/// </summary>
		public void FolderChanged(ItemIdList p_ItemIdList)
		{
			if (p_ItemIdList == null)
			{
				throw new ArgumentNullException("p_ItemIdList");
			} // if

			// Update folder
			CurrentFolderIdList = p_ItemIdList;
		} // public void FolderChanged

		/// <summary>
		/// Adds the items of all parts of the given ItemIdList to the combo box that are not yet contained.
		/// </summary>
		protected int AddIdListToCombo(ItemIdList p_ItemIdList)
		{
			return AddIdListToCombo(p_ItemIdList, false);
		} // protected int AddIdListToCombo

		/// <summary>
		/// Adds the items of all parts of the given ItemIdList to the combo box that are not yet contained
		/// and returns the index of the item of the whole ItemIdList.
		/// </summary>
		protected int AddIdListToCombo(ItemIdList p_ItemIdList, bool p_Persistent)
		{
			if (p_ItemIdList == null)
			{
				throw new ArgumentNullException("p_ItemIdList");
			} // if

			int Index = 0;
			ShellComboItem ParentItem = null;
			// Parts run from 0 to Count inclusive; GetPart(0, 0) is the root, so an id list with
			// three parts yields four prefixes.
			int Count = p_ItemIdList.Count;
			int Start = 0;

			// Find the deepest part of the id list that is already contained
			for (int Part = 0; Part <= Count; ++Part)
			{
				ItemIdList PartIdList = p_ItemIdList.GetPart(0, Part);
				int ItemIndex = 0;
				foreach (ShellComboItem Item in base.Items)
				{
					if (PartIdList.Equals(Item.PIDL))
					{
						ParentItem = Item;
						Index = ItemIndex;
						Start = Part + 1;
						break;
					} // if
					++ItemIndex;
				} // foreach
			} // for

			int Indent = 0;
			if (ParentItem is ShellComboItem)
			{
				// ShellBrowser is moved to the parent so that the names of the inserted parts are
				// resolved against it.
				ShellBrowser.FolderIdList = ParentItem.PIDL;
				Indent = ParentItem.Indent;
			} // if

			// Insert the missing parts below the found item
			for (; Start <= Count; ++Start)
			{
				ItemIdList PartIdList = p_ItemIdList.GetPart(0, Start);
				ShellBrowser.AbsoluteItemIdList = PartIdList;

				++Indent;
				ShellComboItem NewItem = new ShellComboItem(PartIdList, ShellBrowser.GetShellObjectName(), Indent, p_Persistent);

				++Index;
				base.Items.Insert(Index, NewItem);
			} // for

			// When nothing is missing this is the index of the matching item. When no prefix
			// matches at all, insertion starts at index 1, just under the first item.
			return Index;
		} // protected int AddIdListToCombo

		/// <summary>
		/// Called when the selected file changes.
		/// </summary>
		public void SelectedFileChange(ItemIdList p_ItemIdList)
		{
		} // public void SelectedFileChange

		/// <summary>
		/// Collapses current folder and expands its parent folder.
		/// </summary>
		public bool GoUp()
		{
			if (ShellBrowser.IsFileSystemFolder() == true)
			{
				CurrentFolderIdList = new ItemIdList(PathCollection.GetParentPathFromPath(ShellBrowser.Folder));
				return true;
			} // if

			// Only a file-system folder can go up here; for virtual folders the selection stays
			// and false is returned.
			return false;
		} // public bool GoUp

		#endregion "other logic"

		#region "events"

		/// <summary>
		/// Occurs when the textbox is getting the focus.
		/// </summary>
		protected void OverlayTextBoxClicked(Object sender, EventArgs e)
		{
			// Only the first click after entering selects all the text; later clicks place the
			// caret as usual.
			if (m_ChangingFolder.AllowOverlayTextBoxSelection == true)
			{
				OverlayTextBox.SelectAll();
			} // if
			m_ChangingFolder.AllowOverlayTextBoxSelection = false;
		} // protected void OverlayTextBoxClicked

		/// <summary>
		/// Occures when the overlay textbox is entered by the user.
		/// </summary>
		protected void OverlayTextBoxEntered(Object sender, EventArgs e)
		{
			m_ChangingFolder.AllowOverlayTextBoxSelection = true;

			UpdateOverlayTextBox();
		} // protected void OverlayTextBoxEntered

		/// <summary>
		/// Occures when the selected index is changed.
		/// </summary>
		protected void CustomFolderComboSelectedIndexChanged(Object sender, EventArgs eventArgs)
		{
			// Reentrancy guard. Setting CurrentFolderIdList changes SelectedIndex, which raises
			// this handler again.
			if (m_ChangingFolder.IsChanging)
			{
				return;
			} // if

			m_ChangingFolder.IsChanging = true;

			// System synchronization
			ShellComboItem Item = SelectedItem as ShellComboItem;

			if (Item != null)
			{
				CurrentFolderIdList = Item.PIDL;
			} // if

			// Linked controls follow the selected item's PIDL. When there is no item, they are
			// told that no file is selected.
			if (ShellControlConnector != null)
			{
				if (Item != null)
				{
					ShellControlConnector.PathChanged(this, Item.PIDL);
				} // if
				else
				{
					ShellControlConnector.SelectedFileChanged(this, null);
				} // else
			} // if

			m_ChangingFolder.IsChanging = false;
		} // protected void CustomFolderComboSelectedIndexChanged

		#endregion "events"

		#region "helper functions"

		/// <summary>
		/// Gets or sets the item that is specified by the parameter p_ItemIdList. When setting
		/// the null value an exception is thrown.
		/// This method returns the item that is currently selected in the combo. The method does
		/// not return the currently expanded folder.
		/// </summary>
		[Description("Get or set the ItemIdList of the currently selected folder, returns null if nothing is selected, may not be explicitly set to null.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(null)]
		public ItemIdList CurrentFolderIdList
		{
			get
			{
				return m_ChangingFolder.FolderIdList;
			} // get
			set
			{
				// Non-persistent items are rebuilt before validation, so even an invalid or
				// unreachable id list resets the list to the desktop content.
				RemoveNonPersistentItems();
				AddDesktopContent();

				ItemIdList p_ItemIdList = value;

				// The null check comes after the list has been rebuilt, so a null value still
				// changes the items before it throws.
				if (p_ItemIdList == null)
				{
					throw new ArgumentNullException("value");
				} // if

				if (p_ItemIdList.IsInvalid)
				{
					return;
				} // if

				try
				{
					ShellBrowser.FolderIdList = p_ItemIdList;
				}
				catch (DirectoryNotFoundException)
				{
					return;
				}

				m_ChangingFolder.FolderIdList = p_ItemIdList;

				// Inserts any missing ancestors and selects the item for the whole id list.
				this.SelectedIndex = AddIdListToCombo(m_ChangingFolder.FolderIdList);

				UpdateOverlayTextBox();
			} // set
		} // public ItemIdList CurrentFolderIdList

		private ShellControlConnector m_ShellControlConnector;

		// events specific to the ShellComboBox control
		/// <summary>
		/// Provides access to the ShellControlConnector property of the ShellTree. That property contains
		/// a reference to a ShellControlConnector control that is used to connect different shell controls
		/// through interfaces.
		/// </summary>
		[Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
		[DefaultValue(null)]
		[Category("ShellBrowser")]
		public ShellControlConnector ShellControlConnector
		{
			get { return m_ShellControlConnector; }
			set
			{
				// In design mode the connector is never stored or registered.
				if (ownerBrowser.m_IsInDesignMode(this.DesignMode))
				{
					return;
				} // if

				// The old connector is deregistered first, so the control is never registered with
				// two connectors.
				if (m_ShellControlConnector != null)
				{
					m_ShellControlConnector.DeregisterShellControl(this);
				} // if

				m_ShellControlConnector = value;

				if (m_ShellControlConnector != null)
				{
					m_ShellControlConnector.RegisterShellControl(this);
				} // if
			} // set
		} // public ShellControlConnector ShellControlConnector

		/// <summary>
		/// Wraps the current path to a string on get; sets the path to display on set. The displayed path is limited
		/// to the filesystem. The virtual file items, eg. desktop, recycle bin, virtual folders, ... are not included
		/// in the selected path.
		/// </summary>
		[Description("Use this property to get or set the currently selected path the ShellCombo is displaying. The path may be empty if the user selected an object that does not belong to the filesystem (i.e. Network). If you'd like to also handle these virtual file items, consider using the CurrentFolderIdList property instead."), Category("ShellBrowser")]
		[DefaultValue(null)]
		public string SelectedPath
		{
			get
			{
				// This throws when no folder has been set yet, because CurrentFolderIdList is then
				// null.
				return CurrentFolderIdList.Path;
			} // get
			set
			{
				ItemIdListBase2 Tmp = new ItemIdList(value);
				this.CurrentFolderIdList = (ItemIdList)Tmp;
			} // set
		} // public string SelectedPath

		#endregion "helper functions"

	} // public class ShellComboBox
} // namespace RenneBex
