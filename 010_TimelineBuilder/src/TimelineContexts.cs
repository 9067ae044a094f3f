using System.Runtime.InteropServices;

namespace TimelineBuilder
{
    // The records the timeline is handed to MediaLib.dll in (SetVideoTrack, SetAudioTrack, ...) and the
    // one AnalyzeMedia answers with. The native side (stubs/MediaLib/medialib.c) declares the same
    // layouts; strings travel as char* (UTF-8 under Mono) and are copied there during the call.

    ///<Summary>Kind of a timeline item.</Summary>
    public enum WxMediaType
    {
        WX_Video = 0,
        WX_Image = 1,
        WX_Audio = 2,
    }

    ///<Summary>Transition from an item into the next one.</Summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TransitionContext
    {
        ///<Summary>Theme transition kind: "glsl", "avs" or "image"; null for none.</Summary>
        public string method;

        ///<Summary>Shader, script or image of the transition, relative to the program folder.</Summary>
        public string name;

        ///<Summary>Seconds.</Summary>
        public float duration;
    }

    ///<Summary>Motion of a photo while it is shown.</Summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MotionContext
    {
        ///<Summary>Motion shader, relative to the program folder.</Summary>
        public string name;

        ///<Summary>Seconds from the start of the item at which the motion ends.</Summary>
        public float end;
    }

    ///<Summary>An item of the video track: a photo or a clip.</Summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VideoContext
    {
        public string path;

        public WxMediaType type;

        ///<Summary>Seconds into the source where the item begins.</Summary>
        public float start;

        ///<Summary>Seconds into the source where the item ends.</Summary>
        public float end;

        ///<Summary>Volume of the clip's sound, 0..100.</Summary>
        public int volume;

        public TransitionContext transition;

        public MotionContext motion;
    }

    ///<Summary>An item of the music track.</Summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct AudioContext
    {
        public string path;

        public WxMediaType type;

        ///<Summary>Seconds of the file that are played, from its start.</Summary>
        public float end;

        ///<Summary>Seconds into the timeline where the item begins.</Summary>
        public float offset;

        ///<Summary>0..100.</Summary>
        public int volume;

        ///<Summary>Seconds.</Summary>
        public float fadein;

        ///<Summary>Seconds.</Summary>
        public float fadeout;
    }

    ///<Summary>An item of the filter track (the program sends this track empty).</Summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FilterContext
    {
    }

    ///<Summary>An item of the text track (the program sends this track empty).</Summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TextContext
    {
    }

    ///<Summary>An item of the multi-video track (the program sends this track empty).</Summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SubVideoContext
    {
    }

    ///<Summary>What AnalyzeMedia reports about a file.</Summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MediaInfomation
    {
        ///<Summary>Microseconds.</Summary>
        public long duration;
    }
}
