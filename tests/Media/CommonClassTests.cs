/*
 * Runs the ffmpeg-based helpers of CommonClass on clips that MediaFiles generates for each test
 * and deletes in Dispose. The tests share the "MediaLib" xUnit collection, so they do not run in
 * parallel with the native-library tests. ConcatMedias returns 0 on success and a negative number
 * on failure. GetMediaDuration returns microseconds, or -1 for a file that is not media.
 */
using System;
using System.IO;
using Xunit;
using Zenvitor.Media.FFMpeg;

namespace Zenvitor.Tests.Media
{
    [Collection("MediaLib")]
    public class CommonClassTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own temporary folder.
        /// </summary>
        private readonly MediaFiles _files = new MediaFiles();

        public void Dispose() => _files.Dispose();

        [Fact]
        public void ConcatMedias_JoinsFilesOneAfterAnother()
        {
            string first = _files.Clip("a.mp4", 2);
            string second = _files.Clip("b.mp4", 3);
            string output = _files.PathOf("merged.mp4");

            // The clips are 2 s and 3 s long, joined in the order of the array.
            Assert.Equal(0, CommonClass.ConcatMedias(new[] { first, second }, output));

            Assert.Equal("video,audio", MediaFiles.StreamTypes(output));
            // 5 s is 5,000,000 µs. The range 4.8–5.3 s leaves room for frame and audio-packet
            // rounding at the join.
            Assert.InRange(CommonClass.GetMediaDuration(output), 4800000, 5300000);
        }

        [Fact]
        public void ConcatMedias_MissingInput_FailsWithoutOutput()
        {
            string first = _files.Clip("a.mp4", 1);
            string output = _files.PathOf("merged.mp4");

            // The second path is only named and never written, so the input does not exist.
            Assert.True(CommonClass.ConcatMedias(new[] { first, _files.PathOf("missing.mp4") }, output) < 0);
            // A failed concat leaves no output file behind.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void ConcatMedias_FfmpegFailure_IsNegative()
        {
            // Two files that exist but are not media: ffmpeg itself fails.
            string first = _files.PathOf("a.txt");
            string second = _files.PathOf("b.txt");
            File.WriteAllText(first, "not media");
            File.WriteAllText(second, "not media");

            Assert.True(CommonClass.ConcatMedias(new[] { first, second }, _files.PathOf("merged.mp4")) < 0);
        }

        [Fact]
        public void GetMediaDuration_InMicroseconds_OrMinusOneForNoMedia()
        {
            // An audio-only clip of 2 s, which should read as about 2,000,000 µs.
            string clip = _files.Clip("music.m4a", 2, video: false);
            string text = _files.PathOf("notes.txt");
            File.WriteAllText(text, "not media");

            Assert.InRange(CommonClass.GetMediaDuration(clip), 1900000, 2100000);
            Assert.Equal(-1, CommonClass.GetMediaDuration(text));
        }

        [Fact]
        public void GetMediaInformation_ReportsContainerAndStreams()
        {
            string clip = _files.Clip("clip.mp4", 1);

            string report = CommonClass.GetMediaInformation(clip);

            // The report holds both the container name and stream summary lines and key=value
            // stream fields.
            Assert.Contains("mov,mp4", report);
            Assert.Contains("Video: h264", report);
            Assert.Contains("Audio: aac", report);
            Assert.Contains("codec_type=video", report);
        }

        [Fact]
        public void InitFonts_RendersTestSrt_AndReportsFinish()
        {
            string srt = Path.Combine(Environment.CurrentDirectory, "test.srt");
            // Only a test.srt created here is deleted afterwards; an existing one is left
            // untouched.
            bool created = !File.Exists(srt);
            // A single subtitle cue lasting 100 ms.
            if (created) File.WriteAllText(srt, "1\n00:00:00,000 --> 00:00:00,100\nAbc\n");
            Taskstate? state = null;
            // The static InitFish event reports the task state; it is captured here to check that
            // the job finished.
            VideoConvertProgressEventHandler onFinish = (data, e) => state = data.taskstate;
            CommonClass.InitFish += onFinish;
            try
            {
                Assert.Equal(0, CommonClass.InitFonts());
                Assert.Equal(Taskstate.TASK_FINISH, state);
            }
            finally
            {
                // The handler is removed from the static event so later tests do not write to this
                // test's variable.
                CommonClass.InitFish -= onFinish;
                if (created) File.Delete(srt);
            }
        }
    }
}
