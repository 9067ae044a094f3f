/*
 * Loads lookup tables of codecs, audio channel layouts and subtitle character sets from XML text
 * embedded as resources, and defines how their entries compare. Each table class fills its static
 * array in its own static constructor, which runs once before the class is first used. CodecInfo
 * and ChannelInfo each parse the profile resource into XmlProfiles and keep one of its arrays,
 * while SubtitleCharSet parses the charset resource into XmlCharset. A parse failure is swallowed
 * and leaves that array null, so callers must allow for null. Entry equality ignores case on key
 * fields and ignores the other fields.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Documents = Zenvitor.VideoConverter.Resources.Properties.Resources;

namespace Zenvitor.Media.FFMpeg.Resources
{
    [Serializable]
    public class CodecInfo : IEquatable<CodecInfo>
    {
        /// <summary>
        /// Filled by the static constructor; it stays null when the resource fails to parse or
        /// yields no XmlProfiles.
        /// </summary>
        [XmlIgnore]
        public static CodecInfo[] Codecs;

        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Type;
        [XmlAttribute]
        public string FK;
        [XmlText]
        public string Value;

        /// <summary>
        /// Parses the whole profile resource only to keep its Codecs array. IgnoreComments and
        /// IgnoreWhitespace keep comment and whitespace nodes out of the reader, and CloseInput
        /// makes disposing the reader also close the StringReader.
        /// </summary>
        static CodecInfo()
        {
            try
            {
                var sr = new StringReader(Documents.profile);
                var xmlSettings = new XmlReaderSettings
                {
                    IgnoreComments = true,
                    IgnoreWhitespace = true,
                    CloseInput = true
                };
                using (var reader = XmlReader.Create(sr, xmlSettings))
                {
                    // The "as" cast gives null instead of throwing when the root object is not
                    // XmlProfiles, and the null check then leaves Codecs unset.
                    var xmlProfiles = new XmlSerializer(typeof(XmlProfiles)).Deserialize(reader) as XmlProfiles;
                    if (xmlProfiles != null)
                    {
                        Codecs = xmlProfiles.Codecs;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Entries match on Name and Type, both ignoring case, while FK and Value are not compared.
        /// For example, Name "aac" with Type "Audio" equals Name "AAC" with Type "audio".
        /// </summary>
        public bool Equals(CodecInfo other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(this.Type, other.Type, StringComparison.OrdinalIgnoreCase);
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

            return this.Equals((CodecInfo)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying the Name hash by 397 before combining means swapping Name and Type
            // usually changes the hash; a null part adds 0.
            return ((this.Name != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name) : 0) * 397) ^ (this.Type != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.Type) : 0);
        }

        public static bool operator ==(CodecInfo left, CodecInfo right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(CodecInfo left, CodecInfo right)
        {
            return !object.Equals(left, right);
        }
    }

    [Serializable]
    public class ChannelInfo : IEquatable<ChannelInfo>
    {
        /// <summary>
        /// Taken from the Channels array of the same profile resource that CodecInfo reads.
        /// </summary>
        [XmlIgnore]
        public static ChannelInfo[] Channels;

        [XmlAttribute]
        public string Name;
        [XmlText]
        public string Value;

        /// <summary>
        /// A separate parse of the profile resource, so a failure here leaves Channels null
        /// regardless of whether Codecs loaded.
        /// </summary>
        static ChannelInfo()
        {
            try
            {
                var sr = new StringReader(Documents.profile);
                var xmlSettings = new XmlReaderSettings
                {
                    IgnoreComments = true,
                    IgnoreWhitespace = true,
                    CloseInput = true
                };
                using (var reader = XmlReader.Create(sr, xmlSettings))
                {
                    var xmlProfiles = new XmlSerializer(typeof(XmlProfiles)).Deserialize(reader) as XmlProfiles;
                    if (xmlProfiles != null)
                    {
                        Channels = xmlProfiles.Channels;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Matches on Name ignoring case; Value is not compared.
        /// </summary>
        public bool Equals(ChannelInfo other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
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

            return this.Equals((ChannelInfo)obj);
        }

        public override int GetHashCode()
        {
            return this.Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
        }

        public static bool operator ==(ChannelInfo left, ChannelInfo right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(ChannelInfo left, ChannelInfo right)
        {
            return !object.Equals(left, right);
        }
    }
    /// <summary>
    /// Character-set group read from the charset resource, holding the encodings that belong to it.
    /// </summary>
    public class SubtitleCharSet : IEquatable<SubtitleCharSet>
    {
        [XmlIgnore]
        public static SubtitleCharSet[] CharSets;

        /// <summary>
        /// Each repeated Encoding child element becomes one array entry, with no wrapping element
        /// around the list.
        /// </summary>
        [XmlElement("Encoding")]
        public SubtitleEncoding[] Encodings;
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Key;

        /// <summary>
        /// Parses the charset resource into XmlCharset and keeps its CharSets; any failure is
        /// swallowed and leaves CharSets null.
        /// </summary>
        static SubtitleCharSet()
        {
            try
            {
                var sr = new StringReader(Documents.charset);
                var xmlSettings = new XmlReaderSettings
                {
                    IgnoreComments = true,
                    IgnoreWhitespace = true,
                    CloseInput = true,
                };
                using (var reader = XmlReader.Create(sr, xmlSettings))
                {
                    var xmlProfiles = new XmlSerializer(typeof(XmlCharset)).Deserialize(reader) as XmlCharset;
                    if (xmlProfiles != null)
                    {
                        CharSets = xmlProfiles.CharSets;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Matches on Name ignoring case; Key and Encodings are not compared.
        /// </summary>
        public bool Equals(SubtitleCharSet other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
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

            return this.Equals((SubtitleCharSet)obj);
        }

        public override int GetHashCode()
        {
            return this.Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
        }

        public static bool operator ==(SubtitleCharSet left, SubtitleCharSet right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(SubtitleCharSet left, SubtitleCharSet right)
        {
            return !object.Equals(left, right);
        }
    }

    public class SubtitleEncoding : IEquatable<SubtitleEncoding>
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string CodecPage;

        /// <summary>
        /// Matches on CodecPage ignoring case, so two encodings with different Name values but the
        /// same CodecPage are equal.
        /// </summary>
        public bool Equals(SubtitleEncoding other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(this.CodecPage, other.CodecPage, StringComparison.OrdinalIgnoreCase);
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

            return this.Equals((SubtitleEncoding)obj);
        }

        public override int GetHashCode()
        {
            // Hashes CodecPage with the same comparer Equals uses; null gives 0.
            return this.CodecPage == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.CodecPage);
        }

        public static bool operator ==(SubtitleEncoding left, SubtitleEncoding right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(SubtitleEncoding left, SubtitleEncoding right)
        {
            return !object.Equals(left, right);
        }
    }
}
