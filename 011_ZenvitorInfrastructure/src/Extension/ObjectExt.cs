using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Zenvitor.Infrastructure.Extension
{
    public static class ObjectExt
    {
        /// <summary>
        /// A deep copy made by a serialization round trip; fields marked [NonSerialized] are left at their
        /// defaults.
        /// </summary>
        public static T DeepClone<T>(this T source)
        {
            if (ReferenceEquals(source, null))
            {
                return default(T);
            }
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
