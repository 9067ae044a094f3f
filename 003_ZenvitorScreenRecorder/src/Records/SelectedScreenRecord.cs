using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// Records the screen named by ScreenDevice; the recorder is handed that screen.
    /// </summary>
    internal class SelectedScreenRecord : FullScreenRecord
    {
        public SelectedScreenRecord()
        {
            RecOptions.RecordType = enumRecType.SelectedScreen;
        }
    }
}
