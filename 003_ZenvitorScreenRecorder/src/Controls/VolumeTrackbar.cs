/*
 * Replaces the native trackbar's painting with two skin images: a background bar and a thumb.
 * WndProc takes over WM_PAINT, asks the native control for its thumb rectangle, clears the window
 * and draws the bar, then the thumb centered on that rectangle. WM_ERASEBKGND is answered as
 * handled, because the paint step clears the background itself. The native control still tracks
 * position and input; only the look is replaced.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Zenvitor.WinAPI;
using System.Drawing;

namespace Zenvitor.ScreenRecorder.Controls
{
    public class VolumeTrackbar : TrackBar
    {
        private const int WM_USER = 0x400;
        /// <summary>
        /// The trackbar message that fills a RECT with the thumb's bounds in client coordinates.
        /// </summary>
        private const int TBM_GETTHUMBRECT = WM_USER + 25;
        /// <summary>
        /// Set while a custom paint is running. A WM_PAINT that arrives during it goes to the
        /// default handler instead of re-entering.
        /// </summary>
        private bool _bPainting;

        public VolumeTrackbar()
        {
            this.InitializeComponent();
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref RECT lParam);

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case BaseWin32Constant.WM_PAINT:
                    {
                        if (!this._bPainting)
                        {
                            this._bPainting = true;
                            PAINTSTRUCT ps = new PAINTSTRUCT();
                            // BeginPaint/EndPaint frame the drawing as the Win32 paint protocol
                            // needs. ValidateRect marks the area painted, so the same WM_PAINT is
                            // not sent again at once.
                            User32.BeginPaint(m.HWnd, ref ps);

                            DrawTrackBar(m.HWnd);

                            User32.ValidateRect(m.HWnd, ref ps.rcPaint);
                            User32.EndPaint(m.HWnd, ref ps);

                            this._bPainting = false;
                            // A result of 1 tells the caller the message was handled; base.WndProc
                            // is skipped, so the native trackbar does not paint over the skin.
                            m.Result = new IntPtr(1);
                        }
                        else
                        {
                            base.WndProc(ref m);
                        }
                        break;
                    }

                case BaseWin32Constant.WM_ERASEBKGND:
                    {
                        // Reports the background as erased without drawing it; DrawTrackBar clears
                        // with BackColor during WM_PAINT.
                        m.Result = new IntPtr(1);
                        break;
                    }

                default:
                    {
                        base.WndProc(ref m);
                        break;
                    }
            }
        }

        private void DrawTrackBar(IntPtr hWnd)
        {
            RECT rectThumb = new RECT();
            // The thumb position comes from the native control, so the skin thumb follows dragging
            // and keyboard moves.
            SendMessage(hWnd, TBM_GETTHUMBRECT, 0, ref rectThumb);
            Rectangle rc = new Rectangle(rectThumb.Left, rectThumb.Top, rectThumb.Width, rectThumb.Height);

            // Draws through a Graphics on the whole window rather than the paint-structure DC, so
            // it is not clipped to the update region.
            using (Graphics graphics = Graphics.FromHwnd(hWnd))
            {
                graphics.Clear(this.BackColor);

                if (this.Orientation == Orientation.Horizontal)
                {
                    this.DrawHorizontal(graphics, rc);
                }
                else
                {
                    this.DrawVertical(graphics, rc);
                }
            }
        }

        private void DrawHorizontal(Graphics graphics, Rectangle thumbRect)
        {
            Image thumbImg = ResMgr.Table.HVolumeTrackbarThumb;
            // Centers the thumb image on the native thumb. Example: a native thumb at Left 10,
            // Width 11 and an 11px image give image left 10+5-5=10.
            Rectangle thumbBounds = new Rectangle(thumbRect.Left + thumbRect.Width / 2 - thumbImg.Width / 2, thumbRect.Top + thumbRect.Height / 2 - thumbImg.Height / 2, thumbImg.Width, thumbImg.Height);
            int topOffset = DpiProcessor.GetScaledValue(8, ScaleXY.Y);

            Image img = ResMgr.Table.HVolumeTrackbarBackground;
            // The bar spans the client width and sits 8 scaled pixels above the thumb image's top.
            Rectangle rect = new Rectangle(this.ClientRectangle.Left, thumbBounds.Top - topOffset, this.ClientRectangle.Width, img.Height);
            // A negative inflate trims 13 scaled pixels from each end. Unscaled, a 200px-wide
            // client gives a bar from x=13 to 187.
            rect.Inflate(DpiProcessor.GetScaledSize(new Size( -13, 0)));

            // The bar is drawn before the thumb so the thumb is on top.
            graphics.DrawImage(img, rect);
            graphics.DrawImage(thumbImg, thumbBounds);
        }

        private void DrawVertical(Graphics graphics, Rectangle thumbRect)
        {
            Image thumbImg = ResMgr.Table.VVolumeTrackbarThumb;
            Rectangle thumbBounds = new Rectangle(thumbRect.Left + thumbRect.Width / 2 - thumbImg.Width / 2, thumbRect.Top + thumbRect.Height / 2 - thumbImg.Height / 2, thumbImg.Width, thumbImg.Height);
            int leftOffset = DpiProcessor.GetScaledValue(4, ScaleXY.X);
            Image img = ResMgr.Table.VVolumeTrackbarBackground;
            // Vertical layout: the bar sits 4 scaled pixels right of the thumb image's left edge
            // and spans the client height.
            Rectangle rect = new Rectangle(thumbBounds.Left + leftOffset, this.ClientRectangle.Top, img.Width, this.ClientRectangle.Height);
            // Trims 13 scaled pixels from the top and bottom.
            rect.Inflate(DpiProcessor.GetScaledSize(new Size(0, -13)));

            graphics.DrawImage(img, rect);
            graphics.DrawImage(thumbImg, thumbBounds);
        }

        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            this.Size = new System.Drawing.Size(75, 45);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
