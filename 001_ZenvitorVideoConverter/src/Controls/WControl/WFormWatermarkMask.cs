/*
 * Provides an overlay for placing one of two watermark layers, a picture and a text layer held as
 * an Image. Each layer has its own image, rectangle, 0..100 transparency and placed flag. Type
 * picks the active layer: its rectangle lives in the inherited TargetRectangle, and every write to
 * that is copied into the layer's field, while the other layer waits in its field until Type swaps
 * it back in. Assigning a layer's image while it is active computes a centered default rectangle
 * until a drag or a non-empty initial rectangle marks the layer as placed. PerformPaint masks
 * everything but the target, draws the active image at its transparency, and adds a dashed frame
 * with eight handles when enabled.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq.Expressions;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    internal class WFormWatermarkMask : WFormCaptureMask
    {
        /// <summary>
        /// base.InitialTargetRectangle is written directly to skip this class's override, which
        /// would also store the value into a per-layer slot and mark that layer as placed.
        /// </summary>
        public WFormWatermarkMask(Control parentControl) : base(parentControl)
        {
            Font = GlobalFonts.Font12;
            BackColor = Color.Transparent;
            base.InitialTargetRectangle = Rectangle.Empty;
            // While a drag or resize is under way on an enabled mask (HtMouseDown other than
            // None), the active layer is flagged as placed, which stops the image setters from
            // re-centering it afterwards.
            MouseMove += (sender, args) =>
            {
                var control = sender as WFormWatermarkMask;
                if (control == null || !control.Enabled || control.HtMouseDown == HitType.None)
                    return;

                switch (Type)
                {
                    case WatermarkType.Image:
                        _isSetImageRectangle = true;
                        break;
                    case WatermarkType.Text:
                        _isSetTextRectangle = true;
                        break;
                }
            };
        }

        /// <summary>
        /// Per-layer state: the image and its stored rectangle, with transparency and the placed
        /// flag below. The active layer's live rectangle is the base TargetRectangle, kept in step
        /// by the TargetRectangle override.
        /// </summary>
        private Image _image;
        private Image _text;
        private RectangleF _imageRectangle;
        private RectangleF _textRectangle;

        /// <summary>
        /// Seeds the image layer's rectangle whatever Type is, and also makes it the base initial
        /// rectangle when that layer is active. Any non-empty value marks the layer as placed, so a
        /// later ImageImage keeps it instead of computing a centered default.
        /// </summary>
        public RectangleF InitialTargetRectangleImage
        {
            set
            {
                TargetRectangleImage = value;
                if (Type == WatermarkType.Image)
                    InitialTargetRectangle = value; // for draw

                if (!value.IsEmpty)
                    _isSetImageRectangle = true;
            }
        }
        /// <summary>
        /// Same as InitialTargetRectangleImage, for the text layer.
        /// </summary>
        public RectangleF InitialTargetRectangleText
        {
            set
            {
                TargetRectangleText = value;
                if (Type == WatermarkType.Text)
                    InitialTargetRectangle = value; // for draw

                if (!value.IsEmpty)
                    _isSetTextRectangle = true;
            }
        }

        /// <summary>
        /// Applies to the active layer only; when Type is neither Image nor Text, the value is
        /// ignored, including by the base.
        /// </summary>
        public override RectangleF InitialTargetRectangle
        {
            get { return base.InitialTargetRectangle; }
            set
            {
                switch (Type)
                {
                    case WatermarkType.Image:
                        TargetRectangleImage = value;
                        base.InitialTargetRectangle = value;
                        if (!value.IsEmpty)
                            _isSetImageRectangle = true;
                        break;
                    case WatermarkType.Text:
                        TargetRectangleText = value;
                        base.InitialTargetRectangle = value;
                        if (!value.IsEmpty)
                            _isSetTextRectangle = true;
                        break;
                }
            }
        }

        private WatermarkType _type;
        /// <summary>
        /// Switching layers loads that layer's stored rectangle into the base (empty for any other
        /// type) and repaints. The outgoing layer's rectangle needs no saving, because the
        /// TargetRectangle override already copied every change into its field.
        /// </summary>
        public WatermarkType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                switch (Type)
                {
                    case WatermarkType.Image:
                        base.TargetRectangle = _imageRectangle;
                        break;
                    case WatermarkType.Text:
                        base.TargetRectangle = _textRectangle;
                        break;
                    default:
                        base.TargetRectangle = RectangleF.Empty;
                        break;
                }
                RePaint();

                OnPropertyChanged(() => Type);
            }
        }

        /// <summary>
        /// Clamped to 0..100. A change to the active layer also raises Transparency so listeners on
        /// the shared property follow; an inactive layer only raises its own notification.
        /// </summary>
        public int TransparencyImage
        {
            get { return _imageTransparency; }
            set
            {
                _imageTransparency = value.EnsureRange(0, 100);

                if (Type == WatermarkType.Image)
                {
                    RePaint();

                    OnPropertyChanged(() => Transparency);
                }
                OnPropertyChanged(() => TransparencyImage);
            }
        }
        public int TransparencyText
        {
            get { return _textTransparency; }
            set
            {
                _textTransparency = value.EnsureRange(0, 100);

                if (Type == WatermarkType.Text)
                {
                    RePaint();

                    OnPropertyChanged(() => Transparency);
                }
                OnPropertyChanged(() => TransparencyText);
            }
        }
        private int _imageTransparency;
        private int _textTransparency;

        /// <summary>
        /// Reads and writes the active layer's value. With no active layer the getter returns 0,
        /// and the setter discards the value but still repaints and notifies.
        /// </summary>
        public int Transparency
        {
            get
            {
                switch (Type)
                {
                    case WatermarkType.Image:
                        return _imageTransparency;
                    case WatermarkType.Text:
                        return _textTransparency;
                }
                return 0;
            }
            set
            {
                switch (Type)
                {
                    case WatermarkType.Image:
                        _imageTransparency = value.EnsureRange(0, 100);
                        break;
                    case WatermarkType.Text:
                        _textTransparency = value.EnsureRange(0, 100);
                        break;
                }
                RePaint();

                OnPropertyChanged(() => Transparency);
            }
        }

        /// <summary>
        /// Replaces the image layer's picture. When that layer is active and not yet placed, a
        /// default rectangle is derived: the axis where the image is relatively larger gets half
        /// the source's size, the other follows the aspect ratio, and the box is centered. Example:
        /// source 1920x1080, image 400x100: ratioW 0.208 &gt; ratioH 0.093, so 960x240 at (480,
        /// 420).
        /// </summary>
        public Image ImageImage
        {
            get { return _image; }
            set
            {
                _image = value;

                if (Type == WatermarkType.Image)
                {
                    if (!_isSetImageRectangle)
                    {
                        if (Image == null)
                        {
                            TargetRectangle = RectangleF.Empty;
                        }
                        else
                        {
                            // The starting size is overwritten in both branches; the decimal
                            // ratios compare image to source per axis.
                            var size = (SizeF) Image.Size;
                            var ratioW = (decimal) Image.Width/SourceOriginalSize.Width;
                            var ratioH = (decimal) Image.Height/SourceOriginalSize.Height;
                            if (ratioW > ratioH)
                            {
                                size.Width = SourceOriginalSize.Width*0.5f;
                                size.Height = (size.Width*Image.Height)/Image.Width;
                            }
                            else
                            {
                                size.Height = SourceOriginalSize.Height*0.5f;
                                size.Width = (size.Height*Image.Width)/Image.Height;
                            }
                            TargetRectangle =
                                new RectangleF(
                                    new PointF((SourceOriginalSize.Width - size.Width)*0.5f,
                                        (SourceOriginalSize.Height - size.Height)*0.5f), size);
                        }
                    }
                    RePaint();

                    OnPropertyChanged(() => Image);
                }
                OnPropertyChanged(() => ImageImage);
            }
        }
        /// <summary>
        /// Replaces the text layer's picture. When that layer is active and not placed, the default
        /// height is 20% of the source height, the width follows the aspect ratio, and the box is
        /// centered. Example: source 1920x1080, picture 300x60: height 216, width 1080, location
        /// (420, 432).
        /// </summary>
        public Image ImageText
        {
            get { return _text; }
            set
            {
                _text = value;

                if (Type == WatermarkType.Text)
                {
                    if (!_isSetTextRectangle)
                    {
                        // Image resolves to _text here because Type is Text.
                        if (Image == null)
                        {
                            TargetRectangle = RectangleF.Empty;
                        }
                        else
                        {
                            var size = new SizeF {Height = SourceOriginalSize.Height*0.2f};
                            size.Width = (size.Height*Image.Width)/Image.Height;
                            TargetRectangle =
                                new RectangleF(
                                    new PointF((SourceOriginalSize.Width - size.Width)*0.5f,
                                        (SourceOriginalSize.Height - size.Height)*0.5f), size);
                        }
                    }
                    RePaint();

                    OnPropertyChanged(() => Image);
                }
                OnPropertyChanged(() => ImageText);
            }
        }

        /// <summary>
        /// Returns the active layer's picture, or null for any other type. The private setter
        /// stores into the active slot and, unless that layer is placed, centers it at its natural
        /// pixel size; null only empties the target rectangle and leaves the stored picture in
        /// place.
        /// </summary>
        public Image Image
        {
            get
            {
                switch (Type)
                {
                    case WatermarkType.Image:
                        return _image;
                    case WatermarkType.Text:
                        return _text;
                    default:
                        return null;
                }
            }
            private set
            {
                if (value == null)
                {
                    TargetRectangle = RectangleF.Empty;
                }
                else
                {
                    switch (Type)
                    {
                        case WatermarkType.Image:
                            _image = value;
                            if (!_isSetImageRectangle)
                                TargetRectangle =
                                    new RectangleF(
                                        new PointF((SourceOriginalSize.Width - Image.Width)*0.5f,
                                            (SourceOriginalSize.Height - Image.Height)*0.5f), Image.Size);
                            break;
                        case WatermarkType.Text:
                            _text = value;
                            if (!_isSetTextRectangle)
                                TargetRectangle =
                                    new RectangleF(
                                        new PointF((SourceOriginalSize.Width - Image.Width)*0.5f,
                                            (SourceOriginalSize.Height - Image.Height)*0.5f), Image.Size);
                            break;
                    }
                }
                RePaint();

                OnPropertyChanged(() => Image);
            }
        }

        /// <summary>
        /// While the image layer is active its rectangle lives in the base TargetRectangle, so
        /// reads and writes go there; otherwise the stored field is used.
        /// </summary>
        public RectangleF TargetRectangleImage
        {
            get
            {
                return Type == WatermarkType.Image ? TargetRectangle : _imageRectangle;
            }
            set
            {
                if (Type == WatermarkType.Image)
                    TargetRectangle = value;
                else
                    _imageRectangle = value;
            }
        }
        public RectangleF TargetRectangleText
        {
            get
            {
                return Type == WatermarkType.Text ? TargetRectangle : _textRectangle;
            }
            set
            {
                if (Type == WatermarkType.Text)
                    TargetRectangle = value;
                else
                    _textRectangle = value;
            }
        }
        /// <summary>
        /// Every write is copied into the active layer's field before reaching the base, which is
        /// what lets Type restore it after a switch.
        /// </summary>
        public override RectangleF TargetRectangle
        {
            get { return base.TargetRectangle; }
            set
            {
                switch (Type)
                {
                    case WatermarkType.Image:
                        _imageRectangle = value;
                        break;
                    case WatermarkType.Text:
                        _textRectangle = value;
                        break;
                }
                base.TargetRectangle = value;
            }
        }

        /// <summary>
        /// Set once the layer has been dragged or given a non-empty initial rectangle; nothing in
        /// this class clears them.
        /// </summary>
        private bool _isSetImageRectangle;
        private bool _isSetTextRectangle;

        /// <summary>
        /// Paints the mask over the inner area, then the active image at its transparency, then the
        /// edit frame and handles.
        /// </summary>
        protected override void PerformPaint(Graphics g, RectangleF rcOuter, RectangleF rcInner, float scaleX = 1F, float scaleY = 1F)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Starts each paint from an almost fully transparent surface, with alpha 1 of 255.
            g.Clear(Color.FromArgb(1, Color.Transparent));
            using (var bkBrush = new SolidBrush(BackColor))
            using (var region = new Region(rcInner))
            {
                // Fills the inner area except the target rectangle with BackColor (transparent by
                // default), so the watermark area itself is left uncovered.
                region.Exclude(_targetRectangle);
                g.FillRegion(bkBrush, region);
            }

            var image = Image;
            // Transparency maps to the alpha multiplier: 0 gives 1 (opaque), 30 gives 0.7, and 100
            // gives 0, which skips drawing.
            var imageCoefficient = 1f - Transparency/100f;
            if (image != null && imageCoefficient > 0f && !_targetRectangle.IsEmpty)
            {
                // The matrix keeps red, green and blue unchanged and scales only alpha by the
                // coefficient.
                var ia = new ImageAttributes();
                ia.SetColorMatrix(new ColorMatrix(new[] 
                             { 
                                new [] {1F, 0, 0, 0, 0F}, 
                                new [] {0F, 1, 0, 0, 0F}, 
                                new [] {0, 0, 1F, 0, 0F}, 
                                new [] {0, 0, 0, imageCoefficient, 0F}, 
                                new [] {0, 0, 0, 0, 1F}
                              }),
                              ColorMatrixFlag.Default,
                              ColorAdjustType.Bitmap);
                checked
                {
                    // The picture is stretched into the rounded target rectangle from a source
                    // area of Width-1 by Height-1 pixels starting at 0,0.
                    g.DrawImage(image, Rectangle.Round(_targetRectangle), 0, 0, image.Width - 1, image.Height - 1, GraphicsUnit.Pixel, ia);
                }
            }

            // The dashed frame and the handles are drawn only while the mask is enabled.
            if (this.Enabled)
            {
                if (!_targetRectangle.IsEmpty)
                {
                    // Width and height are reduced by 1 so the right and bottom frame lines fall
                    // inside the target.
                    var rect = new RectangleF(_targetRectangle.Location, 
                        new SizeF(_targetRectangle.Width - 1, _targetRectangle.Height -1));
                    using (var pen = new Pen(ForeColor) {DashPattern = new float[]{5, 2}, DashCap = DashCap.Flat})
                        g.DrawRectangle(pen, Rectangle.Round(rect));
                    using (var sb = new SolidBrush(ForeColor))
                    {
                        // Half-size of each handle square: 2 when either side is under 13, 3 when
                        // not scaled up, otherwise 2×scaleX when either side is under 26, else
                        // 3×scaleX. Example: 100x50 at scaleX 1.5 gives 4.5, so the squares are 9
                        // units across.
                        float w =
                            rect.Width < 13 || rect.Height < 13
                                ? 2
                                : scaleX <= 1
                                    ? 3
                                    : (rect.Width < 26 || rect.Height < 26
                                        ? 2*scaleX
                                        : 3*scaleX);

                        // Eight handles: the four corners, then the midpoints of the top, bottom,
                        // left and right edges, each square centered on its point.
                        g.FillRectangles(sb, new[] {RectangleF.FromLTRB(rect.Left - w, rect.Top - w, rect.Left + w, rect.Top + w),
                            RectangleF.FromLTRB(rect.Left - w, rect.Bottom - w, rect.Left + w, rect.Bottom + w),
                            RectangleF.FromLTRB(rect.Right - w, rect.Top - w, rect.Right + w, rect.Top + w),
                            RectangleF.FromLTRB(rect.Right - w, rect.Bottom - w, rect.Right + w, rect.Bottom + w),
                            RectangleF.FromLTRB(rect.Left + rect.Width/2 - w, rect.Top - w, rect.Left + rect.Width/2 + w, rect.Top + w),
                            RectangleF.FromLTRB(rect.Left + rect.Width/2 - w, rect.Bottom - w, rect.Left + rect.Width/2 + w, rect.Bottom + w),
                            RectangleF.FromLTRB(rect.Left - w, rect.Top + rect.Height/2 - w, rect.Left + w, rect.Top + rect.Height/2 + w),
                            RectangleF.FromLTRB(rect.Right - w, rect.Top + rect.Height/2 - w, rect.Right + w, rect.Top + rect.Height/2 + w)
                        });
                    }
                }
            }
        }
    }
}
