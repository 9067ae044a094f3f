namespace Zenvitor.VideoEditor.Helper
{
    /// <summary>
    /// FFmpeg's media type of a stream, as MediaLib.dll writes it into Stream_Info.codec_type.
    /// </summary>
    public enum AVMediaType
    {
        AVMEDIA_TYPE_UNKNOWN = -1,
        AVMEDIA_TYPE_VIDEO,
        AVMEDIA_TYPE_AUDIO,
        AVMEDIA_TYPE_DATA,
        AVMEDIA_TYPE_SUBTITLE,
        AVMEDIA_TYPE_ATTACHMENT,
        AVMEDIA_TYPE_NB
    }
}
