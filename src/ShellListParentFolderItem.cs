/*
 * Models the parent-folder entry of a shell list: it reports column info as available and its
 * folder contents as always stale, yet returns no column values.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Security.Permissions;

namespace RenneBex
{
    internal class ShellListParentFolderItem : ShellListItem
    {
        /// <summary>
        /// Built on the empty ID list and the ParentFolder resource.
        /// </summary>
        public ShellListParentFolderItem() : base(ItemIdList.EmptyIdList, Resources.ParentFolder, true)
        {
        }

        public override bool ColumnInfoAvailable
        {
            get
            {
                return true;
            }
        }

        internal override bool FolderContentsStale
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns null for every column, whatever pForceLoading is.
        /// </summary>
        public override object GetVariantValue(SHCOLUMNID pColumnId, bool pForceLoading)
        {
            return null;
        }

        internal sealed class Marker
        {
            internal Marker()
            {
            }
        }
    }
}
