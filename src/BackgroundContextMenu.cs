/*
 * Builds the menu for the empty area of a ShellListView: a view submenu, a sort submenu, refresh
 * and new folder, all acting on the assigned ListView. Items are created in the constructor with
 * the enum names as text. The shell32 texts replace them on the first opening. Each opening then
 * ticks the current view, rebuilds the sort items from the current columns and enables or disables
 * entries.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// The default background menu of a ShellListView: view mode, sort column, refresh and new
    /// folder. The texts come from shell32 where it has them.
    /// </summary>
    [ToolboxItem(false)]
    public class BackgroundContextMenu : ContextMenuStrip
    {
        private readonly ToolStripMenuItem m_View = new ToolStripMenuItem();
        private readonly ToolStripMenuItem m_SortBy = new ToolStripMenuItem();
        private readonly ToolStripMenuItem m_Refresh = new ToolStripMenuItem();
        private readonly ToolStripMenuItem m_NewFolder = new ToolStripMenuItem();
        /// <summary>
        /// Set by SetTexts so the shell32 lookups run only on the first opening.
        /// </summary>
        private bool m_TextsSet;

        public BackgroundContextMenu()
        {
            // Only these six ViewState values are offered; the other ViewState values get no item.
            foreach (ViewState state in new[] { ViewState.Thumbnails, ViewState.Tile, ViewState.LargeIcons, ViewState.SmallIcons, ViewState.List, ViewState.Details })
            {
                ViewState itemState = state;
                // The Tag holds the ViewState so OnOpening can tick the current mode and SetTexts
                // can pick its text.
                m_View.DropDownItems.Add(new ToolStripMenuItem(state.ToString(), null, (s, e) => ListView.ViewState = itemState) { Tag = state });
            }
            m_Refresh.Click += (s, e) => ListView.FullRefresh();
            m_NewFolder.Click += (s, e) => ListView.CreateDir(null, true);
            Items.AddRange(new ToolStripItem[] { m_View, m_SortBy, m_Refresh, new ToolStripSeparator(), m_NewFolder });
        }

        /// <summary>
        /// The list view the menu acts on; set by ShellListView.BackgroundContextMenu.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ShellListView ListView { get; set; }

        protected override void OnOpening(CancelEventArgs e)
        {
            // The base call raises Opening first, so a handler that cancels there skips the rest
            // of the update.
            base.OnOpening(e);
            if (e.Cancel)
                return;
            // Every handler dereferences ListView, so without one the menu does not open at all.
            if (ListView == null)
            {
                e.Cancel = true;
                return;
            }
            if (!m_TextsSet)
                SetTexts();

            foreach (ToolStripMenuItem item in m_View.DropDownItems)
                item.Checked = (ViewState)item.Tag == ListView.ViewState;

            // Rebuilt on every opening so added or removed columns show up; with zero columns the
            // submenu stays empty and is disabled below.
            m_SortBy.DropDownItems.Clear();
            for (int i = 0; i < ListView.Columns.Count; i++)
            {
                // The for loop shares one i across iterations, so a handler capturing i directly
                // would sort by Columns.Count; each handler gets its own copy.
                int column = i;
                m_SortBy.DropDownItems.Add(new ToolStripMenuItem(ListView.Columns[i].Text, null, (s, args) => ListView.SortColumn = column)
                {
                    Checked = ListView.SortColumn == i
                });
            }
            m_SortBy.Enabled = m_SortBy.DropDownItems.Count > 0;
            // A new folder needs a path to create it in; a null or empty Path disables the item.
            m_NewFolder.Enabled = !string.IsNullOrEmpty(ListView.Path);
        }

        private void SetTexts()
        {
            m_TextsSet = true;
            // Vista and later keep these strings under other resource ids, so the id is chosen by
            // version; the English text is used when shell32 returns none.
            m_View.Text = ShellText(ShellBrowser.IsVistaOrLater ? RES_ID_SHELL32.CTX_VIEW : RES_ID_SHELL32.CTX_VIEW_WIN2K, "&View");
            m_SortBy.Text = ShellText(ShellBrowser.IsWindows7OrLater ? RES_ID_SHELL32.CTX_ARRANGEBY_WIN7 : RES_ID_SHELL32.CTX_ARRANGEBY_XP, Resources.ArrangeIconsBy);
            m_Refresh.Text = ShellText(ShellBrowser.IsVistaOrLater ? RES_ID_SHELL32.CTX_REFRESH : RES_ID_SHELL32.CTX_REFRESH_WIN2K, "&Refresh");
            m_NewFolder.Text = ResourceUtils.ResourceNewFolder;
            foreach (ToolStripMenuItem item in m_View.DropDownItems)
            {
                switch ((ViewState)item.Tag)
                {
                    case ViewState.Thumbnails:
                        item.Text = ShellText(ShellBrowser.IsVistaOrLater ? RES_ID_SHELL32.CTX_VIEW_THUMBNAIL : RES_ID_SHELL32.CTX_VIEW_THUMBNAIL_WIN2K, "T&humbnails");
                        break;
                    case ViewState.Tile:
                        item.Text = ShellText(RES_ID_SHELL32.CTX_VIEW_TILES, "&Tiles");
                        break;
                    case ViewState.LargeIcons:
                        item.Text = ShellText(RES_ID_SHELL32.CTX_VIEW_BIG, "&Large Icons");
                        break;
                    case ViewState.SmallIcons:
                        item.Text = ShellText(RES_ID_SHELL32.CTX_VIEW_SMALL, "S&mall Icons");
                        break;
                    case ViewState.List:
                        item.Text = ShellText(RES_ID_SHELL32.CTX_VIEW_LIST, "&List");
                        break;
                    case ViewState.Details:
                        item.Text = ShellText(RES_ID_SHELL32.CTX_VIEW_DETAILS, "&Details");
                        break;
                }
            }
        }

        private static string ShellText(RES_ID_SHELL32 id, string fallback)
        {
            string text = ShellApi.GetShell32ResourceString(id);
            return string.IsNullOrEmpty(text) ? fallback : text;
        }
    }
}
