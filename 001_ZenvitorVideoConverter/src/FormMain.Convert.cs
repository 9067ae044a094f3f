using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.VideoConverter
{
    partial class FormMain
    {
        /// <summary>
        /// Saves the frame at the player position as a jpg in the snapshot folder, named after the
        /// source and the position in microseconds. The task's state holds Control, ConversionTask
        /// and CurrentDuration; the result holds Control and Path, which callers check for the
        /// file. A task without picture throws.
        /// </summary>
        private static object CaptureSnapshot(Task task)
        {
            dynamic state = task.AsyncState;
            var conversionTask = state?.ConversionTask as ConversionTask;
            if (conversionTask != null && conversionTask.ConvertTask?.Source?.VideoID >= 0)
            {
                try
                {
                    Directory.CreateDirectory(Program.AppSettings.SnapshotsDir);
                }
                catch
                {
                }

                TimeSpan time = state.CurrentDuration;
                string strFilePath = PathExt.GetValidPath(Program.AppSettings.SnapshotsDir,
                    string.Format("{0}_{1}", Path.GetFileNameWithoutExtension(conversionTask.FilePath), checked((long)(time.TotalMilliseconds * 1000))),
                    "jpg", null);
                try
                {
                    MediaLib.CaptureImage(conversionTask.FilePath, (float)time.TotalSeconds, strFilePath);
                }
                catch (ThreadAbortException)
                {
                    try
                    {
                        Thread.ResetAbort();
                    }
                    catch
                    {
                    }
                }
                SpinWait.SpinUntil(() => File.Exists(strFilePath), TimeSpan.FromSeconds(1));
                return new { Control = (object)state.Control, Path = strFilePath };
            }
            throw new DormemexException("CaptureSnapshot ConversionTask");
        }
    }
}
