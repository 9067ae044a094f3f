/*
 * Holds the single shared set of conversion settings (output profile, merge mode, quality, output
 * folder) and pushes them onto every queued ConversionTask. Each settings change raises
 * PropertyChanged, and the object's own handler reacts to that event by copying the settings onto
 * the tasks. The first task gets the chosen profile. In merge mode, later tasks get a derived
 * preset that copies the first task's output size. StartConvert, StopAll and the shared wait
 * events control the batch once it is queued.
 */
namespace Zenvitor.VideoConverter.Model
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Zenvitor.CommUtilities;
    using Zenvitor.Infrastructure.Extension;
    using Zenvitor.Infrastructure.Mvvm;
    using Zenvitor.Infrastructure.Mvvm.Observable;
    using Zenvitor.Media.FFMpeg.Resources;
    using Zenvitor.VideoConverter.Component;

    internal class ConversionParameter : BindableBase, IDisposable
    {
        private static ConversionParameter _instance;

        /// <summary>
        /// Kept behind synchronized accessors so threads that swap or read the countdown events
        /// lock on this instance.
        /// </summary>
        private CountdownEvent _initializeEvent;
        private CountdownEvent _convertEvent;
        public readonly ManualResetEventSlim StopConvertingEvent = new ManualResetEventSlim();
        private bool _mergeMode;
        private string _outputDirectory;
        private Profile _curProfile;

        private ConversionParameter()
        {
            // A language switch re-raises ConversionTasks, which makes InnerOnPropertyChanged
            // reapply the profiles to every task.
            Lang.CurrentLanguageChanged +=
                (sender, args) => OnPropertyChanged(() => ConversionTasks);
            // This is hooked before any setter runs, so the later CurProfile assignment already
            // reaches InnerOnPropertyChanged.
            PropertyChanged += InnerOnPropertyChanged;
            Quality = 0;
            OutputDirectory = Program.AppSettings.ConvertOutputDir;
            // The list must exist before CurProfile is set below, because that setter's
            // notification iterates ConversionTasks.
            ConversionTasks = new ObservableBindingList<ConversionTask>();
            ConversionTasks.CollectionChanged += (sender, args) =>
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Only the first of the added items is wired to the size listener and
                        // seeded with Quality and the current profile.
                        var firstTask = args.NewItems.OfType<ConversionTask>().FirstOrDefault();
                        if (firstTask != null)
                        {
                            firstTask.EditController.PropertyChanged += (o, eventArgs) =>
                            {
                                if (eventArgs.PropertyName == "OutputSize")
                                {
                                    // 修复问题-调节大小后WMV参数界面提示改变
                                    OnPropertyChanged(() => ConversionTasks);
                                }
                            };
                            firstTask.Quality = Quality;
                            firstTask.OutProfile = CurProfile;
                        }
                        break;
                }
                // This fires for every kind of change, so adding, removing or clearing tasks
                // re-runs the profile and merge-mode assignment.
                OnPropertyChanged(() => ConversionTasks);
            };
            // Falls back to a built-in MP4 profile when the XML profiles are null or empty.
            CurProfile = XmlProfiles.Instance.Profiles?.FirstOrDefault() ?? new Profile
            {
                // 设置默认的参数模板
                Name = "MP4",
                Extension = "mp4",
                Presets = new[]
                {
                    new ProfilePreset
                    {
                        Name = "Same as source",
                        Extension = "mp4",
                        Video = new ProfileVideo
                        {
                            Codec = "H.264",
                            IsUseOriginal = true
                        },
                        Audio = new ProfileAudio
                        {
                            Codec = "AAC"
                        }
                    }
                }
            };
        }

        public static ConversionParameter Instance
        {
            // A synchronized static getter locks on the type, so concurrent first calls still
            // create only one instance.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _instance ?? (_instance = new ConversionParameter()); }
        }

        public CountdownEvent InitializeEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _initializeEvent; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _initializeEvent = value; }
        }

        public CountdownEvent ConvertEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _convertEvent; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _convertEvent = value; }
        }

        public bool MergeMode
        {
            get { return _mergeMode; }
            set { SetProperty(ref _mergeMode, value, "MergeMode"); }
        }

        public string OutputDirectory
        {
            get { return _outputDirectory; }
            // Raises the notification on every assignment, even when the value is unchanged.
            set
            {
                _outputDirectory = value;
                OnPropertyChanged(() => OutputDirectory);
            }
        }

        public Profile CurProfile
        {
            get { return _curProfile; }
            set
            {
                _curProfile = value;
                OnPropertyChanged(() => CurProfile);
                OnPropertyChanged(() => CurProfileString);
            }
        }

        /// <summary>
        /// Quality raises no notification. Tasks only pick it up when they are added or when
        /// CurProfile changes.
        /// </summary>
        public int Quality { get; set; }

        public string CurProfileString
        {
            get
            {
                // Builds the one-line summary of the first preset, indented by seven spaces.
                if (CurProfile == null)
                {
                    return string.Empty;
                }
                if (CurProfile.Presets == null || CurProfile.Presets.Length == 0)
                {
                    // A profile without presets shows only its name.
                    return $"       {CurProfile.Name}";
                }
                var preset = CurProfile.Presets[0];
                var audio = preset.Audio;
                var video = preset.Video;
                // A bitrate that is empty or "-1" is dropped, so the audio part becomes the codec,
                // then the channel text.
                var audioString = audio == null
                    ? string.Empty
                    : $"{audio.Codec}, {(string.IsNullOrEmpty(audio.BitRate) || string.Equals(audio.BitRate, "-1", StringComparison.OrdinalIgnoreCase) ? string.Empty : $"{audio.BitRate}Kbps, ")}{new DisplayString(audio.Channels)}";
                // For example, if the video is not the original, has width 1280 and height 720,
                // and IsOnlySetOne is false, the output reads "MP4 - name (H.264, 1280x720; " plus
                // the audio. If IsOnlySetOne is true and the height is not set, it reads "H.264,
                // 1280" instead. A localized key takes priority over the preset name.
                return
                    $"       {CurProfile.Name} - {(string.IsNullOrEmpty(preset.Key) ? preset.Name : Lang.Get(preset.Key))} ({(video == null ? audioString : (video.IsUseOriginal ? $"{video.Codec}{(string.IsNullOrEmpty(audioString) ? string.Empty : "; ")}{audioString}" : $"{video.Codec}, {(video.IsNotSetWidth ? "" : video.Width.ToString())}{(video.IsOnlySetOne ? string.Empty : "x")}{(video.IsNotSetHeight ? "" : video.Height.ToString())}{(string.IsNullOrEmpty(audioString) ? string.Empty : "; ")}{audioString}"))})";
            }
        }

        public ObservableBindingList<ConversionTask> ConversionTasks { get; }

        protected virtual void InnerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // The first switch resets per-task overrides before the second switch hands out
            // profiles.
            switch (args.PropertyName)
            {
                case "MergeMode":
                case "ConversionTasks":
                    ConversionTasks.ForEach(task => task.MergeMode = MergeMode);
                    break;

                // A new profile discards any custom bitrates and reapplies the shared quality on
                // every task.
                case "CurProfile":
                    ConversionTasks.ForEach(task =>
                    {
                        task.CustomVideoBitRate = null;
                        task.CustomAudioBitRate = null;
                        task.Quality = Quality;
                    });
                    break;
            }
            switch (args.PropertyName)
            {
                case "MergeMode":
                case "CurProfile":
                case "ConversionTasks":
                    //Only set the first one file.
                    ConversionTasks.Take(1).ForEach(task => task.OutProfile = CurProfile);
                    // For example, with three tasks in merge mode, task 1 keeps CurProfile, and
                    // tasks 2 and 3 both get one "Merged_preset" profile.
                    if (ConversionTasks.Count > 1)
                    {
                        var profile = CurProfile;
                        if (MergeMode && profile.Presets.FirstOrDefault()?.Video != null)
                        {
                            // The clone is taken from the first task's edited output preset. A new
                            // one is built on each notification, and it gets a new Guid.
                            var preset = ConversionTasks.First().EditController.OutputPreset.DeepClone();
                            preset.Guid = Guid.NewGuid();
                            // Switching off the original-size flags locks every later part to the
                            // first task's explicit width and height.
                            preset.Video.IsUseOriginal = false;
                            preset.Video.IsNotSetWidth = false;
                            preset.Video.IsNotSetHeight = false;
                            // And one frame rate: the parts are joined by stream copy, which keeps each part's own timing.
                            if (string.IsNullOrEmpty(preset.Video.FrameRate)) preset.Video.FrameRate = ConversionTasks.First().ConvertTask.in_framerate.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            profile = new Profile
                            {
                                Name = "Merged_preset",
                                Extension = preset.Extension,
                                Presets = new[]
                                {
                                    preset
                                }
                            };
                        }
                        // Without merge mode, or with an audio-only preset, every task shares
                        // CurProfile.
                        ConversionTasks.Skip(1).ForEach(task => task.OutProfile = profile);
                    }
                    break;
            }
        }

        public void StartConvert(string tempDir, bool stop, bool merge)
        {
            // Stopping only clears the Converting flag on each task and leaves their data as it
            // is.
            if (stop)
            {
                ConversionTasks.ForEach(task => task.Converting = false);
                return;
            }
            // Every task is prepared and pointed at tempDir before any task is flagged as
            // converting.
            ConversionTasks.ForEach(task =>
            {
                task.PrepareData();
                task.DestDirectory = tempDir;
            });
            ConversionTasks.ForEach(task => task.Converting = true);
        }

        public void StopAll()
        {
            // Signals the shared event first, then marks each task as stopped.
            StopConvertingEvent.Set();
            ConversionTasks.ForEach(task => task.Stopped = true);
        }

        protected override void DumpChangedProperty(string propertyName)
        {
            // Skipped because ConversionTasks is raised on every collection change and every
            // language switch.
            if (propertyName == "ConversionTasks")
            {
                return;
            }
            base.DumpChangedProperty(propertyName);
        }

        #region IDisposable Support

        ~ConversionParameter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Disposal has already run here, so the finalizer is suppressed and will not repeat
            // it.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The event is disposed whether this is reached from Dispose or from the finalizer.
            if (StopConvertingEvent != null)
            {
                StopConvertingEvent.Dispose();
            }
        }

        #endregion IDisposable Support
    }
}
