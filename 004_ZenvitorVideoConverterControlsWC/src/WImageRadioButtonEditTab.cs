using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Icon tab of the edit window: fills its cell of the tab row, shows only its image, lighter
    /// under the mouse and, when checked, in the colour of the page below it.
    /// </summary>
    public class WImageRadioButtonEditTab : WImageRadioButtonRoundCorner
    {
        public WImageRadioButtonEditTab()
        {
            Dock = DockStyle.Fill;
            ImageAlign = ContentAlignment.MiddleCenter;
            CornerRadius = Infrastructure.Extension.ArcRadiusF.Empty;
            NormalBackColor = Color.FromArgb(57, 67, 80);
            HoverBackColor = Color.FromArgb(66, 77, 92);
            DownBackColor = Color.FromArgb(48, 56, 66);
            HoverCheckedBackColor = Color.FromArgb(48, 56, 66);
        }
    }
}
