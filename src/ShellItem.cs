namespace RenneBex
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;
    using RenneBex;
    using RenneBex.IO;


    /// <summary>
    /// Implements the base class that is used to handle a ShellItem
    /// This ShellItem must not be of type ItemIDListRelative,
    /// the pidl must always be absolute.
    /// If a PIDLRelative is wanted then implement a abstraction that returns
    /// a ItemIDListAbsolute based on the PIDLRelative current folder.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("caption={Caption} IconImageIndex={IconImageIndex}")]
    public class ShellItem : IComparable<ShellItem>
    {
        #region constructor

        /// <summary>
        /// Constructor for the ShellItem
        /// </summary>
        /// <param name="p_PIDL">The Pidl of the item, can be null</param>
        public ShellItem(ItemIdList p_PIDL)
        {
            // The id list may be null here, but Caption and IconImageIndex read it later, so those
            // members need a non-null list.
            this.m_PIDL = p_PIDL;

            // The value -1 marks the icon index as not yet loaded, and IconImageIndex uses it to
            // trigger a lookup.
            this.m_IconImageIndex = -1;
        }

        /// <summary>
        /// Constructor for the ShellItem.
        /// This constructor takes a caption string.
        /// </summary>
        /// <param name="p_PIDL">The Pidl of the item, can be null</param>
        /// <param name="p_Caption">The caption</param>
        public ShellItem(ItemIdList p_PIDL, string p_Caption)
        {
            this.m_PIDL = p_PIDL;

            this.m_IconImageIndex = -1;
            // A null caption is allowed; the Caption getter then falls back to the caption of the
            // id list.
            this.m_Caption = p_Caption as string;
        }

        #endregion constructor

        #region property PIDL
        /// <summary>
        /// Returns the PIDL of the ShellItem
        /// </summary>
        public ItemIdList PIDL
        {
            get
            {
                return this.m_PIDL;
            }
        }

        /// <summary>
        /// Keeps the PIDL data variable
        /// </summary>
        private readonly ItemIdList m_PIDL;

        #endregion PIDL

        #region property Caption

        /// <summary>
        /// Returns the caption of the ShellItem
        /// </summary>
        public string Caption
        {
            get
            {
                // The caption is cached on first read; an empty string counts as set and is not
                // looked up again.
                if (this.m_Caption == null)
                {
                    this.m_Caption = this.m_PIDL.Caption as string;
                }

                return this.m_Caption;
            }
        }
        #endregion property Caption

        #region property IconImageIndex
        /// <summary>
        /// Returns the Index of the image from the system image in the imagelist.
        /// If the index is -1 the image is not loaded yet from the shell
        /// </summary>
        public int IconImageIndex
        {
            get
            {
                // if the image index if -1 then its an invalid index
                // force the loading of the image and make it a valid 
                // index from the shell imagelist
                if (this.m_IconImageIndex == -1)
                {
                    // The lookup runs only once per item unless it returns -1 again, in which case
                    // the next read repeats it.
                    this.m_IconImageIndex =
                        SystemImageListHelper.GetIndexFromItemIdList(this.m_PIDL, false, SystemImageListSize.SmallIcons);
                }

                // then return the image index for the item with the specified PIDL
                // either by the System Image List or the buffer the method holds
                return this.m_IconImageIndex;
            }
            set
            {
                // Setting -1 forces the next read to look the index up again; the cached bitmap in
                // SystemImage is not cleared.
                this.m_IconImageIndex = value;
            }
        }
        #endregion property IconImageIndex
        #region variables

        /// <summary>
        /// The image index
        /// </summary>
        private int m_IconImageIndex;

        /// <summary>
        /// The caption
        /// </summary>
        private string m_Caption;

        #endregion

        #region methods

        /// <summary>
        /// Holds a reference to the single shared system imagelist as a member
        /// so whenever it is required, then it is loaded only once.
        /// </summary>
        private static SystemImageListHelper m_SystemImageList;

        /// <summary>
        /// Gets the SystemImageListManager for the List,
        /// will create a new one if it doesnt exist, else
        /// it returns the existing one.
        /// </summary>
        internal static SystemImageListHelper SystemImageList
        {
            get
            {
                // The shared image list is created lazily with no locking, so first use is
                // expected on a single (UI) thread.
                if (m_SystemImageList == null)
                {
                    m_SystemImageList = new SystemImageListHelper();
                    m_SystemImageList.Size = SystemImageListSize.SmallIcons;
                }

                return m_SystemImageList;
            }
        }
        #endregion methods

        #region property SystemImage

        /// <summary>
        /// The System Image of the icon from the file
        /// </summary>
        private Bitmap m_SystemImage;

        /// <summary>
        /// Returns the Icon of the File as a bitmap
        /// </summary>
        public Bitmap SystemImage
        {
            get
            {
                // The bitmap is built only once a valid index exists; while the index is -1, this
                // returns null and later reads try again.
                if (this.m_SystemImage == null && IconImageIndex != -1)
                {
                    this.m_SystemImage = ShellItem.SystemImageList.GetIconAsBitmap(IconImageIndex) as Bitmap;
                }

                return this.m_SystemImage;
            }
        }
        #endregion property SystemImage

        #region methods IComparable
        /// <summary>
        /// This method is used to compare a index to another index
        /// </summary>
        public int CompareTo(ShellItem other)
        {
            if (other == null)
            {
                // A null other sorts after this item, because a negative result means this item
                // comes first.
                return -1;
            }

            // The order comes only from the id lists, so two items with different captions but
            // equal lists compare as equal.
            return this.PIDL.CompareTo(other.PIDL);
        }
        #endregion methods IComparable
    }
}
