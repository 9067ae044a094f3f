using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.WinAPI
{
    /// <summary>
    /// Painting calls for this program's own windows, done through WinForms.
    /// </summary>
    public static class User32
    {
        private static readonly NativeWindow defaultWindow = new NativeWindow();

        /// <summary>
        /// Begins painting the window: its update region is validated (the default window
        /// procedure's answer to WM_PAINT), and rcPaint is its client area.
        /// </summary>
        public static IntPtr BeginPaint(IntPtr hWnd, ref PAINTSTRUCT ps)
        {
            Message paint = Message.Create(hWnd, BaseWin32Constant.WM_PAINT, IntPtr.Zero, IntPtr.Zero);
            defaultWindow.DefWndProc(ref paint);

            Control control = Control.FromHandle(hWnd);
            Rectangle client = control != null ? control.ClientRectangle : Rectangle.Empty;
            ps.rcPaint = new RECT(client.Left, client.Top, client.Right, client.Bottom);
            ps.fErase = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// BeginPaint has validated the whole window already.
        /// </summary>
        public static bool ValidateRect(IntPtr hWnd, ref RECT rect)
        {
            return true;
        }

        public static bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT ps)
        {
            return true;
        }
    }
}
