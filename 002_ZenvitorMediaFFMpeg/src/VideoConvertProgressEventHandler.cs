/*
 * Declares a callback type that receives a Progress_EventData payload plus standard EventArgs,
 * instead of the usual sender-first event signature.
 */
using System;

namespace Zenvitor.Media.FFMpeg {
    public delegate void VideoConvertProgressEventHandler(Progress_EventData data, EventArgs e);
}
