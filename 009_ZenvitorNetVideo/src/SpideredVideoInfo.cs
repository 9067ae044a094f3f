/*
 * Holds the crawled result for one video page on top of the inherited segment fields, adding page
 * URL, host, thumbnail, suggested file name, segment list and helper output. CheckData normalizes
 * an instance once its fields and Formats are set: it derives Host from WebpageUrl, pulls the
 * widest direct HTTP format into the top-level fields when there is no direct link, falls back
 * from SuggestedName to Title, and merges segment sizes and headers. GetVideoQualityInfo switches
 * on that Host to pick per-site tables of format-ID tags indexed by enumVideoQuality. It passes
 * them to GetVideoQualityInfoWithTags, which searches Formats for the requested level and lower
 * ones, then retries once over neighbouring levels. The constructor leaves Host empty, so the site
 * tables are reached only after Host is set, normally by CheckData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenvitor.CommUtilities;


namespace Zenvitor.Net.Video
{
    /// <summary>
    /// 爬虫抓取的视频额外的属性
    /// </summary>
    public class SpideredVideoInfo : SpideredVideoSegmentItem
    {
        private string _WebpageUrl;//视频网页地址
        private string _ErrorMessage;//处理错误消息文本
        private string _Host;//视频网页域名
        private string _Thumbnail;//视频缩略图
        private string _SuggestedName;//建议保存的视频文件名  (可以是无效的文件名，需要转化)
        private SpideredVideoSegmentItem[] _Segments;//视频片段清单
        private string _DownloadHelperOutput;//downlodahlper的输出文本

        /// <summary>
        /// Strings start empty rather than null; Segments starts null, which ToString reports as 0
        /// segments and CheckData skips.
        /// </summary>
        public SpideredVideoInfo()
        {
            this.WebpageUrl = string.Empty;
            this.ErrorMessage = string.Empty;
            this.Host = string.Empty;
            this.Thumbnail = string.Empty;
            this.SuggestedName = string.Empty;
            this.Segments = null;
            this.DownloadHelperOutput = string.Empty;
        }

        /// <summary>
        /// 视频网页地址
        /// </summary>
        public string WebpageUrl
        {
            get { return _WebpageUrl; }
            set { _WebpageUrl = value; }
        }

        /// <summary>
        /// 处理错误消息文本
        /// </summary>
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set { _ErrorMessage = value; }
        }
        /// <summary>
        /// 视频网页域名
        /// </summary>
        public string Host
        {
            get { return _Host; }
            set { _Host = value; }
        }

        /// <summary>
        /// 视频缩略图
        /// </summary>
        public string Thumbnail
        {
            get { return _Thumbnail; }
            set { _Thumbnail = value; }
        }

        /// <summary>
        /// 建议保存的视频文件名  (可以是无效的文件名，需要转化)
        /// </summary>
        public string SuggestedName
        {
            get { return _SuggestedName; }
            set { _SuggestedName = value; }
        }

        
        
        /// <summary>
        /// 视频片断列表
        /// </summary>
        public SpideredVideoSegmentItem[] Segments
        {
            set { _Segments = value; }
            get { return _Segments; }
        }

        /// <summary>
        /// DownloadHelper的输出文本(输出文本可忽略)
        /// </summary>
        public string DownloadHelperOutput
        {
            get { return _DownloadHelperOutput; }
            set { _DownloadHelperOutput = value; }
        }

        /// <summary>
        /// Builds a multi-line dump with one left-aligned 10-character label per scalar value, then
        /// a count line and one indented line per entry for Formats and Segments, printing a count
        /// of 0 when either is null.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("********* SpideredVideoInfo ***********"));
            sb.AppendLine(string.Format("{0,-10}: {1}", "VideoID", this.VideoID));
            sb.AppendLine(string.Format("{0,-10}: {1}", "WebpageUrl", this.WebpageUrl));
            sb.AppendLine(string.Format("{0,-10}: {1}", "Title", this.Title));
            sb.AppendLine(string.Format("{0,-10}: {1}", "VideoUrl", this.VideoUrl));
            sb.AppendLine(string.Format("{0,-10}: {1}", "FormatID", this.FormatID));
            sb.AppendLine(string.Format("{0,-10}: {1}", "FormatName", this.FormatName));
            sb.AppendLine(string.Format("{0,-10}: {1}", "FormatNote", this.FormatNote));
            sb.AppendLine(string.Format("{0,-10}: {1}", "Duration", this.Duration));
            sb.AppendLine(string.Format("{0,-10}: {1}", "FileSize", this.FileSize));
            sb.AppendLine(string.Format("{0,-10}: {1}", "Thumbnail", this.Thumbnail));

            sb.AppendLine(string.Format("{0,-10}: {1}", "UserAgent", this.HttpHeaderUserAgent));
            sb.AppendLine(string.Format("{0,-10}: {1}", "Cookie", this.HttpHeaderCookie));
            sb.AppendLine(string.Format("{0,-10}: {1}", "Referer", this.HttpHeaderReferer));

            if (this.Formats != null)
            {
                sb.AppendLine(string.Format("{0,-10}: {1}", "Formats", this.Formats.Count()));
                foreach (SpideredVideoFormatItem item in this.Formats)
                {
                    sb.AppendLine(string.Format("{0,-10} {1}", "", item));
                }
            }
            else
            {
                sb.AppendLine(string.Format("{0,-10}: {1}", "Formats", 0));
            }

            if (this.Segments != null)
            {
                sb.AppendLine(string.Format("{0,-10}: {1}", "Segments", this.Segments.Count()));
                foreach (SpideredVideoSegmentItem item in this.Segments)
                {
                    sb.AppendLine(string.Format("{0,-10}{1}", "", item));
                }
            }
            else
            {
                sb.AppendLine(string.Format("{0,-10}: {1}", "Segments", 0));
            }

            // AppendLine of a line break adds two breaks in total, so each dump ends with a blank
            // line that separates it from the next.
            sb.AppendLine("\r\n");

            return sb.ToString();
        }


        /// <summary>
        /// Copies, by reflection, each public property of obj's runtime type onto the same-named
        /// property of this object. A property is skipped when this type has no property of that
        /// name, when its name is in excludeProperties, or when the source value is null or has an
        /// empty string form. Enum and numeric values always have a non-empty string form, so they
        /// are copied even when zero.
        /// </summary>
        internal void CopyFrom(SpideredBasicVideoInfo obj, List<string> excludeProperties)
        {
            System.Reflection.PropertyInfo[] fromProperties = obj.GetType().GetProperties();

            for (int i = 0; i < fromProperties.Length; i++)
            {
                System.Reflection.PropertyInfo fromProperty = fromProperties[i];

                // Properties of the source type that do not exist on this type are skipped, and a
                // null value is treated as empty.
                System.Reflection.PropertyInfo toProperty = this.GetType().GetProperty(fromProperty.Name);
                if (toProperty == null) { continue; }
                object toObj = toProperty.GetValue(this, null);
                string toString = toObj == null ? string.Empty : toObj.ToString();

                object fromObj = fromProperty.GetValue(obj, null);
                string fromString = fromObj == null ? string.Empty : fromObj.ToString();

                if (!excludeProperties.Contains(toProperty.Name) && !string.IsNullOrEmpty(fromString))
                {
                    toProperty.SetValue(this, fromProperty.GetValue(obj, null), null);
                }

            }
        }

        /// <summary>
        /// GetVideoQualityInfo switches on the Host derived here. Any exception, for example from
        /// the Uri constructor on an empty or relative WebpageUrl, is caught, and every step after
        /// the one that threw is skipped.
        /// </summary>
        internal void CheckData()
        {
            try
            {
                //软件界面的host
                this.Host = (new Uri(this.WebpageUrl).Host.ToLower()).Replace("www.", "");

                //如果属性VideoUrl为空，从清晰度最高的formats子项复制属性值(只能有和清晰度完全匹配的，不能用相近的替代)
                if ((this.ProtocolType != enumProtocolType.Protocol_HTTP) || string.IsNullOrEmpty(this.VideoUrl))
                {
                   //找出清晰度最高的Format
                    SpideredVideoFormatItem item1 = null;
                    // Runs when the top-level link is not plain HTTP or is missing. Candidates are
                    // HTTP, non-DASH formats. Because of >=, a later format wins a width tie, and
                    // a format of width 0 still qualifies when nothing wider exists. Example:
                    // widths 640, 1280, 1280 pick the third.
                    if(this.Formats!=null)
                    {
                        int maxwidth= 0;
                        foreach (SpideredVideoFormatItem item2 in this.Formats)
                        {
                            if (item2.ProtocolType == enumProtocolType.Protocol_HTTP && item2.IsDash == false && item2.Width >= maxwidth )
                            {
                                item1 = item2;
                                maxwidth = item2.Width;
                            }
                        }
                    }

                   //复制属性
                    if(item1 != null)
                    {
                        // Title, Duration and SuggestedName keep the page-level values. Every
                        // other non-empty property of the chosen format overwrites this object's,
                        // including ProtocolType and a non-empty VideoUrl, so afterwards the
                        // top-level link describes that format.
                        List<string> excludeProperties = new List<string>() { "Title", "Duration", "SuggestedName" };
                        this.CopyFrom(item1, excludeProperties);
                    }

                }


                //SuggestedName为空则采用使用标题替代
                if (string.IsNullOrEmpty(this.SuggestedName))
                {
                    // Title may itself be empty, in which case SuggestedName stays empty.
                    this.SuggestedName = this.Title;
                }


                //视频分段
                Int64 totalfilesize = 0;bool flag1 = true;
                // Segment sizes are summed only if every segment reports a positive FileSize; one
                // zero or negative size leaves FileSize untouched. Example: sizes 100 and 200 give
                // 300, while 100 and 0 keep the old FileSize. An empty array leaves flag1 true and
                // sets FileSize to 0.
                if (this.Segments != null)
                {
                    foreach (SpideredVideoSegmentItem item in this.Segments)
                    {
                        if (item.FileSize > 0) { totalfilesize = totalfilesize + item.FileSize; }
                        else { flag1 = false; }

                        // Each of the three headers is filled only while this object's own value
                        // is empty, so it takes the first segment that has one and later segments
                        // never overwrite it.
                        if (string.IsNullOrEmpty(this.HttpHeaderCookie) && !string.IsNullOrEmpty(item.HttpHeaderCookie)) { this.HttpHeaderCookie = item.HttpHeaderCookie; }
                        if (string.IsNullOrEmpty(this.HttpHeaderReferer) && !string.IsNullOrEmpty(item.HttpHeaderReferer)) { this.HttpHeaderReferer = item.HttpHeaderReferer; }
                        if (string.IsNullOrEmpty(this.HttpHeaderUserAgent) && !string.IsNullOrEmpty(item.HttpHeaderUserAgent)) { this.HttpHeaderUserAgent = item.HttpHeaderUserAgent; }
                    }
                    if (flag1) { this.FileSize = totalfilesize; }
                }
                
            }
            catch (Exception ex)
            {
            }    
        }

        /// <summary>
        /// 根据画质名称获取匹配的视频画质信息
        /// </summary>
        /// <param name="VideoQuality"></param>
        /// <returns></returns>
        public SpideredVideoQualityInfo GetVideoQualityInfo(enumVideoQuality VideoQuality)
        {
            // Each case builds six tag arrays whose position in tagsall equals the
            // enumVideoQuality value they serve, from 0 for 3D to 5 for Audio. The order of the
            // array literal, not the variable names, decides the mapping. A tag is either a comma
            // list of format IDs tried in order, or video IDs and audio IDs separated by a bar,
            // meaning a separate video and audio pair. Empty tags are ignored.
            Array[] tagsall = null;

            switch (this.Host)
            {
                case "youtube.com":
                case "youtu.be":
                    {
                        //参考 https://en.wikipedia.org/wiki/YouTube#Quality_and_formats

                        //3D (因为是3维格式的，通常是不播放的)
                        string[] Tags1 = { "85", "84", "83", "82", "100", "101", "102" };

                        //4K (2160p/ultrahd)
                        string[] Tags4 = { "38", "266|141,140,139", "315,313,272|172,171", "264|141,140,139", "308,271|172,171" };

                        //Full HD (1080p)
                        string[] Tags2 = { "37", "137,299|141,140,139", "46", "170,248,303|172,171", "22", "136,298|141,140,139", "45", "169,247,302|172,171" };

                        //HD(720p)
                        string[] Tags3 = { "59", "78", "18", "35", "34", "6", "5", "44", "43" };

                        //LD(360p)
                        string[] Tags5 = { "6", "5", "36", "17", "3" };

                        //Audio (只有声音,没有图像)
                        string[] Tags6 = Enumerable.Union(Enumerable.Union(new string[] { "141", "172", "140", "171", "251", "250", "139", "249" }, Tags3), Tags5).ToArray();

                        // The audio slot is the union of the audio-only IDs with the position 3
                        // and position 4 lists. Enumerable.Union keeps first-seen order and drops
                        // repeats, such as IDs present in both of those lists.
                        tagsall = new Array[] { Tags1, Tags4, Tags2, Tags3, Tags5, Tags6 };
                        break;
                    }
                case "dailymotion.com":
                case "dai.ly":
                    {
                        //3D
                        string[] Tags1 = { "" };
                        
                        //4K
                        string[] Tags2 = { "" };

                        //Full HD (1080p)
                        string[] Tags3 = { "hd1080","hd", "hd720","http-1080","http-720" };

                        //HD(720p)
                        string[] Tags4 = { "hq", "standard", "http-480", "http-380" };

                        //LD(360p)
                        string[] Tags5 = { "ld", "http-240" };

                        //Audio (只有声音,没有图像)
                        string[] Tags6 = Enumerable.Union(Enumerable.Union(Tags4, Tags5), Tags3).ToArray();

                        // Positions 0 and 1 hold only an empty tag, so 3D and 4K find no exact
                        // match here and the search falls through to other levels. The audio slot
                        // is the union of the position 3, 4 and 2 lists, in that order.
                        tagsall = new Array[] { Tags1, Tags2, Tags3, Tags4, Tags5, Tags6 };
                        break;
                    }
                case "vimeo.com":
                    {
                        //3D
                        string[] Tags1 = { "" };

                        //4K
                        string[] Tags2 = { "" };

                        //Full HD (1080p)
                        string[] Tags3 = { "h264-hd", "hd", "http-1080p", "http-720p" };

                        //HD(720p)
                        string[] Tags4 = { "h264-sd", "sd", "http-540p", "http-360p" };

                        //LD(360p)
                        string[] Tags5 = { "h264-mobile", "mobile", "other", "http-270p" };

                        //Audio (只有声音,没有图像)
                        string[] Tags6 = Enumerable.Union(Enumerable.Union(Tags4, Tags5), Tags3).ToArray();

                        // Same layout as the previous case: empty 3D and 4K slots, and an audio
                        // slot built from the video lists.
                        tagsall = new Array[] { Tags1, Tags2, Tags3, Tags4, Tags5, Tags6 };
                        break;
                    }
                case "vevo.com":
                    {
                        //3D
                        string[] Tags1 = { "" };

                        //4K
                        string[] Tags2 = { "" };

                        //Full HD (1080p)
                        string[] Tags3 = { "SMIL_4392", "SMIL_3328", "SMIL_2528", "6029","4895","3814", "High", "http-akamai-High", "http-amazon-High"};

                        //HD(720p)
                        string[] Tags4 = { "SMIL_1728", "SMIL_1328", "SMIL_864", "SMIL_564", "Med", "3080","1645","1113","766","605", "http-akamai-Med", "http-amazon-Med" };

                        //LD(360p)
                        string[] Tags5 = { "Low","398","225", "http-akamai-Low", "http-amazon-Low" };

                        //Audio (只有声音,没有图像)
                        string[] Tags6 = Enumerable.Union(Enumerable.Union(Tags4, Tags5), Tags3).ToArray();

                        // Same layout again, with empty 3D and 4K slots.
                        tagsall = new Array[] { Tags1, Tags2, Tags3, Tags4, Tags5, Tags6 };
                        break;
                    }
                // Hosts without a table return this object as the only item when it has a direct
                // HTTP link. Otherwise tagsall stays null and the helper returns null.
                default:
                    // Any other site: the page's own media is the one item.
                    if (this.ProtocolType == enumProtocolType.Protocol_HTTP && !string.IsNullOrEmpty(this.VideoUrl))
                        return new SpideredVideoQualityInfo { Items = new SpideredBasicVideoInfo[] { this } };
                    break;
            }

            return GetVideoQualityInfoWithTags(VideoQuality, tagsall);
        }



        /// <summary>
        /// Returns null straight away when Tags or Formats is null. Qualities is null on the first
        /// call, which then tries the requested level and every later level down to Audio.
        /// isRecursion marks the single retry over neighbouring levels, which returns null if it
        /// also finds nothing.
        /// </summary>
        private SpideredVideoQualityInfo GetVideoQualityInfoWithTags(enumVideoQuality VideoQuality, Array[] Tags, List<enumVideoQuality> Qualities = null, bool isRecursion = false)
        {

            if (Tags == null || Formats == null)
            {
                return null;
            }

            SpideredVideoQualityInfo result = new SpideredVideoQualityInfo();

            if (Qualities == null)
            {
                Qualities = new List<enumVideoQuality>();

                // Example: a request for Quality_SD (3) tries SD, LD and then Audio.
                for (int i = (int)VideoQuality; i <= (int)(enumVideoQuality.Quality_Audio); i++)
                {
                    Qualities.Add((enumVideoQuality)i);
                }
            }

            //第1种搜索策略：精确匹配。如果用户要1080P分辨率的视频，查询1080分辨率的视频，精确匹配，匹配的就返回。
            foreach (enumVideoQuality Quality in Qualities)
            {
                //依次搜索用户要求1080p,720p,480p等精确匹配
                string[] tags = (string[])Tags[(int)Quality];

                // Tags are tried in array order, so earlier entries in each table are preferred,
                // and the first tag that resolves ends the whole search.
                for (int i = 0; i < tags.Length; i++)
                {
                    string tag = tags[i];

                    //如果标记里有”|“字符，则返回的是dash音视频格式
                    if (tag.Contains("|"))
                    {
                        //获取视频、音频的格式ID
                        string[] tags1 = tag.Split(new char[] { '|' })[0].Split(new char[] { ',' });
                        string[] tags2 = tag.Split(new char[] { '|' })[1].Split(new char[] { ',' });

                        // Within each half of the tag, IDs are tried left to right and the first
                        // ID present in Formats is taken, so list order is preference order.
                        SpideredBasicVideoInfo video1Item = null;
                        SpideredBasicVideoInfo audio1Item = null;

                        //遍历视频格式ID
                        foreach (string item in tags1)
                        {
                            if (video1Item == null)
                            {
                                video1Item = Formats.FirstOrDefault(x => string.Equals(x.FormatID ?? string.Empty, item));
                            }
                        }
                        //遍历音频格式ID
                        foreach (string item in tags2)
                        {
                            if (audio1Item == null)
                            {
                                audio1Item = Formats.FirstOrDefault(x => string.Equals(x.FormatID ?? string.Empty, item));
                            }
                        }

                        //查询到合适的dash格式，并能获取FileSize大小，返回
                        if (video1Item != null && audio1Item != null)
                        {
                            
                            // Both parts need a HEAD response so their FileSize can be set from
                            // ContentLength. If either request returns null, continue moves on to
                            // the next tag. The result lists audio first, then video, with IsDash
                            // set.
                            System.Net.HttpWebResponse response1 = EasyHttp.Head(video1Item.VideoUrl);
                            if (response1 == null) { continue; }
                            video1Item.FileSize = response1.ContentLength;

                            System.Net.HttpWebResponse response2 = EasyHttp.Head(audio1Item.VideoUrl);
                            if (response2 == null) { continue; }
                            audio1Item.FileSize = response2.ContentLength;

                            result.IsDash = true;
                            result.Items = new SpideredBasicVideoInfo[] { audio1Item, video1Item };
                            return result;

                        }
                        // A pair with either half missing in Formats is skipped; the tag is not
                        // retried as a plain list.
                        continue;
                    }

                    //如果不为空/没有"|"字符处理，则返回的是音频或者视频格式
                    if (!string.IsNullOrEmpty(tag))
                    {
                        // A plain tag may hold several comma-separated IDs. The first one equal to
                        // a format's FormatID, compared exactly with null treated as empty, is
                        // returned as the single item.
                        string[] tags1 = tag.Split(new char[] { ',' });
                        foreach (string item in tags1)
                        {
                            SpideredVideoFormatItem x = Formats.FirstOrDefault(z => string.Equals(z.FormatID ?? string.Empty, item));

                            if (x != null)
                            {
                                result.Items = new SpideredBasicVideoInfo[] { x };
                                return result;
                            }
                        }
                    }

                }

            }

            //recursion是一个标记，防止死循环
            if (isRecursion)
            {
                return null;
            }

            //第2种搜索策略
            //如果用户要1080P分辨率的视频，查询相邻的2160p,720p,第二个邻居480p等的画质。
            //如果用户选择的是720画质，则相邻的是1080p/480p等画质；

            //先时用户选择画质上下的画质名称: 1080,720,480,360,audio画质，获取匹配项.相邻画质的顺序按大小。
            List<enumVideoQuality> Qualities2 = new List<enumVideoQuality>();

            // Neighbour order is the levels after the requested one in the enum, nearest first,
            // then those before it, nearest first; Audio is left out. Example: Quality_HD (2)
            // gives SD, LD, 4K, 3D, while Quality_3D gives 4K, HD, SD, LD.
            for (int i = (int)(VideoQuality); i <= (int)(enumVideoQuality.Quality_LD); i++)
            {
                if (!Qualities2.Contains((enumVideoQuality)i) && i != (int)(VideoQuality))
                {
                    Qualities2.Add((enumVideoQuality)i);
                }
            }

            for (int i = (int)(VideoQuality); i >= (int)(enumVideoQuality.Quality_3D); i--)
            {
                if (!Qualities2.Contains((enumVideoQuality)i) && i != (int)(VideoQuality))
                {
                    Qualities2.Add((enumVideoQuality)i);
                }
            }

            // The retry passes true, so it cannot recurse again, and at most two passes run.
            return GetVideoQualityInfoWithTags(VideoQuality, Tags, Qualities2, true);

        }


    }

    /// <summary>
    /// CheckData and GetVideoQualityInfo test only for Protocol_HTTP. Any other value makes
    /// CheckData look for a direct HTTP format and stops the default host case from returning this
    /// object.
    /// </summary>
    public enum enumProtocolType
    {
        //HTTP链接
        Protocol_HTTP = 0,

        //RTMP链接
        Protocol_RTMP = 1,

        //HDS破解
        Protocol_HDS_F4M = 2,

        //LIVE破解
        Protocol_HLS_M3U8 = 3,

        //RTSP链接
        Protocol_RTSP = 4,

        //MMS链接
        Protocol_MMS = 5,

        //silverlight的解析，视频格式不知道
        Protocol_SILVERLIGHT = 6,

        Protocol_UNKNOWN = 7
    }


    public enum enumVideoPlaylistWebsite
    {
        YouTube = 0,
        Vevo = 1,
        SafariBooksonline = 2,
        Lynda = 3,
        NHKOrJP = 4,
        RaiTV = 5,
        TuDou = 6,
        LeTV = 7,
        None = 8
    }

    public enum enumSearchWebsite
    {
        YouTube = 0,
    }

    /// <summary>
    /// The numeric values serve as indexes into the six-slot tag tables and as loop bounds, with
    /// lower numbers meaning higher quality. Adding or reordering members shifts every lookup.
    /// </summary>
    public enum enumVideoQuality
    {
        Quality_3D = 0,
        Quality_4K = 1,
        Quality_HD = 2,
        Quality_SD = 3,
        Quality_LD = 4,
        Quality_Audio = 5
    }

}
