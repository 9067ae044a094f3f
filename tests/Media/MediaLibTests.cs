/*
 * Calls MediaLib's native ffmpeg entry points directly. FFMpegCommand takes one pipe-separated
 * argument line, is run while holding FFMpegLock right after FFMpegReset, and returns 0 on
 * success. Progress arrives through the static ProgressInfo.Changed event. SetConvertState(2)
 * stops a running command. ConcatVideoAudio and GetStreamInfo are checked on generated clips.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.Tests.Media
{
    /// <summary>
    /// The jobs that go through MediaLib (native libMediaLib.so beside the test dll). One
    /// collection: SetConvertState is global to the library.
    /// </summary>
    [Collection("MediaLib")]
    public class MediaLibTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own temporary folder, removed in Dispose.
        /// </summary>
        private readonly MediaFiles _files = new MediaFiles();

        public void Dispose() => _files.Dispose();

        [Fact]
        public async Task SetConvertState2_StopsRunningCommand_WithNonZeroResult()
        {
            // The clip is 30 s long, so with -re the command is still running when the stop is
            // sent.
            string input = _files.Clip("long.mp4", 30);
            string output = _files.PathOf("out.mp4");
            // Set by the first progress report, so the stop is sent only after conversion has
            // started.
            var progressed = new ManualResetEventSlim();
            int lastProgress = -1;
            ProgressInfo.ProgressCallback onChanged = info => { lastProgress = info.Progress; progressed.Set(); };
            ProgressInfo.Changed += onChanged;
            try
            {
                var watch = Stopwatch.StartNew();
                // -re reads at the clip's own speed, so the job would run for 30 s.
                var job = Task.Run(() =>
                {
                    // The lock is taken and the reset done before the command, just as in
                    // FFMpegCommand_MissingInput_ReturnsNonZero.
                    lock (MediaLib.FFMpegLock)
                    {
                        MediaLib.FFMpegReset();
                        // The pipe-separated line is laid out like an ffmpeg argument list, with
                        // the program name first.
                        return MediaLib.FFMpegCommand("ffmpeg|-re|-i|" + input + "|" + output + "|-y");
                    }
                });
                Assert.True(progressed.Wait(TimeSpan.FromSeconds(15)), "no progress report while converting");
                // A progress value of 0..99 shows the job is part-way through, not finished.
                Assert.InRange(lastProgress, 0, 99);

                MediaLib.SetConvertState(2);

                // WhenAny returns the job only if it ends within 10 s of the stop; otherwise it
                // returns the delay task.
                Assert.Same(job, await Task.WhenAny(job, Task.Delay(TimeSpan.FromSeconds(10))));
                // A command that was stopped returns a non-zero result.
                Assert.NotEqual(0, await job);
                // The whole run stays well under the clip's 30 s, which shows the stop cut the job
                // short.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(25));
            }
            finally
            {
                // The handler is removed from the static event so later jobs do not call it.
                ProgressInfo.Changed -= onChanged;
            }
        }

        [Fact]
        public void FFMpegCommand_MissingInput_ReturnsNonZero()
        {
            string output = _files.PathOf("out.mp4");
            int ret;
            lock (MediaLib.FFMpegLock)
            {
                MediaLib.FFMpegReset();
                ret = MediaLib.FFMpegCommand("ffmpeg|-i|" + _files.PathOf("missing.mp4") + "|" + output + "|-y");
            }
            Assert.NotEqual(0, ret);
            // A failed command leaves no output file.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void ConcatVideoAudio_MuxesDashParts_IntoOneFileWithBothStreams()
        {
            // Separate video-only and audio-only files, like the parts of a DASH download.
            string video = _files.Clip("video.mp4", 2, audio: false);
            string audio = _files.Clip("audio.m4a", 2, video: false);
            string output = _files.PathOf("merged.mp4");

            Assert.True(MediaLib.ConcatVideoAudio(video, audio, output));

            Assert.Equal("video,audio", MediaFiles.StreamTypes(output));
        }

        [Fact]
        public void GetStreamInfo_ReadsEveryStreamOfAFileWithThree_AndFindsTheSubtitle()
        {
            string path = _files.ClipWithSubtitle("sub.mkv");

            long duration;
            // The duration comes back in microseconds; 2 s is expected, within 1.9–2.1 s.
            var streams = MediaLib.GetStreamInfo(path, out duration);

            Assert.Equal(new[] { AVMediaType.AVMEDIA_TYPE_VIDEO, AVMediaType.AVMEDIA_TYPE_AUDIO, AVMediaType.AVMEDIA_TYPE_SUBTITLE }, streams.Select(s => s.codec_type).ToArray());
            var subtitle = streams.First(s => s.codec_type == AVMediaType.AVMEDIA_TYPE_SUBTITLE);
            // The index is the stream's position in the file. The -map order in ClipWithSubtitle
            // puts video at 0, audio at 1 and the subtitle at 2.
            Assert.Equal(2, subtitle.index);
            // Read from the language metadata that ClipWithSubtitle sets on the subtitle stream.
            Assert.Equal("eng", subtitle.language);
            Assert.InRange(duration, 1900000, 2100000);
        }
    }
}
