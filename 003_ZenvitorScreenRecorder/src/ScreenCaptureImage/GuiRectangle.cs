using System.Drawing;

namespace Zenvitor.ScreenCaptureImage
{
    public static class GuiRectangle
    {
        /// <summary>
        /// The rectangle with a negative width or height turned round, so it keeps its area:
        /// (10, 10, -4, 5) gives (6, 10, 4, 5).
        /// </summary>
        public static Rectangle GetGuiRectangle(int x, int y, int w, int h)
        {
            if (w < 0)
            {
                x += w;
                w = -w;
            }
            if (h < 0)
            {
                y += h;
                h = -h;
            }
            return new Rectangle(x, y, w, h);
        }
    }
}
