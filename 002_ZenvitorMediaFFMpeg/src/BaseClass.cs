/*
 * Holds five public native pointer fields per instance, each starting at IntPtr.Zero until
 * assigned.
 */
using System;

namespace Zenvitor.Media.FFMpeg
{
    public class BaseClass
    {
        public BaseClass()
        {}

        /// <summary>
        /// Zero means no pointer has been set.
        /// </summary>
        public IntPtr sws_opts = IntPtr.Zero;
        public IntPtr swr_opts = IntPtr.Zero;
        public IntPtr format_opts = IntPtr.Zero;
        public IntPtr codec_opts = IntPtr.Zero;
        public IntPtr resample_opts = IntPtr.Zero;
    }
}
