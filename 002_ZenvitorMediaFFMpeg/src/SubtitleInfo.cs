/*
 * Turns a subtitle into a parsed list of timed lines and writes UTF-8 SRT temporary files from it.
 * The subtitle is either an external text file or a text stream extracted from a video. An
 * external file is first copied to a UTF-8 temp file. GetSubtitleContent then opens that copy with
 * FFmpeg, decodes the subtitle packets and stores start, end and plain text in the line list,
 * which CreateSRTSubtitle writes out, optionally shifted by a millisecond offset. sub_temp_path is
 * the shared working path: the parser reads it, and the UTF-8 and SRT steps replace it, while the
 * static helpers classify a chosen stream as bitmap or text and extract text streams to a
 * temporary .ass file through the conversion pipeline.
 */
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// Holds one subtitle selection and its settings; the setters for path, code page and time
    /// offset raise change so a caller can tell the output must be rebuilt.
    /// </summary>
    [Serializable]
    public class SubtitleInfo
    {
        /// <summary>
        /// Path of the file the parser reads; it is replaced by the UTF-8 copy, by the extracted
        /// .ass file or by a shifted SRT file as the steps run.
        /// </summary>
        public string sub_temp_path;
        /// <summary>
        /// Set true when JudgeEmbeddedsubGetTextSub extracts a text stream from the video, and
        /// false when the chosen stream is a bitmap subtitle.
        /// </summary>
        internal bool sub_embedded_text = false;

        private string _subtitles_path;
        public string subtitles_path
        {
            get { return _subtitles_path; }
            set
            {
                // The condition groups as empty OR (different AND existing), so null or empty is
                // always accepted, while a new path is taken only if that file exists; a missing
                // file or the same path leaves everything unchanged and raises no error.
                if (string.IsNullOrEmpty(value) || string.Compare(value, _subtitles_path) != 0 && File.Exists(value))
                {

                    _subtitles_path = value;

                    // Clearing the path also drops the working copy path, so a later parse cannot
                    // read a file built from the old subtitle; clearing does not raise change.
                    if (!string.IsNullOrEmpty(value))
                    {
                        change = true;
                    }
                    else
                    {
                        sub_temp_path = null;
                    }
                }

            }
        }

        /// <summary>
        /// 顺序索引 以外部字幕和外挂字幕结合 用来区分同一解码划分流.
        /// </summary>
        public int sub_index = -1;

        public string subtitles_type;
        /// <summary>
        /// -1 means no code page was chosen and the encoding is guessed without a hint; any other
        /// value is passed to Encoding.GetEncoding and used as the hint in CreateUTF8Subtitle.
        /// </summary>
        private int _codec_page = -1;
        public int codec_page
        {
            get { return _codec_page; }
            set
            {
                if (value != _codec_page)
                {
                    _codec_page = value;
                    change = true;
                }
            }
        }
        /// <summary>
        /// Offset in milliseconds added to each line's start and end when SetSubtitleTime writes
        /// the SRT file; negative values move subtitles earlier.
        /// </summary>
        private int _forward_backward_time = 0;
        public int forward_backward_time
        {
            get { return _forward_backward_time; }
            set
            {
                if (value != _forward_backward_time)
                {
                    _forward_backward_time = value;
                    change = true;
                }
            }
        }
        /// <summary>
        /// Starts true so a new instance counts as changed; the setters set it again, and nothing
        /// in this class resets it.
        /// </summary>
        public bool change = true;

        private List<AssLine> _list_assline;
        /// <summary>
        /// The setter body discards its value, so the list is filled only through the backing field
        /// by GetSubtitleContent.
        /// </summary>
        internal List<AssLine> list_assline
        {
            get { return _list_assline; }
            private set { }
        }
        public FontParam subtitle_params;
        /// <summary>
        /// 获取字幕临时文件路径.
        /// </summary>
        /// <param name="videoPath"></param>
        /// <param name="subtitle_index"></param>
        /// <returns></returns>
        internal static string GetTem_embeddedsubtitle(string videoPath, int subtitle_index)
        {
            // Temporary files go in a fixed folder under the user's temp directory, created on
            // first use, and each extraction gets a new GUID-based name with an .ass extension.
            string sub_temp_path = Path.Combine(Path.GetTempPath(), "Zenvitor\\Video Converter Studio");

            if (!Directory.Exists(sub_temp_path))
                Directory.CreateDirectory(sub_temp_path);

            sub_temp_path = PathExt.GetValidPath(sub_temp_path, Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture), ".ass");

            // A negative extraction result means the .ass file cannot be used, so null tells the
            // caller to give up.
            if (SubtitleInfo.GetEmbeddedSubtitle(videoPath, subtitle_index, sub_temp_path) < 0)
            {
                return null;
            }

            return sub_temp_path;
        }
        /// <summary>
        /// Judges the embbeddedsub get text sub.
        /// </summary>
        /// <param name="videoPath"></param>
        /// <param name="subtitle_stream"></param>
        /// <param name="subList"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static int JudgeEmbeddedsubGetTextSub(string videoPath, int subtitle_stream, List<StreamInfo> subList, [In]
            [Out]
        SubtitleInfo info)
        {
            // Each guard returns -1, the same value returned for a stream that is absent from
            // subList.
            if (!File.Exists(videoPath))
            {
                Log.E(videoPath + "doesn't exit");
                return -1;
            }

            if (subtitle_stream < 0)
            {
                Log.E("subtitle_stream < 0");
                return -1;
            }

            if (subList == null || subList.Count == 0)
            {
                Log.E("subList error");
                return -1;
            }

            int sub_index;
            // sub_index is the index field of the matching list entry, not the stream number; it
            // stays -1 when no entry has this stream_index.
            bool isImageSub = ISImageSubtitle(subtitle_stream, subList, out sub_index);

            if (sub_index >= 0)
            {
                //如果是内嵌文本字幕且不ass，需要转换
                if (!isImageSub)
                {
                    // A text stream with a known codec is extracted to a temporary .ass file and
                    // info is pointed at it, so later parsing reads that file instead of
                    // subtitles_path.
                    if (subList[sub_index].codec_id != AVCodecID.AV_CODEC_ID_NONE)
                    {
                        string sub_temp_path = SubtitleInfo.GetTem_embeddedsubtitle(
                            videoPath, sub_index);

                        if (sub_temp_path == null)
                        {
                            return -1;
                        }

                        info.sub_temp_path = sub_temp_path;
                        info.sub_index = sub_index;
                        info.sub_embedded_text = true;
                        info.subtitles_type = "ass";
                    }
                    else
                    {
                        // The unknown codec is only logged; info is left untouched and the index
                        // is still returned.
                        Log.W(string.Format("subtitle error subtitle_stream:{0} codec_id == AVCodecID.AV_CODEC_ID_NONE", subtitle_stream));
                    }
                }
                else
                {
                    // Bitmap subtitles are not parsed here; only the index is recorded.
                    info.sub_embedded_text = false;
                    info.sub_index = sub_index;
                }
            }

            return sub_index;
        }

        /// <summary>
        /// Parses sub_temp_path with FFmpeg into _list_assline and returns a negative value on
        /// failure; on success it returns the last decoder result, so callers test only for a
        /// negative value.
        /// </summary>
        private int GetSubtitleContent()
        {
            int ret = 0;
            IntPtr opts = IntPtr.Zero;
            IntPtr fmt_ctx = IntPtr.Zero;
            AVFormatContext fmt;
            AVCodecContext codecCtx;
            IntPtr sdec;
            IntPtr desc_ptr;
            AVCodecDescriptor desc;
            IntPtr tec_cxtptr = IntPtr.Zero;
            IntPtr stPtr;
            AVStream st;

            AVPacket packet = new AVPacket();
            try
            {
                //string to utf8 srt temp file
                if (!File.Exists(sub_temp_path))
                {
                    sub_temp_path = this.CreateUTF8Subtitle();

                    if (!File.Exists(sub_temp_path))
                    {
                        Log.E("create utf8 subtitle error: path = " + subtitles_path);
                        return -1;
                    }
                }

                // The native open call takes the path as a UTF-8 byte array, which keeps non-ASCII
                // paths intact.
                var bfilename = Encoding.UTF8.GetBytes(sub_temp_path);

                //Opens an input stream and reads the header.
                ret = AVFormatDll.avformat_open_input(ref fmt_ctx, bfilename,
                    IntPtr.Zero, IntPtr.Zero);
                if (ret < 0)
                {
                    throw new Exception("error on avformat_open_input,Unable to open " + subtitles_path);
                }

                ret = CommonClass.Lock_Avformat_Find_Stream_Info(fmt_ctx, null);
                if (ret < 0)
                {
                    throw new Exception("error on Avformat_Find_Stream_Info " + subtitles_path);
                }

                //Locates the preferred stream of a given type.
                ret = AVFormatDll.av_find_best_stream(fmt_ctx, AVMediaType.AVMEDIA_TYPE_SUBTITLE, -1, -1, IntPtr.Zero, 0);
                // On success av_find_best_stream returns the stream number, kept in stream and
                // compared with each packet's stream_index below.
                if (ret < 0)
                {
                    throw new Exception("Unable to locate subtitle stream in " + subtitles_path);
                }
                var stream = ret;
                fmt = (AVFormatContext)Marshal.PtrToStructure(fmt_ctx, typeof(AVFormatContext));

                // Guards the stream pointer array before it is used: nb_streams pointers are
                // copied from fmt.streams and the chosen entry is read from that copy.
                if (fmt.nb_streams == 0 || fmt.nb_streams < stream)
                {
                    throw new Exception("fmt.nb_streams error");
                }
                IntPtr[] intPtrs = new IntPtr[fmt.nb_streams];
                Marshal.Copy(fmt.streams, intPtrs, 0, (int)fmt.nb_streams);
                stPtr = intPtrs[stream]; //st is stream
                st = (AVStream)Marshal.PtrToStructure(stPtr, typeof(AVStream));
                // The stream's own codec context serves as the decoder context and is what the
                // finally block closes.
                tec_cxtptr = st.codec;
                codecCtx = (AVCodecContext)Marshal.PtrToStructure(tec_cxtptr, typeof(AVCodecContext));
                sdec = AVCodecDll.avcodec_find_decoder(codecCtx.codec_id);
                if (sdec == IntPtr.Zero)
                {
                    Log.E("Failed to find subtitle codec ", Marshal.PtrToStringAuto(AVCodecDll.avcodec_get_name(codecCtx.codec_id)));
                    return -22;
                }

                //check
                desc_ptr = AVCodecDll.avcodec_descriptor_get(codecCtx.codec_id);

                if (desc_ptr != IntPtr.Zero)
                {
                    desc = (AVCodecDescriptor)Marshal.PtrToStructure(desc_ptr, typeof(AVCodecDescriptor));

                    // AV_CODEC_PROP_TEXT_SUB
                    if ((desc.props & 0x20000) == 0)
                    {
                        Log.E("Only text based subtitles are currently supported");
                        return AVUtil.AVERROR_PATCHWELCOME();
                    }
                }

                //Initializes an IntPtr to AVDictionary of codec options and opens a codec.
                ret = CommonClass.Lock_Avcodec_Open(tec_cxtptr, sdec, ref opts);
                if (ret < 0)
                {
                    throw new Exception("subtitle avcodec_open2 error");
                }


                //Initializes optional fields of a packet.
                AVCodecDll.av_init_packet(ref packet);
                // Empty data and size leave the packet ready for av_read_frame to fill.
                packet.data = IntPtr.Zero;
                packet.size = 0;

                int data_present = 0;
                AVSubtitle sub = new AVSubtitle();
                int n;
                _list_assline = new List<AssLine>();
                long start_time = 0;
                string text = null;
                // Matches each brace block lazily, so style overrides are stripped while text
                // between blocks stays; for example "{\b1}Hi{\b0} there" becomes "Hi there".
                Regex pattern = new Regex(@"\{.*?\}");

                //av_read_frame return 0 or AVERROR!
                //Return the next frame of a stream. This function returns what is stored in the file, and 
                //does not validate that what is there are valid frames for the decoder. 
                //It will split what is stored in the file into frames and return one for each call. 
                //It will not omit invalid data between valid frames so as to give the decoder the maximum information possible for decoding.
                while (AVFormatDll.av_read_frame(fmt_ctx, ref packet) >= 0)
                {
                    if (packet.stream_index == stream)
                    {
                        ret = AVCodecDll.avcodec_decode_subtitle2(tec_cxtptr, out sub, ref data_present, ref packet);

                        // Only decoded events with at least one rect are used, and only the first
                        // rect's ass string is read.
                        if (ret >= 0 && data_present != 0 && sub.num_rects > 0)
                        {
                            if (sub.rects == IntPtr.Zero)
                            {
                                continue;
                            }

                            IntPtr curPtr = Marshal.ReadIntPtr(sub.rects);

                            if (curPtr == IntPtr.Zero)
                            {
                                continue;
                            }

                            var currect = (AVSubtitleRect)Marshal.PtrToStructure(curPtr, typeof(AVSubtitleRect));

                            IntPtr ass = currect.ass;

                            if (ass == IntPtr.Zero)
                            {
                                continue;
                            }

                            n = CommonClass.IntptrBytesLen(ass);

                            if (n > 0)
                            {
                                byte[] bts = new byte[n];
                                Marshal.Copy(ass, bts, 0, n);
                                string str = Encoding.UTF8.GetString(bts);

                                // The decoded line is comma separated with the text starting at
                                // field 9; since the text may itself hold commas, fields 9 onward
                                // are joined again, e.g. fields 9 and 10 of "Hello" and " world"
                                // give "Hello, world", and fewer than ten fields skip the event.
                                string[] strArray = str.Split(new char[] { ',' });

                                if (strArray == null || strArray.Length < 10)
                                {
                                    continue;
                                }

                                text = null;

                                if (strArray.Length > 10)
                                {
                                    for (int i = 9; i < strArray.Length; i++)
                                    {
                                        text = text + strArray[i] + ",";
                                    }
                                    text = text.Substring(0, text.Length - 1);
                                }
                                else
                                {
                                    text = strArray[9];
                                }

                                text = pattern.Replace(text, "");

                                // pts is in FFmpeg's microsecond time base, so dividing by 1000
                                // gives milliseconds, and the display times are milliseconds
                                // relative to it; pts 5000000 with display 0 to 2500 stores start
                                // 5000 and end 7500.
                                start_time = sub.pts / 1000;
                                _list_assline.Add(new AssLine
                                {
                                    StartTime = start_time,
                                    EndTime = sub.end_display_time - sub.start_display_time + start_time,
                                    Text = text
                                });
                            }
                        }
                    }

                    // Releases the packet and the decoded subtitle so the next read starts from
                    // empty structures.
                    AVCodecDll.av_free_packet(ref packet);
                    AVCodecDll.avsubtitle_free(ref sub);
                }
            }
            catch (Exception ex)
            {
                // Any thrown failure is logged and reported as -1; the finally block still frees
                // the options, closes the codec context if one was taken from the stream and
                // closes the input.
                Log.E(ex.Message);
                ret = -1;
            }
            finally
            {
                AVUtil.av_dict_free(ref opts);
                if (tec_cxtptr != IntPtr.Zero)
                {
                    AVCodecDll.avcodec_close(tec_cxtptr);
                }
                if (fmt_ctx != IntPtr.Zero)
                {
                    AVFormatDll.avformat_close_input(ref fmt_ctx);
                }
            }


            return ret;
        }

        /// <summary>
        /// 如果找到字幕则返回流索引. 否则返回-1.
        /// </summary>
        /// <param name="videoPath"></param>
        /// <param name="subtitle_index"></param>
        /// <param name="subtitle_path"></param>
        /// <returns></returns>
        public static int GetEmbeddedSubtitle(string videoPath, int subtitle_index, string subtitle_path)
        {
            // Runs a subtitle-extraction conversion from videoPath into subtitle_path and returns
            // the converter's init result unchanged; callers treat a negative value as failure.
            int ret = 0;
            ConvertTask _convertTask = new ConvertTask
            {
                in_file = videoPath,
                subtitle_stream = subtitle_index,
                convert_type = ConvertType.ExtracSubtitle,
                out_file = subtitle_path
            };
            VideoConvert format_Convert = new VideoConvert();
            format_Convert.ResourceCleanupRegister(_convertTask);
            ret = format_Convert.VideoConvertInit(_convertTask);
            return ret;
        }

        /// <summary>
        /// Creates the UTF8 subtitle.
        /// </summary>
        /// <returns></returns>
        internal string CreateUTF8Subtitle()
        {
            // Copies subtitles_path into a new temp file with the same extension, rewritten as
            // UTF-8 without a byte order mark; returns null when the source is missing or no
            // encoding is found.
            if (!File.Exists(subtitles_path))
            {
                Log.E(string.Format("subtitle file {0} doesn't exist!", subtitles_path));
                return null;
            }

            string subtitle_path = Path.Combine(Path.GetTempPath(), "Zenvitor\\Video Converter Studio");

            if (!Directory.Exists(subtitle_path))
                Directory.CreateDirectory(subtitle_path);

            subtitle_path = PathExt.GetValidPath(subtitle_path, Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture), Path.GetExtension(subtitles_path));

            Encoding encoding;
            // With codec_page at -1 the encoding is guessed without a hint; otherwise the chosen
            // code page is passed in as the hint.
            if (codec_page == -1)
            {
                encoding = FileInfoExt.GuessTextEncoding(new FileInfo(subtitles_path));
            }
            else
            {
                encoding = FileInfoExt.GuessTextEncoding(new FileInfo(subtitles_path), Encoding.GetEncoding(codec_page));
            }


            if (encoding == null)
            {
                Log.E("error subtitles format!");
                return null;
            }

            // The reader's byte-order-mark detection is on, so a BOM in the file overrides the
            // guessed encoding.
            using (StreamReader r = new StreamReader(subtitles_path, encoding, true))
            {
                //write to idx to utf8File
                using (StreamWriter sw = new StreamWriter(subtitle_path, false, new UTF8Encoding(false)))
                {
                    sw.Write(r.ReadToEnd());
                }
            }

            return subtitle_path;
        }

        /// <summary>
        /// Builds a plain SRT with no time shift by making a UTF-8 copy, parsing it and writing it
        /// out; returns null if any step fails.
        /// </summary>
        internal string CreateUTF8CleanSubtitle()
        {
            if (!File.Exists(subtitles_path))
            {
                Log.E(string.Format("subtitle file {0} doesn't exist!", subtitles_path));
                return null;
            }

            string tmpPath = this.CreateUTF8Subtitle();
            if (tmpPath == null)
            {
                return null;
            }

            // Pointing sub_temp_path at the copy first lets GetSubtitleContent skip making a
            // second copy.
            this.sub_temp_path = tmpPath;

            int ret = GetSubtitleContent();

            if (ret < 0)
            {
                return null;
            }

            // The list was filled by the parse above, so CreateSRTSubtitle writes it without
            // parsing again.
            tmpPath = CreateSRTSubtitle(0);

            return tmpPath;
        }

        /// <summary>
        /// 处理时间偏移.
        /// </summary>
        /// <returns></returns>
        internal int SetSubtitleTime()
        {
            // A zero offset leaves sub_temp_path as it is; otherwise the shifted SRT replaces it,
            // and -1 is returned only when the SRT cannot be written.
            if (forward_backward_time == 0)
            {
                return 0;
            }

            string tmpPath = CreateSRTSubtitle(forward_backward_time);

            if (tmpPath == null)
            {
                return -1;
            }

            this.sub_temp_path = tmpPath;

            return 0;
        }

        /// <summary>
        /// Writes the parsed lines as SRT with time added in milliseconds, parsing sub_temp_path
        /// first if the list is empty; returns null only when that parse fails.
        /// </summary>
        private string CreateSRTSubtitle(int time)
        {
            int ret = 0;
            if (list_assline == null || list_assline.Count == 0)
            {
                ret = GetSubtitleContent();
                if (ret < 0)
                {
                    return null;
                }
            }

            string subtitle_path = Path.Combine(Path.GetTempPath(), "Zenvitor\\Video Converter Studio");

            if (!Directory.Exists(subtitle_path))
                Directory.CreateDirectory(subtitle_path);

            subtitle_path = PathExt.GetValidPath(subtitle_path, Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture), ".srt");
            // The writer is disposed in the finally block so the file is closed even when a write
            // throws.
            StreamWriter sw = new StreamWriter(subtitle_path, false, new UTF8Encoding(false));

            AssLine assline;
            int v, i;
            try
            {
                v = 0;
                for (i = 0; i < this._list_assline.Count; i++)
                {
                    assline = this._list_assline[i];

                    // With a negative offset, lines that would end before zero are dropped and
                    // counted in v; at -3000 a 1000 to 2500 line is dropped, and a 2000 to 4000
                    // line is written as 0 to 1000 because the start is clamped at zero.
                    if (time < 0 && assline.EndTime + time < 0)
                    {
                        v++;
                        continue;
                    }

                    // Writing i - v keeps the sequence numbers consecutive after dropped lines.
                    sw.WriteLine(i - v);
                    sw.WriteLine(string.Format("{0} --> {1}", CommonClass.ConvertMillisecondToTime(assline.StartTime + time > 0 ? assline.StartTime + time : 0), CommonClass.ConvertMillisecondToTime(assline.EndTime + time)));
                    sw.WriteLine(assline.Text);

                }
            }
            finally
            {
                sw.Dispose();
            }

            return subtitle_path;
        }

        /// <summary>
        /// Finds the entry whose stream_index equals subtitle_stream and reports whether its codec
        /// is a bitmap subtitle, passing that entry's index field out through index.
        /// </summary>
        internal static bool ISImageSubtitle(int subtitle_stream, List<StreamInfo> subList, out int index)
        {

            // No chosen stream, or no list, counts as an image with index -1, so callers take the
            // non-text path.
            if (subtitle_stream == -1 || subList == null || subList.Count == 0)
            {
                index = -1;
                return true;
            }

            if (subtitle_stream != -1)
            {
                foreach (var sub in subList)
                {
                    if (sub.stream_index == subtitle_stream)
                    {
                        index = sub.index;

                        if (CommonClass.IS_SUBTITLE_BITMAP(sub.codec_id))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            // A stream absent from the list is also treated as an image subtitle.
            index = -1;
            return true;
        }
        /// <summary>
        /// Same lookup without the index: true for no stream, no list, an absent stream or a bitmap
        /// codec, and false only for a listed text codec.
        /// </summary>
        internal static bool ISImageSubtitle(int subtitle_stream, List<StreamInfo> subList)
        {

            if (subtitle_stream == -1 || subList == null || subList.Count == 0)
            {
                return true;
            }


            foreach (var sub in subList)
            {
                if (sub.stream_index == subtitle_stream)
                {
                    if (CommonClass.IS_SUBTITLE_BITMAP(sub.codec_id))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }



            return true;
        }
    }

}
