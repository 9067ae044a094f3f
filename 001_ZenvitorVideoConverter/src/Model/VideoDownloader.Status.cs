/*
 * Status reports from a passive downloader are folded into this downloader's bindable Progress,
 * Size, Speed and Status, and the download is finished once a report says it is done, failed or,
 * for HLS, stopping. For HLS, SetDownloadStatus collects segment paths in _filesOfM3U8 while
 * downloading, then hands off to HandleHlsStatus, which moves or concatenates them into OutFile.
 * For other types, the passive output file is moved to OutFile, and TempPath is removed only if
 * that move worked. ToggleStart starts or stops the download depending on Status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Mvvm.Observable;
using Zenvitor.Infrastructure.Utility;
using static Zenvitor.VideoConverter.Model.LibDownload;

namespace Zenvitor.VideoConverter.Model
{
    partial class VideoDownloader : BindableBase, IDisposable, IEquatable<VideoDownloader>
    {
        /// <summary>
        /// Configure downloader information. This method must be calls while use passive downloader
        /// </summary>
        /// <param name="status"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetDownloadStatus(VideoDownloadStatus status)
        {
            // Reports are ignored entirely until a passive downloader has been set.
            if (_videoPassive != null)
            {
                // RTSP progress is always reported as unknown (NaN), whatever the report carries.
                if(_videoPassive.VideoType == ProtocolType.Rtsp)
                {
                    //fix progress
                    Progress = double.NaN;
                }
                else
                {
                    // Only finite values above zero are accepted, so a reported 0 or a negative
                    // value becomes NaN.
                    if (!double.IsNaN(status.Progress) && !double.IsInfinity(status.Progress) && status.Progress > 0)
                    {
                        Progress = status.Progress;
                    }
                    else
                    {
                        Progress = double.NaN;
                    }
                }
                var moveFailed = false;
                switch (status.Status)
                {
                    case VideoDownloadStatus.DownloadStatus.Downloading:
                        if (status.Size > 0)
                        {
                            // The reported size is in megabytes, so 1.5 becomes 1,572,864 bytes; a
                            // size of zero or less keeps the previous Size.
                            Size = System.Convert.ToInt64(status.Size * 1024 * 1024);
                        }
                        if (_videoPassive.VideoType == ProtocolType.HlsM3U8 && !string.IsNullOrWhiteSpace(status.OutFile))
                        {
                            // OutFile may hold several paths joined by '?', so "a.ts?b.ts" adds
                            // a.ts and b.ts; repeats are skipped, keeping first-seen order, which
                            // is the order later used for merging.
                            status.OutFile.Split("?".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ForEach(s =>
                                {
                                    if (!_filesOfM3U8.Contains(s))
                                        _filesOfM3U8.Add(s);
                                });
                            
                        }
                        break;
                    case VideoDownloadStatus.DownloadStatus.Done:
                    case VideoDownloadStatus.DownloadStatus.Fail:
                        // The speed timer stops on any final report, so the speed computed below
                        // is not overwritten.
                        _timerSpeed.Stop();
                        if (_videoPassive.VideoType == ProtocolType.HlsM3U8)
                        {
                            AddToLogs(string.Format("Start: end passive. Status={0}, Type=HLS", status.Status));
                            // HandleHlsStatus sets Status itself, which is why the assignment
                            // after the switch skips HLS.
                            HandleHlsStatus();
                        }
                        else
                        {
                            AddToLogs(string.Format("Start: end passive. Status={0}", status.Status));
                            if (status.Status == VideoDownloadStatus.DownloadStatus.Done)
                            {
                                try
                                {
                                    var fi = new FileInfo(_videoPassive.OutFile);
                                    // The length is read from the passive file before the move,
                                    // and only if no size was reported.
                                    if (Size <= 0) Size = fi.Length;
                                    fi.MoveToOverwrite(OutFile);
                                }
                                catch (Exception ex)
                                {
                                    Log.E(ex);
                                    // moveFailed turns a reported Done into Failed when Status is
                                    // set below.
                                    Exception = new AggregateException(ex);
                                    moveFailed = true;
                                }
                                // If the size is still unknown, the destination file is tried
                                // instead; any error leaves Size unchanged.
                                if(Size <=0)
                                {
                                    try
                                    {
                                        Size = new FileInfo(OutFile).Length;
                                    }
                                    catch { }
                                }
                                try
                                {
                                    // The temp folder is kept when the move failed, so the
                                    // downloaded data is not lost.
                                    if (!moveFailed && Directory.Exists(TempPath))
                                        Directory.Delete(TempPath, true); 
                                }
                                catch { }
                            }
                            // When no elapsed time was recorded, it falls back to the time since
                            // _timeStart.
                            if (PassedTime <= TimeSpan.Zero)
                                PassedTime =  DateTimeOffset.Now - _timeStart;
                            // Speed is in bytes per second: 10,000,000 bytes over 5,000 ms gives
                            // 2,000,000. The checked multiplication throws OverflowException if
                            // Size * 1000 exceeds a long. Other types scale the result by
                            // Progress.
                            if(status.Status == VideoDownloadStatus.DownloadStatus.Done && PassedTime > TimeSpan.Zero && Size > 0)
                            {
                                if (_videoPassive.VideoType == ProtocolType.Rtsp || _videoPassive.VideoType == ProtocolType.HlsM3U8)
                                    Speed = System.Convert.ToInt64(checked(Size * 1000) / PassedTime.TotalMilliseconds);
                                else if(!double.IsNaN(Progress) && !double.IsInfinity(Progress) && Progress >=0)
                                    Speed = System.Convert.ToInt64(Progress* Size * 1000 / PassedTime.TotalMilliseconds);
                            }                            
                        }
                        break;
                    // Stopping is only acted on for HLS, where the segments fetched so far are
                    // merged.
                    case VideoDownloadStatus.DownloadStatus.Stopping:
                        if(_videoPassive.VideoType == ProtocolType.HlsM3U8)
                        {
                            _timerSpeed.Stop();
                            AddToLogs(string.Format("Start: end passive. Status={0}, Type=HLS", status.Status));
                            HandleHlsStatus();
                        }
                        break;
                }
                // The cast maps the report's status to DownloadStatus by numeric value.
                if(_videoPassive.VideoType != ProtocolType.HlsM3U8)
                    Status = moveFailed ? DownloadStatus.Failed : (DownloadStatus)status.Status;
            }
        }
        void HandleHlsStatus()
        {
            // The local status starts as Done, so finding no segments on disk still ends as Done.
            Status = DownloadStatus.Merging;
            var status = DownloadStatus.Done;
            // Only segments that still exist on disk are used.
            if (_filesOfM3U8.Count(File.Exists) > 0)
            {
                var files = _filesOfM3U8.Where(File.Exists).ToArray();
                // An .m3u8 target gets ".ts" appended, so "clip.m3u8" becomes "clip.m3u8.ts". A
                // fresh path is then chosen that avoids the keys in ExistPaths, and the lock makes
                // choosing and reserving it a single step.
                if (string.Equals((Path.GetExtension(OutFile) ?? string.Empty).TrimStart('.'), "m3u8", StringComparison.OrdinalIgnoreCase))
                {
                    //reformat to ts as hls suffix is m3u8
                    const string ext = ".ts";
                    FileName += ext;
                    lock (ExistPaths)
                    {
                        OutFile = Program.AppSettings.DownloadOutputDir.GetValidPath(FileName, ext, ExistPaths.Keys.ToArray());
                        ExistPaths.TryAdd(OutFile, null);
                    }
                }
                // A single segment is just moved, while two or more are joined by ConcatVideos,
                // whose false result marks the download Failed.
                if (files.Length == 1)
                {
                    //rename
                    try
                    {
                        new FileInfo(files[0]).MoveToOverwrite(OutFile);
                    }
                    catch (Exception ex)
                    {
                        Log.E(ex);
                        Exception = new AggregateException(ex);
                        status = DownloadStatus.Failed;
                    }
                }
                else if (files.Length >= 2)
                {
                    if (!ConcatVideos(OutFile, files))
                    {
                        status = DownloadStatus.Failed;
                    }
                }
                else
                {
                    status = DownloadStatus.Failed;
                }
            }
            // Clearing the list means a restarted download collects its segments from scratch.
            _filesOfM3U8.Clear();
            try
            {
                if (Directory.Exists(TempPath))
                    Directory.Delete(TempPath, true);
            }
            catch { }
            try
            {
                // Size is re-read from the final file; if that fails, the earlier value stays.
                Size = new FileInfo(OutFile).Length;
            }
            catch { }
            if (PassedTime <= TimeSpan.Zero)
                PassedTime = DateTimeOffset.Now - _timeStart;            
            if (PassedTime > TimeSpan.Zero && Size > 0)
            {
                // Speed uses the same bytes-per-second formula as above, over the whole file.
                Speed = System.Convert.ToInt64(checked(Size * 1000) / PassedTime.TotalMilliseconds);
            }
            // The final status is published last, after Size and Speed are set.
            Status = status;
        }
        /// <summary>
        /// Start or stop downloader
        /// </summary>
        public void ToggleStart()
        {
            // Any other status, such as Merging or Done, leaves the download unchanged.
            switch (Status)
            {
                case DownloadStatus.Stopped:
                case DownloadStatus.Failed:
                    Start();
                    break;
                case DownloadStatus.Downloading:
                    Stop();
                    break;
            }
        }
    }
}
