/*
 * Represents a list-view column that can be tied to one shell column, either by a shell index or
 * by a shell column identifier. Each property fills in the missing half of that pair from the
 * owning list view's ShellBrowser when it is read. The owner is found through reflection and
 * cached. Hiding a column sets its width to zero and keeps the previous width in the private
 * state, so showing it again restores that width.
 */
using System.Reflection;
using System.Windows.Forms;

namespace RenneBex
{
   public class RenneBexColumnHeader : ColumnHeader
   {
      internal bool IsActive { get { return isActive; } set { isActive = value; } }
      #region Properties
      /// <summary>
      /// Reads the owner from the non-public ColumnHeader member. A failed lookup is not cached, so
      /// each read tries again until the header has been added to a matching list view.
      /// </summary>
      private CysarenBaseShellListView OwnerListView
      {
         get
         {
            if (ownerListView == null)
            {
               PropertyInfo property = typeof(ColumnHeader).GetProperty("OwnerListview", BindingFlags.Instance | BindingFlags.NonPublic);
               // Mono has no such property; it keeps the owner in the field "owner".
               FieldInfo ownerField = typeof(ColumnHeader).GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic);
               // If neither the property nor the field exists, or the owner is some other type,
               // the result stays null and callers skip all shell lookups.
               if (property != null || ownerField != null)
               {
                  object value = property != null ? property.GetValue(this, null) : ownerField.GetValue(this);
                  if (value is CysarenBaseShellListView)
                     ownerListView = (CysarenBaseShellListView)value;
               }
            }
            return ownerListView;
         }
      }

      public int ShellIndex
      {
         get
         {
            // -1 means no index has been resolved yet. The getter tries to derive one from the
            // identifier once a browser exists.
            if (columnInfo.ShellIndex == -1)
            {
               if (!shellColumnId.IsInvalid())
               {
                  // A custom identifier has no shell index, so the column stays at -1 and
                  // IsCustomColumn returns true.
                  if (shellColumnId.IsCustomId())
                     columnInfo.ShellIndex = -1;
                  else
                     if (OwnerListView != null) // could be in the designer
                     {
                        if (OwnerListView.ShellBrowser != null)
                        {
                           columnInfo.ShellIndex = OwnerListView.ShellBrowser.GetIndexOfShColumnID(shellColumnId);
                        }
                     }
               }
            }
            return columnInfo.ShellIndex;
         }

         set
         {
            if (value != columnInfo.ShellIndex)
            {
               // Setting -1 unlinks the column entirely by clearing the identifier as well.
               if (value == -1)
               {
                  columnInfo.ShellIndex = value;
                  shellColumnId = SHCOLUMNID.ShellColumnInvalid;
               }
               else
               {
                  if (OwnerListView != null)
                  {
                     if (OwnerListView.ShellBrowser != null)
                     {
                        // Uses the width cached for the current folder at this index, and
                        // SetShellColumn also refreshes the text, alignment, Tag and identifier.
                        SetShellColumn(OwnerListView.ShellBrowser, value, OwnerListView.m_SpecialFolderViewCache[OwnerListView.ShellBrowser.FolderIdList].ColumnWidths[value]);
                        return;
                     }
                     else
                        columnInfo.ShellIndex = value;
                  }
                  else
                     columnInfo.ShellIndex = value;
                  // Without a browser only the index is kept. The identifier is cleared so that
                  // ShellColumnId later derives it from the index.
                  shellColumnId = SHCOLUMNID.ShellColumnInvalid;
               }
            }
         }
      }

      public SHCOLUMNID ShellColumnId
      {
         get
         {
            // An identifier is derived only when a non-negative index exists and a browser is
            // reachable. Otherwise the invalid value is returned.
            if (shellColumnId.IsInvalid())
            {
               if (columnInfo.ShellIndex >= 0)
               {
                  if (OwnerListView != null)
                  {
                     if (OwnerListView.ShellBrowser != null)
                        shellColumnId = OwnerListView.ShellBrowser.GetShColumnIdFromColumnNumber(columnInfo.ShellIndex);
                  }
               }
            }
            return shellColumnId;
         }
         set
         {
            if (shellColumnId != value)
            {
               if (!value.IsInvalid())
               {
                  // Custom identifiers are stored as given without any browser lookup.
                  if (value.IsCustomId())
                     shellColumnId = value;
                  else
                  {
                     if (OwnerListView != null && OwnerListView.ShellBrowser != null) // could be in the designer
                     {
                        int i = OwnerListView.ShellBrowser.GetIndexOfShColumnID(value);
                        // An index outside 0 to 289 keeps only the identifier and leaves the
                        // column text and width unchanged.
                        if (i >= 0 && i <= MaxShellColumnIndex)
                           SetShellColumn(OwnerListView.ShellBrowser, i, OwnerListView.m_SpecialFolderViewCache[OwnerListView.ShellBrowser.FolderIdList].ColumnWidths[i]);
                        else
                           shellColumnId = value;
                     }
                     else
                     {
                        // Resetting the index to -1 lets the ShellIndex getter resolve it from
                        // this identifier later.
                        shellColumnId = value;
                        columnInfo.ShellIndex = -1;
                     }
                  }
               }
               else
               {
                  shellColumnId = value;
                  columnInfo.ShellIndex = -1;
               }
            }
         }
      }

      public bool Visible
      {
         get { return columnInfo.Visible; }
         set
         {
            if (value != columnInfo.Visible)
            {
               columnInfo.Visible = value;
               // Showing restores the kept width. For example, a column hidden at 150 returns to
               // 150, while a kept width of 0 falls back to 100.
               if (columnInfo.Visible)
                  Width = columnInfo.SavedWidth > 0 ? columnInfo.SavedWidth : DefaultColumnWidth;
               else
               {
                  // The current width must be saved before it is zeroed. Otherwise the real width
                  // would be lost.
                  columnInfo.SavedWidth = Width;
                  Width = 0;
               }
            }
         }
      }

      public bool FixedPosition
      {
         get { return columnInfo.FixedPosition; }
         set { columnInfo.FixedPosition = value; }
      }

      /// <summary>
      /// True while the column is hidden, so its zero width is not stored as the column width.
      /// </summary>
      internal bool IsHidden { get { return !columnInfo.Visible; } }
      #endregion

      #region Attributes
      private const int MaxShellColumnIndex = 289;

      private SHCOLUMNID shellColumnId;

      private CysarenBaseShellListView ownerListView;

      private bool isActive = true;

      private ColumnState columnInfo = new ColumnState();
      #endregion

      #region Constructors
      public RenneBexColumnHeader() : base()
      {
         // With index -1 and an invalid identifier, the column starts unlinked, and both getters
         // resolve lazily.
         columnInfo.ShellIndex = -1; //ShellBrowser not yet created.
         shellColumnId = SHCOLUMNID.ShellColumnInvalid;
         columnInfo.Visible = true;
         isActive = true;
         columnInfo.SavedWidth = DefaultColumnWidth;
      }

      public RenneBexColumnHeader(string text) : this() { Text = text; }

      /// <summary>
      /// Copies only the display settings. The copy starts with no shell link and is visible.
      /// </summary>
      public RenneBexColumnHeader(ColumnHeader pCloneFrom) : this()
      {
         Text = pCloneFrom.Text;
         Tag = pCloneFrom.Tag;
         Width = pCloneFrom.Width;
         TextAlign = pCloneFrom.TextAlign;
         ImageKey = pCloneFrom.ImageKey;
         ImageIndex = pCloneFrom.ImageIndex;
      }
      #endregion

      #region Methods
      internal void SetShellColumn(ShellBrowser shellBrowser, int columnIndex, int width)
      {
         if (shellBrowser != null)
         {
            // If the browser fails this check, nothing changes, including the index and the
            // identifier.
            if (shellBrowser.CheckIfValid(false, true))
            {
               this.columnInfo.ShellIndex = columnIndex;
               shellColumnId = shellBrowser.GetShColumnIdFromColumnNumber(this.columnInfo.ShellIndex);
               Text = shellBrowser.GetColumnText(this.columnInfo.ShellIndex, true);
               int align;
               TextAlign = shellBrowser.GetColumnInfo(this.columnInfo.ShellIndex, out align);
               // A positive requested width wins, then the value returned by GetColumnInfo, then
               // the default. For example, width 0 and align 80 give 80, and both 0 give 100.
               Width = width > 0 ? width : align > 0 ? align : DefaultColumnWidth;
               // Tag holds the shell column index, replacing any Tag copied from another header.
               Tag = columnIndex;
            }
         }
      }

      /// <summary>
      /// Returns true if this is a custom column
      /// </summary>
      public bool IsCustomColumn() { return ShellIndex == -1; }

      #endregion

      /// <summary>
      /// Used as the fallback width when a column is shown, created, or linked without a usable
      /// width.
      /// </summary>
      public static readonly int DefaultColumnWidth = 100;

      /// <summary>
      /// Column state: the shell index (-1 if none), visibility, the width kept while hidden and
      /// whether the column keeps its position.
      /// </summary>
      private class ColumnState
      {
         internal int ShellIndex;
         internal bool Visible;
         internal int SavedWidth;
         internal bool FixedPosition;
      }
   }
}
