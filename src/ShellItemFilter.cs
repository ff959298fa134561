/*
 * Holds the show/hide switches and a file-name regex that decide which shell items a view lists,
 * and raises FilterChanged whenever one of them really changes. Boolean setters go through Set,
 * which ignores a write of the current value. FilePatternFilter turns its pattern into the regex
 * through ShellBrowser.Filter2Regex, and assigning FilterRegex directly blanks the pattern.
 * IsIncluded first asks IsSet whether any criterion can exclude anything. It then joins the
 * relative id list to the browser's current folder so attribute and special-folder checks see a
 * full list, applies the checks in a fixed order and disposes the list it joined.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace RenneBex
{
    /// <summary>
    /// Filter criteria for the items a shell view shows. Every change raises FilterChanged.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ShellItemFilter
    {
        /// <summary>
        /// All show switches start true and FileSystemOnly starts false, matching the DefaultValue
        /// attributes, so a new filter excludes nothing and IsSet returns false.
        /// </summary>
        private bool m_ShowHidden = true;
        private bool m_ShowNethood = true;
        private bool m_ShowFiles = true;
        private bool m_ShowFolders = true;
        private bool m_ShowRecycleBin = true;
        private bool m_FileSystemOnly;
        private string m_FilePatternFilter = string.Empty;
        /// <summary>
        /// Null means names are not tested; it is set from the pattern by FilePatternFilter or
        /// assigned directly through FilterRegex.
        /// </summary>
        private Regex m_FilterRegex;

        public event EventHandler FilterChanged;

        /// <summary>
        /// The browser whose current folder holds the items passed to IsIncluded.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ShellBrowser ShellBrowser { get; set; }

        /// <summary>
        /// Internal alias of ShellBrowser; reading or writing either one touches the same
        /// auto-property.
        /// </summary>
        internal ShellBrowser Host
        {
            get { return ShellBrowser; }
            set { ShellBrowser = value; }
        }

        [DefaultValue(true)]
        [Description("If set to 'true', hidden elements will also be shown")]
        public bool ShowHidden
        {
            get { return m_ShowHidden; }
            set { Set(ref m_ShowHidden, value); }
        }

        [DefaultValue(true)]
        [Description("If set to 'false', the Network Neighbourhood will be hidden")]
        public bool ShowNethood
        {
            get { return m_ShowNethood; }
            set { Set(ref m_ShowNethood, value); }
        }

        [DefaultValue(true)]
        [Description("If set to true, files will be shown")]
        public bool ShowFiles
        {
            get { return m_ShowFiles; }
            set { Set(ref m_ShowFiles, value); }
        }

        [DefaultValue(true)]
        [Description("If set to true, folders will be shown")]
        public bool ShowFolders
        {
            get { return m_ShowFolders; }
            set { Set(ref m_ShowFolders, value); }
        }

        [DefaultValue(true)]
        [Description("If set to true, the recycle bin will be shown")]
        public bool ShowRecycleBin
        {
            get { return m_ShowRecycleBin; }
            set { Set(ref m_ShowRecycleBin, value); }
        }

        [DefaultValue(false)]
        [Description("If set to true, only file system objects will be shown")]
        public bool FileSystemOnly
        {
            get { return m_FileSystemOnly; }
            set { Set(ref m_FileSystemOnly, value); }
        }

        /// <summary>
        /// File name patterns such as "*.png;*.jpg"; folders are not filtered by them.
        /// </summary>
        [DefaultValue("")]
        [Description("Allows you to filter objects by filename patterns. E.g. '*.png;*.jpg'")]
        public string FilePatternFilter
        {
            get { return m_FilePatternFilter; }
            set
            {
                // Null is stored as empty, so the getter never returns null; an unchanged pattern
                // returns here without rebuilding the regex or raising the event.
                value = value ?? string.Empty;
                if (value == m_FilePatternFilter)
                    return;
                m_FilePatternFilter = value;
                // The regex is rebuilt before the event fires, so handlers already see the new
                // FilterRegex.
                m_FilterRegex = ShellBrowser.Filter2Regex(value);
                OnFilterChanged();
            }
        }

        /// <summary>
        /// The regular expression file names must match; setting it directly clears
        /// FilePatternFilter.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Regex FilterRegex
        {
            get { return m_FilterRegex; }
            set
            {
                // Unlike the other setters, this one raises FilterChanged even when the same regex
                // is assigned again.
                m_FilterRegex = value;
                m_FilePatternFilter = string.Empty;
                OnFilterChanged();
            }
        }

        /// <summary>
        /// True when any criterion can leave items out.
        /// </summary>
        public bool IsSet()
        {
            // FilePatternFilter itself is not checked; a pattern only counts through the regex it
            // produced.
            return !m_ShowHidden || !m_ShowNethood || !m_ShowFiles || !m_ShowFolders || !m_ShowRecycleBin
                || m_FileSystemOnly || m_FilterRegex != null;
        }

        /// <summary>
        /// Checks an item of the ShellBrowser's current folder (relative id list) against the
        /// criteria.
        /// </summary>
        public bool IsIncluded(ItemIdList pItemIdList)
        {
            // This check comes before IsSet, so a null or invalid list is excluded even when no
            // criterion is set.
            if (pItemIdList == null || pItemIdList.IsInvalid)
                return false;
            if (!IsSet())
                return true;

            // Without a browser, or with an invalid folder list, the relative list is checked as
            // given; otherwise Concat builds a new absolute list, which the finally block
            // disposes.
            ItemIdList folder = ShellBrowser == null ? null : ShellBrowser.FolderIdList;
            ItemIdList item = folder == null || folder.IsInvalid ? pItemIdList : folder.Concat(pItemIdList);
            try
            {
                if (!m_ShowHidden && item.HasAttributes(SFGAOF.SFGAO_HIDDEN))
                    return false;
                if (!m_ShowRecycleBin && item.IsSpecialFolder(ShellFolder.BitBucket))
                    return false;
                if (!m_ShowNethood && item.IsSpecialFolder(new ShellFolder[] { ShellFolder.Network, ShellFolder.Nethood }))
                    return false;
                if (m_FileSystemOnly && !item.HasAttributes(SFGAOF.SFGAO_FILESYSTEM) && !item.HasAttributes(SFGAOF.SFGAO_FILESYSANCESTOR))
                    return false;
                // The hidden, recycle bin, network and file-system checks above can still exclude
                // a folder. Past them, ShowFolders alone decides, so neither ShowFiles nor the
                // regex ever hides a folder.
                if (item.IsFolder)
                    return m_ShowFolders;
                if (!m_ShowFiles)
                    return false;
                if (m_FilterRegex == null)
                    return true;
                string name = item.Name;
                // Caption is tested when Name is null or empty; Match searches anywhere in the
                // string unless the regex itself is anchored.
                return m_FilterRegex.Match(string.IsNullOrEmpty(name) ? item.Caption : name).Success;
            }
            finally
            {
                // Only the list made by Concat is disposed; the caller's pItemIdList stays open.
                if (!ReferenceEquals(item, pItemIdList))
                    item.Dispose();
            }
        }

        protected virtual void OnFilterChanged()
        {
            FilterChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Used by every boolean setter: assigning true to a switch that is already true neither
        /// stores anything nor raises the event.
        /// </summary>
        private void Set(ref bool field, bool value)
        {
            if (field == value)
                return;
            field = value;
            OnFilterChanged();
        }
    }
}
