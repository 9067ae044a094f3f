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
    /// is shown with its alpha; elsewhere it becomes the background and the window is cut to its
    /// visible pixels with Region, so what lies under the transparent parts shows through.
    /// OriginalSize and SourceOriginalSize are the sizes of what the window lies over (for a
    /// video, the frame as shown and as decoded) and are used by derived classes to map between
    /// that picture and the window.
    /// </summary>
    public class WShadowWindow : Form, INotifyPropertyChanged
    {
        private const int WS_EX_LAYERED = 0x00080000;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        private int _rePaintSuspended;
        private bool _rePaintPending;
        private Size _originalSize;
        private Size _sourceOriginalSize;
        private Form _parentForm;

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

            Shown += (sender, args) => RePaint();
        }

        private void ParentOnBoundsChanged(object sender, EventArgs e)
        {
            if (IsDisposed || Disposing || ParentControl.IsDisposed || !ParentControl.IsHandleCreated)
                return;
            var parent = ParentControl.Parent;
            Bounds = parent == null ? ParentControl.Bounds : parent.RectangleToScreen(ParentControl.Bounds);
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
                    var oldRegion = Region;
                    Region = VisibleRegion(bitmap);
                    if (oldRegion != null)
                        oldRegion.Dispose();
                    var oldImage = BackgroundImage;
                    BackgroundImage = bitmap;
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

        /// <summary>
        /// Pixels with an alpha of 1 or less are left out: they are drawn only to stay hit-testable
        /// on a layered window. Rows with the same runs are merged into one rectangle.
        /// </summary>
        private static Region VisibleRegion(Bitmap bitmap)
        {
            var region = new Region(Rectangle.Empty);
            var width = bitmap.Width;
            var height = bitmap.Height;
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[width * 4];
                string lastRuns = null;
                var lastRects = new System.Collections.Generic.List<Rectangle>();
                var runStart = 0;
                for (var y = 0; y <= height; y++)
                {
                    var runs = new System.Collections.Generic.List<Rectangle>();
                    if (y < height)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                        var x = 0;
                        while (x < width)
                        {
                            while (x < width && row[x * 4 + 3] <= 1) x++;
                            var start = x;
                            while (x < width && row[x * 4 + 3] > 1) x++;
                            if (x > start)
                                runs.Add(new Rectangle(start, 0, x - start, 0));
                        }
                    }
                    var key = string.Join(";", runs.ConvertAll(r => r.X + "," + r.Width).ToArray());
                    if (key != lastRuns)
                    {
                        foreach (var r in lastRects)
                            region.Union(new Rectangle(r.X, runStart, r.Width, y - runStart));
                        lastRuns = key;
                        lastRects = runs;
                        runStart = y;
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return region;
        }

        /// <summary>
        /// Draws the window onto a transparent bitmap of the client size; rcInner lies Thickness
        /// inside rcOuter.
        /// </summary>
        protected virtual void PerformPaint(Graphics g, RectangleF rcOuter, RectangleF rcInner, float scaleX = 1, float scaleY = 1)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_parentForm != null)
                {
                    _parentForm.LocationChanged -= ParentOnBoundsChanged;
                    _parentForm.SizeChanged -= ParentOnBoundsChanged;
                }
                ParentControl.LocationChanged -= ParentOnBoundsChanged;
                ParentControl.SizeChanged -= ParentOnBoundsChanged;
                ParentControl.Disposed -= ParentOnDisposed;
                if (BackgroundImage != null)
                    BackgroundImage.Dispose();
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
