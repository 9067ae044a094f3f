using System;

namespace Zenvitor.Infrastructure.Configuration
{
    /// <summary>
    /// The storage of a <see cref="Configuration"/> class and its section name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConfigurationPatternAttribute : Attribute
    {
        public ConfigurationPatternAttribute(Pattern pattern, string section)
        {
            Pattern = pattern;
            Section = section;
        }

        public Pattern Pattern { get; private set; }

        public string Section { get; private set; }
    }
}
