/*
 * Tests the main window's capture-and-download path from start to finish. The constructor uses
 * ffmpeg to make an MP4 and an HLS playlist, serves them with an HttpListener on a free loopback
 * port, points the config folder at the test folder through XDG_CONFIG_HOME, replaces
 * Program.AppSettings, and shows FormMain on the UI thread. The test fetches both files through
 * the capture proxy, then polls FoundVideos until two entries are Done and compares what was
 * downloaded. Dispose closes the window, restores the settings and environment variable, stops the
 * server and deletes the folder.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using Zenvitor.VideoConverter;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.Tests.Net
{
    /// <summary>
    /// The download page of the main window finds the videos a browser fetches through its capture
    /// (the proxy on 127.0.0.1 at CaptureProxyPort of the config) and downloads them, from a
    /// server on 127.0.0.1. The program's lists and settings go to a folder of the test.
    /// </summary>
    [Collection("MainWindow")]
    public sealed class CaptureTests : IDisposable
    {
        /// <summary>
        /// A unique folder for each run, holding the served files, config and downloads.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "zenvitor-capture-" + Guid.NewGuid().ToString("N"));
        private readonly string _www;
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;
        /// <summary>
        /// The previous value is saved so Dispose can restore it, even when it was unset (null).
        /// </summary>
        private readonly string _xdgConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        /// <summary>
        /// The program's settings object is saved so Dispose can put it back.
        /// </summary>
        private readonly Settings _settings = Program.AppSettings;
        private FormMain _form;
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Set by FormClosed; Dispose waits on it before releasing the rest.
        /// </summary>
        private readonly ManualResetEventSlim _closed = new ManualResetEventSlim();

        public CaptureTests()
        {
            _www = Path.Combine(_dir, "www");
            Directory.CreateDirectory(Path.Combine(_www, "hls"));
            // Over the default size filter (1 MB) of found files; the playlist's segments are under it.
            Run("ffmpeg", "-hide_banner -nostdin -v error -y -f lavfi -i testsrc=size=320x240:rate=25:duration=1 -vf noise=alls=60:allf=t -c:v mpeg4 -q:v 2 \""
                + Path.Combine(_www, "clip.mp4") + "\"");
            // 3 s of video at 10 fps with a keyframe every 10 frames gives about three 1-s
            // segments. -hls_list_size 0 keeps every segment in the playlist.
            Run("ffmpeg", "-hide_banner -nostdin -v error -y -f lavfi -i testsrc=size=160x120:rate=10:duration=3 -c:v libx264 -preset ultrafast -g 10"
                + " -f hls -hls_time 1 -hls_list_size 0 \"" + Path.Combine(_www, "hls", "index.m3u8") + "\"");

            // Port 0 lets the operating system choose a free port. It is stopped again so the
            // HttpListener can take the same port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            _root = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            // An HttpListener prefix has to end with '/', which _root does.
            _listener.Prefixes.Add(_root);
            _listener.Start();
            // The accept loop runs in the background, and each request is answered on its own task
            // so one transfer does not hold up the next.
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener, which ends the loop.
                    try { context = _listener.GetContext(); } catch { return; }
                    Task.Run(() => Answer(context));
                }
            });

            // The program's lists and settings are then written under the test folder instead of
            // the user's config.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_dir, "config"));
            // Detected videos download without a prompt, and closing the window really closes it
            // (no confirmation, no tray), so the test needs no dialogs.
            Program.AppSettings = new Settings { DownloadOutputDir = Path.Combine(_dir, "out"), DownloadPromptOnDetected = false, ConfirmOnClose = false, CloseToTray = false };
            Program.AppSettings.Hotkeys.Enabled = false;
            // FormMain has to be created and shown on the UI thread; the run is given 60 s.
            UiThread.Run(() =>
            {
                // Assigned to Program.MainForm as well as to the field. Dispose clears it again.
                _form = Program.MainForm = new FormMain();
                // The trial reminder of the start is closed as soon as it lets itself be closed.
                _timer = new System.Windows.Forms.Timer { Interval = 200 };
                // Every 200 ms, each open reminder form is closed.
                _timer.Tick += (sender, args) => Application.OpenForms.OfType<FormRegisterReminder>().ToList().ForEach(reminder => reminder.Close());
                _timer.Start();
                _form.FormClosed += (sender, args) => _closed.Set();
                _form.Show();
            }, TimeSpan.FromSeconds(60));
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            // The URL path maps onto the www folder; for example, /hls/index.m3u8 becomes
            // www/hls/index.m3u8.
            string file = Path.Combine(_www, context.Request.Url.AbsolutePath.TrimStart('/'));
            if (File.Exists(file))
            {
                // Any file that is not .mp4 or .m3u8 here is an HLS segment, served as video/mp2t.
                response.ContentType = file.EndsWith(".mp4") ? "video/mp4" : file.EndsWith(".m3u8") ? "application/vnd.apple.mpegurl" : "video/mp2t";
                byte[] bytes = File.ReadAllBytes(file);
                // The length is set before the body is written, so the response is not chunked.
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                // Unknown paths get a 404 with an empty body.
                response.StatusCode = 404;
            }
            // Close sends the response and ends the request, in both the found and the not-found
            // case.
            response.Close();
        }

        [Fact]
        public void AnMp4AndAnHlsPlaylist_FetchedThroughTheCapture_AreFound_AndDownloaded()
        {
            // The custom Proxy sends every request through the capture, including ones to this
            // machine.
            using (var client = new WebClient { Proxy = new Proxy() })
            {
                // The bytes that come back through the proxy must equal the file on disk, so the
                // capture passes content through unchanged.
                Assert.Equal(File.ReadAllBytes(Path.Combine(_www, "clip.mp4")), client.DownloadData(_root + "clip.mp4"));
                var playlist = new Uri(_root + "hls/index.m3u8");
                // Segment names are the non-empty, non-# lines of the playlist, each resolved
                // relative to the playlist's URI.
                foreach (var segment in client.DownloadString(playlist).Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#")))
                {
                    Assert.Equal(File.ReadAllBytes(Path.Combine(_www, "hls", segment)), client.DownloadData(new Uri(playlist, segment)));
                }
            }

            var watch = Stopwatch.StartNew();
            VideoDownloader[] found;
            // Polls until at least two videos are found and all of them are Done. After 30 s it
            // fails, listing each URL with its status.
            while ((found = _form.FoundVideos.ToArray()).Length < 2 || found.Any(video => video.Status != DownloadStatus.Done))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "found: " + string.Join(", ", found.Select(video => video.Url + " " + video.Status)));
                Thread.Sleep(100);
            }

            // The segments stay under the size filter.
            Assert.Equal(new[] { _root + "clip.mp4", _root + "hls/index.m3u8" }, found.Select(video => video.Url).OrderBy(url => url).ToArray());
            // The MP4 download must be byte-for-byte the same as the served file.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_www, "clip.mp4")), File.ReadAllBytes(found.Single(video => video.Url.EndsWith(".mp4")).OutFile));
            // The HLS download must last about the playlist's 3 s, so all its segments ended up in
            // one output file.
            Assert.InRange(double.Parse(Run("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + found.Single(video => video.Url.EndsWith(".m3u8")).OutFile + "\""),
                System.Globalization.CultureInfo.InvariantCulture), 2.9, 3.1);
        }

        /// <summary>
        /// The capture for every address: WebProxy lets addresses of this machine bypass it.
        /// </summary>
        private sealed class Proxy : IWebProxy
        {
            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination)
            {
                // The port of the capture comes from CaptureProxyPort in the app config.
                return new Uri("http://127.0.0.1:" + ConfigurationManager.AppSettings["CaptureProxyPort"]);
            }

            public bool IsBypassed(Uri host)
            {
                // Never bypassed, so loopback addresses go through the capture too.
                return false;
            }
        }

        /// <summary>
        /// Runs a tool and returns its trimmed standard output.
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
            // A trial reminder that the downloads opened keeps the window from closing until it is
            // gone; the window is closed before the next test looks at the screen.
            UiThread.Run(() => _timer.Tick += (sender, args) =>
            {
                // The timer that already closes reminders also closes the main window on the first
                // tick when no reminder is open.
                if (!Application.OpenForms.OfType<FormRegisterReminder>().Any())
                {
                    _form.Close();
                }
            }, TimeSpan.FromSeconds(60));
            // Waits for FormClosed and fails if the window stays open for 60 s.
            Assert.True(_closed.Wait(TimeSpan.FromSeconds(60)), "the main window did not close");
            // The timer is disposed on the UI thread, only after the window has closed.
            UiThread.Run(() => _timer.Dispose(), TimeSpan.FromSeconds(60));
            // Restores the global state this class replaced in its constructor.
            Program.MainForm = null;
            Program.AppSettings = _settings;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _xdgConfigHome);
            // Closing the listener also ends the background accept loop.
            _listener.Close();
            // Failure to delete the test folder is ignored.
            try { Directory.Delete(_dir, true); } catch { }
        }
    }
}
