using System;

namespace Zenvitor.Utils.Record
{
    public static class SystemOperation
    {
        /// <summary>
        /// True on Windows XP (NT 5.x) or older.
        /// </summary>
        public static bool IsXPorOlder()
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major < 6;
        }
    }
}
