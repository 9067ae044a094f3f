using System;

namespace Zenvitor.ScreenRecorder.Drawing
{
	/// <summary>
	/// EventArgs used in the FieldChanged-Event
    /// </summary>
	public class FieldChangedEventArgs : System.EventArgs
    {
		public readonly Field Field;
		/// <summary>
		/// Carries the field whose value changed; the reference cannot be replaced after
		/// construction.
		/// </summary>
		public FieldChangedEventArgs(Field field) {
			this.Field = field;
		}
	}
}
