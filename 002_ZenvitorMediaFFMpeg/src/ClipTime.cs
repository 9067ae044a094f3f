using System;

namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// One kept span of the source, in microseconds.
    /// </summary>
    [Serializable]
    public class ClipTime
    {
        public long start_time;
        public long stop_time;
    }
}
