using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.SubForm.RecordForms;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// Records a rectangle of the screen (RecOptions.RecordRect). The region is framed on the
    /// desktop with the video toolbar beside it; the recording starts after the countdown.
    /// </summary>
    internal class RegionRecord : AbstractRecord
    {
        private RecBackgroundForm backgroundForm;

        public RegionRecord()
        {
            RecOptions.RecordType = enumRecType.Region;
            HasToolbar = true;
        }

        public override bool ToolbarVisible
        {
            get { return backgroundForm != null && backgroundForm.ToolbarVisible; }
        }

        public override bool NeedShowHotkeyReminder
        {
            get { return true; }
        }

        public override void ShowToolbar(bool show)
        {
            if (backgroundForm != null)
            {
                backgroundForm.ShowToolbar(show);
            }
        }

        public override bool DoRecording()
        {
            if (!CheckStatusBeforeDoRecording())
            {
                return false;
            }

            UpdateSelfRecOptions();
            Rectangle region = GetRecordRegion();
            if (region.Width <= 0 || region.Height <= 0)
            {
                log.ErrorFormat("No region to record, {0}.", region);
                return false;
            }

            backgroundForm = new RecBackgroundForm(HasToolbar)
            {
                ShowCountdown = RecorderConfig.RecShowCountdown,
                AutoShowToolbar = RecorderConfig.RecShowRecordingToolbar,
                CountDownCenterScreen = CountdownOnScreen,
                PreferredScreen = Screen.FromRectangle(region),
            };
            backgroundForm.SetRecRegion(region, RecorderConfig.RecShowBoundary && ShowBoundary);
            backgroundForm.FormClosed += (sender, e) => backgroundForm = null;
            RecOptions.AudioFeedbackDisplayBox = backgroundForm.AudioFeedbackControl;
            // The recording starts off the UI thread, which paints the screen while ffmpeg opens its
            // inputs; a failure comes as Rec.onError.
            backgroundForm.CountdownFinished += (sender, e) => ThreadPool.QueueUserWorkItem(state => StartRecording());
            backgroundForm.Show();

            // Without a countdown the form never finishes one: the recording starts now.
            return backgroundForm.ShowCountdown || ThreadPool.QueueUserWorkItem(state => StartRecording());
        }

        /// <summary>
        /// The screen rectangle to record and frame.
        /// </summary>
        protected virtual Rectangle GetRecordRegion()
        {
            return RecOptions.RecordRect;
        }

        /// <summary>
        /// The countdown covers the whole screen instead of the region.
        /// </summary>
        protected virtual bool CountdownOnScreen
        {
            get { return false; }
        }

        /// <summary>
        /// The region is framed (as RecorderConfig.RecShowBoundary allows).
        /// </summary>
        protected virtual bool ShowBoundary
        {
            get { return true; }
        }
    }
}
