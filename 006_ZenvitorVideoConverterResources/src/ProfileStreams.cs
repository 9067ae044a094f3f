/*
 * Describes the video, audio and subtitle streams of a conversion profile as XML-serializable
 * settings with value equality. ProfileVideo holds its settings as string attributes. ProfileAudio
 * and ProfileSubtitle also have a shared Empty instance, a shared New marker standing for an entry
 * that adds a stream, and attached stream details that are kept out of XML. Copy constructors
 * duplicate another instance, equality decides which instances count as the same choice, and
 * ToString gives the text for each entry: "none" when empty and a fixed placeholder for the New
 * marker.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using Zenvitor.Media.FFMpeg;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.VideoConverter.Resources
{
    /// <summary>
    /// Video stream settings, all kept as strings exactly as they appear in XML attributes; null
    /// means the attribute is absent.
    /// </summary>
    [Serializable]
    public class ProfileVideo : IEquatable<ProfileVideo>
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Codec = null;
        [System.Xml.Serialization.XmlAttribute]
        public string Height = null;
        [System.Xml.Serialization.XmlAttribute]
        public string Width = null;
        [System.Xml.Serialization.XmlAttribute]
        public string FrameRate = null;
        [System.Xml.Serialization.XmlAttribute]
        public string BitRate = null;
        [System.Xml.Serialization.XmlAttribute]
        public string FrameSize = null;

        public ProfileVideo() { }
        /// <summary>
        /// Copies every setting from other; a null other leaves all fields null, the same as the
        /// parameterless constructor.
        /// </summary>
        public ProfileVideo(ProfileVideo other)
        {
            if (other != null)
            {
                this.Codec = other.Codec;
                this.Height = other.Height;
                this.Width = other.Width;
                this.FrameRate = other.FrameRate;
                this.BitRate = other.BitRate;
                this.FrameSize = other.FrameSize;
            }
        }

        /// <summary>
        /// Only Codec decides equality, ignoring case; Height, Width, FrameRate, BitRate and
        /// FrameSize are not compared, so "mpeg4" at height 720 equals "MPEG4" at height 1080.
        /// </summary>
        public bool Equals(ProfileVideo other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(this.Codec, other.Codec, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requiring the exact same type stops a subclass instance from equalling a base
            // instance, which keeps Equals symmetric.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ProfileVideo)obj);
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals so equal instances hash alike; a
            // null Codec hashes to 0.
            return this.Codec == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Codec);
        }

        public static bool operator ==(ProfileVideo left, ProfileVideo right)
        {
            // object.Equals handles null on either side before calling the override, so two nulls
            // compare equal and null never equals an instance.
            return object.Equals(left, right);
        }

        public static bool operator !=(ProfileVideo left, ProfileVideo right)
        {
            return !object.Equals(left, right);
        }
    }

    [Serializable]
    public class ProfileAudio : IEquatable<ProfileAudio>
    {
        /// <summary>
        /// Empty has every field unset, so IsEmpty is true. New has IsNew set. Each is a single
        /// object shared by every caller, so assigning to its public fields changes it everywhere.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public static readonly ProfileAudio Empty = new ProfileAudio();
        [System.Xml.Serialization.XmlIgnore]
        public static readonly ProfileAudio New = new ProfileAudio { IsNew = true };

        [System.Xml.Serialization.XmlAttribute]
        public string Codec = null;
        [System.Xml.Serialization.XmlAttribute]
        public string Channels = null;
        [System.Xml.Serialization.XmlAttribute]
        public string SampleRate = null;
        [System.Xml.Serialization.XmlAttribute]
        public string BitRate = null;

        /// <summary>
        /// Stream details held only in memory; XmlIgnore keeps them out of the serialized profile.
        /// </summary>
        [CLSCompliant(false)]
        [System.Xml.Serialization.XmlIgnore]
        public StreamInfo[] StreamInfos = null;

        public ProfileAudio() { }
        /// <summary>
        /// Copies IsNew as well, so copying New yields another New marker. AudioInfo is rebuilt
        /// through its own copy constructor and StreamInfos goes through DeepClone.
        /// </summary>
        public ProfileAudio(ProfileAudio other)
        {
            if (other != null)
            {
                this.Codec = other.Codec;
                this.Channels = other.Channels;
                this.SampleRate = other.SampleRate;
                this.BitRate = other.BitRate;
                this.IsNew = other.IsNew;
                this.AudioInfo = other.AudioInfo == null ? null : new ExternalAudioInfo(other.AudioInfo);
                this.StreamInfos = other.StreamInfos.DeepClone();
            }
        }
        /// <summary>
        /// Wraps attached external audio; Codec and the other string settings stay null, and
        /// ToString shows AudioInfo's text instead.
        /// </summary>
        public ProfileAudio(ExternalAudioInfo audioInfo)
        {
            this.AudioInfo = audioInfo;
        }

        [System.Xml.Serialization.XmlIgnore]
        public ExternalAudioInfo AudioInfo { get; private set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsNew { get; private set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsEmpty
        {
            // True only when nothing is set: not the New marker, no AudioInfo, every string null
            // or empty, and StreamInfos null or of length 0.
            get { return !this.IsNew && this.AudioInfo == null && string.IsNullOrEmpty(this.Codec) && string.IsNullOrEmpty(this.Channels) && string.IsNullOrEmpty(this.SampleRate) && string.IsNullOrEmpty(this.BitRate) && (this.StreamInfos == null || this.StreamInfos.Length == 0); }
        }

        /// <summary>
        /// Any two New markers are equal, and a New is never equal to a non-New. Otherwise Codec
        /// (ignoring case), StreamInfos and AudioInfo decide, while Channels, SampleRate and
        /// BitRate are not compared. StreamInfos goes through object.Equals, which for arrays
        /// matches only the same instance or two nulls.
        /// </summary>
        public bool Equals(ProfileAudio other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.IsNew == other.IsNew && (this.IsNew ||
                string.Equals(this.Codec, other.Codec, StringComparison.OrdinalIgnoreCase) && object.Equals(this.StreamInfos, other.StreamInfos) && object.Equals(this.AudioInfo, other.AudioInfo));
        }

        public override string ToString()
        {
            var str = string.Empty;
            // Gives "none" when empty, "add_audio..." for the New marker, and AudioInfo's text
            // when one is attached. Otherwise it builds a summary: Codec "aac", BitRate "128" and
            // SampleRate "44100" give "aac, 128 Kbps, 44100 Hz, " followed by the DisplayString
            // built from Channels.
            if (!this.IsEmpty)
            {
                if (!this.IsNew)
                {
                    if (this.AudioInfo == null)
                    {
                        str += string.Format("{0}, {1} Kbps, {2} Hz, {3}", this.Codec, this.BitRate, this.SampleRate, new DisplayString(this.Channels));
                    }
                    else
                    {
                        str = this.AudioInfo.ToString();
                    }
                }
                else
                {
                    str = "add_audio...";
                }
            }
            else
            {
                str = "none";
            }
            return str;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ProfileAudio)obj);
        }

        public override int GetHashCode()
        {
            // Mirrors Equals: every New marker hashes to the same value. Otherwise IsNew, Codec,
            // StreamInfos and AudioInfo are combined with the multiplier 397, each null part
            // adding 0.
            return this.IsNew ? this.IsNew.GetHashCode() : (((((this.IsNew.GetHashCode() * 397) ^ (this.Codec != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.Codec) : 0)) * 397) ^
                (this.StreamInfos != null ? this.StreamInfos.GetHashCode() : 0)) * 397) ^ (this.AudioInfo != null ? this.AudioInfo.GetHashCode() : 0);
        }

        public static bool operator ==(ProfileAudio left, ProfileAudio right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(ProfileAudio left, ProfileAudio right)
        {
            return !object.Equals(left, right);
        }
    }
    [Serializable]
    public class ProfileSubtitle : IEquatable<ProfileSubtitle>
    {
        /// <summary>
        /// Shared markers used the same way as ProfileAudio.Empty and ProfileAudio.New.
        /// </summary>
        public static readonly ProfileSubtitle Empty = new ProfileSubtitle();
        public static readonly ProfileSubtitle New = new ProfileSubtitle { IsNew = true };

        [CLSCompliant(false)]
        public StreamInfo[] StreamInfos = null;

        public ProfileSubtitle() { }
        /// <summary>
        /// Keeps IsNew and passes SubInfo and StreamInfos through DeepClone.
        /// </summary>
        public ProfileSubtitle(ProfileSubtitle other)
        {
            if (other != null)
            {
                IsNew = other.IsNew;
                this.SubInfo = other.SubInfo.DeepClone();
                this.StreamInfos = other.StreamInfos.DeepClone();
            }
        }
        /// <summary>
        /// new ProfileSubtitle() binds to the parameterless constructor, because C# prefers the
        /// overload that needs no default argument; calling this one with null leaves SubInfo null.
        /// </summary>
        public ProfileSubtitle(SubtitleInfo subInfo = null)
        {
            this.SubInfo = subInfo;
        }

        public SubtitleInfo SubInfo { get; private set; }

        public bool IsNew { get; private set; }

        public bool IsEmpty
        {
            // Empty means not the New marker, no SubInfo, and StreamInfos null or of length 0.
            get { return !this.IsNew && this.SubInfo == null && (this.StreamInfos == null || this.StreamInfos.Length == 0); }
        }

        /// <summary>
        /// As in ProfileAudio, New markers all match each other. Otherwise StreamInfos and SubInfo
        /// decide through object.Equals.
        /// </summary>
        public bool Equals(ProfileSubtitle other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.IsNew == other.IsNew && (this.IsNew ||
                object.Equals(this.StreamInfos, other.StreamInfos) && object.Equals(this.SubInfo, other.SubInfo));
        }

        public override string ToString()
        {
            var str = string.Empty;
            if (!this.IsEmpty)
            {
                if (!this.IsNew)
                {
                    if (this.SubInfo == null)
                    {
                        // Reached when stream details exist without SubInfo; object.ToString
                        // returns the type's full name.
                        str = base.ToString();
                    }
                    else
                    {
                        str = this.SubInfo.ToString();
                    }
                }
                else
                {
                    str = "add_subtitle...";
                }
            }
            else
            {
                str = "none";
            }
            return str;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ProfileSubtitle)obj);
        }

        public override int GetHashCode()
        {
            // Same scheme as ProfileAudio, combining IsNew, StreamInfos and SubInfo.
            return this.IsNew ? this.IsNew.GetHashCode() : (((this.IsNew.GetHashCode() * 397) ^
                (this.StreamInfos != null ? this.StreamInfos.GetHashCode() : 0)) * 397) ^ (this.SubInfo != null ? this.SubInfo.GetHashCode() : 0);
        }

        public static bool operator ==(ProfileSubtitle left, ProfileSubtitle right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(ProfileSubtitle left, ProfileSubtitle right)
        {
            return !object.Equals(left, right);
        }
    }
}
