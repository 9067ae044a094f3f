/*
 * Registers a detected video for download without user action. It drops entries with no URL, HTTP
 * items at or below the size filter, and items whose output extension is in the exclusion list,
 * then rejects URLs already found or already being processed. An accepted item is wrapped in a
 * VideoDownloader on a background task and added to FoundVideos. A continuation then clears the
 * URL from the shared ProcessingUrls set, saves the list and, if enabled, shows a notice near the
 * screen corner on the form's thread.
 */
#define SHOW_FORMLOADER

namespace Zenvitor.VideoConverter
{
	#region imports
	
	using System;
	using System.Runtime.CompilerServices;
	using System.Linq;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.IO;
	using System.Resources;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Forms;


	using log4net;
	using log4net.Appender;
	using log4net.Layout;
	using log4net.Config;

	using Zenvitor.VideoConverter.WControl;
	using Zenvitor.VideoConverter.Model;
	using Zenvitor.Net;

	using Zenvitor.Net.Video;
    using Zenvitor.CommUtilities;
    using Zenvitor.Infrastructure.Extension;

    #endregion

    #region admin

    internal partial class FormMain : WFormPlayerBase
	{
        #region 监听下载

        /// <summary>
        /// Synchronized locks on the form instance, so concurrent detections run the filter and
        /// claim steps one at a time; the background task and its continuation run outside that
        /// lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void AddVideoPassive(Model.LibDownload.VideoDownloadInformation video, string suggestFilaname = null, string originalUrl = null)
        {
            if (video == null || String.IsNullOrEmpty(video.Url)) return;


            // The setting is multiplied by 1024, so a setting of 500 skips HTTP videos whose Size
            // is 512000 or less; other protocol types pass regardless of size.
            if (Program.AppSettings.DownloadSizeFilterEnabled
                && video.VideoType == Model.LibDownload.ProtocolType.Http
                && video.Size <= Program.AppSettings.DownloadSizeFilter * 1024) return;


            // Each comma-separated entry is trimmed and given exactly one leading dot, so "mp4"
            // and " .mp4" both become ".mp4", then compared case-insensitively with the extension
            // of video.OutFile.
            if (Program.AppSettings.DownloadExtensionFilterEnabled
                && !string.IsNullOrEmpty(Program.AppSettings.DownloadExtensionFilter)
                && (from s in Program.AppSettings.DownloadExtensionFilter.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                    select "." + s.Trim().TrimStart('.').TrimStart()).Any(s => string.Equals(s, Path.GetExtension(video.OutFile), StringComparison.OrdinalIgnoreCase)))
                return;

            //单线程限制
            if (FoundVideos.ToArray().Any(downloader => string.Equals(downloader.Url, video.Url, StringComparison.OrdinalIgnoreCase))) return;
            // TryAdd claims the URL, so a second detection of the same URL returns here until the
            // continuation removes it.
            if (!VideoDownloader.ProcessingUrls.TryAdd(video.Url, null)) return;

            //并发异步任务
            Task.Factory.StartNew(arg =>
            {
                dynamic param = arg;
                var list = param.List as IEnumerable<VideoDownloader>;

                // The found list is checked again inside the task before adding.
                if (!string.IsNullOrEmpty(param.Video.Url) && list != null
                    && !list.ToArray().Any(downloader => string.Equals(downloader.Url, param.Video.Url, StringComparison.OrdinalIgnoreCase)))
                {
                    var downloader2 = new VideoDownloader(param.Video)
                    {
                        SuggestFileName = param.SuggestFileName,
                        OriginalUrl = param.OriginalUrl
                    };
                    // The task's bool result is what AddDistinct returns; the continuation saves
                    // and notifies only when it is true.
                    return (bool)param.List.AddDistinct(downloader2);
                }
                return false;

            }, new
            {
                ProcessingList = VideoDownloader.ProcessingUrls,
                List = FoundVideos,
                Video = video,
                SuggestFileName = suggestFilaname,
                OriginalUrl = originalUrl
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
            
            //返回结果处理
            .ContinueWith(task =>
                {
                    // AsyncState is the anonymous object passed to StartNew, read back through
                    // dynamic to reach the shared set and the video.
                    dynamic t = task.AsyncState;
                    object temp = null;
                    if (t.Video.Url != null)
                        t.ProcessingList.TryRemove(t.Video.Url, out temp);
                    if (t.OriginalUrl != null)
                        t.ProcessingList.TryRemove(t.OriginalUrl, out temp);
                    // Result is read only when the task neither faulted nor was canceled, since
                    // reading it otherwise would throw.
                    if (!task.IsCanceled && !task.IsFaulted && task.Result)
                    {
                        SaveStatus(FoundVideos.ToArray());

                        if (Program.AppSettings.DownloadPromptOnDetected)
                        {
                            var form = this;
                            Action<string> pop = (arg) =>
                                {
                                    var popForm = new SubForm.FormTextBox(2000)
                                    {
                                        Content = arg,
                                        Text = Zenvitor.CommUtilities.Lang.Get("download_detected_tip"),
                                        CancelAutoCloseWhenEnter = true,
                                        CheckBox = false,
                                        StartPosition = FormStartPosition.Manual,
                                        Size = new Size(340, 180),
                                        TopMost = true,
                                    };
                                    popForm.Load += (sender, args) =>
                                    {
                                        var control = sender as Control;
                                        if (control != null)
                                        {
                                            // Places the popup 6 pixels inside the bottom-right
                                            // corner of the working area of the screen that shows
                                            // the main form.
                                            Rectangle wa = Screen.GetWorkingArea(this);
                                            control.Location = new Point(wa.Right - control.Width - 6, wa.Bottom - control.Height - 6);
                                        }
                                    };
                                    popForm.Show();
                                    // The popup is shown topmost so it appears above other
                                    // windows, then TopMost is cleared so it does not stay pinned
                                    // there.
                                    popForm.TopMost = false;
                                };
                            // The continuation runs on a thread-pool thread, so the popup is
                            // created through BeginInvokeIfRequired on the form's UI thread.
                            form.BeginInvokeIfRequired(pop, new object[] { t.Video.Url as string });
                        }
                    }

                }
            );
        }
        #endregion
    }
    #endregion
}
