using System;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using Zenvitor.Infrastructure.Utility;
using Documents = Zenvitor.VideoConverter.Resources.Properties.Resources;

namespace Zenvitor.Media.FFMpeg.Resources
{
    /// <summary>
    /// Root of the character set list. Instance below is read once from the built-in charset
    /// document.
    /// </summary>
    [XmlRoot("CharSetProfile")]
    public class XmlCharset
    {

        /// <summary>
        /// Character sets container
        /// </summary>
        [XmlElement("CharSet")]
        public SubtitleCharSet[] CharSets;

        #region Singleton

        /// <summary>
        /// Global static instance of the character sets.
        /// </summary>
        [XmlIgnore]
        public static XmlCharset Instance { get; }

        /// <summary>
        /// Static constructor for XmlCharset singleton class
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        static XmlCharset()
        {
            try
            {
                Instance = new XmlSerializer(typeof(XmlCharset)).Deserialize(new StringReader(Documents.charset)) as XmlCharset;
            }
            catch (Exception ex)
            {
                Log.E(ex);
            }
            if (Instance == null)
                Instance = new XmlCharset();
        }

        #endregion
    }
}
