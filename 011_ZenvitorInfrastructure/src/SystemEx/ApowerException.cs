using System;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// Thrown when an operation is refused in the object's current state.
    /// </summary>
    [Serializable]
    public class ApowerException : Exception
    {
        public ApowerException(string message)
            : base(message)
        {
        }
    }
}
