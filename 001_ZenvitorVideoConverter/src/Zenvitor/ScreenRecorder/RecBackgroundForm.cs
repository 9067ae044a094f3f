/*
 * Provides a borderless topmost window laid over the capture region. Its transparency key colour
 * leaves the inside see-through, and it draws a border around the region that is static before
 * recording and animated while the engine records. After being shown it runs a countdown from 3,
 * then places the toolbar and raises CountdownFinished. It owns the recording toolbar and a webcam
 * preview box. It subscribes to Rec events in its constructor and closes itself on the engine's
 * stop or error. SetRecRegion should be called before Show, because the countdown form and toolbar
 * placement read the region.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;
using Zenvitor.ScreenRecorder.BaseForms;
using Zenvitor.ScreenRecorder.Drawing;
using Zenvitor.ScreenRecorder.Controls;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.ScreenRecorder
{
    internal class RecBackgroundForm : BaseForm
    {
        /// <summary>
        /// Ignores null and swallows any exception thrown while closing.
        /// </summary>
        public static void SafeCloseForm(RecBackgroundForm frm)
        {
            if (null == frm)
            {
                return;
            }
            try
            {
                frm.DoClose();
            }
            catch
            {
            }
        } 

        #region Private variables

        /// <summary>
        /// Selects animated or static border drawing in OnPaint; set by engine start or resume,
        /// cleared by pause, stop, error or closing.
        /// </summary>
        private bool recording;
        /// <summary>
        /// True while the countdown runs; during it, OnRecResume leaves recording off.
        /// </summary>
        private bool countingDown;
        /// <summary>
        /// Seconds left, starting at 3 and decreased on each 1000 ms timer tick.
        /// </summary>
        private int countDown;
        private Zenvitor.ScreenRecorder.RecCountdownForm countDownForm;
        /// <summary>
        /// Capture area in this form's client coordinates; SetRecRegion converts screen coordinates
        /// into it.
        /// </summary>
        private Rectangle recRegion;
        private AnimateRectangle animateRect;
        private FormRecordToolbarVideo toolBar;

        #endregion
        #region Events
        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler CountdownFinished = delegate { };
        #endregion
        #region Public properties
        public bool ShowAnimatingBorder { get; set; }
        public bool ShowCountdown { get; set; }
        public bool AutoShowToolbar { get; set; }
        /// <summary>
        /// Assigning through the property rebuilds the border and repositions the toolbar; the
        /// constructor writes the field directly and skips that.
        /// </summary>
        private Rectangle RecRegion
        {
            get
            {
                return recRegion;
            }
            set
            {
                recRegion = value;
                OnRecRegionSet();
            }
        }

        public PictureBox AudioFeedbackControl
        {
            get
            {
                if (null == toolBar)
                {
                    return null;
                }
                return toolBar.AudioVuMeter;
            }
        }

        /// <summary>
        /// A minimised toolbar counts as hidden.
        /// </summary>
        public bool ToolbarVisible
        {
            get
            {
                return null != toolBar && toolBar.Visible && toolBar.WindowState != FormWindowState.Minimized;
            }
        }
        /// <summary>
        /// Restores the toolbar from minimised before showing it; does nothing when the form was
        /// built without a toolbar.
        /// </summary>
        public void ShowToolbar(bool show = true)
        {
            if (null != toolBar)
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
        #endregion
        #region Public functions
        /// <summary>
        /// With animation the form extends 10 px past each side so the border is drawn outside the
        /// captured pixels. Example: rect (100,100,640,480) gives Bounds (90,90,660,500) and
        /// RecRegion (10,10,640,480). Without animation the form matches rect and the region starts
        /// at (0,0).
        /// </summary>
        public void SetRecRegion(Rectangle rect, bool needAnimate)
        {
            if (needAnimate)
            {
                this.Bounds = new Rectangle(rect.Left - 10, rect.Top - 10, rect.Width + 20, rect.Height + 20);
                RecRegion = new Rectangle(rect.Left - this.Left, rect.Top - this.Top, rect.Width, rect.Height);
            }
            else
            {
                this.Bounds = rect;
                RecRegion = new Rectangle(0, 0, rect.Width, rect.Height);
            }
        }
        #endregion

        public RecBackgroundForm(bool hasToolbar = true)
        {
            recRegion = Screen.PrimaryScreen.Bounds;
            countDown = 3;
            InitializeComponent();

            //Recording mask layer
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.DisableUserClose = true;
            Control.CheckForIllegalCrossThreadCalls = false;
            this.DoubleBuffered = !SystemOperation.IsXPorOlder();
            TopMost = true;
            this.ShowAnimatingBorder = true;
            this.ShowCountdown = true;
            this.AutoShowToolbar = true;

            // Until a region is set, the preview box is bounded by the form's own bounds.
            this.cameraShowBox.ParentBounds = this.Bounds;

            if (hasToolbar)
            {
                CreateToolbar();
            }
            // Subscription lasts until UnBindRecEvents runs on closing, stop or error.
            BindRecEvents();
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // LimeGreen with R-1, G+1, B-1 (49,206,49) is the transparency key, so every pixel of
            // that colour, including the unpainted interior, is transparent.
            BackColor = Color.FromArgb(Color.LimeGreen.R - 1, Color.LimeGreen.G + 1, Color.LimeGreen.B - 1);
            TransparencyKey = BackColor;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // With the countdown on, the toolbar is placed when the countdown ends; otherwise it
            // is placed at once.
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
            // Clean-up runs only when closing was not cancelled, so a cancelled close keeps events
            // bound and the webcam preview running.
            if (!e.Cancel)
            {
                UnBindRecEvents();
                recording = false;
                countingDown = false;

                if (null != this.toolBar && null != this.toolBar.SelectedWebcam)
                {
                    WebcamProcessor.StopWebcamDevicePreview(toolBar.SelectedWebcam);
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The owned toolbar is closed and released, so AudioFeedbackControl and ToolbarVisible
            // then report none.
            if (null != toolBar)
            {
                toolBar.Close();
                toolBar = null;
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (null != animateRect)
            {
                if (recording)
                {
                    animateRect.AnimateDraw(e.Graphics, RecRegion);
                }
                else
                {
                    animateRect.StaticDraw(e.Graphics, RecRegion);
                }
            }
        }


        #region Countdown functions

        /// <summary>
        /// Starting from 3, the ticks show 2, 1 and 0. At 0 the timer stops, the UI thread pauses
        /// 300 ms, the toolbar is placed, the countdown form closes and then CountdownFinished is
        /// raised.
        /// </summary>
        private void countDownTimer_Tick(object sender, EventArgs e)
        {
            countDown--;
            if (null != countDownForm)
            {
                countDownForm.UpdateCountdown(countDown);
            }
            if (countDown <= 0)
            {
                countDownTimer.Stop();

                System.Threading.Thread.Sleep(300);
                if (null != toolBar)
                {
                    ReLocateToolbar(AutoShowToolbar);
                }
                countingDown = false;

                if (null != countDownForm)
                {
                    countDownForm.DoClose();
                    countDownForm = null;
                }

                CountdownFinished(this, EventArgs.Empty);
            }
        }

        private void ShowCountdownForm()
        {
            countDownForm = new RecCountdownForm();
            countDownForm.Owner = this;
            countDownForm.TopMost = true;
            // The region is converted back to screen coordinates by adding the form's origin.
            countDownForm.Location = new Point(this.Left + RecRegion.Left, this.Top + RecRegion.Top);
            countDownForm.Size = RecRegion.Size;
            countDownForm.Show();
            countDownForm.UpdateCountdown(countDown);
        }

        /// <summary>
        /// Each call creates a new border animator. The toolbar's edit region is given in screen
        /// coordinates and the toolbar is repositioned with its visibility unchanged.
        /// </summary>
        private void OnRecRegionSet()
        {
            if (ShowAnimatingBorder)
            {
                animateRect = new AnimateRectangle(this, RecRegion);
            }

            if (null != toolBar)
            {
                toolBar.EditRegion = new Rectangle(this.Left + RecRegion.Left, this.Top + recRegion.Top, RecRegion.Width, RecRegion.Height);
                this.ReLocateToolbar(toolBar.Visible);
            }

            // The preview box is bounded by the region in form coordinates.
            cameraShowBox.ParentBounds = RecRegion;
        }

        #endregion

        #region Toolbar
        private void CreateToolbar()
        {
            toolBar = new FormRecordToolbarVideo();
            // Initially centred horizontally, two toolbar heights above the form's bottom edge.
            toolBar.Location = new Point(this.Bounds.Left + this.Bounds.Width / 2 - toolBar.Width / 2, this.Bounds.Bottom - toolBar.Height * 2);
            toolBar.Visible = false;
            toolBar.Owner = this;
            toolBar.StartPosition = FormStartPosition.Manual;
            toolBar.EditRegion = this.RecRegion;
            toolBar.SelectedWebcamChanged += this.OnToolbarSelectedCamChanged;

            // Show followed by Hide creates the toolbar's window while leaving it hidden.
            toolBar.Show();
            toolBar.Hide();
        }

        /// <summary>
        /// Stops the old webcam preview, routes the new one into cameraPlayer and starts it; the
        /// preview box is visible only while a webcam is selected.
        /// </summary>
        private void OnToolbarSelectedCamChanged(object sender, FormRecordToolbarWebcam.SelectedWebcamChangedEventArgs args)
        {
            if (null != args.OldData)
            {
                WebcamProcessor.StopWebcamDevicePreview(args.OldData);
            }

            if (null != args.NewData)
            {
                args.NewData.WebcamPlayer = this.cameraPlayer;
                WebcamProcessor.StartWebcamDevicePreview(args.NewData);
            }
            this.cameraShowBox.Visible = null != args.NewData;
        }

        /// <summary>
        /// Tries below the region with a 12 px gap, then above it, then near the bottom of the
        /// primary screen, three toolbar heights up. Example: form top 0, region bottom 1000,
        /// toolbar height 40, screen bottom 1080 gives top 1012; 1052 ≤ 1080, so it goes below.
        /// Only the primary screen is checked.
        /// </summary>
        private void ReLocateToolbar(bool visible)
        {
            if (null == toolBar)
            {
                return;
            }
            Rectangle screenRect = Screen.PrimaryScreen.Bounds;
            int left = RecRegion.Left + RecRegion.Width / 2 - toolBar.Width / 2;
            int top = RecRegion.Bottom + 12;
            //bottom
            if (top + toolBar.Height + this.Top <= screenRect.Bottom)
            {
                toolBar.Location = new Point(left + this.Left, top + this.Top);
                toolBar.Visible = visible;
            }
            else
            {
                top = RecRegion.Top - 12 - toolBar.Height;
                //Up
                if (top + this.Top >= screenRect.Top)
                {
                    toolBar.Location = new Point(left + this.Left, top + this.Top);
                    toolBar.Visible = visible;

                }
                else
                {//inner bottom
                    toolBar.Left = left + this.Left;
                    toolBar.Top = Screen.PrimaryScreen.Bounds.Bottom - toolBar.Height * 3;
                    toolBar.Visible = visible;
                }
            }
        }
        #endregion
        #region Event process
        private void BindRecEvents()
        {
            Rec.onStart += new Rec.onStartEventHandler(OnRecStart);
            Rec.onError += new Rec.onErrorEventHandler(OnRecError);
            Rec.onPaused += new Rec.onPausedEventHandler(OnRecPaused);
            Rec.onResume += new Rec.onResumeEventHandler(OnRecResume);
            Rec.onStopped += new Rec.onStoppedEventHandler(OnRecStopped);
        }

        /// <summary>
        /// Runs on closing, stop and error, possibly more than once; removing a handler that is not
        /// attached does nothing.
        /// </summary>
        private void UnBindRecEvents()
        {
            Rec.onStart -= new Rec.onStartEventHandler(OnRecStart);
            Rec.onError -= new Rec.onErrorEventHandler(OnRecError);
            Rec.onPaused -= new Rec.onPausedEventHandler(OnRecPaused);
            Rec.onResume -= new Rec.onResumeEventHandler(OnRecResume);
            Rec.onStopped -= new Rec.onStoppedEventHandler(OnRecStopped);
        }

        /// <summary>
        /// Stops the animation, detaches and closes the form; any exception is logged rather than
        /// passed back to the engine.
        /// </summary>
        private void OnRecStopped(string sessionID, enumRecStopType stopType, string outputFile)
        {
            try
            {
                recording = false;
                if (null != animateRect)
                {
                    animateRect.Stop();
                }
                UnBindRecEvents();
                DoClose();
            }
            catch(Exception ex)
            {
                Logger.Error("RecBackgroundForm", "OnRecStopped", string.Format("Error in OnRecStopped, {0}.", ex.Message));
            }
        }

        /// <summary>
        /// During the countdown a resume does not switch on the animated border.
        /// </summary>
        private void OnRecResume(string identify)
        {
            if (!countingDown)
            {
                recording = true;
            }
        }

        private void OnRecPaused(string identify, long millisecond)
        {
            recording = false;
        }

        /// <summary>
        /// Closes the overlay without stopping the animator.
        /// </summary>
        private void OnRecError(string identify, enumErrorCode erroCode, string message)
        {
            recording = false;
            UnBindRecEvents();
            DoClose();
        }

        private void OnRecStart(string identify)
        {
            // Guards against repeated start events restarting the border animation.
            if (!recording)
            {
                recording = true;
                if(null != animateRect)
                {
                    animateRect.Start();
                }
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.countDownTimer = new System.Windows.Forms.Timer(this.components);
            this.cameraShowBox = new Zenvitor.ScreenRecorder.Controls.CameraShowBox();
            this.cameraPlayer = new Zenvitor.Utils.Record.UCWebcamPlayer();
            ((System.ComponentModel.ISupportInitialize)(this.cameraShowBox)).BeginInit();
            this.cameraShowBox.SuspendLayout();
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
            this.cameraShowBox.Controls.Add(this.cameraPlayer);
            this.cameraShowBox.Location = new System.Drawing.Point(436, 88);
            this.cameraShowBox.Name = "cameraShowBox";
            this.cameraShowBox.ParentBounds = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.cameraShowBox.Size = new System.Drawing.Size(100, 50);
            this.cameraShowBox.TabIndex = 0;
            this.cameraShowBox.TabStop = false;
            this.cameraShowBox.Visible = false;
            // 
            // cameraPlayer
            // 
            this.cameraPlayer.BackColor = System.Drawing.Color.Black;
            this.cameraPlayer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cameraPlayer.Location = new System.Drawing.Point(0, 0);
            this.cameraPlayer.Margin = new System.Windows.Forms.Padding(0);
            this.cameraPlayer.Name = "cameraPlayer";
            this.cameraPlayer.Size = new System.Drawing.Size(100, 50);
            this.cameraPlayer.TabIndex = 0;
            this.cameraPlayer.Transparent = true;
            this.cameraPlayer.VideoFrameIsReady = false;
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
            this.cameraShowBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Its 1000 ms interval sets the countdown pace; the timer belongs to components, so
        /// Dispose releases it.
        /// </summary>
        private System.Windows.Forms.Timer countDownTimer;
        private Zenvitor.ScreenRecorder.Controls.CameraShowBox cameraShowBox;
        private Zenvitor.Utils.Record.UCWebcamPlayer cameraPlayer;
    }
}
