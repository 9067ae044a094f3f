using System;
using System.Collections.Generic;

namespace Zenvitor.Infrastructure.Extension
{
    public static class MathExt
    {
        /// <summary>
        /// File size units in ascending order.
        /// </summary>
        public enum FormatFileSizeUnit
        {
            B,
            KB,
            MB,
            GB,
            TB
        }

        /// <summary>
        /// The value clamped to [min, max].
        /// </summary>
        public static T EnsureRange<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            if (value.CompareTo(max) > 0)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// True when low &lt; value &lt; high.
        /// </summary>
        public static bool Between<T>(this T value, T low, T high) where T : IComparable<T>
        {
            return value.CompareTo(low) > 0 && value.CompareTo(high) < 0;
        }

        /// <summary>
        /// True when low &lt;= value &lt;= high.
        /// </summary>
        public static bool BetweenOrEqual<T>(this T value, T low, T high) where T : IComparable<T>
        {
            return value.CompareTo(low) >= 0 && value.CompareTo(high) <= 0;
        }

        public static bool ApproxEquals(this double value, double other, double epsilon = 1e-6)
        {
            return Math.Abs(value - other) <= epsilon;
        }
    }
}
