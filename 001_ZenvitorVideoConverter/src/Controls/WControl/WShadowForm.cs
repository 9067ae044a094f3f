/*
 * Draws a soft, click-through shadow around an owner form in a separate borderless window that
 * follows the owner. The constructor subscribes to the owner's Shown, SizeChanged, LocationChanged
 * and VisibleChanged events. These handlers move, resize, show or hide the shadow, and hide it
 * whenever the owner is not larger than the minimum size. On the first qualifying Shown, the
 * owner's window procedure is replaced so that a minimize command also hides the shadow. Dispose
 * puts that procedure back. RePaint renders a gradient ring into a bitmap and applies it either as
 * a layered-window image or as a background image keyed to a transparency color.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.FastReflection;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Properties;

namespace Zenvitor.VideoConverter.Controls.WControl
{
     /// <summary>
     /// Shadow Form
     /// </summary>
     public class WShadowForm : Form
     {
         /// <summary>
         /// Win32 window style, message, hit-test, window-long index and SetWindowPos flag values
         /// used by CreateParams, the owner's window procedure, WndProc and the owner event
         /// handlers.
         /// </summary>
         private const int WsPopup = unchecked((int)0x80000000);
         private const int WsExTransparent = 0x20;
         private const int WsExLayered = 0x80000;
         private const int WsExNoActivate = 0x08000000;
         private const int WmSysCommand = 0x112;
         private const int WmNcHitTest = 0x84;
         private const int ScMinimize = 0xF020;
         private const int HtTransparent = -1;
         private const int GwlWndProc = -4;
         private const int SwpNoSize = 0x1;
         private const int SwpNoMove = 0x2;
         private const int SwpNoZOrder = 0x4;
         private const int SwpNoActivate = 0x10;
         private const int SwpShowWindow = 0x40;
         private const int SwpHideWindow = 0x80;

         /// <summary>
         ///系统能否支持透明窗口
         /// </summary>
         public static bool SupportsLayered { get; private set; }

         /// <summary>
         /// Non-public Active property of the form
         /// </summary>
         private static readonly PropertyInfo PtrActive;

         /// <summary>
         /// The minimum owner window size, i.e. the shadow is only shown while the owner window is larger than 160 x 50
         /// </summary>
         public readonly Size DefaultMinimumRestoreSize = new Size(160, 50);

         /// <summary>
         /// Corner radius
         /// </summary>
         public ArcRadiusF CornerRadius { get; set; }

         /// <summary>
         /// Rounded radius fine-tuning
         /// </summary>
         public ArcRadiusF CornerRadiusAdjust { get; set; }
         /// <summary>
         /// Outer rounded radius coefficient, adjusting the threshold of the ratio of the inner arc and curvature (1.0) or so
         /// </summary>
         public float CornerRadiusFactor { get; set; }

         /// <summary>
         /// Width of the shadow
         /// </summary>
         public int Thickness { get; set; }

         /// <summary>
         /// Shadow Form color
         /// </summary>
         public Color Color { get; set; }         

         /// <summary>
         /// Achieve performance in transparent areas together with an antialiased edge detection (in GDI +)
         /// </summary>
         public bool AntiAlias { get; set; }

         /// <summary>
         /// Corner radius of the inner border of the shadow area
         /// </summary>
         private ArcRadiusF ArcRadiusInner
         {
             get
             {
                 // Without a transparency key on the owner and with AntiAlias off, three inner
                 // corners are enlarged. For example, corner radii of 4 become 4, 6, 6 and 8.
                 if (Owner.TransparencyKey.IsEmpty && !AntiAlias)
                     return new ArcRadiusF(CornerRadius.LeftTop, CornerRadius.RightTop + 2, CornerRadius.LeftBottom + 2,
                                           CornerRadius.RightBottom + 4);
                 else return CornerRadius;
             }
         }

         /// <summary>
         /// Corner radius of the outer border of the shadow area
         /// </summary>
         private ArcRadiusF ArcRadiusOuter
         {
             get
             {
                 // Each outer radius is the inner corner radius times CornerRadiusFactor, plus
                 // Thickness, plus that corner's adjustment. For example, with factor 1, Thickness
                 // 6 and adjustment 3, a radius of 4 gives 4 + 6 + 3 = 13. The same +2, +2, +4
                 // extras as the inner arc apply when there is no transparency key and AntiAlias
                 // is off.
                 return new ArcRadiusF(
                     CornerRadius.LeftTop*CornerRadiusFactor + Thickness + CornerRadiusAdjust.LeftTop,
                     CornerRadius.RightTop*CornerRadiusFactor + Thickness + CornerRadiusAdjust.RightTop + (Owner.TransparencyKey.IsEmpty && !AntiAlias ? 2 : 0),
                     CornerRadius.LeftBottom*CornerRadiusFactor + Thickness + CornerRadiusAdjust.LeftBottom + (Owner.TransparencyKey.IsEmpty && !AntiAlias ? 2 : 0),
                     CornerRadius.RightBottom*CornerRadiusFactor + Thickness + CornerRadiusAdjust.RightBottom + (Owner.TransparencyKey.IsEmpty && !AntiAlias ? 4 : 0)
                     );
             }
         }

         /// <summary>
         /// Kept in a field so the delegate stays reachable for as long as the owner's native
         /// window procedure points at it.
         /// </summary>
         private readonly NativeMethods.WndProc _wndProcOwner;
         /// <summary>
         /// Zero until OwnerOnShown installs the replacement procedure. The zero check there stops
         /// the procedure from being installed twice, and Dispose uses this value to restore the
         /// original.
         /// </summary>
         private IntPtr _oldWndProcOwner;

         private Color _maskColor;
         /// <summary>
         /// Take precedence over fill color shadow
         /// </summary>
         public Color MaskColor
         {
             get { return _maskColor; }
             set
             {
                 var lastMaskColor = _maskColor;
                 _maskColor = value;
                 // Redraws only on a real change. Refresh() here resolves to this class's
                 // Refresh(bool) with force false, so the shadow bitmap is rebuilt.
                 if (lastMaskColor != value) Refresh();
             }
         }

         protected override CreateParams CreateParams
         {
             get
             {
                 var cp = base.CreateParams;
                 // Popup style with the no-activate and transparent extended styles keeps the
                 // shadow from taking focus and lets mouse input pass through. The layered style
                 // is added only where layered windows are supported.
                 cp.Style |= WsPopup;
                 cp.ExStyle |= WsExNoActivate | WsExTransparent
                                     | (SupportsLayered ? WsExLayered : 0);
                 return cp;
             }
         }

         public bool Active
         {
             get
             {
                 // Reads Form's non-public Active property through reflection. A null result is
                 // treated as false.
                 var value = PtrActive.FastGetValue(this) as bool? ?? false;
                 return value;
             }
             set
             {
                 PtrActive.FastSetValue(this, value);
             }
         }

         static WShadowForm()
         {
             PtrActive = typeof(Form)
             .GetProperty("Active", BindingFlags.NonPublic | BindingFlags.Instance);

             // OSFeature returns a non-null version when layered windows are available. That
             // result decides between layered drawing and the TransparencyKey fallback.
             SupportsLayered =
                 OSFeature.Feature.GetVersionPresent(OSFeature.LayeredWindows) != null;
         }

         /// <summary>
         /// Initialize the new shadow form
         /// </summary>
         /// <param name="ownerForm">Window that gets the shadow.</param>
         public WShadowForm(Form ownerForm)
         {
             if (ownerForm == null) throw new ArgumentNullException("ownerForm");
             // Owner must be set first, because TopMost and the event subscriptions below read it.
             Owner = ownerForm;

             #region Initialization parameters
             CornerRadiusFactor = 1.0f;
             CornerRadius = new ArcRadius(4);
             CornerRadiusAdjust = new ArcRadius(3);
             Thickness = 6;
             Color = Color.FromArgb(64, Color.Black);
             AntiAlias = true;
             #endregion

            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;  
            FormBorderStyle = FormBorderStyle.None; 
            TopMost = Owner.TopMost;
            Font = GlobalFonts.Font12;
            DoubleBuffered = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            this.SetScaleMode(AutoScaleMode.Dpi);
            Margin = Padding = Padding.Empty;
            if (!SupportsLayered)
            {
                BackgroundImageLayout = ImageLayout.Stretch;
                // Without layered windows, pixels in the background color become see-through, and
                // RePaint's bitmap is shown as a stretched background image.
                TransparencyKey = BackColor;
            }

             _wndProcOwner = (hWnd, msg, wParam, lParam) =>
             {
                 // A minimize system command hides the shadow. Every message, including that one,
                 // is still passed on to the owner's previous procedure so the owner behaves as
                 // before.
                 if (msg == WmSysCommand)
                 {
                     var command = wParam.ToInt32();
                     if (command == ScMinimize)
                     {
                         Hide();
                     }
                 }
                 return NativeMethods.CallWindowProc(_oldWndProcOwner, hWnd, msg, wParam, lParam);
             };

             Owner.Shown += OwnerOnShown;
             Owner.SizeChanged += OwnerOnSizeChanged;
             Owner.LocationChanged += OwnerOnLocationChanged;
             Owner.VisibleChanged += OwnerOnVisibleChanged;
             
         }

         private void OwnerOnVisibleChanged(object sender, EventArgs eventArgs)
         {
             // Keeps the shadow's visibility equal to the owner's, unless the shadow is already
             // being torn down.
             if (IsDisposed || Disposing) return;
             var ownerForm = sender as Form;
             if (ownerForm != null) Visible = ownerForm.Visible;
         }

         private void OwnerOnShown(object sender, EventArgs eventArgs)
         {
             if (IsDisposed || Disposing) return;
             var ownerForm = sender as Form;
             // The shadow is placed only when the owner is strictly wider than 160 and taller than
             // 50. Otherwise it is hidden.
             if (ownerForm != null && ownerForm.Width > DefaultMinimumRestoreSize.Width && ownerForm.Height > DefaultMinimumRestoreSize.Height)
             {
                 if (_oldWndProcOwner == IntPtr.Zero)
                     _oldWndProcOwner = NativeMethods.SetWindowLong(new HandleRef(ownerForm, ownerForm.Handle),
                                                                    GwlWndProc, _wndProcOwner);
                 var bounds = ownerForm.Bounds;
                 switch (ownerForm.WindowState)
                 {
                     case FormWindowState.Normal:
                         // In the normal state, the shadow extends Thickness beyond each edge. For
                         // example, an owner at (100,100) sized 800x600 with Thickness 6 gives a
                         // shadow at (94,94) sized 812x612. A minimized owner keeps its bounds
                         // unchanged.
                         bounds.Inflate(Thickness, Thickness);
                         break;
                     case FormWindowState.Maximized:
                         // When maximized, the bounds shrink by the WFormBase frame sizes instead
                         // of growing.
                         bounds.Inflate(-WFormBase.XSizeframe, -WFormBase.YSizeframe);
                         break;
                 }
                 // Moves and sizes the shadow in one call without changing z-order or activating
                 // it. The window is shown only while the owner is visible and not minimized, and
                 // hidden otherwise.
                 NativeMethods.SetWindowPos(new HandleRef(this, Handle), NativeMethods.NullHandleRef, bounds.Left, bounds.Top, bounds.Width, bounds.Height, (NativeMethods.SetWindowPosFlags)(SwpNoZOrder | SwpNoActivate | ((ownerForm.Visible && ownerForm.WindowState != FormWindowState.Minimized) ? SwpShowWindow : SwpHideWindow)));
                 // Rebuilds the bitmap for the new size through this class's Refresh(bool).
                 Refresh();
             }
             else
             {
                 Hide();
             }
         }

         private void OwnerOnSizeChanged(object sender, EventArgs eventArgs)
         {
             if (IsDisposed || Disposing) return;
             var ownerForm = sender as Form;
             if (ownerForm != null && ownerForm.Width > DefaultMinimumRestoreSize.Width && ownerForm.Height > DefaultMinimumRestoreSize.Height)
             {
                 var bounds = ownerForm.Bounds;
                 switch (ownerForm.WindowState)
                 {
                     case FormWindowState.Normal:
                         bounds.Inflate(Thickness, Thickness);
                         break;
                     case FormWindowState.Maximized:
                         bounds.Inflate(-WFormBase.XSizeframe, -WFormBase.YSizeframe);
                         break;
                 }
                 // Same sizing rule as OwnerOnShown, but with the no-move flag, so only width and
                 // height change and the position is left to OwnerOnLocationChanged.
                 NativeMethods.SetWindowPos(new HandleRef(this, Handle), NativeMethods.NullHandleRef, 0, 0, bounds.Width, bounds.Height, (NativeMethods.SetWindowPosFlags)(SwpNoZOrder | SwpNoActivate | SwpNoMove | ((ownerForm.Visible && ownerForm.WindowState != FormWindowState.Minimized) ? SwpShowWindow : SwpHideWindow)));
                 Refresh();
             }
             else
             {
                 Hide();
             }
         }

         private void OwnerOnLocationChanged(object sender, EventArgs eventArgs)
         {
             if (IsDisposed || Disposing) return;
             var ownerForm = sender as Form;
             if (ownerForm != null && ownerForm.Width > DefaultMinimumRestoreSize.Width && ownerForm.Height > DefaultMinimumRestoreSize.Height)
             {
                 
                 // The location is offset to match the inflate rule: -Thickness on each axis when
                 // normal, and plus the WFormBase frame sizes when maximized.
                 var origin = ownerForm.Location;
                 switch (ownerForm.WindowState)
                 {
                     case FormWindowState.Normal:
                         origin.Offset(-Thickness,-Thickness);
                         break;
                     case FormWindowState.Maximized:
                         origin.Offset(WFormBase.XSizeframe, WFormBase.YSizeframe);
                         break;
                 }
                 // With the no-size flag, only the position changes. No repaint is done because
                 // the bitmap's size is unchanged.
                 NativeMethods.SetWindowPos(new HandleRef(this, Handle), NativeMethods.NullHandleRef, origin.X, origin.Y, 0, 0, (NativeMethods.SetWindowPosFlags)(SwpNoZOrder | SwpNoActivate | SwpNoSize | ((ownerForm.Visible && ownerForm.WindowState != FormWindowState.Minimized) ? SwpShowWindow : SwpHideWindow)));
             }
             else
             {
                 Hide();
             }
         }

         protected override void Dispose(bool disposing)
         {
             // Handlers are removed only while the owner is still alive.
             if (Owner != null && !Owner.IsDisposed && !Owner.Disposing)
             {
                 Owner.Shown -= OwnerOnShown;
                 Owner.SizeChanged -= OwnerOnSizeChanged;
                 Owner.LocationChanged -= OwnerOnLocationChanged;
                 Owner.VisibleChanged -= OwnerOnVisibleChanged;
             }

             // The owner's previous window procedure is put back while its window still exists.
             if (_oldWndProcOwner != IntPtr.Zero && Owner != null && Owner.IsHandleCreated)
                 NativeMethods.SetWindowLong(new HandleRef(Owner, Owner.Handle), GwlWndProc, _oldWndProcOwner);

             base.Dispose(disposing);
         }

         protected override void WndProc(ref Message m)
         {
             base.WndProc(ref m);
             switch (m.Msg)
             {
                 case WmNcHitTest:
                     // After default processing, every hit test reports transparent, so clicks
                     // over the shadow go to the window beneath it.
                     m.Result = new IntPtr(HtTransparent);
                     break;
             }
         }

         public void Refresh(bool force = false)
         {
             // A forced refresh first repeats the Shown logic so the shadow is repositioned and
             // resized, and the procedure is installed if it is not yet.
             if (force) OwnerOnShown(Owner, EventArgs.Empty);
             RePaint();
             base.Refresh();
         }

         protected virtual void RePaint()
         {
             var ownerWindow = Owner;
             if (ownerWindow == null) return;

             float dpiWidthFactor, dpiHeightFactor;
             // The DPI factors are passed to the round-path builder so the corner radii scale with
             // the display.
             DpiEx.RefreshDpi(this, out dpiWidthFactor, out dpiHeightFactor);

             bool isMaximized = ownerWindow.WindowState == FormWindowState.Maximized;
             RectangleF rectInner, rectOuter;
             if (!isMaximized)
             {
                 // The ring runs from the client edge inward by Thickness. When maximized, both
                 // rectangles are the same and the radii are empty, so the excluded ring is empty
                 // and only the mask fill can draw.
                 rectOuter = ClientRectangle;
                 rectInner = rectOuter;
                 rectInner.Inflate(-Thickness, -Thickness);
             }
             else rectOuter = rectInner = Bounds;
             using (var bitmap = new Bitmap(Width, Height))
             using (var graphics = Graphics.FromImage(bitmap))
             {
                 graphics.SmoothingMode = SmoothingMode.AntiAlias;
                 // Half-pixel offset is used when the owner has a transparency key or AntiAlias is
                 // on.
                 if (!ownerWindow.TransparencyKey.IsEmpty || AntiAlias) graphics.PixelOffsetMode = PixelOffsetMode.Half;
                 using (var pathBoundary = GraphicsExt.CreateRoundPath(rectOuter, isMaximized ? ArcRadiusF.Empty : ArcRadiusOuter, dpiWidthFactor, dpiHeightFactor))
                 using (var pathShadow = GraphicsExt.CreateRoundPath(rectInner, isMaximized ? ArcRadiusF.Empty : ArcRadiusInner, dpiWidthFactor, dpiHeightFactor))
                 {
                     // MaskColor fills the inner area first, before the shadow ring is drawn
                     // around it.
                     if (MaskColor != Color.Empty) using (var region = new Region(pathShadow))
                     using (var brush = new SolidBrush(MaskColor)) graphics.FillRegion(brush, region);
                     using (var region = new Region(pathBoundary))
                     {
                         region.Exclude(pathShadow);
                         // The gradient goes from fully transparent at the outer boundary
                         // (position 0) to Color at the centre (position 1). FocusScales start the
                         // solid part near the inner edge. For example, with Width 812 and
                         // Thickness 6, the horizontal scale is 1 - 12/812 ≈ 0.985.
                         using (var pathGradientBrush = new PathGradientBrush(pathBoundary)
                         {
                             CenterPoint = new PointF(ClientRectangle.Width * 0.5f, ClientRectangle.Height * 0.5f),
                             FocusScales = new PointF(1 - 2f * Thickness / Width, 1 - 2f * Thickness / Height),
                             InterpolationColors = new ColorBlend
                             {
                                 Positions = new[] { 0f, 1f },
                                 Colors = new[] { Color.FromArgb(0, Color), Color }
                             },
                         })
                             graphics.FillRegion(pathGradientBrush, region);
                     }
                 }

            
                 // The bitmap is disposed when the using block ends, so the fallback path stores a
                 // clone as the background image.
                 if (SupportsLayered)
                     ControlExt.DrawImageLayered(Handle, bitmap);
                 else
                     BackgroundImage = bitmap.Clone() as Image;
             }
         }
     }
}
