using System.Drawing;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.ScreenCaptureImage
{
    /// <summary>
    /// Grey image, as a disabled item shows.
    /// </summary>
    public class GrayscaleEffect : IEffect
    {
        public Image Apply(Image sourceImage)
        {
            return sourceImage.GrayImage();
        }
    }
}
