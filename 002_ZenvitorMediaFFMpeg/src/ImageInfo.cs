/*
 * Groups one image's path, size and display settings in public serializable fields.
 */
using System;
using System.Drawing;

namespace Zenvitor.Media.FFMpeg
{
    [Serializable]
    public class ImageInfo
    {
        public String Img_Path;
        public int Width;
        public int Height;
        /// <summary>
        /// Defaults to RotateNoneFlipNone when unset.
        /// </summary>
        public RotateFlipType RotateFlip;
        public LenPanZoom PanAndZoom;
        public ImageEffect Trans_Effect;
        public bool KeepOrigin; 
    }    
}
