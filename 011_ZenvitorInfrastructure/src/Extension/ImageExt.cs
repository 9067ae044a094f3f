using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;

namespace Zenvitor.Infrastructure.Extension
{
    public static class ImageExt
    {
        /// <summary>
        /// A copy of the image with its opacity multiplied by alpha/255 (e.g. 51 gives 20%), as used for
        /// disabled states. With disposeSource the original is disposed.
        /// </summary>
        public static Image AlphaImage(this Image image, int alpha, bool disposeSource = false)
        {
            if (image == null)
            {
                return null;
            }
            // Values are clamped to 0..255. Matrix33 scales only the alpha channel, and the rest
            // of the matrix stays identity.
            var matrix = new ColorMatrix { Matrix33 = Math.Max(0, Math.Min(255, alpha)) / 255f };
            return Redraw(image, matrix, disposeSource);
        }

        /// <summary>
        /// A grey copy of the image (luminance, alpha kept).
        /// </summary>
        public static Image GrayImage(this Image image, bool disposeSource = false)
        {
            if (image == null)
            {
                return null;
            }
            // Rows are the input R, G and B, and every output colour takes 0.299R + 0.587G +
            // 0.114B. The weights sum to 1, so white stays white.
            var matrix = new ColorMatrix(new[]
            {
                new[] { 0.299f, 0.299f, 0.299f, 0f, 0f },
                new[] { 0.587f, 0.587f, 0.587f, 0f, 0f },
                new[] { 0.114f, 0.114f, 0.114f, 0f, 0f },
                new[] { 0f, 0f, 0f, 1f, 0f },
                new[] { 0f, 0f, 0f, 0f, 1f }
            });
            return Redraw(image, matrix, disposeSource);
        }

        private static Image Redraw(Image image, ColorMatrix matrix, bool disposeSource)
        {
            // Always 32-bit ARGB at the source's pixel size, whatever the source format. The
            // caller owns the result.
            var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(matrix);
                // The explicit pixel source and destination rectangles keep the size from
                // depending on the image's resolution.
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
            // The source is disposed only after it has been drawn.
            if (disposeSource)
            {
                image.Dispose();
            }
            return bitmap;
        }

        /// <summary>
        /// The image drawn on a new transparent bitmap of the given size: stretched, zoomed (aspect kept,
        /// centred), centred, tiled or at the top left, as the layout says.
        /// </summary>
        public static Image ScaleImage(this Image image, Size size, ImageLayout layout = ImageLayout.Stretch,
            InterpolationMode interpolation = InterpolationMode.HighQualityBicubic, bool disposeSource = false)
        {
            if (image == null)
            {
                return null;
            }
            // At least 1 × 1, since Bitmap rejects a zero size. The layouts below still use the
            // requested size.
            var bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = interpolation;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                switch (layout)
                {
                    case ImageLayout.None:
                        g.DrawImage(image, new Rectangle(Point.Empty, image.Size));
                        break;
                    case ImageLayout.Center:
                        // An image larger than the target gets a negative offset and is cropped
                        // evenly on both sides.
                        g.DrawImage(image, new Rectangle(new Point((size.Width - image.Width) / 2, (size.Height - image.Height) / 2), image.Size));
                        break;
                    case ImageLayout.Tile:
                        using (var brush = new TextureBrush(image, WrapMode.Tile))
                        {
                            g.FillRectangle(brush, 0, 0, size.Width, size.Height);
                        }
                        break;
                    case ImageLayout.Zoom:
                        // For example, 200×100 into 100×100 gives scale 0.5, so the image is drawn
                        // at 100×50 at y = 25.
                        var scale = Math.Min((float)size.Width / image.Width, (float)size.Height / image.Height);
                        var w = image.Width * scale;
                        var h = image.Height * scale;
                        g.DrawImage(image, new RectangleF((size.Width - w) / 2f, (size.Height - h) / 2f, w, h));
                        break;
                    default:
                        g.DrawImage(image, new Rectangle(Point.Empty, size));
                        break;
                }
            }
            if (disposeSource)
            {
                image.Dispose();
            }
            return bitmap;
        }

        /// <summary>
        /// The value of an image property by its EXIF type: byte(s), text, UInt16(s), UInt32(s),
        /// Int32(s), rationals as double(s), or the raw bytes.
        /// </summary>
        public static object GetValue(this PropertyItem item)
        {
            if (item == null || item.Value == null)
            {
                return null;
            }
            var bytes = item.Value;
            switch (item.Type)
            {
                case 1:
                    // A single byte comes back as a byte, several as the whole array.
                    return bytes.Length == 1 ? (object)bytes[0] : bytes;
                case 2:
                    // Trailing NULs are trimmed, which removes the ASCII terminator.
                    return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
                case 3:
                    return Values(bytes, 2, i => BitConverter.ToUInt16(bytes, i));
                case 4:
                    return Values(bytes, 4, i => BitConverter.ToUInt32(bytes, i));
                case 5:
                    // The division is done in double, so a zero denominator gives Infinity or NaN
                    // rather than an exception.
                    return Values(bytes, 8, i => (double)BitConverter.ToUInt32(bytes, i) / BitConverter.ToUInt32(bytes, i + 4));
                case 9:
                    return Values(bytes, 4, i => BitConverter.ToInt32(bytes, i));
                case 10:
                    return Values(bytes, 8, i => (double)BitConverter.ToInt32(bytes, i) / BitConverter.ToInt32(bytes, i + 4));
                default:
                    return bytes;
            }
        }

        private static object Values<T>(byte[] bytes, int size, Func<int, T> read)
        {
            // Trailing bytes short of a full value are ignored; fewer than size bytes give an
            // empty array.
            var count = bytes.Length / size;
            // A single value is returned unwrapped, and several as an array.
            if (count == 1)
            {
                return read(0);
            }
            var values = new T[count];
            for (var i = 0; i < count; i++)
            {
                values[i] = read(i * size);
            }
            return values;
        }
    }
}
