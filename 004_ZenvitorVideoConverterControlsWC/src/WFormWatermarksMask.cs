/*
 * Keeps an overlay of watermarks in step with a SelectableList. Each enabled watermark with a
 * non-empty Rectangle is painted at its fractional Rectangle scaled to the client area. The
 * current watermark is also loaded into the inherited crop-box handles in SourceOriginalSize
 * pixels. Data moves both ways through TargetRectangle: LoadCurrent multiplies fractions into
 * pixels under the _loading flag, and the TargetRectangleChanged handler divides rectangles made
 * with the mouse back into fractions. Collection, selection, size and SourceOriginalSize changes
 * all end in LoadCurrent, which then redraws. A left press first tries to switch the current
 * watermark before the base class takes it.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;

namespace Zenvitor.VideoConverter.WControl
{
    /// <summary>
    /// Overlay over the player that shows every enabled watermark of the edit task where it will
    /// be burnt in, and lets the user move or resize the current one with the crop-box handles of
    /// WFormCaptureMask. A watermark's Rectangle holds fractions of the output frame, so the
    /// current one's TargetRectangle is that fraction of SourceOriginalSize (the output size).
    /// Pressing on another watermark makes it the current one. Each change made with the mouse is
    /// written back to the watermark and reported by OneTargetRectangleChanged.
    /// </summary>
    internal class WFormWatermarksMask : WFormCaptureMask
    {
        /// <summary>
        /// The list being shown; its events are subscribed only while it is assigned here, so the
        /// setter must swap the handlers.
        /// </summary>
        private SelectableList<Watermark> _watermarks;
        /// <summary>
        /// True while LoadCurrent pushes a rectangle into the handles, so the
        /// TargetRectangleChanged handler does not write that same value back to the watermark or
        /// raise OneTargetRectangleChanged.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Raised after the current watermark's Rectangle and IsSetRectangle have been updated from
        /// the handles, never for a rectangle put there by LoadCurrent.
        /// </summary>
        public event EventHandler OneTargetRectangleChanged;

        public SelectableList<Watermark> Watermarks
        {
            get { return _watermarks; }
            set
            {
                // Handlers come off the old list first so it no longer triggers reloads of this
                // overlay; assigning null leaves no list shown and empties the handles.
                if (_watermarks != null)
                {
                    _watermarks.CollectionChanged -= WatermarksOnCollectionChanged;
                    _watermarks.SelectedChanged -= WatermarksOnSelectedChanged;
                }
                _watermarks = value;
                if (_watermarks != null)
                {
                    _watermarks.CollectionChanged += WatermarksOnCollectionChanged;
                    _watermarks.SelectedChanged += WatermarksOnSelectedChanged;
                }
                LoadCurrent();
            }
        }

        public WFormWatermarksMask(Control parentControl)
            : base(parentControl)
        {
            BackColor = Color.Transparent;
            TargetRectangleChanged += (sender, args) =>
            {
                var current = _watermarks == null ? null : _watermarks.Current;
                // Skipped while loading, with no current watermark, or with a zero output size,
                // where the division below would give infinite or NaN fractions.
                if (_loading || current == null || SourceOriginalSize.Width == 0 || SourceOriginalSize.Height == 0)
                    return;
                // Pixels become fractions of the output frame: with SourceOriginalSize 1920x1080,
                // a rectangle 192,108,480,270 is stored as 0.1,0.1,0.25,0.25.
                var rect = args.NewValue;
                current.Rectangle = new RectangleF(rect.X / SourceOriginalSize.Width, rect.Y / SourceOriginalSize.Height,
                    rect.Width / SourceOriginalSize.Width, rect.Height / SourceOriginalSize.Height);
                current.IsSetRectangle = true;
                var handler = OneTargetRectangleChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            };
            // The handles' pixel rectangle depends on SourceOriginalSize, so a new output size or
            // control size reloads it from the stored fractions.
            SizeChanged += (sender, args) => LoadCurrent();
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "SourceOriginalSize")
                    LoadCurrent();
            };
        }

        private void WatermarksOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.BeginInvokeIfRequired(LoadCurrent);
        }

        private void WatermarksOnSelectedChanged(object sender, EventArgs e)
        {
            this.BeginInvokeIfRequired(LoadCurrent);
        }

        /// <summary>
        /// Puts the current watermark's rectangle into the handles (without writing it back) and
        /// redraws all watermarks.
        /// </summary>
        private void LoadCurrent()
        {
            if (IsDisposed)
                return;
            var current = _watermarks == null ? null : _watermarks.Current;
            _loading = true;
            try
            {
                // A missing current watermark or an empty Rectangle clears the handles by
                // assigning the field directly, so no property setter runs and nothing is written
                // back.
                if (current == null || current.Rectangle.IsEmpty)
                {
                    _targetRectangle = RectangleF.Empty;
                }
                else
                {
                    // Fractions back to pixels, the inverse of the constructor's handler:
                    // 0.1,0.1,0.25,0.25 in a 1920x1080 output gives 192,108,480,270; _loading
                    // keeps the change handler from storing this value again.
                    TargetRectangle = new RectangleF(current.Rectangle.X * SourceOriginalSize.Width, current.Rectangle.Y * SourceOriginalSize.Height,
                        current.Rectangle.Width * SourceOriginalSize.Width, current.Rectangle.Height * SourceOriginalSize.Height);
                }
            }
            finally
            {
                // Reset in finally so an exception from the setter cannot leave the write-back
                // switched off for good.
                _loading = false;
            }
            RePaint();
        }

        /// <summary>
        /// The watermarks are drawn again as they are now (a moved or retyped one included).
        /// </summary>
        public override void Refresh()
        {
            LoadCurrent();
            base.Refresh();
        }

        private RectangleF ClientRectangleOf(Watermark watermark)
        {
            // Watermarks are drawn in client coordinates, as fractions times the client size,
            // unlike the handles, which are loaded in SourceOriginalSize pixels.
            var client = ClientRectangle;
            var rect = watermark.Rectangle;
            return new RectangleF(rect.X * client.Width, rect.Y * client.Height, rect.Width * client.Width, rect.Height * client.Height);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press on another enabled watermark selects it before the handles take the press.
            if (e.Button == MouseButtons.Left && Enabled && _watermarks != null)
            {
                var current = _watermarks.Current;
                // The current watermark's area is widened by EdgeThickness so a press on its
                // handles just outside the box still counts as on it and starts a resize rather
                // than a reselect.
                var onCurrent = current != null && RectangleF.Inflate(ClientRectangleOf(current), EdgeThickness.Left, EdgeThickness.Top).Contains(e.Location);
                if (!onCurrent)
                {
                    // Searched from the end of the list, which is painted last and so lies on top;
                    // disabled watermarks cannot be picked.
                    var hit = _watermarks.Reverse().FirstOrDefault(watermark => watermark.Enabled && ClientRectangleOf(watermark).Contains(e.Location));
                    if (hit != null)
                    {
                        // LoadCurrent runs right away, before base.OnMouseDown, so the base class
                        // already sees the new target rectangle when it handles this same press.
                        _watermarks.Current = hit;
                        LoadCurrent();
                    }
                }
            }
            base.OnMouseDown(e);
        }

        protected override void PerformPaint(Graphics g, RectangleF rcOuter, RectangleF rcInner, float scaleX = 1, float scaleY = 1)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Color.FromArgb(1, Color.Transparent));
            if (_watermarks != null)
            {
                // Iterates a copy so a change to the list during painting does not break the
                // enumeration.
                foreach (var watermark in _watermarks.ToArray())
                {
                    if (!watermark.Enabled || watermark.Rectangle.IsEmpty)
                        continue;
                    var rect = ClientRectangleOf(watermark);
                    if (watermark.Type == WatermarkType.Image)
                    {
                        var image = watermark.Image;
                        if (image != null)
                        {
                            // The whole source image is stretched into the rounded rectangle
                            // through the watermark's ImageAttributes.
                            g.DrawImage(image, Rectangle.Round(rect), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, watermark.ImageAttributes);
                        }
                    }
                    else if (!string.IsNullOrEmpty(watermark.Text) && watermark.TextFont != null)
                    {
                        // The whole text is scaled into its rectangle, as it is burnt in.
                        var size = g.MeasureString(watermark.Text, watermark.TextFont);
                        if (size.Width > 0 && size.Height > 0)
                        {
                            var state = g.Save();
                            // One factor for both axes keeps the aspect ratio: text measured at
                            // 200x50 in a 100x40 rectangle gets min(0.5, 0.8) = 0.5 and is drawn
                            // 100x25 from the top-left corner.
                            var scale = Math.Min(rect.Width / size.Width, rect.Height / size.Height);
                            g.TranslateTransform(rect.X, rect.Y);
                            g.ScaleTransform(scale, scale);
                            // Transparency is a percentage: 0 gives alpha 255, 25 gives 191, 100
                            // gives 0.
                            var alpha = (int)Math.Round(255 * (1 - watermark.Transparency / 100f)).EnsureRange(0, 255);
                            using (var brush = new SolidBrush(Color.FromArgb(alpha, watermark.TextColor)))
                            {
                                g.DrawString(watermark.Text, watermark.TextFont, brush, PointF.Empty);
                            }
                            // Restores the saved transform so the next watermark and the handles
                            // are drawn unscaled.
                            g.Restore(state);
                        }
                    }
                }
            }

            // Handles are drawn only on an enabled overlay with a current rectangle, on top of all
            // watermarks.
            if (Enabled && !_targetRectangle.IsEmpty)
            {
                // One pixel narrower and shorter so the pen's right and bottom lines fall inside
                // the target rectangle.
                var rcDraw = new RectangleF(_targetRectangle.Location, new SizeF(_targetRectangle.Width - 1, _targetRectangle.Height - 1));
                using (var pen = new Pen(ForeColor) { DashPattern = new float[] { 5, 2 }, DashCap = DashCap.Flat })
                {
                    g.DrawRectangle(pen, Rectangle.Round(rcDraw));
                }
                // Half the side of a handle square: 2 when either side is under 13 pixels, else 3,
                // grown with scaleX above 1, so at 1.5 the squares are 9 wide.
                var half = rcDraw.Width < 13 || rcDraw.Height < 13 ? 2 : (scaleX <= 1f ? 3 : 3 * scaleX);
                using (var brush = new SolidBrush(ForeColor))
                {
                    // Eight squares: the four corners, then the middles of the top, bottom, left
                    // and right edges.
                    g.FillRectangles(brush, new[]
                    {
                        RectangleF.FromLTRB(rcDraw.Left - half, rcDraw.Top - half, rcDraw.Left + half, rcDraw.Top + half),
                        RectangleF.FromLTRB(rcDraw.Left - half, rcDraw.Bottom - half, rcDraw.Left + half, rcDraw.Bottom + half),
                        RectangleF.FromLTRB(rcDraw.Right - half, rcDraw.Top - half, rcDraw.Right + half, rcDraw.Top + half),
                        RectangleF.FromLTRB(rcDraw.Right - half, rcDraw.Bottom - half, rcDraw.Right + half, rcDraw.Bottom + half),
                        RectangleF.FromLTRB(rcDraw.Left + rcDraw.Width / 2 - half, rcDraw.Top - half, rcDraw.Left + rcDraw.Width / 2 + half, rcDraw.Top + half),
                        RectangleF.FromLTRB(rcDraw.Left + rcDraw.Width / 2 - half, rcDraw.Bottom - half, rcDraw.Left + rcDraw.Width / 2 + half, rcDraw.Bottom + half),
                        RectangleF.FromLTRB(rcDraw.Left - half, rcDraw.Top + rcDraw.Height / 2 - half, rcDraw.Left + half, rcDraw.Top + rcDraw.Height / 2 + half),
                        RectangleF.FromLTRB(rcDraw.Right - half, rcDraw.Top + rcDraw.Height / 2 - half, rcDraw.Right + half, rcDraw.Top + rcDraw.Height / 2 + half)
                    });
                }
            }
        }
    }
}
