/*
 * Paints one subtitle style preview cell. The label's text becomes a glyph outline inside the
 * control. It is then drawn in layers: an optional background box, an optional three-step shadow,
 * an optional outline and finally the filled text. Each layer takes its color from StyleColors and
 * is skipped when that color is Color.Empty. Mouse enter and leave flip a flag and repaint, so a
 * rounded frame marks the cell under the pointer or the one flagged Selected.
 */
using System;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Controls.WControl;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Zenvitor.VideoConverter.Component;

namespace Zenvitor.VideoConverter.WControl
{
    internal class LabelExSubtitleStyle : WImageLabel
    {
        /// <summary>
        /// Set by OnMouseEnter and cleared by OnMouseLeave; OnPaint reads it to decide whether to
        /// draw the frame and in which color.
        /// </summary>
        private volatile bool _mouseEntered;


        public LabelExSubtitleStyle()
        {
            // Fill makes the label take the whole area its parent gives it, so the frame drawn in
            // OnPaint traces that area.
            Dock = DockStyle.Fill;
            TextAlign = ContentAlignment.MiddleCenter;
            SetStyle(ControlStyles.Selectable, true);
        }

        public Color TextColor { get; set; }
        public SubtitleStyleColors StyleColors { get; set; }
        /// <summary>
        /// Used both to lay out the glyph path and to measure the background box; with a centered
        /// format the box lines up with the text, since both are centered in the same rectangle.
        /// </summary>
        public StringFormat StringFormat { get; set; }
        /// <summary>
        /// When true, a dark cyan frame is drawn; hovering takes precedence with a red frame.
        /// </summary>
        public bool Selected { get; set; }


        protected override void OnPaint(PaintEventArgs e)
        {
            var clientRectangle = ClientRectangle;

            var graphics = e.Graphics;
            graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;

            using (var path = new GraphicsPath())
            {
                // Shrinks the text area by 8 scaled pixels on the left and right and 4 on top and
                // bottom, e.g. a 200x40 cell at 100% scale leaves 184x32.
                var rect = clientRectangle;
                rect.Inflate(DpiEx.GetScaledValue(-8, DpiEx.ScaleXY.X),
                    DpiEx.GetScaledValue(-4, DpiEx.ScaleXY.Y));
                // The path takes an em size in pixels, so the font size is converted from its
                // unit; building a path lets the glyphs be stroked for shadow and outline as well
                // as filled.
                path.AddString(Text, Font.FontFamily, (int) Font.Style,
                    Font.Size*Font.Unit.UnitToPixelFactors().X, rect, StringFormat);

                if (!StyleColors.TextBackColor.IsEmpty)
                {
                    using (var brush = new SolidBrush(StyleColors.TextBackColor))
                    {
                        // The box is centered on the shrunken rectangle from the measured text
                        // size, e.g. a 120-wide text in a 184-wide rectangle starts 32 pixels in,
                        // then it is padded by 3 scaled pixels sideways and 1 vertically.
                        var size = graphics.MeasureString(Text, Font, PointF.Empty, StringFormat);
                        var textBackRect = new RectangleF(
                            new PointF(rect.Left + (rect.Width - size.Width)/2, rect.Top + (rect.Height - size.Height)/2),
                            size);
                        textBackRect.Inflate(DpiEx.GetScaledValue(3, DpiEx.ScaleXY.X), DpiEx.GetScaledValue(1, DpiEx.ScaleXY.Y));
                        graphics.FillRectangle(brush, textBackRect);
                    }
                }

                if (!StyleColors.TextShadowColor.IsEmpty)
                {
                    using (var shadowPen = new Pen(StyleColors.TextShadowColor, DpiEx.GetScaledValue(2.5f, DpiEx.ScaleXY.X)))
                    {
                        // The transforms accumulate, so the three strokes sit 0.5, 1.0 and 1.5
                        // scaled pixels right and down; ResetTransform must run before the outline
                        // and fill so those are drawn unshifted.
                        graphics.TranslateTransform(DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.X),
                            DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.Y));
                        graphics.DrawPath(shadowPen, path);
                        graphics.TranslateTransform(DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.X),
                            DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.Y));
                        graphics.DrawPath(shadowPen, path);
                        graphics.TranslateTransform(DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.X),
                            DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.Y));
                        graphics.DrawPath(shadowPen, path);
                        graphics.ResetTransform();
                    }
                }

                if (!StyleColors.TextBorderColor.IsEmpty)
                {
                    using (var borderPen = new Pen(StyleColors.TextBorderColor, DpiEx.GetScaledValue(2.5f, DpiEx.ScaleXY.X)))
                    {
                        graphics.DrawPath(borderPen, path);
                    }
                }

                using (var brush = new SolidBrush(TextColor))
                {
                    // Filling last covers the inner half of the shadow and outline strokes, so
                    // they show only as a rim around the glyphs.
                    graphics.FillPath(brush, path);
                }
            }

            if (_mouseEntered || Selected)
            {
                var rnd = clientRectangle;
                // The frame is inset 1 scaled pixel from the cell edge; a hovered cell shows red
                // even when it is also selected.
                rnd.Inflate(DpiEx.GetScaledValue(-1, DpiEx.ScaleXY.X),
                    DpiEx.GetScaledValue(-1, DpiEx.ScaleXY.Y));

                graphics.DrawRoundRectangle(new RoundRectangleArgs
                {
                    Rectangle = rnd,
                    CornerRadius = new ArcRadiusF(6),
                    ScaleX = DpiEx.ScaleX,
                    ScaleY = DpiEx.ScaleY,
                    DrawBorder = true,
                    BorderPen = _mouseEntered ? Pens.Red : Pens.DarkCyan
                });
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _mouseEntered = true;
            // Invalidate makes OnPaint redraw with the new flag, so the hover frame appears at
            // once rather than at the next repaint.
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _mouseEntered = false;
            Invalidate();
        }
    }
}
