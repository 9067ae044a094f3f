using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Media.FFMpeg;
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.Tests.Media;
using Zenvitor.VideoConverter;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Controls.WControl.Model;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.WControl;

namespace Zenvitor.Tests.App
{
    /// <summary>
    /// The convert page's jobs as FormMain joins them: list items made for the files, their tasks
    /// added to ConversionParameter and validated, then StartConvert with the batch countdown.
    /// </summary>
    [Collection("Program.AppSettings")]
    public sealed class ConvertTests : IDisposable
    {
        private readonly MediaFiles _files = new MediaFiles();

        /// <summary>
        /// The settings are created only when missing, so settings another class of the
        /// "Program.AppSettings" collection put in place are kept. xUnit never runs two classes of
        /// one collection at the same time.
        /// </summary>
        public ConvertTests()
        {
            if (Program.AppSettings == null)
            {
                Program.AppSettings = new Settings();
            }
        }

        /// <summary>
        /// ConversionParameter.Instance outlives each test, so every task this test listed is
        /// unlocked and taken off, and merge mode and the stop event are put back, before the next
        /// test starts.
        /// </summary>
        public void Dispose()
        {
            var parameter = ConversionParameter.Instance;
            // The loop walks a copy, since Remove changes the list it would otherwise be reading.
            parameter.ConversionTasks.ToArray().ForEach(task =>
            {
                task.UnLockFile();
                parameter.ConversionTasks.Remove(task);
            });
            parameter.MergeMode = false;
            parameter.StopConvertingEvent.Reset();
            _files.Dispose();
        }

        [Fact]
        public void TwoClips_ConvertToEachProfile_WithItsContainerCodecsAndSize()
        {
            var tasks = Add(_files.Clip("a.mp4", 2), _files.Clip("b.mp4", 2));
            Assert.All(tasks, task => Assert.Equal(TaskState.Valid, task.State));

            ConversionParameter.Instance.CurProfile = Preset("MP4", "HD 720p");
            ConvertAll();
            Assert.All(tasks, task =>
            {
                Assert.Equal(TaskState.ConvertSuccessful, task.State);
                var probe = Probe(task.ConvertTask.out_file);
                Assert.Contains("mp4", probe["format_name"]);
                Assert.Equal("h264,aac", probe["codec_name"]);
                Assert.Equal("1280x720", probe["width"] + "x" + probe["height"]);
            });

            // The same tasks are converted again. ConvertAll gives each batch a fresh folder.
            ConversionParameter.Instance.CurProfile = Preset("AVI", "Same as source");
            ConvertAll();
            Assert.All(tasks, task =>
            {
                Assert.Equal(TaskState.ConvertSuccessful, task.State);
                var probe = Probe(task.ConvertTask.out_file);
                Assert.Equal("avi", probe["format_name"]);
                Assert.Equal("mpeg4,mp3", probe["codec_name"]);
                // "Same as source" keeps the clips' own 160x120.
                Assert.Equal("160x120", probe["width"] + "x" + probe["height"]);
            });
        }

        [Fact]
        public void TwoTrimRanges_GiveTheirSummedDuration()
        {
            var task = Add(_files.Clip("a.mp4", 3)).Single();
            task.EditTrimController.ClipRanges.AddRange(new[]
            {
                new ClipRange { Left = 500, Right = 1000 },
                new ClipRange { Left = 2000, Right = 2500 },
            });

            // The two ranges keep 500–1000 ms and 2000–2500 ms: 0.5 s + 0.5 s = 1.0 s, give or
            // take a little.
            ConversionParameter.Instance.CurProfile = Preset("MP4", "Same as source");
            ConvertAll();

            Assert.Equal(TaskState.ConvertSuccessful, task.State);
            Assert.InRange(double.Parse(Probe(task.ConvertTask.out_file)["duration"], CultureInfo.InvariantCulture), 0.9, 1.15);
        }

        [Fact]
        public void Stop_LeavesNoFinishedOutput()
        {
            // Long enough that the first conversion is still running when stopped.
            var tasks = Add(_files.Clip("a.mp4", 60), _files.Clip("b.mp4", 2));
            ConversionParameter.Instance.CurProfile = Preset("MP4", "HD 720p");

            string temp = _files.PathOf("temp");
            var parameter = ConversionParameter.Instance;
            // One signal per task is expected, stopped ones included, or Wait times out.
            using (var convert = new CountdownEvent(tasks.Length))
            {
                parameter.ConvertEvent = convert;
                parameter.StartConvert(temp, false, false);
                // The stop is only asked for once the first task is really running.
                Assert.True(SpinWait.SpinUntil(() => tasks[0].Progress > 0, TimeSpan.FromSeconds(30)), "no progress");
                parameter.StopAll();
                Assert.True(convert.Wait(TimeSpan.FromSeconds(30)));
                // ConvertEvent is cleared before the using block disposes the countdown, so
                // nothing is left holding a disposed event.
                parameter.ConvertEvent = null;
            }

            Assert.All(tasks, task => Assert.NotEqual(TaskState.ConvertSuccessful, task.State));
            // Directory.GetFiles throws for a folder that does not exist, so the batch folder must
            // still be there after a stop, and empty.
            Assert.Empty(Directory.GetFiles(temp));
        }

        [Fact]
        public void Merge_GivesOneFileOfTheSummedDuration()
        {
            Add(_files.Clip("a.mp4", 2), _files.Clip("b.mp4", 3));
            var parameter = ConversionParameter.Instance;
            parameter.CurProfile = Preset("MP4", "Same as source");
            parameter.MergeMode = true;
            ConvertAll(true);

            // What the merge dialog (FormWorkerMerge) does with the batch. The dialog itself is
            // left out: under Mono a dialog's posted continuation runs on the first thread that
            // made a control, which in a test run is some other test's thread.
            var successful = parameter.ConversionTasks.Where(task => task.State == TaskState.ConvertSuccessful).ToArray();
            Assert.Equal(2, successful.Length);
            string destPath = _files.Dir.GetValidPath("a_Merged", successful[0].ConvertTask.OutputPreset.Extension);
            Assert.Equal(0, CommonClass.ConcatMedias(successful.Select(task => task.ConvertTask.out_file).ToArray(), destPath));
            // 2 s + 3 s = 5 s.
            Assert.InRange(double.Parse(Probe(destPath)["duration"], CultureInfo.InvariantCulture), 4.8, 5.3);
        }

        [Fact]
        public void Merge_OfTwoFrameRates_KeepsSoundAndPictureTogether()
        {
            // Different frame rates (25 and 30 fps) in the parts being joined. 6 s + 4 s = 10 s,
            // and each of the two streams must end near 10 s.
            Add(_files.Clip("a.mp4", 6, rate: 25), _files.Clip("b.mp4", 4, rate: 30));
            var parameter = ConversionParameter.Instance;
            parameter.CurProfile = Preset("MP4", "Same as source");
            parameter.MergeMode = true;
            ConvertAll(true);

            string destPath = _files.PathOf("merged.mp4");
            Assert.Equal(0, CommonClass.ConcatMedias(parameter.ConversionTasks.Select(task => task.ConvertTask.out_file).ToArray(), destPath));
            // The video's and the audio's duration.
            var durations = Process.Start(new ProcessStartInfo("ffprobe", "-v error -show_entries stream=duration -of csv=p=0 \"" + destPath + "\"") { UseShellExecute = false, RedirectStandardOutput = true })
                .StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, durations.Length);
            Assert.All(durations, duration => Assert.InRange(double.Parse(duration, CultureInfo.InvariantCulture), 9.8, 10.3));
        }

        [Fact]
        public void MissingAndNonMediaFiles_AreReported_AndNotConverted()
        {
            string text = _files.PathOf("notes.mp4");
            File.WriteAllText(text, "not a video");
            var reported = new List<ConversionTask>();
            var tasks = Add(reported, _files.PathOf("missing.mp4"), text);

            // The order counts: Add sorts the reported tasks back into the order of the files.
            Assert.Equal(tasks, reported);
            Assert.All(tasks, task => Assert.Equal(TaskState.Invalid, task.State));

            ConversionParameter.Instance.CurProfile = Preset("MP4", "Same as source");
            string temp = ConvertAll();
            Assert.All(tasks, task =>
            {
                Assert.Equal(TaskState.Invalid, task.State);
                Assert.Null(task.ConvertTask.out_file);
            });
            // A batch where nothing converts may never make its folder. A missing folder passes,
            // and so does an empty one.
            Assert.False(Directory.Exists(temp) && Directory.EnumerateFiles(temp).Any());
        }

        private ConversionTask[] Add(params string[] files)
        {
            return Add(new List<ConversionTask>(), files);
        }

        /// <summary>
        /// What the page does for added files: an item each, its task locked, listed and
        /// validated; done gets each task that was checked.
        /// </summary>
        private static ConversionTask[] Add(List<ConversionTask> done, params string[] files)
        {
            var parameter = ConversionParameter.Instance;
            // Each item makes its own task. Each task is locked here and unlocked again by
            // Dispose.
            var items = files.Select(file => new WUCItemTaskConversion(file, PointF.Empty)).ToArray();
            using (var initialize = new CountdownEvent(items.Length))
            {
                foreach (var item in items)
                {
                    var task = item.ConversionTask;
                    task.LockFile();
                    parameter.ConversionTasks.Add(task);
                    // The callback must come exactly once per task. A missing one fails the wait
                    // after 60 s; an extra one makes Signal throw once the count is at zero.
                    task.Validate(null, (sender, args) =>
                    {
                        // The lock stops callbacks that run at the same time from corrupting the
                        // list.
                        lock (done)
                        {
                            done.Add(args.Data);
                        }
                        initialize.Signal();
                    });
                }
                Assert.True(initialize.Wait(TimeSpan.FromSeconds(60)));
            }
            // Callbacks finish in any order. Sorting by the position of FilePath in files gives
            // the order they were passed in.
            done.Sort((x, y) => Array.IndexOf(files, x.FilePath).CompareTo(Array.IndexOf(files, y.FilePath)));
            return items.Select(item => item.ConversionTask).ToArray();
        }

        /// <summary>
        /// Converts the list as the Convert button does; returns the batch's folder.
        /// </summary>
        private string ConvertAll(bool merge = false)
        {
            // The "N" format gives 32 hex digits with no dashes.
            string temp = _files.PathOf("temp" + Guid.NewGuid().ToString("N"));
            var parameter = ConversionParameter.Instance;
            // The count is every task in the shared list, invalid ones too, so each of them must
            // signal for Wait to succeed.
            using (var convert = new CountdownEvent(parameter.ConversionTasks.Count))
            {
                parameter.ConvertEvent = convert;
                parameter.StartConvert(temp, false, merge);
                Assert.True(convert.Wait(TimeSpan.FromSeconds(120)));
                parameter.ConvertEvent = null;
            }
            return temp;
        }

        /// <summary>
        /// The profile as the profile popup gives it: the format with the one chosen preset.
        /// </summary>
        private static Profile Preset(string profileName, string presetName)
        {
            // The profile is deep-cloned, so trimming Presets leaves the shared XmlProfiles entry
            // whole for other tests. First throws when a name is not there.
            var profile = XmlProfiles.Instance.Profiles.First(item => item.Name == profileName).DeepClone();
            profile.Presets = new[] { profile.Presets.First(preset => preset.Name == presetName) };
            return profile;
        }

        /// <summary>
        /// ffprobe's format name and duration, the streams' codec names ("h264,aac") and the
        /// picture size.
        /// </summary>
        private static Dictionary<string, string> Probe(string path)
        {
            string args = "-v error -show_entries format=format_name,duration:stream=codec_name,width,height -of default=nw=1 \"" + path + "\"";
            using (var p = Process.Start(new ProcessStartInfo("ffprobe", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // The output is read to the end before WaitForExit, so a full pipe cannot stall
                // ffprobe. Splitting at the first "=" only keeps any later "=" inside the value.
                // "N/A" fields are dropped, such as an audio stream's width. Repeated keys are
                // joined in stream order, which gives "h264,aac".
                var values = p.StandardOutput.ReadToEnd().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(new[] { '=' }, 2))
                    .Where(pair => pair[1] != "N/A")
                    .GroupBy(pair => pair[0], pair => pair[1])
                    .ToDictionary(group => group.Key, group => string.Join(",", group));
                p.WaitForExit();
                return values;
            }
        }
    }
}
