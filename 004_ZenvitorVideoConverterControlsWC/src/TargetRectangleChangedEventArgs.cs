/*
 * Event data for TargetRectangleChanged: the rectangle before and after a change, both read
 * through the getter in source pixel coordinates.
 */
namespace Zenvitor.VideoConverter.Controls.WControl
{
	using System;
	using System.Drawing;

	public class TargetRectangleChangedEventArgs : EventArgs
	{
		public RectangleF OldValue { get; private set; }
		public RectangleF NewValue { get; private set; }

		public TargetRectangleChangedEventArgs(RectangleF oldValue, RectangleF newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}
	}
}
