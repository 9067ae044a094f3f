/*
 * Reads a JSON job file that lists media sources, a theme id and output settings, and builds video
 * and audio tracks from it. It hands those tracks to a native media library, which renders them to
 * the output file. Main parses the job, asks TimelineBuilder for video and music durations, gives
 * image clips a rotating motion shader from ThemeClip and every clip a transition from ThemeInfo,
 * then tiles background music to cover the video length. TimelineBuilder's static constructor
 * initializes the native library and registers a progress callback, which is re-raised through the
 * ProgressInfo.Changed event. The native steps run in a fixed order: output settings, timeline
 * load, then the render command between the OpenGL initialize and deinitialize calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace TimelineBuilder
{
    #region Program

    /// <summary>
    /// Entry point: takes the job file path as the first argument and the output path as the
    /// second.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Bound by exported symbol name; Main brackets the render command with this call and
        /// OpenGLDeinitialize.
        /// </summary>
        [DllImport("ImageProcess.dll", EntryPoint = "?Initialize@OpenGL@ImageProcess@ZenviTor@@SAHXZ", CallingConvention = CallingConvention.Cdecl)]
        private static extern int OpenGLInitialize();

        [DllImport("ImageProcess.dll", EntryPoint = "?Deinitialize@OpenGL@ImageProcess@ZenviTor@@SAXXZ", CallingConvention = CallingConvention.Cdecl)]
        private static extern void OpenGLDeinitialize();

        static void Main(string[] args)
        {
            // Stays -1 on every early return or exception; only a completed render command
            // overwrites it with that command's return value.
            Environment.ExitCode = -1;
            // ElementAtOrDefault gives null for a missing argument, and File.Exists(null) is
            // false, so too few arguments fall into the error branch.
            var inputFile = args?.ElementAtOrDefault(0);
            var outputFile = args?.ElementAtOrDefault(1);
            if (!File.Exists(inputFile) || string.IsNullOrWhiteSpace(outputFile))
            {
                Console.WriteLine($"Error: arguments.");
                return;
            }

            Console.WriteLine($"Started: [{inputFile}] -> [{outputFile}]");
            // Theme table keyed by id string. 1031 has no mode and a zero transition length, 1032
            // pins one shader file, and the others let ThemeInfo rotate through files of their
            // mode.
            var themeIds = new Dictionary<string, ThemeInfo>();
            try
            {
                themeIds["1030"] = new ThemeInfo { TransitionMode = "image", Transition = 0.6 };
                themeIds["1031"] = new ThemeInfo { Transition = 0 };
                themeIds["1032"] = new ThemeInfo { TransitionMode = "glsl", TransitionName = @"\Data\Trans\Shader\Dissolve.fsh", Transition = 0.6 };
                themeIds["1033"] = new ThemeInfo { TransitionMode = "avs", Transition = 0.6 };
                themeIds["1034"] = new ThemeInfo { TransitionMode = "glsl", Transition = 1d };
            }
            catch { }

            try
            {
                // Job layout: an array of (kind, path) sources, then theme id, frame rate, width,
                // height, sample rate and channels. Kinds 0 and 1 go on the video track (0 with a
                // fixed 5-second length, 1 measured from the file), and kind 2 becomes music.
                Tuple<Tuple<int, string>[], string, int, int, int, int, int> source = null;
                try
                {
                    // A read or parse failure is swallowed and leaves source null; the
                    // deconstruction below then throws, and the outer catch reports it with the
                    // exit code still -1.
                    source = JsonConvert.DeserializeObject<Tuple<Tuple<int, string>[], string, int, int, int, int, int>>(File.ReadAllText(inputFile));
                }
                catch { }

                var (sources, themeId, frameRate, frameWidth, frameHeight, sampleRate, channels) = source;
                // Prints each progress percent raised from the native callback; it is unsubscribed
                // in the finally below.
                ProgressInfo.ProgressCallback onProgress = info => Console.WriteLine($"Progress: {info.Progress}");
                try
                {
                    ProgressInfo.Changed += onProgress;
                    var videoTrack = new List<VideoContext>();
                    var audioTrack = new List<AudioContext>();
                    Console.WriteLine($"themeId: {themeId}");
                    // Unknown theme ids fall back to 1032.
                    var theme = themeIds.ContainsKey(themeId) ? themeIds[themeId] : themeIds["1032"];
                    // Sources keep their input order on the video track. The Select runs lazily
                    // inside AddRange, and that is where each kind-1 file is measured.
                    videoTrack.AddRange(sources.Where(tuple => tuple.Item1 == 0 || tuple.Item1 == 1)
                        .Select(tuple =>
                        {
                            // Kind 0 becomes media type 1 and kind 1 becomes type 0. A kind-1
                            // length comes from GetMediaDuration, multiplied by 10 to form 100-ns
                            // ticks: 12,500,000 becomes 125,000,000 ticks, or 12.5 s. The
                            // transition initializer sets fields on the existing transition
                            // member, and unless the theme pins a name it advances that mode's
                            // rotation once per clip.
                            var result = new VideoContext
                            {
                                path = tuple.Item2,
                                type = (WxMediaType)(tuple.Item1 == 0 ? 1 : 0),
                                end = tuple.Item1 == 0 ? 5.0f : Convert.ToSingle(TimeSpan.FromTicks(TimelineBuilder.GetMediaDuration(tuple.Item2) * 10).TotalSeconds),
                                transition = { method = theme.TransitionMode, name = ThemeInfo.GetTransitionInternal(theme.TransitionMode, theme.TransitionName), duration = Convert.ToSingle(theme.Transition) },
                                volume = 100
                            };
                            // Only image clips get a motion shader, spanning the clip's whole
                            // length; each call takes the next shader in rotation.
                            if (result.type == WxMediaType.WX_Image)
                            {
                                result.motion.name = ThemeClip.GetMotionInternal();
                                result.motion.end = Convert.ToSingle(result.end);
                            }
                            return result;
                        }));

                    // Background music is laid out only when at least one kind-2 source exists.
                    if (sources.Any(tuple => tuple.Item1 == 2))
                    {
                        // Total video length in seconds; start is not set above, so each clip
                        // contributes its end value minus the default start.
                        var duration = videoTrack.Sum(context => context.end - context.start);
                        // A file that fails analysis gives -1 and so a negative length; it is
                        // dropped along with zero-length files.
                        var items = sources.Where(tuple => tuple.Item1 == 2)
                            .Select(tuple => new { file = tuple.Item2, duration = TimeSpan.FromTicks(TimelineBuilder.GetMediaDuration(tuple.Item2) * 10).TotalSeconds })
                            .Where(item => item.duration > 0)
                            .ToArray();

                        // Lets exactly one more track through after the running total reaches the
                        // video length, so the music covers the end instead of stopping short of
                        // it.
                        bool oneMore = true;
                        // Repeats the music list end to end, effectively without limit, and keeps
                        // tracks while their running total is below the video length, plus one
                        // more. With a 25 s video and 10 s tracks, the totals 10, 20 and 30 are
                        // kept (30 through oneMore), and 40 stops the loop, giving three tracks.
                        // An empty list repeats zero times and yields nothing.
                        var musics = Enumerable.Repeat(items, items.Length > 0 ? int.MaxValue : 0)
                            .SelectMany(_items => _items)
                            .TakeWhileAggregate(0d, (musicDuration, music) => musicDuration + music.duration, (musicDuration) =>
                            {
                                var result = musicDuration < duration;
                                if (!result && oneMore)
                                {
                                    oneMore = false;
                                    return true;
                                }
                                return result;
                            })
                            .ToArray();

                        // Walks the tracks while tracking the time still to fill; each clip is cut
                        // to what remains and offset by the time already filled. Continuing the 25
                        // s example: 10 s at offset 0, 10 s at offset 10, then 5 s at offset 20,
                        // leaving 0.
                        audioTrack.AddRange(musics.Aggregate(
                            new
                            {
                                duration = Convert.ToSingle(duration),
                                result = new List<AudioContext>()
                            },
                            (result, info) =>
                            {
                                // Once nothing remains, later tracks are skipped; this also drops
                                // the extra track oneMore let through when earlier tracks already
                                // filled the video exactly.
                                var clipDuration = Math.Min(Convert.ToSingle(info.duration), result.duration);
                                if (clipDuration <= 0f)
                                {
                                    return result;
                                }
                                // Music paths are stored absolute and lowercased.
                                var path = Path.GetFullPath(info.file).ToLowerInvariant();
                                result.result.Add(new AudioContext
                                {
                                    path = path,
                                    type = WxMediaType.WX_Audio,
                                    end = clipDuration,
                                    offset = Convert.ToSingle(duration - result.duration),
                                    volume = 100,
                                    fadein = 2.0f,
                                    fadeout = 2.0f
                                });
                                // A new accumulator carries the reduced remaining time and shares
                                // the same result list.
                                return new
                                {
                                    duration = result.duration - clipDuration,
                                    result.result
                                };
                            },
                           result => result.result));
                    }

                    // Fields reach the native library as invariant-culture UTF-8 text.
                    TimelineBuilder.SetField("video_path", "custom");
                    TimelineBuilder.SetField("audio_index", 1);

                    // Output settings go first, with background color 0, before the tracks are
                    // loaded and the render runs.
                    TimelineBuilder.TimelineSetting(frameRate, frameWidth, frameHeight, sampleRate, channels, 0);
                    TimelineBuilder.LoadTimeLine(new TimeLine
                    {
                        VideoTrack = videoTrack.ToArray(),
                        AudioTrack = audioTrack.ToArray()
                    });
                    // Initialize sits inside the try, so Deinitialize runs even when
                    // initialization or the render throws.
                    try
                    {
                        OpenGLInitialize();
                        // The command is pipe-separated arguments ending in the output path.
                        // ToInt32 throws OverflowException in a 64-bit process if the returned
                        // value lies outside the int range.
                        var cmdReturn = TimelineBuilder.FFMpegCommand($"ffmpeg|-y|{outputFile}").ToInt32();
                        Console.WriteLine($"FFMpegCommand return: {cmdReturn}");
                        Environment.ExitCode = cmdReturn;
                    }
                    finally
                    {
                        OpenGLDeinitialize();
                    }
                }
                finally
                {
                    // Detaches the handler so the static event keeps no reference to it once the
                    // render work ends.
                    ProgressInfo.Changed -= onProgress;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a malformed job, is printed here and the exit code stays
                // -1.
                Console.WriteLine($"Exception: {e}");
            }
            finally
            {
                Console.WriteLine("Exited");
            }
        }
    }

    #endregion

    #region ThemeClip

    /// <summary>
    /// Hands out image motion shaders in round-robin order from a list built once, during static
    /// initialization.
    /// </summary>
    class ThemeClip
    {
        /// <summary>
        /// Keeps only shader files that exist, in the listed order. Each path is made relative to
        /// the application base directory, with backslashes and a leading backslash.
        /// MakeRelativeUri escapes the spaces in these names, so UrlDecode turns %20 back into
        /// spaces. If the relative form fails, the absolute path is kept. All entries are
        /// lowercased.
        /// </summary>
        private static readonly string[] MotionsInternal = new[]
            {
                // zoom in
                @"zoom in",                 // 缩小
                @"zoom in move down",       // 缩小下移
                @"zoom in move left",       // 缩小左移
                @"zoom in move right",      // 缩小右移
                @"zoom in move up",         // 缩小上移

                // zoom out
                @"zoom out",                // 放大
                @"zoom out move down",      // 放大下移
                @"zoom out move left",      // 放大左移
                @"zoom out move right",     // 放大右移
                @"zoom out move up",        // 放大上移
            }
            .Select(s => Path.Combine(Global.MotionGlslDir, $"{s}.frag"))
            .Where(File.Exists)
            .Select(s =>
            {
                try
                {
                    var relativeRoot = AppDomain.CurrentDomain.BaseDirectory;
                    var dir = new Uri(relativeRoot);
                    var file = new Uri(Path.GetFullPath(s));
                    var relativeFile = dir.MakeRelativeUri(file).OriginalString.Replace("/", "\\");
                    return @"\" + HttpUtility.UrlDecode(relativeFile);
                }
                catch
                {
                    return s;
                }
            })
            .Select(s => s.ToLowerInvariant())
            .ToArray();

        /// <summary>
        /// Shared rotation position, read and advanced only through the synchronized methods below.
        /// </summary>
        private static long _motionIndex;

        public ThemeClip()
        {
        }

        /// <summary>
        /// Synchronized static methods lock on the type, so concurrent callers get distinct
        /// positions. Returns entries 0, 1 and so on, wrapping after the last; with no shader files
        /// present the list is empty and the modulo throws DivideByZeroException.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string GetMotionInternal() => MotionsInternal[_motionIndex++ % MotionsInternal.Length];

        /// <summary>
        /// Restarts the rotation at the first shader.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void ResetMotionCounter() => _motionIndex = 0;
    }

    #endregion

    #region ThemeInfo

    /// <summary>
    /// Holds one theme's transition settings and, statically, round-robin lists of transition files
    /// for the avs, image and glsl modes.
    /// </summary>
    class ThemeInfo
    {
        /// <summary>
        /// Built from the .avs files in the avs transition folder and turned into lowercase
        /// base-relative paths the same way as the motion list. The list is then sorted with the
        /// default string comparer, so the rotation order does not depend on enumeration order. A
        /// missing folder makes Directory.EnumerateFiles throw during the type's static
        /// initialization.
        /// </summary>
        private static readonly string[] TransitionsAvsInternal = Directory.EnumerateFiles(Global.TransAvsDir, "*.avs")
            .Select(s =>
            {
                try
                {
                    var relativeRoot = AppDomain.CurrentDomain.BaseDirectory;
                    var dir = new Uri(relativeRoot);
                    var file = new Uri(Path.GetFullPath(s));
                    var relativeFile = dir.MakeRelativeUri(file).OriginalString.Replace("/", "\\");
                    return @"\" + HttpUtility.UrlDecode(relativeFile);
                }
                catch
                {
                    return s;
                }
            })
            .Select(s => s.ToLowerInvariant())
            .OrderBy(s => s)
            .ToArray();

        /// <summary>
        /// Each mode has its own counter, so rotating one mode never skips entries in another.
        /// </summary>
        private static long _transitionAvsIndex;

        /// <summary>
        /// Same as the avs list, for .jpeg files in the image transition folder.
        /// </summary>
        private static readonly string[] TransitionsImageInternal = Directory.EnumerateFiles(Global.TransImageDir, "*.jpeg")
            .Select(s =>
            {
                try
                {
                    var relativeRoot = AppDomain.CurrentDomain.BaseDirectory;
                    var dir = new Uri(relativeRoot);
                    var file = new Uri(Path.GetFullPath(s));
                    var relativeFile = dir.MakeRelativeUri(file).OriginalString.Replace("/", "\\");
                    return @"\" + HttpUtility.UrlDecode(relativeFile);
                }
                catch
                {
                    return s;
                }
            })
            .Select(s => s.ToLowerInvariant())
            .OrderBy(s => s)
            .ToArray();

        private static long _transitionImageIndex;

        /// <summary>
        /// Same again, for .frag shaders in the glsl transition folder.
        /// </summary>
        private static readonly string[] TransitionsGlslInternal = Directory.EnumerateFiles(Global.TransGlslDir, "*.frag")
            .Select(s =>
            {
                try
                {
                    var relativeRoot = AppDomain.CurrentDomain.BaseDirectory;
                    var dir = new Uri(relativeRoot);
                    var file = new Uri(Path.GetFullPath(s));
                    var relativeFile = dir.MakeRelativeUri(file).OriginalString.Replace("/", "\\");
                    return @"\" + HttpUtility.UrlDecode(relativeFile);
                }
                catch
                {
                    return s;
                }
            })
            .Select(s => s.ToLowerInvariant())
            .OrderBy(s => s)
            .ToArray();

        private static long _transitionGlslIndex;

        /// <summary>
        /// A non-blank preferred name is returned unchanged and advances no counter. Otherwise the
        /// mode, compared case-insensitively, picks a list and its next entry is returned: with
        /// three avs files, successive calls give entries 0, 1, 2, 0. An unknown or null mode, or
        /// an empty list, returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string GetTransitionInternal(string mode, string namePrefer = null)
        {
            if (!string.IsNullOrWhiteSpace(namePrefer))
            {
                return namePrefer;
            }
            switch (mode?.ToLowerInvariant())
            {
                case "avs":
                    if (TransitionsAvsInternal.Length > 0)
                    {
                        return TransitionsAvsInternal[_transitionAvsIndex++ % TransitionsAvsInternal.Length];
                    }
                    break;
                case "image":
                    if (TransitionsImageInternal.Length > 0)
                    {
                        return TransitionsImageInternal[_transitionImageIndex++ % TransitionsImageInternal.Length];
                    }
                    break;
                case "glsl":
                    if (TransitionsGlslInternal.Length > 0)
                    {
                        return TransitionsGlslInternal[_transitionGlslIndex++ % TransitionsGlslInternal.Length];
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Sets all three mode counters back to their first entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void ResetTransitionCounter()
        {
            _transitionGlslIndex = _transitionImageIndex = _transitionAvsIndex = 0;
        }

        #region Properties

        /// <summary>
        /// Mode name matched by GetTransitionInternal: avs, image or glsl.
        /// </summary>
        public string TransitionMode { get; set; }

        /// <summary>
        /// Optional fixed transition file; when set, it overrides rotation.
        /// </summary>
        public string TransitionName { get; set; }

        /// <summary>
        /// Transition length, copied as float into each clip's transition duration.
        /// </summary>
        public double Transition { get; set; }

        #endregion
    }

    #endregion

    #region Global

    /// <summary>
    /// Holds folder paths under the application base directory and the common application data
    /// folder, plus the LINQ helper Main uses for music layout.
    /// </summary>
    internal static class Global
    {
        public static readonly string TransDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"avs\trans");
        public static readonly string TransAvsDir = Path.Combine(TransDir, "avs");
        public static readonly string TransImageDir = Path.Combine(TransDir, "image");
        public static readonly string TransGlslDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Data\Trans\Shader");
        public static readonly string MotionGlslDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Data\Motion\Shader");
        public static readonly string FilterGlslDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Data\Filter\Shader");

        /// <summary>
        /// Subfolder placed under the machine-wide application data folder.
        /// </summary>
        private static readonly string SubDir = Path.Combine("Zenvitor", "LanreRex");
        public static readonly string ProgramDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SubDir);

        /// <summary>
        /// 从当前IEnumerable遍历，根据函数func对TAccumulate, TSource累加，当累加完bool为false时跳出遍历
        /// </summary>
        public static IEnumerable<TSource> TakeWhileAggregate<TSource, TAccumulate>(
            this IEnumerable<TSource> source,
            TAccumulate seed,
            Func<TAccumulate, TSource, TAccumulate> func,
            Func<TAccumulate, bool> predicate)
        {
            // This is an iterator, so the null check runs only when enumeration starts, not at the
            // call.
            if (source == null)
            {
                throw new ArgumentNullException($"{nameof(source)}");
            }
            var accumulator = seed;
            // Each item is folded into the running value before the test, so the item that makes
            // the predicate false is not yielded and nothing after it is read; this is what lets
            // Main's endless repeated music sequence finish.
            foreach (var item in source)
            {
                accumulator = func(accumulator, item);
                if (predicate(accumulator))
                {
                    yield return item;
                }
                else
                {
                    yield break;
                }
            }
        }
    }

    #endregion

    ///<Summary>
    /// 任务线对象，存储剪辑需要的数据。<br/>
    /// The goal timeline using plot video.<br/>
    /// All prop index begin with 0.
    ///</Summary>
    public class TimeLine
    {
        ///<Summary>Multi-video prop.</Summary>
        public SubVideoContext[] SubVideoTrack { get; set; }

        ///<Summary>Video prop.</Summary>
        public VideoContext[] VideoTrack { get; set; }

        ///<Summary>Text prop.</Summary>
        public TextContext[] TextTrack { get; set; }

        ///<Summary>Filter prop.</Summary>
        public FilterContext[] FilterTrack { get; set; }

        ///<Summary>Audio prop.</Summary>
        public AudioContext[] AudioTrack { get; set; }

        ///<Summary>Background color prop, default is black.</Summary>
        public uint BackColor { get; set; }
    }

    #region ProgressInfo

    ///<Summary>Progress information</Summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProgressInfo
    {
        ///<Summary>Remaining time</Summary>
        public int RemainingTime { get; set; }

        ///<Summary>Progress percent</Summary>
        public int Progress { get; set; }

        /// <summary>
        /// Signature of handlers that receive progress copied from the native callback.
        /// </summary>
        public delegate void ProgressCallback(ProgressInfo info);
        /// <summary>
        /// Static, so subscribers stay attached across every render until they are removed.
        /// </summary>
        public static event ProgressCallback Changed;

        /// <summary>
        /// Raises Changed synchronously; does nothing when no handler is attached.
        /// </summary>
        public static void OnChanged(ProgressInfo info)
        {
            Changed?.Invoke(info);
        }
    }

    #endregion

    #region TimelineBuilder

    /// <summary>
    /// Wraps the native media library: string arguments go as UTF-8 byte arrays, tracks go as
    /// arrays with their lengths, and progress comes back through a registered callback.
    /// </summary>
    internal class TimelineBuilder
    {
        #region Fake header

        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Init(bool debugmode);

        [DllImport("MediaLib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Initialize(string company, string product, bool mode);

        /// <summary>
        /// Takes the command as raw bytes; it is called through the string overload below.
        /// </summary>
        [DllImport("MediaLib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FFMpegCommand(byte[] command);

        #endregion

        #region Setting information

        ///<Summary>Set timeline output attribute.</Summary>
        ///<Return>If the method failed, this return IntPtr.Zero.</Return>
        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TimelineSetting(int frameRate, int frameWidth, int frameHeight, int sampleRate, int channels, uint backColor);

        /// <summary>
        /// Each track setter receives the array as a pointer plus its element count; LoadTimeLine
        /// always passes a non-null array.
        /// </summary>
        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetVideoTrack([MarshalAs(UnmanagedType.LPArray)] VideoContext[] videos, int length);

        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetAudioTrack([MarshalAs(UnmanagedType.LPArray)] AudioContext[] audios, int length);

        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetFilterTrack([MarshalAs(UnmanagedType.LPArray)] FilterContext[] filters, int length);

        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetTextTrack([MarshalAs(UnmanagedType.LPArray)] TextContext[] filters, int length);

        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetSubVideoTrack([MarshalAs(UnmanagedType.LPArray)] SubVideoContext[] filters, int length);

        ///<Summary>Set rander progress callback.</Summary>
        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetProgressCallback(CSCallback callback);

        ///<Summary>Get media information.</Summary>
        ///<Return>If the method failed, this return IntPtr.Zero.</Return>
        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AnalyzeMedia(byte[] path);

        /// <summary>
        /// Raw form of SetField; a null managed value arrives here as a null byte array.
        /// </summary>
        [DllImport("MediaLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetField(string field, byte[] value);

        #endregion

        #region Extension method

        /// <summary>
        /// Native progress callback signature; it receives a pointer to a struct laid out like
        /// ProgressInfo.
        /// </summary>
        private delegate int CSCallback(IntPtr frameptr);

        /// <summary>
        /// Keeps the delegate referenced for the process lifetime, so the garbage collector cannot
        /// free it while native code holds its function pointer.
        /// </summary>
        private static readonly CSCallback _progressCallback;

        /// <summary>
        /// Locks on the type, the same lock AnalyzeMedia uses, so native commands and media
        /// analysis never overlap within the process.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static IntPtr FFMpegCommand(string command)
        {
            Console.WriteLine($"FFMpegCommand: {command}");
            return FFMpegCommand(Encoding.UTF8.GetBytes(Convert.ToString(command, CultureInfo.InvariantCulture)));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static IntPtr AnalyzeMedia(string path)
        {
            Console.WriteLine($"AnalyzeMedia: {path}");
            return AnalyzeMedia(Encoding.UTF8.GetBytes(Convert.ToString(path, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// A null value sends a null array. Any other value is formatted with the invariant
        /// culture, so 1 becomes "1" and the double 0.5 becomes "0.5" whatever the locale.
        /// </summary>
        public static void SetField<T>(string field, T value)
        {
            Console.WriteLine($"SetField: {field}: {value}");
            SetField(field, value == null ? null : Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty));
        }

        /// <summary>
        /// Routes object values through the generic overload; Main's string and int calls bind
        /// directly to the generic one.
        /// </summary>
        public static void SetField(string field, object value)
        {
            Console.WriteLine($"SetField: {field}: {value}");
            SetField<object>(field, value);
        }

        /// <summary>
        /// Returns -1 when analysis fails; otherwise copies the native struct and returns its
        /// duration field, which Main treats as microseconds.
        /// </summary>
        public static long GetMediaDuration(string path)
        {
            var pPath = AnalyzeMedia(path);
            if (pPath == IntPtr.Zero)
            {
                return -1;
            }
            var mediaInfo = (MediaInfomation)Marshal.PtrToStructure(pPath, typeof(MediaInfomation));
            return mediaInfo.duration;
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// Runs once, before any TimelineBuilder member is first used, so the library is
        /// initialized and the progress callback registered before any track or command call.
        /// </summary>
        static TimelineBuilder()
        {
            Initialize("Zenvitor", "Selsalor Render", false);
            _progressCallback = ProgressCallback;
            SetProgressCallback(_progressCallback);
        }

        #endregion

        #region 回调函数

        /// <summary>
        /// Copies the native struct into a managed ProgressInfo and re-raises it through
        /// ProgressInfo.Changed; the return value is always 0.
        /// </summary>
        private static int ProgressCallback(IntPtr frameptr)
        {
            var infomation = (ProgressInfo)Marshal.PtrToStructure(frameptr, typeof(ProgressInfo));
            ProgressInfo.OnChanged(infomation);
            return 0;
        }

        #endregion

        #region 工具函数

        /// <summary>
        /// Prints the timeline as indented JSON with default and null members left out, and writes
        /// it to a fixed file; any failure is swallowed, so logging cannot stop the load.
        /// </summary>
        private static void Log(TimeLine timeline)
        {
            try
            {
                if (timeline != null)
                {
                    var json = JsonConvert.SerializeObject(timeline, Formatting.Indented, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore });
                    Console.WriteLine($"{json}");
                    File.WriteAllText(@"C:\aaaaa\json.json", json);
                }
            }
            catch { }
        }

        ///<Summary>Load timeline to C++.</Summary>
        public static void LoadTimeLine(TimeLine timeline)
        {
            // Missing tracks are sent as empty arrays, so all five setters run on every load, in
            // the order video, audio, sub-video, filter, text.
            Log(timeline);
            var videoTrack = timeline.VideoTrack ?? new VideoContext[0];
            SetVideoTrack(videoTrack, videoTrack.Length);
            var audioTrack = timeline.AudioTrack ?? new AudioContext[0];
            SetAudioTrack(audioTrack, audioTrack.Length);
            var subVideoTrack = timeline.SubVideoTrack ?? new SubVideoContext[0];
            SetSubVideoTrack(subVideoTrack, subVideoTrack.Length);
            var filterTrack = timeline.FilterTrack ?? new FilterContext[0];
            SetFilterTrack(filterTrack, filterTrack.Length);
            var textTrack = timeline.TextTrack ?? new TextContext[0];
            SetTextTrack(textTrack, textTrack.Length);
        }

        /// <summary>
        /// Deserializes timeline JSON and loads it through the overload above.
        /// </summary>
        public static void LoadTimeLine(string json)
        {
            var timeLine = JsonConvert.DeserializeObject<TimeLine>(json);
            LoadTimeLine(timeLine);
        }

        #endregion
    }

    #endregion
}
