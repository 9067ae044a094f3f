/*
 * Holds a watermark list and a selected position, and treats two instances as equal when both
 * indexes match and both refer to the same array or both have none.
 */
using System;

namespace Zenvitor.VideoConverter.Model
{
    [Serializable]
    class WatermarkParameter : IEquatable<WatermarkParameter>
    {
        public WatermarkParameter()
        {
            // -1 means no watermark is selected.
            SelectedIndex = -1;
        }


        public Watermark[] Watermarks { get; set; }

        public int SelectedIndex { get; set; }

        public bool Equals(WatermarkParameter other)
        {
            // The overloaded == reaches static object.Equals, which returns false here without
            // recursing.
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Arrays are compared by reference, not element by element.
            return SelectedIndex == other.SelectedIndex && Equals(Watermarks, other.Watermarks);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((WatermarkParameter)obj);
        }

        public override int GetHashCode()
        {
            // For example, index -1 with no array gives -397.
            return (SelectedIndex * 397) ^ (Watermarks != null ? Watermarks.GetHashCode() : 0);
        }

        public static bool operator ==(WatermarkParameter left, WatermarkParameter right)
        {
            // Static object.Equals handles a null on either side before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(WatermarkParameter left, WatermarkParameter right)
        {
            return !Equals(left, right);
        }
    }
}
