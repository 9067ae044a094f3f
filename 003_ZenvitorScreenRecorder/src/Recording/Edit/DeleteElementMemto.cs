/*
 * Undo record for an element that was removed. Restoring it re-adds the element to its parent
 * without recording another undo step and returns an AddElementMemto, so repeated undo and redo
 * alternate between the two record types.
 */
namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 删除编辑对象接口类
    /// </summary>
    public class DeleteElementMemto : IEditMemto
    {
        /// <summary>
        /// 父类接口
        /// </summary>
        private IEditElementParent parent;
        /// <summary>
        /// 删除编辑对象
        /// </summary>
        private EditElement element;
        /// <summary>
        /// 构造
        /// </summary>
        public DeleteElementMemto(IEditElementParent parent, EditElement element)
        {
            this.parent = parent;
            this.element = element;
        }

        /// <summary>
        /// 还原方法
        /// </summary>
        public IEditMemto Restore()
        {
            // The inverse record is created first and refers to the same parent and element pair,
            // so the next restore removes exactly this instance again.
            AddElementMemto toReturn = new AddElementMemto(parent, element);
            parent.AddElement(element, false);
            return toReturn;
        }
    }
}
