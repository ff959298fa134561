/*
 * A details-view list control that shows the host's drives with name, total size, free size and a
 * drawn percentage bar. FullRefresh walks the shell's Drives folder and completes each drive's
 * details. OnAddItem handlers may veto an item, and only drives with nonzero capacity and a
 * drive-letter path are kept. Shell notifications for drive, media and net-share changes rebuild
 * the list, except while a refresh is already running. InitColumns builds the four headers once,
 * and OnDrawSubItem owner-draws the fourth column using thresholds and colors kept mostly in the
 * shared m_Settings object.
 */
namespace RenneBex {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for DriveList.
	/// </summary>
	[ToolboxItem(true)]
	[System.ComponentModel.Description("Use the DriveList to display available drives in the host")]
	[System.Drawing.ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexDriveList16.gif")]
	public partial class DriveList:CustomFileList<DriveListItem> {
		/// <summary>
		/// Holds the warn and error thresholds, most bar colors and the name and free header texts;
		/// the warning color, text color and the size and percentage header texts live in the
		/// separate fields below instead.
		/// </summary>
		private Log.ListControlSettings m_Settings;
		private string m_ColumnSizeText;
		private string m_ColumnFreePercentageText;
		private Color m_PercentBarWarningColor;
		private Color m_PercentTextColor;

		public DriveList() {
			m_Settings = new Log.ListControlSettings();
			// These match the DefaultValue attributes on ErrorLevelPercent (2) and
			// WarnLevelPercent (8), so the designer treats them as unchanged.
			m_Settings.ErrorLevelPercent = 2;
			m_Settings.WarnLevelPercent = 8;
			m_Settings.PercentBorderColor = Color.DarkGray;
			m_Settings.PercentFillColor = Color.WhiteSmoke;
			m_Settings.PercentBarColor = Color.FromArgb(255, 0, 240, 0);
			m_PercentTextColor = Color.Black;
			m_PercentBarWarningColor = Color.Yellow;
			m_Settings.PercentBarErrorColor = Color.Red;
			// The control's own browser is pointed at the Drives folder, and its change notifier
			// is hooked so drive and media events reach m_ShellChangeNotifier_Change.
			this.ShellBrowser.SpecialFolder = ShellFolder.Drives;
			this.ShellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>(m_ShellChangeNotifier_Change);
			AutomaticRefresh = true;
			base.View = View.Details;
			m_Initialized = true;
		}

		/// <summary>
		/// Gets a viewstate with print capability.
		/// </summary>
		/// <value>
		/// The viewstate.
		/// </value>
		protected ViewState ViewState {
			// Always reports the Print view state regardless of any other setting.
			get {
				return ViewState.Print;
			}
		}

		/// <summary>
		/// Gets the view to force by the sl.
        /// </summary>
        /// <value>
        /// The view.
        /// </value>
        protected View View {
			// Always Details, matching the view set in the constructor; the percentage column is
			// only visible in this view.
			get {
				return View.Details;
			}
		}

		/// <summary>
		/// Gets or sets the warn level percent.
		/// </summary>
		/// <value>
		/// The warn level percent.
		/// </value>
		[Description("If the free space on the drive is below this value, the bar will be drawn in yellow.")]
        [Category("ShellBrowser")]
        [DefaultValue(8)]
		public int WarnLevelPercent {
			get {
                return m_Settings.WarnLevelPercent;
			}
			set {
                m_Settings.WarnLevelPercent = value;
			}
		}

        /// <summary>
        /// Gets or sets the error level percent.
        /// </summary>
        /// <value>
        /// The error level percent.
        /// </value>
        [Description("If the free space on the drive is below this value, the bar will be drawn in red.")]
        [Category("ShellBrowser")]
        [DefaultValue(2)]
        public int ErrorLevelPercent {
            get {
                return m_Settings.ErrorLevelPercent;
            }
            set {
                m_Settings.ErrorLevelPercent = value;
            }
        }

        /// <summary>
        /// Drag and drop are always off for drives and are hidden from the property grid.
        /// </summary>
        [Browsable(false)]
        public override bool AllowDrag { get { return false; } }

        [Browsable(false)]
        public override bool AllowDrop { get { return false; } }

		/// <summary>
		/// Create a "Drives" MyComputer ItemList and refresh the listview.
		/// </summary>
		public override void FullRefresh() {
			DriveListItem item;
			// Nothing is listed while initializing or in the designer, so the designer shows an
			// empty list.
			if (this.IsInitializing || this.DesignMode) return;
			InitColumns();
			// While this flag is set, change notifications are ignored, so a refresh cannot
			// re-enter itself; the finally block clears it even when enumeration fails.
			m_IsRefreshing=true;
			try {
				BeginUpdate();
				this.Items.Clear();
				// A fresh ShellBrowser walks the Drives folder one item at a time, moving with
				// Next until it returns false, and is disposed when done.
				using (ShellBrowser sb=new ShellBrowser()) {
					sb.SpecialFolder=ShellFolder.Drives;
					// Any SystemException raised during the walk ends enumeration quietly; drives
					// already added stay in the list.
					try {
						while (true) {
							if (PathCollection.IsDrive(sb.AbsoluteItemIdList.Path)) {
								item=new DriveListItem(sb.AbsoluteItemIdList.Path);
								if (!this.DesignMode) {
									item.CompleteDetails(this);
								}
								AddFileItemEventArgs e=new AddFileItemEventArgs((DriveListItem)item);
								this.OnAddItem(e);
								// A drive is kept only if no handler vetoed it, it reports
								// capacity above zero, and its path has a colon at index 1. For
								// example "C:\" passes, while "\\server\share" has no colon and is
								// dropped.
								if (e.CanAdd && 
									item.TotalBytes>0 &&
									!String.IsNullOrEmpty(item.Path) &&
									item.Path.IndexOf(":",StringComparison.Ordinal)==1) this.Items.Add((DriveListItem)item);				
							}
							if (!sb.Next()) break;
						}
					} catch (SystemException) {
					}
				}
			} finally {
				// Runs on success and failure alike, so BeginUpdate is always paired and the
				// refresh flag is always reset.
				this.EndUpdate();
				m_IsRefreshing=false;
			}
		}

        protected override void CompleteDetails(DriveListItem aItem) {
            if (aItem == null) {
                throw new ArgumentNullException("aItem");
            }
            aItem.CompleteDetails(this);
        }

        /// <summary>
        /// Returns early while initializing and whenever columns already exist, so header texts set
        /// after the first build do not relabel existing columns.
        /// </summary>
        protected override void InitColumns() {
			if (this.IsInitializing) return;
			// Add the columns to the ListView
			if (this.Columns.Count>0) return;
			this.BeginUpdate();
			try {
				// Columns are added in a fixed order: name 0, capacity 1, free 2, percentage 3.
				// Compare and OnDrawSubItem rely on these indices.
				RenneBexColumnHeader header=(RenneBexColumnHeader)this.InternalColumns.AddHeader(SHCOLUMNID.ShellColumnName);
				if (!String.IsNullOrEmpty(this.ColumnNameText)) header.Text=this.ColumnNameText;
				// With checkboxes the name column gets a fixed width of 70, and the header-size
				// autoresize in the finally block is skipped.
				if (this.CheckBoxes) header.Width = 70;
				header=(RenneBexColumnHeader)this.InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFullCapacity);
				if (!String.IsNullOrEmpty(this.ColumnSizeText)) header.Text=this.ColumnSizeText;
				header=(RenneBexColumnHeader)this.InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumeFreeSize);
				if (!String.IsNullOrEmpty(this.ColumnFreeText)) header.Text=this.ColumnFreeText;
				header=(RenneBexColumnHeader)this.InternalColumns.AddHeader(SHCOLUMNID.ShellColumnVolumePercentageOccupied);
				// Without custom text, the header is "% " plus the free column's header; if column
				// 2 reads "Free", this one reads "% Free".
				if (!String.IsNullOrEmpty(this.ColumnFreePercentageText)) header.Text=this.ColumnFreePercentageText;
				else header.Text="% "+this.Columns[2].Text;
				header.TextAlign = HorizontalAlignment.Center;
				header.Width = 200;
			} finally {
                if (!this.CheckBoxes) this.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
                this.DoAutoSizeColumn();
				this.EndUpdate();
			}
			// Raised only after a build that actually created columns; the early returns above
			// skip it.
			this.OnCreateColumns();
			this.UpdateColumnBitmaps();
		}

		/// <summary>
		/// Adds a remote or local file to the listing.
		/// </summary>
		/// <param name="p_Path">The path to the drive.</param>
		/// <returns>
		/// The item that has been added.
		/// </returns>
        public override DriveListItem Add(string p_Path) {
            // Delegates to the three-argument Add overload with fixed flag values.
            return this.Add(p_Path,false,true);
        }

		/// <summary>
		/// No-op method.
		/// </summary>
		protected override void DisplayHeaderContextMenu(object sender) {
		}

		/// <summary>
		/// The method that performs the sorting of the items in the list.
		/// </summary>
		public override int Compare(object x, object y) {
			// Returns 0 (no reordering) when no sort column is set, sorting is None, or either
			// object is not a DriveListItem.
			int ret=0;
			DriveListItem v1 = x as DriveListItem;
			DriveListItem v2 = y as DriveListItem;
			if (this.SortColumn<0) return ret;
			if (this.Sorting==SortOrder.None) return ret;
			if (v1 == null || v2 == null) return ret;
			int direction=this.Sorting==SortOrder.Ascending?1:-1;
            // Columns 1 to 3 compare the numeric values and never return 0. Equal values give
            // -direction, so two 100 GB drives sorted ascending compare as -1.
            switch (SortColumn) {
                case 1:
                    ret = direction * (v1.TotalBytes > v2.TotalBytes ? 1 : -1);
                    break;
                case 2:
                    ret = direction * (v1.AvailableBytes > v2.AvailableBytes ? 1 : -1);
                    break;
                case 3:
                    ret = direction * (v1.AvailablePercent > v2.AvailablePercent ? 1 : -1);
                    break;
                default:
                    // Any other column, including the name column, compares subitem text. An item
                    // missing that subitem or with empty text sorts before one with text, whatever
                    // the sort direction.
                    if (SortColumn < v1.SubItems.Count) {
                        if (!String.IsNullOrEmpty(v1.SubItems[SortColumn].Text)) {
                            if (SortColumn >= v2.SubItems.Count) {
                                ret = 1;
                            } else {
                                if (!String.IsNullOrEmpty(v2.SubItems[SortColumn].Text)) {
                                    // network paths are placed behind local ones
                                    bool network1 = v1.SubItems[SortColumn].Text.StartsWith("\\", StringComparison.Ordinal);
                                    bool network2 = v2.SubItems[SortColumn].Text.StartsWith("\\", StringComparison.Ordinal);
                                    // When exactly one text begins with a backslash, that one goes
                                    // after the other regardless of direction; otherwise a
                                    // culture-aware text comparison is scaled by direction.
                                    if (network1 ^ network2) {
                                        ret = network1 ? 1 : -1;
                                    } else {
                                        ret = direction * string.Compare(v1.SubItems[SortColumn].Text, v2.SubItems[SortColumn].Text, StringComparison.CurrentCulture);
                                    }
                                } else {
                                    ret = 1;
                                }
                            }
                        } else {
                            ret = -1;
                        }
                    } else {
                        ret = -1;
                    }
                    break;
            }
			return ret;
		}

        [System.ComponentModel.Description("The localizable text in the 'name' column header, if this value is null, a localized windows system string is used per default")]
        [Localizable(true)]
        [DefaultValue(null)]
        [Category("ShellBrowser")]
        public string ColumnNameText {
            get {
                return m_Settings.ColumnNameText;
            }
            // Each header-text setter calls InitColumns, which only builds columns when none exist
            // yet.
            set {
                m_Settings.ColumnNameText=value;
                InitColumns();
            }
        }

        [System.ComponentModel.Description("The localizable text in the 'size' column header, if this value is null, a localized windows system string is used per default")]
        [Category("ShellBrowser")]
        [Localizable(true)]
        [DefaultValue(null)]
        public string ColumnSizeText {
            get {
                return m_ColumnSizeText;
            }
            set {
                // Kept in its own field rather than in m_Settings; InitColumns reads it through
                // the property.
                m_ColumnSizeText = value;
                InitColumns();
            }
        }
		
        [System.ComponentModel.Description("The localizable text in the 'free' column header, if this value is null, a localized windows system string is used per default")]
        [DefaultValue(null)]
        [Category("ShellBrowser")]
        [Localizable(true)]
        public string ColumnFreeText {
			get {
                return m_Settings.ColumnFreeText;
			}
			set {
                m_Settings.ColumnFreeText = value;
				InitColumns();
			}
		}

        [Category("ShellBrowser")]
        [Localizable(true)]
        [DefaultValue(null)]
        [System.ComponentModel.Description("The localizable text in the '% free' column header, if this value is null, a localized windows system string is used per default")]
        public string ColumnFreePercentageText {
			get {
                return m_ColumnFreePercentageText;
			}
			set {
                // Kept in its own field; InitColumns uses it for column 3, or derives "% " plus
                // the free header text when it is empty.
                m_ColumnFreePercentageText = value;
				InitColumns();
			}
		}

        [Description("The border color of the percentage bar")]
        [Category("Appearance")]
        public Color PercentBorderColor {
            get {
                return m_Settings.PercentBorderColor;
            }
            set {
                m_Settings.PercentBorderColor = value;
            }
        }

        [Category("Appearance")]
        [Description("The bar color if the percentage is below warning level.")]
        public Color PercentBarWarningColor {
            // Read by OnDrawSubItem when the available percent is at or above the error level but
            // below the warn level.
            get {
                return m_PercentBarWarningColor;
            }
            set {
                m_PercentBarWarningColor = value;
            }
        }

        [Description("The bar color if the percentage is below error level.")]
        [Category("Appearance")]
        public Color PercentBarErrorColor {
            get {
                return m_Settings.PercentBarErrorColor;
            }
            set {
                m_Settings.PercentBarErrorColor = value;
            }
        }

        [Category("Appearance")]
        [Description("The fill color of the free disk space percentage bar")]
        public Color PercentFillColor {
            get {
                return m_Settings.PercentFillColor;
            }
            set {
                m_Settings.PercentFillColor = value;
            }
        }

        [Description("The fill color of the occupied disk space percentage bar")]
        [Category("Appearance")]
        public Color PercentBarColor {
            get {
                return m_Settings.PercentBarColor;
            }
            set {
                m_Settings.PercentBarColor = value;
            }
        }

        [Description("The text color of the percentage bar")]
        [Category("Appearance")]
        public Color PercentTextColor {
            get {
                return m_PercentTextColor;
            }
            set {
                m_PercentTextColor = value;
            }
        }

        /// <summary>
        /// Handles and translates the Shell Change Notification events into something
        /// that the DriveList class understands.  Windows sends both ChangeNotificationEvent.DriveAdd and ChangeNotificationEvent.MediaInsert for
        /// the same insertion of a tape, and sends both ChangeNotificationEvent.DriveRemoved and ChangeNotificationEvent.MediaRemoved when a tape is removed.  
        /// If both are listed, the user will receive two messages.
        /// </summary>
        internal void m_ShellChangeNotifier_Change(object sender, ChangeNotificationEventArgs e) {
            // Notifications that arrive during FullRefresh are dropped, so a refresh does not
            // trigger another.
            if (m_IsRefreshing) return;
            // Every listed event rebuilds the whole list through FullRefresh; all other events are
            // ignored.
            switch (e.Event) {
                case NotificationEvents.DriveAdd:
                case NotificationEvents.MediaInsert:
                case NotificationEvents.DriveRemove:
                case NotificationEvents.MediaRemove:
                case NotificationEvents.NetShare:
                    this.FullRefresh();
                    break;
            }
        }

#region base listview functions

        /// <summary>
        /// Handles the DoubleClick event of the listview
        /// </summary>
        protected override void OnDoubleClick(System.EventArgs e) {
            // With exactly one drive selected, double-click runs the shell's "default"
            // context-menu command for it; otherwise the base handling applies.
            if (SelectedItems.Count==1) {
                DriveListItem item=SelectedItems[0] as DriveListItem;
                if (item==null) return;
                using (ShellBrowser sb=new ShellBrowser(item.AbsoluteItemIdList)) {
                    sb.InvokeContextMenuCommand("default");
                }
            } else {
                base.OnDoubleClick (e);
            }
        }

        /// <summary>
        /// determine if the selected item is a DriveListItem, if so, invoke the shell ChangedEvent
        /// </summary>
        protected override void OnSelectedIndexChanged(System.EventArgs e) {
            base.OnSelectedIndexChanged (e);
            // The connected shell control is told about the drive's item id list only when exactly
            // one DriveListItem is selected.
            if (ShellControlConnector == null) return;
            if (SelectedItems.Count != 1) return;
            DriveListItem current=SelectedItems[0] as DriveListItem;
            if (current==null) return;
            ShellControlConnector.PathChanged(this,current.AbsoluteItemIdList);
        }

        /// <summary>
        /// Handles the base listview OnDrawItem event
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e) {
            // The row is not drawn by default here; each cell is drawn in OnDrawSubItem.
            e.DrawDefault = false;
            base.OnDrawItem (e);
        }

        /// <summary>
        /// Handles the base listview OnDrawSubItem event
        /// </summary>
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e) {
            // Only column 3, the percentage column, is owner-drawn; every other column uses
            // default drawing.
            if (e.ColumnIndex!=3) {
                e.DrawDefault=true;
                base.OnDrawSubItem(e);
                return;
            }
            e.DrawDefault=false;
            base.OnDrawSubItem(e);

            DriveListItem item=e.Item as DriveListItem;
            if (item is DriveListItem==false) return;

            // Bounds come from the item's fourth subitem, the same cell that is being drawn.
            ListViewItem.ListViewSubItem subitem=((DriveListItem)item).SubItems[3];
            Rectangle rect=subitem.Bounds;
            Graphics g=e.Graphics;
            // The cell is inset 1 pixel at each side and 2 at top and bottom; a 200x20 cell
            // becomes a 198x16 rectangle.
            rect=new Rectangle(rect.Left+1,rect.Top+2,rect.Width-2,rect.Height-4);

            // border around subitem portion
            using (Pen pen=new Pen(this.PercentBorderColor)) {
                g.DrawRectangle(pen,rect);
            }

            // The bar length is proportional to the available percent and truncated to whole
            // pixels: with width 198 and 25 percent, 49.5 becomes 49.
            int barlen=(int)(rect.Width*(item.AvailablePercent/100.0));
            Rectangle barrect=new Rectangle(rect.Left+1,rect.Top+1,barlen,rect.Height-1);

            // draw the drive space USED portion
            Color color;
            // The error level is checked before the warn level. With defaults 2 and 8, 1 percent
            // draws in the error color, 5 in the warning color and 30 in PercentBarColor. If the
            // error level is not below the warn level, the warning color never appears.
            if (item.AvailablePercent<ErrorLevelPercent) {
                color=this.PercentBarErrorColor;
            } else if (item.AvailablePercent<WarnLevelPercent) {
                color=this.PercentBarWarningColor;
            } else {
                color=PercentBarColor;
            }
            using (Brush brush=new SolidBrush(color)) {
                g.FillRectangle(brush,barrect);
            }

            // draw the drive space FREE portion
            barrect=new Rectangle(rect.Left+1+barlen,rect.Top+1,rect.Width-1-barlen,rect.Height-1);
            // The remaining width after the bar is filled with PercentFillColor. Bar plus
            // remainder always span rect.Width-1 pixels starting at rect.Left+1.
            using (Brush brush=new SolidBrush(PercentFillColor)) {
                g.FillRectangle(brush,barrect);
            }

            // draw the text
            using (Brush brush=new SolidBrush(PercentTextColor)) {
                SizeF size=g.MeasureString(subitem.Text,Font);
                // The text is centered by halving the leftover space with >>1. A 40-pixel-wide
                // string in a 198-pixel rectangle starts 79 pixels in, and the vertical position
                // is shifted down one extra pixel.
                g.DrawString(subitem.Text,Font,brush,new Point(rect.Left+((rect.Width-(int)size.Width)>>1),1+rect.Top+((rect.Height-(int)size.Height)>>1)));
            }
        }



#endregion
    }
}
