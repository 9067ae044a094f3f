/*
 * Grabs screen pixels through GDI and reads the mouse cursor through User32. Every capture copies
 * the whole virtual desktop, the union of all monitor bounds from GetScreenBounds, into a DIB
 * section and then into a managed Bitmap. CaptureRectangle moves the requested rectangle into that
 * bitmap's coordinates and crops it. The public methods log failures and return null, while
 * GetBitmapDataFullScreen throws for invalid handles.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zenvitor.ScreenCaptureImage;
using Zenvitor.WinAPI;
using log4net;

namespace Zenvitor.ScreenRecorder
{
  internal class ScreenCaptor
  {
    private static ILog log = LogManager.GetLogger(typeof (ScreenCaptor));

    public static Bitmap CaptureAllFullScreen()
    {
      try
      {
        return ScreenCaptor.GetBitmapDataFullScreen();
      }
      catch (Exception ex)
      {
        ScreenCaptor.log.Error((object) ("CaptureFullScreen failed, " + (object) ex.Message));
      }
      return (Bitmap) null;
    }

    public static Bitmap CaptureRectangle(Rectangle rect)
    {
      // Empty and zero-area rectangles are rejected before any screen is read.
      if (rect == Rectangle.Empty)
      {
        ScreenCaptor.log.Error((object) "CaptureRectangle failed, empty rect.");
        return (Bitmap) null;
      }
      if (rect.Width == 0 || rect.Height == 0)
      {
        ScreenCaptor.log.ErrorFormat("CaptureRectangle failed, wrong rect: {0}.", (object) rect.ToString());
        return (Bitmap) null;
      }
      // The crop below uses bitmap coordinates, so this must run first. Example: with a left
      // monitor at (-1920, 0, 1920, 1080) and the primary at (0, 0, 1920, 1080), the primary's
      // bounds become (1920, 0, 1920, 1080).
      ScreenCaptor.CheckAndCorrectCaptureRectangle(ref rect);
      try
      {
        // The full-screen bitmap is disposed once CloneArea returns.
        using (Bitmap dataFullScreen = ScreenCaptor.GetBitmapDataFullScreen())
        {
          if (dataFullScreen != null)
            return ImageOperator.CloneArea((Image) dataFullScreen, rect, PixelFormat.Undefined);
        }
      }
      catch (Exception ex)
      {
        ScreenCaptor.log.Error((object) ("CaptureRectangle failed, " + (object) ex.Message));
      }
      return (Bitmap) null;
    }

    public static Icon CaptureCursor()
    {
      CursorInfo pci = new CursorInfo();
      // The Win32 API requires cbSize to hold the structure size before GetCursorInfo is called.
      pci.cbSize = Marshal.SizeOf((object) pci);
      if (!User32.GetCursorInfo(ref pci))
      {
        ScreenCaptor.log.ErrorFormat("Failed to GetCursorInfo, LastError {0}.", (object) Win32.GetMessage(Win32.GetLastErrorCode()));
        return (Icon) null;
      }
      // A flags value of 1 is the showing state; a hidden cursor yields null.
      if (pci.flags != 1)
      {
        ScreenCaptor.log.ErrorFormat("Cursor is not showing.");
        return (Icon) null;
      }
      // A copy of the cursor handle becomes an Icon. The mask and color bitmaps that GetIconInfo
      // creates belong to the caller, so they are deleted afterwards.
      SafeIconHandle icon = User32.CopyIcon(pci.hCursor);
      IconInfo iconInfo = new IconInfo();
      if (!User32.GetIconInfo(icon, ref iconInfo))
      {
        ScreenCaptor.log.ErrorFormat("Failed to GetIconInfo, LastError {0}.", (object) Win32.GetMessage(Win32.GetLastErrorCode()));
        return (Icon) null;
      }
      Icon icon1 = (Icon) System.Drawing.Icon.FromHandle(icon.DangerousGetHandle()).Clone();
      if (iconInfo.hbmMask != IntPtr.Zero)
        GDI32.DeleteObject(iconInfo.hbmMask);
      if (iconInfo.hbmColor != IntPtr.Zero)
        GDI32.DeleteObject(iconInfo.hbmColor);
      return icon1;
    }

    public static Point GetCursorLocation()
    {
      POINT point = new POINT();
      // On major version 6 and later, the physical position is read first. If that fails, or on
      // older systems, Cursor.Position is used.
      if (Environment.OSVersion.Version.Major >= 6)
      {
        if (User32.GetPhysicalCursorPos(ref point))
          return new Point(point.X, point.Y);
        ScreenCaptor.log.ErrorFormat("Error retrieving PhysicalCursorPos : {0}", (object) Win32.GetMessage(Win32.GetLastErrorCode()));
      }
      Point position = Cursor.Position;
      return new Point(position.X, Cursor.Position.Y);
    }

    private static Bitmap GetBitmapDataFullScreen()
    {
      Bitmap bitmap = (Bitmap) null;
      Rectangle screenBounds = ScreenCaptor.GetScreenBounds();
      using (SafeWindowDCHandle fromDesktop = SafeWindowDCHandle.FromDesktop())
      {
        if (fromDesktop.IsInvalid)
          throw ScreenCaptor.CreateCaptureException("desktopDCHandle", "desktopDCHandle not valid");
        using (SafeCompatibleDCHandle compatibleDc = GDI32.CreateCompatibleDC((SafeHandle) fromDesktop))
        {
          if (compatibleDc.IsInvalid)
            throw ScreenCaptor.CreateCaptureException("CreateCompatibleDC", "CompatibleDCHandle not valid");
          // Clears the last-error value, so an error code read after CreateDIBSection is not left
          // over from earlier calls.
          Win32.SetLastError(0U);
          // A 24-bit DIB sized to the whole virtual desktop receives the pixels.
          BitmapInfoHeader pBmi = new BitmapInfoHeader(screenBounds.Width, screenBounds.Height, (short) 24);
          IntPtr ppvBits = IntPtr.Zero;
          using (SafeDibSectionHandle dibSection = GDI32.CreateDIBSection((SafeHandle) fromDesktop, ref pBmi, 0U, ref ppvBits, IntPtr.Zero, 0U))
          {
            if (dibSection.IsInvalid)
            {
              Exception exception = ScreenCaptor.CreateCaptureException("CreateDIBSection", "DibSectionHandle not valid");
              exception.Data.Add((object) "hdcDest", (object) compatibleDc.DangerousGetHandle().ToInt32());
              exception.Data.Add((object) "hdcSrc", (object) fromDesktop.DangerousGetHandle().ToInt32());
              throw exception;
            }
            // The DIB is selected into the memory DC only for the copy. CaptureBlt also includes
            // layered windows, and the source offset maps the desktop origin to pixel (0,0).
            using (SafeSelectObjectHandle selectObjectHandle = compatibleDc.SelectObject((SafeHandle) dibSection))
              GDI32.BitBlt((SafeHandle) compatibleDc, 0, 0, screenBounds.Width, screenBounds.Height, (SafeHandle) fromDesktop, screenBounds.X, screenBounds.Y, CopyPixelOperation.SourceCopy | CopyPixelOperation.CaptureBlt);
            try
            {
              // The GDI bitmap is redrawn into a new managed Bitmap. A failure here is logged and
              // null is returned instead of throwing.
              using (Bitmap bitmap1 = Image.FromHbitmap(dibSection.DangerousGetHandle()))
              {
                bitmap = new Bitmap(bitmap1.Width, bitmap1.Height);
                using (Graphics graphics = Graphics.FromImage((Image) bitmap))
                  graphics.DrawImageUnscaled((Image) bitmap1, 0, 0);
              }
            }
            catch (Exception ex)
            {
              ScreenCaptor.log.Error((object) ("Failed in FromHbitmap, " + (object) ex.Message));
            }
          }
        }
      }
      return bitmap;
    }

    /// <summary>
    /// Builds the exception through User32.CreateWin32Exception and attaches detailDesc under the
    /// key desc.
    /// </summary>
    private static Exception CreateCaptureException(string method, string detailDesc)
    {
      Exception win32Exception = User32.CreateWin32Exception(method);
      win32Exception.Data.Add((object) "desc", (object) detailDesc);
      return win32Exception;
    }

    private static void CheckAndCorrectCaptureRectangle(ref Rectangle rect)
    {
      // The rectangle is clipped to all monitors and moved so that it is relative to the top-left
      // corner of the full-screen bitmap. Any negative X or Y is then raised to 0, and
      // width and height are left unchanged.
      Rectangle screenBounds = ScreenCaptor.GetScreenBounds();
      rect.Intersect(screenBounds);
      rect.Offset(-screenBounds.X, -screenBounds.Y);
      if (rect.X < 0)
        rect.X = 0;
      if (rect.Y >= 0)
        return;
      rect.Y = 0;
    }

    private static void CheckAndCorrectCaptureRegion(ref Region region)
    {
      region.Intersect(ScreenCaptor.GetScreenBounds());
    }

    /// <summary>
    /// Grows a rectangle to cover every monitor; because it starts as Rectangle.Empty, the point
    /// (0,0) is always included. Example: monitors (-1920, 0, 1920, 1080) and (0, 0, 1920, 1080)
    /// give (-1920, 0, 3840, 1080).
    /// </summary>
    private static Rectangle GetScreenBounds()
    {
      Rectangle empty = Rectangle.Empty;
      foreach (Screen allScreen in Screen.AllScreens)
      {
        // When the left or top edge moves outward, the old right or bottom edge is kept by
        // recomputing the width or height from it.
        if (allScreen.Bounds.Left < empty.Left)
        {
          int right = empty.Right;
          Rectangle bounds = allScreen.Bounds;
          empty.X = bounds.Left;
          empty.Width = right - empty.X;
        }
        if (allScreen.Bounds.Top < empty.Top)
        {
          int bottom = empty.Bottom;
          Rectangle bounds = allScreen.Bounds;
          empty.Y = bounds.Top;
          empty.Height = bottom - empty.Y;
        }
        if (empty.Right < allScreen.Bounds.Right)
        {
          Rectangle bounds = allScreen.Bounds;
          empty.Width = bounds.Right - empty.Left;
        }
        if (empty.Bottom < allScreen.Bounds.Bottom)
          empty.Height = allScreen.Bounds.Bottom - empty.Top;
      }
      return empty;
    }
  }
}
