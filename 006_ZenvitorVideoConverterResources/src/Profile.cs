/*
 * Holds one output format profile that is read from and written to XML: a name, file extension,
 * image name, kind, and arrays of audio, video and preset settings. The copy constructor clones
 * each array through the DeepClone extension, while equality and hashing look only at Extension
 * and Name.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.Media.FFMpeg.Resources
{
    [Serializable]
    public class Profile : IEquatable<Profile>
    {
        public enum FormatType
        {
            Video,
            Audio,
            Device
        }

        [XmlArray("Audios")]
        [XmlArrayItem("Item")]
        public ProfileAudio[] Audios;

        [XmlAttribute] 
        public string Name;

        [XmlAttribute]
        public string Extension;

        [XmlAttribute]
        public string ImageName;

        [XmlArray("Presets")]
        [XmlArrayItem("Preset")]
        public ProfilePreset[] Presets;

        /// <summary>
        /// Not written to or read from XML, yet the copy constructor still carries it over.
        /// </summary>
        [XmlIgnore]
        public ProfileSubtitle[] Subtitles;

        /// <summary>
        /// The serializer omits the attribute when Type is Video, and a missing attribute leaves
        /// the field at Video, the first enum member.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(FormatType.Video)]
        public FormatType Type;

        [XmlArray("Videos")]
        [XmlArrayItem("Item")]
        public ProfileVideo[] Videos;

        public Profile() { }
        public Profile(Profile other)
        {
            if (other == null) return;

            Name = other.Name;
            Extension = other.Extension;
            ImageName = other.ImageName;
            Type = other.Type;
            Audios = other.Audios.DeepClone();
            Videos = other.Videos.DeepClone();
            Presets = other.Presets.DeepClone();
            Subtitles = other.Subtitles.DeepClone();
        }

        public bool Equals(Profile other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Both comparisons are ordinal and case-sensitive, unlike the path checks in the
            // resource types, so profiles differing only in case are distinct.
            return String.Equals(Extension, other.Extension) && String.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Profile) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap on overflow; the multiply keeps
                // Extension and Name from cancelling each other out when they hash alike.
                return ((Extension != null ? Extension.GetHashCode() : 0) * 397) ^ (Name != null ? Name.GetHashCode() : 0);
            }
        }

        public static bool operator ==(Profile left, Profile right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Profile left, Profile right)
        {
            return !Equals(left, right);
        }
    }
}
