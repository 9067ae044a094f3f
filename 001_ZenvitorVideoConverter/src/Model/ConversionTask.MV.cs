using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenvitor.Media.FFMpeg;

namespace Zenvitor.VideoConverter.Model
{
    /// <summary>
    /// The slideshow part of the conversion task (MV page).
    /// </summary>
    partial class ConversionTask
    {
        /// <summary>
        /// The slideshow this task renders; null for the conversion of a file.
        /// </summary>
        public MvSlideshow Slideshow { get; private set; }

        /// <summary>
        /// A task that renders the slideshow; it is complete (Valid) as made.
        /// </summary>
        internal static ConversionTask CreateSlideshow(MvSlideshow slideshow)
        {
            var task = new ConversionTask(slideshow.Pictures[0].Img_Path) { Slideshow = slideshow };
            task.ConvertTask.Source.duration = (long)(slideshow.TotalSeconds * 1000000d);
            task.State = TaskState.Valid;
            return task;
        }

        partial void GetSlideshowCmdargv(ref string cmdargv)
        {
            if (Slideshow != null)
            {
                cmdargv = Slideshow.GetCmdargv(Slideshow.Size);
            }
        }

        /// <summary>
        /// The player plays the rendered preview; nothing before it is rendered.
        /// </summary>
        partial void GetSlideshowPlayCmdargv(ref string cmdargv)
        {
            if (Slideshow != null)
            {
                cmdargv = Slideshow.PreviewFile ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// Pictures shown one after another for Duration seconds each, scaled and padded to Size,
    /// each picture's Trans_Effect as an ffmpeg xfade from the picture before it, and the music
    /// tracks one after another, looped and cut to the length of the pictures.
    /// </summary>
    internal class MvSlideshow
    {
        private const int FrameRate = 25;

        /// <summary>
        /// The ffmpeg xfade transition nearest to each effect.
        /// </summary>
        private static readonly Dictionary<ImageEffect, string> Transitions = new Dictionary<ImageEffect, string>
        {
            { ImageEffect.TransAccord, "squeezeh" },
            { ImageEffect.TransBubbles, "circleopen" },
            { ImageEffect.TransCentral, "rectcrop" },
            { ImageEffect.TransCentralTurn, "radial" },
            { ImageEffect.TransCrumple, "distance" },
            { ImageEffect.TransDisco, "fadewhite" },
            { ImageEffect.TransDoor, "horzopen" },
            { ImageEffect.TransDoorClose, "horzclose" },
            { ImageEffect.TransFlipPage, "smoothleft" },
            { ImageEffect.TransFlipPageDown, "smoothdown" },
            { ImageEffect.TransFunnel, "circleclose" },
            { ImageEffect.TransFunnelUp, "wipeup" },
            { ImageEffect.TransMarbles, "dissolve" },
            { ImageEffect.TransPeel, "diagtr" },
            { ImageEffect.TransPeelDown, "diagbl" },
            { ImageEffect.TransPush, "slideleft" },
            { ImageEffect.TransRipple, "hblur" },
            { ImageEffect.TransRippleNW, "diagtl" },
            { ImageEffect.TransScratch, "hlslice" },
            { ImageEffect.TransScratchMerge, "fadegrays" },
            { ImageEffect.TransShuffle, "pixelize" },
            { ImageEffect.TransSlantRollIn, "diagbr" },
            { ImageEffect.TransSlideIn, "slideright" },
            { ImageEffect.TransSlideInSW, "wipebl" },
            { ImageEffect.TransSwing, "smoothup" },
            { ImageEffect.TransVenetianBlinds, "hrslice" },
            { ImageEffect.TransVenetianBlindsHOR, "vdslice" },
            { ImageEffect.TransVenetianBlindsCheq, "fadeblack" },
            { ImageEffect.TransVenetianBlindsDiam, "wipetl" },
            { ImageEffect.TransWeave, "vertopen" },
            { ImageEffect.TransWeaveHOR, "vuslice" }
        };

        public ImageInfo[] Pictures { get; set; }

        public MvMusic[] Musics { get; set; }

        public Size Size { get; set; }

        /// <summary>
        /// Seconds each picture is shown.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Second at which the preview starts.
        /// </summary>
        public double StartPosition { get; set; }

        /// <summary>
        /// The rendered preview that the player plays.
        /// </summary>
        public string PreviewFile { get; set; }

        /// <summary>
        /// Length of the video in seconds: the transitions overlap time the picture before them
        /// is held for, so it is the pictures' time.
        /// </summary>
        public double TotalSeconds
        {
            get { return Pictures.Length * Duration; }
        }

        /// <summary>
        /// The ffmpeg arguments, '|'-separated, from the inputs to the output options, that render
        /// the slideshow at the given size; the output file follows them.
        /// </summary>
        public string GetCmdargv(Size size)
        {
            var w = Math.Max(2, size.Width / 2 * 2);
            var h = Math.Max(2, size.Height / 2 * 2);
            var fade = Duration >= 2 ? 1d : 0.5d;
            var args = new List<string>();
            var graph = new StringBuilder();

            for (var i = 0; i < Pictures.Length; i++)
            {
                // A picture is held for the transition into the next one.
                var held = i + 1 < Pictures.Length && Transitions.ContainsKey(Pictures[i + 1].Trans_Effect) ? fade : 0d;
                args.AddRange(new[] { "-loop", "1", "-framerate", Num(FrameRate), "-t", Num(Duration + held), "-i", Pictures[i].Img_Path });
                graph.AppendFormat(CultureInfo.InvariantCulture,
                    "[{0}:v]{1}scale={2}:{3}:force_original_aspect_ratio=decrease,pad={2}:{3}:(ow-iw)/2:(oh-ih)/2:color=black,setsar=1,format=yuv420p,fps={4}[v{0}];",
                    i, Orientation(Pictures[i].RotateFlip), w, h, FrameRate);
            }

            var last = "v0";
            for (var i = 1; i < Pictures.Length; i++)
            {
                string transition;
                if (Transitions.TryGetValue(Pictures[i].Trans_Effect, out transition))
                {
                    // The i-th picture comes in at i * Duration, as the pictures before it are
                    // each Duration long once the overlaps are taken away.
                    graph.AppendFormat(CultureInfo.InvariantCulture, "[{0}][v{1}]xfade=transition={2}:duration={3}:offset={4}[x{1}];",
                        last, i, transition, Num(fade), Num(i * Duration));
                }
                else
                {
                    graph.AppendFormat(CultureInfo.InvariantCulture, "[{0}][v{1}]concat=n=2:v=1:a=0,fps={2}[x{1}];", last, i, FrameRate);
                }
                last = "x" + i;
            }

            // The music, when there is any, is laid over silence of the video's length.
            var musics = Musics ?? new MvMusic[0];
            var silence = Pictures.Length + musics.Length;
            args.AddRange(musics.SelectMany(music => new[] { "-i", music.Path }));
            args.AddRange(new[] { "-f", "lavfi", "-t", Num(TotalSeconds), "-i", "anullsrc=r=44100:cl=stereo" });
            var audio = silence + ":a";
            if (musics.Length > 0)
            {
                for (var k = 0; k < musics.Length; k++)
                {
                    graph.AppendFormat(CultureInfo.InvariantCulture, "[{0}:a]aresample=44100,aformat=sample_fmts=fltp:channel_layouts=stereo[m{1}];", Pictures.Length + k, k);
                }
                // Tracks shorter than the video together, or of unknown length, are looped.
                var loop = musics.Any(music => music.Duration <= 0) || musics.Sum(music => music.Duration) < TotalSeconds * 1000000d
                    ? ",aloop=loop=-1:size=2147483647"
                    : string.Empty;
                graph.AppendFormat(CultureInfo.InvariantCulture, "{0}concat=n={1}:v=0:a=1{2}[music];",
                    string.Concat(Enumerable.Range(0, musics.Length).Select(k => "[m" + k + "]")), musics.Length, loop);
                graph.AppendFormat(CultureInfo.InvariantCulture, "[{0}:a][music]amix=inputs=2:duration=first:dropout_transition=0:normalize=0[a];", silence);
                audio = "[a]";
            }

            args.AddRange(new[]
            {
                "-filter_complex", graph.ToString().TrimEnd(';'),
                "-map", "[" + last + "]", "-map", audio,
                "-c:v", "libx264", "-pix_fmt", "yuv420p", "-r", Num(FrameRate),
                "-c:a", "aac", "-b:a", "192k",
                "-t", Num(TotalSeconds), "-movflags", "+faststart"
            });
            return string.Join("|", args);
        }

        /// <summary>
        /// The filters that turn a picture upright from its stored orientation.
        /// </summary>
        private static string Orientation(RotateFlipType rotateFlip)
        {
            switch (rotateFlip)
            {
                case RotateFlipType.RotateNoneFlipX:
                    return "hflip,";
                case RotateFlipType.Rotate180FlipNone:
                    return "hflip,vflip,";
                case RotateFlipType.Rotate180FlipX:
                    return "vflip,";
                case RotateFlipType.Rotate90FlipX:
                    return "transpose=0,";
                case RotateFlipType.Rotate90FlipNone:
                    return "transpose=1,";
                case RotateFlipType.Rotate270FlipX:
                    return "transpose=3,";
                case RotateFlipType.Rotate270FlipNone:
                    return "transpose=2,";
                default:
                    return string.Empty;
            }
        }

        private static string Num(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
