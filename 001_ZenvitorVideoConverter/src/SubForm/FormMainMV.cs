using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.VideoConverter.SubForm
{
    /// <summary>
    /// The preview of the MV page, docked into the page (not a top-level window). Without
    /// pictures it shows a button that asks for them (ExtraButtonClick). The player plays one
    /// file, so a slideshow is first rendered to a small preview file through MediaLib, then
    /// played. Mouse and drag events of the inner controls are raised as this form's own.
    /// </summary>
    internal class FormMainMV : WFormPlayerBase
    {
        /// <summary>
        /// The preview is rendered to fit this size.
        /// </summary>
        private static readonly Size PreviewMaxSize = new Size(854, 480);

        /// <summary>
        /// Guards _renderInNative and the cancel-or-enter race between Reset and Render.
        /// </summary>
        private readonly object _renderSync = new object();

        private WImagePictureBoxFFMpeg _player;
        private WImageTrackBar _trackBarPlay;
        private WImageTrackBar _trackBarVolume;
        private WImagePanel _panelPlayer;
        private WImagePanel _panelEmpty;

        /// <summary>
        /// The preview being rendered, and the one inside MediaLib now (only that one may be
        /// stopped with SetConvertState, any other command is someone else's).
        /// </summary>
        private CancellationTokenSource _render;
        private CancellationTokenSource _renderInNative;

        /// <summary>
        /// The arguments of the preview rendered (or being rendered) to _previewFile.
        /// </summary>
        private string _previewArgv;
        private string _previewFile;

        /// <summary>
        /// The task to play once the preview is rendered, and who waits for it.
        /// </summary>
        private ConversionTask _pendingTask;
        private Action _pendingPlayed;

        /// <summary>
        /// Second to seek to once the player has opened the preview; negative for none.
        /// </summary>
        private double _seekTo = -1;

        public event EventHandler ExtraButtonClick;

        public override PictureBox Player
        {
            get { return _player; }
        }

        public override WImageTrackBar TrackBarPlay
        {
            get { return _trackBarPlay; }
        }

        public override WImageTrackBar TrackBarVolume
        {
            get { return _trackBarVolume; }
        }

        public FormMainMV()
        {
            // Not a top-level window, so it can be docked into a page.
            TopLevel = false;
            ShowInTaskbar = false;
            BackColor = Color.FromArgb(48, 56, 66);
            VideoPlayInitializedAction += (sender, args) =>
            {
                // Runs on the play thread once the preview is open.
                var seekTo = _seekTo;
                _seekTo = -1;
                // Zero needs no seek, and -1 means none.
                if (seekTo > 0)
                {
                    MediaLib.Seek(PlayID, seekTo);
                }
            };
            // Closing stops rendering and deletes the preview file.
            FormClosed += (sender, args) => Reset(false);
        }

        /// <summary>
        /// While playing, the player shows no picture, so frames are drawn; otherwise it shows the
        /// placeholder.
        /// </summary>
        protected override void InitializeComponent()
        {
            base.InitializeComponent();
            SuspendLayout();

            _player = new WImagePictureBoxFFMpeg
            {
                Dock = DockStyle.Fill,
                BackColor = Color.Black,
                Image = Images.player_pic,
                SizeMode = PictureBoxSizeMode.Zoom
            };
            _player.AddDataBinding(_ => _.Image, this, _ => _.Play, true, DataSourceUpdateMode.Never).Format += (sender, args) =>
                args.Value = Convert.ToBoolean(args.Value) ? null : Images.player_pic;

            var panelPlayerControl = new WImagePanel
            {
                Dock = DockStyle.Bottom,
                Size = new Size(500, 50),
                BackColor = Color.FromArgb(31, 37, 44)
            };

            var btPlay = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                AutoCheck = false,
                Bounds = new Rectangle(9, 13, 26, 26),
                NormalImage = Images.play_normal,
                HoverImage = Images.play_hover,
                DownImage = Images.play_down,
                NormalImageChecked = Images.edit_play_stop_down,
                HoverImageChecked = Images.edit_play_stop_hover,
                DownImageChecked = Images.edit_play_stop_down
            };
            // Pauses, resumes, or plays the last preview again once it has been stopped.
            btPlay.Click += (sender, args) => Play = Play != true;
            btPlay.AddDataBinding(_ => _.Checked, this, _ => _.Play, true, DataSourceUpdateMode.Never).Format += (sender, args) =>
                args.Value = args.Value is bool && (bool)args.Value;

            var btStop = new WImageButton
            {
                Bounds = new Rectangle(38, 13, 26, 26),
                NormalImage = Images.stop_normal,
                HoverImage = Images.stop_hover,
                DownImage = Images.stop_down
            };
            btStop.Click += (sender, args) => Play = null;

            float scaleX, scaleY;
            DpiEx.RefreshDpi(this, out scaleX, out scaleY);
            _trackBarPlay = new WImageTrackBar
            {
                Bounds = new Rectangle(67, 14, panelPlayerControl.Width - 67 - 96, 24),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                JumpToMouse = true,
                ChangeSmall = 1000,
                ChangeLarge = 10000,
                FloatValue = false,
                SliderWidthHigh = 3f * scaleY,
                SliderWidthLow = 3f * scaleY,
                SliderCapStart = LineCap.Round,
                SliderCapEnd = LineCap.Round,
                SliderColorHigh = new ColorLinearGradient(Color.FromArgb(54, 58, 66)),
                SliderColorLow = new ColorLinearGradient(Color.FromArgb(28, 201, 198), Color.FromArgb(56, 113, 138)),
                ThumbImage = Images.control_video_bar
            };
            _trackBarVolume = new WImageTrackBar
            {
                Bounds = new Rectangle(panelPlayerControl.Width - 88, 14, 80, 24),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                JumpToMouse = true,
                MaxValue = 100,
                Value = 100,
                FloatValue = false,
                SliderWidthHigh = 3f * scaleY,
                SliderWidthLow = 3f * scaleY,
                SliderCapStart = LineCap.Round,
                SliderCapEnd = LineCap.Round,
                SliderColorHigh = new ColorLinearGradient(Color.FromArgb(54, 58, 66)),
                SliderColorLow = new ColorLinearGradient(Color.FromArgb(28, 163, 233)),
                ThumbImage = Images.control_video_bar
            };
            var lblTimer = new WImageLabel
            {
                Bounds = new Rectangle(panelPlayerControl.Width - 96 - 260, 0, 260, 14),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                TextAlign = ContentAlignment.MiddleRight,
                ForeColor = Color.FromArgb(205, 207, 210),
                Font = GlobalFonts.Font11
            };
            lblTimer.AddDataBinding(_ => _.Text, this, _ => _.Duration, true, DataSourceUpdateMode.Never);
            panelPlayerControl.Controls.AddRange(new Control[] { btPlay, btStop, _trackBarPlay, _trackBarVolume, lblTimer });
            lblTimer.BringToFront();

            _panelPlayer = new WImagePanel { Dock = DockStyle.Fill, Visible = false };
            _panelPlayer.Controls.Add(_player);
            _panelPlayer.Controls.Add(panelPlayerControl);

            var btExtra = new WImageButtonDefault
            {
                Anchor = AnchorStyles.None,
                AutoSize = true,
                NormalImage = Images.mv_video_addpics,
                Font = GlobalFonts.Font16,
                Text = Lang.Get("mv_add_pic")
            };
            btExtra.Click += (sender, args) => ExtraButtonClick?.Invoke(this, args);
            Lang.CurrentLanguageChanged += (sender, args) => btExtra.InvokeIfRequired(new Action(() => btExtra.Text = Lang.Get("mv_add_pic")));
            _panelEmpty = new WImagePanel
            {
                Dock = DockStyle.Fill,
                BackgroundImage = Images.mv_bg,
                BackgroundImageLayout = ImageLayout.Center
            };
            _panelEmpty.Controls.Add(btExtra);
            // Keeps the button in the middle of the panel.
            _panelEmpty.Resize += (sender, args) => btExtra.Location = new Point((_panelEmpty.Width - btExtra.Width) / 2, (_panelEmpty.Height - btExtra.Height) / 2);

            Controls.Add(_panelPlayer);
            Controls.Add(_panelEmpty);

            foreach (var control in new Control[] { _player, panelPlayerControl, lblTimer, _panelPlayer, _panelEmpty })
            {
                control.MouseDown += (sender, args) => OnMouseDown(ToClient((Control)sender, args));
                control.MouseMove += (sender, args) => OnMouseMove(ToClient((Control)sender, args));
                control.AllowDrop = true;
                control.DragEnter += (sender, args) => OnDragEnter(args);
                control.DragOver += (sender, args) => OnDragOver(args);
                control.DragLeave += (sender, args) => OnDragLeave(args);
                control.DragDrop += (sender, args) => OnDragDrop(args);
            }
            ResumeLayout();
        }

        /// <summary>
        /// Shows the player, or (false) the button that asks for pictures.
        /// </summary>
        public void ShowPlayer(bool show)
        {
            _panelPlayer.Visible = show;
            _panelEmpty.Visible = !show;
        }

        /// <summary>
        /// Plays the task's slideshow from its start position, rendering the preview first unless
        /// the one rendered shows the same. played is called once playback has been started.
        /// </summary>
        public void Playback(ConversionTask task, Action played)
        {
            var slideshow = task == null ? null : task.Slideshow;
            if (slideshow == null)
            {
                Reset(false);
                return;
            }

            // Equal arguments mean the rendered or rendering preview already shows this slideshow,
            // so it is reused.
            var argv = slideshow.GetCmdargv(PreviewSize(slideshow.Size));
            if (argv == _previewArgv)
            {
                _pendingTask = task;
                _pendingPlayed = played;
                // With a render running, the newest pending task replaces the old, and the render
                // starts it when it finishes.
                if (_render == null)
                {
                    Start();
                }
                // Otherwise the preview being rendered starts the task when it is done.
                return;
            }

            // Cancels any running render and deletes the old preview before starting a new one.
            Reset(false);
            _pendingTask = task;
            _pendingPlayed = played;
            var render = new CancellationTokenSource();
            // A fresh name for each render, so a cancelled render still writing cannot clash with
            // the new file.
            var file = PathExt.GetValidPath(Global.TempDir, "mv_preview_" + Guid.NewGuid().ToString("N"), "mp4");
            _render = render;
            _previewArgv = argv;
            // The continuation runs on the caller's synchronization context, so Playback must be
            // called from the UI thread. Render catches everything, so Result never throws.
            Task.Factory.StartNew(() => Render(render, argv, file), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                .ContinueWith(done =>
                {
                    if (render.IsCancellationRequested || done.Result != 0)
                    {
                        // A cancelled render leaves the fields alone, since a later Playback or
                        // Reset owns them. A failed one clears them so the next Playback renders
                        // again.
                        if (!render.IsCancellationRequested)
                        {
                            Log.E("MV preview not rendered", done.Result);
                            _render = null;
                            _previewArgv = null;
                        }
                        DeleteFile(file);
                        return;
                    }
                    _render = null;
                    _previewFile = file;
                    Start();
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Stops the preview and its rendering. Unless keepPreview, the rendered preview is
        /// dropped too, so the next Playback renders anew.
        /// </summary>
        public void Reset(bool keepPreview)
        {
            lock (_renderSync)
            {
                // Under the lock, Render has either not entered the native command yet, so it sees
                // the cancellation, or it is registered here and is stopped through MediaLib.
                if (_render != null)
                {
                    _render.Cancel();
                    if (_renderInNative == _render)
                    {
                        MediaLib.SetConvertState(2);
                    }
                }
            }
            _render = null;
            _pendingTask = null;
            _pendingPlayed = null;
            Play = null;
            // A preview not rendered yet is dropped anyway.
            if (!keepPreview || _previewFile == null)
            {
                // A null path does nothing, because File.Exists(null) is false.
                DeleteFile(_previewFile);
                _previewFile = null;
                _previewArgv = null;
            }
        }

        /// <summary>
        /// Plays the pending task on the rendered preview at its start position.
        /// </summary>
        private void Start()
        {
            // Taken and cleared first, so a second Start does nothing.
            var task = _pendingTask;
            var played = _pendingPlayed;
            _pendingTask = null;
            _pendingPlayed = null;
            if (task == null)
            {
                return;
            }

            task.Slideshow.PreviewFile = _previewFile;
            var position = task.Slideshow.StartPosition;
            ConversionTask = task;
            // With the player already open the seek is immediate. Otherwise
            // VideoPlayInitializedAction seeks once it opens, and only to a positive position.
            if (PlayID != IntPtr.Zero)
            {
                MediaLib.Seek(PlayID, position);
                Play = true;
            }
            else
            {
                _seekTo = position;
                Play = true;
            }
            played?.Invoke();
        }

        private int Render(CancellationTokenSource render, string argv, string file)
        {
            // Held for the whole command, so one FFMpeg command runs at a time. Lock order is
            // FFMpegLock, then _renderSync. Reset takes only _renderSync, so it never waits for a
            // render.
            lock (MediaLib.FFMpegLock)
            {
                lock (_renderSync)
                {
                    // Cancelled while waiting for the lock, so the command never runs.
                    if (render.IsCancellationRequested)
                    {
                        return -1;
                    }
                    _renderInNative = render;
                }
                try
                {
                    MediaLib.FFMpegReset();
                    // Arguments are separated by '|'. -y overwrites the output file.
                    return MediaLib.FFMpegCommand("ffmpeg|" + argv + "|-preset|ultrafast|" + file + "|-y");
                }
                catch (Exception ex)
                {
                    Log.E(ex);
                    // The same -1 as for a cancelled render; the continuation tells them apart by
                    // the token.
                    return -1;
                }
                finally
                {
                    lock (_renderSync)
                    {
                        // Cleared so a later Reset does not stop a command that has finished.
                        _renderInNative = null;
                    }
                }
            }
        }

        /// <summary>
        /// The size fitted into PreviewMaxSize, even.
        /// </summary>
        private static Size PreviewSize(Size size)
        {
            // The scale is never above 1, and sizes are rounded down to even. A 501 x 301
            // slideshow becomes 500 x 300, and 0 x 0 stays 0 x 0 (Math.Max avoids dividing by
            // zero).
            var scale = Math.Min(1d, Math.Min((double)PreviewMaxSize.Width / Math.Max(1, size.Width), (double)PreviewMaxSize.Height / Math.Max(1, size.Height)));
            return new Size((int)(size.Width * scale) / 2 * 2, (int)(size.Height * scale) / 2 * 2);
        }

        private MouseEventArgs ToClient(Control control, MouseEventArgs args)
        {
            // Child coordinates become this form's client coordinates.
            var point = PointToClient(control.PointToScreen(args.Location));
            return new MouseEventArgs(args.Button, args.Clicks, point.X, point.Y, args.Delta);
        }

        private static void DeleteFile(string path)
        {
            // Failures are logged and swallowed, so cleanup never throws.
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log.E(ex);
            }
        }
    }
}
