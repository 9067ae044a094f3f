using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq.Expressions;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Borderless window laid over a control (ParentControl), following it as it moves or resizes.
    /// Derived classes draw it in PerformPaint onto a transparent bitmap, inside a ring Thickness
    /// wide (rcInner within rcOuter). Where layered windows blend per pixel (Windows) the bitmap
    /// is shown with its alpha; elsewhere (Mono: no per-pixel alpha, and a Region changed after
    /// the window is shown is not applied) it is drawn over a picture of the parent control and
    /// becomes the background, redrawn whenever the parent repaints.
    /// OriginalSize and SourceOriginalSize are the sizes of what the window lies over (for a
    /// video, the frame as shown and as decoded) and are used by derived classes to map between
    /// that picture and the window.
    /// </summary>
    public class WShadowWindow : Form, INotifyPropertyChanged, IMessageFilter
    {
        private const int WS_EX_LAYERED = 0x00080000;
        private const int WM_NCHITTEST = 0x84, WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202, HTTRANSPARENT = -1;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        private int _rePaintSuspended;
        private bool _rePaintPending;
        private Size _originalSize;
        private Size _sourceOriginalSize;
        private Form _parentForm;
        private bool _drawingParent;
        private Bitmap _drawn;
        private bool _pressTaken;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True where the bitmap can be shown with per-pixel alpha.
        /// </summary>
        protected static bool LayeredWindows
        {
            get { return WShadowForm.SupportsLayered && Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public Control ParentControl { get; private set; }

        public ArcRadiusF CornerRadius { get; set; }
        public ArcRadiusF CornerRadiusAdjust { get; set; }
        public float CornerRadiusFactor { get; set; }
        public int Thickness { get; set; }

        /// <summary>
        /// Size of the picture as shown (a rotated frame has width and height swapped).
        /// </summary>
        public Size OriginalSize
        {
            get { return _originalSize; }
            set
            {
                _originalSize = value;
                RePaint();
            }
        }

        /// <summary>
        /// Size of the picture as it is decoded. Setting it also sets OriginalSize to it.
        /// </summary>
        public Size SourceOriginalSize
        {
            get { return _sourceOriginalSize; }
            set
            {
                _sourceOriginalSize = value;
                BeginRePaint();
                try
                {
                    OriginalSize = value;
                }
                finally
                {
                    EndRePaint();
                }
                OnPropertyChanged(() => SourceOriginalSize);
            }
        }

        public bool Active
        {
            get { return ActiveForm == this; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE | (LayeredWindows ? WS_EX_LAYERED : 0);
                return cp;
            }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        public WShadowWindow(Control parentControl)
        {
            if (parentControl == null)
                throw new ArgumentNullException("parentControl");

            ParentControl = parentControl;
            CornerRadiusFactor = 1F;
            CornerRadius = new ArcRadius(4);
            CornerRadiusAdjust = new ArcRadius(3);
            Thickness = 6;
            Font = GlobalFonts.Font12;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            DoubleBuffered = true;
            // The derived masks use translucent back colours, which they paint themselves.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackgroundImageLayout = ImageLayout.None;
            Margin = Padding = Padding.Empty;

            _parentForm = parentControl.FindForm();
            if (_parentForm != null)
            {
                Owner = _parentForm;
                _parentForm.LocationChanged += ParentOnBoundsChanged;
                _parentForm.SizeChanged += ParentOnBoundsChanged;
            }
            parentControl.LocationChanged += ParentOnBoundsChanged;
            parentControl.SizeChanged += ParentOnBoundsChanged;
            parentControl.Disposed += ParentOnDisposed;
            parentControl.Paint += ParentOnPaint;

            Shown += (sender, args) => RePaint();
            Application.AddMessageFilter(this);
        }

        private void ParentOnBoundsChanged(object sender, EventArgs e)
        {
            if (IsDisposed || Disposing || ParentControl.IsDisposed || !ParentControl.IsHandleCreated)
                return;
            var parent = ParentControl.Parent;
            Bounds = parent == null ? ParentControl.Bounds : parent.RectangleToScreen(ParentControl.Bounds);
            // Mono raises the form's LocationChanged before its window has moved on the X server,
            // so the place is read again once the move is done.
            if (sender == _parentForm)
                ParentControl.BeginInvoke(new EventHandler(ParentOnBoundsChanged), this, e);
        }

        private void ParentOnDisposed(object sender, EventArgs e)
        {
            if (!IsDisposed)
                Close();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            RePaint();
        }

        /// <summary>
        /// Repaints stop between BeginRePaint and the matching EndRePaint, which draws once if
        /// anything asked for a repaint meanwhile.
        /// </summary>
        public void BeginRePaint()
        {
            _rePaintSuspended++;
        }

        public void EndRePaint()
        {
            if (_rePaintSuspended > 0)
                _rePaintSuspended--;
            if (_rePaintSuspended == 0 && _rePaintPending)
                RePaint();
        }

        public void RePaint()
        {
            if (_rePaintSuspended > 0)
            {
                _rePaintPending = true;
                return;
            }
            _rePaintPending = false;
            if (IsDisposed || Disposing || !IsHandleCreated || ClientSize.Width <= 0 || ClientSize.Height <= 0)
                return;

            try
            {
                float scaleX, scaleY;
                DpiEx.RefreshDpi(this, out scaleX, out scaleY);
                RectangleF rcOuter = ClientRectangle;
                var rcInner = rcOuter;
                rcInner.Inflate(-Thickness, -Thickness);
                var bitmap = new Bitmap(ClientSize.Width, ClientSize.Height, PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(bitmap))
                {
                    PerformPaint(g, rcOuter, rcInner, scaleX, scaleY);
                }

                if (LayeredWindows)
                {
                    ControlExt.DrawImageLayered(Handle, bitmap);
                    bitmap.Dispose();
                }
                else
                {
                    // Without per-pixel alpha the window is opaque: what the parent control shows
                    // is drawn under the bitmap, so its translucent parts blend with it.
                    var composed = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
                    using (var g = Graphics.FromImage(composed))
                    {
                        DrawParentControl(g, composed.Size);
                        g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
                    }
                    // The window keeps only the pixels drawn on it (its X shape): the rest shows
                    // what lies beneath, such as the video drawn into the parent's own window.
                    WindowShape.Apply(Handle, WindowShape.ShapeOf(bitmap, pixel => (uint)pixel >> 24 > 1));
                    // Kept to tell which pixels a press on the parent control is for.
                    if (_drawn != null)
                        _drawn.Dispose();
                    _drawn = bitmap;
                    var oldImage = BackgroundImage;
                    BackgroundImage = composed;
                    if (oldImage != null)
                        oldImage.Dispose();
                    Invalidate();
                }
            }
            catch (Exception ex)
            {
                Log.E("WShadowWindow.RePaint", ex);
            }
        }

        private void DrawParentControl(Graphics g, Size size)
        {
            var parent = ParentControl;
            if (_drawingParent || parent.IsDisposed || parent.Width <= 0 || parent.Height <= 0)
                return;
            _drawingParent = true;
            try
            {
                using (var under = new Bitmap(parent.Width, parent.Height))
                {
                    parent.DrawToBitmap(under, new Rectangle(Point.Empty, parent.Size));
                    g.DrawImage(under, new Rectangle(Point.Empty, size));
                }
            }
            finally
            {
                _drawingParent = false;
            }
        }

        /// <summary>
        /// A repaint of the parent control (a new picture) is drawn again under the bitmap.
        /// </summary>
        private void ParentOnPaint(object sender, PaintEventArgs e)
        {
            if (!_drawingParent && !LayeredWindows && Visible)
                RePaint();
        }

        /// <summary>
        /// Draws the window onto a transparent bitmap of the client size; rcInner lies Thickness
        /// inside rcOuter.
        /// </summary>
        protected virtual void PerformPaint(Graphics g, RectangleF rcOuter, RectangleF rcInner, float scaleX = 1, float scaleY = 1)
        {
        }

        /// <summary>
        /// A layered window takes the mouse wherever its alpha is not 0, but the X shape keeps only
        /// the pixels drawn above alpha 1, so a press on the others lands on the parent control.
        /// Such a press, with the moves and the release that follow it, is handed to this window,
        /// unless its WM_NCHITTEST lets the press through.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg < WM_MOUSEMOVE || m.Msg > WM_LBUTTONUP || !Visible || !ParentControl.IsHandleCreated || m.HWnd != ParentControl.Handle)
                return false;
            var screen = ParentControl.PointToScreen(new Point(unchecked((int)m.LParam.ToInt64())));
            var point = PointToClient(screen);
            if (m.Msg == WM_LBUTTONDOWN)
            {
                var hitTest = Message.Create(Handle, WM_NCHITTEST, IntPtr.Zero, (IntPtr)((screen.Y << 16) | (screen.X & 0xFFFF)));
                WndProc(ref hitTest);
                _pressTaken = _drawn != null && new Rectangle(Point.Empty, _drawn.Size).Contains(point) && _drawn.GetPixel(point.X, point.Y).A > 0
                    && (int)hitTest.Result != HTTRANSPARENT;
            }
            if (!_pressTaken)
                return false;
            var args = new MouseEventArgs(MouseButtons.Left, m.Msg == WM_LBUTTONDOWN ? 1 : 0, point.X, point.Y, 0);
            if (m.Msg == WM_LBUTTONDOWN)
                OnMouseDown(args);
            else if (m.Msg == WM_MOUSEMOVE)
                OnMouseMove(args);
            else
            {
                _pressTaken = false;
                OnMouseUp(args);
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Application.RemoveMessageFilter(this);
                if (_parentForm != null)
                {
                    _parentForm.LocationChanged -= ParentOnBoundsChanged;
                    _parentForm.SizeChanged -= ParentOnBoundsChanged;
                }
                ParentControl.LocationChanged -= ParentOnBoundsChanged;
                ParentControl.SizeChanged -= ParentOnBoundsChanged;
                ParentControl.Disposed -= ParentOnDisposed;
                ParentControl.Paint -= ParentOnPaint;
                if (BackgroundImage != null)
                    BackgroundImage.Dispose();
                if (_drawn != null)
                    _drawn.Dispose();
            }
            base.Dispose(disposing);
        }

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
