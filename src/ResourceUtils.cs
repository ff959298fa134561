namespace RenneBex
{
    /// <summary>
    /// Localized names: the strings of shell32 where it has them, otherwise the library's own
    /// resources.
    /// </summary>
    internal static class ResourceUtils
    {
        internal static string ResourceNewFolder
        {
            get
            {
                return ShellString(ShellBrowser.IsVistaOrLater ? RES_ID_SHELL32.NEW_FOLDER_VISTA : RES_ID_SHELL32.NEW_FOLDER)
                    ?? Resources.NewFolder;
            }
        }

        internal static string ResourceNewShortcut
        {
            get { return ShellString(RES_ID_SHELL32.NEW_SHORTCUT) ?? Resources.NewShortcut; }
        }

        internal static string ResourceControlPanel
        {
            get { return ShellString(RES_ID_SHELL32.CONTROL_PANEL) ?? Resources.ControlPanel; }
        }

        internal static string ResourceAllControlPanelElements
        {
            get { return ShellString(RES_ID_SHELL32.ALL_CONTROL_PANEL_ITEMS) ?? Resources.AllControlPanelItems; }
        }

        /// <summary>
        /// Returns the shell32 string without its menu accelerator ('&amp;'), or null where shell32
        /// has none.
        /// </summary>
        private static string ShellString(RES_ID_SHELL32 id)
        {
            string text = ShellApi.GetShell32ResourceString(id);
            return string.IsNullOrEmpty(text) ? null : text.Replace("&", string.Empty);
        }
    }
}
