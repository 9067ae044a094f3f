/*
 * Contract for parsers that recognise playlist URIs and return one page of listed videos.
 */
using System;

namespace Zenvitor.Net.Video.PlaylistParser
{
    public interface VideoPlaylistParserInterface
    {
        bool IsPlaylist(Uri uri);
        string[] Columns { get;  }
        PlaylistVideoInfo GetList(string webpageUrl, int page);

    }
}
