/*
 * A PictureBox with no automatic sizing, margin or padding, a transparent background and an option
 * to ignore the mouse. ExStyleTransparent adds the extended transparent style at window creation
 * and answers every hit test with HTTRANSPARENT, and entering the box resets the parent's cursor.
 */
#region using

using System;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;

#endregion

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImagePictureBox : PictureBox
    {
        public WImagePictureBox()
        {
            AutoSize = false;
            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            Margin = Padding = Padding.Empty;

            BackColor = System.Drawing.Color.Transparent;

            MouseEnter += delegate (object o, EventArgs eventArgs)
                          {
                              // Resets the parent's cursor when the pointer enters; a control
                              // without a parent is left alone.
                              if (o is Control && (o as Control).Parent != null)
                              {
                                  (o as Control).Parent.ResetCursor();
                              }
                          };
        }

        public bool ExStyleTransparent { get; set; }

        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // disable window clip children and clip siblings
                cp.Style &= ~0x06000000;
                // 0x20 is WS_EX_TRANSPARENT. CreateParams is read when the handle is created, so
                // set ExStyleTransparent before that happens.
                cp.ExStyle |= ExStyleTransparent ? 0x00000020 : 0;

                return cp;
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            switch (m.Msg)
            {
                case (int)NativeMethods.WindowMessageID.WM_NCHITTEST:
                    // implement transpong of certain area
                    if (ExStyleTransparent)
                    {
                        // Every point reports HTTRANSPARENT, so mouse input goes to the window
                        // beneath in the same thread; otherwise the base result stays.
                        m.Result = new IntPtr(-1);
                    }
                    break;
            }
        }
    }
}
