/*
 * Contract for parsers turning a page URL into SpideredVideoInfo, plus sample URLs.
 */
namespace Zenvitor.Net.Video.VideoInfoParser
{
    /// <summary>
    /// 实时下载视频解析接口
    /// </summary>
    public interface VideoInfoParserInterface
    {
        string[] GetExampleUrls();
        SpideredVideoInfo GetInfo(string webpageUrl);
    }
}
