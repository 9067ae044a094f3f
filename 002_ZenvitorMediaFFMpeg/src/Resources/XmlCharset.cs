using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace Zenvitor.Media.FFMpeg.Resources
{
    /// <summary>
    /// Root of the character set list. Instance below is created once and starts with CharSets
    /// null.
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
            if (Instance == null)
                Instance = new XmlCharset();
        }

        #endregion
    }
}
