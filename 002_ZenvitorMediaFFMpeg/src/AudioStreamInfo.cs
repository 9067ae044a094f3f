/*
 * Extends StreamInfo for audio streams with profile and level integers that only code in this
 * assembly can read or write.
 */
using System;

namespace Zenvitor.Media.FFMpeg
{
    [Serializable]
    public class AudioStreamInfo : StreamInfo
    {
        private int _profile;
        private int _level;

        /// <summary>
        /// Both values stay zero until assigned.
        /// </summary>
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
    }
}
