using System.Drawing;
using Zenvitor.Infrastructure;

namespace Zenvitor.ScreenCaptureImage
{
    /// <summary>
    /// Fonts of the recorder's controls: the program's own (GlobalFonts).
    /// </summary>
    public static class Fonts
    {
        public static Font Font12
        {
            get { return GlobalFonts.Font12; }
        }
    }
}
