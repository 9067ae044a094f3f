/*
 * Holds one preset inside a profile: identifying attributes, a single video and audio setting, and
 * arrays of further ones, all mapped to XML. The copy constructor clones the arrays with DeepClone
 * and builds new ProfileVideo and ProfileAudio objects from the source's single settings. Equality
 * and hashing use only Guid and Name.
 */
using System;
using System.Xml.Serialization;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Media.FFMpeg;

namespace Zenvitor.Media.FFMpeg.Resources
{
    [Serializable]
    
    public class ProfilePreset : IEquatable<ProfilePreset>
    {
        [XmlElement]
        public ProfileVideo Video;

        [XmlElement]
        public ProfileAudio Audio;

        [XmlArray("Audios")]
        [XmlArrayItem("Item")]
        public ProfileAudio[] Audios;

        /// <summary>
        /// The serializer writes the Guid attribute only when it differs from the declared default
        /// value.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(typeof(Guid), "00000000000000000000000000000000")]
        public Guid Guid;

        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Extension;

        [XmlAttribute]
        public string Default;

        [XmlAttribute]
        public string ImageName;

        [XmlAttribute]
        public string Key;

        [XmlArray("Videos")]
        [XmlArrayItem("Item")]
        public ProfileVideo[] Videos;

        public ProfilePreset() { }
        public ProfilePreset(ProfilePreset other)
        {
            if (other == null) return;

            Guid = other.Guid;
            Name = other.Name;
            Extension = other.Extension;
            Default = other.Default;
            ImageName = other.ImageName;
            Key = other.Key;
            Videos = other.Videos.DeepClone();
            Audios = other.Audios.DeepClone();
            // Each single setting goes through its own copy constructor, so the copy holds new
            // objects instead of sharing the source's.
            Video = new ProfileVideo(other.Video);
            Audio = new ProfileAudio(other.Audio);
        }

        public bool Equals(ProfilePreset other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Presets with the same Guid and Name are equal even when their settings, extension or
            // key differ.
            return Guid.Equals(other.Guid) && String.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ProfilePreset) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the fields in the same order that Equals checks them, with unchecked
                // letting the multiply wrap.
                return (Guid.GetHashCode() * 397) ^ (Name != null ? Name.GetHashCode() : 0);
            }
        }

        public static bool operator ==(ProfilePreset left, ProfilePreset right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ProfilePreset left, ProfilePreset right)
        {
            return !Equals(left, right);
        }
    }
}
