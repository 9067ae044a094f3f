using System.Drawing;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// What holds the drawn elements (RecEditForm).
    /// </summary>
    public interface IEditElementParent
    {
        /// <summary>
        /// Screen rectangle the elements are drawn in.
        /// </summary>
        Rectangle EditRegion { get; }

        /// <summary>
        /// True while one element (a text being typed) takes all the mouse input.
        /// </summary>
        bool ElementLock { get; }

        void SetElementLock(EditElement lockingElement);

        void CancelElementLock();

        void UpdateShow();

        void MakeUndoable(IEditMemto memto);

        void AddElement(EditElement element, bool canUndo);

        void RemoveElement(EditElement element, bool canUndo);
    }
}
