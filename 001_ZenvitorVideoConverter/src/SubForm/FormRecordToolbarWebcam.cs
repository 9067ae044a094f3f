/*
 * Shows a single webcam window that previews a chosen camera and records it, with a live
 * elapsed-time caption. The static Instance creates the form on demand, and FormClosed resets it
 * so the next ShowForm builds a fresh window. OnCreateControl builds every control as a local and
 * wires all behaviour through closures. Picking a camera sets SelectedWebCamDevice, whose change
 * event moves the preview, refills the resolution list and picks a default. Picking a resolution
 * calls ChangeResolution. The play and stop buttons drive RecordProcessor, and the global Rec
 * events that report back are subscribed on Load and removed on FormClosed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.ScreenRecorder;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.SubForm
{
    /// <summary>
    /// Every control except the form itself is a local inside OnCreateControl, so later behaviour
    /// can only be changed by editing the lambdas there.
    /// </summary>
    internal class FormRecordToolbarWebcam : WFormBase
    {
        #region Static
        /// <summary>
        /// Holds the one live window. FormClosed sets it back to null, so a closed form is never
        /// reused.
        /// </summary>
        private static FormRecordToolbarWebcam _instance;

        private static FormRecordToolbarWebcam Instance
        {
            // A synchronized static accessor locks on the type, so two threads reading Instance at
            // once cannot each construct a form.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _instance ?? (_instance = new FormRecordToolbarWebcam()); }
        }

        /// <summary>
        /// Creates the window if none exists, then shows and activates it with the given owner.
        /// </summary>
        public static void ShowForm(IWin32Window owner = null)
        {
            Instance.ShowActivate(owner, false);
        }

        /// <summary>
        /// Returns null when no window exists, either because it was never shown or because it has
        /// closed. It also returns null when the window is open but recording was never started,
        /// because StartedRecord is only assigned when play starts a recording.
        /// </summary>
        public static IRecord Record
        {
            get { return _instance != null ? _instance.StartedRecord : null; }
        }

        /// <summary>
        /// Raised from the play button only after RecordProcessor.StartRecording returns true. The
        /// sender is the form instance.
        /// </summary>
        public static event EventHandler OnRecordStarted;
        #endregion

        #region Override
        /// <summary>
        /// Load copies this starting size into MinimumSize, so the window can grow but never shrink
        /// below 720x520.
        /// </summary>
        protected override Size DefaultSize
        {
            get { return new Size(720, 520); }
        }
        #endregion

        /// <summary>
        /// Private notification used inside OnCreateControl. Its args carry both the old and the
        /// new device, so the handler can stop the previous preview.
        /// </summary>
        private event EventHandler<SelectedWebcamChangedEventArgs> SelectedWebCamDeviceChanged;
        private event EventHandler SelectedDeviceProptertyChanged;

        private WebCamDevice _selectedWebCamDevice;
        /// <summary>
        /// The change event fires only when the reference actually changes. Assigning the same
        /// device again does nothing, so its preview is not restarted.
        /// </summary>
        private WebCamDevice SelectedWebCamDevice
        {
            get { return _selectedWebCamDevice; }
            set
            {
                if (!ReferenceEquals(_selectedWebCamDevice, value))
                {
                    var old = _selectedWebCamDevice;
                    _selectedWebCamDevice = value;

                    var handler = SelectedWebCamDeviceChanged;
                    if (handler != null)
                        handler(this, new SelectedWebcamChangedEventArgs(old, SelectedWebCamDevice));
                }
            }
        }

        private WebCamDevice.DeviceProperty _selectedDevicePropterty;
        /// <summary>
        /// Setting this raises SelectedDeviceProptertyChanged, whose handler switches the camera
        /// resolution. Assigning null still raises the event, but the handler ignores null.
        /// </summary>
        private WebCamDevice.DeviceProperty SelectedDevicePropterty
        {
            get { return _selectedDevicePropterty; }
            set
            {
                if (!ReferenceEquals(_selectedDevicePropterty, value))
                {
                    _selectedDevicePropterty = value;

                    var handler = SelectedDeviceProptertyChanged;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Replaced with a new record object on each fresh start, and kept after stopping until the
        /// form closes.
        /// </summary>
        public IRecord StartedRecord { get; private set; }

        /// <summary>
        /// True from Rec.onStart until onError or onStopping. While it is true, the combo box
        /// handlers ignore selection changes, and the play button resumes instead of starting a new
        /// record.
        /// </summary>
        private bool _recording;

        /// <summary>
        /// Private, so the only way to obtain the form is the Instance accessor.
        /// </summary>
        private FormRecordToolbarWebcam()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;

            BackColor = Color.White;
            Text = Lang.Get("RecRecordWebCamera");
        }

        /// <summary>
        /// Builds the UI, then wires handlers in a set order. Layout is suspended while the
        /// controls are added, and base.OnCreateControl runs last.
        /// </summary>
        protected override void OnCreateControl()
        {
            SuspendLayout();

            // Two rows: a fixed 30-pixel caption strip and the content area below it. Every
            // non-interactive surface gets the same OnMouseDownHandler/OnMouseMoveHandler pair.
            var tlpMain = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 2
            };
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tlpMain.MouseDown += OnMouseDownHandler;
            tlpMain.MouseMove += OnMouseMoveHandler;
            Controls.Add(tlpMain);
            #region PanelUp

            var panelUp = new WImagePanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(72, 84, 100),
                BorderColor = Color.FromArgb(85, 99, 118),
                BorderSides = AnchorStyles.Bottom
            };
            panelUp.MouseDown += OnMouseDownHandler;
            panelUp.MouseMove += OnMouseMoveHandler;
            // The caption strip draws the form icon and the current Text itself. The TextChanged
            // handler invalidates this panel, so each elapsed-time update to Text repaints here.
            panelUp.Paint += (sender, args) =>
            {
                var g = args.Graphics;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.ScaleTransform(sender as Control);
                using (var bitmap = Icon.ToBitmap())
                    g.DrawImage(bitmap, new Rectangle(7, 7, 18, 18));
                using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                    g.DrawString(Text, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                g.ResetTransform();
            };
            tlpMain.Controls.Add(panelUp, 0, 0);
            // The 84x28 box sits 2 pixels in from the strip's right edge and is anchored there, so
            // it follows resizing. It has three equal columns; column 0 stays empty, and the
            // minimize and close buttons fill columns 1 and 2.
            var tlpLeftCorner = new WImageTableLayoutPanel
            {
                Bounds = new Rectangle(panelUp.Width - 84 - 2, 2, 84, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                ColumnCount = 3
            };
            tlpLeftCorner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tlpLeftCorner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tlpLeftCorner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tlpLeftCorner.MouseDown += OnMouseDownHandler;
            tlpLeftCorner.MouseMove += OnMouseMoveHandler;
            panelUp.Controls.Add(tlpLeftCorner);
            var btMin = new WImageButton
            {
                Dock = DockStyle.Fill,
                NormalImage = Images.min_normal,
                DownImage = Images.min_down,
                HoverImage = Images.min_hover
            };
            btMin.Click += (sender, args) => { WindowState = FormWindowState.Minimized; };
            tlpLeftCorner.Controls.Add(btMin, 1, 0);
            var btClose = new WImageButton
            {
                Dock = DockStyle.Fill,
                NormalImage = Images.close_normal,
                DownImage = Images.close_down,
                HoverImage = Images.close_hover
            };
            btClose.Click += (sender, args) => Close();
            tlpLeftCorner.Controls.Add(btClose, 2, 0);
            #endregion
            // Row 0 is the preview spanning all seven columns. Row 1 is the connect tip, row 2
            // holds the camera picker, settings and audio meter, and row 3 holds the resolution
            // picker, play and stop. Column 3 is the stretching gap between the left and right
            // groups.
            var tlpContent = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 0, 0, 4),
                ColumnCount = 7,
                RowCount = 4
            };
            tlpContent.MouseDown += OnMouseDownHandler;
            tlpContent.MouseMove += OnMouseMoveHandler;
            tlpContent.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tlpContent.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlpContent.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
            tlpContent.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200));
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160));
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpMain.Controls.Add(tlpContent, 0, 1);
            var picCameraBg = new WImagePictureBox
            {
                Dock = DockStyle.Fill,
                BackColor = Color.Black,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Image = Images.recording_connect_webcam
            };
            picCameraBg.MouseDown += OnMouseDownHandler;
            picCameraBg.MouseMove += OnMouseMoveHandler;
            tlpContent.Controls.Add(picCameraBg, 0, 0);
            tlpContent.SetColumnSpan(picCameraBg, 7);

            // Stays hidden until a device scan finds cameras. The selected device gets it as its
            // WebcamPlayer, so the preview draws inside the black picture box.
            var ucCamPlayer = new UCWebcamPlayer
            {
                Dock = DockStyle.Fill,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Transparent = true,
                Visible = false
            };
            picCameraBg.Controls.Add(ucCamPlayer);
            var lblConnectCam = new WImageLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(0, 12, 0, 4),
                ForeColor = Color.FromArgb(255, 128, 0),
                TextAlign = ContentAlignment.MiddleCenter,
            };
            lblConnectCam.MouseDown += OnMouseDownHandler;
            lblConnectCam.MouseMove += OnMouseMoveHandler;
            tlpContent.Controls.Add(lblConnectCam, 0, 1);
            tlpContent.SetColumnSpan(lblConnectCam, 7);
            var lblSelCam = new WImageLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(8, 8, 8, 0),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
            };
            lblSelCam.MouseDown += OnMouseDownHandler;
            lblSelCam.MouseMove += OnMouseMoveHandler;
            tlpContent.Controls.Add(lblSelCam, 0, 2);

            var comboBoxSelCam = new ComboBox
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 14, 0, 0),
                Padding = Padding.Empty,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // Ignored while recording, so the recorded camera cannot be switched. An index of -1
            // maps to null, which stops the old preview and clears the resolution list.
            comboBoxSelCam.SelectedIndexChanged += (sender, args) =>
            {
                var comboBox = sender as ComboBox;
                if (comboBox != null && !_recording)
                    SelectedWebCamDevice = comboBox.SelectedIndex != -1 ? comboBox.SelectedItem as WebCamDevice : null;
            };
            tlpContent.Controls.Add(comboBoxSelCam, 1, 2);
            var btSettings = new WImageButton
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 8, 0, 0),
                Width = 24,
                NormalImage = Images.recording_options,
                HoverImage = Images.recording_options_hover,
                DownImage = Images.recording_options_down
            };
            // Opens the device's own property page with this form as owner. Nothing happens when
            // no camera is selected.
            btSettings.Click += (sender, args) =>
            {
                if (SelectedWebCamDevice != null)
                    SelectedWebCamDevice.DisplayPropertyPage(this);
            };
            tlpContent.Controls.Add(btSettings, 2, 2);
            var picAudioShow = new WImagePictureBox
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 0, 4, 0)
            };
            picAudioShow.MouseDown += OnMouseDownHandler;
            picAudioShow.MouseMove += OnMouseMoveHandler;
            // Spans columns 4 to 6 of row 2. It becomes visible only at record start, and only
            // when an audio input is configured.
            tlpContent.Controls.Add(picAudioShow, 4, 2);
            tlpContent.SetColumnSpan(picAudioShow, 3);
            var lblOutputReso = new WImageLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(8, 0, 8, 0),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
            };
            lblOutputReso.MouseDown += OnMouseDownHandler;
            lblOutputReso.MouseMove += OnMouseMoveHandler;
            tlpContent.Controls.Add(lblOutputReso, 0, 3);

            var comboBoxOutputReso = new ComboBox
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 10, 0, 0),
                Padding = Padding.Empty,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // Ignored while recording or when no camera is selected, so the resolution cannot
            // change mid-record.
            comboBoxOutputReso.SelectedIndexChanged += (sender, args) =>
            {
                var comboBox = sender as ComboBox;
                if (comboBox != null && !_recording && SelectedWebCamDevice != null)
                    SelectedDevicePropterty = comboBox.SelectedItem as WebCamDevice.DeviceProperty;
            };
            tlpContent.Controls.Add(comboBoxOutputReso, 1, 3);
            // Three states encode the recorder phase. Indeterminate means not started, Unchecked
            // means recording (showing the pause image), and Checked means paused (showing the
            // start image). AutoCheck is off, so only the Click handler changes the state.
            var btPlay = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                AutoCheck = false,
                ThreeState = true,
                AcceptReturn = false,
                AcceptSpace = false,
                CheckState = CheckState.Indeterminate,
                Dock = DockStyle.Fill,
                Width = 48,
                NormalImage = Images.recording_pause,
                NormalImageChecked = Images.recording_start,
                HoverImage = Images.recording_pause_hover,
                HoverImageChecked = Images.recording_start_hover,
                DisableImage = Images.recording_pause.GrayImage(),
                DisableImageChecked = Images.recording_start.GrayImage()
            };
            // The binding from Text to CheckState works as a change hook. Each time CheckState
            // changes, Format updates the tooltip, then sets the value to null so the button never
            // displays text. Never mode stops Text from being written back to CheckState.
            btPlay.AddDataBinding(control => control.Text, btPlay, control => control.CheckState, true
                , DataSourceUpdateMode.Never).Format
                += (sender, args) =>
                {
                    ToolTip.SetToolTip(btPlay, (CheckState)args.Value == CheckState.Checked
                        ? Lang.Get("RecRecordResume") : (CheckState)args.Value == CheckState.Unchecked
                            ? Lang.Get("pause") : Lang.Get("RecRecordRecord"));
                    args.Value = null;
                };
            // Recomputes the same tooltip from the current state after a language switch,
            // marshalled onto the UI thread. It is removed on FormClosed so the static Lang event
            // does not keep a closed form referenced.
            Lang.CurrentLanguageChangedEventHandler playTextChanged = (sender, args) => btPlay.InvokeIfRequired(new Action(() =>
            {
                ToolTip.SetToolTip(btPlay, btPlay.CheckState == CheckState.Checked
                    ? Lang.Get("RecRecordResume") : btPlay.CheckState == CheckState.Unchecked
                        ? Lang.Get("pause") : Lang.Get("RecRecordRecord"));
            }));
            Lang.CurrentLanguageChanged += playTextChanged;
            FormClosed += (sender, args) => Lang.CurrentLanguageChanged -= playTextChanged;
            tlpContent.Controls.Add(btPlay, 5, 3);
            var btStop = new WImageButton
            {
                AcceptReturn = false,
                AcceptSpace = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 0, 4, 0),
                Width = 48,
                NormalImage = Images.recording_stop,
                HoverImage = Images.recording_stop_hover,
                DisableImage = Images.recording_stop.GrayImage()
            };
            tlpContent.Controls.Add(btStop, 6, 3);
            ResumeLayout();
            #region Event
            // Play stays disabled after a camera change until the new device reports ready. The
            // handler is detached from the old device so a stale device cannot re-enable play.
            WebCamDevice.onDeviceReadyEventHandler handlerOnDeviceReady = device => btPlay.Disabled = false;
            // Order matters: stop and unhook the old preview, disable the buttons, start the new
            // preview, then rebuild the resolution list. Setting SelectedIndex at the end triggers
            // the resolution handler, which applies the chosen mode.
            SelectedWebCamDeviceChanged += (sender, args) =>
            {
                var oldDevice = args.OldData;
                var newDevice = args.NewData;

                if (oldDevice != null)
                {
                    WebcamProcessor.StopWebcamDevicePreview(oldDevice);
                    oldDevice.onDeviceReady -= handlerOnDeviceReady;
                }

                btPlay.Disabled = true;
                btStop.Disabled =
                    btSettings.Disabled = true;
                if (newDevice != null)
                {
                    btSettings.Disabled = false;
                    newDevice.WebcamPlayer = ucCamPlayer;
                    WebcamProcessor.StartWebcamDevicePreview(newDevice);
                    newDevice.onDeviceReady += handlerOnDeviceReady;
                }

                comboBoxOutputReso.BeginUpdate();
                try
                {
                    comboBoxOutputReso.Items.Clear();
                    if (newDevice != null)
                        comboBoxOutputReso.Items.AddRange(
                            newDevice.DeviceProperties.Cast<object>().ToArray());
                }
                finally
                {
                    comboBoxOutputReso.EndUpdate();
                }

                comboBoxOutputReso.Enabled = comboBoxOutputReso.Items.Count > 0;
                // Picks the mode whose pixel area is nearest to 640x480 (307200). For example,
                // 320x240 differs by 230400, 800x600 by 172800 and 1280x720 by 614400, so 800x600
                // wins. OrderBy is stable, so on a tie the earlier listed mode is chosen.
                if (comboBoxOutputReso.Items.Count > 0)
                    comboBoxOutputReso.SelectedIndex = comboBoxOutputReso.Items.OfType<WebCamDevice.DeviceProperty>().Select(
                            (device, index) => new { index, Value = Math.Abs(device.FrameSize.Width * device.FrameSize.Height - 640 * 480) })
                        .OrderBy(item => item.Value).Select(item => item.index).FirstOrDefault();
            };
            // Forwards the chosen mode's Index to the device. The device is non-null here because
            // the resolution combo handler checks for it before assigning.
            SelectedDeviceProptertyChanged += (sender, args) =>
            {
                if (SelectedDevicePropterty != null)
                    SelectedWebCamDevice.ChangeResolution(SelectedDevicePropterty.Index);
            };

            // Cached between calls so that partial updates keep the other half. A null paused
            // value keeps the last pause flag, and a negative time keeps the last elapsed time.
            var lastPaused = false;
            var lastTime = 0L;
            Action<bool?, long> UpdateControls = (paused, time) =>
            {
                lastPaused = paused ?? lastPaused;
                lastTime = time < 0 ? lastTime : time;
                var ts = TimeSpan.FromMilliseconds(lastTime);
                // The status word comes first, then the time. For example, (null, 3723456) shows
                // "Recording  01:02:03.456". Because hours come from TotalHours, times over a day
                // show 24 or more rather than wrapping.
                Text = string.Format(@"{4}  {0:D2}:{1:D2}:{2:D2}.{3:D3}"
                , (int)ts.TotalHours, ts.Minutes, ts.Seconds, ts.Milliseconds
                , lastPaused ? Lang.Get("RecRecordPaused") : Lang.Get("RecRecordRecording"));
            };
            // These handlers react to the global recorder and do not check the record id they
            // receive. Each one marshals onto the UI thread before touching controls.
            Rec.onStartEventHandler OnRecStart = id => this.InvokeIfRequired(new Action(() =>
            {
                _recording = true;
                btPlay.Disabled = btStop.Disabled = false;
                UpdateControls(false, -1);
            }));
            // Returns the form to a startable state: play is enabled, stop is disabled, and both
            // pickers are enabled again.
            Rec.onErrorEventHandler OnRecError = (id, code, message) => this.InvokeIfRequired(new Action(() =>
            {
                _recording = false;
                btPlay.Disabled = false;
                btStop.Disabled = true;
                UpdateControls(false, -1);
                comboBoxSelCam.Enabled = comboBoxOutputReso.Enabled = true;
            }));
            // Progress ticks are frequent, so they use BeginInvoke and do not block the recorder's
            // thread waiting for the UI. The other events wait with Invoke.
            Rec.onRecordingEventHandler OnRecRecording = (id, millisecond) => this.BeginInvokeIfRequired(new Action(() => UpdateControls(null, millisecond)));
            Rec.onPausedEventHandler OnRecPaused = (id, millisecond) => this.InvokeIfRequired(new Action(() => UpdateControls(true, millisecond)));
            Rec.onResumeEventHandler OnRecResumed = id => this.InvokeIfRequired(new Action(() => UpdateControls(false, -1)));
            // Shows the final time, then closes. _recording is cleared first, so the stop click
            // fired from FormClosing does not call StopRecording a second time.
            Rec.onStoppingEventHandler OnRecStopping = (id, type, outputFile, millisecond) => this.InvokeIfRequired(new Action(() =>
            {
                _recording = false;
                UpdateControls(false, millisecond);
                Close();
            }));
            // Indeterminate (never started) and Checked (paused) both go down the start/resume
            // path. Unchecked (recording) pauses. The caption is updated before the recorder call,
            // so the displayed status changes immediately.
            btPlay.Click += (sender, args) =>
            {
                var checkBox = sender as CheckBox;
                if (checkBox != null && !checkBox.AutoCheck)
                {
                    if (checkBox.CheckState != CheckState.Unchecked)
                    {
                        UpdateControls(false, -1);
                        if (_recording)
                        {
                            RecordProcessor.ResumeRecording();
                            checkBox.CheckState = CheckState.Unchecked;
                        }
                        else
                        {
                            // Uses the combo's current item rather than SelectedWebCamDevice. With
                            // no camera selected the click does nothing and the state stays
                            // Indeterminate.
                            var device = comboBoxSelCam.SelectedItem as WebCamDevice;
                            if (device == null) return;
                            picAudioShow.Visible = RecordEnv.UsingAudioInput != enumAudioInput.None;
                            StartedRecord = RecordFactory.CreateRecord(enumRecType.Webcam);
                            StartedRecord.RecOptions.WebcamDevice = device;
                            if (picAudioShow.Visible)
                            {
                                // A spectrum meter is drawn into picAudioShow using the configured
                                // band colour and Color.Empty for peaks.
                                StartedRecord.RecOptions.AudioFeedbackType = enumAudioFeedback.Spectrum;
                                StartedRecord.RecOptions.AudioFeedbackDisplayBox = picAudioShow;
                                StartedRecord.RecOptions.AudioFeedbackBandsColor = Color.FromArgb(11, 145, 212);
                                StartedRecord.RecOptions.AudioFeedbackPeaksColor = Color.Empty;
                            }
                            StartedRecord.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName();
                            // If StartRecording returns false, the pickers stay enabled, the state
                            // remains Indeterminate and OnRecordStarted is not raised.
                            if (RecordProcessor.StartRecording(StartedRecord))
                            {
                                comboBoxSelCam.Enabled = comboBoxOutputReso.Enabled = false;
                                checkBox.CheckState = CheckState.Unchecked;

                                var handler = OnRecordStarted;
                                if (handler != null)
                                    handler(this, EventArgs.Empty);
                            }
                        }
                    }
                    else
                    {
                        UpdateControls(true, -1);
                        RecordProcessor.PauseRecording();
                        checkBox.CheckState = CheckState.Checked;
                    }
                }
            };
            // Both buttons are disabled at once to block repeat clicks until onStopping closes the
            // form. The click does nothing when not recording.
            btStop.Click += (sender, args) =>
            {
                if (_recording)
                {
                    btPlay.Disabled = btStop.Disabled = true;
                    RecordProcessor.StopRecording();
                }
            };

            // Rescans the cameras and refills the picker. With cameras found, index 0 is selected,
            // which fires the selection handler and starts that camera's preview. With none, the
            // player is hidden and the connect tip is shown. Enabled here is separate from the
            // Disabled flags set by the device and record handlers.
            RecWebcam.onWebcamDeviceStateChangedEventHandler RefreshWebCamDevices = () =>
            {
                RecWebcam.Refresh();
                comboBoxSelCam.BeginUpdate();
                try
                {
                    comboBoxSelCam.Items.Clear();
                    comboBoxSelCam.Items.AddRange(RecordEnv.WebCamDevices.Cast<object>().ToArray());
                }
                finally
                {
                    comboBoxSelCam.EndUpdate();
                }

                if (comboBoxSelCam.Items.Count > 0)
                {
                    comboBoxSelCam.Enabled = comboBoxOutputReso.Enabled = true;
                    comboBoxSelCam.SelectedIndex = 0;
                    lblConnectCam.Visible = false;
                    ucCamPlayer.Visible = true;
                    btPlay.Enabled = true;
                    btStop.Enabled = true;
                    btSettings.Enabled = true;
                }
                else
                {
                    comboBoxSelCam.Enabled = comboBoxOutputReso.Enabled = false;
                    lblConnectCam.Visible = true;
                    ucCamPlayer.Visible = false;
                    btPlay.Enabled = false;
                    btStop.Enabled = false;
                    btSettings.Enabled = false;
                }
            };
            // Clicking the preview or the tip rescans only while the tip is visible, meaning the
            // last scan found no camera.
            var ClickEvent = new EventHandler((sender, args) =>
            {
                if (lblConnectCam.Visible)
                    RefreshWebCamDevices();
            });
            ucCamPlayer.Click += ClickEvent;
            lblConnectCam.Click += ClickEvent;

            // Static recorder and device events are hooked on Load rather than at creation, and
            // are paired with the removals in FormClosed. The first device scan runs after the
            // hooks are in place.
            Load += (sender, args) =>
            {
                MinimumSize = Size;

                RecWebcam.onWebcamDeviceStateChanged += RefreshWebCamDevices;
                Rec.onStart += OnRecStart;
                Rec.onError += OnRecError;
                Rec.onRecording += OnRecRecording;
                Rec.onPaused += OnRecPaused;
                Rec.onResume += OnRecResumed;
                Rec.onStopping += OnRecStopping;

                RefreshWebCamDevices();
            };
            // Clearing _instance makes Record return null and lets ShowForm build a new window.
            // The preview of whichever camera is still selected is stopped, even when that is
            // null.
            FormClosed += (sender, args) =>
            {
                _instance = null;

                RecWebcam.onWebcamDeviceStateChanged -= RefreshWebCamDevices;
                Rec.onStart -= OnRecStart;
                Rec.onError -= OnRecError;
                Rec.onRecording -= OnRecRecording;
                Rec.onPaused -= OnRecPaused;
                Rec.onResume -= OnRecResumed;
                Rec.onStopping -= OnRecStopping;

                WebcamProcessor.StopWebcamDevicePreview(SelectedWebCamDevice);
            };
            // Closing the window while recording asks the recorder to stop. The close is not held
            // back waiting for the stop to finish.
            FormClosing += (sender, args) => btStop.PerformClick();

            TextChanged += (sender, args) => panelUp.Invalidate();
            // Applies all language-dependent labels and tooltips. It runs once on Load and again
            // on each language change until the form closes.
            Action LoadText = () =>
            {
                lblConnectCam.Text = Lang.Get("RecRecordConnectCameraTip");
                lblSelCam.Text = Lang.Get("RecRecordSelectCamera") + @":";
                lblOutputReso.Text = Lang.Get("RecRecordOutputResolution") + @":";
                ToolTip.SetToolTip(btMin, Lang.Get("main_tip_min"));
                ToolTip.SetToolTip(btClose, Lang.Get("main_tip_close"));
                ToolTip.SetToolTip(btSettings, Lang.Get("settings"));
                ToolTip.SetToolTip(btStop, Lang.Get("stop"));
            };
            Lang.CurrentLanguageChangedEventHandler textChanged = (_s, _a) => LoadText();
            Load += (sender, args) =>
            {
                Lang.CurrentLanguageChanged += textChanged;
                LoadText();
            };
            FormClosed += (sender, args) => Lang.CurrentLanguageChanged -= textChanged;
            #endregion
            base.OnCreateControl();
        }

        public class SelectedWebcamChangedEventArgs : DataChangedEventArgs<WebCamDevice, WebCamDevice>
        {
            public SelectedWebcamChangedEventArgs(WebCamDevice oldData = null, WebCamDevice newData = null) : base(oldData, newData) { }
        }
    }
}
