using System;
using System.Net;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// Plain HTTP requests.
    /// </summary>
    public static class EasyHttp
    {
        /// <summary>
        /// Sends a HEAD request to <paramref name="url"/> and returns the response, whose headers
        /// (ContentLength, ContentType, ...) describe the resource without its body. Null when the
        /// request fails or the server answers with an error status.
        /// </summary>
        public static HttpWebResponse Head(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                return (HttpWebResponse)request.GetResponse();
            }
            catch (Exception ex)
            {
                Log.E("EasyHttp.Head " + url, ex);
                return null;
            }
        }
    }
}
