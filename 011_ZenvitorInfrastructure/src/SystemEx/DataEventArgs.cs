using System;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// Event data carrying one value.
    /// </summary>
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }
}
