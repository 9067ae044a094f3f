using System;
using System.Collections.Generic;
using Zenvitor.Media.FFMpeg.Resources;

namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// The input file of a ConvertTask and the edit settings applied to it. Times are in
    /// microseconds. The effect values start neutral: speed 1, volume 100 (%), contrast and
    /// saturation 1, brightness 0, which is what the ffmpeg eq filter takes.
    /// </summary>
    [Serializable]
    public class SourceInfo
    {
        public string Path;
        public long duration;
        public int Width;
        public int Height;
        public double aspect_ratio;
        /// <summary>
        /// Index of the video stream; below 0 when the source has no picture.
        /// </summary>
        public int VideoID;

        public double pts_rate = 1;
        public int volume = 100;
        public double contrast = 1;
        public double brightness = 0;
        public double saturation = 1;

        public FontParam sub_info;
        public StreamInfo SubtitleStreamInfo;
        public List<ClipTime> ClipTimes;
    }
}
