/*
 * Runs one FFmpeg conversion in the background while this progress dialog is open, then closes the
 * dialog with OK or Abort. ConversionTask and OutFile must be set before the form is shown,
 * because the Shown handler reads them. Progress reports from ProgressInfo drive the bar during
 * the run. A close with any result other than OK passes state 2 to MediaLib.SetConvertState.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.VideoConverter.SubForm
{
    internal class FormWorkerMvConvert : WFormProgress
    {

        public ConversionTask ConversionTask { get; set; }

        public string OutFile { get; set; }

        public FormWorkerMvConvert()
        {

            this.Name = Lang.Get("list_converting");
            this.Text = Lang.Get("list_converting");
            this.Style = ProgressBarStyle.Continuous;

            // The work runs on a pool thread. Its result is applied by a continuation on the UI
            // synchronization context, because DialogResult must be set on the UI thread and
            // setting it closes a dialog shown with ShowDialog.
            this.Shown += new EventHandler((sender, args) =>
                Task.Factory.StartNew(arg =>
                {
                    try
                    {
                        var conversionTask = arg as ConversionTask;

                        if (conversionTask != null)
                        {

                            
                            WFormPlayerBase.CloseAllPlaying();
                            // Scales the reported progress by 100 and clamps it to 0–10000, so a
                            // value of 37.5 becomes 3750.
                            ProgressInfo.ProgressCallback callback = info => this.Progress = checked(info.Progress * 100).EnsureRange(0, 10000);
                            ProgressInfo.Changed += callback;
                            try
                            {
                                // The reset and the command both run inside the shared lock, so
                                // the reset cannot disturb another FFmpeg run.
                                lock (MediaLib.FFMpegLock)
                                {
                                    MediaLib.FFMpegReset();
                                    // Blank parts are dropped before joining, so an empty OutFile
                                    // gives "ffmpeg|<args>|-y".
                                    var cmd = string.Join("|", (new string[] { "ffmpeg", conversionTask.GetCmdargv(), OutFile, "-y" }).Where(s => !string.IsNullOrWhiteSpace(s)));
                                    var ret = MediaLib.FFMpegCommand(cmd);

                                    if (ret == 0)
                                        return DialogResult.OK;
                                }
                            }
                            finally
                            {
                                // Unsubscribing in finally stops later reports from reaching this
                                // form, even when the command throws.
                                ProgressInfo.Changed -= callback;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Open file failed.");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.E(e);
                    }
                    // A nonzero exit code, a missing task or an exception all end here.
                    return DialogResult.Abort;
                }, ConversionTask, System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                .ContinueWith(task => this.DialogResult = task.Result, System.Threading.CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext())
                );


            FormClosed += new FormClosedEventHandler((sender, args) =>
            {
                if (this.DialogResult != System.Windows.Forms.DialogResult.OK)
                {
                    MediaLib.SetConvertState(2);//取消线程
                }
            });

        }



    }
}
