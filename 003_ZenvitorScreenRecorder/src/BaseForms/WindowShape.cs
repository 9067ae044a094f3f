using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Zenvitor.ScreenRecorder.BaseForms
{
    /// <summary>
    /// Gives a form's window on the X display the shape of some rectangles (the X SHAPE
    /// extension): the rest of it is not there, so the windows beneath show, live, and get the
    /// mouse. Form.Region alone only clips the form's painting under Mono.
    /// </summary>
    internal static class WindowShape
    {
        private const int ShapeBounding = 0;
        private const int ShapeSet = 0;
        private const int Unsorted = 0;

        private static IntPtr display;
        private static bool opened;

        [StructLayout(LayoutKind.Sequential)]
        private struct XRectangle
        {
            public short x;
            public short y;
            public ushort width;
            public ushort height;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XFlush(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern int XFree(IntPtr data);

        [DllImport("libX11.so.6")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

        [DllImport("libXext.so.6")]
        private static extern void XShapeCombineRectangles(IntPtr display, IntPtr window, int kind, int xOffset, int yOffset, XRectangle[] rectangles, int count, int operation, int ordering);

        /// <summary>
        /// Shapes the top-level window of the form whose window is handle; rectangles are in the
        /// form's client coordinates.
        /// </summary>
        public static void Apply(IntPtr handle, List<Rectangle> rectangles)
        {
            if (!opened)
            {
                opened = true;
                try
                {
                    display = XOpenDisplay(IntPtr.Zero);
                }
                catch (DllNotFoundException)
                {
                    // Not an X display: Form.Region is all there is.
                }
            }
            if (display == IntPtr.Zero)
            {
                return;
            }

            // The form's window (its client area) sits in the top-level window Mono made for
            // it, which a window manager frames; that one gets the shape.
            IntPtr root, parent, children;
            int count;
            if (XQueryTree(display, handle, out root, out parent, out children, out count) == 0)
            {
                return;
            }
            if (children != IntPtr.Zero)
            {
                XFree(children);
            }
            IntPtr window = parent == root || parent == IntPtr.Zero ? handle : parent;

            XRectangle[] shape = rectangles.Select(r => new XRectangle
            {
                x = (short)r.X,
                y = (short)r.Y,
                width = (ushort)r.Width,
                height = (ushort)r.Height,
            }).ToArray();
            XShapeCombineRectangles(display, window, ShapeBounding, 0, 0, shape, shape.Length, ShapeSet, Unsorted);
            XFlush(display);
        }
    }
}
