using System.Drawing;

namespace Zenvitor.Infrastructure.Extension
{
    public static class ColorExt
    {
        /// <summary>
        /// The colour as prefix + AABBGGRR in hex, the order of ASS subtitle colours (e.g. "&amp;H00FFFFFF").
        /// </summary>
        public static string ToAbgrString(this Color color, string prefix)
        {
            return string.Format("{0}{1:X2}{2:X2}{3:X2}{4:X2}", prefix, color.A, color.B, color.G, color.R);
        }
    }
}
