using System.Drawing;

namespace Zenvitor.Infrastructure
{
    /// <summary>
    /// Two colours of a linear gradient; a single colour gives a plain fill (ColorA equals ColorB).
    /// </summary>
    public class ColorLinearGradient
    {
        public ColorLinearGradient(Color color)
            : this(color, color)
        {
        }

        public ColorLinearGradient(Color colorA, Color colorB)
        {
            ColorA = colorA;
            ColorB = colorB;
        }

        public Color ColorA { get; set; }

        public Color ColorB { get; set; }
    }
}
