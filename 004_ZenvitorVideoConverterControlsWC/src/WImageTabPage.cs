using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Tab page named by its key, so TabPages[key] finds it.
    /// </summary>
    public class WImageTabPage : TabPage
    {
        public WImageTabPage(string key)
            : base(key)
        {
            Name = key;
            Font = GlobalFonts.Font12;
            Margin = Padding = Padding.Empty;
            BorderStyle = BorderStyle.None;
            UseVisualStyleBackColor = false;
        }
    }
}
