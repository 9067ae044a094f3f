using System;

namespace Zenvitor.Net.Video
{
    /// <summary>
    /// Finds the video of a web page with the parser of the page's site.
    /// </summary>
    public class VideoSpider
    {
        /// <summary>
        /// Parses the page with the parser of its host (NHKOrJP for nhk.or.jp), any other page with
        /// WebPage, then fills in Host, SuggestedName and FileSize. A malformed address throws.
        /// </summary>
        public static SpideredVideoInfo GetInfo(string url)
        {
            string host = new Uri(url).Host.ToLower();
            SpideredVideoInfo info = host.Contains("nhk.or.jp")
                ? new VideoInfoParser.NHKOrJP().GetInfo(url)
                : new VideoInfoParser.WebPage().GetInfo(url);
            info.CheckData();
            return info;
        }
    }
}
