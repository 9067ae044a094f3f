using System.Windows.Forms;
using Zenvitor.Infrastructure;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Borderless, double-buffered list view; its owner draws the items.
    /// </summary>
    public class WImageListView : ListView
    {
        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        public WImageListView()
        {
            Font = GlobalFonts.Font12;
            BorderStyle = BorderStyle.None;
            DoubleBuffered = true;
        }
    }
}
