/*
 * A list-view item for one shell object that keeps a relative item id list, an optional absolute
 * one and a folder flag, and fills in its icon, thumbnail, colours, tooltip, column texts and
 * overlay lazily. CompleteDetailsOnly runs under a lock on the item and is guarded by
 * DetailsCompleted. When the icon index comes back as 0 on a first pass, it re-runs itself through
 * InvokeCompleteDetails on the view's UI thread. RefreshDetails reads column texts and icons once,
 * guarded by ColumnInfoAvailable. GetVariantValue later serves the raw column values that
 * RefreshDetails cached in VariantColumnTexts.
 */
namespace RenneBex {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;

    using System.Windows.Forms;

    /// <summary>
    /// Provides a class encapsulates all neccessary informations about an item
    /// inside a <see cref="ShellListView" />.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("FullPath={FullPath} IsFolder={IsFolder} Checked={CheckState}")]
    public partial class ShellListItem : ShellListBaseItem, IShellItem {
        /// <summary>
        /// Set only by the constructor and exposed read-only through IsFolder.
        /// </summary>
        private bool m_IsFolder;
        /// <summary>
        /// Starts as true in the constructor and is read and written only through m_AddedInvoked.
        /// </summary>
        private bool m_AddedCompleted;
        /// <summary>
        /// Stored and returned through m_SetListItem; nothing in this class invokes it.
        /// </summary>
        private WaitCallback m_SetItemCallback;

#region Constructors and Destructors

        /// <summary>
        /// Passes a null absolute list, so CompleteDetails resolves the item through the view's
        /// folder plus the relative list, and ReloadItemIdList can build the absolute list later.
        /// </summary>
        public ShellListItem(ItemIdList p_ItemIdList, string p_Text, bool p_IsFolder) : this(null, p_ItemIdList, p_Text, p_IsFolder) {
        }

        public ShellListItem(ItemIdList p_AbsoluteItemIdList, ItemIdList p_ItemIdList, string p_Text, bool p_IsFolder) : base(p_Text) {
            this.m_AddedCompleted = true;
            this.m_AbsoluteItemIdList = p_AbsoluteItemIdList;
            this.m_RelativeItemIdList = p_ItemIdList;
            this.m_IsFolder = p_IsFolder;
        }
#endregion Constructors and Destructors

#region Properties
        /// <summary>
        /// Returns null when the item is not in a list, but throws InvalidCastException if the
        /// owning list is not a ShellListView.
        /// </summary>
        public ShellListView ListView { get { return (ShellListView)base.ListView; } }
#endregion Properties

#region Methods

        /// <summary>
        /// Returns false for non-folders or detached items; otherwise returns true once
        /// CreateDirectory has been called, so true reports that creation was attempted.
        /// </summary>
        public bool CreateFolder(string p_FolderName) {
            if (!(IsFolder && ListView != null)) return false;
            string FullName = IO.Path.Combine(FullPath, p_FolderName);
            ShellApi.NativeMethods.CreateDirectory(FullName, ListView.ShowErrorMessages);
            return true;
        }

        /// <summary>
        /// The data object is taken before the using block disposes the browser built from
        /// AbsoluteItemIdList.
        /// </summary>
        public DataObject GetDataObject() {
            using (ShellBrowser pShellBrowser = new ShellBrowser(AbsoluteItemIdList)) {
                return (DataObject)pShellBrowser.GetDataObject();
            }
        }

        /// <summary>
        /// Without p_Reset, RefreshDetails returns at once whenever ColumnInfoAvailable is already
        /// set.
        /// </summary>
        internal void RefreshColumnInfo(bool p_Reset) {
            if (p_Reset) InvalidateDetails();
            RefreshDetails();
        }

        /// <summary>
        /// Passes false, so a first pass that gets icon index 0 is deferred through
        /// InvokeCompleteDetails.
        /// </summary>
        public override void CompleteDetails(CysarenBaseShellListView listView) {
            CompleteDetailsOnly(listView, AbsoluteItemIdList, false);
        }

        /// <summary>
        /// Silently drops the request when there is no view, its handle is not created yet, or it
        /// is disposing. Otherwise it calls CompleteDetailsOnly with true, either queued via
        /// BeginInvoke or directly on the UI thread. The true stops the icon-0 check from
        /// redirecting again.
        /// </summary>
        private void InvokeCompleteDetails(CysarenBaseShellListView p_ListView, ItemIdList p_AbsoluteItemIdList) {
            if (p_ListView == null) return;
            if (!p_ListView.IsHandleCreated) return;
            if (p_ListView.Disposing) return;
            if (p_ListView.InvokeRequired) {
                p_ListView.BeginInvoke(new InvokeCompleteDetailsDelegate(CompleteDetailsOnly), new object[] { p_ListView, p_AbsoluteItemIdList, true });
                return;
            }
            CompleteDetailsOnly(p_ListView, p_AbsoluteItemIdList, true);
        }

        /// <summary>
        /// The lock serializes concurrent completions of the same item, and the DetailsCompleted
        /// check inside it makes the work run once. DetailsCompleted is set only at the very end,
        /// so an early return or exception leaves the item open to a later retry.
        /// </summary>
        internal void CompleteDetailsOnly(CysarenBaseShellListView p_ListView, ItemIdList p_AbsoluteItemIdList, bool p_BeginInvoke) {
            if (p_ListView == null) throw new ArgumentNullException("listView");
            if ((p_AbsoluteItemIdList != null) && p_AbsoluteItemIdList.IsInvalid) return;
            lock (this) {
                if (DetailsCompleted) return;
                ShellListView listView = p_ListView as ShellListView;
                // listView is null when the view is some other CysarenBaseShellListView subtype,
                // and the item is then skipped.
                if (!(listView is ShellListView)) return;
                ShellListBaseItem.Details lvi_Details = new ShellListBaseItem.Details();
                bool pIsParentFolderItem = this is ShellListParentFolderItem;
                using (ShellBrowser pShellBrowser = new ShellBrowser()) {
                    // A non-null absolute list is used as is. Otherwise the item is located by
                    // combining the view's current folder with the relative list.
                    if (p_AbsoluteItemIdList != null) {
                        pShellBrowser.AbsoluteItemIdList = p_AbsoluteItemIdList;
                    } else {
                        pShellBrowser.FolderIdList = listView.FolderIdList;
                        pShellBrowser.ItemIdList = m_RelativeItemIdList;
                    }
                    lvi_Details.ToolTipText = string.Empty;
                    var pImageIndex = pShellBrowser.IconNumber;
                    // For example, a background call gets icon 0 and queues a UI-thread call with
                    // true, which then proceeds even if the index is still 0. Returning here
                    // leaves DetailsCompleted false so that queued call can do the work.
                    if ((pImageIndex == 0) && !p_BeginInvoke) {
                        InvokeCompleteDetails(p_ListView, p_AbsoluteItemIdList);
                        return;
                    }
                    var imgList = listView.thumbNailImageList;
                    var imagehelper = listView.m_LargeImageListHelper;
                    bool showThumbnails = (listView.ViewState == ViewState.Thumbnails);
                    // In thumbnail mode the item's image index is cleared to -1, and the rendered
                    // bitmap goes to InvokeSetThumbnailImage. The finally block disposes the
                    // bitmap as soon as that call returns.
                    if ((!pIsParentFolderItem) && showThumbnails) {
                        Bitmap pIconAsBitmap = imagehelper.GetIconAsBitmap(pImageIndex, imgList.ImageSize, listView.ThumbnailBorderColor, listView.ViewState == ViewState.ExtraLargeIcons);
                        try {
                            lvi_Details.ImageIndex = -1;
                            InvokeSetThumbnailImage(imgList, pIconAsBitmap, pShellBrowser);
                        } finally {
                            if (pIconAsBitmap != null) pIconAsBitmap.Dispose();
                        }
                    } else if (!pIsParentFolderItem) {
                        lvi_Details.ImageIndex = pImageIndex;
                    }
                    // The parent-folder entry gets the folder path as its tooltip, or the special
                    // folder's name when the path is empty.
                    if (pIsParentFolderItem) {
                        Int32 pIndex = -1;
                        lvi_Details.ToolTipText = string.IsNullOrEmpty(pShellBrowser.Folder) ? pShellBrowser.SpecialFolder.ToString() : pShellBrowser.Folder;
                        if (listView.ViewState == ViewState.Thumbnails) {
                            Bitmap pBitmap;
                            pBitmap = imagehelper.GetIconAsBitmap(SystemImageListHelper.GetFolderIconNumber(false, SystemImageListSize.LargeIcons), imgList.ImageSize, listView.ThumbnailBorderColor, listView.ViewState == ViewState.ExtraLargeIcons);
                            try {
                                // If the browser can move to the parent, the parent's thumbnail is
                                // set. Otherwise the generic folder bitmap is added to the
                                // thumbnail list and its new index is used.
                                if (pShellBrowser.SelectParent()) {
                                    InvokeSetThumbnailImage(imgList, pBitmap, pShellBrowser);
                                } else {
                                    pIndex = imgList.Images.Add(pBitmap, Color.Transparent);
                                }
                            } finally {
                                if (pBitmap != null) pBitmap.Dispose();
                            }
                        } else {
                            pIndex = SystemImageListHelper.GetFolderIconNumber(false, SystemImageListSize.SmallIcons);
                        }
                        // Indices of 0 or below, including the -1 left by the thumbnail path, keep
                        // the item's existing image index.
                        if (pIndex > 0) {
                            lvi_Details.ImageIndex = pIndex;
                        }
                    } else {
                        // The check state is refreshed on the UI thread, queued with BeginInvoke
                        // when called from another thread.
                        if (listView.CheckBoxes) {
                            if (listView.InvokeRequired) {
                                listView.BeginInvoke(new MethodInvoker(RefreshCheckStateDelegate));
                            } else {
                                RefreshCheckState();
                            }
                        }
                        // Color.Empty means no colour is configured. Because the encrypted check
                        // runs second, an item that is both compressed and encrypted ends up with
                        // the encrypted colour.
                        if (pShellBrowser.IsCompressed()) {
                            if (listView.ShowColorCompressed != Color.Empty) {
                                this.ForeColor = listView.ShowColorCompressed;
                            }
                        }
                        if (pShellBrowser.IsEncrypted()) {
                            if (listView.ShowColorEncrypted != Color.Empty) {
                                this.ForeColor = listView.ShowColorEncrypted;
                            }
                        }
                        // The item is drawn ghosted when the ghosted/hidden attribute mask
                        // matches.
                        if (pShellBrowser.HasAttributes(SFGAOF.SFGAO_GHOSTED | SFGAOF.SFGAO_HIDDEN)) {
                            lvi_Details.Ghosted = true;
                        }
                    }
                }
                // Column texts are read before the collected details are pushed to the list, and
                // DetailsCompleted is set last.
                RefreshDetails();
                this.InvokeSetDetails((System.Windows.Forms.ListView)p_ListView, lvi_Details);
                DetailsCompleted = true;
            }
        }

        /// <summary>
        /// Out-of-range positions are ignored. Otherwise the cached variant values are shifted left
        /// to stay aligned with the sub-items. For example, values [a,b,c,d] with position 1 become
        /// [a,c,d].
        /// </summary>
        protected internal override void RemoveSubItem(int pPosition) {
            if (pPosition < 0) return;
            if (pPosition > SubItems.Count - 1) return;
            SubItems.RemoveAt(pPosition);
            object[] pTexts = VariantColumnTexts;
            for (int i = pPosition + 1; i < pTexts.Length; i++) {
                pTexts[i - 1] = pTexts[i];
            }
            Array.Resize(ref pTexts, pTexts.Length - 1);
            VariantColumnTexts = pTexts;
        }

        /// <summary>
        /// Builds the absolute list only once, and only while the item belongs to a view, from that
        /// view's current folder.
        /// </summary>
        internal override void ReloadItemIdList() {
            if (m_AbsoluteItemIdList != null) return;
            if (ListView == null) return;
            m_AbsoluteItemIdList = ListView.FolderIdList.Concat(m_RelativeItemIdList);
        }

#region InitialReadColumnInfo
        /// <summary>
        /// -1 means every column.
        /// </summary>
        internal override void RefreshDetails() {
            RefreshDetails(-1);
        }
        /// <summary>
        /// Reads the column informations, the icon and the overlay icon.
        /// </summary>
        internal override void RefreshDetails(int pColumnIndex) {
            // ColumnInfoAvailable is also set after a single-column read, so any later call
            // returns here until it is cleared.
            if (ColumnInfoAvailable) return;
            if ((ShellListView == null) || (ShellListView.FolderIdList == null)) return;
            // Always resolves the item from the view's folder plus the relative list, not from
            // m_AbsoluteItemIdList.
            using (ShellBrowser pShellBrowser = new ShellBrowser(this.ShellListView.FolderIdList.Concat(RelativeItemIdList))) {
                if ((this.ShellListView.ViewState == ViewState.Details) || (this.ShellListView.ViewState == ViewState.Tile)) {
                    EnsureSubItems(this.ShellListView);
                    // Starts at 1 because column 0 shows the item's own text. Custom columns and,
                    // when an index is given, all other columns are skipped.
                    for (Int32 i = 1; i < this.ShellListView.Columns.Count; i++) {
                        if ((pColumnIndex >= 0) && (i != pColumnIndex)) continue;
                        if (this.ShellListView.IsCustomColumn(i)) continue;
                        // The column header's Tag must hold a boxed Int32 shell column number, or
                        // the unboxing cast throws.
                        Int32 pColumnNumber = (Int32)(this.ShellListView.Columns[i]).Tag;
                        // On Vista or later the raw value is stored in VariantColumnTexts[i]
                        // through the out argument, which is where GetVariantValue reads it from.
                        if (ShellBrowser.IsVistaOrLater) {
                            SHCOLUMNID pShColumnId = pShellBrowser.GetShColumnIdFromColumnNumber(pColumnNumber);
                            SubItems[i].Text = pShellBrowser.GetColumnText(pShColumnId, false, out VariantColumnTexts[i]);
                        } else {
                            SubItems[i].Text = pShellBrowser.GetColumnText(pColumnNumber, false);
                        }
                    }
                }
                if (this.ShellListView.ViewState != ViewState.Thumbnails) {
                    Int32 pIconNumber;
                    if (pShellBrowser.IsFolder) {
                        // Details and List views take the small folder icon, and the other
                        // non-thumbnail views take the large one. Files get the default file icon.
                        pIconNumber = SystemImageListHelper.GetFolderIconNumber(false, ((this.ShellListView.ViewState == ViewState.Details) || (this.ShellListView.ViewState == ViewState.List)) ? SystemImageListSize.SmallIcons : SystemImageListSize.LargeIcons);
                    } else {
                        pIconNumber = SystemImageListHelper.GetFileDefaultIconNumber();
                    }
                    SetImageIndex(pIconNumber);
                }
                if (this.ShellListView.ShowOverlayIcons) {
                    Int32 pOverlayIconNumber = pShellBrowser.GetOverlayIndex();
                    // Any negative overlay index is normalised to -1.
                    if (pOverlayIconNumber > -1) {
                        OverlayImage = pOverlayIconNumber;
                    } else {
                        OverlayImage = -1;
                    }
                }
            }
            ColumnInfoAvailable = true;
        }
#endregion InitialReadColumnInfo
#endregion Methods

#region ()Type Methods
        public bool IsParentFolderItem {
            get { return (this is ShellListParentFolderItem); }
        }
        /// <summary>
        /// Before Vista, and for the name column, the item text is returned. Otherwise a cached
        /// value is returned only when columns were read and the column maps to a
        /// RenneBexColumnHeader whose index is inside the cache. Every other case falls back to the
        /// base class.
        /// </summary>
        public override Object GetVariantValue(SHCOLUMNID pColumnId, Boolean pForceLoading) {
            if (!ShellBrowser.IsVistaOrLater) {
                return Text;
            }
            if (pColumnId == SHCOLUMNID.ShellColumnName) {
                return Text;
            }
            if (ShellListView != null) {
                if ((ShellListView.InternalColumns != null) && ColumnInfoAvailable && (m_VariantColumnTexts != null)) {
                    int nn = -1;
                    var pCol = ShellListView.InternalColumns.GetColumnBySHColumnID(pColumnId);
                    if (pCol is RenneBexColumnHeader) {
                        nn = (pCol as RenneBexColumnHeader).Index;
                    }
                    if ((nn >= 0) && (m_VariantColumnTexts.Length > nn)) {
                        return m_VariantColumnTexts[nn];
                    }
                }
            }
            return base.GetVariantValue(pColumnId, pForceLoading);
        }
#endregion ()Type Methods

#region +Type Properties
        public ShellListView ShellListView {
            get { return base.ShellListView as ShellListView; }
        }

        /// <summary>
        /// A virtual wrapper over m_AddedCompleted, so subclasses can replace how this flag is
        /// stored.
        /// </summary>
        internal virtual bool m_AddedInvoked {
            get { return m_AddedCompleted; }
            set { m_AddedCompleted = value; }
        }
        /// <summary>
        ///     Gets <b>true</b> if the <see cref="ShellListView"/> item is a folder, otherwise <b>false</b>.
        /// </summary>
        public Boolean IsFolder {
            get { return m_IsFolder; }
        }
#endregion +Type Properties
        internal WaitCallback m_SetListItem
        {
            get { return m_SetItemCallback; }
            set { m_SetItemCallback = value; }
        }

        /// <summary>
        /// Exists so RefreshCheckState can be queued with BeginInvoke as a parameterless
        /// MethodInvoker.
        /// </summary>
        private void RefreshCheckStateDelegate() {
            RefreshCheckState();
        }
    }
}
