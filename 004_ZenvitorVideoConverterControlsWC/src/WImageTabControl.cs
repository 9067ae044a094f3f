using System;
using System.Drawing;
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

        /// <summary>
        /// The pages lie 40 px below the top and 8 px inside the other edges: the callers place
        /// the control that much larger than the panel it shows through, so that the tab strip
        /// and the borders fall outside it (Mono's own tab strip is thinner than Windows').
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get { return Rectangle.FromLTRB(8, 40, Math.Max(8, Width - 8), Math.Max(40, Height - 8)); }
        }

        public WImageTabControl()
        {
            Font = GlobalFonts.Font12;
            Margin = System.Windows.Forms.Padding.Empty;
            DoubleBuffered = true;
        }
    }
}
