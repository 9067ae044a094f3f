// Stand-in for the global mouse hook (a Windows low-level hook). It reports the mouse over this
// program's own windows only: the messages of those windows are read before they are handled
// (an Application message filter), with the position in screen coordinates. Handled keeps a
// message from its window.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsMouseHook
{
    public enum Buttons
    {
        None,
        Left,
        Right,
        Middle,
    }

    public static class MouseHook
    {
        private const int WM_MOUSEMOVE = 0x200;
        private const int WM_LBUTTONDOWN = 0x201;
        private const int WM_LBUTTONUP = 0x202;
        private const int WM_RBUTTONDOWN = 0x204;
        private const int WM_RBUTTONUP = 0x205;
        private const int WM_MBUTTONDOWN = 0x207;
        private const int WM_MBUTTONUP = 0x208;

        private static readonly Filter filter = new Filter();
        private static bool enabled;

        public class MouseEventArgs : EventArgs
        {
            public MouseEventArgs(Buttons button, int x, int y)
            {
                Button = button;
                X = x;
                Y = y;
            }

            public Buttons Button { get; private set; }

            public int X { get; private set; }

            public int Y { get; private set; }

            public bool Handled { get; set; }
        }

        public static event EventHandler<MouseEventArgs> GlobalMouseDown;

        public static event EventHandler<MouseEventArgs> GlobalMouseMove;

        public static event EventHandler<MouseEventArgs> GlobalMouseUp;

        public static event EventHandler<MouseEventArgs> GlobalMouseClick;

        /// <summary>
        /// Whether the hook keeps every mouse message to itself; the messages here always reach
        /// their windows unless a handler sets Handled.
        /// </summary>
        public static bool Monopolize { get; set; }

        public static bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                {
                    return;
                }
                enabled = value;
                if (enabled)
                {
                    Application.AddMessageFilter(filter);
                }
                else
                {
                    Application.RemoveMessageFilter(filter);
                }
            }
        }

        private class Filter : IMessageFilter
        {
            private Buttons down = Buttons.None;

            public bool PreFilterMessage(ref Message m)
            {
                EventHandler<MouseEventArgs> handler;
                Buttons button;
                bool up = false;
                switch (m.Msg)
                {
                    case WM_MOUSEMOVE:
                        handler = GlobalMouseMove;
                        button = down;
                        break;
                    case WM_LBUTTONDOWN:
                    case WM_RBUTTONDOWN:
                    case WM_MBUTTONDOWN:
                        handler = GlobalMouseDown;
                        button = m.Msg == WM_LBUTTONDOWN ? Buttons.Left : m.Msg == WM_RBUTTONDOWN ? Buttons.Right : Buttons.Middle;
                        down = button;
                        break;
                    case WM_LBUTTONUP:
                    case WM_RBUTTONUP:
                    case WM_MBUTTONUP:
                        handler = GlobalMouseUp;
                        button = m.Msg == WM_LBUTTONUP ? Buttons.Left : m.Msg == WM_RBUTTONUP ? Buttons.Right : Buttons.Middle;
                        up = true;
                        break;
                    default:
                        return false;
                }

                // lParam holds the position in the window's client coordinates.
                long lParam = m.LParam.ToInt64();
                var position = new Point((short)(lParam & 0xFFFF), (short)((lParam >> 16) & 0xFFFF));
                Control window = Control.FromHandle(m.HWnd);
                position = window != null ? window.PointToScreen(position) : Control.MousePosition;

                var args = new MouseEventArgs(button, position.X, position.Y);
                if (handler != null)
                {
                    handler(null, args);
                }
                if (up && button == down)
                {
                    down = Buttons.None;
                    EventHandler<MouseEventArgs> click = GlobalMouseClick;
                    if (click != null)
                    {
                        click(null, new MouseEventArgs(button, position.X, position.Y));
                    }
                }
                return args.Handled;
            }
        }
    }
}
