// Stand-in for the download engine's capture of the browser's traffic: the original engine watched
// the requests and answers of the browser itself, which can't be had here. This is a plain HTTP
// proxy on 127.0.0.1 that the browser is pointed at. Each request's header lines go to the
// program (CallBackFunctions.HttpRequest), the request is passed on to its server and the answer
// relayed; an answer of a video, audio or HLS playlist type is reported (VideoFound) unless the
// program abandoned the request. HTTPS (CONNECT) is tunnelled unread.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Model
{
    internal static partial class LibDownload
    {
        private static readonly Encoding HeadEncoding = Encoding.GetEncoding("ISO-8859-1");

        private static TcpListener _capture;

        /// <summary>
        /// Starts the proxy on 127.0.0.1:port.
        /// </summary>
        public static void StartCapture(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _capture = listener;
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        // Stopped.
                        return;
                    }
                    Task.Factory.StartNew(() => Relay(client), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Stops taking connections; those open end by themselves.
        /// </summary>
        public static void StopCapture()
        {
            var listener = Interlocked.Exchange(ref _capture, null);
            if (listener != null)
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// One request of the browser, and its answer. The server is asked to close the connection
        /// after the answer, so the answer ends where the server's stream does.
        /// </summary>
        private static void Relay(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var browser = client.GetStream();
                    var lines = ReadHead(browser);
                    var request = lines.Length > 0 ? lines[0].Split(' ') : new string[0];
                    if (request.Length != 3)
                    {
                        return;
                    }
                    if (string.Equals(request[0], "CONNECT", StringComparison.OrdinalIgnoreCase))
                    {
                        var hostPort = request[1].Split(':');
                        using (var tunnel = new TcpClient(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 443))
                        {
                            Write(browser, request[2] + " 200 Connection established\r\n\r\n");
                            Pump(browser, tunnel);
                            tunnel.GetStream().CopyTo(browser);
                        }
                        return;
                    }

                    var uri = new Uri(request[1]);
                    var callBacks = _callBackFunctions;
                    var result = DownloadFilters.FilterResult.LetGo;
                    try
                    {
                        if (callBacks != null && callBacks.HttpRequest != null)
                        {
                            result = callBacks.HttpRequest(lines);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.E(ex);
                    }

                    using (var server = new TcpClient(uri.Host, uri.Port))
                    {
                        var stream = server.GetStream();
                        Write(stream, string.Join("\r\n", new[] { request[0] + " " + uri.PathAndQuery + " " + request[2] }
                            .Concat(lines.Skip(1).Where(line => !line.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase)
                                && !line.StartsWith("Proxy-Connection:", StringComparison.OrdinalIgnoreCase)))
                            .Concat(new[] { "Connection: close", string.Empty, string.Empty })));
                        // A request body follows the head as it comes.
                        Pump(browser, server);

                        var answer = ReadHead(stream);
                        Write(browser, string.Join("\r\n", answer.Concat(new[] { string.Empty, string.Empty })));
                        var contentType = Header(answer, "Content-Type");
                        if (result != DownloadFilters.FilterResult.Abandon && callBacks != null && callBacks.VideoFound != null
                            && (contentType.StartsWith("video/", StringComparison.OrdinalIgnoreCase)
                                || contentType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase)
                                || contentType.IndexOf("mpegurl", StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            long size;
                            long.TryParse(Header(answer, "Content-Length"), out size);
                            try
                            {
                                callBacks.VideoFound(new VideoDownloadInformation
                                {
                                    Url = uri.AbsoluteUri,
                                    RealUrl = uri.AbsoluteUri,
                                    OutFile = Path.GetFileName(uri.LocalPath),
                                    VideoType = contentType.IndexOf("mpegurl", StringComparison.OrdinalIgnoreCase) >= 0
                                        ? ProtocolType.HlsM3U8 : ProtocolType.Http,
                                    Size = size,
                                    ContentType = contentType,
                                    Cookies = Header(lines, "Cookie")
                                });
                            }
                            catch (Exception ex)
                            {
                                Log.E(ex);
                            }
                        }
                        stream.CopyTo(browser);
                    }
                }
                catch (Exception ex)
                {
                    Log.W(ex);
                }
            }
        }

        /// <summary>
        /// Copies what the browser sends to the server on a thread of its own, and tells the server
        /// when the browser has done.
        /// </summary>
        private static void Pump(NetworkStream browser, TcpClient server)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    browser.CopyTo(server.GetStream());
                    server.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception)
                {
                    // One side has closed.
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// The lines of a message head, read a byte at a time so that the body stays in the stream.
        /// </summary>
        private static string[] ReadHead(Stream stream)
        {
            var head = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                head.WriteByte((byte)b);
                if (b == '\n' && head.Length >= 4)
                {
                    var bytes = head.GetBuffer();
                    var end = (int)head.Length;
                    if (bytes[end - 2] == '\n' || (bytes[end - 2] == '\r' && bytes[end - 3] == '\n'))
                    {
                        break;
                    }
                }
            }
            return HeadEncoding.GetString(head.ToArray()).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string Header(string[] lines, string name)
        {
            var line = lines.Skip(1).FirstOrDefault(s => s.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase));
            return line == null ? string.Empty : line.Substring(name.Length + 1).Trim();
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = HeadEncoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
