using System;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// Thrown when a lazily prepared object cannot be made ready.
    /// </summary>
    [Serializable]
    public class DormemexException : Exception
    {
        public DormemexException(string message)
            : base(message)
        {
        }

        public DormemexException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
