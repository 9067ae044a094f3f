/*
 * Global holds application-wide values: per-user folders under the roaming application data folder
 * and the temp path, product links read from the exe's appSettings, and one mouse hook over the
 * program's own windows. Folder getters build the path and create the folder on every read. The
 * hook is built along with Global's static fields, on the first use of Global, and registers its
 * message filter at that point. The hook keeps the point and button of the last press between
 * messages. A press sets them, a move may raise a single drag start, and any release clears them.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter
{
    /// <summary>
    /// Application-wide paths, product information and the application mouse hook.
    /// </summary>
    internal static class Global
    {
        /// <summary>
        /// The application data folder and the temp folder both take this name.
        /// </summary>
        public const string AppID = "ZenvitorVideoConverter";

        /// <summary>
        /// Product name and links. The links come from the appSettings of the exe's config file
        /// (ProductUrl, ForumUrl, FAQUrl, SupportUrl, StoreUrl).
        /// </summary>
        public static readonly ProductInfo CommInfo = new ProductInfo();

        /// <summary>
        /// Its constructor adds it as a message filter, so mouse events start with the first use of
        /// Global.
        /// </summary>
        public static readonly AppMouseHook KeyboardMouseHookApp = new AppMouseHook();

        public static string DefaultSubtitleFontFamily
        {
            get { return FontFamily.GenericSansSerif.Name; }
        }

        public static string AppDataDir
        {
            // Reading this creates the folder when it is missing, so callers can write into it at
            // once.
            get { return EnsureDir(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppID)); }
        }

        public static string LogsDir
        {
            get { return EnsureDir(Path.Combine(AppDataDir, "Logs")); }
        }

        public static string LogDir
        {
            get { return EnsureDir(Path.Combine(AppDataDir, "Log")); }
        }

        public static string TempDir
        {
            get { return EnsureDir(Path.Combine(Path.GetTempPath(), AppID)); }
        }

        public static string FFmpegFontsDataDir
        {
            get { return EnsureDir(Path.Combine(AppDataDir, "Fonts")); }
        }

        public static string SettingsFile
        {
            // Only the folder is created here; the file itself may not exist yet.
            get { return Path.Combine(AppDataDir, "Settings.ini"); }
        }

        public static string DownloadListFile
        {
            get { return Path.Combine(AppDataDir, "Downloads.xml"); }
        }

        public static string OrderPage
        {
            get { return CommInfo.StoreUrl; }
        }

        public static string RenewPage
        {
            get { return CommInfo.StoreUrl; }
        }

        private static string EnsureDir(string dir)
        {
            // Missing parent folders are created too, and an existing folder is left alone. A
            // failure such as denied access throws out of the getter that called this.
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal class ProductInfo
        {
            public string Name
            {
                get { return "Zenvitor Video Converter"; }
            }

            public string ProductUrl { get { return Url("ProductUrl"); } }
            public string ForumUrl { get { return Url("ForumUrl"); } }
            public string FAQUrl { get { return Url("FAQUrl"); } }
            public string SupportUrl { get { return Url("SupportUrl"); } }
            public string StoreUrl { get { return Url("StoreUrl"); } }

            private static string Url(string key)
            {
                // A missing key gives an empty string rather than null, so OrderPage and RenewPage
                // are empty too.
                return ConfigurationManager.AppSettings[key] ?? string.Empty;
            }
        }

        /// <summary>
        /// The mouse events of every window of this application, in screen coordinates. Built on a
        /// message filter, so it sees the mouse over the program's own windows only.
        /// </summary>
        internal class AppMouseHook : IMessageFilter
        {
            private const int WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202,
                WM_RBUTTONDOWN = 0x204, WM_RBUTTONUP = 0x205, WM_MBUTTONDOWN = 0x207, WM_MBUTTONUP = 0x208;

            /// <summary>
            /// Null while no button is held. A press sets it and any release clears it.
            /// </summary>
            private Point? _downPoint;
            private MouseButtons _downButton;
            private bool _dragging;

            public AppMouseHook()
            {
                Application.AddMessageFilter(this);
            }

            public event MouseEventHandler MouseMove;
            public event MouseEventHandler MouseDown;
            public event MouseEventHandler MouseUp;
            public event MouseEventHandler MouseDragStarted;

            /// <summary>
            /// Every path returns false, so each message still reaches its window after the events
            /// are raised.
            /// </summary>
            public bool PreFilterMessage(ref Message m)
            {
                MouseButtons button;
                switch (m.Msg)
                {
                    case WM_MOUSEMOVE:
                        // The cursor position is read in screen coordinates, which is the space
                        // every event of this hook uses.
                        var p = Control.MousePosition;
                        MouseMove?.Invoke(this, new MouseEventArgs(Control.MouseButtons, 0, p.X, p.Y, 0));
                        if (_downPoint.HasValue && !_dragging)
                        {
                            var drag = SystemInformation.DragSize;
                            // The box is DragSize around the press point. With a 4x4 size and a
                            // press at (100,100), the box spans x 98 to 101, so a move to
                            // (102,100) starts the drag.
                            var r = new Rectangle(_downPoint.Value.X - drag.Width / 2, _downPoint.Value.Y - drag.Height / 2, drag.Width, drag.Height);
                            if (!r.Contains(p))
                            {
                                _dragging = true;
                                // The drag start is raised once per press and carries the press
                                // point and button, not the current point.
                                MouseDragStarted?.Invoke(this, new MouseEventArgs(_downButton, 0, _downPoint.Value.X, _downPoint.Value.Y, 0));
                            }
                        }
                        return false;
                    case WM_LBUTTONDOWN: button = MouseButtons.Left; break;
                    case WM_RBUTTONDOWN: button = MouseButtons.Right; break;
                    case WM_MBUTTONDOWN: button = MouseButtons.Middle; break;
                    case WM_LBUTTONUP:
                    case WM_RBUTTONUP:
                    case WM_MBUTTONUP:
                        button = m.Msg == WM_LBUTTONUP ? MouseButtons.Left : m.Msg == WM_RBUTTONUP ? MouseButtons.Right : MouseButtons.Middle;
                        _downPoint = null;
                        _dragging = false;
                        var up = Control.MousePosition;
                        MouseUp?.Invoke(this, new MouseEventArgs(button, 1, up.X, up.Y, 0));
                        return false;
                    default:
                        return false;
                }
                // Only the three press cases reach this line. A second press while a button is
                // held replaces the stored point and button.
                var down = Control.MousePosition;
                _downPoint = down;
                _downButton = button;
                _dragging = false;
                MouseDown?.Invoke(this, new MouseEventArgs(button, 1, down.X, down.Y, 0));
                return false;
            }
        }
    }
}
