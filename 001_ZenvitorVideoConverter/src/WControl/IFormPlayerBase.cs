using System.Windows.Forms;
using Zenvitor.VideoConverter.Controls.WControl;

namespace Zenvitor.VideoConverter.WControl
{
    /// <summary>
    /// What a preview form gives its player: the picture the video is drawn into, and the position
    /// and volume track bars.
    /// </summary>
    internal interface IFormPlayerBase
    {
        PictureBox Player { get; }

        WImageTrackBar TrackBarPlay { get; }

        WImageTrackBar TrackBarVolume { get; }
    }
}
