/*
 * Root of an XML charset profile, holding its list of subtitle charsets.
 */
using System.Xml.Serialization;

namespace Zenvitor.VideoConverter.Resources
{
    [XmlRoot("CharSetProfile")]
    public class XmlCharset
    {
        [XmlElement("CharSet")]
        public SubtitleCharSet[] CharSets;
        
    }
}
