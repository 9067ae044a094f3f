/*
 * Holds the settings for one watermark, either text drawn with a font and colour or an image
 * loaded from the file path kept in Text. An image is loaded when Text is set or on first read of
 * Image, and is scaled down to fit the screen's working area less a margin. Transparency is turned
 * into an alpha scale inside an ImageAttributes, which is rebuilt on set or created on first read.
 * The image and attributes are not serialized, so after deserialization both are rebuilt from Text
 * and Transparency on first access. Dispose frees both and calls ReleaseFileLock on the path in
 * Text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Controls.WControl;

namespace Zenvitor.VideoConverter.Model
{
    [Serializable]
    internal class Watermark :IDisposable
    {
        [NonSerialized]
        private Image _image;

        [NonSerialized]
        private ImageAttributes _imageAttributes;

        private string _text;

        private int _transparency;

        /// <summary>
        /// Type is left at its enum default, so callers must set Type before Text for the setter to
        /// load the image straight away.
        /// </summary>
        public Watermark()
        {
            Enabled = true;
            TextFont = Infrastructure.GlobalFonts.Font72;
            TextColor = Color.White;
        }

        public bool Enabled { get; set; }

        public WatermarkType Type { get; set; }

        public string Text
        {
            get { return _text; }
            set
            {
                // When the file is missing or Type is not Image, only the path is stored and the
                // current image stays as it is.
                if (Type == WatermarkType.Image && File.Exists(value))
                {
                    // The previous path in _text has ReleaseFileLock called on it before the new
                    // file is opened.
                    _text.ReleaseFileLock();
                    if (_image!=null)
                    {
                        _image.Dispose();
                        _image = null;
                    }
                    float hscale, vscale;
                    Program.MainForm.RefreshDpi(out hscale, out vscale);
                    var scr = Screen.FromControl(Program.MainForm);
                    var maxSize = (SizeF)scr.WorkingArea.Size;
                    // The bound is the working area less 350 by 175 pixels, scaled for DPI; for a
                    // non-primary screen the result is divided back by the scale factors.
                    maxSize = new SizeF(maxSize.Width - 350 * hscale,maxSize.Height - 175 * vscale);
                    maxSize = scr.Primary ? maxSize : new SizeF(maxSize.Width/hscale,maxSize.Height/vscale);
                    var image = Image.FromStream(value.AcquireFileLock());
                    var imageSize = image.Size;
                    // For example, a 1920x1040 primary area at scale 1 gives a bound of 1570x865.
                    // A 3000x1000 image gives widthScale 0.523 and heightScale 0.865, so it is
                    // fitted to the width at 1570x523.3, which rounds up to 1570x524.
                    if (imageSize.Width > maxSize.Width || imageSize.Height > maxSize.Height)
                    {
                        var widthScale = maxSize.Width / imageSize.Width;
                        var heightScale = maxSize.Height / imageSize.Height;
                        _image =
                            image.ScaleImage(Size.Ceiling(new SizeF(widthScale < heightScale ? maxSize.Width : imageSize.Width * heightScale,
                                                           widthScale < heightScale ? imageSize.Height * widthScale : maxSize.Height)), ImageLayout.Zoom, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic);
                        // The scaled copy replaces the original, so the full-size image is
                        // disposed here; in the else branch the loaded image itself is kept.
                        image.Dispose();
                    }
                    else
                    {
                        _image = image;
                    }
                }
                _text = value;
            }
        }

        public Font TextFont { get; set; }

        public Color TextColor { get; set; }

        public int Transparency
        {
            get { return _transparency; }
            set
            {
                // The value is read as a percentage; the alpha scale is 1 - value/100, so 30 gives
                // 0.7 and 100 gives 0.
                _transparency = value;
                // The attributes are only rebuilt here for image watermarks; otherwise the
                // ImageAttributes getter builds them on first read.
                if (Type == WatermarkType.Image)
                {
                    if (_imageAttributes==null)
                    {
                        _imageAttributes = new ImageAttributes();
                    }
                    else
                    {
                        _imageAttributes.ClearColorMatrix();
                    }
                    // This is an identity matrix except for the fourth diagonal entry, which
                    // multiplies each pixel's alpha by the opacity.
                    _imageAttributes.SetColorMatrix(new ColorMatrix(new[]
                {
                    new float[] {1, 0, 0, 0, 0}, new float[] {0, 1, 0, 0, 0},
                    new float[] {0, 0, 1, 0, 0}, new float[] {0, 0, 0, (1 - (Transparency / 100.0F)), 0},
                    new float[] {0, 0, 0, 0, 1}
                }), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                }

            }
        }

        public RectangleF Rectangle { get; set; }

        public bool IsSetRectangle { get; set; }

        public Size InitialSize { get; set; }

        public Image Image
        {
            // Synchronized so that two threads reading at once cannot both load and assign the
            // image.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // This takes the same load-and-fit path as the Text setter, used when the image
                // was not loaded eagerly or was lost in serialization.
                if (_image == null && Type == WatermarkType.Image && File.Exists(Text))
                {
                    float hscale, vscale;
                    Program.MainForm.RefreshDpi(out hscale, out vscale);
                    var scr = Screen.FromControl(Program.MainForm);
                    var maxSize = (SizeF)scr.WorkingArea.Size;
                    maxSize = new SizeF(maxSize.Width - 350 * hscale, maxSize.Height - 175 * vscale);
                    maxSize = scr.Primary ? maxSize : new SizeF(maxSize.Width / hscale, maxSize.Height / vscale);
                    var image = Image.FromStream(Text.AcquireFileLock());
                    var imageSize = image.Size;
                    if (imageSize.Width > maxSize.Width || imageSize.Height > maxSize.Height)
                    {
                        var widthScale = maxSize.Width / imageSize.Width;
                        var heightScale = maxSize.Height / imageSize.Height;
                        _image =
                            image.ScaleImage(Size.Ceiling(new SizeF(widthScale < heightScale ? maxSize.Width : imageSize.Width * heightScale,
                                                           widthScale < heightScale ? imageSize.Height * widthScale : maxSize.Height)), ImageLayout.Zoom, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic);
                        image.Dispose();
                    }
                    else
                    {
                        _image = image;
                    }
                }
                return _image;
            }
        }

        public ImageAttributes ImageAttributes
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // The attributes are created once from the current Transparency; later changes
                // reach them through the Transparency setter.
                if (_imageAttributes == null)
                {
                    _imageAttributes = new ImageAttributes();
                    _imageAttributes.SetColorMatrix(new ColorMatrix(new[]
                {
                    new float[] {1, 0, 0, 0, 0}, new float[] {0, 1, 0, 0, 0},
                    new float[] {0, 0, 1, 0, 0}, new float[] {0, 0, 0, (1 - (Transparency / 100.0F)), 0},
                    new float[] {0, 0, 0, 0, 1}
                }), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                }
                return _imageAttributes;
            }
        }

        public override string ToString()
        {
            // Builds a colon-separated summary, with a check or cross mark standing for Enabled.
            return string.Format("{0}: {1}: {2}: {3}: {4}", Type, Enabled?"√":"×", Text, Transparency,Rectangle);
        }

        private void ReleaseUnmanagedResources()
        {
            Text.ReleaseFileLock();
        }

        /// <summary>
        /// ReleaseFileLock runs on both the Dispose and finalizer paths, while the managed image
        /// and attributes are only disposed when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
            if (disposing)
            {
                if (_image!=null)
                {
                    _image.Dispose();
                }
                if (_imageAttributes!=null)
                {
                    _imageAttributes.Dispose();
                }
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This is the fallback when Dispose is never called, and it runs only the file-lock
        /// release step.
        /// </summary>
        ~Watermark()
        {
            Dispose(false);
        }
    }
}
