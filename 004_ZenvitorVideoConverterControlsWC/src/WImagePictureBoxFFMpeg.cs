using System.Windows.Forms;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Surface the player renders its frames into through the window handle. It is not double
    /// buffered, so a repaint of the control never covers the frame the player has drawn.
    /// </summary>
    public class WImagePictureBoxFFMpeg : WImagePictureBox
    {
        public WImagePictureBoxFFMpeg()
        {
            DoubleBuffered = false;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
        }
    }
}
