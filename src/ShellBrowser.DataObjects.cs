using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RenneBex.IO;
using Path = RenneBex.IO.Path;
using DataObject = System.Windows.Forms.DataObject;
using File = RenneBex.IO.File;
using IDataObject = System.Windows.Forms.IDataObject;

namespace RenneBex
{
    /// <summary>
    /// This class is used as a wrapper around the Win32 shell API.
    /// </summary>
    public partial class ShellBrowser : Component
    {
        protected void Reset()
        {
            _enumIDList = null;
        }

        /// <summary>
        /// Use IconNumber to get the number of the icon for the current object.
        /// </summary>
        [Description("Use IconNumber to get the number of the icon for the current object.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int IconNumber => 
            SystemImageListHelper.GetIndexFromItemIdList(AbsoluteItemIdList, false, SystemImageListSize.SmallIcons);


        /// <summary>
        /// Use SelectedIconNumber to get the number of the 'opened' icon for the current object.
        /// </summary>
        [Description("Use SelectedIconNumber to get the number of the 'opened' icon for the current object.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectedIconNumber =>
            SystemImageListHelper.GetIndexFromItemIdList(AbsoluteItemIdList, true, SystemImageListSize.SmallIcons);

        public string GetInfoTip()
        {
            // The default asks for the slow tip.
            return GetInfoTip(true);
        }

        public string GetInfoTip(bool useSlowInfoTip)
        {
            var queryInfoFlags = new QITIPF();

            var infoText = String.Empty;
            var input = GetUIObject(ShellApi.IID_IQueryInfo) as IQueryInfo;
            // An item without IQueryInfo has no tip, so an empty string is returned.
            if (!(input is IQueryInfo))
            {
                return String.Empty;
            }

            queryInfoFlags = QITIPF.QITIPF_DEFAULT;
            if (useSlowInfoTip)
            {
                // The slow tip may read more of the item and can take longer.
                queryInfoFlags |= QITIPF.QITIPF_USESLOWTIP;
            }

            // Critical error dialogs, such as for a drive with no media, are suppressed while the
            // tip is built.
            using (new ChangeErrorMode(ErrorModes.FailCriticalErrors))
            {
                return ShellApi.Succeeded(((IQueryInfo) input).GetInfoTip(queryInfoFlags, ref infoText)) 
                    ? infoText 
                    : string.Empty;
            }
        }

        /// <summary>
        /// Gets the shell object based on the paths.
        /// </summary>
        /// <param name="riid">The riid.</param>
        /// <returns></returns>
        public object GetUIObject(Guid riid)
        {
            object uiObject = null;

            CheckIfValid(true);

            // The array always has at least one slot, even when no paths are set.
            var itemIdListArray = MultiObjects.Count == 0
                                      ? new ItemIdList[1]
                                      : new ItemIdList[MultiObjects.Count];

            if (MultiObjects.Count > 1)
            {
                // Setting Folder and ObjectName below replaces this browser's current lists. They
                // are saved here and put back in the finally block, so the browser ends up
                // pointing at the same item.
                ItemIdList myItemIdList = ItemIdList;
                ItemIdList myFolderIdList = FolderIdList;

                try
                {
                    for (var i = 0; i <= MultiObjects.Count - 1; i++)
                    {
                        // See if we have a rooted path that is not a drive
                        if (Path.IsPathRooted(MultiObjects[i]) && !PathCollection.IsDrive(MultiObjects[i]))
                        {
                            Folder = PathCollection.IncludeTrailingPathDelimiter(Path.GetPathRoot(MultiObjects[i]));
                            itemIdListArray[i] = ItemIdList.Create(ShellApi.Desktop, MultiObjects[i].Substring(Folder.Length));
                        }
                        else
                        {
                            itemIdListArray[i] = ItemIdList.Create(ShellApi.Desktop, MultiObjects[i]);
                        }

                        // When the path cannot be parsed, the browser resolves it through
                        // ObjectName and copies the list that results. A missing file leaves the
                        // entry invalid.
                        if (itemIdListArray[i].IsInvalid)
                        {
                            try
                            {
                                ObjectName = MultiObjects[i];
                                itemIdListArray[i] = new ItemIdList(ItemIdList);
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                            }
                        }
                    }

                    uiObject = GetUIObject(riid, itemIdListArray);
                }
                finally
                {
                    // Make sure we free the pidls
                    foreach (ItemIdList item in itemIdListArray)
                    {
                        item.Dispose();
                    }

                    ItemIdList = myItemIdList;
                    FolderIdList = myFolderIdList;
                }

                return uiObject;
            }
            else if (MultiObjects.Count == 1)
            {
                ObjectName = MultiObjects[0];
                // A copy is taken after ObjectName has been set, so the array holds this object's
                // list rather than the browser's own instance.
                itemIdListArray[0] = new ItemIdList(this.ItemIdList);

                return GetUIObject(riid, itemIdListArray);
            }
            else
            {
                // No paths were specified
                itemIdListArray[0] = this.ItemIdList;
            }

            return GetUIObject(riid, itemIdListArray);
        }

        /// <summary>
        /// Gets the shell object for the given id lists, which are relative to the current folder
        /// (to the Desktop when no folder is active). Empty slots are skipped.
        /// </summary>
        internal object GetUIObject(Guid riid, ItemIdList[] itemIdLists)
        {
            var pidls = new List<IntPtr>();
            foreach (ItemIdList item in itemIdLists)
            {
                if (item != null && !item.IsInvalid)
                {
                    pidls.Add(item.IdList);
                }
            }

            if (pidls.Count == 0)
            {
                return null;
            }

            IShellFolder folder = Interface ?? ShellApi.Desktop;
            object uiObject;
            if (!ShellApi.Succeeded(folder.GetUIObjectOf(GetWindowHandle(false), pidls.Count, pidls.ToArray(), ref riid, 0, out uiObject)))
            {
                return null;
            }

            return uiObject;
        }

        internal IOleDropTarget GetOleDropTarget()
        {
            return GetUIObject(ShellApi.IID_IDropTarget) as IOleDropTarget;
        }


        /// <summary>
        /// Gets the data object.
        /// </summary>
        /// <returns></returns>
        public DataObject GetDataObject()
        {
            return new System.Windows.Forms.DataObject((object) (GetUIObject(ShellApi.IID_IDataObject) as System.Runtime.InteropServices.ComTypes.IDataObject));
        }

        /// <summary>
        /// Gets the data object from all itemIdLists specified in the pidls parameter.
        /// </summary>
        /// <param name="pidls">Array of itemIdLists.</param>
        /// <returns></returns>
        public DataObject GetDataObject(ItemIdList[] pidls)
        {
            return new System.Windows.Forms.DataObject((object) 
                       (GetUIObject(ShellApi.IID_IDataObject, pidls) as System.Runtime.InteropServices.ComTypes.IDataObject));
        }

        /// <summary>
        /// Gets the dropped item id list.
        /// </summary>
        /// <param name="pDataObject">The data object.</param>
        /// <returns></returns>
        public static ItemIdList GetFirstItemIDListFromDataObject(System.Windows.Forms.IDataObject pDataObject)
        {
            // A limit of 1 stops the walk after the first child.
            var resultt = GetRelativeItemIDListsFromDataObject(pDataObject, 1, out ItemIdList _, null);
            if (resultt.Count <= 0)
            {
                return null;
            }
            return resultt[0];
        }

        public static List<ItemIdList> GetItemIDListsFromDataObject(System.Windows.Forms.IDataObject pDataObject)
        {
            // On Vista or later the items come from a shell item array built from the data object.
            // Older systems parse the CIDA bytes directly.
            if (IsVistaOrLater)
            {
                return IShellItemNative_GetItemIDListsFromDataObject((object) pDataObject as System.Runtime.InteropServices.ComTypes.IDataObject);
            }

            return GetRelativeItemIDListsFromDataObject(pDataObject, 0, out ItemIdList _, null);
        }        
        
        /// <summary>
        /// Get the list of ShellItems from the specified data object
        /// </summary>
        /// <param name="dataObject">The data object to query for ShellItems</param>
        /// <returns>List of shell items, else null</returns>
        static private List<IShellItemNative> GetShellItemsFromDataObject(System.Runtime.InteropServices.ComTypes.IDataObject dataObject)
        {
            List<IShellItemNative> retShellItems = null;
            IShellItemArray shellItemArray = null;

            if (IsVistaOrLater)
            {
                Guid shellItemArrayGuid = ShellApi.IID_IShellItemArray;
                VistaControl.SHCreateShellItemArrayFromDataObject(dataObject, ref shellItemArrayGuid, out shellItemArray);
            }

            if (null != shellItemArray)
            {
                try
                {
                    uint uiItems = 0;
                    shellItemArray.GetCount(out uiItems);

                    // The capacity comes from the count the shell array reports.
                    retShellItems = new List<IShellItemNative>((int) uiItems);

                    // Walk the set of items
                    for (uint uiCurShellItem = 0; uiCurShellItem < uiItems; ++uiCurShellItem)
                    {
                        IShellItemNative curNativeShellItem = null;
                        shellItemArray.GetItemAt(uiCurShellItem, out curNativeShellItem);

                        retShellItems.Add(curNativeShellItem);
                    }
                }
                finally
                {
                    // Don't forget to clean up
                    Marshal.ReleaseComObject(shellItemArray);
                }
            }

            return retShellItems;
        }

        /// <summary>
        /// Get the item id lists of the shell items held by the data object
        /// </summary>
        /// <param name="dataObject">The data object to query for ShellItems</param>
        /// <returns>List of ItemIdList</returns>
        static private List<ItemIdList> IShellItemNative_GetItemIDListsFromDataObject(System.Runtime.InteropServices.ComTypes.IDataObject dataObject)
        {
            List<ItemIdList> itemIdList = new List<ItemIdList>();

            if (!IsVistaOrLater)
            {
                return itemIdList;
            }

            // Pull ShellItems from the data object, an empty list is returned if there are none
            List<IShellItemNative> shellItemList = GetShellItemsFromDataObject(dataObject);
            // The helper returns null when no shell item array could be made. In that case an
            // empty list is returned.
            if ((null != shellItemList) && (shellItemList.Count > 0))
            {
                itemIdList = new List<ItemIdList>(shellItemList.Count);
                foreach (IShellItemNative curShellItem in shellItemList)
                {
                    ItemIdList pidl = ItemIdList.CreateFromShellItem(curShellItem);
                    // Shell items that give no list are skipped, so the result can be shorter than
                    // the number of items.
                    if (null != pidl)
                    {
                        itemIdList.Add(pidl);
                    }
                }
            }
            
            return itemIdList;
        }

        /// <summary>
        /// Gets the dropped item id list.
        /// </summary>
        /// <param name="pDataObject">The data object.</param>
        /// <param name="folderIdList">The folder id list.</param>
        /// <returns></returns>
        public static List<ItemIdList> GetRelativeItemIDListsFromDataObject(IDataObject pDataObject, out ItemIdList folderIdList)
        {
            List<ItemIdList> itemIdList = new List<ItemIdList>();
            GetRelativeItemIDListsFromDataObject(pDataObject, 0, out folderIdList, itemIdList);
            return itemIdList;
        }

        /// <summary>
        /// Get a list of ItemIdList
        /// </summary>
        /// <param name="pDataObject">The object which wraps the HGLOBAL</param>
        /// <param name="maxQueryItems">The maximum number of items to query, zero for no limit</param>
        /// <param name="folderIdList">the output folder's ITEMIDLIST</param>
        /// <param name="outItemIdList">List to be filled with the relative ITEMIDLISTs of the children, or null</param>
        /// <returns>List of ItemIdList</returns>
        private static List<ItemIdList> GetRelativeItemIDListsFromDataObject(System.Windows.Forms.IDataObject pDataObject, int maxQueryItems, out ItemIdList folderIdList, List<ItemIdList> outItemIdList)
        {
            var itemIdList = new List<ItemIdList>();

            if (pDataObject == null)
            {
                throw new ArgumentNullException("pDataObject");
            }

            // "Shell IDList Array" is the clipboard format that holds a CIDA. Windows Forms hands
            // it back as a MemoryStream.
            var shellIdArray = (MemoryStream) pDataObject.GetData("Shell IDList Array");
            if (shellIdArray == null)
            {
                folderIdList = null;
                return itemIdList;
            }

            var maPidls = shellIdArray.ToArray();

            // The header must hold the count and the parent folder offset, and the parent folder PIDL must lie within the data
            if (maPidls.Length < 8 || !IsItemIdListInBuffer(maPidls, BitConverter.ToInt32(maPidls, 4)))
            {
                folderIdList = null;
                return itemIdList;
            }

            // Get a pointer to an CIDA structure
            IntPtr shellIdArrayPtr = Marshal.AllocHGlobal(maPidls.Length);

            // copy the array of bytes to global memory
            Marshal.Copy(maPidls, 0, shellIdArrayPtr, maPidls.Length);

            // The CIDA structure consists of:
            /*
                UINT cidl;         // Count of PIDLS
                UINT aoffset[1];   // Offset to the PIDLS. Technially it's an array
             */
            // Read the count from the CIDA structure
            uint count = (uint) Marshal.ReadInt32(shellIdArrayPtr);

            // Get the offset, this is relative to the pointer, a Int32 is 4 bytes
            // We are assuming that this is the *parent* folder PIDL followed by *ALL* of its children.
            var offsetSize = 4;

            var offset = Marshal.ReadInt32(shellIdArrayPtr, offsetSize);

            // Pointer arithmetic!!!
            IntPtr folderPidlPtr = IntPtr.Add(shellIdArrayPtr, offset);

            // This is a copy, so the folder list does not depend on the global buffer.
            folderIdList = new ItemIdList(ItemIdList.CopyItemIdList(folderPidlPtr)); // copy the parent folders ABSOLUTE ITEMIDLIST

            if (outItemIdList != null)
            {
                // The caller's list is cleared only once the header has passed the checks. On the
                // early returns above it is left as it was.
                outItemIdList.Clear();
            }

            // Zero or a negative value means no limit.
            maxQueryItems = maxQueryItems <= 0 ? Int32.MaxValue : maxQueryItems;

            // aoffset[0] is the parent folder, so the children are aoffset[1] to aoffset[count].
            // That is why the index starts at 1 and runs up to and including count.
            for (var index = 1; (index <= count) && (index <= maxQueryItems); index++)
            {
                offsetSize += 4;

                // Stop when the offset table or the child PIDL runs past the end of the data
                if (offsetSize + 4 > maPidls.Length)
                {
                    break;
                }

                var childOffset = Marshal.ReadInt32(shellIdArrayPtr, offsetSize);
                // A child whose list runs past the data ends the loop. The children already
                // collected are still returned.
                if (!IsItemIdListInBuffer(maPidls, childOffset))
                {
                    break;
                }

                // Apply the next offset which is relative to the CIDA structure
                IntPtr childRelativePtr = IntPtr.Add(shellIdArrayPtr, childOffset);

                // Combine the parent folder and the child to get the ABSOLUTE ITEMIDLIST of the child.
                var ptr = new ItemIdList(ShellApi.NativeMethods.ILCombine(folderPidlPtr, childRelativePtr));
                itemIdList.Add(ptr);

                // We got a child's relative ITEMIDLIST
                if (outItemIdList != null)
                {
                    // The relative child is copied so the entries in the caller's list do not
                    // point into the buffer.
                    outItemIdList.Add(new ItemIdList(ItemIdList.CopyItemIdList(childRelativePtr)));
                }
            }

            Marshal.FreeHGlobal(shellIdArrayPtr);

            return itemIdList;
        }

        /// <summary>
        /// Checks that the ITEMIDLIST starting at the offset, including its terminator, lies within the data.
        /// </summary>
        private static bool IsItemIdListInBuffer(byte[] data, int offset)
        {
            if (offset < 0)
            {
                return false;
            }

            // A long is used so that adding an item size to an offset near Int32.MaxValue cannot
            // wrap around to a negative position.
            long position = offset;
            while (position + 2 <= data.Length)
            {
                // Each item starts with a 2-byte size that counts those 2 bytes too. A size of
                // zero is the list terminator. For example, at offset 20, items of 14 and 10 bytes
                // put the terminator at 44, so the data must be at least 46 bytes long.
                int size = BitConverter.ToUInt16(data, (int) position);
                if (size == 0)
                {
                    return true;
                }

                // A size of 1 cannot even cover its own size field, so the walk would not land on
                // a real item. It is treated as corrupt rather than followed.
                if (size < 2)
                {
                    return false;
                }

                position += size;
            }

            return false;
        }

        /// <summary>
        /// Gets the link target.
        /// </summary>
        /// <param name="pPath">The p path.</param>
        /// <returns></returns>
        public static string GetLinkTarget(string pPath)
        {
            object pathName = null;
            if (pPath == null)
            {
                throw new ArgumentNullException("pPath");
            }

            try
            {
                pathName = ShellApi.GetLinkTarget(pPath);
            }
            catch (NotImplementedException)
            {
                return null;
            }
            catch (InvalidComObjectException)
            {
                return null;
            }

            return (string)pathName;
        }
    }
}
