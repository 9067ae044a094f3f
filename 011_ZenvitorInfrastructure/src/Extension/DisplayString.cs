using System;

namespace Zenvitor.Infrastructure.Extension
{
    /// <summary>
    /// A list item that carries a value and shows it as text. Two items with the same value are equal,
    /// so a new one can be used to select the stored one.
    /// </summary>
    public class DisplayString : IEquatable<DisplayString>
    {
        public DisplayString(string data)
        {
            Data = data;
        }

        public string Data { get; private set; }

        public bool Equals(DisplayString other)
        {
            return other != null && string.Equals(Data, other.Data, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DisplayString);
        }

        public override int GetHashCode()
        {
            return Data == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Data);
        }

        public override string ToString()
        {
            return Data ?? string.Empty;
        }
    }
}
