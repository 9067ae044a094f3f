namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// Camera move over one MV picture.
    /// </summary>
    public enum LenPanZoom
    {
        None,
        PanDown,
        PanUp,
        PanLeft,
        PanRight,
        PanLeftDown,
        PanLeftUp,
        PanRightDown,
        PanRightUp,
        ZoomIn,
        ZoomOut
    }
}
