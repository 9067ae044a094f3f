namespace Zenvitor.Utils.Record
{
    /// <summary>
    /// The video choices the recorder offers.
    /// </summary>
    public static class RecVideo
    {
        public class DefaultOption
        {
            public string VideoCodec { get; set; }

            /// <summary>
            /// Kilobits per second.
            /// </summary>
            public int Bitrate { get; set; }

            public float FrameRate { get; set; }
        }

        static RecVideo()
        {
            DefaultOptions = new DefaultOption { VideoCodec = "H264", Bitrate = 8000, FrameRate = 24f };
        }

        public static DefaultOption DefaultOptions { get; private set; }

        /// <summary>
        /// Sizes for a recording around the mouse and for the region presets; the size is the
        /// first "WxH" of each text.
        /// </summary>
        public static readonly string[] VideoPresetRegions =
        {
            "320x240", "640x480", "800x600", "1024x768", "HD 1280x720", "Full HD 1920x1080",
        };

        /// <summary>
        /// Codec names, as CodecProcessor knows them.
        /// </summary>
        public static readonly string[] VideoCodecs = { "H264", "MPEG4", "WMV2", "FLV1" };

        public static readonly string[] OutputFormats = { "WMV", "MP4", "AVI", "FLV", "MKV" };

        public static readonly int[] Bitrates = { 1000, 2000, 4000, 8000, 16000 };

        public static readonly float[] FrameRates = { 5f, 10f, 15f, 20f, 24f, 25f, 30f };
    }
}
