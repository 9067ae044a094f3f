namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// The drawing tool of the annotation editor; None draws nothing.
    /// </summary>
    public enum EditMode
    {
        None,
        Line,
        Rectangle,
        Text,
        Brush,
        Highlighter,
        Ellipse,
        Arrow,
    }
}
