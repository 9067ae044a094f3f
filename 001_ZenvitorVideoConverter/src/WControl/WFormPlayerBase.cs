/*
 * Hosts a video preview on a Windows form by driving the native MediaLib player. Every such form
 * is kept in a static registry, so a shared 20 ms timer can pump playback and starting one preview
 * can stop the others. Setting Play to true the first time builds a ConversionTask through
 * CreateConversionTask, then runs PlayThreadMethod on the thread pool. That thread opens the
 * media, wires the native callbacks and blocks until Play is set to null; a continuation then
 * closes the media and raises PlayerCloseEvent. PlayEvent serialises these play threads and
 * NotPlayingEvent releases the blocked one, while native callbacks feed position, length and
 * volume back into the track bars, whose changes seek or set volume in turn.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Media.FFMpeg;
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.VideoEditor.Helper;
using Zenvitor.VideoConverter.Controls;
using Zenvitor.VideoConverter.Controls.Component.gTrackBar;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.VideoConverter.WControl
{
    internal class WFormPlayerBase : WFormBase, IFormPlayerBase
    {
        private bool _mute;
        private bool? _play;
        /// <summary>
        /// Set on FormClosing: true when the form was playing and closing paused it, false
        /// otherwise.
        /// </summary>
        protected volatile bool InnerStopped;

        /// <summary>
        /// 临时存储当前view播放器
        /// </summary>
        private static readonly ConcurrentDictionary<WFormPlayerBase, object> PlayerForms;
        /// <summary>
        /// Shared by all player forms; its Elapsed handler runs on a thread-pool thread every 20
        /// ms.
        /// </summary>
        private static readonly System.Timers.Timer RenderTimer;


        // ReSharper disable once InconsistentNaming
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private CSCallback _statechangedCallback;
        // ReSharper disable once InconsistentNaming
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private CSCallback _openCallback;
        // ReSharper disable once InconsistentNaming
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private CSCallback _renderingCallback;
        /// <summary>
        /// Static, so one loop setting is shared by all player forms, matching the single global
        /// field it writes.
        /// </summary>
        private static bool _loopPlay;
        private PlayerMask _playerMask;

        static WFormPlayerBase()
        {
            PlayerForms = new ConcurrentDictionary<WFormPlayerBase, object>();
            RenderTimer = new System.Timers.Timer(20) { Enabled = true };
            RenderTimer.Elapsed += (p, p2) =>
            {
                // Each tick posts MediaLib.Play to the UI thread of every form that has an open
                // player; BeginInvoke queues the call so the timer thread never waits, and any
                // exception from the call is swallowed.
                PlayerForms.Keys.Where(p1 => p1.PlayID != IntPtr.Zero).ForEach(form =>
                {
                    form.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            MediaLib.Play(form.PlayID);
                        }
                        catch { }
                    }));
                });
            };
        }
        /// <summary>
        /// Asks every other preview to stop and blocks up to two seconds for the native players of
        /// those on other threads to close; runs on the caller's thread and uses Invoke, so the calling form must not be
        /// one of those being waited on.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void CloseAllPlaying(WFormPlayerBase except = null)
        {
            // The registry is copied before signalling starts, so the countdown size matches the
            // forms iterated even if forms are added or removed meanwhile.
            var fromPlyaers = PlayerForms.Keys.Where(@base => !ReferenceEquals(@base, except)).ToArray();
            if (fromPlyaers.Length != 0)
            {
                using (var eventAllClose = new CountdownEvent(fromPlyaers.Length))
                {
                    fromPlyaers.ForEach(playerForm =>
                   {
                       // A form without a live handle cannot be invoked, so it counts as already
                       // closed.
                       if (
                           playerForm == null ||
                           !playerForm.IsHandleCreated ||
                           playerForm.Disposing ||
                           playerForm.IsDisposed)
                       {
                           eventAllClose.Signal();
                           return;
                       }

                       // Read before Invoke: true only when the form belongs to another thread
                       // than the caller. A form on the caller's own thread could only finish
                       // closing after this method returns, so waiting on it would just use up the
                       // timeout.
                       var waitable = playerForm.InvokeRequired;
                       playerForm.Invoke(new Action<WFormPlayerBase, CountdownEvent>((form, @event) =>
                       {
                           // A playing form on another thread signals only once its close event fires after the
                           // native media is closed; the handler unsubscribes itself so it fires
                           // once.
                           if (waitable && form.PlayID != IntPtr.Zero && form.Playing)
                           {
                               EventHandler handler = null;
                               handler = (sender, args) =>
                               {
                                   form.PlayerCloseEvent -= handler;
                                   try
                                   {
                                       @event.Signal();
                                   }
                                   catch { }
                               };
                               form.PlayerCloseEvent += handler;
                           }
                           else
                           {
                               @event.Signal();
                           }
                           // Setting Play to null releases that form's play thread, which later
                           // leads to its close event.
                           form.Play = null;
                       }), playerForm, eventAllClose);
                   });

                    // The result is not used: after two seconds the method returns whether or not
                    // every form has closed.
                    var isSignaled = eventAllClose.Wait(TimeSpan.FromSeconds(2));
                }
            }
        }

        protected event EventHandler PlayerCloseEvent;

        public IntPtr PlayID { get; private set; }

        protected static bool LoopPlay
        {
            get { return _loopPlay; }
            set
            {
                if (_loopPlay != value)
                {
                    _loopPlay = value;
                    // Writes the global "loop" field, 2 when on and 1 when off, and only when the
                    // value changes.
                    MediaLib.SetField("loop", value ? 2 : 1);
                }
            }
        }

        /// <summary>
        /// Subclasses must override Player and both track bars; at run time the base getters throw,
        /// and in the designer they return throwaway controls.
        /// </summary>
        public virtual PictureBox Player
        {
            get
            {
                if (DesignMode)
                {
                    return new PictureBox();
                }
                else
                {
                    throw new NotImplementedException("IFormPlayer.Player Not Implemented.");
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        public virtual WImageTrackBar TrackBarPlay
        {
            get
            {
                if (DesignMode)
                {
                    return new WImageTrackBar();
                }
                else
                {
                    throw new NotImplementedException("IFormPlayer.TrackBarPlay Not Implemented.");
                }
            }
        }

        public virtual WImageTrackBar TrackBarVolume
        {
            get
            {
                if (DesignMode)
                {
                    return new WImageTrackBar();
                }
                else
                {
                    throw new NotImplementedException("IFormPlayer.TrackBarVolume Not Implemented.");
                }
            }
        }

        private ConversionTask _conversionTask;
        public ConversionTask ConversionTask
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _conversionTask; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            protected set { _conversionTask = value; }
        }

        protected event EventHandler VideoPlayInitializedAction;

        protected Action<Progress_EventData> ExtraVideoPlayProgressAction { get; set; }

        /// <summary>
        /// True while a play thread holds PlayEvent, and false once the event has been disposed.
        /// </summary>
        public bool Playing
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (PlayEvent.SafeWaitHandle.IsClosed)
                {
                    return false;
                }

                // WaitOne(0) on this auto-reset event consumes the signal when it is free, so the
                // getter sets the event again at once to leave its state unchanged.
                var ret = !PlayEvent.WaitOne(0);
                if (!ret)
                {
                    PlayEvent.Set();
                }
                return ret;
            }
        }

        /// <summary>
        /// true play, false pause
        /// </summary>
        public bool? Play
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _play; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Applies only to FormMain itself, not to its subclasses, because the type is
                // compared exactly.
                if (ConversionParameter.Instance.InitializeEvent != null && GetType() == typeof(FormMain))
                {
                    // 履行转换中，主界面不响应播放操作
                    return;
                }
                var oldValue = _play;
                // First start, when no native player exists yet; the other previews are stopped
                // before this one opens.
                if (PlayID == IntPtr.Zero && value == true)
                {
                    // 首次播放
                    CloseAllPlaying(this);
                    // Asks the CreateConversionTask subscriber for a task only when none exists or
                    // it is not yet Ready; the handler supplies it through args.Data.
                    if (ConversionTask == null || ConversionTask.State < TaskState.Ready)
                    {
                        var createHandler = CreateConversionTask;
                        if (createHandler != null)
                        {
                            var args = new DataEventArgs<ConversionTask>(null);
                            createHandler(this, args);
                            ConversionTask = args.Data;
                        }
                    }

                    // If no Ready task results, nothing is started, yet _play is still stored
                    // below.
                    if (ConversionTask == null || ConversionTask.State < TaskState.Ready)
                    {
                        // create conversion task failed.
                    }
                    else
                    {
                        // The continuation is scheduled on the caller's synchronization context,
                        // so the first start must come from a thread that has one, such as the UI
                        // thread. It runs after PlayThreadMethod returns, that is after Play has
                        // been set to null.
                        Task.Factory.StartNew<IntPtr>(PlayThreadMethod, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                            .ContinueWith((task) =>
                            {
                                // On failure the thread's result is unavailable, so the id already
                                // published through PlayID is closed instead and then cleared.
                                var playID = task.IsFaulted ? PlayID : task.Result;
                                if (task.IsFaulted)
                                {
                                    Log.E("WFormPlayerBase.PlayThreadMethod", task.Exception);
                                    PlayID = IntPtr.Zero;
                                }

                                MediaLib.Pause(playID);
                                MediaLib.CloseMedia(playID);

                                PlayerCloseEvent?.Invoke(this, EventArgs.Empty);

                                // 这里主要是让播放线程退出
                                if (!PlayEvent.SafeWaitHandle.IsClosed)
                                {
                                    // Releases PlayEvent so the next PlayThreadMethod can open
                                    // media and so Playing reads false.
                                    PlayEvent.Set();
                                }
                            },
                                CancellationToken.None,
                                TaskContinuationOptions.None,
                                TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
                else if (value != null)
                {
                    // Pause and resume need an open player; with none, only the stored value
                    // changes.
                    if (PlayID != IntPtr.Zero)
                    {
                        if (value.Value)
                        {
                            MediaLib.Resume(PlayID);
                        }
                        else
                        {
                            MediaLib.Pause(PlayID);
                        }
                    }
                }
                else if (PlayID != IntPtr.Zero)
                {
                    // Play = null: clearing PlayID first stops the timer from pumping this player,
                    // then NotPlayingEvent lets the blocked play thread return its id for closing.
                    PlayID = IntPtr.Zero;
                    NotPlayingEvent.Set();
                }

                // Stored after the native call, then reported both as a property change and to
                // OnPlayChanged along with the previous value.
                _play = value;
                OnPropertyChanged(() => Play);
                OnPlayChanged(oldValue, Play);
            }
        }

        /// <summary>
        /// Shows text on a PlayerMask laid over Player, which is created on first use and then
        /// reused; null or empty text closes and drops the mask. The default color is an empty
        /// Color.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void PlayerShowMessage(string text, Color color = new Color())
        {
            if (string.IsNullOrEmpty(text))
            {
                if (_playerMask != null)
                {
                    _playerMask.Close();
                    _playerMask = null;
                }
                return;
            }

            if (_playerMask == null)
            {
                _playerMask = new PlayerMask(Player);
            }

            _playerMask.Show();
            _playerMask.Text = text;
            _playerMask.ForeColor = color;
            _playerMask.Refresh();
        }

        public bool Mute
        {
            get { return _mute; }
            set
            {
                _mute = value;
                OnPropertyChanged(() => Mute);
            }
        }

        public int Volume
        {
            // Volume has no field of its own; it is the volume track bar's value, so its range is
            // that bar's range.
            get { return TrackBarVolume.Value; }
            set
            {
                TrackBarVolume.Value = value;
                OnPropertyChanged(() => Volume);
            }
        }

        /// <summary>
        /// Starts signalled, so the first PlayThreadMethod can take it at once; each later one
        /// waits until the previous continuation sets it again.
        /// </summary>
        protected readonly AutoResetEvent PlayEvent = new AutoResetEvent(true);
        protected readonly ManualResetEventSlim TrackBarMaxValueSetEvent = new ManualResetEventSlim();
        /// <summary>
        /// Set only by Play = null; PlayThreadMethod resets it and waits on it for the whole time a
        /// player is open.
        /// </summary>
        protected readonly ManualResetEventSlim NotPlayingEvent = new ManualResetEventSlim();


        /// <summary>
        /// MaxValue is a sentinel that no real position equals, so the first assignment always
        /// reaches the track bar.
        /// </summary>
        private TimeSpan _currentDuration = TimeSpan.MaxValue;
        public TimeSpan CurrentDuration
        {
            // The getter reads the track bar back in milliseconds, not the cached field.
            get { return TimeSpan.FromTicks(TrackBarPlay.Value * TimeSpan.TicksPerMillisecond); }
            set
            {
                if (_currentDuration != value)
                {
                    _currentDuration = value;
                    // Floored and clamped to the bar's range: 12.3456 s becomes 12345 ms.
                    var val = Math.Floor(value.TotalMilliseconds);
                    TrackBarPlay.SetValue((int)(val.EnsureRange(TrackBarPlay.MinValue, TrackBarPlay.MaxValue)));
                    OnPropertyChanged(() => CurrentDuration);
                    OnPropertyChanged(() => Duration);
                }
            }
        }

        private TimeSpan _totalDuration = TimeSpan.MaxValue;
        public TimeSpan TotalDuration
        {
            get { return TimeSpan.FromTicks(TrackBarPlay.MaxValue * TimeSpan.TicksPerMillisecond); }
            set
            {
                if (_totalDuration != value)
                {
                    _totalDuration = value;
                    var val = Math.Floor(value.TotalMilliseconds);
                    // Keeps the bar at least 100 ms long: with MinValue 0, a length of 1 ms gives
                    // MaxValue 100, while 95.5 s gives 95500.
                    TrackBarPlay.MaxValue = val < TrackBarPlay.MinValue + 100 ? TrackBarPlay.MinValue + 100 : (int)val;
                    OnPropertyChanged(() => TotalDuration);
                    OnPropertyChanged(() => Duration);
                    // Signalled once a length has been applied; it is never reset here.
                    TrackBarMaxValueSetEvent.Set();
                }
            }
        }

        public string Duration
        {
            get
            {
                // Hours are total hours, so they can pass 23: a position of 3725 s shows 01:02:05.
                return string.Format("{0:D2}:{1:D2}:{2:D2} / {3:D2}:{4:D2}:{5:D2}",
                    (int)CurrentDuration.TotalHours, CurrentDuration.Minutes, CurrentDuration.Seconds,
                    (int)TotalDuration.TotalHours, TotalDuration.Minutes, TotalDuration.Seconds);
            }
        }

        public WFormPlayerBase()
        {
            // Joins the static registry at construction; only Dispose removes the form again.
            PlayerForms[this] = null;

            // Keeping the delegates in fields keeps them reachable as long as the form lives,
            // since native code holds only function pointers to them.
            _openCallback = OpenCallback;
            _statechangedCallback = StateChangedCallback;
            _renderingCallback = RenderingCallback;

            EventHandler videoPlayInitializedAction = (sender, sargs) =>
            {
                // Delay, speed and subtitle settings are applied only when no AVS file exists for
                // the task; otherwise subtitles are cleared.
                if (!File.Exists(ConversionTask.AvsPath))
                {
                    // Adelay is divided by 1000 before it is passed to the native field.
                    MediaLib.SetPlayField(PlayID, "adelay", ConversionTask.EditAdjustController.Adelay / 1000);
                    MediaLib.SetPlayField(PlayID, "speed", ConversionTask.EditEffectController.Speed);
                    // Only an external subtitle stream yields a file path; an embedded stream or
                    // no stream gives null.
                    var subpath = ConversionTask.EditSubtitleController.CurrentSubtitleStreamInfo?.IsExternal ?? false
                                      ? ConversionTask.EditSubtitleController.CurrentSubtitleStreamInfo.Path
                                      : null;

                    if (File.Exists(subpath))
                    {
                        var subInfo = ConversionTask.EditSubtitleController.AssStyle;
                        var codepage = subInfo.CodePage.ToCodePageName()
                                       ?? Encoding.GetEncoding(subInfo.CodePage).BodyName;
                        // Builds Name=Value pairs for the force_style option from every public
                        // instance property of FontParam that is non-null on the ASS style.
                        var fields = from fieldinfo in typeof(FontParam).GetProperties(BindingFlags.Instance | BindingFlags.Public) where fieldinfo.GetValue(subInfo, null) != null select string.Format("{0}={1}", fieldinfo.Name, fieldinfo.GetValue(subInfo, null));
                        var subTitleParams = string.Format(":charenc={0}:force_style ='{1}'", codepage, string.Join(",", fields));
                        // Backslashes are doubled and colons escaped for the filter syntax, so
                        // C:\a\b.srt becomes C\:\\a\\b.srt.
                        var subvalue = string.Format("{0}{1}", subpath.Replace("\\", "\\\\").Replace(":", "\\:"), subTitleParams);
                        MediaLib.SetPlayField(PlayID, "subtitles", subvalue);
                        return;
                    }

                }

                // Clears any earlier subtitle setting when there is no usable external file or an
                // AVS file exists.
                MediaLib.SetPlayField(PlayID, "subtitles", null);
            };

            EventHandler onPlayerCloseEvent = (sender, args) =>
            {
                OnPlayerCloseEvent(true);
            };
            Load += (sender, args) =>
            {
                // Player and track-bar handlers are attached on Load, after the subclass
                // constructor has run, and are skipped in design mode, where those getters return
                // throwaway controls.
                LoopPlay = true;
                PlayerCloseEvent += onPlayerCloseEvent;
                VideoPlayInitializedAction += videoPlayInitializedAction;
                if (!DesignMode)
                {
                    TrackBarPlay.ValueChanged += (o, eventArgs) =>
                    {
                        OnPropertyChanged(() => CurrentDuration);
                        OnPropertyChanged(() => Duration);

                        // Seeks only while a player is open, the task is at least Ready and is
                        // neither waiting for nor busy with conversion, and no global conversion
                        // is initialising or running.
                        if (ConversionTask != null &&
                            ConversionTask.State >= TaskState.Ready &&
                            ConversionTask.State != TaskState.Waiting &&
                            ConversionTask.State != TaskState.Converting &&
                            ConversionTask.State != TaskState.ConvertSuspend &&
                            ConversionParameter.Instance.InitializeEvent == null &&
                            ConversionParameter.Instance.ConvertEvent == null &&
                            PlayID != IntPtr.Zero)
                        {
                            MediaLib.Seek(PlayID, CurrentDuration.TotalSeconds);
                        }
                    };

                    TrackBarVolume.ValueChanged += (o, eventArgs) =>
                    {
                        // Raising the volume above zero clears Mute; the native volume is clamped
                        // to 0..100.
                        if (((WImageTrackBar)o).Value > 0)
                        {
                            Mute = false;
                        }

                        OnPropertyChanged(() => Volume);
                        if (PlayID != IntPtr.Zero)
                        {
                            MediaLib.SetVolume(PlayID, Volume.EnsureRange(0, 100));
                        }
                    };

                    Player.SizeChanged += (o, eventArgs) =>
                    {
                        if (PlayID != IntPtr.Zero)
                        {
                            // The render window handle is sent again on each resize of Player.
                            MediaLib.SetRenderHwnd(PlayID, Player.Handle);
                        }
                    };
                }
            };

            FormClosing += (sender, args) =>
            {
                PlayerCloseEvent -= onPlayerCloseEvent;
                VideoPlayInitializedAction -= videoPlayInitializedAction;
                // Closing a playing form pauses it and records that in InnerStopped; the player
                // itself is released later in OnFormClosed.
                if (Play == true)
                {
                    Play = false;
                    InnerStopped = true;
                }
                else
                {
                    InnerStopped = false;
                }
            };
        }

        /// <summary>
        /// Reads length, position and volume from the open player and applies them to the track
        /// bars on the UI thread.
        /// </summary>
        private void UpdateMediaInfo()
        {
            if (PlayID != IntPtr.Zero)
            {
                MediaInfo mediaInfo = default(MediaInfo);
                if (MediaLib.GetMediaInfo(PlayID, ref mediaInfo) >= 0)
                {
                    this.BeginInvokeIfRequired(new Action<MediaInfo>(arg =>
                    {
                        try
                        {
                            // Seconds are clamped to just inside the range a TimeSpan can hold
                            // before conversion.
                            TotalDuration = TimeSpan.FromSeconds(((double)arg.Duration).EnsureRange(TimeSpan.MinValue.TotalSeconds + 1, TimeSpan.MaxValue.TotalSeconds - 1));
                            CurrentDuration = TimeSpan.FromSeconds(((double)arg.Position).EnsureRange(TimeSpan.MinValue.TotalSeconds + 1, TimeSpan.MaxValue.TotalSeconds - 1));
                            Volume = arg.Volume.EnsureRange(0, 100);
                        }
                        catch (Exception e)
                        {
                            Log.E("VideoPlayClass.VideoPlayProgressEvent", e);
                        }
                    }), mediaInfo);
                }
            }
        }
        /// <summary>
        /// The open and rendering callbacks come from the native player, only refresh the media
        /// info, and return 0.
        /// </summary>
        private int OpenCallback(IntPtr frameptr)
        {
            UpdateMediaInfo();
            return 0;
        }
        private int RenderingCallback(IntPtr frameptr)
        {
            UpdateMediaInfo();
            return 0;
        }
        /// <summary>
        /// A non-zero pointer means playing. Play is synced only while a player is open and is not
        /// being stopped (Play not null), and only when it differs.
        /// </summary>
        private int StateChangedCallback(IntPtr frameptr)
        {
            if (PlayID != IntPtr.Zero)
            {
                if (Play != null)
                {
                    var playing = frameptr != IntPtr.Zero;
                    if (Play != playing)
                    {
                        Play = playing;
                    }
                }
            }
            return 0;
        }


        public event EventHandler<DataEventArgs<ConversionTask>> CreateConversionTask;

        /// <summary>
        /// Applies a task's settings to the open player; does nothing when none is open.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void SetParameters(ConvertTask task)
        {
            if (PlayID != IntPtr.Zero)
            {
                task.ApplySetting(PlayID);
            }
        }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Releases the play thread if it still holds PlayEvent, so its continuation closes the
            // media.
            if (Playing)
            {
                Play = null;
            }
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                object obj;
                // Once removed, the form is no longer reached by the timer or by CloseAllPlaying.
                PlayerForms.TryRemove(this, out obj);
            }
            catch { }

            if (disposing)
            {
                TrackBarMaxValueSetEvent.Dispose();
                // After these are disposed, Playing reports false and PlayThreadMethod opens
                // nothing.
                PlayEvent.Dispose();
                NotPlayingEvent.Dispose();
            }
            base.Dispose(disposing);
        }
        protected virtual void OnPlayerCloseEvent(bool isNormal)
        {
            Play = null;
            // A length of 1 ms shrinks the play bar to its 100 ms minimum length, and the position
            // returns to zero.
            TotalDuration = TimeSpan.FromMilliseconds(1);
            CurrentDuration = TimeSpan.Zero;
        }
        /// <summary>
        /// Hook for subclasses, called after every Play assignment that passes the FormMain check.
        /// </summary>
        protected virtual void OnPlayChanged(bool? oldValue, bool? newValue) { }

        /// <summary>
        /// Runs on a thread-pool thread for the whole life of one native player and returns its id
        /// for the continuation to close. Returns IntPtr.Zero if PlayEvent is already disposed or
        /// opening fails.
        /// </summary>
        private IntPtr PlayThreadMethod()
        {
            IntPtr playID = IntPtr.Zero;
            if (!PlayEvent.SafeWaitHandle.IsClosed)
            {
                // Waits until the previous player's continuation has released PlayEvent.
                PlayEvent.WaitOne();
                playID = MediaLib.OpenMedia(ConversionTask?.GetPlayCmdargv(), false, false);
                // PlayID is published right after opening so that Play = null, the timer and the
                // callbacks can act on it.
                PlayID = playID;
                if (playID != IntPtr.Zero)
                {
                    if (ConversionTask.InternalDuration > 0)
                    {
                        MediaLib.SetPlayField(playID, "duration", ConversionTask.InternalDuration);
                    }
                    MediaLib.SetVolume(playID, Volume.EnsureRange(0, 100));
                    MediaLib.SetRenderHwnd(playID, Player.Handle);
                    MediaLib.SetOpenCallbackAsync(playID, _openCallback);
                    MediaLib.SetRenderCallback(playID, _renderingCallback);
                    MediaLib.SetStateChangedCallbackAsync(playID, _statechangedCallback);
                    // Subscribers, such as the one added on Load, set delay, speed and subtitles
                    // before the thread blocks.
                    var eventRef = VideoPlayInitializedAction;
                    if (eventRef == null)
                    {
                    }
                    else
                    {
                        eventRef(this, EventArgs.Empty);
                    }

                    // Blocks here until Play = null sets NotPlayingEvent.
                    NotPlayingEvent.Reset();
                    NotPlayingEvent.Wait();
                }
            }

            return playID;
        }
    }
}
