using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// An XmlTextReader that reports the elements named in <see cref="Names"/> (compared ignoring
    /// case), and their attributes, in lower case, so XmlSerializer reads &lt;Item Name=".."&gt;
    /// like &lt;item name=".."&gt;.
    /// </summary>
    public class XmlTextToLowerReader : XmlTextReader
    {
        public XmlTextToLowerReader(TextReader input)
            : base(input)
        {
        }

        public string[] Names { get; set; }

        public override string LocalName
        {
            get { return ToLower(base.LocalName); }
        }

        public override string Name
        {
            get { return ToLower(base.Name); }
        }

        private string ToLower(string name)
        {
            if (Names == null)
            {
                return name;
            }
            switch (NodeType)
            {
                case XmlNodeType.Element:
                case XmlNodeType.EndElement:
                    return IsNamed(name) ? NameTable.Add(name.ToLowerInvariant()) : name;
                case XmlNodeType.Attribute:
                    return IsOwnerNamed() ? NameTable.Add(name.ToLowerInvariant()) : name;
                default:
                    return name;
            }
        }

        private bool IsNamed(string name)
        {
            return Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }

        private bool IsOwnerNamed()
        {
            // The element that owns the current attribute is where MoveToElement would go.
            return _ownerNamed;
        }

        private bool _ownerNamed;

        public override bool Read()
        {
            var result = base.Read();
            _ownerNamed = result && NodeType == XmlNodeType.Element && IsNamed(base.LocalName);
            return result;
        }
    }
}
