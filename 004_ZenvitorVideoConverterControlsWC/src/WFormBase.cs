using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq.Expressions;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.SystemEx;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Base of every window of the program. The window has no system frame: its panels forward
    /// MouseDown and MouseMove to OnMouseDownHandler and OnMouseMoveHandler, which move the window,
    /// or resize it from its edges when the requested FormBorderStyle is sizable. The shadow around
    /// it is a WShadowForm where layered windows blend per pixel (Windows), otherwise the system
    /// shadow (UseSystemShadow).
    /// </summary>
    public class WFormBase : Form, INotifyPropertyChanged
    {
        private const int WM_HOTKEY = 0x0312;
        private const int CS_DROPSHADOW = 0x00020000;

        /// <summary>
        /// The one drag in progress: the form, the edges being moved (none for a move), and the
        /// cursor and bounds at mouse-down.
        /// </summary>
        private static WFormBase _dragForm;
        private static AnchorStyles _dragEdges;
        private static Point _dragCursor;
        private static Rectangle _dragBounds;

        private FormWindowState _lastWindowState;
        private FormWindowState _restoreWindowState;
        private FormBorderStyle _formBorderStyle;
        private Color _shadowMaskColor;
        private Control _maskCover;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the window receives WM_HOTKEY for a hotkey registered on its handle; the key
        /// data carries the key and its modifiers.
        /// </summary>
        public event KeyEventHandler HotKey;

        public event EventHandler<DataChangedEventArgs<FormWindowState, FormWindowState>> WindowStateChanged;

        /// <summary>
        /// Width of the sizing frame: the band along the edges that resizes a sizable window, and
        /// the inset of the shadow while maximized.
        /// </summary>
        public static int XSizeframe
        {
            get { return SystemInformation.FrameBorderSize.Width; }
        }

        public static int YSizeframe
        {
            get { return SystemInformation.FrameBorderSize.Height; }
        }

        public IContainer Components { get; private set; }

        public ToolTip ToolTip { get; private set; }

        /// <summary>
        /// True where the custom shadow cannot be drawn (no per-pixel layered windows): the window
        /// then has the system drop shadow and Shadow is null.
        /// </summary>
        public bool UseSystemShadow { get; private set; }

        public WShadowForm Shadow { get; private set; }

        /// <summary>
        /// A form that sets this gets no window drag from the shared mouse handlers.
        /// </summary>
        public bool NoMouseEvent { get; set; }

        /// <summary>
        /// When true, a form shown with ShowDialog disposes itself once it is closed.
        /// </summary>
        public bool? AutoDispose { get; set; }

        /// <summary>
        /// The style the form asks for. The window itself never has a system frame; a sizable
        /// style only lets the mouse handlers resize it from its edges.
        /// </summary>
        public new FormBorderStyle FormBorderStyle
        {
            get { return _formBorderStyle; }
            set { _formBorderStyle = value; }
        }

        /// <summary>
        /// Colour laid over the whole window, for example while a dialog is open over it; Empty
        /// removes it.
        /// </summary>
        public Color ShadowMaskColor
        {
            get { return _shadowMaskColor; }
            set
            {
                _shadowMaskColor = value;
                if (Shadow != null)
                {
                    Shadow.MaskColor = value;
                }
                else
                {
                    SetMaskCover(value);
                }
                OnPropertyChanged(() => ShadowMaskColor);
            }
        }

        /// <summary>
        /// This form is the active window (without a window manager, as GetActiveWindow finds it).
        /// </summary>
        public bool Active
        {
            get { return IsHandleCreated && NativeMethods.GetActiveWindow() == Handle; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                if (UseSystemShadow)
                {
                    cp.ClassStyle |= CS_DROPSHADOW;
                }
                return cp;
            }
        }

        public WFormBase()
        {
            _formBorderStyle = FormBorderStyle.Sizable;
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Font = GlobalFonts.Font12;
            _lastWindowState = _restoreWindowState = WindowState;

            UseSystemShadow = !(WShadowForm.SupportsLayered && Environment.OSVersion.Platform == PlatformID.Win32NT);
            if (!UseSystemShadow)
            {
                Shadow = new WShadowForm(this);
            }

            InitializeComponent();
        }

        /// <summary>
        /// Builds the components container and the tool tip. Derived forms that override it call
        /// the base first.
        /// </summary>
        protected virtual void InitializeComponent()
        {
            Components = new Container();
            ToolTip = new ToolTip(Components) { ShowAlways = true };
        }

        public static void OnMouseDownHandler(object sender, MouseEventArgs e)
        {
            var control = sender as Control;
            if (control == null || e.Button != MouseButtons.Left)
                return;
            var form = control.FindForm() as WFormBase;
            if (form == null || form.NoMouseEvent || form.WindowState != FormWindowState.Normal)
                return;

            _dragForm = form;
            _dragCursor = Cursor.Position;
            _dragBounds = form.Bounds;
            _dragEdges = form.HitEdges(_dragCursor);
        }

        /// <summary>
        /// While the left button is held after OnMouseDownHandler, moves the window by the cursor
        /// travel since mouse-down, or moves the grabbed edges of a sizable window, never below
        /// MinimumSize. Without a button held it only shows the sizing cursor over the edges.
        /// </summary>
        public static void OnMouseMoveHandler(object sender, MouseEventArgs e)
        {
            var control = sender as Control;
            if (control == null)
                return;

            if (e.Button != MouseButtons.Left)
            {
                _dragForm = null;
                var form = control.FindForm() as WFormBase;
                if (form != null && !form.NoMouseEvent && form.WindowState == FormWindowState.Normal)
                {
                    var edges = form.HitEdges(Cursor.Position);
                    if (edges != AnchorStyles.None)
                        control.Cursor = SizingCursor(edges);
                    else if (control.Cursor != Cursors.Default && IsSizingCursor(control.Cursor))
                        control.ResetCursor();
                }
                return;
            }

            var dragForm = _dragForm;
            if (dragForm == null || dragForm != control.FindForm())
                return;

            var cursor = Cursor.Position;
            var dx = cursor.X - _dragCursor.X;
            var dy = cursor.Y - _dragCursor.Y;
            if (_dragEdges == AnchorStyles.None)
            {
                dragForm.Location = new Point(_dragBounds.X + dx, _dragBounds.Y + dy);
                return;
            }

            int left = _dragBounds.Left, top = _dragBounds.Top, right = _dragBounds.Right, bottom = _dragBounds.Bottom;
            var min = dragForm.MinimumSize;
            if ((_dragEdges & AnchorStyles.Left) != 0)
                left = Math.Min(left + dx, right - Math.Max(min.Width, 2 * XSizeframe));
            if ((_dragEdges & AnchorStyles.Right) != 0)
                right = Math.Max(right + dx, left + Math.Max(min.Width, 2 * XSizeframe));
            if ((_dragEdges & AnchorStyles.Top) != 0)
                top = Math.Min(top + dy, bottom - Math.Max(min.Height, 2 * YSizeframe));
            if ((_dragEdges & AnchorStyles.Bottom) != 0)
                bottom = Math.Max(bottom + dy, top + Math.Max(min.Height, 2 * YSizeframe));
            dragForm.Bounds = Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Edges of a sizable window within the sizing frame of the screen point; None for a fixed
        /// style.
        /// </summary>
        private AnchorStyles HitEdges(Point screenPoint)
        {
            if (_formBorderStyle != FormBorderStyle.Sizable && _formBorderStyle != FormBorderStyle.SizableToolWindow)
                return AnchorStyles.None;
            var bounds = Bounds;
            var edges = AnchorStyles.None;
            if (screenPoint.X < bounds.Left + XSizeframe)
                edges |= AnchorStyles.Left;
            else if (screenPoint.X >= bounds.Right - XSizeframe)
                edges |= AnchorStyles.Right;
            if (screenPoint.Y < bounds.Top + YSizeframe)
                edges |= AnchorStyles.Top;
            else if (screenPoint.Y >= bounds.Bottom - YSizeframe)
                edges |= AnchorStyles.Bottom;
            return edges;
        }

        private static Cursor SizingCursor(AnchorStyles edges)
        {
            switch (edges)
            {
                case AnchorStyles.Left:
                case AnchorStyles.Right:
                    return Cursors.SizeWE;
                case AnchorStyles.Top:
                case AnchorStyles.Bottom:
                    return Cursors.SizeNS;
                case AnchorStyles.Left | AnchorStyles.Top:
                case AnchorStyles.Right | AnchorStyles.Bottom:
                    return Cursors.SizeNWSE;
                default:
                    return Cursors.SizeNESW;
            }
        }

        private static bool IsSizingCursor(Cursor cursor)
        {
            return cursor == Cursors.SizeWE || cursor == Cursors.SizeNS || cursor == Cursors.SizeNWSE || cursor == Cursors.SizeNESW;
        }

        public void ShowActivate()
        {
            ShowActivate(null, false);
        }

        /// <summary>
        /// Shows the window if hidden (owned by owner when given), restores it from the task bar to
        /// its last state and brings it to the front. topMost lifts it above other programs' windows
        /// for a moment, for example when a second start of the program hands over to this one.
        /// </summary>
        public void ShowActivate(IWin32Window owner, bool topMost)
        {
            if (!Visible)
            {
                if (owner != null)
                    Show(owner);
                else
                    Show();
            }
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = _restoreWindowState;
            }
            if (topMost && !TopMost)
            {
                TopMost = true;
                TopMost = false;
            }
            BringToFront();
            Activate();
        }

        /// <summary>
        /// Lets a window over this one (a mask) hand on the dialog keys it gets.
        /// </summary>
        public bool PostProcessDialogKey(Keys keyData)
        {
            return ProcessDialogKey(keyData);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            var windowState = WindowState;
            if (windowState != _lastWindowState)
            {
                var oldState = _lastWindowState;
                _lastWindowState = windowState;
                if (windowState != FormWindowState.Minimized)
                {
                    _restoreWindowState = windowState;
                }
                var handler = WindowStateChanged;
                if (handler != null)
                {
                    handler(this, new DataChangedEventArgs<FormWindowState, FormWindowState>(oldState, windowState));
                }
                OnPropertyChanged(() => WindowState);
            }
            if (_maskCover != null)
            {
                SetMaskCover(_shadowMaskColor);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (AutoDispose == true && Modal)
            {
                // ShowDialog returns only after this, so the form is disposed once the message loop
                // is idle again.
                EventHandler dispose = null;
                dispose = (sender, args) =>
                {
                    Application.Idle -= dispose;
                    Dispose();
                };
                Application.Idle += dispose;
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_HOTKEY)
            {
                // lParam holds the MOD_* flags in the low word and the virtual key in the high
                // word.
                var lParam = m.LParam.ToInt64();
                var modifiers = (int)(lParam & 0xFFFF);
                var keys = (Keys)((lParam >> 16) & 0xFFFF);
                if ((modifiers & 0x1) != 0) keys |= Keys.Alt;
                if ((modifiers & 0x2) != 0) keys |= Keys.Control;
                if ((modifiers & 0x4) != 0) keys |= Keys.Shift;
                var handler = HotKey;
                if (handler != null)
                {
                    handler(this, new KeyEventArgs(keys));
                }
            }
        }

        /// <summary>
        /// Without a shadow window the mask is a picture of the window with the colour blended
        /// over it, laid on top of all children until the colour is cleared (a window cannot be
        /// blended over another without layered windows).
        /// </summary>
        private void SetMaskCover(Color color)
        {
            if (color.IsEmpty || ClientSize.Width <= 0 || ClientSize.Height <= 0 || !IsHandleCreated)
            {
                if (_maskCover != null)
                {
                    var cover = _maskCover;
                    _maskCover = null;
                    Controls.Remove(cover);
                    if (cover.BackgroundImage != null)
                        cover.BackgroundImage.Dispose();
                    cover.Dispose();
                }
                return;
            }

            if (_maskCover != null)
            {
                _maskCover.Visible = false;
            }
            var bitmap = new Bitmap(ClientSize.Width, ClientSize.Height, PixelFormat.Format32bppArgb);
            try
            {
                // What is on the screen is taken where the window shows; DrawToBitmap does not
                // draw the children everywhere (Mono).
                if (Visible && WindowState != FormWindowState.Minimized)
                {
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.CopyFromScreen(PointToScreen(Point.Empty), Point.Empty, ClientSize);
                    }
                }
                else
                {
                    DrawToBitmap(bitmap, new Rectangle(Point.Empty, ClientSize));
                }
            }
            catch (Exception ex)
            {
                Zenvitor.Infrastructure.Utility.Log.E("WFormBase.SetMaskCover", ex);
            }
            using (var g = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, 0, 0, bitmap.Width, bitmap.Height);
            }

            if (_maskCover == null)
            {
                _maskCover = new Control { Dock = DockStyle.Fill, BackgroundImageLayout = ImageLayout.None };
                Controls.Add(_maskCover);
            }
            var old = _maskCover.BackgroundImage;
            _maskCover.BackgroundImage = bitmap;
            if (old != null)
                old.Dispose();
            _maskCover.Visible = true;
            _maskCover.BringToFront();
            _maskCover.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Components != null)
                    Components.Dispose();
                if (Shadow != null)
                    Shadow.Dispose();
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
