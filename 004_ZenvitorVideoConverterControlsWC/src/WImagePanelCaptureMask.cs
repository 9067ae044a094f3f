/*
 * Shows an adjustable capture rectangle over the panel: everything outside TargetRectangle is
 * shaded with SurroundColor, and the rectangle gets a dashed border and eight grip squares.
 * MouseDown works out which edge, corner or interior band of the rectangle was pressed and stores
 * it with the press point and the starting bounds. MouseMove then either reshapes TargetRectangle
 * from those three values, clamped to the client area and MinSize, or picks a matching cursor
 * while no drag is active. MouseUp ends the drag, and SizeChanged pulls the rectangle back inside
 * the client area. With Transparent set, hit-testing lets clicks outside the grab zone pass
 * through.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq.Expressions;
using System.Windows.Forms;

using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;

#endregion

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImagePanelCaptureMask : WImagePanel
    {
        /// <summary>
        /// Raised from the TargetRectangle setter after Invalidate and OnPropertyChanged, and only
        /// when the value really changes; the args carry the previous and the new rectangle.
        /// </summary>
        public event EventHandler<TargetRectangleChangedEventArgs> TargetRectangleChanged;

        /// <summary>
        /// Grab region chosen on the last left press; MouseUp sets it back to Invalid, and
        /// MouseMove treats any other value as a drag in progress.
        /// </summary>
        private NativeMethods.HitTests _htMouseDown;
        private Point _ptMouseDown;
        /// <summary>
        /// TargetRectangle as it was at the press; drag offsets are added to this snapshot rather
        /// than to the current rectangle, so small moves do not add up across MouseMove events.
        /// </summary>
        private Rectangle _ptOriginalBounds;
        private Rectangle _targetRectangle;

        public Rectangle TargetRectangle
        {
            get { return _targetRectangle; }
            set
            {
                // Setting an equal rectangle does nothing: no repaint, no property notification
                // and no event.
                if (_targetRectangle != value)
                {
                    var old = _targetRectangle;
                    _targetRectangle = value;
                    Invalidate();
                    OnPropertyChanged(() => TargetRectangle);
                    if (TargetRectangleChanged != null)
                        TargetRectangleChanged(this, new TargetRectangleChangedEventArgs(old, value));
                }
            }
        }
        
        /// <summary>
        /// Read only in WndProc: when true, hits outside the rectangle plus its EdgeThickness band
        /// are sent on to whatever lies beneath.
        /// </summary>
        public bool Transparent { get; set; }
        public Color SurroundColor { get; set; }
        /// <summary>
        /// Half-width of each grab band; a band spans the edge line plus or minus this value, so
        /// with 5 a right edge at 100 covers X from 95 up to 104.
        /// </summary>
        public Padding EdgeThickness { get; set; }
        /// <summary>
        /// Smallest width and height that edge and corner drags may leave; it is not checked when
        /// TargetRectangle is set directly.
        /// </summary>
        public Size MinSize { get; set; }

        public WImagePanelCaptureMask()
        {
            DoubleBuffered = false;
            // Opaque skips the background erase, so each paint draws only the shading, border and
            // grips; ResizeRedraw repaints the control on every resize.
            SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, false);
            
            MinSize = new Size(9, 9);
            EdgeThickness = new Padding(5);

            // Alpha 80 of 255 leaves the content under the shading partly visible.
            SurroundColor = Color.FromArgb(80, Color.Gray);

            MouseMove += (sender, args) =>
            {
                var mask = sender as WImagePanelCaptureMask;
                if (mask != null)
                {
                    if (mask._htMouseDown != NativeMethods.HitTests.Invalid)
                    {
                        var oldRect = mask._ptOriginalBounds;
                        // Shifts the snapshot by the mouse movement since the press: with a
                        // snapshot at (10,10) of size 50x40, a press at (60,30) and the mouse now
                        // at (80,35), currPoint is (30,15) and last is (80,55).
                        var currPoint = oldRect.Location + (Size) args.Location - (Size) mask._ptMouseDown;
                        var last = currPoint + oldRect.Size;

                        // Sides that the chosen case does not touch keep their current values, so
                        // an edge drag changes only one coordinate.
                        int left = mask.TargetRectangle.Left;
                        int top = mask.TargetRectangle.Top;
                        int right = mask.TargetRectangle.Right;
                        int bottom = mask.TargetRectangle.Bottom;

                        switch (mask._htMouseDown)
                        {
                            // Moves the whole rectangle without resizing it; with a 200x100 client
                            // and a 50x40 rectangle, currPoint.X 180 is clamped to 200-50 = 150.
                            case NativeMethods.HitTests.Caption:
                                left = Math.Max(mask.ClientRectangle.Left, Math.Min(currPoint.X, mask.ClientRectangle.Right - mask.TargetRectangle.Width));
                                top = Math.Max(mask.ClientRectangle.Top, Math.Min(currPoint.Y, mask.ClientRectangle.Bottom - mask.TargetRectangle.Height));
                                right = left + mask.TargetRectangle.Width;
                                bottom = top + mask.TargetRectangle.Height;
                                break;

                            // Each edge follows the mouse but is held inside the client area and
                            // at least MinSize away from the opposite edge; for example a right
                            // edge dragged to 80 in a 70-wide client stops at 70.
                            case NativeMethods.HitTests.Left:
                                left = Math.Max(mask.ClientRectangle.Left, Math.Min(currPoint.X, mask.TargetRectangle.Right - MinSize.Width));
                                break;

                            case NativeMethods.HitTests.Right:
                                right = Math.Max(mask.TargetRectangle.Left + MinSize.Width, Math.Min(last.X, mask.ClientRectangle.Right));
                                break;

                            case NativeMethods.HitTests.Top:
                                top = Math.Max(mask.ClientRectangle.Top, Math.Min(currPoint.Y, mask.TargetRectangle.Bottom - MinSize.Height));
                                break;

                            case NativeMethods.HitTests.Bottom:
                                bottom = Math.Max(mask.TargetRectangle.Top + MinSize.Height, Math.Min(last.Y, mask.ClientRectangle.Bottom));
                                break;

                            // Corner cases apply the same clamps as the two edges they join.
                            case NativeMethods.HitTests.TopLeft:
                                top = Math.Max(mask.ClientRectangle.Top, Math.Min(currPoint.Y, mask.TargetRectangle.Bottom - MinSize.Height));
                                left = Math.Max(mask.ClientRectangle.Left, Math.Min(currPoint.X, mask.TargetRectangle.Right - MinSize.Width));
                                break;

                            case NativeMethods.HitTests.TopRight:
                                top = Math.Max(mask.ClientRectangle.Top, Math.Min(currPoint.Y, mask.TargetRectangle.Bottom - MinSize.Height));
                                right = Math.Max(mask.TargetRectangle.Left + MinSize.Width, Math.Min(last.X, mask.ClientRectangle.Right));
                                break;

                            case NativeMethods.HitTests.BottomLeft:
                                bottom = Math.Max(mask.TargetRectangle.Top + MinSize.Height, Math.Min(last.Y, mask.ClientRectangle.Bottom));
                                left = Math.Max(mask.ClientRectangle.Left, Math.Min(currPoint.X, mask.TargetRectangle.Right - MinSize.Width));
                                break;

                            case NativeMethods.HitTests.BottomRight:
                                bottom = Math.Max(mask.TargetRectangle.Top + MinSize.Height, Math.Min(last.Y, mask.ClientRectangle.Bottom));
                                right = Math.Max(mask.TargetRectangle.Left + MinSize.Width, Math.Min(last.X, mask.ClientRectangle.Right));
                                break;
                        }

                        // Assigning through the property repaints and raises the change
                        // notifications on every mouse move during a drag.
                        mask.TargetRectangle = Rectangle.FromLTRB(left, top, right, bottom);
                    }
                    else
                    {
                        // With no drag active, only the cursor is updated; the right band is
                        // tested before the left band, so when the rectangle is narrow enough for
                        // the two to overlap, the right-side cursors are used.
                        var pt = args.Location;

                        if(pt.X >= mask.TargetRectangle.Right + mask.EdgeThickness.Right)
                            mask.ResetCursor();
                        else if(pt.X >= mask.TargetRectangle.Right - mask.EdgeThickness.Right)
                        {
                            if(pt.Y >= mask.TargetRectangle.Bottom + mask.EdgeThickness.Bottom)
                                mask.ResetCursor();
                            else if(pt.Y >= mask.TargetRectangle.Bottom - mask.EdgeThickness.Bottom)
                                mask.Cursor = Cursors.SizeNWSE;
                            else if(pt.Y < mask.TargetRectangle.Top - mask.EdgeThickness.Top)
                                mask.ResetCursor();
                            else if(pt.Y < mask.TargetRectangle.Top + mask.EdgeThickness.Top)
                                mask.Cursor = Cursors.SizeNESW;
                            else 
                                mask.Cursor = Cursors.SizeWE;
                        }
                        else if(pt.X < mask.TargetRectangle.Left - mask.EdgeThickness.Left)
                            mask.ResetCursor();
                        else if(pt.X < mask.TargetRectangle.Left + mask.EdgeThickness.Left)
                        {
                            if(pt.Y >= mask.TargetRectangle.Bottom + mask.EdgeThickness.Bottom)
                                mask.ResetCursor();
                            else if(pt.Y >= mask.TargetRectangle.Bottom - mask.EdgeThickness.Bottom)
                                mask.Cursor = Cursors.SizeNESW;
                            else if(pt.Y < mask.TargetRectangle.Top - mask.EdgeThickness.Top)
                                mask.ResetCursor();
                            else if(pt.Y < mask.TargetRectangle.Top + mask.EdgeThickness.Top)
                                mask.Cursor = Cursors.SizeNWSE;
                            else 
                                mask.Cursor = Cursors.SizeWE;
                        }
                        else
                        {
                            if(pt.Y >= mask.TargetRectangle.Bottom + mask.EdgeThickness.Bottom)
                                mask.ResetCursor();
                            else if(pt.Y >= mask.TargetRectangle.Bottom - mask.EdgeThickness.Bottom)
                                mask.Cursor = Cursors.SizeNS;
                            else if(pt.Y < mask.TargetRectangle.Top - mask.EdgeThickness.Top)
                                mask.ResetCursor();
                            else if(pt.Y < mask.TargetRectangle.Top + mask.EdgeThickness.Top)
                                mask.Cursor = Cursors.SizeNS;
                            else mask.Cursor = Cursors.SizeAll;
                        }
                    }
                }
            };

            // Only a left press starts a drag. It classifies the point through nested band tests:
            // right column first, then left column, then the middle column between them.
            MouseDown += (sender, args) =>
            {
                if (args.Button == MouseButtons.Left)
                {
                    var mask = sender as WImagePanelCaptureMask;
                    if (mask != null)
                    {
                        var pt = args.Location;
                        mask._ptOriginalBounds = mask.TargetRectangle;
                        mask._ptMouseDown = pt;
                        // Stays Invalid when the point lies outside every band, so a press outside
                        // the rectangle starts no drag.
                        mask._htMouseDown = NativeMethods.HitTests.Invalid;

                        if(pt.X < mask.TargetRectangle.Right + mask.EdgeThickness.Right)
                        {
                            if (pt.X >= mask.TargetRectangle.Right - mask.EdgeThickness.Right)
                            {
                                // Points below the bottom band or above the top band leave the hit
                                // as Invalid.
                                if (pt.Y < mask.TargetRectangle.Bottom + mask.EdgeThickness.Bottom)
                                {
                                    if (pt.Y >= mask.TargetRectangle.Bottom - mask.EdgeThickness.Bottom)
                                        mask._htMouseDown = NativeMethods.HitTests.BottomRight;
                                    else if(pt.Y >= mask.TargetRectangle.Top - mask.EdgeThickness.Top)
                                    {
                                        if(pt.Y < mask.TargetRectangle.Top + mask.EdgeThickness.Top)
                                            mask._htMouseDown = NativeMethods.HitTests.TopRight;
                                        else mask._htMouseDown = NativeMethods.HitTests.Right;
                                    }
                                }
                            }
                            else if (pt.X >= mask.TargetRectangle.Left - mask.EdgeThickness.Left)
                            {
                                if (pt.X < mask.TargetRectangle.Left + mask.EdgeThickness.Left)
                                {
                                    if (pt.Y < mask.TargetRectangle.Bottom + mask.EdgeThickness.Bottom)
                                    {
                                        if (pt.Y >= mask.TargetRectangle.Bottom - mask.EdgeThickness.Bottom)
                                            mask._htMouseDown = NativeMethods.HitTests.BottomLeft;
                                        else if(pt.Y >= mask.TargetRectangle.Top - mask.EdgeThickness.Top)
                                        {
                                            if(pt.Y < mask.TargetRectangle.Top + mask.EdgeThickness.Top)
                                                mask._htMouseDown = NativeMethods.HitTests.TopLeft;
                                            else mask._htMouseDown = NativeMethods.HitTests.Left;
                                        }
                                    }    
                                }
                                else if (pt.Y < mask.TargetRectangle.Bottom + mask.EdgeThickness.Bottom)
                                {
                                    if (pt.Y >= mask.TargetRectangle.Bottom - mask.EdgeThickness.Bottom)
                                        mask._htMouseDown = NativeMethods.HitTests.Bottom;
                                    else if(pt.Y >= mask.TargetRectangle.Top - mask.EdgeThickness.Top)
                                    {
                                        if(pt.Y < mask.TargetRectangle.Top + mask.EdgeThickness.Top)
                                            mask._htMouseDown = NativeMethods.HitTests.Top;
                                        else mask._htMouseDown = NativeMethods.HitTests.Caption;
                                    }
                                }
                            }
                        }
                    }
                }
            };

            // Ends any drag; only a left release clears it, to match MouseDown, which only a left
            // press sets.
            MouseUp += (sender, args) =>
            {
                if (args.Button == MouseButtons.Left)
                {
                    var mask = sender as WImagePanelCaptureMask;
                    if (mask != null)
                    {
                        mask._htMouseDown = NativeMethods.HitTests.Invalid;
                    }
                }
            };

            // An empty TargetRectangle takes the whole client area. Otherwise the rectangle is
            // first shrunk to fit the client size, then shifted so that its left and top, and
            // after that its right and bottom, lie inside.
            SizeChanged += (sender, args) =>
            {
                if (TargetRectangle.IsEmpty)
                {
                    TargetRectangle = ClientRectangle;
                }
                else
                {
                    var rect = TargetRectangle;

                    // Shrinking resets Left to the client's left, so the later shifts only need to
                    // move the rectangle, never resize it.
                    if (rect.Width > ClientRectangle.Width)
                        rect = new Rectangle(ClientRectangle.Left, rect.Top, ClientRectangle.Width, rect.Height);
                    if (rect.Height > ClientRectangle.Height)
                        rect = new Rectangle(rect.Left, ClientRectangle.Top, rect.Width, ClientRectangle.Height);

                    if (rect.Left < ClientRectangle.Left)
                        rect = new Rectangle(new Point(ClientRectangle.Left, rect.Top), rect.Size);
                    if (rect.Top < ClientRectangle.Top)
                        rect = new Rectangle(new Point(rect.Left, ClientRectangle.Top), rect.Size);

                    // Shifted back by the overhang: in a 100-wide client, a rectangle at Left 80
                    // with Width 40 has Right 120 and moves to Left 60.
                    if (rect.Right > ClientRectangle.Right)
                        rect = new Rectangle(new Point(rect.Left - (rect.Right - ClientRectangle.Right), rect.Top), rect.Size);
                    if (rect.Bottom > ClientRectangle.Bottom)
                        rect = new Rectangle(new Point(rect.Left, rect.Top - (rect.Bottom - ClientRectangle.Bottom)), rect.Size);

                    // Only writes when something changed, which avoids needless repaint and
                    // events.
                    if (TargetRectangle != rect)
                        TargetRectangle = rect;
                }
            };

            Paint += (sender, args) =>
            {
                var mask = sender as WImagePanelCaptureMask;
                if (mask != null)
                {
                    var g = args.Graphics;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    float originalDpiX, originalDpiY;
                    // The extension sets the graphics transform for the control and returns two
                    // scale values; only the first is used, for sizing the grips, and
                    // ResetTransform at the end undoes the transform.
                    g.ScaleTransform(mask, out originalDpiX, out originalDpiY);
                    using (var brushSurround = new SolidBrush(mask.SurroundColor))
                    using (var rgnSurround = new Region(mask.ClientRectangle))
                    {
                        // Removing the target area from the client region shades only the surround
                        // and leaves the selection itself unshaded.
                        rgnSurround.Exclude(mask.TargetRectangle);
                        g.FillRegion(brushSurround, rgnSurround);
                    }

                    // Width and height are reduced by one because DrawRectangle covers one pixel
                    // more than the given size; this keeps the border inside TargetRectangle.
                    var borderRect = new Rectangle(mask.TargetRectangle.Location, new Size(mask.TargetRectangle.Width - 1, mask.TargetRectangle.Height - 1));
                    using (var p = new Pen(Color.FromArgb(84, 170, 212)) { DashPattern = new float[] {5f, 2f}, DashCap = DashCap.Flat })
                        g.DrawRectangle(p, borderRect);

                    using (var brushTargetSizingGrips = new SolidBrush(Color.FromArgb(84, 170, 212)))
                    {
                        // Half the side of each grip square: 2 when either border dimension is
                        // under 13, else 3 when the scale value is at most 1, else 2 or 3 times
                        // that value depending on whether a dimension is under 26. For a 100x80
                        // border and 1.5, the offset is 4.5.
                        float offset = (borderRect.Width < 13 || borderRect.Height < 13) ? 2f :
                            (originalDpiX <= 1f ? 3f :
                             (borderRect.Width < 26 || borderRect.Height < 26) ? 2f * originalDpiX :
                             3f * originalDpiX);

                        // Eight squares of side twice the offset, centred on the corners and on
                        // the edge midpoints; each midpoint comes from integer division, so it can
                        // be half a pixel off.
                        g.FillRectangles(brushTargetSizingGrips, new[] 
                        {
                            //TL,BL,TR,BR
                            RectangleF.FromLTRB(borderRect.Left - offset, borderRect.Top - offset, borderRect.Left + offset, borderRect.Top + offset),    //TL
                            RectangleF.FromLTRB(borderRect.Left - offset, borderRect.Bottom - offset, borderRect.Left + offset, borderRect.Bottom + offset),    //BL
                            RectangleF.FromLTRB(borderRect.Right - offset, borderRect.Top - offset, borderRect.Right + offset, borderRect.Top + offset),    //TR
                            RectangleF.FromLTRB(borderRect.Right - offset, borderRect.Bottom - offset, borderRect.Right + offset, borderRect.Bottom + offset),    //BR
                            //Top,Bottom
                            RectangleF.FromLTRB(borderRect.Left + borderRect.Width / 2 - offset, borderRect.Top - offset, borderRect.Left + borderRect.Width / 2 + offset, borderRect.Top + offset),    //T
                            RectangleF.FromLTRB(borderRect.Left + borderRect.Width / 2 - offset, borderRect.Bottom - offset, borderRect.Left + borderRect.Width / 2 + offset, borderRect.Bottom + offset),    //B
                            //Left,Right
                            RectangleF.FromLTRB(borderRect.Left - offset, borderRect.Top + borderRect.Height / 2 - offset, borderRect.Left + offset, borderRect.Top + borderRect.Height / 2 + offset),    //L
                            RectangleF.FromLTRB(borderRect.Right - offset, borderRect.Top + borderRect.Height / 2 - offset, borderRect.Right + offset, borderRect.Top + borderRect.Height / 2 + offset)    //R
                        });
                    }

                    g.ResetTransform();
                }
            };
        }

        /// <summary>
        /// Clears the clip-children and clip-siblings window styles from the base parameters before
        /// the window is created.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.Style &= ~0x06000000;
                return cp;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Runs the default handling first so that for other messages, and for the hit-test
            // message here, the result is then overwritten.
            base.WndProc(ref m);

            // For the Win32 hit-test message, which packs the screen position of the cursor into
            // LParam, the answer is either HTTRANSPARENT (-1) or HTCLIENT (1).
            if (m.Msg == 0x84)
            {
                // The grab zone is the rectangle enlarged by EdgeThickness on each side, which
                // matches the outer limits of the bands used by the mouse handlers.
                var excludeRect = Rectangle.FromLTRB(TargetRectangle.Left - EdgeThickness.Left, TargetRectangle.Top - EdgeThickness.Top,
                    TargetRectangle.Right + EdgeThickness.Right, TargetRectangle.Bottom + EdgeThickness.Bottom);
                // Outside that zone with Transparent set, the hit goes to the window beneath; in
                // every other case it counts as a client-area hit and the mouse events reach this
                // control.
                if (Transparent && !excludeRect.Contains(PointToClient(new Point(unchecked((int)m.LParam.ToInt64())))))
                    m.Result = new IntPtr(-1);
                else
                    m.Result = new IntPtr(1);
            }
        }
    }
}
