/*
 * Contract for parsers that turn a webpage URL into a filled SpideredVideoInfo.
 */
namespace Zenvitor.Net.Video.VideoInfoParser
{
    /// <summary>
    /// 视频信息解析接口，目前凡是用程序来解析网页获取视频资源的都实现此接口
    /// </summary>
    public interface VideoInfoParserInterface
    {
        SpideredVideoInfo GetInfo(string webpageUrl);
    }
}
