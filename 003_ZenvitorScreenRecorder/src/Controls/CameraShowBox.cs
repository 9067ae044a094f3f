/*
 * Picture box that the user can drag, or resize from its corners, while it stays inside
 * ParentBounds. A left mouse press records the screen position and the current bounds, and picks a
 * Status from where the press landed. Each later move applies the offset from that press to the
 * recorded bounds. Releasing the left button returns to Idle, where moves only update the cursor
 * shape.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.ScreenRecorder.Controls
{
  public class CameraShowBox : PictureBox
  {
    /// <summary>
    /// Smallest size that corner resizing allows: 48 by 36, scaled by DpiProcessor.
    /// </summary>
    private static readonly Size MinSize = DpiProcessor.GetScaledSize(48, 36);
    /// <summary>
    /// Current drag mode; it stays set from mouse-down until the left button is released.
    /// </summary>
    private CameraShowBox.Status status;
    /// <summary>
    /// Stored in screen coordinates, so the offsets stay correct while the control itself moves.
    /// </summary>
    private Point mouseDownPos;
    /// <summary>
    /// Bounds at press time; every move is recomputed from this snapshot instead of adding up
    /// changes.
    /// </summary>
    private Rectangle mouseDowningBounds;
    /// <summary>
    /// Uses the same coordinates as Location; a changed value docks the box into its bottom-right
    /// corner.
    /// </summary>
    private Rectangle parentBounds;
    private IContainer components;

    public Rectangle ParentBounds
    {
      get
      {
        return this.parentBounds;
      }
      set
      {
        if (!(this.parentBounds != value))
          return;
        this.parentBounds = value;
        this.OnParentBoundsChanged();
      }
    }

    public CameraShowBox()
    {
      this.InitializeComponent();
      // ResizeRedraw repaints the stretched image whenever the size changes.
      this.SetStyle(ControlStyles.ResizeRedraw, true);
      this.UpdateStyles();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (e.Button != MouseButtons.Left)
        return;
      this.mouseDownPos = this.PointToScreen(e.Location);
      this.mouseDowningBounds = this.Bounds;
      this.status = this.CheckPointInResizingStrip(e.Location);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (e.Button != MouseButtons.Left)
        return;
      this.status = CameraShowBox.Status.Idle;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      switch (this.status)
      {
        case CameraShowBox.Status.Idle:
          this.OnMouseMoveIdle(e.Location);
          break;
        case CameraShowBox.Status.Moving:
          this.OnMouseMoveMoving(this.PointToScreen(e.Location));
          break;
        // Covers all four Resizing states.
        default:
          this.OnMouseMoveResizing(this.PointToScreen(e.Location));
          break;
      }
    }

    private void OnParentBoundsChanged()
    {
      this.Left = this.parentBounds.Right - this.Width;
      this.Top = this.parentBounds.Bottom - this.Height;
    }

    private void OnMouseMoveIdle(Point mousePos)
    {
      this.Cursor = this.GetCursor(mousePos);
    }

    /// <summary>
    /// The edges that belong to the dragged corner follow the mouse. X, Y, width and height are
    /// then clamped to ParentBounds and MinSize.
    /// </summary>
    private void OnMouseMoveResizing(Point mousePos)
    {
      int x = mousePos.X - this.mouseDownPos.X;
      int num = mousePos.Y - this.mouseDownPos.Y;
      Rectangle rectangle = this.mouseDowningBounds;
      switch (this.status)
      {
        case CameraShowBox.Status.ResizingNW:
          rectangle.X += x;
          // For the left corners, the width shrinks by the offset only while the new left edge is
          // still inside the parent.
          if (rectangle.X >= this.parentBounds.Left)
            rectangle.Width -= x;
          rectangle.Y += num;
          if (rectangle.Y < this.parentBounds.Top)
            break;
          rectangle.Height -= num;
          break;
        case CameraShowBox.Status.ResizingNE:
          rectangle.Width += x;
          rectangle.Y += num;
          if (rectangle.Y < this.parentBounds.Top)
            break;
          rectangle.Height -= num;
          break;
        case CameraShowBox.Status.ResizingSW:
          rectangle.X += x;
          if (rectangle.X >= this.parentBounds.Left)
            rectangle.Width -= x;
          rectangle.Height += num;
          break;
        case CameraShowBox.Status.ResizingSE:
          rectangle.Width += x;
          rectangle.Height += num;
          break;
        default:
          return;
      }
      if (rectangle.X < this.parentBounds.Left)
        rectangle.X = this.parentBounds.Left;
      // A width that is too small is pinned to MinSize while the right edge is kept. Example:
      // snapshot (100,100,200,150) dragged from NW by +180 in X gives X 280 and width 20, which
      // becomes X 252 and width 48, with the right edge still at 300.
      if (rectangle.Width <= CameraShowBox.MinSize.Width)
      {
        int right = rectangle.Right;
        rectangle.X = right - CameraShowBox.MinSize.Width;
        Size minSize = CameraShowBox.MinSize;
        rectangle.Width = minSize.Width;
      }
      if (rectangle.Right > this.parentBounds.Right)
        rectangle.Width = this.parentBounds.Right - rectangle.Left;
      if (rectangle.Y < this.parentBounds.Top)
        rectangle.Y = this.parentBounds.Top;
      if (rectangle.Height <= CameraShowBox.MinSize.Height)
      {
        int bottom = rectangle.Bottom;
        rectangle.Y = bottom - CameraShowBox.MinSize.Height;
        rectangle.Height = CameraShowBox.MinSize.Height;
      }
      if (rectangle.Bottom > this.parentBounds.Bottom)
        rectangle.Height = this.parentBounds.Bottom - rectangle.Top;
      // Nothing is redrawn when the bounds did not change.
      if (!(this.Bounds != rectangle))
        return;
      this.Bounds = rectangle;
      if (this.Parent == null)
        return;
      // The old and new areas of the parent are invalidated and painted at once, so the previous
      // position does not stay visible.
      this.Parent.Invalidate(this.mouseDowningBounds);
      this.Parent.Invalidate(this.Bounds);
      this.Parent.Update();
    }

    /// <summary>
    /// Shifts the snapshot by the mouse offset without changing its size, and keeps the whole box
    /// inside ParentBounds.
    /// </summary>
    private void OnMouseMoveMoving(Point mousePos)
    {
      int x = mousePos.X - this.mouseDownPos.X;
      int num = mousePos.Y - this.mouseDownPos.Y;
      Point location = new Point(this.mouseDowningBounds.Left + x, this.mouseDowningBounds.Top + num);
      if (location.X < this.parentBounds.Left)
        location.X = this.parentBounds.Left;
      else if (location.X + this.mouseDowningBounds.Width > this.parentBounds.Right)
        location.X = this.parentBounds.Right - this.mouseDowningBounds.Width;
      if (location.Y < this.parentBounds.Top)
        location.Y = this.parentBounds.Top;
      else if (location.Y + this.mouseDowningBounds.Height > this.parentBounds.Bottom)
        location.Y = this.parentBounds.Bottom - this.mouseDowningBounds.Height;
      this.Location = location;
    }

    /// <summary>
    /// Tests corner squares of 10 scaled pixels, edges included. Left corners are tested first, so
    /// they win when the squares overlap on a tiny box. Any other point inside returns Moving; a
    /// point outside returns Idle.
    /// </summary>
    private CameraShowBox.Status CheckPointInResizingStrip(Point pt)
    {
      int scaledValue = DpiProcessor.GetScaledValue(10, ScaleXY.X);
      Rectangle displayRectangle = this.DisplayRectangle;
      if (pt.X >= displayRectangle.Left && pt.X <= displayRectangle.Left + scaledValue)
      {
        if (pt.Y >= displayRectangle.Top && pt.Y <= displayRectangle.Top + scaledValue)
          return CameraShowBox.Status.ResizingNW;
        if (pt.Y >= displayRectangle.Bottom - scaledValue && pt.Y <= displayRectangle.Bottom)
          return CameraShowBox.Status.ResizingSW;
      }
      if (pt.X >= displayRectangle.Right - scaledValue && pt.X <= displayRectangle.Right)
      {
        if (pt.Y >= displayRectangle.Top && pt.Y <= displayRectangle.Top + scaledValue)
          return CameraShowBox.Status.ResizingNE;
        if (pt.Y >= displayRectangle.Bottom - scaledValue && pt.Y <= displayRectangle.Bottom)
          return CameraShowBox.Status.ResizingSE;
      }
      return !displayRectangle.Contains(pt) ? CameraShowBox.Status.Idle : CameraShowBox.Status.Moving;
    }

    /// <summary>
    /// Repeats the tests of CheckPointInResizingStrip, so the cursor matches the mode a press would
    /// start. NW and SE get SizeNWSE, NE and SW get SizeNESW, and the rest of the interior gets
    /// SizeAll.
    /// </summary>
    private Cursor GetCursor(Point pt)
    {
      int scaledValue = DpiProcessor.GetScaledValue(10, ScaleXY.X);
      Rectangle displayRectangle = this.DisplayRectangle;
      if (pt.X >= displayRectangle.Left && pt.X <= displayRectangle.Left + scaledValue)
      {
        if (pt.Y >= displayRectangle.Top && pt.Y <= displayRectangle.Top + scaledValue)
          return Cursors.SizeNWSE;
        if (pt.Y >= displayRectangle.Bottom - scaledValue && pt.Y <= displayRectangle.Bottom)
          return Cursors.SizeNESW;
      }
      if (pt.X >= displayRectangle.Right - scaledValue && pt.X <= displayRectangle.Right)
      {
        if (pt.Y >= displayRectangle.Top && pt.Y <= displayRectangle.Top + scaledValue)
          return Cursors.SizeNESW;
        if (pt.Y >= displayRectangle.Bottom - scaledValue && pt.Y <= displayRectangle.Bottom)
          return Cursors.SizeNWSE;
      }
      return !displayRectangle.Contains(pt) ? Cursors.Default : Cursors.SizeAll;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    [DebuggerStepThrough]
    private void InitializeComponent()
    {
      ((ISupportInitialize) this).BeginInit();
      this.SuspendLayout();
      this.BackColor = Color.Black;
      this.SizeMode = PictureBoxSizeMode.StretchImage;
      ((ISupportInitialize) this).EndInit();
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Mouse interaction modes; each Resizing value names the corner being dragged.
    /// </summary>
    private enum Status
    {
      Idle,
      ResizingNW,
      ResizingSE,
      ResizingNE,
      ResizingSW,
      Moving,
    }
  }
}
