/*
 * Prepares a fontconfig setup (fonts.conf plus a font cache) for the FFMpeg component, and runs
 * the slow font scan as at most one background run at a time. CheckAsync returns true at once when
 * an existing non-empty cache is found; otherwise it calls Initialize, which rewrites fonts.conf,
 * starts CommonClass.InitFonts on a below-normal-priority task and queues the caller's callback.
 * Two ManualResetEventSlim flags are the shared state: InitializingEvent marks a run in flight,
 * and InitializedEvent is set only by the CommonClass.InitFish handler. When the task ends, a
 * continuation drains every queued callback, passing whether InitializedEvent was set.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Media.FFMpeg;
using Zenvitor.VideoConverter.Properties;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.VideoConverter.Component
{
    /// <summary>
    /// FFMpeg 显示字体工具类
    /// </summary>
    internal static class UtilFFMpegFont
    {
        /// <summary>
        /// 正在初始化通知
        /// </summary>
        private static readonly ManualResetEventSlim InitializingEvent;

        /// <summary>
        /// 初始化完成通知
        /// </summary>
        private static readonly ManualResetEventSlim InitializedEvent;

        /// <summary>
        /// 初始化完成回调
        /// </summary>
        public static readonly ConcurrentQueue<Action<bool>> InitializeEndList;

        /// <summary>
        /// 其他类初始化
        /// </summary>
        static UtilFFMpegFont()
        {
            InitializeEndList = new ConcurrentQueue<Action<bool>>();
            InitializingEvent = new ManualResetEventSlim();
            InitializedEvent = new ManualResetEventSlim();
            // This handler is the only shown code that sets InitializedEvent, so Initialized
            // reflects what CommonClass reports, not the local task's completion.
            CommonClass.InitFish += CommonClassOnInitFinish;
        }

        /// <summary>
        /// 正在初始化
        /// </summary>
        public static bool Initializing
        {
            get { return InitializingEvent.IsSet; }
        }

        /// <summary>
        /// 初始化完成
        /// </summary>
        public static bool Initialized
        {
            get { return InitializedEvent.IsSet; }
        }

        /// <summary>
        /// 检验字体配置
        /// </summary>
        /// <param name="initializeBegin">初始化开始事件</param>
        /// <param name="initializeEnd">初始化结束事件</param>
        public static bool CheckAsync(Action initializeBegin = null, Action<bool> initializeEnd = null)
        {
            // Fast path: it needs test.srt in the working directory, fonts.conf under the startup
            // folder, and a cache directory holding files that total more than zero bytes; any
            // miss falls through to Initialize.
            if (File.Exists("test.srt"))
            {
                var fontConf = Path.Combine(Application.StartupPath + "\\etc\\fonts\\fonts.conf");
                if (File.Exists(fontConf))
                {
                    var dir = CommonClass.GetFontCachePath(fontConf);
                    var info = new DirectoryInfo(dir);
                    if (info.Exists)
                    {
                        var files = info.GetFiles();
                        if (files.Any())
                        {
                            if (files.Sum(file => file.Length) > 0L) return true;
                        }
                    }
                }
            }
            Initialize(initializeBegin, initializeEnd);
            // Waits at most 100 ms, so a fresh run normally returns false and the caller must rely
            // on initializeEnd for the final result.
            return InitializedEvent.Wait(TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// 初始化显示字体
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Initialize(Action initializeBegin = null, Action<bool> initializeEnd = null)
        {
            // Enqueued even when null or when a run is already in progress, so a caller joining a
            // running initialization is called back by that run's continuation; null entries are
            // skipped when draining.
            InitializeEndList.Enqueue(initializeEnd);
            if (initializeBegin != null) initializeBegin();
            // The Synchronized lock plus this check lets only one background run start until the
            // task resets InitializingEvent.
            if (!Initializing)
            {
                InitializingEvent.Set();
                // Cleared so waiters and callbacks report the outcome of this run rather than an
                // earlier one.
                InitializedEvent.Reset();

                var content = Properties.Resources.FontConfig;
                // Lookbehind and lookahead replace only the text between each tag pair and keep
                // the tags; lazy .*? with Singleline handles each pair separately, even across
                // line breaks.
                content = Regex.Replace(content, "(?<=<dir>).*?(?=</dir>)", Environment.GetFolderPath(Environment.SpecialFolder.Fonts), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                content = Regex.Replace(content, "(?<=<cachedir>).*?(?=</cachedir>)", 
                    Path.Combine(Global.FFmpegFontsDataDir, "LOCAL_APPDATA_FONTCONFIG_CACHE"), 
                    RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                // Write failures, including a failed permission demand, are swallowed, and the
                // font scan still starts with whatever fonts.conf is on disk.
                try
                {
                    var dest = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "etc\\fonts\\fonts.conf");
                    new FileIOPermission(FileIOPermissionAccess.AllAccess, dest).Demand();
                    File.WriteAllText(dest, content);
                }
                catch
                {
                    // ignored
                }

                // TaskScheduler.FromCurrentSynchronizationContext is evaluated here on the calling
                // thread and throws if that thread has no synchronization context; callbacks then
                // run on that context.
                Task.Factory.StartNew(() =>
                {
                    CommonClass.InitFonts();
                    // Cleared after InitFonts returns so a later Initialize call can start a new
                    // run.
                    InitializingEvent.Reset();
                    Singleton<FormWorkerFFMpegFont>.Release();
                }, CancellationToken.None, TaskCreationOptions.None, PriorityScheduler.BelowNormal)
                .ContinueWith(task =>
                {
                    Action<bool> endAction;
                    while (InitializeEndList.TryDequeue(out endAction))
                    {
                        if (endAction != null) endAction(InitializedEvent.IsSet);
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// 初始化结束
        /// </summary>
        /// <param name="data">参数</param>
        /// <param name="eventArgs">事件参数</param>
        private static void CommonClassOnInitFinish(Progress_EventData data, EventArgs eventArgs)
        {
            // Other task states are ignored, leaving Initialized false.
            if (data.taskstate == Taskstate.TASK_FINISH)
            {
                InitializedEvent.Set();
            }
        }
    }
}
