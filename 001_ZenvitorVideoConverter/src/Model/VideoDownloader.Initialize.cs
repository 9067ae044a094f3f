/*
 * Runs a video download's initialization as a chain of tasks. The first step marks the download as
 * initializing. The second step works out the file name, size and source host, either from the
 * passive video record or by querying the active URL. The third step copies that outcome onto the
 * downloader's properties. If the downloader is already lazily initialized, the chain is skipped:
 * the output and temp paths are registered in ExistPaths, and a task that always faults is
 * returned.
 */
using System;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.VideoConverter.Model
{
    internal partial class VideoDownloader
    {
        public System.Threading.Tasks.Task Initialize(System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
        {
            // Only the non-lazy case builds the initialization chain; otherwise control falls
            // through to the lazy task at the end.
            if (!_lazyInitialized)
            {
                // With no caller token, a new source is stored in _cts and its token is used, so
                // every step shares one cancelable token.
                if (token == System.Threading.CancellationToken.None)
                {
                    _cts = new System.Threading.CancellationTokenSource();
                    token = _cts.Token;
                }

                // The anonymous object captures _videoPassive, _urlActive and FileName at call
                // time and reaches the next step through AsyncState.
                return System.Threading.Tasks.Task.Factory.StartNew((System.Action<object>)(o =>
                {
                    AddToLogs("Initialize: begin");
                    Status = DownloadStatus.Initializing;
                    Exception = null;
                }), new
                {
                    Passive = _videoPassive,
                    Active = _urlActive,
                    FileName = FileName
                }, token)
                    .ContinueWith(task =>
                    {
                        string fileName = null,
                            host = null;
                        // long.MinValue stays as the size when neither source sets it, and that
                        // value is copied into Size later.
                        long size = long.MinValue;
                        System.AggregateException exception = null;
                        // Stopped is the success outcome; the next step treats only Stopped as a
                        // signal to apply the name, size and source.
                        DownloadStatus result = DownloadStatus.Stopped;

                        try
                        {
                            // AsyncState is the anonymous object, so it is read dynamically
                            // because its type has no name here.
                            dynamic state = task.AsyncState;

                            if (state.Passive != null)
                            {
                                string url = Convert.ToString(state.Passive.OutFile);

                                string ext = System.IO.Path.GetExtension(url);
                                // The extension comes from the passive OutFile and the base name
                                // from the current FileName, so "a.tmp" with OutFile ".../x.mp4"
                                // gives "a.mp4".
                                fileName = System.IO.Path.GetFileNameWithoutExtension(state.FileName) + ext;
                                size = Convert.ToInt64(state.Passive.Size);

                                try
                                {
                                    var uri = new Uri(state.Passive.Url);
                                    // A malformed URL leaves host null instead of failing
                                    // initialization, because the surrounding catch swallows the
                                    // error.
                                    host = uri.ForceCanonical().Host;
                                }
                                catch { }

                                try
                                {
                                    state.Passive.OutFile = url;
                                    state.Passive.RealUrl = state.Passive.RealUrl;
                                    state.Passive.ContentType = state.Passive.ContentType;
                                    state.Passive.Cookies = state.Passive.Cookies;
                                }
                                catch { }
                            }
                            else if (!string.IsNullOrEmpty(state.Active))
                            {
                                // A null result from the active lookup marks the download Failed,
                                // with an AggregateException explaining why.
                                var video = this.GetVideoActive(state.Active);
                                if (video == null)
                                {
                                    AddToLogs("Initialize: Video.GetInfo failed");

                                    exception = new System.AggregateException(new InvalidOperationException("GetInfo failed."));
                                    result = DownloadStatus.Failed;
                                }
                                else
                                {
                                    var tmp = (Net.Video.SpideredVideoInfo)video;
                                    // The name prefers SuggestedName, then Title, then the base of
                                    // the current FileName; an empty SuggestedName, Title "clip"
                                    // and ExtensionName "mp4" give "clip.mp4".
                                    fileName = (string.IsNullOrEmpty(tmp.SuggestedName)
                                        ? (string.IsNullOrEmpty(tmp.Title) ? System.IO.Path.GetFileNameWithoutExtension(state.FileName) as string : tmp.Title)
                                        : tmp.SuggestedName) + '.' + tmp.ExtensionName;
                                    size = tmp.FileSize;

                                    try
                                    {
                                        host = tmp.Host;
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception inside this step becomes a Failed result carrying that
                            // exception, so the next step still receives a value instead of a
                            // faulted task.
                            AddToLogs($"Initialize: Exception={ex}");
                            result = DownloadStatus.Failed;
                            return new
                            {
                                Result = result,
                                FileName = fileName,
                                Size = size,
                                Source = host,
                                Exception = new System.AggregateException(ex),
                            };
                        }

                        return new
                        {
                            Result = result,
                            FileName = fileName,
                            Size = size,
                            Source = host,
                            Exception = exception,
                        };
                    }, token, System.Threading.Tasks.TaskContinuationOptions.None, System.Threading.Tasks.TaskScheduler.Default)
                    .ContinueWith(task =>
                    {
                        Exception exp = null;

                        // Applying the result is attempted up to 100 times; when reading
                        // task.Result or setting a property throws, the exception is kept and the
                        // loop tries again.
                        int retryCount = 100;
                        while (retryCount-- > 0)
                        {
                            try
                            {
                                Status = task.Result.Result;
                                Exception = task.Result.Exception;
                                if (Status == DownloadStatus.Stopped)
                                {
                                    if (!_specifyPath)
                                    {
                                        // The computed name is used only if it is non-empty and
                                        // shorter than 248 characters; otherwise SuggestFileName
                                        // is used, or failing that the start time formatted to the
                                        // ten-millionth of a second.
                                        FileName = !string.IsNullOrEmpty(task.Result.FileName) && task.Result.FileName.Length < 248
                                            ? task.Result.FileName : (!string.IsNullOrEmpty(SuggestFileName)
                                                ? SuggestFileName : _initialTime.ToString("yyyy-MM-dd__HH-mm-ss__fffffff", System.Globalization.CultureInfo.InvariantCulture));
                                    }

                                    Size = task.Result.Size;
                                    Source = task.Result.Source;

                                    // A negative PassedTime is clamped to zero.
                                    if (PassedTime < System.TimeSpan.Zero)
                                    {
                                        PassedTime = System.TimeSpan.Zero;
                                    }
                                }
                                // Clearing exp on success ensures the log line below reports only
                                // an exception from the final attempt.
                                exp = null;
                                break;
                            }
                            catch (Exception ex)
                            {
                                exp = ex;
                                continue;
                            }
                        }

                        AddToLogs($"Initialize: end. Source={Source}, FileName={FileName}, Size={Size}"
                            + (exp == null ? string.Empty : $", Exception={exp}"));

                        // Throwing here stops the speed timer and faults the returned task, so a
                        // caller awaiting Initialize sees the failure wrapped in
                        // DormemexException.
                        if (Status == DownloadStatus.Failed && Exception != null)
                        {
                            _timerSpeed.Stop();
                            AddToLogs($"Initialize: end. Cancel Start. failed. Exception={Exception}");
                            throw new Infrastructure.SystemEx.DormemexException("Initialize failed.", Exception);
                        }
                    }, token);
            }

            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // The lock serializes registration in the shared ExistPaths, and the paths are
                // registered only when the caller did not specify a path.
                lock (ExistPaths)
                {
                    if (!_specifyPath)
                    {
                        ExistPaths.TryAdd(OutFile, null);
                        ExistPaths.TryAdd(TempPath, null);
                    }
                }
                AddToLogs("Initialize: end. Cancel Start. Lazy.");
                // The lazy path always ends in an exception, so the returned task faults and the
                // caller does not go on to start the download.
                throw new Infrastructure.SystemEx.DormemexException("Lazy initialize.", Exception);
            }, token);
        }
    }
}
