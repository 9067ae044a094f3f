using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// The screens together. "All screen" client coordinates are relative to the top left corner
    /// of the rectangle round all screens, the client area of the forms that cover them.
    /// </summary>
    public static class ScreenProcessor
    {
        /// <summary>
        /// The screen with this device name (any case), or null.
        /// </summary>
        public static Screen GetScreenByDeviceName(string deviceName)
        {
            return Screen.AllScreens.FirstOrDefault(screen => string.Equals(screen.DeviceName, deviceName, StringComparison.OrdinalIgnoreCase));
        }

        public static Rectangle GetAllScreenBounds()
        {
            return Screen.AllScreens.Select(screen => screen.Bounds).Aggregate(Rectangle.Union);
        }

        public static Rectangle AllScreenToClient(Rectangle rect)
        {
            Rectangle bounds = GetAllScreenBounds();
            rect.Offset(-bounds.Left, -bounds.Top);
            return rect;
        }

        public static Rectangle ClientToAllScreen(Rectangle rect)
        {
            Rectangle bounds = GetAllScreenBounds();
            rect.Offset(bounds.Left, bounds.Top);
            return rect;
        }

        public static Point ClientToAllScreen(Point point)
        {
            Rectangle bounds = GetAllScreenBounds();
            point.Offset(bounds.Left, bounds.Top);
            return point;
        }
    }
}
