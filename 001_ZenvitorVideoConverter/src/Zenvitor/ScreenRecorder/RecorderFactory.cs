using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
}
