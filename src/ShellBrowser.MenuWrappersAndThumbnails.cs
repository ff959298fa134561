namespace RenneBex
{	
	using System;	
	using System.IO;	
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;	
	using System.Text;
	using System.Windows.Forms;	
	using System.ComponentModel;		
	using System.Drawing;	
	using System.Globalization;	
	using System.Reflection;	
		

	public partial class ShellBrowser : Component
	{				
		[Category("ShellBrowser")]
		public event EventHandler<ContextMenuItemSelectedEventArgs> ContextMenuItemSelected
		{
			// Synchronized add and remove lock the instance, so concurrent subscribers do not lose
			// each other's handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this._contextMenuItemSelected = System.Delegate.Combine(this._contextMenuItemSelected, value) as EventHandler<ContextMenuItemSelectedEventArgs>; }
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this._contextMenuItemSelected = System.Delegate.Remove(this._contextMenuItemSelected, value) as EventHandler<ContextMenuItemSelectedEventArgs>; }
		}

		[Category("ShellBrowser")]
		public event EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this._beforeShellCommand = System.Delegate.Combine(this._beforeShellCommand, value) as EventHandler<BeforeShellCommandEventArgs>; }
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this._beforeShellCommand = System.Delegate.Remove(this._beforeShellCommand, value) as EventHandler<BeforeShellCommandEventArgs>; }
		}
		
		/// <summary>
		/// This event is fired when the context menu option "Rename" is selected.
		/// </summary>
		[Category("ShellBrowser"),
		 Description("This event is fired when the context menu option \"Rename\" is selected.")]
		public event EventHandler RenameItemSelected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { operationHandler += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { operationHandler -= value; }
		}
		
		/// <summary>
		/// Renames the object.
		/// </summary>
		/// <param name="newName">
		/// 	<para>The new name of the object.</para>
		/// </param>
		public string RenameObject(string newName)
		{
			bool fSuccess = false;
			// The success flag is not passed on; only the returned string reaches the caller.
			return this.Rename(newName, out fSuccess);
		}

		/// <summary>
		/// Gets the thumbnail of the selected item.
		/// </summary>
		/// <param name = "p_Size">Size of the thumbnail image.</param>
		/// <returns>A bitmap of the thumbnail image or null a bitmap can't be created.</returns>
		public Bitmap GetThumbnailBitmap(System.Drawing.Size p_Size)
		{
			// The out bitmap is not used here. The result is copied into a new Bitmap that the
			// caller owns.
			Image thumbnail = new ShellThumbnail(p_Size, true, this.AbsoluteItemIdList).GetThumbnailBitmap(out Bitmap pBitmapSource);

			// When no thumbnail can be made, null is returned rather than an exception.
			if (thumbnail != null)
				return new Bitmap(thumbnail);

			return null;
		} //GetThumbnailBitmap

		/// <summary>
		/// Asynchronously gets the thumbnail of the selected item.
		/// </summary>
		/// <param name="p_Size">Size of the thumbnail image.</param>
		/// <param name="p_CallBack">Callback function.</param>
		/// <param name="p_State">Object.</param>
		public void GetThumbnailBitmap(Size p_Size, GetThumbnailCallback p_CallBack, object p_State) {
			// Handle 0 is passed as the default.
			this.GetThumbnailBitmap(p_Size, p_CallBack, p_State, 0);
		}

		public void GetThumbnailBitmap(Size p_Size, GetThumbnailCallback p_CallBack, object p_State, int handle)
		{
			this.GetThumbnailBitmap(p_Size, p_CallBack, p_State, handle, true);
		}

		/// <summary>
		/// Creates the thumbnail of the selected item on a worker thread and hands it to the
		/// callback there; handle is the work item tag, so pending requests can be cancelled.
		/// </summary>
		public void GetThumbnailBitmap(Size p_Size, GetThumbnailCallback p_CallBack, object p_State, int handle, bool p_IconsAsThumbnails)
		{
			// The id list is copied, since this browser may move on before the work item runs.
			ItemIdList idList = new ItemIdList(this.AbsoluteItemIdList);
			WorkerThreadPool.Instance.QueueUserWorkItem(delegate(object state)
			{
				using (idList)
				{
					Bitmap pBitmapSource;
					Image image = new ShellThumbnail(p_Size, p_IconsAsThumbnails, idList).GetThumbnailBitmap(out pBitmapSource);
					p_CallBack(image, pBitmapSource, state);
				}
			}, p_State, handle);
		}

		/// <summary>
		/// Converts a bitmap from a Win32 unmanaged bitmap source to a Managed Image object.
		/// </summary>
		/// <param name="pHBitmap">Bitmap Source.</param>
		/// <param name="pSize">Size of the new image.</param>
		/// <param name="pBitmapSource">Will recieve the image Bitmap.</param>		
		/// <returns>Image source</returns>
		[Obsolete("Please use ShellControlHelper.FromHbitmap")]
		public static System.Drawing.Image FromHbitmap(IntPtr pHBitmap, System.Drawing.Size pSize, out System.Drawing.Bitmap pBitmapSource)
		{
			return ShellControlHelper.FromHbitmap(pHBitmap, pSize, out pBitmapSource);
		}
		
		private class ShellPartContextMenu : System.Windows.Forms.ContextMenu
		{				
			public ShellPartContextMenu(System.Windows.Forms.Menu aMenu)
			{								
				if(aMenu != null)
					this.CloneMenu(aMenu);
			}
					
			/// <summary>
			/// Determines if the selected item id is one of the userditems defined in the 
			/// context menu submitted in the DisplayContextMenu method. If the selecte item is
			/// found to be one of the user defined menu items then the context menu will fire the
			/// select item event.  If the selected item is found to be one of the shell context
			/// menu items then this method returns false.
			/// </summary>
			/// <param name="pMenu">This is the user defined context menu submitted in the DisplayContextMenu method.</param>
			/// <param name="id">The ID of the selected item.</param>
			/// <returns>True if the selected item was defined and submitted by the user in the DisplayContextMenu method; otherwise false.</returns>
			public bool TriggerUserMenuItem(System.Windows.Forms.Menu pMenu, int id, bool pShellMenuOnTop)
			{
				if(pMenu == null)
					return false;

				for( int i = 0; i < pMenu.MenuItems.Count; ++i )
				{															
					int CurrentMenuID = -1;
					// MenuItem keeps its command ID in a non-public MenuID property, read here by
					// reflection. If it is missing or negative, the ID is read from the native
					// menu by position.
					PropertyInfo property = pMenu.MenuItems[i].GetType().GetProperty("MenuID", BindingFlags.NonPublic | BindingFlags.Instance);
					if(property != null)
						CurrentMenuID = (int)property.GetValue(pMenu.MenuItems[i], null);
					if(CurrentMenuID < 0)
						CurrentMenuID = ShellApi.NativeMethods.GetMenuItemID(pMenu.Handle, i);					
									
					if(CurrentMenuID == id)
					{
						pMenu.MenuItems[i].PerformClick();
						return true;
					} //endif
					else
					{
						// Submenus are searched depth-first, and the first match wins.
						if(pMenu.MenuItems[i].IsParent)
						{												
							if(this.TriggerUserMenuItem(pMenu.MenuItems[i], id, pShellMenuOnTop))
								return true;
						} //endif
					} //endid				
				}
				return false;
			}			
		} //class ShellPartContextMenu.

		internal string ShowShellContextMenu(System.Drawing.Point pt, System.Windows.Forms.Menu aMenu, IContextMenu icm, CMF dwFlags)
		{
			string verb = String.Empty;
			string name = default;
			
			if (icm == null) throw new ArgumentNullException("icm");
			
			verb = String.Empty;
			
			bool v = true;
			// Critical-error dialogs are suppressed while the shell handlers run, for example on a
			// drive that is not ready.
			using (ChangeErrorMode errMode = new ChangeErrorMode(ErrorModes.FailCriticalErrors))
			{
				try
				{
					if(this.MultiObjects.Count > 0)
					{
						// An entry with a root is already a full path; any other entry is relative
						// to Folder.
						if( !String.IsNullOrEmpty( RenneBex.IO.Path.GetPathRoot( this.MultiObjects[0] ) ) )
							name = this.MultiObjects[0];
						else
							name = this.Folder + this.MultiObjects[0];
					}
					else
						name = this.Folder + this.ObjectName;

					if(aMenu != null)
					{
						Type t = aMenu.GetType();
						// Raising the non-public OnPopup runs the Popup handlers before the menu
						// is cloned, so the clone copies the state those handlers set. For a
						// ContextMenuStripWrapper, this raises the strip's Opening.
						t.InvokeMember("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, 
								   null, aMenu , new object[]{ EventArgs.Empty }, CultureInfo.CurrentCulture);
					}

					using (ShellPartContextMenu pSPCM = new ShellPartContextMenu(aMenu))
					{
						int hr = 0, idCmdFirst = 0;
						// When _showShellContextMenuOnTop is set, shell items are inserted at the top of the menu;
						// otherwise they go after the user items.
						if (this._showShellContextMenuOnTop)
							idCmdFirst = 0;
						else
							idCmdFirst = pSPCM.MenuItems.Count;

						// The idCmdFirst variable is the insert position in the menu, not the
						// first command ID. Shell commands get IDs 1 to 0xff, leaving 0 free to
						// mean "dismissed".
						hr = icm.QueryContextMenu(pSPCM.Handle, idCmdFirst, 1, 0xff, dwFlags);
						Marshal.ThrowExceptionForHR(hr);							

						int iRetID = 0;
						using (ContextMenuCallBackForm pCallBack = new ContextMenuCallBackForm(icm))
						{
							// TPM_RETURNCMD makes the chosen ID the return value, and 0 means
							// nothing was chosen. The callback form owns the popup and receives
							// its menu messages while the menu is tracked.
							iRetID = ShellApi.NativeMethods.TrackPopupMenu(pSPCM.Handle, (uint)(ShellTrackPopupMenu.TPM_LEFTALIGN | ShellTrackPopupMenu.TPM_RIGHTBUTTON | ShellTrackPopupMenu.TPM_RETURNCMD), pt.X, pt.Y, 0, pCallBack.Handle, IntPtr.Zero);
						} //using ContextMenuCallBackForm.

						if (iRetID != 0)
						{
							// User items are matched first. Only an ID that no user item claims is
							// treated as a shell verb.
							if (pSPCM.TriggerUserMenuItem(pSPCM, iRetID, this.ShowShellContextMenuOnTop))
							{
								verb = String.Empty;
							}
							else
							{														
								StringBuilder mname = new StringBuilder(260);										
								// Shell command IDs were requested starting at 1, so the verb
								// offset is the returned ID minus 1. For example, a returned ID of
								// 5 asks for verb offset 4.
								icm.GetCommandString(iRetID - 1, GCS.GCS_VERBW, 0, mname, 260);

								verb = mname.ToString();

								// If a BeforeShellCommand handler declines, the method returns an
								// empty string and does not raise ContextMenuItemSelected.
								if (this.OnBeforeShellCommand(verb))
								{
									if (this.OnContextMenuItemSelected(verb))
									{
										// In read-only mode, delete, cut and paste are suppressed;
										// other verbs run normally.
										if (this.ReadOnly) 
										{							
											if (ShellCommand.IsDelete(verb))
												v = false;
											else if (ShellCommand.IsCut(verb))
												v = false;
											else
												v = !ShellCommand.IsPaste(verb);
										} //endif
							
										if (v)
										{
											// Rename is not run through the shell; the
											// RenameItemSelected event is raised instead.
											if (ShellCommand.IsRename(verb))
											{							
												this.OnRenameItemSelected();																		
											}
											else
											{
												// If the command fails, an empty string is returned.
												if (!this.Invoke(String.Empty, iRetID, icm))
													verb = String.Empty;

												// A delete is reported only when the item is gone
												// afterwards. Cancelling the delete in the shell's
												// confirmation leaves the item, so an empty string
												// is returned.
												if (ShellCommand.IsDelete(verb) && PathCollection.FileOrFolderExists(name))
													verb = String.Empty;
											} //endelse
										} //endif
									} //endif
								}
								else
								{
									verb = String.Empty;
									return verb;
								}
							} //endelse
						} //endif
						else
						{
							// It happens when user dismisse the context menu anywhere
							verb = string.Empty;
					    }
					} //using ShellPartContextMenu
				}
				finally
				{
					// This runs on every exit path, including the early return and exceptions.
					this.m_multiObjects.Clear();	
					ResetFPU();
				} //endtry					
			} //using ChangeErrorMode.
			return verb;
		}

		#region Internal ToolStripMenuItemWrapper class
		internal class ToolStripMenuItemWrapper : MenuItem
		{
			private ToolStripMenuItem mToolStripMenuItem = null;
			public ToolStripMenuItemWrapper(System.Windows.Forms.ToolStripItem pToolStripItem)
			{
				if(pToolStripItem == null)
					throw new System.ArgumentNullException("pToolStripItem");
				
				if(pToolStripItem is ToolStripSeparator)
				{
					// A "-" text makes a MenuItem render as a separator; no other properties are
					// copied.
					this.Text = "-";
					return;
				}
				
				this.mToolStripMenuItem = pToolStripItem as ToolStripMenuItem;
				if(this.mToolStripMenuItem != null)
				{
					this.Click += new EventHandler(this.OnClick);
					this.Name = pToolStripItem.Name;
					this.Checked = this.mToolStripMenuItem.Checked;
					this.Enabled = this.mToolStripMenuItem.Enabled;
					this.MergeOrder = this.mToolStripMenuItem.MergeIndex;
					// MatchOnly maps to MergeItems, and Remove maps to Remove. Any action not
					// listed becomes Replace.
					switch (this.mToolStripMenuItem.MergeAction)
					{
						case MergeAction.Append:
						case MergeAction.Insert:
							this.MergeType = System.Windows.Forms.MenuMerge.Add;
							break;
						case MergeAction.MatchOnly:
							this.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
							break;
						case MergeAction.Remove:
							this.MergeType = System.Windows.Forms.MenuMerge.Remove;
							break;
						default:
							this.MergeType = System.Windows.Forms.MenuMerge.Replace;
							break;
					}
					
					this.ShowShortcut = this.mToolStripMenuItem.ShowShortcutKeys;
					this.Site = this.mToolStripMenuItem.Site;
					this.Tag = this.mToolStripMenuItem.Tag;
					this.Text = this.mToolStripMenuItem.Text;
					
					// Drop-down items are wrapped recursively, keeping the submenu shape.
					foreach(ToolStripItem tsItem in  this.mToolStripMenuItem.DropDownItems)
					{
						this.MenuItems.Add(new ToolStripMenuItemWrapper(tsItem));
					} //foreach
				} //endif
			}

			private int m_MenuID;
			public int MenuID
			{
				get { return this.m_MenuID; }
				set { this.m_MenuID = value; }
			}

			internal void OnEvent<TEventArgs>(string eventTrigger, TEventArgs e) where TEventArgs : System.EventArgs
			{
				// This calls the strip item's non-public handler by name. If no such method
				// exists, nothing happens.
				MethodInfo mi = this.mToolStripMenuItem.GetType().GetMethod(eventTrigger, BindingFlags.NonPublic | BindingFlags.Instance);
				if(mi == null)
					return;
				
				mi.Invoke(this.mToolStripMenuItem, new object[] { e });
			}
			private void OnClick(object source, EventArgs e) { this.OnEvent("OnClick", e); }
		}
		#endregion

		#region Internal ContextMenuStripWrapper class
		internal class ContextMenuStripWrapper : ContextMenu
		{
			private ContextMenuStrip m_ContextMenuStrip = null;
			public ContextMenuStripWrapper(ContextMenuStrip pContextMenuStrip)
			{
				this.m_ContextMenuStrip = pContextMenuStrip;
				foreach(ToolStripItem tsItem in pContextMenuStrip.Items)
				{
					var item = new ToolStripMenuItemWrapper(tsItem);
					this.MenuItems.Add(item);
				}
				this.RightToLeft = this.m_ContextMenuStrip.RightToLeft;
				this.Tag = this.m_ContextMenuStrip.Tag;

				this.Popup += new EventHandler(this.OnPopup);
  			    this.Collapse += new EventHandler(this.OnCollapse);
			}
			
			internal void OnEvent<TEventArgs>(string eventTrigger, TEventArgs e) where TEventArgs : System.EventArgs
			{
				Type type_contextMenuStrip = this.m_ContextMenuStrip.GetType();

				// Get the opening event type.
				MethodInfo mi_MethodOpening = type_contextMenuStrip.GetMethod(eventTrigger, BindingFlags.NonPublic | BindingFlags.Instance);
				if(mi_MethodOpening == null)
					return;
				
				mi_MethodOpening.Invoke(this.m_ContextMenuStrip, new object[]{ e });
			}
			
			private void OnPopup(object source, EventArgs pEventArgs)
			{
				System.ComponentModel.CancelEventArgs mEventArgs = new System.ComponentModel.CancelEventArgs();
				// The Popup of this menu is forwarded as the strip's Opening. Any Cancel a handler
				// sets is not read.
				this.OnEvent("OnOpening", mEventArgs);
			}
			private void OnCollapse(object source,  EventArgs pEventArgs)
			{
    			// Collapse is forwarded as Closing with CloseCalled as the reason.
    			ToolStripDropDownClosingEventArgs ev = new ToolStripDropDownClosingEventArgs(ToolStripDropDownCloseReason.CloseCalled);
    			this.OnEvent("OnClosing", ev);
			}
		}
		#endregion
	}
}
