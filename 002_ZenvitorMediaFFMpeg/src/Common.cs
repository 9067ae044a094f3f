/*
 * Holds the small data types that an FFmpeg-based conversion pipeline passes around: an external
 * audio path with its duration, a progress snapshot with a task state, an error message, and 3D
 * conversion settings. The main logic is in Info3D. VideoTo3DParam reads a ConvertTask's input
 * resolution and its source and target 3D layouts. It returns FFmpeg filter text and writes the
 * output width, height and aspect ratio back onto that same task. The task's in_reso_w and
 * in_reso_h must be set before the call, and the output fields are only meaningful after a
 * non-null return. Get3DDepth reads those output fields back to turn a depth level into a pixel
 * amount.
 */
using System;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// Pairs an audio file path with a duration; the Serializable attribute lets instances go
    /// through .NET serialization along with whatever holds them.
    /// </summary>
    [Serializable]
    public class ExternalAudioInfo
    {
        /// <summary>
        /// Stores both arguments exactly as given, with no checks, so a null path or a negative
        /// duration is kept as is.
        /// </summary>
        public ExternalAudioInfo(string audio_path, long duration)
        {
            this.audio_path = audio_path;
            this.duration = duration;
        }
        public string audio_path;
        public long duration;
    }

    /// <summary>
    /// A new instance starts with all times at zero and the state at TASK_PROCESS, so before
    /// anything fills it, it reports an in-progress task with nothing elapsed.
    /// </summary>
    public class Progress_EventData
    {
        public double currentTime = 0;  //相应的时间刻度
        public double duration = 0;  //总时间长度
        public long remaining_time = 0;  //剩余时间
        public long elapsed_time = 0;  //已经流逝的时间
        public Taskstate taskstate = Taskstate.TASK_PROCESS;  //任务当前状态
    }

    /// <summary>
    /// Carries error text only; the field stays null until something assigns it.
    /// </summary>
    public class ErrorData
    {
        public string error;
    }

    //3D参数
    [Serializable]
    public class Info3D
    {
        public Type3D src_type = Type3D.d2;  //原始文件3D格式
        public Type3D dst_type = Type3D.arcc;  //目标文件3D格式
        public int depth = 0;  //立体程度，0为静态立体

        /// <summary>
        /// Returns one of three things: FFmpeg filter text, an empty string when source and target
        /// layouts are the same, or null when the input is rejected or the layout pair is not
        /// handled. Every non-null result also sets task.out_reso_w, task.out_reso_h and
        /// task.aspect_ratio. The switches read this instance's src_type and dst_type, while the
        /// depth for the anaglyph branch is read from task.info_3D.
        /// </summary>
        public string VideoTo3DParam(ConvertTask task)
        {
            // A zero resolution would make the output sizes zero and the final double division
            // give NaN or Infinity, so such input is logged and rejected here.
            if (task == null || task.info_3D == null || task.in_reso_w == 0 || task.in_reso_h == 0)
            {
                Log.E("Get3DParam error:task or info_3D=null or reso_w or reso_h=0");
                return null;
            }
            // Only branches that convert between two stereo layouts keep this "stereo3d=" prefix.
            // The 2D branches overwrite it with a full filter graph, and same-layout branches
            // replace it with an empty string.
            string param = "stereo3d=";
            switch (src_type)
            {
                case Type3D.d2:
                    // The frame count is fetched for every 2D target, but only the branches that
                    // trim the two copies use it, as their end_frame bounds.
                    long frame_num = CommonClass.GetVideoFrameCount(task);
                    switch (dst_type)
                    {
                        // split makes two copies of each frame and framepack=tab stacks them
                        // vertically, so the height doubles: 1280x720 becomes 1280x1440.
                        case Type3D.abl:
                        case Type3D.abr:
                            param = "split[a][b],[a][b]framepack=tab";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h * 2;
                            break;
                        case Type3D.arcc:
                        case Type3D.arccr:
                            // With depth 0, one copy is trimmed to frames 0..N-1 and the other to
                            // 1..N, so the two views are one frame apart. For N=300 the bounds are
                            // 299 and 300. The views are packed side by side and stereo3d folds
                            // that pair into an anaglyph, so the output size equals the input
                            // size.
                            if (task.info_3D.depth == 0)
                            {
                                param = string.Format("split[a][b],[a]trim=start_frame=0:end_frame={0}[f1],[b]trim=start_frame=1:end_frame={1}[f2],[f1][f2]framepack=sbs[fp],[fp]stereo3d=sbsl:arcc", frame_num - 1, frame_num);
                            }
                            else
                            {
                                // The frame is first widened by twice the depth, then cut into two
                                // input-width windows at x=0 and x=2*depth, which adds a
                                // horizontal offset on top of the one-frame time offset. Example:
                                // 1280x720 with depth 5 scales to 1290:720 and crops 1280:720 at
                                // x=0 and at x=10.
                                param = string.Format("scale={0}:{1},split[a][b],[a]trim=start_frame=0:end_frame={4},crop={2}:{1}:0:0[f1],[b]trim=start_frame=1:end_frame={5},crop={2}:{1}:{3}:0[f2],[f1][f2]framepack=sbs[fp],[fp]stereo3d=sbsl:arcc", task.in_reso_w + task.info_3D.depth * 2, task.in_reso_h, task.in_reso_w, task.info_3D.depth * 2, frame_num - 1, frame_num);
                            }
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbsl:
                        case Type3D.sbsr:
                            // This uses the same one-frame-offset pair as the depth-0 anaglyph
                            // branch, packed side by side without folding, so the width doubles:
                            // 1280 becomes 2560.
                            param = string.Format("split[a][b],[a]trim=start_frame=0:end_frame={0}[f1],[b]trim=start_frame=1:end_frame={1}[f2],[f1][f2]framepack=sbs", frame_num - 1, frame_num);
                            task.out_reso_w = task.in_reso_w * 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbs2l:
                        case Type3D.sbs2r:
                            // The width is halved before splitting, so the two packed halves fill
                            // the original width and the size is unchanged. Both views are the
                            // same frame, with no time offset.
                            param = "scale=w=iw/2:h=ih[sc],[sc]split[a][b],[a][b]framepack=sbs";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.ab2l:
                        case Type3D.ab2r:
                            // This mirrors the half side-by-side branch vertically: the height is
                            // halved, then the two identical copies are stacked, which restores
                            // the input size.
                            param = param = "scale=w=iw:h=ih/2[sc],[sc]split[a][b],[a][b]framepack=tab";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        default:
                            param = null;
                            break;
                    }
                    break;
                // The input width holds two full views. Targets that show one view per row
                // therefore halve the width, so 1920x1080 becomes 960x1080 for an anaglyph. The
                // arccr target differs only in telling stereo3d that the input is sbsr, which
                // swaps the eyes.
                case Type3D.sbsl:
                    switch (dst_type)
                    {
                        case Type3D.arcc:
                            param = param + "sbsl:arcc";
                            task.out_reso_w = task.in_reso_w / 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.arccr:
                            param = param + "sbsr:arcc";
                            task.out_reso_w = task.in_reso_w / 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbsl:
                            // An empty string means no 3D filter is needed, and it still sets the
                            // output size and aspect ratio, unlike the null returned for unhandled
                            // pairs.
                            param = "";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbsr:
                            param = param + "sbsl:sbsr";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbs2l:
                            param = param + "sbsl:sbs2l";
                            task.out_reso_w = task.in_reso_w / 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbs2r:
                            param = param + "sbsl:sbs2r";
                            task.out_reso_w = task.in_reso_w / 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.abl:
                            param = param + "sbsl:abl";
                            task.out_reso_w = task.in_reso_w / 2;
                            task.out_reso_h = task.in_reso_h * 2;
                            break;
                        case Type3D.abr:
                            param = param + "sbsl:abr";
                            task.out_reso_w = task.in_reso_w / 2;
                            task.out_reso_h = task.in_reso_h * 2;
                            break;
                        case Type3D.ab2l:
                            param = param + "sbsl:ab2l";
                            task.out_reso_w = task.in_reso_w / 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.ab2r:
                            param = param + "sbsl:ab2r";
                            task.out_reso_w = task.in_reso_w / 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        default:
                            param = null;
                            break;
                    }
                    break;
                // Each view is already half width here, so single-view targets keep the input
                // width and full side-by-side targets double it.
                case Type3D.sbs2l:
                    switch (dst_type)
                    {
                        case Type3D.arcc:
                            param = param + "sbs2l:arcc";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.arccr:
                            param = param + "sbs2r:arcc";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbsl:
                            param = param + "sbs2l:sbsl";
                            task.out_reso_w = task.in_reso_w * 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbsr:
                            param = param + "sbs2l:sbsr";
                            task.out_reso_w = task.in_reso_w * 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbs2l:
                            param = "";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbs2r:
                            param = param + "sbs2l:sbs2r";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.abl:
                            param = param + "sbs2l:abl";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h * 2;
                            break;
                        case Type3D.abr:
                            param = param + "sbs2l:abr";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h * 2;
                            break;
                        case Type3D.ab2l:
                            param = param + "sbs2l:ab2l";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.ab2r:
                            param = param + "sbs2l:ab2r";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        default:
                            param = null;
                            break;
                    }
                    break;
                // The input height holds two full views, so most targets halve it: 1280x1440
                // becomes 1280x720 for an anaglyph. The abr target only swaps the eye order and
                // keeps the size.
                case Type3D.abl:
                    switch (dst_type)
                    {
                        case Type3D.arcc:
                            param = param + "abl:arcc";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h / 2;
                            break;
                        case Type3D.arccr:
                            param = param + "abr:arcc";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h / 2;
                            break;
                        case Type3D.sbsl:
                            param = param + "abl:sbsl";
                            task.out_reso_w = task.in_reso_w * 2;
                            task.out_reso_h = task.in_reso_h / 2;
                            break;
                        case Type3D.sbsr:
                            param = param + "abl:sbsr";
                            task.out_reso_w = task.in_reso_w * 2;
                            task.out_reso_h = task.in_reso_h / 2;
                            break;
                        case Type3D.sbs2l:
                            param = param + "abl:sbs2l";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h / 2;
                            break;
                        case Type3D.sbs2r:
                            param = param + "abl:sbs2r";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h / 2;
                            break;
                        case Type3D.abl:
                            param = "";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.abr:
                            param = param + "abl:abr";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.ab2l:
                            param = param + "abl:ab2l";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h / 2;
                            break;
                        case Type3D.ab2r:
                            param = param + "abl:ab2r";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h / 2;
                            break;
                        default:
                            param = null;
                            break;
                    }
                    break;
                // Each view is already half height, so most targets keep the input size. Only a
                // full side-by-side or full above-below target doubles the matching axis.
                case Type3D.ab2l:
                    switch (dst_type)
                    {
                        case Type3D.arcc:
                            param = param + "ab2l:arcc";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.arccr:
                            param = param + "ab2r:arcc";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbsl:
                            param = param + "ab2l:sbsl";
                            task.out_reso_w = task.in_reso_w * 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbsr:
                            param = param + "ab2l:sbsr";
                            task.out_reso_w = task.in_reso_w * 2;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbs2l:
                            param = param + "ab2l:sbs2l";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.sbs2r:
                            param = param + "ab2l:sbs2r";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.abl:
                            param = param + "ab2l:abl";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h * 2;
                            break;
                        case Type3D.abr:
                            param = param + "ab2l:abr";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h * 2;
                            break;
                        case Type3D.ab2l:
                            param = "";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        case Type3D.ab2r:
                            param = param + "ab2l:ab2r";
                            task.out_reso_w = task.in_reso_w;
                            task.out_reso_h = task.in_reso_h;
                            break;
                        default:
                            param = null;
                            break;
                    }
                    break;
                // Any source layout not listed above, an anaglyph source included, is not handled
                // and yields null, so the task's output fields stay untouched.
                default:
                    param = null;
                    break;
            }
            // The aspect ratio is set only on success and formatted with the invariant culture, so
            // the decimal separator is a dot on every system locale. For example, 2560x1280 gives
            // "2".
            if (param != null)
            {
                task.aspect_ratio = ((double)(task.out_reso_w) / (double)(task.out_reso_h)).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return param;
        }

        /// <summary>
        /// Turns task.info_3D.depth into a pixel amount for a 2D-to-anaglyph conversion, and
        /// returns -1 for any other pair of layouts. It scales by task.out_reso_w, so it only gives
        /// a meaningful result after VideoTo3DParam has set that field.
        /// </summary>
        private int Get3DDepth(ConvertTask task)
        {
            int depth = 10;
            int min_param = 10;
            int max_param = 20;
            if(task.info_3D.src_type != Type3D.d2 || (task.info_3D.dst_type != Type3D.arcc && task.info_3D.dst_type != Type3D.arccr) )
            {
                return -1;
            }
            // The output width picks a range: up to 480 gives 10..20, up to 852 gives 10..30, up
            // to 1280 gives 20..60, and anything wider gives 20..80.
            if(task.out_reso_w <= 480)
            {
                min_param = 10;
                max_param = 20;
            }
            else if(task.out_reso_w <= 852)
            {
                min_param = 10;
                max_param = 30;
            }
            else if (task.out_reso_w <= 1280)
            {
                min_param = 20;
                max_param = 60;
            }
            else
            {
                min_param = 20;
                max_param = 80;
            }
            // Integer division turns the range into a step per level: (60-20)/10 = 4. At width
            // 1280, level 5 gives 20+4*5 = 40, and level 0 returns the minimum. The level is not
            // clamped, so a level above 10 goes past max_param.
            depth = min_param + ((max_param - min_param) / 10) * task.info_3D.depth;
            return depth;
        }
    }
}
