using System.Windows.Forms.Design;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Design-time designer of WHScrollbar: the plain control designer.
    /// </summary>
    public class ScrollbarControlDesigner : ControlDesigner
    {
    }
}
