/*
 * A horizontal image-skinned track bar built on gTrackBar that reports its Value, MaxValue and
 * clip-range state through INotifyPropertyChanged, and can show editable clip ranges over the
 * track. Adding a ClipRange to ClipRanges hooks its ValueChanged so its handle bounds are
 * recomputed from its neighbours, then selects it and sorts the list. When clip ranges are
 * enabled, MouseDown picks a range and records which handle was grabbed, MouseMove turns the
 * pointer X into a track value for that handle, and MouseUp ends the drag. SetClipRangesRect turns
 * each range's Location and Size into pixel rectangles, which DrawClipRanges and the mouse hit
 * tests then use.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Controls.Component.gTrackBar;
using Zenvitor.VideoConverter.Controls.WControl.Model;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImageTrackBar : gTrackBar, INotifyPropertyChanged
    {
        /// <summary>
        /// Inset in pixels applied to each range body on both sides, and also added to the range
        /// body's height.
        /// </summary>
        private const int PaddingPxs = 4;

        #region ClipRange

        /// <summary>
        /// Read by the mouse handlers and both drawing overrides; while false they skip all
        /// clip-range work.
        /// </summary>
        private volatile bool _enableClipRanges;
        private volatile ClipRange _selectedClipRange;
        /// <summary>
        /// Which handle of SelectedClipRange is being dragged: true for the left handle, false for
        /// the right, null when no drag is active.
        /// </summary>
        private bool? _dragedLeftOrRight;

        /// <summary>
        /// Created once in the constructor as a SortableBindingList; its ListChanged handler wires
        /// up every item that gets added.
        /// </summary>
        private readonly BindingList<ClipRange> _clipRangesCollection;

        public Image ThumbImage { get; set; }
        public Image TrackImageLow { get; set; }
        public Image TrackImageHigh { get; set; }
        public Image ClipRangeImageLow { get; set; }
        public Image ClipRangeImageHigh { get; set; }

        private bool _isKeepSections;
        /// <summary>
        /// Chooses the green palette when true and the red palette when false in DrawClipRanges;
        /// the setter repaints at once.
        /// </summary>
        public bool IsKeepSections
        {
            get { return _isKeepSections; }
            set
            {
                _isKeepSections = value;
                Refresh();
            }
        }

        /// <summary>
        /// Turning this off leaves the ranges in the list but stops them from being laid out, drawn
        /// or dragged.
        /// </summary>
        public bool EnableClipRanges
        {
            get { return _enableClipRanges; }
            set
            {
                _enableClipRanges = value;
                Refresh();
            }
        }

        public BindingList<ClipRange> ClipRanges
        {
            // Synchronized locks this instance only while the reference is returned; callers that
            // enumerate or change the list are not covered by that lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return _clipRangesCollection;
            }
        }

        public event EventHandler SelectedClipRangeChanged;

        public event EventHandler ClipRangeValueChanged;

        /// <summary>
        /// Raised after ClipRangeLow or ClipRangeHigh is assigned through their setters, not when
        /// SetClipRangeLow or SetClipRangeHigh is called directly.
        /// </summary>
        protected virtual void OnClipRangeValueChanged()
        {
            var handler = ClipRangeValueChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lower drag bound of the handle named by _dragedLeftOrRight; with no drag it reads 0 and
        /// the setter does nothing. MaxClipRange and ClipRangeLocation follow the same routing.
        /// </summary>
        private long MinClipRange
        {
            get
            {
                if (_dragedLeftOrRight == true)
                    return MinClipRangeLow;
                if (_dragedLeftOrRight == false)
                    return MinClipRangeHigh;
                return 0;
            }
            set
            {
                if (_dragedLeftOrRight == true)
                    MinClipRangeLow = value;
                else if (_dragedLeftOrRight == false)
                    MinClipRangeHigh = value;
            }
        }

        private long MaxClipRange
        {
            get
            {
                if (_dragedLeftOrRight == true)
                    return MaxClipRangeLow;
                if (_dragedLeftOrRight == false)
                    return MaxClipRangeHigh;
                return 0;
            }
            set
            {
                if (_dragedLeftOrRight == true)
                    MaxClipRangeLow = value;
                else if (_dragedLeftOrRight == false)
                    MaxClipRangeHigh = value;
            }
        }

        /// <summary>
        /// Position of the dragged handle; MouseMove writes here, which goes through ClipRangeLow
        /// or ClipRangeHigh and so also moves Value and raises ClipRangeValueChanged.
        /// </summary>
        private long ClipRangeLocation
        {
            get
            {
                if (_dragedLeftOrRight == true)
                    return ClipRangeLow;
                if (_dragedLeftOrRight == false)
                    return ClipRangeHigh;
                return 0;
            }
            set
            {
                if (_dragedLeftOrRight == true)
                    ClipRangeLow = value;
                else if (_dragedLeftOrRight == false)
                    ClipRangeHigh = value;
            }
        }

        /// <summary>
        /// Hides the base property; a value set through a gTrackBar reference (a click, a drag, a
        /// key) or by SetValue (the player's position) raises PropertyChanged below.
        /// </summary>
        public new int Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                OnPropertyChanged(() => Value);
            }
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            OnPropertyChanged(() => Value);
        }

        /// <summary>
        /// Hides the base method so the player's position updates also raise PropertyChanged for
        /// Value.
        /// </summary>
        public new void SetValue(int value)
        {
            base.SetValue(value);
            OnPropertyChanged(() => Value);
        }

        /// <summary>
        /// Besides notifying listeners, MaxValue is the span used to map pixels to values and the
        /// fallback MaxRight for the last clip range.
        /// </summary>
        public new int MaxValue
        {
            get { return base.MaxValue; }
            set
            {
                base.MaxValue = value;
                OnPropertyChanged(() => MaxValue);
            }
        }

        /// <summary>
        /// Exposes the base scale rectangle under a public name so outside code can read or replace
        /// it.
        /// </summary>
        public Rectangle TrackScaleRectangle
        {
            get { return SliderScaleRectangle; }
            set { SliderScaleRectangle = value; }
        }

        public Rectangle SliderRectangle { get { return RectSlider; } }

        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        /// <summary>
        /// Marks only the new range as Selected, which decides its brighter colour when drawn.
        /// SelectedClipRangeChanged fires only for a non-null range, while PropertyChanged always
        /// fires for the selection and both handle values.
        /// </summary>
        public ClipRange SelectedClipRange
        {
            get { return _selectedClipRange; }
            set
            {
                _selectedClipRange = value;
                ClipRanges.ForEach(range => range.Selected = range == SelectedClipRange);
                if (SelectedClipRange != null)
                {
                    var handler = SelectedClipRangeChanged;
                    if (handler != null) handler(this, EventArgs.Empty);
                }
                OnPropertyChanged(() => SelectedClipRange);
                OnPropertyChanged(() => ClipRangeLow);
                OnPropertyChanged(() => ClipRangeHigh);
            }
        }

        /// <summary>
        /// The four bound properties below read 0 with no selection; their private setters store
        /// into the selected range, if any, and always raise PropertyChanged.
        /// </summary>
        public long MinClipRangeLow
        {
            get { return SelectedClipRange == null ? 0 : SelectedClipRange.MinLeft; }
            private set
            {
                if (SelectedClipRange != null)
                    SelectedClipRange.MinLeft = value;
                OnPropertyChanged(() => MinClipRangeLow);
            }
        }

        public long MaxClipRangeLow
        {
            get { return SelectedClipRange == null ? 0 : SelectedClipRange.MaxLeft; }
            private set
            {
                if (SelectedClipRange != null)
                    SelectedClipRange.MaxLeft = value;
                OnPropertyChanged(() => MaxClipRangeLow);
            }
        }

        public long MinClipRangeHigh
        {
            get { return SelectedClipRange == null ? 0 : SelectedClipRange.MinRight; }
            private set
            {
                if (SelectedClipRange != null)
                    SelectedClipRange.MinRight = value;
                OnPropertyChanged(() => MinClipRangeHigh);
            }
        }

        public long MaxClipRangeHigh
        {
            get { return SelectedClipRange == null ? 0 : SelectedClipRange.MaxRight; }
            private set
            {
                if (SelectedClipRange != null)
                    SelectedClipRange.MaxRight = value;
                OnPropertyChanged(() => MaxClipRangeHigh);
            }
        }

        /// <summary>
        /// Moves the selected range's left edge and the track's Value together, then notifies; with
        /// no selection only Value moves.
        /// </summary>
        public long ClipRangeLow
        {
            get { return SelectedClipRange == null ? 0 : SelectedClipRange.Left; }
            set
            {
                SetClipRangeLow(value);
                OnPropertyChanged(() => ClipRangeLow);
                OnClipRangeValueChanged();
            }
        }

        public long ClipRangeHigh
        {
            get { return SelectedClipRange == null ? 0 : SelectedClipRange.Right; }
            set
            {
                SetClipRangeHigh(value);
                OnPropertyChanged(() => ClipRangeHigh);
                OnClipRangeValueChanged();
            }
        }

        /// <summary>
        /// The long value is cast to int for Value; the cast only keeps the value when it fits in
        /// an int.
        /// </summary>
        public void SetClipRangeLow(long value)
        {
            if (SelectedClipRange != null)
                SelectedClipRange.Left = value;
            Value = (int)value;
        }

        public void SetClipRangeHigh(long value)
        {
            if (SelectedClipRange != null)
                SelectedClipRange.Right = value;
            Value = (int)value;
        }

        #endregion

        public WImageTrackBar()
        {
            IsKeepSections = true;

            // The remaining settings make the control transparent and double-buffered, with no
            // border, ticks, up/down buttons or focus cue.
            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            Margin = Padding = Padding.Empty;
            BackColor = ForeColor = Color.Transparent;
            TabStop = false;

            Orientation = Orientation.Horizontal;
            TickType = eTickType.None;
            BorderShow = false;
            UpDownShow = false;
            SliderIndentAdjust = -5;
            // MinValue 0 is what lets MouseMove's pixel-to-value formula, which adds no MinValue
            // offset, yield track values directly.
            MinValue = 0;
            ShowFocus = false;

            _clipRangesCollection = new SortableBindingList<ClipRange>();
            // Only ItemAdded gets item wiring, but every list change, removals included, repaints
            // and raises PropertyChanged for ClipRanges.
            _clipRangesCollection.ListChanged += (sender, args) =>
            {
                if (args.ListChangedType == ListChangedType.ItemAdded)
                {
                    var list = sender as BindingList<ClipRange>;
                    if (list != null)
                    {
                        ClipRange newItem = list[args.NewIndex];
                        // Each time this range raises ValueChanged, its handle limits are
                        // recomputed: the left handle runs from the previous range's Right to 1000
                        // below its own Right, and the right handle from 1000 above its own Left
                        // to the next range's Left.
                        newItem.ValueChanged += (o, eventArgs) =>
                        {
                            var theClipRange = o as ClipRange;
                            if (theClipRange != null)
                            {
                                // Takes the last Right below this range's Right in list order.
                                // Example: ranges 0–2000 and 5000–8000; for the second, 2000 is
                                // found, so MinLeft is 2000 and MaxLeft is 7000. Finding nothing,
                                // or a Right of 0, falls back to MinValue.
                                var minLeft = list.Select(range => range.Right).LastOrDefault(right => right < theClipRange.Right);
                                if (minLeft == 0)
                                    minLeft = MinValue;
                                theClipRange.MinLeft = minLeft;
                                theClipRange.MaxLeft = theClipRange.Right - 1000;

                                theClipRange.MinRight = theClipRange.Left + 1000;
                                // For the same example, MinRight is 6000 and no Left exceeds 5000,
                                // so the default 0 is replaced by MaxValue as MaxRight.
                                var maxRight = list.Select(range => range.Left).FirstOrDefault(left => left > theClipRange.Left);
                                if (maxRight == 0)
                                    maxRight = MaxValue;
                                theClipRange.MaxRight = maxRight;

                                // The bound notifications go through BeginInvokeIfRequired, while
                                // the bounds themselves are already stored in the range.
                                this.BeginInvokeIfRequired(() =>
                                {
                                    OnPropertyChanged(() => MinClipRangeLow);
                                    OnPropertyChanged(() => MaxClipRangeLow);
                                    OnPropertyChanged(() => MinClipRangeHigh);
                                    OnPropertyChanged(() => MaxClipRangeHigh);
                                });
                            }
                        };
                        // Runs the handler once so a new range has bounds before any drag, then
                        // selects it and sorts the list.
                        newItem.OnValueChanged();
                        SelectedClipRange = newItem;
                        ((IBindingList)list).ApplySort(null, ListSortDirection.Ascending);
                    }
                }
                Refresh();
                OnPropertyChanged(() => ClipRanges);
            };

            // Copies the images into the base slider only when the handle is created, so they must
            // be assigned before that; images set later are not applied by this handler. For a
            // horizontal bar an image's height becomes the slider width.
            HandleCreated += (sender, args) =>
            {
                //滑块相关参数初始化
                if (TrackImageHigh != null)
                {
                    SliderImageHigh = TrackImageHigh;
                    SliderWidthHigh = Orientation == Orientation.Horizontal ? TrackImageHigh.Height : TrackImageHigh.Width;
                }
                if (TrackImageLow != null)
                {
                    SliderImageLow = TrackImageLow;
                    SliderWidthLow = Orientation == Orientation.Horizontal ? TrackImageLow.Height : TrackImageLow.Width;
                }
                if (ThumbImage != null)
                {
                    SliderBrushStyle = eBrushStyle.Image;
                    SliderSize = ThumbImage.Size;
                    SliderImage = ThumbImage;
                }
            };

            MouseEnter += (o, eventArgs) =>
            {
                // Resets the parent's cursor when the pointer enters, so a resize cursor left on
                // the parent does not stay.
                var control = o as Control;
                if (control != null && control.Parent != null)
                    control.Parent.ResetCursor();
            };
            MouseDown += (sender, args) =>
            {
                if (EnableClipRanges)
                {
                    // Hit-tests by X only, from the left handle's left edge to the right handle's
                    // right edge, and takes the first match in list order.
                    ClipRange clipRange = ClipRanges.FirstOrDefault(range => ((float)args.Location.X).BetweenOrEqual(range.SelectorLeft.Left, range.SelectorRight.Right));
                    if (clipRange != null)
                    {
                        SelectedClipRange = clipRange;
                        ClipRanges.ForEach(range => range.Selected = range == SelectedClipRange);

                        // Clicking the body only selects the range; a drag starts only when the
                        // point is inside one of the two handle rectangles.
                        if (SelectedClipRange.SelectorLeft.Contains(args.Location))
                            _dragedLeftOrRight = true;
                        else if (SelectedClipRange.SelectorRight.Contains(args.Location))
                            _dragedLeftOrRight = false;
                    }
                }
            };
            MouseMove += (sender, args) =>
            {
                if (EnableClipRanges)
                {
                    RectangleF thumb = RectSlider;
                    if (SelectedClipRange != null && _dragedLeftOrRight != null)
                    {
                        // Maps the pointer X to a value and bounds it with the dragged handle's
                        // limits. Example: thumb Left 10 and Width 200 with values 0–1000, pointer
                        // at X 110 gives 100 × 1000 / 200 = 500.
                        ClipRangeLocation = ((long)((args.X - thumb.Left) * (MaxValue - MinValue) / thumb.Width)).EnsureRange(MinClipRange, MaxClipRange);
                    }
                    else
                    {
                        // With no drag active, shows the horizontal resize cursor while the
                        // pointer is over any range's handle.
                        bool isOverClipRange = ClipRanges.Any(range => range.SelectorLeft.Contains(args.Location) || range.SelectorRight.Contains(args.Location));
                        ((Control)sender).Cursor = isOverClipRange ? Cursors.SizeWE : Cursors.Default;
                    }
                }
                else
                {
                    ResetCursor();
                }
            };
            MouseUp += (sender, args) =>
            {
                if (EnableClipRanges)
                {
                    // Ends the drag so later moves only update the cursor; the range keeps its
                    // last position and selection.
                    _dragedLeftOrRight = null;
                }
            };
        }

        /// <summary>
        /// Lays out each range from its Location and Size. Example: thumb Left 10, Width 200,
        /// values 0–1000, Location 250, Size 100: body Left 10 + 50 + 4 = 64 and width 20 − 8 = 12.
        /// </summary>
        protected override void SetClipRangesRect()
        {
            if (EnableClipRanges && ClipRanges.Count > 0)
            {
                RectangleF thumb = RectSlider;
                // The body is as tall as the larger of the two slider widths plus the padding, and
                // is centred vertically on the thumb rectangle.
                var height = Math.Max(SliderWidthLow, SliderWidthHigh) + PaddingPxs;

                ClipRanges.ForEach(range =>
                {
                    range.RangeBody = new RectangleF(thumb.Left + range.Location * thumb.Width / (MaxValue - MinValue) + PaddingPxs, thumb.Top + (thumb.Height - height) * .5f,
                        range.Size * thumb.Width / (MaxValue - MinValue) - PaddingPxs * 2, height);
                    // Both handles are 6×10 and start at the thumb's vertical centre; the left one
                    // begins 5 px left of the body, the right one at the body's right edge.
                    range.SelectorLeft = new RectangleF(range.RangeBody.Left - 5, thumb.Top + thumb.Height * .5f, 6, 10);
                    range.SelectorRight = new RectangleF(range.RangeBody.Right, thumb.Top + thumb.Height * .5f, 6, 10);
                });
            }
        }

        protected override void DrawClipRanges(Graphics g)
        {
            if (EnableClipRanges && ClipRanges.Count > 0)
            {
                SmoothingMode oldMode = g.SmoothingMode;
                try
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    ClipRanges.ForEach(range =>
                    {
                        // Selected ranges use the lighter colour of the current palette: lime
                        // green or red, versus sea green or indian red.
                        g.FillRectangle(
                            range.Selected ? (IsKeepSections ? Brushes.LimeGreen : Brushes.Red) : (IsKeepSections ? Brushes.SeaGreen : Brushes.IndianRed),
                            range.RangeBody);
                        // Handle images are optional; without them only the range bodies are
                        // painted.
                        if (ClipRangeImageLow != null)
                            g.DrawImage(ClipRangeImageLow, range.SelectorLeft);
                        if (ClipRangeImageHigh != null)
                            g.DrawImage(ClipRangeImageHigh, range.SelectorRight);
                    });
                }
                catch (Exception ex)
                {
                    // A drawing error is logged instead of thrown, so one failure does not break
                    // the whole control paint.
                    Log.E("WImageTrackBar.DrawClipRanges", ex);
                }
                finally
                {
                    // Puts back the caller's smoothing mode whether drawing succeeded or not.
                    g.SmoothingMode = oldMode;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the name that ExtractPropertyName takes from the property
        /// lambda, such as "Value" for () =&gt; Value.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(propertyExpression.ExtractPropertyName());
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
