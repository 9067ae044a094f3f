using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace Zenvitor.Media.FFMpeg.Resources
{
    /// <summary>
    /// Represent all informations about custom profiles
    /// </summary>
    [XmlRoot("FormatCodecProfile")]
    public class XmlProfiles
    {
        /// <summary>
        /// Channel configurations container
        /// </summary>
        [XmlArray("Channels")]
        [XmlArrayItem("Channel")]
        public ChannelInfo[] Channels;

        /// <summary>
        /// Codec informations container
        /// </summary>
        [XmlArray("Codecs")]
        [XmlArrayItem("Codec")]
        public CodecInfo[] Codecs;

        /// <summary>
        /// Profiles container
        /// </summary>
        [XmlElement("Format")]
        public Profile[] Profiles;

        #region Singleton

        /// <summary>
        /// Global static instance of users profiles.
        /// </summary>
        [XmlIgnore]
        public static XmlProfiles Instance { get; }

        /// <summary>
        /// Static constructor for XmlProfiles singleton class
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        static XmlProfiles()
        {
            // A static constructor runs only once, so this check always passes. Instance starts
            // with all arrays null and nothing is loaded here.
            if (Instance == null)
                Instance = new XmlProfiles();
        }

        #endregion
    }
}
