/*
 * Starts or resumes one download on background tasks and carries it to a final status. A passive
 * source is handed to LibDownload once output and cache paths are reserved. An active source is
 * fetched as numbered part files in a hidden cache folder, with one web request per quality item,
 * and each request resumes a partial file through an HTTP range. Byte counters shared by the part
 * tasks decide whether the run reaches Merging, Failed or Stopped. Merging moves or joins the
 * parts into OutFile and clears the cache, and a last step publishes Status, Progress and Speed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Mvvm.Observable;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Net.Video;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoEditor.Helper;
using LibDownload = Zenvitor.VideoConverter.Model.LibDownload;

namespace Zenvitor.VideoConverter.Model
{
    /// <summary>
    /// Video downloader.
    /// </summary>
    internal partial class VideoDownloader : BindableBase, IDisposable, IEquatable<VideoDownloader>
    {
        /// <summary>
        /// Synchronized holds the instance lock only for the synchronous part: the guard, the reset
        /// of run state and the new token source. All downloading runs later in tasks, after the
        /// lock is released.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Task Start()
        {
            // A start is refused while the status is an active one and the output file already
            // exists. The refusal comes back as a task that faults with ApowerException, not as an
            // exception thrown here, so a caller only sees it by observing the task.
            if (Status != DownloadStatus.Stopped && Status != DownloadStatus.Failed && Status != DownloadStatus.None
                && File.Exists(OutFile)) {
                return Task.Factory.StartNew(() => {
                    AddToLogs(string.Format("Start: Won't start. Status={0}", Status));
                    throw new ApowerException("Won't start.");
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            }

            AddToLogs("Start");

            _lazyInitialized = false;
            Exception = null;
            // Each start gets a fresh token source, so cancelling the previous run's source does
            // not touch this one. Every request and continuation below reads _cts, so it must be
            // assigned before the task starts.
            _cts = new CancellationTokenSource();
            _timeStart = DateTimeOffset.Now;
            // Saves the elapsed time from earlier runs, with a negative value clamped to zero.
            _passedTimeOld = PassedTime.EnsureRange(TimeSpan.Zero, TimeSpan.MaxValue);
            _timerSpeed.Start();

            return Task.Factory.StartNew(() => {
                // The part files of active downloads go to folders below this cache folder, which
                // sits under the download output folder.
                var cacheDir = Path.Combine(Program.AppSettings.DownloadOutputDir, "DownloadCache");

                // Create hidden cache directory.
                try {
                    // A failure here is only logged, because Directory.CreateDirectory later
                    // creates any missing parent of TempPath, this folder included.
                    var di = new DirectoryInfo(cacheDir);
                    di.Create();
                    di.Attributes |= FileAttributes.Hidden;
                } catch (Exception e) {
                    Log.E(e);
                }

                AddToLogs(string.Format("Start: begin. CacheDir={0}", cacheDir));

                // A passive source is downloaded by LibDownload, and otherwise an active URL is
                // fetched here part by part. With neither set, the task ends after creating the
                // cache folder.
                if (_videoPassive != null) {
                    // NotOnFaulted skips the body when Initialize fails, and the token skips it
                    // when the run is cancelled first. In both cases Status is left unchanged.
                    Initialize(_cts.Token).ContinueWith(taskInitialize => {
                        // The lock makes choosing a free name and reserving it in ExistPaths one
                        // step, so two downloads that lock the same dictionary cannot pick the
                        // same OutFile or TempPath. _specifyPath keeps the chosen paths for later
                        // starts, so a resume finds its partial data in the same TempPath.
                        lock (ExistPaths) {
                            if (!_specifyPath) {
                                // GetValidPath is given every reserved path. FileName is then read
                                // back from the result, so the cache path uses the name that was
                                // actually chosen.
                                OutFile =
                                    PathExt.GetValidPath(Program.AppSettings.DownloadOutputDir, FileName,
                                        ExistPaths.Keys.ToArray());
                                ExistPaths.TryAdd(OutFile, null);
                                FileName = Path.GetFileName(OutFile) ?? FileName;
                                TempPath =
                                    PathExt.GetValidPath(cacheDir, FileName, ExistPaths.Keys.ToArray());
                                ExistPaths.TryAdd(TempPath, null);
                                // The passive library gets a path built from TempPath and
                                // FileName, which keeps its output inside the cache folder.
                                _videoPassive.OutFile = PathExt.GetValidPath(TempPath, FileName);
                                _specifyPath = true;
                            }
                        }
                        // The list is saved on this change, so it keeps the paths a resume needs.
                        Status = DownloadStatus.Downloading;

                        // TempPath is used as a folder, not as a file.
                        Directory.CreateDirectory(TempPath);

                        AddToLogs(string.Format("Start: begin passive. OutFile={0}", OutFile));

                        // Control passes to the library. This method neither waits for it nor sets
                        // any later status for the passive case.
                        LibDownload.StartDownload(_videoPassive);
                    }, _cts.Token, TaskContinuationOptions.NotOnFaulted, TaskScheduler.Default);
                } else if (!string.IsNullOrEmpty(_urlActive)) {
                    // The counters are reset before Initialize runs, because the part tasks only
                    // ever add to them.
                    _allGetSize = _allExistSize = _totalSize = 0;

                    Initialize(_cts.Token).ContinueWith(taskInitialize => {
                        lock (ExistPaths) {
                            if (!_specifyPath) {
                                OutFile =
                                    PathExt.GetValidPath(Program.AppSettings.DownloadOutputDir, FileName,
                                        ExistPaths.Keys.ToArray());
                                ExistPaths.TryAdd(OutFile, null);
                                FileName = Path.GetFileName(OutFile) ?? FileName;
                                TempPath =
                                    PathExt.GetValidPath(cacheDir, FileName, ExistPaths.Keys.ToArray());
                                ExistPaths.TryAdd(TempPath, null);
                                _specifyPath = true;
                            }
                        }
                        Status = DownloadStatus.Downloading;

                        var folder = TempPath;
                        Directory.CreateDirectory(folder);

                        AddToLogs(string.Format("Start: begin active. OutFile={0}", OutFile));

                        // Each quality item gives one URL, one part file and one task, and the
                        // part index equals the item index.
                        var urls = _videoQualityInfo.Items.Select(item => item.VideoUrl).ToArray();
                        // Size first shows the size from the video info. It is replaced by the
                        // summed header sizes once all parts are complete.
                        Size = _videoActive.FileSize;

                        AddToLogs(string.Format("Start: Urls={0}, Size={1}", urls.Length, Size));

                        // Six-digit zero-padded names make name order match index order, and the
                        // merge step depends on this when it sorts. Example: part 3 is
                        // 000003.temp.
                        var partFiles = urls.Select((url, index) => Path.Combine(folder,
                            string.Format(CultureInfo.InvariantCulture, "{0:000000}.temp", index))).ToArray();
                        var tasks = urls.Select((url, index) => {
                            try {
                                var targetFilePath = partFiles[index];
                                // A finished part carries the .temp name, and a partial one the
                                // same name plus an underscore. A finished part left from an
                                // earlier run is renamed into a partial file, so it is requested
                                // again from its last byte.
                                var tempFile = targetFilePath + "_";

                                if (File.Exists(targetFilePath)) {
                                    try {
                                        // Clears an old partial file so the move below has a free
                                        // target. Errors are ignored, and in that case the old
                                        // partial stays.
                                        File.Delete(tempFile);
                                    } catch {
                                        // ignored
                                    }

                                    try {
                                        File.Move(targetFilePath, tempFile);
                                    } catch {
                                        // ignore
                                    }
                                }

                                if (File.Exists(tempFile)) {
                                    var length = new FileInfo(tempFile).Length;
                                    if (length > 0) {
                                        // Counts the bytes already on disk minus the one byte that
                                        // the range request fetches again. Example: a 101-byte
                                        // partial adds 100 and the request starts at offset 100.
                                        // An answer of bytes 100-199/200 then reads 100 bytes and
                                        // adds 200 to the total, so 100 + 100 reaches 200.
                                        _allExistSize += length - 1;
                                    }
                                }

                                // Each part runs on _taskScheduler with its index as the state
                                // arg. The body starts an async request and then blocks on ch, so
                                // the task ends only after the part's read finishes or fails.
                                return Task.Factory.StartNew(arg => {
                                    var wc = new XWebClient {
                                        UserAgent = string.Format("{0}{1}Zenvitor/4.0",
                                            _videoActive.HttpHeaderUserAgent,
                                            (string.IsNullOrEmpty(_videoActive.HttpHeaderUserAgent) ? string.Empty : " ")),
                                        Referer = _videoActive.HttpHeaderReferer
                                    };

                                    // Adds the address reported by GotResponseUri to
                                    // ProcessingUrls. The read step removes it again when it ends.
                                    wc.GotResponseUri += (sender, args) => {
                                        AddToLogs(string.Format("Start: Index={0}, ResponseUri={1}", arg,
                                            args.Data.AbsoluteUri));
                                        ProcessingUrls.TryAdd(args.Data.AbsoluteUri, null);
                                    };

                                    if (File.Exists(tempFile)) {
                                        // The request starts one byte before the end of the
                                        // partial file. The writer also seeks back one byte, so
                                        // that byte is overwritten by the first byte received and
                                        // the offsets stay aligned.
                                        wc.RangeFrom = new FileInfo(tempFile).Length - 1;
                                    }

                                    AddToLogs(string.Format("Start: Index={0}, Target={1}, ExistsSize={2}", arg, targetFilePath,
                                        wc.RangeFrom + 1));

                                    // Cancelling the run cancels the pending request, which raises
                                    // OpenReadCompleted with Cancelled set.
                                    _cts.Token.Register(o => {
                                        var client = o as WebClient;
                                        if (client != null)
                                            client.CancelAsync();
                                    }, wc);

                                    // This state object carries the token source, the final part
                                    // path and the URL set into the read continuation, which reads
                                    // them through dynamic.
                                    var taskSource = new TaskCompletionSource<object>(new {
                                        CTS = _cts,
                                        File = targetFilePath,
                                        List = ProcessingUrls
                                    });


                                    // Runs only if a response stream was delivered. When the
                                    // request is cancelled or fails, ch itself ends canceled, so
                                    // ch.Wait below throws and the part's task faults.
                                    Task ch = taskSource.Task.ContinueWith(task => {
                                        dynamic id = task.AsyncState;
                                        string path = id.File as string;
                                        string tempPath = path + "_";
                                        dynamic result = task.Result;
                                        AddToLogs(string.Format("Start: Index={0}, begin read.", arg));
                                        try {
                                            try {
                                                // Nothing is written once the run is cancelled, but
                                                // the finally blocks still release the stream and
                                                // the client.
                                                if (result.Stream is Stream && id.CTS != null &&
                                                    !id.CTS.IsCancellationRequested &&
                                                    !string.IsNullOrEmpty(path)) {
                                                    var cancelled = false;
                                                    using (
                                                        var fs = new FileStream(tempPath, FileMode.OpenOrCreate, FileAccess.Write,
                                                            FileShare.Read,
                                                            1024 * 1024)) {
                                                        // OpenOrCreate keeps the existing bytes, and
                                                        // stepping back one byte matches RangeFrom = length
                                                        // - 1.
                                                        if (fs.Length > 0 && fs.CanSeek) {
                                                            fs.Seek(-1, SeekOrigin.End);
                                                        }
                                                        var bytes = new byte[2048 * 8];
                                                        while (!id.CTS.IsCancellationRequested) {
                                                            // A read error ends the part as faulted. Otherwise the
                                                            // loop reads until the stream reports end or the run is
                                                            // cancelled.
                                                            if (result.Stream.CanRead) {
                                                                // Read returns 0 only at end of stream, and only
                                                                // then is the flag named cancelled set. If the loop
                                                                // ends through cancellation instead, the flag stays
                                                                // false and the partial file is kept for a resume.
                                                                int readedBytes = result.Stream.Read(bytes, 0, bytes.Length);
                                                                if (readedBytes > 0) {
                                                                    fs.Write(bytes, 0, readedBytes);
                                                                    // Interlocked because several part tasks add to this
                                                                    // shared counter at the same time.
                                                                    Interlocked.Add(ref _allGetSize, readedBytes);
                                                                } else {
                                                                    cancelled = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (cancelled) {
                                                        try {
                                                            // Renaming the partial file to the .temp name is
                                                            // what marks the part as finished. Both the
                                                            // completion check and the merge look for that name.
                                                            new FileInfo(tempPath).MoveToOverwrite(path);
                                                        } catch {
                                                            // ignored
                                                        }
                                                    }
                                                }
                                            } finally {
                                                if (result.Stream is Stream) {
                                                    result.Stream.Dispose();
                                                }
                                            }
                                        } finally {
                                            AddToLogs(string.Format("Start: Index={0}, end read.", arg));
                                            // Removes both the requested URL and the response
                                            // address from ProcessingUrls and disposes the client,
                                            // whether the read succeeded or threw.
                                            if (result.Parameters != null) {
                                                if (result.Parameters.Client is XWebClient) {
                                                    if (result.Parameters.Client.ResponseUri != null) {
                                                        object removed;
                                                        id.List.TryRemove(result.Parameters.Client.ResponseUri.AbsoluteUri,
                                                            out removed);
                                                    }
                                                    result.Parameters.Client.Dispose();
                                                }
                                                if (result.Parameters.Url != null) {
                                                    object removed;
                                                    id.List.TryRemove(result.Parameters.Url, out removed);
                                                }
                                            }
                                        }
                                    }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion,
                                        TaskScheduler.Default);

                                    wc.OpenReadCompleted += (sender, args) => {
                                        AddToLogs(string.Format("Start: Index={0}, OpenReadCompleted", arg));

                                        var xClient = sender as XWebClient;
                                        if (xClient != null && xClient.ResponseHeaders != null) {
                                            // Content-Range carries the full size after the slash.
                                            // Example: "bytes 100-199/200" splits on '-' and '/'
                                            // into "bytes 100", "199" and "200", and 200 is added
                                            // to the total. Without that header, Content-Length is
                                            // added instead.
                                            var fileSize = xClient.ResponseHeaders["Content-Range"];
                                            if (!string.IsNullOrEmpty(fileSize)) {
                                                var parts = fileSize.Split("-/".ToCharArray(),
                                                    StringSplitOptions.RemoveEmptyEntries);
                                                if (parts.Length == 3) {
                                                    var size = Convert.ToInt64(parts[2], CultureInfo.InvariantCulture);
                                                    AddToLogs(string.Format("Start: Index={0}, Length={1}", arg, size));
                                                    Interlocked.Add(ref _totalSize, size);
                                                }
                                            } else {
                                                fileSize = xClient.ResponseHeaders["Content-Length"];
                                                if (!string.IsNullOrEmpty(fileSize)) {
                                                    var size = Convert.ToInt64(fileSize, CultureInfo.InvariantCulture);
                                                    AddToLogs(string.Format("Start: Index={0}, Length={1}", arg, size));
                                                    Interlocked.Add(ref _totalSize, size);
                                                }
                                            }
                                        }

                                        // Each outcome completes taskSource once: as cancelled, as
                                        // failed, or with the stream.
                                        if (args.Cancelled) {
                                            AddToLogs(string.Format("Start: Index={0}, Cancelled", arg));

                                            if (xClient != null)
                                                xClient.Dispose();
                                            taskSource.TrySetCanceled();
                                            return;
                                        }

                                        if (args.Error != null) {
                                            AddToLogs(string.Format("Start: Index={0}, Exception={1}", arg, args.Error));

                                            if (xClient != null)
                                                xClient.Dispose();
                                            var wex = args.Error as WebException;
                                            // A 416 answer is taken to mean the partial file
                                            // already holds the whole part. Its length is added to
                                            // the total, and 1 is added back for the byte
                                            // subtracted when it was counted as existing, before
                                            // it is renamed to the .temp name. Example: a 200-byte
                                            // file counted 199 gets 200, against a total of 200.
                                            if (wex != null && wex.Message.Contains("(416)")) {
                                                try {
                                                    var fi = new FileInfo(targetFilePath + "_");
                                                    Interlocked.Add(ref _totalSize, fi.Length);
                                                    if (fi.Length > 0)
                                                        Interlocked.Add(ref _allGetSize, 1);
                                                    fi.MoveToOverwrite(targetFilePath);
                                                } catch {
                                                    // ignore
                                                }
                                            }

                                            // The part's task still faults after a 416, but the
                                            // completion check counts bytes and files, not task
                                            // results.
                                            taskSource.TrySetException(args.Error);
                                            return;
                                        }

                                        // The anonymous result is read through dynamic in the
                                        // continuation. UserState is the object passed to
                                        // OpenReadAsync, holding the client and the requested URL.
                                        taskSource.TrySetResult(new {
                                            Parameters = args.UserState,
                                            Stream = args.Result
                                        });
                                    };

                                    try {
                                        // Each part calls GetVideoActive again before its request,
                                        // and a null result fails the part without sending a
                                        // request. Otherwise the URL is read from the current item
                                        // list, not from the urls array captured above.
                                        if (GetVideoActive(_urlActive) == null) {
                                            AddToLogs(string.Format("Start: Index={0}, Video.GetInfo failed", arg));

                                            taskSource.TrySetException(new AggregateException(
                                                new InvalidOperationException("GetInfo failed.")));
                                        } else {
                                            var fragmentedFiles = _videoQualityInfo.Items.Select(item => item.VideoUrl).ToArray();
                                            // arg is the boxed index given as task state, and
                                            // Convert.ToInt32 turns it back into this part's item
                                            // index.
                                            var uri = new Uri(fragmentedFiles[Convert.ToInt32(arg)]).ForceCanonical();
                                            AddToLogs(string.Format("Start: Index={0}, Url={1}", arg, uri.AbsoluteUri));
                                            ProcessingUrls.TryAdd(uri.AbsoluteUri, null);
                                            wc.OpenReadAsync(uri, new { Client = wc, Url = uri.AbsoluteUri });
                                        }
                                    } catch (Exception e) {
                                        AddToLogs(string.Format("Start: Index={0}, Exception={1}", arg, e));

                                        taskSource.TrySetException(e);
                                    }

                                    // Blocks this scheduler thread until the part's read is done.
                                    // A cancelled or failed request makes Wait throw, so only a
                                    // part whose read ran returns its path.
                                    ch.Wait();
                                    return targetFilePath;
                                }, index, _cts.Token, TaskCreationOptions.None, _taskScheduler);
                            } catch (Exception e) {
                                AddToLogs(string.Format("Start: Exception={0}", e));

                                Log.W(e);
                                return null;
                            }
                        }).Where(task => task != null).ToArray();

                        // ContinueWhenAll passes the part tasks through unchanged, so the next
                        // step can check each one for a fault. When no part task was created,
                        // _taskAfterDownload is an empty task and no later status is set.
                        var taskAfterAllItems = tasks.Length == 0
                            ? null
                            : Task.Factory.ContinueWhenAll(tasks, t => t, CancellationToken.None,
                                TaskContinuationOptions.None, TaskScheduler.Default);

                        _taskAfterDownload = taskAfterAllItems == null
                            ? Task.Factory.StartNew(() => { })
                            : taskAfterAllItems.ContinueWith(task => {
                                var results = task.Result;
                                DownloadStatus status;

                                var totalSize = Interlocked.Read(ref _totalSize);
                                // Completion is judged by byte counts and by every part file being
                                // present, not by task results, so a
                                // part that ended with a 416 still counts as done. totalSize > 0
                                // keeps a run where no size header arrived from being treated as
                                // finished.
                                if (Interlocked.Read(ref _allGetSize) + _allExistSize >= totalSize && totalSize > 0
                                    && partFiles.All(File.Exists)) {
                                    Size = totalSize;
                                    status = DownloadStatus.Merging;

                                    AddToLogs("Start: end. need merge.");
                                } else if (results.Any(item => item.IsFaulted)) {
                                    status = DownloadStatus.Failed;
                                    // Collects the exception of every faulted part into one
                                    // AggregateException.
                                    Exception =
                                        new AggregateException(
                                            results.Where(item => item.IsFaulted).Select(item => item.Exception));

                                    AddToLogs(string.Format("Start: end. Exception={0}", Exception));
                                } else {
                                    status = DownloadStatus.Stopped;

                                    AddToLogs("Start: end.");
                                }

                                Status = status;

                                // Merging is reached only when every part file exists, so the
                                // parts are taken by name; a part that ended with a 416 counts
                                // although its task faulted.
                                return new {
                                    Status = status,
                                    Files = partFiles
                                };
                            }, _cts.Token).ContinueWith(task => {
                                // Runs only when the previous step completed and the run is not
                                // cancelled. Any status other than Merging passes through
                                // unchanged.
                                if (task.Result.Status == DownloadStatus.Merging) {
                                    // The zero-padded names sort in part order, so files[0] is the
                                    // first quality item's part.
                                    var files = task.Result.Files.Where(File.Exists).OrderBy(s => s).ToList();
                                    AddToLogs(string.Format("Start: Merging: Files={0}, Dash={1}", files.Count,
                                        _videoQualityInfo.IsDash));

                                    // A single part is moved to OutFile unchanged.
                                    if (files.Count == 1) {
                                        try {
                                            new FileInfo(files[0]).MoveToOverwrite(OutFile);
                                        } catch (Exception e) {
                                            Log.E(e);
                                            Exception = new AggregateException(e);
                                            return DownloadStatus.Failed;
                                        }
                                    } else if (files.Count == 2 && _videoQualityInfo.IsDash) {
                                        // For a DASH pair, the second part is passed to
                                        // ConcatVideoAudio first and the first part second.
                                        if (!MediaLib.ConcatVideoAudio(files[1], files[0], OutFile))
                                            return DownloadStatus.Failed;
                                    } else if (files.Count >= 2) {
                                        // Three or more parts, or two parts that are not DASH, are
                                        // joined in name order.
                                        if (!ConcatVideos(OutFile, files)) {
                                            return DownloadStatus.Failed;
                                        }
                                    } else {
                                        // Reached when no part file exists any more.
                                        return DownloadStatus.Failed;
                                    }

                                    // Clear cache.
                                    try {
                                        // The cache folder is deleted only after a successful
                                        // merge, so failed or stopped runs keep their partial
                                        // files for a resume.
                                        if (Directory.Exists(folder))
                                            Directory.Delete(folder, true);
                                    } catch {
                                        // ignore
                                    }

                                    AddToLogs("Start: Merging: end");
                                    return DownloadStatus.Done;
                                }

                                return task.Result.Status;
                            }, _cts.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default)
                                .ContinueWith(task => {
                                    // Runs last unless the run was cancelled before it started. It
                                    // stops the speed timer and publishes the final status.
                                    _timerSpeed.Stop();

                                    Exception ex = null;
                                    // Reading task.Result throws if the merge step faulted, and
                                    // that case is recorded as Failed and ends the loop. An
                                    // exception that comes without a faulted task is retried, up
                                    // to 100 times.
                                    var retryTimes = 100;
                                    while (retryTimes-- > 0) {
                                        try {
                                            Status = task.Result;
                                            if (Status == DownloadStatus.Done || Status == DownloadStatus.Failed) {
                                                if (Status == DownloadStatus.Done)
                                                    Progress = 1;
                                                // Falls back to the wall time since this start when
                                                // no elapsed time was recorded.
                                                if (PassedTime <= TimeSpan.Zero)
                                                    PassedTime = DateTimeOffset.Now - _timeStart;
                                                // Average speed in bytes per second, taken from the
                                                // completed fraction. Example: Progress 1, Size
                                                // 10,000,000 and 20,000 ms give 500,000.
                                                if (PassedTime > TimeSpan.Zero && Size > 0)
                                                    Speed = Convert.ToInt64(Progress*Size*1000/
                                                                            PassedTime.TotalMilliseconds);
                                            }
                                            ex = null;
                                            break;
                                        } catch (Exception e) {
                                            ex = e;
                                            if (task.IsFaulted) {
                                                Exception = task.Exception;
                                                Status = DownloadStatus.Failed;
                                                break;
                                            }
                                        }
                                    }

                                    AddToLogs(ex != null
                                        ? string.Format("Start: end active. Exception={0}", ex)
                                        : "Start: end active.");

                                    if (Status == DownloadStatus.Failed) {
                                        // On failure, the download's log lines are written out in
                                        // key order as one entry.
                                        Log.I(DownloadLogs
                                            .OrderBy(pair => pair.Key)
                                            .Select(pair => string.Format("[{0}] : {1}",pair.Key,pair.Value))
                                            .ToArray());
                                    }
                                }, _cts.Token);
                    }, _cts.Token, TaskContinuationOptions.NotOnFaulted, TaskScheduler.Default);
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }
    }
}
