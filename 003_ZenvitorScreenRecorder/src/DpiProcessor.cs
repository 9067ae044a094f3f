using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// The axis whose DPI scale a value takes.
    /// </summary>
    public enum ScaleXY
    {
        X,
        Y,
    }

    /// <summary>
    /// Scales 96-DPI layout values to the screen; the program's DpiEx does the work.
    /// </summary>
    public static class DpiProcessor
    {
        public static int GetScaledValue(int value, ScaleXY axis)
        {
            return DpiEx.GetScaledValue(value, axis == ScaleXY.X ? DpiEx.ScaleX : DpiEx.ScaleY);
        }

        public static Size GetScaledSize(int width, int height)
        {
            return DpiEx.GetScaledSize(width, height);
        }

        public static Size GetScaledSize(Size size)
        {
            return DpiEx.GetScaledSize(size);
        }

        public static Point GetScaledPoint(int x, int y)
        {
            return DpiEx.GetScaledPoint(x, y);
        }

        public static Padding GetScaledPadding(int left, int top, int right, int bottom)
        {
            return DpiEx.GetScaledPadding(left, top, right, bottom);
        }
    }
}
