using System.Windows.Forms;
using Zenvitor.Infrastructure;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Tab control whose pages are switched by buttons elsewhere; the callers hide its tab strip
    /// by placing it outside their panel.
    /// </summary>
    public class WImageTabControl : TabControl
    {
        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        public WImageTabControl()
        {
            Font = GlobalFonts.Font12;
            Margin = System.Windows.Forms.Padding.Empty;
            DoubleBuffered = true;
        }
    }
}
