/*
 * Controls the lifecycle of one download: stopping, deleting and restarting it, saving it to XML
 * and loading it back, caching the resolved video info, merging downloaded media, and defining
 * equality and disposal. A downloader works in one of two modes: passive, driven by a ready
 * VideoDownloadInformation in _videoPassive, or active, driven by a page URL in _urlActive that is
 * resolved through VideoSpider. ReStart chains Delete and then Start, and Delete itself runs only
 * after Stop's task finishes, so the steps never overlap. Save and Load share the same attribute
 * names and mode codes, "1" for active and "-1" for passive, so a saved element can be read back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Mvvm.Observable;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Media.FFMpeg;
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.Net.Video;
using static Zenvitor.VideoConverter.Model.LibDownload;

namespace Zenvitor.VideoConverter.Model
{
    internal partial class VideoDownloader : BindableBase, IDisposable, IEquatable<VideoDownloader>
    {
        public static readonly VideoSpider VideoClass = new VideoSpider();

        public static readonly ConcurrentDictionary<string, object> ProcessingUrls = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Shared by all downloaders and keyed by path. When Delete removes files, it first drops
        /// this downloader's OutFile and TempPath keys from here while holding a lock on the
        /// dictionary itself.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> ExistPaths = new ConcurrentDictionary<string, object>();

        private struct SpeedParameters
        {
            public readonly object SyncRoot;
            public readonly int Frequency;

            public int SequenceNumber;

            public long GetSize;
            public double Progress;
            public double Milliseconds;

            /// <summary>
            /// When no lock object is passed, a new one is created, so instances built this way
            /// never share a lock. The counters start at zero, and a default(SpeedParameters) has a
            /// null SyncRoot.
            /// </summary>
            public SpeedParameters(int frequency, object syncRoot = null)
            {
                SyncRoot = syncRoot ?? new object();
                Frequency = frequency;
            }
        }

        /// <summary>
        /// Delete is called with deleteFile false, so files already downloaded are kept. The
        /// Synchronized lock on this is held only while the chain is built, not while Stop, Delete
        /// and Start run.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Task ReStart()
        {
            // Cancel whatever is doing, and start again
            return Delete().ContinueWith(task => Start());
        }

        /// <summary>
        /// The actual stop runs on a pool task, so callers wait on the returned task and not on
        /// this call. The speed timer is stopped and the post-download task is awaited in every
        /// state.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Task Stop()
        {
            AddToLogs("Stop!");
            return Task.Factory.StartNew(() =>
            {
                // Only a download that is initializing or running is interrupted; in any other
                // state the code goes straight to stopping the timer.
                if (Status == DownloadStatus.Initializing || Status == DownloadStatus.Processing)
                {
                    if (_videoPassive != null)
                    {
                        PauseDownload(_videoPassive);
                        // For HLS the status is not set here, so it keeps whatever value
                        // PauseDownload leaves.
                        if (_videoPassive.VideoType != ProtocolType.HlsM3U8)
                        {
                            // Not PauseDownload status, But other stop
                            Status = DownloadStatus.Stopped;
                        }
                    }
                    else if (!string.IsNullOrEmpty(_urlActive))
                    {
                        if (_cts != null)
                        {
                            _cts.Cancel();
                            // Nulled after cancelling, so a second Stop does not cancel the same
                            // source again.
                            _cts = null;
                        }
                        Status = DownloadStatus.Stopped;
                    }
                }
                _timerSpeed.Stop();
                if (_taskAfterDownload != null)
                {
                    try
                    {
                        // The stop waits until post-download work such as merging has finished.
                        // Any exception from that task, including a fault or cancellation, is
                        // swallowed because only its completion matters here.
                        _taskAfterDownload.Wait();
                    }
                    catch
                    {
                    }
                }
            });
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public Task Delete(bool deleteFile=false)
        {
            // Runs after Stop completes and then forces Stopped, whatever status the pause left
            // behind.
            return Stop().ContinueWith(task =>
            {
                Status = DownloadStatus.Stopped;
                _passedTimeOld = PassedTime = default(TimeSpan);
                if (deleteFile)
                {
                    // Files are removed only when a source was ever set; a downloader with neither
                    // mode has nothing on disk to clean.
                    if (_videoPassive != null || !string.IsNullOrEmpty(_urlActive))
                    {
                        lock (ExistPaths)
                        {
                            try
                            {
                                object tmpObject;
                                if (OutFile != null)
                                {
                                    ExistPaths.TryRemove(OutFile, out tmpObject);
                                }
                                if (TempPath != null)
                                {
                                    ExistPaths.TryRemove(TempPath, out tmpObject);
                                }
                            }
                            catch
                            {

                            }
                        }

                        // Runs exactly 100 times, with i going from 99 to 0. Each failure, such as
                        // a file still held open, sleeps 10 ms, so it gives up silently after
                        // roughly one second. A successful delete or a missing file ends the loop
                        // at once.
                        for (var i = 100; i-- > 0; )
                        {
                            try
                            {
                                if (File.Exists(OutFile))
                                {
                                    File.Delete(OutFile);
                                }
                            }
                            catch
                            {
                                Thread.Sleep(10);
                                continue;
                            }
                            break;
                        }

                        // Uses the same bounded retry for the temp directory, which is removed
                        // recursively.
                        for (var i = 100; i-- > 0; )
                        {
                            try
                            {
                                if (Directory.Exists(TempPath))
                                {
                                    Directory.Delete(TempPath, true);
                                }
                            }
                            catch
                            {
                                Thread.Sleep(10);
                                continue;
                            }
                            break;
                        }
                    }
                }
                _specifyPath = false;
                if (_videoPassive != null)
                {
                    // The info is disposed but the field keeps its reference, so Save and Equals
                    // still treat this downloader as passive.
                    _videoPassive.Dispose();
                }
            });
        }

        /// <summary>
        /// Returns the resolved video and refreshes the cache, under a lock, when it is empty or
        /// older than 600 s. For example, info fetched 599 s ago is reused, and after 601 s it is
        /// fetched again. When no info exists for Quality, the timestamp is set to MinValue so the
        /// next call retries, and the previous _videoActive, possibly null, is returned. An
        /// exception returns null even if an older cached video exists.
        /// </summary>
        private SpideredVideoInfo GetVideoActive(string url)
        {
            lock (_lockGetVideoActive)
            {
                if (_videoActive == null || _videoQualityInfo == null || DateTimeOffset.Now - _lastGetVideoActiveTime > TimeSpan.FromSeconds(600))
                {
                    try
                    {
                        AddToLogs($@"VideoClass.GetInfo: begin. Url={url}");
                        var video = VideoSpider.GetInfo(url);
                        var videoQualityInfo = video?.GetVideoQualityInfo(Quality);
                        AddToLogs($@"VideoClass.GetInfo: end.");
                        if (videoQualityInfo != null)
                        {
                            _videoActive = video;
                            _videoQualityInfo = videoQualityInfo;
                            _lastGetVideoActiveTime = DateTimeOffset.Now;
                        }
                        else
                        {
                            _lastGetVideoActiveTime = DateTimeOffset.MinValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        AddToLogs($@"VideoClass.GetInfo: end, Exception={ex}");
                        _lastGetVideoActiveTime = DateTimeOffset.MinValue;
                        return null;
                    }
                }
                return _videoActive;
            }
        }

        /// <summary>
        /// Returns null when an exception is logged, or when neither mode is set, because mode "0"
        /// matches no case. If both sources are set, passive wins.
        /// </summary>
        public static XElement Save(VideoDownloader downloader)
        {
            try
            {
                // Done code: None and Initializing give "-1", Done gives "1", and every other
                // status, including Processing, gives "0".
                var done = downloader.Status == DownloadStatus.None || downloader.Status == DownloadStatus.Initializing
                    ? "-1"
                    : downloader.Status == DownloadStatus.Done ? "1" : "0";
                var mode = downloader._videoPassive != null ? "-1" : (!string.IsNullOrEmpty(downloader._urlActive) ? "1" : "0");
                var specify = downloader._specifyPath ? "1" : "0";
                switch (mode)
                {
                    case "1":
                        // Active mode stores only the URL and quality. Load rebuilds from these
                        // and resolves the video again later.
                        return new XElement(ElementName, downloader.OutFile ?? string.Empty,
                            new XAttribute("Mode", mode),
                            new XAttribute("Done", done),
                            new XAttribute("Specify", specify),
                            new XAttribute("FileName", downloader.FileName ?? string.Empty),
                            new XAttribute("Size", downloader.Size.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute("PassedTime", downloader.PassedTime.ToString("c", System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute("Progress", downloader.Progress.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute("Speed", downloader.Speed.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute("Active.Url", downloader._urlActive ?? string.Empty),
                            new XAttribute("Quality", downloader.Quality),
                            new XAttribute("TempPath", downloader.TempPath ?? string.Empty)
                        );
                    case "-1":
                        // Passive mode cannot be resolved again, so the full download info is
                        // stored, including the real URL, protocol and cookies.
                        return new XElement(ElementName, downloader.OutFile ?? string.Empty,
                            new XAttribute("Mode", mode),
                            new XAttribute("Done", done),
                            new XAttribute("Specify", specify),
                            new XAttribute("FileName", downloader.FileName ?? string.Empty),
                            new XAttribute("Size", downloader.Size.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute("PassedTime", downloader.PassedTime.ToString("c", System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute("Progress", downloader.Progress.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute("Speed", downloader.Speed.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute("Passive.Url", downloader._videoPassive.RealUrl ?? string.Empty),
                            new XAttribute("Passive.OutFile", downloader._videoPassive.OutFile ?? string.Empty),
                            new XAttribute("Passive.VideoType", downloader._videoPassive.VideoType),
                            new XAttribute("Passive.Size", downloader._videoPassive.Size.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                            new XAttribute("Passive.ContentType", downloader._videoPassive.ContentType ?? string.Empty),
                            new XAttribute("Passive.Cookies", downloader._videoPassive.Cookies ?? string.Empty),
                            new XAttribute("TempPath", downloader.TempPath ?? string.Empty)
                        );
                }
            }
            catch (Exception ex)
            {
                Log.E(ex);
            }
            return null;
        }

        /// <summary>
        /// Rejects an element whose name differs, ignoring case, or that lacks Mode or both URL
        /// attributes. All other attributes except Passive.ContentType and Passive.Cookies are
        /// required. A missing one throws, which is logged, and null is returned.
        /// </summary>
        public static VideoDownloader Load(XElement xElement)
        {
            try
            {
                if (!string.Equals(xElement.Name.LocalName, ElementName, StringComparison.OrdinalIgnoreCase) || xElement.Attribute("Mode") == null ||
                    (xElement.Attribute("Active.Url") == null && xElement.Attribute("Passive.Url") == null))
                {
                    return null;
                }
                var done = xElement.Attribute("Done").Value;
                DownloadStatus downloadStatus;
                // A download saved while running ("0") comes back as Stopped, and one saved while
                // initializing ("-1") comes back as None. Nothing resumes automatically.
                switch (done)
                {
                    case "1":
                        downloadStatus = DownloadStatus.Done;
                        break;
                    case "0":
                        downloadStatus = DownloadStatus.Stopped;
                        break;
                    default:
                        downloadStatus = DownloadStatus.None;
                        break;
                }
                var mode = xElement.Attribute("Mode").Value;
                switch (mode)
                {
                    case "1":
                        var urlActive = xElement.Attribute("Active.Url").Value;
                        if (string.IsNullOrEmpty(urlActive))
                        {
                            return null;
                        }
                        enumVideoQuality videoType;
                        if (!Enum.TryParse(xElement.Attribute("Quality").Value, true, out videoType))
                        {
                            // An unreadable quality falls back to HD instead of rejecting the
                            // entry.
                            videoType = enumVideoQuality.Quality_HD;
                        }
                        return new VideoDownloader(urlActive, videoType)
                        {
                            Status = downloadStatus,
                            FileName = xElement.Attribute("FileName").Value,
                            Size = long.Parse(xElement.Attribute("Size").Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                            Progress = double.Parse(xElement.Attribute("Progress").Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                            Speed = long.Parse(xElement.Attribute("Speed").Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                            PassedTime = TimeSpan.Parse(xElement.Attribute("PassedTime").Value, System.Globalization.CultureInfo.InvariantCulture),
                            OutFile = xElement.Value,
                            TempPath = xElement.Attribute("TempPath").Value,
                            _specifyPath = string.Equals("1", xElement.Attribute("Specify").Value),
                            _lazyInitialized = true
                        };
                    case "-1":
                        var passiveUrl = xElement.Attribute("Passive.Url").Value;
                        if (string.IsNullOrEmpty(passiveUrl))
                        {
                            return null;
                        }
                        ProtocolType videoProtocol;
                        if (!Enum.TryParse(xElement.Attribute("Passive.VideoType").Value, true, out videoProtocol))
                        {
                            // An unreadable protocol falls back to plain HTTP.
                            videoProtocol = ProtocolType.Http;
                        }
                        var videoPassive = new VideoDownloadInformation
                        {
                            RealUrl = passiveUrl,
                            OutFile = xElement.Attribute("Passive.OutFile").Value,
                            VideoType = videoProtocol,
                            Size = double.Parse(xElement.Attribute("Passive.Size").Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                            ContentType = xElement.Attribute("Passive.ContentType")?.Value,
                            Cookies = xElement.Attribute("Passive.Cookies")?.Value
                        };
                        return new VideoDownloader(videoPassive)
                        {
                            Status = downloadStatus,
                            FileName = xElement.Attribute("FileName").Value,
                            Size = long.Parse(xElement.Attribute("Size").Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                            Progress = double.Parse(xElement.Attribute("Progress").Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                            Speed = long.Parse(xElement.Attribute("Speed").Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture),
                            PassedTime = TimeSpan.Parse(xElement.Attribute("PassedTime").Value, System.Globalization.CultureInfo.InvariantCulture),
                            OutFile = xElement.Value,
                            TempPath = xElement.Attribute("TempPath").Value,
                            _specifyPath = string.Equals("1", xElement.Attribute("Specify").Value),
                            _lazyInitialized = true
                        };
                }
            }
            catch (Exception ex)
            {
                Log.E(ex);
            }
            return null;
        }

        private void AddToLogs(object log)
        {
            // Log entries are keyed by timestamp. When TryAdd returns false, for example for a
            // timestamp already present, the loop tries again with a fresh DateTimeOffset.Now up
            // to 200 times, and after that the entry is dropped. Non-string values are converted
            // with Convert.ToString.
            for (var i = 200; i-- > 0 && !(DownloadLogs.TryAdd(DateTimeOffset.Now, log as string ?? Convert.ToString(log)));)
            {
            }
        }

        /// <summary>
        /// Static and Synchronized, so the lock is on the type and only one concatenation runs at a
        /// time across all downloaders. Success means ConcatMedias returned a non-negative value.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static bool ConcatVideos(string outFile, IEnumerable<string> fileList)
        {
            return CommonClass.ConcatMedias(fileList.ToArray(), outFile) >= 0;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static bool ConcatVideoAndAudio(ConvertTask convertTask)
        {
            return false;
        }

        /// <summary>
        /// Remuxes the video with the external audio into cacheDir, keeping the original video
        /// stream and encoding the audio to AAC, then moves the result over OutFile. The method
        /// blocks until the conversion ends. Because it is Synchronized on this, Stop, Delete and
        /// ReStart on the same instance wait while it runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool ConcatVideoAndAudio(string video, string audio, string cacheDir)
        {
            var result = false;
            var endEvent = new ManualResetEventSlim();
            try
            {
                var conversionTask = new ConversionTask(video) { DestDirectory = cacheDir, OutProfile = new Profile { Name = "MP4", Extension = "mp4", Presets = new[]{new ProfilePreset
                {
                    Name = "Same as source",
                    Extension = "mp4",
                    Video = new ProfileVideo
                    {
                        Codec = "H.264",
                        IsUseOriginal = true
                    },
                    Audio = new ProfileAudio
                    {
                        Codec = "AAC"
                    }
                } } } };
                conversionTask.Validate(null, (sender, args) =>
                {
                    var task = sender as ConversionTask;
                    // A task that never reaches Ready signals at once, so the method returns
                    // false.
                    if (task?.State >= TaskState.Ready)
                    {
                        task.InsertTopExternalAudio(audio);
                        // The end handler is attached before Converting is set, so it is in place
                        // when the conversion starts.
                        task.ConvertEnd += (o, eventArgs) =>
                        {
                            try
                            {
                                if (eventArgs.Data)
                                {
                                    // The result is true only if the conversion reports success
                                    // and the move succeeds. If the move throws, finally still
                                    // releases the waiter and the result stays false.
                                    new FileInfo(task.ConvertTask.out_file).MoveToOverwrite(OutFile);
                                    result = true;
                                }
                            }
                            finally
                            {
                                endEvent.Set();
                            }
                        };
                        task.Converting = true;
                    }
                    else
                    {
                        endEvent.Set();
                    }
                });
            }
            catch (Exception ex)
            {
                // Signals here so that Wait below cannot block after a setup failure.
                endEvent.Set();
                AddToLogs($@"Merge DASH: Exception={ex}");
                Log.E(ex);
            }
            // Returns only after one of the three Set calls has run: conversion end, a task not
            // Ready, or a setup exception.
            endEvent.Wait();
            return result;
        }

        /// <summary>
        /// Overridden with an empty body, so this class adds no output when a property changes.
        /// </summary>
        protected override void DumpChangedProperty(string propertyName)
        {
        }

        #region Implementation of IEquatable<out VideoDownloader>

        /// <summary>
        /// Identity is quality plus source, meaning the passive info and the active URL compared
        /// ordinally. Status, paths and progress are ignored. The null check goes through the
        /// overloaded ==, which ends in the static object.Equals and therefore does not recurse.
        /// </summary>
        public bool Equals(VideoDownloader other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Quality == other.Quality && Equals(_videoPassive, other._videoPassive) && string.Equals(_urlActive, other._urlActive);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a base instance.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((VideoDownloader)obj);
        }

        /// <summary>
        /// Combines the same three fields that Equals compares, so equal downloaders get equal
        /// hashes. Overflow wraps because of unchecked. For example, with quality value 2, no
        /// passive info and URL hash h, the result is ((2*397)^0)*397 ^ h = 315218 ^ h.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Quality;
                hashCode = (hashCode * 397) ^ (_videoPassive != null ? _videoPassive.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_urlActive != null ? _urlActive.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(VideoDownloader left, VideoDownloader right)
        {
            // Calls the static object.Equals, so two nulls are equal, a single null is not, and
            // otherwise the override above decides.
            return Equals(left, right);
        }

        public static bool operator !=(VideoDownloader left, VideoDownloader right)
        {
            return !Equals(left, right);
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only the speed timer, whatever the value of disposing. The passive info is
        /// disposed in Delete instead.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_timerSpeed != null)
            {
                _timerSpeed.Dispose();
            }
        }

        #endregion
    }
}
