/*
 * Decodes subtitle packets on a background thread and paces decoded video frames against the
 * playback clock inside an SDL event-polling loop. It also renders the current frame into a
 * WinForms PictureBox through an SDL renderer, reports playback progress through a callback, and
 * can draw an audio waveform or spectrum. Subtitles move through a six-slot ring: subtitle_thread
 * fills slots and increments subpq_size under subpq_mutex, and video_refresh retires them and
 * signals subpq_cond. Video frames come from a three-slot picture ring read at pictq_rindex plus
 * pictq_rindex_shown. Both threads share the single VideoState held in g_is.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Media.FFMpeg
{
    public partial class VideoPlayClass : BaseClass
    {
        private const int SDL_AUDIO_MAX_CALLBACKS_PER_SEC = 30;
        private const int SAMPLE_CORRECTION_PERCENT_MAX = 10;
        private const int AUDIO_DIFF_AVG_NB = 20;
        /// <summary>
        /// Default wait per loop pass in seconds (10 ms); video_refresh can only shorten it, never
        /// lengthen it.
        /// </summary>
        private const double REFRESH_RATE = 0.01;
        /// <summary>
        /// Capacity of the audio sample ring (524288 samples); every read index in
        /// video_audio_display wraps modulo this size.
        /// </summary>
        private const int SAMPLE_ARRAY_SIZE = (8 * 65536);
        /// <summary>
        /// A nonzero value skips video_display and the visualization timing in video_refresh.
        /// </summary>
        internal int display_disable;
        /// <summary>
        /// A nonzero value enables the progress-callback block at the end of video_refresh while
        /// playback is unpaused.
        /// </summary>
        private int show_status;
        private long duration;
        /// <summary>
        /// A value above zero always allows late frames to be dropped; any other nonzero value
        /// allows drops only when video is not the master clock.
        /// </summary>
        private int framedrop;
        private ShowMode show_mode;
        private double rdftspeed;
        /// <summary>
        /// Timestamp in microseconds from av_gettime_relative; the cursor is hidden once it is more
        /// than one second old.
        /// </summary>
        private long cursor_last_shown;
        private int cursor_hidden;
        internal long audio_callback_time;
        /// <summary>
        /// Marker packet recognised by its data pointer; a packet with the same data triggers a
        /// decoder flush instead of decoding.
        /// </summary>
        private AVPacket flush_pkt;
        private VideoState g_is;
        private PictureBox picBox;
        private VideoProgressEventHandler videoPlayProgress;
        private IntPtr sdlscreen;
        private IntPtr sdlRender;
        private ConvertTask playtask;
        private string error;
        /// <summary>
        /// Serialises free_subpicture calls made from the refresh path.
        /// </summary>
        private Object sub_lock = new Object();
        private bool bpause_after_finish;
        private bool bavs = false;
        /// <summary>
        /// Start offset in seconds subtracted from the master clock so reported progress begins at
        /// zero; it is set once, from origin_start_time.
        /// </summary>
        private double last_time;
        /// <summary>
        /// Incremented and reset within the same call, so the progress block runs on every unpaused
        /// refresh.
        /// </summary>
        private int timer;
        /// <summary>
        /// Ensures the TASK_FINISH progress event is raised only once per playback.
        /// </summary>
        private bool finish;
        private bool play_image;
        private long origin_duration;
        private long origin_duration_seconds;
        private long origin_start_time;
        private int eof;
        private double currenttime;
        private double tmp_currenttime;
        private long temp_duration;
        private int data_len;
        /// <summary>
        /// Set after a captured frame has been copied into YUV_data; volatile because another
        /// thread reads it.
        /// </summary>
        private volatile bool bget_yuvdata;
        /// <summary>
        /// Capture request flag; video_image_display copies one frame and then clears the flag.
        /// </summary>
        private volatile bool bcapture_pic;
        private bool asetrate;
        private double last_pts;
        /// <summary>
        /// Unmanaged buffer that receives a captured frame; it is allocated on the first capture
        /// and reused afterwards.
        /// </summary>
        private volatile IntPtr YUV_data;

        /// <summary>
        /// Producer loop for the subtitle ring: it takes packets from subtitleq, decodes bitmap
        /// subtitles into the slot at subpq_windex and publishes them by incrementing subpq_size.
        /// It returns 0 when the queue is aborted or packet_queue_get fails.
        /// </summary>
        private int subtitle_thread(object arg)
        {
            VideoState is1 = g_is;
            SubPicture sp;
            AVPacket pkt1, pkt, flush_pkt;

            pkt1 = default(AVPacket);
            int got_subtitle = 0;
            SerialClass serial = new SerialClass();
            double pts = 0.0;
            int i, j;
            int r = 0, g = 0, b = 0, y, u, v, a = 0;
            while (true)
            {
                // While paused, the loop polls every 10 ms instead of pulling packets; an abort
                // request breaks the wait.
                while (is1.paused != 0 && is1.subtitleq.abort_request == 0)
                    SDL.SDL_Delay(10);

                // Blocking get (block argument 1); a negative result means the queue was aborted,
                // which ends the thread.
                if (packet_queue_get(ref is1.subtitleq, ref pkt1, 1, serial) < 0)
                    break;
                pkt = pkt1;
                flush_pkt = this.flush_pkt;
                // The flush marker appears after a seek; resetting the decoder discards state from
                // before the seek, and no slot is consumed.
                if (pkt.data == flush_pkt.data)
                {
                    AVCodecDll.avcodec_flush_buffers(is1.subtitle_codectxt);
                    continue;
                }

                SDL.SDL_LockMutex(is1.subpq_mutex);

                // Back-pressure: when all six slots are full, the thread sleeps until
                // video_refresh frees one and signals subpq_cond.
                while (is1.subpq_size >= 6 &&
                       is1.subtitleq.abort_request == 0)
                {
                    SDL.SDL_CondWait(is1.subpq_cond, is1.subpq_mutex);
                }

                SDL.SDL_UnlockMutex(is1.subpq_mutex);

                // Re-checked after waking, because the condition wait also ends on abort.
                if (is1.subtitleq.abort_request != 0)
                    return 0;

                // SubPicture is a reference type (video_refresh compares it to null), so decoding
                // into sp fills the ring slot directly.
                sp = is1.subpq[is1.subpq_windex];

                pts = 0;
                // long.MinValue marks a missing timestamp. Otherwise the pts is converted through
                // the stream time base: for example, time base 1/90000 with pts 180000 gives 2.0
                // s.
                if (pkt.pts != long.MinValue)
                    pts = AVUtil.av_q2d(is1.subtitle_st.time_base) * pkt.pts;
                AVCodecDll.avcodec_decode_subtitle2(is1.subtitle_codectxt, out sp.sub, ref got_subtitle, ref pkt);

                // Only format 0 (bitmap) subtitles are kept. A decoder-provided pts in
                // microseconds overrides the packet time: for example, 2500000 becomes 2.5 s.
                if (got_subtitle != 0 && sp.sub.format == 0)
                {
                    if (sp.sub.pts != long.MinValue)
                    {
                        pts = sp.sub.pts / 1000000.0;
                    }

                    sp.pts = pts;
                    // Stores the queue generation at the time of the get; video_refresh drops any
                    // entry whose serial no longer matches after a seek.
                    sp.serial = serial.Serial;

                    // sub.rects points to an unmanaged array of rect pointers, which is copied out
                    // before each rect is marshalled.
                    IntPtr[] pIntPtr = new IntPtr[sp.sub.num_rects];
                    if (sp.sub.num_rects > 0)
                        Marshal.Copy(sp.sub.rects, pIntPtr, 0, (int)sp.sub.num_rects);
                    for (i = 0; i < sp.sub.num_rects; i++)
                    {
                        AVSubtitleRect rect = (AVSubtitleRect)Marshal.PtrToStructure(pIntPtr[i], typeof(AVSubtitleRect));
                        // Converts each rect palette in place. data[1] holds nb_colors RGBA
                        // entries of 4 bytes each, and each entry is rewritten as YUVA using the
                        // CCIR coefficients, keeping alpha.
                        for (j = 0; j < rect.nb_colors; j++)
                        {
                            CommonClass.RGBA_IN(ref r, ref g, ref b, ref a, (IntPtr)(rect.pict.data[1] + j * 4));//RGBA(j)
                            y = CommonClass.RGB_TO_Y_CCIR(r, g, b);
                            u = CommonClass.RGB_TO_U_CCIR(r, g, b, 0);
                            v = CommonClass.RGB_TO_V_CCIR(r, g, b, 0);
                            CommonClass.YUVA_OUT((IntPtr)(rect.pict.data[1] + j * 4), y, u, v, a);
                        }
                    }

                    /* now we can update the picture count */
                    if (++is1.subpq_windex == 6)
                        is1.subpq_windex = 0;
                    // The size is incremented only after the slot and the write index are
                    // complete, so the reader never sees a half-filled entry.
                    SDL.SDL_LockMutex(is1.subpq_mutex);
                    is1.subpq_size++;
                    SDL.SDL_UnlockMutex(is1.subpq_mutex);
                }
                else if (got_subtitle != 0)
                {
                    // A decoded non-bitmap subtitle is freed, and the write index does not
                    // advance.
                    AVCodecDll.avsubtitle_free(ref sp.sub);
                }

                // Releases the packet payload after each decode attempt; the flush path continues
                // earlier and skips this.
                AVCodecDll.av_free_packet(ref pkt);
            }
            return 0;
        }

        /// <summary>
        /// Drives playback between input events. While no SDL event is queued and the state is not
        /// aborting, it sleeps for remaining_time and then calls video_refresh. It returns once an
        /// event has been dequeued into event1 or an abort is requested.
        /// </summary>
        private void refresh_loop_wait_event(VideoState is1, ref SDL.SDL_Event event1)
        {
            // Starts at zero so the first pass refreshes immediately without sleeping.
            double remaining_time = 0.0;
            SDL.SDL_PumpEvents();
            while (SDL.SDL_PeepEvents(ref event1, 1, SDL.SDL_eventaction.SDL_GETEVENT, SDL.SDL_EventType.SDL_FIRSTEVENT, SDL.SDL_EventType.SDL_LASTEVENT) == 0
                && is1 != null && is1.abort_request == 0)
            {
                // Hides the cursor after 1,000,000 µs without it being shown again.
                if (cursor_hidden == 0 && AVUtil.av_gettime_relative() - cursor_last_shown > 1000000)
                {
                    SDL.SDL_ShowCursor((int)SDL.SDL_bool.SDL_FALSE);
                    cursor_hidden = 1;
                }
                if (remaining_time > 0.0)
                {
                    // Converts seconds to microseconds: for example, 0.004 becomes a 4000 µs
                    // sleep.
                    AVUtil.av_usleep((ulong)(remaining_time * 1000000.0));
                }
                remaining_time = REFRESH_RATE;
                if (is1.show_mode != ShowMode.SHOW_MODE_NONE)// SHOW_MODE_NONE
                    video_refresh(IntPtr.Zero, ref remaining_time);
                SDL.SDL_PumpEvents();
            }
        }

        /// <summary>
        /// Decides whether the next queued picture is due. It computes the target delay from the
        /// previous frame's duration and the sync logic, then either shortens remaining_time and
        /// returns early, or advances frame_timer, updates the video clock, drops late frames and
        /// retires expired subtitles. Finally it displays the frame and reports progress.
        /// </summary>
        private void video_refresh(IntPtr opaque, ref double remaining_time)
        {
            VideoState is1 = g_is;
            double time;
            // The external clock speed is adjusted only while playing a realtime source with the
            // external clock as master.
            if (is1.paused == 0
                && get_master_sync_type(is1) == AV_SYNC.AV_SYNC_EXTERNAL_CLOCK
                && is1.realtime)
            {
                check_external_clock_speed(is1);
            }

            // Visualization timing only: last_vis_time advances every rdftspeed seconds, and
            // remaining_time is capped at the time left until the next update. For example, with
            // rdftspeed 0.02, last 10.000 and now 10.005, the wait becomes at most 0.015.
            if (display_disable == 0 && is1.show_mode != ShowMode.SHOW_MODE_VIDEO && is1.audio_alloc)
            {
                time = AVUtil.av_gettime_relative() / 1000000.0;
                if (is1.force_refresh != 0 || is1.last_vis_time + rdftspeed < time)
                {
                    Thread.Sleep(10);
                    is1.last_vis_time = time;
                }
                remaining_time = CommonClass.FFMIN<double>(remaining_time, is1.last_vis_time + rdftspeed - time);
            }
            if (is1.video_alloc)
            {
                SubPicture sp, sp2;
                int redisplay = 0;
                bool show_picture = false;
                // A forced refresh steps the ring back so the current picture is drawn again;
                // redisplay then suppresses the delay and the pts update.
                if (is1.force_refresh != 0)
                    redisplay = pictq_prev_picture(is1);
                // nothing to do when there is no picture to display in the queue
                while (pictq_nb_remaining(is1) != 0)
                {
                    double last_duration, duration, delay;
                    VideoPicture vp2, lastvp;
                    /* dequeue the picture */
                    lastvp = is1.pictq[is1.pictq_rindex];
                    // The picture to show sits at read index plus the shown offset in the
                    // three-slot ring; lastvp is the one shown before it.
                    vp2 = is1.pictq[(is1.pictq_rindex + is1.pictq_rindex_shown) % 3];
                    // A picture from a generation before a seek is skipped without being
                    // displayed.
                    if (vp2.serial != is1.videoq.serial.Serial)
                    {
                        pictq_next_picture(is1);
                        is1.video_current_pos = -1;
                        redisplay = 0;
                        continue;
                    }
                    // On a serial change the schedule restarts from the current time, so the first
                    // post-seek frame does not inherit the old timing.
                    if (lastvp.serial != vp2.serial && redisplay == 0)
                        is1.frame_timer = AVUtil.av_gettime_relative() / 1000000.0;
                    show_picture = true;
                    // While paused, the current picture is shown but the timing and the ring
                    // position stay unchanged.
                    if (is1.paused != 0)
                        break;

                    /* compute nominal last_duration */
                    last_duration = vp_duration(is1, lastvp, vp2);
                    if (redisplay != 0) delay = 0.0;
                    else
                        delay = compute_target_delay(last_duration, is1);

                    // With asetrate set and a drift larger than one second, playback seeks to the
                    // clock's fraction of the duration scaled by last_pts. For example, clock 30
                    // with a duration of 120 s and last_pts 200 seeks to 50.
                    if (Math.Abs(delay) > 1.0 && asetrate)
                    {
                        double clock = 0;
                        if (double.IsNaN(currenttime))
                        {
                            clock = get_master_clock(is1);
                        }
                        else
                        {
                            clock = currenttime;
                        }
                        if (origin_duration > 0 && !double.IsNaN(clock))
                        {
                            Seek_Bar((clock / origin_duration_seconds) * last_pts);
                        }

                    }

                    time = AVUtil.av_gettime_relative() / 1000000.0;
                    // The frame is not yet due: the loop waits only until it is, and returns with
                    // the picture still queued. For example, frame_timer 5.00, delay 0.04 and now
                    // 5.01 give remaining_time 0.03.
                    if (time < is1.frame_timer + delay && redisplay == 0)
                    {
                        remaining_time = CommonClass.FFMIN<double>(is1.frame_timer + delay - time, remaining_time);
                        if (remaining_time > 1.0)
                            Console.WriteLine(remaining_time);
                        return;
                    }


                    // Advances the schedule by one delay. If the schedule is more than 0.1 s
                    // behind real time, it jumps to now rather than trying to catch up over
                    // several frames.
                    is1.frame_timer += delay;
                    if (delay > 0 && time - is1.frame_timer > 0.1)
                        is1.frame_timer = time;

                    // pictq_mutex keeps the clock update consistent with the decoder thread
                    // writing pictures.
                    SDL.SDL_LockMutex(is1.pictq_mutex);
                    if (redisplay == 0 && !double.IsNaN(vp2.pts))
                        update_video_pts(is1, vp2.pts, vp2.pos, vp2.serial);
                    SDL.SDL_UnlockMutex(is1.pictq_mutex);

                    // Drops the current frame when the following frame's due time has also passed.
                    // This requires that no frame step is pending and that dropping is allowed by
                    // redisplay or the framedrop setting; drops outside a redisplay are counted in
                    // frame_drops_late.
                    if (pictq_nb_remaining(is1) > 1)
                    {
                        VideoPicture nextvp = is1.pictq[(is1.pictq_rindex + is1.pictq_rindex_shown + 1) % 3];
                        duration = vp_duration(is1, vp2, nextvp);
                        if (is1.step == 0 && (redisplay != 0 || framedrop > 0 || (framedrop != 0 && get_master_sync_type(is1) != AV_SYNC.AV_SYNC_VIDEO_MASTER)) && time > is1.frame_timer + duration)
                        {
                            if (redisplay == 0) is1.frame_drops_late++;
                            pictq_next_picture(is1);
                            redisplay = 0;
                            show_picture = false;
                            continue;
                        }
                    }

                    // Retires the head subtitle when its serial is stale, when its end time has
                    // passed, or when the next subtitle has started. Display times are in
                    // milliseconds: pts 10.0 with end_display_time 3000 expires once the video
                    // clock passes 13.0.
                    if (is1.subtitle_alloc)
                    {
                        while (is1.subpq_size > 0)
                        {
                            sp = is1.subpq[is1.subpq_rindex];
                            if (is1.subpq_size > 1)
                                sp2 = is1.subpq[(is1.subpq_rindex + 1) % 6];
                            else
                                sp2 = null;

                            if (sp.serial != is1.subtitleq.serial.Serial
                                    || (is1.vidclk.pts > (sp.pts + ((float)sp.sub.end_display_time / 1000)))
                                    || (sp2 != null && is1.vidclk.pts > (sp2.pts + ((float)sp2.sub.start_display_time / 1000))))
                            {
                                lock (sub_lock)
                                {
                                    free_subpicture(sp);
                                }

                                if (++is1.subpq_rindex == 6)
                                    is1.subpq_rindex = 0;

                                // Decrements the size and signals, waking subtitle_thread if it is
                                // waiting for a free slot.
                                SDL.SDL_LockMutex(is1.subpq_mutex);
                                is1.subpq_size--;
                                SDL.SDL_CondSignal(is1.subpq_cond);
                                SDL.SDL_UnlockMutex(is1.subpq_mutex);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    // One picture has been chosen, so the loop ends here; only skips use continue.
                    break;
                }

                // After drawing, the ring advances unless paused. In step mode, playback re-pauses
                // after exactly one frame.
                if (show_picture)
                {
                    /* display picture */
                    if (display_disable == 0 && is1.show_mode == ShowMode.SHOW_MODE_VIDEO)
                        video_display(is1);

                    if (is1.paused == 0)
                    {
                        pictq_next_picture(is1);
                        if (is1.step != 0 && is1.paused == 0)
                            stream_toggle_pause(is1, 1);
                    }
                }
            }
            // Cleared each pass so a forced redraw happens only once.
            is1.force_refresh = 0;
            if (show_status != 0 && is1.paused == 0)
            {
                if (timer++ == 0)
                {

                    // Master clock in seconds; a NaN result means no clock is valid yet, and
                    // nothing is reported.
                    tmp_currenttime = get_master_clock(is1);
                    if (!double.IsNaN(tmp_currenttime) && videoPlayProgress != null)
                    {
                        // Without an open format context there is nothing to report, and the
                        // method returns.
                        if (is1.ic == IntPtr.Zero)
                        {
                            return;
                        }
                        // origin_start_time is in microseconds: 1500000 becomes an offset of 1.5
                        // s.
                        if (last_time == 0 && origin_start_time != long.MinValue)
                        {
                            last_time = origin_start_time / 1000000.0;
                        }
                        currenttime = tmp_currenttime - last_time;
                        // The bavs branch reports progress against the original duration and
                        // raises TASK_FINISH once the position reaches the end.
                        if (bavs)
                        {
                            if (currenttime >= 0 && currenttime < origin_duration_seconds)
                            {
                                videoPlayProgress(new Progress_EventData()
                                {
                                    currentTime = currenttime,
                                    duration = origin_duration_seconds
                                }, null);
                            }
                            else if ((currenttime >= origin_duration_seconds && !finish))
                            {
                                videoPlayProgress(new Progress_EventData()
                                {
                                    currentTime = duration,
                                    duration = origin_duration_seconds,
                                    taskstate = Taskstate.TASK_FINISH
                                }, null);
                                finish = true;//设置缓冲进度条已完成
                            }
                        }
                        else
                        {
                            // A playback rate other than 1 rescales the reported length: 120 s at
                            // rate 2 becomes 60 s.
                            if (CommonClass.CompareDouble(playtask.pts_rate, 1) != 0)
                            {
                                temp_duration = (long)(origin_duration_seconds / playtask.pts_rate);
                            }
                            else
                            {
                                temp_duration = origin_duration_seconds;
                            }
                            // Progress is reported until one second before the end; while eof
                            // equals 1, progress is still reported, with an UNKNOWN_ERROR state.
                            if ((currenttime >= 0 && currenttime < (temp_duration - 1)) || eof == 1)
                            {
                                videoPlayProgress(new Progress_EventData()
                                {
                                    currentTime = currenttime,
                                    duration = temp_duration,
                                    taskstate = eof == 1 ? Taskstate.UNKNOWN_ERROR : Taskstate.TASK_PROGRESS
                                }, null);
                            }
                            else if ((currenttime >= (temp_duration - 1) && !finish))
                            {
                                videoPlayProgress(new Progress_EventData()
                                {
                                    currentTime = temp_duration,
                                    duration = temp_duration,
                                    taskstate = Taskstate.TASK_FINISH
                                }, null);
                                // Optionally pauses playback once the end has been reported.
                                if (bpause_after_finish)
                                {
                                    Pause();
                                }
                                finish = true;//设置缓冲进度条已完成
                            }
                        }
                    }
                }
                if (timer >= 1) timer = 0;
            }
        }

        /// <summary>
        /// The SDL window and renderer are opened lazily on the first display; if opening fails,
        /// playback exits with -1.
        /// </summary>
        private void video_display(VideoState is1)
        {
            if (sdlscreen == IntPtr.Zero
                && video_open(is1, 0, null) < 0)
                do_exit(is1, -1);
            video_image_display(is1);
        }

        /// <summary>
        /// Uploads the current picture to its texture under pic_mutex, optionally copies it for
        /// capture, and then draws it centred in the PictureBox. Drawing happens under
        /// CommonClass.pic_lock and only while the control's handle exists and it is not being
        /// disposed.
        /// </summary>
        private void video_image_display(VideoState is1)
        {
            play_image = true;
            VideoPicture vp;
            SDL.SDL_Rect rect;
            rect = default(SDL.SDL_Rect);
            int i = -1;
            vp = is1.pictq[(is1.pictq_rindex + is1.pictq_rindex_shown) % 3];
            if (vp.bmp != IntPtr.Zero)
            {
                SDL.SDL_LockMutex(vp.pic_mutex);
                i = SDL.SDL_UpdateTexture(vp.bmp, IntPtr.Zero, vp.picsrc.data[0], vp.picsrc.linesize[0]);
                if (bcapture_pic)
                {
                    if (YUV_data == IntPtr.Zero)
                    {
                        // Sized for 4:2:0 YUV at 1.5 bytes per pixel: 1920x1080 gives 3110400
                        // bytes.
                        data_len = (int)(vp.width * vp.height * 1.5);
                        YUV_data = Marshal.AllocHGlobal(data_len);
                    }
                    CommonClass.CopyMemory(YUV_data, vp.picsrc.data[0], data_len);
                    // Publishes the copy and clears the request, so each request captures one
                    // frame.
                    bget_yuvdata = true;
                    bcapture_pic = false;
                }
                SDL.SDL_UnlockMutex(vp.pic_mutex);
                if (i != 0)
                {
                    Log.E("SDL_UpdateTexture error");
                    return;
                }
                try
                {
                    // Shared lock that serialises access to the PictureBox and renderer with other
                    // users of CommonClass.pic_lock.
                    lock (CommonClass.pic_lock)
                    {
                        if (picBox != null)
                        {
                            if (picBox.IsHandleCreated && !picBox.Disposing && !picBox.IsDisposed)
                            {
                                // Offsets that centre the video area; calculate_display_rect then
                                // fits the picture into it using the sample aspect ratio.
                                is1.xleft = (picBox.Width - is1.width) / 2;
                                is1.ytop = (picBox.Height - is1.height) / 2;
                                calculate_display_rect(ref rect, is1.xleft, is1.ytop, is1.width, is1.height, vp.width, vp.height, vp.sar);

                                if (is1.abort_request == 0 && sdlRender != IntPtr.Zero)
                                {
                                    SDL.SDL_RenderClear(sdlRender);
                                    SDL.SDL_RenderCopy(sdlRender, vp.bmp, IntPtr.Zero, ref rect);

                                    SDL.SDL_RenderPresent(sdlRender);
                                    if (rect.x != is1.last_display_rect.x || rect.y != is1.last_display_rect.y ||
                                        rect.w != is1.last_display_rect.w || rect.h != is1.last_display_rect.h)
                                    {
                                        SDL.SDL_SetRenderDrawColor(sdlRender, SDL_AUDIO_MAX_CALLBACKS_PER_SEC, SDL_AUDIO_MAX_CALLBACKS_PER_SEC, SDL_AUDIO_MAX_CALLBACKS_PER_SEC, 255);
                                        is1.last_display_rect = rect;
                                    }
                                }
                            }
                            else
                            {
                                Log.E(string.Format("video_open error: picbox IsHandleCreated={0},Disposing={1},IsDisposed={2}", picBox.IsHandleCreated, picBox.Disposing, picBox.IsDisposed));
                            }
                        }
                        else
                        {
                            Log.E("video_open error: picbox =null");
                        }

                    }
                    play_image = false;
                }
                catch (Exception ex)
                {
                    Log.E(ex);
                }
            }
        }

        /// <summary>
        /// Draws the audio visualization from the sample ring, either as per-channel waveforms or
        /// as a scrolling spectrum column produced by a real FFT.
        /// </summary>
        private void video_audio_display(VideoState s)
        {
            int i, channels, i_start, x, y1, y, ys, delay, n, nb_display_channels;
            int ch, h, h2;
            long time_diff;
            int rdft_bits, nb_freq;
            // Finds the smallest power of two at least twice the height: height 300 needs 600,
            // giving rdft_bits 10 and nb_freq 512.
            for (rdft_bits = 1; (1 << rdft_bits) < 2 * s.height; rdft_bits++)
            {
                ;
            }
            nb_freq = 1 << (rdft_bits - 1);

            /* compute display index : center on currently output samples */
            channels = s.audio_tgt.channels;
            nb_display_channels = channels;
            // Picks a start index at the samples currently being heard. The unplayed bytes are
            // divided by 2 bytes times channels, and the samples played since the last audio
            // callback are subtracted: 5 ms at 48000 Hz removes 240.
            if (s.paused == 0)
            {
                int data_used = s.show_mode == ShowMode.SHOW_MODE_WAVES ? s.width : (2 * nb_freq);
                n = 2 * channels;
                delay = s.audio_write_buf_size;
                delay /= n;


                /* to be more precise, we take into account the time spent since
                   the last buffer computation */
                if (audio_callback_time != 0)
                {
                    time_diff = AVUtil.av_gettime_relative() - audio_callback_time;
                    delay -= (int)(time_diff * s.audio_tgt.freq / 1000000);
                }

                delay += 2 * data_used;
                if (delay < data_used)
                    delay = data_used;
                // Steps back delay samples per channel from the write index, wrapping into the
                // ring.
                i_start = x = CommonClass.compute_mod(s.sample_array_index - delay * channels, SAMPLE_ARRAY_SIZE);
                // For waveforms, the start is moved within the last 1000 samples to a sign change
                // between two nearby samples with the largest rise, which keeps the trace steady
                // between redraws.
                if (s.show_mode == ShowMode.SHOW_MODE_WAVES)
                {
                    h = Int32.MinValue;
                    for (i = 0; i < 1000; i += channels)
                    {
                        int idx = (SAMPLE_ARRAY_SIZE + x - i) % SAMPLE_ARRAY_SIZE;
                        int a = s.sample_array[idx];
                        int b = s.sample_array[(idx + 4 * channels) % SAMPLE_ARRAY_SIZE];
                        int c = s.sample_array[(idx + 5 * channels) % SAMPLE_ARRAY_SIZE];
                        int d = s.sample_array[(idx + 9 * channels) % SAMPLE_ARRAY_SIZE];
                        int score = a - d;
                        if (h < score && (b ^ c) < 0)
                        {
                            h = score;
                            i_start = idx;
                        }
                    }
                }

                // Saved so the view stays frozen at the same position while paused.
                s.last_i_start = i_start;
            }
            else
            {
                i_start = s.last_i_start;
            }


            SDL.SDL_SetRenderDrawColor(sdlRender, 0, 0, 0, 255);
            if (s.show_mode == ShowMode.SHOW_MODE_WAVES)
            {
                fill_rectangle(s.xleft, s.ytop, s.width, s.height, 0);

                SDL.SDL_SetRenderDrawColor(sdlRender, 255, 255, 255, 255);
                /* total height for one channel */
                h = s.height / nb_display_channels;
                /* graph height / 2 */
                h2 = (h * 9) / 20;
                // Draws one polyline per channel. Each sample is scaled by h2 and shifted right by
                // 15, and its absolute value is drawn upward from the centre line: sample 16384
                // with h2 90 gives 45 px.
                for (ch = 0; ch < nb_display_channels; ch++)
                {
                    i = i_start + ch;
                    y1 = s.ytop + ch * h + (h / 2); /* position of center line */
                    SDL.SDL_Point[] rect = new SDL.SDL_Point[s.width];
                    for (x = 0; x < s.width; x++)
                    {
                        y = (s.sample_array[i] * h2) >> 15;
                        if (y < 0)
                        {
                            y = -y;
                        }
                        ys = y1 - y;
                        rect[x] = new SDL.SDL_Point() { x = s.xleft + x, y = ys };

                        i += channels;
                        if (i >= SAMPLE_ARRAY_SIZE)
                            i -= SAMPLE_ARRAY_SIZE;
                    }
                    SDL.SDL_RenderDrawLines(sdlRender, rect, s.width);
                }
                SDL.SDL_SetRenderDrawColor(sdlRender, 0, 0, 255, 255);
                // Blue one-pixel separators are drawn between channel bands.
                for (ch = 1; ch < nb_display_channels; ch++)
                {
                    y = s.ytop + ch * h;
                    fill_rectangle(s.xleft, y, s.width, 1, 0);
                }
                SDL.SDL_RenderPresent(sdlRender);
            }
            else
            {
                // The spectrum uses at most two channels; the RDFT context and buffer are rebuilt
                // only when the height changes rdft_bits.
                nb_display_channels = CommonClass.FFMIN<int>(nb_display_channels, 2);
                if (rdft_bits != s.rdft_bits)
                {
                    AVCodecDll.av_rdft_end(s.rdft);
                    AVUtil.av_free(s.rdft_data);
                    s.rdft = AVCodecDll.av_rdft_init(rdft_bits, RDFTransformType.DFT_R2C);
                    s.rdft_bits = rdft_bits;
                    // Holds 2*nb_freq floats per channel for two channels, which is nb_freq*16
                    // bytes.
                    s.rdft_data = AVUtil.av_malloc_array((uint)nb_freq, 16);
                }
                {
                    IntPtr[] rdft_data = new IntPtr[2];
                    for (ch = 0; ch < nb_display_channels; ch++)
                    {
                        rdft_data[ch] = (IntPtr)s.rdft_data + 2 * nb_freq * ch * sizeof(float);
                        float[] data = new float[2 * nb_freq];
                        i = i_start + ch;
                        // Applies a window of 1 - w² as w runs from -1 towards 1 across the
                        // 2*nb_freq samples, then transforms each channel in place.
                        for (x = 0; x < 2 * nb_freq; x++)
                        {
                            var w = (x - nb_freq) * (1.0 / nb_freq);
                            data[x] = (float)(s.sample_array[i] * (1.0 - w * w));
                            i += channels;
                            if (i >= SAMPLE_ARRAY_SIZE)
                                i -= SAMPLE_ARRAY_SIZE;
                        }
                        Marshal.Copy(data, 0, rdft_data[ch], data.Length);
                        AVCodecDll.av_rdft_calc(s.rdft, rdft_data[ch]);
                    }
                    /* least efficient way to do this, we should of course
                     * directly access it but it is more than fast enough */
                    {
                        float[] data0 = new float[2 * nb_freq];
                        Marshal.Copy(rdft_data[0], data0, 0, data0.Length);
                        float[] data1 = new float[2 * nb_freq];
                        if (nb_display_channels == 2)
                            Marshal.Copy(rdft_data[1], data1, 0, data1.Length);
                        // For each pixel row, the bin magnitude is square-rooted and clamped to
                        // 255. The left channel drives red and the right drives green, with blue
                        // as their average; mono uses the same value for both.
                        for (y = 0; y < s.height; y++)
                        {
                            double w = 1 / Math.Sqrt(nb_freq);
                            int a = (int)(Math.Sqrt(w * Math.Sqrt(data0[2 * y + 0] * data0[2 * y + 0] + data0[2 * y + 1] * data0[2 * y + 1])));
                            int b = (nb_display_channels == 2 ? (int)(Math.Sqrt(w * Math.Sqrt(data1[2 * y + 0] * data1[2 * y + 0] + data1[2 * y + 1] * data1[2 * y + 1]))) : a);
                            a = CommonClass.FFMIN<int>(a, 255);
                            b = CommonClass.FFMIN<int>(b, 255);
                            SDL.SDL_SetRenderDrawColor(sdlRender, (byte)a, (byte)b, (byte)((a + b) / 2), 255);
                            // Paints one column at xpos, which advances on each unpaused call and
                            // wraps back to xleft at the width.
                            fill_rectangle(s.xpos, s.height - y, 1, 1, 0);
                        }

                    }

                }
                SDL.SDL_RenderPresent(sdlRender);
                if (s.paused == 0)
                    s.xpos++;
                if (s.xpos >= s.width)
                    s.xpos = s.xleft;
            }
        }

        /// <summary>
        /// Fills the four margins between an outer area and an inner rect given relative to it,
        /// clamping negative margins to 0. For example, width 640 with x 80 and w 480 gives side
        /// strips of 80 each.
        /// </summary>
        private void fill_border(int xleft, int ytop, int width, int height, int x, int y, int w, int h, int update)
        {
            int w1 = x;
            if (w1 < 0)
                w1 = 0;
            int w2 = width - (x + w);
            if (w2 < 0)
                w2 = 0;
            int h1 = y;
            if (h1 < 0)
                h1 = 0;
            int h2 = height - (y + h);
            if (h2 < 0)
                h2 = 0;
            fill_rectangle(xleft,
                              ytop,
                              w1,
                              height, update);

            fill_rectangle(xleft + width - w2,
                              ytop,
                              w2,
                              height, update);
            fill_rectangle(xleft + w1,
                              ytop,
                              width - w1 - w2, h1, update);
            fill_rectangle(xleft + w1,
                              ytop + height - h2,
                              width - w1 - w2,
                              h2, update);
        }

        /// <summary>
        /// Coordinates are narrowed to short and ushort. The fill uses the renderer's current draw
        /// colour, and the renderer is presented only when update is nonzero and the rect is
        /// non-empty.
        /// </summary>
        private void fill_rectangle(int x, int y, int w, int h, int update)
        {
            SDL.SDL_Rect rect;
            rect = default(SDL.SDL_Rect);
            rect.x = (short)x;
            rect.y = (short)y;
            rect.w = (ushort)w;
            rect.h = (ushort)h;

            SDL.SDL_RenderFillRect(sdlRender, ref rect);
            if (update != 0 && w > 0 && h > 0)
                SDL.SDL_RenderPresent(sdlRender);
        }

    }
}
