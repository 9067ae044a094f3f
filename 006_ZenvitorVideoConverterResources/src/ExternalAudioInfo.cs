/*
 * Describes an extra audio track by its path and a duration, and converts to and from the type of
 * the same name in Zenvitor.Media.FFMpeg so it can be handed to that layer. Identity is the path
 * alone, compared without regard to case, so Equals, GetHashCode and both operators agree and the
 * type can serve as a dictionary key or set member.
 */
using System;
using System.IO;
using Zenvitor.Media.FFMpeg;

namespace Zenvitor.VideoConverter.Resources
{
    [Serializable]
    public class ExternalAudioInfo : IEquatable<ExternalAudioInfo>
    {
        public string AudioPath;
        public long Duration;

        public ExternalAudioInfo() { }
        public ExternalAudioInfo(ExternalAudioInfo other)
        {
            // A null source leaves both fields at their defaults instead of throwing.
            if (other == null) return;

            AudioPath = other.AudioPath;
            Duration = other.Duration;
        }

        public bool Equals(ExternalAudioInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Duration is ignored, so two entries for the same file with different durations count
            // as equal.
            return String.Equals(AudioPath, other.AudioPath, StringComparison.OrdinalIgnoreCase);
        }

        [CLSCompliant(false)]
        public static implicit operator Zenvitor.Media.FFMpeg.ExternalAudioInfo(ExternalAudioInfo info)
        {
            if (info != null)
            {
                return new Zenvitor.Media.FFMpeg.ExternalAudioInfo(info.AudioPath, info.Duration);
            }
            return null;
        }

        [CLSCompliant(false)]
        public static implicit operator ExternalAudioInfo(Zenvitor.Media.FFMpeg.ExternalAudioInfo info)
        {
            if (info != null)
            {
                return new ExternalAudioInfo
                           {
                               AudioPath = info.audio_path,
                               Duration = info.duration
                           };
            }
            return null;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ExternalAudioInfo) obj);
        }

        public override int GetHashCode()
        {
            if (AudioPath == null)
                return 0;
            // Uses the same case-insensitive comparer as Equals, so paths such as A.MP3 and a.mp3
            // hash alike, as equal objects must.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(AudioPath);
        }

        public static bool operator ==(ExternalAudioInfo left, ExternalAudioInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ExternalAudioInfo left, ExternalAudioInfo right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            if (AudioPath == null)
                return base.ToString();
            // Shows only the file name, so two files of the same name in different folders display
            // identically.
            return Path.GetFileName(AudioPath);
        }
    }
}
