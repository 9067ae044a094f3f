using System;

namespace Zenvitor.VideoEditor.Helper
{
    /// <summary>
    /// Callback handed to MediaLib.dll for progress, open, render and state changes. The pointer
    /// is the native record of the event (a ProgressInfo for progress); its meaning for the
    /// player callbacks is up to the handler.
    /// </summary>
    public delegate int CSCallback(IntPtr frameptr);
}
