/*
 * A full-screen, topmost, colour-keyed overlay that marks the region being recorded, optionally
 * runs a countdown first, keeps a recording toolbar next to the region, hosts a webcam preview box
 * and lets the user drag the region while recording. The constructor spans the form over all
 * screens, builds the toolbar and subscribes to the Rec recorder events. SetRecRegion turns screen
 * coordinates into client coordinates, and the RecRegion setter then updates the animated border,
 * the toolbar and the camera box. OnShown starts a one-second countdown that ends by placing the
 * toolbar and raising CountdownFinished. The Rec event handlers pass their UI work to
 * InvokeIfRequired; stop or error unsubscribes and calls DoClose.
 */
using System;
using System.Linq;
using System.Threading;

namespace Zenvitor.VideoConverter.SubForm.RecordForms
{
    using Zenvitor.Infrastructure.Extension;
    using Zenvitor.ScreenRecorder;
    using Zenvitor.ScreenRecorder.Drawing;
    using Zenvitor.Utils.Record;
    using log4net;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    internal class RecBackgroundForm : Zenvitor.ScreenRecorder.BaseForms.BaseForm
    {
        /// <summary>
        /// Logger used by the Rec event handlers and the camera-box visibility handler.
        /// </summary>
        private static ILog AnotarLogger = LogManager.GetLogger("Zenvitor.VideoConverter.SubForm.RecordForms.RecBackgroundForm");

        /// <summary>
        /// Region in this form's client coordinates, not screen coordinates; Rectangle.Empty until
        /// SetRecRegion or a drag assigns it.
        /// </summary>
        private Rectangle recRegion = Rectangle.Empty;

        /// <summary>
        /// True from OnShown until the last timer tick. OnRecResume reads it so the border
        /// animation does not start while the countdown is still showing.
        /// </summary>
        private bool countingDown;

        /// <summary>
        /// Starts at 3 and is decremented once per tick of the 1000 ms timer, so the countdown
        /// lasts about three seconds.
        /// </summary>
        private int countDown = 3;

        /// <summary>
        /// Set by OnRecStart and cleared on stop or error. It gates region dragging and the drag
        /// highlight drawn in OnPaint.
        /// </summary>
        private bool recording;

        private RecCountdownForm countDownForm;

        /// <summary>
        /// Created lazily by OnRecRegionSet, and only when ShowAnimatingBorder is true at that
        /// moment; stays null otherwise.
        /// </summary>
        private AnimateRectangle animateRect;

        private FormRecordToolbarVideo toolBar;

        /// <summary>
        /// Mouse position at press, in screen coordinates, so the drag offset is measured from this
        /// fixed point.
        /// </summary>
        private Point mouseDownPos = Point.Empty;

        /// <summary>
        /// Region snapshot taken at press. Each move applies the total offset to this snapshot
        /// rather than to the current region, so offsets do not add up.
        /// </summary>
        private Rectangle mouseDownRecRegion = Rectangle.Empty;

        private bool mouseIsDown;

        private IContainer components;
        private System.Windows.Forms.Timer countDownTimer;
        private Zenvitor.ScreenRecorder.Controls.CameraShowBox cameraShowBox;

        public bool ShowAnimatingBorder { get; set; }

        public bool ShowCountdown { get; set; }

        public bool CountDownCenterScreen { get; set; }

        public bool AutoShowToolbar { get; set; }

        /// <summary>
        /// The private setter runs OnRecRegionSet on every assignment, which also covers each drag
        /// step.
        /// </summary>
        public Rectangle RecRegion
        {
            get
            {
                return recRegion;
            }
            private set
            {
                recRegion = value;
                OnRecRegionSet();
            }
        }

        /// <summary>
        /// Null when the form was built without a toolbar.
        /// </summary>
        public PictureBox AudioFeedbackControl
        {
            get
            {
                if (toolBar == null)
                {
                    return null;
                }
                return toolBar.AudioVuMeter;
            }
        }

        public bool ToolbarVisible
        {
            get
            {
                return toolBar != null && toolBar.Visible && toolBar.WindowState != FormWindowState.Minimized;
            }
        }

        public Screen PreferredScreen { get; set; }

        /// <summary>
        /// The window state is restored before showing, so a minimized toolbar reappears at normal
        /// size.
        /// </summary>
        public void ShowToolbar(bool show = true)
        {
            if (toolBar != null)
            {
                if (show)
                {
                    toolBar.WindowState = FormWindowState.Normal;
                    toolBar.Visible = true;
                    toolBar.BringToFront();
                }
                else
                {
                    toolBar.Visible = false;
                }
            }
        }

        /// <summary>
        /// Expects rect in screen coordinates. ShowAnimatingBorder is set first because
        /// OnRecRegionSet reads it to decide whether to create the border. Example: with the form's
        /// left edge at -1920, a screen rect at (100, 50) becomes client location (2020, 50).
        /// </summary>
        public void SetRecRegion(Rectangle rect, bool needAnimate)
        {
            ShowAnimatingBorder = needAnimate;
            rect.Location = PointToClient(rect.Location);
            RecRegion = rect;
        }

        /// <summary>
        /// Starts with an empty delegate, so the tick handler can raise it without a null check.
        /// </summary>
        public event EventHandler CountdownFinished = delegate { };

        public RecBackgroundForm(bool hasToolbar = true, bool hasWebcam = true)
        {
            InitializeComponent();
            ShowIcon = false;
            ShowInTaskbar = false;
            this.DisableUserClose = true;
            PreferredScreen = Screen.PrimaryScreen;
            DoubleBuffered = !SystemOperation.IsXPorOlder();
            // The form covers the union of all screens, so client coordinates are offsets from
            // that union's top-left corner.
            Bounds = ScreenProcessor.GetAllScreenBounds();
            TopMost = true;
            ShowAnimatingBorder = true;
            ShowCountdown = true;
            AutoShowToolbar = true;
            // This player is later found with OfType in OnToolbarSelectedCamChanged and attached
            // to the chosen webcam.
            this.cameraShowBox.Controls.Add(new Zenvitor.Utils.Record.UCWebcamPlayer
            {
                Dock = DockStyle.Fill,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Transparent = true
            });
            this.cameraShowBox.ParentBounds = this.Bounds;
            if (hasToolbar)
            {
                CreateToolbar(hasWebcam);
            }
            // The subscriptions stay until OnFormClosing, or until a stop or error handler
            // unsubscribes.
            BindRecEvents();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // LimeGreen (50, 205, 50) shifted to (49, 206, 49) and used as the TransparencyKey.
            // Everything painted in this colour is see-through, so only the border and the camera
            // box appear.
            BackColor = Color.FromArgb(Color.LimeGreen.R - 1, Color.LimeGreen.G + 1, Color.LimeGreen.B - 1);
            TransparencyKey = BackColor;
            // Attached here, after load, so the visibility logging covers changes made from now
            // on.
            cameraShowBox.VisibleChanged += OnCameraShowBoxChanged;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // With a countdown, the toolbar is placed only when it ends; without one, it is placed
            // at once.
            if (ShowCountdown)
            {
                countingDown = true;
                ShowCountdownForm();
                countDownTimer.Start();
            }
            else
            {
                ReLocateToolbar(AutoShowToolbar);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Cleanup runs only if no handler cancelled the close.
            if (!e.Cancel)
            {
                UnBindRecEvents();
                countingDown = false;
                // Stops the preview of whichever webcam the toolbar currently has selected.
                if (toolBar != null && toolBar.SelectedWebcam != null)
                {
                    RecordProcessor.StopWebcamDevicePreview(toolBar.SelectedWebcam);
                }
                if (animateRect != null)
                {
                    animateRect.Stop();
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The toolbar is a separate owned form, so it is closed explicitly and the reference
            // cleared.
            if (toolBar != null)
            {
                toolBar.Close();
                toolBar = null;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Dragging starts only while recording, with the border shown and moving enabled in
            // RecorderConfig.
            if (recording && ShowAnimatingBorder && RecorderConfig.RecEnableMoveRegion)
            {
                mouseIsDown = true;
                mouseDownPos = PointToScreen(e.Location);
                mouseDownRecRegion = RecRegion;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (recording && mouseIsDown && RecorderConfig.RecEnableMoveRegion)
            {
                MoveRecRegion(PointToScreen(e.Location));
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Cleared on every release. Invalidate repaints the border without the drag highlight.
            mouseIsDown = false;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (animateRect != null)
            {
                // The third argument is true only while a drag is in progress during recording.
                animateRect.Draw(e.Graphics, RecRegion, recording && mouseIsDown);
            }
        }

        private void countDownTimer_Tick(object sender, EventArgs e)
        {
            countDown--;
            if (countDownForm != null)
            {
                countDownForm.UpdateCountdown(countDown);
            }
            // Reaching zero or below ends the countdown. Stopping the timer first prevents further
            // ticks.
            if (countDown <= 0)
            {
                countDownTimer.Stop();
                // Blocks the UI thread for 300 ms before the toolbar is placed and the countdown
                // form is closed.
                Thread.Sleep(300);
                if (toolBar != null)
                {
                    ReLocateToolbar(AutoShowToolbar);
                }
                countingDown = false;
                if (countDownForm != null)
                {
                    countDownForm.DoClose();
                    countDownForm = null;
                }
                // Raised last, after countingDown is cleared and the countdown form is gone.
                CountdownFinished(this, EventArgs.Empty);
            }
        }

        private void ShowCountdownForm()
        {
            countDownForm = new RecCountdownForm();
            countDownForm.Owner = this;
            countDownForm.TopMost = true;
            if (CountDownCenterScreen)
            {
                // Covers the whole screen this form is on, or the primary screen if no handle
                // exists yet.
                countDownForm.Bounds = IsHandleCreated ? Screen.FromHandle(Handle).Bounds : Screen.PrimaryScreen.Bounds;
            }
            else
            {
                // Client-to-screen conversion by adding Left and Top. Example: Left = -1920 and
                // region (2020, 50, 640, 480) give (100, 50, 640, 480).
                countDownForm.Bounds = new Rectangle(Left + RecRegion.Left, Top + RecRegion.Top, RecRegion.Width, RecRegion.Height);
            }
            countDownForm.Show();
            countDownForm.UpdateCountdown(countDown);
        }

        private void OnRecRegionSet()
        {
            if (ShowAnimatingBorder && animateRect == null)
            {
                animateRect = new AnimateRectangle(this);
            }
            if (toolBar != null)
            {
                // EditRegion is given in screen coordinates, found by adding the form's Left and
                // Top to the client region.
                toolBar.EditRegion = new Rectangle(Left + RecRegion.Left, Top + recRegion.Top, RecRegion.Width, RecRegion.Height);
                // Repositions the toolbar but keeps its current visibility.
                ReLocateToolbar(toolBar.Visible);
            }
            this.cameraShowBox.ParentBounds = RecRegion;
        }

        private void CreateToolbar(bool hasWebcam = true)
        {
            toolBar = new FormRecordToolbarVideo(hasWebcam);
            // Provisional spot, horizontally centred with its top edge two toolbar heights above
            // the bottom. ReLocateToolbar moves it later, and it stays hidden until then.
            toolBar.Location = new Point(Bounds.Left + Bounds.Width / 2 - toolBar.Width / 2, Bounds.Bottom - toolBar.Height * 2);
            toolBar.Visible = false;
            toolBar.Owner = this;
            toolBar.StartPosition = FormStartPosition.Manual;
            // RecRegion is still empty here, so this is (Left, Top, 0, 0) until a region is set.
            toolBar.EditRegion = new Rectangle(Left + RecRegion.Left, Top + recRegion.Top, RecRegion.Width, RecRegion.Height);
            toolBar.SelectedWebcamChanged += OnToolbarSelectedCamChanged;
        }

        /// <summary>
        /// Target width is half the region width, clamped to 320..480, and the webcam mode with the
        /// nearest frame width is chosen. Example: a 1280-wide region gives 640, clamped to 480;
        /// widths 320 and 640 both differ by 160, and the strict &lt; keeps the first (320).
        /// </summary>
        private void OptimizeCameraResolution(WebCamDevice device)
        {
            if (device == null)
            {
                return;
            }
            WebCamDevice.DeviceProperty[] deviceProperties = device.DeviceProperties;
            if (deviceProperties == null || deviceProperties.Length == 0)
            {
                return;
            }
            int num = RecRegion.Width / 2;
            num = ((num > 480) ? 480 : ((num < 320) ? 320 : num));
            int num2 = int.MaxValue;
            WebCamDevice.DeviceProperty deviceProperty = null;
            WebCamDevice.DeviceProperty[] array = deviceProperties;
            foreach (WebCamDevice.DeviceProperty deviceProperty2 in array)
            {
                int num3 = Math.Abs(deviceProperty2.FrameSize.Width - num);
                if (num3 < num2)
                {
                    deviceProperty = deviceProperty2;
                    num2 = num3;
                }
            }
            if (deviceProperty != null)
            {
                device.ChangeResolution(deviceProperty.Index);
            }
        }

        /// <summary>
        /// Stops the old device's preview, attaches the embedded player to the new device and
        /// starts its preview. The camera box is visible only while a device is selected.
        /// </summary>
        private void OnToolbarSelectedCamChanged(object sender, FormRecordToolbarWebcam.SelectedWebcamChangedEventArgs args)
        {
            if (args.OldData != null)
            {
                RecordProcessor.StopWebcamDevicePreview(args.OldData);
            }
            if (args.NewData != null)
            {
                args.NewData.WebcamPlayer = Enumerable.FirstOrDefault(Enumerable.OfType<UCWebcamPlayer>(this.cameraShowBox.Controls));
                RecordProcessor.StartWebcamDevicePreview(args.NewData, true);
            }
            this.cameraShowBox.Visible = (args.NewData != null);
        }

        private void OnCameraShowBoxChanged(object sender, EventArgs e)
        {
            if (this.cameraShowBox.Visible)
            {
                string text = "Camera box shown at {0}, {1}; {2}, {3}.";
                AnotarLogger.InfoFormat("Method: 'Void OnCameraShowBoxChanged(Object, EventArgs)'. " + text, this.cameraShowBox.Left, this.cameraShowBox.Top, this.cameraShowBox.Width, this.cameraShowBox.Height);
                return;
            }
            AnotarLogger.Info("Method: 'Void OnCameraShowBoxChanged(Object, EventArgs)'. " + "Camera box hided.");
        }

        /// <summary>
        /// Places the toolbar 12 px below the region, centred on it. If it would pass the screen
        /// bottom, it goes 12 px above the region. If that passes the screen top, it sits three
        /// toolbar heights above the screen bottom. Example: screen bottom 1080, Top 0, toolbar
        /// height 40: a region bottom of 900 fits below (952 &lt;= 1080); a region bottom of 1060
        /// does not (1112 &gt; 1080).
        /// </summary>
        private void ReLocateToolbar(bool visible)
        {
            if (toolBar == null)
            {
                return;
            }
            // The screen used is the toolbar's own screen once it has a handle, otherwise
            // PreferredScreen, otherwise the primary screen.
            Rectangle rectangle = Screen.PrimaryScreen.Bounds;
            if (toolBar.IsHandleCreated)
            {
                rectangle = Screen.FromHandle(toolBar.Handle).Bounds;
            }
            else if (PreferredScreen != null)
            {
                rectangle = PreferredScreen.Bounds;
            }
            // num and num2 are client coordinates; Left and Top are added when assigning the
            // screen location.
            int num = RecRegion.Left + RecRegion.Width / 2 - toolBar.Width / 2;
            int num2 = RecRegion.Bottom + 12;
            if (num2 + toolBar.Height + Top <= rectangle.Bottom)
            {
                toolBar.Location = new Point(num + Left, num2 + Top);
                toolBar.Visible = visible;
                return;
            }
            num2 = RecRegion.Top - 12 - toolBar.Height;
            if (num2 + Top >= rectangle.Top)
            {
                toolBar.Location = new Point(num + Left, num2 + Top);
                toolBar.Visible = visible;
                return;
            }
            toolBar.Left = num + Left;
            toolBar.Top = rectangle.Bottom - toolBar.Height * 3;
            toolBar.Visible = visible;
        }

        /// <summary>
        /// Moves the region by the mouse offset and clamps it inside the union of all screens.
        /// Example: union 0..3840, width 640, start x 3000 and offset +500 give 3500; 3500 + 640
        /// &gt; 3840, so x becomes 3200.
        /// </summary>
        private void MoveRecRegion(Point curMousePos)
        {
            Rectangle allScreenBounds = ScreenProcessor.GetAllScreenBounds();
            Point point = PointToScreen(mouseDownRecRegion.Location);
            point.Offset(curMousePos.X - mouseDownPos.X, curMousePos.Y - mouseDownPos.Y);
            if (point.X < allScreenBounds.Left)
            {
                point.X = allScreenBounds.Left;
            }
            if (point.X + RecRegion.Width > allScreenBounds.Right)
            {
                point.X = allScreenBounds.Right - RecRegion.Width;
            }
            if (point.Y < allScreenBounds.Top)
            {
                point.Y = allScreenBounds.Top;
            }
            if (point.Y + RecRegion.Height > allScreenBounds.Bottom)
            {
                point.Y = allScreenBounds.Bottom - RecRegion.Height;
            }
            Point location = PointToClient(point);
            // Assigning RecRegion also updates the toolbar and the camera box through
            // OnRecRegionSet.
            RecRegion = new Rectangle(location, RecRegion.Size);
            // Rec receives the new screen location, not the client one.
            Rec.MoveRegionLocation(point.X, point.Y);
            // Refresh repaints at once, so the border follows the mouse during the drag.
            Refresh();
        }

        private void BindRecEvents()
        {
            Rec.onStart += OnRecStart;
            Rec.onError += OnRecError;
            Rec.onPaused += OnRecPaused;
            Rec.onResume += OnRecResume;
            Rec.onStopped += OnRecStopped;
        }

        /// <summary>
        /// Called from OnFormClosing and also from the stop and error handlers before DoClose.
        /// </summary>
        private void UnBindRecEvents()
        {
            Rec.onStart -= OnRecStart;
            Rec.onError -= OnRecError;
            Rec.onPaused -= OnRecPaused;
            Rec.onResume -= OnRecResume;
            Rec.onStopped -= OnRecStopped;
        }

        private void OnRecStopped(string sessionID, enumRecStopType stopType, string outputFile)
        {
            string format = "OnRecStopped {0}, {1}, {2}.";
            AnotarLogger.InfoFormat("Method: 'Void OnRecStopped(String, enumRecStopType, String)'. " + format, sessionID, stopType, outputFile);

            // Stop and error share the same teardown: clear recording, stop the border,
            // unsubscribe and close.
            Action action = delegate
            {
                recording = false;
                if (animateRect != null)
                {
                    animateRect.Stop();
                }
                UnBindRecEvents();
                DoClose();
            };
            this.InvokeIfRequired(action);
        }

        private void OnRecResume(string identify)
        {
            string format = "OnRecResume: {0}";
            AnotarLogger.DebugFormat("Method: 'Void OnRecResume(String)'. " + format, identify);

            Action action = delegate
            {
                // Restarts the border only if the countdown is not running.
                if (!countingDown && animateRect != null)
                {
                    animateRect.Start();
                }
            };
            this.InvokeIfRequired(action);
        }

        private void OnRecPaused(string identify, long millisecond)
        {
            string format = "OnRecPaused: {0}, {1}.";
            AnotarLogger.DebugFormat("Method: 'Void OnRecPaused(String, Int64)'. " + format, identify, millisecond);

            Action action = delegate
            {
                if (animateRect != null)
                {
                    animateRect.Stop();
                }
            };
            this.InvokeIfRequired(action);
        }

        private void OnRecError(string identify, enumErrorCode erroCode, string message)
        {
            string format = "OnRecError: {0}, {1}, {2}.";
            AnotarLogger.ErrorFormat("Method: 'Void OnRecError(String, enumErrorCode, String)'. " + format, identify, erroCode.ToString(), message);
            Action action = delegate
            {
                recording = false;
                if (animateRect != null)
                {
                    animateRect.Stop();
                }
                UnBindRecEvents();
                DoClose();
            };
            this.InvokeIfRequired(action);
        }

        private void OnRecStart(string identify)
        {
            string format = "OnRecStart {0}.";
            AnotarLogger.InfoFormat("Method: 'Void OnRecStart(String)'. " + format, identify);

            Action action = delegate
            {
                recording = true;
                // SizeAll signals that the region can be dragged; otherwise the default cursor is
                // used.
                Cursor = (RecorderConfig.RecEnableMoveRegion ? Cursors.SizeAll : Cursors.Default);
                if (animateRect != null)
                {
                    animateRect.Start();
                }
            };
            this.InvokeIfRequired(action);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes the countdown timer created with it.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The constructor then replaces the form size with the all-screen bounds
        /// and the background colour in OnLoad; the timer ticks every 1000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.countDownTimer = new System.Windows.Forms.Timer(this.components);
            this.cameraShowBox = new Zenvitor.ScreenRecorder.Controls.CameraShowBox();
            ((System.ComponentModel.ISupportInitialize)(this.cameraShowBox)).BeginInit();
            this.SuspendLayout();
            // 
            // countDownTimer
            // 
            this.countDownTimer.Interval = 1000;
            this.countDownTimer.Tick += new System.EventHandler(this.countDownTimer_Tick);
            // 
            // cameraShowBox
            // 
            this.cameraShowBox.BackColor = System.Drawing.Color.Black;
            this.cameraShowBox.Location = new System.Drawing.Point(436, 88);
            this.cameraShowBox.Margin = new System.Windows.Forms.Padding(0);
            this.cameraShowBox.Name = "cameraShowBox";
            this.cameraShowBox.ParentBounds = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.cameraShowBox.Size = new System.Drawing.Size(200, 150);
            this.cameraShowBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.cameraShowBox.TabIndex = 0;
            this.cameraShowBox.TabStop = false;
            this.cameraShowBox.Visible = false;
            // 
            // RecBackgroundForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(719, 262);
            this.Controls.Add(this.cameraShowBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "RecBackgroundForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "RecordingForm";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.cameraShowBox)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
