/*
 * Wraps the WinForms ListView as an explorer-style list. The constructor and HandleCreated apply
 * the system look: the explorer theme, double buffering and the icon title font. WM_NOTIFY
 * messages are turned into two events: ItemShowToolTip, with the item and sub-item under the
 * mouse, and HeaderRightClick. On Mono the header's own mouse events raise HeaderRightClick
 * instead. Column helpers read and write the native display order of the columns and use it to
 * measure sub-item bounds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using RenneBex;

namespace RenneBex
{
    #region SystemListView

    /// <summary>
    /// This is the base class of the explorer-like listview control.
    /// </summary>
    [ToolboxItem(false)]
    public class SystemListView : ListView
    {
        #region Constants

        private const int WM_NOTIFY = 0x004E;
        /// <summary>
        /// Tooltip text request (Unicode) sent through WM_NOTIFY; it is matched against NMHDR.code
        /// in OnNotifyMessage.
        /// </summary>
        private const int TTN_NEEDTEXTW = -530;
        private const int NM_RCLICK = -5;
        private const int LVM_SUBITEMHITTEST = 0x1039;
        private const int WS_VISIBLE = 0x10000000;

        #endregion

        #region Delegates

        public delegate void ShowToolTipEventHandler(object sender, ShowToolTipEventArgs e);
        public delegate void HeaderRightClickHandler(object sender);

        #endregion

        #region Events

        #region ItemShowToolTip

        /// <summary>
        /// Add an event handler to this property to assign a tooltip to an item.
        /// </summary>
        public event ShowToolTipEventHandler ItemShowToolTip;

        #endregion

        #region HeaderRightClick

        /// <summary>
        /// Fires if the user has right clicked the header of the collumns
        /// </summary>
        public event HeaderRightClickHandler HeaderRightClick;

        #endregion

        #region BeforeInvokeCommand

        /// <summary>
        /// Backing delegate for the BeforeInvokeCommandOnSelected accessors, so that code inside
        /// the assembly can raise it through OnBeforeInvokeCommand.
        /// </summary>
        private EventHandler<InvokeCommandEventArgs> BeforeInvokeCommand;

        [Category("ShellBrowser"), Description("Assign this event to be able to control the behaviour of the control when"
                        + " the user double-clicks on an item to start the default action")]
        public event EventHandler<InvokeCommandEventArgs> BeforeInvokeCommandOnSelected
        {
            add { BeforeInvokeCommand += value; }
            remove
            {
                BeforeInvokeCommand -= value;
            }
        }


        /// <summary>
        /// Does nothing when no handler is attached; handlers may change the passed args, and the
        /// caller reads them afterwards.
        /// </summary>
        internal void OnBeforeInvokeCommand(InvokeCommandEventArgs a)
        {
            if (BeforeInvokeCommand != null)
                BeforeInvokeCommand(this, a);
        }

        #endregion

        #endregion

        #region Constructor

        public SystemListView()
        {
            // These setters run before a handle exists. UseSystemStyles only stores its flag here;
            // OnHandleCreated applies the theme later. UseSystemFont=true sets the icon title font
            // at once.
            this.HideSelection = false;
            this.UseSystemStyles = true;
            this.UseSystemFont = true;
            this.ShellDragDrop = true;

            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // WinForms calls OnNotifyMessage only when EnableNotifyMessage is set, so the tooltip
            // and header right-click handling depend on this line.
            this.SetStyle(ControlStyles.EnableNotifyMessage, true);   

            // Mono's header control sends no NM_RCLICK: its right-click raises HeaderRightClick here,
            // with the header's screen rectangle as the header control would give it. Mono's header
            // also presses a column for any button and raises ColumnClick (a sort) when it is let go,
            // so a right-click lets go of the column it pressed.
            const System.Reflection.BindingFlags Hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // GetField returns null when the runtime's ListView has no such field, so the header
            // hooks below are attached only where that field is present.
            Control header = typeof(ListView).GetField("header_control", Hidden)?.GetValue(this) as Control;
            if (header != null)
            {
                header.MouseDown += (sender, e) =>
                {
                    var clicked = header.GetType().GetField("clicked_column", Hidden);
                    // The pressed state is cleared here on mouse-down, before the header acts on
                    // the release. Left and middle clicks, and clicks that pressed no column, keep
                    // the header's normal behaviour.
                    if (e.Button != MouseButtons.Right || !(clicked.GetValue(header) is ColumnHeader column))
                        return;
                    typeof(ColumnHeader).GetField("pressed", Hidden).SetValue(column, false);
                    header.GetType().GetField("drag_column", Hidden).SetValue(header, null);
                    clicked.SetValue(header, null);
                    header.Invalidate();
                };
                header.MouseUp += (sender, e) =>
                {
                    if (e.Button != MouseButtons.Right)
                        return;
                    // The rectangle is taken in screen coordinates so that HeaderRightClick
                    // handlers can place a menu relative to the whole header.
                    HeaderRectangle = header.RectangleToScreen(header.ClientRectangle);
                    OnHeaderRightClick();
                };
            }
        }

        static SystemListView()
        {
            // Runs once for the type, before the first instance is built, so every list shares
            // this WorkerThreadPool setting.
            WorkerThreadPool.InstanceUsesLIFO = true;
        }

        #endregion

        #region SendLVMMessage

        /// <summary>
        /// Copies the hit-test struct to unmanaged memory, because LVM_SUBITEMHITTEST takes a
        /// pointer. It sends the message and reads the filled-in iItem and iSubItem back into the
        /// caller's struct before freeing the buffer.
        /// </summary>
        private void SendLVMMessage(ref LVHITTESTINFO logTest)
        {
            var ptrlogTest = IntPtr.Zero;
            ptrlogTest = Marshal.AllocHGlobal(Marshal.SizeOf(logTest));
            Marshal.StructureToPtr(logTest, ptrlogTest, true);
            ShellApi.NativeMethods.SendMessage(Handle, LVM_SUBITEMHITTEST, System.IntPtr.Zero, ptrlogTest);
            logTest = (LVHITTESTINFO)Marshal.PtrToStructure(ptrlogTest, typeof(LVHITTESTINFO));
            Marshal.FreeHGlobal(ptrlogTest);
        }

        #endregion

        #region OnItemShowToolTip

        /// <summary>
        /// Raises the ItemShowToolTip event
        /// </summary>
        /// <param name="eventArgs"></param>
        protected virtual void OnItemShowToolTip(ShowToolTipEventArgs eventArgs)
        {
            if (this.ItemShowToolTip != null)
            {
                ItemShowToolTip(this, eventArgs);
            }
        }

        #endregion

        #region OnNotifyMessage

        /// <summary>
        /// Only WM_NOTIFY is inspected. The two codes are handled on their own, and
        /// base.OnNotifyMessage runs afterwards, except on the early return below.
        /// </summary>
        protected override void OnNotifyMessage(Message m)
        {
            if (m.Msg == WM_NOTIFY)
            {
                var chdr = (NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NMHDR));
                if (chdr.code == TTN_NEEDTEXTW)
                {
                    // The tooltip request carries no position, so the current cursor position is
                    // converted to client coordinates and hit-tested.
                    LVHITTESTINFO logTest = new LVHITTESTINFO
                    {
                        pt = PointToClient(MousePosition)
                    };

                    SendLVMMessage(ref logTest);
                    // A negative index means the cursor is over no item or sub-item. No event is
                    // raised, and the method returns without calling base.OnNotifyMessage.
                    if (logTest.iItem < 0 || logTest.iSubItem < 0)
                        return;

                    var eventArgs =
                        new ShowToolTipEventArgs(Items[logTest.iItem], logTest.iSubItem);

                    OnItemShowToolTip(eventArgs as ShowToolTipEventArgs);
                }

                // A right-click notification whose WParam, the sending control's identifier, is
                // zero is treated as a header right-click. HeaderRectangle is not updated on this
                // path.
                if (chdr.code == NM_RCLICK && (int)m.WParam == 0)
                {
                    OnHeaderRightClick();
                }
            }

            base.OnNotifyMessage(m);
        }
        #endregion

        /// <summary>
        /// In this class only the Mono header hook assigns it. It holds the header's screen
        /// rectangle from the last right-click there.
        /// </summary>
        protected Rectangle HeaderRectangle
        {
            get
            {
                return m_headerRect;
            }
            set
            {
                m_headerRect = value;
            }
        }

        #region OnHeaderRightClick
        protected virtual void OnHeaderRightClick()
        {
            if (HeaderRightClick != null)
                HeaderRightClick(this);
        }
        #endregion




        protected bool m_UseSystemStyles;
        protected bool m_UseSystemFont;
        protected Rectangle m_headerRect;

        /// <summary>
        /// Use this method to explicitly set the system styles if the UseSystemStyles property cannot been set because
        /// it is assigned during component design.
        /// Before Control.HandleCreated has been fired, this method has no effect.
        /// </summary>
        public void EnableSystemStyles()
        {
            PreserveSystemStyle();
            // FullRowSelect is kept only if it was already on, system styles are on, and the OS is
            // Vista or later. For example, true && true && false gives false on an older OS; a
            // false FullRowSelect is never turned on here.
            FullRowSelect = FullRowSelect && UseSystemStyles && ShellBrowser.IsVistaOrLater;
        }

        /// <summary>
        /// Needs a valid Handle, since both calls message the native window. The theme is applied
        /// only with UseSystemStyles, but double buffering is always switched on.
        /// </summary>
        protected void PreserveSystemStyle()
        {
            if (UseSystemStyles)
            {
                VistaControl.SetWindowThemeChecked(Handle, "explorer", null);
            }
            // Mask and value are both LVS_EX_DOUBLEBUFFER, so only that extended style bit is set
            // and the others are left unchanged.
            VistaControl.SendMessage(Handle, VistaConstsListView.LVM_SETEXTENDEDLISTVIEWSTYLE, VistaConstsListView.LVS_EX_DOUBLEBUFFER,
                                     VistaConstsListView.LVS_EX_DOUBLEBUFFER);
        }

        public void DisplayBackgroundContextMenu(Point pLocation)
        {
            // Does nothing when no menu is assigned. pLocation is taken relative to this control's
            // client area.
            if (this.BackgroundContextMenu != null)
                this.BackgroundContextMenu.Show((Control)this, pLocation);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Reads the field, not the property: a value set at design time is applied here, once
            // the handle needed for the theme messages exists.
            if (m_UseSystemStyles)
            {
                EnableSystemStyles();
            }
        }

        #region Columns

        protected void SetColumnBitmap(int pColIndex, SortOrder pSortOrder)
        {
            ListViewEx.SetColumnBitmap(this, pColIndex, pSortOrder);
        }

        public int[] GetColumnOrder()
        {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)) * Columns.Count);
            // The array holds column indices in display order. With three columns and the third
            // dragged to the front, it returns {2,0,1}.
            IntPtr result = ShellApi.NativeMethods.SendMessage(Handle, LVM.LVM_GETCOLUMNORDERARRAY, (IntPtr)Columns.Count, buffer);
            int[] order = new int[Columns.Count];
            // A zero result means the message failed; the array then stays all zeros, one entry
            // per column.
            if (result.ToInt32() != 0)
            {
                Marshal.Copy(buffer, order, 0, Columns.Count);
            }
            Marshal.FreeHGlobal(buffer);
            return order;
        }

        protected bool SetColumnOrder(int[] newOrder)
        {
            // EndUpdate sits in finally so that redrawing resumes even if the message throws.
            BeginUpdate();
            bool success = false;
            try
            {
                IntPtr result = ShellApi.NativeMethods.SendMessage(Handle, LVM.LVM_SETCOLUMNORDERARRAY, (IntPtr)newOrder.Length, newOrder);
                // The raw result is passed through ShellApi.Succeeded, and its outcome is
                // returned.
                success = ShellApi.Succeeded(result.ToInt32());
            }
            finally
            {
                EndUpdate();
            }
            return success;
        }

        protected Rectangle GetSubItemBounds(ListViewItem pItem, int pSubItem)
        {
            Rectangle subItemRect = Rectangle.Empty;
            if (pItem == null)
                throw new ArgumentNullException("pItem");

            // The widths of the columns shown before the target, in display order, are added to
            // the item's left edge. With order {2,0,1}, widths 50/80/100 for columns 0/1/2, and
            // pSubItem 1: 100 and 50 are added, giving left = item left + 150 and width 80.
            int[] order = GetColumnOrder();
            // Only indices at or above the column count are rejected here.
            if (pSubItem >= order.Length)
                throw new IndexOutOfRangeException("SubItem " + pSubItem + " out of range");

            Rectangle itemRect = pItem.GetBounds(ItemBoundsPortion.Entire);
            int left = itemRect.Left;
            int i;
            for (i = 0; i < order.Length; i++)
            {
                ColumnHeader column = Columns[order[i]];
                if (column.Index == pSubItem)
                    break;
                left += column.Width;
            }

            subItemRect = new Rectangle(left, itemRect.Top, Columns[order[i]].Width, itemRect.Height);
            return subItemRect;
        }

        #endregion

        protected override CreateParams CreateParams
        {
            [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            get
            {
                new SecurityPermission(SecurityPermissionFlag.UnmanagedCode).Demand();
                CreateParams cp = base.CreateParams;
                // The window is created with WS_VISIBLE already in its style bits.
                cp.Style |= WS_VISIBLE;
                return cp;
            }
        }

        [Description("Gets or sets a value indicating whether the selected item in the control remains highlighted when the control loses focus.")]
        [DefaultValue(false)]
        public new bool HideSelection
        {
            get { return base.HideSelection; }
            set { base.HideSelection = value; }
        }

        [Category("ShellBrowser"), DefaultValue(null),
        Description("Gets or sets the ContextMenuStrip that is displayed if no item of the listview is under the cursor if the user clicks the right mouse button.")]
        public virtual ContextMenuStrip BackgroundContextMenu { get { return m_BackgroundContextMenu; } set { m_BackgroundContextMenu = value as ContextMenuStrip; } }

        [Description("Activates/deactivates the internal drag drop handling of the component.")]
        [Category("ShellBrowser"), DefaultValue(true)]
        public bool ShellDragDrop { get { return m_ShellDragDrop; } set { m_ShellDragDrop = value; } }


        [Category("ShellBrowser"), DefaultValue(true), Description("Use this property to turn on or off the usage of the system specific design, i.e. enable Vista visual styles of the explorer components.")]
        public bool UseSystemStyles
        {
            set
            {
                // The value is stored only when it changes. In design mode, switching it either
                // way also sets UseSystemFont and FullRowSelect to true.
                if (value != m_UseSystemStyles)
                {
                    m_UseSystemStyles = value;

                    if (DesignMode)
                    {
                        UseSystemFont = true;
                        FullRowSelect = true;
                    }
                }
            }
            get
            {
                return m_UseSystemStyles;
            }
        }



        [Category("ShellBrowser"), DefaultValue(true), Description("Set this property to true if you want the component to utilize the default system font. It is also set to true"
        + " if the UseSystemStyles property is set.")]
        public bool UseSystemFont
        {
            set
            {
                // The assignment stores the value, and the if tests it. Only true applies
                // SystemFonts.IconTitleFont; false records the flag and leaves the current font.
                if (m_UseSystemFont = value)
                {
                    SetFont(SystemFonts.IconTitleFont);
                }
            }
            get
            {
                return m_UseSystemFont;
            }
        }

        /// <summary>
        /// Writes base.Font directly; UseSystemFont uses it to change the font without going
        /// through any Font override.
        /// </summary>
        protected void SetFont(Font value)
        {
            base.Font = value;
        }




        private ContextMenuStrip m_BackgroundContextMenu;




        private bool m_ShellDragDrop;




        internal ShellControlConnector m_ShellBrowser;
        internal bool bUserIsDragging;
        internal bool bNeedsRefreshAfterDrag;
        internal bool bIsBoundToShell;
        internal bool bShellAsksForCountOfSelected;
        internal bool bIsUpdating;

        internal Color m_UnfocusedHighlightColor;
        internal ImageList m_UnfocusedSmallIconList;
        internal bool m_bUsePersistedFocuscolor;
        internal bool m_UsePersistedFocusColorWasSet;
        internal EventHandler OnGetDefaultContextMenu;
        internal EventHandler<OperationEventArgs> OnBeforeShellOperation;
        internal EventHandler<BeforeShellColumnChangedCancelArgs> m_BeforeSetShellColumnsEvent;

        #region Nested type: ShowToolTipEventArgs

        /// <summary>
        /// Provides information about the events of a listview item.
        /// </summary>
        public class ShowToolTipEventArgs : EventArgs
        {
            #region Constructor

            /// <summary>
            /// Item and SubItemIndex are set only here; their private setters keep them fixed for
            /// the handlers. SubItemIndex comes from the hit test, where 0 is the item's first
            /// column.
            /// </summary>
            public ShowToolTipEventArgs(ListViewItem listViewItem, int subItemIndex)
            {
                Item = listViewItem;
                SubItemIndex = subItemIndex;
            }

            #endregion

            #region Properties

            public ListViewItem Item { get; private set; }

            public int SubItemIndex { get; private set; }

            #endregion
        }

        #endregion
    }

    #endregion
}
