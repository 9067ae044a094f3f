/*
 * Declares plain data holders for subtitle settings: SubtitleInfo carries one FontParam, and
 * FontParam keeps each style and layout value as a string, except CodePage.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Zenvitor.Media.FFMpeg.Resources
{
    /// <summary>
    /// Has no members, so an instance carries no settings.
    /// </summary>
    [Serializable]
    public class ProfileSubtitle
    {
        

    }

    /// <summary>
    /// Represent informations about Subtitle parameters 
    /// </summary>
    [Serializable]
    public class SubtitleInfo
    {

        

        /// <summary>
        /// Subtitle Params
        /// </summary>
        public FontParam SubtitleParams;
    }

    /// <summary>
    /// Represent informations about font parameters set
    /// </summary>
    public class FontParam
    {
        /// <summary>
        /// Every value here, including sizes, colours, flags and margins, is held as text. Nothing
        /// in this class parses or range-checks it, so FontSize "20" or Bold "1" stays exactly as
        /// given.
        /// </summary>
        public string PlayResX
        { set; get; }
        public string PlayResY
        { set; get; }
        public string Fontname
        { set; get; }
        public string FontSize
        { set; get; }
        public string PrimaryColour
        { set; get; }
        public string SecondaryColour
        { set; get; }
        public string OutlineColour
        { set; get; }
        public string BackColour
        { set; get; }
        public string Bold
        { set; get; }
        public string Italic
        { set; get; }
        public string Underline
        { set; get; }
        public string StrikeOut
        { set; get; }
        public string Spacing
        { set; get; }
        public string Angle
        { set; get; }
        public string BorderStyle
        { set; get; }
        public string Alignment
        { set; get; }
        public string MarginL
        { set; get; }
        public string MarginR
        { set; get; }
        public string MarginV
        { set; get; }
        public string Encoding
        { set; get; }
        /// <summary>
        /// CodePage is a public int field rather than a string property, so it defaults to 0 while
        /// every string member defaults to null.
        /// </summary>
        public int CodePage;
        public string ScaleX
        { set; get; }
        public string ScaleY
        { set; get; }
        public string OutLine
        {
            get; set;
        }
        public string Shadow
        {
            get; set;
        }

    }
}
