namespace Zenvitor.Infrastructure.NativeMethod
{
    /// <summary>
    /// Window messages (WM_*).
    /// </summary>
    public enum WindowMessages
    {
        WM_NCHITTEST = 0x0084,
        WM_SYSCOMMAND = 0x0112,
    }

    /// <summary>
    /// WM_SYSCOMMAND commands (SC_*).
    /// </summary>
    public enum SystemCommands
    {
        SC_CLOSE = 0xF060,
    }

    /// <summary>
    /// SetWindowLong indexes (GWL_*).
    /// </summary>
    public enum WindowLong
    {
        GWL_WNDPROC = -4,
    }

    /// <summary>
    /// WM_NCHITTEST results (HT*).
    /// </summary>
    public enum WindowHitTests
    {
        HTTRANSPARENT = -1,
    }
}
