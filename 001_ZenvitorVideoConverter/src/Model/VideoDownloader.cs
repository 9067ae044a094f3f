/*
 * Tracks one video download, either passive (from a VideoDownloadInformation) or active (from a
 * URL plus a quality), and exposes its state as bindable properties that raise change
 * notifications. Both public constructors chain to the private one, which sets defaults and wires
 * a 250 ms timer. The timer handler, under the SyncRoot lock of _speedParameters, derives
 * PassedTime, Progress, Size and Speed from the counters _allGetSize, _allExistSize and
 * _totalSize. Speed is recomputed only when a countdown reaches zero, as a rate over the window
 * since the last snapshot. The finalizer calls Dispose(false).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Mvvm.Observable;
using Zenvitor.Net.Video;
using static Zenvitor.VideoConverter.Model.LibDownload;

namespace Zenvitor.VideoConverter.Model {
    internal partial class VideoDownloader: BindableBase, IDisposable, IEquatable<VideoDownloader> {
        public const string ElementName = "Download";
        private const int DefaultUrlExpires = 600;

        /// <summary>
        /// ConcurrentDictionary lets log entries be added from several threads without an outer
        /// lock.
        /// </summary>
        public readonly ConcurrentDictionary<DateTimeOffset, string> DownloadLogs =
            new ConcurrentDictionary<DateTimeOffset, string>();
        private readonly object _lockGetVideoActive = new object();
        /// <summary>
        /// Tasks queued on this scheduler run at most three at a time.
        /// </summary>
        private readonly LimitedConcurrencyLevelTaskScheduler _taskScheduler = new LimitedConcurrencyLevelTaskScheduler(3);

        /// <summary>
        /// 视频描述类型
        /// </summary>
        public readonly enumVideoQuality Quality;

        /// <summary>
        /// 初始时间
        /// </summary>
        private readonly DateTimeOffset _initialTime;

        /// <summary>
        /// 已下载大小
        /// </summary>
        private long _allGetSize;

        /// <summary>
        /// 已存在大小
        /// </summary>
        private long _allExistSize;

        /// <summary>
        /// Read with Interlocked.Read by the timer and copied into Size for as long as Size is not
        /// positive.
        /// </summary>
        private long _totalSize;

        private CancellationTokenSource _cts;

        /// <summary>
        /// 下载文件名
        /// </summary>
        private string _fileName;

        /// <summary>
        /// 获取视频信息的最近时间
        /// </summary>
        private DateTimeOffset _lastGetVideoActiveTime = DateTimeOffset.MinValue;

        /// <summary>
        /// 是否已经初始化
        /// </summary>
        private bool _lazyInitialized;

        /// <summary>
        /// 过去的时间
        /// </summary>
        private TimeSpan _passedTime;

        /// <summary>
        /// 临时使用
        /// </summary>
        private TimeSpan _passedTimeOld;

        /// <summary>
        /// 进度
        /// </summary>
        private double _progress;

        /// <summary>
        /// 剩余的时间
        /// </summary>
        private TimeSpan _remainingTime;

        /// <summary>
        /// 大小
        /// </summary>
        private long _size;

        /// <summary>
        /// 下载来源
        /// </summary>
        private string _source;

        /// <summary>
        /// 是否使用自定义保存路径替换文件名
        /// </summary>
        private bool _specifyPath;

        /// <summary>
        /// 下载速度
        /// </summary>
        private long _speed;

        /// <summary>
        /// 下载状态
        /// </summary>
        private DownloadStatus _status;

        /// <summary>
        /// 保存路径处理任务
        /// </summary>
        private Task _taskAfterDownload;

        /// <summary>
        /// 开始时间
        /// </summary>
        private DateTimeOffset _timeStart;

        /// <summary>
        /// 已获取到的视频
        /// </summary>
        private SpideredVideoInfo _videoActive;

        /// <summary>
        /// 网络下载的信息
        /// </summary>
        private readonly string _urlActive;

        /// <summary>
        /// 本地下载的信息
        /// </summary>
        private readonly VideoDownloadInformation _videoPassive;

        /// <summary>
        /// 视频清晰度
        /// </summary>
        private SpideredVideoQualityInfo _videoQualityInfo;

        private readonly IList<string> _filesOfM3U8;

        /// <summary>
        /// 计速计时器
        /// </summary>
        private readonly System.Timers.Timer _timerSpeed;

        /// <summary>
        /// 用于计算下载速度
        /// </summary>
        private SpeedParameters _speedParameters = new SpeedParameters(4, null);

        /// <summary>
        /// 被动下载
        /// </summary>
        public VideoDownloader(VideoDownloadInformation video): this() {
            // Rejecting null here keeps the timer's passive branch and the Url and RealUrl getters
            // from dereferencing a null _videoPassive.
            if(video == null) {
                throw new ArgumentNullException("video");
            }
            _videoPassive = video;
            // FileName is still the timestamp default here, because this() has already run and
            // nothing has renamed the file yet.
            AddToLogs(string.Format("Constructor: {0} @ {1} -> {2}",
                                    _videoPassive.VideoType, _videoPassive.Url, FileName));
        }

        /// <summary>
        /// 主动下载
        /// </summary>
        /// <param name="url"></param>
        /// <param name="quality"></param>
        public VideoDownloader(string url, enumVideoQuality quality = enumVideoQuality.Quality_HD): this() {
            // An empty URL is rejected too, with the same ArgumentNullException, so the timer's
            // active branch only runs for a non-empty _urlActive.
            if(string.IsNullOrEmpty(url)) {
                throw new ArgumentNullException("url");
            }
            _urlActive = url;
            Quality = quality;
            AddToLogs(string.Format("Constructor: {0} @ {1} -> {2}", Quality,
                                    _urlActive, FileName));
        }

        /// <summary>
        /// Shared setup for both modes. Size, Speed and PassedTime start at their MinValue, which
        /// the rest of the code treats as "not known yet".
        /// </summary>
        private VideoDownloader() {
            _timerSpeed = new System.Timers.Timer(250);
            // System.Timers.Timer raises Elapsed on thread-pool threads and handlers can overlap,
            // so the body runs under the SyncRoot lock and updates the shared snapshot one tick at
            // a time.
            _timerSpeed.Elapsed += (sender, args) => {
                lock(_speedParameters.SyncRoot) {
                    // Elapsed time is the time carried over in _passedTimeOld plus the time since
                    // _timeStart.
                    PassedTime = _passedTimeOld + (DateTimeOffset.Now - _timeStart);
                    if(_videoPassive != null) {
                        // Passive mode: speed is recomputed only when the countdown has run out,
                        // and Progress is read here rather than set.
                        if(_speedParameters.SequenceNumber <= 0) {
                            if(Size > 0 && PassedTime > TimeSpan.Zero) {
                                if(_videoPassive.VideoType == ProtocolType.Rtsp) {
                                    // RTSP uses the whole-run average: Size 5,000,000 after 10,000
                                    // ms gives 5,000,000 * 1000 / 10000 = 500,000 per second.
                                    Speed = Convert.ToInt64(Size * 1000 / PassedTime.TotalMilliseconds);
                                }
                                else if(double.IsNaN(Progress) || double.IsInfinity(Progress)) {
                                    // With no usable progress value, fall back to the same
                                    // whole-run average.
                                    Speed = Convert.ToInt64(Size * 1000 / PassedTime.TotalMilliseconds);
                                }
                                else if(_speedParameters.Milliseconds.ApproxEquals(PassedTime.TotalMilliseconds)) {
                                    // If the last snapshot was taken at about the current elapsed
                                    // time, the window would be near zero, so the rate is taken
                                    // over the whole run from the clamped total progress.
                                    Speed = Convert.ToInt64(Progress.EnsureRange(0, 1 - 0) * Size * 1000 /
                                                            PassedTime.TotalMilliseconds);
                                }
                                else {
                                    // Windowed rate: progress 0.40 to 0.42 on Size 100,000,000
                                    // over 1000 ms gives 0.02 * 100,000,000 * 1000 / 1000 =
                                    // 2,000,000 per second. The clamp keeps a backwards progress
                                    // step from giving a negative speed.
                                    Speed = Convert.ToInt64(((Progress - _speedParameters.Progress).EnsureRange(
                                        0, 1 - 0)
                                                             * Size * 1000) / (PassedTime.TotalMilliseconds - _speedParameters.Milliseconds));
                                }
                            }
                            else {
                                // Size or elapsed time unknown, so speed goes back to the
                                // "unknown" marker.
                                Speed = long.MinValue;
                            }
                        }
                    }
                        // 主动下载
                    else if(!string.IsNullOrEmpty(_urlActive)) {
                        // Active mode needs a known total size before it can compute progress.
                        if(Size > 0) {
                            if(Status == DownloadStatus.Merging) {
                                // Merging is shown just short of completion. The timer never sets
                                // Progress to 1.
                                Progress = 0.999;
                            }
                            else {
                                // Atomic 64-bit read, because the byte counter is updated outside
                                // this lock.
                                long a = Interlocked.Read(ref _allGetSize);
                                if(Status == DownloadStatus.Downloading) {
                                    // Bytes already on disk count toward progress: 30 fetched plus
                                    // 20 existing of 100 gives 0.5. The cap of 0.999 leaves 1.0
                                    // unset by the timer.
                                    Progress = Math.Min(((double)(a + _allExistSize) / Size), 0.999);
                                }
                                if(_speedParameters.SequenceNumber <= 0) {
                                    if(_speedParameters.Milliseconds.ApproxEquals(PassedTime.TotalMilliseconds)) {
                                        // Speed counts only newly fetched bytes (_allGetSize), not
                                        // the existing ones. This line handles the near-zero
                                        // window in the same way as the passive branch.
                                        Speed = Convert.ToInt64(a * 1000 / PassedTime.TotalMilliseconds);
                                    }
                                    else {
                                        // Bytes fetched since the last speed snapshot, clamped to
                                        // be non-negative, divided by the milliseconds since that
                                        // snapshot.
                                        Speed = Convert.ToInt64((((a - _speedParameters.GetSize)
                                                                  .EnsureRange(0, long.MaxValue)) * 1000) /
                                                                (PassedTime.TotalMilliseconds -
                                                                 _speedParameters.Milliseconds));
                                    }
                                    // Byte snapshot for the next window. It is kept apart from the
                                    // progress snapshot below.
                                    _speedParameters.GetSize = a;
                                }
                            }
                        }
                        else {
                            // Keeps copying the total once it has been set. Progress starts on the
                            // tick after it turns positive.
                            Size = Interlocked.Read(ref _totalSize);
                            if(_speedParameters.SequenceNumber <= 0) {
                                Speed = long.MinValue;
                            }
                        }
                    }
                    else {
                        if(_speedParameters.SequenceNumber <= 0) {
                            Speed = long.MinValue;
                        }
                    }

                    // Opens a new window: the countdown goes back to Frequency, and elapsed time
                    // and progress are stored as the window's start.
                    if(_speedParameters.SequenceNumber <= 0) {
                        _speedParameters.SequenceNumber = _speedParameters.Frequency;
                        _speedParameters.Milliseconds = PassedTime.TotalMilliseconds;
                        _speedParameters.Progress = Progress;
                    }
                    // Ticks down on every call. With a Frequency of 4, speed changes once every
                    // fourth 250 ms tick, so about once a second.
                    _speedParameters.SequenceNumber = checked(_speedParameters.SequenceNumber - 1);
                }
            };
            // Start of the timing that the elapsed-time sum on each tick uses.
            _timeStart = DateTimeOffset.Now;
            _lazyInitialized = false;
            _specifyPath = false;
            _initialTime = DateTimeOffset.Now;
            _filesOfM3U8 = new List<string>();
            Status = DownloadStatus.None;
            // The invariant culture and a format built only from digits, '-' and '_' give a
            // default name that does not depend on the locale.
            FileName = _initialTime.ToString("yyyy-MM-dd__HH-mm-ss__fffffff", CultureInfo.InvariantCulture);
            // MinValue marks the size as unknown. The active timer branch checks Size > 0 before
            // using it.
            Size = long.MinValue;
            Speed = long.MinValue;
            PassedTime = TimeSpan.MinValue;
        }

        /// <summary>
        /// 真实URL地址（有可能会变更）
        /// </summary>
        public string RealUrl
        {
            // Active downloads have no separate resolved address, so RealUrl is the same as Url.
            get { return _videoPassive == null ? Url : _videoPassive.RealUrl; }
        }

        /// <summary>
        /// 源URL
        /// </summary>
        public string Url
        {
            // Returns an empty string rather than null when no active URL is set.
            get { return _videoPassive == null ? _urlActive ?? string.Empty : _videoPassive.Url; }
        }

        /// <summary>
        /// 异常
        /// </summary>
        public AggregateException Exception { get; private set; }

        /// <summary>
        /// 最终保存文件名
        /// </summary>
        public string OutFile { get; set; }

        /// <summary>
        /// 临时保存路径
        /// </summary>
        public string TempPath { get; set; }

        /// <summary>
        /// 下载文件名
        /// </summary>
        public string SuggestFileName { get; set; }

        public string OriginalUrl { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            private set
            {
                _fileName = value;
                // Every assignment raises a notification, even when the value has not changed. The
                // same holds for the other bindable setters below.
                OnPropertyChanged(() => FileName);
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        public DownloadStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged(() => Status);
            }
        }

        /// <summary>
        /// 大小
        /// </summary>
        public long Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged(() => Size);
            }
        }

        /// <summary>
        /// 下载进度
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged(() => Progress);
            }
        }

        /// <summary>
        /// 下载速度
        /// </summary>
        public long Speed
        {
            get { return _speed; }
            set
            {
                _speed = value;
                OnPropertyChanged(() => Speed);
            }
        }

        /// <summary>
        /// 下载来源
        /// </summary>
        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                OnPropertyChanged(() => Source);
            }
        }

        /// <summary>
        /// 剩余时间
        /// </summary>
        public TimeSpan RemainingTime
        {
            get { return _remainingTime; }
            set
            {
                _remainingTime = value;
                OnPropertyChanged(() => RemainingTime);
            }
        }

        /// <summary>
        /// 经过时间
        /// </summary>
        public TimeSpan PassedTime
        {
            get { return _passedTime; }
            set
            {
                _passedTime = value;
                OnPropertyChanged(() => PassedTime);
            }
        }

        /// <summary>
        /// The finalizer runs Dispose(false), the path for when Dispose was never called.
        /// </summary>
        ~VideoDownloader() {
            Dispose(false);
        }
    }
}
