using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Zenvitor.Media.FFMpeg.Resources
{
    /// <summary>
    /// Represent informations about video Encoder, and configurations
    /// </summary>
    [Serializable]
    public class ProfileVideo
    {
        /// <summary>
        /// Gets or sets the codec name
        /// </summary>
        [XmlAttribute]
        public string Codec;

        /// <summary>
        /// Gets or sets the output width and height in pixels
        /// </summary>
        [XmlAttribute]
        public int Width;
        [XmlAttribute]
        public int Height;

        /// <summary>
        /// A preset holds one value each; a profile's codec list holds comma-separated choices.
        /// </summary>
        [XmlAttribute]
        public string FrameRate;
        [XmlAttribute]
        public string BitRate;
        [XmlAttribute]
        public string FrameSize;

        /// <summary>
        /// Keeps the source's frame size; Width and Height are then not used.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsUseOriginal;

        /// <summary>
        /// The unset side follows from the other one and the source's aspect ratio.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsNotSetWidth;
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsNotSetHeight;

        /// <summary>
        /// Only one of Width and Height is set.
        /// </summary>
        [XmlIgnore]
        public bool IsOnlySetOne
        {
            get { return IsNotSetWidth != IsNotSetHeight; }
        }

        public ProfileVideo() { }
        /// <summary>
        /// A null source leaves every field at its default, the same as the parameterless
        /// constructor.
        /// </summary>
        public ProfileVideo(ProfileVideo other)
        {
            if (other == null) return;

            Codec = other.Codec;
            Width = other.Width;
            Height = other.Height;
            FrameRate = other.FrameRate;
            BitRate = other.BitRate;
            FrameSize = other.FrameSize;
            IsUseOriginal = other.IsUseOriginal;
            IsNotSetWidth = other.IsNotSetWidth;
            IsNotSetHeight = other.IsNotSetHeight;
        }
    }
}
