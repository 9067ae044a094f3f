using System;
using System.Drawing;

namespace Zenvitor.VideoConverter.Controls.WControl {
    /// <summary>
    /// Target rectangle changed event arguments.
    /// </summary>
    public class TargetRectangleChangedEventArgs : EventArgs {
        /// <summary>
        /// Gets or sets the old value of the target rectangle.
        /// </summary>
        /// <value>The old target rectangle</value>
        public RectangleF OldValue { get; private set; }
        /// <summary>
        /// Gets or sets the new value of the target rectangle.
        /// </summary>
        /// <value>The new target rectangle</value>
        public RectangleF NewValue { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="TargetRectangleChangedEventArgs"/> class.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        public TargetRectangleChangedEventArgs(RectangleF oldValue, RectangleF newValue) {
            // Both values are in source coordinates, as read through
            // WFormCaptureMask.TargetRectangle, rounded to whole pixels and clamped to the source.
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
