using System.Drawing;

namespace Zenvitor.Utils.MouseHook
{
    /// <summary>
    /// How the mouse pointer appears in a recording. Enable draws the pointer into the video; the
    /// hot spot and click animations are kept with the options.
    /// </summary>
    public class MouseOptions
    {
        public bool Enable { get; set; }

        public bool AnimateMouseButtons { get; set; }

        public bool AnimateMouseClicks { get; set; }

        public int AnimationDuration { get; set; }

        public Color LeftClickAnimationColor { get; set; }

        public Color RightClickAnimationColor { get; set; }

        public bool ShowMouseHotSpot { get; set; }

        public Color MouseHotSpotColor { get; set; }

        public int MouseSpotRadius { get; set; }
    }
}
