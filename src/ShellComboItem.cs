namespace RenneBex
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Forms;


    /// <summary>
    /// Implements the inherited class of the ShellItem,
    /// this one is used in the combobox.
    /// </summary>
    public class ShellComboItem : ShellItem, IComparable<ShellComboItem>
    {
        #region constructor

        /// <summary>
        /// Constructor for the ShellComboItem
        /// </summary>
        /// <param name="p_PIDL">The Pidl of the item, can be null</param>
        /// <param name="p_Caption">The caption</param>
        /// <param name="p_Indent">Identation level for the hierarchy</param>
        public ShellComboItem(ItemIdList p_PIDL, string p_Caption, int p_Indent)
            :
            this(p_PIDL, p_Caption, p_Indent, false)
        {
        }

        /// <summary>
        /// Constructor for the ShellComboItem
        /// </summary>
        /// <param name="p_PIDL">The Pidl of the item, can be null</param>
        /// <param name="p_Caption">The caption</param>
        /// <param name="p_Indent">Identation level for the hierarchy</param>
        /// <param name="p_Persistent">Determines if this item should be removed from the combobox</param>
        public ShellComboItem(ItemIdList p_PIDL, string p_Caption, int p_Indent, bool p_Persistent)
            :
            base(p_PIDL, p_Caption)
        {
            // The indent is stored as given with no range check; DrawItem multiplies it by the
            // icon width.
            this.m_ComboItemParams.Indent = p_Indent;
            this.m_ComboItemParams.IsPersistent = p_Persistent;
        }
        #endregion constructor

        #region property IsPersistent

        /// <summary>
        /// Returns if this item is persistent
        /// </summary>
        public bool IsPersistent
        {
            get
            {
                return m_ComboItemParams.IsPersistent;
            }
        }
        #endregion property IsPersistent

        #region property Indent

        /// <summary>
        /// Returns the indent of this item
        /// </summary>
        public int Indent
        {
            get
            {
                return this.m_ComboItemParams.Indent;
            }
        }

        /// <summary>
        /// The member struct for combo item.
        /// </summary>
        private ShellComboItemParams m_ComboItemParams = new ShellComboItemParams();

        private struct ShellComboItemParams
        {
            public int Indent;
            public bool IsPersistent;
        }
        #endregion property Indent

        #region methods

        /// <summary>
        /// Draws a particular combobox item at the specified location
        /// within the specified bounds.
        /// </summary>
        /// <param name="p_DisplayControl">Information required to draw the combobox item</param>
        /// <param name="p_ShowFullPath">true if the full path should be shown as the caption</param>
        /// <param name="evtArgs"></param>
        public void DrawItem(Control p_DisplayControl, DrawItemEventArgs evtArgs, bool p_ShowFullPath)
        {
            if (evtArgs == null)
            {
                throw new ArgumentNullException("evtArgs");
            }

            if (p_DisplayControl == null)
            {
                throw new ArgumentNullException("p_DisplayControl");
            }

            bool l_bNoPath = false;
            Rectangle l_Rectangle = evtArgs.Bounds;
            Graphics l_Graphics = evtArgs.Graphics;
            Font l_Font = p_DisplayControl.Font;
            // When there is no icon, the width is 0, so the text starts 2 pixels in and
            // indentation has no effect.
            int l_XSize = SystemImage != null ? SystemImage.Width : 0;
            object l_ItemText = this.Caption;
            int l_XIndent = 0;

            // The edit part of the combo box is drawn without indentation, and it may show the
            // full path instead of the caption.
            if ((evtArgs.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit)
            {
                if (p_ShowFullPath)
                {
                    // PIDL.Path is read here, so the id list must be non-null whenever
                    // ShowFullPath is used in the edit area.
                    if (PIDL.Path.Length > 0)
                    {
                        // Use the PIDL path , e.g. The desktop will not have a path, so the caption is used
                        l_ItemText = PIDL.Path;
                    }
                    else
                    {
                        // With no path, the caption is kept, and the selection highlight is
                        // suppressed below, so the edit box does not look selected.
                        l_bNoPath = true;
                    }
                }
            }
            else
            {
                // One icon width is used per indent level; for example, an indent of 2 with
                // 16-pixel icons shifts the item right by 32 pixels.
                l_XIndent = this.Indent * l_XSize;
            }

            // The text area begins after the 2-pixel margin, the indent and one icon width; the
            // icon itself is drawn in the gap to the left of it.
            Rectangle bounds = new Rectangle(
                2 + l_Rectangle.X + l_XSize + l_XIndent, l_Rectangle.Y, l_Rectangle.Width, l_Rectangle.Height);

            // draw the background
            using (var hBkBrush = new SolidBrush(p_DisplayControl.BackColor))
            {
                bool l_bHighlight = (evtArgs.State & DrawItemState.Selected) == DrawItemState.Selected && !l_bNoPath;

                if (l_bHighlight)
                {
                    l_Graphics.FillRectangle(SystemBrushes.Highlight, bounds);
                }
                else
                {
                    l_Graphics.FillRectangle(hBkBrush, bounds);
                }

                // The text is moved 1 pixel down inside the filled area.
                float l_YPos = bounds.Y + 1;
                float l_XPos = bounds.X;

                RectangleF l_LocationRect = new RectangleF(l_XPos, l_YPos, bounds.Width, bounds.Height);

                // If selected is drawn, then highlight the text.
                if (l_bHighlight)
                {
                    // Text is drawn in fixed black or white rather than the control's ForeColor,
                    // so custom colours do not apply to it.
                    l_Graphics.DrawString(
                        l_ItemText as string, l_Font, Brushes.White, l_LocationRect);
                }
                else
                {
                    l_Graphics.DrawString(l_ItemText as string, l_Font, Brushes.Black, l_LocationRect);
                }
            }

            // draw the image
            if (SystemImage == null)
            {
                return;
            }

            // The icon is drawn after the background fill, so the fill does not paint over it; it
            // sits at the indent, left of the text.
            evtArgs.Graphics.DrawImage(SystemImage, l_Rectangle.X + l_XIndent, l_Rectangle.Y);
        }

        #endregion methods

        #region methods IComparable
        /// <summary>
        /// This method is used to compare a ComboIndex to another ComboIndex
        /// base is used the PIDL as the comparator for this
        /// </summary>
        /// <param name="other">the object container</param>
        /// <returns></returns>
        public int CompareTo(ShellComboItem other)
        {
            // This delegates to the id-list ordering in ShellItem, so indent and persistence have
            // no effect on sort order.
            return base.CompareTo(other);
        }
        #endregion methods IComparable
    }
}
