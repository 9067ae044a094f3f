using System;

namespace Zenvitor.Infrastructure.Extension
{
    /// <summary>
    /// Corner radii of a rounded rectangle, one per corner.
    /// </summary>
    public struct ArcRadiusF : IEquatable<ArcRadiusF>
    {
        /// <summary>
        /// All four radii 0, the square-cornered value for which IsEmpty is true.
        /// </summary>
        public static readonly ArcRadiusF Empty = new ArcRadiusF(0f);

        /// <summary>
        /// A mutable struct: changing a radius on a copy, such as one returned by a property,
        /// leaves the source unchanged.
        /// </summary>
        public float LeftTop { get; set; }
        public float RightTop { get; set; }
        public float LeftBottom { get; set; }
        public float RightBottom { get; set; }

        public ArcRadiusF(float all)
            : this(all, all, all, all)
        {
        }

        public ArcRadiusF(float leftTop, float rightTop, float leftBottom, float rightBottom)
            : this()
        {
            LeftTop = leftTop;
            RightTop = rightTop;
            LeftBottom = leftBottom;
            RightBottom = rightBottom;
        }

        public bool IsEmpty
        {
            // -0f also counts as zero here.
            get { return LeftTop == 0 && RightTop == 0 && LeftBottom == 0 && RightBottom == 0; }
        }

        /// <summary>
        /// Every int converts to float, but above 2^24 the result can be rounded.
        /// </summary>
        public static implicit operator ArcRadiusF(ArcRadius r)
        {
            return new ArcRadiusF(r.LeftTop, r.RightTop, r.LeftBottom, r.RightBottom);
        }

        public static bool operator ==(ArcRadiusF a, ArcRadiusF b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ArcRadiusF a, ArcRadiusF b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Compares with float ==, so a NaN radius is never equal, not even to itself.
        /// </summary>
        public bool Equals(ArcRadiusF other)
        {
            return LeftTop == other.LeftTop && RightTop == other.RightTop && LeftBottom == other.LeftBottom && RightBottom == other.RightBottom;
        }

        public override bool Equals(object obj)
        {
            return obj is ArcRadiusF && Equals((ArcRadiusF)obj);
        }

        public override int GetHashCode()
        {
            // Equal values give equal hashes; the shifts only spread the corners over different
            // bits.
            return LeftTop.GetHashCode() ^ (RightTop.GetHashCode() << 1) ^ (LeftBottom.GetHashCode() << 2) ^ (RightBottom.GetHashCode() << 3);
        }

        public override string ToString()
        {
            return string.Format("{{LeftTop={0}, RightTop={1}, LeftBottom={2}, RightBottom={3}}}", LeftTop, RightTop, LeftBottom, RightBottom);
        }
    }

    /// <summary>
    /// Corner radii in whole units.
    /// </summary>
    public struct ArcRadius : IEquatable<ArcRadius>
    {
        public static readonly ArcRadius Empty = new ArcRadius(0);

        public int LeftTop { get; set; }
        public int RightTop { get; set; }
        public int LeftBottom { get; set; }
        public int RightBottom { get; set; }

        public ArcRadius(int all)
            : this(all, all, all, all)
        {
        }

        public ArcRadius(int leftTop, int rightTop, int leftBottom, int rightBottom)
            : this()
        {
            LeftTop = leftTop;
            RightTop = rightTop;
            LeftBottom = leftBottom;
            RightBottom = rightBottom;
        }

        public bool IsEmpty
        {
            get { return LeftTop == 0 && RightTop == 0 && LeftBottom == 0 && RightBottom == 0; }
        }

        public static bool operator ==(ArcRadius a, ArcRadius b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ArcRadius a, ArcRadius b)
        {
            return !a.Equals(b);
        }

        public bool Equals(ArcRadius other)
        {
            return LeftTop == other.LeftTop && RightTop == other.RightTop && LeftBottom == other.LeftBottom && RightBottom == other.RightBottom;
        }

        public override bool Equals(object obj)
        {
            return obj is ArcRadius && Equals((ArcRadius)obj);
        }

        public override int GetHashCode()
        {
            // With the 8-bit shifts, radii above 255 overlap the next corner's bits. This only
            // raises collisions and never breaks equality.
            return LeftTop ^ (RightTop << 8) ^ (LeftBottom << 16) ^ (RightBottom << 24);
        }

        public override string ToString()
        {
            return string.Format("{{LeftTop={0}, RightTop={1}, LeftBottom={2}, RightBottom={3}}}", LeftTop, RightTop, LeftBottom, RightBottom);
        }
    }
}
