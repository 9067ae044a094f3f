/*
 * Contract for detecting playlist URIs and fetching their video listings one page at a time.
 */
using System;
namespace Zenvitor.Net.Video.PlaylistParser
{
    interface VideoPlaylistParserInterface
    {

        //判断网站是否支持批量下载（即列出所有视频）
        bool IsPlaylist(Uri uri);

        //网站支持批量下载，解析并输出列表
        string[] Columns { get; }

        PlaylistVideoInfo GetList(string webpageUrl, int page);
    }
}
