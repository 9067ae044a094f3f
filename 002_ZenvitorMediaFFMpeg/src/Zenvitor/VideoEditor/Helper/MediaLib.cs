/*
 * Wraps the native MediaLib.dll, plus one LSMASHSource.dll entry, for playback, frame capture,
 * stream probing and FFmpeg-style conversion. The static constructor initialises the library and
 * registers a progress callback, whose reports are raised through ProgressInfo.Changed.
 * Conversions rely on global native fields: a caller resets them, sets the fields a job needs,
 * then runs a pipe-separated command, all while holding FFMpegLock. Playback calls take an IntPtr
 * id, and OpenMedia returns an IntPtr. GetStreamInfo copies a native array of Stream_Info into a
 * managed list.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.VideoEditor.Helper
{
    /// <summary>
    /// Native progress memory is read into this struct as two ints, RemainingTime then Progress, so
    /// the declaration order must match the native layout.
    /// </summary>
    public struct ProgressInfo
    {
        public delegate void ProgressCallback(ProgressInfo info);

        public static event ProgressCallback Changed;
        /// <summary>
        /// With no handler attached nothing happens; handlers run synchronously on the thread that
        /// invoked the native progress callback.
        /// </summary>
        public static void OnChanged(ProgressInfo info)
        {
	        if (Changed != null)
	            Changed(info);
        }

	    public int RemainingTime { get; set; }
        public int Progress { get; set; }
    }

    /// <summary>
    /// The layout must match the native struct byte for byte. With CharSet.Unicode, each ByValTStr
    /// is an inline 256-char UTF-16 buffer, while title is 256 raw bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), Serializable]
    public struct Stream_Info
    {
        public int index;
        public AVMediaType codec_type;
        public int SampleRate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string channel_layout;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string language;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] title;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string codec_name;

        public long BitRate;
        public double FrameRate;
        public string TitleStr
        {
            get
            {
                // Decodes the raw title bytes as UTF-8 and strips trailing NUL padding, e.g. "abc"
                // followed by 253 zero bytes gives "abc".
                return Encoding.UTF8.GetString(title).TrimEnd('\0');
            }
        }
    }


    public class MediaLib
    {
        /// <summary>
        /// Guards the global native fields set through SetField, so a reset, set and command
        /// sequence from one caller is not interleaved with another's.
        /// </summary>
        public static readonly object FFMpegLock = new object();
        /// <summary>
        /// Init runs before the callback is registered. The delegate is kept in a static field so
        /// it stays alive for as long as native code may call it.
        /// </summary>
        static MediaLib()
        {
            Init(true);
            _progressCallback = new CSCallback(ProgressCallback);
            SetProgressCallback(_progressCallback);
        }

        [DllImport("LSMASHSource.dll")]
        public static extern IntPtr BuildIndex(string path);

        [DllImport("MediaLib.dll")]
        public static extern IntPtr BlackSurface();

        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FFMpegCommand(byte[] argv);

        /// <summary>
        /// The string array is marshalled as argc ANSI string pointers, with the count taken from
        /// parameter 0.
        /// </summary>
        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetFFMpegState(int argc, [In] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 0)] string[] argv);

        [DllImport("MediaLib.dll")]
        public static extern int Init(bool debugmode);

        [DllImport("MediaLib.dll")]
        public static extern int SetRenderCallback(IntPtr id, CSCallback callback);

        [DllImport("MediaLib.dll")]
        public static extern int SetOpenCallbackAsync(IntPtr id, CSCallback callback);

		[DllImport("MediaLib.dll")]
		public static extern int SetStateChangedCallbackAsync(IntPtr id, CSCallback callback);

        [DllImport("MediaLib.dll")]
        public static extern int SetRenderHwnd(IntPtr id, IntPtr hwnd);

        [DllImport("MediaLib.dll")]
        public static extern IntPtr OpenMedia(byte[] path, bool audiodisable, bool paused, float seeksecond);

        [DllImport("MediaLib.dll")]
        public static extern int CloseMedia(IntPtr id);

        [DllImport("MediaLib.dll")]
        public static extern int GetMediaInfo(IntPtr id, ref MediaInfo mi);

        [DllImport("MediaLib.dll")]
        public static extern int Play(IntPtr id);

        [DllImport("MediaLib.dll")]
        public static extern int TogglePause(IntPtr id);

        [DllImport("MediaLib.dll")]
        public static extern int Pause(IntPtr id);

        [DllImport("MediaLib.dll")]
        public static extern int Resume(IntPtr id);

        [DllImport("MediaLib.dll")]
        public static extern int SetVolume(IntPtr id, int value);

        [DllImport("MediaLib.dll")]
        public static extern int Seek(IntPtr id, double second);

        [DllImport("MediaLib.dll")]
        public static extern int NextFrame(IntPtr id);

        [DllImport("MediaLib.dll")]
        public static extern int PreFrame(IntPtr id);

        [DllImport("MediaLib.dll")]
        public static extern int SetConvertState(int state);

        [DllImport("MediaLib.dll")]
        public static extern int SetProgressCallback(CSCallback callback);

        [DllImport("MediaLib.dll")]
        private static extern void SetField(string field, byte[] value);

        [DllImport("MediaLib.dll")]
        private static extern void SetPlayField(IntPtr id, string field, byte[] value);

        [DllImport("MediaLib.dll")]
        public static extern void ProcessFilterCommand(IntPtr id, byte[] command);

        [DllImport("MediaLib.dll")]
        private static extern IntPtr CaptureImage(byte[] filename, float second, string entityCover);

		[DllImport("MediaLib.dll")]
		public static extern IntPtr GetStreamInfo(byte[] getBytes, out int size, out long duration);

		[DllImport("MediaLib.dll")]
		public static extern IntPtr SetVideoFilter(IntPtr id, byte[] filter);

		[DllImport("MediaLib.dll")]
		public static extern IntPtr SetAudioFilter(IntPtr id, byte[] filter);


        /// <summary>
        /// Restores the shared conversion fields to neutral values: speed 1, no delay, no paths or
        /// overlays, and stream indexes -1. A null literal binds to the byte[] overload and clears
        /// the field.
        /// </summary>
        public static void FFMpegReset()
        {
            SetField("speed", 1);
            SetField("adelay", 0);

            SetField("concat", null);
            SetField("subtitles", null);
            SetField("watermark", null);

            SetField("video_path", null);
            SetField("audio_path", null);
            SetField("audio_index", -1);
            SetField("subtitle_index", -1);
        }

        /// <summary>
        /// Sends the whole argument string as UTF-8 bytes. Arguments are separated by "|", as the
        /// command in ConcatVideoAudio shows.
        /// </summary>
        public static int FFMpegCommand(string argv)
        {
            return FFMpegCommand(Encoding.UTF8.GetBytes(argv));
        }

        /// <summary>
        /// A null, empty or whitespace path returns IntPtr.Zero without calling native code.
        /// </summary>
        public static IntPtr OpenMedia(string path, bool audiodisable = false, bool paused = false, float seeksecond = 0.0f)
        {
            return !string.IsNullOrWhiteSpace(path)
                ? OpenMedia(Encoding.UTF8.GetBytes(path), audiodisable, paused, seeksecond)
                : IntPtr.Zero;
        }

        /// <summary>
        /// Formats with the invariant culture, so 1.5 is sent as "1.5" in any locale; a null value
        /// sends null bytes.
        /// </summary>
        public static void SetField<T>(string field, T value)
        {
            SetField(field, value == null ? null : Encoding.UTF8.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
        }

        public static void SetField(string field, object value)
        {
            SetField<object>(field, value);
        }

        /// <summary>
        /// Unlike SetField, this formats with the current culture.
        /// </summary>
        public static void SetPlayField<T>(IntPtr id, string field, T value)
        {
            SetPlayField(id, field, value == null ? null : Encoding.UTF8.GetBytes(Convert.ToString(value)));
        }

        public static void SetPlayField(IntPtr id, string field, object value)
        {
            SetPlayField<object>(id, field, value);
        }

        private static readonly CSCallback _progressCallback;

        /// <summary>
        /// Copies the native report into a ProgressInfo, raises Changed, and always returns 0.
        /// </summary>
        private static int ProgressCallback(IntPtr progressPtr)
        {
            ProgressInfo.OnChanged((ProgressInfo)Marshal.PtrToStructure(progressPtr, typeof(ProgressInfo)));
            return 0;
        }

        /// <summary>
        /// Takes FFMpegLock, so it waits for any running conversion. The entityCover string uses
        /// the default ANSI marshalling of this DllImport.
        /// </summary>
        public static IntPtr CaptureImage(string filename, float second, string entityCover)
        {
            lock (FFMpegLock)
            {
                return CaptureImage(Encoding.UTF8.GetBytes(filename), second,entityCover);
            }
        }

		/// <summary>
		/// Output containing "|" is refused, because "|" splits the arguments: "a|b.mp4" would
		/// become two arguments. A successful call runs
		/// "ffmpeg|-vcodec|copy|-acodec|copy|out.mp4|-y", and only a native result of 0 gives true;
		/// any exception also gives false.
		/// </summary>
		public static bool ConcatVideoAudio(string video, string audio, string output)
		{
			try
			{
				if (output != null && output.Contains("|"))
					return false;

				lock (FFMpegLock)
				{
					FFMpegReset();
					SetField("video_path", video);
					SetField("audio_path", audio);
					SetField("audio_index", 1);

					return FFMpegCommand("ffmpeg|-vcodec|copy|-acodec|copy|" + output + "|-y") == 0;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The native call returns a pointer to size consecutive structs; a size of 0 yields an
		/// empty list. A null path throws in GetBytes before native code runs.
		/// </summary>
		public static List<Stream_Info> GetStreamInfo(string path,out long duration)
		{
			int size;
			List<Stream_Info> streams = new List<Stream_Info>();
			IntPtr pointer= GetStreamInfo(Encoding.UTF8.GetBytes(path),out size,out duration);
			for (int i = 0; i < size; i++)
			{
				Stream_Info stream = (Stream_Info)Marshal.PtrToStructure(pointer, typeof(Stream_Info));//将非托管内存块封送到新分配的指定类型的托管对象 
				streams.Add(stream);
				// Steps by the marshalled struct size; for size 3, entries are read at offsets 0,
				// 1 and 2 times that size.
				pointer = new IntPtr(pointer.ToInt64() + Marshal.SizeOf(typeof(Stream_Info)));
			}
			return streams;
		}
    }
}
