/*
 * Event data for a control about to be added, with a settable Canceled flag handlers can use to
 * report cancellation.
 */
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class ControlToAddEventArgs : ControlEventArgs
    {
        public bool Canceled { get; set; }

        /// <summary>
        /// 初始化<see cref="ControlToAddEventArgs"/>类的新实例。
        /// </summary>
        public ControlToAddEventArgs(Control control) : base(control) { }
    }
}
