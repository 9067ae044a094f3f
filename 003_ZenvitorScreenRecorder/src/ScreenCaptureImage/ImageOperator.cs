using System.Drawing;

namespace Zenvitor.ScreenCaptureImage
{
    public static class ImageOperator
    {
        /// <summary>
        /// A new image: the source with the effect applied.
        /// </summary>
        public static Image ApplyEffect(Image sourceImage, IEffect effect)
        {
            return effect.Apply(sourceImage);
        }
    }
}
