using System.Drawing;

namespace Zenvitor.ScreenCaptureImage
{
    /// <summary>
    /// A change of an image's look.
    /// </summary>
    public interface IEffect
    {
        /// <summary>
        /// A new image with the effect; the source stays as it is.
        /// </summary>
        Image Apply(Image sourceImage);
    }
}
