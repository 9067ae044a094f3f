using System;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// A stream the user can pick: one of the source's own streams (Index), or an external file
    /// (IsExternal, Path) with what MediaLib.GetStreamInfo found in it. Serializable, because the
    /// edit transactions deep-clone it.
    /// </summary>
    [Serializable]
    public class StreamInfo
    {
        public bool IsExternal { get; set; }
        public string Path { get; set; }
        public int Index { get; set; }
        public Stream_Info? Info { get; set; }
    }
}
