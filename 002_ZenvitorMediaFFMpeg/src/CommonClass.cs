/*
 * Static helpers that probe media files and run conversion jobs through FFmpeg, MediaInfo and SDL,
 * plus numeric helpers that reproduce FFmpeg's C macros for tags, rounding, colour conversion and
 * alpha blending. CheckInputMedia fills a ConvertTask with stream indexes, codec names, sizes,
 * rates and a duration in microseconds. The merge checks and CheckMergeVideosAudiosState then read
 * those fields to decide per task whether audio or video must be re-encoded or can be
 * stream-copied. CapturePicture, ContactFiles, ContactVideoAndAudio and VideoToGIF each build a
 * ConvertTask and hand it to a new VideoConvert. InitFFMpegDll must have set InitDllDone before
 * CheckInputMedia will probe anything. codec_lock serialises the FFmpeg open and probe calls, and
 * a set of static fields carries two-phase merge progress between ContactVideoAndAudio and its
 * progress handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Media.FFMpeg;
using System.Threading;


namespace Zenvitor.Media.FFMpeg
{
    public class CommonClass
    {
        #region 常量定义

        /// <summary>
        /// FIX scales a real coefficient by 1 &lt;&lt; SCALEBITS, which is 1024, giving ten
        /// fractional bits. ONE_HALF is 512, half of that unit, and is added before shifting right
        /// so that the shift rounds to nearest instead of truncating.
        /// </summary>
        public const int SCALEBITS            = 10;
        public const int ONE_HALF             = 512;
        /// <summary>
        /// SM_SERVERR2 is the GetSystemMetrics index that GetOperateSystemName uses to tell Server
        /// 2003 apart from its R2 release. The VER_NT_* values mirror the product types found in
        /// OSVERSIONINFOEX.wProductType, and the VER_SUITE_* values mirror the suite-mask bits.
        /// </summary>
        public const int SM_SERVERR2          = 89;
        public const int VER_NT_DOMAIN_CONTROLLER = 0x0000002;
        public const int VER_NT_SERVER = 0x0000003;
        public const int VER_NT_WORKSTATION = 0x0000001;
        public const int VER_SUITE_BACKOFFICE = 0x00000004;
        public const int VER_SUITE_BLADE = 0x00000400;
        public const int VER_SUITE_COMPUTE_SERVER = 0x00004000;
        public const int VER_SUITE_DATACENTER = 0x00000080;
        public const int VER_SUITE_ENTERPRISE = 0x0000002;
        public const int VER_SUITE_EMBEDDEDNT = 0x00000040;
        public const int VER_SUITE_PERSONAL = 0x00000200;
        public const int VER_SUITE_SINGLEUSERTS = 0x00000100;
        public const int VER_SUITE_SMALLBUSINESS = 0x00000001;
        public const int VER_SUITE_SMALLBUSINESS_RESTRICTED = 0x00000020;
        public const int VER_SUITE_STORAGE_SERVER = 0x00002000;
        public const int VER_SUITE_TERMINAL = 0x00000010;
        public const int VER_SUITE_WH_SERVER = 0x00008000;


        #endregion

        #region WINAPI


        /// <summary>
        /// Raw kernel32 block copy. CropAVPicture uses it to copy one pixel row per call, with
        /// Length given in bytes.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);
        /// <summary>
        /// Fills the struct passed by reference. The caller has to set dwOSVersionInfoSize to the
        /// marshalled struct size first, because that is how the API knows it received the extended
        /// layout.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool GetVersionEx(ref OSVERSIONINFOEX lpVersionInfo);
        /// <summary>
        /// Called with SM_SERVERR2 only; a non-zero result marks the R2 edition of Server 2003.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetSystemMetrics(int nIndex);


        #endregion

        #region 引入库函数

        internal static  bool bb = false;

        public static readonly object pic_lock = new object();
        /// <summary>
        /// Held around avcodec_open2 and avformat_find_stream_info so that threads running
        /// conversions or probes at the same moment never execute those FFmpeg calls concurrently.
        /// </summary>
        internal static readonly object codec_lock = new object();

        internal static bool bplay = false;

        /// <summary>
        /// Returns avcodec_open2's own result, which is 0 on success and a negative FFmpeg error
        /// code on failure. options is passed by reference because FFmpeg can replace the
        /// dictionary with the entries it did not consume.
        /// </summary>
        internal static int Lock_Avcodec_Open(IntPtr avctx, IntPtr codec, ref IntPtr options)
        {
            int ret = 0;
            lock (codec_lock)
            {
                ret = AVCodecDll.avcodec_open2(avctx, codec, ref options);
            }
            return ret;
        }

        /// <summary>
        /// ret starts at -1 and becomes 0 once the lock is taken. Any managed exception thrown by
        /// the native call or its marshalling is logged and turned into -1, so callers only need to
        /// test for ret &lt; 0.
        /// </summary>
        internal static int Lock_Avformat_Find_Stream_Info(IntPtr ic, IntPtr[] options)
        {
            int ret = -1;
            lock (codec_lock)
            {
                ret = 0;
                try
                {
                    ret = AVFormatDll.avformat_find_stream_info(ic, options);
                }
                catch (Exception ex)
                {
                    ret = -1;   
                    //跟踪当前信息
                    Log.E(ex.Message);
                }
            } 
            return ret;
        }

        /// <summary>
        /// Implements the four operations of FFmpeg's AVLockOp lock-manager protocol on top of SDL
        /// mutexes. Create stores the new mutex in pmtx and fails with -1 if SDL returned no
        /// handle. Obtain and release pass SDL's own status through, where 0 means success. Destroy
        /// ignores a null handle, and any unknown operation returns -1.
        /// </summary>
        internal static int LockMgr(ref IntPtr pmtx, AVLockOp op)
        {
            switch (op)
            {
                case AVLockOp.AV_LOCK_CREATE:
                    pmtx = SDL.SDL_CreateMutex();
                    if (pmtx == IntPtr.Zero)
                    {
                        return -1;
                    }
                    return 0;

                case AVLockOp.AV_LOCK_OBTAIN:
                    return SDL.SDL_LockMutex(pmtx);

                case AVLockOp.AV_LOCK_RELEASE:
                    return SDL.SDL_UnlockMutex(pmtx);

                case AVLockOp.AV_LOCK_DESTROY:
                    if (pmtx != IntPtr.Zero)
                    {
                        SDL.SDL_DestroyMutex(pmtx);
                    }
                    return 0;

                default:
                    return -1;
            }
        }
        #endregion

        #region  事件定义

        /// <summary>
        /// Backing delegate for the InitFish event. InitFFMpegDll invokes it with TASK_ERROR when
        /// SDL_Init fails.
        /// </summary>
        private static VideoProgressEventHandler initFishHandlers = null;
        /// <summary>
        /// fonts初始化事件
        /// </summary>
        public static event VideoProgressEventHandler InitFish
        {
            // Lock-free add. The loop snapshots the current delegate, combines the new handler
            // with it, and publishes the result only if the field still holds the snapshot. If
            // another thread changed the field in between, CompareExchange returns a different
            // value and the loop retries against the fresh list.
            add
            {
                VideoProgressEventHandler oldh;
                VideoProgressEventHandler newh;
                do
                {
                    oldh = initFishHandlers;
                    newh = (VideoProgressEventHandler)Delegate.Combine(oldh, value);
                } while (Interlocked.CompareExchange(ref initFishHandlers, newh, oldh) != oldh);
            }
            // Same compare-and-swap loop as add. Delegate.Remove returns the list unchanged when
            // the handler is not subscribed, so removing an unknown handler does nothing.
            remove
            {
                VideoProgressEventHandler oldh;
                VideoProgressEventHandler newh;
                do
                {
                    oldh = initFishHandlers;
                    newh = (VideoProgressEventHandler)Delegate.Remove(oldh, value);
                } while (Interlocked.CompareExchange(ref initFishHandlers, newh, oldh) != oldh);
            }
        }

        #endregion

        /// <summary>
        /// 引用对象c#版本
        /// </summary>
        public struct OSVERSIONINFOEX { // Added in Windows 2000 or later.
            /// <summary>
            /// 结构的大小，以字节为单位。 
            /// </summary>
            public uint dwOSVersionInfoSize;
            /// <summary>
            /// // Operating system major version，主要版本 
            /// </summary>
            public uint dwMajorVersion;
            /// <summary>
            /// // Operating system minor version，次要版本
            /// </summary>
            public uint dwMinorVersion;
            /// <summary>
            ///  // Operating system build number，内部版本号
            /// </summary>
            public uint dwBuildNumber;
            /// <summary>
            /// // Operating system platform
            /// </summary>
            public uint dwPlatformId;
            /// <summary>
            /// // Latest service pack installed
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public char[] szCSDVersion;

            /// <summary>
            ///  Service pack major version
            /// </summary>
            public ushort wServicePackMajor;
            /// <summary>
            /// // Service pack minor version
            /// </summary>
            public ushort wServicePackMinor;
            /// <summary>
            /// // Suites available on the system
            /// </summary>
            public ushort wSuiteMask;
            /// <summary>
            /// Operating system's product type
            /// </summary>
            public byte wProductType;
            /// <summary>
            ///   Reserved
            /// </summary>
            public byte wReserved;
        }

        #region 计算函数
        /// <summary>
        /// Construct a four-character-code from four characters
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static long MKTAG(char a, char b, char c, char d)
        {
            // Packs a into the lowest byte and d into the highest. For example,
            // MKTAG('A','B','C','D') gives 0x44434241. The uint cast keeps the result positive
            // when d is 0x80 or above, where the int expression would be negative. A char above
            // 0xFF would spill into the next byte.
            return (uint)(a | (b << 8) | (c << 16) | (d << 24));
        }

        /// <summary>
        /// Construct a four-character-code with bigendian from four characters
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static long MKBETAG(char a, char b, char c, char d)
        {
            // Big-endian order: a goes to the highest byte. For example, MKBETAG('A','B','C','D')
            // gives 0x41424344.
            return (uint)(d | (c << 8) | (b << 16) | (a << 24));
        }

        /// <summary>
        /// error codes,Error tag
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static int FFERRTAG(char a, char b, char c, char d)
        {
            // Negates the little-endian tag after narrowing it to int, which produces FFmpeg-style
            // negative error codes. For example, FFERRTAG('A','B','C','D') gives -0x44434241.
            return -(int)MKTAG(a, b, c, d);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static T FFMIN<T>(T a, T b) where T : IComparable<T>
        {
            // When the two values compare equal, a is returned.
            return a.CompareTo(b) <= 0 ? a : b;
        }


        public static T FFMAX<T>(T a, T b) where T:IComparable<T>
        {
            // Uses a strict comparison, so when the values are equal b is returned rather than a.
            return a.CompareTo(b) > 0 ? a : b;
        }

        /// <summary>
        /// 常规取整函数
        /// lrint uses the current rounding mode can produce either behavior.
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static int lrint(double f)
        {
            // Non-negative input gets 0.5 added and is then truncated toward zero, so 2.5 becomes
            // 3 and 2.4 becomes 2. Negative input has 0.4 subtracted before truncation, so -2.7
            // becomes -3.1 and then -3, while -2.5 becomes -2.9 and then -2.
            return (f >= 0.0) ? (int)(f + 0.5) : (int)(f - 0.4);
        }

        /// <summary>
        /// 常规取整函数
        /// lrintf rounds half-way cases away from zero
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static int lrintf(double f)
        {
            // Same scheme as lrint. The positive offset 0.5f is exactly 0.5, and the negative
            // offset is the float 0.4f widened to double.
            return (f >= 0.0) ? (int)(f + 0.5f) : (int)(f - 0.4000000059604645);
        }

        /// <summary>
        /// 常规取整函数
        /// llrintf rounds half-way cases away from zero.
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static long llrintf(double f)
        {
            // Returns long, so results beyond the int range keep their full value instead of being
            // cut to 32 bits.
            return (f >= 0.0) ? (long)(f + 0.5f) : (long)(f - 0.4);
        }

        /// <summary>
        /// 常规取整函数
        /// llrint is equvalent to using llrintf and rounding half-way cases away from zero
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static long llrint(double f)
        {
            // Long-returning counterpart of lrintf, with the same offsets.
            return (f >= 0.0) ? (long)(f + 0.5f) : (long)(f - 0.4000000059604645);
        }

        /// <summary>
        /// 将字符串开头的数字部分转换为长整型
        /// </summary>
        /// <param name="str"></param>
        /// <param name="index">第一个非数字字符的位置，-1表示没有</param>
        /// <param name="nbase">进制，0表示根据前缀自动判断</param>
        /// <returns></returns>
        internal static long ConvertToLong(string str, out int index, int nbase)
        {
            // Parses the numeric prefix of str. index receives the position of the first character
            // that is not a digit, or -1 when the scan reached the end or the parse failed. With
            // nbase 0 the radix comes from the prefix: "0x" or "0X" gives hex, scanned from
            // position 2; a leading '0' gives octal; a leading sign gives decimal, scanned from
            // position 1. Example: "0x1Fz" stops at 'z' with index 4 and Convert.ToInt64("0x1F",
            // 16) returns 31. A non-zero nbase is passed straight to Convert.ToInt64, which
            // accepts only 2, 8, 10 or 16.
            index = -1;
            int radix = 0;
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }
            string digits = "0123456789";
            int pos = 0;
            // The prefix checks apply only to strings longer than two characters. Shorter strings
            // starting with '0' get radix 8 but scan from position 0.
            if (str.Length > 2)
            {
                if (str[0] == '0' && (str[1] == 'x' || str[1] == 'X'))
                {
                    radix = 16;
                    digits = "0123456789abcdefABCDEF";
                    pos = 2;
                }
                else if (str[0] == '0')
                {
                    radix = 8;
                    pos = 1;
                }
                else if (str[0] == '-' || str[0] == '+')
                {
                    radix = 10;
                    pos = 1;
                }
                else
                {
                    radix = 10;
                    pos = 0;
                }
            }
            else if (str[0] == '0')
            {
                radix = 8;
            }
            else
            {
                radix = 10;
                pos = 0;
            }

            // Accepted characters are the ten decimal digits, or the hex set after a 0x prefix.
            // The substring passed to Convert keeps any sign or prefix, since the scan started
            // after it.
            while (pos < str.Length)
            {
                if (!digits.Contains(str[pos].ToString()))
                {
                    index = pos;
                    break;
                }
                pos++;
            }

            // pos 0 means the very first character was rejected, so the result is 0 with index -1.
            if (pos == 0)
            {
                index = -1;
                return 0;
            }
            // Format and overflow failures are logged and yield 0 with index -1. A genuine value
            // of 0 and a failure can therefore only be told apart through the log.
            try
            {
                if (nbase == 0)
                {
                    return Convert.ToInt64(str.Substring(0, pos), radix);
                }
                return Convert.ToInt64(str.Substring(0, pos), nbase);
            }
            catch (FormatException ex)
            {
                index = -1;
                Log.E(ex);
            }
            catch (OverflowException ex)
            {
                index = -1;
                Log.E(ex);
            }
            return 0;
        }

        /// <summary>
        /// Parses a leading integer and ignores trailing text, returning false when there is none.
        /// A sign is allowed only at position 0. The string is cut at the first later non-digit
        /// unless that character follows a sign directly. Examples: "42px" gives 42 and true,
        /// "12.5" gives 12, "-x" and "abc" give false. str must not be null. On failure TryParse
        /// leaves num at 0.
        /// </summary>
        internal static bool atoi(string str, ref int num)
        {
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] < '0' || str[i] > '9')
                {
                    if (i == 0)
                    {
                        if (str[i] != '-' && str[i] != '+')
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (str[i - 1] == '-' || str[i - 1] == '+')
                        {
                            return false;
                        }
                        str = str.Substring(0, i);
                        break;
                    }
                }
            }
            if (!int.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out num))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取以0结尾的字节串长度
        /// </summary>
        /// <param name="ptr"></param>
        /// <returns></returns>
        public static unsafe int IntptrBytesLen(IntPtr ptr)
        {
            // Counts bytes up to the first zero, the way C's strlen does. A null pointer returns
            // -1 with a log entry. The memory must contain a terminating zero for the loop to
            // stop. Managed exceptions raised during the walk are logged and also give -1.
            int len = 0;
            if (ptr == IntPtr.Zero)
            {
                Log.E("IntptrBytesLen error: ptr=IntPtr.Zero");
                return -1;
            }
            try
            {
                for (byte* p = (byte*)ptr.ToPointer(); *p != 0; p++)
                {
                    len++;
                }
            }
            catch (Exception ex)
            {
                Log.E("IntptrBytesLen error: " + ex);
                len = -1;
            }
            return len;
        }

        /// <summary>
        /// 获取操作系统名称
        /// </summary>
        /// <param name="system_name"></param>
        /// <param name="server_flag">是否为服务器系统</param>
        /// <returns></returns>
        public static bool GetOperateSystemName(ref string system_name, out bool server_flag)
        {
            // Returns false only when GetVersionEx fails. Otherwise it returns true even if no
            // case matched, in which case system_name keeps the caller's value. Since Windows 8.1,
            // GetVersionEx reports the version the application manifest declares support for, so
            // the major version 10 branch is reached only under such a manifest.
            server_flag = false;
            OSVERSIONINFOEX osvi = new OSVERSIONINFOEX();
            osvi.dwOSVersionInfoSize = (uint)Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            if (!GetVersionEx(ref osvi))
            {
                return false;
            }
            switch (osvi.dwMajorVersion)
            {
                case 4:
                    switch (osvi.dwMinorVersion)
                    {
                        case 0:
                            // Platform id 2 names NT 4.0 and 1 names Windows 95. Any other id
                            // leaves the name unchanged.
                            if (osvi.dwPlatformId == 2)
                            {
                                system_name = "Microsoft Windows NT 4.0";
                            }
                            else if (osvi.dwPlatformId == 1)
                            {
                                system_name = "Microsoft Windows 95";
                            }
                            break;
                        case 10:
                            system_name = "Microsoft Windows 98";
                            break;
                        case 90:
                            system_name = "Microsoft Windows Me";
                            break;
                    }
                    break;
                case 5:
                    switch (osvi.dwMinorVersion)
                    {
                        case 0:
                            system_name = "Microsoft Windows 2000";
                            break;
                        case 1:
                            system_name = "Microsoft Windows XP";
                            break;
                        case 2:
                            // Version 5.2 is split three ways. A workstation product on a 64-bit
                            // OS is XP x64. Otherwise SM_SERVERR2 separates Server 2003 from R2,
                            // and both of those set server_flag.
                            if (osvi.wProductType == VER_NT_WORKSTATION && Environment.Is64BitOperatingSystem)
                            {
                                system_name = "Microsoft Windows XP Professional x64 Edition";
                            }
                            else if (GetSystemMetrics(SM_SERVERR2) == 0)
                            {
                                system_name = "Microsoft Windows Server 2003";
                                server_flag = true;
                            }
                            else
                            {
                                system_name = "Microsoft Windows Server 2003 R2";
                                server_flag = true;
                            }
                            break;
                    }
                    break;
                case 6:
                    switch (osvi.dwMinorVersion)
                    {
                        // For each 6.x minor version, a workstation product type gets the client
                        // name. Any other product type, server or domain controller, gets the
                        // server name and server_flag set to true.
                        case 0:
                            if (osvi.wProductType == VER_NT_WORKSTATION)
                            {
                                system_name = "Microsoft Windows Vista";
                            }
                            else
                            {
                                system_name = "Microsoft Windows Server 2008";
                                server_flag = true;
                            }
                            break;
                        case 1:
                            if (osvi.wProductType == VER_NT_WORKSTATION)
                            {
                                system_name = "Microsoft Windows 7";
                            }
                            else
                            {
                                system_name = "Microsoft Windows Server 2008 R2";
                                server_flag = true;
                            }
                            break;
                        case 2:
                            if (osvi.wProductType == VER_NT_WORKSTATION)
                            {
                                system_name = "Microsoft Windows 8";
                            }
                            else
                            {
                                system_name = "Microsoft Windows Server 2012";
                                server_flag = true;
                            }
                            break;
                        case 3:
                            if (osvi.wProductType == VER_NT_WORKSTATION)
                            {
                                system_name = "Microsoft Windows 8.1";
                            }
                            else
                            {
                                system_name = "Microsoft Windows Server 2012 R2";
                                server_flag = true;
                            }
                            break;
                        // Minor 4 is named only for workstations; a server product leaves
                        // system_name unchanged and server_flag false.
                        case 4:
                            if (osvi.wProductType == VER_NT_WORKSTATION)
                            {
                                system_name = "Microsoft Windows 10";
                            }
                            break;
                    }
                    break;
                case 10:
                    // Version 10 is named only for minor 0 on a workstation. Any other combination
                    // leaves the name untouched.
                    if (osvi.dwMinorVersion == 0 && osvi.wProductType == VER_NT_WORKSTATION)
                    {
                        system_name = "Microsoft Windows 10";
                    }
                    break;
                default:
                    // Reached only for major versions not listed above. A listed major with an
                    // unlisted minor keeps the caller's string.
                    system_name = "未知操作系统";
                    break;
            }
            return true;
        }

        /// <summary>
        /// Formats microseconds as HH:MM:SS.mmm. For example, 3,723,456,789 µs is 3723 s, giving
        /// 01:02:03.456. Hours do not wrap at 24 and simply grow past two digits. Negative input
        /// returns an empty string.
        /// </summary>
        public static string ConvertMicrosecondsToTime(long microseconds)
        {
            if (microseconds < 0)
            {
                return "";
            }
            long seconds = microseconds / 1000000;
            string time = string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", seconds / 3600, seconds % 3600 / 60, seconds % 60, microseconds % 1000000 / 1000);
            return time;
        }

        /// <summary>
        /// Same layout for milliseconds. For example, 3,723,456 ms gives 01:02:03.456.
        /// </summary>
        public static string ConvertMillisecondToTime(long millisecond)
        {
            if (millisecond < 0)
            {
                return "";
            }
            long seconds = millisecond / 1000;
            string time = string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", seconds / 3600, seconds % 3600 / 60, seconds % 60, millisecond % 1000);
            return time;
        }

        /// <summary>
        /// Produces whole seconds, a dot and three millisecond digits. For example, 3,723,456,789
        /// µs gives "3723.456".
        /// </summary>
        public static string ConvertToSeconds(long microseconds)
        {
            if (microseconds < 0)
            {
                return "";
            }
            long seconds = microseconds / 1000000;
            string time = "";
            time = time + seconds + ".";
            time = time + (microseconds % 1000000 / 1000).ToString("D3");
            return time;
        }

        /// <summary>
        /// C#'s % keeps the sign of the dividend, so a negative a is shifted up by b. For example,
        /// compute_mod(-1, 5) gives -1 + 5 = 4. b must not be zero.
        /// </summary>
        public static int compute_mod(int a, int b)
        {
            return a < 0 ? a % b + b : a % b;
        }

        /// <summary>
        /// Rounds halves away from zero in both directions: 2.5 becomes 3 and -2.5 becomes -3.
        /// </summary>
        public static long rint(double x)
        {
            return (x >= 0.0) ? (long)(x + 0.5) : (long)(x - 0.5);
        }

        /// <summary>
        /// 将同名属性的值从origin复制到target
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static int CopyValue(object origin, object target)
        {
            // Copies values between public properties whose names match exactly, checking every
            // origin property against every target property. Only writable target properties are
            // assigned. For reference types the reference itself is assigned. A same-named
            // property of an incompatible type makes SetValue throw, and exceptions propagate to
            // the caller. The return value is 0 whenever it completes.
            PropertyInfo[] target_props = target.GetType().GetProperties();
            PropertyInfo[] origin_props = origin.GetType().GetProperties();
            for (int i = 0; i < origin_props.Length; i++)
            {
                for (int j = 0; j < target_props.Length; j++)
                {
                    if (origin_props[i].Name == target_props[j].Name && target_props[j].CanWrite)
                    {
                        target_props[j].SetValue(target, origin_props[i].GetValue(origin, null), null);
                    }
                }
            }
            return 0;
        }

        public static int CropAVPicture(ref AVPicture src_pic, ref AVPicture dst_pic, int left, int top, int width, int height, AVPixelFormat pix_fmt)
        {
            // pixel_size is the plane-0 line size of a one-pixel-wide image, that is, bytes per
            // pixel. dst_linesize is the plane-0 size of a row `width` pixels wide. For each
            // source row from top to top+height-1, the copy starts at the source stride times y
            // plus pixel_size times left, and lands in packed destination row y-top. Example:
            // RGB24 with left 10 and width 100 starts 30 bytes in and copies 300 bytes per row.
            // Only data[0] and linesize[0] are used. The crop must lie inside the source, and the
            // destination needs height times dst_linesize bytes.
            int pixel_size = AVUtil.av_image_get_linesize(pix_fmt, 1, 0);
            int src_linesize = src_pic.linesize[0];
            int dst_linesize = AVUtil.av_image_get_linesize(pix_fmt, width, 0);
            for (int y = top; y < top + height; y++)
            {
                IntPtr src = (IntPtr)src_pic.data[0] + src_linesize * y + pixel_size * left;
                IntPtr dst = (IntPtr)dst_pic.data[0] + dst_linesize * (y - top);
                CopyMemory(dst, src, dst_linesize);
            }
            return 0;
        }

        /// <summary>
        /// Fits the largest rectangle of aspect_ratio inside the screen and centres it. Both sides
        /// are rounded and then made even with &amp; ~1. Example: 1920x1080 at 4/3 gives a width of
        /// 1440 and x 240. At 2.35 the width would be 2538, so it is capped at 1920 and the height
        /// becomes 817, made even to 816, with y 132. Zero inputs return -1 and leave rect
        /// unchanged.
        /// </summary>
        public static int GetCropRect(ref Rectangle rect, int scr_width, int scr_height, double aspect_ratio)
        {
            if (scr_width == 0 || scr_height == 0 || aspect_ratio == 0.0)
            {
                return -1;
            }
            int height = scr_height;
            int width = (int)rint(height * aspect_ratio) & ~1;
            if (width > scr_width)
            {
                width = scr_width;
                height = (int)rint(width / aspect_ratio) & ~1;
            }
            int x = (scr_width - width) / 2;
            int y = (scr_height - height) / 2;
            rect.X = x;
            rect.Y = y;
            // FFMAX with 1 guarantees a non-zero size even when the ratio is extreme enough for
            // rounding to produce 0.
            rect.Width = FFMAX(width, 1);
            rect.Height = FFMAX(height, 1);
            return 0;
        }

        /// <summary>
        /// AV_CODEC_ID_FIRST_SUBTITLE is the first id of FFmpeg's subtitle range, which is the DVD
        /// subtitle codec. The four ids listed here are the subtitle codecs this class treats as
        /// bitmap-based.
        /// </summary>
        internal static bool IS_SUBTITLE_BITMAP(AVCodecID id)
        {
            return id == AVCodecID.AV_CODEC_ID_DVB_SUBTITLE || id == AVCodecID.AV_CODEC_ID_FIRST_SUBTITLE
                || id == AVCodecID.AV_CODEC_ID_XSUB || id == AVCodecID.AV_CODEC_ID_HDMV_PGS_SUBTITLE;
        }

        /// <summary>
        /// 向系统环境变量中添加路径
        /// </summary>
        /// <param name="lpName"></param>
        /// <param name="pathValue"></param>
        /// <returns>是否添加了路径</returns>
        public static bool SetPath(string lpName, string pathValue)
        {
            // Works on the machine-level variable only. Writing it needs administrative rights.
            // This call does not update the running process's own environment block.
            string value = Environment.GetEnvironmentVariable(lpName, EnvironmentVariableTarget.Machine);
            bool bexist = false;
            if (value != null)
            {
                // Entries are compared exactly after splitting on ';'. Any difference in case or
                // in a trailing backslash therefore counts as a different path and is appended.
                string[] paths = value.Split(';');
                foreach (string item in paths)
                {
                    if (item == pathValue)
                    {
                        bexist = true;
                    }
                }
            }
            if (!bexist)
            {
                // Trailing separators are trimmed before the new entry is appended, so the result
                // never contains ";;" at the join. The method returns true only when it appended
                // something.
                string new_value = string.IsNullOrEmpty(value) ? pathValue : value.TrimEnd(';') + ";" + pathValue;
                Environment.SetEnvironmentVariable(lpName, new_value, EnvironmentVariableTarget.Machine);
            }
            return !bexist;
        }

        public static void RGBA_IN(ref int r, ref int g, ref int b, ref int a, IntPtr s)
        {
            // Reads one 32-bit pixel in native byte order, with alpha in the top byte. For
            // example, 0x80FF4020 gives a=128, r=255, g=64 and b=32.
            uint v = (uint)Marshal.ReadInt32(s);
            a = (int)((v >> 24) & 0xff);
            r = (int)((v >> 16) & 0xff);
            g = (int)((v >> 8) & 0xff);
            b = (int)(v & 0xff);
        }

        public static byte ALPHA_BLEND(int a, byte oldp, int newp, int s)
        {
            // Weighted mix of the old and new value by alpha. The shift s lets newp be a sum of
            // 2^s samples, with oldp scaled up to match. Example with s=0: a=128, oldp=100,
            // newp=200 gives (12700+25600)/255 = 150. a=0 keeps oldp, and a=255 gives newp.
            return (byte)((((oldp << s) * (255 - a)) + (newp * a)) / (255 << s));
        }

        public static void YUVA_IN(out int y, out int u, out int v, out int a, IntPtr s, IntPtr pal)
        {
            // The byte at s is a palette index, and each palette entry is 4 bytes, so index 3 is
            // read at offset 12. The entry holds a, y, u and v from the high byte down.
            uint val = (uint)Marshal.ReadInt32(pal, Marshal.ReadByte(s) * 4);
            a = (int)((val >> 24) & 0xff);
            y = (int)((val >> 16) & 0xff);
            u = (int)((val >> 8) & 0xff);
            v = (int)(val & 0xff);
        }

        public static void YUVA_OUT(IntPtr d, int y, int u, int v, int a)
        {
            // Inverse of the YUVA_IN layout. Each component must lie in 0..255, or it will bleed
            // into its neighbour's bits.
            Marshal.WriteInt32(d, (a << 24) | (y << 16) | (u << 8) | v);
        }

        public static int FIX(double x)
        {
            // Converts a coefficient to fixed point with ten fractional bits, rounding to nearest.
            // For example, FIX(0.299*219/255) is 262.95 + 0.5, which truncates to 263.
            return (int)(x * (1 << SCALEBITS) + 0.5);
        }

        public static int RGB_TO_Y_CCIR(int r, int g, int b)
        {
            // Maps 0..255 RGB onto the 16..235 luma range. For white, the three coefficients 263 +
            // 516 + 100 = 879 times 255, plus 512 and 16 << 10, shifted right by 10 gives 235. For
            // black only the offsets remain, giving 16.
            return (FIX(0.29900 * 219.0 / 255.0) * r + FIX(0.58700 * 219.0 / 255.0) * g +
                    FIX(0.11400 * 219.0 / 255.0) * b + ONE_HALF + (16 << SCALEBITS)) >> SCALEBITS;
        }

        public static int RGB_TO_U_CCIR(int r1, int g1, int b1, int shift)
        {
            // shift lets r1, g1 and b1 be sums of 2^shift pixels, such as a 2x2 block with shift
            // 2, and dividing by 2^shift averages them. The negative coefficients 152 + 298 equal
            // the positive 450, so any grey input cancels to the centre value 128.
            return ((-FIX(0.16874 * 224.0 / 255.0) * r1 - FIX(0.33126 * 224.0 / 255.0) * g1 + FIX(0.50000 * 224.0 / 255.0) * b1 + (ONE_HALF << shift) - 1) >> (SCALEBITS + shift)) + 128;
        }

        public static int RGB_TO_V_CCIR(int r1, int g1, int b1, int shift)
        {
            // V uses 450 against 377 + 73, which also cancels for grey, so neutral colours give
            // 128.
            return ((FIX(0.50000 * 224.0 / 255.0) * r1 - FIX(0.41869 * 224.0 / 255.0) * g1 - FIX(0.08131 * 224.0 / 255.0) * b1 + (ONE_HALF << shift) - 1) >> (SCALEBITS + shift)) + 128;
        }
        #endregion

        #region 文件信息获取
        /// <summary>
        /// 检测输入文件合法性，记录相关信息
        /// </summary>
        /// <param name="task"></param>
        /// <param name="bmi"></param>
        /// <returns></returns>
        public static int CheckInputMedia(ConvertTask task, bool bmi = true)
        {
            // Probing needs the FFmpeg registration done by InitFFMpegDll; without it the method
            // logs and returns -1.
            if (!InitDllDone)
            {
                Log.E("Dlls don't init");
                return -1;
            }
            Console.WriteLine("开始打开视频" + task.in_file);
            string in_file = task.in_file;
            // -1 marks each stream kind as absent. Note the mixed meanings later on: video_stream
            // receives the ordinal among video streams, while audio_stream and subtitle_stream
            // receive absolute stream indexes.
            task.video_stream = -1;
            task.audio_stream = -1;
            task.subtitle_stream = -1;

            #region mediainfo视频总时长
            string dur = null;
            long totalduration = 0;//总时长
            if (!File.Exists(in_file))
            {
                Log.E("file " + in_file + " doesn't exist");
                return -1;
            }
            int nAudio = 0;
            int nVideo = 0;
            // MediaInfo is consulted only when bmi is set and the task has neither 3D nor
            // images-to-video info. In every other case nAudio and nVideo are forced to 1, so the
            // FFmpeg stream search below is not gated.
            if (bmi)
            {
                if (task.info_3D == null && task.info_ImagesToVideo == null)
                {
                    MediaInfo MI = new MediaInfo();
                    MI.Open(in_file);
                    nAudio = MI.Count_Get(StreamKind.Audio);
                    nVideo = MI.Count_Get(StreamKind.Video);
                    int nText = MI.Count_Get(StreamKind.Text);
                    // The MediaInfo handle is closed before this early return.
                    if (nAudio <= 0 && nVideo <= 0)
                    {
                        MI.Close();
                        Log.E("file " + in_file + " doesn't contain any video or audio stream");
                        return -1;
                    }
                    // MediaInfo reports the general Duration in milliseconds, and it is multiplied
                    // by 1000 to match FFmpeg's microsecond durations. For example, "5025" becomes
                    // 5,025,000. If parsing fails, totalduration stays 0.
                    dur = MI.Get(StreamKind.General, 0, "Duration");
                    long.TryParse(dur, NumberStyles.Number, CultureInfo.InvariantCulture, out totalduration);
                    totalduration = totalduration * 1000;
                    task.in_fname = MI.Get(StreamKind.General, 0, "Format");
                    MI.Close();
                }
                else
                {
                    nAudio = 1;
                    nVideo = 1;
                } 
            }
            else
            {
                nAudio = 1;
                nVideo = 1;
            }

            #endregion

            #region ffmpeg原始方式判断medio state d 

            IntPtr pavfc = IntPtr.Zero;
            int i ;
            AVCodecContext ac_vc = new AVCodecContext();
            AVCodecContext ac_ac = new AVCodecContext();

            // The path is handed to FFmpeg as UTF-8 bytes, the encoding FFmpeg expects for file
            // names on Windows, so non-ASCII names open correctly.
            byte[] inputfile = System.Text.Encoding.UTF8.GetBytes(in_file);
            int ret = -1;

            ret = AVFormatDll.avformat_open_input(ref pavfc, inputfile, IntPtr.Zero, IntPtr.Zero);
            if (ret < 0)//打开成功的话返回0
            {
                Log.E("error on avformat_open_input");
                return -1;
            }
            ret = Lock_Avformat_Find_Stream_Info(pavfc, null);
            if (ret < 0)//调用成功返回0
            {
                Log.E("error on avformat_find_stream_info");
                return -1;
            }
            
            // A managed snapshot of the native format context. nb_streams, streams, bit_rate,
            // duration and iformat are read from this copy after stream info has been filled in.
            AVFormatContext avfc = (AVFormatContext)Marshal.PtrToStructure(pavfc, typeof(AVFormatContext));

            //audiostreamindex记录音频的stream的下标，0为第一个音频的stream,以此类推，-1表示文件无音频流
            int nAudioStreamIndex = -1;
            //videostreamindex记录视频的stream的下标，0为第一个视频的stream,以此类推，-1表示文件无视频流
            int nVideoStreamIndex = -1;
            //nTextStreamIndex 记录字幕的stream的下标
            int nTextStreamIndex = -1;

            // Cleared so that this probe builds both lists from scratch.
            task.audioList = null;
            task.subList = null;

             // Copies the native array of AVStream pointers. When there are no streams the array
             // is empty and the loop below does nothing.
             IntPtr[] st = new IntPtr[avfc.nb_streams];
            if (avfc.nb_streams > 0)
            {
                Marshal.Copy(avfc.streams, st, 0, (int)avfc.nb_streams);
            }
            AVStream stream = new AVStream();
            int audio_stream_index = -1;
            int video_stream_index = -1;
            StreamInfo stream_info_local = new StreamInfo();
            #region find video_stream_index
            if (nVideo > 0)
            {
                // av_find_best_stream returns FFmpeg's preferred stream index, or a negative value
                // when none exists. The video search is skipped when MediaInfo reported no video,
                // which leaves -1. The audio search always runs.
                video_stream_index =
                    AVFormatDll.av_find_best_stream(pavfc, AVMediaType.AVMEDIA_TYPE_VIDEO, -1,
                    -1, IntPtr.Zero, 0);
            }
            #endregion

            #region find audio_stream_index
            audio_stream_index = AVFormatDll.av_find_best_stream(pavfc, AVMediaType.AVMEDIA_TYPE_AUDIO, -1, -1, IntPtr.Zero, 0);
            #endregion

            // The three counters track each stream's position within its own kind, so the first
            // audio stream gets ordinal 0 and so on. A stream's absolute index is i.
            for (i = 0; i < avfc.nb_streams; i++)
            {
                AVStream avs = (AVStream)Marshal.PtrToStructure(st[i], typeof(AVStream));
                // The three-letter language tag is matched against neutral cultures to obtain an
                // English name. An absent tag or a code with no matching culture leaves str1 null.
                IntPtr dis = AVUtil.av_dict_get(avs.metadata, "language", IntPtr.Zero, 0);
                string str1 = null;
                if (dis != IntPtr.Zero)
                {
                    AVDictionaryEntry ade = (AVDictionaryEntry)Marshal.PtrToStructure(dis, typeof(AVDictionaryEntry));
                    CultureInfo[] cul = CultureInfo.GetCultures(CultureTypes.NeutralCultures);
                    foreach (CultureInfo ci in cul)
                    {
                        if (string.Compare(ci.ThreeLetterISOLanguageName, ade.value) == 0)
                        {
                            str1 = ci.EnglishName;
                        }
                    }
                }
                AVCodecContext ac = (AVCodecContext)Marshal.PtrToStructure(avs.codec, typeof(AVCodecContext));
                string cname = Marshal.PtrToStringAnsi(AVCodecDll.avcodec_get_name(ac.codec_id));//媒体的编码格式
                // Streams without a codec id still advance their kind's counter, which keeps later
                // ordinals aligned with the file's order. They are then skipped.
                if (ac.codec_id == AVCodecID.AV_CODEC_ID_NONE)
                {
                    if (ac.codec_type == AVMediaType.AVMEDIA_TYPE_AUDIO)
                    {
                        nAudioStreamIndex++;
                    }

                    if (ac.codec_type == AVMediaType.AVMEDIA_TYPE_VIDEO)
                    {
                        nVideoStreamIndex++;
                    }
                    if (ac.codec_type == AVMediaType.AVMEDIA_TYPE_SUBTITLE)
                    {
                        nTextStreamIndex++;
                    }
                    Log.E(string.Format("file={0} codec_type={1} streamindex={2} codec_id=AV_CODEC_ID_NONE", in_file, ac_vc.codec_type, i));
                    continue;
                }

                switch (ac.codec_type)
                {
                    case AVMediaType.AVMEDIA_TYPE_AUDIO:
                        {
                            // When no best audio stream exists, audio streams are neither counted
                            // nor listed.
                            if (audio_stream_index < 0) continue;
                            nAudioStreamIndex++;
                            // The chosen audio stream is held back in stream_info_local and
                            // inserted at the front of audioList later. audioList[0] is therefore
                            // the selected track, and the remaining tracks follow in file order.
                            if (i == audio_stream_index)
                            {
                                task.audio_stream = i;
                                ac_ac = ac;
                                stream_info_local = new StreamInfo
                                {
                                    stream_index = i,
                                    index = nAudioStreamIndex,
                                    language = str1,
                                    codec_name = cname,
                                    codec_id = ac.codec_id,
                                    Profile = ac.profile,
                                    Level = ac.level
                                };
                                continue;
                            }
                            else
                            {
                                if (task.audioList == null)
                                {
                                    task.audioList = new List<StreamInfo>();
                                }
                                StreamInfo stream_info = new StreamInfo
                                {
                                    stream_index = i,
                                    index = nAudioStreamIndex,
                                    language = str1,
                                    codec_name = cname,
                                    codec_id = ac.codec_id,
                                    Profile = ac.profile,
                                    Level = ac.level
                                };
                                task.audioList.Add(stream_info);
                                continue;
                            }

                        }
                    case AVMediaType.AVMEDIA_TYPE_VIDEO:
                        {
                            if (nVideo <= 0) continue;
                            nVideoStreamIndex++;
                            // Only FFmpeg's best video stream is recorded. The task gets its
                            // ordinal in video_stream and its absolute index in
                            // video_info.stream_index.
                            if (i != video_stream_index) continue;
                            task.video_stream = nVideoStreamIndex;
                            stream = avs;
                            ac_vc = ac;
                            task.video_info = new StreamInfo
                            {
                                stream_index = i,
                                language = str1,
                                codec_name = cname,
                                codec_id = ac.codec_id,
                                Profile = ac.profile,
                                Level = ac.level
                            };
                            continue;
                        }
                    case AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                        {
                            //视频中可能出现的字幕格式如下
                            /* 
                            AV_CODEC_ID_DVDSUB
                            AV_CODEC_ID_DVB_SUBTITLE
                            AV_CODEC_ID_TEXT  ///< raw UTF-8 text
                            AV_CODEC_ID_XSUB
                            AV_CODEC_ID_SSA
                            AV_CODEC_ID_MOV_TEXT
                            AV_CODEC_ID_HDMV_PGS_SUBTITLE
                            AV_CODEC_ID_DVB_TELETEXT
                            AV_CODEC_ID_SRT
                            AV_CODEC_ID_ASS
                            AV_CODEC_ID_EIA_CAPTIONS
                            */
                            nTextStreamIndex++;
                            // DVB teletext streams are counted but not listed. The first other
                            // subtitle stream becomes the default subtitle_stream, as an absolute
                            // index, and every such stream is added to subList.
                            if (ac.codec_id != AVCodecID.AV_CODEC_ID_DVB_TELETEXT)
                            {
                                if (task.subtitle_stream == -1)
                                {
                                    task.subtitle_stream = i;
                                }

                                if (task.subList == null)
                                {
                                    task.subList = new List<StreamInfo>();
                                }
                                StreamInfo stream_info = new StreamInfo
                                {
                                    stream_index = i,
                                    index = nTextStreamIndex,
                                    language = str1,
                                    codec_name = cname,
                                    codec_id = ac.codec_id
                                };
                                task.subList.Add(stream_info);
                            }
                            continue;
                        }
                }
            }
            //如果文件中即无音频流又无视频流，则报错
            if (task.audio_stream == -1 && task.video_stream == -1 && task.subtitle_stream == -1)
            {
                Log.E("file " + in_file + " doesn't contain any valid video or audio stream");
                return -1;
            }

            if (task.video_stream != -1)
            {
                AVRational anRational;
                // avg_frame_rate is preferred, with r_frame_rate as the fallback. If neither is
                // valid, 25 fps is assumed. For example, 30000/1001 gives 29.97.
                if (AVUtil.IsValid(stream.avg_frame_rate))
                {
                    anRational = stream.avg_frame_rate;
                }
                else
                {
                    anRational = stream.r_frame_rate;
                }
                task.in_reso_h = ac_vc.height;
                task.in_reso_w = ac_vc.width;
                task.in_vbitrate = ac_vc.bit_rate;
                task.in_vcname = Marshal.PtrToStringAnsi(AVCodecDll.avcodec_get_name(ac_vc.codec_id));
                task.in_framerate = AVUtil.IsValid(anRational) ? (double)anRational.num / anRational.den : 25.0;

                // Display aspect ratio is width times SAR divided by height. For example, 720x480
                // with SAR 32/27 gives 1.778. If any of the four values is not positive, the field
                // keeps its previous value.
                if (ac_vc.height > 0 && ac_vc.width > 0 && ac_vc.sample_aspect_ratio.den > 0 && ac_vc.sample_aspect_ratio.num > 0)
                {
                    task.in_display_aspect_ratio = (double)ac_vc.width * ac_vc.sample_aspect_ratio.num / ac_vc.sample_aspect_ratio.den / ac_vc.height;
                }
                // Inputs above 60 fps get an output rate of 25 fps.
                if (task.in_framerate > 60)
                {
                    task.out_framerate = 25;
                }
            }

            if (task.audio_stream != -1)
            {
                task.in_acname = Marshal.PtrToStringAnsi(AVCodecDll.avcodec_get_name(ac_ac.codec_id));
                task.in_samplerate = ac_ac.sample_rate;

                // 128 bytes of unmanaged memory hold FFmpeg's layout name, such as "stereo". The
                // name is copied into a managed string and the buffer is freed right away.
                IntPtr ptr1 = Marshal.AllocHGlobal(128);
                AVUtil.av_get_channel_layout_string(ptr1, 128,
                    AVUtil.av_get_channel_layout_nb_channels(ac_ac.channel_layout),
                    ac_ac.channel_layout);
                task.in_channel_layout = Marshal.PtrToStringAnsi(ptr1);
                Marshal.FreeHGlobal(ptr1);
                task.in_abitrate = ac_ac.bit_rate;

                if (task.audioList == null)
                {
                    task.audioList = new List<StreamInfo>();
                }
                task.audioList.Insert(0, stream_info_local);
            }

            //arm图标并不会赋值，故使用mediainfo来读取信息 
            task.bitrate = avfc.bit_rate;
            // The larger of FFmpeg's container duration and MediaInfo's value wins, both in
            // microseconds. When FFmpeg does not know the duration it reports a large negative
            // sentinel, so MediaInfo's value, or 0, is used instead.
            if (avfc.duration <= totalduration)
            {
                task.duration = totalduration;
            }
            else
            {
                task.duration = avfc.duration;
            }

            // Without MediaInfo, in_fname was not set by this probe. The demuxer's long name is
            // appended after a '-', so a null in_fname becomes "-" followed by that name.
            if (!bmi)
            {
                AVInputFormat avif = (AVInputFormat)Marshal.PtrToStructure(avfc.iformat, typeof(AVInputFormat));
                task.in_fname = task.in_fname + "-" + Marshal.PtrToStringAnsi(avif.long_name);
            }
            if (task.video_stream != -1)
            {
                AVCodecDll.avcodec_close(ref ac_vc);
            }
            if (task.audio_stream != -1)
            {
                AVCodecDll.avcodec_close(ref ac_ac);
            }
            // Closes the demuxer, releases the format context and zeroes pavfc.
            AVFormatDll.avformat_close_input(ref pavfc);
            Console.WriteLine("结束打开视频" + task.in_file);
            #endregion

            // .vob inputs, matched case-insensitively, are re-measured through a generated
            // AviSynth script. If that duration differs from the probed one by more than
            // 60,000,000 µs (60 s), the task switches to the script with bvob set, takes the
            // script's duration, and drops subtitles. If the script cannot be built or measured,
            // the probed values are kept and 0 is still returned.
            if (string.Compare(Path.GetExtension(task.in_file), ".vob", true) == 0)
            {
                var avs_script = CreateVobAvs(task.in_file, task.audio_stream, task.video_stream != -1 ? task.video_info.stream_index : -1);
                if (avs_script == null)
                {
                    return 0;
                }
                long newtotal = GetMediaDuration(avs_script, false);
                if (newtotal < 0)
                {
                    return 0;
                }
                if (Math.Abs(newtotal - task.duration) > 60000000)
                {
                    task.bvob = true;
                    task.duration = newtotal;
                    task.sub_info = null;
                    task.subtitle_stream = -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// 从输入文件获取文件总时长
        /// 先使用mediainfo库获取媒体时长，若mediainfo库无法获取媒体时长则使用ffmpeg库方式获取。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bmi">是否先使用mediinfo库获取媒体时长</param>
        /// <returns></returns>
        static public long GetMediaDuration(string path,bool bmi = true)
        {
            // Returns a duration in microseconds, or -1. With bmi, MediaInfo's millisecond
            // duration is used if it parses; otherwise the FFmpeg path runs. The FFmpeg path
            // returns the container duration as stored, which can be negative when unknown, so
            // callers treat values of 0 or less as failure.
            long totalduration = 0;//总时长
           
            if (bmi)
            {
                MediaInfo MI = new MediaInfo();
                MI.Open(path);
                int nAudio = MI.Count_Get(StreamKind.Audio);
                int nVideo = MI.Count_Get(StreamKind.Video);
                // MediaInfo finding no audio and no video is treated as a failure even though
                // FFmpeg was not tried.
                if (nAudio <= 0 && nVideo <= 0)
                {
                    MI.Close();
                    return -1;
                }
                string dur = MI.Get(StreamKind.General, 0, "Duration");
                if (long.TryParse(dur, NumberStyles.Number, CultureInfo.InvariantCulture, out totalduration))
                {
                    totalduration = totalduration * 1000;
                    MI.Close();
                    return totalduration;
                }
                MI.Close();
            }

            IntPtr pfm = IntPtr.Zero;
            AVFormatContext fmt;
            byte[] inputfile = System.Text.Encoding.UTF8.GetBytes(path);
            int ret = -1;

            ret = AVFormatDll.avformat_open_input(ref pfm, inputfile, IntPtr.Zero, IntPtr.Zero);
            if (ret < 0)//打开成功的话返回0
            {
                Log.E("error on avformat_open_input");
                return -1;
            }
            ret = Lock_Avformat_Find_Stream_Info(pfm, null);
            if (ret < 0)//调用成功返回0
            {
                Log.E("error on avformat_find_stream_info");
                return -1;
            }

            fmt = (AVFormatContext)Marshal.PtrToStructure(pfm, typeof(AVFormatContext));

            totalduration = fmt.duration;

            AVFormatDll.avformat_close_input(ref pfm);

            return totalduration;
        }

        /// <summary>
        /// Returns MediaInfo's full text report for the file.
        /// </summary>
        static public string GetMediaInformation(string media_path)
        {
            string mediainf=null;
            MediaInfo MI = new MediaInfo();
            MI.Open(media_path);
            mediainf = MI.Inform();
            MI.Close();
            return mediainf;
        }

        /// <summary>
        /// Returns the general "Format" field that MediaInfo reports, for example the container or
        /// image format name.
        /// </summary>
        static public string GetPictureFormat(string pic_path)
        {
            string picfrm = null;
            MediaInfo MI = new MediaInfo();
            MI.Open(pic_path);

            picfrm = MI.Get(StreamKind.General, 0, "Format");
            MI.Close();
            return picfrm;
        }

        /// <summary>
        /// Builds a CaptureImage task whose only clip starts at start_time and runs it through a
        /// fresh VideoConvert. ResourceCleanupRegister is called before VideoConvertInit, the same
        /// order every VideoConvert job in this class uses. Exceptions return -1, and negative
        /// results are logged with the source path.
        /// </summary>
        static public int CapturePicture(string video_path, string pic_path, long start_time)
        {
            int ret = -1;
            try
            {
                Console.WriteLine("开始截图" + video_path);
                List<ClipTime> list_clip_times = new List<ClipTime>();
                list_clip_times.Add(new ClipTime { start_time = start_time });
                ConvertTask task = new ConvertTask
                {
                    in_file = video_path,
                    out_file = pic_path,
                    clip_time_list = list_clip_times,
                    convert_type = ConvertType.CaptureImage
                };
                VideoConvert vc = new VideoConvert();
                vc.ResourceCleanupRegister(task);
                ret = vc.VideoConvertInit(task);
                Console.WriteLine("结束截图" + video_path);
            }
            catch (Exception ex)
            {
                Log.E("error on capture picture: " + ex);
                return -1;
            }

            if (ret < 0)
            {
                Log.E("error on capture picture:source= " + video_path);
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// 根据编码格式的名称获取对应的编码枚举
        /// </summary>
        /// <param name="codec_name"></param>
        /// <returns></returns>
        static public AVCodecID GetCodecIDbyName(string codec_name)
        {
            // Maps an output encoder name, as stored in out_vcname or out_acname, to the codec id
            // of the stream it produces, so merge checks can compare it with an input codec id.
            // Several names map to one id: mpeg4, libxvid and divx5 all give MPEG4. "pcm_s16le"
            // gives AV_CODEC_ID_FIRST_AUDIO, which is FFmpeg's PCM S16LE. Matching is
            // case-sensitive, and "copy", blank or unknown names give NONE.
            if (string.IsNullOrWhiteSpace(codec_name))
            {
                return AVCodecID.AV_CODEC_ID_NONE;
            }
            switch (codec_name)
            {
                case "libx264":
                    {
                        return AVCodecID.AV_CODEC_ID_H264;
                    }
                case "mpeg4":
                    {
                        return AVCodecID.AV_CODEC_ID_MPEG4;
                    }
                case "aac":
                    {
                        return AVCodecID.AV_CODEC_ID_AAC;
                    }
                case "mp3":
                    {
                        return AVCodecID.AV_CODEC_ID_MP3;
                    }
                case "ac3":
                    {
                        return AVCodecID.AV_CODEC_ID_AC3;
                    }
                case "libxvid":
                    {
                        return AVCodecID.AV_CODEC_ID_MPEG4;
                    }
                case "divx5":
                    {
                        return AVCodecID.AV_CODEC_ID_MPEG4;
                    }
                case "wmv2":
                    {
                        return AVCodecID.AV_CODEC_ID_WMV2;
                    }
                case "wmav2":
                    {
                        return AVCodecID.AV_CODEC_ID_WMAV2;
                    }
                case "wmav1":
                    {
                        return AVCodecID.AV_CODEC_ID_WMAV1;
                    }
                case "libx265":
                    {
                        return AVCodecID.AV_CODEC_ID_HEVC;
                    }
                case "h263":
                    {
                        return AVCodecID.AV_CODEC_ID_H263;
                    }
                case "libopencore_amrnb":
                    {
                        return AVCodecID.AV_CODEC_ID_AMR_NB;
                    }
                case "flv":
                    {
                        return AVCodecID.AV_CODEC_ID_FLV1;
                    }
                case "libvpx":
                    {
                        return AVCodecID.AV_CODEC_ID_VP8;
                    }
                case "libvorbis":
                    {
                        return AVCodecID.AV_CODEC_ID_VORBIS;
                    }
                case "msmpeg4":
                    {
                        return AVCodecID.AV_CODEC_ID_MSMPEG4V3;
                    }
                case "dvvideo":
                    {
                        return AVCodecID.AV_CODEC_ID_DVVIDEO;
                    }
                case "pcm_s16le":
                    {
                        return AVCodecID.AV_CODEC_ID_FIRST_AUDIO;
                    }
                case "mpeg2video":
                    {
                        return AVCodecID.AV_CODEC_ID_MPEG2VIDEO;
                    }
                case "mp2":
                    {
                        return AVCodecID.AV_CODEC_ID_MP2;
                    }
                case "libtheora":
                    {
                        return AVCodecID.AV_CODEC_ID_THEORA;
                    }
                case "gif":
                    {
                        return AVCodecID.AV_CODEC_ID_GIF;
                    }
                case "mpeg1video":
                    {
                        return AVCodecID.AV_CODEC_ID_MPEG1VIDEO;
                    }
                case "flac":
                    {
                        return AVCodecID.AV_CODEC_ID_FLAC;
                    }
                case "dca":
                    {
                        return AVCodecID.AV_CODEC_ID_DTS;
                    }
                case "pcm_s16be":
                    {
                        return AVCodecID.AV_CODEC_ID_PCM_S16BE;
                    }
                case "mjpeg":
                    {
                        return AVCodecID.AV_CODEC_ID_MPEG4;
                    }
                default:
                    return AVCodecID.AV_CODEC_ID_NONE;
            }
        }
        /// <summary>
        /// 检查合并视频、音频是否需要转码
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        static public bool CheckMergeVideoAudioConvertState(ConvertTask task)
        {
            if (task == null) return false;
            bool bRet = false;
            
            // The input extension is compared case-sensitively with "." plus out_fname. For
            // example, "a.mp4" against "mp4" matches, but "A.MP4" does not and forces conversion.
            if (string.Compare(Path.GetExtension(task.in_file), "." + task.out_fname, false) != 0)
            {
                bRet = true;
            }
            // Both checks run every time, with no short-circuit, so bConvert_Audio_Merge and
            // bConvert_Video_Merge are always refreshed before bConvert is set.
            if (CheckMergeAudioConvertState(task))
            {
                bRet = true;
                task.bConvert_Audio_Merge = true;
            }
            else
            {
                task.bConvert_Audio_Merge = false;
            }
            if (CheckMergeVideoConvertState(task))
            {
                bRet = true;
                task.bConvert_Video_Merge = true;
            }
            else
            {
                task.bConvert_Video_Merge = false;
            }
            task.bConvert = bRet;
            return bRet;
        }
        /// <summary>
        /// 判断合并视频需不需要转码
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        static public bool CheckMergeVideoConvertState(ConvertTask task)
        {
            if (task == null) return false;
            // Returns true when concatenation requires video the task lacks. When the task has
            // video, it also returns true on any change that rules out stream copy. A frame-rate
            // gap of up to 0.5 fps is tolerated, so 29.97 in and 30 out still allows copy. A task
            // with no video that does not require it returns false.
            if ((task.concat_type & ConcatType.Video) != 0 && task.video_stream < 0)
            {
               return true;
            }
            if (task.video_stream >= 0)
            {
                if (task.video_info == null)
                {
                    return true;
                }
                if (task.video_info.codec_id != GetCodecIDbyName(task.out_vcname))
                {
                    return true;
                }

                if (Math.Abs(task.in_framerate - task.out_framerate) > 0.5 || task.in_reso_w != task.out_reso_w || task.in_reso_h != task.out_reso_h)
                {
                    return true;
                }

                if (task.clip_time_list != null && task.clip_time_list.Count > 0)
                {
                    return true;
                }

                if (!task.crop_rect.IsEmpty)
                {
                    return true;
                }

                if ((task.brightness != 0 || task.contrast != 0 || task.saturation != 0))
                {
                    return true;
                }

                if (task.hflip || task.vflip || task.transpose != -1)
                {
                    return true;
                }

                if (!string.IsNullOrWhiteSpace(task.warter_img_path))
                {
                    return true;
                }

                if (task.subtitle_stream >= 0)
                {
                    return true;
                }

                if (task.sub_info != null)
                {
                    return true;
                }

                if (task.pts_rate != 1)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 判断合并音频需不需要转码
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        static public bool CheckMergeAudioConvertState(ConvertTask task)
        {
            if (task == null) return false;
            // Audio must be re-encoded when external audio is attached, or when the source has
            // anything other than exactly one listed track. It must also be re-encoded when the
            // codec, sample rate, layout name, volume or delay differ. A volume of 100 and a delay
            // of 0 mean unchanged. The layout names are compared as strings, case-sensitively.
            if ((task.concat_type & ConcatType.Audio) != 0 && task.audio_stream < 0)
            {
                return true;
            }
            if (task.external_audioinfo != null)
            {
                return true;
            }
            if (task.audio_stream >= 0)
            {
                if (task.audioList == null || task.audioList.Count == 0 || task.audioList.Count > 1)
                {
                    return true;
                }
                if (task.audioList[0].codec_id != GetCodecIDbyName(task.out_acname))
                {
                    return true;
                }
                if (task.out_samplerate != task.in_samplerate || string.Compare(task.out_channel_layout, task.in_channel_layout) != 0)
                {
                    return true;
                }
                if (task.volume != 100)
                {
                    return true;
                }
                if (task.adelay != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 根据Profile、Level判断视频和音频是不是需要转码
        /// </summary>
        /// <param name="list_task"></param>
        static public void CheckMergeVideosAudiosState(List<ConvertTask> list_task)
        {
            // list_task must be non-empty with a non-null first element, because its concat_type
            // and output codecs decide the profile check. In the first pass, bAudio or bVideo
            // becomes true if any task needs that kind re-encoded, and bAORV becomes true if any
            // task needs anything.
            bool bAORV = false;
            bool bVideo = false;
            bool bAudio = false;
            bool bhd = false;
            foreach (var task in list_task)
            {
                if (task != null && CheckMergeVideoAudioConvertState(task))
                {
                    if (task.bConvert_Audio_Merge)
                    {
                        bAudio = true;
                    }

                    if (task.bConvert_Video_Merge)
                    {
                        bVideo = true;
                    }
                    bAORV = true;
                }
            }
            int v_index = -1;
            int a_index = -1;
            if ((list_task[0].concat_type & ConcatType.Audio) != 0)
            {
                StreamInfo sinfo = new StreamInfo
                {
                    codec_id = GetCodecIDbyName(list_task[0].out_acname),
                };
                if (CheckStateByProfileLevel(sinfo) == -1)
                {
                    bhd = false;
                }
                else
                {
                    bhd = true;
                }
            }
            // When concat_type includes video, the video codec's result overrides the audio one.
            // bhd is true only when the output codec appears in CheckStateByProfileLevel's table.
            if ((list_task[0].concat_type & ConcatType.Video) != 0)
            {
                StreamInfo sinfo = new StreamInfo
                {
                    codec_id = GetCodecIDbyName(list_task[0].out_vcname),
                };
                if (CheckStateByProfileLevel(sinfo) == -1)
                {
                    bhd = false;
                }
                else
                {
                    bhd = true;
                }
            }
            
            // For codecs in the table, streams that would otherwise be copied are compared
            // pairwise across tasks. A Profile mismatch for audio, or a Profile or Level mismatch
            // for video, forces that kind to be re-encoded.
            if (bhd)
            {
                if (!bAORV || !bAudio || !bVideo)
                {
                    for (int i = 0; i < list_task.Count - 1; i++)
                    {
                        var elem = list_task[i];
                        if (elem != null)
                        {
                            if ((elem.concat_type & ConcatType.Audio) != 0 && elem.audioList != null && elem.audioList.Count > 0 && !bAudio)
                            {
                                ConvertTask.GetAudioIndex(elem, out a_index);
                                if (a_index >= 0)
                                {
                                    for (int j = i + 1; j < list_task.Count; j++)
                                    {
                                        var anotherElem = list_task[j];
                                        if (anotherElem.audioList != null && anotherElem.audioList.Count > 0)
                                        {
                                            ConvertTask.GetAudioIndex(anotherElem, out v_index);
                                            if (elem.audioList[a_index].Profile != anotherElem.audioList[v_index].Profile)
                                            {
                                                bAudio = true;
                                                bAORV = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if ((elem.concat_type & ConcatType.Video) != 0 && elem.video_info != null && !bVideo)
                            {
                                for (int j = i + 1; j < list_task.Count; j++)
                                {
                                    var anotherElem = list_task[j];
                                    if (elem.video_info.Profile != anotherElem.video_info.Profile || elem.video_info.Level != anotherElem.video_info.Level)
                                    {
                                        bVideo = true;
                                        bAORV = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Once a kind must be re-encoded, each task not yet converting it is switched to
                // conversion only if its own stream does not already have the table's profile and
                // level, that is, when the check returns 1.
                if (bAORV)
                {
                    foreach (var elem in list_task)
                    {
                        a_index = -1;
                        if (bVideo && !elem.bConvert_Video_Merge)
                        {
                            if (elem.video_info != null)
                            {
                                if (CheckStateByProfileLevel(elem.video_info) == 1)
                                {
                                    elem.bConvert_Video_Merge = true;
                                    elem.bConvert = true;
                                }
                            }
                        }
                        if (bAudio && !elem.bConvert_Audio_Merge)
                        {
                            ConvertTask.GetAudioIndex(elem, out a_index);
                            if (a_index >= 0)
                            {
                                if (CheckStateByProfileLevel(elem.audioList[a_index]) == 1)
                                {
                                    elem.bConvert_Audio_Merge = true;
                                    elem.bConvert = true;
                                }
                            }
                        }
                    }
                }
            }

            // Whenever anything is converted, every stream left unconverted gets the "copy" codec
            // so it is passed through unchanged. If nothing needs conversion, the output codec
            // names are left as they were.
            if (bAORV)
            {
                foreach (var elem in list_task)
                {
                    if (elem != null)
                    {
                        if (!elem.bConvert_Audio_Merge)
                        {
                            elem.out_acname = "copy";
                        }
                        if (!elem.bConvert_Video_Merge)
                        {
                            elem.out_vcname = "copy";
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns -1 for codecs not listed here, 0 when the stream has the single profile and
        /// level pair accepted for its codec, and 1 otherwise. For example, AAC with Profile 1
        /// gives 0, AAC with any other profile gives 1, and a VP8 stream gives -1.
        /// </summary>
        static int CheckStateByProfileLevel(StreamInfo stream_info)
        {
            int ret = -1;//默认需要转码
            switch (stream_info.codec_id)
            {
                case AVCodecID.AV_CODEC_ID_MPEG2VIDEO:
                    if (stream_info.Profile == 4 && stream_info.Level == 8)
                    {
                        ret = 0;
                    }
                    else
                    {
                        ret = 1;//需转码
                    }
                    break;
                case AVCodecID.AV_CODEC_ID_MPEG4:
                    if (stream_info.Profile == 0)
                    {
                        if (stream_info.Level == 3 || stream_info.Level == 1)
                        {
                            ret = 0;
                        }
                        else
                        {
                            ret = 1;
                        }
                    }
                    else
                    {
                        ret = 1;
                    }
                    break;
                case AVCodecID.AV_CODEC_ID_AAC:
                    if (stream_info.Profile == 1)
                    {
                        ret = 0;
                    }
                    else
                    {
                        ret = 1;
                    }
                    break;
                case AVCodecID.AV_CODEC_ID_DTS:
                    if (stream_info.Profile == 20)
                    {
                        ret = 0;
                    }
                    else
                    {
                        ret = 1;
                    }
                    break;
                case AVCodecID.AV_CODEC_ID_H264:
                    if (stream_info.Profile == 578 && stream_info.Level == 30)
                    {
                        ret = 0;
                    }
                    else
                    {
                        ret = 1;
                    }
                    break;
                case AVCodecID.AV_CODEC_ID_HEVC:
                    if (stream_info.Profile == 1 && stream_info.Level == 90)
                    {
                        ret = 0;
                    }
                    else
                    {
                        ret = 1;
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// 合并多个媒体文件
        /// </summary>
        /// <param name="out_path">输出文件路径</param>
        /// <param name="in_file_list">输入文件队列</param>
        /// <returns></returns>
        static public int ContactFiles(string out_path, List<string> in_file_list)
        {
            // Needs at least two existing inputs. Each duration is measured through FFmpeg only.
            // Files whose duration is 0 or less are logged and removed from the caller's own list,
            // and the rest are summed into the task's duration. The method fails only when every
            // file is removed, so a single survivor still goes through.
            if (string.IsNullOrEmpty(out_path))
            {
                return -1;
            }
            int ret = 0;
            string temp_path = Path.Combine(Path.GetTempPath(), "Zenvitor\\Video Converter Studio");
            try
            {
                if (!Directory.Exists(temp_path))
                {
                    Directory.CreateDirectory(temp_path);
                }
                if (in_file_list == null || in_file_list.Count <= 1)
                {
                    Log.E("concat files error:input files count must be >= 2");
                    return -1;
                }
                foreach (var elem in in_file_list)
                {
                    if (!File.Exists(elem))
                    {
                        Log.E(String.Format("concat files error:{0} doesn't exist", elem));
                        return -1;
                    }
                }
                long total_duration = 0;
                List<string> ll_error = new List<string>();
                foreach (var elem in in_file_list)
                {
                    long duration = GetMediaDuration(elem, false);
                    if (duration <= 0)
                    {
                        Log.E(String.Format("concat files error:get {0}'s duration fail", elem));
                        ll_error.Add(elem);
                        continue;
                    }
                    total_duration += duration;
                }

                if (ll_error.Count > 0)
                {
                    in_file_list.RemoveAll(s => ll_error.Contains(s));
                    if (in_file_list.Count <= 0)
                    {
                        Log.E("files duration all err");
                        return -1;
                    }
                }
                ConvertTask task = new ConvertTask
                    {
                        out_file = out_path,
                        duration = total_duration,
                        volume = VER_SUITE_SINGLEUSERTS
                    };
                // .dv outputs use FFmpeg's concat: protocol, which joins the files byte by byte in
                // the form "concat:a|b|c", with both streams copied. The trailing '|' from the
                // loop is cut off.
                if (string.Compare(Path.GetExtension(out_path), ".dv", true) == 0)
                {
                    task.in_file = "concat:";
                    foreach (var file in in_file_list)
                    {
                        task.in_file += file + "|";
                    }
                    task.in_file = task.in_file.Substring(0, task.in_file.Length - 1);
                    task.out_acname = "copy";
                    task.out_vcname = "copy";
                    task.audio_stream = 0;
                    task.video_stream = 0;
                }
                else
                {
                    // Every other output uses a concat-demuxer list file, written as UTF-8 without
                    // a BOM. Backslashes are doubled and each single quote becomes '\'' inside the
                    // quoted name. For example, C:\v\it's.mp4 is written as file
                    // 'C:\\v\\it'\''s.mp4'.
                    string file_list_path = temp_path + "\\temp.txt";
                    StreamWriter sw1 = new StreamWriter(file_list_path, false);
                    foreach (var item in in_file_list)
                    {
                        //（遍历list_taskc存储路径，写入文本）
                        sw1.WriteLine("file '" + item.Replace("\\", "\\\\").Replace("'", "'\\''") + "'");
                    }
                    sw1.Flush();
                    sw1.Close();
                    if (!File.Exists(file_list_path))
                    {
                        Log.E(string.Format("concat files error:create {0} fail", file_list_path));
                        return -1;
                    }
                    task.in_file = file_list_path;
                    task.convert_type = ConvertType.ContactFiles;
                }
                task.bmergevideonoconvert = false;
                VideoConvert vc = new VideoConvert();
                vc.ResourceCleanupRegister(task);
                ret = vc.VideoConvertInit(task);
            }
            catch (Exception ex)
            {
                Log.E(ex);
                return -1;
            }
            return ret;
        }
        #region 合并视频音频
        /// <summary>
        /// Progress state for the two-phase merge, kept in static fields. video_finish selects the
        /// phase. video_audio_ratio is the share of the bar given to the mux phase. used_time holds
        /// the elapsed time at the end of the video phase. temp is the caller's handler.
        /// </summary>
        private static bool video_finish = false;
        private static double video_audio_ratio = 0.5;
        private static long used_time = 0;
        private static VideoProgressEventHandler temp = null;

        /// <summary>
        /// During the video phase, progress is scaled into the first (1 - ratio) of the bar, and
        /// the remaining time is extrapolated. For example, with ratio 0.25, 30 s elapsed and 30 s
        /// remaining, the total becomes 60 / 0.75 = 80, leaving 50. In the mux phase, currentTime
        /// maps to currentTime × ratio + duration × (1 - ratio), and elapsed time adds used_time.
        /// With ratio 1 this passes currentTime through unchanged.
        /// </summary>
        private static void SetContactVideoAndAudio_ConvertProgress(Progress_EventData data, EventArgs e)
        {
            if (data.duration > 0 && data.currentTime >= 0 && temp != null && !video_finish)
            {
                temp(new Progress_EventData
                {
                    currentTime = data.currentTime * (1 - video_audio_ratio),
                    duration = data.duration,
                    taskstate = Taskstate.TASK_PROCESS,
                    elapsed_time = data.elapsed_time,
                    remaining_time = (long)((data.elapsed_time + data.remaining_time) / (1 - video_audio_ratio)) - data.elapsed_time,
                }, null);
                used_time = data.elapsed_time;
            }
            if (data.duration > 0 && data.currentTime >= 0 && temp != null && video_finish)
            {
                temp(new Progress_EventData
                {
                    currentTime = data.currentTime * video_audio_ratio + data.duration * (1 - video_audio_ratio),
                    duration = data.duration,
                    taskstate = Taskstate.TASK_PROCESS,
                    elapsed_time = used_time + data.elapsed_time,
                    remaining_time = data.remaining_time,
                }, null);

            }
        }

        /// <summary>
        /// Forwards current time and duration unchanged, only while video_finish is false, without
        /// elapsed or remaining time.
        /// </summary>
        private static void SetContactVideoAndAudio_ConvertProgress1(Progress_EventData data, EventArgs e)
        {
            if (data.duration > 0 && data.currentTime >= 0 && temp != null && !video_finish)
            {
                temp(new Progress_EventData
                {
                    currentTime = data.currentTime,
                    duration = data.duration,
                    taskstate = Taskstate.TASK_PROCESS
                }, null);
            }
        }
        /// <summary>
        /// 合并视频和音频并输出
        /// </summary>
        /// <param name="task"></param>
        /// <param name="VideoConvertProgressEvent"></param>
        /// <param name="bconvert">是否需要先处理视频转码再合并</param>
        /// <returns></returns>
        static public int ContactVideoAndAudio(ConvertTask task, VideoProgressEventHandler VideoConvertProgressEvent,ref VideoConvert vc, bool bconvert = true)
        {
            // Needs a task with a video stream, an external audio path and a positive duration;
            // anything else returns -1 without raising progress events.
            if (task == null || task.video_stream == -1)
            {
                return -1;
            }
            if (task.external_audioinfo == null || string.IsNullOrEmpty(task.external_audioinfo.audio_path) || task.duration <= 0)
            {
                return -1;
            }
            int state = 0;

            if (bconvert)
            {
                // out_file must contain a '.', because the text after the last dot becomes the
                // temporary file's extension.
                string[] ext = task.out_file.Split('.');
                if (ext == null || ext.Length <= 1)
                {
                    return -1;
                }
                string savepath = task.out_file ?? "";

                //检查视频要不要先转码
                long videototaldur = 0;
                string temp_video_path = null;
                string temppath = null;
                // If the video itself needs re-encoding, it is first converted on its own, with
                // audio_stream set to -1, into temp.<ext> inside a "temp" folder next to the
                // output. The result is then muxed with the external audio.
                bool bConvert = CheckMergeVideoConvertState(task);
                if (bConvert)
                {
                    string ext1 = ext[ext.Length - 1];
                    temppath = Path.GetDirectoryName(task.out_file) + "\\temp";
                    if (!Directory.Exists(temppath))
                    {
                        Directory.CreateDirectory(temppath);
                    }
                    temp_video_path = temppath + "\\temp." + ext1;
                    task.audio_stream = -1;
                    video_finish = false;
                    task.convert_type = ConvertType.Normal;
                    task.out_file = temp_video_path;
                    if (task.clip_time_list == null || task.clip_time_list.Count == 0)
                    {
                        videototaldur = task.duration;
                    }
                    else
                    {
                        for (int i = 0; i < task.clip_time_list.Count; i++)
                        {
                            videototaldur += task.clip_time_list[i].clip_duration;
                        }

                    }
                    // The mux phase gets the audio's share of the combined duration, capped at
                    // 0.5. For example, 90 s of video and 30 s of audio give 30 / 120 = 0.25.
                    // Audio longer than the video gives 0.5.
                    long extraduration = task.external_audioinfo.duration;
                    if (extraduration > videototaldur)
                    {
                        video_audio_ratio = 0.5;
                    }
                    else
                    {
                        video_audio_ratio = (double)extraduration / (double)(videototaldur + extraduration);
                    }
                    vc = new VideoConvert();
                    temp = VideoConvertProgressEvent;
                    vc.VideoConvertProgressEvent += new VideoProgressEventHandler(SetContactVideoAndAudio_ConvertProgress);
                    vc.ResourceCleanupRegister(task);
                    state = vc.VideoConvertInit(task);
                    video_finish = true;
                    // A stopped first phase reports completion through the progress mapper and
                    // returns 0 without muxing.
                    if (vc == null ||vc.ConvertState == Taskstate.TASK_STOP)
                    {
                        SetContactVideoAndAudio_ConvertProgress(new Progress_EventData { duration = 1, currentTime = 1 }, null);
                        return 0;
                    }
                    if (vc == null)
                    {
                        return 0;
                    }
                    // On failure, out_file is restored, the temp folder is deleted, and TASK_ERROR
                    // is reported before the error code is returned.
                    if (state < 0)
                    {
                        task.out_file = savepath;
                        if (Directory.Exists(temppath))
                        {
                            Directory.Delete(temppath, true);
                        }
                        VideoConvertProgressEvent(new Progress_EventData { currentTime = 1, duration = 1, taskstate = Taskstate.TASK_ERROR, remaining_time = 0, elapsed_time = 0 }, null);
                        video_finish = false;
                        return state;
                    }
                }
                else
                {
                    // No video re-encode is needed, so the input file is muxed directly. Ratio 1
                    // with video_finish true makes progress pass through unscaled.
                    temp_video_path = task.in_file;
                    video_finish = true;
                    video_audio_ratio = 1;
                }
                task.out_file = savepath;
                //参考视频只有一个音频的情况，并将刚刚得到的路径作为此次的输入路径 
                task.convert_type = ConvertType.ContactVideoandAudio;

                // The mux settings go onto the result of DeepClone, and a null result aborts with
                // -1. In the clone, video is copied, clips and subtitles are cleared, audio_stream
                // is set to 0, and the duration is measured afresh from the video file that will
                // be muxed.
                ConvertTask merge_task = task.DeepClone();
                if (merge_task == null)
                {
                    return -1;
                }
                merge_task.convert_type = ConvertType.ContactVideoandAudio;
                videototaldur = GetMediaDuration(temp_video_path, false);
                merge_task.duration = videototaldur;
                merge_task.in_file = temp_video_path;
                merge_task.out_vcname = "copy";
                if (merge_task.clip_time_list != null)
                {
                    merge_task.clip_time_list.Clear();
                }

                merge_task.subtitle_stream = -1;
                merge_task.sub_info = null;
                if (merge_task.subList != null)
                {
                    merge_task.subList.Clear();
                    merge_task.subList = null;
                }
                merge_task.audio_stream = 0;
                merge_task.out_file = savepath;
                if (bConvert)
                {
                    if (vc == null ||vc.ConvertState == Taskstate.TASK_STOP)
                    {
                        SetContactVideoAndAudio_ConvertProgress(new Progress_EventData { duration = 1, currentTime = 1 }, null);
                        return 0;
                    }
                    if (vc == null)
                    {
                        return 0;
                    }
                }
                // vc is reassigned for each phase, so after the call returns the ref parameter
                // holds the converter that ran last.
                vc = new VideoConvert();
                temp = VideoConvertProgressEvent;
                vc.VideoConvertProgressEvent += new VideoProgressEventHandler(SetContactVideoAndAudio_ConvertProgress);
                vc.ResourceCleanupRegister(merge_task);
                state = vc.VideoConvertInit(merge_task);
                video_finish = false;
                // temppath is still null when no first phase ran, and Directory.Exists(null)
                // returns false, so nothing is deleted.
                if (Directory.Exists(temppath))
                {
                    Directory.Delete(temppath, true);
                }
            }
            else
            {
                state = ContactVideoAndAudioNoConvert(task, VideoConvertProgressEvent, ref vc);
            }

            // A final event with TASK_FINISH or TASK_ERROR follows both the converting and
            // non-converting paths.
            VideoConvertProgressEvent(new Progress_EventData { currentTime = 1, duration = 1, taskstate = (state < 0) ? Taskstate.TASK_ERROR : Taskstate.TASK_FINISH, remaining_time = 0, elapsed_time = 0 }, null);
            return state;
        }

        private static int ContactVideoAndAudioNoConvert(ConvertTask task, VideoProgressEventHandler VideoConvertProgressEvent, ref VideoConvert vc)
        {
            // Unlike the converting path, this one changes the caller's task directly. Both codecs
            // are set to copy, clips and subtitles are cleared, and audio_stream is set to 0.
            task.convert_type = ConvertType.ContactVideoandAudio;
            long videototaldur = 0;
            videototaldur = GetMediaDuration(task.in_file, false);
            task.duration = videototaldur;
            task.out_vcname = "copy";
            task.out_acname = "copy";
            task.volume = VER_SUITE_SINGLEUSERTS;
            if (task.clip_time_list != null)
            {
                task.clip_time_list.Clear();
            }

            task.subtitle_stream = -1;
            task.sub_info = null;
            if (task.subList != null)
            {
                task.subList.Clear();
                task.subList = null;
            }
            task.audio_stream = 0;
            vc = new VideoConvert();
            temp = VideoConvertProgressEvent;
            vc.VideoConvertProgressEvent += new VideoProgressEventHandler(SetContactVideoAndAudio_ConvertProgress1);
            vc.ResourceCleanupRegister(task);
            int ret = vc.VideoConvertInit(task);
            return ret;
        }
        #endregion

        #region  Init

        /// <summary>
        /// Guards initialisation: once set, InitFFMpegDll returns 0 immediately and CheckInputMedia
        /// is allowed to probe.
        /// </summary>
        public static bool InitDllDone = false;
        public static int InitFFMpegDll(bool bsdl = true)
        {
            if (InitDllDone)
            {
                return 0;
            }
            int ret = 0;
            // Registers codecs, filters, formats and devices, and initialises networking so URL
            // inputs can be opened. This has to happen before any open or probe in this class.
            AVCodecDll.avcodec_register_all();
            AVFilterDll.avfilter_register_all();
            AVFormatDll.av_register_all();
            AVDevice.avdevice_register_all();
            AVFormatDll.avformat_network_init();
            CMDUtils.register_exit(null);

            // bInitSDL is recorded before SDL_Init runs. If SDL_Init fails, InitDllDone stays
            // false and a later call repeats the whole registration.
            bInitSDL = bsdl;
            if (bsdl)
            {
                uint flags = SDL.SDL_INIT_VIDEO;
                ret = SDL.SDL_Init(flags);
                if (ret < 0)
                {
                    // InitFish subscribers receive TASK_ERROR, and SDL's negative code is
                    // returned.
                    if (initFishHandlers != null)
                    {
                        initFishHandlers(new Progress_EventData { taskstate = Taskstate.TASK_ERROR }, null);
                    }
                    return ret;
                }
                // A state of 0 makes SDL ignore window-manager and user events so they never reach
                // its queue. The screen saver is also disabled while SDL is active.
                SDL.SDL_EventState(SDL.SDL_EventType.SDL_SYSWMEVENT, 0);
                SDL.SDL_EventState(SDL.SDL_EventType.SDL_USEREVENT, 0);
                SDL.SDL_DisableScreenSaver();
            }
            InitDllDone = true;       
            return 0;
        }

        /// <summary>
        /// Calls SDL_Quit only when SDL was requested, then clears both flags so that InitFFMpegDll
        /// will run again on its next call.
        /// </summary>
        public static void FFMpegQuit()
        {
            if (bInitSDL)
            {
                SDL.SDL_Quit();
            }
            InitDllDone = false;
            bInitSDL = false;
        }

        public static bool bServerSystem = false;
        public static string SystemName = "";
        internal static bool bInitSDL=true;
        #endregion

        #region Tool
        /// <summary>
        /// 对视频转换任务设置3D参数
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static int Set3DParam(ConvertTask task)
        {    
            // VideoTo3DParam returns null on failure, which is logged and mapped to -1.
            if (task == null || task.info_3D == null)
            {
                Log.E("Set3DParam error:task or info_3D=null");
                return -1;
            }

           if (task.info_3D != null && task.info_3D.VideoTo3DParam(task) == null)
           {
                Log.E("Set3DParam failed:VideoTo3DParam error");
                return -1;
            }
            return 0;
        }

        public static int SetParamsForImagesToVideo(InfoImagesToVideo info, ConvertTask task, bool bconvert)
        {
            if (info == null || task == null)
            {
                Log.E("SetParamsForImagesToVideo params error");
                return -1;
            }
            // The input becomes the script path produced by ImagesToVideoAVS, and an empty result
            // aborts with -1.
            task.in_file = info.ImagesToVideoAVS(bconvert);
            if (string.IsNullOrEmpty(task.in_file))
            {
                Log.E("create script failed");
                return -1;
            }
            // The script's output is described as a raw video stream at index 0, at 25 fps and the
            // background size. The aspect ratio is stored as an invariant-culture decimal string,
            // for example about 1.7778 for 1920x1080.
            task.video_info = new StreamInfo()
            {
                stream_index = 0,
                language = null,
                codec_name = "rawvideo",
                codec_id = AVCodecID.AV_CODEC_ID_RAWVIDEO
            };
            task.in_reso_h = info.Back_Height;
            task.in_reso_w = info.Back_Width;
            task.in_vcname = "rawvideo";
            task.in_framerate = 25;
            task.video_stream = 0;
            task.aspect_ratio = ((double)info.Back_Width / (double)info.Back_Height).ToString(CultureInfo.InvariantCulture);
           
            // Audio is attached as PCM stream 1 only when more than one image is presented and an
            // audio path is set; otherwise audio_stream is -1.
            if (!info.PresentOneImage && !string.IsNullOrEmpty(info.Audio_Path))
            {
                task.audio_stream = 1;
                StreamInfo sinfo = new StreamInfo()
                {
                    stream_index = 1,
                    language = null,
                    codec_name = "pcm_s16le",
                    codec_id = AVCodecID.AV_CODEC_ID_FIRST_AUDIO
                };
                task.audioList = new List<StreamInfo>();
                task.audioList.Add(sinfo);
            }
            else
            {
                task.audio_stream = -1;
            }
            // Duration in microseconds is the image count times the seconds per image. For
            // example, 10 images at 3 s give 30,000,000.
            task.duration = info.ListImages.Count * info.DurationPerImage * 1000000L;
            return 0;
        }

        public static int GetImageSize(string path, ref int width, ref int height)
        {
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
            {
                Log.E(string.Format("ImageWidthAndHeight {0} error", path));
                return -1;
            }
            MediaInfo MI = new MediaInfo();
            MI.Open(path);
            // Image stream fields are preferred, with the video stream as the fallback for files
            // MediaInfo reports as video.
            string str = MI.Get(StreamKind.Image, 0, "Width");
            if (string.IsNullOrEmpty(str))
            {
                str = MI.Get(StreamKind.Video, 0, "Width");
            }
            if (!int.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out width))
            {
                Log.E(string.Format("ImageWidthAndHeight {0} width error", path));
                MI.Close();
                return -1;
            }
            // Width and height are clamped independently, so the aspect ratio is not kept. For
            // example, 4000x3000 becomes 1920x1080. If the height parse fails, width has already
            // been set.
            if (width > 1920)
            {
                width = 1920;
            }
            str = MI.Get(StreamKind.Image, 0, "Height");
            if (string.IsNullOrEmpty(str))
            {
                str = MI.Get(StreamKind.Video, 0, "Height");
            }
            if (!int.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out height))
            {
                Log.E(string.Format("ImageWidthAndHeight {0} height error", path));
                MI.Close();
                return -1;
            }
            if (height > 1080)
            {
                height = 1080;
            }
            MI.Close();
            return 0;
        }

        /// <summary>
        /// 设置画文本命令
        /// </summary>
        /// <returns></returns>
        static internal string SetDrawTextCMD(List<VFDrawText> list_texts)
        {
            // Writes a command file in the syntax of FFmpeg's sendcmd filter, UTF-8 without a BOM,
            // with times formatted in invariant culture. An item whose end time is after its start
            // time gets two lines: re-initialise drawtext with the text on entering the interval,
            // then reset the text to empty on leaving it. The comma continues the interval and the
            // semicolon ends it. An item whose end time is 0 gets a single enter command. The path
            // is returned, or null when no line was written or an exception occurred.
            string cmd = null;
            StreamWriter sw = null;
            string str1 = null;
            string str2 = null;
            try
            {
                string temp = Path.Combine(Path.GetTempPath(), "Zenvitor\\Video Converter Studio");
                if (!Directory.Exists(temp))
                {
                    Directory.CreateDirectory(temp);
                }
                cmd = temp + "\\temp.cmd";
                sw = new StreamWriter(cmd, false, new UTF8Encoding(false));
                foreach (var elem in list_texts)
                {
                    if (elem != null)
                    {
                        str2 = elem.GetDrawText();
                        if (!string.IsNullOrEmpty(str2))
                        {
                            if (CompareDouble(elem.EndTime, elem.StartTime) > 0)
                            {
                                str1 = string.Format(CultureInfo.InvariantCulture, "{0}-{1} [enter] drawtext reinit '{2}',", elem.StartTime, elem.EndTime, str2);
                                sw.WriteLine(str1);
                                str1 = string.Format("        [leave] drawtext reinit 'text=';");
                                sw.WriteLine(str1);
                            }
                            else if (CompareDouble(elem.EndTime, 0) == 0)
                            {
                                str1 = string.Format(CultureInfo.InvariantCulture, "{0} [enter] drawtext reinit '{1}';", elem.StartTime, str2);
                                sw.WriteLine(str1);
                            }
                        }
                    }
                }
                // str1 stays null only when no item produced a line, so an empty file is reported
                // as null rather than returned.
                if (str1 == null)
                {
                    cmd = null;
                }
            }
            catch (Exception ex)
            {
                Log.E(ex);
                cmd = null;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                }
            }
            return cmd;
        }

        public static int GetOutputVideoInfo(OutputMediaFileInfo outfileinfo, bool baudio)
        {
            // Checks and fills output settings. A duration of 0 or less fails. In video mode,
            // width, height and frame rate must be positive, and a zero video bitrate takes the
            // recommended value. In audio mode, a zero audio bitrate takes the recommended value
            // and all video fields are zeroed.
            if (outfileinfo == null)
            {
                Log.E("GetOutputVideoInfo error:outfileinfo = null");
                return -1;
            }
            if (outfileinfo.Duration <= 0)
            {
                Log.E("GetOutputVideoInfo error:Duration={0}", outfileinfo.Duration);
                return -1;
            }
            if (!baudio)
            {
                if (outfileinfo.Width <= 0 || outfileinfo.Height <= 0 || outfileinfo.Framerate <= 0)
                {
                    Log.E("GetOutputVideoInfo error:Width={0},Height={1},Framerata={2}", outfileinfo.Width, outfileinfo.Height, outfileinfo.Framerate);
                    return -1;
                }
            }

            if (baudio)
            {
                if (outfileinfo.Audio_bitrate == 0)
                {
                    outfileinfo.Audio_bitrate = outfileinfo.Recommended_AudioBitrate;
                }

                outfileinfo.Video_bitrate = 0;
                outfileinfo.Width = 0;
                outfileinfo.Height = 0;
                outfileinfo.Framerate = 0;
            }

            if (!baudio && outfileinfo.Video_bitrate == 0)
            {
                outfileinfo.Video_bitrate = outfileinfo.Recommended_VideoBitrate;
            }

            return 0;
        }

        /// <summary>
        /// The settings from info are applied to a new task by SetGifParams, which stops on a
        /// negative result. The task then runs on the converter the caller supplies, so vc must not
        /// be null.
        /// </summary>
        public static int VideoToGIF(InfoVideoToGIF info, VideoConvert vc)
        {
            int ret = 0;
            if (info == null)
            {
                Log.E("VideoToGIF error:info=null");
                return -1;
            }
            ConvertTask task = new ConvertTask();
            ret = info.SetGifParams(task);
            if (ret < 0)
            {
                return ret;
            }
            vc.ResourceCleanupRegister(task);
            ret = vc.VideoConvertInit(task);
            if (ret < 0)
            {
                Log.E("VideoToGIF error:source= " + info.Video_path);
            }
            return ret;
        }

        /// <summary>
        /// Builds an AviSynth script that loads the L-SMASH source plugin from the application's
        /// avs\plugins folder and caps AviSynth memory at 100 MB. Each source first tries the
        /// LSMASH reader, where track numbers are 1-based, hence index + 1. On error it falls back
        /// to the LWLibav reader, which takes the 0-based stream index. Video is forced to 25 fps
        /// YV12, and audio to stereo at 44100 Hz.
        /// </summary>
        static public string CreateVobAvs(string vob_path, int audio_stream_index, int video_stream_index)
        {
            string cmd = null;
            if (!File.Exists(vob_path))
            {
                Log.E(vob_path + " doesn't exist");
                return null;
            }
            if (audio_stream_index < 0 && video_stream_index < 0)
            {
                Log.E(vob_path + " doesn't contain any video or audio stream");
                return null;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("LoadPlugin(\"{0}{1}\")", Application.StartupPath, "\\avs\\plugins\\LSMASHSource.dll");
            sb.AppendLine();
            sb.AppendLine("SetMemoryMax(100)");
            if (video_stream_index >= 0)
            {
                sb.AppendLine("try{");
                sb.AppendFormat("v1=LSMASHVideoSource(source=\"{0}\",track={1},threads=0,fpsnum=25,fpsden=1,format=\"YV12\")", vob_path, video_stream_index + 1);
                sb.AppendLine("}catch(err_msg){");
                sb.AppendFormat("v1=LWLibavVideoSource(source=\"{0}\",stream_index={1},threads=0,cache=True,fpsnum=25,fpsden=1,format=\"YV12\")", vob_path, video_stream_index);
                sb.AppendLine("}");
            }
            if (audio_stream_index >= 0)
            {
                sb.AppendLine("try{");
                sb.AppendFormat("a1=LSMASHAudioSource(source=\"{0}\",track={1},layout=\"stereo\",rate=44100)", vob_path, audio_stream_index + 1);
                sb.AppendLine("}catch(err_msg){");
                sb.AppendFormat("a1=LWLibavAudioSource(source=\"{0}\",stream_index={1},cache=True,layout=\"stereo\",rate=44100)", vob_path, audio_stream_index);
                sb.AppendLine("}");
            }
            // The script's last expression is its output: both streams combined with AudioDubEx,
            // or whichever one exists.
            if (video_stream_index >= 0 && audio_stream_index >= 0)
            {
                sb.Append("AudioDubEx(v1,a1)");
            }
            else if (video_stream_index >= 0)
            {
                sb.Append("v1");
            }
            else if (audio_stream_index >= 0)
            {
                sb.Append("a1");
            }
            string path = Path.Combine(Path.GetTempPath(), "Zenvitor\\Video Converter Studio");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            cmd = path + "\\vob.avs";
            // Encoding.Default is the system ANSI code page. Each call overwrites the same vob.avs
            // in the temporary folder.
            File.WriteAllText(cmd, sb.ToString(), Encoding.Default);
            return cmd;
        }

        /// <summary>
        /// Returns 0 when localName, such as "Z:", is a mapped network drive, and fills remoteName
        /// with the share's remote name. length gives the buffer capacity in characters.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)] 
        public static extern
            int WNetGetConnection
                ([MarshalAs(UnmanagedType.LPTStr)] string localName,
                    [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
                    ref int length);

        /// <summary>
        /// Converts a path on a mapped drive letter to the share's remote name followed by the part
        /// after the drive root. Local drives, lookup errors, and paths that do not start with a
        /// letter and ':' are returned unchanged. GetFullPath resolves relative segments before the
        /// root is cut off.
        /// </summary>
        public static string GetUNCPath(string originalPath)
        {
            StringBuilder sb = new StringBuilder(512);
            int size = sb.Capacity;

            if (originalPath.Length > 2 && originalPath[1] == ':')
            {
                char c = originalPath[0];
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                {
                    int error = WNetGetConnection(
                        originalPath.Substring(0, 2),
                        sb, ref size);

                    if (error == 0)
                    {
                        DirectoryInfo dir = new DirectoryInfo(originalPath);
                        string uncPath = System.IO.Path.Combine(
                            sb.ToString().TrimEnd('\0'),
                            System.IO.Path.GetFullPath(originalPath).Substring(Path.GetPathRoot(originalPath).Length));
                        return uncPath;
                    }
                }
            }
            return originalPath;
        }
        #endregion
    }
}
