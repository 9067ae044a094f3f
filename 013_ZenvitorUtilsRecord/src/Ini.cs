/*
 * Keeps settings as UTF-8 "key=value" lines in the file at IniFilePath. The typed Get overloads
 * parse the raw string that Read returns and fall back to their default, and the typed Write
 * overloads format the value and hand it to Store. Read and Store both open the whole file on
 * every call under one shared lock, so nothing is cached but the path. Store rewrites the entire
 * file each time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Zenvitor.Utils.Record
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers of the file IniFilePath.
    /// Section and key names are matched without regard to case. A value that is missing or does
    /// not parse gives the default.
    /// </summary>
    public static class Ini
    {
        /// <summary>
        /// Shared by Read and Store so that a rewrite on one thread cannot interleave with a read
        /// on another; being a plain lock, it only orders threads of this process.
        /// </summary>
        private static readonly object fileLock = new object();

        /// <summary>
        /// Null or empty makes every Get return its default and every Write do nothing; the file's
        /// folder is created on the first write.
        /// </summary>
        public static string IniFilePath { get; set; }

        public static string Get(string section, string key, string defaultValue)
        {
            string value = Read(section, key);
            // A key that is present with an empty value gives "", not the default.
            return value ?? defaultValue;
        }

        public static int Get(string section, string key, int defaultValue)
        {
            int value;
            // Invariant culture, so text such as "12" or "-3" parses the same in any locale; text
            // like "abc" gives the default.
            return int.TryParse(Read(section, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static float Get(string section, string key, float defaultValue)
        {
            float value;
            // Invariant culture matches the float Write, so "1.5" reads back the same whatever the
            // user's locale.
            return float.TryParse(Read(section, key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static bool Get(string section, string key, bool defaultValue)
        {
            string text = Read(section, key);
            bool value;
            // "True" or "false" in any case is accepted, as the bool Write stores it; otherwise
            // any integer counts, e.g. "0" is false and "2" is true.
            if (bool.TryParse(text, out value))
            {
                return value;
            }
            int number;
            return int.TryParse(text, out number) ? number != 0 : defaultValue;
        }

        public static Color Get(string section, string key, Color defaultValue)
        {
            string text = Read(section, key);
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }
            try
            {
                // Takes HTML forms such as "#FF0000" or "Red", which is what
                // ColorTranslator.ToHtml writes; text it cannot parse throws and falls back to the
                // default.
                return ColorTranslator.FromHtml(text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static void Write(string section, string key, string value)
        {
            // Null is stored as an empty value, which the string Get then returns as "" rather
            // than its default.
            Store(section, key, value ?? "");
        }

        public static void Write(string section, string key, int value)
        {
            Store(section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Write(string section, string key, float value)
        {
            Store(section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Write(string section, string key, bool value)
        {
            Store(section, key, value.ToString());
        }

        public static void Write(string section, string key, Color value)
        {
            Store(section, key, ColorTranslator.ToHtml(value));
        }

        private static string Read(string section, string key)
        {
            lock (fileLock)
            {
                string path = IniFilePath;
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    return null;
                }

                bool inSection = false;
                // The first matching key wins; a section name that appears twice is searched at
                // each appearance, in file order.
                foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
                {
                    string line = rawLine.Trim();
                    // A header ends the previous section, so keys after a different header are
                    // never matched.
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    }
                    else if (inSection)
                    {
                        int equal = line.IndexOf('=');
                        // equal > 0 skips lines without '=' and lines whose key name would be
                        // empty.
                        if (equal > 0 && string.Equals(line.Substring(0, equal).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        {
                            return line.Substring(equal + 1).Trim();
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Replaces the key's line, or adds it at the end of its section (the section at the end
        /// of the file when it is new).
        /// </summary>
        private static void Store(string section, string key, string value)
        {
            lock (fileLock)
            {
                string path = IniFilePath;
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.UTF8)) : new List<string>();
                string entry = key + "=" + value;
                // sectionLine is the first matching header; insertAt follows that section's last
                // non-blank line, so a new key lands before any trailing blank lines.
                int sectionLine = -1;
                int insertAt = -1;
                for (int i = 0; i < lines.Count; i++)
                {
                    string line = lines[i].Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        if (sectionLine >= 0)
                        {
                            // Only the first section of that name is updated; the next header ends
                            // the scan.
                            break;
                        }
                        if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                        {
                            sectionLine = i;
                            insertAt = i + 1;
                        }
                    }
                    else if (sectionLine >= 0)
                    {
                        int equal = line.IndexOf('=');
                        if (equal > 0 && string.Equals(line.Substring(0, equal).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        {
                            lines[i] = entry;
                            // -1 marks that the existing line was replaced, so nothing is inserted
                            // below.
                            insertAt = -1;
                            break;
                        }
                        if (line.Length > 0)
                        {
                            insertAt = i + 1;
                        }
                    }
                }

                // Example: with no file, Write("Video", "Fps", 30) writes just "[Video]" and
                // "Fps=30".
                if (sectionLine < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(entry);
                }
                else if (insertAt >= 0)
                {
                    // Example: for "[A]", "x=1", "", "[B]", storing y=2 in A gives insertAt 2, so
                    // the lines become "[A]", "x=1", "y=2", "", "[B]".
                    lines.Insert(insertAt, entry);
                }

                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // Written as UTF-8 without a byte-order mark, which Read's UTF-8 decoding reads
                // back unchanged.
                File.WriteAllLines(path, lines.ToArray(), new UTF8Encoding(false));
            }
        }
    }
}
