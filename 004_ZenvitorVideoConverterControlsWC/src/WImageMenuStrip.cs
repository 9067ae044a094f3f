using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Menu strip laid on a toolbar: transparent, without grip or border, its items drawn by the
    /// system renderer over the parent's colour.
    /// </summary>
    public class WImageMenuStrip : MenuStrip
    {
        public WImageMenuStrip()
        {
            Font = GlobalFonts.Font12;
            GripStyle = ToolStripGripStyle.Hidden;
            RenderMode = ToolStripRenderMode.System;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }
    }
}
