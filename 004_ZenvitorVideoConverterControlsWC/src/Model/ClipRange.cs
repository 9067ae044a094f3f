using System;
using System.Drawing;

namespace Zenvitor.VideoConverter.Controls.WControl.Model
{
    /// <summary>
    /// One trimmed section of the play track bar, in track bar values (milliseconds). Left and
    /// Right raise ValueChanged, which lets the track bar recompute the Min/Max limits from the
    /// neighbouring sections. The rectangles are the pixel places the track bar lays out for
    /// drawing and hit testing.
    /// </summary>
    [Serializable]
    public class ClipRange : IComparable<ClipRange>, IComparable
    {
        private long _left;
        private long _right;

        [field: NonSerialized]
        public event EventHandler ValueChanged;

        public long Left
        {
            get { return _left; }
            set
            {
                _left = value;
                OnValueChanged();
            }
        }

        public long Right
        {
            get { return _right; }
            set
            {
                _right = value;
                OnValueChanged();
            }
        }

        public long MinLeft { get; set; }
        public long MaxLeft { get; set; }
        public long MinRight { get; set; }
        public long MaxRight { get; set; }

        /// <summary>
        /// Start of the section; the same value as Left.
        /// </summary>
        public long Location
        {
            get { return Left; }
        }

        public long Size
        {
            get { return Right - Left; }
        }

        public bool Selected { get; set; }

        public RectangleF RangeBody { get; set; }
        public RectangleF SelectorLeft { get; set; }
        public RectangleF SelectorRight { get; set; }

        public void OnValueChanged()
        {
            var handler = ValueChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sections sort by their start, so the track bar keeps them in time order.
        /// </summary>
        public int CompareTo(ClipRange other)
        {
            return other == null ? 1 : Left.CompareTo(other.Left);
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as ClipRange);
        }
    }
}
