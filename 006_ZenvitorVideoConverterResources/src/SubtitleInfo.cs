/*
 * Describes an external subtitle file, its temporary path, type, code page and font parameters,
 * and converts to and from the Zenvitor.Media.FFMpeg type of the same name. Only SubtitlesPath
 * decides identity, compared without regard to case, so Equals, GetHashCode and the operators
 * treat two entries for one file as the same whatever their other settings.
 */
using System;
using System.IO;
using Zenvitor.Media.FFMpeg;

namespace Zenvitor.VideoConverter.Resources
{
    [Serializable]
    public class SubtitleInfo : IEquatable<SubtitleInfo>
    {
        /// <summary>
        /// The conversions copy this to and from the other type's codec_page field.
        /// </summary>
        public int CodePage;
        public string SubTempPath;

        [CLSCompliant(false)]
        public FontParam SubtitleParams;

        public string SubtitlesPath;
        public string SubtitlesType;

        public bool Equals(SubtitleInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Code page, type, font parameters and temporary path are ignored, so changing them
            // does not change identity.
            return String.Equals(SubtitlesPath, other.SubtitlesPath, StringComparison.OrdinalIgnoreCase);
        }

        [CLSCompliant(false)]
        public static implicit operator Zenvitor.Media.FFMpeg.SubtitleInfo(SubtitleInfo info)
        {
            // A null source converts to null, in both directions.
            if (info != null)
            {
                return new Zenvitor.Media.FFMpeg.SubtitleInfo
                           {
                               sub_temp_path = info.SubTempPath,
                               subtitles_path = info.SubtitlesPath,
                               subtitles_type = info.SubtitlesType,
                               subtitle_params = info.SubtitleParams,
                               codec_page = info.CodePage
                           };
            }
            return null;
        }

        [CLSCompliant(false)]
        public static implicit operator SubtitleInfo(Zenvitor.Media.FFMpeg.SubtitleInfo info)
        {
            if (info != null)
            {
                return new SubtitleInfo
                           {
                               SubTempPath = info.sub_temp_path,
                               SubtitlesPath = info.subtitles_path,
                               SubtitlesType = info.subtitles_type,
                               SubtitleParams = info.subtitle_params,
                               CodePage = info.codec_page
                           };
            }
            return null;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SubtitleInfo) obj);
        }

        public override int GetHashCode()
        {
            if (SubtitlesPath == null)
                return 0;
            // The comparer matches the one in Equals, so paths differing only in case land in the
            // same bucket; a null path hashes to 0.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(SubtitlesPath);
        }

        public static bool operator ==(SubtitleInfo left, SubtitleInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SubtitleInfo left, SubtitleInfo right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            if (SubtitlesPath == null)
                return base.ToString();
            // Displays the bare file name; the full path stays in SubtitlesPath.
            return Path.GetFileName(SubtitlesPath);
        }
    }
}
