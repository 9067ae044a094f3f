namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// One undoable step of the annotation editor.
    /// </summary>
    public interface IEditMemto
    {
        /// <summary>
        /// Takes the step back and returns the step that does it again.
        /// </summary>
        IEditMemto Restore();
    }
}
