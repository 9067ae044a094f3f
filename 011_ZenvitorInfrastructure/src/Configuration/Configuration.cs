using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Zenvitor.Infrastructure.Configuration
{
    /// <summary>
    /// Settings kept in a file. The public read/write properties of the subclass (those without
    /// [ConfigurationIgnore]) are its values; with [ConfigurationPattern(Pattern.Ini, section)]
    /// they are the "Name=value" lines of that INI section (the class name when no section is
    /// given). Other sections and lines of the file are kept as they are. Load and Save do not
    /// throw: a failure is left in <see cref="Error"/>.
    /// </summary>
    public abstract class Configuration
    {
        private readonly string _file;

        protected Configuration(string file)
        {
            _file = file;
        }

        /// <summary>The failure of the last Load or Save, or null.</summary>
        public Exception Error { get; protected set; }

        /// <summary>
        /// Reads the values from the file. A property missing from the file keeps its value; so
        /// does every property when the file does not exist yet.
        /// </summary>
        public virtual void Load()
        {
            Error = null;
            try
            {
                if (!File.Exists(_file))
                {
                    return;
                }
                var values = ReadSection(File.ReadAllLines(_file, Encoding.UTF8));
                Exception error = null;
                foreach (var info in GetProperties())
                {
                    string text;
                    if (!values.TryGetValue(info.Name, out text))
                    {
                        continue;
                    }
                    try
                    {
                        info.SetValue(this, FromText(info.PropertyType, text), null);
                    }
                    catch (Exception ex)
                    {
                        // One bad value leaves that property at its value; the others still load.
                        error = error ?? new FormatException(string.Format("[{0}] {1}={2}", Section, info.Name, text), ex);
                    }
                }
                Error = error;
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }

        /// <summary>
        /// Writes the values into the section, creating the file and its folder when needed.
        /// </summary>
        public virtual void Save()
        {
            Error = null;
            try
            {
                var lines = File.Exists(_file) ? File.ReadAllLines(_file, Encoding.UTF8).ToList() : new List<string>();
                var section = GetProperties().Select(info => string.Format("{0}={1}", info.Name, ToText(info.GetValue(this, null)))).ToList();

                var start = lines.FindIndex(line => IsSectionHeader(line, Section));
                if (start < 0)
                {
                    if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0)
                    {
                        lines.Add(string.Empty);
                    }
                    lines.Add(string.Format("[{0}]", Section));
                    lines.AddRange(section);
                }
                else
                {
                    var end = start + 1;
                    while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
                    {
                        end++;
                    }
                    // Lines of the section that are not properties of this class stay.
                    var names = new HashSet<string>(GetProperties().Select(info => info.Name), StringComparer.OrdinalIgnoreCase);
                    var kept = lines.Skip(start + 1).Take(end - start - 1)
                        .Where(line => !names.Contains(KeyOf(line) ?? string.Empty) && line.Trim().Length > 0);
                    var replaced = section.Concat(kept).ToList();
                    if (end < lines.Count)
                    {
                        replaced.Add(string.Empty);
                    }
                    lines.RemoveRange(start + 1, end - start - 1);
                    lines.InsertRange(start + 1, replaced);
                }

                var directory = Path.GetDirectoryName(Path.GetFullPath(_file));
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllLines(_file, lines, new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }

        private string Section
        {
            get
            {
                var pattern = GetType().GetCustomAttributes(typeof(ConfigurationPatternAttribute), true)
                    .OfType<ConfigurationPatternAttribute>().FirstOrDefault();
                return pattern != null && !string.IsNullOrEmpty(pattern.Section) ? pattern.Section : GetType().Name;
            }
        }

        private IEnumerable<PropertyInfo> GetProperties()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(info => info.CanRead && info.CanWrite && info.GetIndexParameters().Length == 0
                               && info.GetSetMethod() != null
                               && !info.IsDefined(typeof(ConfigurationIgnoreAttribute), true));
        }

        private Dictionary<string, string> ReadSection(IEnumerable<string> lines)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var inSection = false;
            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith("["))
                {
                    inSection = IsSectionHeader(trimmed, Section);
                    continue;
                }
                var key = KeyOf(line);
                if (inSection && key != null)
                {
                    values[key] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return values;
        }

        private static bool IsSectionHeader(string line, string section)
        {
            var trimmed = line.Trim();
            return trimmed.StartsWith("[") && trimmed.EndsWith("]")
                   && string.Equals(trimmed.Substring(1, trimmed.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
        }

        private static string KeyOf(string line)
        {
            var trimmed = line.TrimStart();
            if (trimmed.StartsWith(";") || trimmed.StartsWith("#"))
            {
                return null;
            }
            var index = line.IndexOf('=');
            return index > 0 ? line.Substring(0, index).Trim() : null;
        }

        private static string ToText(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is Enum)
            {
                return value.ToString();
            }
            return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }

        private static object FromText(Type type, string text)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(string))
            {
                return text;
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }
    }
}
