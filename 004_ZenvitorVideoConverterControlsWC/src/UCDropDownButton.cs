using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.Infrastructure;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Button with a drop-down menu: image, text and the arrow image side by side. In SplitMode
    /// the part left of the arrow raises ButtonClick and only the arrow opens DropDownMenu;
    /// otherwise any click opens the menu. The part under the mouse is filled in HoverBackColor,
    /// and in DownBackColor while pressed.
    /// </summary>
    public class UCDropDownButton : UserControl
    {
        private bool _hoverButton;
        private bool _hoverArrow;
        private bool _down;

        public event EventHandler ButtonClick;

        public bool SplitMode { get; set; }

        public ContextMenuStrip DropDownMenu { get; set; }

        /// <summary>
        /// The items of DropDownMenu; empty without a menu.
        /// </summary>
        public ToolStripItem[] DropDownItems
        {
            // Returns a new array on every call; adding to or removing from it leaves the menu
            // unchanged.
            get { return DropDownMenu == null ? new ToolStripItem[0] : DropDownMenu.Items.Cast<ToolStripItem>().ToArray(); }
        }

        public Image NormalImage { get; set; }
        public Image DisableImage { get; set; }
        public Image DropDownButtonImage { get; set; }

        public Color HoverBackColor { get; set; }
        public Color DownBackColor { get; set; }

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                // With AutoSize on, the parent lays out again so the button is resized for the new
                // text.
                if (AutoSize && Parent != null)
                    Parent.PerformLayout(this, "Text");
                Invalidate();
            }
        }

        public UCDropDownButton()
        {
            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            // This style must be on before BackColor is set to Transparent below; WinForms refuses
            // a transparent back colour without it.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            BackColor = Color.Transparent;
            Margin = Padding.Empty;
        }

        private Image CurrentImage
        {
            // A disabled button falls back to NormalImage when no DisableImage is set.
            get { return Enabled ? NormalImage : (DisableImage ?? NormalImage); }
        }

        private int ArrowWidth
        {
            // Four pixels of room around the arrow image, e.g. an 8-pixel image gives 12; without
            // an image the drawn triangle gets 12.
            get { return DropDownButtonImage != null ? DropDownButtonImage.Width + 4 : 12; }
        }

        /// <summary>
        /// The arrow part at the right edge, inside Padding.
        /// </summary>
        private Rectangle ArrowBounds
        {
            get
            {
                var rect = ClientRectangle;
                // Padding.Right belongs to the arrow, so presses in the right padding count as
                // arrow presses.
                return new Rectangle(rect.Right - Padding.Right - ArrowWidth, rect.Top, ArrowWidth + Padding.Right, rect.Height);
            }
        }

        /// <summary>
        /// Example: Padding 4 on each side, no arrow image, a 16x16 image and text measuring 40x20
        /// give 8 + 12 + 16 + 40 + 2 = 78 wide by 8 + 20 = 28 high.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            var image = CurrentImage;
            var width = Padding.Horizontal + ArrowWidth;
            var height = Padding.Vertical;
            var contentHeight = 0;
            if (image != null)
            {
                width += image.Width;
                contentHeight = image.Height;
            }
            if (!string.IsNullOrEmpty(Text))
            {
                var textSize = TextRenderer.MeasureText(Text, Font);
                width += textSize.Width + (image != null ? 2 : 0);
                contentHeight = Math.Max(contentHeight, textSize.Height);
            }
            return new Size(width, height + contentHeight);
        }

        public void ShowDropDown()
        {
            if (DropDownMenu != null && Enabled)
            {
                // Opens at the button's bottom-left corner; does nothing without a menu or while
                // disabled.
                DropDownMenu.Show(this, new Point(0, Height));
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var overArrow = ArrowBounds.Contains(e.Location);
            // Outside SplitMode both parts count as hovered, so OnPaint fills the whole button.
            var hoverArrow = SplitMode ? overArrow : true;
            var hoverButton = SplitMode ? !overArrow : true;
            if (hoverArrow != _hoverArrow || hoverButton != _hoverButton)
            {
                _hoverArrow = hoverArrow;
                _hoverButton = hoverButton;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Clearing _down here means a release after the pointer has left raises nothing.
            _hoverArrow = _hoverButton = _down = false;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                _down = true;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Only a release that follows a left press on this button counts.
            if (e.Button != MouseButtons.Left || !_down)
                return;
            _down = false;
            Invalidate();
            // _down is cleared first, so the button repaints unpressed even when the release lands
            // outside and nothing is raised.
            if (!ClientRectangle.Contains(e.Location))
                return;
            if (SplitMode && !ArrowBounds.Contains(e.Location))
            {
                var handler = ButtonClick;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
            else
            {
                ShowDropDown();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            var rect = ClientRectangle;
            var arrow = ArrowBounds;
            // Without a DownBackColor the pressed state looks the same as hover.
            var back = _down ? (DownBackColor.IsEmpty ? HoverBackColor : DownBackColor) : HoverBackColor;
            if (Enabled && !back.IsEmpty && (_hoverButton || _hoverArrow))
            {
                using (var brush = new SolidBrush(back))
                {
                    if (_hoverButton && _hoverArrow)
                        g.FillRectangle(brush, rect);
                    else if (_hoverArrow)
                        g.FillRectangle(brush, arrow);
                    else
                        g.FillRectangle(brush, Rectangle.FromLTRB(rect.Left, rect.Top, arrow.Left, rect.Bottom));
                }
            }

            // Content ends at arrow.Left, so image and text never run into the arrow part.
            var content = Rectangle.FromLTRB(rect.Left + Padding.Left, rect.Top + Padding.Top, arrow.Left, rect.Bottom - Padding.Bottom);
            var image = CurrentImage;
            if (image != null)
            {
                var imageBounds = WImageButtonPainter.Align(image.Size, new Rectangle(content.Left, content.Top, image.Width, content.Height), ContentAlignment.MiddleLeft);
                g.DrawImage(image, imageBounds);
                // The text starts 2 pixels right of the image, matching the 2 added in
                // GetPreferredSize.
                content = Rectangle.FromLTRB(imageBounds.Right + 2, content.Top, content.Right, content.Bottom);
            }
            if (!string.IsNullOrEmpty(Text) && content.Width > 0)
            {
                TextRenderer.DrawText(g, Text, Font, content, Enabled ? ForeColor : SystemColors.GrayText,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }

            if (DropDownButtonImage != null)
            {
                g.DrawImage(DropDownButtonImage, WImageButtonPainter.Align(DropDownButtonImage.Size, arrow, ContentAlignment.MiddleCenter));
            }
            else
            {
                var cx = arrow.Left + arrow.Width / 2f;
                var cy = arrow.Top + arrow.Height / 2f;
                using (var brush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
                {
                    // An 8-pixel-wide, 4-pixel-high triangle pointing down, centred in the arrow
                    // part.
                    g.FillPolygon(brush, new[] { new PointF(cx - 4, cy - 2), new PointF(cx + 4, cy - 2), new PointF(cx, cy + 2) });
                }
            }
        }
    }
}
