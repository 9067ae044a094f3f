/*
 * Maps a recording type to a new IRecord ready for DoRecording; the region, full screen,
 * around-the-mouse and audio records set RecOptions.RecordType to their own type in their
 * constructors.
 */
using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    public static class RecordFactory
    {
        /// <summary>
        /// A new record of the type; null for a type no record is made for (RecWindow).
        /// </summary>
        public static IRecord CreateRecord(enumRecType recordType)
        {
            // Each call builds a fresh record, so no options or forms carry over from an earlier
            // recording.
            switch (recordType)
            {
                case enumRecType.Region:
                    return new RegionRecord();
                case enumRecType.FullScreen:
                    return new FullScreenRecord();
                case enumRecType.SelectedScreen:
                    return new SelectedScreenRecord();
                case enumRecType.AroundMouse:
                    return new AroundMouseRecord();
                case enumRecType.Audio:
                    return new AudioRecord();
                case enumRecType.Webcam:
                    return new WebcamRecord();
                default:
                    return null;
            }
        }
    }
}
