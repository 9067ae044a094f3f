using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// A kind of recording (region, full screen, around the mouse, audio, webcam) with its own
    /// options; AbstractRecord is the base of them all.
    /// </summary>
    public interface IRecord
    {
        Rec.Option RecOptions { get; }

        /// <summary>
        /// Shows what the recording needs and starts it; false when it could not.
        /// </summary>
        bool DoRecording();

        string FileFormat { get; set; }

        string ScreenDevice { get; set; }

        bool HasToolbar { get; set; }

        bool ToolbarVisible { get; }

        bool IntersectInterface { get; }

        bool NeedShowHotkeyReminder { get; }

        void ShowToolbar(bool show);

        bool RunInBackground { get; set; }

        bool ResotoreInterface { get; set; }
    }
}
