using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Infrastructure.Extension
{
    public static class GraphicsExt
    {
        /// <summary>
        /// A closed path around the rectangle with the four corners rounded. Each radius is multiplied by
        /// scaleX horizontally and by scaleY vertically; a radius of 0 gives a square corner.
        /// </summary>
        public static GraphicsPath CreateRoundPath(this RectangleF rect, ArcRadiusF radius, float scaleX, float scaleY)
        {
            var path = new GraphicsPath();
            // A zero or negative size gets a plain rectangle path and ignores the radii.
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                path.AddRectangle(rect);
                return path;
            }
            // Arc diameters, limited to the rectangle so that arcs never cross.
            Func<float, float, float> dx = (r, max) => Math.Min(Math.Max(r, 0f) * 2f * scaleX, max);
            Func<float, float, float> dy = (r, max) => Math.Min(Math.Max(r, 0f) * 2f * scaleY, max);
            float ltw = dx(radius.LeftTop, rect.Width), lth = dy(radius.LeftTop, rect.Height);
            float rtw = dx(radius.RightTop, rect.Width), rth = dy(radius.RightTop, rect.Height);
            float rbw = dx(radius.RightBottom, rect.Width), rbh = dy(radius.RightBottom, rect.Height);
            float lbw = dx(radius.LeftBottom, rect.Width), lbh = dy(radius.LeftBottom, rect.Height);

            path.StartFigure();
            if (ltw > 0 && lth > 0)
            {
                // GDI+ angles run clockwise from the positive x axis, so 180 + 90 is the top-left
                // quarter.
                path.AddArc(rect.Left, rect.Top, ltw, lth, 180, 90);
            }
            else
            {
                // A zero-length line puts the square corner point into the path, so the next
                // segment joins from the true corner.
                path.AddLine(rect.Left, rect.Top, rect.Left, rect.Top);
            }
            if (rtw > 0 && rth > 0)
            {
                path.AddArc(rect.Right - rtw, rect.Top, rtw, rth, 270, 90);
            }
            else
            {
                path.AddLine(rect.Right, rect.Top, rect.Right, rect.Top);
            }
            if (rbw > 0 && rbh > 0)
            {
                path.AddArc(rect.Right - rbw, rect.Bottom - rbh, rbw, rbh, 0, 90);
            }
            else
            {
                path.AddLine(rect.Right, rect.Bottom, rect.Right, rect.Bottom);
            }
            if (lbw > 0 && lbh > 0)
            {
                path.AddArc(rect.Left, rect.Bottom - lbh, lbw, lbh, 90, 90);
            }
            else
            {
                path.AddLine(rect.Left, rect.Bottom, rect.Left, rect.Bottom);
            }
            path.CloseFigure();
            return path;
        }

        public static GraphicsPath CreateRoundPath(this Rectangle rect, ArcRadiusF radius, float scaleX, float scaleY)
        {
            return CreateRoundPath((RectangleF)rect, radius, scaleX, scaleY);
        }

        public static GraphicsPath CreateRoundPath(this Graphics g, RectangleF rect, ArcRadiusF radius, float scaleX, float scaleY)
        {
            return CreateRoundPath(rect, radius, scaleX, scaleY);
        }

        /// <summary>
        /// Draws the shadow, then the fill, then the border of a rounded rectangle.
        /// </summary>
        public static void DrawRoundRectangle(this Graphics g, RoundRectangleArgs args)
        {
            if (g == null || args == null)
            {
                return;
            }
            var rect = args.Rectangle;
            var radius = args.CornerRadius;
            if (args.DrawShadow && args.ShadowWidth > 0)
            {
                // The shadow is drawn as rings of one device pixel, from the outer colour at the edge of
                // the rectangle to the inner colour at the shape; their corners are concentric with
                // the shape's.
                var widthX = args.ShadowWidth * args.ScaleX;
                var widthY = args.ShadowWidth * args.ScaleY;
                // One ring per device pixel of shadow. For example, ShadowWidth 4 at scale 1.5
                // gives 6 rings.
                var steps = Math.Max(1, (int)Math.Ceiling(Math.Max(widthX, widthY)));
                for (var i = 0; i < steps; i++)
                {
                    // t runs from 0 at the outer ring to 1 at the innermost; a single ring uses
                    // the inner colour.
                    var t = steps == 1 ? 1f : (float)i / (steps - 1);
                    var insetX = widthX * (i + 0.5f) / steps;
                    var insetY = widthY * (i + 0.5f) / steps;
                    var ring = RectangleF.Inflate(rect, -insetX, -insetY);
                    // Outer rings get larger radii, in unscaled units that CreateRoundPath then
                    // scales. With 4 units and 6 steps, ring 0 adds 4 × 5.5 / 6 ≈ 3.67.
                    var grow = args.ShadowWidth * (steps - i - 0.5f) / steps;
                    var ringRadius = new ArcRadiusF(radius.LeftTop + grow, radius.RightTop + grow, radius.LeftBottom + grow, radius.RightBottom + grow);
                    // Half a pixel wider than the ring spacing, so neighbouring rings overlap and
                    // leave no gaps.
                    using (var pen = new Pen(Lerp(args.ShadowColorOuter, args.ShadowColorInner, t), Math.Max(widthX, widthY) / steps + 0.5f))
                    using (var path = CreateRoundPath(ring, ringRadius, args.ScaleX, args.ScaleY))
                    {
                        g.DrawPath(pen, path);
                    }
                }
                // Fill and border go inside the full shadow width.
                rect = RectangleF.Inflate(rect, -widthX, -widthY);
            }
            using (var path = CreateRoundPath(rect, radius, args.ScaleX, args.ScaleY))
            {
                if (args.DrawBackground && args.BackgroundBrush != null)
                {
                    g.FillPath(args.BackgroundBrush, path);
                }
                if (args.DrawBorder && args.BorderPen != null)
                {
                    g.DrawPath(args.BorderPen, path);
                }
            }
        }

        /// <summary>
        /// t 0 gives from and t 1 gives to; each channel, alpha included, is rounded.
        /// </summary>
        private static Color Lerp(Color from, Color to, float t)
        {
            Func<int, int, int> mix = (a, b) => (int)Math.Round(a + (b - a) * t);
            return Color.FromArgb(mix(from.A, to.A), mix(from.R, to.R), mix(from.G, to.G), mix(from.B, to.B));
        }

        /// <summary>
        /// Scales the drawing by the control's DPI / 96, so that the caller draws in 96-dpi units.
        /// </summary>
        public static void ScaleTransform(this Graphics g, Control control)
        {
            float scaleX, scaleY;
            ScaleTransform(g, control, out scaleX, out scaleY);
        }

        /// <summary>
        /// Scales the drawing by the control's DPI / 96 and gives the factors.
        /// </summary>
        public static void ScaleTransform(this Graphics g, Control control, out float scaleX, out float scaleY)
        {
            GetDpiScale(g, control, out scaleX, out scaleY);
            // Combines with the current transform, so calling this twice scales twice.
            g.ScaleTransform(scaleX, scaleY);
        }

        private static void GetDpiScale(Graphics g, Control control, out float scaleX, out float scaleY)
        {
            if (control != null)
            {
                control.RefreshDpi(out scaleX, out scaleY);
            }
            else
            {
                // Without a control, the Graphics' own DPI is used.
                scaleX = g.DpiX / 96f;
                scaleY = g.DpiY / 96f;
            }
        }

        /// <summary>
        /// Pixels per unit at 96 dpi, e.g. 96/72 for points.
        /// </summary>
        public static PointF UnitToPixelFactors(this GraphicsUnit unit)
        {
            float factor;
            switch (unit)
            {
                case GraphicsUnit.Point:
                    // For example, 12 pt × 96/72 = 16 px.
                    factor = 96f / 72f;
                    break;
                case GraphicsUnit.Inch:
                    factor = 96f;
                    break;
                case GraphicsUnit.Document:
                    factor = 96f / 300f;
                    break;
                case GraphicsUnit.Millimeter:
                    factor = 96f / 25.4f;
                    break;
                // Pixel, Display and World are taken as 1.
                default:
                    factor = 1f;
                    break;
            }
            return new PointF(factor, factor);
        }

        public static Padding ScaleBy(this Padding padding, PointF scale)
        {
            // Math.Round rounds halves to even: padding 3 at scale 1.5 gives 4.5, which becomes 4,
            // while 5 at 1.5 gives 7.5, which becomes 8.
            return new Padding((int)Math.Round(padding.Left * scale.X), (int)Math.Round(padding.Top * scale.Y),
                (int)Math.Round(padding.Right * scale.X), (int)Math.Round(padding.Bottom * scale.Y));
        }
    }
}
