namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// 3D layout of a video: d2 is plain 2D, the others are the stereo3d filter's format names
    /// (side by side, above-below, half size "2", left or right eye first, red/cyan anaglyph).
    /// </summary>
    public enum Type3D
    {
        d2,
        sbsl,
        sbsr,
        sbs2l,
        sbs2r,
        abl,
        abr,
        ab2l,
        ab2r,
        arcc,
        arccr
    }
}
