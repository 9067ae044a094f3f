using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Background and border drawing shared by WImagePanel and WImageTableLayoutPanel: rounded
    /// corners over BackBackColor, a background of three pieces (left and right as they are, the
    /// middle stretched between them) and one-pixel border sides, or a rounded border when all four
    /// sides are asked for on a rounded panel.
    /// </summary>
    internal static class WImagePanelPainter
    {
        /// <summary>
        /// With a corner radius, the area outside the rounded shape shows BackBackColor, or the
        /// parent where BackBackColor is empty, and the shape is filled with BackColor. Without
        /// one, paintBase paints the usual background.
        /// </summary>
        public static void PaintBackground(Control control, PaintEventArgs e, Color backBackColor, ArcRadiusF cornerRadius,
            Image left, Image middle, Image right, Action<PaintEventArgs> paintBase)
        {
            var g = e.Graphics;
            var rect = control.ClientRectangle;
            if (cornerRadius.IsEmpty)
            {
                paintBase(e);
            }
            else
            {
                if (backBackColor.IsEmpty || backBackColor.A < 255)
                {
                    PaintParent(control, g);
                }
                if (!backBackColor.IsEmpty)
                {
                    using (var brush = new SolidBrush(backBackColor))
                        g.FillRectangle(brush, rect);
                }
                float scaleX, scaleY;
                DpiEx.RefreshDpi(control, out scaleX, out scaleY);
                var mode = g.SmoothingMode;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (var path = new Rectangle(0, 0, rect.Width - 1, rect.Height - 1).CreateRoundPath(cornerRadius, scaleX, scaleY))
                using (var brush = new SolidBrush(control.BackColor))
                {
                    g.FillPath(brush, path);
                }
                g.SmoothingMode = mode;
                if (control.BackgroundImage != null)
                {
                    g.DrawImage(control.BackgroundImage, WImageButtonPainter.Align(control.BackgroundImage.Size, rect, ContentAlignment.MiddleCenter));
                }
            }

            if (left != null || middle != null || right != null)
            {
                var leftWidth = left != null ? left.Width : 0;
                var rightWidth = right != null ? right.Width : 0;
                if (left != null)
                    g.DrawImage(left, new Rectangle(rect.Left, rect.Top, leftWidth, rect.Height));
                if (middle != null && rect.Width - leftWidth - rightWidth > 0)
                    g.DrawImage(middle, new Rectangle(rect.Left + leftWidth, rect.Top, rect.Width - leftWidth - rightWidth, rect.Height));
                if (right != null)
                    g.DrawImage(right, new Rectangle(rect.Right - rightWidth, rect.Top, rightWidth, rect.Height));
            }
        }

        public static void PaintBorder(Control control, Graphics g, AnchorStyles sides, Color color, ArcRadiusF cornerRadius)
        {
            if (color.IsEmpty || sides == AnchorStyles.None)
                return;
            var rect = control.ClientRectangle;
            const AnchorStyles all = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            if (!cornerRadius.IsEmpty && sides == all)
            {
                float scaleX, scaleY;
                DpiEx.RefreshDpi(control, out scaleX, out scaleY);
                var mode = g.SmoothingMode;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawRoundRectangle(new RoundRectangleArgs
                {
                    Rectangle = new Rectangle(0, 0, rect.Width - 1, rect.Height - 1),
                    CornerRadius = cornerRadius,
                    ScaleX = scaleX,
                    ScaleY = scaleY,
                    DrawBorder = true,
                    BorderPen = new Pen(color)
                });
                g.SmoothingMode = mode;
                return;
            }
            WImageButtonPainter.DrawBorder(g, rect, sides, color);
        }

        /// <summary>
        /// Paints the parent's background and content under this control, as a transparent back
        /// colour would.
        /// </summary>
        private static void PaintParent(Control control, Graphics g)
        {
            var parent = control.Parent;
            if (parent == null)
                return;
            var state = g.Save();
            try
            {
                g.TranslateTransform(-control.Left, -control.Top);
                var clip = new Rectangle(control.Location, control.Size);
                g.SetClip(clip);
                using (var pe = new PaintEventArgs(g, clip))
                {
                    InvokeOn(parent, pe);
                }
            }
            finally
            {
                g.Restore(state);
            }
        }

        private static void InvokeOn(Control parent, PaintEventArgs pe)
        {
            // A transparent parent shows the first ancestor with a solid colour.
            var colorParent = parent;
            while (colorParent.Parent != null && colorParent.BackColor.A < 255)
                colorParent = colorParent.Parent;
            using (var brush = new SolidBrush(colorParent.BackColor.A == 255 ? colorParent.BackColor : SystemColors.Control))
            {
                pe.Graphics.FillRectangle(brush, pe.ClipRectangle);
            }
            if (parent.BackgroundImage != null)
            {
                pe.Graphics.DrawImage(parent.BackgroundImage, WImageButtonPainter.Align(parent.BackgroundImage.Size, parent.ClientRectangle, ContentAlignment.MiddleCenter));
            }
        }
    }
}
