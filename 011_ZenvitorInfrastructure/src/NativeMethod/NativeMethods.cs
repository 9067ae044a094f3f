using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zenvitor.Infrastructure.NativeMethod
{
    /// <summary>
    /// Window functions. Those that act on this program's own windows go through WinForms;
    /// hotkeys, atoms and window-procedure hooks are the Windows API (user32/kernel32), which
    /// on Linux is the stand-in in stubs/Win32 (mapped in the exe's .config).
    /// </summary>
    public static class NativeMethods
    {
        public static readonly HandleRef NullHandleRef = new HandleRef(null, IntPtr.Zero);

        /// <summary>Form's protected ShowWithoutActivation.</summary>
        private static readonly PropertyInfo ShowWithoutActivation = typeof(Form).GetProperty("ShowWithoutActivation", BindingFlags.Instance | BindingFlags.NonPublic);

        public delegate IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        #region Window functions (WinForms)

        /// <summary>
        /// The handle of this program's active form (without a window manager, the form that
        /// holds the keyboard focus), or zero.
        /// </summary>
        public static IntPtr GetActiveWindow()
        {
            // Without a window manager X activates nothing: then the newest shown form of this
            // thread, as Windows keeps one active window per thread. A form shown without
            // activation (an overlay, which Mono gives the focus all the same) never becomes it.
            var forms = Application.OpenForms.OfType<Form>().Where(f => f.IsHandleCreated && !(bool)ShowWithoutActivation.GetValue(f, null));
            var form = Form.ActiveForm ?? forms.FirstOrDefault(f => f.ContainsFocus)
                ?? forms.LastOrDefault(f => f.Visible && !f.InvokeRequired);
            return form != null ? form.Handle : IntPtr.Zero;
        }

        /// <summary>The handle of this program's form that has the focus, or zero.</summary>
        public static IntPtr GetForegroundWindow()
        {
            return GetActiveWindow();
        }

        /// <summary>Activates the form of the control.</summary>
        public static bool SetForegroundWindow(Control control)
        {
            var form = control as Form ?? (control != null ? control.FindForm() : null);
            if (form == null)
            {
                return false;
            }
            form.Activate();
            return true;
        }

        /// <summary>Puts the control's window above the others.</summary>
        public static bool SetTopMost(Control control)
        {
            if (control == null)
            {
                return false;
            }
            var form = control as Form;
            if (form != null)
            {
                form.TopMost = true;
            }
            else
            {
                control.BringToFront();
            }
            return true;
        }

        /// <summary>
        /// Shows the control, or hides it when the flags hold Hide. The animation itself is not
        /// played.
        /// </summary>
        public static bool AnimateWindow(Control control, int time, AnimateWindows flags)
        {
            if (control == null)
            {
                return false;
            }
            var show = (flags & AnimateWindows.Hide) == 0;
            if (control.Visible != show)
            {
                control.Visible = show;
            }
            return true;
        }

        /// <summary>The screen rectangle of one of this program's windows.</summary>
        public static bool GetWindowRect(IntPtr hWnd, ref RECT rect)
        {
            var control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            var bounds = control.Parent == null ? control.Bounds : control.Parent.RectangleToScreen(control.Bounds);
            rect = new RECT { Left = bounds.Left, Top = bounds.Top, Right = bounds.Right, Bottom = bounds.Bottom };
            return true;
        }

        /// <summary>Moves, sizes, shows or hides one of this program's windows.</summary>
        public static bool SetWindowPos(HandleRef hWnd, HandleRef hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags)
        {
            var control = Control.FromHandle(hWnd.Handle);
            if (control == null)
            {
                return false;
            }
            var move = (flags & SetWindowPosFlags.SWP_NOMOVE) == 0;
            var size = (flags & SetWindowPosFlags.SWP_NOSIZE) == 0;
            if (move && size)
            {
                control.SetBounds(x, y, cx, cy);
            }
            else if (move)
            {
                control.Location = new Point(x, y);
            }
            else if (size)
            {
                control.Size = new Size(cx, cy);
            }
            if ((flags & SetWindowPosFlags.SWP_SHOWWINDOW) != 0 && !control.Visible)
            {
                control.Visible = true;
            }
            else if ((flags & SetWindowPosFlags.SWP_HIDEWINDOW) != 0 && control.Visible)
            {
                control.Visible = false;
            }
            return true;
        }

        #endregion

        #region Windows API

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW", ExactSpelling = true)]
        public static extern IntPtr SetWindowLong(HandleRef hWnd, int nIndex, WndProc newProc);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW", ExactSpelling = true)]
        public static extern IntPtr SetWindowLong(HandleRef hWnd, int nIndex, IntPtr newProc);

        [DllImport("user32.dll", EntryPoint = "CallWindowProcW", ExactSpelling = true)]
        public static extern IntPtr CallWindowProc(IntPtr prevWndFunc, IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, HotKeyModifiers fsModifiers, uint vk);

        [DllImport("user32.dll", ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("kernel32.dll", EntryPoint = "AddAtomW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern ushort AddAtom(string lpString);

        [DllImport("kernel32.dll", EntryPoint = "FindAtomW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern ushort FindAtom(string lpString);

        #endregion

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public static implicit operator Rectangle(RECT rect)
            {
                return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
            }
        }

        /// <summary>
        /// WM_NCHITTEST results. The 001 and 004 controls name them differently, so both name
        /// sets are here with equal values. Invalid and NONE are the "no zone" state that a new
        /// (zeroed) field holds, like HTNOWHERE.
        /// </summary>
        public enum HitTests
        {
            HTNOWHERE = 0,
            HTCLIENT = 1,
            HTTOP = 12,
            HTBOTTOM = 15,
            HTLEFT = 10,
            HTRIGHT = 11,
            HTTOPLEFT = 13,
            HTTOPRIGHT = 14,
            HTBOTTOMLEFT = 16,
            HTBOTTOMRIGHT = 17,
            NONE = HTNOWHERE,

            NoWhere = HTNOWHERE,
            Invalid = HTNOWHERE,
            Transparent = -1,
            Client = HTCLIENT,
            Caption = 2,
            Top = HTTOP,
            Bottom = HTBOTTOM,
            Left = HTLEFT,
            Right = HTRIGHT,
            TopLeft = HTTOPLEFT,
            TopRight = HTTOPRIGHT,
            BottomLeft = HTBOTTOMLEFT,
            BottomRight = HTBOTTOMRIGHT,
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOZORDER = 0x0004,
            SWP_NOACTIVATE = 0x0010,
            SWP_SHOWWINDOW = 0x0040,
            SWP_HIDEWINDOW = 0x0080,
        }

        [Flags]
        public enum HotKeyModifiers : uint
        {
            MOD_ALT = 0x0001,
            MOD_CONTROL = 0x0002,
            MOD_SHIFT = 0x0004,
            MOD_NOREPEAT = 0x4000,
        }

        /// <summary>
        /// AnimateWindow flags (AW_*). The direction and effect bits come from PopupAnimations.
        /// </summary>
        [Flags]
        public enum AnimateWindows : uint
        {
            Hide = 0x00010000,
        }

        [Flags]
        public enum WindowExStyles
        {
            Transparent = 0x00000020,
            NoActivate = 0x08000000,
        }

        public enum ExStyle
        {
            WS_EX_TRANSPARENT = 0x00000020,
        }

        public enum WindowMessageID
        {
            WM_NCHITTEST = 0x0084,
        }

        public enum WM
        {
            NCHITTEST = 0x0084,
        }
    }
}
