/*
 * Turns an ffmpeg-style argument list into opened native demuxer and muxer contexts, filling the
 * shared VideoConvert object with input files, input streams, output files, output streams and
 * filtergraphs. ffmpeg_parse_options splits argv into a global option group and per-file groups:
 * the options typed before each filename belong to that file. It then applies the global options,
 * opens every input group and then every output group through open_files, and always frees the
 * parse context at the end. Inputs must be opened before outputs, because automatic stream
 * selection, -map, metadata and chapter copying all index converter.input_files and
 * converter.input_streams. Native libav structs are read into managed copies with
 * Marshal.PtrToStructure and written back with StructureToPtr. For that reason the order of reads,
 * native calls and write-backs decides which changes survive.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// 这个文件对应ffmpeg源码中的ffmpeg_opt.c文件,用于处理运行参数
    /// </summary>
    public static partial class FFmpegOption
    {
        /// <summary>
        /// Group definitions used by split_commandline and parse_optgroup. Index 0 is the output
        /// group and has no separator, so any bare filename closes an output group. Index 1 is the
        /// input group and is closed by "-i name". ffmpeg_parse_options relies on these positions
        /// when it opens groups[1] before groups[0]. The flags value is what parse_optgroup checks
        /// each option against, so an option without OPT_INPUT is rejected for an input file.
        /// </summary>
        public static OptionGroupDef[] groups = new[] {
            new OptionGroupDef { name = "output file", sep = null, flags = OPT_OUTPUT },
            new OptionGroupDef { name = "input file",  sep = "i", flags = OPT_INPUT },
        };

        /// <summary>
        /// Definition for the group that collects global options. init_parse_context creates it on
        /// first use and keeps it for later calls. Its flags are 0, so parse_optgroup accepts every
        /// option in this group without a direction check.
        /// </summary>
        private static OptionGroupDef global_group = null;

        /// <summary>
        /// Table of hardware acceleration names used by add_input_streams when a named hwaccel is
        /// requested. The lookup loop walks it until it reaches an entry whose name is null.
        /// </summary>
        public static HWAccel[] hwaccels = null;

        /// <summary>
        /// Option table searched by split_commandline and re-entered by the alias handlers through
        /// CMDUtils.parse_option. An entry either names a field in u.off, which
        /// CMDUtils.write_option fills, or carries a handler in u.func_arg. HAS_ARG makes the
        /// parser take the next argv token as the value; entries without it get "1". Any of
        /// OPT_PERFILE, OPT_SPEC or OPT_OFFSET sends the option to the pending file group instead
        /// of the global group. OPT_INPUT and OPT_OUTPUT decide which file kinds accept it. The
        /// table ends with a null entry.
        /// </summary>
        public static OptionDef[] options = new[]
        {
            new OptionDef{name = "b",                 flags = OPT_VIDEO | HAS_ARG | OPT_PERFILE | OPT_OUTPUT,                                             u = new UStruct1{func_arg = opt_bitrate},              help = "video bitrate (please use -b:v)", argname = "bitrate" },
            new OptionDef{name = "r",                 flags = OPT_VIDEO | OPT_STRING | HAS_ARG | OPT_SPEC | OPT_INPUT | OPT_OUTPUT,                       u = new UStruct1{off = "frame_rates"},                 help = "set frame rate (Hz value, fraction or abbreviation)", argname = "rate" },
            new OptionDef{name = "ab",                flags = OPT_VIDEO | HAS_ARG | OPT_PERFILE | OPT_OUTPUT,                                             u = new UStruct1{func_arg = opt_bitrate},              help = "audio bitrate (please use -b:a)", argname = "bitrate" },
            new OptionDef{name = "ar",                flags = OPT_VIDEO | HAS_ARG | OPT_INT | OPT_SPEC | OPT_INPUT | OPT_OUTPUT,                          u = new UStruct1{off = "audio_sample_rate"},           help = "set audio sampling rate (in Hz)", argname = "rate" },
            new OptionDef{name = "ac",                flags = OPT_VIDEO | HAS_ARG | OPT_INT | OPT_SPEC | OPT_INPUT | OPT_OUTPUT,                          u = new UStruct1{off = "audio_channels"},              help = "set number of audio channels", argname = "channels" },
            new OptionDef{name = "ss",                flags = OPT_INPUT | OPT_OUTPUT | HAS_ARG | OPT_TIME | OPT_OFFSET,                                   u = new UStruct1{off = "start_time"},                  help = "set the start time offset", argname = "time_off" },
            new OptionDef{name = "t",                 flags = OPT_INPUT | OPT_OUTPUT | HAS_ARG | OPT_TIME | OPT_OFFSET,                                   u = new UStruct1{off = "recording_time"}},
            new OptionDef{name = "to",                flags = OPT_OUTPUT | HAS_ARG | OPT_TIME | OPT_OFFSET,                                               u = new UStruct1{off = "stop_time"},                   help = "record or transcode stop time", argname = "time_stop" },
            new OptionDef{name = "vf",                flags = OPT_VIDEO | HAS_ARG | OPT_PERFILE | OPT_OUTPUT,                                             u = new UStruct1{func_arg = opt_video_filters},        help = "set video filters", argname = "filter_graph" },
            new OptionDef{name = "filter",            flags = OPT_STRING | HAS_ARG | OPT_SPEC | OPT_OUTPUT,                                               u = new UStruct1{off = "filters"},                     help = "set stream filtergraph", argname = "filter_graph" },
            new OptionDef{name = "s",                 flags = OPT_VIDEO | OPT_SUBTITLE | OPT_STRING | HAS_ARG | OPT_SPEC | OPT_INPUT | OPT_OUTPUT,        u = new UStruct1{off = "frame_sizes"},                 help = "set frame size (WxH or abbreviation)", argname = "size" },
            new OptionDef{name = "aspect",            flags = OPT_VIDEO | OPT_STRING | HAS_ARG | OPT_SPEC | OPT_OUTPUT,                                   u = new UStruct1{off = "frame_aspect_ratios"},         help = "set aspect ratio (4:3, 16:9 or 1.3333, 1.7777)", argname = "aspect" },
            new OptionDef{name = "filter_complex",    flags = OPT_EXPERT | HAS_ARG,                                                                       u = new UStruct1{func_arg = opt_filter_complex},       help = "create a complex filtergraph", argname = "graph_description" },
            new OptionDef{name = "lavfi",             flags = OPT_EXPERT | HAS_ARG,                                                                       u = new UStruct1{func_arg = opt_filter_complex},       help = "create a complex filtergraph", argname = "graph_description" },
            new OptionDef{name = "vol",               flags = HAS_ARG | OPT_AUDIO | OPT_INT,                                                              u = new UStruct1{off = "audio_volume"},                help = "change audio volume (256=normal)" , argname = "volume" },
            new OptionDef{name = "af",                flags = OPT_AUDIO | HAS_ARG | OPT_PERFILE | OPT_OUTPUT,                                             u = new UStruct1{func_arg = opt_audio_filters},        help = "set audio filters", argname = "filter_graph" },
            new OptionDef{name = "map",               flags = OPT_EXPERT | OPT_PERFILE | OPT_OUTPUT | HAS_ARG,                                            u = new UStruct1{func_arg = opt_map},                  help = "set input stream mapping", argname = "[-]input_file_id[:stream_specifier][,sync_file_id[:stream_specifier]]" },
            new OptionDef{name = "scodec",            flags = OPT_SUBTITLE | HAS_ARG | OPT_PERFILE | OPT_INPUT | OPT_OUTPUT,                              u = new UStruct1{func_arg = opt_subtitle_codec},       help = "force subtitle codec ('copy' to copy stream)", argname = "codec" },
            new OptionDef{name = "codec",             flags = HAS_ARG | OPT_STRING | OPT_SPEC | OPT_INPUT | OPT_OUTPUT,                                   u = new UStruct1{off = "codec_names"},                 help = "codec name", argname = "codec" },
            new OptionDef{name = "f",                 flags = OPT_STRING | HAS_ARG | OPT_OFFSET | OPT_INPUT | OPT_OUTPUT,                                 u = new UStruct1{off = "format"},                      help = "force format", argname = "fmt" },
            new OptionDef{name = "y",                 flags = OPT_BOOL,                                                                                   u = new UStruct1{off = "file_overwrite"},              help = "overwrite output files" },
            new OptionDef{name = "vframes",           flags = OPT_VIDEO | HAS_ARG | OPT_PERFILE | OPT_OUTPUT,                                             u = new UStruct1{func_arg = opt_video_frames},         help = "set the number of video frames to record", argname = "number"},
            new OptionDef{name = "an",                flags = OPT_AUDIO | OPT_BOOL | OPT_OFFSET | OPT_INPUT | OPT_OUTPUT,                                 u = new UStruct1{off = "audio_disable"},               help = "disable audio" },
            new OptionDef{name = "vn",                flags = OPT_VIDEO | OPT_BOOL | OPT_OFFSET | OPT_INPUT | OPT_OUTPUT,                                 u = new UStruct1{off = "video_disable"},               help = "disable video" },
            new OptionDef{name = "sn",                flags = OPT_SUBTITLE | OPT_BOOL | OPT_OFFSET | OPT_INPUT | OPT_OUTPUT,                              u = new UStruct1{off = "subtitle_disable"},            help = "disable subtitle" },
            new OptionDef{name = "vcodec",            flags = OPT_VIDEO | HAS_ARG | OPT_PERFILE | OPT_INPUT | OPT_OUTPUT,                                 u = new UStruct1{func_arg = opt_video_codec},          help = "force video codec ('copy' to copy stream)", argname = "codec" },
            new OptionDef{name = "acodec",            flags = OPT_AUDIO | HAS_ARG | OPT_PERFILE | OPT_INPUT | OPT_OUTPUT,                                 u = new UStruct1{func_arg = opt_audio_codec},          help = "force audio codec ('copy' to copy stream)", argname = "codec" },
            new OptionDef{name = "qscale",            flags = OPT_EXPERT | OPT_PERFILE | OPT_OUTPUT | HAS_ARG,                                            u = new UStruct1{func_arg = opt_qscale},               help = "use fixed quality scale (VBR)", argname = "q" },
            new OptionDef{name = "q",                 flags = OPT_EXPERT | OPT_DOUBLE | HAS_ARG | OPT_SPEC | OPT_OUTPUT,                                  u = new UStruct1{off = "qscale"},                      help = "use fixed quality scale (VBR)", argname = "q" },
            new OptionDef{name = "channel_layout",    flags = OPT_AUDIO | OPT_EXPERT | HAS_ARG | OPT_PERFILE | OPT_INPUT | OPT_OUTPUT,                    u = new UStruct1{func_arg = opt_channel_layout},       help = "set channel layout", argname = "layout" },
            new OptionDef{name = "frames",            flags = OPT_INT64 | HAS_ARG | OPT_SPEC | OPT_OUTPUT,                                                u = new UStruct1{off = "max_frames"},                  help = "set the number of frames to output", argname = "number" },
            new OptionDef{name = "pix_fmt",           flags = OPT_VIDEO | OPT_EXPERT | OPT_STRING | HAS_ARG | OPT_SPEC | OPT_INPUT | OPT_OUTPUT,          u = new UStruct1{off = "frame_pix_fmts"},              help = "set pixel format", argname = "format" },
            new OptionDef{name = "apre",              flags = OPT_AUDIO | OPT_EXPERT | HAS_ARG | OPT_PERFILE | OPT_OUTPUT,                                u = new UStruct1{func_arg = opt_preset},               help = "set the audio options to the indicated preset", argname = "preset" },
            new OptionDef{name = "vpre",              flags = OPT_VIDEO | OPT_EXPERT | HAS_ARG | OPT_PERFILE | OPT_OUTPUT,                                u = new UStruct1{func_arg = opt_preset},               help = "set the audio options to the indicated preset", argname = "preset" },
            new OptionDef{name = "spre",              flags = OPT_SUBTITLE | OPT_EXPERT | HAS_ARG | OPT_PERFILE | OPT_OUTPUT,                             u = new UStruct1{func_arg = opt_preset},               help = "set the audio options to the indicated preset", argname = "preset" },
            new OptionDef{name = "deinterlace",       flags = OPT_VIDEO | OPT_EXPERT | OPT_BOOL,                                                          u = new UStruct1{off = "do_deinterlace"},              help = "this option is deprecated, use the yadif filter instead" },
            new OptionDef{name = "c",                 flags = HAS_ARG | OPT_STRING | OPT_SPEC | OPT_INPUT | OPT_OUTPUT,                                   u = new UStruct1{off = "codec_names"},                 help = "codec name", argname = "codec" },
            new OptionDef{name = "shortest",          flags = OPT_EXPERT | OPT_BOOL | OPT_OFFSET | OPT_OUTPUT,                                            u = new UStruct1{off = "shortest"},                    help = "finish encoding within shortest input"},
            new OptionDef{name = "vtag",              flags = OPT_VIDEO | OPT_EXPERT | HAS_ARG | OPT_PERFILE | OPT_OUTPUT,                                u = new UStruct1{func_arg = opt_old2new },             help = "force video tag/fourcc", argname = "fourcc/tag" },
            new OptionDef{name = "tag",               flags = OPT_EXPERT | OPT_STRING | HAS_ARG | OPT_SPEC | OPT_INPUT | OPT_OUTPUT,                      u = new UStruct1{off = "codec_tags"},                  help = "force video tag/fourcc", argname = "fourcc/tag" },
            null
        };

        /// <summary>
        /// Common shape of open_input_file and OpenOutputFile, so open_files can drive both. The
        /// options come from one parsed file group, the string is that group's filename, and a
        /// negative return stops the whole parse.
        /// </summary>
        public delegate int OpenFileCallback(OptionsContext op, string str,VideoConvert converter);

        /// <summary>
        /// Entry point. It returns a negative code as soon as a stage fails, and a non-negative
        /// value when everything opened. argv[0] is skipped as the program name, because
        /// split_commandline starts at index 1. argc bounds the scan and should equal the list
        /// length.
        /// </summary>
        public static int ffmpeg_parse_options(int argc, List<string> argv,VideoConvert converter)
        {
            OptionParseContext octx = new OptionParseContext();
            int optindex = 0;
            // After the split, every token sits either in octx.global_opts or in a closed file
            // group. A file group is closed when its filename is seen, so options given after the
            // last filename are never used.
            optindex = split_commandline(ref octx, argc, argv, options, groups, groups.Length,converter);
            if (optindex < 0)
            {
                Log.E("Error splitting the argument list: ");
            }
            else
            {
                // Global options have no OptionsContext (null), so only options that write to
                // converter-level state can work at this stage.
                optindex = parse_optgroup(null, octx.global_opts, converter);
                if (optindex < 0)
                {
                    Log.E("Error parsing global options: ");
                }
                else
                {
                    // Inputs go first so that later output processing can refer to input files and
                    // streams by index. Each group gets its own OptionsContext, built inside
                    // open_files.
                    optindex = open_files(octx.groups[1], "input", open_input_file, converter);
                    if (optindex >= 0)
                    {
                        // Output groups are opened in the order their filenames appeared. Each one
                        // may consume complex filtergraph outputs that earlier outputs did not
                        // take.
                        optindex = open_files(octx.groups[0], "output", OpenOutputFile, converter);
                        if (optindex < 0)
                        {
                            Log.E("Error opening output files: ");
                        }
                    }
                }
            }
            // Runs on success and on every failure path. It frees the dictionaries that the groups
            // took over from the converter in finish_group.
            uninit_parse_context(ref octx, converter);
            return optindex;
        }
        /// <summary>
        /// Opens one input with libavformat. A forced format, sample rate, channels, frame rate,
        /// size and pixel format are applied as demuxer options, and forced decoders are set by
        /// media type. It then opens and probes the file, seeks for -ss, creates an InputStream for
        /// each stream via add_input_streams and records an InputFile in the converter. It returns
        /// 0 on success and -1 on any failure. Codec options that no stream's decoder used and that
        /// are not decoding options make it fail.
        /// </summary>
        public static int open_input_file(OptionsContext o, string filename,VideoConvert converter)
        {
            InputFile f;
            AVFormatContext ic;
            AVInputFormat file_iformat;
            
            int err,contextIndex,i;
            long timestamp;
            IntPtr[] opts;
            IntPtr opt = IntPtr.Zero;
            byte[] chRet;
            String video_codec_name = null, audio_codec_name = null, subtitle_codec_name = null;
            IntPtr x = IntPtr.Zero;
            // A -f value must name a known demuxer; an unknown name fails before anything is
            // allocated. Without -f, x stays zero and avformat_open_input probes the format
            // itself.
            if (!string.IsNullOrEmpty(o.format))
            {
                if ((x = AVFormatDll.av_find_input_format(o.format)) == IntPtr.Zero)
                {
                    Log.E(string.Format("Unknown input format: {0}" , o.format));
                    return -1;
                } 
            } 
            // file_iformat is only a managed copy used to inspect the forced demuxer's private
            // option class. The later priv_class checks also test x, so the empty struct built
            // when no format is forced is never searched.
            if (x != IntPtr.Zero)
            {
                file_iformat = (AVInputFormat)Marshal.PtrToStructure(x, typeof(AVInputFormat));
            } 
            else
            {
                file_iformat = new AVInputFormat();
            }
   
            // A filename of "-" means standard input and is renamed to the libavformat pipe
            // protocol.
            if (string.Compare(filename, "-") == 0)
            {
                filename = "pipe:";
            } 
            // Reading from a pipe or /dev/stdin ANDs stdin_interaction with 0, because keyboard
            // input would share the data stream; any other name ANDs it with 1 and leaves it
            // unchanged. Only the first five characters are compared with "pipe:", so "pipe:0"
            // also matches. Once one input clears the flag, later inputs cannot set it again.
            converter.stdin_interaction &= (string.Compare(filename,0,"pipe:",0,5) == 0 || string.Compare(filename, "/dev/stdin") == 0) ? 0 : 1;
            
            /* get default parameters from command line */
            IntPtr icptr = AVFormatDll.avformat_alloc_context();
            // The context is allocated before opening so that forced codec ids, flags and the
            // interrupt callback can be placed in it first.
            if (icptr == IntPtr.Zero)
            {
                Log.E(filename + " error on avformat_alloc_context!");
                return -1;
            }
            // This managed copy is edited below and must be written back before
            // avformat_open_input, or those edits are lost.
            ic = (AVFormatContext)Marshal.PtrToStructure(icptr, typeof(AVFormatContext));
            // Only the last -ar value is used here, and its stream specifier is ignored. For
            // example, -ar 44100 -ar 48000 puts sample_rate=48000 into the demuxer options.
            if (o.nb_audio_sample_rate != 0)
            {
                AVUtil.av_dict_set_int(ref o.g.format_opts, "sample_rate", o.audio_sample_rate[o.nb_audio_sample_rate - 1].u.i, 0);
            } 
            // The channel count is passed only when a format was forced and that demuxer's private
            // class declares a "channels" option, so probed formats never see it.
            if (o.nb_audio_channels != 0)
            {
                /* because we set audio_sample_rate in libavformat, we should set
                 * it here too */
                if (x != IntPtr.Zero && file_iformat.priv_class != IntPtr.Zero && AVUtil.av_opt_find(ref file_iformat.priv_class, "channels", null, 0, (int)AVUtil.OPT_SEARCH_FAKE_OBJ) != IntPtr.Zero)
                {
                    AVUtil.av_dict_set_int(ref o.g.format_opts, "channels", o.audio_channels[o.nb_audio_channels - 1].u.i, 0);
                } 
            } 
            // Frame rate follows the same rule as channels: only a forced demuxer with a
            // "framerate" private option receives the last -r value. Devices that capture frames
            // need this at open time.
            if (o.nb_frame_rates != 0)
            {
                /* set the format-level framerate option;
                 * this is important for video grabbers, e.g. x11 */
                if (x != IntPtr.Zero && file_iformat.priv_class != IntPtr.Zero && AVUtil.av_opt_find(ref file_iformat.priv_class, "framerate", null, 0, (int)AVUtil.OPT_SEARCH_FAKE_OBJ) != IntPtr.Zero)
                {
                    AVUtil.av_dict_set(ref o.g.format_opts, "framerate", o.frame_rates[o.nb_frame_rates - 1].u.str, 0);
                } 
            } 
            // Frame size and pixel format are passed to every demuxer, again from the last value
            // given. avformat_open_input leaves unused entries in the dictionary, and those are
            // checked below.
            if (o.nb_frame_sizes != 0)
            {
                AVUtil.av_dict_set(ref o.g.format_opts, "video_size", o.frame_sizes[o.nb_frame_sizes - 1].u.str, 0);
            } 
            if (o.nb_frame_pix_fmts != 0)
            {
                AVUtil.av_dict_set(ref o.g.format_opts, "pixel_format", o.frame_pix_fmts[o.nb_frame_pix_fmts - 1].u.str, 0);
            }
            
            // These three passes pick the codec name whose specifier is exactly "v", "a" or "s",
            // with the last such entry winning. Entries with other specifiers, such as "v:0" or
            // none at all, are left to choose_decoder, which matches them per stream after
            // opening.
            for (i = 0; i < o.nb_codec_names; i++)
            {
                String spec = o.codec_names[i].specifier;
                if (string.Compare(spec, "v") == 0)
                {
                    video_codec_name = o.codec_names[i].u.str;
                }

            }

            for (i = 0; i < o.nb_codec_names; i++)
            {
                String spec = o.codec_names[i].specifier;
                if (string.Compare(spec, "a") == 0)
                {
                    audio_codec_name = o.codec_names[i].u.str;
                }
            }

            for (i = 0; i < o.nb_codec_names; i++)
            {
                String spec = o.codec_names[i].specifier;
                if (string.Compare(spec, "s") == 0)
                {
                    subtitle_codec_name = o.codec_names[i].u.str;
                }
            }

            IntPtr video_codec = IntPtr.Zero, audio_codec = IntPtr.Zero, subtitle_codec = IntPtr.Zero;
            // find_codec_or_die is called with encoder 0, so it looks for a decoder and fails when
            // the named codec is of another media type. The decoder's id goes into the context so
            // the demuxer reports it. A missing name sets AV_CODEC_ID_NONE so no id is forced.
            if (!string.IsNullOrEmpty(video_codec_name))
            {
                if (find_codec_or_die(video_codec_name, AVMediaType.AVMEDIA_TYPE_VIDEO, 0, out video_codec) == -1)
                {
                    return -1;
                }
                AVCodec codec = (AVCodec)Marshal.PtrToStructure(video_codec, typeof(AVCodec));
                ic.video_codec_id = codec.id;
            } 
            else
            {
                ic.video_codec_id = AVCodecID.AV_CODEC_ID_NONE;

            }
            if (!string.IsNullOrEmpty(audio_codec_name))
            {
                if (find_codec_or_die(audio_codec_name, AVMediaType.AVMEDIA_TYPE_AUDIO, 0, out audio_codec) == -1)
                {
                    return -1;
                }
                AVCodec codec = (AVCodec)Marshal.PtrToStructure(audio_codec, typeof(AVCodec));
                ic.audio_codec_id = codec.id;
            }
            else
            {
                ic.audio_codec_id = AVCodecID.AV_CODEC_ID_NONE;

            }
            if (!string.IsNullOrEmpty(subtitle_codec_name))
            {
                if (find_codec_or_die(subtitle_codec_name, AVMediaType.AVMEDIA_TYPE_SUBTITLE, 0, out subtitle_codec) == -1)
                {
                    return -1;
                }
                AVCodec codec = (AVCodec)Marshal.PtrToStructure(subtitle_codec, typeof(AVCodec));
                ic.subtitle_codec_id = codec.id;
            }
            else
            {
                ic.subtitle_codec_id = AVCodecID.AV_CODEC_ID_NONE;

            }

            // Besides the ids, the decoder pointers themselves are attached to the native context.
            // These calls act on icptr directly, so the write-back at 269 does not affect them.
            if (video_codec != IntPtr.Zero)
            {
                AVFormatDll.av_format_set_video_codec(icptr, video_codec);
            }
            if (audio_codec != IntPtr.Zero)
            {
                AVFormatDll.av_format_set_audio_codec(icptr, audio_codec);
            }
            if (subtitle_codec != IntPtr.Zero)
            {
                AVFormatDll.av_format_set_subtitle_codec(icptr, subtitle_codec);
            }
            
            // The demuxer runs non-blocking, and the converter's interrupt callback lets a pending
            // read be cut short.
            ic.flags |= (int)AVFormat.AVFMT_FLAG_NONBLOCK;

            ic.interrupt_callback = converter.int_cb;
            // The codec ids, flags and interrupt callback exist only in the managed copy until
            // this write-back. It has to happen before the open call.
            Marshal.StructureToPtr(ic, icptr, true);
            chRet = System.Text.Encoding.UTF8.GetBytes(filename);
            // format_opts is passed by reference because libavformat replaces it with a dictionary
            // holding only the entries the demuxer did not consume.
            err = AVFormatDll.avformat_open_input(ref icptr, chRet, x,ref o.g.format_opts);
            if (err < 0)
            {
                Log.E(filename + " " + AVUtil.av_err2str(err));
                // When opening fails and the name is an existing .txt file, the file's text is
                // logged after the error.
                if (File.Exists(filename) && (string.Compare(System.IO.Path.GetExtension(filename), ".txt") == 0))
                {
                    using (var sr = new StreamReader(filename))
                    {
                        Log.E(sr.ReadToEnd());
                    }
                }
                return -1;
            } 
            // The open filled in the streams and other fields natively, so the managed copy is
            // read again before anything uses nb_streams or streams.
            ic = (AVFormatContext)Marshal.PtrToStructure(icptr, typeof(AVFormatContext));
            // Keys that are also present in the codec options are removed first, so codec options
            // set globally are not reported as unknown demuxer options.
            remove_avoptions(ref o.g.format_opts, o.g.codec_opts);
            // This logs the first format option the demuxer did not consume.
            assert_avoptions(o.g.format_opts);

            /* apply forced codec ids */
            for (i = 0; i < ic.nb_streams; i++) 
            {
                IntPtr paVideoCodec;
                // streams is a native array of AVStream pointers, so entry i sits i pointer-widths
                // from its start.
                IntPtr pstream = Marshal.ReadIntPtr(ic.streams,i * IntPtr.Size);
                AVStream st = (AVStream)Marshal.PtrToStructure(pstream, typeof(AVStream));
                // choose_decoder may change the stream's codec context id when -c matched this
                // stream; the managed AVStream is then written back.
                if (choose_decoder(o, ref ic, ref st, out paVideoCodec) == -1)
                    return -1;
                Marshal.StructureToPtr(st, pstream, true);
            }

            /* Set AVCodecContext options for avformat_find_stream_info */
            opts = setup_find_stream_info_opts(ref ic, o.g.codec_opts);
            // The stream count is saved before probing. It sizes the per-stream option
            // dictionaries that are freed at the end, even if probing adds streams later.
            contextIndex = (int)ic.nb_streams;
            // Stream info probing runs with one filtered codec-option dictionary per stream. A
            // failure here is fatal only when the file has no streams at all; otherwise the code
            // goes on with what the demuxer already knows.
            err = CommonClass.Lock_Avformat_Find_Stream_Info(icptr, opts);
            if (err < 0)
            {
                Log.E(string.Format("{0}:could not find codec parameters!", filename));
                // A file with no streams is closed here, since no InputFile will own it.
                if (ic.nb_streams == 0)
                {
                    AVFormatDll.avformat_close_input(ref icptr);
                    return -1;
                }
            } 
            // Probing can change stream parameters and start_time, so the context is read again
            // before the seek math.
            ic = (AVFormatContext)Marshal.PtrToStructure(icptr, typeof(AVFormatContext));
            // The seek target is the requested -ss (0 if unset) plus the container start time, in
            // AV_TIME_BASE units. For example, -ss of 10,000,000 with a start_time of 1,400,000
            // gives a target of 11,400,000.
            timestamp = (o.start_time == long.MinValue) ? 0 : o.start_time;
            /* add the stream start time */
            
            if (ic.start_time != long.MinValue)
            {
                // An unknown container start time (long.MinValue) is not added, so the target
                // stays at the -ss value.
                timestamp += ic.start_time;
            }
            /* if seeking requested, we execute it */
            if (o.start_time != long.MinValue)
            {
                // The stream index -1 means the timestamps are in AV_TIME_BASE units. With a
                // minimum of long.MinValue and a maximum equal to the target, the seek lands at or
                // before the requested point. No seek happens unless -ss was given.
                err = AVFormatDll.avformat_seek_file(ref ic, -1,long.MinValue, timestamp, timestamp, 0);
            } 
            /* update the current parameters so that they match the one of the input stream */
            if (add_input_streams(o, ref ic,converter) == -1)
                return -1;

            // nb_input_files has not been incremented yet, so the printed index is this file's
            // zero-based position.
            AVFormatDll.av_dump_format(ref ic, converter.nb_input_files, filename, 0);

            f = new InputFile();

            if (f == null)
            {
                Log.E("open_input_file failed");
                return -1;
            }

            // The list is created lazily. nb_input_files is kept in step with it by hand.
            if (converter.input_files == null)
                converter.input_files = new List<InputFile>();
            Marshal.StructureToPtr(ic,icptr,true);
            // Order matters: add_input_streams already appended this file's streams to
            // converter.input_streams, so subtracting the count gives the index of its first
            // stream. For example, with 3 existing streams and 2 new ones, nb_input_streams is 5
            // and ist_index is 3.
            converter.input_files.Add(f);
            converter.nb_input_files++;
            f.ctx = icptr;
            f.ist_index = (int)(converter.nb_input_streams - ic.nb_streams);
            f.start_time = o.start_time;
            f.recording_time = o.recording_time;
            f.input_ts_offset = o.input_ts_offset;
            // ts_offset shifts every timestamp so that the seek point becomes zero, unless -copyts
            // keeps the original times. For example, no -itsoffset and a target of 11,400,000 give
            // -11,400,000.
            f.ts_offset = o.input_ts_offset - (converter.copy_ts != 0 ? 0 : timestamp);
            f.nb_streams = (int)ic.nb_streams;
            f.rate_emu = o.rate_emu;
            f.accurate_seek = o.accurate_seek;

            IntPtr codec_opt;

            // Specifiers are stripped so that "b:v" and "b" count as the same option when checking
            // which ones were used.
            codec_opt = strip_specifiers(o.g.codec_opts);

            // Each key that a stream's decoder dictionary still holds counts as used and is
            // deleted from the leftover set.
            for (i = f.ist_index; i < converter.nb_input_streams; i++)
            {
                IntPtr outputstreamptr = converter.input_streams[i].decoder_opts;
                opt = IntPtr.Zero;
                while ((opt = AVUtil.av_dict_get(outputstreamptr, "", opt, (int)AVUtil.AV_DICT_IGNORE_SUFFIX)) != IntPtr.Zero)
                {
                    AVDictionaryEntry t = (AVDictionaryEntry)Marshal.PtrToStructure(opt, typeof(AVDictionaryEntry));
                    AVUtil.av_dict_set(ref codec_opt, t.key, null, 0);
                } 
            }

            opt = IntPtr.Zero;
            // For each remaining key, it is an error only if the key is a codec option, is not
            // also a format option, and lacks the decoding flag. Keys that match nothing are
            // passed over here without a message.
            while ((opt = AVUtil.av_dict_get(codec_opt, "", opt, (int)AVUtil.AV_DICT_IGNORE_SUFFIX)) != IntPtr.Zero)
            {
                AVDictionaryEntry t = (AVDictionaryEntry)Marshal.PtrToStructure(opt, typeof(AVDictionaryEntry));
                /* Codec AVOptions are exported also as libavformat
                 * AVOptions of AVStream.codec. Do not show them twice. */
                IntPtr codec = AVCodecDll.avcodec_get_class();
                IntPtr codec_ptr = AVUtil.av_opt_find(ref codec, t.key, null, 0,
                                       (int)(AVUtil.OPT_SEARCH_CHILDREN | AVUtil.OPT_SEARCH_FAKE_OBJ));
                IntPtr format = AVFormatDll.avformat_get_class();
                IntPtr format_ptr =  AVUtil.av_opt_find(ref format, t.key, null, 0,
                                       (int)(AVUtil.OPT_SEARCH_CHILDREN | AVUtil.OPT_SEARCH_FAKE_OBJ));
                // A key found in both classes is skipped, because codec options also appear as
                // libavformat options and would otherwise be judged twice.
                if (codec_ptr != IntPtr.Zero && format_ptr == IntPtr.Zero)
                {
                    AVOption o2 = (AVOption)Marshal.PtrToStructure(codec_ptr, typeof(AVOption));
                    if ((o2.flags & AVUtil.OPT_DECODING_PARAM) == 0)
                    {
                        Console.Write("Codec AVOption {0} ({1}) specified for input file #{2} ({3}) is not a decoding option.\n", t.key, o2.help != IntPtr.Zero ? Marshal.PtrToStringAnsi(o2.help) : "", converter.nb_input_files - 1, filename);
                        return -1;
                    }
                } 
            }
            // The stripped copy was built by strip_specifiers and is owned here.
            AVUtil.av_dict_free(ref codec_opt);

            /* dump the file content */
            for (i = 0;i < o.nb_dump_attachment; ++i)
            {
                // Each dump_attachment entry is tried against every stream of this file, so one
                // specifier can write out several streams' extradata.
                for (int j=0; j < (int)ic.nb_streams; ++j)
                {
                    IntPtr ist = Marshal.ReadIntPtr(ic.streams,j * IntPtr.Size);
                    // Only a result of exactly 1 counts as a match; 0 or an error skips the
                    // stream.
                    if (CMDUtils.check_stream_specifier(ref ic, ist, o.dump_attachment[i].specifier) == 1)
                        if (dump_attachment(ist, o.dump_attachment[i].u.str,converter) == -1) return -1;
                } 
            }
            // These are the dictionaries built by setup_find_stream_info_opts, one for each stream
            // counted before probing.
            for (i = 0; i < contextIndex; i++)
            {
                AVUtil.av_dict_free(ref opts[i]);
            }

            opts = null;
            return 0;
        }
        /// <summary>
        /// Deletes from dictionary a every key present in dictionary b; setting a key to null
        /// removes it. Keys are matched case-sensitively. Only a is changed.
        /// </summary>
        public static void remove_avoptions(ref IntPtr a, IntPtr b)
        {
            IntPtr t = IntPtr.Zero;
            while ((t = AVUtil.av_dict_get(b, "", t, (int)AVUtil.AV_DICT_IGNORE_SUFFIX)) != IntPtr.Zero)
            {
                AVDictionaryEntry te = (AVDictionaryEntry)Marshal.PtrToStructure(t, typeof(AVDictionaryEntry));
                // The empty key together with AV_DICT_IGNORE_SUFFIX makes av_dict_get walk every
                // entry of b in turn.
                AVUtil.av_dict_set(ref a, te.key, null, AVUtil.AV_DICT_MATCH_CASE);
            }
        }
        /// <summary>
        /// Returns 0 for an empty or null dictionary. Otherwise it logs the first remaining key as
        /// not found and returns -1. It does not change the dictionary.
        /// </summary>
        public static int assert_avoptions(IntPtr m)
        {
            IntPtr t;
            if ((t = AVUtil.av_dict_get(m, "", IntPtr.Zero, (int)AVUtil.AV_DICT_IGNORE_SUFFIX)) != IntPtr.Zero)
            {
                AVDictionaryEntry te = (AVDictionaryEntry)Marshal.PtrToStructure(t, typeof(AVDictionaryEntry));
                Log.E(string.Format("Option {0} not found.", te.key));
                return -1;
            } 
            return 0;
        }
        /// <summary>
        /// Writes a stream's codec extradata to a file. The file is named by the argument or, when
        /// that is empty, by the stream's "filename" metadata tag. It returns 0 without writing
        /// when there is no extradata, and -1 when there is no name, the file may not be
        /// overwritten, or it cannot be opened.
        /// </summary>
        static int dump_attachment(IntPtr pst,String filename,VideoConvert converter)
        {
            IntPtr tmpptr = IntPtr.Zero;
            IntPtr metaptr;
            AVStream st = (AVStream)Marshal.PtrToStructure(pst, typeof(AVStream));
            AVCodecContext avcodec = (AVCodecContext)Marshal.PtrToStructure(st.codec, typeof(AVCodecContext));
            // A stream with empty extradata has nothing to dump, so this case counts as success.
            if (avcodec.extradata_size == 0)
            {
                Console.Write("No extradata to dump in stream #{0}:{1}.\n", converter.nb_input_files - 1, st.index);
                return 0;
            }
            // The metadata tag is only used when no explicit name was given.
            if (string.IsNullOrEmpty(filename))
            {
                if ((metaptr = AVUtil.av_dict_get(st.metadata, "filename", IntPtr.Zero, 0)) != IntPtr.Zero)
                {
                    AVDictionaryEntry metadata = (AVDictionaryEntry)Marshal.PtrToStructure(metaptr, typeof(AVDictionaryEntry));
                    filename = metadata.value;
                } 
            } 
            if (string.IsNullOrEmpty(filename))
            {
                Console.Write("No filename specified and no 'filename' tag in stream #{0}:{1}.\n", converter.nb_input_files - 1, st.index);
                return -1;
            } 
            // The -y/-n rules of assert_file_overwrite apply to dumped attachments as well.
            if (assert_file_overwrite(filename,converter) == -1)
                return -1;
            byte[] ffilename = System.Text.Encoding.UTF8.GetBytes(filename);
            // The file is opened through libavformat I/O with the converter's interrupt callback,
            // so a long write can be interrupted.
            if (AVFormatDll.avio_open2(ref tmpptr, ffilename, (int)AVFormat.AVIO_FLAG_WRITE,ref converter.int_cb, IntPtr.Zero) < 0)
            {
                Console.Write("Could not open file {0} for writing.\n",filename);
                return -1;
            }
            // The whole extradata is written in one call, then flushed and closed before
            // returning.
            AVFormatDll.avio_write(tmpptr, avcodec.extradata, avcodec.extradata_size);
            AVFormatDll.avio_flush(tmpptr);
            AVFormatDll.avio_close(tmpptr);
            return 0;
        }
        /// <summary>
        /// Frees every closed group's codec, format, resample and swr dictionaries and its sws
        /// context, then drops the group lists. finish_group moved these objects out of the
        /// converter, so they are freed once here and not through the converter.
        /// </summary>
        public static void uninit_parse_context(ref OptionParseContext octx,VideoConvert converter)
        {
            for (var i = 0; i < octx.nb_groups; ++i)
            {
                var l = octx.groups[i];

                for (var j = 0; j < l.nb_groups; ++j)
                {
                    // OptionGroup is a reference type, so freeing through g resets the fields of
                    // the stored group.
                    OptionGroup g = l.groups[j];
                    g.opts = null;
                    AVUtil.av_dict_free(ref g.codec_opts);
                    AVUtil.av_dict_free(ref g.format_opts);
                    AVUtil.av_dict_free(ref g.resample_opts);

                    SwsCale.sws_freeContext(g.sws_opts);
                    AVUtil.av_dict_free(ref g.swr_opts); 
                } 
                l.groups = null;
            } 
            // Dropping the lists leaves the parse context empty, so a later call must go through
            // init_parse_context again.
            octx.groups = null;
            octx.cur_group.opts = null;
            octx.global_opts.opts = null;
            // This releases the converter's current global dictionaries created by init_opts after
            // the last finish_group.
            CMDUtils.uninit_opts(converter);
        }
#region Option功能函数
        /// <summary>
        /// Stores a bitrate in the file's codec options. "-b" becomes "b:v" and "-ab" becomes
        /// "b:a", so both land on the right stream type; any other name is stored unchanged. For
        /// example, "-ab 128k" sets b:a=128k.
        /// </summary>
        public static int opt_bitrate(OptionsContext optctx , string opt, string arg, BaseClass obj)
        {
            if (string.Compare(opt, "ab") == 0)
            {
                AVUtil.av_dict_set(ref optctx.g.codec_opts, "b:a", arg, 0);
                return 0;
            }
            if (string.Compare(opt,  "b") == 0)
            {
                AVUtil.av_dict_set(ref optctx.g.codec_opts, "b:v", arg, 0);
                return 0;
            } 
            AVUtil.av_dict_set(ref optctx.g.codec_opts, opt, arg, 0);
            return 0;
        }
        /// <summary>
        /// Alias: "-vframes N" is re-parsed as "frames:v N", which the table stores as the 64-bit
        /// max_frames value for video streams only.
        /// </summary>
        static int opt_video_frames(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            return CMDUtils.parse_option(optctx, "frames:v", arg, options, obj);
        }
        /// <summary>
        /// Alias: "-vf graph" is re-parsed as "filter:v", so it ends up in the per-stream filters
        /// list that new_video_stream reads.
        /// </summary>
        public static int opt_video_filters(OptionsContext optctx, String opt, String arg, BaseClass obj)
        {
            return CMDUtils.parse_option(optctx, "filter:v", arg, options, obj);
        }
        /// <summary>
        /// Alias: "-af graph" becomes "filter:a", read by new_audio_stream.
        /// </summary>
        public static int opt_audio_filters(OptionsContext optctx, String opt, String arg, BaseClass obj)
        {
            return CMDUtils.parse_option(optctx, "filter:a", arg, options, obj);
        }
        /// <summary>
        /// Aliases for forced codecs: the subtitle, video and audio forms are re-parsed as codec:s,
        /// codec:v and codec:a, so they share the codec_names list with "-c".
        /// </summary>
        static int opt_subtitle_codec(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            return CMDUtils.parse_option(optctx, "codec:s", arg, options, obj);
        }
        static int opt_video_codec(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            return CMDUtils.parse_option(optctx, "codec:v", arg, options, obj);
        }
        static int opt_audio_codec(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            return CMDUtils.parse_option(optctx, "codec:a", arg, options, obj);
        }
        /// <summary>
        /// "-qscale" alone maps to "q:v". A specifier form keeps its suffix: "qscale:a" drops the
        /// six letters "qscale" and becomes "q:a".
        /// </summary>
        static int opt_qscale(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            if (string.Compare(opt, "qscale") == 0)
                return CMDUtils.parse_option(optctx, "q:v", arg, options, obj);
            String str = "q" + opt.Substring(6);
            int ret = CMDUtils.parse_option(optctx, str, arg, options, obj);
            return ret;
        }
        /// <summary>
        /// Turns a channel layout name into its numeric mask, stores it as a generic option under
        /// the same name, and also sets the matching channel count as "ac". An unknown name returns
        /// AVERROR_EINVAL.
        /// </summary>
        static int opt_channel_layout(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            ulong cl;
            String str, ac_str;
            int ret;
            int nb_channels;
           
            // A return of 0 means the name was not recognised. For example, "stereo" gives mask 3.
            cl = AVUtil.av_get_channel_layout(arg);
            if (cl == 0)
            {
                Log.E(string.Format("Unknown channel layout: {0}" ,arg));
                return (int)AVFormat.AVERROR_EINVAL;
            } 
            // The mask is stored as decimal text so that opt_default can parse it as an AVOption
            // value.
            str = cl.ToString(CultureInfo.InvariantCulture);
            // Goes through opt_default_new, so the value lands in this file's codec or format
            // options, not the converter's global ones.
            ret = opt_default_new(optctx, opt, str,obj);
            if (ret < 0) return ret;
            // The channel count comes from the mask; "stereo" (mask 3) gives 2.
            nb_channels = AVUtil.av_get_channel_layout_nb_channels(cl);
            ac_str = nb_channels.ToString(CultureInfo.InvariantCulture);
            // Any stream specifier on the option is carried over. For example, "channel_layout:a"
            // produces "ac:a 2", so the count applies to the same streams as the layout.
            var f = opt.IndexOf(':');
            var tcl = f < 0 ? null : opt.Substring(f);
            str = "ac";
            if (tcl != null) str += tcl;

            ret = CMDUtils.parse_option(optctx, str , ac_str, options, obj);


            return ret;
        }
        static int opt_preset(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            return 0;
        }
        /// <summary>
        /// Renames a legacy option by moving its type letter into a specifier: "vtag" becomes
        /// "tag:v". In general the name minus its first character, a colon, then that first
        /// character.
        /// </summary>
        static int opt_old2new(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            String s = string.Format("{0}:{1}",opt.Substring(1) , opt[0]);
            int ret = CMDUtils.parse_option(optctx, s, arg, options, obj);
            return ret;
        }
        static Object get_preset_file(string filename, int filename_size, string preset_name, int is_path, string codec_name)
        {
            return null;
        }

        /// <summary>
        /// Runs opt_default so its result goes to this file's group and not to the converter. The
        /// converter's dictionaries are swapped for empty ones, the option is routed, the results
        /// are copied into o.g, the temporary dictionaries are freed, and the originals are
        /// restored. The return value is opt_default's.
        /// </summary>
        static int opt_default_new(OptionsContext o, string opt, String arg,BaseClass obj) 
        {
            int ret = 0;
            VideoConvert converter = obj as VideoConvert;
            if (obj == null)
            {
                Log.E("obj is not VideoConvert");
                return -1;
            }
            // The originals are held in locals and set back after routing, so options collected
            // for the file still being parsed are not touched.
            IntPtr codec_opts = converter.codec_opts;
            IntPtr format_opts = converter.format_opts;
            converter.codec_opts = IntPtr.Zero;
            converter.format_opts = IntPtr.Zero;

            // opt_default writes into converter.codec_opts and converter.format_opts, which are
            // empty at this point, so they afterwards hold only this option.
            ret = opt_default(null, opt, arg,obj);

            // The copies go into the group dictionaries that the file's open callback reads.
            AVUtil.av_dict_copy(out o.g.codec_opts, converter.codec_opts, 0);
            AVUtil.av_dict_copy(out o.g.format_opts, converter.format_opts, 0);
            AVUtil.av_dict_free(ref converter.codec_opts);
            AVUtil.av_dict_free(ref converter.format_opts);
            // The restore has to come after the frees, because the freed pointers are the
            // temporary ones.
            converter.codec_opts = codec_opts;
            converter.format_opts = format_opts;

            return ret;
        }
        /// <summary>
        /// Parses -map "[-]file[:spec][,syncfile[:spec]]" or "[label]". A positive map adds one
        /// StreamMap per matching input stream. A negative map disables existing maps that match. A
        /// "[label]" map records a filtergraph output name. It fails when nothing matched or when
        /// an index is out of range. For example, "0:a" on a file with streams [video, audio] adds
        /// one map for file 0, stream 1, synced to itself.
        /// </summary>
        public static int opt_map(OptionsContext optctx, string opt,string arg,BaseClass obj)
        {
            StreamMap m = null;
            int i, negative = 0, file_idx;
            int sync_file_idx = -1,sync_stream_idx = 0;
            String str;
            VideoConvert converter = obj as VideoConvert;
            if (converter == null)
            {
                Log.E("obj is not VideoConvert");
                return -1;
            }
            // A leading '-' turns the map into an exclusion, and the rest is parsed as usual.
            if(arg[0] == '-')
            {
                negative = 1;
                arg = arg.Substring(1);
            }
            string smPtr = arg;
            int sep = -1;
            // The text after the comma names the stream used for sync. Everything before the comma
            // is still parsed as the main map below.
            if((sep = smPtr.IndexOf(',')) >=0 ){
                str = smPtr.Substring(sep + 1);
                // The code treats a non-negative sep as the offset of the text after the number
                // and keeps that remainder as the sync stream specifier.
                sync_file_idx = (int)CommonClass.ConvertToLong(str , out sep , 0);
                if(sep >= 0){
                    str = str.Substring(sep);    
                }
                // The sync file must be an input that is already open, which is one reason inputs
                // are opened before outputs.
                if(sync_file_idx >= converter.nb_input_files || sync_file_idx < 0){
                    Log.E(string.Format("Invalid sync file index: {0}.", sync_file_idx));
                    return -1;
                } 
                // This drops the separator character that follows the sync file index.
                if(str[0] !=  0){
                    str = str.Substring(1); 
                }

                if (converter.input_files[sync_file_idx].ctx == IntPtr.Zero)
                    return -1;
                // The sync file's native context is read to list its streams for matching.
                AVFormatContext asf = (AVFormatContext)Marshal.PtrToStructure(converter.input_files[sync_file_idx].ctx, typeof(AVFormatContext));
                if (converter.input_files[sync_file_idx].nb_streams > 0 && asf.nb_streams >= converter.input_files[sync_file_idx].nb_streams)
                {
                    IntPtr[] ss = new IntPtr[converter.input_files[sync_file_idx].nb_streams];
                    Marshal.Copy(asf.streams, ss, 0, converter.input_files[sync_file_idx].nb_streams);
                    for (i = 0; i < converter.input_files[sync_file_idx].nb_streams; ++i)
                    {
                        // The first stream that matches becomes the sync stream; later matches are
                        // ignored.
                        if (CMDUtils.check_stream_specifier(ref asf, ss[i], str) == 1)
                        {
                            sync_stream_idx = i;
                            break;
                        } 
                    }
                    // The loop ran to the end without a break, so no stream matched the sync
                    // specifier.
                    if (i == converter.input_files[sync_file_idx].nb_streams)
                    {
                        Log.E(string.Format("Sync stream specification in map {0} does not match any streams." , arg));
                        return -1;
                    }
                }              
            }

            // A label map refers to a filtergraph output. OpenOutputFile later looks up the output
            // with this name and binds it to the output file.
            if (smPtr[0] == '[')
            {
                String ep = smPtr.Substring(1);
                if (optctx.stream_maps == null)
                    optctx.stream_maps = new List<StreamMap>();
                m = new StreamMap();
                optctx.stream_maps.Add(m);
                optctx.nb_stream_maps++;
                // av_get_token reads the label up to the closing ']' and returns a newly allocated
                // native string; a null result is treated as a malformed label.
                IntPtr e = Marshal.StringToHGlobalAnsi(ep);
                m.linklabel = AVUtil.av_get_token(ref e, "]");
                if (m.linklabel == IntPtr.Zero)
                {
                    Log.E(string.Format("Invalid output link label: {0}].",smPtr));
                    return -1;
                }
            } 
            else
            {
                // The input file index is parsed, and any remainder becomes the stream specifier;
                // no remainder means every stream of the file.
                file_idx = (int)CommonClass.ConvertToLong(smPtr, out sep , 0);
                if(sep >= 0){
                    str = smPtr.Substring(sep);
                }
                else
                {
                    str = null;
                }
                // File indexes count opened inputs from 0, so -map can only refer to inputs that
                // appear before this output.
                if (file_idx >= converter.nb_input_files  || file_idx < 0)
                {
                    Log.E(string.Format("Invalid input file index: {0}.",file_idx));
                    return -1;
                }
                // Exclusion scans the maps already collected for this output and marks those that
                // point into the same file and whose stream matches the specifier. Later maps are
                // not affected. After the loop m holds the last existing map, so the "matches no
                // streams" error below comes only when there were no maps yet.
                if (negative != 0)
                {
                    /* disable some already defined maps */
                    for (i = 0; i < optctx.nb_stream_maps; ++i)
                    {
                        m = optctx.stream_maps[i];
                        if (converter.input_files[m.file_index].ctx == IntPtr.Zero)
                            return -1;
                        AVFormatContext ic = (AVFormatContext)Marshal.PtrToStructure(converter.input_files[m.file_index].ctx, typeof(AVFormatContext));
                        IntPtr[] pstream = new IntPtr[ic.nb_streams];
                        // The check runs only when the map's stream index exists in the native
                        // stream array.
                        if (ic.nb_streams > 0 && ic.nb_streams > m.stream_index)
                        {
                            Marshal.Copy(ic.streams, pstream, 0, (int)ic.nb_streams);
                            // A leading ':' is removed from the specifier, so "1:a" and "1a"
                            // behave the same; an empty specifier matches every stream.
                            if (file_idx == m.file_index && CMDUtils.check_stream_specifier(ref ic, pstream[m.stream_index], string.IsNullOrEmpty(str) ? "" : (str[0] == ':' ? str.Substring(1) : str)) > 0)
                                m.disabled = 1;
                        } 
                    } 
                } 
                else 
                {
                    // Inclusion needs the file's native context to test each stream against the
                    // specifier.
                    if (converter.input_files[file_idx].ctx == IntPtr.Zero)
                        return -1;
                    AVFormatContext ic = (AVFormatContext)Marshal.PtrToStructure(converter.input_files[file_idx].ctx, typeof(AVFormatContext));
                    IntPtr[] pstream = new IntPtr[converter.input_files[file_idx].nb_streams]; 
                    // Streams are read only when the native array holds at least as many streams
                    // as the InputFile recorded when it was opened.
                    if (ic.nb_streams > 0 && ic.nb_streams >= converter.input_files[file_idx].nb_streams)
                    {
                        Marshal.Copy(ic.streams, pstream, 0, converter.input_files[file_idx].nb_streams);
                        /* get all the matching streams from file_idx */
                        for (i = 0; i < converter.input_files[file_idx].nb_streams; i++)
                        {
                            // Each matching stream gets its own StreamMap, kept in the order of
                            // the input streams.
                            if (CMDUtils.check_stream_specifier(ref ic, pstream[i], string.IsNullOrEmpty(str) ? "" : (str[0] == ':' ? str.Substring(1) : str)) > 0)
                            {
                                /* allocate a new stream_map */
                                if (optctx.stream_maps == null)
                                    optctx.stream_maps = new List<StreamMap>();
                                m = new StreamMap();
                                optctx.stream_maps.Add(m);
                                optctx.nb_stream_maps++;
                                m.file_index = file_idx;
                                m.stream_index = i;

                                // Without a ",sync" part, each mapped stream syncs to itself.
                                if (sync_file_idx >= 0)
                                {
                                    m.sync_file_index = sync_file_idx;
                                    m.sync_stream_index = sync_stream_idx;
                                } 
                                else
                                {
                                    m.sync_file_index = file_idx;
                                    m.sync_stream_index = i;
                                }
                            } 
                        } 
                    }
                }
            }
            // m stays null only when no StreamMap was created or visited, which is reported as a
            // map that matched nothing.
            if (m == null)
            {
                Log.E(string.Format("Stream map '{0}' matches no streams.",arg));
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Records a -filter_complex or -lavfi graph description as a new FilterGraph in the
        /// converter. The graph is only built later, when configure_complex_filters runs at the
        /// start of OpenOutputFile.
        /// </summary>
        public static int opt_filter_complex(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            VideoConvert converter = obj as VideoConvert;
            if (converter == null)
            {
                Log.E("obj is not VideoConvert");
            }
            FilterGraph fg = new FilterGraph();
            if (fg == null)
            {
                return (int)AVFormat.AVERROR_ENOMEM;
            } 
            if (converter.filtergraphs == null)
            {
                converter.filtergraphs = new List<FilterGraph>();
            }
            // The list and its count grow together, and the graph's index is its position in the
            // list.
            converter.filtergraphs.Add(fg);
            converter.nb_filtergraphs++;

            fg.index = converter.nb_filtergraphs - 1;
            fg.graph_desc = arg;
            if (fg.graph_desc == null)
            {
                return (int)AVFormat.AVERROR_ENOMEM;
            }
            return 0;
        }
        /// <summary>
        /// Returns a new dictionary with each key cut at its first ':', so "b:v"=1M is stored as
        /// "b". The caller owns the result and must free it. When two keys strip to the same name,
        /// the one seen later replaces the earlier, since av_dict_set overwrites.
        /// </summary>
        public static IntPtr strip_specifiers(IntPtr dict)
        {
            AVDictionaryEntry t;
            IntPtr m = IntPtr.Zero;
            IntPtr toptr = IntPtr.Zero;
            while ((m = AVUtil.av_dict_get(dict, "", m, (int)AVUtil.AV_DICT_IGNORE_SUFFIX)) != IntPtr.Zero)
            {
                t = (AVDictionaryEntry)Marshal.PtrToStructure(m, typeof(AVDictionaryEntry));
                int k = t.key.IndexOf(':');
                StringBuilder tmpKeyStr = new StringBuilder(t.key);
                // The NUL goes where the ':' was; the native side reads the key only up to that
                // NUL, so the specifier part is ignored.
                if (k >= 0) tmpKeyStr[k] = '\0';
                AVUtil.av_dict_set(ref toptr, tmpKeyStr.ToString(), t.value, 0);
            } 
            return toptr;
        }
        /// <summary>
        /// When the decoder context has no channel layout, the default layout for its channel count
        /// is stored, but only if the count does not exceed guess_layout_max. It returns 0 when no
        /// layout could be set and 1 when one existed or was guessed. For example, 2 channels with
        /// no limit gives the stereo layout.
        /// </summary>
        public static int guess_input_channel_layout(InputStream ist)
        {
            AVCodecContext dec = (AVCodecContext)Marshal.PtrToStructure(ist.dec_ctx, typeof(AVCodecContext));
            if (dec.channel_layout == 0)
            {
                IntPtr buf = Marshal.AllocHGlobal(256);
                // The limit is the per-stream guess_layout_max option; add_input_streams sets it
                // to int.MaxValue unless the user lowered it.
                if (dec.channels > ist.guess_layout_max)
                    return 0;
                // av_get_default_channel_layout returns 0 for counts it has no default for; that
                // is checked after the write-back.
                dec.channel_layout = (ulong)AVUtil.av_get_default_channel_layout(dec.channels);
                Marshal.StructureToPtr(dec, ist.dec_ctx, true);
                if (dec.channel_layout == 0)
                    return 0;
                AVUtil.av_get_channel_layout_string(buf, 256, dec.channels, (ulong)dec.channel_layout);
            }
            return 1;
        }

        /// <summary>
        /// Creates one InputStream for each stream of a freshly opened input and appends them to
        /// the converter. It applies per-stream options (ts_scale, codec tag, decoder, discard,
        /// reinit_filters) and does type-specific setup. Every per-stream option is resolved with
        /// the same rule: for each value, check_stream_specifier returns &gt;0 for a match, 0 for
        /// none, and &lt;0 for an error, which aborts; the last matching value wins. Streams start
        /// fully discarded. A stream of an unhandled media type makes the call return -1.
        /// </summary>
        public static int add_input_streams(OptionsContext o, ref AVFormatContext ic, VideoConvert converter)
        {
            int i, ret;
            // The native pointer array is copied once; each element is read as an AVStream below.
            IntPtr[] pptr = new IntPtr[ic.nb_streams];
            if (ic.nb_streams > 0)
            {
                Marshal.Copy(ic.streams, pptr, 0, (int)ic.nb_streams);
            }
            for (i = 0; i < ic.nb_streams; i++)
            {
                AVStream st = (AVStream)Marshal.PtrToStructure(pptr[i], typeof(AVStream));
                // The InputStream holds a managed copy of AVStream in ist.st, and the specifier
                // checks below work on that copy.
                InputStream ist = new InputStream();
                String codec_tag = null;
                String next = null;
                String hwaccel = null;
                String hwaccel_device = null;
                String @ref = null;
                IntPtr opts_ptr;
                int k;
                // The AVOption describing "skip_frame" on the codec context is later used to parse
                // the user's -discard value with the same rules.
                opts_ptr = AVUtil.av_opt_find(st.codec, "skip_frame", null, 0, 0);
                AVCodecContext dec = (AVCodecContext)Marshal.PtrToStructure(st.codec, typeof(AVCodecContext));
                if (ist == null)
                {
                    Log.E("add_input_streams failed");
                    return -1;
                } 
                if (converter.input_streams == null)
                {
                    converter.input_streams = new List<InputStream>();
                }
                // The stream is registered before its options are parsed, so a failure partway
                // leaves it in the list.
                converter.input_streams.Add(ist);
                converter.nb_input_streams++;

                ist.st = st;
                // nb_input_files still holds this file's zero-based index, because open_input_file
                // increments it only after this call.
                ist.file_index = converter.nb_input_files;
                // Every input stream starts as unused. new_output_stream clears the discard state
                // when an output stream takes it as its source.
                ist.discard = 1;
                ist.st.discard = AVDiscard.AVDISCARD_ALL;
                // 1.0 means timestamps are not rescaled unless -itsscale matched this stream.
                ist.ts_scale = 1.0;
                String tsScaleStr;
                for (k = 0; k < o.nb_ts_scale; ++k)
                {
                    tsScaleStr = o.ts_scale[k].specifier;
                    if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, tsScaleStr)) > 0)
                        ist.ts_scale = o.ts_scale[k].u.dbl;
                    else if (ret < 0)
                    {
                        Log.E("ts_scale failed");
                        return -1;
                    }
                }

                for (k = 0; k < o.nb_codec_tags; ++k)
                {
                    String codec_tagStr = o.codec_tags[k].specifier;
                    if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, codec_tagStr)) > 0)
                        codec_tag = o.codec_tags[k].u.str;
                    else if (ret < 0)
                    {
                        Log.E("codec_tags failed");
                        return -1;
                    }
                }

                int tcl;
                uint codec_tagl;
                // A codec tag is converted to a number and written into the stream's native codec
                // context at once.
                if(codec_tag != null){
                    codec_tagl=(uint)CommonClass.ConvertToLong(codec_tag , out tcl , 0);
                    dec.codec_tag = codec_tagl;
                    Marshal.StructureToPtr(dec,st.codec,true);
                }

                // This chooses the decoder: either one forced by -c for this stream or the default
                // for its codec id.
                if (choose_decoder(o, ref ic, ref ist.st, out ist.dec) == -1)
                {
                    return -1;
                }
                // Per-file codec options filtered for this stream and decoder. open_input_file
                // later checks these to find codec options that no stream used.
                ist.decoder_opts = CMDUtils.filter_codec_opts(o.g.codec_opts, dec.codec_id, ref ic, ref ist.st, ist.dec);
                // -1 leaves the filter reinit behaviour unset unless -reinit_filter matched.
                ist.reinit_filters = -1;
                for (k = 0; k < o.nb_reinit_filters; k++)
                {
                    String reinit_filtersStr = o.reinit_filters[k].specifier;
                    if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, reinit_filtersStr)) > 0)
                        ist.reinit_filters = o.reinit_filters[k].u.i;
                    else if (ret < 0)
                    {
                        Log.E("reinit_filters failed");
                        return -1;
                    }
                }
                // The last matching -discard value is kept as text and parsed below with the
                // skip_frame option's rules.
                for (k = 0; k < o.nb_discard; k++)
                {
                    String discardStr = o.discard[k].specifier;
                    if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, discardStr)) > 0)
                        next = o.discard[k].u.str;
                    else if (ret < 0)
                    {
                        Log.E("discard failed");
                        return -1;
                    }
                }
                // Without -discard the stream keeps AVDISCARD_NONE for when it is mapped.
                ist.user_set_discard = (int)AVDiscard.AVDISCARD_NONE;
                if (next != null)
                {
                    // av_opt_eval_int interprets the text as the skip_frame option would, so named
                    // levels are accepted.
                    if (AVUtil.av_opt_eval_int(st.codec, opts_ptr, next, ref ist.user_set_discard) < 0)
                    {
                        Log.E("Error parsing discard {0}.", next);
                        return -1;
                    }
                } 
                // long.MinValue marks that no rescale delta has been computed yet.
                ist.filter_in_rescale_delta_last = long.MinValue;
                // The decoder context is allocated for the chosen decoder, which may be none, and
                // then filled from the stream's own codec context.
                ist.dec_ctx = AVCodecDll.avcodec_alloc_context3(ist.dec);
                if (ist.dec_ctx == IntPtr.Zero)
                {
                    Log.E("Error allocating the decoder context.");
                    return -1;
                } 
                ret = AVCodecDll.avcodec_copy_context(ist.dec_ctx, st.codec);
                if (ret < 0)
                {
                    Log.E("Error initializing the decoder context.");
                    return -1;
                }
                // Snapshot of the copied decoder context, used for the resample_* starting values
                // below.
                AVCodecContext ist_dec_ctx = (AVCodecContext)Marshal.PtrToStructure(ist.dec_ctx, typeof(AVCodecContext));
                switch (dec.codec_type)
                {
                    case AVMediaType.AVMEDIA_TYPE_UNKNOWN: 
                        break;
                    case AVMediaType.AVMEDIA_TYPE_ATTACHMENT:
                        break;
                    case AVMediaType.AVMEDIA_TYPE_VIDEO:
                        // When no decoder was found earlier, the lookup by codec id is tried once
                        // more.
                        if (ist.dec == IntPtr.Zero)
                        {
                            ist.dec = AVCodecDll.avcodec_find_decoder(dec.codec_id);
                        }
                        // A lowres setting on the stream's codec context also sets
                        // CODEC_FLAG_EMU_EDGE, written back to the native context.
                        if (AVCodecDll.av_codec_get_lowres(ref dec) != 0)
                        {
                            dec.flags |= AVUtil.CODEC_FLAG_EMU_EDGE;
                            Marshal.StructureToPtr(dec, st.codec, true);
                        }
                        // The starting size and pixel format are saved so later frames can be
                        // compared against them.
                        ist.resample_height = ist_dec_ctx.height;
                        ist.resample_width = ist_dec_ctx.width;
                        ist.resample_pix_fmt = (int)ist_dec_ctx.pix_fmt;
                        for (k = 0; k < o.nb_frame_rates; ++k)
                        {
                            String sframe_rates = o.frame_rates[k].specifier;
                            if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, sframe_rates)) > 0)
                                @ref = o.frame_rates[k].u.str;
                            else if (ret < 0)
                            {
                                Log.E("frame_rates failed");
                                return -1;
                            }
                        }

                        // A frame rate matched for this stream is parsed into ist.framerate; bad
                        // text fails the whole file.
                        if (@ref != null && AVUtil.av_parse_video_rate(ref ist.framerate, @ref) < 0)
                        {
                            Log.E(string.Format("Error parsing framerate {0}." , @ref));
                            return -1;
                        }
                        // -1 means field order is left to the decoder unless -top matched.
                        ist.top_field_first = -1;
                        for (k = 0; k < o.nb_top_field_first; ++k)
                        {
                            String sctopfield = o.top_field_first[k].specifier;
                            if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, sctopfield)) > 0)
                                ist.top_field_first = o.top_field_first[k].u.i;
                            else if (ret < 0)
                            {
                                Log.E("top_field_first failed");
                                return -1;
                            }
                        }

                        for (k = 0; k < o.nb_hwaccels; ++k)
                        {
                            String sacc = o.hwaccels[k].specifier;
                            if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, sacc)) > 0)
                                hwaccel = o.hwaccels[k].u.str;
                            else if (ret < 0)
                            {
                                Log.E("hwaccels failed");
                                return -1;
                            }
                        }

                        // "none" and "auto" are special names; any other value must match an
                        // entry's name in the hwaccels table.
                        if (hwaccel != null)
                        {
                            if (string.Compare(hwaccel, "none") == 0)
                                ist.hwaccel_id = HWAccelID.HWACCEL_NONE;
                            else if (string.Compare(hwaccel, "auto") == 0)
                                ist.hwaccel_id = HWAccelID.HWACCEL_AUTO;
                            else
                            {
                                for (int j = 0; hwaccels[j].name != null; ++j)
                                {
                                    if (string.Compare(hwaccels[j].name, hwaccel) == 0)
                                    {
                                        ist.hwaccel_id = hwaccels[j].id;
                                        break;
                                    }
                                } 
                                // An unmatched name leaves hwaccel_id at 0, which is reported as
                                // unrecognized.
                                if (ist.hwaccel_id == 0)
                                {
                                    Log.E(string.Format("Unrecognized hwaccel: {0}.", hwaccel));
                                    return -1;
                                } 
                            } 
                        }
                   
                        // The device string is stored as given; it is only read when the hwaccel
                        // is set up.
                        for (k = 0; k < o.nb_hwaccel_devices; k++)
                        {
                            String sdevice = o.hwaccel_devices[k].specifier;
                            if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, sdevice)) > 0)
                                hwaccel_device = o.hwaccel_devices[k].u.str;
                            else if (ret < 0)
                            {
                                Log.E("hwaccel_devices failed");
                                return -1;
                            }
                        } 
                        if (hwaccel_device != null)
                        {
                            ist.hwaccel_device = hwaccel_device;
                            if (ist.hwaccel_device == null)
                            {
                                Log.E("hwaccel_devices failed");
                                return -1;
                            }
                        } 
                        // No hardware pixel format is chosen at this stage.
                        ist.hwaccel_pix_fmt = AVPixelFormat.AV_PIX_FMT_NONE;
                        break;
                    case AVMediaType.AVMEDIA_TYPE_AUDIO:
                        // With no -guess_layout_max, a layout may be guessed for any channel
                        // count.
                        ist.guess_layout_max = int.MaxValue;
                        for (k = 0; k < o.nb_guess_layout_max; k++)
                        {
                            String guess_layout_max1 = o.guess_layout_max[k].specifier;
                            if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, guess_layout_max1)) > 0)
                                ist.guess_layout_max = o.guess_layout_max[k].u.i;
                            else if (ret < 0)
                            {
                                Log.E("guess_layout_max failed");
                                return -1;
                            }
                        }
                        // Fills in a missing channel layout before the resample values are
                        // recorded.
                        guess_input_channel_layout(ist);
                        // The starting sample format, rate, channels and layout are saved so later
                        // frames can be compared against them.
                        ist.resample_sample_fmt = (int)ist_dec_ctx.sample_fmt;
                        ist.resample_sample_rate = ist_dec_ctx.sample_rate;
                        ist.resample_channels = ist_dec_ctx.channels;
                        ist.resample_channel_layout = ist_dec_ctx.channel_layout;
                        break;
                    case AVMediaType.AVMEDIA_TYPE_DATA:
                    case AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                        // Data and subtitle streams take the same path: decoder lookup by id if
                        // none was chosen, -fix_sub_duration, and -canvas_size.
                        if (ist.dec == IntPtr.Zero)
                        {
                            ist.dec = AVCodecDll.avcodec_find_decoder(dec.codec_id);
                        }
                        for (k = 0; k < o.nb_fix_sub_duration; k++)
                        {
                            String fix_sub_durationStr = o.fix_sub_duration[k].specifier;
                            if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, fix_sub_durationStr)) > 0)
                                ist.fix_sub_duration = o.fix_sub_duration[k].u.i;
                            else if (ret < 0)
                            {
                                Log.E("fix_sub_duration failed");
                                return -1;
                            }
                        }
                        // The canvas size is parsed into the managed decoder copy's width and
                        // height.
                        for (k = 0; k < o.nb_canvas_sizes; k++)
                        {
                            String canvas_sizesStr = o.canvas_sizes[k].specifier;
                            if ((ret = CMDUtils.check_stream_specifier(ref ic, ref ist.st, canvas_sizesStr)) > 0)
                                @ref = o.canvas_sizes[k].u.str;
                            else if (ret < 0)
                            {
                                Log.E("canvas_sizes failed");
                                return -1;
                            }
                        }
                        if (@ref != null && AVUtil.av_parse_video_size(ref dec.width, ref dec.height, @ref) < 0)
                        {
                            Log.E(string.Format("Invalid canvas size: {0}" , @ref));
                            return -1;
                        }

                      
                        // The parsed size and any other edits to dec reach the native stream codec
                        // context only through this write-back.
                        Marshal.StructureToPtr(dec, st.codec, true);
                        break;
                    // Any media type not listed above makes the call fail.
                    default: 
                        return -1;
                }
            }
            return 0;
        }
        /// <summary>
        /// Builds one codec option dictionary per stream for probing, filtered to that stream's
        /// codec id with no decoder given. It returns null when there are no streams. The caller
        /// frees each entry.
        /// </summary>
        public static IntPtr[] setup_find_stream_info_opts(ref  AVFormatContext  s,IntPtr codec_opts)
        {
            int i;
            if (s.nb_streams <= 0)
                return null;
            IntPtr[] opts = new IntPtr[s.nb_streams];
            if (opts == null)
                return null;
            IntPtr[] pstream = new IntPtr[s.nb_streams];
            if (s.nb_streams > 0)
            {
                Marshal.Copy(s.streams, pstream, 0, (int)s.nb_streams);
            }
            for (i = 0; i < s.nb_streams; ++i)
            {
                AVStream cst = (AVStream)Marshal.PtrToStructure(pstream[i], typeof(AVStream));
                AVCodecContext dec = (AVCodecContext)Marshal.PtrToStructure(cst.codec, typeof(AVCodecContext));
                // The stream pointer is passed so that specifiers such as "b:a" reach only the
                // matching streams.
                opts[i] = CMDUtils.filter_codec_opts(codec_opts, dec.codec_id, ref s, pstream[i], IntPtr.Zero);
            }
            return opts;
        }
        /// <summary>
        /// Chooses the decoder for one stream. If a -c value matches the stream (last match wins),
        /// that decoder is found by name and its id is written into the stream's codec context.
        /// Otherwise the default decoder for the existing codec id is returned, which may be a zero
        /// pointer. It returns -1 on a bad specifier or an unknown or mismatched codec name.
        /// </summary>
        static int choose_decoder(OptionsContext o, ref AVFormatContext s, ref AVStream st,out IntPtr pcodec)
        {
            int i, ret;
            String codec_name = null;
            pcodec = IntPtr.Zero;
            for (i = 0; i < o.nb_codec_names; i++)
            {
                String spec = o.codec_names[i].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref s, ref st, spec)) > 0)
                    codec_name = o.codec_names[i].u.str;
                else if (ret < 0)
                {
                    Log.E("codec_names failed");
                    return -1;
                }
            } 
            AVCodecContext dec = (AVCodecContext)Marshal.PtrToStructure(st.codec, typeof(AVCodecContext));
            // A forced name must be a decoder of the stream's own media type, or find_codec_or_die
            // fails.
            if (!string.IsNullOrEmpty(codec_name))
            {
                if (find_codec_or_die(codec_name, dec.codec_type, 0, out pcodec) == -1)
                {
                    return -1;
                }
                AVCodec codec = (AVCodec)Marshal.PtrToStructure(pcodec, typeof(AVCodec));
                // The id change is written to the native codec context so the demuxer and later
                // probing see the forced codec.
                dec.codec_id = codec.id;
                Marshal.StructureToPtr(dec,st.codec,true);
            } 
            else
            {
                // Without a forced name the result depends only on the codec id the demuxer
                // detected.
                pcodec = AVCodecDll.avcodec_find_decoder(dec.codec_id);

            }
            return 0;
        }

        /// <summary>
        /// Processes each file group in order. Each gets a fresh OptionsContext with default values
        /// and the group attached, has the group's options applied, and is then opened through the
        /// callback. The first failure is logged with the direction label and filename and
        /// returned.
        /// </summary>
        static int open_files(OptionGroupList l,String inout,OpenFileCallback open_file, VideoConvert converter)
        {
            int i;
            for (i = 0;i < l.nb_groups; ++i)
            {
                OptionGroup g = l.groups[i];
                int ret;
                OptionsContext o = new OptionsContext();
                init_options(o);
                // Attaching the group first lets option handlers write into this group's codec and
                // format dictionaries through o.g.
                o.g = g;
                ret = parse_optgroup(o, g,converter);
                if (ret < 0)
                {
                    Log.E(string.Format("Error parsing options for {0} file {1}.",inout,g.arg));
                    return ret;
                } 
                // The group's filename is what finish_group recorded when it closed the group.
                ret = open_file(o, g.arg, converter);
                uninit_options(o);
                if (ret < 0)
                {
                    Log.E(string.Format("Error opening {0} file {1}.",inout,g.arg));
                    return ret;
                } 
            }
            return 0;
        }
        static void uninit_options(OptionsContext o){
            if (options != null && options.Length > 0)
            {
                int i = 0;
                var option = options[i];
                while((i = i + 1 ) < options.Length){
                    option = options[i];
                }
            }
        }
        /// <summary>
        /// Sets the "not given" markers that later code tests for. stop_time and recording_time are
        /// long.MaxValue, start_time is long.MinValue, and limit_filesize is ulong.MaxValue.
        /// chapters_input_file set to int.MaxValue tells OpenOutputFile to pick the first input
        /// that has chapters.
        /// </summary>
        static void init_options(OptionsContext  o)
        {
            o.stop_time = long.MaxValue;
            // In seconds; OpenOutputFile turns 0.7 into a max_delay of 700,000 in AV_TIME_BASE
            // units.
            o.mux_max_delay = 0.7f;
            o.start_time = long.MinValue;
            o.recording_time = long.MaxValue;
            o.limit_filesize = ulong.MaxValue;
            o.chapters_input_file = int.MaxValue;
            o.accurate_seek = 1;
        }
        /// <summary>
        /// Applies one group's stored options in command-line order. A file group's flags must
        /// share a bit with each option's flags: an output-only option such as "-to" placed before
        /// "-i name" fails with AVERROR_EINVAL. The global group has flags 0 and skips the check.
        /// The first write_option error stops the loop and is returned.
        /// </summary>
        static int parse_optgroup(OptionsContext optctx , OptionGroup g, VideoConvert converter)
        {
            for (var i = 0; i < g.nb_opts; i++)
            {
                Option o = g.opts[i];
                if (g.group_def.flags != 0 && (g.group_def.flags & o.opt.flags)==0)
                {
                    Log.E(string.Format("Option {0} ({1}) cannot be applied to {2} {3}-- you are trying to apply an input option to an output file or vice versa. Move this option before the file it belongs to.", o.key, o.opt.help, g.group_def.name, g.arg));
                    return AVUtil.AVERROR_EINVAL; 
                } 
                // write_option either stores the value into the OptionsContext field named by the
                // definition or calls its handler; optctx is null for global options.
                int ret = CMDUtils.write_option(optctx, o.opt, o.key, o.val,converter);
                if (ret < 0)
                    return ret;
            }
            return 0;
        }
        /// <summary>
        /// Prepares an empty parse context: one OptionGroupList per group definition, a global
        /// group, and an empty pending group. It also creates fresh converter dictionaries through
        /// CMDUtils.init_opts.
        /// </summary>
        static int init_parse_context(ref OptionParseContext octx,OptionGroupDef[] groups, int nb_groups,VideoConvert obj)
        {
            // The global definition is created once and kept in the static field for later calls.
            if (global_group == null)
            {
                global_group = new OptionGroupDef();
                global_group.name = "global";
            }
            octx.nb_groups = nb_groups;
            octx.groups = new OptionGroupList[octx.nb_groups];
            if (octx.groups == null)
            {
                Log.E("init_parse_context failed");
                return -1;
            }

            // Each list knows its definition, so finish_group can give new groups the right flags.
            for (var i = 0; i < octx.nb_groups; ++i)
            {
                octx.groups[i] = new OptionGroupList();
                octx.groups[i].group_def = groups[i];
            }
            // arg is empty because global options belong to no file.
            octx.global_opts = new OptionGroup();
            octx.global_opts.group_def = global_group;
            octx.global_opts.arg = "";
            // Options for the next file collect in cur_group until finish_group closes it.
            octx.cur_group = new OptionGroup();
            CMDUtils.init_opts(obj);
            return 0;
        }

        /// <summary>
        /// Walks argv from index 1 and sorts every token. A bare word, or "-" alone, closes an
        /// output group. The input separator plus its argument closes an input group. A table
        /// option goes into the global group or the pending group. An unknown name is offered to
        /// opt_default with the next token as its value. "noX" for a boolean option X stores "0".
        /// Any other unknown name fails with AVERROR_OPTION_NOT_FOUND. It returns 0, or the first
        /// negative code.
        /// </summary>
        static int split_commandline(ref OptionParseContext octx, int argc, List<string> argv, OptionDef[] options, OptionGroupDef[] groups, int nb_groups,VideoConvert converter)
        {
            int optindex = 1;
            // -2 keeps the "token right after --" test false until a "--" is seen.
            int dashdash = -2;

            if (init_parse_context(ref octx, groups, nb_groups,converter) != 0)
                return -1;

            while (optindex < argc)
            {
                String opt = argv[optindex++];

                // "--" marks the next token as a filename even if it starts with '-'. For argv
                // [prog, "--", "-a.mp4"], dashdash becomes 2, and when "-a.mp4" is read optindex
                // is 3, so dashdash+1 equals optindex.
                if (opt == "--")
                {
                    dashdash = optindex;
                    continue;
                } 
                // Each of these tokens becomes an output filename, closing group 0 with every
                // option collected since the last filename.
                if (opt.Length < 2 || opt[0] != '-' || dashdash+1 == optindex)
                {
                    finish_group(ref octx, 0, opt,converter);
                    continue;
                } 
                // The leading '-' is dropped, so both the separator test and the table lookup see
                // names such as "i" or "c:v".
                opt=opt.Substring(1);
                String arg;
                int ret;
                // Only the input group has a separator, so this branch handles "-i name".
                if ((ret = match_group_separator(groups, nb_groups, opt)) >= 0)
                {
                    int group_idx = ret;
                    if ((ret = GET_ARG(out arg, argv, ref optindex)) < 0)
                        return ret;
                    finish_group(ref octx, group_idx, arg,converter);
                    continue;
                }
                // A null result or an entry with no name means the token is not in the table.
                OptionDef po = CMDUtils.find_option(options, opt);
                OptionDef po2;
                if (po != null && po.name != null)
                {
                    // OPT_EXIT options always take the next token as their argument.
                    if ((po.flags & OPT_EXIT) != 0)
                    {
                        arg = argv[optindex++];
                    }
                    else if ((po.flags & HAS_ARG) != 0)
                    {
                        if ((ret = GET_ARG(out arg, argv, ref optindex)) < 0)
                            return ret;
                    } 
                    else
                    {
                        // Options without HAS_ARG are switches and get the value "1".
                        arg = "1";
                    }

                    // The key is stored as typed, with any stream specifier, so the handler can
                    // see it.
                    add_opt(ref octx, po, opt, arg);
                    continue;
                }
                // An unknown name is offered to opt_default with the following token as its value,
                // and that token is skipped if it was accepted.
                if (argv[optindex] != null)
                {
                    ret = opt_default(null, opt, argv[optindex], converter);
                    if (ret >= 0)
                    {
                        ++optindex;
                        continue;
                    }
                    // Only "not found" moves on to the "no" prefix test; any other error from
                    // opt_default stops the parse.
                    if (ret != AVUtil.AVERROR_OPTION_NOT_FOUND())
                    {
                        Log.E(string.Format("Error parsing option '{0}' with argument '{1}'." , opt , argv[optindex]));
                        return ret;
                    }
                } 
                // "-noshortest" is stored as option "shortest" with value "0", because shortest is
                // OPT_BOOL. A "no" prefix on a non-boolean option falls through to the error.
                if (opt[0] ==  'n' && opt[1] ==  'o' && 
                   ((po2=CMDUtils.find_option(options , opt.Substring(2)))!=null && po2.name!=null) &&
                    (po2.flags & OPT_BOOL)!=0)
                {
                    add_opt(ref octx, po2, opt, "0");
                    continue;
                }
                // The name was not in the table, was not accepted by any libav class, and was not
                // a negated boolean.
                Log.E(string.Format("Unrecognized option '{0}'.", opt));
                return AVUtil.AVERROR_OPTION_NOT_FOUND();
            } 
            return 0;
        }
        /// <summary>
        /// Reads the token at optindex as an option's value and moves optindex past it. It returns
        /// AVERROR_EINVAL when that entry is null.
        /// </summary>
        private static int GET_ARG(out string arg, List<string> argv, ref int optindex)
        {
            arg = argv[optindex++];
            if (arg == null)
                return AVUtil.AVERROR_EINVAL;
            return 0;
        }

        private static int FLAGS(ref AVOption o)
        {
            return ((o.type == AVUtil.AVOptionType.AV_OPT_TYPE_FLAGS)) ? AVUtil.AV_DICT_APPEND : 0;
        }
        /// <summary>
        /// Routes an option the table does not know to libav options. The part of the key before
        /// ':' is looked up in the codec class, and the key minus a leading v/a/s in the codec
        /// class without children. The full key is looked up in the format class. Only if neither
        /// matched are the swscale and then swresample classes tried. Matches are stored under the
        /// full key in the dictionaries of obj. It returns 0 when some layer took the option and
        /// AVERROR_OPTION_NOT_FOUND when none did. For example, "crf:v 23" finds crf among the
        /// codec children and stores crf:v=23 in codec_opts.
        /// </summary>
        public static int opt_default(OptionsContext optctx, string opt, String arg, BaseClass obj)
        {
            AVOption o;
            int consumed = 0;
            String type = null;
            IntPtr cc = AVCodecDll.avcodec_get_class();
            IntPtr fc = AVFormatDll.avformat_get_class();
            // "debug" and "fdebug" also raise the global log level to debug, in addition to being
            // routed below.
            if (string.Compare(opt, "debug") ==  0 || string.Compare(opt ,"fdebug")==0)
            {
                AVUtil.av_log_set_level(AVUtil.AV_LOG_DEBUG);
            }
            IntPtr p;
            IntPtr swr_class;
            int opt_stype;

            //先在通过avcodec_get_class获得全局选项的基础上继续查找选项，匹配成功返回AVOption类型结构的指针
            if ((opt_stype = opt.IndexOf(':')) < 0)
                opt_stype = opt.Length;
            // Only the name before the specifier is looked up, so "b:a" is searched as "b".
            type = opt.Substring(0 ,opt_stype);
            
            // The second test drops a leading v, a or s and looks again in the codec class without
            // children.
            if (CMDUtils.opt_find(ref cc, type, null, 0, (int)(AVUtil.OPT_SEARCH_CHILDREN | AVUtil.OPT_SEARCH_FAKE_OBJ), out o) ||
                ((opt[0] == 'v' || opt[0] == 'a' || opt[0] == 's') && CMDUtils.opt_find(ref cc, opt.Substring(1), null, 0, (int)AVUtil.OPT_SEARCH_FAKE_OBJ, out o)))
            {
                // Options of flags type use AV_DICT_APPEND, so repeated "+flag" values add up
                // instead of replacing each other.
                AVUtil.av_dict_set(ref obj.codec_opts, opt, arg, ((o.type == AVUtil.AVOptionType.AV_OPT_TYPE_FLAGS)) ? AVUtil.AV_DICT_APPEND : 0);
                consumed = 1;
            }
            //然后在通过avformat_get_class获得全局选项的基础上继续查找选项，匹配成功返回AVOption类型结构的指针
            if (CMDUtils.opt_find(ref fc, opt, null, 0, (int)(AVUtil.OPT_SEARCH_CHILDREN | AVUtil.OPT_SEARCH_FAKE_OBJ), out o))
            {
                // A key that both layers know is stored in both dictionaries, and the message
                // reports this.
                AVUtil.av_dict_set(ref obj.format_opts, opt, arg, ((o.type == AVUtil.AVOptionType.AV_OPT_TYPE_FLAGS)) ? AVUtil.AV_DICT_APPEND : 0);
                if (consumed !=  0)
                {
                    Console.WriteLine("Routing option {0} to both codec and muxer layer", opt);
                }
                consumed = 1;
            } 

            // The scaler is tried only when neither codec nor format took the option; the value is
            // set on obj.sws_opts, which is an sws context and not a dictionary.
            p = SwsCale.sws_get_class();
            if (consumed == 0 && CMDUtils.opt_find(ref p, opt, null, 0,(int)(AVUtil.OPT_SEARCH_CHILDREN | AVUtil.OPT_SEARCH_FAKE_OBJ), out o) )
            {
                int ret = AVUtil.av_opt_set(obj.sws_opts, opt, arg, 0);
                if (ret < 0)
                {
                    Log.E(string.Format("Error setting option {0}.",opt));
                    return ret;
                } 
                consumed = 1;
            }

            swr_class = SWResample.swr_get_class();
            // A temporary resampler checks that the value is valid before it is stored, so a bad
            // value fails here and not later.
            if (consumed == 0 && CMDUtils.opt_find(ref swr_class, opt, null, 0,(int)(AVUtil.OPT_SEARCH_CHILDREN | AVUtil.OPT_SEARCH_FAKE_OBJ), out o))
            {
                IntPtr swr = SWResample.swr_alloc();
                int ret = AVUtil.av_opt_set(swr, opt, arg, 0);
                SWResample.swr_free(ref swr);
                if (ret < 0)
                {
                    Log.E(string.Format("Error setting option {0}.",opt));
                    return ret;
                } 
                // After the check the resampler is already freed, and only the dictionary entry
                // remains for the output streams to copy.
                AVUtil.av_dict_set(ref obj.swr_opts, opt, arg, ((o.type == AVUtil.AVOptionType.AV_OPT_TYPE_FLAGS)) ? AVUtil.AV_DICT_APPEND : 0);
                consumed = 1;
            }

            
            // Any layer that took the option makes this a success; split_commandline then skips
            // the value token.
            if (consumed !=0)
                return 0;
            return AVUtil.AVERROR_OPTION_NOT_FOUND();
        }
        /// <summary>
        /// Files an option into the global group when its flags contain none of OPT_PERFILE,
        /// OPT_SPEC or OPT_OFFSET. Otherwise it goes into the pending file group, which
        /// finish_group later hands to the next filename. The options of a group keep their
        /// command-line order.
        /// </summary>
        private static void add_opt(ref OptionParseContext octx, OptionDef opt, string key, string val)
        {
            bool global = ((opt.flags & (OPT_PERFILE | OPT_SPEC | OPT_OFFSET)) == 0 ? true : false);
            OptionGroup g = global ? octx.global_opts : octx.cur_group;
            if (g.opts == null) g.opts = new List<Option>();
            Option lopt = new Option();
            lopt.opt = opt;
            lopt.key = key;
            lopt.val = val;
            g.opts.Add(lopt);
            g.nb_opts++;
        }

        /// <summary>
        /// Returns the index of the group whose separator equals the option name, or -1. The output
        /// group's separator is null and never matches.
        /// </summary>
        static int match_group_separator(OptionGroupDef[] groups, int nb_groups, String opt)
        {
            for(int i = 0; i < nb_groups; ++i){
                OptionGroupDef p = groups[i];
                if(p.sep != null && string.Compare(p.sep, opt)==0){
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Closes the pending group for the file named by arg. It adds a new OptionGroup to the
        /// chosen list, gives it the collected options and takes over the converter's current
        /// option dictionaries and sws context. The converter then gets fresh ones and the pending
        /// group is reset. Options routed through opt_default therefore belong to the next filename
        /// typed after them.
        /// </summary>
        static void finish_group(ref OptionParseContext octx, int group_idx, String arg,VideoConvert converter)
        {
            // group_idx is 0 for an output filename and 1 for the argument of "-i".
            OptionGroupList l = octx.groups[group_idx];
            OptionGroup g = new OptionGroup();

            if (l.groups == null)
                l.groups = new List<OptionGroup>();
            l.groups.Add(g);
            l.nb_groups++ ;

            g.arg = arg;
            g.group_def = l.group_def;
            // Ownership of these native objects moves to the group; uninit_parse_context frees
            // them later.
            g.sws_opts = converter.sws_opts;
            g.swr_opts = converter.swr_opts;
            g.nb_opts = octx.cur_group.nb_opts;
            g.codec_opts = converter.codec_opts;
            g.format_opts = converter.format_opts;
            g.resample_opts = converter.resample_opts;
            // The same List object is handed over. cur_group is replaced below, so no later option
            // is added to it.
            g.opts = octx.cur_group.opts;

            // The fields are cleared before init_opts so that the new group keeps its dictionaries
            // and the next file starts empty.
            converter.codec_opts = IntPtr.Zero;
            converter.format_opts = IntPtr.Zero;
            converter.resample_opts = IntPtr.Zero;
            converter.sws_opts = IntPtr.Zero;
            converter.swr_opts = IntPtr.Zero;
            CMDUtils.init_opts(converter);
            // A new empty pending group starts collecting options for the next file.
            octx.cur_group = new OptionGroup();
        }
#endregion
        /// <summary>
        /// Creates one output file. Complex filtergraphs are configured first so their outputs can
        /// be bound, and the -t/-to range is settled. Then the muxer context is allocated,
        /// unlabeled filtergraph outputs are bound, and streams are chosen either automatically
        /// (best video, best audio, one subtitle) or from -map. Attachments are added, unused codec
        /// options are checked, the file is opened, and metadata and chapters are copied. All work
        /// on the managed copy oc is written to of.ctx at the end, apart from the mid-way
        /// write-back around copy_chapters. It returns 0, or -1 on failure.
        /// </summary>
        public static int OpenOutputFile(OptionsContext o, String filename,VideoConvert converter)
        {
            int err, i, j, k;
            AVOutputFormat file_oformat;
            OutputFile of;
            OutputStream ost;
            InputStream ist;
            IntPtr codec_opts;
            IntPtr opt = IntPtr.Zero;
            IntPtr ctx_ptr = IntPtr.Zero;
            byte[] chRet;
            AVFormatContext oc;
            FilterGraph fg;
            OutputFilter ofilter;
            AVFilterInOut curinout;
            AVFilterContext curfilCT;
            AVCodecContext enc;
            AVCodecContext input_codec;
            String subtitle_codec_namestr = null;
            AVCodecContext subctx;
            IntPtr avcodec_desc,subtitle_codec_ptr,subtr_desc_ptr;
            int input_props, output_props;
            AVCodec subtitle_pcodect;
            AVCodecDescriptor avcodec_desc_dec, subtitle_codec_ptr_dec;
            StreamMap sm;
            FilterGraph cfg;
            OutputFilter ofilter1;
            AVFilterInOut cinout;
            IntPtr attbuf;
            long attsz;
            AVStream streamptr;
            AVFormatContext tmpifmt;
            bool copy_meta;
            InputStream tmpIS;
            AVStream tmpOstStream;
            char cMetaType;
            String spec;
            IntPtr[] streams;
            AVStream cur;
            IntPtr chapterpptr;
            AVChapter ch;
            object[] args;
            /* create filtergraphs for the outputs */
            if (configure_complex_filters(converter) < 0)
            {
                args = new object[1]; args[0] = "Error configuring output filters.";
                Log.E(args);
                return -1;
            }



            /* 这一段与录制时间有关 */
            if (o.stop_time != long.MaxValue && o.recording_time != long.MaxValue)
            {
                // When both -t and -to are given, -t wins and -to is dropped.
                o.stop_time = long.MaxValue;
            } 
            // With only -to, the duration is measured from -ss (0 if unset). For example, -ss 5 s
            // and -to 20 s give a recording_time of 15,000,000; a -to at or before the start is
            // ignored.
            if (o.stop_time != long.MaxValue && o.recording_time == long.MaxValue)
            {
                long start_time = (o.start_time == long.MinValue) ? 0 : o.start_time;
                if (o.stop_time <= start_time)
                {
                    o.stop_time = long.MaxValue;
                } 
                else
                {
                    o.recording_time = o.stop_time - start_time;
                } 
            }
            // The OutputFile is registered before any stream is created, so new_output_stream can
            // compute file_index as nb_output_files - 1.
            if (converter.output_files == null) converter.output_files = new List<OutputFile>();
            of = new OutputFile();
            converter.output_files.Add(of);
            converter.nb_output_files ++;

            // ost_index is the position of this file's first stream in converter.output_streams,
            // since every stream created below is appended after it.
            of.ost_index = converter.nb_output_streams;
            of.recording_time = o.recording_time;
            of.start_time = o.start_time;
            of.limit_filesize = o.limit_filesize;
            of.shortest = o.shortest;
            // The muxer's format options are copied for use when the output I/O is opened below.
            AVUtil.av_dict_copy(out of.opts, o.g.format_opts, 0);

            // "-" as an output name means standard output through the pipe protocol.
            if (string.Compare(filename, "-") == 0) filename = "pipe:";

            // An exact ".m4r" extension forces the mp4 muxer.
            if (string.Compare(System.IO.Path.GetExtension(filename), ".m4r") == 0)
            {
                o.format = "mp4";
            }

            byte[] fnBuffer = System.Text.Encoding.UTF8.GetBytes(filename);
            // With no forced format, libavformat picks the muxer from the filename; the context
            // pointer being zero is what decides failure.
            err = AVFormatDll.avformat_alloc_output_context2(ref ctx_ptr, IntPtr.Zero, o.format, fnBuffer);
            if (ctx_ptr == IntPtr.Zero)
            {
                args = new object[1]; args[0] = "avformat_alloc_output_context2 error";
                Log.E(args);
                return -1;
            } 
            
            of.ctx = ctx_ptr;
            oc = (AVFormatContext)Marshal.PtrToStructure(of.ctx, typeof(AVFormatContext));
            // A known -t is also set as the context duration.
            if (o.recording_time != long.MaxValue)
            {
                oc.duration = o.recording_time;
            } 
            if (oc.oformat == IntPtr.Zero)
            {
                args = new object[1]; args[0] = "OpenOutputFile oc.oformat error";
                Log.E(args);
                return -1;
            }
            file_oformat = (AVOutputFormat)Marshal.PtrToStructure(oc.oformat, typeof(AVOutputFormat));
            // The converter's interrupt callback applies to this output's I/O as well.
            oc.interrupt_callback = converter.int_cb;
            /* create streams for all unlabeled output pads */
            for (i = 0; i < converter.nb_filtergraphs; i++)
            {
                // Filtergraph outputs without a label are bound to the first output file opened
                // after the graph is configured.
                fg = converter.filtergraphs[i];
                for (j = 0; j < fg.nb_outputs; j++)
                {
                    ofilter = fg.outputs[j];
                    // init_output_filter frees out_tmp, so outputs already bound to an earlier
                    // file are skipped.
                    if (ofilter.out_tmp == IntPtr.Zero)
                    {
                        continue;
                    }
                    curinout = (AVFilterInOut)Marshal.PtrToStructure(ofilter.out_tmp, typeof(AVFilterInOut));
                    // Labeled outputs are bound only through "-map [label]".
                    if (curinout.name != IntPtr.Zero)
                        continue;
                    curfilCT = (AVFilterContext)Marshal.PtrToStructure(curinout.filter_ctx, typeof(AVFilterContext));
                    // Binding an unlabeled output switches off automatic selection of that media
                    // type, so this file does not also get an input stream of the same type.
                    switch (AVFilterDll.avfilter_pad_get_type(curfilCT.output_pads, curinout.pad_idx))
                    {
                        case AVMediaType.AVMEDIA_TYPE_VIDEO: 
                            o.video_disable = 1; 
                            break;
                        case AVMediaType.AVMEDIA_TYPE_AUDIO: 
                            o.audio_disable = 1; 
                            break;
                        case AVMediaType.AVMEDIA_TYPE_SUBTITLE: 
                            o.subtitle_disable = 1; 
                            break;
                    }
                    // This creates the output stream fed by the filtergraph and wires it to the
                    // filter.
                    if (init_output_filter(ofilter, o, ref oc,converter) == -1)
                    {
                        return -1;
                    }
                }
            }

            // With no -map, at most one video, one audio and one subtitle stream are chosen
            // automatically.
            if (o.nb_stream_maps == 0)
            {
                if (o.video_disable == 0)
                {
                    // A nonzero codec id means the muxer has a default video codec, so a video
                    // stream is wanted.
                    err = (int)AVFormatDll.av_guess_codec(oc.oformat, null, filename, null, AVMediaType.AVMEDIA_TYPE_VIDEO);
                    if (err != 0)
                    {
                        int area, idx_area;
                        int qcr;
                        idx_area = -1;
                        area = 0;
                        // A result equal to MKTAG('A','P','I','C') means the muxer takes only
                        // attached pictures as video.
                        qcr = AVFormatDll.avformat_query_codec(oc.oformat, file_oformat.video_codec, 0);
                        for (i = 0; i < converter.nb_input_streams; i++)
                        {
                            ist = converter.input_streams[i];
                            enc = (AVCodecContext)Marshal.PtrToStructure(ist.st.codec, typeof(AVCodecContext));                   
                            int new_area = enc.width * enc.height;
                            // Normally an attached picture counts as area 1, so any real video
                            // wins over it.
                            if (qcr != CommonClass.MKTAG('A', 'P', 'I', 'C') && (ist.st.disposition & AVFormat.AV_DISPOSITION_ATTACHED_PIC) != 0)
                            {
                                new_area = 1;
                            } 
                            // The largest area wins, and on a tie the earlier stream is kept. For
                            // example, 1920x1080 (2,073,600) beats 640x360 (230,400). In APIC mode
                            // only attached pictures qualify.
                            if (enc.codec_type == AVMediaType.AVMEDIA_TYPE_VIDEO && new_area > area)
                            {
                                if (qcr != CommonClass.MKTAG('A', 'P', 'I', 'C') || (ist.st.disposition & AVFormat.AV_DISPOSITION_ATTACHED_PIC) != 0)
                                {
                                    area = (int)new_area;
                                    idx_area = i;
                                } 
                            } 
                        } 
                        // idx_area stays -1 when no input video qualified, and then no video
                        // stream is added.
                        if (idx_area >= 0 && new_video_stream(o, ref oc, idx_area, out ost,converter) == -1)
                        {
                            return -1;
                        }
                    }
                }
                if (o.audio_disable == 0)
                {
                    // The audio stream with the most channels wins, and on a tie the earlier one
                    // is kept. For example, inputs with 2 and 6 channels choose the 6-channel
                    // stream.
                    err = (int)AVFormatDll.av_guess_codec(oc.oformat, null, filename, null, AVMediaType.AVMEDIA_TYPE_AUDIO);
                    if (err != 0)
                    {
                        int channels, idx_channels;
                        channels = 0;
                        idx_channels = -1;
                        for (i = 0; i < converter.nb_input_streams; i++)
                        {
                            input_codec = (AVCodecContext)Marshal.PtrToStructure(converter.input_streams[i].st.codec, typeof(AVCodecContext));
                            int nb_channels = input_codec.channels;
                            if (input_codec.codec_type == AVMediaType.AVMEDIA_TYPE_AUDIO && nb_channels > channels)
                            {
                                channels = nb_channels;
                                idx_channels = i;
                            } 
                        } 
                        if (idx_channels >= 0 && new_audio_stream(o, ref oc, idx_channels, out ost,converter)==-1)
                        {
                            return -1;
                        }
                    }
                }
                // A forced subtitle codec counts only with the exact specifier "s"; the last such
                // entry wins.
                for (i = 0; i < o.nb_codec_names; i++)
                {
                    spec = o.codec_names[i].specifier;
                    if (string.Compare(spec , "s") == 0)
                        subtitle_codec_namestr = o.codec_names[i].u.str;
                }                

                // A subtitle stream is added only if the muxer has a default subtitle encoder or
                // one was forced.
                if (o.subtitle_disable == 0  && ((AVCodecDll.avcodec_find_encoder(file_oformat.subtitle_codec) != IntPtr.Zero) || subtitle_codec_namestr != null))
                {
                    for (i = 0; i < converter.nb_input_streams; i++)
                    {
                        subctx = (AVCodecContext)Marshal.PtrToStructure(converter.input_streams[i].st.codec,typeof(AVCodecContext));
                        if (subctx.codec_type == AVMediaType.AVMEDIA_TYPE_SUBTITLE)
                        {
                            // The bitmap and text properties of the input subtitle codec and of
                            // the muxer's default encoder are compared.
                            avcodec_desc = AVCodecDll.avcodec_descriptor_get(subctx.codec_id);
                            subtitle_codec_ptr = IntPtr.Zero;
                            subtr_desc_ptr = AVCodecDll.avcodec_find_encoder(file_oformat.subtitle_codec);
                            input_props = 0;
                            output_props = 0;
                            if (subtr_desc_ptr != IntPtr.Zero)
                            {
                                subtitle_pcodect = (AVCodec)Marshal.PtrToStructure(subtr_desc_ptr,typeof(AVCodec));
                                subtitle_codec_ptr = AVCodecDll.avcodec_descriptor_get(subtitle_pcodect.id);
                            }

                            avcodec_desc_dec = new AVCodecDescriptor();
                            if (avcodec_desc != IntPtr.Zero)
                            {
                                avcodec_desc_dec = (AVCodecDescriptor)Marshal.PtrToStructure(avcodec_desc,typeof(AVCodecDescriptor));
                                input_props = avcodec_desc_dec.props & (int)(AVCodecProp.AV_CODEC_PROP_BITMAP_SUB | AVCodecProp.AV_CODEC_PROP_TEXT_SUB);
                            }

                            subtitle_codec_ptr_dec = new AVCodecDescriptor();
                            if (subtitle_codec_ptr != IntPtr.Zero)
                            {
                                subtitle_codec_ptr_dec = (AVCodecDescriptor)Marshal.PtrToStructure(subtitle_codec_ptr,typeof(AVCodecDescriptor));
                                output_props = subtitle_codec_ptr_dec.props & (int)(AVCodecProp.AV_CODEC_PROP_BITMAP_SUB | AVCodecProp.AV_CODEC_PROP_TEXT_SUB);
                            }
                            // The first subtitle input is chosen when a codec was forced, when
                            // input and encoder share the bitmap or text kind, or when both
                            // descriptors exist and either has no properties set.
                            if (subtitle_codec_namestr != null || (input_props & output_props) != 0 ||
                                (avcodec_desc != IntPtr.Zero && subtitle_codec_ptr != IntPtr.Zero && (avcodec_desc_dec.props == 0 || subtitle_codec_ptr_dec.props == 0)))
                            {
                                if (new_subtitle_stream(o, ref oc, i, out ost, converter) == -1)
                                {
                                    return -1;
                                }
                                // Only one subtitle stream is added per output file.
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // With -map, streams are created in map order. Disabled maps are skipped, labels
                // bind filtergraph outputs, and other maps create one output stream per input
                // stream.
                for (i = 0; i < o.nb_stream_maps; i++)
                {
                    sm = o.stream_maps[i];
                    if (sm.disabled != 0) continue;
                    // A labeled map must find a filtergraph output with the same name whose
                    // out_tmp is still set.
                    if (sm.linklabel != IntPtr.Zero)
                    {
                        ofilter1 = null;
                        // The outer loop stops as soon as a match is found; the inner break leaves
                        // only the current graph.
                        for (j = 0; j < converter.nb_filtergraphs && ofilter1 == null; j++)
                        {
                            cfg = converter.filtergraphs[j];
                            for (k = 0; k < cfg.nb_outputs; k++)
                            {
                                if (cfg.outputs[k].out_tmp != IntPtr.Zero)
                                {
                                    cinout = (AVFilterInOut)Marshal.PtrToStructure(cfg.outputs[k].out_tmp, typeof(AVFilterInOut));
                                    if (string.Compare(Marshal.PtrToStringAnsi(cinout.name), Marshal.PtrToStringAnsi(sm.linklabel)) == 0)
                                    {
                                        ofilter1 = cfg.outputs[k];
                                        break;
                                    }
                                }
                            }
                        }
                        // The label matched no filtergraph output, or that output was already
                        // bound to an earlier file.
                        if (ofilter1 == null)
                        {
                            args = new object[1]; args[0] = string.Format("Output with label '{0}' does not exist in any defined filter graph, or was already used elsewhere." , Marshal.PtrToStringAnsi(sm.linklabel));
                            Log.E(args);
                            return -1;
                        }


                        // The output stream created here gets no input source; the filtergraph
                        // feeds it.
                        if (init_output_filter(ofilter1, o, ref oc,converter) == -1)
                        {
                            return -1;
                        }
                    } 
                    else
                    {
                        // The global input stream index is the file's first stream plus the map's
                        // stream index. For example, file 1 with ist_index 3 and map 1:1 gives
                        // input_streams[4].
                        int src_idx = converter.input_files[sm.file_index].ist_index + sm.stream_index;
                        ist = converter.input_streams[converter.input_files[sm.file_index].ist_index + sm.stream_index];
                        AVCodecContext dec = (AVCodecContext)Marshal.PtrToStructure(ist.st.codec, typeof(AVCodecContext));
                        // Mapped streams of a disabled type (-sn, -an, -vn, -dn) are dropped
                        // silently.
                        if (o.subtitle_disable !=  0 && dec.codec_type == AVMediaType.AVMEDIA_TYPE_SUBTITLE) continue;
                        if (o.audio_disable !=  0 && dec.codec_type == AVMediaType.AVMEDIA_TYPE_AUDIO) continue;
                        if (o.video_disable !=  0 && dec.codec_type == AVMediaType.AVMEDIA_TYPE_VIDEO) continue;
                        if (o.data_disable !=  0 && dec.codec_type == AVMediaType.AVMEDIA_TYPE_DATA) continue;

                        // The kind of output stream follows the input codec type.
                        switch (dec.codec_type)
                        {
                            case AVMediaType.AVMEDIA_TYPE_VIDEO:
                                if (new_video_stream(o, ref oc, src_idx, out ost,converter) == -1)
                                {
                                    return -1;
                                }
                                break;
                            case AVMediaType.AVMEDIA_TYPE_AUDIO:
                                if (new_audio_stream(o, ref oc, src_idx, out ost,converter) == -1)
                                {
                                    return -1;
                                }
                                break;
                            case AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                                if (new_subtitle_stream(o, ref oc, src_idx, out ost,converter) == -1)
                                {
                                    return -1;
                                }
                                break;
                            case AVMediaType.AVMEDIA_TYPE_DATA:
                                if (new_data_stream(o, ref oc, src_idx, out ost,converter) == -1)
                                {
                                    return -1;
                                }
                                break;
                            case AVMediaType.AVMEDIA_TYPE_ATTACHMENT:
                                if (new_attachment_stream(o, ref oc, src_idx, out ost,converter) == -1)
                                {
                                    return -1;
                                }
                                break;
                            // Media types with no output stream kind make -map fail.
                            default:
                                args = new object[1]; args[0] = string.Format("Cannot map stream #{0}:{1} - unsupported type." , sm.file_index , sm.stream_index);
                                Log.E(args);
                                return -1;
                        }

            
                    }
                }
            }

            /* handle attached files */
            for (i = 0; i < o.nb_attachments; i++)
            {
                IntPtr pbuf = IntPtr.Zero;
                int ret1;
                AVCodecContext outCtx;
                int slash_index;

                // Each -attach file is read whole through libavformat I/O and becomes an
                // attachment stream.
                byte[] tmpBuff = System.Text.Encoding.UTF8.GetBytes(o.attachments[i]);
                if ((ret1 = AVFormatDll.avio_open2(ref pbuf, tmpBuff, (int)AVFormat.AVIO_FLAG_READ,ref converter.int_cb, IntPtr.Zero)) < 0)
                {
                    args = new object[1]; args[0] = string.Format("Could not open attachment file {0}." , o.attachments[i]);
                    Log.E(args);
                    return -1;
                }
                // A size of zero or less, which includes an unknown size, fails.
                attsz = AVFormatDll.avio_size(pbuf);
                if (attsz <= 0)
                {
                    args = new object[1]; args[0] = string.Format("Could not get size of the attachment {0}.",o.attachments[i]);
                    Log.E(args);
                    return -1;
                } 
                // The buffer is allocated with av_malloc; once it is stored as the encoder
                // context's extradata, that context owns it.
                attbuf = AVUtil.av_malloc((uint)attsz);
                if (attbuf == IntPtr.Zero)
                {
                    args = new object[1]; args[0] = string.Format("Attachment {0} too large to fit into memory.",o.attachments[i]);
                    Log.E(args);
                    return -1;
                }
                // The whole file is read into the buffer in one call.
                AVFormatDll.avio_read(pbuf,attbuf,(int)attsz);

                // A source index of -1 means the stream has no input behind it.
                if (new_attachment_stream(o, ref oc, -1, out ost,converter) == -1)
                {
                    return -1;
                }
                // The attachment stream is marked finished and keeps the file name, which the
                // stream-copy block below also checks.
                ost.stream_copy = 0;
                ost.attachment_filename = o.attachments[i];
                ost.finished = OSTFinished.ENCODER_FINISHED;
                // The file's bytes are passed on as the encoder context's extradata.
                outCtx = (AVCodecContext)Marshal.PtrToStructure(ost.enc_ctx, typeof(AVCodecContext));
                outCtx.extradata = attbuf;
                outCtx.extradata_size = (int)attsz;
                Marshal.StructureToPtr(outCtx, ost.enc_ctx, true);
                
                // The "filename" tag gets the part after the last '/'. For example, "fonts/a.ttf"
                // gives "a.ttf"; backslashes are not treated as separators.
                slash_index = o.attachments[i].LastIndexOf('/');
                streamptr = (AVStream)Marshal.PtrToStructure(ost.st, typeof(AVStream));
                // AV_DICT_DONT_OVERWRITE keeps any filename tag that is already present.
                AVUtil.av_dict_set(ref streamptr.metadata, "filename", (slash_index >= 0 && slash_index < o.attachments[i].Length ? o.attachments[i].Substring(slash_index + 1) : o.attachments[i]), AVUtil.AV_DICT_DONT_OVERWRITE);
                Marshal.StructureToPtr(streamptr, ost.st, true);
                // The read handle is closed only after its data has been copied out.
                AVFormatDll.avio_close(pbuf);
            }

            // Covers only this file's streams: the last oc.nb_streams entries of the global list.
            for (i = (int)(converter.nb_output_streams - oc.nb_streams); i < converter.nb_output_streams; i++)
            {
                ost = converter.output_streams[i];
                streamptr = (AVStream)Marshal.PtrToStructure(ost.st, typeof(AVStream));

                // Stream-copied and attached streams have no encoder to receive options, so
                // "flags" is set directly on their stream codec context.
                if (ost.stream_copy != 0 || !string.IsNullOrEmpty(ost.attachment_filename))
                {
                    IntPtr p1;
                    // With AV_DICT_IGNORE_SUFFIX this finds the first key that begins with
                    // "flags", for example "flags" or "flags:v".
                    if ((p1 = AVUtil.av_dict_get(o.g.codec_opts, "flags", IntPtr.Zero, (int)AVUtil.AV_DICT_IGNORE_SUFFIX)) != IntPtr.Zero)
                    {
                        AVDictionaryEntry t = (AVDictionaryEntry)Marshal.PtrToStructure(p1, typeof(AVDictionaryEntry));
                        // A key of five characters or fewer is plain "flags" and applies to every
                        // stream; otherwise the text after "flags:" must match this stream.
                        if (t.key.Length <= 5 || CMDUtils.check_stream_specifier(ref oc, ost.st, t.key.Substring(6)) != 0)
                            if (AVUtil.av_opt_set(streamptr.codec, "flags", t.value, 0) < 0)
                            {
                                args = new object[1]; args[0] = "Error av_opt_set ost.st.codec.";
                                Log.E(args);
                                return -1;
                            }
                    }        
                }
            } 

            // The same used-option check as for inputs, using the encoding flag and the streams'
            // encoder_opts.
            codec_opts = strip_specifiers(o.g.codec_opts);

            // A key that any encoder of this file kept in its options counts as used and is
            // removed from the leftover set.
            for (i = of.ost_index; i < converter.nb_output_streams; i++)
            {
                opt = IntPtr.Zero;
                while ((opt = AVUtil.av_dict_get(converter.output_streams[i].encoder_opts, "", opt, (int)(AVUtil.AV_DICT_IGNORE_SUFFIX))) != IntPtr.Zero)
                {
                        AVDictionaryEntry t = (AVDictionaryEntry)Marshal.PtrToStructure(opt, typeof(AVDictionaryEntry));
                        AVUtil.av_dict_set(ref codec_opts, t.key, null, 0);
                }
            }

            opt = IntPtr.Zero;
            // A leftover key fails only if it is a codec option, not also a format option, and
            // lacks the encoding flag.
            while ((opt = AVUtil.av_dict_get(codec_opts, "", opt, (int)(AVUtil.AV_DICT_IGNORE_SUFFIX))) != IntPtr.Zero)
            {
                AVDictionaryEntry t = (AVDictionaryEntry)Marshal.PtrToStructure(opt, typeof(AVDictionaryEntry));
                /* Codec AVOptions are exported also as libavformat
                 * AVOptions of AVStream.codec. Do not show them twice. */
                IntPtr cc = AVCodecDll.avcodec_get_class();
                IntPtr codec_ptr = AVUtil.av_opt_find(ref cc, t.key, null, 0, (int)(AVUtil.OPT_SEARCH_CHILDREN | AVUtil.OPT_SEARCH_FAKE_OBJ));
                IntPtr format = AVFormatDll.avformat_get_class();
                IntPtr format_ptr = AVUtil.av_opt_find(ref format, t.key, null, 0, (int)(AVUtil.OPT_SEARCH_CHILDREN | AVUtil.OPT_SEARCH_FAKE_OBJ));
                // Keys known to the format class are skipped, because they also appear as codec
                // options.
                if (codec_ptr != IntPtr.Zero && format_ptr == IntPtr.Zero)
                {
                    AVOption o2 = (AVOption)Marshal.PtrToStructure(codec_ptr, typeof(AVOption));
                    if ((o2.flags & AVUtil.OPT_ENCODING_PARAM) == 0)
                    {
                        args = new object[1]; args[0] = string.Format("Codec AVOption {0} ({1}) specified for output file #{2} ({3}) is not an encoding option.\n", t.key, (o2.help != IntPtr.Zero ? Marshal.PtrToStringAnsi(o2.help) : ""), converter.nb_output_files - 1, filename);
                        Log.E(args);
                        return -1;    
                    } 
                } 
            }
            AVUtil.av_dict_free(ref codec_opts);
            // Muxers marked AVFMT_NEEDNUMBER require a frame-number pattern in the filename;
            // without one the open fails with AVERROR_EINVAL.
            if ((file_oformat.flags & AVFormat.AVFMT_NEEDNUMBER) != 0 &&
               AVFormatDll.av_filename_number_test(oc.filename) == 0)
            {
                args = new object[1]; args[0] = string.Format("{0} {1}",oc.filename,AVUtil.av_err2str(AVUtil.AVERROR_EINVAL));
                Log.E(args);
                return -1;
            } 
            // Muxers that write to a file get the overwrite check and an AVIO handle in oc.pb;
            // of.opts is passed by reference and keeps the entries that were not used.
            if ((file_oformat.flags & AVFormat.AVFMT_NOFILE) == 0)
            {
                if (assert_file_overwrite(filename,converter) == -1)
                {
                    return -1;
                }
                
                chRet = System.Text.Encoding.UTF8.GetBytes(filename);
                // oc.pb exists only in the managed copy until the final write-back to of.ctx.
                if ((err = AVFormatDll.avio_open2(ref oc.pb, chRet, (int)AVFormat.AVIO_FLAG_WRITE,ref oc.interrupt_callback, ref of.opts)) < 0)
                {
                    Console.WriteLine(filename + " avio_open2 " + AVUtil.av_err2str(err));
                    return -1;
                }
            } else if (object.Equals(file_oformat.name , "image2") && AVFormatDll.av_filename_number_test(filename)==0){
                if (assert_file_overwrite(filename,converter) == -1)
                {
                    return -1;
                }
            }
            // The preload value in seconds is converted to AV_TIME_BASE units. For example, 2
            // becomes 2,000,000.
            if ((long)o.mux_preload != 0)
            {
                AVUtil.av_dict_set_int(ref of.opts, "preload", (long)o.mux_preload * AVUtil.AV_TIME_BASE, 0);
            } 

            // This converts seconds to AV_TIME_BASE units; the default 0.7 gives 700,000.
            oc.max_delay = (int)(o.mux_max_delay * AVUtil.AV_TIME_BASE);

            /* copy metadata */
            for (i = 0; i < o.nb_metadata_map; i++)
            {
                int index;
                index = 0;                     
                int istIndex;
                // Each -map_metadata value starts with an input file index; index receives the
                // position used to split off the input specifier.
                istIndex = (int)CommonClass.ConvertToLong(o.metadata_map[i].u.str , out index , 0);
                // Indexes past the last opened input fail; negative indexes are allowed.
                if (istIndex >= converter.nb_input_files)
                {
                    args = new object[1]; args[0] = string.Format("Invalid input file index {0} while processing metadata maps." , istIndex);
                    Log.E(args);
                    return -1;
                } 
            
                if (istIndex >= 0 && converter.input_files[istIndex].ctx == IntPtr.Zero)
                {
                    return -1;
                } 
                // A negative index gives an empty context and copy_meta false. copy_metadata then
                // only marks the target types as set by hand, which stops the automatic copying
                // below. For example, "-map_metadata -1" stops all automatic copying.
                tmpifmt = (istIndex < 0) ? new AVFormatContext() : (AVFormatContext)Marshal.PtrToStructure(converter.input_files[istIndex].ctx, typeof(AVFormatContext));
                copy_meta = false;
                if (istIndex >= 0)
                {
                    copy_meta = true;
                } 
                // The output specifier is the option's own specifier, such as "s:a"; the input
                // specifier is the text after the index.
                if (copy_metadata(o.metadata_map[i].specifier, index >= 0 ? o.metadata_map[i].u.str.Substring(index + 1) : o.metadata_map[i].u.str , ref oc ,ref  tmpifmt , o , copy_meta) == -1)
                {
                    return -1;
                }
                // The input context is written back because copy_metadata received it by
                // reference.
                if (copy_meta)
                {
                    Marshal.StructureToPtr(tmpifmt, converter.input_files[istIndex].ctx, true);
                }
            }

            // An index at or past the input count is either the "auto" marker or an error.
            if (o.chapters_input_file >= converter.nb_input_files)
            {
                // Auto mode takes the first input with chapters, or leaves -1 when none has any.
                if (o.chapters_input_file == int.MaxValue)
                {
                    /* copy chapters from the first input file that has them*/
                    o.chapters_input_file = -1;
                    for (i = 0; i < converter.nb_input_files; i++)
                    {
                        if (converter.input_files[i].ctx == IntPtr.Zero)
                        {
                            return -1;
                        } 
                        AVFormatContext pc = (AVFormatContext)Marshal.PtrToStructure(converter.input_files[i].ctx, typeof(AVFormatContext));
                        if (pc.nb_chapters != 0){
                            o.chapters_input_file = i;
                            break;
                        }
                    } 
                } 
                else
                {
                    args = new object[1]; args[0] = string.Format("Invalid input file index {0}in chapter mapping." , o.chapters_input_file);
                    Log.E(args);
                    return -1;
                }
            } 

            // -1 means no chapters are copied.
            if (o.chapters_input_file >= 0)
            {
                // copy_chapters works on the native of.ctx, so oc is written out before the call
                // and read back after it. Skipping either step would lose the chapters or this
                // file's other edits.
                Marshal.StructureToPtr(oc, of.ctx, true);
                // Chapter metadata is copied only when -map_metadata did not mark chapters as set
                // by hand.
                copy_chapters(converter.input_files[o.chapters_input_file], of, o.metadata_chapters_manual == 0 ? 1 : 0);
                oc = (AVFormatContext)Marshal.PtrToStructure(of.ctx, typeof(AVFormatContext));
            }

            /* copy global metadata by default */
            if (o.metadata_global_manual == 0 && converter.nb_input_files != 0)
            {
                // By default the first input's global metadata is copied unless -map_metadata
                // marked global as set by hand.
                if (converter.input_files[0].ctx == IntPtr.Zero)
                {
                    return -1;
                } 
                AVFormatContext ic2 = (AVFormatContext)Marshal.PtrToStructure(converter.input_files[0].ctx, typeof(AVFormatContext));
                // DONT_OVERWRITE keeps keys that are already set on the output.
                AVUtil.av_dict_copy(out oc.metadata, ic2.metadata, AVUtil.AV_DICT_DONT_OVERWRITE);
                // A -t limit makes the input's duration tag wrong, so it is removed.
                if (o.recording_time != long.MaxValue)
                    AVUtil.av_dict_set(ref oc.metadata, "duration", null, 0);
                // creation_time is always removed from the copied tags.
                AVUtil.av_dict_set(ref oc.metadata, "creation_time", null, 0);
            } 
            /* copy metadata from the input files */
            if (o.metadata_streams_manual == 0)
            {
                // Each of this file's streams with an input source gets that stream's metadata,
                // without overwriting keys already set.
                for (i = of.ost_index; i < converter.nb_output_streams; i++)
                {
                    if (converter.output_streams[i].source_index >= 0)
                    {
                        tmpIS = converter.input_streams[converter.output_streams[i].source_index];
                        tmpOstStream = (AVStream)Marshal.PtrToStructure(converter.output_streams[i].st, typeof(AVStream));
                        AVUtil.av_dict_copy(out tmpOstStream.metadata, tmpIS.st.metadata, AVUtil.AV_DICT_DONT_OVERWRITE);
                        // A re-encoded stream loses the input's "encoder" tag, which would be
                        // wrong for the new encoding.
                        if (converter.output_streams[i].stream_copy == 0)
                        {
                            AVUtil.av_dict_set(ref tmpOstStream.metadata, "encoder", null, 0);
                        }
                        // The managed AVStream holding the new dictionary pointer is written back
                        // so the muxer sees it.
                        Marshal.StructureToPtr(tmpOstStream, converter.output_streams[i].st, true);
                    }
                } 
            }
            /* process manually set metadata */

            for (i = 0; i < o.nb_metadata; i++)
            {
                int index; 
                int meta_index = 0;
                int match_result;
                IntPtr mpptr = IntPtr.Zero;
                String stream_spec = null;
                // -metadata values have the form "key=value"; a missing '=' fails.
                index = o.metadata[i].u.str.IndexOf('=');
                if (index < 0)
                {
                    args = new object[1]; args[0] = string.Format("No '=' character in metadata string {0}." ,o.metadata[i].u.str);
                    Log.E(args);
                    return -1;
                }
                // An empty value becomes null in the set calls below, which deletes the key. For
                // example, "title=" removes title.
                spec = o.metadata[i].u.str.Substring(index + 1);
                // The option's specifier picks the target: g (or none) for global, s[:spec] for
                // streams, c[:index] for a chapter.
                if (parse_meta_type(o.metadata[i].specifier , out cMetaType, ref meta_index, ref stream_spec) == -1)
                {
                    return -1;
                }
                // Every output stream that matches the stream specifier gets the key; a bare "s"
                // matches all streams.
                if (cMetaType == 's')
                {
                    streams = new IntPtr[oc.nb_streams];
                    if (oc.nb_streams > 0)
                    {
                        Marshal.Copy(oc.streams, streams, 0, (int)oc.nb_streams);
                    } 
                    for (int stream_idx = 0; stream_idx < oc.nb_streams; stream_idx++)
                    {
                        if ((match_result = CMDUtils.check_stream_specifier(ref oc, streams[stream_idx], stream_spec)) > 0)
                        {
                            cur = (AVStream)Marshal.PtrToStructure(streams[stream_idx], typeof(AVStream));
                            // The key is the text before '=', and the result is written straight
                            // back to the native stream.
                            AVUtil.av_dict_set(ref cur.metadata, o.metadata[i].u.str.Substring(0, index), (!string.IsNullOrEmpty(spec) ? spec : null), 0);
                            Marshal.StructureToPtr(cur, streams[stream_idx], true);
                        }
                        else if (match_result < 0)
                        {
                            args = new object[1]; args[0] = "error parse_meta_type";
                            Log.E(args);
                            return -1;
                        } 
                    } 
                } 
                else
                {
                    // Global and chapter targets share the code below; 'p' is not handled here and
                    // falls into the invalid specifier error.
                    switch (cMetaType)
                    {
                        case 'g': 
                            mpptr = oc.metadata;
                            break;
                        case 'c':
                            // The chapter index must point to an existing output chapter, counting
                            // ones copied by copy_chapters.
                            if (meta_index < 0 || meta_index >=  oc.nb_chapters)
                            {
                                args = new object[1]; args[0] = string.Format("Invalid chapter index {0} in metadata specifier." ,meta_index);
                                Log.E(args);
                                return -1;
                            } 
                            
                            chapterpptr = Marshal.ReadIntPtr(oc.chapters, meta_index * IntPtr.Size);
                            ch = (AVChapter)Marshal.PtrToStructure(chapterpptr, typeof(AVChapter));
                            mpptr = ch.metadata;
                            break;
                        default:
                            args = new object[1]; args[0] = string.Format("Invalid metadata specifier {0}", o.metadata[i].specifier);
                            Log.E(args);
                            return -1;
                    }
                    // av_dict_set may replace the dictionary pointer, so it is stored back in the
                    // next step.
                    AVUtil.av_dict_set(ref mpptr, o.metadata[i].u.str.Substring(0, index), (!string.IsNullOrEmpty(spec) ? spec : null), 0);
                    // The global dictionary goes back into oc; a chapter's dictionary pointer is
                    // written into the native AVChapter at the offset of its metadata field.
                    if (cMetaType == 'g')
                        oc.metadata = mpptr;
                    else
                        Marshal.WriteIntPtr(Marshal.ReadIntPtr(oc.chapters, meta_index * IntPtr.Size), (int)Marshal.OffsetOf(typeof(AVChapter), "metadata"), mpptr);
                }
            }

            // Final write-back of oc into the native context; oc.pb, duration, max_delay and
            // metadata take effect only from here.
            Marshal.StructureToPtr(oc, of.ctx, true);
            return 0;
        }
        /// <summary>
        /// Parses a metadata specifier: "g", "s[:stream_spec]", "c[:index]" or "p[:index]"; empty
        /// or null means global. For example, "s:v:0" gives type 's' with stream_spec "v:0", and
        /// "c:2" gives type 'c' with index 2. It returns -1 for an unknown type letter, or an 's'
        /// followed by anything other than ':'.
        /// </summary>
        static int parse_meta_type(String arg, out char type, ref int index, ref String stream_spec)
        {
            if (!string.IsNullOrEmpty(arg))
            {
                int apos = 0;
                // type is set before validation, so it also holds the first character when -1 is
                // returned.
                type = arg[0];
                switch (arg[0])
                {
                    case 'g':
                        break;
                    case 's':
                        if (++apos < arg.Length && arg[apos] != ':')
                        {
                            Log.E(string.Format("Invalid metadata specifier {0}.",arg));
                            return -1;
                        }
                        // A bare "s" leaves an empty stream spec, which matches every stream.
                        stream_spec = apos < arg.Length && arg[apos] == ':' ? arg.Substring(apos + 1) : "";
                        break;
                    case 'c':
                    case 'p': 
                        // Without ":index" the index stays as the caller set it, 0 in every caller
                        // here.
                        if (++apos < arg.Length && arg[apos] == ':')
                            index=(int)CommonClass.ConvertToLong(arg.Substring(apos + 1), out apos , 0);
                        break;
                    default:
                        Log.E(string.Format("Invalid metadata type {0}.", arg[0]));
                        return -1;
                }
            }
            else
            {
                // The empty case counts as the global target.
                type = 'g';
            }
            return 0;
        }

        /// <summary>
        /// Appends to the output each input chapter that overlaps the output window. Chapters are
        /// shifted by the output start relative to the input's ts_offset and clipped to the
        /// recording length. It returns 0, -1 for a missing context, or ENOMEM. Chapters are
        /// assumed to be ordered by start, since the loop stops at the first one beyond the window.
        /// </summary>
        static int copy_chapters(InputFile ifile,OutputFile ofile, int copy_metadata)
        {
            if (ofile.ctx == IntPtr.Zero)
            {
                return -1;
            } 
            AVFormatContext avfc = (AVFormatContext)Marshal.PtrToStructure(ofile.ctx, typeof(AVFormatContext));
            if (ifile.ctx == IntPtr.Zero)
            {
                return -1;
            } 
            AVFormatContext avfcc = (AVFormatContext)Marshal.PtrToStructure(ifile.ctx, typeof(AVFormatContext));
                       
            // The pointer array is grown to fit every input chapter in addition to the current
            // ones; nb_chapters grows only as chapters are actually copied.
            IntPtr cptrest = AVUtil.av_realloc_f(avfc.chapters, avfcc.nb_chapters + avfc.nb_chapters, (uint)IntPtr.Size);
            if (cptrest == IntPtr.Zero)
                return (int)AVFormat.AVERROR_ENOMEM;
            avfc.chapters = cptrest;
                        
            IntPtr[] pChapters = new IntPtr[avfcc.nb_chapters];
            if (avfcc.nb_chapters > 0)
            {
                Marshal.Copy(avfcc.chapters, pChapters, 0, (int)avfcc.nb_chapters);
            }

            for (var i = 0; i < avfcc.nb_chapters; ++i)
            {
                IntPtr inchr = pChapters[i];
                // An unset output start counts as 0.
                long start_time = (ofile.start_time == long.MinValue) ? 0 : ofile.start_time;
                AVChapter inchrc = (AVChapter)Marshal.PtrToStructure(inchr, typeof(AVChapter));
                // ts_off is the output start in the chapter's time base. For example, start 0,
                // ts_offset -10,000,000 and time base 1/1000 give 10,000.
                long ts_off = AVUtil.av_rescale_q(start_time - ifile.ts_offset, AVUtil.AV_TIME_BASE_Q(), inchrc.time_base);
                // With no -t, rec_end stays long.MaxValue, so chapters are never clipped at the
                // end.
                long rec_end = (ofile.recording_time == long.MaxValue) ? long.MaxValue : AVUtil.av_rescale_q(ofile.recording_time, AVUtil.AV_TIME_BASE_Q(), inchrc.time_base);

                // A chapter that ends before the window starts is skipped.
                if (inchrc.end < ts_off) continue;
                // A chapter that starts after the window ends stops the loop.
                if (rec_end != long.MaxValue && inchrc.start > rec_end + ts_off) break;

                IntPtr outchrptr;
                // A zeroed native AVChapter is allocated, and the output context's chapter array
                // keeps its pointer.
                outchrptr= AVUtil.av_mallocz((uint)Marshal.SizeOf(typeof(AVChapter)));
                if (outchrptr == IntPtr.Zero)
                    return (int)AVFormat.AVERROR_ENOMEM;
                AVChapter outchrc = (AVChapter)Marshal.PtrToStructure(outchrptr, typeof(AVChapter));                
                outchrc.id = inchrc.id;
                outchrc.time_base = inchrc.time_base;
                // The start is shifted and clamped at 0, and the end is shifted and clipped to
                // rec_end. With ts_off 10,000, the chapter [5000, 20000] becomes [0, 10000].
                outchrc.start = (CommonClass.FFMAX(0, inchrc.start - ts_off));
                outchrc.end = (CommonClass.FFMIN(rec_end, inchrc.end - ts_off));
                if (copy_metadata != 0)
                {
                    AVUtil.av_dict_copy(out outchrc.metadata, inchrc.metadata, 0);
                }
                // fDeleteOld is false because the fresh zeroed memory has no old contents to free.
                Marshal.StructureToPtr(outchrc, outchrptr, false);                    
                IntPtr cur = avfc.chapters;
                // The pointer goes into the next free slot, and the managed count is raised at the
                // same moment.
                Marshal.WriteIntPtr(cur, (int)avfc.nb_chapters++ * IntPtr.Size, outchrptr);
            }
            // The grown array pointer and the new count reach the native context only through this
            // write-back.
            Marshal.StructureToPtr(avfc, ofile.ctx, true);
            return 0;
        }

        /// <summary>
        /// Binds one filtergraph output to a new output stream of the same media type: video or
        /// audio only. The stream has no input source and is linked both ways with the filter. The
        /// output is configured and its out_tmp is freed, which marks it as used. Stream copy and
        /// simple -filter or -filter_script options cannot be combined with it.
        /// </summary>
        static int init_output_filter(OutputFilter ofilter, OptionsContext o, ref AVFormatContext oc,VideoConvert converter)
        {
            OutputStream ost;
            AVFilterInOut fout = (AVFilterInOut)Marshal.PtrToStructure(ofilter.out_tmp, typeof(AVFilterInOut));
            AVFilterContext fifo = (AVFilterContext)Marshal.PtrToStructure(fout.filter_ctx, typeof(AVFilterContext));
            String msg;
            object[] args;
            // The pad's media type decides which kind of output stream is created.
            switch (AVFilterDll.avfilter_pad_get_type(fifo.output_pads, fout.pad_idx))
            {
                case AVMediaType.AVMEDIA_TYPE_VIDEO:
                    if (new_video_stream(o, ref oc, -1, out ost,converter) == -1)
                        return -1;
                    break;
                case AVMediaType.AVMEDIA_TYPE_AUDIO:
                    if (new_audio_stream(o, ref oc, -1, out ost,converter) == -1)
                        return -1;
                    break;
                default:
                    args = new object[1]; args[0] = "Only video and audio filters are supported currently.";
                    Log.E(args);
                    return -1;
            }
            // The new stream is marked as fed by the filtergraph and not by an input stream.
            ost.source_index = -1;
            ost.filter = ofilter;

            ofilter.ost = ost;

            // "-c copy" chosen for this stream cannot work, since its data comes from a filter.
            if (ost.stream_copy != 0)
            {
                args = new object[1]; args[0] = string.Format("Streamcopy requested for output stream {0}:{1}, which is fed from a complex filtergraph. Filtering and streamcopy cannot be used together.",ost.file_index , ost.index);
                Log.E(args);
                return -1;
            }
            // avfilter is set for encoded streams. A simple filter on such a stream conflicts with
            // the complex graph feeding it.
            if (ost.avfilter != null)
            {
                if (ost.filters != null || ost.filters_script != null)
                {
                    msg = ost.filters != null ? "-vf/-af/-filter" : "-filter_script";
                    args = new object[1]; args[0] = string.Format("{0} '{1}' was specified through the {2} option for output stream {3}:{4}, which is fed from a complex filtergraph.{5} and -filter_complex cannot be used together for the same stream.",
                                                        ost.filters != null ? "Filtergraph" : "Filtergraph script",
                                                        ost.filters != null ? ost.filters : ost.filters_script,
                                                        msg, ost.file_index, ost.index, msg);
                    Log.E(args);
                    return -1;
                }
            }
            // The filter's output end is configured against the converter's output files.
            if (FFMpegFilter.configure_output_filter(ofilter.graph, ofilter, ref fout,converter.output_files,converter.converttask) < 0)
            {
                args = new object[1]; args[0] = "Error configure_output_filter.";
                Log.E(args);
                return -1;
            }
            // Freeing out_tmp clears it, so later output files skip this filter output.
            AVFilterDll.avfilter_inout_free(ref ofilter.out_tmp);
            return 0;
        }
        /// <summary>
        /// Data streams can only be stream-copied; choosing an encoder for one fails after the
        /// stream has been created.
        /// </summary>
        static int new_data_stream(OptionsContext o, ref AVFormatContext oc, int source_index, out OutputStream ost,VideoConvert converter)
        {
            if (new_output_stream(o, ref oc, AVMediaType.AVMEDIA_TYPE_DATA, source_index, out ost, converter)==-1)
            {
                return -1;
            } 
            if (ost.stream_copy == 0)
            {
                Log.E("Data stream encoding not supported yet (only streamcopy)");
                return -1;
            } 
            return 0;      
        }
        /// <summary>
        /// Attachment streams are always copied and marked finished at once, since no packets are
        /// encoded for them.
        /// </summary>
        static int new_attachment_stream(OptionsContext o, ref AVFormatContext oc, int source_index, out OutputStream ost, VideoConvert converter)
        {
            if (new_output_stream(o, ref oc, AVMediaType.AVMEDIA_TYPE_ATTACHMENT, source_index, out ost, converter)==-1)
            {
                return -1;
            } 
            ost.stream_copy = 1;
            ost.finished = OSTFinished.ENCODER_FINISHED;
            return 0;
        }
        /// <summary>
        /// Creates a native output stream and its OutputStream and registers them in the converter.
        /// It sets the media type, picks an encoder or stream copy, allocates the encoder context
        /// and builds per-stream encoder options. It then applies per-stream settings such as frame
        /// limit, copy_prior_start, bitstream filters, codec tag, qscale and global header. When
        /// source_index ≥ 0 it binds the input stream and un-discards it. The managed enc_context
        /// and st are written back at the end.
        /// </summary>
        static int new_output_stream(OptionsContext o, ref AVFormatContext oc,AVMediaType type,int source_index, out OutputStream ost, VideoConvert converter)
        {
            IntPtr i = AVFormatDll.avformat_new_stream(ref oc, IntPtr.Zero);
            ost = null;
            // avformat_new_stream appended the stream, so its index within this file is the new
            // count minus one.
            int idx = (int)oc.nb_streams - 1;
            int ret = 0;
            String bsfs = null, next = null, codec_tag = null;
            IntPtr chain = IntPtr.Zero;
            double qscale = -1;

            if (i == IntPtr.Zero)
            {
                Log.E("Could not alloc stream.");
                return -1;
            } 
            int index;
            index = 0;
            AVStream st = (AVStream)Marshal.PtrToStructure(i, typeof(AVStream));
           
            // -streamid values are taken by position: the n-th stream of the file gets the n-th
            // id, if one was given.
            if (oc.nb_streams - 1 < o.nb_streamid_map)
            {
                st.id = o.streamid_map[oc.nb_streams - 1];
                Marshal.StructureToPtr(st, i, true);
            }

            ost = new OutputStream();
            if (ost == null)
            {
                Log.E("Error new OutputStream.");
                return -1;
            }
            if (converter.output_streams == null) converter.output_streams = new List<OutputStream>();
            converter.output_streams.Add(ost);
            converter.nb_output_streams++;
            // OpenOutputFile has already counted this file, so nb_output_files - 1 is its index.
            ost.file_index = converter.nb_output_files - 1;
            ost.index = idx;

            AVCodecContext avcodec = (AVCodecContext)Marshal.PtrToStructure(st.codec, typeof(AVCodecContext));
            // The media type is written into the native codec context before choose_encoder.
            // Specifier matching reads the native stream, so "c:v" can match only once the type is
            // set.
            avcodec.codec_type = type;
            ost.st = i;
            Marshal.StructureToPtr(avcodec, st.codec, true);
            // choose_encoder may set codec_id on the managed copy, which is then written back.
            if (choose_encoder(o, ref oc, ost, ref avcodec) == -1)
                return -1;
            Marshal.StructureToPtr(avcodec, st.codec, true);

            // For stream copy ost.enc is zero and the context is allocated without a codec.
            ost.enc_ctx = AVCodecDll.avcodec_alloc_context3(ost.enc);
            if (ost.enc_ctx == IntPtr.Zero) 
            {
                Log.E("Error allocating the encoding context.");
                return -1;
            }
            AVCodecContext enc_context = (AVCodecContext)Marshal.PtrToStructure(ost.enc_ctx, typeof(AVCodecContext));
            enc_context.codec_type = type;

            AVCodec avc = new AVCodec();

            // benc means an encoder was found; its options are then filtered by its id and class.
            if (ost.benc)
            {
                IntPtr p = IntPtr.Zero;
                String preset = null;
                String line;
                int matched;
                avc = (AVCodec)Marshal.PtrToStructure(ost.enc, typeof(AVCodec));
                // Only the codec options meant for this stream and encoder are kept as
                // encoder_opts.
                ost.encoder_opts = CMDUtils.filter_codec_opts(o.g.codec_opts, avc.id, ref oc, ref st, ost.enc);

                for (index = 0; index < o.nb_presets; ++index)
                {
                    String fpresetss = o.presets[index].specifier;
                    if ((matched = CMDUtils.check_stream_specifier(ref oc, ref st, fpresetss)) > 0)
                        preset = o.presets[index].u.str;
                    else if (matched < 0)
                    {
                        Log.E("error presets");
                        return -1;
                    }
                }
                String fpreset = Marshal.PtrToStringAnsi(avc.name);

                if (!string.IsNullOrEmpty(preset))
                {
                    if ((ret = get_preset_file_2(preset, fpreset, ref p)) == 0)
                    {
                        AVIOContext avioCtx = (AVIOContext)Marshal.PtrToStructure(p, typeof(AVIOContext));
                        do
                        {
                            if (get_line(ref avioCtx, out line)==-1)
                            {
                                return -1;
                            }
                            if (line[0] == 0 || line[0] == '#')
                            {
                                AVUtil.av_free(line);
                                continue;
                            } 
                            index = line.IndexOf('=');
                            if (index < 0)
                            {
                                Log.E("Invalid line found in the preset file.");
                                return -1;
                            }
                            StringBuilder n = new StringBuilder(line);
                            n[index] = '\0';
                            line = n.ToString();
                            String value = line.Substring(index + 1);

                            AVUtil.av_dict_set(ref ost.encoder_opts, line, value, AVUtil.AV_DICT_DONT_OVERWRITE);
                            AVUtil.av_free(line);
                        } while (avioCtx.eof_reached == 0);
                        AVFormatDll.avio_close(p);
                    } 
                }

                if (ret != 0)
                {
                    Log.E(string.Format("Preset {0} specified for stream {1}:{2}, but could not be opened." ,preset,ost.file_index,ost.index));
                    return -1;
                } 
            } else {
                    AVCodec am = new AVCodec();
                    // Without an encoder the options are filtered with no codec id, so only
                    // generic keys that match the specifier remain.
                    ost.encoder_opts = CMDUtils.filter_codec_opts(o.g.codec_opts, AVCodecID.AV_CODEC_ID_NONE, ref oc, ref st, ref am, false);
            }
            // long.MaxValue means no frame limit unless -frames matched this stream.
            ost.max_frames = long.MaxValue;
            for (index = 0; index < o.nb_max_frames; index++)
            {
                String max_frames = o.max_frames[index].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref oc, ref st, max_frames)) > 0)
                    ost.max_frames = o.max_frames[index].u.i64;
                else if (ret < 0)
                {
                    Log.E("error max_frames");
                    return -1;
                }
            }
            for (index = 0; index < o.nb_max_frames; index++)
            {
                String max_frames = o.max_frames[index].specifier;
                if (max_frames[0] == 0 && type != AVMediaType.AVMEDIA_TYPE_VIDEO)
                {
                    Log.E("Applying unspecific -frames to non video streams, maybe you meant -vframes ?");
                    break;
                } 
            }
            // -1 leaves copy_prior_start unset unless the option matched.
            ost.copy_prior_start = -1;
            for (index = 0; index < o.nb_copy_prior_start; index++)
            {
                String copy_prior_start = o.copy_prior_start[index].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref oc, ref st, copy_prior_start)) > 0)
                    ost.copy_prior_start = o.copy_prior_start[index].u.i;
                else if (ret < 0)
                {
                    Log.E("error copy_prior_start");
                    return -1;
                }
            } 
            // The last matching -bsf value is kept; it may list several filters separated by
            // commas.
            for (index = 0; index < o.nb_bitstream_filters; index++)
            {
                String bsfsttl = o.bitstream_filters[index].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref oc, ref st, bsfsttl)) > 0)
                    bsfs = o.bitstream_filters[index].u.str;
                else if (ret < 0)
                {
                    Log.E("error bitstream_filters");
                    return -1;
                }
            } 
            // Each comma-separated name becomes a bitstream filter context linked after the
            // previous one; the first is stored in ost.bitstream_filters. For example, "a,b" gives
            // a then b.
            while (!string.IsNullOrEmpty(bsfs))
            {
                index = bsfs.IndexOf(',');
                next = null;
                if (index >= 0)
                {
                    // A NUL replaces the comma, so the native init sees only the first name; next
                    // holds the rest of the list.
                    StringBuilder n = new StringBuilder(bsfs);
                    n[index] = '\0';
                    bsfs = n.ToString();
                    next = bsfs.ToString().Substring(index + 1);
                }
                // An unknown filter name fails the whole stream.
                IntPtr p = AVCodecDll.av_bitstream_filter_init(bsfs);
                if (p == IntPtr.Zero)
                {
                    Log.E(string.Format("Unknown bitstream filter {0}" ,bsfs));
                    return -1;
                }
                AVBitStreamFilterContext avbsf;
                // The previous context's next field is set on its native struct, which builds the
                // chain in order.
                if (chain != IntPtr.Zero)
                {
                    avbsf = (AVBitStreamFilterContext)Marshal.PtrToStructure(chain, typeof(AVBitStreamFilterContext));
                    avbsf.next = p;
                    Marshal.StructureToPtr(avbsf, chain, true);
                } 
                else
                {
                    ost.bitstream_filters = p;
                }
                chain = p;
                bsfs = next;
            }
            for (index = 0; index < o.nb_codec_tags; index++)
            {
                String codec_tags = o.codec_tags[index].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref oc, ref st, codec_tags)) > 0)
                    codec_tag = o.codec_tags[index].u.str;
                else if (ret < 0)
                {
                    Log.E("error codec_tags");
                    return -1;
                }
            }
            uint lcoal;
            // The tag is numeric when fully parsed; otherwise its first four characters are read
            // little-endian. For example, "avc1" becomes 0x31637661.
            if (!string.IsNullOrEmpty(codec_tag))
            {
                index = 0;
                lcoal = (uint)CommonClass.ConvertToLong(codec_tag, out index , 0);
                if (index != 0)
                {
                    lcoal = AVUtil.AV_RL32(codec_tag);
                }
                enc_context.codec_tag = lcoal;
            } 
            // The last matching -q value wins; -1 means none was given.
            for (index = 0; index < o.nb_qscale; index++)
            {
                String qscale1 = o.qscale[index].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref oc, ref st, qscale1)) > 0)
                    qscale = o.qscale[index].u.dbl;
                else if (ret < 0)
                {
                    Log.E("error qscale");
                    return -1;
                }
            }
            // A quality scale ≥ 0 turns on fixed-quality mode, and global_quality is q multiplied
            // by FF_QP2LAMBDA.
            if (qscale >= 0)
            {
                enc_context.flags |= AVUtil.CODEC_FLAG_QSCALE;
                enc_context.global_quality = (int)(FF_QP2LAMBDA * qscale);
            } 
            AVOutputFormat avo = (AVOutputFormat)Marshal.PtrToStructure(oc.oformat, typeof(AVOutputFormat));
            // Muxers that need global headers make the encoder put them in extradata.
            if ((avo.flags & AVFormat.AVFMT_GLOBALHEADER) != 0)
            {
                enc_context.flags |= AVUtil.CODEC_FLAG_GLOBAL_HEADER;
            } 
            // Scaler flags are read from the group's sws context.
            AVUtil.av_opt_get_int(o.g.sws_opts, "sws_flags", 0,out ost.sws_flags);
            AVUtil.av_dict_copy(out ost.swr_opts,o.g.swr_opts,0);
            // Encoders with exactly 24 bits per sample also tell the resampler to output 24-bit
            // samples.
            if (ost.benc && AVCodecDll.av_get_exact_bits_per_sample(avc.id) == 24)
            {
                AVUtil.av_dict_set(ref ost.swr_opts, "output_sample_bits", "24", 0);
            } 
            AVUtil.av_dict_copy(out ost.resample_opts,o.g.resample_opts, 0);
            ost.source_index = source_index;
            // Mapping an input stream clears its discard state and applies the user's -discard
            // level, AVDISCARD_NONE by default.
            if (source_index >=  0)
            {
                ost.sync_ist = converter.input_streams[source_index];
                converter.input_streams[source_index].discard = 0;
                converter.input_streams[source_index].st.discard = (AVDiscard)converter.input_streams[source_index].user_set_discard;
            } 
            // long.MinValue marks that no packet has been muxed yet.
            ost.last_mux_dts = long.MinValue;

            // Edits to the encoder context and stream made in this method take effect only here,
            // so settings are lost on the early returns above.
            Marshal.StructureToPtr(enc_context, ost.enc_ctx, true);
            Marshal.StructureToPtr(st, ost.st, true);
            return 0;
        }

        /// <summary>
        /// Video-specific setup after new_output_stream. Frame rate, aspect ratio and filter
        /// options apply in every case. For encoded streams it also handles size, pixel format,
        /// quant matrices, rate-control overrides, PSNR, passes, log file, forced key frames,
        /// force_fps, field order and the filter string. For copied streams only
        /// copy_initial_nonkeyframes is read. Copied streams with filters fail at the end.
        /// </summary>
        static int new_video_stream(OptionsContext o, ref AVFormatContext oc, int source_index, out OutputStream ost,VideoConvert converter)
        {
            int ret = 0,cThree = 0;
            int do_pass = 0;
            String[] tokens;
            String frame_rates = null;
            String frame_aspect_ratio = null;
            object[] args;

            // The generic stream and encoder are created first; every specifier below is matched
            // against the new stream.
            if (new_output_stream(o, ref oc, AVMediaType.AVMEDIA_TYPE_VIDEO, source_index, out ost, converter) == -1)
                return -1;
            int rcred;
            rcred = 0;
            
            for (int j = 0; j < o.nb_frame_rates; j++)
            {
                String specifier = o.frame_rates[j].specifier;
                if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                {
                    frame_rates = o.frame_rates[j].u.str;
                }
                else if (cThree < 0)
                {
                    Log.E("error frame_rates");
                    return -1;
                }
            }
            // The frame rate is parsed into ost.frame_rate for both encoding and copying.
            if (!string.IsNullOrEmpty(frame_rates) && AVUtil.av_parse_video_rate(ref ost.frame_rate, frame_rates) < 0)
            {
                Log.E(string.Format("Invalid framerate value: {0}.", frame_rates));
                return -1;
            }
            for (int k = 0; k < o.nb_frame_aspect_ratios; ++k)
            {
                String specifier = o.frame_aspect_ratios[k].specifier;
                if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                {
                    frame_aspect_ratio = o.frame_aspect_ratios[k].u.str;
                }
                else if (cThree < 0)
                {
                    Log.E("error frame_aspect_ratios");
                    return -1;
                }
            }

            if (!string.IsNullOrEmpty(frame_aspect_ratio))
            {
                AVRational ratio = new AVRational();
                // Ratios are parsed with a limit of 255 and must be positive. For example, "16:9"
                // gives 16/9, and "1.7777" is turned into a close fraction.
                if (AVUtil.av_parse_ratio(ref ratio, frame_aspect_ratio, 255, 0, IntPtr.Zero) < 0 || ratio.num <= 0 || ratio.den <= 0)
                {
                    Log.E(string.Format("Invalid aspect ratio: {0}", frame_aspect_ratio));
                    return -1;
                }
                ost.frame_aspect_ratio = ratio;
            } 
            int xx;
            // Filter script and filter text are both collected here; get_ost_filters rejects
            // having both.
            for (xx = 0; xx < o.nb_filter_scripts; xx++)
            {
                String funksn = o.filter_scripts[xx].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref oc, ost.st, funksn)) > 0)
                    ost.filters_script = o.filter_scripts[xx].u.str;
                else if (ret < 0) return -1;
            } 
            for (xx = 0; xx < o.nb_filters; xx++)
            {
                String ukpn = o.filters[xx].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref oc, ost.st, ukpn)) > 0)
                    ost.filters = o.filters[xx].u.str;
                else if (ret < 0)
                {
                    Log.E("error filters");
                    return -1;
                }
            }

            // Everything in this block affects only the encoder, so stream copy skips it.
            if (ost.stream_copy == 0)
            {
                String frame_sizes = null;
                String frame_pix_fmt1 = null;
                String intra_matrix1 = null;
                String chroma_intra_matrix1 = null;
                String inter_matrix1 = null;
                String rc_override1 = null;
                for (xx = 0; xx < o.nb_frame_sizes; xx++)
                {
                    String specifier = o.frame_sizes[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        frame_sizes = o.frame_sizes[xx].u.str;
                    else if (cThree < 0)
                    {
                        Log.E("error frame_sizes");
                        return -1;
                    }
                } 
                AVCodecContext enc_ctx = (AVCodecContext)Marshal.PtrToStructure(ost.enc_ctx, typeof(AVCodecContext));
                // Size text such as "1280x720" sets the encoder's width and height.
                if (!string.IsNullOrEmpty(frame_sizes) && AVUtil.av_parse_video_size(ref enc_ctx.width, ref enc_ctx.height, frame_sizes) < 0)
                {
                    Log.E(string.Format("Invalid frame size:{0}" ,frame_sizes));
                    return -1;
                } 
                // The converter-wide bits per raw sample is copied to every encoded video stream.
                enc_ctx.bits_per_raw_sample = converter.frame_bits_per_raw_sample;
                for (xx = 0; xx < o.nb_frame_pix_fmts; xx++)
                {
                    String specifier = o.frame_pix_fmts[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        frame_pix_fmt1 = o.frame_pix_fmts[xx].u.str;
                    else if (cThree < 0)
                    {
                        Log.E("error frame_pix_fmts");
                        return -1;
                    }
                } 
                // A leading '+' means the encoder must keep the given pixel format. For example,
                // "+yuv420p" sets keep_pix_fmt and yuv420p, while "+" alone keeps the format
                // without naming one.
                if (!string.IsNullOrEmpty(frame_pix_fmt1) && frame_pix_fmt1[0] == '+') {
                    ost.keep_pix_fmt = 1;
                    frame_pix_fmt1 = frame_pix_fmt1.Substring(1);
                    if (frame_pix_fmt1.Length == 0)
                        frame_pix_fmt1 = string.Empty;
                } 
                // An unknown name returns AV_PIX_FMT_NONE, which is stored and then reported as an
                // error.
                if (!string.IsNullOrEmpty(frame_pix_fmt1)  && (enc_ctx.pix_fmt = AVUtil.av_get_pix_fmt(frame_pix_fmt1)) == AVPixelFormat.AV_PIX_FMT_NONE)
                {
                    Log.E(string.Format("Unknown pixel format requested:{0}",frame_pix_fmt1));
                    return -1;
                } 

                // The stream's sample aspect ratio follows the encoder context's value.
                AVStream avSt = (AVStream)Marshal.PtrToStructure(ost.st, typeof(AVStream));
                avSt.sample_aspect_ratio = enc_ctx.sample_aspect_ratio;
                Marshal.StructureToPtr(avSt, ost.st, true);

                // Intra-only mode sets gop_size to 0.
                if (converter.intra_only !=  0)
                {
                    enc_ctx.gop_size = 0;
                } 

                for (xx = 0; xx < o.nb_intra_matrices; xx++)
                {
                    String specifier = o.intra_matrices[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        intra_matrix1 = o.intra_matrices[xx].u.str;
                    else if (cThree < 0)
                    {
                        Log.E("error intra_matrices");
                        return -1;
                    }
                }
                if (!string.IsNullOrEmpty(intra_matrix1))
                {
                    // A matrix is 64 coefficients of 16 bits each (128 bytes), allocated zeroed
                    // and then filled by parse_matrix_coeffs.
                    if ((enc_ctx.intra_matrix = AVUtil.av_mallocz(64 * 2)) == IntPtr.Zero)
                    {
                        Log.E("Could not allocate memory for intra matrix.");
                        return -1;
                    }
                    if (parse_matrix_coeffs(enc_ctx.intra_matrix, intra_matrix1) == -1)
                    {
                        return -1;
                    }
                } 
                for (xx = 0; xx < o.nb_chroma_intra_matrices; xx++)
                {
                    String specifier = o.chroma_intra_matrices[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        chroma_intra_matrix1 = o.chroma_intra_matrices[xx].u.str;
                    else if (cThree < 0)
                    {
                        Log.E("error chroma_intra_matrices");
                        return -1;
                    }
                } 
                if (!string.IsNullOrEmpty(chroma_intra_matrix1))
                {
                    IntPtr p = AVUtil.av_mallocz(64 * 2);
                    if (p == IntPtr.Zero)
                    {
                        Log.E("Could not allocate memory for intra matrix.");
                        return -1;
                    }
                    // The chroma matrix is set through the accessor, then filled.
                    AVCodecDll.av_codec_set_chroma_intra_matrix(ref enc_ctx, p);
                    if (parse_matrix_coeffs(p, chroma_intra_matrix1) == -1)
                    {
                        return -1;
                    }
                } 

                for (xx = 0; xx < o.nb_inter_matrices; xx++)
                {
                    String specifier = o.inter_matrices[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        inter_matrix1 = o.inter_matrices[xx].u.str;
                    else if (cThree < 0)
                    {
                        Log.E("error inter_matrices");
                        return -1;
                    }
                }
                if (!string.IsNullOrEmpty(inter_matrix1))
                {
                    if ((enc_ctx.inter_matrix = AVUtil.av_mallocz(64 * 2)) == IntPtr.Zero)
                    {
                        Log.E("Could not allocate memory for inter matrix.");
                        return -1;
                    }
                    if (parse_matrix_coeffs(enc_ctx.inter_matrix, inter_matrix1) == -1)
                    {
                        return -1;
                    }
                } 
                for (xx = 0; xx < o.nb_rc_overrides; xx++)
                {
                    String specifier = o.rc_overrides[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        rc_override1 = o.rc_overrides[xx].u.str;
                    else if (cThree < 0)
                    {
                        Log.E("error rc_overrides");
                        return -1;
                    }
                }
                // The rc_override text is "start,end,q" entries separated by '/'. Each entry
                // appends a 16-byte record of start frame, end frame, qscale and quality factor.
                // For example, "0,100,20/101,200,-50" gives qscale 20 for frames 0–100 and a
                // factor of 0.5 for 101–200.
                while (!string.IsNullOrEmpty(rc_override1))
                {
                    int start, end, q;
                    q = 0;
                    // Only the text before the first '/' is parsed in each pass; it must have
                    // exactly three fields.
                    tokens = rc_override1.Split('/')[0].Split(',');
                    if ((tokens != null) && (tokens.Length != 3))
                    {
                        System.Console.Write("error parsing rc_override\n");
                        return -1;
                    }
                    if (!int.TryParse(tokens[0], NumberStyles.Number, CultureInfo.InvariantCulture, out start))
                    {
                        System.Console.Write("error parsing rc_override\n");
                        return -1;
                    }
                    if (!int.TryParse(tokens[1], NumberStyles.Number, CultureInfo.InvariantCulture, out end))
                    {
                        System.Console.Write("error parsing rc_override\n");
                        return -1;
                    }
                    if (!CommonClass.atoi(tokens[2], ref q))
                    {
                        System.Console.Write("error parsing rc_override\n");
                        return -1;
                    }

                    // The array is reallocated one record larger for every entry.
                    enc_ctx.rc_override = AVUtil.av_realloc(enc_ctx.rc_override, (uint)(Marshal.SizeOf(typeof(RcOverride)) * (rcred + 1)));
                    // rco points at the new record, rcred records from the start of the array.
                    IntPtr rco = (IntPtr)((long)(IntPtr)enc_ctx.rc_override + Marshal.SizeOf(typeof(RcOverride)) * rcred);
                    Marshal.WriteInt32(rco, start);
                    Marshal.WriteInt32((IntPtr)((long)(IntPtr)rco + 4), end);
                    // A positive q gives a fixed qscale with a quality factor of 1.0.
                    if (q > 0)
                    {
                        Marshal.WriteInt32((IntPtr)((long)(IntPtr)rco + 8), q);
                        Marshal.WriteInt32((IntPtr)((long)(IntPtr)rco + 12), BitConverter.ToInt32(BitConverter.GetBytes((float)1),0));
                    }
                    else
                    {
                        // q ≤ 0 gives qscale 0 and a factor of -q/100. For example, -50 gives 0.5;
                        // the float's bits are written as an int.
                        Marshal.WriteInt32((IntPtr)((long)(IntPtr)rco + 8), 0);
                        Marshal.WriteInt32((IntPtr)((long)(IntPtr)rco + 12),BitConverter.ToInt32(BitConverter.GetBytes(-q / 100f),0));
                    }
                    rcred++;
                    // The loop ends after the last entry, when no '/' is left.
                    int slashCount = rc_override1.IndexOf('/');
                    if (slashCount < 0 || slashCount >= rc_override1.Length)
                        break;
                    else
                    {
                        rc_override1 = rc_override1.Substring(slashCount + 1);
                    }

                } 
                // The count must match the number of records written.
                enc_ctx.rc_override_count = rcred;
                if (converter.do_psnr != 0)
                {
                    enc_ctx.flags |= AVUtil.CODEC_FLAG_PSNR;
                } 
                for (xx = 0; xx < o.nb_pass; xx++)
                {
                    String specifier = o.pass[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0) 
                    {
                        do_pass = o.pass[xx].u.i;
                    } 
                    else if (cThree < 0)
                    {
                        Log.E("error pass");
                        return -1;
                    }
                } 
                // The pass value is a bitmask: 1 selects pass 1, 2 selects pass 2, 3 selects both.
                // Flag 32 is libavutil's AV_DICT_APPEND, so "+pass1" is added to any existing
                // flags value.
                if (do_pass != 0)
                {
                    if ((do_pass & 1) != 0)
                    {
                        enc_ctx.flags |= AVUtil.CODEC_FLAG_PASS1;
                        AVUtil.av_dict_set(ref ost.encoder_opts, "flags", "+pass1", 32);
                    } 
                    if ((do_pass & 2) != 0)
                    {
                        enc_ctx.flags |= AVUtil.CODEC_FLAG_PASS2;
                        AVUtil.av_dict_set(ref ost.encoder_opts, "flags", "+pass2", 32);
                    }
                } 
                for (xx = 0; xx < o.nb_passlogfiles; xx++)
                {
                    String specifier = o.passlogfiles[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        ost.logfile_prefix = o.passlogfiles[xx].u.str;
                    else if(cThree < 0){
                        Log.E("error passlogfiles");
                        return -1;
                    }
                } 
                // The prefix is stored as a new string copy.
                if (!string.IsNullOrEmpty(ost.logfile_prefix))
                {
                    if ((ost.logfile_prefix = new StringBuilder(ost.logfile_prefix).ToString()) == null)
                    {
                        args = new object[1]; args[0] = "error logfile_prefix";
                        Log.E(args);
                        return -1; 
                    } 
                } 
                for (xx = 0; xx < o.nb_forced_key_frames; xx++)
                {
                    String specifier = o.forced_key_frames[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        ost.forced_keyframes = o.forced_key_frames[xx].u.str;
                    else if(cThree < 0){
                        args = new object[1]; args[0] = "error forced_key_frames";
                        Log.E(args);
                        return -1;
                    }
                }
                // The forced key frame expression is kept as text and read later.
                if (!string.IsNullOrEmpty(ost.forced_keyframes))
                {
                    ost.forced_keyframes = new StringBuilder(ost.forced_keyframes).ToString();
                }
                for (xx = 0; xx < o.nb_force_fps; xx++)
                {
                    String specifier = o.force_fps[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        ost.force_fps = o.force_fps[xx].u.i;
                    else if(cThree < 0){
                        args = new object[1]; args[0] = "error force_fps";
                        Log.E(args);
                        return -1;
                    }
                } 
                // -1 leaves field order unset unless -top matched.
                ost.top_field_first = -1;
                for (xx = 0; xx < o.nb_top_field_first; xx++)
                {
                    String specifier = o.top_field_first[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        ost.top_field_first = o.top_field_first[xx].u.i;
                    else if(cThree < 0){
                        args = new object[1]; args[0] = "error top_field_first";
                        Log.E(args);
                        return -1;
                    }
                } 
                // ost.avfilter receives the filter graph text: the script's contents, the -filter
                // text, or "null" when none was given.
                if (get_ost_filters(o, ref oc, ost,out ost.avfilter,converter.nb_output_files) == -1)
                {
                    return -1;
                }
                // A null result means the filter script could not be read.
                if (ost.avfilter == null)
                {
                    args = new object[1]; args[0] = "error logfile_prefix";
                    Log.E(args);
                    return -1; 
                } 
                // All encoder settings above reach the native context only here.
                Marshal.StructureToPtr(enc_ctx, ost.enc_ctx, true);
            } else {
                // Copied streams can still keep the non-key frames before the first key frame.
                for (xx = 0; xx < o.nb_copy_initial_nonkeyframes; xx++)
                {
                    String specifier = o.copy_initial_nonkeyframes[xx].specifier;
                    if ((cThree = CMDUtils.check_stream_specifier(ref oc, ost.st, specifier)) > 0)
                        ost.copy_initial_nonkeyframes = o.copy_initial_nonkeyframes[xx].u.i;
                    else if(cThree < 0){
                        args = new object[1]; args[0] = "error copy_initial_nonkeyframes";
                        Log.E(args);
                        return -1;
                    }
                }
            }
            // Filters and stream copy cannot be combined.
            if (ost.stream_copy != 0 && check_streamcopy_filters(o, ref oc, ost, AVMediaType.AVMEDIA_TYPE_VIDEO) == -1)
            {
                return - 1;
            }   
            return 0;
        }
        /// <summary>
        /// Audio-specific setup after new_output_stream. Filter options are always read. Encoded
        /// streams get channels, sample format, sample rate, apad and the filter string, and
        /// -map_channel entries build audio_channels_map. Copied streams with filters fail at the
        /// end.
        /// </summary>
        static int new_audio_stream(OptionsContext o, ref AVFormatContext oc, int source_index, out OutputStream ost, VideoConvert converter)
        {
            int ret,apos;
            if (new_output_stream(o, ref oc, AVMediaType.AVMEDIA_TYPE_AUDIO, source_index, out ost, converter) == -1)
            {
                return -1;
            }
            // Managed copy of the encoder context; it is written back before get_ost_filters.
            AVCodecContext avctxSt = (AVCodecContext)Marshal.PtrToStructure(ost.enc_ctx, typeof(AVCodecContext));
            avctxSt.codec_type = AVMediaType.AVMEDIA_TYPE_AUDIO;
            int xx;
            for (xx = 0; xx < o.nb_filter_scripts; xx++)
            {
                String afilter = o.filter_scripts[xx].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref oc, ost.st, afilter)) > 0)
                    ost.filters_script = o.filter_scripts[xx].u.str;
                else if (ret < 0) {
                    Log.E("error MATCH_PER_STREAM_OPT filter_scripts");
                    return -1;
                }
            } 
            for (xx = 0; xx < o.nb_filters; xx++)
            {
                String foptfilterp = o.filters[xx].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref oc, ost.st, foptfilterp)) > 0)
                    ost.filters = o.filters[xx].u.str;
                else if (ret < 0){
                    Log.E("error MATCH_PER_STREAM_OPT filters");
                    return -1;
                }
            }

            // Format settings and channel mapping apply only when encoding.
            if (ost.stream_copy == 0)
            {
                String sample_fmt = null;
                // Channel count, sample format and rate each use the last matching value.
                for (xx = 0; xx < o.nb_audio_channels; xx++)
                {
                    String ocstrp = o.audio_channels[xx].specifier;
                    if ((ret = CMDUtils.check_stream_specifier(ref oc, ost.st, ocstrp)) > 0)
                        avctxSt.channels = o.audio_channels[xx].u.i;
                    else if (ret < 0){
                        Log.E("error MATCH_PER_STREAM_OPT audio_channels");
                        return -1;
                    }
                } 
                for (xx = 0; xx < o.nb_sample_fmts; xx++)
                {
                    String foptsampfmt = o.sample_fmts[xx].specifier;
                    if ((ret = CMDUtils.check_stream_specifier(ref oc, ost.st, foptsampfmt)) > 0)
                        sample_fmt = o.sample_fmts[xx].u.str;
                    else if (ret < 0){
                        Log.E("error MATCH_PER_STREAM_OPT sample_fmts");
                        return -1;
                    }
                } 
                // An unknown sample format name returns AV_SAMPLE_FMT_NONE, which is stored and
                // reported as an error.
                if (!string.IsNullOrEmpty(sample_fmt) && (avctxSt.sample_fmt = AVUtil.av_get_sample_fmt(sample_fmt)) == AVSampleFormat.AV_SAMPLE_FMT_NONE)
                {
                    Log.E(string.Format("Invalid sample format '{0}'",sample_fmt));
                    return -1;
                } 
                for (xx = 0; xx < o.nb_audio_sample_rate; xx++)
                {
                    String fopta = o.audio_sample_rate[xx].specifier;
                    if ((ret = CMDUtils.check_stream_specifier(ref oc, ost.st, fopta)) > 0)
                        avctxSt.sample_rate = o.audio_sample_rate[xx].u.i;
                    else if (ret < 0){
                        Log.E("error MATCH_PER_STREAM_OPT audio_sample_rate");
                        return -1;
                    }
                } 
                // Written back before filter setup, so later code reading the native encoder
                // context sees these values.
                Marshal.StructureToPtr(avctxSt, ost.enc_ctx, true);
                             
                // The last matching -apad value is kept for this stream.
                for (xx = 0; xx < o.nb_apad; xx++)
                {
                    String foptap = o.apad[xx].specifier;
                    if ((ret = CMDUtils.check_stream_specifier(ref oc, ost.st, foptap)) > 0)
                        ost.apad = o.apad[xx].u.str;
                    else if (ret < 0){
                        Log.E("error MATCH_PER_STREAM_OPT apad");
                        return -1;
                    }
                }
                ost.apad = new StringBuilder(ost.apad).ToString();
                // ost.avfilter receives the audio filter graph text, with "anull" when no filter
                // was given.
                if (get_ost_filters(o, ref oc, ost,out ost.avfilter,converter.nb_output_files) == -1)
                {
                    return -1;
                } 
                if (string.IsNullOrEmpty(ost.avfilter))
                {
                    Log.E("error get_ost_filters");
                        return -1;
                } 
                // The stream index is needed to match -map_channel entries that name an output
                // stream.
                AVStream avstr = (AVStream)Marshal.PtrToStructure(ost.st, typeof(AVStream));
                for (apos = 0; apos < o.nb_audio_channel_maps; apos++)
                {
                    AudioChannelMap map = o.audio_channel_maps[apos];
                    // An entry aimed at another output file or stream is skipped; -1 in those
                    // fields matches any.
                    if (map.ofile_idx != -1 && ost.file_index != map.ofile_idx)
                        continue;
                    if (map.ostream_idx != -1 && avstr.index != map.ostream_idx)
                        continue;
                    InputStream map_Ist = new InputStream();
                    // A channel index of -1 needs no source check and adds -1 to the map.
                    if (map.channel_idx == -1)
                        map_Ist= null;
                    else
                    {
                        if (ost.source_index < 0)
                            continue;
                        map_Ist = converter.input_streams[ost.source_index];
                    } 
                    // Otherwise the entry must name this stream's source input file and stream.
                    if (map_Ist == null || (map_Ist.file_index == map.file_idx && map_Ist.st.index == map.stream_idx))
                    {
                        int[] acm = ost.audio_channels_map;
                        // The array grows by one for each accepted entry, in the order the entries
                        // were given.
                        Array.Resize(ref acm, ost.audio_channels_mapped + 1);
                        ost.audio_channels_map = acm;
                        if (ost.audio_channels_map == null)
                        {
                            Log.E("error get_ost_filters");
                            return -1;
                        }
                        ost.audio_channels_map[ost.audio_channels_mapped++] = map.channel_idx;
                    } 
                } 
            }
            // Audio filters and stream copy cannot be combined.
            if (ost.stream_copy != 0 && check_streamcopy_filters(o, ref oc, ost, AVMediaType.AVMEDIA_TYPE_AUDIO) == -1)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Subtitle-specific setup after new_output_stream. copy_initial_nonkeyframes applies in
        /// every case, and encoded streams may get a frame size. The encoder context is written
        /// back whether or not it changed.
        /// </summary>
        static int new_subtitle_stream(OptionsContext o, ref AVFormatContext oc, int source_index,out OutputStream ost, VideoConvert converter)
        {
            int ret,i;
            if (new_output_stream(o, ref oc, AVMediaType.AVMEDIA_TYPE_SUBTITLE, source_index, out ost, converter) == -1)
            {
                return -1;
            }
            AVCodecContext dst_AVCTX = (AVCodecContext)Marshal.PtrToStructure(ost.enc_ctx, typeof(AVCodecContext));
            dst_AVCTX.codec_type = AVMediaType.AVMEDIA_TYPE_SUBTITLE;
            // The last matching value wins, for both copying and encoding.
            for (i = 0; i < o.nb_copy_initial_nonkeyframes; i++)
            {
                String tmp1 = o.copy_initial_nonkeyframes[i].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref oc, ost.st, tmp1)) > 0)
                    ost.copy_initial_nonkeyframes = o.copy_initial_nonkeyframes[i].u.i;
                else if (ret < 0){
                    Log.E("error copy_initial_nonkeyframes");
                    return -1;
                }
            }
            if (ost.stream_copy == 0)
            {
                String frame_size = null;

                for (i = 0; i < o.nb_frame_sizes; i++)
                {
                    String tmp2 = o.frame_sizes[i].specifier;
                    if ((ret = CMDUtils.check_stream_specifier(ref oc, ost.st, tmp2)) > 0)
                        frame_size = o.frame_sizes[i].u.str;
                    else if (ret < 0){
                        Log.E("error frame_sizes");
                        return -1;
                    }
                } 
                // Size text such as "720x576" sets the subtitle encoder's width and height.
                if (!string.IsNullOrEmpty(frame_size) && AVUtil.av_parse_video_size(ref dst_AVCTX.width, ref dst_AVCTX.height, frame_size) < 0)
                {
                    Log.E(string.Format("Invalid frame size: {0}." , frame_size));
                    return -1;
                } 
            }
            Marshal.StructureToPtr(dst_AVCTX, ost.enc_ctx, true);
            return 0;
        }
        /// <summary>
        /// Reads bytes from the AVIO context until a zero byte or '\n' and collects them in a
        /// dynamic buffer, adding a terminating zero. The result string is built from that buffer.
        /// </summary>
        static int get_line(ref AVIOContext s,out String str)
        {
            IntPtr rep = IntPtr.Zero;
            byte[] iii = null;
            str = null;
            if (AVFormatDll.avio_open_dyn_buf(ref rep) < 0)
            {
                Log.E("Could not alloc buffer for reading preset.");
                return -1;
            } 

            while(true)
            {
                // A zero byte ends the line as well, which avio_r8 also returns at end of file.
                sbyte cstr = (sbyte)AVFormatDll.avio_r8(ref s);
                if (!(cstr != 0 && cstr != '\n'))
                    break;
                AVFormatDll.avio_w8(rep, cstr);
            }
            AVFormatDll.avio_w8(rep, 0);
            AVFormatDll.avio_close_dyn_buf(rep, ref iii);
            if (iii == null)
            {
                str = null;
            }
            str = Encoding.Unicode.GetString(iii);
            return 0;
        }
        static int get_preset_file_2(String preset_name, String codec_name, ref IntPtr s)
        { 
            int ret = -1;
            return ret;
        }
        /// <summary>
        /// Picks the encoder for a new output stream. With no -c match, the muxer guesses a codec
        /// id from the filename and stream type, and benc records whether an encoder exists for it.
        /// "copy" switches the stream to stream copy and leaves enc zero. Any other name must be an
        /// encoder of the stream's type. It returns -1 on a bad specifier or an invalid name.
        /// </summary>
        static int choose_encoder(OptionsContext o, ref AVFormatContext s, OutputStream ost,ref AVCodecContext codectxt)
        {
            int i, ret;
            String codec_name = null;
            for (i = 0; i < o.nb_codec_names; i++) 
            {
                String cnameopt = o.codec_names[i].specifier;
                if ((ret = CMDUtils.check_stream_specifier(ref s, ost.st, cnameopt)) > 0)
                    codec_name = o.codec_names[i].u.str;
                else if (ret < 0){
                    Log.E("error codec_names");
                    return -1;
                }
            } 

            // Without a forced name the stream may end up with no encoder; benc then stays false.
            if (string.IsNullOrEmpty(codec_name))
            {
                codectxt.codec_id = AVFormatDll.av_guess_codec(s.oformat, null, s.filename, null, codectxt.codec_type);                              
                AVCodecDll.avcodec_find_encoder(codectxt.codec_id);
                ost.enc = AVCodecDll.avcodec_find_encoder(codectxt.codec_id);
                ost.benc = ost.enc != IntPtr.Zero;
            } 
            else if (string.Compare(codec_name, "copy") == 0)
            {
                // Stream copy keeps the codec id unchanged and uses no encoder.
                ost.stream_copy = 1;
            } 
            else
            {
                // Encoder lookup by name, with a type check against the stream's media type.
                IntPtr encptr;
                // encoder = 1
                if (find_codec_or_die(codec_name, codectxt.codec_type, 1,out encptr) == -1)
                {
                    return -1;
                }
                ost.enc = encptr;
                ost.benc = true;
                AVCodec codec = (AVCodec)Marshal.PtrToStructure(ost.enc, typeof(AVCodec));
                // The chosen encoder's id replaces the guessed or existing codec id.
                codectxt.codec_id = codec.id;
            } 
            return 0;
        }

        /// <summary>
        /// Finds an encoder or decoder by name. It first tries the codec name, then the codec
        /// descriptor with that name and the default codec for its id, so a format name can stand
        /// in for a specific codec. It logs and returns -1 when nothing is found or the codec's
        /// media type differs from type; otherwise it returns 0 with pcodec set.
        /// </summary>
        static int find_codec_or_die(String name, AVMediaType type, int encoder, out IntPtr pcodec)
        {
            IntPtr codec_desc;
            AVCodecDescriptor codescdec;
            String codec_string = encoder != 0 ? "encoder" : "decoder";
            // encoder is a switch: 0 looks for decoders, any other value for encoders.
            pcodec = encoder != 0 ? AVCodecDll.avcodec_find_encoder_by_name(name) : AVCodecDll.avcodec_find_decoder_by_name(name);
            AVCodec findc = new AVCodec();
            if (pcodec == IntPtr.Zero)
            {
                if ((codec_desc = AVCodecDll.avcodec_descriptor_get_by_name(name)) != IntPtr.Zero)
                {
                    codescdec = (AVCodecDescriptor)Marshal.PtrToStructure(codec_desc, typeof(AVCodecDescriptor));
                    // The descriptor path finds the default implementation for that codec id.
                    pcodec = encoder != 0 ? AVCodecDll.avcodec_find_encoder(codescdec.id) : AVCodecDll.avcodec_find_decoder(codescdec.id);
                    if (pcodec != IntPtr.Zero)
                        findc = (AVCodec)Marshal.PtrToStructure(pcodec, typeof(AVCodec));
                } 
            } 
            if (pcodec == IntPtr.Zero)
            {
                Log.E(string.Format("Unknown {0} '{1}'" , codec_string , name));
                return -1;
            } 
            findc = (AVCodec)Marshal.PtrToStructure(pcodec, typeof(AVCodec));
            // A valid codec of the wrong media type, such as an audio codec forced onto video, is
            // rejected.
            if (findc.type != type)
            {
                Log.E(string.Format("Invalid {0} type '{1}'." , codec_string , name));
                return -1;
            } 
            return 0;
        }
        /// <summary>
        /// Returns -1 when a stream set to copy also has a filter or filter script, and 0
        /// otherwise.
        /// </summary>
        static int check_streamcopy_filters(OptionsContext o , ref AVFormatContext oc, OutputStream ost , AVMediaType type)
        {
            if (!string.IsNullOrEmpty(ost.filters_script) || !string.IsNullOrEmpty(ost.filters))
            {
                string ttype = AVUtil.av_get_media_type_string(type);
                Log.E(string.Format("{0}'{1}' was defined for {2} output stream {3}:{4} but codec copy was selected, Filtering and streamcopy cannot be used together.",
                       !string.IsNullOrEmpty(ost.filters) ? "Filtergraph" : "Filtergraph script",
                       !string.IsNullOrEmpty(ost.filters) ? ost.filters : ost.filters_script,
                       ttype,ost.file_index,ost.index));
                return -1;
            } 
            return 0;
        }

        /// <summary>
        /// Produces the filter graph text for an encoded stream. Having both -filter and
        /// -filter_script fails. A script is read from its file, and -filter text is copied. With
        /// neither, the text is "null" for video or "anull" for any other type, taken from the
        /// stream's codec type. It returns 0 in every other case; str is null when the script could
        /// not be read.
        /// </summary>
        static int get_ost_filters(OptionsContext o,ref AVFormatContext oc,OutputStream ost, out String str , int nb_output_files)
        {
            str = null;
            AVStream st = (AVStream)Marshal.PtrToStructure(ost.st, typeof(AVStream));
            // The error message shows the file count, not the zero-based index.
            if (!string.IsNullOrEmpty(ost.filters_script) && !string.IsNullOrEmpty(ost.filters))
            {
                Log.E(string.Format("Both -filter and -filter_script set for output stream {0}:{1}." , nb_output_files , st.index));
                return -1;
            } 
            // A script wins only when no -filter was given, since both together failed above.
            if (!string.IsNullOrEmpty(ost.filters_script))
            {
                    str = read_file(ost.filters_script);
            } 
            else if (!string.IsNullOrEmpty(ost.filters)) 
            {
                str = new StringBuilder(ost.filters).ToString();
            } 
            AVCodecContext codectx = (AVCodecContext)Marshal.PtrToStructure(st.codec, typeof(AVCodecContext));
            // With no filter given, a pass-through filter is used so every encoded stream still
            // has a graph.
            if (string.IsNullOrEmpty(ost.filters_script) && string.IsNullOrEmpty(ost.filters))
                str = new StringBuilder(codectx.codec_type == AVMediaType.AVMEDIA_TYPE_VIDEO ? "null" : "anull").ToString();                    
            return 0;       
        }

        /// <summary>
        /// Reads a whole file through libavformat I/O into a dynamic buffer, with a terminating
        /// zero added, and returns it as a string. It returns null if opening fails or the buffer
        /// cannot be built.
        /// </summary>
        static String read_file(String filename)
        {         
            IntPtr f = IntPtr.Zero, rep = IntPtr.Zero;
            byte[] cbuffer = new byte[1024];
            byte[] cbuffer0 = null;
            byte[] fn = System.Text.Encoding.UTF8.GetBytes(filename);
            // Opened read-only; the name is passed as UTF-8 bytes.
            int ret = AVFormatDll.avio_open(ref f,fn, (int)AVFormat.AVIO_FLAG_READ);
            if (ret < 0)
            {
                Log.E(string.Format("Error opening file {0}." , filename));
                return null;
            } 
            if ((ret = AVFormatDll.avio_open_dyn_buf(ref rep)) < 0)          
            {
                AVFormatDll.avio_closep(ref f);
                return null;
            }
            // Reads in 1024-byte chunks and appends only the bytes each read returned.
            while ((ret = AVFormatDll.avio_read(f,cbuffer,1024))>0)          
                AVFormatDll.avio_write(rep, cbuffer, ret);
            // The terminating zero is written after the data.
            AVFormatDll.avio_w8(rep, 0);
            AVFormatDll.avio_closep(ref f);
            ret =  AVFormatDll.avio_close_dyn_buf(rep, ref cbuffer0);
            if(ret < 0)
                return null;            
            string result = Encoding.Unicode.GetString(cbuffer0);
            AVUtil.av_free(cbuffer0);
            return result;         
        }

        /// <summary>
        /// Fills a 64-entry table of 16-bit values from comma-separated integers. Exactly 64 values
        /// are read; extra text after the 64th is ignored. Fewer values fail with a syntax error
        /// naming the index where the comma was missing. For example, "8,16,..." puts 8 at dest[0]
        /// and 16 at dest[1].
        /// </summary>
        static int parse_matrix_coeffs(IntPtr dest,String str)
        {
            int i;
            int apos = 0;
            String p = str;
            for (i = 0; ; ++i)
            {
                int tmp = 0;
                // Each value is read from the start of the remaining text; only the low 16 bits
                // are stored.
                CommonClass.atoi(p, ref tmp);
                Marshal.WriteInt16(dest, i * 2, (Int16)tmp);
                // The check comes before the comma search, so the 64th value does not need a comma
                // after it.
                if (i == 63)
                    break;
                // Moves past the next comma; running out of commas early is an error.
                apos = p.IndexOf(',');
                if (apos < 0)
                {
                    Log.E(string.Format("Syntax error in matrix {0} at coeff {1}" , str , i));
                    return -1;
                }
                p = p.Substring(apos + 1);
            } 
            return 0;
        }

        /// <summary>
        /// Returns -1 and logs when index is negative or at least nb_elems, and 0 otherwise.
        /// </summary>
        static int METADATA_CHECK_INDEX(int index, uint nb_elems, String desc)
        {
            if (index < 0 || index >= nb_elems)
            {
                Log.E(string.Format("Invalid {0} index {1} while processing metadata maps." , desc , index));
                return -1;
            } 
            return 0;
        }

        /// <summary>
        /// Selects the metadata dictionary a copy_metadata type refers to: the global one, the
        /// chapter at index, or the program at index. Chapter and program indexes are range-checked
        /// first. 's' leaves meta unchanged so the caller can resolve streams itself; an unknown
        /// type returns -1.
        /// </summary>
        static int SET_DICT(char type, ref IntPtr meta, ref AVFormatContext context, int index)
        {
            IntPtr ptr;
            AVChapter chapter;
            IntPtr cp;
            AVProgram p;
            switch (type) 
            {
                case 'g':
                    meta = context.metadata;
                    break;
                case 'c':

                    if (METADATA_CHECK_INDEX(index , context.nb_chapters, "chapter") == -1)
                        return -1;
                    ptr = Marshal.ReadIntPtr(context.chapters, index * IntPtr.Size);
                    chapter = (AVChapter)Marshal.PtrToStructure(ptr, typeof(AVChapter));
                    meta = chapter.metadata;
                    break;
                case 'p':
                    if (METADATA_CHECK_INDEX(index , context.nb_programs, "program") == -1)
                        return -1;
                    cp = Marshal.ReadIntPtr(context.programs, index * IntPtr.Size);
                    p = (AVProgram)Marshal.PtrToStructure(cp, typeof(AVProgram));
                    meta = p.metadata;
                    break;
                // Stream dictionaries depend on a specifier, so copy_metadata handles them itself.
                case 's':
                    break;
                default:
                    return -1;
            } 
            return 0;
        }

        /// <summary>
        /// Copies metadata from one target of the input context to one target of the output
        /// context. When flag is false the input index was negative: it only marks the output type,
        /// or every type for an empty spec, as set by hand, which stops automatic copying.
        /// Otherwise it marks both types as set by hand, resolves both dictionaries and copies
        /// without overwriting keys already set. An input stream spec uses its first matching
        /// stream, and every matching output stream receives the copy.
        /// </summary>
        static int copy_metadata(string outspec, string inspec, ref AVFormatContext oc, ref AVFormatContext ic , OptionsContext o ,bool flag)
        {
            IntPtr mIn = IntPtr.Zero, mOut = IntPtr.Zero;
            int i;
            char type_in, type_out;
            String spec_in = null, spec_out = null;
            int index_in = 0, index_out = 0;
            int result;
            if(parse_meta_type(inspec,out type_in,ref index_in,ref spec_in)==-1)
            {
                return -1;
            }
            if (parse_meta_type(outspec, out type_out, ref index_out, ref spec_out) == -1)
            {
                return -1;
            }
            
            // Without an input file nothing is copied; only the manual markers are set.
            if (!flag)
            {
                if (type_out == 'g' || string.IsNullOrEmpty(outspec))
                {
                    o.metadata_global_manual = 1;
                } 
                if (type_out == 's' || string.IsNullOrEmpty(outspec))
                {
                    o.metadata_streams_manual = 1;
                } 
                if (type_out == 'c' || string.IsNullOrEmpty(outspec))
                {
                    o.metadata_chapters_manual = 1;
                } 
                return 0;
            }
            // Marking types as set by hand stops the default copying in OpenOutputFile for global,
            // stream and chapter metadata.
            if (type_in == 'g' || type_out == 'g')
            {
                o.metadata_global_manual = 1;
            } 
            if (type_in == 's' || type_out == 's')
            {
                o.metadata_streams_manual = 1;
            } 
            if (type_in == 'c' || type_out == 'c')
            {
                o.metadata_chapters_manual = 1;
            } 
            // Global, chapter and program dictionaries are resolved here; stream ones are left for
            // the loops below.
            if (SET_DICT(type_in, ref mIn, ref ic, index_in) == -1)
            {
                return -1;
            } 
            if (SET_DICT(type_out, ref mOut, ref oc, index_out) == -1)
            {
                return -1;
            } 
            // The first input stream that matches supplies the metadata; a spec that matches
            // nothing is an error.
            if (type_in == 's')
            {
                for (i = 0; i < ic.nb_streams; ++i) 
                {
                    if ((result = CMDUtils.check_stream_specifier(ref ic, Marshal.ReadIntPtr(ic.streams, i * IntPtr.Size), spec_in)) > 0)
                    {
                        AVStream s = (AVStream)Marshal.PtrToStructure(Marshal.ReadIntPtr(ic.streams, i * IntPtr.Size), typeof(AVStream));
                        mIn = s.metadata;
                        break;
                    } 
                    else if (result < 0){
                        Log.E("error metadata");
                        return -1;
                    }
                } 
                if (mIn == IntPtr.Zero)
                {
                    Log.E(string.Format("Stream specifier {0} does not match  any streams.",spec_in));
                    return -1;
                } 
            } 
            // For an output stream spec, every matching stream receives the input dictionary.
            if (type_out == 's')                
            {
                for (i = 0; i < oc.nb_streams; ++i) 
                {
                    if ((result = CMDUtils.check_stream_specifier(ref oc, Marshal.ReadIntPtr(oc.streams, i * IntPtr.Size), spec_out)) > 0)
                    {
                        AVStream s = (AVStream)Marshal.PtrToStructure(Marshal.ReadIntPtr(oc.streams, i * IntPtr.Size), typeof(AVStream));
                        mOut = s.metadata;
                        AVUtil.av_dict_copy(out mOut, mIn, AVUtil.AV_DICT_DONT_OVERWRITE);
                    } 
                    else if (result < 0){
                        Log.E("error smeta");
                            return -1;
                    }
                } 
            } 
            else
            {
                // Non-stream targets get a single copy.
                AVUtil.av_dict_copy(out mOut, mIn, AVUtil.AV_DICT_DONT_OVERWRITE);
            } 
            return 0;
        }

        /// <summary>
        /// Decides whether an output file may be written. -y together with -n is an error. Without
        /// -y, a target that already exists through the "file" protocol is accepted only while
        /// stdin interaction is on and -n is absent, in which case the terminal is reset. Otherwise
        /// a message box reports the file and -1 is returned. Targets of other protocols, and any
        /// target with -y, always return 0.
        /// </summary>
        static int assert_file_overwrite(string filename,VideoConvert converter)
        {
            // -y and -n contradict each other, so the conflict fails before any check.
            if (converter.file_overwrite != 0 && converter.no_file_overwrite != 0)
            {
                Log.E("Error, both -y and -n supplied. Exiting.");
                return -1;
            } 
            // With -y set, existing files are overwritten without any check.
            if (converter.file_overwrite == 0)
            {
                IntPtr proto = AVFormatDll.avio_find_protocol_name(filename);
                // avio_check with no access flags returns 0 when the file exists.
                if (proto != IntPtr.Zero && (string.Compare(Marshal.PtrToStringAnsi(proto) , "file")== 0 ) && AVFormatDll.avio_check(filename, 0)==0){
                    // With interaction allowed and no -n, the terminal is reset and writing goes
                    // ahead.
                    if (converter.stdin_interaction != 0 && converter.no_file_overwrite == 0)
                    {
                        converter.term_exit();
                        converter.term_init();
                    } 
                    else
                    {
                        // In every other case the user is told in a message box and the output is
                        // refused.
                        System.Windows.Forms.MessageBox.Show(string.Format("File {0} already exists. Exiting.", filename));
                        return -1;
                    } 
                } 
            } 
            return 0;
        }

        /// <summary>
        /// Configures each filtergraph from -filter_complex that is not configured yet, passing the
        /// converter's file and stream lists. It stops at the first error and returns that code; 0
        /// means all are ready.
        /// </summary>
        static int configure_complex_filters(VideoConvert converter)
        {
            int i = 0, err = 0;
            for (i = 0; i < converter.nb_filtergraphs; i++) {
                // bgraph marks a graph already configured, so graphs handled during an earlier
                // output file are not configured again.
                if (!converter.filtergraphs[i].bgraph) { 
                    if ((err = FFMpegFilter.configure_filtergraph(converter.filtergraphs[i], converter.output_files, converter.converttask, converter.input_files, converter.nb_input_files, converter.input_streams, converter.nb_input_streams)) < 0)
                    {
                        return err;
                    }
                }
            }    
            return 0;
        }
    }
}
