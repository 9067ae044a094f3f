/*
 * Holds one language pack read from a Product XML root: the LangName, FullName and LangCode
 * attributes and the repeated item and information elements. It also carries a display name, an
 * image and a lookup cache, none of which are serialized. Equality and hashing use only Name and
 * LangName, so packs loaded from different sources count as the same language when both values
 * match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Zenvitor.Infrastructure.SystemEx;

namespace Zenvitor.VideoConverter.Resources
{
  [XmlRoot("Product")]
  public class LanguageInfo : IEquatable<LanguageInfo>
  {
    [XmlIgnore]
    public string Name;
    [XmlIgnore]
    public Image Image;
    [XmlAttribute]
    public string LangName;
    [XmlAttribute]
    public string FullName;
    [XmlAttribute]
    public string LangCode;
    [XmlElement("item")]
    public LanguageItem[] Items;
    [XmlElement("information")]
    public LanguageItem[] Informations;

    /// <summary>
    /// Filled by Languages.Refresh from Items with case-insensitive keys. It is empty when Items is
    /// null or holds duplicate names.
    /// </summary>
    [XmlIgnore]
    internal Dictionary<string, string> Cache { get; set; }

    public bool Equals(LanguageInfo other)
    {
      if (other == null)
        return false;

      if (ReferenceEquals(this, other))
        return true;

      return string.Equals(Name, other.Name) && string.Equals(LangName, other.LangName);
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if (ReferenceEquals(this, obj))
        return true;

      if (obj.GetType() != GetType())
        return false;

      return Equals((LanguageInfo)obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (LangName != null ? LangName.GetHashCode() : 0);
      }
    }

    /// <summary>
    /// Static object.Equals handles nulls and then calls the Equals(object) override, so two nulls
    /// compare equal.
    /// </summary>
    public static bool operator ==(LanguageInfo left, LanguageInfo right)
    {
      return Equals(left, right);
    }

    public static bool operator !=(LanguageInfo left, LanguageInfo right)
    {
      return !Equals(left, right);
    }
  }
}
