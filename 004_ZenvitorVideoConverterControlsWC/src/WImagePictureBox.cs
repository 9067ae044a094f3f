/*
 * Provides a PictureBox with no padding or margin, a transparent back colour and no focus cues.
 * ExStyleTransparent can add the transparent extended window style and make hit-testing let the
 * mouse fall through to the windows beneath. When the mouse enters, the parent's cursor is reset.
 */
#region Using Directives

using System.Windows.Forms;

using Zenvitor.Infrastructure;

#endregion

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImagePictureBox : PictureBox
    {
        public bool ExStyleTransparent { get; set; }

        protected override bool ShowFocusCues { get { return false; } }

        public WImagePictureBox()
        {
            AutoSize = false;
            Font = GlobalFonts.Font12;

            DoubleBuffered = ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);

            Margin = Padding = Padding.Empty;
            BackColor = System.Drawing.Color.Transparent;

            // Resets the parent's cursor whenever the mouse enters, so a cursor the parent had
            // set, such as a sizing cursor, does not carry over.
            MouseEnter += (o, eventArgs) =>
            {
                if (o is Control && (o as Control).Parent != null)
                    (o as Control).Parent.ResetCursor();
            };
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.Style &= ~0x06000000;

                // CreateParams is read when the handle is created, so changing ExStyleTransparent
                // later only affects this style after the handle is recreated.
                cp.ExStyle |= ExStyleTransparent ? 0x20 : 0;
                return cp;
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // Unlike the style above, this check runs on every hit-test, so it follows the current
            // value of the property.
            if (m.Msg == 0x84)
                if (ExStyleTransparent)
                    m.Result = new System.IntPtr(-1);
        }
    }
}
