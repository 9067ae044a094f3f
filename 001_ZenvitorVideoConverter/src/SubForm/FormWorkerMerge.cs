/*
 * Joins the outputs of all successfully converted tasks into one file behind a progress form. When
 * the form is shown, it filters the shared ConversionParameter task list. If any task succeeded, a
 * background task stores a destination path in DestPath and calls ConcatMedias. A continuation on
 * the UI context turns the outcome and the return code into the dialog result that closes the
 * form.
 */
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Media.FFMpeg;
using Zenvitor.VideoConverter.Controls;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.SubForm
{
    /// <summary>
    /// 合并文件的形式
    /// </summary>
    class FormWorkerMerge : WFormProgress
    {
        public string DestPath { get; private set; }
        public FormWorkerMerge() : base()
        {
            Name = Lang.Get("merge_caption");
            Text = Lang.Get("merge_msg");
            Shown += (object sender, EventArgs args) =>
            {
                ConversionTask[] tasksSuccessful = ConversionParameter.Instance.ConversionTasks.Where((task) => task.State == TaskState.ConvertSuccessful).ToArray();
                // With no successful task, nothing runs and the dialog result is left unset.
                if (tasksSuccessful.Length > 0)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // The name comes from the first successful task: source "clip.mp4" gives
                        // "clip_Merged", with that task's preset extension, passed to
                        // GetValidPath.
                        DestPath = ConversionParameter.Instance.OutputDirectory.GetValidPath(string.Format("{0}_Merged", Path.GetFileNameWithoutExtension(tasksSuccessful[0].ConvertTask.Source.Path)), tasksSuccessful[0].ConvertTask.OutputPreset.Extension);
                        return CommonClass.ConcatMedias(tasksSuccessful.Select((task) => task.ConvertTask.out_file).ToArray(), DestPath);
                    })
                    .ContinueWith((task) =>
                    {
                        if (task.IsCanceled)
                            DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        else if (task.IsFaulted)
                            DialogResult = System.Windows.Forms.DialogResult.Abort;
                        else
                            DialogResult = task.Result == 0 ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Ignore;
                    }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                }
            };
        }
    }
}
