using System;

namespace Zenvitor.Infrastructure.Configuration
{
    /// <summary>
    /// A member that a <see cref="Configuration"/> neither loads nor saves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ConfigurationIgnoreAttribute : Attribute
    {
    }
}
