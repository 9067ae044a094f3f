/*
 * A mask form over a parent control that places and previews one of two watermark layers, an image
 * layer and a text layer. Each layer has its own image, rectangle and transparency, plus a flag
 * that records whether its rectangle was set explicitly or by dragging. Type picks the active
 * layer. The active layer's rectangle lives in the base TargetRectangle, and the TargetRectangle
 * override mirrors it into that layer's field, while the inactive layer's values are only stored.
 * Setting an image on the active layer computes a centred default rectangle from
 * SourceOriginalSize, unless that layer's rectangle is already set. PerformPaint fills around the
 * target, draws the active image at its opacity, then draws the dashed frame and handles.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.NativeMethod;
using System.Drawing.Imaging;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    internal class WFormWatermarkMask : WFormCaptureMask
    {
        /// <summary>
        /// The text layer is also held as an Image.
        /// </summary>
        private Image _image, _text;
        private RectangleF _imageRectangle, _textRectangle;
        private int _imageTransparency, _textTransparency;
        /// <summary>
        /// Once a flag is true, assigning a new image to that layer keeps its current rectangle
        /// instead of computing a centred default.
        /// </summary>
        private bool _isSetImageRectangle, _isSetTextRectangle;
        private WatermarkType _type;

        public WFormWatermarkMask(Control parentControl)
            :base(parentControl)
        {
            Font = GlobalFonts.Font12;
            BackColor = Color.Transparent;
            // Written to the base property, which bypasses the override below; the override does
            // nothing unless Type is Image or Text.
            base.InitialTargetRectangle = Rectangle.Empty;

            MouseMove += (sender, args) =>
            {
                var m = sender as WFormWatermarkMask;
                // An HtMouseDown other than NONE means the press landed on a part of the mask. Any
                // move during such a press marks the active layer's rectangle as user-placed.
                if (m != null && m.Enabled && m.HtMouseDown != NativeMethods.HitTests.NONE)
                {
                    switch (Type)
                    {
                        case WatermarkType.Image:
                            _isSetImageRectangle = true;
                            break;
                        case WatermarkType.Text:
                            _isSetTextRectangle = true;
                            break;
                        default:
                            break;
                    }
                }
            };
        }

        /// <summary>
        /// Write-only. The value is stored through TargetRectangleImage, so it goes to the live
        /// base rectangle when Image is active and to _imageRectangle otherwise. When Image is
        /// active it also becomes the base initial rectangle. An empty value leaves the set flag as
        /// it was.
        /// </summary>
        public RectangleF InitialTargetRectangleImage
        {
            set
            {
                TargetRectangleImage = value;

                if (Type == WatermarkType.Image)
                {
                    InitialTargetRectangle = value;
                }

                if (!value.IsEmpty)
                {
                    _isSetImageRectangle = true;
                }
            }
        }

        /// <summary>
        /// Text counterpart of InitialTargetRectangleImage, with the same routing and the same flag
        /// rule.
        /// </summary>
        public RectangleF InitialTargetRectangleText
        {
            set
            {
                TargetRectangleText = value;

                if (Type == WatermarkType.Text)
                {
                    InitialTargetRectangle = value;
                }

                if (!value.IsEmpty)
                {
                    _isSetTextRectangle = true;
                }
            }
        }

        /// <summary>
        /// With any Type other than Image or Text the value is dropped, and neither the base
        /// initial rectangle nor a layer rectangle changes.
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
                        {
                            _isSetImageRectangle = true;
                        }
                        break;
                    case WatermarkType.Text:
                        TargetRectangleText = value;
                        base.InitialTargetRectangle = value;

                        if (!value.IsEmpty)
                        {
                            _isSetTextRectangle = true;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public WatermarkType Type
        {
            get { return _type; }
            set 
            {
                // _type is assigned before the switch, so the TargetRectangle override already
                // writes into the newly active layer; assigning _imageRectangle therefore stores
                // it into itself and into the base. For other types the base rectangle is cleared,
                // but the override leaves both stored rectangles untouched, so switching back
                // restores them.
                _type = value;
                switch (Type)
                {
                    case WatermarkType.Image:
                        TargetRectangle = _imageRectangle;
                        break;
                    case WatermarkType.Text:
                        TargetRectangle = _textRectangle;
                        break;
                    default:
                        TargetRectangle = RectangleF.Empty;
                        break;
                }
                RePaint();
                OnPropertyChanged(() => Type);
            }
        }

        /// <summary>
        /// The value passes through EnsureRange(0, 100), and PerformPaint reads it as opacity = 1 -
        /// value / 100. Only when Image is the active layer does a change repaint and also raise
        /// Transparency; otherwise only this property's own notification is raised.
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

        /// <summary>
        /// Text counterpart of TransparencyImage, with the same bounds and notification rules.
        /// </summary>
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
                    default:
                        return 0;
                }
            }
            // With no active layer neither field changes, yet the mask still repaints and raises
            // the notification.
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

        public Image ImageImage
        {
            get { return _image; }
            set
            {
                _image = value;
                if (Type == WatermarkType.Image)
                {
                    // This default placement runs only when the user has not set this layer's
                    // rectangle. Image is read back through the getter, which now returns the
                    // value just stored. The side whose ratio to the source is larger gets half
                    // the source size, and the other side follows the aspect ratio. For a
                    // 1920x1080 source and a 400x100 image, wRate 0.208 beats hRate 0.093, so the
                    // size is 960x240, centred at (480, 420). A zero source width or height makes
                    // the decimal division throw DivideByZeroException.
                    if (!_isSetImageRectangle)
                    {
                        if (Image == null)
                        {
                            // Clearing the target also clears _imageRectangle through the
                            // TargetRectangle override.
                            TargetRectangle = RectangleF.Empty;
                        }
                        else
                        {
                            SizeF size = Image.Size;
                            decimal wRate = (decimal)Image.Width / SourceOriginalSize.Width;
                            decimal hRate = (decimal)Image.Height / SourceOriginalSize.Height;
                            if (wRate > hRate)
                            {
                                size.Width = SourceOriginalSize.Width * 0.5f;
                                size.Height = size.Width * Image.Height / Image.Width;
                            }
                            else
                            {
                                size.Height = SourceOriginalSize.Height * 0.5f;
                                size.Width = size.Height * Image.Width / Image.Height;
                            }
                            TargetRectangle = new RectangleF(
                                new PointF(
                                    (SourceOriginalSize.Width - size.Width) * 0.5f,
                                    (SourceOriginalSize.Height - size.Height) * 0.5f
                                ),
                                size
                            );
                        }
                    }
                    RePaint();
                    OnPropertyChanged(() => Image);
                }
                // ImageImage is always raised; Image is raised only above, when this layer is
                // active.
                OnPropertyChanged(() => ImageImage);
            }
        }

        public Image ImageText
        {
            get { return _text; }
            set
            {
                _text = value;
                if (Type == WatermarkType.Text)
                {
                    // The default text rectangle is 20 percent of the source height, keeps the
                    // image's aspect ratio and is centred. For a 1920x1080 source and a 300x50
                    // image, the height is 216, the width 1296 and the origin (312, 432). Unlike
                    // the image layer, the width here is not limited by the source width.
                    if (!_isSetTextRectangle)
                    {
                        if (Image == null)
                        {
                            TargetRectangle = RectangleF.Empty;
                        }
                        else
                        {
                            var size = new SizeF
                            {
                                Height = SourceOriginalSize.Height * 0.2f
                            };
                            size.Width = size.Height * Image.Width / Image.Height;
                            TargetRectangle = new RectangleF(
                                new PointF(
                                    (SourceOriginalSize.Width - size.Width) * 0.5f,
                                    (SourceOriginalSize.Height - size.Height) * 0.5f
                                ),
                                size
                            );
                        }
                    }
                    RePaint();
                    OnPropertyChanged(() => Image);
                }
                OnPropertyChanged(() => ImageText);
            }
        }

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
            // A null value only clears the target rectangle and leaves _image and _text as they
            // were. A non-null value is stored in the active layer and, unless that layer's
            // rectangle is set, placed at the image's own pixel size, centred on the source. With
            // no active layer the value is not stored, but the mask still repaints.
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
                            {
                                TargetRectangle = new RectangleF(
                                    new PointF(
                                        (SourceOriginalSize.Width - Image.Width) * 0.5f,
                                        (SourceOriginalSize.Height - Image.Height) * 0.5f
                                    ),
                                    Image.Size
                                );
                            }
                            break;
                        case WatermarkType.Text:
                            _text = value;
                            if (!_isSetTextRectangle)
                            {
                                TargetRectangle = new RectangleF(
                                    new PointF(
                                        (SourceOriginalSize.Width - Image.Width) * 0.5f,
                                        (SourceOriginalSize.Height - Image.Height) * 0.5f
                                    ),
                                    Image.Size
                                );
                            }
                            break;
                        default:
                            break;
                    }  
                }
                
                RePaint();
                OnPropertyChanged(() => Image);
            }
        }

        public RectangleF TargetRectangleImage
        {
            // While Image is active, the live base rectangle is the current value; _imageRectangle
            // is read back only when another layer is active.
            get { return Type == WatermarkType.Image ? TargetRectangle : _imageRectangle; }
            set
            {
                if (Type == WatermarkType.Image)
                {
                    TargetRectangle = value;
                }
                else
                {
                    _imageRectangle = value;
                }
            }
        }

        /// <summary>
        /// Same routing as TargetRectangleImage, for the text layer.
        /// </summary>
        public RectangleF TargetRectangleText
        {
            get { return Type == WatermarkType.Text ? TargetRectangle : _textRectangle; }
            set
            {
                if (Type == WatermarkType.Text)
                {
                    TargetRectangle = value;
                }
                else
                {
                    _textRectangle = value;
                }
            }
        }

        public override RectangleF TargetRectangle
        {
            get { return base.TargetRectangle; }
            set
            {
                // Every write, including those from Type and the image setters, is copied into the
                // active layer's field before it reaches the base. This keeps the stored rectangle
                // in step with the one that is drawn.
                switch (Type)
                {
                    case WatermarkType.Image:
                        _imageRectangle = value;
                        break;
                    case WatermarkType.Text:
                        _textRectangle = value;
                        break;
                    default:
                        break;
                }
                base.TargetRectangle = value;
            }
        }

        protected override void PerformPaint(Graphics g, RectangleF rcOuter, RectangleF rcInner, float scaleX = 1f, float scaleY = 1f)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // 清除背景
            g.Clear(Color.FromArgb(1, Color.Transparent));
            // 绘制水印
            using (var backBrush = new SolidBrush(BackColor))
            {
                using (var rgn = new Region(rcInner))
                {
                    // The region is the inner area minus _targetRectangle, so BackColor covers
                    // everything except the watermark box.
                    rgn.Exclude(_targetRectangle);
                    g.FillRegion(backBrush, rgn);
                }
            }
            var image = Image;
            // A Transparency of 25 gives an opacity of 0.75. At 100 the opacity is 0 and the image
            // is skipped.
            var opacity = 1.0f - Transparency / 100f;
            if (image != null && opacity > 0.0f && !_targetRectangle.IsEmpty)
            {
                ImageAttributes attr = new ImageAttributes();
                // An identity colour matrix except for the alpha row, which scales each pixel's
                // alpha by opacity.
                attr.SetColorMatrix(new ColorMatrix(
                    new float[][]{
				        new float[] { 1,0,0,0,0 },
				        new float[] { 0,1,0,0,0 },
				        new float[] { 0,0,1,0,0 },
				        new float[] { 0,0,0,opacity,0 },
				        new float[] { 0,0,0,0,1 },
			            }),
                    ColorMatrixFlag.Default,
                    ColorAdjustType.Bitmap
                );
                // Integer arithmetic inside this block, such as Width - 1, is overflow-checked.
                checked
                {
                    // The source rectangle starts at 0, 0, spans Width - 1 by Height - 1 pixels
                    // and is stretched onto the rounded target.
                    g.DrawImage(image, Rectangle.Round(_targetRectangle), 
                        0, 0, image.Width - 1, image.Height - 1,
                        GraphicsUnit.Pixel, attr);
                }
            }

            // 绘制矩形
            if (Enabled && !_targetRectangle.IsEmpty)
            {
                // The frame and handles are drawn only while the mask is enabled. One unit is
                // taken off the width and height because DrawRectangle with a 1-unit pen covers
                // Width + 1 pixels; without it the frame would reach past the target's right and
                // bottom edges.
                var rcDraw = new RectangleF(_targetRectangle.Location, new SizeF(_targetRectangle.Width - 1, _targetRectangle.Height - 1));
                using (var penRect = new Pen(ForeColor))
                {
                    // Dashes are 5 pen widths long with gaps of 2, and the pen width is 1.
                    penRect.DashPattern = new float[] { 5, 2 };
                    penRect.DashCap = DashCap.Flat;
                    g.DrawRectangle(penRect, Rectangle.Round(rcDraw));
                }
                using (var brushRect = new SolidBrush(ForeColor))
                {
                    // rectW is half the side of each handle, and 2 * 1.3f * 5 is 13. A frame
                    // narrower or shorter than 13 gets 2; otherwise, with scaleX up to 1 it gets
                    // 3; otherwise it gets 2 * scaleX below 26 and 3 * scaleX above. A 100x50
                    // frame at scaleX 1.5 gets 4.5, which gives 9-unit handles.
                    var rectW = rcDraw.Width < 2 * 1.3f * 5 || rcDraw.Height < 2 * 1.3f * 5
                              ? 2 : (scaleX <= 1f
                                  ? 3 : (rcDraw.Width < 2 * 2 * 1.3f * 5 || rcDraw.Height < 2 * 2 * 1.3f * 5 ? 2 * scaleX : 3 * scaleX));
                    // Eight handles are centred on the four corners, the midpoints of the top and
                    // bottom edges, and the midpoints of the left and right edges.
                    g.FillRectangles(
                        brushRect,
                        new[]
                        {
                            RectangleF.FromLTRB(rcDraw.Left - rectW, rcDraw.Top - rectW, rcDraw.Left + rectW, rcDraw.Top + rectW),
                            RectangleF.FromLTRB(rcDraw.Left - rectW, rcDraw.Bottom - rectW, rcDraw.Left + rectW, rcDraw.Bottom + rectW),
                            RectangleF.FromLTRB(rcDraw.Right - rectW, rcDraw.Top - rectW, rcDraw.Right + rectW, rcDraw.Top + rectW),
                            RectangleF.FromLTRB(rcDraw.Right - rectW, rcDraw.Bottom - rectW, rcDraw.Right + rectW, rcDraw.Bottom + rectW),

                            RectangleF.FromLTRB(rcDraw.Left + rcDraw.Width / 2 - rectW, rcDraw.Top - rectW,
                                rcDraw.Left + rcDraw.Width / 2 + rectW, rcDraw.Top + rectW),
                            RectangleF.FromLTRB(rcDraw.Left + rcDraw.Width / 2 - rectW, rcDraw.Bottom - rectW,
                                rcDraw.Left + rcDraw.Width / 2 + rectW, rcDraw.Bottom + rectW),
                            RectangleF.FromLTRB(rcDraw.Left - rectW, rcDraw.Top + rcDraw.Height / 2 - rectW, 
                                rcDraw.Left + rectW, rcDraw.Top + rcDraw.Height / 2 + rectW),
                            RectangleF.FromLTRB(rcDraw.Right - rectW, rcDraw.Top + rcDraw.Height / 2 - rectW, 
                                rcDraw.Right + rectW, rcDraw.Top + rcDraw.Height / 2 + rectW)
                        }
                    );
                }
            }
        }
    }
}
