using System.IO;
using System.Linq;

namespace Zenvitor.Utils.Record.Utils
{
    public static class FileNameProcessor
    {
        private static readonly char[] ErrorChars = Path.GetInvalidFileNameChars().Union("\\/:*?\"<>|").ToArray();

        /// <summary>
        /// The name without the characters a file name may not hold on Windows or here.
        /// </summary>
        public static string RemoveErrorChars(string fileName)
        {
            return new string((fileName ?? "").Where(c => !ErrorChars.Contains(c)).ToArray());
        }
    }
}
