/*
 * Holds one stream's Stream_Info record together with a name for it.
 */
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.Media.FFMpeg.Opration
{
    public class StreamMode
    {
        public Stream_Info stream { get; set; }
        public string Name { get; set; }

        private bool IsExtern { get; set; }
    }
}
