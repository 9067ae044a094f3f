using System;
using System.Globalization;
using System.Text;
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// The engine's side of one conversion: the source with its edit settings, the output preset
    /// and, once converted, the output file. Serializable so it can be deep-cloned.
    /// </summary>
    [Serializable]
    public class ConvertTask
    {
        public SourceInfo Source { get; set; } = new SourceInfo();
        public ProfilePreset OutputPreset { get; set; }
        /// <summary>
        /// The preview plays the sound only (no picture to show).
        /// </summary>
        public bool PlayAsAudio { get; set; }
        public string out_file;

        /// <summary>
        /// 3D conversion settings and the sizes Info3D.VideoTo3DParam reads and writes.
        /// </summary>
        public Info3D info_3D;
        public int in_reso_w => Source.Width;
        public int in_reso_h => Source.Height;
        public double in_framerate;
        public int out_reso_w;
        public int out_reso_h;
        public string aspect_ratio;
        /// <summary>
        /// The crop, rotation and flips of the edit, as a video filter chain for the preview; null
        /// or empty for none.
        /// </summary>
        public string picture_filter;

        /// <summary>
        /// Pushes the effect settings into an open player: the picture filter, then contrast,
        /// brightness and saturation as an eq video filter, the volume as a volume audio filter.
        /// Neutral values clear the filter. Speed, audio delay and subtitles are separate player
        /// fields that the forms set.
        /// </summary>
        public void ApplySetting(IntPtr playId)
        {
            var source = Source;
            string videoFilter = source.contrast == 1 && source.brightness == 0 && source.saturation == 1
                ? null
                : string.Format(CultureInfo.InvariantCulture, "eq=contrast={0}:brightness={1}:saturation={2}", source.contrast, source.brightness, source.saturation);
            videoFilter = string.IsNullOrEmpty(picture_filter) ? videoFilter : videoFilter == null ? picture_filter : picture_filter + "," + videoFilter;
            string audioFilter = source.volume == 100
                ? null
                : string.Format(CultureInfo.InvariantCulture, "volume={0}", source.volume / 100.0);
            MediaLib.SetVideoFilter(playId, videoFilter == null ? null : Encoding.UTF8.GetBytes(videoFilter));
            MediaLib.SetAudioFilter(playId, audioFilter == null ? null : Encoding.UTF8.GetBytes(audioFilter));
        }
    }
}
