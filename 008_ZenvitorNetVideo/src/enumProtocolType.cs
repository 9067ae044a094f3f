/*
 * Delivery protocols for videos and formats; CheckData in SpideredVideoInfo only borrows formats
 * whose protocol is Protocol_HTTP.
 */
namespace Zenvitor.Net.Video
{
    public enum enumProtocolType
    {
        Protocol_HTTP = 0,
        Protocol_RTMP = 1,
        Protocol_HDS_F4M = 2,
        Protocol_HLS_M3U8 = 3,
        Protocol_RTSP = 4,
        Protocol_MMS = 5,
        Protocol_SILVERLIGHT = 6,
        Protocol_UNKNOWN = 7,//7代表未知protocol
    }
}
