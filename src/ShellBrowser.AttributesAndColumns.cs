/*
 * Wraps a shell folder and its current item: moving into a folder, turning wildcard filters into
 * regular expressions, reading item attributes, reading column details and display names,
 * comparing items and renaming. Column methods rely on IShellFolder2, and EnsureShellDetails sets
 * _shellDetailsUnavailable after one failed attempt so later calls stop retrying. Item queries go
 * through Interface and ItemIdList; when either is missing or the id list is invalid they return
 * 0, -1 or an empty string instead of throwing. Rename replaces ItemIdList, so later attribute,
 * name and column calls read the renamed item.
 */
using System;
using System.Collections;
using System.Security.Permissions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RenneBex.IO;


namespace RenneBex
{
    /// <summary>
    /// This class is used as a wrapper around the Win32 shell API.
    /// </summary>
    public partial class ShellBrowser : Component
    {
        /// <summary>
        /// Moves the browser into the current item by making its absolute id list the folder id
        /// list. Success is judged afterwards by whether a folder interface is bound.
        /// </summary>
        public bool BrowseObject()
        {
            if (!IsFolder)
            {
                return false;
            }
            try
            {
                // A missing directory surfaces here as DirectoryNotFoundException and is reported
                // as false rather than thrown.
                FolderIdList = AbsoluteItemIdList;
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                return false;
            }
            return (Interface != null);
        }

      

        /// <summary>
        /// Calls Next, retries it once if a SystemException is thrown, and reports false if the
        /// retry throws as well.
        /// </summary>
        private bool SafeNext()
        {
            try
            {
                return Next();
            }
            catch (SystemException)
            {
                try
                {
                    return Next();
                }
                catch (System.SystemException)
                {
                    return false;
                }
            }
        }

        


        

        public IEnumerator GetEnumerator()
        {
            return new ItemIdListEnumerator(0) { browser = this };
        }

        


        /// <summary>
        /// CheckIfValid runs before anything else; with no Folder there is no path to build, so
        /// DateTime.MinValue stands for an unknown date.
        /// </summary>
        public DateTime GetLastChangeDate()
        {
            CheckIfValid(true);
            if (string.IsNullOrEmpty(Folder))
            {
                return DateTime.MinValue;

            }
            return File.GetLastWriteTime(Path.Combine(Folder, ObjectName));
        }

      

        protected internal static Regex Filter2Regex(string value)
        {
            return Filter2Regex(value, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Empty, "*" and "*.*" give null, which FilterMatch treats as accepting everything. For
        /// example "*.txt;*.doc" escapes to "\*\.txt;\*\.doc", becomes "^(?:.*\.txt|.*\.doc)$" and
        /// matches "notes.TXT" under the default IgnoreCase.
        /// </summary>
        protected internal static Regex Filter2Regex(string value, RegexOptions regexOptions)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            if ("*".Equals(value))
            {
                return null;
            }
            object obj2 = null;
            if ("*.*".Equals(value))
            {
                return null;
            }
            // Every regex metacharacter is escaped first, so "(", "[" or "+" in a name match
            // themselves; then the escaped wildcards "*" and "?" become ".*" and ".".
            string expression = Regex.Escape(value);

            expression = expression.Replace(@"\*", ".*");

            expression = expression.Replace(@"\?", ".");
            // Regex.Escape leaves ";" untouched, so each ";" can be replaced by "|" to give
            // alternatives inside a group that the anchors wrap as a whole.
            if (expression.Contains(";"))
            {
                obj2 = new Regex("^(?:" + expression.Replace(';', '|') + ")$", regexOptions);
            }
            else
            {
                obj2 = new Regex('^' + expression + '$', regexOptions);
            }
            return (obj2 as Regex);
        }

      

        /// <summary>
        /// Filtering only narrows plain items: folders and the contents of the Links and Recent
        /// special folders always pass. An item without ObjectName is matched by its in-folder
        /// shell display name.
        /// </summary>
        public bool FilterMatch()
        {
            if (_FilterRegEx == null)
            {
                return true;
            }
            if (IsFolder)
            {
                return true;
            }
            if (FolderIdList.IsSpecialFolder(new ShellFolder[] { ShellFolder.Links, ShellFolder.Recent }))
            {
                return true;
            }
            if (string.IsNullOrEmpty(ObjectName))
            {
                return _FilterRegEx.Match(GetShellObjectName()).Success;
            }
            return _FilterRegEx.Match(ObjectName).Success;
        }

      

        /// <summary>
        /// Asks the shell for the copy, move and link capabilities and translates the returned bits
        /// 1, 2 and 4 (the SFGAO_CANCOPY, SFGAO_CANMOVE and SFGAO_CANLINK values) into drag-drop
        /// effects. A failed query yields None.
        /// </summary>
        public DragDropEffects GetDragEffects()
        {
            SFGAOF ulAttribsResult = SFGAOF.SFGAO_CANCOPY | SFGAOF.SFGAO_CANMOVE | SFGAOF.SFGAO_CANLINK;
            ulAttribsResult = QueryAttributes(ulAttribsResult);
            DragDropEffects none = DragDropEffects.None;
            if ((((int)ulAttribsResult) & 1) > 0)
            {
                none |= DragDropEffects.Copy;
            }
            if ((((int)ulAttribsResult) & 2) > 0)
            {
                none |= DragDropEffects.Move;
            }
            if ((((int)ulAttribsResult) & 4) > 0)
            {
                none |= DragDropEffects.Link;
            }
            return none;
        }

        [
            Description("Checks if the given attributes apply to the current objects.")
        ]
        public bool HasAttributes(SFGAOF Attributes)
        {
            // The shell may return more bits than were asked for, so the result is masked first;
            // every requested bit must be set. A failed query returns 0, so the test is false
            // unless Attributes itself is 0.
            return ((QueryAttributes(Attributes) & Attributes) == Attributes);
        }

      
        


        /// <summary>
        /// An extension given without its dot gets one, so "txt" and ".txt" behave alike. The
        /// comparison ignores case in the current culture.
        /// </summary>
        public static bool HasFileExtension(string p_Path, string p_Extension)
        {
            if (p_Extension.Length > 0)
            {
                if (!p_Extension.StartsWith(".", StringComparison.Ordinal))
                {
                    p_Extension = "." + p_Extension;
                }
            }
            return Path.GetExtension(PathCollection.ExcludeTrailingPathDelimiter(p_Path)).Equals(p_Extension, StringComparison.CurrentCultureIgnoreCase);
        }

      

        /// <summary>
        /// For example ("report", "pdf") gives "report.pdf", while ("report.PDF", "pdf") is
        /// returned unchanged because the extension check ignores case.
        /// </summary>
        public static string EnsureExtension(string pName, string pExtension)
        {
            if (HasFileExtension(pName, pExtension))
            {
                return pName;
            }
            if (!pExtension.StartsWith(".", StringComparison.Ordinal))
            {
                pExtension = "." + pExtension;
            }
            return (pName + pExtension);
        }

        

        internal static int CompareLogical(string a, string b)
        {
            // StrCmpLogicalW compares digit runs by numeric value, so "file2" sorts before
            // "file10". The fallback compares characters case-insensitively and puts "file10"
            // first.
            if (IsXpOrLater)
            {
                return ShellApi.NativeMethods.StrCmpLogicalW(a, b);
            }
            return string.Compare(a, b, true, System.Globalization.CultureInfo.CurrentCulture);
             

        }

        [Obsolete("Use property DefaultSortColumn")]
        public int GetDefaultSortColumn()
        {
            return DefaultSortColumn;
        }

        /// <summary>
        /// Before Vista the parent-folder column maps to the fixed index 289, the same pairing
        /// GetShColumnIdFromColumnNumber uses. Otherwise every index below MAX_COLUMNS is mapped
        /// and compared in turn, so a column that isn't found costs MAX_COLUMNS shell calls before
        /// -1 is returned.
        /// </summary>
        public int GetIndexOfShColumnID(SHCOLUMNID columnID)
        {
            int i = 0;
            if (!IsVistaOrLater)
            {
                if (columnID.Equals(SHCOLUMNID.ShellColumnParentFolder))
                {
                    return 289;
                }
            }
            for (i = 0; i < MAX_COLUMNS; i++)
            {
                if (GetShColumnIdFromColumnNumber(i).Equals(columnID))
                {
                    return i;
                }
            }
            return -1;
        }

       

        /// <summary>
        /// The order matters: details are ensured first, then the pre-Vista special index is
        /// handled, and only then is the folder asked to map the index. Any failure gives
        /// ShellColumnInvalid.
        /// </summary>
        public SHCOLUMNID GetShColumnIdFromColumnNumber(int pShellIndex)
        {
            SHCOLUMNID shColumnInvalid = SHCOLUMNID.ShellColumnInvalid;
            if (!EnsureShellDetails())
            {
                return SHCOLUMNID.ShellColumnInvalid;
            }
            if (!IsVistaOrLater)
            {
                if (pShellIndex == 289)
                {
                    return SHCOLUMNID.ShellColumnParentFolder;
                }
            }
            if (IShellFolder2 == null)
            {
                return SHCOLUMNID.ShellColumnInvalid;
            }
            if (ShellApi.Succeeded(IShellFolder2.MapColumnToSCID(pShellIndex, out shColumnInvalid)))
            {
                return shColumnInvalid;
            }
            return SHCOLUMNID.ShellColumnInvalid;
        }

        public string GetColumnText(SHCOLUMNID p_ColumnId, bool p_Header)
        {
            object obj2 = null;
            return GetColumnText(p_ColumnId, p_Header, out obj2);
        }

        /// <summary>
        /// Returns true at once when IShellFolder2 is present. After a failed CreateViewObject the
        /// flag makes every later call return false without asking the shell again.
        /// </summary>
        private bool EnsureShellDetails()
        {
            if (this.Interface == null)
            {
                return false;
            }
            Guid riid = ShellApi.IID_IShellDetails;
            if (IShellFolder2 != null)
            {
                return true;
            }
            if (_shellDetailsUnavailable)
            {
                return false;
            }
            
            object viewObject;
            if (!ShellApi.Succeeded(this.Interface.CreateViewObject(GetWindowHandle(false), ref riid, out viewObject)))
            {
                // The folder stays bound; only its details are unavailable.
                _shellDetailsUnavailable = true;
                return false;
            }
            return (this.Interface != null);
        }

        [
            Description("Returns information about alignment and width of a column.")
        ]
        public HorizontalAlignment GetColumnInfo(int pShellIndex, out int pWidth)
        {
            // The shell's fmt value indexes this array: 0 left, 1 right, 2 center.
            HorizontalAlignment[] array = new HorizontalAlignment[] { HorizontalAlignment.Left, HorizontalAlignment.Right, HorizontalAlignment.Center };
            pWidth = 120;
            ShellDetails lpDetails = new ShellDetails();
            if (IShellFolder2 != null && ShellApi.Succeeded(IShellFolder2.GetDetailsOf(IntPtr.Zero, pShellIndex, out lpDetails)))
            {
                // cxChar is a width in characters, converted at 8 pixels each; the first column
                // gets 100 more, so cxChar 20 gives 160, or 260 for column 0.
                pWidth = lpDetails.cxChar * 8;
                if (pShellIndex == 0)
                {
                    pWidth += 100;
                }
                // Only the width is used here, so the returned header text is released.
                ItemIdList.FreeStrRet(lpDetails.str);
                SHCOLSTATE pdwState = SHCOLSTATE.SHCOLSTATE_DEFAULT;
                if (ShellApi.Succeeded(IShellFolder2.GetDefaultColumnState(pShellIndex, out pdwState)))
                {
                    // Columns that are not on by default, or that are hidden, report width 0 but
                    // keep their alignment.
                    if ((pdwState & SHCOLSTATE.SHCOLSTATE_ONBYDEFAULT) == 0)
                    {
                        pWidth = 0;
                    }
                    else if ((pdwState & SHCOLSTATE.SHCOLSTATE_HIDDEN) != 0)
                    {
                        pWidth = 0;
                    }
                    return array[lpDetails.fmt];
                }
            }
            // Reached when either shell call fails, even if GetDetailsOf succeeded: the column is
            // reported as zero width and left aligned.
            pWidth = 0;
            return HorizontalAlignment.Left;
        }

        public bool IsColumnAvailable(int index)
        {
            if (index < 0)
            {
                return false;
            }
            SHCOLSTATE pdwState = SHCOLSTATE.SHCOLSTATE_DEFAULT;
            // An index counts as available when the folder can report a default state for it.
            return IShellFolder2 != null && ShellApi.Succeeded(IShellFolder2.GetDefaultColumnState(index, out pdwState));
        }

       

        public bool IsColumnAvailable(SHCOLUMNID columnID)
        {
            return (GetIndexOfShColumnID(columnID) >= 0);
        }

        /// <summary>
        /// For headers, a column the folder cannot index gives an empty string. For items, p_Value
        /// receives the raw value from GetDetailsEx, or null if that fails.
        /// </summary>
        public string GetColumnText(SHCOLUMNID p_ColumnId, bool p_Header, out object p_Value)
        {
            p_Value = null;
            int index = GetIndexOfShColumnID(p_ColumnId);
            if (p_Header)
            {
                return index < 0 ? string.Empty : GetColumnText(index, true);
            }
            if (IShellFolder2 == null || ItemIdList == null || ItemIdList.IsInvalid)
            {
                return string.Empty;
            }
            // The raw value goes out for sorting; the text is the one the folder formats.
            if (!ShellApi.Succeeded(IShellFolder2.GetDetailsEx(ItemIdList.IdList, ref p_ColumnId, out p_Value)))
            {
                p_Value = null;
            }
            // Without a column index the folder cannot format the text, so the raw value's
            // ToString is used instead.
            if (index < 0)
            {
                return p_Value == null ? string.Empty : p_Value.ToString();
            }
            return GetColumnText(index, false);
        }

        public string GetColumnText(int p_ColumnIndex, bool p_Header)
        {
            if (!EnsureShellDetails() || IShellFolder2 == null)
            {
                return string.Empty;
            }
            IntPtr pidl = IntPtr.Zero;
            // A zero pidl asks GetDetailsOf for the column title; an item's pidl asks for that
            // item's value.
            if (!p_Header)
            {
                if (ItemIdList == null || ItemIdList.IsInvalid)
                {
                    return string.Empty;
                }
                pidl = ItemIdList.IdList;
            }
            ShellDetails details;
            if (!ShellApi.Succeeded(IShellFolder2.GetDetailsOf(pidl, p_ColumnIndex, out details)))
            {
                return string.Empty;
            }
            // The item's id list is passed along for item text because STRRET data of the offset
            // kind points into it; header text has no item to refer to.
            return ItemIdList.StrRetPtrToString(p_Header ? null : ItemIdList, details.str);
        }

        /// <summary>
        /// A missing interface, a missing or invalid id list, and a failed shell call all give an
        /// empty string.
        /// </summary>
        private string GetItemDisplayName(SHGNO flags)
        {
            if (Interface == null || ItemIdList == null || ItemIdList.IsInvalid)
            {
                return string.Empty;
            }
            STRRET name;
            if (!ShellApi.Succeeded(Interface.GetDisplayNameOf(ItemIdList.IdList, flags, out name)))
            {
                return string.Empty;
            }
            return ItemIdList.StrRetPtrToString(ItemIdList, name);
        }

        /// <summary>
        /// Returns the name of the current object as the shell displays it in its folder.
        /// </summary>
        public string GetShellObjectName()
        {
            return GetItemDisplayName(SHGNO.SHGDN_INFOLDER);
        }

        public SFGAOF QueryAttributes(SFGAOF attributes)
        {
            if (Interface == null || ItemIdList == null || ItemIdList.IsInvalid)
            {
                return 0;
            }
            IntPtr pidl = ItemIdList.IdList;
            // The value goes in as the set of attributes requested and comes back as the
            // attributes the shell reports for the single pidl passed. A failure returns 0, which
            // callers cannot tell apart from having none of the attributes.
            SFGAOF result = attributes;
            if (!ShellApi.Succeeded(Interface.GetAttributesOf(1, ref pidl, ref result)))
            {
                return 0;
            }
            return result;
        }

        public SFGAOF GetAttributes(SFGAOF attributes)
        {
            return QueryAttributes(attributes);
        }

        /// <summary>
        /// Returns 0 for the same path, otherwise the case-insensitive order of the two strings.
        /// </summary>
        public static int ComparePaths(string path1, string path2)
        {
            if (PathCollection.SamePath(path1, path2))
            {
                return 0;
            }
            return string.Compare(path1, path2, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Compares two id lists relative to the current folder by the given column, as the folder
        /// orders them.
        /// </summary>
        public int ComparePidls(ItemIdList pidl1, ItemIdList pidl2, int column)
        {
            // Without a bound folder the desktop folder does the comparison. Under the shell
            // convention the ordering is carried in the low 16 bits of the HRESULT returned here.
            IShellFolder folder = Interface ?? ShellApi.Desktop;
            return folder.CompareIDs(column, pidl1.IdList, pidl2.IdList);
        }


        /// <summary>
        /// Checks if the current object is a folder whose content can be enumerated.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsEnumerable
        {
            get
            {
                // Checks by binding the item as a folder and opening an enumeration of its folders
                // and non-folders. Both must succeed for the item to count as enumerable.
                if (Interface == null || ItemIdList == null || ItemIdList.IsInvalid)
                {
                    return false;
                }
                IShellFolder folder;
                if (!ShellApi.Succeeded(Interface.BindToObject(ItemIdList.IdList, IntPtr.Zero, typeof(IShellFolder).GUID, out folder)) || folder == null)
                {
                    return false;
                }
                try
                {
                    IEnumIDList list;
                    // EnumObjects runs inside a ChangeErrorMode scope set to FailCriticalErrors.
                    using (new ChangeErrorMode(ErrorModes.FailCriticalErrors))
                    {
                        if (!ShellApi.Succeeded(folder.EnumObjects(IntPtr.Zero, SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS, out list)) || list == null)
                        {
                            return false;
                        }
                    }
                    // Only the chance to enumerate matters, so the enumerator is released straight
                    // away; the finally releases the bound folder on every path, including the
                    // early return.
                    Marshal.ReleaseComObject(list);
                    return true;
                }
                finally
                {
                    Marshal.ReleaseComObject(folder);
                }
            }
        }

        /// <summary>
        /// Returns the server of the current object's UNC path, or an empty string.
        /// </summary>
        public string GetDomain()
        {
            return PathCollection.GetDomainFromUNCPath(FullPath) ?? string.Empty;
        }

        /// <summary>
        /// Returns the overlay index of the current object, or -1 if it has none.
        /// </summary>
        public int GetOverlayIndex()
        {
            // Returns -1 when the folder does not implement IShellIconOverlay, when there is no
            // valid item, or when the shell reports no overlay.
            IShellIconOverlay overlay = Interface as IShellIconOverlay;
            int index;
            if (overlay == null || ItemIdList == null || ItemIdList.IsInvalid)
            {
                return -1;
            }
            if (ShellApi.Succeeded(overlay.GetOverlayIndex(ItemIdList.IdList, out index)))
            {
                return index;
            }
            return -1;
        }

        /// <summary>
        /// Renames the current object and makes the renamed object the current one. Returns the new
        /// display name, or the old one if the shell refused.
        /// </summary>
        public string Rename(string newName, out bool success)
        {
            // CheckIfValid runs before Interface and ItemIdList are used. SHGDN_INFOLDER with
            // SHGDN_FOREDITING makes the shell read newName as an edited name within the folder.
            CheckIfValid(true);
            IntPtr newPidl;
            int hr = Interface.SetNameOf(GetWindowHandle(true), ItemIdList.IdList, newName, SHGNO.SHGDN_INFOLDER | SHGNO.SHGDN_FOREDITING, out newPidl);
            success = ShellApi.Succeeded(hr);
            // The new pidl becomes the current item, so the name read below belongs to the renamed
            // object. If the shell refused, or returned no pidl, the old item and its name remain.
            if (success && newPidl != IntPtr.Zero)
            {
                ItemIdList = new ItemIdList(newPidl);
            }
            return GetShellObjectName();
        }

    }
}
