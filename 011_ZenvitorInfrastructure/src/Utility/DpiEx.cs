using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zenvitor.Infrastructure.Utility
{
    /// <summary>
    /// Scaling of the 96-DPI layout values to the screen's DPI. ScaleXY is DPI / 96 of the
    /// screen, read once; RefreshDpi reads it again for one control. 003's DpiProcessor is the
    /// same helper under another name and goes through this one.
    /// </summary>
    public static class DpiEx
    {
        static DpiEx()
        {
            ScaleXY = new PointF(1f, 1f);
            try
            {
                using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    ScaleXY = new PointF(graphics.DpiX / 96f, graphics.DpiY / 96f);
                }
            }
            catch (Exception ex)
            {
                // No display: the layout stays at 96 DPI.
                Log.W(ex);
            }
        }

        public static PointF ScaleXY { get; private set; }

        public static float ScaleX
        {
            get { return ScaleXY.X; }
        }

        public static float ScaleY
        {
            get { return ScaleXY.Y; }
        }

        public static int GetScaledValue(int value, float scale)
        {
            return (int)Math.Round(value * scale);
        }

        public static float GetScaledValue(float value, float scale)
        {
            return value * scale;
        }

        public static Size GetScaledSize(Size size)
        {
            return GetScaledSize(size.Width, size.Height);
        }

        public static Size GetScaledSize(int width, int height)
        {
            return new Size(GetScaledValue(width, ScaleX), GetScaledValue(height, ScaleY));
        }

        public static Point GetScaledPoint(int x, int y)
        {
            return new Point(GetScaledValue(x, ScaleX), GetScaledValue(y, ScaleY));
        }

        public static Padding GetScaledPadding(int left, int top, int right, int bottom)
        {
            return new Padding(GetScaledValue(left, ScaleX), GetScaledValue(top, ScaleY),
                GetScaledValue(right, ScaleX), GetScaledValue(bottom, ScaleY));
        }

        public static Padding GetScaledPadding(Padding padding)
        {
            return GetScaledPadding(padding.Left, padding.Top, padding.Right, padding.Bottom);
        }

        /// <summary>
        /// The image resized by ScaleXY (the image itself at 96 DPI). With highQuality the resize
        /// uses bicubic interpolation, else nearest neighbour.
        /// </summary>
        public static Image GetScaledImage(this Image image, bool highQuality = false)
        {
            if (image == null || (ScaleX == 1f && ScaleY == 1f))
            {
                return image;
            }
            var size = new Size(Math.Max(1, GetScaledValue(image.Width, ScaleX)), Math.Max(1, GetScaledValue(image.Height, ScaleY)));
            var scaled = new Bitmap(size.Width, size.Height);
            using (var graphics = Graphics.FromImage(scaled))
            {
                graphics.InterpolationMode = highQuality ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(image, new Rectangle(Point.Empty, size));
            }
            return scaled;
        }

        /// <summary>
        /// The DPI scale (DPI / 96) of the control's window; ScaleXY while it has no window yet.
        /// </summary>
        public static void RefreshDpi(this Control control, out float scaleX, out float scaleY)
        {
            scaleX = ScaleX;
            scaleY = ScaleY;
            if (control == null || !control.IsHandleCreated || control.IsDisposed)
            {
                return;
            }
            try
            {
                using (var graphics = control.CreateGraphics())
                {
                    scaleX = graphics.DpiX / 96f;
                    scaleY = graphics.DpiY / 96f;
                }
            }
            catch (Exception ex)
            {
                Log.W(ex);
            }
        }

        /// <summary>
        /// The DPI of the control's window and its scale (DPI / 96); the screen's while it has no
        /// window yet.
        /// </summary>
        public static void RefreshDpi(this Control control, out PointF dpi, out PointF scale)
        {
            float scaleX, scaleY;
            RefreshDpi(control, out scaleX, out scaleY);
            dpi = new PointF(scaleX * 96f, scaleY * 96f);
            scale = new PointF(scaleX, scaleY);
        }

        public static void SetScaleMode(this ContainerControl control, AutoScaleMode mode)
        {
            if (mode == AutoScaleMode.Dpi)
            {
                control.AutoScaleDimensions = new SizeF(96f, 96f);
            }
            control.AutoScaleMode = mode;
        }
    }
}
