#region Using Directives

using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using RenneBex.Design;

#endregion

namespace RenneBex {
    #region CustomFileListItem

    /// <summary>
    /// Represents an item that is ready to be used in a custom
    /// list, shell list or a shell combo boxes.
    /// </summary>
    [Serializable()]
    public abstract class CustomFileListItem : ShellListBaseItem {
        private String m_Path;
        protected long m_FileSize = -1;
        private Boolean m_IsSlow;
        private Boolean? m_IsFolder;

        #region Constructors

        protected CustomFileListItem() : base(String.Empty) {
        }

        protected CustomFileListItem(String p_Caption) : base(p_Caption) {
        }
        #endregion

        #region Abstract Methods

        /// <summary>
        /// Implement to load the image of the item on the item data from a thread pool thread.
        /// </summary>
        public abstract void AcquireImageIndecesViaThreadPool();
        #endregion

        #region Protected Methods

        internal override void ReloadItemIdList() {
            Debug.Assert(m_AbsoluteItemIdList != null || !String.IsNullOrEmpty(Path));

            m_AbsoluteItemIdList = m_AbsoluteItemIdList == null ? m_AbsoluteItemIdList = new ItemIdList(Path) : m_AbsoluteItemIdList;

            m_RelativeItemIdList = m_AbsoluteItemIdList.LastPart();
        }

        internal void CopyIdlPointers(ItemIdList idl) {
            if (m_AbsoluteItemIdList != null) {
                m_AbsoluteItemIdList.Dispose();
            }
            m_AbsoluteItemIdList = idl;

            if (m_RelativeItemIdList != null) {
                m_RelativeItemIdList.Dispose();
            }
            m_RelativeItemIdList = m_AbsoluteItemIdList.LastPart();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Specifies the file system path of the item.
        /// </summary>
#if NETCF
        [TypeConverter(typeof(ShellFolderConverter))]
#else
        [Editor(typeof(PathEditor), typeof(System.Drawing.Design.UITypeEditor))]
#endif
        public virtual String Path {
            get { return m_Path; }
            set {
                if (m_Path == value) return;

                m_Path = value;

                this.m_AbsoluteItemIdList = null;
                this.m_RelativeItemIdList = null;
                this.m_IsFolder = null;
            }
        }

        /// <summary>
        /// Gets or sets the file size of the item.
        /// </summary>
        [Browsable(false)]
        public virtual long FileSize {
            get { return m_FileSize; }
            set { m_FileSize = value; }
        }

        internal Boolean IsSlow {
            get { return m_IsSlow; }
            set { m_IsSlow = value; }
        }

        internal Boolean IsFolder {
            get {
                if (m_IsFolder == null) {
                    m_IsFolder = m_AbsoluteItemIdList == null ? global::RenneBex.IO.Directory.Exists(Path) : m_AbsoluteItemIdList.IsFolder;
                }
                return (Boolean)m_IsFolder;
            }
            set { m_IsFolder = value; }
        }

        internal Boolean ExistenceCheckPending { get; set; }

        internal String ParentPath {
            get { return m_AbsoluteItemIdList == null ? PathCollection.GetParentPathFromPath(Path) : m_AbsoluteItemIdList.ParentPath; }
        }
        #endregion
    }
    #endregion
}
