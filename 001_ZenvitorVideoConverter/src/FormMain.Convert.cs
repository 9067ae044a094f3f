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
        #region 快照

        /// <summary>
        /// Saves the frame at the player position as a jpg in the snapshot folder, named after the
        /// source and the position in microseconds. The task's state holds Control, ConversionTask
        /// and CurrentDuration; the result holds Control and Path, which callers check for the
        /// file. A task without picture throws.
        /// </summary>
        private static object CaptureSnapshot(Task task)
        {
            // AsyncState is read dynamically. It must expose ConversionTask, CurrentDuration and
            // Control members, otherwise a runtime binder exception is thrown.
            dynamic state = task.AsyncState;
            var conversionTask = state?.ConversionTask as ConversionTask;
            // A snapshot is taken only when the conversion task has a source with VideoID 0 or
            // higher. A null chain fails the comparison.
            if (conversionTask != null && conversionTask.ConvertTask?.Source?.VideoID >= 0)
            {
                try
                {
                    // A failure to create the folder is ignored here. Any real problem surfaces
                    // later, when the capture or the File.Exists wait finds no file.
                    Directory.CreateDirectory(Program.AppSettings.SnapshotsDir);
                }
                catch
                {
                }

                // The name is the source file name plus the position in microseconds, for example
                // "clip_2500000" at 2.5 s. The checked cast throws OverflowException instead of
                // wrapping.
                string strFilePath = PathExt.GetValidPath(Program.AppSettings.SnapshotsDir,
                    string.Format("{0}_{1}", Path.GetFileNameWithoutExtension(conversionTask.FilePath),
                        checked((long)(state.CurrentDuration.TotalMilliseconds * 1000))),
                    "jpg", null);
                try
                {
                    MediaLib.CaptureImage(conversionTask.FilePath, (float)state.CurrentDuration.TotalSeconds, strFilePath);
                }
                catch (ThreadAbortException)
                {
                    try
                    {
                        // This cancels a pending thread abort during the capture, so the method
                        // goes on to wait and return a result. If ResetAbort itself throws, that
                        // is swallowed.
                        Thread.ResetAbort();
                    }
                    catch
                    {
                    }
                }
                // The method waits up to one second for the file to appear. The pair is returned
                // even when the file never appears, so callers must check that it exists.
                SpinWait.SpinUntil(() => File.Exists(strFilePath), TimeSpan.FromSeconds(1));
                return new { Control = (object)state.Control, Path = strFilePath };
            }
            // This is reached when the state holds no ConversionTask or the source video id is
            // missing or negative.
            throw new DormemexException("TakeSnapshot ConversionTask");
        }

        #endregion
    }
}
