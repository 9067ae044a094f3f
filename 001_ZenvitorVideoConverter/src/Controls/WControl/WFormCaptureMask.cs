/*
 * Lays a dimmed window over a parent control and lets the user choose a rectangle on it, by
 * dragging the clear area or its edges and corners. The public TargetRectangle works in
 * source-image coordinates. The protected _targetRectangle holds the same area in this window's
 * client coordinates, after scaling and after RotateFlip is applied. TargetRectangle's getter and
 * setter convert between the two, and the setter clamps, repaints and raises PropertyChanged and
 * TargetRectangleChanged. MouseDown records the grabbed part in HtMouseDown, MouseMove drags it or
 * sets the cursor, and MouseUp ends the drag; WndProc limits which points take the mouse, and
 * PerformPaint draws the mask, outline and handles.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq.Expressions;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.OpenSource;
using Zenvitor.VideoConverter.Controls.WControl;

namespace Zenvitor.VideoConverter.Controls.WControl {
    /// <summary>
    /// Represents the screen capture mask.
    /// </summary>
    public class WFormCaptureMask : WShadowWindow {
        /// <summary>
        /// Mouse down.
        /// </summary>
        private Point _ptMouseDown;
        /// <summary>
        /// The rotate flip.
        /// </summary>
        private RotateFlipType _rotateFlip;
        /// <summary>
        /// Is set initial target rectangle.
        /// </summary>
        private bool _isSetInitialTargetRectangle;
        /// <summary>
        /// Pt original bounds.
        /// </summary>
        private RectangleF _ptOriginalBounds;
        /// <summary>
        /// Get the name of the HitTests mouse down.
        /// </summary>
        /// <value>The name of the hit mouse down</value>
        [CLSCompliant(false)]
        protected NativeMethods.HitTests HtMouseDown { get; private set; }
        /// <summary>
        /// Get or Set the name of the initial target rectangle.
        /// </summary>
        /// <value>The name of the initial target rectangle</value>
        public virtual RectangleF InitialTargetRectangle {
            // Returns the value last assigned, even after TargetRectangle has moved away from it;
            // until assigned it is an empty rectangle.
            get {
                return _initialTargetRectangle;
            }
            
            // Assigning marks the value as set, so ResetTargetRectangle returns to it instead of
            // the full source area. It is then applied at once through TargetRectangle, which
            // clamps it to the source size.
            set {
                _initialTargetRectangle = value;
                _isSetInitialTargetRectangle = true;
                TargetRectangle = value;
            }
        }
        /// <summary>
        /// Get or Set the name of the target rectangle.
        /// </summary>
        /// <value>The name of the target rectangle</value>
        public virtual RectangleF TargetRectangle {
            // Turns the stored client rectangle back into source-image coordinates. It undoes the
            // rotation or mirror, scales by source size over client size, clamps inside the source
            // bounds and rounds. Example with no rotation, a 1920x1080 source and a 960x540
            // client: a stored (50,100,200,150) reads as (100,200,400,300).
            get {
                var rcClient = ClientRectangle;
                var value = _targetRectangle;

                //用矩形，填充在客户端区域。
                if (value.IsEmpty) {
                    // With nothing stored, the whole area is reported unscaled. That is the
                    // OriginalSize rectangle at the origin, or the client rectangle if
                    // OriginalSize has a zero side.
                    return OriginalSize.Width != 0 && OriginalSize.Height != 0 ? new RectangleF(PointF.Empty, OriginalSize) : rcClient;
                }

                //如果未初始化客户端(OriginalSize)大小时
                if (OriginalSize.Width == 0 || OriginalSize.Height == 0) {
                    // Without an OriginalSize, the stored client value comes back as it is: not
                    // unrotated, not scaled and not rounded.
                    return value;
                }

                //如果源图像，不为零时，则根据旋转方向对矩形的位置进行转换。
                switch (RotateFlip) {
                    // Example on a 540x960 client: a stored (290,50,150,200) becomes (50,
                    // 540-(290+150)=100, 200, 150).
                    case RotateFlipType.Rotate90FlipNone:
                        //Rotate 90 degree in clockwise.
                        value = new RectangleF(value.Top,
                                               rcClient.Width - value.Right,
                                               value.Height, value.Width);
                        break;
                    case RotateFlipType.Rotate180FlipNone:
                        //Rotate 180 degree in clockwise.
                        value = new RectangleF(new PointF(rcClient.Width - value.Right,
                                                          rcClient.Height - value.Bottom), value.Size);
                        break;
                    case RotateFlipType.Rotate270FlipNone:
                        //Rotate 270 degree in clockwise.
                        value = new RectangleF(rcClient.Height - value.Bottom,
                                               value.Left,
                                               value.Height, value.Width);
                        break;
                    case RotateFlipType.RotateNoneFlipX:
                        //Horizontal mirror.
                        value = new RectangleF(new PointF(rcClient.Width - value.Right, value.Top), value.Size);
                        break;
                    case RotateFlipType.Rotate90FlipX:
                        //Rotate 90 degree in counterclockwise.
                        value = new RectangleF(rcClient.Height - value.Bottom,
                                               rcClient.Width - value.Right,
                                               value.Height, value.Width);
                        break;
                    case RotateFlipType.Rotate180FlipX:
                        //Vertical mirror.
                        value = new RectangleF(new PointF(value.Left, rcClient.Height - value.Bottom), value.Size);
                        break;
                    case RotateFlipType.Rotate270FlipX:
                        //Rotate 270 degree in counterclockwise.
                        value = new RectangleF(value.Top,
                                               value.Left,
                                               value.Height, value.Width);
                        break;
                }

                //如果源图像大小，不等于零时，则根据限制搜索范围。
                if (SourceOriginalSize.Width != 0 && SourceOriginalSize.Height != 0) {
                    // The ratios are computed in decimal and the results are cast back to float.
                    // For 90 and 270 degree turns, the source width pairs with the client height
                    // because the axes are swapped. A client rectangle with a zero side makes the
                    // decimal division throw DivideByZeroException.
                    decimal dcWidthRatio = 1, dcHeightRatio = 1;
                    switch (RotateFlip) {
                        case RotateFlipType.RotateNoneFlipNone:
                        case RotateFlipType.Rotate180FlipNone:
                        case RotateFlipType.RotateNoneFlipX:
                        case RotateFlipType.Rotate180FlipX:
                            dcWidthRatio = (decimal)SourceOriginalSize.Width / rcClient.Width;
                            dcHeightRatio = (decimal)SourceOriginalSize.Height / rcClient.Height;
                            break;
                        case RotateFlipType.Rotate90FlipNone:
                        case RotateFlipType.Rotate270FlipNone:
                        case RotateFlipType.Rotate90FlipX:
                        case RotateFlipType.Rotate270FlipX:
                            // Example: a 1920x1080 source on a 540x960 client gives 1920/960 = 2
                            // and 1080/540 = 2, so the rotated (50,100,200,150) above reads as
                            // (100,200,400,300).
                            dcWidthRatio = (decimal)SourceOriginalSize.Width / rcClient.Height;
                            dcHeightRatio = (decimal)SourceOriginalSize.Height / rcClient.Width;
                            break;
                    }
                    value = new RectangleF((float)((decimal)value.X * dcWidthRatio), (float)((decimal)value.Y * dcHeightRatio),
                                           (float)((decimal)value.Width * dcWidthRatio), (float)((decimal)value.Height * dcHeightRatio));

                    // Clamping keeps the size whenever it fits. A side longer than the source is
                    // cut to the source side and moved to its origin; otherwise the rectangle is
                    // shifted, not shrunk, back inside. Example in 1920x1080: (1800,100,300,200)
                    // has Right 2100, so it moves left by 180 to (1620,100,300,200).
                    var outer = new RectangleF(PointF.Empty, SourceOriginalSize);
                    if (value.Width > outer.Width) {
                        value = new RectangleF(outer.Left, value.Top, outer.Width, value.Height);
                    }
                    if (value.Height > outer.Height) {
                        value = new RectangleF(value.Left, outer.Top, value.Width, outer.Height);
                    }
                    if (value.Left < outer.Left) {
                        value = new RectangleF(new PointF(outer.Left, value.Top), value.Size);
                    }
                    if (value.Top < outer.Top) {
                        value = new RectangleF(new PointF(value.Left, outer.Top), value.Size);
                    }
                    if (value.Right > outer.Right) {
                        value = new RectangleF(new PointF(value.Left - (value.Right - outer.Right), value.Top), value.Size);
                    }
                    if (value.Bottom > outer.Bottom) {
                        value = new RectangleF(new PointF(value.Left, value.Top - (value.Bottom - outer.Bottom)), value.Size);
                    }
                }
                // Rectangle.Round rounds each of X, Y, Width and Height to whole numbers, so this
                // path returns whole-number values; the Rectangle converts back to RectangleF.
                return Rectangle.Round(value);
            }
            // Takes a source-image rectangle and clamps it to the source size. It then scales it
            // into client pixels and applies RotateFlip, which is the reverse of the getter's
            // order. The result is stored only if it differs from the current client rectangle.
            set {
                // The request is kept as passed, before clamping, so the Shown and SizeChanged
                // handler can apply it again against a new client size.
                _targetRectangleReal = value;
                var rcClient = ClientRectangle;
                var newValue = value;

                //如果值不是为空时，则限制向量在图像大小范围内输入。
                var rcSource = new RectangleF(PointF.Empty, SourceOriginalSize);
                // Same clamp as in the getter, done here on source coordinates before any scaling.
                // Example in 1920x1080: (-20,50,300,200) moves to (0,50,300,200).
                if (newValue.Width > rcSource.Width) {
                    newValue = new RectangleF(rcSource.Left, newValue.Top, rcSource.Width, newValue.Height);
                }
                if (newValue.Height > rcSource.Height) {
                    newValue = new RectangleF(newValue.Left, rcSource.Top, newValue.Width, rcSource.Height);
                }
                if (newValue.Left < rcSource.Left) {
                    newValue = new RectangleF(new PointF(rcSource.Left, newValue.Top), newValue.Size);
                }
                if (newValue.Top < rcSource.Top) {
                    newValue = new RectangleF(new PointF(newValue.Left, rcSource.Top), newValue.Size);
                }
                if (newValue.Right > rcSource.Right) {
                    newValue = new RectangleF(new PointF(newValue.Left - (newValue.Right - rcSource.Right), newValue.Top), newValue.Size);
                }
                if (newValue.Bottom > rcSource.Bottom) {
                    newValue = new RectangleF(new PointF(newValue.Left, newValue.Top - (newValue.Bottom - rcSource.Bottom)), newValue.Size);
                }

                //如果源图像大小，不等于零时，则根据旋转方向对矩形的位置进行转换。
                if (SourceOriginalSize.Width != 0 && SourceOriginalSize.Height != 0) {
                    decimal dcWidthRatio = 1, dcHeightRatio = 1;
                    switch (RotateFlip) {
                        case RotateFlipType.RotateNoneFlipNone:
                        case RotateFlipType.Rotate180FlipNone:
                        case RotateFlipType.RotateNoneFlipX:
                        case RotateFlipType.Rotate180FlipX:
                            // Example without rotation: a 1920x1080 source on a 960x540 client
                            // gives 0.5 each way, so (100,200,400,300) is stored as
                            // (50,100,200,150).
                            dcWidthRatio = (decimal)ClientRectangle.Width / SourceOriginalSize.Width;
                            dcHeightRatio = (decimal)ClientRectangle.Height / SourceOriginalSize.Height;
                            break;
                        case RotateFlipType.Rotate90FlipNone:
                        case RotateFlipType.Rotate270FlipNone:
                        case RotateFlipType.Rotate90FlipX:
                        case RotateFlipType.Rotate270FlipX:
                            dcWidthRatio = (decimal)ClientRectangle.Height / SourceOriginalSize.Width;
                            dcHeightRatio = (decimal)ClientRectangle.Width / SourceOriginalSize.Height;
                            break;
                    }
                    newValue = new RectangleF((float)((decimal)newValue.X * dcWidthRatio), (float)((decimal)newValue.Y * dcHeightRatio),
                                              (float)((decimal)newValue.Width * dcWidthRatio), (float)((decimal)newValue.Height * dcHeightRatio));
                    // Rotation runs after scaling, on a rectangle already sized for the client.
                    // For 90 and 270 degree turns, width and height swap.
                    switch (RotateFlip) {
                        // Example on a 540x960 client: the scaled (50,100,200,150) becomes
                        // (540-(100+150)=290, 50, 150, 200), which the getter's matching case
                        // turns back into (50,100,200,150).
                        case RotateFlipType.Rotate90FlipNone:
                            //Rotate 90 degree in clockwise.
                            newValue = new RectangleF(rcClient.Width - newValue.Bottom,
                                                      newValue.Left,
                                                      newValue.Height, newValue.Width);
                            break;
                        case RotateFlipType.Rotate180FlipNone:
                            //Rotate 180 degree in clockwise.
                            newValue = new RectangleF(new PointF(rcClient.Width - newValue.Right,
                                                          rcClient.Height - newValue.Bottom), newValue.Size);
                            break;
                        case RotateFlipType.Rotate270FlipNone:
                            //Rotate 270 degree in clockwise.
                            newValue = new RectangleF(newValue.Top,
                                                      rcClient.Height - newValue.Right,
                                                      newValue.Height, newValue.Width);
                            break;
                        case RotateFlipType.RotateNoneFlipX:
                            //Horizontal mirror.
                            newValue = new RectangleF(new PointF(rcClient.Width - newValue.Right, newValue.Top), newValue.Size);
                            break;
                        case RotateFlipType.Rotate90FlipX:
                            //Rotate 90 degree in counterclockwise.
                            newValue = new RectangleF(rcClient.Width - newValue.Bottom,
                                                      rcClient.Height - newValue.Right,
                                                      newValue.Height, newValue.Width);
                            break;
                        case RotateFlipType.Rotate180FlipX:
                            //Vertical mirror.
                            newValue = new RectangleF(new PointF(newValue.Left, rcClient.Height - newValue.Bottom), newValue.Size);
                            break;
                        case RotateFlipType.Rotate270FlipX:
                            //Rotate 270 degree in counterclockwise.
                            newValue = new RectangleF(newValue.Top,
                                                      newValue.Left,
                                                      newValue.Height, newValue.Width);
                            break;
                    }
                }

                //如果这个值不相等过去的值，则会更新矩形，并触发属性改变事件。
                if (_targetRectangle != newValue) {
                    // The old value is read through the getter before the field changes, so both
                    // event arguments are in source coordinates. The new argument is read back
                    // after clamping and rounding, so it can differ from the value passed in. A
                    // request that lands on the same client rectangle raises nothing.
                    var oldValue = TargetRectangle;
                    _targetRectangle = newValue;
                    // The window is repainted first, then PropertyChanged and
                    // TargetRectangleChanged are raised, in that order.
                    RePaint();
                    OnPropertyChanged(() => TargetRectangle);
                    // Copying the event to a local before the null test means a handler removed on
                    // another thread between the test and the call cannot lead to a call on null.
                    var target = TargetRectangleChanged;
                    if (target != null) {
                        target(this, new TargetRectangleChangedEventArgs(oldValue, TargetRectangle));
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets up the rotate flip.
        /// </summary>
        /// <value></value>
        public RotateFlipType RotateFlip {
            get {
                return _rotateFlip;
            }
            // A change of orientation keeps the selected source area. The area is read in source
            // coordinates under the old orientation, and OriginalSize becomes the source size, or
            // its swap for 90 and 270 degree turns. The same area is then written back, so the
            // client rectangle is rebuilt for the new orientation.
            set {
                // This must be read before _rotateFlip changes, because the getter undoes whatever
                // rotation is current.
                var oldValue = TargetRectangle;

                _rotateFlip = value;
                // BeginRePaint and EndRePaint bracket the updates, and the finally block makes
                // EndRePaint run even if one of the updates throws.
                BeginRePaint();
                try {
                    switch (value) {
                        case RotateFlipType.RotateNoneFlipNone:
                        case RotateFlipType.Rotate180FlipNone:
                        case RotateFlipType.RotateNoneFlipX:
                        case RotateFlipType.Rotate180FlipX:
                            // Example: a 1920x1080 source gives OriginalSize 1920x1080 here and
                            // 1080x1920 in the next group.
                            OriginalSize = new Size(SourceOriginalSize.Width, SourceOriginalSize.Height);
                            break;
                        case RotateFlipType.Rotate90FlipNone:
                        case RotateFlipType.Rotate270FlipNone:
                        case RotateFlipType.Rotate90FlipX:
                        case RotateFlipType.Rotate270FlipX:
                            OriginalSize = new Size(SourceOriginalSize.Height, SourceOriginalSize.Width);
                            break;
                    }
                    // Written back through the setter, so clamping, scaling, the new rotation and
                    // the change events all apply.
                    TargetRectangle = oldValue;
                }
                finally {
                    EndRePaint();
                }
            }
        }
        /// <summary>
        /// Initial target rectangle.
        /// </summary>
        private RectangleF _initialTargetRectangle;

        /// <summary>
        /// Target rectangle real.
        /// </summary>
        private RectangleF _targetRectangleReal;
        /// <summary>
        /// Target rectangle.
        /// </summary>
        [CLSCompliant(false)]
        protected RectangleF _targetRectangle;
        /// <summary>
        /// Gets or sets flag to indicates that the window is whether transparent, and to allow the mouse message directly pass through.
        /// </summary>
        public bool Transparent { get; set; }
        /// <summary>
        /// Gets or sets Thickness of the edge,expands around the target rectangle.
        /// </summary>
        public Padding EdgeThickness { get; set; }
        /// <summary>
        /// Gets or sets the minimum size of the target rectangle.
        /// </summary>
        /// <value><see cref="Size"/></value>
        public Size MinSize { get; set; }
        /// <summary>
        /// Gets or sets the target rectangle has changed.
        /// </summary>
        /// <value>The target rectangle changed.</value>
        public event EventHandler<TargetRectangleChangedEventArgs> TargetRectangleChanged;
        /// <summary>
        /// Get required creation parameters when the control handle is created.
        /// </summary>
        protected override CreateParams CreateParams {
            get {
                var cp = base.CreateParams;
                // Clears WS_EX_NOACTIVATE from the base style. WS_EX_TRANSPARENT is set only while
                // the window is disabled, so a disabled mask also lets the mouse through at the
                // window-style level.
                cp.ExStyle &= ~0x08000000;//WS_EX_NOACTIVATE
                if (Enabled) {
                    cp.ExStyle &= ~(int)NativeMethods.ExStyle.WS_EX_TRANSPARENT;
                }
                else {
                    cp.ExStyle |= (int)NativeMethods.ExStyle.WS_EX_TRANSPARENT;
                }
                return cp;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WFormCaptureMask"/> class.
        /// </summary>
        /// <param name="parentControl">Parent control.</param>
        public WFormCaptureMask(Control parentControl) : base(parentControl) {
            Transparent = true;//Allows to handle mouse message by parent window.
            // MinSize is the smallest width and height a resize drag can leave. EdgeThickness is
            // the band, on each side of every edge, that counts as grabbing that edge.
            MinSize = new Size(9, 9);
            EdgeThickness = new Padding(6);
            CornerRadiusFactor = 1;
            CornerRadius = ArcRadius.Empty;
            CornerRadiusAdjust = ArcRadius.Empty;
            Thickness = 0;
            Font = GlobalFonts.Font12;
            // Color.FromArgb takes alpha first, so the dim colour is black at alpha 0xDD;
            // ForeColor draws the outline and handles.
            BackColor = Color.FromArgb(0xDD, 0x00, 0x00, 0x00);
            ForeColor = Color.FromArgb(0x66, 0xCC, 0xFF);
            // Init bounds
            var lpRect = new NativeMethods.RECT();
            // GetWindowRect fills the parent's window rectangle in screen coordinates, so the mask
            // starts out covering the parent exactly.
            NativeMethods.GetWindowRect(ParentControl.Handle, ref lpRect);
            Bounds = lpRect;
            //MouseMove Event.
            base.MouseMove += (sender, args) => {
                // On every move, the handler either drags the part that MouseDown recorded, or
                // sets the cursor that MouseDown would use for the current point.
                var mask = sender as WFormCaptureMask;
                if (mask == null) {
                    return;
                }
                // A disabled mask shows the default cursor and never drags.
                if (!mask.Enabled) {
                    mask.ResetCursor();
                    return;
                }
                // Working copy of the client rectangle. During a drag, the sides not being moved
                // are taken from here.
                var rc = mask._targetRectangle;
                //Is Moving.
                if (mask.HtMouseDown != NativeMethods.HitTests.HTNOWHERE) {
                    // The new position is the rectangle recorded at the press, moved by the total
                    // mouse offset since then. Example: pressed at (250,175) on (50,100,200,150)
                    // and now at (270,180), ptMouse is (70,105) and ptMouseEnd is (270,255).
                    var ptOriginalBounds = mask._ptOriginalBounds;
                    var ptMouse = ptOriginalBounds.Location + (Size)args.Location - (Size)mask._ptMouseDown;
                    var ptMouseEnd = ptMouse + ptOriginalBounds.Size;

                    var ptLeft = rc.Left;
                    var ptTop = rc.Top;
                    var ptRight = rc.Right;
                    var ptBottom = rc.Bottom;

                    //Limited the mouse point in the parent window.
                    RectangleF rcWindow = mask.ClientRectangle;

                    // Each case moves only the grabbed sides, clamped between the window edge and
                    // the opposite side less MinSize. Hit tests without a case leave all four
                    // sides where they are.
                    switch (mask.HtMouseDown) {
                        // The move keeps the current size and stays inside the window. Example in
                        // a 960-wide window with width 200: ptMouse.X 800 gives Left max(0,
                        // min(800, 760)) = 760.
                        case NativeMethods.HitTests.HTCLIENT: {
                                ptLeft = Math.Max(rcWindow.Left, Math.Min(ptMouse.X, rcWindow.Right - rc.Width));
                                ptTop = Math.Max(rcWindow.Top, Math.Min(ptMouse.Y, rcWindow.Bottom - rc.Height));
                                ptRight = ptLeft + rc.Width;
                                ptBottom = ptTop + rc.Height;
                                break;
                            }
                        case NativeMethods.HitTests.HTLEFT: {
                                ptLeft = Math.Max(rcWindow.Left, Math.Min(ptMouse.X, rc.Right - mask.MinSize.Width));
                                break;
                            }
                        case NativeMethods.HitTests.HTRIGHT: {
                                // Continuing the example above: Right = max(50+9, min(270, 960)) =
                                // 270, so the width grows from 200 to 220.
                                ptRight = Math.Max(rc.Left + mask.MinSize.Width, Math.Min(ptMouseEnd.X, rcWindow.Right));
                                break;
                            }
                        case NativeMethods.HitTests.HTTOP: {
                                ptTop = Math.Max(rcWindow.Top, Math.Min(ptMouse.Y, rc.Bottom - mask.MinSize.Height));
                                break;
                            }
                        case NativeMethods.HitTests.HTTOPLEFT: {
                                ptLeft = Math.Max(rcWindow.Left, Math.Min(ptMouse.X, rc.Right - mask.MinSize.Width));
                                ptTop = Math.Max(rcWindow.Top, Math.Min(ptMouse.Y, rc.Bottom - mask.MinSize.Height));
                                break;
                            }
                        case NativeMethods.HitTests.HTTOPRIGHT: {
                                ptTop = Math.Max(rcWindow.Top, Math.Min(ptMouse.Y, rc.Bottom - mask.MinSize.Height));
                                ptRight = Math.Max(rc.Left + mask.MinSize.Width, Math.Min(ptMouseEnd.X, rcWindow.Right));
                                break;
                            }
                        case NativeMethods.HitTests.HTBOTTOM: {
                                ptBottom = Math.Max(rc.Top + mask.MinSize.Height, Math.Min(ptMouseEnd.Y, rcWindow.Bottom));
                                break;
                            }
                        case NativeMethods.HitTests.HTBOTTOMLEFT: {
                                ptLeft = Math.Max(rcWindow.Left, Math.Min(ptMouse.X, rc.Right - mask.MinSize.Width));
                                ptBottom = Math.Max(rc.Top + mask.MinSize.Height, Math.Min(ptMouseEnd.Y, rcWindow.Bottom));
                                break;
                            }
                        case NativeMethods.HitTests.HTBOTTOMRIGHT: {
                                ptRight = Math.Max(rc.Left + mask.MinSize.Width, Math.Min(ptMouseEnd.X, rcWindow.Right));
                                ptBottom = Math.Max(rc.Top + mask.MinSize.Height, Math.Min(ptMouseEnd.Y, rcWindow.Bottom));
                                break;
                            }
                    }
                    var newValue = RectangleF.FromLTRB(ptLeft, ptTop,
                                                      ptRight, ptBottom);
                    // The new client rectangle is turned into source coordinates by briefly
                    // storing it and reading the getter. The old value is then restored, so the
                    // setter sees a real change, clamps and rounds, and raises its events with the
                    // correct old value.
                    var oldValue = rc;
                    mask._targetRectangle = newValue;
                    var tragetRc = mask.TargetRectangle;
                    mask._targetRectangle = oldValue;
                    mask.TargetRectangle = tragetRc;
                    return;
                }

                // Each edge owns a band from EdgeThickness inside it to EdgeThickness outside it.
                // Right is tested before left and bottom before top, so on a rectangle narrower
                // than two bands the right or bottom side wins. These tests mirror the MouseDown
                // handler, which maps the same zones to hit-test values.
                var pt = args.Location;

                //Display resize cursor.
                if (pt.X >= rc.Right + mask.EdgeThickness.Right) {
                    mask.ResetCursor();
                    return;
                }
                // Example with thickness 6 and rc (50,100,200,150): x from 244 up to 256 is the
                // right band, and within it y from 244 up to 256 is the bottom-right corner.
                if (pt.X >= rc.Right - mask.EdgeThickness.Right) {
                    if (pt.Y >= rc.Bottom + mask.EdgeThickness.Bottom) {
                        mask.ResetCursor();
                        return;
                    }
                    if (pt.Y >= rc.Bottom - mask.EdgeThickness.Bottom) {
                        mask.Cursor = Cursors.SizeNWSE;
                        return;
                    }
                    if (pt.Y < rc.Top - mask.EdgeThickness.Top) {
                        mask.ResetCursor();
                        return;
                    }
                    if (pt.Y < rc.Top + mask.EdgeThickness.Top) {
                        mask.Cursor = Cursors.SizeNESW;
                        return;
                    }
                    mask.Cursor = Cursors.SizeWE;
                    return;
                }
                if (pt.X < rc.Left - mask.EdgeThickness.Left) {
                    mask.ResetCursor();
                    return;
                }
                if (pt.X < rc.Left + mask.EdgeThickness.Left) {
                    if (pt.Y >= rc.Bottom + mask.EdgeThickness.Bottom) {
                        mask.ResetCursor();
                        return;
                    }
                    if (pt.Y >= rc.Bottom - mask.EdgeThickness.Bottom) {
                        mask.Cursor = Cursors.SizeNESW;
                        return;
                    }
                    if (pt.Y < rc.Top - mask.EdgeThickness.Top) {
                        mask.ResetCursor();
                        return;
                    }
                    if (pt.Y < rc.Top + mask.EdgeThickness.Top) {
                        mask.Cursor = Cursors.SizeNWSE;
                        return;
                    }
                    mask.Cursor = Cursors.SizeWE;
                    return;
                }
                if (pt.Y >= rc.Bottom + mask.EdgeThickness.Bottom) {
                    mask.ResetCursor();
                    return;
                }
                if (pt.Y >= rc.Bottom - mask.EdgeThickness.Bottom) {
                    mask.Cursor = Cursors.SizeNS;
                    return;
                }
                if (pt.Y < rc.Top - mask.EdgeThickness.Top) {
                    mask.ResetCursor();
                    return;
                }
                if (pt.Y < rc.Top + mask.EdgeThickness.Top) {
                    mask.Cursor = Cursors.SizeNS;
                    return;
                }
                // Inside all bands, the whole rectangle can be moved.
                mask.Cursor = Cursors.SizeAll;
            };
            // MouseDown Event.
            base.MouseDown += (sender, args) => {
                // Only the left button starts a drag; other buttons leave the current state alone.
                if (args.Button != MouseButtons.Left) {
                    return;
                }
                var arg = sender as WFormCaptureMask;
                if (arg == null) {
                    return;
                }
                // Clearing the hit test here stops any drag in progress on a disabled mask.
                if (!arg.Enabled) {
                    arg.HtMouseDown = NativeMethods.HitTests.HTNOWHERE;
                    return;
                }

                var pt = args.Location;
                // The rectangle and point at press time stay the fixed base for every MouseMove of
                // this drag.
                var rc = arg._targetRectangle;
                arg._ptOriginalBounds = rc;
                arg._ptMouseDown = pt;

                // Starting from HTNOWHERE means a press outside the rectangle and its bands starts
                // no drag.
                arg.HtMouseDown = NativeMethods.HitTests.HTNOWHERE;
                if (pt.X >= rc.Right + arg.EdgeThickness.Right) {
                    return;
                }
                if (pt.X >= rc.Right - arg.EdgeThickness.Right) {
                    if (pt.Y >= rc.Bottom + arg.EdgeThickness.Bottom) {
                        return;
                    }
                    if (pt.Y >= rc.Bottom - arg.EdgeThickness.Bottom) {
                        arg.HtMouseDown = NativeMethods.HitTests.HTBOTTOMRIGHT;
                        return;
                    }
                    if (pt.Y < rc.Top - arg.EdgeThickness.Top) {
                        return;
                    }
                    if (pt.Y < rc.Top + arg.EdgeThickness.Top) {
                        arg.HtMouseDown = NativeMethods.HitTests.HTTOPRIGHT;
                        return;
                    }
                    arg.HtMouseDown = NativeMethods.HitTests.HTRIGHT;
                    return;
                }
                if (pt.X < rc.Left - arg.EdgeThickness.Left) {
                    return;
                }
                if (pt.X < rc.Left + arg.EdgeThickness.Left) {
                    if (pt.Y >= rc.Bottom + arg.EdgeThickness.Bottom) {
                        return;
                    }
                    if (pt.Y >= rc.Bottom - arg.EdgeThickness.Bottom) {
                        arg.HtMouseDown = NativeMethods.HitTests.HTBOTTOMLEFT;
                        return;
                    }
                    if (pt.Y < rc.Top - arg.EdgeThickness.Top) {
                        return;
                    }
                    if (pt.Y < rc.Top + arg.EdgeThickness.Top) {
                        arg.HtMouseDown = NativeMethods.HitTests.HTTOPLEFT;
                        return;
                    }
                    arg.HtMouseDown = NativeMethods.HitTests.HTLEFT;
                    return;
                }
                if (pt.Y >= rc.Bottom + arg.EdgeThickness.Bottom) {
                    return;
                }
                if (pt.Y >= rc.Bottom - arg.EdgeThickness.Bottom) {
                    arg.HtMouseDown = NativeMethods.HitTests.HTBOTTOM;
                    return;
                }
                if (pt.Y < rc.Top - arg.EdgeThickness.Top) {
                    return;
                }
                if (pt.Y < rc.Top + arg.EdgeThickness.Top) {
                    arg.HtMouseDown = NativeMethods.HitTests.HTTOP;
                    return;
                }
                // Inside all bands, the press grabs the whole rectangle for moving.
                arg.HtMouseDown = NativeMethods.HitTests.HTCLIENT;
            };
            //MouseUp Event.
            base.MouseUp += (sender, args) => {
                // Only the left release ends a drag, matching MouseDown, which starts drags only
                // with the left button.
                if (args.Button != MouseButtons.Left) {
                    return;
                }
                var mask = sender as WFormCaptureMask;
                if (mask == null) {
                    return;
                }
                // With HTNOWHERE, MouseMove goes back to cursor feedback.
                mask.HtMouseDown = NativeMethods.HitTests.HTNOWHERE;
            };

            //Init handle, to call reset rectangle method.
            EventHandler eventHandler = (sender, args) => {
                // With nothing stored yet, the rectangle is reset to its default. Otherwise the
                // last requested source rectangle is applied again, so the client copy is rescaled
                // to the current client size.
                if (_targetRectangle.IsEmpty) {
                    ResetTargetRectangle();
                }
                else {
                    TargetRectangle = _targetRectangleReal;
                }
            };
            // Runs once when the window is shown and again on every size change.
            Shown += eventHandler;
            SizeChanged += eventHandler;

        }
        /// <summary>
        /// Rewrite WndProc method.
        /// </summary>
        /// <param name="m">Windows Message</param>
        protected override void WndProc(ref Message m) {

            // Base handling runs first, then its hit-test result is replaced.
            base.WndProc(ref m);

            // WM_NCHITTEST packs the screen position into LParam. The Point(int) constructor takes
            // x from the low 16 bits and y from the high 16 bits, and PointToClient converts it to
            // client coordinates.
            if (m.Msg == (int)WM.NcHittest) {
                // The client rectangle grown by EdgeThickness on each side: the same area in which
                // the mouse handlers react.
                var rcOuter = RectangleF.FromLTRB(_targetRectangle.Left - EdgeThickness.Left,
                                                  _targetRectangle.Top - EdgeThickness.Top,
                                                  _targetRectangle.Right + EdgeThickness.Right,
                                                  _targetRectangle.Bottom + EdgeThickness.Bottom);
                // The result is -1 (HTTRANSPARENT) when the mask is disabled, or when it is
                // Transparent and the point is outside that area. Otherwise it is 1 (HTCLIENT), so
                // this window gets the mouse messages for the selection and its bands.
                if ((Transparent && !rcOuter.Contains(PointToClient(new Point(unchecked((int)m.LParam.ToInt64()))))) || !Enabled) {
                    m.Result = (IntPtr)(-1);//If not in the rectangular edge, and window is Transparent, allows to handle mouse message by parent window.
                }
                else {
                    m.Result = (IntPtr)1;//Also can handle this message.
                }
            }
        }
        /// <summary>
        /// Reset the target rectangle to the initial target rectangle or client rectangle.
        /// </summary>
        public void ResetTargetRectangle() {
            // Picks the rectangle to return to and applies it through the TargetRectangle setter.
            // That is InitialTargetRectangle once assigned, else the full source area, else the
            // client rectangle when no source size is known.
            RectangleF rc;
            if (_isSetInitialTargetRectangle) {
                rc = InitialTargetRectangle;
            }
            else {
                // Example: with no initial rectangle and a 1920x1080 source, the selection becomes
                // (0,0,1920,1080).
                rc = SourceOriginalSize.Width != 0 && SourceOriginalSize.Height != 0 ? new RectangleF(PointF.Empty, SourceOriginalSize) : ClientRectangle;
            }
            TargetRectangle = rc;
        }
        /// <summary>
        /// <see cref="PerformPaint"/>
        /// </summary>
        /// <param name="g">G.</param>
        /// <param name="rcOuter">Rc outer.</param>
        /// <param name="rcInner">Rc inner.</param>
        /// <param name="scaleX">Scale x.</param>
        /// <param name="scaleY">Scale y.</param>
        protected override void PerformPaint(Graphics g, RectangleF rcOuter, RectangleF rcInner, float scaleX = 1, float scaleY = 1) {
            // Paints a dimmed area with the selection cut out. When the mask is enabled and a
            // selection exists, it adds a dashed outline and eight square handles.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The surface is first cleared to Transparent at alpha 1 before the dim area is
            // filled.
            g.Clear(Color.FromArgb(1, Color.Transparent));
            using (var brush = new SolidBrush(BackColor))
            using (var region = new Region(rcInner)) {
                // Excluding the client rectangle from rcInner leaves the selection undimmed.
                region.Exclude(_targetRectangle);
                g.FillRegion(brush, region);
            }

            // A disabled mask or an empty selection gets only the dim fill.
            if (!Enabled || _targetRectangle.IsEmpty) {
                return;
            }

            // Width and height are cut by one, because DrawRectangle's outline reaches one pixel
            // past the given width and height. This keeps the outline on the selection's last row
            // and column.
            var rc = new RectangleF(_targetRectangle.Location, new SizeF(_targetRectangle.Width - 1, _targetRectangle.Height - 1));

            // The dash pattern is 5 on and 2 off, in units of pen width.
            using (var pen = new Pen(ForeColor) {
                DashPattern = new float[] { 5f, 2f },
                DashCap = DashCap.Flat
            }) {
                g.DrawRectangle(pen, Rectangle.Round(rc));
            }

            using (var brush = new SolidBrush(ForeColor)) {
                // Half the side of each handle square. It is 2 when either side is under 13, 3
                // when scaleX is 1 or less, and otherwise 2×scaleX below 26 or 3×scaleX beyond.
                // Example: a 199x149 rc with scaleX 1.5 gives 4.5, so 9-unit squares centred on
                // the corners and midpoints.
                var offset = rc.Width < 13 || rc.Height < 13 ? 2F : scaleX <= 1 ? 3F : rc.Width < 26 || rc.Height < 26 ? 2F * scaleX : 3F * scaleX;
                g.FillRectangles(brush, new[] {
                    //Four corner rectangles.
                    RectangleF.FromLTRB(rc.Left - offset, rc.Top - offset, rc.Left + offset, rc.Top + offset),
                    RectangleF.FromLTRB(rc.Left - offset, rc.Bottom - offset, rc.Left + offset, rc.Bottom + offset),
                    RectangleF.FromLTRB(rc.Right - offset, rc.Top - offset, rc.Right + offset, rc.Top + offset),
                    RectangleF.FromLTRB(rc.Right - offset, rc.Bottom - offset, rc.Right + offset, rc.Bottom + offset),
                    //Four edge rectangles.
                    RectangleF.FromLTRB(rc.Left + rc.Width / 2 - offset, rc.Top - offset, rc.Left + rc.Width / 2 + offset, rc.Top + offset),
                    RectangleF.FromLTRB(rc.Left + rc.Width / 2 - offset, rc.Bottom - offset, rc.Left + rc.Width / 2 + offset, rc.Bottom + offset),
                    RectangleF.FromLTRB(rc.Left - offset, rc.Top + rc.Height / 2 - offset, rc.Left + offset, rc.Top + rc.Height / 2 + offset),
                    RectangleF.FromLTRB(rc.Right - offset, rc.Top + rc.Height / 2 - offset, rc.Right + offset, rc.Top + rc.Height / 2 + offset),
                });
            }
        }
        /// <summary>
        /// Processes a dialog key. This method is called during message pre-processing to handle dialog characters, such as TAB, RETURN, ESCAPE, and arrow keys. This method is called only if the current control is hosted in a Windows Forms dialog box.
        /// </summary>
        /// <param name="keyData">One of the <see cref="T:System.Windows.Forms.Keys"/> values that represents the key to process.</param>
        /// <returns>
        /// true if the specified key was processed by the control; otherwise, false.
        /// </returns>
        protected override bool ProcessDialogKey(Keys keyData) {
            // Keys are handed to an owner of type WFormBase, if there is one. True is returned in
            // every case, so the base dialog-key handling, such as moving focus with Tab or the
            // arrow keys, never runs for this window.
            if (Owner is WFormBase) {
                (Owner as WFormBase).PostProcessDialogKey(keyData);
            }
            return true;
        }
    }
}
