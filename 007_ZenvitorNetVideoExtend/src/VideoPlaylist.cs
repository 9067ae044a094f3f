/*
 * Works out which playlist site a share URL belongs to, as the first step of GetColumns and
 * GetList. Both call GetDomainFromUrl, which parses the URL, lowercases the host and asks a site
 * parser to confirm a playlist link, falling back to other on any failure.
 */
using Zenvitor.Net.Video.Extend.PlaylistParser;
using System;
using System.Linq;

namespace Zenvitor.Net.Video.Extend
{
    /// <summary>
    /// 视频播放列表操作
    /// </summary>
    public class VideoPlaylist
    {
        #region 获得视频栏目列表

        /// <summary>
        /// 获取视频栏目列表
        /// </summary>
        /// <param name="url">当前视频的分享页面地址</param>
        /// <returns>视频栏目列表[0-栏目第一个，1-栏目第二个，2-已视频播放列表为栏目，5-没有栏目和播放列表]</returns>
        public static string[] GetColumns(String url)
        {

            //获取视频资源的域名
            enumVideoPlaylistWebsite _website = GetDomainFromUrl(url);

            return null;
        }
        #endregion
        #region 获取视频列表

        /// <summary>
        /// 获得视频列表信息
        /// </summary>
        /// <param name="url">视频地址（可直接指定到视列表页面）</param>
        /// <param name="page">页数，从1开始</param>
        /// <returns></returns>
        public static PlaylistVideoInfo GetList(String url, int page = 1)
        {
            PlaylistVideoInfo _item = null;
            try
            {
                // Page numbers count from 1, so zero or a negative value is raised to 1; for
                // example page = -3 becomes 1.
                if (page < 1) page = 1;
                //获取视频资源的域名
                enumVideoPlaylistWebsite _website = GetDomainFromUrl(url);
            }
            catch (Exception) { }
            return _item;
        }
        #endregion

        /// <summary>
        /// 获得视频播放网站枚举
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        static enumVideoPlaylistWebsite GetDomainFromUrl(String url)
        {
            try
            {
                Uri _url = new Uri(url);
                String _host = _url.Host.ToLower();

                #region 匹配网站域名并验证拦截播放列表链接

                // Both tests must pass: a matching host whose page the YouKu parser rejects as a
                // playlist still yields other.
                if (_host.Contains("youku.com") && (new YouKu()).IsPlaylist(_url)) return enumVideoPlaylistWebsite.youku;//优酷
                #endregion
            }
            catch (Exception) { }
            return enumVideoPlaylistWebsite.other;
        }
    }


}
