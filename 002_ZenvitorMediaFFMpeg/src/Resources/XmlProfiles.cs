using System;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using Zenvitor.Infrastructure.Utility;
using Documents = Zenvitor.VideoConverter.Resources.Properties.Resources;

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
            // Instance is read from the built-in profile document; if that fails it starts with
            // all arrays null.
            try
            {
                Instance = new XmlSerializer(typeof(XmlProfiles)).Deserialize(new StringReader(Documents.profile)) as XmlProfiles;
            }
            catch (Exception ex)
            {
                Log.E(ex);
            }
            if (Instance == null)
                Instance = new XmlProfiles();
        }

        #endregion
    }
}
