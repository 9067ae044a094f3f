using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.Tests.Res
{
    public class ProfileTests
    {
        [Fact]
        public void XmlProfiles_Instance_HoldsTheBuiltInProfiles()
        {
            var profiles = XmlProfiles.Instance.Profiles;

            // The first preset keeps the original video, and the second is 1280x720.
            Assert.Equal("MP4", profiles[0].Name);
            var preset = profiles[0].Presets[0];
            Assert.True(preset.Video.IsUseOriginal);
            Assert.Equal("AAC", preset.Audio.Codec);
            var hd = profiles[0].Presets[1].Video;
            Assert.Equal(1280, hd.Width);
            Assert.Equal(720, hd.Height);
            // The settings dialogs edit deep copies of the shared profiles.
            Assert.Equal(1280, profiles[0].DeepClone().Presets[1].Video.Width);
            Assert.Contains(profiles, profile => profile.Type == Profile.FormatType.Audio && profile.Extension == "mp3");
            Assert.Contains(XmlCharset.Instance.CharSets.SelectMany(charset => charset.Encodings), encoding => encoding.CodecPage == "65001");
        }

        /// <summary>
        /// Every preset names codecs whose ffmpeg encoder writes its container.
        /// </summary>
        [Fact]
        public void EveryPreset_EncodesWithFfmpeg()
        {
            // This maps the codec names used by presets to ffmpeg encoder names. A name missing
            // from the map throws, which fails the test.
            var codecs = XmlProfiles.Instance.Codecs.ToDictionary(codec => codec.Name, codec => codec.Value);
            var dir = Path.Combine(Path.GetTempPath(), "res-presets-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                foreach (var preset in XmlProfiles.Instance.Profiles.SelectMany(profile => profile.Presets))
                {
                    var output = Path.Combine(dir, "out." + preset.Extension);
                    // A 0.2 s 160x120 test picture and a sine tone are encoded. -vn or -an drops a
                    // stream the preset lacks, and the extension chooses the container.
                    var args = "-v error -y -f lavfi -i testsrc=d=0.2:s=160x120 -f lavfi -i sine=d=0.2 " +
                               (preset.Video == null ? "-vn " : $"-c:v {codecs[preset.Video.Codec]} ") +
                               (preset.Audio == null ? "-an " : $"-c:a {codecs[preset.Audio.Codec]} ") + $"\"{output}\"";
                    using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", args) { UseShellExecute = false, RedirectStandardError = true }))
                    {
                        // Standard error is read before WaitForExit so a full pipe cannot block
                        // ffmpeg.
                        var error = ffmpeg.StandardError.ReadToEnd();
                        ffmpeg.WaitForExit();
                        // An exit code of 0 alone is not enough: the file must also have content.
                        Assert.True(ffmpeg.ExitCode == 0 && new FileInfo(output).Length > 0, $"{preset.Name} {preset.Extension}: {error}");
                    }
                }
            }
            finally
            {
                // The folder is removed even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Images_LoadFromTheResources()
        {
            Assert.NotNull(Images.video_convert_inverse);
            Assert.NotNull(Images.logo);
        }
    }
}
