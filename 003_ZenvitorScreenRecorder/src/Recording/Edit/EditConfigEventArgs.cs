/*
 * Carries the name of a changed setting and its new value, boxed as object, to the handlers of a
 * change event.
 */
using System;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    public class EditConfigEventArgs : EventArgs
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public EditConfigEventArgs(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
