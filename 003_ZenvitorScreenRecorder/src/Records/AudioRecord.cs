using System.Threading;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// Records sound only, from the audio input chosen, into RecOptions.AudioFormat. The audio
    /// toolbar shows the time and the level and pauses or stops.
    /// </summary>
    internal class AudioRecord : AbstractRecord
    {
        private FormRecordToolbarAudio toolbar;

        public AudioRecord()
        {
            RecOptions.RecordType = enumRecType.Audio;
            HasToolbar = true;
        }

        public override bool ToolbarVisible
        {
            get { return toolbar != null && toolbar.Visible; }
        }

        public override void ShowToolbar(bool show)
        {
            if (toolbar != null)
            {
                toolbar.Visible = show;
            }
        }

        public override bool DoRecording()
        {
            if (!CheckStatusBeforeDoRecording())
            {
                return false;
            }

            UpdateSelfRecOptions();
            toolbar = new FormRecordToolbarAudio();
            toolbar.FormClosed += (sender, e) => toolbar = null;
            RecOptions.AudioFeedbackType = enumAudioFeedback.Spectrum;
            RecOptions.AudioFeedbackDisplayBox = toolbar.AudioFeedbackControl;
            // Shown first: it follows the recorder's events from its Load on. The recording starts
            // off the UI thread, as a region's does; a failure comes as Rec.onError.
            toolbar.Show();
            return ThreadPool.QueueUserWorkItem(state => StartRecording());
        }
    }
}
