/*
 * Builds the editor's custom mouse cursors once from image resources and exposes them as static
 * properties. The static constructor creates the logger and then loads every cursor, so all of
 * them are ready before first use. The private constructor prevents instances. Each cursor is
 * built by CreateCursor through the Win32 CreateIconIndirect call.
 */
using System;
using log4net;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.WinAPI;

namespace Zenvitor.ScreenRecorder.Drawing
{
    class CustomCursors
    {
        private static ILog log = null;

        static CustomCursors()
        {
            log = log4net.LogManager.GetLogger(typeof(CustomCursors));
            LoadCustomCursors();
        }

        private CustomCursors()
        {
        }

        public static Cursor Cross { get; private set; }
        public static Cursor Text { get; private set; }
        public static Cursor Pen { get; private set; }
        public static Cursor HighlighterPen { get; private set; }
        public static Cursor SmallDot { get; private set; }
        public static Cursor MidDot { get; private set; }
        public static Cursor LargeDot { get; private set; }

        private static void LoadCustomCursors()
        {
            Cross =  CreateCursor(ResMgr.Table.CursorSzj, 32, 16, 16);
            Text = CreateCursor(ResMgr.Table.CursorText, 32, 16, 16);
            // The pen cursors put the hotspot near the lower left, at (4, 28) of the 32 px image,
            // while the others use the centre, (16, 16).
            Pen = CreateCursor(ResMgr.Table.CursorPen, 32,4, 28);
            HighlighterPen = CreateCursor(ResMgr.Table.CursorHighlighter, 32, 4, 28);
            SmallDot = CreateCursor(ResMgr.Table.CursorSmall, 32, 16, 16);
            MidDot = CreateCursor(ResMgr.Table.CursorMiddle, 32, 16, 16);
            LargeDot = CreateCursor(ResMgr.Table.CursorLarge, 32, 16, 16);
        }

        private static Cursor CreateCursor(Image cursorImg, int width, int xHotspot, int yHotspot)
        {
            Bitmap cursorBmp = cursorImg as Bitmap;
            try
            {
                // The mask is a transparent 32 bpp bitmap of the given size with the same
                // resolution as the cursor image.
                using (Bitmap maskBmp = ScreenCaptureImage.ImageOperator.CreateEmptyBitmap(width, width,
                   System.Drawing.Imaging.PixelFormat.Format32bppArgb, Color.Transparent, cursorBmp.HorizontalResolution, cursorBmp.VerticalResolution))
                {
                    IconInfo iconInfo = new IconInfo();
                    iconInfo.xHotspot = xHotspot;
                    iconInfo.yHotspot = yHotspot;
                    // With fIcon false, CreateIconIndirect builds a cursor and uses the hotspot
                    // fields.
                    iconInfo.fIcon = false;
                    iconInfo.hbmMask = maskBmp.GetHbitmap();
                    iconInfo.hbmColor = cursorBmp.GetHbitmap();
                    return new Cursor(User32.CreateIconIndirect(ref iconInfo));
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from an image that is not a Bitmap, is logged and
                // yields null, so any cursor property may be null.
                log.Warn("Failed to load custom cursor, " + e.Message);
                return null;
            }
        }
    }
}
