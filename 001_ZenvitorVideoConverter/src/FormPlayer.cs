/*
 * Keeps at most one player window, held in a static field. Each Playback call closes the current
 * window through the static Close, then opens a new window owned by the caller if the task has
 * reached the Ready state. The path overload first validates a new ConversionTask and only
 * afterwards reopens through the task overload via owner.BeginInvokeIfRequired. The base class
 * does the playing through PlayID and the tri-state Play property: true while playing, null after
 * stop, false after a toggle from playing. This class builds the title, picture and control bar,
 * seeks the start position once playback is initialised, and starts playing when the window is
 * shown.
 */
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoEditor.Helper;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;
using Lang = Zenvitor.CommUtilities.Lang;

namespace Zenvitor.VideoConverter
{
    /// <summary>
    /// The player window: plays one task or file with play/pause, stop, seek, loop and volume.
    /// Only one is open at a time; Playback replaces it.
    /// </summary>
    internal class FormPlayer : WFormPlayerBase
    {
        /// <summary>
        /// Holds the one open player, or null. It is set when a window opens and cleared by Close
        /// or by that same window's FormClosed.
        /// </summary>
        private static FormPlayer _instance;

        /// <summary>
        /// Position to seek to after initialisation; zero or less leaves playback at the beginning.
        /// </summary>
        private readonly TimeSpan _startPosition;
        private WImagePictureBoxFFMpeg _player;
        private WImageTrackBar _trackBarPlay;
        private WImageTrackBar _trackBarVolume;
        private WImageCheckBox _btPlay;

        /// <summary>
        /// The constructor is private, so windows are only made through Playback, which keeps
        /// _instance in step.
        /// </summary>
        private FormPlayer(ConversionTask task, TimeSpan position)
        {
            ConversionTask = task;
            _startPosition = position;
            ShowInTaskbar = true;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(48, 56, 66);
            // The file name becomes the window text, which the title panel paints itself.
            Text = Path.GetFileName(task.FilePath);
            // The player opens at the start: a later position is sought once it is open.
            VideoPlayInitializedAction += (sender, args) =>
            {
                if (_startPosition > TimeSpan.Zero)
                {
                    MediaLib.Seek(PlayID, _startPosition.TotalSeconds);
                }
            };
            // Playback starts when the window is first shown, not when it is constructed.
            Shown += (sender, args) => Play = true;
        }

        /// <summary>
        /// These return null until OnCreateControl has built the controls.
        /// </summary>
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

        protected override Size DefaultSize
        {
            get { return new Size(800, 540); }
        }

        /// <summary>
        /// Plays the task from position in a new player window, maximized or at its normal size.
        /// A task that is not probed yet, or not playable, opens nothing.
        /// </summary>
        public static void Playback(Form owner, ConversionTask task, TimeSpan position, bool maximized)
        {
            // The old player closes even if the new task is rejected below. A call with a null or
            // unready task therefore just closes the current window.
            Close();
            // This check relies on the order of TaskState: any state before Ready opens nothing.
            if (task == null || task.State < TaskState.Ready)
            {
                return;
            }
            var form = new FormPlayer(task, position)
            {
                WindowState = maximized ? FormWindowState.Maximized : FormWindowState.Normal,
            };
            // Only the current window clears _instance. An older window whose close arrives after
            // a newer one opened leaves the newer reference in place.
            form.FormClosed += (sender, args) =>
            {
                if (_instance == sender)
                {
                    _instance = null;
                }
            };
            _instance = form;
            form.Show(owner);
        }

        /// <summary>
        /// Plays a file: it is probed first, then played from the start.
        /// </summary>
        public static void Playback(Form owner, string path, bool maximized)
        {
            // Validate reports through a callback, so this method returns before the file is
            // probed, and a failure only reaches the log.
            var task = new ConversionTask(path);
            task.Validate(null, (sender, args) =>
            {
                if (args.Data == null || args.Data.State < TaskState.Ready)
                {
                    Log.E("FormPlayer: can't play " + path);
                    return;
                }
                // The new window is always opened at position zero.
                owner.BeginInvokeIfRequired(new Action(() => Playback(owner, task, TimeSpan.Zero, maximized)));
            });
        }

        /// <summary>
        /// Closes the open player window, if any.
        /// </summary>
        public static new void Close()
        {
            // _instance is cleared before the close, so the FormClosed check in Playback sees a
            // different value and does nothing. The cast to Form is needed because this static
            // Close hides the instance method.
            var form = _instance;
            _instance = null;
            if (form != null && !form.IsDisposed)
            {
                form.InvokeIfRequired(new Action(() => ((Form)form).Close()));
            }
        }

        /// <summary>
        /// A recording can be played while its file is there and not busy.
        /// </summary>
        public static bool CanPlay(VideoRecordFile file)
        {
            // Each test guards the next, so a null file or null Data gives false instead of
            // throwing. An existing file is still refused while CanOperate is false.
            return file != null && file.Data != null && file.Data.Exists && file.Data.CanOperate;
        }

        /// <summary>
        /// Layout is suspended while three rows are built: a 30-pixel title, the picture filling
        /// the rest, and a 45-pixel control bar.
        /// </summary>
        protected override void OnCreateControl()
        {
            SuspendLayout();
            var tlpPanel = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 3
            };
            tlpPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            tlpPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tlpPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 45));
            tlpPanel.MouseDown += OnMouseDownHandler;
            tlpPanel.MouseMove += OnMouseMoveHandler;
            Controls.Add(tlpPanel);

            //
            // Title Panel
            var panelTitle = new WImagePanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(72, 84, 100),
                BorderColor = Color.FromArgb(85, 99, 118),
                BorderSides = AnchorStyles.Bottom
            };
            panelTitle.MouseDown += OnMouseDownHandler;
            panelTitle.MouseMove += OnMouseMoveHandler;
            panelTitle.Paint += (sender, args) =>
            {
                Graphics g = args.Graphics;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.ScaleTransform(sender as Control);
                using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                {
                    g.DrawString(Text, GlobalFonts.Font12BoldFixed, brush, new Point(10, 8));
                }
                g.ResetTransform();
            };
            tlpPanel.Controls.Add(panelTitle, 0, 0);

            // The close button is placed from the title panel's right edge and anchored right, so
            // it stays in the corner as the window resizes. As CancelButton, it is also clicked by
            // Escape.
            var buttonClose = new WImageButton
            {
                Bounds = new Rectangle(panelTitle.Right - 29, panelTitle.Top + 1, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.close_normal,
                DownImage = Images.close_down,
                HoverImage = Images.close_hover
            };
            // base.Close is the form's own instance close. The static Close would instead close
            // whichever window _instance holds.
            buttonClose.Click += (sender, args) => base.Close();
            CancelButton = buttonClose;
            panelTitle.Controls.Add(buttonClose);

            //
            // Player
            _player = new WImagePictureBoxFFMpeg
            {
                Dock = DockStyle.Fill,
                Margin = Padding.Empty,
                BackColor = Color.Black,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Image = ConversionTask.ConvertTask.PlayAsAudio ? Images.music_pic : null,
            };
            // Clicking the picture toggles play: Play != true turns null or false into true, and
            // true into false.
            _player.Click += (sender, args) => Play = Play != true;
            tlpPanel.Controls.Add(_player, 0, 1);

            //
            // Controls: play/pause, stop, position, time, loop, volume
            var panelControl = new WImagePanel
            {
                Dock = DockStyle.Fill,
                Margin = Padding.Empty,
                BackColor = Color.FromArgb(31, 36, 44),
                Size = new Size(800, 45),
            };
            panelControl.MouseDown += OnMouseDownHandler;
            panelControl.MouseMove += OnMouseMoveHandler;
            tlpPanel.Controls.Add(panelControl, 0, 2);

            _btPlay = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                AutoCheck = false,
                Bounds = new Rectangle(9, 10, 26, 26),
                NormalImage = Images.play_normal,
                HoverImage = Images.play_hover,
                DownImage = Images.play_down,
                NormalImageChecked = Images.edit_play_stop_down,
                HoverImageChecked = Images.edit_play_stop_hover,
                DownImageChecked = Images.edit_play_stop_down,
            };
            _btPlay.Click += (sender, args) => Play = Play != true;
            ToolTip.SetToolTip(_btPlay, Lang.Get("play"));

            var btStop = new WImageButton
            {
                Bounds = new Rectangle(38, 10, 26, 26),
                NormalImage = Images.stop_normal,
                HoverImage = Images.stop_hover,
                DownImage = Images.stop_down,
            };
            // Stop sets Play to null, distinct from the false a pause leaves.
            btStop.Click += (sender, args) => Play = null;
            ToolTip.SetToolTip(btStop, Lang.Get("stop"));

            float scaleX, scaleY;
            // The slider line widths are scaled by the vertical DPI factor that RefreshDpi
            // returns.
            DpiEx.RefreshDpi(this, out scaleX, out scaleY);
            // panelControl is still 800 wide here, so the bar spans 67 to 480. The 320 pixels kept
            // free on the right hold the timer, the loop button and the volume bar. Anchoring left
            // and right lets the bar stretch with the window.
            _trackBarPlay = new WImageTrackBar
            {
                Bounds = new Rectangle(67, 11, panelControl.Width - 67 - 320, 24),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                JumpToMouse = true,
                ChangeSmall = 1000,
                ChangeLarge = 10000,
                ChangeLargeLarge = 60000,
                FloatValue = false,
                SliderWidthHigh = 3f * scaleY,
                SliderWidthLow = 3f * scaleY,
                SliderCapStart = LineCap.Round,
                SliderCapEnd = LineCap.Round,
                SliderColorHigh = new ColorLinearGradient(Color.FromArgb(54, 58, 66)),
                SliderColorLow = new ColorLinearGradient(Color.FromArgb(28, 201, 198), Color.FromArgb(56, 113, 138)),
                ThumbImage = Images.control_video_bar,
            };

            var lblTimer = new WImageLabel
            {
                Bounds = new Rectangle(panelControl.Width - 315, 11, 150, 24),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Color.FromArgb(205, 207, 210),
                Font = GlobalFonts.Font11,
            };
            // The label follows the form's Duration property one way; DataSourceUpdateMode.Never
            // stops any change flowing back.
            lblTimer.AddDataBinding(_ => _.Text, this, _ => _.Duration, true, DataSourceUpdateMode.Never);

            var btLoop = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                Bounds = new Rectangle(panelControl.Width - 160, 10, 26, 26),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.player_noloop_normal,
                HoverImage = Images.player_noloop_hover,
                DownImage = Images.player_noloop_down,
                NormalImageChecked = Images.player_loop_normal,
                HoverImageChecked = Images.player_loop_hover,
                DownImageChecked = Images.player_loop_down,
            };
            btLoop.CheckedChanged += (sender, args) => LoopPlay = ((CheckBox)sender).Checked;

            // Volume runs from 0 to 100 and starts at 100.
            _trackBarVolume = new WImageTrackBar
            {
                Bounds = new Rectangle(panelControl.Width - 125, 11, 110, 24),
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
                ThumbImage = Images.control_video_bar,
            };
            ToolTip.SetToolTip(_trackBarVolume, Lang.Get("volume"));

            panelControl.Controls.AddRange(new Control[] { _btPlay, btStop, _trackBarPlay, lblTimer, btLoop, _trackBarVolume });

            // The base form turns looping on when it loads; the button shows it.
            Load += (sender, args) => btLoop.Checked = LoopPlay;
            ResumeLayout();
            base.OnCreateControl();
        }

        /// <summary>
        /// _btPlay is null until OnCreateControl has run, so earlier changes only reach the base
        /// class. The button is checked only while playing, so both pause and stop show the play
        /// image and tooltip.
        /// </summary>
        protected override void OnPlayChanged(bool? oldValue, bool? newValue)
        {
            base.OnPlayChanged(oldValue, newValue);
            if (_btPlay != null)
            {
                _btPlay.InvokeIfRequired(new Action(() =>
                {
                    _btPlay.Checked = newValue == true;
                    ToolTip.SetToolTip(_btPlay, newValue == true ? Lang.Get("pause") : Lang.Get("play"));
                }));
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Space toggles play like the picture and button. Returning true marks the key
            // handled, so base processing does not act on it too.
            if (keyData == Keys.Space)
            {
                Play = Play != true;
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }
    }
}
