namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// Webcam previews, kept by RecordProcessor.
    /// </summary>
    internal static class WebcamProcessor
    {
        public static void StartWebcamDevicePreview(Zenvitor.Utils.Record.WebCamDevice device)
        {
            RecordProcessor.StartWebcamDevicePreview(device);
        }

        public static void StopWebcamDevicePreview(Zenvitor.Utils.Record.WebCamDevice device)
        {
            RecordProcessor.StopWebcamDevicePreview(device);
        }
    }
}
