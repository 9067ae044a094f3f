using Zenvitor.ScreenRecorder;

namespace Zenvitor.Utils.Record
{
    /// <summary>
    /// A media file the recorder made, under the names the join callbacks read. The data is
    /// RecordAVFile's.
    /// </summary>
    public class MediaInfo : RecordAVFile
    {
        public MediaInfo(string path)
            : base(path)
        {
        }

        public string FilePath
        {
            get { return FullPath; }
        }

        public string Extension
        {
            get { return FileExt; }
        }
    }
}
