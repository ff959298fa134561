/*
 * Makes one thumbnail for a shell item by trying three sources in turn: the shell extractor, the
 * ThumbnailUnavailableHandler delegate and, when the icon flag is set, the item's
 * system-image-list icon. The first image that is not null wins; a null result passes on to the
 * next source. ExtractImage gets the extractor through a short-lived ShellBrowser and releases
 * both the COM object and the GDI bitmap it receives.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace RenneBex
{
    /// <summary>
    /// Makes the thumbnail of one shell item: the shell's own (IExtractImage), else the one of the
    /// provider set with ShellBrowser.SetThumbnailProvider, else, if asked for, the item's icon.
    /// </summary>
    internal class ShellThumbnail
    {
        private const int IEIFLAG_ORIGSIZE = 0x0040;
        private const int IEIFLAG_QUALITY = 0x0200;
        /// <summary>
        /// Accepted from GetLocation as meaning the image will be produced later, so Extract is
        /// still called.
        /// </summary>
        private const int E_PENDING = unchecked((int)0x8000000A);

        private readonly Size m_Size;
        private readonly bool m_IconInstead;
        private readonly ItemIdList m_ItemIdList;

        public ShellThumbnail(Size pSize, bool pIconInstead, ItemIdList pItemIdList)
        {
            m_Size = pSize;
            m_IconInstead = pIconInstead;
            m_ItemIdList = pItemIdList;
        }

        /// <summary>
        /// Returns the thumbnail, or null if none can be made. pBitmapSource receives the
        /// unscaled source bitmap where there is one; the caller disposes both.
        /// </summary>
        public Image GetThumbnailBitmap(out Bitmap pBitmapSource)
        {
            pBitmapSource = null;
            if (m_ItemIdList == null || m_ItemIdList.IsInvalid)
                return null;

            Image image = ExtractImage(out pBitmapSource);
            if (image != null)
                return image;

            ThumbnailUnavailableHandler provider = ShellBrowser.ThumbnailUnavailableHandler;
            if (provider != null)
            {
                image = provider(m_ItemIdList.Path, m_Size);
                if (image != null)
                    return image;
            }

            if (!m_IconInstead)
                return null;
            // Example: a 64x32 request has a larger side of 64, which is over 48, so it uses jumbo
            // icons; a 48x48 request uses extra-large icons.
            SystemImageListSize listSize = Math.Max(m_Size.Width, m_Size.Height) > 48 ? SystemImageListSize.JumboIcons : SystemImageListSize.ExtraLargeIcons;
            int iconIndex = SystemImageListHelper.GetIndexFromItemIdList(m_ItemIdList, false, listSize);
            // A negative index means the system image list has no icon for the item.
            if (iconIndex < 0)
                return null;
            return new SystemImageListHelper(listSize).GetIconAsBitmap(iconIndex, m_Size, Color.Empty, true);
        }

        private Image ExtractImage(out Bitmap pBitmapSource)
        {
            pBitmapSource = null;
            IExtractImage extractor;
            // The browser is disposed at once; the extractor reference outlives it and is released
            // in the outer finally.
            using (var browser = new ShellBrowser(m_ItemIdList))
                extractor = browser.GetUIObject(typeof(IExtractImage).GUID) as IExtractImage;
            if (extractor == null)
                return null;

            try
            {
                var location = new StringBuilder(260);
                int priority = 0;
                // Asks for the original size at high quality; flags and size go by reference, so
                // the extractor may change them.
                int flags = IEIFLAG_ORIGSIZE | IEIFLAG_QUALITY;
                var size = new SIZE { cx = m_Size.Width, cy = m_Size.Height };
                // The 32 is the requested colour depth in bits; the size passed is the thumbnail
                // size given to the constructor.
                int hr = extractor.GetLocation(location, location.Capacity, ref priority, ref size, 32, ref flags);
                if (hr < 0 && hr != E_PENDING)
                    return null;

                IntPtr hBitmap;
                if (extractor.Extract(out hBitmap) < 0 || hBitmap == IntPtr.Zero)
                    return null;
                try
                {
                    return ShellControlHelper.FromHbitmap(hBitmap, m_Size, out pBitmapSource);
                }
                finally
                {
                    // The GDI bitmap is deleted even when the conversion throws.
                    DeleteObject(hBitmap);
                }
            }
            finally
            {
                // Reached on every path once an extractor exists, including the early null
                // returns.
                Marshal.ReleaseComObject(extractor);
            }
        }

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
