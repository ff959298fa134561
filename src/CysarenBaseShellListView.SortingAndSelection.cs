/*
 * Handles mouse-up for context menus and checkbox toggling, column sorting with header arrows,
 * saving the column layout into a per-folder cache, finishing initialization, and finding or
 * selecting items by ID list or path. OnMouseUp acts only when detection flags set elsewhere are
 * on, and clears them so each press is handled once. EndInit fills the view unless NoFillOnStartup
 * is set, then sets column arrows and raises the initialized event. The selection helpers go
 * through FindItemIdList, which skips the parent-folder item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{

    public partial class CysarenBaseShellListView : SystemListView, IShellControl

    {
        protected override void OnMouseUp(MouseEventArgs e) {
			if (e.Button == MouseButtons.Right) {
				if (m_DetectRightClick) {
                    m_DetectRightClick = false;
					if (ShowContextMenu) {
                        // The shell menu is used when ShellContextMenu is set or no strip is
                        // assigned; the item menu appears only over a real item, the background
                        // menu otherwise.
                        if (ShellContextMenu || (ContextMenuStrip == null)) {
                            var item = GetItemAt(e.X, e.Y) as ShellListBaseItem;
                            if ((item != null) && !(item is ShellListParentFolderItem))
                                DisplayContextMenu(e.Location);
                            else
                                DisplayBackgroundContextMenu(e.Location);
						} else ContextMenuStrip.Show(this.PointToScreen(e.Location));
					}
				}
			}
			if (e.Button == MouseButtons.Left) {
				if (CheckBoxes && m_DetectLeftClick) {
					m_DetectLeftClick = false;
					var lvi = GetItemAt(e.X, e.Y) as ShellListBaseItem;
					if (lvi != null) {
						int backIndent = 0;
						Rectangle rtIcon = lvi.GetBounds(ItemBoundsPortion.Icon);
						// In the larger views the icon bounds are wider than the drawn image, so
						// the hit area moves right by half the difference plus 5; for example a
						// 100-wide bound with a 48-wide image gives 50 - 24 + 5 = 31.
						if (ViewState != ViewState.Details && ViewState != ViewState.List && ViewState != ViewState.SmallIcons) {
							if (ViewState == ViewState.Thumbnails)
								backIndent = (rtIcon.Width / 2) - (ThumbnailSize.Width / 2) + 5;
							else
								backIndent = (rtIcon.Width / 2) - (m_LargeImageListHelper.ImageWidth / 2) + 5;
						}

						rtIcon.Offset(backIndent, 0);
						// In Tile view the hit area shrinks to the state image height plus 2,
						// placed near the bottom on Vista or later and centred otherwise.
						if (ViewState == ViewState.Tile) {
							int selectionHeight = StateImageList.ImageSize.Height + 2;

							int yIndent = 0;
							if (ShellBrowser.IsVistaOrLater)
								yIndent = rtIcon.Height - selectionHeight - 6;
							else
								yIndent = (rtIcon.Height / 2) - (selectionHeight / 2) - 2;

							rtIcon.Offset(0, yIndent);
							rtIcon.Height = selectionHeight;
						}

						// The check state flips only when the click lies left of the shifted
						// rectangle's left edge and strictly between its top and bottom; these
						// returns also skip base.OnMouseUp.
						if (e.X >= rtIcon.Left) return;
						if (e.Y >= rtIcon.Bottom) return;
						if (e.Y > rtIcon.Top) lvi.InvertCheckState();
					}
				}
			}

            base.OnMouseUp(e);
        }

		protected override void OnColumnClick(ColumnClickEventArgs e) {
			// Storing the clicked column here lets the sort and arrow code pick it up before the
			// base event fires.
			SortColumn = e.Column;
			base.OnColumnClick(e);
		}

        protected void UpdateColumnBitmaps() {
            if (Columns != null) {
                if (ViewState != ViewState.Tile) {
                    for (int i = 0; i < Columns.Count; i++) {
                        // Only the sort column shows the current Sorting arrow; every other column
                        // is cleared, and Tile view is left untouched.
                        SetColumnBitmap(i, i == SortColumn ? Sorting : SortOrder.None);
                    }
                }
            }

        }

		public void Sort() {
			// Sorts when a sort column is set, or when a custom sorter other than the one from
			// GetListViewItemSorter is assigned.
			if (SortColumn >= 0 || (ListViewItemSorter != null && ListViewItemSorter != GetListViewItemSorter())) {
				base.Sort();
			}
		}

		internal void SaveHeaderInfo() {
			if (IsInitializing) return;
			if (Columns.Count == 0) return;
			if (ViewState != ViewState.Details && ViewState != ViewState.Tile) return;
            // VisibleColumns is rebuilt by collection index, while widths are stored by ShellIndex
            // and skip custom columns.
            var h = m_SpecialFolderViewCache[this.ShellBrowser.FolderIdList];
            h.VisibleColumns = new SHCOLUMNID[Columns.Count];
            foreach (RenneBexColumnHeader cl in Columns) {
                h.VisibleColumns[cl.Index] = cl.ShellColumnId;
            }

            foreach (RenneBexColumnHeader header in Columns) {
                if (header.IsCustomColumn()) continue;
                h.ColumnWidths[header.ShellIndex] = header.Width;
            }
            h.MaxLocalColumnIndex = InternalColumns.MaxShellIndex;
		}

        public void EndInit() {
			if (ShellControlConnector == null) {
				// Checkboxes are switched off before the throw, so the control is left without
				// them whether it throws or only logs.
				if (CheckBoxes) {
					this.CheckBoxes = false;
					if (ShowErrorMessages)
						throw new InvalidOperationException("The ShellControlConnector property has to be assigned to be able to use Checkboxes");
					LogError("The ShellControlConnector property has to be assigned to be able to use CheckBoxes.");
				}
			}
            if (UseSystemFont) SetFont(SystemFonts.IconTitleFont);
			if (!NoFillOnStartup) {
				FullRefresh();
			}
            UpdateColumnBitmaps();
			if (m_InitializedEvent != null) {
				m_InitializedEvent.Invoke(this, new EventArgs());
			}
        }


		protected bool SelectPidl(ItemIdList pPidl) {
			return SelectPidl(pPidl, true);
		}
		protected void SelectAllItemsInternal() {
			this.BeginUpdate();
			this.SuspendLayout();
			try {
				// Index -1 applies the selected state to every item in one call; the finally pairs
				// the update and layout calls even on failure.
				ListViewEx.SetListViewItemState(this.Handle, -1, LVIS.LVIS_SELECTED, LVIS.LVIS_SELECTED);
			} finally {
				this.ResumeLayout();
				this.EndUpdate();
			}
		}

		protected bool SelectPidl(ItemIdList pPidl, bool pEnsureVisible) {
			IListBaseItem item = ItemOfPidl(pPidl);
			if (item is ShellListBaseItem) {
				((ShellListBaseItem)item).Selected = true;
				if (pEnsureVisible) {
					((ShellListBaseItem)item).Focused = true;
					((ShellListBaseItem)item).EnsureVisible();
				}
				// Reports the Selected value read back, or false when no item matches.
				return ((ShellListBaseItem)item).Selected;
			}
			return false;
		}


		protected ShellListBaseItem ItemOfPidl(ItemIdList p_ItemIdList) {
            return FindItemIdList(p_ItemIdList, true);
		}

		protected ShellListBaseItem FindItemIdList(ItemIdList pItemIdList, bool pRelative) {
			if (pItemIdList == null) throw new ArgumentNullException("p_ItemIdList");
			// Relative lookups accept at most one ID list entry.
			if (pRelative)
				if (pItemIdList.Count > 1) throw new ArgumentException("The given ItemIdList must be a relative ItemIdList.");
			foreach (ShellListBaseItem item in Items) {
				if (!(item is ShellListParentFolderItem)) {
					if (pRelative) {
						// An entry with an empty Name but a caption is matched by comparing
						// captions as paths before the PIDL comparison.
						if (pItemIdList.Name == string.Empty && pItemIdList.Caption != string.Empty && ShellBrowser.ComparePaths(pItemIdList.Caption, item.RelativeItemIdList.Caption) == 0)
							return item;
						if (this.ShellBrowser.ComparePidls(pItemIdList, item.RelativeItemIdList, 0) == 0)
							return item;
					} else {
						if (pItemIdList.Equals(item.AbsoluteItemIdList))
							return item;
					}
				}
			}
			return null;
		}

		protected ShellListBaseItem FindPath(string pPath, bool pCaptionOnly) {
			foreach (ShellListBaseItem item in Items) {
				if (!(item is ShellListParentFolderItem)) {
					// Caption-only mode compares item text as paths; otherwise full paths go
					// through PathCollection.SamePath.
					if (pCaptionOnly) {
						if (ShellBrowser.ComparePaths(item.Text, pPath) == 0)
							return item;
					} else {
						if (PathCollection.SamePath(item.FullPath, pPath))
							return item;
					}
				}
			}
			return null;
		}

		
		internal void RenameListViewItem(object sender, EventArgs e) {
			// Only the first selected item enters label edit.
			if (this.SelectedItems.Count > 0) this.SelectedItems[0].BeginEdit();
		}

	}
}
