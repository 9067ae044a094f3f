/*
 * Runs the demuxing side of playback. read_thread opens the input through the FFmpeg bindings,
 * probes and picks the audio, video and subtitle streams, and opens each one with
 * stream_component_open. It then loops, reading packets into the per-stream queues until
 * abort_request is set. Native FFmpeg structs are copied into managed values, edited and written
 * back, so a copy must be read again after any native call that may change it. Seeks are requested
 * by stream_seek, which sets seek_* fields on the shared VideoState and signals
 * continue_read_thread; the read loop carries them out. On exit or failure stream_component_close
 * tears down each opened stream, and failures push a user event to SDL.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Utility;
using Utility = Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Media.FFMpeg
{
    public partial class VideoPlayClass : BaseClass
    {
        /// <summary>
        /// Thread body working on the shared g_is state. It returns -1 only when that state is null
        /// and 0 in every other case, failures included. Failures are reported through a pushed SDL
        /// user event and through progress callbacks.
        /// </summary>
        private int read_thread(object arg)
        {

            // Local alias of the shared state; the fields written here are also read and written
            // by stream_component_open, stream_seek and stream_component_close.
            VideoState is1 = g_is;
            int err, i, ret;
            // One slot per media type holding the chosen stream index, where -1 means none. Filled
            // from the play task or from av_find_best_stream.
            int[] st_index = new int[(int)AVMediaType.AVMEDIA_TYPE_NB];
            AVPacket pkt = default(AVPacket);
            bool pkt_in_play_range = false;
            IntPtr[] opts;
            uint orig_nb_streams;
            // Private mutex used only to pair with is1.continue_read_thread for the timed waits in
            // the read loop.
            IntPtr wait_mutex = SDL.SDL_CreateMutex();
            long timestamp;


            for (i = 0; i < (int)AVMediaType.AVMEDIA_TYPE_NB; i++)
            {
                st_index[i] = -1;
            }

            // Without state nothing can be opened, so a user event two above SDL_USEREVENT is
            // pushed and -1 returned. The same event type is pushed on the later failure paths.
            if (is1 == null)
            {
                Utility.Log.E("read_thread is1 null");
                SDL.SDL_Event event1 = default(SDL.SDL_Event);
                event1.type = SDL.SDL_EventType.SDL_USEREVENT + 2;
                SDL.SDL_PushEvent(ref event1);
                return -1;
            }
            // The stream indices start at -1 and are set only by stream_component_open. The check
            // after opening and the cleanup at fail use them as opened markers.
            is1.last_video_stream = is1.video_stream = -1;
            is1.last_audio_stream = is1.audio_stream = -1;
            is1.last_subtitle_stream = is1.subtitle_stream = -1;

            try
            {
                #region new code
                // The context is allocated before avformat_open_input so the interrupt callback
                // can be installed on it first.
                is1.ic = AVFormatDll.avformat_alloc_context();
                // Managed copy of the native struct; the callback edit reaches FFmpeg only through
                // the StructureToPtr call below.
                AVFormatContext temp_ic = (AVFormatContext)Marshal.PtrToStructure(
                    is1.ic
                    , typeof(AVFormatContext));
                temp_ic.interrupt_callback.callback = decode_interrupt_cb;
                temp_ic.interrupt_callback.opaque = IntPtr.Zero;
                Marshal.StructureToPtr(temp_ic, is1.ic, true);

                Byte[] filename_bytes = Encoding.UTF8.GetBytes(is1.filename);
                // The file name is passed as UTF-8 bytes. is1.ic is passed by ref because
                // avformat_open_input may replace the pointer.
                err = AVFormatDll.avformat_open_input(ref is1.ic, filename_bytes, is1.iformat, ref format_opts);
                if (err < 0)
                {
                    Utility.Log.E(string.Format("{0} error:{1}", is1.filename, AVUtil.av_err2str((err))));
                    ret = -1;
                    goto fail;
                }
                // With an empty key and AV_DICT_IGNORE_SUFFIX, av_dict_get returns the first
                // remaining entry. Any option still left in format_opts after the open was not
                // consumed, so it is treated as an error.
                if (AVUtil.av_dict_get(format_opts, "", IntPtr.Zero, AVUtil.AV_DICT_IGNORE_SUFFIX)
                       != IntPtr.Zero)
                {
                    Utility.Log.E("Option not found.");
                    ret = AVUtil.AVERROR_OPTION_NOT_FOUND();
                    goto fail;
                }

                // Read again because avformat_open_input filled in the context after the earlier
                // copy was taken.
                temp_ic = (AVFormatContext)Marshal.PtrToStructure(
                    (is1.ic),
                    typeof(AVFormatContext));

                // A nonzero genpts sets AVFMT_FLAG_GENPTS, and the flag is written back to the
                // native context at once.
                if (genpts != 0)
                {
                    temp_ic.flags |= AVUtil.AVFMT_FLAG_GENPTS;
                    Marshal.StructureToPtr(temp_ic, is1.ic, true);
                }

                AVFormatDll.av_format_inject_global_side_data(is1.ic);

                // One option dictionary is built per stream from codec_opts. The stream count is
                // saved first because probing may add streams, and only that many dictionaries
                // exist to free.
                opts = FFmpegOption.setup_find_stream_info_opts(ref temp_ic, codec_opts);
                orig_nb_streams = temp_ic.nb_streams;


                err = CommonClass.Lock_Avformat_Find_Stream_Info(is1.ic, opts);
                // Each per-stream dictionary is freed whether or not probing succeeded.
                for (i = 0; i < orig_nb_streams; i++)
                {
                    AVUtil.av_dict_free(ref opts[i]);
                }
                opts = null;
                if (err < 0)
                {
                    Utility.Log.E(string.Format("{0} error:{1}", is1.filename, AVUtil.av_err2str((err))));
                    ret = -1;
                    goto fail;
                }
                // Read again because stream probing changes nb_streams, streams and the durations
                // in the native context.
                temp_ic = (AVFormatContext)Marshal.PtrToStructure(
                    (is1.ic),
                    typeof(AVFormatContext));
                // Clears the I/O end-of-file flag that probing may have left set before the first
                // packet read.
                if (temp_ic.pb != IntPtr.Zero)
                {
                    AVIOContext temp_pb = (AVIOContext)Marshal.PtrToStructure((temp_ic.pb), typeof(AVIOContext));
                    temp_pb.eof_reached = 0;
                    Marshal.StructureToPtr(temp_pb, temp_ic.pb, true);
                }

                AVInputFormat temp_iformat = (AVInputFormat)Marshal.PtrToStructure(
                    temp_ic.iformat,
                    typeof(AVInputFormat));

                // A negative seek_by_bytes means automatic. It becomes 1 when the format reports
                // timestamp discontinuities and is not named ogg, and 0 otherwise. A value of 0 or
                // more set elsewhere is kept as it is.
                if (seek_by_bytes < 0)
                {
                    seek_by_bytes = (((temp_iformat.flags & AVUtil.AVFMT_TS_DISCONT) != 0)
                        && (string.Compare("ogg", Marshal.PtrToStringAnsi(temp_iformat.name)) != 0) ? 1 : 0);
                }
                // is1.max_frame_duration is 10 s for formats flagged with timestamp
                // discontinuities and 3600 s for all others.
                is1.max_frame_duration = (temp_iformat.flags & AVUtil.AVFMT_TS_DISCONT) != 0 ? 10.0 : 3600.0;

                // long.MinValue marks an unset start time. When it is set, the container's own
                // start_time is added. Example: start_time 5 s plus a container start of 1.4 s
                // gives a target of 6.4 s in AV_TIME_BASE units. The long.MinValue and
                // long.MaxValue bounds accept any position.
                if (start_time != long.MinValue)
                {
                    long timestamp1;

                    timestamp1 = start_time;
                    if (temp_ic.start_time != long.MinValue)
                        timestamp1 += temp_ic.start_time;
                    ret = AVFormatDll.avformat_seek_file(is1.ic, -1, long.MinValue, timestamp1, long.MaxValue, 0);

                    // Read again after seeking, since the seek works on the native context.
                    temp_ic = (AVFormatContext)Marshal.PtrToStructure(
                                    (is1.ic),
                                    typeof(AVFormatContext));
                }

                // is_realtime decides from the format name and URL prefix; a true result later
                // turns on infinite_buffer when it is set to automatic.
                is1.realtime = is_realtime(ref temp_ic);

                // A file with no streams cannot be played; fail then closes the input.
                if (temp_ic.nb_streams <= 0 || temp_ic.streams == IntPtr.Zero)
                {
                    Log.E(is1.filename + "has no stream");
                    ret = -1;
                    goto fail;
                }

                // streams is a native array of AVStream pointers. It is copied into managed
                // IntPtrs so each stream can be read and written by address.
                IntPtr[] streams_bytes = new IntPtr[temp_ic.nb_streams];
                if (temp_ic.nb_streams > 0)
                    Marshal.Copy(temp_ic.streams, streams_bytes, 0, (int)temp_ic.nb_streams);
                // Every stream starts as discarded so the demuxer skips packets of unused streams.
                // stream_component_open sets AVDISCARD_DEFAULT only on the streams it opens.
                for (i = 0; i < temp_ic.nb_streams; i++)
                {
                    AVStream temp_st = (AVStream)Marshal.PtrToStructure(
                                    (streams_bytes[i]),
                                    typeof(AVStream));

                    temp_st.discard = AVDiscard.AVDISCARD_ALL;
                    Marshal.StructureToPtr(temp_st, streams_bytes[i], true);
                }

                // Video is picked first so the audio choice can be related to it. wanted_stream
                // supplies a requested index for each type.
                if (video_disable == 0)
                    st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO] =
                        AVFormatDll.av_find_best_stream(is1.ic, AVMediaType.AVMEDIA_TYPE_VIDEO,
                                     wanted_stream[(int)AVMediaType.AVMEDIA_TYPE_VIDEO], -1, IntPtr.Zero, 0);
                if (audio_disable == 0)
                {
                    // A play task with an explicit audio index overrides the automatic choice. The
                    // index is not checked here; it is bounded against nb_streams just before
                    // opening.
                    if (this.playtask != null && this.playtask.audio_stream != -1)
                        st_index[(int)AVMediaType.AVMEDIA_TYPE_AUDIO] = this.playtask.audio_stream;
                    else
                        st_index[(int)AVMediaType.AVMEDIA_TYPE_AUDIO] =
                            AVFormatDll.av_find_best_stream(is1.ic, AVMediaType.AVMEDIA_TYPE_AUDIO,
                                        wanted_stream[(int)AVMediaType.AVMEDIA_TYPE_AUDIO],
                                        st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO],
                                        IntPtr.Zero, 0);

                }
                // Subtitles are chosen only while video is enabled. They are related to the audio
                // stream when one was found, and to the video stream otherwise.
                if (video_disable == 0 && subtitle_disable == 0)
                {
                    if (this.playtask != null && this.playtask.subtitle_stream != -1)
                        st_index[(int)AVMediaType.AVMEDIA_TYPE_SUBTITLE] = this.playtask.subtitle_stream;
                    else
                        st_index[(int)AVMediaType.AVMEDIA_TYPE_SUBTITLE] =
                            AVFormatDll.av_find_best_stream(is1.ic, AVMediaType.AVMEDIA_TYPE_SUBTITLE,
                                        wanted_stream[(int)AVMediaType.AVMEDIA_TYPE_SUBTITLE],
                                        (st_index[(int)AVMediaType.AVMEDIA_TYPE_AUDIO] >= 0 ?
                                         st_index[(int)AVMediaType.AVMEDIA_TYPE_AUDIO] :
                                         st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO]),
                                        IntPtr.Zero, 0);

                }
                // A nonzero show_status prints the format description through av_dump_format.
                if (show_status != 0)
                    AVFormatDll.av_dump_format(is1.ic, 0, is1.filename, 0);



                // When bvob is set, origin_duration keeps the value it already had instead of the
                // container duration.
                if (!bvob)
                    origin_duration = temp_ic.duration;
                // Seconds used for progress reports. A play task's own positive duration takes
                // precedence over the container's.
                origin_duration_seconds = origin_duration / Const.AV_TIME_BASE;
                //更新时间播放进度
                if (playtask != null && playtask.duration > 0)
                    origin_duration_seconds = playtask.duration / Const.AV_TIME_BASE;
                origin_start_time = temp_ic.start_time;

                is1.show_mode = show_mode;
                // For video, the guessed sample aspect ratio and the coded size set the default
                // window size. A zero width leaves the default size unchanged.
                if (st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO] >= 0)
                {
                    AVRational sar = AVFormatDll.av_guess_sample_aspect_ratio(is1.ic, streams_bytes[st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO]], IntPtr.Zero);
                    AVStream temp_stream = (AVStream)Marshal.PtrToStructure(streams_bytes[st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO]],
                                    typeof(AVStream));
                    AVCodecContext codec = (AVCodecContext)Marshal.PtrToStructure(
                                    temp_stream.codec,
                                    typeof(AVCodecContext));
                    if (codec.width != 0)
                        set_default_window_size(codec.width, codec.height, sar);
                }



                /* open the streams */
                if (st_index[(int)AVMediaType.AVMEDIA_TYPE_AUDIO] >= 0)
                {
                    // An index from the play task may exceed the stream count. Such an index jumps
                    // to fail before the streams array is indexed with it.
                    if (st_index[(int)AVMediaType.AVMEDIA_TYPE_AUDIO] >= temp_ic.nb_streams)
                    {
                        Utility.Log.E(string.Format("audio stream_index={0} nb_streams={1}",
                                                    st_index[(int)AVMediaType.AVMEDIA_TYPE_AUDIO],
                                                    temp_ic.nb_streams));
                        ret = -1;
                        goto fail;
                    }
                    // The audio result is not kept: ret is reset to -1 next, so the show mode
                    // below depends only on whether video opened.
                    ret = stream_component_open(is1, st_index[(int)AVMediaType.AVMEDIA_TYPE_AUDIO], streams_bytes[st_index[(int)AVMediaType.AVMEDIA_TYPE_AUDIO]], temp_ic);
                }
                ret = -1;
                if (st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO] >= 0)
                {
                    if (st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO] >= temp_ic.nb_streams)
                    {
                        Utility.Log.E(string.Format("video stream_index={0} nb_streams={1}",
                                                    st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO],
                                                    temp_ic.nb_streams));
                        ret = -1;
                        goto fail;
                    }
                    ret = stream_component_open(is1, st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO], streams_bytes[st_index[(int)AVMediaType.AVMEDIA_TYPE_VIDEO]], temp_ic);
                }

                // A show mode is chosen here only when it is unset. It becomes video when the
                // video stream opened (ret >= 0), and RDFT otherwise, including files with no
                // video stream, where ret stays -1.
                if (is1.show_mode == ShowMode.SHOW_MODE_NONE)
                    is1.show_mode = ret >= 0 ? ShowMode.SHOW_MODE_VIDEO : ShowMode.SHOW_MODE_RDFT;
                if (st_index[(int)AVMediaType.AVMEDIA_TYPE_SUBTITLE] >= 0)
                {
                    if (st_index[(int)AVMediaType.AVMEDIA_TYPE_SUBTITLE] >= temp_ic.nb_streams)
                    {
                        Utility.Log.E(string.Format("subtitle stream_index={0} nb_streams={1}",
                                                    st_index[(int)AVMediaType.AVMEDIA_TYPE_SUBTITLE],
                                                    temp_ic.nb_streams));
                        ret = -1;
                        goto fail;
                    }
                    // A subtitle stream that fails to open is ignored, and playback goes on
                    // without it.
                    stream_component_open(is1, st_index[(int)AVMediaType.AVMEDIA_TYPE_SUBTITLE], streams_bytes[st_index[(int)AVMediaType.AVMEDIA_TYPE_SUBTITLE]], temp_ic);
                }
                // audio_stream and video_stream are assigned only inside stream_component_open, so
                // this rejects files where neither stream got that far.
                if (is1.video_stream < 0 && is1.audio_stream < 0)
                {
                    Utility.Log.E(string.Format("Failed to open file '{0}' or configure filtergraph", is1.filename));
                    ret = -1;
                    goto fail;
                }

                // A negative infinite_buffer means automatic. Realtime sources turn it on, which
                // disables the queue-full wait in the loop.
                if (infinite_buffer < 0 && is1.realtime)
                    infinite_buffer = 1;

                // When quit is already set, the read loop is skipped and cleanup runs directly.
                if (!quit)
                {
                    // bpause_afterinit leaves the stream opened but paused, reporting Initialized
                    // instead of Playing.
                    if (bpause_afterinit)
                    {
                        _playState = PlayState.Initialized;
                        is1.paused = 1;
                    }
                    else
                    {
                        _playState = PlayState.Playing;
                    }

                    //第一次更新进度条
                    if (videoPlayProgress != null)
                    {
                        // First progress report, sent only when the play task carries a positive
                        // duration.
                        if (playtask != null && playtask.duration > 0)
                            videoPlayProgress(new Progress_EventData() { currentTime = 0, duration = origin_duration_seconds, taskstate = Taskstate.TASK_INIT_FINISH }, null);
                    }

                    // Main demux loop. Each pass handles pause changes, a pending seek, attached
                    // pictures, queue throttling and looping, then reads one packet.
                    while (true)
                    {
                        // Apart from an I/O error on read, abort_request is the only way out of
                        // this loop.
                        if (is1.abort_request != 0)
                            break;
                        // Pause and resume are forwarded to the demuxer only when the state
                        // changes, tracked through last_paused.
                        if (is1.paused != is1.last_paused)
                        {
                            is1.last_paused = is1.paused;
                            if (is1.paused != 0)
                                is1.read_pause_return = AVFormatDll.av_read_pause(is1.ic);
                            else
                                AVFormatDll.av_read_play(is1.ic);
                        }

                        // Paused network streams (the rtsp format, or an mmsh: URL with an I/O
                        // context) are not read; the loop polls every 10 ms instead.
                        if (is1.paused != 0 && (string.Compare(
                              Marshal.PtrToStringAnsi(temp_iformat.name), "rtsp") == 0 || (temp_ic.pb != IntPtr.Zero && string.Compare(input_filename, 0, "mmsh:", 0, 5) == 0)))
                        {
                            /* wait 10 ms to avoid trying to get another packet */
                            SDL.SDL_Delay(10);
                            continue;
                        }
                        // Seek requested by stream_seek. seek_min is target - rel + 2 when rel is
                        // positive, and seek_max is target - rel - 2 when rel is negative.
                        // Example: target 10 s with rel +5 s accepts positions from 5 s plus two
                        // units upward. Target 10 s with rel -5 s accepts positions up to 15 s
                        // minus two units.
                        if (is1.seek_req != 0)
                        {
                            long seek_target = is1.seek_pos;
                            long seek_min = is1.seek_rel > 0 ? seek_target - is1.seek_rel + 2 : long.MinValue;
                            long seek_max = is1.seek_rel < 0 ? seek_target - is1.seek_rel - 2 : long.MaxValue;

                            ret = AVFormatDll.avformat_seek_file(is1.ic, -1, seek_min, seek_target, seek_max, is1.seek_flags);
                            // currenttime takes the target position even when the seek fails.
                            currenttime = seek_target / Const.AV_TIME_BASE;
                            // On success each open queue is emptied and then receives flush_pkt,
                            // so it holds only that marker ahead of packets from the new position.
                            if (ret >= 0)
                            {
                                if(is1.audio_stream >= 0){
                                    packet_queue_flush(ref is1.audioq);
                                    packet_queue_put(ref is1.audioq, ref flush_pkt);
                                }
                                if (is1.subtitle_stream >= 0)
                                {
                                    packet_queue_flush(ref is1.subtitleq);
                                    packet_queue_put(ref is1.subtitleq, ref flush_pkt);
                                }

                                if (is1.video_stream >= 0)
                                {
                                    packet_queue_flush(ref is1.videoq);
                                    packet_queue_put(ref is1.videoq, ref flush_pkt);
                                }
                                // The external clock is set to the target in seconds, or to NaN
                                // for byte seeks, where the offset gives no time.
                                if ((is1.seek_flags & AVUtil.AVSEEK_FLAG_BYTE) != 0)
                                    set_clock(ref is1.extclk, Double.NaN, 0);
                                else
                                    set_clock(ref is1.extclk, (seek_target) / (double)Const.AV_TIME_BASE, 0);
                            }
                            // The request is cleared even after a failed seek, so it is not
                            // retried. Attachments are queued again and eof cleared because
                            // reading restarts.
                            is1.seek_req = 0;
                            is1.queue_attachments_req = 1;
                            eof = 0;
                            if (is1.paused != 0)
                                step_to_next_frame(is1);
                        }
                        // For a video stream flagged as an attached picture, a copy of that
                        // picture is queued followed by a null packet. This runs after video opens
                        // and after every seek.
                        if (is1.queue_attachments_req != 0)
                        {
                            if (is1.video_alloc && (is1.video_st.disposition & AVUtil.AV_DISPOSITION_ATTACHED_PIC) != 0)
                            {
                                AVPacket copy = default(AVPacket);
                                // A failed copy jumps to fail with ret holding the negative error.
                                if ((ret = AVCodecDll.av_copy_packet(ref copy, ref is1.video_st.attached_pic)) < 0)
                                    goto fail;
                                packet_queue_put(ref is1.videoq, ref copy);
                                packet_queue_put_nullpacket(ref is1.videoq, is1.video_stream);
                            }
                            is1.queue_attachments_req = 0;
                        }

                        /* if the queue are full, no need to read more */
                        if (infinite_buffer < 1 &&
                              ((is1.audioq.size + is1.videoq.size + is1.subtitleq.size > MAX_QUEUE_SIZE ||
                                (((is1.audioq.nb_packets > 5) || is1.audio_stream < 0 || is1.audioq.abort_request != 0) &&
                                 (is1.videoq.nb_packets > 5 || is1.video_stream < 0 || is1.videoq.abort_request != 0 || (is1.video_st.disposition & AVUtil.AV_DISPOSITION_ATTACHED_PIC) != 0) &&
                                 (is1.subtitleq.nb_packets > 5 || is1.subtitle_stream < 0 || is1.subtitleq.abort_request != 0)))))
                        {
                            // Reached when buffering is limited and either the three queues
                            // together exceed MAX_QUEUE_SIZE, or each queue has more than 5
                            // packets, is unused, or is aborted. Video also counts as full when it
                            // is an attached picture. The wait lasts at most 10 ms and ends early
                            // when continue_read_thread is signalled.
                            SDL.SDL_LockMutex(wait_mutex);
                            SDL.SDL_CondWaitTimeout(is1.continue_read_thread, wait_mutex, 10);
                            SDL.SDL_UnlockMutex(wait_mutex);
                            continue;
                        }
                        if (is1.paused == 0 &&
                            (is1.audio_alloc == false || is1.audio_finished == is1.audioq.serial.Serial) &&
                            (is1.video_alloc == false || pictq_nb_remaining(is1) == 0) &&
                            (is1.audioq.size + is1.videoq.size + is1.subtitleq.size == 0 && loop != 1) && (loop == 0 || (--loop) != 0))
                        {
                            // Reached once playback has drained: not paused, audio absent or
                            // finished for the current queue serial, no pictures left, and every
                            // queue empty. loop 0 restarts forever and loop 1 never does. loop 3
                            // is decremented to 2, then 1, restarting twice before loop != 1
                            // fails. The restart seeks to start_time, or to 0 when it is unset.
                            stream_seek(is1, start_time != long.MinValue ? start_time : 0, 0, 0);
                        }
                        // pkt is reused for every read; each packet is either handed to a queue or
                        // freed below.
                        ret = AVFormatDll.av_read_frame(is1.ic, ref pkt);
                        if (ret < 0)
                        {
                            // Read again to reach the current pb pointer for the end-of-file and
                            // error checks.
                            temp_ic = (AVFormatContext)Marshal.PtrToStructure(
                                        (is1.ic),
                                        typeof(AVFormatContext));
                            if ((ret == AVUtil.AVERROR_EOF() || AVFormatDll.avio_feof(temp_ic.pb) != 0))
                            {
                                // Only the first end-of-file after a good read pushes one null
                                // packet into each open queue. eof and eof_starttime then record
                                // that this was done.
                                if (eof == 0)
                                {
                                    if (is1.video_stream >= 0)
                                        packet_queue_put_nullpacket(ref is1.videoq, is1.video_stream);
                                    if (is1.audio_stream >= 0)
                                        packet_queue_put_nullpacket(ref is1.audioq, is1.audio_stream);
                                    if (is1.subtitle_stream >= 0)
                                        packet_queue_put_nullpacket(ref is1.subtitleq, is1.subtitle_stream);
                                    eof = 1;
                                    eof_starttime = AVUtil.av_gettime_relative();
                                }

                            }
                            // If end-of-file arrives more than a second before temp_duration,
                            // progress keeps being reported; eof is 1 here, so the state is always
                            // TASK_CONVERTING. Once more than 5 * AV_TIME_BASE of
                            // av_gettime_relative time has passed, the reader seeks back to
                            // currenttime and restarts the timer. Example: temp_duration 120 with
                            // currenttime 100 qualifies, but currenttime 119.5 does not.
                            if (eof == 1 && currenttime < temp_duration - 1)
                            {
                                if (videoPlayProgress != null)
                                videoPlayProgress(new Progress_EventData()
                                {
                                    currentTime = currenttime,
                                    duration = temp_duration,
                                    taskstate = eof == 1 ? Taskstate.TASK_CONVERTING : Taskstate.TASK_DECODING
                                }, null);
                                if (AVUtil.av_gettime_relative() - eof_starttime > 5 * Const.AV_TIME_BASE)
                                {
                                    stream_seek(is1, (long)(currenttime * Const.AV_TIME_BASE), 0, 0);
                                    eof_starttime = AVUtil.av_gettime_relative();
                                }
                            }
                            // An error set on the I/O context ends the loop. Otherwise the reader
                            // waits up to 10 ms on continue_read_thread and tries again.
                            if ((temp_ic.pb != IntPtr.Zero && ((AVIOContext)Marshal.PtrToStructure(temp_ic.pb, typeof(AVIOContext))).error != 0))
                                break;
                            SDL.SDL_LockMutex(wait_mutex);
                            SDL.SDL_CondWaitTimeout(is1.continue_read_thread, wait_mutex, 10);
                            SDL.SDL_UnlockMutex(wait_mutex);
                            continue;
                        }
                        else
                        {
                            // Any successful read clears eof, so a later end-of-file is handled
                            // again from the start.
                            eof = 0;
                            eof_starttime = 0;
                        }

                        // A packet without a pts falls back to its dts for the play-range test.
                        timestamp = pkt.pts == AVUtil.AV_NOPTS_VALUE ? pkt.dts : pkt.pts;
                        if (pkt.stream_index == is1.audio_stream)
                        {
                            // The packet is kept when no duration limit is set, or when its time
                            // from the stream start, minus start_time in seconds, does not exceed
                            // duration. Example: timestamp 4,500,000 in a 1/90000 time base with
                            // stream start 0 is 50 s. With start_time unset and a 60 s duration,
                            // it is queued.
                            pkt_in_play_range = duration == long.MinValue ||
                                  ((double)(timestamp - (is1.audio_st.start_time != AVUtil.AV_NOPTS_VALUE ? is1.audio_st.start_time : 0))
                                      * AVUtil.av_q2d(is1.audio_st.time_base) - (double)(start_time != long.MinValue ? start_time : 0)
                            / Const.AV_TIME_BASE
                            <= ((double)duration / Const.AV_TIME_BASE));
                            if (pkt_in_play_range)
                                packet_queue_put(ref is1.audioq, ref pkt);
                        }
                        else if (pkt.stream_index == is1.video_stream)
                        {
                            // Same range test for video. Packets of an attached-picture stream are
                            // never queued here, because that picture is queued from attached_pic
                            // instead.
                            pkt_in_play_range = duration == long.MinValue || ((double)(timestamp - (is1.video_st.start_time != AVUtil.AV_NOPTS_VALUE ? is1.video_st.start_time : 0))
                                      * AVUtil.av_q2d(is1.video_st.time_base)
                            - (double)(start_time != long.MinValue ? start_time : 0) / Const.AV_TIME_BASE
                            <= ((double)duration / Const.AV_TIME_BASE));
                            if (pkt_in_play_range && (is1.video_st.disposition & AVUtil.AV_DISPOSITION_ATTACHED_PIC) == 0)
                                packet_queue_put(ref is1.videoq, ref pkt);
                        }
                        else if (pkt.stream_index == is1.subtitle_stream)
                        {
                            // Same range test for the subtitle stream.
                            pkt_in_play_range = duration == long.MinValue ||
                                  ((double)(timestamp - (is1.subtitle_st.start_time != AVUtil.AV_NOPTS_VALUE ? is1.subtitle_st.start_time : 0))
                                      * AVUtil.av_q2d(is1.subtitle_st.time_base) - (double)(start_time != long.MinValue ? start_time : 0)
                            / Const.AV_TIME_BASE
                            <= ((double)duration / Const.AV_TIME_BASE));
                            if (pkt_in_play_range)
                                packet_queue_put(ref is1.subtitleq, ref pkt);
                        }
                        else
                        {
                            // Packets from streams that were not opened are released immediately.
                            AVCodecDll.av_free_packet(ref pkt);
                        }
                        // Packets outside the play range are released here instead of being
                        // queued.
                        if (!pkt_in_play_range)
                        {
                            AVCodecDll.av_free_packet(ref pkt);
                        }

                        /* check if packet is in play range specified by user, then queue, otherwise discard */

                    }
                    /* wait until the end */
                    while (is1.abort_request == 0)
                    {
                        // After the loop exits, this waits in 100 ms steps until abort_request is
                        // set.
                        SDL.SDL_Delay(100);
                    }
                    ret = 0;
                }

                #endregion
                // Reached by every failure jump and by normal completion. Streams are closed
                // before the input because each close uses codec contexts reached through the
                // streams of is1.ic.
                fail: if (is1.audio_stream >= 0)
                    stream_component_close(is1, AVMediaType.AVMEDIA_TYPE_AUDIO);
                if (is1.video_stream >= 0)
                    stream_component_close(is1, AVMediaType.AVMEDIA_TYPE_VIDEO);
                if (is1.subtitle_stream >= 0)
                    stream_component_close(is1, AVMediaType.AVMEDIA_TYPE_SUBTITLE);
                if (is1.ic != IntPtr.Zero)
                {
                    // The format context is closed and the pointer cleared, so the is1.ic check
                    // skips it on any later pass.
                    AVFormatDll.avformat_close_input(ref is1.ic);
                    is1.ic = IntPtr.Zero;
                }
                // A nonzero ret means opening or reading failed. Progress is reported with the
                // container duration in seconds, and the failure event is pushed.
                if (ret != 0)
                {
                    if (videoPlayProgress != null)
                    {
                        if (playtask != null && playtask.duration > 0)
                            videoPlayProgress(new Progress_EventData() { currentTime = 0, duration = temp_ic.duration / (double)Const.AV_TIME_BASE, taskstate = Taskstate.TASK_INIT_FINISH }, null);
                    }
                    SDL.SDL_Event event1 = default(SDL.SDL_Event);
                    event1.type = SDL.SDL_EventType.SDL_USEREVENT + 2;
                    SDL.SDL_PushEvent(ref event1);
                }
            }
            catch (Exception ex)
            {
                // Any managed exception, including a marshalling error, is logged and reported
                // with the same event. The cleanup under fail is skipped in that case.
                Utility.Log.E(ex);
                SDL.SDL_Event event3 = default(SDL.SDL_Event);
                event3.type = SDL.SDL_EventType.SDL_USEREVENT + 2;
                SDL.SDL_PushEvent(ref event3);
            }
            return 0;

        }

        /// <summary>
        /// Calls calculate_display_rect with an available width of int.MaxValue and the frame
        /// height as the available height. It stores the resulting rectangle size as default_width
        /// and default_height.
        /// </summary>
        private void set_default_window_size(int width, int height, AVRational sar)
        {
            SDL.SDL_Rect rect = default(SDL.SDL_Rect);
            calculate_display_rect(ref rect, 0, 0, int.MaxValue, height, width, height, sar);
            default_width = rect.w;
            default_height = rect.h;
        }


        /// <summary>
        /// Count of queued pictures not yet shown. Example: pictq_size 3 with pictq_rindex_shown 1
        /// gives 2. The read loop restarts a looped file only when this is 0.
        /// </summary>
        private int pictq_nb_remaining(VideoState is1)
        {
            return is1.pictq_size - is1.pictq_rindex_shown;
        }



        /// <summary>
        /// Returns true when the demuxer is rtp, rtsp or sdp, or when an I/O context exists and the
        /// URL starts with rtp: or udp:. Only the first four characters are compared, so any name
        /// that begins with udp: matches whatever follows.
        /// </summary>
        private bool is_realtime(ref AVFormatContext s)
        {
            AVInputFormat temp_iformat = (AVInputFormat)Marshal.PtrToStructure(
                s.iformat,
                typeof(AVInputFormat));
            String format_name = Marshal.PtrToStringAnsi(temp_iformat.name);
            if (string.Compare(format_name, "rtp") == 0
                || string.Compare(format_name, "rtsp") == 0
               || string.Compare(format_name, "sdp") == 0)
                return true;

            // The filename field is a fixed byte array, decoded with the system default code page.
            String filename = Encoding.Default.GetString(s.filename);

            if (s.pb != IntPtr.Zero && (string.Compare(filename, 0, "rtp:", 0, 4) == 0
                                       || string.Compare(filename, 0, "udp:", 0, 4) == 0))
                return true;

            return false;
        }

        /// <summary>
        /// Opens the decoder for one stream and wires it into is1. Returns 0 on success, or -1 or a
        /// negative FFmpeg error on failure. The stream index field for a type is set only after
        /// the codec (and, for audio, the filters and device) opened. ic is a managed copy used
        /// only for option filtering.
        /// </summary>
        private int stream_component_open(VideoState is1, int stream_index, IntPtr pstream, AVFormatContext ic)
        {
            if (is1.ic == IntPtr.Zero)
                return -1;
            AVCodecContext avctx;
            AVCodec codec;
            string forced_codec_name = null;
            IntPtr opts = IntPtr.Zero;

            int ret = 0;
            // Local copy, so the clamp below does not change the configured lowres.
            int lowres = this.lowres;

            AVStream ptemp_stream = (AVStream)Marshal.PtrToStructure(
                pstream,
                typeof(AVStream));
            avctx = (AVCodecContext)Marshal.PtrToStructure(
                ptemp_stream.codec,
                typeof(AVCodecContext));

            // The decoder is first found from the stream's codec id; a forced codec name for the
            // media type may replace it.
            IntPtr protemp_codec = AVCodecDll.avcodec_find_decoder(avctx.codec_id);
            if (protemp_codec == IntPtr.Zero)
            {
                Utility.Log.E("error on finding decoder by codec_id.");
                return -1;
            }
            // last_*_stream records the chosen index even when opening fails later.
            switch (avctx.codec_type)
            {
                case AVMediaType.AVMEDIA_TYPE_AUDIO:
                    is1.last_audio_stream = stream_index;
                    forced_codec_name = this.audio_codec_name;
                    break;
                case AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                    is1.last_subtitle_stream = stream_index;
                    forced_codec_name = this.subtitle_codec_name;
                    break;
                case AVMediaType.AVMEDIA_TYPE_VIDEO:
                    is1.last_video_stream = stream_index;
                    forced_codec_name = this.video_codec_name;
                    break;
            }
            if (!string.IsNullOrEmpty(forced_codec_name))
                protemp_codec = AVCodecDll.avcodec_find_decoder_by_name(forced_codec_name);
            if (protemp_codec == IntPtr.Zero)
            {
                Utility.Log.E("error on finding decoder by codec_name.");
                return -1;
            }
            codec = (AVCodec)Marshal.PtrToStructure(
                protemp_codec,
                typeof(AVCodec));
            avctx.codec_id = codec.id;
            avctx.workaround_bugs = this.workaround_bugs;
            // lowres is clamped to the decoder's maximum: a request of 3 with a maximum of 2 uses
            // 2.
            int max_lowres = AVCodecDll.av_codec_get_max_lowres(ref codec);
            if (lowres > max_lowres)
                lowres = max_lowres;
            AVCodecDll.av_codec_set_lowres(ref avctx, lowres);
            if (lowres != 0)
                avctx.flags |= AVUtil.CODEC_FLAG_EMU_EDGE;
            if (fast != 0)
                avctx.flags2 |= AVUtil.CODEC_FLAG2_FAST;
            // Decoders with the DR1 capability also get CODEC_FLAG_EMU_EDGE.
            if ((codec.capabilities & AVUtil.CODEC_CAP_DR1) != 0)
                avctx.flags |= AVUtil.CODEC_FLAG_EMU_EDGE;
            // Options are filtered for this codec and stream. threads defaults to auto unless
            // already set, lowres is also passed as an option, and refcounted_frames is requested
            // for audio and video.
            opts = CMDUtils.filter_codec_opts(codec_opts, avctx.codec_id, ref ic, pstream, protemp_codec);
            if (AVUtil.av_dict_get(opts, "threads", IntPtr.Zero, 0) == IntPtr.Zero)
                AVUtil.av_dict_set(ref opts, "threads", "auto", 0);
            if (lowres != 0)
                AVUtil.av_dict_set_int(ref opts, "lowres", lowres, 0);
            if (avctx.codec_type == AVMediaType.AVMEDIA_TYPE_VIDEO || avctx.codec_type == AVMediaType.AVMEDIA_TYPE_AUDIO)
                AVUtil.av_dict_set(ref opts, "refcounted_frames", "1", 0);
            // Edits to the managed avctx must reach the native context before the codec opens from
            // it.
            Marshal.StructureToPtr(avctx, ptemp_stream.codec, true);

            if (CommonClass.Lock_Avcodec_Open(ptemp_stream.codec, protemp_codec, ref opts) < 0)
            {
                Utility.Log.E("error on open codec");
                return -1;
            }
            // Read again because the codec open writes into the native context.
            avctx = (AVCodecContext)Marshal.PtrToStructure(
                ptemp_stream.codec,
                typeof(AVCodecContext));

            // Any option the codec open left unconsumed fails the call, as with the format options
            // in read_thread.
            if (AVUtil.av_dict_get(opts, "", IntPtr.Zero, AVUtil.AV_DICT_IGNORE_SUFFIX) != IntPtr.Zero)
            {
                Utility.Log.E("Option not found.");
                return AVUtil.AVERROR_OPTION_NOT_FOUND();
            }
            // Undoes the blanket discard from read_thread so the demuxer delivers this stream's
            // packets, then writes the stream back.
            ptemp_stream.discard = AVDiscard.AVDISCARD_DEFAULT;

            Marshal.StructureToPtr(ptemp_stream, pstream, true);
            switch (avctx.codec_type)
            {
                case AVMediaType.AVMEDIA_TYPE_AUDIO:
                    // The filter source describes the decoder output; the channel layout passes
                    // through get_valid_channel_layout with the channel count.
                    is1.audio_filter_src.freq = avctx.sample_rate;
                    is1.audio_filter_src.channels = avctx.channels;
                    is1.audio_filter_src.channel_layout = (int)get_valid_channel_layout(avctx.channel_layout, avctx.channels);
                    is1.audio_filter_src.fmt = avctx.sample_fmt;
                    if ((ret = configure_audio_filters(is1, afilters, 0)) < 0)
                        return ret;
                    AVFilterContext sink = (AVFilterContext)Marshal.PtrToStructure(
                                                  is1.out_audio_filter,
                                                  typeof(AVFilterContext));
                    IntPtr link_ptr = Marshal.ReadIntPtr(sink.inputs, 0);
                    AVFilterLink link = (AVFilterLink)Marshal.PtrToStructure(
                                                  link_ptr,
                                                  typeof(AVFilterLink));
                    // audio_open fills audio_tgt and returns the hardware buffer size in bytes, or
                    // a negative value on failure.
                    int hw_buf_size = audio_open(is1, avctx.channel_layout, avctx.channels, avctx.sample_rate, ref is1.audio_tgt);
                    if (hw_buf_size < 0)
                        return -1;
                    is1.audio_hw_buf_size = hw_buf_size;
                    // The source format starts equal to the target, and the playback buffer starts
                    // empty.
                    is1.audio_src = is1.audio_tgt;
                    is1.audio_buf_size = 0; ;
                    is1.audio_buf_index = 0;

                    /* init averaging filter */
                    is1.audio_diff_avg_coef = Math.Exp(Math.Log(0.01) / 20);
                    // The coefficient above satisfies coef^20 = 0.01, about 0.794, so a difference
                    // carries 1% weight after 20 updates. The count restarts at 0.
                    is1.audio_diff_avg_count = 0;
                    /* since we do not have a precise anough audio fifo fullness,
                       we correct audio sync only if larger than this threshold */
                    is1.audio_diff_threshold = is1.audio_hw_buf_size / (double)(is1.audio_tgt.bytes_per_sec);

                    // The threshold above is one hardware buffer in seconds; for example, 8192
                    // bytes at 176400 bytes per second is about 0.046 s. The packet holders are
                    // reset, and audio_pkt_temp is given stream_index -1.
                    is1.audio_pkt = default(AVPacket);
                    is1.audio_pkt_temp = default(AVPacket);
                    is1.audio_pkt_temp.stream_index = -1;
                    // The fields read by the read loop are set before the queue starts and audio
                    // is unpaused.
                    is1.audio_stream = stream_index;
                    is1.audio_st = ptemp_stream;
                    is1.audio_codectxt = ptemp_stream.codec;
                    is1.audio_alloc = true;
                    packet_queue_start(ref is1.audioq);
                    // SDL audio playback starts here.
                    SDL.SDL_PauseAudio(0);
                    break;
                case AVMediaType.AVMEDIA_TYPE_VIDEO:
                    // The video fields are set before the thread is created, so video_thread finds
                    // them in place when it starts.
                    is1.video_stream = stream_index;
                    is1.video_codectxt = ptemp_stream.codec;
                    is1.video_st = ptemp_stream;
                    is1.video_alloc = true;
                    packet_queue_start(ref is1.videoq);
                    is1.video_tid = SDL.SDL_CreateThread(new SDL.SDL_ThreadFunction2(video_thread), "video_thread", null);
                    if (is1.video_tid == IntPtr.Zero)
                    {
                        Utility.Log.E("error on create video_thread");
                        return -1;
                    }
                    // Asks the read loop to queue an attached picture if this stream has one.
                    is1.queue_attachments_req = 1;
                    break;
                // Subtitle setup mirrors video, with its own queue and subtitle_thread.
                case AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                    is1.subtitle_stream = stream_index;
                    is1.subtitle_st = ptemp_stream;
                    is1.subtitle_codectxt = ptemp_stream.codec;
                    is1.subtitle_alloc = true;
                    packet_queue_start(ref is1.subtitleq);
                    is1.subtitle_tid = SDL.SDL_CreateThread(new SDL.SDL_ThreadFunction2(subtitle_thread), "subtitle_thread", null);
                    if (is1.subtitle_tid == IntPtr.Zero)
                    {
                        Utility.Log.E("error on create subtitle_thread");
                        return -1;
                    }
                    break;
            }
            return 0;
        }


        /// <summary>
        /// A pending seek is not replaced, and the new request is dropped. Otherwise the position,
        /// relative offset and byte flag are stored, seek_req is raised, and continue_read_thread
        /// is signalled to end the read loop's timed wait early.
        /// </summary>
        private void stream_seek(VideoState is1, long pos, long rel, int seek_by_bytes)
        {
            if (is1.seek_req == 0)
            {
                is1.seek_pos = pos;
                is1.seek_rel = rel;
                // The byte flag is cleared first so it reflects only this request.
                is1.seek_flags &= ~AVUtil.AVSEEK_FLAG_BYTE;
                if (seek_by_bytes != 0)
                    is1.seek_flags |= AVUtil.AVSEEK_FLAG_BYTE;
                is1.seek_req = 1;
                SDL.SDL_CondSignal(is1.continue_read_thread);
            }
        }

        /// <summary>
        ///  close a media stream
        /// </summary>
        private void stream_component_close(VideoState is1, AVMediaType codec_type)
        {
            try
            {
                switch (codec_type)
                {
                    case AVMediaType.AVMEDIA_TYPE_AUDIO:
                        // Audio teardown: the queue is aborted and the device closed, then the
                        // packet, resampler, buffers, frame, RDFT state and filter graph are freed
                        // before the codec closes. audio_stream returns to -1, so callers checking
                        // >= 0 skip a second close.
                        packet_queue_abort(ref is1.audioq);

                        SDL.SDL_CloseAudio();
                        packet_queue_flush(ref is1.audioq);
                        AVCodecDll.av_free_packet(ref is1.audio_pkt);
                        SWResample.swr_free(ref is1.swr_ctx);
                        Marshal.FreeHGlobal(is1.audio_buf1);
                        is1.audio_buf1 = IntPtr.Zero;
                        is1.audio_buf1_size = 0;
                        is1.audio_buf = IntPtr.Zero;
                        AVCodecDll.avcodec_free_frame(ref is1.frame);
                        if (is1.rdft != IntPtr.Zero)
                        {
                            AVCodecDll.av_rdft_end(is1.rdft);
                            AVUtil.av_freep(ref is1.rdft_data);
                            is1.rdft = IntPtr.Zero;
                            is1.rdft_bits = 0;
                        }
                        AVFilterDll.avfilter_graph_free(ref is1.agraph);
                        is1.audio_st.discard = AVDiscard.AVDISCARD_ALL;
                        AVCodecDll.avcodec_close(is1.audio_codectxt);
                        is1.audio_alloc = false;
                        is1.audio_stream = -1;
                        break;
                    case AVMediaType.AVMEDIA_TYPE_VIDEO:
                        // The picture condition is signalled under its mutex, and the thread is
                        // joined before the queue is flushed and the codec closed. This ensures
                        // video_thread has ended before its codec context is closed.
                        packet_queue_abort(ref is1.videoq);

                        SDL.SDL_LockMutex(is1.pictq_mutex);
                        SDL.SDL_CondSignal(is1.pictq_cond);
                        SDL.SDL_UnlockMutex(is1.pictq_mutex);

                        SDL.SDL_WaitThread(is1.video_tid, IntPtr.Zero);

                        packet_queue_flush(ref is1.videoq);
                        is1.video_st.discard = AVDiscard.AVDISCARD_ALL;
                        AVCodecDll.avcodec_close(is1.video_codectxt);
                        is1.video_alloc = false;
                        is1.video_stream = -1;
                        break;
                    case AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                        // Same order as video, using the subtitle picture mutex and condition and
                        // waiting for subtitle_thread.
                        packet_queue_abort(ref is1.subtitleq);

                        SDL.SDL_LockMutex(is1.subpq_mutex);
                        SDL.SDL_CondSignal(is1.subpq_cond);
                        SDL.SDL_UnlockMutex(is1.subpq_mutex);

                        SDL.SDL_WaitThread(is1.subtitle_tid, IntPtr.Zero);

                        packet_queue_flush(ref is1.subtitleq);

                        is1.subtitle_st.discard = AVDiscard.AVDISCARD_ALL;
                        AVCodecDll.avcodec_close(is1.subtitle_codectxt);
                        is1.subtitle_alloc = false;
                        is1.subtitle_stream = -1;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions during teardown are logged and not rethrown, so read_thread goes on
                // to close the other streams and the input.
                Utility.Log.E(ex);
            }
        }

    }
}
