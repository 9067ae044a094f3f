/*
 * Holds everything spidered for one video page: it extends a segment item with host, thumbnail,
 * suggested name, error text and sub-segments. CheckData is run after parsing. It derives Host
 * from WebpageUrl, and when the top-level URL is missing or not plain HTTP it copies in the widest
 * HTTP, non-DASH format through reflection. It then defaults SuggestedName to Title and sums
 * segment sizes. GetVideoQualityInfo picks a per-host table of format IDs, indexed by
 * enumVideoQuality, and GetVideoQualityInfoWithTags searches Formats with it, issuing HEAD
 * requests for paired video/audio entries. GetYouTubeDashAudioItem separately picks one DASH audio
 * format by extension and bitrate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zenvitor.Net.Video
{
    public class SpideredVideoInfo : SpideredVideoSegmentItem
    {
        private string _ErrorMessage;
        private string _Host;
        private string _Thumbnail;
        private string _SuggestedName;
        private SpideredVideoSegmentItem[] _Segments;
        private string _DownloadHelperOutput;

        /// <summary>
        /// Strings start empty rather than null, while Segments starts null, which ToString and
        /// CheckData treat as having no segments.
        /// </summary>
        public SpideredVideoInfo()
        {
            ErrorMessage = string.Empty;
            Host = string.Empty;
            Thumbnail = string.Empty;
            SuggestedName = string.Empty;
            Segments = null;
            DownloadHelperOutput = string.Empty;
        }

        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                _ErrorMessage = value;
            }
        }

        public string Host
        {
            get
            {
                return _Host;
            }
            set
            {
                _Host = value;
            }
        }

        public string Thumbnail
        {
            get
            {
                return _Thumbnail;
            }
            set
            {
                _Thumbnail = value;
            }
        }

        public string SuggestedName
        {
            get
            {
                return _SuggestedName;
            }
            set
            {
                _SuggestedName = value;
            }
        }

        public SpideredVideoSegmentItem[] Segments
        {
            get
            {
                return _Segments;
            }
            set
            {
                _Segments = value;
            }
        }

        public string DownloadHelperOutput
        {
            get
            {
                return _DownloadHelperOutput;
            }
            set
            {
                _DownloadHelperOutput = value;
            }
        }

        /// <summary>
        /// Builds a multi-line dump for logging, one label padded to 20 characters per line, with
        /// formats and segments listed under their counts.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("********* SpideredVideoInfo ***********"));
            sb.AppendLine(string.Format("{0,-20}: {1}", "WebpageUrl", this.WebpageUrl));

            // True only when ErrorMessage is set and VideoUrl is empty; an error alongside a
            // usable URL still prints the full record.
            if (!(string.IsNullOrEmpty(this.ErrorMessage) || !string.IsNullOrEmpty(this.VideoUrl)))
            {
                sb.AppendLine(string.Format("{0,-20}: {1}", "Error", this.ErrorMessage));
                return sb.ToString();
            }

            sb.AppendLine(string.Format("{0,-20}: {1}", "VideoID", this.VideoID));
            sb.AppendLine(string.Format("{0,-20}: {1}", "IsDashVideo", this.IsDashVideo));
            sb.AppendLine(string.Format("{0,-20}: {1}", "IsDashAudio", this.IsDashAudio));
            sb.AppendLine(string.Format("{0,-20}: {1}", "Title", this.Title));
            sb.AppendLine(string.Format("{0,-20}: {1}", "VideoUrl", this.VideoUrl));
            sb.AppendLine(string.Format("{0,-20}: {1}", "FormatID", this.FormatID));
            sb.AppendLine(string.Format("{0,-20}: {1}", "FormatName", this.FormatName));
            sb.AppendLine(string.Format("{0,-20}: {1}", "FormatNote", this.FormatNote));
            sb.AppendLine(string.Format("{0,-20}: {1}", "ExtensionName", this.ExtensionName));
            sb.AppendLine(string.Format("{0,-20}: {1}", "Duration", this.Duration));
            sb.AppendLine(string.Format("{0,-20}: {1}", "FileSize", this.FileSize));
            sb.AppendLine(string.Format("{0,-20}: {1}", "Thumbnail", this.Thumbnail));
            sb.AppendLine(string.Format("{0,-20}: {1}", "VideoCodec", this.VideoCodec));
            sb.AppendLine(string.Format("{0,-20}: {1}", "AudioCodec", this.AudioCodec));
            sb.AppendLine(string.Format("{0,-20}: {1}", "UserAgent", this.HttpHeaderUserAgent));
            sb.AppendLine(string.Format("{0,-20}: {1}", "Cookie", this.HttpHeaderCookie));
            sb.AppendLine(string.Format("{0,-20}: {1}", "Referer", this.HttpHeaderReferer));

            // Formats is enumerated here, so a null Formats is reported as a count of 0 instead of
            // throwing.
            if (this.Formats != null)
            {
                sb.AppendLine(string.Format("{0,-20}: {1}", "Formats", this.Formats.Count()));
                foreach (SpideredVideoFormatItem spideredVideoFormatItem in this.Formats)
                {
                    sb.AppendLine(string.Format("{0,-20} {1}", "", spideredVideoFormatItem));
                }
            }
            else
            {
                sb.AppendLine(string.Format("{0,-20}: {1}", "Formats", 0));
            }

            if (this.Segments != null)
            {
                sb.AppendLine(string.Format("{0,-20}: {1}", "Segments", this.Segments.Count()));
                foreach (SpideredVideoSegmentItem spideredVideoSegmentItem in this.Segments)
                {
                    sb.AppendLine(string.Format("{0,-20}{1}", "", spideredVideoSegmentItem));
                }
            }
            else
            {
                sb.AppendLine(string.Format("{0,-20}: {1}", "Segments", 0));
            }

            // AppendLine adds its own line break after "\r\n", so records are followed by a blank
            // separator line.
            sb.AppendLine("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Copies every readable property of obj whose value is non-empty when converted to a
        /// string, skipping names in excludeProperties. Each property of obj must exist on this
        /// type; a null value is treated as empty.
        /// </summary>
        internal void CopyFrom(SpideredBasicVideoInfo obj, List<string> excludeProperties)
        {
            // Uses obj's runtime type, so properties declared on a derived class such as
            // SpideredVideoFormatItem are copied too.
            System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties();
            foreach (System.Reflection.PropertyInfo proSource in properties)
            {
                System.Reflection.PropertyInfo proDest = this.GetType().GetProperty(proSource.Name);
                string destValue = proDest.GetValue(this, null)?.ToString() ?? string.Empty;
                string sourceValue = proSource.GetValue(obj, null)?.ToString() ?? string.Empty;
                // Emptiness is judged on the string form, so only null and empty strings are
                // skipped; a numeric 0 becomes "0" and a bool false becomes "False", and both
                // still overwrite this object's values.
                if (!excludeProperties.Contains(proDest.Name) && !string.IsNullOrEmpty(sourceValue))
                {
                    // Copies the original object, not its string form, so the destination keeps
                    // its own type; PropertyInfo.SetValue throws if the destination has no setter.
                    proDest.SetValue(this, proSource.GetValue(obj, null), null);
                }
            }
        }

        /// <summary>
        /// Normalises the record after a parser fills it; callers rely on it to set Host,
        /// SuggestedName and the summed FileSize.
        /// </summary>
        public void CheckData()
        {
            // Any exception, such as a null or relative WebpageUrl in the Uri constructor,
            // silently ends the remaining steps, and whatever was already assigned stays.
            try
            {
                this.Host = new Uri(this.WebpageUrl).Host.ToLower().Replace("www.", "");

                // A format is only borrowed when the page-level entry cannot be downloaded
                // directly over HTTP.
                if (this.ProtocolType != Zenvitor.Net.Video.enumProtocolType.Protocol_HTTP || string.IsNullOrEmpty(this.VideoUrl))
                {
                    SpideredVideoFormatItem bestFormat = null;
                    if (this.Formats != null)
                    {
                        int maxWidth = 0;
                        foreach (SpideredVideoFormatItem format in this.Formats)
                        {
                            // Skips non-HTTP, DASH and non-HashVideoAndAudio formats; because
                            // narrower ones are skipped with < rather than <=, ties go to the
                            // later format. Widths 640, 1280, 1280 select the third, and a width
                            // of 0 can still win when nothing is wider.
                            if (format.ProtocolType != Zenvitor.Net.Video.enumProtocolType.Protocol_HTTP || format.IsDash || (!format.HashVideoAndAudio || format.Width < maxWidth))
                            {
                                continue;
                            }
                            bestFormat = format;
                            maxWidth = format.Width;
                        }
                    }

                    if (bestFormat != null)
                    {
                        // Keeps the page's own title, duration and name instead of the format's
                        // values.
                        List<string> excludeProperties = new List<string> {
                            "Title",
                            "Duration",
                            "SuggestedName"
                        };
                        this.CopyFrom(bestFormat, excludeProperties);
                    }
                }

                // Runs after the format copy, so a SuggestedName copied from the format is not
                // replaced by Title.
                if (string.IsNullOrEmpty(this.SuggestedName))
                {
                    this.SuggestedName = this.Title;
                }

                if (this.Segments != null)
                {
                    // FileSize becomes the sum only if every segment reports a positive size. For
                    // example, sizes 100, 200, 0 leave FileSize unchanged, and an empty array sets
                    // it to 0.
                    long totalSize = 0L;
                    bool isAllSegmentHasSize = true;
                    foreach (SpideredVideoSegmentItem segment in this.Segments)
                    {
                        if (segment.FileSize > 0L)
                        {
                            totalSize += segment.FileSize;
                        }
                        else
                        {
                            isAllSegmentHasSize = false;
                        }

                        // Each missing header is filled from the first segment that has one; later
                        // segments never override it.
                        if (string.IsNullOrEmpty(this.HttpHeaderCookie) && !string.IsNullOrEmpty(segment.HttpHeaderCookie))
                        {
                            this.HttpHeaderCookie = segment.HttpHeaderCookie;
                        }

                        if (string.IsNullOrEmpty(this.HttpHeaderReferer) && !string.IsNullOrEmpty(segment.HttpHeaderReferer))
                        {
                            this.HttpHeaderReferer = segment.HttpHeaderReferer;
                        }

                        if (string.IsNullOrEmpty(this.HttpHeaderUserAgent) && !string.IsNullOrEmpty(segment.HttpHeaderUserAgent))
                        {
                            this.HttpHeaderUserAgent = segment.HttpHeaderUserAgent;
                        }
                    }

                    if (isAllSegmentHasSize)
                    {
                        this.FileSize = totalSize;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns null for hosts without a table, and also when Formats is null.
        /// </summary>
        public SpideredVideoQualityInfo GetVideoQualityInfo(enumVideoQuality VideoQuality)
        {
            string[][] qualityTags = null;
            if (string.IsNullOrEmpty(this.Host))
            {
                // Falls back to computing Host here when CheckData has not run; unlike CheckData,
                // a bad WebpageUrl throws from this point.
                this.Host = new Uri(this.WebpageUrl).Host.ToLower().Replace("www.", "");
            }

            string host = this.Host;
            switch (host)
            {
                case "youtube.com":
                case "youtu.be":
                case "m.youtube.com":
                    {
                        string[] strArray2 = new string[] { "85", "84", "102", "83", "101", "82", "100" };
                        string[] strArray3 = new string[] { "38", "266|141,140,139,256,258,328", "315,313,272|172,171", "264|141,140,139", "308,271|172,171" };
                        string[] strArray4 = new string[] { "37", "137,299|141,140,139,256,258,328", "46", "170,248,303|172,171", "22", "136,298|141,140,139", "45", "169,247,302|172,171" };
                        string[] source = new string[] { "59", "78", "18", "134,135,212|140,141,139,256,258,328", "168,218,219|171,172", "35", "34", "6", "5", "44", "43" };
                        string[] collection = new string[] { "6", "5", "36", "17", "3" };
                        // Enumerable.Union keeps first-seen order and drops duplicates, so IDs
                        // listed in both the SD and LD arrays appear once, after the eight leading
                        // IDs.
                        string[] strArray8 = Enumerable.ToArray<string>(Enumerable.Union<string>(Enumerable.Union<string>(new string[] { "141", "172", "140", "171", "251", "250", "139", "249" }, source), collection));
                        // Row position equals the enumVideoQuality value: 3D, 4K, HD, SD, LD,
                        // Audio. Each entry is either a comma list of FormatIDs or a "video
                        // list|audio list" pair.
                        qualityTags = new string[][] { strArray2, strArray3, strArray4, source, collection, strArray8 };
                        break;
                    }

                case "dailymotion.com":
                case "dai.ly":
                    {
                        string[] strArray10 = new string[] { "hd1080", "hd", "hd720", "http-1080", "http-720" };
                        string[] strArray11 = new string[] { "hq", "standard", "http-480", "http-380" };
                        string[] strArray12 = new string[] { "ld", "http-240" };
                        string[] strArray13 = Enumerable.ToArray<string>(Enumerable.Union<string>(Enumerable.Union<string>(strArray11, strArray12), strArray10));
                        // The single empty-string rows give no candidates for 3D and 4K on these
                        // hosts, because empty tags are skipped during the search.
                        qualityTags = new string[][] { new string[] { "" }, new string[] { "" }, strArray10, strArray11, strArray12, strArray13 };
                        break;
                    }

                case "vimeo.com":
                    {
                        string[] strArray15 = new string[] { "h264-hd", "hd", "http-1080p", "http-720p" };
                        string[] strArray16 = new string[] { "h264-sd", "sd", "http-540p", "http-360p" };
                        string[] strArray17 = new string[] { "h264-mobile", "mobile", "other", "http-270p" };
                        string[] strArray18 = Enumerable.ToArray<string>(Enumerable.Union<string>(Enumerable.Union<string>(strArray16, strArray17), strArray15));
                        qualityTags = new string[][] { new string[] { "" }, new string[] { "" }, strArray15, strArray16, strArray17, strArray18 };
                        break;
                    }

                case "vevo.com":
                    {
                        string[] strArray20 = new string[] { "SMIL_4392", "SMIL_3328", "SMIL_2528", "6029", "4895", "3814", "High", "http-akamai-High", "http-amazon-High" };
                        string[] strArray21 = new string[] { "SMIL_1728", "SMIL_1328", "SMIL_864", "SMIL_564", "Med", "3080", "1645", "1113", "766", "605", "http-akamai-Med", "http-amazon-Med" };
                        string[] strArray22 = new string[] { "Low", "398", "225", "http-akamai-Low", "http-amazon-Low" };
                        string[] strArray23 = Enumerable.ToArray<string>(Enumerable.Union<string>(Enumerable.Union<string>(strArray21, strArray22), strArray20));
                        qualityTags = new string[][] { new string[] { "" }, new string[] { "" }, strArray20, strArray21, strArray22, strArray23 };
                        break;
                    }
            }

            // Starts the non-recursive search, which builds its own quality order from
            // VideoQuality.
            return this.GetVideoQualityInfoWithTags(VideoQuality, qualityTags, null, false);
        }

        /// <summary>
        /// The default bitrate is 0x80, which is 128.
        /// </summary>
        public SpideredVideoFormatItem GetYouTubeDashAudioItem(string videoExtensionName, int expexpectBitrate = 0x80)
        {
            int i = 0;
            SpideredVideoFormatItem targetItem = null;
            SpideredVideoFormatItem exactItem = null;
            string host = new Uri(this.WebpageUrl).Host.ToLower().Replace("www.", "");

            // For any other host this returns null, since exactItem is still unset.
            if (!(host.Contains("youtube.com") || host.Contains("youtu.be") || host.Contains("m.youtube.com")))
            {
                return exactItem;
            }

            string[] extensionNameCollection = null;
            // Prefers audio whose container matches the video: webm video tries webm then m4a, and
            // anything else tries m4a first.
            if (videoExtensionName.ToLower() == "webm")
            {
                extensionNameCollection = new string[] { "webm", "m4a" };
            }
            else
            {
                extensionNameCollection = new string[] { "m4a", "webm" };
            }

            foreach (string extensionName in extensionNameCollection)
            {
                // Formats must be set here, since it is enumerated without a null test.
                foreach (SpideredVideoFormatItem item in this.Formats)
                {
                    if (item.IsDashAudio && item.ExtensionName == extensionName)
                    {
                        // When several items share the expected bitrate, the last one in Formats
                        // wins.
                        if (expexpectBitrate == item.AudioBitrate)
                        {
                            exactItem = item;
                        }

                        // The best bitrate and its item carry across both extension passes. A
                        // later extension's item replaces the current best only if its bitrate is
                        // strictly higher, and bitrates of 0 or less never qualify.
                        if (item.AudioBitrate > i)
                        {
                            i = item.AudioBitrate;
                            targetItem = item;
                        }
                    }
                }

                // An exact match in the preferred extension returns before the other extension is
                // examined. Example for webm video: webm items at 160 and 70, plus m4a at 128,
                // give the m4a item only because webm had no 128.
                if (exactItem != null)
                {
                    return exactItem;
                }
            }

            // With no exact match anywhere, the highest bitrate seen is returned, or null when
            // none was found.
            if (exactItem == null)
            {
                exactItem = targetItem;
            }

            return exactItem;
        }

        /// <summary>
        /// Searches Tags row by row in Qualities order and returns the first format, or audio/video
        /// pair, found in Formats.
        /// </summary>
        private SpideredVideoQualityInfo GetVideoQualityInfoWithTags(enumVideoQuality VideoQuality, string[][] Tags, List<enumVideoQuality> Qualities = null, bool isRecursion = false)
        {
            // Tags is null for unsupported hosts, so both cases yield null rather than an empty
            // result.
            if (Tags == null || this.Formats == null)
            {
                return null;
            }

            SpideredVideoQualityInfo returnInfo = new SpideredVideoQualityInfo();
            // Example: HD (2) gives HD, SD, LD, Audio. A value above Quality_Audio yields an empty
            // list.
            if (Qualities == null)
            {
                Qualities = new List<enumVideoQuality>();
                for (int i = (int)VideoQuality; i <= (int)enumVideoQuality.Quality_Audio; i++)
                {
                    Qualities.Add((enumVideoQuality)i);
                }
            }

            foreach (enumVideoQuality itemQuality in Qualities)
            {
                // Tags must have a row for every enum value up to 5; otherwise this indexing
                // throws.
                string[] qualityVideoTags = Tags[((int)itemQuality)];
                foreach (string qualityVideoTag in qualityVideoTags)
                {
                    // The pair form needs both a video and an audio match; within each list, the
                    // first ID present in Formats is used.
                    if (qualityVideoTag.Contains("|"))
                    {
                        string[] videoTags = qualityVideoTag.Split('|')[0].Split(',');
                        string[] audioTags = qualityVideoTag.Split('|')[1].Split(',');

                        SpideredBasicVideoInfo videoItem = null;
                        SpideredBasicVideoInfo audioItem = null;

                        foreach (string videoTag in videoTags)
                        {
                            if (videoItem == null)
                            {
                                videoItem = Formats.FirstOrDefault(x => x.FormatID == videoTag);
                            }
                        }

                        foreach (string audioTag in audioTags)
                        {
                            if (audioItem == null)
                            {
                                audioItem = Formats.FirstOrDefault(x => x.FormatID == audioTag);
                            }
                        }

                        if (videoItem != null && audioItem != null)
                        {
                            // HEAD requests fill FileSize from Content-Length, which is -1 when
                            // the server omits it. If either response is null, this pair is
                            // dropped and the next tag is tried.
                            System.Net.HttpWebResponse videoHeader = Zenvitor.CommUtilities.EasyHttp.Head(videoItem.VideoUrl).HttpWebResponse;
                            if (videoHeader != null)
                            {
                                videoItem.FileSize = (long)videoHeader.ContentLength;

                                System.Net.HttpWebResponse audioHeader = Zenvitor.CommUtilities.EasyHttp.Head(audioItem.VideoUrl).HttpWebResponse;
                                if (audioHeader != null)
                                {
                                    audioItem.FileSize = (long)audioHeader.ContentLength;

                                    // Items lists the audio entry first, then the video entry.
                                    returnInfo.Items = new SpideredBasicVideoInfo[] { audioItem, videoItem };
                                    return returnInfo;
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(qualityVideoTag))
                    {
                        // Entries without "|" are tried ID by ID in listed order, and the first
                        // present format is returned alone.
                        string[] formatIDs = qualityVideoTag.Split(',');
                        foreach (string formatID in formatIDs)
                        {
                            SpideredVideoFormatItem matchedFormat = this.Formats.FirstOrDefault(x => x.FormatID == formatID);
                            if (matchedFormat != null)
                            {
                                returnInfo.Items = new SpideredBasicVideoInfo[] { matchedFormat };
                                return returnInfo;
                            }
                        }
                    }
                }
            }

            // Only one fallback pass is made; if the reordered search also fails, the result is
            // null.
            if (isRecursion)
            {
                return null;
            }

            // The fallback order is the higher enum values up to LD, then the lower ones down to
            // 3D, omitting the requested quality. Example: SD gives LD, HD, 4K, 3D, and Audio
            // gives LD, SD, HD, 4K, 3D.
            List<enumVideoQuality> listQualities = new List<enumVideoQuality>();
            for (int i = (int)VideoQuality; i <= (int)enumVideoQuality.Quality_LD; i++)
            {
                if (!listQualities.Contains((enumVideoQuality)i) && i != (int)VideoQuality)
                {
                    listQualities.Add((enumVideoQuality)i);
                }
            }

            for (int i =(int)VideoQuality; i >= (int)enumVideoQuality.Quality_3D; i--)
            {
                if (!listQualities.Contains((enumVideoQuality)i) && i != (int)VideoQuality)
                {
                    listQualities.Add((enumVideoQuality)i);
                }
            }

            // The quality argument is only read when Qualities is null, so Quality_4K has no
            // effect here; isRecursion stops further retries.
            return this.GetVideoQualityInfoWithTags(enumVideoQuality.Quality_4K, Tags, listQualities, true);
        }
    }
}
