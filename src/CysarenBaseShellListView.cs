/*
 * Provides the shared base for the shell list view controls: a SystemListView that keeps shell
 * view modes, check boxes, thumbnails, tooltips and sorting state on top of the WinForms list
 * view. The constructor sets the defaults and then uses reflection to swap the base ListView's
 * private item, selected-item and column collections for the types returned by the virtual
 * Get...CollectionType methods. ViewState maps each shell view mode onto a WinForms View. Once the
 * control is initialized, it also chooses the image list, refreshes the items and updates the sort
 * icons. Several settings live in m_InitializationData rather than in fields of their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RenneBex;
using RenneBex.IO;

namespace RenneBex
{
    /// <summary>
    /// Defines the base class of the shell list view controls.
    /// </summary>
    [ToolboxItem(false)]
    public partial class CysarenBaseShellListView : SystemListView, IShellControl, IDropTarget, ISupportInitializeNotification, ISupportInitialize, IComparer
    {

        #region internal / protected members (fields/variables)

        private ViewState m_viewState;
        private bool m_CheckBoxes;
        /// <summary>
        /// Nesting counter behind IsUpdating; each set to true adds one and each set to false
        /// subtracts one.
        /// </summary>
        private int m_UpdateCount;
        /// <summary>
        /// Starts at -2 in the constructor, while the two sort index fields below start at -1.
        /// </summary>
        protected int m_InitialSortColumnIndex;
        protected int m_SortColumnShellIndex;
        protected int m_SortColumnIndex;
        protected System.Windows.Forms.SortOrder m_SortOrder;
        protected ShellBrowser m_ShellBrowser;
        /// <summary>
        /// Created once in the constructor; AutomaticRefresh switches it on and off through its
        /// Enabled property.
        /// </summary>
        private readonly ShellChangeNotifier m_ShellChangeNotifier;
        protected bool m_Initialized;
        private bool m_ShowHiddenFiles;
        private ContextMenuStrip m_ContextMenuStrip;
        protected bool m_CollectSelectedPaths;
        protected PathCollection m_SelectedFiles;
        internal RenneBex.Com.IDropTargetHelper m_DropTargetHelper = null;
        protected System.Runtime.InteropServices.ComTypes.IDataObject m_DraggedDataObject;
        protected System.Runtime.InteropServices.ComTypes.IDataObject m_DroppedDataObject;
        private bool m_AutomaticRefresh;
        /// <summary>
        /// Supplies the system image list for views that do not use large icons; the large helper
        /// below is resized per view state.
        /// </summary>
        internal SystemImageListHelper m_SmallImageListHelper = null;
        internal SystemImageListHelper m_LargeImageListHelper = null;
        protected bool m_DetectRightClick;
        protected bool m_DetectLeftClick;
        internal SpecialFolderViewCache m_SpecialFolderViewCache = null;
        private EventHandler<BeforeShellDropEventArgs> m_BeforeShellDrop;
        private EventHandler m_ShowOptionChanged;
        private EventHandler<CheckStateChangedEventArgs> m_CheckStateChanged;
        internal System.Windows.Forms.DragDropEffects _DragDropEffects;
        internal IOleDropTarget _DropTarget;
        internal System.Collections.ArrayList _dragItems;
        internal EventHandler _itemsChanged = null;
        internal EventHandler _dragDataObjectChanged = null;
        internal bool _dragScrolling = false;
        internal bool _forceReload = false;
        private ShellControlConnector m_ShellControlConnector;
        private bool m_ShowFolders;
        private bool m_ShowInfoTips;
        private bool m_UseSlowInfoTip;
        private bool m_ShowThumbnailBorder;
        private Color m_ThumbnailBackColor;
        private ImageList _thumbNailImageList;
        private EventHandler m_InitializedEvent;
        private EventHandler<OperationEventArgs> m_OperationPerformed;
        private bool m_SortColumnsInvalid;
        /// <summary>
        /// Defaults to true, like m_ShowContextMenu and m_AllowDrag below; every other bool field
        /// starts false unless the constructor sets it.
        /// </summary>
        private bool m_ShellContextMenu = true;
        private bool m_NoFillOnStartup;
        private bool m_ShowContextMenu = true;
        private bool m_AllowDrag = true;
        private bool m_IsDropTarget;
        internal bool m_IsRefreshing;
        internal bool m_ColumnsCreated;


        #region m_InitializationData

        /// <summary>
        /// Holds the focused and hot item indexes, the thumbnail size, the header menu strip and
        /// the XP style flag, all read and written through the properties below.
        /// </summary>
        private GUIWaitCallbackWorkItem.ListViewSettings m_InitializationData = new GUIWaitCallbackWorkItem.ListViewSettings();

        #endregion // m_InitializationData

        #endregion // internal / protected members (fields/variables)

        #region internal / protected members (methods)


        /// <summary>
        /// The constructor creates this type with Activator.CreateInstance, passing this control as
        /// the only argument, so an override must return a type with a public constructor of that
        /// shape. The call runs during the base constructor, before any derived constructor body,
        /// so an override must not rely on fields that a derived constructor sets.
        /// </summary>
        protected virtual Type GetItemCollectionType()
        {
            return typeof(ShellListViewItemCollection<System.Windows.Forms.ListViewItem>);
        }

        /// <summary>
        /// Instantiated the same way as the item collection type: during the base constructor, with
        /// this control as the only constructor argument.
        /// </summary>
        protected virtual Type GetSelectedItemCollectionType()
        {
            return typeof(ShellListViewSelectedItemCollection<System.Windows.Forms.ListViewItem>);
        }


        /// <summary>
        /// The type returned here backs both Columns and InternalColumns. If it does not derive
        /// from RenneBexColumnCollection, InternalColumns returns null, and Columns returns null
        /// unless the type implements IRenneBexColumnCollection.
        /// </summary>
        protected virtual Type GetColumnHeaderCollectionType()
        {
            // As with the other collection types, the returned type needs a public constructor
            // taking this control, because the constructor builds it through
            // Activator.CreateInstance.
            return typeof(RenneBexColumnCollection);
        }


        #endregion  // internal / protected members (methods)

        #region IsUpdating

        /// <summary>
        /// Supports nested begin/end pairs: setting true, true, then false leaves the count at 1,
        /// so the getter still reports true until the last matching false.
        /// </summary>
        internal bool IsUpdating
        {
            get
            {
                return m_UpdateCount > 0;
            }
            set
            {
                if (value)
                    m_UpdateCount++;
                else
                    m_UpdateCount--;
            }
        }

        #endregion // IsUpdating

        #region constructor

        public CysarenBaseShellListView()
            : base()
        {
            // Focused index, hot index and both sort indexes start at -1, and the initial sort
            // column at -2, before anything is shown.
            m_InitializationData.FocusedItemIndex = -1;
            m_InitialSortColumnIndex = -2;
            m_SortColumnShellIndex   = -1;
            m_SortColumnIndex        = -1;

            // Item tooltips start on, matching the default true of ShowInfoToolTips, whose setter
            // can only turn them on.
            this.ShowItemToolTips = true;
            this.m_ShellBrowser = new ShellBrowser();
            m_ShellChangeNotifier = new ShellChangeNotifier();
            this.m_ShowFolders = true;

            this.m_ShowHiddenFiles = true;
            this.m_ShowThumbnailBorder = true;
            this.m_ThumbnailBackColor = Color.LightGray;
            m_InitializationData.ThumbnailSize = new System.Drawing.Size(96, 96);

            this.m_SmallImageListHelper = new SystemImageListHelper(SystemImageListSize.SmallIcons);
            this.m_LargeImageListHelper = new SystemImageListHelper(SystemImageListSize.LargeIcons);

            this.m_ShowInfoTips = true;
            this.m_SpecialFolderViewCache = new SpecialFolderViewCache();

            m_InitializationData.HotItemIndex = -1;

            // Right-clicks on the column header are routed to DisplayHeaderContextMenu for the
            // lifetime of the control.
            this.HeaderRightClick += new HeaderRightClickHandler(DisplayHeaderContextMenu);

            // Double buffering reduces flicker when the list is repainted, for example during
            // FullRefresh.
            this.DoubleBuffered = true;

            // Swaps the private item, selected-item and column collections of the base ListView
            // for this control's own types, found by field name through reflection. If a field is
            // not found, the base collection is left in place and Items, SelectedItems or Columns
            // keep the stock behaviour. Mono names the fields items, selected_items and columns.
            System.Reflection.FieldInfo _itemFieldInfo = (typeof(ListView)).GetField("listItemCollection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) ?? (typeof(ListView)).GetField("items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (_itemFieldInfo != null)
                _itemFieldInfo.SetValue(this, Activator.CreateInstance(GetItemCollectionType(), new object[] { this }));
            // Mono's selected index list is reset only by the item collection it was made with, so
            // it is made again for this control's own collection.
            (typeof(ListView)).GetField("selected_indices", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(this, new SelectedIndexCollection(this));
            // Mono's list view keeps room for a state image left of the icon only while its own
            // CheckBoxes is on (see CheckBoxes), and draws there image 0 or 1 from Checked: each
            // item's own state image is drawn over it once the items are painted.
            Control itemControl = (typeof(ListView)).GetField("item_control", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(this) as Control;
            // CheckRectReal is looked up on ListViewItem by name; when it or item_control is
            // absent, no paint handler is attached and no state images are drawn by this code.
            System.Reflection.PropertyInfo checkRect = (typeof(ListViewItem)).GetProperty("CheckRectReal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (itemControl != null && checkRect != null)
                itemControl.Paint += (sender, e) =>
                {
                    // Nothing is drawn unless the base list's own CheckBoxes is on, which
                    // SetMonoCheckBoxes controls, and a state image list has been assigned.
                    if (!base.CheckBoxes || StateImageList == null)
                        return;
                    foreach (ListViewItem item in Items)
                    {
                        Rectangle box = (Rectangle)checkRect.GetValue(item);
                        // Draws only items whose state image index falls inside the image list and
                        // whose check rectangle overlaps the area being repainted. With two
                        // images, index 1 is drawn and index 2 is skipped.
                        if (item.StateImageIndex >= 0 && item.StateImageIndex < StateImageList.Images.Count && box.IntersectsWith(e.ClipRectangle))
                            StateImageList.Draw(e.Graphics, box.Location, item.StateImageIndex);
                    }
                };

            // The selected-item collection is swapped with the same by-name lookup, trying the
            // .NET field name first and then the Mono name.
            _itemFieldInfo = (typeof(ListView)).GetField("selectedListViewItemCollection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) ?? (typeof(ListView)).GetField("selected_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (_itemFieldInfo != null)
                _itemFieldInfo.SetValue(this, Activator.CreateInstance(GetSelectedItemCollectionType(), new object[] { this }));

            // The column collection is swapped last; Columns and InternalColumns read it back
            // through base.Columns.
            _itemFieldInfo = (typeof(ListView)).GetField("columnHeaderCollection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) ?? (typeof(ListView)).GetField("columns", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (_itemFieldInfo != null)
                _itemFieldInfo.SetValue(this, Activator.CreateInstance(GetColumnHeaderCollectionType(), new object[] { this }));
        }

        #endregion  // constructor


        #region Public Methods and Properties

        #region Font

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // The base font is always applied first; the code below only affects
                // UseSystemFont.
                base.Font = value;

                // While ISupportInitialize initialization is running, the font is applied without
                // turning UseSystemFont off, so fonts restored by designer code leave that flag as
                // it was loaded.
                if (IsInitializing)
                    return;

                if (this.DesignMode)
                {
                    this.UseSystemFont = false;
                }
            }
        }

        #endregion // Font

        #region ViewState

        [Browsable(false)]
        protected virtual ViewState ViewState
        {
            set
            {
                // Repeating the same value is ignored only after initialization; before that,
                // every set reapplies the view and raises OnShowOptionChanged.
                if (this.IsInitialized && m_viewState == value)
                {
                    return;
                }

                m_viewState = value;

                // The base check boxes are cleared before View changes and restored afterwards,
                // because SetMonoCheckBoxes tests base.View for Tile and must see the new view.
                SetMonoCheckBoxes(false);
                switch (value)
                {
                    case ViewState.Details:
                        base.View = System.Windows.Forms.View.Details;
                        break;
                    case ViewState.LargeIcons:
                        base.View = System.Windows.Forms.View.LargeIcon;
                        break;
                    case ViewState.SmallIcons:
                        // SmallIcons maps to View.SmallIcon, so the View getter reports SmallIcon
                        // after View is set to SmallIcon.
                        base.View = System.Windows.Forms.View.SmallIcon;
                        break;
                    case ViewState.List:
                        base.View = System.Windows.Forms.View.List;
                        break;
                    case ViewState.Tile:
                        base.View = System.Windows.Forms.View.Tile;
                        // The tile keeps its current width when positive, or else gets 400, and
                        // its height is five font lines. With a 15-pixel font the tile becomes 400
                        // by 75.
                        base.TileSize = new Size(base.TileSize.Width > 0 ? base.TileSize.Width : 400, 5 * this.Font.Height);
                        break;
                    case ViewState.Thumbnails:
                        // Thumbnails reuse LargeIcon layout; CleanUpThumbnails runs on every
                        // switch into this state.
                        base.View = System.Windows.Forms.View.LargeIcon;
                        this.CleanUpThumbnails();
                        break;
                    // ExtraLargeIcons and LargerIcons also use LargeIcon layout; the icon size
                    // comes from the large image list helper below, sized by SizeForViewState.
                    case ViewState.ExtraLargeIcons:
                        base.View = System.Windows.Forms.View.LargeIcon;
                        break;
                    case ViewState.LargerIcons:
                        base.View = System.Windows.Forms.View.LargeIcon;
                        break;
                    default:
                        base.View = System.Windows.Forms.View.LargeIcon;
                        break;
                }
                // Restores the base check boxes from the stored setting, now that the new view is
                // in place.
                SetMonoCheckBoxes(m_CheckBoxes);

                // Check that this object has been initialized:
                if (this.IsInitialized)
                {
                    // Set large and small image lists:
                    if (m_viewState == ViewState.Thumbnails)
                    {
                        // The thumbnail list replaces the large image list, so items are drawn at
                        // ThumbnailSize instead of system icon size.
                        this.LargeImageList = thumbNailImageList;
                    }
                    else if (m_viewState == ViewState.LargeIcons || m_viewState == ViewState.ExtraLargeIcons
                        || m_viewState == ViewState.LargerIcons || m_viewState == ViewState.Tile)
                    {
                        // Use the system image list with the size of the current view:
                        this.LargeImageList = null;
                        // LargeImageList is cleared first, then the helper is resized for the view
                        // state and attached, so the large-icon views each get their own icon
                        // size.
                        m_LargeImageListHelper.Size = SystemImageListHelper.SizeForViewState(this.m_viewState);
                        m_LargeImageListHelper.SetSystemImageList(this);
                    }
                    else
                        m_SmallImageListHelper.SetSystemImageList(this);

                    // Refresh the complete list:
                    this.FullRefresh();

                    // Set the sorting icon for the item that is currently
                    // used for sorting:
                    this.UpdateColumnBitmaps();

                }
                // Raised after every set that passes the early return, whether or not the control
                // is initialized.
                OnShowOptionChanged();
            }
            get
            {
                return m_viewState;
            } /* end of get accessor */
        } /* ViewState */
        #endregion // ViewState

        #region View

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Bindable(false)]
        public new View View
        {
            set
            {
                // Only the five WinForms views can be set here; Details and any other value end up
                // as ViewState.Details.
                switch (value)
                {
                    case System.Windows.Forms.View.LargeIcon:
                        ViewState = ViewState.LargeIcons;
                        break;
                    case System.Windows.Forms.View.List:
                        ViewState = ViewState.List;
                        break;
                    case System.Windows.Forms.View.SmallIcon:
                        ViewState = ViewState.SmallIcons;
                        break;
                    case System.Windows.Forms.View.Tile:
                        ViewState = ViewState.Tile;
                        break;
                    case System.Windows.Forms.View.Details:
                    default:
                        ViewState = ViewState.Details;
                        break;
                }
            }

            get
            {
                // Reports the base view, so Thumbnails, ExtraLargeIcons and LargerIcons all read
                // back as LargeIcon here; ViewState holds the precise mode.
                return base.View;
            }
        }
        #endregion // View

        #region ShowInfoToolTips

        [Category("Appearance")]
        [DefaultValue(true)]
        [Description("Whether to show the informational shell tooltips, the default is true")]
        public virtual bool ShowInfoToolTips
        {
            get
            {
                return this.m_ShowInfoTips;
            }
            set
            {
                // Turning info tips on also forces ShowItemToolTips on; turning them off leaves
                // ShowItemToolTips as it is.
                if (value)
                    this.ShowItemToolTips = true;
                // The option-changed event fires only when the value actually changes.
                if (m_ShowInfoTips != value)
                {
                    m_ShowInfoTips = value;
                    OnShowOptionChanged();
                }
            }
        }

        #endregion ShowInfoToolTips

        #region Columns

        [Browsable(false)]
        public new IRenneBexColumnCollection Columns
        {
            get
            {
                // Returns null when the swapped column collection does not implement
                // IRenneBexColumnCollection.
                return base.Columns as IRenneBexColumnCollection;
            }
        }

        #endregion // Columns

        protected internal RenneBexColumnCollection InternalColumns
        {
            get
            {
                return base.Columns as RenneBexColumnCollection;
            }
        }

        #region UseSlowInfoTip

        [Category("ShellBrowser")]
        [Description("If true, the slow tooltip that contains additional information like the folder size is used. Setting this value to false increases the performance.")]
        [DefaultValue(false)]
        public virtual bool UseSlowInfoTip
        {
            set
            {
                // Stored only; nothing shown here refreshes the list when it changes.
                m_UseSlowInfoTip = value;
            }
            get
            {
                return m_UseSlowInfoTip;
            }
        }

        #endregion // UseSlowInfoTip

        #region CheckBoxes

        [Category("ShellBrowser")]
        [Description("Use this property to turn on or off the checkboxes for file and folder selection. The checkboxes will only work, if a ShellControlConnector has been assigned to the ShellControlConnector property of this component. It will automatically synchronize the selection state of the items in multiple shell controls linked together with this ShellControlConnector.")]
        public virtual new bool CheckBoxes
        {
            get
            {
                return m_CheckBoxes;
            }
            set
            {
                // Work is done only when the value changes; a repeated set does nothing, not even
                // a refresh.
                if (m_CheckBoxes != value)
                {
                    m_CheckBoxes = value;
                    if (m_CheckBoxes)
                    {
                        // Outside initialization, turning check boxes on without a connector is
                        // undone at once, and in the designer a warning naming the control type is
                        // shown. During initialization the check is skipped, so the designer can
                        // set this before the connector.
                        if (this.ShellControlConnector == null && !IsInitializing)
                        {
                            m_CheckBoxes = false;
                            if (this.DesignMode)
                            {
                                MessageBox.Show(Resources.CysarenComponent_Checkbox_Warning + this.GetType().ToString());
                            }
                        }
                        else
                        {
                            // The check box state images come from the system helper; items show
                            // them through StateImageIndex.
                            StateImageList = SystemImageListHelper.GetCheckboxImageList();
                        }
                    }
                    else
                    {
                        StateImageList = null;
                    }
                    // The base check boxes and a full refresh follow every change, including one
                    // just undone for lack of a connector.
                    SetMonoCheckBoxes(m_CheckBoxes);
                    FullRefresh();
                }
            }
        }

        /// <summary>
        /// Under Mono the list's own CheckBoxes keeps the room for the state images (see the
        /// constructor); Mono's list view has no check boxes in Tile view.
        /// </summary>
        private void SetMonoCheckBoxes(bool on)
        {
            // Has no effect outside Mono. In Tile view the base check boxes stay off even when
            // requested.
            if (ShellBrowser.IsMono)
                base.CheckBoxes = on && base.View != System.Windows.Forms.View.Tile;
        }

        #endregion // CheckBoxes

        #region ForceShellWindowsXpStyle

        internal bool ForceShellWindowsXpStyle
        {
            get
            {
                // Only stored in the initialization settings; nothing shown here applies it at
                // once.
                return m_InitializationData.ForceWindowsXpStyle;
            }
            set
            {
                m_InitializationData.ForceWindowsXpStyle = value;
            }
        }
        #endregion // ForceShellWindowsXpStyle

        #region NumCustomColumns

        internal int NumCustomColumns
        {
            get
            {
                // Columns beyond the shell columns count as custom. With 7 columns and 5 shell
                // columns this returns 2; with no column collection it returns 0.
                if (Columns == null)
                    return 0;
                else
                    return Columns.Count - NumShellColumns;
            }
        }

        #endregion // NumCustomColumns


        #region Properties

        #region CheckedItems

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ListView.CheckedListViewItemCollection CheckedItems
        {
            get
            {
                // Returns the base collection unchanged, but with attributes that keep it out of
                // the property grid and out of designer serialization.
                return base.CheckedItems;
            }
        }

        #endregion // CheckedItems

        #region ThumbnailBorderColor

        [Category("Appearance")]
        [Description("Get or set the color of the frame that is drawn around the thumbnails. If this value is set to null, no frame will be shown.")]
        public Color ThumbnailBorderColor
        {
            get
            {
                // Backed by the same field as the thumbnail back color, which the constructor sets
                // to LightGray; setting it does not refresh the list.
                return m_ThumbnailBackColor;
            }
            set
            {
                m_ThumbnailBackColor = value;
            }
        }
        #endregion // ThumbnailBorderColor

        #region Thumbnails

        [Description("Obsolete: Use ViewState.Thumbnails instead.")]
        [Browsable(false)]
        [DefaultValue(false)]
        public bool Thumbnails
        {
            get
            {
                return this.ViewState == ViewState.Thumbnails;
            }
            set
            {
                // Setting false always switches to Details, even when the current view is not
                // Thumbnails.
                if (value == true)
                {
                    this.ViewState = ViewState.Thumbnails;
                }
                else
                {
                    this.ViewState = ViewState.Details;
                }
            }
        }

        #endregion // Thumbnails

        #region ThumbnailSize

        [Category("ShellBrowser")]
        [Description("Indicates the size (in pixels) of the thumbnail images.")]
        public Size ThumbnailSize
        {
            set
            {
                // Only a different size triggers a full refresh; the default from the constructor
                // is 96 by 96.
                if (value != m_InitializationData.ThumbnailSize)
                {
                    m_InitializationData.ThumbnailSize = value;
                    FullRefresh();
                }
            }
            get
            {
                return m_InitializationData.ThumbnailSize;
            }
        }
        #endregion // ThumbnailSize

        #region ShowExtraLargeIcons

        [Description("Obsolete: Use ViewState.ExtraLargeIcons instead.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Bindable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShowExtraLargeIcons
        {
            get
            {
                return (this.ViewState == ViewState.ExtraLargeIcons);
            }
            set
            {
                // Unlike Thumbnails, setting false switches to Details only when ExtraLargeIcons
                // is the current view.
                if (value == true)
                {
                    this.ViewState = ViewState.ExtraLargeIcons;
                }
                else if (this.ViewState == ViewState.ExtraLargeIcons)
                {
                    this.ViewState = ViewState.Details;
                }
            }
        }

        #endregion // ShowExtraLargeIcons


        #region ShellControlConnector

        [Category("ShellBrowser")]
        [Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
        [DefaultValue(null)]
        public ShellControlConnector ShellControlConnector
        {
            get
            {
                // The getter calls m_IsInDesignMode with DesignMode and discards the result before
                // returning the stored connector.
                this.ShellBrowser.m_IsInDesignMode(this.DesignMode);

                return m_ShellControlConnector;
            }

            set
            {
                // When m_IsInDesignMode returns true, the assignment is ignored and the current
                // connector stays registered.
                if (this.ShellBrowser.m_IsInDesignMode(this.DesignMode))
                    return;

                // The old connector is deregistered before the new one is registered, so the
                // control is registered with at most one connector. Assigning the same connector
                // again deregisters and then re-registers it.
                if (m_ShellControlConnector != null)
                    m_ShellControlConnector.DeregisterShellControl(this);

                m_ShellControlConnector = value;
                if (m_ShellControlConnector != null)
                    m_ShellControlConnector.RegisterShellControl(this);
            }
        }
        #endregion // ShellControlConnector

        #region AutomaticRefresh

        [Category("ShellBrowser")]
        [Description("Set this property to true if you like the component to be refreshed if the contents of the control change, e.g. if file system elements are added or removed.")]
        [DefaultValue(true)]
        [Browsable(true)]
        public bool AutomaticRefresh
        {
            set
            {
                // The notifier is switched before the flag is stored, so the getter reflects the
                // last value passed to the notifier.
                this.ShellChangeNotifier.Enabled = value;
                m_AutomaticRefresh = value;
            }
            get
            {
                return m_AutomaticRefresh;
            }
        }
        #endregion // AutomaticRefresh

        #region ShellChangeNotifier

        [Category("ShellBrowser")]
        [Description("Returns the reference to the ShellChangeNotifier that is associated with this FileList instance.")]
        protected internal ShellChangeNotifier ShellChangeNotifier
        {
            get
            {
                return m_ShellChangeNotifier;
            }
        }

        #endregion // ShellChangeNotifier

        #region UsedShColumnIds

        [Browsable(false)]
        public SHCOLUMNID[] UsedShColumnIds
        {
            get
            {
                // Collects the shell column id of every non-custom column in column order; with no
                // column collection the result is an empty array.
                List<SHCOLUMNID> shColumnIds = new List<SHCOLUMNID>();
                int i = 0;
                if (Columns != null)
                {
                    for (i = 0; i < Columns.Count; i++)
                    {
                        if (!IsCustomColumn(i))
                        {
                            shColumnIds.Add(Columns[i].ShellColumnId);
                        }
                    }
                }
                return shColumnIds.ToArray();
            }
        }
        #endregion // UsedShColumnIds

        #region HeaderMenuStrip

        /// <summary>
        /// Get/set the ContextMenuStrip to show when the header is right-clicked.
        /// </summary>
        [Browsable(false)]
        public ContextMenuStrip HeaderMenuStrip
        {
            get
            {
                // The default header menu is built lazily on first read. Setting null makes the
                // next read build a new one through CreateHeaderContextMenu.
                if (m_InitializationData.HeaderMenuStrip == null)
                    CreateHeaderContextMenu();
                return m_InitializationData.HeaderMenuStrip;
            }
            set
            {
                // Stored without building anything; the menu is used when DisplayHeaderContextMenu
                // handles a header right-click.
                m_InitializationData.HeaderMenuStrip = value as ContextMenuStrip;
            }
        }
        #endregion // HeaderMenuStrip

        #endregion // Properties

        #endregion // Public Methods and Properties


    }
}
