using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Zenvitor.Infrastructure.SystemEx;

namespace Zenvitor
{
    /// <summary>
    /// A WebClient that sends a User-Agent, a Referer and, from RangeFrom on, a Range header with every
    /// request, and reports the address that finally answered (after redirects).
    /// </summary>
    public class XWebClient : WebClient
    {
        private static readonly ConcurrentDictionary<string, string> HtmlCache = new ConcurrentDictionary<string, string>();

        public XWebClient()
        {
            RangeFrom = -1;
        }

        /// <summary>
        /// The first byte to request ("Range: bytes=RangeFrom-"); a negative value requests the whole
        /// resource.
        /// </summary>
        public long RangeFrom { get; set; }

        public string UserAgent { get; set; }

        public string Referer { get; set; }

        /// <summary>
        /// The address of the last response.
        /// </summary>
        public Uri ResponseUri { get; private set; }

        /// <summary>
        /// Raised with the address of each response.
        /// </summary>
        public event EventHandler<DataEventArgs<Uri>> GotResponseUri;

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var http = request as HttpWebRequest;
            if (http != null)
            {
                if (!string.IsNullOrEmpty(UserAgent))
                {
                    http.UserAgent = UserAgent;
                }
                if (!string.IsNullOrEmpty(Referer))
                {
                    http.Referer = Referer;
                }
                if (RangeFrom >= 0)
                {
                    http.AddRange(RangeFrom);
                }
            }
            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            var response = base.GetWebResponse(request);
            OnGotResponse(response);
            return response;
        }

        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            var response = base.GetWebResponse(request, result);
            OnGotResponse(response);
            return response;
        }

        private void OnGotResponse(WebResponse response)
        {
            if (response == null || response.ResponseUri == null)
            {
                return;
            }
            ResponseUri = response.ResponseUri;
            var handler = GotResponseUri;
            if (handler != null)
            {
                handler(this, new DataEventArgs<Uri>(ResponseUri));
            }
        }

        /// <summary>
        /// The text of the page, decoded with the named encoding (UTF-8 when none is given). A page is
        /// downloaded once; later calls get the stored text.
        /// </summary>
        public static string GetHtmlFromCache(string url, string encoding = null)
        {
            var key = (encoding ?? string.Empty) + "|" + url;
            string html;
            if (HtmlCache.TryGetValue(key, out html))
            {
                return html;
            }
            using (var client = new XWebClient { Encoding = string.IsNullOrEmpty(encoding) ? Encoding.UTF8 : Encoding.GetEncoding(encoding) })
            {
                html = client.DownloadString(url);
            }
            return HtmlCache.GetOrAdd(key, html);
        }
    }
}
