namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// How VFDrawText moves its text: none stays at X/Y, the others slide in towards the left,
    /// right, up or down and settle at X/Y.
    /// </summary>
    public enum DrawTextMoveType
    {
        none,
        left,
        right,
        up,
        down
    }
}
