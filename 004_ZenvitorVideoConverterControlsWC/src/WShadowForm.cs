/*
 * Draws a soft drop shadow in a separate borderless window that follows an owner form. Handlers on
 * the owner's Shown, SizeChanged, LocationChanged and VisibleChanged events place the shadow
 * around the owner's bounds, or hide it when the owner is too small. On the first suitable Shown,
 * the owner's window procedure is swapped for one that hides the shadow on a system close command
 * before forwarding; Dispose puts the old one back. RePaint draws a gradient ring between two
 * rounded paths into a bitmap, shown as a layered image or as a background image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.FastReflection;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    // Reference : http://www.codeproject.com/Articles/20098/Borderless-ShadowForms

    public class WShadowForm : Form
    {
        #region Fields

        /// <summary>
        /// The owner must be strictly larger than this in both dimensions for the shadow to be
        /// placed. At 160 by 50 or smaller, each owner handler hides the shadow instead.
        /// </summary>
        public readonly Size DefaultMinimumRestoreSize = new Size(160, 50);//Default WS_MINIMUM_SIZE
        /// <summary>
        /// Non-public Form.Active property, looked up once in the static constructor and read and
        /// written by the Active property.
        /// </summary>
        private static readonly PropertyInfo PtrActive;

        /// <summary>
        /// Replacement window procedure for the owner. It is held in a field so the delegate stays
        /// reachable while the owner's window still calls it.
        /// </summary>
        private readonly NativeMethods.WndProc _wndProcOwner;

        private Color _maskColor;

        /// <summary>
        /// Owner's previous window procedure, as returned by SetWindowLong. Zero means the owner is
        /// not hooked; both the hook in OwnerOnShown and the restore in Dispose test for it.
        /// </summary>
        private IntPtr _oldWndProcOwner;

        #endregion

        #region Properties
        /// <summary>
        ///     GDI与通道变换（Layered，Alpha）
        /// </summary>
        public static bool SupportsLayered { get; private set; }

        /// <summary>
        /// Base corner radii; ArcRadiusInner and ArcRadiusOuter derive the two paths of the ring
        /// from it.
        /// </summary>
        public ArcRadiusF CornerRadius { get;  set; }

        public ArcRadiusF CornerRadiusAdjust { get; set; }

        public float CornerRadiusFactor { get; set; }

        /// <summary>
        /// Width of the shadow ring in pixels. The window extends this far beyond each edge of a
        /// normal owner, and RePaint insets the inner path by the same amount.
        /// </summary>
        public int Thickness { get; set; }

        public Color Color { get; set; }

        /// <summary>
        /// Together with the owner's TransparencyKey, this decides whether RePaint uses half-pixel
        /// offsets and whether the radii get the extra corrections below.
        /// </summary>
        public bool AntiAlias { get; set; } 

        private ArcRadiusF ArcRadiusInner
        {
            get
            {
                // When the owner has no transparency key and AntiAlias is off, the inner corners
                // grow by 0, 2, 2 and 4 (left-top, right-top, left-bottom, right-bottom).
                if (Owner.TransparencyKey.IsEmpty && !AntiAlias)
                {                     
                    return new ArcRadiusF(CornerRadius.LeftTop,
                                          CornerRadius.RightTop + 2,
                                          CornerRadius.LeftBottom + 2,
                                          CornerRadius.RightBottom +4);
                }
                return CornerRadius;
            }
        }

        private ArcRadiusF ArcRadiusOuter
        {
            get
            {
                // Each outer corner is the corner times the factor, plus Thickness, plus its
                // adjust. For example, a corner of 4 with factor 1, Thickness 6 and adjust 3 gives
                // 13. In the non-antialiased case without a transparency key, the same 2, 2 and 4
                // corrections are added, giving 13, 15, 15 and 17.
                return new ArcRadiusF(CornerRadius.LeftTop * CornerRadiusFactor + Thickness + CornerRadiusAdjust.LeftTop,
                                      CornerRadius.RightTop * CornerRadiusFactor + Thickness + CornerRadiusAdjust.RightTop + (Owner.TransparencyKey.IsEmpty && !AntiAlias ? 2 : 0),
                                      CornerRadius.LeftBottom * CornerRadiusFactor + Thickness + CornerRadiusAdjust.LeftBottom + (Owner.TransparencyKey.IsEmpty && !AntiAlias ? 2 : 0),
                                      CornerRadius.RightBottom * CornerRadiusFactor + Thickness + CornerRadiusAdjust.RightBottom + (Owner.TransparencyKey.IsEmpty && !AntiAlias ? 4 : 0));
            }
        }

        public Color MaskColor
        {
            get { return _maskColor; }
            set
            {
                // Redraws only when the color actually changes. The parameterless Refresh call
                // binds to this class's Refresh(bool) with force false, so the bitmap is rebuilt.
                var vOld = _maskColor;
                _maskColor = value;
                if (vOld != value)
                {
                    Refresh();
                }
            }
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.Style |= unchecked((int)(0x80000000L));//WS_POPUP 重绘时不带背景擦除
                // Adds extended style bits, one of them only when SupportsLayered is true.
                cp.ExStyle |= (int)(0x08000000 | 0x20
                    | ((SupportsLayered) ? 0x80000 : 0));
                return cp;
            }
        }

        public bool Active
        {
            // Reads through the cached reflection handle; a null result is read as false.
            get { return (bool)(PtrActive.FastGetValue(this) ?? false); }
            set { PtrActive.FastSetValue(this, value); }
        }
        #endregion

        #region Constructors

        static WShadowForm()
        {
            // Looked up with non-public instance binding; GetProperty returns null when no such
            // property exists.
            PtrActive = typeof(Form).GetProperty("Active", BindingFlags.Instance | BindingFlags.NonPublic);
            // Layered support counts as present when the OS feature query returns a version.
            SupportsLayered = OSFeature.Feature.GetVersionPresent(OSFeature.LayeredWindows) != null;
        }

        public WShadowForm(Form ownerForm)
        {
            if (ownerForm == null)
                throw new ArgumentNullException("ownerForm");

            Owner = ownerForm;
                CornerRadiusFactor = 1F;
                CornerRadius = new ArcRadius(4);
                CornerRadiusAdjust = new ArcRadius(3);
                Thickness = 6;
                // Black at alpha 0x40, about a quarter opaque; this is the solid color of the
                // gradient ring.
                Color = System.Drawing.Color.FromArgb(0x40, System.Drawing.Color.Black);
                AntiAlias = true;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                FormBorderStyle = FormBorderStyle.None;
                TopMost = Owner.TopMost;

                Font = GlobalFonts.Font12;
                DoubleBuffered = true;
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                SetStyle(ControlStyles.Opaque, false);
                DpiEx.SetScaleMode(this, AutoScaleMode.Dpi);
                Margin = Padding = Padding.Empty;
                // Without layered windows, RePaint puts the bitmap in a stretched BackgroundImage,
                // and pixels matching the back color become transparent.
                if (!SupportsLayered)
                {
                    //不支持Layered混合图形，使用位图渲染
                    BackgroundImageLayout = ImageLayout.Stretch;
                    TransparencyKey = BackColor;
                }



                #region DoLiveResizeWorkaround

                // On a system close command the shadow hides itself. Every message, including that
                // one, is then passed on unchanged to the owner's previous procedure.
                _wndProcOwner = new NativeMethods.WndProc(
                    (hWnd, msg, wParam, lParam) =>
                    {
                        if (msg == (int) WindowMessages.WM_SYSCOMMAND)
                        {
                            int wp = wParam.ToInt32();
                            switch (wp)
                            {
                                case (int) SystemCommands.SC_CLOSE:
                                    Hide();
                                    break;
                            }
                        }
                        return NativeMethods.CallWindowProc(_oldWndProcOwner, hWnd, msg, wParam, lParam);
                    }
                    );
               

                #endregion

                // These four subscriptions are removed again in Dispose, as long as the owner is
                // still alive.
                ownerForm.Shown += OwnerOnShown;
                ownerForm.SizeChanged += OwnerOnSizeChanged;
                ownerForm.LocationChanged += OwnerOnLocationChanged;
                ownerForm.VisibleChanged += OwnerOnVisibleChanged;


        }

        /// <summary>
        /// Mirrors the owner's visibility and ignores calls once this window is disposed or
        /// disposing.
        /// </summary>
        private void OwnerOnVisibleChanged(object sender, EventArgs eventArgs)
        {
            if (IsDisposed == false && Disposing == false)
            {
                var owner = sender as Form;
                if (owner != null)
                {
                    Visible = owner.Visible;
                }
            }
        }

        private void OwnerOnShown(object sender, EventArgs eventArgs)
        {
            if (IsDisposed == false && Disposing == false)
            {
                var owner = sender as Form;
                if (owner != null && owner.Width > DefaultMinimumRestoreSize.Width && owner.Height > DefaultMinimumRestoreSize.Height)
                {
                    //显示的时候去挂钩消息
                    if (_oldWndProcOwner == IntPtr.Zero)
                    {
                        // The owner is hooked only once; later Shown events or Refresh(true) calls
                        // find a nonzero previous procedure and skip this.
                        _oldWndProcOwner = NativeMethods.SetWindowLong(new HandleRef(owner, owner.Handle), (int) WindowLong.GWL_WNDPROC, _wndProcOwner);
                    }
                    var rectNew = owner.Bounds;
                    if (owner.WindowState == FormWindowState.Normal)
                    {
                        // Example: owner bounds at (100, 100), sized 800 by 600, with Thickness 6
                        // become (94, 94), sized 812 by 612.
                        rectNew.Inflate(Thickness, Thickness);
                    }
                    else if (owner.WindowState == FormWindowState.Maximized)
                    {
                        // A maximized owner's bounds shrink by the sizing frame on each side
                        // instead, while a minimized owner's bounds are used unchanged.
                        rectNew.Inflate(-WFormBase.XSizeframe, -WFormBase.YSizeframe);
                    }
                    // Moves and sizes the window without activating it or changing its Z order. It
                    // is shown when the owner is visible and not minimized, and hidden otherwise.
                    NativeMethods.SetWindowPos(new HandleRef(this, Handle), NativeMethods.NullHandleRef,
                                               rectNew.Left, rectNew.Top,
                                               rectNew.Width, rectNew.Height
                                               , NativeMethods.SetWindowPosFlags.SWP_NOACTIVATE | NativeMethods.SetWindowPosFlags.SWP_NOZORDER |
                                               (owner.Visible && owner.WindowState != FormWindowState.Minimized ? NativeMethods.SetWindowPosFlags.SWP_SHOWWINDOW : NativeMethods.SetWindowPosFlags.SWP_HIDEWINDOW)
                        );
                    Refresh();
                    return;
                }

                //位置不对则隐藏阴影
                Hide();
            }
        }

        private void OwnerOnSizeChanged(object sender, EventArgs eventArgs)
        {
            if (IsDisposed == false && Disposing == false)
            {
                var owner = sender as Form;
                if (owner != null && owner.Width > DefaultMinimumRestoreSize.Width && owner.Height > DefaultMinimumRestoreSize.Height)
                {
                    var rectNew = owner.Bounds;
                    if (owner.WindowState == FormWindowState.Normal)
                    {
                        rectNew.Inflate(Thickness, Thickness);
                    }
                    else if (owner.WindowState == FormWindowState.Maximized)
                    {
                        rectNew.Inflate(-WFormBase.XSizeframe, -WFormBase.YSizeframe);
                    }
                    // Only the size is applied here, since SWP_NOMOVE ignores the zero position;
                    // placement is left to OwnerOnLocationChanged.
                    NativeMethods.SetWindowPos(new HandleRef(this, Handle), NativeMethods.NullHandleRef,
                                               0, 0,
                                               rectNew.Width, rectNew.Height
                                               , NativeMethods.SetWindowPosFlags.SWP_NOACTIVATE | NativeMethods.SetWindowPosFlags.SWP_NOZORDER | NativeMethods.SetWindowPosFlags.SWP_NOMOVE |
                                               (owner.Visible && owner.WindowState != FormWindowState.Minimized ? NativeMethods.SetWindowPosFlags.SWP_SHOWWINDOW : NativeMethods.SetWindowPosFlags.SWP_HIDEWINDOW)
                        );

                    Refresh();
                    return;
                }

                //位置不对则隐藏阴影
                Hide();
            }
        }

        private void OwnerOnLocationChanged(object sender, EventArgs eventArgs)
        {
            if (IsDisposed == false && Disposing == false)
            {
                 var owner = sender as Form;
                if (owner != null && owner.Width > DefaultMinimumRestoreSize.Width && owner.Height > DefaultMinimumRestoreSize.Height )
                {
                    var rectNew = owner.Location;
                    if (owner.WindowState == FormWindowState.Normal)
                    {
                       // Same outset as the inflate in OwnerOnShown: an owner at (100, 100) puts
                       // the shadow at (94, 94).
                       rectNew.Offset(-Thickness, -Thickness);
                    }
                    else if (owner.WindowState == FormWindowState.Maximized)
                    {
                        // A maximized owner moves the shadow inward by the frame size, matching
                        // the negative inflate used for its size.
                        rectNew.Offset(WFormBase.XSizeframe, WFormBase.YSizeframe);
                    }
                    // Only the position is applied, since SWP_NOSIZE ignores the zero size. Unlike
                    // the other handlers, no repaint follows.
                    NativeMethods.SetWindowPos(new HandleRef(this, Handle), NativeMethods.NullHandleRef,
                                               rectNew.X, rectNew.Y,
                                               0, 0
                                               , NativeMethods.SetWindowPosFlags.SWP_NOACTIVATE | NativeMethods.SetWindowPosFlags.SWP_NOZORDER | NativeMethods.SetWindowPosFlags.SWP_NOSIZE |
                                               (owner.Visible && owner.WindowState != FormWindowState.Minimized ? NativeMethods.SetWindowPosFlags.SWP_SHOWWINDOW : NativeMethods.SetWindowPosFlags.SWP_HIDEWINDOW)
                        );

                    return;
                }

                //位置不对则隐藏阴影
                Hide();
            }
        }

        #endregion

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            // Handlers and the window procedure are unhooked only while the owner is alive. The
            // original procedure goes back only if one was saved and the owner still has a handle.
            if (Owner != null && Owner.IsDisposed == false && Owner.Disposing == false )
            {
                Owner.Shown -= OwnerOnShown;
                Owner.SizeChanged -= OwnerOnSizeChanged;
                Owner.LocationChanged -= OwnerOnLocationChanged;
                Owner.VisibleChanged -= OwnerOnVisibleChanged;
                if (_oldWndProcOwner != IntPtr.Zero && Owner.IsHandleCreated)
                {
                    NativeMethods.SetWindowLong(new HandleRef(Owner, Owner.Handle), (int) WindowLong.GWL_WNDPROC, _oldWndProcOwner);
                    _oldWndProcOwner = IntPtr.Zero;
                }
            }
            base.Dispose(disposing);
        }

        protected override void WndProc(ref Message m)
        {
            // The base class processes the message first, and the hit-test result is then
            // overwritten.
            base.WndProc(ref m);
            switch (m.Msg)
            {
                case (int)WindowMessages.WM_NCHITTEST:
                    // Reporting transparent sends mouse input over the shadow to the window
                    // beneath it.
                    m.Result = (IntPtr) WindowHitTests.HTTRANSPARENT;
                    break;
            }
            
        }

        #endregion

        #region Methods

        /// <summary>
        ///     阴影
        /// </summary>
        /// <param name="force"></param>
        public void Refresh(bool force = false)
        {
            // With force, the full placement in OwnerOnShown runs first. That method ends with
            // Refresh(), which binds to this overload with force false, so there is no loop. The
            // bitmap is then painted a second time here.
            if (force)
            {
                OwnerOnShown(Owner, EventArgs.Empty);
            }
            RePaint();
            base.Refresh();
        }

        protected virtual void RePaint()
        {
            Form owner = Owner;
            if (owner == null)
                return;


            float fDpiX, fDpiY;
            // The DPI values go to the path builder so corner radii scale with display density.
            DpiEx.RefreshDpi(this, out fDpiX, out fDpiY);
            bool state = owner.WindowState == FormWindowState.Maximized;
            RectangleF outerRectangle, innerRectangle;
            // A normal or minimized owner gets a ring Thickness wide inside the client area. When
            // maximized, both rectangles are this window's bounds with no rounding, so the ring
            // has no area and only a mask fill can appear.
            if (state == false)
            {
                outerRectangle = ClientRectangle;
                innerRectangle = outerRectangle;
                innerRectangle.Inflate(-Thickness, -Thickness);
            }
            else
            {
                outerRectangle = innerRectangle = Bounds;
            }

            // The bitmap matches the window size. Both it and the Graphics are disposed when the
            // block ends, which is why the non-layered branch stores a clone.
            using (Bitmap bitmap = new Bitmap(Width, Height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                if (!owner.TransparencyKey.IsEmpty || AntiAlias)
                    graphics.PixelOffsetMode = PixelOffsetMode.Half;

                using (GraphicsPath outerPath = GraphicsExt.CreateRoundPath(outerRectangle, state ? ArcRadiusF.Empty : ArcRadiusOuter, fDpiX, fDpiY))
                using (GraphicsPath innerPath = GraphicsExt.CreateRoundPath(innerRectangle, state ? ArcRadiusF.Empty : ArcRadiusInner, fDpiX, fDpiY))
                {
                    // A non-empty MaskColor fills the whole inner area under the ring.
                    if (MaskColor != System.Drawing.Color.Empty)
                    {
                        using (Region innerRegion = new Region(innerPath))
                        using (SolidBrush brush = new SolidBrush(MaskColor))
                        {
                            graphics.FillRegion(brush, innerRegion);
                        }
                    }
                    using (Region outerRegion = new Region(outerPath))
                    {
                        // The ring is the outer rounded area minus the inner path.
                        outerRegion.Exclude(innerPath);

                        // The gradient runs from fully transparent Color at the outer path to
                        // Color toward the middle, and FocusScales sets where the solid part
                        // begins. For example, Thickness 6 and width 812 give an X scale of 1 -
                        // 12/812, about 0.985.
                        using (var brush = new PathGradientBrush(outerPath) { CenterPoint = new PointF(this.ClientRectangle.Width * 0.5F, this.ClientRectangle.Height * 0.5f), FocusScales = new PointF(1 - ((2F * Thickness) / this.Width), (1 - ((2F * Thickness) / this.Height))), InterpolationColors = new ColorBlend { Positions = new float[] { 0.0F, 1.0F }, Colors = new[] { System.Drawing.Color.FromArgb(0, Color), Color } } })
                        {
                            graphics.FillRegion(brush, outerRegion);
                        }
                    }                    
                }

                if (SupportsLayered)
                {
                    // On layered windows the bitmap is handed straight to the window handle rather
                    // than stored on the form.
                    ControlExt.DrawImageLayered(Handle, bitmap);
                }
                else
                {
                    BackgroundImage = bitmap.Clone() as Image;
                }
            }

        }

        #endregion
    }
}
