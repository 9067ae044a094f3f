namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// What a watermark shows: a picture file or a line of text.
    /// </summary>
    public enum WatermarkType
    {
        Image,
        Text
    }
}
