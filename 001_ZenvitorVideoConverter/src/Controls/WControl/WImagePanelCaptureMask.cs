/*
 * Tints the panel with SurroundColor everywhere except one selection rectangle, and lets the user
 * move that rectangle or resize it by its edges and corners with the left mouse button. MouseDown
 * saves the starting rectangle, the press point and the zone that was hit. While that zone is set,
 * MouseMove applies the drag; otherwise it picks a cursor for the zone under the pointer. MouseUp
 * ends the drag, and SizeChanged keeps the selection inside the client area. Paint draws the mask,
 * a dashed border and eight handles, and WndProc can report the area outside the selection as
 * transparent to hit testing. Every change goes through TargetRectangle, which repaints and raises
 * notifications.
 */
#region using

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;

#endregion

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImagePanelCaptureMask : WImagePanel
    {
        /// <summary>
        /// 鼠标按下时的点击的位置
        /// </summary>
        private NativeMethods.HitTests _htMouseDown;

        /// <summary>
        /// Client point where the left button went down; MouseMove subtracts it from the current
        /// pointer to get the total drag offset.
        /// </summary>
        private Point _ptMouseDown;

        /// <summary>
        /// 鼠标按下时的区域矩形（捕获选择框）
        /// </summary>
        private Rectangle _ptOriginalBounds;

        /// <summary>
        /// Backing field of TargetRectangle; write it only through the property so the repaint and
        /// the change notifications happen.
        /// </summary>
        private Rectangle _targetRectangle;

        public WImagePanelCaptureMask()
        {
            // DoubleBuffered property prevent drawing outside region, don't change the value
            DoubleBuffered = false;
            // setting ControlStyles is necessary for the graphics drawing
            SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, false);

            // prepare init proporties;
            MinSize = new Size(9, 9);
            // A 5-pixel band on each side of every edge of the selection counts as that edge for
            // cursors and hit tests, so each grab zone is 10 pixels wide.
            EdgeThickness = new Padding(5);
            // Alpha 80 of 255 keeps the content under the mask partly visible.
            SurroundColor = Color.FromArgb(80, Color.Gray);

            // prepare event handlers
            MouseMove += (sender, args) =>
            {
                // The handlers read state through sender rather than the closure, and a sender of
                // another type is ignored.
                var panel = sender as WImagePanelCaptureMask;
                if (panel == null) return;

                // A zone other than HTNOWHERE means a left-button press started a drag that
                // MouseUp has not yet ended.
                if (panel._htMouseDown != NativeMethods.HitTests.HTNOWHERE)
                {
                    var ptOriginalBounds = panel._ptOriginalBounds;
                    // The proposed bounds are the rectangle saved at press time, shifted by the
                    // whole pointer travel since the press rather than since the last move, so
                    // clamping in one move does not carry into the next. Example: saved (10,10)
                    // size 50x40, press at (20,20), pointer now at (35,25) gives top-left (25,15)
                    // and bottom-right (75,55).
                    var ptBoundsTopLeft = ptOriginalBounds.Location + (Size) args.Location -
                                          (Size) panel._ptMouseDown;
                    var ptBoundsBottomRight = ptBoundsTopLeft + ptOriginalBounds.Size;

                    // Edges the zone does not name keep their current values, so dragging a side
                    // changes only that edge.
                    int left = panel.TargetRectangle.Left, top = panel.TargetRectangle.Top,
                        right = panel.TargetRectangle.Right, bottom = panel.TargetRectangle.Bottom;
                    switch (panel._htMouseDown)
                    {
                        // Moving keeps the size and clamps the top-left so the whole rectangle
                        // stays in the client area. With a 100x80 client and the 50x40 rectangle
                        // above, left is limited to 0..50 and top to 0..40, so (25,15) is kept.
                        case NativeMethods.HitTests.HTCLIENT:
                            left = Math.Max(panel.ClientRectangle.Left,
                                Math.Min(ptBoundsTopLeft.X, panel.ClientRectangle.Right - panel.TargetRectangle.Width));
                            top = Math.Max(panel.ClientRectangle.Top,
                                Math.Min(ptBoundsTopLeft.Y,
                                    panel.ClientRectangle.Bottom - panel.TargetRectangle.Height));
                            right = left + panel.TargetRectangle.Width;
                            bottom = top + panel.TargetRectangle.Height;
                            break;
                        // Each dragged edge is clamped between the client border and a point
                        // MinSize away from the opposite edge. Example: with Right at 60 and
                        // MinSize 9, left cannot go past 51.
                        case NativeMethods.HitTests.HTLEFT:
                            left = Math.Max(panel.ClientRectangle.Left,
                                Math.Min(ptBoundsTopLeft.X, panel.TargetRectangle.Right - MinSize.Width));
                            break;
                        // Right and bottom edges use the proposed bottom-right, which already
                        // includes the drag offset.
                        case NativeMethods.HitTests.HTRIGHT:
                            right = Math.Max(panel.TargetRectangle.Left + MinSize.Width,
                                Math.Min(ptBoundsBottomRight.X, panel.ClientRectangle.Right));
                            break;
                        case NativeMethods.HitTests.HTTOP:
                            top = Math.Max(panel.ClientRectangle.Top,
                                Math.Min(ptBoundsTopLeft.Y, panel.TargetRectangle.Bottom - MinSize.Height));
                            break;
                        // Corner cases combine the two matching edge rules unchanged.
                        case NativeMethods.HitTests.HTTOPLEFT:
                            left = Math.Max(panel.ClientRectangle.Left,
                                Math.Min(ptBoundsTopLeft.X, panel.TargetRectangle.Right - MinSize.Width));
                            top = Math.Max(panel.ClientRectangle.Top,
                                Math.Min(ptBoundsTopLeft.Y, panel.TargetRectangle.Bottom - MinSize.Height));
                            break;
                        case NativeMethods.HitTests.HTTOPRIGHT:
                            top = Math.Max(panel.ClientRectangle.Top,
                                Math.Min(ptBoundsTopLeft.Y, panel.TargetRectangle.Bottom - MinSize.Height));
                            right = Math.Max(panel.TargetRectangle.Left + MinSize.Width,
                                Math.Min(ptBoundsBottomRight.X, panel.ClientRectangle.Right));
                            break;
                        case NativeMethods.HitTests.HTBOTTOM:
                            bottom = Math.Max(panel.TargetRectangle.Top + MinSize.Height,
                                Math.Min(ptBoundsBottomRight.Y, panel.ClientRectangle.Bottom));
                            break;
                        case NativeMethods.HitTests.HTBOTTOMLEFT:
                            left = Math.Max(panel.ClientRectangle.Left,
                                Math.Min(ptBoundsTopLeft.X, panel.TargetRectangle.Right - MinSize.Width));
                            bottom = Math.Max(panel.TargetRectangle.Top + MinSize.Height,
                                Math.Min(ptBoundsBottomRight.Y, panel.ClientRectangle.Bottom));
                            break;
                        case NativeMethods.HitTests.HTBOTTOMRIGHT:
                            right = Math.Max(panel.TargetRectangle.Left + MinSize.Width,
                                Math.Min(ptBoundsBottomRight.X, panel.ClientRectangle.Right));
                            bottom = Math.Max(panel.TargetRectangle.Top + MinSize.Height,
                                Math.Min(ptBoundsBottomRight.Y, panel.ClientRectangle.Bottom));
                            break;
                    }
                    // The rectangle is rebuilt from the four edges, and the setter ignores a
                    // result equal to the current one.
                    panel.TargetRectangle = Rectangle.FromLTRB(left, top, right, bottom);
                }
                else
                {
                    // With no drag, the cursor follows the zone under the pointer. The tests run
                    // in the same order as in MouseDown: the right band before the left, the
                    // bottom before the top. On a selection narrower than two bands, the right and
                    // bottom edges therefore win.
                    var pt = args.Location;
                    if (pt.X >= panel.TargetRectangle.Right + panel.EdgeThickness.Right)
                    {
                        // Beyond the right band the pointer is outside the selection, so the
                        // default cursor comes back.
                        panel.ResetCursor();
                    }
                    else if (pt.X >= panel.TargetRectangle.Right - panel.EdgeThickness.Right)
                    {
                        if (pt.Y >= panel.TargetRectangle.Bottom + panel.EdgeThickness.Bottom)
                        {
                            panel.ResetCursor();
                        }
                        else if (pt.Y >= panel.TargetRectangle.Bottom - panel.EdgeThickness.Bottom)
                        {
                            panel.Cursor = Cursors.SizeNWSE;
                        }
                        else if (pt.Y < panel.TargetRectangle.Top - panel.EdgeThickness.Top)
                        {
                            panel.ResetCursor();
                        }
                        else if (pt.Y < panel.TargetRectangle.Top + panel.EdgeThickness.Top)
                        {
                            // Top-right and bottom-left corners get the NE-SW diagonal; the other
                            // two corners get NW-SE.
                            panel.Cursor = Cursors.SizeNESW;
                        }
                        else
                        {
                            panel.Cursor = Cursors.SizeWE;
                        }
                    }
                    else if (pt.X < panel.TargetRectangle.Left - panel.EdgeThickness.Left)
                    {
                        panel.ResetCursor();
                    }
                    else if (pt.X < panel.TargetRectangle.Left + panel.EdgeThickness.Left)
                    {
                        if (pt.Y >= panel.TargetRectangle.Bottom + panel.EdgeThickness.Bottom)
                        {
                            panel.ResetCursor();
                        }
                        else if (pt.Y >= panel.TargetRectangle.Bottom - panel.EdgeThickness.Bottom)
                        {
                            panel.Cursor = Cursors.SizeNESW;
                        }
                        else if (pt.Y < panel.TargetRectangle.Top - panel.EdgeThickness.Top)
                        {
                            panel.ResetCursor();
                        }
                        else if (pt.Y < panel.TargetRectangle.Top + panel.EdgeThickness.Top)
                        {
                            panel.Cursor = Cursors.SizeNWSE;
                        }
                        else
                        {
                            panel.Cursor = Cursors.SizeWE;
                        }
                    }
                    else if (pt.Y >= panel.TargetRectangle.Bottom + panel.EdgeThickness.Bottom)
                    {
                        panel.ResetCursor();
                    }
                    else if (pt.Y >= panel.TargetRectangle.Bottom - panel.EdgeThickness.Bottom)
                    {
                        panel.Cursor = Cursors.SizeNS;
                    }
                    else if (pt.Y < panel.TargetRectangle.Top - panel.EdgeThickness.Top)
                    {
                        panel.ResetCursor();
                    }
                    else if (pt.Y < panel.TargetRectangle.Top + panel.EdgeThickness.Top)
                    {
                        panel.Cursor = Cursors.SizeNS;
                    }
                    else
                    {
                        // Inside the selection and away from every band, the cursor shows that the
                        // rectangle can be moved.
                        panel.Cursor = Cursors.SizeAll;
                    }
                }
            };
            MouseDown += (sender, args) =>
            {
                // Only the left button starts a drag; other buttons leave the zone and the saved
                // values untouched.
                if (args.Button == MouseButtons.Left)
                {
                    var panel = sender as WImagePanelCaptureMask;
                    if (panel == null) return;

                    var pt = args.Location;
                    // These saved values are what MouseMove offsets from for the rest of the drag.
                    panel._ptOriginalBounds = panel.TargetRectangle;
                    panel._ptMouseDown = pt;
                    // Starts as no zone, so a press outside every band and outside the selection
                    // starts no drag.
                    panel._htMouseDown = NativeMethods.HitTests.HTNOWHERE;
                    // The nested tests choose a column (right band, then left band, then middle)
                    // and then a row (bottom band, then top band, then middle). Example with Left
                    // 10, Right 60, Top 10, Bottom 50 and 5-pixel bands: a press at (58,12) falls
                    // in the right column and the top band, giving HTTOPRIGHT.
                    if (pt.X < panel.TargetRectangle.Right + panel.EdgeThickness.Right)
                    {
                        if (pt.X >= panel.TargetRectangle.Right - panel.EdgeThickness.Right)
                        {
                            if (pt.Y < panel.TargetRectangle.Bottom + panel.EdgeThickness.Bottom)
                            {
                                if (pt.Y >= panel.TargetRectangle.Bottom - panel.EdgeThickness.Bottom)
                                {
                                    panel._htMouseDown = NativeMethods.HitTests.HTBOTTOMRIGHT;
                                }
                                else if (pt.Y >= panel.TargetRectangle.Top - panel.EdgeThickness.Top)
                                {
                                    if (pt.Y < panel.TargetRectangle.Top + panel.EdgeThickness.Top)
                                    {
                                        panel._htMouseDown = NativeMethods.HitTests.HTTOPRIGHT;
                                    }
                                    else
                                    {
                                        panel._htMouseDown = NativeMethods.HitTests.HTRIGHT;
                                    }
                                }
                            }
                        }
                        else if (pt.X >= panel.TargetRectangle.Left - panel.EdgeThickness.Left)
                        {
                            if (pt.X < panel.TargetRectangle.Left + panel.EdgeThickness.Left)
                            {
                                if (pt.Y < panel.TargetRectangle.Bottom + panel.EdgeThickness.Bottom)
                                {
                                    if (pt.Y >= panel.TargetRectangle.Bottom - panel.EdgeThickness.Bottom)
                                    {
                                        panel._htMouseDown = NativeMethods.HitTests.HTBOTTOMLEFT;
                                    }
                                    else if (pt.Y >= panel.TargetRectangle.Top - panel.EdgeThickness.Top)
                                    {
                                        if (pt.Y < panel.TargetRectangle.Top + panel.EdgeThickness.Top)
                                        {
                                            panel._htMouseDown = NativeMethods.HitTests.HTTOPLEFT;
                                        }
                                        else
                                        {
                                            panel._htMouseDown = NativeMethods.HitTests.HTLEFT;
                                        }
                                    }
                                }
                            }
                            else if (pt.Y < panel.TargetRectangle.Bottom + panel.EdgeThickness.Bottom)
                            {
                                if (pt.Y >= panel.TargetRectangle.Bottom - panel.EdgeThickness.Bottom)
                                {
                                    panel._htMouseDown = NativeMethods.HitTests.HTBOTTOM;
                                }
                                else if (pt.Y >= panel.TargetRectangle.Top - panel.EdgeThickness.Top)
                                {
                                    if (pt.Y < panel.TargetRectangle.Top + panel.EdgeThickness.Top)
                                    {
                                        panel._htMouseDown = NativeMethods.HitTests.HTTOP;
                                    }
                                    else
                                    {
                                        // Middle column and middle row lie inside the selection,
                                        // so the drag moves it.
                                        panel._htMouseDown = NativeMethods.HitTests.HTCLIENT;
                                    }
                                }
                            }
                        }
                    }
                }
            };
            MouseUp += (sender, args) =>
            {
                if (args.Button == MouseButtons.Left)
                {
                    var panel = sender as WImagePanelCaptureMask;
                    if (panel == null) return;

                    // Clearing the zone ends the drag; later moves only update the cursor.
                    panel._htMouseDown = NativeMethods.HitTests.HTNOWHERE;
                }
            };
            SizeChanged += (sender, args) =>
            {
                // An empty selection, as at creation, becomes the whole client area on the first
                // resize.
                if (TargetRectangle.IsEmpty)
                {
                    TargetRectangle = ClientRectangle;
                }
                else // Auto correctify the size of target rectangle
                {
                    // Otherwise the selection is first shrunk to fit the client size and then
                    // shifted back inside, so shifting alone can bring it in. Example: a 100x80
                    // client and a selection at (70,10) of size 50x40 give Right 120, so it moves
                    // left by 20 to (50,10).
                    var targetRectangle = TargetRectangle;
                    if (targetRectangle.Width > ClientRectangle.Width)
                    {
                        // Too wide: the selection takes the full client width, starting at the
                        // client's left edge.
                        targetRectangle = new Rectangle(ClientRectangle.Left, targetRectangle.Top,
                            ClientRectangle.Width, targetRectangle.Height);
                    }
                    if (targetRectangle.Height > ClientRectangle.Height)
                    {
                        // Too tall: the selection takes the full client height, starting at the
                        // client's top edge.
                        targetRectangle = new Rectangle(targetRectangle.Left, ClientRectangle.Top,
                            targetRectangle.Width, ClientRectangle.Height);
                    }
                    if (targetRectangle.Left < ClientRectangle.Left)
                    {
                        targetRectangle = new Rectangle(new Point(ClientRectangle.Left, targetRectangle.Top),
                            targetRectangle.Size);
                    }
                    if (targetRectangle.Top < ClientRectangle.Top)
                    {
                        targetRectangle = new Rectangle(new Point(targetRectangle.Left, ClientRectangle.Top),
                            targetRectangle.Size);
                    }
                    if (targetRectangle.Right > ClientRectangle.Right)
                    {
                        targetRectangle = new Rectangle(
                            new Point(targetRectangle.Left - (targetRectangle.Right - ClientRectangle.Right),
                                targetRectangle.Top), targetRectangle.Size);
                    }
                    if (targetRectangle.Bottom > ClientRectangle.Bottom)
                    {
                        targetRectangle = new Rectangle(
                            new Point(targetRectangle.Left,
                                targetRectangle.Top - (targetRectangle.Bottom - ClientRectangle.Bottom)),
                            targetRectangle.Size);
                    }
                    if (TargetRectangle != targetRectangle)
                    {
                        TargetRectangle = targetRectangle;
                    }
                }
            };
            Paint += (sender, args) =>
            {
                var panel = sender as WImagePanelCaptureMask;
                if (panel == null) return;

                var g = args.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;

                float scaleX, scaleY;
                // The extension reports the horizontal and vertical scale factors, and scaleX
                // later sets the handle size. ResetTransform at the end returns the Graphics to
                // the identity transform.
                g.ScaleTransform(panel, out scaleX, out scaleY);

                using (var brush = new SolidBrush(panel.SurroundColor))
                {
                    // The mask covers the client area minus the selection, so the selected content
                    // stays untinted.
                    using (var region = new Region(panel.ClientRectangle))
                    {
                        region.Exclude(panel.TargetRectangle);
                        g.FillRegion(brush, region);
                    }
                }

                // One pixel is taken off the width and the height because DrawRectangle covers one
                // pixel more than the given size; this keeps the border on the selection's own
                // pixels.
                var centerRectangle = new Rectangle(panel.TargetRectangle.Location,
                    new Size(panel.TargetRectangle.Width - 1, panel.TargetRectangle.Height - 1));
                using (Pen pen = new Pen(Color.FromArgb(84, 170, 212)))
                {
                    // Dashes of 5 and gaps of 2, measured in pen widths.
                    pen.DashPattern = new[] {5.0F, 2.0F};
                    pen.DashCap = DashCap.Flat;
                    g.DrawRectangle(pen, centerRectangle);
                }

                using (var brush = new SolidBrush(Color.FromArgb(84, 170, 212)))
                {
                    // Half the side of each square handle. It is 2 when either side of the border
                    // is under 13, and 3 when scaleX is at most 1. Otherwise it is 2 or 3 times
                    // scaleX, depending on whether a side is under 26. Example: 100x50 at scaleX
                    // 1.5 gives 4.5, so the squares are 9 units wide.
                    float triangle = centerRectangle.Width < 13 || centerRectangle.Height < 13 ? 2.0F :
                        scaleX <= 1 ? 3.0F :
                            centerRectangle.Width < 26 || centerRectangle.Height < 26 ? 2.0F*scaleX :
                                3.0F * scaleX;
                    // Eight squares are centered on the four corners and on the four edge
                    // midpoints. The midpoints use integer halving, so a width of 99 puts them 49
                    // in from the left.
                    g.FillRectangles(brush,
                        new[]
                        {
                            RectangleF.FromLTRB(centerRectangle.Left - triangle, centerRectangle.Top - triangle,
                                centerRectangle.Left + triangle, centerRectangle.Top + triangle),
                            RectangleF.FromLTRB(centerRectangle.Left - triangle, centerRectangle.Bottom - triangle,
                                centerRectangle.Left + triangle, centerRectangle.Bottom + triangle),
                            RectangleF.FromLTRB(centerRectangle.Right - triangle, centerRectangle.Top - triangle,
                                centerRectangle.Right + triangle, centerRectangle.Top + triangle),
                            RectangleF.FromLTRB(centerRectangle.Right - triangle, centerRectangle.Bottom - triangle,
                                centerRectangle.Right + triangle, centerRectangle.Bottom + triangle),
                            RectangleF.FromLTRB(
                                centerRectangle.Left + centerRectangle.Width/2 - triangle, centerRectangle.Top - triangle,
                                centerRectangle.Left + centerRectangle.Width/2 + triangle, centerRectangle.Top + triangle),
                            RectangleF.FromLTRB(
                                centerRectangle.Left + centerRectangle.Width/2 - triangle, centerRectangle.Bottom - triangle,
                                centerRectangle.Left + centerRectangle.Width/2 + triangle, centerRectangle.Bottom + triangle),
                            RectangleF.FromLTRB(centerRectangle.Left - triangle,
                                centerRectangle.Top + centerRectangle.Height/2 - triangle,
                                centerRectangle.Left + triangle, centerRectangle.Top + centerRectangle.Height/2 + triangle),
                            RectangleF.FromLTRB(centerRectangle.Right - triangle,
                                centerRectangle.Top + centerRectangle.Height/2 - triangle,
                                centerRectangle.Right + triangle, centerRectangle.Top + centerRectangle.Height/2 + triangle),
                        });
                }

                g.ResetTransform();
            };
        }

        /// <summary>
        /// 捕获选择框
        /// </summary>
        public Rectangle TargetRectangle
        {
            get { return _targetRectangle; }
            set
            {
                // Equal values return early, so they cause no repaint, no PropertyChanged and no
                // TargetRectangleChanged.
                if (_targetRectangle != value)
                {
                    var before = _targetRectangle;
                    // The field is written before any notification, so handlers read the new value
                    // and get the old one from the event args.
                    _targetRectangle = value;
                    // repaint
                    Invalidate();
                    // notify changes
                    OnPropertyChanged(() => TargetRectangle);
                    if (TargetRectangleChanged != null) TargetRectangleChanged(this, new TargetRectangleChangedEventArgs(before, value));
                } 
            }
        }

        /// <summary>
        /// Set whether the area outside the target rectangle is transparent
        /// </summary>
        public bool Transparent { get; set; }

        /// <summary>
        /// Set the mask color
        /// </summary>
        public Color SurroundColor { get; set; }

        /// <summary>
        /// Set the edge thickness of the target rectangle for alignment
        /// </summary>
        public Padding EdgeThickness { get; set; }

        /// <summary>
        /// Set the min resize size
        /// </summary>
        public Size MinSize { get; set; }

        /// <summary>
        /// Occurs after the size of target rectangle have beed changed
        /// </summary>
        public event EventHandler<TargetRectangleChangedEventArgs> TargetRectangleChanged;

        #region override

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // disable window clip children and clip siblings
                cp.Style &= ~0x06000000;
                return cp;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, and for hit tests its result is then overwritten.
            base.WndProc(ref m);

            switch (m.Msg)
            {
                case (int) NativeMethods.WindowMessageID.WM_NCHITTEST:
                    // implement transpong of certain area
                    var rect = Rectangle.FromLTRB(TargetRectangle.Left - EdgeThickness.Left,
                        TargetRectangle.Top - EdgeThickness.Top, TargetRectangle.Right + EdgeThickness.Right,
                        TargetRectangle.Bottom + EdgeThickness.Bottom);
                    // LParam holds the pointer in screen coordinates, low word x and high word y,
                    // which Point(int) unpacks before PointToClient. The test rectangle is the
                    // selection grown by EdgeThickness, so the grab bands stay clickable. Outside
                    // it, with Transparent set, -1 (HTTRANSPARENT) lets the window beneath in the
                    // same thread take the mouse; anywhere else 1 (HTCLIENT) keeps it here.
                    if (Transparent && !rect.Contains(PointToClient(new Point(unchecked((int) m.LParam.ToInt64())))))
                    {
                        m.Result = new IntPtr(-1);
                    }
                    else
                    {
                        m.Result = new IntPtr(1);
                    }
                    break;
            }
        }

        #endregion
    }
}
