/*
 * Queues a video URL for download. It drops URLs that fail Uri parsing, URLs already in
 * FoundVideos, and URLs already claimed in the shared ProcessingUrls map. A new VideoDownloader is
 * then added on a thread-pool task. A continuation releases the claimed keys and saves status
 * after a successful add. For detected videos, when the setting is on, it also shows a small
 * notice near the bottom-right of the screen. The Synchronized attribute makes concurrent calls on
 * the same form run one at a time.
 */
namespace Zenvitor.VideoConverter
{
    using System;
    using System.Linq;
    using Zenvitor.Infrastructure.Extension;

    internal partial class FormMain : WControl.WFormPlayerBase
    {
        /// <summary>
        /// 添加视频或者赋值视频
        /// </summary>
        /// <param name="url">视频链接,</param>
        /// <param name="originalUrl">原始视频链接</param>
        /// <param name="quality">视频质量</param>
        /// <param name="suggestFilaname">标题</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private bool AddVideoActive(string url, Net.Video.enumVideoQuality quality, string suggestFilaname = null,
            string originalUrl = null, bool isDetected = false)
        {
            try
            {
                // The Uri constructor throws on null or malformed text, and the catch below turns
                // that into a false return instead of an exception.
                if (string.IsNullOrEmpty(new Uri(url).ForceCanonical().ToString()))
                    return false;
            }
            catch
            {
                return false;
            }
            //不要出现同样的链接
            if (!string.IsNullOrEmpty(url)
                && !FoundVideos.ToArray().Any(downloader => string.Equals(downloader.Url, url, StringComparison.OrdinalIgnoreCase))
                //防止重复解析
                && Model.VideoDownloader.ProcessingUrls.TryAdd(url, null))
            {
                // The task body and its continuation read all inputs through this state object via
                // dynamic, rather than through captured locals.
                var parms = new
                {
                    ProcessingList = Model.VideoDownloader.ProcessingUrls,
                    List = FoundVideos,
                    Url = url,
                    Quality = quality,
                    SuggestFileName = suggestFilaname,
                    OriginalUrl = originalUrl
                };

                var addTask = System.Threading.Tasks.Task.Factory.StartNew((arg) =>
                {
                    var param = arg as dynamic;
                    var foundVideos = param.List
                        as System.Collections.Generic.IEnumerable<Model.VideoDownloader>;

                    // The duplicate check is repeated inside the task because FoundVideos may have
                    // gained the same URL, compared case-insensitively, between scheduling and
                    // running.
                    if (!string.IsNullOrEmpty(param.Url) && foundVideos != null &&
                        !foundVideos.ToArray().Any(downloader => string.Equals(downloader.Url, param.Url, StringComparison.OrdinalIgnoreCase)))
                    {
                        //加入到找到的视频列表中
                        var newDownloader = new Model.VideoDownloader(param.Url, param.Quality)
                        {
                            SuggestFileName = param.SuggestFileName,
                            OriginalUrl = param.OriginalUrl
                        };
                        // The bool returned here becomes task.Result, which alone decides whether
                        // the continuation saves status and may show the notice.
                        return (bool)param.List.AddDistinct(newDownloader);
                    }

                    return false;
                }, parms, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None,
                    System.Threading.Tasks.TaskScheduler.Default);

                // No continuation options are given, so this runs after success, fault or
                // cancellation alike, and the ProcessingUrls claim is released in every case.
                addTask.ContinueWith((task) =>
                {
                    dynamic param = task.AsyncState;

                    //防止重复解析(移除)
                    if (param.Url != null)
                    {
                        object outResult;
                        param.ProcessingList.TryRemove(param.Url, out outResult);
                    }

                    // TryRemove returns false and changes nothing when the key is absent, so
                    // removing OriginalUrl does no harm if it was never added.
                    if (param.OriginalUrl != null)
                    {
                        object outResult;
                        param.ProcessingList.TryRemove(param.OriginalUrl, out outResult);
                    }

                    // Fault and cancel are checked first because reading Result on a faulted or
                    // cancelled task rethrows its exception inside this continuation.
                    if (!task.IsCanceled && !task.IsFaulted && task.Result)
                    {
                        //save the status.
                        SaveStatus(FoundVideos.ToArray());

                        if (Program.AppSettings.DownloadPromptOnDetected && isDetected)
                        {
                            //弹出提示
                            ControlExt.BeginInvokeIfRequired(this, new System.Action<string>((arg) =>
                            {
                            var formTextbox = new SubForm.FormTextBox(2000)
                                {
                                    Content = arg,
                                    Text = CommUtilities.Lang.Get("download_detected_tip"),
                                    CancelAutoCloseWhenEnter = true,
                                    CheckBox = false,
                                    StartPosition = System.Windows.Forms.FormStartPosition.Manual,
                                    Size = new System.Drawing.Size(340, 180),
                                    TopMost = true
                                };

                                // The position is set in Load, once the form's size is final, so
                                // the notice sits 6 pixels inside the working area's right and
                                // bottom edges. For a 340-wide form and a right edge at 1920, X is
                                // 1920 - 340 - 6 = 1574.
                                formTextbox.Load += delegate (object sender, System.EventArgs args)
                                {
                                    var formSender = sender as System.Windows.Forms.Control;
                                    if (formSender != null)
                                    {
                                        //定位到屏幕工作区的右下角
                                        var workingArea = System.Windows.Forms.Screen.GetWorkingArea(this);
                                        formSender.Location = new System.Drawing.Point(
                                            workingArea.Right - formSender.Width - 6,
                                            workingArea.Bottom - formSender.Height - 6);
                                    }
                                };
                            formTextbox.Show();
                                // TopMost was true while showing, so the notice first appears
                                // above other windows; clearing it afterwards lets other windows
                                // cover it.
                                formTextbox.TopMost = false;//弹出后不再一直置顶

                            }), url);
                        }
                    }
                });
                // True means the URL was accepted and the add was queued, not that it was added.
                // That outcome is known only in the continuation.
                return true;
            }
            return false;
        }


    }
}
