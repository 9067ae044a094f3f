/*
 * Extends StreamInfo for video streams with assembly-internal profile and level, three frame-rate
 * figures and a variable-frame-rate flag.
 */
using System;

namespace Zenvitor.Media.FFMpeg
{
    [Serializable]
    public class VideoStreamInfo : StreamInfo
    {        
        private int _profile;
        private int _level;

        internal int Profile
        {
            get { return _profile; }
            set { _profile = value; }
        }

        internal int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// The three frame-rate fields are plain doubles with no checks and stay 0 until assigned.
        /// </summary>
        internal double in_framerate_tbn;

        internal double in_framerate_tbr;

        internal double in_framerate_tbc;

        internal bool VFR;
    }
    
}
