/*
 * Captures either every monitor or one screen into a CaptureSurface through ScreenCaptor, and can
 * paint the mouse cursor onto the bitmap. A failed screen capture returns null. A failed cursor
 * grab is only logged, and the image is still returned.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.ScreenCaptureImage;
using Zenvitor.ScreenRecorder.Drawing;
using Zenvitor.WinAPI;
using log4net;

namespace Zenvitor.ScreenRecorder
{
  public sealed class CaptureHandler
  {
    private static ILog log = LogManager.GetLogger(typeof (CaptureHandler));

    public static CaptureSurface CaptureFullScreen(Screen targetScreen, bool captureCursor)
    {
      Bitmap source = targetScreen == null ? ScreenCaptor.CaptureAllFullScreen() : ScreenCaptor.CaptureRectangle(targetScreen.Bounds);
      if (source == null)
        return (CaptureSurface) null;
      if (captureCursor)
      {
        Point cursorLocation = ScreenCaptor.GetCursorLocation();
        // The cursor is drawn only when all monitors are captured or when it lies on the chosen
        // screen.
        if (targetScreen == null || targetScreen.Bounds.Contains(cursorLocation))
        {
          Icon cursor = ScreenCaptor.CaptureCursor();
          if (cursor != null && cursor.Width > 0 && cursor.Height > 0)
          {
            using (Graphics graphics = Graphics.FromImage((Image) source))
            {
              // Converts screen coordinates to bitmap coordinates: with screen bounds at X 1920, Y
              // 0, a cursor at (2000, 100) is drawn at (80, 100).
              if (targetScreen != null)
                cursorLocation.Offset(-targetScreen.Bounds.X, -targetScreen.Bounds.Y);
              graphics.DrawIcon(cursor, new Rectangle(cursorLocation, cursor.Size));
            }
          }
          else
            CaptureHandler.log.Error((object) "Failed to capture cursor.");
        }
      }
      return new CaptureSurface(source);
    }
  }
}
