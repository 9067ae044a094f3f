using System;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// Marks how a property shows in the debug dump of changed properties; IsHidden leaves it out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DebugShowAttribute : Attribute
    {
        public bool IsHidden { get; set; }
    }
}
