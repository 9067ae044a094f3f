/*
 * Holds the settings for turning one video file into a GIF and copies them into a ConvertTask.
 * They are set through the constructor or the properties. SetGifParams first checks that the
 * source file exists, the video stream index is not negative and the duration is positive. If any
 * check fails it logs the problem and returns -1; otherwise it fills the task and returns 0. Size,
 * frame rate and clip list go into the task only when they hold usable values.
 */
using System.Collections.Generic;
using Zenvitor.Infrastructure.Utility;
using System.IO;

namespace Zenvitor.Media.FFMpeg
{
    public class InfoVideoToGIF
    {
        private int _gif_width;
        private int _gif_height;
        private double _gif_framerate;
        private long _duration;
        private List<ClipTime> _clip_time_list;
        private int _video_stream = -1;
        private string _video_path;
        private string _gif_path;

        /// <summary>
        /// A width, height or frame rate of 0 and a null clip list mean "not set", so SetGifParams
        /// leaves the matching task fields as they were.
        /// </summary>
        public InfoVideoToGIF(string video_path, string gif_path, int video_stream,
            long duration, int gif_width = 0,
            int gif_height = 0, double gif_framerate = 0,
            List<ClipTime> clip_time_list = null)
        {
            _video_path = video_path;
            _gif_path = gif_path;
            _video_stream = video_stream;
            _duration = duration;

            _gif_width = gif_width;
            _gif_height = gif_height;
            _gif_framerate = gif_framerate;
            _clip_time_list = clip_time_list;
        }

        /// <summary>
        /// All checks run before any assignment, so a -1 result leaves the task untouched.
        /// </summary>
        internal int SetGifParams(ConvertTask task)
        {
            if (!File.Exists(_video_path))
            {
                Log.E(string.Format("{0} doesn't exit!", _video_path));
                return -1; 
            }
            if (_video_stream < 0)
            {
                Log.E(string.Format("video_stream error:{0}", _video_stream));
                return -1;
            }
            if (_duration <= 0)
            {
                Log.E(string.Format("video duration{0}", _duration)); return -1; 
            }
            task.in_file = _video_path;
            task.out_file = _gif_path;
            // Both sides must be positive: for example, 320 by 0 leaves the task's resolution
            // unchanged.
            if (_gif_width > 0 && _gif_height > 0)
            {
                task.out_reso_w = _gif_width;
                task.out_reso_h = _gif_height;
            }
            // The frame rate is compared with 1 through CompareDouble, and it is copied only when
            // the result is not negative.
            if (CommonClass.CompareDouble(_gif_framerate, 1) >= 0)
            {
                task.out_framerate = _gif_framerate;
            }
            if (_clip_time_list != null && _clip_time_list.Count > 0)
            {
                // A new list is built, so later changes to this object's list do not change the
                // task's list; the ClipTime items themselves are shared.
                task.clip_time_list = new List<ClipTime>();
                task.clip_time_list.AddRange(_clip_time_list);
            }
            task.duration = _duration;
            // Audio and subtitles are set to -1, the same negative value rejected above for the
            // video stream, so only the chosen video stream is used.
            task.audio_stream = -1;
            task.subtitle_stream = -1;
            task.video_stream = _video_stream;
            task.out_vcname = "gif";
            return 0; 
        }

        /// <summary>
        /// The setters take any value; the values are only checked when SetGifParams runs.
        /// </summary>
        public int Gif_width
        {
            get
            {
                return _gif_width;
            }

            set
            {
                _gif_width = value;
            }
        }

        public int Gif_height
        {
            get
            {
                return _gif_height;
            }

            set
            {
                _gif_height = value;
            }
        }

        public double Gif_framerate
        {
            get
            {
                return _gif_framerate;
            }

            set
            {
                _gif_framerate = value;
            }
        }

        public long Duration
        {
            get
            {
                return _duration;
            }

            set
            {
                _duration = value;
            }
        }

        public List<ClipTime> clip_time_list
        {
            get
            {
                return _clip_time_list;
            }

            set
            {
                _clip_time_list = value;
            }
        }

        public int Video_stream
        {
            get
            {
                return _video_stream;
            }

            set
            {
                _video_stream = value;
            }
        }

        public string Video_path
        {
            get
            {
                return _video_path;
            }

            set
            {
                _video_path = value;
            }
        }

        public string Gif_path
        {
            get
            {
                return _gif_path;
            }

            set
            {
                _gif_path = value;
            }
        } 
    }
}
