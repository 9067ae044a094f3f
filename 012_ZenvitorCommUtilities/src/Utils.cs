using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// String helpers shared by the parts of the program: regular expressions, file names from
    /// page titles or the clock, and the encoding of a command line handed between instances.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The first match of <paramref name="pattern"/> in <paramref name="input"/>, or an empty
        /// string. With <paramref name="singleLine"/> '.' also matches line breaks, so a pattern
        /// such as "&lt;group id=\"x\".*" runs on to the end of the text.
        /// </summary>
        public static string RegexGet(string input, string pattern, bool singleLine)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            return Regex.Match(input, pattern, singleLine ? RegexOptions.Singleline : RegexOptions.None).Value;
        }

        /// <summary>
        /// The text without the characters a file name may not hold, trimmed. Null stays null.
        /// </summary>
        public static string RemoveInvalidChars(string text)
        {
            if (text == null)
            {
                return null;
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(text.Where(c => !invalid.Contains(c)).ToArray()).Trim();
        }

        /// <summary>
        /// A file name made of the local date and time, its parts joined by
        /// <paramref name="separator"/>, e.g. "2024-05-01-13-45-10", with the milliseconds
        /// appended when <paramref name="withMilliseconds"/> is set.
        /// </summary>
        public static string GetFilenameFromTime(bool withMilliseconds, string separator)
        {
            DateTime now = DateTime.Now;
            string[] parts = new[] { "yyyy", "MM", "dd", "HH", "mm", "ss" }.Select(f => now.ToString(f, CultureInfo.InvariantCulture)).ToArray();
            string name = string.Join(separator, parts);
            return withMilliseconds ? name + separator + now.ToString("fff", CultureInfo.InvariantCulture) : name;
        }

        /// <summary>
        /// The decoded text of the page's &lt;title&gt; element, or an empty string.
        /// </summary>
        public static string GetTitleFromHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }
            string title = Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;
            return WebUtility.HtmlDecode(Regex.Replace(title, @"\s+", " ")).Trim();
        }

        /// <summary>
        /// The address of the folder that holds <paramref name="uri"/>, ending in '/': for
        /// http://host/a/b/page.html?x=1 it is http://host/a/b/.
        /// </summary>
        public static string GetParentUriString(Uri uri)
        {
            return new Uri(uri, "./").AbsoluteUri;
        }

        /// <summary>
        /// Encodes a command line for the running instance (see <see cref="DecryptString"/>).
        /// </summary>
        public static string EncryptString(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Decodes a command line that another instance encoded with <see cref="EncryptString"/>.
        /// </summary>
        public static string DecryptString(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
