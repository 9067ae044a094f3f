using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Model
{
    /// <summary>
    /// The state of a VideoDownloader. Downloading is Processing under a second name, so Stop,
    /// which acts on Processing, stops a running download.
    /// </summary>
    internal enum DownloadStatus
    {
        None,
        Initializing,
        Processing,
        Downloading = Processing,
        Merging,
        Done,
        Failed,
        Stopped
    }

    /// <summary>
    /// The download engine of captured (passive) videos: an HTTP file, resumed with a Range request,
    /// or an HLS playlist fetched segment by segment. A job runs on its own thread and reports its
    /// VideoDownloadStatus to the CallBackFunctions the main form has set. The capture of the
    /// browser's traffic is a stand-in (stubs/Net).
    /// </summary>
    internal static partial class LibDownload
    {
        private static readonly ConcurrentDictionary<VideoDownloadInformation, CancellationTokenSource> Jobs =
            new ConcurrentDictionary<VideoDownloadInformation, CancellationTokenSource>();

        private static CallBackFunctions _callBackFunctions;

        internal enum ProtocolType
        {
            Http,
            Rtsp,
            HlsM3U8
        }

        /// <summary>
        /// The engine's callbacks. The form keeps the instance it has set.
        /// </summary>
        internal sealed class CallBackFunctions
        {
            public Action<VideoDownloadInformation, VideoDownloadStatus> DownloadStatusChanged;

            /// <summary>
            /// The header lines of a request the capture passes on, the request line first.
            /// Abandon keeps its answer from being reported as found.
            /// </summary>
            public Func<string[], DownloadFilters.FilterResult> HttpRequest;

            /// <summary>
            /// A video, audio or HLS playlist answer the capture has passed on.
            /// </summary>
            public Action<VideoDownloadInformation> VideoFound;
        }

        /// <summary>
        /// A captured video. Two are equal when their Url and VideoType are.
        /// </summary>
        internal sealed class VideoDownloadInformation : IDisposable, IEquatable<VideoDownloadInformation>
        {
            private string _url;

            /// <summary>
            /// The address the video was found under; RealUrl when none was set (a loaded list
            /// keeps only RealUrl).
            /// </summary>
            public string Url
            {
                get { return _url ?? RealUrl; }
                set { _url = value; }
            }

            /// <summary>
            /// The address that is downloaded.
            /// </summary>
            public string RealUrl { get; set; }

            /// <summary>
            /// The file the engine writes; the segments of an HLS playlist go beside it.
            /// </summary>
            public string OutFile { get; set; }

            public ProtocolType VideoType { get; set; }

            /// <summary>
            /// Size in bytes.
            /// </summary>
            public double Size { get; set; }

            public string ContentType { get; set; }

            public string Cookies { get; set; }

            public bool Equals(VideoDownloadInformation other)
            {
                return other != null && VideoType == other.VideoType && string.Equals(Url, other.Url);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as VideoDownloadInformation);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    return ((int)VideoType * 397) ^ (Url != null ? Url.GetHashCode() : 0);
                }
            }

            /// <summary>
            /// Ends a running job of this video. The information stays usable for a new start.
            /// </summary>
            public void Dispose()
            {
                PauseDownload(this);
            }
        }

        internal sealed class VideoDownloadStatus
        {
            /// <summary>
            /// VideoDownloader casts these to its own DownloadStatus, hence the same values.
            /// </summary>
            internal enum DownloadStatus
            {
                Downloading = Model.DownloadStatus.Downloading,
                Done = Model.DownloadStatus.Done,
                Fail = Model.DownloadStatus.Failed,
                Stopping = Model.DownloadStatus.Stopped
            }

            public DownloadStatus Status { get; set; }

            /// <summary>
            /// 0 to 1; NaN when the total size is not known.
            /// </summary>
            public double Progress { get; set; }

            /// <summary>
            /// Size in MB: the whole file, or what has come when that is not known.
            /// </summary>
            public double Size { get; set; }

            /// <summary>
            /// HLS: the segment files written since the last report, joined by '?'.
            /// </summary>
            public string OutFile { get; set; }
        }

        public static void SetCallBackFunctions(CallBackFunctions callBackFunctions)
        {
            _callBackFunctions = callBackFunctions;
        }

        /// <summary>
        /// Starts the download of the video into its OutFile unless it is running already. The job
        /// reports Downloading while it runs and ends with Done, Fail, or Stopping after
        /// PauseDownload.
        /// </summary>
        public static void StartDownload(VideoDownloadInformation video)
        {
            var cts = new CancellationTokenSource();
            if (!Jobs.TryAdd(video, cts))
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                var result = VideoDownloadStatus.DownloadStatus.Done;
                double size = 0;
                try
                {
                    switch (video.VideoType)
                    {
                        case ProtocolType.HlsM3U8:
                            size = DownloadHls(video, cts.Token);
                            break;
                        case ProtocolType.Http:
                            size = DownloadHttp(video, cts.Token);
                            break;
                        default:
                            throw new NotSupportedException("Protocol " + video.VideoType);
                    }
                }
                catch (Exception ex)
                {
                    if (!cts.IsCancellationRequested)
                    {
                        Log.E("LibDownload " + video.RealUrl, ex);
                        result = VideoDownloadStatus.DownloadStatus.Fail;
                    }
                }
                if (cts.IsCancellationRequested)
                {
                    result = VideoDownloadStatus.DownloadStatus.Stopping;
                }
                CancellationTokenSource removed;
                Jobs.TryRemove(video, out removed);
                Report(video, result, result == VideoDownloadStatus.DownloadStatus.Done ? 1 : double.NaN, size, null);
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Stops the running download of the video; its job then reports Stopping.
        /// </summary>
        public static void PauseDownload(VideoDownloadInformation video)
        {
            CancellationTokenSource cts;
            if (Jobs.TryGetValue(video, out cts))
            {
                cts.Cancel();
            }
        }

        private static void Report(VideoDownloadInformation video, VideoDownloadStatus.DownloadStatus status,
                                   double progress, double bytes, string outFile)
        {
            var callBacks = _callBackFunctions;
            if (callBacks == null || callBacks.DownloadStatusChanged == null)
            {
                return;
            }
            try
            {
                callBacks.DownloadStatusChanged(video, new VideoDownloadStatus
                {
                    Status = status,
                    Progress = progress,
                    Size = bytes / (1024 * 1024),
                    OutFile = outFile
                });
            }
            catch (Exception ex)
            {
                Log.E(ex);
            }
        }

        private static HttpWebRequest CreateRequest(VideoDownloadInformation video, Uri uri, CancellationToken token)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            if (!string.IsNullOrEmpty(video.Cookies))
            {
                request.Headers[HttpRequestHeader.Cookie] = video.Cookies;
            }
            token.Register(request.Abort);
            return request;
        }

        /// <summary>
        /// Downloads RealUrl into OutFile. A partial OutFile is resumed with a Range request; a 416
        /// answer to it means the file is complete. Returns the size of the file.
        /// </summary>
        private static double DownloadHttp(VideoDownloadInformation video, CancellationToken token)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(video.OutFile));
            var file = new FileInfo(video.OutFile);
            var request = CreateRequest(video, new Uri(video.RealUrl), token);
            if (file.Exists && file.Length > 0)
            {
                request.AddRange(file.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                var error = ex.Response as HttpWebResponse;
                if (error != null && (int)error.StatusCode == 416)
                {
                    error.Close();
                    return file.Length;
                }
                throw;
            }
            using (response)
            using (var input = response.GetResponseStream())
            using (var output = new FileStream(video.OutFile,
                response.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create, FileAccess.Write))
            {
                long total = response.ContentLength < 0 ? -1 : output.Length + response.ContentLength;
                var buffer = new byte[81920];
                var lastReport = DateTime.MinValue;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    token.ThrowIfCancellationRequested();
                    if ((DateTime.Now - lastReport).TotalMilliseconds >= 250)
                    {
                        lastReport = DateTime.Now;
                        Report(video, VideoDownloadStatus.DownloadStatus.Downloading,
                            total > 0 ? (double)output.Length / total : double.NaN, total > 0 ? total : output.Length, null);
                    }
                }
                return output.Length;
            }
        }

        /// <summary>
        /// Fetches every segment of the playlist at RealUrl (of its first stream when it is a master
        /// playlist) into the folder of OutFile, and reports each new one. Segments already on disk
        /// are kept, so a new start goes on where the last one stopped. Returns the bytes fetched.
        /// </summary>
        private static double DownloadHls(VideoDownloadInformation video, CancellationToken token)
        {
            var folder = Path.GetDirectoryName(video.OutFile);
            Directory.CreateDirectory(folder);
            var segments = ReadPlaylist(video, new Uri(video.RealUrl), token);
            long bytes = 0;
            for (var i = 0; i < segments.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                var extension = Path.GetExtension(segments[i].AbsolutePath);
                var path = Path.Combine(folder, string.Format("{0:000000}{1}", i, string.IsNullOrEmpty(extension) ? ".ts" : extension));
                if (!File.Exists(path))
                {
                    var request = CreateRequest(video, segments[i], token);
                    using (var response = request.GetResponse())
                    using (var input = response.GetResponseStream())
                    using (var output = File.Create(path + "_"))
                    {
                        input.CopyTo(output);
                    }
                    File.Move(path + "_", path);
                }
                bytes += new FileInfo(path).Length;
                // The whole size is guessed from the segments so far.
                Report(video, VideoDownloadStatus.DownloadStatus.Downloading, (i + 1.0) / segments.Count,
                    (double)bytes / (i + 1) * segments.Count, path);
            }
            return bytes;
        }

        private static IList<Uri> ReadPlaylist(VideoDownloadInformation video, Uri uri, CancellationToken token)
        {
            string text;
            using (var response = CreateRequest(video, uri, token).GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                text = reader.ReadToEnd();
            }
            var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
            // A master playlist names the playlists of its streams after #EXT-X-STREAM-INF lines.
            var stream = lines.FindIndex(line => line.StartsWith("#EXT-X-STREAM-INF", StringComparison.OrdinalIgnoreCase));
            if (stream >= 0 && stream + 1 < lines.Count)
            {
                return ReadPlaylist(video, new Uri(uri, lines[stream + 1]), token);
            }
            return lines.Where(line => !line.StartsWith("#")).Select(line => new Uri(uri, line)).ToList();
        }
    }
}
