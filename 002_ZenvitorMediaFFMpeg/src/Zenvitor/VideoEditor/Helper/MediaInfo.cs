using System.Runtime.InteropServices;

namespace Zenvitor.VideoEditor.Helper
{
    /// <summary>
    /// The state of one open player, filled by MediaLib.GetMediaInfo. The native record has the
    /// same fields in this order: Duration and Position in seconds, Volume 0..100, then the
    /// picture size and the play state.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MediaInfo
    {
        public double Duration;
        public double Position;
        public int Volume;
        public int Width;
        public int Height;
        public int State;
    }
}
