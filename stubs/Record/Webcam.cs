// Stand-in for the webcams of the recorder (DirectShow on Windows). This machine has no camera,
// so RecWebcam lists none and the webcam toolbar shows its "connect a camera" tip; a device
// would show nothing in its player.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.Utils.Record
{
    public static class RecWebcam
    {
        public delegate void onWebcamDeviceStateChangedEventHandler();

        /// <summary>
        /// Raised when a camera is plugged in or out; never, as there is none.
        /// </summary>
        public static event onWebcamDeviceStateChangedEventHandler onWebcamDeviceStateChanged;

        static RecWebcam()
        {
            WebCamDevices = new WebCamDevice[0];
        }

        public static WebCamDevice[] WebCamDevices { get; private set; }

        public static void Refresh()
        {
            WebCamDevices = new WebCamDevice[0];
        }
    }

    public class WebCamDevice
    {
        public delegate void onDeviceReadyEventHandler(WebCamDevice device);

        /// <summary>
        /// Raised when the preview shows pictures; never, as a device here gives none.
        /// </summary>
        public event onDeviceReadyEventHandler onDeviceReady;

        public class DeviceProperty
        {
            public int Index { get; set; }

            public Size FrameSize { get; set; }

            public override string ToString()
            {
                return string.Format("{0}x{1}", FrameSize.Width, FrameSize.Height);
            }
        }

        public int Index { get; set; }

        public string Name { get; set; }

        public DeviceProperty[] DeviceProperties { get; set; }

        public UCWebcamPlayer WebcamPlayer { get; set; }

        public void PreviewStart(bool inPicture)
        {
        }

        public void PreviewStop()
        {
        }

        public void ChangeResolution(int index)
        {
        }

        public void DisplayPropertyPage(IWin32Window owner)
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Shows a camera's pictures; Transparent lets the parent show where there is none.
    /// </summary>
    public class UCWebcamPlayer : UserControl
    {
        public bool Transparent { get; set; }
    }
}
