/*
 * Decides how an intercepted HTTP request is handled by reading its raw lines and returning LetGo
 * to pass it on, TakeOver with a replacement address, or Abandon to drop it. Test pulls the Host
 * and UserAgent headers out with an OptionSet, then takes the request address from the remaining
 * lines. It rebuilds that address into an absolute canonical Uri and parses its query string. It
 * then branches on the host. A watch-style address is derived from video pages, ranged playback
 * chunks are dropped, and the gpc.php requests are resolved by downloading and decoding their play
 * list. VideoDownloader.ProcessingUrls is shared with the downloader, so addresses already in work
 * are abandoned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Options;
using Zenvitor.VideoConverter.Component;
using Newtonsoft.Json.Linq;
using MathExt=Zenvitor.Infrastructure.Extension.MathExt;

namespace Zenvitor.VideoConverter.Model
{
    internal static class DownloadFilters
    {
        public enum FilterResult
        {
            LetGo,
            TakeOver,
            Abandon
        }

        /// <summary>
        /// quality is read only in the gpc.php branch, where Item2 - 1 - Item1 picks an entry from
        /// the decoded play list.
        /// </summary>
        public static FilterResult Test(string[] lines, Tuple<int,int> quality, out string outUrl, out string suggestFilaname, out string originalUrl)
        {
            // Every out value starts as null, so LetGo and Abandon results always leave them null.
            outUrl = suggestFilaname = originalUrl = null;
            string host = null, userAgent = null;
            var unprocessed = new string[0];
            try
            {
                var options = new OptionSet(true, true)
                {
                    {"Host:", s => host = s?.Trim()},
                    {"UserAgent:", s => userAgent = s?.Trim()}
                };
                // Lines the option set does not consume come back as unprocessed; if parsing
                // throws, the array stays empty and the method ends with LetGo.
                unprocessed = options.Parse(lines).ToArray();
            }
            catch
            {
                // ignore
            }
            if (unprocessed.Length > 0)
            {
                // When the first line is a request line such as "GET /a?b=1 HTTP/1.1", each line's
                // second space-separated token is taken ("/a?b=1"). Otherwise only lines starting
                // with "http" are taken whole, which also matches "https". The first non-empty
                // candidate wins.
                var url = unprocessed.Select(s =>
                        unprocessed[0].StartsWith("GET ", StringComparison.OrdinalIgnoreCase)
                            ? s.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Take(2).Skip(1).SingleOrDefault()
                            : (s.StartsWith(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ? s : null)
                    )
                    .FirstOrDefault(s => !string.IsNullOrEmpty(s));
                if (!string.IsNullOrEmpty(url))
                {
                    Uri address;
                    try
                    {
                        if (url.StartsWith(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) || url.StartsWith(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                        {
                            address = new Uri(url).ForceCanonical();
                        }
                        else
                        {
                            // A relative target is rebuilt against the Host header: "/a?b=1"
                            // splits into path "/a" and query "b=1".
                            var pieces = url.Split("?".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            address = new UriBuilder
                            {
                                Scheme = Uri.UriSchemeHttp,
                                Host = host,
                                Path = pieces.Length > 0 ? pieces[0] : string.Empty,
                                Query = pieces.Length > 1 ? pieces[1] : string.Empty

                            }.Uri.ForceCanonical();
                        }
                    }
                    catch
                    {
                        try
                        {
                            // Fallback when UriBuilder rejects the parts: the host and the raw
                            // target are simply concatenated.
                            address = new Uri(!string.IsNullOrEmpty(host) ? Uri.UriSchemeHttp + "://" + host + url : url).ForceCanonical();
                        }
                        catch
                        {
                            return FilterResult.LetGo;
                        }
                    }
                    var requestUrl = address.AbsoluteUri;
                    if (VideoDownloader.ProcessingUrls.ContainsKey(requestUrl))
                    {
                        return FilterResult.Abandon;
                    }
                    // Splitting on "=" drops empty pieces, so a pair like "a=" is skipped and
                    // "t=x=y" keeps "x=y" as its value. Duplicate keys are filtered before
                    // ToDictionary, which would otherwise throw.
                    var queryParams = address.Query.TrimStart(new []{'?'}).Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Where(s => !string.IsNullOrEmpty(s))
                                .Select(s => s.Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)).Where(strings => strings.Length > 1 && !string.IsNullOrEmpty(strings[0])).Distinct(strings => strings[0])
                                .ToDictionary(strings => strings[0], strings => string.Join("=", strings.Skip(1)));
                    if (address.Host.Contains("youtube.com", StringComparison.OrdinalIgnoreCase) || address.Host.Contains("youtu.be", StringComparison.OrdinalIgnoreCase))
                    {
                        var adType = queryParams.ContainsKey("ad_type")
                            ? queryParams["ad_type"]
                            : null;
                        // The id is looked up in order: "v" on a watch page, then "video_id", then
                        // the first path segment on the short host, then the segment after
                        // "embed/". For example, "/embed/abc" has segments "/", "embed/", "abc",
                        // which yields "abc".
                        var videoId = queryParams.ContainsKey("v") && address.Segments.Contains("watch", StringComparer.OrdinalIgnoreCase)
                            ? queryParams["v"]
                            : queryParams.ContainsKey("video_id")
                                ? queryParams["video_id"]
                                : address.Host.Contains("youtu.be", StringComparison.OrdinalIgnoreCase) && address.Segments.Length > 1
                                    ? address.Segments[1]
                                    : address.Segments.SkipWhile(s => !s.Contains("embed/", StringComparison.OrdinalIgnoreCase)).Skip(1).FirstOrDefault();
                        // Requests carrying ad_type are not taken over even when an id is found.
                        if (!string.IsNullOrEmpty(videoId) && string.IsNullOrEmpty(adType))
                        {
                            var v = address.Host.Contains("youtu.be", StringComparison.OrdinalIgnoreCase) ? "/" : "/watch?v=";
                            outUrl = address.GetLeftPart(UriPartial.Authority).TrimEnd(new[] {'/'}) + v + videoId;
                            originalUrl = requestUrl;
                            return FilterResult.TakeOver;
                        }
                    }
                    else if (address.Host.Contains("googlevideo.com", StringComparison.OrdinalIgnoreCase))
                    {
                        // Ranged videoplayback requests are dropped rather than passed on.
                        if (address.Segments.Any(s => s.Contains("videoplayback", StringComparison.OrdinalIgnoreCase)) && queryParams.ContainsKey("range"))
                        {
                            return FilterResult.Abandon;
                        }
                    }
                    else if (address.Host.Contains("api.letvcloud.com", StringComparison.OrdinalIgnoreCase))
                    {
                        if (address.Segments.Any(s => s.Contains("gpc.php", StringComparison.OrdinalIgnoreCase)) && queryParams.ContainsKey("page_url"))
                        {
                            var videos = Program.MainForm.FoundVideos.ToArray();
                            // TryAdd both checks and reserves the address, so a concurrent call
                            // for the same address is dropped; the reservation is released when
                            // the request is not taken over.
                            if (videos.Any(downloader => string.Equals(downloader.Url, requestUrl, StringComparison.OrdinalIgnoreCase)) || videos.Any(downloader => string.Equals(downloader.OriginalUrl, requestUrl, StringComparison.OrdinalIgnoreCase)) || !VideoDownloader.ProcessingUrls.TryAdd(requestUrl, null))
                            {
                                return FilterResult.Abandon;
                            }
                            try
                            {
                                string result;
                                using (var webClient = new XWebClient {UserAgent = userAgent, Encoding = Encoding.UTF8})
                                {
                                    result = webClient.DownloadString(requestUrl);
                                }
                                // A missing element makes .Value throw, which lands in the empty
                                // catch below.
                                var code = XElement.Parse(result).XPathSelectElement("./code").Value;
                                if (string.Equals(code, "0"))
                                {
                                    // v_code is Base64 text whose UTF-8 decoding is another XML
                                    // document holding a JSON playurl.
                                    var s = XElement.Parse(result).XPathSelectElement("./data/v_code").Value;
                                    var c = Encoding.UTF8.GetString(Convert.FromBase64String(s));
                                    var x = XElement.Parse(c);
                                    var jObject = JObject.Parse(x.XPathSelectElement("./playurl").Value);
                                    // Only the first non-null dispatch object is used. Each
                                    // property's value becomes an array of its JValue children as
                                    // strings, and only arrays of exactly four are kept. Index 0
                                    // is used as the address and index 2 as the file name source.
                                    var obj = new[]
                                        {
                                            jObject["dispatch"] as JObject,
                                            jObject["dispatchbak"] as JObject,
                                            jObject["dispatchbak1"] as JObject,
                                            jObject["dispatchbak2"] as JObject
                                        }
                                        .Where(token => token != null).Take(1)
                                        .SelectMany(token => token.Properties().Select(property => property.Value.Children().OfType<JValue>().Select(Convert.ToString).ToArray()).ToArray())
                                        .Where(strings => strings.Length == 4).ToArray();
                                    if (obj.Length > 0)
                                    {
                                        // The raw index for quality (0, 3) is 2, and EnsureRange
                                        // gets the bounds 0 and obj.Length - 1.
                                        var index = (quality.Item2 - 1 - quality.Item1).EnsureRange(0, obj.Length - 1);
                                        outUrl = obj[index][0];
                                        suggestFilaname = Path.GetFileName(obj[index][2]);
                                        originalUrl = requestUrl;
                                        return FilterResult.TakeOver;
                                    }
                                }
                            }
                            catch
                            {
                            }
                            // Reached after any failure or an empty result, so the address
                            // reserved by TryAdd is freed for later requests.
                            VideoDownloader.ProcessingUrls.TryRemove(requestUrl, out _);
                        }
                    }
                }
            }
            return FilterResult.LetGo;
        }
    }
}
