using System;
using System.Xml.Serialization;

namespace Zenvitor.Media.FFMpeg.Resources
{
    /// <summary>
    /// Represent informations about audio Encoder, and configurations
    /// </summary>
    [Serializable]
    public class ProfileAudio
    {
        /// <summary>
        /// Gets or sets the codec name
        /// </summary>
        [XmlAttribute]
        public string Codec;

        /// <summary>
        /// Gets or sets the audio stream channels.
        /// </summary>
        [XmlAttribute]
        public string Channels = "stereo";

        /// <summary>
        /// Gets or sets the audio sample rate
        /// </summary>
        [XmlAttribute]
        public string SampleRate = "44100";

        /// <summary>
        /// Gets or sets the Audio bitrate (Kbps)
        /// </summary>
        [XmlAttribute]
        public string BitRate = "128";

        public ProfileAudio() { }
        /// <summary>
        /// A null source keeps the defaults above.
        /// </summary>
        public ProfileAudio(ProfileAudio other)
        {
            if (other == null) return;

            Codec = other.Codec;
            Channels = other.Channels;
            SampleRate = other.SampleRate;
            BitRate = other.BitRate;
        }

    }
}
