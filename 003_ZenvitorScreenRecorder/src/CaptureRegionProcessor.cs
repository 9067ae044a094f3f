using System.Drawing;
using System.Globalization;

namespace Zenvitor.ScreenRecorder
{
    public static class CaptureRegionProcessor
    {
        /// <summary>
        /// Reads a region saved as "left,top,width,height", such as "100,50,640,480". Text that
        /// is not four whole numbers gives Rectangle.Empty.
        /// </summary>
        public static Rectangle RegionFromStr(string regionStr)
        {
            string[] parts = (regionStr ?? "").Split(',');
            if (parts.Length != 4)
            {
                return Rectangle.Empty;
            }

            int[] values = new int[4];
            for (int i = 0; i < 4; i++)
            {
                if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]))
                {
                    return Rectangle.Empty;
                }
            }
            return new Rectangle(values[0], values[1], values[2], values[3]);
        }
    }
}
