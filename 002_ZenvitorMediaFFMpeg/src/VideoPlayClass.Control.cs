/*
 * Drives an FFmpeg/SDL player from one SDL event loop. Most public methods near the end do not
 * change playback themselves: they push synthetic SDL events (key presses, window resizes, and
 * user-defined seek and parameter events), and event_loop handles them on its own thread to pause,
 * step, seek, go full screen, resize or apply new conversion parameters. Shared fields such as
 * incr, seek_bar_pos and temptask carry each argument from the pushing call to the handler, so the
 * field must be set before the event is pushed. Each clock keeps a pts plus a drift from wall time
 * and turns invalid when its serial no longer matches its packet queue's serial. The queue bumps
 * that serial whenever a flush marker is enqueued.
 */
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// 一个播放控制器，可以支持播放、暂停、调节视频清晰度
    /// </summary>
    public partial class VideoPlayClass : BaseClass
    {
        /// <summary>
        /// User event codes sit at or above SDL_USEREVENT so the switch in event_loop can tell them
        /// apart from SDL's own event types. The pushing methods and the handler must use these
        /// same constants.
        /// </summary>
        const SDL.SDL_EventType FF_ALLOC_EVENT = SDL.SDL_EventType.SDL_USEREVENT;
        const SDL.SDL_EventType FF_QUIT_EVENT = SDL.SDL_EventType.SDL_USEREVENT + 2;
        const SDL.SDL_EventType FF_SEEK_EVENT = SDL.SDL_EventType.SDL_USEREVENT + 3;
        const SDL.SDL_EventType FF_PARAM_EVENT = SDL.SDL_EventType.SDL_USEREVENT + 4;

        /// <summary>
        /// Holds the pts_rate from the previous parameter event. The FF_PARAM_EVENT handler
        /// compares against it, so a change back to normal speed still turns asetrate on. It starts
        /// at 0.
        /// </summary>
        private double last_pts;

        /// <summary>
        /// Runs until exit_remark becomes 1 or the stream's abort_request is set. For each pass it
        /// waits in refresh_loop_wait_event for the next event and dispatches on its type. Every
        /// state change requested through pushed events is applied here, on this loop's thread.
        /// </summary>
        private void event_loop(VideoState cur_stream)
        {
            SDL.SDL_Event evt = new SDL.SDL_Event();
            while (true)
            {
                // This check comes before the wait, so after a quit event sets exit_remark the
                // loop leaves on its next pass. Flushing the whole event range drops any commands
                // that are still queued.
                if (1 == exit_remark || 0 != cur_stream.abort_request)
                {
                    SDL.SDL_FlushEvents(SDL.SDL_EventType.SDL_FIRSTEVENT, SDL.SDL_EventType.SDL_LASTEVENT);
                    return;
                }

                refresh_loop_wait_event(cur_stream, ref evt);
                double pos, frac;
                AVFormatContext ic;
                long ts;
                switch (evt.type)
                {
                    case SDL.SDL_EventType.SDL_KEYDOWN:
                        {
                            // When exit_on_keydown is set, any key ends playback. That includes
                            // the synthetic key presses pushed by play_pause, play_fullcreen,
                            // forward_backward_video and step_to_next_frame.
                            if (0 != exit_on_keydown)
                            {
                                do_exit(cur_stream, 0);
                                break;
                            }
                            //可自行实现键盘操作
                            SDL.SDL_Keycode keycode = evt.key.keysym.sym;
                            switch (keycode)
                            {
                                case SDL.SDL_Keycode.SDLK_f:
                                    {
                                        toggle_full_screen(cur_stream);
                                        // Forces a redraw because toggle_full_screen has just
                                        // replaced the stream's width and height.
                                        cur_stream.force_refresh = 1;
                                        break;
                                    }
                                case SDL.SDL_Keycode.SDLK_p:
                                case SDL.SDL_Keycode.SDLK_SPACE:
                                    {
                                        // For events pushed by play_pause, the unicode field
                                        // carries the requested pause state (1 pauses, 0 resumes)
                                        // rather than a character.
                                        toggle_pause(cur_stream, evt.key.keysym.unicode);
                                        break;
                                    }
                                case SDL.SDL_Keycode.SDLK_RIGHT:
                                case SDL.SDL_Keycode.SDLK_LEFT:
                                    {
                                        // Seeking needs the format context, so the key is ignored
                                        // while no input is open.
                                        if (cur_stream.ic == IntPtr.Zero)
                                        {
                                            break;
                                        }
                                        AVFormatContext c = (AVFormatContext)Marshal.PtrToStructure(cur_stream.ic, typeof(AVFormatContext));
                                        // Byte seeking turns incr, a signed number of seconds set
                                        // by forward_backward_video, into a byte offset. The
                                        // current position comes from the last video frame's file
                                        // offset, else the last audio packet's offset, else the
                                        // I/O context's current offset. Example: incr 10 with
                                        // bit_rate 800000 gives 10 × 100000 = 1000000 bytes.
                                        // Without a bit rate, 180000 bytes per second are used,
                                        // giving 1800000.
                                        if (0 != seek_by_bytes)
                                        {
                                            if (cur_stream.video_stream >= 0 && cur_stream.video_current_pos >= 0)
                                            {
                                                pos = (double)cur_stream.video_current_pos;
                                            }
                                            else if (cur_stream.audio_stream >= 0 && cur_stream.audio_pkt.pos >= 0)
                                            {
                                                pos = (double)cur_stream.audio_pkt.pos;
                                            }
                                            else
                                            {
                                                pos = AVFormatDll.avio_seek(c.pb, 0, 1 /* SEEK_CUR */);
                                            }
                                            if (0 != c.bit_rate)
                                            {
                                                incr *= c.bit_rate / 8.0;
                                            }
                                            else
                                            {
                                                incr *= 180000d;
                                            }

                                            pos += incr;
                                            stream_seek(cur_stream, (long)pos, (long)incr, 1);
                                        }
                                        else
                                        {
                                            // Time seeking starts from the master clock in
                                            // seconds. When that clock is NaN, for example after a
                                            // flush changed the queue serial, it falls back to the
                                            // last seek target.
                                            pos = get_master_clock(cur_stream);
                                            if (double.IsNaN(pos))
                                                pos = (double)cur_stream.seek_pos / AVConstant.AV_TIME_BASE;
                                            pos += incr;
                                            // Clamps the target so a backward step never seeks
                                            // before the file's start time. Example: clock 5 s and
                                            // incr -20 give -15, which is raised to start_time in
                                            // seconds.
                                            if (c.start_time != AVConstant.AV_NOPTS_VALUE && pos < c.start_time / (double)AVConstant.AV_TIME_BASE)
                                            {
                                                pos = c.start_time / (double)AVConstant.AV_TIME_BASE;
                                            }
                                            // The last argument selects byte (1) or time (0)
                                            // seeking. Both target and increment are converted
                                            // from seconds to AV_TIME_BASE units. Example: clock
                                            // 12.5 and incr 10 give a 22.5 s target, passed as
                                            // 22500000 with an increment of 10000000.
                                            stream_seek(cur_stream, (long)(pos * AVConstant.AV_TIME_BASE), (long)(incr * AVConstant.AV_TIME_BASE), 0);
                                        }
                                        break;
                                    }
                                case SDL.SDL_Keycode.SDLK_s:
                                    {
                                        //从下一帧开始播放
                                        step_to_next_frame(cur_stream);
                                        break;
                                    }
                                default:
                                    break;
                            }


                            break;
                        }
                    case SDL.SDL_EventType.SDL_WINDOWEVENT:
                        {
                            switch ((SDL.SDL_WindowEventID)evt.window.windowEvent)
                            {
                                case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_EXPOSED:
                                    break;
                                case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_RESIZED:
                                    // A resize applies only once an SDL window exists. The new
                                    // size is stored both as the global screen size and on the
                                    // stream, and force_refresh makes the next refresh draw at
                                    // that size.
                                    if (sdlscreen != IntPtr.Zero)
                                    {
                                        screen_width = cur_stream.width = evt.window.data1;
                                        screen_height = cur_stream.height = evt.window.data2;

                                        cur_stream.force_refresh = 1;
                                    }
                                    break;
                                case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_MOVED:
                                    break;
                                default:
                                    break;
                            }
                            break;
                        }
                    case SDL.SDL_EventType.SDL_QUIT:
                    case FF_QUIT_EVENT:
                        {
                            // do_exit runs first; then exit_remark makes the check at the top of
                            // the loop return on the next pass.
                            do_exit(cur_stream, 0);
                            exit_remark = 1;
                            break;
                        }
                    case FF_ALLOC_EVENT:
                        {
                            /* node that main thread finished  allocating the picture has stored it in the picture_queue*/
                            alloc_picture(cur_stream);
                            // The event's data1 buffer is freed here after alloc_picture, so
                            // whoever pushes this event must not free or reuse it.
                            AVUtil.av_free(evt.user.data1);
                            break;
                        }
                    case FF_SEEK_EVENT:
                        {
                            // A seek from the progress bar makes a hidden cursor visible again and
                            // stamps cursor_last_shown with the current relative time.
                            if (0 != cursor_hidden)
                            {
                                SDL.SDL_ShowCursor(1);
                                cursor_hidden = 0;
                            }
                            if (cur_stream.ic == IntPtr.Zero)
                            {
                                break;
                            }
                            ic = (AVFormatContext)Marshal.PtrToStructure(cur_stream.ic, typeof(AVFormatContext));
                            cursor_last_shown = AVUtil.av_gettime_relative();
                            // Seeks by bytes when byte seeking is on or the duration is unknown,
                            // using the bar fraction times the file size from avio_size. Otherwise
                            // the fraction scales the duration and is offset by start_time when
                            // that is known. Example: seek_bar_pos 0.25 with duration 120000000
                            // (120 s) gives ts 30000000, plus start_time.
                            if (0 != seek_by_bytes || ic.duration <= 0)
                            {
                                long size = AVFormatDll.avio_size(ic.pb);
                                stream_seek(cur_stream, (long)(size * this.seek_bar_pos), 0, 1);
                            }
                            else
                            {
                                frac = seek_bar_pos;
                                ts = (long)(frac * ic.duration);
                                if (ic.start_time != AVConstant.AV_NOPTS_VALUE)
                                {
                                    ts += ic.start_time;
                                }
                                stream_seek(cur_stream, (long)ts, 0, 0);
                            }
                            finish = false;
                            break;
                        }
                    case FF_PARAM_EVENT:
                        {
                            // playtask is swapped while lockobj is held. temptask was filled by
                            // set_parameters before this event was pushed.
                            lock (lockobj)
                            {
                                try
                                {
                                    if (playtask == null)
                                    {
                                        playtask = new ConvertTask();
                                    }

                                    if (temptask != null)
                                    {

                                        // When bavs is set, the pending task's input file is
                                        // replaced by the file already open, so new parameters
                                        // keep the current source.
                                        if (bavs)
                                        {
                                            if (input_filename != null)
                                            {
                                                temptask.in_file = input_filename;
                                            }
                                        }
                                        // playtask becomes its own deep copy, so a later
                                        // set_parameters call that replaces temptask leaves it
                                        // alone. If the copy is null, the handler returns, which
                                        // ends event_loop entirely.
                                        playtask = temptask.DeepClone();
                                        if (playtask != null)
                                        {
                                            // A nonzero adelay switches the sync type to audio
                                            // master. Nothing in this handler switches it back.
                                            if (playtask.adelay != 0 && this.g_is != null)
                                            {
                                                if (this.g_is.av_sync_type != AV_SYNC.AV_SYNC_AUDIO_MASTER)
                                                {
                                                    this.g_is.av_sync_type = AV_SYNC.AV_SYNC_AUDIO_MASTER;
                                                }
                                            }
                                            // The old video filter list and audio filter string
                                            // are discarded before the task's arguments are parsed
                                            // back into this instance's options.
                                            if (vfilters_list != null)
                                            {
                                                vfilters_list.Clear();
                                                vfilters_list = null;
                                            }
                                            this.afilters = "";
                                            List<string> cmdargv = playtask.GetPlayCmdargv();
                                            CMDUtils.parse_options(null, cmdargv.Count, cmdargv, options, null, this);
                                            // Output size, input size and crop rectangle are
                                            // copied from the task after parsing.
                                            out_reso_h = playtask.out_reso_h;
                                            out_reso_w = playtask.out_reso_w;
                                            reso_w = playtask.in_reso_w;
                                            reso_h = playtask.in_reso_h;


                                            clip_rect = playtask.crop_rect;

                                            // asetrate is set when the new pts_rate differs from
                                            // 1, or when the previous one did, so a return to
                                            // normal speed also re-applies the audio rate.
                                            // Example: last 1.25 and new 1.0 give true; both 1.0
                                            // give false. Because last_pts starts at 0, the first
                                            // event also gives true. Any nonzero adelay gives
                                            // false.
                                            if (playtask.adelay == 0)
                                            {
                                                //在没有设置满屏的情况下设置了塞满屏需要改变音速
                                                if (CommonClass.CompareDouble(playtask.pts_rate, 1d) != 0)
                                                {
                                                    asetrate = true;
                                                }
                                                else if (CommonClass.CompareDouble(this.last_pts, 1d) != 0)
                                                {
                                                    asetrate = true;
                                                }
                                                else
                                                {
                                                    asetrate = false;
                                                }
                                            }
                                            else
                                            {
                                                asetrate = false;
                                            }

                                            playtask.change = true;
                                            playtask.audio_par_change = true;
                                            this.last_pts = playtask.pts_rate;
                                        }
                                        else
                                        {
                                            return;
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An exception while applying parameters is logged, and the
                                    // loop keeps running with whatever playtask holds at that
                                    // point.
                                    Log.E(ex.Message);
                                }
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Pauses or resumes the stream. On resume, frame_timer moves forward by the time since the
        /// video clock was last set, because now + pts_drift - pts equals now minus last_updated.
        /// Example: the clock was last set at wall time 100.0 and playback resumes at 103.5, so 3.5
        /// s is added.
        /// </summary>
        private void stream_toggle_pause(VideoState is1, uint bpause)
        {
            if (0 != is1.paused)
            {
                is1.frame_timer += AVUtil.av_gettime_relative() / (double)AVConstant.AV_TIME_BASE + is1.vidclk.pts_drift - is1.vidclk.pts;
                // Clears the video clock's paused flag before set_clock, so get_clock returns a
                // running value and not the frozen pts. When read_pause_return is -38, the flag is
                // left set.
                if (is1.read_pause_return != -38)
                    is1.vidclk.paused = 0;
                set_clock(ref is1.vidclk, get_clock(ref is1.vidclk), is1.vidclk.serial.Serial);
            }
            // The external clock is re-based at its current value on both pause and resume. Then
            // all four paused flags receive the same value.
            set_clock(ref is1.extclk, get_clock(ref is1.extclk), is1.extclk.serial.Serial);
            is1.paused = is1.audclk.paused = is1.vidclk.paused = is1.extclk.paused = (int)bpause;
        }


        /// <summary>
        /// Flips is_full_screen and takes the stream and screen size from picBox's current size.
        /// The flag and the sizes change together under CommonClass.pic_lock.
        /// </summary>
        private void toggle_full_screen(VideoState is1)
        {

            lock (CommonClass.pic_lock)
            {
                is_full_screen = !is_full_screen;
                var height = picBox.Height;
                var width = picBox.Width;
                is1.height = height;
                is1.width = width;
                screen_width = width;
                screen_height = height;
                if (sdlscreen != IntPtr.Zero)
                {
                    SDL.SDL_SetWindowFullscreen(sdlscreen, (uint)SDL.SDL_WindowFlags.SDL_WINDOW_MAXIMIZED);
                }
            }

        }

        /// <summary>
        /// Resets step so a pending single-frame step does not outlive an explicit pause or resume.
        /// </summary>
        private void toggle_pause(VideoState is1, uint bpause)
        {
            stream_toggle_pause(is1, bpause);
            is1.step = 0;
        }

        private void toggle_unpause(VideoState is1)
        {
            stream_toggle_pause(is1, 0);
            is1.step = 0;
        }

        /// <summary>
        /// Sets step to 1, and it stays 1 until toggle_pause or toggle_unpause resets it.
        /// </summary>
        private void step_to_next_frame(VideoState is1)
        {
            /* if the stream is paused unpause it, then step */
            if (0 != is1.paused)
            {
                stream_toggle_pause(is1, 0);
            }
            is1.step = 1;
        }

        /// <summary>
        /// Switches to the next usable stream of codec_type after the last one used, wrapping
        /// around. For audio and subtitles, the search is limited to the program holding the
        /// current video stream. It works with positions in that program's index list and maps back
        /// to a global index at the end. Subtitles do not wrap: running past the end turns them off
        /// (index -1).
        /// </summary>
        private void stream_cycle_channel(VideoState is1, AVMediaType codec_type)
        {
            if (is1.ic == IntPtr.Zero)
            {
                return;
            }

            int start_index, stream_index;

            IntPtr p = IntPtr.Zero;
            AVProgram program = new AVProgram();
            AVFormatContext ic = (AVFormatContext)Marshal.PtrToStructure(is1.ic, typeof(AVFormatContext));
            uint nb_streams = ic.nb_streams;
            // With no streams there is nothing to cycle through.
            if (nb_streams <= 0)
            {
                Log.E("nb_streams <= 0");
                return;
            }
            if (AVMediaType.AVMEDIA_TYPE_VIDEO == codec_type)
            {
                start_index = is1.last_video_stream;
            }
            else if (AVMediaType.AVMEDIA_TYPE_AUDIO == codec_type)
            {
                start_index = is1.last_audio_stream;
            }
            else
            {
                start_index = is1.last_subtitle_stream;
            }
            stream_index = start_index;
            // last_*_stream must be a valid global index before the search starts.
            if (stream_index >= nb_streams)
            {
                Log.E("stream_index >= nb_streams");
                return;
            }
            if (AVMediaType.AVMEDIA_TYPE_VIDEO != codec_type && is1.video_stream != -1)
            {
                // Finds the starting stream's position in the program's array of 32-bit indexes.
                // If the stream is not in the program, start_index becomes -1, so the search
                // begins at position 0.
                p = AVFormatDll.av_find_program_from_stream(is1.ic, IntPtr.Zero, is1.video_stream);
                if (p != IntPtr.Zero)
                {
                    program = (AVProgram)Marshal.PtrToStructure(p, typeof(AVProgram));
                    nb_streams = program.nb_stream_indexes;
                    for (start_index = 0; start_index < nb_streams; start_index++)
                    {
                        if (stream_index == Marshal.ReadInt32(program.stream_index, start_index * 4))
                        {
                            break;
                        }
                    }
                    if (start_index == nb_streams)
                    {
                        start_index = -1;
                    }
                    stream_index = start_index;
                }
            }

            if (ic.streams == IntPtr.Zero)
            {
                Log.E("ic.streams == IntPtr.Zero");
                return;
            }
            IntPtr[] streams = new IntPtr[ic.nb_streams];
            // Copies the native AVStream pointer array so entries can be read by index.
            Marshal.Copy(ic.streams, streams, 0, (int)ic.nb_streams);
            for (; ; )
            {
                // Past the end, subtitles stop at -1 (off). Other types wrap to 0 unless
                // start_index is -1, in which case the method returns without change. Example:
                // with stream 0 video, streams 1 and 2 audio, and last audio 2, the index wraps to
                // 0, skips the video stream and picks 1.
                if (++stream_index >= nb_streams)
                {
                    if (AVMediaType.AVMEDIA_TYPE_SUBTITLE == codec_type)
                    {
                        stream_index = -1;
                        is1.last_subtitle_stream = -1;
                        break;
                    }
                    if (-1 == start_index)
                    {
                        return;
                    }
                    stream_index = 0;
                }
                // Coming back to the starting point means no other candidate exists, so the
                // current stream stays open.
                if (stream_index == start_index)
                {
                    return;
                }

                int st_index = stream_index;
                if (p != IntPtr.Zero)
                {
                    // Inside a program, the position is translated to a global stream index before
                    // the stream is read.
                    st_index = Marshal.ReadInt32(program.stream_index, stream_index * 4);
                }

                AVStream st0 = (AVStream)Marshal.PtrToStructure(streams[st_index], typeof(AVStream));
                AVCodecContext cc = (AVCodecContext)Marshal.PtrToStructure(st0.codec, typeof(AVCodecContext));
                // Video and subtitle streams qualify on type alone. Audio also needs a nonzero
                // sample rate and channel count.
                if (cc.codec_type == codec_type)
                {
                    /* check that parameters are OK */
                    if (AVMediaType.AVMEDIA_TYPE_VIDEO == codec_type || AVMediaType.AVMEDIA_TYPE_SUBTITLE == codec_type)
                    {
                        break;
                    }
                    if (AVMediaType.AVMEDIA_TYPE_AUDIO == codec_type && 0 != cc.sample_rate && 0 != cc.channels)
                    {
                        break;
                    }
                }
            }
            if (p != IntPtr.Zero && stream_index != -1)
            {
                stream_index = Marshal.ReadInt32(program.stream_index, stream_index * 4);
            }
            // The current component of this type is closed even when stream_index is -1, which is
            // how subtitles get switched off.
            stream_component_close(is1, codec_type);
            if (stream_index != -1)
            {
                stream_component_open(is1, stream_index, streams[stream_index], ic);
            }
        }

        /// <summary>
        /// Moves show_mode to the next mode, skipping the video mode when no video is allocated and
        /// every other mode when no audio is allocated. If the cycle returns to the current mode,
        /// nothing changes. On a change, the stream's area is filled with the black draw color set
        /// first, and a refresh is forced.
        /// </summary>
        private void toggle_audio_display(VideoState is1)
        {
            SDL.SDL_SetRenderDrawColor(sdlRender, 0, 0, 0, 255);
            ShowMode next = is1.show_mode;
            do
            {
                next = (ShowMode)(((int)next + 1) % (int)ShowMode.SHOW_MODE_NB);
            } while (is1.show_mode != next && ((ShowMode.SHOW_MODE_VIDEO == next && !is1.video_alloc) || (!ShowMode.SHOW_MODE_VIDEO.Equals(next) && !is1.audio_alloc)));
            if (is1.show_mode != next)
            {
                fill_rectangle(is1.xleft, is1.ytop, is1.width, is1.height, 1);
                is1.force_refresh = 1;
                is1.show_mode = next;
            }
        }

        /// <summary>
        /// Finds the chapter holding the master clock position, moves incr chapters from it and
        /// seeks to that chapter's start. The loop stops at the first chapter that starts after pos
        /// and steps back one. Example: chapters at 0, 60 and 120 s with pos 70 s give i = 1; incr
        /// 1 gives 2 and a seek to 120 s. If pos is past every chapter start, i ends at
        /// nb_chapters, so incr -1 lands on the last chapter.
        /// </summary>
        private void seek_chapter(VideoState is1, int incr)
        {
            long pos = (long)(get_master_clock(is1) * AVConstant.AV_TIME_BASE);
            int i;
            AVFormatContext ic = (AVFormatContext)Marshal.PtrToStructure(is1.ic, typeof(AVFormatContext));
            if (0 == ic.nb_chapters)
            {
                return;
            }
            IntPtr[] chapters = new IntPtr[ic.nb_chapters];
            if (ic.nb_chapters > 0)
            {
                Marshal.Copy(ic.chapters, chapters, 0, (int)ic.nb_chapters);
            }
            for (i = 0; i < ic.nb_chapters; i++)
            {
                AVChapter ch = (AVChapter)Marshal.PtrToStructure(chapters[i], typeof(AVChapter));

                if (AVUtil.av_compare_ts(pos, AVUtil.AV_TIME_BASE_Q(), ch.start, ch.time_base) < 0)
                {
                    i--;
                    break;
                }
            }
            i += incr;
            // Stepping back from the first chapter clamps to chapter 0. Stepping past the last
            // chapter returns without seeking.
            i = CommonClass.FFMAX<int>(i, 0);
            if (i >= ic.nb_chapters)
            {
                return;
            }
            AVChapter chl = (AVChapter)Marshal.PtrToStructure(chapters[i], typeof(AVChapter));
            // The chapter start is rescaled from the chapter's own time base into AV_TIME_BASE
            // units for stream_seek.
            stream_seek(is1, AVUtil.av_rescale_q(chl.start, chl.time_base, AVUtil.AV_TIME_BASE_Q()), 0, 0);
        }

        /// <summary>
        /// A new clock runs at speed 1, unpaused, with pts NaN and serial -1. queue_serial is
        /// stored as a reference, so the clock always compares against the queue's live serial.
        /// </summary>
        private void init_clock(ref Clock c, SerialClass queue_serial)
        {
            c.speed = 1.0;
            c.paused = 0;
            c.queue_serial = queue_serial;
            c.serial = new SerialClass();
            set_clock(ref c, double.NaN, -1);
        }

        private void set_clock(ref Clock c, double pts, int serial)
        {
            double time = AVUtil.av_gettime_relative() / (double)AVConstant.AV_TIME_BASE;
            set_clock_at(ref c, pts, serial, time);
        }

        /// <summary>
        /// Stores pts together with its offset from wall time, which lets get_clock extrapolate
        /// later. Example: pts 10 at time 100 gives a drift of -90.
        /// </summary>
        private void set_clock_at(ref Clock c, double pts, int serial, double time)
        {
            c.pts = pts;
            c.last_updated = time;
            c.pts_drift = c.pts - time;
            c.serial.Serial = serial;
        }

        /// <summary>
        /// Adopts the slave's time only when the slave is valid and this clock is either NaN or off
        /// by more than AV_NOSYNC_THRESHOLD seconds. Smaller differences are left alone.
        /// </summary>
        private void sync_clock_to_slave(ref Clock c, ref Clock slave)
        {
            double clock = get_clock(ref c);
            double slave_clock = get_clock(ref slave);
            if (!double.IsNaN(slave_clock) && (double.IsNaN(clock) || Math.Abs(clock - slave_clock) > AV_NOSYNC_THRESHOLD))
            {
                set_clock(ref c, slave_clock, slave.serial.Serial);
            }
        }

        /// <summary>
        /// Returns NaN when the clock's serial differs from its queue's, which happens after a
        /// flush until the clock is set again. A paused clock returns its frozen pts. Otherwise
        /// time advances at speed since last_updated. Example: pts 10 set at 100 s and read at 102
        /// s gives 12 at speed 1, and -90 + 102 - 2 × 0.1 = 11.8 at speed 0.9.
        /// </summary>
        private double get_clock(ref Clock c)
        {
            if (c.queue_serial.Serial != c.serial.Serial)
            {
                return double.NaN;
            }
            if (0 != c.paused)
            {
                return c.pts;
            }
            else
            {
                double time = AVUtil.av_gettime_relative() / (double)AVConstant.AV_TIME_BASE;
                return c.pts_drift + time - (time - c.last_updated) * (1.0 - c.speed);
            }
        }

        /// <summary>
        /// Reads whichever clock get_master_sync_type picks. The result can be NaN, as with
        /// get_clock.
        /// </summary>
        private double get_master_clock(VideoState is1)
        {
            double master_clock;
            switch (get_master_sync_type(is1))
            {
                case AV_SYNC.AV_SYNC_VIDEO_MASTER:
                    master_clock = get_clock(ref is1.vidclk);
                    break;
                case AV_SYNC.AV_SYNC_AUDIO_MASTER:
                    master_clock = get_clock(ref is1.audclk);
                    break;
                default:
                    master_clock = get_clock(ref is1.extclk);
                    break;
            }
            return master_clock;
        }

        /// <summary>
        /// An empty audio packet queue forces video master whatever av_sync_type says. Video master
        /// falls back to audio when no video is allocated. Audio master falls back to the external
        /// clock when no audio is allocated. Any other setting uses the external clock.
        /// </summary>
        private AV_SYNC get_master_sync_type(VideoState is1)
        {
            if (0 == is1.audioq.nb_packets)
            {
                return AV_SYNC.AV_SYNC_VIDEO_MASTER;
            }
            if (is1.av_sync_type == AV_SYNC.AV_SYNC_VIDEO_MASTER)
            {
                if (is1.video_alloc)
                {
                    return AV_SYNC.AV_SYNC_VIDEO_MASTER;
                }
                else
                {
                    return AV_SYNC.AV_SYNC_AUDIO_MASTER;
                }
            }
            if (AV_SYNC.AV_SYNC_AUDIO_MASTER == is1.av_sync_type)
            {
                if (is1.audio_alloc)
                {
                    return AV_SYNC.AV_SYNC_AUDIO_MASTER;
                }
                else
                {
                    return AV_SYNC.AV_SYNC_EXTERNAL_CLOCK;
                }
            }
            else
            {
                return AV_SYNC.AV_SYNC_EXTERNAL_CLOCK;
            }
        }

        /// <summary>
        /// Changes the external clock speed by one step based on how full the queues are. It slows
        /// down when any active queue holds 2 packets or fewer and speeds up when every active
        /// queue holds more than SAMPLE_CORRECTION_PERCENT_MAX. Otherwise it steps back toward 1.0.
        /// The first two cases stay within EXTERNAL_CLOCK_SPEED_MIN and EXTERNAL_CLOCK_SPEED_MAX.
        /// </summary>
        private void check_external_clock_speed(VideoState is1)
        {
            if ((is1.video_stream >= 0 && is1.videoq.nb_packets <= 2) ||
                    (is1.audio_stream >= 0 && is1.audioq.nb_packets <= 2))
            {
                set_clock_speed(ref is1.extclk, CommonClass.FFMAX<double>(EXTERNAL_CLOCK_SPEED_MIN, is1.extclk.speed - EXTERNAL_CLOCK_SPEED_STEP));
            }
            else if ((is1.video_stream < 0 || is1.videoq.nb_packets > SAMPLE_CORRECTION_PERCENT_MAX) &&
                    (is1.audio_stream < 0 || is1.audioq.nb_packets > SAMPLE_CORRECTION_PERCENT_MAX))
            {
                set_clock_speed(ref is1.extclk, CommonClass.FFMIN<double>(EXTERNAL_CLOCK_SPEED_MAX, is1.extclk.speed + EXTERNAL_CLOCK_SPEED_STEP));
            }
            else
            {
                double speed = is1.extclk.speed;
                if (speed != 1.0)
                {
                    // (1.0 - speed) / |1.0 - speed| is +1 or -1, so the speed moves one step
                    // toward 1.0.
                    set_clock_speed(ref is1.extclk, speed + EXTERNAL_CLOCK_SPEED_STEP * (1.0 - speed) / Math.Abs(1.0 - speed));
                }
            }
        }

        /// <summary>
        /// The clock is re-based at its current value first, so time already elapsed counts at the
        /// old speed and only later time counts at the new one.
        /// </summary>
        private void set_clock_speed(ref Clock c, double speed)
        {
            set_clock(ref c, get_clock(ref c), c.serial.Serial);
            c.speed = speed;
        }

        /// <summary>
        /// Returns 0 on success, or -1 when the packet cannot be duplicated or the queue is
        /// aborted. The data is duplicated first so the queued packet does not depend on the
        /// caller's buffer. The shared flush_pkt marker is neither duplicated nor freed. If the
        /// enqueue fails, the duplicate is freed here.
        /// </summary>
        private int packet_queue_put(ref PacketQueue q, ref AVPacket pkt)
        {
            int ret;

            /* duplicate the packet */
            if (!pkt.Equals(flush_pkt) && AVCodecDll.av_dup_packet(ref pkt) < 0)
            {
                return -1;
            }
            SDL.SDL_LockMutex(q.mutex);
            ret = packet_queue_put_private(ref q, ref pkt);
            SDL.SDL_UnlockMutex(q.mutex);
            if (!pkt.Equals(flush_pkt) && ret < 0)
            {
                AVCodecDll.av_free_packet(ref pkt);
            }
            return ret;
        }

        /// <summary>
        /// Queues a packet with null data, size 0 and the given stream index through the normal put
        /// path.
        /// </summary>
        private int packet_queue_put_nullpacket(ref PacketQueue q, int stream_index)
        {
            AVPacket pkt = new AVPacket();
            AVCodecDll.av_init_packet(ref pkt);
            pkt.data = IntPtr.Zero;
            pkt.size = 0;
            pkt.stream_index = stream_index;
            return packet_queue_put(ref q, ref pkt);
        }

        /// <summary>
        /// A new queue starts aborted, so every put fails until packet_queue_start clears
        /// abort_request. The mutex and condition are released by packet_queue_destroy.
        /// </summary>
        private void packet_queue_init(out PacketQueue q)
        {
            q = new PacketQueue();
            q.mutex = SDL.SDL_CreateMutex();
            q.cond = SDL.SDL_CreateCond();
            q.abort_request = 1;
            q.serial = new SerialClass();
        }

        /// <summary>
        /// Frees each queued packet, reading next before each free, then resets the list and
        /// counters while holding the mutex. Any exception is caught and ignored.
        /// </summary>
        private void packet_queue_flush(ref PacketQueue q)
        {
            MyAVPacketList pkt, pkt1;
            try
            {
                SDL.SDL_LockMutex(q.mutex);
                for (pkt = q.first_pkt; pkt != null; pkt = pkt1)
                {
                    pkt1 = pkt.next;
                    AVCodecDll.av_free_packet(ref pkt.pkt);
                }
                q.last_pkt = null;
                q.first_pkt = null;
                q.nb_packets = 0;
                q.size = 0;
                SDL.SDL_UnlockMutex(q.mutex);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Flushes before destroying the mutex and condition, because the flush still locks that
        /// mutex.
        /// </summary>
        private void packet_queue_destroy(ref PacketQueue q)
        {
            packet_queue_flush(ref q);
            SDL.SDL_DestroyMutex(q.mutex);
            SDL.SDL_DestroyCond(q.cond);
        }

        /// <summary>
        /// Sets abort under the mutex and signals the condition, so a reader waiting in
        /// packet_queue_get wakes without waiting for its timeout. Puts and gets then return -1.
        /// </summary>
        private void packet_queue_abort(ref PacketQueue q)
        {
            SDL.SDL_LockMutex(q.mutex);
            q.abort_request = 1;
            SDL.SDL_CondSignal(q.cond);
            SDL.SDL_UnlockMutex(q.mutex);
        }

        /// <summary>
        /// Re-enables the queue and enqueues the flush marker. This bumps the queue serial, so
        /// clocks and packets tied to the old serial count as stale.
        /// </summary>
        private void packet_queue_start(ref PacketQueue q)
        {
            SDL.SDL_LockMutex(q.mutex);
            q.abort_request = 0;
            packet_queue_put_private(ref q, ref flush_pkt);
            SDL.SDL_UnlockMutex(q.mutex);
        }

        /// <summary>
        /// The caller must hold q.mutex. Each node records the queue serial at the time it is
        /// added, after the flush marker increments it, so the marker carries the new serial. size
        /// counts packet bytes plus 4 per node. Example: packets of 1000 and 500 bytes give size
        /// 1508 and nb_packets 2.
        /// </summary>
        private int packet_queue_put_private(ref PacketQueue q, ref AVPacket pkt)
        {
            if (0 != q.abort_request)
            {
                return -1;
            }
            MyAVPacketList pkt1 = new MyAVPacketList();
            if (null == pkt1)
            {
                Log.E("error on create AVPacketList");
                return -1;
            }
            pkt1.pkt = pkt;
            pkt1.next = null;

            if (pkt.Equals(flush_pkt))
            {
                q.serial.Serial++;
            }
            pkt1.serial = q.serial.Serial;

            if (null == q.last_pkt)
            {
                q.first_pkt = pkt1;
            }
            else
            {
                q.last_pkt.next = pkt1;
            }
            q.last_pkt = pkt1;
            q.nb_packets++;
            q.size += pkt1.pkt.size + 4;
            SDL.SDL_CondSignal(q.cond);
            return 0;
        }

        /// <summary>
        /// Takes the head packet while holding the mutex. Returns 1 with pkt and, if given, serial
        /// filled in; 0 when the queue is empty and block is 0; -1 once the queue is aborted. A
        /// blocking call waits on the condition with a 10 ms timeout, so it re-checks abort and the
        /// list at least that often.
        /// </summary>
        private int packet_queue_get(ref PacketQueue q, ref AVPacket pkt, int block, SerialClass serial)
        {
            MyAVPacketList pkt1 = null;
            int ret;
            SDL.SDL_LockMutex(q.mutex);
            for (; ; )
            {
                if (0 != q.abort_request)
                {
                    ret = -1;
                    break;
                }
                pkt1 = q.first_pkt;
                if (pkt1 != null)
                {
                    q.first_pkt = pkt1.next;
                    if (null == q.first_pkt)
                    {
                        q.last_pkt = null;
                    }
                    q.nb_packets--;
                    q.size -= pkt1.pkt.size + 4;
                    pkt = pkt1.pkt;
                    if (serial != null)
                    {
                        serial.Serial = pkt1.serial;
                    }
                    pkt1 = null;
                    ret = 1;
                    break;
                }
                else if (0 == block)
                {
                    ret = 0;
                    break;
                }
                else
                {
                    SDL.SDL_CondWaitTimeout(q.cond, q.mutex, 10);
                }
            }

            SDL.SDL_UnlockMutex(q.mutex);
            return ret;
        }

        #region 开拓接口类
        /// <summary>
        /// 从暂停中恢复播放
        /// </summary>
        /// <returns>-1 失败，0成功</returns>
        public int Play()
        {
            // Playback starts only with a VideoState in the Initialized, Paused or Stopped state.
            // From Initialized, the paused flag is just cleared. From the other two states,
            // toggle_pause runs on the caller's thread instead of through the event queue. Returns
            // -1 when not initialized, failed or still initializing, and 0 otherwise.
            if ((g_is != null && (this._playState == PlayState.Initialized
                || this._playState == PlayState.Paused || this._playState == PlayState.Stopped)))
            {

                if (this._playState == PlayState.Initialized || this._playState == PlayState.Initializing)
                {
                    g_is.paused = 0;
                }
                else
                {
                    toggle_pause(g_is, 0);
                }
                this._playState = PlayState.Playing;
                return 0;
            }
            else if (this._playState == PlayState.NotInitlized || this._playState == PlayState.PlayFailed
                || this._playState == PlayState.Initializing)
            {
                return -1;
            }
            return 0;
        }

        public int Pause()
        {
            // The pause is queued as a p key event with pause flag 1 and handled by event_loop,
            // while _playState changes at once. Returns -1 when not initialized, failed or
            // stopped, else 0.
            if (this._playState == PlayState.Playing)
            {
                play_pause(1);
                this._playState = PlayState.Paused;
            }
            else if (this._playState == PlayState.NotInitlized || this._playState == PlayState.PlayFailed
                || this._playState == PlayState.Stopped)
            {
                return -1;
            }
            return 0;
        }

        public void Stop()
        {
            // Queues a pause event, then calls do_exit directly through Quit.
            this.Pause();
            this.Quit();
        }

        public bool set_parameters(ConvertTask task)
        {
            // Stores a deep copy of task in temptask and pushes FF_PARAM_EVENT, whose handler
            // applies it. Nothing is queued before SDL initialization has finished, and a null
            // task queues nothing.
            if (sdl_init_done)
            {
                if (task == null)
                {
                    return _sdl_init_done;
                }
                if (temptask == null)
                {
                    temptask = new ConvertTask();
                }
                SDL.SDL_Event evt = new SDL.SDL_Event();
                evt.type = FF_PARAM_EVENT;
                temptask = task.DeepClone();
                SDL.SDL_PushEvent(ref evt);

            }
            return sdl_init_done;
        }

        public void play_pause(uint bpause)
        {
            // Sends a synthetic p key press whose unicode field carries bpause (1 pauses, 0
            // resumes) to toggle_pause in event_loop.
            SDL.SDL_Event evt = new SDL.SDL_Event();
            evt.type = SDL.SDL_EventType.SDL_KEYDOWN;
            evt.key.keysym.sym = SDL.SDL_Keycode.SDLK_p;
            evt.key.keysym.unicode = bpause;
            SDL.SDL_PushEvent(ref evt);
        }

        public void Quit()
        {
            // Calls do_exit on the caller's thread instead of through the event queue.
            do_exit(g_is, 0);
        }
        /// <summary>
        /// 拖动进度条
        /// </summary>
        /// <param name="pos"></param>
        public void Seek_Bar(double pos)
        {
            // Seeks are ignored for GIF input; the in_vcname comparison is case-insensitive.
            if (playtask != null && string.Compare(playtask.in_vcname, "gif", true) == 0)
            {
                return;
            }
            SDL.SDL_Event evt = new SDL.SDL_Event();
            evt.type = FF_SEEK_EVENT;
            // The fraction is kept in seek_bar_pos and read only when the event is handled, so
            // several queued seeks all use the latest value.
            seek_bar_pos = pos;
            SDL.SDL_PushEvent(ref evt);
        }

        public void play_fullcreen()
        {
            // Pushes an f key press, which event_loop handles with toggle_full_screen.
            SDL.SDL_Event event1 = new SDL.SDL_Event();
            event1.type = SDL.SDL_EventType.SDL_KEYDOWN;
            event1.key.keysym.sym = SDL.SDL_Keycode.SDLK_f;
            SDL.SDL_PushEvent(ref event1);
        }

        public void play_resize(int width, int height)
        {
            // Width and height travel in data1 and data2 of a resize window event. They are
            // ignored until an SDL window exists.
            SDL.SDL_Event evt = new SDL.SDL_Event();
            evt.type = SDL.SDL_EventType.SDL_WINDOWEVENT;
            evt.window.windowEvent = SDL.SDL_WindowEventID.SDL_WINDOWEVENT_RESIZED;
            evt.window.data1 = width;
            evt.window.data2 = height;
            SDL.SDL_PushEvent(ref evt);
        }

        public void audio_volume(int pos)
        {
            // Clamps the percentage to 0–100, scales it to SDL's mixer range and only stores it in
            // volume_bar_pos. Example: 50 gives half of SDL_MIX_MAXVOLUME, which is 64 of 128.
            pos = pos.EnsureRange<int>(0, 100);
            int sdl_vol = (int)(pos / 100.0 * SDL.SDL_MIX_MAXVOLUME);
            if (sdl_vol < 0)
            {
                sdl_vol = 0;
            }
            if (sdl_vol > SDL.SDL_MIX_MAXVOLUME)
            {
                sdl_vol = SDL.SDL_MIX_MAXVOLUME;
            }
            volume_bar_pos = sdl_vol;
        }

        public void forward_backward_video(int duration)
        {
            SDL.SDL_Event evt = new SDL.SDL_Event();
            evt.type = SDL.SDL_EventType.SDL_KEYDOWN;
            // The sign of duration picks the right or left arrow key. incr keeps the signed value
            // that the key handler adds to the position, read as seconds. A duration of 0 sends a
            // left key with incr 0.
            if (duration > 0)
            {
                evt.key.keysym.sym = SDL.SDL_Keycode.SDLK_RIGHT;
            }
            else
            {
                evt.key.keysym.sym = SDL.SDL_Keycode.SDLK_LEFT;
            }
            incr = duration;

            SDL.SDL_PushEvent(ref evt);
        }

        public void step_to_next_frame()
        {
            // Pushes an s key press so the frame step happens on the event loop thread.
            SDL.SDL_Event evt = new SDL.SDL_Event();
            evt.type = SDL.SDL_EventType.SDL_KEYDOWN;
            evt.key.keysym.sym = SDL.SDL_Keycode.SDLK_s;
            SDL.SDL_PushEvent(ref evt);
        }
        #endregion

        #region 设置侦听器
        private int opt_input_file(OptionsContext optctx, string filename)
        {
            // Only one input filename is accepted; a second one returns -1 and the first is kept.
            // "-" is rewritten to FFmpeg's pipe: protocol, which reads standard input.
            if (!string.IsNullOrEmpty(input_filename))
            {
                Log.E(string.Format("Argument '{0}' provided as input filename, but '{1}' was already specified.",
                           filename, input_filename));
                return -1;
            }
            if (0 == string.Compare(filename, "-"))
            {
                filename = "pipe:";
            }
            input_filename = filename;
            return 0;
        }

        private int opt_frame_size(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            // Forwards the value as the generic video_size option.
            return FFmpegOption.opt_default(null, "video_size", arg, this);
        }

        private int opt_width(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            double num;
            // Accepts 1 to int.MaxValue. On a parse failure, screen_width is left unchanged.
            if (CMDUtils.parse_number_or_die(opt, arg, (int)OptionFlag.OPT_INT64, 1, int.MaxValue, out num) == -1)
            {
                return -1;
            }
            screen_width = (int)num;
            return 0;
        }

        private int opt_height(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            double num;
            // Accepts 1 to int.MaxValue. On a parse failure, screen_height is left unchanged.
            if (CMDUtils.parse_number_or_die(opt, arg, (int)OptionFlag.OPT_INT64, 1, int.MaxValue, out num) == -1)
            {
                return -1;
            }
            screen_height = (int)num;
            return 0;
        }

        private int opt_format(OptionsContext optctx, string opt, string arg, BaseClass obj)
        {
            // Looks up an input demuxer by its short name. An unknown name logs an error and
            // returns AVERROR(EINVAL), with file_iformat left zero.
            file_iformat = AVFormatDll.av_find_input_format(arg);
            if (file_iformat == IntPtr.Zero)
            {
                Log.E(string.Format("Unknown input format: {0}", arg));
                return AVConstant.AVERROR(AVConstant.EINVAL);
            }
            return 0;
        }
        #endregion
    }
}
