using System.Drawing;
using System.Windows.Forms;

using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// Records a rectangle of RecOptions.RecordRect's size that follows the mouse. As the
    /// rectangle moves it is not framed.
    /// </summary>
    internal class AroundMouseRecord : RegionRecord
    {
        public AroundMouseRecord()
        {
            RecOptions.RecordType = enumRecType.AroundMouse;
        }

        /// <summary>
        /// The size, centred on the mouse, for placing the toolbar.
        /// </summary>
        protected override Rectangle GetRecordRegion()
        {
            Size size = RecOptions.RecordRect.Size;
            Point mouse = Control.MousePosition;
            return new Rectangle(mouse.X - size.Width / 2, mouse.Y - size.Height / 2, size.Width, size.Height);
        }

        protected override bool CountdownOnScreen
        {
            get { return true; }
        }

        protected override bool ShowBoundary
        {
            get { return false; }
        }
    }
}
