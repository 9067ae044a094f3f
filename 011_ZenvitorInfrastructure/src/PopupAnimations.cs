using System;

namespace Zenvitor.Infrastructure
{
    /// <summary>
    /// Animation of a popup when it is shown or hidden. The low 20 bits are the Win32 AW_* flags
    /// of AnimateWindow (callers pass <c>value &amp; 0xFFFFF</c> on); Roll and SystemDefault sit
    /// above that mask.
    /// </summary>
    [Flags]
    public enum PopupAnimations : uint
    {
        None = 0,
        /// <summary>AW_VER_POSITIVE</summary>
        TopToBottom = 0x00000004,
        /// <summary>AW_VER_NEGATIVE</summary>
        BottomToTop = 0x00000008,
        /// <summary>AW_CENTER</summary>
        Center = 0x00000010,
        /// <summary>AW_SLIDE</summary>
        Slide = 0x00040000,
        /// <summary>AW_BLEND</summary>
        Blend = 0x00080000,
        /// <summary>Roll animation (the AnimateWindow default when neither Slide nor Blend is set).</summary>
        Roll = 0x00100000,
        /// <summary>Follows the desktop menu animation settings.</summary>
        SystemDefault = 0x00200000,
    }
}
