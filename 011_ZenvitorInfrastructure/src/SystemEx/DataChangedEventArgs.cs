using System;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// Event data of a value that changed: the value before and the value after.
    /// </summary>
    public class DataChangedEventArgs<TOld, TNew> : EventArgs
    {
        public DataChangedEventArgs(TOld oldData, TNew newData)
        {
            OldData = oldData;
            NewData = newData;
        }

        public TOld OldData { get; private set; }

        public TNew NewData { get; private set; }
    }
}
