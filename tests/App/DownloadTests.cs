/*
 * Runs the download job against a web server on the loopback address that each test instance
 * builds for itself. The constructor encodes a two-second clip with ffmpeg, points the app's
 * output folder into a fresh temporary directory, and starts a listener loop that hands each
 * request to Answer on its own task. Answer records the Range header of every non-HEAD media
 * request in _ranges, which the tests read afterwards to see whether the job fetched the whole
 * file or resumed. _hold lets a test stall the first media answer halfway, and WaitFor polls the
 * job's status. Dispose releases any held answer before it closes the listener and deletes the
 * directory.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenvitor.Net.Video;
using Zenvitor.VideoConverter;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Model;

namespace Zenvitor.Tests.App
{
    /// <summary>
    /// The download job as the download page drives it (new VideoDownloader(url, quality), Start,
    /// ToggleStart), against a server on 127.0.0.1: a page with a title and a video source, the
    /// media file with Content-Length and Range support, and an HLS playlist for the engine of
    /// captured videos (LibDownload).
    /// </summary>
    [Collection("Program.AppSettings")]
    public sealed class DownloadTests : IDisposable
    {
        /// <summary>
        /// A folder unique to each test instance, so runs never share output; Dispose deletes it
        /// with everything in it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "zenvitor-download-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;
        /// <summary>
        /// Every media answer is cut from this array, and the tests compare the downloaded file
        /// with it byte for byte.
        /// </summary>
        private readonly byte[] _media;
        /// <summary>The Range header of each media request ("" for none).</summary>
        private readonly ConcurrentQueue<string> _ranges = new ConcurrentQueue<string>();
        /// <summary>When given, the first media answer sends half the file, waits for it, then breaks off.</summary>
        private ManualResetEventSlim _hold;

        public DownloadTests()
        {
            Directory.CreateDirectory(_dir);
            string clip = Path.Combine(_dir, "source.mp4");
            // A 2-second, 160x120, 10 fps H.264 test pattern; ffmpeg has to be on the PATH for
            // Process.Start to find it.
            Run("ffmpeg", "-hide_banner -nostdin -v error -y -f lavfi -i testsrc=size=160x120:rate=10:duration=2 -c:v libx264 -preset ultrafast \"" + clip + "\"");
            _media = File.ReadAllBytes(clip);
            // Program.AppSettings is static and shared, which is why the class is in the
            // "Program.AppSettings" collection: xUnit never runs test classes of one collection in
            // parallel.
            Program.AppSettings = new Settings { DownloadOutputDir = Path.Combine(_dir, "out") };

            // Binding to port 0 lets the system pick a free port; the socket is stopped again so
            // that HttpListener can take the same port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            _root = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            // HttpListener needs prefixes that end in "/", which _root does.
            _listener.Prefixes.Add(_root);
            _listener.Start();
            // The accept loop runs in the background; GetContext blocks until a request comes, and
            // once Dispose closes the listener it throws, which ends the loop through the catch.
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); } catch { return; }
                    // Each request gets its own task, so an answer held on _hold does not block
                    // the page request or the resumed range request.
                    Task.Run(() => Answer(context));
                }
            });
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                // A HEAD request gets the same status and headers as a GET but no body, so a size
                // probe sees Content-Length without downloading.
                bool head = context.Request.HttpMethod == "HEAD";
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/watch.html":
                        byte[] page = System.Text.Encoding.UTF8.GetBytes(
                            "<html><head><title>Local clip</title></head><body><video controls><source src=\"media/clip.mp4\" type=\"video/mp4\"></video></body></html>");
                        response.ContentType = "text/html; charset=utf-8";
                        response.ContentLength64 = page.Length;
                        if (!head) response.OutputStream.Write(page, 0, page.Length);
                        break;
                    case "/media/clip.mp4":
                        string range = context.Request.Headers["Range"] ?? string.Empty;
                        // HEAD requests are not recorded, so _ranges counts only body downloads;
                        // one entry "" means exactly one full GET.
                        if (!head) _ranges.Enqueue(range);
                        // Only the open-ended form "bytes=N-" is understood: "bytes=1000-" gives
                        // from = 1000, and no header gives 0.
                        long from = range.StartsWith("bytes=") ? long.Parse(range.Substring(6).TrimEnd('-')) : 0;
                        // An offset at or past the end, such as "bytes=<length>-" after a finished
                        // file, is answered 416 with no body.
                        if (from >= _media.Length)
                        {
                            response.StatusCode = 416;
                            break;
                        }
                        response.ContentType = "video/mp4";
                        // Any Range header, even "bytes=0-", gets 206; for a 5000-byte file and
                        // from = 2500 the header is "bytes 2500-4999/5000" and Content-Length is
                        // 2500.
                        if (range.Length > 0)
                        {
                            response.StatusCode = 206;
                            response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, _media.Length - 1, _media.Length));
                        }
                        response.ContentLength64 = _media.Length - from;
                        if (head) break;
                        // Read once into a local, so that the check and the Wait below use the
                        // same event.
                        var hold = _hold;
                        // Only a request from byte 0 is held; the resumed request starts past 0
                        // and is served whole.
                        if (hold != null && from == 0)
                        {
                            // Half the file is written and flushed, so the client sees progress
                            // above 0 before the answer stalls.
                            response.OutputStream.Write(_media, 0, _media.Length / 2);
                            response.OutputStream.Flush();
                            // Blocks until the test or Dispose sets the event; Abort then drops
                            // the connection, so the client's read ends short of Content-Length.
                            hold.Wait();
                            response.Abort();
                            // Returning here skips response.Close, because the response has
                            // already been aborted.
                            return;
                        }
                        response.OutputStream.Write(_media, (int)from, (int)(_media.Length - from));
                        break;
                    default:
                        // Any other path is looked up by its file name alone in the hls folder, so
                        // the playlist and its segments come from where the HLS test writes them.
                        string file = Path.Combine(_dir, "hls", Path.GetFileName(context.Request.Url.AbsolutePath));
                        // Paths outside /hls/, such as missing.html, and files that are not there
                        // get 404.
                        if (!context.Request.Url.AbsolutePath.StartsWith("/hls/") || !File.Exists(file))
                        {
                            response.StatusCode = 404;
                            break;
                        }
                        byte[] bytes = File.ReadAllBytes(file);
                        response.ContentLength64 = bytes.Length;
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                        break;
                }
                response.Close();
            }
            catch
            {
                // Any exception while answering, such as a client that hangs up, aborts the
                // connection instead of escaping the task.
                response.Abort();
            }
        }

        /// <summary>
        /// Polls every 50 ms; after 30 seconds it fails the test with the job's status and its log
        /// entries in key order, so a hang shows where the job stopped.
        /// </summary>
        private static void WaitFor(Func<bool> condition, VideoDownloader downloader)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(30))
                {
                    Assert.Fail("Timed out; status " + downloader.Status + ":\n"
                        + string.Join("\n", downloader.DownloadLogs.ToArray().OrderBy(p => p.Key).Select(p => p.Value)));
                }
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void APage_DownloadsItsVideo_ToTheOutputFolder_AndTheListLoadsItBack()
        {
            var downloader = new VideoDownloader(_root + "watch.html", enumVideoQuality.Quality_HD);
            downloader.Start();
            // Start returns before the download ends, hence the poll for Done.
            WaitFor(() => downloader.Status == DownloadStatus.Done, downloader);

            // The file is named after the page's title, "Local clip", with the source's extension.
            Assert.Equal(Path.Combine(Program.AppSettings.DownloadOutputDir, "Local clip.mp4"), downloader.OutFile);
            Assert.Equal(_media, File.ReadAllBytes(downloader.OutFile));
            // Exactly one media GET was made, and it had no Range header.
            Assert.Equal(new[] { string.Empty }, _ranges.ToArray());

            // SaveStatus writes the list this way, the page reads it back with Load.
            var list = new System.Xml.Linq.XElement("Downloads", VideoDownloader.Save(downloader));
            var loaded = VideoDownloader.Load(System.Xml.Linq.XElement.Parse(list.ToString()).Elements().Single());
            Assert.Equal(downloader.Url, loaded.Url);
            Assert.Equal(DownloadStatus.Done, loaded.Status);
            Assert.Equal(downloader.OutFile, loaded.OutFile);
            // Size matches the media length, which is the Content-Length the server sent.
            Assert.Equal(_media.Length, loaded.Size);
        }

        [Fact]
        public void StopThenStart_ResumesWithARangeRequest()
        {
            // Set before Start, so the first media answer stalls at half the file.
            _hold = new ManualResetEventSlim();
            var downloader = new VideoDownloader(_root + "watch.html", enumVideoQuality.Quality_HD);
            downloader.Start();
            // Waits until some bytes have arrived, so there is a part to resume from.
            WaitFor(() => downloader.Status == DownloadStatus.Downloading && downloader.Progress > 0, downloader);

            // On a running job, ToggleStart stops it.
            downloader.ToggleStart();
            WaitFor(() => downloader.Status == DownloadStatus.Stopped, downloader);
            // Releasing the hold lets the server abort the half-sent answer; the next wait looks
            // for the job's log line that its read ended.
            _hold.Set();
            WaitFor(() => downloader.DownloadLogs.Values.Contains("Start: Index=0, end read."), downloader);

            // The second toggle starts the job again, which must ask only for the missing bytes.
            downloader.ToggleStart();
            WaitFor(() => downloader.Status == DownloadStatus.Done, downloader);

            string[] ranges = _ranges.ToArray();
            Assert.Equal(2, ranges.Length);
            Assert.Equal(string.Empty, ranges[0]);
            long from = long.Parse(ranges[1].Substring("bytes=".Length).TrimEnd('-'));
            // The resume offset lies between 1 and half the file, the most the first answer sent;
            // for a 20000-byte file that is 1 to 10000.
            Assert.InRange(from, 1, _media.Length / 2);
            // The joined file equals the source, so the resumed bytes were appended at the right
            // offset.
            Assert.Equal(_media, File.ReadAllBytes(downloader.OutFile));
        }

        [Fact]
        public void APageThatAnswers404_EndsFailed_WithALogEntry()
        {
            // missing.html falls to the default branch of Answer, which answers 404.
            var downloader = new VideoDownloader(_root + "missing.html", enumVideoQuality.Quality_HD);
            downloader.Start();
            WaitFor(() => downloader.Status == DownloadStatus.Failed, downloader);

            Assert.Contains("Initialize: Video.GetInfo failed", downloader.DownloadLogs.Values);
            // A failed job leaves no output file behind.
            Assert.False(File.Exists(downloader.OutFile));
        }

        [Fact]
        public void ACapturedHlsPlaylist_IsFetchedSegmentBySegment_AndJoinedIntoOneFile()
        {
            string hls = Path.Combine(_dir, "hls");
            Directory.CreateDirectory(hls);
            // -g 10 puts a keyframe every 10 frames, one second at 10 fps, so -hls_time 1 can cut
            // one-second segments; -hls_list_size 0 keeps every segment in the playlist.
            Run("ffmpeg", "-hide_banner -nostdin -v error -y -f lavfi -i testsrc=size=160x120:rate=10:duration=3 -c:v libx264 -preset ultrafast -g 10"
                + " -f hls -hls_time 1 -hls_list_size 0 \"" + Path.Combine(hls, "index.m3u8") + "\"");
            // Declared before the callback, so the lambda captures the variable that is assigned
            // below and the engine's status reports reach this job.
            VideoDownloader downloader = null;
            // The download page passes the engine's reports on in the same way.
            LibDownload.SetCallBackFunctions(new LibDownload.CallBackFunctions { DownloadStatusChanged = (video, status) => downloader.SetDownloadStatus(status) });
            // This constructor takes a captured video's description instead of a page address;
            // RealUrl is the playlist on the local server.
            downloader = new VideoDownloader(new LibDownload.VideoDownloadInformation
            {
                RealUrl = _root + "hls/index.m3u8",
                OutFile = "index.m3u8",
                VideoType = LibDownload.ProtocolType.HlsM3U8,
            });
            downloader.Start();
            WaitFor(() => downloader.Status == DownloadStatus.Done, downloader);

            // The joined segments are written as a .ts file, not under the playlist's name.
            Assert.Equal(".ts", Path.GetExtension(downloader.OutFile));
            // ffprobe prints the bare duration with a dot, hence the invariant culture; 2.9 to 3.1
            // allows for rounding around the 3-second source.
            Assert.InRange(double.Parse(Run("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + downloader.OutFile + "\""),
                System.Globalization.CultureInfo.InvariantCulture), 2.9, 3.1);
        }

        /// <summary>
        /// Standard output is read to the end before WaitForExit, so a long output cannot fill the
        /// pipe and hold the process up.
        /// </summary>
        private static string Run(string exe, string args)
        {
            using (var process = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        public void Dispose()
        {
            // The held answer is released first so its task can abort and end; closing the
            // listener then makes GetContext throw, which stops the accept loop.
            _hold?.Set();
            _listener.Close();
            // Errors on delete are ignored, for example while a file is still open.
            try { Directory.Delete(_dir, true); } catch { }
        }
    }
}
