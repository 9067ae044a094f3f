using System;
using System.Xml.Serialization;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// One text of a language pack: &lt;item name="key" value="text" /&gt;. Two items are equal
    /// when both name and value are.
    /// </summary>
    [Serializable]
    public class LanguageItem : IEquatable<LanguageItem>
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        public bool Equals(LanguageItem other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(Name, other.Name) && string.Equals(Value, other.Value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LanguageItem);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (Value != null ? Value.GetHashCode() : 0);
            }
        }
    }
}
