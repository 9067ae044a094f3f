/*
 * Parses command-line style option words into an OptionsContext and a player or converter object,
 * and filters libav option dictionaries for one codec and stream. parse_options walks the word
 * list and hands each dash word to parse_option. parse_option resolves the word against an
 * OptionDef table through find_option and stores the value with write_option, and its return of 1
 * or 0 tells the walker whether the following word was consumed. Numbers and times are checked by
 * parse_number_or_die and parse_time_or_die before being stored. The filter_codec_opts overloads
 * read a dictionary entry by entry, use check_stream_specifier on keys with a colon, and copy the
 * keys a codec accepts into a new dictionary that the caller owns. init_opts and uninit_opts
 * create and free the option contexts held on a BaseClass object, so uninit_opts belongs after
 * init_opts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// Stateless helpers apart from program_exit, the one static field, which every caller shares.
    /// </summary>
    static class CMDUtils
    {
        /// <summary>
        /// Set by register_exit; because it is static, one value is shared process-wide and the
        /// last registration wins.
        /// </summary>
        public static ExitCallback program_exit;


        /**
 * Register a program-specific cleanup routine.
 */
        public static void register_exit(ExitCallback cb)
        {
            program_exit = cb;
        }

        /// <summary>
        /// Negates a status for the caller to return: ret 1 gives -1 and 0 gives 0. When obj is
        /// exactly a VideoConvert, its ffmpeg_cleanup runs first with the unnegated ret; subclasses
        /// fail the GetType test. Any other object, or null, is only negated.
        /// </summary>
        public static int exit_program(int ret, object obj)
        {
            if (obj == null)
            {
                return -ret;
            }
            //转换对象
            
            if (obj.GetType() == typeof(VideoConvert))
            {
                ((VideoConvert)obj).ffmpeg_cleanup(ret);
            }
            return -ret;
        }


        /**
 * Initialize the cmdutils option system, in particular
 * allocate the *_opts contexts.
 */
        public static void init_opts(BaseClass obj)
        {
            // Builds a 16x16 YUV420P to YUV420P scaling context with no source or destination
            // filters and no parameter array, and keeps it in obj.sws_opts. uninit_opts is the
            // matching release; the dictionaries freed there are not created here.
            obj.sws_opts = SwsCale.sws_getContext(16, 16, AVPixelFormat.AV_PIX_FMT_YUV420P, 16, 16, AVPixelFormat.AV_PIX_FMT_YUV420P, 4, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }
        /**
 * Uninitialize the cmdutils option system, in particular
 * free the *_opts contexts.
 */
        public static void uninit_opts(BaseClass obj)
        {
            // Freeing the scaling context and then zeroing the field means a second call passes
            // IntPtr.Zero, which sws_freeContext ignores.
            SwsCale.sws_freeContext(obj.sws_opts);
            obj.sws_opts = IntPtr.Zero;


            // Each dictionary is passed by ref so av_dict_free can release every entry and reset
            // the field in obj to null.
            AVUtil.av_dict_free(ref obj.swr_opts);
            AVUtil.av_dict_free(ref obj.format_opts);
            AVUtil.av_dict_free(ref obj.codec_opts);
            AVUtil.av_dict_free(ref obj.resample_opts); 
        }
        

        /// <summary>
        /// return 1 if the argument was consumed, 0 otherwise, a negative value on error
        /// </summary>
        public static int parse_option(OptionsContext optctx, string opt, string arg, OptionDef[] options,BaseClass obj)
        {
            // Lookup order is the exact name (the text before any ':'), then a 'no' prefix for
            // boolean options, then the table entry named default. A boolean option's argument is
            // replaced by '1', or by '0' when reached through the 'no' prefix, so '-nostats' with
            // a boolean stats entry stores 0. A null result and an entry with an empty name both
            // count as not found.
            OptionDef po = find_option(options, opt);

            if ((po == null || string.IsNullOrEmpty(po.name))
                 && opt[0] == 'n' && opt[1] == 'o')
            {
                /* handle 'no' bool option */
                po = find_option(options, opt.Substring(2));
                if (po != null && !string.IsNullOrEmpty(po.name) && (po.flags & OPT_BOOL) != 0)
                {
                    arg = "0";
                }
            }
            else if (po != null && (po.flags & OPT_BOOL) != 0)
            {
                arg = "1";
            }


            if (po == null || string.IsNullOrEmpty(po.name))
            {
                po = find_option(options, "default");
            }

            // The word is unknown after all three lookups, so it is logged and reported as -22,
            // which parse_options turns into -1.
            if (po == null || string.IsNullOrEmpty(po.name))
            {
                Log.E(string.Format("Unrecognized option '{0}'", opt));
                return -22;
            }

            // Only options flagged OPT_HAS_ARG need the next word; parse_options passes null when
            // the option is the last word, so a trailing '-i' fails here.
            if ((po.flags & OPT_HAS_ARG) != 0 && string.IsNullOrEmpty(arg))
            {
                Log.E(string.Format("Missing argument for option '{0}'", opt));
                return -22;
            }

            int ret = write_option(optctx, po, opt, arg,obj);
            if (ret < 0)
            {
                return ret;
            }

            // OPT_HAS_ARG is bit 0x0001, so this yields exactly 1 for options that take the next
            // word and 0 otherwise, and parse_options adds it to its index. For example, '-ss 10'
            // returns 1 and '10' is not read again as an option word.
            return (po.flags & OPT_HAS_ARG);

        }

        /// <summary>
        /// Local flag values tested against OptionDef.flags alongside the OptionFlag constants;
        /// OPT_INT64 here is also the type code passed to parse_number_or_die for the whole-number
        /// check.
        /// </summary>
        const int OPT_HAS_ARG = 0x0001;
        const int OPT_BOOL = 0x0002;
        const int OPT_INT = 0x0080;
        const int OPT_INT64 = 0x0400;
        const int OPT_EXIT = 0x0800;


        /// <summary>
        /// Picks a destination, then parses arg by the option's type flag and stores it. Options
        /// without OPT_SPEC and OPT_OFFSET use po.u.dst_ptr; otherwise po.u.off names a field of
        /// optctx. Scalar fields (times, format, disables, shortest) are set and return 0 at once,
        /// while list fields get a new SpecifierOpt appended further down. Type flags are tried in
        /// the order string, bool/int, int64, time, float, double, and only then po.u.func_arg, so
        /// the first matching flag decides. Returns 0; -1 on a parse failure or OPT_EXIT; or the
        /// callback's negative code.
        /// </summary>
        public static int write_option(OptionsContext optctx, OptionDef po, string opt, string arg, BaseClass obj)
        {
            /* new-style options contain an offset into optctx, old-style address of
             * a global var*/
            object dst = null;

            SpecifierOpt so;

            // With neither offset flag set, the value is written through the destination stored in
            // the definition, and the name chain below is skipped entirely.
            if ((po.flags & (OptionFlag.OPT_SPEC | OptionFlag.OPT_OFFSET)) == 0)
            {
                dst = po.u.dst_ptr;
            }
            else if (string.Compare(po.u.off, "frame_rates") == 0)
            {
                // Each list is created on first use, and its nb_ counter is incremented as soon as
                // the option is seen, before the value is parsed further down.
                if (optctx.frame_rates == null)
                {
                    optctx.frame_rates = new List<SpecifierOpt>();
                }
                dst = optctx.frame_rates;
                optctx.nb_frame_rates++;
            }
            else if (string.Compare(po.u.off, "frame_pix_fmts") == 0)
            {
                if (optctx.frame_pix_fmts == null)
                {
                    optctx.frame_pix_fmts = new List<SpecifierOpt>();
                }
                dst = optctx.frame_pix_fmts;
                optctx.nb_frame_pix_fmts++;
            }
            else if (string.Compare(po.u.off, "audio_sample_rate") == 0)
            {
                if (optctx.audio_sample_rate == null)
                {
                    optctx.audio_sample_rate = new List<SpecifierOpt>();
                }
                dst = optctx.audio_sample_rate;
                optctx.nb_audio_sample_rate++;
            }
            else if (string.Compare(po.u.off, "audio_channels") == 0)
            {
                if (optctx.audio_channels == null)
                {
                    optctx.audio_channels = new List<SpecifierOpt>();
                }
                dst = optctx.audio_channels;
                optctx.nb_audio_channels++;
            }
            else if (string.Compare(po.u.off, "filters") == 0)
            {
                if (optctx.filters == null)
                {
                    optctx.filters = new List<SpecifierOpt>();
                }
                dst = optctx.filters;
                optctx.nb_filters++;
            }
            else if (string.Compare(po.u.off, "frame_sizes") == 0)
            {
                if (optctx.frame_sizes == null)
                {
                    optctx.frame_sizes = new List<SpecifierOpt>();
                }
                dst = optctx.frame_sizes;
                optctx.nb_frame_sizes++;
            }
            else if (string.Compare(po.u.off, "codec_names") == 0)
            {
                if (optctx.codec_names == null)
                {
                    optctx.codec_names = new List<SpecifierOpt>();
                }
                dst = optctx.codec_names;
                optctx.nb_codec_names++;
            }
            else if (string.Compare(po.u.off, "frame_aspect_ratios") == 0)
            {
                if (optctx.frame_aspect_ratios == null)
                {
                    optctx.frame_aspect_ratios = new List<SpecifierOpt>();
                }
                dst = optctx.frame_aspect_ratios;
                optctx.nb_frame_aspect_ratios++;
            }
            else if (string.Compare(po.u.off, "codec_tags") == 0)
            {
                if (optctx.codec_tags == null)
                {
                    optctx.codec_tags = new List<SpecifierOpt>();
                }
                dst = optctx.codec_tags;
                optctx.nb_codec_tags++;
            }
            else if (string.Compare(po.u.off, "qscale") == 0)
            {
                if (optctx.qscale == null)
                {
                    optctx.qscale = new List<SpecifierOpt>();
                }
                dst = optctx.qscale;
                optctx.nb_qscale++;
            }

            else if (string.Compare(po.u.off, "max_frames") == 0)
            {
                if (optctx.max_frames == null)
                {
                    optctx.max_frames = new List<SpecifierOpt>();
                }
                dst = optctx.max_frames;
                optctx.nb_max_frames++;
            }
            else if (string.Compare(po.u.off, "start_time") == 0)
            {
                // start_time takes a plain whole number (NumberStyles.Number, invariant culture),
                // not a time string: '1,500' parses as 1500, while '00:00:05' fails and returns
                // -1. The text of long.MinValue is kept as that value. Without OPT_TIME the name
                // falls through to the generic code below.
                if ((po.flags & OptionFlag.OPT_TIME) != 0)
                {
                    long ll;
                    if (string.Compare(arg, long.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture)) == 0)
                    {
                        optctx.start_time = long.MinValue;
                        return 0;
                    }
                    else if (!long.TryParse(arg, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out ll))
                    {
                        Log.E("Parse start_time error");
                        return -1;
                    }

                    optctx.start_time = ll;
                    return 0;
                }

            }
            else if (string.Compare(po.u.off, "recording_time") == 0)
            {
                // Here the text of long.MinValue maps to long.MaxValue, and the comparison runs
                // before the OPT_TIME check, so it applies whatever the flags.
                if (string.Compare(arg, long.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture)) == 0)
                {
                    optctx.recording_time = long.MaxValue;
                    return 0;
                }

                if ((po.flags & OptionFlag.OPT_TIME) != 0)
                {
                    long ll = 0;
                    if (!long.TryParse(arg, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out ll))
                    {
                        Log.E("Parse recording_time error");
                        return -1;
                    }

                    optctx.recording_time = ll;
                    return 0;
                }
            }

            else if (string.Compare(po.u.off, "stop_time") == 0)
            {
                // Same handling as recording_time: the long.MinValue text becomes long.MaxValue,
                // and any other text must parse as a whole number.
                if (string.Compare(arg, long.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture)) == 0)
                {
                    optctx.stop_time = long.MaxValue;
                    return 0;
                }

                if ((po.flags & OptionFlag.OPT_TIME) != 0)
                {
                    long ll;
                    if (!long.TryParse(arg, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out ll))
                    {
                        Log.E("Parse stop_time error");
                        return -1;
                    }

                    optctx.stop_time = (long)ll;
                    return 0;
                }
            }
            else if (string.Compare(po.u.off, "format") == 0)
            {
                // The raw argument is stored without any check.
                optctx.format = arg;
                return 0;
            }
            else if (string.Compare(po.u.off, "video_disable") == 0)
            {
                // These four names set their field to 1 regardless of arg, so these options cannot
                // turn the field back off through this path.
                optctx.video_disable = 1;
                return 0;
            }
            else if (string.Compare(po.u.off, "audio_disable") == 0)
            {
                optctx.audio_disable = 1;
                return 0;
            }
            else if (string.Compare(po.u.off, "subtitle_disable") == 0)
            {
                optctx.subtitle_disable = 1;
                return 0;
            }
            else if (string.Compare(po.u.off, "shortest") == 0)
            {
                optctx.shortest = 1;
                return 0;
            }

            // Reached only for list destinations or dst_ptr destinations. The specifier is the
            // text after the first colon of the option word, so 'c:v' gives 'v', 'b:a:0' gives
            // 'a:0', and a plain 'c' gives an empty specifier.
            so = new SpecifierOpt();

            if ((po.flags & OptionFlag.OPT_SPEC) != 0)
            {
                int p = opt.IndexOf(':');
                if (p < 0)
                {
                    so.specifier = "";
                }
                else
                {
                    so.specifier = opt.Substring(p + 1);
                }
            }

            // A string value goes into the list when dst is exactly a List<SpecifierOpt>. Any
            // other destination is taken as the afilters field of a VideoPlayClass, so obj must be
            // that type on this path.
            if ((po.flags & OptionFlag.OPT_STRING) != 0)
            {
                string str = arg;
                if (dst.GetType() == typeof(List<SpecifierOpt>))
                {
                    so.u.str = str;
                    List<SpecifierOpt> sso = (List<SpecifierOpt>)dst;
                    sso.Add(so);
                }
                else
                {
                    ((VideoPlayClass)(object)obj).afilters = str;
                }

            }
            else if ((po.flags & OPT_BOOL) != 0 || (po.flags & OptionFlag.OPT_INT) != 0)
            {
                // Bool and int values are range-checked against Int32 but with the int64 type
                // code, so the whole-number test uses a long cast: '2.5' fails and '7' gives 7.
                // For bool options, parse_option has already set arg to '1' or '0'.
                double num = 0;
                if (parse_number_or_die(opt, arg, OPT_INT64, Int32.MinValue, Int32.MaxValue, out num) == -1)
                {
                    return -1;
                }
                if (obj == null)
                {
                    return -1;
                }
                // Exact type tests decide the target. A VideoConvert appends to a list destination
                // or sets file_overwrite. A VideoPlayClass sets one of its named fields. Any other
                // object type stores nothing and the call still returns 0.
                if (obj.GetType() == typeof(VideoConvert))
                {
                    if (dst != null && dst.GetType() == typeof(List<SpecifierOpt>))
                    {
                        so.u.i = (int)num;
                        List<SpecifierOpt> sso = (List<SpecifierOpt>)dst;
                        sso.Add(so);
                    }
                    else if (string.Compare(po.u.off, "file_overwrite") == 0)
                    {
                        ((VideoConvert)(object)obj).file_overwrite = (int)num;
                    }
                }
                else if (obj.GetType() == typeof(VideoPlayClass))
                {

                    #region 类型转换
                    // These names reach here only for options without OPT_SPEC or OPT_OFFSET,
                    // because with either flag the chain above already returned for the three
                    // disable names. At most one comparison matches, so the mixed if and else-if
                    // chain sets a single field.
                    if (string.Compare(po.u.off, "audio_disable") == 0)
                    {
                        ((VideoPlayClass)(object)obj).audio_disable = (int)num;
                    }
                    if (string.Compare(po.u.off, "video_disable") == 0)
                    {
                        ((VideoPlayClass)(object)obj).video_disable = (int)num;
                    }
                    if (string.Compare(po.u.off, "subtitle_disable") == 0)
                    {
                        ((VideoPlayClass)(object)obj).subtitle_disable = (int)num;
                    }
                    else if (string.Compare(po.u.off, "loop") == 0)
                    {
                        ((VideoPlayClass)(object)obj).loop = (int)num;
                    }
                    else if (string.Compare(po.u.off, "infinite_buffer") == 0)
                    {
                        ((VideoPlayClass)(object)obj).infinite_buffer = (int)num;
                    }

                    #endregion

                }

            }
            else if ((po.flags & OptionFlag.OPT_INT64) != 0)
            {
                double num = 0;
                // Int64 bounds are given as doubles, and the value is cast back to long before it
                // joins the list; a destination that is not a list keeps nothing.
                if (parse_number_or_die(opt, arg, OPT_INT64, Int64.MinValue, Int64.MaxValue, out num) == -1)
                {
                    return -1;
                }
                if (dst.GetType() == typeof(List<SpecifierOpt>))
                {
                    so.u.i64 = (long)num;
                    List<SpecifierOpt> sso = (List<SpecifierOpt>)dst;
                    sso.Add(so);
                }
            }
            else if ((po.flags & OptionFlag.OPT_TIME) != 0)
            {
                // Time options other than the three handled above go through av_parse_time as
                // durations, so '1.5' is accepted and stored as 1500000 microseconds.
                long num = 0;
                if (parse_time_or_die(opt, arg, 1, out num , obj) == -1)
                {
                    return -1;
                }
                so.u.i64 = num;
                List<SpecifierOpt> sso = (List<SpecifierOpt>)dst;
                sso.Add(so);
            }
            else if ((po.flags & OptionFlag.OPT_FLOAT) != 0)
            {
                // The bounds are AVUtil.INFINITY and its negation, so the range test only rejects
                // values beyond them; the parsed double is kept as float.
                double num = 0;
                if (parse_number_or_die(opt, arg, OptionFlag.OPT_FLOAT,  -AVUtil.INFINITY, AVUtil.INFINITY, out num) == -1)
                {
                    return -1;
                }
                so.u.f = (float)num;
                List<SpecifierOpt> sso = (List<SpecifierOpt>)dst;
                sso.Add(so);
            }
            else if ((po.flags & OptionFlag.OPT_DOUBLE) != 0)
            {
                double num = 0;
                if (parse_number_or_die(opt, arg, OptionFlag.OPT_DOUBLE,  -AVUtil.INFINITY, AVUtil.INFINITY, out num) == -1)
                {
                    return -1;
                }
                if (dst.GetType() == typeof(List<SpecifierOpt>))
                {
                    so.u.dbl = (float)num;
                    List<SpecifierOpt> sso = (List<SpecifierOpt>)dst;
                    sso.Add(so);
                }
            }
            else if (po.u.func_arg != null)
            {

                // Only options with no recognised type flag reach the callback. It receives the
                // raw option word and arg, and a negative return is logged with av_err2str and
                // passed back unchanged.
                int ret = po.u.func_arg(optctx, opt, arg, obj);
                if (ret < 0)
                {
                    Log.E(string.Format("Failed to set value '{0}' for option '{1}': {2}.", arg, opt, AVUtil.av_err2str(ret)));


                    return ret;
                }
            }

            // OPT_EXIT is tested after the value has been stored; the call then reports -1, so
            // parse_options stops at such an option.
            if ((po.flags & OPT_EXIT) != 0)
            {
                Log.E("write_option failed");
                return -1;

            }

            return 0;
        }


        /// <summary>
        /// av_parse_time writes microseconds into us. A nonzero is_duration accepts durations such
        /// as '90' or '1:30', while zero would take a date. us is set to 0 first so the out
        /// parameter is assigned on every path. Returns 0, or -1 after logging.
        /// </summary>
        public static int parse_time_or_die(string context, string timestr, int is_duration, out long us,object obj)
        {
            us = 0;

            if (AVUtil.av_parse_time(ref us, timestr, is_duration) < 0)
            {
                Log.E(string.Format("Invalid {0} specification for {1}: {2}.", is_duration!=0 ? "duration" : "date", context, timestr));
                return -1;
               

            }

            return 0;
        }

        public static int parse_number_or_die(string context, string numstr, int type, double min, double max, out double d)
        {
            d = 0;
            string errmsg;
            try
            {
                d = Convert.ToDouble(numstr, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (FormatException e1)
            {
                Log.E(string.Concat("parse_number_or_die Exception：", e1));
                return -1;
            }
            catch (OverflowException e2)
            {
                Log.E(string.Concat("parse_number_or_die Exception：", e2));
                return -1;
            }

            if (d < min || d > max)
            {
                errmsg = "The value for {0} was {1} which is not within {2} - {3}";
            }
            else if (type == OPT_INT64 && (Int64)d != d)
            {
                errmsg = "Expected int64 for {0} but found {1}";
            }
            else if (type == OPT_INT && (int)d != d)
            {
                errmsg = "Expected int for {0} but found {1}";
            }
            else
            {
                return 0;
            }
            // Every message gets the same four arguments; the whole-number messages use only the
            // first two.
            Log.E(string.Format(errmsg, context, numstr, min, max));
            return -1;

        }

        /// <summary>
        /// Linear scan that compares only the part of name before the first ':' with each po.name,
        /// with an exact length check, so 'c:v' finds 'c' but 'cod' does not match 'codec'. The
        /// first matching entry wins and no match returns null. pos must hold at least one element,
        /// since pos[0] is read before the loop.
        /// </summary>
        public static OptionDef find_option(OptionDef[] pos, string name)
        {
            int i;
            OptionDef po;
            var p = name.IndexOf(':');
            var len = p >= 0 ? p : name.Length;
            i = 0;
            po = pos[i];
            while (i < pos.Length)
            {


                if (string.Compare(name, 0, po.name, 0, len) == 0 && po.name.Length == len)
                {
                    break;
                }
                // po is advanced only while i stays in range, so after the last miss i equals
                // pos.Length and the test below turns po into null.
                if (++i < pos.Length)
                {
                    po = pos[i];
                }
            }

            if (i == pos.Length)
            {

                po = null;
            }

            return po;
        }

        /// <summary>
        /// argv[0] is skipped, and argc rather than argv.Count bounds the walk. A lone '--'
        /// switches off option parsing, after which every word, dash or not, goes to
        /// parse_arg_function; a lone '-' goes there too, and with no callback such words are
        /// ignored. Example with argv {prog, -i, in.mp4, out.mp4} and argc 4: '-i' gets 'in.mp4' as
        /// arg and returns 1, the index jumps to 3, and 'out.mp4' goes to the callback. Any
        /// parse_option failure ends the walk with -1.
        /// </summary>
        public static int parse_options(OptionsContext optctx, int argc, List<string> argv, OptionDef[] options, ParseArgCallback parse_arg_function, BaseClass obj)
        {




            int optindex;
            string opt;
            int ret;
            optindex = 1;
            int dashdash2 = 1;
            while (optindex < argc)
            {
                opt = argv[optindex++];

                if (dashdash2 != 0 && opt.Length > 1 && opt[0] == '-')
                {
                    if (opt[1] == '-' && opt.Length == 2)
                    {
                        dashdash2 = 0;
                        continue;
                    }
                    opt = opt.Substring(1);
                    // On the last word no argument is available, so options that need one fail
                    // inside parse_option.
                    if (optindex >= argc)
                    {
                        if ((ret = parse_option(optctx, opt, null, options,obj)) < 0)
                        {
                            Log.E("error parse_option");
                            return -1;
                        }

                    }
                    else if ((ret = parse_option(optctx, opt, argv[optindex], options,obj)) < 0)
                    {
                        Log.E("error parse_option");
                        return -1;
                    }
                    // ret is 0 or 1 here, so the next word is skipped only when it was used as the
                    // argument.
                    optindex += ret;

                }
                else
                {
                    if (parse_arg_function != null)
                    {
                        // A non-option word goes to the callback. Parsing goes on with the
                        // next word unless the callback fails.
                        if ((ret = parse_arg_function.Invoke(optctx, opt)) < 0)
                        {
                            return ret;
                        }
                    }

                }

            }
            return 0;
        }


        /// <summary>
        /// A null specifier is sent as the empty string, and the result of
        /// avformat_match_stream_specifier is passed on. The callers below treat 1 as a match, 0 as
        /// no match and anything else as an error.
        /// </summary>
        public static int check_stream_specifier(ref AVFormatContext s, IntPtr st, string spec)
        {
            if (spec == null)
            {
                spec = "";
            }
            int ret = AVFormatDll.avformat_match_stream_specifier(ref s, st, spec);
            return ret;
        }

        /// <summary>
        /// Same as the overload above, but for a stream passed by ref as a marshalled structure
        /// rather than as a pointer.
        /// </summary>
        public static int check_stream_specifier(ref AVFormatContext s, ref AVStream st, string spec)
        {
            if (spec == null)
            {
                spec = "";
            }
            int ret = AVFormatDll.avformat_match_stream_specifier(ref s, ref st, spec);
            return ret;
        }



        /// <summary>
        /// Returns false with a default AVOption when av_opt_find finds nothing. Otherwise it
        /// copies the native option into o, and still returns false if its flags are 0, so a found
        /// option with no flags counts as absent.
        /// </summary>
        public static bool opt_find(ref IntPtr obj, string name, string unit,
                                    int opt_flags, int search_flags, out AVOption o)
        {
            IntPtr found = AVUtil.av_opt_find(ref obj, name, unit, opt_flags, search_flags);
            if (found == IntPtr.Zero)
            {
                o = default(AVOption);
                return false;
            }

            o = (AVOption)Marshal.PtrToStructure(found, typeof(AVOption));
            if (o.flags == 0)
                return false;

            return true;
        }


        /**
      * Filter out options for given codec.
      *
      * Create a new options dictionary containing only the options from
      * opts which apply to the codec with ID codec_id.
      *
      * @param opts     dictionary to place options in
      * @param codec_id ID of the codec that should be filtered for
      * @param s Corresponding format context.
      * @param st A stream from s for which the options should be filtered.
      * @param codec A codec obtained from avcodec_find_encoder() or avcodec_find_decoder().
      * @return a pointer to the created dictionary
      */
        public static IntPtr filter_codec_opts(
            IntPtr opts,
            AVCodecID codec_id,
            ref AVFormatContext s,
            IntPtr st,
            IntPtr codec)
        {
            // ret starts at IntPtr.Zero and av_dict_set allocates it on the first accepted key, so
            // IntPtr.Zero is returned both when nothing matches and on the early exits. flags
            // picks encoding options when s has an output format and decoding options otherwise.
            // The caller owns a non-zero result and frees it with av_dict_free.
            IntPtr ret = IntPtr.Zero;
            IntPtr t;
            int flags = s.oformat != IntPtr.Zero ? AVUtil.AV_OPT_FLAG_ENCODING_PARAM
                : AVUtil.AV_OPT_FLAG_DECODING_PARAM;
            char prefix = new char();
            IntPtr cc = AVCodecDll.avcodec_get_class();

            // Without a codec, the encoder or decoder for codec_id is looked up using the same
            // output-format test; when none exists, no options are returned.
            if (codec == IntPtr.Zero)
                codec = s.oformat != IntPtr.Zero ? AVCodecDll.avcodec_find_encoder(codec_id)
                                                  : AVCodecDll.avcodec_find_decoder(codec_id);
            if (codec == IntPtr.Zero)
                return IntPtr.Zero;

            AVCodec tavcodec = (AVCodec)Marshal.PtrToStructure(codec, typeof(AVCodec));

            // The media type adds its option flag and picks a one-letter prefix; for other types
            // prefix stays '\0' and only the unprefixed searches apply.
            switch (tavcodec.type)
            {
                case AVMediaType.AVMEDIA_TYPE_VIDEO:
                    prefix = 'v';
                    flags |= AVUtil.AV_OPT_FLAG_VIDEO_PARAM;
                    break;
                case AVMediaType.AVMEDIA_TYPE_AUDIO:
                    prefix = 'a';
                    flags |= AVUtil.AV_OPT_FLAG_AUDIO_PARAM;
                    break;
                case AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                    prefix = 's';
                    flags |= AVUtil.AV_OPT_FLAG_SUBTITLE_PARAM;
                    break;
                default:
                    break;
            }

            // An empty key with AV_DICT_IGNORE_SUFFIX matches every entry, and passing the
            // previous entry t continues after it, so the loop visits each entry once.
            t = AVUtil.av_dict_get(opts, "", IntPtr.Zero, AVUtil.AV_DICT_IGNORE_SUFFIX);
            while (t != IntPtr.Zero)
            {
                AVDictionaryEntry entry = (AVDictionaryEntry)Marshal.PtrToStructure(t, typeof(AVDictionaryEntry));

                int p = entry.key.IndexOf(':');
                string spec = p >= 0 ? entry.key.Substring(p) : null;
                string key;
                StringBuilder tempBuilder = new StringBuilder(entry.key);
                if (p >= 0)
                {
                    // The text after the colon is matched against st. A result of 0 skips the
                    // entry, and t must be advanced before continue or the same entry would be
                    // read forever. A result of 1 keeps the entry. Any other result abandons the
                    // whole filter with IntPtr.Zero.
                    switch (check_stream_specifier(ref s, st, spec.Substring(1)))
                    {
                        case 0:
                            t = AVUtil.av_dict_get(opts, "", t, AVUtil.AV_DICT_IGNORE_SUFFIX);
                            continue;
                        case 1:
                            // A NUL replaces the colon, and native code reading the key as a C
                            // string stops there, so 'b:v' matching this stream is looked up and
                            // stored as 'b'.
                            tempBuilder[p] = '\0';
                            break;
                        default:
                            return IntPtr.Zero;


                    }
                }
                key = tempBuilder.ToString();
                // A key is kept as is when the generic codec class or the codec's private class
                // knows it. Otherwise a key starting with the type prefix is retried without it,
                // so for a video codec 'vb' is stored as 'b' when only 'b' is a generic option.
                // Keys that fit neither are dropped.
                if (AVUtil.av_opt_find(cc, key, null, flags, AVUtil.AV_OPT_SEARCH_FAKE_OBJ) != IntPtr.Zero ||
                    (codec != IntPtr.Zero && tavcodec.priv_class != IntPtr.Zero &&
                     AVUtil.av_opt_find(tavcodec.priv_class,
                                        key, null, flags,
                                        AVUtil.AV_OPT_SEARCH_FAKE_OBJ) != IntPtr.Zero))
                {
                    AVUtil.av_dict_set(ref ret, key, entry.value, 0);
                }
                else if (tempBuilder[0] == prefix &&
                         AVUtil.av_opt_find(cc,
                                            key.Substring(1), null, flags,
                                            AVUtil.AV_OPT_SEARCH_FAKE_OBJ) != IntPtr.Zero)
                {
                    AVUtil.av_dict_set(ref ret, key.Substring(1), entry.value, 0);
                }

                t = AVUtil.av_dict_get(opts, "", t, AVUtil.AV_DICT_IGNORE_SUFFIX);
            }






            return ret;
        }

        /// <summary>
        /// Variant for a stream and codec passed as structures. The media type comes from the
        /// stream's codec context instead of the codec, and bcodec false means there is no codec to
        /// check. In that case every entry whose specifier matches, or that has none, is copied
        /// unchanged, because the !bcodec test accepts it.
        /// </summary>
        public static IntPtr filter_codec_opts(
	 IntPtr opts,
	 AVCodecID codec_id,
	 ref AVFormatContext s,
	 ref AVStream st,
	 ref AVCodec codec,bool bcodec)
        {
            IntPtr ret = IntPtr.Zero;
            IntPtr t = IntPtr.Zero;
            int flags = s.oformat != IntPtr.Zero ? AVUtil.AV_OPT_FLAG_ENCODING_PARAM
                : AVUtil.AV_OPT_FLAG_DECODING_PARAM;
            char prefix = new char();
            IntPtr cc = AVCodecDll.avcodec_get_class();
            if (!bcodec)
            {
                if (s.oformat != IntPtr.Zero) { AVCodecDll.avcodec_find_encoder(codec_id); } else { AVCodecDll.avcodec_find_decoder(codec_id); }
            }

            AVCodecContext tAVCodecContext = (AVCodecContext)Marshal.PtrToStructure(st.codec, typeof(AVCodecContext));
            switch (tAVCodecContext.codec_type)
            {
                case AVMediaType.AVMEDIA_TYPE_VIDEO:
                    prefix = 'v';
                    flags |= AVUtil.AV_OPT_FLAG_VIDEO_PARAM;
                    break;
                case AVMediaType.AVMEDIA_TYPE_AUDIO:
                    prefix = 'a';
                    flags |= AVUtil.AV_OPT_FLAG_AUDIO_PARAM;
                    break;
                case AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                    prefix = 's';
                    flags |= AVUtil.AV_OPT_FLAG_SUBTITLE_PARAM;
                    break;
                default:
                    break;
            }



            // Here av_dict_get sits in the loop condition, so continue for a non-matching
            // specifier still moves on to the next entry.
            while ((t = AVUtil.av_dict_get(opts, string.Empty, t, AVUtil.AV_DICT_IGNORE_SUFFIX)) != IntPtr.Zero)
            {
                string spec = null;
                AVDictionaryEntry entry = (AVDictionaryEntry)Marshal.PtrToStructure(t, typeof(AVDictionaryEntry));

                int p = entry.key.IndexOf(':');
                if (p >= 0)
                {
                    spec = entry.key.Substring(p);
                }

                StringBuilder sbldr = new StringBuilder(entry.key);
                if (p >= 0)
                {
                    switch (CMDUtils.check_stream_specifier(ref s, ref st, spec.Substring( 1))){
                        case 0:
                            continue;
                        case 1:
                            sbldr[p] = '\0';
                            break;
                        default:
                            return IntPtr.Zero;

                    }

                }


                // Writing the cut key back into entry changes only this managed copy of the entry,
                // not the source dictionary.
                entry.key = sbldr.ToString();
                if (AVUtil.av_opt_find(ref cc, entry.key, null, flags, AVUtil.AV_OPT_SEARCH_FAKE_OBJ)!= IntPtr.Zero||!bcodec||(codec.priv_class != IntPtr.Zero && AVUtil.av_opt_find(ref codec.priv_class, entry.key, null, flags, AVUtil.AV_OPT_SEARCH_FAKE_OBJ) != IntPtr.Zero))
                {
                    AVUtil.av_dict_set (ref ret, entry.key, entry.value, 0);
                }
                else if (sbldr[0] == prefix && AVUtil.av_opt_find (ref cc, entry.key.Substring(1), null, flags, AVUtil.AV_OPT_SEARCH_FAKE_OBJ)!= IntPtr.Zero)
            {
                    AVUtil.av_dict_set (ref ret, entry.key.Substring(1), entry.value, 0);
            }
        }
    return ret;
}
/// <summary>
/// Variant taking the codec as a pointer. When pcodec is IntPtr.Zero, the encoder or decoder for
/// codec_id is looked up. If that also fails, the pcodec == IntPtr.Zero test below keeps every
/// entry whose specifier matches, instead of returning nothing as the pointer-stream overload does.
/// </summary>
public static IntPtr filter_codec_opts(
	 IntPtr opts,
	 AVCodecID codec_id,
	 ref AVFormatContext s,
	 ref AVStream st,
	 IntPtr pcodec)
{
    IntPtr ret = IntPtr.Zero;
    IntPtr t = IntPtr.Zero;
    int flags = s.oformat != IntPtr.Zero ? AVUtil.AV_OPT_FLAG_ENCODING_PARAM
        : AVUtil.AV_OPT_FLAG_DECODING_PARAM;
    char prefix = new char();
    IntPtr cc = AVCodecDll.avcodec_get_class();
    if ( pcodec== IntPtr.Zero)
    {
        if (s.oformat != IntPtr.Zero) { pcodec=AVCodecDll.avcodec_find_encoder(codec_id); } else { pcodec=AVCodecDll.avcodec_find_decoder(codec_id); }
    }

        // Prefix and media flag come from the stream's codec context, so they are set even when no
        // codec was found.
        AVCodecContext tAVCodecContext = (AVCodecContext)Marshal.PtrToStructure(st.codec, typeof(AVCodecContext));
        switch (tAVCodecContext.codec_type)
    {
        case AVMediaType.AVMEDIA_TYPE_VIDEO:
            prefix = 'v';
            flags |= AVUtil.AV_OPT_FLAG_VIDEO_PARAM;
            break;
        case AVMediaType.AVMEDIA_TYPE_AUDIO:
            prefix = 'a';
            flags |= AVUtil.AV_OPT_FLAG_AUDIO_PARAM;
            break;
        case AVMediaType.AVMEDIA_TYPE_SUBTITLE:
            prefix = 's';
            flags |= AVUtil.AV_OPT_FLAG_SUBTITLE_PARAM;
            break;
        default:
            break;
    }

   

        while ((t = AVUtil.av_dict_get(opts,string.Empty , t, AVUtil.AV_DICT_IGNORE_SUFFIX))!=IntPtr.Zero)
        {
            string spec = null;
            AVDictionaryEntry entry = (AVDictionaryEntry)Marshal.PtrToStructure(t, typeof(AVDictionaryEntry));

            int p =entry.key.IndexOf(':');
        if (p >= 0)
        {
            spec = entry.key.Substring(p);
        }

       StringBuilder sbldr = new StringBuilder(entry.key);
        if (p >= 0)
        {
            switch (CMDUtils.check_stream_specifier(ref s, ref st, spec.Substring( 1))){
                case 0:
                    continue;
                case 1:
                    sbldr[p] = '\0';
                    break;
                default:
                    return IntPtr.Zero;

            }
            
        }


            entry.key = sbldr.ToString();
            // The codec structure is read again for each entry. With no codec, a default AVCodec
            // is used whose priv_class is zero, so only the generic search and the pcodec test
            // decide.
            AVCodec pc ;
            if (pcodec!= IntPtr.Zero)
                { pc = (AVCodec)Marshal.PtrToStructure(pcodec, typeof(AVCodec));
            }else
{
                pc =new AVCodec();
}
           if (AVUtil.av_opt_find(ref cc, entry.key, null, flags, AVUtil.AV_OPT_SEARCH_FAKE_OBJ)!= IntPtr.Zero||(pcodec == IntPtr.Zero)||(pc.priv_class != IntPtr.Zero && AVUtil.av_opt_find(ref pc.priv_class, entry.key, null, flags, AVUtil.AV_OPT_SEARCH_FAKE_OBJ) != IntPtr.Zero))
           {
                AVUtil.av_dict_set (ref ret, entry.key, entry.value, 0);
            }
                else if (sbldr[0] == prefix && AVUtil.av_opt_find (ref cc, entry.key.Substring(1), null, flags, AVUtil.AV_OPT_SEARCH_FAKE_OBJ)!= IntPtr.Zero)
            {
               
                    AVUtil.av_dict_set (ref ret, entry.key.Substring(1), entry.value, 0);
            }
}
// As with the other overloads, the caller owns the returned dictionary, and IntPtr.Zero can also
// mean that no entry was kept.
return ret;
}

    }
}
