using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zenvitor.Infrastructure;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Text box that can hide its caret (read-only logs and paths) and show a grey watermark while
    /// it is empty and has no focus.
    /// </summary>
    public class WImageTextBox : TextBox
    {
        private const int WM_PAINT = 0x000F;

        private string _watermark;

        [DllImport("user32.dll", EntryPoint = "HideCaret", ExactSpelling = true)]
        private static extern bool NativeHideCaret(IntPtr hWnd);

        /// <summary>
        /// Hides the caret whenever the box gets the focus or is clicked.
        /// </summary>
        public bool HideCaret { get; set; }

        public WImageTextBox()
        {
            Font = GlobalFonts.Font12;
            Margin = Padding.Empty;
        }

        /// <summary>
        /// Text drawn in grey while the box is empty and unfocused; null or empty removes it.
        /// </summary>
        public void SetWatermark(string watermark)
        {
            _watermark = watermark;
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            HideCaretIfAsked();
            if (!string.IsNullOrEmpty(_watermark))
                Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (!string.IsNullOrEmpty(_watermark))
                Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            HideCaretIfAsked();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (!string.IsNullOrEmpty(_watermark))
                Invalidate();
        }

        private void HideCaretIfAsked()
        {
            if (HideCaret && IsHandleCreated)
            {
                NativeHideCaret(Handle);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && !string.IsNullOrEmpty(_watermark) && TextLength == 0 && !Focused)
            {
                using (var g = Graphics.FromHwnd(Handle))
                {
                    TextRenderer.DrawText(g, _watermark, Font, ClientRectangle, SystemColors.GrayText,
                        TextFormatFlags.Left | TextFormatFlags.Top | TextFormatFlags.NoPrefix
                        | (Multiline ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine));
                }
            }
        }
    }
}
