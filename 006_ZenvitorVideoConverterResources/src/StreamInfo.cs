/*
 * Describes one stream of a media file by codec id, codec name, index and language, and converts
 * to and from the Zenvitor.Media.FFMpeg type of the same name by copying the four fields across.
 * Unlike the path-keyed resource types, equality covers every field, and the hash is built from
 * the same four values so equal streams hash alike.
 */
using System;
using Zenvitor.Media.FFMpeg;

namespace Zenvitor.VideoConverter.Resources
{
    [Serializable]
    public class StreamInfo : IEquatable<StreamInfo>
    {
        [CLSCompliant(false)]
        public AVCodecID CodecID;

        public string CodecName;

        public int Index;

        public string Language;

        public bool Equals(StreamInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Names and languages compare ordinally and with case, so eng and ENG make different
            // streams.
            return CodecID == other.CodecID && String.Equals(CodecName, other.CodecName) && Index == other.Index &&
                   String.Equals(Language, other.Language);
        }

        [CLSCompliant(false)]
        public static implicit operator Zenvitor.Media.FFMpeg.StreamInfo(StreamInfo info)
        {
            // null converts to null in both directions, so callers can pass an unset stream
            // straight through.
            if (info != null)
            {
                return new Zenvitor.Media.FFMpeg.StreamInfo
                           {
                               stream_index = info.Index,
                               language = info.Language,
                               codec_name = info.CodecName,
                               codec_id = info.CodecID
                           };
            }
            return null;
        }

        [CLSCompliant(false)]
        public static implicit operator StreamInfo(Zenvitor.Media.FFMpeg.StreamInfo info)
        {
            if (ReferenceEquals(null, info))
            {
                return null;
            }
            return new StreamInfo
                       {
                           Index = info.stream_index,
                           Language = info.language,
                           CodecName = info.codec_name,
                           CodecID = info.codec_id
                       };
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((StreamInfo) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each field folds in as result*397 XOR the next value, wrapping under unchecked;
                // a null string contributes 0.
                int result = (int) CodecID;
                result = (result*397) ^ (CodecName != null ? CodecName.GetHashCode() : 0);
                result = (result*397) ^ Index;
                result = (result*397) ^ (Language != null ? Language.GetHashCode() : 0);
                return result;
            }
        }

        public static bool operator ==(StreamInfo left, StreamInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(StreamInfo left, StreamInfo right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            // Argument 3 is a separator present only when Language has text: Language eng,
            // CodecName aac, Index 1 gives eng - aac[1], and a null Language gives aac[1].
            return String.Format("{0}{3}{1}[{2}]", Language, CodecName, Index,
                                 String.IsNullOrEmpty(Language) ? String.Empty : " - ");
        }
    }
}
