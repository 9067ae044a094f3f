using System;
using System.Drawing;

namespace Zenvitor.VideoConverter.Component
{
    /// <summary>
    /// 字幕样式颜色: the shadow, background box and outline colours of one subtitle style, and
    /// the ASS style values they stand for. Empty (all three colours empty) leaves the subtitle's
    /// own style.
    /// </summary>
    [Serializable]
    internal struct SubtitleStyleColors : IEquatable<SubtitleStyleColors>
    {
        public static readonly SubtitleStyleColors Empty = default(SubtitleStyleColors);

        public Color TextShadowColor { get; set; }

        public Color TextBackColor { get; set; }

        public Color TextBorderColor { get; set; }

        public bool IsEmpty
        {
            get { return TextShadowColor.IsEmpty && TextBackColor.IsEmpty && TextBorderColor.IsEmpty; }
        }

        /// <summary>
        /// ASS BorderStyle: 3 draws an opaque box behind the text (in OutlineColour), 1 an outline
        /// and a drop shadow.
        /// </summary>
        public string ParamsBorderStyle
        {
            get { return IsEmpty ? null : !TextBackColor.IsEmpty ? "3" : "1"; }
        }

        /// <summary>
        /// ASS Outline: the outline width, or for the box style the space between text and box edge.
        /// </summary>
        public string ParamsOutLine
        {
            get { return IsEmpty ? null : !TextBackColor.IsEmpty || !TextBorderColor.IsEmpty ? "2" : "0"; }
        }

        /// <summary>
        /// ASS Shadow: the drop shadow distance.
        /// </summary>
        public string ParamsShadow
        {
            get { return IsEmpty ? null : !TextShadowColor.IsEmpty ? "2" : "0"; }
        }

        public bool Equals(SubtitleStyleColors other)
        {
            return TextShadowColor == other.TextShadowColor && TextBackColor == other.TextBackColor && TextBorderColor == other.TextBorderColor;
        }

        public override bool Equals(object obj)
        {
            return obj is SubtitleStyleColors && Equals((SubtitleStyleColors)obj);
        }

        public override int GetHashCode()
        {
            return (TextShadowColor.GetHashCode() * 397 ^ TextBackColor.GetHashCode()) * 397 ^ TextBorderColor.GetHashCode();
        }

        public static bool operator ==(SubtitleStyleColors left, SubtitleStyleColors right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SubtitleStyleColors left, SubtitleStyleColors right)
        {
            return !left.Equals(right);
        }
    }
}
