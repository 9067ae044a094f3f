/*
 * Decodes video packets on a worker thread, runs each frame through an FFmpeg filter graph, and
 * hands the results to a three-slot picture queue for display. video_thread pulls frames through
 * get_video_frame. It rebuilds the graph with configure_video_filters whenever the frame size,
 * pixel format, filter index or a pending play-task change requires it. Bitmap subtitles are
 * blended into the frame before it enters the graph, and each filtered frame goes to
 * queue_picture. queue_picture asks the main thread for a texture with an SDL user event, then
 * waits on pictq_cond until alloc_picture sets allocated and signals. Shared queue counters are
 * only changed under pictq_mutex.
 */
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using System;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Utility = Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Media.FFMpeg
{
    public partial class VideoPlayClass : BaseClass
    {
        /// <summary>
        /// Loops until a frame cannot be fetched, the filter setup fails, the buffer source rejects
        /// a frame, queue_picture reports an abort, or an exception is thrown. After the initial
        /// allocation succeeds it frees the graph, packet and frame at the_end and returns 0; only
        /// a failed av_frame_alloc returns -1.
        /// </summary>
        private int video_thread(Object arg)
        {
            VideoState is1 = g_is;

            IntPtr frame = AVUtil.av_frame_alloc();
            if (frame == IntPtr.Zero)
            {
                Utility.Log.E("error av_frame_alloc");
                return -1;
            }

            // The same serial object goes to get_video_frame and queue_picture. Its Serial is
            // compared with the video clock's serial when deciding drops, stored on queued
            // pictures, and written to video_finished at end of stream.
            SerialClass serial = new SerialClass
            {
                Serial = 0
            };

            double pts = 0;
            double duration = 0;

            // Starts as the stream time base, but after the first graph build it is taken from the
            // buffersink's input link on every frame.
            AVRational tb = is1.video_st.time_base;
            // Replaced by the buffersink input link's rate after each graph rebuild. Its inverse
            // becomes the frame duration, e.g. 25/1 gives 0.04 s.
            AVRational frame_rate = AVFormatDll.av_guess_frame_rate(is1.ic, ref is1.video_st, IntPtr.Zero);

            IntPtr graph = AVFilterDll.avfilter_graph_alloc();
            IntPtr filt_out = IntPtr.Zero, filt_in = IntPtr.Zero;

            // The last_* values record what the current graph was built for. Their start values
            // match no real decoded frame, so the first frame always triggers a build.
            int last_w = 0;
            int last_h = 0;
            AVPixelFormat last_format = AVPixelFormat.AV_PIX_FMT_NONE;
            int last_serial = -1;
            int last_vfilter_idx = 0;
            int ret1 = 0;

            // Reused on every pass: it is freed at the top of the loop before get_video_frame
            // refills it, and freed again during cleanup.
            AVPacket pkt = new AVPacket();

            AVFrame new_frame;
            bool need_reinit = false;
            string vfilters = null;

            SDL.SDL_Event event1;
            try
            {
                for (; ; )
                {
                    // While paused, polls every 10 ms and leaves at once if the queue is aborted,
                    // so shutdown is not blocked by a pause.
                    while (is1.paused != 0 && is1.videoq.abort_request == 0)
                    {
                        SDL.SDL_Delay(10);
                    }

                    // Releases the previous packet's data before it is overwritten; on the first
                    // pass pkt is still the zeroed struct.
                    AVCodecDll.av_free_packet(ref pkt);

                    // The result is -1 when the queue yields nothing (thread ends), 0 for a flush,
                    // decode error, missing picture or early drop (loop again), and 1 when a
                    // picture is in frame.
                    ret1 = get_video_frame(is1, frame, ref pkt, serial);
                    if (ret1 < 0)
                    {
                        berror = true;
                        goto the_end;
                    }
                    if (ret1 == 0)
                        continue;

                    // A managed copy of the native frame, used to read size, format and pts. It
                    // goes stale once the buffersink writes into the same native frame, which is
                    // why it is read again in the drain loop.
                    new_frame = (AVFrame)Marshal.PtrToStructure(frame, typeof(AVFrame));
                    need_reinit = false;
                    // A play-task change forces one rebuild, so subtitle burn-in can be switched.
                    // The flag is cleared so the rebuild happens only once per change;
                    // subtitle_stream -1 turns bitmap subtitle blending off.
                    if (playtask != null && playtask.change)
                    {
                        //强制修改字幕//强制修改字幕
                        if (playtask.subtitle_stream == -1)
                            is1.subtitle_alloc = false;
                        else
                            is1.subtitle_alloc = true;

                        need_reinit = true;
                        playtask.change = false;
                    }
                    // Any change in width, height, pixel format or selected filter string, or a
                    // forced change, needs a new graph, because the buffer source was created with
                    // the old frame parameters.
                    if (last_w != new_frame.width
                        || last_h != new_frame.height
                        || last_format != (AVPixelFormat)new_frame.format
                        || last_vfilter_idx != is1.vfilter_idx
                        || need_reinit)
                    {
                        // The old graph is freed and an empty one allocated;
                        // configure_video_filters adds every filter to this fresh graph.
                        AVFilterDll.avfilter_graph_free(ref graph);
                        graph = AVFilterDll.avfilter_graph_alloc();
                        // An index beyond the list leaves vfilters null, and configure_filtergraph
                        // then links the source straight to the last filter.
                        if (vfilters_list != null && vfilters_list.Count > is1.vfilter_idx)
                            vfilters = vfilters_list[is1.vfilter_idx];
                        else
                            vfilters = null;

                        ret1 = configure_video_filters(graph, is1, vfilters, playtask != null ? playtask.sub_info : null, new_frame);
                        // On failure the thread posts SDL_USEREVENT + 2 to the event loop and
                        // stops decoding.
                        if (ret1 < 0)
                        {
                            Utility.Log.E("configure_video_filters error：" + is1.filename);
                            event1 = new SDL.SDL_Event();
                            event1.type = SDL.SDL_EventType.SDL_USEREVENT + 2;
                            SDL.SDL_PushEvent(ref event1);
                            goto the_end;
                        }

                        try
                        {
                            // Reads the frame rate the graph settled on from the buffersink's
                            // first input link. A failure here is only logged and the previous
                            // frame_rate is kept.
                            AVFilterContext octxt = (AVFilterContext)Marshal.PtrToStructure(is1.out_video_filter, typeof(AVFilterContext));
                            IntPtr inputPtr = Marshal.ReadIntPtr(octxt.inputs, 0);
                            AVFilterLink inlink = (AVFilterLink)Marshal.PtrToStructure(inputPtr, typeof(AVFilterLink));
                            frame_rate = inlink.frame_rate;
                        }
                        catch (Exception exerror)
                        {
                            Utility.Log.E(exerror);
                        }

                        // These handles change only here and are used for every frame until the
                        // next rebuild.
                        filt_in = is1.in_video_filter;
                        filt_out = is1.out_video_filter;

                        last_w = new_frame.width;
                        last_h = new_frame.height;
                        last_format = (AVPixelFormat)new_frame.format;
                        last_serial = serial.Serial;
                        last_vfilter_idx = is1.vfilter_idx;
                    }

                    // Reads the time base of the sink's input link on each frame. Both pts
                    // conversions multiply by it, e.g. pts 90000 with tb 1/90000 gives 1.0 s.
                    AVFilterContext ctxt1 = (AVFilterContext)Marshal.PtrToStructure(filt_out, typeof(AVFilterContext));
                    IntPtr inputPtr1 = Marshal.ReadIntPtr(ctxt1.inputs, 0);
                    AVFilterLink link1 = (AVFilterLink)Marshal.PtrToStructure(inputPtr1, typeof(AVFilterLink));
                    tb = link1.time_base;

                    // A frame without a timestamp gets NaN, which fails every >= comparison in the
                    // subtitle check below.
                    pts = new_frame.pts == ffmpeg.AV_NOPTS_VALUE ? double.NaN : new_frame.pts * AVUtil.av_q2d(tb);

                    //字幕操作
                    if (is1.subtitle_alloc && is1.subpq_size > 0)
                    {
                        // Only the entry at the read index is considered. It is blended once the
                        // frame time reaches its start, e.g. p.pts 10.0 with start_display_time
                        // 500 ms starts blending at 10.5 s; no end time is checked here.
                        SubPicture p = is1.subpq[is1.subpq_rindex];
                        if (pts >= p.pts + ((float)p.sub.start_display_time / 1000))
                        {
                            // Shares the frame's plane pointers and line sizes, so blend_subrect
                            // draws straight into the decoded frame before it is fed to the filter
                            // graph.
                            AVPicture pict = new AVPicture
                            {
                                data = new_frame.data,
                                linesize = new_frame.linesize
                            };

                            IntPtr[] rect = null;
                            AVSubtitleRect[] subrects = null;

                            // With no rectangles, rect and subrects stay null and the blend loop
                            // below does not run.
                            if (p.sub.num_rects > 0)
                            {
                                rect = new IntPtr[p.sub.num_rects];
                                subrects = new AVSubtitleRect[p.sub.num_rects];  // 构造一个矫正后的字幕矩形对象
                                // Copies the native array of rectangle pointers; each pointer is
                                // then read into a managed AVSubtitleRect whose position can be
                                // changed without touching the native subtitle.
                                Marshal.Copy(p.sub.rects, rect, 0, (int)p.sub.num_rects);
                                //如果只有一个字幕则居中处理 x y            
                                if (p.sub.num_rects == 1)
                                {
                                    // A single rectangle is centred horizontally, with its bottom
                                    // edge 30 px above the frame bottom, and clamped at 0. For a
                                    // 1920x1080 frame and an 800x60 rect, x = 560 and y = 990.
                                    subrects[0] = (AVSubtitleRect)Marshal.PtrToStructure(rect[0], typeof(AVSubtitleRect));
                                    subrects[0].x = (new_frame.width - subrects[0].w) / 2;
                                    if (subrects[0].x < 0)
                                    {
                                        subrects[0].x = 0;
                                    }
                                    subrects[0].y = new_frame.height - subrects[0].h - 30;
                                    if (subrects[0].y < 0)
                                    {
                                        subrects[0].y = 0;
                                    }
                                }
                                else
                                {
                                    // Several rectangles are stacked in order of their original y.
                                    // Here heights holds each rect's y, and top sums the rect
                                    // heights to give the stack's total height.
                                    int i = 0;
                                    int top = 0;
                                    int[] byHeightIndex = new int[p.sub.num_rects];
                                    int[] heights = new int[p.sub.num_rects];  // 字幕的高度(从小到大排序后用于计算字幕的位置)
                                    for (i = 0; i < p.sub.num_rects; i++)  // 循环所有的矩形字幕
                                    {
                                        subrects[i] = (AVSubtitleRect)Marshal.PtrToStructure(rect[i], typeof(AVSubtitleRect));  // 初始化一个rect对象
                                        heights[i] = subrects[i].y;
                                        top += subrects[i].h;    // 统计字幕总显示高度
                                    }

                                    // The top of the stack, e.g. 1080 - 30 - (50 + 50) = 950. If
                                    // it is not positive, the copies keep the positions the
                                    // decoder gave them.
                                    int afterY = new_frame.height - 30 - top; // 算出开始显示的位置坐标
                                                                              //如果所有的字幕有上下两条格式
                                    if (afterY > 0)
                                    {
                                        //根据Y坐标从小到大排序
                                        int min = int.MaxValue;
                                        // Selection sort: each pass picks the smallest unmarked y,
                                        // marks it -1 and records its index, so byHeightIndex
                                        // lists the rects from top to bottom.
                                        int minIndex = 0;
                                        for (i = 0; i < p.sub.num_rects; i++)
                                        {
                                            min = int.MaxValue;
                                            for (int j = 0; j < p.sub.num_rects; j++)
                                            {
                                                if (heights[j] != -1 && heights[j] < min)
                                                {
                                                    //min为为排过序的最小值
                                                    min = heights[j];
                                                    //minIndex为该最小值的索引
                                                    minIndex = j;
                                                }
                                            }
                                            heights[minIndex] = -1;
                                            //字幕索引从小到大排放
                                            byHeightIndex[i] = minIndex;
                                        }
                                        // Any entry that no pass marked is put in the last slot.
                                        for (i = 0; i < p.sub.num_rects; i++)
                                        {
                                            if (heights[i] != -1)
                                            {
                                                byHeightIndex[p.sub.num_rects - 1] = i;
                                            }
                                        }

                                        ///显示在底部二排的下面一排字幕
                                        for (i = 0; i < p.sub.num_rects; i++)
                                        {
                                            minIndex = byHeightIndex[i];
                                            subrects[minIndex].x = (new_frame.width - subrects[minIndex].w) / 2;
                                            if (subrects[minIndex].x < 0)
                                            {
                                                subrects[minIndex].x = 0;
                                            }
                                            subrects[minIndex].y = afterY;
                                            afterY += subrects[minIndex].h;
                                        }
                                    }
                                }
                            }
                            // Each rect is blended while holding sub_lock, which serialises the
                            // blend with any other code that takes the same lock.
                            for (int i = 0; i < p.sub.num_rects; i++)
                            {
                                try
                                {
                                    Monitor.Enter(sub_lock);
                                    blend_subrect(ref pict, ref subrects[i], new_frame.width, new_frame.height);
                                }
                                finally
                                {
                                    Monitor.Exit(sub_lock);
                                }
                            }
                        }
                    }
                    //end
                    ret1 = AVFilterDll.av_buffersrc_add_frame(filt_in, frame);
                    // A failure to feed the buffer source ends the thread without posting an error
                    // event.
                    if (ret1 < 0)
                        goto the_end;

                    // Drains every frame the sink has ready. A negative result, such as needing
                    // more input or end of stream, ends the drain with ret1 reset to 0 so the
                    // outer loop keeps decoding.
                    while (ret1 >= 0)
                    {
                        // Timestamps are in seconds (microseconds / 1e6). The measured filter
                        // delay feeds the early-drop test in get_video_frame, and any delay over 1
                        // s in size is treated as 0.
                        is1.frame_last_returned_time = AVUtil.av_gettime_relative() / 1000000.0;

                        ret1 = AVFilterDll.av_buffersink_get_frame_flags(filt_out, frame, 0);
                        if (ret1 < 0)
                        {
                            // End of stream from the sink records the current serial as finished.
                            if (ret1 == AVUtil.AVERROR_EOF())
                                is1.video_finished = serial.Serial;
                            ret1 = 0;
                            break;
                        }

                        is1.frame_last_filter_delay = AVUtil.av_gettime_relative() / 1000000.0 - is1.frame_last_returned_time;
                        if (Math.Abs(is1.frame_last_filter_delay) > 1.0)
                            is1.frame_last_filter_delay = 0;
                        new_frame = (AVFrame)Marshal.PtrToStructure(frame, typeof(AVFrame));
                        // Duration is the inverse of the frame rate, e.g. 30000/1001 gives about
                        // 0.0334 s; it is 0 when the rate is unknown.
                        duration = (frame_rate.num != 0 && frame_rate.den != 0 ? AVUtil.av_q2d(new AVRational { num = frame_rate.den, den = frame_rate.num }) : 0);
                        pts = (new_frame.pts == ffmpeg.AV_NOPTS_VALUE) ? double.NaN : new_frame.pts * AVUtil.av_q2d(tb);
                        // queue_picture copies the pixels, so the native frame can be unreferenced
                        // right away. A negative result means the picture queue was aborted.
                        ret1 = queue_picture(is1, ref new_frame, pts, duration, AVUtil.av_frame_get_pkt_pos(frame), serial);
                        AVUtil.av_frame_unref(frame);

                        if (ret1 < 0)
                            break;
                    }

                    // Only an abort from queue_picture reaches here with ret1 negative, and it
                    // ends the thread.
                    if (ret1 < 0)
                        break;
                }
            }
            catch (Exception error)
            {
                // An unexpected exception is logged and reported with the same SDL_USEREVENT + 2
                // used for filter setup failures.
                Utility.Log.E(error);
                event1 = new SDL.SDL_Event();
                event1.type = SDL.SDL_EventType.SDL_USEREVENT + 2;
                SDL.SDL_PushEvent(ref event1);
            }
        // Reached on every exit path after the frame allocation. Cleanup errors are only logged,
        // so the method still returns 0.
        the_end:
            try
            {
                AVFilterDll.avfilter_graph_free(ref graph);
                AVCodecDll.av_free_packet(ref pkt);
                AVUtil.av_frame_free(ref frame);
            }
            catch (Exception errorEnd)
            {
                Utility.Log.E(errorEnd);
            }

            return 0;
        }

        /// <summary>
        /// Returns -1 if the packet queue yields nothing, 0 when no frame should be filtered
        /// (flush, decode error, no picture yet, early drop), and 1 when pframe holds a frame to
        /// filter.
        /// </summary>
        private int get_video_frame(VideoState is1, IntPtr pframe, ref AVPacket pkt, SerialClass serial)
        {
            int got_picture = 0;

            // Blocking get (block = 1); a negative result ends the video thread.
            if (packet_queue_get(ref is1.videoq, ref pkt, 1, serial) < 0)
                return -1;

            // The flush packet is recognised by its data pointer, not its contents. It clears the
            // decoder's buffered frames after a seek and produces no picture.
            if (pkt.data == flush_pkt.data)
            {
                try
                {
                    AVCodecDll.avcodec_flush_buffers(is1.video_codectxt);
                }
                catch (Exception error)
                {
                    Utility.Log.E(error);
                }

                return 0;
            }

            // Decode errors are not fatal; the packet is skipped and the thread goes on.
            if (AVCodecDll.avcodec_decode_video2(is1.video_codectxt, pframe, ref got_picture, ref pkt) < 0)
            {
                return 0;
            }
            // An empty packet that yields no picture marks the decoder as drained for the current
            // serial.
            if (got_picture == 0 && pkt.data == IntPtr.Zero)
            {
                is1.video_finished = serial.Serial;
            }

            if (got_picture != 0)
            {
                int ret = 1;
                double dpts = double.NaN;

                AVFrame frame = (AVFrame)Marshal.PtrToStructure(pframe, typeof(AVFrame));

                // decoder_reorder_pts picks the timestamp source: -1 uses the best-effort
                // timestamp, any other non-zero value uses pkt_pts, and 0 uses pkt_dts.
                if (decoder_reorder_pts == -1)
                {
                    frame.pts = AVUtil.av_frame_get_best_effort_timestamp(pframe);
                }
                else if (decoder_reorder_pts != 0)
                {
                    frame.pts = frame.pkt_pts;
                }
                else
                {
                    frame.pts = frame.pkt_dts;
                }

                if (frame.pts != ffmpeg.AV_NOPTS_VALUE)
                {
                    // The display time in seconds from the stream time base; it stays NaN without
                    // a timestamp, and the drop test below then cannot run.
                    dpts = AVUtil.av_q2d(is1.video_st.time_base) * frame.pts;
                }

                frame.sample_aspect_ratio = AVFormatDll.av_guess_sample_aspect_ratio(is1.ic, ref is1.video_st, ref frame);
                // The pts and aspect ratio were changed on a managed copy, so they are written
                // back into the native frame that the filter graph will read.
                Marshal.StructureToPtr(frame, pframe, true);

                // framedrop > 0 always allows drops. Any other non-zero value allows them only
                // when video is not the master clock, and 0 disables them.
                if (framedrop > 0 || (framedrop != 0 && get_master_sync_type(is1) != AV_SYNC.AV_SYNC_VIDEO_MASTER))
                {
                    if (frame.pts != ffmpeg.AV_NOPTS_VALUE)
                    {
                        double diff = dpts - get_master_clock(is1);

                        // The frame is dropped when it is late but within the no-sync threshold,
                        // still belongs to the video clock's serial, and more packets are waiting.
                        // For example, dpts 10.00 and master 10.05 give diff -0.05; with a 0.01
                        // filter delay, -0.06 < 0, so it is dropped.
                        if (!double.IsNaN(diff) && Math.Abs(diff) < AV_NOSYNC_THRESHOLD &&
                            diff - is1.frame_last_filter_delay < 0 &&
                            serial.Serial == is1.vidclk.serial.Serial &&
                            is1.videoq.nb_packets != 0)
                        {
                            is1.frame_drops_early++;
                            AVUtil.av_frame_unref(pframe);
                            ret = 0;
                        }
                    }
                }

                return ret;
            }
            return 0;
        }

        /// <summary>
        /// Writes one filtered frame into the three-slot ring at pictq_windex. It returns -1 if the
        /// video queue is aborted while waiting, otherwise 0, including when the slot has no
        /// texture and the frame is skipped.
        /// </summary>
        private int queue_picture(VideoState is1, ref AVFrame src_frame, double pts1, double duration, long pos, SerialClass serial)
        {
            SDL.SDL_LockMutex(is1.pictq_mutex);

            // Blocks while all three slots are full; the consumer signals pictq_cond after freeing
            // one.
            while (is1.pictq_size >= 3 && is1.videoq.abort_request == 0)
            {
                SDL.SDL_CondWait(is1.pictq_cond, is1.pictq_mutex);
            }
            SDL.SDL_UnlockMutex(is1.pictq_mutex);

            if (is1.videoq.abort_request != 0)
                return -1;

            // alloc_picture works on the slot at the same pictq_windex, so the write index must
            // not move until any allocation it requests has completed.
            VideoPicture vp = is1.pictq[is1.pictq_windex];
            vp.sar = src_frame.sample_aspect_ratio;

            /* alloc or resize hardware picture buffer */
            if (vp.reallocate != 0 || vp.allocated == 0 || vp.width != ((src_frame.width % 2 == 0) ? src_frame.width : src_frame.width - 1) || vp.height != ((src_frame.height % 2 == 0) ? src_frame.height : src_frame.height - 1))
            {
                SDL.SDL_Event event1;

                event1 = new SDL.SDL_Event();

                // The slot needs a new allocation when flagged, never allocated, or when its size
                // differs after odd dimensions are rounded down to even, e.g. 1281x721 becomes
                // 1280x720; alloc_picture sizes the texture and picture from these values.
                vp.allocated = 0;
                vp.reallocate = 0;
                vp.width = (src_frame.width % 2 == 0) ? src_frame.width : src_frame.width - 1;
                vp.height = (src_frame.height % 2 == 0) ? src_frame.height : src_frame.height - 1;

                /* the allocation must be done in the main thread to avoid
                locking problems. */
                event1.type = SDL.SDL_EventType.SDL_USEREVENT;
                // Allocation is requested with a plain SDL_USEREVENT carrying no data, so the
                // texture work runs on the thread that services SDL events.
                event1.user.data1 = IntPtr.Zero;
                SDL.SDL_PushEvent(ref event1);

                /* wait until the picture is allocated */
                SDL.SDL_LockMutex(is1.pictq_mutex);
                // Waits under pictq_mutex until alloc_picture sets allocated and signals, or the
                // video queue is aborted.
                while (vp.allocated == 0 && is1.videoq.abort_request == 0)
                {
                    SDL.SDL_CondWait(is1.pictq_cond, is1.pictq_mutex);
                }
                /* if the queue is aborted, we have to pop the pending ALLOC event or wait for the allocation to complete */
                if (is1.videoq.abort_request != 0 && SDL.SDL_PeepEvents(ref event1, 1, SDL.SDL_eventaction.SDL_GETEVENT, SDL.SDL_EventType.SDL_USEREVENT, SDL.SDL_EventType.SDL_USEREVENT) != 1)
                {
                    // Here the outer abort_request, not the video queue's, ends the wait, so an
                    // allocation already started by the main thread can finish.
                    while (vp.allocated == 0 && is1.abort_request == 0)
                    {
                        SDL.SDL_CondWait(is1.pictq_cond, is1.pictq_mutex);
                    }
                }
                SDL.SDL_UnlockMutex(is1.pictq_mutex);

                // An abort during allocation drops the frame and stops the caller's drain loop.
                if (is1.videoq.abort_request != 0)
                    return -1;
            }

            /* if the frame is not skipped, then display it */
            if (vp.bmp != IntPtr.Zero)
            {
                /* get a pointer on the bitmap */
                SDL.SDL_LockMutex(vp.pic_mutex);

                // Copies the frame's pixels into the slot's picture using the even-rounded size,
                // under pic_mutex so the copy does not overlap another user of the same picture.
                AVCodecDll.av_picture_copy(ref vp.picsrc, ref src_frame, (AVPixelFormat)src_frame.format, vp.width, vp.height);
                SDL.SDL_UnlockMutex(vp.pic_mutex);

                vp.pts = pts1;
                vp.duration = duration;
                vp.pos = pos;
                vp.serial = serial.Serial;
                vp.pixfmt = (AVPixelFormat)src_frame.format;

                // The write index wraps at 3, and the size is incremented under pictq_mutex so the
                // reader sees a consistent count.
                if (++is1.pictq_windex == 3)
                {
                    is1.pictq_windex = 0;
                }

                SDL.SDL_LockMutex(is1.pictq_mutex);
                is1.pictq_size++;
                SDL.SDL_UnlockMutex(is1.pictq_mutex);
            }
            return 0;
        }

        private void duplicate_right_border_pixels(IntPtr pbmp)
        {
            for (int i = 0; i < 3; i++)
            {
                int w = ((SDL.SDL_Texture)Marshal.PtrToStructure(pbmp, typeof(SDL.SDL_Texture))).w;
                int h = ((SDL.SDL_Texture)Marshal.PtrToStructure(pbmp, typeof(SDL.SDL_Texture))).h;
                if (i > 0)
                {
                    w >>= 1;
                    h >>= 1;
                }
            }
        }

        /// <summary>
        /// Runs when the main thread handles the allocation request. It frees the slot, opens the
        /// video output, creates an IYUV streaming texture and a YUV420P picture at the slot size,
        /// then publishes the slot. Any failure calls do_exit and returns without setting
        /// allocated.
        /// </summary>
        private void alloc_picture(VideoState is1)
        {
            VideoPicture vp = is1.pictq[is1.pictq_windex];
            free_picture(vp);

            if (video_open(is1, 0, vp) < 0)
            {
                do_exit(is1, -1);
                return;
            }
            if (sdlRender == IntPtr.Zero)
                error = "Create Texture error!";

            // A texture is created only when the slot has none.
            if (vp.bmp == IntPtr.Zero)
            {
                vp.bmp = SDL.SDL_CreateTexture(sdlRender, SDL.SDL_PIXELFORMAT_IYUV, (int)SDL.SDL_TextureAccess.SDL_TEXTUREACCESS_STREAMING, vp.width, vp.height);
            }
            if (vp.bmp == IntPtr.Zero)
            {
                error = "Create Texture error!";
                Utility.Log.E("Error: SDL_CreateTexture, " + SDL.SDL_GetError());
                do_exit(is1, -1);
                return;
            }
            int ret = AVCodecDll.avpicture_alloc(out vp.picsrc, AVPixelFormat.AV_PIX_FMT_YUV420P, vp.width, vp.height);
            if (ret < 0)
            {
                Utility.Log.E("Error: avpicture_alloc");
                do_exit(is1, -1);
                return;
            }

            vp.pic_mutex = SDL.SDL_CreateMutex();

            if (vp.pic_mutex == IntPtr.Zero)
            {
                Utility.Log.E("Error: SDL_CreateMutex pic_mutex");
                do_exit(is1, -1);
                return;
            }

            // We must support of the minumum texture size
            if (vp.bmp != IntPtr.Zero)
            {
                uint format;
                int access, w, h;
                // The texture may come back smaller than requested; a width below the slot width
                // is treated as fatal.
                SDL.SDL_QueryTexture(vp.bmp, out format, out access, out w, out h);

                if (w < vp.width)
                {
                    Utility.Log.E(string.Format("Error: the video system does not support an image size of {0}*{1} pixels. Try to reduce the image size.getsize={2}*{3}", vp.width, vp.height, w, h));
                    do_exit(is1, -1);
                    return;
                }
            }

            // allocated is set and signalled under pictq_mutex so queue_picture's wait loop cannot
            // miss the wake-up.
            SDL.SDL_LockMutex(is1.pictq_mutex);
            vp.allocated = 1;
            SDL.SDL_CondSignal(is1.pictq_cond);
            SDL.SDL_UnlockMutex(is1.pictq_mutex);
        }

        /// <summary>
        /// Builds the chain buffer source, then user filters, subtitle and rotation filters, then
        /// buffersink, inside pgraph. Only on success are the source and sink stored in is1; every
        /// failure returns the negative code and leaves the caller to free the graph.
        /// </summary>
        private int configure_video_filters(IntPtr pgraph, VideoState is1, string vfilters, SubtitleInfo sub_info, AVFrame frame)
        {
            String asrc_args;
            int ret = 0;
            IntPtr filt_src = IntPtr.Zero;
            IntPtr filt_out = IntPtr.Zero;
            IntPtr last_filter = IntPtr.Zero;

            AVRational fr = AVFormatDll.av_guess_frame_rate(is1.ic, ref is1.video_st, IntPtr.Zero);

            // The scaler flags from sws_opts are passed to the graph as scale_sws_opts, so any
            // scaler the graph inserts uses them.
            AVUtil.av_opt_get_int(sws_opts, "sws_flags", 0, out sws_flags);
            asrc_args = string.Format("flags={0}", sws_flags);
            AVUtil.av_opt_set(pgraph, "scale_sws_opts", asrc_args, 0);

            AVCodecContext codecCtx = (AVCodecContext)Marshal.PtrToStructure(is1.video_codectxt, typeof(AVCodecContext));

            // Describes the incoming frames to the buffer source, e.g.
            // "video_size=1920x1080:pix_fmt=0:time_base=1/90000:pixel_aspect=1/1". The denominator
            // is forced to at least 1, so an unset 0/0 aspect becomes 0/1.
            asrc_args = string.Format("video_size={0}x{1}:pix_fmt={2}:time_base={3}/{4}:pixel_aspect={5}/{6}",
                frame.width, frame.height, frame.format,
                is1.video_st.time_base.num, is1.video_st.time_base.den,
                codecCtx.sample_aspect_ratio.num, CommonClass.FFMAX(codecCtx.sample_aspect_ratio.den, 1));

            // The frame rate is added only when it is known.
            if (fr.num != 0 && fr.den != 0)
                asrc_args += string.Format(":frame_rate={0}/{1}", fr.num, fr.den);

            if ((ret = AVFilterDll.avfilter_graph_create_filter(ref filt_src, AVFilterDll.avfilter_get_by_name("buffer"), "ffplay_buffer", asrc_args, IntPtr.Zero, pgraph)) < 0)
                goto fail;

            ret = AVFilterDll.avfilter_graph_create_filter(ref filt_out, AVFilterDll.avfilter_get_by_name("buffersink"),
                                        "ffplay_buffersink", null, IntPtr.Zero, pgraph);
            if (ret < 0)
                goto fail;

            // 动态生成
            IntPtr pPix_fmts = Marshal.AllocHGlobal(pix_fmts.Length * sizeof(int));
            // Copies pix_fmts into an unmanaged int array so the sink only accepts those formats.
            // The buffer is freed on both the failure and the success path.
            for (int i = 0; i < pix_fmts.Length; i++)
            {
                Marshal.WriteInt32(pPix_fmts, i * sizeof(int), (int)pix_fmts[i]);
            }
            if ((ret = AVUtil.av_opt_set_int_list(filt_out, "pix_fmts", pPix_fmts, 4, -1, 1)) < 0)
            {
                Marshal.FreeHGlobal(pPix_fmts);
                goto fail;
            }
            Marshal.FreeHGlobal(pPix_fmts);

            // last_filter starts at the sink. Each INSERT_FILT puts a new filter in front of it,
            // so later insertions sit nearer the source; for 180 degrees the order is vflip,
            // hflip, sink.
            last_filter = filt_out;

            // Uses the stream's rotate metadata: "0" or no entry adds nothing; 90 and 270
            // transpose clockwise or counter-clockwise; 180 flips both ways; any other value
            // rotates by an expression such as "45*PI/180".
            if (autorotate != 0)
            {
                IntPtr pentry = AVUtil.av_dict_get(is1.video_st.metadata, "rotate", IntPtr.Zero, 0);
                if (pentry != IntPtr.Zero)
                {
                    AVDictionaryEntry rtage = (AVDictionaryEntry)Marshal.PtrToStructure(pentry, typeof(AVDictionaryEntry));
                    if (rtage.value != null && string.Compare(rtage.value, "0") != 0)
                    {
                        if (string.Compare(rtage.value, "90") == 0)
                        {
                            if (INSERT_FILT("transpose", "clock", pgraph, ref last_filter) < 0)
                                goto fail;
                        }
                        else if (string.Compare(rtage.value, "180") == 0)
                        {
                            if (INSERT_FILT("hflip", null, pgraph, ref last_filter) < 0)
                                goto fail;
                            if (INSERT_FILT("vflip", null, pgraph, ref last_filter) < 0)
                                goto fail;
                        }
                        else if (string.Compare(rtage.value, "270") == 0)
                        {
                            if (INSERT_FILT("transpose", "cclock", pgraph, ref last_filter) < 0)
                                goto fail;
                        }
                        else
                        {
                            string theta = string.Format("{0}*PI/180", rtage.value);
                            if (INSERT_FILT("rotate", theta, pgraph, ref last_filter) < 0)
                                goto fail;
                        }
                    }
                }
            }

            //字幕操作
            if (sub_info != null)
            {
                // Subtitles are burned in only when the temporary subtitle file exists and a
                // subtitle type is set.
                if (File.Exists(sub_info.sub_temp_path) && !string.IsNullOrEmpty(sub_info.subtitles_type))
                {
                    //计算播放分辨率
                    if (sub_info.sub_embedded_text)
                    {
                        // Embedded text subtitles get fresh parameters. The font size is the
                        // output width / 40 (e.g. 1920 / 40 = 48), raised to AUDIO_DIFF_AVG_NB if
                        // smaller, and PlayRes is set to the output resolution.
                        sub_info.subtitle_params = new FontParam()
                        {
                            pFontSize = ""
                        };
                        int def_len = playtask.out_reso_w / 40;

                        if (def_len < AUDIO_DIFF_AVG_NB)
                            def_len = AUDIO_DIFF_AVG_NB;

                        sub_info.subtitle_params.pFontSize = def_len + "";
                        if (playtask != null)
                        {
                            sub_info.subtitle_params.pPlayResX = playtask.out_reso_w.ToString();
                            sub_info.subtitle_params.pPlayResY = playtask.out_reso_h.ToString();
                        }
                    }
                    // Any subtitle source missing PlayRes is given the output resolution.
                    if (string.IsNullOrEmpty(sub_info.subtitle_params.pPlayResX)
                        || string.IsNullOrEmpty(sub_info.subtitle_params.pPlayResY))
                    {
                        if (playtask != null)
                        {
                            sub_info.subtitle_params.pPlayResX = playtask.out_reso_w.ToString();
                            sub_info.subtitle_params.pPlayResY = playtask.out_reso_h.ToString();
                        }
                    }

                    double fFontSize;
                    // Only with border style "1" and a numeric font size. Without a shadow value,
                    // the outline grows per 25 points: 48 / 25 = 1 gives outline "2". With a
                    // shadow value, bands of 20 set both values: 48 / 20 = 2 gives outline "1" and
                    // shadow "2".
                    if (string.Compare(sub_info.subtitle_params.pBorderStyle, "1") == 0
                        && double.TryParse(sub_info.subtitle_params.pFontSize, out fFontSize))
                    {
                        if (string.IsNullOrEmpty(sub_info.subtitle_params.pShadow))
                        {
                            ///如果font size小于25，那么阴影设置1,大于25小于50设置为2，大于50小于75设置为3，大于75设置为4
                            ///如果是描边形式则加粗
                            int outLine = (int)fFontSize / 25;
                            switch (outLine)
                            {
                                case 0:
                                    {
                                        sub_info.subtitle_params.pOutLine = "1";
                                    }
                                    break;
                                case 1:
                                    {
                                        sub_info.subtitle_params.pOutLine = "2";
                                    }
                                    break;
                                case 2:
                                    {
                                        sub_info.subtitle_params.pOutLine = "3";
                                    }
                                    break;
                                default:
                                    {
                                        sub_info.subtitle_params.pOutLine = "4";
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            switch ((int)fFontSize / 20)
                            {
                                case 0:
                                    {
                                        sub_info.subtitle_params.pOutLine = "1";
                                        sub_info.subtitle_params.pShadow = "1";
                                    }
                                    break;
                                case 1:
                                    {
                                        sub_info.subtitle_params.pOutLine = "1";
                                        sub_info.subtitle_params.pShadow = "2";
                                    }
                                    break;
                                case 2:
                                    {
                                        sub_info.subtitle_params.pOutLine = "1";
                                        sub_info.subtitle_params.pShadow = "2";
                                    }
                                    break;
                                case 3:
                                    {
                                        sub_info.subtitle_params.pOutLine = "2";
                                        sub_info.subtitle_params.pShadow = "3";
                                    }
                                    break;
                                default:
                                    {
                                        sub_info.subtitle_params.pOutLine = "2";
                                        sub_info.subtitle_params.pShadow = "4";
                                    }
                                    break;
                            }
                        }
                    }
                    // The path is escaped for filter-argument syntax by doubling backslashes and
                    // escaping colons, e.g. C:\s\a.ass becomes C\:\\s\\a.ass. A failure is logged
                    // and reported through au but does not stop the build, because ret is then
                    // overwritten by configure_filtergraph.
                    ret = AVUtil.init_ass_new2(pgraph, sub_info.subtitles_type, sub_info.sub_temp_path.Replace("\\", "\\\\").Replace(":", "\\:"), ref sub_info.subtitle_params, ref last_filter, 0, 0, 1);
                    if (ret < 0)
                    {
                        Utility.Log.E("init_ass_new2 error");
                        if (au != null)
                            au.Invoke(new ErrorData() { error = "subtitle error!" }, null);
                    }
                }
            }

            //配置配置图纸
            if ((ret = configure_filtergraph(pgraph, vfilters, filt_src, last_filter)) < 0)
                goto fail;

            // Stored only after the whole graph has been configured; every failure jumps past
            // this.
            is1.in_video_filter = filt_src;
            is1.out_video_filter = filt_out;

        fail:
            return ret;
        }

        /// <summary>
        /// With a filter string, parses it between the source (label "in") and sink_ctx (label
        /// "out"); without one, links the source straight to sink_ctx. It then moves the newly
        /// added filters to the front of the graph's filter array and configures the graph. Both
        /// in/out lists are freed on every path.
        /// </summary>
        private int configure_filtergraph(IntPtr pgraph, string filtergraph, IntPtr source_ctx, IntPtr sink_ctx)
        {
            int ret = 0;
            int i;
            AVFilterGraph graph = (AVFilterGraph)Marshal.PtrToStructure(pgraph, typeof(AVFilterGraph));

            // The filter count before parsing, used later to tell which filters the parser added.
            uint nb_filters = graph.nb_filters;

            IntPtr outputs = IntPtr.Zero;
            IntPtr inputs = IntPtr.Zero;

            if (!string.IsNullOrEmpty(filtergraph))
            {
                outputs = AVFilterDll.avfilter_inout_alloc();
                inputs = AVFilterDll.avfilter_inout_alloc();

                // Returns -12 if either in/out list cannot be allocated.
                if (outputs == IntPtr.Zero || inputs == IntPtr.Zero)
                {
                    ret = -12;
                    goto fail;
                }

                // The outputs list describes the source's open output pad, labelled "in" to match
                // the filter string. Edits are made on a managed copy and written back with
                // StructureToPtr.
                AVFilterInOut ffin = (AVFilterInOut)Marshal.PtrToStructure(outputs, typeof(AVFilterInOut));
                ffin.name = AVUtil.av_strdup("in");
                ffin.filter_ctx = source_ctx;
                ffin.pad_idx = 0;
                ffin.next = IntPtr.Zero;

                Marshal.StructureToPtr(ffin, outputs, true);

                AVFilterInOut ffinOut = (AVFilterInOut)Marshal.PtrToStructure(inputs, typeof(AVFilterInOut));
                ffinOut.name = AVUtil.av_strdup("out");
                ffinOut.filter_ctx = sink_ctx;
                ffinOut.pad_idx = 0;
                ffinOut.next = IntPtr.Zero;

                Marshal.StructureToPtr(ffinOut, inputs, true);
                Byte[] graphBytes = Encoding.UTF8.GetBytes(filtergraph);
                // The filter text is passed as UTF-8 bytes. The parser may change inputs and
                // outputs, which are then freed at the fail label.
                if ((ret = AVFilterDll.avfilter_graph_parse_ptr(pgraph, graphBytes, ref inputs, ref outputs, IntPtr.Zero)) < 0)
                    goto fail;
            }
            else
            {
                if ((ret = AVFilterDll.avfilter_link(source_ctx, 0, sink_ctx, 0)) < 0)
                    goto fail;
            }

            // Reorder the filters to ensure that inputs of the custom filters are merged first 
            graph = (AVFilterGraph)Marshal.PtrToStructure(pgraph, typeof(AVFilterGraph));
            if (graph.nb_filters > 0)
            {
                IntPtr[] filtersIntptr = new IntPtr[graph.nb_filters];
                Marshal.Copy(graph.filters, filtersIntptr, 0, (int)graph.nb_filters);

                // Swaps the added filters to the front. With 3 old and 5 total filters,
                // [a,b,c,d,e] becomes [d,b,c,a,e] and then [d,e,c,a,b].
                for (i = 0; i < graph.nb_filters - nb_filters; i++)
                    AVUtil.FFSWAP(ref filtersIntptr[i], ref filtersIntptr[i + nb_filters]);

                // Writes the reordered pointers back into the native filters array, then writes
                // the struct back.
                for (i = 0; i < graph.nb_filters; i++)
                    Marshal.WriteIntPtr(graph.filters, i * IntPtr.Size, filtersIntptr[i]);

                Marshal.StructureToPtr(graph, pgraph, true);
            }

            // Configures links and formats for the whole graph; its result is returned to
            // configure_video_filters.
            ret = AVFilterDll.avfilter_graph_config(pgraph, IntPtr.Zero);
        fail:
            AVFilterDll.avfilter_inout_free(ref outputs);
            AVFilterDll.avfilter_inout_free(ref inputs);
            return ret;
        }

        /// <summary>
        /// Creates the filter "ffplay_" + name with the given argument and links its output pad 0
        /// into last_filter's input pad 0. It then makes the new filter the last_filter; on error
        /// last_filter is left unchanged.
        /// </summary>
        private int INSERT_FILT(string name, string arg, IntPtr graph, ref IntPtr last_filter)
        {
            IntPtr filt_ctx = IntPtr.Zero;
            int ret = AVFilterDll.avfilter_graph_create_filter(ref filt_ctx, AVFilterDll.avfilter_get_by_name(name), "ffplay_" + name, arg, IntPtr.Zero, graph);
            if (ret < 0)
                return ret;

            ret = AVFilterDll.avfilter_link(filt_ctx, 0, last_filter, 0);
            if (ret < 0)
                return ret;

            last_filter = filt_ctx;
            return 0;
        }
    }
}
