using System.Drawing;

using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// Records a whole screen: the one named by ScreenDevice, else the primary one.
    /// </summary>
    internal class FullScreenRecord : RegionRecord
    {
        public FullScreenRecord()
        {
            RecOptions.RecordType = enumRecType.FullScreen;
        }

        protected override Rectangle GetRecordRegion()
        {
            RecOptions.RecordRect = GetChosenScreen().Bounds;
            return RecOptions.RecordRect;
        }

        protected override bool CountdownOnScreen
        {
            get { return true; }
        }

        protected override bool ShowBoundary
        {
            get { return false; }
        }
    }
}
