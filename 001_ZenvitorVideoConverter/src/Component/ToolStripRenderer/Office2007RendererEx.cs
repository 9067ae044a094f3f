using System.Windows.Forms;

namespace Zenvitor.VideoConverter.Component.ToolStripRenderer
{
    /// <summary>
    /// The renderer of every tool strip and menu of the program.
    /// </summary>
    internal class Office2007RendererEx : ToolStripProfessionalRenderer
    {
        public Office2007RendererEx()
        {
            RoundedEdges = false;
        }
    }
}
