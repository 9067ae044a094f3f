using System.Drawing;

namespace Zenvitor.Infrastructure.Extension
{
    /// <summary>
    /// What <see cref="GraphicsExt.DrawRoundRectangle"/> draws: the shape, then its shadow, fill and border.
    /// Lengths are in 96-dpi units and are multiplied by ScaleX/ScaleY.
    /// </summary>
    public class RoundRectangleArgs
    {
        public RoundRectangleArgs()
        {
            ScaleX = 1f;
            ScaleY = 1f;
        }

        public RectangleF Rectangle { get; set; }
        public ArcRadiusF CornerRadius { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }

        public bool DrawBorder { get; set; }
        public Pen BorderPen { get; set; }

        public bool DrawBackground { get; set; }
        public Brush BackgroundBrush { get; set; }

        /// <summary>
        /// The shadow lies inside Rectangle: it fades over ShadowWidth units from ShadowColorOuter at the
        /// edge to ShadowColorInner, and the fill and border are drawn inside it.
        /// </summary>
        public bool DrawShadow { get; set; }
        public float ShadowWidth { get; set; }
        public Color ShadowColorInner { get; set; }
        public Color ShadowColorOuter { get; set; }
    }
}
