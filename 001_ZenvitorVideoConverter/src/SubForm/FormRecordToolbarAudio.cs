/*
 * Shows a small always-on-top recording toolbar with a title bar, a pause/resume toggle, a stop
 * button, system-sound and microphone volume sliders, and a public picture box for audio feedback.
 * OnCreateControl builds the whole layout and wires every handler through closures. Recorder
 * events from Rec feed a shared UpdateControls closure, which keeps the last paused state and
 * elapsed time and writes them into the form text that the title panel paints. Clicks call
 * RecordProcessor to pause, resume or stop, and slider moves reach the device selected in
 * RecordEnv through SetAudioVolume. Recorder and most language subscriptions are added on Load and
 * removed on FormClosed, so hiding the form with its close button leaves them attached.
 */
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.ScreenRecorder;
using Zenvitor.ScreenRecorder.Controls;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using log4net;

namespace Zenvitor.VideoConverter.SubForm
{
    internal class FormRecordToolbarAudio : WFormBase
    {
        /// <summary>
        /// Shared by all instances; only SetAudioVolume writes to it, when a device call throws.
        /// </summary>
        private static readonly ILog AnotarLogger = LogManager.GetLogger(typeof(FormRecordToolbarAudio));

        /// <summary>
        /// Only the starting size: the Load handler later recomputes Height from the title panel
        /// and the play button.
        /// </summary>
        protected override Size DefaultSize
        {
            get { return new Size(520, 124); }
        }

        public FormRecordToolbarAudio()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;

            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            TopMost = true;

            BackColor = Color.White;
            // Placeholder caption; UpdateControls replaces it with the state word and elapsed time
            // as recorder events arrive.
            Text = Lang.Get("RecRecordPaused");

            // Created in the constructor rather than in OnCreateControl so the readonly field
            // exists as soon as the form is constructed; it is placed in the toolbar later.
            AudioFeedbackControl = new WImagePictureBox { Dock = DockStyle.Fill, Margin = new Padding(0, 4, 0, 4) };
        }

        protected override void OnCreateControl()
        {
            // Layout is suspended while the nested tables and controls are added, and resumed once
            // the last one is in place.
            SuspendLayout();

            WImageTableLayoutPanel tableMain = new WImageTableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2 };
            // Row 0 is a fixed 30-pixel title strip; row 1 takes all remaining height for the
            // controls.
            tableMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            tableMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableMain.MouseDown += OnMouseDownHandler;
            tableMain.MouseMove += OnMouseMoveHandler;
            Controls.Add(tableMain);

            WImagePanel panelUp = new WImagePanel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(72, 84, 100), BorderColor = Color.FromArgb(85, 99, 118), BorderSides = AnchorStyles.Bottom };
            panelUp.MouseDown += OnMouseDownHandler;
            panelUp.MouseMove += OnMouseMoveHandler;
            panelUp.Paint += (sender, args) =>
            {
                var gUp = args.Graphics;
                gUp.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                // Drawing coordinates below are in unscaled pixels and are scaled through this
                // extension; ResetTransform undoes it after drawing.
                gUp.ScaleTransform(sender as Control);
                using (var bIcon = Icon.ToBitmap())
                    gUp.DrawImage(bIcon, new Rectangle(7, 7, 18, 18));
                using (var bWord = new SolidBrush(Color.FromArgb(216, 242, 254)))
                    gUp.DrawString(Text, GlobalFonts.Font12BoldFixed, bWord, new Point(30, 8));
                gUp.ResetTransform();
            };
            tableMain.Controls.Add(panelUp, 0, 0);

            WImageButton btMin = new WImageButton
            {
                TabStop = false,
                Bounds = new Rectangle(panelUp.Right - 29 - 28, panelUp.Top + 1, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.min_normal,
                DownImage = Images.min_down,
                HoverImage = Images.min_hover
            };
            btMin.Click += (sender, args) => { WindowState = FormWindowState.Minimized; };

            WImageButton btClose = new WImageButton
            {
                TabStop = false,
                Bounds = new Rectangle(panelUp.Right - 29, panelUp.Top + 1, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.close_normal,
                DownImage = Images.close_down,
                HoverImage = Images.close_hover
            };
            // Only hides the form, so FormClosed never fires here and the recorder and language
            // handlers stay subscribed.
            btClose.Click += (sender, args) => { Hide(); };

            panelUp.Controls.AddRange(new Control[] { btMin, btClose });

            WImageTableLayoutPanel tableControl = new WImageTableLayoutPanel { Dock = DockStyle.Fill, Margin = new Padding(2, 0, 2, 0), ColumnCount = 5 };
            tableControl.MouseDown += OnMouseDownHandler;
            tableControl.MouseMove += OnMouseMoveHandler;
            tableControl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableControl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableControl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableControl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // The four AutoSize columns hold the play button, stop button and two sliders; this
            // last column takes the leftover width for the feedback picture box.
            tableControl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tableMain.Controls.Add(tableControl, 0, 1);

            var btPlay = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                AutoCheck = false,
                TabStop = false,
                AcceptReturn = false,
                AcceptSpace = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 2, 0, 2),
                Width = 64,
                NormalImageChecked = Images.recording_pause,
                NormalImage = Images.recording_start,
                HoverImageChecked = Images.recording_pause_hover,
                HoverImage = Images.recording_start_hover,
                DisableImageChecked = Images.recording_pause.GrayImage(),
                DisableImage = Images.recording_start.GrayImage()
            };
            // Binds Text to Checked only to get a Format callback on every Checked change: it
            // picks the tooltip (checked means recording, so "pause") and then sets the value to
            // null so the button shows no text.
            btPlay.AddDataBinding(control => control.Text, btPlay, control => control.Checked, true, DataSourceUpdateMode.Never).Format +=
                (sender, args) =>
                {
                    ToolTip.SetToolTip(btPlay,
                        Convert.ToBoolean(args.Value)
                            ? Lang.Get("pause")
                            : Lang.Get("RecRecordResume"));
                    args.Value = null;
                };
            Lang.CurrentLanguageChangedEventHandler playTextChanged = (sender, args) =>
            {
                // Language events may come from another thread, so the tooltip update is
                // marshalled to the button's thread.
                btPlay.InvokeIfRequired(new Action(() =>
                {
                    ToolTip.SetToolTip(btPlay,
                        btPlay.Checked
                            ? Lang.Get("pause")
                            : Lang.Get("RecRecordResume"));
                }));
            };
            Lang.CurrentLanguageChanged += playTextChanged;
            // Removed on close because Lang holds the delegate, which would otherwise keep this
            // form and its controls alive.
            FormClosed += (sender, args) => Lang.CurrentLanguageChanged -= playTextChanged;
            tableControl.Controls.Add(btPlay, 0, 0);

            var btStop = new WImageButton
            {
                TabStop = false,
                AcceptReturn = false,
                AcceptSpace = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 2, 16, 2),
                Width = 64,
                NormalImage = Images.recording_stop,
                HoverImage = Images.recording_stop_hover,
                DisableImage = Images.recording_stop.GrayImage(),
            };
            tableControl.Controls.Add(btStop, 1, 0);


            ToolTip tooltip = new ToolTip(Components) { ShowAlways = true, ToolTipTitle = Lang.Get("RecRecordVolume") };
            // Keeps the volume tooltip title in the current language; the TextChanged-style
            // removal on FormClosed matches the other Lang subscriptions.
            Lang.CurrentLanguageChangedEventHandler volumeTitleChanged = (sender, args) => { tooltip.ToolTipTitle = Lang.Get("RecRecordVolume"); };
            Lang.CurrentLanguageChanged += volumeTitleChanged;
            FormClosed += (sender, args) => Lang.CurrentLanguageChanged -= volumeTitleChanged;
            var tkbSystemSound = new VolumeTrackbar
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Orientation = Orientation.Vertical,
                Minimum = 0,
                Maximum = 100,
            };
            // false selects the system-sound (playback) device; setting Value from the Load
            // handler also comes through here.
            tkbSystemSound.ValueChanged += (sender, args) => { SetAudioVolume((sender as TrackBar).Value, false); };
            tableControl.Controls.Add(tkbSystemSound, 2, 0);

            var tkbMicrophone = new VolumeTrackbar
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Orientation = Orientation.Vertical,
                Minimum = 0,
                Maximum = 100,
            };
            // true selects the microphone (recording) device.
            tkbMicrophone.ValueChanged += (sender, args) => { SetAudioVolume((sender as TrackBar).Value, true); };
            tableControl.Controls.Add(tkbMicrophone, 3, 0);

            AudioFeedbackControl.MouseDown += OnMouseDownHandler;
            AudioFeedbackControl.MouseMove += OnMouseMoveHandler;
            tableControl.Controls.Add(AudioFeedbackControl, 4, 0);

            ResumeLayout();


            // State captured by UpdateControls so that a call can change only the paused flag or
            // only the time.
            bool lastPaused = false;
            long lastTime = 0;
            // A null paused flag keeps the previous flag and a negative time keeps the previous
            // time. Example: UpdateControls(null, 3723456) with a paused flag of false gives
            // "<Recording>  01:02:03.456"; hours come from TotalHours, so 25 hours shows 25, not
            // 01.
            Action<bool?, long> UpdateControls = (paused, time) =>
            {
                lastPaused = paused ?? lastPaused;
                lastTime = time < 0 ? lastTime : time;
                var span = TimeSpan.FromMilliseconds(lastTime);
                // Checked is the inverse of paused, so the toggle shows the pause image while
                // recording.
                btPlay.Checked = !lastPaused;
                Text = string.Format("{4}  {0:D2}:{1:D2}:{2:D2}.{3:D3}", (int)span.TotalHours,
                    span.Minutes,
                    span.Seconds,
                    span.Milliseconds,
                    lastPaused ? Lang.Get("RecRecordPaused") : Lang.Get("RecRecordRecording"));
            };
            // Each recorder handler may be raised off the UI thread, so every one marshals to the
            // form's thread before touching controls.
            Rec.onStartEventHandler OnRecStart =
                id => this.InvokeIfRequired(new Action(() =>
                {
                    // Re-enables the buttons that a stop click disables.
                    btPlay.Disabled = btStop.Disabled = false;
                    UpdateControls(false, -1);
                }));
            // Any recorder error closes the form, which also runs the FormClosed unsubscriptions.
            Rec.onErrorEventHandler OnRecError = (id, code, message) => { this.InvokeIfRequired(new Action(Close)); };
            Rec.onRecordingEventHandler OnRecRecording =
                (id, millisecond) => this.BeginInvokeIfRequired(new Action(() => UpdateControls(null, millisecond)));
            Rec.onPausedEventHandler OnRecPaused = (id, millisecond) => this.InvokeIfRequired(new Action(() => UpdateControls(true, millisecond)));
            Rec.onResumeEventHandler OnRecResumed = id => this.InvokeIfRequired(new Action(() => UpdateControls(false, -1)));
            // Shows the final time and closes the form when recording stops.
            Rec.onStoppingEventHandler OnRecStopping = (id, type, outputFile, millisecond) => this.InvokeIfRequired(new Action(() =>
            {
                UpdateControls(false, millisecond);
                Close();
            }));

            btPlay.Click += (sender, args) =>
            {
                var cbx = (sender as CheckBox);
                // Returns if AutoCheck is on, since the framework would then toggle the state in
                // addition to this handler.
                if (cbx == null || cbx.AutoCheck)
                    return;

                // Checked means recording is running: update the caption to paused first, then ask
                // the recorder to pause, then clear the toggle.
                if (cbx.CheckState == CheckState.Checked)
                {
                    UpdateControls(true, -1);
                    RecordProcessor.PauseRecording();
                    cbx.CheckState = CheckState.Unchecked;
                }
                else
                {
                    UpdateControls(false, -1);
                    RecordProcessor.ResumeRecording();
                    cbx.CheckState = CheckState.Checked;
                }
            };
            btStop.Click += (sender, args) =>
            {
                // Both buttons stay disabled until the recorder raises onStart again.
                btPlay.Disabled = btStop.Disabled = true;
                RecordProcessor.StopRecording();
            };
            Load += (sender, args) =>
            {
                try
                {
                    // Uses the play button's 64-pixel Width as the control row height, plus its
                    // vertical margins, so the row fits a square button under the title strip.
                    Height = panelUp.Height + btPlay.Width + btPlay.Margin.Top + btPlay.Margin.Bottom;
                    // A slider is shown and enabled only when RecordEnv uses its device: System or
                    // Both for system sound, Microphone or Both for the microphone.
                    tkbSystemSound.Visible = tkbSystemSound.Enabled = RecordEnv.UsingAudioInput == enumAudioInput.System ||
                                                                      RecordEnv.UsingAudioInput == enumAudioInput.Both;
                    tkbMicrophone.Visible = tkbMicrophone.Enabled = RecordEnv.UsingAudioInput == enumAudioInput.Microphone ||
                                                                    RecordEnv.UsingAudioInput == enumAudioInput.Both;
                    // Values are read only for enabled sliders, and setting them fires
                    // ValueChanged, which writes the same volume back to the device.
                    if (tkbSystemSound.Enabled)
                        tkbSystemSound.Value = GetAudioVolume(false);
                    // Failures while reading volumes are swallowed by the empty catch, so the
                    // recorder events below are subscribed either way.
                    if (tkbMicrophone.Enabled)
                        tkbMicrophone.Value = GetAudioVolume(true);
                }
                catch
                {
                }

                // Subscribed on Load and removed on FormClosed, so a closed form no longer
                // receives recorder callbacks.
                Rec.onStart += OnRecStart;
                Rec.onError += OnRecError;
                Rec.onRecording += OnRecRecording;
                Rec.onPaused += OnRecPaused;
                Rec.onResume += OnRecResumed;
                Rec.onStopping += OnRecStopping;
            };
            FormClosed += (sender, args) =>
            {
                Rec.onStart -= OnRecStart;
                Rec.onError -= OnRecError;
                Rec.onRecording -= OnRecRecording;
                Rec.onPaused -= OnRecPaused;
                Rec.onResume -= OnRecResumed;
                Rec.onStopping -= OnRecStopping;
            };

            // The title strip draws Text itself, so it has to be repainted whenever the caption
            // changes.
            TextChanged += (sender, args) => { panelUp.Invalidate(); };

            // Sets the language-dependent tooltips; called on Load and again on each language
            // change.
            Action LoadText = () =>
            {
                ToolTip.SetToolTip(btMin, Lang.Get("main_tip_min"));
                ToolTip.SetToolTip(btClose, Lang.Get("main_tip_close"));
                ToolTip.SetToolTip(btStop, Lang.Get("stop"));
                ToolTip.SetToolTip(tkbSystemSound, Lang.Get("RecRecordSystemSound"));
                ToolTip.SetToolTip(tkbMicrophone, Lang.Get("RecRecordMicrophone"));
            };
            Lang.CurrentLanguageChangedEventHandler textChanged = delegate { LoadText(); };
            Load += (sender, args) =>
            {
                // Added on Load and removed on FormClosed, as the recorder events are.
                Lang.CurrentLanguageChanged += textChanged;
                LoadText();
            };
            FormClosed += (sender, args) => Lang.CurrentLanguageChanged -= textChanged;

            // Lets the base class finish control creation after the layout and handlers are in
            // place.
            base.OnCreateControl();
        }


        /// <summary>
        /// Returns 0 for a device that the current audio input does not use. Otherwise it unmutes a
        /// muted device before reading its volume, clamped to 0..100, so the slider never shows a
        /// muted device as live.
        /// </summary>
        internal static int GetAudioVolume(bool getMicrophone)
        {
            if (RecordEnv.UsingAudioInput == enumAudioInput.None ||
                (getMicrophone && RecordEnv.UsingAudioInput == enumAudioInput.System) ||
                (!getMicrophone && RecordEnv.UsingAudioInput == enumAudioInput.Microphone))
                return 0;
            // The microphone maps to the Recording device type and system sound to Playback.
            enumAudioDeviceType type = getMicrophone ? enumAudioDeviceType.Recording : enumAudioDeviceType.Playback;
            var device = (getMicrophone) ? RecordEnv.UsingMicrophoneDevice : RecordEnv.UsingSystemSoundDevice;

            if (RecAudio.MuteGet(type, device))
                RecAudio.MuteSet(type, false, device);

            return RecAudio.VolumeGet(type, device).EnsureRange(0, 100);
        }

        /// <summary>
        /// Volumes outside 0..100 and devices not used by the current audio input are ignored
        /// without a device call.
        /// </summary>
        internal static void SetAudioVolume(int volume, bool setMicrophone)
        {
            if (volume < 0 || volume > 100)
                return;
            if (RecordEnv.UsingAudioInput == enumAudioInput.None ||
                (setMicrophone && RecordEnv.UsingAudioInput == enumAudioInput.System) ||
                (!setMicrophone && RecordEnv.UsingAudioInput == enumAudioInput.Microphone))
                return;

            // A failing device call is logged rather than thrown, so a slider move never raises
            // out of the ValueChanged handler.
            try
            {
                if (setMicrophone)
                    RecAudio.VolumeSet(enumAudioDeviceType.Recording, volume, RecordEnv.UsingMicrophoneDevice);
                else
                    RecAudio.VolumeSet(enumAudioDeviceType.Playback, volume, RecordEnv.UsingSystemSoundDevice);
            }
            catch (Exception ex)
            {
                // The second placeholder receives the current method's name, "SetAudioVolume".
                AnotarLogger.ErrorFormat(@"Method: 'Void SetAudioVolume(Int32, Boolean)'. {0}, {1}, {2}",
                                 "AudioRecControlForm"
                                 , System.Reflection.MethodBase.GetCurrentMethod().Name //方法名  
                                 , String.Format("Error in setting volume, {0}.", ex.Message)); //异常信息
            }
        }

        /// <summary>
        /// Public so other code can reach the picture box; it fills the last toolbar column and
        /// uses the same mouse-down and mouse-move handlers as the panels.
        /// </summary>
        public readonly PictureBox AudioFeedbackControl;
    }
}
