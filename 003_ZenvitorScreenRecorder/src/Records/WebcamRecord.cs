using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// Records the webcam of RecOptions.WebcamDevice; the webcam window is its toolbar.
    /// </summary>
    internal class WebcamRecord : AbstractRecord
    {
        public WebcamRecord()
        {
            RecOptions.RecordType = enumRecType.Webcam;
        }

        public override bool DoRecording()
        {
            if (!CheckStatusBeforeDoRecording())
            {
                return false;
            }

            UpdateSelfRecOptions();
            return StartRecording();
        }
    }
}
