/*
 * Tests the screen recorder's annotation editor. The first test shows a borderless window at the
 * region and a RecEditForm over it in Rectangle mode. It then drives the real pointer on the
 * default X display through XTest, pumping messages after each event so the form handles it, and
 * checks the drawn outline and undo/redo through the form's Region. The second test calls the
 * BrushElement drawing handlers directly. The "Recorder" collection keeps these tests from running
 * in parallel with others in that collection.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zenvitor.ScreenRecorder;
using Zenvitor.ScreenRecorder.Recording.Edit;

namespace Zenvitor.Tests.Record
{
    /// <summary>
    /// The annotation editor draws what the mouse does over the region; the mouse is moved and
    /// pressed on the X display of the test (XTest), over a window of the program.
    /// </summary>
    [Collection("Recorder")]
    public class RecEditFormTests
    {
        /// <summary>
        /// Xlib bindings: XOpenDisplay returns the display connection, which the other calls take.
        /// </summary>
        [DllImport("libX11.so.6")]
        internal static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        internal static extern int XFlush(IntPtr display);

        [DllImport("libX11.so.6")]
        internal static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// Screen -1 means the current screen. A delay of 0 sends the event at once.
        /// </summary>
        [DllImport("libXtst.so.6")]
        internal static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);

        /// <summary>
        /// Button 1 is the left button; press true presses it and false releases it.
        /// </summary>
        [DllImport("libXtst.so.6")]
        internal static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, ulong delay);

        [Fact]
        public void RectangleDrawnWithTheMouseIsTakenBackByUndo()
        {
            // A 400x300 region at (100,100); the rectangle is drawn inside it.
            var region = new Rectangle(100, 100, 400, 300);
            using (var window = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = region })
            using (var editForm = new RecEditForm())
            {
                window.Show();
                editForm.EditRegion = region;
                editForm.EditMode = EditMode.Rectangle;
                editForm.Show();
                // 300 ms of message pumping lets both windows appear on screen before the events
                // come.
                Pump(300);

                // IntPtr.Zero opens the display named by the DISPLAY environment variable.
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                try
                {
                    // Press at (150,150), drag through (200,190) and release at (250,220). This
                    // draws a rectangle from (150,150) to (250,220).
                    Mouse(display, () => XTestFakeMotionEvent(display, -1, 150, 150, 0));
                    Mouse(display, () => XTestFakeButtonEvent(display, 1, true, 0));
                    Mouse(display, () => XTestFakeMotionEvent(display, -1, 200, 190, 0));
                    Mouse(display, () => XTestFakeMotionEvent(display, -1, 250, 220, 0));
                    Mouse(display, () => XTestFakeButtonEvent(display, 1, false, 0));
                }
                finally
                {
                    XCloseDisplay(display);
                }

                // The rectangle's left side is on screen; inside it the desktop shows through.
                Assert.True(editForm.CanUndo);
                // (150,185) lies on the rectangle's left side, x=150 between y=150 and y=220.
                // (200,185) is inside the rectangle and not part of the form's region.
                Assert.True(editForm.Region.IsVisible(150, 185));
                Assert.False(editForm.Region.IsVisible(200, 185));

                // Undo removes the rectangle, so its side leaves the region and redo becomes
                // possible.
                editForm.Undo();

                Assert.False(editForm.CanUndo);
                Assert.True(editForm.CanRedo);
                Assert.False(editForm.Region.IsVisible(150, 185));
                // Closes the editor through its own method before the using block disposes it.
                editForm.DoClose();
            }
        }

        [Fact]
        public void BrushStrokeReleasedWhereTheMouseLastMoved_KeepsTheBoundsOfItsPath()
        {
            // Mouse-up is at the last move point. The path spans (10,10) to (80,60), which gives
            // bounds of 70x50.
            var brush = new BrushElement();
            brush.HandleDrawingMouseDown(new Point(10, 10));
            brush.HandleDrawingMouseMove(new Point(40, 30));
            brush.HandleDrawingMouseMove(new Point(80, 60));
            brush.HandleDrawingMouseUp(new Point(80, 60));

            Assert.Equal(new Rectangle(10, 10, 70, 50), brush.Bounds);
        }

        /// <summary>
        /// Each fake event is flushed so the X server gets it at once. The 150 ms of pumping then
        /// lets the form handle it before the next event.
        /// </summary>
        internal static void Mouse(IntPtr display, Action fake)
        {
            fake();
            XFlush(display);
            Pump(150);
        }

        /// <summary>
        /// Keeps the message loop running on the test thread for the given time. The 10 ms sleep
        /// keeps the loop from spinning.
        /// </summary>
        private static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
