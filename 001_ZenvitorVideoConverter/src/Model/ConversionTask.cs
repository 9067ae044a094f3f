using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Mvvm.Observable;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Media.FFMpeg;
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Controls.WControl.Model;
using Zenvitor.VideoConverter.Model.Controller;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.VideoConverter.Model
{
    /// <summary>
    /// Life of a conversion task, in this order: Validating, then Invalid, or Ready (the file is
    /// probed and can be played) and Valid (validation finished); a conversion goes Waiting,
    /// Converting and ends ConvertSuccessful or ConvertFailed, or Valid again when it is stopped.
    /// </summary>
    internal enum TaskState
    {
        Validating,
        Invalid,
        Ready,
        Valid,
        Waiting,
        Converting,
        ConvertSuspend,
        ConvertSuccessful,
        ConvertFailed
    }

    /// <summary>
    /// One file of the convert list: its probed source, the edit settings (through the Edit*
    /// controllers, which all work on ConvertTask), the output preset and the conversion, which
    /// runs ffmpeg through MediaLib. Conversions run one after another in the order they are
    /// started; each one signals ConversionParameter.ConvertEvent when it ends.
    /// </summary>
    internal partial class ConversionTask : BindableBase
    {
        /// <summary>
        /// Runs the conversions one at a time, first started first.
        /// </summary>
        private static readonly TaskScheduler ConvertScheduler = new LimitedConcurrencyLevelTaskScheduler(1);

        private readonly List<string> _externalAudios = new List<string>();
        private TaskState _state;
        private int _progress;
        private bool? _converting;
        private volatile bool _stopped;
        private volatile bool _running;
        private Profile _outProfile;
        private string _watermarkPath;

        public ConversionTask(string path)
        {
            FilePath = path;
            // The controllers fetch the task on every access, so it must exist before them.
            ConvertTask = new ConvertTask();
            ConvertTask.Source.Path = path;
            ConvertTask.Source.VideoID = -1;
            EditTrimController = new EditTrimController(() => ConvertTask);
            EditAdjustController = new EditAdjustController(() => ConvertTask);
            EditEffectController = new EditEffectController(() => ConvertTask);
            EditWatermarkController = new EditWatermarkController(() => ConvertTask);
            EditSubtitleController = new EditSubtitleController(() => ConvertTask);
            // The preview shows the adjusted picture, but the whole source while the crop frame is dragged on it.
            EditAdjustController.PropertyChanged += (sender, args) => ConvertTask.picture_filter = EditAdjustController.IsEditingCrop ? null : string.Join(",", PictureFilters());
        }

        #region Properties

        public string FilePath { get; private set; }

        public ConvertTask ConvertTask { get; private set; }

        public TaskState State
        {
            get { return _state; }
            private set { SetProperty(ref _state, value); }
        }

        /// <summary>
        /// Progress of the running conversion, 0 to 100.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            private set { SetProperty(ref _progress, value); }
        }

        public TimeSpan Duration
        {
            get { return TimeSpan.FromTicks(ConvertTask.Source.duration * 10); }
        }

        /// <summary>
        /// The source duration in microseconds, as the player takes it.
        /// </summary>
        public double InternalDuration
        {
            get { return ConvertTask.Source.duration; }
        }

        public long FileSize { get; private set; }

        /// <summary>
        /// A frame of the source, taken while validating; null for sound only.
        /// </summary>
        public Image Thumbnail { get; private set; }

        /// <summary>
        /// An AviSynth script for a source the engine can't open directly. This engine opens every
        /// source itself, so none is made.
        /// </summary>
        public string AvsPath { get; private set; }

        public SelectableList<ClipRange> Trims
        {
            get { return EditTrimController.ClipRanges; }
        }

        public bool MergeMode { get; set; }

        /// <summary>
        /// 1 high, 0 standard, -1 the preset's own bit rate (FormPreset).
        /// </summary>
        public int Quality { get; set; }

        /// <summary>
        /// The output format; the task converts to its own copy of the first preset. The same
        /// preset again keeps that copy and its size.
        /// </summary>
        public Profile OutProfile
        {
            get { return _outProfile; }
            set
            {
                _outProfile = value;
                var preset = value?.Presets?.FirstOrDefault();
                if (preset == null || preset != EditController.OutputPreset)
                {
                    EditController.OutputPreset = preset.DeepClone();
                }
                OnPropertyChanged();
                OutputChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Bit rates in kbps that take the place of the preset's.
        /// </summary>
        public int? CustomVideoBitRate { get; set; }

        public int? CustomAudioBitRate { get; set; }

        /// <summary>
        /// The folder the output is written to.
        /// </summary>
        public string DestDirectory { get; set; }

        /// <summary>
        /// true queues the conversion; false or null cancels it (null: the task was removed).
        /// </summary>
        public bool? Converting
        {
            get { return _converting; }
            set
            {
                _converting = value;
                OnPropertyChanged();
                if (value == true)
                {
                    StartConverting();
                }
                else if (_running)
                {
                    MediaLib.SetConvertState(2);
                }
            }
        }

        /// <summary>
        /// Set by Stop: a queued conversion is skipped and the running one is cancelled.
        /// </summary>
        public bool Stopped
        {
            get { return _stopped; }
            set
            {
                _stopped = value;
                if (value && _running)
                {
                    MediaLib.SetConvertState(2);
                }
            }
        }

        /// <summary>
        /// The controller the output preset and size are edited through: the adjust controller,
        /// whose crop and aspect decide the size.
        /// </summary>
        public EditController EditController
        {
            get { return EditAdjustController; }
        }

        public EditTrimController EditTrimController { get; private set; }

        public EditAdjustController EditAdjustController { get; private set; }

        public EditEffectController EditEffectController { get; private set; }

        public EditWatermarkController EditWatermarkController { get; private set; }

        public EditSubtitleController EditSubtitleController { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// The output profile changed.
        /// </summary>
        public event EventHandler OutputChanged;

        /// <summary>
        /// A conversion ended; Data is true when it succeeded.
        /// </summary>
        public event EventHandler<DataEventArgs<bool>> ConvertEnd;

        #endregion

        #region Validate

        /// <summary>
        /// Probes the file on a worker thread: streams, duration, size and a thumbnail. progress
        /// gets the file name when it starts; done gets the task when it ends (State Valid, or
        /// Invalid for a missing or unsupported file), or null data when the file is already in
        /// the convert list, which leaves the task Invalid.
        /// </summary>
        public void Validate(EventHandler<DataEventArgs<string>> progress, EventHandler<DataEventArgs<ConversionTask>> done)
        {
            State = TaskState.Validating;
            var tasks = ConversionParameter.Instance.ConversionTasks;
            bool duplicate = tasks.Contains(this) && tasks.TakeWhile(task => task != this).Any(task => string.Equals(task.FilePath, FilePath, StringComparison.OrdinalIgnoreCase));
            Task.Factory.StartNew(() =>
            {
                if (duplicate)
                {
                    State = TaskState.Invalid;
                    done?.Invoke(this, new DataEventArgs<ConversionTask>(null));
                    return;
                }
                progress?.Invoke(this, new DataEventArgs<string>(Path.GetFileName(FilePath)));
                try
                {
                    Probe();
                }
                catch (Exception ex)
                {
                    Log.E("Validate " + FilePath, ex);
                    State = TaskState.Invalid;
                }
                done?.Invoke(this, new DataEventArgs<ConversionTask>(this));
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        private void Probe()
        {
            if (!File.Exists(FilePath))
            {
                Log.E("Validate: file not found " + FilePath);
                State = TaskState.Invalid;
                return;
            }
            FileSize = new FileInfo(FilePath).Length;

            long duration;
            List<Stream_Info> streams = MediaLib.GetStreamInfo(FilePath, out duration);
            Stream_Info? video = streams.Where(info => info.codec_type == AVMediaType.AVMEDIA_TYPE_VIDEO).Select(info => (Stream_Info?)info).FirstOrDefault();
            if (duration <= 0 || (video == null && !streams.Any(info => info.codec_type == AVMediaType.AVMEDIA_TYPE_AUDIO)))
            {
                Log.E("Validate: no media in " + FilePath);
                State = TaskState.Invalid;
                return;
            }

            var source = ConvertTask.Source;
            source.duration = duration;
            source.VideoID = video?.index ?? -1;
            ConvertTask.in_framerate = video?.FrameRate ?? 0;
            ConvertTask.PlayAsAudio = video == null;
            EditSubtitleController.SubtitleStreamInfos.AddRange(streams.Where(info => info.codec_type == AVMediaType.AVMEDIA_TYPE_SUBTITLE)
                .Select(info => new StreamInfo { IsExternal = false, Path = FilePath, Index = info.index, Info = info }));
            State = TaskState.Ready;

            if (video != null)
            {
                // The frame is taken a second in (or half way into a shorter file); its size is
                // the picture size.
                string jpg = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
                try
                {
                    MediaLib.CaptureImage(FilePath, (float)Math.Min(1.0, duration / 2e6), jpg);
                    if (File.Exists(jpg))
                    {
                        using (var stream = new MemoryStream(File.ReadAllBytes(jpg)))
                        using (var image = Image.FromStream(stream))
                        {
                            Thumbnail = new Bitmap(image);
                        }
                        source.Width = Thumbnail.Width;
                        source.Height = Thumbnail.Height;
                        source.aspect_ratio = Thumbnail.Width / (double)Thumbnail.Height;
                    }
                }
                finally
                {
                    try
                    {
                        File.Delete(jpg);
                    }
                    catch
                    {
                    }
                }
            }

            State = TaskState.Valid;
        }

        #endregion

        #region File lock, edit transactions

        /// <summary>
        /// Keeps the source open for reading, so it is neither changed nor deleted while listed.
        /// </summary>
        public void LockFile()
        {
            try
            {
                FilePath.AcquireFileLock();
            }
            catch (Exception ex)
            {
                Log.W("LockFile " + FilePath, ex);
            }
        }

        public void UnLockFile()
        {
            FilePath.ReleaseFileLock();
        }

        public void TransactionBegin()
        {
            EditTrimController.TransactionBegin();
            EditAdjustController.TransactionBegin();
            EditEffectController.TransactionBegin();
            EditWatermarkController.TransactionBegin();
            EditSubtitleController.TransactionBegin();
        }

        public void TransactionCommit()
        {
            EditTrimController.TransactionCommit();
            EditAdjustController.TransactionCommit();
            EditEffectController.TransactionCommit();
            EditWatermarkController.TransactionCommit();
            EditSubtitleController.TransactionCommit();
        }

        public void TransactionCancel()
        {
            EditTrimController.TransactionCancel();
            EditAdjustController.TransactionCancel();
            EditEffectController.TransactionCancel();
            EditWatermarkController.TransactionCancel();
            EditSubtitleController.TransactionCancel();
        }

        /// <summary>
        /// The track that takes the place of the source's sound (e.g. the audio part of a
        /// download).
        /// </summary>
        public void InsertTopExternalAudio(string audio)
        {
            _externalAudios.Insert(0, audio);
        }

        #endregion

        #region Convert

        /// <summary>
        /// Readies the task for a new batch: clears the last result, gives a preset that keeps the
        /// source size the adjusted picture size (a merge gives the first task's size to the
        /// others) and draws the watermarks into one picture of the output frame size.
        /// </summary>
        public void PrepareData()
        {
            Stopped = false;
            Progress = 0;
            ConvertTask.out_file = null;
            if (EditController.OutputPreset != null)
            {
                EditController.OutputPreset = EditController.OutputPreset;
            }
            if (_watermarkPath != null)
            {
                try
                {
                    File.Delete(_watermarkPath);
                }
                catch
                {
                }
                _watermarkPath = null;
            }

            var watermarks = EditWatermarkController.Watermarks.Where(watermark => watermark.Enabled && !watermark.Rectangle.IsEmpty).ToArray();
            Size size = OutputFrameSize();
            if (watermarks.Length > 0 && ConvertTask.OutputPreset?.Video != null && ConvertTask.Source.VideoID >= 0 && !size.IsEmpty)
            {
                using (var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.Clear(Color.Transparent);
                        foreach (var watermark in watermarks)
                        {
                            var rect = new RectangleF(watermark.Rectangle.X * size.Width, watermark.Rectangle.Y * size.Height,
                                watermark.Rectangle.Width * size.Width, watermark.Rectangle.Height * size.Height);
                            if (watermark.Type == WatermarkType.Image)
                            {
                                var image = watermark.Image;
                                if (image != null)
                                {
                                    g.DrawImage(image, Rectangle.Round(rect), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, watermark.ImageAttributes);
                                }
                            }
                            else if (!string.IsNullOrEmpty(watermark.Text) && watermark.TextFont != null)
                            {
                                // The whole text is scaled into its rectangle, as the mask shows it; one
                                // scale for both sides (libgdiplus lays text out at the larger of two).
                                SizeF textSize = g.MeasureString(watermark.Text, watermark.TextFont);
                                if (textSize.Width > 0 && textSize.Height > 0)
                                {
                                    var state = g.Save();
                                    var scale = Math.Min(rect.Width / textSize.Width, rect.Height / textSize.Height);
                                    g.TranslateTransform(rect.X, rect.Y);
                                    g.ScaleTransform(scale, scale);
                                    using (var brush = new SolidBrush(Color.FromArgb(Convert.ToInt32(255 * (1 - watermark.Transparency / 100f)).EnsureRange(0, 255), watermark.TextColor)))
                                    {
                                        g.DrawString(watermark.Text, watermark.TextFont, brush, PointF.Empty);
                                    }
                                    g.Restore(state);
                                }
                            }
                        }
                    }
                    _watermarkPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                    bitmap.Save(_watermarkPath, ImageFormat.Png);
                }
            }
        }

        private void StartConverting()
        {
            if (State == TaskState.Validating || State == TaskState.Invalid)
            {
                EndConverting(false);
                return;
            }
            State = TaskState.Waiting;
            Progress = 0;
            Task.Factory.StartNew(ConvertThread, CancellationToken.None, TaskCreationOptions.None, ConvertScheduler);
        }

        private void ConvertThread()
        {
            bool succeeded = false;
            try
            {
                lock (MediaLib.FFMpegLock)
                {
                    if (Converting == true && !Stopped)
                    {
                        State = TaskState.Converting;
                        if (!string.IsNullOrEmpty(DestDirectory))
                        {
                            Directory.CreateDirectory(DestDirectory);
                        }
                        ConvertTask.out_file = PathExt.GetValidPath(DestDirectory, Path.GetFileNameWithoutExtension(FilePath), ConvertTask.OutputPreset.Extension);
                        ProgressInfo.ProgressCallback callback = info => Progress = info.Progress.EnsureRange(0, 100);
                        ProgressInfo.Changed += callback;
                        _running = true;
                        try
                        {
                            MediaLib.FFMpegReset();
                            int ret = MediaLib.FFMpegCommand(string.Join("|", "ffmpeg", GetCmdargv(), ConvertTask.out_file, "-y"));
                            succeeded = ret == 0 && !Stopped && Converting == true;
                            if (ret != 0)
                            {
                                Log.E(string.Format("Convert {0}: ffmpeg returned {1}", FilePath, ret));
                            }
                        }
                        finally
                        {
                            _running = false;
                            ProgressInfo.Changed -= callback;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.E("Convert " + FilePath, ex);
            }

            // Nothing half written is left behind.
            if (!succeeded && ConvertTask.out_file != null)
            {
                try
                {
                    File.Delete(ConvertTask.out_file);
                }
                catch
                {
                }
            }
            State = succeeded ? TaskState.ConvertSuccessful : Stopped || Converting != true ? TaskState.Valid : TaskState.ConvertFailed;
            EndConverting(succeeded);
        }

        private void EndConverting(bool succeeded)
        {
            _converting = false;
            OnPropertyChanged(nameof(Converting));
            ConvertEnd?.Invoke(this, new DataEventArgs<bool>(succeeded));
            // Only a task of the convert list counts for the list's batch.
            var parameter = ConversionParameter.Instance;
            if (parameter.ConversionTasks.Contains(this))
            {
                parameter.ConvertEvent?.Signal();
            }
        }

        #endregion

        #region ffmpeg arguments

        /// <summary>
        /// The ffmpeg arguments of the conversion, '|'-joined, without the output file: the input
        /// (trimmed), the picture (crop, rotate, flip, size, effects, speed, watermarks,
        /// subtitles), the sound (delay, volume, speed or an external track) and the preset's
        /// codecs, frame rate, bit rates, sample rate and channels.
        /// </summary>
        public string GetCmdargv()
        {
            string slideshow = null;
            GetSlideshowCmdargv(ref slideshow);
            if (slideshow != null)
            {
                return slideshow;
            }

            var source = ConvertTask.Source;
            var preset = ConvertTask.OutputPreset;
            var args = new List<string>();

            // Kept spans in seconds; one span is cut at the input, several are selected.
            var spans = EditTrimController.IsPlaybackOnlyTrim
                ? new ClipTime[0]
                : (source.ClipTimes ?? new List<ClipTime>()).Where(clip => clip.stop_time > clip.start_time).OrderBy(clip => clip.start_time).ToArray();
            if (spans.Length == 1)
            {
                args.AddRange(new[] { "-ss", Seconds(spans[0].start_time), "-to", Seconds(spans[0].stop_time) });
            }
            args.AddRange(new[] { "-i", FilePath });
            _externalAudios.ForEach(audio => args.AddRange(new[] { "-i", audio }));
            if (_externalAudios.Count > 0)
            {
                args.AddRange(new[] { "-map", "0:v:0?", "-map", "1:a:0" });
            }
            string select = spans.Length > 1
                ? string.Join("+", spans.Select(clip => string.Format("gte(t,{0})*lt(t,{1})", Seconds(clip.start_time), Seconds(clip.stop_time))))
                : null;

            if (preset?.Video == null || source.VideoID < 0)
            {
                args.Add("-vn");
            }
            else
            {
                var video = preset.Video;
                var filters = new List<string>();
                if (select != null)
                {
                    filters.Add(FilterEscape("select=" + select));
                    filters.Add("setpts=N/FRAME_RATE/TB");
                }
                filters.AddRange(PictureFilters());
                Size size = OutputFrameSize();
                if (!size.IsEmpty && size != InputSizeAfterCrop())
                {
                    filters.Add(string.Format(CultureInfo.InvariantCulture, "scale={0}:{1},setsar=1", size.Width, size.Height));
                }
                else if (size.IsEmpty && !video.IsUseOriginal && (video.Width > 0 || video.Height > 0))
                {
                    // The source size is unknown: ffmpeg keeps the shape for an unset side.
                    filters.Add(string.Format(CultureInfo.InvariantCulture, "scale={0}:{1},setsar=1",
                        video.IsNotSetWidth || video.Width <= 0 ? -2 : video.Width, video.IsNotSetHeight || video.Height <= 0 ? -2 : video.Height));
                }
                if (source.contrast != 1 || source.brightness != 0 || source.saturation != 1)
                {
                    filters.Add(string.Format(CultureInfo.InvariantCulture, "eq=contrast={0}:brightness={1}:saturation={2}", source.contrast, source.brightness, source.saturation));
                }
                if (source.pts_rate > 0 && source.pts_rate != 1)
                {
                    filters.Add(string.Format(CultureInfo.InvariantCulture, "setpts=PTS/{0}", source.pts_rate));
                }
                string subtitles = SubtitlesFilter();
                if (subtitles != null)
                {
                    // The filter reads the subtitles from the start of the file: a cut input is
                    // put back at its time for it.
                    if (spans.Length == 1)
                    {
                        filters.Add(string.Format(CultureInfo.InvariantCulture, "setpts=PTS+{0}/TB", Seconds(spans[0].start_time)));
                    }
                    filters.Add(subtitles);
                    if (spans.Length == 1)
                    {
                        filters.Add("setpts=PTS-STARTPTS");
                    }
                }

                string chain = filters.Count == 0 ? null : string.Join(",", filters);
                if (_watermarkPath != null && File.Exists(_watermarkPath))
                {
                    chain = string.Format("{0}[base];{1}[wm];[base][wm]overlay=0:0", chain ?? "null", FilterEscape("movie=" + FilterOptionEscape(_watermarkPath)));
                }
                if (chain != null)
                {
                    args.AddRange(new[] { "-vf", chain });
                }

                string codec = CodecName(video.Codec, "Video");
                args.AddRange(new[] { "-c:v", codec });
                if (codec == "libx264")
                {
                    args.AddRange(new[] { "-pix_fmt", "yuv420p" });
                }
                int? bitRate = CustomVideoBitRate ?? (Quality < 0 ? Number(video.BitRate) : null);
                if (bitRate > 0)
                {
                    args.AddRange(new[] { "-b:v", bitRate + "k" });
                }
                else if (Quality >= 0)
                {
                    switch (codec)
                    {
                        case "libx264":
                            args.AddRange(new[] { "-crf", Quality > 0 ? "18" : "23" });
                            break;
                        case "libvpx":
                            args.AddRange(new[] { "-crf", Quality > 0 ? "8" : "16", "-b:v", Quality > 0 ? "4000k" : "2000k" });
                            break;
                        case "gif":
                            break;
                        default:
                            args.AddRange(new[] { "-q:v", Quality > 0 ? "2" : "5" });
                            break;
                    }
                }
                double frameRate;
                if (double.TryParse(video.FrameRate, NumberStyles.Float, CultureInfo.InvariantCulture, out frameRate) && frameRate > 0)
                {
                    args.AddRange(new[] { "-r", video.FrameRate });
                }
            }

            if (preset?.Audio == null)
            {
                args.Add("-an");
            }
            else
            {
                var audio = preset.Audio;
                var filters = new List<string>();
                if (select != null && _externalAudios.Count == 0)
                {
                    filters.Add(FilterEscape("aselect=" + select));
                    filters.Add("asetpts=N/SR/TB");
                }
                long adelay = EditAdjustController.Adelay;
                if (adelay > 0)
                {
                    filters.Add(string.Format(CultureInfo.InvariantCulture, "adelay=delays={0}:all=1", adelay / 1000));
                }
                else if (adelay < 0)
                {
                    filters.Add(string.Format(CultureInfo.InvariantCulture, "atrim=start={0},asetpts=PTS-STARTPTS", Seconds(-adelay)));
                }
                if (source.volume != 100)
                {
                    filters.Add(string.Format(CultureInfo.InvariantCulture, "volume={0}", source.volume / 100.0));
                }
                if (source.pts_rate > 0 && source.pts_rate != 1)
                {
                    // atempo takes 0.5 to 100 a step.
                    double speed = source.pts_rate;
                    for (; speed < 0.5; speed /= 0.5)
                    {
                        filters.Add("atempo=0.5");
                    }
                    filters.Add(string.Format(CultureInfo.InvariantCulture, "atempo={0}", speed));
                }
                if (filters.Count > 0)
                {
                    args.AddRange(new[] { "-af", string.Join(",", filters) });
                }

                string codec = CodecName(audio.Codec, "Audio");
                args.AddRange(new[] { "-c:a", codec });
                int? bitRate = CustomAudioBitRate ?? Number(audio.BitRate);
                if (bitRate > 0 && !codec.StartsWith("pcm_", StringComparison.Ordinal))
                {
                    args.AddRange(new[] { "-b:a", bitRate + "k" });
                }
                if (Number(audio.SampleRate) > 0)
                {
                    args.AddRange(new[] { "-ar", audio.SampleRate });
                }
                int channels = Channels(audio.Channels);
                if (channels > 0)
                {
                    args.AddRange(new[] { "-ac", channels.ToString(CultureInfo.InvariantCulture) });
                }
            }

            // Subtitles are burnt in, other streams are not carried over.
            args.AddRange(new[] { "-sn", "-dn" });
            var settings = Program.AppSettings;
            if (settings != null && settings.ConvertUseProcessorsEnabled)
            {
                args.AddRange(new[] { "-threads", Math.Max(1, (int)Math.Round(Environment.ProcessorCount * settings.ConvertUseProcessors)).ToString(CultureInfo.InvariantCulture) });
            }
            return string.Join("|", args);
        }

        /// <summary>
        /// What the preview opens: the file, with the crop, rotation and flips as its picture
        /// filter when there are any.
        /// </summary>
        public string GetPlayCmdargv()
        {
            string slideshow = null;
            GetSlideshowPlayCmdargv(ref slideshow);
            if (slideshow != null)
            {
                return slideshow;
            }

            var filters = PictureFilters().ToArray();
            return filters.Length == 0 ? FilePath : string.Join("|", "-i", FilePath, "-vf", string.Join(",", filters));
        }

        /// <summary>
        /// The slideshow part of the task (ConversionTask.MV.cs) gives its own arguments here;
        /// null leaves the file conversion.
        /// </summary>
        partial void GetSlideshowCmdargv(ref string cmdargv);

        partial void GetSlideshowPlayCmdargv(ref string cmdargv);

        /// <summary>
        /// Crop, then rotation and flips.
        /// </summary>
        private IEnumerable<string> PictureFilters()
        {
            var adjust = EditAdjustController;
            Rectangle crop = adjust.CropRect;
            if (!crop.IsEmpty)
            {
                yield return string.Format(CultureInfo.InvariantCulture, "crop={0}:{1}:{2}:{3}", crop.Width - crop.Width % 2, crop.Height - crop.Height % 2, crop.X, crop.Y);
            }
            switch (adjust.Rotation)
            {
                case 1:
                    yield return "transpose=1";
                    break;
                case 2:
                    yield return "hflip,vflip";
                    break;
                case 3:
                    yield return "transpose=2";
                    break;
            }
            if (adjust.IsFlipHorizontal)
            {
                yield return "hflip";
            }
            if (adjust.IsFlipVertical)
            {
                yield return "vflip";
            }
        }

        /// <summary>
        /// The picture size once cropped and rotated, before any scaling.
        /// </summary>
        private Size InputSizeAfterCrop()
        {
            var adjust = EditAdjustController;
            Size size = adjust.CropRect.IsEmpty ? adjust.InputSize : new Size(adjust.CropRect.Width - adjust.CropRect.Width % 2, adjust.CropRect.Height - adjust.CropRect.Height % 2);
            return adjust.Rotation % 2 == 1 ? new Size(size.Height, size.Width) : size;
        }

        /// <summary>
        /// The output frame: the adjusted picture, or the preset's size, an unset side following
        /// the picture's shape. Empty while the source size is unknown.
        /// </summary>
        private Size OutputFrameSize()
        {
            var video = ConvertTask.OutputPreset?.Video;
            Size adjusted = EditAdjustController.AdjustedSize;
            if (video == null || adjusted.IsEmpty || video.IsUseOriginal || (video.Width <= 0 && video.Height <= 0))
            {
                return adjusted;
            }
            if (video.IsNotSetWidth || video.Width <= 0)
            {
                return new Size(Even(video.Height * adjusted.Width / (double)adjusted.Height), video.Height);
            }
            if (video.IsNotSetHeight || video.Height <= 0)
            {
                return new Size(video.Width, Even(video.Width * adjusted.Height / (double)adjusted.Width));
            }
            return new Size(video.Width, video.Height);
        }

        /// <summary>
        /// The subtitles filter for the chosen stream: an embedded one by its place among the
        /// file's subtitle streams, or an external file with its character set; with the style.
        /// </summary>
        private string SubtitlesFilter()
        {
            var info = EditSubtitleController.CurrentSubtitleStreamInfo;
            if (info == null || (info.IsExternal && !File.Exists(info.Path)))
            {
                return null;
            }
            var options = new List<string> { "filename=" + FilterOptionEscape(info.IsExternal ? info.Path : FilePath) };
            var style = EditSubtitleController.AssStyle;
            if (info.IsExternal)
            {
                string charset = style.CodePage.ToCodePageName();
                if (charset == null)
                {
                    try
                    {
                        charset = Encoding.GetEncoding(style.CodePage).WebName;
                    }
                    catch
                    {
                    }
                }
                if (charset != null)
                {
                    options.Add("charenc=" + FilterOptionEscape(charset));
                }
            }
            else
            {
                options.Add("si=" + EditSubtitleController.SubtitleStreamInfos.Count(stream => !stream.IsExternal && stream.Index < info.Index).ToString(CultureInfo.InvariantCulture));
            }
            var fields = typeof(FontParam).GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(property => property.GetValue(style, null) != null)
                .Select(property => string.Format(CultureInfo.InvariantCulture, "{0}={1}", property.Name, property.GetValue(style, null)))
                .ToArray();
            if (fields.Length > 0)
            {
                options.Add("force_style=" + FilterOptionEscape(string.Join(",", fields)));
            }
            return FilterEscape("subtitles=" + string.Join(":", options));
        }

        /// <summary>
        /// The encoder of a profile codec name (profile document), or the name itself.
        /// </summary>
        private static string CodecName(string name, string type)
        {
            var codec = XmlProfiles.Instance.Codecs?.FirstOrDefault(info => string.Equals(info.Name, name, StringComparison.OrdinalIgnoreCase) && string.Equals(info.Type, type, StringComparison.OrdinalIgnoreCase));
            return string.IsNullOrEmpty(codec?.Value) ? name : codec.Value.Trim();
        }

        /// <summary>
        /// Channel count of a layout name: the profile document's channels, then "5.1" style
        /// names (5 + 1), quad and downmix (stereo); 0 when unknown ("original").
        /// </summary>
        private static int Channels(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            var channel = XmlProfiles.Instance.Channels?.FirstOrDefault(info => string.Equals(info.Name, name, StringComparison.OrdinalIgnoreCase));
            int count;
            if (channel != null && int.TryParse(channel.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out count))
            {
                return count;
            }
            switch (name.ToLowerInvariant())
            {
                case "mono":
                    return 1;
                case "stereo":
                case "downmix":
                    return 2;
                case "quad":
                    return 4;
            }
            var parts = name.Split('(')[0].Split('.');
            int main, lfe;
            return parts.Length == 2 && int.TryParse(parts[0], out main) && int.TryParse(parts[1], out lfe) ? main + lfe : 0;
        }

        private static int? Number(string value)
        {
            int number;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : (int?)null;
        }

        private static int Even(double value)
        {
            int number = Convert.ToInt32(value);
            return Math.Max(2, number - number % 2);
        }

        /// <summary>
        /// Microseconds as seconds for ffmpeg.
        /// </summary>
        private static string Seconds(long microseconds)
        {
            return (microseconds / 1e6).ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Escapes an option value inside a filter (the first level of ffmpeg's escaping).
        /// </summary>
        private static string FilterOptionEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace(":", "\\:");
        }

        /// <summary>
        /// Escapes a whole filter description inside a filter graph (the second level).
        /// </summary>
        private static string FilterEscape(string value)
        {
            var builder = new StringBuilder();
            foreach (char c in value)
            {
                if ("\\'[],;".IndexOf(c) >= 0)
                {
                    builder.Append('\\');
                }
                builder.Append(c);
            }
            return builder.ToString();
        }

        #endregion
    }
}
