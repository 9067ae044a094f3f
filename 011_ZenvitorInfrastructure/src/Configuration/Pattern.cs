namespace Zenvitor.Infrastructure.Configuration
{
    /// <summary>
    /// How a <see cref="Configuration"/> is stored.
    /// </summary>
    public enum Pattern
    {
        /// <summary>A section of an INI file: one "Name=value" line per property.</summary>
        Ini,
    }
}
