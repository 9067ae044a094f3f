/*
 * A ListBox drawn item by item. OnMouseMove and OnMouseLeave track the item under the pointer in
 * _hoverIndex and invalidate when it changes. OnDrawItem reads that index together with the
 * selection state to pick fore, fill and border colours through First. It then draws a rounded box
 * scaled by the DPI factor and single-line text placed with WImageButtonPainter.TextFlags.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Owner-drawn list box: each item is a rounded box (CornerRadius) in the normal, hover or
    /// down (selected) colours, with its text (through Format) placed by TextAlign. Empty hover
    /// and down colours fall back to the normal ones.
    /// </summary>
    public class WImageListBox : ListBox
    {
        /// <summary>
        /// Index under the pointer, -1 for none; IndexFromPoint also gives -1 (ListBox.NoMatches)
        /// below the last item.
        /// </summary>
        private int _hoverIndex = -1;

        public ContentAlignment TextAlign { get; set; }

        public Color NormalForeColor { get; set; }
        public Color HoverForeColor { get; set; }
        public Color DownForeColor { get; set; }
        public Color NormalBackColor { get; set; }
        public Color HoverBackColor { get; set; }
        public Color DownBackColor { get; set; }
        public Color NormalBorderColor { get; set; }
        public Color HoverBorderColor { get; set; }
        public Color DownBorderColor { get; set; }

        public ArcRadiusF CornerRadius { get; set; }

        public WImageListBox()
        {
            Font = GlobalFonts.Font12;
            BorderStyle = BorderStyle.None;
            DrawMode = DrawMode.OwnerDrawFixed;
            IntegralHeight = false;
            TextAlign = ContentAlignment.MiddleLeft;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var index = IndexFromPoint(e.Location);
            // Only a change of item repaints, and then the whole control, so both the old and the
            // new hover item are redrawn.
            if (index != _hoverIndex)
            {
                _hoverIndex = index;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_hoverIndex != -1)
            {
                _hoverIndex = -1;
                Invalidate();
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            var g = e.Graphics;
            var bounds = e.Bounds;
            // The full item bounds are cleared first, even when the index is out of range and
            // nothing else is drawn.
            using (var brush = new SolidBrush(NormalBackColor.IsEmpty ? BackColor : NormalBackColor))
            {
                g.FillRectangle(brush, bounds);
            }
            if (e.Index < 0 || e.Index >= Items.Count)
                return;

            Color fore, back, border;
            // Selection outranks hover. Fore falls back to the control's ForeColor, while fill and
            // border may stay empty and are then not drawn.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                fore = First(DownForeColor, HoverForeColor, NormalForeColor, ForeColor);
                back = First(DownBackColor, HoverBackColor, NormalBackColor);
                border = First(DownBorderColor, HoverBorderColor, NormalBorderColor);
            }
            else if (e.Index == _hoverIndex)
            {
                fore = First(HoverForeColor, NormalForeColor, ForeColor);
                back = First(HoverBackColor, NormalBackColor);
                border = First(HoverBorderColor, NormalBorderColor);
            }
            else
            {
                fore = First(NormalForeColor, ForeColor);
                back = NormalBackColor;
                border = NormalBorderColor;
            }

            float scaleX, scaleY;
            DpiEx.RefreshDpi(this, out scaleX, out scaleY);
            var mode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // One pixel smaller so the border's right and bottom lines stay inside the item.
            var shape = new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            if (!back.IsEmpty)
            {
                using (var path = shape.CreateRoundPath(CornerRadius, scaleX, scaleY))
                using (var brush = new SolidBrush(back))
                {
                    g.FillPath(brush, path);
                }
            }
            if (!border.IsEmpty)
            {
                g.DrawRoundRectangle(new RoundRectangleArgs
                {
                    Rectangle = shape,
                    CornerRadius = CornerRadius,
                    ScaleX = scaleX,
                    ScaleY = scaleY,
                    DrawBorder = true,
                    BorderPen = new Pen(border)
                });
            }
            g.SmoothingMode = mode;

            // The text is inset horizontally by 6 scaled units: 8 at scale 1.25, where 7.5 rounds
            // to even.
            var textBounds = Rectangle.Inflate(bounds, -(int)Math.Round(6 * scaleX), 0);
            // & binds tighter than |, so WordBreak is removed and SingleLine added, keeping the
            // alignment, EndEllipsis and NoPrefix from TextFlags.
            TextRenderer.DrawText(g, GetItemText(Items[e.Index]), Font, textBounds, fore,
                WImageButtonPainter.TextFlags(TextAlign, true, false) & ~TextFormatFlags.WordBreak | TextFormatFlags.SingleLine);
        }

        private static Color First(params Color[] colors)
        {
            foreach (var color in colors)
            {
                if (!color.IsEmpty)
                    return color;
            }
            return Color.Empty;
        }
    }
}
