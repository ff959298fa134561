/*
 * Abstracts producing a thumbnail or icon image for a PIDL.
 */
using System.Drawing;

namespace RenneBex
{
    interface IThumbnailExtractor
    {
        Image GetImage(ItemIdList pItemIdList, Size pSize, bool pIconInstead, out Bitmap pBitmapSource);
    }
}
