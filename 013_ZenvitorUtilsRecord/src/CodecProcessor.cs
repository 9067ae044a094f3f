using System;
using System.Linq;

namespace Zenvitor.Utils.Record
{
    /// <summary>
    /// Which codecs a file format holds, and the ffmpeg encoders that write them. Format and codec
    /// names are upper case without dot, as in RecVideo and RecAudio ("MP4", "H264").
    /// </summary>
    public static class CodecProcessor
    {
        /// <summary>
        /// The codec a video format is written with when the user's codec does not fit it: WMV
        /// gives WMV2, AVI MPEG4, FLV FLV1 and every other format H264.
        /// </summary>
        public static string GetPreferredCodec(string format)
        {
            switch (Normalize(format))
            {
                case "WMV":
                case "ASF":
                    return "WMV2";
                case "AVI":
                    return "MPEG4";
                case "FLV":
                    return "FLV1";
                default:
                    return "H264";
            }
        }

        /// <summary>
        /// Whether a video file of this format can hold the codec.
        /// </summary>
        internal static bool FormatHoldsCodec(string format, string codec)
        {
            string[] codecs;
            switch (Normalize(format))
            {
                case "WMV":
                case "ASF":
                    codecs = new[] { "WMV2" };
                    break;
                case "MP4":
                case "MOV":
                case "M4V":
                case "AVI":
                    codecs = new[] { "H264", "MPEG4" };
                    break;
                case "FLV":
                    codecs = new[] { "FLV1", "H264" };
                    break;
                case "MKV":
                    codecs = RecVideo.VideoCodecs;
                    break;
                default:
                    codecs = new[] { "H264" };
                    break;
            }
            return codecs.Contains(Normalize(codec));
        }

        /// <summary>
        /// The ffmpeg video encoder of a codec. All of them take 4:2:0 pictures, so even sizes.
        /// </summary>
        internal static string GetVideoEncoder(string codec)
        {
            switch (Normalize(codec))
            {
                case "MPEG4":
                    return "mpeg4";
                case "WMV2":
                    return "wmv2";
                case "FLV1":
                    return "flv";
                default:
                    return "libx264";
            }
        }

        /// <summary>
        /// The ffmpeg audio encoder for the sound of a file of this format, video or audio-only.
        /// </summary>
        internal static string GetAudioEncoder(string format)
        {
            switch (Normalize(format))
            {
                case "WMV":
                case "ASF":
                case "WMA":
                    return "wmav2";
                case "AVI":
                case "FLV":
                case "MP3":
                    return "libmp3lame";
                case "WAV":
                    return "pcm_s16le";
                case "OGG":
                    return "libvorbis";
                case "FLAC":
                    return "flac";
                default:
                    return "aac";
            }
        }

        private static string Normalize(string name)
        {
            return (name ?? "").Trim().TrimStart('.').ToUpperInvariant();
        }
    }
}
