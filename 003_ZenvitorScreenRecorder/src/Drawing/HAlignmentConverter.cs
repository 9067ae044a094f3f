/*
 * Converts between the horizontal alignment enum and GDI+ StringAlignment, in both directions,
 * through the typed overloads that AbstractBindingConverter dispatches to. Left maps to Near,
 * Center to Center and Right to Far, and the reverse. Any other value throws
 * NotImplementedException. GetInstance hands out one shared instance, created on first use.
 */
using System;
using Zenvitor.ScreenCaptureImage;
using System.Drawing;

namespace Zenvitor.ScreenRecorder.Drawing
{
    public class HAlignmentConverter : AbstractBindingConverter<HAlignment, StringAlignment>
    {
        /// <summary>
        /// Created lazily by GetInstance; the converter holds no state, so one instance serves
        /// every caller.
        /// </summary>
        private static HAlignmentConverter uniqueInstance = null;

        protected override HAlignment Convert(StringAlignment stringAlignment)
        {
            switch (stringAlignment)
            {
                case StringAlignment.Near:
                    return HAlignment.Left;

                case StringAlignment.Center:
                    return HAlignment.Center;

                case StringAlignment.Far:
                    return HAlignment.Right;

                default:
                    // Reached only for values outside Near, Center and Far, such as a cast
                    // integer.
                    throw new NotImplementedException("Cannot handle: " + stringAlignment);
            }
        }

        protected override StringAlignment Convert(HAlignment horizontalAligment)
        {
            switch (horizontalAligment)
            {
                case HAlignment.Left:
                    return StringAlignment.Near;

                case HAlignment.Center:
                    return StringAlignment.Center;

                case HAlignment.Right:
                    return StringAlignment.Far;

                default:
                    throw new NotImplementedException("Cannot handle: " + horizontalAligment);
            }
        }

        public static HAlignmentConverter GetInstance()
        {
            // The first call creates the instance; later calls return that same object.
            if (uniqueInstance == null)
            {
                uniqueInstance = new HAlignmentConverter();
            }

            return uniqueInstance;
        }
    }
}
