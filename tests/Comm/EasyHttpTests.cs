/*
 * A local HttpListener answers two requests on a background thread: 200 for /video.mp4 and 404
 * otherwise, both with a Content-Length of 123456. The test checks that Head reports that length,
 * that it sends the HEAD method, and that it gives null for the 404.
 */
using System.Net;
using System.Threading;
using Xunit;
using Zenvitor.CommUtilities;

namespace Zenvitor.Tests.Comm
{
    public class EasyHttpTests
    {
        [Fact]
        public void Head_GivesTheSizeWithoutTheBody_OrNullOnError()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18731/");
            listener.Start();
            string method = null;
            var server = new Thread(() =>
            {
                // Exactly two requests are served, one for each Head call.
                for (int i = 0; i < 2; i++)
                {
                    var context = listener.GetContext();
                    // Holds the method of the latest request served.
                    method = context.Request.HttpMethod;
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/video.mp4" ? 200 : 404;
                    // The length is set on the 404 too, so only the status can make the result
                    // null.
                    context.Response.ContentLength64 = 123456;
                    context.Response.Close();
                }
            }) { IsBackground = true };
            server.Start();
            try
            {
                HttpWebResponse response = EasyHttp.Head("http://127.0.0.1:18731/video.mp4");

                Assert.Equal(123456, response.ContentLength);
                Assert.Equal("HEAD", method);
                Assert.Null(EasyHttp.Head("http://127.0.0.1:18731/missing.mp4"));
            }
            finally
            {
                // Closing the listener frees the fixed port even when an assertion fails.
                listener.Close();
            }
        }
    }
}
