using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace Zenvitor.Infrastructure.Utility
{
    /// <summary>
    /// Gives a form's window on the X display the shape of some rectangles (the X SHAPE
    /// extension): the rest of it is not there, so the windows beneath show, live, and get the
    /// mouse. Form.Region alone only clips the form's painting under Mono.
    /// </summary>
    public static class WindowShape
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

        /// <summary>
        /// The region of the pixels for which opaque is true, as rectangles joined row by row.
        /// </summary>
        public static List<Rectangle> ShapeOf(Bitmap bitmap, Func<int, bool> opaque)
        {
            var rectangles = new List<Rectangle>();
            int width = bitmap.Width;
            int height = bitmap.Height;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new int[width];
                // Runs of the previous row, by start and end, with the index of their rectangle;
                // a run with the same ends in the next row makes that rectangle taller.
                var open = new Dictionary<long, int>();
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, width);
                    var next = new Dictionary<long, int>();
                    int x = 0;
                    while (x < width)
                    {
                        while (x < width && !opaque(row[x]))
                        {
                            x++;
                        }
                        int start = x;
                        while (x < width && opaque(row[x]))
                        {
                            x++;
                        }
                        if (x > start)
                        {
                            long key = ((long)start << 32) | (uint)x;
                            int index;
                            if (open.TryGetValue(key, out index))
                            {
                                Rectangle r = rectangles[index];
                                rectangles[index] = new Rectangle(r.X, r.Y, r.Width, r.Height + 1);
                            }
                            else
                            {
                                index = rectangles.Count;
                                rectangles.Add(new Rectangle(start, y, x - start, 1));
                            }
                            next[key] = index;
                        }
                    }
                    open = next;
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return rectangles;
        }
    }
}
