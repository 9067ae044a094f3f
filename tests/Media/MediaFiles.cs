using System;
using System.Diagnostics;
using System.IO;

namespace Zenvitor.Tests.Media
{
    /// <summary>
    /// Test media made at test time with ffmpeg's lavfi sources, in a folder of its own that
    /// Dispose removes.
    /// </summary>
    public sealed class MediaFiles : IDisposable
    {
        public MediaFiles()
        {
            Dir = Path.Combine(Path.GetTempPath(), "zenvitor-media-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
        }

        public string Dir { get; }

        public string PathOf(string name) => Path.Combine(Dir, name);

        /// <summary>A clip of the given length: 160x120 test picture at rate fps and/or a sine tone.</summary>
        public string Clip(string name, int seconds, bool video = true, bool audio = true, int rate = 10)
        {
            string args = "-hide_banner -nostdin -v error -y";
            if (video) args += $" -f lavfi -i testsrc=size=160x120:rate={rate}:duration={seconds}";
            if (audio) args += $" -f lavfi -i sine=frequency=440:duration={seconds}";
            if (video) args += " -c:v libx264 -preset ultrafast -pix_fmt yuv420p";
            if (audio) args += " -c:a aac";
            return Run("ffmpeg", args, name);
        }

        /// <summary>A Matroska file with a video, an audio and an English SubRip stream.</summary>
        public string ClipWithSubtitle(string name)
        {
            string srt = PathOf("sub.srt");
            File.WriteAllText(srt, "1\n00:00:00,000 --> 00:00:01,500\nHello\n");
            string args = "-hide_banner -nostdin -v error -y -f lavfi -i testsrc=size=160x120:rate=10:duration=2 -f lavfi -i sine=duration=2"
                + $" -i \"{srt}\" -map 0 -map 1 -map 2 -c:v libx264 -preset ultrafast -c:a aac -c:s srt -metadata:s:s:0 language=eng";
            return Run("ffmpeg", args, name);
        }

        /// <summary>The codec types of the file's streams, e.g. "video,audio".</summary>
        public static string StreamTypes(string path)
        {
            return string.Join(",", Output("ffprobe", $"-v error -show_entries stream=codec_type -of csv=p=0 \"{path}\"")
                .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private string Run(string exe, string args, string name)
        {
            string path = PathOf(name);
            Output(exe, args + $" \"{path}\"");
            if (!File.Exists(path)) throw new InvalidOperationException("ffmpeg did not write " + path);
            return path;
        }

        private static string Output(string exe, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
