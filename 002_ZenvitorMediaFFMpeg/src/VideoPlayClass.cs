/*
 * Plays a media file into a WinForms PictureBox through FFmpeg and SDL, with one playback at a
 * time per process. Open either probes a file path or takes a ready ConvertTask, then hands the
 * work to a background task that runs VideoPlay. VideoPlay claims the shared CommonClass.bplay
 * flag and calls init_source. init_source registers the native callbacks, builds and parses the
 * option table from the task's argument list, and copies resolution and crop settings. stream_open
 * then builds the VideoState queues, clocks and read thread before event_loop blocks. reset_values
 * puts every per-playback field back to its default, and g_is holds the VideoState that the
 * interrupt callback reads.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Media.FFMpeg
{
    unsafe public partial class VideoPlayClass:BaseClass
    {
        // constant definitioin:
        const int CONFIG_AVFILTER = 1;
        /// <summary>
        /// 10*1024*1024 is 10,485,760; when the task's bitrate or input video bitrate is above it,
        /// init_source raises MAX_QUEUE_SIZE from 30 MB to 50 MB.
        /// </summary>
        const int MAX_BIT_RATE = 10*1024*1024;//10m
        const int MIN_FRAMES = 5;
        const int SDL_AUDIO_MIN_BUFFER_SIZE = 512;
        const int SDL_AUDIO_MAX_CALLBACKS_PER_SEC = 30;
        const double AV_SYNC_THRESHOLD_MIN = 0.04;
        const double AV_SYNC_THRESHOLD_MAX = 0.1;
        const double AV_SYNC_FRAMEDUP_THRESHOLD = 0.1;
        const double AV_NOSYNC_THRESHOLD = 10.0;
        const int SAMPLE_CORRECTION_PERCENT_MAX = 10;
        /// <summary>
        /// The external clock speed range runs from 0.900 to 1.010 in steps of 0.001, so 110 steps
        /// separate its two ends.
        /// </summary>
        const double EXTERNAL_CLOCK_SPEED_MIN = 0.900;
        const double EXTERNAL_CLOCK_SPEED_MAX = 1.010;
        const double EXTERNAL_CLOCK_SPEED_STEP = 0.001;
        const int AUDIO_DIFF_AVG_NB = 20;
        const double REFRESH_RATE = 0.01;
        /// <summary>
        /// 8 * 65536 gives 524,288 entries.
        /// </summary>
        const int SAMPLE_ARRAY_SIZE = (8 * 65536);
        const int CURSOR_HIDE_DELAY = 1000000;
        /// <summary>
        /// Depths of the decoded picture queue (3) and the subpicture queue (6).
        /// </summary>
        const int VIDEO_PICTURE_QUEUE_SIZE = 3;
        const int SUBPICTURE_QUEUE_SIZE = 6;
        /// <summary>
        /// Custom event codes are offsets from SDL_USEREVENT so they cannot collide with SDL's
        /// built-in event types; no constant here uses offset 1.
        /// </summary>
        const SDL.SDL_EventType FF_ALLOC_EVENT = SDL.SDL_EventType.SDL_USEREVENT;
        const SDL.SDL_EventType FF_QUIT_EVENT = (SDL.SDL_EventType)(SDL.SDL_EventType.SDL_USEREVENT + 2);
        const SDL.SDL_EventType FF_SEEK_BAR_EVENT = (SDL.SDL_EventType)(SDL.SDL_EventType.SDL_USEREVENT + 3);
        const SDL.SDL_EventType FFPLAY_SET_PARAMETERS = (SDL.SDL_EventType)(SDL.SDL_EventType.SDL_USEREVENT + 4);

        const int BPP = 1;


        /// <summary>
        /// Byte limit for buffered packets. reset_values sets it to 30 MB (31,457,280), and
        /// init_source may raise it to 50 MB (52,428,800) for high-bitrate input.
        /// </summary>
        private int MAX_QUEUE_SIZE;

        long sws_flags;

        double seek_bar_pos;//Seek position in seconds
        /// <summary>
        /// reset_values starts the volume at 128.
        /// </summary>
        int volume_bar_pos;
        int exit_remark;

        IntPtr file_iformat;
        string input_filename;

        string window_title;
        int fs_screen_width = 0;
        int fs_screen_height = 0;
        int default_width = 640;
        int default_height = 480;
        int screen_width = 0;
        int screen_height = 0;

        internal int video_disable = 0;
        internal int audio_disable = 0;
        internal int subtitle_disable = 0;
        /// <summary>
        /// Indexed by stream type. The ast, vst and sst options point at indices 1 (audio), 0
        /// (video) and 3 (subtitle).
        /// </summary>
        int[] wanted_stream = new int[] { -1, -1, 0, -1, 0 };
        int seek_by_bytes = -1;
        internal int display_disable = 0;
        int show_status = 1;
        /// <summary>
        /// Defaults to the audio clock. init_source switches to the video clock when the task has
        /// no audio stream, and stream_open copies the value into the VideoState.
        /// </summary>
        internal AV_SYNC av_sync_type = AV_SYNC.AV_SYNC_AUDIO_MASTER;
        /// <summary>
        /// long.MinValue equals FFmpeg's AV_NOPTS_VALUE, the usual "no value" marker for
        /// timestamps.
        /// </summary>
        internal long start_time = long.MinValue;
        //短路径的时间，相对路径的时间
        long duration = long.MinValue;//是微妙
        int workaround_bugs = 1;
        int fast = 0;
        int genpts = 0;
        int lowres = 0;
        int decoder_reorder_pts = -1;
        int autoexit = 0;
        internal int exit_on_keydown = 0;
        int exit_on_mousedown = 0;
        internal int loop = 1;
        int framedrop = -1; 
        ShowMode show_mode = ShowMode.SHOW_MODE_NONE;
        internal int infinite_buffer = -1; 
        string audio_codec_name = null;
        string subtitle_codec_name = null;
        string video_codec_name = null;
        double rdftspeed = 0.02;
        long cursor_last_shown = 0;
        int cursor_hidden = 0;


        List<String> vfilters_list = null;
        int nb_vfilters = 0;
        internal string afilters = "";
        int autorotate;
        //是否全屏设置
        internal bool is_full_screen = false;
        internal long audio_callback_time = 0;

        /// <summary>
        /// Shared marker packet. init_source initialises it and gives it its own allocated data
        /// pointer before stream_open starts the read thread.
        /// </summary>
        AVPacket flush_pkt;

        int dummy = 0;

        //视频播放句柄
        VideoState g_is = null;

        System.Windows.Forms.PictureBox picBox;

        //event
        public event VideoProgressEventHandler VideoPlayProgressEvent;
        public event EventHandler PlayerCloseEvent;
        public event VideoConvertErrorEventHandler VideoConvertErrorEvent;
        public event VideoYUVDataEventHandler VideoYUVDataEvent;

        /// <summary>
        /// The native callbacks are kept in fields so the delegates stay reachable, and are not
        /// collected, while SDL and FFmpeg hold their function pointers.
        /// </summary>
        SDL.SDL_AudioCallback audiocallback;
        AVCodecDll.CBCallback lockcallback;
        SDL.SDL_ThreadFunction2 read_thread_func;

        IntPtr sdlscreen = IntPtr.Zero;
        IntPtr sdlRender = IntPtr.Zero;


        /// <summary>
        /// playtask is the cloned task the current playback works on; temptask keeps the previous
        /// playtask when a new one replaces it.
        /// </summary>
        ConvertTask playtask = null;
        ConvertTask temptask = null;
        string error = null;

        object lockobj = new object();

        int do_deinterlace = 0;

        private bool _sdl_init_done = false;
        public bool sdl_init_done { get { return _sdl_init_done; } private set { _sdl_init_done = value; } }

        /// <summary>
        /// reset_values replaces this with a new object, so each playback gets a fresh lock.
        /// </summary>
        object sub_lock; 

        //是否发生错误
        bool berror = false;
        //播放命令是否成功
        bool bplaysuccess = false;

       /// <summary>
       /// Open sets this to PlayFailed or Initializing; outside code can only read it, through
       /// PPlayState.
       /// </summary>
       private PlayState _playState = PlayState.UnInitialize;
       public PlayState PPlayState { get { return _playState; } private set { _playState = value; } }  

        int out_reso_h;
        int out_reso_w;
        int reso_h;
        int reso_w;
        Rectangle clip_rect;

        //设置视频播放完毕后是否暂停
        bool bpause_after_finish = false;
        bool bavs = false;
        bool bpause_afterinit = false;

        double last_time = 0;
        int timer = 0;

        /// <summary>
        /// volatile so that a write on one thread is seen by reads on another without cached
        /// values.
        /// </summary>
        volatile bool quit = false;
        bool bquit = false;
        bool finish = false;

        bool asetrate = true;
        bool play_image = false;

        int over_subtitle = 0;//0表示无字幕，1表示subtile绘制中，2表示完成
        double incr = 0;

        /// <summary>
        /// Both format lists end with a NONE entry, as FFmpeg format lists do. Each accepts a
        /// single format: packed signed 16-bit audio or planar YUV 4:2:0 video.
        /// </summary>
        AVSampleFormat[] sample_fmts = new AVSampleFormat[2] { AVSampleFormat.AV_SAMPLE_FMT_S16, AVSampleFormat.AV_SAMPLE_FMT_NONE };
        AVPixelFormat[] pix_fmts = new AVPixelFormat[2] { AVPixelFormat.AV_PIX_FMT_YUV420P, AVPixelFormat.AV_PIX_FMT_NONE };

        OptionDef[] options;

        /// <summary>
        /// init_source copies the task's duration into origin_duration when the task is a VOB.
        /// </summary>
        long origin_duration, origin_duration_seconds, origin_start_time;
        bool bvob = false;
        int eof = 0;
        long eof_starttime = 0;
        double currenttime = 0;
        double tmp_currenttime = 0;

        long temp_duration;

        double last_pts = 1;

        volatile IntPtr YUV_data = IntPtr.Zero;
        int data_len;
        AVPicture pic_yuv;
        AVPicture pic_rgb;

        IntPtr img_convert_rgb = IntPtr.Zero;
        int last_convert_width;
        int last_convert_height;//作为重新开辟内存的依据

        int yuv_size;
        int rgb_size;//yuv 420格式的大小

        volatile bool bget_yuvdata = false;//判断是否需要抓取yuv数据
        volatile bool bcapture_pic = false;//是否需要截取图片

        string capture_path;

        //<summary>
        //构造函数
        //</summary>
        public VideoPlayClass()
        {
            // This only logs when the DLLs or SDL are not ready. Construction still goes on, and
            // VideoPlay later refuses to play in that case.
            if(!CommonClass.InitDllDone||!CommonClass.bInitSDL)
            {
                Log.E(new object[] { "Dlls don't init" });
            }
            // Brings every field to its default, so a new instance starts in the UnInitialize
            // state.
            reset_values();
        }


        /// <summary>
        /// Restores the playback fields to the same defaults as their initializers and gives
        /// lockobj and sub_lock new objects, so the instance can be set up for another playback.
        /// </summary>
        void reset_values()
        {
            // 30 * 1024 * 1024 = 31,457,280 bytes; init_source may raise this for high-bitrate
            // input.
            MAX_QUEUE_SIZE = (30 * 1024 * 1024);
            seek_bar_pos = 0;
            volume_bar_pos = 128;
            exit_remark = 0;

            file_iformat = IntPtr.Zero;
            input_filename = null;
            
            fs_screen_width = 0;
            fs_screen_height = 0;
            default_width = 640;
            default_height = 480;
            screen_width = 0;
            screen_height = 0;

            video_disable = 0;
            audio_disable = 0;
            subtitle_disable = 0;
            wanted_stream = new int[] { -1, -1, 0, -1, 0 };
            seek_by_bytes = -1;
            display_disable = 0;
            show_status = 1;
            av_sync_type = AV_SYNC.AV_SYNC_AUDIO_MASTER;
            start_time = long.MinValue;
            //短路径的时间，相对路径的时间
            duration = long.MinValue;//是微妙
            workaround_bugs = 1;
            fast = 0;
            genpts = 0;
            lowres = 0;
            decoder_reorder_pts = -1;
            autoexit = 0;
            exit_on_keydown = 0;
            exit_on_mousedown = 0;
            loop = 1;
            framedrop = -1;
            show_mode = ShowMode.SHOW_MODE_NONE;
            infinite_buffer = -1;
            audio_codec_name = null;
            subtitle_codec_name = null;
            video_codec_name = null;
            rdftspeed = 0.02;
            cursor_last_shown = 0;
            cursor_hidden = 0;


            vfilters_list = null;
            nb_vfilters = 0;
            afilters = "";
            is_full_screen = false;
            audio_callback_time = 0;

         
            dummy = 0;

            //视频播放句柄
            g_is = null;

            picBox = null;


            audiocallback = null;
            lockcallback = null;
            sdlscreen = IntPtr.Zero;
            sdlRender = IntPtr.Zero;

            playtask = null;
            temptask = null;
            error = null;

            lockobj = new object();

            do_deinterlace = 0;

            _sdl_init_done = false;


            //是否发生错误
            berror = false;
            //播放命令是否成功
            bplaysuccess = false;

            _playState = PlayState.UnInitialize;

       out_reso_h = 0;
       out_reso_w = 0;
       reso_h = 0;
       reso_w = 0;

            //设置视频播放完毕后是否暂停
            bpause_after_finish = false;
      
            bavs = false;
            bpause_afterinit = false;

            last_time = 0;
            timer = 0;

            quit = false;
            bquit = false;
            finish = false;

            play_image = false;

            over_subtitle = 0;//0表示无字幕，1表示subtile绘制中，2表示完成
            incr = 0;

            sample_fmts = new AVSampleFormat[2] { AVSampleFormat.AV_SAMPLE_FMT_S16, AVSampleFormat.AV_SAMPLE_FMT_NONE };
            pix_fmts = new AVPixelFormat[2] { AVPixelFormat.AV_PIX_FMT_YUV420P, AVPixelFormat.AV_PIX_FMT_NONE };

            // Clearing options makes the next InitOptions call rebuild the table instead of
            // returning early.
            options = null;

            sub_lock = new object();
        }

        //播放接口
        public int Open(PictureBox pic, String video_path, bool bplay_after_init = true, bool bpause_after_finish = false)
        {
            // Wraps the path in a fresh ConvertTask so CheckInputMedia can probe the file before
            // any background work starts.
            ConvertTask task = new ConvertTask();
            task.in_file = video_path;
            int ret = CommonClass.CheckInputMedia(task,true);
            // A negative probe result fails at once: the state becomes PlayFailed, -1 is returned
            // and no task is started.
            if(ret<0)
            {
                _playState = PlayState.PlayFailed;
                return -1;
            }
            _playState = PlayState.Initializing;
            // Stored on the instance before the background task starts, so the task sees the
            // value.
            this.bpause_after_finish = bpause_after_finish;
            // Playback runs on a thread-pool task, and bplay_after_init is inverted into its
            // pause-after-init argument. Open returns 0 straight away, so this return only reports
            // whether the probe passed.
            Task.Factory.StartNew(() => VideoPlay(pic, task, !bplay_after_init));
            return 0;
        }

        /// <summary>
        /// Takes an already prepared task without probing it, so it always returns 0. The only
        /// check comes later in init_source, which tests that the input file exists.
        /// </summary>
        public int Open(PictureBox pic, ConvertTask task, bool bplay_after_init = true, bool bpause_after_finish = false)
        {
            _playState = PlayState.Initializing;
            this.bpause_after_finish = bpause_after_finish;
            Task.Factory.StartNew(() => VideoPlay(pic, task, !bplay_after_init));
            return 0;
        }

        #region 

        //<summary>
        //播放视频
        //</summary>
        //<param name="pic">播放句柄</param>
        //<param name="task">播放任务</param>
        public int VideoPlay(PictureBox pic, ConvertTask task)
        {
            // Refuses to play until CommonClass has loaded the DLLs and SDL.
            if (!CommonClass.InitDllDone || !CommonClass.bInitSDL)
            {
                Log.E(new object[] { "Dlls don't init" });
                return -1;
            }

            // CommonClass.bplay is process-wide, so once one instance has claimed it, every other
            // VideoPlay call returns -1.
            if (CommonClass.bplay)
                return -1;
            CommonClass.bplay = true;

            Console.WriteLine("play 开始");

            // Marks the play command as accepted and clears bpause_afterinit, so this public entry
            // starts playing rather than paused.
            bplaysuccess = true;
            bpause_afterinit = false;
            //播放视频
            return init_source(pic, task);

        }

        /// <summary>
        /// Same steps as the public overload, but used by Open on the background task; the caller's
        /// pause-after-init choice is passed through instead of being forced to false.
        /// </summary>
        int VideoPlay(PictureBox pic, ConvertTask task,bool bpause_afterinit)
        {
            if (!CommonClass.InitDllDone || !CommonClass.bInitSDL)
            {
                Log.E(new object[] { "Dlls don't init" });
                return -1;
            }

            if (CommonClass.bplay)
                return -1;
            CommonClass.bplay = true;

            bplaysuccess = true;
            this.bpause_afterinit = bpause_afterinit;
            //播放视频
            return init_source(pic, task);
        }

        //<summary>
        //初始化播放源
        //</summary>
        //<param name="pic">播放句柄</param>
        //<param name="task">播放任务</param>
        //<returns></returns>
        int init_source(PictureBox pic, ConvertTask task)
        {
            //生成字体
            if(task != null && ((task.sub_info != null && File.Exists(task.sub_info.subtitles_path))||
                !SubtitleInfo.ISImageSubtitle(task.subtitle_stream,task.subList)))
                CommonClass.InitFonts();

            // A missing PictureBox, a missing task or a nonexistent input file ends setup through
            // do_exit with -1, before any callback or option is set up.
            if (pic == null || task == null || !File.Exists(task.in_file))//初始化ffmpeg源
            {
                do_exit(null, -1);
                return -1;
            }

            audiocallback = new SDL.SDL_AudioCallback(sdl_audio_callback);
            //提高网络视频，大码率视频播放流畅度
            if (task.bitrate > MAX_BIT_RATE || task.in_vbitrate > MAX_BIT_RATE)
                MAX_QUEUE_SIZE = (50 * 1024 * 1024);//50M缓冲

            picBox = pic;




            exit_remark = 0;
            last_time = 0;
            // is1 is created before the try block so the catch can hand it to do_exit.
            VideoState is1 = new VideoState();
            //初始化视频选项
            InitOptions();
            try
            {
                CMDUtils.init_opts(this);

                // The previous playtask moves to temptask, and playback then works on the
                // DeepClone result rather than on the caller's task object.
                if(playtask == null)
                    playtask = new ConvertTask();
                temptask = playtask;
                playtask = task.DeepClone();

                //对vbo格式单独处理
                if (playtask.bvob)
                {
                    // For VOB input, sets bvob and keeps the task's duration in origin_duration.
                    bvob = true;
                    origin_duration = playtask.duration;
                }

                // GetPlayCmdargv builds the argument list that parse_options reads below. A null
                // result sets the subtitle error text and ends setup.
                List<string> cmdformat = playtask.GetPlayCmdargv();
                if(cmdformat == null)
                {
                    error ="subtitle error!" ;
                    Log.E(new object[] { "error GetPlayCmdargv" });
                    do_exit(null, -1);
                    return -1;
                }

                //没有音频流时，将av_sync_type 强制为AV_SYNC_VIDEO_MASTER
                if (playtask.audio_stream < 0)
                    av_sync_type = AV_SYNC.AV_SYNC_VIDEO_MASTER;

                // Resolution and crop values are copied out of the cloned task before option
                // parsing runs.
                playtask.change = false;
                out_reso_h = playtask.out_reso_h;
                out_reso_w = playtask.out_reso_w;
                reso_w = playtask.in_reso_w;
                reso_h = playtask.in_reso_h;
                clip_rect = playtask.crop_rect;

                // parse_options walks the argument list against the table built by InitOptions,
                // with opt_input_file as the callback it is given. A result of -1 ends setup.
                if (CMDUtils.parse_options(null, cmdformat.Count, cmdformat, options, new ParseArgCallback(opt_input_file), this) == -1)
                {
                    do_exit(null, -1);
                    return -1;
                }

                // The extension check ignores case, so "clip.AVS" sets bavs as well.
                if (string.Compare(Path.GetExtension(playtask.in_file), ".avs", true) == 0)
                    bavs = true;

                // With external audio info and no chosen audio stream, input_filename keeps the
                // value it already had; otherwise the task's own file is opened.
                if (playtask.external_audioinfo == null || playtask.audio_stream != -1)
                    input_filename = playtask.in_file;

                // Turning off display also turns off video.
                if (display_disable != 0)
                {
                    video_disable = 1;
                }

                // Forced on, whatever the parsed options said.
                autoexit = 1;


                // Registers CommonClass.LockMgr as FFmpeg's lock manager. The delegate is stored
                // in lockcallback so it outlives this call; a negative result ends setup.
                lockcallback = new AVCodecDll.CBCallback(CommonClass.LockMgr);
                if (AVCodecDll.av_lockmgr_register(lockcallback) < 0)
                {
                    do_exit(is1, -1);
                    return -1;
                }
                // flush_pkt is initialised and given its own non-null data buffer, sized by
                // Marshal.SizeOf of the packet struct, before the read thread can exist.
                AVCodecDll.av_init_packet(ref flush_pkt);
                flush_pkt.data = AVUtil.av_malloc((uint)Marshal.SizeOf(flush_pkt));


                // g_is is set before stream_open starts the read thread, so decode_interrupt_cb
                // has a VideoState to read from the start.
                g_is = is1;

                int ret = stream_open(input_filename, file_iformat, is1);
                if (ret < 0 || is1 == null)
                {
                    error ="open video error!";
                    Log.E(new object[] { "init VideoState failed" });
                    do_exit(is1, ret);
                    return -1;
                }

                // Set only after stream_open has started the read thread successfully.
                sdl_init_done = true;

                event_loop(is1);//会进入循环，在视频结束时退出
                
            }
            catch (Exception e)
            {
               // Any exception during setup or playback goes through do_exit with -1 and is
               // logged; the method still returns 0 afterwards.
               do_exit(is1,-1);
                Log.E(new object[] { e });
            }
         
            return 0;
        }

        /// <summary>
        /// Returns g_is.abort_request. A nonzero value from an FFmpeg interrupt callback asks a
        /// blocking I/O call to give up. It needs g_is to be set first, which init_source does
        /// before stream_open.
        /// </summary>
        int decode_interrupt_cb(IntPtr ctx)
        {
            return  g_is.abort_request;
        }
         
        /// <summary>
        /// Prepares is1 for reading. It creates the SDL mutexes and condition variables for the
        /// picture and subpicture queues, initialises the three packet queues, ties the video and
        /// audio clocks to their queues' serials and gives the external clock its own SerialClass,
        /// then starts read_thread. Returns 0 on success, or -1 for a null state or a thread that
        /// could not be created.
        /// </summary>
        int stream_open(string filename, IntPtr iformat, VideoState is1)
        {
            if (is1 == null)
            {
                do_exit(is1, -1);
                Log.E(new object[] { "stream_open is1=null error" });
                return -1;
            }

            is1.filename = filename;
            is1.iformat = iformat;
            is1.ytop = 0;
            is1.xleft = 0;
            is1.pictq_mutex = SDL.SDL_CreateMutex();
            is1.pictq_cond = SDL.SDL_CreateCond();

            is1.subpq_mutex = SDL.SDL_CreateMutex();
            is1.subpq_cond = SDL.SDL_CreateCond();

            packet_queue_init(out is1.videoq);
            packet_queue_init(out is1.audioq);
            packet_queue_init(out is1.subtitleq);

            is1.continue_read_thread = SDL.SDL_CreateCond();

            // Each clock takes the serial of its queue, so the clocks must be set up after
            // packet_queue_init.
            init_clock(ref is1.vidclk, is1.videoq.serial);
            init_clock(ref is1.audclk, is1.audioq.serial);
            init_clock(ref is1.extclk, (is1.extclk.serial = new SerialClass()));
            is1.audio_clock_serial = -1;
            is1.audio_last_serial = -1;
            is1.av_sync_type = av_sync_type;
            // The thread delegate is stored in read_thread_func so it stays alive for as long as
            // the thread runs.
            read_thread_func = new SDL.SDL_ThreadFunction2(read_thread);
            is1.read_tid = SDL.SDL_CreateThread(read_thread_func, "read_thread", null); 
            // On thread failure this returns -1 without calling do_exit itself; init_source calls
            // do_exit when it sees the negative result.
            if (is1.read_tid == IntPtr.Zero)
            {
                Log.E(new object[] { "error on create read_thread" });
                return -1;
            }

            return 0;
        }

        //<summary>
        //初始化播放选项
        //</summary>
        internal void InitOptions()
        {
            // The table is built once per reset: a non-null table is reused, and reset_values
            // clears it.
            if (options != null)
                return;

            // Each entry pairs an option name and flags with one of three things: a handler method
            // (func_arg), a field named by a string (off) or a value (dst_ptr).
            OptionDef[] defs = new OptionDef[42];

            defs[0] = new OptionDef { name = "x", flags = 1, help = "force displayed width", argname = "width",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_width) } };
            defs[1] = new OptionDef { name = "y", flags = 1, help = "force displayed height", argname = "height",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_height) } };
            defs[2] = new OptionDef { name = "s", flags = 17, help = "set frame size (WxH or abbreviation)", argname = "size",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_frame_size) } };
            defs[3] = new OptionDef { name = "fs", flags = 2, help = "force full screen",
                u = new UStruct1 { dst_ptr = is_full_screen } };
            defs[4] = new OptionDef { name = "an", flags = 2, help = "disable audio",
                u = new UStruct1 { off = "audio_disable" } };
            defs[5] = new OptionDef { name = "vn", flags = 2, help = "disable video",
                u = new UStruct1 { off = "video_disable" } };
            defs[6] = new OptionDef { name = "sn", flags = 2, help = "disable subtitling",
                u = new UStruct1 { off = "subtitle_disable" } };
            // ast, vst and sst read wanted_stream indices 1, 0 and 3 respectively.
            defs[7] = new OptionDef { name = "ast", flags = 133, help = "select desired audio stream", argname = "stream_number",
                u = new UStruct1 { dst_ptr = wanted_stream[1] } };
            defs[8] = new OptionDef { name = "vst", flags = 133, help = "select desired video stream", argname = "stream_number",
                u = new UStruct1 { dst_ptr = wanted_stream[0] } };
            defs[9] = new OptionDef { name = "sst", flags = 133, help = "select desired subtitle stream", argname = "stream_number",
                u = new UStruct1 { dst_ptr = wanted_stream[3] } };
            defs[10] = new OptionDef { name = "ss", flags = 1, help = "seek to a given position in seconds", argname = "pos",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_seek) } };
            defs[11] = new OptionDef { name = "t", flags = 1, help = "play  \"duration\" seconds of audio/video", argname = "duration",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_duration) } };
            defs[12] = new OptionDef { name = "bytes", flags = 129, help = "seek by bytes 0=off 1=on -1=auto", argname = "val",
                u = new UStruct1 { dst_ptr = seek_by_bytes } };
            defs[13] = new OptionDef { name = "nodisp", flags = 2, help = "disable graphical display",
                u = new UStruct1 { dst_ptr = display_disable } };
            defs[14] = new OptionDef { name = "f", flags = 1, help = "set pixel format", argname = "fmt",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_format) } };
            defs[15] = new OptionDef { name = "pix_fmt", flags = 21, help = "set pixel format", argname = "format",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_frame_pix_fmt) } };
            defs[16] = new OptionDef { name = "stats", flags = 6, help = "show status", argname = "",
                u = new UStruct1 { dst_ptr = show_status } };
            defs[17] = new OptionDef { name = "bug", flags = 133, help = "workaround bugs", argname = "",
                u = new UStruct1 { dst_ptr = workaround_bugs } };
            defs[18] = new OptionDef { name = "fast", flags = 6, help = "non spec compliant optimizations", argname = "",
                u = new UStruct1 { dst_ptr = fast } };
            defs[19] = new OptionDef { name = "genpts", flags = 6, help = "generate pts", argname = "",
                u = new UStruct1 { dst_ptr = genpts } };
            defs[20] = new OptionDef { name = "drp", flags = 133, help = "let decoder reorder pts 0=off 1=on -1=auto", argname = "",
                u = new UStruct1 { dst_ptr = decoder_reorder_pts } };
            defs[21] = new OptionDef { name = "lowres", flags = 133, help = "", argname = "",
                u = new UStruct1 { dst_ptr = lowres } };
            defs[22] = new OptionDef { name = "sync", flags = 5, help = "set audio-video sync. type (type=audio/video/ext)", argname = "type",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_sync) } };
            defs[23] = new OptionDef { name = "autoexit", flags = 6, help = "exit at the end", argname = "",
                u = new UStruct1 { dst_ptr = autoexit } };
            defs[24] = new OptionDef { name = "exitonkeydown", flags = 6, help = "exit on key down", argname = "",
                u = new UStruct1 { dst_ptr = exit_on_keydown } };
            defs[25] = new OptionDef { name = "exitonmousedown", flags = 6, help = "exit on mouse down", argname = "",
                u = new UStruct1 { dst_ptr = exit_on_mousedown } };
            defs[26] = new OptionDef { name = "loop", flags = 133, help = "set number of times the playback shall be looped", argname = "loop count",
                u = new UStruct1 { off = "loop" } };
            defs[27] = new OptionDef { name = "framedrop", flags = 6, help = "drop frames when cpu is too slow", argname = "",
                u = new UStruct1 { dst_ptr = framedrop } };
            defs[28] = new OptionDef { name = "infbuf", flags = 6, help = "don't limit the input buffer size (useful with realtime streams)", argname = "",
                u = new UStruct1 { off = "infinite_buffer" } };
            defs[29] = new OptionDef { name = "window_title", flags = 9, help = "set window title", argname = "window title",
                u = new UStruct1 { dst_ptr = window_title } };
            defs[30] = new OptionDef { name = "vf", flags = 5, help = "set video filters", argname = "filter_graph",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_add_vfilter) } };
            defs[31] = new OptionDef { name = "af", flags = 9, help = "set audio filters", argname = "filter_graph",
                u = new UStruct1 { dst_ptr = afilters } };
            defs[32] = new OptionDef { name = "rdftspeed", flags = 165, help = "rdft speed", argname = "msecs",
                u = new UStruct1 { dst_ptr = rdftspeed } };
            defs[33] = new OptionDef { name = "showmode", flags = 1, help = "select show mode (0 = video, 1 = waves, 2 = RDFT)", argname = "mode",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_show_mode) } };
            defs[34] = new OptionDef { name = "default", flags = 53, help = "generic catch all option", argname = "",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_default) } };
            defs[35] = new OptionDef { name = "i", flags = 2, help = "read specified file", argname = "input_file",
                u = new UStruct1 { dst_ptr = dummy } };
            defs[36] = new OptionDef { name = "codec", flags = 1, help = "force decoder", argname = "decoder_name",
                u = new UStruct1 { func_arg = new UStruct1.FuncArgCallback(opt_codec) } };
            defs[37] = new OptionDef { name = "acodec", flags = 13, help = "force audio decoder", argname = "decoder_name",
                u = new UStruct1 { dst_ptr = audio_codec_name } };
            defs[38] = new OptionDef { name = "scodec", flags = 13, help = "force subtitle decoder", argname = "decoder_name",
                u = new UStruct1 { dst_ptr = subtitle_codec_name } };
            defs[39] = new OptionDef { name = "vcodec", flags = 13, help = "force video decoder", argname = "decoder_name",
                u = new UStruct1 { dst_ptr = video_codec_name } };
            defs[40] = new OptionDef { name = "autorotate", flags = 2, help = "automatically rotate video", argname = "",
                u = new UStruct1 { dst_ptr = autorotate } };

            // The table is assigned to options only after the entries above are filled.
            options = defs;
        }

        #endregion
    }
}
